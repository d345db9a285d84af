/*
 * Backs the cloud browser dialog with one reused view model: a mode chosen when the window is
 * opened, a folder tree, a bookmark list and the listing of the selected folder.
 * ListTopFoldersAndBookmarks resets and refills the tree and the bookmarks. Every folder view
 * model it makes is hooked to FolderChanged, which lists that folder on the server when it is
 * expanded or selected, and for the selected one also fills Items. Bookmarks become detached
 * folders that are listed the same way. Confirm ends the dialog according to the mode: a file goes
 * to EgnyteValidate, a folder becomes CurrentFolderPath. Because the instance is static, the mode,
 * file name and path carry over between openings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Egnyte.Api.Files;
using Egnyte.Api.Models;
using RevitPlugin.UI.View;
using RevitPlugin.UI.ViewModel.Helpers;
using RevitPlugin.Utility;
using RevitPlugin.Validators;

namespace RevitPlugin.UI.ViewModel
{
    /// <summary>
    /// The one view model of the cloud browser window (EgnyteConnect), shared by every opening:
    /// what the window is for (open a file, save the model, choose the links folder), the file
    /// name and the folder shown. The open checkboxes are the shared EgnyteOpenOptions. Each opening
    /// lists the server's top folders (Tree) and the user's bookmarks (BookmarkTree); a folder
    /// expanded or selected lists its folders, and the selected one also its files (listView1).
    /// </summary>
    internal class EgnyteConnectViewModel : ViewModelBase
    {
        public enum Modes
        {
            Open,
            Save,
            SaveLink
        }

        /// <summary>
        /// Created on the first GetDataContext and kept for the life of the process; every opening
        /// of the window binds to this same object.
        /// </summary>
        private static EgnyteConnectViewModel _dataContext;

        private string _fileName;
        private string _currentFolderPath = StringResources.serverDrive;
        private bool _isLoading;
        private FileFolderWrapper _selectedItem;

        /// <summary>
        /// Private, so the instance only comes from GetDataContext; the commands receive the window
        /// as their parameter instead of holding it.
        /// </summary>
        private EgnyteConnectViewModel()
        {
            ConfirmCommand = new RelayCommand(window => Confirm((EgnyteConnect)window));
            // Setting DialogResult on a window shown as a dialog closes it and makes ShowDialog
            // return false.
            CancelCommand = new RelayCommand(window => ((EgnyteConnect)window).DialogResult = false);
        }

        public Modes Mode { get; private set; }

        public bool IsOpenMode { get { return Mode == Modes.Open; } }
        public bool IsSaveMode { get { return Mode == Modes.Save; } }
        public bool IsSaveLinkMode { get { return Mode == Modes.SaveLink; } }

        public ObservableCollection<FolderViewModel> Folders { get; } = new ObservableCollection<FolderViewModel>();
        public ObservableCollection<BookMarkViewModel> Bookmarks { get; } = new ObservableCollection<BookMarkViewModel>();
        /// <summary>The selected folder's folders and files.</summary>
        public ObservableCollection<FileFolderWrapper> Items { get; } = new ObservableCollection<FileFolderWrapper>();

        public ICommand ConfirmCommand { get; }
        public ICommand CancelCommand { get; }

        /// <summary>True while a listing runs (circleProg).</summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChange("IsLoading");
            }
        }

        /// <summary>The folder or file chosen in listView1.</summary>
        public FileFolderWrapper SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChange("SelectedItem");
            }
        }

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

        /// <summary>
        /// Reads and writes the shared EgnyteOpenOptions rather than a field, so a checkbox change
        /// lands directly in the shared options and is still set at the next opening.
        /// </summary>
        public bool AuditChecked
        {
            get { return EgnyteOpenOptions.GetOpenOptions().Audit; }
            set { EgnyteOpenOptions.GetOpenOptions().Audit = value; OnPropertyChange("AuditChecked"); }
        }

        public bool LocalChecked
        {
            get { return EgnyteOpenOptions.GetOpenOptions().CreateNewLocal; }
            set { EgnyteOpenOptions.GetOpenOptions().CreateNewLocal = value; OnPropertyChange("LocalChecked"); }
        }

        public bool DetachChecked
        {
            get { return EgnyteOpenOptions.GetOpenOptions().Detach; }
            set { EgnyteOpenOptions.GetOpenOptions().Detach = value; OnPropertyChange("DetachChecked"); }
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

        /// <summary>
        /// The three Is...Mode flags are computed from Mode, which raises no change of its own, so
        /// each one is announced here for the bindings to pick up the new mode.
        /// </summary>
        private static EgnyteConnectViewModel GetDataContext(Modes mode)
        {
            EgnyteConnectViewModel dataContext = GetDataContext();
            dataContext.Mode = mode;
            dataContext.OnPropertyChange("IsOpenMode");
            dataContext.OnPropertyChange("IsSaveMode");
            dataContext.OnPropertyChange("IsSaveLinkMode");
            return dataContext;
        }

        /// <summary>Run when the window is loaded, so the listings come back on its thread.</summary>
        public async void ListTopFoldersAndBookmarks()
        {
            // Cleared first because the instance is reused, so nothing from the previous opening
            // stays in the tree or the listing.
            Folders.Clear();
            Bookmarks.Clear();
            Items.Clear();
            SelectedItem = null;
            FolderMetadata top = await ListFolder("/");
            // A failed listing gives null, and the empty list then leaves the tree empty instead
            // of throwing.
            foreach (FolderMetadata folder in top?.Folders ?? new List<FolderMetadata>())
            {
                Folders.Add(NewFolder(folder.Name, folder.Path, null));
            }

            Response bookmarks = await EgnyteApiHelpers.Instance.ListBookmarks();
            // When the bookmarks call fails, the list stays empty and no error is shown here.
            if (bookmarks.Status == ResponseStatus.Success)
            {
                foreach (BookmarkDetails bookmark in (List<BookmarkDetails>)bookmarks.Result)
                {
                    // The shown name is the last path segment: "/Shared/Projects/Tower" gives
                    // "Tower", and a path ending in "/" gives an empty name.
                    BookMarkViewModel bookMark = new BookMarkViewModel
                    {
                        ID = bookmark.Id,
                        Path = bookmark.Path,
                        Name = bookmark.Path.Substring(bookmark.Path.LastIndexOf('/') + 1)
                    };
                    bookMark.PropertyChanged += BookmarkChanged;
                    Bookmarks.Add(bookMark);
                }
            }
        }

        /// <summary>The folder's listing, or null when it failed (EgnyteApiHelpers logs it).</summary>
        private async Task<FolderMetadata> ListFolder(string path)
        {
            IsLoading = true;
            Response response = await EgnyteApiHelpers.Instance.ListFileFolders(path);
            IsLoading = false;
            // AsFolder turns the returned metadata into the folder's listing; any status other
            // than Success gives null, which every caller here treats as nothing to show.
            return response.Status == ResponseStatus.Success ? ((FileOrFolderMetadata)response.Result).AsFolder : null;
        }

        private FolderViewModel NewFolder(string name, string path, FolderViewModel parent)
        {
            FolderViewModel folder = new FolderViewModel
            {
                Name = name,
                Path = path,
                ParentFolder = parent,
                ChildFolders = new ObservableCollection<FolderViewModel>()
            };
            folder.PropertyChanged += FolderChanged;
            return folder;
        }

        private async void FolderChanged(object sender, PropertyChangedEventArgs e)
        {
            FolderViewModel folder = (FolderViewModel)sender;
            // Only becoming expanded or becoming selected triggers a listing; collapsing,
            // deselecting and any other property change return at once.
            if (!(e.PropertyName == "IsExpanded" && folder.IsExpanded) && !(e.PropertyName == "IsSelected" && folder.IsSelected))
            {
                return;
            }

            FolderMetadata listing = await ListFolder(folder.Path);
            if (listing == null)
            {
                return;
            }

            // Each listing replaces ChildFolders with new view models whose parent is this folder,
            // so the previous child view models, along with whatever was expanded under them, are
            // dropped.
            folder.ChildFolders = new ObservableCollection<FolderViewModel>(listing.Folders.Select(f => NewFolder(f.Name, f.Path, folder)));
            // Expanding a folder that is not selected only refreshes the tree. A selected folder
            // also replaces Items, folders first and then files, and clears SelectedItem because
            // the old choice is no longer listed.
            if (folder.IsSelected)
            {
                Items.Clear();
                SelectedItem = null;
                foreach (FolderViewModel child in folder.ChildFolders)
                {
                    Items.Add(child);
                }

                foreach (FileMetadata file in listing.Files)
                {
                    Items.Add(new FileViewModel(file.Name, file.Path, file.Checksum, file.EntryId, file.GroupId, file.LastModified,
                        file.Locked, file.LockInfoMetadata, file.NumberOfVersions, file.Size, file.UploadedBy));
                }
            }
        }

        /// <summary>Choosing a bookmark shows its folder, which becomes the selected folder.</summary>
        private void BookmarkChanged(object sender, PropertyChangedEventArgs e)
        {
            BookMarkViewModel bookMark = (BookMarkViewModel)sender;
            if (e.PropertyName == "IsSelected" && bookMark.IsSelected)
            {
                // The folder made here is not added to Folders, but NewFolder hooks it to
                // FolderChanged, so selecting it lists the bookmark's folder into Items like a
                // folder chosen in the tree.
                NewFolder(bookMark.Name, bookMark.Path, null).IsSelected = true;
            }
        }

        /// <summary>
        /// Open (and Restore_Backup): the chosen file goes to EgnyteValidate, which closes the window.
        /// Save and SaveLink: the chosen folder (in listView1, else in the trees) becomes
        /// CurrentFolderPath and the window closes with true.
        /// </summary>
        private void Confirm(EgnyteConnect window)
        {
            if (Mode == Modes.Open)
            {
                // In Open mode only a file counts: a selected folder, or nothing at all, leaves
                // the window open.
                if (SelectedItem is FileViewModel file)
                {
                    new EgnyteValidate(file, window).OpenFileValidate();
                }
                return;
            }

            // The choice in the listing wins over the tree's selected folder; with neither, the
            // window stays open.
            FolderViewModel folder = SelectedItem as FolderViewModel ?? FolderViewModel.SelectedItem as FolderViewModel;
            if (folder != null)
            {
                CurrentFolderPath = folder.Path;
                // Closes the dialog with true, so the caller can read CurrentFolderPath from this
                // shared instance.
                window.DialogResult = true;
            }
        }
    }
}
