/*
 * Two Revit command availability checks: the first always enables its command, and the second
 * enables it only when no document is active or the active document is workshared.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitPlugin.Revit.ApplicationHelper {
  public class Availability : IExternalCommandAvailability {
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) {
      return true;
    }
  }

  public class BackupRestoreAvailability : IExternalCommandAvailability {
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) {
      if (applicationData.ActiveUIDocument == null) return true;
      if (applicationData.ActiveUIDocument.Document.IsWorkshared) return true;
      // An open document that is not workshared disables the command.
      return false;
    }
  }
}
