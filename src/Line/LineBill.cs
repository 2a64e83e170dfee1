/*
 * Prints a cash bill as fixed-width text lines, either through a serial port or through a generic
 * text wrapper. Print picks the output; PrintReport opens it, writes the header, an optional staff
 * line, the heading, bill number, date and time, bill-type label and amount, then an optional
 * closing staff line, feeds, cuts and closes. The line width in characters is 42 unless the serial
 * settings give a non-zero width.
 */
using PrinterDTO2;
using PrinterDTO2.Settings;
using System;
using System.Collections.Generic;
using EldaRex.Settings;

namespace EldaRex.Line
{
    public class LineBill
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        private readonly PrintBill _bill;
        /// <summary>
        /// Maps BillType values to localized labels and is built once per instance. A BillTypeID
        /// missing from the map throws at lookup, which Print turns into a false result.
        /// </summary>
        private readonly Dictionary<int, string> _billTypeOut =
            new Dictionary<int, string>
            {
                {(int)BillType.CashFromInvoices, Localize.CashFromInvoicesEnum},
                {(int)BillType.CashDeposit, Localize.CashDepositEnum},
                {(int)BillType.CashWithdrawal, Localize.CashWithdrawalEnum},
                {(int)BillType.CashReturn, Localize.CashReturnEnum},
                {(int)BillType.PresonalWithdrawal, Localize.PresonalWithdrawalEnum},
                {(int)BillType.InvoiceReversal, Localize.InvoiceReversalEnum}
            };

        private readonly PosPrinterSettings _printerSet;
        private readonly SettingsManager _settingsManager;
        private readonly int _width = 42;

        public LineBill(SettingsManager settingsManager, PrintBill bill)
        {
            _settingsManager = settingsManager;
            _bill = bill;

            // A configured width of zero keeps the default of 42 characters.
            if (_settingsManager.SerialPrinterSettings.Width != 0)
                _width = _settingsManager.SerialPrinterSettings.Width;
            _printerSet = _settingsManager.PosPrinterSettings;
        }

        #region Print Bill Report

        internal bool Print()
        {
            try
            {
                if (_printerSet.PrintToSerial)
                {
                    // The serial port wrapper is disposed as soon as PrintReport returns or
                    // throws.
                    using (var port = new SerialPrinterWraper(_settingsManager.SerialPrinterSettings))
                    {
                        PrintReport(port);
                    }
                }
                else
                {
                    // The wrapper receives PrintReport as a delegate along with both settings
                    // objects, and is disposed directly after construction.
                    var text = new GenericTextWraper(_settingsManager.PosPrinterSettings, PrintReport, _settingsManager.SerialPrinterSettings);
                    text.Dispose();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure on either path is logged and reported as false instead of being
                // rethrown.
                Log.Error("Error LineEndOfDayReport - LineEndOfDayReport ", ex);
                return false;
            }
        }

        private void PrintReport(IPrintLines port)
        {
            port.Open();

            PrintHeader(port);

            if (_printerSet.StaffPrint && _printerSet.StaffPrintLoc == (int)StaffPrintLocEnum.Begining)
            {
                // At the start, prefix and staff name are joined with no separating space. At the
                // end they are joined with a space.
                LinePrintHelper.PrintLineAligned(port, _printerSet.StaffPrefix + _bill.StaffName, _width,
                _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.StaffPrintAlign);
            }

            LinePrintHelper.PrintLineAligned(port, Localize.BillHeading, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
            LinePrintHelper.PrintLineAligned(port, _bill.Number, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);

            var left = Localize.PosInvoiceDate + _bill.DateBill.ToShortDateString();
            var right = Localize.PosInvoiceTime + _bill.DateBill.ToShortTimeString();
            LinePrintHelper.PrintLeftAndRight(port, left, right, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);

            LinePrintHelper.GoToNextLine(port);
            // The bill-type label is cut to 60% of the width, so a 42-character line allows 25
            // characters.
            var billTypeTxt = LinePrintHelper.TruncateText(_billTypeOut[_bill.BillTypeID], (int)(_width * 0.6));
            LinePrintHelper.PrintLineAligned(port, billTypeTxt, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
            LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);

            left = Localize.PosTotalToPay;
            right = Localize.CurrencySymbol + " " + string.Format(Localize.MoneyFormat, _bill.Cash);
            LinePrintHelper.PrintLeftAndRight(port, left, right, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);

            LinePrintHelper.GoToNextLine(port);

            if (_printerSet.StaffPrint && _printerSet.StaffPrintLoc == (int)StaffPrintLocEnum.End)
            {
                string s = _printerSet.StaffPrefix + " " + _bill.StaffName;
                // The check uses character count. A combined text too long for the line puts the
                // prefix and the name on separate lines, and the name is not truncated.
                if (s.Length < _width)
                    LinePrintHelper.PrintLineAligned(port, s, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.StaffPrintAlign);
                else
                {
                    LinePrintHelper.PrintLineAligned(port, _printerSet.StaffPrefix, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.StaffPrintAlign);
                    LinePrintHelper.PrintLineAligned(port, _bill.StaffName, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.StaffPrintAlign);
                }
            }

            // Blank lines are fed before the cut so the printed text clears the cutter, and both
            // happen before the port is closed.
            LinePrintHelper.AddSpace(port, _settingsManager.SerialPrinterSettings.EndLines);
            LinePrintHelper.CutPaper(port, _settingsManager.SerialPrinterSettings.SelectedCutCode);

            port.Close();
        }

        private void PrintHeader(IPrintLines port)
        {
            foreach (var line in _printerSet.Header.Lines)
            {
                LinePrintHelper.PrintLineAligned(port, line, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.Header.Alingment);
            }

            LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
        }

        #endregion

    }
}
