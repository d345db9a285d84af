/*
 * Two Revit external event handlers whose Execute bodies do nothing; raising either event only
 * runs an empty method, and GetName returns its label.
 */
using Autodesk.Revit.UI;

namespace RevitPlugin.Revit.Helpers
{
    class WorksetHandle : IExternalEventHandler
    {
        public void Execute(UIApplication uiapp)
        {
        }

        public string GetName()
        {
            return "WorksetHandle.";
        }
    }

    class ReloadLatestHandle : IExternalEventHandler
    {
        public void Execute(UIApplication uiapp)
        {
        }

        public string GetName()
        {
            return "ReloadLatestHandle.";
        }
    }
}
