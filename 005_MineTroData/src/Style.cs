/*
 * Resolves formatting property values for a style that belongs to a topic node, to the map, or to
 * a theme. A getter uses the local value first. Otherwise GetInheritedStyleProperty works out a
 * value by trying, in order, the map background style, the theme link-line and boundary styles,
 * the parent node's same-key style when inheritance applies, ancestors' children-default styles,
 * the theme match, and finally the metadata default, and caches the result per property. Setters
 * store a value only when it differs from what would be inherited. Changes evict cache entries and
 * are pushed down to same-key styles on subtopics that have no local value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using MineTro;
using MineTro.Extensibility;

namespace MineTro.Data
{
    /// <summary>
    /// Represents a formatting definition which is comprised of property/value pairs
    /// </summary>
    public abstract partial class Style : StyleContainer {
        /// <summary>
        /// Registered with a default of false, so a parent's same-key style passes its values to
        /// child topics only after this is set to true; InheritFromParent reads it.
        /// </summary>
        public static AttachedProperty ChildrenInheritValuesProperty =
            AttachedProperty.RegisterProperty("ChildrenInheritValues", "Style", typeof(bool),
            new AttachedPropertyMetadata(false)); 

        public bool ChildrenInheritValues {
            get {
                return GetValue<bool>(ChildrenInheritValuesProperty);
            }
            set {
                SetValue<bool>(ChildrenInheritValuesProperty, value);
            }
        }
        
        #region Events
        // triggered when the property changes so listeners can automatically update
        public event EventHandler ChildrenInheritValuesChanged;
        #endregion

        #region Private Members
        protected string _styleKey = null;
        /// <summary>
        /// Memo of resolved inherited values, keyed by property. OnPropertyChanged evicts single
        /// entries; ClearCache, or a parent's ChildrenInheritValues change, empties it.
        /// GetInheritedStyleProperty bypasses it for theme styles.
        /// </summary>
        private Dictionary<AttachedProperty, object> _inheritedPropertyCache = new Dictionary<AttachedProperty, object>();
        #endregion

        #region Constructor(s)
        protected Style(string name) : base(name) { }
        protected Style(XElement node) : base(node) { }
        #endregion

        #region Source Properties -> Defaults -> Parent -> Theme
        /// <summary>
        /// A local value wins; otherwise the value comes from the cached inheritance chain in
        /// GetInheritedStyleProperty.
        /// </summary>
        protected virtual T GetStyleProperty<T>(AttachedProperty property) {
            if (HasValue(property))
                return GetValue<T>(property);

            return GetInheritedStyleProperty<T>(property);
        }

        /// <summary>
        ///  Defaults -> Parent -> Theme [-> Default Theme]
        /// </summary>
        protected virtual T GetThemeDefaultOrLocalValue<T>(AttachedProperty property) {
            if (HasValue(property))
                return GetValue<T>(property); // local

            // The inherited chain is consulted only when the theme holds an explicit value for
            // this property. Otherwise the metadata default is returned directly, even if a parent
            // node has a value.
            if (HasThemeMatch(property)) // theme
                return GetInheritedStyleProperty<T>(property);


            return GetDefaultThemeValue<T>(property);
        }

        /// <summary>
        /// Returns the registered metadata default, such as 4.0 for ShadowRadius. Without a
        /// registered default it returns default(T0), e.g. false or null.
        /// </summary>
        private T0 GetDefaultThemeValue<T0>(AttachedProperty a) {
            if (a.PropertyMetadata.DefaultValueSet)
                return (T0)a.PropertyMetadata.DefaultValue;
            else
                return default(T0);
        }

        protected virtual void SetDefaultOrLocalValue<T>(AttachedProperty property, T value) {
            bool isShape = (this.TopicNodeView != null) && this.TopicNodeView.Node.IsShape;
            bool hasThemeMatch = HasThemeMatch(property);
            // Shapes and theme styles always store the value. Other styles compare it with what
            // they would get without a local value: the inherited value if the theme matches, else
            // the metadata default. An equal value is not stored, and any existing local value is
            // removed, so the style keeps following its source.
            if (isShape || IsThemeStyle ||
                (hasThemeMatch
                    ? !Object.Equals(GetInheritedStyleProperty<T>(property), value)
                    : !Object.Equals(GetDefaultThemeValue<T>(property), value)))
                SetValue<T>(property, value);
            else if (HasValue(property))
                RemoveValue(property);
        }

        #region Clear Cache
        /// <summary>
        /// Recursive over enclosed styles, but raises no change notification; RefreshEnclosedStyles
        /// does that part.
        /// </summary>
        internal virtual void ClearCache() {
            _inheritedPropertyCache.Clear();
            foreach (Style style in this.EnclosedStyles) {
                style.ClearCache();
            }
        }
        /// <summary>
        /// Depth-first: enclosed styles raise their change notifications, with a null property
        /// name, before this style does.
        /// </summary>
        internal void RefreshEnclosedStyles() {
            foreach (Style style in this.EnclosedStyles) {  
                style.RefreshEnclosedStyles();
            }
            OnPropertyChanged(null as string);
        }
        #endregion

        #region Get Value
        /// <summary>
        /// Theme styles have no owning topic node for the lookup below, so they get the metadata
        /// default directly. Other styles run GetInheritedStyleProperty2 once per property and
        /// memoize the result, defaults included, until the entry is evicted.
        /// </summary>
        protected virtual T GetInheritedStyleProperty<T>(AttachedProperty property) {
            if (IsThemeStyle)
                return GetDefaultThemeValue<T>(property);
            if (_inheritedPropertyCache.ContainsKey(property))
                return (T)_inheritedPropertyCache[property];

            T result = GetInheritedStyleProperty2<T>(property);
            _inheritedPropertyCache[property] = result;

            return result;
        }

        /// <summary>
        /// Only Topic-type nodes inherit. If the parent's same-key style has ChildrenInheritValues
        /// set, the answer is true; if not, that parent style is asked in turn. So the flag on any
        /// ancestor in an unbroken chain of same-key styles makes descendants inherit. Example:
        /// grandparent true and parent false gives true for the grandchild.
        /// </summary>
        internal virtual bool InheritFromParent(AttachedProperty property) {
            switch (this.TopicNodeView.Node.TopicNodeType) {
                case TopicNodeType.Topic: {
                    TopicNode parentNode = this.TopicNodeView.Node.ParentTopicNode;
                    if (parentNode != null) {
                        Style parentSubtreeStyle = parentNode.View.TopicNodeStyle.EnclosedStyles.FirstOrDefault(
                            s => s.StyleKey == this.StyleKey);

                        if (parentSubtreeStyle != null) {
                            if (!parentSubtreeStyle.ChildrenInheritValues)
                                return parentSubtreeStyle.InheritFromParent(property);

                            return true;
                        }
                    }
                }
                break;
            }
            return false;
        }

        /// <summary>
        /// Sources are tried in a fixed order and the first hit returns, so moving a block changes
        /// which source wins when several apply.
        /// </summary>
        private T GetInheritedStyleProperty2<T>(AttachedProperty a) {
            // A style parented by the map is only allowed as the main style. Without a document
            // the theme background is not read, and the metadata default is used.
            if (Parent == Map) {
                if (StyleKey == TopicNodeView.STYLE_MAIN) {
                    if (Map.Document != null)
                        return Map.Theme.BackgroundStyle.GetValue<T>(a);
                    else
                        return GetDefaultThemeValue<T>(a);
                }
                throw new ApplicationException("A Style inheriting from Map should only exist for Background Style");
            }

            // Only the line style of a link-line node reads the theme link-line style; the node's
            // other enclosed styles continue below.
            if (TopicNodeView.Node.IsLinkLine && TopicNodeView.TopicNodeStyle.LineStyle == this) {
                return TopicNodeView.Node.Theme.LinkLineStyle.GetValue<T>(a);
            }
            
            if (TopicNodeView.Node.IsBoundary) {
                // Counts nodes in ParentHierarchy that carry a boundary, so nested boundaries
                // alternate styles. An even count uses BoundaryStyle2 and an odd count uses
                // BoundaryStyle1; for example, one bounded node gives 1, which selects
                // BoundaryStyle1.
                int depth = 0;
                foreach (TopicNode n in TopicNodeView.Node.ParentHierarchy) {
                    if (n.Boundary != null)
                        depth++;
                }
                TopicNodeStyle bs = (depth % 2 == 0)
                    ? TopicNodeView.Node.Theme.BoundaryStyle2
                    : TopicNodeView.Node.Theme.BoundaryStyle1;

                Style s1 = bs.EnclosedStyles.FirstOrDefault(s => s.StyleKey == StyleKey);
                if (s1 != null)
                    return s1.GetValue<T>(a);
            }

            TopicNode parent = TopicNodeView.Node.ParentTopicNode;
            // A root node has nothing to inherit from. It uses the theme match only if that match
            // holds an explicit value, and otherwise the metadata default.
            if (parent == null) {
                Style s2;
                try {
                    s2 = TopicNodeView.Node.Theme.GetThemeStyleMatch(TopicNodeView.Node,
                            a, StyleKey);
                }
                catch (Exception) {
                    throw;
                }
                if (s2 != null) {
                    Style s3 = s2.EnclosedStyles.FirstOrDefault(s => s.StyleKey == StyleKey);
                    if (s3 != null && s3.HasValue(a)) {
                        return s3.GetValue<T>(a);
                    }
                }
                return GetDefaultThemeValue<T>(a);
            }
            

            // The parent's style is resolved through its own full chain (GetStyleProperty), so the
            // value may come from further up the tree.
            if (InheritFromParent(a)) {
                // find parent subtree 's value
                return GetParentStyleProperty<T>(a);
            }
            // scan hierarchy for default style...
            if (TopicNodeView.Node.IsDefaultTopicType) {
                // Climbs ancestors, taking the first ChildrenDefaultStyle whose same-key style
                // holds a value. The walk stops after checking the first ancestor that is not of
                // the default topic type.
                TopicNode p = parent;
                while (p != null) {
                    TopicNodeStyle c = p.View.TopicNodeStyle.ChildrenDefaultStyle;
                    if (c != null) {
                        Style s = c.EnclosedStyles.FirstOrDefault(e => e.StyleKey == StyleKey);
                        if (s != null && s.HasValue(a)) {
                            
                            return s.GetValue<T>(a);
                        }
                    }
                    if (!p.IsDefaultTopicType)
                        break;
                    p = p.ParentTopicNode;
                }
            }

            // Unlike the root-node branch, the matching enclosed style is read here without first
            // checking HasValue.
            Style s00 = TopicNodeView.Node.Theme.GetThemeStyleMatch(TopicNodeView.Node, a, StyleKey);
            if (s00 != null) {
                Style s00a = s00.EnclosedStyles.FirstOrDefault(e => e.StyleKey == StyleKey);
                if (s00a != null)
                    return s00a.GetValue<T>(a);
            }
            return GetDefaultThemeValue<T>(a);
        }

        /// <summary>
        /// Falls back to the metadata default when there is no parent or the parent has no same-key
        /// style.
        /// </summary>
        internal T0 GetParentStyleProperty<T0>(AttachedProperty a) {
            TopicNode parent = TopicNodeView.Node.ParentTopicNode;
            if (parent != null) {
                Style subtreeStyle = parent.View.TopicNodeStyle.EnclosedStyles.FirstOrDefault(s => s.StyleKey == this.StyleKey);
                if (subtreeStyle != null) {
                    return subtreeStyle.GetStyleProperty<T0>(a);
                }
            }
            return GetDefaultThemeValue<T0>(a);
        }

        /// <summary>
        /// A narrower resolution that shares the same cache: local value, then cached value, then
        /// the parent's same-key style resolved the same way, then the metadata default. Theme,
        /// boundary and children-default sources are not consulted here.
        /// </summary>
        internal T0 ResolveCachedValue<T0>(AttachedProperty a) {
            if (HasValue(a))
                return GetValue<T0>(a);
            if (_inheritedPropertyCache.ContainsKey(a)) {
                return (T0)_inheritedPropertyCache[a];
            }
            else {
                T0 b = GetDefaultThemeValue<T0>(a);
                if (HasValue(a))
                    b = GetValue<T0>(a);
                else
                {
                    var parent = this.TopicNodeView.Node.ParentTopicNode;
                    if (parent != null)
                    {
                        var subtreeStyle = parent.View.TopicNodeStyle.EnclosedStyles.
                            FirstOrDefault(s => s.StyleKey == this.StyleKey);
                        // The recursion also fills each ancestor's cache, so later calls on those
                        // styles answer without walking.
                        if (subtreeStyle != null)
                            b = subtreeStyle.ResolveCachedValue<T0>(a);
                    }
                }
                _inheritedPropertyCache[a] = b;
                return b;
            }
        }
        #endregion

        /// <summary>
        /// Same pruning as SetDefaultOrLocalValue, but always compared against the full inherited
        /// value. Example: setting Radius to 4.0 when 4.0 would be inherited removes any local
        /// entry instead of storing it.
        /// </summary>
        protected virtual void SetStyleProperty<T>(AttachedProperty property, T value) {
            if ((this.TopicNodeView != null && this.TopicNodeView.Node.IsShape) ||
                IsThemeStyle ||
                Object.Equals(GetInheritedStyleProperty<T>(property), value) == false)
                SetValue<T>(property, value);
            else if (HasValue(property))
                RemoveValue(property);
        }

        #endregion

        #region theme style match methods
        /// <summary>
        /// Check if the theme has a style for this property
        /// </summary>
        public bool HasThemeMatch(AttachedProperty property) {
            // True only when the owning node is in a document, the theme finds a style for the
            // node, and that style's same-key enclosed style holds an explicit value. Theme and
            // map styles always get false.
            if (this.TopicNodeView != null &&
                this.TopicNodeView.Node.Document != null) {
                Style topicNodeThemeMatch = this.TopicNodeView.Node.Theme.GetThemeStyleMatch(
                    this.TopicNodeView.Node, property, StyleKey);
                if (topicNodeThemeMatch != null) {
                    Style styleMatch = topicNodeThemeMatch.EnclosedStyles.FirstOrDefault(
                        s => s.StyleKey == StyleKey
                    );
                    if (styleMatch != null && styleMatch.HasValue(property)) {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        public virtual bool IsPropertySet(AttachedProperty property) {
            return HasValue(property);
        }

        /// <summary>
        /// Evicts the changed property and forwards the change to same-key styles on direct
        /// subtopics that have no local value. Each of those repeats this, so the change travels
        /// down until a node overrides the property.
        /// </summary>
        protected override void OnPropertyChanged(AttachedProperty property) {
            if (!IsThemeStyle) {
                _inheritedPropertyCache.Remove(property);
                // only styles that exist local to the node can propagate changes
                if (this.TopicNodeView != null) {
                    foreach (TopicNode childNode in this.TopicNodeView.Node.SubTopics) {
                        Style childStyle = childNode.View.TopicNodeStyle.EnclosedStyles.FirstOrDefault(
                            s => s.StyleKey == this.StyleKey);
                        if (childStyle != null) {
                            // ChildrenInheritValues decides where every property of the child
                            // comes from, so the child's whole cache is dropped, not just one
                            // entry.
                            if (property == ChildrenInheritValuesProperty)
                                childStyle._inheritedPropertyCache.Clear();

                            if (!childStyle.HasValue(property)) {
                                childStyle.OnPropertyChanged(property);
                                if (!string.IsNullOrEmpty(property.Name))
                                    childStyle.OnPropertyChanged(property.Name);
                            }
                        }
                    }
                }
            }
            base.OnPropertyChanged(property);
            if (property == ChildrenInheritValuesProperty) {
                // Raised only after the base notification has run.
                ChildrenInheritValuesChanged.RaiseEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Theme styles skip the equality pruning in setters and take the default-only path in
        /// GetInheritedStyleProperty.
        /// </summary>
        public bool IsThemeStyle => this.TopicNodeView == null && !(this.Parent is Map);

        // finds the TopicNodeView that 'owns' this style
        public TopicNodeView TopicNodeView {
            get { 
                // Found by walking Parent links; null when no ancestor is a TopicNode.
                TopicNode topicNode = FindParent<TopicNode>();
                if (topicNode != null)
                    return topicNode.View;
                return null;
            }
        }

        public Map Map {
            get {
                if (TopicNodeView != null) {
                    return this.TopicNodeView.Node.Map;
                }
                return FindParent<Map>();
            }
        }

        public Theme Theme => FindParent<Theme>();

        private T0 FindParent<T0>() where T0 : class {
            BaseObject p = this.Parent;
            while ((p != null) && ((p is T0) == false)) {
                p = p.Parent;
            }
            return p as T0;
        }

        public override BaseObject Parent  {
            get { return base.Parent; }
            internal set
            {
                // The style key is derived from the parent chain, so the memoized key is dropped
                // and rebuilt on next read.
                base.Parent = value;
                // reinitialize the cache string
                _styleKey = null;
            }
        }

        /// <summary>
        /// Built once: the parent style's key, "/", then this element's local name, e.g. parent key
        /// "A" and element "Shadow" give "A/Shadow". This key is how matching styles are found on
        /// parent, child and theme nodes.
        /// </summary>
        public virtual string StyleKey {
            get {
                if (_styleKey == null) {
                    if (this.Parent is Style) {
                        _styleKey = (this.Parent as Style).StyleKey + "/" + this.Node.Name.LocalName;
                    }
                    else {
                        _styleKey = Node.Name.LocalName;
                    }
                }
                return _styleKey;
            }
        }
        
        /// <summary>
        /// Clears stored data on this style and, recursively, on every enclosed style.
        /// </summary>
        public virtual void Reset() {
            this.PersistedData.Clear();
            foreach (Style style in this.EnclosedStyles) {
                style.Reset();
            }
        }

        /// <summary>
        /// Round-trips through XML and invokes the subclass's non-public XElement constructor, so a
        /// subclass without one makes GetConstructor return null and the Invoke call fail.
        /// </summary>
        public Style Clone() {
            XElement xe = XElement.Parse(ToXml());
            return GetType().GetConstructor(
                System.Reflection.BindingFlags.CreateInstance |
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance, 
                null,
                new Type[] { typeof(XElement) }, 
                null).Invoke(new object[] { xe }) as Style;
        }
    }
}
