/*
 * A style part that keeps fill, stroke, corner, shadow and font settings as keyed values and
 * copies them onto graphics. Apply visits each NMGraphic among the given objects, and a settings
 * group is copied only when its Apply flag is set. When a matching GraphicStylePart is passed, a
 * group changes only graphics whose current values equal that part's values. Font colour and face
 * go to the graphic's own text area or its branch's enclosed text. Font name, size, bold and
 * italic all read one stored font, which CreateFont rebuilds on each change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PowerGui;
using PowerGui.Text;

using MineTro.Data.Utils;
using MineTro.Data.Graphics;
using MineTro.Utils.Security.Cryptography;
using MineTro.Utils;

namespace MineTro.Data.Styles
{
  public class GraphicStylePart : StylePart
  {

    #region StylePart

    internal GraphicStylePart(Style provider)
      : base(provider)
    {
    }

    /// <summary>
    /// Returns the first GraphicStylePart among the style's parts, or null for a null style or when
    /// there is none.
    /// </summary>
    public static GraphicStylePart GetPart(Style style)
    {
      if (style == null)
        return null;

      foreach (StylePart part in style.StyleParts)
        if (part is GraphicStylePart)
          return (GraphicStylePart)part;
      return null;
    }

    /// <summary>
    /// Objects that are not graphics are skipped. When matchingStyle is null or not a
    /// GraphicStylePart, gsp is null and every enabled group is applied without comparing.
    /// </summary>
    public override void Apply(System.Collections.IEnumerable objects, StylePart matchingStyle)
    {
      foreach (object o in objects)
        if (CanApply(o))
        {
          GraphicStylePart gsp = matchingStyle as GraphicStylePart;
          NMGraphic g = (NMGraphic)o;
          if (ApplyFill)
          {
            bool apply = gsp == null || gsp.MatchesFillSettings(g);
            if (apply)
            {
              g.FillColor = FillColor;
              g.InheritsFill = InheritsFill;
              // Fill is switched on only where the graphic supports it; NMLine and NMTextArea
              // report that they cannot fill, so they stay unfilled.
              g.DrawsFill = g.CanDrawFill() && DrawsFill;
              g.TextureImage = GetTextureImage();
              g.OverlayTpe = OverlayType;
            }
          }
          if (ApplyStroke)
          {
            bool apply = gsp == null || gsp.MatchesStrokeSettings(g);
            if (apply)
            {
              g.StrokeColor = StrokeColor;
              g.InheritsStroke = InheritsStroke;
              g.DrawsStroke = g.CanDrawStroke() && DrawsStroke;
              g.StrokeStyle = StrokeStyle;
              g.StrokeWidth = StrokeWidth;
            }
          }
          if (ApplyCornerMode)
          {
            bool apply = gsp == null || gsp.MatchesCornerMode(g);
            if (apply)
            {
              g.CornerMode = CornerMode;
              g.CornerAmount = CornerAmount;
            }
          }
          NMTextArea textArea = GetTextArea(g);
          // With no matching part, and outside a theme style, the whole text takes the new colour.
          if (ApplyFontColor && textArea != null)
          {
            if (gsp == null && !IsThemeStyle)
              textArea.Text.TextColor = FontColor;
            else
            {
              // Otherwise only runs whose colour equals the old colour are recoloured. The old
              // colour is black for a theme style with no matching part, else the matching part's
              // font colour. Runs without a colour attribute count as black. For example, with old
              // colour red, red runs become FontColor and blue runs stay blue.
              int colorValue;
              if (IsThemeStyle && gsp == null)
                colorValue = Color.Black.ToArgb();
              else
                colorValue = gsp.FontColor.ToArgb();

              for (int i = 0; i < textArea.Text.Text.TextStyle.Count; i++)
              {
                AttributedRange.AttributedItem item = textArea.Text.Text.TextStyle[i];
                Color col;
                if (item.Attributes.Contains(StyleFlag.TextColor))
                  col = (Color)item.Attributes[StyleFlag.TextColor];
                else
                  col = Color.Black;
                if (colorValue == col.ToArgb())
                  textArea.Text.Text.SetTextStyle(item.Location, item.Length, StyleFlag.TextColor, FontColor);
              }
            }

          }
          // With no matching part, the font face is set on the whole text. With one, each
          // attribute changes only on runs that hold the old part's value.
          if (ApplyFontFace && textArea != null)
          {
            if (gsp == null)
            {
              textArea.Text.FontFamily = FontName;
              textArea.Text.FontSize = FontSize;
              textArea.Text.Italic = FontItalic;
              textArea.Text.Bold = FontBold;
            }
            else
            {
              SetMatchingTextStyles(textArea.Text.Text, StyleFlag.FontFamily, gsp.FontName, FontName);
              SetMatchingTextStyles(textArea.Text.Text, StyleFlag.FontSize, gsp.FontSize, FontSize);
              SetMatchingTextStyles(textArea.Text.Text, StyleFlag.Bold, gsp.FontBold, FontBold);
              SetMatchingTextStyles(textArea.Text.Text, StyleFlag.Italic, gsp.FontItalic, FontItalic);
            }
          }
          // Every graphic that was visited is tagged with this style's id, even when no group was
          // enabled or matched.
          g.StyleId = StyleID.ToString();
        }
    }

    /// <summary>
    /// Sets key to value on each run whose current value equals match. A run without the key
    /// compares as default(T), e.g. false for Bold. A null match rewrites every run.
    /// </summary>
    private static void SetMatchingTextStyles<T>(PowerGui.Text.Document doc, object key, T match, T value)
    {
      for (int i = 0; i < doc.TextStyle.Count; i++)
      {
        AttributedRange.AttributedItem item = doc.TextStyle[i];
        T val;
        if (item.Attributes.Contains(key))
          val = (T)item.Attributes[key];
        else
          val = default(T);
        if (match == null || object.Equals(val, match))
          doc.SetTextStyle(item.Location, item.Length, key, value);
      }
    }

    /// <summary>
    /// A text area is styled itself. A branch's main graphic yields its branch's enclosed text
    /// area. Any other graphic yields null, so font settings are skipped.
    /// </summary>
    private static NMTextArea GetTextArea(NMGraphic graphic)
    {
      NMTextArea textArea = null;
      if (graphic is NMTextArea)
        textArea = graphic as NMTextArea;
      else if (graphic.IsBranchMainGraphic)
        textArea = graphic.Branch.EnclosedTextArea;
      return textArea;
    }

    /// <summary>
    /// Colours are compared by ARGB value, so a named colour matches an unnamed one with the same
    /// components.
    /// </summary>
    private bool MatchesFillSettings(NMGraphic graphic)
    {
      bool match =
        graphic.FillColor.ToArgb() == FillColor.ToArgb() &&
        graphic.InheritsFill == InheritsFill &&
        graphic.DrawsFill == DrawsFill &&
        this.MatchesTextureImage(graphic) &&
        this.MatchesOverlayType(graphic);

      return match;
    }
    private bool MatchesStrokeSettings(NMGraphic graphic)
    {
      bool match =
        graphic.StrokeColor.ToArgb() == this.StrokeColor.ToArgb() &&
        graphic.InheritsStroke == InheritsStroke &&
        graphic.DrawsStroke == DrawsStroke &&
        graphic.StrokeStyle == StrokeStyle &&
        graphic.StrokeWidth == StrokeWidth;

      return match;
    }
    private bool MatchesCornerMode(NMGraphic graphic)
    {
      bool match =
        graphic.CornerAmount == CornerAmount &&
        graphic.CornerMode == CornerMode;
      return match;
    }
    private bool MatchesOverlayType(NMGraphic graphic)
    {
      return graphic.OverlayTpe == OverlayType;
    }
    /// <summary>
    /// Textures are compared by the MD5 hash of this part's stored image bytes against the
    /// graphic's texture bytes.
    /// </summary>
    private bool MatchesTextureImage(NMGraphic graphic)
    {
      return Md5.CreateHash(TextureImageData) == Md5.CreateHash(graphic.GetTextureImageData());
    }

    public override string ClassIdentifier
    {
      get { return "graphic"; }
    }

    #endregion

    #region Appearance

    #region Fill

    /// <summary>
    /// Each setting is a keyed value held through GetValue and SetValue; where a second argument is
    /// passed it is the getter's fallback, e.g. drawing fill defaults to true.
    /// </summary>
    public bool ApplyFill
    {
      get { return GetValue<bool>("applyFill"); }
      set { SetValue("applyFill", value); }
    }

    public bool InheritsFill
    {
      get { return GetValue<bool>("inheritsFill"); }
      set { SetValue("inheritsFill", value); }
    }

    public bool DrawsFill
    {
      get { return GetValue<bool>("drawsFill", true); }
      set { SetValue("drawsFill", value); }
    }

    public Color FillColor
    {
      get { return GetValue<Color>("fillColor"); }
      set { SetValue("fillColor", value); }
    }

    public byte[] TextureImageData
    {
      get { return GetValue<byte[]>("textureImage"); }
      set { SetValue("textureImage", value); }
    }

    /// <summary>
    /// Decodes the stored bytes on each call. SetTextureImage stores the encoded bytes, which
    /// MatchesTextureImage then hashes.
    /// </summary>
    public Image GetTextureImage()
    {
      return ImageUtil.GetImage(TextureImageData);
    }

    public void SetTextureImage(Image img)
    {
      TextureImageData = ImageUtil.GetData(img);
    }

    public GraphicOverlayType OverlayType
    {
      get { return GetValue<GraphicOverlayType>("overlayType", GraphicOverlayType.NoOverlay); }
      set { SetValue("overlayType", value); }
    }

    #endregion

    #region Stroke

    public bool ApplyStroke
    {
      get { return GetValue<bool>("applyStroke"); }
      set { SetValue("applyStroke", value); }
    }

    public bool InheritsStroke
    {
      get { return GetValue<bool>("inheritsStroke"); }
      set { SetValue("inheritsStroke", value); }
    }

    public bool DrawsStroke
    {
      get { return GetValue<bool>("drawsStroke", true); }
      set { SetValue("drawsStroke", value); }
    }

    public Color StrokeColor
    {
      get { return GetValue<Color>("strokeColor"); }
      set { SetValue("strokeColor", value); }
    }

    public Graphics.LineStyle StrokeStyle
    {
      get { return GetValue<Graphics.LineStyle>("strokeStyle", Graphics.LineStyle.Solid); }
      set { SetValue("strokeStyle", value); }
    }

    public float StrokeWidth
    {
      get { return GetValue<float>("strokeWidth"); }
      set { SetValue("strokeWidth", value); }
    }

    #endregion

    #region Corners

    public bool ApplyCornerMode
    {
      get { return GetValue<bool>("applyCorner"); }
      set { SetValue("applyCorner", value); }
    }

    public Data.CornerStyle CornerMode
    {
      get { return GetValue<Data.CornerStyle>("cornerMode", Data.CornerStyle.Square); }
      set { SetValue("cornerMode", value); }
    }

    public float CornerAmount
    {
      get { return GetValue<float>("cornerAmount"); }
      set { SetValue("cornerAmount", value); }
    }

    #endregion

    #region Shadow

    public bool ApplyShadow
    {
      get { return GetValue<bool>("applyShadow"); }
      set { SetValue("applyShadow", value); }
    }

    #endregion

    #region Fonts

    public bool ApplyFontFace
    {
      get 
      {
        // When "applyFontFace" is unset, the shared "applyFont" value serves as the fallback;
        // ApplyFontColor does the same.
        return GetValue<bool>("applyFontFace", GetValue<bool>("applyFont")); 
      }
      set
      {
        SetValue("applyFontFace", value);
      }
    }

    /// <summary>
    /// Fallback font used when no font is stored under the key.
    /// </summary>
    private static readonly Font DefaultWinFont = new Font("Tahoma", 12);

    public Font WinFont
    {
      get { return GetValue<Font>("stringAttributes.NMWinFont", DefaultWinFont); }
      set { SetValue("stringAttributes.NMWinFont", value); }
    }

    /// <summary>
    /// Name, size, bold and italic all come from WinFont. Each setter rebuilds the font from the
    /// other three current values plus the new one, so setting one keeps the rest. With no font,
    /// the getters give a null name, size 12 and false for bold and italic.
    /// </summary>
    public string FontName
    {
      get 
      {
        if (WinFont == null)
          return null; 

        return WinFont.FontFamily.Name;
      }
      set 
      {
        WinFont = CreateFont(value, FontSize, FontBold, FontItalic);
      }
    }

    public float FontSize
    {
      get
      {
        if (WinFont == null)
          return 12f;
        return WinFont.Size;
      }
      set
      {
        WinFont = CreateFont(FontName, value, FontBold, FontItalic);
      }
    }

    public bool FontBold
    {
      get
      {
        if (WinFont == null)
          return false; 
        return WinFont.Bold; 
      }
      set
      {
        WinFont = CreateFont(FontName, FontSize, value, FontItalic); 
      }
    }

    /// <summary>
    /// Starts from Regular. If the family lacks Regular, it steps through the FontStyle values
    /// until it finds one the family supports other than Regular. Bold and italic are applied only
    /// if the family has them. For example, bold plus italic on a family with Bold but no Italic
    /// gives plain Bold, which replaces any fallback style.
    /// </summary>
    private Font CreateFont(string fontFamily, float size, bool bold, bool italic)
    {
      FontFamily ff = new FontFamily(fontFamily);
      FontStyle style = FontStyle.Regular;
      if (!ff.IsStyleAvailable(style))
        do
        {
          style = EnumHelper<FontStyle>.NextValue(style);
        } while (!ff.IsStyleAvailable(style) || style == FontStyle.Regular);
      if (bold && ff.IsStyleAvailable(FontStyle.Bold))
        style = italic && ff.IsStyleAvailable(FontStyle.Italic) ? FontStyle.Bold | FontStyle.Italic : FontStyle.Bold;
      else if (italic && ff.IsStyleAvailable(FontStyle.Italic))
        style = bold && ff.IsStyleAvailable(FontStyle.Bold) ? FontStyle.Bold | FontStyle.Italic : FontStyle.Italic;

      return new Font(ff, size, style);
    }

    public bool FontItalic
    {
      get
      {
        if (WinFont == null)
          return false;
        return WinFont.Italic; 
      }
      set
      {
        WinFont = CreateFont(FontName, FontSize, FontBold, value);
      }
    }

    public bool ApplyFontColor
    {
      get 
      { 
        return GetValue<bool>("applyFontColor", GetValue<bool>("applyFont")); 
      }
      set
      {
        SetValue("applyFontColor", value);
      }
    }

    public Color FontColor
    {
      get { return GetValue<Color>("stringAttributes.NSColor", Color.Black); }
      set { SetValue("stringAttributes.NSColor", value); }
    }

    #endregion

    #endregion

    /// <summary>
    /// True as soon as one object is a graphic; empty input, or input with no graphics, gives
    /// false.
    /// </summary>
    public override bool CanApply(System.Collections.IEnumerable objects)
    {
      foreach (object o in objects)
        if (CanApply(o))
          return true;
      return false;
    }

    private bool CanApply(object o)
    {
      return o != null && o is NMGraphic;
    }

  }
}
