/*
 * Request subtype that only sets Method to PUT; URI, headers and body come from HttpRequest.
 */
using System;

namespace VellaLix.Utils.http
{
    public class HttpPut : HttpRequest
    {
        public HttpPut(Uri uri)
            : base(uri)
        {
            Method = METHOD_PUT;
        }
    }
}
