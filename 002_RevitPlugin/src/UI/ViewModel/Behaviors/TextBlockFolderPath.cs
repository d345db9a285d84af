using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace RevitPlugin.UI.ViewModel.Behaviors
{
    internal class TextBlockFolderPath : Behavior<Grid>
    {
        public double MaxTextBlockWidth
        {
            get { return (double)GetValue(MaxFontSizeProperty); }
            set { SetValue(MaxFontSizeProperty, value); }
        }

        public static readonly DependencyProperty MaxFontSizeProperty =
        DependencyProperty.Register("MaxTextBlockWidth", typeof(double), typeof(TextBlockFolderPath), new PropertyMetadata(20d));

        protected override void OnAttached()
        {
            AssociatedObject.SizeChanged += (s, e) =>
            {
                CalculateFontSize();
            };
        }

        private void CalculateFontSize()
        {
            var maxWidth = MaxTextBlockWidth;

            List<TextBlock> textBlocks = VisualHelpers.FindVisualChildren<TextBlock>(AssociatedObject);

            var parrentGrid = VisualHelpers.FindUpVisualTree<System.Windows.Controls.Grid>(AssociatedObject);

            if (parrentGrid != null)
                textBlocks.First().MaxWidth = parrentGrid.ActualWidth * 0.8;
        }
    }
}
