/*
 * Walks a tree of XML nodes and appends formatted paragraphs to a caller-owned list, and appends
 * hyperlink layouts to a second list. Parse is the recursive entry point: it dispatches on each
 * element's tag name and hands run elements to ParseTextRunElement, which fixes alignment, builds
 * run properties and then recurses back into Parse with text nodes enabled. The remaining helpers
 * turn attributes into typefaces, brushes, decorations and alignment. All of them append only to
 * the last paragraph in the list, so every branch first makes sure one exists. Tag and attribute
 * names all come from ResourceStrings by number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Media;
using MineTro;
using MineTro.Data;
using MineTro.Gui;
using MineTro.Gui.Controls.RichTextRender;

/// <summary>
/// Contains methods for parsing a text XML element.
/// </summary>
internal class RichTextParser
{
    #region " Methods "

    /// <summary>
    /// Parses the text runs.
    /// </summary>
    /// <param name="textNodes">The text nodes.</param>
    /// <param name="defaultTextRunPropertiesOfParagraph">The default text run properties of paragraph.</param>
    /// <param name="currentTextRunProperty">The current text run property.</param>
    /// <param name="paragraphs">The paragraphs.</param>
    /// <param name="links">The links.</param>
    /// <param name="colorSet">The color set.</param>
    /// <param name="automaticColorResolver">The automatic color resolver.</param>
    /// <param name="flowDirection">The flow direction.</param>
    /// <param name="isInTextRun">if set to <c>true</c> [is in text run].</param>
    /// <param name="hasColoringSetting">if set to <c>true</c> [has coloring setting].</param>
    internal static void Parse(IEnumerable<XNode> textNodes,
        GenericTextRunProperties defaultTextRunPropertiesOfParagraph,
        GenericTextRunProperties currentTextRunProperty, List<NMRichTextParagraph> paragraphs,
        List<LineLayout> links, IColorSetProvider colorSet,
        IAutomaticColorResolver automaticColorResolver, FlowDirection flowDirection,
        bool isInTextRun = false, bool hasColoringSetting = false)
    {
        // Nodes are handled in document order, because every run, image and break is appended to
        // whichever paragraph is last at that moment.
        foreach (var node in textNodes)
        {
            switch (node.NodeType)
            {
                case XmlNodeType.Element:
                    var element = node as XElement;
                    var tagName = element.Name.LocalName;
                    // Run elements carry their own formatting; nested content is parsed with
                    // properties built from this element, not with currentTextRunProperty.
                    if (tagName == ResourceStrings.GetDecodedString(24902))
                    {
                        ParseTextRunElement(flowDirection, defaultTextRunPropertiesOfParagraph, paragraphs, links, colorSet, automaticColorResolver, element, hasColoringSetting);
                    }
                    else if (tagName == ResourceStrings.GetDecodedString(24968) ||
                             tagName == ResourceStrings.GetDecodedString(24896))
                    {
                        // Either of two tag names starts a new paragraph; a break does not add a
                        // run itself, so two breaks in a row leave an empty paragraph between
                        // them.
                        if (paragraphs.Count > 0)
                        {
                            var currentParagraph = paragraphs[paragraphs.Count - 1];
                            // The new paragraph copies the alignment and default run properties of
                            // the previous paragraph, so a break keeps the current alignment.
                            paragraphs.Add(CreateParagraph(flowDirection,
                                currentParagraph.ParagraphProperties.TextAlignment,
                                (GenericTextRunProperties)currentParagraph.ParagraphProperties
                                    .DefaultTextRunProperties));
                        }
                        else
                        {
                            // With no paragraph yet, the first break creates a left-aligned
                            // paragraph using the caller's defaults; that paragraph then serves as
                            // the first line.
                            paragraphs.Add(CreateParagraph(flowDirection,
                                TextAlignment.Left, defaultTextRunPropertiesOfParagraph));
                        }
                    }
                    else if (tagName == ResourceStrings.GetDecodedString(24928))
                    {
                        // The source, width and height attributes are read through .Value
                        // directly, so an image element must carry all three.
                        var bitmapsrc = element.Attribute(ResourceStrings.GetDecodedString(24978)).Value;
                        var bitmap = ImageHelper.GetBitmapImage(bitmapsrc);
                        // Width and height are converted with the same XmlHelper conversion that
                        // GetAttributeValue uses, then cast to double.
                        var image_width =
                            (double)XmlHelper.ReadSimpleValue(typeof(double),
                                element.Attribute(ResourceStrings.GetDecodedString(24991)).Value);
                        var image_height =
                            (double)XmlHelper.ReadSimpleValue(typeof(double),
                                element.Attribute(ResourceStrings.GetDecodedString(24961)).Value);
                        var bitmapsize = new Size(image_width, image_height);
                        // An image can come before any text, so a left-aligned paragraph is
                        // created to hold it.
                        if (paragraphs.Count == 0)
                            paragraphs.Add(CreateParagraph(flowDirection,
                                TextAlignment.Left,
                                defaultTextRunPropertiesOfParagraph));

                        // Images always use the paragraph defaults, never currentTextRunProperty,
                        // so enclosing run formatting does not reach them.
                        paragraphs[paragraphs.Count - 1].TextRunList.Add(
                            new EmbeddedImage(bitmap, bitmapsize,
                                defaultTextRunPropertiesOfParagraph));
                    }
                    else if (tagName == ResourceStrings.GetDecodedString(24975))
                    {
                        // A link element with no child elements is skipped entirely, so text
                        // placed straight inside it, with no run element around it, is never
                        // rendered.
                        if (!element.HasElements ||
                            element.Nodes().Count() == 0)
                            break;
                        if (paragraphs.Count == 0)
                            paragraphs.Add(CreateParagraph(flowDirection,
                                TextAlignment.Left,
                                defaultTextRunPropertiesOfParagraph));
                        // The position before recursion is remembered so that only the runs this
                        // link adds are collected afterwards. Example: if the last paragraph
                        // already holds 3 runs, textrun_index is 3 and runs 0 to 2 stay outside
                        // the link.
                        var paragraph = paragraphs[paragraphs.Count - 1];
                        var para_index = paragraphs.Count - 1;
                        var textrun_index = paragraph.TextRunList.Count;
                        // isInTextRun is passed through unchanged, so text nodes directly under
                        // the link count only if the link itself sits inside a run; normally its
                        // content comes from nested run elements.
                        Parse(element.Nodes(), defaultTextRunPropertiesOfParagraph,
                            currentTextRunProperty,
                            paragraphs, links,
                            colorSet, automaticColorResolver, flowDirection,
                            isInTextRun, hasColoringSetting);
                        // The list gathers every item added during the recursion, even across
                        // paragraph breaks. Example: starting at paragraph 2 with 3 runs, if the
                        // link adds 2 runs and then a break and 1 more run, the loop takes runs 3
                        // and 4 of paragraph 2 and run 0 of paragraph 3.
                        var list = new List<Object>();
                        for (int i = para_index; i < paragraphs.Count; i++)
                        {
                            int k = 0;
                            // Only the first paragraph starts part-way through its run list; any
                            // paragraph created during the recursion is taken from its first run.
                            if (i == para_index)
                                k = textrun_index;
                            for (int j = k;
                                j < paragraphs[i].TextRunList.Count;
                                j++)
                            {
                                // Embedded images are collected into the link too, but only text
                                // runs are recoloured and underlined.
                                if (paragraphs[i].TextRunList[j] is TextRun)
                                {
                                    var textrunhyelink =
                                        paragraphs[i].TextRunList[j] as TextRun;
                                    // A link is painted blue only when no enclosing run set a
                                    // colour and the run's own element has no custom colour; a
                                    // foreground value equal to the automatic keyword still counts
                                    // as uncoloured here.
                                    if (!hasColoringSetting &&
                                        !HasCustomColor(textrunhyelink.RunNode))
                                    {
                                        textrunhyelink.TextRunProperties.
                                            SetForegroundBrush(Brushes.Blue);
                                    }
                                    // The automatic underline is skipped when the run's element
                                    // declares the decoration attribute at all, whatever its
                                    // value.
                                    if (textrunhyelink.RunNode
                                        .Attribute(ResourceStrings.GetDecodedString(27867)) == null)
                                    {
                                        //add automatic underline if not declared the textdecorations
                                        var tempTextDeco = new TextDecorationCollection();
                                        // CreateTextDecorations returns null when the run has no
                                        // decorations, so an empty collection is used in that
                                        // case; otherwise the underline is added to the run's
                                        // existing strike-through or decorations.
                                        if (textrunhyelink.TextRunProperties.TextDecorations != null)
                                        {
                                            tempTextDeco = textrunhyelink.TextRunProperties.TextDecorations;
                                        }
                                        // The underline pen uses the run element's
                                        // underline-colour attribute when present, and falls back
                                        // to blue.
                                        CreateTextDecorationUnderLine(textrunhyelink.RunNode,
                                            Brushes.Blue, colorSet,
                                            tempTextDeco,
                                            automaticColorResolver);
                                        textrunhyelink.TextRunProperties.
                                         SetTextDecorations(tempTextDeco);

                                    }


                                }
                                // Every collected item is added, decorated or not, so the layout
                                // covers the link's whole span.
                                list.Add(paragraphs[i].TextRunList[j]);
                            }
                        }
                        // The link target attribute is optional; a missing one gives an empty
                        // string rather than an error.
                        links.Add(new LineLayout(list,
                           element.Attribute(ResourceStrings.GetDecodedString(25013)) != null ?
                           element.Attribute(ResourceStrings.GetDecodedString(25013)).Value : string.Empty));
                    }
                    break;
                case XmlNodeType.Text:
                    // Text nodes count only inside a run element, which sets isInTextRun to true;
                    // loose text between elements, such as whitespace between tags, is dropped.
                    if (!isInTextRun) break;
                    if (paragraphs.Count == 0)
                        paragraphs.Add(CreateParagraph(flowDirection,
                            TextAlignment.Left, defaultTextRunPropertiesOfParagraph));
                    // Every occurrence of one decoded string is stripped from the text before the
                    // run is built.
                    var text = (node as XText).Value.Replace(ResourceStrings.GetDecodedString(25031), "");
                    // The parent element is stored as the run's RunNode; link handling later reads
                    // colour and decoration attributes from it.
                    paragraphs[paragraphs.Count - 1].TextRunList.Add(
                        new TextRun(currentTextRunProperty, text,
                            node.Parent));
                    break;
            }

        }
        // The list always ends with at least one paragraph, even for empty input, so callers and
        // the recursion can always index the last one.
        if (paragraphs.Count == 0)
            paragraphs.Add(CreateParagraph(flowDirection,
                TextAlignment.Left, defaultTextRunPropertiesOfParagraph));
    }

    /// <summary>
    /// Parses the text run element.
    /// </summary>
    /// <param name="flowDirection">The flow direction.</param>
    /// <param name="defaultTextRunPropertiesOfParagraph">The default text run properties of paragraph.</param>
    /// <param name="paragraphs">The paragraphs.</param>
    /// <param name="links">The links.</param>
    /// <param name="colorSet">The color set.</param>
    /// <param name="automaticColorResolver">The automatic color resolver.</param>
    /// <param name="element">The element.</param>
    /// <param name="hasColorSetting">if set to <c>true</c> [has color setting].</param>
    private static void ParseTextRunElement(FlowDirection flowDirection,
        GenericTextRunProperties defaultTextRunPropertiesOfParagraph,
        List<NMRichTextParagraph> paragraphs, List<LineLayout> links,
        IColorSetProvider colorSet, IAutomaticColorResolver automaticColorResolver,
        XElement element, bool hasColorSetting)
    {
        //check the alignment of textrun element
        var newAlignment = ParseTextAlignment(element);
        // Before any content is added, the last paragraph must match this run's alignment: with no
        // paragraphs, one is created with it.
        switch (paragraphs.Count)
        {
            case 0:
                paragraphs.Add(CreateParagraph(flowDirection, newAlignment, defaultTextRunPropertiesOfParagraph));
                break;
            default:
                // Same alignment: the run simply continues in the current paragraph.
                switch (paragraphs[paragraphs.Count - 1].ParagraphProperties.TextAlignment == newAlignment)
                {
                    case true:
                        break;
                    default:
                        // A different alignment on a paragraph with no runs yet, such as one just
                        // made by a break, is changed in place instead of leaving an empty
                        // paragraph behind.
                        switch (paragraphs[paragraphs.Count - 1].TextRunList.Count == 0)
                        {
                            case true:
                                paragraphs[paragraphs.Count - 1].ParagraphProperties.SetTextAlignment(newAlignment);
                                break;
                            default:
                                // A paragraph that already has content keeps its alignment, and
                                // the run starts a new paragraph, so one source line can split
                                // into several rendered lines.
                                paragraphs.Add(CreateParagraph(flowDirection, newAlignment, defaultTextRunPropertiesOfParagraph));
                                break;
                        }
                        break;
                }
                break;
        }
        var subContent = element.Nodes();
        // Alignment is applied before this check, so even an empty run element can start a
        // paragraph or change its alignment.
        if (subContent.IsEmpty()) return;
        // Properties are built from the paragraph defaults, not from any enclosing run, so a
        // nested run does not inherit its parent run's formatting.
        GenericTextRunProperties txt =
            CreateTextAttribute(defaultTextRunPropertiesOfParagraph, element,
                colorSet,  automaticColorResolver);
        // Once any enclosing run sets a custom colour, the flag stays true for everything beneath
        // it, which stops links inside from turning blue.
        hasColorSetting =
            hasColorSetting || HasCustomColor(element);
        // isInTextRun is true here, so the text nodes of this element become runs with txt as
        // their properties.
        Parse(subContent, defaultTextRunPropertiesOfParagraph,
            txt,
            paragraphs, links,
            colorSet, automaticColorResolver, flowDirection,
            true, hasColorSetting);
    }

    /// <summary>
    /// Creates the text attribute.
    /// </summary>
    /// <param name="defaultTextRunProperties">The default text run properties.</param>
    /// <param name="element">The element.</param>
    /// <param name="colorSet">The color set.</param>
    /// <param name="automaticColorResolver">The automatic color resolver.</param>
    /// <returns></returns>
    private static GenericTextRunProperties
       CreateTextAttribute(GenericTextRunProperties defaultTextRunProperties,
               XElement element, IColorSetProvider colorSet, IAutomaticColorResolver automaticColorResolver)
    {  
          
        // The foreground brush is built first because the decoration pens fall back to it when
        // they have no colour of their own.
        var foregroundBrush = CreateBrush(element,
            ResourceStrings.GetDecodedString(30901),
            defaultTextRunProperties.ForegroundBrush, colorSet,
            automaticColorResolver);
        // Each attribute that is absent takes the paragraph default's value: the size attribute
        // falls back to FontRenderingEmSize and the background to the default background brush.
        // Culture is the current UI culture.
        return new GenericTextRunProperties(
          CreateTypeFace(defaultTextRunProperties, element,
             colorSet as IFontSetProvider),
             GetAttributeValue<double>(element, ResourceStrings.GetDecodedString(28464),
                             defaultTextRunProperties.FontRenderingEmSize),
             0,
             CreateTextDecorations(element, defaultTextRunProperties,
             foregroundBrush, colorSet, automaticColorResolver),
             foregroundBrush,
             CreateBrush(element, ResourceStrings.GetDecodedString(28478),
             defaultTextRunProperties.BackgroundBrush, colorSet,
             automaticColorResolver),
             BaselineAlignment.Baseline,
             System.Threading.Thread.CurrentThread.CurrentUICulture);
    }

    /// <summary>
    /// Creates the type face.
    /// </summary>
    /// <param name="defaultTextRunProperties">The default text run properties.</param>
    /// <param name="element">The element.</param>
    /// <param name="fontSetProvider">The font set provider.</param>
    /// <returns></returns>
    private static Typeface CreateTypeFace(GenericTextRunProperties defaultTextRunProperties,
        XElement element, IFontSetProvider fontSetProvider)
    {
        // An explicit family attribute wins; the second font attribute is resolved through NMFont
        // only when the first is absent, and the default family is used when both are.
        string fontString = GetAttributeValue(element, ResourceStrings.GetDecodedString(27797), (string)null);
        FontFamily fontFamily = defaultTextRunProperties.Typeface.FontFamily;
        if (fontString != null)
        {
            fontFamily = new FontFamily(fontString);
        }
        else
        {
            string fontName = GetAttributeValue(element, ResourceStrings.GetDecodedString(27787), (string)null);
            if (fontName != null)
            {
                var nmfont = new NMFont(fontName);
                // colorSet is passed in as the font-set provider, so the same object is expected
                // to provide colours and fonts.
                fontFamily = nmfont.GetFontFamily(fontSetProvider);
            }
        }
        // The italic and bold flags can only switch a style on; a false or missing value keeps the
        // default's style and weight, so a run cannot turn off bold or italic that the default
        // already sets.
        var fontStyle = GetAttributeValue(element, ResourceStrings.GetDecodedString(27856), false) ? FontStyles.Italic : defaultTextRunProperties.Typeface.Style;
        var fontWeight = GetAttributeValue(element, ResourceStrings.GetDecodedString(27823), false) ? FontWeights.Bold : defaultTextRunProperties.Typeface.Weight;

        // Stretch is always Normal and is never read from the element.
        return new Typeface(fontFamily, fontStyle, fontWeight, FontStretches.Normal);
    }

    /// <summary>
    /// Creates the brush.
    /// </summary>
    /// <param name="element">The element.</param>
    /// <param name="xColorName">Name of the color attribute.</param>
    /// <param name="defBrush">The default brush.</param>
    /// <param name="colorSet">The color set.</param>
    /// <param name="automaticColorResolver">The automatic color resolver.</param>
    /// <returns></returns>
    private static Brush CreateBrush(XElement element, string xColorName,
        Brush defBrush, IColorSetProvider colorSet,
        IAutomaticColorResolver automaticColorResolver)
    {
        // A missing attribute returns the given default brush; any present value is either the
        // automatic keyword or a name looked up in the colour set.
        Brush result = null;
        var value = GetAttributeValue<string>(element, xColorName, null);
        switch (value)
        {
            default:
                // The keyword is compared without regard to case, so upper-case and mixed-case
                // forms all go to the automatic colour resolver.
                switch (value.Equals(ResourceStrings.GetDecodedString(25789), StringComparison.OrdinalIgnoreCase))
                {
                    case true:
                        result = automaticColorResolver.GetAutomaticColor();
                        break;
                    default:
                        result = new SolidColorBrush(colorSet.ColorSet.GetColor(value));
                        break;
                }
                break;
            case null:
                return defBrush;
        }
        return result;
    }

    /// <summary>
    /// Creates the text decorations.
    /// </summary>
    /// <param name="element">The element.</param>
    /// <param name="defaultTextRunProperties">The default text run properties.</param>
    /// <param name="textBrush">The text brush.</param>
    /// <param name="colorSet">The color set.</param>
    /// <param name="automaticColorResolver">The automatic color resolver.</param>
    /// <returns></returns>

    private static TextDecorationCollection CreateTextDecorations(
        XElement element,
        GenericTextRunProperties defaultTextRunProperties,
        Brush textBrush, IColorSetProvider colorSet,
        IAutomaticColorResolver automaticColorResolver)
    {
        // Underline and strike-through are read from separate attributes and both add to one
        // collection, so a run can have both.
        TextDecorationCollection dec = new TextDecorationCollection();

        var decoration = GetAttributeValue<string>(element,
            ResourceStrings.GetDecodedString(27867), null);
        switch (decoration)
        {
            case null:
                break;
            default:
                // The double-underline value draws two thin lines with 0.5 pens, offset by -0.5
                // and +0.5 in font-recommended units, so they straddle the normal underline
                // position.
                switch (decoration.Equals(ResourceStrings.GetDecodedString(22453), StringComparison.OrdinalIgnoreCase))
                {
                    case true:
                        Pen intPen2Double = new Pen(CreateBrush(element, ResourceStrings.GetDecodedString(27890), textBrush, colorSet, automaticColorResolver), 0.5);
                        dec.Add(new TextDecoration(TextDecorationLocation.Underline, intPen2Double, -0.5, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended));
                        dec.Add(new TextDecoration(TextDecorationLocation.Underline, intPen2Double, 0.5, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended));
                        break;
                    default:
                        // Any other present value, even one not recognised, gives a single
                        // underline, so an unknown value still draws a line.
                        CreateTextDecorationUnderLine(element, textBrush, colorSet, dec,
                            automaticColorResolver);
                        break;
                }

                break;
        }
        // Strike-through pens use their own colour attribute and fall back to the text brush, just
        // as the underline pens do.
        var typeStrikeThrough = GetAttributeValue<string>(element,
            ResourceStrings.GetDecodedString(27874), null);
        switch (typeStrikeThrough)
        {
            case null:
                break;
            default:
                // The same double keyword as for underline gives two 1.0 pens offset by -0.2 and
                // +0.2; any other present value gives one line at offset 0.
                switch (typeStrikeThrough.Equals(ResourceStrings.GetDecodedString(22453), StringComparison.OrdinalIgnoreCase))
                {
                    case true:
                        Pen intPen2Double = new Pen(CreateBrush(element, ResourceStrings.GetDecodedString(28438), textBrush, colorSet, automaticColorResolver), 1.0);
                        dec.Add(new TextDecoration(TextDecorationLocation.Strikethrough, intPen2Double, -0.2, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended));
                        dec.Add(new TextDecoration(TextDecorationLocation.Strikethrough, intPen2Double, 0.2, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended));
                        break;
                    default:
                        Pen intPen2 = new Pen(CreateBrush(element, ResourceStrings.GetDecodedString(28438), textBrush, colorSet, automaticColorResolver), 1.0);
                        dec.Add(new TextDecoration(TextDecorationLocation.Strikethrough, intPen2, 0.0, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended));
                        break;
                }
                break;

        }
        // Null instead of an empty collection means no decorations; callers that add to the result
        // must check for it first.
        if (dec.Count > 0) return dec;
        return null;
    }
    

    /// <summary>
    /// Creates the text decoration under line.
    /// </summary>
    /// <param name="element">The element.</param>
    /// <param name="textBrush">The text brush.</param>
    /// <param name="colorSet">The color set.</param>
    /// <param name="dec">The dec.</param>
    /// <param name="automaticColorResolver">The automatic color resolver.</param>
    private static void CreateTextDecorationUnderLine(XElement element, Brush textBrush, IColorSetProvider colorSet, TextDecorationCollection dec, IAutomaticColorResolver automaticColorResolver)
    {
        // Appends to the caller's collection rather than returning a new one, so it can add to
        // decorations that already exist; the pen is 1.0 wide at offset 0.
        Pen intPen2 = new Pen(CreateBrush(element, ResourceStrings.GetDecodedString(27890), textBrush, colorSet, automaticColorResolver), 1.0);
        dec.Add(new TextDecoration(TextDecorationLocation.Underline, intPen2, 0.0, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended));
    }

    /// <summary>
    /// Creates the paragraph.
    /// </summary>
    /// <param name="flowDirection">The flow direction.</param>
    /// <param name="align">The align.</param>
    /// <param name="defaultTextRunProperties">The default text run properties.</param>
    /// <returns></returns>
    private static NMRichTextParagraph CreateParagraph(FlowDirection flowDirection, TextAlignment align,
        GenericTextRunProperties defaultTextRunProperties)
    {
        // Every paragraph wraps text and uses the given flow direction and alignment; runs without
        // their own properties use defaultTextRunProperties.
        return new NMRichTextParagraph(new GenericTextParagraphProperties(
                            flowDirection, align, false,
                            true,
                            defaultTextRunProperties,
                            TextWrapping.Wrap, 0, 0));
    }
    /// <summary>
    /// Gets the value.
    /// </summary>
    /// <typeparam name="T0"></typeparam>
    /// <param name="element">The element.</param>
    /// <param name="attributeValueXPath">The attribute value x path.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns></returns>
    public static T0 GetAttributeValue<T0>(XElement element, string attributeValueXPath, T0 defaultValue)
    {
        // The second argument is used directly as an attribute name; a present attribute is
        // converted through XmlHelper.ReadSimpleValue and cast to T0, an absent one returns
        // defaultValue without conversion.
        if (element.Attribute(attributeValueXPath) != null)
            return (T0)XmlHelper.ReadSimpleValue(typeof(T0), element.Attribute(attributeValueXPath).Value);
        return defaultValue;
    }

    /// <summary>
    /// Gets the text alignment.
    /// </summary>
    /// <param name="element">The element.</param>
    /// <returns></returns>
    public static TextAlignment ParseTextAlignment(XElement element)
    {
        // A missing alignment attribute takes a fixed default value, and that value then goes
        // through the same comparisons below.
        var alignment = GetAttributeValue(element,
            ResourceStrings.GetDecodedString(28426), ResourceStrings.GetDecodedString(22460));
        if (alignment.Equals(ResourceStrings.GetDecodedString(22433), StringComparison.OrdinalIgnoreCase))
            return TextAlignment.Center;
        if (alignment.Equals(ResourceStrings.GetDecodedString(22440), StringComparison.OrdinalIgnoreCase))
            return TextAlignment.Right;
        if (alignment.Equals(ResourceStrings.GetDecodedString(25038), StringComparison.OrdinalIgnoreCase))
            return TextAlignment.Justify;
        // Any value that matches none of the three names, compared without regard to case, falls
        // back to Left.
        return TextAlignment.Left;
    }
    /// <summary>
    /// Determines whether the specified element has coloring setting.
    /// </summary>
    /// <param name="element">The element.</param>
    /// <returns>
    /// 	<c>true</c> if the specified element has coloring setting; otherwise, <c>false</c>.
    /// </returns>
    public static bool HasCustomColor(XElement element)
    {
        // True only when the foreground attribute exists and is not the automatic keyword, so a
        // run set to automatic colour is treated as having no colour and links inside it still
        // turn blue.
        return element.Attribute(ResourceStrings.GetDecodedString(30901)) != null
            && !element.Attribute(ResourceStrings.GetDecodedString(30901)).Value.
                        Equals(ResourceStrings.GetDecodedString(25789), StringComparison.OrdinalIgnoreCase);
    }

    #endregion
}
