using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MineTro.Utils;

namespace MineTro.Gui.Printing
{
	public class HandoutStylePreview : Canvas
	{
		private PageGridLayout mp ;

		#region Constructor, Dependency Property, Property

		private static readonly Size PreviewContainerSize = new Size(55, 70);
		private static readonly Pen PreviewPen = new Pen(Brushes.Black, 1);

		#region OrderByHorizontal

		public static DependencyProperty OrderByHorizontalProperty =
		  DependencyProperty.Register(ResourceStrings.GetDecodedString(24724), typeof(bool), typeof(HandoutStylePreview),
		  new PropertyMetadata(true, HandleValuePropertyChanged));

		public bool OrderByHorizontal
		{
			get
			{
				return (bool)this.GetValue(OrderByHorizontalProperty);
			}
			set
			{
				this.SetValue(OrderByHorizontalProperty, value);
			}
		}

		#endregion

		#region SlidesPerPage

		public static DependencyProperty SlidesPerPageProperty =
		  DependencyProperty.Register("SlidesPerPage", typeof(int), typeof(HandoutStylePreview),
		  new PropertyMetadata(1, HandleValuePropertyChanged));

		public int SlidesPerPage
		{
			get
			{
				return (int)this.GetValue(SlidesPerPageProperty);
			}
			set
			{
				this.SetValue(SlidesPerPageProperty, value);
			}
		}

		#endregion

		private static void HandleValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var me = (HandoutStylePreview)d;
			me.setupMultiPagePrinter();
		}

		public HandoutStylePreview()
		{
			setupMultiPagePrinter();
		}

		#endregion

		void setupMultiPagePrinter()
		{
			var mc = this.Children;
			mc.Clear();

			mp = new PageGridLayout(SlidesPerPage, PreviewContainerSize,new Thickness(3,5,3,8), 0,0, OrderByHorizontal);
			for(int i = 0; i < SlidesPerPage; ++i)
			{
				var s = new TextBlock(){Text = (i+1).ToString(), Margin = new Thickness(1)};
				s.TextAlignment = TextAlignment.Center;
				var box = new Viewbox(){Child = s, Stretch = Stretch.Uniform};
				RenderOptions.SetBitmapScalingMode(box, BitmapScalingMode.HighQuality);
				box.Width = mp.CellSize.Width;
				box.Height = mp.CellSize.Height;
				Children.Add(box);
				SetLeft(box, mp.CellOrigins[i].X);
				SetTop(box, mp.CellOrigins[i].Y);
			}
			RenderingHelper.InvalidateRender(this);
		}

		protected override void OnRender(DrawingContext dc)
		{
			dc.DrawRectangle(Brushes.White, PreviewPen, new Rect(PreviewContainerSize));
			if(mp != null)
				mp.DrawPages(dc, mp.CellOrigins.Length, 1, 3);
		}

		protected override Size MeasureOverride(Size constraint)
		{
			base.MeasureOverride(constraint);
			return PreviewContainerSize;
		}
	}
}
