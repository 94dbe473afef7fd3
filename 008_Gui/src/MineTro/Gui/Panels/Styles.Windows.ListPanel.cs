namespace MineTro.Gui.Panels
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    using MineTro.Data.Styles.NumberingSequence;

    public class SequanceToExampleStringConverter : IValueConverter
    {
        /// <summary>
        /// Conversion between binded data(SequanceGeneratorInfo) to sequence string.
        /// </summary>
        /// <param name="value">Property binded to.</param>
        /// <param name="targetType">Output type.</param>
        /// <param name="parameter">Converter parameter.</param>
        /// <param name="culture">Culture</param>
        /// <returns>Sequence string example.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SequanceGeneratorInfo sequence = value as SequanceGeneratorInfo;
            if (sequence == null)
            {
                return value;
            }
            return sequence.SequenceGenerator.ConvertToSequenceString(2);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
