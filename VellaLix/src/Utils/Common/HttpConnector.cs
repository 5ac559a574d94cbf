/*
 * Sends signed HTTP requests with HttpWebRequest, either on the caller's thread or queued on one
 * of two static Handler workers. connect is the common path: signUri appends a base64 SHA-256 sign
 * query parameter computed by RestStringSign over the path, an optional key and up to 100 body
 * bytes, createWebRequest applies the optional proxy, and the reply body is read fully into an
 * HttpResponse. thread1 serves postExecute and postRunAction, thread2 serves connection tests and
 * content receives, so work on one queue never waits behind the other. HttpPostData builds and
 * signs a multipart upload separately.
 */
using log4net;
using VellaLix.Utils.http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Text;
using System.IO.Compression;

namespace VellaLix.Utils.Common
{
    public class HttpConnector
    {
        /// <summary>
        /// Each worker runs its queued work strictly in order, so a slow request delays everything
        /// behind it on the same queue.
        /// </summary>
        private static Handler thread1 = new Handler("HttpRun0");
        private static Handler thread2 = new Handler("HttpRun1");
        private static readonly ILog log = LogManager.GetLogger(typeof(HttpConnector).Name);
        private const int SIGN_DATA_MAX_LEN = 100;

        /// <summary>
        /// An empty host or a port of -1 means no proxy; see createWebRequest.
        /// </summary>
        private static string mProxyHost = string.Empty;
        private static int mProxyPort = -1;
        public static void SetProxy(string host, int port)
        {
            if (host == null)
                host = string.Empty;

            mProxyHost = host;
            mProxyPort = port;
        }

        public static void shutdown()
        {
            thread1.shutdown();
            thread2.shutdown();
        }

        public static void initServerAuthCallback() {

            // Adds a process-wide certificate check that accepts a server only when there are no
            // SSL policy errors, logging the sender, certificate and errors otherwise.
            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, error) => {

                if (error == System.Net.Security.SslPolicyErrors.None) {
                    return true;
                } else {
                    log.Error("Fail to auth server:" + "sender=" + sender.ToString()
                        + "cert=" + (cert == null ? "null" : cert.ToString())
                        + "error=" + error.ToString());
                    return false;
                }
            };
        }

        //forward request by url must be added sign paremeter
        public static bool HttpPostData(string url, string pathAndQuery, int timeOut, Dictionary<string, MemoryStream> data, string key) {
            // Builds the whole multipart body in memory, one octet-stream part per entry named and
            // filed by its key, signs its first bytes, then sends it and returns true only for a
            // 2xx status. url must already contain a query, since sign is appended with '&'.
            HttpWebRequest webRequest = null;
            // The boundary is the current tick count in hex, so it differs between calls.
            string boundary = "---------------" + DateTime.Now.Ticks.ToString("x");
            byte[] startBoundaryBytes = Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
            byte[] lineBreakBytesBytes = Encoding.ASCII.GetBytes("\r\n");
            byte[] endBoundaryBytes = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");	//extra '--' as HTTP multipart end boundary

            //construct multipart content
            using (MemoryStream requestStream = new MemoryStream())
            {
                foreach (KeyValuePair<string, MemoryStream> entry in data)
                {
                    requestStream.Write(startBoundaryBytes, 0, startBoundaryBytes.Length);

                    string header = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n",
                    entry.Key, entry.Key);
                    byte[] headdata = System.Text.Encoding.UTF8.GetBytes(header);
                    requestStream.Write(headdata, 0, headdata.Length);

                    entry.Value.WriteTo(requestStream);
                    requestStream.Write(lineBreakBytesBytes, 0, lineBreakBytesBytes.Length);
                }
                requestStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);

                // sign the url
                long min_length = Math.Min(requestStream.Length, SIGN_DATA_MAX_LEN);
                // Only the first SIGN_DATA_MAX_LEN bytes are signed: a 250-byte body signs bytes 0
                // to 99, a 60-byte body all 60.
                byte[] signData = new byte[min_length];
                // Writing left the position at the end, so it is rewound before reading the
                // prefix.
                requestStream.Position = 0;
                requestStream.Read(signData, 0, (int)min_length);
                string sign = generateSign(pathAndQuery, signData, key);
                url += "&sign=" + sign;

