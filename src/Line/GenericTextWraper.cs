/*
 * Draws a report onto a Windows printer page. The constructor starts a PrintDocument, whose
 * PrintPage handler passes this object to the report callback. The callback's Write and WriteLine
 * calls then reach that page's Graphics, so the whole report prints, on one page, before
 * construction returns. Cutting, Open and Close do nothing.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Threading;
using NLog;
using PrinterDTO2.Settings;

namespace EldaRex.Line
{
    public class GenericTextWraper : IDisposable, IPrintLines
    {
        private readonly Font _defaultFont;
        private readonly SerialPrinterSettings _serialSettings;
        private readonly Action<IPrintLines> _writeReportFunc;
        /// <summary>
        /// Set only while PrintPage runs; Write and WriteLine do nothing while it is null.
        /// </summary>
        private PrintPageEventArgs _ev;
        private readonly float xPos = 0;
        private float _yPos;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public GenericTextWraper(PosPrinterSettings posPrintSettings, Action<IPrintLines> writeReportFunc, SerialPrinterSettings serialSettings)
        {
            _writeReportFunc = writeReportFunc;
            _serialSettings = serialSettings;
            _defaultFont = new Font(posPrintSettings.FontName, posPrintSettings.FontSize);
            try
            {
                // Print raises PrintPage synchronously, so the report callback finishes inside
                // this block.
                using (var pd = new PrintDocument { PrinterSettings = { PrinterName = posPrintSettings.PrinterName } })
                {
                    pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);
                    pd.Print();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error GenericTextWraper - GenericTextWraper ", ex);
                // The font is released here because a throwing constructor leaves the caller
                // nothing to dispose.
                _defaultFont.Dispose();
                throw;
            }
        }

        private void pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            _ev = e;
            _writeReportFunc.Invoke(this);
            // Set after the callback, so the report never spans more than one page.
            _ev.HasMorePages = false;
        }
        private void GoToNextLine(Graphics graphics, Font printFont, ref float yPos)
        {
            yPos += printFont.GetHeight(graphics);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_defaultFont != null)
                    _defaultFont.Dispose();
            }
        }

        public bool CanCutPaper()
        {
            return false;
        }

        public void Write(string text)
        {
            if (_ev == null) return;
            // Write leaves _yPos unchanged, so the next call draws at the same height.
            _ev.Graphics.DrawString(text, _defaultFont, Brushes.Black, xPos, _yPos);
        }

        public void WriteLine(string text)
        {
            if (_ev == null) return;
            _ev.Graphics.DrawString(text, _defaultFont, Brushes.Black, xPos, _yPos);
            GoToNextLine(_ev.Graphics, _defaultFont, ref _yPos);
        }

        public void CutPaper()
        {
        }

        public void WaitPerLine()
        {
            // Sleeps LinePrintWait milliseconds, except that a value of 500 means no wait at all.
            if (_serialSettings.LinePrintWait != 500)
                Thread.Sleep(_serialSettings.LinePrintWait);
        }

        public void Open()
        {
        }

        public void Close()
        {
        }
    }
}
