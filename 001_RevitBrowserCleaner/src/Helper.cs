/*
 * Finds running Revit and RevitBrowserSubprocess processes whose executable has a given major file
 * version, and deletes that version's CefCache folder under the local application data directory.
 * Matching compares each process's FileMajorPart as text, so callers pass the bare major number,
 * e.g. "24", which also builds the folder name "Autodesk Revit 2024". Failures become return
 * values rather than exceptions: an unreadable process yields an empty version, and a failed
 * delete yields a message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace RevitBrowserCleaner
{
    internal class Helper
    {
        private const string RevitProcessName = "Revit";
        private const string RevitBrowserSubprocessName = "RevitBrowserSubprocess";

        internal static string GetFileMajorVersion(string fileName) => FileVersionInfo.GetVersionInfo(fileName).FileMajorPart.ToString();

        internal static string GetProcessMajorVersion(Process process)
        {
            // Reading MainModule can throw for a process that cannot be inspected or has already
            // exited; such processes fall through to an empty string, which never equals a
            // non-empty version.
            try
            {
                string filename = process?.MainModule?.FileName;

                if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                    return GetFileMajorVersion(filename);
            }
            catch { }

            return string.Empty;
        }

        internal static bool IsRevitProcessExists(string revitVersion)
        {
            Process[] processes = Process.GetProcessesByName(RevitProcessName);
            bool exists = processes.Any(x => GetProcessMajorVersion(x) == revitVersion);
            foreach (Process process in processes) process.Dispose();
            return exists;
        }

        internal static bool IsRevitBrowserSubprocessExists(string revitVersion)
        {
            Process[] processes = Process.GetProcessesByName(RevitBrowserSubprocessName);
            bool exists = processes.Any(x => GetProcessMajorVersion(x) == revitVersion);
            foreach (Process process in processes) process.Dispose();
            return exists;
        }

        internal static string RevitBrowserCacheDirectory(string revitVersion)
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", RevitProcessName, "Autodesk Revit 20" + revitVersion, "CefCache");

        internal static bool IsRevitBrowserCacheDirectoryExists(string revitVersion) => Directory.Exists(RevitBrowserCacheDirectory(revitVersion));

        internal static string ClearRevitBrowserCache(string revitVersion)
        {
            try
            {
                string path = RevitBrowserCacheDirectory(revitVersion);

                if(Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            catch (Exception e) { return "Exception: " + e.Message; }
            // Null means success, including when the folder was already absent; otherwise the
            // exception text is returned so the caller can report it and retry.
            return null;
        }

        /// <summary>
        /// An argument such as revitVersion=24 yields "24"; only the text between the first and
        /// second '=' is kept, and null is returned when no argument has the prefix.
        /// </summary>
        internal static string GetRevitVersionFromCommandLine() 
            => Environment.GetCommandLineArgs().Where(x => x.StartsWith("revitVersion=", StringComparison.OrdinalIgnoreCase)).FirstOrDefault()?.Split('=')[1];
    }
}