                webRequest = createWebRequest(url);
                webRequest.Method = "POST";
                webRequest.Timeout = timeOut;
                webRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                // ContentLength must be set before GetRequestStream is called.
                webRequest.ContentLength = requestStream.Length;

                Stream requestOutput = null;
                try
                {
                    requestOutput = webRequest.GetRequestStream();
                    requestStream.Position = 0;
                    int readLength = 0;
                    // Copies the body to the connection through the static 1024-byte buffer.
                    while ((readLength = requestStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        requestOutput.Write(buffer, 0, readLength);
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("HttpPostData fail " + ex.Message);
                    // A failure while writing returns false without reading any response.
                    return false;
                }
                finally
                {
                    if (requestOutput != null)
                    {
                        requestOutput.Close();
                    }
                }
            }

            if (webRequest == null)
            {
                return false;
            }

            HttpWebResponse httpResp = null;
            bool ret = false;
            try
            {
                httpResp = (HttpWebResponse)webRequest.GetResponse();

                int code = (int)httpResp.StatusCode;
                if (code < 300 && code >= 200)
                {
                    ret = true;
                }
            }
            catch (WebException webEx)
            {
                // An HTTP error status arrives as a WebException; its response is kept only so
                // finally can close it, and ret stays false.
                httpResp = (HttpWebResponse)webEx.Response;
            }
            finally
            {
                if (httpResp != null) {
                    httpResp.Close();
                }
            }
            // Abort releases the connection whether or not a response was read.
            webRequest.Abort();

            return ret;
        }

        /// <summary>
        /// Managed SHA-256 from RestStringSign over path, key and up to 100 body bytes, rendered as
        /// standard base64.
        /// </summary>
        private static string generateSign(string pathAndQuery, byte[] data, string key)
        {
            byte[] signBytes = RestStringSign.sign(pathAndQuery, data, key);
            string sign = Convert.ToBase64String(signBytes);
            return sign;
        }

        //add method execute for data upload
        public static void postRunAction(System.Action cmd)
        {
            // Runs on thread1, so it is serialized with postExecute requests.
            thread1.postAction(cmd);
        }

        public static HttpResponse sendExecute(http.HttpRequest request, int timeout = 30, System.Action<long> onDataSendLen = null)
        {
            // Blocks the calling thread for the whole request; the empty key selects the native
            // digest in signUri, and timeout is in seconds.
            return connect(request, string.Empty, timeout, onDataSendLen);
        }

        //execute uri and callback.
        public static void postExecute(http.HttpRequest request, System.Action<HttpResponse> onDone, int timeout = 30, System.Action<long> onDataSendLen = null)
        {
            // onDone runs on thread1 and gets null when connect produced no response; exceptions
            // it throws are logged and swallowed so the worker keeps going.
            thread1.postAction(delegate()
            {
                HttpResponse response = null;

                response = connect(request, string.Empty, timeout, onDataSendLen);

                try
                {
                    onDone(response);
                }
                catch (System.Exception e)
                {
                    if (response != null)
					{
					    log.Info("HttpConnector, exception in onDone, response headers:" + response.headers.ToString());
					}

                    log.Info("HttpConnector, exception in onDone, exception:" + e.StackTrace);
                }
            }
            );
        }

        //Execute uri for conenct test
        public static void postExecuteConnectTest(http.HttpRequest request,System.Action<HttpResponse> onDone,int timeout)
        {
            // Same as postExecute but on thread2 and without progress reporting.
            thread2.postAction(delegate()
            {
                HttpResponse response = null;
                response = connect(request, string.Empty, timeout);

                try
                {
                    onDone(response);
                }
                catch (System.Exception e)
                {
                    if (response != null)
                    {
                        log.Info("HttpConnector, exception in onDone, response headers:" + response.headers.ToString());
                    }

                    log.Info("HttpConnector, exception in onDone, exception:" + e.StackTrace);
                }
            }
            );
        }

