/*
 * Declares an empty internal class in the download and upload helpers namespace.
 */
namespace RevitPlugin.Revit.Helpers.DownloadUploadHelpers
{
    internal class DownloadManager
    {
    }
}
