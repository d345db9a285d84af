// Stand-in for the cloud storage client library: a user as the service answers it
// ({"id","username","email","first_name","last_name"}).
using Newtonsoft.Json;

namespace Egnyte.Api.Models
{
    public class UserDetails
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }
    }

    /// <summary>A bookmarked folder ({"id","path"}).</summary>
    public class BookmarkDetails
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }
    }
}
