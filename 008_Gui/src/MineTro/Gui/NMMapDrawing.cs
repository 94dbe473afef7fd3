/*
 * Paints a mind map onto a WinForms Graphics surface: an optional background, branch boundaries,
 * the branch tree, link lines, any link line being dragged, and a dimming mask around highlighted
 * branches. Draw walks the tree depth first through DrawBranch, which sends every graphic to
 * DrawNMGraphics; that method culls against the clip rectangle and dispatches by graphic type to
 * specialised painters or DefaultDrawing. DrawingFlag bits in CurrentDrawFlag turn the background,
 * handles and selection feedback on or off. Pens and brushes come from a per-thread DrawCache that
 * Draw disposes at the end of each paint, so the next paint builds a fresh one.
 */
using System;
using System.Collections.Generic;
using MineTro.Data;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Drawing.Imaging;
using PowerGui.Text;
using DGraphic = System.Drawing.Graphics;
using Bitmap = System.Drawing.Bitmap;
using Image = System.Drawing.Image;
using Font = System.Drawing.Font;
using Color = System.Drawing.Color;
using System.Windows.Forms;
using System.Linq;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Data.Graphics;
using MineTro.Data.Utils;
using MineTro.Utils.Drawing;
using NScribe;
using PowerGui.Utils;
using PowerGui.Controls;
using System.Threading;
using System.Collections;
using GNUstep.AppKit;
using LineStyle = MineTro.Data.Graphics.LineStyle;
using NMImage = MineTro.Data.Graphics.NMImage;
namespace MineTro.GUI{
    /// <summary>
    /// Holds the current map and its UI wrapper, a font cache, lazily built document icons and a
    /// cached translucent background bitmap; Dispose releases the map UI and the font cache.
    /// </summary>
    public class NMMapDrawing : IDisposable
    {
        const float HALF_HANDLE_WIDTH = 4f;

        [Flags]
        public enum DrawingFlag
        {
            /// <summary>
            /// Default turns on all five bits, giving the value 31.
            /// </summary>
            Default = Background | Handles | Selection | Graphics | HideSymbol,
            Background = 1,
            Handles = 1 << 1,
            Selection = 1 << 2,
            Graphics = 1 << 3,
            HideSymbol = 1 << 4,
        }

        /// <summary>
        /// Orders graphics by descending InternalOrdering (y minus x), so orderings 2, -1 and 5
        /// sort as 5, 2, -1; DrawBranch relies on this when it splits the list at zero.
        /// </summary>
        class NMGraphicDepthSorter : IComparer<NMGraphic>
        {
            #region IComparer<NMGraphic> Members

            public int Compare(NMGraphic x, NMGraphic y)
            {
                return y.InternalOrdering - x.InternalOrdering;
            }

            #endregion
        }

        /// <summary>
        /// Kept in step with _mapUI by the MapUI setter; it is never assigned on its own.
        /// </summary>
        NMMap _map;
        NMMapUI _mapUI;

        public FontQuality FontQuality = FontQuality.Best;
        public DrawingFlag CurrentDrawFlag = DrawingFlag.Default;

        /// <summary>
        /// Created in the constructor and disposed in Dispose.
        /// </summary>
        FontCache fontcache;
        DocumentIcons docIcons = null;

        /// <summary>
        /// These four fields form the cache key and value for DerivedBackgroundImage; the MapUI
        /// setter resets them so the next read rebuilds the bitmap.
        /// </summary>
        float _cachedOpacity;
        Image _cachedBgImg = null;
        Image _cachedBgImage = null;
        Size _cachedImageSize = Size.Empty;

        public NMMapDrawing()
        {
            fontcache = new FontCache(); 
        }

        public void Dispose()
        {
            // Setting Map to null goes through the MapUI setter, which disposes the current
            // NMMapUI.
            Map = null;
            fontcache.Dispose();
        }

        public NMMap Map
        {
            get { return _map; }
            // Each non-null assignment wraps the map in a new NMMapUI, which this class then owns
            // and disposes when it is replaced.
            set { MapUI = value == null ? null : new NMMapUI(value); }
        }

        public NMMapUI MapUI
        {
            get { return _mapUI; }
            set
            {
                // Re-assigning the same instance must return early; otherwise the code below would
                // dispose the UI it is about to keep.
                if (_mapUI == value)
                    return;
                if (_mapUI != null)
                    _mapUI.Dispose();
                _mapUI = value;
                _map = _mapUI == null ? null : _mapUI.Map;

                //Reset icon caching
                docIcons = null;
                // -1 differs from any non-negative opacity, so the next DerivedBackgroundImage
                // read misses the cache and rebuilds.
                _cachedOpacity = -1f;
                _cachedBgImg = null;
                _cachedBgImage = null;
            }
        }

        /// <summary>
        /// When set, this collection replaces the map UI's selection for drawing only; setting it
        /// back to null restores MapUI.SelectedGraphics.
        /// </summary>
        ICollection<NMGraphic> _visuallySelectedGraphic;
        public ICollection<NMGraphic> HighlightGraphics
        {
            get;
            set;
        }
        public ICollection<NMGraphic> SelectedGraphics
        {
            get
            {
                // Falls back to a new empty list when there is no map UI, so callers can call
                // Contains without a null check.
                return _visuallySelectedGraphic ?? (MapUI == null ? new List<NMGraphic>() :
                                             MapUI.SelectedGraphics);
            }
            set
            {
                _visuallySelectedGraphic = value;
            } 
        }

        ICollection<NMMapBranch> BranchesWithSomethingSelected
        {
            // With no map UI, an empty set is returned, so no branch counts as having a selection.
            get { return MapUI == null ? new Set<NMMapBranch>() : MapUI.BranchesWithSelection; }
        }

        public DocumentIcons DocIcons
        {
            get
            {
                // Built on first use for the current map's document; the MapUI setter clears it
                // when the map changes.
                if (docIcons == null)
                    docIcons = new DocumentIcons(Map.Document);
                return docIcons;
            }
            set
            {
                // Icons are kept only if they belong to the current map's document; anything else
                // is stored as null, and the getter rebuilds on the next read.
                if (Map == null)
                    value = null;
                if (value != null && value.Document != Map.Document)
                    value = null;
                docIcons = value;
            }
        }

        /// <summary>
        /// Returns the map's background image made translucent and scaled to the configured size,
        /// rebuilding it only when the source image reference, the opacity or the rounded size has
        /// changed since the last read.
        /// </summary>
        public Image DerivedBackgroundImage
        {
            get
            {
                NMMap map = Map;

                if (map == null)
                    return null;

                float op = map.BackgroundSettings.ImageOpacity;
                // Rounded to whole pixels because the cached bitmap is built at an integer size;
                // for example 99.6 x 40.2 becomes 100 x 40.
                Size size = Size.Round(map.BackgroundSettings.ImageSize);
                Image img = map.BackgroundSettings.Image;

                if (img == _cachedBgImg && op == _cachedOpacity && size == _cachedImageSize)
                    return _cachedBgImage;

                _cachedOpacity = op;
                _cachedBgImg = img;
                _cachedImageSize = size;

                // The previous derived bitmap is owned here, so it is disposed before being
                // replaced or cleared.
                if (_cachedBgImage != null)
                    _cachedBgImage.Dispose();

                if (img == null)
                {
                    // img is null here, so this clears the cache value while the key fields still
                    // record the null image, and repeated reads return null without rework.
                    _cachedBgImage = img;
                    return null;
                }

                // Bitmap needs a positive width and height; a configured size of 0 x 10, for
                // example, is drawn as 1 x 10.
                if (size.Width <= 0)
                    size.Width = 1;
                if (size.Height <= 0)
                    size.Height = 1;

                // The translucent copy is only an intermediate; the scaled Bitmap made from it is
                // what gets cached, and the copy is disposed at once.
                using (Image transimg = MineTro.Utils.Drawing.Image.GetTranslucent(img, _cachedOpacity))
                {
                    _cachedBgImage = new Bitmap(transimg, size);
                }

                return _cachedBgImage;
            }
        }

        /// <summary>
        /// CanDrawShadow, DrawSelectionShadow, CanSelect and Selectable all test only the Selection
        /// bit of CurrentDrawFlag, so clearing that bit turns off every kind of selection feedback.
        /// </summary>
        bool CanDrawShadow
        {
            get { return ((CurrentDrawFlag & DrawingFlag.Selection) == DrawingFlag.Selection) && Selectable; }
        }

        bool DrawSelectionShadow()
        {
            return (CurrentDrawFlag & DrawingFlag.Selection) == DrawingFlag.Selection && Selectable;
        }
        public bool DrawSelection()
        {
            // Selection is a single bit, so testing for a non-zero overlap gives the same result
            // as the full-equality tests above.
            return !((CurrentDrawFlag & DrawingFlag.Selection) == 0);
        }

        bool CanSelect
        {
            get { return (CurrentDrawFlag & DrawingFlag.Selection) == DrawingFlag.Selection; }
        }

