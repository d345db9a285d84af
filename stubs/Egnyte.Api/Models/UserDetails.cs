// Stand-in for the cloud storage client library: a user as the service answers it
// ({"id","username","email","first_name","last_name"}).
namespace Egnyte.Api.Models
{
    public class UserDetails
    {
    }

    /// <summary>A bookmarked folder ({"id","path"}).</summary>
    public class BookmarkDetails
    {
        public string Id { get; set; }
        public string Path { get; set; }
    }
}
