/*
 * Holds the background settings of a drawing: a colour and an optional image with its opacity,
 * size, tiling mode and offset. Every property setter follows the same sequence: open an undo
 * group, mark the owner dirty, register a delegate that restores the old value, store the new
 * value, then call OnBackgroundSettingsChanged. That call drops the cached drawing image and
 * raises the change event. Image bytes are not stored here; they live in a resource provider under
 * a generated filename. The owning NMBase, when present, supplies the resource provider, the undo
 * manager and the dirty flag. WriteXml and ReadXml persist the settings as child elements.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using MineTro.Data.Utils;
using MineTro.Utils;

namespace MineTro.Data
{
    public class NMBackgroundSettings : IUndoSource
    {
        /// <summary>
        /// Default opacity of 0.5 for a new instance; assigning an image through Image or ImageData
        /// resets it to 1.0.
        /// </summary>
        private float _imageOpacity = 0.5f;

        /// <summary>
        /// Owner that supplies the undo manager, resource provider and dirty flag; null when built
        /// with the parameterless constructor.
        /// </summary>
        private NMBase _baseObject;
        private Color _color;
        /// <summary>
        /// Created lazily, and only when there is no owner, so image data saved by a standalone
        /// instance stays readable for the life of this object.
        /// </summary>
        private IResourceProvider _inMemoryResourceProvider;
        private string _imageFilename;
        private SizeF _imageSize;
        private ImageTileMode _imageTileMode;
        private PointF _imageOffset;

        /// <summary>
        /// Cached translucent, resized copy of the image built by GetDrawingImage;
        /// OnBackgroundSettingsChanged disposes and clears it.
        /// </summary>
        private Image _drawingImage;

        public NMBackgroundSettings() : this(null)
        {
        }

        public NMBackgroundSettings(NMBase baseObject)
        {
            _baseObject = baseObject;
        }

        #region Public properties

        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                // Assigning an equal colour records no undo step and raises no event.
                if (_color != value)
                {
                    Color old = _color;
                    using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Background")))
                    {
                        IsDirty = true;
                        UndoManager.Add(this, delegate() { Color = old; });
                        _color = value;
                        OnBackgroundSettingsChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Flattens the colour onto a white background so the result has full alpha; a colour that
        /// is already opaque is returned unchanged.
        /// </summary>
        public Color OpaqueColor
        {
            get
            {
                Color c = Color;
                if (c.A < 255)
                {
                    int a = c.A;
                    int r = c.R;
                    int g = c.G;
                    int b = c.B;

                    // Integer blend with white: for A=128 and R=0, (127*255 + 128*0)/255 = 127, so
                    // a half-transparent black becomes mid-grey.
                    r = ((255 - a) * 255 + a * r) / 255;
                    g = ((255 - a) * 255 + a * g) / 255;
                    b = ((255 - a) * 255 + a * b) / 255;

                    c = Color.FromArgb(r, g, b);
                }
                return c;
            }
        }

        /// <summary>
        /// Prefers the owner's provider, so images live with the owning object; without an owner it
        /// falls back to one in-memory provider that is reused on later calls.
        /// </summary>
        IResourceProvider GetResourceProvider()
        {
            if (_baseObject != null)
            {
                return _baseObject.ResourceProvider;
            }
            if (_inMemoryResourceProvider == null)
            {
                _inMemoryResourceProvider = new InMemoryResourceProvider();
            }
            return _inMemoryResourceProvider;
        }

        /// <summary>
        /// The getter returns the raw bytes stored under ImageFilename, or null when no filename is
        /// set.
        /// </summary>
        public byte[] ImageData
        {
            get
            {
                if (ImageFilename != null && ImageFilename.Length > 0 && GetResourceProvider() != null)
                {
                    return GetResourceProvider().LoadData(ImageFilename);
                }
                else
                {
                    return null;
                }
            }
            internal set
            {
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Background")))
                {
                    // Null or empty data leaves the filename empty, which clears the image; size
                    // and opacity are then left as they were.
                    string filename = "";
                    if (value != null && value.Length > 0)
                    {
                        // Each assignment stores the bytes under a new random name in the Images
                        // folder instead of overwriting the previous resource.
                        Random rnd = new Random();
                        filename = string.Format("Images/BackgroundImage{0}", rnd.Next());
                        if (GetResourceProvider() != null)
                        {
                            GetResourceProvider().SaveData(filename, value);
                        }
                        // Size and opacity are set before the filename, inside the same undo
                        // group, so a single undo reverts the whole image change.
                        ImageSize = MineTro.Data.Utils.ImageUtil.GetImage(value).Size;
                        ImageOpacity = 1.0f;
                    }
                    ImageFilename = filename;
                }
            }
        }

        public Image Image
        {
            get
            {
                // Every read loads the image from the provider again; the result is not cached
                // here.
                if (ImageFilename != null && ImageFilename.Length > 0 && GetResourceProvider() != null)
                {
                    Image img = GetResourceProvider().LoadImage(ImageFilename);
                    if (img == null)
                    {
                        // A filename that no longer resolves to an image is cleared, which marks
                        // the owner dirty and records an undo step during a plain read.
                        ImageFilename = null;
                    }
                    return img;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // The comparison loads the current image and compares references, so assigning a
                // new image object always counts as a change.
                if (Image != value)
                {
                    using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Background")))
                    {
                        string filename = "";
                        if (value != null)
                        {
                            Random rnd = new Random();
                            filename = string.Format("Images/BackgroundImage{0}", rnd.Next());
                            if (GetResourceProvider() != null)
                            {
                                GetResourceProvider().SaveData(filename, MineTro.Data.Utils.ImageUtil.GetData(value));
                            }
                            ImageSize = value.Size;
                            ImageOpacity = 1.0f;
                        }
                        ImageFilename = filename;
                    }
                }
            }
        }

        internal string ImageFilename    // Image filename (relative to the resource provider)
        {
            get
            {
                return _imageFilename;
            }
            set
            {
                // Unlike the other setters, there is no equality check, so assigning the same name
                // still records an undo step and raises the change event.
                string old = _imageFilename;
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Background")))
                {
                    IsDirty = true;
                    UndoManager.Add(this, delegate() { ImageFilename = old; });
                    _imageFilename = value;
                    OnBackgroundSettingsChanged();
                }
            }
        }

        public float ImageOpacity    // Image opacity
        {
            get
            {
                return _imageOpacity;
            }
            set
            {
                // The old value is captured before the comparison; an equal value returns without
                // touching the undo history.
                float old = _imageOpacity;
                if (_imageOpacity != value)
                {
                    using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Background")))
                    {
                        IsDirty = true;
                        UndoManager.Add(this, delegate() { ImageOpacity = old; });
                        _imageOpacity = value;
                        OnBackgroundSettingsChanged();
                    }
                }
            }
        }

        public SizeF ImageSize    // Image size
        {
            get
            {
                return _imageSize;
            }
            set
            {
                if (_imageSize != value)
                {
                    SizeF old = _imageSize;
                    using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Background")))
                    {
                        IsDirty = true;
                        UndoManager.Add(this, delegate() { ImageSize = old; });
                        _imageSize = value;
                        OnBackgroundSettingsChanged();
                    }
                }
            }
        }

        public ImageTileMode ImageTileMode    // background image tiling
        {
            get
            {
                return _imageTileMode;
            }
            set
            {
                if (_imageTileMode != value)
                {
                    ImageTileMode old = _imageTileMode;
                    using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Background")))
                    {
                        IsDirty = true;
                        UndoManager.Add(this, delegate() { this.ImageTileMode = old; });
                        _imageTileMode = value;
                        OnBackgroundSettingsChanged();
                    }
                }
            }
        }

        public PointF ImageOffset    // background image offset
        {
            get
            {
                return _imageOffset;
            }
            set
            {
                if (_imageOffset != value)
                {
                    PointF old = _imageOffset;
                    using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Background")))
                    {
                        IsDirty = true;
                        UndoManager.Add(this, delegate() { ImageOffset = old; });
                        _imageOffset = value;
                        OnBackgroundSettingsChanged();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Built on first use from the image at the current opacity and scaled to ImageSize; later
        /// calls return the cached bitmap until a setting changes.
        /// </summary>
        public Image GetDrawingImage()
        {
            if (_drawingImage == null)
            {
                if (Image == null)
                {
                    return null;
                }
                using (Image translucentImage = MineTro.Utils.Drawing.Image.GetTranslucent(Image, ImageOpacity))
                {
                    // Width and height are truncated to integers and clamped to at least 1, so a
                    // size of 0.6 by 200.7 yields a 1 by 200 bitmap and a zero size never reaches
                    // the Bitmap constructor.
                    _drawingImage = new Bitmap(translucentImage, new Size(Math.Max(1, (int)ImageSize.Width), Math.Max(1, (int)ImageSize.Height)));
                }
            }
            return _drawingImage;
        }

        public event EventHandler BackgroundSettingsChanged;

        /// <summary>
        /// Invalidates the cached drawing image before notifying listeners, so a handler that calls
        /// GetDrawingImage gets a bitmap built from the new values.
        /// </summary>
        protected virtual void OnBackgroundSettingsChanged()
        {
            if (_drawingImage != null)
            {
                _drawingImage.Dispose();
                _drawingImage = null;
            }
            if (BackgroundSettingsChanged != null)
            {
                BackgroundSettingsChanged(this, EventArgs.Empty);
            }
        }

        #region Save and Load methods

        /// <summary>
        /// Writes only the filename, not the image bytes; the image must be saved separately
        /// through the resource provider.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            NMXmlHelper.WriteNSColor(writer, "backgroundColor", Color);
            NMXmlHelper.WriteString(writer, "backgroundImageFilename", ImageFilename);
            NMXmlHelper.WriteFloat(writer, "backgroundImageOpacity", ImageOpacity);
            NMXmlHelper.WriteSizeF(writer, "backgroundImageSize", ImageSize);
            // The tile mode is written as its integer value, which ReadXml turns back into the
            // enum.
            writer.WriteElementString("backgroundImageTileMode", ((int)this.ImageTileMode).ToString());
            NMXmlHelper.WritePointF(writer, "backgroundImageOffset", ImageOffset);
        }

        /// <summary>
        /// Each element is looked up by an absolute path under the given root element, and a
        /// missing element leaves that property unchanged. Values are assigned through the public
        /// setters, so loading marks the owner dirty, records undo steps and raises the change
        /// event for each property.
        /// </summary>
        public void ReadXml(XPathNavigator navigator, string parentElement)
        {
            XPathNavigator elem = navigator.SelectSingleNode(string.Format("/{0}/backgroundColor", parentElement));
            if (elem != null)
            {
                Color = NMXmlHelper.ReadColorElement(elem.ReadSubtree());
            }
            elem = navigator.SelectSingleNode(string.Format("/{0}/backgroundImageFilename", parentElement));
            if(elem != null) {
                ImageFilename = elem.Value;
            }
            elem = navigator.SelectSingleNode(string.Format("/{0}/backgroundImageOpacity", parentElement));
            if(elem != null) {
                ImageOpacity = (float)elem.ValueAsDouble;
            }
            elem = navigator.SelectSingleNode(string.Format("/{0}/backgroundImageSize", parentElement));
            if(elem != null) {
                ImageSize = NMXmlHelper.ReadSizeF(elem.ReadSubtree());
            }
            elem = navigator.SelectSingleNode(string.Format("/{0}/backgroundImageTileMode", parentElement));
            if(elem != null) {
                // Reads the integer written by WriteXml and converts it back to the tiling enum.
                this.ImageTileMode = NMXmlHelper.EnumReader<ImageTileMode>.Read(elem.ValueAsInt);
            }
            elem = navigator.SelectSingleNode(string.Format("/{0}/backgroundImageOffset", parentElement));
            if(elem != null) {
                ImageOffset = NMXmlHelper.ReadPointF(elem.ReadSubtree());
            }
        }

        #endregion

        #region IUndoSource Members

        /// <summary>
        /// Without an owner this returns null.
        /// </summary>
        public UndoManager UndoManager
        {
            get
            {
                if (_baseObject != null)
                {
                    return _baseObject.UndoManager;
                }
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Write-only; without an owner the value is discarded.
        /// </summary>
        internal bool IsDirty
        {
            set
            {
                if (_baseObject != null)
                {
                    _baseObject.IsDirty = value;
                }
            }
        }
    }
}
