/*
 * Declares a contract for drawing output onto a Graphics surface using POS printer settings.
 */
using System.Drawing;
using System.Drawing.Printing;

using EldaRex.Graphic.helpers;
using NLog;
using PrinterDTO2.Settings;


namespace EldaRex.Graphic
{
    internal interface IPosPrint
    {
        void Print(Graphics g, PosPrinterSettings printerSet);
    }


}
