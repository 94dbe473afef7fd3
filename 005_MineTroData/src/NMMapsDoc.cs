/*
 * Holds a whole multi-map document: its maps, shared resources, metadata and document-wide
 * defaults, and loads it from and saves it to XML held in a package. Most settings share one
 * setter pattern. An equal value returns at once; otherwise the setter opens an undo group, marks
 * the document dirty, records an action that assigns the old value back through the same setter,
 * stores the value and raises a change event, and some then resize or relayout every map. The map
 * and resource collections carry hooks that assign ownership, forward child dirty flags and mark
 * the document dirty on any list change. Construction and loading both end by clearing the dirty
 * flag and the undo history, because the setters they run record undo steps along the way.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml;
using MineTro;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;
using MineTro.Common;
using MineTro.Data.Collections;
using MineTro.Data.Graphics;
using MineTro.Data.Resources;
using MineTro.Data.Utils;
using MineTro.Search;
using Keys=System.Windows.Forms.Keys;


namespace MineTro.Data
{
    /// <summary>
    /// Document root and undo source for everything it owns. Collections built here receive this
    /// object as owner, and several handlers push document-wide changes down to each map in Maps.
    /// </summary>
    public class NMMapsDoc : NMMapBase, ICommonDataObject, IUndoSource, IDisposable, IFilter, IXmlSerializable
    {
        /// <summary>
        /// Created lazily by the PrintSetupDictionary getter and null until that getter is first
        /// read.
        /// </summary>
        PrintDictionary _printDictionary;
        /// <summary>
        /// Raised by OnPrintSetupDictionaryUpdated after every map canvas has been refreshed,
        /// inside the same undo group as that refresh.
        /// </summary>
        public event EventHandler PrintSetupDictionaryUpdated;

        /// <summary>
        /// Wires the collection hooks first and then copies user preferences into the document.
        /// Many of the assignments below go through setters that record undo steps and mark the
        /// document dirty, so the last two statements reset both; a new document starts clean, with
        /// nothing to undo.
        /// </summary>
        public NMMapsDoc() : base(false)
        {
            _resources = new CommonDataObjectCollection<NMResource>(this);
            _resources.AllowDuplicates = false;
            _keywords = new UndoAbleList<string>(this);
            _outlineFormatSettings = new UndoAbleList<OutlineFormat>(this);
            // The shared _list_Changing handler marks the document dirty whenever resources,
            // keywords or outline formats change.
            _resources.ListChanging += _list_Changing;
            _keywords.ListChanging += _list_Changing;
            _outlineFormatSettings.ListChanging += _list_Changing;
            // When the document's outline formats change, maps that have no formats of their own
            // get their outline numbers refreshed.
            _outlineFormatSettings.ListChanged += _outlineFormatSettings_ListChanged;
            _resources.ItemAdded += _resources_ItemAdded;
            _resources.ItemRemoved += _resources_ItemRemoved;
            // Assigned before the property setters below run, because each of them opens groups on
            // this manager and records actions in it.
            UndoManager = new UndoManager();
            Package = new NMDocumentPackage();
            _defaultBoundarySettings = new BoundarySettings();
            _defaultBoundarySettings.BaseObject = this;
            // These six view-setting events all lead to OnViewSettingsChanged. They are hooked
            // before the assignments below, so any assignment that actually changes a value also
            // notifies the maps and the ViewSettingsChanged listeners.
            HidePercentCompleteChanged += NMMapsDoc_ViewSettingChanged;
            HidePrioritiesChanged += NMMapsDoc_ViewSettingChanged;
            HideSWTextIndicatorsChanged += NMMapsDoc_ViewSettingChanged;
            ShowPageFramesChanged += NMMapsDoc_ViewSettingChanged;
            DisplayingOutlineNumbersChanged += NMMapsDoc_ViewSettingChanged;
            DisplayingBoundariesChanged += NMMapsDoc_ViewSettingChanged;
            Creator = NMPreferences.Instance.Creator;
            Organization = NMPreferences.Instance.Organization;
            // LastSaveDate stays at DateTime.MinValue until the first save, when Save(Stream) sets
            // it to the current time.
            CreationDate = DateTime.Now;
            LastSaveDate = DateTime.MinValue;
            Comments = null;
            this.BranchOrderingMode = NMPreferences.Instance.BranchOrderingMode;
            this.GraphicColoringMode = NMPreferences.Instance.ColoringMode;
            DisplayingOutlineNumbers = NMPreferences.Instance.DisplayingOutlineNumbers;
            OutlineNumbersToLevel = NMPreferences.Instance.OutlineNumbersToLevel;
            // A preference value of -1 is turned into 0 for the document; every other value is
            // copied unchanged.
            if (OutlineNumbersToLevel == -1)
                OutlineNumbersToLevel = 0;
            // The list is emptied before the preference formats are added, so the document ends up
            // with exactly those formats and no leftovers.
            OutlineFormatSettings.Clear();
            OutlineFormatSettings.AddRange(NMPreferences.Instance.OutlineFormat);
            OutlineFont = NMPreferences.Instance.OutlineNumberFont;
            ChildOutlineNumberingTopDown = NMPreferences.Instance.ChildOutlineNumberingTopDown;
            TextMaxWidthSet = NMPreferences.Instance.TextMaxWidthSet;
            TextMaxWidth = NMPreferences.Instance.TextMaxWidth;
            DefaultFillColor = NMPreferences.Instance.FillColor;
            DefaultStrokeColor = NMPreferences.Instance.LineColor;
            FirstLevelSpacing = NMPreferences.Instance.BranchSpacingFirstLevel;
            InterChildSpacing = NMPreferences.Instance.BranchSpacingBetweenChildren;
            RepelDistance = NMPreferences.Instance.BranchRepelDistance;
            ContinuousSpellCheck = NMPreferences.Instance.ContinuousSpellCheck;
            // Set explicitly to true instead of being copied from preferences. The backing field
            // also starts as true, so this assignment raises no change event.
            DisplayingBoundaries = true;
            RainbowSaturation = NMPreferences.Instance.RainbowSaturation;
            RainbowAngle = NMPreferences.Instance.RainbowAngle;
            this.LayoutAssistanceMode = NMPreferences.Instance.LayoutAssistanceMode;
            ShowPageFrames = NMPreferences.Instance.ShowPageFrames;
            GraphicClassIdentifier = NMPreferences.Instance.BranchType;
            AttachedGraphicClassIdentifier = NMPreferences.Instance.AttachedGraphicType;
            // Boundary defaults are copied one field at a time onto the settings object created
            // above, whose BaseObject is this document.
            _defaultBoundarySettings.LineColor = NMPreferences.Instance.BoundaryDefaultLineColor;
            _defaultBoundarySettings.FillColor = NMPreferences.Instance.BoundaryDefaultFillColor;
            _defaultBoundarySettings.LineStyle = NMPreferences.Instance.BoundaryDefaultLineStyle;
            _defaultBoundarySettings.LineWidth = NMPreferences.Instance.BoundaryDefaultLineWidth;
            _defaultBoundarySettings.CurveRadius = NMPreferences.Instance.BoundaryDefaultCurveRadius;
            _defaultBoundarySettings.CornerStyle = NMPreferences.Instance.BoundaryDefaultCornerStyle;
            _defaultBoundarySettings.Margin = NMPreferences.Instance.BoundaryDefaultMargin;
            _defaultBoundarySettings.InheritsLineColor = NMPreferences.Instance.BoundaryDefaultInheritsLineColor;
            _defaultBoundarySettings.DrawsFill = NMPreferences.Instance.BoundaryDefaultDrawsFill;
            _defaultBoundarySettings.DrawsLine = NMPreferences.Instance.BoundaryDefaultDrawsLine;
            OutlineFormatSettings.Clear();
            OutlineFormatSettings.AddRange(NMPreferences.Instance.OutlineFormat);
            // Reading the property for the first time builds the print dictionary from the
            // preference copy and hooks its Updated event.
            PrintSetupDictionary.PrintMap = true;
            // Clears the dirty flags of the document, its resources and its maps, then drops the
            // undo steps that the setters above recorded.
            IsDirty = false;
            UndoManager.Clear();
        }

        /// <summary>
        /// Builds a document that holds one default map and returns it clean. AddDefaultMap records
        /// an undo group and marks the document dirty through the maps list, so both are reset
        /// before returning.
        /// </summary>
        public static NMMapsDoc CreateDefaultDocument()
        {
            var doc = new NMMapsDoc();
            doc.AddDefaultMap();
            doc.IsDirty = false;
            doc.UndoManager.Clear();
            return doc;
        }

        /// <summary>
        /// Creates a map whose root branch holds the localized title, centres the root on the map
        /// canvas, applies the theme style and adds the map to Maps inside one undo group. Example:
        /// on a 1000 x 800 canvas, a 200 x 50 root gets the location (500 - 100, 400 - 25) = (400,
        /// 375).
        /// </summary>
        public NMMap AddDefaultMap()
        {
            NMMap map = new NMMap();
            NMMapBranch root = new NMMapBranch(new NMRectangle());
            root.EnclosedTextArea.Text.Text.Append(MsgStr.MindMap_Title);
            // Runs after the title text is appended and before BranchSize is read for the centring
            // below.
            root.InitializeText(0);
            root.BranchLocation = new PointF((map.CanvasSize.Width/2f) - (root.BranchSize.Width/2f),
                                             (map.CanvasSize.Height/2f) - (root.BranchSize.Height/2f));
            map.Root = root;
            map.ResetToThemeStyle(root);
            map.IsDefault = true;
            // Adding the map runs _maps_ItemAdding, which rejects a map that already has a
            // Document, and then _maps_ItemAdded, which points map.Document at this document.
            using (UndoManager.BeginGroup(this, MsgStr.Map))
            {
                Maps.Add(map);
                map.UpdateCanvas();
                // Set again after the add and the canvas update, so the map leaves this method
                // flagged as default.
                map.IsDefault = true;
            }
            return map;
        }

        #region TextExport

        /// <summary>
        /// Builds a new text document holding the export of every map; AppendTextDocument controls
        /// the layout.
        /// </summary>
        public PowerGui.Text.Document ToTextDocument(TextExportOption o)
        {
            PowerGui.Text.Document doc = new PowerGui.Text.Document();
            AppendTextDocument(o, doc);
            return doc;
        }

        /// <summary>
        /// Appends each map in list order, followed by two newlines, including after the last map.
        /// With no maps, the target document is left unchanged.
        /// </summary>
        public void AppendTextDocument(TextExportOption o, PowerGui.Text.Document doc)
        {
            foreach (NMMap map in Maps)
            {
                map.AppendTextDocument(o, doc);
                doc.Append("\n\n");
            }
        }

        #endregion

        #region PrintSetupDictionary

        /// <summary>
        /// Creates the dictionary lazily on first read, seeded from the preference print setup and
        /// from this document. Later reads return the same instance, so handlers hooked here are
        /// attached only once.
        /// </summary>
        public PrintDictionary PrintSetupDictionary
        {
            get
            {
                if (_printDictionary == null)
                {
                    _printDictionary = new PrintDictionary(NMPreferences.Instance.PrintSetupDictionary, this);
                    // Every Updated notification from the dictionary leads to
                    // OnPrintSetupDictionaryUpdated.
                    _printDictionary.Updated += delegate
                    {
                        OnPrintSetupDictionaryUpdated();
                    };
                }
                return _printDictionary;
            }
        }

        /// <summary>
        /// Refreshes every map canvas and then raises PrintSetupDictionaryUpdated, all inside one
        /// undo group named after the dictionary. Undo steps recorded by the canvas updates and by
        /// event handlers therefore fall under that single entry.
        /// </summary>
        void OnPrintSetupDictionaryUpdated()
        {
            using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "PrintDictionary")))
            {
                foreach (NMMap map in Maps)
                {
                    map.UpdateCanvas();
                }
                if (PrintSetupDictionaryUpdated != null)
                    PrintSetupDictionaryUpdated(this, EventArgs.Empty);
            }
        }

        #endregion

        #region LayoutEngine
        /// <summary>
        /// Null means the document has no engine of its own and falls back to the preference
        /// engine.
        /// </summary>
        NMLayoutEngine _layoutEngine;

        public NMLayoutEngine LayoutEngine
        {
            get
            {
                if (_layoutEngine != null)
                    return _layoutEngine;
                return NMPreferences.Instance.LayoutEngine;
            }
            // The setter compares against the stored field, not the getter, so assigning the
            // preference engine while no engine is stored still stores it and relayouts. The undo
            // action restores the previous field value, which may be null and then sends the
            // document back to the preference engine. The change and the relayout share one
            // Layouting group.
            set
            {
                if (_layoutEngine == value)
                    return;
                using (UndoManager.BeginGroup(this, MsgStr.Layouting))
                {
                    NMLayoutEngine oldValue = _layoutEngine;
                    _layoutEngine = value;
                    UndoManager.Add(this, new SimpleAction(delegate()
                                                               {
                                                                   this.LayoutEngine = oldValue;
                                                               }));
                    Layout();
                }
            }
        }

        /// <summary>
        /// Lays out every map under one Layouting undo group, so the per-map layout steps are
        /// grouped together.
        /// </summary>
        public void Layout()
        {
            using(UndoManager.BeginGroup(this, MsgStr.Layouting))
            {
                foreach (NMMap map in Maps)
                {
                    map.Layout();
                }
            }
        }

        #endregion

        #region Creator
        /// <summary>
        /// Backing store for Creator; the constructor fills it from preferences, and loading
        /// overwrites it only when the file has a creator element.
        /// </summary>
        string _creator;

        /// <summary>
        /// object.Equals treats two nulls as equal, so setting null over null records nothing. The
        /// undo action assigns through this public setter, so undoing also marks the document dirty
        /// and raises CreatorChanged again. Organization and Comments behave the same way.
        /// </summary>
        public virtual string Creator
        {
            get { return _creator; }
            set
            {
                if (object.Equals(_creator, value))
                    return;
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Creator")))
                {
                    IsDirty = true;
                    string oldValue = _creator;
                    UndoManager.Add(this, new SimpleAction(delegate { Creator = oldValue; }));
                    _creator = value;
                    OnCreatorChanged(new GenericEventArgs<string>(value));
                }
            }
        }

        /// <summary>
        /// Called inside the setter's undo group, so any undo steps that handlers record join that
        /// group.
        /// </summary>
        protected virtual void OnCreatorChanged(GenericEventArgs<string> e)
        {
            if (CreatorChanged != null)
                CreatorChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<string>> CreatorChanged;

        #endregion

        #region Organization
        /// <summary>
        /// Backing store for Organization; like Creator, it is omitted from XML when null or empty.
        /// </summary>
        string _organization;

        /// <summary>
        /// Follows the same equality check, undo recording and dirty marking as Creator.
        /// </summary>
        public virtual string Organization
        {
            get { return _organization; }
            set
            {
                if (object.Equals(_organization, value))
                    return;
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Organization")))
                {
                    IsDirty = true;
                    string oldValue = _organization;
                    UndoManager.Add(this, new SimpleAction(delegate { Organization = oldValue; }));
                    _organization = value;
                    OnOrganizationChanged(new GenericEventArgs<string>(value));
                }
            }
        }

        protected virtual void OnOrganizationChanged(GenericEventArgs<string> e)
        {
            if (OrganizationChanged != null)
                OrganizationChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<string>> OrganizationChanged;

        #endregion

        #region Keywords

        /// <summary>
        /// Undo-able list owned by this document. Changes mark the document dirty through
        /// _list_Changing, and loading appends to it instead of replacing its contents.
        /// </summary>
        UndoAbleList<string> _keywords;

        public UndoAbleList<string> Keywords
        {
            get { return _keywords; }
        }

        #endregion

        #region Comments
        string _comments;

        /// <summary>
        /// Unlike Creator and Organization, Comments is written to XML on every save, even when
        /// null or empty.
        /// </summary>
        public virtual string Comments
        {
            get { return _comments; }
            set
            {
                if (object.Equals(_comments, value))
                    return;
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Comments")))
                {
                    IsDirty = true;
                    string oldValue = _comments;
                    UndoManager.Add(this, new SimpleAction(delegate { Comments = oldValue; }));
                    _comments = value;
                    OnCommentsChanged(new GenericEventArgs<string>(value));
                }
            }
        }

        protected virtual void OnCommentsChanged(GenericEventArgs<string> e)
        {
            if (CommentsChanged != null)
                CommentsChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<string>> CommentsChanged;

        #endregion

        #region CreationDate
        DateTime _creationDate;

        /// <summary>
        /// The private setter is used only by the constructor and by loading; it records no undo
        /// step and does not mark the document dirty.
        /// </summary>
        public DateTime CreationDate
        {
            get { return _creationDate; }
            private set { _creationDate = value; }
        }

        #endregion

        #region LastSaveDate
        DateTime _lastSaveDate;

        /// <summary>
        /// Stays at DateTime.MinValue for a document that has never been saved; Save(Stream) sets
        /// it before writing, so the file carries the new time.
        /// </summary>
        public DateTime LastSaveDate
        {
            get { return _lastSaveDate; }
            private set { _lastSaveDate = value; }
        }

        #endregion

        #region RevisionNumber
        int _revisionNumber;

        /// <summary>
        /// Save(Stream) adds one before writing, so a document loaded with revision 4 is written
        /// out as 5.
        /// </summary>
        public int RevisionNumber
        {
            get { return _revisionNumber; }
            private set { _revisionNumber = value; }
        }

        #endregion

        #region Metadata

        /// <summary>
        /// Reads all the metadata elements from the given XML node.
        /// </summary>
        void ReadMetadataFromXml(XPathNavigator navigator)
        {
            XPathNavigator node;
            // Paths are absolute from the document root, and every element is optional; a missing
            // element leaves the constructor's value in place. Assignments go through the public
            // setters, so they record undo steps that ReadXml clears at the end.
            node = navigator.SelectSingleNode("/NMMapsDoc/creator");
            if (node != null)
                this.Creator = node.Value;
            node = navigator.SelectSingleNode("/NMMapsDoc/organization");
            if (node != null)
                this.Organization = node.Value;
            // Keyword strings are appended to the existing list and empty ones are skipped, so
            // keywords already present are kept alongside the loaded ones.
            foreach (XPathNavigator nd in navigator.Select("/NMMapsDoc/keywords/string"))
            {
                string key = nd.Value;
                if (!string.IsNullOrEmpty(key))
                {
                    Keywords.Add(key);
                }
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/comments");
            if (node != null)
                this.Comments = node.Value;            
            node = navigator.SelectSingleNode("/NMMapsDoc/creationDate");
            if (node != null)
            {
                // A null result from the date helper leaves the current value, so a document with
                // an unreadable creation date keeps the time at which it was constructed.
                DateTime? dt = NMXmlHelper.ReadElementAsNSCalendarDate(node.ReadSubtree(), true);
                if (dt.HasValue)
                    this.CreationDate = dt.Value;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/lastSaveDate");
            if (node != null)
            {
                DateTime? dt = NMXmlHelper.ReadElementAsNSCalendarDate(node.ReadSubtree(), true);
                if (dt.HasValue)
                    this.LastSaveDate = dt.Value;
            }
            // ValueAsInt needs integer text; anything else makes XPathNavigator throw, and the
            // exception leaves this method.
            node = navigator.SelectSingleNode("/NMMapsDoc/revisionNumber");
            if (node != null)
                this.RevisionNumber = node.ValueAsInt;
        }

        /// <summary>
        /// Writes the elements that ReadMetadataFromXml reads, as children of the current element.
        /// The reader looks for them directly under the NMMapsDoc root, so the caller must write
        /// them at that level.
        /// </summary>
        void WriteMetadataToXml(XmlWriter writer)
        {
            // Creator and organization are omitted when null or empty. On reading, the
            // constructor's preference values then stay in place.
            if (!string.IsNullOrEmpty(Creator))
                NMXmlHelper.WriteString(writer, "creator", Creator);
            if (!string.IsNullOrEmpty(Organization))
                NMXmlHelper.WriteString(writer, "organization", Organization);
            // The keywords element is written only when the list has entries, and empty entries
            // are skipped inside it. A list holding only empty strings therefore yields an empty
            // keywords element.
            if (Keywords.Count > 0)
            {
                writer.WriteStartElement("keywords");
                foreach (string keyword in Keywords)
                {
                    if (!string.IsNullOrEmpty(keyword))
                        NMXmlHelper.WriteString(writer, "string", keyword);
                }
                writer.WriteEndElement();
            }
            // Comments, both dates and the revision number are written every time; the dates use
            // the NSCalendarDate form that the reader parses back.
            NMXmlHelper.WriteString(writer, "comments", this.Comments);
            NMXmlHelper.WriteNSCalendarDate(writer, "creationDate", this.CreationDate);
            NMXmlHelper.WriteNSCalendarDate(writer, "lastSaveDate", this.LastSaveDate);
            NMXmlHelper.WriteString(writer, "revisionNumber", this.RevisionNumber.ToString());
        }

        #endregion

        #region ProgramInformation
        /// <summary>
        /// Filled at construction from EditorInformation.CreateInstance; ReadXml then overwrites
        /// its application and platform parts in place when the file has them.
        /// </summary>
        EditorInformation _createdWith = EditorInformation.CreateInstance();

        public EditorInformation CreatedWith
        {
            get { return _createdWith; }
            private set { _createdWith = value; }
        }

        /// <summary>
        /// Null until a loaded file provides lastSavedWith data or a save sets it. WriteXml omits
        /// the element while it is null.
        /// </summary>
        EditorInformation _lastSavedWith;

        public EditorInformation LastSavedWith
        {
            get { return _lastSavedWith; }
            private set { _lastSavedWith = value; }
        }

        #endregion

        #region Filename
        string _fileName;

        /// <summary>
        /// Stored exactly as given. Save can set it, WriteMiscDataToXml writes it, and Name falls
        /// back to it when no explicit name is set.
        /// </summary>
        public string Filename
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value; 
            }
        }

        #endregion

        #region CurrentMapNumber
        /// <summary>
        /// Can point past the end after maps are removed; the getter clamps it on read.
        /// </summary>
        int _currentMapNumber;

        /// <summary>
        /// The getter clamps a stale index. With 3 maps and a stored 5, it becomes 2 and
        /// CurrentMapNumberChanged is raised, without any undo step or dirty marking. With no maps
        /// it becomes -1 and stays there. The private setter follows the undo pattern and is
        /// reached only from SelectMap and from loading.
        /// </summary>
        public virtual int CurrentMapNumber
        {
            get
            {
                if( _currentMapNumber >= Maps.Count)
                {
                    _currentMapNumber = Maps.Count - 1;
                    OnCurrentMapNumberChanged(new GenericEventArgs<int>(_currentMapNumber));
                }
                            
                return _currentMapNumber;
            }
            private set
            {            
                if (object.Equals(_currentMapNumber, value))
                    return;
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "CurrentMapNumber")))
                {
                    IsDirty = true;
                    int oldValue = _currentMapNumber;
                    UndoManager.Add(this, new SimpleAction(delegate { CurrentMapNumber = oldValue; }));
                    _currentMapNumber = value;
                    OnCurrentMapNumberChanged(new GenericEventArgs<int>(value));
                }
            }
        }

        /// <summary>
        /// Raised both by the setter and by the clamping in the getter, so handlers may run during
        /// what looks like a plain read.
        /// </summary>
        protected virtual void OnCurrentMapNumberChanged(GenericEventArgs<int> e)
        {
            if (CurrentMapNumberChanged != null)
                CurrentMapNumberChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<int>> CurrentMapNumberChanged;

        #endregion
  
        /// <summary>
        /// Makes the given NMMap the current map if it belongs to this document.
        /// </summary>        
        public void SelectMap(NMMap map)
        {
            // A map that is not in this document is ignored and the current number stays as it
            // was; otherwise the map's index becomes current.
            if (Maps.Contains(map))
                CurrentMapNumber = Maps.IndexOf(map);
        }

        #region DisplayingBoundaries
        /// <summary>
        /// Starts as true, matching the constructor's assignment, so that assignment raises no
        /// event.
        /// </summary>
        bool _displayingBoundaries = true;

        /// <summary>
        /// Hooked in the constructor to the view-settings path, so a change here also notifies
        /// every map.
        /// </summary>
        public virtual bool DisplayingBoundaries
        {
            get
            {
                return _displayingBoundaries;
            }
            set
            {            
                if (object.Equals(_displayingBoundaries, value))
                    return;
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "DisplayingBoundaries")))
                {
                    IsDirty = true;
                    bool oldValue = _displayingBoundaries;
                    UndoManager.Add(this, new SimpleAction(delegate { DisplayingBoundaries = oldValue; }));
                    _displayingBoundaries = value;
                    OnDisplayingBoundariesChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnDisplayingBoundariesChanged(GenericEventArgs<bool> e)
        {
            if (DisplayingBoundariesChanged != null)
                DisplayingBoundariesChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> DisplayingBoundariesChanged;

        #endregion

        #region OutlineFormatSettings
        UndoAbleList<OutlineFormat> _outlineFormatSettings;

        /// <summary>
        /// Returns the list built in the constructor; if the field is null, the getter creates a
        /// new list with this document as owner.
        /// </summary>
        public UndoAbleList<OutlineFormat> OutlineFormatSettings
        {
            get
            {
                if(_outlineFormatSettings == null)
                    _outlineFormatSettings = new UndoAbleList<OutlineFormat>(this);
                return _outlineFormatSettings;
            }
        }

        /// <summary>
        /// Only maps whose own OutlineFormatSettings list is empty are refreshed. In each of them,
        /// every child of the root is asked to refresh its outline numbers, while maps that keep
        /// their own formats are left alone.
        /// </summary>
        void _outlineFormatSettings_ListChanged(object sender, EventArgs e)
        {
            foreach (NMMap map in Maps)
            {
                if (map.OutlineFormatSettings.Count == 0)
                {
                    foreach (NMMapBranch branch in map.Root.Children)
                    {
                        branch.RefreshOutlineNumbers();
                    }
                }
            }
        }

        #endregion

        #region OutlineFont
        Font _outlineFont;

        /// <summary>
        /// Unlike the other settings, change notification here uses the routed event registered as
        /// OutlineFontChangedEvent, and handlers receive both the old font and the new one.
        /// </summary>
        public virtual Font OutlineFont
        {
            get
            {
                return _outlineFont;
            }
            set
            {
                if (object.Equals(_outlineFont, value))
                    return;
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "OutlineFont")))
                {
                    IsDirty = true;
                    Font oldValue = _outlineFont;
                    UndoManager.Add(this, new SimpleAction(delegate { OutlineFont = oldValue; }));
                    _outlineFont = value;
                    OnOutlineFontChanged(new GenericRoutedOldNewValueEventArgs<Font>(oldValue, value));
                }
            }
        }

        protected virtual void OnOutlineFontChanged(GenericRoutedOldNewValueEventArgs<Font> e)
        {
            RaiseEvent(OutlineFontChangedEvent, e);
        }

        /// <summary>
        /// Registered once for the type. The OutlineFontChanged add and remove accessors store
        /// handlers under this key instead of in a delegate field.
        /// </summary>
        public static readonly NMEventKey OutlineFontChangedEvent = ElementBase.RegisterEvent(
            "OutlineFontChangedEvent", typeof(NMMapsDoc), typeof(EventHandler<GenericRoutedOldNewValueEventArgs<Font>>));

        public event EventHandler<GenericRoutedOldNewValueEventArgs<Font>> OutlineFontChanged
        {
            add
            {
                AddHandler(OutlineFontChangedEvent, value);
            }
            remove
            {
                RemoveHandler(OutlineFontChangedEvent, value);
            }
        }

        #endregion

        #region TextMaxWidthSet
        bool _textMaxWidthSet;

        /// <summary>
        /// Turning the limit on resizes text areas only in maps whose own TextMaxWidthSet setting
        /// inherits from the document; turning it off resizes nothing here. The resize runs inside
        /// the same undo group as the change itself.
        /// </summary>
        public virtual bool TextMaxWidthSet
        {
            get
            {
                return _textMaxWidthSet;
            }
            set
            {
                if (object.Equals(_textMaxWidthSet, value))
                    return;
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "TextMaxWidthSet")))
                {
                    IsDirty = true;
                    bool oldValue = _textMaxWidthSet;
                    UndoManager.Add(this, new SimpleAction(delegate { TextMaxWidthSet = oldValue; }));
                    _textMaxWidthSet = value;
                    OnTextMaxWidthSetChanged(new GenericEventArgs<bool>(value));
                    if (_textMaxWidthSet)
                    {
                        foreach (NMMap map in Maps)
                        {
                            if (map.TextMaxWidthSet.Inherits)
                            {
                                map.ResizeAllEnclosedTextAreas();
                            }
                        }
                    }
                }
            }
        }

        protected virtual void OnTextMaxWidthSetChanged(GenericEventArgs<bool> e)
        {
            if (TextMaxWidthSetChanged != null)
                TextMaxWidthSetChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> TextMaxWidthSetChanged;

        #endregion

        #region TextMaxWidth
        float _textMaxWidth;
        
        /// <summary>
        /// A new width resizes the text areas of every map, with no Inherits check, but only while
        /// TextMaxWidthSet is on; otherwise the value is only stored. object.Equals on two floats
        /// treats NaN as equal to NaN, so assigning NaN twice is a no-op.
        /// </summary>
        public virtual float TextMaxWidth
        {
            get
            {
                return _textMaxWidth;
            }
            set
            {
                if (object.Equals(_textMaxWidth, value))
                    return;
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "TextMaxWidth")))
                {
                    IsDirty = true;
                    float oldValue = _textMaxWidth;
                    UndoManager.Add(this, new SimpleAction(delegate { TextMaxWidth = oldValue; }));
                    _textMaxWidth = value;
                    OnTextMaxWidthChanged(new GenericEventArgs<float>(value));
                    if (TextMaxWidthSet)
                    {
                        foreach (NMMap map in Maps)
                        {
                            map.ResizeAllEnclosedTextAreas();
                        }
                    }
                }
            }
        }

        protected virtual void OnTextMaxWidthChanged(GenericEventArgs<float> e)
        {
            if (TextMaxWidthChanged != null)
                TextMaxWidthChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<float>> TextMaxWidthChanged;

        #endregion

        #region HtmlSetupDictionary
        /// <summary>
        /// A plain dictionary with no undo or dirty tracking; it is filled from the
        /// htmlSetupDictionary element and written back to it.
        /// </summary>
        DictionaryBase<string, string> _htmlSetupDictionary = new DictionaryBase<string, string>();

        public DictionaryBase<string, string> HtmlSetupDictionary
        {
            get { return _htmlSetupDictionary; }
        }

        #endregion

        #region ContinuousSpellCheck
        bool _continuousSpellCheck;

        /// <summary>
        /// A document-level flag that follows the undo pattern but, unlike the hide and show flags,
        /// is not routed to ViewSettingsChanged.
        /// </summary>
        public virtual bool ContinuousSpellCheck
        {
            get
            {
                return _continuousSpellCheck;
            }
            set
            {
                if (object.Equals(_continuousSpellCheck, value))
                    return;
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ContinuousSpellCheck")))
                {
                    IsDirty = true;
                    bool oldValue = _continuousSpellCheck;
                    UndoManager.Add(this, new SimpleAction(delegate { ContinuousSpellCheck = oldValue; }));
                    _continuousSpellCheck = value;
                    OnContinuousSpellCheckChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnContinuousSpellCheckChanged(GenericEventArgs<bool> e)
        {
            if (ContinuousSpellCheckChanged != null)
                ContinuousSpellCheckChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> ContinuousSpellCheckChanged;

        #endregion

        #region ViewSettings

        #region Hide Priorities
        bool _hidePriorities;

        /// <summary>
        /// If set to true, indicators for branch priorities are hidden in the document.
        /// </summary>
        public virtual bool HidePriorities
        {
            get
            {
                return _hidePriorities;
            }
            set
            {
                if (object.Equals(_hidePriorities, value))
                    return;
                // An equal value returns before the group is opened, so repeating an assignment
                // records no undo step and does not mark the document dirty.
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "HidePriorities")))
                {
                    IsDirty = true;
                    bool oldValue = _hidePriorities;
                    UndoManager.Add(this, new SimpleAction(delegate { HidePriorities = oldValue; }));
                    _hidePriorities = value;
                    OnHidePrioritiesChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        /// <summary>
        /// The constructor's view-settings handler was added first, so maps are notified before any
        /// handlers that are added later.
        /// </summary>
        protected virtual void OnHidePrioritiesChanged(GenericEventArgs<bool> e)
        {
            if (HidePrioritiesChanged != null)
                HidePrioritiesChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> HidePrioritiesChanged;

        #endregion

        #region HidePercentComplete
        bool _hidePercentComplete;

        /// <summary>
        /// If set to true, indicators for percent complete are hidden in the document.
        /// </summary>
        public virtual bool HidePercentComplete
        {
            get
            {
                return _hidePercentComplete;
            }
            // Same pattern as HidePriorities; a change also reaches OnViewSettingsChanged through
            // the constructor's subscription.
            set
            {
                if (object.Equals(_hidePercentComplete, value))
                    return;
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "HidePercentComplete")))
                {
                    IsDirty = true;
                    bool oldValue = _hidePercentComplete;
                    UndoManager.Add(this, new SimpleAction(delegate { HidePercentComplete = oldValue; }));
                    _hidePercentComplete = value;
                    OnHidePercentCompleteChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnHidePercentCompleteChanged(GenericEventArgs<bool> e)
        {
            if (HidePercentCompleteChanged != null)
                HidePercentCompleteChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> HidePercentCompleteChanged;

        #endregion

        #region HideSreenwriterTextIndicators
        bool _hideSWTextIndicators;

        /// <summary>
        /// If set to true, icons indicating that a branch has Screenwriter text associated are hidden.
        /// </summary>
        public virtual bool HideSWTextIndicators
        {
            get
            {
                return _hideSWTextIndicators;
            }
            // Same pattern as HidePriorities; a change also reaches OnViewSettingsChanged through
            // the constructor's subscription.
            set
            {
                if (object.Equals(_hideSWTextIndicators, value))
                    return;
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "HideSWTextIndicators")))
                {
                    IsDirty = true;
                    bool oldValue = _hideSWTextIndicators;
                    UndoManager.Add(this, new SimpleAction(delegate { HideSWTextIndicators = oldValue; }));
                    _hideSWTextIndicators = value;
                    OnHideSWTextIndicatorsChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnHideSWTextIndicatorsChanged(GenericEventArgs<bool> e)
        {
            if (HideSWTextIndicatorsChanged != null)
                HideSWTextIndicatorsChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> HideSWTextIndicatorsChanged;

        #endregion

        #region ShowPageFrames
        bool _showPageFrames;

        /// <summary>
        /// If set to true, indicators for printing page frames are shown.
        /// </summary>
        public virtual bool ShowPageFrames
        {
            get
            {
                return _showPageFrames;
            }
            // Same pattern as HidePriorities; the change also tells every map through
            // OnViewSettingsChanged, so page frames can be shown or hidden.
            set
            {
                if (object.Equals(_showPageFrames, value))
                    return;
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ShowPageFrames")))
                {
                    IsDirty = true;
                    bool oldValue = _showPageFrames;
                    UndoManager.Add(this, new SimpleAction(delegate { ShowPageFrames = oldValue; }));
                    _showPageFrames = value;
                    OnShowPageFramesChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnShowPageFramesChanged(GenericEventArgs<bool> e)
        {
            if (ShowPageFramesChanged != null)
                ShowPageFramesChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> ShowPageFramesChanged;
        #endregion

        #endregion

        #region DefaultBoundarySettings
        /// <summary>
        /// Created in the constructor with this document as BaseObject. Loading and saving read and
        /// write its fields directly.
        /// </summary>
        BoundarySettings _defaultBoundarySettings;

        public BoundarySettings DefaultBoundarySettings
        {
            get { return _defaultBoundarySettings; }
        }

        #endregion

        #region Maps
        CommonDataObjectCollection<NMMap> _maps;

        /// <summary>
        /// Created on first read with duplicates disallowed and with hooks for dirty marking,
        /// ownership checks and forwarding of child dirty flags. _maps is touched only in this
        /// getter, so every access sees those hooks in place.
        /// </summary>
        public NMList<NMMap> Maps
        {
            get
            {
                if (_maps == null)
                {
                    _maps = new CommonDataObjectCollection<NMMap>(this);
                    _maps.AllowDuplicates = false;
                    _maps.ListChanging += _list_Changing;
                    _maps.ItemAdding += _maps_ItemAdding;
                    _maps.ItemAdded += _maps_ItemAdded;
                    _maps.ItemRemoved += _maps_ItemRemoved;
                }
                return _maps;
            }
        }

        /// <summary>
        /// Shared ListChanging handler for maps, resources, keywords and outline formats: any
        /// change to those lists marks the document dirty.
        /// </summary>
        void _list_Changing(object sender, System.EventArgs e)
        {
            this.IsDirty = true;
        }

        /// <summary>
        /// Rejects null with ArgumentNullException, and rejects any map whose Document is already
        /// set, even to this document, with ArgumentException. A map has to be removed from its old
        /// document first, which clears that link.
        /// </summary>
        void _maps_ItemAdding(object sender, NMList<NMMap>.ItemAddEventArgs e)
        {
            if (e.Value == null)
                throw new ArgumentNullException();
            if (e.Value.Document != null)
                throw new ArgumentException();            
        }

        /// <summary>
        /// Releases ownership: clears Document and stops forwarding the map's dirty changes,
        /// mirroring _maps_ItemAdded.
        /// </summary>
        void _maps_ItemRemoved(object sender, GenericEventArgs<NMMap> e)
        {
            if (e.Value == null)
                return;
            e.Value.Document = null;
            e.Value.IsDirtyChanged -= child_IsDirtyChanged;
        }

        /// <summary>
        /// Takes ownership, so the map's Document points to this document and its dirty changes
        /// reach child_IsDirtyChanged.
        /// </summary>
        void _maps_ItemAdded(object sender, GenericEventArgs<NMMap> e)
        {
            if (e.Value == null)
                return;
            e.Value.Document = this;
            e.Value.IsDirtyChanged += child_IsDirtyChanged;
        }

        #endregion

        #region Name

        string _name;

        /// <summary>
        /// A non-empty explicit name wins; otherwise the file name without folder or extension is
        /// used, so a Filename of maps/plan.xyz gives plan. If neither is set, the stored value,
        /// null or empty, is returned.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_name) && !string.IsNullOrEmpty(Filename))
                    return System.IO.Path.GetFileNameWithoutExtension(Filename);
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        #endregion

        #region FriendlyName

        /// <summary>
        /// Returns the localized word for a document, independent of Name and Filename.
        /// </summary>
        public string FriendlyName
        {
            get { 
                return MsgStr.Document;
            }
        }

        #endregion

        /// <summary>
        /// Adapts the six bool view-setting events to the parameterless OnViewSettingsChanged.
        /// </summary>
        void NMMapsDoc_ViewSettingChanged(object sender, GenericEventArgs<bool> e)
        {
            OnViewSettingsChanged();
        }

        public event EventHandler ViewSettingsChanged;

        /// <summary>
        /// Each map is told first through its DocumentViewSettingsChangedHandler, and
        /// ViewSettingsChanged is raised afterwards, so listeners see maps that have already
        /// reacted.
        /// </summary>
        protected virtual void OnViewSettingsChanged()
        {
            foreach (NMMap map in Maps)
            {
                map.DocumentViewSettingsChangedHandler(this, EventArgs.Empty);
            }
            if (ViewSettingsChanged != null)
                ViewSettingsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// When a resource leaves the document, its identifier is taken out of every branch in
        /// every map that lists it, and its dirty changes no longer reach the document.
        /// </summary>
        void _resources_ItemRemoved(object sender, GenericEventArgs<NMResource> e)
        {
            e.Value.IsDirtyChanged -= child_IsDirtyChanged;
            // remove Resource identifier from all branches
            foreach (NMMapBranch branch in AllBranches())
            {
                if (branch.AllocatedResourcesIdentifiers.Contains(e.Value.ResourceIdentifier))
                    branch.AllocatedResourcesIdentifiers.Remove(e.Value.ResourceIdentifier);
            }
        }

        /// <summary>
        /// Resources record their undo steps against this document and report dirty changes to it.
        /// </summary>
        void _resources_ItemAdded(object sender, GenericEventArgs<NMResource> e)
        {
            e.Value.UndoTarget = this;
            e.Value.IsDirtyChanged += child_IsDirtyChanged;
        }

        /// <summary>
        /// Only a child turning dirty is passed on. A child becoming clean leaves the document flag
        /// alone, since the IsDirty getter already reads each child's own flag.
        /// </summary>
        void child_IsDirtyChanged(object sender, GenericEventArgs<bool> e)
        {
            if(e.Value)
                IsDirty = e.Value;
        }

        /// <summary>
        /// Returns true if the document and all child properties are default.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                // A dirty document, or one with zero maps or more than one, is not default; a
                // clean document with one map takes that map's flag.
                if (this.IsDirty)
                    return false;
                if (Maps.Count != 1)
                    return false;
                return Maps[0].IsDefault;
            }
        }

        /// <summary>
        /// The getter is true if any resource, any map or the document itself is dirty. The setter
        /// compares against that combined value, so setting true while only a map is dirty returns
        /// early and leaves the document's own flag unchanged. Setting false clears every resource
        /// and map before the document flag; setting true marks only the document itself.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                foreach (NMResource res in Resources)
                {
                    if (res.IsDirty)
                        return true;
                }
                foreach (NMMap map in Maps)
                {
                    if (map.IsDirty)
                        return true;
                }
                return base.IsDirty;
            }
            set
            {
                if (object.Equals(IsDirty, value))
                    return;
                using (UndoManager.BeginGroup(this))
                {
                    if (value == false)
                    {
                        foreach (NMResource res in Resources)
                        {
                            res.IsDirty = false;
                        }
                        foreach (NMMap map in Maps)
                        {
                            map.IsDirty = false;
                        }
                    }
                    base.IsDirty = value;
                }
            }
        }

        UndoManager _undoManager;

        /// <summary>
        /// Created on first read if none has been assigned; the constructor assigns a new manager
        /// explicitly.
        /// </summary>
        public override UndoManager UndoManager
        {
            get
            {
                if (_undoManager == null)
                    _undoManager = new UndoManager();
                return _undoManager;
            }
            set { _undoManager = value; }
        }        

        #region Resources
        /// <summary>
        /// Created in the constructor with duplicates disallowed. ItemAdded gives each new resource
        /// this document as its undo target.
        /// </summary>
        CommonDataObjectCollection<NMResource> _resources;

        public NMList<NMResource> Resources
        {
            get { return _resources; }
        }

        /// <summary>
        /// Linear search that returns the first resource whose identifier equals the argument under
        /// ordinal string equality, or null when none matches.
        /// </summary>
        public NMResource FindResource(string identifier)
        {
            foreach (NMResource resource in Resources)
            {
                if (resource.ResourceIdentifier == identifier)
                    return resource;
            }
            return null;
        }

        /// <summary>
        /// Passes the provider the lazily enumerated names that the maps currently reference; Save
        /// calls this before checking resource consistency.
        /// </summary>
        void CleanUpResources()
        {
            ResourceProvider.CleanUp(ResourcesInUse);
        }

        #endregion

        /// <summary>
        /// Walks the maps lazily in list order and yields each map's branches in the order that map
        /// produces them.
        /// </summary>
        public IEnumerable<NMMapBranch> AllBranches()
        {
            foreach (NMMap map in Maps)
            {
                foreach(NMMapBranch branch in map.AllBranches())
                {
                    yield return branch;
                }
            }
        }

        #region Screenwriter        

        /// <summary>
        /// Returns scenes from every branch that start with the prefix, in document order and with
        /// duplicates kept; an empty prefix returns them all. string.StartsWith(string) compares
        /// using the current culture and throws ArgumentNullException for a null prefix.
        /// </summary>
        public string[] GetFilteredScenes(string startsWith)
        {
            List<string> retval = new List<string>();
            foreach (string scene in AllScenes())
            {
                if (scene.StartsWith(startsWith))
                    retval.Add(scene);
            }
            return retval.ToArray();
        }

        /// <summary>
        /// Returns an enumeration of all scene header attributes available in all branches.
        /// </summary>
        public IEnumerable<string> AllScenes()
        {
            // Lazy: a branch's scene list is read only when the caller's enumeration reaches that
            // branch.
            foreach (NMMap map in Maps)
            {
                foreach (NMMapBranch branch in map.AllBranches())
                {
                    foreach(string scene in branch.ScreenwriterScenes)
                    {
                        yield return scene;                        
                    }
                }
            }
        }

        /// <summary>
        /// Returns an enumeration of all speaker/character attributes available in all branches.
        /// </summary>
        public IEnumerable<string> AllCharacters()
        {
            // Same lazy walk as AllScenes, over each branch's character list, with duplicates
            // kept.
            foreach (NMMap map in Maps)
            {
                foreach (NMMapBranch branch in map.AllBranches())
                {
                    foreach (string character in branch.ScreenwriterCharacters)
                    {
                        yield return character;
                    }
                }
            }
        }


        /// <summary>
        /// Filters AllCharacters by prefix the same way GetFilteredScenes filters scenes.
        /// </summary>
        public string[] GetScreenwritingCharacters(string startsWith)
        {
            List<string> retval = new List<string>();
            foreach (string character in AllCharacters())
            {
                if (character.StartsWith(startsWith))
                    retval.Add(character);
            }
            return retval.ToArray();
        }

        #endregion Screenwriter

        /// <summary>
        /// Disposes the base object and then the package, which also serves as ResourceProvider. A
        /// call through an IDisposable reference, including a using statement, reaches the explicit
        /// implementation below instead of this method.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (Package != null)
                Package.Dispose();
        }

        #region GraphicClassIdentifier
        /// <summary>
        /// Initialised from preferences at field construction and set again in the constructor. The
        /// setter raises its event but records no undo step and does not mark the document dirty.
        /// </summary>
        GRAPHIC_CLASS _graphicClassIdentifier = NMPreferences.Instance.BranchType;

        /// <summary>
        /// Returns the GRAPHIC_CLASS that should be used to create new graphics.
        /// </summary>
        public virtual GRAPHIC_CLASS GraphicClassIdentifier
        {
            // Read when new branch graphics are created; the value is not written to or read from
            // the document XML here.
            get
            {
                return _graphicClassIdentifier;
            }
            set
            {
                if (object.Equals(_graphicClassIdentifier, value))
                    return;
                _graphicClassIdentifier = value;
                OnGraphicClassIdentifierChanged(new GenericEventArgs<GRAPHIC_CLASS>(value));
            }
        }

        protected virtual void OnGraphicClassIdentifierChanged(GenericEventArgs<GRAPHIC_CLASS> e)
        {
            if (GraphicClassIdentifierChanged != null)
                GraphicClassIdentifierChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<GRAPHIC_CLASS>> GraphicClassIdentifierChanged;

        #endregion

        #region AttachedGraphicClassIdentifier
        /// <summary>
        /// Same untracked pattern as GraphicClassIdentifier: the setter raises an event but records
        /// no undo step and leaves the dirty flag alone.
        /// </summary>
        GRAPHIC_CLASS _attachedGraphicClassIdentifier = NMPreferences.Instance.AttachedGraphicType;

        public virtual GRAPHIC_CLASS AttachedGraphicClassIdentifier
        {
            get
            {
                return _attachedGraphicClassIdentifier;
            }
            set
            {
                if (object.Equals(_attachedGraphicClassIdentifier, value))
                    return;
                _attachedGraphicClassIdentifier = value;
                OnAttachedGraphicClassIdentifierChanged(new GenericEventArgs<GRAPHIC_CLASS>(value));
            }
        }

        protected virtual void OnAttachedGraphicClassIdentifierChanged(GenericEventArgs<GRAPHIC_CLASS> e)
        {
            if (AttachedGraphicClassIdentifierChanged != null)
                AttachedGraphicClassIdentifierChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<GRAPHIC_CLASS>> AttachedGraphicClassIdentifierChanged;

        #endregion

        #region IndicatorColors

        /// <summary>
        /// Fixed, fully opaque default colours for the link and indicator images. Each call builds
        /// the same value, and none of these methods reads document state.
        /// </summary>
        public Color HyperlinkFileImageDefaultColor()
        {
            return Color.FromArgb(255, 201, 226, 241);
        }

        public Color HyperlinkURLImageDefaultColor()
        {
            return Color.FromArgb(255, 232, 229, 168);
        }

        public Color HyperlinkNMFileImageDefaultColor()
        {
            return Color.FromArgb(255, 201, 246, 221);
        }

        public Color HyperlinkNMURLImageDefaultColor()
        {
            return Color.FromArgb(255, 201, 241, 215);
        }

        public Color HyperlinkMailImageDefaultColor()
        {
            return Color.FromArgb(255, 232, 203, 255);
        }

        public Color HasScreenwriterTextImageDefaultColor()
        {
            return Color.FromArgb(255, 255, 164, 196);
        }

        public Color HasTextImageDefaultColor()
        {
            return Color.FromArgb(255, 165, 202, 255);
        }

        public Color BranchHiddenLevelImageDefaultColor()
        {
            return Color.FromArgb(255, 255, 212, 247);
        }

        public Color BranchHiddenManualImageDefaultColor()
        {
            return Color.FromArgb(255, 195, 217, 255);
        }

        /// <summary>
        /// The only indicator default here given as a named colour rather than ARGB components.
        /// </summary>
        public Color BranchHideImageDefaultColor()
        {
            return Color.White;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Reached through an IDisposable reference; it disposes only the resource provider, which
        /// is Package.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (ResourceProvider != null)
                ResourceProvider.Dispose();
        }

        #endregion

        /// <summary>
        /// Lazily chains each map's referenced resource names in map order. Names are not
        /// de-duplicated here, and CheckResourcesConsistency skips any that are empty.
        /// </summary>
        public override IEnumerable<string> ResourcesInUse
        {
            get 
            {
                foreach (NMMap map in Maps)
                {
                    foreach (string resourceName in map.ResourcesInUse)
                    {
                        yield return resourceName;
                    }
                }
            }
        }

        /// <summary>
        /// Passes the rename on to every map. CheckResourcesConsistency uses null as newName to
        /// drop references to data that does not exist.
        /// </summary>
        public override void RenameResource(string oldName, string newName)
        {
            foreach (NMMap map in Maps)
            {
                map.RenameResource(oldName, newName); 
            }
        }

        #region ISearchable Members

        /// <summary>
        /// The document has no searchable text of its own; search reaches the maps' text through
        /// GetChildFilters.
        /// </summary>
        public IEnumerable<TextChunk> GetTextChunks(FilterOptions options)
        {
            yield break; // nothing to search
        }

        public IEnumerable<IFilter> GetChildFilters(FilterOptions options)
        {
            // Copies Maps into a list first, so iteration is unaffected if the consumer adds or
            // removes maps while reading the results.
            var temp = new List<NMMap>(Maps);
            foreach (var map in temp)
            {
            	yield return map;
            }
        }

        public event EventHandler FilterTextChanged;

        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Returning null is the usual IXmlSerializable answer when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        #region IsLoading

        bool _isLoading;

        /// <summary>
        /// True only while ReadXml parses the XPath document; the finally block resets it even when
        /// parsing throws.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            internal set
            {             
                _isLoading = value;
            }
        }
        
        #endregion

        /// <summary>
        /// Parses everything first, then runs post-load sizing for each map with canvas updates
        /// suspended. Resource problems are logged as warnings here, not as errors as during
        /// saving. The load ends clean, with an empty undo history, because the setters used while
        /// reading recorded steps and marked the document dirty.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            this.IsLoading = true;
            try
            {
                this.ReadXml(new System.Xml.XPath.XPathDocument(reader));
            }
            finally
            {
                this.IsLoading = false;
            }
            // Runs after IsLoading has been reset, so branch work here sees the document as no
            // longer loading.
            foreach (NMMap map in Maps)
            {
                map.BeginUpdatingMapCanvas();
                try
                {
                    // AllBranches(false) selects the branches for sizing. Each branch is resized
                    // for its enclosed graphics and suffix images with map.IsLoading raised around
                    // the two calls.
                    foreach (NMMapBranch branch in map.AllBranches(false))
                    {
                        map.IsLoading = true;
                        branch.ResizeForEnclosedGraphics();
                        branch.ResizeForSuffixImages();
                        map.IsLoading = false;
                        // Branches that are not NMFlexiBranch and whose text uses a font that is
                        // not known are brought back to their natural size.
                        if(!(branch.MainGraphic is NMFlexiBranch) &&
                           branch.EnclosedTextArea.Text.HasUnknownFont())
                        {
                            branch.MakeNaturalSize(true);
                        }
                    }
                }
                finally
                {
                    // In a finally block, so a branch that throws still ends the batch of canvas
                    // updates.
                    map.EndUpdatingMapCanvas();
                }
            }
            // Runs after all maps and resources are in place, so references to data missing from
            // the package are cleared before the user edits the document.
            CheckResourcesConsistency(this, LogSeverity.Warning);
            this.IsDirty = false;
            this.UndoManager.Clear();
        }

        /// <summary>
        /// The navigator starts at the document root, so the relative paths here and the absolute
        /// ones in the helper readers address the same NMMapsDoc children. Maps are added before
        /// the metadata and the other settings are read, so CurrentMapNumber and the text-width
        /// settings apply to the loaded maps.
        /// </summary>
        void ReadXml(XPathDocument document)
        {
            XPathNavigator navigator = document.CreateNavigator();
            XPathNavigator n = null;
            n = navigator.SelectSingleNode("NMMapsDoc/createdWith/application");
            if (n != null)
            {
                // CreatedWith exists from construction, but its application and platform parts are
                // created on demand before being read into.
                if(CreatedWith.ApplicationInformation == null)
                    CreatedWith.ApplicationInformation = new ApplicationInformation();
                CreatedWith.ApplicationInformation.ReadXml(n.ReadSubtree());
            }
            n = navigator.SelectSingleNode("NMMapsDoc/createdWith/platform");
            if (n != null)
            {
                if(CreatedWith.PlatformInformation == null)
                    CreatedWith.PlatformInformation = new PlatformInformation();
                CreatedWith.PlatformInformation.ReadXml(n.ReadSubtree());
            }
            n = navigator.SelectSingleNode("NMMapsDoc/lastSavedWith/application");
            if (n != null)
            {
                // LastSavedWith is null in a new document, so it is created on demand by whichever
                // of the two elements is found first.
                if(LastSavedWith == null)
                    LastSavedWith = new EditorInformation();
                if (LastSavedWith.ApplicationInformation == null)
                    LastSavedWith.ApplicationInformation = new ApplicationInformation();             
                LastSavedWith.ApplicationInformation.ReadXml(n.ReadSubtree());
            }
            n = navigator.SelectSingleNode("NMMapsDoc/lastSavedWith/platform");
            if (n != null)
            {
                if(LastSavedWith == null)
                    LastSavedWith = new EditorInformation();
                if(LastSavedWith.PlatformInformation == null)
                    LastSavedWith.PlatformInformation = new PlatformInformation();
                LastSavedWith.PlatformInformation.ReadXml(n.ReadSubtree());
            }
            foreach (XPathNavigator nMMap in navigator.Select("NMMapsDoc/maps/map/NMMap"))
            {
                // Empty NMMap elements are skipped. Each map is read completely before Maps.Add,
                // so ownership and dirty forwarding are attached to a fully loaded map.
                if (!nMMap.IsEmptyElement && nMMap.HasChildren)
                {
                    // Init all Settings
                    NMMap map = new NMMap();
                    // Load Data
                    map.ReadXml(nMMap.ReadSubtree());
                    // Add Map
                    Maps.Add(map);
                }
            }
            ReadMetadataFromXml(navigator);
            ReadMiscDataFromXml(navigator);
            // Additional data is filled into the existing dictionary, with this document passed
            // along to the helper.
            n = navigator.SelectSingleNode("NMMapsDoc/additionalData");
            if (n != null)
                NMXmlHelper.FillDictionaryFromNSDictionaryNode(AdditionalData.Data, n.ReadSubtree(), this);
    }

        #region WriteXml

        /// <summary>
        /// Writes only child elements; the enclosing NMMapsDoc element comes from the caller.
        /// Branch numbers are refreshed first, so every branch in every map is written with a
        /// unique number. The readers find each element by XPath, so reading does not depend on the
        /// order used here.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {            
            // renumber all branches from 1 to ...
            SetBranchesNumber(0);
            // CreatedWith is set from construction; LastSavedWith is written only once a load or a
            // save has filled it.
            if(CreatedWith != null)
            {
                writer.WriteStartElement("createdWith");
                CreatedWith.WriteXml(writer);
                writer.WriteEndElement();
            }
            if(LastSavedWith != null)
            {
                writer.WriteStartElement("lastSavedWith");
                LastSavedWith.WriteXml(writer);
                writer.WriteEndElement();
            }  
            writer.WriteStartElement("maps");
            foreach (NMMap map in Maps)
            {
                // Each map is wrapped in a map element inside maps. The reader looks for
                // maps/map/NMMap, so the element written by map.WriteXml is expected to be NMMap.
                writer.WriteStartElement("map");
                map.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            WriteMetadataToXml(writer);
            WriteMiscDataToXml(writer);
            NMXmlHelper.WriteNSDictionary(writer, "additionalData", AdditionalData.Data);
        }

        /// <summary>
        /// Sets the BranchesNumber in all Branches to their correct value.
        /// This method is needed before saving to xml so every branch has an unique number.
        /// </summary>
        internal void SetBranchesNumber(int seed)
        {
            // The value one map returns is the seed for the next, so numbering carries on across
            // maps instead of restarting in each.
            foreach (NMMap map in Maps)
            {
                seed = map.SetBranchesNumber(seed);
            }
        }

        #endregion

        /// <summary>
        /// Reads the document settings by absolute path. Every element is optional, and a missing
        /// one keeps the current value. Integers meant for an enum are checked with Enum.IsDefined;
        /// undefined ones are logged as warnings and not applied.
        /// </summary>
        void ReadMiscDataFromXml(XPathNavigator navigator)
        {
            XPathNavigator node;
            // filename
            node = navigator.SelectSingleNode("/NMMapsDoc/filename");
            if (node != null)
                Filename = node.Value;
            // currentMapNumber
            node = navigator.SelectSingleNode("/NMMapsDoc/currentMapNumber");
            // Maps are already loaded at this point. The private setter records an undo step, and
            // the getter clamps the index later if it exceeds the map count.
            if (node != null)
                CurrentMapNumber = node.ValueAsInt;
            // orderingMode                        
            node = navigator.SelectSingleNode("/NMMapsDoc/orderingMode");
            if (node != null)
            {
                // Example: a stored 99 that BranchOrderingMode does not define is logged, and the
                // current mode stays as it was.
                int val = node.ValueAsInt;
                if (System.Enum.IsDefined(typeof(BranchOrderingMode), val))
                    this.BranchOrderingMode = (BranchOrderingMode)val;
                else
                    Logger.Shared.Log(LogSeverity.Warning, string.Format("BranchOrderingMode value was not recognized: {0}", val));
            }
            // graphicColoringMode                        
            node = navigator.SelectSingleNode("/NMMapsDoc/graphicColoringMode");
            if (node != null)
            {
                int val = node.ValueAsInt;
                if (System.Enum.IsDefined(typeof(GraphicColoringMode), val))
                    this.GraphicColoringMode = (GraphicColoringMode)val;
                else
                    Logger.Shared.Log(LogSeverity.Warning, string.Format("GraphicColoringMode value was not recognized: {0}", val));
            }
            // displayingOutlineNumbers            
            node = navigator.SelectSingleNode("/NMMapsDoc/displayingOutlineNumbers");
            if (node != null)
                DisplayingOutlineNumbers = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            // outlineNumbersToLevel            
            node = navigator.SelectSingleNode("/NMMapsDoc/outlineNumbersToLevel");
            if (node != null)
                OutlineNumbersToLevel = node.ValueAsInt;
            // outlineFormatSettings
            if (navigator.SelectSingleNode("/NMMapsDoc/outlineFormatSettings") != null)
                OutlineFormatSettings.Clear();
            // The format list is cleared only when the element exists, so a file without it keeps
            // the preference formats. Unrecognised strings are logged and skipped, so a list with
            // one bad entry loads with the others.
            foreach (XPathNavigator nd in navigator.Select("/NMMapsDoc/outlineFormatSettings/string"))
            {
                string os = nd.Value;
                if (OutlineFormatEnumHelper.Instance.IsDefined(os))
                {
                    OutlineFormatSettings.Add(OutlineFormatEnumHelper.Instance.FromString(os));
                }
                else
                    Logger.Shared.Log(LogSeverity.Warning, string.Format("OutlineFormat value was not recognized: {0}", os));
            }
            // childOutlineNumberingTopDown            
            node = navigator.SelectSingleNode("/NMMapsDoc/childOutlineNumberingTopDown");
            if (node != null)
                ChildOutlineNumberingTopDown = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            // textMaxWidthSet
            node = navigator.SelectSingleNode("/NMMapsDoc/textMaxWidthSet");
            // TextMaxWidthSet is read before TextMaxWidth. When the flag ends up on, the width
            // assignment below resizes the text areas of every loaded map.
            if (node != null)
                TextMaxWidthSet = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            // textMaxWidth
            node = navigator.SelectSingleNode("/NMMapsDoc/textMaxWidth");
            if (node != null)
                TextMaxWidth = (float)node.ValueAsDouble;
            // defaultGraphicColor            
            node = navigator.SelectSingleNode("/NMMapsDoc/defaultGraphicColor");
            if (node != null)
                DefaultFillColor = NMXmlHelper.ReadColorElement(node.ReadSubtree());
            // defaultStrokeColor            
            node = navigator.SelectSingleNode("/NMMapsDoc/defaultStrokeColor");
            if (node != null)
                DefaultStrokeColor = NMXmlHelper.ReadColorElement(node.ReadSubtree());
            // printSetupDictionary            
            node = navigator.SelectSingleNode("/NMMapsDoc/printSetupDictionary");
            // Filled through the PrintSetupDictionary getter, which builds the dictionary from
            // preferences first if it does not exist yet.
            if (node != null)
                NMXmlHelper.FillDictionaryFromNSDictionaryNode(this.PrintSetupDictionary, node.ReadSubtree());
            // htmlSetupDictionary            
            node = navigator.SelectSingleNode("/NMMapsDoc/htmlSetupDictionary");
            if (node != null)
                NMXmlHelper.FillDictionaryFromNSDictionaryNode(this.HtmlSetupDictionary, node.ReadSubtree());
            // firstLevelSpacing
            node = navigator.SelectSingleNode("/NMMapsDoc/firstLevelSpacing");
            if (node != null)
                FirstLevelSpacing = node.ValueAsInt;
            // interChildSpacing            
            node = navigator.SelectSingleNode("/NMMapsDoc/interChildSpacing");
            if (node != null)
                InterChildSpacing = node.ValueAsInt;
            // repelDistance            
            node = navigator.SelectSingleNode("/NMMapsDoc/repelDistance");
            if (node != null)
                RepelDistance = node.ValueAsInt;
            // continuousSpellCheck
            node = navigator.SelectSingleNode("/NMMapsDoc/continuousSpellCheck");
            if (node != null)
                ContinuousSpellCheck = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            // displayingBoundaries
            node = navigator.SelectSingleNode("/NMMapsDoc/displayingBoundaries");
            if (node != null)
                DisplayingBoundaries = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            // rainbowSaturation            
            node = navigator.SelectSingleNode("/NMMapsDoc/rainbowSaturation");
            if (node != null)
                RainbowSaturation = (float)node.ValueAsDouble;
            // rainbowAngle
            node = navigator.SelectSingleNode("/NMMapsDoc/rainbowAngle");
            if (node != null)
                RainbowAngle = (float)node.ValueAsDouble;
            // layoutAssistanceMode            
            node = navigator.SelectSingleNode("/NMMapsDoc/layoutAssistanceMode");
            // Layout assistance and the boundary enum values further down go through EnumReader
            // instead of the Enum.IsDefined check used above.
            if (node != null)
                LayoutAssistanceMode = NMXmlHelper.EnumReader<LayoutAssistanceMode>.Read(node.ValueAsInt);
            // hidePriorities            
            node = navigator.SelectSingleNode("/NMMapsDoc/hidePriorities");
            if (node != null)
                HidePriorities = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            // hidePercentComplete            
            node = navigator.SelectSingleNode("/NMMapsDoc/hidePercentComplete");
            if (node != null)
                HidePercentComplete = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            // hideSWTextIndicators
            node = navigator.SelectSingleNode("/NMMapsDoc/hideSWTextIndicators");
            if (node != null)
                HideSWTextIndicators = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            // Resources 
            foreach (XPathNavigator nd in navigator.Select("/NMMapsDoc/resources/resource/NMResource"))
            {
                // Each resource is parsed on its own. An XmlException is logged together with the
                // offending XML and that resource is skipped, while any other exception leaves the
                // method. Resources are read after the maps.
                NMResource res = new NMResource();
                try
                {
                    res.ReadXml(nd.ReadSubtree());
                    Resources.Add(res);
                }
                catch (XmlException e)
                {
                    Logger.Shared.Log(LogSeverity.Error, "could not read NMResource - ignoring resource", e, "from:", nd.InnerXml);
                }
            }            
            // showPageFrames            
            node = navigator.SelectSingleNode("/NMMapsDoc/showPageFrames");
            if (node != null)
                ShowPageFrames = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            // boundaryDefaultLineColor
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultLineColor");
            // Boundary defaults are written straight onto the settings object held in the field.
            if (node != null)
                _defaultBoundarySettings.LineColor = NMXmlHelper.ReadColorElement(node.ReadSubtree());
            // boundaryDefaultFillColor            
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultFillColor");
            if (node != null)
                _defaultBoundarySettings.FillColor = NMXmlHelper.ReadColorElement(node.ReadSubtree());
            // boundaryDefaultLineStyle            
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultLineStyle");
            if (node != null)
                _defaultBoundarySettings.LineStyle = NMXmlHelper.EnumReader<Graphics.LineStyle>.Read(node.ValueAsInt);
            // boundaryDefaultLineWidth            
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultLineWidth");
            if (node != null)
                _defaultBoundarySettings.LineWidth = (float)node.ValueAsDouble;
            // boundaryDefaultCurveRadius            
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultCurveRadius");
            if (node != null)                
                _defaultBoundarySettings.CurveRadius = (float)node.ValueAsDouble;
            // boundaryDefaultCornerStyle            
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultCornerStyle");
            if (node != null)                
                _defaultBoundarySettings.CornerStyle = NMXmlHelper.EnumReader<CornerStyle>.Read(node.ValueAsInt);
            // boundaryDefaultMargin            
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultMargin");
            if (node != null)                
                _defaultBoundarySettings.Margin = (float)node.ValueAsDouble;
            // boundaryDefaultInheritsLineColor 
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultInheritsLineColor");
            if (node != null)                
                _defaultBoundarySettings.InheritsLineColor = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            // boundaryDefaultDrawsFill            
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultDrawsFill");
            if (node != null)                
                _defaultBoundarySettings.DrawsFill = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            // boundaryDefaultDrawsLine            
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultDrawsLine");
            if (node != null)                
                _defaultBoundarySettings.DrawsLine = NMXmlHelper.ReadBoolean(node.ReadSubtree());
        }

        /// <summary>
        /// Writes the settings that ReadMiscDataFromXml reads. Enum values are written as integer
        /// text, which the reader checks with Enum.IsDefined or passes to EnumReader.
        /// </summary>
        void WriteMiscDataToXml(XmlWriter writer)
        {
            // filename            
            NMXmlHelper.WriteString(writer, "filename", this.Filename);
            // currentMapNumber
            NMXmlHelper.WriteString(writer, "currentMapNumber", this.CurrentMapNumber.ToString());
            // orderingMode
            NMXmlHelper.WriteString(writer, "orderingMode", ((int)this.BranchOrderingMode).ToString());
            // graphicColoringMode
            NMXmlHelper.WriteString(writer, "graphicColoringMode", ((int)this.GraphicColoringMode).ToString());
            // displayingOutlineNumbers
            NMXmlHelper.WriteBoolean(writer, "displayingOutlineNumbers", this.DisplayingOutlineNumbers);
            // outlineNumbersToLevel
            NMXmlHelper.WriteString(writer, "outlineNumbersToLevel", this.OutlineNumbersToLevel.ToString());
            // outlineFormatSettings
            if (OutlineFormatSettings.Count > 0)
            {
                // Written only when formats exist. The reader clears its list only when this
                // element is present, so an empty list here leaves the reader's preference formats
                // in place.
                writer.WriteStartElement("outlineFormatSettings");
                foreach (OutlineFormat of in OutlineFormatSettings)
                {
                    NMXmlHelper.WriteString(writer, "string", OutlineFormatEnumHelper.Instance.ToString(of));
                }
                writer.WriteEndElement();
            }
            // childOutlineNumberingTopDown
            NMXmlHelper.WriteBoolean(writer, "childOutlineNumberingTopDown", this.ChildOutlineNumberingTopDown);
            // textMaxWidthSet
            NMXmlHelper.WriteBoolean(writer, "textMaxWidthSet", this.TextMaxWidthSet);
            // textMaxWidth
            NMXmlHelper.WriteFloat(writer, "textMaxWidth", this.TextMaxWidth);
            // defaultGraphicColor
            writer.WriteStartElement("defaultGraphicColor");
            // The two default colours are wrapped in elements opened here, while the boundary
            // colours below use the overload that takes the element name.
            NMXmlHelper.WriteNSColor(writer, this.DefaultFillColor);
            writer.WriteEndElement();
            // defaultStrokeColor
            writer.WriteStartElement("defaultStrokeColor");
            NMXmlHelper.WriteNSColor(writer, this.DefaultStrokeColor);
            writer.WriteEndElement();
            // printSetupDictionary
            NMXmlHelper.WriteNSDictionary(writer, "printSetupDictionary", this.PrintSetupDictionary);
            // htmlSetupDictionary            
            NMXmlHelper.WriteNSDictionary(writer, "htmlSetupDictionary", this.HtmlSetupDictionary);
            // firstLevelSpacing
            NMXmlHelper.WriteString(writer, "firstLevelSpacing", this.FirstLevelSpacing.ToString());
            // interChildSpacing
            NMXmlHelper.WriteString(writer, "interChildSpacing", this.InterChildSpacing.ToString());
            // repelDistance
            NMXmlHelper.WriteString(writer, "repelDistance", this.RepelDistance.ToString());
            // continuousSpellCheck
            NMXmlHelper.WriteBoolean(writer,"continuousSpellCheck", this.ContinuousSpellCheck);
            // displayingBoundaries
            NMXmlHelper.WriteBoolean(writer,"displayingBoundaries", this.DisplayingBoundaries);
            // rainbowSaturation
            NMXmlHelper.WriteFloat(writer, "rainbowSaturation", this.RainbowSaturation);
            // rainbowAngle
            NMXmlHelper.WriteFloat(writer,"rainbowAngle", this.RainbowAngle);
            // layoutAssistanceMode
            NMXmlHelper.WriteString(writer, "layoutAssistanceMode", ((int)this.LayoutAssistanceMode).ToString());
            // hidePriorities
            NMXmlHelper.WriteBoolean(writer, "hidePriorities",this.HidePriorities);
            // hidePercentComplete
            NMXmlHelper.WriteBoolean(writer, "hidePercentComplete", this.HidePercentComplete);
            // hideSWTextIndicators
            NMXmlHelper.WriteBoolean(writer, "hideSWTextIndicators", this.HideSWTextIndicators);
            // NMResources
            if(Resources.Count > 0)
            {
                // Each resource is wrapped in a resource element, matching the
                // resources/resource/NMResource path that the reader selects.
                writer.WriteStartElement("resources");
                foreach (NMResource ro in Resources)
                {
                    writer.WriteStartElement("resource");
                    ro.WriteXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }            
            // showPageFrames
            NMXmlHelper.WriteBoolean(writer, "showPageFrames", this.ShowPageFrames);
            // boundaryDefaultLineColor
            NMXmlHelper.WriteNSColor(writer,"boundaryDefaultLineColor", this._defaultBoundarySettings.LineColor);
            // boundaryDefaultFillColor
            NMXmlHelper.WriteNSColor(writer, "boundaryDefaultFillColor", this._defaultBoundarySettings.FillColor);
            // boundaryDefaultLineStyle
            NMXmlHelper.WriteString(writer, "boundaryDefaultLineStyle", ((int)this._defaultBoundarySettings.LineStyle).ToString());
            // boundaryDefaultLineWidth
            NMXmlHelper.WriteFloat(writer,"boundaryDefaultLineWidth", this._defaultBoundarySettings.LineWidth);
            // boundaryDefaultCurveRadius
            NMXmlHelper.WriteFloat(writer, "boundaryDefaultCurveRadius", this._defaultBoundarySettings.CurveRadius);
            // boundaryDefaultCornerStyle
            NMXmlHelper.WriteString(writer, "boundaryDefaultCornerStyle", ((int)this._defaultBoundarySettings.CornerStyle).ToString());
            // boundaryDefaultMargin
            NMXmlHelper.WriteFloat(writer, "boundaryDefaultMargin", this._defaultBoundarySettings.Margin);
            // boundaryDefaultInheritsLineColor
            NMXmlHelper.WriteBoolean(writer, "boundaryDefaultInheritsLineColor", this._defaultBoundarySettings.InheritsLineColor);
            // boundaryDefaultDrawsFill
            NMXmlHelper.WriteBoolean(writer, "boundaryDefaultDrawsFill", this._defaultBoundarySettings.DrawsFill);
            // boundaryDefaultDrawsLine
            NMXmlHelper.WriteBoolean(writer, "boundaryDefaultDrawsLine", this._defaultBoundarySettings.DrawsLine);
        }

        #endregion

        NMDocumentPackage _package;
        
        /// <summary>
        /// Holds the document's resource data and serves as ResourceProvider; both Dispose paths
        /// dispose it.
        /// </summary>
        internal NMDocumentPackage Package
        {
            get
            {
                return _package;
            }
            set
            {
                _package = value;
            }
        }

        /// <summary>
        /// Routes every resource lookup to Package, so replacing Package replaces the provider as
        /// well.
        /// </summary>
        internal override IResourceProvider ResourceProvider
        {
            get
            {
                return Package;
            }
        }

        #region Save

        /// <summary>
        /// Stores the path as Filename first when asked, so the written XML carries it. File.Create
        /// creates the file or truncates an existing one. IsDirty is cleared only after
        /// Save(Stream) returns without throwing.
        /// </summary>
        public void Save(string filePath, bool saveFileName)
        {
            if (saveFileName)
                this.Filename = filePath;
            using (Stream getData = File.Create(filePath))
            {
                Save(getData);
                this.IsDirty = false;
            }
        }

        /// <summary>
        /// Stamps the save time, the saving editor and the next revision number before anything is
        /// written, so the file carries them; these private setters record no undo step and do not
        /// mark the document dirty. Resources that are no longer used are cleaned up, and missing
        /// or damaged ones handled, before the package serializes the document and writes itself to
        /// the stream. Clearing IsDirty is left to the caller.
        /// </summary>
        public void Save(Stream stream)
        {
            LastSaveDate = DateTime.Now;
            LastSavedWith = EditorInformation.CreateInstance();
            RevisionNumber += 1;
            CleanUpResources();
            CheckResourcesConsistency(this, LogSeverity.Error);
            Package.SaveDocument(this);
            Package.SavePackage(stream);
        }

        /// <summary>
        /// Checks the Correctness of the NMResources in Maps and Branches.
        /// Corrects the Image data if possible.
        /// </summary>
        static void CheckResourcesConsistency(NMMapsDoc doc, LogSeverity severity)
        {
            // access the document resource provider
            var dummy = doc.ResourceProvider;
            // Reads every ResourceProvider getter from the document down to each graphic and
            // discards the result, so whatever those getters do happens before ResourcesInUse is
            // collected.
            foreach (NMMap map in doc.Maps)
            {
                // access the map resource provider
                var dummyMap = map.ResourceProvider;
                foreach (NMMapBranch branch in map.AllBranches())
                {
                    // access the branch resource provider
                    var dummyBranch = branch.ResourceProvider;
                    foreach (NMGraphic node in branch.AllGraphics(false,false))
                    {
                        // access the graphic resource provider
                        var dummyGraphic = node.ResourceProvider;
                    }
                }
            }
            // A snapshot is taken because the loop renames resources, which changes what the lazy
            // ResourcesInUse would yield.
            var resourceNames = new List<string>(doc.ResourcesInUse);
            foreach (string resourceName in resourceNames)
            {
                // Empty names are ignored.
                if (string.IsNullOrEmpty(resourceName))
                    continue;
                // check the resourceName
                if (!doc.ResourceProvider.HasData(resourceName))
                {
                    // A referenced name with no data in the provider is logged at the caller's
                    // severity, and its references are cleared through RenameResource with null.
                    Logger.Shared.Log(severity, "resourceprovider doesn't contain specified resource", resourceName, "removing resource");
                    doc.RenameResource(resourceName, null);
                    // check if the resource is an image resource and try to correct the data if nessesary
                }
                else if (resourceName.StartsWith("Images/", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only names under Images/ whose extension starts with .nm, ignoring case, are
                    // checked for data that cannot be turned into an image.
                    string extension = Path.GetExtension(resourceName);
                    // check the extension for MineTro image
                    if (extension.StartsWith(".nm", StringComparison.InvariantCultureIgnoreCase))
                    {
                        byte[] data = doc.ResourceProvider.LoadData(resourceName);
                        // Null or empty data, and data that already converts to an image, are left
                        // alone.
                        if (data != null && data.Length > 0 && ImageUtil.GetImage(data) == null)
                        {
                            // from here the image data exists but can not be converted to an image (which is usually an bug)                            
                            byte[] test = ReorderImageData(data, false); // move the tail of the data to the front
                            // The non-platinum tail length is tried first. If that works, the two
                            // characters after the dot are dropped from the extension, so .nmabc
                            // becomes .abc. Otherwise, for extensions starting with .nml, the
                            // platinum tail length is tried and three characters are dropped, so
                            // .nmlabc becomes .abc.
                            string newName = null;
                            if (ImageUtil.GetImage(test) != null)
                            {
                                newName = resourceName.Replace(extension, extension.Remove(1, 2));
                            }
                            else if (extension.StartsWith(".nml", StringComparison.InvariantCultureIgnoreCase) )
                            {
                                test = ReorderImageData(data, true); // move the tail of the data to the front
                                if (ImageUtil.GetImage(test) != null)
                                {
                                        newName = resourceName.Replace(extension, extension.Remove(1, 3));
                                }
                            }
                            // Without a working reordering, newName stays null and the resource is
                            // left unchanged.
                            if(!string.IsNullOrEmpty(newName))
                            {
                                // AddData returns the name actually stored, which may differ from
                                // the one requested; references are renamed to that returned name,
                                // then the old data is removed and a warning is logged.
                                newName = doc.ResourceProvider.AddData(newName, test);
                                doc.RenameResource(resourceName, newName);
                                doc.ResourceProvider.RemoveObject(resourceName);
                                Logger.Shared.Log(LogSeverity.Warning, "corrected corrupted image data", string.Format("replaced resource {0} with {1}", resourceName, newName));
                            }
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Moves the last bytes of the image data (432, or 321 if platinum is set) to the front.
        /// </summary>
        static byte[] ReorderImageData(byte[] data, bool platinum)
        {
            // Works on a clone, so the caller's array is unchanged. Example: with 1000 bytes and a
            // tail of 432, bytes 568 to 999 move to 0 to 431, and bytes 0 to 567 move to 432 to
            // 999. The data must hold at least tailLength bytes, because a shorter array gives a
            // negative source offset that Buffer.BlockCopy rejects.
            byte[] retval = (data.Clone() as byte[]);
            int tailLength = platinum ? 321 : 432;
            byte[] tail = new byte[tailLength];
            // save the last tailLength bytes
            System.Buffer.BlockCopy(retval, retval.Length - tailLength, tail, 0, tailLength);
            // shift the beginning part back by tailLength bytes (overwriting the saved tail)
            System.Buffer.BlockCopy(retval, 0, retval, tailLength, retval.Length - tailLength);
            // copy the saved tail into the front
            System.Buffer.BlockCopy(tail, 0, retval, 0, tailLength);
            return retval;
        }

        #endregion
    }
}
