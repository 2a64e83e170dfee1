/*
 * Prints each document type through FentetorPrinter to a serial pseudo-terminal and checks the raw
 * bytes that arrive, decoded from code page 852 into lines. Print builds the settings with
 * PrintToSerial set, lets a test adjust the serial settings, and returns what the far end read.
 * LinesBeforeCut checks the trailing cut code and splits off the text. xUnit does not run tests in
 * the same "printing" collection in parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinterDTO2;
using PrinterDTO2.Settings;
using Xunit;

namespace EldaRex.Tests
{
    /// <summary>
    /// Each line document through FentetorPrinter with PrintToSerial, read back from the far end
    /// of a socat pseudo-terminal.
    /// </summary>
    [Collection("printing")]
    public class SerialPrintTests
    {
        /// <summary>
        /// The two bytes that a document printed with the default serial settings is expected to
        /// end with.
        /// </summary>
        private static readonly byte[] EpsonCut = { 0x1b, 0x69 };

        private static byte[] Print(Func<FentetorPrinter, bool> print, PosPrinterSettings pos = null, Action<SerialPrinterSettings> setSerial = null)
        {
            pos = pos ?? Fixtures.PosSettings();
            // This is set on the passed object too, so a settings object given by a test is
            // changed by this call.
            pos.PrintToSerial = true;
            return Fixtures.PrintToSerial(port =>
            {
                var serial = Fixtures.SerialSettings(port);
                // This runs after the default serial settings are built and before the printer is
                // made, so the printer gets the adjusted values.
                setSerial?.Invoke(serial);
                return print(Fixtures.Printer(pos, serial));
            });
        }

        /// <summary>
        /// The text before the cut code, as lines; the cut code must end the bytes.
        /// </summary>
        private static string[] LinesBeforeCut(byte[] bytes)
        {
            Assert.Equal(EpsonCut, bytes.Skip(bytes.Length - 2).ToArray());
            // Split keeps an empty string after each trailing '\n', which is why the expected
            // arrays end in runs of "".
            return Fixtures.Cp852(bytes.Take(bytes.Length - 2).ToArray()).Split('\n');
        }

        [Fact]
        public void SalesInvoiceArrivesAsLinesAtTheWidthThenBlankLinesAndTheCut()
        {
            var inv = Fixtures.Invoice();
            inv.Comment = "Please keep this receipt, it is needed for returns and exchanges within thirty days";
            inv.Client = new Client { ClientID = 5, IsFirm = true, Name = "Čebelarstvo Žagar in Šolar d.o.o. Spodnja Šiška", Address = "Ulica 1", PostNum = "1000", PostName = "Ljubljana", TaxNumber = "SI333" };

            var lines = LinesBeforeCut(Print(p => p.PrintInvoice(inv)));

            // Lines are 42 characters wide. "Shop Ena" is centered with (42 − 8) / 2 = 17 spaces.
            // The client name breaks before "Šiška" because adding it would make 47 characters.
            // The first comment line is exactly 42. The total is 12.20 + 4.38 − 1.25 = 15.33, and
            // each tax row's base plus DDV gives its total, as 10.00 + 2.20 = 12.20.
            Assert.Equal(new[]
            {
                "                 Shop Ena",
                "              Main Street 1",
                "                Ljubljana",
                "------------------------------------------",
                "",
                "Za kupca:",
                "Čebelarstvo Žagar in Šolar d.o.o. Spodnja",
                "Šiška",
                "Ulica 1",
                "1000 Ljubljana",
                "ID za DDV: SI333",
                "------------------------------------------",
                "",
                "Račun št.: 0815",
                "Datum: 03/04/2026               Čas: 09:30",
                "------------------------------------------",
                "2 kos",
                "Coffee beans                         12.20",
                "1.5 kg",
                "Tea                                   4.38",
                "",
                "------------------------------------------",
                "Popust na izdelke                     1.25",
                "------------------------------------------",
                "Za plačilo                           15.33",
                "",
                "",
                "Stopnja       Osnova       DDV      Skupaj",
                "22.00%         10.00      2.20       12.20",
                "9.50%           4.00      0.38        4.38",
                "",
                "Način plačila: Card",
                "Cashier: Ana Novak",
                "Please keep this receipt, it is needed for",
                "returns and exchanges within thirty days",
                "                Thank you",
                "", "", "", ""
            }, lines);
        }

        [Fact]
        public void CanteenInvoiceKeepsSlovenianLettersOnlyWithSupportAndLabelsCreditAndColdMeal()
        {
            var inv = Fixtures.Canteen();
            inv.ClientName = "Urška Čeh";
            var plain = Fixtures.PosSettings();
            plain.SlovenianCharSupport = false;

            var bytes = Print(p => p.PrintInvoice(inv));
            var lines = LinesBeforeCut(bytes);
            // The same invoice is printed again with SlovenianCharSupport off, for comparison.
            var plainLines = LinesBeforeCut(Print(p => p.PrintInvoice(inv), plain));

            Assert.Contains("Št. dobavnice:0902", lines);
            // The quantity is padded to 34 so that, together with "5.50/por", the line fills all
            // 42 columns.
            Assert.Contains("1.00 por".PadRight(34) + "5.50/por", lines);
            Assert.Contains("DDV ni obračunan po 1. odst.", lines);
            // Credit falls from 20.00 to 14.50, a difference of 5.50, which is the price of the
            // one portion shown above.
            Assert.Single(lines, l => l.StartsWith("Dobroimetje pred nakupom:") && l.EndsWith("20.00"));
            Assert.Single(lines, l => l.StartsWith("Dobroimetje po nakupu:") && l.EndsWith("14.50"));
            // No points line is printed for this invoice.
            Assert.DoesNotContain(lines, l => l.StartsWith("Točke"));
            Assert.Contains("Za dan: 05/06/2026, izmena: 11:00 hladni obrok", lines);
            // Č and š in code page 852.
            Assert.Contains("Delavec: Urška Čeh", lines);
            Assert.Contains((byte)0xAC, bytes);
            Assert.Contains((byte)0xE7, bytes);
            // Without support the letters are replaced in the fixed labels as well as in the data,
            // as "St. dobavnice" shows.
            Assert.Contains("Delavec: Urska Ceh", plainLines);
            Assert.Contains("St. dobavnice:0902", plainLines);
        }

        [Fact]
        public void TwoLineProductNamePutsTheWholeWordsThatFitAboveTheRestBesideThePrice()
        {
            var pos = Fixtures.PosSettings();
            pos.TwoLinePrdName = true;
            var inv = Fixtures.Invoice();
            inv.Items = new List<PrintInvoiceItem>
            {
                new PrintInvoiceItem { ProductName = "Organic whole bean coffee from Ethiopia dark roast", Quantity = 1, PriceSum = 10.00m, Ddv = 22 },
                new PrintInvoiceItem { ProductName = "Green tea", Quantity = 1, PriceSum = 4.00m, Ddv = 22 }
            };

            var lines = LinesBeforeCut(Print(p => p.PrintInvoice(inv), pos)).ToList();

            // The first part of the long name ends at a word boundary. The test finds that line by
            // its content and checks the following lines relative to it.
            var at = lines.IndexOf("Organic whole bean coffee from");
            Assert.True(at > 0);
            // The rest of the name is indented by one space and shares its line with the price.
            // Each price is PriceSum with its DDV added: 10.00 × 1.22 = 12.20.
            Assert.Equal(" Ethiopia dark roast                 12.20", lines[at + 1]);
            // lines[at + 2] is not checked. A short name keeps the single-line layout, and 4.00 ×
            // 1.22 = 4.88.
            Assert.Equal("Green tea                             4.88", lines[at + 3]);
        }

        [Fact]
        public void EndOfDayReportArrivesWithTheComputedSums()
        {
            var lines = LinesBeforeCut(Print(Fixtures.PrintDayReport));

            // The first four lines are not compared. The sums check each other: 100.00 + 160.50 −
            // 10.00 = 250.50 for cash. The pairs 160.50 + 39.50, 180.00 + 20.00 and 150.00 + 50.00
            // each give 200.00, and so does the base 163.93 plus the DDV 36.07. Invoices are
            // listed from the highest number down, while the heading gives the range lowest first.
            Assert.Equal(new[]
            {
                "Izdelal: Eva",
                "Dnevno poročilo",
                "Za dan:                         06/01/2026",
                "           Blagajniško poročilo",
                "------------------------------------------",
                "Stanje ob začetku                   100.00",
                "Gotovina iz računov (3)             160.50",
                "Dvig gotovine (1)                   -10.00",
                "------------------------------------------",
                "Stanje ob koncu                     250.50",
                "",
                "          Po plačilnih sredstvih",
                "------------------------------------------",
                "Cash (3)                            160.50",
                "Card (2)                             39.50",
                "------------------------------------------",
                "Skupaj                              200.00",
                "",
                "               Promet dneva",
                "------------------------------------------",
                "Izdelki(7)                          180.00",
                "Storitve(2)                          20.00",
                "------------------------------------------",
                "",
                "          Računi od 0012 do 0017",
                "Račun                 Popust        Skupaj",
                "------------------------------------------",
                "0017                    0.00         50.00",
                "0012                    1.50        150.00",
                "------------------------------------------",
                "Skupaj                              200.00",
                "",
                "",
                "Stopnja       Osnova       DDV       Vsota",
                "------------------------------------------",
                "22.00%        163.93     36.07      200.00",
                "", "", "", ""
            }, lines.Skip(4));
        }

        [Fact]
        public void EndOfDayReportOfADayWithoutInvoicesArrivesWhole()
        {
            // Empty diaries, an empty turnover, an empty summary list and a null argument still
            // give a whole report, with the invoice range printed as zeros.
            var lines = LinesBeforeCut(Print(p => p.PrintDayReport(new BillDiary(), new TurnOverForDay(), new BillDiary(),
                new List<PosInvSummary>(), null, "Eva")));

            Assert.Contains("          Računi od 0000 do 0000", lines);
        }

        [Fact]
        public void CashRegisterBillArrivesWithItsKindAndAmount()
        {
            var lines = LinesBeforeCut(Print(p => p.CashRegisterPrint(Fixtures.Bill())));

            // The bill's amount is printed with "EUR" in front of it, right-aligned at the full
            // width.
            Assert.Equal(new[]
            {
                "Blagajniški listek",
                "B-77",
                "Datum: 07/08/2026               Čas: 16:45",
                "------------------------------------------",
                "",
                "Polog gotovine",
                "------------------------------------------",
                "Za plačilo                      EUR 300.00",
                "",
                "Cashier: Luka",
                "", "", "", ""
            }, lines.Skip(4));
        }

        [Fact]
        public void MonthTaxesArriveWithBasePlusTaxAndThePrintingDate()
        {
            var lines = LinesBeforeCut(Print(p => p.PrintMonthTaxes(Fixtures.Month())));

            // Amounts of a thousand or more get group separators, and each total is base plus DDV:
            // 1,000.00 + 220.00 = 1,220.00 and 200.00 + 19.00 = 219.00.
            Assert.Equal(new[]
            {
                "",
                "Stopnja       Osnova       DDV       Vsota",
                "------------------------------------------",
                "22.00%      1,000.00    220.00    1,220.00",
                "9.50%         200.00     19.00      219.00"
            }, lines.Skip(4).Take(5));
            // The date line shows the date of printing in the current culture's short format, not
            // a date taken from the month data.
            Assert.StartsWith("Datum: " + DateTime.Now.ToShortDateString(), lines[9]);
        }

        [Fact]
        public void CutCodeNoneSendsNothingAndCustomSendsTheConfiguredBytes()
        {
            // A minimal bill is enough here, because only the last bytes of the output are
            // compared.
            var bill = new PrintBill { Number = "B-78", BillTypeID = 1, Cash = 1 };

            var none = Print(p => p.CashRegisterPrint(bill), setSerial: s => s.SelectedCutCode = PrinterCutCodes.None);
            var custom = Print(p => p.CashRegisterPrint(bill), setSerial: s =>
            {
                s.SelectedCutCode = PrinterCutCodes.Custom;
                s.CustomCutCode = new byte[] { 0x1d, 0x56, 0x42, 0x00 };
            });

            // With no cut code, the output ends in plain newlines and nothing after them.
            Assert.Equal(new byte[] { 0x0a, 0x0a, 0x0a }, none.Skip(none.Length - 3));
            // A custom cut code is sent exactly as configured, right after the last newline.
            Assert.Equal(new byte[] { 0x0a, 0x1d, 0x56, 0x42, 0x00 }, custom.Skip(custom.Length - 5));
        }
    }
}
