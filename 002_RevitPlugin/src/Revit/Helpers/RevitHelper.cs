/*
 * Moves a workshared model's local files to and from cloud storage, and swaps the open model for
 * another one. ZipAndUpload zips the local backup folder, uploads the central file and then that
 * archive through EgnyteHelper, and records the result in an info file. UnZip restores such an
 * archive into the backup folder. DatFilesUpload and DownloadDatFiles carry five .dat files from
 * the backup folder as one archive, one in each direction; the download also stores a LocalDate in
 * the Utilis singleton. CloseAndOpen swaps the open document by way of a throwaway project and
 * calls ListElements, which fills ExternalApplication.s_elementRecord, while both unzip paths use
 * IsInsideFolder to keep entries inside their target folder.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Structure.StructuralSections;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using RevitPlugin.UI.View;
using RevitPlugin.UI.ViewModel;
using RevitPlugin.Utility;
using RevitPlugin.Validators;
using System.Management;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Autodesk.Revit.DB.Visual;
using System.Runtime.Remoting.Contexts;
using System.Collections;
using System.Diagnostics;


namespace RevitPlugin.Revit.Helpers
{
    /// <summary>
    /// Keeps no state besides the shared log; each method builds its own path objects and helpers
    /// on every call.
    /// </summary>
    internal class RevitHelper
    {
        #region Private properties

        private LogManager log = LogManager.Instance;

        #endregion
        #region methods
        /// <summary>
        /// Returns true only when both the central file and the backup archive uploaded. A failed
        /// upload shows a dialog and returns false, while an exception is logged and returns false
        /// with no dialog. The temp folder and the archive are removed only on success.
        /// </summary>
        public bool ZipAndUpload(string centralPath)
        {
            try
            {
                UploadedMetaData uploadedMetaData = null;
                EgnyteHelper egClient = new EgnyteHelper();
                BasicLocalPaths bLocalPaths = BasicLocalPaths.Extract(centralPath);
                // The .slog file copied over from the backup folder is deleted from the temp copy
                // before zipping, so it never goes into the archive.
                string slogFile = System.IO.Path.Combine(bLocalPaths.TempFolderPath, bLocalPaths.DocName + ".slog");
                System.IO.Directory.CreateDirectory(bLocalPaths.TempFolderPath);

                CopyDir.Copy(bLocalPaths.BackupFolderPath, bLocalPaths.TempFolderPath);
                Extensions.FileDelete(slogFile);
                if (System.IO.File.Exists(bLocalPaths.BackupZipPath))
                {
                    Extensions.FileDelete(bLocalPaths.BackupZipPath);
                }
                // An existing archive is deleted first because CreateFromDirectory will not
                // overwrite a file. Passing false zips the contents of the temp folder without the
                // folder itself as a root entry.
                ZipFile.CreateFromDirectory(bLocalPaths.TempFolderPath, bLocalPaths.BackupZipPath, CompressionLevel.Fastest, false);

                ProgressWindow progress = new ProgressWindow();
                // This view model is bound to the one window for the central upload. The backup
                // upload below gets a new view model for the same window but passes a fresh
                // ProgressWindow to UploadCentral.
                ProgressWindowVM pVM = ProgressWindowVM.CentralUploadDataContext(progress);

                // While synchronizing, the cloud targets come from the central path; otherwise
                // they are built under the folder currently chosen in EgnyteConnectViewModel.
                if (Utilis.Instance.isSynchronizing)
                {
                    BasicCloudPaths bCloudPaths = BasicCloudPaths.Extract(centralPath);

                    UploadedMetaData centralMetaData = egClient.UploadCentral(bLocalPaths.CentralFilePath, bCloudPaths.CentralFilePath, pVM, progress);

                    if (centralMetaData != null)
                    {
                        pVM = ProgressWindowVM.BackupUploadDataContext(progress); 
                        
                        // The backup is uploaded only after the central file succeeds, and
                        // uploadedMetaData is set only if both uploads return metadata, so a
                        // failure of either leaves it null.
                        if (egClient.UploadCentral(bLocalPaths.BackupZipPath, bCloudPaths.BackupFilePath, pVM, new ProgressWindow()) != null)
                        {
                            uploadedMetaData = centralMetaData;
                        }
                    }
                }
                else
                {
                    string path = EgnyteConnectViewModel.GetDataContext().CurrentFolderPath + "/" + bLocalPaths.DocName + ".rvt";
                    // Example: with CurrentFolderPath "/Shared/Proj" and DocName "Model", the
                    // central file goes to "/Shared/Proj/Model.rvt" and the backup to
                    // "/Shared/Proj/Model_backup/Model.zip".
                    string backupPath = EgnyteConnectViewModel.GetDataContext().CurrentFolderPath + "/" + bLocalPaths.DocName + "_backup/" + bLocalPaths.DocName + ".zip";

                    UploadedMetaData centralMetaData = egClient.UploadCentral(bLocalPaths.CentralFilePath, path, pVM, progress);

                    if (centralMetaData != null)
                    {

                        pVM = ProgressWindowVM.BackupUploadDataContext(progress);

                        if (egClient.UploadCentral(bLocalPaths.BackupZipPath, backupPath, pVM, new ProgressWindow()) != null)
                        {
                            uploadedMetaData = centralMetaData;
                        }
                    }
                }

                if (uploadedMetaData == null)
                {
                    TaskDialog.Show("Fail", "File Upload Failed. Please try again.");
                    return false;
                }

                // getDownloadInfo returns a shared instance, so its other fields keep whatever
                // they held. Only the name, timestamp and server path are set here, all from the
                // central file's metadata and not the backup's.
                DownloadInfo signature = DownloadInfo.getDownloadInfo();
                signature.FileName = bLocalPaths.DocName + ".rvt";
                signature.LastModified = uploadedMetaData.LastModified;
                signature.ServerPath = uploadedMetaData.Path;
                string info = JsonConvert.SerializeObject(signature);
                // The serialized JSON replaces any earlier info file at InfoFilePath.
                File.WriteAllText(bLocalPaths.InfoFilePath, info);

                Extensions.DirectoryDelete(bLocalPaths.TempFolderPath);
                Extensions.FileDelete(bLocalPaths.BackupZipPath);

                return true;
            }
            catch (Exception exc)
            {
                LogManager.Instance.AddExceptionInLog(exc);
            }
            return false;
        }

        /// <summary>
        /// Restores the named model's backup archive into its backup folder, overwriting files
        /// already there, and then deletes the archive. An error on one entry is logged and the
        /// remaining entries are still extracted. An error opening the archive is shown in a dialog
        /// and logged, and the archive is left in place.
        /// </summary>
        public void UnZip(string name)
        {
            BasicLocalPaths bLocalPaths = BasicLocalPaths.Create(name);

            string extractPath = bLocalPaths.BackupFolderPath;
            System.IO.Directory.CreateDirectory(extractPath);
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(bLocalPaths.BackupZipPath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        try
                        {
                            string unzipPath = System.IO.Path.Combine(extractPath, entry.FullName);
                            // An entry whose combined path resolves outside the backup folder,
                            // such as a FullName of "..\\x.rvt", is skipped without any log entry.
                            if (!IsInsideFolder(extractPath, unzipPath))
                            {
                                continue;
                            }
                            string directoryPath = System.IO.Path.GetDirectoryName(unzipPath);

                            if (!Directory.Exists(directoryPath))
                            {
                                Directory.CreateDirectory(directoryPath);
                            }
                            // An entry with an empty Name is a directory entry (its FullName ends
                            // in a slash), so only the folder is created.
                            if (String.IsNullOrEmpty(entry.Name))
                            {
                                Directory.CreateDirectory(unzipPath);
                            }
                            
                            else if (!entry.Name.Equals(""))
                            {
                                entry.ExtractToFile(unzipPath, true);
                            }

                        }
                        catch (Exception exc)
                        {
                            log.UploadDownloadSuccessEntry("RH02 On Unzip\t:\t" + exc.Message + "\t" + exc.StackTrace);
                        }

                    }
                }
                // Reached only when the archive could be opened and walked, even if some entries
                // failed.
                Extensions.FileDelete(bLocalPaths.BackupZipPath);

            }
            catch (UnauthorizedAccessException exc)
            {
                // Both catch branches show the message to the user; this one only logs a distinct
                // code.
                TaskDialog.Show("UnZip", exc.Message);
                log.UploadDownloadSuccessEntry("RH03 On Unzip\t:\t" + exc.Message + "\t" + exc.StackTrace);
            }
            catch (Exception exc)
            {
                TaskDialog.Show("Unzip", exc.Message);
                log.UploadDownloadSuccessEntry("RH04 On Unzip\t:\t" + exc.Message + "\t" + exc.StackTrace);
            }

        }

        /// <summary>
        /// Rebuilds the .dat archive from five fixed files in the backup folder and uploads it to
        /// the cloud DatFilePath, returning the upload result. Any failure before or during the
        /// upload returns false.
        /// </summary>
        public bool DatFilesUpload(string docPath)
        {
            bool result = false;
            try
            {
                LockUnlock lockUnlock = new LockUnlock();
                EgnyteHelper egnyteHelper = new EgnyteHelper();
                BasicLocalPaths bLocalPaths = BasicLocalPaths.Extract(docPath);
                BasicCloudPaths bCloudPaths = BasicCloudPaths.Extract(docPath);
                // Leftovers from a previous run are removed first, so the temp folder holds only
                // the files copied below and CreateFromDirectory can create the archive file anew.
                if (System.IO.Directory.Exists(bLocalPaths.TempDatFolderPath))
                {
                    Extensions.DirectoryDelete(bLocalPaths.TempDatFolderPath);
                }
                if (System.IO.File.Exists(bLocalPaths.DatFilePath))
                {
                    Extensions.FileDelete(bLocalPaths.DatFilePath);
                }
                System.IO.Directory.CreateDirectory(bLocalPaths.TempDatFolderPath);
                // The archive is built from the temp copies and not from the backup folder itself,
                // so only these five named files go into it.
                Extensions.FileCopy(System.IO.Path.Combine(bLocalPaths.BackupFolderPath, "eperms.dat"), System.IO.Path.Combine(bLocalPaths.TempDatFolderPath, "eperms.dat"));
                Extensions.FileCopy(System.IO.Path.Combine(bLocalPaths.BackupFolderPath, "deltas.dat"), System.IO.Path.Combine(bLocalPaths.TempDatFolderPath, "deltas.dat"));
                Extensions.FileCopy(System.IO.Path.Combine(bLocalPaths.BackupFolderPath, "wperms.dat"), System.IO.Path.Combine(bLocalPaths.TempDatFolderPath, "wperms.dat"));
                Extensions.FileCopy(System.IO.Path.Combine(bLocalPaths.BackupFolderPath, "users.dat"), System.IO.Path.Combine(bLocalPaths.TempDatFolderPath, "users.dat"));
                Extensions.FileCopy(System.IO.Path.Combine(bLocalPaths.BackupFolderPath, "requests.dat"), System.IO.Path.Combine(bLocalPaths.TempDatFolderPath, "requests.dat"));
                try
                {
                    // A zip failure is logged here and nothing is uploaded (false); the next call
                    // clears the temp folder and the archive before it starts.
                    ZipFile.CreateFromDirectory(bLocalPaths.TempDatFolderPath, bLocalPaths.DatFilePath, CompressionLevel.Fastest, false);
                    Extensions.DirectoryDelete(bLocalPaths.TempDatFolderPath);
                }
                catch (Exception E) { log.UploadDownloadSuccessEntry("RH05\t" + E.Message + "\t" + E.StackTrace); return result; }
                // The local archive stays on disk after the upload; the next call deletes it.
                result = egnyteHelper.Upload(bLocalPaths.DatFilePath, bCloudPaths.DatFilePath);
                return result;
            }
            catch (Exception e)
            {
                log.UploadDownloadSuccessEntry("RH06\t" + e.Message + "\t" + e.StackTrace);
                return result;
            }
        }

        /// <summary>
        /// Downloads the .dat archive and unpacks it over the backup folder. The result is true
        /// once the download succeeds, whether or not single entries fail to extract, since those
        /// failures are only logged.
        /// </summary>
        public bool DownloadDatFiles(string docPath)
        {
            bool result = false;
            try
            {
                EgnyteHelper egnyteHelper = new EgnyteHelper();
                LockUnlock lockUnlock = new LockUnlock();
                BasicLocalPaths bLocalPaths = BasicLocalPaths.Extract(docPath);
                BasicCloudPaths bCloudPaths = BasicCloudPaths.Extract(docPath);
                if (System.IO.File.Exists(bLocalPaths.DatFilePath))
                {
                    Extensions.FileDelete(bLocalPaths.DatFilePath);
                }
                result = egnyteHelper.Downloads(bLocalPaths.DatFilePath, bCloudPaths.DatFilePath);
                if (result)
                {
                    string datPath = bLocalPaths.DatFilePath;
                    string destinationPath = bLocalPaths.BackupFolderPath;
                    using (ZipArchive archive = ZipFile.OpenRead(datPath))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            try
                            {
                                string unzipPath = System.IO.Path.Combine(destinationPath, entry.FullName);

                                // Directory entries (empty Name) and entries resolving outside the
                                // backup folder are skipped. No subfolders are created here; each
                                // file is written straight to its combined path, overwriting any
                                // existing file.
                                if (!entry.Name.Equals("") && IsInsideFolder(destinationPath, unzipPath))
                                {
                                    entry.ExtractToFile(unzipPath, true);
                                }
                            }
                            catch (Exception e) { log.UploadDownloadSuccessEntry("RH07\t" + e.Message + "\t" + e.StackTrace); }
                        }
                    }
                    // A LocalDate taken from the freshly unpacked backup folder replaces the one
                    // held in Utilis.Instance.localDateBefore.
                    LocalDate localDate = new LocalDate();
                    localDate.setLocalDate(destinationPath);
                    Utilis.Instance.localDateBefore = localDate;

                }
                return result;
            }
            catch (Exception e)
            {
                log.UploadDownloadSuccessEntry("RH08\t" + e.Message + "\t" + e.StackTrace);
                return result;
            }
        }

        /// <summary>
        /// Maps element ids to the owner of their workset, only for elements in view or family
        /// worksets, and stores the map in ExternalApplication.s_elementRecord, replacing the
        /// previous map. If an exception occurs, the previous map is kept.
        /// </summary>
        public void ListElements(Document doc)
        {
            try
            {
                FilteredElementCollector collectorFamily = new FilteredElementCollector(doc);

                // Element types together with non-types cover every element in the document; a
                // FilteredElementCollector needs at least one filter before it can be enumerated.
                collectorFamily.WherePasses(
                  new LogicalOrFilter(
                    new ElementIsElementTypeFilter(false),
                    new ElementIsElementTypeFilter(true)));

                ICollection<ElementId> elementIds = collectorFamily.ToElementIds();
                WorksetTable worksetTable = doc.GetWorksetTable();
                Dictionary<int, string> pairs = new Dictionary<int, string>();
                foreach (ElementId element in elementIds)
                {
                    WorksetId worksetId = doc.GetWorksetId(element);
                    Workset workset = worksetTable.GetWorkset(worksetId);

                    if (workset.Kind == WorksetKind.ViewWorkset || workset.Kind == WorksetKind.FamilyWorkset)
                    {
                        // Add meets no duplicate key here because each element id comes from the
                        // collector once.
                        pairs.Add(element.IntegerValue, workset.Owner);
                    }
                }
                ExternalApplication.s_elementRecord = pairs;
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
        }

        /// <summary>
        /// Replaces the open document with the model at newDocumentPath and returns it, or returns
        /// null if any step throws. The active document cannot be closed through Document.Close, so
        /// a new empty metric project is saved as dummy.rvt beside the plug-in assembly and
        /// activated first. The current document is then closed without saving and the target
        /// opened with the audit option from EgnyteConnectViewModel. Last, the dummy is closed and
        /// deleted, and the new document is saved once before it is returned.
        /// </summary>
        public Document CloseAndOpen(Document currentDocument, string newDocumentPath)
        {
            try
            {
                Autodesk.Revit.ApplicationServices.Application rApplication = currentDocument.Application;
                UIApplication rUIApplication = new UIApplication(rApplication);
                ModelPath newModelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(newDocumentPath);
                string assemblyFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                Document doc = rApplication.NewProjectDocument(UnitSystem.Metric);
                SaveAsOptions sOptions = new SaveAsOptions();
                sOptions.OverwriteExistingFile = true;
                string dummyPath = assemblyFolder + "\\dummy.rvt";
                doc.SaveAs(dummyPath, sOptions);
                UIDocument uidoc = rUIApplication.OpenAndActivateDocument(dummyPath);
                currentDocument.Close(false);
                OpenOptions oOptions = new OpenOptions();
                oOptions.Audit = EgnyteConnectViewModel.GetDataContext().AuditChecked;
                Document newDocument = rUIApplication.OpenAndActivateDocument(newModelPath, oOptions, false).Document;
                // The workset owner map is built right after opening, before the dummy is closed
                // and the model saved.
                ListElements(newDocument);
                uidoc.Document.Close(false);
                Extensions.FileDelete(dummyPath);
                newDocument.Save();
                return newDocument;
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
            return null;
        }

        /// <summary>
        /// Tells whether path resolves inside folder, comparing full paths without regard to case.
        /// A separator is appended to the base so that folder "C:\\A" does not match
        /// "C:\\AB\\file"; an empty folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += System.IO.Path.DirectorySeparatorChar;
            }
            string full = System.IO.Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the project folder set in the Revit.ini of the running version, falling back to
        /// the user's Documents folder. On success the result ends in a backslash; on an exception
        /// it stays the Documents path as GetFolderPath gives it.
        /// </summary>
        public static string GetUserPath()
        {
            string result = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            try
            {
                IniFileHelper ini = new IniFileHelper(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk\\Revit", ExternalApplication.versionName, "Revit.ini"));
                string path = ini.Read("ProjectPath", "Directories");
                // Example: "%USERPROFILE%\\Projects" is expanded from the environment and then
                // gets a trailing backslash. A null value throws at Contains and is logged, so the
                // Documents path is returned without the added backslash.
                if (path.Contains("%"))
                {
                    result = Environment.ExpandEnvironmentVariables(path);
                }
                else if (path == "" || path == null)
                {
                    result = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                else
                {
                    result = path;
                }
                if (result[result.Length - 1] != '\\')
                {
                    result += "\\";
                }
                LogManager.Instance.UploadDownloadSuccessEntry("revit defined path :    " + result);
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }

            return result;
        }

        #endregion
    }
}
