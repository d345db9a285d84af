using System;
using System.Net;
using System.Text;

namespace RevitPlugin.Utility
{
    /// <summary>
    /// WebClient with a request timeout in milliseconds, for the calls to the cloud's API.
    /// </summary>
    internal class ExtendedWebClient : WebClient
    {
        public ExtendedWebClient(Uri uri)
        {
            BaseAddress = uri.GetLeftPart(UriPartial.Authority);
            Encoding = Encoding.UTF8;
        }

        public int Timeout { get; set; } = 100000;

        /// <summary>
        /// A client that already carries the signed-in user's token and sends JSON.
        /// </summary>
        public static ExtendedWebClient GetClient(Uri uri, int timeout = 30000)
        {
            ExtendedWebClient wc = new ExtendedWebClient(uri) { Timeout = timeout };
            wc.Headers.Add("Authorization", "OAUTH oauth_token=" + RegistryHelper.Instance.GetToken() + ", oauth_version = 2.0");
            wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
            return wc;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = Timeout;
            return request;
        }
    }
}
