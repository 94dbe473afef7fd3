/*
 * Defines the abstract base for every drawable map graphic. It holds stroke, fill, shadow, image,
 * corner, reflection and ordering state, and each of these is changed through a property setter
 * that records an undo action, marks the object dirty, raises a change event and invalidates the
 * drawn area. Graphics are created from a type code or from XML, written back through WriteXml,
 * and copied or cloned by round-tripping that XML with the image resource embedded. Colors and
 * shadows that aren't set on the graphic itself are resolved by walking up through the owning
 * branch, its parent branches and the map root. Images load lazily from the resource provider and
 * are cached after opacity, flip and corner-mask processing, while hit-testing, knob dragging and
 * z-ordering work on Bounds and on the branch's attached graphics.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Collections;
using MineTro.Utils;
using System.Drawing;
using System.Drawing.Imaging;
using GNUstep.AppKit;
using MineTro.Data.Graphics;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using MineTro.Utils.Drawing;
using MineTro.Search;
using System.Linq;
using MineTro.Utils.Logging;
using Image = System.Drawing.Image;

namespace MineTro.Data
{
	/// <summary>
	/// Base graphic type; a subclass may override GetGraphicsPath, the Can* checks, GraphicClass
	/// and the layout helpers to change hit-testing, editing options and how it reports its type.
	/// </summary>
	[Serializable]
	public abstract class NMGraphic : NMBase, ICommonDataObject, IUndoSource, IFilter
	{
		/// <summary>
		/// Half of HandleWidth; KnobAt centers each 8-by-8 handle square on a corner or edge
		/// midpoint by subtracting this from the anchor's coordinates.
		/// </summary>
		public const float HalfHandleWidth = 4f;
		public const float HandleWidth = 8f;

		/// <summary>
		/// Class name taken from the XML class element by InitFromXml; ClassName writes it back, so
		/// a loaded graphic keeps that name instead of its runtime type name.
		/// </summary>
		protected string _className;

		/// <summary>
		/// Owning branch, assigned only through Branch, which also updates ParentElement and raises
		/// BranchChanged; excluded from serialization and cloning.
		/// </summary>
		[NonCloned]
		[field: NonSerialized]
		private NMMapBranch _branch;
		
		[NonCloned]
		internal event EventHandler<GenericOldNewValueEventArgs<NMMapBranch>> BranchChanged;
		/// <summary>
		/// Sends the previous branch together with the current Branch value, so it must run after
		/// _branch has been assigned.
		/// </summary>
		internal void OnBranchChanged(NMMapBranch oldBranch)
		{
			if (BranchChanged != null)
				BranchChanged(this, new GenericOldNewValueEventArgs<NMMapBranch>(oldBranch, Branch));
		}

		private bool _drawsStroke;
		public event EventHandler<GenericEventArgs<bool>> DrawsStrokeChanged;

		private float _strokeWidth;
		public event EventHandler<GenericEventArgs<float>> StrokeWidthChanged;

		private Graphics.LineStyle _strokeStyle;
		public event EventHandler<GenericEventArgs<Graphics.LineStyle>> StrokeStyleChanged;

		private Color _strokeColor;
		public event EventHandler<GenericEventArgs<Color>> StrokeColorChanged;

		private bool _drawsFill;
		public event EventHandler<GenericEventArgs<bool>> DrawsFillChanged;

		private Color _fillColor;
		public event EventHandler<GenericEventArgs<Color>> FillColorChanged;

		private bool _inheritsShadow;
		public event EventHandler<GenericEventArgs<bool>> InheritsShadowChanged;

		private bool _drawsShadow;
		public event EventHandler<GenericEventArgs<bool>> DrawsShadowChanged;

		private NSShadow _shadow;
		public event EventHandler<GenericEventArgs<NSShadow>> ShadowChanged;

		private bool _inheritsFill;
		public event EventHandler<GenericEventArgs<bool>> InheritsFillChanged;

		/// <summary>
		/// Initial shape name comes from the preferences' custom branch type name at construction
		/// time.
		/// </summary>
		string _shapeName = NMPreferences.Instance.CustomBranchTypeName;
		/// <summary>
		/// Handlers are kept in the base class's keyed store under ShapeNameChangedEvent instead of
		/// a field delegate, and the event is raised through RaiseEvent.
		/// </summary>
		public event EventHandler<GenericRoutedEventArgs<string>> ShapeNameChanged
		{
			add { AddHandler(ShapeNameChangedEvent, value); }
			remove { RemoveHandler(ShapeNameChangedEvent, value); }
		}
		public static readonly NMEventKey ShapeNameChangedEvent = RegisterEvent("ShapeNameChangedEvent", typeof(NMGraphic), typeof(EventHandler<GenericRoutedEventArgs<string>>));

		private bool _inheritsStroke;
		public event EventHandler<GenericEventArgs<bool>> InheritsStrokeChanged;

		/// <summary>
		/// Z-order key among the branch's attached graphics; BringForward moves it toward smaller
		/// values and SendBackward toward larger ones, and both keep zero unused. Starts at -1 and
		/// isn't cloned.
		/// </summary>
		[NonCloned]
		private int _internalOrdering = -1;
		public event EventHandler<GenericEventArgs<int>> InternalOrderingChanged;

		private GraphicOverlayType _overlayType;
		public event EventHandler<GenericEventArgs<GraphicOverlayType>> OverlayTpeChanged;
		/// <summary>
		/// Number used in generated image resource names; not cloned, and changed without an undo
		/// entry.
		/// </summary>
		[NonCloned]
		private int _graphicNumber;
		public event EventHandler GraphicNumberChanged;
		

		/// <summary>
		/// Opacity applied when DrawingImage is built; at 1 the loaded image is used without a
		/// translucent copy.
		/// </summary>
		private float _imageOpacity = 1;
		public event EventHandler<GenericEventArgs<float>> ImageOpacityChanged;

		private string _imageFilename;
		public event EventHandler<GenericEventArgs<string>> ImageFilenameChanged;

		/// <summary>
		/// Cached processed image (opacity, flip, corner mask) and its reflection; the DrawingImage
		/// setter clears both, and the getters rebuild them lazily.
		/// </summary>
		private Image _drawingImage;
		private Image _reflectionDrawingImage;

		/// <summary>
		/// Typed as object so they can hold the NullImage sentinel after a load that found nothing,
		/// which stops a reload on every access; null means nothing has been loaded yet.
		/// </summary>
		private object _image;
		private object _textureImage;
		private bool _flippedHorizontally;
		public event EventHandler<GenericEventArgs<bool>> FlippedHorizontallyChanged;

		private bool _flippedVertically;
		public event EventHandler<GenericEventArgs<bool>> FlippedVerticallyChanged;

		private CornerStyle _cornerMode;
		public event EventHandler<GenericEventArgs<CornerStyle>> CornerModeChanged;

		private float _cornerAmount;
		public event EventHandler<GenericEventArgs<float>> CornerAmountChanged;

		private float _reflectionRelativeHeight;
		public event EventHandler<GenericEventArgs<float>> ReflectionRelativeHeightChanged;

		private float _reflectionOffset;
		public event EventHandler<GenericEventArgs<float>> ReflectionOffsetChanged;

		/// <summary>
		/// Default starting alpha for reflections; ReflectionDrawingImage multiplies it by 255, so
		/// 0.4 becomes 102.
		/// </summary>
		private float _reflectionStartingAlpha = 0.4f;
		public event EventHandler<GenericEventArgs<float>> ReflectionStartingAlphaChanged;

		private string _textureImageFilename;
		public event EventHandler<GenericEventArgs<string>> TextureImageFilenameChanged;

		private string _styleId;
		public event EventHandler<GenericEventArgs<string>> StyleIdChanged;

		/// <summary>
		/// Defaults: stroke and fill are drawn, the stroke is solid at the preferences line width,
		/// fill, stroke and shadow are inherited, there is no own shadow or flip, and corners are
		/// square with a stored amount of 10 kept for when a rounded mode is chosen.
		/// </summary>
		public NMGraphic()
		{
			_drawsStroke = true;
			this._strokeStyle = Graphics.LineStyle.Solid;
			this._strokeWidth = NMPreferences.Instance.LineWidth;

			this._drawsFill = true;
			this._inheritsShadow = true;
			this._drawsShadow = false;
			this._inheritsFill = true;
			this._inheritsStroke = true;
			this._flippedHorizontally = false;
			this._flippedVertically = false;
			this._cornerMode = CornerStyle.Square;
			this._cornerAmount = 10f;
		}
		/// <summary>
		/// Null when the graphic has no branch.
		/// </summary>
		internal MineTro.Data.Styles.Theme Theme
		{
			get { return Branch == null ? null : Branch.Theme; }
		}
		/// <summary>
		/// Sets Bounds through its full setter after the default constructor has applied every
		/// other default.
		/// </summary>
		public NMGraphic(RectangleF rect)
			: this()
		{
			Bounds = rect;
		}
		/// <summary>
		/// Undo actions go to the branch's manager; with no branch this is null, and every setter
		/// below opens its undo group on this value.
		/// </summary>
		public override UndoManager UndoManager
		{
			get
			{
				return Branch == null ? null : Branch.UndoManager;
			}
		}
		#region IUndoSource Members

		public string FriendlyName { get { return "Graphic"; } }

		#endregion

		#region Clearing caches
		/// <summary>
		/// Empty hook called after bounds and corner changes so an override can drop cached
		/// geometry.
		/// </summary>
		protected internal virtual void ClearCaches() { }
		#endregion


		/// <summary>
		/// Returns the _className stored by InitFromXml when there is one, otherwise the runtime
		/// type name; WriteXml writes this as the class element.
		/// </summary>
		protected virtual string ClassName
		{
			get
			{
				if (string.IsNullOrEmpty(_className))
					return GetType().Name;
				return _className;
			}
		}
		/// <summary>
		/// Deserialization factory: reads NMGraphic/class, creates the matching subclass, stores
		/// the class text and then lets ReadXml load the properties. Returns null when the class
		/// element is missing or names a type that is only logged as unimplemented or unknown, so
		/// callers must handle null.
		/// </summary>
		public static NMGraphic InitFromXml(XmlReader reader)
		{
			NMGraphic result = null;

			XPathDocument document = new XPathDocument(reader);
			XPathNavigator navigator = document.CreateNavigator();
			XPathNavigator node = null;


			node = navigator.SelectSingleNode("NMGraphic/class");

			if (node != null)
			{
				switch (node.Value)
				{
					case "NMTitleConnection":
						result = new NMTitleConnection();
						break;
					case "NMChildConnection":
						result = new NMChildConnection();
						break;
                    case "NMCircle":
                        result = new NMCircle();
						break;
					case "NMImage":
						result = new Graphics.NMImage();
						break;
					case "NMLine":
						result = new NMLine();
						break;
					case "NMRectangle":
						result = new NMRectangle();
						break;
					case "NMTextArea":
						result = new NMTextArea();
						break;
					case "NMCloud":
					case "NMHyperlink":
					case "NMScribble":
					case "NMCheckbox":
						Logger.Shared.Log(
							LogSeverity.Error,
							string.Format("NMGraphic subclass not implemented: {0}", node.Value));
						break;
					case "NMCustomBranchShape":
						result = new NMCustomBranchShape();
						break;
					case "NMLinkLine":
						result = new NMLinkLine();
						break;
					case "NMFlexiBranch":
						result = new NMFlexiBranch();
						break;
					default:
						Logger.Shared.Log(
							LogSeverity.Error,
							string.Format("Unknown NMGraphic subclass: {0}", node.Value));
						break;
				}
			}

			// A non-null result implies node was non-null, because result is only created inside
			// that check.
			if (result != null)
			{
				result._className = node.Value;
				result.ReadXml(navigator);
			}

			return result;
		}
		/// <summary>
		/// Walks up from Branch through Parent links and returns true when aBranch is the graphic's
		/// own branch or any ancestor; null, or no match up to the root, gives false.
		/// </summary>
		public bool IsDescendant(NMMapBranch aBranch)
		{
			if (aBranch == null) return false;
			NMMapBranch branch = Branch;
			while (branch != null && branch != aBranch) branch = branch.Parent;
			return branch == aBranch;
		}

		/// <summary>
		/// Updates ParentElement before _branch, then raises BranchChanged with the old branch; no
		/// undo entry is recorded.
		/// </summary>
		public virtual NMMapBranch Branch
		{
			get { return _branch; }
			internal set
			{
				NMMapBranch old = Branch;

				ParentElement = value;
				_branch = value;

				OnBranchChanged(old);
			}
		}
		/// <summary>
		/// Raw bytes of the image resource, or null without a resource provider; the texture
		/// version below works the same way.
		/// </summary>
		public byte[] GetImageData()
		{
			if (ResourceProvider != null)
				return ResourceProvider.LoadData(ImageFilename);
			
			return null;
		}
		public byte[] GetTextureImageData()
		{
			if (ResourceProvider != null)
				return ResourceProvider.LoadData(TextureImageFilename);
			
			return null;
		}

		#region GraphicsPath (for hit-testing and probably layout later)
		/// <summary>
		/// Both HitTest overloads dispose the path they get from here, so an override should return
		/// a new GraphicsPath instance each call.
		/// </summary>
		public virtual GraphicsPath GetGraphicsPath()
		{
			// this returns null by default... subclasses, represents paths for the graphic
			// override this for the graphic and if non-null we'll use that for hit-testing.
			// if null, we use the bounds (padded by the widest possible stroke by default).
			return null;
		}
		#endregion

		#region Clone and Copy
		/// <summary>
		/// Deep copy made by serializing to the clipboard XML and parsing it back, so only state
		/// that WriteXml and ReadXml carry survives, and the copy has no branch.
		/// </summary>
		public NMGraphic Clone()
		{
			return FromXmlCopy(XmlCopy());
		}
		/// <summary>
		/// Builds a GraphicXmlCopy element holding an optional ResourceData element with the image
		/// resource, followed by the graphic under graphic-xml; the texture image isn't embedded.
		/// </summary>
		public virtual string XmlCopy()
		{
			StringBuilder clipboardString = new StringBuilder();
			XmlWriter docWriter = XmlWriter.Create(clipboardString);

			docWriter.WriteStartElement("GraphicXmlCopy");

			if (!string.IsNullOrEmpty(ImageFilename))
			{
				docWriter.WriteStartElement("ResourceData");
				ResourcesHelper.WriteXml(docWriter, ImageFilename, ResourceProvider);
				docWriter.WriteEndElement();
			}
			WriteXml(docWriter, "graphic-xml");

			docWriter.WriteEndElement();

			docWriter.Close();

			return clipboardString.ToString();
		}
		/// <summary>
		/// Reverses XmlCopy: the graphic is built first, then the embedded resources go into the
		/// new graphic's provider, and ImageFilename switches to the remapped name if the returned
		/// map has an entry for it. Returns null when graphic-xml/NMGraphic is absent.
		/// </summary>
		public static NMGraphic FromXmlCopy(string xml)
		{
			NMGraphic result = null;

			using (StringReader stringReader = new StringReader(xml))
			{
				XPathDocument document = new XPathDocument(stringReader);
				XPathNavigator navigator = document.CreateNavigator();
				XPathNavigator node = null;
				node = navigator.SelectSingleNode("GraphicXmlCopy/graphic-xml/NMGraphic");
				if (node != null)
				{
					result = InitFromXml(node.ReadSubtree());
				}

				node = navigator.SelectSingleNode("GraphicXmlCopy/ResourceData");
				if (node != null && result != null)
				{
					Dictionary<string, string> pathMap = ResourcesHelper.FillFromXml(node.InnerXml, result.ResourceProvider);
					if (pathMap.ContainsKey(result.ImageFilename))
						result.ImageFilename = pathMap[result.ImageFilename];
				}
			}

			return result;
		}
		#endregion


		#region Checker functions
		public virtual bool CanDrawStroke() { return true; }
		public virtual bool CanDrawFill() { return true; }
		/// <summary>
		/// Hidden when detached or when the branch is hidden. Attached graphics follow the map's
		/// ShowAttachedGraphics and count as visible when there is no map; an enclosed
		/// outline-number graphic is hidden when the branch doesn't show outline numbers.
		/// </summary>
		public virtual bool IsVisible()
		{
			if (Branch == null)
				return false;

			if (Branch.IsHidden)
				return false;

			if (IsLinkedGraphics)
			{
				return (Branch.Map == null || Branch.Map.ShowAttachedGraphics);
			}
			else
			{
				if (!Branch.ShowOutlineNumber && EnclosedGraphic != null && EnclosedGraphic.IsOutlineNumber)			
					return false;
			}
			
			return true;
		}
		public virtual bool CanHaveText { get { return false; } }
		public virtual bool CanHavePicture { get { return false; } }
		public virtual bool HasText { get { return false; } }

		#endregion

		#region Public "brush" name hack - these should not be needed after NSBezierPath can grok shadows

		/// <summary>
		/// W-w-warning: don't use these! This is a hack for NMGraphic.cs for NSBezierPath until NSBezierPath can grok shadows
		/// </summary>
		public virtual void PublicSetShadowColor(Color color)
		{
			// Changes the existing NSShadow directly instead of going through Shadow, so there is
			// no undo entry, event or invalidation, and nothing happens when there is no shadow.
			if (Shadow != null)
				Shadow.Color = color;
		}
		/// <summary>
		/// W-w-warning: don't use these! This is a hack for NMGraphic.cs for NSBezierPath until NSBezierPath can grok shadows
		/// </summary>
		public virtual void PublicSetShadowBlurRadius(float radius)
		{
			if (Shadow != null)
				Shadow.BlurRadius = radius;
		}
		/// <summary>
		/// W-w-warning: don't use these! This is a hack for NMGraphic.cs for NSBezierPath until NSBezierPath can grok shadows
		/// </summary>
		public virtual void PublicSetShadowOffset(SizeF offset)
		{
			if (Shadow != null)
				Shadow.Offset = offset;
		}
		#endregion
        #region DrawsStroke    
        /// <summary>
        /// Each property setter below follows one pattern: return on an equal value, open an undo
        /// group, mark dirty, register an undo delegate that assigns the old value back through the
        /// same setter, store the value, raise the event and invalidate. Because undo goes through
        /// the setter, undoing fires the same events and invalidation as the original change.
        /// </summary>
        public virtual bool DrawsStroke
		{
			get { return _drawsStroke; }
			set
			{
				if (Equals(_drawsStroke, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "DrawsStroke")))
				{
					IsDirty = true;

					bool oldValue = _drawsStroke;
					UndoManager.Add(
						this,
						delegate
						{
							this.DrawsStroke = oldValue;
						});

					_drawsStroke = value;
					OnDrawsStrokeChanged(new GenericEventArgs<bool>(value));
					
					// DrawingBounds is read after the store, so its cushion already reflects the
					// new DrawsStroke value.
					OnInvalidateArea(DrawingBounds());
				}
			}
		}

		protected virtual void OnDrawsStrokeChanged(GenericEventArgs<bool> e)
		{
			if (DrawsStrokeChanged != null)
				DrawsStrokeChanged(this, e);
		}
        #endregion
        #region StrokeWidth   
        public virtual float StrokeWidth
		{
			get { return _strokeWidth; }
			set
			{
				if (Equals(_strokeWidth, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "StrokeWidth")))
				{
					IsDirty = true;

					float oldValue = _strokeWidth;
					UndoManager.Add(
						this,
						delegate
						{
							this.StrokeWidth = oldValue;
						});

					_strokeWidth = value;
					OnStrokeWidthChanged(new GenericEventArgs<float>(value));
					OnPropertyChanged("StrokeWidth");
					// Repaints the whole branch area when this is the branch's main graphic,
					// otherwise only this graphic's DrawingBounds.
					OnInvalidateGraphicOrBranchIfMainGraphic();
				}
			}
		}
		protected virtual void OnStrokeWidthChanged(GenericEventArgs<float> e)
		{
			if (StrokeWidthChanged != null)
				StrokeWidthChanged(this, e);
		}
        #endregion
        #region StrokeStyle   
        public virtual Graphics.LineStyle StrokeStyle
		{
			get { return _strokeStyle; }
			set
			{
				if (Equals(_strokeStyle, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "StrokeStyle")))
				{
					IsDirty = true;

					Graphics.LineStyle oldValue = _strokeStyle;
					UndoManager.Add(
						this,
						delegate
						{
							this.StrokeStyle = oldValue;
						});

					_strokeStyle = value;
					OnStrokeStyleChanged(new GenericEventArgs<Graphics.LineStyle>(value));
					OnInvalidateArea(DrawingBounds());
				}
			}
		}
		protected virtual void OnStrokeStyleChanged(GenericEventArgs<Graphics.LineStyle> e)
		{
			if (StrokeStyleChanged != null)
				StrokeStyleChanged(this, e);
		}
        #endregion
        #region StrokeColor   
        public virtual Color StrokeColor
		{
			get { return _strokeColor; }
			set
			{
				// An equal color still goes through while InheritsStroke is true, so explicitly
				// assigning a color turns inheritance off even when the value matches.
				if (
					Equals(_strokeColor, value) &&
					!InheritsStroke)
				{
					return;
				}

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "StrokeColor")))
				{
					// we should only do this if the user has explicitly set the stroke color
					if (!IsLoading && !IsUndoingOrRedoing)
					{
						DrawsStroke = !value.IsEmpty;
						InheritsStroke = value.IsEmpty;
					}

					IsDirty = true;

					Color oldValue = _strokeColor;
					UndoManager.Add(
						this,
						delegate
						{
							this.StrokeColor = oldValue;
						});

					_strokeColor = value;
					OnStrokeColorChanged(new GenericEventArgs<Color>(value));
					OnPropertyChanged("StrokeColor");
					// For a main graphic the whole branch tree is invalidated, since child
					// branches read their inherited stroke color from the parent's main graphic.
					OnInvalidateGraphicOrBranchTreeIfMainGraphic();
				}
			}
		}
		protected virtual void OnStrokeColorChanged(GenericEventArgs<Color> e)
		{
			if (StrokeColorChanged != null)
				StrokeColorChanged(this, e);
		}
        #endregion
        #region DrawsFill    
        public virtual bool DrawsFill
		{
			get { return _drawsFill; }
			set
			{
				if (Equals(_drawsFill, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "DrawsFill")))
				{
					IsDirty = true;

					bool oldValue = _drawsFill;
					UndoManager.Add(
						this,
						delegate
						{
							this.DrawsFill = oldValue;
						});

					_drawsFill = value;
					OnDrawsFillChanged(new GenericEventArgs<bool>(value));
					
					OnInvalidateArea(DrawingBounds());
				}
			}
		}

		protected virtual void OnDrawsFillChanged(GenericEventArgs<bool> e)
		{
			if (DrawsFillChanged != null)
				DrawsFillChanged(this, e);
		}
        #endregion
        #region FillColor    
        public virtual Color FillColor
		{
			get { return _fillColor; }
			set
			{
				// Same rule as StrokeColor: an equal value still proceeds while InheritsFill is
				// true.
				if (Equals(_fillColor,value) && !InheritsFill)
					return;

				using (UndoManager.BeginGroup(this,string.Format(MsgStr.ChangeX, "FillColor")))
				{
					// we should only do this if the user has explicitly set the fill color
					if (!IsLoading && !IsUndoingOrRedoing)
					{
						DrawsFill = !value.IsEmpty;
						InheritsFill = value.IsEmpty;
					}

					IsDirty = true;

					Color oldValue = _fillColor;
					UndoManager.Add(
						this,
						delegate
						{
							this.FillColor = oldValue;
						});

					_fillColor = value;
					OnFillColorChanged(new GenericEventArgs<Color>(value));
					OnPropertyChanged("FillColor");
					OnInvalidateGraphicOrBranchTreeIfMainGraphic();
				}
			}
		}
		protected virtual void OnFillColorChanged(GenericEventArgs<Color> e)
		{
			if (FillColorChanged != null)
				FillColorChanged(this, e);
		}
        #endregion
        #region InheritsShadow   
        public virtual bool InheritsShadow
		{
			get { return _inheritsShadow; }
			set
			{
				if (Equals(_inheritsShadow, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "InheritsShadow")))
				{
					IsDirty = true;

					bool oldValue = _inheritsShadow;
					UndoManager.Add(
						this,
						delegate
						{
							this.InheritsShadow = oldValue;
						});
		
					_inheritsShadow = value;
					OnInheritsShadowChanged(new GenericEventArgs<bool>(value));
				}
			}
		}
		protected virtual void OnInheritsShadowChanged(GenericEventArgs<bool> e)
		{
			if (InheritsShadowChanged != null)
				InheritsShadowChanged(this, e);
		}
        #endregion
        #region DrawsShadow  
        public virtual bool DrawsShadow
		{
			get { return _drawsShadow; }
			set
			{
				if (Equals(_drawsShadow, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "DrawsShadow")))
				{
					IsDirty = true;

					bool oldValue = _drawsShadow;
					UndoManager.Add(
						this,
						delegate
						{
							this.DrawsShadow = oldValue;
						});

					_drawsShadow = value;
					OnDrawsShadowChanged(new GenericEventArgs<bool>(value));
				}
			}
		}
		protected virtual void OnDrawsShadowChanged(GenericEventArgs<bool> e)
		{
			if (DrawsShadowChanged != null)
				DrawsShadowChanged(this, e);
		}
        #endregion
        #region Shadow       
        /// <summary>
        /// Compared with Equals, so whether a new NSShadow with the same values counts as unchanged
        /// depends on NSShadow's own equality.
        /// </summary>
        public virtual NSShadow Shadow
		{
			get { return _shadow; }
			set
			{
				if (Equals(_shadow, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Shadow")))
				{
					IsDirty = true;

					NSShadow oldValue = _shadow;
					UndoManager.Add(
						this,
						delegate
						{
							this.Shadow = oldValue;
						});

					_shadow = value;
					OnShadowChanged(new GenericEventArgs<NSShadow>(value));
				}
			}
		}
		protected virtual void OnShadowChanged(GenericEventArgs<NSShadow> e)
		{
			if (ShadowChanged != null)
				ShadowChanged(this, e);
		}
        #endregion
        #region InheritsFill 
        public virtual bool InheritsFill
		{
			get { return _inheritsFill; }
			set
			{
				if (Equals(_inheritsFill, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "InheritsFill")))
				{
					IsDirty = true;

					bool oldValue = _inheritsFill;
					UndoManager.Add(
						this,
						delegate
						{
							this.InheritsFill = oldValue;
						});
						
					_inheritsFill = value;
					OnInheritsFillChanged(new GenericEventArgs<bool>(value));
					OnInvalidateArea(DrawingBounds());
				}
			}
		}
		protected virtual void OnInheritsFillChanged(GenericEventArgs<bool> e)
		{
			if (InheritsFillChanged != null)
				InheritsFillChanged(this, e);
		}
        #endregion
        #region ShapeName    
        public virtual string ShapeName
		{
			get { return _shapeName; }
			set
			{
				if (Equals(_shapeName, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ShapeName")))
				{
					IsDirty = true;

					string oldValue = _shapeName;
					UndoManager.Add(
						this,
						delegate
						{
							this.ShapeName = oldValue;
						});

					_shapeName = value;
					// Raised as a routed event through RaiseEvent rather than by invoking a
					// delegate field.
					OnShapeNameChanged(new GenericRoutedEventArgs<string>(value));
				}
			}
		}
		protected virtual void OnShapeNameChanged(GenericRoutedEventArgs<string> e)
		{
			RaiseEvent(ShapeNameChangedEvent, e);
		}
        #endregion
        #region InheritsStroke
        /// <summary>
        /// This setter has no equal-value check, so every assignment records undo, marks dirty and
        /// raises the event. Outside loading and undo/redo it also sets DrawsStroke to true,
        /// whatever value is assigned.
        /// </summary>
        public virtual bool InheritsStroke
		{
			get { return _inheritsStroke; }
			set
			{		
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "InheritsStroke")))
				{
					if (!IsLoading && !IsUndoingOrRedoing)
					{
						DrawsStroke = true;
					}

					IsDirty = true;
					bool oldValue = _inheritsStroke;
					UndoManager.Add(
						this,
						delegate
						{
							this.InheritsStroke = oldValue;
						});


					_inheritsStroke = value;
					OnInheritsStrokeChanged(new GenericEventArgs<bool>(value));
					OnInvalidateArea(DrawingBounds());
				}
			}
		}
		protected virtual void OnInheritsStrokeChanged(GenericEventArgs<bool> e)
		{
			if (InheritsStrokeChanged != null)
				InheritsStrokeChanged(this, e);
		}
        #endregion
        #region InternalOrdering
		/// <summary>
		/// Usually changed by BringForward and SendBackward, which set it on several graphics
		/// within one undo group.
		/// </summary>
		public virtual int InternalOrdering
		{
			get { return _internalOrdering; }
			set
			{
				if (Equals(_internalOrdering, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "InternalOrdering")))
				{
					IsDirty = true;

					int oldValue = _internalOrdering;
					UndoManager.Add(
						this,
						delegate
						{
							this.InternalOrdering = oldValue;
						});

					_internalOrdering = value;
					OnInternalOrderingChanged(new GenericEventArgs<int>(value));
					OnInvalidateArea(Bounds);
				}
			}
		}
		protected virtual void OnInternalOrderingChanged(GenericEventArgs<int> e)
		{
			if (InternalOrderingChanged != null)
				InternalOrderingChanged(this, e);
		}
        #endregion
        #region OverlayTpe   
        public virtual GraphicOverlayType OverlayTpe
		{
			get { return _overlayType; }
			set
			{
				if (Equals(_overlayType, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "OverlayTpe")))
				{
					IsDirty = true;

					GraphicOverlayType oldValue = _overlayType;
					UndoManager.Add(
						this,
						delegate
						{
							this.OverlayTpe = oldValue;
						});

					_overlayType = value;
					OnInvalidateArea(DrawingBounds());
					OnOverlayTpeChanged(new GenericEventArgs<GraphicOverlayType>(value));
				}
			}
		}
		protected virtual void OnOverlayTpeChanged(GenericEventArgs<GraphicOverlayType> e)
		{
			if (OverlayTpeChanged != null)
				OverlayTpeChanged(this, e);
		}
        #endregion
        #region GraphicNumber
		/// <summary>
		/// Internal setter with no undo entry and no dirty marking; it raises GraphicNumberChanged
		/// only when the value really changes.
		/// </summary>
		public int GraphicNumber
		{
			get { return _graphicNumber; }
			internal set
			{
				if (_graphicNumber == value)
					return;
				
				_graphicNumber = value;
				if (GraphicNumberChanged != null)
					GraphicNumberChanged(this, EventArgs.Empty);
			}
		}
        #endregion
        #region ImageOpacity 
        public virtual float ImageOpacity
		{
			get { return _imageOpacity; }
			set
			{
				if (Equals(_imageOpacity, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ImageOpacity")))
				{
					IsDirty = true;

					// Clearing DrawingImage also discards the reflection, and both are rebuilt
					// with the new opacity on the next access.
					DrawingImage = null;

					float oldValue = _imageOpacity;
					UndoManager.Add(
						this,
						delegate
						{
							this.ImageOpacity = oldValue;
						});

					_imageOpacity = value;
					OnInvalidateArea(DrawingBounds());
					OnImageOpacityChanged(new GenericEventArgs<float>(value));
				}
			}
		}
		protected virtual void OnImageOpacityChanged(GenericEventArgs<float> e)
		{
			if (ImageOpacityChanged != null)
				ImageOpacityChanged(this, e);
		}
        #endregion
        #region ImageFilename
        public virtual string ImageFilename
		{
			get { return _imageFilename; }
			internal set
			{
				if (Equals(_imageFilename, value))
					return;


				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ImageFilename")))
				{
					IsDirty = true;

					// Clears the processed image and the raw image cache so the next Image access
					// loads from the new filename; setting _image to null rather than NullImage is
					// what triggers that reload.
					DrawingImage = null;
					_image = null; // could replace this logic with an event to the resource provider, but 
					//this is ok for now (it'll be the only one lost if images are preloaded at the parent branch)

					string oldValue = _imageFilename;
					UndoManager.Add(
						this,
						delegate
						{
							this.ImageFilename = oldValue;
						});

					_imageFilename = value;
					OnImageFilenameChanged(new GenericEventArgs<string>(value));
				}
			}
		}
		protected virtual void OnImageFilenameChanged(GenericEventArgs<string> e)
		{
			if (ImageFilenameChanged != null)
				ImageFilenameChanged(this, e);
		}
        #endregion

        #region TextureImageFilename
		public virtual string TextureImageFilename
		{
			get { return _textureImageFilename; }
			set
			{
				if (Equals(_textureImageFilename, value))
					return;
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "TextureImageFilename")))
				{
					IsDirty = true;
					
					string oldValue = _textureImageFilename;
					UndoManager.Add(
						this,
						delegate
						{
							this.TextureImageFilename = oldValue;
						});

					// Dropping the cached texture makes TextureImage reload from the new filename.
					_textureImage = null;
					_textureImageFilename = value;
					OnInvalidateArea(DrawingBounds());
					OnTextureImageFilenameChanged(new GenericEventArgs<string>(value));
				}
			}
		}
		protected virtual void OnTextureImageFilenameChanged(GenericEventArgs<string> e)
		{
			if (TextureImageFilenameChanged != null)
				TextureImageFilenameChanged(this, e);
		}
		#endregion
		#region StyleId

		public virtual string StyleId
		{
			get { return _styleId; }
			set
			{
				if (Equals(_styleId, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "StyleId")))
				{
					IsDirty = true;

					string oldValue = _styleId;
					UndoManager.Add(
						this,
						delegate
						{
							this.StyleId = oldValue;
						});

					_styleId = value;
					OnStyleIdChanged(new GenericEventArgs<string>(value));
				}
			}
		}
		protected virtual void OnStyleIdChanged(GenericEventArgs<string> e)
		{
			if (StyleIdChanged != null)
				StyleIdChanged(this, e);
		}
		#endregion


		/// <summary>
		/// Lazily builds the processed image from Image: a translucent copy when ImageOpacity isn't
		/// 1, then the flips, then a corner mask for Rounded or Chamfered modes with a non-zero
		/// amount. Each step that replaces the working image disposes the previous one unless it is
		/// the cached _image, which has to stay alive. Returns null when there is no source image.
		/// </summary>
		public Image DrawingImage
		{
			get
			{
				if (_drawingImage == null)
				{
					Image drawingImage = Image;

					if (drawingImage != null)
					{
						if (ImageOpacity != 1)
							drawingImage = drawingImage.GetTranslucent(ImageOpacity);

						if (FlippedHorizontally || FlippedVertically)
						{
							// Flips a clone so the cached source image is never changed in place.
							Image flipSource = drawingImage;
							drawingImage = drawingImage.Clone() as Image;
							if (flipSource != _image)
								flipSource.Dispose();

							// Flipping both ways equals a 180-degree rotation. Horizontal alone is
							// an X flip, and vertical alone is a 180-degree rotation followed by
							// an X flip, which mirrors top to bottom.
							RotateFlipType flip;
							if (FlippedVertically && FlippedHorizontally)
								flip = RotateFlipType.Rotate180FlipNone;
							else if (FlippedHorizontally)
								flip = RotateFlipType.RotateNoneFlipX;
							else
								flip = RotateFlipType.Rotate180FlipX;

							drawingImage.RotateFlip(flip);
						}

						if (CornerAmount != 0)
						{
							if (CornerMode == CornerStyle.Rounded || CornerMode == CornerStyle.Chamfered)
							{
								// The mask is applied to a clone; afterward the working image is
								// disposed unless it is _image, and the clone becomes the result.
								Image original = drawingImage.Clone() as Image;
								GraphicsPath roundedPath = MineTro.Utils.Drawing.Drawing2D.GraphicsPathHelper.GetRoundedRectanglePath(
									new RectangleF(0, 0, drawingImage.Width, drawingImage.Height),
									CornerAmount);

								if (CornerMode == CornerStyle.Chamfered)
								{
									// Chamfered corners reuse the rounded path's points joined by
									// straight segments, so the corners are cut instead of curved.
									GraphicsPath chamferedPath = new GraphicsPath();
									chamferedPath.AddPolygon(roundedPath.PathPoints);
									roundedPath.Dispose();

									roundedPath = chamferedPath;
								}


								using (Bitmap maskImage = new Bitmap(drawingImage.Width, drawingImage.Height, PixelFormat.Format32bppArgb))
								{
									using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(maskImage))
									{
										// The mask is white everywhere and black inside the shape,
										// filled with anti-aliasing so the corner edge stays
										// smooth; ApplyAlphaMask then applies it to the clone.
										g.Clear(Color.White);
										g.SmoothingMode = SmoothingMode.AntiAlias;
										g.FillPath(Brushes.Black, roundedPath);
									}

									MineTro.Utils.Drawing.Image.ApplyAlphaMask(original as Bitmap, maskImage);
								}
								roundedPath.Dispose();
								if (drawingImage != _image)
									drawingImage.Dispose();
								drawingImage = original;
							}
						}
						_drawingImage = drawingImage;
					}
				}
				return _drawingImage;
			}
			// Disposes the old cache unless it is the raw _image or the value being set; assigning
			// null also discards the reflection, which is derived from this image.
			private set
			{
				if (_drawingImage != null && _drawingImage != value && _drawingImage != _image)
					_drawingImage.Dispose();
				_drawingImage = value;
				if (value == null)
					ReflectionDrawingImage = null;
			}
		}

		public Image ReflectionDrawingImage
		{
			get
			{
				// Created only when ReflectionRelativeHeight is non-zero; the starting alpha is
				// ReflectionStartingAlpha times 255, truncated, so 0.4 gives 102.
				if (_reflectionDrawingImage == null && ReflectionRelativeHeight != 0f)
					_reflectionDrawingImage = MineTro.Utils.Drawing.Image.CreateReflectionImage(DrawingImage, ReflectionRelativeHeight, (int)(ReflectionStartingAlpha * 255f));

				return _reflectionDrawingImage;
			}
			private set
			{
				// Disposes the replaced reflection unless it is the same object as the value being
				// set.
				if (_reflectionDrawingImage != null && _reflectionDrawingImage != value)
					_reflectionDrawingImage.Dispose();
				_reflectionDrawingImage = value;
			}
		}

		/// <summary>
		/// Sentinel stored in _image or _textureImage after a failed load; the getters return it
		/// through 'as Image', which turns it into null.
		/// </summary>
		static object NullImage = new object();

		public Image Image
		{
			get
			{
				if (_image == null)
				{
					_image = ResourceProvider.LoadImage(ImageFilename);
					if (_image == null)
						_image = NullImage;
				}
				return _image as Image; // it may come out as NullImage, so use 'as'
			}
			set
			{
				// Clearing goes through ImageFilename, whose setter resets _image and the drawing
				// cache, so the early return skips the DrawingImage reset below.
				if (value == null)
				{
					ImageFilename = null; // we also use _image to tell whether the image needs to be reloaded
					return;
				}
				else if (string.IsNullOrEmpty(ImageFilename) || ResourceProvider.LoadImage(ImageFilename) != value)
				{
					// Reached when there is no filename or when the image loaded for it is a
					// different object, compared by reference. The image is stored as a new
					// resource named Images/{branch number/}graphic{n}/{random}.{ext}; for
					// example, branch 3, graphic 2, random 517 and png give
					// Images/3/graphic2/517.png. The name that AddData returns becomes
					// ImageFilename.
					Random r = new Random();

					string origName = string.Format("Images/{0}graphic{1}/{2}.{3}",
													Branch != null ? Branch.BranchNumber.ToString() + "/" : "",
													GraphicNumber,
													r.Next(),
													Utils.ImageUtil.GetExtension(value));

					string name = ResourceProvider.AddData(origName, Utils.ImageUtil.GetData(value));

					ImageFilename = name;
				}
				// Also runs when the same image is assigned again, which forces the processed
				// image to be rebuilt.
				DrawingImage = null;
			}
		}
		public Image TextureImage
		{
			get
			{
				if (_textureImage == null)
				{
					_textureImage = ResourceProvider.LoadImage(TextureImageFilename);
					if (_textureImage == null)
						_textureImage = NullImage;
				}
				return _textureImage as Image; // it may come out as NullImage, so use 'as'
			}
			set
			{
				// Same scheme as Image, but textures have no drawing cache to reset.
				if (value == null)
				{
					TextureImageFilename = null; // we also use _textureImage to tell whether the image needs to be reloaded
				}
				else if (string.IsNullOrEmpty(TextureImageFilename) || ResourceProvider.LoadImage(TextureImageFilename) != value)
				{
					Random r = new Random();

					string origName = string.Format("Images/{0}graphic{1}/{2}.{3}",
													Branch != null ? Branch.BranchNumber.ToString() + "/" : "",
													GraphicNumber,
													r.Next(),
													Utils.ImageUtil.GetExtension(value));

					string name = ResourceProvider.AddData(origName, Utils.ImageUtil.GetData(value));

					TextureImageFilename = name;
				}
			}
		}
		#region FlippedHorizontally  
		public virtual bool FlippedHorizontally
		{
			get { return _flippedHorizontally; }
			set
			{
				if (Equals(_flippedHorizontally, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "FlippedHorizontally")))
				{
					IsDirty = true;

					bool oldValue = _flippedHorizontally;
					UndoManager.Add(
						this,
						delegate
						{
							this.FlippedHorizontally = oldValue;
						});

					_flippedHorizontally = value;
					// Clearing DrawingImage makes the next draw rebuild the image with the new
					// flip.
					DrawingImage = null;
					OnFlippedHorizontallyChanged(new GenericEventArgs<bool>(value));
					OnInvalidateArea(DrawingBounds());
				}
			}
		}
		protected virtual void OnFlippedHorizontallyChanged(GenericEventArgs<bool> e)
		{
			if (FlippedHorizontallyChanged != null)
				FlippedHorizontallyChanged(this, e);
		}
        #endregion
        #region FlippedVertically   
        public virtual bool FlippedVertically
		{
			get { return _flippedVertically; }
			set
			{
				if (Equals(_flippedVertically, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "FlippedVertically")))
				{
					IsDirty = true;

					bool oldValue = _flippedVertically;
					UndoManager.Add(
						this,
						delegate
						{
							this.FlippedVertically = oldValue;
						});

					_flippedVertically = value;
					DrawingImage = null;
					OnFlippedVerticallyChanged(new GenericEventArgs<bool>(value));
					OnInvalidateArea(DrawingBounds());
				}
			}
		}
		protected virtual void OnFlippedVerticallyChanged(GenericEventArgs<bool> e)
		{
			if (FlippedVerticallyChanged != null)
				FlippedVerticallyChanged(this, e);
		}
        #endregion
        #region CanHaveCorner  
        public virtual bool CanHaveCorner
		{
			get { return false; }
		}
        #endregion
        #region CanHaveOverlay 
        public virtual bool CanHaveOverlay
		{
			get { return false; }
		}
        #endregion
        #region CanHaveReflection  
        public virtual bool CanHaveReflection
		{
			get { return false; }
		}
        #endregion
        #region CornerMode   
        public virtual CornerStyle CornerMode
		{
			get { return _cornerMode; }
			set
			{
				if (Equals(_cornerMode, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "CornerMode")))
				{
					IsDirty = true;

					// Switching to a non-square mode while the stored amount is 0 first sets
					// CornerAmount to 10, as its own change inside this undo group.
					switch (value)
					{
						case CornerStyle.Rounded:
						case CornerStyle.Chamfered:
						case CornerStyle.Angled:
							// if corner amount is 0 and we want to round the corners, make them sensible - you
							// can add some to see some dramatic changes if needed, or store the initial amount
							// when first going into square and back into rounded
							if (_cornerAmount == 0) CornerAmount = 10f;
							break;
						case CornerStyle.Square:
						case CornerStyle.Wavy:
							break;
					}

					CornerStyle oldValue = _cornerMode;
					UndoManager.Add(
						this,
						delegate
						{
							this.CornerMode = oldValue;
						});

					_cornerMode = value;

					DrawingImage = null; // will be reevaluated if necessary

					OnCornerModeChanged(new GenericEventArgs<CornerStyle>(value));
					// ClearCaches lets an override drop geometry that depends on the corners.
					ClearCaches();
					OnInvalidateArea(DrawingBounds());
				}
			}
		}
		protected virtual void OnCornerModeChanged(GenericEventArgs<CornerStyle> e)
		{
			if (CornerModeChanged != null)
				CornerModeChanged(this, e);
		}
        #endregion
        #region CornerAmount 
        public virtual float CornerAmount
		{
			// Square mode reports 0 but keeps the stored amount, so switching back to a rounded
			// mode restores it; WriteXml therefore writes 0 for square graphics.
			get { return (CornerMode == CornerStyle.Square) ? 0 : _cornerAmount; }
			set
			{
				// NaN, infinite and negative amounts are ignored silently, with no undo entry and
				// no event.
				if (
					float.IsNaN(value) ||
					float.IsInfinity(value) ||
					value < 0)
				{
					return;
				}

				// Compares against the stored field rather than the getter, so setting the same
				// amount while Square is still a no-op.
				if (Equals(_cornerAmount, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "CornerAmount")))
				{
					IsDirty = true;

					float oldValue = _cornerAmount;
					UndoManager.Add(
						this,
						delegate
						{
							this.CornerAmount = oldValue;
						});

					_cornerAmount = value;
					// In Square mode the image has no mask, so the cached image is kept.
					if (!Equals(CornerMode, CornerStyle.Square))
						DrawingImage = null; // will be reevaluated if needed...
					OnCornerAmountChanged(new GenericEventArgs<float>(value));
					ClearCaches();
					OnInvalidateArea(DrawingBounds());
				}
			}
		}
		protected virtual void OnCornerAmountChanged(GenericEventArgs<float> e)
		{
			if (CornerAmountChanged != null)
				CornerAmountChanged(this, e);
		}
        #endregion
        #region ReflectionRelativeHeight 
        public virtual float ReflectionRelativeHeight
		{
			get { return _reflectionRelativeHeight; }
			set
			{
				if (Equals(_reflectionRelativeHeight, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ReflectionRelativeHeight")))
				{
					IsDirty = true;

					// Invalidating both before and after the change repaints the old and the new
					// reflection extent, because DrawingBounds grows with
					// ReflectionRelativeHeight.
					OnInvalidateArea(DrawingBounds());
					ReflectionDrawingImage = null; 	// important: invalidate the area *before* we change this, or you may end up with an unredrawn region,
													// or use the above statement to process the new area *after* you have pessimistically cleared stuff

					float oldValue = _reflectionRelativeHeight;
					UndoManager.Add(
						this,
						delegate
						{
							this.ReflectionRelativeHeight = oldValue;
						});

					_reflectionRelativeHeight = value;
					OnInvalidateArea(DrawingBounds());
					OnReflectionRelativeHeightChanged(new GenericEventArgs<float>(value));
				}
			}
		}
		protected virtual void OnReflectionRelativeHeightChanged(GenericEventArgs<float> e)
		{
			if (ReflectionRelativeHeightChanged != null)
				ReflectionRelativeHeightChanged(this, e);
		}
        #endregion
        #region ReflectionOffset 
        public virtual float ReflectionOffset
		{
			get { return _reflectionOffset; }
			set
			{
				if (Equals(_reflectionOffset, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ReflectionOffset")))
				{
					IsDirty = true;
					
					OnInvalidateArea(DrawingBounds());
					// The reflection image is discarded only when there is one to rebuild, that
					// is, for a positive relative height.
					if (ReflectionRelativeHeight > 0f)
						ReflectionDrawingImage = null; // only reset if we have to recompute the image
													// important: invalidate the area *before* we change this, or you may end up with an unredrawn region,
													// or use the above statement to process the new area *after* you have pessimistically cleared stuff
					float oldValue = _reflectionOffset;
					UndoManager.Add(
						this,
						delegate
						{
							this.ReflectionOffset = oldValue;
						});

					_reflectionOffset = value;
					OnInvalidateArea(DrawingBounds());
					OnReflectionOffsetChanged(new GenericEventArgs<float>(value));
				}
			}
		}
		protected virtual void OnReflectionOffsetChanged(GenericEventArgs<float> e)
		{
			if (ReflectionOffsetChanged != null)
				ReflectionOffsetChanged(this, e);
		}
        #endregion
        #region ReflectionStartingAlpha 
        public virtual float ReflectionStartingAlpha
		{
			get { return _reflectionStartingAlpha; }
			set
			{
				if (Equals(_reflectionStartingAlpha, value))
					return;

				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ReflectionStartingAlpha")))
				{
					IsDirty = true;
					ReflectionDrawingImage = null;

					float oldValue = _reflectionStartingAlpha;
					UndoManager.Add(
						this,
						delegate
						{
							this.ReflectionStartingAlpha = oldValue;
						});

					_reflectionStartingAlpha = value;
					OnInvalidateArea(DrawingBounds());
					OnReflectionStartingAlphaChanged(new GenericEventArgs<float>(value));
				}
			}
		}
		protected virtual void OnReflectionStartingAlphaChanged(GenericEventArgs<float> e)
		{
			if (ReflectionStartingAlphaChanged != null)
				ReflectionStartingAlphaChanged(this, e);
		}
        #endregion

		#region Xml Serialization
		/// <summary>
		/// Loads properties from an NMGraphic element through the public setters while _isLoading
		/// is set, so the color setters don't rewrite the draw and inherit flags and the
		/// InheritsStroke setter doesn't force DrawsStroke. Missing elements leave current values
		/// unchanged. The finally block clears the flag even if parsing throws.
		/// </summary>
		public virtual void ReadXml(XPathNavigator navigator)
		{
			_isLoading = true;
			try
			{
				XPathNavigator node = null;

				node = navigator.SelectSingleNode("NMGraphic/bounds");
				if (node != null)
					Bounds = Utils.NMXmlHelper.ReadBounds(node.ReadSubtree());

				node = navigator.SelectSingleNode("NMGraphic/styleID");
				if (node != null)
					this.StyleId = node.Value;

				node = navigator.SelectSingleNode("NMGraphic/drawsStroke");
				if (node != null)
					DrawsStroke = Utils.NMXmlHelper.ReadBoolean(node.ReadSubtree());

				node = navigator.SelectSingleNode("NMGraphic/strokeWidth");
				if (node != null)
					StrokeWidth = (float)node.ValueAsDouble;

				node = navigator.SelectSingleNode("NMGraphic/strokeStyle");
				// Enums are stored as integers and converted back through EnumReader.
				if (node != null)
					StrokeStyle = Utils.NMXmlHelper.EnumReader<Graphics.LineStyle>.Read(node.ValueAsInt);

				node = navigator.SelectSingleNode("NMGraphic/strokeColor");
				if (node != null)
					StrokeColor = Utils.NMXmlHelper.ReadColorElement(node.ReadSubtree());

				node = navigator.SelectSingleNode("NMGraphic/drawsFill");
				if (node != null)
					DrawsFill = Utils.NMXmlHelper.ReadBoolean(node.ReadSubtree());

				node = navigator.SelectSingleNode("NMGraphic/fillColor");
				if (node != null)
					FillColor = Utils.NMXmlHelper.ReadColorElement(node.ReadSubtree());

				node = navigator.SelectSingleNode("NMGraphic/inheritsShadow");
				if (node != null)
					InheritsShadow = Utils.NMXmlHelper.ReadBoolean(node.ReadSubtree());

				node = navigator.SelectSingleNode("NMGraphic/drawsShadow");
				if (node != null)
					DrawsShadow = Utils.NMXmlHelper.ReadBoolean(node.ReadSubtree());

				node = navigator.SelectSingleNode("NMGraphic/shadow");
				if (node != null)
				{
					NSShadow nsShadow = new NSShadow();
					nsShadow.ReadXml(node.ReadSubtree());
					Shadow = nsShadow;
				}

				node = navigator.SelectSingleNode("NMGraphic/inheritsFill");
				if (node != null)
					InheritsFill = Utils.NMXmlHelper.ReadBoolean(node.ReadSubtree());

				node = navigator.SelectSingleNode("NMGraphic/inheritsStroke");
				if (node != null)
					InheritsStroke = Utils.NMXmlHelper.ReadBoolean(node.ReadSubtree());

				node = navigator.SelectSingleNode("NMGraphic/internalOrdering");
				if (node != null)
					InternalOrdering = node.ValueAsInt;

				node = navigator.SelectSingleNode("NMGraphic/graphicNumber");
				if (node != null)
					GraphicNumber = node.ValueAsInt;

				node = navigator.SelectSingleNode("NMGraphic/imageFilename");
				if (node != null)
					ImageFilename = node.Value;

				node = navigator.SelectSingleNode("NMGraphic/imageOpacity");
				if (node != null)
					ImageOpacity = Utils.NMXmlHelper.GetFloatFromString(node.Value);

				node = navigator.SelectSingleNode("NMGraphic/shapeName");
				if (node != null)
					ShapeName = node.Value;

				node = navigator.SelectSingleNode("NMGraphic/flippedHorizontally");
				if (node != null)
					FlippedHorizontally = Utils.NMXmlHelper.ReadBoolean(node.ReadSubtree());

				node = navigator.SelectSingleNode("NMGraphic/flippedVertically");
				if (node != null)
					FlippedVertically = Utils.NMXmlHelper.ReadBoolean(node.ReadSubtree());

				// cornerMode is read before cornerAmount, so the saved amount is the one that
				// remains even if the mode change adjusted it.
				node = navigator.SelectSingleNode("NMGraphic/cornerMode");
				if (node != null)
					CornerMode = Utils.NMXmlHelper.EnumReader<CornerStyle>.Read(node.ValueAsInt);

				node = navigator.SelectSingleNode("NMGraphic/cornerAmount");
				if (node != null)
					CornerAmount = Utils.NMXmlHelper.GetFloatFromString(node.Value);

				node = navigator.SelectSingleNode("NMGraphic/reflectionRelativeHeight");
				if (node != null)
					ReflectionRelativeHeight = Utils.NMXmlHelper.GetFloatFromString(node.Value);

				node = navigator.SelectSingleNode("NMGraphic/reflectionOffset");
				if (node != null)
					ReflectionOffset = Utils.NMXmlHelper.GetFloatFromString(node.Value);

				node = navigator.SelectSingleNode("NMGraphic/reflectionStartingAlpha");
				if (node != null)
					ReflectionStartingAlpha = Utils.NMXmlHelper.GetFloatFromString(node.Value);

				node = navigator.SelectSingleNode("NMGraphic/overlayType");
				if (node != null)
					OverlayTpe = Utils.NMXmlHelper.EnumReader<GraphicOverlayType>.Read(node.ValueAsInt);

				node = navigator.SelectSingleNode("NMGraphic/textureImageFilename");
				if (node != null)
					TextureImageFilename = node.Value;

				node = navigator.SelectSingleNode("NMGraphic/additionalData");
				if (node != null)
					Utils.NMXmlHelper.FillDictionaryFromNSDictionaryNode(AdditionalData.Data, node.ReadSubtree(), this);
			}
			finally
			{
				_isLoading = false;
			}
		}
		public void WriteXml(XmlWriter writer)
        {
			WriteXml(writer, null);
		}
        /// <summary>
        /// Writes one NMGraphic element, optionally wrapped in elementName (XmlCopy uses
        /// graphic-xml). shadow and shapeName are written only when present, and every other
        /// property is always written. WriteAdditionalXmlData lets a subclass add elements just
        /// before additionalData.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer, string elementName)
        {
			if (elementName != null)
				writer.WriteStartElement(elementName);


			writer.WriteStartElement("NMGraphic");

				Utils.NMXmlHelper.WriteString(
					writer, "class",
					ClassName
					);

				Utils.NMXmlHelper.WriteString(
					writer, "styleID",
					StyleId
					);

				Utils.NMXmlHelper.WriteBounds(
					writer, Bounds
					);

				Utils.NMXmlHelper.WriteBoolean(writer,
					"drawsStroke", DrawsStroke
					);

				Utils.NMXmlHelper.WriteFloat(
					writer, "strokeWidth",
					StrokeWidth
					);

				Utils.NMXmlHelper.WriteString(
					writer,
					"strokeStyle", ((int)StrokeStyle).ToString()
					);

				Utils.NMXmlHelper.WriteNSColor(
					writer,
					"strokeColor", StrokeColor
					);

				Utils.NMXmlHelper.WriteBoolean(writer,
					"drawsFill", DrawsFill);

				Utils.NMXmlHelper.WriteNSColor(
					writer,
					"fillColor", FillColor
					);


				Utils.NMXmlHelper.WriteBoolean(writer, "inheritsShadow", InheritsShadow);

				Utils.NMXmlHelper.WriteBoolean(writer, "drawsShadow", DrawsShadow);

				if (Shadow != null)
				{
					writer.WriteStartElement("shadow");
					Shadow.WriteXml(writer);
					writer.WriteEndElement();
				}


				Utils.NMXmlHelper.WriteBoolean(writer, "inheritsFill", InheritsFill);

				Utils.NMXmlHelper.WriteBoolean(writer, "inheritsStroke", InheritsStroke);

				Utils.NMXmlHelper.WriteString(
					writer,
					"internalOrdering", InternalOrdering.ToString()
					);

				Utils.NMXmlHelper.WriteString(
					writer,
					"graphicNumber", GraphicNumber.ToString()
					);

				Utils.NMXmlHelper.WriteString(
					writer,
					"imageFilename", ImageFilename
					);

				Utils.NMXmlHelper.WriteFloat(
					writer,
					"imageOpacity", ImageOpacity
					);


				// stuff that wasn't previously recorded
				if (!string.IsNullOrEmpty(ShapeName))
				{
					Utils.NMXmlHelper.WriteString(
						writer,
						"shapeName", ShapeName
						);
				}
				Utils.NMXmlHelper.WriteBoolean(writer, "flippedHorizontally", FlippedHorizontally);

				Utils.NMXmlHelper.WriteBoolean(writer, "flippedVertically", FlippedVertically);

				Utils.NMXmlHelper.WriteString(writer, "cornerMode", ((int)CornerMode).ToString());

				Utils.NMXmlHelper.WriteFloat(writer, "cornerAmount", CornerAmount);

				Utils.NMXmlHelper.WriteFloat(writer, "reflectionRelativeHeight", ReflectionRelativeHeight);

				Utils.NMXmlHelper.WriteFloat(writer, "reflectionOffset", ReflectionOffset);

				Utils.NMXmlHelper.WriteFloat(writer, "reflectionStartingAlpha", ReflectionStartingAlpha);

				Utils.NMXmlHelper.WriteString(writer, "overlayType", ((int)OverlayTpe).ToString());

				Utils.NMXmlHelper.WriteString(writer, "textureImageFilename", TextureImageFilename);

				WriteAdditionalXmlData(writer);

				Utils.NMXmlHelper.WriteNSDictionary(writer, "additionalData", this.AdditionalData.Data);

			writer.WriteEndElement();


			if (elementName != null)
				writer.WriteEndElement();
		}
		public virtual void WriteAdditionalXmlData(XmlWriter writer) { }
		#endregion

		#region Resource and filter heck
		/// <summary>
		/// Yields the image filename and then the texture filename, skipping empty ones; yields
		/// nothing when both are empty.
		/// </summary>
		public override IEnumerable<string> ResourcesInUse
		{
			get
			{
				if (!string.IsNullOrEmpty(ImageFilename) || !string.IsNullOrEmpty(TextureImageFilename))
				{
					if (!string.IsNullOrEmpty(ImageFilename))
						yield return ImageFilename;
					if (!string.IsNullOrEmpty(TextureImageFilename))
						yield return TextureImageFilename;
				}
			}
		}

		/// <summary>
		/// Checks both names independently, so a resource used as both image and texture is renamed
		/// in both places, each through its undoable setter.
		/// </summary>
		public override void RenameResource(string oldName, string newName)
		{
			if (ImageFilename == oldName)
				ImageFilename = newName;

			if (TextureImageFilename == oldName)
				TextureImageFilename = newName;
		}
		
		/// <summary>
		/// The base class yields no text chunks and no child filters.
		/// </summary>
		public virtual IEnumerable<TextChunk> GetTextChunks(FilterOptions options)
		{
			yield break;
		}
		public virtual IEnumerable<IFilter> GetChildFilters(FilterOptions options)
		{
			yield break;
		}

		public event EventHandler FilterTextChanged;
		protected virtual void OnFilterTextChanged()
		{
			if (FilterTextChanged != null)
				FilterTextChanged(this, EventArgs.Empty);
		}

		#endregion


	    /// <summary>
	    /// Creates a blank graphic for a type code, and rectangles take their corner settings from
	    /// preferences. The initializer sets CornerAmount before CornerMode, so if the preferred
	    /// amount is 0 and the mode is rounded, chamfered or angled, the CornerMode setter raises
	    /// it to 10. Unlisted codes are logged and produce a line.
	    /// </summary>
	    public static NMGraphic CreateGraphic(GRAPHIC_CLASS gc)
	    {
	        switch (gc)
	        {
	            case GRAPHIC_CLASS.LINE:
	                return new NMLine();
	            case GRAPHIC_CLASS.RECTANGLE:
	                return new NMRectangle()
	                       	{
	                       		CornerAmount = NMPreferences.Instance.RectCornerAmount,
								CornerMode = NMPreferences.Instance.RectCornerMode
	                       	};
	            case GRAPHIC_CLASS.OVAL:
	                return new NMCircle();
				case GRAPHIC_CLASS.FLEXIBRANCH:
					return new NMFlexiBranch();
				case GRAPHIC_CLASS.CLOUD:
					return new NMCloud();
				case GRAPHIC_CLASS.TEXT:
					return new NMTextArea();
				case GRAPHIC_CLASS.IMAGE:
					return new Graphics.NMImage();
                case GRAPHIC_CLASS.CUSTOM:
					return new NMCustomBranchShape();
	            default:
	                Logger.Shared.Log(LogSeverity.Error, "unsupported graphic type", gc,
	                        "returning line style");
	                return new NMLine();
	        }
	    }


		/// <summary>
		/// Removes the graphic from its branch according to its role: attached graphics leave
		/// AttachedGraphics, enclosed ones remove their enclosing entry, the main graphic or
		/// enclosed text area detaches the whole branch, and the enclosed image is cleared. Nothing
		/// happens without a branch or when no role matches.
		/// </summary>
		public virtual void Detach()
		{
			if (Branch == null)
				return;

			if (IsLinkedGraphics)
			{
				Branch.AttachedGraphics.Remove(this);
			}
			else if (EnclosedGraphic != null)
			{
				Branch.EnclosedGraphics.Remove(EnclosedGraphic);
			}
			else if (this == Branch.MainGraphic || this == Branch.EnclosedTextArea)
			{
                Branch.Detach();
			}
			else if( this == Branch.EnclosedImage)
			{
				Branch.EnclosedImage = null;
			}
		}

		/// <summary>
		/// Set internally for graphics kept in the branch's attached graphics; it drives
		/// visibility, detaching and inherited colors.
		/// </summary>
		private bool _isLinkedGraphic;
		public bool IsLinkedGraphics
		{
			get { return _isLinkedGraphic; }
			internal set { _isLinkedGraphic = value; }
		}

		/// <summary>
		/// Wrapper entry when this graphic is enclosed in a branch; when it is non-null the graphic
		/// can't be selected directly and selection goes to the main graphic.
		/// </summary>
		private NMEnclosedGraphic _enclosedGraphic;
		public NMEnclosedGraphic EnclosedGraphic
		{
			get { return _enclosedGraphic; }
			internal set { _enclosedGraphic = value; }
		}

		/// <summary>
		/// True only while ReadXml runs.
		/// </summary>
		private bool _isLoading;
		public bool IsLoading
		{
			get { return _isLoading; }
		}

		public bool IsEnclosedGraphics
		{
			get { return (EnclosedGraphic != null); }
		}

		public bool IsBranchMainGraphic
		{
			get
			{
				return Branch != null && Branch.MainGraphic == this;
			}
		}

		public bool IsBranchGraphic
		{
			get
			{
				return Branch != null &&
					(Branch.MainGraphic == this ||
					 Branch.EnclosedTextArea == this ||
					 Branch.EnclosedImage == this);
			}
		}

		/// <summary>
		/// Only graphics in a branch that aren't its main graphic, enclosed text area or enclosed
		/// image can change z-order.
		/// </summary>
		public virtual bool CanAdjustZOrder
		{
			get
			{
				return Branch != null &&
					this != Branch.MainGraphic &&
					this != Branch.EnclosedTextArea &&
					this != Branch.EnclosedImage;
			}
		}

		/// <summary>
		/// Moves one step toward lower InternalOrdering values among the branch's attached
		/// graphics, skipping zero, and returns whether anything changed. For example, with A=1 and
		/// B=2, A has the lowest value, so A becomes -1 and every positive ordering drops by one,
		/// giving A=-1, B=1. If A is -1 and already lowest, it returns false. All changes share one
		/// undo group.
		/// </summary>
		public bool BringForward()
		{
			if (!CanAdjustZOrder)
				return false;

			bool result;

			using (UndoManager.BeginGroup(
				this,
				string.Format(MsgStr.ChangeX, "InternalOrdering")))
			{
				int thisOrder = InternalOrdering;
				// True when no attached graphic has a lower ordering than this one.
				bool topEligable = true;

				foreach (NMGraphic graphic in Branch.AttachedGraphics)
				{
					if (graphic.InternalOrdering < thisOrder)
					{
						topEligable = false;
						break;
					}
				}
					
				// Lowest but still positive: jump to -1 and close the gap left among the positive
				// values.
				if (topEligable && thisOrder > 0)
				{
					InternalOrdering = -1;

					foreach (NMGraphic graphic in Branch.AttachedGraphics)
					{
						if (graphic.InternalOrdering > 0)
							--graphic.InternalOrdering;
					}

					result = true;
				}
				else if (topEligable)
					result = false;
				else
				{
					// Otherwise target the next lower value, never using 0. With C=-1, A=1 and
					// B=2, moving A gives a target of 0, so every other graphic drops by one
					// (C=-2, B=1) and A takes -1.
					--thisOrder;
					if (thisOrder == 0)
					{
						foreach (NMGraphic graphic in Branch.AttachedGraphics)
						{
							if (graphic != this)
								--graphic.InternalOrdering;
						}

						InternalOrdering = -1;
						result = true;
					}
					else
					{
						// Swaps with the graphic holding the target value, so A=3 and B=2 become
						// A=2 and B=3; if no graphic holds that value, nothing changes and false
						// is returned.
						result = false;

						foreach (NMGraphic graphic in Branch.AttachedGraphics)
						{
							if (graphic.InternalOrdering == thisOrder)
							{
								graphic.InternalOrdering = InternalOrdering;
								InternalOrdering = thisOrder;
								result = true;
								break;
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Repeats BringForward until it reports no change, and each step opens its own undo group.
		/// </summary>
		public void BringToFront()
		{
			while (BringForward())
			{ }
		}

		/// <summary>
		/// Mirror of BringForward toward higher values: the highest negative ordering jumps to 1
		/// and the negatives shift up by one, a target of 0 shifts every other graphic up and takes
		/// 1, and otherwise it swaps with the holder of the next higher value.
		/// </summary>
		public bool SendBackward()
		{
			if (!CanAdjustZOrder)
				return false;

			bool result;

			using (UndoManager.BeginGroup(
				this,
				string.Format(MsgStr.ChangeX, "InternalOrdering")))
			{
				int thisOrder = InternalOrdering;
				bool bottomEligable = true;

				foreach (NMGraphic graphic in Branch.AttachedGraphics)
				{
					if (graphic.InternalOrdering > thisOrder)
					{
						bottomEligable = false;
						break;
					}
				}

				if (bottomEligable && thisOrder < 0)
				{
					InternalOrdering = 1;

					foreach (NMGraphic graphic in Branch.AttachedGraphics)
					{
						if (graphic.InternalOrdering < 0)
							++graphic.InternalOrdering;
					}

					result = true;
				}
				else if (bottomEligable)
					result = false;
				else
				{
					++thisOrder;
					if (thisOrder == 0)
					{
						foreach (NMGraphic graphic in Branch.AttachedGraphics)
						{
							if (graphic != this)
								++graphic.InternalOrdering;
						}

						InternalOrdering = 1;
						result = true;
					}
					else
					{
						result = false;

						foreach (NMGraphic graphic in Branch.AttachedGraphics)
						{
							if (graphic.InternalOrdering == thisOrder)
							{
								graphic.InternalOrdering = InternalOrdering;
								InternalOrdering = thisOrder;
								result = true;
								break;
							}
						}
					}
				}
			}
			return result;
		}

		public void SendToBack()
		{
			while (SendBackward())
			{ }
		}

		/// <summary>
		/// The base getter throws NotSupportedException, so only types that override it can report
		/// a class.
		/// </summary>
		public virtual GRAPHIC_CLASS GraphicClass
		{
			get
			{
				throw new NotSupportedException();
			}
		}
		public virtual TEXT_POSITION TextPosition
		{
			get
			{
				return TEXT_POSITION.INSIDE;
			}
		}
		/// <summary>
		/// With no branch this yields only the graphic itself. Otherwise it yields itself when
		/// selectable or when it is the main graphic, and a non-main graphic that is unselectable
		/// or defers to the main graphic also yields the main graphic's set. The main graphic never
		/// recurses, which ends the chain; an enclosed image, for example, yields only the main
		/// graphic's set.
		/// </summary>
		public virtual IEnumerable<NMGraphic> SelectableGraphics
		{
			get
			{
			    if (Branch == null)
			    {
			        yield return this;
			        yield break;
			    }
				if (CanBeSelected() || this == Branch.MainGraphic)
				{
				    yield return this;
			    }

			    if (!ReferenceEquals(this, Branch.MainGraphic) && (!CanBeSelected() || ShouldSelectMainForGraphic()))
				{
				    foreach (NMGraphic graphic in Branch.MainGraphic.SelectableGraphics)
				        yield return graphic;

			    }
			}
		}

		/// <summary>
		/// True for the branch's enclosed image and for enclosed graphics, which are selected
		/// through the main graphic.
		/// </summary>
		public virtual bool ShouldSelectMainForGraphic()
		{
			if (Branch == null)
				return false;
			if (this == Branch.EnclosedImage)
				return true;
			else if (EnclosedGraphic != null)
				return true;
			return false;
		}

		/// <summary>
		/// Connection graphics, the enclosed image, enclosed graphics and detached graphics can't
		/// be selected on their own, and HitTest(rect) also returns false for them.
		/// </summary>
		public virtual bool CanBeSelected()
		{
			if (Branch == null)
				return false;
			if (this is ConnectionGraphic)
				return false;
			if (this == Branch.EnclosedImage)
				return false;
			else if (EnclosedGraphic != null)
				return false;
			return true;
		}

		public virtual bool CanTextBeSelected()
		{
			return true;
		}

		public virtual bool IsTextVariableSize()
		{
			return true;
		}

		public virtual float GetTextFixedWidth(NMTextArea area)
		{
			return area.Bounds.Width;
		}

		/// <summary>
		/// This and GetTextLocation require a branch with an enclosed text area.
		/// </summary>
		public virtual RectangleF GetTextDrawingBounds()
		{
			return (Branch.EnclosedTextArea.DrawingBounds());
		}

		public virtual PointF GetTextLocation()
		{
			return Branch.EnclosedTextArea.Bounds.Location;
		}

		public virtual PointF GetConnectionPoint(RectSide side, float position)
		{
			return GetConnectionPoint(side, position, Bounds);
		}

		public PointF GetConnectionPoint(RectSide side)
		{
			return GetConnectionPoint
				(side,
				 0.5f);
		}

		/// <summary>
		/// position is clamped to 0..1 along the side, measured from the top for left and right and
		/// from the left for top and bottom. For example, Left at 0.25 on (0,0,100,40) gives
		/// (0,10), and a position of 1.5 is treated as 1.
		/// </summary>
		public static PointF GetConnectionPoint(RectSide side, float position, RectangleF onRect)
		{
			position = position < 0 ? 0 : ( position > 1 ? 1 : position);

			switch (side)
			{
				case RectSide.Left:
					return new PointF(onRect.Left,
						  onRect.Y + position * onRect.Height);
				case RectSide.Right:
					return new PointF(onRect.Right,
						  onRect.Y + position * onRect.Height);
				case RectSide.Top:
					return new PointF(onRect.X + position * onRect.Width,
						  onRect.Top);
				case RectSide.Bottom:
					return new PointF(onRect.X + position * onRect.Width,
						  onRect.Bottom);
				default:
					throw new ArgumentOutOfRangeException("side");
			}
		}

		public virtual BranchInternalLayoutManager BranchInternalLayoutManager
		{
			get
			{
				return NMPreferences.Instance.BranchInternalLayoutManager;
			}
		}

		/// <summary>
		/// Location and Size replace part of Bounds through its setter, so undo, branch
		/// notification and invalidation all apply.
		/// </summary>
		public PointF Location
		{
			get
			{
				return Bounds.Location;
			}
			set
			{
				RectangleF bounds = Bounds;
				bounds.Location = value;
				Bounds = bounds;
			}
		}

		public SizeF Size
		{
			get
			{
				return Bounds.Size;
			}
			set
			{
				RectangleF bounds = Bounds;
				bounds.Size = value;
				Bounds = bounds;
			}
		}
		private RectangleF _bounds;
		/// <summary>
		/// Changes within FLOATING_ERROR_MARGIN are ignored. The old area is invalidated first and
		/// the new area last, so both repaint. Outside undo/redo, for a branch on a map, canvas and
		/// boundary updates are bracketed, and the finally block ends them in reverse order even if
		/// a handler throws. The branch gets Graphic_BoundsChanged with the old bounds before
		/// BoundsChanged is raised.
		/// </summary>
		public virtual RectangleF Bounds
		{
			get
			{
				return _bounds;
			}
			set
			{
				if (Geometry.IsAlmostEquals(_bounds, value, FLOATING_ERROR_MARGIN))
					return;

				RectangleF old = _bounds;

				using (UndoManager.BeginGroup(
					this,
					string.Format(MsgStr.ChangeX, "Bounds")))
				{
					IsDirty = true;

					OnInvalidateArea(DrawingBounds());
					
					if (!IsUndoingOrRedoing && Branch != null && Branch.Map != null)
					{
						Branch.Map.BeginUpdatingMapCanvas();

						Branch.BeginUpdateBoundary();
					}
					try
					{
						UndoManager.Add(
						this,
						delegate
						{
							this.Bounds = old;
						});
						_bounds = value;
						// Geometry caches in an override are dropped right after the new bounds
						// are stored.
						ClearCaches();

						if (Branch != null)
						{
							Branch.Graphic_BoundsChanged(this, old);
						}
					}
					finally
					{
						if (!IsUndoingOrRedoing && Branch != null && Branch.Map != null)
						{
							Branch.EndUpdateBoundary();
							Branch.Map.EndUpdatingMapCanvas();
						}					
					}

					OnBoundsChanged(new GenericRoutedOldNewValueEventArgs<RectangleF>(old, value));
					OnInvalidateArea(DrawingBounds());
				}
			}
		}
		[NonCloned]
		public event EventHandler<GenericRoutedOldNewValueEventArgs<RectangleF>> BoundsChanged;
		protected void OnBoundsChanged(GenericRoutedOldNewValueEventArgs<RectangleF> e)
		{
			if (BoundsChanged != null)
				BoundsChanged(this, e);
		}
		
		public virtual NMKnobMasks KnobMask()
		{
			return NMKnobMasks.AllKnobs;
		}

		public virtual NMKnobMasks EnclosedTextKnobMask()
		{
			return NMKnobMasks.MiddleLeft | NMKnobMasks.MiddleRight;
		}

		/// <summary>
		/// Tests each handle enabled in KnobMask in a fixed order, upper row first, and returns the
		/// first one containing the point. Each handle is an 8-by-8 square centered on its anchor,
		/// so bounds (10,10,100,50) put the upper-left handle at (6,6,8,8). Returns None when no
		/// handle is hit.
		/// </summary>
		public virtual NMKnob KnobAt(PointF point)
		{
			RectangleF bounds = Bounds;
			NMKnobMasks mask = KnobMask();
			RectangleF handleRect = RectangleF.Empty;
			handleRect.Width = HandleWidth;
			handleRect.Height = HandleWidth;

			if ((mask & NMKnobMasks.UpperLeft) != 0)
			{
				handleRect.X = bounds.Left - HalfHandleWidth;
				handleRect.Y = bounds.Top - HalfHandleWidth;

				if (handleRect.Contains(point))
					return NMKnob.UpperLeft;
			}

			if ((mask & NMKnobMasks.UpperMiddle) != 0)
			{
				PointF middle = Geometry.Middle(bounds);
				handleRect.X = middle.X - HalfHandleWidth;
				handleRect.Y = bounds.Top - HalfHandleWidth;

				if (handleRect.Contains(point))
					return NMKnob.UpperMiddle;
			}

			if ((mask & NMKnobMasks.UpperRight) != 0)
			{
				handleRect.X = bounds.Right - HalfHandleWidth;
				handleRect.Y = bounds.Top - HalfHandleWidth;

				if (handleRect.Contains(point))
					return NMKnob.UpperRight;
			}

			if ((mask & NMKnobMasks.MiddleLeft) != 0)
			{
				handleRect.X = bounds.Left - HalfHandleWidth;
				PointF middle = Geometry.Middle(bounds);
				handleRect.Y = middle.Y - HalfHandleWidth;

				if (handleRect.Contains(point))
					return NMKnob.MiddleLeft;
			}

			if ((mask & NMKnobMasks.MiddleRight) != 0)
			{
				handleRect.X = bounds.Right - HalfHandleWidth;
				PointF middle = Geometry.Middle(bounds);
				handleRect.Y = middle.Y - HalfHandleWidth;

				if (handleRect.Contains(point))
					return NMKnob.MiddleRight;
			}

			if ((mask & NMKnobMasks.LowerLeft) != 0)
			{
				handleRect.X = bounds.Left - HalfHandleWidth;
				handleRect.Y = bounds.Bottom - HalfHandleWidth;

				if (handleRect.Contains(point))
					return NMKnob.LowerLeft;
			}

			if ((mask & NMKnobMasks.LowerMiddle) != 0)
			{
				handleRect.X = Geometry.Middle(bounds).X - HalfHandleWidth;
				handleRect.Y = bounds.Bottom - HalfHandleWidth;

				if (handleRect.Contains(point))
					return NMKnob.LowerMiddle;
			}

			if ((mask & NMKnobMasks.LowerRight) != 0)
			{
				handleRect.X = bounds.Right - HalfHandleWidth;
				handleRect.Y = bounds.Bottom - HalfHandleWidth;

				if (handleRect.Contains(point))
					return NMKnob.LowerRight;
			}

			return NMKnob.None;
		}

		/// <summary>
		/// Wraps the resize in one undo group and a map canvas update bracket that the finally
		/// block closes; the knob may come back flipped when the drag crosses the opposite side.
		/// </summary>
		public void MoveWithKnob(ref NMKnob knob, PointF point, bool natRatio)
		{
			using (UndoManager.BeginGroup(this, MsgStr.Resize))
			{
				if (Branch != null && Branch.Map != null)
				{
					Branch.Map.BeginUpdatingMapCanvas();
				}
				try
				{
					MoveWithKnobImpl(ref knob, point, natRatio);
				}
				finally
				{
					if (Branch != null && Branch.Map != null)
					{
						Branch.Map.EndUpdatingMapCanvas();
					}
				}
			}
		}

		/// <summary>
		/// Moves the receiving graphic with a knob to a particular point. If a knob is moved past
		/// another side, the side is flipped and the knob is set such that the next move with the
		/// returned knob will behave intuitively.
		/// </summary>
		/// <param name="knob"></param>
		/// <param name="point"></param>
		/// <param name="natRatio"></param>
		protected virtual void MoveWithKnobImpl(ref NMKnob knob, PointF point, bool natRatio)
		{
			// Left knobs move the left edge and keep the right edge fixed, while right knobs only
			// change the width; the second switch does the same for top and bottom, and middle
			// knobs leave the other axis untouched.
			RectangleF bounds = Bounds;
			switch (knob)
			{
				case NMKnob.UpperLeft:
				case NMKnob.MiddleLeft:
				case NMKnob.LowerLeft:
					bounds.Width = bounds.Right - point.X;
					bounds.X = point.X;
					break;
				case NMKnob.UpperRight:
				case NMKnob.MiddleRight:
				case NMKnob.LowerRight:
					bounds.Width = point.X - bounds.X;
					break;
			}

			switch (knob)
			{
				case NMKnob.UpperLeft:
				case NMKnob.UpperMiddle:
				case NMKnob.UpperRight:
					bounds.Height = bounds.Bottom - point.Y;
					bounds.Y = point.Y;
					break;
				case NMKnob.LowerLeft:
				case NMKnob.LowerMiddle:
				case NMKnob.LowerRight:
					bounds.Height = point.Y - bounds.Y;
					break;
			}

			// A negative width means the left edge has passed the right. For example, with X=10
			// and W=100, dragging MiddleLeft to 130 gives W=-20 at X=130; the horizontal flip
			// toggles, the knob becomes MiddleRight, and the bounds become X=110, W=20.
			if (bounds.Width < 0)
			{
				FlippedHorizontally = !FlippedHorizontally;
				knob = FlipKnob(knob, true);
				bounds.Width = -bounds.Width;
				bounds.X -= bounds.Width;
			}

			if (bounds.Height < 0)
			{
				FlippedVertically = !FlippedVertically;
				knob = FlipKnob(knob, false);
				bounds.Height = -bounds.Height;
				bounds.Y -= bounds.Height;
			}

			Bounds = bounds;
		}

		/// <summary>
		/// Mirrors a knob across the vertical axis when horizFlag is true and across the horizontal
		/// axis otherwise; knobs lying on the mirror axis, such as UpperMiddle for a horizontal
		/// flip, come back unchanged, as does None.
		/// </summary>
		public static NMKnob FlipKnob(NMKnob knob, bool horizFlag)
		{
			if (horizFlag)
			{
				switch (knob)
				{
					case NMKnob.UpperLeft:
						return NMKnob.UpperRight;
					case NMKnob.UpperRight:
						return NMKnob.UpperLeft;
					case NMKnob.MiddleLeft:
						return NMKnob.MiddleRight;
					case NMKnob.MiddleRight:
						return NMKnob.MiddleLeft;
					case NMKnob.LowerLeft:
						return NMKnob.LowerRight;
					case NMKnob.LowerRight:
						return NMKnob.LowerLeft;
				}
			}
			else
			{
				switch (knob)
				{
					case NMKnob.UpperLeft:
						return NMKnob.LowerLeft;
					case NMKnob.UpperMiddle:
						return NMKnob.LowerMiddle;
					case NMKnob.UpperRight:
						return NMKnob.LowerRight;
					case NMKnob.LowerLeft:
						return NMKnob.UpperLeft;
					case NMKnob.LowerMiddle:
						return NMKnob.UpperMiddle;
					case NMKnob.LowerRight:
						return NMKnob.UpperRight;
				}
			}

			return knob;
		}

		/// <summary>
		/// Check whether any part of the geometry rectangle overlaps with given rectangle.
		/// </summary>
		public virtual bool HitTest(RectangleF rect)
		{
			// Rejects unselectable graphics and rectangles outside DrawingBounds first. With a
			// path, it hits when the rect holds the first path point, when the rect's top-left
			// corner is inside the path, or when the rect crosses the path. Without a path it
			// moves the top of Bounds up by half the stroke plus 2, so a stroke of 2 turns
			// (0,10,50,20) into (0,7,50,23).
			if (!CanBeSelected())
				return false;

			if (!DrawingBounds().IntersectsWith(rect))
				return false;

			// GetGraphicsPath returns a new path, which is disposed here.
			using (GraphicsPath path = GetGraphicsPath())
			{
				if (path != null && path.PointCount > 0)
				{
					return rect.Contains(path.PathPoints[0])
						|| path.IsVisible(rect.Location)
						|| Geometry.RectIntersectsPath(rect, path);
				}
				else
				{
					RectangleF bounds = Bounds;

					bounds.Height = bounds.Height + StrokeWidth * 0.5f + 2f;
					bounds.Y = bounds.Y - (StrokeWidth * 0.5f + 2f);

					return rect.IntersectsWith(bounds);
				}
			}
		}

		/// <summary>
		/// When isSelected is true, a hit on any handle counts first. Otherwise the point must lie
		/// in DrawingBounds and then inside the path, and for paths under 4 units tall the path
		/// bounds are padded upward as in the no-path case so thin shapes stay clickable.
		/// </summary>
		public virtual bool HitTest(PointF point, bool isSelected)
		{
			bool handleIsHit = isSelected && KnobAt(point) != NMKnob.None;

			if (handleIsHit)
			{
				return true;
			}
			else
			{
				RectangleF rect = DrawingBounds();
				if (!rect.Contains(point))
					return false;
				using (GraphicsPath path = GetGraphicsPath())
				{
					if (path != null && path.PointCount > 0)
					{
						bool result = path.IsVisible(point);

						if (result)
							return true;

						if (path.GetBounds().Height < 4)
						{
							float strokeWidth = StrokeWidth;

							RectangleF pathBounds = path.GetBounds();

							pathBounds.Height = pathBounds.Height + strokeWidth * 0.5f + 2f;
							pathBounds.Y = pathBounds.Y - (strokeWidth * 0.5f + 2f);

							if (pathBounds.Contains(point))
							{
								return true;
							}
						}
					}
					else
					{
						RectangleF drawingRect = Bounds;

						float strokeWidth = StrokeWidth;

						drawingRect.Height = drawingRect.Height + strokeWidth * 0.5f + 2f;
						drawingRect.Y = drawingRect.Y - (strokeWidth * 0.5f + 2f);

						if (drawingRect.Contains(point))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		public void OnInvalidateGraphicOrBranchIfMainGraphic()
		{
			// hack... we should actually use the mainGraphic's DrawingBounds, with some logic for rotated
			// elements, etc.
			RectangleF invalidRect =
				Branch != null && Branch.MainGraphic == this ? Branch.DrawingBounds() : DrawingBounds();

			OnInvalidateArea(invalidRect);
		}
		/// <summary>
		/// Colors set on a main graphic are inherited by child branches, so the branch tree is
		/// invalidated as well as this graphic's own area.
		/// </summary>
		public void OnInvalidateGraphicOrBranchTreeIfMainGraphic()
		{
			if (Branch != null && Branch.MainGraphic == this)
			{
				// updates connections too
				Branch.InvalidateTree();
			}

			OnInvalidateArea(DrawingBounds());
		}

		/// <summary>
		/// Area to repaint for this graphic: Bounds grown by a cushion for stroke, shadow and
		/// anti-aliasing, then extended downward for any reflection. A size that is zero or
		/// negative in both dimensions, or over 999999 on either side, gives an empty rectangle.
		/// </summary>
		public virtual RectangleF DrawingBounds()
		{
			RectangleF result = Bounds;

			if (result.Width <= 0 && result.Height <= 0)
				return default(RectangleF);
			else if (result.Width > 999999 || result.Height > 999999)
				return default(RectangleF);

			// A drawn stroke of width 2 gives 2+10+1=13, and with no stroke the cushion is also
			// 13.
			float cushion = DrawsStroke ? StrokeWidth + 10f + 1 : 13;
			NSShadow shadow = InheritedShadow();

			// A shadow adds its blur to the cushion and also adds in the bounds moved by its
			// offset and inflated by its blur, so an offset shadow widens the area on that side.
			if (shadow != null)
			{
				cushion += shadow.ShadowBlurRadius();

				RectangleF shadowBounds = result;

				shadowBounds.Location += shadow.ShadowOffset();

				float shadowBlur = shadow.ShadowBlurRadius();

				shadowBounds.Inflate(shadowBlur, shadowBlur);

				result = RectangleF.Union(result, shadowBounds);
			}

			cushion += 5; // quick hack to allow for anti-aliasing out of view

			result.Inflate(cushion, cushion);

			// The height grows by the truncated reflection fraction plus the offset. With bounds
			// (0,0,100,50), a stroke of 2 and no shadow, the cushion of 18 gives (-18,-18,136,86);
			// a relative height of 0.5 and an offset of 4 then make the height 86+43+4=133.
			if (ReflectionRelativeHeight != 0)
			{
				result = new RectangleF(
					result.Location,
					new SizeF(result.Width, result.Height + (int)(result.Height * ReflectionRelativeHeight) + ReflectionOffset));
			}

			return result;
		}


		/// <summary>
		/// An explicitly set shadow wins when the graphic isn't inheriting. Attached and connection
		/// graphics take the main graphic's shadow, other graphics take the parent branch's main
		/// graphic's shadow, and a root branch uses the map root's own shadow when it has one.
		/// Anything unresolved falls back to the preferences shadow.
		/// </summary>
		public virtual NSShadow InheritedShadow()
		{
				if (!InheritsShadow && Shadow != null)
					return Shadow;
				if (Branch != null)
				{
					// if we're in the array.. then mainGraphic will be
					// our parent shadow. Otherwise, parent will be.
					if (Branch.AttachedGraphics.Contains(this) ||
						this == Branch.ConnectionGraphic)
					{
						return Branch.MainGraphic.InheritedShadow();
					}
					if (Branch.Parent != null)
						return Branch.Parent.MainGraphic.InheritedShadow();
					else if (Branch.Map != null && Branch.Map.Root != null)
					{
						NSShadow test = Branch.Map.Root.MainGraphic.Shadow;
						if (test != null)
						{
							return test;
						}
					}
				}
			return NMPreferences.Instance.Shadow;
		}

		/// <summary>
		/// Resolution order: the own fill when not inheriting, drawn and set; black without a
		/// branch; the main graphic's color for attached graphics; the map default for first-level
		/// branches in Rainbow or Interpolated mode and for the root; otherwise the parent branch's
		/// main graphic. Reaching the end is logged and returns black.
		/// </summary>
		public virtual Color InheritedFillColor()
		{
			if (!InheritsFill && DrawsFill && FillColor != Color.Empty)
				return FillColor;
			if (Branch == null)
				return Color.Black;

			if (IsLinkedGraphics)
			{
				return Branch.MainGraphic.InheritedFillColor();
			}

			if (Branch.Map != null && Branch.Parent == Branch.Map.Root)
			{
				switch (Branch.Map.GraphicColoringMode)
				{
					case GraphicColoringMode.Rainbow:
					case GraphicColoringMode.Interpolated:
						return Branch.Map.DefaultColor(this, false);
				}
			}
			if (Branch.Map != null && Branch == Branch.Map.Root)
				return Branch.Map.DefaultColor(this, false);
			if (Branch.Parent != null)
				return Branch.Parent.MainGraphic.InheritedFillColor();
			Logger.Shared.Log(LogSeverity.Error, string.Format("the method should have exited earlier... this = {0}, .Branch = {1},  .Branch.Parent = {2}, .Branch.Map = {3}, .Branch.Map.Root = {4}", this, Branch, Branch.Parent, Branch.Map, Branch.Map != null ? Branch.Map.Root : null));
			return Color.Black;
		}

		/// <summary>
		/// Same order as InheritedFillColor, but the map default is requested for the stroke.
		/// </summary>
		public virtual Color InheritedStrokeColor()
		{
			if (!InheritsStroke && DrawsStroke && StrokeColor != Color.Empty)
				return StrokeColor;
			if (Branch == null)
				return Color.Black;

			if (IsLinkedGraphics)
			{
				return Branch.MainGraphic.InheritedStrokeColor();
			}


			if (Branch.Map != null && Branch.Parent == Branch.Map.Root)
			{
				switch (Branch.Map.GraphicColoringMode)
				{
					case GraphicColoringMode.Rainbow:
					case GraphicColoringMode.Interpolated:
						return Branch.Map.DefaultColor(this, true);
				}
			}
			if (Branch.Map != null && Branch == Branch.Map.Root)
				return Branch.Map.DefaultColor(this, true);
			if (Branch.Parent != null)
				return Branch.Parent.MainGraphic.InheritedStrokeColor();
			Logger.Shared.Log(LogSeverity.Error, string.Format("the method should have exited earlier... this = {0}, .Branch = {1},  .Branch.Parent = {2}, .Branch.Map = {3}, .Branch.Map.Root = {4}", this, Branch, Branch.Parent, Branch.Map, Branch.Map != null ? Branch.Map.Root : null));
			return Color.Black;
		}


		/// <summary>
		/// Gives the type name in braces, such as {NMLine}.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{{{0}}}", GetType().Name);
		}

		/// <summary>
		/// Passes the update to the branch, and does nothing when the graphic is detached.
		/// </summary>
		public void ConnectionPointsUpdated()
		{
			if (Branch != null)
				Branch.UpdateConnectionPoints();
		}

	    /// <summary>
	    /// The base changes Size, which keeps X fixed, so the width always grows to the right and
	    /// fromTheLeft is ignored; Size goes through the undoable Bounds setter.
	    /// </summary>
	    internal protected virtual void GrowBranchWidth(float delta, bool fromTheLeft)
	    {
			// by default, we just increase width of main graphic.
			SizeF size = Size;
			size.Width += delta;
			Size = size;
	    }

		#region BranchBounds
		/// <summary>
		/// Bounds combined with the enclosed text area. Flexi branches extend upward by the text
		/// height and skip the union, and lines without an enclosed image gain one unit upward.
		/// Requires a branch with an enclosed text area.
		/// </summary>
		public virtual RectangleF GetBranchBounds()
		{
			RectangleF result = Bounds;

			if (this is NMFlexiBranch)
			{
				// extends upward to include text...
				float textHeight = Branch.EnclosedTextArea.Bounds.Height;
				result.Y -= textHeight;
				result.Height += textHeight;
				return result;
			}

			if (this is NMLine && Branch.EnclosedImage == null)
			{
				result.Y -= 1;
				result.Height += 1;
			}
			return RectangleF.Union(result, Branch.EnclosedTextArea.Bounds);
		}
		#endregion
	}


}
