/*
 * Request subtype that only sets Method to GET; URI, headers and body come from HttpRequest.
 */
using System;

namespace VellaLix.Utils.http
{
    public class HttpGet : HttpRequest
    {
        public HttpGet(Uri uri)
            : base(uri)
        {
            Method = METHOD_GET;
        }
    }
}
