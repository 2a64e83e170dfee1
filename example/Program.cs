/*
 * Builds one fixed two-item taxed invoice and prints it through FentetorPrinter, whose two
 * constructor arguments are the settings paths from the command line; the exit code reports the
 * outcome.
 */
using System;
using System.Collections.Generic;
using EldaRex;
using PrinterDTO2;

namespace Example
{
    /// <summary>
    /// Prints one small invoice through FentetorPrinter with the settings files named on the
    /// command line and writes the result, True or False.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Exactly two arguments are required. Any other count prints the usage line and exits
            // with 2, which keeps it apart from 0 for printed and 1 for not printed.
            if (args.Length != 2)
            {
                Console.WriteLine("usage: Example.exe POS_SETTINGS.json SERIAL_SETTINGS.json");
                return 2;
            }

            // The figures agree by hand: 2.40 net at 22% gives 0.528, rounded to 0.53, and 1.10 at
            // 9.5% gives 0.1045, rounded to 0.10, so Total = 2.40 + 1.10 + 0.53 + 0.10 = 4.13.
            var invoice = new PrintInvoice
            {
                Number = "0042",
                InvDate = DateTime.Now,
                Taxed = true,
                Items = new List<PrintInvoiceItem>
                {
                    new PrintInvoiceItem { ProductNumber = "101", ProductName = "Kava", Quantity = 2, PriceSum = 2.40m, Ddv = 22 },
                    new PrintInvoiceItem { ProductNumber = "205", ProductName = "Rogljiček", Quantity = 1, PriceSum = 1.10m, Ddv = 9.5m }
                },
                Taxes = new Taxes { DDV1 = 22, Base1 = 2.40m, Ddv1Sum = 0.53m, DDV2 = 9.5m, Base2 = 1.10m, Ddv2Sum = 0.10m },
                Total = 4.13m,
                PaymentTypeName = "Gotovina",
                StaffName = "Ana Novak"
            };

            var printed = new FentetorPrinter(args[0], args[1]).PrintInvoice(invoice);
            Console.WriteLine(printed);
            return printed ? 0 : 1;
        }
    }
}
