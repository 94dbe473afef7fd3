/*
 * Code-behind for a WPF user control exposing two bindable dependency properties:
 * GradientEndPoint, which defaults to the point (0,1), and Offset, which defaults to 0.
 */
using System.Windows;
using System.Windows.Controls;
namespace MineTro.GUI
{
	/// <summary>
	/// Interaction logic for ReflectionPreview.xaml
	/// </summary>
	public partial class ReflectionPreview
		: UserControl
	{
		public static readonly DependencyProperty GradientEndPointProperty =
			DependencyProperty.Register("GradientEndPoint",
			typeof(Point), typeof(ReflectionPreview),
			new UIPropertyMetadata(new Point(0, 1)));

		public static readonly DependencyProperty OffsetProperty =
			DependencyProperty.Register("Offset",
			typeof(double), typeof(ReflectionPreview),
			new UIPropertyMetadata(0d));
		
		public ReflectionPreview()
		{
			// Required to initialize variables
			InitializeComponent();
			// Making the control its own DataContext lets bindings in its markup refer to
			// GradientEndPoint and Offset by name.
			this.DataContext = this;
		}

		public Point GradientEndPoint
		{
			get { return (Point)GetValue(GradientEndPointProperty); }
			set { SetValue(GradientEndPointProperty, value); }
		}

		public double Offset
		{
			get { return (double)GetValue(OffsetProperty); }
			set { SetValue(OffsetProperty, value); }
		}
	}
}
