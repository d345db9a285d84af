// Stand-in for the cloud storage client library's bookmark calls (/api/v1/bookmarks).
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Egnyte.Api.Models;

namespace Egnyte.Api.Bookmarks
{
    public class BookmarkClient
    {
        private readonly ServiceHandler service;

        internal BookmarkClient(ServiceHandler service)
        {
            this.service = service;
        }

        public async Task<List<BookmarkDetails>> ListBookmarks()
        {
            var json = await service.Send(HttpMethod.Get, "api/v1/bookmarks").ConfigureAwait(false);
            return json["bookmarks"].ToObject<List<BookmarkDetails>>();
        }

        /// <summary>Bookmarks the folder at path and returns the new bookmark's id.</summary>
        public async Task<string> CreateBookmark(string path)
        {
            var json = await service.Send(HttpMethod.Post, "api/v1/bookmarks", new { path }).ConfigureAwait(false);
            return (string)json["id"];
        }

        public async Task<bool> DeleteBookmark(string id)
        {
            await service.Send(HttpMethod.Delete, "api/v1/bookmarks/" + System.Uri.EscapeDataString(id)).ConfigureAwait(false);
            return true;
        }
    }
}
