/*
 * Represents one folder node in a bound folder tree. It links to its parent and children and
 * raises change notifications for selection, expansion and replacement of the child list. It also
 * records the most recently selected folder in a static field shared by every instance. File-only
 * columns are replaced with fixed placeholder values, and two folders compare equal when their
 * paths match.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;
using Egnyte.Api.Exceptions;
using RevitPlugin.UI.ViewModel.Helpers;
using RevitPlugin.UI.View;
using RevitPlugin.Utility;

namespace RevitPlugin.UI.ViewModel
{
    internal class FolderViewModel : FileFolderWrapper
    {
        /// <summary>
        /// Shared across all instances and written only by the IsSelected setter. It is never
        /// cleared when a folder is deselected, so it keeps the last folder selected.
        /// </summary>
        private static object _selectedItem;
        private ObservableCollection<FolderViewModel> _childFolders;
        private bool _isSelected;
        private bool _isExpanded;

        public FolderViewModel()
        {
        }

        public static object SelectedItem
        {
            get { return _selectedItem; }
            private set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                }
            }
        }

        public bool IsBookmarked { get; set; }
        public BitmapImage Icon
        {
            get
            {
                return ImagesHelper.GetIcon(StringResources.FolderImage);
            }
        }

        public string FolderId { get; set; }
        /// <summary>
        /// These members hide the base members with new, so only code holding a FolderViewModel
        /// reference sees false and the single-space strings.
        /// </summary>
        public new bool Locked
        {
            get
            {
                return false;
            }
        }

        public new string UploadedBy
        {
            get
            {
                return " ";
            }
        }

        public new string DateModified
        {
            get
            {
                return " ";
            }
        }
        public FolderViewModel ParentFolder { get; set; }

        public ObservableCollection<FolderViewModel> ChildFolders
        {
            get
            {
                return _childFolders;
            }
            set
            {
                _childFolders = value;
                // Replacing the whole collection raises a notification so bound views pick up the
                // new list.
                OnPropertyChange("ChildFolders");
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    if (_isSelected == true)
                    {
                        _selectedItem = this;
                    }

                    OnPropertyChange("IsSelected");
                }
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // Notifies only on a real change, so setting the same value twice raises no event.
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChange("IsExpanded");

                }
            }

        }

        public override bool Equals(object obj)
        {
            var fvm = obj as FolderViewModel;
            if (fvm != null)
            {
                // Equality goes by Path alone, so two separate instances built for the same folder
                // count as equal.
                return this.Path.Equals(fvm.Path);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // Returns Name so the folder shows by its name wherever it is turned into text.
            return Name;
        }
    }
}
