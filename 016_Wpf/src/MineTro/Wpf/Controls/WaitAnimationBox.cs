/*
 * Logic-free control whose look comes entirely from the default theme style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace MineTro.Wpf.Controls
{
	public class WaitAnimationBox : Control
	{
		static WaitAnimationBox()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(WaitAnimationBox),
				new FrameworkPropertyMetadata(typeof(WaitAnimationBox)));

		}
	}
}
