/*
 * Defines plain models for a recent-items list. A shared base holds Name and Path, a file model
 * picks its icon from the name's extension when it is built, and a folder model holds child
 * folders and recent files. Unlike the folder tree view model, these raise no change
 * notifications, so replacing a collection after binding does not refresh the view.
 */
using RevitPlugin.UI.ViewModel.Helpers;
using RevitPlugin.Utility;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System;
using System.Collections.ObjectModel;

namespace RevitPlugin.UI.ViewModel
{
    internal class RecentFileFolder
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }

    internal class RecentFileViewModel : RecentFileFolder
    {
        /// <summary>
        /// Name must be set before SetIcon, which reads it. A name with no extension leaves Icon
        /// null.
        /// </summary>
        public RecentFileViewModel(string name, string path)
        {
            Name = name;
            Path = path;
            SetIcon();
        }


        public BitmapImage Icon{ get; set; }
        public long Size { get; set; }
        public string DateModified { get; set; }
        public string FileSize { get; set; }

        /// <summary>
        /// Uses the same unit scaling as the main file view model, so 1048576 bytes gives group 2
        /// and "1 MB". It reads Size, which the constructor does not set.
        /// </summary>
        private void SetFileSize()
        {
            string[] sizes = { " B", " KB", " MB", " GB", " TB", " PB", " EB" };

            if (Size == 0)
            {
                FileSize = "0" + sizes[0];
            }
            else
            {
                //Account for -ve sizes in response: https://devzone.egnyte.com/forums/p/2104756/6777757.aspx
                long absoluteSize = Math.Abs(Size);

                var digitGroups = Convert.ToInt32(Math.Floor(Math.Log(absoluteSize, 1024)));
                var doubleVal = Math.Round(absoluteSize / Math.Pow(1024, digitGroups), 1);
                FileSize = Math.Sign(Size) * doubleVal + sizes[digitGroups];
            }
        }

        private void SetIcon()
        {
            string[] extensions = { "rvt", "zip", "pdf", "txt", "doc" };

            var fileInfo = new FileInfo(Name.ToLower());
            var fileExtension = fileInfo.Extension;

            if (!string.IsNullOrEmpty(fileExtension))
            {
                // Drops the leading dot so ext can match the list, for example ".pdf" becomes
                // "pdf". Other extensions fall back to the unknown icon.
                var ext = fileExtension.Remove(0, 1);
                if (extensions.Contains(ext))
                {
                    Icon = ImagesHelper.GetIcon(string.Format(StringResources.FileIcons, ext));
                }
                else
                {
                    Icon = ImagesHelper.GetIcon(string.Format(StringResources.FileIcons, "unknown"));
                }
            }
        }
    }

    internal class RecentFolderViewModel : RecentFileFolder
    {
        public BitmapImage Icon
        {
            get
            {
                // Does a fresh lookup on every read, because the folder icon is the same for every
                // item.
                return ImagesHelper.GetIcon(StringResources.FolderImage);
            }
        }

        public RecentFolderViewModel ParentFolder { get; set; }

        public ObservableCollection<RecentFolderViewModel> ChildFolders { get; set; }

        public ObservableCollection<RecentFileViewModel> RecentFiles { get; set; }
    }
}