        bool Selectable
        {
            get { return (CurrentDrawFlag & DrawingFlag.Selection) == DrawingFlag.Selection; }
        }
        /// <summary>
        /// A single ScreenGraphics, created lazily, is shared across all instances; its Graphics is
        /// handed out on each read.
        /// </summary>
        static Graphics CellGraphics
        {
            get
            {
                if (_cellGraphics == null)
                    _cellGraphics = new ScreenGraphics();
                return _cellGraphics.Graphics;
            }
        }

        static ScreenGraphics _cellGraphics;

        public TextDocumentCell GetTextCell(NMTextArea area)
        {
            if (area == null)
                return null;
            TextDocumentCell cell = area.TextCell;
            // FontQuality is pushed onto the shared cell each time it is fetched, so a change to
            // this drawer's FontQuality takes effect on the next text draw.
            cell.FontQuality = FontQuality;
            return cell;
        }


        public Image GetImage(NMImage img)
        {
             return img.DrawingImage;
        }

        /// <summary>
        /// Atan2 gets its arguments swapped, so the angle in radians is measured from the positive
        /// Y axis; dx = 1, dy = 0 gives pi/2.
        /// </summary>
        static float AngleFromVertical(float dx, float dy)
        {
            return (float)Math.Atan2(dx, dy);
        }

        /// <summary>
        /// Each thread keeps its own DrawCache in a thread-local data slot, so painting on
        /// different threads never shares pens or brushes.
        /// </summary>
        static readonly LocalDataStoreSlot slotDrawCache = Thread.AllocateDataSlot();
        internal static DrawCache DrawCache
        {
            get 
            {
                DrawCache drawCache = (DrawCache)Thread.GetData(slotDrawCache);
                // A disposed cache is replaced, which is what lets Draw dispose the cache at the
                // end of every paint and still find a working one next time.
                if (drawCache == null || drawCache.IsDisposed)
                {
                    drawCache = new DrawCache();
                    Thread.SetData(slotDrawCache, drawCache);
                }
                return drawCache;
            }
        }

        /// <summary>
        /// The colour passed in is only a placeholder: when a map is present, it is replaced by the
        /// map's background colour.
        /// </summary>
        public void DrawBackground(PaintEventArgs e, Color back, SizeF canvas)
        {
            if ((CurrentDrawFlag & DrawingFlag.Background) == 0)
                return;

            NMMap map = Map;

            if (map != null)
            {
                RectangleF bounds = map.Root.BranchBounds;
                // The centre of the root branch's bounds is passed as the background anchor;
                // bounds at (10, 20) sized 100 x 50 give (60, 45).
                PointF global = bounds.Location + new SizeF(bounds.Width / 2, bounds.Height / 2);
                back = map.BackgroundSettings.Color;

                MineTro.Utils.Drawing.Drawing.DrawBackground(e.Graphics, back, canvas, map.BackgroundSettings, global);
            }
        }

        private bool ShouldGraphicDrawSelectionShadow(NMGraphic gr)
        {
            // Whether the graphic's branch has any selection is computed here and passed on;
            // NMMapUtilities makes the final decision.
            return NMMapUtilities.ShouldGraphicDrawSelectionShadow(gr, BranchesWithSomethingSelected.Contains(gr.Branch));
        }

        /// <summary>
        /// Paints the whole map in layers: boundaries first so they sit under everything, then the
        /// branch tree, then link lines on top, then any link line being dragged, and last the
        /// highlight mask that dims the rest.
        /// </summary>
        public virtual void Draw( PaintEventArgs e, Rectangle clip)
        { 
            NMMap map = Map;
            if (map == null)
                return;

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // When selection drawing is off, an empty list stands in for the selection; only the
            // link-line loop below reads this local, while branch drawing reads SelectedGraphics
            // directly.
            ICollection<NMGraphic> selectedGraphics = SelectedGraphics;
            if ((CurrentDrawFlag & DrawingFlag.Selection) != DrawingFlag.Selection)
                selectedGraphics = new List<NMGraphic>();

            if (Map.ShowBoundaries)
            {
                this.DrawBoundary(e, map.Root, clip);
            }
            this.DrawBranch(e, map.Root, clip);

            //Draw the link lines
            foreach (NMLinkLine l in map.LinkLines)
            {
                bool isSelected = selectedGraphics.Contains(l);
                bool drawShadow = ShouldGraphicDrawSelectionShadow(l) && this.DrawSelectionShadow();
                DrawGraphicArg arg = new DrawGraphicArg(isSelected, drawShadow, l.InheritedShadow());
                this.DrawNMGraphics(e, arg, l, clip);
            }


            // A link line being dragged is drawn black once it has an end graphic and red while it
            // has none.
            if (MapUI.TempLinkLine != null)
            {
                Pen p = MapUI.TempLinkLine.EndGraphic != null 
                    ? DrawCache.GetPen(Color.Black, 2f) 
                    : DrawCache.GetPen(Color.Red, 2f);
                    
                e.Graphics.DrawPath(p, MapUI.TempLinkLine.Path);
            }
            
            if (HighlightGraphics != null && HighlightGraphics.Count > 0)
            {
                DrawHighlightShadow(e.Graphics, clip);
            }

            // Ends the per-thread cache for this paint; DrawCache builds a new one when it is next
            // read.
            DrawCache.Dispose();  
        }

