/*
 * A particle drawn as a soft radial glow around its Shape. Its X, Y and Opacity are dependency
 * properties, so an easing engine can animate them. Fill rebuilds its stop colors from Brush and
 * Opacity on every read.
 */
using System.Windows;
using System.Windows.Media;

class Particle : DependencyObject
{

	public static readonly DependencyProperty XProperty;
	public static readonly DependencyProperty YProperty;
	public static readonly DependencyProperty OpacityProperty;

	static Particle()
	{
		// Each property defaults to 0.0, so a new particle sits at the origin and is fully
		// transparent until it is set.
		XProperty = DependencyProperty.Register(EmbeddedLoader.LookupString(22558), typeof(double), typeof(Particle), new UIPropertyMetadata(0.0));
		YProperty = DependencyProperty.Register(EmbeddedLoader.LookupString(22536), typeof(double), typeof(Particle), new UIPropertyMetadata(0.0));
		OpacityProperty = DependencyProperty.Register(EmbeddedLoader.LookupString(24562), typeof(double), typeof(Particle), new UIPropertyMetadata(0.0));
	}

	public Particle(Geometry geo)
	{
		this.Shape = geo;
		this.Brush =Brushes.White;
	}

	public double X
	{
		get { return (double)GetValue(XProperty); }
		set { SetValue(XProperty, value); }
	}

	public double Y
	{
		get { return (double)GetValue(YProperty); }
		set { SetValue(YProperty, value); }
	}

	public double Opacity
	{
		get { return (double)GetValue(OpacityProperty); }
		set { SetValue(OpacityProperty, value); }
	}

	RadialGradientBrush _Fill;

	public RadialGradientBrush Fill
	{
		get
		{
			// The brush and its three stops are built once and reused; only the stop colors change
			// on later reads.
			if (_Fill == null)
			{
				_Fill = new RadialGradientBrush(
					new GradientStopCollection(3));
				_Fill.GradientStops.Add(new GradientStop(Colors.White, 0));
				_Fill.GradientStops.Add(new GradientStop(Colors.White, 0.38));
				_Fill.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
			
			}

			var light = Brush.Color;
			var opc = Opacity;
			// Alphas scale with Opacity. For example, Opacity 0.5 gives alphas 127, 51 and 0, so
			// the centre stays brightest and the rim is transparent.
			_Fill.GradientStops[0].Color = Color.FromArgb((byte)(255 * opc), light.R, light.G, light.B);
			_Fill.GradientStops[1].Color = Color.FromArgb((byte)(102 * opc), light.R, light.G, light.B);
			_Fill.GradientStops[2].Color = Color.FromArgb((byte)(000 * opc), light.R, light.G, light.B);

			return _Fill;
		}
	}

	public SolidColorBrush Brush { get; set; }

	public double ZOrder { get; set; }

	public double Size { get; set; }

	public Geometry Shape { get; private set; }
}
