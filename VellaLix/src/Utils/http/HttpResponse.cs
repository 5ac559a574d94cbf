/*
 * Result of HttpConnector.connect: status code, body bytes, RespCallbackData carried over from the
 * request, and a header dictionary.
 */
using System.Collections.Generic;

namespace VellaLix.Utils.http
{
    public class HttpResponse
    {
        private byte[] data;
        private int code;
        public object RespCallbackData { get; set; }

        public byte[] Data
        {
            get { return data; }
            set { this.data = value; }
        }

	    /// <summary>
	    /// Defaults to 0, so isSuccess is false until a code is set; a synthesized failure response
	    /// uses 504.
	    /// </summary>
	    public int Code {
		    get { return code; }
		    set { this.code = value; }
	    }

	    public Dictionary<string, string> headers = new Dictionary<string, string>();

	    public bool isSuccess() {
		    return code >= 200 && code < 300;
	    }

	    public bool hasData() {
		    // Requires a non-empty body, unlike HttpRequest.hasData.
		    return data != null && data.Length != 0;
	    }

	    public string getHeader(string key) {
            // Lookup is case-sensitive; a missing key returns null.
            if (headers.ContainsKey(key))
            {
                return headers[key];
            }
            return null;
	    }

	    public void putHeader(string key, string value) {
		    // A duplicate key throws ArgumentException.
		    headers.Add(key, value);
	    }
    }
}
