/*
 * Draws one invoice as a receipt on a Graphics surface, moving down the page through a vertical
 * cursor held in a shared PrintParams object. Print creates that object and then draws, in order:
 * the header, the buyer block, the number and date, one block per item, discounts, the total, the
 * tax or no-tax statement, the payment type, extra sections for some invoice subtypes, the staff
 * name, the comment, e-tax codes with a QR image, and the footer. Every helper takes the params by
 * ref, so the cursor movement from each call carries into the next one. The concrete invoice
 * subtype decides which extra sections appear and how item quantities are worded.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using EldaRex.Graphic.helpers;
using EldaRex.Settings;
using PrinterDTO2.Settings;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace EldaRex.Graphic
{
    /// <summary>
    /// Keeps one invoice and the settings it is drawn with. The params field is set only inside
    /// Print, so Dispose has nothing to release until Print has run.
    /// </summary>
    internal class PosInvoice : IPosPrint, IDisposable
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        private readonly PrinterDTO2.PrintInvoice _inv;
        private readonly SettingsManager _settingsManager;
        /// <summary>
        /// Replaced by every Print call and null before the first one, which is why Dispose checks
        /// it for null before disposing.
        /// </summary>
        private PrintParams _printParms;

        public PosInvoice(SettingsManager settingsManager, PrinterDTO2.PrintInvoice inv)
        {
            _settingsManager = settingsManager;
            _inv = inv;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Print(Graphics g, PosPrinterSettings printerSet)
        {
            try
            {
                // Each Print call builds new params bound to this Graphics, the configured print
                // width and the character-support flag, so no cursor position survives from an
                // earlier call.
                _printParms = new PrintParams(g, 0, 5, printerSet.PrintWidth, printerSet.SlovenianCharSupport);

                _printParms.YPos += 3;

                // The header helper takes the params by ref and leaves YPos below the header it
                // drew. Everything after it continues from that position.
                PosBasics.PrintHeader(printerSet, ref _printParms, false);

                _printParms.GoToNextLine();

                // Only B2B invoices get the firm name, address and VAT number lines. They use the
                // header's alignment so they line up with the header block above.
                var b2BInvoice = _inv as PrinterDTO2.PrintB2BInvoice;
                if (b2BInvoice != null)
                {
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, b2BInvoice.FirmName, (PrintAlign)printerSet.Header.Alingment);
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, b2BInvoice.FirmAddress, (PrintAlign)printerSet.Header.Alingment);
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, b2BInvoice.FirmVatNumber, (PrintAlign)printerSet.Header.Alingment);

                    _printParms.YPos += 3;
                }

                PrintClient(printerSet);

                _printParms.GoToNextLine();

                // StaffPrintLoc 1 places prefix and name on their own line near the top; -1 places
                // them near the bottom. Other values print neither.
                if (printerSet.StaffPrint && printerSet.StaffPrintLoc == (int)PrinterDTO2.StaffPrintLocEnum.Begining)
                {
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, printerSet.StaffPrefix + " " + _inv.StaffName, (PrintAlign)printerSet.StaffPrintAlign);
                    _printParms.YPos += 5;
                }

                // Quabenix invoices use a fixed literal label in front of the number. Every other
                // invoice uses the localized invoice-number label.
                if (_inv is PrinterDTO2.QuabenixInvoice)
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, "Št. dobavnice:" + _inv.Number, PrintAlign.Left);
                else
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.PosInvoiceNumber + _inv.Number, PrintAlign.Left);
                _printParms.YPos += 5;

                // The date goes out left-aligned with false, and the time then goes out
                // right-aligned. This is the same label/value pairing used later in this method,
                // where a left text passed false is followed by its right-aligned value.
                PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.PosInvoiceDate + _inv.InvDate.ToShortDateString(), PrintAlign.Left, false);
                PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.PosInvoiceTime + _inv.InvDate.ToShortTimeString(), PrintAlign.Right);
                _printParms.YPos += 3;

                PosPrinterHelpers.DrawLine(ref _printParms);

                // Each item prints up to three things in order: a quantity line whose format
                // depends on the item subtype, the truncated product name, and the right-aligned
                // line amount.
                foreach (var item in _inv.Items)
                {
                    // Quabenix items show the quantity with two decimals and the price in currency
                    // format per unit. For example, quantity 2 and unit "kg" begin as "2.00 kg("
                    // followed by the price and "/kg)".
                    var quabenixItem = item as PrinterDTO2.QuabenixInvoiceItem;
                    if (quabenixItem != null)
                    {
                        string unit = quabenixItem.Unit;
                        if (printerSet.PrintProductNumbers)
                            PosPrinterHelpers.PrintTextAlign(ref _printParms, quabenixItem.ProductNumber + "(" + quabenixItem.Quantity.ToString("N2") + " " + unit + ")" + Localize.CashPerUnit + quabenixItem.Price.ToString("C2") + "/" + unit, PrintAlign.Left);
                        else
                            PosPrinterHelpers.PrintTextAlign(ref _printParms, quabenixItem.Quantity.ToString("N2") + " " + unit + "(" + quabenixItem.Price.ToString("C2") + "/" + unit + ")", PrintAlign.Left);
                    }
                    else if (item is PrinterDTO2.Pos2InvoiceItem)
                    {

                        // If Unit is null or empty, Pos2 items fall back to the localized quantity
                        // word, so the line never ends with a bare space.
                        var pos2Item = item as PrinterDTO2.Pos2InvoiceItem;
                        if (printerSet.PrintProductNumbers)
                            PosPrinterHelpers.PrintTextLine(ref _printParms, pos2Item.ProductNumber + "(" + pos2Item.Quantity + " " + (string.IsNullOrEmpty(pos2Item.Unit) ? Localize.PosQuantity : pos2Item.Unit) + ")", true);
                        else
                            PosPrinterHelpers.PrintTextLine(ref _printParms, pos2Item.Quantity + " " + (string.IsNullOrEmpty(pos2Item.Unit) ? Localize.PosQuantity : pos2Item.Unit), true);
                    }
                    else
                    {
                        // Items of any other subtype always use the localized quantity word and
                        // never a unit.
                        if (printerSet.PrintProductNumbers)
                            PosPrinterHelpers.PrintTextLine(ref _printParms, item.ProductNumber + "(" + item.Quantity + " " + Localize.PosQuantity + ")", true);
                        else
                            PosPrinterHelpers.PrintTextLine(ref _printParms, item.Quantity + " " + Localize.PosQuantity, true);
                    }

                    // The name is cut to the print width minus 30 units. With a width of 200 the
                    // name may take at most 170.
                    string s = TextTruncator.TruncateText(item.ProductName, (int)(_printParms.Width - 30), _printParms);
                    PosPrinterHelpers.PrintTextLine(ref _printParms, s, false);

                    decimal sum;
                    // On taxed invoices each line amount is PriceSum grossed up by the item's Ddv
                    // percentage. On untaxed invoices PriceSum is printed unchanged.
                    if (_inv.Taxed)
                    {
                        sum = item.PriceSum + (item.PriceSum * (item.Ddv / 100));
                    }
                    else
                    {
                        sum = item.PriceSum;
                    }

                    // The amount is formatted from its absolute value, and a minus sign is
                    // appended after it. A sum of -5 prints the currency symbol, a space, 5 in the
                    // money format, and then "-".
                    s = Localize.CurrencySymbol + " " + string.Format(Localize.MoneyFormat, Math.Abs(sum)) + (sum < 0 ? "-" : "");
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, s, PrintAlign.Right);
                }

                _printParms.GoToNextLine();
                PosPrinterHelpers.DrawLine(ref _printParms);
                _printParms.YPos += 5;

                string amount;
                // This block appears only when at least one discount is positive, and each
                // discount prints only if it is positive. Zero or negative discounts produce no
                // line and no closing separator.
                if (_inv.PopByProduct > 0 || _inv.TotalPopOnInvoice > 0)
                {
                    if (_inv.PopByProduct > 0)
                    {
                        PosPrinterHelpers.PrintTextLine(ref _printParms, Localize.PosDiscountProduct, false);
                        amount = Localize.CurrencySymbol + " " + string.Format(Localize.MoneyFormat, _inv.PopByProduct);
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, amount, PrintAlign.Right);
                    }

                    if (_inv.TotalPopOnInvoice > 0)
                    {
                        PosPrinterHelpers.PrintTextLine(ref _printParms, Localize.PosDiscountInvoice, false);
                        amount = Localize.CurrencySymbol + " " + string.Format(Localize.MoneyFormat, _inv.TotalPopOnInvoice);
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, amount, PrintAlign.Right);
                    }

                    _printParms.YPos += 5;
                    PosPrinterHelpers.DrawLine(ref _printParms);
                }

                PosPrinterHelpers.PrintTextLine(ref _printParms, Localize.PosTotalToPay, false);
                // The total comes directly from the invoice's Total and is not rebuilt from the
                // item amounts printed above.
                amount = Localize.CurrencySymbol + " " + string.Format(Localize.MoneyFormat, _inv.Total);
                PosPrinterHelpers.PrintTextAlign(ref _printParms, amount, PrintAlign.Right);

                _printParms.GoToNextLine();

                // Taxed invoices get the tax breakdown. Untaxed ones get the no-VAT statement
                // instead, followed by part 3 in both layouts.
                if (_inv.Taxed)
                {
                    PosBasics.PrintTaxes(ref _printParms, _inv.Taxes);
                    _printParms.GoToNextLine();
                }
                else
                {
                    // This width test reads the settings manager's printer settings, not the
                    // printerSet argument. A width under 250, or the two-line flag, splits the
                    // statement into parts 1 and 2. A width of 300 without the flag prints the
                    // single-line form.
                    if (_settingsManager.PosPrinterSettings.PrintWidth < 250 || _settingsManager.PosPrinterSettings.TwoLineNoTaxStatment)
                    {
                        PosPrinterHelpers.PrintTextLine(ref _printParms, Localize.NoDDVStatmentPart1, true);
                        PosPrinterHelpers.PrintTextLine(ref _printParms, Localize.NoDDVStatmentPart2, true);
                    }
                    else
                    {
                        PosPrinterHelpers.PrintTextLine(ref _printParms, Localize.NoDDVStatment, true);
                    }
                    PosPrinterHelpers.PrintTextLine(ref _printParms, Localize.NoDDVStatmentPart3, true);
                    _printParms.YPos += 3;
                }

                PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.PaymentType + _inv.PaymentTypeName, PrintAlign.Left);

                // The loyalty section appears only for Daltatia invoices whose Bonuses.ClientID is
                // above 1, so IDs 0 and 1 print nothing here. Points before and after are printed
                // as whole numbers with group separators.
                var daltatiaInvoice = _inv as PrinterDTO2.DaltatiaInvoice;
                if (daltatiaInvoice != null)
                {
                    if (daltatiaInvoice.Bonuses.ClientID > 1)
                    {
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, daltatiaInvoice.Bonuses.Heading, PrintAlign.Center);
                        _printParms.YPos += 3;
                        PosPrinterHelpers.DrawLine(ref _printParms);
                        _printParms.YPos += 2;
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.DaltatiaMember + daltatiaInvoice.Bonuses.ClientName, PrintAlign.Left, true);
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.PointsBefore, PrintAlign.Left, false);
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, daltatiaInvoice.Bonuses.PointsBefore.ToString("N0"), PrintAlign.Right);
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.PointsAfter, PrintAlign.Left, false);
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, daltatiaInvoice.Bonuses.PointsAfter.ToString("N0"), PrintAlign.Right);

                        _printParms.YPos += 3;
                        // The bonus lines are printed as given, each left-aligned, with no
                        // truncation or wrapping.
                        foreach (string bonusLine in daltatiaInvoice.Bonuses.BonusLines)
                        {
                            PosPrinterHelpers.PrintTextAlign(ref _printParms, bonusLine, PrintAlign.Left);
                        }
                    }
                }

                var quabenixInvoice = _inv as PrinterDTO2.QuabenixInvoice;
                if (quabenixInvoice != null)
                {
                    // The worker credit section uses the same ClientID > 1 rule. Credit before and
                    // after are printed in the current culture's currency format.
                    if (quabenixInvoice.ClientID > 1)
                    {
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, quabenixInvoice.Heading, PrintAlign.Center);
                        _printParms.YPos += 3;
                        PosPrinterHelpers.DrawLine(ref _printParms);
                        _printParms.YPos += 2;
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.QuabenixWorker + quabenixInvoice.ClientName, PrintAlign.Left, true);
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.CardNumber + quabenixInvoice.CardNumber, PrintAlign.Left, true);
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.CreditBefore, PrintAlign.Left, false);
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, quabenixInvoice.CreditBefor.ToString("C2"), PrintAlign.Right);
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.CreditAfter, PrintAlign.Left, false);
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, quabenixInvoice.CreditAfter.ToString("C2"), PrintAlign.Right);

                        // A completed reservation and a newly added one are each printed only if
                        // present, so either, both or neither can appear.
                        if (quabenixInvoice.CompletedReservation != null)
                        {
                            PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.QuabenixReservationClosed + quabenixInvoice.CompletedReservation.Id, PrintAlign.Left);
                            // A SelectedMeal of 5 prints the cold-meal label. Any other value
                            // prints the meal label followed by the number itself.
                            PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.ForDay + quabenixInvoice.CompletedReservation.ForDay.ToShortDateString() + Localize.QuabenixShift +
                                quabenixInvoice.CompletedReservation.SelectedTime + " " + (quabenixInvoice.CompletedReservation.SelectedMeal != 5 ? Localize.QuabenixMeal + " " + quabenixInvoice.CompletedReservation.SelectedMeal : Localize.QuabenixColdMeal), PrintAlign.Left);
                        }
                        if (quabenixInvoice.AddedReservation != null)
                        {
                            PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.QuabenixNewReservation + quabenixInvoice.AddedReservation.Id, PrintAlign.Left);
                            PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.ForDay + quabenixInvoice.AddedReservation.ForDay.ToShortDateString() + Localize.QuabenixShift +
                                                                           quabenixInvoice.AddedReservation.SelectedTime + " " + (quabenixInvoice.AddedReservation.SelectedMeal != 5 ? Localize.QuabenixMeal + " " + quabenixInvoice.AddedReservation.SelectedMeal : Localize.QuabenixColdMeal), PrintAlign.Left);
                        }

                        _printParms.YPos += 3;
                    }
                }

                if (printerSet.StaffPrint && printerSet.StaffPrintLoc == (int)PrinterDTO2.StaffPrintLocEnum.End)
                {
                    string text = printerSet.StaffPrefix + " " + _inv.StaffName;
                    // If the measured width of prefix plus name fits, one line is printed.
                    // Otherwise the prefix gets its own line, and the name is truncated to the
                    // full print width on the next line.
                    if (TextTruncator.TextSize(text, _printParms.PrintFont) < _printParms.Width)
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, text, (PrintAlign)printerSet.StaffPrintAlign);
                    else
                    {
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, printerSet.StaffPrefix, (PrintAlign)printerSet.StaffPrintAlign);
                        text = TextTruncator.TruncateText(_inv.StaffName, (int)_printParms.Width, _printParms);
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, text, (PrintAlign)printerSet.StaffPrintAlign);
                    }
                    _printParms.YPos += 5;
                }

                if (!string.IsNullOrEmpty(_inv.Comment))
                {
                    // A comment wider than the print width is split into lines. The loop stops at
                    // the first null or empty entry, so nothing after such an entry is printed.
                    if (TextTruncator.TextSize(_inv.Comment, _printParms.PrintFont) > printerSet.PrintWidth)
                    {
                        var lines = TextTruncator.SplitIntoLines(_inv.Comment, printerSet.PrintWidth, _printParms.PrintFont);
                        foreach (string cmtLine in lines)
                        {
                            if (string.IsNullOrEmpty(cmtLine)) break;
                            PosPrinterHelpers.PrintTextAlign(ref _printParms, cmtLine, PrintAlign.Left);
                        }
                    }
                    else
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, _inv.Comment, PrintAlign.Left);
                }

                // For e-tax invoices the EOR and ZOI codes are printed in the small font. The
                // normal font is restored before the QR image so later lines are unaffected.
                if (_inv is PrinterDTO2.ETaxInvoice)
                {
                    var eTaxInv = _inv as PrinterDTO2.ETaxInvoice;
                    _printParms.UseSmallFont();
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, "EOR:" + eTaxInv.EOR, PrintAlign.Left);
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, "ZOI:" + eTaxInv.ZOI, PrintAlign.Left);
                    _printParms.UseNormalFont();
                    // ZXing encodes the invoice's QR text as a QR code image. The image is copied
                    // into a Bitmap for drawing, and both are disposed once drawn.
                    var qrWriter = new BarcodeWriter();
                    qrWriter.Format = BarcodeFormat.QR_CODE;
                    using (Image img = qrWriter.Write(eTaxInv.QR))
                    using (var bitmap = new Bitmap(img))
                        PosPrinterHelpers.Draw(ref _printParms, bitmap);
                }


                // Footer lines come last, each using the footer's configured alignment.
                foreach (string aLine in printerSet.Footer.Lines)
                {
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, aLine, (PrintAlign)printerSet.Footer.Alingment);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, so the caller still sees the failure.
                // Anything drawn before the exception stays on the Graphics surface.
                Log.Error("Error Print - PosInvoice ", ex);
                throw;
            }
        }

        /// <summary>
        /// The buyer block is printed only when the setting is on, a client is present and its
        /// ClientID is not 1. Unlike the subtype sections, ID 0 does print here.
        /// </summary>
        private void PrintClient(PosPrinterSettings printerSet)
        {
            if (printerSet.PrintClient && _inv.Client != null && _inv.Client.ClientID != 1)
            {
                PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.ForClient, PrintAlign.Left);
                _printParms.YPos += 2;

                if (_inv.Client.IsFirm)
                {
                    // A firm name wider than the print width is split into lines, stopping at the
                    // first empty one. A name that fits is indented by one leading space, like the
                    // address lines after it.
                    if (TextTruncator.TextSize(_inv.Client.Name, _printParms.PrintFont) > printerSet.PrintWidth)
                    {
                        var lines = TextTruncator.SplitIntoLines(_inv.Client.Name, printerSet.PrintWidth, _printParms.PrintFont);
                        foreach (string firmName in lines)
                        {
                            if (string.IsNullOrEmpty(firmName)) break;
                            PosPrinterHelpers.PrintTextAlign(ref _printParms, firmName, PrintAlign.Left);
                        }
                    }
                    else
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, " " + _inv.Client.Name, PrintAlign.Left);

                    PosPrinterHelpers.PrintTextAlign(ref _printParms, " " + _inv.Client.Address, PrintAlign.Left);
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, " " + _inv.Client.PostNum + " " + _inv.Client.PostName, PrintAlign.Left);
                    PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.TaxIdNumber + _inv.Client.TaxNumber, PrintAlign.Left);
                }
                else
                {
                    // If "first last" is wider than the print width, first and last name each get
                    // their own line. Neither is truncated.
                    if (TextTruncator.TextSize(_inv.Client.FirstName + " " + _inv.Client.LastName, _printParms.PrintFont) > printerSet.PrintWidth)
                    {
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, _inv.Client.FirstName, PrintAlign.Left);
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, _inv.Client.LastName, PrintAlign.Left);
                    }
                    else
                    {
                        PosPrinterHelpers.PrintTextAlign(ref _printParms, _inv.Client.FirstName + " " + _inv.Client.LastName, PrintAlign.Left);
                    }
                }
                _printParms.YPos += 3;
            }
        }

        /// <summary>
        /// Only managed resources are released, and only when called with true from Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_printParms != null) _printParms.Dispose();
            }
        }
    }
}
