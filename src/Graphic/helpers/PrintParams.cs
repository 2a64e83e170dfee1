/*
 * Holds the drawing state that the print routines pass between them: the target Graphics, a
 * movable XPos/YPos cursor, a fixed page width and four Arial fonts (8 normal, 6 small, 10 bold
 * total, 9 bold invoice number). The Use…Font methods choose which font PrintFont returns. The
 * fonts are owned by the instance and released on Dispose, while the Graphics is not disposed
 * here.
 */
using System;
using System.Drawing;

namespace EldaRex.Graphic.helpers {
	internal class PrintParams : IDisposable {
		#region SelectedFont enum

		private enum SelectedFont {
			Normal,
			Total,
			InvoiceNum,
			Small
		}

		#endregion

		private readonly Graphics _graphics;
		private readonly Font _printFont;
		private readonly float _width;
		private SelectedFont _selectedFont = SelectedFont.Normal;

		/// <summary>
		/// Creates all four fonts immediately, so every instance must be disposed.
		/// </summary>
		internal PrintParams(Graphics graphics, float xPos, float yPos, float width, bool slovenianCharSupport = true) {
			_graphics = graphics;
			XPos = xPos;
			YPos = yPos;
			_width = width;
			SlovenianCharSupport = slovenianCharSupport;

			_printFont = new Font("Arial", 8);
			SmallFont = new Font("Arial", 6);
			TotalFont = new Font("Arial", 10, FontStyle.Bold);
			InvoiceNumberFont = new Font("Arial", 9, FontStyle.Bold);
		}

		internal bool SlovenianCharSupport { get; private set; }
		internal Graphics Graphics { get { return _graphics; } }

		/// <summary>
		/// Returns the font last chosen by a Use…Font call, which is the 8-point normal font until
		/// one is called.
		/// </summary>
		internal Font PrintFont {
			get {
				switch (_selectedFont) {
					case SelectedFont.Normal:
						return _printFont;
					case SelectedFont.Total:
						return TotalFont;
					case SelectedFont.InvoiceNum:
						return InvoiceNumberFont;
					case SelectedFont.Small:
						return SmallFont;
					default:
						return _printFont;
				}
			}
		}

		internal Font SmallFont { get; set; }
		internal Font TotalFont { get; set; }
		internal Font InvoiceNumberFont { get; set; }

		internal float XPos { get; set; }
		internal float YPos { get; set; }

		internal float Width { get { return _width; } }

		#region IDisposable Members

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// Advances by the height of the 8-point normal font on this Graphics, whatever font is
		/// currently selected.
		/// </summary>
		internal void GoToNextLine() {
			YPos += _printFont.GetHeight(Graphics);
		}

		internal void UseNormalFont() {
			_selectedFont = SelectedFont.Normal;
		}

		internal void UseSmallFont() {
			_selectedFont = SelectedFont.Small;
		}

		internal void UseTotalFont() {
			_selectedFont = SelectedFont.Total;
		}

		internal void UseInvoiceNumFont() {
			_selectedFont = SelectedFont.InvoiceNum;
		}

		/// <summary>
		/// Releases all four fonts.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if(disposing) {
				if(_printFont != null) _printFont.Dispose();
				if(SmallFont != null) SmallFont.Dispose();
				if(TotalFont != null) TotalFont.Dispose();
				if(InvoiceNumberFont != null) InvoiceNumberFont.Dispose();
			}
		}
	}
}
