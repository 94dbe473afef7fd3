using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MineTro.Gui.Controls
{
    /// <summary>
    /// The small floating bar of text formatting commands shown above a text that is being edited
    /// or right-clicked. Its buttons send their commands to <see cref="RichTextBoxTarget"/> when one
    /// is set, else to <see cref="CommandSource"/>.
    /// </summary>
    public class RichTextEditCommandPopup
    {
        private static readonly Tuple<string, ICommand>[] ButtonCommands =
        {
            Tuple.Create("B", (ICommand)EditingCommands.ToggleBold),
            Tuple.Create("I", (ICommand)EditingCommands.ToggleItalic),
            Tuple.Create("U", (ICommand)EditingCommands.ToggleUnderline),
            Tuple.Create("S", (ICommand)GuiCommands.ToggleStrikeThrough),
            Tuple.Create("A+", (ICommand)EditingCommands.IncreaseFontSize),
            Tuple.Create("A-", (ICommand)EditingCommands.DecreaseFontSize),
        };

        private readonly StackPanel _buttons = new StackPanel { Orientation = Orientation.Horizontal };

        public RichTextEditCommandPopup()
        {
            foreach (var command in ButtonCommands)
                _buttons.Children.Add(new Button { Content = command.Item1, Command = command.Item2, MinWidth = 24, Focusable = false });
            Popup = new Popup
            {
                Child = new Border { Child = _buttons, Background = SystemColors.ControlBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1) },
                StaysOpen = true,
                AllowsTransparency = true,
            };
        }

        public Popup Popup { get; private set; }

        /// <summary>
        /// The element whose command bindings handle the commands when no text box is the target.
        /// </summary>
        public IInputElement CommandSource { get; set; }

        /// <summary>
        /// The text box that the commands format.
        /// </summary>
        public RichTextBox RichTextBoxTarget { get; set; }

        public void OpenPopup()
        {
            IInputElement target = (IInputElement)RichTextBoxTarget ?? CommandSource;
            foreach (Button button in _buttons.Children)
                button.CommandTarget = target;
            Popup.Child.BeginAnimation(UIElement.OpacityProperty, null);
            Popup.Child.Opacity = 1;
            Popup.IsOpen = true;
        }

        public void ClosePopup()
        {
            Popup.IsOpen = false;
        }

        /// <summary>
        /// Fades the bar out and closes it, unless the mouse comes back over it before it is gone.
        /// </summary>
        public void StartAutoFading()
        {
            var fade = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(1.5));
            fade.Completed += (sender, e) =>
            {
                if (Popup.IsMouseOver)
                    Popup.Child.BeginAnimation(UIElement.OpacityProperty, null);
                else
                    ClosePopup();
            };
            Popup.Child.BeginAnimation(UIElement.OpacityProperty, fade);
        }
    }
}
