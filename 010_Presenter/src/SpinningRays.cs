/*
 * Draws translucent wedge-shaped rays fanning out from one shared centre point, spread at random
 * over eight rotating sub-canvases. The constructor builds the surfaces, fills them through
 * addPolys and creates HueRotator instances inside a smoothed-animation context. The disposables
 * committed from that context are kept for Stop. SizeChanged places every surface at the centre
 * and resizes each wedge from the angle stored in its Tag. Surfaces 0 and 1 share one rotator and
 * turn in opposite directions, while surfaces 2 to 7 each get their own.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MineTro.Wpf.Controls;
using System.Collections.Generic;
using System.Windows.Shapes;

internal class SpinningRays : XCanvas, ILayerAnimation
{
    private static Random rand = new Random();
    Point centerPoint = new Point(0.5, -0.7);
    double polygonSize = 1.6;
    /// <summary>
    /// addPolys fans wedges from 30 degrees up to 160 degrees, in radians.
    /// </summary>
    double MinimumBoundingPolygon = 30d * Math.PI / 180d; // 30 degrees
    double MaximumLoopBoundForPolygons = 160d * Math.PI / 180d;

    /// <summary>
    /// Gap between wedge start angles: 0.3 degrees plus up to 3 degrees more.
    /// </summary>
    double MinimumAngularPolygonAvailibility = .3 * Math.PI / 180d;
    double MaximumAngularPolygonChance = 3d * Math.PI / 180d;

    /// <summary>
    /// Tag adds -0.2 degrees plus up to 3 degrees to that gap to get the wedge's opening angle.
    /// </summary>
    double polygonAngularItemShiftRate = Math.PI / -900d; // radians
    double polygonAngularItemShiftChance = 3d * Math.PI / 180d;

    int polygonStackcount = 8;
    List<XCanvas> surfaces = new List<XCanvas>();

    /// <summary>
    /// These two values also serve as the rotators' range and smoothing.
    /// </summary>
    double dustFromTime = 1.5;
    double dustToTime = 6;

    public event EventHandler Stopped;

    public bool IsColorDodgeLayer { get { return true; } }
    public System.Windows.UIElement LayerElement { get { return this; } }

    public SpinningRays()
    {
        Background = Brushes.Transparent;
        using (AnimationScopes.BeginSmoothedAnimationContext())
        {
            ClipToBounds = true;
            Background = Brushes.Transparent;
            this.SizeChanged += PolygonBackground_SizeChanged;

            for (int i = 0; i < polygonStackcount; i++)
            {
                // The rotator lambdas cast this transform back to RotateTransform, so it must stay
                // one.
                surfaces.Add(new XCanvas() { RenderTransform = new RotateTransform() });
                Children.Add(surfaces[i]);
            }

            addPolys();

            // spinning stacks.
            var spin = new HueRotator(-dustToTime, dustToTime, SurfaceRotateCenterPoint, 1d, 1d);
            spin.smootingFactor = dustFromTime * 2d;
            spin.damping = 0d;

            // every layer thats not 0 or 1 swings on its own.
            for (var a = 2; a < polygonStackcount; a++)
            {
                // The copy gives each lambda its own index; capturing the shared for variable
                // would leave every closure with its final value.
                var angleI = a;
                var tween = new HueRotator(-dustToTime, dustToTime, o => ((RotateTransform)surfaces[angleI].RenderTransform).Angle = o, 1d, 1d);
                tween.smootingFactor = dustFromTime;
                tween.damping = 0.5;
            }

            disposables = AnimationScopes.CommitSmoothedAnimationContext();
        }
    }

    void PolygonBackground_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Leg length is 1.6 times the shorter side: 500 by 800 gives 800.
        var halfSize = polygonSize * Math.Min(this.ActualHeight, this.ActualWidth);
        foreach (var c in surfaces)
        {
            XCanvas.SetXRelative(c, centerPoint.X);
            XCanvas.SetYRelative(c, centerPoint.Y);
        }

        foreach (var poly in getChildrenOf())
        {
            var a = (double)poly.Tag;
            // The apex stays at (0,0) while the far edge spans sin(Tag) times the length; Tag 0.05
            // rad gives about 40 px at 800.
            poly.Points[1] = new Point(halfSize, 0);
            poly.Points[2] = new Point(halfSize, Math.Sin(a) * halfSize);
        }
    }

    IEnumerable<Polygon> getChildrenOf()
    {
        // The cast relies on surfaces holding only the polygons added by addPolys.
        foreach (XCanvas surface in surfaces)
            foreach (Polygon frame in surface.Children)
                    yield return frame;
    }

    /// <summary>
    /// Creates the polygon items.
    /// </summary>
    private void addPolys()
    {
        // Every step adds at least 0.3 degrees, so the loop ends.
        for (double best = MinimumBoundingPolygon; best < MaximumLoopBoundForPolygons; )
        {
            var p = MinimumAngularPolygonAvailibility + (rand.NextDouble() * MaximumAngularPolygonChance);
            var i = Create_reasonable_polygon();
            surfaces[rand.Next(surfaces.Count())].Children.Add(i);
            // Converts the start angle to degrees for RotateTransform.
            i.RenderTransform = new RotateTransform(best / Math.PI * 180) { CenterY = 0, CenterX = 0 };
            // The smallest possible Tag is 0.3 - 0.2 = 0.1 degrees, so a wedge never closes.
            i.Tag = p + polygonAngularItemShiftRate + rand.NextDouble() * polygonAngularItemShiftChance;
            best += p;
        }
    }

    private Polygon Create_reasonable_polygon()
    {
        // These 600 and 90 sizes hold only until the first SizeChanged replaces points 1 and 2.
        var white = Color.FromRgb(255, 255, 170);
        var polyItem = new Polygon();
        polyItem.Points.Add(new System.Windows.Point(0, 0));
        polyItem.Points.Add(new System.Windows.Point(600, 0));
        polyItem.Points.Add(new System.Windows.Point(600, 90));

        // Stop alphas come out as 47, 34 and 0, fading the ray toward its tip.
        var alpha = 0.20;
        polyItem.Fill = new LinearGradientBrush(new GradientStopCollection { 
                    new GradientStop(CreateColorInAlphaFromColor((byte) (alpha * 238), white), 0.2),
                    new GradientStop(CreateColorInAlphaFromColor((byte) (alpha * 170), white), 0.5),
                    new Func<GradientStop>( () => { var gs = new GradientStop(CreateColorInAlphaFromColor((byte)(alpha*0), white), 1.0);
                        // Drives the last stop's Offset through the setter, with .7 and 1 given as
                        // bounds.
                        var tween = new HueRotator(.7, 1, o => gs.Offset = o, 1d, 1d);
                        tween.smootingFactor = 5;
                        tween.damping = 0.5;
                        return gs;
                    } )()
        });
        return polyItem;
    }

    private Color CreateColorInAlphaFromColor(byte alpha, Color color)
    {
        return Color.FromArgb(alpha, color.R, color.G, color.B);
    }

    /// <summary>
    /// One value spins the first two surfaces in mirror directions.
    /// </summary>
    private void SurfaceRotateCenterPoint(double o)
    {
        ((RotateTransform)surfaces[0].RenderTransform).Angle = o;
        ((RotateTransform)surfaces[1].RenderTransform).Angle = -o;
    }        

    public void Terminate()
    {
        Stop();
    }

    public void Stop()
    {
        // Stopped is raised before the rotators are disposed; the null check covers a context that
        // returned nothing.
        MineTro.ExtensionMethods.RaiseEvent(Stopped, this, EventArgs.Empty);
        if (disposables == null) return;
        foreach (var a in disposables)
            a.Dispose();
    }
    System.IDisposable[] disposables;

    public bool UseFadeInOut { get { return true; } }
}
