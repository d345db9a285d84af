// Stand-in for the cloud storage client library's user calls (GET /api/v2/users/<id>).
using System.Net.Http;
using System.Threading.Tasks;
using Egnyte.Api.Models;

namespace Egnyte.Api.Users
{
    public class UsersClient
    {
        private readonly ServiceHandler service;

        internal UsersClient(ServiceHandler service)
        {
            this.service = service;
        }

        public async Task<UserDetails> GetUser(long id)
        {
            var json = await service.Send(HttpMethod.Get, "api/v2/users/" + id).ConfigureAwait(false);
            // UserDetails declares no members in this stub, so none of the answer's fields are
            // kept, unlike the library's user type.
            return json.ToObject<UserDetails>();
        }
    }
}
