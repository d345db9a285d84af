/*
 * Builds the local folder layout of one project in two ways. Extract starts from an open document
 * and treats the central file's folder as a child of the project folder. Create starts from a
 * central file name and puts the project under StringResources.projectPath. Both produce the same
 * shape: a project folder with a Central folder that holds <name>.rvt, <name>_backup and Links.
 * Beside it is a Data folder holding temp, tempDat, tempDat.zip and fileInfo.json, and the backup
 * zip goes under StringResources.projectZip.
 */
using RevitPlugin.Utility;
using System;
using System.IO;

namespace RevitPlugin.Revit.Helpers
{
    class BasicLocalPaths
    {
       public string DocName { get; set; }
       public string ProjectFolder { get; set; }
       public string CentralFilePath { get; set; }
       public string CentralFolderPath { get; set; }
       public string BackupFolderPath { get; set; }
       public string DataFolderPath { get; set; }
       public string BackupZipPath { get; set; }
       public string DatFilePath { get; set; }
       public string TempFolderPath { get; set; }
       public string TempDatFolderPath { get; set; }
       public string InfoFilePath { get; set; }
       public string LinkFolderPath { get; set; }

        /// <summary>
        /// Only three properties get empty defaults here; the others stay null until the object
        /// initializer in Extract or Create fills them.
        /// </summary>
        private BasicLocalPaths() {
            CentralFilePath = string.Empty;
            CentralFolderPath = string.Empty;
            DatFilePath = string.Empty;
        }

        public static BasicLocalPaths Extract(string docPath)
        {
            // All paths below come from the document's recorded central path, not from the
            // document's own path.
            string centralFilePath = Autodesk.Revit.DB.BasicFileInfo.Extract(docPath).CentralPath;
            FileInfo fileinfo = new FileInfo(centralFilePath);
            // Data is a sibling of the central file's folder, for example
            // C:\Proj\Tower\Central\Tower.rvt gives C:\Proj\Tower\Data.
            string dataFolderPath = Path.Combine(fileinfo.Directory.Parent.FullName, "Data");
            string datFilepath = Path.Combine(dataFolderPath, "tempDat.zip");
            string centralFileInfoName = fileinfo.Name;
            // Swaps the last three characters for "zip", so "Tower.rvt" gives "Tower.zip", while
            // docName drops four characters and gives "Tower".
            string backupZipName = centralFileInfoName.Substring(0, centralFileInfoName.Length - 3) + "zip";
            string docName = centralFileInfoName.Substring(0, centralFileInfoName.Length - 4);
            // The project folder is two levels above the central file, which Create mirrors as
            // projectPath\<name>.
            string projectFolderPath = fileinfo.Directory.Parent.FullName;
            BasicLocalPaths localPaths = new BasicLocalPaths()
            {
                DocName = docName,
                ProjectFolder = projectFolderPath,
                CentralFilePath = centralFilePath,
                CentralFolderPath = fileinfo.Directory.FullName,
                BackupFolderPath = Path.Combine(fileinfo.Directory.FullName, docName + "_backup"),
                BackupZipPath = Path.Combine(StringResources.projectZip, backupZipName),
                DatFilePath = datFilepath,
                DataFolderPath = dataFolderPath,
                TempFolderPath = Path.Combine(projectFolderPath, "Data\\temp"),
                TempDatFolderPath = Path.Combine(projectFolderPath, "Data\\tempDat"),
                InfoFilePath = Path.Combine(projectFolderPath, "Data\\fileInfo.json"),
                LinkFolderPath = Path.Combine(fileinfo.Directory.FullName, "Links"),
            };
            return localPaths;
        }

        /// <summary>
        /// Expects a name with a four-character extension such as "Tower.rvt". The trailing spaces
        /// left after cutting are trimmed, so "Tower .rvt" gives "Tower", and it builds
        /// projectPath\Tower\Central\Tower.rvt.
        /// </summary>
        public static BasicLocalPaths Create(string centralFileName)
        {
            string docName = centralFileName.Substring(0, centralFileName.Length - 4);
            docName = docName.Trim();
            string projectFolder = Path.Combine(StringResources.projectPath, docName);
            string centralFolderPath = Path.Combine(projectFolder, "Central");
            string dataFolder = Path.Combine(projectFolder, "Data");
            // The central file name is always rebuilt with ".rvt", whatever extension the input
            // had.
            string centralFilePath = Path.Combine(centralFolderPath, docName + ".rvt");
            string backupFolderPath = Path.Combine(centralFolderPath, docName + "_backup");
            string linkFolder = Path.Combine(centralFolderPath, "Links");
            BasicLocalPaths localPaths = new BasicLocalPaths()
            {
                DocName = docName,
                ProjectFolder = projectFolder,
                CentralFilePath = centralFilePath,
                CentralFolderPath = centralFolderPath,
                BackupFolderPath = backupFolderPath,
                DataFolderPath = dataFolder,
                BackupZipPath = Path.Combine(StringResources.projectZip, docName + ".zip"),
                DatFilePath = Path.Combine(dataFolder, "tempDat.zip"),
                TempFolderPath = Path.Combine(dataFolder, "temp"),
                TempDatFolderPath = Path.Combine(dataFolder, "tempDat"),
                InfoFilePath = Path.Combine(dataFolder, "fileInfo.json"),
                LinkFolderPath = linkFolder,
            };
            return localPaths;
        }
    }    
}
