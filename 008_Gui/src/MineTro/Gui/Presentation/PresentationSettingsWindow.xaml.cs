/*
 * Shows a presentation settings editor in its own window and closes when the close-click handler
 * runs. Whenever its Settings dependency property changes, the new value is pushed into the inner
 * settings view.
 */
using System;
using System.Windows;
using MineTro.Data;
using MineTro.Utils;

namespace MineTro.Gui.Presentation
{
    public partial class PresentationSettingsWindow : Window
    {
        public PresentationSettingsWindow()
        {
            InitializeComponent();
        }

        #region Settings
        /// <summary>
        /// The metadata has no change callback, so the OnPropertyChanged override below does the
        /// forwarding.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register(ResourceStrings.GetDecodedString(24208), typeof(PresentationSettings), typeof(PresentationSettingsWindow), new UIPropertyMetadata());

        [DoNotObfuscate]
        void PresentationSettingsView_CloseClicked(object sender, System.EventArgs e)
        {
            Close();
        }

        public PresentationSettings Settings
        {
            get { return (PresentationSettings)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Other property changes pass through the base call untouched. Settings is copied to
            // the view on every change, including a change to null.
            if (e.Property == SettingsProperty)
                settingsView.Settings = Settings;
        }
        #endregion
    }
}
