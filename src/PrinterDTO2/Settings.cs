using System.Collections.Generic;

namespace PrinterDTO2.Settings
{
    /// <summary>
    /// Settings of the receipt layout and of the named printer; saved and loaded as JSON by
    /// SettingsManager.
    /// </summary>
    public class PosPrinterSettings
    {
        public string PrinterName { get; set; }
        public bool PrintToSerial { get; set; }
        /// <summary>
        /// Width of the drawn page in Graphics units (hundredths of an inch).
        /// </summary>
        public int PrintWidth { get; set; }
        public string FontName { get; set; }
        public float FontSize { get; set; }
        public bool SlovenianCharSupport { get; set; }
        public PrintTextBlock Header { get; set; } = new PrintTextBlock();
        public PrintTextBlock Footer { get; set; } = new PrintTextBlock();
        public bool StaffPrint { get; set; }
        /// <summary>
        /// A StaffPrintLocEnum value: 1 at the beginning, -1 at the end.
        /// </summary>
        public int StaffPrintLoc { get; set; }
        public string StaffPrefix { get; set; }
        /// <summary>
        /// A PrintAlign value: -1 left, 0 center, 1 right.
        /// </summary>
        public int StaffPrintAlign { get; set; }
        public bool PrintClient { get; set; }
        public bool PrintProductNumbers { get; set; }
        public bool TwoLinePrdName { get; set; }
        public bool TwoLineNoTaxStatment { get; set; }
    }

    /// <summary>
    /// Header or footer lines; Alingment is a PrintAlign value: -1 left, 0 center, 1 right.
    /// </summary>
    public class PrintTextBlock
    {
        public List<string> Lines { get; set; } = new List<string>();
        public int Alingment { get; set; }
    }

    /// <summary>
    /// Settings of the serial receipt printer; Width is in characters, 0 meaning 42.
    /// </summary>
    public class SerialPrinterSettings
    {
        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        /// <summary>
        /// A System.IO.Ports.StopBits value.
        /// </summary>
        public int StopBits { get; set; }
        public int CodePage { get; set; }
        public PrinterCutCodes SelectedCutCode { get; set; }
        public byte[] CustomCutCode { get; set; }
        /// <summary>
        /// Milliseconds to wait after each printed line.
        /// </summary>
        public int LinePrintWait { get; set; }
        public int Width { get; set; }
        public int EndLines { get; set; }
    }

    public enum PrinterCutCodes
    {
        None,
        Custom,
        Epson,
        Star1,
        Star2
    }
}
