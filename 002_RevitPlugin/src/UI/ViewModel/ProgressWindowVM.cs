/*
 * Feeds a transfer's progress window. The factory methods bind one shared view model per transfer
 * kind to the window, and callers push percentages and time left through UpdateProgress or
 * SetProgressValue, which format them into Status. The close and minimize commands act on the
 * window passed as their parameter.
 */
using System;
using System.Windows;
using RevitPlugin.UI.View;

namespace RevitPlugin.UI.ViewModel
{
    /// <summary>
    /// Data context of the progress window of one transfer (ProgressWindows): its title, the
    /// percentage done, the time left, and "Closed" in CloseResult when the user closed it. One
    /// shared instance per kind lives until DestroyObject, so the progress handlers reach the
    /// one the window shows.
    /// </summary>
    internal class ProgressWindowVM : ViewModelBase
    {
        private static ProgressWindowVM _progressWindowVM;

        private int _progress;
        private string _status = "";

        private ProgressWindowVM(ProgressWindows kind, string title)
        {
            Kind = kind;
            Title = title;
            CloseCommand = new RelayCommand(window =>
            {
                // Set before Close, so anything reacting to the closing can tell that the user
                // closed the window.
                CloseResult = "Closed";
                ((Window)window).Close();
            });
            MinimizeCommand = new RelayCommand(window => ((Window)window).WindowState = WindowState.Minimized);
        }

        public ProgressWindows Kind { get; }

        public string Title { get; }

        public string CloseResult { get; set; }

        public RelayCommand CloseCommand { get; }

        public RelayCommand MinimizeCommand { get; }

        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                OnPropertyChange("Progress");
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChange("Status");
            }
        }

        public static ProgressWindowVM CentralUploadDataContext(ProgressWindow progressWindow)
        {
            return GetDataContext(progressWindow, ProgressWindows.CentralUpload, "Uploading the central model...");
        }

        public static ProgressWindowVM BackupUploadDataContext(ProgressWindow progressWindow)
        {
            return GetDataContext(progressWindow, ProgressWindows.BackupUpload, "Uploading the backup...");
        }

        public static ProgressWindowVM LinkUploadDataContext(ProgressWindow progressWindow)
        {
            return GetDataContext(progressWindow, ProgressWindows.LinkUpload, "Uploading links...");
        }

        public static void DestroyObject()
        {
            _progressWindowVM = null;
        }

        /// <summary>
        /// eta is the estimated time left in ticks.
        /// </summary>
        public void UpdateProgress(int percentage, long eta)
        {
            Progress = percentage;
            // Example: 42 and 900,000,000 ticks (90 seconds) give "42%    00:01:30 left"; hh shows
            // only the hours within a day, so 25 hours reads as 01.
            Status = percentage + "%    " + TimeSpan.FromTicks(eta).ToString(@"hh\:mm\:ss") + " left";
        }

        public void SetProgressValue(int percentage, long eta, int currentFile, int totalFiles)
        {
            UpdateProgress(percentage, eta);
            // Prefixed to the text UpdateProgress just set, e.g. "File 2 of 5    42%    00:01:30
            // left".
            Status = "File " + currentFile + " of " + totalFiles + "    " + Status;
        }

        private static ProgressWindowVM GetDataContext(ProgressWindow progressWindow, ProgressWindows kind, string title)
        {
            // The same kind reuses the existing object, which keeps its Progress, Status and
            // CloseResult until they are next set; another kind, or no object after DestroyObject,
            // makes a new one with that kind's title.
            if (_progressWindowVM == null || _progressWindowVM.Kind != kind)
            {
                _progressWindowVM = new ProgressWindowVM(kind, title);
            }
            // Bound on every call, so a new window of the same kind shows the shared object that
            // the handlers update.
            progressWindow.DataContext = _progressWindowVM;
            return _progressWindowVM;
        }
    }
}
