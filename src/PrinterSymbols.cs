/*
 * Defines text alignment values and shared string constants, including .NET numeric and date
 * format strings, used when composing printed output.
 */
using PrinterDTO2;

namespace EldaRex
{
    public enum PrintAlign
    {
        Left = -1,
        Center = 0,
        Right = 1
    }

    public static class PrinterStrings
    {

        public const char LineDrawChar = '-';
        public const string WhiteSpace = " ";
        public const string OpenParentheses = "(";
        public const string FormatN2 = "N2";
        public const string ClosedParentheses = ")";
        public const string Separator = "/";
        public const string PrecentSymbol = "%";
        public const string FormatN0 = "N0";
        public const string Format = "C2";
        /// <summary>
        /// Custom numeric format that pads an integer to at least four digits, so 7 becomes 0007.
        /// </summary>
        public const string InvoiceIdFormat = "0000";
        public const string FormatDate = "d";
        public const string NegativNumSymbol = "-";
    }
}
