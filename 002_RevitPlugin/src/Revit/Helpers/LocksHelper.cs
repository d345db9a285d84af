/*
 * Takes the server lock on the open document's dat package and then downloads the dat files.
 * LockDatAndDownload reads the string returned by LockUnlock.Lock. "OK" ends the loop, "Locked"
 * counts toward ten tries, and "Disconnected" shows a retry dialog. Once the lock is held,
 * RevitHelper.DownloadDatFiles is tried up to ten times. Paths come from BasicCloudPaths.Extract
 * using the document's path.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPlugin.Utility;
using System;

namespace RevitPlugin.Revit.Helpers
{
    class LocksHelper
    {
        private Document _doc;

        public LocksHelper(Document doc)
        {
            _doc = doc;
        }

        /// <summary>
        /// Returns true after a successful download or when the lock record already names the
        /// current user. It returns false on a lock conflict, on Cancel, after ten failed downloads
        /// or on any exception, which is logged.
        /// </summary>
        public bool LockDatAndDownload()
        {
            bool returnVal = false;
            try
            {
                VersionHelper vh = new VersionHelper(_doc);
                BasicCloudPaths bcp = BasicCloudPaths.Extract(_doc.PathName);
                BasicLocalPaths lp = BasicLocalPaths.Extract(_doc.PathName);
                LocalDate ld = new LocalDate();
                LockUnlock lu = new LockUnlock();
                RevitHelper rh = new RevitHelper();
                bool downloadDat = false;
                bool datLock = false;
                int tryCount = 0;
                string lockedBy = string.Empty;
                while (!datLock)
                {
                    // lockedBy is filled through ref with the name recorded on the lock, and the
                    // next line compares it with the registry user name.
                    string datLockResult = lu.Lock(bcp.DatFilePath, ref lockedBy);
                    if (datLockResult.Equals("OK"))
                    {
                        // When the lock already names the current user, the method returns true at
                        // once and skips the download.
                        if (lockedBy.Equals(RegistryHelper.Instance.GetUserName()))
                        {
                            return true;
                        }
                        else
                        {
                            datLock = true;
                        }
                    }
                    else if (datLockResult.Equals("Locked"))
                    {
                        tryCount++;
                        // Tries follow each other with no delay; the tenth "Locked" result shows
                        // who holds the lock and gives up.
                        if (tryCount >= 10)
                        {
                            TaskDialog taskD = new TaskDialog("Revit");
                            taskD.MainInstruction = "Dat locked";
                            taskD.MainContent = "The database files are locked by " + lockedBy;
                            taskD.Show();
                            return false;
                        }
                    }
                    else if (datLockResult.Equals("Disconnected"))
                    {
                        TaskDialogResult result = (new TaskDialog("Warning!")
                        {
                            MainInstruction = Utility.StringResources.noIntMI,
                            MainContent = Utility.StringResources.noIntMC,
                            CommonButtons = TaskDialogCommonButtons.Retry,
                        }).Show();

                        // The dialog offers only Retry; Retry loops back to try the lock again,
                        // and a Cancel result returns false.
                        if (TaskDialogResult.Cancel == result)
                        {
                            return false;
                        }
                    }
                }
                if (datLock)
                {
                    // Up to 10 tries to download. After the 10th failure the package lock taken
                    // above is released and the method returns false with a message.
                    int downloadCount = 0;
                    while (!downloadDat)
                    {
                        if (rh.DownloadDatFiles(_doc.PathName)) // ***** download dat files
                        {
                            downloadDat = true;
                            returnVal = true;
                        }
                        else if (++downloadCount >= 10)
                        {
                            TaskDialog.Show("Warning", Utility.StringResources.downloadNotComplete);
                            lu.UnLock(bcp.DatFilePath);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and false is returned; a lock taken before the failure
                // is not released here.
                returnVal = false;
                Utility.LogManager.Instance.AddExceptionInLog(e);
            }
            return returnVal;
        }
    }
}
