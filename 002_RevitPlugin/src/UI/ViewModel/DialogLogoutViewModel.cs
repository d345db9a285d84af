/*
 * An empty view model that adds nothing to ViewModelBase.
 */
using System.Windows;
using RevitPlugin.UI.View;

namespace RevitPlugin.UI.ViewModel
{
    internal class DialogLogoutViewModel :ViewModelBase
    {

    }
}
