/*
 * CantLockFile has an empty body, so calling it has no effect.
 */
namespace RevitPlugin.Revit.Helpers
{
    class MessageHelper
    {
        public static void CantLockFile(string title, string userName)
        {

        }
    }
}
