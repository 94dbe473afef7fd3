/*
 * Two one-way WPF value converters that turn an NMFont into something a control can show: a
 * FontFamily to render with, or a display name. Both resolve theme fonts through the main window
 * when it is an IFontSetProvider, and fall back when it is not.
 */
using System;
using System.Windows.Data;
using System.Windows;
using MineTro.Data;
namespace MineTro.Gui
{
    public class NMFontToFontFamilyConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            NMFont font = value as NMFont;
            // Null, a non-NMFont value, or no font set provider all yield the system caption font
            // family, so bound text always has a font to render with.
            if (font == null || CurrentFontSetProvider == null)
                return SystemFonts.CaptionFontFamily;
            return font.GetFontFamily(CurrentFontSetProvider);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotImplementedException();
        }

        #endregion

        IFontSetProvider CurrentFontSetProvider { get { return Application.Current.MainWindow as IFontSetProvider; } }
    }
    public class NMFontToDisplayNameConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            NMFont font = value as NMFont;
            // Theme fonts take their name from the provider, or an empty string without one. Other
            // fonts use Name directly, and anything that is not an NMFont shows as empty.
            return font != null ?
                 (font.IsThemeFont ? (CurrentFontSetProvider != null ? font.GetDisplayName(CurrentFontSetProvider) : "") : font.Name)
                : "";

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        IFontSetProvider CurrentFontSetProvider { get { return Application.Current.MainWindow as IFontSetProvider; } }
    }
}
