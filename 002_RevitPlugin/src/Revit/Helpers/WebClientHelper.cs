/*
 * Declares an empty class with no members.
 */
namespace RevitPlugin.Revit.Helpers
{
    class WebClientHelper
    {
    }
}
