using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// A text box that shows <see cref="TextBoxInfo"/> as a gray hint while it is empty and not
    /// focused.
    /// </summary>
    public class InfoTextBox : TextBox
    {
        /// <summary>
        /// The format a number is shown in while the box is not focused: the number alone.
        /// </summary>
        protected const string DefaultUnfocusedFormat = "{0}";

        public static readonly DependencyProperty TextBoxInfoProperty =
            DependencyProperty.Register("TextBoxInfo", typeof(string), typeof(InfoTextBox),
                new PropertyMetadata(null, (d, e) => ((InfoTextBox)d).UpdateHint()));

        private Brush background;

        public string TextBoxInfo
        {
            get { return (string)GetValue(TextBoxInfoProperty); }
            set { SetValue(TextBoxInfoProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            UpdateHint();
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            UpdateHint();
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            UpdateHint();
        }

        /// <summary>
        /// Paints the hint as the background while it applies, and restores the own background
        /// afterwards.
        /// </summary>
        private void UpdateHint()
        {
            bool showHint = !string.IsNullOrEmpty(TextBoxInfo) && string.IsNullOrEmpty(Text) && !IsFocused;
            if (showHint && background == null)
            {
                background = Background ?? Brushes.White;
                var hint = new TextBlock { Text = TextBoxInfo, Foreground = Brushes.Gray, Margin = new Thickness(3, 1, 3, 1), Background = background };
                Background = new VisualBrush(hint) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Center };
            }
            else if (!showHint && background != null)
            {
                Background = background;
                background = null;
            }
        }
    }
}
