using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Egnyte.Api;
using Newtonsoft.Json;
using RevitPlugin.UI.ViewModel.Helpers;
using RevitPlugin.Validators;

namespace RevitPlugin.UI.ViewModel
{
    /// <summary>
    /// Kinds of long running tasks shown in a progress window.
    /// </summary>
    public enum ProgressWindows
    {
        /// <summary>
        /// Each value names one transfer kind, pairing a file category with a direction, upload or
        /// download.
        /// </summary>
        LinkUpload,
        LinkDownload,
        CentralUpload,
        CentralDownload,
        BackupUpload,
        BackupDownload,
    }
}
