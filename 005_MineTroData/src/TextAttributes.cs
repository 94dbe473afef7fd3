using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Imaging;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Drawing;
using MineTro.Utils.Logging;
using MineTro.Extensibility;

namespace MineTro.Data
{
    public class TextureImage : IXElementConvertible
    {
        #region Fields
        private String _imageRef;
        private double _opacity;
        private double _scale = 0.5;
        private BitmapImage _bitmapImage;
        private Tuple<Color, double> _cachedAvgColor = null;
        #endregion


        public TextureImage()
        {

            this.Opacity = 1;
        }


        /// <summary>
        /// Gets and sets the resource path of the image
        /// </summary>
        public string ImageRef
        {
            get
            {
                return _imageRef;
            }
            set
            {
                _imageRef = value;
                _bitmapImage = null;
                //Invalidate cached average color
                _cachedAvgColor = null;
            }
        }


        /// <summary>
        /// Gets and sets the opacity of the texture
        /// </summary>
        public double Opacity
        {
            get
            {
                return _opacity;
            }
            set
            {
                _opacity = value;
            }
        }

        /// <summary>
        /// Gets and sets the scale of the texture
        /// </summary>
        public double Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                _scale = value;
            }
        }

        public TextureImage Clone()
        {
            TextureImage image = new TextureImage();
            image.FromXElement(this.ToXElement());
            image._cachedAvgColor = this._cachedAvgColor;
            image._bitmapImage = this._bitmapImage;
            return image;
        }

        /// <summary>
        /// Gets a bitmap representation of the image. This bitmap may not actually contain the data
        /// as bitmap.IsLoaded is not guaranteed true.
        /// </summary>
        public BitmapImage BitmapImage
        {
            get
            {
                //We cache it in memory now...
                // If our Xzf textures ever start having animated textures,
                // we may have to roll back this cache
                if (_bitmapImage == null && !String.IsNullOrEmpty(this.ImageRef))
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(ResourceManager.GetResourcePath(this.ImageRef));
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    bitmap.Freeze();
                    _bitmapImage = bitmap;
                }
                return _bitmapImage;
            }
        }



        private static bool IsFirstChannelBelowHalf(byte[] pixel) => pixel[0] < 128;

        /// <summary>
        /// Gets the average color of the image and the share of the image it covers.
        /// </summary>
        public Tuple<Color, double> AverageImageColorAndCoverage
        {
            get
            {
                if (_cachedAvgColor == null)
                {
                    //Initialize
                    _cachedAvgColor = new Tuple<Color, double>(Colors.Transparent, 0);
                    if (!String.IsNullOrEmpty(this.ImageRef))
                    {
                        try
                        {
                            using (var img = System.Drawing.Image.FromFile(ResourceManager.GetResourcePath(_imageRef)))
                            {
                                float coverage;
                                var c = MineTro.Utils.Drawing.ColorHelper.ToColor(MineTro.Utils.Drawing.Image.GetAverageColor(img, IsFirstChannelBelowHalf, out coverage));
                                if (coverage != 0)
                                {
                                    var val = new Tuple<Color, double>(c, coverage);
                                    _cachedAvgColor = val;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            //We could not determine the image color. Use white with
                            //full coverage. That way, text will show as usual then.
                            _cachedAvgColor = new Tuple<Color, double>(Colors.White, 1);
                        }
                    }
                }

                return _cachedAvgColor;
            }
        }

        /// <summary>
        /// Converts the TextureImage into an XElement with the name "TextureImage".
        /// <seealso cref="ToXElement(String)"/>
        /// </summary>
        /// <returns></returns>
        public XElement ToXElement()
        {
            return ToXElement("TextureImage");
        }


        /// <summary>
        /// Converts the TextureImage into an XElement.
        /// </summary>
        /// <param name="name">The name to use.</param>
        /// <returns></returns>
        public XElement ToXElement(String name)
        {
            XElement element = new XElement(name);

            element.SetAttributeValue("ImageRef", this.ImageRef);
            element.SetAttributeValue("Opacity", XmlHelper.GetStringValue(this.Opacity));
            element.SetAttributeValue("Scale", XmlHelper.GetStringValue(this.Scale));
            return element;
        }


        /// <summary>
        /// Sets the values back from an XElement.
        /// <seealso cref="ToXElement()"/>
        /// </summary>
        /// <param name="element"></param>
        public void FromXElement(XElement element)
        {
            this.ImageRef = element.Attribute("ImageRef").GetValue();

            if (element.Attribute("Opacity") != null)
            {
                this.Opacity = (double)XmlHelper.ReadSimpleValue(typeof(double), element.Attribute("Opacity").GetValue());
            }
            if (element.Attribute("Scale") != null)
            {
                this.Scale = (double)XmlHelper.ReadSimpleValue(typeof(double), element.Attribute("Scale").GetValue());
            }
        }
    }

    public class TextStyle : Style
    {
        private static AttachedProperty FontProperty;
        private static AttachedProperty FontWeightProperty;
        private static AttachedProperty FontStyleProperty;
        private static AttachedProperty FontColorProperty;
        private static AttachedProperty FontSizeProperty;

        static TextStyle()
        {
            FontProperty = AttachedProperty.RegisterProperty(null, PayloadLoader.LookupString(6770), typeof(NMFont), new AttachedPropertyMetadata(new NMFont(FontSet.ThemeFontNames.Topic1.ToString())));
            FontWeightProperty = AttachedProperty.RegisterProperty(null, PayloadLoader.LookupString(6777), typeof(string));
            FontStyleProperty = AttachedProperty.RegisterProperty(null, PayloadLoader.LookupString(6792), typeof(string));
            FontColorProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(6821), PayloadLoader.LookupString(6831), typeof(string), new AttachedPropertyMetadata(PayloadLoader.LookupString(6852)));
            FontSizeProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(6744), PayloadLoader.LookupString(6862), typeof(double));
        }

        #region Font handling

        internal TextStyle() : this("Text")
        {
        }

        internal TextStyle(string id) : base(id)
        {
        }

        internal TextStyle(XElement element) : base(element)
        {
        }


        /// <summary>
        /// Gets the common font of the text.
        /// </summary>
        public NMFont NMFont 
        {
            get
            {
                return this.Font;
            }
        }

        /// <summary>
        /// Gets the current font face
        /// </summary>
        public FontFamily CurrentFontFamily
        {
            get
            {
                try
                {
                    return this.Font.GetFontFamily(this.TopicNodeView.Node.Map.FontSet);
                }
                catch (Exception ex)
                {
                    string msg = "Couldnt get current font";
                    if (this.Font == null)
                        msg += PayloadLoader.LookupString(7077);
                    else if (this.TopicNodeView == null)
                        msg += PayloadLoader.LookupString(7083);
                    else if (this.TopicNodeView.Node == null)
                        msg += PayloadLoader.LookupString(7104);
                    else if (this.TopicNodeView.Node.Map == null)
                        msg += PayloadLoader.LookupString(7140);
                    else if (this.TopicNodeView.Node.Map.FontSet == null)
                        msg += PayloadLoader.LookupString(6660);
                    else
                        return new NMFont(FontSet.ThemeFontNames.Topic1.ToString()).GetFontFamily(this.TopicNodeView.Node.Map.FontSet);

                    Logger.Shared.Log(LogSeverity.Error, msg, ex);
                    return new FontFamily();
                }
            }
        }


        /// <summary>
        /// Gets a SolidColorBrush for the current font color
        /// </summary>
        public SolidColorBrush CurrentFontColor
        {
            get
            {
                Color color = this.FontColor.GetColor(this.TopicNodeView.Node.Map.ColorSet);
                return new SolidColorBrush(color);
            }
        }

        /// <summary>
        /// Gets and sets the Font of the text
        /// </summary>
        public NMFont Font
        {
            get
            {
                return GetStyleProperty<NMFont>(FontProperty);
            }
            set
            {
                SetStyleProperty<NMFont>(FontProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the font weight.
        /// </summary>
        public FontWeight FontWeight
        {
            get
            {
                string val = GetStyleProperty<string>(FontWeightProperty);
                if (!String.IsNullOrEmpty(val) && val.Equals("True"))
                    return FontWeights.Bold;

                return FontWeights.Normal;
            }
            set
            {
                SetStyleProperty<string>(FontWeightProperty, value == FontWeights.Bold ? "True" : null);
            }
        }

        /// <summary>
        /// Gets and sets the font style.
        /// </summary>
        public FontStyle FontStyle
        {
            get
            { 
                string val = GetStyleProperty<string>(FontStyleProperty);
                if (!String.IsNullOrEmpty(val) && val.Equals("True"))
                    return FontStyles.Italic;

                return FontStyles.Normal;
            }
            set
            {
                SetStyleProperty<string>(FontStyleProperty, value == FontStyles.Italic ? "True" : null);
            }
        }

        /// <summary>
        /// Gets and sets the FontColor. Can specify either of the three Font Colors
        /// </summary>
        public NMColor FontColor
        {
            get
            {
                return new NMColor(GetStyleProperty<string>(FontColorProperty));
            }
            set
            {
                SetStyleProperty<string>(FontColorProperty, value.StringValue);
            }
        }

        /// <summary>
        /// Gets and sets the font size
        /// </summary>
        public Double FontSize
        {
            get
            {
                return GetStyleProperty<Double>(FontSizeProperty);
            }
            set
            {
                SetStyleProperty<Double>(FontSizeProperty, value);

            }
        }

        /// <summary>
        /// Sets the Font and Font Size. Does not invalidate the style, so the change
        /// won't come into effect
        /// until the next time a text element's style gets calculated.
        /// </summary>
        /// <param name="fontFamily"></param>
        /// <param name="size"></param>
        public void SetValues(string fontFamily, double size)
        {
            this.Font = new NMFont(fontFamily);
            this.FontSize = size;
        }
        #endregion


        /// <summary>
        /// Updates the Node view and all classes dependent on TextStyle
        /// </summary>
        public void InvalidateFont()
        {
            OnPropertyChanged(PayloadLoader.LookupString(6704));
        }

        public void Invalidate()
        {
            InvalidateFont();
            OnPropertyChanged(PayloadLoader.LookupString(6722));
            OnPropertyChanged(PayloadLoader.LookupString(6743));
            OnPropertyChanged(PayloadLoader.LookupString(6744));
            OnPropertyChanged(PayloadLoader.LookupString(6755));
        }

        /// <summary>
        /// Creates a style from theme
        /// A style, which have the actual style of the nodes with property values specified,
        /// if the nodes style wasn't redefined.
        /// </summary>
        /// <returns></returns>
        public override Style CreateThemeStyle()
        {
            var style = this.Clone() as TextStyle;
            TextStyle textStyle = style;
            NMFont font = this.Font.Clone();
            textStyle.Font = font;
            NMColor color = this.FontColor;
            textStyle.FontColor = color;
            style.FontSize = this.FontSize;
            style.FontStyle = this.FontStyle;
            style.FontWeight = this.FontWeight;
            var topic = this.TopicNodeView.Node.Topic;
            if (topic.NMText != null && topic.NMText.HasElements)
            {
                var textElement = topic.NMText;
                SetTextStyleFromText(style,
                    textElement.Element(XName.Get("TextRun")));
            }
            return style;
        }
        #region SetTextAttributes

        public static void SetTextStyleFromText(TextStyle textStyle, XElement textRunNode)
        {
            var textAttr = new NMTextAttributes(textRunNode);
            if (!string.IsNullOrEmpty(textAttr.ThemeFont))
            {
                textStyle.Font = new NMFont(textAttr.ThemeFont);
            }
            else if (!string.IsNullOrEmpty(textAttr.WinFontName))
            {
                textStyle.Font = new NMFont(new FontFamily(textAttr.WinFontName));
            }
            if (!string.IsNullOrEmpty(textAttr.Italic))
            {
                textStyle.FontStyle = textAttr.Italic.Equals("True",
                    StringComparison.OrdinalIgnoreCase) ? FontStyles.Italic : FontStyles.Normal;
            }
            if (!string.IsNullOrEmpty(textAttr.Bold))
            {
                textStyle.FontWeight = textAttr.Bold.Equals("True",
                    StringComparison.OrdinalIgnoreCase) ? FontWeights.Bold : FontWeights.Normal;
            }
            if (!string.IsNullOrEmpty(textAttr.FontSize))
            {
                double size =
                    (double)XmlHelper.ReadSimpleValue(typeof(double), textAttr.FontSize);
                if (size > 0)
                    textStyle.FontSize = size;
            }
            if (!string.IsNullOrEmpty(textAttr.FontColor))
            {
                textStyle.FontColor = new NMColor(textAttr.FontColor);
            }
        }

        #endregion
    }


    public class LinkLineData : BaseObject
    {

        static LinkLineData()
        {
            ControlPointsProperty = AttachedProperty.RegisterProperty("LinkLine_Control_Points", "ControlPoints", typeof(FlexibleLineControlPoint[]));
            IsAutomaticLinkLineProperty = AttachedProperty.RegisterProperty("IsAutomatic", "IsAutomaticLinkLine", typeof(bool));

            StartTopicNodeIDProperty = AttachedProperty.RegisterProperty("StartTopicNodeID", "StartTopicNodeID", typeof(string));

            EndTopicNodeIDProperty = AttachedProperty.RegisterProperty("EndTopicNodeID", "EndTopicNodeID", typeof(string));
        }

        public LinkLineData() : base(PayloadLoader.LookupString(6474))
        {
        }

        internal LinkLineData(XElement element) : base(element)
        {
        }


        /// <summary>
        /// Gets and sets the FlexibleLineControlPoints, used for determining the entire shape
        /// of the flexible line.
        /// </summary>
        FlexibleLineControlPoint[] _ControlPoints
        {
            get
            {
                return GetValue<FlexibleLineControlPoint[]>(ControlPointsProperty);
            }
            set
            {
                SetValue<FlexibleLineControlPoint[]>(ControlPointsProperty, value);
            }
        }
        NMList<FlexibleLineControlPoint> _LinkLineControlPoints;
        /// <summary>
        /// Gets the FlexibleLineControlPoints
        /// </summary>
        public NMList<FlexibleLineControlPoint> LinkLineControlPoints
        {
            get
            {

                if (_LinkLineControlPoints == null)
                {
                    //We can not have a backreference in these. This wont stick if we serialize to 
                    //XML. We cant use the UndoColleciton as its not contained to a list type (other than ObservableCollection)
                    //and we need SortedObservableCollection.
                    _LinkLineControlPoints = new NMList<FlexibleLineControlPoint>(this);
                    if (_ControlPoints != null)
                    {
                        using (var r = UndoManager.DisableRegistrations(this))
                        {
                            foreach (var cp in _ControlPoints)
                            {
                                cp.UndoParent = this;
                                _LinkLineControlPoints.Add(cp);
                            }
                        }
                    }
                }
                return _LinkLineControlPoints;
            }
        }

        /// <summary>
        /// Creates a new ControlPoint. 
        /// </summary>
        /// <returns></returns>
        public FlexibleLineControlPoint CreateControlPoint()
        {
            return CreateAttachedBaseObject(typeof(FlexibleLineControlPoint), "ControlPoint") as FlexibleLineControlPoint;
        }


        /// <summary>
        /// Gets and sets whether this link line is automatic. Automatic link lines
        /// are drawn from issue to solution.
        /// </summary>
        public bool IsAutomaticLinkLine
        {
            get
            {
                return GetValue<bool>(IsAutomaticLinkLineProperty);
            }
            set
            {
                SetValue<bool>(IsAutomaticLinkLineProperty, value);
            }
        }


        /// <summary>
        /// If this is an automatic link line, refers to the ID of the topic node
        /// on which it begins.
        /// </summary>
        public string StartTopicNodeID
        {
            get
            {
                return GetValue<string>(StartTopicNodeIDProperty);
            }
            set
            {
                SetValue<string>(StartTopicNodeIDProperty, value);
            }
        }


        /// <summary>
        /// If this is an automatic link line, refers to the ID of the topic node
        /// on which it terminates.
        /// </summary>
        public string EndTopicNodeID
        {
            get
            {
                return GetValue<string>(EndTopicNodeIDProperty);
            }
            set
            {
                SetValue<string>(EndTopicNodeIDProperty, value);
            }
        }

        LineTerminator _StartTerminator;
        /// <summary>
        /// Gets the optional terminator at the start of the line.
        /// </summary>
        public LineTerminator StartTerminator
        {
            get
            {
                if (_StartTerminator == null)
                {
                    using (var r = UndoManager.DisableRegistrations(this))
                    {
                        var term = this.PersistedData.GetValue<LineTerminator>("StartTerminator");
                        if (term == null)
                        {
                            term = CreateAttachedBaseObject(typeof(LineTerminator), "StartTerminator") as LineTerminator;
                            this.PersistedData.SetValue("StartTerminator", term);
                        }
                        else
                            term.UndoParent = this;
                        _StartTerminator = term;
                    }
                }
                return _StartTerminator;
            }
        }

        LineTerminator _EndTerminator;
        /// <summary>
        /// Gets the optional terminator at the end of the line.
        /// </summary>
        public LineTerminator EndTerminator
        {
            get
            {
                if (_EndTerminator == null)
                {
                    using (var r = UndoManager.DisableRegistrations(this))
                    {
                        var term = this.PersistedData.GetValue<LineTerminator>("EndTerminator");
                        if (term == null)
                        {
                            term = CreateAttachedBaseObject(typeof(LineTerminator), "EndTerminator") as LineTerminator;
                            this.PersistedData.SetValue("EndTerminator", term);
                        }
                        else
                            term.UndoParent = this;
                        _EndTerminator = term;
                    }
                }
                return _EndTerminator;
            }
        }

        /// <summary>
        /// Responsible for updating the persisted values of the object when it is saved.
        /// </summary>
        protected override void OnCommitData()
        {
            base.OnCommitData();

            if (_LinkLineControlPoints != null)
            {
                _ControlPoints = _LinkLineControlPoints.ToArray();
            }
        }

        public static AttachedProperty IsAutomaticLinkLineProperty;
        public static AttachedProperty StartTopicNodeIDProperty;
        public static AttachedProperty EndTopicNodeIDProperty;
        private static AttachedProperty ControlPointsProperty;
    }

    public class AttachedBaseObject : AttachedObject, IUndoSource
    {
        internal AttachedBaseObject(IUndoSource owner, XmlBackedDictionary dataStore)
            : base(dataStore)
        {
            this.UndoParent = owner;
        }

        internal IUndoSource undoParent;
        internal IUndoSource UndoParent
        {
            get
            {
                return undoParent;
            }
            set
            {
                var oldParent = undoParent;
                undoParent = value;
                (this.DataStore as XmlBackedDictionary).UndoSourceOverride = value;

                OnParentChanged(oldParent, value);
            }
        }

        protected virtual void OnParentChanged(object oldParent, object newParent)
        {
        }

        /// <summary>
        /// Gets the UndoManager of the map or resource associated with this view.
        /// </summary>
        public UndoManager UndoManager
        {
            get
            {
                if (this.UndoParent != null)
                {
                    return this.UndoParent.UndoManager;
                }
                return null;
            }
        }


        /// <summary>
        /// Stops undo registrations on this object's undo manager until the result is disposed.
        /// </summary>
        protected IDisposable DisableRegistrations()
        {
            return UndoManager.DisableRegistrations(this);
        }

        internal AttachedBaseObject CreateChildObject(Type t, string id)
        {
            if (!t.IsSubclassOf(typeof(AttachedBaseObject)))
                throw new ApplicationException(string.Format("Cannot only create subclasses of AttachedObject. Missing: {0}", t));

            XmlBackedDictionary store = new XmlBackedDictionary(this, new XElement(id));
            return Activator.CreateInstance(t, this, store) as AttachedBaseObject;
        }
    }

}
