using System;
using System.Diagnostics;
using System.Windows.Media;

/// <summary>
/// Sways a value (an angle, mostly) between two bounds: it heads at a steady pace for random
/// points in its range, and what it reports follows that motion smoothly, on each rendered frame.
/// </summary>
internal class HueRotator : IDisposable
{
    public delegate void AngleChangedHandler(double angle);

    private static readonly Random random = new Random();

    private readonly double minimum;
    private readonly double maximum;
    private readonly double speed;
    private readonly double range;
    private readonly AngleChangedHandler changed;
    private readonly Stopwatch clock = Stopwatch.StartNew();
    private double position;
    private double target;
    private double value;

    /// <summary>
    /// Seconds the reported value takes to follow most of a change of direction; 0 follows at once.
    /// </summary>
    public double smootingFactor = 1;

    /// <summary>
    /// Share of the pace that is lost, from 0 to 1.
    /// </summary>
    public double damping;

    /// <param name="speed">Pace in units of the value a second.</param>
    /// <param name="range">Share of the span between the bounds, around its middle, that the value visits.</param>
    public HueRotator(double minimum, double maximum, AngleChangedHandler changed, double speed, double range)
    {
        this.minimum = minimum;
        this.maximum = maximum;
        this.changed = changed;
        this.speed = speed;
        this.range = range;
        position = value = NextTarget();
        target = NextTarget();
        changed(value);
        CompositionTarget.Rendering += OnRendering;
        AnimationScopes.Register(this);
    }

    private double NextTarget()
    {
        return (minimum + maximum) / 2 + (random.NextDouble() - 0.5) * (maximum - minimum) * range;
    }

    private void OnRendering(object sender, EventArgs e)
    {
        double seconds = clock.Elapsed.TotalSeconds;
        clock.Restart();
        double step = speed * (1 - damping) * seconds;
        if (Math.Abs(target - position) <= step)
        {
            position = target;
            target = NextTarget();
        }
        else
            position += Math.Sign(target - position) * step;
        value += (position - value) * (smootingFactor <= 0 ? 1 : 1 - Math.Exp(-seconds / smootingFactor));
        changed(value);
    }

    public void Dispose()
    {
        CompositionTarget.Rendering -= OnRendering;
    }
}