        /// <summary>
        /// Dims everything outside the highlighted branches: it builds one rounded, widened outline
        /// around the outline points of all highlighted branches, then fills the clip rectangle
        /// with 120-alpha black everywhere except inside that outline.
        /// </summary>
        private void DrawHighlightShadow(Graphics g, Rectangle clip)
        {
            Color c = Color.FromArgb(120, Color.Black);
            List<PointF> points = new List<PointF>();

            foreach (NMGraphic gr in HighlightGraphics)
            {
                // A null outline is replaced by an empty list, so a branch without outline points
                // adds nothing and does not stop the others.
                points.AddRange(Geometry.GetOutline(gr.Branch.GetAllBranchOutlinePoints(true, true, true)) ?? new List<PointF>());
            }

            if (points.Count > 0)
            {
                // The points are pushed out by 10 units and the corners rounded with radius 10,
                // leaving a margin between the branch and the dark mask.
                using (GraphicsPath p = Geometry.GetRoundedOutline(Geometry.GetWiderPolygon(points, 10), 10f))
                {
                    // Grown by 2 pixels on each side, so the mask still reaches the edges when the
                    // clip is fractionally offset.
                    clip.Inflate(2, 2);

                    using (Region region = new Region(clip))
                    {
                        // create a window outside the clipping region
                        region.Exclude(p);

                        // The caller's clip is saved and put back in finally, so the graphics
                        // state is unchanged even if filling throws.
                        Region oldClip = g.Clip;
                        try
                        {
                            // apply the clipping region in which the new region becomes the visible area
                            g.Clip = region;

                            g.FillRectangle(DrawCache.GetBrush(c), clip);
                        }
                        finally
                        {
                            g.Clip = oldClip;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Draws boundary graphics depth first; a hidden branch returns before recursing, so a
        /// whole hidden subtree is skipped.
        /// </summary>
        protected virtual void DrawBoundary(PaintEventArgs e, NMMapBranch branch, Rectangle clip)
        {
            if (branch.IsHidden)
                return;

            if (branch.HasBoundary)
            {
                NMGraphic bounds = branch.Boundary;
                bool isSelected = SelectedGraphics.Contains(bounds);
                // Boundaries get a selection shadow and their inherited shadow only while
                // selected.
                DrawGraphicArg arg = new DrawGraphicArg(isSelected,
                    (isSelected && DrawSelectionShadow()),
                    isSelected ? bounds.InheritedShadow() : null);

                this.DrawNMGraphics(e, arg, bounds, clip);
            }

            foreach (NMMapBranch child in branch.Children)
                this.DrawBoundary(e, child, clip);
        }

        /// <summary>
        /// Paints one branch and its subtree. Children go first, in reverse order, so a parent
        /// covers its children and earlier siblings cover later ones. After them come attached
        /// graphics with ordering zero or more, the connection graphic, the branch body with its
        /// icons and text, and last the attached graphics with negative ordering.
        /// </summary>
        protected virtual void DrawBranch(PaintEventArgs e, NMMapBranch branch, Rectangle clip)
        {
            if (branch.IsHidden)
                return;
                
            //Draw children first
            IList<NMMapBranch> allchildren = branch.Children;
            int i = allchildren.Count;
            while (i-- > 0)
            {
                DrawBranch(e, allchildren[i], clip);
            }

            // When the map hides attached graphics, the list stays empty, so both attached-graphic
            // loops do nothing.
            NMGraphic[] attachedGraphics = new NMGraphic[0];
            if (branch.Map.ShowAttachedGraphics)
            {
                attachedGraphics = new NMGraphic[branch.AttachedGraphics.Count];
                branch.AttachedGraphics.CopyTo(attachedGraphics, 0);
                List<NMGraphic> list = new List<NMGraphic>(attachedGraphics);
                // After the descending sort, graphics with higher ordering are painted first and
                // end up beneath those painted later.
                list.Sort(new NMGraphicDepthSorter());
                attachedGraphics = list.ToArray();
            }

            foreach (NMGraphic gr in attachedGraphics)
            {
                // Only non-negative orderings are drawn here, beneath the branch body; negative
                // ones are drawn after it, in the loop at the end of the method.
                if (gr.InternalOrdering >= 0)
                {
                    DrawGraphicArg arg = new DrawGraphicArg(SelectedGraphics.Contains(gr),
                        ShouldGraphicDrawSelectionShadow(gr) && DrawSelectionShadow(),
                        SelectedGraphics.Contains(gr) ? gr.InheritedShadow() : null);

                    this.DrawNMGraphics(e, arg, gr, clip);
                }
            }

            ConnectionGraphic cg = branch.ConnectionGraphic;
            if (cg != null)
            {
                bool drawShadow = ShouldGraphicDrawSelectionShadow(cg) && this.DrawSelectionShadow();
                NSShadow shadow = cg.InheritedShadow();
                DrawGraphicArg arg = new DrawGraphicArg(false, drawShadow, shadow);
                this.DrawNMGraphics(e, arg, cg, clip);
            }

            // Everything below belongs to the branch body and is skipped when its drawing bounds
            // miss the clip; subtree, connection and attached graphics were drawn regardless.
            if (clip.IntersectsWith(Rectangle.Ceiling(branch.DrawingBounds())))
            {
                NMGraphic main = branch.MainGraphic;
                bool isSelected = SelectedGraphics.Contains(main);
                bool drawShadow = ShouldGraphicDrawSelectionShadow(main) && this.DrawSelectionShadow();
                // The main graphic's inherited shadow is used only when a selection shadow is
                // shown; the image, enclosed graphics and text below may reuse it.
                NSShadow customShadow = drawShadow ? main.InheritedShadow() : null;
                DrawGraphicArg arg = new DrawGraphicArg(isSelected, drawShadow, customShadow);
                this.DrawNMGraphics(e, arg, main, clip);

                NMGraphic enclosedImage = branch.EnclosedImage;
                if (enclosedImage != null)
                {
                    isSelected = SelectedGraphics.Contains(enclosedImage);
                    drawShadow = ShouldGraphicDrawSelectionShadow(enclosedImage) && this.DrawSelectionShadow();

                    // The image shares the shadow only when the main graphic has no fill behind
                    // it, or is a line or flexi branch.
                    bool imageUsesShadow = (!(main.DrawsFill) || (main is NMLine) || (main is NMFlexiBranch));
                    arg = new DrawGraphicArg(isSelected, drawShadow,
                                             imageUsesShadow ? customShadow : null);
                    this.DrawNMGraphics(e, arg, enclosedImage, clip);

                    //Draw an outline enclosure...
                    arg.OnlyOutline = true;
                    this.DrawNMGraphics(e, arg, main, clip);
                    arg.OnlyOutline = false;
                }  

                // Text counts as sitting in the shape when the shape has no fill, is a line or
                // flexi branch, or is a circle, cloud or custom shape with text centred or below;
                // only then does the text reuse the main graphic's shadow.
                bool textIsInShape = (!main.DrawsFill || (main is NMLine) || (main is NMFlexiBranch) ||
                  ((branch.TextRelativePosition == TextRelativePosition.Centered ||
                    branch.TextRelativePosition == TextRelativePosition.Below) &&
                   (main is NMCircle || main is NMCloud || main is NMCustomBranchShape)));
                foreach (NMEnclosedGraphic gro in branch.EnclosedGraphics)
                {
                    // An outline-number graphic is drawn only when the branch shows outline
                    // numbers; all other enclosed graphics are always drawn.
                    if (gro.IsOutlineNumber == false || branch.ShowOutlineNumber)
                    {
                        arg = new DrawGraphicArg(false, false, textIsInShape ? customShadow : null);
                        this.DrawNMGraphics(e, arg, gro.Graphic, clip);
                    }
                }

                //Draw any icons etc
                if (branch.Map.ShowBranchNotesIndicators)
                {
                    // Each note gets an indicator icon for its category, placed by index so icons
                    // line up in order.
                    for (int j = 0, count = branch.BranchNotes.Count; j < count; j++)
                    {
                        NMAttachedText note = branch.BranchNotes[j];
                        RectangleF bounds = branch.BoundsOfAttachedTextIndicatorAtIndex(j);
                        Bitmap img = this.DocIcons.GetCategory(note.Category);
                        e.Graphics.DrawImage(img, bounds);
                    }
                }

                for (int j = 0, count = branch.Hyperlinks.Count; j < count; j++)
                {
                    NMHyperlink note = branch.Hyperlinks[j];
                    RectangleF bounds = branch.BoundsOfHyperlinkAtIndex(j);
                    Bitmap img = this.DocIcons.GetHyperlinkImage(note.LinkType, note.LinkColor);
                    e.Graphics.DrawImage(img, bounds);
                }

                if (branch.HasScreenwriterText && branch.Map.ShowScreenwritingTextIndicators)
                {
                    RectangleF bounds = branch.BoundsOfScreenwriterTextIndicator();
                    Bitmap img = this.DocIcons.ScreenWriter;

                    // A printing screenwriter text shows the icon as is; otherwise the icon is
                    // drawn through a colour matrix.
                    if (branch.PrintScreenWriterText)
                    {
                        e.Graphics.DrawImage(img, bounds);
                    }
                    else
                    {
                        // Under ColorMatrix rules, the first three rows give every output colour
                        // channel the same weighted sum of red, green and blue, so the icon comes
                        // out grey; the alpha row passes alpha through.
                        float[][] colorMatrixElements = {
                                                   new float[] {0.3f, 0.3f, 0.3f, 0, 0},
													   new float[] {0.7f, 0.7f, 0.7f, 0, 0},
													   new float[] {0.2f, 0.2f, 0.2f, 0, 0},
													   new float[] {0,    0,    0,    1, 0},
													   new float[] {0,    0,    0,    0, 1}
                                                };
                        ColorMatrix grayscaleMatrix = new ColorMatrix(colorMatrixElements);

                        ImageAttributes imgAttr = new ImageAttributes();
                        imgAttr.SetColorMatrix(grayscaleMatrix);

                        // Three destination points give top-left, top-right and bottom-left, the
                        // form DrawImage needs for the overload that takes ImageAttributes.
                        PointF[] dest = { bounds.Location, 
                                            new PointF(bounds.Right, bounds.Top),
                                            new PointF(bounds.Left, bounds.Bottom)};
                        e.Graphics.DrawImage(img, dest, new RectangleF(0, 0, img.Width, img.Height), GraphicsUnit.Pixel, imgAttr);
                        imgAttr.Dispose();
                    }
                }

                if (branch.ShowCheckBox && Map.ShowCheckboxes)
                {
                    RectangleF bounds = branch.BoundsOfCheckbox();
                    Image img = null;
                    // Automatic state is computed from the branch; the three CheckState values map
                    // to three icons, and img stays null for any other value, so nothing is drawn.
                    switch (branch.CalculatedAutomaticCheckboxState())
                    {
                        case System.Windows.Forms.CheckState.Indeterminate:
                            img = DocumentIcons.CheckBoxMixed;
                            break;
                        case System.Windows.Forms.CheckState.Unchecked:
                            img = DocumentIcons.CheckBoxUnchecked;
                            break;
                        case System.Windows.Forms.CheckState.Checked:
                            img = DocumentIcons.CheckBoxChecked;
                            break;
                    }

                    if (img != null)
                    {
                        e.Graphics.DrawImage(img, bounds);
                    }
                }

                if (branch.AllocatedResourcesIdentifiers.Count > 0 && Map.ShowResourcesAllocated)
                {
                    DrawAllocatedResourcesIndicator(e.Graphics, branch.BoundsOfAllocatedResourcesIndicator(), branch.AllocatedResourcesIdentifiers.Count);
                }

                if (branch.Priority != 0 && Map.ShowPriorities)
                {
                    RectangleF bounds = branch.BoundsOfPriorityIcon();
                    DrawPrioritySymbol(e.Graphics, bounds, branch.Priority);
                }

                // -1 means no percentage is set; 0 still draws the empty red disc.
                if (branch.PercentageComplete > -1 && Map.ShowPercentageComplete)
                {
                    DrawPercentageCompleteSymbol(e.Graphics, branch.BoundsOfPercentageCompleteIndicator(), branch.PercentageComplete);
                }

                // The same collapse symbol appears in two cases: a branch with children at the
                // map's hide level, or a branch whose children are hidden.
                if (branch.Children.Count > 0 && branch.Level == branch.Map.BranchHideLevel)
                {
                    MineTro.Utils.Drawing.Drawing.DrawBranchShowHideSymbol(e.Graphics, branch.BoundsOfShowAndHideImage(), true);
                }
                else if (branch.ChildrenHidden && branch.Children.Count > 0)
                {
                    MineTro.Utils.Drawing.Drawing.DrawBranchShowHideSymbol(e.Graphics, branch.BoundsOfShowAndHideImage(), true);
                }

                // The main text goes last so nothing drawn above covers it; skipText lets a caller
                // paint everything except text.
                if (skipText == false)
                {
                    //Draw main text last
                    NMTextArea enclosedText = branch.EnclosedTextArea;
                    isSelected = SelectedGraphics.Contains(enclosedText);
                    drawShadow = ShouldGraphicDrawSelectionShadow(enclosedText) && this.DrawSelectionShadow();

                    arg = new DrawGraphicArg(isSelected, drawShadow, textIsInShape ? customShadow : null);
                    this.DrawNMGraphics(e, arg, enclosedText, clip);
                }
            }

            // Negative-ordering attached graphics go after the whole branch body, so they cover
            // it.
            foreach (NMGraphic gr in attachedGraphics)
            {
                if (gr.InternalOrdering < 0)
                {
                    DrawGraphicArg arg = new DrawGraphicArg(SelectedGraphics.Contains(gr),
                        ShouldGraphicDrawSelectionShadow(gr) && DrawSelectionShadow(),
                        SelectedGraphics.Contains(gr) ? gr.InheritedShadow() : null);

                    this.DrawNMGraphics(e, arg, gr, clip);
                }
            }
        }

        /// <summary>
        /// Shrunk by one unit on each side; one resource gets the single icon, and any larger count
        /// gets the multiple icon.
        /// </summary>
        private void DrawAllocatedResourcesIndicator(Graphics g, RectangleF bounds, int resourceCount)
        {
            bounds.Inflate(-1, -1);

            if (resourceCount == 1)
            {
                g.DrawImage(DocIcons.AllocatedResourcesSingle, bounds);
                return;
            }

            g.DrawImage(DocIcons.AllocatedResourcesMultiple, bounds);
        }

        /// <summary>
        /// Draws a red disc with a green pie slice for the completed share, starting at 12 o'clock
        /// (-90 degrees) and sweeping clockwise.
        /// </summary>
        private static void DrawPercentageCompleteSymbol(Graphics g, RectangleF bounds, float percentageComplete)
        {
            bounds.Inflate(-1, -1);

            Brush fill = DrawCache.GetBrush(Color.FromArgb(229, 105, 108));
            g.FillEllipse(fill, bounds);

            if (percentageComplete > 0)
            {
                float radius = bounds.Width / 2f;

                // Maps 0–100 onto degrees; 25 gives a 90-degree sweep from the top round to 3
                // o'clock.
                float sweep = (360 * percentageComplete) / 100.0f;
                PointF center = Geometry.Middle(bounds);

                fill = DrawCache.GetBrush(Color.FromArgb(123, 254, 114));
                g.FillPie(fill, center.X - radius, center.Y - radius, 2 * radius, 2 * radius, -90, sweep);
            }

            Pen border = DrawCache.GetPen(Color.FromArgb(64, 64, 64), 1f);
            g.DrawEllipse(border, bounds);
        }

        /// <summary>
        /// Background and text colours for priorities 1 to 9; any other priority falls back to
        /// silver with black text.
        /// </summary>
        static Dictionary<int, KeyValuePair<Color, Color>> priorityColorDictionary = new Dictionary<int, KeyValuePair<Color, Color>>()
        {
            {1, new KeyValuePair<Color, Color>(Color.FromArgb(229,105,108), Color.Black)},
            {2, new KeyValuePair<Color, Color>(Color.Gold, Color.Black)},
            {3, new KeyValuePair<Color, Color>(Color.Yellow, Color.Black)},
            {4, new KeyValuePair<Color, Color>(Color.LightGreen, Color.Black)},
            {5, new KeyValuePair<Color, Color>(Color.LightBlue, Color.Black)},
            {6, new KeyValuePair<Color, Color>(Color.DarkBlue, Color.White)},
            {7, new KeyValuePair<Color, Color>(Color.DarkMagenta, Color.White)},
            {8, new KeyValuePair<Color, Color>(Color.DarkOrange, Color.White)},
            {9, new KeyValuePair<Color, Color>(Color.DarkRed, Color.White)}
        };

        private void DrawPrioritySymbol(Graphics g, RectangleF bounds, int priority)
        {
            bounds.Inflate(-1, -1);

            Color bg = Color.Silver;
            Color fg = Color.Black;

            if (priorityColorDictionary.ContainsKey(priority))
            {
                KeyValuePair<Color, Color> pair = priorityColorDictionary[priority];
                bg = pair.Key;
                fg = priorityColorDictionary[priority].Value;
            }

            Brush fill = DrawCache.GetBrush(bg);
            g.FillEllipse(fill, bounds);

            Pen border = DrawCache.GetPen(Color.FromArgb(64, 64, 64), 1f);
            g.DrawEllipse(border, bounds);

            // A new font is made for each call and disposed at the end, since it does not come
            // from the draw cache.
            Font font = new Font("Arial", 12, FontStyle.Bold);
            String priorityString = priority.ToString();
            // The number is measured within the icon size, then moved by the offset
            // Geometry.Deplacement computes between the text box's middle and the icon's middle.
            SizeF size = g.MeasureString(priorityString, font, bounds.Size);
            RectangleF textBounds = new RectangleF(bounds.Location, size);
            SizeF diff = Geometry.Deplacement(Geometry.Middle(textBounds), Geometry.Middle(bounds));
            textBounds.Offset(new PointF(diff.Width, diff.Height));
            g.DrawString(priorityString, font, DrawCache.GetBrush(fg), textBounds);
            font.Dispose();
        }

        protected void DrawHandle(PaintEventArgs e, PointF p)
        {
            DrawHandle(e, p, Color.LightBlue);
        }

        /// <summary>
        /// Draws a square handle 8 units wide centred on p, with a half-transparent fill (alpha
        /// 127) and a thin black border.
        /// </summary>
        protected void DrawHandle(PaintEventArgs e, PointF p, Color c)
        {
            p.X -= HALF_HANDLE_WIDTH;
            p.Y -= HALF_HANDLE_WIDTH;
            RectangleF r = new RectangleF(p, new SizeF(HALF_HANDLE_WIDTH * 2, HALF_HANDLE_WIDTH * 2));
            e.Graphics.FillRectangle(DrawCache.GetBrush(Color.FromArgb(127, c)), r);
         
            e.Graphics.DrawRectangle(DrawCache.GetPen(Color.Black, 0.5f), r.X, r.Y, r.Width, r.Height);
        }
        protected void DrawCircleHandle(PaintEventArgs e, PointF p)
        {
            DrawCircleHandle(e, p, Color.LightBlue);
        }

        /// <summary>
        /// The circle is 7 units across but placed 3 units up and left of p, so it spans p - 3 to p
        /// + 4 on each axis.
        /// </summary>
        protected void DrawCircleHandle(PaintEventArgs e, PointF p, Color c)
        {
            const float circleHandleRadius = 3.5f;
            p.X += -3f;
            p.Y += -3f;
            RectangleF r = new RectangleF(p, new SizeF(circleHandleRadius * 2, circleHandleRadius * 2));
          
            e.Graphics.FillEllipse(DrawCache.GetBrush(Color.FromArgb(127, c)), r);
            e.Graphics.DrawEllipse(DrawCache.GetPen(Color.Black, 0.5f), r);
        }

        /// <summary>
        /// Handles are drawn only with the Handles flag on; link lines return here because
        /// DrawNMLinkLine draws their handles itself through DrawHandlesLinkLine.
        /// </summary>
        protected void DrawHandles(PaintEventArgs e, NMGraphic gr)
        {
            if ((CurrentDrawFlag & DrawingFlag.Handles) != DrawingFlag.Handles)
                return;

            if (gr is NMLinkLine)
            {
                return;
            }

            if (gr is NMFlexiBranch)
                DrawHandlesFlexiBranch(e, gr as NMFlexiBranch);
            else
                DrawHandlesDefault(e, gr);
        }

        /// <summary>
        /// Colour by role, in priority order: branch main graphic, link line, the branch's enclosed
        /// text area, then any other graphic; null gets Color.Empty.
        /// </summary>
        private Color GetHandleColor(NMGraphic gr)
        {
            if (gr != null)
            {
                if (gr.IsBranchMainGraphic)
                    return Color.FromArgb(153, 68, 149);

                if (gr is NMLinkLine)
                    return Color.FromArgb(68, 140, 214);

                //Text area
                if (gr == gr.Branch.EnclosedTextArea)
                    return Color.FromArgb(209, 160, 15);

                return Color.FromArgb(87, 145, 28);
            }

            return Color.Empty;
        }

        /// <summary>
        /// Each of the eight knobs is drawn only if its bit is in the graphic's knob mask: corners
        /// as circles, edge midpoints as squares.
        /// </summary>
        protected void DrawHandlesDefault(PaintEventArgs e, NMGraphic gr)
        {
            Color c = GetHandleColor(gr);

            MineTro.Data.NMKnobMasks mask = gr.KnobMask();
            RectangleF b = gr.Bounds;
            // NaN bounds would give NaN handle rectangles, so drawing stops.
            if (Geometry.IsNaN(b))
                return;


            if (((mask & MineTro.Data.NMKnobMasks.UpperLeft) == MineTro.Data.NMKnobMasks.UpperLeft))
                DrawCircleHandle(e, b.Location, c);

            if (((mask & MineTro.Data.NMKnobMasks.UpperMiddle) == MineTro.Data.NMKnobMasks.UpperMiddle))
                DrawHandle(e, new PointF(b.X + b.Width / 2, b.Y), c);

            if (((mask & MineTro.Data.NMKnobMasks.UpperRight) == MineTro.Data.NMKnobMasks.UpperRight))
                DrawCircleHandle(e, new PointF(b.Right, b.Y), c);

            if (((mask & MineTro.Data.NMKnobMasks.MiddleLeft) == MineTro.Data.NMKnobMasks.MiddleLeft))
                DrawHandle(e, new PointF(b.X, b.Y + b.Height / 2), c);

            if (((mask & MineTro.Data.NMKnobMasks.MiddleRight) == MineTro.Data.NMKnobMasks.MiddleRight))
                DrawHandle(e, new PointF(b.Right, b.Y + b.Height / 2), c);

            if (((mask & MineTro.Data.NMKnobMasks.LowerLeft) == MineTro.Data.NMKnobMasks.LowerLeft))
                DrawCircleHandle(e, new PointF(b.X, b.Y + b.Height), c);

            if (((mask & MineTro.Data.NMKnobMasks.LowerMiddle) == MineTro.Data.NMKnobMasks.LowerMiddle))
                DrawHandle(e, new PointF(b.X + b.Width / 2, b.Y + b.Height), c);

            if (((mask & MineTro.Data.NMKnobMasks.LowerRight) == MineTro.Data.NMKnobMasks.LowerRight))
                DrawCircleHandle(e, new PointF(b.Right, b.Y + b.Height), c);
        }

        protected void DrawHandlesLinkLine(PaintEventArgs e, NMLinkLine ll)
        {
            Color c = GetHandleColor(ll);
            DrawCircleHandle(e, ll.IntermediatePoint1, c);
            DrawCircleHandle(e, ll.IntermediatePoint2, c);
        }

        /// <summary>
        /// Flexi branches always show all eight frame knobs, then six control points in red, yellow
        /// and orange, drawn over the frame.
        /// </summary>
        protected void DrawHandlesFlexiBranch(PaintEventArgs e, NMFlexiBranch fb)
        {
            RectangleF b = fb.Bounds;
            if (Geometry.IsNaN(b))
                return;

            Color c = GetHandleColor(fb);

            DrawCircleHandle(e, b.Location, c);
            DrawHandle(e, new PointF(b.X + b.Width / 2, b.Y), c);
            DrawCircleHandle(e, new PointF(b.Right, b.Y), c);

            DrawHandle(e, new PointF(b.X, b.Y + b.Height / 2), c);
            DrawHandle(e, new PointF(b.Right, b.Y + b.Height / 2), c);

            DrawCircleHandle(e, new PointF(b.X, b.Y + b.Height), c);
            DrawHandle(e, new PointF(b.X + b.Width / 2, b.Y + b.Height), c);
            DrawCircleHandle(e, new PointF(b.Right, b.Y + b.Height), c);

            //Now, the special ones
            DrawCircleHandle(e, fb.LeftPoint, Color.Red);
            DrawCircleHandle(e, fb.RightPoint, Color.Red);
            DrawCircleHandle(e, fb.Intermediate1, Color.Yellow);
            DrawCircleHandle(e, fb.Intermediate2, Color.Yellow);
            DrawCircleHandle(e, fb.InnerEndLeft, Color.Orange);
            DrawCircleHandle(e, fb.InnerEndRight, Color.Orange);
        }

        /// <summary>
        /// Public switch that suppresses all text-area painting, checked in DrawBranch,
        /// DrawNMGraphics and DrawNMTextArea.
        /// </summary>
        public bool skipText = false;

        /// <summary>
        /// Culls a graphic against the clip, then sends it to the painter for its type; the first
        /// matching type test wins, and anything unmatched goes to DefaultDrawing.
        /// </summary>
        protected virtual void DrawNMGraphics(PaintEventArgs e, DrawGraphicArg arg, NMGraphic gr, Rectangle clip)
        {
            if (gr == null)
                return;

            Rectangle bounds = Rectangle.Ceiling(gr.DrawingBounds());

            // Flexi text is tested against the union of its own bounds and its main graphic's
            // bounds, so it is not culled while only the shape is in view.
            if (gr is NMTextArea && ((NMTextArea)gr).ShouldDrawFlexiText)
            {
                Rectangle mainBounds = Rectangle.Ceiling(gr.Branch.MainGraphic.DrawingBounds());
                bounds = Rectangle.Union(bounds, mainBounds);
            }
            // An empty rectangle or one outside the clip ends the call before any drawing.
            if (bounds.IsEmpty || bounds.IntersectsWith(clip) == false)
                return;

            if (gr is NMLinkLine)
            {
                this.DrawNMLinkLine(e, arg, (NMLinkLine)gr);
            }
            else if (gr is NMFlexiBranch)
            {
                this.DrawNMFlexiBranch(e, arg, (NMFlexiBranch)gr);
            }
            else if (gr is NMImage)
            {
                this.DrawNMImage(e, arg, (NMImage)gr);
            }
            else if (gr is NMTextArea)
            {  
                if (skipText == false)
                    this.DrawNMTextArea(e, arg, (NMTextArea)gr);
            }
            else
            {
                this.DefaultDrawing(e, arg, gr);
            }
        }

        private Color GetSelectionColor(bool isSelected)
        {
            // Unselected graphics that still get an indicator are ringed in yellow; selected ones
            // are ringed in translucent light blue.
            if (isSelected == false)
                return Color.Yellow;
            else
                return Color.FromArgb(196, Color.LightBlue);
        }
        private void DrawSelectionIndicator(Graphics g, bool isSelected, float width, GraphicsPath path)
        {
            Pen p = DrawCache.GetPen(GetSelectionColor(isSelected), width);
            g.DrawPath(p, path);
        }

        private void DrawSelectionIndicator(Graphics g, bool isSelected,
                                            float width, RectangleF rect)
        {
            Pen p = DrawCache.GetPen(GetSelectionColor(isSelected), width);
            g.DrawRectangle(p, rect.X, rect.Y, rect.Width, rect.Height );
        }

        /// <summary>
        /// Paints a path-based graphic in layers: an optional blurred shadow, then a selection
        /// halo, then the fill with an optional glass overlay, then the stroke, and last the
        /// handles when selected. OnlyOutline suppresses everything except the stroke and handles.
        /// </summary>
        protected virtual void DefaultDrawing(PaintEventArgs e, DrawGraphicArg arg, NMGraphic gr)
        {
            // A shadow needs three things: the graphic allows shadows, a shadow was chosen by the
            // caller, and selection drawing is enabled.
            bool drawsShadows = NMMapUtilities.cls_ShouldGraphicDrawShadows(gr);
            bool drawShadow = drawsShadows && arg.ChoosenShadow != null;

            using (GraphicsPath p = gr.GetGraphicsPath())
            {
                if (p != null && !Geometry.IsNaN(p))
                {
                    if (CanDrawShadow && drawShadow && !arg.OnlyOutline)
                    {
                        using (ShadowBuilder builder = new ShadowBuilder())
                        {
                            Rectangle bounds = Rectangle.Ceiling(gr.DrawingBounds());

                            // The silhouette is drawn into an off-screen surface sized to the
                            // drawing bounds; the copied transform keeps the on-screen scale, and
                            // translating by minus the bounds origin puts the shape at the
                            // surface's origin.
                            using (Graphics g = builder.CreateGraphics(bounds.Size))
                            {
                                g.Transform = e.Graphics.Transform;

                                g.TranslateTransform(-bounds.X, -bounds.Y);

                                if (gr.DrawsFill)
                                {
                                    g.FillPath(Brushes.Black, p);
                                }
                                if (gr.DrawsStroke)
                                {
                                    Pen _p = GetCachedPen(Color.Black, gr.StrokeWidth, gr.StrokeStyle);
                                    if (_p != null)
                                        g.DrawPath(_p, p);
                                }
                            }
                            NSShadow shadow = arg.ChoosenShadow;
                            // The builder composites the blurred silhouette back at the bounds
                            // location, using the shadow's offset, blur radius and colour.
                            builder.DrawShadow(e.Graphics, bounds.Location, shadow.ShadowOffset(),
                                                shadow.ShadowBlurRadius(), shadow.ShadowColor());
                        }
                    }

                    if (arg.DrawSelectionShadow && !arg.OnlyOutline)
                    {
                        float width;
                        if (arg.IsSelected)
                        {
                            // The halo pen is wider than the stroke (10 more when selected, 3 more
                            // otherwise, or 12 or 4 with no stroke) and is drawn before the fill,
                            // so the fill covers its inner half and leaves a ring outside the
                            // shape.
                            width = gr.DrawsStroke ? gr.StrokeWidth + 10 : 12;
                        }
                        else
                        {
                            width = gr.DrawsStroke ? gr.StrokeWidth + 3 : 4;
                        }
                        DrawSelectionIndicator(e.Graphics, arg.IsSelected, width, p);
                    }

                    if (gr.DrawsFill && !arg.OnlyOutline)
                    {
                        Brush b = DrawCache.GetBrush(gr.InheritedFillColor());
                        e.Graphics.FillPath(b, p);

                        if (gr.OverlayTpe == GraphicOverlayType.Glass)
                        {
                            // Save and Restore bracket the overlay because the Clip assignment
                            // below replaces the caller's clip.
                            System.Drawing.Drawing2D.GraphicsState save = 
                                e.Graphics.Save();
                            try
                            {
                                // The glass overlay is clipped to the shape's own path, so its
                                // gradients stay inside the shape.
                                e.Graphics.Clip = new Region(p);
                                if (gr is NMTitleConnection)
                                {
                                    DrawTitleConnectionOverlay(e.Graphics, gr as NMTitleConnection);
                                }
                                else if (gr is NMRectangle)
                                {
                                    DrawRectangleOverlay(e.Graphics, gr as NMRectangle);
                                }
                                else if (gr is NMCircle)
                                {
                                    DrawEllipticOverlay(e.Graphics, gr as NMCircle);
                                }

                            }
                            finally
                            {
                                e.Graphics.Restore(save);
                            }
                        }
                    }
                    if (gr.DrawsStroke)
                    {
                        Pen pe = GetCachedPen(gr.InheritedStrokeColor(), gr.StrokeWidth, gr.StrokeStyle);
                        if (pe != null)
                            e.Graphics.DrawPath(pe, p);
                    }
                }
            }

            // Handles are drawn after everything else, so fill and stroke never cover them.
            if (arg.IsSelected && DrawSelection())
            {
                DrawHandles(e, gr);
            }
        }

        /// <summary>
        /// Builds the glass look for a circle: a darkening at the rim, a white highlight ellipse
        /// across the upper half, and a faint dark reflection near the bottom.
        /// </summary>
        private void DrawEllipticOverlay(Graphics g, NMCircle gr)
        {
            RectangleF bounds = gr.Bounds;
            using (GraphicsPath p = new GraphicsPath())
            {
                p.AddEllipse(bounds);

                using (PathGradientBrush brush = new PathGradientBrush(p))
                {
                    brush.CenterColor = Color.Transparent;
                    // With a transparent centre and 35-alpha black at the edge, only the rim is
                    // darkened.
                    brush.SurroundColors = new Color[] { Color.FromArgb(35, Color.Black) };

                    g.FillPath(brush, p);
                }

            }

            RectangleF whiteHalftoneRect = gr.Bounds;
            // For bounds of 100 x 80, the highlight is 75 wide, 40 high, moved 12.5 right and
            // 3.125 down.
            float hiddenFactor = bounds.Width / 4;
            whiteHalftoneRect.Height /= 2f;
            whiteHalftoneRect.Width -= hiddenFactor;
            whiteHalftoneRect.X += hiddenFactor / 2;
            whiteHalftoneRect.Y += hiddenFactor / 8;

           
            System.Drawing.Drawing2D.GraphicsState save =
                            g.Save();
            try
            {
                using(GraphicsPath p = new GraphicsPath())
                {
                    p.AddEllipse(whiteHalftoneRect);
                    // Clipping to the highlight ellipse keeps the vertical gradient from spilling
                    // outside it.
                    g.Clip = new Region(p);
                    g.FillEllipse(
                        DrawCache.GetBrush(whiteHalftoneRect, Color.FromArgb(170, Color.White), Color.Transparent, LinearGradientMode.Vertical),
                            whiteHalftoneRect);
                }
            }
            finally
            {
                g.Restore(save);
            }

            // The reflection is inset more than the highlight; with 100 x 80 bounds it is 62.5
            // wide, 20 high, starting 60 down and 18.75 in.
            hiddenFactor *= 1.5f;

            RectangleF blackHalftoneRect = gr.Bounds;
            blackHalftoneRect.Height /= 4f;
            blackHalftoneRect.Y += blackHalftoneRect.Height * 3f;
            blackHalftoneRect.Width -= hiddenFactor;
            blackHalftoneRect.X += hiddenFactor / 2;

            
            using(GraphicsPath p = new GraphicsPath())
            {
                p.AddEllipse(blackHalftoneRect);
                using(PathGradientBrush brush = new PathGradientBrush(p))
                {
                    // The gradient centre is at the bottom middle of the reflection rectangle, so
                    // it is darkest at the lower edge and fades outward.
                    brush.CenterPoint = new PointF(blackHalftoneRect.X + (blackHalftoneRect.Width / 2), blackHalftoneRect.Bottom);
                    brush.CenterColor = Color.FromArgb(35, Color.Black);
                    brush.SurroundColors = new Color[] { Color.Transparent };

                    g.FillPath(brush, p);
                }
            }
        }

        /// <summary>
        /// Builds the glass look for a rectangle: a white gradient over the top half whose lower
        /// edge curves into the corners, and a dark gradient over the rest.
        /// </summary>
        private void DrawRectangleOverlay(Graphics g, NMRectangle gr)
        {

            RectangleF bounds = gr.Bounds;

            RectangleF topHalf = gr.Bounds;
            topHalf.Height /= 2f;

            RectangleF bottomHalf = topHalf;
            bottomHalf.Y += bottomHalf.Height;

            PointF topLeft = bounds.Location;
            PointF topRight = new PointF(bounds.Right, bounds.Top);
            PointF midLeft = new PointF(bounds.Left, bounds.Y + bounds.Height / 2);
            PointF midRight = new PointF(bounds.Right, midLeft.Y);
            PointF bottLeft = new PointF(bounds.Left, bounds.Bottom);
            PointF bottRight = new PointF(bounds.Right, bounds.Bottom);

            float bezierCount = gr.CornerAmount;
            // The curve length is capped at half the shorter side; a 100 x 40 rectangle with
            // corner amount 30 uses 20.
            float maxCorner = Math.Min(bounds.Width / 2f, bounds.Height / 2f);
            if (bezierCount > maxCorner)
                bezierCount = maxCorner;

            using (GraphicsPath illuminateTop = new GraphicsPath())
            {
                illuminateTop.AddBezier(topLeft, midLeft, midLeft, new PointF(midLeft.X + bezierCount, midLeft.Y));
                illuminateTop.AddLine(midLeft, new PointF(midRight.X - bezierCount, midLeft.Y));
                illuminateTop.AddBezier(new PointF(midRight.X - bezierCount, midLeft.Y), midRight, midRight, topRight);

                using (GraphicsPath shadowBottom = new GraphicsPath())
                {
                    shadowBottom.AddBezier(topLeft, midLeft, midLeft, new PointF(midLeft.X + bezierCount, midLeft.Y));
                    shadowBottom.AddLine(midLeft, new PointF(midRight.X - bezierCount, midLeft.Y));
                    shadowBottom.AddBezier(new PointF(midRight.X - bezierCount, midLeft.Y), midRight, midRight, topRight);
                    shadowBottom.AddLine(midRight, bottRight);
                    shadowBottom.AddLine(bottRight, bottLeft);

                    GraphicsState save = g.Save();
                    try
                    {
                        // The lower shape is excluded from the clip while the highlight is filled,
                        // so anti-aliased edges of the highlight cannot bleed into the lower half.
                        g.ExcludeClip(new Region(shadowBottom));

                         //draw the cutoff shape, focussing not only on the anti-aliased outline, 
                        //but also on the edges of the shape to prevent any overdraw into the inner
                        //shape fill
                        g.FillPath(
                            DrawCache.GetBrush(Geometry.GetBounds(illuminateTop.PathPoints), Color.FromArgb(195, Color.White), Color.FromArgb(51, Color.White), LinearGradientMode.Vertical),
                                    illuminateTop);
                    }
                    finally
                    {
                        g.Restore(save);
                    }

                    // Drawn after the clip is restored, running from fully transparent at the top
                    // to 51-alpha black at the bottom.
                    g.FillPath(DrawCache.GetBrush(Geometry.GetBounds(shadowBottom.PathPoints), Color.FromArgb(0, Color.Black), Color.FromArgb(51, Color.Black), LinearGradientMode.Vertical),
                                shadowBottom);
                }
            }
        }

        /// <summary>
        /// Adds a glass highlight and shadow to a title connection using its four corner points;
        /// connections to line or flexi children get no overlay.
        /// </summary>
        private void DrawTitleConnectionOverlay(Graphics g, NMTitleConnection gr)
        {
            if(gr.ChildGraphic is NMLine || gr.ChildGraphic is NMFlexiBranch)
            {
                return;
            }
            PointF tp1, tp2, bp1, bp2;

            gr.GetPoints(out tp1, out tp2, out bp1, out bp2);

            // A larger Y lies lower on screen, so when bp1 is below tp2 the two are swapped,
            // keeping tp2 as the upper of the pair.
            if (bp1.Y > tp2.Y)
            {
                PointF temp = tp2;
                tp2 = bp1;
                bp1 = temp;
            }

            // Averaging tp1 with itself makes top1 equal to tp1; top2 lies halfway between tp2 and
            // bp1.
            PointF top1 = new PointF((tp1.X + tp1.X) / 2, (tp1.Y + tp1.Y) / 2);
            PointF top2 = new PointF((tp2.X + bp1.X) / 2, (tp2.Y + bp1.Y) / 2);

            using (GraphicsPath illuminateTop = new GraphicsPath())
            {
                illuminateTop.AddBezier(top1, bp2, bp2, top2);
                illuminateTop.AddLine(top2, bp1);
                illuminateTop.AddBezier(bp1, bp2, bp2, tp1);

                g.FillPath(
                    DrawCache.GetBrush(Geometry.GetBounds(illuminateTop.PathPoints), Color.FromArgb(170, Color.White), Color.FromArgb(51, Color.White), LinearGradientMode.Vertical),
                            illuminateTop);
            }

            using (GraphicsPath shadowBottom = new GraphicsPath())
            {
                shadowBottom.AddBezier(top1, bp2, bp2, top2);
                shadowBottom.AddLine(top2, tp2);
                shadowBottom.AddBezier(tp2, bp2, bp2, tp1);

                g.FillPath(
                    DrawCache.GetBrush(Geometry.GetBounds(shadowBottom.PathPoints), Color.FromArgb(0, Color.Black), Color.FromArgb(51, Color.Black), LinearGradientMode.Vertical),
                            shadowBottom);
            }
        }

        /// <summary>
        /// Converts a line style into a cached pen with a dash pattern. NoLine returns null, and
        /// every caller checks for that before drawing; Solid and any unlisted style get a plain
        /// pen.
        /// </summary>
        private Pen GetCachedPen(Color c, float w, LineStyle style)
        {
            switch (style)
            {
                case LineStyle.Solid:
                    break;
                case LineStyle.Dots:
                    return DrawCache.GetPen(c, w, new[] { 1f, 2f });
                case LineStyle.Dashes:
                    return DrawCache.GetPen(c, w, new[] { 3f, 2f });
                case LineStyle.Dash_Dot:
                    return DrawCache.GetPen(c, w, new[] { 3f, 2f, 1f, 2f });
                case LineStyle.Long_Dash:
                    return DrawCache.GetPen(c, w, new[] { 7f, 3f });
                case LineStyle.Long_Dash_Dot:
                    return DrawCache.GetPen(c, w, new[] { 7f, 2f, 1f, 2f });
                case LineStyle.Long_Dash_Dot_Dot:
                    return DrawCache.GetPen(c, w, new[] { 7f, 2f, 1f, 2f, 1f, 2f });
                case LineStyle.NoLine:
                    return null;
            }

            return DrawCache.GetPen(c, w);
        }

        /// <summary>
        /// When the flexi branch is selected, a dotted guide is drawn through its control points,
        /// in order from the left point to the right point, over the shape.
        /// </summary>
        protected void DrawNMFlexiBranch(PaintEventArgs e, DrawGraphicArg arg, NMFlexiBranch fb)
        {
            DefaultDrawing(e, arg, fb);

            if (arg.IsSelected && DrawSelection())
            {
                Pen lp = DrawCache.GetPen(NMPreferences.Instance.KnobColor, System.Drawing.Drawing2D.DashStyle.Dot);
                e.Graphics.DrawLine(lp, fb.LeftPoint, fb.InnerEndLeft);
                e.Graphics.DrawLine(lp, fb.InnerEndLeft, fb.Intermediate1);
                e.Graphics.DrawLine(lp, fb.Intermediate1, fb.Intermediate2);
                e.Graphics.DrawLine(lp, fb.Intermediate2, fb.InnerEndRight);
                e.Graphics.DrawLine(lp, fb.InnerEndRight, fb.RightPoint);
            }
        }

        /// <summary>
        /// Paints a text area as a rectangle: optional shadow, selection ring, fill, stroke and the
        /// text cell. It then runs DefaultDrawing for the path-based layers and handles, and last
        /// redraws the main graphic's handles so the text does not cover them.
        /// </summary>
        protected void DrawNMTextArea(PaintEventArgs e, DrawGraphicArg arg, NMTextArea text)
        {
            if (text == null || skipText)
                return;

            TextDocumentCell cell = GetTextCell(text);

            Rectangle bounds = Rectangle.Ceiling(text.Bounds);
            bool drawsShadows = NMMapUtilities.cls_ShouldGraphicDrawShadows(text);
            bool drawShadow = drawsShadows && arg.ChoosenShadow != null;


            if (CanDrawShadow && drawShadow && !arg.OnlyOutline)
            {
                using (ShadowBuilder builder = new ShadowBuilder())
                {

                    RectangleF bounds1 = text.DrawingBounds();
                    RectangleF bounds2 = text.Bounds;
                    // The shadow surface covers both the drawing bounds and the layout bounds, so
                    // neither the frame nor text running past it gets clipped.
                    RectangleF bounds3 = RectangleF.Union(bounds1, bounds2);

                    using(DGraphic g = builder.CreateGraphics(bounds3.Size))
                    {
                        g.Transform = e.Graphics.Transform;
                        g.TranslateTransform(-bounds3.X, -bounds3.Y);
                        
                        if (text.DrawsFill)
                        {
                            g.FillRectangle(Brushes.Black, bounds);
                        }
                        if (text.DrawsStroke)
                        {
                            g.DrawRectangle(Pens.Black, bounds);
                        }
                        
                        if (cell != null)
                        {
                            // The text cell also draws into the off-screen surface, so the glyphs
                            // themselves cast a shadow.
                            using (PaintEventArgs newe = new PaintEventArgs(g, e.ClipRectangle))
                            {
                                cell.Draw(newe, text.Bounds);
                            }
                        }
                    }

                    NSShadow shadow = arg.ChoosenShadow;
                    builder.DrawShadow(e.Graphics, bounds3.Location, shadow.ShadowOffset(),
                                       shadow.ShadowBlurRadius(), shadow.ShadowColor());
                }
            }
            // Free text areas that are not the branch's own text get a ring even when unselected,
            // in yellow; the branch's own text is ringed only when selected.
            if (arg.DrawSelectionShadow && DrawSelection() && (arg.IsSelected || text != text.Branch.EnclosedTextArea))
            {
                float width;
                if (arg.IsSelected)
                {
                    width = text.DrawsStroke ? text.StrokeWidth + 6 : 8;
                }
                else
                {
                    width = text.DrawsStroke ? text.StrokeWidth + 3 : 4;
                }

                DrawSelectionIndicator(e.Graphics, arg.IsSelected, width, bounds);
            }
            if (text.DrawsFill && !arg.OnlyOutline)
            {
                Brush b = DrawCache.GetBrush(text.InheritedFillColor());
                e.Graphics.FillRectangle(b, bounds);
            }
            if (text.DrawsStroke)
            {
                Pen p = GetCachedPen(text.InheritedStrokeColor(), text.StrokeWidth, text.StrokeStyle);
                if (p != null)
                    e.Graphics.DrawRectangle(p, bounds);
            }
            if (cell != null)
            {
                // The cell is handed this thread's cache so its pens and brushes are released when
                // Draw disposes the cache.
                cell.DrawCache = DrawCache;
                cell.Draw(e, text.Bounds);
            }

            this.DefaultDrawing(e, arg, text);

            if (SelectedGraphics.Contains(text.Branch.MainGraphic))
                DrawHandles(e, text.Branch.MainGraphic);
        }

        /// <summary>
        /// Paints an image graphic. An image enclosed in a circle, rectangle, custom shape or cloud
        /// is clipped to that shape; other images get a rectangle ring, an optional reflection
        /// below, and a white box with a red cross when there is no image. The caller's clip is put
        /// back in finally, and handles come last.
        /// </summary>
        protected void DrawNMImage(PaintEventArgs e, DrawGraphicArg arg, NMImage img)
        {
            bool drawsShadows = NMMapUtilities.cls_ShouldGraphicDrawShadows(img);
            bool drawShadow = drawsShadows && arg.ChoosenShadow != null;

            Region oldRegion = e.Graphics.Clip;

            try
            {

                RectangleF bounds = img.Bounds;

                // Images under one unit wide or high are not drawn; returning inside try still
                // restores the clip.
                if (bounds.Width < 1 || bounds.Height < 1)
                    return;

                Image _img = GetImage(img);

                bool hasInternalBound = false;
                Region boundsRegion = null;

                if (img == img.Branch.EnclosedImage)
                {
                    NMGraphic graphic = img.Branch.MainGraphic;
                    if (graphic is NMCircle || graphic is NMRectangle || graphic is NMCustomBranchShape || graphic is NMCloud)
                    {
                        using (GraphicsPath path = graphic.GetGraphicsPath())
                        {
                            hasInternalBound = true;
                            // The clip region is the main graphic's path intersected with the
                            // current clip, so the image never paints outside the area being
                            // repainted.
                            boundsRegion = new Region(path);

                            boundsRegion.Intersect(oldRegion);
                        }
                    }
                }

                if (CanDrawShadow && drawShadow)
                {
                    using (ShadowBuilder builder = new ShadowBuilder())
                    {
                        RectangleF sbounds = img.DrawingBounds();

                        using (DGraphic g = builder.CreateGraphics(sbounds.Size))
                        {
                            g.Transform = e.Graphics.Transform;
                            g.TranslateTransform(-sbounds.X, -sbounds.Y);

                            // This sets the clip on the on-screen graphics, not the off-screen
                            // surface, so the shadow is composited within the shape.
                            if (hasInternalBound)
                                e.Graphics.Clip = boundsRegion;

                            if (img.DrawsFill)
                                g.FillRectangle(Brushes.Black, bounds);
                            if (img.DrawsStroke)
                                g.DrawRectangle(Pens.Black, bounds.X, bounds.Y, bounds.Width, bounds.Height);

                            if (_img == null)
                                g.FillRectangle(Brushes.Black, bounds);
                            else
                                g.DrawImage(_img, bounds);
                        }

                        NSShadow shadow = arg.ChoosenShadow;
                        builder.DrawShadow(e.Graphics, sbounds.Location,
                              shadow.ShadowOffset(), shadow.ShadowBlurRadius(),
                              shadow.ShadowColor());
                    }
                }
                if ((hasInternalBound))
                {
                    if (arg.DrawSelectionShadow)
                    {
                        float width;
                        if (arg.IsSelected)
                        {
                            width = img.DrawsStroke ? img.StrokeWidth + 10 : 12;
                        }
                        else
                        {
                            width = img.DrawsStroke ? img.StrokeWidth + 3 : 4;
                        }
                        // The selection ring follows the main graphic's outline and is drawn
                        // before the shape clip is applied, so it is not cut off by it.
                        using(GraphicsPath path = img.Branch.MainGraphic.GetGraphicsPath())
                        {
                            DrawSelectionIndicator(e.Graphics, arg.IsSelected, width, path);
                        }
                    }
                    e.Graphics.Clip = boundsRegion;
                }
                else if (arg.DrawSelectionShadow && DrawSelection())
                {
                    // Rectangle rings are 10 wide when selected and 2 otherwise.
                    float width = arg.IsSelected ? 10 : 2;
                    DrawSelectionIndicator(e.Graphics, arg.IsSelected, width, bounds);
                }
                if (img.DrawsFill)
                {
                    Brush b = DrawCache.GetBrush(img.InheritedFillColor());
                    e.Graphics.FillRectangle(b, bounds);
                }
                if (img.DrawsStroke)
                {
                    Pen p = DrawCache.GetPen(img.InheritedStrokeColor(), img.StrokeWidth);
                    e.Graphics.DrawRectangle(p, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                }

              
                // A missing image shows a white rectangle crossed with red diagonals, in place of
                // the picture.
                if (_img == null)
                {
                    e.Graphics.FillRectangle(Brushes.White, bounds);
                    e.Graphics.DrawRectangle(Pens.Red, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                    e.Graphics.DrawLine(Pens.Red, bounds.Location, new PointF(bounds.Right, bounds.Bottom));
                    e.Graphics.DrawLine(Pens.Red, new PointF(bounds.X, bounds.Bottom), new PointF(bounds.Right, bounds.Top));
                }
                else
                {
                    if (img.Branch != null && img.Branch.EnclosedImage == img)
                    {
                        DrawEnclosedImage(e.Graphics, bounds, _img, img.Branch.EnclosedImageLayoutMode);
                    }
                    else
                    {
                        e.Graphics.DrawImage(_img, bounds);

                        if (img.ReflectionRelativeHeight != 0)
                        {
                            // The reflection starts below the image plus the reflection offset,
                            // keeping the image's width and scaling the height by
                            // ReflectionRelativeHeight.
                            bounds.Y = bounds.Bottom + img.ReflectionOffset;
                            Image reflectedImg = img.ReflectionDrawingImage;
                            if (reflectedImg != null)
                            {
                                bounds.Height *= img.ReflectionRelativeHeight;

                                e.Graphics.DrawImage(reflectedImg, bounds);
                            }
                        }
                    }
                }
                if (boundsRegion != null)
                    boundsRegion.Dispose();
            }
            finally
            {
                e.Graphics.Clip = oldRegion;
            }
            if (arg.IsSelected && DrawSelection())
            {
                DrawHandles(e, img);
            }
        }

        /// <summary>
        /// Lays an enclosed image into its bounds: Fill covers them and crops the overflow, Stretch
        /// distorts to fit exactly, and Fit or any other mode zooms while keeping the aspect ratio.
        /// </summary>
        private void DrawEnclosedImage(System.Drawing.Graphics g, RectangleF bounds, System.Drawing.Image img, EnclosedImageLayoutMode mode)
        {
            switch (mode)
            {
                case EnclosedImageLayoutMode.Fill:
                    RectangleF shifter = bounds;
                    SizeF imageSize = new SizeF(img.Width, img.Height);
                    SizeF difference = shifter.Size - imageSize;

                    float ratioWidth = shifter.Width / imageSize.Width;
                    float ratioHeight = shifter.Height / imageSize.Height;

                    // The larger ratio is used so the image covers both dimensions; with bounds
                    // 200 x 100 and a 50 x 50 image, the ratios are 4 and 2, so the image becomes
                    // 200 x 200.
                    float operativeRatio = ratioWidth > ratioHeight ? ratioWidth : ratioHeight;

                    imageSize = new SizeF(imageSize.Width * operativeRatio, imageSize.Height * operativeRatio);
                    difference = shifter.Size - imageSize;

                    shifter.Size = imageSize;
                    // Centres the scaled image; in the example the difference is (0, -100), so the
                    // image moves 50 up and the overflow falls outside the shape clip.
                    shifter.Location += new SizeF(difference.Width / 2, difference.Height / 2);

                    g.DrawImage(img, shifter,
                        new RectangleF(new PointF(), new SizeF(img.Width, img.Height)), GraphicsUnit.Pixel);
                    break;
                case EnclosedImageLayoutMode.Stretch:
                    g.DrawImage(img, bounds);
                    break;
                case EnclosedImageLayoutMode.Fit:
                default:
                    MineTro.Utils.Drawing.Image.DrawSizedImage(g, img, bounds, PictureBoxSizeMode.Zoom);
                    break;
            }
        }

        /// <summary>
        /// Draws a link line only when it belongs to a branch, the map shows link lines, and
        /// neither end's branch is hidden. A selected line also shows dotted guides through its two
        /// intermediate points, filled arrow heads, and handles at those points.
        /// </summary>
        protected void DrawNMLinkLine(PaintEventArgs e, DrawGraphicArg arg, NMLinkLine ll)
        {
            if (ll.Branch == null)
                return;

            if (!ll.Branch.Map.ShowLinkLines)
                return;

            NMMapBranch branch = ll.StartGraphic.Branch;
            if (branch.IsHidden)
                return;

            branch = ll.EndGraphic.Branch;
            if (branch.IsHidden)
                return;

            PointF startPoint = ll.GetStartPoint();
            PointF endPoint = ll.GetEndPoint();

            // When an end point shares its X with the neighbouring intermediate point, that end
            // point is moved half a unit right before drawing.
            if (startPoint.X == ll.IntermediatePoint1.X)
                startPoint.X += 0.5f;

            if (endPoint.X == ll.IntermediatePoint2.X)
                endPoint.X += 0.5f;

            // The dotted guides are drawn before the line itself, so the line is painted over
            // them.
            if (arg.IsSelected && DrawSelection())
            {
                Pen p = DrawCache.GetPen(NMPreferences.Instance.KnobColor, System.Drawing.Drawing2D.DashStyle.Dot);
                e.Graphics.DrawLine(p, startPoint, ll.IntermediatePoint1);
                e.Graphics.DrawLine(p, ll.IntermediatePoint1, ll.IntermediatePoint2);
                e.Graphics.DrawLine(p, ll.IntermediatePoint2, endPoint);
            }

            DefaultDrawing(e, arg, ll);

            // Only filled arrow heads are drawn here: each is stroked and then filled in the
            // line's stroke colour.
            if ((ll.StartArrowStyle == LinkLineArrowStyle.Arrow) && ll.StartFilled)
            {
                using (GraphicsPath path = ll.CreateStartArrow())
                {
                    Color c = ll.InheritedStrokeColor();
                    Pen p = DrawCache.GetPen(c, ll.StrokeWidth);
                    e.Graphics.DrawPath(p, path);

                    Brush b = DrawCache.GetBrush(c);
                    e.Graphics.FillPath(b, path);
                }
            }
            if ((ll.EndArrowStyle == LinkLineArrowStyle.Arrow) && ll.EndFilled)
            {
                using (GraphicsPath path = ll.CreateEndArrow())
                {
                    Color c = ll.InheritedStrokeColor();
                    Pen p = DrawCache.GetPen(c, ll.StrokeWidth);
                    e.Graphics.DrawPath(p, path);

                    Brush b = DrawCache.GetBrush(c);
                    e.Graphics.FillPath(b, path);
                }
            }
                
            if (arg.IsSelected && DrawSelection())
            {
                DrawHandlesLinkLine(e, ll);
            }
        }
    }
}
