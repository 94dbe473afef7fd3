namespace MineTro.Gui.ProjectManager
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using MineTro.Data;

	public class MyVisualHost : FrameworkElement
    {
        private DrawingVisual _child;

		public MyVisualHost()
        {
        }

		public DrawingVisual Child
        {
            get
            {
                return this._child;
            }
			set
            {
				if(this._child != value)
                {
					this.RemoveVisualChild(this._child);
                    this._child = value;
                    this.AddVisualChild(this._child);
                }
            }
        }

		protected override int VisualChildrenCount
        {
            get
            {
                return (this._child != null) ? 1 : 0;
            }
        }

		protected override Visual GetVisualChild(int index)
        {
			if(this._child == null)
            {
                throw new ArgumentOutOfRangeException();
            }

            return _child;
        }
    }

    public class TopicCheckbox : MyVisualHost
    {
        public const double HEIGHT = 20.0;
        public const double WIDTH = 20.0;

		private static readonly Brush _background = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        private static readonly Pen _unselectedPen = new Pen { Brush = new SolidColorBrush(Color.FromRgb(28, 81, 128)), Thickness = 2 };
		private static readonly Pen _checkedPen;
        static TopicCheckbox()
        {
            _checkedPen = new Pen(new SolidColorBrush(Color.FromRgb(33, 161, 33)), 1)
            {
                LineJoin = PenLineJoin.Round
            };
			_checkboxBrush = new SolidColorBrush(Color.FromRgb(33, 161, 33));
			_background.Freeze();
			_checkedPen.Freeze();
			_unselectedPen.Freeze();
			_checkboxBrush.Freeze();
        }

		public ThreeState Value
        {
            get { return (ThreeState)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
		public static DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(ThreeState), typeof(TopicCheckbox),
            new FrameworkPropertyMetadata(ThreeState.Unchecked, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValuePropertyChanged));

        public bool IsRoundCheckBox
        {
            get { return (bool)GetValue(IsRoundCheckBoxProperty); }
            set { SetValue(IsRoundCheckBoxProperty, value); }
        }
		public static DependencyProperty IsRoundCheckBoxProperty =
			DependencyProperty.Register("IsRoundCheckBox", typeof(bool), typeof(TopicCheckbox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, 
                                            IsRoundCheckBoxPropertyChanged));
            
        public TopicCheckbox()
            : base()
        {
            this.Height = HEIGHT;
            this.Width = WIDTH;
			this.Redraw();
			this.MouseUp += this.OnCheckboxClick;
        }

		/// <summary>
		/// Allow to change the value of the checkbox.
		/// </summary>
		private void OnCheckboxClick(object s, MouseButtonEventArgs e)
        {
            if(e.ChangedButton != MouseButton.Left)
            {
                return;
            }

			switch(Value)
            {
                case ThreeState.Indeterminate:
					Value = ThreeState.Unchecked;
                    break;
                case ThreeState.Unchecked:
					Value = ThreeState.Checked;
                    break;
                case ThreeState.Checked:
					Value = ThreeState.Indeterminate;
                    break;
                default:
                    Value = ThreeState.Checked;
                    break;
            }
			this.Redraw();
        }
        
		private void Redraw()
        {
            Size s = new Size(this.Width - 2, this.Height - 2);
            DrawingVisual drawing = new DrawingVisual();
            using (DrawingContext context = drawing.RenderOpen())
            {
				if(this.IsRoundCheckBox)
                {
					context.DrawEllipse(_background, _unselectedPen, new Point(this.Width / 2.0, this.Height / 2.0), 
                        this.Width / 2.0, this.Height / 2.0);
                    
                }
                else
                {
					context.DrawRectangle(_background, _unselectedPen, new Rect(new Point(1, 1), s));
                }

				switch(Value)
                {
                    case ThreeState.Checked:
						context.DrawGeometry(_checkboxBrush, _checkedPen, this.CreateCheckboxGeometry(this.IsRoundCheckBox));
                        break;
                    case ThreeState.Indeterminate:
						context.DrawRectangle(_checkedPen.Brush, _checkedPen, new Rect(5.5, 5.5, this.Width - 11, this.Height - 11));
                        break;
                }
            }

			this.Child = drawing;
        }        
        
        private Geometry CreateCheckboxGeometry(bool IsRound)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                if (IsRound)
                {
                    context.BeginFigure(new Point(5.0, 8.5), true, true);
                    context.LineTo(new Point(8.5, 13), true, true);
                    context.LineTo(new Point(14, 4), true, true);
                    context.LineTo(new Point(16.5, 6), true, true);
                    context.LineTo(new Point(8.5, 17), true, true);
                    context.LineTo(new Point(2.5, 10.5), true, true);
                }
                else
                {
                    context.BeginFigure(new Point(5.5, 8.5), true, true);
                    context.LineTo(new Point(8.5, 13), true, true);
                    context.LineTo(new Point(14, 4), true, true);
                    context.LineTo(new Point(16.5, 6), true, true);
                    context.LineTo(new Point(8.5, 17), true, true);
                    context.LineTo(new Point(3, 11), true, true);
                }
            }
            geometry.Freeze();
            return geometry;
        }


        #region Property Changed Callbacks

        private static void ValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
			((TopicCheckbox)d).Redraw();
        }

        private static void IsRoundCheckBoxPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
			((TopicCheckbox)d).Redraw();
        }

        #endregion


		private static readonly Brush _checkboxBrush;
    }

}
