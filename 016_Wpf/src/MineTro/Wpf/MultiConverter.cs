/*
 * Chains value converters named in the binding parameter. A semicolon-separated string is split
 * into resource keys, each key is looked up through Application.Current, and the value is passed
 * through the converters found, from left to right.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using MineTro.Utils.Logging;

namespace MineTro.Wpf {
    public class MultiConverter : IValueConverter {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            List<IValueConverter> converters = new List<IValueConverter>();

            if(parameter is string) {
                foreach(string res in (parameter as string).Split(';')) {
                    var converter = Application.Current.TryFindResource(res);
                    if(converter is IValueConverter) {
                        converters.Add(converter as IValueConverter);
                    } else {
                        // Keys that resolve to nothing or to a non-converter are logged as
                        // warnings and skipped, so the chain continues with the rest.
                        Logger.Shared.Log(LogSeverity.Warning, "Resource for converter not found: ", res);
                    }
                }
            }

            // Each step's output feeds the next and gets a null parameter; with no usable
            // converters the value comes back unchanged.
            foreach(var c in converters) {
                value = c.Convert(value, targetType, null, culture);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }

        #endregion
    }
}
