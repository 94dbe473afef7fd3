/*
 * Wraps one or two delegates as a WPF value converter, so a binding can use a lambda in place of a
 * dedicated converter class.
 */
namespace MineTro.Wpf
{
    public class GenericConverter : System.Windows.Data.IValueConverter
    {
        private readonly System.Func<object, object> _convert;
        private readonly System.Func<object, object> _convertBack;

        public GenericConverter(System.Func<object, object> convert)
        {
            this._convert = convert;
        }

        public GenericConverter(System.Func<object, object> convert, System.Func<object, object> convertBack)
            : this(convert)
        {
            this._convertBack = convertBack;
        }

        /// <summary>
        /// The target type, parameter and culture are ignored. A direction with no delegate throws
        /// NotImplementedException, so the one-delegate constructor gives a converter that only
        /// converts forward.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (_convert == null)
                throw new System.NotImplementedException();

            return _convert(value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (_convertBack == null)
                throw new System.NotImplementedException();

            return _convertBack(value);
        }
    }
}
