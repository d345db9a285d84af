/*
 * Opens a linked Revit model stored on Egnyte and downloads it into the local project's Links
 * folder when the server copy is newer. OpenLinkFromRecent finds the link through the central's
 * custom metadata and builds the view model and WorksharedData, then calls OpenRevitLinkedFile.
 * OpenRevitLinkedFile reads the file's server metadata and compares its LastModified with the
 * local write time. It then opens the local copy or calls Download. Download starts an async
 * WebClient transfer into StringResources.tempPath and blocks on a modal WaitWindow. The two event
 * handlers update the shared progress and completion fields and close the window, and Download
 * reads them afterwards. The finished file is copied into Links, stamped with the server time and
 * opened in Revit.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Egnyte.Api;
using Egnyte.Api.Common;
using Egnyte.Api.Files;
using Newtonsoft.Json;
using RevitPlugin.Revit.Helpers.CustomMetadata;
using RevitPlugin.UI.View;
using RevitPlugin.UI.ViewModel;
using RevitPlugin.UI.ViewModel.Helpers;
using RevitPlugin.Utility;
using RevitPlugin.Validators;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Windows;

namespace RevitPlugin.Revit.Helpers
{
    class XrefDownloader
    {
        private BasicCloudPaths cloudPaths;
        private EgnyteClient egnyteClient;
        private ProgressWindow progressWindow;
        private WaitWindow wait;
        /// <summary>
        /// Set by the progress handler when the bytes received equal the total, and cleared by the
        /// completion handler.
        /// </summary>
        private bool totalUploadDownload;
        /// <summary>
        /// Result of the last download; Download resets it to false and only the completion handler
        /// sets it to true.
        /// </summary>
        private bool uploadDownloadComplete;
        /// <summary>
        /// Highest whole percentage shown so far, so a smaller value later does not move the
        /// progress bar back.
        /// </summary>
        private int progressValue;
        /// <summary>
        /// Passed to setProgressValue; this class never assigns it, so its value is 0.
        /// </summary>
        private int totalFiles;
        private int currentFile;
        public DateTime etr = DateTime.Now;

        private RegistryHelper registryHelper;
        private LogManager log;
        /// <summary>
        /// Kept in a field so the completion handler can dispose of the client that raised it.
        /// </summary>
        private ExtendedWebClient client;

        private UIApplication _uiApp;
        private FileViewModel _fileViewModel;
        /// <summary>
        /// Its CentralPath decides which local project folder receives the link.
        /// </summary>
        private WorksharedData _wd;

        public XrefDownloader(FileViewModel fileViewModel, UIApplication uiApp, WorksharedData wd)
        {
            _fileViewModel = fileViewModel;
            _uiApp = uiApp;
            _wd = wd;
        }

        /// <summary>
        /// Leaves _uiApp, _fileViewModel and _wd null; OpenLinkFromRecent assigns all three before
        /// it calls OpenRevitLinkedFile.
        /// </summary>
        public XrefDownloader(UIApplication uiApp)
        {

        }

        /// <summary>
        /// Returns false when the central has no metadata, the link folder cannot be listed, or no
        /// file matches; otherwise it returns the result of opening the link.
        /// </summary>
        public bool OpenLinkFromRecent(string centralCloudPath, string linkFileName)
        {
            try
            {
                CustomMetadataHelper cmh = new CustomMetadataHelper(centralCloudPath);
                WorksharedData wd = cmh.GetValue();

                if (wd != null)
                {
                    // Blocks on the async listing call until it finishes.
                    Response response1 = EgnyteApiHelpers.Instance.ListFileFolders(wd.LinkFolderPath).GetAwaiter().GetResult();
                    if (response1.Status == ResponseStatus.Success)
                    {
                        FileOrFolderMetadata fileOrFolder = response1.Result as FileOrFolderMetadata;
                        if (fileOrFolder != null && fileOrFolder.IsFolder)
                        {
                            foreach (FileMetadata fileMetadata in fileOrFolder.AsFolder.Files)
                            {
                                // A file must match both the requested name and a path registered
                                // in the central's LinkFilePaths, so a file of the same name that
                                // is not registered is skipped.
                                if (fileMetadata.Name == linkFileName && wd.LinkFilePaths.Contains(fileMetadata.Path))
                                {
                                    _fileViewModel = new FileViewModel(fileMetadata.Name, fileMetadata.Path, fileMetadata.Checksum, fileMetadata.EntryId, fileMetadata.GroupId, fileMetadata.LastModified, fileMetadata.Locked, fileMetadata.LockInfoMetadata, fileMetadata.NumberOfVersions, fileMetadata.Size, fileMetadata.UploadedBy);
                                    CustomMetadataHelper cmhLink = new CustomMetadataHelper(fileMetadata.Path);
                                    // Marks the file as a link of this central. CentralPath is the
                                    // central's cloud path, and OpenRevitLinkedFile turns it into
                                    // the local project folder.
                                    _wd = new WorksharedData()
                                    {
                                        CentralPath = centralCloudPath,
                                        IsCentral = false,
                                        IsLinked = true,
                                        LinkFolderPath = wd.LinkFolderPath,
                                        LinkFilePaths = null,
                                    };
                                    // Uses the UIApplication stored statically by the OpenFile
                                    // command, not the one passed to a constructor.
                                    _uiApp = Commands.OpenFile.s_uIApplication;
                                    return OpenRevitLinkedFile();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the link is opened, either from an up-to-date local copy or after
        /// a download. A failed listing, blank CentralPath, a local copy in use, a failed download
        /// or an exception returns false.
        /// </summary>
        public bool OpenRevitLinkedFile()
        {
            try
            {
                RegistryHelper registry = RegistryHelper.Instance;
                EgnyteClient egnyteClient = new EgnyteClient(registry.GetToken(), registry.GetDomain());
                FileOrFolderMetadata list_response = null;
                try
                {
                    // Listing errors are logged, and a null response makes the method return
                    // false.
                    list_response = egnyteClient.Files.ListFileOrFolder(_fileViewModel.Path, true, false, false, false, null, null).GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    LogManager.Instance.AddExceptionInLog(e);
                }
                if (list_response != null)
                {
                    // Only a file entry with a known central path goes on; a folder result or a
                    // blank path ends with false.
                    if (list_response.AsFile is FileMetadata fileMetadata && !string.IsNullOrWhiteSpace(_wd.CentralPath))
                    {
                        // Takes the text after the last '/', for example "/Shared/Proj/Tower.rvt"
                        // gives "Tower.rvt", so the link lands in projectPath\Tower\Central\Links.
                        BasicLocalPaths basicLocalPaths = BasicLocalPaths.Create(_wd.CentralPath.Substring(_wd.CentralPath.LastIndexOf('/') + 1));
                        var destinationDirName = Path.Combine(basicLocalPaths.LinkFolderPath, _fileViewModel.Name);
                        bool downloadFile = false;
                        FileInfo fileInfo = new FileInfo(destinationDirName);
                        if (fileInfo.Exists)
                        {
                            // When the local copy is locked by another process, it is neither
                            // replaced nor opened, and the method ends with false.
                            if (!IsFileCurrentlyInUse(fileInfo))
                            {
                                // CompareTo returns 1 only when the server time is later. For
                                // example, a server time of 10:05 against a local time of 10:00
                                // downloads, while an equal or older server time opens the local
                                // file. The local time is read as UTC to match the server value.
                                if (fileMetadata.LastModified.CompareTo(fileInfo.LastWriteTimeUtc) == 1)
                                {
                                    downloadFile = true;
                                }
                                else
                                {
                                    return OpenAndActivateFile(Path.Combine(basicLocalPaths.LinkFolderPath, fileMetadata.Name));
                                }
                            }
                        }
                        else
                        {
                            // No local copy yet, so the whole project layout from BasicLocalPaths
                            // is created before downloading.
                            DirectoryHelper.CreateAllDirectories(basicLocalPaths);
                            downloadFile = true;
                        }
                        if (downloadFile)
                        {
                            // Removes a leftover temp copy with the same name before the new
                            // download starts.
                            if (File.Exists(StringResources.tempPath + fileMetadata.Name))
                            {
                                (StringResources.tempPath + fileMetadata.Name).FileDelete();
                            }
                            if (Download(fileMetadata.Name, fileMetadata.Path))
                            {
                                // Makes sure Links exists in the branch where the local copy was
                                // found, since only the other branch created the directories.
                                Directory.CreateDirectory(basicLocalPaths.LinkFolderPath);
                                // The old local copy is deleted before the temp file is copied
                                // over, then the write time is set to the server's time. That
                                // keeps the newer-than check above accurate on the next
                                // open.
                                fileInfo.Delete();
                                (StringResources.tempPath + fileMetadata.Name).FileCopy(Path.Combine(basicLocalPaths.LinkFolderPath, fileMetadata.Name));
                                Path.Combine(basicLocalPaths.LinkFolderPath, fileMetadata.Name).FileSetLastWriteTimeUtc(fileMetadata.LastModified);
                                (StringResources.tempPath + fileMetadata.Name).FileDelete();
                                // The copy just stamped is opened and becomes the active document.
                                return OpenAndActivateFile(Path.Combine(basicLocalPaths.LinkFolderPath, fileMetadata.Name));
                            }
                        }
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
        /// Returns true only when the file exists and Revit returns the opened document; an
        /// exception is logged and gives false.
        /// </summary>
        public bool OpenAndActivateFile(string path)
        {
            try
            {
                if (File.Exists(path) && (_uiApp.OpenAndActivateDocument(path) != null))
                {
                    return true;
                }
            }
            catch (Exception ee)
            {
                LogManager.Instance.AddExceptionInLog(ee);
            }
            return false;
        }

        private bool Download(string name, string path)
        {
            // Start time for the duration written to the success log.
            DateTime startTime = DateTime.Now;
            string errorMsg = null;
            HttpStatusCode statusNumber = HttpStatusCode.OK;
            bool returnValue = false;
            // Reset before each download. The completion handler sets it when the progress handler
            // saw every byte arrive or the download ended without error or cancel.
            uploadDownloadComplete = false;

            RevitHelper rh = new RevitHelper();

            TempDirectoryMgmt tdm = new TempDirectoryMgmt();
            // Makes sure the temp directory exists before the file is written into it.
            tdm.MakeTempDir();

            // Never changed, so the success log always records a size of 0.
            int fileSize = 0;

            Utilis.Instance.fileType = "links";
            // Restarts the progress bar at 0 for this file.
            progressValue = 0;

            RegistryHelper registryHelper = RegistryHelper.Instance;
            string _token = registryHelper.GetToken();
            // The file's server path is appended to the content endpoint, for example
            // "/Shared/Proj/Links/A.rvt" gives "/api/v1/fs-content/Shared/Proj/Links/A.rvt" on the
            // registry host.
            Uri uri = BuildUri.GetUri(registryHelper.GetHost(), "/api/v1/fs-content" + path);

            // A new client is made for every download and replaces the field, so the handlers act
            // on this transfer.
            client = new ExtendedWebClient(uri);
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_DownloadFileCompleted);

            // The stored OAuth token is sent with the request in an Authorization header.
            string authHeader = "OAUTH oauth_token=" + _token + ", oauth_version = 2.0";
            client.Headers.Add("Authorization", authHeader);
            try
            {
                // DownloadFileAsync returns at once. ShowDialog then blocks while the modal
                // window's message loop lets the progress and completion events run. The
                // completion handler closes the window, so returnValue is read only after the
                // transfer has ended.
                client.DownloadFileAsync(uri, StringResources.tempPath + name);
                wait = new WaitWindow("Downloading xref files...");
                // The close button is hidden so the user cannot dismiss the window while the
                // transfer runs.
                wait.Close_button.Visibility = Visibility.Hidden;
                wait.ShowDialog();
                returnValue = uploadDownloadComplete;
            }
            catch (EgnyteApiException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                errorMsg = ex.Message;
                statusNumber = ex.StatusCode;
                wait.CloseWindow();
            }
            catch (HttpRequestException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                errorMsg = ex.Message;
                statusNumber = HttpStatusCode.BadRequest;
                wait.CloseWindow();
            }
            catch (Exception ex)
            {
                wait.CloseWindow();
                TaskDialog.Show("Warning", ex.Message);
                // In this branch errorMsg stays null, so the result falls to the failure branch
                // below unless the completion flag was set.
                LogManager.Instance.UploadDownloadSuccessEntry("Wiat window download\t:\t" + ex.Message + "\t" + ex.StackTrace);
            }

            // API and HTTP errors are thrown again as EgnyteApiException; OpenRevitLinkedFile
            // catches and logs it and returns false.
            if (errorMsg != null && statusNumber != HttpStatusCode.OK)
            {
                wait.CloseWindow();
                throw new EgnyteApiException(errorMsg);
            }
            else if (!returnValue)
            {
                wait.CloseWindow();
                // The completion handler did not report success, so the user is told and the
                // server path is logged.
                TaskDialog.Show("Download Failed", StringResources.downloadNotComplete);
                LogManager.Instance.UploadDownloadSuccessEntry("Download Failed\t:\t" + path);
                return false;
            }
            // Elapsed time from the start of the call, including the time the wait window was
            // shown.
            TimeSpan downloadSpan = DateTime.Now - startTime;
            LogManager.Instance.UploadDownloadSuccessEntry(StringResources.downloadComplete, fileSize, downloadSpan);
            return true;
        }

        /// <summary>
        /// This handler runs whether the download succeeded, failed or was cancelled. Success is
        /// inferred from the totalUploadDownload flag set by the progress handler or from no error
        /// and no cancel, which also covers an unknown size (-1), where that flag is never set.
        /// </summary>
        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Every step below sits in one try with an empty catch, so a failure here is swallowed
            // and the remaining steps are skipped.
            try
            {
                Utilis.Instance.canClose = true;
                if (totalUploadDownload == true || (e.Error == null && !e.Cancelled))
                {
                    uploadDownloadComplete = true;
                    // Cleared so the next download starts without a completion left over from this
                    // one.
                    totalUploadDownload = false;
                }
                // Closing the wait window lets the blocked ShowDialog in Download return.
                wait.CloseWindow();
                progressValue = 0;
                client.Dispose();
                client.CancelAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Computes a whole percentage. For example, 512 of 2048 bytes gives 25. An unknown size of
        /// -1 gives a negative value, which the range check ignores, and a parse failure is
        /// swallowed.
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                double bytesIn = e.BytesReceived;
                double totalBytes = e.TotalBytesToReceive;
                var percentage = bytesIn / totalBytes * 100;
                int value = int.Parse(Math.Truncate(percentage).ToString());
                // The shown value only rises and never goes above 100.
                if (value >= progressValue && value <= 100)
                {
                    progressValue = value;
                    wait.setProgressValue(value, 0, totalFiles);
                }
                // Only when the size is known and every byte has arrived; with a size of -1 this
                // never matches.
                if (e.BytesReceived == e.TotalBytesToReceive)
                {
                    totalUploadDownload = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tries to open the file for reading with no sharing. Any failure to open, whatever the
        /// cause, is reported as in use.
        /// </summary>
        bool IsFileCurrentlyInUse(FileInfo file)
        {
            try
            {
                using (FileStream stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch
            {
                //File is currently in use
                return true;
            }
            //File is not in use
            return false;
        }
    }
}
