/*
 * Draws a single cash register slip onto a Graphics surface that the caller provides. Print lays
 * the slip out top to bottom: the shared header, an optional staff line, the number and the
 * date/time row, the bill type text, then the cash total and an optional staff line at the end.
 * The vertical position is kept in a PrintParams object that every helper call advances through
 * its ref parameter, so the order of the calls is the order on paper. That PrintParams is created
 * inside Print and released by Dispose.
 */
using System;
using System.Collections.Generic;
using EldaRex.Graphic.helpers;
using NLog;
using PrinterDTO2;
using PrinterDTO2.Settings;

namespace EldaRex.Graphic
{
    public class BillPrinter : IPosPrint, IDisposable
    {
        private readonly PrintBill _bill;
        /// <summary>
        /// Created on each Print call and disposed in Dispose(bool). It is null until Print has
        /// run.
        /// </summary>
        private PrintParams _printParms;
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps a BillTypeID value to its display text. An ID missing from this map makes the
        /// lookup in Print throw KeyNotFoundException, which is logged and rethrown.
        /// </summary>
        private readonly Dictionary<int, string> _billTypeOut = new Dictionary<int, string>()
                                                                    {
                                                                        {
                                                                            (int) BillType.CashFromInvoices,
                                                                            Localize.CashFromInvoicesEnum
                                                                        },
                                                                        {
                                                                            (int) BillType.CashDeposit,
                                                                            Localize.CashDepositEnum
                                                                        },
                                                                        {
                                                                            (int) BillType.CashWithdrawal,
                                                                            Localize.CashWithdrawalEnum
                                                                        },
                                                                        {
                                                                            (int) BillType.CashReturn,
                                                                            Localize.CashReturnEnum
                                                                        },
                                                                        {
                                                                            (int) BillType.PresonalWithdrawal,
                                                                            Localize.PresonalWithdrawalEnum
                                                                        },
                                                                        {
                                                                            (int) BillType.InvoiceReversal,
                                                                            Localize.InvoiceReversalEnum
                                                                        }
                                                                    };

        public BillPrinter(PrintBill bill)
        {
            _bill = bill;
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
                // Passing true draws a rule under the header lines.
                PosBasics.PrintHeader(printerSet, ref _printParms, true);
                _printParms.YPos += 5;

                // StaffPrintLoc 1 prints prefix and name on their own line above the body. Loc -1
                // prints them below the total.
                if (printerSet.StaffPrint && printerSet.StaffPrintLoc == (int)StaffPrintLocEnum.Begining)
                {
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, printerSet.StaffPrefix + " " + _bill.StaffName, (PrintAlign) printerSet.StaffPrintAlign,
                                                     true);
                    _printParms.YPos += 5;
                }

                PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.BillHeading, PrintAlign.Left, true);


                PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.BillNumber + _bill.Number, PrintAlign.Left, true);

                _printParms.YPos += 5;

                // The date is drawn left-aligned with no newline, and the time is then drawn
                // right-aligned on that same row before the line advances.
                PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.PosInvoiceDate + _bill.DateBill.ToShortDateString(),
                                                 PrintAlign.Left, false);
                PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.PosInvoiceTime + _bill.DateBill.ToShortTimeString(),
                                                 PrintAlign.Right, true);
                _printParms.YPos += 3;

                PosPrinterHelpers.DrawLine(ref _printParms);
                _printParms.GoToNextLine();

                // The type text is cut to 30 units less than the print width.
                string billType = TextTruncator.TruncateText(_billTypeOut[_bill.BillTypeID], (int) (_printParms.Width - 30),
                                                             _printParms);
                PosPrinterHelpers.PrintTextAlign(ref _printParms, billType, PrintAlign.Left, true);
                PosPrinterHelpers.DrawLine(ref _printParms);

                // The label is drawn without a newline so that the right-aligned amount below
                // shares its row.
                PosPrinterHelpers.PrintTextLine(ref _printParms, Localize.PosTotalToPay, false);

                var total = Localize.CurrencySymbol + " " + string.Format(Localize.MoneyFormat, _bill.Cash);

                PosPrinterHelpers.PrintTextAlign(ref _printParms, total, PrintAlign.Right, true);
                _printParms.GoToNextLine();

                if (printerSet.StaffPrint && printerSet.StaffPrintLoc == (int)StaffPrintLocEnum.End)
                {
                    total = printerSet.StaffPrefix + " " + _bill.StaffName;

                    // If the prefix and name fit within the width, they print as one line.
                    // Otherwise the prefix prints alone and the name follows on the next line, cut
                    // to the full width.
                    if (TextTruncator.TextSize(total, _printParms.PrintFont) < _printParms.Width)
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, total, (PrintAlign) printerSet.StaffPrintAlign, true);
                    else
                    {
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, printerSet.StaffPrefix,
                                                         (PrintAlign) printerSet.StaffPrintAlign, true);
                        total = TextTruncator.TruncateText(_bill.StaffName, (int) _printParms.Width, _printParms);
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, total, (PrintAlign) printerSet.StaffPrintAlign, true);
                    }
                    _printParms.YPos += 5;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error Print - BillPrinter ", ex);
                // A bare throw rethrows the original exception with its stack trace after logging,
                // so the caller sees the failure.
                throw;
            }
        }


        /// <summary>
        /// Disposes only the PrintParams built by Print. The null check covers a Dispose call made
        /// before Print ever ran.
        /// </summary>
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
