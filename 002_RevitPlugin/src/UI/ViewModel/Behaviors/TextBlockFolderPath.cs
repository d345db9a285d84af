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
            get { return (double)GetValue(MaxTextBlockWidthProperty); }
            set { SetValue(MaxTextBlockWidthProperty, value); }
        }

        public static readonly DependencyProperty MaxTextBlockWidthProperty =
        DependencyProperty.Register("MaxTextBlockWidth", typeof(double), typeof(TextBlockFolderPath), new PropertyMetadata(20d));

        protected override void OnAttached()
        {
            AssociatedObject.SizeChanged += (s, e) =>
            {
                SetTextBlockMaxWidth();
            };
        }

        /// <summary>
        /// Caps the first TextBlock found inside the grid at 80% of the nearest ancestor Grid's
        /// width, e.g. 500 wide gives 400. The grid must contain at least one TextBlock, since
        /// First() throws on an empty list.
        /// </summary>
        private void SetTextBlockMaxWidth()
        {
            List<TextBlock> textBlocks = VisualHelpers.FindVisualChildren<TextBlock>(AssociatedObject);

            var parentGrid = VisualHelpers.FindUpVisualTree<System.Windows.Controls.Grid>(AssociatedObject);

            if (parentGrid != null)
                textBlocks.First().MaxWidth = parentGrid.ActualWidth * 0.8;
        }
    }
}
