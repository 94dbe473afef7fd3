using System;
using System.Xml;
using System.Xml.XPath;
using MineTro.Utils;
using System.Drawing;
using MineTro.Data.Utils;
using System.Drawing.Drawing2D;

namespace MineTro.Data.Graphics {
    [Serializable]
    public abstract class ConnectionGraphic : NMGraphic {
        public static readonly NMEventKey SideToChildChangedEvent = ElementBase.RegisterEvent("SideToChildChangedEvent", typeof(ConnectionGraphic), typeof(EventHandler<GenericRoutedEventArgs<ConnectionSide>>));
        public static readonly NMEventKey SideToParentChangedEvent = ElementBase.RegisterEvent("SideToParentChangedEvent", typeof(ConnectionGraphic), typeof(EventHandler<GenericRoutedEventArgs<ConnectionSide>>));
        public static readonly NMEventKey StyleChangedEvent = ElementBase.RegisterEvent("StyleChangedEvent", typeof(ConnectionGraphic), typeof(EventHandler<GenericRoutedEventArgs<ConnectionStyle>>));

        public ConnectionGraphic( ) {
        }
        public ConnectionGraphic(RectangleF bounds)
            : base(bounds) {

        }
        public override bool CanAdjustZOrder {
            get { return false; }
        }
        public override bool CanHaveReflection {
            get {
                return false;
            }
        }
        public abstract RectSide GetChildSide();

        internal virtual void AutoDragChild() {
        }
        private int _autoDragCount;
        internal bool IsAutoDragging {
            get { return _autoDragCount > 0; }
        }
        internal void BeginAutoDrag() {
            ++_autoDragCount;
            UndoManager.Add(this, new SimpleAction(() => {
                EndAutoDrag();
            }));
        }
        internal void EndAutoDrag() {
            --_autoDragCount;
            UndoManager.Add(this, new SimpleAction(() => {
                BeginAutoDrag();
            }));

        }
        private RectangleF _oldBounds;
        internal virtual void UpdateBounds() {
            OnInvalidateArea(DrawingBounds());
            ClearCaches();
            using (GraphicsPath path = GetGraphicsPath()) {
                if (path == null || path.PointCount == 0) {
                    _oldBounds = RectangleF.Empty;
                }
                else {
                    _oldBounds = path.GetBounds();

                }
            }
            OnInvalidateArea(DrawingBounds());
        }
        public override RectangleF Bounds {
            get {
                return _oldBounds;
            }
            set {
            }
        }
        protected ChildrenConnectionStyle GetParentChildrenConnectionStyle() {
            switch (Style) {
                case ConnectionStyle.NoOverride: {
                    if (Branch != null && Branch.Parent != null) {
                        // find first parent branch that does not use NoOverride
                        NMMapBranch p = Branch.Parent;
                        while (p.ConnectionStyleForChildren == ChildrenConnectionStyle.Inherit && p.Parent != null) {
                            p = p.Parent;
                        }
                        return p.ConnectionStyleForChildren != ChildrenConnectionStyle.Inherit ? p.ConnectionStyleForChildren : ChildrenConnectionStyle.Curve;
                    }
                    else {
                        return ChildrenConnectionStyle.Curve;
                    }
                }
                case ConnectionStyle.NoLine:
                    return ChildrenConnectionStyle.NoLine;
                case ConnectionStyle.Straight:
                    return ChildrenConnectionStyle.Straight;
                case ConnectionStyle.Arc:
                    return ChildrenConnectionStyle.Arc;
                case ConnectionStyle.Elbow:
                    return ChildrenConnectionStyle.Elbow;
                case ConnectionStyle.RoundedElbow:
                    return ChildrenConnectionStyle.RoundedElbow;
                case ConnectionStyle.ShearedElbow:
                    return ChildrenConnectionStyle.ShearedElbow;
                case ConnectionStyle.Angle:
                    return ChildrenConnectionStyle.Angle;
                default:
                    return ChildrenConnectionStyle.Curve;
            }
        }

        protected virtual void OnChildGraphicChanged(GenericEventArgs<NMGraphic> e) {
            if (ChildGraphicChanged != null) {
                ChildGraphicChanged(this, e);
            }
        }
        #region ElementBase Members
        public override ElementBase ParentElement {
            get {
                return Branch;
            }
            protected set {
            }
        }
        #endregion

        #region IDrawingElement Members
        public override bool HitTest(PointF p, bool isSelected) {
            return false;
        }

        public override bool HitTest(RectangleF rect) {
            return false;
        }

        #endregion

        #region IGraphicElement Members

        public override float StrokeWidth {
            get {
                return ChildGraphic != null ? ChildGraphic.StrokeWidth : 0;
            }
            set {
                base.StrokeWidth = value;
            }
        }

        public override bool DrawsShadow {
            get {
                return ChildGraphic != null ? ChildGraphic.DrawsShadow : false;
            }
            set {
                base.DrawsShadow = value;
            }
        }

