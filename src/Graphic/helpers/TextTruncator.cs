using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

namespace EldaRex.Graphic.helpers
{
    /// <summary>
    /// This class' role is to give an advanced control on the truncation of the string
    /// for any given settings, the first string of size max of 3 precentage will be returned
    /// 
    /// The logic behind this is that our Font.MeasureString takes too long, and we need a class that can be fast
    /// to determine the length of each caracter
    /// 
    /// </summary>
    public static class TextTruncator
    {
        #region Properties

        /// <summary>
        /// Character widths are cached per font name, size and style and built up lazily. The
        /// cache is never cleared, so every character measured stays in memory.
        /// </summary>
        private static Dictionary<string, Dictionary<Char, float>> _fontDict;
        private static Dictionary<string, Dictionary<Char, float>> FontDict
        {
            get { return _fontDict ?? (_fontDict = new Dictionary<string, Dictionary<Char, float>>()); }
        }
        /// <summary>
        /// A 1x1 bitmap exists only to supply a Graphics for measuring when the caller has none to
        /// pass in.
        /// </summary>
        private static Image _fakeImage;
        private static Image FakeImage
        {
            get { return _fakeImage ?? (_fakeImage = new Bitmap(1, 1)); }
        }

        private static Graphics _graphics;
        /// <summary>
        /// Created on first use and kept for the life of the process. The TextToSize and TextSize
        /// paths share it.
        /// </summary>
        private static Graphics MeasuringGraphics
        {
            get { return _graphics ?? (_graphics = Graphics.FromImage(FakeImage)); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Converts a string to the appropriate length
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="textMaxWidth">max width</param>
        /// <param name="fontName">font name</param>
        /// <param name="fontSizeInPixels">font size</param>
        /// <param name="ev">Param of print system</param>
        /// <returns>text normalized</returns>
        public static string TruncateText(string text, Int32 textMaxWidth, string fontName, float fontSizeInPixels, PrintPageEventArgs ev)
        {
            return TruncateText(text, textMaxWidth, fontName, fontSizeInPixels, false, ev);
        }


        /// <summary>
        /// Fills in the font from pParams and truncates with "..." using pParams.Graphics.
        /// </summary>
        internal static string TruncateText(string text, int textMaxWidth, PrintParams pParams)
        {
            return TruncateText(text, textMaxWidth, pParams.PrintFont.Name, pParams.PrintFont.Size, false, pParams.Graphics);
        }

        /// <summary>
        ///  Converts a string to the appropriate length
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="textMaxWidth">max width</param>
        /// <param name="fontName">font name</param>
        /// <param name="fontSizeInPixels">font size</param>
        /// <param name="ev">Param of print system</param>
        /// <returns>text normalized</returns>
        public static string TruncateText(string text, Int32 textMaxWidth, string fontName, float fontSizeInPixels, bool isFontBold, PrintPageEventArgs ev)
        {
            // Null or empty text is returned unchanged before the arguments are checked, so a zero
            // width with empty text does not throw.
            if (String.IsNullOrEmpty(text)) return text;
            if (textMaxWidth < 1 || String.IsNullOrEmpty(fontName) || fontSizeInPixels < 1) { throw new ArgumentException(); }

            // Widths are looked up by font name, size and boldness.
            var fontKey = fontName + "|" + fontSizeInPixels + "|" + isFontBold;
            if (!FontDict.TryGetValue(fontKey, out Dictionary<Char, float> charDict))
            {
                FontDict.Add(fontKey, new Dictionary<char, float>());
                charDict = FontDict[fontKey];
            }

            using (var font = new Font(fontName, fontSizeInPixels, isFontBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
            {
                // Room for the three dots is reserved so the cut point leaves space for them, even
                // though this overload returns the text without an ellipsis.
                var lenDots = GetCharWidth('.', font, charDict, ev) * 3;
                var textLength = text.Length;
                float length = 0;
                Int32 end = 0;

                // With 10 px characters, 3 px dots and a width of 50: end reaches 4 at i=3
                // (40+9<=50). The loop overflows at i=5 (60>50) and returns the first 4
                // characters.
                for (var i = 0; i < textLength; i++)
                {
                    length += GetCharWidth(text[i], font, charDict, ev);
                    if (length > textMaxWidth)
                    {
                        // Keeps the first end characters, the most that still leave room for the
                        // dots.
                        return text.Substring(0, end);
                    }
                    if (length + lenDots <= textMaxWidth)
                    {
                        end = i + 1;
                    }
                }
                // The whole text fits, so it is returned as given.
                return text;
            }
        }


        /// <summary>
        ///  Converts a string with "..." to the appropriate length
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="textMaxWidth">max width</param>
        /// <param name="fontName">font name</param>
        /// <param name="fontSizeInPixels">font size</param>
        /// <param name="ev">Param of print system</param>
        /// <returns>text normalized</returns>
        public static string TruncateText(string text, Int32 textMaxWidth, string fontName, float fontSizeInPixels, bool isFontBold, Graphics ev)
        {
            if (String.IsNullOrEmpty(text)) return text;
            if (textMaxWidth < 1 || String.IsNullOrEmpty(fontName) || fontSizeInPixels < 1) { throw new ArgumentException(); }

            var fontKey = fontName + "|" + fontSizeInPixels + "|" + isFontBold;
            if (!FontDict.TryGetValue(fontKey, out Dictionary<Char, float> charDict))
            {
                FontDict.Add(fontKey, new Dictionary<char, float>());
                charDict = FontDict[fontKey];
            }

            using (var font = new Font(fontName, fontSizeInPixels, isFontBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
            {
                // Three dot widths are reserved so the appended "..." fits in the same width as
                // the kept text.
                var lenDots = GetCharWidth('.', font, charDict, ev) * 3;
                var textLength = text.Length;
                float length = 0;
                Int32 end = 0;

                // Same numbers as above: 10 px characters, 3 px dots, width 50. The result is 4
                // characters plus "...".
                for (var i = 0; i < textLength; i++)
                {
                    length += GetCharWidth(text[i], font, charDict, ev);
                    if (length > textMaxWidth)
                    {
                        // The ellipsis is added only when the text actually overflows.
                        return text.Substring(0, end) + "...";
                    }
                    if (length + lenDots <= textMaxWidth)
                    {
                        end = i + 1;
                    }
                }
                return text;
            }
        }

        /// <summary>
        /// Converts a string to the appropriate length, returns it as string
        /// </summary>
        /// <param name="text">text</param>
        /// <param name="textMaxWidth">max width</param>
        /// <param name="fontName">font name</param>
        /// <param name="fontSizeInPixels">font size</param>
        /// <returns>text normalized</returns>
        public static string TextToSize(string text, Int32 textMaxWidth, string fontName, float fontSizeInPixels)
        {
            // Measures on the internal bitmap Graphics, so no print context is needed.
            return TextToSize(text, textMaxWidth, fontName, fontSizeInPixels, false);
        }

        /// <summary>
        /// Converts a string to the appropriate length, returns it as string
        /// </summary>
        /// <param name="text">text</param>
        /// <param name="textMaxWidth">max width</param>
        /// <param name="fontName">font name</param>
        /// <param name="fontSizeInPixels">font size</param>
        /// <returns>text normalized</returns>
        public static string TextToSize(string text, Int32 textMaxWidth, string fontName, float fontSizeInPixels, bool isFontBold)
        {
            if (String.IsNullOrEmpty(text)) return text;
            if (textMaxWidth < 1 || String.IsNullOrEmpty(fontName) || fontSizeInPixels < 1) { throw new ArgumentException(); }

            var fontKey = fontName + "|" + fontSizeInPixels + "|" + isFontBold;
            if (!FontDict.TryGetValue(fontKey, out Dictionary<Char, float> charDict))
            {
                FontDict.Add(fontKey, new Dictionary<char, float>());
                charDict = FontDict[fontKey];
            }


            using (var font = new Font(fontName, fontSizeInPixels, isFontBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
            {
                var textLength = text.Length;
                float length = 0;
                Int32 end = 0;

                // No ellipsis room is reserved here. With 10 px characters and a width of 50, end
                // is 5 when i=5 overflows, so 5 characters are kept.
                for (var i = 0; i < textLength; i++)
                {
                    length += GetCharWidthNoEv(text[i], font, charDict);
                    if (length > textMaxWidth)
                    {
                        // end is 0 when the very first character already overflows.
                        return text.Substring(0, end);
                    }
                    if (length <= textMaxWidth)
                    {
                        end = i + 1;
                    }
                }

                return text;
            }
        }

        #region Private Method

        /// <summary>
        /// Measures a single character on the page's Graphics on a cache miss and stores the
        /// result. Later calls reuse the cached value for that font.
        /// </summary>
        private static float GetCharWidth(char c, Font f, Dictionary<Char, float> d, PrintPageEventArgs ev)
        {
            if (!d.TryGetValue(c, out float v))
            {
                var width = ev.Graphics.MeasureString(c.ToString(), f).Width;
                d.Add(c, width);
                return width;
            }
            else
                return v;
        }

        private static float GetCharWidth(char c, Font f, Dictionary<Char, float> d, Graphics ev)
        {
            if (!d.TryGetValue(c, out float v))
            {
                var width = ev.MeasureString(c.ToString(), f).Width;
                d.Add(c, width);
                return width;
            }
            else
                return v;
        }


        //* Method for when we don't have a graphics object
        private static float GetCharWidthNoEv(char c, Font f, Dictionary<Char, float> d)
        {
            // A clone is taken so that setting flags does not change the shared GenericTypographic
            // instance. MeasureTrailingSpaces makes a lone space measure wider than zero.
            var sf = (StringFormat)StringFormat.GenericTypographic.Clone();
            sf.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;

            if (!d.TryGetValue(c, out float v))
            {
                // 200 is the layout width passed to MeasureString for a single character.
                var width = MeasuringGraphics.MeasureString(c.ToString(), f, 200, sf).Width;
                d.Add(c, width);
                return width;
            }
            else
                return v;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Looks up or creates the cache for the font, then measures on the internal bitmap.
        /// </summary>
        public static float GetCharWidth(char c, Font f)
        {
            var fontKey = f.Name + "|" + f.Size + "|" + f.Style + "|" + f.Unit;
            if (!FontDict.TryGetValue(fontKey, out Dictionary<Char, float> charDict))
            {
                FontDict.Add(fontKey, new Dictionary<char, float>());
                charDict = FontDict[fontKey];
            }

            return GetCharWidthNoEv(c, f, charDict);
        }

        /// <summary>
        /// Sums the cached per-character widths, so kerning between characters is not taken into
        /// account. Text must not be null.
        /// </summary>
        public static float TextSize(string text, Font f)
        {
            var fontKey = f.Name + "|" + f.Size + "|" + f.Style + "|" + f.Unit;
            if (!FontDict.TryGetValue(fontKey, out Dictionary<Char, float> charDict))
            {
                FontDict.Add(fontKey, new Dictionary<char, float>());
                charDict = FontDict[fontKey];
            }
            var textLength = text.Length;
            float length = 0;
            for (var i = 0; i < textLength; i++)
            {
                length += GetCharWidthNoEv(text[i], f, charDict);
            }
            return length;
        }

        /// <summary>
        /// Wraps text at spaces into lines whose TextSize fits maxWidth; a single word wider than
        /// maxWidth stands alone on its line.
        /// </summary>
        public static List<string> SplitIntoLines(string text, int maxWidth, Font f)
        {
            var lines = new List<string>();
            var line = "";
            foreach (var word in text.Split(' '))
            {
                var longer = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && TextSize(longer, f) > maxWidth)
                {
                    lines.Add(line);
                    longer = word;
                }
                line = longer;
            }
            lines.Add(line);
            return lines;
        }
        #endregion



        #endregion
    }
}
