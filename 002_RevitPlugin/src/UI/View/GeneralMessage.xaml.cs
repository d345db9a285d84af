/*
 * Message control with two button layouts: the parameterless constructor shows only Close, and the
 * bool constructor shows Yes and No and hides Close.
 */
using System.Windows;
using System.Windows.Controls;

namespace RevitPlugin.UI.View
{
    /// <summary>
    /// Interaction logic for GeneralMessage.xaml
    /// </summary>
    public partial class GeneralMessage : UserControl
    {
        public GeneralMessage()
        {
            InitializeComponent();
            Yes.Visibility = Visibility.Collapsed;
            No.Visibility = Visibility.Collapsed;
            Close.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Passing true or false gives the same Yes/No layout.
        /// </summary>
        public GeneralMessage(bool yesNo)
        {
            InitializeComponent();
            Yes.Visibility = Visibility.Visible;
            No.Visibility = Visibility.Visible;
            Close.Visibility = Visibility.Collapsed;
        }
    }
}
