/*
 * Applies a style's corner mode and corner amount to graphics that have corners, and reports
 * whether a selection holds any such graphic. Both values are read and written through the base
 * part's GetValue and SetValue under the keys CornerStyle and CornerAmount.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Collections;

namespace MineTro.Data.Styles
{
	public class CornerStylePart : StylePart
	{
		internal CornerStylePart(Style data)
			: base(data)
		{
		}

		public override string ClassIdentifier
		{
			get
			{
				return "cornerStyle";
			}
		}

		public Data.CornerStyle CornerStyle
		{
			get
			{
				return GetValue<Data.CornerStyle>("CornerStyle");
			}
			set
			{
				SetValue<Data.CornerStyle>("CornerStyle", value);
			}
		}

		#region StylePart Members

		public override void Apply(IEnumerable objects, StylePart matchingStyle)
		{
			foreach (object item in objects)
			{
                if (item is NMGraphic)
				{
                    NMGraphic g = item as NMGraphic;
					// Graphics without a corner are skipped, so a mixed selection changes only the
					// ones that can show one.
					if (g.CanHaveCorner)
					{
						g.CornerMode = CornerStyle;
						g.CornerAmount = CornerAmount;
					}
				}
			}
		}

		public override bool CanApply(IEnumerable objects)
		{
			foreach (object item in objects)
			{
                // Returns true at the first graphic with a corner; an empty collection, or one
                // with no such graphic, gives false.
                if (item is NMGraphic
					&& (item as NMGraphic).CanHaveCorner)
					return true;
			}
			return false;
		}

		#endregion

		public float CornerAmount
		{
			get
			{
				return GetValue<float>("CornerAmount");
			}
			set
			{
				SetValue<float>("CornerAmount", value);
			}
		}
	}

}
