using System.Windows;
using System.Windows.Controls;



namespace RevitPlugin.UI.View
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        /// <summary>
        /// Window for long tasks; its buttons and text blocks carry no handlers in this code.
        /// </summary>
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