        public override Color InheritedFillColor() {
            if (ChildGraphic == null)
                return NMPreferences.Instance.FillColor;
            else if (ChildGraphic.CanDrawFill()) {
                return ChildGraphic.InheritedFillColor();
            }
            else {
                return ChildGraphic.InheritedStrokeColor();
            }
        }

        public override Color InheritedStrokeColor() {
            return ChildGraphic != null ? ChildGraphic.InheritedStrokeColor() : NMPreferences.Instance.LineColor;
        }

        #endregion

        #region Properties
        private ConnectionSide _sideToChild = ConnectionSide.Natural;
        public virtual ConnectionSide SideToChild {
            get { return _sideToChild; }
            set {
                if (object.Equals(_sideToChild, value)) {
                    return;
                }
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "SideToChild"))) {
                    IsDirty = true;
                    ConnectionSide oldValue = _sideToChild;
                    UndoManager.Add(this, new SimpleAction(
                        delegate {
                            SideToChild = oldValue;
                        }));
                    _sideToChild = value;
                    UpdateBounds();
                    OnSideToChildChanged(new GenericRoutedEventArgs<ConnectionSide>(value));
                }
            }
        }
        protected virtual void OnSideToChildChanged(GenericRoutedEventArgs<ConnectionSide> e) {
            RaiseEvent(SideToChildChangedEvent, e);
        }
        public event EventHandler<GenericRoutedEventArgs<ConnectionSide>> SideToChildChanged {
            add { AddHandler(SideToChildChangedEvent, value); }
            remove { RemoveHandler(SideToChildChangedEvent, value); }
        }

        private ConnectionSide _sideToParent = ConnectionSide.Natural;
        public virtual ConnectionSide SideToParent {
            get { return _sideToParent; }
            set {
                if (object.Equals(_sideToParent, value)) {
                    return;
                }
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "SideToParent"))) {
                    IsDirty = true;
                    ConnectionSide oldValue = _sideToParent;
                    UndoManager.Add(this, new SimpleAction(
                        delegate {
                            SideToParent = oldValue;
                        }));
                    _sideToParent = value;
                    UpdateBounds();
                    OnSideToParentChanged(new GenericRoutedEventArgs<ConnectionSide>(value));
                }
            }
        }
        protected virtual void OnSideToParentChanged(GenericRoutedEventArgs<ConnectionSide> e) {
            RaiseEvent(SideToParentChangedEvent, e);
        }
        public event EventHandler<GenericRoutedEventArgs<ConnectionSide>> SideToParentChanged {
            add { AddHandler(SideToParentChangedEvent, value); }
            remove { RemoveHandler(SideToParentChangedEvent, value); }
        }

        private ConnectionStyle _style;
        public virtual ConnectionStyle Style {
            get { return _style; }
            set {
                if (object.Equals(_style, value)) {
                    return;
                }
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "Style"))) {
                    IsDirty = true;
                    ConnectionStyle oldValue = _style;
                    UndoManager.Add(this, new SimpleAction(
                        delegate {
                            Style = oldValue;
                        }));
                    _style = value;
                    UpdateBounds();
                    OnStyleChanged(new GenericRoutedEventArgs<ConnectionStyle>(value));
                }
            }
        }
        protected virtual void OnStyleChanged(GenericRoutedEventArgs<ConnectionStyle> e) {
            RaiseEvent(StyleChangedEvent, e);
        }
        public event EventHandler<GenericRoutedEventArgs<ConnectionStyle>> StyleChanged {
            add { AddHandler(StyleChangedEvent, value); }
            remove { RemoveHandler(StyleChangedEvent, value); }
        }
        public event EventHandler<GenericEventArgs<NMGraphic>> ChildGraphicChanged;
        #endregion
        #region xml serialization
        public override void ReadXml(XPathNavigator navigator) {
            base.ReadXml(navigator);

            XPathNavigator tmp = null;
            tmp = navigator.SelectSingleNode("NMGraphic/connectionFromParentSide");
            if (tmp != null) {
                SideToParent = NMXmlHelper.EnumReader<ConnectionSide>.Read(tmp.ValueAsInt);
            }
            tmp = navigator.SelectSingleNode("NMGraphic/connectionToParentSide");
            if (tmp != null) {
                SideToChild = NMXmlHelper.EnumReader<ConnectionSide>.Read(tmp.ValueAsInt);
            }
            tmp = navigator.SelectSingleNode("NMGraphic/parentConnectionLineStyle");
            if (tmp != null) {
                Style = NMXmlHelper.EnumReader<ConnectionStyle>.Read(tmp.ValueAsInt);
            }
        }
        public override void WriteAdditionalXmlData(XmlWriter writer) {
            base.WriteAdditionalXmlData(writer);
            NMXmlHelper.WriteString(writer, "connectionFromParentSide", ((int)SideToParent).ToString());
            NMXmlHelper.WriteString(writer, "connectionToParentSide", ((int)SideToChild).ToString());
            NMXmlHelper.WriteString(writer, "parentConnectionLineStyle", ((int)Style).ToString());
        }
        #endregion
        public abstract NMGraphic ChildGraphic { get; set; }
    }
}
