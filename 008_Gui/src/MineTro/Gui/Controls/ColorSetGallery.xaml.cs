/*
 * A WPF color picker that builds a grid of 60 radio buttons, each tagged with an NMColor, and
 * keeps its SelectedColor dependency property, the checked button and an alpha slider in step.
 * Once loaded inside a window, it finds an IColorSetProvider on that window or its owner,
 * subscribes to ColorSetChanged, and uses that color set to paint the buttons and to feed the
 * NMColorToGradientConverter resource. A button click or a slider drag sets SelectedColor, whose
 * change callback raises the bubbling SelectedColorChanged event and re-syncs the buttons and
 * slider. The buttons carry Command only while the mouse is over the control.
 */
namespace MineTro.Gui.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;

    using MineTro.Data;
    using MineTro.Utils.Logging;
    using MineTro.Wpf;
    using MineTro.Wpf.Controls;
    using System.Collections.Generic;
    using System;
    /// <summary>
    /// Interaction logic for ColorSetGallery.xaml
    /// </summary>
    public partial class ColorSetGallery
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorSetGallery"/> class.
        /// </summary>
        public ColorSetGallery()
        {
            // Insert code required on object creation below this point.
            this.InitializeComponent();
            // The buttons must exist before GalleryColorSet is assigned, because its setter calls
            // UpdateColors, which walks allRadioButtons and would hit a null list if the order
            // were swapped.
            this.CreateColorRadioButtons();
            this.Loaded += this.ColorSetGallery_Loaded;
            // Until a provider is found on Loaded, the buttons are painted from the default color
            // set.
            GalleryColorSet = ColorSet.DefaultColorSet;
        }

        #endregion

        #region

        /// <summary>
        /// The is preview enabled property.
        /// </summary>
        public static readonly DependencyProperty IsPreviewEnabledProperty = DependencyProperty.Register(
            "IsPreviewEnabled", typeof(bool), typeof(ColorSetGallery), new UIPropertyMetadata(false));

        #endregion

        #region Fields
        /// <summary>
        /// Filled once in the constructor, column by column, six buttons per column.
        /// </summary>
        private List<RadioButton> allRadioButtons;

        public static readonly DependencyProperty AlphaBarVisibilityProperty = DependencyProperty.Register(
            "AlphaBarVisibility", typeof(Visibility), typeof(ColorSetGallery), new PropertyMetadata(Visibility.Visible));
        #endregion

        #region Properties
        public bool IsPreviewEnabled
        {
            get
            {
                return (bool)GetValue(IsPreviewEnabledProperty);
            }
            set
            {
                SetValue(IsPreviewEnabledProperty, value);
            }
        }

        public Visibility AlphaBarVisibility
        {
            get { return (Visibility)GetValue(AlphaBarVisibilityProperty); }
            set
            {
                SetValue(AlphaBarVisibilityProperty, value);
            }
        }

        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(NMColor), typeof(ColorSetGallery), new PropertyMetadata(null, SelectedColorPropertyChanged));

        public NMColor SelectedColor
        {
            get { return (NMColor)GetValue(SelectedColorProperty); }
            set
            {
                SetValue(SelectedColorProperty, value);
            }
        }

        /// <summary>
        /// The static callback forwards to the instance's virtual handler with the old and new
        /// values cast to NMColor.
        /// </summary>
        private static void SelectedColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            var control = (ColorSetGallery)source;
            control.OnSelectedColorChanged((NMColor)eventArgs.OldValue, (NMColor)eventArgs.NewValue);
        }

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<NMColor>), typeof(ColorSetGallery));

        public event RoutedPropertyChangedEventHandler<NMColor> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        /// <summary>
        /// When both values are non-null and have the same StringValue, it returns before raising
        /// the event or touching the buttons. A null new value still raises the event but leaves
        /// the buttons and slider as they were.
        /// </summary>
        protected virtual void OnSelectedColorChanged(NMColor oldValue, NMColor newValue)
        {
            if (newValue != null)
            {
                if (oldValue != null)
                {
                    if (newValue.StringValue == oldValue.StringValue)
                    {
                        return;
                    }
                }
            }

            var routedPropertyChangedEventArgs = new RoutedPropertyChangedEventArgs<NMColor>(oldValue, newValue)
            {
                RoutedEvent = ColorSetGallery.SelectedColorChangedEvent
            };
            RaiseEvent(routedPropertyChangedEventArgs);

            if (newValue == null)
            {
                return;
            }

            // Theme colors are compared without alpha, so a theme button stays checked whatever
            // alpha the selection carries; every other pairing needs an exact StringValue match.
            this.allRadioButtons.ForEach(a =>
            {
                var nMColor = a.Tag as NMColor;
                if (nMColor.IsThemeColor)
                {
                    if (newValue.IsThemeColor)
                    {
                        a.IsChecked = nMColor.GetThemeColorWithoutAlpha() == newValue.GetThemeColorWithoutAlpha();
                        return;
                    }
                }
                a.IsChecked = nMColor.StringValue == newValue.StringValue;
            });

            // The slider mirrors the alpha of a theme color; any other color resets it to 255,
            // fully opaque.
            if (newValue.IsThemeColor)
            {
                alphaSlider.Value = newValue.GetAlphaOfThemeColor();
            }
            else
            {
                alphaSlider.Value = 255;
            }
        }

        #region Command

        /// <summary>
        /// The command property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(ColorSetGallery), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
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
        #endregion

        #region Helper

        /// <summary>
        /// Loaded can fire before the control is in a window; the handler then stays attached and
        /// retries on the next Loaded, and it unsubscribes only after a window is found.
        /// </summary>
        private void ColorSetGallery_Loaded(object sender, RoutedEventArgs e)
        {

            var currentWindow = Window.GetWindow(this);
            if (currentWindow == null)
            {
                return;
            }
            this.Loaded -= this.ColorSetGallery_Loaded;
            IColorSetProvider colorSetProvider = currentWindow as IColorSetProvider;
            if (colorSetProvider == null && currentWindow != null && currentWindow.Owner is IColorSetProvider)
            {
                colorSetProvider = currentWindow.Owner as IColorSetProvider;
            }
            if (colorSetProvider == null)
            {
                Logger.Shared.Log(LogSeverity.Error, "Only valid for colorSetProviders");
                return;
            }
            colorSetProvider.ColorSetChanged += this.ColorSetGallery_ColorSetChanged;
            // Unsubscribing when the window closes drops the provider's reference to this control.
            currentWindow.Closed += (s, args) => colorSetProvider.ColorSetChanged -= this.ColorSetGallery_ColorSetChanged;
            // The converter is a shared resource, so setting its ColorSet here affects every later
            // conversion that goes through it.
            var converter = this.FindResource("NMColorToGradientConverter") as NMColorToGradientConverter;
            converter.ColorSet = colorSetProvider.ColorSet;
            GalleryColorSet = colorSetProvider.ColorSet;
            this.SelectedColor = this.SelectedColor == null ? null : new NMColor(this.SelectedColor.StringValue);
        }

        /// <summary>
        /// Attaching Command only while hovered means the buttons execute nothing after the mouse
        /// leaves.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            foreach (RadioButton u in this.allRadioButtons)
            {
                u.Command = this.Command;
                CommandPreview.SetIsPreview(u, this.IsPreviewEnabled);
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            foreach (RadioButton u in this.allRadioButtons)
            {
                u.Command = null;
            }
        }

        /// <summary>
        /// Each tag is resolved against GalleryColorSet. When the control is disabled the color
        /// becomes a gray whose weights add up to 1.0, so the result stays in 0–255; for example,
        /// opaque pure red gives 255 × (0.15 + 0.55) = 178.5, truncated to 178.
        /// </summary>
        private void UpdateColors()
        {
            foreach (RadioButton u in this.allRadioButtons)
            {
                var col = (u.Tag as NMColor).GetColor(this.GalleryColorSet);
                if (!this.IsEnabled)
                {
                    byte c = (byte)(255 * (col.ScR * .15 + col.ScG * .2 + col.ScB * 0.1 + col.ScA * 0.55));
                    col = System.Windows.Media.Color.FromRgb(c, c, c);
                }
                u.Background = new SolidColorBrush(col);
            }
        }

        /// <summary>
        /// When no provider is found, the current GalleryColorSet is kept and the buttons are not
        /// repainted, but it is still pushed to the converter.
        /// </summary>
        private void ColorSetGallery_ColorSetChanged(object sender, EventArgs e)
        {
            var currentWindow = Window.GetWindow(this);
            IColorSetProvider colorSetProvider = currentWindow as IColorSetProvider;
            if (colorSetProvider == null && currentWindow != null && currentWindow.Owner != null)
            {
                colorSetProvider = currentWindow.Owner as IColorSetProvider;
            }
            if (colorSetProvider != null)
            {
                this.GalleryColorSet = colorSetProvider.ColorSet;
            }
            var converter = this.FindResource("NMColorToGradientConverter") as NMColorToGradientConverter;
            converter.ColorSet = this.GalleryColorSet;
            this.SelectedColor = this.SelectedColor == null ? null : new NMColor(this.SelectedColor.StringValue);
        }

        #endregion

        /// <summary>
        /// Builds 10 columns of 6 buttons, with tags formatted as column-row, e.g. column 3, row 0
        /// gives "3-0". Row 0 of each column sits alone in a bordered box with a 10-unit bottom
        /// margin, and rows 1–5 stack in a second bordered box below it. The shared GroupName makes
        /// checking one button uncheck all the others across the grid.
        /// </summary>
        private void CreateColorRadioButtons()
        {
            this.allRadioButtons = new List<RadioButton>();

            for (int y = 0; y < 10; y++)
            {
                var panel = new StackPanel { Orientation = Orientation.Vertical };
                panel.Margin = new Thickness(0, 0, 2, 0);
                var secondaryPanel = new StackPanel { Orientation = Orientation.Vertical };
                for (int i = 0; i < 6; i++)
                {
                    var button = new RadioButton { Width = 12, Height = 12 };
                    button.Tag = new NMColor("{0}-{1}".FormatWith(y, i));
                    button.Background = Brushes.Black;
                    button.GroupName = "FontColors";
                    // CommandParameter and Tag hold the same NMColor instance.
                    button.CommandParameter = button.Tag;
                    button.Click += this.ColorRadioButton_Click;
                    this.allRadioButtons.Add(button);
                    if (i == 0)
                    {
                        var outernBorder = CreateBorder(button);
                        outernBorder.Margin = new Thickness(0, 0, 0, 10);
                        panel.Children.Add(outernBorder);
                    }
                    else
                    {
                        secondaryPanel.Children.Add(button);
                    }
                }
                panel.Children.Add(CreateBorder(secondaryPanel));
                this.mainStackPanel.Children.Add(panel);
            }
        }

        /// <summary>
        /// Wraps content in a one-pixel border with a fixed RGB color.
        /// </summary>
        public Border CreateBorder(UIElement content)
        {
            var ret = new Border();
            ret.Child = content;
            ret.BorderThickness = new Thickness(1);
            ret.BorderBrush = new SolidColorBrush(Color.FromRgb(236, 233, 216));
            return ret;
        }

        /// <summary>
        /// The tag's own NMColor is given the slider's alpha and then becomes SelectedColor, so the
        /// selection, the Tag and the CommandParameter are one object, and that button keeps this
        /// alpha on later clicks.
        /// </summary>
        private void ColorRadioButton_Click(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            NMColor col;
            col = rb.Tag as NMColor;
            col.SetAlphaOfThemeColor((byte)this.alphaSlider.Value);
            this.SelectedColor = col;
        }

        /// <summary>
        /// Reading falls back to the default set when none is assigned; every assignment repaints
        /// the buttons, even if the value is the same set.
        /// </summary>
        internal ColorSet GalleryColorSet
        {
            get { return this.colorSet ?? ColorSet.DefaultColorSet; }
            set
            {
                this.colorSet = value;
                this.UpdateColors();
            }
        }

        /// <summary>
        /// An IsEnabled change repaints the buttons in color or gray. An IsPreviewEnabled change
        /// pushes the flag to each button, guarded because XAML can set it during
        /// InitializeComponent, before the buttons exist.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var prop = UIElement.IsEnabledProperty;
            if (prop == e.Property)
            {
                this.UpdateColors();
            }
            else if (e.Property == IsPreviewEnabledProperty)
            {
                if (this.allRadioButtons != null)
                {
                    foreach (RadioButton u in this.allRadioButtons)
                    {
                        CommandPreview.SetIsPreview(u, this.IsPreviewEnabled);
                    }
                }
            }
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Runs only when the slider has focus, so the slider moves made in OnSelectedColorChanged
        /// do not loop back here. It edits a copy built from StringValue, ignores non-theme colors,
        /// and executes Command itself, since the slider has no command of its own. A value such as
        /// 128.7 truncates to byte 128.
        /// </summary>
        private void alphaSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.SelectedColor == null)
            {
                return;
            }

            if (!this.alphaSlider.IsFocused)
            {
                return;
            }
            var c = new NMColor(this.SelectedColor.StringValue);
            if (!c.IsThemeColor)
            {
                return;
            }
            c.SetAlphaOfThemeColor((byte)this.alphaSlider.Value);
            this.SelectedColor = c;
            if (this.Command != null)
            {
                this.Command.Execute(this.SelectedColor);
            }
        }

        #endregion

        #region fields
        private ColorSet colorSet;
        #endregion
    }

    /// <summary>
    /// Turns an NMColor into a frozen brush that fades from the resolved, fully opaque color to
    /// transparent along a 90-degree gradient.
    /// </summary>
    public class NMColorToGradientConverter : IValueConverter
    {
        #region properties
        /// <summary>
        /// Setting this raises no change notification, so only later Convert calls use the new set.
        /// </summary>
        private MineTro.Data.ColorSet colorSet;
        public MineTro.Data.ColorSet ColorSet
        {
            get
            {
                return this.colorSet;
            }
            set
            {
                this.colorSet = value;
            }
        }

        #endregion

        #region implement interface
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null until a ColorSet has been supplied, for example before the gallery's
            // Loaded handler has found a provider.
            if (this.ColorSet == null)
            {
                return null;
            }
            var e = value as MineTro.Data.NMColor;
            if ((e == null))
            {
                return null;
            }
            var color = e.GetColor(this.ColorSet);
            // Forcing alpha to 255 leaves the gradient as the only source of transparency.
            color.A = 255;
            var gradient = new LinearGradientBrush(color, Colors.Transparent, 90);
            // A frozen brush cannot be modified and can be shared by every target that uses it.
            gradient.Freeze();
            return gradient;
        }

        /// <summary>
        /// The conversion is one-way; converting back throws NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
