using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

using MineTro.Data.Collections;
using MineTro.Data.Graphics;
using MineTro.Data.Styles;
using MineTro.Data.Utils;
using MineTro.Search;
using MineTro.Utils;
using MineTro.Utils.Collections;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Data
{
    public partial class NMMapBranch : NMBase, ICommonDataObject, IUndoSource, IXmlSerializable, IFilter
    {
        public NMMapBranch() : this(null, null, PointF.Empty)
        {
        }

        #region Map
        public override ElementBase ParentElement
        {
            get { return Parent ?? (ElementBase)Map; }
            protected set { }
        }

        public NMMap Map
        {
            get
            {
                if (Parent != null)
                    return Parent.Map;

                return _map;
            }
            
            internal set
            {
                if (_map == value)
                    return; 

                if (_map != null && value != null)
                    throw new InvalidOperationException("this branch already belongs to a different map");

                _map = value;
                
                if (ConnectionGraphic != null)
                    ConnectionGraphic.UpdateBounds();

                foreach (var child in Children)
                    child.Map = value;
            }
        }
        #endregion

        public string PlainText
        {
            get { return EnclosedTextArea != null ? EnclosedTextArea.Text.String : null; }
        }

        public override UndoManager UndoManager
        {
            get { return Map == null ? null : Map.UndoManager; }
        }

        public NMList<NMMapBranch> Children
        {
            get { return _children; }
        }

        public NMList<NMGraphic> AttachedGraphics
        {
            get { return _attachedGraphics; }
        }


        public string FriendlyName
        {
            get { return MsgStr.Branch; }
        }


        public NMMapBranch Parent
        {
            get { return _parent; }

            internal set
            {
                _parent = value;

                // Always recreate connection graphic after changing parent - it holds value
                // for direction which depends on the 'IsLeftOfRoot'.  If we don't set explicitly
                // to null it will keep using the cached connection graphic
                ConnectionGraphic = null;

                bool parentisroot = ( _parent == null );

                foreach ( NMMapBranch lbranch in Children )
                {
                    if ( parentisroot == false || !( lbranch.ConnectionGraphic is NMTitleConnection ) || parentisroot || !( lbranch.ConnectionGraphic is NMChildConnection ) )
                        lbranch.ConnectionGraphic = null;
                }
            }
        }

        internal Styles.Theme Theme
        {
            get { return Map == null ? null : Map.Theme; }
        }

        public virtual string OutlineNumber
        {
            get { return Parent != null && Parent.ShowChildrenOutlineNumbers ? _outlineNumber : null; }
            internal set 
            {
                if (_outlineNumber != value)
                {
                    var old = _outlineNumber;

                    _outlineNumber = value;

                    if (IsUndoingOrRedoing) 
                        return;

                    using (var fu = UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, String.Empty)))
                    {
                        try
                        {
                            BeginMovingGraphics();

                            UndoManager.Add(this, () => OutlineNumber = old);

                            NMTextArea tarea = GetOutlineNumberTextArea();
                            tarea.Text.String = value;
                            ResizeForEnclosedGraphics();
                        }
                        finally
                        {
                            EndMovingGraphics();
                        }
                    }
                }
            }
        }

        public bool ShowOutlineNumber
        {
            get
            {
                if ( IsRoot )
                    return false;

                if ( Map != null )
                {
                    if ( Map.OutlineNumbersToLevel > 0 && Map.OutlineNumbersToLevel < Level || !Map.DisplayingOutlineNumbers )
                        return false;
                }

                return Parent != null && Parent.ShowChildrenOutlineNumbers;
            }
        }

        public void AddScreenWriterText(SCRIPT_EXPORT args, StringBuilder builder)
        {
            bool includePrefixes = !((args & SCRIPT_EXPORT.INCLUDE_RTF_COMMANDS) == 0);

            if (IsHidden && ((args & SCRIPT_EXPORT.INCLUDE_HIDDEN_BRANCHES) == 0))
                return;

            if (((args & SCRIPT_EXPORT.INCLUDE_BRANCHES_WITHOUT_SCRIPT) != 0) || (ScreenwriterText.Length > 0))
            {
                if ((args & SCRIPT_EXPORT.INCLUDE_TEXT) != 0)
                {
                    if (includePrefixes)
                        builder.Append(@"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 ");
                    if (Map.DisplayingOutlineNumbers && !String.IsNullOrEmpty(OutlineNumber))
                    {
                        builder.Append(OutlineNumber);
                        builder.Append(' ');
                    }
                    builder.Append(EnclosedTextArea.Text.String);
                    if (includePrefixes)
                        builder.Append(@"\par}");
                    builder.Append("\n");
                }

                if ((args & SCRIPT_EXPORT.INCLUDE_DISABLED_BRANCHES) != 0 || PrintScreenWriterText)
                {
                    for (int i = 0; i < ScreenwriterText.Text.LineCount; ++i)
                    {
                        PowerGui.Text.Fragment sentence = ScreenwriterText.Text.Text.GetLine(i);

                        if (sentence.Length > 0 && sentence[sentence.Length - 1] == '\n')
                            --sentence.Length;

                        var sentenceString = sentence.ToString();

                        var style = ScreenWriterXml.GetStyle(ScreenwriterText.Text, i);

                        switch (style)
                        {
                            case ScreenWriterXml.SWStyle.Parenthetical:
                                sentenceString = "(" + sentenceString + ")";
                                break;
                        }

                        if (includePrefixes)
                        {
                            // get sceenwriting style and prefix with the correct rtf header style
                            switch (style)
                            {
                                case ScreenWriterXml.SWStyle.Scene:
                                    builder.Append(@"{\pard\plain \ql \caps\sb240\f0\fs24\s1\fi0\ri144\li2160 ");
                                    break;
                                case ScreenWriterXml.SWStyle.Action:
                                    builder.Append(@"{\pard\plain \ql \sb240\f0\fs24\s2\fi0\ri144\li2160 ");
                                    break;
                                case ScreenWriterXml.SWStyle.CharacterName:
                                    builder.Append(@"{\pard\plain \ql \caps\sb240\f0\fs24\s3\fi0\ri144\li5328 ");
                                    break;
                                case ScreenWriterXml.SWStyle.Parenthetical:
                                    builder.Append(@"{\pard\plain \ql \sb0\f0\fs24\s4\fi-140\ri3600\li4320 ");
                                    break;
                                case ScreenWriterXml.SWStyle.Dialogue:
                                    builder.Append(@"{\pard\plain \ql \sb0\f0\fs24\s5\fi0\ri2016\li3600 ");
                                    break;
                                case ScreenWriterXml.SWStyle.Transition:
                                    builder.Append(@"{\pard\plain \qr \caps\sb240\f0\fs24\s6\fi0\ri144\li2160 ");
                                    break;
                                case ScreenWriterXml.SWStyle.Shot:
                                    builder.Append(@"{\pard\plain \ql \caps\sb240\f0\fs24\s7\fi0\ri144\li2160 ");
                                    break;
                                case ScreenWriterXml.SWStyle.Title:
                                    builder.Append(@"{\pard\plain \qc \sb240\f0\fs24\s8\fi0\ri144\li2160 ");
                                    break;
                                case ScreenWriterXml.SWStyle.General:
                                    builder.Append(@"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 ");
                                    break;
                                default:
                                    builder.Append(@"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 ");
                                    break;
                            }
                        }

                        builder.Append(sentenceString);

                        // write rtf command to mark paragraph end
                        if (includePrefixes)
                            builder.Append(@"\par}");
                    }
                }

                if ((args & SCRIPT_EXPORT.INCLUDE_TEXT) != 0 && (args & SCRIPT_EXPORT.INCLUDE_ATTACHED_TEXT) != 0)
                {
                    foreach (NMGraphic gr in AttachedGraphics)
                    {
                        NMTextArea grt = gr as NMTextArea;

                        if (grt != null && grt.Text.Length != 0)
                        {
                            // Add rule before each
                            if (includePrefixes)
                                builder.Append(@"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 ");
                            builder.Append("+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
                            if (includePrefixes)
                                builder.Append(@"\par}");
                            builder.Append("\n");
                            if (includePrefixes)
                                builder.Append(@"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 ");
                            builder.Append(grt.Text.String);
                            if (includePrefixes)
                                builder.Append(@"\par}");
                            builder.Append("\n");
                        }
                    }
                }

                if ((args & SCRIPT_EXPORT.INCLUDE_TEXT) != 0 && (args & SCRIPT_EXPORT.INCLUDE_LONG_TEXT) != 0)
                {
                    foreach (NMAttachedText nat in BranchNotes)
                    {
                        if (nat.Text != null && nat.Text.Length > 0)
                        {
                            // Add rule before each
                            if (includePrefixes)
                                builder.Append(@"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 ");
                            builder.Append("+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
                            if (includePrefixes)
                                builder.Append(@"\par}");
                            builder.Append("\n");
                            if (includePrefixes)
                                builder.Append(@"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 ");
                            builder.Append(nat.Text.String);
                            if (includePrefixes)
                                builder.Append(@"\par}");
                            builder.Append("\n");
                        }
                    }
                }

                if ((args & SCRIPT_EXPORT.INCLUDE_TEXT) != 0)
                {
                    // Add rule at end
                    if (includePrefixes)
                        builder.Append(@"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 ");
                    builder.Append("-------------------------------------------------------------");
                    if (includePrefixes)
                        builder.Append(@"\par}");
                    builder.Append("\n");
                }
            }

            foreach (NMMapBranch b in Children)
                b.AddScreenWriterText(args, builder);
        }

        public PowerGui.Text.Document ToScreenWriterDocument(SW_INCL options)
        {
            var document = new PowerGui.Text.Document();
            AddToScreenWriterDocument(options, document);
            return document;
        }

        void AddSWDoc(PowerGui.Text.Document doc, ScreenWriterXml.SWStyle style, PowerGui.Text.Document toAdd)
        {
            if (toAdd == null || toAdd.Length == 0)
                return;

            int start = doc.Length;
            doc.Append(toAdd);
            ScreenWriterXml.SetStyle(doc, start, doc.Length - start, style);
        }

        public void AddToScreenWriterDocument(SW_INCL options, PowerGui.Text.Document doc)
        {
            if (IsHidden && ((options & SW_INCL.HIDDEN) == 0))
                return;

            if (((options & SW_INCL.BR_WO_SCRIPT) != 0) || (ScreenwriterText.Length > 0))
            {
                PowerGui.Text.Document textDocument;
                
                if ((options & SW_INCL.MM_TEXT) != 0)
                {
                    textDocument = new PowerGui.Text.Document();

                    if (Map.DisplayingOutlineNumbers && !String.IsNullOrEmpty(OutlineNumber))
                    {
                        textDocument.Append(OutlineNumber);
                        textDocument.Append(" ");
                    }
                    textDocument.Append(EnclosedTextArea.Text.Text);
                    if (textDocument.Length > 0)
                        textDocument.Append("\n");
                    AddSWDoc(doc, ScreenWriterXml.SWStyle.General, textDocument);
                }

                if ((options & SW_INCL.ALL_SCRIPT) != 0 || PrintScreenWriterText)
                {
                    doc.Append(ScreenwriterText.Text);
                    if (ScreenwriterText.Length > 0)
                        doc.Append("\n");
                }

                if (((options & SW_INCL.MM_TEXT) != 0) && ((options & SW_INCL.ATTACHED_GR_TEXT) != 0))
                {
                    foreach (NMGraphic gr in AttachedGraphics)
                    {
                        NMTextArea grt = gr as NMTextArea;

                        if (grt != null && grt.Text.Length != 0)
                        {
                            // Add rule before each
                            textDocument = new PowerGui.Text.Document();
                            textDocument.Append("+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++\n");
                            textDocument.Append(grt.Text.String);
                            textDocument.Append("\n");
                            AddSWDoc(doc, ScreenWriterXml.SWStyle.General, textDocument);
                        }
                    }
                }

                if (((options & SW_INCL.MM_TEXT) != 0) && ((options & SW_INCL.LONG_TEXT) != 0))
                {
                    foreach (NMAttachedText nat in BranchNotes)
                    {
                        if (nat.Text != null && nat.Text.Length > 0)
                        {
                            // Add rule before each
                            textDocument = new PowerGui.Text.Document();
                            textDocument.Append("+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++\n");
                            textDocument.Append(nat.Text.String);
                            textDocument.Append("\n");
                            AddSWDoc(doc, ScreenWriterXml.SWStyle.General, textDocument);
                        }
                    }
                }

                if ((options & SW_INCL.MM_TEXT) != 0)
                {
                    // Add rule at end
                    textDocument = new PowerGui.Text.Document();
                    textDocument.Append("-------------------------------------------------------------\n");
                    AddSWDoc(doc, ScreenWriterXml.SWStyle.General, textDocument);
                }
            }

            foreach (NMMapBranch b in Children)
                b.AddToScreenWriterDocument(options, doc);
        }

        public IEnumerable<String> ScreenwriterScenes
        {
            get 
            {
                if (HasScreenwriterText)
                    return GetAllLinesWithScreenwritingStyleFromDocument(ScreenWriterXml.SWStyle.Scene, ScreenwriterText);
                    
                return new List<string>();
            }
        }


        public IEnumerable<String> ScreenwriterCharacters
        {
            get 
            {
                if ( HasScreenwriterText )
                    return GetAllLinesWithScreenwritingStyleFromDocument(ScreenWriterXml.SWStyle.CharacterName, ScreenwriterText);
                
                return new List<string>();
            }
        }


        IEnumerable<string> GetAllLinesWithScreenwritingStyleFromDocument(ScreenWriterXml.SWStyle styleToFind, NMRichText text)
        {
            foreach( var item in text.Text.LineStyle)
            {
                var style = ScreenWriterXml.GetStyle(item);
                if (style == styleToFind)
                    for (int i = 0; i < item.Length; ++i)
                        yield return text.Text.Text.GetLine(i + item.Location).ToString();
            }
        }

        public bool HasScreenwriterText
        {    
            get 
            { 
                return ScreenwriterText != null && ScreenwriterText.Length > 0;
            }
        }

        public virtual NMRichText ScreenwriterText
        {
            get
            {
                if (_screenwriterText == null)
                {
                    _screenwriterText = new NMRichText(this);
                    _screenwriterText.TextChanged += _screenwriterText_DocumentChanged;
                }

                return _screenwriterText;
            }
            internal set
            {
                if (object.Equals(_screenwriterText, value))
                    return;

                using (var group = UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ScreenwriterText")))
                {
                    IsDirty = true;

                    var oldValue = _screenwriterText;
                    UndoManager.Add(this, () => ScreenwriterText = oldValue);

                    
                    if (_screenwriterText != null)
                        _screenwriterText.TextChanged -= _screenwriterText_DocumentChanged;

                    _screenwriterText = value;


                    if (_screenwriterText != null)
                        _screenwriterText.TextChanged += _screenwriterText_DocumentChanged;

                    OnScreenwriterTextChanged(new GenericEventArgs<NMRichText>(value));
                }
            }
        }


        void _screenwriterText_DocumentChanged(object sender, GenericEventArgs<NMRichText> e)
        {
            using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Text")))
            {
                OnScreenwriterTextChanged(e);
            }
        }
        
        protected virtual void OnScreenwriterTextChanged(MineTro.Utils.GenericEventArgs<NMRichText> e)
        {
            if (_hadScreenwriterText != HasScreenwriterText)
            {
                _hadScreenwriterText = HasScreenwriterText;

                ResizeForSuffixImages();
                OnInvalidateArea(BranchBounds);
            }

            if (_screenwriterTextChanged != null)
                _screenwriterTextChanged(this, e);
        }

        public virtual bool PrintScreenWriterText
        {
            get { return _printScreenWriterText; }
            set
            {
                if ( object.Equals( _printScreenWriterText, value))
                    return;

                using (var group = UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "PrintScreenWriterText")))
                {
                    IsDirty = true;

                    var oldValue = _printScreenWriterText;
                    UndoManager.Add(this, () => PrintScreenWriterText = oldValue);

                    _printScreenWriterText = value;

                    if (!IsLoading && !IsUndoingOrRedoing)
                        OnInvalidateArea(BoundsOfScreenwriterTextIndicator());

                    OnPrintScreenWriterTextChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnPrintScreenWriterTextChanged(MineTro.Utils.GenericEventArgs<bool> e)
        {
            if (_printScreenWriterTextChanged != null)
                _printScreenWriterTextChanged(this, e);
        }

        private EventHandler<GenericEventArgs<NMRichText>> _screenwriterTextChanged;
        private EventHandler<GenericEventArgs<bool>> _printScreenWriterTextChanged;
        public event EventHandler<GenericEventArgs<NMRichText>> ScreenwriterTextChanged
        {
            add { _screenwriterTextChanged += value; }
            remove { _screenwriterTextChanged -= value; }
        }

        public event EventHandler<GenericEventArgs<bool>> PrintScreenWriterTextChanged
        {
            add { _printScreenWriterTextChanged += value; }
            remove { _printScreenWriterTextChanged -= value; }
        }

        public bool IsResourceAllocated(NMResource resource)
        {
            return resource != null && IsResourceAllocated(resource.ResourceIdentifier);
        }
        
        public bool IsResourceAllocated(string identifier)
        {
            return AllocatedResourcesIdentifiers.Contains(identifier);
        }

        public virtual uint CountOfAttachedTextArray()
        {
            return (uint)BranchNotes.Count;
        }

        public void InsertObjectInAttachedTextArrayAtIndex(NMAttachedText obj, uint theIndex)
        {
            BranchNotes.Insert((int)theIndex, obj);
        }

        public NMAttachedText ObjectInAttachedTextArrayAtIndex(uint theIndex)
        {
            return BranchNotes.Count <= theIndex ? null : BranchNotes[(int)theIndex];
        }

        public NMAttachedText[] AttachedTextArray()
        {
            return BranchNotes.ToArray();
        }

        public NMMapBranch AddChildOfType(GRAPHIC_CLASS branchType)
        {
            return CreateChild(branchType);
        }

        public float EffectiveBoundaryMargin()
        {
            if ( !HasBoundary )
                return 0.0f;

            return BoundarySettings.Margin + BoundarySettings.LineWidth;
        }

        public Color BoundaryLineColor
        {
            get 
            { 
                if (BoundarySettings.InheritsLineColor)
                    return MainGraphic.InheritedStrokeColor();
                
                return BoundarySettings.LineColor; 
            }

        }

        public void ReSortChildrenByPositionRecursively(bool recursive)
        {
            Children.CocktailSort(LayoutEngine.GetBranchPositionComparison(this));

            if (recursive)
                foreach (NMMapBranch child in Children)
                    child.ReSortChildrenByPositionRecursively(true);
        }

        public NMMapBranch[] AllBranchesAboveMe()
        {
            return AllBranchesAboveBelowMe(true).ToArray();
        }

        public NMMapBranch[] AllBranchesBelowMe()
        {
            return AllBranchesAboveBelowMe(false).ToArray();
        }

        internal List<NMMapBranch> AllBranchesAboveBelowMe(bool above)
        {
            List<NMMapBranch> si = new List<NMMapBranch>();

            if (Parent == null)
                return si;
            
            float fme = BranchBounds.Middle().Y;

            foreach (NMMapBranch lbranch in Parent.Children)
            {
                if (lbranch == this || lbranch.IsLeftOfParent != IsLeftOfRoot)
                    continue;

                // always recompute since branch's head can grow upwards...

                float themiddle = lbranch.BranchBounds.Middle().Y;

                if (above ? (themiddle < fme) : (themiddle > fme))
                    si.Add(lbranch);
            }

            if (Parent != null && Parent.Parent != Map.Root)
                si.AddRange(Parent.AllBranchesAboveBelowMe(above));

            return si;
        }

        public virtual List<PointF> GetBoundaryPoints()
        {
            List<PointF> ppoints = Geometry.GetOutline(GetAllBranchOutlinePoints(true, false, false));

            float margin = EffectiveBoundaryMargin();
            if (Map != null)
                margin += Map.RepelDistance;

            ppoints = Geometry.GetWiderPolygon(ppoints, margin);

            return ppoints;
        }

        public IEnumerable<PointF> GetAllBranchOutlinePoints(bool onlyVisible, bool includeGraphics, bool includeBoundary)
        {
            foreach (NMMapBranch branch in AllBranches(onlyVisible))
            {
                foreach (PointF point in Geometry.GetVertices(branch.BranchBounds))
                    yield return point;

                if (includeBoundary && branch.HasBoundary)
                {
                    foreach (PointF point in branch.GetBoundaryPoints())
                        yield return point;
                }

                if (!includeGraphics) continue;
                foreach (NMGraphic graphic in branch.AllGraphics(GraphicEnumFlags.AttachedGraphics))
                {
                    foreach (PointF point in Geometry.GetVertices(graphic.Bounds))
                        yield return point;
                }
            }
        }

        public NMMapBranch Clone()
        {
            var clone = FromXmlCopy(XmlCopy());
            clone.SetBranchesNumber(0);
            return clone;
        }

        public string XmlCopy()
        {
            GC.Collect();

            SetBranchesNumber(0);

            StringBuilder output = new StringBuilder();
            XmlWriter xmlOut = XmlWriter.Create(output);

            try
            {
                xmlOut.WriteStartElement("BranchXmlCopy");
                xmlOut.WriteStartElement("ResourceData");

                ResourcesHelper.WriteXml(xmlOut, ResourcesInUse, ResourceProvider);

                xmlOut.WriteEndElement();

                xmlOut.WriteStartElement("Branch-xml");
                WriteXml(xmlOut);
                xmlOut.WriteEndElement();

                // add extra elements that aren't serialized when writing a branch normally..
                xmlOut.WriteStartElement("BranchesExtraInfo");

                foreach (var branch in AllBranches(false))
                {
                    xmlOut.WriteStartElement("Branch");

                    xmlOut.WriteElementString("Number", XmlConvert.ToString(branch.BranchNumber));
                    xmlOut.WriteElementString("EnclosedGraphicsWidth", XmlConvert.ToString(branch.CachedEnclosedGraphicWidth));
                    xmlOut.WriteElementString("SuffixImagesWidth", XmlConvert.ToString(branch.CachedSuffixImageWidth));

                    xmlOut.WriteEndElement();
                }

                xmlOut.WriteEndElement();
                xmlOut.WriteEndElement(); 
            }
            finally
            {
                xmlOut.Close();
            }

            return output.ToString();
        }

        public static NMMapBranch FromXmlCopy(string xml)
        {        
            NMMapBranch branch = null;

            // Read source xml
            using (StringReader reader = new StringReader(xml))
            {
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                XPathDocument doc = new XPathDocument(XmlReader.Create(reader, settings));
                XPathNavigator nav = doc.CreateNavigator();

                XPathNavigator mybranch = null;
            
                // Create branch from xml..
                mybranch = nav.SelectSingleNode("BranchXmlCopy/Branch-xml/NMMapBranch");
                if (mybranch != null)
                { 
                    branch = new NMMapBranch();
                    branch.ReadXml(mybranch.ReadSubtree());
                }
                else return null;


                mybranch = nav.SelectSingleNode("BranchXmlCopy/ResourceData");

                if (mybranch != null)
                {
                    var resChanges = ResourcesHelper.FillFromXml(mybranch.InnerXml, branch.ResourceProvider);

                    foreach (var resChange in resChanges)
                        branch.RenameResource(resChange.Key, resChange.Value);
                }


                var extrainfo = new Dictionary<int, BranchExtraInfo>();

                foreach (XPathNavigator saveinfobranch in nav.Select("BranchXmlCopy/BranchesExtraInfo/Branch"))
                {
                    BranchExtraInfo bei = null;

                    mybranch = saveinfobranch.SelectSingleNode("Number");
                    if (mybranch != null)
                    {
                        extrainfo[XmlConvert.ToInt32(mybranch.Value)] = bei = new BranchExtraInfo();
                        mybranch = saveinfobranch.SelectSingleNode("EnclosedGraphicsWidth");

                        if (mybranch != null)
                            bei.EnclosedGraphicsWidth = XmlConvert.ToSingle(mybranch.Value);

                        mybranch = saveinfobranch.SelectSingleNode("SuffixImagesWidth");
                            
                        if (mybranch != null)
                            bei.SuffixImagesWidth = XmlConvert.ToSingle(mybranch.Value);
                    }
                }


                BranchExtraInfo info;

                foreach (var copiedBranch in branch.AllBranches(false))
                {
                    copiedBranch.IsLoading = true;
                    

                        if (extrainfo.TryGetValue(copiedBranch.BranchNumber, out info))
                        {
                            if (info.EnclosedGraphicsWidth != null)
                                copiedBranch.CachedEnclosedGraphicWidth = info.EnclosedGraphicsWidth.Value;
                            if (info.SuffixImagesWidth != null)
                                copiedBranch.CachedSuffixImageWidth = info.SuffixImagesWidth.Value;
                        }

                    copiedBranch.IsLoading = false;
                }
           
           
            }

            return branch;
        }

        public virtual Color BoundaryInheritedStrokeColor()
        {
            if (BoundarySettings.InheritsLineColor)
                return MainGraphic.InheritedStrokeColor();

            return BoundarySettings.LineColor;
        }

        public void RefreshAutomaticCheckboxState()
        {
            _checkBoxStateRefreshing = true;

            try
            {

            foreach (NMMapBranch child in Children)
                child.RefreshAutomaticCheckboxState();

            CheckState was = _automaticCheckboxState;

            if (was != CalculatedAutomaticCheckboxState())
            {
                _automaticCheckboxState = CalculatedAutomaticCheckboxState();
                OnInvalidateArea(BoundsOfCheckbox());
            }

            }
            finally
            {
                _checkBoxStateRefreshing = false;
            }
        }

        public virtual CheckState CalculatedAutomaticCheckboxState()
        {
            if (!Map.AutomaticCheckboxes || Children.Count == 0)
                return _checkBoxState;

            if (CollectionHelper<NMMapBranch>.AreAllSameValue(Children, branch => branch._automaticCheckboxState))
                return Children[0]._automaticCheckboxState;

            return CheckState.Indeterminate;
        }

        public class BranchExtraInfo
        {
            public float? EnclosedGraphicsWidth
            {
                get; set;
            }

            public float? SuffixImagesWidth
            {
                get; set;
            }
        }

    }
}
