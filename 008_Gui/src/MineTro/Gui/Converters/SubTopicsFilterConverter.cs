/*
 * Serves as a one-way binding converter that narrows a sequence of topic nodes to default-type,
 * floating and callout topics. Convert returns a lazy LINQ query, so the filter runs each time the
 * binding target enumerates the result and reads the nodes' flags at that moment. ConvertBack
 * always throws, so values can only flow from source to target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace MineTro.Gui.Converters
{
    using Data;

    /// <summary>
    /// Filters a collection of topic nodes down to default topics, floating topics and callouts.
    /// </summary>
    public class SubTopicsFilterConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Anything that is not a sequence of TopicNode becomes null here, and Where then
            // throws ArgumentNullException, so the bound value must be such a sequence.
            var topicNodes = (value as IEnumerable<TopicNode>);

            // A node passes if any one of the three flags holds; a floating topic that is also a
            // callout still appears only once.
            var topics = topicNodes.Where(e => e.IsDefaultTopicType || e.IsFloatingTopic || e.IsCallout == true);

            return topics;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
