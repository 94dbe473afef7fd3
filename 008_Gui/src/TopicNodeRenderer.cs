/*
 * A WPF decorator that gives its single child the top half of a double-height slot and, in its own
 * OnRender, draws effects for a topic node: a mirrored fading reflection, a blurred tinted shadow
 * and a highlight glow. Bind hooks view model and style events, and those handlers drop the cached
 * reflection and shadow bitmaps so the next render rebuilds them. While the shape model asks for
 * immediate updates, repeated renders are deferred through a 500 ms timer that invalidates
 * rendering again when it fires. Dispose removes the same handlers and stops the timer, so Bind
 * must have run first.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using MineTro;
using MineTro.Common;
using MineTro.Controller;
using MineTro.Data;
using MineTro.Data.Styles;
using MineTro.Extensibility;
using MineTro.Gui.ViewModel;
using MineTro.Gui.ViewModel.Shapes;
using MineTro.Utils;
using MineTro.Utils.Drawing;
using MineTro.Wpf;
using ColorHelper = MineTro.Utils.Drawing.ColorHelper;
using Image = System.Drawing.Image;

internal class TopicNodeRenderer : Decorator, IDisposable
{
    /// <summary>
    /// Null until Bind; OnRender draws nothing while it is null.
    /// </summary>
    TopicNodeViewModel _usedTopicNodeViewModel;
    INodeVisual _viewPresenter;

    DispatcherTimer _timer;
    /// <summary>
    /// Set by the timer tick so the next OnRender skips the deferral check and draws the effects.
    /// </summary>
    bool _timerInvoked;
    /// <summary>
    /// Cached reflection bitmap; null means CreateReflectionImage rebuilds it on the next render.
    /// The bounds field holds where it is placed in local coordinates.
    /// </summary>
    RenderTargetBitmap _reflectionImage;
    Rect _reflectionImageBounds;
    /// <summary>
    /// True once the glow has been drawn during the current highlight; while false, the next glow
    /// fades in.
    /// </summary>
    bool _drawGlow;
    /// <summary>
    /// Cached tinted shadow; its top-left placement is kept in the offset field, which sits
    /// blurAmount units up and left of the content.
    /// </summary>
    BitmapImage _shadowImage;
    Point _shadowImageOffsetVector;

    public TopicNodeRenderer()
    {
        // ContextIdle priority lets the tick run after the dispatcher's busier work; restarting
        // the timer pushes the tick back a further 500 ms.
        _timer = new DispatcherTimer(DispatcherPriority.ContextIdle)
        {
            Interval = TimeSpan.FromMilliseconds(500)
        };

        _timer.Tick += TimerTick;
    }

    void TimerTick(object sender, EventArgs e)
    {
        _timerInvoked = true;
        RenderingHelper.InvalidateRender(this);
    }

    /// <summary>
    /// Every subscription made here is removed in Dispose, so a new one needs a matching removal
    /// there.
    /// </summary>
    public void Bind(TopicNodeViewModel model, INodeVisual viewPresenter)
    {
        _usedTopicNodeViewModel = model;
        _viewPresenter = viewPresenter;
        _usedTopicNodeViewModel.ColorChanged += ModelColorChanged;
        _usedTopicNodeViewModel.LayoutInvalid += ModelLayoutInvalid;
        _usedTopicNodeViewModel.TopicShapeModel.VisualChanged += TopicShapeModelVisualChanged;

        _usedTopicNodeViewModel.TopicNode.PreviewIsSelectedChanged += TopicShapeModelVisualChanged;

        // RenderInvalid is only hooked for boundary nodes; Dispose repeats the IsBoundary check to
        // unhook it.
        if (_usedTopicNodeViewModel.TopicNode.IsBoundary)
            ((ShapeBase)_usedTopicNodeViewModel.TopicShapeModel).RenderInvalid += TopicShapeModelVisualChanged;

        _usedTopicNodeViewModel.TopicNode.View.TopicNodeStyle.EffectStyle.Shadow.AttachedPropertyChanged += Shadow_AttachedPropertyChanged;
        _usedTopicNodeViewModel.TopicNode.View.TopicNodeStyle.EffectStyle.Reflection.AttachedPropertyChanged += Reflection_AttachedPropertyChanged;
    }

    /// <summary>
    /// Only the matching cache is cleared and no render is requested, so the new reflection appears
    /// on the next render.
    /// </summary>
    void Reflection_AttachedPropertyChanged(object sender, AttachedPropertyChangedEventArgs e)
    {
        _reflectionImage = null;
    }

    void Shadow_AttachedPropertyChanged(object sender, AttachedPropertyChangedEventArgs e)
    {
        _shadowImage = null;
    }

    void TopicShapeModelVisualChanged(object sender, EventArgs e)
    {
        _reflectionImage = null;
        _shadowImage = null;
    }

    void ModelLayoutInvalid(object sender, EventArgs e)
    {
        _shadowImage = null;
        _reflectionImage = null;
    }

    /// <summary>
    /// Unlike the other handlers, a colour change also requests a render at once, because both
    /// cached images carry the old colours.
    /// </summary>
    void ModelColorChanged(object sender, EventArgs e)
    {
        RenderTargetBitmap im = null;
        _reflectionImage = im;
        _shadowImage = null;
        RenderingHelper.InvalidateRender(this);
    }

    /// <summary>
    /// Reports twice the child's height to reserve space below it for the reflection, e.g. a 120x40
    /// child yields 120x80.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        if (this.Child == null)
            return new Size(0, 0);

        this.Child.Measure(constraint);
        Size mm = Child.DesiredSize;

        return new Size(mm.Width, Child.DesiredSize.Height * 2);
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        if (this.Child == null)
            return new Size(0, 0);

        // The child gets only the top half; the lower half is left for the reflection drawn in
        // OnRender.
        this.Child.Arrange(new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height / 2));

        return arrangeBounds;
    }

    /// <summary>
    /// Content drawn here lies beneath the child in WPF, so every effect appears behind the node.
    /// Order is reflection, shadow, then glow.
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        if (_usedTopicNodeViewModel == null)
            return;

        // Effects are skipped while a flexible line animates its geometry.
        if (_viewPresenter is FlexibleLineNodeDecorator &&
            ((FlexibleLineNodeDecorator)_viewPresenter).HasAnimatedGeometry)
            return;

        System.Windows.Media.Geometry geometry = _usedTopicNodeViewModel.TopicShapeModel.Geometry;

        // Deferral: if the last full render also saw UpdateImmediately and the timer has not
        // fired, the timer is restarted and nothing is drawn in this pass. Trace: first render
        // draws and sets _updated; the next render defers; the tick sets _timerInvoked and the
        // render after it draws.
        if (!_timerInvoked && _usedTopicNodeViewModel.TopicShapeModel.UpdateImmediately && _updated)
        {
            _timer.IsEnabled = false;
            _timer.IsEnabled = true;

            return;
        }
        _updated = _usedTopicNodeViewModel.TopicShapeModel.UpdateImmediately;

        // Timer state is reset only after a full render, so the next burst of updates starts a
        // fresh deferral.
        _timer.IsEnabled = false;
        _timerInvoked = false;

        // Line-shaped topics never get a reflection.
        if (_usedTopicNodeViewModel.TopicNode.View.TopicNodeStyle.EffectStyle.Reflection.DrawReflection &&
            _usedTopicNodeViewModel.TopicNode.View.TopicNodeStyle.ShapeStyle.TopicShapeStyle.ShapeType != ShapeType.Line)
            DrawReflection(drawingContext, _usedTopicNodeViewModel.TopicNode.View.TopicNodeStyle.EffectStyle.Reflection);

        // Line-shaped topics lose their shadow only while being edited.
        if (_usedTopicNodeViewModel.TopicNode.View.TopicNodeStyle.EffectStyle.Shadow.DrawShadow)
            if (!(_usedTopicNodeViewModel.TopicNode.View.TopicNodeStyle.ShapeStyle.TopicShapeStyle.ShapeType == ShapeType.Line &&
               _usedTopicNodeViewModel.TopicNode.View.IsEditing))
        DrawShadow(drawingContext);

        if (_usedTopicNodeViewModel.TopicNode.IsHighlighted)
        {
            DrawGlow(drawingContext, _usedTopicNodeViewModel.TopicShapeModel.GetClosedGemetry());
        }
        else
        {
            // Resetting the flag makes the next highlight fade in again.
            _drawGlow = false;
        }
    }

    /// <summary>
    /// Remembers UpdateImmediately from the last full render, for the deferral check.
    /// </summary>
    bool _updated;

    private void DrawReflection(DrawingContext dc, ReflectionStyle style)
    {
        // The bitmap's Width and Height are in device-independent units, so it is drawn at its
        // recorded bounds size even though it holds twice the pixels.
        if (_reflectionImage != null)
            dc.DrawImage(_reflectionImage, new Rect(_reflectionImageBounds.X, _reflectionImageBounds.Y,
                                                    _reflectionImage.Width, _reflectionImage.Height));
        else
        {
            CreateReflectionImage(style);
            if (_reflectionImage != null)
                dc.DrawImage(_reflectionImage, new Rect(_reflectionImageBounds.X, _reflectionImageBounds.Y,
                                                        _reflectionImage.Width, _reflectionImage.Height));
        }
    }

    /// <summary>
    /// Records the reflection into a DrawingVisual, shifts it so the bounds' top-left lands at the
    /// origin, and rasterizes at twice the system DPI. Example: 100x60 bounds at 96 DPI gives 192
    /// DPI and a 200x120 pixel bitmap, which is still 100x60 units.
    /// </summary>
    void CreateReflectionImage(ReflectionStyle style)
    {
        Rect bounds;
        DrawingVisual reflectionVisual = new DrawingVisual();

        using (DrawingContext sdc = reflectionVisual.RenderOpen())
            CalculateReflectionBounds(sdc, style, out bounds);

        reflectionVisual.Transform = new TranslateTransform(-bounds.X, -bounds.Y);
        double dx = DpiHelper.SystemDpiX * 2;
        double dy = DpiHelper.SystemDpiY * 2;

        Size size = new Size((bounds.Width / 96 * dx),
                               (bounds.Height / 96 * dy));

        RenderTargetBitmap renBmp = new RenderTargetBitmap((int) size.Width, (int) size.Height, dx, dy,
                                                           PixelFormats.Pbgra32);
        renBmp.Render(reflectionVisual);
        RenderOptions.SetBitmapScalingMode(renBmp, BitmapScalingMode.HighQuality);
        // Freezing lets the same bitmap be drawn on later renders until a handler clears it.
        renBmp.Freeze();

        _reflectionImage = renBmp;
        _reflectionImageBounds = bounds;
    }

    private void CalculateReflectionBounds(DrawingContext dc, ReflectionStyle style, out Rect bounds)
    {
        // The node rectangle is the union of the hit-test and geometry bounds, widened by half the
        // outline pen because a stroke is centred on the outline, then rounded up.
        Rect hitTestRect = _usedTopicNodeViewModel.HitTestRect;

        Rect geometryBounds = _usedTopicNodeViewModel.TopicShapeModel.Geometry.Bounds;
        hitTestRect.Union(geometryBounds);
        if (_usedTopicNodeViewModel.OutlinePen != null)
            hitTestRect.Inflate(_usedTopicNodeViewModel.OutlinePen.Thickness / 2, _usedTopicNodeViewModel.OutlinePen.Thickness / 2);
        hitTestRect.Height = Math.Ceiling(hitTestRect.Height);
        hitTestRect.Width = Math.Ceiling(hitTestRect.Width);

        // The vertical mask runs from opaque at the top to transparent at style.Height, a fraction
        // of the reflected rectangle; e.g. 0.5 fades out halfway down.
        var opacityMask = new LinearGradientBrush();
        opacityMask.StartPoint = new Point(0, 0);
        opacityMask.EndPoint = new Point(0, 1);
        opacityMask.GradientStops.Add(new GradientStop(Colors.Black, 0));
        opacityMask.GradientStops.Add(new GradientStop(Colors.Transparent, style.Height));
        opacityMask.Freeze();

        var b = new VisualBrush();
        b.Stretch = Stretch.None;
        b.TileMode = TileMode.None;

        // Scaling y by -1 and then shifting by 1 maps y to 1-y inside the brush's unit box,
        // mirroring the presenter upside down.
        var group = new TransformGroup();
        group.Children.Add(new ScaleTransform(1, -1));
        group.Children.Add(new TranslateTransform(0, 1));
        b.RelativeTransform = group;
        b.Visual = _viewPresenter.RenderTarget;

        dc.PushOpacity(style.Opacity);
        dc.PushOpacityMask(opacityMask);
        Rect refLectionBounds = hitTestRect;
        // The copy moves down by its own height plus style.Offset, e.g. y=0 and height 40 with
        // offset 5 gives y=45.
        refLectionBounds.Offset(0, (refLectionBounds.Height) + style.Offset);
        dc.DrawRectangle(b, null, refLectionBounds);
        // The two pops undo the mask and the opacity, in reverse order.
        dc.Pop();
        dc.Pop();

        bounds = refLectionBounds;

        // The bounds span both the node and its reflection, so the translated bitmap starts at the
        // node's top.
        bounds.Union(hitTestRect);
    }

    /// <summary>
    /// Picks lawn green or dark red, whichever has the HspColor P value farthest from the averaged
    /// background. OrderBy sorts by ascending distance, so Last takes the largest; on a tie the
    /// stable sort leaves red last.
    /// </summary>
    protected SolidColorBrush GetGlowBrush()
    {
        var pens = new[] { Brushes.LawnGreen, new SolidColorBrush(Color.FromRgb(200, 0, 0)) };
        var brush = _usedTopicNodeViewModel.AverageBackgroundColorExcludingSelf;
        Func<Color, double> getIntensity = c => HspColor.FromRGB(c.ScR, c.ScG, c.ScB).P;
        var intensity = getIntensity(brush);
        return pens.OrderBy(b => Math.Abs(getIntensity(b.Color) - intensity)).Last();
    }

    /// <summary>
    /// Strokes the outline with a 5-wide pen, box-blurs it, rasterizes it at system DPI and draws
    /// it clipped to the area outside the shape.
    /// </summary>
    protected virtual void DrawGlow(DrawingContext dc, System.Windows.Media.Geometry geometry)
    {
        if (!IsWithinGlowAreaLimit(geometry))
            return;

        SolidColorBrush lightBrush = GetGlowBrush();

        Pen highlightPen = new Pen(lightBrush, 5)
                           {
                               EndLineCap = PenLineCap.Flat,
                               LineJoin = PenLineJoin.Round
                           };

        RectangleGeometry rectangle = new RectangleGeometry(geometry.Bounds.GetInflated(10));
        rectangle.Freeze();

        // The clip is the rectangle from GetInflated(10) minus the shape, so the glow shows only
        // outside the shape.
        CombinedGeometry clip = new CombinedGeometry(GeometryCombineMode.Exclude, rectangle, geometry);
        clip.Freeze();

        dc.PushClip(clip);

        try
        {
            DrawingVisual glowVisual = new DrawingVisual {Effect = new BlurEffect {Radius = 4, KernelType = KernelType.Box}};

            using (DrawingContext glowContext = glowVisual.RenderOpen())
                glowContext.DrawGeometry(null, highlightPen, geometry);

            double dx = DpiHelper.SystemDpiX;
            double dy = DpiHelper.SystemDpiY;

            Rect contentBounds = glowVisual.ContentBounds;
            // Adds 5 units on each side before sizing the bitmap, and the translation below puts
            // the inflated top-left at the bitmap origin.
            contentBounds.Inflate(5, 5);
            Size size = new Size((contentBounds.Width / 96 * dx),
                                 (contentBounds.Height / 96 * dy));

            glowVisual.Transform = new TranslateTransform(-contentBounds.X, -contentBounds.Y);

            RenderTargetBitmap renBmp = new RenderTargetBitmap((int) size.Width, (int) size.Height, dx, dy,
                                                               PixelFormats.Pbgra32);
            renBmp.Render(glowVisual);
            renBmp.Freeze();

            // On the first glow of a highlight, an animation clock ramps opacity from 0 to 1 over
            // half a second. The inner finally pops it only when it was pushed, and the outer
            // finally pops the clip.
            if (!_drawGlow)
            {
                var anim = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(.5)));
                var clock = anim.CreateClock();
                dc.PushOpacity(1, clock);
            }

            try
            {
                dc.DrawImage(renBmp, new Rect(contentBounds.X, contentBounds.Y, renBmp.Width, renBmp.Height));
            }
            finally
            {
                if (!_drawGlow)
                    dc.Pop();
            }
        }
        finally
        {
            dc.Pop();
        }

        _drawGlow = true;
    }

    protected bool IsWithinGlowAreaLimit(System.Windows.Media.Geometry geometry)
    {
        Rect bounds = geometry.Bounds;

        // Shapes whose bounds area reaches 12,250,000 square units get no glow; e.g. 4000x3000 =
        // 12,000,000 still glows.
        return bounds.Width * geometry.Bounds.Height < 3500 * 3500;
    }

    protected void DrawShadow(DrawingContext dc)
    {
        ShadowStyle style = _usedTopicNodeViewModel.TopicNode.View.TopicNodeStyle.EffectStyle.Shadow;

        if (!style.DrawShadow)
            return;

        if (_shadowImage == null)
            CreateShadowImage(style);

        // Stays null when the canvas has no content, so creation is retried on every render.
        if (_shadowImage == null)
            return;

        VisualTreeHelper.GetContentBounds(((TopicNodePart)_viewPresenter).OutsideRenderingCanvas);
        dc.PushTransform(new TranslateTransform(style.XOffset, style.YOffset));

        // Pixel size divided by DPI and multiplied by 96 gives back device-independent units for
        // the image, which is shifted by the style's X and Y offsets.
        dc.DrawImage(_shadowImage, new Rect(_shadowImageOffsetVector,
                                            new Size(
                                                _shadowImage.PixelWidth / DpiHelper.SystemDpiX * 96,
                                                _shadowImage.PixelHeight / DpiHelper.SystemDpiY * 96)));

        dc.Pop();
    }

    /// <summary>
    /// Draws the canvas through a VisualBrush into a Gaussian-blurred visual, then rasterizes it
    /// with a blurAmount margin on every side so the blur spread stays inside the bitmap. The
    /// result goes through a System.Drawing bitmap for FillWithColor with the style colour and is
    /// reloaded as a frozen BitmapImage.
    /// </summary>
    void CreateShadowImage(ShadowStyle style)
    {
        // The cast binds before the division, so radius 11.5 gives 11/2 = 5, while the blur itself
        // uses 5.75.
        var blurAmount = (int)style.Radius / 2;
        OutsideRenderingCanvas canvas = ((TopicNodePart)_viewPresenter).OutsideRenderingCanvas;

        Rect contentBounds = VisualTreeHelper.GetDescendantBounds(canvas);

        if (contentBounds.IsEmpty)
            return;

        // The canvas is laid out before it is captured by the brush.
        canvas.UpdateLayout();

        var vb = new VisualBrush()
                 {
                     Visual = canvas,
                 };

        var innerVisual = new DrawingVisual()
                          {
                              Effect = new BlurEffect()
                                  {
                                      Radius = style.Radius/2,
                                      KernelType = KernelType.Gaussian
                                  }
                          };

        // With no stretch and top-left alignment, the brush draws the canvas at its natural size
        // from the rectangle's corner.
        vb.Stretch = Stretch.None;
        vb.TileMode = TileMode.None;
        vb.AlignmentX = AlignmentX.Left;
        vb.AlignmentY = AlignmentY.Top;

        using (DrawingContext shadowContext = innerVisual.RenderOpen())
            shadowContext.DrawRectangle(vb, null, new Rect(contentBounds.Size));

        double dx = DpiHelper.SystemDpiX;
        double dy = DpiHelper.SystemDpiY;

        innerVisual.Transform = new TranslateTransform(blurAmount, blurAmount);

        // Example: radius 10 gives blurAmount 5, so 100x40 content becomes a 110x50 unit bitmap
        // placed at the content's top-left minus (5,5).
        Size size = new Size((contentBounds.Width + blurAmount * 2) / 96 * dx,
                             (contentBounds.Height + blurAmount * 2) / 96 * dy);

        RenderTargetBitmap renBmp = new RenderTargetBitmap((int)size.Width, (int)size.Height, dx, dy,
                                                           PixelFormats.Pbgra32);
        renBmp.Render(innerVisual);

        renBmp.Freeze();

        _shadowImageOffsetVector = contentBounds.TopLeft - new Vector(blurAmount, blurAmount);

        using (var msImage = new MemoryStream())
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renBmp));
            encoder.Save(msImage);

            using (var shadow = (System.Drawing.Bitmap) Image.FromStream(msImage))
            {
                shadow.FillWithColor(style.Color.GetColor(_usedTopicNodeViewModel.TopicNode.Map).ToColor());

                using (var blackShadow = new MemoryStream())
                {
                    shadow.Save(blackShadow, System.Drawing.Imaging.ImageFormat.Png);
                    // Saving leaves the stream at its end, so it is rewound before the BitmapImage
                    // reads it.
                    blackShadow.Position = 0;

                    var shadowImage = new BitmapImage();
                    shadowImage.BeginInit();
                    shadowImage.StreamSource = blackShadow;
                    // OnLoad reads the whole stream during EndInit, so the image no longer needs
                    // the stream once the using block ends.
                    shadowImage.CacheOption = BitmapCacheOption.OnLoad;
                    shadowImage.EndInit();
                    shadowImage.Freeze();

                    _shadowImage = shadowImage;
                }
            }
        }
    }

    #region IDisposable Members

    /// <summary>
    /// Unhooks exactly what Bind hooked, then drops the references and stops the timer.
    /// </summary>
    public void Dispose()
    {
        _usedTopicNodeViewModel.TopicNode.View.TopicNodeStyle.EffectStyle.Shadow.AttachedPropertyChanged -= Shadow_AttachedPropertyChanged;
        _usedTopicNodeViewModel.TopicNode.View.TopicNodeStyle.EffectStyle.Reflection.AttachedPropertyChanged -= Reflection_AttachedPropertyChanged;

        if (_usedTopicNodeViewModel.TopicNode.IsBoundary)
            ((ShapeBase) _usedTopicNodeViewModel.TopicShapeModel).RenderInvalid -= TopicShapeModelVisualChanged;

        _usedTopicNodeViewModel.TopicNode.PreviewIsSelectedChanged -= TopicShapeModelVisualChanged;
        _usedTopicNodeViewModel.TopicShapeModel.VisualChanged -= TopicShapeModelVisualChanged;
        _usedTopicNodeViewModel.ColorChanged -= ModelColorChanged;
        _usedTopicNodeViewModel.LayoutInvalid -= ModelLayoutInvalid;

        _viewPresenter = null;
        _usedTopicNodeViewModel = null;
        _timer.Stop();

        _timer = null;
    }

    #endregion
}
