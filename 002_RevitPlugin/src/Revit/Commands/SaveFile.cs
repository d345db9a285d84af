/*
 * Saves the open Revit model to Egnyte as a new workshared central model, once the user is logged
 * in. Execute checks the network and shows the login window until a token is stored. It then shows
 * the save dialog, prefilled with the document title, and runs Upload when the user confirms.
 * Upload saves the document as a central in the local project folder, gathers its links and
 * replaces the open model with a fresh local copy. It then passes the central to ZipAndUpload,
 * retries the data-file upload, flags the cloud file in custom metadata and starts a background
 * link upload under a central lock. Progress and failure are shared through static fields and
 * Utilis.Instance flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Egnyte.Api;
using Egnyte.Api.Common;
using IWshRuntimeLibrary;
using RevitPlugin.Revit.Helpers;
using RevitPlugin.Revit.Helpers.CustomMetadata;
using RevitPlugin.UI.View;
using RevitPlugin.UI.ViewModel;
using RevitPlugin.Utility;
using RevitPlugin.Validators;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Result = Autodesk.Revit.UI.Result;
using File = System.IO.File;
using MessageBox = System.Windows.MessageBox;
using Utilis = RevitPlugin.Revit.Helpers.Utilis;

namespace RevitPlugin.Revit.Commands {
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class SaveFile : IExternalCommand {
    #region class variables definition

    public string filePath = "";
    private readonly RevitHelper revitHelper = new RevitHelper();
    private readonly LogManager log = LogManager.Instance;
    private readonly EgnyteHelper egnyteHelper = new EgnyteHelper();
    private readonly LockUnlock lockUnlock = new LockUnlock();
    public static Index wndw = null;
    /// <summary>
    /// Holds the save dialog's result; it is reset to false before Upload runs, so a later run does
    /// not reuse it.
    /// </summary>
    public static bool upload = false;
    public static bool openFile = false;
    /// <summary>
    /// uploadFailed is set when all data-file attempts fail and cleared when they succeed;
    /// fileUpload is set once the model archive upload succeeds and is not cleared here.
    /// </summary>
    public static bool uploadFailed = false;
    public static bool fileUpload = false;
    public static string centralName = "";
    public static ModelPath targetPath;
    public static ModelPath mp;
    /// <summary>
    /// Shared with CreateLocal, which reassigns it and opens the new local copy through it.
    /// </summary>
    private static UIApplication uiapp = null;

    #endregion class variables definition

    /// <summary>
    /// Always returns Succeeded, even when the upload fails or an exception is caught, so errors
    /// reach the user only through dialogs and the log.
    /// </summary>
    public Result Execute(ExternalCommandData commandData,
      ref string message, ElementSet elements) {
      try {
        Utilis u = Utilis.Instance;
        HttpStatusCode rCode = HttpStatusCode.OK;
        // An Unauthorized status logs the user out; any other failed test only warns, and the
        // command carries on either way.
        if (!NetworkHelper.TestInternet(ref rCode))
          if (rCode == HttpStatusCode.Unauthorized)
            NetworkHelper.LogOut();
          else {
            MessageBox.Show("Either there is a network error or the login session expired. Please logout and then try." , "Network Error");
            log.UploadDownloadSuccessEntry("Either there is a network error or the login session expired. Please logout and then try.");
          }
        bool logoutSucc = true;
        // Each pass is one login attempt. With a stored token it shows the save dialog and
        // returns. Without one it shows the login window and loops again only if a token was
        // stored meanwhile, so closing that window without logging in ends the command.
        while (logoutSucc) {
          uiapp = commandData.Application;
          Application app = commandData.Application.Application;
          Utilis.Instance.app = app;
          Utilis.Instance.userName = app.Username;
          TempDirectoryMgmt tempDirectoryMgmt = new TempDirectoryMgmt();
          tempDirectoryMgmt.MakeTempDir();
          if (RegistryHelper.Instance.GetToken() != "") {
            logoutSucc = false;
            try {
              EgnyteConnect ec = new EgnyteConnect();
              EgnyteConnectViewModel vm = EgnyteConnectViewModel.SaveDataContext();
              vm.FileName = uiapp.ActiveUIDocument.Document.Title;
              ec.DataContext = vm;
              WindowInteropHelper helper1 = new WindowInteropHelper(ec);
              helper1.Owner = Process.GetCurrentProcess().MainWindowHandle;
              // True only when the user confirms the save dialog; an exception from the dialog is
              // logged and leaves upload unchanged.
              upload = ec.ShowDialog().Value;
              try {
                using (System.Windows.Forms.WebBrowser wb = new System.Windows.Forms.WebBrowser()) {
                  // For example, "11.0.9600" gives 11, while a one-digit version such as "9.0"
                  // makes int.Parse throw; that is caught and only logged.
                  int majorversion = int.Parse(wb.Version.ToString().Substring(0, 2));
                }
              }
              catch (Exception ex) {
                LogManager.Instance.AddExceptionInLog(ex);
              }
            }
            catch (EgnyteApiException eAE) {
              log.UploadDownloadSuccessEntry("Exception on Open Egnte dive\t#CE01\t" + eAE.Message + "  " +
                                             eAE.StackTrace);
            }
            catch (Exception exc) {
              log.UploadDownloadSuccessEntry("Exception on Open Egnte dive\t#CE02\t" + exc.Message + "  " +
                                             exc.StackTrace);
            }

            // savingModel is true only while Upload runs, and Upload's result is not used here.
            if (upload) {
              upload = false;
              Utilis.Instance.uploadFailed = false;
              Utilis.Instance.savingModel = true;
              Upload(commandData);
              Utilis.Instance.savingModel = false;
            }
            return Result.Succeeded;
          }
          else {
            // No token yet: the login window is shown modally with Revit's main window as its
            // owner.
            wndw = Index.GetIndex();
            wndw.Title = StringResources.dwnldWindowTitle;
            wndw.Topmost = false;
            WindowInteropHelper helper = new WindowInteropHelper(wndw);
            helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
            wndw.ShowDialog();
            if (RegistryHelper.Instance.GetToken() != "") {
              logoutSucc = true;
            }
            else {
              logoutSucc = false;
            }
          }
        }
      }
      catch (Exception exc) {
        LogManager.Instance.UploadDownloadSuccessEntry("ED outer\t" + exc.Message + "\t" + exc.StackTrace);
        Autodesk.Revit.UI.TaskDialog.Show("Revit",
          "Unknown error occured. Please click send logs to report the error to the developers.");
      }

      return Result.Succeeded;
    }

    /// <summary>
    /// Returns Failed as soon as a stage fails. The stages run in order: central, links, local
    /// copy, archive, data files, metadata, then link upload. Each stage reads
    /// uiApp.ActiveUIDocument afresh, so it sees whichever document the previous stage left active.
    /// </summary>
    public Result Upload(
      ExternalCommandData commandData) {
      try {
        string tempModelPath = "";
        UIApplication uiApp = commandData.Application.ActiveUIDocument.Application;
        string userId = "";
        // CreateCentral returns the saved central's path, or an empty string after showing its own
        // error dialog.
        tempModelPath = CreateCentral(uiApp.ActiveUIDocument.Document,
          EgnyteConnectViewModel.GetDataContext().FileName);
        if (tempModelPath != "") {
          // After SaveAs the document path is the new central, so these local paths describe the
          // central's folders.
          BasicLocalPaths localPaths =
            BasicLocalPaths.Extract(uiApp.ActiveUIDocument.Document.PathName);
          XrefHelper xHelper = new XrefHelper(uiApp.ActiveUIDocument.Document);
          // The returned link paths decide later whether a background link upload starts; the save
          // writes the central before a local copy is made from it.
          List<string> linksPath = xHelper.ReloadLinks(localPaths.LinkFolderPath);
          uiApp.ActiveUIDocument.Document.Save();

          // Without a new local copy nothing is uploaded; CreateLocal has shown its dialog.
          if (CreateLocal(uiApp) != Result.Succeeded) {
            return Result.Failed;
          }
          // After CreateLocal the active document is the new local copy, so the cloud paths and
          // the data-file upload below are derived from the local's path.
          if (revitHelper.ZipAndUpload(tempModelPath)) {
            fileUpload = true;
            BasicCloudPaths cloudPath =
              BasicCloudPaths.Extract(commandData.Application.ActiveUIDocument.Document.PathName);
            // At most 10 attempts: the loop stops on the first success or when tryDatFile reaches
            // 10. For example, nine failures followed by a success still leave datOk true.
            int tryDatFile = 0;
            bool datOk = false;
            while (!datOk) {
              if (tryDatFile >= 10) {
                break;
              }

              datOk = revitHelper.DatFilesUpload(uiApp.ActiveUIDocument.Document.PathName);
              tryDatFile++;
            }

            if (datOk) {
              CustomMetadataHelper customMetadataHelper = new CustomMetadataHelper(cloudPath.CentralFilePath);
              // Flags the uploaded central in its custom metadata once its data files are up.
              customMetadataHelper.SetValue(true, cloudPath.CentralFilePath);
              uploadFailed = false;
              // With links, the central is locked and the uploader runs in the background while
              // uploadingLinks is true, which makes UpdateLinks refuse to start. Without links no
              // lock is taken.
              if (linksPath.Count > 0) {
                Utilis.Instance.uploadingLinks = true;
                lockUnlock.Lock(cloudPath.CentralFilePath, ref userId);
                XrefUploader xrefUploader = new XrefUploader(localPaths, cloudPath, linksPath);
                xrefUploader.UploadLinksAtBackGround();  
                string userPath = Path.Combine(RevitHelper.GetUserPath(), localPaths.DocName);
              }
            }
            else {
              log.UploadDownloadSuccessEntry("Click4   :   ");
              // Reached only after all ten data-file attempts failed, although the archive itself
              // was uploaded.
              uploadFailed = true;
              System.Windows.Forms.MessageBox.Show("Upload Failed. Please try to save again.", "Upload Fail");
             
              return Result.Failed;
            }
          }
          else {
            return Result.Failed;
          }  
         
        }
        else {
          return Result.Failed;
        }

        return Result.Succeeded;
      }
      catch (NullReferenceException ex) {
        log.UploadDownloadSuccessEntry("Click5   :   " + ex.Message + "  " + ex.StackTrace);
        log.AddExceptionInLog(ex);
        return Result.Failed;
      }
      catch (EgnyteApiException ex) {
        log.UploadDownloadSuccessEntry("Click6   :   " + ex.Message + "  " + ex.StackTrace);
        System.Windows.MessageBox.Show(StringResources.permissionDenied, "Not Allowed");
        log.UploadDownloadSuccessEntry(StringResources.permissionDenied);
        log.AddExceptionInLog(ex);
        return Result.Failed;
      }
      catch (Exception ex) {
        log.UploadDownloadSuccessEntry("Click7   :   " + ex.Message + "  " + ex.StackTrace);
        log.AddExceptionInLog(ex);
        return Result.Failed;
      }
 
    }

    /// <summary>
    /// Create Central Model using the content in local model
    /// </summary>
    public string CreateCentral(Document dc, string centralFileName) {
      // Builds the local project folders for the given name and removes any earlier copy of this
      // central and its per-user folder. It enables worksharing if needed, saves the document
      // there as central and relinquishes what this session owns. Any failure shows a dialog and
      // returns an empty string.
      try {
        BasicLocalPaths paths = BasicLocalPaths.Create(centralFileName);
        DirectoryHelper.CreateAllDirectories(paths);
        string centralModelPath = paths.CentralFilePath;
        string modelName = paths.DocName;

        Autodesk.Revit.DB.ModelPath mPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(centralModelPath);

        string appDataPath;
        int count;
        // An existing central of the same name causes the whole project folder to be deleted and
        // rebuilt; if the deletion throws, the user is told to remove the folder by hand.
        if (File.Exists(centralModelPath)) {
          try {
            paths.ProjectFolder.DirectoryDelete();
          }
          catch (Exception exc) {
            LogManager.Instance.AddExceptionInLog(exc);
            TaskDialog td = new TaskDialog("Create Central") {
              MainInstruction = "Error Creating Central.",
              MainContent = "Please navigate to " + StringResources.projectPath + " and delete " + modelName + " folder"
            };
            td.Show();
            return "";
          }

          DirectoryHelper.CreateAllDirectories(paths);
        }

        appDataPath = System.IO.Path.Combine(RevitHelper.GetUserPath(), modelName);
        count = 0;
        // Up to 10 delete attempts. A success breaks with count below 10, so count reaching 10
        // means every attempt threw; for example, three failures and then a success leave count at
        // 3.
        while (count < 10) {
          try {
            if (Directory.Exists(appDataPath)) {
              appDataPath.DirectoryDelete();
            }

            break;
          }
          catch (Exception e) {
            log.UploadDownloadSuccessEntry("Create central first catch\t:\t" + e.Message + "\t" + e.StackTrace);
            count++;
          }
        }

        if (count >= 10) {
          TaskDialog.Show("Local Model Error",
            "Failed to delete the local model. Please delete " + appDataPath + " folder manually and try again.");
          return "";
        }

        // Saving as central needs a workshared document, so worksharing is enabled with the two
        // default workset names.
        if (!dc.IsWorkshared) {
          dc.EnableWorksharing(StringResources.defaultWorkset1, StringResources.defaultWorkset2);
        }
        
        SaveAsOptions SAO = new SaveAsOptions();
        WorksharingSaveAsOptions WSAO = new WorksharingSaveAsOptions();
        WSAO.SaveAsCentral = true;
        try {
          // Save options come from EgnyteSaveOptions and are cleared only after a successful save
          // and relinquish; on failure they stay set.
          EgnyteSaveOptions egnyteSaveOptions = EgnyteSaveOptions.GetEgnyteSaveOptions();
          WSAO.OpenWorksetsDefault = egnyteSaveOptions.OpenWorksetsDefault;
          SAO.SetWorksharingOptions(WSAO);
          SAO.MaximumBackups = egnyteSaveOptions.MaxBackup;
          SAO.Compact = egnyteSaveOptions.Compact;
          // SaveAs makes dc refer to the new central file, so later PathName reads in Upload
          // return this path.
          dc.SaveAs(centralModelPath, SAO);
          // Releases everything this session owns in the new central before a local copy is made
          // from it.
          WorksharingUtils.RelinquishOwnership(dc, new RelinquishOptions(true), new TransactWithCentralOptions());
          egnyteSaveOptions.Clear();
          return centralModelPath;
        }
        catch (Autodesk.Revit.Exceptions.ArgumentOutOfRangeException ex) {
          log.AddExceptionInLog(ex);
          TaskDialog.Show("Error", ex.Message + ". Please try again.");
          return "";
        }
        catch (Exception ex) {
          log.AddExceptionInLog(ex);
          TaskDialog.Show("Error", ex.Message + ". Please try again.");
          return "";
        }
      }
      catch (Exception ex) {
        TaskDialog.Show("Error", ex.Message + ". Please try again.");
        log.UploadDownloadSuccessEntry("Click15   :   " + ex.Message + "  " + ex.StackTrace);
        return "";
      }
    }

    /// <summary>
    /// This function is used to create local model on the basis of cloud storage
    /// </summary>
    public Result CreateLocal(UIApplication uiApp) {
      // Makes a new local copy of the active central in the per-user folder and switches Revit to
      // it. It returns Failed only when the local folder cannot be prepared or the local file
      // cannot be created; every other outcome, including rejected documents and later errors,
      // returns Succeeded.
      try {
        SaveFile.uiapp = uiApp;
        UIDocument uiDoc = uiApp.ActiveUIDocument;
        Document doc = uiDoc.Document;
        BasicFileInfo bInfo = null;
        try {
          bInfo = BasicFileInfo.Extract(doc.PathName);
        }
        catch (Exception exc) {
          log.UploadDownloadSuccessEntry("Local1   :   " + exc.Message + "  " + exc.StackTrace);
          // Returns Succeeded here too, so Upload goes on to the archive upload without a new
          // local copy.
          return Result.Succeeded;
        }

        #region Validations

        // Only a central model passes: a document without a central path, or one that is already a
        // local copy, gets a message and Succeeded.
        if (bInfo.CentralPath == "" || bInfo.CentralPath == null) {
          System.Windows.Forms.MessageBox.Show(StringResources.notCentraLocal, "Not Central");
          return Result.Succeeded;
        }

        if (bInfo.CentralPath != "" && bInfo.IsLocal) {
          System.Windows.Forms.MessageBox.Show(StringResources.promtToLocal, "Local Model");
          return Result.Succeeded;
        }

        #endregion Validations

        string path = doc.PathName; 
        BasicLocalPaths paths = BasicLocalPaths.Extract(path);
        string projectFile = Path.GetFileNameWithoutExtension(path);
        string folderPath = Path.Combine(RevitHelper.GetUserPath(), projectFile);
        string workPath = Path.GetDirectoryName(path);
        // For example, a central at C:\P\Tower.rvt and user name user1 give folderPath
        // UserPath\Tower and newPath UserPath\Tower\Tower_user1.rvt.
        string newPath = Path.Combine(folderPath, projectFile + "_" + Utilis.Instance.userName + ".rvt");
        Autodesk.Revit.DB.ModelPath uPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(path);
        Autodesk.Revit.DB.ModelPath mPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(newPath);

        int count = 0;
        // The same 10-attempt retry as in CreateCentral, but it also recreates the folder and logs
        // each failure.
        while (count < 10) {
          try {
            if (Directory.Exists(folderPath)) {
              folderPath.DirectoryDelete();
            }

            Directory.CreateDirectory(folderPath);
            break;
          }
          catch (Exception e) {
            count++;
            log.AddExceptionInLog(e);
          }
        }
        if (count >= 10) {
          TaskDialog.Show("Create Local", "Unable to create local model please restart revit and try again.");
          return Result.Failed;
        }
        
        #region Linking 
        // The Links folder sits beside the central file, and a Links.lnk shortcut to it is placed
        // in the local folder; a failed shortcut is only logged.
        string linksPath = workPath + "\\Links";
        if (!Directory.Exists(linksPath)) {
          Directory.CreateDirectory(linksPath);
        }
        try {
          WshShell wshShell = new WshShell();
          IWshShortcut shortcut = (IWshShortcut)wshShell.CreateShortcut(folderPath + "\\Links.lnk");
          shortcut.Description = "Link files";
          shortcut.TargetPath = linksPath;
          shortcut.Save();
        }
        catch (Exception ex) {
          log.AddExceptionInLog(ex);
        }
        #endregion linking

        try {
          // Copies the central at uPath to the new local file at mPath.
          WorksharingUtils.CreateNewLocal(uPath, mPath);
        }
        catch (Exception exc) {
          log.UploadDownloadSuccessEntry("Click15   :   " + exc.Message + "  " + exc.StackTrace);
          TaskDialog.Show("Create Local", "Unable to create local model please restart revit and try again.");
          return Result.Failed;
        }

        try {
          UIApplication u = uiApp;
          UIDocument udoc = u.ActiveUIDocument;
          Application app = u.Application;
          Document d1 = udoc.Document;
          string exePath =
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
          string pat = doc.PathName;
          string title = doc.Title;
          // Revit cannot close the active document, so a blank metric project is saved beside the
          // plugin assembly and opened to become active. The central then closes without saving,
          // the new local opens and is saved, and the placeholder is closed and its file deleted.
          Document placeholderDoc = app.NewProjectDocument(UnitSystem.Metric);
          SaveAsOptions sao = new SaveAsOptions();
          sao.OverwriteExistingFile = true;
          string newDocPath = exePath + "\\" + title + ".rvt";
          // For example, title "Tower" and title "Tower.rvt" both give exePath\Tower.rvt.
          if (title.Contains(".rvt")) {
            newDocPath = exePath + "\\" + title;
          }

          placeholderDoc.SaveAs(newDocPath, sao);
          UIDocument initialDocument = u.OpenAndActivateDocument(newDocPath);
          doc.Close(false);
          OpenOptions openOptions = new OpenOptions();
          Document doc1 =
            uiapp.OpenAndActivateDocument(mPath, openOptions, false).Document;
          revitHelper.ListElements(doc1);
          doc1.Save();
          initialDocument.Document.Close(false);
          newDocPath.FileDelete();

          string clPath = BasicFileInfo.Extract(doc1.PathName).CentralPath;
          int pos = clPath.LastIndexOf("\\");
          string oriRDN =
            clPath.Substring(pos);
          oriRDN.Substring(0, oriRDN.Length - 4);

          // Stores the backup folder's local date as the state before changes, then takes a
          // temporary backup of the central.
          LocalDate ld = new LocalDate();
          ld.setLocalDate(paths.BackupFolderPath);
          Utilis.Instance.localDateBefore = ld;

          new RevertChanges().TempBackUp(clPath);
        }
        catch (Exception e) {
          log.UploadDownloadSuccessEntry("Create Local upload inner   :   " + e.Message + "  " + e.StackTrace);
          TaskDialog.Show("Error", e.Message);
        }

      }
      catch (Exception e) {
        log.UploadDownloadSuccessEntry("Create Local upload   :   " + e.Message + "  " + e.StackTrace);
        TaskDialog.Show("Error", "Please restart revit and try again.");
      }

      return Result.Succeeded;
    }
  }
}
