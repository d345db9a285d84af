using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RevitPlugin.UI.ViewModel.Behaviors
{
    /// <summary>
    /// Walks the visual tree down to the children or up to the parents of an element.
    /// </summary>
    internal static class VisualHelpers
    {
        public static List<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            List<T> children = new List<T>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    children.Add(found);
                }
                children.AddRange(FindVisualChildren<T>(child));
            }
            return children;
        }

        /// <summary>
        /// The nearest parent of type T, not counting the element itself; null when there is none.
        /// </summary>
        public static T FindUpVisualTree<T>(DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }
    }
}
