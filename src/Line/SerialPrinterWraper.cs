/*
 * Adapts a System.IO.Ports.SerialPort to IPrintLines, configured from SerialPrinterSettings at
 * construction. Text is encoded with the code page from the settings, while cutting writes a raw
 * byte sequence chosen by the selected cut code. Callers must Open before writing, and Dispose
 * closes and disposes the port.
 */
using System;
using System.IO.Ports;
using System.Threading;
using PrinterDTO2.Settings;

namespace EldaRex.Line
{
    public class SerialPrinterWraper : IPrintLines, IDisposable
    {
        /// <summary>
        /// Fixed cut sequences for three of the selectable cut codes. They are written as raw bytes
        /// and bypass the text encoding.
        /// </summary>
        private static readonly byte[] EpsonCut = new byte[] { 0x1b, 0x69 };
        private static readonly byte[] StarCut1 = new byte[] { 0x1b, 0x64, 0x0 };
        private static readonly byte[] StarCut2 = new byte[] { 0x1b, 0x64, 0x30 };

        private readonly SerialPort _port;
        private readonly SerialPrinterSettings _settings;

        public SerialPrinterWraper(SerialPrinterSettings settings)
        {
            _settings = settings;
            // The port is only constructed here, not opened. GetEncoding throws for an unknown
            // CodePage, so a bad setting fails in the constructor. The stored StopBits number is
            // cast straight to the enum.
            _port = new SerialPort(settings.PortName)
                        {
                            BaudRate = _settings.BaudRate,
                            DataBits = _settings.DataBits,
                            Encoding = System.Text.Encoding.GetEncoding(_settings.CodePage),
                            StopBits = (StopBits)_settings.StopBits
                        };
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool CanCutPaper()
        {
            // Always reports that cutting is available. Whether any bytes are actually sent is
            // decided by SelectedCutCode in CutPaper.
            return true;
        }

        public void Write(string text)
        {
            _port.Write(text);
        }

        public void WriteLine(string text)
        {
            _port.WriteLine(text);
        }

        public void CutPaper()
        {
            byte[] paperCutCode;
            switch (_settings.SelectedCutCode)
            {
                // None and any value not listed send nothing. Custom sends the configured bytes
                // exactly as stored.
                case PrinterCutCodes.None:
                    return;
                case PrinterCutCodes.Custom:
                    paperCutCode = _settings.CustomCutCode;
                    break;
                case PrinterCutCodes.Epson:
                    paperCutCode = EpsonCut;
                    break;
                case PrinterCutCodes.Star1:
                    paperCutCode = StarCut1;
                    break;
                case PrinterCutCodes.Star2:
                    paperCutCode = StarCut2;
                    break;
                default:
                    return;
            }

            _port.Write(paperCutCode, 0, paperCutCode.Length);
        }

        public void WaitPerLine()
        {
            // Blocks the calling thread for LinePrintWait milliseconds after each line.
            Thread.Sleep(_settings.LinePrintWait);
        }

        public void Open()
        {
            _port.Open();
        }

        public void Close()
        {
            _port.Close();
        }

        /// <summary>
        /// Closes and releases the port only on the explicit Dispose path. Calling it again repeats
        /// both calls on the same port.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_port != null)
                {
                    _port.Close();
                    _port.Dispose();
                }
            }
        }
    }
}
