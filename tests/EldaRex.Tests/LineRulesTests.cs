/*
 * Drives LinePrintHelper's static layout methods against an in-memory port and compares the exact
 * strings it receives, so each expected string pins down one rule for padding, columns,
 * truncation, wrapping or cutting.
 */
using System.Collections.Generic;
using EldaRex.Line;
using Xunit;

namespace EldaRex.Tests
{
    /// <summary>
    /// The layout rules of LinePrintHelper that every line document rests on.
    /// </summary>
    public class LineRulesTests
    {
        /// <summary>
        /// Keeps the lines written to it.
        /// </summary>
        private class RecordingPort : IPrintLines
        {
            /// <summary>
            /// Write and WriteLine both add one entry per call, so an expected line matches
            /// whichever of the two the helper uses.
            /// </summary>
            public readonly List<string> Lines = new List<string>();
            public int Cuts;
            /// <summary>
            /// False unless set, so a new port reports that it cannot cut.
            /// </summary>
            public bool CanCut;
            public bool CanCutPaper() { return CanCut; }
            public void Write(string text) { Lines.Add(text); }
            public void WriteLine(string text) { Lines.Add(text); }
            public void CutPaper() { Cuts++; }
            public void WaitPerLine() { }
            public void Open() { }
            public void Close() { }
        }

        [Fact]
        public void AlignmentsPadOnTheLeftAndReplaceSlovenianLettersWithoutSupport()
        {
            var port = new RecordingPort();

            LinePrintHelper.PrintLineAligned(port, "abc", 10, false, PrintAlign.Left);
            // At width 10, "abc" gets (10 − 3) / 2 = 3 spaces when centered, 10 − 3 = 7 when
            // right-aligned and none when left-aligned, and no call adds trailing spaces.
            LinePrintHelper.PrintLineAligned(port, "abc", 10, false, PrintAlign.Center);
            LinePrintHelper.PrintLineAligned(port, "abc", 10, false, PrintAlign.Right);
            // Text longer than the width is written whole, neither cut nor wrapped.
            LinePrintHelper.PrintLineAligned(port, "abcdefghijkl", 10, false, PrintAlign.Right);
            LinePrintHelper.PrintLineAligned(port, "Čaša Žoge", 10, true, PrintAlign.Left);
            LinePrintHelper.PrintLineAligned(port, "Čaša Žoge", 10, false, PrintAlign.Left);
            // "Total" and "9.50" take 5 + 4 of the 12 columns, so 3 spaces go between them.
            LinePrintHelper.PrintLeftAndRight(port, "Total", "9.50", 12, false);

            Assert.Equal(new[] { "abc", "   abc", "       abc", "abcdefghijkl", "Čaša Žoge", "Casa Zoge", "Total   9.50" }, port.Lines);
        }

        [Fact]
        public void TabColumnsSplitTheWidthAndTheLastTakesTheRest()
        {
            var port = new RecordingPort();

            // Four columns in 42 get 42 / 4 = 10 each and the last gets 42 − 30 = 12; the first is
            // left-aligned and the others right-aligned. Three columns in 40 get 13, 13 and 14.
            LinePrintHelper.PrintTab(port, "a", "b", "c", "d", 42, false);
            LinePrintHelper.PrintTab(port, "a", "b", "c", 40, false);
            // A first column longer than its 10 still leaves the line at exactly 42.
            LinePrintHelper.PrintTab(port, "0123456789012", "b", "c", "d", 42, false);

            Assert.Equal("a".PadRight(10) + "b".PadLeft(10) + "c".PadLeft(10) + "d".PadLeft(12), port.Lines[0]);
            Assert.Equal("a".PadRight(13) + "b".PadLeft(13) + "c".PadLeft(14), port.Lines[1]);
            Assert.Equal(42, port.Lines[2].Length);
        }

        [Fact]
        public void TruncateTextCutsWithDotsFromTheMaximumWidthOn()
        {
            Assert.Equal("Short", LinePrintHelper.TruncateText("Short", 10));
            // Text is cut once its length reaches the width: 10 characters become 7 plus three
            // dots.
            Assert.Equal("Exactly...", LinePrintHelper.TruncateText("Exactly 10", 10));
            Assert.Equal("A longe...", LinePrintHelper.TruncateText("A longer product name", 10));
        }

        [Fact]
        public void MultiLineTextWrapsAtSpacesWithinTheWidth()
        {
            var port = new RecordingPort();

            // At width 9, adding " three" to "one two" would make 13, so the line breaks there.
            // "four five" is exactly 9 and stays on one line, and a word longer than 9 gets a line
            // of its own without being cut.
            LinePrintHelper.PrintLineAlignedMulti(port, "one two three four five", 9, false);
            LinePrintHelper.PrintLineAlignedMulti(port, "short", 9, false);
            LinePrintHelper.PrintLineAlignedMulti(port, "a verylongword b", 9, false);

            Assert.Equal(new[] { "one two", "three", "four five", "short", "a", "verylongword", "b" }, port.Lines);
        }

        [Fact]
        public void CutPaperCutsOnlyWhenThePortCan()
        {
            var cutter = new RecordingPort { CanCut = true };
            var text = new RecordingPort();

            LinePrintHelper.CutPaper(cutter, PrinterDTO2.Settings.PrinterCutCodes.Epson);
            LinePrintHelper.CutPaper(text, PrinterDTO2.Settings.PrinterCutCodes.Epson);

            Assert.Equal(1, cutter.Cuts);
            Assert.Equal(0, text.Cuts);
        }
    }
}
