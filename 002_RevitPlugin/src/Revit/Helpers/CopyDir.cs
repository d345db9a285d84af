using RevitPlugin.Utility;
using System;
using System.IO;

namespace RevitPlugin.Revit.Helpers
{
    /// <summary>
    /// Recursive directory copy that overwrites existing files.
    /// </summary>
    class CopyDir
    {
        public static void Copy(string sourceDirectory, string targetDirectory)
        {
            DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
            DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

            CopyAll(diSource, diTarget);
        }

        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                Directory.CreateDirectory(target.FullName);

                // Copy each file into the new directory.
                foreach (FileInfo fi in source.GetFiles())
                {
                    try
                    {
                        // A file that fails to copy is logged and skipped, so a copy can finish
                        // partly done.
                        fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
                    }
                    catch (Exception e) { LogManager.Instance.AddExceptionInLog(e); }
                }

                // Copy each subdirectory using recursion.
                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {
                    try
                    {
                        // A failed subfolder is logged and skipped and the rest continue.
                        DirectoryInfo nextTargetSubDir =
                        target.CreateSubdirectory(diSourceSubDir.Name);
                        CopyAll(diSourceSubDir, nextTargetSubDir);
                    }
                    catch (Exception e) { LogManager.Instance.AddExceptionInLog(e); }

                }
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
        }
    }
}
