/*
 * A text graphic that owns rich text, sizes itself to fit that text and takes part in search and
 * replace. The rich text is created lazily, and the change handler is moved each time the text
 * object is swapped. Both replacing the text object and editing inside it lead to OnTextChanged.
 * That method either lets the enclosing branch relayout or resizes this area itself, then raises
 * TextChanged and the filter notification. When the area is its branch's enclosed text, the
 * branch's main graphic decides selection, knobs and width. Over a flexi branch, the text is laid
 * out along that branch's path.
 */
using System;
using System.Collections.Generic;
using PowerGui;
using PowerGui.Text;
using System.IO;
using System.Drawing;
using System.Xml;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using GNUstep.AppKit;
using MineTro.Data.Utils;
using MineTro.Search;
using MineTro.Utils;

namespace MineTro.Data.Graphics
{
  [Serializable()]
  public class NMTextArea : NMGraphic, ISearchReplaceTarget, IFilter
  {
    private NMRichText _text;

    /// <summary>
    /// Turns stroke and fill off and sets the font from preferences. Reading Text here creates the
    /// rich text.
    /// </summary>
    public NMTextArea()
    {
      DrawsStroke = false;  
      DrawsFill = false;

      Text.SetFont(NMPreferences.Instance.AttachedGraphicFont);
    }
    public NMTextArea(RectangleF aBounds) : this()
    {
      Bounds = aBounds;
    }

    public override GRAPHIC_CLASS GraphicClass
    {
      get { return GRAPHIC_CLASS.TEXT; }
    }

    public override bool CanDrawFill()
    {
      return false;
    }

    public override bool DrawsFill
    {
      get { return false; }
      set {  }
    }

    public override bool CanDrawStroke()
    {
      return false;
    }

    public override bool DrawsStroke
    {
      get { return false; }
      set{  }
    }

    /// <summary>
    /// True only when this area is the enclosed text of a branch whose main graphic is an
    /// NMFlexiBranch; TextCell uses it to lay the text along the branch path.
    /// </summary>
    public bool ShouldDrawFlexiText
    {
      get
      {
        bool should = 
          Branch != null && Branch.MainGraphic != null &&
          Branch.MainGraphic is NMFlexiBranch &&
          Object.ReferenceEquals(this, Branch.EnclosedTextArea);
        return should; 
      }
    }

    /// <summary>
    /// An area tied to an enclosed graphic can never be selected. Standalone areas, and areas that
    /// are not the branch's enclosed text, can be. Otherwise the main graphic decides.
    /// </summary>
    public override bool CanBeSelected()
    {
      if (EnclosedGraphic != null)
        return false;

      return Branch == null || !Object.ReferenceEquals(Branch.EnclosedTextArea, this) ||
        Branch.MainGraphic.CanTextBeSelected();
    }

    public override NMKnobMasks KnobMask()
    {
      if (Branch != null && Object.ReferenceEquals(Branch.EnclosedTextArea, this))
        return Branch.MainGraphic.EnclosedTextKnobMask();
      else
        return base.KnobMask();
    }

    public SizeF MinSize
    {
      get { return new SizeF(10, 15); }
    }

    public SizeF MaxSize
    {
      get { return new SizeF(99999, 99999); }
    }

    public SizeF RequiredSize(float maxWidth)
    {
      
      return RequiredSize(maxWidth, MinSize, MaxSize);
    }
    public SizeF RequiredSize(float maxWidth, SizeF minSize, SizeF maxSize)
    {
      return TextCell.RequiredSizeForWidth(maxWidth, minSize, maxSize);
    }

    /// <summary>
    /// Each read sets up the cell taken from Text. Over a flexi branch it takes away from the line
    /// width the room for other enclosed graphics and for suffix images, and sets the curve offset
    /// to the first of these. For example, width 200 with 20 and 30 reserved becomes 150, with
    /// offset 20. Otherwise the flexi path is cleared.
    /// </summary>
    public TextDocumentCell TextCell
    {
      get
      {
        TextDocumentCell cell = Text.TextCell;
        cell.TextArea = this;
        if (ShouldDrawFlexiText)
        {
          float suffWidth = Branch.TotalWidthToAllowForOtherEnclosedGraphics();
          float suffImageWidth = Branch.TotalWidthForSuffixImages();
          cell.FlexiPath =((NMFlexiBranch)Branch.MainGraphic).GetCachedPath();
          cell.DocumentUI.LineWidth -= suffWidth + suffImageWidth;
          cell.DocumentUI.CurveOffset = suffWidth;
        }
        else
          cell.FlexiPath = null;
        return cell;
      }
    }

    /// <summary>
    /// True when the area already spans the main graphic's width minus the room kept for suffix
    /// images and other enclosed graphics. The 0.002 slack lets a width that is off only by
    /// rounding still count.
    /// </summary>
    public bool IsTextMaxWidthInMainGraphic()
    {
      if (Branch == null)
        return true;
      float suffImageWidth = Branch.TotalWidthForSuffixImages();
      float suffWidth = Branch.TotalWidthToAllowForOtherEnclosedGraphics();
      RectangleF frame = this.Bounds;
      return frame.Width >= Branch.MainGraphic.Bounds.Width - suffImageWidth - suffWidth - 0.002f;
    }
    /// <summary>
    /// An area within 1 of the minimum width is always resizable. Enclosed text is resizable only
    /// when the main graphic allows variable-size text and the area is already at full width. Other
    /// linked graphics are fixed.
    /// </summary>
    public bool IsHorizontallyResizable()
    {
      if (Branch == null)
        return true;
      bool isSelf = Branch != null && Object.ReferenceEquals(Branch.EnclosedTextArea, this);
      if (Bounds.Width <= MinSize.Width+1)
        return true;
      if (isSelf)
        return Branch.MainGraphic.IsTextVariableSize() && IsTextMaxWidthInMainGraphic();
      else if (IsLinkedGraphics)
        return false;
      return true;
    }

