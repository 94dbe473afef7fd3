/*
 * Shows the document's non-hidden presentation slides as a scrollable grid of thumbnails, five per
 * row, where the mouse or arrow keys pick a slide to enlarge and Space, Return or a click selects
 * it. CreateLayoutGrid builds one Border per slide inside a Viewbox in a ScrollViewer, and
 * allSlides keeps the visible ones in row-major order, so keyboard moves are plain index
 * arithmetic. Hovering goes through EnterSlideHoverState and ExitSlideHoverState, which share
 * hoverSlide so that only one border is enlarged at a time. Vertical scrolling, whether from edge
 * zones polled by a timer, from bringing a hovered slide into view, or from a percentage, always
 * ends in TransitionToOffSet. That method eases the ScrollViewer offset through the getter and
 * setter the static constructor registers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Artefact.Animation;
using MineTro.Data;
using MineTro.Gui.View;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using Media = System.Windows.Media;
using Shapes = System.Windows.Shapes;
using System.Xml;
using System.Windows.Media.Effects;
using DocumentView = MineTro.Gui.View.DocumentView;

namespace MineTro.Gui.Presentation
{
    /// <summary>
    /// Display a grid with squares, one per slide. The current slide has a yellow effect using DropShadowEffect.
    /// </summary>
    public class PresentationSlideMatrix : Grid
    {
        #region Static Fields and Constants

        /// <summary>
        /// Animation ids under which the static constructor registers getter/setter pairs; AddEase
        /// calls must use the same strings.
        /// </summary>
        private const string SCROLL_SLIDE_MATRIX_ANIMATION_ID = "scroll_slide_matrix";
        private const string SCALE_MATRIX_ANIMATION_ID = "scale_matrix";
        private static readonly Color HIGHLIGHTED_SLIDE_COLOR;
        private static readonly Color LIMIT_SLIDE_COLOR;
        private static readonly System.Windows.Style RibbonScrollerStyle;
        /// <summary>
        /// Height of the gradient rectangles only; the mouse band that actually triggers scrolling
        /// is scrollingZoneSize.
        /// </summary>
        private const double SCROLLING_ZONE_HEIGHT = 30;


        #endregion

        #region Fields

        #region Properties

        private Document Document
        {
            get { return DocumentView.Document; }
        }

        private DocumentView DocumentView { get; set; }
        private int MaxSlidesXAxis { get; set; }

        #endregion

        /// <summary>
        /// Border currently enlarged by hover or keyboard, or null; read by ExitSlideHoverState and
        /// used as the start index for arrow-key moves.
        /// </summary>
        private Border hoverSlide;
        /// <summary>
        /// Scroll amount applied per timer tick, ramped toward the desired value in steps of 20 so
        /// edge scrolling speeds up and slows down smoothly.
        /// </summary>
        private double _currentScrollVelocity;
        /// <summary>
        /// Only borders that hold a real slide, in display order, so index plus or minus
        /// MaxSlidesXAxis is the slide directly below or above.
        /// </summary>
        private readonly List<Border> allSlides = new List<Border>();
        /// <summary>
        /// Recomputed in ArrangeOverride as half the arranged height; 200 only applies before the
        /// first arrange.
        /// </summary>
        private double SCROLL_SPEED =200;
        private double scrollingZoneSize = 55;
        private ScrollViewer slideMatrixScrollViewer;
        /// <summary>
        /// Ticks every 100 ms on a thread-pool thread while edge scrolling may be needed; enabled
        /// on mouse move.
        /// </summary>
        private readonly Timer mouseOutOfMatrixTimer = new Timer(100);
        private Rectangle rectangle_top;
        private Rectangle rectangle_bottom;
        private EaseObject currentEaseAnimationOnScrollViewer;
        /// <summary>
        /// Set by arrow keys so that mouse enter/leave events caused by the scrolled content do not
        /// steal the keyboard-chosen hover; cleared once the mouse really moves.
        /// </summary>
        private bool hasMouseMoved;
        /// <summary>
        /// Reference point for deciding whether the mouse moved more than one unit since the last
        /// key press.
        /// </summary>
        private Point lastMousePosition;

        #endregion

        #region Constructor

        /// <summary>
        /// PresentationSlideMatrix.
        /// </summary>
        public PresentationSlideMatrix(DocumentView documentView)
        {
            MaxSlidesXAxis = 5;
            this.DocumentView = documentView;
            // The ScrollViewer must exist before CreateLayoutGrid assigns its content, and
            // allSlides must be filled before GoToSlide picks a border.
            InitializeScrollViewer();
            CreateLayoutGrid();
            this.Background = new SolidColorBrush(Color.FromScRgb(0.6518f, 0, 0, 0));
            // FindIndex gives -1 when the current slide is not among the visible ones, and
            // GoToSlide then leaves nothing hovered.
            GoToSlide(DocumentView.Document.View.CurrentPresentationSlide == null ? 0 : allSlides.FindIndex(b => b.Tag == DocumentView.Document.View.CurrentPresentationSlide));
            Focusable = true;
            // Focus is requested again on Loaded, once the element is part of a window.
            Focus();
            FocusVisualStyle = null;
            Loaded += PresentationSlideMatrix_Loaded;
            // A click on a slide runs OnMouseUpSlide first; the event is not marked handled, so it
            // bubbles here and the toggle runs too.
            MouseUp += PresentationSlideMatrix_MouseUp;
            // The scrolling zones at the top and bottom scroll the matrix while the mouse is in them.
            InitializeSlideMatrix();
            mouseOutOfMatrixTimer.Elapsed += ScrollViewerTimer_Elapsed;
            // Stops the timer so it no longer posts scroll work after the matrix leaves the tree.
            Unloaded += (sender, e) => mouseOutOfMatrixTimer.Enabled = false;
        }

        #endregion

        private void PresentationSlideMatrix_MouseUp(object sender, MouseButtonEventArgs e)
        {
            PresentationCommands.ToggleSlideMatrix.Execute(null, null);
        }

        void PresentationSlideMatrix_Loaded(object sender, RoutedEventArgs e)
        {
            Focus();
        }

        #region Public methods

        /// <summary>
        /// Notify the manager that a key was pressed and wait to see if the user does some action.
        /// </summary>
        /// <param name="key">Key pressed</param>
        public void NotifyKeyPressed(Key key)
        {
            // Recorded before the keyboard move, so OnMouseMove can tell a real mouse movement
            // from layout changes.
            lastMousePosition = Mouse.GetPosition(this);
            switch (key)
            {
                // With no hover, IndexOf returns -1: Right goes to index 0, Down to index 4, and
                // Left and Up fall out of range and are ignored.
                case Key.Right:
                    hasMouseMoved = true;
                    GoToSlide(allSlides.IndexOf(hoverSlide) + 1);
                    break;
                case Key.Up:
                    hasMouseMoved = true;
                    GoToSlide(allSlides.IndexOf(hoverSlide) - MaxSlidesXAxis);
                    break;
                case Key.Down:
                    hasMouseMoved = true;
                    GoToSlide(allSlides.IndexOf(hoverSlide) + MaxSlidesXAxis);
                    break;
                case Key.Left:
                    hasMouseMoved = true;
                    GoToSlide(allSlides.IndexOf(hoverSlide) - 1);
                    break;
                case Key.Space:
                case Key.Return:
                    if (hoverSlide != null)
                    {
                        // The slide object stored in Tag is passed as the command parameter.
                        PresentationCommands.SelectPresentationSlide.Execute(hoverSlide.Tag, null);
                    }
                    break;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// GoToSlide.
        /// </summary>
        /// <param name="toIndex"> </param>
        private void GoToSlide(int toIndex)
        {
            // Out-of-range moves, such as Up on the first row or Right on the last slide, are
            // silently ignored.
            if (toIndex < 0 || toIndex >= allSlides.Count())
                return;

            EnterSlideHoverState(allSlides[toIndex]);
        }

        /// <summary>
        /// InitializeScrollViewer.
        /// </summary>
        private void InitializeScrollViewer()
        {
            var container = new Grid();
            container.ColumnDefinitions.Add(new ColumnDefinition());
            this.slideMatrixScrollViewer = new ScrollViewer()
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Visible,
                Margin = new Thickness(10),
                Focusable = false
            };
            container.Children.Add(slideMatrixScrollViewer);
            // The stream is opened and closed here; the style itself comes from the static field
            // loaded in the static constructor.
            var s = Application.GetResourceStream(new Uri("/Data/Brushes.xaml", UriKind.Relative));
            slideMatrixScrollViewer.Style = RibbonScrollerStyle;
            s.Stream.Close();
            this.Children.Add(container);
        }

        private void SetScrollViewerPerc(object sender, GenericEventArgs<double> e)
        {
            // Nothing to scroll when content fits, and this also avoids moving by a meaningless
            // amount.
            if (slideMatrixScrollViewer.ScrollableHeight == 0)
                return;

            // e.Value is a fraction of the scrollable range; for example ScrollableHeight 1200 and
            // 0.25 give offset 300, so from offset 100 the matrix eases down by 200.
            double desiredOffset = slideMatrixScrollViewer.ScrollableHeight * e.Value;
            TransitionToOffSet(desiredOffset - slideMatrixScrollViewer.VerticalOffset);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Scales both the hover band and speed with the control; an arranged height of 700
            // gives a 100-unit band and a full speed of 350.
            this.scrollingZoneSize = arrangeSize.Height / 7;
            this.SCROLL_SPEED = arrangeSize.Height / 2;

            return base.ArrangeOverride(arrangeSize);
        }

        /// <summary>
        /// Initialize the gradients of the scrolling zones.
        /// </summary>
        private void InitializeSlideMatrix()
        {
            // Both stops use the same color with alpha 136 and 0, so each rectangle fades from
            // tinted to transparent toward the middle.
            Color limitSlidesColor = ColorWithAlpha(LIMIT_SLIDE_COLOR,(byte) 136);
            Color highlightedSlidesColor = ColorWithAlpha(LIMIT_SLIDE_COLOR, (byte)0);
            // At 90 degrees the gradient runs top to bottom, so the top rectangle is strongest at
            // its top edge; the bottom one reverses the stop offsets.
            rectangle_top = new Rectangle()
            {
                Visibility = Visibility.Hidden,
                Height = SCROLLING_ZONE_HEIGHT,
                Fill = new LinearGradientBrush(new GradientStopCollection(){new GradientStop(limitSlidesColor,0), new GradientStop(highlightedSlidesColor,1)}, 90d),
                VerticalAlignment = VerticalAlignment.Top
            };
            this.Children.Add(rectangle_top);

            rectangle_bottom = new Rectangle()
            {
                Visibility = Visibility.Hidden,
                Height = SCROLLING_ZONE_HEIGHT,
                Fill = new LinearGradientBrush(new GradientStopCollection(){new GradientStop(limitSlidesColor,1), new GradientStop(highlightedSlidesColor,0)}, 90d), 
                VerticalAlignment = VerticalAlignment.Bottom
            };
            this.Children.Add(rectangle_bottom);
        }

        /// <summary>
        /// Color is a struct, so only the local copy is changed and the caller's value keeps its
        /// alpha.
        /// </summary>
        private Color ColorWithAlpha(Color color, byte alpha)
        {
            color.A = alpha;
            return color;
        }

        /// <summary>
        /// Keeps each stop's own alpha and replaces only its RGB with that of alphaColor,
        /// preserving the fade shape while recoloring.
        /// </summary>
        private void ChangeAlphaOnGradientBrush(LinearGradientBrush brush, Color alphaColor)
        {
            foreach (var gradientStop in brush.GradientStops)
            {
                Color color = alphaColor;
                color.A = gradientStop.Color.A;
                gradientStop.Color = color;
            }
        }

        private void ScrollViewerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer fires off the UI thread, so all reads of mouse and layout and all changes
            // are posted to the dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    double desiredVelocity = 0;
                    if (this.IsMouseOver)
                    {
                        Point nowMousePosition = Mouse.GetPosition(this);
                        if (nowMousePosition.Y < scrollingZoneSize)
                        {
                            rectangle_top.Visibility = Visibility.Visible;
                            // p grows from 0 at the band's inner edge to 1 at the control's edge;
                            // with a band of 100 and y = 25, p = 0.75 and speed 350 gives -262.5.
                            double p = 1d - (nowMousePosition.Y / scrollingZoneSize);
                            desiredVelocity = -p * SCROLL_SPEED;
                        }
                        else if (nowMousePosition.Y > ActualHeight - scrollingZoneSize)
                        {
                            rectangle_bottom.Visibility = Visibility.Visible;
                            double p = 1d - ((ActualHeight - nowMousePosition.Y) / scrollingZoneSize);
                            desiredVelocity = p * SCROLL_SPEED;
                        }
                        else
                        {
                            // The timer turns itself off only once the mouse is in the middle and
                            // the previous scroll has fully decayed; outside the control
                            // desiredVelocity stays 0 and the timer keeps running.
                            if (_currentScrollVelocity == 0)
                            {
                                mouseOutOfMatrixTimer.Enabled = false;
                            }
                            rectangle_top.Visibility = Visibility.Hidden;
                            rectangle_bottom.Visibility = Visibility.Hidden;

                            desiredVelocity = 0;
                        }
                    }

                    // Velocity approaches the target by at most 20 per tick; reaching -262.5 from
                    // rest takes 14 ticks, the last one clamped.
                    if (_currentScrollVelocity < desiredVelocity)
                    {
                        _currentScrollVelocity += 20;
                        if (_currentScrollVelocity > desiredVelocity)
                        {
                            _currentScrollVelocity = desiredVelocity; // sets max speed
                        }
                    }
                    else if (_currentScrollVelocity > desiredVelocity)
                    {
                        _currentScrollVelocity -= 20;
                        if (_currentScrollVelocity < desiredVelocity)
                        {
                            _currentScrollVelocity = desiredVelocity;
                        }
                    }
                    // Each tick restarts the 0.4 s ease relative to the current offset, so
                    // consecutive ticks chain into continuous scrolling.
                    TransitionToOffSet(_currentScrollVelocity);
                }), null);
        }

        private void TransitionToOffSet(double amountToMove)
        {
            // Stopping the running ease first keeps two animations from writing the same offset at
            // once.
            if (currentEaseAnimationOnScrollViewer != null)
            {
                currentEaseAnimationOnScrollViewer.Stop();
                currentEaseAnimationOnScrollViewer = null;
            }
            this.currentEaseAnimationOnScrollViewer = ArtefactAnimator.AddEase(this, SCROLL_SLIDE_MATRIX_ANIMATION_ID, this.slideMatrixScrollViewer.VerticalOffset + amountToMove, 0.4d);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Any movement re-arms edge scrolling; the timer decides whether the mouse is actually
            // in a band.
            mouseOutOfMatrixTimer.Enabled = true;
            Point newMousePosition = e.GetPosition(this);
            if (hasMouseMoved)
            {
                Vector diff = newMousePosition - lastMousePosition;
                // Moves of one unit or less update the reference point instead, so tiny jitter
                // never clears the keyboard mode.
                if (diff.Length > 1)
                {
                    hasMouseMoved = false;
                }
                else
                {
                    lastMousePosition = newMousePosition;
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree and returns true at the first ScrollBar, including child
        /// itself; returns false on reaching this control or the root.
        /// </summary>
        private bool ActIsChildOf(DependencyObject child)
        {
            var sb = child as ScrollBar;
            if (sb != null)
            {
                return true;
            }

            DependencyObject parent = VisualTreeHelper.GetParent(child);
            if (child == this || parent == null)
                return false;

            return ActIsChildOf(parent);
        }


        private void CreateLayoutGrid()
        {
            // Hidden slides get no cell at all, so grid positions and allSlides indices count
            // visible slides only.
            MineTro.Data.PresentationSlide[] slides = (from n in Document.PresentationSlides where n.IsHidden == false select n).ToArray();

            var grid = new Grid();
            for (int p = 0; p < MaxSlidesXAxis; p++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            }
            for (int p = 0; p < (int) Math.Ceiling(slides.Count() / (double) MaxSlidesXAxis); p++)
            {
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            }

            var row = 0;
            var col = 0;
            // The loop goes past the last slide, adding hidden placeholders with a null Tag until
            // row exceeds ceil(count / 5); 7 slides give 15 borders, 7 of them visible.
            for (int i = 0; row <=(int) Math.Ceiling((double) slides.Length/(double) MaxSlidesXAxis); i++)
            {
                MineTro.Data.PresentationSlide slide = null;
                if (i < slides.Length)
                    slide = slides[i];
                bool isCurrentSlide = slide == DocumentView.Document.View.CurrentPresentationSlide && slide != null;

                // The brown background shows until a thumbnail arrives; the scale transform is
                // centered so hover growth expands evenly around the middle.
                var border = new Border
                {
                    Tag = slide,
                    Focusable = false,
                    Background = new SolidColorBrush(Color.FromRgb(104, 81, 54)),
                    Width = SnapshotRender.RecommendedSnapshotWidth,
                    Height = SnapshotRender.RecommendedSnapshotHeight,
                    RenderTransform = new ScaleTransform(){CenterX = (SnapshotRender.RecommendedSnapshotWidth/2), CenterY = (SnapshotRender.RecommendedSnapshotHeight/2) },
                    Visibility = (slide == null ? Visibility.Hidden : Visibility.Visible), 
                };

                if (isCurrentSlide)
                {
                    // Marks the document's current slide with the lemon glow until hover replaces
                    // the effect.
                    border.Effect = HighlightSlideEffect();
                }

                border.MouseEnter += OnMouseEnterSlide;
                border.MouseLeave += OnMouseLeaveSlide;
                border.MouseUp += OnMouseUpSlide;
                border.Margin = new Thickness(50);
                grid.Children.Add(border);
                if (slide != null)
                {
                    allSlides.Add(border);
                }

                Grid.SetRow(border, row);
                Grid.SetColumn(border, col);

                if (slide != null)
                {
                    GenerateItemPreview(border, slide);
                }


                // Row-major fill: after the fifth column the column resets and the row advances.
                if (col >= MaxSlidesXAxis - 1)
                {
                    col = 0;
                    row++;
                }
                else
                {
                    col++;
                }
            }

            StackPanel container = new StackPanel();
            container.Children.Add(grid);

            // The Viewbox scales the whole grid uniformly to the available width, so thumbnail
            // size follows the window.
            Viewbox viewbox = new Viewbox { Child = container, Stretch = Stretch.Uniform };
            this.slideMatrixScrollViewer.Content = viewbox;
        }

        /// <summary>
        /// MouseUp.
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> </param>
        private void OnMouseUpSlide(object sender, MouseButtonEventArgs e)
        {
            Border b = (Border)sender;
            MineTro.Data.PresentationSlide slide = b.Tag as MineTro.Data.PresentationSlide;

            // Set selected slide
            PresentationCommands.SelectPresentationSlide.Execute(slide, null);
        }

        /// <summary>
        /// GenerateLayoutItemPreview.
        /// </summary>
        /// <param name="border"> </param>
        /// <param name="newSlide"> </param>
        private void GenerateItemPreview(Border border, MineTro.Data.PresentationSlide newSlide)
        {
            // The welcome slide is rendered synchronously as an intro snapshot; all other slides
            // are requested from the image manager.
            if (newSlide == Document.WelcomeScreenSlide)
            {
                UIElement item = PresentationSlide.CreateIntroSnapshot(DocumentView.Document, SnapshotRender.RecommendedSnapshotWidth, SnapshotRender.RecommendedSnapshotHeight, false);
                border.Child = item;
            }
            else
            {
                // The image arrives through a callback that hands the work to the UI dispatcher
                // before touching the border, and the background turns white once the image is
                // shown.
                DocumentView.PresentationSlideImagesManager.RequireSlideImage(newSlide, false,(bitmapSource, fileSize)=>
                                                                                      Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        Image image = new Image { Source = bitmapSource, Focusable = false };
                            RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
                            border.Child = image;
                        border.Background = System.Windows.Media.Brushes.White;
                    }), null));
            }
        }

        /// <summary>
        /// OnMouseLeave.
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> </param>
        private void OnMouseLeaveSlide(object sender, MouseEventArgs e)
        {
            // Ignored while the keyboard drives the hover or when the window cursor is hidden.
            if (hasMouseMoved) return;
            var window = Window.GetWindow(this);
            if (window == null)
                return;
            if (window.Cursor == Cursors.None)
                return;



            Border b = (Border)sender;
            // Leaving a border other than the hovered one changes nothing, since entering the new
            // one already moved the hover.
            if (this.hoverSlide == b)
            {
                ExitSlideHoverState();
            }
        }

        private void ExitSlideHoverState()
        {
            if (hoverSlide == null)
                return;
            ScaleTransform last = (ScaleTransform)hoverSlide.RenderTransform;
            MineTro.Data.PresentationSlide hoverSlideTag = hoverSlide.Tag as MineTro.Data.PresentationSlide;
            // Restores the current-slide glow rather than just removing the hover glow.
            if (DocumentView.Document.View.CurrentPresentationSlide == hoverSlideTag)
            {
                hoverSlide.Effect = HighlightSlideEffect();
            }
            else
            {
                hoverSlide.Effect = null;
            }
            // Eases the scale back to 1 over 0.3 s; hoverSlide is cleared so the next enter starts
            // clean.
            ArtefactAnimator.AddEase(last, SCALE_MATRIX_ANIMATION_ID, 1, 0.3);
            hoverSlide = null;
        }

        private DropShadowEffect HighlightSlideEffect()
        {
            // A new instance per call, so each border owns its own effect; zero depth centers the
            // glow as a halo.
            DropShadowEffect currentSlideEffect = new DropShadowEffect(){Color = Colors.LemonChiffon};
            
            
            currentSlideEffect.ShadowDepth = 0;
            currentSlideEffect.BlurRadius = 80;
            return currentSlideEffect;
        }

        /// <summary>
        /// OnMouseEnter.
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> </param>
        private void OnMouseEnterSlide(object sender, MouseEventArgs e)
        {
            // Same guards as OnMouseLeaveSlide, so scrolled content moving under a still mouse
            // does not override keyboard selection.
            if (hasMouseMoved) return;
            var window = Window.GetWindow(this);
            if (window.Cursor == Cursors.None)
                return;

            Border b = (Border)sender;
            EnterSlideHoverState(b);
        }

        private void EnterSlideHoverState(Border border)
        {
            // Shrinks and restores the previous border first, so only one slide is ever enlarged.
            ExitSlideHoverState();

            ScaleTransform scaleTransform = (ScaleTransform)border.RenderTransform;
            border.Effect = new DropShadowEffect { Color = Colors.White, ShadowDepth = 0, BlurRadius = 80 };
            // Grows to 1.1 over 0.5 s through the SCALE_MATRIX id, whose setter changes ScaleX and
            // ScaleY together.
            ArtefactAnimator.AddEase(scaleTransform, SCALE_MATRIX_ANIMATION_ID, 1.1, 0.5, AnimationTransitions.SineEaseOut);
            hoverSlide = border;
            ScrollToSlide(border);
        }

        private void ScrollToSlide(Border border)
        {
            // Top and bottom edges in viewport coordinates; negative Y means above the visible
            // area.
            Point localPosition = border.TranslatePoint(new Point(0, 0), slideMatrixScrollViewer);
            Point localPositionBottom = border.TranslatePoint(new Point(0, border.ActualHeight), slideMatrixScrollViewer);

            const double extraMargin = 20;
            // For example, a top at -35 scrolls by -55, and a bottom at 620 in a 600-high viewport
            // scrolls by 40, both leaving a 20-unit gap.
            if (localPosition.Y < 0)
            {
                TransitionToOffSet(localPosition.Y - extraMargin);
            }
            else if (localPositionBottom.Y > slideMatrixScrollViewer.ActualHeight)
            {
                TransitionToOffSet(localPositionBottom.Y - slideMatrixScrollViewer.ActualHeight + extraMargin);
            }
        }
        
        /// <summary>
        /// Supplies the animation's start value: the current vertical offset.
        /// </summary>
        private static object GetterScrollScrollViewer(object view, GetterSetterData animInfo)
        {
            return ((PresentationSlideMatrix) view).slideMatrixScrollViewer.VerticalOffset;
        }

        private static void SetterScrollScrollViewer(object view, GetterSetterData animInfo, double perc)
        {
            var presView = ((PresentationSlideMatrix)view);
            double startOffSet = (double) animInfo.ValueStart;
            double endOffset = (double) animInfo.ValueEnd;
            // Interpolates between the start and target offsets for progress perc and applies the
            // result directly to the ScrollViewer.
            double currentOffSet = EaseHelper.EaseValue(startOffSet, endOffset, perc);
            presView.slideMatrixScrollViewer.ScrollToVerticalOffset(currentOffSet);
        }
        private static object GetterMatrixScale(object view, GetterSetterData animInfo)
        {
            // Only ScaleX is read, which matches ScaleY since the setter always writes both.
            return ((ScaleTransform)view).ScaleX;
        }

        private static void SetterMatrixScale(object view, GetterSetterData animInfo, double perc)
        {
            var scale = ((ScaleTransform)view);
            double startScale = (double)animInfo.ValueStart;
            double endScale = (double)animInfo.ValueEnd;
            double currentScale = EaseHelper.EaseValue(startScale, endScale, perc);
            scale.ScaleX = scale.ScaleY = currentScale;
        }
        #endregion

        /// <summary>
        /// Runs before any instance exists, so the animation ids are registered before the first
        /// AddEase and the scroller style is ready for InitializeScrollViewer.
        /// </summary>
        static PresentationSlideMatrix()
        {
            HIGHLIGHTED_SLIDE_COLOR = Color.FromRgb(73, 173, 255);
            LIMIT_SLIDE_COLOR = Color.FromRgb(255, 199, 132);
            AnimationTypes.RegisterGetterSetter(SCROLL_SLIDE_MATRIX_ANIMATION_ID, new GetterSetter { Getter = GetterScrollScrollViewer, Setter = SetterScrollScrollViewer });
            AnimationTypes.RegisterGetterSetter(SCALE_MATRIX_ANIMATION_ID, new GetterSetter() { Getter = GetterMatrixScale, Setter = SetterMatrixScale});
            var brushesStream = Application.GetResourceStream(new Uri("/Data/Brushes.xaml", UriKind.Relative));
            ResourceDictionary brushes = XamlReader.Load(XmlReader.Create(brushesStream.Stream)) as ResourceDictionary;
            // The `as` casts yield null if the dictionary or key does not match, and the
            // ScrollViewer then gets a null style.
            RibbonScrollerStyle = brushes["ribbonScrollViewerButton"] as System.Windows.Style;
            brushesStream.Stream.Close();
        }
    }
}
