/*
 * Checks connectivity by sending an authorized GET to the user-info URL with a 10-second timeout.
 * A 401 response or any exception counts as offline, and any other status counts as online. With
 * no readable token it reports online without sending a request. The second overload also passes
 * the status code out and shows no session-expired message, while LogOut clears the stored user
 * and resets the index.
 */
using RevitPlugin.UI.View;

using RevitPlugin.Utility;

namespace RevitPlugin.Revit.Helpers
{
    using System.Diagnostics;

    class NetworkHelper
    {
        /*
         * If able to get HttpStatusCode then it is considered that internet is available
         * 
         * */
        public static bool TestInternet()
        {
            try
            {
                RegistryHelper _registry = RegistryHelper.Instance;

                try
                {
                    // Without a token there is nothing to authorize, so connectivity is assumed.
                    // Lock paths that fall back on this therefore go on to query LockedBy.
                    if (_registry.GetToken() == "")
                        return true;
                }
                catch (System.Exception)
                {
                    return true;
                }

                var userInfoUrl = StringResources.UserInfoUrl();

                System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                client.Timeout = System.TimeSpan.FromSeconds(10);
                client.BaseAddress = new System.Uri(userInfoUrl);

                var oauthHeader = "OAUTH oauth_token=" + _registry.GetToken() + ", oauth_version = 2.0";
                client.DefaultRequestHeaders.Add("Authorization", oauthHeader);

                // GetAsync does not throw on error statuses, so only 401 is treated as failure; a
                // 500 still returns true.
                var res = client.GetAsync(client.BaseAddress).GetAwaiter().GetResult();
                if (res.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // This blocking message box is shown on every call that gets a 401, and
                    // callers in lock loops may trigger it more than once.
                    System.Windows.MessageBox.Show("Your current login session expired. Please login again.");
                    return false;
                }

                var resultContent = res.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                LogManager.Instance.UploadDownloadSuccessEntry("Network Check\t:\tproper internet connetion found.");
                return true;
            }
            catch (System.Exception e)
            {
                LogManager.Instance.UploadDownloadSuccessEntry("Network Check\t:\tNetwork Error.\t" + e.Message);
                LogManager.Instance.AddExceptionInLog(e);
                return false;
            }
        }

        /// <summary>
        /// Works like TestInternet() but writes the response status into httpStatusCode, leaving it
        /// unchanged when the token check returns early or an exception occurs first.
        /// </summary>
        public static bool TestInternet(ref System.Net.HttpStatusCode httpStatusCode)
        {
            try
            {
                RegistryHelper _registry = RegistryHelper.Instance;

                try
                {
                    if (_registry.GetToken() == "")
                        return true;
                }
                catch (System.Exception)
                {
                    return true;
                }

                var userInfoUrl = StringResources.UserInfoUrl();

                System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                client.Timeout = System.TimeSpan.FromSeconds(10);
                client.BaseAddress = new System.Uri(userInfoUrl);

                var oauthHeader = "OAUTH oauth_token=" + _registry.GetToken() + ", oauth_version = 2.0";
                client.DefaultRequestHeaders.Add("Authorization", oauthHeader);

                var res = client.GetAsync(client.BaseAddress).GetAwaiter().GetResult();
                httpStatusCode = res.StatusCode;
                if (res.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return false;
                }

                var resultContent = res.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                LogManager.Instance.UploadDownloadSuccessEntry("Network Check\t:\tproper internet connetion found.");
                return true;
            }
            catch (System.Exception e)
            {
                LogManager.Instance.UploadDownloadSuccessEntry("Network Check\t:\tNetwork Error.\t" + e.Message);
                LogManager.Instance.AddExceptionInLog(e);
                return false;
            }
        }
        /// <summary>
        /// Logs the user out: it may clear browser data, then removes the stored user from the
        /// registry, resetting the index only if that removal succeeded. Exceptions are logged and
        /// swallowed.
        /// </summary>
        public static void LogOut()
        {
            try
            {
                RegistryHelper _registry = RegistryHelper.Instance;
                string logged_with = _registry.GetSSO();
                if (logged_with.Equals("") || logged_with.Equals("1")) //Clear Internet cookies if used OAuth or blank
                {
                    Process.Start("rundll32.exe", "InetCpl.cpl,ClearMyTracksByProcess 2");
                }
                // When removal fails, the index is not cleaned up and only the registry error is
                // shown.
                bool regDeleted = _registry.RemoveUser();

                if (!regDeleted)
                {
                    System.Windows.MessageBox.Show(StringResources.regError, "Registry error");
                }
                else
                {
                    Index.GetIndex().CleanUp();
                }
            }
            catch (System.Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }

        }
    }
}