        public static void postExecuteForContentRecv(HttpRequest request, string key, Action<HttpResponse> onDone, Action<Exception> onException) {
            // Signs with the given key and a fixed 10 s timeout; a null result is reported as
            // onException(null), an exception from onDone also goes to onException, and failures
            // inside onException are only logged.
            thread2.postAction(() => {
                try
                {
                    HttpResponse resp = connect(request, key, 10);

                    if (resp == null) {
                        onException(null);
                    } else {
                        onDone(resp);
                    }                    
                }
                catch (Exception e)
                {
                    try {
                        onException(e);
                    } catch (Exception ex) {
                        log.Warn("onException exception ", ex);
                    }
                }
            });
        }

        private static string replaceQueryPhoneURLCode(string QueryString)
        {
            // In a query string '+' decodes as a space, so a plus right after 'phone=' is
            // percent-encoded: 'phone=+8612' becomes 'phone=%2B8612'.
            QueryString = QueryString.Replace("phone=+", "phone=%2B");
            return QueryString;
        }

        protected static HttpResponse connect(http.HttpRequest request, string key, int timeout, Action<long> onDataSendLen = null)
        {
            // Returns an HttpResponse for a 2xx reply or an HTTP error status, and null for other
            // failures unless RespCallbackData is set, in which case finally makes up a 504
            // response.
            HttpResponse response = null;
            HttpWebRequest webRequest = null;
            HttpWebResponse respFromServer = null;
            Stream sendToServerStream = null;
            Stream recvFromServerStream = null;

            try
            {
                Uri mySignedUri = signUri(request.Uri, request.Data, key);
                string strMySignedUri = mySignedUri.ToString();

				// The same phone rewrite is applied inside signUri to the signed path, so the path
				// that was signed matches the one sent.
				strMySignedUri = replaceQueryPhoneURLCode(strMySignedUri);
				
				Uri keepMyUri = ResourceHelper.CreateUri(strMySignedUri);

				webRequest = createWebRequest(strMySignedUri);

                webRequest.Method = request.Method;
                // Seconds to milliseconds: the default 30 becomes 30000.
                webRequest.Timeout = timeout * 1000;
                webRequest.ContentLength = (request.Data == null ? 0 :request.Data.Length);
                webRequest.Accept = "application/json";
                webRequest.ContentType = HttpRequest.CONTENT_TYPE_JSON;

                foreach (KeyValuePair<string, string> head in request.Headers)
                {
                    webRequest.Headers.Add(head.Key, head.Value);
                }

                webRequest.AutomaticDecompression = DecompressionMethods.GZip;

                if (request.Data != null)
                {
                    if (onDataSendLen != null)
                    {
                        // With progress reporting the body is not buffered, so each chunk is
                        // written to the connection before its size is reported.
                        webRequest.AllowWriteStreamBuffering = false;
                    }

                    sendToServerStream = webRequest.GetRequestStream();

                    if (onDataSendLen == null)
                    {
                        sendToServerStream.Write(request.Data, 0, request.Data.Length);
                    }
                    else
                    {
                        long start = 0;
                        // A 10000-byte body is sent as 4096, 4096 and 1808 bytes with one callback
                        // per chunk; an empty body runs the loop once and reports 0.
                        long PER_DATA_SIZE = 4 * 1024;
                        do{
                            long bytesToSend = (request.Data.Length - start > PER_DATA_SIZE) ? PER_DATA_SIZE : (request.Data.Length - start);
                            sendToServerStream.Write(request.Data,(int)start,(int)bytesToSend);
                            start += bytesToSend;
                            onDataSendLen(bytesToSend);
                        } while (start < request.Data.Length);
                    }
                }

                respFromServer = (HttpWebResponse)webRequest.GetResponse();

                if(respFromServer!=null)
                {
                    // A body still marked gzip is wrapped for decompression here.
                    if (respFromServer.ContentEncoding.ToLower().Contains("gzip"))
                    {
                        recvFromServerStream = new GZipStream(respFromServer.GetResponseStream(), CompressionMode.Decompress);
                    }
                    else
                    {
                        recvFromServerStream = respFromServer.GetResponseStream();
                    }

                    response = new HttpResponse();
                    response.RespCallbackData = request.RespCallbackData;

                    // The whole body is read into memory; reply headers are not copied into
                    // response.headers.
                    using (var copyStream = new MemoryStream())
                    {
                        recvFromServerStream.CopyTo(copyStream);
                        response.Code = (int)respFromServer.StatusCode;
                        response.Data = copyStream.ToArray();
                    }
                }
            }
            catch (WebException WebEx)
            {
                log.Error("connect, failed to invoke uri:" + request.Uri.ToString());
                log.Error("connect, WebException=" + WebEx.ToString());

                // Only HTTP status errors carry a body: its text is stored re-encoded as UTF-8
                // along with the status code. Timeouts and connection failures leave response
                // null.
                if (WebEx.Status == WebExceptionStatus.ProtocolError)
                {
                    using (Stream responseStream = WebEx.Response.GetResponseStream()) {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            string content = reader.ReadToEnd();
                            response = new http.HttpResponse();
                            response.RespCallbackData = request.RespCallbackData;
                            response.Data = System.Text.Encoding.UTF8.GetBytes(content);
                        }
                    }
                    response.Code = (int)((HttpWebResponse)WebEx.Response).StatusCode;
                }
            }
            catch (System.Exception e)
            {
                // Leaves response as it was: null before the response object exists, or with Code
                // 0 and no Data if reading the body failed.
                log.Error(e.StackTrace);
            }
            finally {
                if (webRequest != null)
                    webRequest.Abort();
                if (sendToServerStream != null)
                    sendToServerStream.Close();
                if (recvFromServerStream != null)
                    recvFromServerStream.Close();
                if (respFromServer != null)
                    respFromServer.Close();

                // The synthetic 504 lets callers that set RespCallbackData get their object back
                // even when no reply arrived.
                if (request.RespCallbackData != null && response == null) {
                    response = new http.HttpResponse();
                    response.RespCallbackData = request.RespCallbackData;
                    response.Code = 504;
                }
            }

