// Stand-in for DevComponents.WpfDock (not served by any registry): gives a document tab's border its
// margin from the tab's place in its tab strip. The first tab has none; every other tab overlaps its
// left neighbour by the width of its left border edge, so that neighbours share one edge.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DevComponents.WpfDock.Primitives
{
    public class TabItemMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var border = value as Border;
            var item = border == null ? null : border.TemplatedParent as TabItem;
            ItemsControl strip = item == null ? null : ItemsControl.ItemsControlFromItemContainer(item);
            if (strip == null || strip.ItemContainerGenerator.IndexFromContainer(item) <= 0)
                return new Thickness(0);
            return new Thickness(-border.BorderThickness.Left, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
