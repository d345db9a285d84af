using RevitPlugin.UI.Model;

namespace RevitPlugin.UI.ViewModel
{
    /// <summary>
    /// Common base of the file and folder entries of a cloud listing: the listing entry (Files)
    /// with its modified date as shown.
    /// </summary>
    internal class FileFolderWrapper : Files
    {
        public string DateModified { get; set; }
    }
}
