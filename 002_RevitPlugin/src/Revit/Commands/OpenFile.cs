using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPlugin.Revit.Helpers;
using RevitPlugin.UI.View;
using RevitPlugin.UI.ViewModel;
using RevitPlugin.Utility;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace RevitPlugin.Revit.Commands {
  /// <summary>
  /// Command that shows the cloud browser and opens the file chosen there. EgnyteValidate
  /// downloads it and sets isDownloaded; a central model then gets a new local copy (or is opened
  /// detached), a link or any other file is opened where it was put.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class OpenFile : IExternalCommand {
    public static UIApplication s_uIApplication = null;
    public static bool isDownloaded = false;
    private readonly LogManager log = LogManager.Instance;

    public Result Execute(ExternalCommandData commandData,
      ref string message, ElementSet elements) {
      try {
        s_uIApplication = commandData.Application;
        Application app = commandData.Application.Application;
        Utilis.Instance.app = app;
        Utilis.Instance.userName = app.Username;
        HttpStatusCode rCode = HttpStatusCode.OK;
        // As in Save, an Unauthorized answer logs the user out so the login window is shown.
        if (!NetworkHelper.TestInternet(ref rCode) && rCode == HttpStatusCode.Unauthorized)
          NetworkHelper.LogOut();
        if (RegistryHelper.Instance.GetToken() == "") {
          Index wndw = Index.GetIndex();
          wndw.Title = StringResources.dwnldWindowTitle;
          new WindowInteropHelper(wndw).Owner = Process.GetCurrentProcess().MainWindowHandle;
          wndw.ShowDialog();
          if (RegistryHelper.Instance.GetToken() == "")
            return Result.Succeeded;
        }

        isDownloaded = false;
        Utilis.Instance.currentOpenWindow = "Open";
        Utilis.Instance.localOpenMode = "";
        Utilis.Instance.fileType = "";
        EgnyteConnect ec = new EgnyteConnect();
        ec.DataContext = EgnyteConnectViewModel.OpenDataContext();
        new WindowInteropHelper(ec).Owner = Process.GetCurrentProcess().MainWindowHandle;
        ec.ShowDialog();
        // "Open Existing" (RevitValidate) downloads nothing: the local copy found is opened.
        if (Utilis.Instance.localOpenMode.Equals("existing")) {
          commandData.Application.OpenAndActivateDocument(Utilis.Instance.existingLocalModel);
        }
        else if (isDownloaded) {
          isDownloaded = false;
          Open(commandData.Application);
        }
      }
      catch (Exception exc) {
        log.UploadDownloadSuccessEntry("Open outer\t" + exc.Message + "\t" + exc.StackTrace);
        TaskDialog.Show("Revit", "Unknown error occured. Please click send logs to report the error to the developers.");
      }

      return Result.Succeeded;
    }

    /// <summary>
    /// Opens what EgnyteValidate left on this machine: a local link (fileType "link"), a plain
    /// download (fileType "other", Index.filePath), or the downloaded central (Index.filePath).
    /// </summary>
    public void Open(UIApplication uiApp) {
      if (Utilis.Instance.fileType.Equals("link")) {
        uiApp.OpenAndActivateDocument(Utilis.Instance.filePath);
        return;
      }
      if (Utilis.Instance.fileType.Equals("other")) {
        uiApp.OpenAndActivateDocument(Index.filePath);
        return;
      }
      string centralPath = Index.filePath;
      EgnyteConnectViewModel vm = EgnyteConnectViewModel.GetDataContext();
      if (vm.DetachChecked) {
        OpenOptions openOptions = new OpenOptions();
        openOptions.Audit = vm.AuditChecked;
        openOptions.DetachFromCentralOption = DetachFromCentralOption.DetachAndPreserveWorksets;
        uiApp.OpenAndActivateDocument(ModelPathUtils.ConvertUserVisiblePathToModelPath(centralPath), openOptions, false);
        return;
      }
      string existing = Utilis.Instance.existingLocalModel;
      // "With time stamp" keeps the existing local copy under its name with the date and time
      // added, beside the local folder that CreateLocal renews.
      if (Utilis.Instance.localOpenMode.Equals("timeStamp") && File.Exists(existing)) {
        File.Move(existing, Path.Combine(RevitHelper.GetUserPath(),
          Path.GetFileNameWithoutExtension(existing) + DateTime.Now.ToString("_yyyyMMdd_HHmmss") + ".rvt"));
      }
      ExternalApplication.Instance.CreateLocal(centralPath, existing);
    }
  }
}
