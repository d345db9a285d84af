using System.IO;
using Newtonsoft.Json;
using RevitPlugin.Revit.Helpers;

namespace RevitPlugin.Utility
{
    internal static class JsonHelper
    {
        /// <summary>
        /// Writes the download info into the project's fileInfo.json and records the same file as
        /// the last download in the registry.
        /// </summary>
        public static void WriteDownloadInfo(DownloadInfo downloadInfo, BasicLocalPaths basicLocalPaths)
        {
            File.WriteAllText(basicLocalPaths.InfoFilePath, JsonConvert.SerializeObject(downloadInfo));
            RegistryHelper.Instance.WriteDownloadInfo(downloadInfo.FileName, downloadInfo.ServerPath);
            RegistryHelper.Instance.WriteLastModified(downloadInfo.LastModified);
        }
    }
}
