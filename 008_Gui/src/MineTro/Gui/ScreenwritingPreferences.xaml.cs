/*
 * Loads its layout from the XAML resource once, guarded by _contentLoaded, and binds it to the
 * shared NMPreferences instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MineTro.Data;

namespace MineTro.GUI
{
	public class ScreenwritingPreferences : UserControl
	{
		private bool _contentLoaded;

		public ScreenwritingPreferences()
		{
			InitializeComponent();
			DataContext = NMPreferences.Instance;
		}

		public void InitializeComponent()
		{
			if (_contentLoaded)
				return;
			_contentLoaded = true;
			Uri resourceLocater = new Uri("/MineTro.GUI;component/screenwritingpreferences.xaml", UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}
	}
}
