/*
 * WPF multi-value converter that builds a label from an array of resource IDs (first value) and an
 * array of project resources (second value). Each resource whose ID is in the array adds its short
 * name, or its resource name when the short name is empty. The names follow the converter
 * parameter, and converting back throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;
using MineTro.Data.ProjectManagement;
using System.Windows;
using MineTro.Data;
using MineTro.Wpf;

namespace MineTro.ProjectManagement.ValueConverters
{
    public class ProjectResourceIDArrayToStringConverter : System.Windows.Data.IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string[] ids = values[0] as string[];
            ProjectResource[] projectResources = values[1] as ProjectResource[];

            // If either value is not an array of the expected type, the label is an empty string.
            if (ids == null || projectResources == null)
                return String.Empty;

            IEnumerable<string> selectedProjectResourceNames = from p in projectResources
                                                               where ids.IndexOf(p.ResourceID) >= 0
                                                               select string.IsNullOrEmpty(p.ShortName) ? p.ResourceName : p.ShortName;

            // For example, parameter "Res:" with names A and B gives "Res: A|B"; the names follow
            // the order of the resource array, not the ID array.
            return String.Format("{0} {1}", parameter, String.Join("|", selectedProjectResourceNames.ToArray()));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
