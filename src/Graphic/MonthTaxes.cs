/*
 * Prints a monthly tax summary page with the PosBasics header, a centered month-and-year title,
 * the tax lines from PosBasics.PrintTaxes, the current date and time, and the configured footer
 * lines. All of it is drawn through a single PrintParams created on each Print call, which Dispose
 * releases. Any exception during printing is logged and rethrown to the caller.
 */
using System;
using System.Drawing;
using System.Globalization;
using NLog;
using PrinterDTO2;
using PrinterDTO2.Settings;
using EldaRex.Graphic.helpers;

namespace EldaRex.Graphic {
	public class MonthTaxes : IPosPrint, IDisposable {
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();
		private readonly TaxesMonthSummray _toPrintSummray;
		private PrintParams _printParms;

		public MonthTaxes(TaxesMonthSummray toPrintSummray) {
			_toPrintSummray = toPrintSummray;
		}

		#region IDisposable Members

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region IPosPrint Members

		public void Print(Graphics g, PosPrinterSettings printerSet) {
			try {
				_printParms = new PrintParams(g, 0.0f, 5.0f, printerSet.PrintWidth, printerSet.SlovenianCharSupport);

				_printParms.YPos += 3;
				PosBasics.PrintHeader(printerSet, ref _printParms, true);
				_printParms.YPos += 5;
				_printParms.UseInvoiceNumFont();
				// The month name comes from the current culture and is title-cased with the year
				// appended; in an English culture, month 3 gives "March" followed by the year. A
				// Month outside 1 to 13 makes GetMonthName throw.
				PosPrinterHelpers.PrintTextAlign(ref _printParms,
				                                 CultureInfo.CurrentCulture.TextInfo.ToTitleCase(
				                                	CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(_toPrintSummray.Month) +
				                                	" " + _toPrintSummray.Year), PrintAlign.Center);
				_printParms.UseNormalFont();
				_printParms.YPos += 2;
				PosPrinterHelpers.DrawLine(ref _printParms);
				PosBasics.PrintTaxes(ref _printParms, _toPrintSummray);
				_printParms.GoToNextLine();
				_printParms.YPos += 2;
				// These show the moment of printing, not the period being summarized.
				PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.PosInvoiceDate + DateTime.Now.ToShortDateString(),
				                                 PrintAlign.Left, false);
				PosPrinterHelpers.PrintTextAlign(ref _printParms, Localize.PosInvoiceTime + DateTime.Now.ToShortTimeString(),
				                                 PrintAlign.Right);
				_printParms.GoToNextLine();
				foreach(string s in printerSet.Footer.Lines)
					PosPrinterHelpers.PrintTextAlign(ref _printParms, s, (PrintAlign) printerSet.Footer.Alingment);
			} catch(Exception e) {
				Log.Error("Error Print - MonthTaxes ", e);
				throw;
			}
		}

		#endregion

		protected virtual void Dispose(bool disposing) {
			if(disposing) {
				if(_printParms != null) _printParms.Dispose();
			}
		}
	}
}
