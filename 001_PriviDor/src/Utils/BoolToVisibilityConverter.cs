using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PriviDor.Utils
{
    /// <summary>
    /// Shows an element while the bound flag is true: true gives Visible, anything else Collapsed.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
