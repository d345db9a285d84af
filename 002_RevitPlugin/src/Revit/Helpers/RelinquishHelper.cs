/*
 * Manages server locks on a workshared model around relinquishing. RelinquishAllMine first uses
 * VersionHelper to require that local changes are synced and the central is current. It then locks
 * the central file, then the dat package, and downloads the dat files. ReleaseAllOrphanLocks works
 * the other way round: it releases the central lock only when the server's modified time still
 * matches the one in fileInfo.json, then uploads the dat files and releases the dat lock. Server
 * paths come from BasicCloudPaths and the recorded server state from the local fileInfo.json, and
 * in both methods the central is handled before the dat package.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using RevitPlugin.Utility;
using System;
using System.IO;

namespace RevitPlugin.Revit.Helpers
{
    class RelinquishHelper
    {
        private Document _doc;
        private UIApplication _uiApp;

        /// <summary>
        /// Needs an active UI document; the document is captured here, so later calls act on the
        /// document that was active at construction.
        /// </summary>
        public RelinquishHelper(UIApplication uiApp)
        {
            _uiApp = uiApp;
            _doc = uiApp.ActiveUIDocument.Document;
        }

        /// <summary>
        /// Returns true after both locks are taken and the dat files are downloaded, or when the
        /// dat lock already names the current user. Every other path returns false.
        /// </summary>
        public bool RelinquishAllMine()
        {
            bool returnVal = false;
            try
            {
                VersionHelper vh = new VersionHelper(_doc);
                // The check also saves the document. When the model is out of sync, answering Yes
                // posts Reload Latest, which Revit runs after this command ends, and the method
                // returns false either way.
                if (!vh.LocalChangesSavedToCentral())
                {
                    TaskDialog taskD = new TaskDialog(StringResources.cntRelqMd);
                    taskD.MainInstruction = StringResources.cntRelqMi;
                    taskD.MainContent = StringResources.cntRelqMc;
                    taskD.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                    TaskDialogResult dialogResult = taskD.Show();

                    if (TaskDialogResult.Yes == dialogResult)
                    {
                        _uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.ReloadLatest));
                    }
                    return false;
                }
                BasicCloudPaths bcp = BasicCloudPaths.Extract(_doc.PathName);
                BasicLocalPaths lp = BasicLocalPaths.Extract(_doc.PathName);
                LocalDate ld = new LocalDate();
                LockUnlock lu = new LockUnlock();
                RevitHelper rh = new RevitHelper();
                bool downloadDat = false;

                bool datLock = false;

                int tryCount = 0;
                string lockedBy = string.Empty;

                // The central is locked first; only an "OK" result goes on to the dat lock.
                string result = lu.Lock(bcp.CentralFilePath, ref lockedBy);
                if (result.Equals("OK"))
                {
                    while (!datLock)
                    {
                        // Cleared before each try so that the comparison below uses the name from
                        // this dat lock call, not the one left by the central lock.
                        lockedBy = "";
                        string datLockResult = lu.Lock(bcp.DatFilePath, ref lockedBy);
                        if (datLockResult.Equals("OK"))
                        {
                            // When the dat lock already names the current user, the method returns
                            // true at once; the central lock stays held and no download runs.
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
                            // After ten "Locked" results in a row the user is told who holds the
                            // dat package.
                            if (tryCount >= 10)
                            {
                                TaskDialog taskD = new TaskDialog("Revit");
                                taskD.MainInstruction = "Dat locked";
                                taskD.MainContent = "The database files are locked by " + lockedBy;
                                taskD.Show();
                                // The central locked above is released, as nothing is relinquished.
                                lu.UnLock(bcp.CentralFilePath);
                                return false;
                            }
                        }
                        else if (datLockResult.Equals("Disconnected"))
                        {
                            TaskDialogResult warningResult = (new TaskDialog("Warning!")
                            {
                                MainInstruction = StringResources.noIntMI,
                                MainContent = StringResources.noIntMC,
                                CommonButtons = TaskDialogCommonButtons.Retry,
                            }).Show();

                            // Retry loops back to the dat lock; a Cancel result returns false.
                            if (TaskDialogResult.Cancel == warningResult)
                            {
                                return false;
                            }
                        }
                    }
                }
                else if (result.Equals("Locked"))
                {
                    TaskDialog taskD = new TaskDialog("Revit");
                    taskD.MainInstruction = "Central locked";
                    taskD.MainContent = "The central model is locked by " + lockedBy;
                    taskD.Show();
                    return false;
                }
                else if (result.Equals("Disconnected"))
                {
                    // A disconnected central shows the warning with its default button. Any answer
                    // leaves datLock false, so the method ends with false and downloads nothing.
                    TaskDialogResult warningResult = (new TaskDialog("Warning!")
                    {
                        MainInstruction = StringResources.noIntMI,
                        MainContent = StringResources.noIntMC
                    }).Show();

                    if (TaskDialogResult.Cancel == warningResult)
                    {
                        return false;
                    }
                }
                // datLock is true only on the path where the central lock returned "OK" and the
                // dat lock was then taken under another name.
                if (datLock)
                {
                    // Up to 10 tries to download. After the 10th failure both locks taken above
                    // are released and the method returns false with a message.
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
                            TaskDialog.Show("Warning", StringResources.downloadNotComplete);
                            lu.UnLock(bcp.DatFilePath);
                            lu.UnLock(bcp.CentralFilePath);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                returnVal = false;
                Utility.LogManager.Instance.AddExceptionInLog(e);
            }
            return returnVal;
        }

        /// <summary>
        /// Releases locks left on the server for this model. The central lock is released only if
        /// the central has not changed since it was downloaded. The dat files are uploaded and
        /// unlocked only when the central was not kept locked for that reason.
        /// </summary>
        public void ReleaseAllOrphanLocks()
        {
            try
            {
                LogManager.Instance.WriteMessage("ReleaseAllOrphanLocks");
                BasicCloudPaths bcp = BasicCloudPaths.Extract(_doc.PathName);
                BasicLocalPaths lp = BasicLocalPaths.Extract(_doc.PathName);
                LockUnlock lu = new LockUnlock();
                string lockedBy = string.Empty;
                bool unlockDat = true;

                // fileInfo.json holds the server path and the last-modified value recorded when
                // the model was downloaded.
                DownloadInfo downloadInfo = JsonConvert.DeserializeObject<DownloadInfo>(File.ReadAllText(lp.InfoFilePath));
                if (lu.LockedBy(bcp.CentralFilePath, ref lockedBy).Equals("OK"))
                {
                    // When the server copy still has the recorded modified time, the central lock
                    // is released. When the time differs, both the central and the dat locks are
                    // left in place.
                    if (lu.LastModified(downloadInfo.ServerPath).Equals(downloadInfo.LastModified))
                    {
                        lu.UnLock(bcp.CentralFilePath);
                    }
                    else
                    {
                        unlockDat = false;
                    }
                }

                if (unlockDat)
                {
                    lockedBy = string.Empty;
                    // The dat files are uploaded before the dat lock is released, so the lock is
                    // freed only after the local dat files have been sent.
                    if (lu.LockedBy(bcp.DatFilePath, ref lockedBy).Equals("OK"))
                    {
                        RevitHelper rh = new RevitHelper();
                        rh.DatFilesUpload(_doc.PathName);
                        lu.UnLock(bcp.DatFilePath);
                    }
                }
            }
            catch (Exception ae)
            {
                // The exception is logged, and any lock not yet released stays as it is.
                Utility.LogManager.Instance.AddExceptionInLog(ae);
            }
        }
    }
}
