/*
 * Draws an invoice return (refund) receipt onto a caller-supplied Graphics surface. Print writes,
 * in order: the header, an optional staff line, the return and source numbers, the date/time row,
 * then one block per returned item. After the items come the total, either a tax table or a no-tax
 * statement, the payment type, an optional staff line, the comment and the footer lines.
 * PrintParams carries the drawing position between helper calls and is disposed with this object.
 * The settings manager is consulted only to choose the layout of the no-tax statement.
 */
using System;
using EldaRex.Graphic.helpers;
using EldaRex.Settings;
using NLog;
using PrinterDTO2;
using PrinterDTO2.Settings;

namespace EldaRex.Graphic
{
    class InvoiceReturn : IPosPrint, IDisposable
    {
        private readonly PrintInvoiceReturn _inv;
        private readonly SettingsManager _settingsManager;
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private PrintParams _printParms;

        public InvoiceReturn(SettingsManager settingsManager, PrintInvoiceReturn inv)
        {
            _settingsManager = settingsManager;
            _inv = inv;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Print(System.Drawing.Graphics g, PosPrinterSettings printerSet)
        {
            try
            {
                _printParms = new PrintParams(g, 0, 5, printerSet.PrintWidth, printerSet.SlovenianCharSupport);
                _printParms.YPos += 3;
                // Unlike the bill slip, no rule is drawn under the header here.
                PosBasics.PrintHeader(printerSet, ref _printParms);
                _printParms.GoToNextLine();
                _printParms.GoToNextLine();
                if (printerSet.StaffPrint && printerSet.StaffPrintLoc == (int)StaffPrintLocEnum.Begining)
                {
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, printerSet.StaffPrefix + " " + _inv.StaffName,
                                                     (PrintAlign) printerSet.StaffPrintAlign, true);
                    _printParms.YPos += 5;
                }

                PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.PosInvoiceReturnNumber + _inv.Number,
                                                 PrintAlign.Left, true);
                PosPrinterHelpers.PrintTextAlign(ref _printParms,
                                                 Localize.PosInvoiceReturnSourceNumber + _inv.SourceNumber,
                                                 PrintAlign.Left, true);

                _printParms.YPos += 5;

                PosPrinterHelpers.PrintTextAlign(ref _printParms,
                                                 Localize.PosInvoiceDate + _inv.InvReturnDate.ToShortDateString(),
                                                 PrintAlign.Left, false);
                PosPrinterHelpers.PrintTextAlign(ref _printParms,
                                                 Localize.PosInvoiceTime + _inv.InvReturnDate.ToShortTimeString(),
                                                 PrintAlign.Right, true);
                _printParms.YPos += 3;

                PosPrinterHelpers.DrawLine(ref _printParms);

                // Each item prints a quantity line, then its name, with its price right-aligned on
                // the name's row.
                foreach (PrintInvoiceReturnItem item in _inv.Items)
                {
                    // The Pos2 subtype carries its own unit text. An empty or null unit falls back
                    // to the generic quantity label, which is the only label other items get.
                    if (item is Pos2InvoiceReturnItem)
                    {
                        var posItem = item as Pos2InvoiceReturnItem;
                        if (printerSet.PrintProductNumbers)
                            PosPrinterHelpers.PrintTextLine(ref _printParms,
                                                            posItem.ProductNumber + PrinterStrings.WhiteSpace +
                                                            PrinterStrings.OpenParentheses + item.Quantity +
                                                            PrinterStrings.WhiteSpace +
                                                            (string.IsNullOrEmpty(posItem.Unit)
                                                                 ? Localize.PosQuantity
                                                                 : posItem.Unit) +
                                                            PrinterStrings.ClosedParentheses, true);
                        else
                            PosPrinterHelpers.PrintTextLine(ref _printParms,
                                                            item.Quantity + PrinterStrings.WhiteSpace +
                                                            (string.IsNullOrEmpty(posItem.Unit)
                                                                 ? Localize.PosQuantity
                                                                 : posItem.Unit), true);
                    }
                    else
                    {
                        if (printerSet.PrintProductNumbers)
                            PosPrinterHelpers.PrintTextLine(ref _printParms,
                                                            item.ProductNumber + PrinterStrings.WhiteSpace +
                                                            PrinterStrings.OpenParentheses + item.Quantity +
                                                            PrinterStrings.WhiteSpace + Localize.PosQuantity +
                                                            PrinterStrings.ClosedParentheses, true);
                        else
                            PosPrinterHelpers.PrintTextLine(ref _printParms,
                                                            item.Quantity + PrinterStrings.WhiteSpace + Localize.PosQuantity, true);
                    }

                    // The name is cut 30 units short of the width, leaving room for the price
                    // drawn on the same row.
                    string prodName = TextTruncator.TruncateText(item.ProductName, (int) (_printParms.Width - 30),
                                                                 _printParms);
                    // No newline, so the price that follows lands on this row.
                    PosPrinterHelpers.PrintTextLine(ref _printParms, prodName, false);

                    decimal price;
                    if (_inv.Taxed)
                    {
                        // On a taxed return, the tax is added to the line sum. For example,
                        // PriceSum 10 with Ddv 22 gives 10 + 10 × 0.22 = 12.20.
                        price = item.PriceSum + (item.PriceSum*(item.Ddv/100));
                    }
                    else
                        price = item.PriceSum;

                    // A negative price prints as its magnitude followed by a trailing minus; for
                    // example, -12.20 prints as the currency symbol, then 12.20, then "-".
                    var sum = Localize.CurrencySymbol + " " + string.Format(Localize.MoneyFormat, Math.Abs(price)) +
                              (price < 0 ? "-" : "");
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, sum, PrintAlign.Right, true);
                }
                _printParms.GoToNextLine();
                PosPrinterHelpers.DrawLine(ref _printParms);

