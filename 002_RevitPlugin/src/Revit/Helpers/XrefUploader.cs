/*
 * Moves a central model's linked files between a local link folder and a cloud folder, and keeps
 * the link list in the cloud metadata current. UploadLinksAtBackGround picks the cloud folder (the
 * stored one, or one chosen in a dialog), snapshots the cloud listing, queues the local non-backup
 * files and hands them to StartUpload on a background STA thread. Each upload blocks on a modal
 * progress window until the client's completion handler closes it. DownloadLinks reads the stored
 * link record to choose the folder and files, then fetches each newer cloud copy through Download
 * and a modal wait window. The fields client, progressValue, totalUploadDownload and
 * uploadDownloadComplete pass state between a transfer and its event handlers. After the upload
 * loop, the lock on the central model's server path is released.
 */
using Autodesk.Revit.UI;
using Egnyte.Api;
using Egnyte.Api.Common;
using Egnyte.Api.Files;
using Newtonsoft.Json;
using RevitPlugin.UI.View;
using RevitPlugin.UI.ViewModel;
using RevitPlugin.Utility;
using RevitPlugin.Validators;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace RevitPlugin.Revit.Helpers
{
    internal class XrefUploader
    {
        private BasicLocalPaths localPaths;

        private BasicCloudPaths cloudPaths;

        private EgnyteClient egnyteClient = null;

        private ProgressWindow progressWindow = null;

        private WaitWindow wait = null;

        /// <summary>
        /// Local link folder taken from localPaths; it is created if missing before an upload.
        /// </summary>
        private string localFolderPath = null;

        /// <summary>
        /// Cloud link folder. It is empty until SetCloudFolderPath or DownloadLinks sets it, and
        /// stays empty when the folder dialog is cancelled, which stops the upload.
        /// </summary>
        private string cloudFolderPath = null;

        /// <summary>
        /// Set by a progress handler once every byte has been counted; Client_DownloadFileCompleted
        /// turns it into uploadDownloadComplete.
        /// </summary>
        private bool totalUploadDownload = false;

        /// <summary>
        /// Outcome of the last transfer, read by the caller after its modal window closes.
        /// </summary>
        private bool uploadDownloadComplete = false;

        /// <summary>
        /// Cleared when the user cancels the folder dialog, so the catch in SetCloudFolderPath does
        /// not fall back to the default folder.
        /// </summary>
        private bool _shouldUploadLinks = true;

        /// <summary>
        /// Highest percentage shown so far; the progress handlers ignore lower values, so the bar
        /// never moves back.
        /// </summary>
        int progressValue;

        /// <summary>
        /// Start time of the current upload, used to extrapolate the time remaining.
        /// </summary>
        public DateTime etr = DateTime.Now;

        /// <summary>
        /// Together with currentFile, shown in the progress windows as file N of M.
        /// </summary>
        private int totalFiles = 0;

        private int currentFile = 0;

        private RegistryHelper registryHelper = null;

        private LogManager log = null;

        /// <summary>
        /// Queue of local link files: each path maps to true once it is uploaded or settled, and
        /// StartUpload repeats until no false entry remains.
        /// </summary>
        private Dictionary<string, bool> files = null;
        private List<string> linkFileNames = null;

        /// <summary>
        /// Web client of the current transfer; it is replaced for each file and disposed by its
        /// completion handler.
        /// </summary>
        private ExtendedWebClient client = null;

        /// <summary>
        /// Snapshot of the cloud folder's files, used to decide which local files are new or newer.
        /// </summary>
        private List<FileMetadata> listFilesInCloud = new List<FileMetadata>();

        /// <summary>
        /// Stores the paths and creates the API client; cloudFolderPath starts empty and is set by
        /// the public methods before use.
        /// </summary>
        public XrefUploader(BasicLocalPaths localPaths, BasicCloudPaths cloudPaths, List<string> linkFileNames)
        {
            EgnyteHelper egnyteHelper = new EgnyteHelper();
            this.egnyteClient = egnyteHelper.GetEgnyteClient();
            this.linkFileNames = linkFileNames;
            this.localPaths = localPaths;
            this.cloudPaths = cloudPaths;
            this.progressWindow = null;
            this.localFolderPath = localPaths.LinkFolderPath;
            this.cloudFolderPath = "";
            this.totalUploadDownload = false;
            this.uploadDownloadComplete = false;
            this.progressValue = 0;
            this.totalFiles = 0;
            this.registryHelper = RegistryHelper.Instance;
            this.files = new Dictionary<string, bool>();
            this.listFilesInCloud = new List<FileMetadata>();
            this.log = LogManager.Instance;
        }
        
        /// <summary>
        /// Uses the link folder from cloudPaths when there is one; otherwise asks the user to pick
        /// a cloud folder in a dialog owned by the host application's main window.
        /// </summary>
        private void SetCloudFolderPath()
        {
            try
            {
                string linkFolderPath = this.cloudPaths.GetLinkFolderPath();
                if (linkFolderPath == "")
                {
                    EgnyteConnect egnyteConnect = new EgnyteConnect();
                    EgnyteConnectViewModel egnyteConnectViewModel = EgnyteConnectViewModel.SaveLinkDataContext();
                    egnyteConnect.DataContext = egnyteConnectViewModel;
                    WindowInteropHelper windowInteropHelper = new WindowInteropHelper(egnyteConnect);
                    windowInteropHelper.Owner = Process.GetCurrentProcess().MainWindowHandle;

                    // ShowDialog returns a nullable bool, and true means a folder was confirmed.
                    if (egnyteConnect.ShowDialog().Value)
                    {
                        this.cloudFolderPath = egnyteConnectViewModel.CurrentFolderPath;
                    }
                    else
                    {
                        // On cancel the lock on the central model's server path is released here,
                        // because StartUpload, which normally releases it, will never run.
                        this.cloudFolderPath = "";
                        this._shouldUploadLinks = false;
                        Utilis.Instance.uploadingLinks = false;
                        DownloadInfo downloadInfo = JsonConvert.DeserializeObject<DownloadInfo>(File.ReadAllText(this.localPaths.InfoFilePath));
                        new LockUnlock().UnLock(downloadInfo.ServerPath);
                    }
                }
                else
                {
                    this.cloudFolderPath = linkFolderPath;
                }
            }
            catch (Exception e)
            {
                // On any failure the default link folder is used, so the upload still proceeds,
                // unless the user cancelled the folder dialog.
                this.cloudFolderPath = this._shouldUploadLinks ? cloudPaths.DefaultLinkFolderPath : "";
                LogManager.Instance.AddExceptionInLog(e);
            }
        }
        
        public void UploadLinksAtBackGround()
        {
            this.SetCloudFolderPath();
            // An empty folder path means the dialog was cancelled or no folder was resolved, and
            // nothing is uploaded.
            if (this.cloudFolderPath != "")
            {
                var customMetadataHelper = new RevitPlugin.Revit.Helpers.CustomMetadata.CustomMetadataHelper(cloudPaths.CentralFilePath);
                List<string> liststring = new List<string>();
                if (!System.IO.Directory.Exists(this.localFolderPath))
                {
                    System.IO.Directory.CreateDirectory(this.localFolderPath);
                }
                List<string> localFiles = System.IO.Directory.GetFiles(this.localFolderPath).ToList<string>();
                // The cloud listing is taken once, before the loop, so every newer-or-not decision
                // in StartUpload compares against this snapshot.
                this.listFilesInCloud = this.FileInCloudMetaData();
                this.files = new Dictionary<string, bool> { };
                foreach (string file in localFiles)
                {
                    log.WriteMessage(file);
                    var fileName = Path.GetFileName(file);
                    // Numbered backup copies are left out of the queue; see IsBackupFile.
                    if (!IsBackupFile(fileName))
                    {
                        this.files.Add(file, false);
                    }
                }
                System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.StartUpload));
                // The progress window is a WPF window and needs an STA thread; IsBackground lets
                // the process exit without waiting for this thread.
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
            }
        }
        
        /// <summary>
        /// Drops the last four characters (the extension and its dot) and treats the name as a
        /// backup when the text after the last dot is at least four characters long and parses as a
        /// number from 1 to 9999. For example, "tower.0003.rvt" gives "tower.0003" and version 3,
        /// so it is a backup. "tower.rvt" has no inner dot and "tower.12.rvt" has only two
        /// characters there, so both are false. Names too short to cut, or with non-numeric text
        /// there, throw inside and return false.
        /// </summary>
        private bool IsBackupFile(string fileName)
        {
            try
            {
                string name = fileName.Substring(0, fileName.Length - 4);
                int lastindex = name.LastIndexOf('.');
                if (lastindex > 0)
                {
                    string versionStr = name.Substring(lastindex + 1);
                    if (versionStr.Length >= 4)
                    {
                        int version = Convert.ToInt16(versionStr);
                        if (version >= 1 && version < 10000)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception) { }
            return false;
        }
        
        /// <summary>
        /// Works through the queue on the background thread. Each pass takes the first unsettled
        /// file and checks the cloud snapshot to decide whether to upload it. After a successful
        /// transfer it writes the link record on that file and adds the file's path to the central
        /// model's record. A failed file stays unsettled and is picked again on the next pass, so
        /// the loop ends when the queue is settled, when the user closes a progress window, or when
        /// 30 failures have built up.
        /// </summary>
        private void StartUpload()
        {
            try
            {
                bool found = true;
                Utilis.Instance.fileCount = 1;
                EgnyteHelper egnyteHelper = new EgnyteHelper();
                // A client is created on this thread for the listing calls made after each upload.
                this.egnyteClient = egnyteHelper.GetEgnyteClient();
                int uploadedCount = 0;
                int totalCount = files.Count;
                int failedCount = 0;
                while (found)
                {
                    KeyValuePair<string, bool> FirstElem = files.FirstOrDefault((KeyValuePair<string, bool> d) =>
                    {
                        if (!d.Value)
                        {
                            return found = true;
                        }
                        return false;
                    });
                    // FirstOrDefault returns a default pair with a null key once every entry is
                    // true, which ends the loop.
                    if (FirstElem.Key == null)
                    {
                        break;
                    }
                    // After 30 failures the loop stops; the message is shown only when the
                    // internet test also fails.
                    if (failedCount >= 30)
                    {
                        if (NetworkHelper.TestInternet())
                        {
                            break;
                        }
                        System.Windows.MessageBox.Show("Unable to connect to your egnyte account. Please try again.", "Upload Links");
                        break;
                    }
                    if (found)
                    {
                        string file = FirstElem.Key;
                        Stream localFileStream = new MemoryStream(System.IO.File.ReadAllBytes(file));
                        // The cloud path is the chosen folder plus the local file name, matched
                        // exactly against the snapshot's paths.
                        string cloud_filePath = this.cloudFolderPath + "/" + Path.GetFileName(file);
                        bool isFileFound = false;
                        DateTime lastDateModified = default(DateTime);
                        DateTime lastDateModifiedLocal = System.IO.File.GetLastWriteTimeUtc(file);
                        FileOrFolderMetadata fileMeta = null;
                        foreach (FileBasicMetadata fileBasicMetadata in this.listFilesInCloud)
                        {
                            if (fileBasicMetadata.Path.Equals(cloud_filePath))
                            {
                                isFileFound = true;
                                lastDateModified = fileBasicMetadata.LastModified;
                                break;
                            }
                        }
                        if (isFileFound)
                        {
                            // CompareTo returns 1 only when the local UTC write time is strictly
                            // later: local 10:05 against cloud 10:00 uploads, while equal times do
                            // not.
                            if (lastDateModifiedLocal.CompareTo(lastDateModified) == 1)
                            {
                                try
                                {
                                    // uploadedCount + 1 is this file's number in the progress
                                    // window's N of M.
                                    if (this.UploadFileAsynchronously(cloud_filePath, file, uploadedCount + 1, totalCount).Equals("Closed"))
                                    {
                                        this.client.CancelAsync();
                                        break;
                                    }
                                    // A failed upload goes to the catch, so the listing below
                                    // cannot return the old cloud copy as if it were this one.
                                    if (!this.uploadDownloadComplete) throw new WebException("Upload failed: " + cloud_filePath);
                                    fileMeta = egnyteClient.Files.ListFileOrFolder(cloud_filePath, true, false, false, false, null, null, null, null).GetAwaiter().GetResult();
                                    // Setting the local write time to the cloud's LastModified
                                    // makes the two equal, so the next run sees the file as
                                    // unchanged and does not upload it again.
                                    file.FileSetLastWriteTimeUtc(((FileBasicMetadata)fileMeta.AsFile).LastModified);
                                }
                                catch (Exception ex)
                                {
                                    this.log.AddExceptionInLog(ex);
                                    failedCount += 1;
                                }
                                // fileMeta stays null after any failure above, which leaves the
                                // file unsettled for a retry.
                                if (fileMeta != null)
                                {
                                    // The link file's own record marks it as a link of the central
                                    // model, and the central model's record gains this file's
                                    // path.
                                    RevitPlugin.Revit.Helpers.CustomMetadata.CustomMetadataHelper customMetadataHelper = new RevitPlugin.Revit.Helpers.CustomMetadata.CustomMetadataHelper(cloud_filePath);
                                    customMetadataHelper.SetValue(false, cloudPaths.CentralFilePath, this.cloudFolderPath);

                                    RevitPlugin.Revit.Helpers.CustomMetadata.CustomMetadataHelper customMetadataHelperCntrlFile = new RevitPlugin.Revit.Helpers.CustomMetadata.CustomMetadataHelper(cloudPaths.CentralFilePath);
                                    customMetadataHelperCntrlFile.UpdateValue(true, cloudPaths.CentralFilePath, this.cloudFolderPath, cloud_filePath);

                                    this.files[file] = true;
                                    uploadedCount++;
                                    Utilis.Instance.fileCount += 1;
                                }
                            }
                            else
                            {
                                // Reached when the cloud copy is as new or newer: nothing is
                                // uploaded, but both records are still written and the file is
                                // settled.
                                RevitPlugin.Revit.Helpers.CustomMetadata.CustomMetadataHelper customMetadataHelper = new RevitPlugin.Revit.Helpers.CustomMetadata.CustomMetadataHelper(cloud_filePath);
                                customMetadataHelper.SetValue(false, cloudPaths.CentralFilePath, this.cloudFolderPath);

                                RevitPlugin.Revit.Helpers.CustomMetadata.CustomMetadataHelper customMetadataHelperCntrlFile = new RevitPlugin.Revit.Helpers.CustomMetadata.CustomMetadataHelper(cloudPaths.CentralFilePath);
                                customMetadataHelperCntrlFile.UpdateValue(true, cloudPaths.CentralFilePath, this.cloudFolderPath, cloud_filePath);

                                this.files[file] = true;
                                uploadedCount++;
                                Utilis.Instance.fileCount += 1;
                            }
                        }
                        else
                        {
                            // A file missing from the snapshot is always uploaded; this includes
                            // every file when the cloud listing failed and came back empty.
                            try
                            {
                                if (this.UploadFileAsynchronously(cloud_filePath, file, uploadedCount + 1, totalCount).Equals("Closed"))
                                {
                                    this.client.CancelAsync();
                                    break;
                                }
                                if (!this.uploadDownloadComplete) throw new WebException("Upload failed: " + cloud_filePath);
                                fileMeta = egnyteClient.Files.ListFileOrFolder(cloud_filePath, true, false, false, false, null, null, null, null).GetAwaiter().GetResult();
                                file.FileSetLastWriteTimeUtc(((FileBasicMetadata)fileMeta.AsFile).LastModified);
                            }
                            catch (Exception ex)
                            {
                                this.log.AddExceptionInLog(ex);
                                failedCount += 1;
                            }
                            if (fileMeta != null)
                            {
                                this.files[file] = true;
                                uploadedCount++;
                                Utilis.Instance.fileCount++;
                                RevitPlugin.Revit.Helpers.CustomMetadata.CustomMetadataHelper customMetadataHelper = new RevitPlugin.Revit.Helpers.CustomMetadata.CustomMetadataHelper(cloud_filePath);
                                customMetadataHelper.SetValue(false, cloudPaths.CentralFilePath, this.cloudFolderPath);

                                RevitPlugin.Revit.Helpers.CustomMetadata.CustomMetadataHelper customMetadataHelperCntrlFile = new RevitPlugin.Revit.Helpers.CustomMetadata.CustomMetadataHelper(cloudPaths.CentralFilePath);
                                customMetadataHelperCntrlFile.UpdateValue(true, cloudPaths.CentralFilePath, this.cloudFolderPath, cloud_filePath);
                            }
                        }
                    }
                    else
                    {
                        found = false;
                    }
                    
                }
                // Also reached after every break, so the view model is cleared and the lock
                // released even when the user closes the window or failures stop the loop.
                ProgressWindowVM.DestroyObject();
                DownloadInfo downloadInfo = JsonConvert.DeserializeObject<DownloadInfo>(File.ReadAllText(this.localPaths.InfoFilePath));
                new LockUnlock().UnLock(downloadInfo.ServerPath);
                Utilis.Instance.uploadingLinks = false;
            }
            catch (Exception ex)
            {
                // On an unexpected error the lock on the central model's server path is released
                // here as well, and the uploading flag is cleared.
                try
                {
                    DownloadInfo downloadInfo = JsonConvert.DeserializeObject<DownloadInfo>(File.ReadAllText(this.localPaths.InfoFilePath));
                    new LockUnlock().UnLock(downloadInfo.ServerPath);
                }
                catch (Exception e)
                {
                    this.log.AddExceptionInLog(e);
                }
                Utilis.Instance.uploadingLinks = false;
                System.Windows.MessageBox.Show(ex.Message, "Links failed");
            }
        }

        /// <summary>
        /// Lists the cloud folder and returns only its files; on failure it returns an empty list,
        /// which makes every local file count as new.
        /// </summary>
        private List<FileMetadata> FileInCloudMetaData()
        {
            List<FileMetadata> result = new List<FileMetadata>();
            try
            {
                result = this.egnyteClient.Files.ListFileOrFolder(this.cloudFolderPath, true, false, false, false, null, null, null, null).GetAwaiter().GetResult().AsFolder.Files;
            }
            catch (Exception ex)
            {
                this.log.AddExceptionInLog(ex);
            }
            return result;
        }
        
        /// <summary>
        /// Returns the cloud file's LastModified, or default(DateTime), which is DateTime.MinValue,
        /// when the lookup fails.
        /// </summary>
        private DateTime GetLastDateModified(string cloudPath)
        {
            DateTime result = default(DateTime);
            try
            {
                result = ((FileBasicMetadata)this.egnyteClient.Files.ListFileOrFolder(cloudPath, true, false, false, false, null, null, null, null).GetAwaiter().GetResult().AsFile).LastModified;
            }
            catch (Exception ex)
            {
                this.log.AddExceptionInLog(ex);
            }
            return result;
        }
        
        /// <summary>
        /// Returns false when there is no internet, when an unexpected error occurs, or when a
        /// downloaded file cannot be copied into place. A failed folder listing is logged and
        /// returns true with nothing downloaded.
        /// </summary>
        public bool DownloadLinks()
        {
            bool result = true;

            try
            {
                var customMetadataHelper = new RevitPlugin.Revit.Helpers.CustomMetadata.CustomMetadataHelper(cloudPaths.CentralFilePath);
                // Without throwOnError, a read failure returns null and is handled like a missing
                // record: the default folder and no file filter.
                var customMetadataSaved = customMetadataHelper.GetValue();
                if (customMetadataSaved == null)
                {
                    this.cloudFolderPath = cloudPaths.DefaultLinkFolderPath;
                }
                else
                {
                    string linkFolderPath = customMetadataSaved.LinkFolderPath;
                    // An empty stored folder also falls back to the default.
                    if (linkFolderPath == "")
                    {
                        this.cloudFolderPath = cloudPaths.DefaultLinkFolderPath;
                    }
                    else
                    {
                        this.cloudFolderPath = linkFolderPath;
                    }
                }
                if (this.cloudFolderPath != "")
                {
                    if (!NetworkHelper.TestInternet())
                    {
                        TaskDialog.Show("Error", "Unable to connect to the internet while downloading the link files. Please reload latest.");
                        return false;
                    }

                    string temp = StringResources.tempPath;
                    Directory.CreateDirectory(temp);
                    List<FileMetadata> files = null;
                    try
                    {
                        files = egnyteClient.Files.ListFileOrFolder(this.cloudFolderPath, true, false, false, false, null, null, null, null).GetAwaiter().GetResult().AsFolder.Files.ToList();
                    }
                    catch(Exception ex) 
                    {
                        log.AddExceptionInLog(ex);
                        return true;
                    }

                    this.totalFiles = files.Count;
                    Utilis.Instance.fileCount = 0;
                    foreach (FileBasicMetadata fileMetadata in files)
                    {
                        // With no stored record every cloud file is taken; otherwise only the
                        // files listed in the record's LinkFilePaths.
                        if (customMetadataSaved == null || customMetadataSaved.LinkFilePaths.Contains(fileMetadata.Path))
                        {
                            Utilis.Instance.fileCount++;
                            string path = fileMetadata.Path;
                            string name = fileMetadata.Name;
                            DateTime lastModified = fileMetadata.LastModified;
                            bool downloaded = false;
                            if (File.Exists(Path.Combine(this.localFolderPath, name)))
                            {
                                DateTime lastDateModifiedLocal = System.IO.File.GetLastWriteTimeUtc(Path.Combine(this.localFolderPath, name));
                                // Downloads only when the cloud copy is strictly newer than the
                                // local UTC write time (cloud 10:05 against local 10:00); equal
                                // times are skipped.
                                if (lastModified.CompareTo(lastDateModifiedLocal) == 1)
                                {
                                    downloaded = this.Download(name, path);
                                }
                            }
                            else
                            {
                                downloaded = this.Download(name, path);
                            }
                            if (downloaded)
                            {
                                try
                                {
                                    Directory.CreateDirectory(this.localFolderPath);
                                    (temp + name).FileCopy(Path.Combine(this.localFolderPath, name));
                                    Path.Combine(this.localFolderPath, name).FileSetLastWriteTimeUtc(lastModified);
                                    (temp + name).FileDelete();
                                }
                                catch (Exception ex)
                                {
                                    // A copy failure makes the overall result false, but the loop
                                    // goes on with the remaining files.
                                    result = false;
                                    this.log.AddExceptionInLog(ex);
                                    MessageBox.Show(ex.Message, "Link download copy");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.log.AddExceptionInLog(e);
                MessageBox.Show(e.Message, "Link download");
                return false;
            }

            Utilis.Instance.fileCount = 0;
            return result;
        }
        /// <summary>
        /// Starts an asynchronous download into the temp folder and blocks on a modal wait window
        /// until Client_DownloadFileCompleted closes it. It returns true only when the progress
        /// handler saw every byte arrive. API errors with a non-OK status and HTTP request errors
        /// are rethrown as EgnyteApiException after the window closes; other errors and incomplete
        /// downloads show a dialog and return false.
        /// </summary>
        private bool Download(string name, string path)
        {
            DateTime now = DateTime.Now;
            string httpExResp = null;
            HttpStatusCode HttpCode = HttpStatusCode.OK;
            bool downloaded = false;
            // Reset so that a result left by an earlier transfer cannot count as success.
            this.uploadDownloadComplete = false;
            RevitHelper revitHelper = new RevitHelper();
            TempDirectoryMgmt tempDirectoryMgmt = new TempDirectoryMgmt();
            tempDirectoryMgmt.MakeTempDir();
            int fileSize = 0;
            Utilis.Instance.fileType = "links";
            this.progressValue = 0;
            RegistryHelper registryHelper = RegistryHelper.Instance;
            string access_token = registryHelper.GetToken();
            Uri uri = BuildUri.GetUri(registryHelper.GetHost(), "/api/v1/fs-content" + path, null);
            this.client = new ExtendedWebClient(uri);
            this.client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.Client_DownloadProgressChanged);
            this.client.DownloadFileCompleted += new AsyncCompletedEventHandler(this.Client_DownloadFileCompleted);
            string value = "OAUTH oauth_token=" + access_token + ", oauth_version = 2.0";
            this.client.Headers.Add("Authorization", value);
            try
            {
                this.client.DownloadFileAsync(uri, StringResources.tempPath + name);
                this.wait = new WaitWindow("Downloading xref files...", false);
                this.wait.Close_button.Visibility = Visibility.Hidden;
                this.wait.ShowDialog();
                // The completion handler sets uploadDownloadComplete only when the progress
                // handler has already raised totalUploadDownload.
                downloaded = this.uploadDownloadComplete;
            }
            catch (EgnyteApiException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                httpExResp = ex.Message;
                HttpCode = ex.StatusCode;
                this.wait.Dispatcher.Invoke(new Action(() =>
                {
                    this.wait.Close();
                }), Array.Empty<object>());
            }
            catch (HttpRequestException ex2)
            {
                LogManager.Instance.AddExceptionInLog(ex2);
                httpExResp = ex2.Message;
                HttpCode = HttpStatusCode.BadRequest;
                this.wait.Dispatcher.Invoke(new Action(() =>
                {
                    this.wait.Close();
                }), Array.Empty<object>());
            }
            catch (Exception ex3)
            {
                this.wait.Dispatcher.Invoke(new Action(() =>
                {
                    this.wait.Close();
                }), Array.Empty<object>());
                TaskDialog.Show("Warning", ex3.Message);
                LogManager.Instance.UploadDownloadSuccessEntry("Wiat window download\t:\t" + ex3.Message + "\t" + ex3.StackTrace);
            }
            if (httpExResp != null && HttpCode != HttpStatusCode.OK)
            {
                this.wait.Dispatcher.Invoke(new Action(() =>
                {
                    this.wait.Close();
                }), Array.Empty<object>());
                throw new EgnyteApiException(httpExResp, null, null);
            }
            if (!downloaded)
            {
                this.wait.Dispatcher.Invoke(new Action(() =>
                {
                    this.wait.Close();
                }), Array.Empty<object>());
                TaskDialog.Show("Download Failed", StringResources.downloadNotComplete);
                LogManager.Instance.UploadDownloadSuccessEntry("Download Failed\t:\t" + path);
                return false;
            }
            TimeSpan t = DateTime.Now - now;
            LogManager.Instance.UploadDownloadSuccessEntry(StringResources.downloadComplete, fileSize, t);
            return true;
        }
        /// <summary>
        /// Runs when the download ends for any reason. It records success only if the progress
        /// handler reached the last byte, then closes the wait window, which returns control from
        /// ShowDialog in Download.
        /// </summary>
        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                Utilis.Instance.canClose = true;
                if (this.totalUploadDownload)
                {
                    this.uploadDownloadComplete = true;
                    // Cleared so that the next transfer starts without a leftover full-transfer
                    // flag.
                    this.totalUploadDownload = false;
                }
                this.wait.Dispatcher.Invoke(new Action(() =>
                {
                    this.wait.Close();
                }), Array.Empty<object>());
                this.progressValue = 0;
                this.client.Dispose();
                this.client.CancelAsync();
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        /// <summary>
        /// Turns byte counts into a whole percentage (512 of 2048 bytes gives 25) and updates the
        /// wait window only when the value has not dropped and is at most 100.
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double bytesReceived = e.BytesReceived;
            double totalBytes = e.TotalBytesToReceive;
            int percentage = int.Parse(Math.Truncate(bytesReceived / totalBytes * 100.0).ToString());
            if(percentage >= this.progressValue && percentage <= 100)
            {
                this.progressValue = percentage;
                this.wait.setProgressValue(percentage, 0L, this.totalFiles);
            }
            // Reaching the total marks the transfer as fully received for the completion handler.
            if (e.BytesReceived == e.TotalBytesToReceive)
            {
                this.totalUploadDownload = true;
            }
        }
        /// <summary>
        /// Uploads one file and blocks on a modal progress window; returns the window's CloseResult
        /// ("Closed" when the user closed it) or an empty string if setup threw.
        /// uploadDownloadComplete is true afterwards only when the server took the file.
        /// </summary>
        public string UploadFileAsynchronously(string cloudFilePath, string localFilePath, int index, int totalCount)
        {
            string result;
            this.uploadDownloadComplete = false;
            try
            {
                this.currentFile = index;
                this.totalFiles = totalCount;
                // Installs a dispatcher context on the calling thread. The web client's progress
                // and completion events are then raised through this thread's dispatcher, which
                // ShowDialog keeps pumping.
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
                this.progressWindow = new ProgressWindow();
                ProgressWindowVM progressWindowVM = ProgressWindowVM.LinkUploadDataContext(this.progressWindow);
                this.progressWindow.DataContext = progressWindowVM;
                progressWindowVM.Progress = 0;
                progressWindowVM.CloseResult = "";
                this.etr = DateTime.Now;
                RegistryHelper registryHelper = RegistryHelper.Instance;
                string token = registryHelper.GetToken();
                string value = "OAUTH oauth_token=" + token + ", oauth_version = 2.0";
                Uri uri = BuildUri.GetUri(registryHelper.GetHost(), "/api/v1/fs-content" + cloudFilePath, null);

                // A fresh client is made for each file, and the completion handler disposes it.
                this.client = new ExtendedWebClient(uri);
                this.client.Headers.Add("Authorization", value);
                this.client.UploadProgressChanged += new UploadProgressChangedEventHandler(this.Client_UploadProgressChanged);
                this.client.UploadFileCompleted += new UploadFileCompletedEventHandler(this.Client_UploadFileCompleted);
                this.client.UploadFileAsync(uri, localFilePath);
                // Blocks until the completion handler or the user closes the window.
                this.progressWindow.ShowDialog();
                result = progressWindowVM.CloseResult;
                return result;
            }
            catch (Exception e2)
            {
                LogManager.Instance.AddExceptionInLog(e2);
            }
            result = "";
            return result;
        }
        /// <summary>
        /// Besides the percentage, estimates the time remaining by scaling the ticks elapsed since
        /// etr by unsent over sent bytes. For example, 256 of 1024 bytes after 10 s gives 768 / 256
        /// × 10 s = 30 s left.
        /// </summary>
        private void Client_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            try
            {
                double bytesSent = e.BytesSent;
                double totalBytes = e.TotalBytesToSend;
                int percentage = int.Parse(Math.Truncate(bytesSent / totalBytes * 100.0).ToString());
                long remainingTicks = Convert.ToInt64((totalBytes - bytesSent) / bytesSent * (DateTime.Now.Ticks - this.etr.Ticks));
                if (percentage >= this.progressValue && percentage <= 100)
                {
                    this.progressValue = percentage;
                    ProgressWindowVM.LinkUploadDataContext(this.progressWindow).SetProgressValue(percentage, remainingTicks, this.currentFile, this.totalFiles);
                }
                // The full-send flag is set here, but Client_UploadFileCompleted decides success
                // from the server's reply instead.
                if (e.BytesSent == e.TotalBytesToSend)
                {
                    this.totalUploadDownload = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }
        /// <summary>
        /// Records the outcome and closes the progress window on its own dispatcher, which lets
        /// ShowDialog in UploadFileAsynchronously return. It then disposes the client.
        /// </summary>
        private void Client_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            try
            {
                Utilis.Instance.closable = true;
                Utilis.Instance.canClose = true;
                // The upload counts as done only when the server answered without an error.
                this.uploadDownloadComplete = e.Error == null && !e.Cancelled;
                this.totalUploadDownload = false;
                this.progressWindow.Dispatcher.Invoke(new Action(() =>
                {
                    this.progressWindow.Close();
                }), Array.Empty<object>());
                this.progressValue = 0;
                this.client.Dispose();
                this.client.CancelAsync();
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }
    }
}
