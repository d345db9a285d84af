/*
 * Reloads the active model's linked files into its local link folder and uploads them to cloud
 * storage in the background, for models stored in Egnyte. It refuses with a dialog when no
 * document is active, the model is not Egnyte-enabled, the network test fails, no login token is
 * stored or a link upload is already running. It then takes the central model's lock. When links
 * are found, the uploader starts with the lock still held; otherwise the lock is released at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPlugin.Revit.Helpers;
using RevitPlugin.Utility;

namespace RevitPlugin.Revit.Commands {
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class UpdateLinks : IExternalCommand {
    private readonly EgnyteHelper egnyteHelper = new EgnyteHelper();
    public Result Execute(
      ExternalCommandData commandData,
      ref string message,
      ElementSet elements) {
      // Set only once the lock is taken, so the catch releases only a lock this command holds.
      string lockedCentral = "";
      try {
        UIDocument uiDocument = commandData.Application.ActiveUIDocument;
        if (uiDocument == null) {
          TaskDialog.Show("Update Links", "There is no active document.");
          return Result.Succeeded;
        }
        // Each failed check shows a dialog and returns Succeeded, so this command never reports
        // failure to Revit.
        if (!Utilis.Instance.IsEgnyteEnabled(uiDocument.Document)) {
          TaskDialog.Show("Update Links", "This Project is not saved in Egnyte Connect.");
          return Result.Succeeded;
        }

        if (!NetworkHelper.TestInternet()) {
          TaskDialog.Show("Update Links", "Unable to connect to your egnyte account. Please try again.");
          return Result.Succeeded;
        }

        if (RegistryHelper.Instance.GetToken().Equals("")) {
          new TaskDialog("Update Links") {
            MainInstruction = StringResources.notLogedinMI,
            MainContent = StringResources.notLogedinMC,
            TitleAutoPrefix = false
          }.Show();
          return Result.Succeeded;
          
        }

        Document doc = uiDocument.Document;

        // Refuses while an earlier link upload is still running, whether it was started here or by
        // SaveFile.
        if (Utilis.Instance.uploadingLinks) {
          TaskDialog.Show("Upload Links.", "The link file upload is in process. Please wait.");
          return Result.Succeeded;
        }

        BasicCloudPaths cloudPath = BasicCloudPaths.Extract(doc.PathName);
        BasicLocalPaths localPath = BasicLocalPaths.Extract(doc.PathName);
        string userId = "";
        // Proceeds only when the lock reply is exactly "OK"; otherwise userId names the current
        // holder for the message below.
        if (new LockUnlock().LockWithData(cloudPath.CentralFilePath, ref userId).Equals("OK")) {
          lockedCentral = cloudPath.CentralFilePath;
          if (!Directory.Exists(localPath.LinkFolderPath)) {
            Directory.CreateDirectory(localPath.LinkFolderPath);
          }

          XrefHelper xrefHelper = new XrefHelper(doc);
          List<string> linksPath = xrefHelper.ReloadLinks(localPath.LinkFolderPath);
          // Saving after ReloadLinks stores the reloaded links in the model before they are
          // uploaded.
          doc.Save();
          string path = localPath.LinkFolderPath;
          if (linksPath.Count > 0) {
            // The flag is raised before the uploader starts, so a second run is refused and the
            // catch leaves the lock to the uploader.
            Utilis.Instance.uploadingLinks = true;
            XrefUploader xrefUploader = new XrefUploader(localPath, cloudPath, linksPath);
            xrefUploader.UploadLinksAtBackGround();
          }
          else {
            // With no links to upload, the lock is released straight away.
            new LockUnlock().UnLock(cloudPath.CentralFilePath);
            TaskDialog.Show("Revit", "There is no link files to upload.");
          }
        }
        else {
          TaskDialog.Show("Update Links", "Central Model is locked by " + userId);
        }

        
      }
      catch (Exception ex) {
        // Releases the central lock taken above unless the background upload, which releases
        // it, was started.
        if (lockedCentral != "" && !Utilis.Instance.uploadingLinks) {
          new LockUnlock().UnLock(lockedCentral);
        }
        Utilis.Instance.uploadingLinks = false;
        LogManager.Instance.AddExceptionInLog(ex);
      }
      return Result.Succeeded;
    }
  }
}
