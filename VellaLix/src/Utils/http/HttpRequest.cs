/*
 * Describes one outgoing call for HttpConnector: URI, method, body bytes, headers and an opaque
 * RespCallbackData object that connect copies into the response. Each instance starts with a copy
 * of the static DEFAULT_HEADERS, filled once in the static constructor with charset, the current
 * thread's culture as Accept-Language, and an n-ua string built from platform, app version,
 * hardware and OS. GetAdditionalHeaders renders n-ua plus an Internet Explorer version read from
 * the registry as raw header text.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace VellaLix.Utils.http
{
    public class HttpRequest : Request
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(HttpRequest).Name);
        
        public static readonly string ENCODING_GZIP = "gzip";
        public static readonly string CONTENT_TYPE_JSON = "application/json;charset=UTF-8";
        public static readonly string HEADER_CONTENT_TYPE = "Content-Type";
        public static readonly string HEADER_CONTENT_ENCODING = "Content-Encoding";

        public static readonly string METHOD_GET = "GET";
        public static readonly string METHOD_PUT = "PUT";
        public static readonly string METHOD_POST = "POST";
        public static readonly string METHOD_DELETE = "DELETE";

        /// <summary>
        /// Cache for the n-ua value, built on first use by GetNuaHeaderVal.
        /// </summary>
        private static string mNuaHeaderVal = string.Empty;

        public static readonly string CHARSET = "UTF-8";
	    private static Dictionary<string,string> DEFAULT_HEADERS = new Dictionary<string, string>();
        private Uri uri = null;
        /// <summary>
        /// Copied at construction, so later setHeader calls do not reach existing requests and
        /// changing one request's headers does not touch the defaults.
        /// </summary>
        private Dictionary<string, string> headers = new Dictionary<string, string>(DEFAULT_HEADERS);
        private string method;
        private byte[] data;

        /// <summary>
        /// Passed through connect into HttpResponse.RespCallbackData; when non-null, connect
        /// returns a 504 response instead of null on failure.
        /// </summary>
        public object RespCallbackData { get; set; }

        static HttpRequest()
        {
            

            DEFAULT_HEADERS.Add("Accept-Charset", CHARSET);
            // The culture is read once at type initialization, for example "en-US".
            DEFAULT_HEADERS.Add("Accept-Language", Thread.CurrentThread.CurrentCulture.ToString());
            DEFAULT_HEADERS.Add("n-ua", GetNuaHeaderVal());
        }

        private static string GetNuaHeaderVal()
        {
            if (mNuaHeaderVal.Length == 0)
            {
                mNuaHeaderVal = "PL=Windows";

                string soft = Common.VersionUtil.getSoftwareVersion();

                if (soft.Contains("."))
                {
                    string[] vals = soft.Split(new char[] { '.' });
                    if (vals.Length >= 4)
                    {
                        mNuaHeaderVal += ("&AV=" + vals[0] + String.Format("{0:D2}", Convert.ToInt32(vals[1])) + String.Format("{0:D2}", Convert.ToInt32(vals[2])));
                        mNuaHeaderVal += ("&DR=" + vals[3]);
                    }
                }

                mNuaHeaderVal += "&MF=" + VellaLix.Utils.Common.SysInfoUtil.getManufacturer();
                mNuaHeaderVal += ("&MO=" + VellaLix.Utils.Common.SysInfoUtil.getModel());
                mNuaHeaderVal += "&OS=" + Common.OperationSystem.getOSVersion();
            }
            return mNuaHeaderVal;
        }

	    public static string GetAdditionalHeaders() {
		    
		    // Lines are joined by CRLF: the n-ua line always, then browser-version when the
		    // registry read succeeds; a missing key throws, is logged, and leaves only the n-ua
		    // line.
		    string head = "n-ua: " + GetNuaHeaderVal();

		    try {        
			    // On a 64-bit OS the 64-bit registry view is opened, so a 32-bit process reads the
			    // native key.
			    using (RegistryKey baseKey = Environment.Is64BitOperatingSystem
					    ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
					    : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
			    using (RegistryKey subKey = baseKey.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer")) {
			    String version = subKey.GetValue("Version") as String;
			    String svcVersion = subKey.GetValue("svcVersion") as String;
			    // svcVersion wins when it is the only value or sorts before Version by
			    // String.Compare: with '9.11.19041.0' and '11.0.19041.0', '1' sorts before '9' so
			    // svcVersion is used. Both missing gives an empty value.
			    if (version == null && svcVersion == null) {
				    version = "";
			    } else if (svcVersion != null) {
				    if (version == null) {
					    version = svcVersion;
				    } else if (String.Compare(version, svcVersion) > 0) {
					    version = svcVersion;
				    }
			    }
                head += "\r\nbrowser-version: " + version;
			    }
		    } catch (Exception) {
			    log.Warn("failed to get browser version.");
		    }

		    return head;
	    }


        

        public static void setHeader(string name, string value) {
		    // Replaces an existing default of the same name; only requests constructed afterwards
		    // see the change.
		    DEFAULT_HEADERS[name] = value;
	    }

	    public HttpRequest(Uri uri) {
		    Uri = uri;
		    RespCallbackData = null;
	    }

	    public Uri Uri {
		    get { return uri; }
		    set { this.uri = value; }
	    }

	    public Dictionary<string, string> Headers {
		    get { return headers; }
		    set { this.headers = value; }
	    }

	    public byte[] Data {
		    get { return data; }
		    set { this.data = value; }
	    }

        public byte[] getData()
        {
            return Data;
        }

	    public void setData(string text) {
		    try {
			    // Stores the UTF-8 bytes; null text throws ArgumentNullException, which is not
			    // caught.
			    data = Encoding.UTF8.GetBytes(text);
		    } catch (EncoderFallbackException e) {
                log.Warn("http request setData error",e);
		    }
	    }

        public void setData(byte[] data)
        {
            try
            {
                // Stores the array reference, so later changes by the caller show up in the body
                // sent.
                this.data = data;
            }
            catch (EncoderFallbackException e)
            {
                log.Warn("http request setData error", e);
            }
        }

	    public string Method {
		    get { return method; }
		    set { this.method = value; }
	    }

	    public bool hasData() {
		    // An empty array counts as data here, unlike HttpResponse.hasData.
		    return data != null;
	    }
    }
}
