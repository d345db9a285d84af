// Stand-in for the cloud storage client library's error: the message and HTTP status of a failed call.
using System;
using System.Net;

namespace Egnyte.Api.Common
{
    public class EgnyteApiException : Exception
    {
        public EgnyteApiException(string message, HttpStatusCode? statusCode = null, Exception innerException = null)
            : base(message, innerException)
        {
            StatusCode = statusCode ?? 0;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
