/*
 * Decides how a cloud file chosen in the connect window gets opened, and prepares the download.
 * OpenFileValidate reads the file's stored metadata and takes one of three routes. A file marked
 * as linked opens through XrefDownloader. A file in a central model's "_backup/Links" folder opens
 * as a link of that central. Any other .rvt file is downloaded once the user's local-copy choice
 * has been checked through RevitValidate. Results pass through shared state: OpenFile and
 * RestoreBackup statics, the DownloadInfo record and Utilis.Instance. CheckLinkedFileInLocal
 * instead looks for a link copy already stored next to a local central.
 */
using Autodesk.Revit.UI;
using Egnyte.Api.Common;
using Egnyte.Api.Models;
using Newtonsoft.Json;
using RevitPlugin.Revit.Commands;
using RevitPlugin.Revit.Helpers;
using RevitPlugin.Revit.Helpers.CustomMetadata;
using RevitPlugin.UI.View;
using RevitPlugin.UI.ViewModel;
using RevitPlugin.Utility;
using System;
using System.IO;
using System.Windows;

namespace RevitPlugin.Validators
{
    class EgnyteValidate
    {

        /// <summary>
        /// Selected file; its Path is treated as the full cloud path, ending in the file name.
        /// </summary>
        FileViewModel _fileViewModel;

        /// <summary>
        /// Window that gets closed on its own dispatcher once opening goes ahead.
        /// </summary>
        EgnyteConnect _egnyteConnect;

        public EgnyteValidate(FileViewModel fileViewModel, EgnyteConnect egnyteConnect)
        {
            _fileViewModel = fileViewModel;
            _egnyteConnect = egnyteConnect;
        }

