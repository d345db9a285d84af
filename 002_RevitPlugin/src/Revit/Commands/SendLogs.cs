/*
 * Uploads the plugin's time log and main log, each only if its file exists, and waits for each
 * upload to finish. Success is reported only when the main log upload returns bytes; otherwise a
 * failure dialog is shown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPlugin.Revit.Helpers;
using RevitPlugin.Utility;

namespace RevitPlugin.Revit.Commands {
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class SendLogs : IExternalCommand {
    EgnyteHelper egnyteHelper = new EgnyteHelper();
    public Result Execute(
      ExternalCommandData commandData,
      ref string message,
      ElementSet elements) {
      try {
        if (File.Exists(TimeLogger.timeLoggerPath)) {
          // Task.Run moves the upload off Revit's thread, but reading Result blocks until it ends;
          // the time log's result never affects which dialog appears.
          Task<byte[]> task = Task.Run(() => LogManager.Instance.UploadLog(TimeLogger.timeLoggerPath));
          byte[] bytes = task.Result;
        }
        if (File.Exists(LogManager.logPath)) {
          Task<byte[]> task = Task.Run(() => LogManager.Instance.UploadLog(LogManager.logPath));
          byte[] bytes = task.Result;
          if (bytes != null) {
            new TaskDialog("Logs") {
              MainInstruction = "Logs sent to the developer successfully.",
              TitleAutoPrefix = false
            }.Show();
            return Result.Succeeded;
          }
        }
        
      }
      catch (Exception e) {
        LogManager.Instance.AddExceptionInLog(e);
      }

      // Reached when the main log is missing, its upload returned null or any step threw.
      new TaskDialog("Logs") {
        MainInstruction = "Unable to send the logs to the developer. Please contact Egnyte support.",
        TitleAutoPrefix = false
      }.Show();
      return Result.Succeeded;
    }
  }

 
}
