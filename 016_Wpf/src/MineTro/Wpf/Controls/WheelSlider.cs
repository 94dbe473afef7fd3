using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// A round slider: dragging on the wheel sets <see cref="Angle"/> (degrees clockwise from
    /// east, 0 to 360) to the direction of the pointer from the center, and runs the command with
    /// the new angle.
    /// </summary>
    public class WheelSlider : Control, ICommandSource
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(WheelSlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((WheelSlider)d).OnAngleChanged((double)e.OldValue, (double)e.NewValue)));

        public static readonly RoutedEvent AngleChangedEvent = EventManager.RegisterRoutedEvent("AngleChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(WheelSlider));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(WheelSlider));

        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(WheelSlider));

        public WheelSlider()
        {
            MinWidth = MinHeight = 40;
        }

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<double> AngleChanged
        {
            add { AddHandler(AngleChangedEvent, value); }
            remove { RemoveHandler(AngleChangedEvent, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        public object CommandParameter
        {
            get { return Angle; }
        }

        private void OnAngleChanged(double oldValue, double newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, AngleChangedEvent));
            CommandTool.Execute(this);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            CaptureMouse();
            SetAngleFromPointer(e);
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsMouseCaptured)
                SetAngleFromPointer(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
        }

        private void SetAngleFromPointer(MouseEventArgs e)
        {
            Vector direction = e.GetPosition(this) - new Point(ActualWidth / 2, ActualHeight / 2);
            double angle = Math.Atan2(direction.Y, direction.X) * 180 / Math.PI;
            Angle = Math.Round(angle < 0 ? angle + 360 : angle);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            double radius = Math.Min(ActualWidth, ActualHeight) / 2 - 1;
            double radians = Angle * Math.PI / 180;
            drawingContext.DrawEllipse(Brushes.Transparent, new Pen(Brushes.Gray, 1), center, radius, radius);
            drawingContext.DrawLine(new Pen(Brushes.Black, 2), center, center + new Vector(Math.Cos(radians), Math.Sin(radians)) * radius);
        }
    }
}
