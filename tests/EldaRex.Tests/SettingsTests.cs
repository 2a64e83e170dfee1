/*
 * Checks how FentetorPrinter loads its two settings files. Values saved through Fixtures come back
 * unchanged, and a read-only, immutable file still loads. A missing or unparsable file leaves the
 * settings null, and the print calls then return false.
 */
using System.IO;
using PrinterDTO2.Settings;
using Xunit;

namespace EldaRex.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void FentetorPrinterLoadsTheSettingsThatSettingsManagerSaved()
        {
            var pos = Fixtures.PosSettings("Some_Printer");
            pos.PrintToSerial = true;
            pos.StaffPrintAlign = 1;
            var serial = Fixtures.SerialSettings("/dev/ttyUSB3");
            serial.SelectedCutCode = PrinterCutCodes.Custom;
            serial.CustomCutCode = new byte[] { 0x1d, 0x56, 0x01 };
            serial.LinePrintWait = 15;

            // SettingsMng exposes what the printer loaded for the settings passed to
            // Fixtures.Printer.
            var loaded = Fixtures.Printer(pos, serial).SettingsMng;

            Assert.Equal("Some_Printer", loaded.PosPrinterSettings.PrinterName);
            Assert.True(loaded.PosPrinterSettings.PrintToSerial);
            // PrintWidth and StaffPrintLoc are not set in this test, so their values come from the
            // Fixtures defaults.
            Assert.Equal(280, loaded.PosPrinterSettings.PrintWidth);
            Assert.Equal(1, loaded.PosPrinterSettings.StaffPrintAlign);
            Assert.Equal(-1, loaded.PosPrinterSettings.StaffPrintLoc);
            Assert.Equal(new[] { "Shop Ena", "Main Street 1", "Ljubljana" }, loaded.PosPrinterSettings.Header.Lines);
            Assert.Equal("/dev/ttyUSB3", loaded.SerialPrinterSettings.PortName);
            Assert.Equal(852, loaded.SerialPrinterSettings.CodePage);
            Assert.Equal(PrinterCutCodes.Custom, loaded.SerialPrinterSettings.SelectedCutCode);
            Assert.Equal(new byte[] { 0x1d, 0x56, 0x01 }, loaded.SerialPrinterSettings.CustomCutCode);
            Assert.Equal(15, loaded.SerialPrinterSettings.LinePrintWait);
        }

        [Fact]
        public void ReadOnlySettingsFilesAreLoaded()
        {
            var posPath = Path.GetTempFileName();
            // The file is saved first, while it can still be written, and only then locked.
            Assert.True(Settings.SettingsManager.SavePrinterSettings(Fixtures.PosSettings("Read_Only"), posPath));
            File.SetAttributes(posPath, FileAttributes.ReadOnly);
            // Root writes to files without write permission; the immutable flag stops it too.
            Fixtures.Run("chattr", "+i " + posPath);
            try
            {
                // The serial path does not exist, yet the position settings still load on their
                // own. The null-conditional makes a failed load fail the assertion instead of
                // throwing.
                Assert.Equal("Read_Only", new Settings.SettingsManager(posPath, "/nonexistent/serial.json").PosPrinterSettings?.PrinterName);
            }
            finally
            {
                // The flag is cleared even when the assertion fails, so the temporary file is not
                // left immutable.
                Fixtures.Run("chattr", "-i " + posPath);
            }
        }

        [Fact]
        public void PrintingWithASettingsFileThatDoesNotExistReturnsFalse()
        {
            var serialPath = Path.GetTempFileName();
            Assert.True(Settings.SettingsManager.SaveSerialSettings(Fixtures.SerialSettings(), serialPath));
            var printer = new FentetorPrinter("/nonexistent/pos.json", serialPath);

            Assert.Null(printer.SettingsMng.PosPrinterSettings);
            // With the position settings null, both print calls return false.
            Assert.False(printer.PrintInvoice(Fixtures.Invoice()));
            Assert.False(printer.CashRegisterPrint(new PrinterDTO2.PrintBill()));
        }

        [Fact]
        public void AFileThatIsNotSettingsJsonLeavesTheSettingsUnset()
        {
            var posPath = Path.GetTempFileName();
            // The file exists but does not hold JSON.
            File.WriteAllText(posPath, "not json");
            var printer = new FentetorPrinter(posPath, "/nonexistent/serial.json");

            Assert.Null(printer.SettingsMng.PosPrinterSettings);
            // The serial path does not exist either, so both settings stay null.
            Assert.Null(printer.SettingsMng.SerialPrinterSettings);
        }
    }
}
