// Converters.cs
//

#region

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using MineTro.Data;

#endregion //using

namespace MineTro.Gui
{
    /// <summary>
    /// Converts a integer to an offset for display
    /// </summary>
    public class LevelToIndentConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts the specified o.
        /// </summary>
        /// <param name = "o">The o.</param>
        /// <param name = "type">The type.</param>
        /// <param name = "parameter">The parameter.</param>
        /// <param name = "culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object o, Type type, object parameter,
                              CultureInfo culture)
        {
            return new Thickness((int) o*OutlineView.IndentSize, 0, 0, 0);
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name = "o">The o.</param>
        /// <param name = "type">The type.</param>
        /// <param name = "parameter">The parameter.</param>
        /// <param name = "culture">The culture.</param>
        /// <returns></returns>
        /// <exception cref = "NotSupportedException">A <see cref = "NotSupportedException" /> is always thrown when the <see
        /// 	 cref = "ConvertBack" /> method is called.</exception>
        public object ConvertBack(object o, Type type, object parameter,
                                  CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion //IValueConverter Members
    }

    /// <summary>
    /// Converts a integer to an offset for display
    /// </summary>
    public class LevelToWidthConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts the specified o.
        /// </summary>
        /// <param name = "o">The o.</param>
        /// <param name = "type">The type.</param>
        /// <param name = "parameter">The parameter.</param>
        /// <param name = "culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object o, Type type, object parameter,
                              CultureInfo culture)
        {
            return (int) o*OutlineView.IndentSize;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name = "o">The o.</param>
        /// <param name = "type">The type.</param>
        /// <param name = "parameter">The parameter.</param>
        /// <param name = "culture">The culture.</param>
        /// <returns></returns>
        /// <exception cref = "NotSupportedException">A <see cref = "NotSupportedException" /> is always thrown when the <see
        /// 	 cref = "ConvertBack" /> method is called.</exception>
        public object ConvertBack(object o, Type type, object parameter,
                                  CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion //IValueConverter Members
    }

    /// <summary>
    /// Converts a topic to a visibility depending on whether a note can be added to it
    /// </summary>
    public class CanAddNoteToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts the specified o.
        /// </summary>
        /// <param name = "o">The o.</param>
        /// <param name = "type">The type.</param>
        /// <param name = "parameter">The parameter.</param>
        /// <param name = "culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object o, Type type, object parameter,
                              CultureInfo culture)
        {
            var topic = (TopicNode) o;

            return topic.CanAddNote
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name = "o">The o.</param>
        /// <param name = "type">The type.</param>
        /// <param name = "parameter">The parameter.</param>
        /// <param name = "culture">The culture.</param>
        /// <returns></returns>
        /// <exception cref = "NotSupportedException">A <see cref = "NotSupportedException" /> is always thrown when the <see
        /// 	 cref = "ConvertBack" /> method is called.</exception>
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion //IValueConverter Members
    }
}
