/*
 * Copies a style's arrowhead settings onto connecting lines and reports whether a selection holds
 * any line. Each setting is read and written through the base part's GetValue and SetValue under a
 * key that matches the property name. The start and the end of a line each have their own arrow
 * style, length, width and fill values.
 */
using System.Collections.Generic;
using System.Collections;
using MineTro.Data.Graphics;

namespace MineTro.Data.Styles
{
	public class LinkLinesStylePart : StylePart
	{
		internal LinkLinesStylePart(Style provider)
			: base(provider)
		{ 

		}

		public override string ClassIdentifier
		{
			get
			{
				return "linkLines";
			}
		}

		#region StylePart Members

		public override void Apply(IEnumerable objects, StylePart matchingStyle)
		{
			// Items that are not link lines are skipped.
			foreach (object item in objects)
			{
                if (item is NMLinkLine)
				{
                    NMLinkLine line = item as NMLinkLine;
					// All eight arrow settings are overwritten together, replacing whatever the
					// line had before, and the line's StyleId receives this style's StyleID in
					// string form.
					line.StartArrowStyle = this.StartArrowStyle;
					line.StartArrowWidth = this.StartArrowWidth;
					line.StartArrowLength = this.StartArrowLength;
					line.StartFilled = this.StartFilled;
					line.EndArrowStyle = this.EndArrowStyle;
					line.EndArrowWidth = this.EndArrowWidth;
					line.EndArrowLength = this.EndArrowLength;
					line.EndFilled = this.EndFilled;
					line.StyleId = this.StyleID.ToString();
				}
			}
		}

		public override bool CanApply(IEnumerable objects)
		{
			// Returns true at the first link line found; an empty collection, or one with no
			// lines, gives false.
			foreach (object item in objects)
			{
                if (item is NMLinkLine)
					return true;
			}
			return false;
		}

		#endregion

		public LinkLineArrowStyle StartArrowStyle
		{
			get
			{
				return GetValue<LinkLineArrowStyle>("StartArrowStyle");
			}
			set
			{
				SetValue<LinkLineArrowStyle>("StartArrowStyle", value);
			}
		}

		public float StartArrowLength
		{
			get
			{
				return GetValue<float>("StartArrowLength");
			}
			set
			{
				SetValue<float>("StartArrowLength", value);
			}
		}

		public float StartArrowWidth
		{
			get
			{
				return GetValue<float>("StartArrowWidth");
			}
			set
			{
				SetValue<float>("StartArrowWidth", value);
			}
		}

		public bool StartFilled
		{
			get
			{
				return GetValue<bool>("StartFilled");
			}
			set
			{
				SetValue<bool>("StartFilled", value);
			}
		}

		public LinkLineArrowStyle EndArrowStyle
		{
			get
			{
				return GetValue<LinkLineArrowStyle>("EndArrowStyle");
			}
			set
			{
				SetValue<LinkLineArrowStyle>("EndArrowStyle", value);
			}
		}

		public bool EndFilled
		{
			get
			{
				return GetValue<bool>("EndFilled");
			}
			set
			{
				SetValue<bool>("EndFilled", value);
			}
		}

		public float EndArrowLength
		{
			get
			{
				return GetValue<float>("EndArrowLength");
			}
			set
			{
				SetValue<float>("EndArrowLength", value);
			}
		}

		public float EndArrowWidth
		{
			get
			{
				return GetValue<float>("EndArrowWidth");
			}
			set
			{
				SetValue<float>("EndArrowWidth", value);
			}
		}
	}
}
