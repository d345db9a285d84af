/*
 * Code-behind for the connect window. It uses the shared view model as its DataContext and asks it
 * to list top folders and bookmarks once the window has loaded. It also forwards mouse-wheel
 * scrolling from inner grids to the ScrollViewer that holds them.
 */
using RevitPlugin.UI.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RevitPlugin.UI.View
{
    /// <summary>
    /// Interaction logic for EgnyteConnect.xaml
    /// </summary>
    public partial class EgnyteConnect : Window
    {

        public EgnyteConnect()
        {
            InitializeComponent();
            DataContext = EgnyteConnectViewModel.GetDataContext();
            // Runs after layout is ready, so the listing fills a view that is already bound; it
            // works on the same singleton set as DataContext.
            Loaded += (sender, e) => EgnyteConnectViewModel.GetDataContext().ListTopFoldersAndBookmarks();
        }

        /// <summary>
        /// Marks the preview event handled so the inner control does not consume the wheel, then
        /// re-raises it as a MouseWheel event on the grid's parent. Only a Grid whose direct parent
        /// is a ScrollViewer scrolls; for any other sender the event is just swallowed.
        /// </summary>
        private void UIElement_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = MouseWheelEvent,
                    Source = sender
                };
                if (sender is Grid grid)
                {
                        
                    var parent = grid.Parent as ScrollViewer;
                    parent?.RaiseEvent(eventArg);
                }
            }
        }
    }
}
