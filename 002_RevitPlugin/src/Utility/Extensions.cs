using System;
using System.IO;

namespace RevitPlugin.Utility
{
    /// <summary>
    /// File and folder helpers that do nothing when the source is absent, and the size text used
    /// in the logs.
    /// </summary>
    internal static class Extensions
    {
        /// <summary>
        /// Deletes the folder with everything in it.
        /// </summary>
        public static void DirectoryDelete(this string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        public static void FileDelete(this string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Copies over an existing destination file.
        /// </summary>
        public static void FileCopy(this string sourcePath, string destinationPath)
        {
            if (File.Exists(sourcePath))
            {
                File.Copy(sourcePath, destinationPath, true);
            }
        }

        public static void FileSetLastWriteTimeUtc(this string path, DateTime lastWriteTimeUtc)
        {
            if (File.Exists(path))
            {
                File.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
            }
        }

        /// <summary>
        /// Size in the largest unit that keeps it at least 1, one decimal, e.g. 1536 gives "1.5 KB".
        /// </summary>
        public static string ToFileSizeString(this long size)
        {
            string[] sizes = { " B", " KB", " MB", " GB", " TB", " PB", " EB" };

            if (size == 0)
            {
                return "0" + sizes[0];
            }
            var absoluteSize = Math.Abs(size);
            var digitGroups = Convert.ToInt32(Math.Floor(Math.Log(absoluteSize, 1024)));
            var doubleVal = Math.Round(absoluteSize / Math.Pow(1024, digitGroups), 1);
            return Math.Sign(size) * doubleVal + sizes[digitGroups];
        }
    }
}
