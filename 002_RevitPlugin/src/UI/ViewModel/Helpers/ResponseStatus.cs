/*
 * Three-state result flag, with None as the default zero value.
 */
using System.Security.Cryptography;

namespace RevitPlugin.UI.ViewModel.Helpers
{
    internal enum ResponseStatus
    {
        None,
        Success,
        Error
    }
}
