/*
 * Keeps a shared set of delta files consistent while people edit a workshared Revit model, by
 * taking a remote lock and downloading the deltas before an edit can stand, and uploading them and
 * unlocking afterwards. Three availability classes decide when ribbon commands are enabled.
 * WorksetHelper wraps Revit's Open Worksets and Editing Requests commands: its Open methods lock
 * and download, then post the Revit command, and its Save methods upload and unlock. Updater runs
 * inside Revit transactions and does the same lock and download on ordinary edits; when that fails
 * it reverts the local central copy and posts error failures on the changed elements. The flags on
 * Utilis.Instance (executing, updatingWorksets, editingRequests, deltaError, localDateBefore and
 * others) are the state they share: an Open call raises a flag that keeps Updater out until the
 * matching Save call clears it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPlugin.Revit.Helpers;
using RevitPlugin.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RevitPlugin.Revit.ApplicationHelper
{
    /// <summary>
    /// Enables its command whenever the stored token is anything but the empty string, so it works
    /// with no document open. Because the test is a string inequality, a null token also counts as
    /// present.
    /// </summary>
    public class LogOutButtonAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(Autodesk.Revit.UI.UIApplication applicationData, CategorySet selectedCategories)
        {
            if (RegistryHelper.Instance.GetToken() != "")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
    /// <summary>
    /// Enables its command only when a document is active and Utilis.Instance reports it as enabled
    /// for this sync.
    /// </summary>
    public class LockButtonAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(Autodesk.Revit.UI.UIApplication applicationData, CategorySet selectedCategories)
        {
            // The null test has to come first, because the && short-circuit is the only thing that
            // keeps ActiveUIDocument.Document from being read when no document is open.
            if (applicationData.ActiveUIDocument != null && Utilis.Instance.IsEgnyteEnabled(applicationData.ActiveUIDocument.Document))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The inverse of a document check: the command is enabled only while no document is active,
    /// and disabled as soon as one is open.
    /// </summary>
    public class AvailableNoDocument : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if (applicationData.ActiveUIDocument == null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
    /// <summary>
    /// Lock and transfer sequences around Revit's Open Worksets and Editing Requests commands,
    /// called with the UIApplication that owns the active document.
    /// </summary>
    class WorksetHelper
    {
        /// <summary>
        /// Each read builds a fresh helper, so two calls through Instance share nothing except the
        /// static singletons they use.
        /// </summary>
        public static WorksetHelper Instance
        {
            get
            {
                return new WorksetHelper();
            }
        }
        /// <summary>
        /// Takes the delta lock, or finds it already held by this user, and then posts Open
        /// Worksets. If another user holds the lock after 11 tries, if the connection is lost, or
        /// if the download fails, it shows a dialog instead. On every path except the early return
        /// it ends by recording the backup folder state and taking a temporary backup of the
        /// central file.
        /// </summary>
        public void OpenWorksets(Autodesk.Revit.UI.UIApplication uiApp)
        {
            try
            {
                Document doc = uiApp.ActiveUIDocument.Document;
                // Both path sets come from the document's own path: the cloud set supplies the
                // lock target, and the local set supplies the backup folder and the central file.
                BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);
                BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);
                LockUnlock lockUnlock = new LockUnlock();
                EgnyteHelper egnyteHelper = new EgnyteHelper();
                RevitHelper revitHelper = new RevitHelper();
                string lockStatus;
                // Filled by reference by LockWithData with the lock holder's name. It is compared
                // with the current user name below and shown in the busy dialog.
                string owner = "";
                bool downloaded = false;
                bool next = false;
                int count = 0;

                // The loop ends in three ways: a newly taken lock sets next, an own lock returns
                // early, and a lasting "Locked" or a "Disconnected" status breaks out.
                while (!next)
                {
                    // The duration argument is 3600 here. OpenRequest passes 900 and the updater
                    // passes 300.
                    lockStatus = lockUnlock.LockWithData(basicCloudPaths.DatFilePath, ref owner, 3600);
                    if (lockStatus.Equals("Locked"))
                    {
                        count++;
                        // count is raised before this test, so the fallback needs 11 "Locked"
                        // results: count runs 1 to 10 with retries and gives up at 11.
                        if (count > 10)
                        {
                            // Clearing worksetRisk on give-up matches the Disconnected and
                            // exception paths.
                            Utilis.Instance.worksetRisk = false;
                            TaskDialog busyTask = new TaskDialog("Open Worksets");
                            busyTask.MainInstruction = StringResources.centralBusy;
                            busyTask.MainContent = "Delta Files are locked by " + owner;
                            busyTask.Show();
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else if (lockStatus.Equals("OK"))
                    {
                        // OK with the current user as owner means the lock was already this
                        // user's. The download is skipped, and so are the backup stamp and
                        // TempBackUp at the end of the method, because of the return below.
                        if (owner.Equals(RegistryHelper.Instance.GetUserName()))
                        {
                            #region Post Open Worksets
                            //opening command for Worksets
                            Utilis.Instance.updatingWorksets = true;


                            // updatingWorksets, set just above, closes Updater's gate, so edits
                            // made while the worksets dialog is in use are not locked again.
                            revitHelper.ListElements(doc);
                            // Clears the updater's per-edit state, so that once SaveWorksets
                            // clears updatingWorksets the next edit starts a fresh lock cycle
                            // instead of finding executing still set.
                            Utilis.Instance.deltaError = 0;
                            Utilis.Instance.executing = false;
                            Utilis.Instance.familyLoading = false;
                            Utilis.Instance.familyLoaded = false;
                            Utilis.Instance.transactionCommitted = false;

                            // PostCommand only queues the Revit command. It runs after this API
                            // call returns, which is why every flag is set before it.
                            uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.OpenWorksets));

                            // Set only after the command is queued.
                            Utilis.Instance.postingWorkset = true;

                            #endregion
                            return;
                        }
                        // The lock is newly held by this call. This value leads to the download
                        // step, and later decides whether a failure must release the lock.
                        next = true;
                    }
                    else if (lockStatus.Equals("Disconnected"))
                    {
                        // The Retry button's result is never read. After this dialog the method
                        // breaks out with next and downloaded both false, so the "unable to open"
                        // dialog below appears as well and no unlock is tried.
                        Utilis.Instance.worksetRisk = false;
                        TaskDialog opentask = new TaskDialog(StringResources.openWorksets);
                        opentask.TitleAutoPrefix = false;
                        opentask.CommonButtons = TaskDialogCommonButtons.Retry;
                        opentask.MainInstruction = StringResources.noIntMI;
                        opentask.MainContent = StringResources.noIntMC;
                        opentask.Show();

                        break;
                    }
                }

                // count is reset and tested before each attempt with >= 10, so at most 9 downloads
                // run: attempts happen at counts 1 to 9 and the loop stops at 10.
                if (next)
                {
                    count = 0;
                    while (!downloaded)
                    {
                        count++;
                        if (count >= 10) { break; }
                        downloaded = revitHelper.DownloadDatFiles(doc.PathName);
                    }
                }
                // The same post sequence as the early path. It runs only after a successful
                // download made under a lock taken in this call.
                if (downloaded)
                {
                    #region Post Open Worksets
                    //opening command for Worksets
                    Utilis.Instance.updatingWorksets = true;
                    revitHelper.ListElements(doc);
                    Utilis.Instance.deltaError = 0;
                    Utilis.Instance.executing = false;
                    Utilis.Instance.familyLoading = false;
                    Utilis.Instance.familyLoaded = false;
                    Utilis.Instance.transactionCommitted = false;
                    uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.OpenWorksets));
                    Utilis.Instance.postingWorkset = true;

                    #endregion
                }
                else
                {
                    TaskDialog opentask = new TaskDialog(StringResources.openWorksets);
                    opentask.TitleAutoPrefix = false;
                    opentask.MainInstruction = StringResources.unblToOpen;
                    opentask.Show();

                    // The lock is released only when this call took it. After a lasting "Locked"
                    // or a "Disconnected" status it was never acquired here, so nothing is
                    // unlocked.
                    if (next)
                    {
                        lockUnlock.UnLock(basicCloudPaths.DatFilePath);
                    }
                }
                // Records the backup folder state that Updater later compares against. A
                // difference there makes the next edit count as unhandled.
                LocalDate localDate = new LocalDate();
                localDate.setLocalDate(basicLocalPaths.BackupFolderPath);
                Utilis.Instance.localDateBefore = localDate;

                // Takes the temporary copy of the central file that Updater's revert paths restore
                // with TempRestore on the same path.
                new RevertChanges().TempBackUp(basicLocalPaths.CentralFilePath);
            }
            catch (Exception exception)
            {
                // Flags already set before the exception, such as updatingWorksets or
                // postingWorkset, are left as they are. Only worksetRisk is cleared and the error
                // is logged with its stack trace.
                Utilis.Instance.worksetRisk = false;
                LogManager.Instance.UploadDownloadSuccessEntry("Workset button" + "\t" + "Exception" + "\t" + exception.Message + "\t" + exception.StackTrace);
            }
        }

        /// <summary>
        /// One log instance per helper. SaveWorksets and both request methods use it, while
        /// OpenWorksets and Updater call LogManager.Instance directly.
        /// </summary>
        private LogManager logManager = LogManager.Instance;
        /// <summary>
        /// Uploads the delta files after a worksets session, then releases the lock and clears the
        /// session flags. When the upload fails, the lock and flags stay as they were, so Updater
        /// stays gated by updatingWorksets until a later save succeeds.
        /// </summary>
        public void SaveWorksets(UIApplication uiApp)
        {
            try
            {
                Document doc = uiApp.ActiveUIDocument.Document;
                BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);
                BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);
                logManager.UploadDownloadSuccessEntry("Workset button try block" + "\t" + basicLocalPaths.CentralFilePath);
                LockUnlock lockUnlock = new LockUnlock();
                EgnyteHelper egnyteHelper = new EgnyteHelper();
                RevitHelper revitHelper = new RevitHelper();
                bool uploaded = false;
                int attempts = 0;
                // No connection ends the call before the lock, the flags or the backup stamp are
                // touched.
                if (!NetworkHelper.TestInternet())
                {
                    TaskDialog opentask = new TaskDialog(StringResources.saveWorksets);
                    opentask.TitleAutoPrefix = false;
                    opentask.MainInstruction = StringResources.noIntMI;
                    opentask.MainContent = StringResources.noIntMC;
                    opentask.Show();
                    return;
                }
                // Up to 9 uploads, the same count as the downloads in OpenWorksets: attempts
                // reaches 10 and breaks before a tenth call.
                while (!uploaded)
                {
                    attempts++;
                    if (attempts >= 10) { break; }
                    uploaded = revitHelper.DatFilesUpload(doc.PathName);
                }

                if (uploaded)
                {
                    // Releases the lock that an Open call took. Nothing in this method checks that
                    // the lock was actually taken first.
                    lockUnlock.UnLock(basicCloudPaths.DatFilePath);
                    // Clearing both flags reopens Updater's gate, whichever of the two Open
                    // methods raised it.
                    if (Utilis.Instance.updatingWorksets) { Utilis.Instance.updatingWorksets = false; }
                    if (Utilis.Instance.editingRequests) { Utilis.Instance.editingRequests = false; }

                    // Runs only after a successful upload and unlock. The failure branch skips it.
                    revitHelper.ListElements(doc);
                }
                else
                {
                    // The failure dialog reuses the Open Worksets title with the unable-to-save
                    // text.
                    TaskDialog opentask = new TaskDialog(StringResources.openWorksets);
                    opentask.TitleAutoPrefix = false;
                    opentask.MainInstruction = StringResources.unblToSave;
                    opentask.Show();
                }
                // Reached after success and after a failed upload alike, so localDateBefore and
                // the temporary backup always reflect the state at the end of the save attempt.
                LocalDate localDate = new LocalDate();
                localDate.setLocalDate(basicLocalPaths.BackupFolderPath);
                Utilis.Instance.localDateBefore = localDate;

                new RevertChanges().TempBackUp(basicLocalPaths.CentralFilePath);
            }
            catch (Exception exception)
            {
                // Unlike OpenWorksets, this logs through AddExceptionInLog and leaves worksetRisk
                // alone.
                logManager.AddExceptionInLog(exception);
            }
        }

        /// <summary>
        /// Same lock, retry and download shape as OpenWorksets, but it raises editingRequests and
        /// posts Editing Requests. It does not reset the other updater flags, and it does not
        /// record the backup stamp or take a temporary backup afterwards.
        /// </summary>
        public void OpenRequest(Autodesk.Revit.UI.UIApplication uiApp)
        {
            try
            {
                Autodesk.Revit.UI.UIApplication uiApplication = uiApp;
                Autodesk.Revit.ApplicationServices.Application aApp = uiApplication.Application;
                Document doc = uiApp.ActiveUIDocument.Document;
                BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);
                BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);
                LockUnlock lockUnlock = new LockUnlock();
                EgnyteHelper egnyteHelper = new EgnyteHelper();
                RevitHelper revitHelper = new RevitHelper();
                string lockStatus;
                string owner = "";
                bool downloaded = false;
                bool next = false;
                int count = 0;

                while (!next)
                {
                    // The duration argument is 900, shorter than the 3600 used for worksets.
                    lockStatus = lockUnlock.LockWithData(basicCloudPaths.DatFilePath, ref owner, 900);
                    if (lockStatus.Equals("Locked"))
                    {
                        count++;
                        // As in OpenWorksets, the busy dialog appears on the 11th "Locked" result.
                        if (count > 10)
                        {
                            TaskDialog opentask = new TaskDialog("Editing Requests");
                            opentask.MainInstruction = StringResources.centralBusy;
                            opentask.MainContent = "Delta files are locked by " + owner;
                            opentask.Show();
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else if (lockStatus.Equals("OK"))
                    {
                        // With an existing own lock it lists elements and posts the command at
                        // once, skipping the download.
                        if (owner.Equals(RegistryHelper.Instance.GetUserName()))
                        {
                            //opening command for Editing Requests
                            Utilis.Instance.editingRequests = true;
                            revitHelper.ListElements(doc);
                            uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.EditingRequests));
                            return;
                        }
                        // The lock was newly taken here, so the download follows and a failure
                        // releases it.
                        next = true;
                    }
                    else if (lockStatus.Equals("Disconnected"))
                    {
                        // The Retry result is not read. With next false, the unable-to-open dialog
                        // below follows this one, and no unlock happens.
                        TaskDialog opentask = new TaskDialog(RevitPlugin.Utility.StringResources.editingRequests);
                        opentask.TitleAutoPrefix = false;
                        opentask.CommonButtons = TaskDialogCommonButtons.Retry;
                        opentask.MainInstruction = StringResources.noIntMI;
                        opentask.MainContent = StringResources.noIntMC;
                        opentask.Show();

                        break;
                    }
                }

                // At most 9 download attempts, counted the same way as in OpenWorksets.
                if (next)
                {
                    count = 0;
                    while (!downloaded)
                    {
                        count++;
                        if (count >= 10) { break; }
                        downloaded = revitHelper.DownloadDatFiles(doc.PathName);
                    }
                }
                // Unlike the early own-lock path, ListElements is not called before posting here.
                if (downloaded)
                {
                    //opening command for Editing Requests
                    Utilis.Instance.editingRequests = true;
                    uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.EditingRequests));
                }
                else
                {
                    TaskDialog opentask = new TaskDialog(StringResources.editingRequests);
                    opentask.TitleAutoPrefix = false;
                    opentask.MainInstruction = StringResources.unblToOpen;
                    opentask.Show();

                    // Releases only a lock this call acquired.
                    if (next)
                    {
                        lockUnlock.UnLock(basicCloudPaths.DatFilePath);
                    }

                }
            }
            catch (Exception exception)
            {

                logManager.AddExceptionInLog(exception);
            }
        }

        /// <summary>
        /// Mirror of SaveWorksets for Editing Requests. On success it always clears
        /// editingRequests, but it leaves updatingWorksets alone.
        /// </summary>
        public void SaveRequest(Autodesk.Revit.UI.UIApplication uiApp)
        {
            try
            {
                Autodesk.Revit.UI.UIApplication uiApplication = uiApp;
                Autodesk.Revit.ApplicationServices.Application aApp = uiApplication.Application;
                Document doc = uiApp.ActiveUIDocument.Document;
                BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);
                BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);
                LockUnlock lockUnlock = new LockUnlock();
                EgnyteHelper egnyteHelper = new EgnyteHelper();
                RevitHelper revitHelper = new RevitHelper();
                bool uploaded = false;
                int attempts = 0;
                // Returns before any upload, unlock or backup stamp when offline.
                if (!NetworkHelper.TestInternet())
                {
                    TaskDialog opentask = new TaskDialog(StringResources.saveRequests);
                    opentask.TitleAutoPrefix = false;
                    opentask.MainInstruction = StringResources.noIntMI;
                    opentask.MainContent = StringResources.noIntMC;
                    opentask.Show();
                    return;
                }
                // Up to 9 upload attempts. The loop stops as soon as one succeeds.
                while (!uploaded)
                {
                    attempts++;
                    if (attempts >= 10) { break; }
                    uploaded = revitHelper.DatFilesUpload(doc.PathName);
                }

                if (uploaded)
                {
                    // The lock and the editingRequests flag are released only after a successful
                    // upload. A failure keeps both, so Updater stays gated.
                    lockUnlock.UnLock(basicCloudPaths.DatFilePath);
                    Utilis.Instance.editingRequests = false;
                    revitHelper.ListElements(doc);
                }
                else
                {
                    // Shown after 9 failed uploads. The lock is still held at this point.
                    TaskDialog opentask = new TaskDialog(StringResources.editingRequests);
                    opentask.TitleAutoPrefix = false;
                    opentask.MainInstruction = StringResources.unblToSave;
                    opentask.Show();
                }
                // Recorded after both outcomes, as in SaveWorksets.
                LocalDate localDate = new LocalDate();
                localDate.setLocalDate(basicLocalPaths.BackupFolderPath);
                Utilis.Instance.localDateBefore = localDate;

                new RevertChanges().TempBackUp(basicLocalPaths.CentralFilePath);

            }
            catch (Exception exception)
            {

                logManager.AddExceptionInLog(exception);
            }
        }
    }

    /// <summary>
    /// A dynamic model updater. Revit calls Execute inside the transaction that changed the model.
    /// When the gate flags allow it and no edit cycle is running, it locks the delta files,
    /// downloads them and records the backup stamp. If it cannot, it restores the temporary central
    /// copy and posts error failures on the modified and deleted elements.
    /// </summary>
    class Updater : IUpdater
    {
        /// <summary>
        /// Failure definition used when no login token is stored. It is public and static, so other
        /// code can post it.
        /// </summary>
        public static FailureDefinitionId _failureId = null;
        /// <summary>
        /// Static, so each construction replaces the add-in id and the updater id for the whole
        /// process.
        /// </summary>
        static AddInId _appId;
        public static UpdaterId _updaterId;
        FailureDefinitionId _noInternetFailureId;
        FailureDefinitionId _centralBusyFailureId;
        FailureDefinitionId _failureId4;
        FailureDefinitionId _failureId5;
        LogManager log = LogManager.Instance;
        /// <summary>
        /// Registers five error failure definitions under fixed GUIDs. Revit accepts failure
        /// definitions only while the application is starting up, and each id only once, so this
        /// constructor must run a single time during startup.
        /// </summary>
        public Updater(AddInId addInId)
        {
            _appId = addInId;
            // A fixed GUID keeps the updater id the same across sessions. GetUpdaterId returns it.
            _updaterId = new UpdaterId(_appId, new Guid("D1965297-5ED2-441F-B23D-778A66A00C4D"));

            _failureId = new FailureDefinitionId(new Guid("27B86B90-0A9C-4BDC-8D70-9F28BBBD4D2A"));
            FailureDefinition.CreateFailureDefinition(_failureId, FailureSeverity.Error, StringResources.loginFD);

            _noInternetFailureId = new FailureDefinitionId(new Guid("0C91CDAA-C348-4174-84CE-8DE90DC0D747"));
            FailureDefinition.CreateFailureDefinition(_noInternetFailureId, FailureSeverity.Error, StringResources.noIntFD);

            _centralBusyFailureId = new FailureDefinitionId(new Guid("676D54B0-6D91-4106-87DB-9BD56ADFE272"));
            FailureDefinition.CreateFailureDefinition(_centralBusyFailureId, FailureSeverity.Error, StringResources.cntrlBusyFD);

            _failureId4 = new FailureDefinitionId(new Guid("8CE8052C-B8F7-4AFD-B6C2-09361E9F078B"));
            FailureDefinition.CreateFailureDefinition(_failureId4, FailureSeverity.Error, StringResources.errorNtHndld);

            _failureId5 = new FailureDefinitionId(new Guid("7F120319-9C63-4F92-BCE2-3679BC203995"));
            FailureDefinition.CreateFailureDefinition(_failureId5, FailureSeverity.Error, StringResources.errorNtHndld2);
        }
        /// <summary>
        /// Any exception is caught and logged, so Execute never throws back into Revit's
        /// transaction. Flags set before the exception keep their values.
        /// </summary>
        public void Execute(UpdaterData data)
        {
            try
            {
                Document doc = data.GetDocument();
                // Built from the document's application so that LockExpire receives a
                // UIApplication, which the updater data does not supply.
                UIApplication uiApp = new UIApplication(doc.Application);

                #region Central Independant Model Lock Expire
                // The central lock expiry is checked at the start of every updater call, before
                // the gate. An expired lock is therefore noticed only when some change triggers
                // the updater: once the stopwatch has run lockExpiry seconds or more, LockExpire
                // is called.
                if (Utilis.Instance.isCentralLocked)
                {
                    if (Commands.CentralLockButtonClass.stopWatch.IsRunning)
                    {
                        TimeSpan ts = Commands.CentralLockButtonClass.stopWatch.Elapsed;
                        if (ts.TotalSeconds >= Commands.CentralLockButtonClass.lockExpiry)
                        {
                            Commands.CentralLockButtonClass.Instance.LockExpire(uiApp, "Updater");
                        }
                    }
                }
                #endregion
                // Any open worksets or requests session, central lock or family load makes the
                // updater do nothing more. The change then stands without a lock or download.
                if (Utilis.Instance.IsEgnyteEnabled(data.GetDocument()) && !Utilis.Instance.updatingWorksets && !Utilis.Instance.editingRequests && !Utilis.Instance.isCentralLocked && !Utilis.Instance.familyLoading && !Utilis.Instance.familyLoaded)
                {
                    bool executing = Utilis.Instance.executing;
                    LogManager.Instance.WriteMessage("Updater  Executing   " + Utilis.Instance.executing);
                    if (!Utilis.Instance.isSynchronizing)
                    {
                        // The executing flag keeps repeated updater calls from locking again once
                        // an edit has started. Here it is cleared by the not-logged-in path and
                        // the paths that give up (lock busy, disconnected-cancel, download failed).
                        if (!Utilis.Instance.executing)
                        {
                            {
                                // The static list is emptied at the start of each new edit cycle.
                                // It is filled only when the backup folder state has changed.
                                unhandledElements.Clear();
                                LogManager.Instance.UploadDownloadSuccessEntry("Before Update");
                                // With no active view the cycle does not start, executing stays
                                // false, and the next call tries again.
                                if (doc.ActiveView != null)
                                {
                                    // executing is raised first, so updater calls that arrive
                                    // while this cycle runs skip straight past the gate below.
                                    Utilis.Instance.executing = true;
                                    Utilis.Instance.undo = false;
                                    Utilis.Instance.redo = false;
                                    Utilis.Instance.deltaError = 0;
                                    Utilis.Instance.lockedInUpdater = false;
                                    Utilis.Instance.transactionCommitted = false;
                                    Utilis.Instance.permissionFailure = false;


                                    LockUnlock lockUnlock = new LockUnlock();
                                    EgnyteHelper egnyteHelper = new EgnyteHelper();
                                    RevitHelper revitHelper = new RevitHelper();
                                    bool executeMe = false;
                                    bool locked = false;
                                    bool download = false;
                                    LocalDate localDate = new LocalDate();
                                    int attempts = 0;
                                    string owner = "";
                                    BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);
                                    BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);
                                    FilteredWorksetCollector worksets = new FilteredWorksetCollector(doc);
                                    WorksetKindFilter wsKindFilter = new WorksetKindFilter(WorksetKind.UserWorkset);
                                    worksets.WherePasses(wsKindFilter);
                                    IList<Workset> worksetList = worksets.ToWorksets();
                                    FilteredElementCollector modelCategories = new FilteredElementCollector(doc);
                                    List<ElementId> list = new List<ElementId>();
                                    WorksetTable worksetTable = doc.GetWorksetTable();
                                    // Only the modified and deleted sets are used when failures
                                    // are posted. Added elements never get a failure.
                                    ICollection<ElementId> modifiedElements = data.GetModifiedElementIds();
                                    ICollection<ElementId> deletedElements = data.GetDeletedElementIds();
                                    ICollection<ElementId> addedElements = data.GetAddedElementIds();

                                    executeMe = true;
                                    // An empty token means no login. The change is reverted and
                                    // every modified and deleted element gets an error failure.
                                    if (RegistryHelper.Instance.GetToken().Equals(""))
                                    {
                                        executeMe = false;
                                        Utilis.Instance.executing = false;
                                        // Restores the copy taken by TempBackUp after the previous
                                        // open or save.
                                        new RevertChanges().TempRestore(basicLocalPaths.CentralFilePath);
                                        LogManager.Instance.UploadDownloadSuccessEntry("Not logged in.");
                                        foreach (ElementId modified in data.GetModifiedElementIds())
                                        {
                                            FailureMessage failureMessage = new FailureMessage(_failureId);
                                            failureMessage.SetFailingElement(modified);
                                            doc.PostFailure(failureMessage);
                                        }
                                        foreach (ElementId deleted in data.GetDeletedElementIds())
                                        {
                                            FailureMessage failureMessage = new FailureMessage(_failureId);
                                            failureMessage.SetFailingElement(deleted);
                                            doc.PostFailure(failureMessage);
                                        }
                                    }
                                    // Read before the comparison. On this unhandled path
                                    // localDateBefore is not updated, so later cycles go on seeing
                                    // the difference until an open, save or successful download
                                    // records a new stamp.
                                    localDate.setLocalDate(basicLocalPaths.BackupFolderPath);
                                    // A changed backup folder state since the last recorded one
                                    // means the deltas moved under this session. Such changes are
                                    // treated as unhandled, with deltaError set to 1, which later
                                    // skips the download. Not logged in, the change is already
                                    // cancelled above and this is skipped.
                                    if (executeMe && !localDate.Equals(Utilis.Instance.localDateBefore))
                                    {
                                        unhandledElements.AddRange(modifiedElements);
                                        unhandledElements.AddRange(deletedElements);
                                        int worksetCounter = 0, ownerCounter = 0;
                                        foreach (ElementId eleID in modifiedElements)
                                        {
                                            // The tooltip info supplies the element's borrower. An
                                            // empty Owner means no one holds it.
                                            WorksharingTooltipInfo worksetInfo = WorksharingUtils.GetWorksharingTooltipInfo(doc, eleID);
                                            String elementOwner = worksetInfo.Owner;
                                            WorksetId ws = doc.GetWorksetId(eleID);
                                            if (doc.GetWorksetTable().GetWorkset(ws).Kind == WorksetKind.UserWorkset)
                                                worksetCounter++;
                                            if (!elementOwner.Equals(""))
                                                ownerCounter++;
                                        }
                                        // With deltaError at 1, the lock loop below still runs,
                                        // but the download block is skipped because it needs
                                        // deltaError == 0. Example: the stamp differs, the lock
                                        // returns OK for another owner, locked becomes true, and
                                        // the cycle ends with executing still true and no
                                        // download.
                                        Utilis.Instance.deltaError = 1;
                                        Utilis.Instance.executing = true;
                                        executeMe = true;
                                        LogManager.Instance.UploadDownloadSuccessEntry("Delta Modified before updater execute.");
                                    }
                                    if (executeMe)
                                    {
                                        Utilis.Instance.executing = true;
                                        // The loop ends when a lock is taken for another owner,
                                        // after 10 "Locked" results, on Cancel in the disconnect
                                        // dialog, or by returning early on an own lock.
                                        while (!locked)
                                        {
                                            // Restarted on every retry, so the time stopped at OK
                                            // covers only the last attempt.
                                            TimeLogger.StartLockTime();
                                            // The lock is retried immediately with no delay. Ten
                                            // "Locked" results cause a revert and error failures
                                            // using the busy definition, and end the edit.
                                            string lockStatus = lockUnlock.Lock(basicCloudPaths.DatFilePath, ref owner, 300);
                                            // The status is logged on every attempt, retries
                                            // included.
                                            log.UploadDownloadSuccessEntry("On Updater while checking for lock\t:\t" + lockStatus);
                                            if (lockStatus.Equals("Locked"))
                                            {

                                                attempts++;
                                                log.UploadDownloadSuccessEntry("On Updater lockstatus found locked\t:\t" + attempts);
                                                if (attempts >= 10)
                                                {
                                                    log.UploadDownloadSuccessEntry("On Updater locking attempt expired\t:\t" + attempts);
                                                    // Clearing executing and deltaError lets the next
                                                    // change start a new cycle instead of being skipped
                                                    // by the gate.
                                                    Utilis.Instance.executing = false;
                                                    Utilis.Instance.deltaError = 0;
                                                    new RevertChanges().TempRestore(basicLocalPaths.CentralFilePath);
                                                    foreach (ElementId eleId in data.GetModifiedElementIds())
                                                    {
                                                        FailureMessage fMessage = new FailureMessage(_centralBusyFailureId);
                                                        fMessage.SetFailingElement(eleId);
                                                        doc.PostFailure(fMessage);
                                                    }
                                                    foreach (ElementId eleId in data.GetDeletedElementIds())
                                                    {
                                                        FailureMessage fMessage = new FailureMessage(_centralBusyFailureId);
                                                        fMessage.SetFailingElement(eleId);
                                                        doc.PostFailure(fMessage);
                                                    }
                                                    break;
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                            }
                                            else if (lockStatus.Equals("OK"))
                                            {
                                                // The lock timer is stopped only on OK. The Locked
                                                // and Disconnected paths leave it running.
                                                TimeLogger.StopLockTime();
                                                // lockedInUpdater is set at once and then cleared
                                                // again if the lock turns out to be this user's.
                                                Utilis.Instance.lockedInUpdater = true;
                                                // The lock was already this user's. executing is
                                                // left true and the call returns without downloading
                                                // or stamping, so following changes skip the cycle
                                                // until something else clears executing.
                                                if (owner.Equals(RegistryHelper.Instance.GetUserName()))
                                                {
                                                    Utilis.Instance.executing = true;
                                                    Utilis.Instance.undo = false;
                                                    Utilis.Instance.redo = false;
                                                    Utilis.Instance.deltaError = 0;
                                                    Utilis.Instance.lockedInUpdater = false;
                                                    LogManager.Instance.UploadDownloadSuccessEntry("File was already locked by the same user.");
                                                    return;
                                                }
                                                else
                                                {
                                                    // A newly taken lock ends the loop and leads to the
                                                    // download when deltaError is 0.
                                                    locked = true;
                                                    LogManager.Instance.UploadDownloadSuccessEntry("On Updater Dat files Lock Successfull");
                                                }
                                            }
                                            else if (lockStatus.Equals("Disconnected"))
                                            {
                                                LogManager.Instance.UploadDownloadSuccessEntry("On Updater No Internet.");
                                                // Show blocks inside the transaction until the user
                                                // answers, and the answer decides between retry and
                                                // revert.
                                                TaskDialogResult noInternet = new TaskDialog("Warning!")
                                                {
                                                    MainInstruction = StringResources.noIntMI,
                                                    MainContent = StringResources.noIntMC,
                                                    CommonButtons = TaskDialogCommonButtons.Retry | TaskDialogCommonButtons.Cancel,
                                                }.Show();

                                                // Cancel (the button or closing the dialog) reverts
                                                // the change. Retry loops back and tries the lock
                                                // again.
                                                if (TaskDialogResult.Cancel == noInternet)
                                                {
                                                    LogManager.Instance.UploadDownloadSuccessEntry("On Updater No Internet: Canceled");
                                                    // Resets the same cycle flags as the other give-up
                                                    // paths before reverting and posting failures, so
                                                    // the next change starts fresh.
                                                    Utilis.Instance.executing = false;
                                                    Utilis.Instance.undo = false;
                                                    Utilis.Instance.redo = false;
                                                    Utilis.Instance.deltaError = 0;
                                                    Utilis.Instance.lockedInUpdater = false;
                                                    new RevertChanges().TempRestore(basicLocalPaths.CentralFilePath);
                                                    foreach (ElementId eleId in data.GetModifiedElementIds())
                                                    {
                                                        FailureMessage fMessage = new FailureMessage(_noInternetFailureId);
                                                        fMessage.SetFailingElement(eleId);
                                                        doc.PostFailure(fMessage);
                                                    }
                                                    foreach (ElementId eleId in data.GetDeletedElementIds())
                                                    {
                                                        FailureMessage fMessage = new FailureMessage(_noInternetFailureId);
                                                        fMessage.SetFailingElement(eleId);
                                                        doc.PostFailure(fMessage);
                                                    }
                                                    break;
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                        // Both conditions must hold: without a lock there is
                                        // nothing to refresh, and with deltaError at 1 the change
                                        // stays unhandled and the download is skipped.
                                        if (locked && Utilis.Instance.deltaError == 0)
                                        {
                                            // Up to 10 download attempts. After 10 failures the
                                            // lock is released and the change reverted, as when the
                                            // connection is lost.
                                            int c1 = 0;
                                            while (!download)
                                            {
                                                TimeLogger.StartDeltaDnldTime();
                                                // c1 counts only failures and is raised before its
                                                // test, so 10 downloads are tried, not the 9 in
                                                // WorksetHelper. Example: failures 1 to 9 loop
                                                // again, and the 10th failure gives up.
                                                download = revitHelper.DownloadDatFiles(doc.PathName);
                                                if (download)
                                                {
                                                    // The timing entry for a successful download is
                                                    // written against the local delta file path.
                                                    TimeLogger.StopDeltaDnldTime(basicLocalPaths.DatFilePath);
                                                    download = true;
                                                    LogManager.Instance.UploadDownloadSuccessEntry("On Updater Dat Files Download Successfull");
                                                }
                                                else if (++c1 >= 10)
                                                {
                                                    log.UploadDownloadSuccessEntry("On Updater Dat Files Download failed\t:\t" + c1);
                                                    Utilis.Instance.executing = false;
                                                    Utilis.Instance.lockedInUpdater = false;
                                                    // Giving up releases the lock this cycle took before
                                                    // reverting, so other users are not left waiting on
                                                    // it.
                                                    lockUnlock.UnLock(basicCloudPaths.DatFilePath);
                                                    new RevertChanges().TempRestore(basicLocalPaths.CentralFilePath);
                                                    foreach (ElementId eleId in data.GetModifiedElementIds())
                                                    {
                                                        FailureMessage fMessage = new FailureMessage(_noInternetFailureId);
                                                        fMessage.SetFailingElement(eleId);
                                                        doc.PostFailure(fMessage);
                                                    }
                                                    foreach (ElementId eleId in data.GetDeletedElementIds())
                                                    {
                                                        FailureMessage fMessage = new FailureMessage(_noInternetFailureId);
                                                        fMessage.SetFailingElement(eleId);
                                                        doc.PostFailure(fMessage);
                                                    }
                                                    break;
                                                }
                                            }
                                            // Runs after the loop whether the download succeeded
                                            // or failed. The new stamp becomes the baseline the
                                            // next cycle compares against.
                                            localDate.setLocalDate(basicLocalPaths.BackupFolderPath);
                                            Utilis.Instance.localDateBefore = localDate;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message and stack trace are logged here. Whatever flags were set before
                // the exception, executing included, keep their values.
                LogManager.Instance.UploadDownloadSuccessEntry("On Updater Exception   " + ex.Message + "   " + ex.StackTrace);
            }
        }
        /// <summary>
        /// No extra information is reported to Revit.
        /// </summary>
        public string GetAdditionalInformation()
        {
            return "";
        }

        /// <summary>
        /// Revit orders updaters by change priority, and this one sits in the grids, levels and
        /// reference planes group.
        /// </summary>
        public ChangePriority GetChangePriority()
        {
            return ChangePriority.GridsLevelsReferencePlanes;
        }

        /// <summary>
        /// Returns the static id set by the most recent constructor call.
        /// </summary>
        public UpdaterId GetUpdaterId()
        {
            return _updaterId;
        }

        /// <summary>
        /// The reported name is empty.
        /// </summary>
        public string GetUpdaterName()
        {
            return "";
        }
        public static Stopwatch bdStopWatch = new Stopwatch();
        /// <summary>
        /// Shared by all instances and visible to other code. It holds the modified and deleted ids
        /// of the last cycle in which the backup folder state had changed.
        /// </summary>
        public static List<ElementId> unhandledElements = new List<ElementId>();
    }
}
