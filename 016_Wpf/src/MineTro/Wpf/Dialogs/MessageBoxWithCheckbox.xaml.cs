/*
 * Shows a dialog with a message, a checkbox and buttons the caller adds; each button keeps its
 * bool result in Tag, and clicking it assigns DialogResult, which closes a window opened with
 * ShowDialog.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MineTro.Wpf.Dialogs {
	/// <summary>
	/// Interaction logic for MessageBoxWithCheckbox.xaml
	/// </summary>
	public partial class MessageBoxWithCheckbox : Window {
		public string Message {
			get { return msgText.Text; }
			set { msgText.Text = value; }
		}

		public string CheckBoxTitle {
			get { return (string)checkbox.Content; }
			set { checkbox.Content = value; }
		}

		public bool CheckboxChecked {
			// An indeterminate (null) check state reads as false.
			get { return checkbox.IsChecked.GetValueOrDefault(); }
		}

		public MessageBoxWithCheckbox() {
			this.InitializeComponent();
		}
		
		public void addButton(string title, bool dialogResult, bool isDefault, bool isCancel)
		{
			Button button = new Button { Content = title };
			button.Tag = dialogResult;
			if (isDefault) button.IsDefault = true;
			if (isCancel) button.IsCancel = true;
			this.buttonArea.Children.Add(button);
			button.Click += new RoutedEventHandler(ButtonClicked);
		}

		void ButtonClicked(object sender, RoutedEventArgs e) {
			// The unboxing cast relies on addButton having stored a bool in Tag.
			DialogResult = (bool)((Button)sender).Tag;
		}
	}
}
