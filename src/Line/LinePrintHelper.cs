/*
 * Formats strings into fixed-width lines and writes them to an IPrintLines port, calling
 * WaitPerLine after each line written through PrintLine or GoToNextLine. Helpers pad with spaces
 * to a given width in several layouts: left, right, centered, left-and-right, and three- or
 * four-column tables. When Slovenian characters are flagged as unsupported, PrintLine swaps the
 * six caron letters for plain ones before writing. GoToNextLine, AddSpace and CutPaper bypass
 * PrintLine.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using PrinterDTO2.Settings;

namespace EldaRex.Line
{
    public static class LinePrintHelper
    {
        /// <summary>
        /// The character class and the evaluator's switch list the same six letters. Each match is
        /// replaced by the same letter without its caron, so "Šola" becomes "Sola".
        /// </summary>
        static readonly Regex Slo = new Regex("[ČŽŠžčš]");
        static MatchEvaluator _slo = w =>
        {
            switch (w.Value)
            {
                case "Č":
                    return "C";
                case "Ž":
                    return "Z";
                case "Š":
                    return "S";
                case "ž":
                    return "z";
                case "č":
                    return "c";
                case "š":
                    return "s";
                default:
                    throw new Exception("Unexpected match!");
            }
        };

        /// <summary>
        /// Center and Right pad on the left up to width. Text longer than width is printed
        /// unchanged under every alignment, because the padding loops then run zero times.
        /// </summary>
        public static void PrintLineAligned(IPrintLines port, string str, int width, bool slovenianCharSupport, PrintAlign align = PrintAlign.Left)
        {
            switch (align)
            {
                case PrintAlign.Left:
                    PrintLine(port, str, slovenianCharSupport);
                    break;
                case PrintAlign.Center:
                    PrintLine(port, CenterText(str, width), slovenianCharSupport);
                    break;
                case PrintAlign.Right:
                    PrintLine(port, RightAlignText(str, width), slovenianCharSupport);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Prepends width minus length spaces. When str is wider than width the count is negative,
        /// the loop does nothing, and str is returned as is.
        /// </summary>
        private static string RightAlignText(string str, int width)
        {
            StringBuilder sb = new StringBuilder(str);
            var spaces = (width - str.Length);
            for (int i = 0; i < spaces; i++)
            {
                sb.Insert(0, " ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Left padding is half the free space, rounded down, and the right side is never padded.
        /// Example: width 42 with a 9-character string leaves 33 free, (33-1)/2 = 16 spaces, giving
        /// a 25-character result. Used as a table column, this leaves the column short of its
        /// width.
        /// </summary>
        private static string CenterText(string str, int width)
        {
            StringBuilder sb = new StringBuilder(str);
            var spaces = (width - str.Length);
            if (spaces % 2 == 0)
                spaces = spaces / 2;
            else
                spaces = (spaces - 1) / 2;
            for (int i = 0; i < spaces; i++)
            {
                sb.Insert(0, " ");
            }
            return sb.ToString();
        }

        public static void DrawLine(IPrintLines port, int width, char c, bool slovenianCharSupport)
        {
            PrintLine(port, "".PadRight(width, c), slovenianCharSupport);
        }

        public static void GoToNextLine(IPrintLines port)
        {
            port.WriteLine("");
            port.WaitPerLine(); 
        }

        /// <summary>
        /// Strings shorter than maxWidth come back unchanged. A string of exactly maxWidth or
        /// longer is cut to maxWidth-3 characters and filled out with dots, so a 25-character
        /// string at maxWidth 25 still gets dots. With maxWidth below 3, Substring throws.
        /// </summary>
        public static string TruncateText(string str, int maxWidth)
        {
            if (str.Length < maxWidth)
                return str;
            else
                return str.Substring(0, maxWidth-3).PadRight(maxWidth, '.');
        }

        /// <summary>
        /// Pads the left text to width minus the right text's length, so the right text ends
        /// exactly at column width. If sLeft is already wider, PadRight adds nothing and the line
        /// runs past width.
        /// </summary>
        public static void PrintLeftAndRight(IPrintLines port, string sLeft, string sRight, int width, bool slovenianCharSupport)
        {
            var leftW = width - sRight.Length;
            var s = sLeft.PadRight(leftW);
            s += sRight;
            PrintLine(port, s, slovenianCharSupport);
        }

        public static void PrintTab(IPrintLines port, string col1, string col2, string col3, string col4, int width,
            bool slovenianCharSupport, PrintAlign col1Align = PrintAlign.Left, PrintAlign col2Align = PrintAlign.Right, PrintAlign col3Align = PrintAlign.Right, PrintAlign col4Align = PrintAlign.Right)
        {
            // The first three columns get width/4 each and the fourth takes whatever is left, so
            // width 42 gives 10, 10, 10 and 12. The remainder is measured from the string built so
            // far, so an overlong earlier column shrinks the last one. If the remainder goes
            // negative, the Right default leaves col4 unpadded.
            var column1W = width/4;
            var columnsStr = TextAlign(col1, column1W, col1Align, true);
            columnsStr += TextAlign(col2, column1W, col2Align, true);
            columnsStr += TextAlign(col3, column1W, col3Align, true);
            columnsStr += TextAlign(col4, width - columnsStr.Length, col4Align, true);
            PrintLine(port, columnsStr, slovenianCharSupport);
        }

        /// <summary>
        /// Left pads only when paddIfLeftAligned is true, and both table methods pass true. Any
        /// other align value returns null, which the callers' string concatenation treats as empty.
        /// </summary>
        private static string TextAlign(string str, int width, PrintAlign align = PrintAlign.Left, bool paddIfLeftAligned = false)
        {
            switch (align)
            {
                case PrintAlign.Left:
                    if (paddIfLeftAligned)
                        return str.PadRight(width);
                    else
                        return str;
                case PrintAlign.Center:
                    return CenterText(str, width);
                case PrintAlign.Right:
                    return RightAlignText(str, width);
            }
            return null;
        }

        private static void PrintLine(IPrintLines port, string str, bool slovenianCharSupport)
        {
            if (!slovenianCharSupport)
                RemoveSloChars(ref str);
            port.WriteLine(str);
            port.WaitPerLine();
        }

        /// <summary>
        /// The port cuts with the code its own settings select, so useCutCode is not read here.
        /// </summary>
        public static void CutPaper(IPrintLines port, PrinterCutCodes useCutCode)
        {
            if (port.CanCutPaper())
                port.CutPaper();
        }

        /// <summary>
        /// Prints str left-aligned over as many lines as it needs, wrapping at spaces so that a
        /// line is no wider than width; a single word wider than width stands alone on its line.
        /// </summary>
        public static void PrintLineAlignedMulti(IPrintLines port, string str, int width, bool slovenianCharSupport)
        {
            var line = "";
            foreach (var word in str.Split(' '))
            {
                // A word joins the current line only if one space plus the word still fits. The
                // first word of a line is always taken. Consecutive spaces in str produce empty
                // words, which add extra spaces.
                if (line.Length > 0 && line.Length + 1 + word.Length > width)
                {
                    PrintLine(port, line, slovenianCharSupport);
                    line = word;
                }
                else
                    line = line.Length == 0 ? word : line + " " + word;
            }
            // Flushes the final line, so an empty str prints one empty line.
            PrintLine(port, line, slovenianCharSupport);
        }

        private static void RemoveSloChars(ref string text)
        {
            text = Slo.Replace(text, _slo);
        }


        public static void PrintTab(IPrintLines port, string col1, string col2, string col3, int width, bool slovenianCharSupport, PrintAlign col1Align = PrintAlign.Left, PrintAlign col2Align = PrintAlign.Right, PrintAlign col3Align = PrintAlign.Right)
        {
            // Splits the width into thirds and gives the remainder to the last column: 42 gives
            // 14, 14, 14, and 40 gives 13, 13, 14.
            var column1W = width / 3;
            var column3W = column1W + width % 3;
            var columnsStr = TextAlign(col1, column1W, col1Align, true);
            columnsStr += TextAlign(col2, column1W, col2Align, true);
            columnsStr += TextAlign(col3, column3W, col3Align, true);
            PrintLine(port, columnsStr, slovenianCharSupport);
        }
        /// <summary>
        /// Writes endLines empty lines without the per-line wait that GoToNextLine adds. Zero or a
        /// negative count writes nothing.
        /// </summary>
        public static void AddSpace(IPrintLines port, int endLines)
        {
            for (int i = 0; i < endLines; i++)
            {
                port.WriteLine("");
            }
        }
    }
}
