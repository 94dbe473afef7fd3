/*
 * Carries the drawing options for one graphic: whether it is selected, which shadow to use,
 * whether to draw a selection shadow and a settable outline-only flag. Only OnlyOutline can change
 * after construction.
 */
using System.Drawing.Drawing2D;

using MineTro.Utils;

using GNUstep.AppKit;
using GNUstep.Foundation;



namespace MineTro.GUI {
	public class DrawGraphicArg {
		public readonly bool IsSelected;
		public readonly NSShadow ChoosenShadow;

		public readonly bool DrawSelectionShadow;
		
		private bool _onlyOutline;

		public DrawGraphicArg(bool isSelected, bool drawSelectionShadow, NSShadow choosenShadow) {
			IsSelected = isSelected;
			ChoosenShadow = choosenShadow;
			DrawSelectionShadow = drawSelectionShadow;
		}

		/// <summary>
		/// Here DrawSelectionShadow simply follows isSelected instead of being passed separately.
		/// </summary>
		private DrawGraphicArg(bool isSelected, NSShadow choosenShadow) {
			IsSelected = isSelected;
			ChoosenShadow = choosenShadow;
			DrawSelectionShadow = isSelected;
		}

		public bool OnlyOutline {
			get { return _onlyOutline; }
			set { _onlyOutline = value; }
		}
	}

}
