/*
 * Sends one IPosPrint document to the printer named in the settings through a PrintDocument. Print
 * returns true once printing finishes and false after logging any exception.
 */
using System;
using System.Drawing.Printing;
using NLog;
using PrinterDTO2.Settings;

namespace EldaRex.Graphic {
	internal class GraphicPrinter {
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();
		private readonly IPosPrint _toPrint;
		private readonly PosPrinterSettings _printerSet;

		internal GraphicPrinter(PosPrinterSettings printerSet, IPosPrint toPrint) {
			_printerSet = printerSet;
			_toPrint = toPrint;
		}

		internal bool Print() {
			try {
				var pd = new PrintDocument {
					                           	PrinterSettings = {
					                           	                  	PrinterName = _printerSet.PrinterName
					                           	                  }
				                           };

				using(pd) {
					// The handler is attached only for this single Print call and removed
					// afterwards.
					pd.PrintPage += pd_PrintPage;
					pd.Print();
					pd.PrintPage -= pd_PrintPage;
					return true;
				}
			} catch(Exception e) {
				Log.Error("Error Print - GraphicPrinter ", e);
				return false;
			}
		}

		/// <summary>
		/// Draws the whole document on the first page and sets HasMorePages to false, so the output
		/// is always a single page. Errors are logged and rethrown so they reach Print.
		/// </summary>
		private void pd_PrintPage(object sender, PrintPageEventArgs e) {
			try {
				_toPrint.Print(e.Graphics, _printerSet);
			} catch(Exception ex) {
				Log.Error("Error pd_PrintPage - GraphicPrinter ", ex);
				throw;
			}
			e.HasMorePages = false;
		}
	}
}
