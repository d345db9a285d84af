/*
 * Helpers for a Revit plugin that keep the model's backup data files in step with local and cloud
 * copies and move files to and from Egnyte over its fs-content API. LocalDate records last-write
 * times of five backup files so two snapshots can be compared. LockData and RecoverData each hand
 * out one shared instance that holds state between calls. RevertChanges copies those five files
 * between the model's "_backup" folder and a tempBackup folder under the project path.
 * EgnyteHelper starts an async transfer on the shared static client and then blocks on a modal
 * window; its event handlers track progress, set the completion flags and close that window, and
 * only then does the calling method read the flags and return.
 */
using Autodesk.Revit.UI;
using Egnyte.Api;
using Egnyte.Api.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RevitPlugin.UI.View;
using RevitPlugin.UI.ViewModel;
using RevitPlugin.Utility;
using RevitPlugin.Validators;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Windows;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Extensions = RevitPlugin.Utility.Extensions;


namespace RevitPlugin.Revit.Helpers
{
    /// <summary>
    /// Holds one last-write stamp per backup data file, so a snapshot taken at one time can be
    /// compared with a later one to tell whether any of the five files changed.
    /// </summary>
    class LocalDate
    {
        private string eperms_date;
        private string deltas_date;
        private string wperms_date;
        private string users_date;
        private string requests_date;

        public string Eperms_date { get => eperms_date; set => eperms_date = value; }
        public string Deltas_date { get => deltas_date; set => deltas_date = value; }
        public string Wperms_date { get => wperms_date; set => wperms_date = value; }
        public string Users_date { get => users_date; set => users_date = value; }
        public string Requests_date { get => requests_date; set => requests_date = value; }

        /// <summary>
        /// Each stamp is the file's UTC last-write time in ticks, as a string. For a missing file
        /// .NET returns a fixed earliest date rather than throwing, so two snapshots that both lack
        /// a file still match on that field.
        /// </summary>
        public void setLocalDate(string backupFolderPath)
        {
            Eperms_date = (File.GetLastWriteTimeUtc(Path.Combine(backupFolderPath, "eperms.dat")).Ticks).ToString();
            Deltas_date = (File.GetLastWriteTimeUtc(Path.Combine(backupFolderPath, "deltas.dat")).Ticks).ToString();
            Wperms_date = (File.GetLastWriteTimeUtc(Path.Combine(backupFolderPath, "wperms.dat")).Ticks).ToString();
            Users_date = (File.GetLastWriteTimeUtc(Path.Combine(backupFolderPath, "users.dat")).Ticks).ToString();
            Requests_date = (File.GetLastWriteTimeUtc(Path.Combine(backupFolderPath, "requests.dat")).Ticks).ToString();
        }

