/*
 * Keeps three preference controls in step with shared settings. The checkboxes are filled from the
 * settings in the constructor, and each click writes the new value straight back. A language
 * choice is saved at once and takes effect only after the application restarts, which it offers to
 * do now.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MineTro.Gui;
using MineTro.Utils;

namespace MineTro.MainApplication
{
	/// <summary>
	/// Preference.xaml 的互動邏輯
	/// </summary>
	public partial class Preference
	{
		public Preference()
		{
			InitializeComponent();
			enableAnimationCheckBox.IsChecked = AnimationSetting.Shared.EnableAnimation;
			enableSpellCheckCheckBox.IsChecked = Settings.Shared.EnableSpellCheck;
		}

		private void OnLanguageComboboxSelectionChange(object sender, SelectionChangedEventArgs e)
		{
			// An empty RemovedItems means there was no earlier selection, so the setting is left
			// alone then.
			if (e.RemovedItems.Count > 0)
			{
				ValueAndDescription item = languageCombobox.SelectedItem as ValueAndDescription;
				// The language is saved even if the user declines the restart.
				LocalizeManager.SetLanguageTo(item);
				if (MessageBox.Show(LocalizeStringExtension.Localize("重新啟動程式才能讓語言設定生效, 是否現在重新啟動?"), "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					((App)Application.Current).Restart();
				}
			}
		}

		private void OnAnimationCheckChanged(object sender, RoutedEventArgs e)
		{
			// IsChecked is nullable, and a null (indeterminate) state is stored as false.
			AnimationSetting.Shared.EnableAnimation = enableAnimationCheckBox.IsChecked.GetValueOrDefault();
		}

		private void OnEnableSpellCheckCheckChanged(object sender, RoutedEventArgs e)
		{
			Settings.Shared.EnableSpellCheck = enableSpellCheckCheckBox.IsChecked.GetValueOrDefault();
		}
	}
}
