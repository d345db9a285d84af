/*
 * Holds process-wide plug-in state as public fields on one lazily created instance, which commands
 * and helpers such as RevitHelper read and write. IsEgnyteEnabled and IsEgnyteEnabledDoubleCheck
 * decide from a document's central path whether the plug-in manages it. The first looks for an
 * info file under StringResources.projectPath; the second checks that the central path lies under
 * that folder and that no restore file is present. CleanUp drops the instance and resets related
 * statics, so the next Instance call starts from the field defaults.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using RevitPlugin.Revit.Commands;
using RevitPlugin.Revit.Helpers;
using RevitPlugin.UI.View;
using RevitPlugin.UI.ViewModel;
using RevitPlugin.Utility;
using System;
using System.Diagnostics;
using System.IO;
using Document = Autodesk.Revit.DB.Document;

namespace RevitPlugin.Revit.Helpers
{
    internal class Utilis
    {
        #region Private properties
        /// <summary>
        /// Plain public state with no logic in this class. After CleanUp, the new instance brings
        /// every field back to its initializer.
        /// </summary>
        public bool undo = false;
        public bool redo = false;
        public bool lockedInUpdater = false;
        public bool closable = true;
        public bool relinquishFlag = true;
        public bool postingWorkset = false;
        public bool _uploadFailed = false;
        public bool worksetRisk = false;
        public bool permissionFailure = false;
        public bool familyCancelled = false;
        public bool isCentralOpen = false;
        public bool isSynchronizing = false;
        public bool isCentralLocked = false;
        public bool centralLockTimeout = false;
        public bool tempBackup = false;
        public bool updatingWorksets = false;
        public bool executing = false;

        /// <summary>
        /// A property over _uploadFailed with no extra logic; both names read and write the same
        /// flag.
        /// </summary>
        public bool uploadFailed
        {
            get { return _uploadFailed; }
            set { _uploadFailed = value; }
        }
        public bool editingRequests = false;
        public bool codeClosed = false;
        public bool canClose = false;
        public bool uploading = false;
        public bool otherWait = false;
        public bool uploadingLinks = false;
        public bool cntrlDnldRequired = false;
        public bool savingModel = false;
        public bool familyLoading = false;
        public bool familyLoaded = false;
        public bool transactionCommitted = false;
        public bool deltaError1 = false;
        public int deltaError = 0;
        public int fileCount;
        public Stopwatch deltaStopWatch;

        public Autodesk.Revit.ApplicationServices.Application app;
        public string recentFolder = String.Empty;
        public string currentOpenWindow = String.Empty;
        public string localOpenMode = String.Empty;
        public string existingLocalModel = String.Empty;
        public string userName = String.Empty;
        public string worksetCheck = String.Empty;

        public string centralPath = String.Empty;
        public string centralName = String.Empty;
        public string fileType = String.Empty;
        public string filePath = String.Empty;
        public string lockedCentralPath = String.Empty;
        public string lockedDatPath = String.Empty;
        public string serverPath = String.Empty;

        public string centralLockPath = String.Empty;
        public string deltaLockPath = String.Empty;
        public string deltaLockDocName = "";
        public string deltaLockServerPath = "";
        public LocalDate localDateBefore;
        /// <summary>
        /// Both timestamps are taken when the instance is created, so after CleanUp they reset to
        /// the moment of the next Instance call.
        /// </summary>
        public DateTime time1 = DateTime.Now;
        public DateTime time2 = DateTime.Now;
        #endregion
        #region Singleton
        private static Utilis util = null;
        private static readonly object _syncObject = new object();
        /// <summary>
        /// Creation happens under the lock so that two threads cannot build separate instances;
        /// every access takes the lock.
        /// </summary>
        public static Utilis Instance
        {
            get
            {
                lock (_syncObject)
                {
                    if (util == null)
                    {
                        util = new Utilis();
                    }
                    return util;
                }
            }
        }
        private Utilis()
        {

        }
        #endregion

        #region methods

        /// <summary>
        /// Returns true only for a saved, workshared project whose info file exists under
        /// StringResources.projectPath. Family documents, unsaved documents (empty PathName) and
        /// errors give false. As a side effect it stores the application and the user name on the
        /// singleton.
        /// </summary>
        public bool IsEgnyteEnabled(Document doc)
        {
            try
            {
                if (doc == null)
                    return false;
                if (doc.PathName == "")
                    return false;

                if (doc.IsWorkshared && !doc.IsFamilyDocument)
                {
                    BasicFileInfo info = BasicFileInfo.Extract(doc.PathName);
                    

                    string centralPath = info.CentralPath;
                    // Example: central "C:\\P\\Model.rvt" gives docPath "\\Model.rvt" and docName
                    // "\\Model", with the leading backslash kept, so the file looked for is
                    // projectPath + "\\Model" + fileInfo. A path without a backslash makes
                    // Substring(-1) throw, which is logged and gives false.
                    int index = centralPath.LastIndexOf("\\");
                    string docPath = centralPath.Substring(index);
                    string docName = docPath.Substring(0, docPath.Length - 4);

                    Autodesk.Revit.ApplicationServices.Application app = doc.Application;
                    Instance.app = app;
                    Instance.userName = app.Username;
                   
                    if (File.Exists(StringResources.projectPath + docName + StringResources.fileInfo))
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exc)
            {
                LogManager.Instance.AddExceptionInLog(exc);
            }
            return false;
        }

        /// <summary>
        /// Reads the file's stored info without opening it. The central path must contain
        /// projectPath, and a restoreInfo file in the central file's grandparent folder turns the
        /// answer to false. Files that are not workshared, and errors, give false.
        /// </summary>
        public bool IsEgnyteEnabledDoubleCheck(string docPath)
        {
            try
            {
                BasicFileInfo info = BasicFileInfo.Extract(docPath);

                if (info.IsWorkshared)
                {
                    string centralPath = info.CentralPath;
                    if (centralPath.Contains(StringResources.projectPath))
                    {
                        DirectoryInfo dir = new DirectoryInfo(centralPath);

                        // For central "...\\Proj\\Sub\\Model.rvt", Parent is Sub and Parent.Parent
                        // is Proj; restoreInfo is appended to that full name with no separator
                        // added.
                        if (File.Exists(dir.Parent.Parent.FullName + StringResources.restoreInfo))
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            catch (Exception exc)
            {
                LogManager.Instance.AddExceptionInLog(exc);
            }
            return false;
        }

        /// <summary>
        /// Resets session state: it nulls the singleton, clears the element map and the SaveFile
        /// statics, and cleans up Index, DownloadInfo and the EgnyteHelper client. Callers still
        /// holding the old instance keep its values, while Instance returns a fresh one.
        /// </summary>
        public void CleanUp()
        {
            util = null;
            ExternalApplication.s_elementRecord = null;
            SaveFile.centralName = "";
            SaveFile.fileUpload = false;
            SaveFile.upload = false;
            SaveFile.uploadFailed = false;
            Index.GetIndex().CleanUp();
            DownloadInfo.getDownloadInfo().CleanUp();
            EgnyteHelper.client = null;
            EgnyteHelper.per = "";
        }
        #endregion
    }
}
