/*
 * Edits an NMColor through three views (a theme colour gallery, an RGB picker and a colour wheel)
 * and keeps them in step with each other and with an optional ICommand. Every change to the Color
 * dependency property raises ColorChanged and then calls UpdateColorCommand. That method pushes
 * the colour into the three views under a counter lock, so their own change events do not write
 * back, and then executes the command with the colour as its parameter. Availability flows the
 * other way: UpdateCommandAvailability asks the command whether it can execute, enables or
 * disables the picker, and may adopt a colour the command returns. CanExecuteChanged is subscribed
 * only while the picker is visible, and the updatingCommandContext flag keeps the two directions
 * from re-entering each other.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MineTro.Data;
using MineTro.Wpf;


namespace MineTro.Gui.Controls
{
    /// <summary>
    /// Interaction logic for NMColorPicker.xaml
    /// </summary>
    public partial class NMColorPicker : UserControl, ICommandSource
    {
        /// <summary>
        /// The command whose CanExecuteChanged currently carries canExecuteChangedHandler; it
        /// trails CommandProperty until OnCommandChanged has unhooked the previous command.
        /// </summary>
        private ICommand command;

        public static readonly DependencyProperty CommandProperty;
        public static readonly RoutedEvent CommandChangedEvent;

        /// <summary>
        /// Created lazily on the first command assignment and dropped when the command becomes
        /// null, so the next non-null command gets a fresh delegate.
        /// </summary>
        private EventHandler canExecuteChangedHandler;
        /// <summary>
        /// Re-entrancy flag shared by UpdateCommandAvailability and the Execute step of
        /// UpdateColorCommand; while it is set, a colour adopted from CanExecute is not executed
        /// back into the command.
        /// </summary>
        private Boolean updatingCommandContext = false;
        public static readonly DependencyProperty CommandTargetProperty;
        /// <summary>
        /// Nesting depth of the view-sync lock; CommandContextLock is true whenever it is above
        /// zero.
        /// </summary>
        private Int32 commandStack = 0;

        private Boolean CommandContextLock
        {
            get { return commandStack > 0; }
        }
        private void PushCommandContextLock()
        {
            commandStack++;
        }
        /// <summary>
        /// Must be paired with an earlier PushCommandContextLock; an unbalanced call throws
        /// InvalidOperationException rather than letting the counter go negative.
        /// </summary>
        private void Unlock()
        {
            if (!CommandContextLock)
            {
                throw new InvalidOperationException();
            }
            commandStack--;
        }


        public static readonly DependencyProperty ColorProperty;
        public static readonly RoutedEvent ColorChangedEvent;

        public static readonly DependencyProperty IsChooseThemeColorButtonVisibleProperty;
        public static readonly DependencyProperty IsPreviewEnabledProperty;
        public static readonly DependencyProperty IsThemeColorPickerEnabledProperty;
        public static readonly DependencyProperty TitleProperty;
 


        /// <summary>
        /// Registers the properties and events once per type. Only Command, CommandTarget and Color
        /// have change callbacks; the three Boolean flags and Title have none in this class, and
        /// only the theme colour picker flag defaults to true.
        /// </summary>
        static NMColorPicker()
        {
            CommandProperty = DependencyProperty.Register(ResourceStrings.GetDecodedString(31566), typeof(ICommand),
                typeof(NMColorPicker), new PropertyMetadata((ICommand)null, (PropertyChangedCallback)CommandProperty_Change));

            CommandChangedEvent = EventManager.RegisterRoutedEvent(ResourceStrings.GetDecodedString(31606), RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<ICommand>), typeof(NMColorPicker));

            CommandTargetProperty = DependencyProperty.Register(ResourceStrings.GetDecodedString(31594), typeof(IInputElement),
                typeof(NMColorPicker), new PropertyMetadata((IInputElement)null, (PropertyChangedCallback)CommandTargetProperty_Change));

            ColorProperty = DependencyProperty.Register(ResourceStrings.GetDecodedString(26453), typeof(NMColor),
                typeof(NMColorPicker), new PropertyMetadata((NMColor)null, (PropertyChangedCallback)ColorProperty_Change));

            ColorChangedEvent = EventManager.RegisterRoutedEvent(ResourceStrings.GetDecodedString(23983), RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<NMColor>), typeof(NMColorPicker));

            IsChooseThemeColorButtonVisibleProperty = DependencyProperty.Register(ResourceStrings.GetDecodedString(24029), typeof(Boolean),
              typeof(NMColorPicker), new UIPropertyMetadata(false));

            IsPreviewEnabledProperty = DependencyProperty.Register(ResourceStrings.GetDecodedString(22210), typeof(Boolean),
              typeof(NMColorPicker), new UIPropertyMetadata(false)); 

            IsThemeColorPickerEnabledProperty = DependencyProperty.Register(ResourceStrings.GetDecodedString(24061), typeof(Boolean),
              typeof(NMColorPicker), new UIPropertyMetadata(true));

            // Title defaults to the string produced by the same resource key used to register the
            // Color property's name.
            TitleProperty = DependencyProperty.Register(ResourceStrings.GetDecodedString(23579), typeof(String),
              typeof(NMColorPicker), new UIPropertyMetadata(ResourceStrings.GetDecodedString(26453)));


        }

        public NMColorPicker()
        {
            InitializeComponent();
            DataContext = this;




            // Hooks CanExecuteChanged while the picker is visible and unhooks it while hidden, so
            // a hidden picker does not react to availability changes and is not referenced by the
            // command through the handler.
            IsVisibleChanged += (o, s) =>
                {
                    if(IsVisible)
                    {
                        UpdateCommandAvailabilityOn();
                    }else
                    {
                        UpdateCommandAvailabilityOff();
                    }
                };
        }

        private void UpdateCommandAvailabilityOn()
        {
            if (command != null)
            {
                command.CanExecuteChanged += canExecuteChangedHandler;
            }
            // Re-evaluates at once, because CanExecute may have changed while the handler was
            // unsubscribed.
            UpdateCommandAvailability();
        }

        private void UpdateCommandAvailabilityOff()
        {
            if (command != null)
            {
                command.CanExecuteChanged -= canExecuteChangedHandler;
            }
        }

        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }
        private static void CommandProperty_Change(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NMColorPicker ctr = (NMColorPicker)d;
            ctr.OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue);
         
        }
        /// <summary>
        /// Event can be used in XAML code to set the source of the command.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<ICommand> CommandChanged
        {
            add
            {
                AddHandler(CommandChangedEvent, value);
            }
            remove
            {
                RemoveHandler(CommandChangedEvent, value);
            }
        }
        /// <summary>
        /// Dispatches the <see cref="CommandChanged"/> event
        /// </summary>
        /// <param name="oldValue">Old command source</param>
        /// <param name="newValue">New command source</param>
        protected virtual void OnCommandChanged(ICommand oldValue, ICommand newValue)
        {
            RoutedPropertyChangedEventArgs<ICommand> e = new RoutedPropertyChangedEventArgs<ICommand>(oldValue, newValue);
            e.RoutedEvent = NMColorPicker.CommandChangedEvent;

            // Dispatch event
            RaiseEvent(e);

            // Hook new command
            if (canExecuteChangedHandler == null)
            {
                canExecuteChangedHandler = (o, s) =>
                    {
                        UpdateCommandAvailability();
                    };
            }
            // Unsubscribes from the previous command, which is still held in the command field;
            // this must happen before the field is replaced, or the handler would stay attached to
            // the old command.
            UpdateCommandAvailabilityOff();
            command = newValue;
            if (command == null)
            {
                // With no command the handler is dropped, and the lazy creation above builds a new
                // one for the next command.
                canExecuteChangedHandler = null;
            }

            themeColorsGallery.Command = newValue;
            // Subscribes now only if the picker is visible; otherwise the IsVisibleChanged handler
            // subscribes when it is shown.
            if (IsVisible)
            {
                UpdateCommandAvailabilityOn();
            }
        }
        private void UpdateCommandAvailability()
        {
            // Skips the check while this control is already inside a CanExecute or Execute call,
            // which stops the Color assignment below from looping back here.
            if (updatingCommandContext)
            {
                return;
            }

            // Reads the dependency property rather than the command field, so it sees the latest
            // assignment.
            ICommand command = Command;

            if (command == null)
            {
                IsEnabled = true;
                return;
            }

            try
            {
                updatingCommandContext = true;
                // The parameter wraps the current Color through CommandParameter and gives
                // CanExecute a ReturnValue slot for passing a colour back.
                CommandCanExecuteParameter parameter = new CommandCanExecuteParameter(CommandParameter);
                Boolean enabled = CommandTool.CanExecute(this, parameter);
                IsEnabled = enabled;
                // If the command is enabled and supplies an NMColor, that colour becomes Color;
                // the resulting change still syncs the views, but UpdateColorCommand skips Execute
                // because updatingCommandContext is set.
                if (IsEnabled && parameter.ReturnValue is NMColor)
                {
                    Color = parameter.ReturnValue as NMColor;
                }
            }
            finally
            {
                updatingCommandContext = false;
            }
        }
        public IInputElement CommandTarget
        {
            get
            {
                return (IInputElement)GetValue(CommandTargetProperty);
            }
            set
            {
                SetValue(CommandTargetProperty, value);
            }
        }
        /// <summary>
        /// A new target can change what the command reports, so availability is checked again.
        /// </summary>
        private static void CommandTargetProperty_Change(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NMColorPicker ctr = (NMColorPicker)d;
            ctr.UpdateCommandAvailability();
        }
        /// <summary>
        /// Always the current Color, so CanExecute and Execute see the colour being edited.
        /// </summary>
        public object CommandParameter
        {
            get
            {
                return Color;
            }
        }
        public NMColor Color
        {
            get
            {
                return (NMColor)GetValue(ColorProperty);
            }
            set
            {
                SetValue(ColorProperty, value);
            }
        }
        private static void ColorProperty_Change(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NMColorPicker ctr = (NMColorPicker)d;
            ctr.OnColorChanged((NMColor)e.OldValue, (NMColor)e.NewValue);
        
        }
        /// <summary>
        /// Event can be used in XAML code
        /// </summary>
        public event RoutedPropertyChangedEventHandler<NMColor> ColorChanged
        {
            add
            {
                AddHandler(ColorChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ColorChangedEvent, value);
            }
        }
        /// <summary>
        /// Dispatches the <see cref="ColorChanged"/> event
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnColorChanged(NMColor oldValue, NMColor newValue)
        {
            RoutedPropertyChangedEventArgs<NMColor> e = new RoutedPropertyChangedEventArgs<NMColor>(oldValue, newValue);
            e.RoutedEvent = NMColorPicker.ColorChangedEvent;

            // Dispatch event
            RaiseEvent(e);


            // Runs after ColorChanged listeners have been called, so they see the new colour
            // before the views are updated and the command executes.
            UpdateColorCommand();
        }

        public Boolean IsChooseThemeColorButtonVisible
        {
            get
            {
                return (Boolean)GetValue(IsChooseThemeColorButtonVisibleProperty);
            }
            set
            {
                SetValue(IsChooseThemeColorButtonVisibleProperty, value);
            }
        }

        public Boolean IsPreviewEnabled
        {
            get
            {
                return (Boolean)GetValue(IsPreviewEnabledProperty);
            }
            set
            {
                SetValue(IsPreviewEnabledProperty, value);
            }
        }






        public Boolean IsThemeColorPickerEnabled
        {
            get
            {
                return (Boolean)GetValue(IsThemeColorPickerEnabledProperty);
            }
            set
            {
                SetValue(IsThemeColorPickerEnabledProperty, value);
            }
        }



        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }


        private void UpdateColorCommand()
        {
            // Colours whose StringValue equals this resource string, ignoring case, are neither
            // pushed to the views nor executed.
            if (Color.StringValue.Equals(ResourceStrings.GetDecodedString(25789), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Skipped when the lock is already held, which happens when this colour change was
            // itself caused by pushing a colour into the views.
            if (!CommandContextLock)
            {

                try
                {
                    // Held while the views are updated, so colorWheel_ColorChanged and
                    // colorPickerRGB_ColorChanged ignore the events these assignments cause.
                    PushCommandContextLock();
                    themeColorsGallery.SelectedColor = Color;
                    // The gallery's colour set is used to resolve the NMColor into the concrete
                    // colour given to the RGB picker and the wheel.
                    var col = Color.GetColor(themeColorsGallery.GalleryColorSet);


                    colorPickerRGB.Color = col;
                    colorWheel.Color = col;

                }
                finally
                {
                    Unlock();
                }

            }



            // Execute is suppressed while a CanExecute check is adopting a colour or an Execute is
            // already running, so the command and the picker cannot feed each other.
            if (updatingCommandContext)
                return;

            try
            {
                updatingCommandContext = true;
                // Passes this picker, whose CommandParameter is the current Color.
                CommandTool.Execute(this);
            }
            finally
            {
                updatingCommandContext = false;
            }
        }

        /// <summary>
        /// User edits in the wheel become the new Color, which then updates the other views and
        /// executes the command; events raised by UpdateColorCommand's own pushes are ignored, as
        /// are events that arrive before the wheel is loaded.
        /// </summary>
        private void colorWheel_ColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            if (CommandContextLock)
                return;

            if (!colorWheel.IsLoaded)
                return;
            Color = new NMColor(e.NewValue);
        }

        /// <summary>
        /// Same as the wheel handler but without the IsLoaded check.
        /// </summary>
        private void colorPickerRGB_ColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            if (CommandContextLock)
                return;

            Color = new NMColor(e.NewValue);
        }
     

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The choose-theme-colour button is shown only when a tab other than theme colours is
            // selected and theme colours are enabled.
            IsChooseThemeColorButtonVisible 
                       = !tabItemThemeColors.IsSelected && IsThemeColorPickerEnabled;
            // Marked handled so this TabControl's bubbling SelectionChanged does not reach
            // selection handlers on ancestor elements.
            e.Handled = true;
        }


        /// <summary>
        /// Mouse button events are marked handled here so clicks inside the picker do not bubble to
        /// the containing element.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            e.Handled = true;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            e.Handled = true;
        }

        /// <summary>
        /// Clicking this border jumps to the theme colours tab.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
         
                tabItemThemeColors.IsSelected = true;

           

            e.Handled = true;
        }

        private void tabControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes itself so the fix-up runs only on the first Loaded.
            tabControl.Loaded -= tabControl_Loaded;
            
         

            var all = tabControl.Items.Cast<TabItem>().ToList();

            var visible = all.FirstOrDefault(k => k.Visibility == Visibility.Visible);

            // Selects the first visible tab when nothing is selected or the selected tab is
            // collapsed; for example, SelectedIndex -1 with tab 0 collapsed and tab 1 visible
            // selects tab 1. The -1 test short-circuits before indexing into all, and if every tab
            // is hidden the selection is left as it is.
            if (visible != null && (tabControl.SelectedIndex == -1 || (all[tabControl.SelectedIndex].Visibility == Visibility.Collapsed)))
            {
                tabControl.SelectedIndex = all.IndexOf(visible);
            }

        }
    }
}
