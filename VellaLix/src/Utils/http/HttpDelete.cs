/*
 * Request subtype that only sets Method to DELETE; URI, headers and body come from HttpRequest.
 */
using System;

namespace VellaLix.Utils.http
{
    public class HttpDelete : HttpRequest
    {
        public HttpDelete(Uri uri)
            : base(uri)
        {
            Method = METHOD_DELETE;
        }
    }
}
