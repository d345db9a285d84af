/*
 * Manages the per-user RevitTemp folder. MakeTempDir creates it if absent, ClearTemp() deletes its
 * top-level files and logs this, and ClearTemp(path) deletes only the file with that full path.
 */
using System.IO;
using System.Runtime.ExceptionServices;
namespace RevitPlugin.Utility
{
    class TempDirectoryMgmt
    {
        public void ClearTemp()
        {
            if (System.IO.Directory.Exists(StringResources.tempStoragePath))
            {
                DirectoryInfo tempFol = new DirectoryInfo(StringResources.tempStoragePath);
                // GetFiles is not recursive, so subfolders keep their files. A file whose delete
                // fails is skipped.
                foreach (FileInfo fileData in tempFol.GetFiles())
                {
                    try
                    {
                        fileData.Delete();
                    }
                    catch
                    { }
                }
            }
            LogManager.Instance.UploadDownloadSuccessEntry(StringResources.tempCleared);
        }
        public void ClearTemp(string temp)
        {
            // No existence check here, so a missing folder throws.
            DirectoryInfo tempFol = new DirectoryInfo(StringResources.tempStoragePath);
            foreach (FileInfo fileData in tempFol.GetFiles())
            {
                if (fileData.FullName == temp)
                {
                    fileData.Delete();
                }
            }
        }
        public void MakeTempDir()
        {
            string tempFolderPath = StringResources.TempFolderPath();
            if (!Directory.Exists(tempFolderPath))
            {
                Directory.CreateDirectory(tempFolderPath);
            }
        }
    }
}
