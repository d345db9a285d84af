// Stand-in for the cloud storage client library: sends one request and reads the JSON answer,
// turning an error status into EgnyteApiException.
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Egnyte.Api.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Egnyte.Api
{
    internal class ServiceHandler
    {
        private readonly HttpClient http;

        public ServiceHandler(HttpClient http)
        {
            this.http = http;
        }

        /// <summary>Escapes each segment of a cloud path ("/Shared/My file.rvt") for a URL.</summary>
        public static string EscapePath(string path)
        {
            var segments = (path ?? "").Replace('\\', '/').Trim('/').Split('/');
            for (var i = 0; i < segments.Length; i++)
            {
                segments[i] = System.Uri.EscapeDataString(segments[i]);
            }

            return string.Join("/", segments);
        }

        public async Task<JToken> Send(HttpMethod method, string relativeUrl, object body = null)
        {
            using (var request = new HttpRequestMessage(method, relativeUrl))
            {
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }

                using (var response = await http.SendAsync(request).ConfigureAwait(false))
                {
                    var text = response.Content == null ? "" : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw ExceptionHelper.FromResponse(response.StatusCode, text);
                    }

                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return null;
                    }

                    // Dates stay text: the service sends them in the HTTP date form, parsed where read.
                    using (var reader = new JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = DateParseHandling.None })
                    {
                        return JToken.ReadFrom(reader);
                    }
                }
            }
        }
    }
}