        /// <summary>
        /// Two snapshots are equal only when all five stamps match as strings. A change to any one
        /// file makes the result false.
        /// </summary>
        public override bool Equals(object obj)
        {
            LocalDate other = (LocalDate)obj;
            if ((this.Eperms_date == other.Eperms_date) && (this.Deltas_date == other.Deltas_date) && (this.Wperms_date == other.Wperms_date) && (this.Requests_date == other.Requests_date) && (this.Users_date == other.Users_date))
                return true;
            else
                return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Shares one file path, user name and reason across the plugin. The instance is made on the
    /// first GetLockData call and the same one is returned by every later call. Fields start as
    /// empty strings, not null.
    /// </summary>
    class LockData
    {
        private static LockData lockData=null;
        private string filePath ="";
        private string userName="";
        private string reason="";
        public string FilePath { get => filePath; set => filePath = value; }
        public string UserName { get => userName; set => userName = value; }
        public string Reason { get => reason; set => reason = value; }

        private LockData()
        {
        }
        public static LockData GetLockData()
        {
            if (lockData == null)
            {
                lockData = new LockData();
            }
            return lockData;
        }

    }

    /// <summary>
    /// Shares recovery flags as strings across the plugin through one lazily made instance. They
    /// start as "false" and "closed", and the lock and syncUpload fields start empty.
    /// </summary>
    class RecoverData
    {
        private static RecoverData rd = null;
        public String closed = "false";
        public String workset = "closed";
        public String request = "closed";
        public String lock1 = "";
        public String lock2 = "";
        public String syncUpload = "";
        private RecoverData()
        {
        }

        public static RecoverData GetRecoverData()
        {
            if (rd == null)
            {
                rd = new RecoverData();
            }
            return rd;
        }
    }

    /// <summary>
    /// Saves and restores the five backup data files by copying them between the model's backup
    /// folder and a tempBackup folder under the project path. Every method logs its exceptions and
    /// does not rethrow them, so a failed copy shows up only in the log.
    /// </summary>
    class RevertChanges
    {
        public void TempBackUp(string centralPath)
        {
            try
            {
                RevitHelper rh = new RevitHelper();
                string docName = GetDocName(centralPath);
                string backupPath = GetBackupDir(centralPath);
                // With a central path of C:\Proj\Model.rvt, docName is "\Model" because it keeps
                // the leading backslash. The folder built here is therefore projectPath +
                // "\Model\Data\tempBackup".
                string projectBackupPath = StringResources.projectPath + docName + "\\Data" +"\\tempBackup";
                // The old tempBackup folder is deleted before the copy, so no file from an earlier
                // backup is left behind to be restored later.
                if (Directory.Exists(projectBackupPath))
                {
                    Extensions.DirectoryDelete(projectBackupPath);
                }
                Directory.CreateDirectory(projectBackupPath);
                Extensions.FileCopy(backupPath + "eperms.dat", projectBackupPath + "\\eperms.dat");
                Extensions.FileCopy(backupPath + "deltas.dat", projectBackupPath + "\\deltas.dat");
                Extensions.FileCopy(backupPath + "wperms.dat", projectBackupPath + "\\wperms.dat");
                Extensions.FileCopy(backupPath + "users.dat", projectBackupPath + "\\users.dat");
                Extensions.FileCopy(backupPath + "requests.dat", projectBackupPath + "\\requests.dat");
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
        }
        /// <summary>
        /// Backs up a single named file. Unlike the full backup it does not clear tempBackup, so
        /// the other files saved there earlier stay in place.
        /// </summary>
        public void TempBackUp(string centralPath,string fileName)
        {
            try
            {
                RevitHelper rh = new RevitHelper();
                string docName = GetDocName(centralPath);
                string backupPath =GetBackupDir(centralPath);
                string projectBackupPath = StringResources.projectPath + docName + "\\Data"+"\\tempBackup";              
                Directory.CreateDirectory(projectBackupPath);
                Extensions.FileCopy(backupPath +fileName, projectBackupPath +"\\"+ fileName);
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
        }
        /// <summary>
        /// Copies all five files back from tempBackup into the model's backup folder. It is meant
        /// to follow a TempBackUp for the same central path, because it reads whatever files that
        /// folder holds.
        /// </summary>
        public void TempRestore(string centralPath)
        {
            try
            {
                RevitHelper rh = new RevitHelper();
                string docName = GetDocName(centralPath);
                string backupPath = GetBackupDir(centralPath);
                string projectBackupPath = StringResources.projectPath +docName +"\\Data"+"\\tempBackup";
                Extensions.FileCopy(projectBackupPath + "\\eperms.dat", backupPath + "eperms.dat");
                Extensions.FileCopy(projectBackupPath + "\\deltas.dat", backupPath + "deltas.dat");
                Extensions.FileCopy(projectBackupPath + "\\wperms.dat", backupPath + "wperms.dat");
                Extensions.FileCopy(projectBackupPath + "\\users.dat", backupPath + "users.dat");
                Extensions.FileCopy(projectBackupPath + "\\requests.dat", backupPath + "requests.dat");
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
        }
        /// <summary>
        /// Restores only the named file. Here the file name is already part of projectBackupPath,
        /// so the source is a file path and not a folder.
        /// </summary>
        public void TempRestore( string centralPath,string fileName)
        {
            try
            {
                RevitHelper rh = new RevitHelper();
                string docName = GetDocName(centralPath);
                string backupPath = GetBackupDir(centralPath);
                string projectBackupPath = StringResources.projectPath + docName + "\\Data" +"\\tempBackup"+"\\"+ fileName;
                Extensions.FileCopy(projectBackupPath, backupPath + fileName);
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
        }
        /// <summary>
        /// Takes the text from the last backslash onward and drops ".rvt". For example,
        /// C:\Proj\Model.rvt gives "\Model", with the backslash kept.
        /// </summary>
        private string GetDocName(string centralPath)
        {
            int lastIndex = centralPath.LastIndexOf("\\");
            string docName = centralPath.Substring(lastIndex).Replace(".rvt", "");
            return docName;
        }

        /// <summary>
        /// Builds the backup folder beside the model, named after the document with "_backup"
        /// added. It ends with a backslash so that callers can append a file name directly.
        /// </summary>
        private string GetBackupDir(string centralPath)
        {
            var path = Path.GetDirectoryName(centralPath);
            var name = GetDocName(centralPath);
            return (path + "\\" + name + "_backup\\");
        }
    }

    /// <summary>
    /// Coordinates work through the udStatus flag. A method waits until the flag is true, claims it
    /// by setting it to false, and sets it back to true when it is done.
    /// </summary>
    class ThreadClass
    {
        bool udStatus = true;
        public void StartThread()
        {
            Thread monitorFiles = new Thread(this.DoWork);
            Thread somethingElse = new Thread(this.DoOtherWork);
            monitorFiles.Start();
            somethingElse.Start();
        }
        /// <summary>
        /// Spins without sleeping until udStatus is true, takes it, and then releases it straight
        /// away.
        /// </summary>
        void DoOtherWork()
        {
            Boolean waiting = true;
            while (waiting)
            {
                if (udStatus)
                {
                    udStatus = false;
                    waiting = false;
                }
            }
            udStatus = true;
        }

        /// <summary>
        /// Writes a console message and then blocks this thread until a key is pressed.
        /// </summary>
        void DoWork()
        {
            ThreadClass threadClassObj = new ThreadClass();
            Console.WriteLine("PLease do not close the console.");
            Console.ReadKey();
        }
        /// <summary>
        /// The watcher raises events only for changes inside the given folder, and only the Changed
        /// event is handled. The watcher is a local variable, so no other member can stop it.
        /// </summary>
        public void MonitorFiles(string path)
        {
            FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();
            fileSystemWatcher.Path = path;
            fileSystemWatcher.Changed += On_File_Changed;
            fileSystemWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Runs on the watcher's thread for each change. It uses the same spin, claim and release
        /// on udStatus as DoOtherWork.
        /// </summary>
        private void On_File_Changed(object sender, FileSystemEventArgs e)
        {
            Boolean _booleanFileWatcher = true;
            while (_booleanFileWatcher)
            {
                if (udStatus)
                {
                    udStatus = false;
                    _booleanFileWatcher = false;
                }
            }
            udStatus = true;
        }
    }

    /// <summary>
    /// Wraps Egnyte transfers. The download methods and UploadCentral start an async transfer on
    /// the static client and then block on a modal window. The progress and completion handlers
    /// update the window, set the completion flags and close the window, which lets the blocked
    /// method go on and return its result.
    /// </summary>
    class EgnyteHelper
    {
        /// <summary>
        /// Start time of the current transfer. The progress handlers use it to estimate the time
        /// left.
        /// </summary>
        private DateTime etr = DateTime.Now;

        public static string per = "";
        /// <summary>
        /// Static, so it holds whichever transfer was started last by any EgnyteHelper. StopAsync
        /// acts on that one.
        /// </summary>
        public static ExtendedWebClient client = null;

        private WaitWindow waitWindow;
        private ProgressWindow _progressWindow;
        private ProgressWindowVM _dataContext;
        /// <summary>
        /// Set by the completion handler only when the progress handler saw every byte arrive. The
        /// download methods read it after their wait window closes.
        /// </summary>
        private bool uploadDownloadComplete = false;
        /// <summary>
        /// Set by a progress handler once all bytes have moved. The download completion handler
        /// turns it into uploadDownloadComplete and then clears it.
        /// </summary>
        private bool totalUploadDownload = false;
        /// <summary>
        /// Highest percentage shown so far. A report with a lower value is ignored so the bar never
        /// moves backwards.
        /// </summary>
        private int progressValue = 0;
        private string uploadResponse;

        /// <summary>
        /// Builds the client from the domain and token stored in the registry, with a 200-second
        /// timeout. It returns null when no token is stored.
        /// </summary>
        public Egnyte.Api.EgnyteClient GetEgnyteClient()
        {
            RegistryHelper regHelper = RegistryHelper.Instance;
            string domain = regHelper.GetDomain();
            string token = regHelper.GetToken();
            EgnyteClient _client = null;
            if (!string.IsNullOrEmpty(token))
            {
                _client = new EgnyteClient(token, domain, TimeSpan.FromSeconds(200));
            }
            return _client;
        }
        public void StopAsync()
        {
            client.CancelAsync();
            client.Dispose();
        }

        /// <summary>
        /// Downloads the model into a temp file and, only if that succeeds, the backup zip. Only
        /// when both succeed is the model copied into the central folder. If the zip fails, the
        /// temp copy is deleted and the central file is left as it was.
        /// </summary>
        public bool DownloadFiles(string name, string path)
        {
            try
            { 
                DateTime now = DateTime.Now;
                uploadDownloadComplete = false;
                RevitHelper rvtHelper = new RevitHelper();
                TempDirectoryMgmt tempDirectoryMgmt = new TempDirectoryMgmt();
                tempDirectoryMgmt.MakeTempDir();
                long filesize = 0;
                Utilis.Instance.fileCount = 1;
                progressValue = 0;

                RegistryHelper regHelper = RegistryHelper.Instance;
                string token = regHelper.GetToken();
               
                // With a path of /Shared/Proj/Model.rvt, the request goes to the host's
                // /api/v1/fs-content/Shared/Proj/Model.rvt.
                Uri uri = BuildUri.GetUri(regHelper.GetHost(), "/api/v1/fs-content" + path, null);
                client = new ExtendedWebClient(uri);
                client.DownloadProgressChanged += Client_DownloadProgressChanged;
                client.DownloadFileCompleted += Client_DownloadFileCompleted;
               
                string header = "OAUTH oauth_token=" + token + ", oauth_version = 2.0";
                client.Headers.Add("Authorization", header);

                BasicLocalPaths blp = BasicLocalPaths.Create(name);
                string tempFilePath = StringResources.tempPath + blp.DocName;

                // Any temp file left from an earlier run is removed before the new download writes
                // there.
                Extensions.FileDelete(tempFilePath);
                if (!Directory.Exists(blp.CentralFolderPath))
                {
                    Directory.CreateDirectory(blp.CentralFolderPath);
                }
                // Without an internet connection the method returns false before any download
                // starts or any window opens.
                if (!NetworkHelper.TestInternet()) return false;
                client.DownloadFileAsync(uri, tempFilePath);
                waitWindow = new WaitWindow("Downloading revit (.rvt) file...");
                etr = DateTime.Now;
                if (Utilis.Instance.isSynchronizing)
                    waitWindow.Close_button.Visibility = System.Windows.Visibility.Hidden;
                // Blocks here until Client_DownloadFileCompleted closes the window or the window
                // is closed some other way.
                waitWindow.ShowDialog();
                // Set before the result is checked, so it points at the central file path even
                // when the download then fails.
                UI.View.Index.filePath = blp.CentralFilePath;
                if (uploadDownloadComplete == true)
                {
                  
                    // DownloadZip puts new handlers on a new client and resets
                    // uploadDownloadComplete, so the rvt result has to be read before this call.
                    bool zipDownloaded = DownloadZip(name, path);
                    if (zipDownloaded)
                    {
                        TimeSpan execTime = DateTime.Now - now;
                        Extensions.FileCopy(tempFilePath, blp.CentralFilePath);
                        Extensions.FileDelete(tempFilePath);
                        filesize = new FileInfo(blp.CentralFilePath).Length;
                        LogManager.Instance.UploadDownloadSuccessEntry(StringResources.downloadComplete, filesize, execTime);
                        return true;
                    }
                    Extensions.FileDelete(tempFilePath);
                    return false;
                }
                else
                {
                    waitWindow.Dispatcher.Invoke(() => waitWindow.Close());
                    TaskDialog.Show("Download Failed", StringResources.downloadNotComplete);
                    LogManager.Instance.UploadDownloadSuccessEntry("Download Failed" + "\t" + ":" + "\t" + path);
                    return false;
                }            
            }
            catch (Exception e)
            {
                // The wait window is null when the failure came before it was made.
                waitWindow?.Dispatcher.Invoke(() => waitWindow.Close());
                TaskDialog.Show("Warning", e.Message);
                LogManager.Instance.UploadDownloadSuccessEntry("Wiat window download" + "\t" + ":" + "\t" + e.Message + "\t" + e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Downloads any file into projectZip\temp under its own name. An Egnyte or HTTP error with
        /// a status other than OK is thrown again as EgnyteApiException after the window is closed.
        /// Other exceptions show a warning and end in the "Download Failed" path.
        /// </summary>
        public bool OtherDownloads(string name, string path)
        {
            DateTime now = DateTime.Now;
            string errorMessage = null;
            HttpStatusCode errorCode = HttpStatusCode.OK;
            bool downloaded = false;
            uploadDownloadComplete = false;
            RevitHelper rvtHelper = new RevitHelper();
            TempDirectoryMgmt tempDirectoryMgmt = new TempDirectoryMgmt();
            tempDirectoryMgmt.MakeTempDir();
            // Never given a value, so the success log always records a size of 0.
            int filesize = 0;
            Utilis.Instance.fileType = "other";
            progressValue = 0;
            RegistryHelper regHelper = RegistryHelper.Instance;
            string token = regHelper.GetToken();
            
            Uri uri = BuildUri.GetUri(regHelper.GetHost(), "/api/v1/fs-content" + path, null);
            client = new ExtendedWebClient(uri);
            client.DownloadProgressChanged += Client_DownloadProgressChanged;
            client.DownloadFileCompleted += Client_DownloadFileCompleted;
            string header = "OAUTH oauth_token=" + token + ", oauth_version = 2.0";
            client.Headers.Add("Authorization", header);
            try
            {

                if (!Directory.Exists(StringResources.projectZip + "\\temp\\"))
                {
                    Directory.CreateDirectory(StringResources.projectZip + "\\temp\\");
                }
                // The download starts before the window exists. The window is made on the next
                // line and shown as a modal dialog, which the completion handler closes.
                client.DownloadFileAsync(uri, StringResources.projectZip + "\\temp\\" + name);
                waitWindow = new WaitWindow("Downloading revit (.rvt) file...");
                etr = DateTime.Now;
                waitWindow.ShowDialog();
                UI.View.Index.filePath = StringResources.projectZip + "\\temp\\" + name;
                UI.View.Index.fileName = name;
                // Taken from the handler-set flag once the dialog has closed.
                downloaded = uploadDownloadComplete;
            }
            catch (EgnyteApiException e)
            {
                LogManager.Instance.AddExceptionInLog(e);
                errorMessage = e.Message;
                errorCode = e.StatusCode;
                waitWindow.Dispatcher.Invoke(() => waitWindow.Close());
            }
            catch (HttpRequestException e)
            {
                LogManager.Instance.AddExceptionInLog(e);
                errorMessage = e.Message;
                errorCode = HttpStatusCode.BadRequest;
                waitWindow.Close();
            }
            catch (Exception e)
            {
                // The wait window is null when the failure came before it was made.
                waitWindow?.Dispatcher.Invoke(() => waitWindow.Close());
                TaskDialog.Show("Warning", e.Message);
                LogManager.Instance.UploadDownloadSuccessEntry("Wiat window download" + "\t" + ":" + "\t" + e.Message + "\t" + e.StackTrace);
            }
            if (errorMessage != null && errorCode!=HttpStatusCode.OK)
            {
                waitWindow.Dispatcher.Invoke(() => waitWindow.Close());
                throw new EgnyteApiException(errorMessage);
            }
            
                if (!downloaded)
                {
                    waitWindow?.Dispatcher.Invoke(() => waitWindow.Close());
                    TaskDialog.Show("Download Failed", StringResources.downloadNotComplete);
                    LogManager.Instance.UploadDownloadSuccessEntry("Download Failed" + "\t" + ":" + "\t" + path);
                    return false;
                }
                TimeSpan execTime = DateTime.Now - now;
                LogManager.Instance.UploadDownloadSuccessEntry(StringResources.downloadComplete, filesize, execTime);

                return true;
            
        }
        /// <summary>
        /// Runs when the download finishes, fails or is cancelled. The transfer counts as complete
        /// only if a progress report had reached the full byte count. Any exception here, such as a
        /// null window, is swallowed.
        /// </summary>
        private void Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                Utilis.Instance.canClose = true;
                if (totalUploadDownload == true)
                {
                    uploadDownloadComplete = true;
                    totalUploadDownload = false;
                }
                waitWindow.Dispatcher.Invoke(() => waitWindow.Close());
                progressValue = 0;
                client.Dispose();
                client.CancelAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works out the percentage and the time left. For 250 of 1000 bytes after 10 s of
        /// transfer, the percentage is 25 and the estimate is (750/250) × 10 s = 30 s, given in
        /// ticks. When no bytes have arrived yet, the division overflows Int64 and the catch drops
        /// that report.
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                double bytesIn = e.BytesReceived;
                double totalBytes = e.TotalBytesToReceive;
                // WebClient reports -1 total bytes when the size is unknown. The percentage is
                // then negative and fails the check below, so the bar does not move.
                int percentage = int.Parse(Math.Truncate(bytesIn / totalBytes * 100).ToString());
                long eta = Convert.ToInt64(((totalBytes - bytesIn) / bytesIn) * (DateTime.Now.Ticks - etr.Ticks));
                if (percentage >= progressValue && percentage <= 100)
                {
                    progressValue = percentage;
                    waitWindow.setProgressValue(percentage, eta, 2);
                }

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
        /// Downloads the model's backup zip and unpacks it. For name Model.rvt and path
        /// /Shared/Proj/Model.rvt, the zip is Model.zip at /Shared/Proj/Model_backup/Model.zip,
        /// saved as projectZip + "Model.zip".
        /// </summary>
        public bool DownloadZip(string name, string path)
        {
            try
            {

                DateTime now = DateTime.Now;
                uploadDownloadComplete = false;
                RevitHelper rvtHelper = new RevitHelper();
                TempDirectoryMgmt tempDirectoryMgmt = new TempDirectoryMgmt();
                tempDirectoryMgmt.MakeTempDir();
                long filesize = 0;
                Utilis.Instance.fileCount = 2;
                // Drops the last four characters, which is the ".rvt" extension. A name shorter
                // than four characters throws here, and the catch returns false.
                string zipFileName = name.Substring(0, name.Length - 4) + ".zip";
                string zipDownloadPath = path.Substring(0, path.Length - 4) + "_backup/" + zipFileName;
                progressValue = 0;
                RegistryHelper regHelper = RegistryHelper.Instance;
                string token = regHelper.GetToken();
               
                Uri uri = BuildUri.GetUri(regHelper.GetHost(), "/api/v1/fs-content" + zipDownloadPath, null);
                client = new ExtendedWebClient(uri);
                client.DownloadProgressChanged += Client_DownloadProgressChanged;
                client.DownloadFileCompleted += Client_DownloadFileCompleted;
                string header = "OAUTH oauth_token=" + token + ", oauth_version = 2.0";
                client.Headers.Add("Authorization", header);

                client.DownloadFileAsync(uri, StringResources.projectZip + zipFileName);
                waitWindow = new WaitWindow("Downloading Backup files...");
                etr = DateTime.Now;
                waitWindow.ShowDialog();

                // The zip is unpacked and logged only when the completion handler marked the
                // download complete.
                if (uploadDownloadComplete == false)
                {
                    waitWindow.Dispatcher.Invoke(() => waitWindow.Close());
                    TaskDialog.Show("Download Failed", StringResources.downloadNotComplete);
                    LogManager.Instance.UploadDownloadSuccessEntry("Download Failed" + "\t" + ":" + "\t" + zipDownloadPath);
                    return false;
                }
                TimeSpan execTime = DateTime.Now - now;
                filesize = new FileInfo(StringResources.projectZip + zipFileName).Length;
                RevitHelper helper = new RevitHelper();
                helper.UnZip(zipFileName);
                LogManager.Instance.UploadDownloadSuccessEntry(StringResources.downloadComplete, filesize, execTime);

                return true;
            }
            catch (Exception e)
            {
              waitWindow?.Dispatcher.Invoke(() => waitWindow.Close());
              TaskDialog.Show("Warning", e.Message);
              LogManager.Instance.UploadDownloadSuccessEntry("Wiat window download" + "\t" + ":" + "\t" + e.Message + "\t" + e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Sends the file body to the fs-content path with a synchronous call and returns whether
        /// that call finished without throwing. The error message is written to the console and not
        /// to the log.
        /// </summary>
        public bool Upload(string filePath, string serverPath)
        {
            bool uploaded = false;
            DateTime now = DateTime.Now;
            try
            {
                EgnyteClient client = this.GetEgnyteClient();
                RegistryHelper regHelper = RegistryHelper.Instance;
                  string token = regHelper.GetToken();
                byte[] file = File.ReadAllBytes(filePath);

                using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(filePath)))
                {
                    Uri uri = BuildUri.GetUri(regHelper.GetHost(), "/api/v1/fs-content" + serverPath, null);
                    // The upload uses a separate client with a 30000 timeout. It returns true once
                    // UploadData finishes without throwing, and false when it throws.
                    using (ExtendedWebClient webClient = ExtendedWebClient.GetClient(uri, 30000))
                    {
                        webClient.UploadData(uri, file);
                    }
                    uploaded = true;
                }
                return uploaded;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return uploaded;
        }
        /// <summary>
        /// Downloads synchronously with a 30000 timeout and writes the whole response to filePath.
        /// On failure it logs the error and returns false, leaving the file untouched. On success
        /// the size it logs is read back from the written file.
        /// </summary>
        public bool Downloads(string filePath, string serverPath)
        {
            DateTime now = DateTime.Now;
            bool downloaded = false;
            RevitHelper rvtHelper = new RevitHelper();
            RegistryHelper regHelper = RegistryHelper.Instance;
            string token = regHelper.GetToken();

            Uri uri = BuildUri.GetUri(regHelper.GetHost(), "/api/v1/fs-content" + serverPath, null);
            client = new ExtendedWebClient(uri);
            client.Timeout = 30000;
            string header = "OAUTH oauth_token=" + token + ", oauth_version = 2.0";
            client.Headers.Add("Authorization", header);
            try
            {
                var Response = client.DownloadData(uri);
                File.WriteAllBytes(filePath, Response);
                downloaded = true;
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
            if (downloaded)
            {
                TimeSpan execTime = DateTime.Now - now;
                LogManager.Instance.UploadDownloadSuccessEntry(StringResources.downloadComplete, File.ReadAllBytes(filePath).Length, execTime);
            }
            return downloaded;
        }

        /// <summary>
        /// Shows a non-blocking Revit task dialog whose only button is Close.
        /// </summary>
        public void ShowTaskDialog(string title,string mainInstruction,string mainContent)
        {
            TaskDialog td = new TaskDialog(title);
            td.MainInstruction = mainInstruction;
            td.MainContent = mainContent;
            td.CommonButtons = TaskDialogCommonButtons.Close;
            td.Show();
        }

        /// <summary>
        /// Uploads the file asynchronously while the given progress window is shown as a modal
        /// dialog. UploadFileCompleted stores the response text and closes the window. This method
        /// then builds UploadedMetaData from the JSON "path" value and the Last-Modified response
        /// header.
        /// </summary>
        public UploadedMetaData UploadCentral(string localFilePath, string cloudFilePath, ProgressWindowVM progressWindowVM,ProgressWindow progressWin)
        {
            try
            {
                LogManager.Instance.WriteMessage(cloudFilePath);
                uploadResponse = string.Empty;
                _dataContext = progressWindowVM;
                progressValue = 0;
                etr = DateTime.Now;
                RegistryHelper regHelper = RegistryHelper.Instance;
                string host = regHelper.GetHost();
                string token = regHelper.GetToken();
                string header = "OAUTH oauth_token=" + token + ", oauth_version = 2.0";
                Uri uri = BuildUri.GetUri(host, "/api/v1/fs-content" + cloudFilePath, null);

                byte[] file = File.ReadAllBytes(localFilePath);

                client = new ExtendedWebClient(uri);
                client.Headers.Add("Authorization", header);
                client.UploadProgressChanged += UploadProgressChanged;
                client.UploadFileCompleted += UploadFileCompleted;
                 _progressWindow = progressWin;
                 _progressWindow.DataContext = _dataContext;
                client.UploadFileAsync(uri, localFilePath);
                // Blocks until UploadFileCompleted closes the window.
                _progressWindow.ShowDialog();
                client.CancelAsync();
                client.Dispose();
                // An empty response means the upload failed or was cancelled, so the method
                // returns null and builds no metadata.
                if (uploadResponse.Equals(string.Empty))
                {
                    return null;
                }
                else
                {
                    JObject uploadResObj = JsonConvert.DeserializeObject<JObject>(uploadResponse);
                    // Reads the response headers from the client that finished the upload. A
                    // missing "path" value or a missing header makes this throw, and the catch
                    // then logs it and returns null.
                    UploadedMetaData uploadedMetaData = new UploadedMetaData(uploadResObj.GetValue("path").ToString(),
                                                                            client.ResponseHeaders.GetValues("Last-Modified").FirstOrDefault());
                    return uploadedMetaData;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }

            return null;
        }

        private void UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            try
            {
                // Reading Result throws when the upload failed or was cancelled, so uploadResponse
                // stays empty and the caller returns null.
                // The flag the progress handler set for this upload is cleared, so it cannot mark a
                // later download on this helper as complete.
                totalUploadDownload = false;
                byte[] res = e.Result;
                string translatedMessage = Encoding.UTF8.GetString(res);
                uploadResponse = translatedMessage;
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                
            }
            // The window is closed whether or not the upload succeeded. Otherwise the ShowDialog
            // call in UploadCentral would never return.
            try
            {
                try
                {
                    _progressWindow.Dispatcher.Invoke(() => _progressWindow.Close());
                }
                catch (Exception ex)
                {
                    LogManager.Instance.AddExceptionInLog(ex);
                }
            }
            catch { }
        }


        /// <summary>
        /// Uses the same percentage and time-left sums as the download handler, but sends them to
        /// the progress view model. A report before any bytes are sent overflows and is dropped by
        /// the catch.
        /// </summary>
        private void UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            try
            {
                double bytesSent = e.BytesSent;
                double totalBytes = e.TotalBytesToSend;
                int percentage = int.Parse(Math.Truncate(bytesSent / totalBytes * 100).ToString());
                long eta = Convert.ToInt64(((totalBytes - bytesSent) / bytesSent) * (DateTime.Now.Ticks - etr.Ticks));
                if (percentage >= progressValue && percentage <= 100)
                {
                    progressValue = percentage;
                    _dataContext.UpdateProgress(percentage, eta);
                }

                if (e.BytesSent == e.TotalBytesToSend)
                {
                    totalUploadDownload = true;
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
