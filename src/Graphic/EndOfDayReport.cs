/*
 * Prints a one-page end-of-day cash register report onto a Graphics surface supplied by the
 * caller. The sections come in a fixed order: the PosBasics header, staff and date lines, the cash
 * diary, totals by payment type, turnover by products and services, the invoice list with its
 * grand total, the tax summary and the configured footer lines. Print creates one PrintParams
 * holding the drawing cursor and the current font, and every section works on that same instance.
 * Each section therefore starts at the YPos where the previous one stopped. The diary and
 * payment-type sections are skipped when their data is null, while the turnover and invoice
 * sections use their data without a null check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using EldaRex.Graphic.helpers;
using PrinterDTO2;
using PrinterDTO2.Settings;

namespace EldaRex.Graphic {
	internal class EndOfDayReport : IPosPrint, IDisposable {
		private readonly BillDiary _byPaymentType;
		/// <summary>
		/// Maps an out-bill type number to its localized label; PrintBillDiary looks up every diary
		/// bill here, so a BillType missing from this map throws KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<int, string> _billTypeOut = new Dictionary<int, string> {
		                                                                                    	                                           	{(int) PosBills.EnumOut.CashFromInvoices, Localize.CashFromInvoicesEnum},
		                                                                                    	                                           	{(int) PosBills.EnumOut.CashDeposit, Localize.CashDepositEnum},
		                                                                                    	                                           	{(int) PosBills.EnumOut.CashWithdrawal, Localize.CashWithdrawalEnum},
		                                                                                    	                                           	{(int) PosBills.EnumOut.CashReturn, Localize.CashReturnEnum},
		                                                                                    	                                           	{(int) PosBills.EnumOut.PresonalWithdrawal, Localize.PresonalWithdrawalEnum},
		                                                                                    	                                           	{(int) PosBills.EnumOut.InvoiceReversal, Localize.InvoiceReversalEnum}
		                                                                                    };

		private readonly BillDiary _diary;
		private readonly List<PosInvSummary> _inv;
		private readonly string _staffName;
		private readonly TaxSummary _taxes;
		private readonly TurnOverForDay _turnOver;
		/// <summary>
		/// Replaced on each Print call and released by Dispose.
		/// </summary>
		private PrintParams _pParams;

		/// <summary>
		/// Only stores the references; nothing is measured or drawn until Print.
		/// </summary>
		internal EndOfDayReport(BillDiary diary, TurnOverForDay turnOver, BillDiary byPaymentType, List<PosInvSummary> inv,
		                        TaxSummary taxes, string staffName) {
			_diary = diary;
			_turnOver = turnOver;
			_byPaymentType = byPaymentType;
			_inv = inv;
			_taxes = taxes;
			_staffName = staffName;
		}

		#region IDisposable Members

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region IPosPrint Members

		public void Print(Graphics g, PosPrinterSettings printerSet) {
			// The cursor starts 5 units down at x 0, and the width comes from the printer
			// settings.
			_pParams = new PrintParams(g, 0f, 5f, printerSet.PrintWidth, printerSet.SlovenianCharSupport);
			// Passed by ref so that PrintHeader works on the _pParams field itself.
			PosBasics.PrintHeader(printerSet, ref _pParams, true);

			_pParams.GoToNextLine();
			PrintReportHeader(_pParams);

			//dnevno poročilo
			PrintBillDiary(_pParams);

			//povzetek po plačilnih sredstvih
			_pParams.GoToNextLine();
			PrintSummeryByPaymentTypes(_pParams);


			//promet dneva
			PrintTrunOver(_pParams);

			//računi
			PrintInvoices(_pParams);

			//davki
			PrintTaxSummary(_pParams);

			//noga
			foreach(string s in printerSet.Footer.Lines)
				PosPrinterHelpers.PrintTextAlign(ref _pParams, s, (PrintAlign) printerSet.Footer.Alingment);
		}

		#endregion

		private void PrintTaxSummary(PrintParams pParams) {
			PosBasics.PrintTaxes(ref pParams, _taxes);
		}

		/// <summary>
		/// Prints the staff line and the report title, each followed by a 3-unit gap, then the
		/// label left-aligned with the turnover date right-aligned after it in the current
		/// culture's short date pattern ("d").
		/// </summary>
		private void PrintReportHeader(PrintParams pParams) {
			PosPrinterHelpers.PrintTextAlign(ref pParams, Localize.DoneBy + _staffName);
			pParams.YPos += 3f;

			PosPrinterHelpers.PrintTextAlign(ref pParams, Localize.DayReport);
			pParams.YPos += 3f;
			pParams.UseInvoiceNumFont();

			PosPrinterHelpers.PrintTextAlign(ref pParams, Localize.ForDayReport, PrintAlign.Left, false);
			PosPrinterHelpers.PrintTextAlign(ref pParams, _turnOver.Date.ToString("d"), PrintAlign.Right);

			// The normal font is restored before the line advance so that later sections start in
			// it.
			pParams.UseNormalFont();
			pParams.GoToNextLine();
		}

		/// <summary>
		/// Leaves a 16-unit gap, then prints a centered title between two rules with one line per
		/// InvoicedSummary; for example, a service entry with quantity 4 shows the services label
		/// followed by "(4)" and its Sum in N2 form.
		/// </summary>
		private void PrintTrunOver(PrintParams pParams) {
			pParams.YPos += 16f;
			pParams.UseInvoiceNumFont();
			PosPrinterHelpers.PrintTextAlign(ref pParams, Localize.ByTurnoverType, PrintAlign.Center);

			pParams.YPos += 2;
			PosPrinterHelpers.DrawLine(ref pParams);
			pParams.YPos += 4;
			pParams.UseNormalFont();
			foreach (InvoicedSummary d in _turnOver.Turnover) {
				string w = d.IsService ? Localize.Services: Localize.Products;
				w += "(" + d.Quantity + ")";
				PosPrinterHelpers.PrintTextAlign(ref pParams, w, PrintAlign.Left, false);
				PosPrinterHelpers.PrintTextAlign(ref pParams, d.Sum.ToString("N2"), PrintAlign.Right);
			}
			pParams.YPos += 4;
			PosPrinterHelpers.DrawLine(ref pParams);
			pParams.YPos += 2;
		}

		/// <summary>
		/// Each bill prints its name and quantity, truncated to (int)Width - 30, and its Total in
		/// Localize.MoneyFormat right-aligned; for example, a width of 180.6 truncates names to
		/// 150.
		/// </summary>
		private void PrintSummeryByPaymentTypes(PrintParams pParams) {
			if(_byPaymentType == null) return;

			pParams.UseInvoiceNumFont();
			PosPrinterHelpers.PrintTextAlign(ref pParams, Localize.ByPaymentType, PrintAlign.Center);
			pParams.UseNormalFont();
			pParams.YPos += 2;
			PosPrinterHelpers.DrawLine(ref pParams);
			pParams.YPos += 2;

			foreach(BillsSummary t in _byPaymentType.Bills) {
				string w = TextTruncator.TruncateText(t.Name + " (" + t.Quantity + ")", (int) pParams.Width - 30, pParams);
				PosPrinterHelpers.PrintTextLine(ref pParams, w);
				w = string.Format(Localize.MoneyFormat, t.Total);
				PosPrinterHelpers.PrintTextAlign(ref pParams, w, PrintAlign.Right);
			}
			pParams.YPos += 2;
			PosPrinterHelpers.DrawLine(ref pParams);

			pParams.YPos += 5;

			pParams.UseInvoiceNumFont();
			PosPrinterHelpers.PrintTextLine(ref pParams, Localize.Sum);

			// The grand total is the sum of every bill's Total; with no bills only the sum label
			// is printed, with no amount and no extra line advance.
			if(_byPaymentType.Bills.Any()) {
				string w = string.Format(Localize.MoneyFormat, _byPaymentType.Bills.Sum(x => x.Total));
				PosPrinterHelpers.PrintTextAlign(ref pParams, w, PrintAlign.Right, false);
				pParams.GoToNextLine();
			}
		}

		/// <summary>
		/// Prints the register amount at start, one line per out-bill type with its count and
		/// total, and then the register amount at end in the larger invoice-number font.
		/// </summary>
		private void PrintBillDiary(PrintParams pParams) {
			if(_diary == null) return;

			pParams.UseInvoiceNumFont();
			PosPrinterHelpers.PrintTextAlign(ref pParams, Localize.CashReport, PrintAlign.Center);
			pParams.UseNormalFont();
			pParams.YPos += 2;
			PosPrinterHelpers.DrawLine(ref pParams);
			pParams.YPos += 2;
			string cashStart = TextTruncator.TruncateText(Localize.CashAtStart, (int) pParams.Width - 30, pParams);
			PosPrinterHelpers.PrintTextLine(ref pParams, cashStart);
			cashStart = string.Format(Localize.MoneyFormat, _diary.RegisterAtStart);
			PosPrinterHelpers.PrintTextAlign(ref pParams, cashStart, PrintAlign.Right);
			foreach(BillsSummary t in _diary.Bills) {
				string w = TextTruncator.TruncateText(_billTypeOut[t.BillType] + " (" + t.Quantity + ")", (int) pParams.Width - 30,
				                                      pParams);
				PosPrinterHelpers.PrintTextLine(ref pParams, w);
				// A negative total is printed as its absolute value with a trailing minus, so
				// -12.5 becomes the MoneyFormat text for 12.5 followed by "-".
				w = string.Format(Localize.MoneyFormat, Math.Abs(t.Total)) + (t.Total < 0 ? "-" : "");
				PosPrinterHelpers.PrintTextAlign(ref pParams, w, PrintAlign.Right);
			}
			pParams.YPos += 2;
			PosPrinterHelpers.DrawLine(ref pParams);

			pParams.YPos += 5;
			pParams.UseInvoiceNumFont();
			PosPrinterHelpers.PrintTextLine(ref pParams, Localize.CashAtEnd);
			string cashEnd = string.Format(Localize.MoneyFormat, _diary.RegisterAtEnd);

			PosPrinterHelpers.PrintTextAlign(ref pParams, cashEnd, PrintAlign.Right, false);
			pParams.GoToNextLine();
		}

		/// <summary>
		/// Prints the invoice number range, a three-column heading, one row per invoice and a grand
		/// total in the total font.
		/// </summary>
		private void PrintInvoices(PrintParams pParams) {
			pParams.GoToNextLine();
			pParams.UseInvoiceNumFont();
			// The IDs are cast to int? so that Min and Max return null on an empty list, which
			// then becomes 0; IDs 7 and 123 print as "0007" and "0123".
			string tekstVmes = Localize.InvoicesIncuded + (_inv.Min(x => (int?) x.ClientInvoiceID) ?? 0).ToString("0000") + Localize.To +
			                   (_inv.Max(x => (int?) x.ClientInvoiceID) ?? 0).ToString("0000");
			PosPrinterHelpers.PrintTextAlign(ref pParams, tekstVmes, PrintAlign.Center);
			pParams.YPos += 3;
			PosPrinterHelpers.PrintTextLine(ref pParams, Localize.InvoiceNum);
			// The discount column is placed at two thirds of the width and the total column at the
			// full width, then XPos is reset to 0 for the next line.
			pParams.XPos = (pParams.Width/3)*2;
			PosPrinterHelpers.PrintTextLineRightToLeft(ref pParams, Localize.Discount);
			pParams.XPos = (pParams.Width/3)*3;
			PosPrinterHelpers.PrintTextLineRightToLeft(ref pParams, Localize.Total);
			pParams.XPos = 0;
			pParams.GoToNextLine();
			pParams.YPos += 2;
			PosPrinterHelpers.DrawLine(ref pParams);
			pParams.YPos += 2;
			pParams.UseNormalFont();
			// Accumulates the same Total values printed in the rows, so the grand total matches
			// the listed invoices.
			decimal suma = 0;
			foreach(PosInvSummary t in _inv) {
				PosPrinterHelpers.PrintTextLine(ref pParams, t.ClientInvoiceID.ToString("0000"));
				pParams.XPos = (pParams.Width/3)*2;
				PosPrinterHelpers.PrintTextLineRightToLeft(ref pParams, t.Discount.ToString("N2"));
				pParams.XPos = (pParams.Width/3)*3;
				PosPrinterHelpers.PrintTextLineRightToLeft(ref pParams, t.Total);
				pParams.XPos = 0;
				pParams.GoToNextLine();
				suma += t.Total;
			}
			PosPrinterHelpers.DrawLine(ref pParams);
			pParams.UseTotalFont();
			PosPrinterHelpers.PrintTextAlign(ref pParams, Localize.Total, PrintAlign.Left, false);
			string tekst = string.Format(Localize.MoneyFormat, suma);
			PosPrinterHelpers.PrintTextAlign(ref pParams, tekst, PrintAlign.Right, false);
			pParams.GoToNextLine();
			pParams.YPos += 3;
			pParams.UseNormalFont();
		}

		/// <summary>
		/// Releases only the PrintParams from the latest Print; if Print never ran, nothing is
		/// released.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if(disposing) {
				if(_pParams != null) _pParams.Dispose();
			}
		}
	}
}
