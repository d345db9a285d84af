using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace RevitPlugin.UI.ViewModel.Converters
{
    public static class GridColumn
    {
        /// <summary>
        /// On a GridViewColumn this keeps Width at or above the value. Other elements just store
        /// it. The callback runs only when a value is set, so the 75 default never clamps a column
        /// by itself.
        /// </summary>
        public static readonly DependencyProperty MinWidthProperty =
            DependencyProperty.RegisterAttached(
             "MinWidth", typeof(double), typeof(GridColumn),
             new PropertyMetadata(75.0, (s, e) =>
             {
                 if (s is GridViewColumn column)
                 {
                     SetMinWidth(column);

                     ((INotifyPropertyChanged)column).PropertyChanged += (cs, ce) =>
                     {
                         if (ce.PropertyName == "ActualWidth")
                         {
                             SetMinWidth(column);
                         }
                     };
                 }
             }));

        private static void SetMinWidth(GridViewColumn column)
        {
            var t = (double)column.GetValue(MinWidthProperty);

            // An auto-sized column has Width NaN, and NaN < t is false, so auto columns are left
            // alone.
            if (column.Width < t)
            {
                column.Width = t;
            }
        }

        public static double GetMinWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(MinWidthProperty);
        }

        public static void SetMinWidth(DependencyObject obj, double value)
        {
            obj.SetValue(MinWidthProperty, value);
        }

        /// <summary>
        /// Mirror of MinWidth that caps Width from above. Here too the 75 default only matters once
        /// a value is set.
        /// </summary>
        public static readonly DependencyProperty MaxWidthProperty =
            DependencyProperty.RegisterAttached(
             "MaxWidth", typeof(double), typeof(GridColumn),
             new PropertyMetadata(75.0, (s, e) =>
             {
                 if (s is GridViewColumn column)
                 {
                     SetMaxWidth(column);

                     ((INotifyPropertyChanged)column).PropertyChanged += (cs, ce) =>
                     {
                         if (ce.PropertyName == "ActualWidth")
                         {
                             SetMaxWidth(column);
                         }
                     };
                 }
             }));

        private static void SetMaxWidth(GridViewColumn column)
        {
            var t = (double)column.GetValue(MaxWidthProperty);

            // NaN > t is false, so an auto-sized column is not capped.
            if (column.Width > t)
            {
                column.Width = t;
            }
        }

        public static double GetMaxWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(MaxWidthProperty);
        }

        public static void SetMaxWidth(DependencyObject obj, double value)
        {
            obj.SetValue(MaxWidthProperty, value);
        }
    }
}
