using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace RevitPlugin.UI.ViewModel.Converters
{
    internal class GridColumnWidthConverter : IValueConverter
    {
        /// <summary>
        /// Always returns null, so a bound width gets no value from it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var list = value as ListView;
            var actualWidth = list.ActualWidth;
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: converting back always throws.
            throw new NotSupportedException();
        }
    }
}
