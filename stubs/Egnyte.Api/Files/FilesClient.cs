// Stand-in for the cloud storage client library's file-system calls (GET /api/v1/fs/<path>).
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Egnyte.Api.Files
{
    public class FilesClient
    {
        private readonly ServiceHandler service;

        internal FilesClient(ServiceHandler service)
        {
            this.service = service;
        }

        /// <summary>
        /// Metadata of the file or folder at path; a folder lists its content when listContent is
        /// set (hidden names only with includeHidden, only folders or only files when asked), paged
        /// by count/offset and sorted by sortBy ("name", "last_modified", "size") in sortDirection
        /// ("ascending", "descending").
        /// </summary>
        public async Task<FileOrFolderMetadata> ListFileOrFolder(string path, bool listContent = true, bool includeHidden = false,
            bool foldersOnly = false, bool filesOnly = false, int? count = null, int? offset = null,
            string sortBy = null, string sortDirection = null)
        {
            var query = new List<string>
            {
                "list_content=" + (listContent ? "true" : "false"),
                "include_hidden=" + (includeHidden ? "true" : "false"),
                "folders_only=" + (foldersOnly ? "true" : "false"),
                "files_only=" + (filesOnly ? "true" : "false"),
            };
            if (count.HasValue) query.Add("count=" + count.Value);
            if (offset.HasValue) query.Add("offset=" + offset.Value);
            if (sortBy != null) query.Add("sort_by=" + System.Uri.EscapeDataString(sortBy));
            if (sortDirection != null) query.Add("sort_direction=" + System.Uri.EscapeDataString(sortDirection));

            var json = await service.Send(HttpMethod.Get, "api/v1/fs/" + ServiceHandler.EscapePath(path) + "?" + string.Join("&", query)).ConfigureAwait(false);
            return FileOrFolderMetadata.FromJson(json);
        }
    }
}
