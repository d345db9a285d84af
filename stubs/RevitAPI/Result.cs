// Stand-in for the host's (Revit's) API: the result of an external command.
namespace Autodesk.Revit.UI
{
    public enum Result { Cancelled = 1, Succeeded = 0, Failed = -1 }
}
