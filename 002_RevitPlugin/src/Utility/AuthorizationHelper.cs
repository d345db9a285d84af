using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using RevitPlugin.UI.View;
using RevitPlugin.Validators;

namespace RevitPlugin.Utility
{
    /// <summary>
    /// Sign-in against the domain chosen in the sign-in window (DomainWindow.host): the user name
    /// and password give a one-time code, and a code (from the password, SSO or two-factor step)
    /// gives the access token, which is kept in the registry with the domain, host and user.
    /// </summary>
    internal static class AuthorizationHelper
    {
        private const string TokenMethod = "/puboauth/token";

        /// <summary>
        /// credentials is base64 of "username:password". Throws when they are refused.
        /// </summary>
        public static string GetAuthCode(string credentials)
        {
            Uri uri = BuildUri.GetUri(DomainWindow.host, TokenMethod, "response_type=code");
            using (WebClient wc = new WebClient())
            {
                wc.Headers.Add(HttpRequestHeader.Authorization, "Basic " + credentials);
                return JObject.Parse(wc.DownloadString(uri)).Value<string>("code");
            }
        }

        /// <summary>
        /// Exchanges the code for the access token and signs the user in: writes the token, the
        /// domain, the host, the user name and the user's id to the registry. Throws when the code
        /// is refused.
        /// </summary>
        public static void SaveAccessToken(string authCode)
        {
            string host = DomainWindow.host;
            string token;
            using (WebClient wc = new WebClient())
            {
                NameValueCollection form = new NameValueCollection
                {
                    { "grant_type", "authorization_code" },
                    { "code", authCode }
                };
                byte[] reply = wc.UploadValues(BuildUri.GetUri(host, TokenMethod), "POST", form);
                token = JObject.Parse(Encoding.UTF8.GetString(reply)).Value<string>("access_token");
            }

            string userId;
            using (WebClient wc = new WebClient())
            {
                wc.Headers.Add(HttpRequestHeader.Authorization, "OAUTH oauth_token=" + token + ", oauth_version = 2.0");
                userId = JObject.Parse(wc.DownloadString(BuildUri.GetUri(host, "/api/v2/users"))).Value<string>("id");
            }

            RegistryHelper.Instance.WriteTokenValues(new Dictionary<string, string>
            {
                { StringResources.tokenKey, token },
                { StringResources.domainKey, Index.url },
                { "host", host },
                { StringResources.userName, UserNameWindow.UserName },
                { "userId", userId }
            });
        }
    }
}
