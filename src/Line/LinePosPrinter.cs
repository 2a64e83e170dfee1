/*
 * Lays out a till receipt for a PrintInvoice on a fixed-width line device. It prints the header,
 * client or firm details, staff name, invoice number, date and time, the items with their totals,
 * discounts, the amount to pay, a VAT table or a no-VAT statement, and the payment type. Some
 * invoice subclasses add loyalty or meal reservation blocks, and the receipt ends with staff,
 * comment and footer lines. Print picks a serial port or the Windows printer wrapper, and both
 * receive the layout from PrintReport through the IPrintLines interface. Every line is built with
 * LinePrintHelper from _width columns and the Slovenian character setting, and invoice and item
 * subtypes are detected by type tests while printing.
 */
using System;
using EldaRex.Settings;
using NLog;
using PrinterDTO2;
using PrinterDTO2.Settings;

namespace EldaRex.Line
{
    public class LinePosPrinter
    {
        private readonly PrintInvoice _inv;
        private readonly PosPrinterSettings _printerSet;
        private readonly SettingsManager _settingsManager;
        /// <summary>
        /// Receipt width in characters: 42 unless the serial settings give a non-zero width. It is
        /// used for every aligned line and for the product name wrap limit in TruncateText.
        /// </summary>
        private readonly int _width = 42;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public LinePosPrinter(SettingsManager settingsManager, PrintInvoice inv)
        {
            if (settingsManager.SerialPrinterSettings.Width != 0)
                _width = settingsManager.SerialPrinterSettings.Width;
            _settingsManager = settingsManager;
            _printerSet = _settingsManager.PosPrinterSettings;
            _inv = inv;
        }


