/*
 * Stand-in, not product code: the modem control lines of a serial port, which a pseudo-terminal
 * lacks. Loaded with LD_PRELOAD under Mono, whose SerialPort.Open sets RTS and so fails on the
 * pty that stands in for the receipt printer here. Only for TIOCMGET, TIOCMSET, TIOCMBIS and
 * TIOCMBIC, and only when the real call fails with ENOTTY or EINVAL, it answers success with no
 * line set; every other call is passed through unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && (errno == ENOTTY || errno == EINVAL) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return rc;
}
