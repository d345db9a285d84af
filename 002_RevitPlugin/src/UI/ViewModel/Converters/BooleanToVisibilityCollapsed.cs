using System;
using System.Windows;
using System.Windows.Data;

namespace RevitPlugin.UI.ViewModel.Converters
{
    internal class BooleanToVisibilityCollapsed : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed true shows the element; false, null and non-bool values all collapse
            // it.
            if (value is bool && (bool)value) return Visibility.Visible;
            // always return Collapsed for all other values
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden and Collapsed both map back to false.
            if (value is Visibility && (Visibility)value == Visibility.Visible) return true;
            return false;
        }
    }
}
