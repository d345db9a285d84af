/*
 * Hooks a Revit add-in into the application's lifecycle and keeps a locally opened workshared
 * model in step with copies held in a remote file store. OnStartup builds the ribbon, registers an
 * updater, subscribes document, view, dialog, failure and family events, and puts its own handlers
 * in place of Revit's Relinquish and Reload Latest commands. Those handlers lock the remote
 * central and dat files through LockUnlock, move them with RevitHelper and EgnyteHelper, then
 * release the locks. Flags on the Utilis singleton carry state between handlers: one event sets a
 * flag and a later event or Idling callback reads it, so the order of events matters.
 */
using System;
using System.Net;
using System.Windows;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using IWshRuntimeLibrary;
using File = System.IO.File;
using System.IO;
using Directory = System.IO.Directory;
using Path = System.IO.Path;
using RevitPlugin.Revit.ApplicationHelper;
using RevitPlugin.Revit.Commands;
using RevitPlugin.Revit.Helpers;
using RevitPlugin.Utility;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using RevitPlugin.Validators;
using Newtonsoft.Json;

namespace RevitPlugin.Revit
{
    /// <summary>
    /// Revit creates one instance of this class at load, calls OnStartup, and calls OnShutdown at
    /// exit. OnStartup stores that instance in _externalApplication so that commands and other
    /// handlers can reach the ribbon button through Instance.
    /// </summary>
    public class ExternalApplication : IExternalApplication
    {
        /// <summary>
        /// Null until OnStartup reaches the assignment of _externalApplication. Anything that reads
        /// it earlier, or after a startup exception thrown before that assignment, gets null.
        /// </summary>
        public static ExternalApplication Instance => _externalApplication;

        /// <summary>
        /// Set from the sender in ApplicationInitialized, so it stays null until Revit has finished
        /// initialising.
        /// </summary>
        public static Autodesk.Revit.ApplicationServices.Application app = null;

        /// <summary>
        /// Assigned in OnStartup and again in OnShutdown from the same UIControlledApplication, so
        /// the unsubscriptions act on the object the subscriptions used.
        /// </summary>
        private ControlledApplication c_app;
        public static Dictionary<int, string> s_elementRecord = new Dictionary<int, string>();

        /// <summary>
        /// Captured from LogManager.Instance when this object is constructed; later code uses both
        /// this field and LogManager.Instance directly.
        /// </summary>
        private LogManager logManager = LogManager.Instance;
        private static ExternalApplication _externalApplication = null;

        /// <summary>
        /// Holds the Lock Central push button created in TabAndButtons. Its ItemText also serves as
        /// state that DocumentClosing reads through GetCentralLockButton, so the two texts "Lock
        /// Central" and "Unlock Central" must stay exactly as written.
        /// </summary>
        private RibbonItem _centralLockButton;

        private EgnyteHelper egnyteHelper = new EgnyteHelper();

        /// <summary>
        /// Shared LockUnlock used by the upload, unlock and sync paths. DocumentClosing,
        /// FamilyLoadingIntoDocument and WorksetRiskIdling create their own instance instead.
        /// </summary>
        private LockUnlock lockUnlock = new LockUnlock();

        /// <summary>
        /// Performs the dat upload and download and the ListElements calls for most handlers.
        /// FamilyLoadingIntoDocument, both synchronization handlers and ReloadLatestReplacement
        /// create a local RevitHelper instead.
        /// </summary>
        private RevitHelper revitHelper = new RevitHelper();

        /// <summary>
        /// Filled from ControlledApplication.VersionName during OnStartup; it stays empty before
        /// then.
        /// </summary>
        public static string versionName = "";

        /// <summary>
        /// Detaches the document, view, dialog, failure and closing handlers that RegisterEvents
        /// attached. It then calls OtaUpdater.GetInstance().ReplaceDlls() before returning
        /// Succeeded.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            // Removing a newly built delegate works because delegate equality compares the target
            // and the method. Each line therefore removes the delegate that RegisterEvents added.
            c_app = application.ControlledApplication;
            c_app.ApplicationInitialized -= new EventHandler<Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs>(ApplicationInitialized);
            c_app.DocumentOpening -= new EventHandler<Autodesk.Revit.DB.Events.DocumentOpeningEventArgs>(DocumentOpening);
            c_app.DocumentOpened -= new EventHandler<Autodesk.Revit.DB.Events.DocumentOpenedEventArgs>(DocumentOpened);
            c_app.DocumentChanged -= new EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(DocumentChanged2);
            c_app.DocumentSynchronizingWithCentral -= new EventHandler<Autodesk.Revit.DB.Events.DocumentSynchronizingWithCentralEventArgs>(DocumentSynchronizingWithCentral);
            c_app.DocumentSynchronizedWithCentral -= new EventHandler<Autodesk.Revit.DB.Events.DocumentSynchronizedWithCentralEventArgs>(DocumentSynchronizedWithCentral);
            c_app.FailuresProcessing -= new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(FailuresProcessing);
            application.ViewActivating -= new EventHandler<Autodesk.Revit.UI.Events.ViewActivatingEventArgs>(ViewActivating);
            application.ViewActivated -= new EventHandler<Autodesk.Revit.UI.Events.ViewActivatedEventArgs>(ViewActivated);
            c_app.DocumentClosing -= new EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs>(DocumentClosing);
            c_app.DocumentClosed -= new EventHandler<Autodesk.Revit.DB.Events.DocumentClosedEventArgs>(DocumentClosed);
            application.DialogBoxShowing -= new EventHandler<Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs>(DialogBoxShowing);
            c_app.FailuresProcessing -= new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(FailuresProcessing);
            application.ApplicationClosing -= new EventHandler<Autodesk.Revit.UI.Events.ApplicationClosingEventArgs>(ApplicationClosing);

            // Runs after the unsubscriptions. There is no try/catch around it, so an exception
            // here propagates out of OnShutdown before Result.Succeeded is returned.
            OtaUpdater.GetInstance().ReplaceDlls();

            return Result.Succeeded;
        }


        /// <summary>
        /// Every startup step runs inside one try block. If any step throws, the later steps are
        /// skipped and the exception is logged, but Succeeded is still returned, so Revit keeps the
        /// add-in loaded. For example, a throw from TabAndButtons leaves the Relinquish and Reload
        /// Latest bindings and the manifest check undone.
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                // Runs before the assembly loader and before anything else uses the add-in folder.
                // CleanOldDlls swallows its own exceptions, so it never stops startup.
                CleanOldDlls();
                // Constructed with the folder that holds this add-in assembly; the reference is
                // not kept afterwards.
                AssemblyLoader loader = new AssemblyLoader(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                // Set before RegisterEvents and TabAndButtons, so Instance is already usable by
                // any handler or command that runs later.
                _externalApplication = this;

                // Takes the assembly file's last-write time in UTC, converts it to the Windows
                // time zone with the id "India Standard Time", and logs it as the build stamp.
                // FindSystemTimeZoneById throws if that id is missing, and the outer catch would
                // then log the exception.
                DateTime lastBuild = TimeZoneInfo.ConvertTimeFromUtc(System.IO.File.GetLastWriteTimeUtc(Assembly.GetExecutingAssembly().Location), TimeZoneInfo.FindSystemTimeZoneById("India Standard Time"));
                logManager.UploadDownloadSuccessEntry($"Assembly Version ({lastBuild})");

                c_app = application.ControlledApplication;
                versionName = c_app.VersionName;
                // The updater is registered before the events and the ribbon, so its triggers
                // exist before any document can open.
                RegisterUpdater(application);
                RegisterEvents(application);

                TabAndButtons(application);

                // The Relinquish and Reload Latest ids are bound below. Once a command is bound,
                // Revit runs the handler in place of its built-in command, so the handler must do
                // the relinquish or reload itself.
                RevitCommandId toggleCentral = RevitCommandId.LookupPostableCommandId(PostableCommand.Relinquish);
                RevitCommandId loadLastSaved = RevitCommandId.LookupPostableCommandId(PostableCommand.LoadLastSaved);
                RevitCommandId loadLatest = RevitCommandId.LookupPostableCommandId(PostableCommand.ReloadLatest);

                // CreateAddInCommandBinding throws if the command is already bound by another
                // add-in. The outer catch would then log the exception and skip the remaining
                // startup steps.
                application.CreateAddInCommandBinding(toggleCentral).Executed += new EventHandler<Autodesk.Revit.UI.Events.ExecutedEventArgs>(RelinquishReplacement);
                application.CreateAddInCommandBinding(loadLatest).Executed += new EventHandler<Autodesk.Revit.UI.Events.ExecutedEventArgs>(ReloadLatestReplacement);

                // Called last, after the ribbon and the command bindings exist; its result is not
                // used here.
                OtaUpdater.GetInstance().CheckManifest();

            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }




