using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// Picks a color with a slider for each of its red, green and blue channels, over a swatch of
    /// the color picked.
    /// </summary>
    public class ColorPicker : UserControl
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ColorPicker)d).OnColorChanged((Color)e.OldValue, (Color)e.NewValue)));

        public static readonly RoutedEvent ColorChangedEvent = EventManager.RegisterRoutedEvent("ColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));

        private readonly Slider red = Channel();
        private readonly Slider green = Channel();
        private readonly Slider blue = Channel();
        private readonly Rectangle swatch = new Rectangle { Height = 24, Stroke = Brushes.Gray, Fill = Brushes.Black };
        private bool updating;

        public ColorPicker()
        {
            var panel = new StackPanel();
            panel.Children.Add(swatch);
            foreach (Slider slider in new[] { red, green, blue })
            {
                slider.ValueChanged += (sender, e) => OnSliderChanged();
                panel.Children.Add(slider);
            }
            Content = panel;
        }

        private static Slider Channel()
        {
            return new Slider { Minimum = 0, Maximum = 255, SmallChange = 1, LargeChange = 16, IsSnapToTickEnabled = true, TickFrequency = 1 };
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color> ColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        private void OnSliderChanged()
        {
            if (!updating)
                Color = Color.FromArgb(Color.A, (byte)red.Value, (byte)green.Value, (byte)blue.Value);
        }

        private void OnColorChanged(Color oldValue, Color newValue)
        {
            updating = true;
            red.Value = newValue.R;
            green.Value = newValue.G;
            blue.Value = newValue.B;
            updating = false;
            swatch.Fill = new SolidColorBrush(newValue);
            RaiseEvent(new RoutedPropertyChangedEventArgs<Color>(oldValue, newValue, ColorChangedEvent));
        }
    }
}
