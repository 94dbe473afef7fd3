/*
 * Drop-down selector whose list closes itself: a left click on a ListBoxItem selects that item's
 * content, any selection change closes the drop-down, and moving the mouse out of the control
 * closes it after 400 ms. One DispatcherTimer carries that delay. Mouse leave starts it, mouse
 * enter stops it, and every change of IsDropDownOpen stops it, so the tick fires only when the
 * pointer stays outside for a full interval.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;

namespace MineTro.Wpf.Controls {

    [TemplatePart(Name = "PART_DropDownContent", Type = typeof(FrameworkElement))]
    public class DropDownListButton : Selector {
        private DispatcherTimer timerDropDown;

        /// <summary>
        /// Defaults to a third of the primary screen height; for example, 1080 pixels gives 360.
        /// </summary>
        public static readonly DependencyProperty MaxDropDownHeightProperty =
            DependencyProperty.Register("MaxDropDownHeight", typeof(double),
            typeof(DropDownListButton), new UIPropertyMetadata(SystemParameters.PrimaryScreenHeight / 3));

        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool),
            typeof(DropDownListButton),
            new UIPropertyMetadata(false, new PropertyChangedCallback(IsDropDownOpenChanged)));

        static DropDownListButton() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownListButton), new FrameworkPropertyMetadata(typeof(DropDownListButton)));
        }

        public DropDownListButton() {
            timerDropDown = new DispatcherTimer();
            timerDropDown.Interval = TimeSpan.FromMilliseconds(400);
            timerDropDown.Tick += new EventHandler(timerDropDown_Tick);
        }

        public double MaxDropDownHeight {
            get { return (double)GetValue(MaxDropDownHeightProperty); }
            set { SetValue(MaxDropDownHeightProperty, value); }
        }

        public bool IsDropDownOpen {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        /// <summary>
        /// Stopping the timer on every open or close keeps a close still pending from an earlier
        /// mouse leave from firing after the list is reopened.
        /// </summary>
        static void IsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            DropDownListButton control = (DropDownListButton)d;
            control.timerDropDown.IsEnabled = false;
            FrameworkElement window = control.GetTemplateChild("PART_DropDownContent") as FrameworkElement;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e) {
            base.OnMouseUp(e);
            if (e.Handled || e.ChangedButton != MouseButton.Left)
                return;

            // Walks up the visual tree from the clicked element to the nearest ListBoxItem. A
            // click with no ListBoxItem ancestor leaves the selection as it is.
            DependencyObject source = e.OriginalSource as DependencyObject;
            while (source != null && !(source is ListBoxItem))
                source = VisualTreeHelper.GetParent(source);
            if (source is ListBoxItem)
                SelectedItem = ((ListBoxItem)source).Content;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e) {
            base.OnSelectionChanged(e);
            this.IsDropDownOpen = false;
        }

        protected override void OnMouseLeave(MouseEventArgs e) {
            base.OnMouseLeave(e);
            timerDropDown.IsEnabled = true;
        }
        protected override void OnMouseEnter(MouseEventArgs e) {
            base.OnMouseEnter(e);
            timerDropDown.IsEnabled = false;
        }

        /// <summary>
        /// Closing here also runs IsDropDownOpenChanged, which disables the timer, so each mouse
        /// leave closes the list at most once.
        /// </summary>
        void timerDropDown_Tick(object sender, EventArgs e) {
            this.IsDropDownOpen = false;
        }
    }
}
