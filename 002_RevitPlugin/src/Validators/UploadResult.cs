/*
 * Outcome of an upload, keeping a user's cancellation apart from a failure.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Net.Sockets;
using Egnyte.Api;
using Newtonsoft.Json;
using RevitPlugin.UI.ViewModel;
using RevitPlugin.UI.ViewModel.Helpers;

namespace RevitPlugin.Validators
{
    /// <summary>
    /// Succeeded is the first member, so default(UploadResult) reads as Succeeded.
    /// </summary>
    public enum UploadResult
    {
        Succeeded,
        Failed,
        Cancelled
    }
}
