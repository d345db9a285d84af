/*
 * Tells whether the open workshared document is in step with its server copy.
 * LocalChangesSavedToCentral saves the local file, then needs both Revit's
 * AllLocalChangesSavedToCentral flag and HasLatestCentral. HasLatestCentral compares the server's
 * current last-modified value with the value recorded in fileInfo.json.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using RevitPlugin.Utility;
using System;
using System.IO;

namespace RevitPlugin.Revit.Helpers
{
    class VersionHelper
    {
        Document _doc;

        public VersionHelper(Document doc)
        {
            _doc = doc;
        }

        public bool LocalChangesSavedToCentral()
        {
            try
            {
                // Saving first writes the local file, so BasicFileInfo.Extract reads the
                // document's current state from disk.
                _doc.Save();
                BasicFileInfo bfi = BasicFileInfo.Extract(_doc.PathName);
                if (bfi.AllLocalChangesSavedToCentral)
                {
                    return HasLatestCentral();
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
            // False covers unsynced changes, an outdated central and any logged exception.
            return false;
        }

        public bool HasLatestCentral()
        {
            try
            {
                BasicCloudPaths bcp = BasicCloudPaths.Extract(_doc.PathName);
                BasicLocalPaths lp = BasicLocalPaths.Extract(_doc.PathName);
                DownloadInfo downloadInfo = JsonConvert.DeserializeObject<DownloadInfo>(File.ReadAllText(lp.InfoFilePath));
                LockUnlock lu = new LockUnlock();

                // Any difference from the recorded value means the server copy has changed since
                // download, and the method returns false.
                if (lu.LastModified(downloadInfo.ServerPath).Equals(downloadInfo.LastModified))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
            return false;
        }
    }
}
