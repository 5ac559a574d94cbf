/*
 * Request subtype that only sets Method to POST; URI, headers and body come from HttpRequest.
 */
using System;

namespace VellaLix.Utils.http
{
    public class HttpPost : HttpRequest
    {
        public HttpPost(Uri uri)
            : base(uri)
        {
            Method = METHOD_POST;
        }
    }
}
