/*
 * Multi-value converter that picks a text foreground from the second bound value. When that value
 * is a TopicNodeView, it returns the current font colour of the node's text style. Any other value
 * yields a transparent brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using MineTro.Data;

namespace MineTro.Gui.Controls
{
    public class NMRichTextForegroundConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var selectedItem = values[0];
            var container = values[1] as TopicNodeView;

            if (container != null)
            {
                return container.TopicNodeStyle.TextStyle.CurrentFontColor;
            }

            return Brushes.Transparent;
        }

        /// <summary>
        /// Only one-way bindings are possible; converting back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