                _printParms.YPos += 5;

                PosPrinterHelpers.PrintTextLine(ref _printParms, Localize.PosTotalReturned, false);
                 
                // The total is taken directly from _inv.Total, not summed from the item prices
                // above.
                var total = Localize.CurrencySymbol + " " + string.Format(Localize.MoneyFormat, _inv.Total);

                PosPrinterHelpers.PrintTextAlign(ref _printParms, total, PrintAlign.Right, true);
                _printParms.GoToNextLine();

                if (_inv.Taxed)
                {
                    // PrintTaxes returns at once when Taxes is null, so a taxed return without tax
                    // data prints no table.
                    PosBasics.PrintTaxes(ref _printParms, _inv.Taxes);
                    _printParms.GoToNextLine();
                }
                else
                {
                    // Narrow paper (a print width under 250) or the two-line setting splits the
                    // no-tax statement over two lines; otherwise it prints as one.
                    if (_settingsManager.PosPrinterSettings.PrintWidth < 250 ||
                        _settingsManager.PosPrinterSettings.TwoLineNoTaxStatment)
                    {
                        PosPrinterHelpers.PrintTextLine(ref _printParms, Localize.NoDDVStatmentPart1, true);
                        PosPrinterHelpers.PrintTextLine(ref _printParms, Localize.NoDDVStatmentPart2, true);
                        _printParms.YPos += 3;
                    }
                    else
                    {
                        PosPrinterHelpers.PrintTextLine(ref _printParms, Localize.NoDDVStatment, true);
                        _printParms.YPos += 3;

                    }
                }

                PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.PaymentType + _inv.PaymentTypeName,
                                                 PrintAlign.Left, true);

                if (printerSet.StaffPrint && printerSet.StaffPrintLoc == (int)StaffPrintLocEnum.End)
                {
                    total = printerSet.StaffPrefix + " " + _inv.StaffName;

                    if (TextTruncator.TextSize(total, _printParms.PrintFont) < _printParms.Width)
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, total, (PrintAlign) printerSet.StaffPrintAlign, true);
                    else
                    {
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, printerSet.StaffPrefix,
                                                         (PrintAlign) printerSet.StaffPrintAlign, true);
                        total = TextTruncator.TruncateText(_inv.StaffName, (int) _printParms.Width, _printParms);
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, total, (PrintAlign) printerSet.StaffPrintAlign, true);
                    }
                    _printParms.YPos += 5;
                }


                if (!string.IsNullOrEmpty(_inv.Comment))
                {
                    // Only a comment wider than the print width is wrapped with SplitIntoLines. A
                    // shorter comment prints as one left-aligned line.
                    if (TextTruncator.TextSize(_inv.Comment, _printParms.PrintFont) > printerSet.PrintWidth)
                    {
                        var splited = TextTruncator.SplitIntoLines(_inv.Comment, printerSet.PrintWidth,
                                                                   _printParms.PrintFont);
                        foreach (var line in splited)
                        {
                            // Printing stops at the first empty line from the split, so any lines
                            // after it are not printed.
                            if (string.IsNullOrEmpty(line))
                            {
                                break;
                            }
                            PosPrinterHelpers.PrintTextAlign(ref _printParms, line, PrintAlign.Left, true);
                        }
                    }
                    else
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, _inv.Comment, PrintAlign.Left, true);
                }

                // Footer lines print last, each one using the footer's configured alignment.
                foreach (var footerLine in printerSet.Footer.Lines)
                {
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, footerLine, (PrintAlign) printerSet.Footer.Alingment, true);
                }
            }

            catch (Exception ex)
            {
                Log.Error("Error Print - PosInvoice ", ex);
                // A bare throw rethrows the original exception with its stack trace after logging.
                throw;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_printParms != null)
                    _printParms.Dispose();
            }
        }
    }
}
