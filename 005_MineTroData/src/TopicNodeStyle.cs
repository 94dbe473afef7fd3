/*
 * Models a topic node's style as a bundle of sub-styles: shape, fill, line, effect, layout, text,
 * connection, coloring mode and children outline numbering. It also holds two optional nested
 * TopicNodeStyle values, one for children defaults and one for callouts. Each is stored through an
 * attached property registered once in the static constructor, and read and written via the base
 * class's GetEnclosedStyle and SetEnclosedStyle. The nine sub-styles feed EnclosedStyles, which
 * drives resource collection and key-based resets, while CreateThemeStyle, ResetVisualStyles and
 * CopyFrom each act on a different subset. A small resource class below returns one localized
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using MineTro.Extensibility;
using MineTro.Utils;
using MineTro.Utils.Logging;

namespace MineTro.Data
{
    /// <summary>
    /// Composite style whose parts live as attached properties on the base Style rather than in
    /// instance fields, so cloning, persistence and change notification go through the base class.
    /// </summary>
    public class TopicNodeStyle : Style
    {
        /// <summary>
        /// Static property descriptors shared by every instance; each instance's values are kept
        /// separately by the base class under these keys.
        /// </summary>
        private static readonly AttachedProperty _shapeStyleProperty;
        private static readonly AttachedProperty _fillStyleProperty;
        private static readonly AttachedProperty _lineStyleProperty;
        private static readonly AttachedProperty _effectStyleProperty;
        private static readonly AttachedProperty _layoutStyleProperty;
        private static readonly AttachedProperty _textStyleProperty;
        private static readonly AttachedProperty _connectionStyleProperty;
        private static readonly AttachedProperty _coloringModeStyleProperty;
        private static readonly AttachedProperty _ChildrenOutlineNumberingStyleProperty;
        private static readonly AttachedProperty _childrenDefaultStyle;
        private static readonly AttachedProperty _callOutStyleProperty;

        /// <summary>
        /// The default name comes from the same lookup as the StyleKey fallback below.
        /// </summary>
        internal TopicNodeStyle() : this(PayloadLoader.LookupString(3596)) {}
        internal TopicNodeStyle(string name) : base(name) { }
        internal TopicNodeStyle(XElement itemElement) : base(itemElement) { }

        /// <summary>
        /// Registers each attached property with two looked-up strings and the value type; both the
        /// children-default and callout properties are typed as TopicNodeStyle, so a style can nest
        /// whole topic styles.
        /// </summary>
        static TopicNodeStyle()
        {
            _shapeStyleProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(14501), PayloadLoader.LookupString(2203), typeof(ShapeStyle));

            _fillStyleProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(14510), PayloadLoader.LookupString(14512), typeof(FillStyle));

            _lineStyleProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(14533), PayloadLoader.LookupString(15719), typeof(LineStyle));

            _effectStyleProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(14543), PayloadLoader.LookupString(14547), typeof(EffectStyle));

            _layoutStyleProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(3615), PayloadLoader.LookupString(14566), typeof(LayoutStyle));

            _textStyleProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(14588), PayloadLoader.LookupString(7044), typeof(TextStyle));

            _connectionStyleProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(15110), PayloadLoader.LookupString(15126), typeof(ConnectionStyle));

            _coloringModeStyleProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(14450), PayloadLoader.LookupString(15144), typeof(ColoringModeStyle));

            _ChildrenOutlineNumberingStyleProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(3619), PayloadLoader.LookupString(15183), typeof(ChildrenOutlineNumberingStyle));

            _childrenDefaultStyle = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(15214), PayloadLoader.LookupString(15237), typeof(TopicNodeStyle));
        
		_callOutStyleProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(5299), PayloadLoader.LookupString(5318), typeof(TopicNodeStyle));
		}

        #region Public Properties

        public ShapeStyle ShapeStyle 
        {
            get
            {
                // These nine getters pass true to GetEnclosedStyle, while ChildrenDefaultStyle and
                // CalloutStyle pass false and are treated elsewhere as possibly null.
                return GetEnclosedStyle<ShapeStyle>(_shapeStyleProperty, true);
            }

            private set
            {
                SetEnclosedStyle<ShapeStyle>(_shapeStyleProperty, value);
            }
        }

        public FillStyle FillStyle
        {
            get
            {
                return GetEnclosedStyle<FillStyle>(_fillStyleProperty, true);
            }

            private set
            {
                SetEnclosedStyle<FillStyle>(_fillStyleProperty, value);
            }
        }

        public LineStyle LineStyle 
        {
            get
            {
                return GetEnclosedStyle<LineStyle>(_lineStyleProperty, true);
            }

            private set
            {
                SetEnclosedStyle<LineStyle>(_lineStyleProperty, value);
            }
        }

        public EffectStyle EffectStyle 
        {
            get
            {
                return GetEnclosedStyle<EffectStyle>(_effectStyleProperty, true);
            }

            private set
            {
                SetEnclosedStyle<EffectStyle>(_effectStyleProperty, value);
            }
        }

        public LayoutStyle LayoutStyle 
        {
            get
            {
                return GetEnclosedStyle<LayoutStyle>(_layoutStyleProperty, true);
            }

            private set
            {
                SetEnclosedStyle<LayoutStyle>(_layoutStyleProperty, value);
            }
        }

        public TextStyle TextStyle 
        {
            get
            {
                return GetEnclosedStyle<TextStyle>(_textStyleProperty, true);
            }

            private set
            {
                SetEnclosedStyle<TextStyle>(_textStyleProperty, value);
            }
        }

        /// <summary>
        /// Depth-first walk: each of the nine sub-styles is yielded, then everything it encloses,
        /// before moving to the next. ChildrenDefaultStyle and CalloutStyle are not part of this
        /// walk, so resets and resource lookups by key never reach them.
        /// </summary>
        public override IEnumerable<Style> EnclosedStyles
        {
            get
            {
                // ReSharper disable PossibleInvalidOperationException
                Style[] s = { ShapeStyle, FillStyle, LineStyle, EffectStyle, LayoutStyle, TextStyle, ConnectionStyle, ColoringModeStyle, ChildrenOutlineNumberingStyle };
                foreach (Style st in s)
                {
                    yield return st;
                    foreach (Style s1 in st.EnclosedStyles)
                        yield return s1;
                }
                // ReSharper restore PossibleInvalidOperationException
            }
        }


        /// <summary>
        /// Gathers resource ids only from enclosed styles; duplicates are not removed, so a
        /// resource used by two sub-styles appears twice.
        /// </summary>
        public override IEnumerable<string> ResourcesInUse
        {
            get
            {
                foreach (Style style in EnclosedStyles)
                {
                    foreach (string resId in style.ResourcesInUse)
                        yield return resId;
                }
            }
        }

        public ConnectionStyle ConnectionStyle
        {
            get
            {
                return GetEnclosedStyle<ConnectionStyle>(_connectionStyleProperty, true);
            }
            private set
            {
                SetEnclosedStyle<ConnectionStyle>(_connectionStyleProperty, value);
            }
        }

        public ColoringModeStyle ColoringModeStyle
        {
            get
            {
                return GetEnclosedStyle<ColoringModeStyle>(_coloringModeStyleProperty, true);
            }
            set
            {
                SetEnclosedStyle<ColoringModeStyle>(_coloringModeStyleProperty, value);
            }
        }

        public event EventHandler ColoringModeStyleChanged;

        /// <summary>
        /// Raises the dedicated event before base notification, matching on the exact property name
        /// string, so renaming the property without updating this literal would silently stop the
        /// event.
        /// </summary>
        protected override void OnPropertyChanged(string name)
        {
            if (name == "ColoringModeStyle") 
                ColoringModeStyleChanged.RaiseEvent(this, EventArgs.Empty);
            base.OnPropertyChanged(name);
        }


        public ChildrenOutlineNumberingStyle ChildrenOutlineNumberingStyle
        {
            get
            {
                return GetEnclosedStyle<ChildrenOutlineNumberingStyle>(_ChildrenOutlineNumberingStyleProperty, true);
            }
            private set
            {
                SetEnclosedStyle<ChildrenOutlineNumberingStyle>(_ChildrenOutlineNumberingStyleProperty, value);
            }
        }

        public TopicNodeStyle ChildrenDefaultStyle
        {
            get
            {
                return GetEnclosedStyle<TopicNodeStyle>(_childrenDefaultStyle, false);
            }
            set
            {
                SetEnclosedStyle<TopicNodeStyle>(_childrenDefaultStyle, value);
            }
        }

        /// <summary>
        /// Returns the existing children default if present, otherwise asks the base class again
        /// with the create flag set to true.
        /// </summary>
        public TopicNodeStyle GetOrCreateChildrenDefaultStyle()
        {
            return ChildrenDefaultStyle ?? GetEnclosedStyle<TopicNodeStyle>(_childrenDefaultStyle, true);
        }

        public TopicNodeStyle CalloutStyle
        {
            get
            {
                return GetEnclosedStyle<TopicNodeStyle>(_callOutStyleProperty, false);
            }
            set
            {
                SetEnclosedStyle<TopicNodeStyle>(_callOutStyleProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Builds a theme copy from a clone: the callout is converted recursively (staying null if
        /// absent) and seven sub-styles are replaced by their own theme versions. Children
        /// defaults, layout and outline numbering are cleared to null, so a theme carries no layout
        /// or numbering.
        /// </summary>
        public override Style CreateThemeStyle()
        {
            // Clone is expected to return a TopicNodeStyle; the 'as' cast yields null otherwise,
            // and the following assignments would then fail.
            var style = Clone() as TopicNodeStyle;
            var callOutStyle = CalloutStyle == null ? null : CalloutStyle.CreateThemeStyle() as TopicNodeStyle;
            style.CalloutStyle = callOutStyle;

            style.ShapeStyle = ShapeStyle.CreateThemeStyle() as ShapeStyle;
            style.ColoringModeStyle = ColoringModeStyle.CreateThemeStyle() as ColoringModeStyle;
            style.ConnectionStyle = ConnectionStyle.CreateThemeStyle() as ConnectionStyle;
            style.EffectStyle = EffectStyle.CreateThemeStyle() as EffectStyle;
            style.FillStyle = FillStyle.CreateThemeStyle() as FillStyle;
            style.LineStyle = LineStyle.CreateThemeStyle() as LineStyle;
            style.TextStyle = TextStyle.CreateThemeStyle() as TextStyle;
            style.ChildrenDefaultStyle = null;
            style.LayoutStyle = null;
            style.ChildrenOutlineNumberingStyle = null;

            return style;
        }

        /// <summary>
        /// Clears all persisted values first, then resets six sub-styles; layout, text and outline
        /// numbering are not in this list and get no explicit Reset call.
        /// </summary>
        public void ResetVisualStyles()
        {
            PersistedData.Clear();
// ReSharper disable PossibleInvalidOperationException
            Style[] style = {FillStyle, LineStyle, ShapeStyle, ColoringModeStyle, ConnectionStyle, EffectStyle};
// ReSharper restore PossibleInvalidOperationException
            foreach (Style styleItem in style) styleItem.Reset();
        }

        /// <summary>
        /// Lazily caches the key in the inherited _styleKey field on first read.
        /// </summary>
        public override string StyleKey
        {
			get
            {
                return _styleKey ?? (_styleKey = PayloadLoader.LookupString(3596));
            }
        }

        /// <summary>
        /// Accepts either this style's own key, which resets the whole style, or a ';'-separated
        /// list of child key suffixes. For key "a;b" it searches EnclosedStyles for
        /// StyleKey+separator+"a" and then StyleKey+separator+"b", ignoring case, and resets the
        /// first match of each.
        /// </summary>
        public void ResetEnclosedStyle(string key)
        {
            if (String.IsNullOrEmpty(key))
                return;

            // This whole-key check is ordinal and case-sensitive, unlike the per-part matching
            // below.
            if (key == StyleKey)
            {
                Reset();
                return;
            }

            bool found = false;
            string[] keys = key.Split(new[] { ';' });
            foreach(string valkey in keys)
            {
                // The lambda captures this per-iteration local, so each search uses its own part
                // of the key.
                string k = valkey;
                Style style = EnclosedStyles.FirstOrDefault((s) => (StyleKey + PayloadLoader.LookupString(6570) + k).Equals(s.StyleKey, StringComparison.OrdinalIgnoreCase));
                if (style != null)
                {
                    style.Reset();
                    found = true;
                }
            }
            // An error is logged only when no part matched; a list with some unknown parts and at
            // least one hit logs nothing.
            if(!found)
                Logger.Shared.Log(LogSeverity.Error, PayloadLoader.LookupString(14476) + key);
        }

        /// <summary>
        /// Copies only shape, effect, fill and line from the other style; effect is merged rather
        /// than replaced, and the other sub-styles are left unchanged. A null argument fails at the
        /// first member access.
        /// </summary>
        public void CopyFrom(TopicNodeStyle topicNodeStyle)
        {
            if(topicNodeStyle == this) return;
            // Groups the four copies under one undo scope that closes when the using block
            // disposes it, so one undo reverts them together.
            using(UndoManager.BeginGroup(this))
            {
                ShapeStyle.CopyShapesFrom(topicNodeStyle.ShapeStyle);
                EffectStyle.MergeStyle(topicNodeStyle.EffectStyle);
                FillStyle.CopyFrom(topicNodeStyle.FillStyle);
                LineStyle.CopyStyleFrom(topicNodeStyle.LineStyle);
            }
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal partial class MsgStr {
        
        /// <summary>
        /// Cached manager, created on first access to ResourceManager.
        /// </summary>
        private static System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Culture passed to every lookup; while null, ResourceManager falls back to the current UI
        /// culture.
        /// </summary>
        private static System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MsgStr() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Creates the manager on first use only, bound to the resource base name and this
                // class's assembly.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("MineTro.Data.MsgStr", typeof(MsgStr).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Reads the entry under the fixed key "bhoa" for the current Culture; GetString returns
        /// null if no entry exists for that key.
        /// </summary>
        internal static string LocalizedText {
            get {
                return MsgStr.ResourceManager.GetString("bhoa", resourceCulture);
            }
        }
    }
}
