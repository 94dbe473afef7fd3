/*
 * Shows one gallery document as a pile of map thumbnails. Setting Loader or applying the template
 * runs LoadMap, which asks the loader for each map's thumbnail. Each callback records the map in
 * Maps, replaces the wait indicator or placeholder in imageContainer with the image, and then
 * re-lays the pile. UpdatePosition tilts the children at random angles when the pointer is away,
 * and on hover enlarges a single child or fans out several. GetCurrentThumnails turns Maps into
 * fresh framed copies for use elsewhere.
 */
using Artefact.Animation;
using MineTro.DocumentMetadata;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using static MineTro.Utils.Threading.MultiWorkerQueue;
using MineTro.Wpf;
using MineTro.Wpf.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace MineTro.MainApplication.MapGallery
{
    /// <summary>
    /// Interaction logic for MapGalleryItem.xaml
    /// </summary>
    [DoNotObfuscate]
    public partial class MapGalleryItem : UserControl
    {
        #region Inner Classes
        /// <summary>
        /// Pairs one map entry of the document with its loaded thumbnail; Thumbnail stays null when
        /// the loader delivered no image.
        /// </summary>
        public class MapInfo
        {
            public mapinfo Map { get; set; }
            public BitmapSource Thumbnail { get; set; }
        }
        #endregion

        #region Constants
        private const double ThumbnailGrowth = 0.3;
        #endregion

        #region Events
        public static RoutedEvent DoubleClickEvent = EventManager.RegisterRoutedEvent("DoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MapGalleryItem));

        /// <summary>
        /// Shared by every item; it supplies the at-rest tilt angles used in UpdatePosition.
        /// </summary>
        private static Random random = new Random();
        #endregion

        #region Properties

        /// <summary>
        /// Holds one at-rest angle per child of imageContainer, matched by index.
        /// </summary>
        List<double> rotations;

        /// <summary>
        /// Filled by the thumbnail callbacks: each entry goes in after the entries whose maps come
        /// earlier in DocumentInfo.map, so the list keeps document order.
        /// </summary>
        private NMList<MapInfo> maps = new NMList<MapInfo>();

        public NMList<MapInfo> Maps
        {
            get { return maps; }
        }

        private WorkItemInfo workItem;

        private FrameworkElement waitIndicator;

        public event EventHandler<GenericEventArgs<UIElement>> OnThumbLoaded;

        /// <summary>
        /// Every assignment runs LoadMap; while DocumentInfo is still unset that call does nothing,
        /// and OnApplyTemplate requests the thumbnails later.
        /// </summary>
        public static DependencyProperty LoaderProperty = DependencyProperty.Register("Loader", typeof(IGalleryMapLoader), typeof(MapGalleryItem), new PropertyMetadata(OnLoaderChanged));

        private static void OnLoaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapGalleryItem)d).LoadMap();
        }

        public IGalleryMapLoader Loader
        {
            get { return (IGalleryMapLoader)GetValue(LoaderProperty); }
            set { SetValue(LoaderProperty, value); }
        }

        #endregion

        #region Ctor
        public MapGalleryItem()
        {
            InitializeComponent();
            // Shown alone until the first thumbnail callback removes it.
            waitIndicator = new Viewbox() {Child = new WaitAnimationBox(), Height = 80, Width = 80};
            imageContainer.Children.Add(waitIndicator);
        }

        #endregion

        #region UI

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var info = DataContext as documentinfo;
            if (info == null) return;
            DocumentInfo = info;

            // Cleared before reloading, so applying the template again does not leave old entries
            // beside the new ones.
            Maps.Clear();
            LoadMap();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            UpdatePosition();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            UpdatePosition();
        }

        #endregion

        #region Data

        public documentinfo DocumentInfo { get; set; }

        private void LoadMap()
        {
            // Each missing piece ends the call quietly; a later Loader change or template
            // application starts it again.
            if (DocumentInfo == null) return;

            mapinfo[] mapsInfo = DocumentInfo.map;
            if (mapsInfo == null) return;

            if (Loader == null) return;
            for (int i = 0; i < mapsInfo.Length; i++)
            {
                var i1 = mapsInfo[i];
                // The callback looks the map up again in DocumentInfo.map and drops the result if
                // the map is no longer there.
                Loader.LoadThumbnail(i1, (info, src) =>
                {
                    int index = DocumentInfo.map.IndexOf(info);
                    if(index < 0) return;
                    MapInfo mapInfo = new MapInfo
                    {
                        Map = info
                    };
                    // The entry goes after every entry whose map comes earlier in the document.
                    // For example, if maps answer 2, 1, 0, map 1 goes in at 0 and map 0 at 0,
                    // giving 0, 1, 2.
                    int position = Maps.Count(m => DocumentInfo.map.IndexOf(m.Map) < index);
                    Maps.Insert(position, mapInfo);

                    // Only the first callback finds the indicator; clearing the field stops later
                    // callbacks from removing it again.
                    if(waitIndicator != null)
                    {
                        imageContainer.Children.Remove(waitIndicator);
                        waitIndicator = null;
                    }

                    Border child;
                    // A missing image shows the placeholder only when nothing else is present, so
                    // a later null never covers a loaded thumbnail.
                    if (src == null)
                    {
                        if(imageContainer.Children.Count == 0) child = NoThumb();
                        else return;
                    }
                    else
                    {
                        mapInfo.Thumbnail = src;
                        child = Thumb(src);
                        // Only the placeholder carries the "thumb" tag, so this removes it and
                        // keeps earlier thumbnails; ToArray snapshots the matches so the
                        // collection is not changed while it is being enumerated.
                        foreach (var c in imageContainer.Children.ToEnumerable().Where(BorderPredicate).ToArray()) imageContainer.Children.Remove(c);
                    }
                    child.NormalizeTransformGroup();
                    // The bottom-centre origin makes rotations fan around the bottom edge and
                    // makes scaling grow upward.
                    child.RenderTransformOrigin = new Point(.5, 1);
                    // A Grid draws index 0 first, so each new child sits beneath the ones already
                    // shown.
                    imageContainer.Children.Insert(0, child);
                    UpdatePosition();

                    // A standalone Image measured with unlimited space reports the bitmap's
                    // natural size in DesiredSize for OnThumbLoaded subscribers.
                    var dummy = new Image();
                    dummy.Source = src;
                    dummy.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    OnThumbLoaded.RaiseEvent(this, new GenericEventArgs<UIElement>(dummy));
                });
            }
        }

        private Border NoThumb()
        {
            Grid p = new Grid();
            p.Children.Add(new TextBlock
                               {
                                   Text = LocalizeStringExtension.Localize("thmbnl_label"),
                                   Margin = new Thickness(20),
                                   Foreground = Brushes.Black
                               });
            // Each side is half the container side times the square root of 2, less 2. A height of
            // 160 gives sqrt(80²·2) − 2 ≈ 111.1.
            var size = new Size()
                           {
                               Height = Math.Sqrt(Math.Pow(imageContainer.Height/2, 2)*2)-2,
                               Width = Math.Sqrt(Math.Pow(imageContainer.Width/2, 2)*2)-2
                           };
            return new Border() {Child = new Viewbox {Child= p}, Background=Brushes.LemonChiffon, BorderThickness=new Thickness(1), BorderBrush=Brushes.Black, Tag="thumb",Height = size.Height, Width=size.Width};
        }

        /// <summary>
        /// Builds new framed elements on every call, one per Maps entry in list order, including
        /// entries whose Thumbnail is null.
        /// </summary>
        public IEnumerable<UIElement> GetCurrentThumnails()
        {
            var l = new List<UIElement>();
            foreach (var m in Maps)
            {
                var i = FramedThumb(m.Thumbnail);
                l.Add(i);
            }
            return l;
        }

        private static UIElement FramedThumb(BitmapSource src)
        {
            var border = new Border()
                             {
                                 Child = new Image
                                             {
                                                 Source = src,
                                                 Margin = new Thickness(2)
                                             },
                                 BorderThickness = new Thickness(.5),
                                 BorderBrush = Brushes.Black,
                                 Background = Brushes.White
                             };
            // Measuring with unlimited space fills DesiredSize before the border is placed in any
            // visual tree.
            border.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return border;
        }

        private static bool BorderPredicate(UIElement s)
        {
            // Matches by Tag, which only NoThumb sets.
            return "thumb".Equals(((FrameworkElement) s).Tag);
        }

        private Border Thumb(BitmapSource src)
        {
            // The longer side becomes (shorter container side + 30)/√2 − 2 and the other side
            // keeps the aspect ratio. For a 160×160 container, h is 190 and the long side is about
            // 132.4, so a 300×200 bitmap becomes 132.4 wide and 88.2 tall.
            var h = Math.Min(imageContainer.Height, imageContainer.Width) + 30;
            Size s = new Size();
            if (src.Height > src.Width)
            {
                s.Height = Math.Sqrt(Math.Pow(h / 2, 2) * 2) - 2;
                s.Width = s.Height*src.Width/src.Height;
            }
            else
            {
                s.Width = Math.Sqrt(Math.Pow(h/2, 2)*2) - 2;
                s.Height = s.Width*src.Height/src.Width;
            }
            var img = new Image()
                          {
                              Stretch = (src.Width > s.Width) ? Stretch.Uniform : Stretch.None,
                              Height = s.Height-2,
                              Width = s.Width-2,
                              Source=src,
                              Margin = new Thickness(1)
                          };
            var border = new Border()
                             {
                                 Child = img,
                                 Background = null,
                                 Height = s.Height,
                                 Width = s.Width,
                                 Effect = new DropShadowEffect
                                              {
                                                  ShadowDepth = 2,
                                                  Opacity = .5
                                              }
                                             };
            return border;
        }

        private void UpdatePosition()
        {
            // The angles are rebuilt whenever the child count changes, so every angle is rerolled
            // when a thumbnail or placeholder comes or goes.
            if (rotations == null || rotations.Count != imageContainer.Children.Count)
            {
                rotations = new List<double>();
                // Each angle falls between −15 and 15.
                for (var i = 0; i < imageContainer.Children.Count; i++) rotations.Add(15 - random.NextDouble() * 30);
            }

            if (IsMouseOver)
            {
                // A lone child grows to 1.2 times its size over 0.3 s instead of fanning, because
                // the fan step divides by count − 1.
                if (imageContainer.Children.Count == 1)
                {
                    var p1 = (FrameworkElement)imageContainer.Children[0];
                    p1.ScaleTo(1.2, 1.2, .3, AnimationTransitions.CircEaseOut);
                }                
                else
                {
                    // The spread is 30 per extra child, capped at 80, and is handed out from −e/2
                    // in integer steps. Three children get −30, 0 and 30; four get −40, −14, 12
                    // and 38.
                    var e = Math.Min(80, 30*(imageContainer.Children.Count-1));
                    int s = -e/2;
                    foreach(FrameworkElement z in imageContainer.Children)
                    {
                        z.RotateTo(s, .3, AnimationTransitions.CircEaseOut);
                        s += e/(imageContainer.Children.Count-1);
                    }
                }
                
                return;
            }
            // Away from hover, every child scales back to 1 over half a second. All but the last
            // child take their stored angle, and the last, which is drawn on top, is set upright.
            int index = 0;
            foreach (FrameworkElement z in imageContainer.Children)
            {
                z.ScaleTo(1, 1, .5);
                if (z != imageContainer.Children[imageContainer.Children.Count - 1])
                    z.RotateTo(rotations[index], .3, AnimationTransitions.CircEaseOut);
                else z.RotateTo(0, .3, AnimationTransitions.CircEaseOut);
                index++;
            }
        }


        /// <summary>
        /// Fits the bitmap so its longer side equals w (200×100 with w = 100 gives 100×50). It
        /// draws a white frame with a 0.5 black outline, then insets the image 2 units inside that
        /// frame.
        /// </summary>
        private void DrawImg(DrawingContext context, BitmapImage img, double w)
        {
            Size s = new Size();
            if (img.Width > img.Height)
            {
                s.Width = w;
                s.Height = w * img.Height / img.Width;
            }
            else
            {
                s.Height = w;
                s.Width = w * img.Width / img.Height;
            }
            Point p = new Point((ActualWidth - s.Width) / 2, (ActualWidth - s.Height) / 2);
            var r = new Rect(p, s);
            context.DrawRectangle(Brushes.White, new Pen(Brushes.Black, .5), r);
            r.Inflate(-2, -2);
            context.DrawImage(img, r);
        }

        #endregion

        #region Events

        /// <summary>
        /// Marking the event handled cancels the tooltip when the document has no title.
        /// </summary>
        [DoNotObfuscate]
        private void container_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if(String.IsNullOrEmpty(DocumentInfo.title)) e.Handled = true;
        }
        #endregion
    }
}
