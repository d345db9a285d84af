using System.Windows;
using System.Windows.Controls;

namespace RevitPlugin.UI.ViewModel.Converters
{
    public class ListViewHelper
    {
        public static readonly DependencyProperty HorizontalPropFillOfBlankSpaceProperty =
            DependencyProperty.RegisterAttached("HorizontalPropFillOfBlankSpace",
            typeof(bool),
            typeof(ListViewHelper),
            new UIPropertyMetadata(false, OnHorizontalPropFillChanged));

        public static bool GetHorizontalPropFillOfBlankSpace(ListView grid)
        {
            return (bool)grid.GetValue(HorizontalPropFillOfBlankSpaceProperty);
        }
        public static void SetHorizontalPropFillOfBlankSpace(ListView grid, bool value)
        {
            grid.SetValue(HorizontalPropFillOfBlankSpaceProperty, value);
        }

        /// <summary>
        /// Setting true hooks Loaded and setting false unhooks it. Setting true twice adds the
        /// handler twice.
        /// </summary>
        private static void OnHorizontalPropFillChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ListView listView)) return;

            if ((bool)e.NewValue)
            {
                listView.Loaded += List_Loaded;
            }
            else
            {
                listView.Loaded -= List_Loaded;
            }
        }

        private static void List_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is ListView mainListView)) return;
            // The width measured at load becomes the minimum, so the list can grow but not shrink
            // below its initial size.
            mainListView.MinWidth = mainListView.ActualWidth;
        }
    }
}
