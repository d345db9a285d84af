using RevitPlugin.UI.ViewModel.Helpers;
using RevitPlugin.Utility;
using System;
using System.Windows.Media.Imaging;

namespace RevitPlugin.UI.ViewModel
{
    /// <summary>
    /// BookMarkViewModel implements ViewModelBase
    /// </summary>
    /// <seealso cref="RevitPlugin.UI.ViewModel.ViewModelBase" />
    internal class BookMarkViewModel : ViewModelBase
    {
        #region PROPERTIES

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the folder identifier.
        /// </summary>
        /// <value>
        /// The folder identifier.
        /// </value>
        public string FolderId { get; set; }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        /// <value>
        /// The creation date.
        /// </value>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <value>
        /// The icon.
        /// </value>
        public BitmapImage Icon {
            // Builds the icon again on each read through the helper.
            get
            {
                return ImagesHelper.GetIcon(StringResources.FolderImage);
            }
        }

        /// <summary>
        /// Gets or sets the is selected.
        /// </summary>
        /// <value>
        /// The is selected.
        /// </value>
        private bool _isSelected;

        /// <summary>
        /// Gets or sets the is selected.
        /// </summary>
        /// <value>
        /// The is selected.
        /// </value>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Notifies only on a real change, so setting the same value raises no event.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChange("IsSelected");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified object  is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Two bookmarks are equal when their Path values are equal and case counts; ID, name
            // and folder are ignored.
            var other = obj as BookMarkViewModel;
            if (other != null)
            {
                // Throws if this bookmark's Path is null.
                return Path.Equals(other.Path);
            }
            return false;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash comes from Path, as Equals does, so equal bookmarks hash alike.
            return Path == null ? 0 : Path.GetHashCode();
        }

        #endregion
    }
}
