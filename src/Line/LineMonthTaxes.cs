/*
 * Prints a monthly tax summary receipt: the configured header lines, a table with one row per VAT
 * rate whose tax sum is non-zero, and the current date and time, followed by blank lines and a
 * paper cut. Print chooses between the serial line port and the Windows printer wrapper from
 * PosPrinterSettings.PrintToSerial. It hands either one to PrintReport, which only uses the
 * IPrintLines interface, so the same layout goes to both. The column width defaults to 42
 * characters and is taken from the serial settings when they give a non-zero width.
 */
using System;
using EldaRex.Settings;
using NLog;
using PrinterDTO2;
using PrinterDTO2.Settings;

namespace EldaRex.Line
{
    public class LineMonthTaxes
    {
        private readonly PosPrinterSettings _printerSet;
        private readonly SettingsManager _settingsManager;
        private readonly Taxes _taxes;
        private readonly int _width = 42;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        public LineMonthTaxes(SettingsManager settingsManager, TaxesMonthSummray taxesMonth)
        {
            _settingsManager = settingsManager;
            _taxes = taxesMonth;
            if (_settingsManager.SerialPrinterSettings.Width != 0)
                _width = _settingsManager.SerialPrinterSettings.Width;

            _printerSet = _settingsManager.PosPrinterSettings;
        }

        /// <summary>
        /// Returns true when the report was produced and false after any exception, which is logged
        /// instead of thrown.
        /// </summary>
        internal bool Print()
        {
            try
            {
                if (_printerSet.PrintToSerial)
                {
                    using (var port = new SerialPrinterWraper(_settingsManager.SerialPrinterSettings))
                    {
                        PrintReport(port);
                    }
                }
                else
                {
                    // The generic wrapper prints the whole report from inside its constructor by
                    // calling PrintReport back, so only disposal of its font is left to do here.
                    var port = new GenericTextWraper(_settingsManager.PosPrinterSettings, PrintReport, _settingsManager.SerialPrinterSettings);
                    port.Dispose();
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Error LineEndOfDayReport - LineEndOfDayReport ", e);
                return false;
            }
        }
        private void PrintReport(IPrintLines port)
        {
            port.Open();
            PrintHeader(port);
            PrintTaxSummary(port);
            // Date and time are those of the moment of printing, not of the summarised month.
            var drdate = Localize.PosInvoiceDate + DateTime.Now.ToShortDateString();
            var drTime = Localize.PosInvoiceTime + DateTime.Now.ToShortTimeString();
            LinePrintHelper.PrintLeftAndRight(port, drdate, drTime, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            LinePrintHelper.AddSpace(port, _settingsManager.SerialPrinterSettings.EndLines);
            LinePrintHelper.CutPaper(port, _settingsManager.SerialPrinterSettings.SelectedCutCode);

            port.Close();
        }
        private void PrintTaxSummary(IPrintLines port)
        {
            // The column heading and rule appear only when at least one of the two rates has tax
            // to show; with both sums at zero only the header and the date line are printed.
            if (_taxes.Ddv1Sum != 0 || _taxes.Ddv2Sum != 0)
            {
                LinePrintHelper.GoToNextLine(port);

                var t1 = Localize.PosDDvStopnja;
                var t2 = Localize.PosOsnova;
                var t3 = Localize.PosDDV;
                var t4 = Localize.Sum;

                LinePrintHelper.PrintTab(port, t1, t2, t3, t4, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left, PrintAlign.Right, PrintAlign.Right, PrintAlign.Right);
                LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            }

            if (_taxes.Ddv1Sum != 0)
            {
                // For example, DDV1 of 22, Base1 of 100 and Ddv1Sum of 22 give the columns 22.00%,
                // 100.00, the Ddv1Sum through PercentFormat, and 122.00, with separators taken
                // from the current culture.
                var col1 = _taxes.DDV1.ToString("N2") + "%";
                var col2 = _taxes.Base1.ToString("N2");
                var col3 = String.Format(Localize.PercentFormat, _taxes.Ddv1Sum);
                var col4 = (_taxes.Base1 + _taxes.Ddv1Sum).ToString("N2");
                LinePrintHelper.PrintTab(port, col1, col2, col3, col4, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left, PrintAlign.Right, PrintAlign.Right, PrintAlign.Right);
            }
            if (_taxes.Ddv2Sum != 0)
            {
                var col1 = _taxes.DDV2.ToString("N2") + "%";
                var col2 = _taxes.Base2.ToString("N2");
                var col3 = string.Format(Localize.PercentFormat, _taxes.Ddv2Sum);
                var col4 = (_taxes.Base2 + _taxes.Ddv2Sum).ToString("N2");
                LinePrintHelper.PrintTab(port, col1, col2, col3, col4, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left, PrintAlign.Right, PrintAlign.Right, PrintAlign.Right);
            }
        }
        private void PrintHeader(IPrintLines port)
        {
            foreach (string line in _printerSet.Header.Lines)
            {
                // Header lines use the alignment stored with the header, cast to PrintAlign, and
                // are closed off by a dashed rule.
                LinePrintHelper.PrintLineAligned(port, line, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.Header.Alingment);
            }
            LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
        }
    }
}