            return response;
        }

        public static Uri signUri(Uri uri, byte[] urlData, string key)
        {
            StringBuilder builder = new StringBuilder(uri.ToString());

            bool queryFlag = (uri.Query != null && uri.Query.Length > 0);
            string pathAndQuery = uri.PathAndQuery;
     		
     		
     		pathAndQuery = replaceQueryPhoneURLCode(pathAndQuery);
     		
            byte[] signBytes = null;
            if (key.Length == 0)
            {
                signBytes = RestStringSign.sign(pathAndQuery, urlData);
            }
            else
            {
                signBytes = RestStringSign.sign(pathAndQuery, urlData, key);
            }

            string sign = "sign=" + Convert.ToBase64String(signBytes, 0, signBytes.Length);

            if (queryFlag)
            {
                builder.Append("&");
            }
            else
            {
                builder.Append("?");
            }
            builder.Append(sign);

            try
            {
                return ResourceHelper.CreateUri(builder.ToString());
            }
            catch (UriFormatException e)
            {
                log.Warn("sign url error.", e);
                // On UriFormatException the unsigned uri is returned.
                return uri;
            }
        }

	    public static HttpWebRequest createWebRequest(string url) {
		    // A proxy is used only when a non-empty host and a port other than -1 are both set;
		    // otherwise Proxy is null, so the request connects directly and ignores any system
		    // proxy.
		    HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);

		    if (-1 != mProxyPort && mProxyHost.Length>0) {
			    request.Proxy = new WebProxy(mProxyHost, mProxyPort); 
		    } else {
			    request.Proxy = null;
		    }
		    return request;
	    }

        /// <summary>
        /// Shared by every HttpPostData call.
        /// </summary>
        private static byte[] buffer = new byte[1024];
    }
}
