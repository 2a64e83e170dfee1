#!/bin/bash
# Sets up the printers used here, doing nothing that is already done: starts CUPS, adds two
# cups-pdf virtual printers (POS80 for drawn pages, Generic_Text_Only for the text route) that
# write each job as a PDF into $ELDAREX_PDF_DIR, and builds the modem-line stand-in in stubs/.
set -e
cd "$(dirname "$0")/.."
ELDAREX_PDF_DIR=/var/spool/cups-pdf/eldarex
mkdir -p "$ELDAREX_PDF_DIR" && chmod 1777 "$ELDAREX_PDF_DIR"
conf=/etc/cups/cups-pdf.conf
if ! grep -q "^Out $ELDAREX_PDF_DIR\$" $conf; then
    sed -i '/^Out /d;/^Label /d' $conf
    printf "\nOut %s\nLabel 2\n" "$ELDAREX_PDF_DIR" >> $conf
fi
pgrep -x cupsd > /dev/null || /usr/sbin/cupsd
for i in $(seq 50); do lpstat -r 2> /dev/null | grep -q "is running" && break; sleep 0.2; done
for p in POS80 Generic_Text_Only; do
    lpstat -p $p > /dev/null 2>&1 ||
        lpadmin -p $p -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
done
[ stubs/libptymodem.so -nt stubs/ptymodem.c ] ||
    gcc -shared -fPIC -O2 -o stubs/libptymodem.so stubs/ptymodem.c -ldl
