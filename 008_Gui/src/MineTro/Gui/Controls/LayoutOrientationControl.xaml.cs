/*
 * Lets the user choose a layout angle by dragging PART_Slider, by clicking one of four compass
 * buttons (east 0, south 90, west 180, north 270) or by clicking a default button. The result is
 * exposed as the Angle and IsDefaultAngle dependency properties, and each raises a bubbling routed
 * event when it changes. Slider moves go to PART_Slider_AngleChanged, which checks the compass
 * button nearest the new angle, copies the angle into Angle and clears IsDefaultAngle. Button
 * clicks go the other way and write PART_Slider.Angle. The two handlers share the
 * internalContextBlock flag, so checking buttons from the slider is not handled as a user click,
 * and Command, CommandParameter and CommandTarget are forwarded to the slider.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MineTro.Wpf;
using LearnWPF.Effects;

namespace MineTro.Gui.Controls
{
    /// <summary>
    /// Interaction logic for LayoutOrientationControl.xaml
    /// </summary>
    public partial class LayoutOrientationControl : UserControl, ICommandSource
    {
        /// <summary>
        /// Registered in the static constructor with a default of 0.0; every change raises
        /// AngleChangedEvent through AngleProperty_Change.
        /// </summary>
        public static readonly DependencyProperty AngleProperty;
        public static readonly RoutedEvent AngleChangedEvent;

        /// <summary>
        /// Registered with a default of false, so the constructor's assignment of true is a real
        /// change and raises IsDefaultAngleChangedEvent once during construction.
        /// </summary>
        public static readonly DependencyProperty IsDefaultAngleProperty;
        public static readonly RoutedEvent IsDefaultAngleChangedEvent;

        public LayoutOrientationControl()
        {
            InitializeComponent();
            // Bindings in the markup that have no explicit source resolve against this control's
            // own properties.
            DataContext = this;


            // Slider moves are routed through PART_Slider_AngleChanged, and the four compass
            // buttons and the default button share one click handler that tells them apart by
            // sender.
            PART_Slider.AngleChanged += new RoutedPropertyChangedEventHandler<double>(PART_Slider_AngleChanged);
            east.Click += new RoutedEventHandler(OrientationClick);
            south.Click += new RoutedEventHandler(OrientationClick);
            west.Click += new RoutedEventHandler(OrientationClick);
            north.Click += new RoutedEventHandler(OrientationClick);
            @default.Click += new RoutedEventHandler(OrientationClick);
            IsDefaultAngle = true;


            // When the slider is disabled, the whole control is drawn in grayscale and stops
            // receiving mouse input; re-enabling it removes the effect and restores hit testing.
            PART_Slider.IsEnabledChanged += (o,s)=>
                {
                    var en = (Boolean)s.NewValue;

                    Effect = en ? null : new GrayScaleEffect();
                    IsHitTestVisible = en;
                };
        }


        private void OrientationClick(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored while PART_Slider_AngleChanged is checking buttons, so that
            // synchronisation cannot write an angle back into the slider.
            if (internalContextBlock)
                return;
            // Each compass button snaps the slider to a fixed angle; the default button matches
            // none of these tests and leaves the slider where it is.
            if (sender == east) PART_Slider.Angle = 0d;
            else
                if (sender == south) PART_Slider.Angle = 90d;
                else
                    if (sender == west) PART_Slider.Angle = 180d;
                    else
                        if (sender == north) PART_Slider.Angle = 270d;
            // Runs after the slider is set, so a compass click ends with IsDefaultAngle false and
            // only the default button leaves it true.
            IsDefaultAngle = sender == @default;
        }

        /// <summary>
        /// Re-entrancy flag stored in lock_contex; it is true only while PART_Slider_AngleChanged
        /// runs.
        /// </summary>
        private Boolean internalContextBlock
        {
            get
            {
               return lock_contex;

            }
            set
            {

                lock_contex = value;
            }
        }

        private void PART_Slider_AngleChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Set before the buttons are touched and cleared in finally, so an exception while
            // updating them still releases OrientationClick.
            internalContextBlock = true;
            try{


                // Splits the circle into four sectors around the compass angles. For example, 100
                // checks south, exactly 45 or 315 checks east, and exactly 135 or 225 checks west.
                // Out-of-range values such as -10 or 400 also check east.
                if (e.NewValue <= 45.0 || e.NewValue >= 315.0)
                {
                    east.IsChecked = true;
                }

                if (e.NewValue > 45.0 && e.NewValue < 135.0)
                {
                    south.IsChecked = true;
                }

                if (e.NewValue >= 135.0 && e.NewValue <= 225.0)
                {
                    west.IsChecked = true;
                }

                if (e.NewValue > 225.0 && e.NewValue < 315.0)
                {
                    north.IsChecked = true;
                }
            
            // Angle is copied from the slider's new value, and any slider move marks the angle as
            // no longer the default.
            Angle = e.NewValue;
            IsDefaultAngle = false;
            }finally
            {
                internalContextBlock = false;
            }
        }
        public double Angle
        {
            get
            {
                return (double)GetValue(AngleProperty);
            }
            set
            {
                SetValue(AngleProperty, value);
            }
        }
        /// <summary>
        /// Static callback shared by all instances; it unboxes the old and new values and hands
        /// them to the virtual OnAngleChanged.
        /// </summary>
        private static void AngleProperty_Change(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LayoutOrientationControl ctr = (LayoutOrientationControl)d;
            ctr.OnAngleChanged((double)e.OldValue, (double)e.NewValue);
        }
        /// <summary>
        /// Event can be used in XAML code
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> AngleChanged
        {
            add
            {
                AddHandler(AngleChangedEvent, value);
            }
            remove
            {
                RemoveHandler(AngleChangedEvent, value);
            }
        }
        /// <summary>
        /// Dispatches the <see cref="AngleChanged"/> event
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnAngleChanged(double oldValue, double newValue)
        {
            // Wraps the old and new angle in routed args tagged with AngleChangedEvent, which
            // bubbles up from this control.
            RoutedPropertyChangedEventArgs<double> e = new RoutedPropertyChangedEventArgs<double>(oldValue, newValue);
            e.RoutedEvent = LayoutOrientationControl.AngleChangedEvent;

            // Dispatch event
            RaiseEvent(e);
        }
        public bool IsDefaultAngle
        {
            get
            {
                return (bool)GetValue(IsDefaultAngleProperty);
            }
            set
            {
                SetValue(IsDefaultAngleProperty, value);
            }
        }


        private static void IsDefaultAngleProperty_Change(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LayoutOrientationControl ctr = (LayoutOrientationControl)d;
            ctr.OnIsDefaultAngleChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        /// <summary>
        /// Event can be used in XAML code
        /// </summary>
        public event RoutedPropertyChangedEventHandler<bool> IsDefaultAngleChanged
        {
            add
            {
                AddHandler(IsDefaultAngleChangedEvent, value);
            }
            remove
            {
                RemoveHandler(IsDefaultAngleChangedEvent, value);
            }
        }
        /// <summary>
        /// Dispatches the <see cref="IsDefaultAngleChanged"/> event
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnIsDefaultAngleChanged(bool oldValue, bool newValue)
        {
            RoutedPropertyChangedEventArgs<bool> e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue);
            e.RoutedEvent = LayoutOrientationControl.IsDefaultAngleChangedEvent;

            // Dispatch event
            RaiseEvent(e);
        }
        /// <summary>
        /// The command lives on PART_Slider, not on this control; CommandParameter and
        /// CommandTarget are read-only views of the slider's values.
        /// </summary>
        public ICommand Command
        {
            get
            {
                return PART_Slider.Command;
            }
            set
            {
                PART_Slider.Command = value;
            }
        }
        public object CommandParameter
        {
            get
            {
                return PART_Slider.CommandParameter;
            }
        }
        public IInputElement CommandTarget
        {
            get
            {
                return PART_Slider.CommandTarget;
            }
        }

        /// <summary>
        /// Registers the two dependency properties and two routed events once per type; both events
        /// bubble and carry the old and new values of the property's type.
        /// </summary>
        static LayoutOrientationControl()
        {
            AngleProperty = DependencyProperty.Register(ResourceStrings.GetDecodedString(23644), typeof(double),
                typeof(LayoutOrientationControl), new System.Windows.PropertyMetadata(0.0, (PropertyChangedCallback)AngleProperty_Change));

            AngleChangedEvent = EventManager.RegisterRoutedEvent(ResourceStrings.GetDecodedString(23622), RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<double>), typeof(LayoutOrientationControl));

            IsDefaultAngleProperty = DependencyProperty.Register(ResourceStrings.GetDecodedString(23668), typeof(bool),
                typeof(LayoutOrientationControl), new PropertyMetadata(false, (PropertyChangedCallback)IsDefaultAngleProperty_Change));

            IsDefaultAngleChangedEvent = EventManager.RegisterRoutedEvent(ResourceStrings.GetDecodedString(23655), RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<bool>), typeof(LayoutOrientationControl));
        }



        /// <summary>
        /// Backing storage for internalContextBlock; false means clicks are processed.
        /// </summary>
        private bool lock_contex = false;
    }
}
