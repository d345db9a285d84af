// Stand-in for the cloud storage client library: builds the exception for an error answer.
using System.Net;
using Egnyte.Api.Common;
using Newtonsoft.Json.Linq;

namespace Egnyte.Api.Exceptions
{
    internal static class ExceptionHelper
    {
        /// <summary>The service answers errors as {"errorMessage": "..."}; other text is used as it is.</summary>
        public static EgnyteApiException FromResponse(HttpStatusCode statusCode, string content)
        {
            var message = content;
            try
            {
                message = (string)JObject.Parse(content)["errorMessage"] ?? content;
            }
            catch (Newtonsoft.Json.JsonException)
            {
            }

            if (string.IsNullOrWhiteSpace(message))
            {
                message = statusCode.ToString();
            }

            return new EgnyteApiException(message, statusCode);
        }
    }
}
