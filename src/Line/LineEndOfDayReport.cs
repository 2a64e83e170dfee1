/*
 * Builds and prints an end-of-day report on a line printer from data handed to the constructor: a
 * cash diary, a summary by payment type, turnover, invoice summaries, tax totals and a staff name.
 * Print picks the output path from the POS printer settings, either a serial port wrapper or a
 * generic text wrapper, and both paths are given PrintReport to write through an IPrintLines.
 * PrintReport opens the port, writes the sections in a fixed order through the static
 * LinePrintHelper, feeds blank lines, cuts and closes. Every section formats its text to _width
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using PrinterDTO2;
using PrinterDTO2.Settings;
using EldaRex.Settings;


namespace EldaRex.Line
{
    public class LineEndOfDayReport
    {
        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// _byPaymentType, _diary and _taxes may be null, and their sections are then skipped.
        /// _turnOver has no such check and is read in both PrintTrunOver and PrintReportHeader.
        /// </summary>
        private readonly BillDiary _byPaymentType;
        private readonly BillDiary _diary;
        private readonly List<PosInvSummary> _inv;
        private readonly PosPrinterSettings _printerSet;
        private readonly SettingsManager _settingsManager;
        private readonly string _staffName;
        private readonly TaxSummary _taxes;
        private readonly TurnOverForDay _turnOver;
        /// <summary>
        /// Default line width in characters. The constructor replaces it with
        /// SerialPrinterSettings.Width only when that value is not 0, so a stored 0 keeps 42. The
        /// same width is used whichever output path Print takes.
        /// </summary>
        private readonly int _width = 42;

        /// <summary>
        /// Maps a bill's BillType to its localized label in PrintBillDiary. The indexer throws
        /// KeyNotFoundException for a BillType not listed here. Print's catch then turns that into
        /// a false return after the earlier sections have already been written.
        /// </summary>
        private readonly Dictionary<int, string> _billTypeOut =
            new Dictionary<int, string>
            {
                {(int)PosBills.EnumOut.CashFromInvoices, Localize.CashFromInvoicesEnum},
                {(int)PosBills.EnumOut.CashDeposit, Localize.CashDepositEnum},
                {(int)PosBills.EnumOut.CashWithdrawal, Localize.CashWithdrawalEnum},
                {(int)PosBills.EnumOut.CashReturn, Localize.CashReturnEnum},
                {(int)PosBills.EnumOut.PresonalWithdrawal, Localize.PresonalWithdrawalEnum},
                {(int)PosBills.EnumOut.InvoiceReversal, Localize.InvoiceReversalEnum}
            };

        public LineEndOfDayReport(SettingsManager settingsManager, BillDiary diary, TurnOverForDay turnOver,
                              BillDiary byPaymentType, List<PosInvSummary> inv, TaxSummary taxes, string staffName)
        {
            if(settingsManager.SerialPrinterSettings.Width != 0)
                _width = settingsManager.SerialPrinterSettings.Width;
            _settingsManager = settingsManager;
            _diary = diary;
            _turnOver = turnOver;
            _byPaymentType = byPaymentType;
            _inv = inv;
            _taxes = taxes;
            _staffName = staffName;
            _printerSet = _settingsManager.PosPrinterSettings;
        }

        /// <summary>
        /// Returns true once either output path finishes without an exception. Any exception is
        /// logged and turned into false, so callers never see it.
        /// </summary>
        internal bool Print()
        {
            try
            {
                // On the serial path the wrapper is created and PrintReport runs at once. The
                // using block disposes the wrapper, which closes the serial port even when
                // PrintReport throws partway through.
                if (_printerSet.PrintToSerial)
                {
                    using (var port = new SerialPrinterWraper(_settingsManager.SerialPrinterSettings))
                    {
                        PrintReport(port);
                    }

                    return true;
                }
                else
                {
                    // Nothing here calls PrintReport directly. It is passed as a delegate to
                    // GenericTextWraper together with both settings objects, and the wrapper is
                    // disposed as soon as it has been constructed.
                    using(var t = new GenericTextWraper(_settingsManager.PosPrinterSettings, PrintReport, _settingsManager.SerialPrinterSettings))
                    { }
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error("Error LineEndOfDayReport - LineEndOfDayReport ", e);
                return false;
            }
        }

        /// <summary>
        /// Open has to come first, because every later write goes to the opened port. After the
        /// sections, EndLines blank lines are fed and the cut is requested. An exception in any
        /// section skips the cut and Close, and on the serial path the wrapper's Dispose still
        /// closes the port.
        /// </summary>
        private void PrintReport(IPrintLines port)
        {
            port.Open();
            PrintHeader(port);
            PrintReportHeader(port);
            PrintBillDiary(port);
            PrintSummeryByPaymentTypes(port);
            PrintTrunOver(port);
            PrintInvoices(port);
            PrintTaxSummary(port);

            LinePrintHelper.AddSpace(port, _settingsManager.SerialPrinterSettings.EndLines);
            LinePrintHelper.CutPaper(port, _settingsManager.SerialPrinterSettings.SelectedCutCode);
            port.Close();
        }


        /// <summary>
        /// Prints up to two tax-rate rows in four columns. The column header and its rule appear
        /// only if at least one tax sum is nonzero. A rate whose tax sum is zero is left out even
        /// when its base is not. Example: base 100.00 at 22.00% with tax 22.00 prints a fourth
        /// column of 122.00, which is base plus tax.
        /// </summary>
        private void PrintTaxSummary(IPrintLines port)
        {
            if (_taxes == null)
                return;
            string col1, col2, col3, col4;
            if (_taxes.Ddv1Sum != 0 || _taxes.Ddv2Sum != 0)
            {
                LinePrintHelper.GoToNextLine(port);
                col1 = Localize.PosDDvStopnja;
                col2 = Localize.PosOsnova;
                col3 = Localize.PosDDV;
                col4 = Localize.Sum;
                LinePrintHelper.PrintTab(port, col1, col2, col3, col4, _width,
                _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left, PrintAlign.Right, PrintAlign.Right, PrintAlign.Right);
                LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            }
            if (_taxes.Ddv1Sum != 0)
            {
                col1 = _taxes.DDV1.ToString("N2") + "%";
                col2 = _taxes.Base1.ToString("N2");
                col3 = String.Format(Localize.PercentFormat, _taxes.Ddv1Sum);
                col4 = (_taxes.Base1 + _taxes.Ddv1Sum).ToString("N2");
                LinePrintHelper.PrintTab(port, col1, col2, col3, col4, _width,
                    _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left, PrintAlign.Right, PrintAlign.Right, PrintAlign.Right);
            }
            if (_taxes.Ddv2Sum != 0)
            {
                col1 = _taxes.DDV2.ToString("N2") + "%";
                col2 = _taxes.Base2.ToString("N2");
                col3 = String.Format(Localize.PercentFormat, _taxes.Ddv2Sum);
                col4 = (_taxes.Base2 + _taxes.Ddv2Sum).ToString("N2");
                LinePrintHelper.PrintTab(port, col1, col2, col3, col4, _width,
                    _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left, PrintAlign.Right, PrintAlign.Right, PrintAlign.Right);
            }
        }

        /// <summary>
        /// Min and Max go through int? so an empty _inv prints 0000 to 0000; _inv is not
        /// null-checked.
        /// </summary>
        private void PrintInvoices(IPrintLines port)
        {
            LinePrintHelper.GoToNextLine(port);
            LinePrintHelper.PrintLineAligned(port,
                                             Localize.InvoicesIncuded + (_inv.Min(x => (int?) x.ClientInvoiceID) ?? 0).ToString("0000") + Localize.To +
                                             (_inv.Max(x => (int?) x.ClientInvoiceID) ?? 0).ToString("0000"), _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Center);

            string s1 = Localize.InvoiceNum;
            string s2 = Localize.Discount;
            string s3 = Localize.Total;
            LinePrintHelper.PrintTab(port, s1, s2, s3, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left, PrintAlign.Right, PrintAlign.Right);
            LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            // totals adds up only the Total of each listed invoice. Discount is printed per row
            // but never summed, and an empty list gives a total of 0.
            decimal totals = 0;
            foreach (PosInvSummary line in _inv)
            {
                s1 = line.ClientInvoiceID.ToString("0000");
                s2 = line.Discount.ToString("N2");
                s3 = line.Total.ToString("N2");
                LinePrintHelper.PrintTab(port, s1, s2, s3, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left, PrintAlign.Right, PrintAlign.Right);
                totals += line.Total;
            }
            LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            s1 = Localize.Total;
            s2 = String.Format(Localize.MoneyFormat, totals);
            LinePrintHelper.PrintLeftAndRight(port, s1, s2, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            LinePrintHelper.GoToNextLine(port);
        }

        /// <summary>
        /// Each turnover entry prints its label, Services or Products, with the quantity in
        /// parentheses on the left and its sum to two decimals on the right. Unlike the cash and
        /// payment-type sections, this one prints no total row.
        /// </summary>
        private void PrintTrunOver(IPrintLines port)
        {
            LinePrintHelper.PrintLineAligned(port, Localize.ByTurnoverType, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Center);
            LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            string s1;
            string s2;
            foreach (InvoicedSummary line in _turnOver.Turnover)
            {
                s1 = (line.IsService ? Localize.Services : Localize.Products) + "(" + line.Quantity + ")";
                s2 = line.Sum.ToString("N2");
                LinePrintHelper.PrintLeftAndRight(port, s1, s2, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            }
            LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
        }

        private void PrintSummeryByPaymentTypes(IPrintLines port)
        {
            if (_byPaymentType == null)
                return;
            LinePrintHelper.PrintLineAligned(port, Localize.ByPaymentType, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Center);
            LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            string s1;
            string s2;
            foreach (BillsSummary line in _byPaymentType.Bills)
            {
                // Labels are cut to 60% of the width so the amount fits on the right. At width 42
                // that is (int)25.2 = 25 characters, so a longer label becomes its first 22
                // characters followed by three dots.
                s1 = LinePrintHelper.TruncateText(line.Name + " (" + line.Quantity + ")", (int)(_width * .6));
                s2 = String.Format(Localize.MoneyFormat, line.Total);
                LinePrintHelper.PrintLeftAndRight(port, s1, s2, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            }
            LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            // The total and the blank line after it appear only when there is at least one bill.
            // With no bills the section ends at the dashed rule.
            if (_byPaymentType.Bills.Any())
            {
                s1 = Localize.Total;
                s2 = String.Format(Localize.MoneyFormat, _byPaymentType.Bills.Sum(x => x.Total));
                LinePrintHelper.PrintLeftAndRight(port, s1, s2, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                LinePrintHelper.GoToNextLine(port);
            }
        }

        /// <summary>
        /// Starts with the register amount at the start of the day, then prints one line per bill
        /// type, labelled through _billTypeOut. The end amount is printed as RegisterAtEnd is
        /// stored, not computed from the lines above, and only when there is at least one bill.
        /// </summary>
        private void PrintBillDiary(IPrintLines port)
        {
            if (_diary == null)
                return;
            LinePrintHelper.PrintLineAligned(port, Localize.CashReport, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Center);
            LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            var s1 = LinePrintHelper.TruncateText(Localize.CashAtStart, (int)(_width * .6));
            var s2 = String.Format(Localize.MoneyFormat, _diary.RegisterAtStart);
            LinePrintHelper.PrintLeftAndRight(port, s1, s2, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            foreach (BillsSummary line in _diary.Bills)
            {
                s1 = LinePrintHelper.TruncateText(_billTypeOut[line.BillType] + " (" + line.Quantity + ")", (int)(_width * .6));
                s2 = String.Format(Localize.MoneyFormat, line.Total);
                LinePrintHelper.PrintLeftAndRight(port, s1, s2, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            }
            LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
            if (_diary.Bills.Any())
            {
                s1 = Localize.CashAtEnd;
                s2 = String.Format(Localize.MoneyFormat, _diary.RegisterAtEnd);
                LinePrintHelper.PrintLeftAndRight(port, s1, s2, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                LinePrintHelper.GoToNextLine(port);
            }
        }

        private void PrintReportHeader(IPrintLines port)
        {
            LinePrintHelper.PrintLineAligned(port, Localize.DoneBy + _staffName, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
            LinePrintHelper.PrintLineAligned(port, Localize.DayReport, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
            // The date uses the current culture's short date pattern.
            LinePrintHelper.PrintLeftAndRight(port, Localize.ForDayReport, _turnOver.Date.ToString("d"), _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
        }

        /// <summary>
        /// Each configured header line is aligned by Header.Alingment cast to PrintAlign. A value
        /// other than Left, Center or Right prints nothing for that line, because
        /// PrintLineAligned's default branch does nothing.
        /// </summary>
        private void PrintHeader(IPrintLines port)
        {
            foreach (string line in _printerSet.Header.Lines)
            {
                LinePrintHelper.PrintLineAligned(port, line, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.Header.Alingment);
            }
            LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
        }
    }
}
