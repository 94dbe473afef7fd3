/*
 * Converts a bound CultureInfo into a FlowDirection for one-way bindings: right-to-left cultures
 * give RightToLeft, and anything else, including null or a value that is not a CultureInfo, gives
 * LeftToRight.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MineTro.Wpf
{
    /// <summary>
    /// カルチャに対応する<see cref="FlowDirection"/>値に変換する
    /// </summary>
    public class CultureToFlowDirectionConverter : IValueConverter
    {
        #region IValueConverter メンバ

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CultureInfo info = value as CultureInfo;
            if (info != null && info.TextInfo.IsRightToLeft)
            {
                return FlowDirection.RightToLeft;
            }
            return FlowDirection.LeftToRight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // コンバート処理は一方通行
            throw new NotSupportedException();
        }

        #endregion
    }
}
