using RevitPlugin.Utility;
using RevitPlugin.Validators;

namespace RevitPlugin.UI.ViewModel
{
    /// <summary>
    /// The one view model of the cloud browser window (EgnyteConnect), shared by every opening:
    /// what the window is for (open a file, save the model, choose the links folder), the file
    /// name and the folder shown. The open checkboxes are the shared EgnyteOpenOptions.
    /// </summary>
    internal class EgnyteConnectViewModel : ViewModelBase
    {
        public enum Modes
        {
            Open,
            Save,
            SaveLink
        }

        private static EgnyteConnectViewModel _dataContext;

        private string _fileName;
        private string _currentFolderPath = StringResources.serverDrive;

        private EgnyteConnectViewModel()
        {
        }

        public Modes Mode { get; private set; }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                OnPropertyChange("FileName");
            }
        }

        public string CurrentFolderPath
        {
            get { return _currentFolderPath; }
            set
            {
                _currentFolderPath = value;
                OnPropertyChange("CurrentFolderPath");
            }
        }

        public bool AuditChecked
        {
            get { return EgnyteOpenOptions.GetOpenoptions().Audit; }
            set { EgnyteOpenOptions.GetOpenoptions().Audit = value; OnPropertyChange("AuditChecked"); }
        }

        public bool LocalChecked
        {
            get { return EgnyteOpenOptions.GetOpenoptions().CreateNewLocal; }
            set { EgnyteOpenOptions.GetOpenoptions().CreateNewLocal = value; OnPropertyChange("LocalChecked"); }
        }

        public bool DetachChecked
        {
            get { return EgnyteOpenOptions.GetOpenoptions().Detach; }
            set { EgnyteOpenOptions.GetOpenoptions().Detach = value; OnPropertyChange("DetachChecked"); }
        }

        public static EgnyteConnectViewModel GetDataContext()
        {
            if (_dataContext == null)
            {
                _dataContext = new EgnyteConnectViewModel();
            }
            return _dataContext;
        }

        public static EgnyteConnectViewModel OpenDataContext()
        {
            return GetDataContext(Modes.Open);
        }

        public static EgnyteConnectViewModel SaveDataContext()
        {
            return GetDataContext(Modes.Save);
        }

        public static EgnyteConnectViewModel SaveLinkDataContext()
        {
            return GetDataContext(Modes.SaveLink);
        }

        private static EgnyteConnectViewModel GetDataContext(Modes mode)
        {
            EgnyteConnectViewModel dataContext = GetDataContext();
            dataContext.Mode = mode;
            return dataContext;
        }
    }
}
