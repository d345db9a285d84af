using System.Windows;
using RevitPlugin.Validators;

namespace RevitPlugin.UI.ViewModel
{
    /// <summary>
    /// View model of the save options: the shared EgnyteSaveOptions, and the warning label that
    /// NumericTextBox shows when a non-digit is typed.
    /// </summary>
    internal class SaveOptionsViewModel : ViewModelBase
    {
        private Visibility _islabelVisible = Visibility.Hidden;

        public int MaxBackup
        {
            get { return EgnyteSaveOptions.GetEgnyteSaveOptions().MaxBaxkup; }
            set { EgnyteSaveOptions.GetEgnyteSaveOptions().MaxBaxkup = value; }
        }

        public bool Compact
        {
            get { return EgnyteSaveOptions.GetEgnyteSaveOptions().Compact; }
            set { EgnyteSaveOptions.GetEgnyteSaveOptions().Compact = value; }
        }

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
