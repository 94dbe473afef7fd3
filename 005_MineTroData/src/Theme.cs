/*
 * Defines a theme: a style container whose per-role styles (root topic, callout, floating topic,
 * link line, two boundaries, background, notes text), name, id, color set and font set are all
 * stored as attached property values. The static constructor registers those properties. It then
 * builds the shared default and preview themes by styling a throwaway sample map and passing it to
 * ThemeHelper.CreateSimpleTheme. Several getters create and fill in a default style on the first
 * read that finds none. GetStyleChain walks a node's ancestry to collect the theme styles that
 * apply to it, and GetThemeStyleMatch picks the deepest of them carrying a requested enclosed
 * style. Save and Load move a theme to and from a zip archive holding its XML and any referenced
 * resources, and Load falls back to reading the file as bare XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using MineTro.Data.Resources;
using MineTro.Extensibility;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;

namespace MineTro.Data
{

    /// <summary>
    /// The theme.
    /// </summary>
    public class Theme : StyleContainer
    {

        #region Static Fields

        /// <summary>
        /// Built once by the static constructor from a styled sample map; it stays null if that
        /// construction throws before it is assigned.
        /// </summary>
        private static readonly Theme Internal_DefaultTheme;

        /// <summary>
        /// Built after the default theme inside the same try block, so a failure anywhere earlier
        /// in that block also leaves this null.
        /// </summary>
        private static readonly Theme Internal_PreviewTheme;

        /// <summary>
        /// Keys for the attached property values a theme stores. They are all registered at the
        /// start of the static constructor, before the two sample themes built there read or write
        /// any of them.
        /// </summary>
        private static readonly AttachedProperty StaticId;

        private static readonly AttachedProperty StaticTopicStyle;

        private static readonly AttachedProperty StaticCalloutStyle;

        private static readonly AttachedProperty StaticFloatingTopicStyle;

        private static readonly AttachedProperty StaticLineStyle;

        private static readonly AttachedProperty StaticBoundaryStyle1;

        private static readonly AttachedProperty StaticBoundaryStyle2;

        private static readonly AttachedProperty StaticName;

        private static readonly AttachedProperty StaticColorSet;

        private static readonly AttachedProperty StaticFontSet;

        private static readonly AttachedProperty StaticBackgroundStyle;

        private static readonly AttachedProperty StaticNotesTextStyle;

        #endregion


        #region Constructors and Destructors

        /// <summary>
        /// Initializes static members of the <see cref="Theme"/> class.
        /// </summary>
        static Theme()
        {
            // Registration has to come first, because the sample themes built below set Id, Name,
            // ColorSet and FontSet through these keys.
            StaticId = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(7275), PayloadLoader.LookupString(7284), typeof(string));
            StaticTopicStyle = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(5267), PayloadLoader.LookupString(5280), typeof(TopicNodeStyle));
            StaticCalloutStyle = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(5299), PayloadLoader.LookupString(5318), typeof(TopicNodeStyle));
            StaticFloatingTopicStyle = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(5332), PayloadLoader.LookupString(5345), typeof(TopicNodeStyle));
            StaticLineStyle = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(5372), PayloadLoader.LookupString(5890), typeof(LineStyle));
            StaticBoundaryStyle1 = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(5906), PayloadLoader.LookupString(5923), typeof(TopicNodeStyle));
            StaticBoundaryStyle2 = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(5938), PayloadLoader.LookupString(5955), typeof(TopicNodeStyle));
            StaticName = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(5970), PayloadLoader.LookupString(5977), typeof(string));
            StaticColorSet = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(5992), PayloadLoader.LookupString(6003), typeof(ColorSet));
            StaticFontSet = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(6021), PayloadLoader.LookupString(6029), typeof(FontSet));
            StaticBackgroundStyle = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(6036), PayloadLoader.LookupString(6537), typeof(FillStyle));
            StaticNotesTextStyle = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(6052), PayloadLoader.LookupString(6057), typeof(TextStyle));

            // Any failure while building the sample maps is logged and swallowed. That leaves
            // DefaultTheme and/or PreviewTheme null instead of failing type initialization.
            try
            {
                // The map is added to a document and given a fresh theme so its topics have a full
                // context while their explicit styles are set. Only the theme extracted from it is
                // kept.
                Document doc = new Document();
                Map map = new Map();
                doc.Maps.Add(map);
                map.Theme = new Theme();

                // Gives the sample map a white solid background for the extracted theme to pick
                // up.
                map.BackgroundStyle.DrawsFill = true;
                map.BackgroundStyle.SolidFillColor = new SolidColor(new NMColor(Colors.White));

                // Besides fill, border, oval shape and text, the root topic gets a fixed coloring
                // mode and curved child connections.
                var topic = map.RootTopic;
                topic.View.TopicNodeStyle.FillStyle.SolidFillColor = new NMColor("#F4F4F4");
                topic.View.TopicNodeStyle.LineStyle.StrokeColor = new NMColor("#014776");
                topic.View.TopicNodeStyle.LineStyle.StrokeWidth = 1.5;
                topic.View.TopicNodeStyle.ShapeStyle.ShapeType = ShapeType.Oval;
                topic.View.TopicNodeStyle.ColoringModeStyle.ColoringMode = ColoringMode.Fixed;
                topic.View.TopicNodeStyle.ConnectionStyle.ChildrenConnectionStyle = ChildrenConnectionStyle.Curve;
                topic.View.TopicNodeStyle.TextStyle.SetValues("#032b41", 22);

                // A callout under the root supplies the callout styling; its text is empty because
                // only the styling is used.
                var callout = map.RootTopic.AddTopic(new Topic(""));
                callout.TopicNodeType = TopicNodeType.Callout;
                callout.View.TopicNodeStyle.ShapeStyle.ShapeType = ShapeType.ChamferedRectangle;
                callout.View.TopicNodeStyle.FillStyle.SolidFillColor = new NMColor("#eaf8ff");
                callout.View.TopicNodeStyle.LineStyle.StrokeColor = new NMColor("#add8e6");
                callout.View.TopicNodeStyle.LineStyle.StrokeWidth = 1.5;
                callout.View.TopicNodeStyle.TextStyle.SetValues("#0099CB", 18);

                // A floating topic supplies the floating-topic styling in the same way.
                var floating = map.RootTopic.AddTopic(new Topic(""));
                floating.TopicNodeType = TopicNodeType.FloatingTopic;
                floating.View.TopicNodeStyle.ShapeStyle.ShapeType = ShapeType.Oval;
                floating.View.TopicNodeStyle.FillStyle.SolidFillColor = new NMColor("#fe9600");
                floating.View.TopicNodeStyle.LineStyle.StrokeColor = new NMColor("#ffc986");
                floating.View.TopicNodeStyle.LineStyle.StrokeWidth = 1.5;
                floating.View.TopicNodeStyle.ConnectionStyle.ChildrenConnectionStyle = ChildrenConnectionStyle.Curve;
                floating.View.TopicNodeStyle.TextStyle.SetValues("#032b41", 20);

                // Here child is the root itself, so subChild is a first-level topic and
                // subSubChild a second-level one. This gives two depths of default topic styling.
                var child = map.RootTopic;
                var subChild = child.AddTopic(new Topic(""));
                subChild.View.TopicNodeStyle.ShapeStyle.ShapeType = ShapeType.RoundedRectangle;
                subChild.View.TopicNodeStyle.FillStyle.SolidFillColor = new NMColor("#ffe8d4");
                subChild.View.TopicNodeStyle.LineStyle.StrokeColor = new NMColor("#014776");
                subChild.View.TopicNodeStyle.LineStyle.StrokeWidth = 1.5;
                subChild.View.TopicNodeStyle.ConnectionStyle.ChildrenConnectionStyle = ChildrenConnectionStyle.Curve;
                subChild.View.TopicNodeStyle.TextStyle.SetValues("#ffffff", 20);

                // The Line shape here matters to AttachedPropertyMatchesStyleKey, which skips Line
                // and Flexiline shaped styles when matching the topic style key.
                var subSubChild = subChild.AddTopic(new Topic(""));
                subSubChild.View.TopicNodeStyle.ShapeStyle.ShapeType = ShapeType.Line;
                subSubChild.View.TopicNodeStyle.LineStyle.StrokeColor = new NMColor("#014776");
                subSubChild.View.TopicNodeStyle.LineStyle.StrokeWidth = 1.5;
                subSubChild.View.TopicNodeStyle.ConnectionStyle.ChildrenConnectionStyle = ChildrenConnectionStyle.Curve;
                subSubChild.View.TopicNodeStyle.TextStyle.SetValues("#014776", 17);

                // A link line from the root to the last entry of RootTopic.Children provides a
                // sample link line style with a 1.5 stroke width.
                var link = TopicNode.CreateLinkLine(map.RootTopic, map.RootTopic.Children.Last());
                link.View.TopicNodeStyle.LineStyle.StrokeWidth = 1.5;

                // ThemeHelper.CreateSimpleTheme derives the theme from the styled map. The fixed
                // Id and Name then replace the generated ones so this theme has a stable identity,
                // and the default color and font sets are attached explicitly.
                var newTheme = ThemeHelper.CreateSimpleTheme(map);
                newTheme.Id = "default_theme";
                newTheme.Name = "Default";
                newTheme.ColorSet = MineTro.Data.ColorSet.DefaultColorSet;
                newTheme.FontSet = MineTro.Data.FontSet.DefaultFontSet;

                Internal_DefaultTheme = newTheme;

                #region previewtheme
                // The preview theme follows the same pattern with a smaller map: a white oval root
                // with fixed coloring and one light blue rounded-rectangle child.
                Document previewDoc = new Document();
                Map previewMap = new Map();
                previewDoc.Maps.Add(previewMap);
                previewMap.Theme = new Theme();

                var previewRoot = previewMap.RootTopic;
                previewRoot.View.TopicNodeStyle.FillStyle.SolidFillColor = new NMColor(Colors.White);
                previewRoot.View.TopicNodeStyle.ShapeStyle.ShapeType = ShapeType.Oval;
                previewRoot.View.TopicNodeStyle.ColoringModeStyle.ColoringMode = ColoringMode.Fixed;

                var previewChild = previewMap.RootTopic.AddTopic(new Topic(""));
                previewChild.View.TopicNodeStyle.ShapeStyle.ShapeType = ShapeType.RoundedRectangle;
                previewChild.View.TopicNodeStyle.FillStyle.SolidFillColor = new NMColor(Colors.LightBlue);

                // Unlike the default theme, this one is given no color set or font set here, so it
                // keeps whatever CreateSimpleTheme produced for those.
                var previewTheme = ThemeHelper.CreateSimpleTheme(previewMap);
                previewTheme.Id = "preview_theme";
                previewTheme.Name = "Preview";

                Internal_PreviewTheme = previewTheme;
                #endregion
            }
            catch (Exception)
            {
                // Only a fixed message is logged; the exception object itself is not passed to the
                // logger.
                Logger.Shared.Log(LogSeverity.Error, "Error creating default them");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Theme"/> class.
        /// </summary>
        public Theme()
            : base("Theme")
        {
            // Each new theme starts with a fresh random GUID string as its id. The static
            // constructor and Clone then overwrite it where they need a specific or new value.
            this.Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Theme"/> class.
        /// </summary>
        /// <param name="themeXml">
        /// The theme xml.
        /// </param>
        internal Theme(XElement themeXml)
            : base(themeXml)
        {

            // A theme read from XML that carries no color set or font set falls back to the shared
            // defaults. This covers both Load and Clone, which build themes through this
            // constructor.
            if (this.ColorSet == null)
            {
                this.ColorSet = MineTro.Data.ColorSet.DefaultColorSet;
            }
            if (this.FontSet == null)
            {
                this.FontSet = MineTro.Data.FontSet.DefaultFontSet;
            }

        }

        #endregion

        #region Properties
        /// <summary>
        /// Held in an ordinary field rather than an attached property value like the other settings
        /// of this class.
        /// </summary>
        private bool _isBuiltIn;
        public bool IsBuiltIn { get { return _isBuiltIn; } set { _isBuiltIn = value; } }

        #endregion
        #region Public Properties

        #region custom

        /// <summary>
        /// </summary>
        public static Theme DefaultTheme
        {
            get
            {
                // Null if the static constructor's try block failed before assigning it.
                return Internal_DefaultTheme;
            }
        }
        /// <summary>
        /// </summary>
        public static Theme PreviewTheme
        {
            get
            {
                return Internal_PreviewTheme;
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <remarks>
        /// This id must not include 'xml_'. (so that it can be persisted as XML)
        /// </remarks>
        public string Id
        {
            get
            {
                // Read and written through the registered StaticId key, as with the other attached
                // values of this class.
                return this.GetValue<string>(StaticId);
            }

            set
            {
                this.SetValue(StaticId, value);
            }
        }

        /// <summary>
        /// Gets or sets the node style.
        /// </summary>
        public TopicNodeStyle RootTopicStyle
        {
            get
            {
                // Always asks with true. The link line, boundary and background getters below
                // first ask with false and test for null, and only then ask with true.
                return this.GetEnclosedStyle<TopicNodeStyle>(StaticTopicStyle, true);
            }

            set
            {
                this.SetEnclosedStyle(StaticTopicStyle, value);
            }
        }

        public TopicNodeStyle CalloutStyle
        {
            get
            {
                return this.GetEnclosedStyle<TopicNodeStyle>(StaticCalloutStyle, true);
            }

            set
            {
                this.SetEnclosedStyle(StaticCalloutStyle, value);
            }
        }

        public TopicNodeStyle FloatingTopicStyle
        {
            get
            {
                return this.GetEnclosedStyle<TopicNodeStyle>(StaticFloatingTopicStyle, true);
            }

            set
            {
                this.SetEnclosedStyle(StaticFloatingTopicStyle, value);
            }
        }
        /// <summary>
        /// Gets or sets the line style.
        /// </summary>
        public LineStyle LinkLineStyle
        {
            get
            {
                // Asking with false first lets the getter tell that the theme holds no link line
                // style yet. Only in that case is a style obtained with true and given the blue,
                // solid, width 1 defaults.
                var style = GetEnclosedStyle<LineStyle>(StaticLineStyle, false);
                if (style == null)
                {
                    style = this.GetEnclosedStyle<LineStyle>(StaticLineStyle, true);
                    // The defaults are written while the scope returned by
                    // UndoManager.DisableRegistrations(this) is open, and the using block disposes
                    // that scope as soon as they are set.
                    using (var temp = UndoManager.DisableRegistrations(this))
                    {
                        style.StrokeColor = new NMColor("#0098ff");
                        style.DrawsStroke = true;
                        style.StrokeWidth = 1;
                        style.StrokeDashStyle = DashStyle.Pattern0;
                    }
                }
                return style;
            }

            set
            {
                this.SetEnclosedStyle(StaticLineStyle, value);
            }
        }

        public TopicNodeStyle BoundaryStyle1
        {
            get
            {
                // Same lazy pattern as LinkLineStyle: a missing first boundary style is obtained
                // and given a pale fill and a light border, only on the first read that finds
                // none.
                var style = GetEnclosedStyle<TopicNodeStyle>(StaticBoundaryStyle1, false);
                if (style == null)
                {
                    style = this.GetEnclosedStyle<TopicNodeStyle>(StaticBoundaryStyle1, true);
                    using (var temp = UndoManager.DisableRegistrations(this))
                    {

                        style.FillStyle.SolidFillColor = new SolidColor(new NMColor("#F2F9FF"));
                        style.LineStyle.StrokeColor = new NMColor("#b8c2e5");
                    }
                }

                return style;
            }

            set
            {
                this.SetEnclosedStyle(StaticBoundaryStyle1, value);
            }
        }

        public TopicNodeStyle BoundaryStyle2
        {
            get
            {
                // Same pattern with its own fill and border colors, so the two boundary styles
                // start out distinct.
                var style = GetEnclosedStyle<TopicNodeStyle>(StaticBoundaryStyle2, false);
                if (style == null)
                {
                    style = this.GetEnclosedStyle<TopicNodeStyle>(StaticBoundaryStyle2, true);
                    using (var temp = UndoManager.DisableRegistrations(this))
                    {


                        style.FillStyle.SolidFillColor = new SolidColor(new NMColor("#FDFFF7"));
                        style.LineStyle.StrokeColor = new NMColor("#E2DE5C");
                    }
                }

                return style;
            }

            set
            {
                this.SetEnclosedStyle(StaticBoundaryStyle2, value);
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.GetValue<string>(StaticName);
            }

            set
            {
                this.SetValue(StaticName, value);
            }
        }

        /// <summary>
        /// Registered by a field initializer, which runs before the static constructor body, and
        /// with literal names instead of looked-up ones.
        /// </summary>
        private static readonly AttachedProperty StaticIsFavorite = AttachedProperty.RegisterProperty("IsFavorite", "IsFavorite", typeof(bool));

        /// <summary>
        /// Gets or sets whether the user marked the theme as a favourite.
        /// </summary>
        public bool IsFavorite
        {
            get { return this.GetValue<bool>(StaticIsFavorite); }
            set { this.SetValue(StaticIsFavorite, value); }
        }

        public string DisplayName
        {
            // Passes the stored Name to the Localize extension with "Theme" as its argument;
            // nothing is stored for the display name itself.
            get { return Name.Localize("Theme"); }
        }


        public ColorSet ColorSet
        {
            get
            {
                // No default is applied here; themes built from XML get the shared default set in
                // the XML constructor when none was stored.
                return this.GetValue<ColorSet>(StaticColorSet);
            }
            set
            {
                this.SetValue(StaticColorSet, value);
            }
        }


        public FontSet FontSet
        {
            get
            {
                return this.GetValue<FontSet>(StaticFontSet);
            }
            set
            {
                this.SetValue(StaticFontSet, value);
            }
        }

        /// <summary>
        /// Gets or sets the background style.
        /// </summary>
        public FillStyle BackgroundStyle
        {
            get
            {
                // Lazy default for the background: a solid white fill, the same as the sample map
                // background used for the default theme.
                var fillStyle = GetEnclosedStyle<FillStyle>(StaticBackgroundStyle, false);
                if (fillStyle == null)
                {
                    fillStyle = this.GetEnclosedStyle<FillStyle>(StaticBackgroundStyle, true);
                    using (var temp = UndoManager.DisableRegistrations(this))
                    {
                        fillStyle.FillMode = FillMode.Solid;
                        fillStyle.SolidFillColor = new SolidColor(new NMColor(Colors.White));
                    }
                }

                return fillStyle;
            }

            set
            {
                this.SetEnclosedStyle(StaticBackgroundStyle, value);
            }
        }

        public TextStyle NotesStyle
        {
            get
            {
                // Always asks with true and applies no extra defaults, unlike the link line,
                // boundary and background getters.
                return this.GetEnclosedStyle<TextStyle>(StaticNotesTextStyle, true);
            }

            set
            {
                this.SetEnclosedStyle(StaticNotesTextStyle, value);
            }
        }
        #endregion

        #region Properties

        /// <inheritdoc />
        public override IEnumerable<string> ResourcesInUse
        {
            get
            {
                // Reading these getters can create and default-fill boundary and background styles
                // that were absent. The link line and notes styles are not in this array, so
                // resources they use are not reported here.
                Style[] styles =
                {
                        RootTopicStyle, CalloutStyle, FloatingTopicStyle, BoundaryStyle1, BoundaryStyle2,
                        BackgroundStyle
                    };
                // Yields ids lazily and may repeat an id that several styles use; Save removes
                // duplicates with Distinct before looking resources up.
                foreach (Style style in styles)
                {
                    foreach (string resourceId in style.ResourcesInUse)
                    {
                        yield return resourceId;
                    }
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// For the TopicStyle key, rejects styles whose topic shape is Line or Flexiline, and
        /// accepts every style for any other key. For example, key TopicStyle with an Oval shape
        /// gives true, and with a Line shape gives false.
        /// </summary>
        private static bool AttachedPropertyMatchesStyleKey(
            TopicNodeStyle style, AttachedProperty property, TopicNode node, string styleKey)
        {
            if (!string.Equals(styleKey, StyleKeys.TopicStyle))
            {
                return true;
            }
            else if (style.ShapeStyle.TopicShapeStyle.ShapeType.IsEqualToAny(ShapeType.Line, ShapeType.Flexiline))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the theme style match.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <param name="property">
        /// The property.
        /// </param>
        /// <param name="styleKey" />
        /// <returns>
        /// The <see cref="Style"/>.
        /// </returns>
        public Style GetThemeStyleMatch(TopicNode node, AttachedProperty property, string styleKey)
        {
            // The chain runs from the theme-level style down to the deepest one for the node's
            // type. LastOrDefault therefore picks the deepest style that passes the shape check
            // and has an enclosed style with this key, or null when none qualifies.
            var styleAncestry = this.GetStyleChain(node);
            TopicNodeStyle match = styleAncestry.LastOrDefault(
                style => AttachedPropertyMatchesStyleKey(style, property, node, styleKey) && style.EnclosedStyles.FirstOrDefault(es => es.StyleKey == styleKey) != null);

            if (match != null)
            {
                return match;
            }

            return null;
        }

        /// <summary>
        /// Gets an ancestry of enclosed styles (we do this so that you don't have to go through the whole node collection to inherit that one oder change).
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <returns>
        /// The <see cref="Style"/>[].
        /// </returns>
        internal TopicNodeStyle[] GetStyleChain(TopicNode node)
        {
            // A floating topic node gets a one-entry chain holding only the floating-topic style,
            // whatever its ancestors are.
            if (node.IsFloatingTopic)
            {
                return new[] { this.FloatingTopicStyle };
            }

            // Collects the node and each of its parents up to the one with no parent, node first.
            List<TopicNode> nodeAncestry = new List<TopicNode>();
            for (TopicNode ancestorNode = node; ancestorNode != null; ancestorNode = ancestorNode.ParentTopicNode)
            {
                nodeAncestry.Add(ancestorNode);
            }

            // reverse so ancestry is like Theme > RootTopic > ... > node
            nodeAncestry.Reverse();

            // Seeded with the theme's callout and root styles, typed Callout and Topic, so a Topic
            // or Callout node's chain starts with these theme-level styles.
            List<Tuple<TopicNodeType, TopicNodeStyle>> styleAncestry = new List<Tuple<TopicNodeType, TopicNodeStyle>>
                {
                 Tuple.Create(TopicNodeType.Callout, this.CalloutStyle),Tuple.Create(TopicNodeType.Topic, this.RootTopicStyle)
                };


            // currentStyle tracks the style reached at the current depth. currentCalloutStyle
            // remembers the latest style to fall back on for callouts and shapes whose parent
            // style has no callout style.
            TopicNodeStyle currentStyle = this.RootTopicStyle;
            TopicNodeType currentNodeType = TopicNodeType.Topic;
            TopicNodeStyle currentCalloutStyle = this.CalloutStyle;

            foreach (TopicNode ancestorNode in nodeAncestry)
            {
                try
                {
                    // The parentless first node is skipped because its style is already the seeded
                    // RootTopicStyle. Every continue still runs the finally block below.
                    if (ancestorNode.ParentTopicNode == null)
                    {
                        continue;
                    }
                    else if (ancestorNode.IsFloatingTopic)
                    {
                        // A floating ancestor makes the walk carry on from the floating-topic
                        // style, typed FloatingTopic.
                        currentStyle = this.FloatingTopicStyle;
                        currentNodeType = TopicNodeType.FloatingTopic;
                        continue;
                    }
                    else if (ancestorNode.IsDefaultTopicType)
                    {
                        // A default topic steps down to the current style's ChildrenDefaultStyle.
                        // When that is null nothing changes, so deeper levels keep reusing the
                        // deepest style the theme defines. Example: the root style defines
                        // children default A and A defines none; levels 1, 2 and 3 all resolve to
                        // A, and only one A entry is added.
                        if (currentStyle.ChildrenDefaultStyle != null)
                        {
                            currentStyle = currentStyle.ChildrenDefaultStyle;
                            // A level whose style carries a callout style becomes the fallback for
                            // callouts and shapes further down.
                            if (currentStyle.CalloutStyle != null)
                            {
                                currentCalloutStyle = currentStyle;
                            }
                            currentNodeType = TopicNodeType.Topic;
                            continue;
                        }
                    }
                    else if (ancestorNode.IsCallout || ancestorNode.IsShape)
                    {
                        // A callout or shape uses the current style's callout style when there is
                        // one and records it as the new fallback. Otherwise it takes the
                        // remembered fallback.
                        if (currentStyle.CalloutStyle != null)
                        {
                            currentStyle = currentStyle.CalloutStyle;
                            currentNodeType = TopicNodeType.Callout;
                            currentCalloutStyle = currentStyle;
                            continue;
                        }
                        else
                        {
                            currentStyle = currentCalloutStyle;
                            currentNodeType = TopicNodeType.Callout;
                            continue;
                        }
                    }
                }
                finally
                {
                    // Runs after every iteration, including the continue paths. It appends the
                    // current type and style only when that style differs from the last entry, so
                    // a run of levels sharing one style adds a single entry.
                    if (currentStyle != styleAncestry.LastOrDefault().Item2)
                    {
                        styleAncestry.Add(Tuple.Create(currentNodeType, currentStyle));
                    }
                }
            }

            // Shapes are matched as callouts, as the walk above treats them alike. Example: for a
            // callout whose parent topic's style A has callout style C, the list ends with (Topic,
            // A) then (Callout, C), and the result is [theme CalloutStyle, C].
            var nodeType = node.TopicNodeType == (TopicNodeType.Shape) ? TopicNodeType.Callout : node.TopicNodeType;
            IEnumerable<Tuple<TopicNodeType, TopicNodeStyle>> filtered = styleAncestry.Where(style => style.Item1 == nodeType);
            return filtered.Select(tuple => tuple.Item2).ToArray();
        }

        /// <summary>
        /// Clones this theme.
        /// </summary>
        /// <returns>
        /// The theme.
        /// </returns>
        public Theme Clone()
        {
            // Builds the copy from a fresh parse of this theme's XML through the XML constructor,
            // so missing color or font sets get the defaults just as on load.
            XElement themeXml = XElement.Parse(this.ToXml());
            Theme theme = new Theme(themeXml);
            // A new GUID replaces the id read from the XML, so the clone does not carry the source
            // theme's id.
            theme.Id = Guid.NewGuid().ToString();

            return theme;
        }

        /// <summary>
        /// Saves the document.
        /// </summary>
        /// <param name="filePath">
        /// The file path.
        /// </param>
        public void Save(string filePath)
        {
            // Called before any file work, so the XML written below is taken after it.
            this.CommitPluginData();

            // ensure directory exists
            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                // Creates the target folder first so File.Create below has a directory to write
                // into.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }

            // File.Create replaces any existing file at this path.
            using (FileStream stream = File.Create(filePath))
            {
                // Use a ZipOutputStream to create the file.
                using (ZipOutputStream zoStream = new ZipOutputStream(stream))
                {
                    // Zip64 extensions are turned off for every entry written to this archive.
                    zoStream.UseZip64 = UseZip64.Off;

                    // Save the document xml to the zip file
                    var entry = new ZipEntry(MineTro.Data.PersistedData.ThemeContentsPath);
                    zoStream.PutNextEntry(entry);
                    // The theme content entry holds the XML from PersistedData.Element, written
                    // straight into the open entry.
                    PersistedData.Element.Save(zoStream);
                    zoStream.CloseEntry();

                    // include any resources in use...
                    var resources = ResourcesInUse.Distinct().Select(id => ResourceManager.GetResourceWithId(id)).ToArray();

                    // Resource ids are deduplicated before lookup. When no listed style references
                    // a resource, nothing beyond the theme entry is written.
                    if (!resources.IsEmpty())
                    {
                        // write resources to archive
                        ResourcePackager.WriteResourceArchive(zoStream, resources);

                        // The manifest goes in its own entry after the resource data; Load reads
                        // this entry to know which resources to fetch.
                        entry = new ZipEntry(MineTro.Data.PersistedData.ThemeMapResourcesPath);
                        zoStream.PutNextEntry(entry);
                        ResourcePackager.SaveManifest(zoStream, resources);

                        zoStream.CloseEntry();
                    }
                }
            }
        }

        /// <summary>
        /// The load.
        /// </summary>
        /// <param name="filePath">
        /// The file path.
        /// </param>
        /// <returns>
        /// The <see cref="Theme"/> theme.
        /// </returns>
        public static Theme Load(string filePath)
        {
            // The file is opened read-only with read sharing and stays open while the fallback
            // below reads it again by path.
            using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                try
                {
                    using (ZipArchiveReader archiveReader = new ZipArchiveReader(stream))
                    {
                        Theme theme;

                        // Read theme
                        using (var themePackage = archiveReader
                            .OpenEntry(MineTro.Data.PersistedData.ThemeContentsPath))
                        {
                            // The XML constructor supplies default color and font sets when the
                            // stored theme has none.
                            theme = new Theme(XElement.Load(themePackage));
                        }

                        // Read any resources
                        Resource[] resources = null;
                        // A null entry means the archive has no resources manifest; a using
                        // statement accepts a null resource and simply skips disposal.
                        using (Stream resourcesPackage = archiveReader
                            .OpenEntry(MineTro.Data.PersistedData.ThemeMapResourcesPath))
                        {
                            if (resourcesPackage != null)
                            {
                                resources = ResourcePackager.LoadManifest(resourcesPackage);
                            }
                        }

                        if (resources != null)
                        {
                            // Resources are fetched only after the manifest stream is closed,
                            // reading their data from the same archive.
                            ResourcePackager.FetchResources(archiveReader, resources);
                        }

                        return theme;
                    }
                }
                catch (Exception)
                {
                    // Any exception while reading the file as an archive falls back to loading the
                    // whole file as plain theme XML. An error in that fallback propagates to the
                    // caller.
                    return new Theme(XElement.Load(filePath));
                }
            }
        }

        #endregion

    }


}