        /// <summary>
        /// API errors and all other errors are only logged. The caller gets no return value and
        /// must read the shared statics to learn the outcome.
        /// </summary>
        public void OpenFileValidate()
        {
            try
            {
                // Metadata stored with the cloud file. It is null when the file has none, and that
                // null is what lets the "_backup/Links" check below apply.
                CustomMetadataHelper cstManager = new CustomMetadataHelper(_fileViewModel.Path);
                WorksharedData wd = cstManager.GetValue();

                string UserName = "";

                // Shared download record. Name and server path are filled in before the extension
                // check, so even a rejected file updates it.
                DownloadInfo downloadInfo = DownloadInfo.getDownloadInfo();
                downloadInfo.FileName = _fileViewModel.Name;
                downloadInfo.ServerPath = _fileViewModel.Path;
                // Only paths ending in lower-case ".rvt" pass; "A.RVT" is rejected.
                if (!_fileViewModel.Path.EndsWith(".rvt")) 
                {
                    MessageBox.Show(StringResources.ntRvt, "Open");
                    return;
                }
                if (wd != null && wd.IsLinked)
                {
                    // The close goes through the window's dispatcher, so this also works when the
                    // method runs off the UI thread.
                    _egnyteConnect.Dispatcher.Invoke(() =>
                    {
                        _egnyteConnect.Close();
                    });
                    XrefDownloader xrefDownloader = new XrefDownloader(_fileViewModel, OpenFile.s_uIApplication, wd);
                    xrefDownloader.OpenRevitLinkedFile();
                }

                else if (IsLinkedFile(wd))
                {
                    // The link's "_backup/Links" folder is mapped back to its central file by
                    // swapping that suffix for ".rvt", e.g. "/P/A_backup/Links/L.rvt" gives
                    // "/P/A.rvt".
                    string realPath = _fileViewModel.Path.Substring(0, _fileViewModel.Path.LastIndexOf("/")).Replace("_backup" + "/" + "Links", ".rvt");
                    // Splits the mapped path, e.g. "/P/A.rvt" into the folder "/P" and the name
                    // "A.rvt", which is the form the cloud existence check takes.
                    string pathForAPI = realPath.Substring(0, realPath.LastIndexOf("/"));
                    string nameForAPI = realPath.Substring(realPath.LastIndexOf("/") + 1);
                    if (new LockUnlock().IfCentralExistsInCloud(pathForAPI, nameForAPI))
                    {
                        // Metadata built for the link and pointing at the mapped central, so
                        // XrefDownloader treats it like a file whose stored data says linked.
                        WorksharedData cloudMetaData = new WorksharedData()
                        {
                            IsCentral = false,
                            IsLinked = true,
                            CentralPath = realPath
                        };
                        XrefDownloader xrefDownloader = new XrefDownloader(_fileViewModel, OpenFile.s_uIApplication, cloudMetaData);
                        xrefDownloader.OpenRevitLinkedFile();
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // DialogResult is set to true before Close, so whoever showed the window sees
                    // that a file was chosen.
                    _egnyteConnect.Dispatcher.Invoke(() =>
                    {
                        _egnyteConnect.DialogResult = true;
                        _egnyteConnect.Close();
                    });

                    // Blocks on the listing call; an API error here jumps to the catch and stops
                    // the open.
                    var fileorFolder = new EgnyteHelper().GetEgnyteClient().Files.ListFileOrFolder(_fileViewModel.Path,
                        true, false, false, false, null, null, null, null).GetAwaiter().GetResult().AsFile;

                    bool isContinue = false;
                    // The restore-backup window skips the local-copy question and goes straight to
                    // download.
                    if (!Utilis.Instance.currentOpenWindow.Equals("Restore_Backup"))
                    {
                        // With Local ticked, RevitValidate returns "", "overwrite", "timeStamp",
                        // "existing" or "cancel". With neither Local nor Detach ticked, nothing
                        // opens. With only Detach ticked, the mode left over from an earlier call
                        // is what gets tested.
                        if (EgnyteConnectViewModel.GetDataContext().LocalChecked)
                        {
                            Utilis.Instance.localOpenMode = new RevitValidate().IfCentralExistsInLocal(_fileViewModel.Path);
                        }
                        else if (!EgnyteConnectViewModel.GetDataContext().LocalChecked && !EgnyteConnectViewModel.GetDataContext().DetachChecked)
                        {
                            return;
                        }
                        // "existing" means the user picked the copy already on disk, so nothing is
                        // downloaded, and "cancel" stops as well. Any other mode, including "",
                        // continues.
                        if (Utilis.Instance.localOpenMode.Equals("existing"))
                        {
                            return;
                        }
                        if (Utilis.Instance.localOpenMode.Equals("cancel"))
                        {
                            return;
                        }
                        isContinue = true;
                    }
                    if (isContinue || Utilis.Instance.currentOpenWindow.Equals("Restore_Backup"))
                    {
                        // Cloud folder of the file, e.g. "/P/A.rvt" gives "/P".
                        string path = _fileViewModel.Path.Substring(0, 
                            _fileViewModel.Path.LastIndexOf("/"));

                        EgnyteHelper eh = new EgnyteHelper();

                        LockUnlock lockUnlock = new LockUnlock();

                        // A central model found in the cloud is downloaded into the local folder
                        // tree; any other file goes through OtherDownloads.
                        if (lockUnlock.IfCentralExistsInCloud(path, _fileViewModel.Name))
                        {
                            // The local folders derived from the file name are created first, so
                            // the download and the info file have somewhere to go.
                            BasicLocalPaths basicPaths = BasicLocalPaths.Create(_fileViewModel.Name);
                            DirectoryHelper.CreateAllDirectories(basicPaths);
                            var validate = "OK";

                            if (validate.Equals("OK"))
                            {
                                bool isDownloaded = eh.DownloadFiles(_fileViewModel.Name, _fileViewModel.Path);
                                // The result goes to whichever command opened the window; the
                                // restore command also gets the path of the info file.
                                if (Utilis.Instance.currentOpenWindow.Equals("Restore_Backup"))
                                {
                                    RestoreBackup.isDownloaded = isDownloaded;
                                    RestoreBackup.downloadInfoPath = basicPaths.InfoFilePath;
                                }
                                else
                                {
                                    OpenFile.isDownloaded = isDownloaded;
                                }
                                

                                if (isDownloaded)
                                {
                                    // After a successful download only, the cloud modified time is
                                    // added to the record and the record is written as JSON to the
                                    // info file. The data folder is created first in case it is
                                    // missing.
                                    downloadInfo.LastModified = lockUnlock.LastModified(_fileViewModel.Path);
                                    Directory.CreateDirectory(basicPaths.DataFolderPath);
                                    File.WriteAllText(basicPaths.InfoFilePath, JsonConvert.SerializeObject(downloadInfo));
                                }
                            }
                            else if (validate.Equals("Locked"))
                            {
                                TaskDialog.Show("Locked", "The file is locked by other user. Please try again after sometime.");
                            }
                        }
                        else
                        {
                            var validate = "OK";
                            if (validate.Equals("OK"))
                            {
                                // Non-central files set OpenFile.isDownloaded even when they are
                                // opened from restore backup.
                                OpenFile.isDownloaded = eh.OtherDownloads(_fileViewModel.Name, _fileViewModel.Path);
                            }
                            else if (validate.Equals("Locked"))
                            {
                                if (UserName != "")
                                {
                                    MessageBox.Show(String.Format("This file is locked by {0}.", UserName), "Locked");
                                }
                                else
                                {
                                    MessageBox.Show("This file is locked by other user.", "Locked");
                                }
                            }
                        }
                    }
                }
            }
            catch (EgnyteApiException e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        /// <summary>
        /// Works like IsLinkedFile but ignores metadata and matches "_backup/Links" anywhere in the
        /// path, not just as the last folder. Exceptions are logged and give false.
        /// </summary>
        public bool IsLinkedFile2()
        {
            try
            {
                if (_fileViewModel.Path.Contains("_backup" + "/" + "Links"))
                {
                    string realPath = _fileViewModel.Path.Substring(0, _fileViewModel.Path.LastIndexOf("/")).Replace("_backup" + "/" + "Links", ".rvt");
                    string pathForAPI = realPath.Substring(0, realPath.LastIndexOf("/"));
                    string nameForAPI = realPath.Substring(realPath.LastIndexOf("/") + 1);
                    if (new LockUnlock().IfCentralExistsInCloud(pathForAPI, nameForAPI))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            return false;
        }

        /// <summary>
        /// True only when no tracking data exists, the file's folder ends in "_backup/Links" and the
        /// mapped central file exists in the cloud; any exception is logged and gives false.
        /// </summary>
        public bool IsLinkedFile(WorksharedData wd)
        {
            try
            {
                // A path with no "/" makes Substring throw; the exception is logged and the method
                // returns false.
                string folderPath = _fileViewModel.Path.Substring(0, _fileViewModel.Path.LastIndexOf("/"));
                if (wd == null && folderPath.EndsWith( "_backup" + "/" + "Links"))
                {
                    string realPath = folderPath.Replace("_backup" + "/" + "Links", ".rvt");
                    string pathForAPI = realPath.Substring(0, realPath.LastIndexOf("/"));
                    string nameForAPI = realPath.Substring(realPath.LastIndexOf("/") + 1);
                    if (new LockUnlock().IfCentralExistsInCloud(pathForAPI, nameForAPI))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            return false;
        }

        /// <summary>
        /// A link counts as available only when a copy sits in the link folder of its central's
        /// local copy. Otherwise, or on any error, the user is told to open their local copy and
        /// synchronize.
        /// </summary>
        public void CheckLinkedFileInLocal()
        {
            try
            {
                LockUnlock lockUnlock = new LockUnlock();

                // Maps the link's folder to its central's cloud path with the same "_backup/Links"
                // to ".rvt" swap used when opening.
                string parentAsChildPath = _fileViewModel.Path.Substring(0, _fileViewModel.Path.LastIndexOf("/")).
                    Replace("_backup" + "/" + "Links", ".rvt");

                string grandparentPath = parentAsChildPath.Substring(0, parentAsChildPath.LastIndexOf("/"));
                string parentName = parentAsChildPath.Substring(parentAsChildPath.LastIndexOf("/") + 1);

                // Drops the last four characters, the extension, e.g. "A.rvt" gives "A". A name
                // shorter than four characters throws, and the exception is caught.
                string parentAsChildName = parentName.Substring(0, parentName.Length - 4);

                // Expected local link copy: the link folder derived from projectPath/A/A.rvt,
                // combined with the link's own name, e.g. "L.rvt".
                string path = Path.Combine(BasicLocalPaths.Extract(Path.Combine(StringResources.projectPath, parentAsChildName, parentName)).LinkFolderPath, _fileViewModel.Name);
                string completePath = _fileViewModel.Path + "/" + _fileViewModel.Name;
                if (File.Exists(path))
                {
                    // Shared state tells the open command to open this local path as a link. Both
                    // windows are closed on their own dispatchers, and the download flag is set
                    // even though nothing was fetched.
                    Utilis.Instance.fileType = "link";
                    Utilis.Instance.filePath = path;
                    Index.GetIndex().Dispatcher.Invoke(() =>
                    {
                        Index.GetIndex().Close();
                    });
                    _egnyteConnect.Dispatcher.Invoke(() =>
                    {
                        _egnyteConnect.DialogResult = true;
                        _egnyteConnect.Close();
                    });
                    OpenFile.isDownloaded = true;
                }
                else
                {
                    System.Windows.MessageBox.Show("You don't have the latest central model. Please open your local copy and synchronize.", "Link Open");
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                // Any failure shows the same advice as a missing copy.
                System.Windows.MessageBox.Show("You don't have the latest central model. Please open your local copy and synchronize.", "Link Open");
            }
        }
        public void OpenLinkedFile()
        {

        }
    }
}
