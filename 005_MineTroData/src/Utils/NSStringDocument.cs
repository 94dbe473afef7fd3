using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using GNUstep.AppKit;
using GNUstep.Foundation;
using NScribe;
using PowerGui.Text;
using TextAlignment = NScribe.TextAlignment;

namespace MineTro.Data.Utils
{
	/// <summary>
	/// Converts between the attributed strings of the file format and the rich text documents
	/// that branches edit: character runs carry the font, underline, strikethrough, colors,
	/// kerning and baseline; line runs carry the paragraph style.
	/// </summary>
	public static class NSStringDocument
	{
		public const string NSFontAttributeName = "NSFontAttributeName";
		public const string NMWinFontAttributeName = "NMWinFontAttributeName";
		public const string NSUnderlineStyleAttributeName = "NSUnderlineStyleAttributeName";
		public const string NSUnderlineColorAttributeName = "NSUnderlineColorAttributeName";
		public const string NSStrikethroughStyleAttributeName = "NSStrikethroughStyleAttributeName";
		public const string NSStrikethroughColorAttributeName = "NSStrikethroughColorAttributeName";
		public const string NSForegroundColorAttributeName = "NSForegroundColorAttributeName";
		public const string NSKernAttributeName = "NSKernAttributeName";
		public const string NSBaselineOffsetAttributeName = "NSBaselineOffsetAttributeName";
		public const string NSParagraphStyleAttributeName = "NSParagraphStyleAttributeName";

		public static PowerGui.Text.Document GetDocument(NSAttributedString str)
		{
			if (str == null)
				return new PowerGui.Text.Document();
			PowerGui.Text.Document doc = new PowerGui.Text.Document(str.String);
			foreach (KeyValuePair<NSRange, Dictionary<string, object>> run in str.Attributes)
			{
				int location = (int)System.Math.Min(run.Key.location, (uint)doc.Length);
				int length = (int)System.Math.Min(run.Key.length, (uint)(doc.Length - location));
				Dictionary<string, object> attributes = run.Value;

				Hashtable style = new Hashtable();
				Font font = FontManager.InferFont(attributes, FontFamily.GenericSansSerif);
				if (font != null)
				{
					style[StyleFlag.FontFamily] = font.FontFamily.Name;
					style[StyleFlag.EmSize] = font.SizeInPoints;
					style[StyleFlag.Bold] = font.Bold;
					style[StyleFlag.Italic] = font.Italic;
				}
				CopyValue<int, byte>(attributes, NSUnderlineStyleAttributeName, style, StyleFlag.Underline, v => (byte)v);
				CopyValue<int, byte>(attributes, NSStrikethroughStyleAttributeName, style, StyleFlag.Strikethrough, v => (byte)v);
				CopyValue<Color, Color>(attributes, NSUnderlineColorAttributeName, style, StyleFlag.UnderlineColor, v => v);
				CopyValue<Color, Color>(attributes, NSStrikethroughColorAttributeName, style, StyleFlag.StrikethroughColor, v => v);
				CopyValue<Color, Color>(attributes, NSForegroundColorAttributeName, style, StyleFlag.ForegroundColor, v => v);
				CopyValue<float, float>(attributes, NSKernAttributeName, style, StyleFlag.Kerning, v => v);
				CopyValue<float, float>(attributes, NSBaselineOffsetAttributeName, style, StyleFlag.Baseline, v => v);
				if (style.Count > 0 && length > 0)
					doc.ApplyTextStyles(location, length, style);

				object para;
				if (attributes.TryGetValue(NSParagraphStyleAttributeName, out para) && para is NSParagraphStyle)
					doc.ApplyLineStyles(location, length, GetLineStyle((NSParagraphStyle)para));
			}
			return doc;
		}

