/*
 * The control's constructor only loads its XAML markup and adds no code-behind behavior.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MineTro.Wpf.ProgressBar {
	/// <summary>
	/// Interaction logic for CircularProgressBar.xaml
	/// </summary>
	public partial class CircularProgressBar : UserControl {
		public CircularProgressBar() {
			InitializeComponent();
		}
	}
}
