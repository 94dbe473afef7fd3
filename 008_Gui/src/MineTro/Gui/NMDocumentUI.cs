/*
 * Renders an NMMap onto a WinForms Graphics: the background colour and image, branch boundaries,
 * the branch tree with its graphics, icons and text, the link lines, and a link line that is still
 * being dragged. Images and text cells come from two translator delegates, either passed in
 * directly or bound to a SimpleUICache. Draw walks the branch tree, and every graphic goes through
 * DrawNMGraphics, which culls it against the clip rectangle and dispatches by type to the image,
 * text, link-line, flexi-branch or default path drawing; each of these can add a blurred drop
 * shadow, a selection halo and handles. Pens and brushes come from a DrawCache that Draw disposes
 * at the end of each pass, and the next access builds a new one. CurrentDrawFlag gates the
 * background, the handles and the selection effects, and setting Document clears every cached
 * value derived from the previous map.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Collections;
using System.Drawing.Drawing2D;

using PowerGui.Controls;
using PowerGui.Utils;
using GNUstep.Foundation;
using GNUstep.AppKit;
using NScribe;
using MineTro.Datas;

namespace MineTro.GUI {
    /// <summary>
    /// NMDocumentUI provides ways to draw NMMap or certain NMGraphics.
    /// 
    /// Fundamentally, it only reads the information from the NMMap instance, and provides the dependency between
    /// the objects and the images (images, NMTextAreas are drawn as embedded images).
    /// </summary>
    public class NMDocumentUI : IDisposable {
        #region Constants
        /// <summary>
        /// Width / 2 of the standard handle used in Dialog.
        /// </summary>
        private const int HALF_HANDLE_WIDTH = 3;
        #endregion

        #region Attributes
        /// <summary>
        /// Translator providing the dependency between NMImages and images.
        /// </summary>
        private Translator<NMImage, Image> getImageFct;
        /// <summary>
        /// Translator providing the dependency between NMTextAreas and NScribe.TextDocumentCell.
        /// </summary>
        private Translator<NMTextArea, Text.TextDocumentCell> getTextCellFct;
        /// <summary>
        /// Document of this DocumentUI.
        /// </summary>
        private NMMap document;
        /// <summary>
        /// The cache.
        /// </summary>
        private SimpleUICache uiCache;
        /// <summary>
        /// Set through the Wysiwyg property, which also gives that other instance's text-cell
        /// translator to the cache.
        /// </summary>
        private NMDocumentUI wysiwyg;

        /// <summary>
        /// Copied onto every text cell that GetTextCell returns, together with FontQuality.
        /// </summary>
        public bool Printing;
        #endregion

        /// <summary>
        /// Image cache.
        /// </summary>
        private DocumentIcons docIcons;

        /// <summary>
        /// When true, text areas are skipped in DrawBranch, DrawNMGraphics and DrawNMTextArea
        /// alike.
        /// </summary>
        public bool skipText;

        /// <summary>
        /// Constructor.
        /// </summary>
        public NMDocumentUI() : this(new SimpleUICache()) { }
        /// <summary>
        /// Applied to each text cell in GetTextCell, so a change takes effect the next time a cell
        /// is fetched.
        /// </summary>
        public FontQuality FontQuality = FontQuality.ClearTypeGridFit;

        /// <summary>
        /// Bit mask tested throughout the drawing code: Background gates DrawBackground, Handles
        /// gates DrawHandles, and Selection gates drop shadows, selection halos and the selection
        /// set that Draw uses for link lines. Default sets all four bits.
        /// </summary>
        public DrawingFlag CurrentDrawFlag = DrawingFlag.Default;
        /// <summary>
        /// Both translators are bound to the cache's own methods, so every image and text cell is
        /// resolved through it; the parameterless constructor also comes here.
        /// </summary>
        public NMDocumentUI(SimpleUICache uiCache) {
            this.uiCache = uiCache;
            getImageFct = new Translator<NMImage, Image>(uiCache.GetImage);
            getTextCellFct = new Translator<NMTextArea, Text.TextDocumentCell>(uiCache.GetTextCell);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="getImage">A translator this object will be using for getting images for NMImages.</param>
        /// <param name="getTextCell">A translator this object will be using for getting NScribe.TextDocumentCells for
        /// NMTextAreas.</param>
        public NMDocumentUI(Translator<NMImage, Image> getImage, Translator<NMTextArea, Text.TextDocumentCell> getTextCell) {
            // No cache is stored on this path, so uiCache stays null and Dispose, the Document
            // setter and the Wysiwyg setter skip their cache steps.
            getImageFct = getImage;
            getTextCellFct = getTextCell;
        }
        /// <summary>
        /// Releases resources in three steps: it disposes the cache, disposes the DrawCache through
        /// its setter, and clears the map through the Document setter, which also disposes the
        /// cached background bitmap.
        /// </summary>
        public void Dispose() {
            if (uiCache != null)
                uiCache.Dispose();
            // Assigning null through the setter disposes the current DrawCache; a later access
            // would create a new one.
            DrawCache = null;
            // Going through the property rather than the field also drops the icon set and the
            // background-image cache.
            Document = null;
        }
        #region Properties
        /// <summary>
        /// Get or set the document.
        /// </summary>
        public NMMap Document {
            get {
                return document;
            }
            // A new map makes every derived value stale: the icon set is rebuilt lazily, the cache
            // is reset, and the background bitmap is released.
            set {
                document = value;
                docIcons = null;
                if (uiCache != null)
                    uiCache.Reset();
                // Clearing the stored data reference ensures that the next DerivedBackgroundImage
                // call cannot match the old cache key, so it rebuilds the bitmap.
                _cachedOpacity = -1;
                _cachedBgImgData = null;
                if (_cachedBgImage != null)
                    _cachedBgImage.Dispose();
                _cachedBgImage = null;
            }
        }
        public SimpleUICache UICache {
            get { return uiCache; }
        }
        public NMDocumentUI Wysiwyg {
            get { return wysiwyg; }
            // Passes the other instance's text-cell translator to the cache, or null when the
            // value is cleared.
            set {
                wysiwyg = value;
                if (uiCache != null)
                    uiCache.Wysiwig = (value != null ? value.getTextCellFct : null);
            }
        }
        #endregion

        /// <summary>
        /// Built lazily for the map's owning document, so reading it requires Document to be set.
        /// </summary>
        public DocumentIcons DocIcons {
            get {
                if (docIcons == null)
                    docIcons = new DocumentIcons(document.Document());
                return docIcons;
            }
            set {
                // Without a map any value is dropped; a value that belongs to a different owning
                // document, compared by reference, is also replaced with null, so the next get
                // rebuilds the icon set.
                if (document == null) value = null;
                if (value != null) {
                    if (value.Document != document.Document())
                        value = null;
                }
                docIcons = value;
            }
        }
        /// <summary>
        /// Together with _cachedBgImgData and _cachedImageSize, this is the key under which
        /// _cachedBgImage was built; DrawBackground also reads _cachedImageSize for tile mode 0.
        /// </summary>
        private float _cachedOpacity;
        private NSData _cachedBgImgData;
        private Image _cachedBgImage;
        private Size _cachedImageSize;
        /// <summary>
        /// Looks up the raw image data by filename in the owning document's cached data, then
        /// returns a copy scaled to the derived size with the derived opacity applied. The bitmap
        /// is rebuilt only when the data reference, the opacity or the size changes. This instance
        /// owns the result and disposes it on rebuild or on a document change, so callers must not
        /// dispose it.
        /// </summary>
        public Image DerivedBackgroundImage {
            get {
                NMMap map = Document;
                if (map == null)
                    return null;
                NSString filename = map.DerivedBackgroundImageFilename();
                NSData o = null;
                if (filename != null)
                    o = (NSData)map.Document().ObjectForKeyInCachedData(filename);
                float opacity = map.DerivedBackgroundImageOpacity();
                Size sz = Size.Round(map.DerivedBackgroundImageSize());

                // Returns null when no filename is set or no data is cached under it, and leaves
                // the previous cache untouched.
                if (o == null)
                    return null;
                // The data is compared by reference, so equal bytes held in a new NSData object
                // still trigger a rebuild.
                if (o == _cachedBgImgData && opacity == _cachedOpacity && sz == _cachedImageSize)
                    return _cachedBgImage;
                // The key keeps the size before it is clamped: a derived size of 0x0 is stored as
                // 0x0 while the bitmap is 1x1.
                _cachedOpacity = opacity;
                _cachedBgImgData = o;
                _cachedImageSize = sz;
                // Bitmap needs positive dimensions, so a zero or negative side becomes one pixel.
                if (sz.Width <= 0) sz.Width = 1;
                if (sz.Height <= 0) sz.Height = 1;
                if (_cachedBgImage != null)
                    _cachedBgImage.Dispose();
                // The decoded image and its translucent copy are both temporary; only the resized
                // Bitmap made from them is kept.
                using (Image backgroundImage = ImageUtil.GetImage(o)) {
                    using (Image translucent = Utils.Drawing.Image.GetTranslucent(backgroundImage, _cachedOpacity)) {
                        _cachedBgImage = new Bitmap(translucent, sz);
                    }
                }
                return _cachedBgImage;
            }
        }


        /// <summary>
        /// Reduces to the Selection-bit test; it gates drop shadows in DefaultDrawing,
        /// DrawNMTextArea and DrawNMImage.
        /// </summary>
        private bool CanDrawShadow {
            get {
                return ((CurrentDrawFlag & DrawingFlag.Selection) == DrawingFlag.Selection) && Selectable;
            }
        }

        /// <summary>
        /// Combined with NMMapUtilities.ShouldGraphicDrawSelectionShadow to decide whether a
        /// graphic receives the halo flag in DrawGraphicArg.
        /// </summary>
        private bool DrawSelectionShadow() {
            return ((CurrentDrawFlag & DrawingFlag.Selection) == DrawingFlag.Selection) && Selectable;
        }
        private bool CanSelect {
            get { return (CurrentDrawFlag & DrawingFlag.Selection) == DrawingFlag.Selection; }
        }
        /// <summary>
        /// The same Selection-bit test; CanDrawShadow and DrawSelectionShadow also depend on it.
        /// </summary>
        private bool Selectable {
            get { return (CurrentDrawFlag & DrawingFlag.Selection) == DrawingFlag.Selection; }
        }
        /// <summary>
        /// Contains the graphics that will be drawn with an alternative selection color effect.
        /// </summary>
        public Dictionary<NMGraphic, NMGraphic> SelectedGraphics {
            // Created on demand, so the getter never returns null; after the setter assigns null,
            // the next get makes a new empty dictionary. The drawing code only calls ContainsKey
            // on it, so it acts as a set.
            get {
                if (selectedGr == null) selectedGr = new Dictionary<NMGraphic, NMGraphic>();
                return selectedGr;
            }
            set { selectedGr = value; }
        }
        /// <summary>
        /// Alias used inside DrawBranch; it ignores CurrentDrawFlag, unlike the filtered local set
        /// in Draw.
        /// </summary>
        private Dictionary<NMGraphic, NMGraphic> selection { get { return SelectedGraphics; } }
        private Dictionary<NMGraphic, NMGraphic> GetSelectedGraphics() {
            return SelectedGraphics;
        }
        private Dictionary<NMGraphic, NMGraphic> selectedGr;
        #region Splitted Dependency
        /// <summary>
        /// Get a Text.TextDocumentCell from a NMTextArea.
        /// </summary>
        /// <param name="area">NMTextArea</param>
        /// <returns>Text.TextDocumentCell drawing the NMTextArea. Assigned a lock</returns>
        public Text.TextDocumentCell GetTextCell(NMTextArea area) {
            // Every call overwrites FontQuality and Printing on the returned cell with this
            // instance's current values; a null result is passed through unchanged.
            Text.TextDocumentCell res = getTextCellFct(area);
            if (res != null) {
                res.FontQuality = this.FontQuality;
                res.Printing = this.Printing;
            }
            return res;
        }
        /// <summary>
        /// Get an Image from an NMImage.
        /// </summary>
        /// <param name="img">NMImage</param>
        /// <returns>Image.</returns>
        public Image GetImage(NMImage img) {
            // No caching here; any reuse of images depends on the translator.
            return getImageFct(img);
        }

        /// <summary>
        /// The arguments are swapped from the usual Atan2(y, x), so the result is the angle from
        /// the positive Y axis in radians: dx=0, dy=5 gives 0, and dx=5, dy=0 gives π/2.
        /// </summary>
        private static float AngleFromVertical(float dx, float dy) {
            return (float)Math.Atan2(dx, dy);
        }
        #endregion

        /// <summary>
        /// Created on demand and replaced once disposed; because Draw disposes it after each pass,
        /// every paint starts with a fresh cache. The setter disposes the old instance unless the
        /// same one is assigned again.
        /// </summary>
        internal DrawCache DrawCache {
            get {
                if (cache == null || cache.IsDisposed)
                    cache = new DrawCache();
                return cache;
            }
            set {
                if (cache == value) return;
                if (cache != null)
                    cache.Dispose();
                cache = value;
            }
        }
        DrawCache cache;
        #region DrawingMethods
        /// <summary>
        /// Draw the background, with the indicated color and size.
        /// </summary>
        /// <param name="e">PaintEventArgs.</param>
        /// <param name="back">Color of background.</param>
        /// <param name="canvas">Size of background.</param>
        public virtual void DrawBackground(PaintEventArgs e, Color back, Size canvas) {
            // With the Background bit clear nothing is painted at all, not even the plain fill.
            if ((CurrentDrawFlag & DrawingFlag.Background) == 0) return;
            NMMap map = Document;
            // Whenever a map is set, its derived colour overrides the colour passed in; the
            // argument is used only when there is no map.
            if (map != null)
                back = map.DerivedBackgroundColor();
            // Blends a translucent colour over white with integer arithmetic, channel = ((255 −
            // a)·255 + a·c) / 255. For example, black at a=128 gives (127·255 + 0)/255 = 127, so
            // the result is opaque grey (127,127,127).
            if (back.A < 255) {
                int alph = back.A;
                int r = back.R;
                int g = back.G;
                int b = back.B;
                r = (((255 - alph) * 255) + alph * r) / 255;
                g = (((255 - alph) * 255) + alph * g) / 255;
                b = (((255 - alph) * 255) + alph * b) / 255;
                back = Color.FromArgb(r, g, b);
            }
            // The rectangle is one pixel larger than the canvas in both directions; the tiled
            // image below fills this same rectangle.
            Rectangle rc = new Rectangle(new Point(0, 0), canvas);
            rc.Width += 1;
            rc.Height += 1;
            Brush backBrush = DrawCache.GetBrush(back);
            e.Graphics.FillRectangle(backBrush, rc);
            // Without a map only the flat fill is drawn.
            if (map == null) return;

            /*Begin background image*/
            
            Image img = DerivedBackgroundImage;
            if (img != null) {
                PointF ofs = map.DerivedBackgroundImageOffset();
                RectangleF rect = map.Root().BranchBounds();
                // Every background-image position is anchored at the centre of the root branch's
                // bounds plus the derived offset.
                PointF origin = rect.Location + new SizeF(rect.Width / 2, rect.Height / 2);
                int tileMode = map.DerivedBackgroundImageTileMode();
                // Tile mode 2 draws one centred copy clipped to the canvas. For example, with the
                // centre at (400,300), a 200x100 image and an offset of (10,0), the image's
                // top-left is at (310,250).
                if (tileMode == 2) {
                    Size sz = img.Size;
                    PointF m = new PointF(origin.X - sz.Width / 2 + ofs.X, origin.Y - sz.Height / 2 + ofs.Y);
                    // The clip is saved so that the intersection applies only to this single image
                    // and is undone afterwards.
                    Region savedClip = e.Graphics.Clip;
                    e.Graphics.IntersectClip(rc);
                    e.Graphics.DrawImage(img, new Rectangle(Point.Round(m), sz));
                    e.Graphics.Clip = savedClip;
                }
                else {
                    // Other modes tile the image over the canvas, and translating the brush sets
                    // where the tile grid is anchored.
                    using (TextureBrush br = new TextureBrush(img)) {
                        if (tileMode == 0) {
                            // Mode 0 moves the anchor by half an image. Because tiles repeat every
                            // image size, this is the grid with one tile centred on the origin: a
                            // 200x100 image with the centre at (400,300) anchors at (500,350), and
                            // the grid also has a corner at (300,250), so that tile's centre is
                            // (400,300).
                            origin.X += _cachedImageSize.Width / 2;
                            origin.Y += _cachedImageSize.Height / 2;
                        }
                        br.TranslateTransform(origin.X + ofs.X, origin.Y + ofs.Y);
                        e.Graphics.FillRectangle(br, rc);
                    }
                }
            }
        }

        /// <summary>
        /// Paints in layers: boundaries when the map shows them, then the branch tree, then link
        /// lines on top, then any link line still being dragged. The background is not drawn here;
        /// DrawBackground paints it separately.
        /// </summary>
        public virtual void Draw(PaintEventArgs e, Rectangle clip) {
            NMMap map = Document;
            if (map == null) return;
            // Antialiasing is set on the caller's Graphics and is not restored afterwards.
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            var sels = GetSelectedGraphics();
            // This filtered set affects only the link lines below; DrawBranch reads
            // SelectedGraphics directly.
            if ((CurrentDrawFlag & DrawingFlag.Selection) != DrawingFlag.Selection) {
                sels = new Dictionary<NMGraphic, NMGraphic>();
            }
            if (Document.DerivedDisplayingBoundaries()) {
                DrawBoundary(e, map.Root(), clip);
            }
            DrawBranch(e, map.Root(), clip);
            // Link lines always pass their inherited shadow, whether they are selected or not.
            foreach (NMLinkLine ll in map.LinkLines()) {
                bool flag = sels.ContainsKey(ll);
                bool shdFlag = NMMapUtilities.ShouldGraphicDrawSelectionShadow(ll) && DrawSelectionShadow();
                DrawGraphicArg arg = new DrawGraphicArg(flag, shdFlag, ll.InheritedShadow());
                DrawNMGraphics(e, arg, ll, clip);
            }
            // A dragged link line is drawn only when its start graphic belongs to this map: red
            // while no end graphic is set, black once one is, and routed through the current drag
            // point.
            if (map.Document().TempLinkLineStartGraphic() != null && map.Document().TempLinkLineStartGraphic().Branch().Map() == map) {
                Pen pen = map.Document().TempLinkLineEndGraphic() == null ? DrawCache.GetPen(Color.Red, 2) : DrawCache.GetPen(Color.Black, 2);
                using (GraphicsPath path = NMLinkLine.GenerateBezierPathForDrawingFromGraphicToGraphicAndPoint(map.Document().TempLinkLineStartGraphic(), map.Document().TempLinkLineEndGraphic(), map.Document().TempLinkLineDragPoint()))
                    e.Graphics.DrawPath(pen, path);
            }
            // Ends the pass: every pen and brush taken from the cache during this pass is
            // released, so none may be kept for later use.
            DrawCache.Dispose();

        }
        /// <summary>
        /// Pre-order recursion over the whole tree, so a child's boundary paints over its parent's.
        /// Each level asks for the path only when it will fill or stroke it, and disposes it
        /// afterwards.
        /// </summary>
        protected virtual void DrawBoundary(PaintEventArgs e, NMMapBranch branch, Rectangle clip) {
            bool hasBoundary = branch.HasBoundary();
            // A fill also requires a non-null fill colour; the stroke needs only the line flag.
            bool drawFill = hasBoundary && branch.BoundaryDrawsFill() && branch.BoundaryFillColor() != null;
            bool drawLine = hasBoundary && branch.BoundaryDrawsLine();
            GraphicsPath path = null;
            if (drawFill || drawLine)
                path = branch.BoundaryPath();
            if (drawFill && path != null) {
                Brush fill = DrawCache.GetBrush(branch.BoundaryFillColor());
                e.Graphics.FillPath(fill, path);
            }
            if (drawLine && path != null) {
                Color c = branch.BoundaryInheritedStrokeColor();
                float l = branch.BoundaryLineWidth();
                Pen pen;
                // GDI+ dash arrays are multiples of the pen width: SHORT_DASH {3,2} at width 2
                // gives 6-unit dashes with 4-unit gaps. NONE gives no pen, and unknown styles fall
                // back to a solid line.
                switch ((NM_LINE)branch.BoundaryLineStyle()) {
                    case NM_LINE.SOLID:
                        pen = DrawCache.GetPen(c, l);
                        break;
                    case NM_LINE.DOTS:
                        pen = DrawCache.GetPen(c, l, new float[] { 1, 2 });
                        break;
                    case NM_LINE.SHORT_DASH:
                        pen = DrawCache.GetPen(c, l, new float[] { 3, 2 });
                        break;
                    case NM_LINE.SHORT_DASH_DOT:
                        pen = DrawCache.GetPen(c, l, new float[] { 3, 2, 1, 2 });
                        break;
                    case NM_LINE.LONG_DASH:
                        pen = DrawCache.GetPen(c, l, new float[] { 7, 3 });
                        break;
                    case NM_LINE.LONG_DASH_DOT:
                        pen = DrawCache.GetPen(c, l, new float[] { 7, 2, 1, 2 });
                        break;
                    case NM_LINE.LONG_DASH_DOT_DOT:
                        pen = DrawCache.GetPen(c, l, new float[] { 7, 2, 1, 2, 1, 2 });
                        break;
                    case NM_LINE.NONE:
                        pen = null;
                        break;
                    default:
                        pen = DrawCache.GetPen(c, l);
                        break;
                }
                if (pen != null)
                    e.Graphics.DrawPath(pen, path);
            }
            if (path != null) path.Dispose();
            foreach (NMMapBranch child in branch.Children()) {
                DrawBoundary(e, child, clip);
            }
        }
        /// <summary>
        /// Children are drawn first in reverse index order, then attached graphics with
        /// non-negative ordering, the connection graphic, the main graphic and its decorations when
        /// inside the clip, and last the attached graphics with negative ordering. So a branch
        /// paints over its subtree.
        /// </summary>
        protected virtual void DrawBranch(PaintEventArgs e, NMMapBranch branch, Rectangle clip) {
            // A hidden branch, or one deeper than the map's hide level, returns at once, and its
            // whole subtree is skipped with it: with hide level 2, a level-3 branch and all of its
            // descendants are left out.
            if(branch.AmIHidden() || (branch.Map().BranchHideLevel() < branch.GetThisBranchLevel())) return;
            NSArray children = branch.Children();
            uint i = children.Count();
            // The post-decrement test visits Count−1 down to 0; with zero children the test fails
            // at once, so the unsigned counter never wraps.
            while (i-- > 0) {
                DrawBranch(e, (NMMapBranch)children.ObjectAtIndex(i), clip);
            }
            // The list stays empty when the map hides attached graphics, which turns both attached
            // loops into no-ops.
            List<NMGraphic> attached = new List<NMGraphic>();
            if (branch.Map().DerivedShowingAttachedGraphics()) {
                branch.LinkedGraphics().CopyTo(attached);
                // Sorted by descending InternalOrdering, so within each pass the higher values are
                // drawn first.
                attached.Sort(new NMGraphicDepthSorter());
            }
            foreach (NMGraphic gr in attached) {
                if (gr.InternalOrdering() >= 0) {
                    // An attached graphic receives its inherited shadow only when it is in the
                    // selection set.
                    DrawGraphicArg arg = new DrawGraphicArg(selection.ContainsKey(gr), NMMapUtilities.ShouldGraphicDrawSelectionShadow(gr) && DrawSelectionShadow(), selection.ContainsKey(gr) ? gr.InheritedShadow() : null);
                    DrawNMGraphics(e, arg, gr, clip);
                }
            }
            // The connection graphic is never marked selected; DrawNMGraphics still culls it
            // against the clip.
            ConnectionGraphic cg = branch.ConnectionGraphic();
            if (cg != null) {
                bool shdFlag = NMMapUtilities.ShouldGraphicDrawSelectionShadow(cg) && DrawSelectionShadow();
                NSShadow choosenShdw = cg.InheritedShadow();
                DrawGraphicArg arg = new DrawGraphicArg(false, shdFlag, choosenShdw);
                DrawNMGraphics(e, arg, cg, clip);
            }
            // The main graphic, the enclosed image, the icons and the text are culled together by
            // the branch drawing bounds rounded out with Rectangle.Ceiling.
            if (clip.IntersectsWith(Rectangle.Ceiling(branch.BranchDrawingBounds()))) {
                NMGraphic main = branch.MainGraphic();
                bool flag = selection.ContainsKey(main);
                bool shdFlag = NMMapUtilities.ShouldGraphicDrawSelectionShadow(main) && DrawSelectionShadow();
                // The main graphic's shadow is chosen only when it qualifies, and the same shadow
                // is reused for the enclosed image and the text.
                NSShadow choosenShdw = shdFlag ? main.InheritedShadow() : null;
                DrawGraphicArg arg = new DrawGraphicArg(flag, shdFlag, choosenShdw);
                DrawNMGraphics(e, arg, main, clip);
                NMGraphic g = branch.EnclosedImage();
                if (g != null) {
                    flag = selection.ContainsKey(g);
                    shdFlag = NMMapUtilities.ShouldGraphicDrawSelectionShadow(g) && DrawSelectionShadow();
                    // The enclosed image shares the shadow only when the main graphic has no fill
                    // or is a line or flexi-branch; otherwise it gets none.
                    bool shdImg = !main.DrawsFill() || main is NMLine || main is NMFlexiBranch;
                    arg = new DrawGraphicArg(flag, shdFlag, shdImg ? choosenShdw : null);
                    DrawNMGraphics(e, arg, g, clip);
                }
                // Text shares the shadow in the same cases, and also when the text relative
                // position is 1 or 3 and the main graphic is a circle, cloud or custom shape.
                bool shdText = !main.DrawsFill() || main is NMLine || main is NMFlexiBranch || ((branch.TextRelativePosition() == 1 || branch.TextRelativePosition() == 3) && (main is NMCircle || main is NMCloud || main is NMCustomBranchShape));
                // When this is true, the loop below skips the enclosed graphic named
                // OutlineNumber: that happens when numbering is off, for the root, or when a
                // positive to-level is below the branch level. With to-level 2, a level-3 branch
                // skips it and a level-2 branch draws it; a to-level of 0 sets no limit.
                bool shouldDrawOutlineNumber = !branch.Map().DerivedDisplayingOutlineNumbers() || branch == branch.Map().Root()
                    || (branch.Map().DerivedOutlineNumbersToLevel() < branch.GetThisBranchLevel()
                    && branch.Map().DerivedOutlineNumbersToLevel() > 0);
                foreach (NMEnclosedGraphic g2 in branch.OtherEnclosedGraphics()) {
                    // Other enclosed graphics never get the selected look or a halo.
                    if (!shouldDrawOutlineNumber || !g2.Name().IsEqualToString(MapKeys.OutlineNumber)) {
                        arg = new DrawGraphicArg(false, false, shdText ? choosenShdw : null);
                        DrawNMGraphics(e, arg, g2.Graphic(), clip);
                    }
                }
                if (!branch.Map().DerivedHideTextIndicators()) { 
                    // Draws one category icon per attached text in the bounds that the branch
                    // reports for that index.
                    for (uint j = 0, cnt = branch.CountOfAttachedTextArray(); j < cnt; j++) {
                          NMAttachedText attachedText = (NMAttachedText)branch.ObjectInAttachedTextArrayAtIndex(j);
                        RectangleF rec = branch.BoundsOfAttachedTextIndicatorAtIndex((int)j);
                        Bitmap img = DocIcons.GetCategory((string)attachedText.Category());
                        e.Graphics.DrawImage(img, rec);
                    }
                }
                // Hyperlink icons are drawn for every hyperlink, picked by link type and colour,
                // and no map setting hides them.
                for (uint j = 0, cnt = branch.CountOfHyperlinks(); j < cnt; j++) {
                    NMHyperlink h = (NMHyperlink)branch.ObjectInHyperlinksAtIndex(j);
                    RectangleF rec = branch.BoundsOfHyperlinkAtIndex((int)j);
                    Bitmap img = DocIcons.GetHyperlinkImage((NMHYPERLINK)h.LinkType(), h.LinkColor());
                    e.Graphics.DrawImage(img, rec);
                }
                // The screenwriter indicator appears when the text is non-empty and not hidden; it
                // is drawn normally when the text is marked for printing and greyed out otherwise.
                if(branch.ScreenWriterText() != null && branch.ScreenWriterText().Length() > 0 && !branch.Map().DerivedHideSWTextIndicators()) {
                    RectangleF rec = branch.BoundsOfScreenwriterTextIndicator();
                    Bitmap img = DocIcons.ScreenWriter;
                    if(branch.PrintScreenWriterText()) {
                        e.Graphics.DrawImage(img, rec);
                    } else {
                        // In a GDI+ ColorMatrix the rows are input channels, so each output R, G
                        // and B becomes 0.3R + 0.7G + 0.2B, which is grey, while alpha is kept:
                        // pure red turns into 0.3 grey. The weights add up to 1.2, so bright
                        // colours clamp at white.
                        float[][] matrixItems ={
                            new float[] {0.3f, 0.3f, 0.3f, 0, 0},
                            new float[] {0.7f, 0.7f, 0.7f, 0, 0},
                            new float[] {0.2f, 0.2f, 0.2f, 0, 0},
                            new float[] { 0, 0, 0, 1, 0},
                            new float[] { 0, 0, 0, 0, 1}};
                        ColorMatrix colorMatrix = new ColorMatrix(matrixItems);

                        ImageAttributes imageAttributes =
                           new ImageAttributes();

                        imageAttributes.SetColorMatrix(colorMatrix);
                        // This overload maps the source onto the parallelogram given by the
                        // top-left, top-right and bottom-left points, which allows float
                        // destination bounds together with ImageAttributes.
                        e.Graphics.DrawImage(
                           img,
                           new PointF[] { rec.Location, new PointF(rec.Right, rec.Top), new PointF(rec.Left, rec.Bottom) },
                           new RectangleF(0, 0, img.Width, img.Height),
                           GraphicsUnit.Pixel,
                           imageAttributes);
                        imageAttributes.Dispose();
                    }
                }
                if(branch.ShowCheckBox() && !Document.DerivedHideAllCheckboxes()) {
                    RectangleF rec = branch.BoundsOfCheckbox();
                    Bitmap img = null;
                    // States other than the three listed leave img null, so no checkbox image is
                    // drawn.
                    switch(branch.CalculatedCheckboxState()) {
                        case NMCheckboxState.Mixed:
                            img = DocumentIcons.CheckBoxMixed;
                            break;
                        case NMCheckboxState.Unchecked:
                            img = DocumentIcons.CheckBoxUnchecked;
                            break;
                        case NMCheckboxState.Checked:
                            img = DocumentIcons.CheckBoxChecked;
                            break;
                    }
                    if(img != null) {
                        e.Graphics.DrawImage(img, rec);
                    }
                }
                if(branch.Priority() != NMPriority.None && !Document.DerivedHidePriorities()) {
                    RectangleF rec = branch.BoundsOfPriorityIcon();
                    Bitmap img = DocumentIcons.GetPriorityImage(branch.Priority());
                    if(img != null && img != null) {
                        e.Graphics.DrawImage(img, rec);
                    }
                }
                // A value of −1 or less means no indicator. The inner circle is inset by one unit
                // and then shrunk by one more in width and height before the red disc is filled.
                if(branch.PercentageComplete() > -1 && !Document.DerivedHidePercentComplete()) {
                    RectangleF indicator = branch.BoundsOfPercentageCompleteIndicator();
                    RectangleF inner = indicator;
                    inner.Inflate(-1, -1);
                    inner.Width -= 1;
                    inner.Height -= 1;
                    Brush backgroundColour = DrawCache.GetBrush(Color.FromArgb(229, 105, 108));
                    e.Graphics.FillEllipse(backgroundColour, inner);
                    if(branch.PercentageComplete() > 0) {
                        // The radius comes from the width only, so the pie is a circle even when
                        // the inner rectangle is not square.
                        float radius = inner.Width / 2;
                        // The green sector starts at −90°, the top, and sweeps clockwise 3.6° per
                        // percent: 25 gives a 90° quarter.
                        float sweepAngle = (360 * branch.PercentageComplete()) / 100;
                        PointF center = new PointF(inner.X + inner.Width / 2, inner.Y + inner.Height / 2);
                        Brush percentageColour = DrawCache.GetBrush(Color.FromArgb(123, 254, 114));
                        e.Graphics.FillPie( percentageColour, center.X - radius, center.Y - radius,
                                            2 * radius, 2 * radius,
                                            -90, sweepAngle);
                    }
                    // The overlay icon only decides whether the grey outline ellipse is drawn; the
                    // icon itself is not drawn.
                    Bitmap overlay = DocumentIcons.PercentageCompleteOverlay;
                    if(overlay != null) {
                        Pen outline = DrawCache.GetPen(Color.FromArgb(64, 64, 64), 1);
                        e.Graphics.DrawEllipse(outline, inner);
                    }
                }
                // At most one show/hide icon, checked in this order: children cut off by the hide
                // level, children hidden by hand, then the plain collapse sign when the document
                // shows it. With hide level 2, a level-2 branch with children gets the level icon.
                if(branch.CountOfChildren() > 0 && branch.GetThisBranchLevel() == branch.Map().BranchHideLevel()) {
                    e.Graphics.DrawImage(DocIcons.BranchHiddenLevel, branch.BoundsOfShowAndHideImage());
                } else if (branch.ChildrenHidden() && branch.Children().Count() > 0) {
                    e.Graphics.DrawImage(DocIcons.BranchHiddenManual, branch.BoundsOfShowAndHideImage());
                } else if (branch.CountOfChildren() > 0 && branch.Map().Document().ShowCollapseSign()) {
                    e.Graphics.DrawImage(DocIcons.BranchHide, branch.BoundsOfShowAndHideImage());
                }
                // Text is drawn last within the culled block, so it sits above the shape, the
                // image and the icons.
                if (!skipText) {
                    NMTextArea txt = branch.EnclosedTextArea();
                    flag = selection.ContainsKey(txt);
                    shdFlag = NMMapUtilities.ShouldGraphicDrawSelectionShadow(txt) && DrawSelectionShadow();

                    arg = new DrawGraphicArg(flag, shdFlag, shdText ? choosenShdw : null);
                    DrawNMGraphics(e, arg, txt, clip);
                }
            }
            // Attached graphics with negative ordering are drawn after everything else of this
            // branch, so they sit on top.
            foreach (NMGraphic gr in attached) {
                if (gr.InternalOrdering() < 0) {
                    DrawGraphicArg arg = new DrawGraphicArg(selection.ContainsKey(gr), NMMapUtilities.ShouldGraphicDrawSelectionShadow(gr) && DrawSelectionShadow(), selection.ContainsKey(gr) ? gr.InheritedShadow() : null);
                    DrawNMGraphics(e, arg, gr, clip);
                }
            }
        }
        /// <summary>
        /// Utility method for drawing a NMGraphic handle.
        /// </summary>
        /// <param name="e">PaintEventArgs.</param>
        /// <param name="p">Point of handle.</param>
        protected void DrawHandle(PaintEventArgs e, PointF p) {
            // Moving p back by 3 centres the 7x7 square on it. The dark square is filled first,
            // then the same square shifted up and left by one in the handle colour, which leaves a
            // one-pixel shadow on the right and bottom: p=(100,50) gives squares at (97,47) and
            // (96,46).
            p.X -= HALF_HANDLE_WIDTH;
            p.Y -= HALF_HANDLE_WIDTH;
            RectangleF rc = new RectangleF(p, new SizeF(7, 7));

            Color c = NSColor.ControlDarkShadowColor();
            Brush fb = DrawCache.GetBrush(c);
            e.Graphics.FillRectangle(fb, rc);
            rc.Offset(-1, -1);

            Brush b = DrawCache.GetBrush(Color.FromArgb(153, 68, 149));
            e.Graphics.FillRectangle(b, rc);
        }
        protected void DrawCircleHandle(PaintEventArgs e, PointF p, Color c) {
            // A 5x5 circle offset by 2 is centred on p, with a one-pixel shadow drawn the same way
            // as in DrawHandle.
            p.X += -(HALF_HANDLE_WIDTH - 1);
            p.Y += -(HALF_HANDLE_WIDTH - 1);
            RectangleF rc = new RectangleF(p, new SizeF(5, 5));

            Color c2 = NSColor.ControlDarkShadowColor();
            Brush fb = DrawCache.GetBrush(c2);
            e.Graphics.FillEllipse(fb, rc);
            rc.Offset(-1, -1);
            Brush b = DrawCache.GetBrush(c);
            e.Graphics.FillEllipse(b, rc);
        }
        protected void DrawHandles(PaintEventArgs e, NMGraphic gr) {
            // Link lines are skipped here because DrawNMLinkLine draws their handles at the
            // intermediate points.
            if ((CurrentDrawFlag & DrawingFlag.Handles) != DrawingFlag.Handles) return;
            if (gr is NMLinkLine) return;
            else if (gr is NMFlexiBranch) DrawHandlesFlexiBranch(e, (NMFlexiBranch)gr);
            else DrawHandlesDefault(e, gr);
        }
        /// <summary>
        /// Utility method for drawing a NMGraphic's resize handles.
        /// </summary>
        /// <param name="e">PaintEventArgs.</param>
        /// <param name="gr">NMGraphic.</param>
        protected void DrawHandlesDefault(PaintEventArgs e, NMGraphic gr) {

            // Each KnobMask bit turns on one of the eight corner and edge-midpoint handles on the
            // bounds.
            NMKnobMasks mask = (NMKnobMasks)gr.KnobMask();
            RectangleF rc = gr.Bounds();

            // Bounds containing NaN draw no handles.
            if (Geometry.IsNaN(rc)) return;
            if ((mask & NMKnobMasks.UpperLeft) != 0)
                DrawHandle(e, rc.Location);
            if ((mask & NMKnobMasks.UpperMiddle) != 0)
                DrawHandle(e, new PointF(rc.X + rc.Width / 2, rc.Y));
            if ((mask & NMKnobMasks.UpperRight) != 0)
                DrawHandle(e, new PointF(rc.Right, rc.Y));
            if ((mask & NMKnobMasks.MiddleLeft) != 0)
                DrawHandle(e, new PointF(rc.X, rc.Y + rc.Height / 2));
            if ((mask & NMKnobMasks.MiddleRight) != 0)
                DrawHandle(e, new PointF(rc.Right, rc.Y + rc.Height / 2));
            if ((mask & NMKnobMasks.LowerLeft) != 0)
                DrawHandle(e, new PointF(rc.X, rc.Y + rc.Height));
            if ((mask & NMKnobMasks.LowerMiddle) != 0)
                DrawHandle(e, new PointF(rc.X + rc.Width / 2, rc.Y + rc.Height));
            if ((mask & NMKnobMasks.LowerRight) != 0)
                DrawHandle(e, new PointF(rc.Right, rc.Y + rc.Height));
        }
        protected void DrawHandlesLinkLine(PaintEventArgs e, NMLinkLine ll) {
            DrawHandle(e, ll.IntermediatePoint1());
            DrawHandle(e, ll.IntermediatePoint2());
        }
        protected void DrawHandlesFlexiBranch(PaintEventArgs e, NMFlexiBranch fb) {
            // All eight box handles are drawn regardless of any mask, then six round handles for
            // the control points, coloured in pairs: red for the ends, yellow for the
            // intermediates and orange for the inner ends.
            RectangleF rc = fb.Bounds();
            if (Geometry.IsNaN(rc)) return;
            DrawHandle(e, rc.Location);
            DrawHandle(e, new PointF(rc.X + rc.Width / 2, rc.Y));
            DrawHandle(e, new PointF(rc.Right, rc.Y));
            DrawHandle(e, new PointF(rc.X, rc.Y + rc.Height / 2));
            DrawHandle(e, new PointF(rc.Right, rc.Y + rc.Height / 2));
            DrawHandle(e, new PointF(rc.X, rc.Y + rc.Height));
            DrawHandle(e, new PointF(rc.X + rc.Width / 2, rc.Y + rc.Height));
            DrawHandle(e, new PointF(rc.Right, rc.Y + rc.Height));

            DrawCircleHandle(e, fb.LeftPoint(), Color.Red);
            DrawCircleHandle(e, fb.RightPoint(), Color.Red);
            DrawCircleHandle(e, fb.Intermediate1(), Color.Yellow);
            DrawCircleHandle(e, fb.Intermediate2(), Color.Yellow);
            DrawCircleHandle(e, fb.InnerEndLeft(), Color.Orange);
            DrawCircleHandle(e, fb.InnerEndRight(), Color.Orange);
        }
        /// <summary>
        /// Utility method that performs depending of the object:
        /// - DrawNMImage
        /// - DrawNMLinkLine
        /// - DrawNMTextArea
        /// - DefaultDrawing
        /// </summary>
        /// <param name="e">PaintEventArgs.</param>
        /// <param name="arg">DrawGraphicArg.</param>
        /// <param name="gr">NMGraphic to draw.</param>
        protected virtual void DrawNMGraphics(PaintEventArgs e, DrawGraphicArg arg, NMGraphic gr, Rectangle clip) {
            // Null is ignored. The graphic is culled by its drawing bounds rounded out, then
            // dispatched by type; text is also dropped when skipText is set.
            if (gr == null) return;
            Rectangle gBounds = Rectangle.Ceiling(gr.DrawingBounds());
            // Flexi text gets its bounds widened to the main graphic's, so it is not culled while
            // only the main graphic lies in the clip rectangle.
            if (gr is NMTextArea && ((NMTextArea)gr).ShouldDrawFlexiText()) {
                Rectangle pBounds = Rectangle.Ceiling(gr.Branch().MainGraphic().DrawingBounds());
                gBounds = Rectangle.Union(gBounds, pBounds);
            }
            if (!gBounds.IntersectsWith(clip)) return;

            if (gr is NMLinkLine) DrawNMLinkLine(e, arg, (NMLinkLine)gr);
            else if (gr is NMFlexiBranch) DrawNMFlexiBranch(e, arg, (NMFlexiBranch)gr);
            else if (gr is NMImage) DrawNMImage(e, arg, (NMImage)gr);
            else if (gr is NMTextArea) { if (!skipText) DrawNMTextArea(e, arg, (NMTextArea)gr); }
            else DefaultDrawing(e, arg, gr);
        }
        /// <summary>
        /// Utility method that performs drawing a graphic of arbitrary type.
        /// </summary>
        /// <param name="e">PaintEventArgs.</param>
        /// <param name="arg">Class with necessary flags.</param>
        /// <param name="gr">NMGraphic to draw.</param>
        protected virtual void DefaultDrawing(PaintEventArgs e, DrawGraphicArg arg, NMGraphic gr) {
            // Draws in layers: a drop shadow, a selection halo, the fill, the stroke, and finally
            // the handles when selected. The path is disposed afterwards even when it was skipped
            // for containing NaN.
            bool gimmeShdw = NMMapUtilities.ShouldGraphicDrawShadows(gr);
            // A shadow needs both the graphic's own permission and a shadow object passed in
            // through arg.
            bool drawShdw = gimmeShdw && arg.ChoosenShadow != null;

            GraphicsPath path = gr.BezierPath();
            // A missing or NaN path skips all painting, but a selected graphic still gets its
            // handles.
            if (path != null && !Geometry.IsNaN(path)) {
                if (CanDrawShadow) {
                    if (drawShdw) {
                        using (ShadowBuilder builder = new ShadowBuilder()) {
                            Rectangle pathBounds = Rectangle.Ceiling(gr.DrawingBounds());
                            using (Graphics shadow = builder.CreateGraphics(pathBounds.Size)) {
                                // The target transform is copied and then shifted by the bounds
                                // origin, so the path lands inside the offscreen bitmap sized to
                                // the bounds: with bounds at (120,80) and an identity transform,
                                // the point (130,90) is drawn at (10,10).
                                shadow.Transform = e.Graphics.Transform;
                                shadow.TranslateTransform(-pathBounds.X, -pathBounds.Y);
                                if (gr.DrawsFill()) {
                                    shadow.FillPath(Brushes.Black, path);
                                }
                                if (gr.DrawsStroke()) {
                                    // The silhouette stroke is black and uses the real width and
                                    // dash pattern, so the shadow follows the visible outline.
                                    Color strokeColor = Color.Black;
                                    float thickness = gr.StrokeWidth();
                                    Pen pen = null;
                                    switch ((NM_LINE)gr.StrokeStyle()) {
                                        case NM_LINE.SOLID:
                                            pen = DrawCache.GetPen(strokeColor, thickness);
                                            break;
                                        case NM_LINE.DOTS:
                                            pen = DrawCache.GetPen(strokeColor, thickness, new float[] { 1, 2 });
                                            break;
                                        case NM_LINE.SHORT_DASH:
                                            pen = DrawCache.GetPen(strokeColor, thickness, new float[] { 3, 2 });
                                            break;
                                        case NM_LINE.SHORT_DASH_DOT:
                                            pen = DrawCache.GetPen(strokeColor, thickness, new float[] { 3, 2, 1, 2 });
                                            break;
                                        case NM_LINE.LONG_DASH:
                                            pen = DrawCache.GetPen(strokeColor, thickness, new float[] { 7, 3 });
                                            break;
                                        case NM_LINE.LONG_DASH_DOT:
                                            pen = DrawCache.GetPen(strokeColor, thickness, new float[] { 7, 2, 1, 2 });
                                            break;
                                        case NM_LINE.LONG_DASH_DOT_DOT:
                                            pen = DrawCache.GetPen(strokeColor, thickness, new float[] { 7, 2, 1, 2, 1, 2 });
                                            break;
                                        case NM_LINE.NONE:
                                            break;
                                        default:
                                            pen = DrawCache.GetPen(strokeColor, thickness);
                                            break;
                                    }
                                    if (pen != null)
                                        shadow.DrawPath(pen, path);
                                }
                            }
                            // The blurred silhouette is put onto the target at the rounded bounds
                            // position, using the shadow's offset, blur radius and colour.
                            builder.DrawShadow(e.Graphics, Point.Round(pathBounds.Location), (SizeF)arg.ChoosenShadow.ShadowOffset(), arg.ChoosenShadow.ShadowBlurRadius(), arg.ChoosenShadow.ShadowColor());
                        }
                    }
                }
                // The halo is stroked before the fill, which then covers its inner half. With
                // arg.Flag set it is light blue, stroke width + 10 or 12; otherwise yellow, stroke
                // width + 3 or 4. With stroke 2 and the flag set, the 12-wide pen reaches 6 units
                // outside the outline.
                if (arg.DrawSelectionShadow) {
                    Color c; float width = 0;
                    if (arg.Flag) {
                        c = Color.FromArgb(196, Color.LightBlue);
                        width = gr.DrawsStroke() ? gr.StrokeWidth() + 10 : 12;
                    } else {
                        c = Color.Yellow;
                        width = gr.DrawsStroke() ? gr.StrokeWidth() + 3 : 4;
                    }
                    Pen pen = DrawCache.GetPen(c, width);
                    e.Graphics.DrawPath(pen, path);
                }
                if (gr.DrawsFill()) {
                    Brush fill = DrawCache.GetBrush(gr.InheritedFillColor());
                    e.Graphics.FillPath(fill, path);
                }
                if (gr.DrawsStroke()) {
                    Color color = gr.InheritedStrokeColor();
                    float thickness = gr.StrokeWidth();
                    Pen pen = null;
                    // The same style-to-dash mapping as the shadow silhouette, now in the
                    // inherited stroke colour.
                    switch ((NM_LINE)gr.StrokeStyle()) {
                        case NM_LINE.SOLID:
                            pen = DrawCache.GetPen(color, thickness);
                            break;
                        case NM_LINE.DOTS:
                            pen = DrawCache.GetPen(color, thickness, new float[] { 1, 2 });
                            break;
                        case NM_LINE.SHORT_DASH:
                            pen = DrawCache.GetPen(color, thickness, new float[] { 3, 2 });
                            break;
                        case NM_LINE.SHORT_DASH_DOT:
                            pen = DrawCache.GetPen(color, thickness, new float[] { 3, 2, 1, 2 });
                            break;
                        case NM_LINE.LONG_DASH:
                            pen = DrawCache.GetPen(color, thickness, new float[] { 7, 3 });
                            break;
                        case NM_LINE.LONG_DASH_DOT:
                            pen = DrawCache.GetPen(color, thickness, new float[] { 7, 2, 1, 2 });
                            break;
                        case NM_LINE.LONG_DASH_DOT_DOT:
                            pen = DrawCache.GetPen(color, thickness, new float[] { 7, 2, 1, 2, 1, 2 });
                            break;
                        case NM_LINE.NONE:
                            break;
                        default:
                            pen = DrawCache.GetPen(color, thickness);
                            break;
                    }
                    if (pen != null)
                        e.Graphics.DrawPath(pen, path);
                }
            }
            if (path != null) path.Dispose();
            // Handles depend on arg.IsSelected and are drawn last, over everything else.
            if (arg.IsSelected) {
                DrawHandles(e, gr);
            }
        }
        /// <summary>
        /// After the normal drawing, a selected flexi-branch gets dotted guides chaining left
        /// point, inner left, intermediate 1, intermediate 2, inner right and right point, so each
        /// handle can be matched to its part.
        /// </summary>
        protected void DrawNMFlexiBranch(PaintEventArgs e, DrawGraphicArg arg, NMFlexiBranch fb) {
            DefaultDrawing(e, arg, fb);
            if (arg.IsSelected) {
                /* draw some lines to make it easier to see which handles go to which parts */
                Pen p = DrawCache.GetPen(NSColor.KnobColor(), DashStyle.Dot);
                e.Graphics.DrawLine(p, fb.LeftPoint(), fb.InnerEndLeft());
                e.Graphics.DrawLine(p, fb.InnerEndLeft(), fb.Intermediate1());
                e.Graphics.DrawLine(p, fb.Intermediate1(), fb.Intermediate2());
                e.Graphics.DrawLine(p, fb.Intermediate2(), fb.InnerEndRight());
                e.Graphics.DrawLine(p, fb.InnerEndRight(), fb.RightPoint());
            }
        }
        /// <summary>
        /// The box is drawn in its own order: shadow, halo, fill, stroke, text cell, then
        /// DefaultDrawing on the text's path. The handles of the branch's main graphic follow
        /// whenever it is selected.
        /// </summary>
        protected void DrawNMTextArea(PaintEventArgs e, DrawGraphicArg arg, NMTextArea text) {
            if (text == null || skipText) return;
            Text.TextDocumentCell cell = GetTextCell(text);
            // The box uses Bounds rounded out, not DrawingBounds.
            Rectangle gBounds = Rectangle.Ceiling(text.Bounds());
            if (CanDrawShadow && NMMapUtilities.ShouldGraphicDrawShadows(text) && arg.ChoosenShadow != null) {
                using (ShadowBuilder builder = new ShadowBuilder()) {
                    RectangleF drawingBounds = text.DrawingBounds();
                    RectangleF boundsBounds = text.Bounds();
                    // The shadow bitmap covers the union of drawing bounds and bounds, so both the
                    // box and the glyphs fit inside it.
                    RectangleF textBounds = RectangleF.Union(drawingBounds, boundsBounds);
                    using (Graphics shadow = builder.CreateGraphics(textBounds.Size)) {
                        shadow.Transform = e.Graphics.Transform;
                        shadow.TranslateTransform(-textBounds.X, -textBounds.Y);
                        if (text.DrawsFill()) {
                            shadow.FillRectangle(Brushes.Black, gBounds);
                        }
                        if (text.DrawsStroke()) {
                            shadow.DrawRectangle(Pens.Black, gBounds);
                        }
                        if (cell != null) {
                            // The cell is also rendered onto the offscreen Graphics, so the glyph
                            // shapes cast a shadow too.
                            using (PaintEventArgs shdtd = new PaintEventArgs(shadow, e.ClipRectangle)) {
                                cell.Draw(shdtd, text.Bounds());
                            }
                        }
                    }
                    builder.DrawShadow(e.Graphics, textBounds.Location, (SizeF)arg.ChoosenShadow.ShadowOffset(), arg.ChoosenShadow.ShadowBlurRadius(), arg.ChoosenShadow.ShadowColor());
                }
            }
            if (arg.DrawSelectionShadow) {
                // The branch's own enclosed text gets a halo only when selected, light blue at
                // stroke width + 6 or 8; any other text area gets a yellow halo at stroke width +
                // 3 or 4 when unselected.
                if (arg.IsSelected || text != text.Branch().EnclosedTextArea()) {
                    Color c; float width = 0;
                    if (arg.IsSelected) {
                        c = Color.FromArgb(196, Color.LightBlue);
                        width = text.DrawsStroke() ? text.StrokeWidth() + 6 : 8;
                    } else {
                        c = Color.Yellow;
                        width = text.DrawsStroke() ? text.StrokeWidth() + 3 : 4;
                    }
                    Pen pen = DrawCache.GetPen(c, width);
                    e.Graphics.DrawRectangle(pen, gBounds);
                }
            }
            if (text.DrawsFill()) {
                Brush fill = DrawCache.GetBrush(text.InheritedFillColor());
                e.Graphics.FillRectangle(fill, gBounds);
            }
            if (text.DrawsStroke()) {
                Pen pen = DrawCache.GetPen(text.InheritedStrokeColor(), text.StrokeWidth());
                e.Graphics.DrawRectangle(pen, gBounds);
            }

            if (cell != null) {
                // The cell shares this pass's DrawCache, so its pens and brushes are released with
                // it when Draw ends.
                cell.DrawCache = DrawCache;
                cell.Draw(e, text.Bounds());
            }
            DefaultDrawing(e, arg, text);
            if (text.Branch().MainGraphic().IsSelected()) {
                DrawHandles(e, text.Branch().MainGraphic());
            }
        }
        /// <summary>
        /// Flips are applied to a clone, so the image from the translator is never changed; the
        /// clone is disposed at the end. The clip is restored in finally even if drawing throws.
        /// </summary>
        protected void DrawNMImage(PaintEventArgs e, DrawGraphicArg arg, NMImage img) {
            bool gimmeShdw = NMMapUtilities.ShouldGraphicDrawShadows(img);
            bool drawShdw = gimmeShdw && arg.ChoosenShadow != null;
            e.Graphics.Save();
            Region savedClip = e.Graphics.Clip;
            try {
                RectangleF rgn = img.Bounds();
                Rectangle rc = Rectangle.Ceiling(rgn);
                Image im = GetImage(img);

                if (im != null) {
                    if (img.FlippedHorizontally() || img.FlippedVertically()) {
                        im = (Image)im.Clone();
                        RotateFlipType flipType;
                        // Both flips together equal a 180° rotation; a vertical flip alone is
                        // expressed as Rotate180FlipX, which has the same result as flipping on Y.
                        if (img.FlippedVertically() && img.FlippedHorizontally()) {
                            flipType = RotateFlipType.Rotate180FlipNone;
                        } else if (img.FlippedHorizontally()) {
                            flipType = RotateFlipType.RotateNoneFlipX;
                        } else {
                            flipType = RotateFlipType.Rotate180FlipX;
                        }
                        im.RotateFlip(flipType);
                    }
                }

                bool clipped = false;
                Region selfClip = null;

                // An enclosed image inside a circle, rectangle, custom shape or cloud is clipped
                // to that shape's path, intersected with the current clip.
                if (img == img.Branch().EnclosedImage()) {
                    NMGraphic main = img.Branch().MainGraphic();
                    if (main is NMCircle || main is NMRectangle || main is NMCustomBranchShape || main is NMCloud) {
                        clipped = true;
                        selfClip = new Region(main.BezierPath());
                        selfClip.Intersect(savedClip);
                    }
                }
                if (CanDrawShadow) {
                    if (drawShdw) {
                        using (ShadowBuilder builder = new ShadowBuilder()) {
                            RectangleF pathBounds = img.DrawingBounds();
                            using (Graphics shadow = builder.CreateGraphics(pathBounds.Size)) {
                                shadow.Transform = e.Graphics.Transform;
                                shadow.TranslateTransform(-pathBounds.X, -pathBounds.Y);
                                // The clip is set on the target before the shadow is put onto it,
                                // so the shadow is limited to the shape as well.
                                if (clipped) {
                                    e.Graphics.Clip = selfClip;
                                }
                                if (img.DrawsFill()) {
                                    shadow.FillRectangle(Brushes.Black, rc);
                                }
                                if (img.DrawsStroke()) {
                                    shadow.DrawRectangle(Pens.Black, rc);
                                }
                                // When no image is available, the shadow is cast by a solid
                                // rectangle.
                                if (im == null) {
                                    shadow.FillRectangle(Brushes.Black, rc);
                                } else {
                                    shadow.DrawImage(im, rc);
                                }
                            }
                            builder.DrawShadow(e.Graphics, pathBounds.Location, (SizeF)arg.ChoosenShadow.ShadowOffset(), arg.ChoosenShadow.ShadowBlurRadius(), arg.ChoosenShadow.ShadowColor());
                        }
                    }
                }
                // In the clipped case the halo follows the main graphic's path and is drawn before
                // the shape clip is applied, so the clip does not cut it off.
                if (clipped) {
                    if (arg.DrawSelectionShadow) {
                        Color c; float width = 0;
                        if (arg.Flag) {
                            c = Color.FromArgb(196, Color.LightBlue);
                            width = img.DrawsStroke() ? img.StrokeWidth() + 10 : 12;
                        } else {
                            c = Color.Yellow;
                            width = img.DrawsStroke() ? img.StrokeWidth() + 3 : 4;
                        }
                        Pen pen = DrawCache.GetPen(c, width);
                        e.Graphics.DrawPath(pen, img.Branch().MainGraphic().BezierPath());
                    }
                    e.Graphics.Clip = selfClip;
                } else if (arg.DrawSelectionShadow) {
                    Color c = arg.IsSelected ? Color.FromArgb(196, Color.LightBlue) : Color.Yellow;
                    float width = arg.IsSelected ? 10 : 2;
                    Pen pen = DrawCache.GetPen(c, width);
                    e.Graphics.DrawRectangle(pen, rc);
                }
                if (img.DrawsFill()) {
                    Brush fill = DrawCache.GetBrush(img.InheritedFillColor());
                    e.Graphics.FillRectangle(fill, rc);
                }
                if (img.DrawsStroke()) {
                    Pen pen = DrawCache.GetPen(img.InheritedStrokeColor(), img.StrokeWidth());
                    e.Graphics.DrawRectangle(pen, rc);
                }
                // Without an image, a white box with a red border and a red X marks the spot.
                if (im == null) {
                    e.Graphics.FillRectangle(Brushes.White, rc);
                    e.Graphics.DrawRectangle(Pens.Red, rc);
                    e.Graphics.DrawLine(Pens.Red, rc.Location, new Point(rc.Right, rc.Bottom));
                    e.Graphics.DrawLine(Pens.Red, new Point(rc.X, rc.Bottom), new Point(rc.Right, rc.Top));
                } else {
                    // The image is drawn at the float bounds, while the fill and stroke use the
                    // rounded-out rectangle.
                    e.Graphics.DrawImage(im, rgn);
                }
                if (selfClip != null)
                    selfClip.Dispose();
                if (im != null && (img.FlippedHorizontally() || img.FlippedVertically()))
                    im.Dispose();
            } finally {
                e.Graphics.Clip = savedClip;
                savedClip.Dispose();
            }
            // Handles are drawn after the clip is restored, so the shape clip does not cut them
            // off.
            if (arg.IsSelected) {
                DrawHandles(e, img);
            }
        }
        protected void DrawNMLinkLine(PaintEventArgs e, DrawGraphicArg arg, NMLinkLine ll) {
            // Nothing is drawn when the map hides links, or when either end's branch is hidden or
            // deeper than the hide level.
            if (ll.Branch().Map().DerivedShowingLinks() == false) return;
            NMMapBranch b = ll.StartGraphic().Branch();
            if (b.AmIHidden() || (b.Map().BranchHideLevel() < b.GetThisBranchLevel()))
                return;
            b = ll.EndGraphic().Branch();
            if (b.AmIHidden() || (b.Map().BranchHideLevel() < b.GetThisBranchLevel()))
                return;
            NSPoint startPoint = ll.GetStartPoint();
            NSPoint endPoint = ll.GetEndPoint();
            // When an endpoint shares its x with the neighbouring control point, the endpoint
            // moves 0.5 to the right. The arrow angles below use these adjusted points: with a
            // control point 40 below, dx = −0.5 and dy = 40, so the angle is about −0.0125 rad.
            if (startPoint.x == ll.IntermediatePoint1().x) startPoint.x = startPoint.x + 0.5f;
            if (endPoint.x == ll.IntermediatePoint2().x) endPoint.x = endPoint.x + 0.5f;
            // The dotted guides are drawn first, so the line itself lies over them.
            if (arg.IsSelected) {
                Pen p = DrawCache.GetPen(NSColor.KnobColor(), DashStyle.Dot);
                e.Graphics.DrawLine(p, startPoint, ll.IntermediatePoint1());
                e.Graphics.DrawLine(p, ll.IntermediatePoint1(), ll.IntermediatePoint2());
                e.Graphics.DrawLine(p, ll.IntermediatePoint2(), endPoint);
            }
            DefaultDrawing(e, arg, ll);

            // Only style 1 with the filled flag gets an arrowhead here, both stroked and filled in
            // the stroke colour and rotated by the angle from the endpoint towards its control
            // point.
            if (ll.StartArrowStyle() == 1 && ll.StartFilled()) {
                float dx = ll.IntermediatePoint1().x - startPoint.x;
                float dy = ll.IntermediatePoint1().y - startPoint.y;
                float angle = AngleFromVertical(dx, dy);
                using (GraphicsPath p = ll.GetStartArrowPathAtAngleStartPoint(angle, startPoint)) {
                    Color c = ll.InheritedStrokeColor();
                    Pen pen = DrawCache.GetPen(c, ll.StrokeWidth());
                    e.Graphics.DrawPath(pen, p);
                    Brush b2 = DrawCache.GetBrush(c);
                    e.Graphics.FillPath(b2, p);
                }
            }
            if (ll.EndArrowStyle() == 1 && ll.EndFilled()) {
                float dx = ll.IntermediatePoint2().x - endPoint.x;
                float dy = ll.IntermediatePoint2().y - endPoint.y;
                float angle = AngleFromVertical(dx, dy);
                using (GraphicsPath p = ll.GetEndArrowPathAtAngleStartPoint(angle, endPoint)) {
                    Color c = ll.InheritedStrokeColor();
                    Pen pen = DrawCache.GetPen(c, ll.StrokeWidth());
                    e.Graphics.DrawPath(pen, p);
                    Brush b2 = DrawCache.GetBrush(c);
                    e.Graphics.FillPath(b2, p);
                }
            }
            if (arg.IsSelected) {
                DrawHandlesLinkLine(e, ll);
            }
        }
        #endregion

        /// <summary>
        /// Orders graphics by descending InternalOrdering: values 2, −1 and 5 sort as 5, 2, −1.
        /// </summary>
        private class NMGraphicDepthSorter : IComparer<NMGraphic> {
            #region IComparer<NMGraphic> Members

            public int Compare(NMGraphic x, NMGraphic y) {
                return y.InternalOrdering() - x.InternalOrdering();
            }

            #endregion
        }
        /// <summary>
        /// Flags combine with bitwise OR, and Default (0xF) sets all four.
        /// </summary>
        [Flags]
        public enum DrawingFlag {
            Background = 0x1,
            Handles = 0x2,
            Selection = 0x4,
            Graphics = 0x8,
            Default = 0xF,
        }
    }
}
