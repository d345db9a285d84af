using System.IO;
using RevitPlugin.Revit.Helpers;

namespace RevitPlugin.Utility
{
    internal static class DirectoryHelper
    {
        /// <summary>
        /// Creates the project's local folder layout: Central with its backup and Links folders,
        /// Data with its temp folders, and the zip folder.
        /// </summary>
        public static void CreateAllDirectories(BasicLocalPaths paths)
        {
            Directory.CreateDirectory(paths.CentralFolderPath);
            Directory.CreateDirectory(paths.BackupFolderPath);
            Directory.CreateDirectory(paths.LinkFolderPath);
            Directory.CreateDirectory(paths.DataFolderPath);
            Directory.CreateDirectory(paths.TempFolderPath);
            Directory.CreateDirectory(paths.TempDatFolderPath);
            Directory.CreateDirectory(Path.GetDirectoryName(paths.BackupZipPath));
        }
    }
}
