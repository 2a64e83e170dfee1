/*
 * Routes each kind of receipt to one of two printing paths. Every public method first checks that
 * both POS and serial printer settings were loaded, and returns false if either is missing. In
 * line mode it builds a text-based printer object from the Line namespace and returns its Print
 * result. Otherwise it builds a document object from the Graphic namespace, hands it to a
 * GraphicPrinter together with the POS settings, and disposes the document after printing. The
 * same line-mode test is repeated in each method, so any change to it has to be made in every
 * copy.
 */
using System.Collections.Generic;
using EldaRex.Graphic;
using EldaRex.Line;
using EldaRex.Settings;
using NLog;
using PrinterDTO2;

namespace EldaRex
{
    public class FentetorPrinter
    {
        /// <summary>
        /// When true, line mode is used for every document, whatever the printer settings say.
        /// </summary>
        private readonly bool _printByLines;
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Public, so callers can read or change the loaded settings between print calls; every
        /// method reads them afresh on each call.
        /// </summary>
        public readonly SettingsManager SettingsMng;

        /// <summary>
        /// Both settings files are loaded once, here. If a load leaves either settings object null,
        /// every print method logs an error and returns false.
        /// </summary>
        public FentetorPrinter(string posPrinterSettingsPath, string serialPrinterSettingsPath, bool printByLines = false)
        {
            _printByLines = printByLines;
            SettingsMng = new SettingsManager(posPrinterSettingsPath, serialPrinterSettingsPath);
        }

        public bool PrintInvoice(PrintInvoice inv)
        {
            if (SettingsMng.PosPrinterSettings == null || SettingsMng.SerialPrinterSettings == null)
            {
                Log.Error("Error PrintInvoice - FentetorPrinter PosPrinterSettings or SerialPrinterSettings is null ");
                return false;
            }

            // Line mode is chosen by the constructor flag, by PrintToSerial, or by a printer name
            // containing both "Generic" and "Text" (case-sensitive). For example, "Generic / Text
            // Only" matches, but "generic text" does not. PrinterName must not be null, because
            // Contains is called on it.
            if (_printByLines || SettingsMng.PosPrinterSettings.PrintToSerial ||
                (SettingsMng.PosPrinterSettings.PrinterName.Contains("Generic") &&
                 SettingsMng.PosPrinterSettings.PrinterName.Contains("Text")))
            {
                var line = new LinePosPrinter(SettingsMng, inv);
                return line.Print();
            }

            // The using block disposes the document, and with it the drawing state it built, once
            // GraphicPrinter.Print has returned or thrown.
            using (var invoice = new PosInvoice(SettingsMng, inv))
            {
                var gp = new GraphicPrinter(SettingsMng.PosPrinterSettings, invoice);
                return gp.Print();
            }
        }

        public bool PrintDayReport(BillDiary billDiary, TurnOverForDay turnOver,
            BillDiary byPayments, List<PosInvSummary> invoices,
            TaxSummary taxSummary, string staffName)
        {
            if (SettingsMng.PosPrinterSettings == null || SettingsMng.SerialPrinterSettings == null)
            {
                Log.Error("Error PrintInvoice - FentetorPrinter PosPrinterSettings or SerialPrinterSettings is null ");
                return false;
            }

            if (_printByLines || SettingsMng.PosPrinterSettings.PrintToSerial ||
                (SettingsMng.PosPrinterSettings.PrinterName.Contains("Generic") &&
                 SettingsMng.PosPrinterSettings.PrinterName.Contains("Text")))
            {
                var line = new LineEndOfDayReport(SettingsMng, billDiary, turnOver, byPayments,
                    invoices, taxSummary, staffName);
                return line.Print();
            }

            // Unlike the invoice document, this report object is built without the settings
            // manager; only GraphicPrinter receives the POS settings.
            using (var endDay = new EndOfDayReport(billDiary, turnOver, byPayments,
                invoices, taxSummary, staffName))
            {
                var gp = new GraphicPrinter(SettingsMng.PosPrinterSettings, endDay);
                return gp.Print();
            }
        }

        /// <summary>
        /// Prints a cash register slip (a deposit, withdrawal and so on) from a PrintBill, using
        /// the same two-path choice as invoices.
        /// </summary>
        public bool CashRegisterPrint(PrintBill bill)
        {
            if (SettingsMng.PosPrinterSettings == null || SettingsMng.SerialPrinterSettings == null)
            {
                Log.Error("Error PrintInvoice - FentetorPrinter PosPrinterSettings or SerialPrinterSettings is null ");
                return false;
            }

            if (_printByLines || SettingsMng.PosPrinterSettings.PrintToSerial ||
                (SettingsMng.PosPrinterSettings.PrinterName.Contains("Generic") &&
                 SettingsMng.PosPrinterSettings.PrinterName.Contains("Text")))
            {
                var line = new LineBill(SettingsMng, bill);
                return line.Print();
            }

            using (var b = new BillPrinter(bill))
            {
                var gp = new GraphicPrinter(SettingsMng.PosPrinterSettings, b);
                return gp.Print();
            }
        }


        public bool PrintMonthTaxes(TaxesMonthSummray taxesMonth)
        {
            if (SettingsMng.PosPrinterSettings == null || SettingsMng.SerialPrinterSettings == null)
            {
                Log.Error("Error PrintInvoice - FentetorPrinter PosPrinterSettings or SerialPrinterSettings is null ");
                return false;
            }

            if (_printByLines || SettingsMng.PosPrinterSettings.PrintToSerial ||
                (SettingsMng.PosPrinterSettings.PrinterName.Contains("Generic") &&
                 SettingsMng.PosPrinterSettings.PrinterName.Contains("Text")))
            {
                var line = new LineMonthTaxes(SettingsMng, taxesMonth);
                return line.Print();
            }

            using (var b = new MonthTaxes(taxesMonth))
            {
                var gp = new GraphicPrinter(SettingsMng.PosPrinterSettings, b);
                return gp.Print();
            }
        }

        public bool PrintInvoiceReturn(PrintInvoiceReturn inv)
        {
            if (SettingsMng.PosPrinterSettings == null || SettingsMng.SerialPrinterSettings == null)
            {
                Log.Error("Error PrintInvoice - FentetorPrinter PosPrinterSettings or SerialPrinterSettings is null ");
                return false;
            }

           // Returns are printed only on the graphic path.
           if (_printByLines || SettingsMng.PosPrinterSettings.PrintToSerial ||
                (SettingsMng.PosPrinterSettings.PrinterName.Contains("Generic") &&
                 SettingsMng.PosPrinterSettings.PrinterName.Contains("Text")))
            {
                // In line mode nothing is printed, and the caller gets false just as if the
                // settings were missing.
                return false;
            }

            using (var invoice = new InvoiceReturn(SettingsMng, inv))
            {
                var gp = new GraphicPrinter(SettingsMng.PosPrinterSettings, invoice);
                return gp.Print();
            }
        }
    }
}
