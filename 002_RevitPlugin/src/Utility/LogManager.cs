using System;
using System.IO;
using RevitPlugin.Validators;

namespace RevitPlugin.Utility
{
    /// <summary>
    /// The add-in's log: one file per Windows user beside the add-in (StringResources.logFilename).
    /// Every entry is one line starting with the local time. Send Logs and document closing upload
    /// the log files to the user's cloud, into the remote destination folder.
    /// </summary>
    internal class LogManager
    {
        private static readonly LogManager _instance = new LogManager();

        private static readonly object _fileLock = new object();

        public static string logPath = StringResources.logFilename;

        private LogManager()
        {
        }

        public static LogManager Instance
        {
            get { return _instance; }
        }

        public void AddExceptionInLog(Exception exception)
        {
            WriteMessage("Exception\t:\t" + exception.Message + "\t" + exception.StackTrace);
        }

        public void UploadDownloadSuccessEntry(string message)
        {
            WriteMessage(message);
        }

        /// <summary>
        /// Entry of a finished transfer with its size and how long it took.
        /// </summary>
        public void UploadDownloadSuccessEntry(string message, long fileSize, TimeSpan duration)
        {
            WriteMessage(message + "\tFile Size\t:\t" + fileSize.ToFileSizeString() + "\tTime\t:\t" + duration.TotalMilliseconds + " ms");
        }

        /// <summary>
        /// Like TimeLogger, the file is deleted once it passes 20 MB, and a failure to write is
        /// swallowed so logging never breaks the work it records.
        /// </summary>
        public void WriteMessage(string message)
        {
            try
            {
                lock (_fileLock)
                {
                    if (File.Exists(logPath) && new FileInfo(logPath).Length > 20971520)
                    {
                        logPath.FileDelete();
                    }
                    using (StreamWriter sw = File.AppendText(logPath))
                    {
                        sw.WriteLine(DateTime.Now + "\t" + message);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public byte[] UploadCurrentLog()
        {
            return UploadLog(logPath);
        }

        /// <summary>
        /// Uploads a copy of the file to the remote destination folder under the file's own name,
        /// the add-in's log under the per-user name logEgnyte. Returns the server's reply, or null
        /// when the file is missing or the upload failed.
        /// </summary>
        public byte[] UploadLog(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                byte[] content;
                lock (_fileLock)
                {
                    content = File.ReadAllBytes(path);
                }
                string name = path == logPath ? StringResources.logEgnyte : "/" + Path.GetFileName(path);
                Uri uri = BuildUri.GetUri(RegistryHelper.Instance.GetHost(), StringResources.FilesContentMethod + StringResources.GetUpldPath().TrimEnd('/') + name);
                using (ExtendedWebClient wc = ExtendedWebClient.GetClient(uri))
                {
                    wc.Headers[System.Net.HttpRequestHeader.ContentType] = "application/octet-stream";
                    return wc.UploadData(uri, content);
                }
            }
            catch (Exception e)
            {
                AddExceptionInLog(e);
            }
            return null;
        }
    }
}
