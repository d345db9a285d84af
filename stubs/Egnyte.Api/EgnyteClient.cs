// Stand-in for the cloud storage client library's entry point: one client per token and domain,
// talking HTTPS to https://<domain>.egnyte.com (the cloud server stand-in, stubs/CloudServer).
using System;
using System.Net.Http;
using Egnyte.Api.Bookmarks;
using Egnyte.Api.Files;
using Egnyte.Api.Users;

namespace Egnyte.Api
{
    public class EgnyteClient
    {
        public EgnyteClient(string token, string domain, TimeSpan? timeout = null)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            var http = new HttpClient { BaseAddress = new Uri("https://" + domain + ".egnyte.com/") };
            if (timeout.HasValue)
            {
                http.Timeout = timeout.Value;
            }

            // The service reads the token from this header form, the same one the add-in's own
            // raw requests send.
            http.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "OAUTH oauth_token=" + token + ", oauth_version = 2.0");
            var service = new ServiceHandler(http);
            Files = new FilesClient(service);
            Users = new UsersClient(service);
            Bookmark = new BookmarkClient(service);
        }

        public FilesClient Files { get; }

        public UsersClient Users { get; }

        public BookmarkClient Bookmark { get; }
    }
}
