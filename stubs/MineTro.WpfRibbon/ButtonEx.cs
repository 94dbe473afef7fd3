// Stand-in for DevComponents.WpfRibbon (not served by any registry): a ribbon button. It shows its
// image and header on a button that raises Click and runs its command; when it holds items, a
// small arrow (or, for the Menu role, the button itself) opens them in a popup.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace DevComponents.WpfRibbon
{
    public class ButtonEx : HeaderedItemsControl, ICommandSource
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonEx));

        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(object), typeof(ButtonEx));

        public static readonly DependencyProperty ImageSmallProperty = DependencyProperty.Register("ImageSmall", typeof(object), typeof(ButtonEx));

        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonEx));

        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent("Unchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonEx));

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(ButtonEx),
            new FrameworkPropertyMetadata(false, (d, e) => ((ButtonEx)d).RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? CheckedEvent : UncheckedEvent, d))));

        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(ButtonEx),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ButtonEx)d).OnIsPopupOpenChanged((bool)e.OldValue, (bool)e.NewValue)));

        public static readonly DependencyProperty FocusChangeKeepsPopupOpenProperty = DependencyProperty.Register("FocusChangeKeepsPopupOpen", typeof(bool), typeof(ButtonEx), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonEx),
            new FrameworkPropertyMetadata(null, (d, e) => ((ButtonEx)d).OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue)));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonEx),
            new FrameworkPropertyMetadata(null, (d, e) => ((ButtonEx)d).UpdateCanExecute()));

        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(ButtonEx));

        private EventHandler canExecuteChanged;
        private eButtonImagePosition imagePosition = eButtonImagePosition.Top;
        private eExpandPosition expandPosition = eExpandPosition.Bottom;

        static ButtonEx()
        {
            var header = new FrameworkElementFactory(typeof(DockPanel));
            var image = Presenter(ImageProperty);
            image.Name = "PART_Image";
            header.AppendChild(image);
            header.AppendChild(Presenter(HeaderProperty));
            var button = new FrameworkElementFactory(typeof(ToggleButton));
            button.SetBinding(ToggleButton.IsCheckedProperty, TemplatedParent("IsChecked", BindingMode.OneWay, null));
            button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnButtonClick));
            button.AppendChild(header);
            var arrow = new FrameworkElementFactory(typeof(ToggleButton));
            arrow.SetValue(ContentControl.ContentProperty, "\u25BE");
            arrow.SetBinding(ToggleButton.IsCheckedProperty, TemplatedParent("IsPopupOpen", BindingMode.TwoWay, null));
            arrow.SetBinding(VisibilityProperty, TemplatedParent("HasItems", BindingMode.OneWay, new BooleanToVisibilityConverter()));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, SystemColors.MenuBrush);
            border.SetValue(Border.BorderBrushProperty, SystemColors.ActiveBorderBrush);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var popup = new FrameworkElementFactory(typeof(Popup));
            popup.Name = "PART_Popup";
            popup.SetBinding(Popup.IsOpenProperty, TemplatedParent("IsPopupOpen", BindingMode.TwoWay, null));
            popup.SetValue(Popup.StaysOpenProperty, false);
            popup.AppendChild(border);
            var root = new FrameworkElementFactory(typeof(StackPanel));
            root.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            root.AppendChild(button);
            root.AppendChild(arrow);
            root.AppendChild(popup);
            TemplateProperty.OverrideMetadata(typeof(ButtonEx), new FrameworkPropertyMetadata(new ControlTemplate(typeof(ButtonEx)) { VisualTree = root }));
        }

        public ButtonEx()
        {
            Loaded += (sender, e) => UpdateCanExecute();
        }

        private static FrameworkElementFactory Presenter(DependencyProperty property)
        {
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(property));
            return presenter;
        }

        private static Binding TemplatedParent(string path, BindingMode mode, IValueConverter converter)
        {
            return new Binding(path) { RelativeSource = RelativeSource.TemplatedParent, Mode = mode, Converter = converter };
        }

        private static void OnButtonClick(object sender, RoutedEventArgs e)
        {
            var button = (ToggleButton)sender;
            var owner = (ButtonEx)button.TemplatedParent;
            // The button only shows the owner's IsChecked; its own toggling is undone.
            button.SetCurrentValue(ToggleButton.IsCheckedProperty, owner.IsChecked);
            e.Handled = true;
            if (owner.HasItems && owner.Role == eButtonRole.Menu)
                owner.IsPopupOpen = !owner.IsPopupOpen;
            else
                owner.OnClick();
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// Switches IsChecked for a toggle and raises Click; unless a handler has handled it, runs
        /// the command. Then closes the popups that hold this button.
        /// </summary>
        protected virtual void OnClick()
        {
            if (Role == eButtonRole.Toggle || IsCheckable)
                IsChecked = !IsChecked;
            var args = new RoutedEventArgs(ClickEvent, this);
            RaiseEvent(args);
            if (!args.Handled && Command != null)
            {
                var routed = Command as RoutedCommand;
                if (routed != null)
                    routed.Execute(CommandParameter, CommandTarget ?? this);
                else
                    Command.Execute(CommandParameter);
            }
            ButtonDropDown.ClosePopup(this);
        }

        public event RoutedEventHandler Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }

        public event RoutedEventHandler Unchecked
        {
            add { AddHandler(UncheckedEvent, value); }
            remove { RemoveHandler(UncheckedEvent, value); }
        }

        /// <summary>
        /// Closes the popup when the keyboard focus leaves the button and its popup, unless
        /// <see cref="FocusChangeKeepsPopupOpen"/> is set.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if (!(bool)e.NewValue && !FocusChangeKeepsPopupOpen)
                IsPopupOpen = false;
        }

        protected virtual void OnIsPopupOpenChanged(bool oldValue, bool newValue)
        {
            UpdateCanExecute();
        }

        private void OnCommandChanged(ICommand oldValue, ICommand newValue)
        {
            if (oldValue != null)
                oldValue.CanExecuteChanged -= canExecuteChanged;
            // Kept in a field: routed commands hold their CanExecuteChanged handlers weakly.
            canExecuteChanged = (sender, e) => UpdateCanExecute();
            if (newValue != null)
                newValue.CanExecuteChanged += canExecuteChanged;
            UpdateCanExecute();
        }

        /// <summary>
        /// Enables the button as far as its command can execute.
        /// </summary>
        protected virtual void UpdateCanExecute()
        {
            if (Command == null)
                return;
            var routed = Command as RoutedCommand;
            IsEnabled = routed != null ? routed.CanExecute(CommandParameter, CommandTarget ?? this) : Command.CanExecute(CommandParameter);
        }

        public object Image
        {
            get { return GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public object ImageSmall
        {
            get { return GetValue(ImageSmallProperty); }
            set { SetValue(ImageSmallProperty, value); }
        }

        /// <summary>
        /// The text or element shown on the button; the same value as <see cref="HeaderedItemsControl.Header"/>.
        /// </summary>
        public object Content
        {
            get { return Header; }
            set { Header = value; }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public bool IsPopupOpen
        {
            get { return (bool)GetValue(IsPopupOpenProperty); }
            set { SetValue(IsPopupOpenProperty, value); }
        }

        public bool FocusChangeKeepsPopupOpen
        {
            get { return (bool)GetValue(FocusChangeKeepsPopupOpenProperty); }
            set { SetValue(FocusChangeKeepsPopupOpenProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        /// <summary>
        /// Whether a click switches <see cref="IsChecked"/>, as the Toggle role does.
        /// </summary>
        public bool IsCheckable { get; set; }

        public eButtonRole Role { get; set; } = eButtonRole.Menu;

        public eDropDownType PopupType { get; set; }

        public eButtonImagePosition ImagePosition
        {
            get { return imagePosition; }
            set
            {
                imagePosition = value;
                ApplyPositions();
            }
        }

        public eExpandPosition ExpandPosition
        {
            get { return expandPosition; }
            set
            {
                expandPosition = value;
                ApplyPositions();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ApplyPositions();
        }

        /// <summary>
        /// Docks the image beside the header and opens the popup on the sides chosen.
        /// </summary>
        private void ApplyPositions()
        {
            var image = GetTemplateChild("PART_Image") as UIElement;
            if (image != null)
                DockPanel.SetDock(image, imagePosition == eButtonImagePosition.Left ? Dock.Left
                    : imagePosition == eButtonImagePosition.Right ? Dock.Right
                    : imagePosition == eButtonImagePosition.Bottom ? Dock.Bottom : Dock.Top);
            var popup = GetTemplateChild("PART_Popup") as Popup;
            if (popup != null)
                popup.Placement = expandPosition == eExpandPosition.Left ? PlacementMode.Left
                    : expandPosition == eExpandPosition.Right ? PlacementMode.Right : PlacementMode.Bottom;
        }

        public bool ContentExpands { get; set; }

        public bool InlineExpand { get; set; }
    }
}
