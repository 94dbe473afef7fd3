/*
 * Code-behind for the theme editor ribbon tab, which turns ribbon clicks into public events for
 * the hosting window to handle. Save, Close and the font-size and line-width buttons each raise
 * their own data-less event, with this tab as the sender. The colour and shape dialog launchers do
 * not raise events; they find the containing window and open a format panel on it directly.
 * ThemeName is a bindable dependency property that this code only stores.
 */
using System;
using System.Windows;
using MineTro.Utils;

namespace MineTro.MainApplication.Ribbon
{
    /// <summary>
    /// Interaction logic for ThemeEditorRibbonTab.xaml
    /// </summary>
    public partial class ThemeEditorRibbonTab
    {
        /// <summary>
        /// Each event carries EventArgs.Empty, so a handler knows the action only from which event
        /// was raised.
        /// </summary>
        public event EventHandler IncreaseThemeFontSize;
        public event EventHandler DecreaseThemeFontSize;
        public event EventHandler IncreaseThemeLineWidth;
        public event EventHandler DecreaseThemeLineWidth;
        public event EventHandler Save;
        public event EventHandler Close;

        public ThemeEditorRibbonTab()
        {
            InitializeComponent();
        }

        public string ThemeName
        {
            get { return (string)GetValue(ThemeNameProperty); }
            set { SetValue(ThemeNameProperty, value); }
        }

        /// <summary>
        /// Registered with a null default, so ThemeName stays null until the host sets or binds it.
        /// </summary>
        public static readonly DependencyProperty ThemeNameProperty = DependencyProperty.Register
            ("ThemeName", typeof(string), typeof(ThemeEditorRibbonTab), new UIPropertyMetadata(null));

        #region Ribbon interactions

        /// <summary>
        /// Each click handler below forwards its click to exactly one event and does nothing else
        /// itself.
        /// </summary>
        [DoNotObfuscate]
        private void IncreaseFontSize_Click(object sender,System.Windows.RoutedEventArgs e)
        {
            IncreaseThemeFontSize.RaiseEvent(this, EventArgs.Empty);
        }

        [DoNotObfuscate]
        private void DecreaseFontSize_Click(object sender,System.Windows.RoutedEventArgs e)
        {
            DecreaseThemeFontSize.RaiseEvent(this, EventArgs.Empty);
        }

        [DoNotObfuscate]
        private void IncreaseLineWidth_Click(object sender,System.Windows.RoutedEventArgs e)
        {
            IncreaseThemeLineWidth.RaiseEvent(this, EventArgs.Empty);
        }

        [DoNotObfuscate]
        private void DecreaseLineWidth_Click(object sender,System.Windows.RoutedEventArgs e)
        {
            DecreaseThemeLineWidth.RaiseEvent(this, EventArgs.Empty);
        }

        [DoNotObfuscate]
        private void Save_Click(object sender,System.Windows.RoutedEventArgs e)
        {
            Save.RaiseEvent(this, EventArgs.Empty);
        }

        [DoNotObfuscate]
        private void Close_Click(object sender,System.Windows.RoutedEventArgs e)
        {
            Close.RaiseEvent(this, EventArgs.Empty);
        }


        /// <summary>
        /// The tab must be hosted inside a DocumentWindow: the explicit cast throws
        /// InvalidCastException for any other window type, and a null window yields a
        /// NullReferenceException on the call.
        /// </summary>
        public void ColorMode_LaunchDialog(object sender,System.Windows.RoutedEventArgs e)
        {
            ((DocumentWindow)System.Windows.Window.GetWindow(this)).ShowDefaultFormatPanel();
        }

        /// <summary>
        /// Opens the format panel on the tab named "ImageShapePropertyTab", so the host window must
        /// recognise that exact string.
        /// </summary>
        public void Shape_LaunchDialog(object sender,System.Windows.RoutedEventArgs e)
        {
            ((DocumentWindow)System.Windows.Window.GetWindow(this)).ShowFormatPanel("ImageShapePropertyTab");
        }

        #endregion
    }
}
