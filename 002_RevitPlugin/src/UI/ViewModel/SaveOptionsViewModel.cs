using System.Windows;

namespace RevitPlugin.UI.ViewModel
{
    /// <summary>
    /// View model of the save options: the warning label that NumericTextBox shows when a non-digit
    /// is typed.
    /// </summary>
    internal class SaveOptionsViewModel : ViewModelBase
    {
        private Visibility _islabelVisible = Visibility.Hidden;

        public Visibility IslabelVisible
        {
            get { return _islabelVisible; }
            set
            {
                _islabelVisible = value;
                OnPropertyChange("IslabelVisible");
            }
        }
    }
}
