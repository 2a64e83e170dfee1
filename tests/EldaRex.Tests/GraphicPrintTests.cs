/*
 * Prints each kind of document through a printer built by Fixtures, converts the resulting PDF to
 * text and checks that expected fragments appear in order. Some tests also check for text that
 * must be absent or must stand alone on its line. Every print goes through PrintToPdf, so each
 * test depends on the POS80 queue writing into Fixtures.PdfDir. The fiscal test also renders the
 * page to an image to read the QR code back. Numbers are matched in invariant format because
 * Fixtures.Printer sets that culture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using PrinterDTO2;
using Xunit;
using ZXing;

namespace EldaRex.Tests
{
    /// <summary>
    /// Each document drawn through FentetorPrinter on the cups-pdf printer POS80, read back from
    /// the PDF.
    /// </summary>
    [Collection("printing")]
    public class GraphicPrintTests
    {
        /// <summary>
        /// Each part is searched for from the end of the previous match, so parts must occur in the
        /// given order without overlapping. A value listed twice, such as 200.00, needs a separate
        /// later occurrence each time. Matching is by substring and ordinal, so 10.00 also matches
        /// -10.00.
        /// </summary>
        private static void AssertInOrder(string text, params string[] parts)
        {
            var at = 0;
            foreach (var part in parts)
            {
                var found = text.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(found >= 0, "'" + part + "' missing after position " + at + " in:\n" + text);
                at = found + part.Length;
            }
        }

        /// <summary>
        /// Returns the first line containing part; First throws if there is none, which fails the
        /// test.
        /// </summary>
        private static string LineWith(string text, string part)
        {
            return text.Split('\n').First(l => l.Contains(part));
        }

        [Fact]
        public void SalesInvoiceIsDrawnWithItemsTotalsTaxesStaffCommentAndFooter()
        {
            var inv = Fixtures.Invoice();
            // The comment is longer than one printed line, so the wrapping check below has
            // something to split.
            inv.Comment = "Please keep this receipt, it is needed for returns and exchanges within thirty days of the purchase";
            var printer = Fixtures.Printer(Fixtures.PosSettings(), Fixtures.SerialSettings());

            var text = Fixtures.PdfText(Fixtures.PrintToPdf(() => printer.PrintInvoice(inv)));

            // The gross line sums are net times rate: 10.00 × 1.22 = 12.20 and 4.00 × 1.095 =
            // 4.38. The tax table then lists rate, base, tax and base plus tax for each rate.
            AssertInOrder(text, "Shop Ena", "Main Street 1", "0815", "03/04/2026", "09:30",
                "2 kos", "Coffee beans", "EUR 12.20", "1.5 kg", "Tea", "EUR 4.38",
                "Popust na izdelke", "EUR 1.25", "EUR 15.33",
                "Stopnja", "22.00%", "10.00", "2.20", "12.20", "9.50%", "4.00", "0.38", "4.38",
                "Card", "Cashier: Ana Novak", "Please keep", "purchase", "Thank you");
            // With TotalPopOnInvoice at zero, no text beginning 'Popust na ra' is expected; only
            // the 'Popust na izdelke' line with 1.25 is.
            Assert.DoesNotContain("Popust na ra", text);
            // The quantity line ends its line: the product name is not printed over it.
            Assert.DoesNotContain("Coffee", LineWith(text, "2 kos"));
            // The comment is wider than the paper and is wrapped.
            Assert.DoesNotContain("purchase", LineWith(text, "Please keep"));
        }

        [Fact]
        public void B2BInvoiceShowsFirmAndFirmClientAndUntaxedStatement()
        {
            // Taxed is false, so the 22 on the item is not added, and the test expects 10.00 as
            // both the line amount and the Total.
            var inv = new PrintB2BInvoice
            {
                Number = "0900", InvDate = new DateTime(2026, 5, 6, 14, 5, 0), Taxed = false,
                FirmName = "Seller Firm d.o.o.", FirmAddress = "Firm Road 7", FirmVatNumber = "SI11111111",
                Client = new Client { ClientID = 7, IsFirm = true, Name = "Buyer Company", Address = "Buyer Lane 3", PostNum = "2000", PostName = "Maribor", TaxNumber = "SI22222222" },
                Items = new List<PrintInvoiceItem> { new PrintInvoiceItem { ProductName = "Service hour", Quantity = 1, PriceSum = 10.00m, Ddv = 22 } },
                Total = 10.00m, PaymentTypeName = "Transfer", StaffName = "Bo"
            };
            var printer = Fixtures.Printer(Fixtures.PosSettings(), Fixtures.SerialSettings());

            var text = Fixtures.PdfText(Fixtures.PrintToPdf(() => printer.PrintInvoice(inv)));

            // The Firm fields come first, then the 'Za kupca:' client block, and the postcode and
            // place are expected together on one line.
            AssertInOrder(text, "Seller Firm d.o.o.", "Firm Road 7", "SI11111111", "Za kupca:", "Buyer Company",
                "Buyer Lane 3", "2000 Maribor", "ID za DDV: SI22222222", "0900", "Service hour", "EUR 10.00",
                "ZDDV-1", "Nismo zavezanci za DDV", "Transfer");
            // Neither a gross 12.20 nor a tax table with 'Stopnja' may appear on an untaxed
            // invoice.
            Assert.DoesNotContain("12.20", text);
            Assert.DoesNotContain("Stopnja", text);
        }

        [Fact]
        public void LoyaltyInvoiceShowsPersonClientAndPoints()
        {
            // This is a person client: IsFirm is left false and the name comes from FirstName and
            // LastName.
            var inv = new DaltatiaInvoice
            {
                Number = "0901", InvDate = new DateTime(2026, 5, 6, 14, 5, 0), Taxed = false,
                Client = new Client { ClientID = 8, FirstName = "Mia", LastName = "Kos" },
                Items = new List<PrintInvoiceItem> { new PrintInvoiceItem { ProductName = "Bread", Quantity = 1, PriceSum = 2.00m } },
                Total = 2.00m, PaymentTypeName = "Cash",
                Bonuses = new DaltatiaBonuses { ClientID = 8, Heading = "Loyalty Club", ClientName = "Mia Kos", PointsBefore = 1200, PointsAfter = 1202, BonusLines = new List<string> { "Double points on Friday" } }
            };
            var printer = Fixtures.Printer(Fixtures.PosSettings(), Fixtures.SerialSettings());

            var text = Fixtures.PdfText(Fixtures.PrintToPdf(() => printer.PrintInvoice(inv)));

            // The name is listed twice, once for the client block and once inside the points
            // block. Points print with a thousands separator and no decimals, so 1200 appears as
            // '1,200'.
            AssertInOrder(text, "Za kupca:", "Mia Kos", "0901", "Bread", "Cash", "Loyalty Club", "Mia Kos",
                "pred nakupom", "1,200", "po nakupu", "1,202", "Double points on Friday");
        }

        [Fact]
        public void CanteenInvoiceShowsCardCreditAndReservations()
        {
            var inv = Fixtures.Canteen();
            var printer = Fixtures.Printer(Fixtures.PosSettings(), Fixtures.SerialSettings());

            var text = Fixtures.PdfText(Fixtures.PrintToPdf(() => printer.PrintInvoice(inv)));

            // Canteen quantities are expected with two decimals ('1.00 por'), unlike plain items.
            // The two reservations follow the credit lines, with the completed one first.
            AssertInOrder(text, "dobavnice:0902", "1.00 por", "Lunch menu", "EUR 5.50", "Canteen", "Ivan Horvat", "C-4711",
                "pred nakupom", "20.00", "po nakupu", "14.50", "rezervacija: 31", "05/06/2026", "11:00", "hladni obrok",
                "Nova rezervacija: 32", "05/07/2026", "12:00", "obrok 2");
        }

        [Fact]
        public void FiscalInvoiceShowsEorZoiAndAReadableQrCode()
        {
            var inv = new ETaxInvoice
            {
                Number = "0903", InvDate = new DateTime(2026, 5, 6, 8, 0, 0), Taxed = false,
                Items = new List<PrintInvoiceItem> { new PrintInvoiceItem { ProductName = "Water", Quantity = 1, PriceSum = 1.00m } },
                Total = 1.00m, PaymentTypeName = "Cash",
                EOR = "a1b2c3d4-0000-1111-2222-333344445555", ZOI = "0123456789abcdef0123456789abcdef",
                QR = "000123456789012345678901234567890123456789123456782605060800001"
            };
            var printer = Fixtures.Printer(Fixtures.PosSettings(), Fixtures.SerialSettings());

            var pdf = Fixtures.PrintToPdf(() => printer.PrintInvoice(inv));
            var text = Fixtures.PdfText(pdf);

            AssertInOrder(text, "EOR:a1b2c3d4-0000-1111-2222-333344445555", "ZOI:0123456789abcdef0123456789abcdef", "Thank you");
            // The path has no extension: with -singlefile, pdftoppm writes one page and appends
            // '.png' itself, which is why the bitmap is opened at png + ".png".
            var png = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Fixtures.Run("pdftoppm", "-r 300 -png -singlefile \"" + pdf + "\" " + png);
            using (var page = new Bitmap(png + ".png"))
            {
                // TryHarder and a single format make the decoder look only for QR codes across the
                // page. A failed decode yields null through ?., so Assert.Equal fails instead of
                // throwing.
                var reader = new BarcodeReader { Options = { TryHarder = true, PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE } } };
                Assert.Equal(inv.QR, reader.Decode(page)?.Text);
            }
        }

        [Fact]
        public void EndOfDayReportIsDrawnWithCashPaymentsTurnoverInvoicesAndTaxes()
        {
            var printer = Fixtures.Printer(Fixtures.PosSettings(), Fixtures.SerialSettings());

            var text = Fixtures.PdfText(Fixtures.PrintToPdf(() => Fixtures.PrintDayReport(printer)));

            // The fragments follow the report's blocks in order: cash movements with counts in
            // brackets between the register start and end, payment types and their sum, turnover,
            // the invoice range with rows in input order and their 200.00 sum, then the tax line
            // where 163.93 + 36.07 = 200.00. The withdrawal's negative amount matches '10.00' as a
            // substring.
            AssertInOrder(text, "Shop Ena", "Izdelal: Eva", "06/01/2026",
                "Stanje ob za", "100.00", "iz ra", "(3)", "160.50", "Dvig gotovine (1)", "10.00", "Stanje ob koncu", "250.50",
                "Cash (3)", "160.50", "Card (2)", "39.50", "Vsota", "200.00",
                "Promet dneva", "Izdelki(7)", "180.00", "Storitve(2)", "20.00",
                "od 0012 do 0017", "0017", "50.00", "0012", "1.50", "150.00", "Skupaj", "200.00",
                "22.00%", "163.93", "36.07", "200.00", "Thank you");
        }

        [Fact]
        public void CashRegisterBillIsDrawnWithKindAmountAndStaff()
        {
            var printer = Fixtures.Printer(Fixtures.PosSettings(), Fixtures.SerialSettings());

            var text = Fixtures.PdfText(Fixtures.PrintToPdf(() => printer.CashRegisterPrint(Fixtures.Bill())));

            // The CashDeposit kind is expected as the text 'Polog gotovine', followed by the
            // amount and then the staff line at the end, as PosSettings places it.
            AssertInOrder(text, "Shop Ena", "B-77", "07/08/2026", "16:45", "Polog gotovine", "EUR 300.00", "Cashier: Luka");
        }

        [Fact]
        public void MonthTaxesAreDrawnUnderTheMonthAndYear()
        {
            var printer = Fixtures.Printer(Fixtures.PosSettings(), Fixtures.SerialSettings());

            var text = Fixtures.PdfText(Fixtures.PrintToPdf(() => printer.PrintMonthTaxes(Fixtures.Month())));

            // Month 3 is expected as 'March', and the gross column adds tax to base: 1,000.00 +
            // 220.00 = 1,220.00 and 200.00 + 19.00 = 219.00.
            AssertInOrder(text, "Shop Ena", "March 2026", "Stopnja", "22.00%", "1,000.00", "220.00", "1,220.00",
                "9.50%", "200.00", "19.00", "219.00", "Thank you");
        }

        [Fact]
        public void InvoiceReturnIsDrawnWithNegativeSumsAndTaxes()
        {
            var ret = new PrintInvoiceReturn
            {
                Number = "R-5", SourceNumber = "0815", InvReturnDate = new DateTime(2026, 8, 9, 10, 15, 0), Taxed = true,
                Items = new List<PrintInvoiceReturnItem> { new Pos2InvoiceReturnItem { ProductName = "Coffee beans", Quantity = -1, Unit = "pkg", PriceSum = -10.00m, Ddv = 22 } },
                Taxes = new Taxes { DDV1 = 22, Base1 = -10.00m, Ddv1Sum = -2.20m },
                Total = -12.20m, PaymentTypeName = "Cash", StaffName = "Eva"
            };
            var printer = Fixtures.Printer(Fixtures.PosSettings(), Fixtures.SerialSettings());

            var text = Fixtures.PdfText(Fixtures.PrintToPdf(() => printer.PrintInvoiceReturn(ret)));

            // The item line is expected with a trailing sign ('EUR 12.20-') and the total with a
            // leading one ('EUR -12.20'). The tax figures are matched as substrings, so their
            // signs go unchecked.
            AssertInOrder(text, "Shop Ena", "R-5", "0815", "08/09/2026", "10:15", "-1 pkg", "Coffee beans", "EUR 12.20-",
                "Skupaj vrnjeno", "EUR -12.20", "Stopnja", "22.00%", "10.00", "2.20", "12.20", "Cash", "Cashier: Eva", "Thank you");
        }

        [Fact]
        public void StaffAtTheTopShowsPrefixAndNameOnTheirOwnLineAboveTheNumber()
        {
            var pos = Fixtures.PosSettings();
            // The value 1 is StaffPrintLocEnum.Begining, which moves the staff line above the
            // document number.
            pos.StaffPrintLoc = 1;
            var printer = Fixtures.Printer(pos, Fixtures.SerialSettings());
            // A return with no items and no date still has to print, and it must show the staff
            // line on top.
            var ret = new PrintInvoiceReturn { Number = "R-7", PaymentTypeName = "Cash", StaffName = "Eva" };

            // The three prints run one after another, and each waits for its own PDF before the
            // next starts.
            var bill = Fixtures.PdfText(Fixtures.PrintToPdf(() => printer.CashRegisterPrint(Fixtures.Bill())));
            var invoice = Fixtures.PdfText(Fixtures.PrintToPdf(() => printer.PrintInvoice(Fixtures.Invoice())));
            var returned = Fixtures.PdfText(Fixtures.PrintToPdf(() => printer.PrintInvoiceReturn(ret)));

            AssertInOrder(bill, "Cashier: Luka", "B-77");
            AssertInOrder(invoice, "Cashier: Ana Novak", "0815");
            AssertInOrder(returned, "Cashier: Eva", "R-7");
            // Trimmed equality shows that prefix and name stand alone on their line, with nothing
            // else beside them.
            Assert.Equal("Cashier: Luka", LineWith(bill, "Cashier").Trim());
            Assert.Equal("Cashier: Ana Novak", LineWith(invoice, "Cashier").Trim());
            Assert.Equal("Cashier: Eva", LineWith(returned, "Cashier").Trim());
        }

        [Fact]
        public void InvoiceOnTheGenericTextPrinterIsPrintedAsLines()
        {
            var inv = Fixtures.Invoice();
            // On the queue named Generic_Text_Only, the test expects a dashed separator and the
            // same figures, asserted without the 'EUR' prefix.
            var printer = Fixtures.Printer(Fixtures.PosSettings("Generic_Text_Only"), Fixtures.SerialSettings());

            var text = Fixtures.PdfText(Fixtures.PrintToPdf(() => printer.PrintInvoice(inv)));

            AssertInOrder(text, "Shop Ena", "------", "0815", "03/04/2026", "09:30", "2 kos", "Coffee beans", "12.20",
                "1.5 kg", "Tea", "4.38", "1.25", "15.33", "Stopnja", "22.00%", "10.00", "2.20", "12.20",
                "Card", "Cashier: Ana Novak", "Thank you");
        }

        [Fact]
        public void UnknownPrinterAndReturnOnALineRouteReturnFalse()
        {
            // A queue that does not exist makes PrintInvoice return false rather than throw.
            Assert.False(Fixtures.Printer(Fixtures.PosSettings("No_Such_Printer"), Fixtures.SerialSettings()).PrintInvoice(Fixtures.Invoice()));

            // Counting PDFs before the line-route call lets the test show that the call created no
            // new file.
            var before = Directory.GetFiles(Fixtures.PdfDir).Length;
            var lines = Fixtures.Printer(Fixtures.PosSettings(), Fixtures.SerialSettings(), printByLines: true);
            // With printByLines true, PrintInvoiceReturn is expected to return false, leave no job
            // queued and add no PDF.
            Assert.False(lines.PrintInvoiceReturn(new PrintInvoiceReturn { Number = "R-6", Total = 1 }));
            Assert.Equal("", Fixtures.Run("lpstat", "-o").Trim());
            Assert.Equal(before, Directory.GetFiles(Fixtures.PdfDir).Length);
        }
    }
}
