using Egnyte.Api;
using Egnyte.Api.Bookmarks;
using Egnyte.Api.Files;
using Egnyte.Api.Users;
using RevitPlugin.Utility;
using System;
using System.Threading.Tasks;

namespace RevitPlugin.UI.ViewModel.Helpers
{
    /// <summary>
    /// Wraps Egnyte API calls so each returns a Response marked Success or Error instead of
    /// throwing.
    /// </summary>
    internal class EgnyteApiHelpers
    {
        public FilesClient _filesClient;
        public BookmarkClient _bookmarksClient;
        public UsersClient _users;

        private EgnyteApiHelpers()
        {
            var client = new EgnyteClient(RegistryHelper.Instance.GetToken(), RegistryHelper.Instance.GetDomain());

            _filesClient = client.Files;
            _bookmarksClient = client.Bookmark;
            _users = client.Users;
        }

        /// <summary>
        /// Every access builds a new helper and client from the token and domain stored at that
        /// moment, so a changed token takes effect on the next use.
        /// </summary>
        public static EgnyteApiHelpers Instance
        {
            get
            {
                return new EgnyteApiHelpers();
            }
        }

        /// <summary>
        /// GetUser and ListFileFolders log exceptions. The bookmark calls return Error without
        /// logging.
        /// </summary>
        public async Task<Response> GetUser()
        {
            try
            {
                var userId = RegistryHelper.Instance.GetUserID();
                // ConfigureAwait(false) only keeps the rest of this method off the caller's
                // context. The caller's own await still resumes where it started.
                var user = await _users.GetUser(userId).ConfigureAwait(false);

                return new Response { Status = ResponseStatus.Success, Result = user };
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);

                return new Response { Status = ResponseStatus.Error, Result = null };
            }
        }

        public async Task<Response> ListFileFolders(string path)
        {
            try
            {
                FileOrFolderMetadata response = null;
                response = await _filesClient.ListFileOrFolder(path, true, false, false, false).ConfigureAwait(false);

                return new Response { Status = ResponseStatus.Success, Result = response };
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);

                return new Response { Status = ResponseStatus.Error, Result = null };
            }
        }

        public async Task<Response> ListBookmarks()
        {
            try
            {
                var response = await _bookmarksClient.ListBookmarks().ConfigureAwait(false);

                return new Response { Status = ResponseStatus.Success, Result = response };
            }
            catch (Exception)
            {
                return new Response { Status = ResponseStatus.Error, Result = null };
            }
        }

        public async Task<Response> CreateBookmark(string path)
        {
            try
            {
                var response = await _bookmarksClient.CreateBookmark(path).ConfigureAwait(false);

                return new Response { Status = ResponseStatus.Success, Result = response };
            }
            catch (Exception)
            {
                return new Response { Status = ResponseStatus.Error, Result = null };
            }
        }

        public async Task<Response> DeleteBookmark(string id)
        {
            try
            {
                var response = await _bookmarksClient.DeleteBookmark(id).ConfigureAwait(false);

                return new Response { Status = ResponseStatus.Success, Result = response };
            }
            catch (Exception e)
            {
                // Unlike the other methods, a failed delete puts the exception message in Result
                // rather than null.
                return new Response { Status = ResponseStatus.Error, Result = e.Message };
            }
        }
    }
}
