/*
 * Holds two drawing routines shared by the receipt documents: the configured header, and the tax
 * summary table. Both draw through PosPrinterHelpers and move the same PrintParams passed by ref,
 * so the drawing position and the selected font they leave behind carry over to whatever the
 * caller prints next.
 */
using PrinterDTO2;
using PrinterDTO2.Settings;

namespace EldaRex.Graphic.helpers
{
    static class PosBasics
    {

        /// <summary>
        /// The first two header lines use the total font, and the remaining lines use the normal
        /// font. With two or fewer lines, the total font is still selected when this returns.
        /// </summary>
        internal static void PrintHeader(PosPrinterSettings printerSet, ref PrintParams pParams, bool line = false)
        {
            var fontChanger = 0;
            foreach (var h in printerSet.Header.Lines)
            {
                if (fontChanger < 2)
                {
                    fontChanger++;
                    pParams.UseTotalFont();
                    PosPrinterHelpers.PrintTextAlign(ref pParams, h, (PrintAlign) printerSet.Header.Alingment, true);
                }
                else
                {
                    // The post-increment makes this true only on the third line. For example, with
                    // four header lines, a gap of 2 comes before line three only.
                    if (fontChanger++ == 2)
                        pParams.YPos += 2;
                    pParams.UseNormalFont();
                    PosPrinterHelpers.PrintTextAlign(ref pParams, h, (PrintAlign) printerSet.Header.Alingment, true);
                }
            }

            if (line)
            {
                PosPrinterHelpers.DrawLine(ref pParams);
            }
        }

        internal static void PrintTaxes(ref PrintParams pParams, Taxes taxes)
        {
            // A null Taxes object prints nothing.
            if (taxes == null)
                return;
            // The column heading row and its rule are drawn only when at least one of the two sums
            // is non-zero.
            if (taxes.Ddv1Sum != 0 || taxes.Ddv2Sum != 0)
            {
                pParams.GoToNextLine();

                pParams.UseInvoiceNumFont();

                PosPrinterHelpers.PrintTextLine(ref pParams,Localize.PosDDvStopnja,false);
                // The columns are right-aligned at half, three quarters and all of the width. For
                // a width of 280, their right edges fall at 140, 210 and 280; the first column is
                // left-aligned at 0.
                pParams.XPos = pParams.Width/4*2;
                PosPrinterHelpers.PrintTextLineRightToLeft(ref pParams, Localize.PosOsnova, false);
                pParams.XPos = pParams.Width / 4 * 3;
                PosPrinterHelpers.PrintTextLineRightToLeft(ref pParams, Localize.PosDDV, false);
                pParams.XPos = pParams.Width;
                PosPrinterHelpers.PrintTextLineRightToLeft(ref pParams, Localize.Total, true);
                pParams.XPos = 0;
                pParams.YPos += 3;
                PosPrinterHelpers.DrawLine(ref pParams);
                pParams.UseNormalFont();
            }

            // Each rate row appears only when its own sum is non-zero, so a receipt with one rate
            // shows one row.
            if (taxes.Ddv1Sum != 0)
            {
                PosPrinterHelpers.PrintTextLine(ref pParams, taxes.DDV1.ToString("N2") + "%", false);
                pParams.XPos = pParams.Width / 4 * 2;
                PosPrinterHelpers.PrintTextLineRightToLeft(ref pParams, taxes.Base1.ToString("N2"), false);
                pParams.XPos = pParams.Width / 4 * 3;
                PosPrinterHelpers.PrintTextLineRightToLeft(ref pParams, string.Format(Localize.PercentFormat, taxes.Ddv1Sum), false);
                pParams.XPos = pParams.Width;
                // The last column is the base plus the tax. For example, a base of 100.00 with a
                // tax of 22.00 prints 122.00.
                PosPrinterHelpers.PrintTextLineRightToLeft(ref pParams, (taxes.Base1 + taxes.Ddv1Sum).ToString("N2"), true);
                pParams.XPos = 0;
            }

            if (taxes.Ddv2Sum != 0)
            {

                // This row repeats the first rate's layout for the second rate.
                PosPrinterHelpers.PrintTextLine(ref pParams, taxes.DDV2.ToString("N2") + "%", false);
                pParams.XPos = pParams.Width / 4 * 2;
                PosPrinterHelpers.PrintTextLineRightToLeft(ref pParams, taxes.Base2.ToString("N2"), false);
                pParams.XPos = pParams.Width / 4 * 3;
                PosPrinterHelpers.PrintTextLineRightToLeft(ref pParams, string.Format(Localize.PercentFormat, taxes.Ddv2Sum), false);
                pParams.XPos = pParams.Width;

                PosPrinterHelpers.PrintTextLineRightToLeft(ref pParams, (taxes.Base2 + taxes.Ddv2Sum).ToString("N2"), true);
                pParams.XPos = 0;

            }

        }

    }
}
