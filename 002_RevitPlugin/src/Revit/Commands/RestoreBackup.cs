using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPlugin.Revit.Helpers;
using RevitPlugin.UI.View;
using RevitPlugin.UI.ViewModel;
using RevitPlugin.Utility;

namespace RevitPlugin.Revit.Commands {
  /// <summary>
  /// Command that downloads a central model with its backup folder from the cloud browser
  /// ("Restore_Backup" mode of EgnyteValidate), keeps that copy out of the cloud work and opens
  /// Revit's Restore Backup on it.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class RestoreBackup : IExternalCommand {
    public static bool isDownloaded = false;
    public static string downloadInfoPath = "";
    private readonly LogManager log = LogManager.Instance;

    public Result Execute(ExternalCommandData commandData,
      ref string message, ElementSet elements) {
      try {
        Utilis.Instance.app = commandData.Application.Application;
        Utilis.Instance.userName = commandData.Application.Application.Username;
        if (RegistryHelper.Instance.GetToken() == "") {
          Index wndw = Index.GetIndex();
          wndw.Title = StringResources.restoreWindowTitle;
          new WindowInteropHelper(wndw).Owner = Process.GetCurrentProcess().MainWindowHandle;
          wndw.ShowDialog();
          if (RegistryHelper.Instance.GetToken() == "")
            return Result.Succeeded;
        }

        isDownloaded = false;
        Utilis.Instance.currentOpenWindow = "Restore_Backup";
        EgnyteConnect ec = new EgnyteConnect();
        ec.DataContext = EgnyteConnectViewModel.OpenDataContext();
        ec.Title = StringResources.restoreWindowTitle;
        new WindowInteropHelper(ec).Owner = Process.GetCurrentProcess().MainWindowHandle;
        ec.ShowDialog();
        Utilis.Instance.currentOpenWindow = "";
        if (isDownloaded) {
          isDownloaded = false;
          Restore(commandData.Application);
        }
      }
      catch (Exception exc) {
        log.UploadDownloadSuccessEntry("Restore backup outer\t" + exc.Message + "\t" + exc.StackTrace);
        TaskDialog.Show("Revit", "Unknown error occured. Please click send logs to report the error to the developers.");
      }

      return Result.Succeeded;
    }

    /// <summary>
    /// The download's info file becomes the restore info, so the restored copy is no longer taken
    /// for the cloud model (IsEgnyteEnabled) and may be synchronized locally
    /// (IsEgnyteEnabledDoubleCheck).
    /// </summary>
    public void Restore(UIApplication uiApp) {
      string restoreInfoPath = Directory.GetParent(downloadInfoPath).Parent.FullName + StringResources.restoreInfo;
      Extensions.FileDelete(restoreInfoPath);
      File.Move(downloadInfoPath, restoreInfoPath);
      uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.RestoreBackup));
    }
  }
}