            return Result.Succeeded;
        }

        /// <summary>
        /// Registers the Updater with Revit and attaches its triggers. The first filter is built
        /// with inverted set to true, so it matches every element that is not a Wall; the second
        /// matches Wall elements only. Together the two filters cover every element class. Each
        /// filter gets the Any change type plus deletion, geometry and addition.
        /// </summary>
        private void RegisterUpdater(UIControlledApplication application)
        {
            // The updater id is built from this add-in's id. RegisterUpdater throws if the same
            // updater is registered twice in one session.
            ApplicationHelper.Updater updater = new ApplicationHelper.Updater(application.ActiveAddInId);
            UpdaterRegistry.RegisterUpdater(updater);

            ElementClassFilter wallFilter = new ElementClassFilter(typeof(Wall), true);
            // Without the inverted flag, this filter keeps only Wall elements.
            ElementClassFilter filters = new ElementClassFilter(typeof(Wall));
            // Each AddTrigger pairs the updater id with a filter and a change type. Revit then
            // calls the updater's Execute for matching changes in any document.
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), wallFilter, Element.GetChangeTypeAny());
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), filters, Element.GetChangeTypeAny());

            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), wallFilter, Element.GetChangeTypeElementDeletion());
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), wallFilter, Element.GetChangeTypeGeometry());
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), wallFilter, Element.GetChangeTypeElementAddition());

            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), filters, Element.GetChangeTypeElementDeletion());
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), filters, Element.GetChangeTypeGeometry());
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), filters, Element.GetChangeTypeElementAddition());
        }

        /// <summary>
        /// Subscribes every handler below. This must run after OnStartup assigns c_app, because the
        /// ControlledApplication events are reached through that field.
        /// </summary>
        private void RegisterEvents(UIControlledApplication application)
        {
            c_app.ApplicationInitialized += new EventHandler<Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs>(ApplicationInitialized);
            c_app.DocumentOpening += new EventHandler<Autodesk.Revit.DB.Events.DocumentOpeningEventArgs>(DocumentOpening);
            c_app.DocumentOpened += new EventHandler<Autodesk.Revit.DB.Events.DocumentOpenedEventArgs>(DocumentOpened);
            c_app.DocumentChanged += new EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(DocumentChanged2);
            c_app.DocumentSynchronizingWithCentral += new EventHandler<Autodesk.Revit.DB.Events.DocumentSynchronizingWithCentralEventArgs>(DocumentSynchronizingWithCentral);
            c_app.DocumentSynchronizedWithCentral += new EventHandler<Autodesk.Revit.DB.Events.DocumentSynchronizedWithCentralEventArgs>(DocumentSynchronizedWithCentral);
            c_app.FailuresProcessing += new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(FailuresProcessing);
            application.ViewActivating += new EventHandler<Autodesk.Revit.UI.Events.ViewActivatingEventArgs>(ViewActivating);
            application.ViewActivated += new EventHandler<Autodesk.Revit.UI.Events.ViewActivatedEventArgs>(ViewActivated);
            c_app.DocumentClosing += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs>(DocumentClosing);
            c_app.DocumentClosed += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosedEventArgs>(DocumentClosed);
            application.DialogBoxShowing += new EventHandler<Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs>(DialogBoxShowing);
            c_app.FailuresProcessing += new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(FailuresProcessing);
            application.ApplicationClosing += new EventHandler<Autodesk.Revit.UI.Events.ApplicationClosingEventArgs>(ApplicationClosing);
            c_app.FamilyLoadedIntoDocument += new EventHandler<Autodesk.Revit.DB.Events.FamilyLoadedIntoDocumentEventArgs>(FamilyLoadedIntoDocument);
            c_app.FamilyLoadingIntoDocument += new EventHandler<Autodesk.Revit.DB.Events.FamilyLoadingIntoDocumentEventArgs>(FamilyLoadingIntoDocument);
        }

        /// <summary>
        /// Creates the tab and one panel, then adds, in order, the account pulldown, Update Links,
        /// Restore Backup, Lock Central and the Support pulldown, with a separator between each.
        /// Each PushButtonData names a command class of this assembly as a string. A renamed
        /// command class therefore breaks its button when it is clicked, not when the project is
        /// built.
        /// </summary>
        private void TabAndButtons(UIControlledApplication application)
        {
            // CreateRibbonTab throws if a tab with this name already exists in the session, which
            // aborts the rest of OnStartup.
            application.CreateRibbonTab(StringResources.egnyteTab);
            RibbonPanel ribbonPanel = application.CreateRibbonPanel(StringResources.egnyteTab, StringResources.egnytePanel);

            string thisAssemblyPath = Assembly.GetExecutingAssembly().Location;

            AddPulldownButton(ribbonPanel, thisAssemblyPath);
            ribbonPanel.AddSeparator();

            // Update Links sets no availability class, so Revit's default applies and the button
            // is disabled while no document is open.
            PushButtonData updateLinksData = new PushButtonData("updateLinks", "Update Links", thisAssemblyPath, "RevitPlugin.Revit.Commands.UpdateLinks");
            PushButton updateLinks = ribbonPanel.AddItem(updateLinksData) as PushButton;
            updateLinks.LargeImage = GetIcon(StringResources.linkIcon32);
            updateLinks.ToolTip = "Upload all the link files.";
            ribbonPanel.AddSeparator();

            // Revit resolves the availability class by name from the same assembly path and uses
            // it to decide when the button is enabled.
            PushButtonData buttonBackUpRstData = new PushButtonData("backupRestore", "Restore Backup", thisAssemblyPath, "RevitPlugin.Revit.Commands.RestoreBackup")
            {
                AvailabilityClassName = "RevitPlugin.Revit.ApplicationHelper.BackupRestoreAvailability"
            };
            buttonBackUpRstData.LargeImage = GetIcon(StringResources.restoreBackup32);
            buttonBackUpRstData.ToolTip = "Restore the central model.";

            PushButtonData buttonBackupRestoreData = buttonBackUpRstData;

            ribbonPanel.AddItem(buttonBackupRestoreData);
            ribbonPanel.AddSeparator();

            // LockButtonAvailability decides when the toggle is enabled. The command behind it is
            // CentralLockButtonClass, whose CleanUp is also called by DocumentClosing.
            PushButtonData centralLockButtonData = new PushButtonData("ToggleLock", "Lock Central", thisAssemblyPath, "RevitPlugin.Revit.Commands.CentralLockButtonClass")
            {
                AvailabilityClassName = "RevitPlugin.Revit.ApplicationHelper.LockButtonAvailability"
            };
            // Stored so that ToggleCentralLockButton can later change its text and icon. The
            // button starts as "Lock Central" with the unlock icon.
            _centralLockButton = ribbonPanel.AddItem(centralLockButtonData) as RibbonItem;
            (_centralLockButton as PushButton).LargeImage = GetIcon(StringResources.unlockIcon32);
            ribbonPanel.AddSeparator();
            SupportPulldownButton(ribbonPanel, thisAssemblyPath);
        }

        /// <summary>
        /// Builds the Support pulldown with About followed by Send Logs. Both use
        /// ApplicationHelper.Availability to decide when they are enabled.
        /// </summary>
        public void SupportPulldownButton(RibbonPanel panel, string thisAssemblyPath)
        {
            PushButtonData logsPushButton = new PushButtonData("SendLogs", "Send Logs", thisAssemblyPath, "RevitPlugin.Revit.Commands.SendLogs")
            {
                LargeImage = GetIcon(StringResources.logIcon32),
                AvailabilityClassName = "RevitPlugin.Revit.ApplicationHelper.Availability"
            };

            PushButtonData aboutPushButton = new PushButtonData("cmdClickAbout", "About", thisAssemblyPath, "RevitPlugin.Revit.Commands.CmdAbout")
            {
                LargeImage = GetIcon(StringResources.EgnyteLogoRound),
                AvailabilityClassName = "RevitPlugin.Revit.ApplicationHelper.Availability"
            };

            // The pulldown itself runs no command; About and Send Logs are added to it as items,
            // in that order.
            PulldownButtonData pullDownData_Support = new PulldownButtonData("Support", "Support");
            PulldownButton pullDownButton_Support = panel.AddItem(pullDownData_Support) as PulldownButton;
            pullDownButton_Support.LargeImage = GetIcon(StringResources.EgnyteLogoRound);
            pullDownButton_Support.AddPushButton(aboutPushButton);
            pullDownButton_Support.AddPushButton(logsPushButton);
        }

        /// <summary>
        /// Builds the account pulldown holding Open, Save and Log Out. Open uses
        /// AvailableNoDocument and Log Out uses its own availability class. Save sets none, so
        /// Revit's default availability disables it when no document is open.
        /// </summary>
        public void AddPulldownButton(RibbonPanel panel, string thisAssemblyPath)
        {
            PushButtonData openPushButton = new PushButtonData("cmdClickOpen", "Open", thisAssemblyPath, "RevitPlugin.Revit.Commands.OpenFile")
            {
                LargeImage = GetIcon(StringResources.openIcon32),
                AvailabilityClassName = "RevitPlugin.Revit.ApplicationHelper.AvailableNoDocument"
            };

            PushButtonData SavePushButton = new PushButtonData("cmdClickSave", "Save", thisAssemblyPath, "RevitPlugin.Revit.Commands.SaveFile")
            {
                LargeImage = GetIcon(StringResources.saveIcon32)
            };

            PushButtonData logOutPushButton = new PushButtonData("cmdClickLogOut", "Log Out", thisAssemblyPath, "RevitPlugin.Revit.Commands.LogOut")
            {
                LargeImage = GetIcon(StringResources.logOut),
                AvailabilityClassName = "RevitPlugin.Revit.ApplicationHelper.LogOutButtonAvailability"
            };

            // The same string serves as the internal name and the visible text of the pulldown.
            // Item names must be unique within the panel.
            PulldownButtonData pullDownData_Account = new PulldownButtonData("Egnyte Connect", "Egnyte Connect");
            PulldownButton pullDownButton_Account = panel.AddItem(pullDownData_Account) as PulldownButton;
            pullDownButton_Account.LargeImage = GetIcon(StringResources.edIcon32);
            pullDownButton_Account.AddPushButton(openPushButton);
            pullDownButton_Account.AddPushButton(SavePushButton);
            pullDownButton_Account.AddPushButton(logOutPushButton);
        }

        /// <summary>
        /// Loads an embedded resource by its manifest name into a BitmapImage. CacheOption OnLoad
        /// makes EndInit read the whole stream at once. That is needed because the using block
        /// disposes the stream right after; otherwise the image would be decoded later from a
        /// closed stream. If the name is not found, GetManifestResourceStream returns null and
        /// EndInit throws.
        /// </summary>
        private BitmapImage GetIcon(string ico)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            BitmapImage bitMapImage = new BitmapImage();
            using (var stream = asm.GetManifestResourceStream(ico))
            {
                bitMapImage.BeginInit();
                bitMapImage.StreamSource = stream;
                bitMapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitMapImage.EndInit();
            }

            return bitMapImage;
        }

        /// <summary>
        /// Switches the button between its two states based on its current text. "Lock Central"
        /// becomes "Unlock Central" with the lock icon, and "Unlock Central" becomes "Lock Central"
        /// with the unlock icon. Any other text is replaced with "Lock Central" and the icon is
        /// left unchanged. Calling this before TabAndButtons has run throws, because
        /// _centralLockButton is still null.
        /// </summary>
        public void ToggleCentralLockButton()
        {
            string oldText = _centralLockButton.ItemText;
            _centralLockButton.ItemText = oldText.Equals("Lock Central") ? "Unlock Central" : "Lock Central";
            var pushButton = _centralLockButton as PushButton;

            if (oldText.Equals("Lock Central")) { pushButton.LargeImage = GetIcon(StringResources.lockIcon32); }
            else if (oldText.Equals("Unlock Central")) { pushButton.LargeImage = GetIcon(StringResources.unlockIcon32); }
        }
        /// <summary>
        /// Current button text. DocumentClosing reads it, and the value "Unlock Central" sends a
        /// close down the upload-and-unlock path.
        /// </summary>
        public string GetCentralLockButton => _centralLockButton.ItemText;

        /// <summary>
        /// Adds document-scoped triggers for the registered updater on every element id in doc. The
        /// LogicalOrFilter joins an is-type filter with its inverse, so the collector keeps both
        /// element types and instances, that is, every element. Any failure is logged and
        /// swallowed, and triggers already added stay in place.
        /// </summary>
        public void Triggers(Document doc)
        {
            try
            {
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                collector.WherePasses(new LogicalOrFilter(new ElementIsElementTypeFilter(false), new ElementIsElementTypeFilter(true)));
                ICollection<ElementId> modelElementIds = collector.ToElementIds();

                UpdaterRegistry.AddTrigger(Updater._updaterId, doc, modelElementIds, Element.GetChangeTypeAny());
                UpdaterRegistry.AddTrigger(Updater._updaterId, doc, modelElementIds, Element.GetChangeTypeElementAddition());
                UpdaterRegistry.AddTrigger(Updater._updaterId, doc, modelElementIds, Element.GetChangeTypeElementDeletion());
                UpdaterRegistry.AddTrigger(Updater._updaterId, doc, modelElementIds, Element.GetChangeTypeGeometry());
                foreach (ElementId ele in modelElementIds)
                    UpdaterRegistry.AddTrigger(Updater._updaterId, doc, modelElementIds, Element.GetChangeTypeParameter(ele));
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }

        }

        void ApplicationClosing(object sender, Autodesk.Revit.UI.Events.ApplicationClosingEventArgs e)
        {
            return;
        }


        /// <summary>
        /// Runs after each document closes. When no UI document is active any more, the Utilis
        /// state is cleaned up and the close is logged. While another document is still active,
        /// nothing is done. A failure is logged and shown in a warning dialog.
        /// </summary>
        void DocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            try
            {
                // The sender of a DB document event is the Application, so it is wrapped in a new
                // UIApplication to reach the UI state.
                UIApplication uiApp = new UIApplication(sender as Autodesk.Revit.ApplicationServices.Application);
                UIDocument uiDoc = uiApp.ActiveUIDocument;
                if (uiDoc == null)
                {
                    RevitPlugin.Revit.Helpers.Utilis.Instance.CleanUp();
                    logManager.UploadDownloadSuccessEntry("Document Closed Successfully.");
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                TaskDialog td = new TaskDialog("Warning");
                td.MainInstruction = StringResources.errorClosingDocument;
                td.TitleAutoPrefix = false;
                td.Show();
            }
        }

        /// <summary>
        /// Before an enabled, signed-in, non-family document closes, this pushes pending changes
        /// and releases the remote locks. When the lock button reads "Unlock Central" or
        /// Utilis.isCentralOpen is set, the dat files are uploaded and, on success, both the
        /// central and the dat file are unlocked. The lock flags are cleared in either case.
        /// Afterwards the dat lock is released if still held, Utilis is cleaned up, and usage data
        /// and logs are uploaded. The close itself is never cancelled.
        /// </summary>
        void DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            try
            {
                if ((Utilis.Instance.IsEgnyteEnabled(e.Document)) && (!RegistryHelper.Instance.GetToken().Equals("")) && (!e.Document.IsFamilyDocument))
                {

                    Document doc = e.Document;
                    logManager.WriteMessage("DocPath:\t" + doc.PathName);

                    bool uploaded = false;
                    BasicLocalPaths basicLocal = BasicLocalPaths.Extract(doc.PathName);
                    BasicCloudPaths basicCloud = BasicCloudPaths.Extract(doc.PathName);
                    LockUnlock lockUnlock = new LockUnlock();

                    // Checked before any remote call. Without a connection, the handler warns and
                    // returns, so the close goes ahead with nothing uploaded or unlocked and the
                    // Utilis state unchanged.
                    if (!NetworkHelper.TestInternet())
                    {
                        logManager.WriteMessage("No Internet\t\tDocPath:\t" + doc.PathName);
                        TaskDialog td = new TaskDialog("Closing");
                        td.MainInstruction = StringResources.noIntMI;
                        td.MainContent = StringResources.noIntMcClosWarning;
                        td.TitleAutoPrefix = false;
                        td.CommonButtons = TaskDialogCommonButtons.Ok;
                        td.Show();

                        return;

                    }


                    if ((Instance.GetCentralLockButton.Equals("Unlock Central") || (Utilis.Instance.isCentralOpen)))
                    {
                        // c is incremented before it is checked, so the upload runs at most 9
                        // times: on the tenth pass c reaches 10 and the loop breaks without a
                        // tenth upload.
                        int c = 0;
                        while (!uploaded)
                        {
                            c++;
                            if (c >= 10)
                                break;
                            uploaded = revitHelper.DatFilesUpload(doc.PathName);
                        }

                        // If all 9 uploads fail, both locks are left held and the user is told the
                        // save could not be done.
                        if (uploaded)
                        {
                            lockUnlock.UnLock(basicCloud.CentralFilePath);
                            lockUnlock.UnLock(basicCloud.DatFilePath);
                        }
                        else
                        {
                            TaskDialog td = new TaskDialog(StringResources.saveRequests);
                            td.MainInstruction = StringResources.unblToSave;
                            td.TitleAutoPrefix = false;
                            td.Show();
                        }
                        // These flags are cleared whether or not the upload succeeded.
                        // ToggleCentralLockButton then switches the button text from whatever
                        // value it currently has.
                        Utilis.Instance.isCentralLocked = false;
                        Utilis.Instance.isCentralOpen = false;

                        Instance.ToggleCentralLockButton();
                        CentralLockButtonClass.Instance.CleanUp();

                    }

                    bool info = true;

                    while (Utilis.Instance.uploadingLinks)
                    {
                        if (info)
                        {
                            info = false;
                            TaskDialog.Show("Uploading Links", StringResources.linksUploading);
                        }
                    }

                    // Runs on every enabled close, including when the block above was skipped, and
                    // releases the dat lock if it is still held.
                    lockUnlock.UnlockIfLocked(basicCloud.DatFilePath);

                    Utilis.Instance.CleanUp();

                    // Usage data, the current log and the timing log are uploaded last, after the
                    // local cleanup.
                    RevitPlugin.Utility.BigQueryHelper.PostData();
                    logManager.UploadCurrentLog();
                    LogManager.Instance.UploadLog(TimeLogger.timeLoggerPath);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }


        }

        /// <summary>
        /// Runs once Revit is initialised. It stores the Application in the static app field and
        /// creates the project, zip and temp working folders; CreateDirectory does nothing for a
        /// folder that already exists. It also sets ServicePointManager to TLS 1.2, which applies
        /// to later connections made through that stack in this process.
        /// </summary>
        void ApplicationInitialized(object sender, Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs e)
        {
            try
            {
                app = sender as Autodesk.Revit.ApplicationServices.Application;
                Directory.CreateDirectory(StringResources.projectPath);
                Directory.CreateDirectory(StringResources.projectZip);
                Directory.CreateDirectory(StringResources.tempPath);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        /// <summary>
        /// Calls IsEgnyteEnabled on the document being activated and discards the bool result; only
        /// the call's effect inside Utilis matters here. Exceptions are logged.
        /// </summary>
        void ViewActivating(object sender, Autodesk.Revit.UI.Events.ViewActivatingEventArgs e)
        {
            try
            {
                Utilis.Instance.IsEgnyteEnabled(e.Document);
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return;
            }


        }

        /// <summary>
        /// After a view change, passes one document to IsEgnyteEnabled. Normally that is the new
        /// view's document, but when the previous view belonged to a file with a different
        /// PathName, the previous view's document is used instead. If PreviousActiveView is null,
        /// the dereference throws, the catch logs it and returns, and ListElements is skipped. On
        /// the normal path ListElements always receives e.Document, not the document chosen above.
        /// </summary>
        void ViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
        {
            try
            {
                Document doc = e.Document;
                Document old = e.PreviousActiveView.Document;
                if (doc != null && old != null)
                    if (doc.PathName != old.PathName)
                        doc = old;
                Utilis.Instance.IsEgnyteEnabled(doc);
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return;
            }
            revitHelper.ListElements(e.Document);

        }

        /// <summary>
        /// Runs before any document opens. It stores the Application and the Revit user name in
        /// Utilis for later use by CreateLocal and the checkout code. It cancels the open with a
        /// message when RevitValidate reports another active project in this session.
        /// </summary>
        void DocumentOpening(object sender, Autodesk.Revit.DB.Events.DocumentOpeningEventArgs e)
        {
            try
            {
                Autodesk.Revit.ApplicationServices.Application app = sender as Autodesk.Revit.ApplicationServices.Application;
                Utilis.Instance.app = app;
                UIApplication uiApp = new UIApplication(app);
                string userName = app.Username;
                Utilis.Instance.userName = userName;

                if (new RevitValidate().IsAnyActiveEgnyteProject())
                {
                    e.Cancel();
                    TaskDialog.Show("Revit", "You have another workshared revit project opened in the current revit session. Please close that project first.");
                }

            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        /// <summary>
        /// Creates and opens a fresh local copy of a central model. For example, centralPath
        /// C:\Proj\Tower.rvt with user name user1 gives localDir &lt;GetUserPath()&gt;\Tower and
        /// localPath &lt;GetUserPath()&gt;\Tower\Tower_user1.rvt. Any existing localDir is deleted
        /// and recreated first. A Links.lnk shortcut in it points at C:\Proj\Links. Then Revit's
        /// CreateNewLocal writes the local, which is opened, listed and saved.
        /// </summary>
        public void CreateLocal(string centralPath, string fileToDelete)
        {
            try
            {
                string centralName = Path.GetFileNameWithoutExtension(centralPath);
                string localDir = Path.Combine(RevitHelper.GetUserPath(), centralName);
                string centralDir = Path.GetDirectoryName(centralPath);
                string localPath = Path.Combine(localDir, centralName + "_" + Utilis.Instance.userName + ".rvt");

                ModelPath centralModelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(centralPath);
                ModelPath localModelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(localPath);
                // Deletes and recreates the local folder, retrying on any exception. i counts
                // failures only, so after 10 failed tries i is 10 and the method reports the
                // failure and returns without creating the local.
                int i = 0;
                while (i < 10)
                {
                    try
                    {
                        if (Directory.Exists(localDir))
                        {
                            Extensions.DirectoryDelete(localDir);
                        }
                        Directory.CreateDirectory(localDir);
                        break;
                    }
                    catch (Exception ex)
                    {
                        i++;
                        LogManager.Instance.AddExceptionInLog(ex);
                    }
                }
                if (i >= 10)
                {
                    TaskDialog.Show("Create Local", "Unable to create local model please restart revit and try again.");
                    return;
                }
                // The Links folder sits beside the central file and is created if missing, so the
                // shortcut below always has an existing target.
                string linkFolder = centralDir + "\\Links";
                if (!Directory.Exists(linkFolder))
                {
                    Directory.CreateDirectory(linkFolder);
                }
                // A failure to create the shortcut is only logged; creating the local continues.
                try
                {
                    WshShell shell = new WshShell();
                    IWshShortcut shortcut =
                        (IWshShortcut)shell.CreateShortcut(localDir + "\\Links.lnk");
                    shortcut.Description = "Link files";
                    shortcut.TargetPath = linkFolder;
                    shortcut.Save();
                }
                catch (Exception e)
                {
                    logManager.AddExceptionInLog(e);
                }

                // Create a new local file
                try
                {
                    // If CreateNewLocal throws, the user is told to restart and the method
                    // returns. The freshly made local folder and shortcut are left in place.
                    WorksharingUtils.CreateNewLocal(centralModelPath, localModelPath);
                }
                catch (Exception e)
                {
                    TaskDialog.Show("Create Local", "Unable to create local model please restart revit and try again.");
                    logManager.UploadDownloadSuccessEntry("Click15   :   " + e.Message + "  " + e.StackTrace);
                    return;
                }
                // Open the local file
                try
                {
                    // Opening uses the Application stored in Utilis by DocumentOpening or
                    // DocumentOpened. Opening the file raises those events again, so their
                    // handlers run for the new local before the following lines. The document is
                    // saved once straight after it is opened.
                    Document doc = new UIApplication(Utilis.Instance.app).OpenAndActivateDocument(localPath).Document;
                    revitHelper.ListElements(doc);
                    doc.Save();

                    // Re-reads the central path from the saved local's file info. For example,
                    // C:\Proj\Tower.rvt gives fileName "\Tower.rvt", because the substring starts
                    // at the last backslash and keeps it. Dropping the last 4 characters then
                    // gives folderName "\Tower", and the backup path is built under
                    // StringResources.projectPath from folderName. Cutting 4 characters assumes a
                    // ".rvt" extension.
                    centralPath = BasicFileInfo.Extract(doc.PathName).CentralPath;
                    int lastslash = centralPath.LastIndexOf(@"\");
                    string fileName = centralPath.Substring(lastslash);
                    string folderName = fileName.Substring(0, fileName.Length - 4);
                    LocalDate localDate = new LocalDate();
                    localDate.setLocalDate(StringResources.projectPath + folderName + @"\" + folderName + "_backup\\");
                    Utilis.Instance.localDateBefore = localDate;
                    RevertChanges revert = new RevertChanges();
                    // A temporary backup of the central is taken after the date snapshot is stored
                    // in Utilis. The same pair of steps follows most sync operations in this
                    // class.
                    revert.TempBackUp(centralPath);
                }
                catch (Exception e)
                {
                    logManager.UploadDownloadSuccessEntry("Click16   :   " + e.Message + "  " + e.StackTrace);
                    TaskDialog.Show("Create Local", e.Message);
                }
            }
            catch (Exception e)
            {
                logManager.UploadDownloadSuccessEntry("Create Local 1 outer catch   :   " + e.Message + "  " + e.StackTrace);
                TaskDialog.Show("Create Local", "Unable to create local model. Please restart revit and try again.");
            }
        }

        /// <summary>
        /// Runs after each document opens. Like DocumentOpening, it stores the Application and user
        /// name in Utilis, and it attaches a one-shot Idling handler. For an enabled document it
        /// stores a LocalDate built from the local backup folder in Utilis.localDateBefore and
        /// takes a temporary backup of the central through RevertChanges. It then logs the open,
        /// lists the elements and posts usage data. A null document returns at once.
        /// </summary>
        void DocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs e)
        {
            try
            {
                Document doc = e.Document;
                if (doc == null)
                    return;
                Autodesk.Revit.ApplicationServices.Application app = doc.Application;
                UIApplication uiApp = new UIApplication(app);
                // UiApp_Idling_Opened removes itself on its first call and does nothing more.
                uiApp.Idling += UiApp_Idling_Opened;
                Utilis.Instance.app = app;

                string userName = app.Username;
                Utilis.Instance.userName = userName;


                if (Utilis.Instance.IsEgnyteEnabled(doc))
                {
                    BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);
                    BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);
                    LocalDate localDate = new LocalDate();
                    localDate.setLocalDate(basicLocalPaths.BackupFolderPath);
                    Utilis.Instance.localDateBefore = localDate;
                    RevertChanges revert = new RevertChanges();
                    revert.TempBackUp(basicLocalPaths.CentralFilePath);
                    logManager.UploadDownloadSuccessEntry("Document Opened\tDocPath:\t" + doc.PathName);
                    revitHelper.ListElements(doc);
                    RevitPlugin.Utility.BigQueryHelper.PostData();
                }


            }
            catch (Exception ex)
            {

                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        private void UiApp_Idling_Opened(object sender, IdlingEventArgs e)
        {
            UIApplication uiApp;
            if ((uiApp = sender as UIApplication) != null)
                uiApp.Idling -= UiApp_Idling_Opened;
        }

        /// <summary>
        /// Inspects every Revit dialog about to show and answers some of them automatically for an
        /// enabled document while Utilis.isCentralLocked is false. The dialog id, plus the message
        /// for task dialogs, is logged first. Each id has its own if, and the ids are distinct, so
        /// at most one id branch applies; the "Can't undo" message test can match as well.
        /// OverrideResult closes the dialog as if that button had been pressed. 1 is
        /// TaskDialogResult.Ok, and 1002 and 1003 are CommandLink2 and CommandLink3.
        /// </summary>
        void DialogBoxShowing(object sender, Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs e)
        {
            try
            {
                UIApplication uiApp = sender as UIApplication;
                Document doc = null;
                if (uiApp.ActiveUIDocument != null)
                    doc = uiApp.ActiveUIDocument.Document;

                if (Utilis.Instance.IsEgnyteEnabled(doc) && !Utilis.Instance.isCentralLocked)
                {
                    string message = "";
                    string id = e.DialogId;
                    if (e is TaskDialogShowingEventArgs)
                    {
                        message = (e as TaskDialogShowingEventArgs).Message;
                    }
                    logManager.UploadDownloadSuccessEntry(id + "    " + message);
                    if (id.Equals("TaskDialog_Open_Extracted_Project"))
                    {
                        e.OverrideResult(1);
                    }
                    // On this message every transaction flag is reset so that DocumentChanged2
                    // starts clean. Pending dat changes are uploaded by SaveResidueDatFiles, and
                    // the dialog is dismissed.
                    if (message.Equals("Can't undo or redo user changes because elements are not editable."))
                    {
                        Utilis.Instance.executing = false;
                        Utilis.Instance.undo = false;
                        Utilis.Instance.redo = false;
                        Utilis.Instance.deltaError = 0;
                        Utilis.Instance.lockedInUpdater = false;
                        Utilis.Instance.transactionCommitted = false;
                        Utilis.Instance.familyLoaded = false;
                        Utilis.Instance.familyLoading = false;
                        SaveResidueDatFiles(doc);
                        e.OverrideResult(1);
                    }
                    if (id.Equals("TaskDialog_No_New_Changes"))
                    {
                        e.OverrideResult(1);
                    }
                    // FamilyLoadedIntoDocument sets familyCancelled when a load ends as Cancelled.
                    // It is cleared here, so only the dialog that follows that cancel is
                    // dismissed.
                    if (id.Equals("TaskDialog_Could_Not_Load_Family") && Utilis.Instance.familyCancelled)
                    {
                        Utilis.Instance.familyCancelled = false;
                        e.OverrideResult(1);
                    }
                    // Dismisses the reconcile error, shows the plugin's own dialog instead, and
                    // then posts Restore Deleted Elements. Posted commands run only after this
                    // handler returns and Revit is idle again.
                    if (id.Equals("TaskDialog_Worksets_Errors"))
                    {
                        logManager.UploadDownloadSuccessEntry("Reconcile error\tDocPath");
                        e.OverrideResult(1);
                        TaskDialog td2 = new TaskDialog("Synchronize Error");
                        td2.MainInstruction = StringResources.reconcileMI;
                        td2.MainContent = StringResources.reconcileMC;
                        td2.Show();
                        uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.RestoreDeletedElements));
                    }
                    // Handled only while worksets are not being updated. With no editing request
                    // in progress, the dialog is answered with id 32 and WorksetHelper.OpenRequest
                    // runs at the next Idling event. Otherwise the dialog stays open and
                    // WorksetHelper.SaveWorksets is queued instead.
                    if (id.Equals("Dialog_Revit_WorksetEditingRequests"))
                    {
                        int id_Save = 32;

                        if ((Utilis.Instance.IsEgnyteEnabled(doc)) && (!Utilis.Instance.updatingWorksets))
                        {
                            if (!Utilis.Instance.editingRequests)
                            {
                                e.OverrideResult(id_Save);
                                // UI work is queued on Idling rather than done inside this event.
                                // Each Idling handler in this class removes itself first, so it
                                // runs once per subscription.
                                uiApp.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(OpenRequestIdlingEvent);
                            }
                            else
                            {
                                uiApp.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(SaveWorksetReminder);
                            }
                        }
                    }
                    // TaskDialog_Save_Changes_To_Local_File,
                    // TaskDialog_Close_Project_Without_Saving and TaskDialog_Editable_Elements are
                    // each answered with the second command link. The cast to
                    // TaskDialogShowingEventArgs expects these ids to arrive as task dialogs.
                    if (id.Equals("TaskDialog_Save_Changes_To_Local_File"))
                    {
                        TaskDialogShowingEventArgs args = e as TaskDialogShowingEventArgs;
                        int btnId = 1002;
                        args.OverrideResult(btnId);
                    }
                    // Answered with the third command link only when GetToken() returns an empty
                    // string.
                    if (id.Equals("TaskDialog_Local_Changes_Not_Synchronized_With_Central") && (Utilis.Instance.IsEgnyteEnabled(doc)) && (RegistryHelper.Instance.GetToken().Equals("")))
                    {
                        TaskDialogShowingEventArgs args = e as TaskDialogShowingEventArgs;
                        int btnId = 1003;
                        args.OverrideResult(btnId);
                    }
                    if (id.Equals("TaskDialog_Close_Project_Without_Saving"))
                    {
                        TaskDialogShowingEventArgs args = e as TaskDialogShowingEventArgs;
                        int btnId = 1002;
                        args.OverrideResult(btnId);
                    }
                    if (id.Equals("TaskDialog_Editable_Elements"))
                    {
                        TaskDialogShowingEventArgs args = e as TaskDialogShowingEventArgs;
                        int btnId = 1002;
                        args.OverrideResult(btnId);
                    }
                    if (id.Equals("TaskDialog_Project_Not_Saved_Recently"))
                    {
                        e.OverrideResult(1);
                    }
                    // worksetRisk is read the next time the Dialog_Revit_Partitions dialog shows.
                    // Together with postingWorkset, it sends that dialog to WorksetRiskIdling.
                    if (id.Equals("TaskDialog_Resolve_At_Risk_Worksets"))
                    {
                        Utilis.Instance.worksetRisk = true;
                        e.OverrideResult(1);
                    }
                    // The branches are checked in priority order. First, when worksetRisk and
                    // postingWorkset are both set, the dialog is dismissed and WorksetRiskIdling
                    // runs. Second, while an editing request is in progress, the dialog is left to
                    // the user. Third, when deltaError is 2, set by the undo step of
                    // DocumentChanged2, the dialog is dismissed and Idling_UnHandledElements runs.
                    // Fourth, when tempBackup is set, it is cleared and the dialog dismissed.
                    // Otherwise editingRequests is already false: the dialog is dismissed and
                    // worksets are opened, unless worksets are being updated, in which case
                    // SaveWorksets is queued.
                    if (id.Equals("Dialog_Revit_Partitions") && (Utilis.Instance.IsEgnyteEnabled(doc)))
                    {
                        if ((Utilis.Instance.worksetRisk) && (Utilis.Instance.postingWorkset))
                        {
                            uiApp.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(WorksetRiskIdling);
                            e.OverrideResult(1);
                            return;
                        }
                        else if (Utilis.Instance.editingRequests)
                        {
                            return;
                        }

                        else if (Utilis.Instance.deltaError == 2)
                        {
                            e.OverrideResult(1);
                            uiApp.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(Idling_UnHandledElements);
                            return;
                        }
                        else if (Utilis.Instance.tempBackup)
                        {
                            Utilis.Instance.tempBackup = false;
                            e.OverrideResult(1);
                            return;
                        }

                        if (!Utilis.Instance.editingRequests)
                        {
                            if (!Utilis.Instance.updatingWorksets)
                            {
                                e.OverrideResult(1);
                                uiApp.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(OpenWorksetIdlingEvent);
                            }
                            else
                            {
                                uiApp.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(SaveWorksetReminder);
                            }
                        }


                    }



                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        /// <summary>
        /// Runs once after a workset-risk dialog. It clears both flags, then asks who holds the dat
        /// lock. Only if that is the signed-in user from the registry does it relinquish everything
        /// this user owns, since RelinquishOptions(true) covers all kinds, and post the Workset
        /// command again. If someone else holds the lock, nothing more happens.
        /// </summary>
        private void WorksetRiskIdling(object sender, IdlingEventArgs e)
        {
            try
            {
                logManager.UploadDownloadSuccessEntry("On WorksetRiskIdling");
                UIApplication uiApp = sender as UIApplication;
                uiApp.Idling -= WorksetRiskIdling;
                Utilis.Instance.worksetRisk = false;
                Utilis.Instance.postingWorkset = false;
                Document doc = uiApp.ActiveUIDocument.Document;
                BasicCloudPaths cloud = BasicCloudPaths.Extract(doc.PathName);
                string username = "";
                // LockedBy fills username with the name of the dat lock's holder, which is
                // compared with the registry user name.
                new LockUnlock().LockedBy(cloud.DatFilePath, ref username);
                logManager.UploadDownloadSuccessEntry("WorksetRiskIdling locked by : " + username);
                if (username.Equals(RegistryHelper.Instance.GetUserName()))
                {
                    RelinquishOptions options = new RelinquishOptions(true);
                    TransactWithCentralOptions transactOptions = new TransactWithCentralOptions();

                    RelinquishedItems reqs = WorksharingUtils.RelinquishOwnership(doc, options, transactOptions);
                    ICollection<ElementId> relinquishedElements = reqs.GetRelinquishedElements();
                    ICollection<WorksetId> relinquishedWorksets = reqs.GetRelinquishedWorksets();

                    logManager.UploadDownloadSuccessEntry("WorksetRiskIdling posting workset");
                    uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.Workset));
                }
            }
            catch (Exception ex)
            {
                logManager.AddExceptionInLog(ex);
            }
        }

        private void SaveRequestIdlingEvent(object sender, IdlingEventArgs e)
        {
            UIApplication uiApp = sender as UIApplication;
            uiApp.Idling -= SaveRequestIdlingEvent;
            WorksetHelper.Instance.SaveRequest(uiApp);
         }

        /// <summary>
        /// One-shot Idling handler queued by DialogBoxShowing. It removes itself before calling
        /// WorksetHelper.OpenRequest. With no try block here, an exception from that call
        /// propagates to Revit.
        /// </summary>
        private void OpenRequestIdlingEvent(object sender, IdlingEventArgs e)
        {
            UIApplication uiApp = sender as UIApplication;
            uiApp.Idling -= OpenRequestIdlingEvent;
            WorksetHelper.Instance.OpenRequest(uiApp);
        }

        /// <summary>
        /// Same one-shot pattern as OpenRequestIdlingEvent, but a failure in
        /// WorksetHelper.OpenWorksets is caught and logged.
        /// </summary>
        private void OpenWorksetIdlingEvent(object sender, IdlingEventArgs e)
        {
            try
            {
                UIApplication uiApp = sender as UIApplication;
                uiApp.Idling -= OpenWorksetIdlingEvent;
                WorksetHelper.Instance.OpenWorksets(uiApp);
            }
            catch (Exception ex)
            {
                logManager.AddExceptionInLog(ex);
            }
        }

        /// <summary>
        /// One-shot Idling handler that hands the UIApplication to WorksetHelper.SaveWorksets.
        /// DialogBoxShowing queues it while worksets are being updated or an editing request is in
        /// progress.
        /// </summary>
        private void SaveWorksetReminder(object sender, IdlingEventArgs e)
        {
            UIApplication uiApp = sender as UIApplication;
            uiApp.Idling -= SaveWorksetReminder;
            WorksetHelper.Instance.SaveWorksets(uiApp);
        }

        /// <summary>
        /// Runs while Revit processes the failures of a transaction on the active document. Two
        /// kinds are handled for an enabled document while isCentralLocked is false. A message
        /// containing "You do not have permission to edit the element." sets
        /// Utilis.permissionFailure, which DocumentChanged2 reads when the rollback arrives, and
        /// restores the temporary backup of the central. An OwnedByOther failure makes Revit roll
        /// the transaction back, unless an editing request is running.
        /// </summary>
        void FailuresProcessing(object sender, Autodesk.Revit.DB.Events.FailuresProcessingEventArgs e)
        {
            try
            {
                Autodesk.Revit.ApplicationServices.Application application = sender as Autodesk.Revit.ApplicationServices.Application;
                UIApplication uiApp = new UIApplication(application);
                Document doc = null;
                if ((application != null) && (uiApp.ActiveUIDocument != null))
                    doc = uiApp.ActiveUIDocument.Document;

                if (doc != null)
                {
                    FailuresAccessor failuresAccessor = e.GetFailuresAccessor();

                    failuresAccessor.CanCommitPendingTransaction();

                    failuresAccessor.CanRollBackPendingTransaction();

                    failuresAccessor.GetTransactionName();

                    List<FailureMessageAccessor> lstFMA = new List<FailureMessageAccessor>();
                    // Error messages
                    foreach (FailureMessageAccessor fma in failuresAccessor.GetFailureMessages())
                    {
                        if (fma.GetDescriptionText().Contains("You do not have permission to edit the element.") && (Utilis.Instance.IsEgnyteEnabled(doc)) && (!Utilis.Instance.isCentralLocked))
                        {
                            Utilis.Instance.permissionFailure = true;
                            string path = BasicFileInfo.Extract(doc.PathName).CentralPath;
                            RevertChanges revert = new RevertChanges();
                            // TempRestore takes the central path from the document's file info. It
                            // is the counterpart of the TempBackUp calls made after each
                            // successful step.
                            revert.TempRestore(path);
                        }

                        // GUID of warnings:
                        fma.GetFailureDefinitionId();

                        // Find 'OwnedByOtherAdviser' type warnings.
                        if (fma.GetFailureDefinitionId() == BuiltInFailures.EditingFailures.OwnedByOther && (Utilis.Instance.IsEgnyteEnabled(doc)) && (!Utilis.Instance.isCentralLocked) && (!Utilis.Instance.editingRequests))
                        {
                            // ProceedWithRollBack drops the transaction, which DocumentChanged2
                            // then receives as TransactionRolledBack.
                            e.SetProcessingResult(FailureProcessingResult.ProceedWithRollBack);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        /// <summary>
        /// Before a family loads into an enabled document while isCentralLocked is false, this
        /// takes the remote dat lock and downloads the latest dat files. It cancels the load if
        /// either step cannot be done. executing is set before the lock loop so that
        /// DocumentChanged2 treats the load's transaction as one of the plugin's own. The
        /// lock-failure and download-failure paths clear executing again.
        /// </summary>
        void FamilyLoadingIntoDocument(object sender, Autodesk.Revit.DB.Events.FamilyLoadingIntoDocumentEventArgs e)
        {
            try
            {
                Document doc = e.Document;
                if (Utilis.Instance.IsEgnyteEnabled(doc) && !Utilis.Instance.isCentralLocked)
                {
                    BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);
                    BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);
                    LockUnlock lockUnlock = new LockUnlock();
                    EgnyteHelper egnyteHelper = new EgnyteHelper();
                    RevitHelper revitHelper = new RevitHelper();
                    LocalDate localDate = new LocalDate();
                    bool lockedworkshared = false;
                    bool downloaded = false;
                    int c_worksharing = 0;
                    string lockedByWorkshared = "";

                    Utilis.Instance.executing = true;

                    // Locked: counts up to 10 attempts, then cancels the load. OK: exits the loop.
                    // Disconnected: asks the user (Retry or Cancel), cancelling only on Cancel. Any
                    // other status repeats with no counter.
                    while (!lockedworkshared)
                    {
                        // 300 is passed to Lock as its third argument. lockedByWorkshared is used
                        // in the dialog text as the holder's name when the status is "Locked".
                        string status = lockUnlock.Lock(basicCloudPaths.DatFilePath, ref lockedByWorkshared, 300);
                        logManager.UploadDownloadSuccessEntry("FamilyLoading while checking for lock\t:\t" + status);
                        if (status.Equals("Locked"))
                        {
                            c_worksharing++;
                            logManager.UploadDownloadSuccessEntry("FamilyLoading lockstatus found locked\t:\t" + c_worksharing);
                            if (c_worksharing >= 10)
                            {
                                TaskDialog td = new TaskDialog("Central Locked");
                                td.MainInstruction = "Family Loading Failed !!!";
                                td.MainContent = "The delta files are locked by" + lockedByWorkshared;
                                td.Show();
                                Utilis.Instance.executing = false;
                                e.Cancel();
                                break;
                            }
                            logManager.UploadDownloadSuccessEntry("FamilyLoading locking attempt expired\t:\t" + c_worksharing);
                            continue;
                        }
                        else if (status.Equals("OK"))
                        {
                            // After continue the loop condition is tested again; it is now false,
                            // so the loop ends.
                            lockedworkshared = true;
                            logManager.UploadDownloadSuccessEntry("FamilyLoading Dat files Lock Successfull");
                            continue;
                        }
                        else if (status.Equals("Disconnected"))
                        {
                            logManager.UploadDownloadSuccessEntry("FamilyLoading No Internet.");
                            TaskDialogResult result = new TaskDialog("Warning!")
                            {
                                MainInstruction = StringResources.noIntMI,
                                MainContent = StringResources.noIntMC,
                                CommonButtons = TaskDialogCommonButtons.Retry | TaskDialogCommonButtons.Cancel
                            }.Show();
                            if (TaskDialogResult.Cancel == result)
                            {
                                Utilis.Instance.executing = false;
                                e.Cancel();
                                break;
                            }
                            continue;
                        }
                    }

                    if (lockedworkshared)
                    {
                        // familyLoading tells FamilyLoadedIntoDocument that this handler took the
                        // dat lock. A load that does not succeed then uploads and unlocks through
                        // UploadFamilyDataAndUnlock.
                        Utilis.Instance.familyLoading = true;
                        // Up to 10 download attempts. After 10 failures the lock is released and the
                        // load is cancelled, as when the lock cannot be had.
                        int c_download = 0;
                        while (!downloaded)
                        {
                            if (revitHelper.DownloadDatFiles(doc.PathName))
                            {
                                downloaded = true;
                                LogManager.Instance.UploadDownloadSuccessEntry("FamilyLoading Dat Files Download Successfull");
                                continue;
                            }
                            c_download++;
                            if (c_download >= 10)
                            {
                                logManager.UploadDownloadSuccessEntry("FamilyLoading Dat Files Download failed\t:\t" + c_download);
                                Utilis.Instance.familyLoading = false;
                                Utilis.Instance.executing = false;
                                lockUnlock.UnLock(basicCloudPaths.DatFilePath);
                                TaskDialog td = new TaskDialog("Family Loading");
                                td.MainInstruction = "Family Loading Failed !!!";
                                td.MainContent = "The delta files could not be downloaded. Please try again.";
                                td.Show();
                                e.Cancel();
                                break;
                            }
                        }
                        // Reached after a successful download and after the failure break alike,
                        // so localDateBefore is refreshed in both cases.
                        localDate.setLocalDate(basicLocalPaths.BackupFolderPath);
                        Utilis.Instance.localDateBefore = localDate;
                    }

                }

            }
            catch (Exception ex)
            {
                // Any unexpected exception cancels the family load and shows the exception's
                // message.
                e.Cancel();
                TaskDialog.Show("Family Loading", "Unexpedted error !! \n" + ex.Message);
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        /// <summary>
        /// Runs after a family load attempt on an enabled document. Cancelled sets familyCancelled
        /// for DialogBoxShowing. Succeeded sets familyLoaded and uploads pending dat changes
        /// through SaveResidueDatFiles, which does not unlock. Any other status, when familyLoading
        /// shows that the dat lock was taken, uploads, clears the flags and unlocks through
        /// UploadFamilyDataAndUnlock. For example, a cancelled load with familyLoading true sets
        /// familyCancelled and then goes through UploadFamilyDataAndUnlock.
        /// </summary>
        void FamilyLoadedIntoDocument(object sender, Autodesk.Revit.DB.Events.FamilyLoadedIntoDocumentEventArgs e)
        {
            try
            {
                Document doc = e.Document;
                if (Utilis.Instance.IsEgnyteEnabled(doc) && !Utilis.Instance.isCentralLocked)
                {

                    if (e.Status == RevitAPIEventStatus.Cancelled)
                    {
                        Utilis.Instance.familyCancelled = true;
                    }

                    if (e.Status == RevitAPIEventStatus.Succeeded)
                    {
                        Utilis.Instance.familyLoaded = true;
                        SaveResidueDatFiles(doc);
                    }
                    else if (Utilis.Instance.familyLoading)
                    {
                        UploadFamilyDataAndUnlock(doc);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        /// <summary>
        /// Uploads any dat changes still pending, without touching the lock. c is incremented
        /// before the upload and checked after it, so the upload runs up to 11 times: on the 11th
        /// pass c is 11, the upload is tried, and then the loop breaks. Each attempt's result is
        /// logged, and the element list is refreshed at the end whatever the outcome.
        /// </summary>
        void SaveResidueDatFiles(Document doc)
        {
            try
            {
                logManager.UploadDownloadSuccessEntry("SaveRecedueDatFiles");
                BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);
                BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);
                bool uploaded = false;
                int c = 0;
                LocalDate localDate = new LocalDate();
                localDate.setLocalDate(basicLocalPaths.BackupFolderPath);
                Utilis.Instance.localDateBefore = localDate;

                while (!uploaded)
                {
                    c++;
                    uploaded = revitHelper.DatFilesUpload(doc.PathName);
                    logManager.UploadDownloadSuccessEntry("On SaveRecedueDatFiles\t:\tisUploaded\t" + uploaded);
                    if (c > 10)
                        break;
                    continue;
                }

                if (uploaded)
                {
                    LogManager.Instance.UploadDownloadSuccessEntry("On SaveRecedueDatFiles Dat Files Upload Successfull");
                }

                revitHelper.ListElements(doc);
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }

        }

        /// <summary>
        /// Ends a family load that took the dat lock. It clears every transaction flag first, so
        /// later DocumentChanged2 events find no work in progress. It then uploads the dat changes
        /// with up to 11 tries, counted as in SaveResidueDatFiles, and only after a successful
        /// upload unlocks the dat file with up to 10 tries. If every unlock fails, a warning is
        /// shown; if the upload never succeeds, the dat lock stays held and only a log entry
        /// records it.
        /// </summary>
        void UploadFamilyDataAndUnlock(Document doc)
        {
            try
            {
                Utilis.Instance.familyLoading = false;
                Utilis.Instance.familyLoaded = false;
                Utilis.Instance.executing = false;
                Utilis.Instance.undo = false;
                Utilis.Instance.redo = false;
                Utilis.Instance.deltaError = 0;
                Utilis.Instance.lockedInUpdater = false;
                Utilis.Instance.transactionCommitted = false;
                BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);
                BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);
                LocalDate localDate = new LocalDate();
                localDate.setLocalDate(basicLocalPaths.BackupFolderPath);
                Utilis.Instance.localDateBefore = localDate;
                bool uploaded = false;
                bool unlocked = false;

                int c = 0;
                int c_unlock = 0;

                while (!uploaded)
                {
                    c++;
                    uploaded = revitHelper.DatFilesUpload(doc.PathName);

                    logManager.UploadDownloadSuccessEntry("On Uploading Fmaily Data\t:\tisUploaded\t" + uploaded);
                    if (c > 10)
                        break;
                    continue;
                }

                if (uploaded)
                {
                    Utilis.Instance.deltaError = 0;
                    RevitPlugin.Utility.LogManager.Instance.UploadDownloadSuccessEntry("On Uploading Fmaily Data Dat Files Upload Successfull");
                    // c_unlock counts every attempt; on the 10th failed unlock the warning appears
                    // and the loop ends.
                    while (!unlocked)
                    {
                        c_unlock++;

                        if (lockUnlock.UnLock(basicCloudPaths.DatFilePath))
                        {
                            unlocked = true;
                            logManager.UploadDownloadSuccessEntry("On Uploading Fmaily Data Dat Files unlock Successfull");
                            continue;
                        }
                        else if (c_unlock >= 10)
                        {
                            TaskDialog.Show("Warning", StringResources.dltNtUnlcd);
                            logManager.UploadDownloadSuccessEntry("On Uploading Fmaily Data not unlocked counter\t" + c_unlock);
                            break;
                        }
                    }
                }

                revitHelper.ListElements(doc);
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Family Loading", "Unexpedted error !! \n" + ex.Message);
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        /// <summary>
        /// Central state machine for the plugin's own edits, driven by the flags in Utilis. It acts
        /// only on an enabled document while isCentralLocked is false and no sync or reload has set
        /// isSynchronizing, so changes made by those operations are ignored. The undo operation
        /// type selects a branch, and after any branch localDateBefore is refreshed from the backup
        /// folder. On an exception every transaction flag is reset for an enabled document.
        /// </summary>
        void DocumentChanged2(object sender, DocumentChangedEventArgs e)
        {

            Document doc = e.GetDocument();

            try
            {
                var datafrom = e.GetTransactionNames();
                if ((Utilis.Instance.IsEgnyteEnabled(doc)) && (!Utilis.Instance.isCentralLocked) && (!Utilis.Instance.isSynchronizing))
                {
                    logManager.WriteMessage("DocumentChanged2");
                    UIApplication uiApp = new UIApplication(doc.Application);
                    BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);
                    BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);
                    UndoOperation operation;
                    operation = e.Operation;


                    // Handles a rolled-back transaction while executing is set. After a permission
                    // failure, the dat files are downloaded, the lock is released and a workset
                    // restore is queued. When lockedInUpdater is set and deltaError is 1, the dat
                    // files are downloaded up to 10 times, the lock is released after the first
                    // success, and the restore is queued. With lockedInUpdater set and any other
                    // deltaError, the changes are uploaded and unlocked.
                    if (operation == UndoOperation.TransactionRolledBack && Utilis.Instance.executing)
                    {
                        logManager.WriteMessage("DocumentChanged2   :   TransactionRolledBack   :   " + Utilis.Instance.executing);
                        if (Utilis.Instance.permissionFailure)
                        {
                            Utilis.Instance.permissionFailure = false;
                            // On a permission failure the dat files are downloaded once and the
                            // dat lock released. The workset restore waits for the next Idling
                            // event.
                            revitHelper.DownloadDatFiles(doc.PathName);
                            lockUnlock.UnLock(basicCloudPaths.DatFilePath);

                            uiApp.Idling += new EventHandler<IdlingEventArgs>(Idling_OpenWorksetToRestore);
                        }
                        else if (Utilis.Instance.lockedInUpdater)
                        {
                            logManager.WriteMessage("DocumentChanged2   :   TransactionRolledBack   lockedinupdater " + Utilis.Instance.lockedInUpdater);
                            if (Utilis.Instance.deltaError == 1)
                            {
                                // c1 counts attempts, so there are at most 10 downloads. The
                                // unlock happens only on a successful download, so after 10
                                // failures the dat lock stays held.
                                int c1 = 0;
                                while (c1 < 10)
                                {
                                    c1++;
                                    if (revitHelper.DownloadDatFiles(doc.PathName))
                                    {
                                        lockUnlock.UnLock(basicCloudPaths.DatFilePath);
                                        break;
                                    }
                                }

                                uiApp.Idling += new EventHandler<IdlingEventArgs>(Idling_OpenWorksetToRestore);
                            }
                            else
                            {
                                UploadAndUnlock(doc);
                            }
                        }
                        // Reset after either rolled-back case and when neither applies, so a
                        // rollback always ends the sequence.
                        Utilis.Instance.executing = false;
                        Utilis.Instance.undo = false;
                        Utilis.Instance.redo = false;
                        Utilis.Instance.deltaError = 0;
                        Utilis.Instance.lockedInUpdater = false;
                        Utilis.Instance.transactionCommitted = false;
                        Utilis.Instance.familyLoaded = false;
                        Utilis.Instance.familyLoading = false;
                    }
                    else if (operation == UndoOperation.TransactionCommitted && !Utilis.Instance.transactionCommitted && (Utilis.Instance.executing))
                    {
                        // Setting transactionCommitted at once makes this branch run only for the
                        // first commit of an operation. Later commits are skipped until a flag
                        // reset clears it.
                        Utilis.Instance.transactionCommitted = true;
                        logManager.WriteMessage("DocumentChanged2   :   TransactionCommitted   executing    " + Utilis.Instance.executing);

                        // deltaError 1 starts a recovery spread over several events.
                        // Idling_PostUndoCommand posts Undo and sets undo. The TransactionUndone
                        // branch then downloads dat files when lockedInUpdater is set, posts
                        // Workset and sets deltaError to 2. DialogBoxShowing next sends the
                        // Dialog_Revit_Partitions dialog to Idling_UnHandledElements, which checks
                        // the elements out and posts Redo with redo set. Finally the
                        // TransactionRedone branch uploads and unlocks.
                        if (Utilis.Instance.deltaError == 1)
                        {
                            logManager.WriteMessage("DocumentChanged2   :   TransactionCommitted    :   " + Utilis.Instance.deltaError);
                            uiApp.Idling += new EventHandler<IdlingEventArgs>(Idling_PostUndoCommand);
                        }
                        else if (Utilis.Instance.executing)
                        {
                            // Without a delta error, the committed changes go straight to
                            // UploadAndUnlock.
                            UploadAndUnlock(doc);
                        }
                        else if (Utilis.Instance.familyLoading && Utilis.Instance.familyLoaded)
                        {
                            logManager.WriteMessage("DocumentChanged2   :   TransactionCommitted:   family " + Utilis.Instance.familyLoading + "  " + Utilis.Instance.familyLoaded);
                            UploadFamilyDataAndUnlock(e.GetDocument());
                        }
                        else if (Utilis.Instance.familyLoading || Utilis.Instance.familyLoaded)
                        {
                            logManager.WriteMessage("DocumentChanged2   :   TransactionCommitted:   family " + Utilis.Instance.familyLoading + "  " + Utilis.Instance.familyLoaded);
                            Utilis.Instance.executing = false;
                            Utilis.Instance.undo = false;
                            Utilis.Instance.redo = false;
                            Utilis.Instance.deltaError = 0;
                            Utilis.Instance.lockedInUpdater = false;
                            Utilis.Instance.transactionCommitted = false;
                            Utilis.Instance.familyLoaded = false;
                            Utilis.Instance.familyLoading = false;
                        }
                    }
                    else if (operation == UndoOperation.TransactionRedone && Utilis.Instance.executing)
                    {
                        // The Redo posted by Idling_UnHandledElements ends here: with redo set,
                        // the redone changes are uploaded and the lock released.
                        logManager.WriteMessage("DocumentChanged2   :   TransactionRedone    redo :" + Utilis.Instance.redo);
                        if (Utilis.Instance.redo)
                        {
                            UploadAndUnlock(doc);
                        }
                    }
                    else if (operation == UndoOperation.TransactionUndone && Utilis.Instance.executing)
                    {
                        // The Undo posted by Idling_PostUndoCommand arrives here. When
                        // lockedInUpdater is set, dat files are downloaded up to 10 times. The
                        // Workset command is then posted with postingWorkset set and deltaError
                        // set to 2, which DialogBoxShowing uses to send the dialog to
                        // Idling_UnHandledElements.
                        logManager.WriteMessage("DocumentChanged2   :   TransactionUndone    undo : " + Utilis.Instance.undo);
                        if (Utilis.Instance.undo)
                        {
                            int c1 = 0;
                            if (Utilis.Instance.lockedInUpdater)
                            {
                                while (c1 < 10)
                                {
                                    c1++;
                                    // StartDeltaDnldTime runs before every attempt, and
                                    // StopDeltaDnldTime runs only after the successful one.
                                    TimeLogger.StartDeltaDnldTime();
                                    if (revitHelper.DownloadDatFiles(doc.PathName))
                                    {
                                        TimeLogger.StopDeltaDnldTime(basicLocalPaths.DatFilePath);
                                        break;
                                    }
                                }
                            }
                            Utilis.Instance.undo = false;
                            uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.Workset));
                            Utilis.Instance.postingWorkset = true;
                            logManager.WriteMessage("PostableCommand.Workset");
                            Utilis.Instance.deltaError = 2;
                        }
                    }
                    else if (Utilis.Instance.executing || Utilis.Instance.undo || Utilis.Instance.redo || Utilis.Instance.deltaError > 0 || Utilis.Instance.lockedInUpdater || Utilis.Instance.transactionCommitted || Utilis.Instance.familyLoaded || Utilis.Instance.familyLoading)
                    {
                        // Reached by any other operation while some flag is still set, for example
                        // a commit that arrives after executing was cleared but undo is still set.
                        // Every flag is reset. Then, if the dat lock is held by the signed-in user
                        // from the registry, pending changes are uploaded and the lock released.
                        Utilis.Instance.executing = false;
                        Utilis.Instance.undo = false;
                        Utilis.Instance.redo = false;
                        Utilis.Instance.deltaError = 0;
                        Utilis.Instance.lockedInUpdater = false;
                        Utilis.Instance.transactionCommitted = false;
                        Utilis.Instance.familyLoaded = false;
                        Utilis.Instance.familyLoading = false;
                        string lockedBy = "";
                        lockUnlock.LockedBy(basicCloudPaths.DatFilePath, ref lockedBy);
                        if (lockedBy.Equals(RegistryHelper.Instance.GetUserName()))
                        {
                            UploadAndUnlock(doc);
                        }
                    }

                    // Runs after every branch above, including ones that changed nothing.
                    LocalDate localDate = new LocalDate();
                    localDate.setLocalDate(basicLocalPaths.BackupFolderPath);
                    Utilis.Instance.localDateBefore = localDate;

                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                if (Utilis.Instance.IsEgnyteEnabled(doc))
                {
                    Utilis.Instance.executing = false;
                    Utilis.Instance.undo = false;
                    Utilis.Instance.redo = false;
                    Utilis.Instance.deltaError = 0;
                    Utilis.Instance.lockedInUpdater = false;
                    Utilis.Instance.transactionCommitted = false;
                    Utilis.Instance.familyLoaded = false;
                    Utilis.Instance.familyLoading = false;
                }
            }
        }

        /// <summary>
        /// One-shot Idling handler. If an edit is still marked executing, it sets tempBackup and
        /// posts the Workset command with postingWorkset set. DialogBoxShowing then sees
        /// tempBackup, clears it and dismisses the resulting Dialog_Revit_Partitions dialog. On
        /// failure the transaction flags are reset and the error is logged.
        /// </summary>
        private void Idling_OpenWorksetToRestore(object sender, IdlingEventArgs e)
        {
            try
            {
                UIApplication uiApp = sender as UIApplication;
                uiApp.Idling -= Idling_OpenWorksetToRestore;
                logManager.WriteMessage("Idling_OpenWorksetToRestore    Executing   " + Utilis.Instance.executing);
                if (Utilis.Instance.executing)
                {
                    Utilis.Instance.tempBackup = true;
                    uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.Workset));
                    Utilis.Instance.postingWorkset = true;
                    logManager.WriteMessage("PostableCommand.Workset");
                }
            }
            catch (Exception ex)
            {
                Utilis.Instance.executing = false;
                Utilis.Instance.undo = false;
                Utilis.Instance.redo = false;
                Utilis.Instance.deltaError = 0;
                Utilis.Instance.lockedInUpdater = false;
                Utilis.Instance.transactionCommitted = false;
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        /// <summary>
        /// Finishes one of the plugin's edits. It resets every transaction flag, refreshes
        /// localDateBefore, takes a temporary backup of the central, uploads the dat changes and
        /// releases the dat lock. Uploads are tried up to 11 times, because c is checked after each
        /// attempt and the loop breaks once c exceeds 10. Unlocks are tried up to 10 times, with a
        /// warning if all fail. A failed upload leaves the lock held. An exception resets the flags
        /// and is logged.
        /// </summary>
        private void UploadAndUnlock(Document doc)
        {
            try
            {
                logManager.WriteMessage("UploadAndUnlock");
                Utilis.Instance.executing = false;
                Utilis.Instance.undo = false;
                Utilis.Instance.redo = false;
                Utilis.Instance.deltaError = 0;
                Utilis.Instance.lockedInUpdater = false;
                Utilis.Instance.transactionCommitted = false;
                Utilis.Instance.familyLoaded = false;
                Utilis.Instance.familyLoading = false;
                BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);
                BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);
                LocalDate localDate = new LocalDate();
                localDate.setLocalDate(basicLocalPaths.BackupFolderPath);
                Utilis.Instance.localDateBefore = localDate;

                RevertChanges revert = new RevertChanges();
                revert.TempBackUp(basicLocalPaths.CentralFilePath);

                bool uploaded = false;
                bool unlocked = false;

                int c = 0;
                int c_unlock = 0;

                while (!uploaded)
                {
                    // StartDeltaUpldTime runs before every attempt. StopDeltaUpldTime runs once
                    // after the loop, and only when an upload succeeded.
                    TimeLogger.StartDeltaUpldTime();
                    c++;
                    uploaded = revitHelper.DatFilesUpload(doc.PathName);

                    if (c > 10)
                        break;
                    continue;
                }

                if (uploaded)
                {
                    TimeLogger.StopDeltaUpldTime(basicLocalPaths.DatFilePath);
                    logManager.WriteMessage("UploadAndUnlock : Uploaded");
                    Utilis.Instance.deltaError = 0;
                    while (!unlocked)
                    {
                        c_unlock++;
                        TimeLogger.StartUnlockTime();

                        if (lockUnlock.UnLock(basicCloudPaths.DatFilePath))
                        {
                            TimeLogger.StopUnlockTime();
                            unlocked = true;
                            logManager.WriteMessage("UploadAndUnlock : unlocked");
                            continue;
                        }
                        else if (c_unlock >= 10)
                        {
                            TaskDialog.Show("Warning", StringResources.dltNtUnlcd);
                            break;
                        }
                    }
                }

                revitHelper.ListElements(doc);
            }
            catch (Exception ex)
            {
                Utilis.Instance.executing = false;
                Utilis.Instance.undo = false;
                Utilis.Instance.redo = false;
                Utilis.Instance.deltaError = 0;
                Utilis.Instance.lockedInUpdater = false;
                Utilis.Instance.transactionCommitted = false;
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        private void DownloadAndUnlock(UIApplication uiApp)
        {
            try
            {
                Document doc = uiApp.ActiveUIDocument.Document;
                logManager.WriteMessage("UploadAndUnlock");
                Utilis.Instance.executing = false;
                Utilis.Instance.undo = false;
                Utilis.Instance.redo = false;
                Utilis.Instance.deltaError = 0;
                Utilis.Instance.lockedInUpdater = false;
                Utilis.Instance.transactionCommitted = false;
                Utilis.Instance.familyLoaded = false;
                Utilis.Instance.familyLoading = false;
                BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);
                BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);

                bool downloaded = false;
                bool unlocked = false;

                int c = 0;
                int c_unlock = 0;

                while (!downloaded)
                {
                    c++;
                    downloaded = revitHelper.DownloadDatFiles(doc.PathName);

                    if (c > 10)
                        break;
                    continue;
                }

                if (downloaded)
                {
                    uiApp.Idling += new EventHandler<IdlingEventArgs>(Idling_OpenWorksetToRestore);
                    logManager.WriteMessage("UploadAndUnlock : Uploaded");
                    Utilis.Instance.deltaError = 0;
                    while (!unlocked)
                    {
                        c_unlock++;
                        if (lockUnlock.UnLock(basicCloudPaths.DatFilePath))
                        {
                            unlocked = true;
                            logManager.WriteMessage("UploadAndUnlock : unlocked");
                            continue;
                        }
                        else if (c_unlock >= 10)
                        {
                            TaskDialog.Show("Warning", StringResources.dltNtUnlcd);
                            break;
                        }
                    }
                }

                LocalDate localDate = new LocalDate();
                localDate.setLocalDate(basicLocalPaths.BackupFolderPath);
                Utilis.Instance.localDateBefore = localDate;

                RevertChanges revert = new RevertChanges();
                revert.TempBackUp(basicLocalPaths.CentralFilePath);

                revitHelper.ListElements(doc);
            }
            catch (Exception ex)
            {
                Utilis.Instance.executing = false;
                Utilis.Instance.undo = false;
                Utilis.Instance.redo = false;
                Utilis.Instance.deltaError = 0;
                Utilis.Instance.lockedInUpdater = false;
                Utilis.Instance.transactionCommitted = false;
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        private void Idling_PostWorksetRedoCommand(object sender, IdlingEventArgs e)
        {
            try
            {
                UIApplication uiApp = sender as UIApplication;
                uiApp.Idling -= Idling_PostWorksetRedoCommand;
                logManager.WriteMessage("Idling_PostWorksetRedoCommand  Executing   " + Utilis.Instance.executing);
                if ((Utilis.Instance.executing))
                {
                    uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.Workset));
                    Utilis.Instance.postingWorkset = true;
                    logManager.WriteMessage("PostableCommand.Workset");
                    Utilis.Instance.deltaError = 2;
                }
            }
            catch (Exception ex)
            {
                Utilis.Instance.executing = false;
                Utilis.Instance.undo = false;
                Utilis.Instance.redo = false;
                Utilis.Instance.deltaError = 0;
                Utilis.Instance.lockedInUpdater = false;
                Utilis.Instance.transactionCommitted = false;
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        /// <summary>
        /// One-shot Idling handler queued by DocumentChanged2 when a commit carries deltaError 1.
        /// It posts Undo and only then sets undo. That order works because a posted command runs
        /// only after this handler returns, so the TransactionUndone event already sees undo as
        /// true. Nothing is posted if executing was cleared in the meantime.
        /// </summary>
        private void Idling_PostUndoCommand(object sender, IdlingEventArgs e)
        {
            try
            {
                UIApplication uiApp = sender as UIApplication;
                uiApp.Idling -= Idling_PostUndoCommand;
                logManager.WriteMessage("Idling_PostUndoCommand     Executing   " + Utilis.Instance.executing);
                if (Utilis.Instance.executing)
                {
                    uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.Undo));
                    logManager.WriteMessage("PostableCommand.Undo");
                    Utilis.Instance.undo = true;
                }
            }
            catch (Exception ex)
            {
                Utilis.Instance.executing = false;
                Utilis.Instance.undo = false;
                Utilis.Instance.redo = false;
                Utilis.Instance.deltaError = 0;
                Utilis.Instance.lockedInUpdater = false;
                Utilis.Instance.transactionCommitted = false;
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        /// <summary>
        /// Queued by DialogBoxShowing when deltaError is 2. It keeps the ids in
        /// Updater.unhandledElements that still exist in the document, then checks each one's
        /// worksharing owner. If no owner blocks, the elements are checked out, Redo is posted with
        /// redo and executing set, and a backup and a date snapshot are taken. A blocked or failed
        /// checkout instead uploads and unlocks through UploadAndUnlock. For example, three stored
        /// ids of which one was deleted give a checkOut list of two.
        /// </summary>
        private void Idling_UnHandledElements(object sender, IdlingEventArgs e)
        {
            try
            {
                logManager.WriteMessage("Idling_UnHandledElements");
                UIApplication uiApp = sender as UIApplication;
                uiApp.Idling -= Idling_UnHandledElements;
                Document doc = uiApp.ActiveUIDocument.Document;
                if (Utilis.Instance.IsEgnyteEnabled(doc))
                {
                    Utilis.Instance.deltaError = 0;
                    Utilis.Instance.undo = false;
                    BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);
                    BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);
                    ICollection<ElementId> checkOut;
                    bool checkoutBlocked = false;
                    checkOut = new List<ElementId>();
                    foreach (var item in Updater.unhandledElements)
                    {
                        if (doc.GetElement(item) != null)
                        {
                            checkOut.Add(item);
                        }
                    }


                    foreach (var item in checkOut)
                    {
                        // GetWorksharingTooltipInfo gives the owner as the document currently
                        // knows it; an element owned by nobody or by this user passes.
                        string owner = WorksharingUtils.GetWorksharingTooltipInfo(doc, item).Owner;
                        WorksetId worksetId = doc.GetWorksetId(item);
                        Workset workset = doc.GetWorksetTable().GetWorkset(worksetId);
                        // Utilis.userName is the Revit user name stored when a document opened.
                        // The first owner that is someone else stops the loop with a message
                        // naming that owner.
                        if (owner != "" && owner != Utilis.Instance.userName)
                        {
                            TaskDialog.Show("Revit", "Can't edit the element until " + owner + " resaves the element to central and relinquishes it and you Reload Latest.");
                            checkoutBlocked = true;
                            break;
                        }
                    }
                    if (!checkoutBlocked)
                    {
                        try
                        {
                            // CheckoutElements contacts the central model. If it throws, the
                            // failure is logged and handled like a blocked checkout.
                            WorksharingUtils.CheckoutElements(doc, checkOut);
                            uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.Redo));
                            Utilis.Instance.redo = true;
                            RevertChanges revert = new RevertChanges();
                            revert.TempBackUp(basicLocalPaths.CentralFilePath);
                            Utilis.Instance.executing = true;
                            LocalDate localDate = new LocalDate();
                            localDate.setLocalDate(basicLocalPaths.BackupFolderPath);
                            Utilis.Instance.localDateBefore = localDate;
                        }
                        catch (Exception ex)
                        {
                            logManager.AddExceptionInLog(ex);
                            checkoutBlocked = true;
                        }
                    }
                    if (checkoutBlocked)
                    {
                        UploadAndUnlock(doc);
                    }
                }
            }
            catch (Exception ex)
            {
                Utilis.Instance.executing = false;
                Utilis.Instance.undo = false;
                Utilis.Instance.redo = false;
                Utilis.Instance.deltaError = 0;
                Utilis.Instance.lockedInUpdater = false;
                Utilis.Instance.transactionCommitted = false;
                Utilis.Instance.familyLoaded = false;
                Utilis.Instance.familyLoading = false;
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        /// <summary>
        /// Guards Revit's Synchronize with Central for enabled documents. When
        /// Utilis.isCentralLocked is set, the sync proceeds with only isSynchronizing set.
        /// Otherwise the sync is cancelled if no token is stored, there is no connection, a sync is
        /// already running, or links are still uploading. Next the central is locked remotely and
        /// downloaded if the server copy changed, the dat files are locked and downloaded, and the
        /// links are downloaded and reloaded. A file that fails IsEgnyteEnabled but passes
        /// IsEgnyteEnabledDoubleCheck has its sync cancelled with a warning.
        /// </summary>
        void DocumentSynchronizingWithCentral(object sender, DocumentSynchronizingWithCentralEventArgs e)
        {
            try
            {
                // With isCentralLocked set, no remote locking happens here. isSynchronizing is set
                // so that the post-event handler takes its upload path.
                if (Utilis.Instance.isCentralLocked)
                {
                    Utilis.Instance.isSynchronizing = true;
                    return;
                }
                if (Utilis.Instance.IsEgnyteEnabled(e.Document))
                {
                    if (RegistryHelper.Instance.GetToken().Equals(""))
                    {
                        LogManager.Instance.UploadDownloadSuccessEntry("Syncgronizing\t:\tNot signed in.");
                        TaskDialog td = new TaskDialog(StringResources.synchronizing);
                        td.MainInstruction = StringResources.syncFail;
                        td.MainContent = StringResources.syncLoginMC;
                        td.TitleAutoPrefix = false;
                        td.Show();
                        e.Cancel();
                        return;

                    }

                    if (!NetworkHelper.TestInternet())
                    {
                        TaskDialog td = new TaskDialog(StringResources.syncFailed);
                        td.MainInstruction = StringResources.noInternetMi;
                        td.MainContent = StringResources.syncFailNoInternet;
                        td.TitleAutoPrefix = false;
                        td.Show();
                        e.Cancel();
                        return;
                    }

                    // A second sync while isSynchronizing is still set is cancelled without a
                    // message.
                    if (Utilis.Instance.isSynchronizing)
                    {
                        e.Cancel(); return;
                    }
                    // DocumentSynchronizedWithCentral sets uploadingLinks before its background
                    // link upload; a sync requested while it is set is refused.
                    if (Utilis.Instance.uploadingLinks)
                    {
                        TaskDialog td1 = new TaskDialog(StringResources.synchronizing);
                        td1.MainInstruction = StringResources.uploadingLinksMI;
                        td1.MainContent = StringResources.uploadingLinksMC;
                        td1.Show();
                        e.Cancel();
                        return;
                    }

                    LogManager.Instance.UploadDownloadSuccessEntry("DocumentSynchronizingWithCentral");

                    Document doc = e.Document;
                    BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);
                    BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);

                    RevitHelper revitHelper = new RevitHelper();
                    LocalDate localDate = new LocalDate();

                    bool centralCurrent = false;

                    string lockedBy = "";

                    // get download info
                    DownloadInfo downloadInfo = DownloadInfo.getDownloadInfo();
                    // The info file holds a JSON DownloadInfo, which ReloadLatestReplacement also
                    // rewrites through JsonHelper.WriteDownloadInfo. It supplies the server path,
                    // the file name and the LastModified value compared below. A missing or
                    // unreadable file throws into the catch, which cancels the sync.
                    downloadInfo = JsonConvert.DeserializeObject<DownloadInfo>(File.ReadAllText(basicLocalPaths.InfoFilePath));

                    // lock central file
                    string status = lockUnlock.LockWithData(basicCloudPaths.CentralFilePath, ref lockedBy, 7200);

                    // LockWithData returns "Locked" when someone else holds the lock, and lockedBy
                    // then names them. It returns "Disconnected" on a network failure and "OK" on
                    // success; 7200 is passed as its third argument. Both non-OK results cancel
                    // the sync and skip the OK branch.
                    if (status.Equals("Locked"))
                    {
                        e.Cancel();
                        TaskDialog td = new TaskDialog(StringResources.synchronizing);
                        td.MainInstruction = StringResources.centralLocked;
                        td.MainContent = "Central Model is locked by " + lockedBy;
                        td.Show();
                    }
                    else if (status.Equals("Disconnected"))
                    {
                        egnyteHelper.ShowTaskDialog(StringResources.syncFailed, StringResources.noInternetMi, StringResources.noInternetMc);
                        Utilis.Instance.isSynchronizing = false;
                        e.Cancel();
                        logManager.UploadDownloadSuccessEntry("On Synchronizing Synchronization Failed Network Error.");
                    }

                    if (status.Equals("OK"))
                    {
                        Utilis.Instance.lockedCentralPath = basicCloudPaths.CentralFilePath;
                        Utilis.Instance.isSynchronizing = true;

                        // The central is downloaded only when the server copy changed since the
                        // recorded download. centralCurrent means "the local central is current".
                        if (!lockUnlock.LastModified(downloadInfo.ServerPath).Equals(downloadInfo.LastModified))
                        {


                            // A failed download cancels the sync, releases the central lock
                            // straight away and clears lockedCentralPath.
                            if (egnyteHelper.DownloadFiles(downloadInfo.FileName, downloadInfo.ServerPath))
                                centralCurrent = true;
                            else
                            {
                                e.Cancel();
                                lockUnlock.UnLock(basicCloudPaths.CentralFilePath);
                                Utilis.Instance.lockedCentralPath = "";
                                egnyteHelper.ShowTaskDialog(StringResources.syncFail, StringResources.cntrlNtDnldMI, StringResources.cntrlNtDnldMC);
                                Utilis.Instance.isSynchronizing = false;
                                logManager.UploadDownloadSuccessEntry("Central file download failed. Synchronization unsuccessfull");
                            }
                        }
                        else
                            centralCurrent = true;

                        if (centralCurrent)
                        {
                            bool datalock = false;

                            int c = 0;

                            // Up to 10 attempts to lock the change data. On the 11th pass the sync
                            // is cancelled, with the central lock still recorded in lockedCentralPath.
                            while (!datalock)
                            {
                                c++;
                                if (c > 10)
                                {
                                    TaskDialog td = new TaskDialog("Synchronising");
                                    td.MainInstruction = StringResources.centralBusy;
                                    td.MainContent = "Delta files are locked by " + lockedBy;
                                    td.Show();
                                    Utilis.Instance.isSynchronizing = false;
                                    e.Cancel();
                                    logManager.UploadDownloadSuccessEntry("On Synchronizing Synchronization Failed File locked");
                                    break;
                                }
                                // lockedBy is reset before each attempt, so the dialog shown after
                                // the 10th failure names the holder reported by the last attempt.
                                lockedBy = "";
                                datalock = lockUnlock.LockWithData(basicCloudPaths.DatFilePath, ref lockedBy, 3600).Equals("OK");
                            }

                            // All transaction flags are reset before the download, so no
                            // unfinished edit sequence in DocumentChanged2 carries over into the
                            // sync.
                            if (datalock)
                            {
                                Utilis.Instance.executing = false;
                                Utilis.Instance.undo = false;
                                Utilis.Instance.redo = false;
                                Utilis.Instance.deltaError = 0;
                                Utilis.Instance.lockedInUpdater = false;
                                Utilis.Instance.transactionCommitted = false;
                                Utilis.Instance.familyLoaded = false;
                                Utilis.Instance.familyLoading = false;
                                // lockedCentralPath and lockedDatPath record what to release if Revit
                                // later reports this sync as failed or cancelled.
                                Utilis.Instance.lockedDatPath = basicCloudPaths.DatFilePath;
                                LogManager.Instance.UploadDownloadSuccessEntry("On Synchronizing Dat Files lock successfull");

                                // If the dat download fails, the recorded lock paths are cleared
                                // and the sync is cancelled. When Revit reports the sync as Failed
                                // or Cancelled, DocumentSynchronizedWithCentral still calls
                                // UnlockIfLocked on both cloud paths, even with the recorded paths
                                // cleared.
                                if (!revitHelper.DownloadDatFiles(doc.PathName))
                                {
                                    if (Utilis.Instance.isCentralLocked)
                                    {
                                        lockUnlock.UnLock(basicCloudPaths.CentralFilePath);
                                        lockUnlock.UnLock(basicCloudPaths.DatFilePath);
                                    }
                                    Utilis.Instance.lockedCentralPath = "";
                                    Utilis.Instance.lockedDatPath = "";
                                    egnyteHelper.ShowTaskDialog(StringResources.syncFailed, StringResources.cntrlNtDnldMI, StringResources.cntrlNtDnldMCd);
                                    e.Cancel();
                                    logManager.UploadDownloadSuccessEntry("Dat files download failed. Synchronization unsuccessfull");
                                }
                                else
                                {
                                    // Flags are cleared again after a successful download and
                                    // isSynchronizing is set, so DocumentChanged2 ignores the
                                    // changes made by the coming sync and the link reload.
                                    Utilis.Instance.deltaError = 0;
                                    Utilis.Instance.executing = false;
                                    Utilis.Instance.familyLoading = false;
                                    Utilis.Instance.familyLoaded = false;
                                    Utilis.Instance.transactionCommitted = false;
                                    Utilis.Instance.isSynchronizing = true;

                                    // The link folder is created first so that the links can be
                                    // downloaded into it and reloaded from it.
                                    if (!Directory.Exists(basicLocalPaths.LinkFolderPath))
                                        Directory.CreateDirectory(basicLocalPaths.LinkFolderPath);

                                    // upload/download the links
                                    XrefUploader xRefUpload = new XrefUploader(basicLocalPaths, basicCloudPaths, new List<string>());
                                    xRefUpload.DownloadLinks();
                                    
                                    // The XrefUploader above gets an empty list; only
                                    // DownloadLinks is called on it.
                                    XrefHelper xrefHelper = new XrefHelper(doc);
                                    xrefHelper.ReloadLinks(basicLocalPaths.LinkFolderPath);
                                }
                            }
                        }
                    }

                }
                else if (Utilis.Instance.IsEgnyteEnabledDoubleCheck(e.Document.PathName) && !Utilis.Instance.isCentralLocked)
                {
                    // Reached when IsEgnyteEnabled is false but IsEgnyteEnabledDoubleCheck, given
                    // only the path, returns true and isCentralLocked is false. The sync is
                    // cancelled with a warning.
                    TaskDialog td = new TaskDialog(StringResources.warningMessage);

                    td.MainInstruction = StringResources.syncWarning;
                    td.MainContent = StringResources.doubleCheckSyncWarning;
                    td.Show();
                    e.Cancel();
                }
            }
            catch (Exception ex)
            {
                // Any exception cancels the sync, clears isSynchronizing and shows a failure
                // dialog.
                LogManager.Instance.AddExceptionInLog(ex);
                Utilis.Instance.isSynchronizing = false;
                TaskDialog td = new TaskDialog(StringResources.synchronizing);
                td.MainInstruction = StringResources.syncFailed;
                td.MainContent = StringResources.syncException;
                td.Show();
                e.Cancel();
            }
        }

        /// <summary>
        /// Completes a sync for enabled documents. Without a connection it warns, clears
        /// isSynchronizing and returns, leaving the remote locks in place. After a successful sync,
        /// it uploads the dat changes and releases the dat lock, then zips and uploads the central
        /// and reloads the links. If no link changed, it releases the central lock. After a failed
        /// or cancelled sync, it releases every recorded lock and any remaining lock on the central
        /// and dat files.
        /// </summary>
        void DocumentSynchronizedWithCentral(object sender, DocumentSynchronizedWithCentralEventArgs e)
        {
            try
            {
                if (Utilis.Instance.IsEgnyteEnabled(e.Document))
                {
                    if (!NetworkHelper.TestInternet())
                    {
                        TaskDialog.Show(StringResources.noInternetMi, StringResources.syncUploadFailNetError);
                        LogManager.Instance.UploadDownloadSuccessEntry("Unable to upload the file after synchronization. Please check your internet connection and synchronize again.");
                        Utilis.Instance.isSynchronizing = false;
                        return;
                    }
                    // Uploads happen only when the sync succeeded and the pre-event set
                    // isSynchronizing.
                    if (e.Status == RevitAPIEventStatus.Succeeded && (Utilis.Instance.isSynchronizing))
                    {
                        logManager.UploadDownloadSuccessEntry("On Synchronized  " + e.Status);
                        Document doc = e.Document;
                        BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);
                        BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);

                        RevitHelper revitHelper = new RevitHelper();
                        LocalDate localDate = new LocalDate();
                        localDate.setLocalDate(basicLocalPaths.BackupFolderPath);
                        Utilis.Instance.localDateBefore = localDate;
                        string fileContent = File.ReadAllText(basicLocalPaths.InfoFilePath);

                        // Get download info
                        DownloadInfo downloadInfo = DownloadInfo.getDownloadInfo();
                        downloadInfo = JsonConvert.DeserializeObject<DownloadInfo>(fileContent);

                        // When Utilis.isCentralLocked is set and isCentralOpen is also set, the
                        // dat changes and the zipped central are uploaded and the method returns
                        // at once, keeping all locks. Otherwise the user is asked: Yes clears
                        // isCentralLocked and switches the button, after which the unlock steps
                        // below apply as for any other sync. No keeps isCentralLocked, so the dat
                        // and central locks stay held after the uploads.
                        if (Utilis.Instance.isCentralLocked)
                        {
                            if (Utilis.Instance.isCentralOpen)
                            {
                                revitHelper.DatFilesUpload(doc.PathName);
                                string fileName = downloadInfo.FileName;
                                fileName = fileName.Substring(0, fileName.Length - 4);
                                revitHelper.ZipAndUpload(basicLocalPaths.CentralFilePath);
                                return;
                            }
                            else
                            {
                                TaskDialogResult tdr = new TaskDialog("Unlock Central")
                                {
                                    MainInstruction = "Unlock Central",
                                    MainContent = "You have previously locked the central model. Do you want to unlock the central model now after synchronization is finished?",
                                    CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No
                                }.Show();
                                if (TaskDialogResult.Yes == tdr)
                                {
                                    Utilis.Instance.isCentralLocked = false;
                                    Instance.ToggleCentralLockButton();
                                }
                            }
                        }



                        // changes with Dat files
                        if (revitHelper.DatFilesUpload(doc.PathName))
                        {
                            logManager.UploadDownloadSuccessEntry("DocumentSynchronizedWithCentral Dat Files Uploaded");
                            if (!Utilis.Instance.isCentralLocked)
                            {
                                // The dat lock is released only while isCentralLocked is clear.
                                // lockedDatPath is cleared only after a successful unlock, so a
                                // failed unlock stays recorded.
                                if (lockUnlock.UnLock(basicCloudPaths.DatFilePath))
                                {
                                    Utilis.Instance.lockedDatPath = "";

                                    logManager.UploadDownloadSuccessEntry("DocumentSynchronizedWithCentral Dat Files Unlocked");
                                }
                                else
                                {
                                    logManager.UploadDownloadSuccessEntry("DocumentSynchronizedWithCentral Dat Files Not Unlocked");
                                }
                            }

                            string fileName = downloadInfo.FileName;
                            fileName = fileName.Substring(0, fileName.Length - 4);
                            // The central is uploaded only after the dat upload succeeded. If the
                            // central upload fails, lockedCentralPath stays set and the user is
                            // asked to synchronize again.
                            if (revitHelper.ZipAndUpload(basicLocalPaths.CentralFilePath))
                            {
                                logManager.UploadDownloadSuccessEntry("DocumentSynchronizedWithCentral Main File Uploaded");
                                string linkPath = basicLocalPaths.LinkFolderPath;
                                // changed xref files
                                XrefHelper xrefHelper = new XrefHelper(doc);
                                // When the list is not empty, uploadingLinks is set, the upload
                                // runs in the background and the central lock is not released
                                // here. That flag makes later syncs and reloads refuse and
                                // DocumentClosing wait. With an empty list the central is unlocked
                                // at once, unless isCentralLocked is set.
                                List<string> fileNames = xrefHelper.ReloadLinks(basicLocalPaths.LinkFolderPath);

                                if (fileNames.Count > 0)
                                {
                                    RevitPlugin.Revit.Helpers.Utilis.Instance.uploadingLinks = true;
                                    XrefUploader xRefUpload = new XrefUploader(basicLocalPaths, basicCloudPaths, fileNames);
                                    xRefUpload.UploadLinksAtBackGround();
                                    string linksPath = basicLocalPaths.LinkFolderPath;
                                }
                                else if (!Utilis.Instance.isCentralLocked)
                                {
                                    lockUnlock.UnLock(basicCloudPaths.CentralFilePath);
                                }
                                // Cleared whether or not the central was unlocked in this block,
                                // so a later failed sync no longer unlocks it through the recorded
                                // path.
                                Utilis.Instance.lockedCentralPath = "";
                            }
                            else
                            {
                                TaskDialog.Show("Synchronized", "Could not upload the files to egnyte connect. Please synchronize again.");
                                logManager.UploadDownloadSuccessEntry("DocumentSynchronizedWithCentral main file not uploaded");
                            }
                        }
                        else
                        {
                            logManager.UploadDownloadSuccessEntry("DocumentSynchronizedWithCentral Dat Files Not uploaded");
                        }

                        revitHelper.ListElements(e.Document);
                    }
                    // On Failed or Cancelled, the paths recorded by the pre-event are unlocked and
                    // cleared. UnlockIfLocked then runs on both cloud paths as well, which also
                    // covers locks whose recorded path was already cleared.
                    if (e.Status == RevitAPIEventStatus.Failed || e.Status == RevitAPIEventStatus.Cancelled)
                    {
                        Utilis.Instance.isSynchronizing = false;
                        if (!Utilis.Instance.lockedCentralPath.Equals(""))
                        {
                            lockUnlock.UnLock(Utilis.Instance.lockedCentralPath);
                            Utilis.Instance.lockedCentralPath = "";
                        }


                        if (!Utilis.Instance.lockedDatPath.Equals(""))
                        {
                            lockUnlock.UnLock(Utilis.Instance.lockedDatPath);
                            Utilis.Instance.lockedDatPath = "";
                        }
                        logManager.UploadDownloadSuccessEntry("DocumentSynchronizingWithCentral Failed");
                        BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(e.Document.PathName);
                        lockUnlock.UnlockIfLocked(basicCloudPaths.CentralFilePath);
                        lockUnlock.UnlockIfLocked(basicCloudPaths.DatFilePath);
                    }

                    // Reached after every enabled sync that did not return early; the
                    // no-connection return clears the flag itself.
                    Utilis.Instance.isSynchronizing = false;
                    BigQueryHelper.PostData();
                }
            }
            catch (Exception ex)
            {
                Utilis.Instance.isSynchronizing = false;
                logManager.UploadDownloadSuccessEntry("DocumentSynchronizingWithCentral outer catch block   :   " + ex.Message + "  " + ex.StackTrace);
            }
        }

        private void RelinquishReplacement2(object sender, ExecutedEventArgs arg)
        {
            logManager.UploadDownloadSuccessEntry("Relinquish");
            try
            {
                UIApplication uiApp = sender as UIApplication;

                if (Utilis.Instance.IsEgnyteEnabled(uiApp.ActiveUIDocument.Document))
                {
                    TaskDialogResult result = new TaskDialog(StringResources.cntRelqMd)
                    {
                        MainInstruction = StringResources.cntRelqMi,
                        MainContent = StringResources.cntRelqMc,
                        CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No
                    }.Show();

                    if (result == TaskDialogResult.Yes)
                        uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.RelinquishAll));
                }
                else
                {
                    uiApp.RemoveAddInCommandBinding(RevitCommandId.LookupPostableCommandId(PostableCommand.Relinquish));
                    uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.Relinquish));
                    uiApp.Idling += new EventHandler<IdlingEventArgs>(AfterRelinquish_Idling);
                    Utilis.Instance.relinquishFlag = false;
                }

            }
            catch (Exception ex)
            {
                logManager.UploadDownloadSuccessEntry("M5\t:\tRelinquishReplacement Catch Block :  " + ex.Message + "  " + ex.StackTrace);
                return;
            }

            return;
        }

        /// <summary>
        /// Replaces Revit's Relinquish command; the binding is made in OnStartup. For an enabled
        /// document with isCentralLocked clear, RelinquishHelper.RelinquishAllMine decides whether
        /// to go on. If it does, isSynchronizing is set so DocumentChanged2 ignores the resulting
        /// changes, all ownership is relinquished, and after a successful dat upload both the dat
        /// and central locks are released. ReleaseAllOrphanLocks and the date refresh run either
        /// way. Any other document gets a plain RelinquishOwnership covering everything. An
        /// exception clears isSynchronizing.
        /// </summary>
        private void RelinquishReplacement(object sender, ExecutedEventArgs arg)
        {
            logManager.WriteMessage("Relinquish");
            try
            {
                UIApplication uiApp = sender as UIApplication;
                LogManager logManager = LogManager.Instance;

                Document doc = uiApp.ActiveUIDocument.Document;
                if (Utilis.Instance.IsEgnyteEnabled(doc) && !Utilis.Instance.isCentralLocked)
                {
                    logManager.WriteMessage("Relinquish egnyte");
                    RelinquishHelper helper = new RelinquishHelper(uiApp);
                    if (helper.RelinquishAllMine())
                    {
                        Utilis.Instance.isSynchronizing = true;


                        RelinquishOptions options = new RelinquishOptions(true);
                        TransactWithCentralOptions transactOptions = new TransactWithCentralOptions();

                        RelinquishedItems reqs = WorksharingUtils.RelinquishOwnership(doc, options, transactOptions);
                        ICollection<ElementId> relinquishedElements = reqs.GetRelinquishedElements();
                        ICollection<WorksetId> relinquishedWorksets = reqs.GetRelinquishedWorksets();


                        logManager.WriteMessage("Elements relinquished  " + relinquishedElements);
                        logManager.WriteMessage("Workset relinquished  " + relinquishedWorksets);
                        if (revitHelper.DatFilesUpload(doc.PathName))
                        {
                            lockUnlock.UnLock(BasicCloudPaths.Extract(doc.PathName).DatFilePath);
                            lockUnlock.UnLock(BasicCloudPaths.Extract(doc.PathName).CentralFilePath);
                        }
                        Utilis.Instance.isSynchronizing = false;
                    }

                    helper.ReleaseAllOrphanLocks();
                    LocalDate localDate = new LocalDate();
                    localDate.setLocalDate(BasicLocalPaths.Extract(doc.PathName).BackupFolderPath);
                    Utilis.Instance.localDateBefore = localDate;
                }
                else
                {
                    logManager.WriteMessage("Relinquish non-egnyte    " + Utilis.Instance.isCentralLocked);
                    RelinquishOptions options = new RelinquishOptions(true);
                    TransactWithCentralOptions transactOptions = new TransactWithCentralOptions();
                    WorksharingUtils.RelinquishOwnership(doc, options, transactOptions);
                }

            }
            catch (Exception ex)
            {
                Utilis.Instance.isSynchronizing = false;
                logManager.AddExceptionInLog(ex);
                return;
            }

            return;
        }

        void AfterRelinquish_Idling(object sender, IdlingEventArgs e)
        {
            Utilis.Instance.relinquishFlag = true;
            UIApplication uiApp = sender as UIApplication;
            uiApp.Idling -= AfterRelinquish_Idling;

            try
            {
                RevitCommandId toggleCentral = RevitCommandId.LookupPostableCommandId(PostableCommand.Relinquish);
                uiApp.CreateAddInCommandBinding(toggleCentral).Executed += new EventHandler<Autodesk.Revit.UI.Events.ExecutedEventArgs>(RelinquishReplacement);
            }
            catch (Exception ex)
            {
                logManager.AddExceptionInLog(ex);
                return;
            }
        }

        /// <summary>
        /// Replaces Revit's Reload Latest command; the binding is made in OnStartup. For an enabled
        /// document it downloads the central and the dat files and records the server's
        /// LastModified in the info file. It then downloads the links and only after that calls
        /// ReloadLatest. isSynchronizing is set once the central has downloaded, so
        /// DocumentChanged2 ignores the reload's changes. The flag is cleared at the end, on a link
        /// failure, or on an exception.
        /// </summary>
        private void ReloadLatestReplacement(object sender, ExecutedEventArgs arg)
        {
            try
            {
                UIApplication uiApp = sender as UIApplication;
                Document doc = uiApp.ActiveUIDocument.Document;

                if (Utilis.Instance.IsEgnyteEnabled(doc))
                {
                    logManager.UploadDownloadSuccessEntry("ReloadLatestReplacement");
                    // A GetToken() result equal to an empty string, or a background link upload
                    // still running, shows a dialog and returns without reloading.
                    if (RegistryHelper.Instance.GetToken().Equals(""))
                    {
                        TaskDialog td = new TaskDialog("Reload Latest");
                        td.MainInstruction = StringResources.relatFail;
                        td.MainContent = StringResources.relatLoginMC;
                        td.TitleAutoPrefix = false;
                        td.Show();
                        return;

                    }
                    if (Utilis.Instance.uploadingLinks)
                    {
                        TaskDialog td = new TaskDialog("Reload Latest");
                        td.MainInstruction = StringResources.uploadingLinksMI;
                        td.MainContent = StringResources.uploadingLinksMC;
                        td.Show();
                        return;
                    }
                    BasicLocalPaths basicLocalPaths = BasicLocalPaths.Extract(doc.PathName);
                    BasicCloudPaths basicCloudPaths = BasicCloudPaths.Extract(doc.PathName);
                    // Read before any download; its FileName and ServerPath choose what
                    // DownloadFiles fetches.
                    DownloadInfo downloadInfo = JsonConvert.DeserializeObject<DownloadInfo>(File.ReadAllText(basicLocalPaths.InfoFilePath));
                    RevitHelper revitHelper = new RevitHelper();
                    LocalDate localDate = new LocalDate();

                    if ("OK".Equals("OK"))
                    {

                        bool fromRelinquish = true;
                        if (Utilis.Instance.isCentralLocked)
                        {
                            fromRelinquish = true;
                        }
                        if (fromRelinquish)
                        {

                            // If the central download fails, the dat download and the LastModified
                            // update are skipped and isSynchronizing is not set, but the links and
                            // ReloadLatest below still run.
                            if (egnyteHelper.DownloadFiles(downloadInfo.FileName, downloadInfo.ServerPath))
                            {

                                if (!revitHelper.DownloadDatFiles(doc.PathName))
                                {
                                    egnyteHelper.ShowTaskDialog(StringResources.relatFail, StringResources.centralNotDnld, StringResources.centralNotDnldNF);
                                    logManager.UploadDownloadSuccessEntry("Dat files download failed. Reload Latest unsuccessfull");
                                }

                                Utilis.Instance.isSynchronizing = true;
                                // Storing the server's current LastModified makes the comparison
                                // in DocumentSynchronizingWithCentral match, so the next sync
                                // skips the central download unless the server copy changes again.
                                downloadInfo.LastModified = lockUnlock.LastModified(downloadInfo.ServerPath);
                                JsonHelper.WriteDownloadInfo(downloadInfo, basicLocalPaths);
                            }


                            XrefUploader xRefUpload = new XrefUploader(basicLocalPaths, basicCloudPaths, new List<string>());

                            // If the links fail to download, the reload is aborted and
                            // isSynchronizing is cleared, as the catch does.
                            if (!xRefUpload.DownloadLinks())
                            {
                                Utilis.Instance.isSynchronizing = false;
                                TaskDialog.Show("Reload Latest", "Unable to download the xref files. Please try again.");
                                return;
                            }

                            // ReloadLatest runs only after the central, dat and link downloads
                            // above have been attempted.
                            doc.ReloadLatest(new ReloadLatestOptions());

                            revitHelper.ListElements(doc);

                            // Cleared only after ReloadLatest and ListElements, so
                            // DocumentChanged2 ignores the document changes the reload makes.
                            Utilis.Instance.isSynchronizing = false;
                            localDate.setLocalDate(basicLocalPaths.BackupFolderPath);
                            Utilis.Instance.localDateBefore = localDate;
                            RevertChanges revert = new RevertChanges();
                            revert.TempBackUp(basicLocalPaths.CentralFilePath);


                        }
                    }
                }
                else
                {
                    // A non-enabled document gets the reload through the API, because the command
                    // binding has replaced Revit's built-in command.
                    doc.ReloadLatest(new ReloadLatestOptions());
                }

            }
            catch (Exception ex)
            {
                Utilis.Instance.isSynchronizing = false;
                logManager.AddExceptionInLog(ex);
                return;
            }
        }

        /// <summary>
        /// Removes leftover files from the folder one level above the add-in's own folder. Files
        /// whose names appear in fileList are deleted. LogFile_&lt;Windows user name&gt;.log is
        /// copied to LogManager.logPath and then deleted. For example, with this assembly at
        /// D:\A\B\RevitPlugin.dll, the files in D:\A are checked. Every exception is swallowed,
        /// including the one raised when directory.Parent is null for a root folder.
        /// </summary>
        private void CleanOldDlls()
        {
            try
            {
                List<string> fileList = new List<string>()
                {
                    "Egnyte.Api.dll",
                    "MaterialDesignColors.dll",
                    "MaterialDesignThemes.Wpf.dll",
                    "Microsoft.Expression.Interactions.dll",
                    "Microsoft.Threading.Tasks.dll",
                    "Newtonsoft.Json.dll",
                    "RevitPlugin.dll",
                    "System.Windows.Interactivity.dll"
                };

                string logFile = "LogFile_" + Environment.UserName + ".log";
                DirectoryInfo directory = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                // Only the parent folder itself is scanned, without subfolders, and only exact
                // file-name matches are acted on.
                foreach (System.IO.FileInfo file in directory.Parent.GetFiles())
                {
                    if (fileList.Contains(file.Name))
                    {
                        Extensions.FileDelete(file.FullName);
                    }
                    else if (file.Name.Equals(logFile))
                    {
                        Extensions.FileCopy(file.FullName, LogManager.logPath);
                        Extensions.FileDelete(file.FullName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
