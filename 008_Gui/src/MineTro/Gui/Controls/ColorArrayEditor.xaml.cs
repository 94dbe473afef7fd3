/*
 * Edits an ordered list of colors and keeps it in step with a bound command. When the command
 * reports CanExecute, the array it hands back replaces the list, and when the user changes the
 * list the editor hands itself to CommandTool.Execute, with the flag isUpdatingCommand keeping
 * these two paths from triggering each other. The color set used to draw swatches comes from the
 * hosting window or its owner and is pushed into a shared converter resource. A preview swatch
 * holds the picked color in its Tag, and from there it can be added to the list or dragged into
 * it.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using MineTro.Data;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;
using MineTro.Wpf;

namespace MineTro.Gui.Controls
{

    /// <summary>
    /// Turns an NMColor into a SolidColorBrush, resolving the color against the ColorSet assigned
    /// to this converter; it works one way only.
    /// </summary>
    public class NMColorToBrushConverter : IValueConverter
    {
        #region Properties

        //----------------------------------
        // ColorSet
        //----------------------------------

        /// <summary>
        /// The <see cref="ColorSet" /> used to resolve colors.
        /// </summary>
        private ColorSet colorSet;
        /// <summary>
        /// ColorSet stays null until UpdateColorSet assigns it to the resource instance named
        /// "NMColorToBrushConverter2", and it is passed unchanged to GetColor.
        /// </summary>
        public ColorSet ColorSet
        {
            get
            {
                return colorSet;
            }
            set
            {
                colorSet = value;
            }
        }

        #endregion Properties

        #region IValueConverter members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            NMColor color = value as NMColor;
            // A null value or one that isn't an NMColor yields null, so the binding gets no brush.
            if (color == null)
            {
                return null;
            }


            return new SolidColorBrush(color.GetColor(ColorSet));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion IValueConverter members
    }

    /// <summary>
    /// Interaction logic for ColorArrayEditor.xaml
    /// </summary>
    public partial class ColorArrayEditor : System.Windows.Controls.UserControl, ICommandSource
    {


        #region Properties

        //----------------------------------
        // ColorSet
        //----------------------------------

        private ColorSet ColorSet
        {
            get
            {
                // The provider is only found in OnLoaded, so this is null before loading and stays
                // null if neither the window nor its owner provides a color set.
                if (ColorSetProvider == null)
                {
                    return null;
                }
                return ColorSetProvider.ColorSet;
            }
        }

        //----------------------------------
        // ColorSetProvider
        //----------------------------------

        private IColorSetProvider colorSetProvider;
        private IColorSetProvider ColorSetProvider
        {
            get
            {
                return colorSetProvider;
            }
            set
            {
                colorSetProvider = value;
            }
        }

        /// <summary>
        /// The list being edited, whose ListChanged event drives command execution and saving of
        /// defaults; UpdateCanExecute replaces its whole content when the command returns a
        /// different array.
        /// </summary>
        private NMList<NMColor> colors = new NMList<NMColor>();

        #endregion Properties

        #region C'tor

        public ColorArrayEditor()
        {
            InitializeComponent();
            // The provider lookup is put off until Loaded because Window.GetWindow needs the
            // control to be inside a window's tree.
            this.Loaded += new System.Windows.RoutedEventHandler(OnLoaded);
            colorPicker.ColorChanged += new System.Windows.RoutedPropertyChangedEventHandler<NMColor>(colorPicker_ColorChanged);
            colorPicker.themeColorsGallery.SelectedColorChanged += new System.Windows.RoutedPropertyChangedEventHandler<NMColor>(themeColorsGallery_SelectedColorChanged);
            colors.ListChanged += new EventHandler(colors_ListChanged);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnIsVisibleChanged);
        }

        /// <summary>
        /// IsVisibleChanged
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The control listens to CanExecuteChanged only while visible; becoming visible
            // subscribes again and refreshes at once through UpdateCanExecute.
            if(IsVisible == true)
            {
                SubscribeToCanExecuteChanged();
            } else
            {
                UnsubscribeFromCanExecuteChanged();
            }
        }

        /// <summary>
        /// ListChanged
        /// </summary>
        private void colors_ListChanged(object sender, EventArgs e)
        {
            // When UpdateCanExecute itself is filling the list, the flag is already set and
            // nothing is executed back. Otherwise the flag is held during Execute, so any
            // UpdateCanExecute it sets off returns early.
            bool ignoreCommandChange = isUpdatingCommand;
            if (ignoreCommandChange == false)
            {
                try
                {
                    isUpdatingCommand = true;
                    CommandTool.Execute(this);
                }
                finally
                {
                    isUpdatingCommand = false;
                }
            }

            // An empty list is not saved, so clearing the editor leaves the previous default array
            // in Settings.
            if (colors.Count > 0)
            {
                Settings.Shared.DefaultColorArray = colors.ToArray();
            }
        }

        /// <summary>
        /// Loaded
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            // The handler detaches itself, so the provider lookup runs only on the first load.
            this.Loaded -= new System.Windows.RoutedEventHandler(OnLoaded);
            // The window is tried first and then its owner, which covers an editor placed in a
            // dialog owned by a window that provides colors.
            ColorSetProvider = window as IColorSetProvider;
            if (ColorSetProvider == null)
            {
                if (window != null && window.Owner is IColorSetProvider) {
                    ColorSetProvider = window.Owner as IColorSetProvider;
                } else
                {
                    // Without a provider nothing is subscribed, and the converter's ColorSet and
                    // the preview brush stay unresolved.
                    Logger.Shared.Log(LogSeverity.Warning, "No ColorSetProvider was found for this ColorArrayEditor!");
                    return;
                }
            }

            ColorSetProvider.ColorSetChanged += new EventHandler(OnColorSetChanged);
            // Window cannot be null here: a null window makes the provider null and fails the
            // owner test, so the method would already have returned.
            window.Closed += new EventHandler(OnWindowClosed);
            UpdateColorSet();
        }

        /// <summary>
        /// UpdateColorSet
        /// </summary>
        private void UpdateColorSet() 
        {
            // The list object doesn't change, so setting DataContext to the same instance alone
            // would not refresh the bindings; clearing it first makes every swatch convert again
            // with the new color set.
            NMColorToBrushConverter converter = this.FindResource("NMColorToBrushConverter2") as NMColorToBrushConverter;
            converter.ColorSet = ColorSet;
            colorArrayList.DataContext = null;
            colorArrayList.DataContext = colors;

            // The preview swatch is resolved again as well, since its brush color was computed
            // from the old set.
            if (colorExample.Tag != null)
            {
                NMColor color = colorExample.Tag as NMColor;
                colorExampleBrush.Color = color.GetColor(ColorSet);

            }

        }

        /// <summary>
        /// ColorSetChanged
        /// </summary>
        private void OnColorSetChanged(object sender, EventArgs e)
        {
            UpdateColorSet();
        }

        /// <summary>
        /// Window Closed
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            ((Window)sender).Closed -= new EventHandler(OnWindowClosed);
            // The provider may be missing if the window was closed before a later load attached
            // one.
            if (ColorSetProvider != null)
            {
                ColorSetProvider.ColorSetChanged -= new EventHandler(OnColorSetChanged);
            }
        }

        #endregion C'tor

        #region Events

        /// <summary>
        /// SelectedColorChanged
        /// </summary>
        private void themeColorsGallery_SelectedColorChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<NMColor> e)
        {
            SetExampleColor(e.NewValue);
        }

        /// <summary>
        /// ColorChanged
        /// </summary>
        private void colorPicker_ColorChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<NMColor> e)
        {
            SetExampleColor(e.NewValue);
        }

        /// <summary>
        /// Utility for ColorChange.
        /// </summary>
        private void SetExampleColor(NMColor color)
        {
            ColorSet cs = ColorSet;
            if (cs != null)
            {
                // The Tag below is set even without a color set, so a later UpdateColorSet can
                // still resolve the preview.
                colorExampleBrush.Color = color.GetColor(ColorSet);
            }


            colorExample.Tag = color;
        }

        /// <summary>
        /// addToListButton_Click
        /// </summary>
        private void addToListButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            NMColor color = GetColor();
            if (color == null)
            {
                return;
            }
            // A new NMColor is built from StringValue, so the list entry is a separate instance
            // from the one held in the preview Tag.
            colors.Add(new NMColor(color.StringValue));
        }

        /// <summary>
        /// removeFromListButton_Click
        /// </summary>
        private void removeFromListButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected.
            if (colorArrayList.SelectedIndex < 0)
            {
                return;
            }

            int index = colorArrayList.SelectedIndex;
            colors.RemoveAt(colorArrayList.SelectedIndex);
            // Selection stays at the same position, or moves to the new last item. Example: with 3
            // items, removing index 2 leaves 2 items, and 2 > 2 fails, so index 1 is selected;
            // emptying the list sets -1, which clears the selection.
            if (colors.Count > index )
            {
                colorArrayList.SelectedIndex = index;

            } else
            {
                colorArrayList.SelectedIndex = colors.Count - 1;
            }
        }



        /// <summary>
        /// This is recorded on mouse down over the swatch. If it was never set, GetValueOrDefault
        /// gives (0,0) as the start point.
        /// </summary>
        private Point ? dragStartPoint = null;
        /// <summary>
        /// LeftMouseDown
        /// </summary>
        private void colorExample_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            dragStartPoint = e.GetPosition(colorExample);
        }

        /// <summary>
        /// MouseMove
        /// </summary>
        private void colorExample_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            NMColor color = GetColor();
            if(color == null)
            {
                return;
            }

            if(e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
            {
                return;
            }

            Point p = e.GetPosition(colorExample);
            Vector vector = p - dragStartPoint.GetValueOrDefault();
            // A drag starts only after the pointer moves at least 5 units. Example: moving from
            // (10,10) to (13,14) gives a length of exactly 5, which is not below 5, so the drag
            // begins.
            if(vector.Length < 5)
            {
                return;
            }

            // The dragged item is a new instance built from the preview's StringValue.
            colorArrayList.StartDrag(new NMColor(color.StringValue));

        }

        /// <summary>
        /// GetColor
        /// </summary>
        private NMColor GetColor()
        {
            return colorExample.Tag as NMColor;
        }

        #endregion Events

        #region CommandSource member functions

        //----------------------------------
        // Command
        //----------------------------------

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

        // Using a DependencyProperty as the backing store for Command.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(ColorArrayEditor), new PropertyMetadata(null, new PropertyChangedCallback(OnCommandPropertyChanged)));
        /// <summary>
        /// CommandChanged
        /// </summary>
        private static void OnCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property is registered on ColorArrayEditor.
            ColorArrayEditor editor = (ColorArrayEditor)d;
            editor.OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        /// <summary>
        /// Bubbles with the old and new command, so ancestors can react to a command swap.
        /// </summary>
        public static readonly RoutedEvent CommandChangedEvent =
            EventManager.RegisterRoutedEvent(
                                                "CommandChanged",
                                                System.Windows.RoutingStrategy.Bubble,
                                                typeof(System.Windows.RoutedPropertyChangedEventHandler<ICommand>),
                                                typeof(ColorArrayEditor)
                                            );


        public event System.Windows.RoutedPropertyChangedEventHandler<ICommand> CommandChanged
        {
            add
            {
                AddHandler(ColorArrayEditor.CommandChangedEvent, value);
            }

            remove
            {
                RemoveHandler(ColorArrayEditor.CommandChangedEvent, value);
            }
        }


        /// <summary>
        /// Raises CommandChanged, then moves the CanExecuteChanged subscription from the old
        /// command to the new one. The handler is created when needed and set to null when there is
        /// no command.
        /// </summary>
        protected virtual void OnCommandChanged(ICommand oldValue, ICommand newValue)
        {
            var ev = new System.Windows.RoutedPropertyChangedEventArgs<ICommand>(oldValue, newValue);
            ev.RoutedEvent = ColorArrayEditor.CommandChangedEvent;
            this.RaiseEvent(ev);

            if(canExecuteChangedHandler == null)
            {
                canExecuteChangedHandler = new EventHandler(OnCanExecuteChanged);
            }
            // This must run before currentCommand is reassigned, or the old command would keep
            // calling this editor.
            UnsubscribeFromCanExecuteChanged();
            currentCommand = newValue;

            if(currentCommand == null)
            {
                canExecuteChangedHandler = null;
            }

            // A hidden editor stays unsubscribed until OnIsVisibleChanged subscribes it.
            if(this.IsVisible)
            {
                SubscribeToCanExecuteChanged();
            }
        }


        //----------------------------------
        // CanExecute
        //----------------------------------

        private ICommand currentCommand;
        private EventHandler canExecuteChangedHandler;

        /// <summary>
        /// SubscribeToCanExecuteChanged
        /// </summary>
        private void SubscribeToCanExecuteChanged()
        {
            if (currentCommand != null)
            {
                currentCommand.CanExecuteChanged += canExecuteChangedHandler;
            }
            // This runs even with no command, which re-enables the control.
            UpdateCanExecute();

        }

        /// <summary>
        /// UnsubscribeFromCanExecuteChanged
        /// </summary>
        private void UnsubscribeFromCanExecuteChanged()
        {
            if (currentCommand != null)
            {
                currentCommand.CanExecuteChanged -= canExecuteChangedHandler;
            }
        }

        /// <summary>
        /// CanExecuteChanged
        /// </summary>
        private void OnCanExecuteChanged(object sender, System.EventArgs e)
        {
            UpdateCanExecute();
        }

        /// <summary>
        /// Re-entrancy flag shared by colors_ListChanged and UpdateCanExecute.
        /// </summary>
        private bool isUpdatingCommand = false;
        protected virtual void UpdateCanExecute()
        {
            // If our command source is invoking us, then we have already set our internal properties
            // and we can skip doing any work.
            if (isUpdatingCommand)
            {
                return;
            }

            ICommand command = this.Command;

            if (command == null)
            {
                // With no command the control is enabled and the list is left as it is.
                this.IsEnabled = true;
                return;
            }
            else
            {
                try
                {
                    isUpdatingCommand = true;

                    // eventArgs carries the current array to CommandTool.CanExecute and carries
                    // back ReturnValue and UndoSource.
                    CommandCanExecuteParameter eventArgs = new CommandCanExecuteParameter(CommandParameter);

                    bool isEnabled = CommandTool.CanExecute(this, eventArgs);

                    this.IsEnabled = isEnabled;

                    // This has to be after CanExecute because that is when we set it
                    NMColor[] array = eventArgs.ReturnValue as NMColor[];
                    // The list is replaced only when contents differ, so an unchanged result
                    // raises no ListChanged. Any ListChanged raised here sees the flag set and
                    // skips Execute, though a non-empty list is still saved as the default.
                    if (AreEqual(array, colors) == false)
                    {

                        colors.Clear();
                        if (array != null)
                        {
                            colors.AddRange(array);
                            // The preview is taken from the last color only when no color has been
                            // picked yet.
                            if (colorExample.Tag == null && colors.Count > 0)
                            {
                                SetExampleColor(colors.Last());
                            }
                        }
                    }

                    colorArrayList.CurrentUndoSource = eventArgs.UndoSource;

                }
                finally
                {
                    isUpdatingCommand = false;
                }
            }

        }

        /// <summary>
        /// AreEqual
        /// </summary>
        private bool AreEqual(NMColor[] array, NMList<NMColor> list)
        {
            // A null array always counts as different, so a null ReturnValue clears the list; for
            // example, 2 colors and null give an empty list.
            if (array == null || array.Length != list.Count)
            {
                return false;
            }

            for (int i = 0; i < array.Length; i++)
            {
                // The comparison follows order and StringValue: [a,b] against [b,a] is unequal and
                // makes the list be replaced.
                if(array[i].StringValue != list[i].StringValue)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// GetDefaultColorArray
        /// </summary>
        private NMColor[] GetDefaultColorArray() 
        {
            // Returns the array that colors_ListChanged last stored.
            return Settings.Shared.DefaultColorArray;
        }


        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CommandTarget.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(ColorArrayEditor), new PropertyMetadata(null, new PropertyChangedCallback(OnCommandTargetChanged)));
        /// <summary>
        /// CommandTargetChanged
        /// </summary>
        private static void OnCommandTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorArrayEditor editor = (ColorArrayEditor)d;
            // A new target can change whether the command applies, so it is queried again.
            editor.UpdateCanExecute();
        }

        /// <summary>
        /// Gets the current colors as an array.
        /// </summary>
        public object CommandParameter
        {
            get
            {
                // A new array is built on each read, so callers never hold the live list.
                return colors.ToArray();
            }
        }

        #endregion CommandSource member functions
    }
}
