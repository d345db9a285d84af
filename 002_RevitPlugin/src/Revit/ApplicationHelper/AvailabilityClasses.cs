using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitPlugin.Revit.ApplicationHelper {
  public class Availability : IExternalCommandAvailability {
    public bool IsCommandAvailable(UIApplication a, CategorySet b) {
      return true;
    }
  }

  /// <summary>
  /// Enabled when no document is open or the active one is workshared. It is disabled only for a
  /// non-workshared document.
  /// </summary>
  public class BackupRestoreAvailability : IExternalCommandAvailability {
    public bool IsCommandAvailable(UIApplication a, CategorySet b) {
      if (a.ActiveUIDocument == null) return true;
      if (a.ActiveUIDocument.Document.IsWorkshared) return true;
      return false;
    }
  }
}
