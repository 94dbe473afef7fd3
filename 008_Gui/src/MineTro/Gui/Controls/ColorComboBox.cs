/*
 * Shows colour choices as a combo box: each entry pairs a swatch rectangle with a caption and is
 * built once, in table order, from KnownColor.ColorTable. Items are found again by the colour of
 * their brush, not by their name.
 */
namespace MineTro.Gui.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Shapes;
	using System.Collections.Generic;
	using MineTro.Utils;
	using MineTro.Wpf.Controls;

	[DoNotObfuscate]
	class ColorComboBox : CommandComboBox
	{
		/// <summary>
		/// Adds one ComboBoxItem per table entry, and each item holds a ColorBrushItem as its
		/// content.
		/// </summary>
		public ColorComboBox()
		{
			foreach (KeyValuePair<string, SolidColorBrush> pair in KnownColor.ColorTable)
			{
				base.Items.Add(new ComboBoxItem { Content = new ColorBrushItem(pair.Key, pair.Value) });
			}
		}

		/// <summary>
		/// Returns the first ComboBoxItem whose content has the same brush colour as data, so two
		/// names with one colour both resolve to the earlier item. Returns null when data is not a
		/// ColorBrushItem or when nothing matches.
		/// </summary>
		public override object FindItemByData(object data)
		{
			if (data is ColorBrushItem)
			{
				foreach (object item in Items)
				{
					ComboBoxItem comboBoxItem = item as ComboBoxItem;
					ColorBrushItem ci1 = comboBoxItem.Content as ColorBrushItem;
					if (ci1 != null && ci1.Equals(data as ColorBrushItem))
						return comboBoxItem;
				}
			}
			return null;
		}

	}

	public class ColorBrushItem : StackPanel
	{
		public ColorBrushItem(string color, SolidColorBrush brush)
		{
			//设置StackPanel参数
			this.Height = double.NaN;
			this.Orientation = Orientation.Horizontal;

			//创建画的矩形
			Rectangle rectangle1 = new Rectangle();
			rectangle1.Height = double.NaN;
			rectangle1.Width = 25;
			rectangle1.Fill = brush;
			rectangle1.StrokeThickness = 1;
			rectangle1.Stroke = Brushes.DarkGray;
			rectangle1.Margin = new Thickness(1, 1, 1, 1);

			//创建颜色名称
			TextBlock textBlock1 = new TextBlock();
			// The caption is the fixed prefix plus the trimmed name, while ColorName below keeps
			// the name untrimmed; a null name leaves only the prefix.
			textBlock1.Text = "颜色: ";
			if (color != null)
			{
				textBlock1.Text += color.Trim();
			}
			textBlock1.Height = double.NaN;
			textBlock1.Width = double.NaN;
			textBlock1.Margin = new Thickness(1, 1, 1, 1);

			this.Children.Add(rectangle1);
			this.Children.Add(textBlock1);
			this.Brush = brush;
			this.ColorName = color;
		}
		public SolidColorBrush Brush { get; private set; }
		public string ColorName { get; set; }
		public override string ToString()
		{
			return ColorName;
		}

		/// <summary>
		/// Compares only Brush.Color and ignores ColorName. This is an overload taking
		/// ColorBrushItem, not an override of object.Equals.
		/// </summary>
		public virtual bool Equals(ColorBrushItem item)
		{
			if (ReferenceEquals(null, item)) return false;
			if (ReferenceEquals(this, item)) return true;
			return item.Brush.Color.Equals(this.Brush.Color);
		}

		
	}
}
