/*
 * Groups a shadow and a reflection sub-style under one effect element, each registered as an
 * attached property and read through GetEnclosedStyle with true as the second argument.
 * EnclosedStyles exposes both parts to the base Style. CreateThemeStyle builds a theme copy part
 * by part, and MergeStyle pulls another effect's parts into this one's existing parts.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using MineTro.Search;
using MineTro.Extensibility;
using MineTro.Data.Styles;


namespace MineTro.Data
{
	public class EffectStyle : Style
	{
		internal EffectStyle()
			: this("effect")
		{ }

		internal EffectStyle(string elementName)
			: base(elementName)
		{

		}

		internal EffectStyle(XElement element)
			: base(element)
		{

		}

		#region Properties
		static AttachedProperty shadowVariationProperty = AttachedProperty.RegisterProperty("Shadow", "Shadow",typeof(ShadowStyle));
		public ShadowStyle Shadow
		{
			get { return GetEnclosedStyle<ShadowStyle>(shadowVariationProperty, true); }
			set { SetEnclosedStyle(shadowVariationProperty, value);}
		}

		static AttachedProperty reflectionVariationProperty = AttachedProperty.RegisterProperty("Reflection", "Reflection", typeof(ReflectionStyle));
		public ReflectionStyle Reflection
		{
			get { return GetEnclosedStyle<ReflectionStyle>(reflectionVariationProperty, true); }
			set { SetEnclosedStyle(reflectionVariationProperty, value);}
		}

		#endregion

		#region Overrides of Style
		public override IEnumerable<Style> EnclosedStyles
		{
			// A new array is built on each read, Reflection before Shadow, from the current
			// property values.
			get { return new Style[] { Reflection, Shadow }; }
		}
		#endregion

		#region Implementation of IThemable

		public override Style CreateThemeStyle()
		{
			// Clone is taken first and its two parts are then replaced, so the copy holds theme
			// versions of the sub-styles rather than the ones the clone came with.
			EffectStyle newStyle = Clone() as EffectStyle;
			newStyle.Shadow = Shadow.CreateThemeStyle() as ShadowStyle;
			newStyle.Reflection = Reflection.CreateThemeStyle() as ReflectionStyle;

			return newStyle;
		}

		#endregion

		#region Internal

		/// <summary>
		/// Copies into this effect's current Shadow and Reflection objects instead of replacing
		/// them; style must be non-null, since both of its parts are read.
		/// </summary>
		internal void MergeStyle(EffectStyle style)
		{
			Shadow.CopyFrom(style.Shadow);
			Reflection.CopyReflectionFrom(style.Reflection);
		}

		#endregion
	}
}