        /// <summary>
        /// Returns true once the receipt was produced and false when any exception escaped the port
        /// setup or PrintReport; the exception is only logged.
        /// </summary>
        internal bool Print()
        {
            try
            {
                if (_printerSet.PrintToSerial)
                {
                    // The using block disposes the serial wrapper even when PrintReport throws.
                    using (var port = new SerialPrinterWraper(_settingsManager.SerialPrinterSettings))
                    {
                        PrintReport(port);
                    }
                }
                else
                {
                    // Constructing the generic wrapper runs the whole print, calling PrintReport
                    // back from its page handler, so the object is disposed straight away to
                    // release its font.
                    var port = new GenericTextWraper(_settingsManager.PosPrinterSettings, PrintReport, _settingsManager.SerialPrinterSettings);
                    port.Dispose();
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Error Print - LinePosPrinter ", e);
                return false;
            }
        }
        /// <summary>
        /// Writes the receipt top to bottom; the order of calls is the printed order, since every
        /// helper call sends its lines to the port at once.
        /// </summary>
        private void PrintReport(IPrintLines port)
        {
            try
            {
                port.Open();
                foreach (var line in _printerSet.Header.Lines)
                {
                    LinePrintHelper.PrintLineAligned(port, line, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.Header.Alingment);
                }
                LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                PrintClient(port);
                // B2B invoices add the firm's name, address and VAT number under the client block,
                // using the header alignment.
                var b2bInvoice = _inv as PrintB2BInvoice;
                if (b2bInvoice != null)
                {
                    LinePrintHelper.PrintLineAligned(port, b2bInvoice.FirmName, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.Header.Alingment);
                    LinePrintHelper.PrintLineAligned(port, b2bInvoice.FirmAddress, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.Header.Alingment);
                    LinePrintHelper.PrintLineAligned(port, b2bInvoice.FirmVatNumber, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.Header.Alingment);
                }
                LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                LinePrintHelper.GoToNextLine(port);


                // At the start, prefix and name are joined without a separator and printed as one
                // line, unlike the end position below, which inserts a space and may split the
                // line.
                if (_printerSet.StaffPrint && _printerSet.StaffPrintLoc == (int)StaffPrintLocEnum.Begining)
                {
                    LinePrintHelper.PrintLineAligned(port, _printerSet.StaffPrefix + _inv.StaffName, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.StaffPrintAlign);
                }
                // Quabenix invoices are delivery notes and get a fixed Slovenian label instead of
                // the localized invoice number label.
                if (_inv is QuabenixInvoice)
                    LinePrintHelper.PrintLineAligned(port, "Št. dobavnice:" + _inv.Number, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                else
                    LinePrintHelper.PrintLineAligned(port, Localize.PosInvoiceNumber + _inv.Number, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);

                // Date and time come from the invoice itself, so a reprint shows the original
                // issue time.
                var txtDate = Localize.PosInvoiceDate + _inv.InvDate.ToShortDateString();
                var txtTime = Localize.PosInvoiceTime + _inv.InvDate.ToShortTimeString();
                LinePrintHelper.PrintLeftAndRight(port, txtDate, txtTime, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);

                string txtName;
                string txtPrice;
                // Each item takes two printed lines: a quantity line whose form depends on the
                // item type, then the product name on the left with the line total on the right.
                foreach (var item in _inv.Items)
                {
                    var quabenixItem = item as QuabenixInvoiceItem;
                    if (quabenixItem != null)
                    {
                        var unit = quabenixItem.Unit;
                        string txt;
                        // With product numbers on, the number leads and the quantity with its unit
                        // moves into brackets; Quabenix quantities are always formatted with two
                        // decimals.
                        if (_printerSet.PrintProductNumbers)
                            txt = quabenixItem.ProductNumber + " (" + quabenixItem.Quantity.ToString("N2") + " " + unit + ")";
                        else
                            txt = quabenixItem.Quantity.ToString("N2") + " " + unit;
                        // The unit price of a Quabenix item is shown per unit, for example "2,50
                        // €/kg", with the currency format depending on MoneyFormat.
                        var prCena = string.Format(Localize.MoneyFormat, quabenixItem.Price) + "/" + unit;
                        // Quabenix items put quantity and unit price on one line, left and right.
                        LinePrintHelper.PrintLeftAndRight(port, txt, prCena, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                    }
                    else if (item is Pos2InvoiceItem)
                    {
                        var pos2Item = item as Pos2InvoiceItem;
                        // Pos2 items fall back to the localized quantity word when their unit is
                        // null or empty; their quantity uses its default ToString, not N2.
                        if (_printerSet.PrintProductNumbers)
                            LinePrintHelper.PrintLineAligned(port, pos2Item.ProductNumber + " (" + pos2Item.Quantity + " " + (string.IsNullOrEmpty(pos2Item.Unit) ? Localize.PosQuantity : pos2Item.Unit) + ")", _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                        else LinePrintHelper.PrintLineAligned(port, pos2Item.Quantity + " " + (string.IsNullOrEmpty(pos2Item.Unit) ? Localize.PosQuantity : pos2Item.Unit), _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                    }
                    else
                    {
                        // Other item types carry no unit here, so the localized quantity word is
                        // always used.
                        if (_printerSet.PrintProductNumbers)
                            LinePrintHelper.PrintLineAligned(port, item.ProductNumber + " (" + item.Quantity + " " + Localize.PosQuantity + ")", _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                        else LinePrintHelper.PrintLineAligned(port, item.Quantity + " " + Localize.PosQuantity, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                    }
                    // With TwoLinePrdName set, this call may already print the first part of a
                    // long name, leaving only the rest for the name column below.
                    txtName = TruncateText(item, port);
                    decimal priceLineTotal;
                    // Taxed invoices show each line gross, adding PriceSum times Ddv/100 to
                    // PriceSum; untaxed invoices show PriceSum as it is.
                    if (_inv.Taxed)
                    {
                        priceLineTotal = item.PriceSum + item.PriceSum * (item.Ddv / 100);
                    }
                    else
                    {
                        priceLineTotal = item.PriceSum;
                    }
                    txtPrice = string.Format(Localize.MoneyFormat, priceLineTotal);


                    LinePrintHelper.PrintLeftAndRight(port, txtName, txtPrice, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                }
                LinePrintHelper.GoToNextLine(port);

                // The discount block and its rule appear only when a product or invoice discount
                // is positive; zero or negative amounts print nothing.
                if (_inv.PopByProduct > 0 || _inv.TotalPopOnInvoice > 0)
                {
                    LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);

                    if (_inv.PopByProduct > 0)
                    {
                        txtName = Localize.PosDiscountProduct;
                        txtPrice = String.Format(Localize.MoneyFormat, _inv.PopByProduct);
                        LinePrintHelper.PrintLeftAndRight(port, txtName, txtPrice, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                    }
                    if (_inv.TotalPopOnInvoice > 0)
                    {
                        txtName = Localize.PosDiscountInvoice;
                        txtPrice = String.Format(Localize.MoneyFormat, _inv.TotalPopOnInvoice);
                        LinePrintHelper.PrintLeftAndRight(port, txtName, txtPrice, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                    }
                }
                // The amount to pay is _inv.Total as given, not a sum of the printed lines, and it
                // is followed by two empty lines.
                LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                txtName = Localize.PosTotalToPay;
                txtPrice = String.Format(Localize.MoneyFormat, _inv.Total);
                LinePrintHelper.PrintLeftAndRight(port, txtName, txtPrice, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);

                LinePrintHelper.GoToNextLine(port);
                LinePrintHelper.GoToNextLine(port);

                // Taxed invoices get a VAT table with a row for each of the two rates whose tax
                // sum is non-zero; untaxed ones print the three-part no-VAT statement instead.
                if (_inv.Taxed)
                {
                    LinePrintHelper.PrintTab(port, Localize.PosDDvStopnja, Localize.PosOsnova, Localize.PosDDV, Localize.PosSkupaj, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left, PrintAlign.Right, PrintAlign.Right, PrintAlign.Right);
                    if (_inv.Taxes.Ddv1Sum != 0)
                    {
                        // Here the rate goes through PercentFormat with a % appended, and base,
                        // tax and total go through MoneyFormat; the total column is the base plus
                        // the tax sum.
                        var col1 = String.Format(Localize.PercentFormat, _inv.Taxes.DDV1) + "%";
                        var col2 = string.Format(Localize.MoneyFormat, _inv.Taxes.Base1);
                        var col3 = string.Format(Localize.MoneyFormat, _inv.Taxes.Ddv1Sum);
                        var col4 = string.Format(Localize.MoneyFormat, _inv.Taxes.Base1 + _inv.Taxes.Ddv1Sum);
                        LinePrintHelper.PrintTab(port, col1, col2, col3, col4, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left, PrintAlign.Right, PrintAlign.Right, PrintAlign.Right);
                    }
                    if (_inv.Taxes.Ddv2Sum != 0)
                    {
                        string col1 = String.Format(Localize.PercentFormat, _inv.Taxes.DDV2) + "%";
                        var col2 = String.Format(Localize.MoneyFormat, _inv.Taxes.Base2);
                        var col3 = String.Format(Localize.MoneyFormat, _inv.Taxes.Ddv2Sum);
                        var col4 = String.Format(Localize.MoneyFormat, _inv.Taxes.Base2 + _inv.Taxes.Ddv2Sum);
                        LinePrintHelper.PrintTab(port, col1, col2, col3, col4, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left, PrintAlign.Right, PrintAlign.Right, PrintAlign.Right);
                    }
                    LinePrintHelper.GoToNextLine(port);
                }
                else
                {
                    LinePrintHelper.PrintLineAligned(port, Localize.NoDDVStatmentPart1, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                    LinePrintHelper.PrintLineAligned(port, Localize.NoDDVStatmentPart2, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                    LinePrintHelper.PrintLineAligned(port, Localize.NoDDVStatmentPart3, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                    LinePrintHelper.GoToNextLine(port);
                }

                // The payment type is printed for every invoice; the blocks that follow apply only
                // to matching invoice subclasses.
                LinePrintHelper.PrintLineAligned(port, Localize.PaymentType + _inv.PaymentTypeName, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                // Loyalty details print only for Daltatia invoices whose bonus ClientID is above
                // 1: heading, rule, member name, points before and after as whole numbers, then
                // each bonus line followed by an empty line.
                var daltatiaInvoice = _inv as DaltatiaInvoice;
                if (daltatiaInvoice != null)
                {
                    if (daltatiaInvoice.Bonuses.ClientID > 1)
                    {
                        LinePrintHelper.GoToNextLine(port);
                        LinePrintHelper.PrintLineAligned(port, daltatiaInvoice.Bonuses.Heading, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                        LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                        LinePrintHelper.PrintLineAligned(port, Localize.DaltatiaMember + daltatiaInvoice.Bonuses.ClientName, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                        txtName = Localize.PointsBefore;
                        txtPrice = daltatiaInvoice.Bonuses.PointsBefore.ToString("N0");
                        LinePrintHelper.PrintLeftAndRight(port, txtName, txtPrice, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                        txtName = Localize.PointsAfter;
                        txtPrice = daltatiaInvoice.Bonuses.PointsAfter.ToString("N0");
                        LinePrintHelper.PrintLeftAndRight(port, txtName, txtPrice, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                        foreach (var bLine in daltatiaInvoice.Bonuses.BonusLines)
                        {
                            LinePrintHelper.PrintLineAligned(port, bLine, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                            LinePrintHelper.GoToNextLine(port);
                        }
                    }
                }
                // Quabenix invoices with ClientID above 1 get worker name and card number, credit
                // before and after in the current culture's currency format, and the closed and
                // new reservations when present.
                var quabenixInvoice = _inv as QuabenixInvoice;
                if (quabenixInvoice != null)
                {
                    if (quabenixInvoice.ClientID > 1)
                    {
                        LinePrintHelper.GoToNextLine(port);
                        LinePrintHelper.PrintLineAligned(port, quabenixInvoice.Heading, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                        LinePrintHelper.DrawLine(port, _width, '-', _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                        LinePrintHelper.PrintLineAligned(port, Localize.QuabenixWorker + quabenixInvoice.ClientName, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                        LinePrintHelper.PrintLineAligned(port, Localize.CardNumber + quabenixInvoice.CardNumber, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);

                        txtName = Localize.CreditBefore;
                        txtPrice = quabenixInvoice.CreditBefor.ToString("C2");
                        LinePrintHelper.PrintLeftAndRight(port, txtName, txtPrice, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                        txtName = Localize.CreditAfter;
                        txtPrice = quabenixInvoice.CreditAfter.ToString("C2");
                        LinePrintHelper.PrintLeftAndRight(port, txtName, txtPrice, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                        if (quabenixInvoice.CompletedReservation != null)
                        {
                            LinePrintHelper.PrintLineAligned(port, Localize.QuabenixReservationClosed + quabenixInvoice.CompletedReservation.Id, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                            // For a completed reservation, meal number 5 prints as the cold meal
                            // label and any other number is printed as it is.
                            LinePrintHelper.PrintLineAligned(port, Localize.ForDay + quabenixInvoice.CompletedReservation.ForDay.ToShortDateString() + Localize.QuabenixShift + quabenixInvoice.CompletedReservation.SelectedTime + " " +
                                                                   (quabenixInvoice.CompletedReservation.SelectedMeal != 5 ? Localize.QuabenixMeal + " " + quabenixInvoice.CompletedReservation.SelectedMeal : Localize.QuabenixColdMeal),
                                _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                        }
                        // A new reservation prints like a completed one, with the same meal 5
                        // rule.
                        if (quabenixInvoice.AddedReservation != null)
                        {
                            LinePrintHelper.PrintLineAligned(port, Localize.QuabenixNewReservation + quabenixInvoice.AddedReservation.Id, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                            LinePrintHelper.PrintLineAligned(port, Localize.ForDay + quabenixInvoice.AddedReservation.ForDay.ToShortDateString() + Localize.QuabenixShift + quabenixInvoice.AddedReservation.SelectedTime + " " +
                                                                   (quabenixInvoice.AddedReservation.SelectedMeal != 5 ? Localize.QuabenixMeal + " " + quabenixInvoice.AddedReservation.SelectedMeal : Localize.QuabenixColdMeal),
                                _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                        }
                    }
                }
                // At the end, prefix, space and name share one line only while shorter than
                // _width; otherwise prefix and name go on separate lines. With width 42, a
                // 30-character prefix and a 12-character name give 43 characters and are split.
                if (_printerSet.StaffPrint && _printerSet.StaffPrintLoc == (int)StaffPrintLocEnum.End)
                {
                    var staffLine = _printerSet.StaffPrefix + " " + _inv.StaffName;
                    if (staffLine.Length < _width)
                        LinePrintHelper.PrintLineAligned(port, staffLine, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.StaffPrintAlign);
                    else
                    {
                        LinePrintHelper.PrintLineAligned(port, _printerSet.StaffPrefix, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.StaffPrintAlign);
                        LinePrintHelper.PrintLineAligned(port, _inv.StaffName, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.StaffPrintAlign);
                    }
                }
                // The comment goes through the multi-line helper, and only when it is non-empty.
                if (!string.IsNullOrEmpty(_inv.Comment))
                {
                    LinePrintHelper.PrintLineAlignedMulti(port, _inv.Comment, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                }
                foreach (var line in _printerSet.Footer.Lines)
                {
                    LinePrintHelper.PrintLineAligned(port, line, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, (PrintAlign)_printerSet.Footer.Alingment);
                }
                // EndLines blank lines and the configured cut code finish the receipt before the
                // port is closed.
                LinePrintHelper.AddSpace(port, _settingsManager.SerialPrinterSettings.EndLines);
                LinePrintHelper.CutPaper(port, _settingsManager.SerialPrinterSettings.SelectedCutCode);
                port.Close();
            }
            catch (Exception e)
            {
                // On failure the port is closed here and the exception rethrown, so Print logs it
                // again and returns false.
                Log.Error("Napaka pri tiskanju POS: " + e.Message);
                port.Close();
                throw;
            }
        }

        /// <summary>
        /// Prints the client only when the PrintClient setting is on, the invoice has a client and
        /// its ClientID is not 1. Firms get name, address, postal line and tax number; persons get
        /// first and last name. The multi-line helper is used for values that may be longer than
        /// one line.
        /// </summary>
        private void PrintClient(IPrintLines port)
        {
            if (_printerSet.PrintClient && _inv.Client != null && _inv.Client.ClientID != 1)
            {
                if (_inv.Client.IsFirm)
                {
                    LinePrintHelper.GoToNextLine(port);
                    LinePrintHelper.PrintLineAligned(port, Localize.ForClient, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                    LinePrintHelper.PrintLineAlignedMulti(port, _inv.Client.Name, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                    LinePrintHelper.PrintLineAlignedMulti(port, _inv.Client.Address, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                    LinePrintHelper.PrintLineAlignedMulti(port, _inv.Client.PostNum + " " + _inv.Client.PostName, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                    LinePrintHelper.PrintLineAligned(port, Localize.TaxIdNumber + _inv.Client.TaxNumber, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                }
                else
                {
                    LinePrintHelper.GoToNextLine(port);
                    LinePrintHelper.PrintLineAligned(port, Localize.ForClient, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
                    LinePrintHelper.PrintLineAlignedMulti(port, _inv.Client.FirstName + " " + _inv.Client.LastName, _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport);
                }

            }
        }

        /// <summary>
        /// Returns the text for the name column. Without TwoLinePrdName the name is cut by
        /// LinePrintHelper to 70% of _width, which for 42 columns is (int)29.4 = 29. With it, whole
        /// words are collected into a first row until the running count reaches that limit. If the
        /// words run out first, the row is returned and nothing is printed here; otherwise the
        /// first row is printed directly and the remaining words are returned.
        /// </summary>
        private string TruncateText(PrintInvoiceItem item, IPrintLines port)
        {
            var truncateLength = (int)(_width * 0.7);
            if (!_printerSet.TwoLinePrdName)
                return LinePrintHelper.TruncateText(item.ProductName, truncateLength);
            var wordsIndex = 0;
            // Split with no arguments splits on whitespace, so repeated spaces give empty words
            // that still add a separator.
            var words = item.ProductName.Split();
            var firstRow = "";
            // The loop's own i++ adds one for each separating space, so i counts the row length
            // with spaces. With a limit of 29, the words Organic, Apple, Juice, Large, Bottle and
            // Pack reach 7, 13, 19, 25, then 32 after Bottle. The first row is therefore 32
            // characters and can exceed the limit by its last word, and Pack is left for the
            // second row.
            for (int i = 0; i < truncateLength; i++)
            {
                i += words[wordsIndex].Length;
                firstRow += " " + words[wordsIndex];
                wordsIndex++;
                if (words.Length <= wordsIndex)
                    return firstRow.TrimStart();
            }
            //print first line
            LinePrintHelper.PrintLineAligned(port, firstRow.TrimStart(), _width, _settingsManager.PosPrinterSettings.SlovenianCharSupport, PrintAlign.Left);
            var secondRow = "";
            // The second row starts with a space, because each word is prefixed with one and the
            // result is not trimmed.
            for (int i = wordsIndex; i < words.Length; i++)
            {
                secondRow += (" " + words[i]);
            }

            return secondRow;
        }
    }
}
