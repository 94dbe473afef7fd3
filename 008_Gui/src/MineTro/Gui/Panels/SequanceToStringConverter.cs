/*
 * Two-way converter between a sequence generator's name and the matching entry in the list offered
 * for binding. The name is resolved through SequenceProvider.Instance and then matched by
 * generator. Converting back returns the generator's Name.
 */
using System;
using System.Windows.Data;
using System.Linq;
using MineTro.Data.Styles.NumberingSequence;

namespace MineTro.Gui.Panels
{
    public class SequanceToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string sequenceFunctionName = value as string;
            if (sequenceFunctionName == null)
            {
                return null;
            }

            // First throws when no listed entry holds the resolved generator. A null or non-string
            // value returns null before this point.
            return SequenceProvider.AvailableSequenceForBinding.First(e => e.SequenceGenerator == SequenceProvider.Instance[sequenceFunctionName]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SequanceGeneratorInfo gen = value as SequanceGeneratorInfo;
            if (gen == null)
            {
                // Values that are not a SequanceGeneratorInfo convert back to null.
                return null;
            }
            return gen.SequenceGenerator.Name;
        }
    }
}
