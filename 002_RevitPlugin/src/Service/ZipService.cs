/*
 * Unpacks a zip archive into a fresh folder under the system temp path and lists the files there.
 * The folder is named with a new GUID and is created by ExtractToDirectory. Only files directly in
 * that folder are listed, not files in its subfolders.
 */
using RevitPlugin.Base;
using RevitPlugin.Model;
using System;
using System.IO;
using System.IO.Compression;

namespace RevitPlugin.Service
{
    internal class ZipService
    {
        private FileDetailsList fileDetailList;

        public ZipService(string path)
        {
            fileDetailList = GetFileList(path);
        }
        public ZipService()
        {
            fileDetailList = new FileDetailsList();
        }

        public FileDetailsList GetFileList(string path)
        {
            string tempPath = CreateTempFolder();
            ZipFile.ExtractToDirectory(path, tempPath);
            FileDetailsList fileDetailList = ReadFiles(tempPath);
            fileDetailList.TempPath = tempPath;
            return fileDetailList;
        }

        /// <summary>
        /// Only builds the path; nothing is created on disk here.
        /// </summary>
        private string CreateTempFolder()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        }

        private FileDetailsList ReadFiles(string path)
        {
            // Also replaces the instance's list, recording the extracted folder as zipPath with
            // isZip set to false.
            fileDetailList = new FileDetailsList();
            fileDetailList.isZip = false;
            fileDetailList.zipPath = path;
            foreach (var file in Directory.GetFiles(path))
            {
                fileDetailList.Add(file);
            }

            return fileDetailList;
        }
    }
}
