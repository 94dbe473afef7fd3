/*
 * Loads the panel's markup and turns a click on its one button into a CloseClicked notification
 * for listeners.
 */
namespace MineTro.MainApplication
{
    #region GlobUsings
    using System;
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using DevComponents.WpfRibbon;
    using MineTro.MainApplication;
    using MineTro.Wpf.Controls;
    using MineTro.Utils;
    #endregion

	public partial class ThemeEditorPanel
	{
        public ThemeEditorPanel()
		{
			// Builds the markup's content and attaches its button Click to Close_Click; without
			// this call the panel has no button.
			this.InitializeComponent();
        }

        public event EventHandler CloseClicked;

        [DoNotObfuscate]
        void Close_Click(object sender, RoutedEventArgs e)
        {
            // The panel itself is passed as sender.
            this.CloseClicked.RaiseEvent(this, EventArgs.Empty);
        }
	}
}
