/*
 * Provides low-level drawing primitives over the Graphics object held in PrintParams: aligned
 * text, lines and a centred image. Text goes through PrintTextLine or one of the right-to-left
 * variants. These replace Č, Ž, Š, č, ž and š with plain letters when the printer settings lack
 * support for them, draw in black, and optionally advance to the next line. The alignment helpers
 * set XPos temporarily and restore it afterwards, so one call does not shift the horizontal
 * position for the next.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;


namespace EldaRex.Graphic.helpers
{
    class PosPrinterHelpers
    {
        private static void PrintTextLineCenter(ref PrintParams printParams, string text, bool newline = false)
        {
            float oldX = printParams.XPos;

            // The text is centred by measuring it in the current font. For example, a width of 280
            // and text 100 wide start the text at 90.
            printParams.XPos = printParams.Width/2 - printParams.Graphics.MeasureString(text, printParams.PrintFont).Width/2;
            PrintTextLine(ref printParams, text, newline);
            printParams.XPos = oldX;
        }


        internal static void PrintTextLine(ref PrintParams printParams, string text, bool newline = false)
        {
            // The replacement is made on a copy held in the parameter; the caller's string is
            // unchanged.
            if (!printParams.SlovenianCharSupport)
                RemoveSloChars(ref text);

            using (var sf = new StringFormat())
            {
                // The text is drawn with its top-left corner at (XPos, YPos).
                printParams.Graphics.DrawString(text, printParams.PrintFont, Brushes.Black, printParams.XPos,
                                                printParams.YPos, sf);    
            }
            
            if (newline)
                printParams.GoToNextLine();
        }

        internal static void PrintTextLineRightToLeft(ref PrintParams printParams, string text, bool newline = false)
        {
            // With right-to-left direction and a point origin, GDI+ ends the text at XPos, so
            // setting XPos to a column's right edge right-aligns the text there.
            var sf = new StringFormat
                         {
                             FormatFlags =
                                 StringFormatFlags.DirectionRightToLeft
                         };
            try
            {
                if (!printParams.SlovenianCharSupport)
                    RemoveSloChars(ref text);

                printParams.Graphics.DrawString(text, printParams.PrintFont, Brushes.Black, printParams.XPos,
                                                printParams.YPos,
                                                sf);
                // In this overload, the newline happens inside the try, before the StringFormat is
                // disposed.
                if (newline)
                    printParams.GoToNextLine();
            }
            finally
            {
                if (sf != null)
                    sf.Dispose();
            }
        }

        internal static void PrintTextLineRightToLeft(ref PrintParams printParams, decimal value, bool newline = false)
        {
            string text;
            // A negative value prints as its magnitude with a trailing minus. For example, -5.5
            // prints as 5.50-.
            if (value < 0)
                text = Math.Abs(value).ToString("N2") + "-";
            else
                text = value.ToString("N2");

            var sf = new StringFormat
                         {
                             FormatFlags =
                                 StringFormatFlags.DirectionRightToLeft
                         };
            try
            {
                if (!printParams.SlovenianCharSupport)
                    RemoveSloChars(ref text);

                printParams.Graphics.DrawString(text, printParams.PrintFont, Brushes.Black, printParams.XPos,
                                                printParams.YPos,
                                                sf);
            }
            finally
            {
                if (sf != null)
                    sf.Dispose();
            }

            if (newline)
                printParams.GoToNextLine();
        }

        /// <summary>
        /// Right-aligns the text against the full width, then restores XPos.
        /// </summary>
        private static void PrintTextLineRightToLeftFromEnd(ref PrintParams printParams, string text, bool newline)
        {
            float oldX = printParams.XPos;

            printParams.XPos = printParams.Width;

            PrintTextLineRightToLeft(ref printParams, text, newline);

            printParams.XPos = oldX;
        }

        /// <summary>
        /// Any align value other than Left, Center or Right draws nothing and does not advance the
        /// line.
        /// </summary>
        internal static void PrintTextAlign(ref PrintParams printParams, string text, PrintAlign align = PrintAlign.Left, bool newline = true)
        {
            if (align == PrintAlign.Left)
                PrintTextLineLeft(ref printParams, text, newline);
            else if (align == PrintAlign.Center)
                PrintTextLineCenter(ref printParams, text, newline);
            else if (align == PrintAlign.Right)
                PrintTextLineRightToLeftFromEnd(ref printParams, text, newline);
        }


        /// <summary>
        /// Left alignment always starts at 0, whatever XPos was beforehand.
        /// </summary>
        private static void PrintTextLineLeft(ref PrintParams printParams, string text, bool newline)
        {
            float oldX = printParams.XPos;
            printParams.XPos = 0;

            PrintTextLine(ref printParams, text, newline);

            printParams.XPos = oldX;
        }

        private static void RemoveSloChars(ref string text)
        {
            // The character class lists the six letters handled below, so the default branch
            // cannot be reached by a match.
            Regex regex = new Regex("[ČŽŠžčš]");
            MatchEvaluator me = match =>
                                    {
                                        switch (match.Value)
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
            text = regex.Replace(text, me);
        }


        /// <summary>
        /// Draws a half-unit rule from XPos to the right edge at the current YPos. It does not
        /// advance YPos, so callers add their own spacing after it.
        /// </summary>
        internal static void DrawLine(ref PrintParams printParams)
        {
            using (Pen p = new Pen(Brushes.Black, 1f/2f))
            {
                printParams.Graphics.DrawLine(p, printParams.XPos, printParams.YPos, printParams.Width, printParams.YPos);
            }
        }

        /// <summary>
        /// Centres the image horizontally and moves YPos down by the image's height, so later text
        /// starts below it. For example, a width of 280 and an image 100 wide start the image at
        /// 90.
        /// </summary>
        public static void Draw(ref PrintParams printParams, Image img)
        {
            float newX = printParams.Width/2 - (img.Width/2);
            printParams.Graphics.DrawImage(img, newX, printParams.YPos);
            printParams.YPos += img.Height;
        }

        /// <summary>
        /// The same as DrawLine, but with a 1-unit pen. It also leaves YPos unchanged.
        /// </summary>
        internal static void DrawThickLine(ref PrintParams printParams)
        {
            using (Pen p = new Pen(Brushes.Black, 1f))
            {
                printParams.Graphics.DrawLine(p, printParams.XPos, printParams.YPos, printParams.Width, printParams.YPos);
            }
        }
    }
}