    public SizeF GetSizeForText()
    {
      bool fixedWidth = !IsHorizontallyResizable();
      return GetSizeForText(fixedWidth);
    }
    /// <summary>
    /// Chooses the layout width. Enclosed text uses the branch's maximum text width, or the main
    /// graphic's fixed width when fixed. Other areas use their current width when fixed, else the
    /// MaxSize width. A fixed width is kept exactly, whatever width the layout asks for.
    /// </summary>
    public SizeF GetSizeForText(bool fixedWidth)
    {
      bool isSelf = Branch != null && Object.ReferenceEquals(Branch.EnclosedTextArea, this);
      float tempWidth;
      if (isSelf)
      {
        tempWidth = Branch.TextMaxWidth;
        if (fixedWidth)
          tempWidth = Branch.MainGraphic.GetTextFixedWidth(this);
      }
      else
        tempWidth = fixedWidth ? Bounds.Width : MaxSize.Width;
      SizeF newSize = RequiredSize(tempWidth, MinSize, MaxSize);
      if (fixedWidth)
        newSize.Width = tempWidth;
      return newSize;
    }

    /// <summary>
    /// The setter ignores an equal value. Otherwise it records an undo action that restores the old
    /// object, all inside one undo group together with the change notification.
    /// </summary>
    public virtual NMRichText Text
    {
      get
      {
        if (_text == null)
          SetTextImpl(new NMRichText(this, new PowerGui.Text.Document()));
        return _text;
      }
      internal set
      {
        if (object.Equals(_text, value))
          return;
        using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "Text")))
        {
          IsDirty = true;
          NMRichText oldValue = _text;
          UndoManager.Add(this, new SimpleAction(() => { Text = oldValue; }));
          SetTextImpl(value);
          OnTextChanged(new GenericEventArgs<NMRichText>(value));
        }
      }
    }
    /// <summary>
    /// Moves the change handler from the old text to the new one, so only the current text reports
    /// edits here. ReadXml calls this directly, which loads text without marking the area dirty or
    /// adding undo.
    /// </summary>
    private void SetTextImpl(NMRichText value)
    {
      if (_text != null)
        _text.TextChanged -= _text_TextChanged;
      _text = value;
      if (_text != null)
        _text.TextChanged += _text_TextChanged;
    }
    void _text_TextChanged(object sender, GenericEventArgs<NMRichText> e)
    {
      using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "Text")))
      {
        OnTextChanged(e);
      }
    }
    /// <summary>
    /// Enclosed text hands layout to the branch. Otherwise the old drawing area is invalidated
    /// first, then the size is fitted to the text while the origin stays put.
    /// </summary>
    protected virtual void OnTextChanged(GenericEventArgs<NMRichText> e)
    {
      using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "Text")))
      {
        if (Branch != null && Object.ReferenceEquals(Branch.EnclosedTextArea, this))
          Branch.EnclosedText_Changed();
        else
        {
          OnInvalidateArea(DrawingBounds());
          RectangleF rect = Bounds;
          rect.Size = GetSizeForText();
          Bounds = rect;
        }
        if (TextChanged != null)
          TextChanged(this, e);
        OnFilterTextChanged();
      }
    }

    public event EventHandler<GenericEventArgs<NMRichText>> TextChanged;

    public override bool CanHaveText
    {
      get
      {
        return true;
      }
    }
    public override bool HasText
    {
      get
      {
        return Text != null && Text.Length > 0;
      }
    }

    public override void ReadXml(System.Xml.XPath.XPathNavigator navigator)
    {
      base.ReadXml(navigator);

      System.Xml.XPath.XPathNavigator nav = navigator.SelectSingleNode("NMGraphic/text/NSAttributedString");
      if (nav != null)
      {
        GNUstep.Foundation.NSAttributedString str = new GNUstep.Foundation.NSAttributedString();
        str.ReadXml(nav.ReadSubtree());
        SetTextImpl(NMRichText.FromAttributedString(this, str));
      }
    }

    /// <summary>
    /// Writes text only if it was ever created, so an area whose text was never read writes no text
    /// element.
    /// </summary>
    public override void WriteAdditionalXmlData(XmlWriter writer)
    {
      if (_text != null)
      {
        writer.WriteStartElement("text");
        Text.ToAttributedString().WriteXml(writer);
        writer.WriteEndElement();
      }
    }

    #region Overrides

    public override string ToString()
    {
      return String.Format("{{NMTextArea(\"{0}\")}}", Text.String);
    }

    #endregion

    #region ISearchableTarget Members

    public override System.Collections.Generic.IEnumerable<TextChunk> GetTextChunks(FilterOptions options)
    {
      if (HasText)
        yield return new TextChunk { Text = new StringReader(Text.String), Category = SearchCategory.Topic };
    }
    #endregion

    #region ISearchReplaceTarget Members


    /// <summary>
    /// Index and length refer to the plain string that GetTextChunks offers for search; the
    /// category is not used.
    /// </summary>
    public void Replace(SearchCategory category, int index, int length, string newValue)
    {
      Text.Text.Replace(index, length, newValue);
    }

    #endregion
  }
}
