using RevitPlugin.UI.ViewModel;
using System.Windows;

namespace RevitPlugin.UI.View
{
    /// <summary>
    /// Interaction logic for SaveOptions.xaml
    /// </summary>
    public partial class SaveOptions : Window
    {
        /// <summary>
        /// Empty save-options dialog; its grid holds no controls yet, so it shows nothing.
        /// </summary>
        public SaveOptions()
        {
            InitializeComponent();
        }
    }
}