		public static NSAttributedString GetAttributedString(PowerGui.Text.Document doc)
		{
			if (doc == null)
				return null;
			NSMutableAttributedString attr = new NSMutableAttributedString();
			attr.String = doc.ToString();
			foreach (AttributedRange.AttributedItem item in doc.TextStyle)
			{
				var attributes = new Dictionary<string, object>();
				Font font = new PowerGui.Text.TextStyle(item.Attributes).GetFont();
				attributes[NSFontAttributeName] = font;
				attributes[NMWinFontAttributeName] = new NMWinFont(font);
				SetValue<byte>(item.Attributes, StyleFlag.Underline, attributes, NSUnderlineStyleAttributeName, v => v > 0 ? (object)(int)v : null);
				SetValue<byte>(item.Attributes, StyleFlag.Strikethrough, attributes, NSStrikethroughStyleAttributeName, v => v > 0 ? (object)(int)v : null);
				SetValue<Color>(item.Attributes, StyleFlag.UnderlineColor, attributes, NSUnderlineColorAttributeName, v => v.IsEmpty ? null : (object)v);
				SetValue<Color>(item.Attributes, StyleFlag.StrikethroughColor, attributes, NSStrikethroughColorAttributeName, v => v.IsEmpty ? null : (object)v);
				SetValue<Color>(item.Attributes, StyleFlag.ForegroundColor, attributes, NSForegroundColorAttributeName, v => v.IsEmpty ? null : (object)v);
				SetValue<float>(item.Attributes, StyleFlag.Kerning, attributes, NSKernAttributeName, v => v != 0 ? (object)v : null);
				SetValue<float>(item.Attributes, StyleFlag.Baseline, attributes, NSBaselineOffsetAttributeName, v => v != 0 ? (object)v : null);
				attr.SetAttributesRange(attributes, new NSRange((uint)item.Location, (uint)item.Length));
			}
			foreach (AttributedRange.AttributedItem item in doc.LineStyle)
			{
				NSParagraphStyle para = GetParagraphStyle(item.Attributes);
				if (para == null)
					continue;
				int start = doc.Text.GetLineOffset(item.Location);
				int end = item.NextLocation < doc.LineCount ? doc.Text.GetLineOffset(item.NextLocation) : doc.Length;
				attr.AddAttributeValueRange(NSParagraphStyleAttributeName, para, new NSRange((uint)start, (uint)(end - start)));
			}
			return attr;
		}

		static Hashtable GetLineStyle(NSParagraphStyle para)
		{
			Hashtable style = new Hashtable();
			switch (para.Alignment)
			{
				case NSTextAlignment.NSLeftTextAlignment: style[LineStyleFlag.Alignment] = TextAlignment.Near; break;
				case NSTextAlignment.NSCenterTextAlignment: style[LineStyleFlag.Alignment] = TextAlignment.Center; break;
				case NSTextAlignment.NSRightTextAlignment: style[LineStyleFlag.Alignment] = TextAlignment.Far; break;
			}
			switch (para.BaseWritingDirection)
			{
				case NSWritingDirection.NSWritingDirectionLeftToRight: style[LineStyleFlag.BidiLevel] = BidiLevel.LeftToRight; break;
				case NSWritingDirection.NSWritingDirectionRightToLeft: style[LineStyleFlag.BidiLevel] = BidiLevel.RightToLeft; break;
			}
			style[LineStyleFlag.FirstLineIndent] = (int)para.FirstLineHeadIndent;
			style[LineStyleFlag.LineIndent] = (int)para.HeadIndent;
			return style;
		}

		static NSParagraphStyle GetParagraphStyle(ReadonlyHashtable style)
		{
			if (style.Count == 0)
				return null;
			NSParagraphStyle para = new NSParagraphStyle();
			object value = style[LineStyleFlag.Alignment];
			para.Alignment = value is TextAlignment && (TextAlignment)value == TextAlignment.Center ? NSTextAlignment.NSCenterTextAlignment
				: value is TextAlignment && (TextAlignment)value == TextAlignment.Far ? NSTextAlignment.NSRightTextAlignment
				: value is TextAlignment ? NSTextAlignment.NSLeftTextAlignment : NSTextAlignment.NSNaturalTextAlignment;
			value = style[LineStyleFlag.BidiLevel];
			para.BaseWritingDirection = value is BidiLevel && (BidiLevel)value == BidiLevel.RightToLeft ? NSWritingDirection.NSWritingDirectionRightToLeft
				: value is BidiLevel ? NSWritingDirection.NSWritingDirectionLeftToRight : NSWritingDirection.NSWritingDirectionNatural;
			value = style[LineStyleFlag.FirstLineIndent];
			para.FirstLineHeadIndent = value is int ? (int)value : 0;
			value = style[LineStyleFlag.LineIndent];
			para.HeadIndent = value is int ? (int)value : 0;
			return para;
		}

		static void CopyValue<TIn, TOut>(Dictionary<string, object> attributes, string key, Hashtable style, StyleFlag flag, System.Func<TIn, TOut> convert)
		{
			object value;
			if (attributes.TryGetValue(key, out value) && value is TIn)
				style[flag] = convert((TIn)value);
		}

		static void SetValue<T>(ReadonlyHashtable style, StyleFlag flag, Dictionary<string, object> attributes, string key, System.Func<T, object> convert)
		{
			object value = style[flag];
			if (value is T && convert((T)value) != null)
				attributes[key] = convert((T)value);
		}
	}
}
