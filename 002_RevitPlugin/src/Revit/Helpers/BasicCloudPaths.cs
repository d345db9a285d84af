/*
 * Builds the server-side paths for a workshared model, starting from a local document path.
 * Extract reads the model's central path through Revit's BasicFileInfo and drops the last four
 * characters of that file name to get the model name. It then loads that project's fileInfo.json
 * to get the server path of the central file. From the server folder it builds the central,
 * backup, backup zip, dat zip and default Links paths, joined with '/'. GetLinkFolderPath then
 * uses the central file's custom metadata to pick the link folder, falling back to the default.
 */
using System;

namespace RevitPlugin.Revit.Helpers
{
    using Autodesk.Revit.DB;
    using Newtonsoft.Json;
    using RevitPlugin.Revit.Helpers.CustomMetadata;
    using RevitPlugin.Utility;
    using System.IO;

    class BasicCloudPaths
    {
        public string CentralFilePath { get; set; }
        public string CentralFolderPath { get; set; }
        public string BackupFilePath { get; set;  }
        public string BackupFolderPath { get; set; }
        public string DatFilePath { get; set; }
        public string DefaultLinkFolderPath { get; set; }

        /// <summary>
        /// Leaves DefaultLinkFolderPath null, so it holds a value only after Extract sets it.
        /// </summary>
        private BasicCloudPaths() {
            CentralFilePath = string.Empty;
            CentralFolderPath = string.Empty;
            BackupFilePath = string.Empty;
            BackupFolderPath = string.Empty;
            DatFilePath = string.Empty;
        }

        public static BasicCloudPaths Extract(string docPath)
        {
            string fileFullName = new FileInfo(BasicFileInfo.Extract(docPath).CentralPath).Name;
            // Drops a four-character extension, for example "Tower.rvt" gives "Tower", which also
            // names the local project folder holding Data\fileInfo.json.
            string localFileName = fileFullName.Substring(0, fileFullName.Length - 4);
            string jsonDownloadInfoPath = System.IO.Path.Combine(StringResources.projectPath, localFileName, "Data\\fileInfo.json");
            DownloadInfo downloadInfo = JsonConvert.DeserializeObject<DownloadInfo>(File.ReadAllText(jsonDownloadInfoPath));
            // Splits the server path at its last '/', for example "/Shared/Proj/Tower.rvt" gives
            // the folder "/Shared/Proj" and the backup folder "/Shared/Proj/Tower_backup".
            int index = (downloadInfo.ServerPath).LastIndexOf("/");

            string serverFolderPath = (downloadInfo.ServerPath).Substring(0, index);

            BasicCloudPaths basicCloudPaths = new BasicCloudPaths();
            basicCloudPaths.CentralFilePath = downloadInfo.ServerPath;
            basicCloudPaths.CentralFolderPath = serverFolderPath;
            basicCloudPaths.BackupFolderPath = serverFolderPath + "/" + localFileName + "_backup";
            basicCloudPaths.BackupFilePath = serverFolderPath + "/" + localFileName + "_backup" + "/" + localFileName + ".zip";
            basicCloudPaths.DatFilePath = serverFolderPath + "/" + localFileName + "_backup" + "/" + "tempDat.zip";
            basicCloudPaths.DefaultLinkFolderPath = serverFolderPath + "/" + localFileName + "_backup" + "/" + "Links";

            return basicCloudPaths;
        }

        /// <summary>
        /// Returns the metadata's LinkFolderPath when it is not blank, and DefaultLinkFolderPath
        /// when the central has no metadata. It returns "" when the metadata exists but its link
        /// path is blank, or when reading fails (the exception is logged).
        /// </summary>
        public string GetLinkFolderPath()
        {
            try
            {
                CustomMetadataHelper cmh = new CustomMetadataHelper(CentralFilePath);
                WorksharedData wd = cmh.GetValue();
                if (wd == null)
                {
                    return DefaultLinkFolderPath;
                }
                else if (wd != null && !string.IsNullOrWhiteSpace(wd.LinkFolderPath))
                {
                    return wd.LinkFolderPath;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
            return "";
        }

    }
}
