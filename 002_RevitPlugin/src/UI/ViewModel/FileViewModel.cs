/*
 * Wraps one file entry's metadata as a display-ready object. The constructor copies the raw values
 * into properties, then derives three things from them: a readable size, a local-time date string
 * and an icon based on the extension. It also turns the optional lock details into a
 * LockInfoModel. These derived values are computed once, so later changes to Size, LastModified or
 * Name do not update FileSize, DateModified or Icon.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Egnyte.Api.Files;
using RevitPlugin.UI.Models;
using RevitPlugin.UI.ViewModel.Helpers;
using RevitPlugin.Utility;

namespace RevitPlugin.UI.ViewModel
{
    internal class FileViewModel : FileFolderWrapper
    {
        public FileViewModel(string name, string path, string checkSum, string entryId, string groupId,
            DateTime lastModified, bool locked, LockInfoMetadata lockInfo,
            int numberOfVersions, long size, string uploadedBy)
        {
            // These assignments must come before the Set calls below, because those calls read
            // Size, LastModified and Name.
            Name = name;
            Path = path;
            CheckSum = checkSum;
            EntryId = entryId;
            GroupId = groupId;
            LastModified = lastModified;
            Locked = locked;
            NumberOfVersions = numberOfVersions;
            Size = size;
            UploadedBy = uploadedBy;

            SetFileSize();
            SetDateModified();
            SetIcon();
            MapLockInfo(lockInfo);
        }

        /// <summary>
        /// A null lockInfo leaves LockInfo null, so a file without lock details has no
        /// LockInfoModel.
        /// </summary>
        private void MapLockInfo(LockInfoMetadata lockInfo)
        {
            if (lockInfo != null)
            {
                LockInfo = new LockInfoModel(lockInfo.OwnerId, lockInfo.FirstName, lockInfo.LastName);
            }
        }

        public BitmapImage Icon { get; set; }
        public string CheckSum { get; set; }
        public string EntryId { get; set; }
        public string GroupId { get; set; }
        public DateTime LastModified { get; set; }
        public bool Locked { get; set; }
        public LockInfoModel LockInfo { get; set; }
        public int NumberOfVersions { get; set; }
        public long Size { get; set; }
        public string UploadedBy { get; set; }

        public string DateModified { get; set; }
        public string FileSize { get; set; }

        /// <summary>
        /// Picks the 1024-power unit by flooring the base-1024 log of the absolute size, then
        /// rounds to one decimal. For example, 1536 gives group 1 and 1.5, so "1.5 KB". A size of
        /// -2048 gives "-2 KB" because the sign is reapplied after scaling.
        /// </summary>
        private void SetFileSize()
        {
            string[] sizes = { " B", " KB", " MB", " GB", " TB", " PB", " EB" };

            // Zero is handled on its own because Math.Log of 0 is negative infinity, which cannot
            // serve as an index into the unit table.
            if (Size == 0)
            {
                FileSize = "0" + sizes[0];
            }
            else
            {
                //Account for -ve sizes in response: https://devzone.egnyte.com/forums/p/2104756/6777757.aspx
                var absoluteSize = Math.Abs(Size);

                var digitGroups = Convert.ToInt32(Math.Floor(Math.Log(absoluteSize, 1024)));
                var doubleVal = Math.Round(absoluteSize/Math.Pow(1024, digitGroups), 1);
                FileSize = Math.Sign(Size)*doubleVal + sizes[digitGroups];
            }
        }

        private void SetDateModified()
        {
            var dateFormat = "MMM dd, yyyy h:mm tt";
            // ToLocalTime treats an Unspecified kind as UTC. The pattern gives an abbreviated
            // month, a two-digit day, a four-digit year and 12-hour time with an AM/PM marker.
            DateModified = LastModified.ToLocalTime().ToString(dateFormat);
        }

        private void SetIcon()
        {
            string[] extensions = {"rvt", "zip", "pdf", "txt", "doc"};

            var fileInfo = new FileInfo(Name.ToLower());
            var fileExtension = fileInfo.Extension;

            if (!string.IsNullOrEmpty(fileExtension))
            {
                // Extension keeps its leading dot, which Remove strips. A name with no extension
                // gets no icon at all, and one outside the list, such as docx, gets the unknown
                // icon.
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
}
