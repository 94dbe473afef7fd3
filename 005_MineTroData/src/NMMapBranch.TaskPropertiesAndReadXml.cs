using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using MineTro.Data.Utils;
using MineTro.Search;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;
using MineTro.Data.Graphics;
using System.Xml.Schema;

namespace MineTro.Data {
    public partial class NMMapBranch : NMBase, ICommonDataObject, IUndoSource, IXmlSerializable, IFilter {

        #region Branch management

        #region StartDate management

        public event EventHandler<GenericEventArgs<DateTime>> StartDateChanged;
        protected virtual void OnStartDateChanged(GenericEventArgs<DateTime> e) {
            OnPropertyChanged("StartDate");

            var temp = StartDateChanged;
            if(temp != null) {
                temp(this, e);
            }
        }

        #endregion

        #region EndDate management

        public virtual DateTime EndDate {
            get {
                return _endDate;
            }
            set {
                if(Equals(_endDate, value)) {
                    return;
                }
                
                using(UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "EndDate"))) {
                    IsDirty = true;
                    DateTime oldValue = _endDate;
                    UndoManager.Add(this, new SimpleAction(delegate {
                        EndDate = oldValue;
                    }));
                    _endDate = value;
                    OnEndDateChanged(new GenericEventArgs<DateTime>(value));
                }
            }
        }

        public event EventHandler<GenericEventArgs<DateTime>> EndDateChanged;

        protected virtual void OnEndDateChanged(GenericEventArgs<DateTime> e) {
            OnPropertyChanged("EndDate");

            var temp = EndDateChanged;
            if(temp != null) {
                temp(this, e);
            }
        }

        #endregion

        #region PercentageComplete management

        public virtual float PercentageComplete {
            get {
                return _percentageComplete;
            }
            set {
                if(Equals(_percentageComplete, value)) {
                    return;
                }
                
                using(UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "PercentageComplete"))) {
                    IsDirty = true;
                    float oldValue = _percentageComplete;
                    UndoManager.Add(this, new SimpleAction(delegate {
                        PercentageComplete = oldValue;
                    }));
                    _percentageComplete = value;
                    OnPercentageCompleteChanged(new GenericEventArgs<float>(value));
                    
                    if(oldValue == -1.0F || value == -1.0F) {
                        ResizeForSuffixImages();
                    } else {
                        OnInvalidateArea(BoundsOfPercentageCompleteIndicator());
                    }
                }
            }
        }

        public event EventHandler<GenericEventArgs<float>> PercentageCompleteChanged;

        protected virtual void OnPercentageCompleteChanged(GenericEventArgs<float> e) {
            OnPropertyChanged("PercentageComplete");

            EventHandler<GenericEventArgs<float>> temp = PercentageCompleteChanged;
            if(temp != null) {
                temp(this, e);
            }
        }

        #endregion

        #region Resources

        public NMList<string> AllocatedResourcesIdentifiers {
            get {
                return _resourcesAllocated;
            }
        }

        public NMResource[] AllocatedResources {
            get {
                return Array.ConvertAll(
                    AllocatedResourcesIdentifiers.ToArray(), delegate(string s) {
                        if((Map == null) || (Map.Document == null) ||
                           String.IsNullOrEmpty(s)) {
                            return null;
                        }
                        return Map.Document.FindResource(s);
                    });
            }
        }

        #endregion

        #region EncloseImageLayoutMode

        public virtual EnclosedImageLayoutMode EnclosedImageLayoutMode {
            get {
                return _enclosedImageLayoutMode;
            }
            set {
                if(Equals(_enclosedImageLayoutMode, value)) {
                    return;
                }

                using(UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "EnclosedImageLayoutMode"))) {
                    IsDirty = true;
                    EnclosedImageLayoutMode oldValue = _enclosedImageLayoutMode;
                    UndoManager.Add(this, new SimpleAction(delegate {
                        EnclosedImageLayoutMode = oldValue;
                    }));
                    _enclosedImageLayoutMode = value;
                    OnInvalidateArea(DrawingBounds());

                    OnEnclosedImageLayoutModeChanged(new GenericEventArgs<EnclosedImageLayoutMode>(value));
                }
            }
        }

        public event EventHandler<GenericEventArgs<EnclosedImageLayoutMode>> EnclosedImageLayoutModeChanged;

        protected virtual void OnEnclosedImageLayoutModeChanged(GenericEventArgs<EnclosedImageLayoutMode> e) {
            OnPropertyChanged("EnclosedImageLayoutMode");

            EventHandler<GenericEventArgs<EnclosedImageLayoutMode>> temp = EnclosedImageLayoutModeChanged;
            if(temp != null) {
                temp(this, e);
            }
        }

        #endregion

        #region Duration

        public virtual float Duration {
            get {
                return _duration;
            }
            set {
                if(Equals(_duration, value)) {
                    return;
                }

                using(UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Duration"))) {
                    IsDirty = true;
                    float oldValue = _duration;
                    UndoManager.Add(this, new SimpleAction(delegate {
                        Duration = oldValue;
                    }));
                    _duration = value;
                    OnDurationChanged(new GenericEventArgs<float>(value));
                }
            }
        }

        public event EventHandler<GenericEventArgs<float>> DurationChanged;

        protected virtual void OnDurationChanged(GenericEventArgs<float> e) {
            OnPropertyChanged("Duration");

            var temp = DurationChanged;
            if(temp != null) {
                temp(this, e);
            }
        }

        #endregion

        #region DurationUnits

        public virtual ResourcesDurationUnit DurationUnits {
            get {
                return _durationUnits;
            }
            set {
                if(Object.Equals(_durationUnits, value)) {
                    return;
                }

                using(UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "DurationUnit"))) {
                    IsDirty = true;
                    ResourcesDurationUnit oldValue = _durationUnits;
                    UndoManager.Add(this, new SimpleAction(delegate {
                        DurationUnits = oldValue;
                    }));
                    _durationUnits = value;
                    OnDurationUnitChanged(new GenericEventArgs<ResourcesDurationUnit>(value));
                }
            }
        }

        public event EventHandler<GenericEventArgs<ResourcesDurationUnit>> DurationUnitChanged;

        protected virtual void OnDurationUnitChanged(GenericEventArgs<ResourcesDurationUnit> e) {
            OnPropertyChanged("DurationUnits");

            EventHandler<GenericEventArgs<ResourcesDurationUnit>> temp = DurationUnitChanged;
            if(temp != null) {
                temp(this, e);
            }
        }
        #endregion

        #region ConnectionStyleForChildren

        public virtual ChildrenConnectionStyle ConnectionStyleForChildren {
            get {
                return _connectionStyleForChildren;
            }
            set {
                if(Equals(_connectionStyleForChildren, value)) {
                    return;
                }

                using(UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ConnectionStyleForChildren"))) {
                    IsDirty = true;
                    ChildrenConnectionStyle oldValue = _connectionStyleForChildren;
                    UndoManager.Add(this, new SimpleAction(delegate {
                        ConnectionStyleForChildren = oldValue;
                    }));
                    _connectionStyleForChildren = value;

                    //force all of our children to update their bounds because the ChildrenConnectionStyle could have changed
                    foreach(NMMapBranch b in AllBranches(true)) {
                        if(b.ConnectionGraphic != null && b.ConnectionGraphic.Style == Data.Graphics.ConnectionStyle.NoOverride) {
                            b.ConnectionGraphic.UpdateBounds();
                        }
                    }
                    OnConnectionStyleForChildrenChanged(new GenericEventArgs<ChildrenConnectionStyle>(value));
                }
            }
        }

        public event EventHandler<GenericEventArgs<ChildrenConnectionStyle>> ConnectionStyleForChildrenChanged;

        protected virtual void OnConnectionStyleForChildrenChanged(GenericEventArgs<ChildrenConnectionStyle> e) {
            OnPropertyChanged("ConnectionStyleForChildren");

            EventHandler<GenericEventArgs<ChildrenConnectionStyle>> temp = ConnectionStyleForChildrenChanged;
            if(temp != null) {
                temp(this, e);
            }
        }

        #endregion

        #endregion

        #region IXmlSerializable impl

        public XmlSchema GetSchema() {
            return null;
        }

        public bool IsLoading {
            get {
                if(Map != null && Map.IsLoading) {
                    return true;
                }
                if(Parent != null && Parent.IsLoading) {
                    return true;
                }
                return _isLoading;
            }
            internal set {
                _isLoading = value;
            }
        }

        public void ReadXml(XmlReader reader) {
            _isLoading = true;
            BeginUpdate();
            try {
                XPathDocument doc = new XPathDocument(reader);
                XPathNavigator nav = doc.CreateNavigator();
                XPathNavigator tmp = null;

                //main graphic
                tmp = nav.SelectSingleNode("NMMapBranch/mainGraphic/NMGraphic");
                if(tmp != null) {
                    NMGraphic g = NMGraphic.InitFromXml(tmp.ReadSubtree());
                    MainGraphic = g;
                }

                //enclosed image
                tmp = nav.SelectSingleNode("NMMapBranch/enclosedImage/NMGraphic");
                if(tmp != null) {
                    NMGraphic g = NMGraphic.InitFromXml(tmp.ReadSubtree());
                    if(g != null && g is Data.Graphics.NMImage) {
                        EnclosedImage = g as Data.Graphics.NMImage;
                    }
                }

                //attached graphics
                foreach(XPathNavigator nv in nav.Select(
                                                 "NMMapBranch/linkedGraphics/linkedGraphic/NMGraphic")) {
                    if(nv != null) {
                        NMGraphic g = NMGraphic.InitFromXml(nv.ReadSubtree());
                        if(g != null) {
                            AttachedGraphics.Add(g);
                        }
                    }
                }

                //enclosed textarea
                tmp = nav.SelectSingleNode("NMMapBranch/enclosedTextArea/NMGraphic");
                if(tmp != null) {
                    Data.Graphics.NMTextArea g =
                        (Data.Graphics.NMTextArea)NMGraphic.InitFromXml(tmp.ReadSubtree());
                    EnclosedTextArea = g;
                }

                tmp = nav.SelectSingleNode("NMMapBranch/enclosedImageLayoutMode");
                if(tmp != null) {
                    EnclosedImageLayoutMode = NMXmlHelper.EnumReader<EnclosedImageLayoutMode>.Read(tmp.ValueAsInt);
                }

                foreach(XPathNavigator nv in nav.Select(
                                                 "NMMapBranch/otherEnclosedGraphics/otherEnclosedGraphic/NMEnclosedGraphic")) {
                    if(nv != null) {
                        NMEnclosedGraphic g = new NMEnclosedGraphic();
                        g.ReadXml(nv.ReadSubtree());
                        g.Graphic.Branch = this;
                        EnclosedGraphics.Add(g);
                    }
                }

                //branchnumber should be read before anything that can add overrides
                tmp = nav.SelectSingleNode("NMMapBranch/branchNumber");
                if(tmp != null) {
                    BranchNumber = tmp.ValueAsInt;
                }

                //connection graphic
                tmp = nav.SelectSingleNode("NMMapBranch/connectionGraphic/NMGraphic");
                if(tmp != null) {
                    NMGraphic g = NMGraphic.InitFromXml(tmp.ReadSubtree());
                    if(g != null && g is Data.Graphics.ConnectionGraphic) {
                        g.Branch = this;
                        ConnectionGraphic = g as Data.Graphics.ConnectionGraphic;
                    }
                }

                //branch notes
                foreach(XPathNavigator nv in
                    nav.Select("NMMapBranch/attachedTextArray/item/NMAttachedText")) {
                    NMAttachedText g = new NMAttachedText();
                    g.ReadXml(nv.ReadSubtree());
                    BranchNotes.Add(g);
                }

                //children
                foreach(XPathNavigator nv in
                        nav.Select("NMMapBranch/children/NMMapBranch")) {
                    if(nv != null) {
                        NMMapBranch b = new NMMapBranch();
                        b.ReadXml(nv.ReadSubtree());
                        Children.Add(b);
                    }
                }

                //refresh our outline numbers now that the children are added
                RefreshOutlineNumbers();

                //textMaxWidthSet
                tmp = nav.SelectSingleNode("NMMapBranch/textMaxWidthSet");
                if(tmp != null) {
                    TextMaxWidthSet = NMXmlHelper.ReadBoolean(tmp.ReadSubtree());
                }

                //max text width
                tmp = nav.SelectSingleNode("NMMapBranch/textMaxWidth");
                if(tmp != null) {
                    TextMaxWidth = (float)tmp.ValueAsDouble;
                }

                //hyperlinks
                foreach(XPathNavigator nv in
                        nav.Select("NMMapBranch/hyperlinks/hyperlink")) {
                    if(nv != null) {
                        NMHyperlink h = new NMHyperlink();
                        h.ReadXml(nv);
                        Hyperlinks.Add(h);
                    }
                }

                //childrenHidden
                tmp = nav.SelectSingleNode("NMMapBranch/childrenHidden");
                if(tmp != null) {
                    ChildrenHidden = NMXmlHelper.ReadBoolean(tmp.ReadSubtree());
                }

                //screenWriterText
                tmp = nav.SelectSingleNode("NMMapBranch/screenWriterText");
                if(tmp != null) {
                    ScreenwriterText = new NMRichText(this,
                        ScreenWriterXml.FromXmlString(tmp.Value));
                }

                //currentDisplay
                tmp = nav.SelectSingleNode("NMMapBranch/currentDisplay");
                if(tmp != null) {
                    CurrentDisplay = tmp.ValueAsInt;
                }

                //printScreenWriterText
                tmp = nav.SelectSingleNode("NMMapBranch/printScreenWriterText");
                if(tmp != null) {
                    PrintScreenWriterText = NMXmlHelper.ReadBoolean(tmp.ReadSubtree());
                }

                //text position
                tmp = nav.SelectSingleNode("NMMapBranch/textRelativePosition");
                if(tmp != null) {
                    TextRelativePosition = NMXmlHelper.EnumReader<TextRelativePosition>.Read(tmp.ValueAsInt);
                }

                //expandedInOutlineView
                tmp = nav.SelectSingleNode("NMMapBranch/expandedInOutlineView");
                if(tmp != null) {
                    ExpandedInOutlineView = NMXmlHelper.ReadBoolean(tmp.ReadSubtree());
                }

                //hasBoundary
                tmp = nav.SelectSingleNode("NMMapBranch/hasBoundary");
                if(tmp != null) {
                    HasBoundary = NMXmlHelper.ReadBoolean(tmp.ReadSubtree());
                }

                //boundaryLineColor
                tmp = nav.SelectSingleNode("NMMapBranch/boundaryLineColor");
                if(tmp != null) {
                    _boundarySettings.LineColor = NMXmlHelper.ReadColorElement(tmp.ReadSubtree());
                }

                //boundaryFillColor
                tmp = nav.SelectSingleNode("NMMapBranch/boundaryFillColor");
                if(tmp != null) {
                    _boundarySettings.FillColor = NMXmlHelper.ReadColorElement(tmp.ReadSubtree());
                }

                //boundaryLineStyle
                tmp = nav.SelectSingleNode("NMMapBranch/boundaryLineStyle");
                if(tmp != null) {
                    _boundarySettings.LineStyle = NMXmlHelper.EnumReader<Data.Graphics.LineStyle>.Read(tmp.ValueAsInt);
                }

                //boundaryLineWidth
                tmp = nav.SelectSingleNode("NMMapBranch/boundaryLineWidth");
                if(tmp != null) {
                    _boundarySettings.LineWidth = (float)tmp.ValueAsDouble;
                }

                //boundaryCurveRadius
                tmp = nav.SelectSingleNode("NMMapBranch/boundaryCurveRadius");
                if(tmp != null) {
                    _boundarySettings.CurveRadius = (float)tmp.ValueAsDouble;
                }

                //boundaryCornerStyle
                tmp = nav.SelectSingleNode("NMMapBranch/boundaryCornerStyle");
                if(tmp != null) {
                    _boundarySettings.CornerStyle = NMXmlHelper.EnumReader<CornerStyle>.Read(tmp.ValueAsInt);
                }

                //boundaryMargin
                tmp = nav.SelectSingleNode("NMMapBranch/boundaryMargin");
                if(tmp != null) {
                    _boundarySettings.Margin = (float)tmp.ValueAsDouble;
                }

                //boundaryInheritsLineColor
                tmp = nav.SelectSingleNode("NMMapBranch/boundaryInheritsLineColor");
                if(tmp != null) {
                    _boundarySettings.InheritsLineColor = NMXmlHelper.ReadBoolean(tmp.ReadSubtree());
                }

                //boundaryDrawsFill
                tmp = nav.SelectSingleNode("NMMapBranch/boundaryDrawsFill");
                if(tmp != null) {
                    _boundarySettings.DrawsFill = NMXmlHelper.ReadBoolean(tmp.ReadSubtree());
                }

                //boundaryDrawsLine
                tmp = nav.SelectSingleNode("NMMapBranch/boundaryDrawsLine");
                if(tmp != null) {
                    _boundarySettings.DrawsLine = NMXmlHelper.ReadBoolean(tmp.ReadSubtree());
                }

                //showChildrenOutlineNumbers
                tmp = nav.SelectSingleNode("NMMapBranch/showChildrenOutlineNumbers");
                if(tmp != null) {
                    ShowChildrenOutlineNumbers = NMXmlHelper.ReadBoolean(tmp.ReadSubtree());
                }

                //resetChildrenOutlineNumbers
                tmp = nav.SelectSingleNode("NMMapBranch/resetChildrenOutlineNumbers");
                if(tmp != null) {
                    ResetChildrenOutlineNumbers = NMXmlHelper.ReadBoolean(tmp.ReadSubtree());
                }

                //ChildrenOutlineNumberFormatOverride
                foreach(XPathNavigator nv in
                        nav.Select("/NMMapBranch/ChildrenOutlineNumberFormatOverride/string")) {
                    string s = nv.Value;

                    if(OutlineFormatEnumHelper.Instance.IsDefined(s)) {
                        ChildrenOutlineNumberFormatOverride.Add(
                            OutlineFormatEnumHelper.Instance.FromString(s));
                    } else {
                        Logger.Shared.Log(LogSeverity.Warning,
                            string.Format("OutlineFormat value was not recognized: {0}", s));
                    }
                }

                //showCheckBox
                tmp = nav.SelectSingleNode("NMMapBranch/showCheckBox");
                if(tmp != null) {
                    ShowCheckBox = NMXmlHelper.ReadBoolean(tmp.ReadSubtree());
                }

                //checkBoxState
                tmp = nav.SelectSingleNode("NMMapBranch/checkBoxState");
                if(tmp != null) {
                    CheckBoxState = CheckStateEnumHelper.FromValue(tmp.ValueAsInt);
                }

                //priority
                tmp = nav.SelectSingleNode("NMMapBranch/priority");
                if(tmp != null) {
                    Priority = tmp.ValueAsInt;
                }

                //startDate
                tmp = nav.SelectSingleNode("NMMapBranch/startDate");
                if(tmp != null) {
                    DateTime? d = NMXmlHelper.ReadElementAsNSCalendarDate(tmp.ReadSubtree());
                    if(d != null) {
                        StartDate = (DateTime)d;
                    }
                }

                //endDate
                tmp = nav.SelectSingleNode("NMMapBranch/endDate");
                if(tmp != null) {
                    DateTime? d = NMXmlHelper.ReadElementAsNSCalendarDate(tmp.ReadSubtree());
                    if(d != null) {
                        EndDate = (DateTime)d;
                    }
                }

                //percentageComplete
                tmp = nav.SelectSingleNode("NMMapBranch/percentageComplete");
                if(tmp != null) {
                    PercentageComplete = (float)tmp.ValueAsDouble;
                }

                //resourcesAllocated
                foreach(XPathNavigator nv in
                        nav.Select("NMMapBranch/resourcesAllocated/string")) {
                    AllocatedResourcesIdentifiers.Add(nv.Value);
                }

                //duration
                tmp = nav.SelectSingleNode("NMMapBranch/duration");
                if(tmp != null) {
                    Duration = (float)tmp.ValueAsDouble;
                }

                //durationUnits
                tmp = nav.SelectSingleNode("NMMapBranch/durationUnits");
                if(tmp != null) {
                    int x = tmp.ValueAsInt;
                    if(x == 0) {
                        DurationUnits = ResourcesDurationUnit.Days;
                    } else {
                        DurationUnits = NMXmlHelper.EnumReader<ResourcesDurationUnit>.Read(x);
                    }
                }

                //childrenConnectionStyle
                tmp = nav.SelectSingleNode("NMMapBranch/childrenConnectionStyle");
                if(tmp != null) {
                    int x = tmp.ValueAsInt;
                    if(x == 0) {
                        ConnectionStyleForChildren = ChildrenConnectionStyle.Curve;
                    } else {
                        ConnectionStyleForChildren = NMXmlHelper.EnumReader<ChildrenConnectionStyle>.Read(x);
                    }
                }

                //additionalData
                tmp = nav.SelectSingleNode("NMMapBranch/additionalData");
                if(tmp != null) {
                    NMXmlHelper.FillDictionaryFromNSDictionaryNode(AdditionalData.Data, tmp.ReadSubtree(), this);
                }

            }
            finally {
                _isLoading = false;
                EndUpdate();
            }
        }

        #endregion
    }
}
