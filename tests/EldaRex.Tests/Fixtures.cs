/*
 * Provides the shared test setup: settings objects with known values, a FentetorPrinter built from
 * those settings after they are saved to JSON, and two ways to capture output. Graphic prints are
 * caught as new PDF files in the cups-pdf folder and then turned into text. Serial prints go to a
 * socat pseudo-terminal whose received bytes are collected. A test first builds a printer with
 * Printer, then hands its print call to PrintToPdf or PrintToSerial. The canned documents at the
 * end carry figures that add up, so tests can check printed sums.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using EldaRex.Settings;
using PrinterDTO2;
using PrinterDTO2.Settings;
using Xunit;

namespace EldaRex.Tests
{
    /// <summary>
    /// Tests that print share the CUPS queue and the cups-pdf folder, so they run one at a time.
    /// </summary>
    [CollectionDefinition("printing", DisableParallelization = true)]
    public class PrintingCollection
    {
    }

    internal static class Fixtures
    {
        /// <summary>
        /// The folder scripts/setup-host.sh gives cups-pdf for its output.
        /// </summary>
        public const string PdfDir = "/var/spool/cups-pdf/eldarex";

        /// <summary>
        /// PrintWidth 280 gives 2.8 inches of drawn page, and StaffPrintLoc -1 with StaffPrintAlign
        /// -1 puts the staff line at the end, left aligned. Tests pass other queue names to reach
        /// the text-only and unknown-printer cases.
        /// </summary>
        public static PosPrinterSettings PosSettings(string printerName = "POS80")
        {
            return new PosPrinterSettings
            {
                PrinterName = printerName,
                PrintWidth = 280,
                FontName = "Liberation Mono",
                FontSize = 8,
                SlovenianCharSupport = true,
                Header = new PrintTextBlock { Lines = new List<string> { "Shop Ena", "Main Street 1", "Ljubljana" }, Alingment = 0 },
                Footer = new PrintTextBlock { Lines = new List<string> { "Thank you" }, Alingment = 0 },
                StaffPrint = true,
                StaffPrintLoc = -1,
                StaffPrefix = "Cashier:",
                StaffPrintAlign = -1,
                PrintClient = true
            };
        }

        /// <summary>
        /// The default port /dev/null lets a printer be built without a serial device. CodePage 852
        /// matches the Cp852 helper used to read captured bytes.
        /// </summary>
        public static SerialPrinterSettings SerialSettings(string portName = "/dev/null")
        {
            return new SerialPrinterSettings
            {
                PortName = portName,
                BaudRate = 9600,
                DataBits = 8,
                StopBits = 1,
                CodePage = 852,
                SelectedCutCode = PrinterCutCodes.Epson,
                Width = 42,
                EndLines = 3
            };
        }

        /// <summary>
        /// Saves both settings with SettingsManager into a new folder and gives a FentetorPrinter
        /// that loads them, as a program using the library would.
        /// </summary>
        public static FentetorPrinter Printer(PosPrinterSettings pos, SerialPrinterSettings serial, bool printByLines = false)
        {
            // Both lines are needed: the default covers threads started later, and the second line
            // covers the current one. The tests match invariant formatting, such as 1,000.00, and
            // month/day/year dates.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // A fresh folder per call keeps the settings files of different tests apart; it is not
            // removed afterwards.
            var dir = Path.Combine(Path.GetTempPath(), "eldarex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var posPath = Path.Combine(dir, "pos.json");
            var serialPath = Path.Combine(dir, "serial.json");
            // A failed save stops the test here rather than showing up later as a printer that
            // read no settings.
            Assert.True(SettingsManager.SavePrinterSettings(pos, posPath));
            Assert.True(SettingsManager.SaveSerialSettings(serial, serialPath));
            // printByLines passes straight through, so the test in GraphicPrintTests can reach the
            // line route.
            return new FentetorPrinter(posPath, serialPath, printByLines);
        }

        /// <summary>
        /// Standard output is read to the end before WaitForExit, so a child that fills the pipe
        /// cannot block waiting for a reader. Standard error is not captured.
        /// </summary>
        public static string Run(string file, string args)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Runs a print that must return true and waits, bounded, for the PDF it makes; returns
        /// that PDF's path.
        /// </summary>
        public static string PrintToPdf(Func<bool> print)
        {
            // The snapshot is taken before printing so that only a file appearing afterwards
            // counts; PDFs left by earlier tests are ignored.
            var before = new HashSet<string>(Directory.GetFiles(PdfDir));
            Assert.True(print());
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(60))
            {
                var pdf = Directory.GetFiles(PdfDir).FirstOrDefault(f => !before.Contains(f) && f.EndsWith(".pdf"));
                // A new PDF alone is not enough: lpstat -o must also print nothing, meaning no job
                // is left queued, before the path is returned. The loop polls every 200 ms for up
                // to 60 s.
                if (pdf != null && Run("lpstat", "-o").Trim().Length == 0)
                    return pdf;
                Thread.Sleep(200);
            }
            throw new TimeoutException("no PDF in " + PdfDir);
        }

        /// <summary>
        /// The PDF's text as pdftotext lays it out; runs of spaces are kept.
        /// </summary>
        public static string PdfText(string pdf)
        {
            // The path is quoted for spaces, and the trailing "-" sends the text to standard
            // output, which Run returns.
            return Run("pdftotext", "-layout \"" + pdf + "\" -");
        }

        /// <summary>
        /// Makes a pseudo-terminal with socat, hands its name to print, which must return true,
        /// and returns the bytes that arrived at socat's end.
        /// </summary>
        public static byte[] PrintToSerial(Func<string, bool> print)
        {
            var dir = Path.Combine(Path.GetTempPath(), "eldarex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var port = Path.Combine(dir, "printer");
            var output = Path.Combine(dir, "received");
            // The -u option makes socat copy only from the pseudo-terminal to the file. link=
            // creates the path handed to print, and raw,echo=0 passes bytes unchanged and sends
            // nothing back.
            using (var socat = Process.Start(new ProcessStartInfo("socat",
                "-u PTY,link=" + port + ",raw,echo=0 CREATE:" + output) { UseShellExecute = false }))
            {
                try
                {
                    var watch = Stopwatch.StartNew();
                    // The loop waits up to 10 s for the link to appear; print is called with the
                    // path either way.
                    while (!File.Exists(port) && watch.Elapsed < TimeSpan.FromSeconds(10))
                        Thread.Sleep(50);
                    Assert.True(print(port));
                    // The port is closed when print returns; wait until the bytes stop coming.
                    long size = -1;
                    // The loop stops once two reads 300 ms apart give the same non-zero size; for
                    // example, sizes 0, 120, 180, 180 end at the fourth read. The 20 s limit
                    // counts from before the port wait.
                    while (watch.Elapsed < TimeSpan.FromSeconds(20))
                    {
                        Thread.Sleep(300);
                        var now = File.Exists(output) ? new FileInfo(output).Length : 0;
                        if (now == size && now > 0) break;
                        size = now;
                    }
                }
                finally
                {
                    // This sits in finally so socat is stopped even when print returns false and
                    // the assertion throws.
                    socat.Kill();
                }
                // An empty array stands for no output at all.
                return File.Exists(output) ? File.ReadAllBytes(output) : new byte[0];
            }
        }

        public static string Cp852(byte[] bytes)
        {
            // Decodes with code page 852, the CodePage of SerialSettings, so text sent to the
            // serial port can be compared as strings.
            return System.Text.Encoding.GetEncoding(852).GetString(bytes);
        }

        public static PrintInvoice Invoice()
        {
            // Item sums are net: 10.00 at 22% is 12.20 gross and 4.00 at 9.5% is 4.38, and 12.20 +
            // 4.38 − 1.25 discount gives the Total of 15.33. The second item is a Pos2InvoiceItem
            // so that it carries a unit.
            return new PrintInvoice
            {
                Number = "0815",
                InvDate = new DateTime(2026, 3, 4, 9, 30, 0),
                Taxed = true,
                Items = new List<PrintInvoiceItem>
                {
                    new PrintInvoiceItem { ProductNumber = "P1", ProductName = "Coffee beans", Quantity = 2, PriceSum = 10.00m, Ddv = 22 },
                    new Pos2InvoiceItem { ProductNumber = "P2", ProductName = "Tea", Quantity = 1.5m, Unit = "kg", PriceSum = 4.00m, Ddv = 9.5m }
                },
                Taxes = new Taxes { DDV1 = 22, Base1 = 10.00m, Ddv1Sum = 2.20m, DDV2 = 9.5m, Base2 = 4.00m, Ddv2Sum = 0.38m },
                PopByProduct = 1.25m,
                Total = 15.33m,
                PaymentTypeName = "Card",
                StaffName = "Ana Novak"
            };
        }

        /// <summary>
        /// A canteen invoice paid from card credit, with a completed cold-meal reservation and an
        /// added one.
        /// </summary>
        public static QuabenixInvoice Canteen()
        {
            // CreditAfter equals CreditBefor less the 5.50 total: 20.00 − 5.50 = 14.50.
            return new QuabenixInvoice
            {
                Number = "0902", InvDate = new DateTime(2026, 5, 6, 11, 0, 0), Taxed = false,
                Items = new List<PrintInvoiceItem> { new QuabenixInvoiceItem { ProductName = "Lunch menu", Quantity = 1, Unit = "por", Price = 5.50m, PriceSum = 5.50m } },
                Total = 5.50m, PaymentTypeName = "Card credit",
                ClientID = 9, Heading = "Canteen", ClientName = "Ivan Horvat", CardNumber = "C-4711", CreditBefor = 20.00m, CreditAfter = 14.50m,
                CompletedReservation = new QuabenixReservation { Id = 31, ForDay = new DateTime(2026, 5, 6), SelectedTime = "11:00", SelectedMeal = 5 },
                AddedReservation = new QuabenixReservation { Id = 32, ForDay = new DateTime(2026, 5, 7), SelectedTime = "12:00", SelectedMeal = 2 }
            };
        }

        /// <summary>
        /// Prints an end-of-day report of two cash movements, two payment types, products and
        /// services, invoices 17 and 12, and one tax rate.
        /// </summary>
        public static bool PrintDayReport(FentetorPrinter printer)
        {
            // The withdrawal is entered as a negative Total, and 100.00 + 160.50 − 10.00 matches
            // RegisterAtEnd 250.50.
            var diary = new BillDiary
            {
                RegisterAtStart = 100.00m, RegisterAtEnd = 250.50m,
                Bills = new List<BillsSummary> { new BillsSummary { BillType = 1, Quantity = 3, Total = 160.50m }, new BillsSummary { BillType = 3, Quantity = 1, Total = -10.00m } }
            };
            // Payment rows set Name and leave BillType at 0; their totals add up as 160.50 + 39.50
            // = 200.00.
            var byPayments = new BillDiary { Bills = new List<BillsSummary> { new BillsSummary { Name = "Cash", Quantity = 3, Total = 160.50m }, new BillsSummary { Name = "Card", Quantity = 2, Total = 39.50m } } };
            // Products at 180.00 plus services at 20.00 also make 200.00.
            var turnOver = new TurnOverForDay { Date = new DateTime(2026, 6, 1), Turnover = new List<InvoicedSummary> { new InvoicedSummary { IsService = false, Quantity = 7, Sum = 180.00m }, new InvoicedSummary { IsService = true, Quantity = 2, Sum = 20.00m } } };
            // The IDs are given as 17 then 12. The test expects the range printed lowest to
            // highest while the rows keep this order, and it expects 200.00 as the sum of the
            // totals, without the 1.50 discount.
            var invoices = new List<PosInvSummary> { new PosInvSummary { ClientInvoiceID = 17, Total = 50.00m }, new PosInvSummary { ClientInvoiceID = 12, Discount = 1.50m, Total = 150.00m } };
            // Only one rate is set: 163.93 + 36.07 = 200.00, and the second rate stays zero.
            var taxes = new TaxSummary { DDV1 = 22, Base1 = 163.93m, Ddv1Sum = 36.07m };
            return printer.PrintDayReport(diary, turnOver, byPayments, invoices, taxes, "Eva");
        }

        public static PrintBill Bill()
        {
            // BillTypeID is stored as the int of the enum value.
            return new PrintBill { Number = "B-77", DateBill = new DateTime(2026, 7, 8, 16, 45, 0), BillTypeID = (int)BillType.CashDeposit, Cash = 300.00m, StaffName = "Luka" };
        }

        public static TaxesMonthSummray Month()
        {
            // The month test expects the gross figures 1000.00 + 220.00 = 1220.00 and 200.00 +
            // 19.00 = 219.00.
            return new TaxesMonthSummray { Month = 3, Year = 2026, DDV1 = 22, Base1 = 1000.00m, Ddv1Sum = 220.00m, DDV2 = 9.5m, Base2 = 200.00m, Ddv2Sum = 19.00m };
        }
    }
}
