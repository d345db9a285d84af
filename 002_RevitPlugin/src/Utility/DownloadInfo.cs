namespace RevitPlugin.Utility
{
    /// <summary>
    /// The cloud file a project was downloaded from, as kept in the project's Data\fileInfo.json:
    /// its name, its path on the server and the server's last-modified time at download. One
    /// shared instance is filled while a file is opened or saved.
    /// </summary>
    internal class DownloadInfo
    {
        private static DownloadInfo _downloadInfo;

        public string FileName { get; set; }

        public string ServerPath { get; set; }

        public string LastModified { get; set; }

        public static DownloadInfo getDownloadInfo()
        {
            if (_downloadInfo == null)
            {
                _downloadInfo = new DownloadInfo();
            }
            return _downloadInfo;
        }

        public void CleanUp()
        {
            FileName = null;
            ServerPath = null;
            LastModified = null;
        }
    }
}
