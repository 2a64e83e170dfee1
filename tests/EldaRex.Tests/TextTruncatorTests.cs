/*
 * Measures text with System.Drawing fonts through TextTruncator. It checks that cached widths keep
 * fonts of one name apart by size and style, and that cutting to a pixel width keeps the longest
 * prefix that fits.
 */
using System.Drawing;
using EldaRex.Graphic.helpers;
using Xunit;

namespace EldaRex.Tests
{
    /// <summary>
    /// The width rules the drawn documents cut and wrap their text by. In the printing collection,
    /// because the drawn tests fill the same width cache.
    /// </summary>
    [Collection("printing")]
    public class TextTruncatorTests
    {
        [Fact]
        public void WidthsOfOneFontNameAreKeptApartBySizeAndBoldness()
        {
            using (var small = new Font("Liberation Sans", 8))
            using (var large = new Font("Liberation Sans", 16, FontStyle.Bold))
            {
                var smallWidth = TextTruncator.TextSize("Width", small);
                // The bold 16-point text measures more than 1.5 times the 8-point text, which
                // could not happen if both fonts shared one cached width.
                Assert.True(TextTruncator.TextSize("Width", large) > 1.5 * smallWidth);
            }

            var atTen = TextTruncator.TextToSize("abcdefghijklmnopqrstuvwxyz", 100, "Liberation Sans", 10);
            Assert.True(TextTruncator.TextToSize("abcdefghijklmnopqrstuvwxyz", 100, "Liberation Sans", 20, true).Length < atTen.Length);
        }

        [Fact]
        public void TruncationKeepsEveryCharacterThatFits()
        {
            using (var mono = new Font("Liberation Mono", 12, GraphicsUnit.Pixel))
            {
                var w = TextTruncator.GetCharWidth('a', mono);
                // Room for 5.5 characters of a monospaced font keeps five, and room for half of
                // one gives an empty string; unlike TruncateText, no dots are added.
                Assert.Equal("abcde", TextTruncator.TextToSize("abcdefghij", (int)(5.5 * w), "Liberation Mono", 12));
                Assert.Equal("", TextTruncator.TextToSize("abcdefghij", (int)(0.5 * w), "Liberation Mono", 12));
            }
        }
    }
}
