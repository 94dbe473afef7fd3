using System;
using System.Diagnostics;
using System.Windows.Media;
using MineTro.Wpf.Controls;

/// <summary>
/// Turns a color round the hue circle, step by step to random hues that the optional check
/// accepts, on each rendered frame. Saturation and value keep the color's own, capped at the given
/// maximums.
/// </summary>
internal class ColorAnimator : IDisposable
{
    private static readonly Random random = new Random();

    private readonly Action<Color> changed;
    private readonly Func<double, bool> isHueValid;
    private readonly Stopwatch clock = new Stopwatch();
    private HSVColor color;
    private double targetHue;

    public ColorAnimator(Color color, bool start, Action<Color> changed, double maxSaturation = 1, double maxValue = 1, Func<double, bool> isHueValid = null)
    {
        this.changed = changed;
        this.isHueValid = isHueValid;
        this.color = HSVColor.FromColor(color);
        this.color.Saturation = (float)Math.Min(this.color.Saturation, maxSaturation);
        this.color.Value = (float)Math.Min(this.color.Value, maxValue);
        CurrentHue = targetHue = this.color.Hue;
        RelativeSpeed = 1;
        AnimationScopes.Register(this);
        if (start)
            Start(false);
    }

    /// <summary>
    /// The hue now, in degrees; it runs on past 360 until the next step begins.
    /// </summary>
    public double CurrentHue { get; private set; }

    /// <summary>
    /// Pace of the turn: 1 is ten degrees a second.
    /// </summary>
    public double RelativeSpeed { get; set; }

    /// <param name="applyNow">Reports the color (with its capped saturation and value) at once.</param>
    public void Start(bool applyNow)
    {
        if (applyNow)
            changed(color.ToColor());
        clock.Restart();
        CompositionTarget.Rendering -= OnRendering;
        CompositionTarget.Rendering += OnRendering;
    }

    private void OnRendering(object sender, EventArgs e)
    {
        double seconds = clock.Elapsed.TotalSeconds;
        clock.Restart();
        if (CurrentHue >= targetHue)
        {
            if (CurrentHue >= 360)
                CurrentHue -= 360;
            do
                targetHue = CurrentHue + 30 + random.NextDouble() * 150;
            while (isHueValid != null && !isHueValid(targetHue % 360));
        }
        CurrentHue = Math.Min(targetHue, CurrentHue + RelativeSpeed * 10 * seconds);
        color.Hue = (float)(CurrentHue % 360);
        changed(color.ToColor());
    }

    public void Dispose()
    {
        CompositionTarget.Rendering -= OnRendering;
    }
}
