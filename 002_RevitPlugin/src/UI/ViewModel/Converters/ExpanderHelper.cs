using System.Windows;

namespace RevitPlugin.UI.ViewModel.Converters
{
    public class ExpanderHelper
    {
        /// <summary>
        /// Inherits lets a padding set on an Expander flow down to header elements in its template
        /// without setting it on each one. The default is zero.
        /// </summary>
        public static readonly DependencyProperty LeftHeaderPaddingProperty =
          DependencyProperty.RegisterAttached("LeftHeaderPadding",
              typeof(Thickness), typeof(ExpanderHelper),
              new FrameworkPropertyMetadata(new Thickness(0, 0, 0, 0),
                  FrameworkPropertyMetadataOptions.Inherits));

        public static void SetLeftHeaderPadding(DependencyObject element, Thickness value)
        {
            element.SetValue(LeftHeaderPaddingProperty, value);
        }
        public static Thickness GetLeftHeaderPadding(DependencyObject element)
        {
            return (Thickness)element.GetValue(LeftHeaderPaddingProperty);
        }
    }
}
