using RevitPlugin.UI.Model;

namespace RevitPlugin.UI.ViewModel
{
    /// <summary>
    /// Base of the view models; property change notification comes from Notify.
    /// </summary>
    internal class ViewModelBase : Notify
    {
    }
}
