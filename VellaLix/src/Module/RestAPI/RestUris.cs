/*
 * Builds the HTTP, HTTPS and WebSocket addresses a client uses to reach its cloud service, and the
 * web-page URL templates it opens, from state held on one RestUris instance. The constructor fixes
 * the path prefixes and the device-type query suffix from the WinDeviceType. Afterwards callers
 * assign the server address and ports, the security and customer keys, the user and device ids and
 * the server configuration object. Every getter reads those fields when it is called, so a URI
 * built before they are set carries their defaults. Most getters pass a path and query to the
 * private httpUri overloads, which add a scheme and port and join the query. The rest concatenate
 * onto hosts taken from mServerCofig and return null or an empty string while it is missing.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Diagnostics;
using log4net;
using VellaLix.Service.Types;
using VellaLix.Utils.Common;
using VellaLix.Utils;

namespace VellaLix.Module.RestAPI
{
    /// <summary>
    /// Keeps per-session request values in public fields and fixed prefixes in private ones. Each
    /// getter assembles a string from the current field values and passes it to
    /// ResourceHelper.CreateUri, or returns the string itself as a template.
    /// </summary>
    public class RestUris
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RestUris).Name);

        /// <summary>
        /// Set by the constructor and read again by getLogin, getVersion, getValidatePwd and the
        /// meeting-action getters. Reassigning this public field later changes those branches. It
        /// does not change the prefixes or mUrlDeviceType, which the constructor has already fixed.
        /// </summary>
        public WinDeviceType mDeviceType;

        /// <summary>
        /// The only value that differs between the BRUCE and non-BRUCE prefixes. It is read only by
        /// getLogin.
        /// </summary>
        private string mLoginPathPrefix = string.Empty;
        /// <summary>
        /// v3 prefix shared by most endpoints. Several getters concatenate it into a string.Format
        /// pattern, so it must contain no braces.
        /// </summary>
        private string mPathPrefix = string.Empty;
        /// <summary>
        /// Read by getIncomingCallUriInfo, getCallUriInfo and getRemoteUriInfo.
        /// </summary>
        private string mPathPrefixV4 = string.Empty;
        /// <summary>
        /// Read by getSoftSignUri and getPortExpire.
        /// </summary>
        private string mPathPrefixV1 = string.Empty;

        public string enterpriseId = string.Empty;
        /// <summary>
        /// Sent as the model parameter by getFeatureProvision. getScreenSaverUrl takes its own
        /// model argument and does not read this field.
        /// </summary>
        public string model = string.Empty;
        // 下面是一些通用的请求参数
        // 1. userid
        public Int64 userid = 0;
        // 2. deviceid
        public Int64 deviceId = 0;
        // 2. deviceType
        public int deviceType()
        {
            // Returns the numeric code 7 for BRUCE and 5 for every other device type.
            // getGalvelioNumber writes deviceType=7 into its query directly and does not call this
            // method.
            if (mDeviceType == WinDeviceType.BRUCE)
            {
                return 7;
            }
            else
            {
                return 5;
            }
        }
        /// <summary>
        /// Taken once from VersionUtil at construction. It is then sent as the version parameter of
        /// the web-page templates, so assigning it later changes every template built afterwards.
        /// </summary>
        public string mH5Version = VersionUtil.getSoftwareVersion();
        /// <summary>
        /// Session key put into the securityKey parameter of most URIs. Because it is read on each
        /// call, a URI built before it is assigned carries securityKey= with no value.
        /// </summary>
        public string mSecureKey = "";
        /// <summary>
        /// While this is null, the getters that need it return null (Uri getters) or an empty
        /// string (template getters). The crash, recording and AI upload getters fall back to
        /// mServer instead.
        /// </summary>
        public ServerConfigResponse mServerCofig = null;
        private int mHttpPort;
        public int HttpPort { get => mHttpPort; set => mHttpPort = value; }

        private int mHttpsPort;
        public int HttpsPort {
            get => mHttpsPort; set => mHttpsPort = value;
        }
        /// <summary>
        /// Recomputed on every read: "private" when the software version string starts with "10",
        /// "public" otherwise.
        /// </summary>
        private string Cloudsoftversion { 
            get
            {
                return VersionUtil.getSoftwareVersion().StartsWith("10") ? "private" : "public";
            }
        }
        /// <summary>
        /// Base host for most endpoints. A bare host name gets https and the HTTPS port from
        /// httpUri. A string containing "//" is parsed by httpUri with UriBuilder.
        /// </summary>
        private string mServer = string.Empty;
        /// <summary>
        /// Identical for both device types. It is read by getCustomizedFeatures and
        /// getFeatureProvision.
        /// </summary>
        private string mConfigPrefix = string.Empty;
        /// <summary>
        /// Sent as customizedkey. It stays empty until SetCustomerKey is called.
        /// </summary>
        private String mCustomerKey = "";

        /// <summary>
        /// Begins with '&amp;', so it can only be appended after a query that already has at least
        /// one parameter.
        /// </summary>
        private String mUrlDeviceType = "";
        /// <summary>
        /// The two branches differ only in the login prefix and the device-type suffix.
        /// DISPATCHER_CLIENT and every other non-BRUCE type take the second branch and get the
        /// DEVTYPE_TEXAS suffix.
        /// </summary>
        public RestUris(WinDeviceType deviceType)
        {
            mDeviceType = deviceType;
            if (deviceType == WinDeviceType.BRUCE)
            {
                mLoginPathPrefix = "/api/rest/v3/bruce/";
                mConfigPrefix = "/api/rest/v3/galvelio/";
                mPathPrefix = "/api/rest/v3/en/";
                mPathPrefixV4 = "/api/rest/v4/en/";
                mPathPrefixV1 = "/api/rest/v1/en/";
                mUrlDeviceType = "&deviceType=" + GlobalDefs.DEVTYPE_BRUCE;
            }
            else
            {
                mLoginPathPrefix = "/api/rest/v3/en/";
                mConfigPrefix = "/api/rest/v3/galvelio/";
                mPathPrefix = "/api/rest/v3/en/";
                mPathPrefixV4 = "/api/rest/v4/en/";
                mPathPrefixV1 = "/api/rest/v1/en/";
                mUrlDeviceType = "&deviceType=" + GlobalDefs.DEVTYPE_TEXAS;
            }
        }
        private Uri httpUri(string host, string path, string query, string fragment)
        {
            string uriString = string.Empty;
            // The test for "//" is what separates a bare host name from a full address with a
            // scheme. A bare host is glued to path as text, so no parsing happens in that branch.
            if (host.IndexOf("//") == -1)
            {
                host = host + ":" + mHttpsPort;
                uriString = "https://" + host + path;
            }
            else
            {
                // UriBuilder parses any "?…" that callers have already placed inside path, so that
                // query survives. Only https and http get their port replaced; any other scheme
                // keeps its own port.
                UriBuilder ub = new UriBuilder(host + path);
                if (ub.Scheme == "https")
                {
                    ub.Port = mHttpsPort;
                }
                else if (ub.Scheme == "http")
                {
                    ub.Port = mHttpPort;
                }

                uriString = ub.Uri.ToString();
            }
            // A null or empty query adds nothing. Otherwise '&' is used when the URI already has
            // '?', for example "/x?a=1" plus "b=2" gives "/x?a=1&b=2", and '?' is used when it has
            // none.
            if (query != null && query != "")
            {
                if (uriString.Contains("?"))
                {
                    uriString = uriString + "&" + query;
                }
                else
                {
                    uriString = uriString + "?" + query;
                }
            }
            return ResourceHelper.CreateUri(uriString);
        }
        private Uri httpUri(string host, string path, string query)
        {
            string uriString = string.Empty;
            if (host.IndexOf("//") == -1)
            {
                uriString = "https://" + host + path;
            }
            else
            {
                uriString = host + path;
            }
            if (query != null && query != "")
            {
                if (uriString.Contains("?"))
                {
                    uriString = uriString + "&" + query;
                }
                else
                {
                    uriString = uriString + "?" + query;
                }
            }
            return ResourceHelper.CreateUri(uriString);
        }

        /// <summary>
        /// Replaces only the host; both ports keep whatever values they had.
        /// </summary>
        public void SetServerAddress(string address)
        {
            mServer = address;
        }

        /// <summary>
        /// Sets the host and both ports together, which the four-argument httpUri needs before it
        /// can produce the right port.
        /// </summary>
        public void SetServerAddress(DBAddressInfo info)
        {
            mServer = info.mServerAddress;
            mHttpPort = info.mHttpPort;
            mHttpsPort = info.mHttpsPort;
        }

        public void SetCustomerKey(string customerKey)
        {
            mCustomerKey = customerKey;
        }

        /// <summary>
        /// Builds the WebSocket address by plain concatenation onto accessServer, so no scheme or
        /// port is added here. Returns null while mServerCofig is null.
        /// </summary>
        public Uri getPushServerUri()
        {
            string query = string.Empty;
            string uriString = string.Empty;
            if (mServerCofig == null) return null;
            query = string.Format("securityKey={0}", mSecureKey) + mUrlDeviceType;
            uriString = mServerCofig.accessServer + "/websocket/message?" + query;
            return ResourceHelper.CreateUri(uriString);
        }

        /// <summary>
        /// Same WebSocket endpoint as getPushServerUri, but the query carries only the serial
        /// number: no security key and no device-type suffix.
        /// </summary>
        public Uri getWaitActivate(string deviceSn)
        {
            if (mServerCofig == null) return null;
            string query = string.Format("deviceSn={0}", deviceSn);
            string uriString = mServerCofig.accessServer + "/websocket/message?" + query;
            return ResourceHelper.CreateUri(uriString);
        }
        /// <summary>
        /// The deviceId argument, not the deviceId field, fills the singular "device/{0}" path
        /// segment.
        /// </summary>
        public Uri getDeviceConfigUri(Int64 deviceId)
        {
            string path = string.Format(mPathPrefix + "device/{0}/configs", deviceId);
            string query = string.Format("securityKey={0}", mSecureKey) + mUrlDeviceType;
            return httpUri(mServer, path, query, null);

        }
        /// <summary>
        /// Uses the plural "devices/{0}" segment and the same security-key and device-type query as
        /// getDeviceConfigUri.
        /// </summary>
        public Uri getUICustomization(Int64 deviceId)
        {
            string path = string.Format(mPathPrefix + "devices/{0}/uicustomization", deviceId);
            string query = string.Format("securityKey={0}", mSecureKey) + mUrlDeviceType;
            return httpUri(mServer, path, query, null);
        }
        /// <summary>
        /// The format pattern has no placeholder, so the path is the same for every deviceId. The
        /// query carries customizedkey in place of securityKey.
        /// </summary>
        public Uri getCustomConfigUri(Int64 deviceId)
        {
            string path = string.Format(mPathPrefix + "clientcustomization", deviceId);
            string query = string.Format("customizedkey={0}", mCustomerKey) + mUrlDeviceType;
            return httpUri(mServer, path, query, null);
        }

        /// <summary>
        /// The query has the security key but no device-type suffix.
        /// </summary>
        public Uri getUserObserverPermission(Int64 deviceId, Int64 userId)
        {
            string path = string.Format(mPathPrefix + "galvelio/{0}/user/{1}/config", deviceId, userId);
            string query = string.Format("securityKey={0}", mSecureKey);
            return httpUri(mServer, path, query, null);
        }

        public Uri getUpdateGalvelioStatus()
        {
            string query = string.Format("securityKey={0}", mSecureKey);
            return httpUri(mServer, mPathPrefix+"nemostatus", query, null);
        }

        /// <summary>
        /// Reads the deviceId field, not an argument. It always sends deviceType=7, whatever
        /// mDeviceType is.
        /// </summary>
        public Uri getGalvelioNumber()
        {
            string path = string.Format(mPathPrefix + "device/{0}/galvelio_number", deviceId);
            string query = string.Format("securityKey={0}&deviceType=7", mSecureKey);
            return httpUri(mServer, path, query, null);
        }

        public Uri getUnbind(Int64 deviceId, string deviceSn)
        {
            string path = string.Format(mPathPrefix + "galvelio/{0}/unbindItself", deviceId);
            string query = string.Format("deviceSn={0}&&securityKey={1}", deviceSn, mSecureKey);
            return httpUri(mServer, path, query, null);
        }

        /// <summary>
        /// Server-configuration request authenticated by the security key and tagged with the
        /// device-type suffix.
        /// </summary>
        public Uri getConfig()
        {
            string query = string.Format("securityKey={0}", mSecureKey) + mUrlDeviceType;
            return httpUri(mServer, mPathPrefix + "getServerConfig", query, null);
        }

        /// <summary>
        /// Same getServerConfig endpoint as getConfig, but without a security key. The serial
        /// number and fixed version, model and os values are sent in their place.
        /// </summary>
        public Uri getGalvelioRoomConfig(string sn)
        {
            string query = string.Format("galvelioSn={0}&softVersion=1.0.0-12345&hardVersion=1.0.0&model=bruce&os=0.0.1-001&deviceType=7", sn);
            return httpUri(mServer, mPathPrefix + "getServerConfig", query, null);
        }

        /// <summary>
        /// No query at all is added, so the request carries no key.
        /// </summary>
        public Uri getAnonymousLoginUrl()
        {
            return httpUri(mServer, mPathPrefix + "anonymous/login", null, null);
        }

        /// <summary>
        /// BRUCE uses its own login prefix with loginv2. DISPATCHER_CLIENT uses a literal v3 path.
        /// Every other type uses the login prefix plus its customer key.
        /// </summary>
        public Uri getLogin()
        {
            if(mDeviceType == WinDeviceType.BRUCE)
            {
                return httpUri(mServer, mLoginPathPrefix + "loginv2", null, null);
            }
            else if(mDeviceType == WinDeviceType.DISPATCHER_CLIENT)
            {
                return httpUri(mServer, "/api/rest/v3/en/loginwithauth", null, null);
            }
            else
            {
                return httpUri(mServer, mLoginPathPrefix + "login", "customizedkey=" + mCustomerKey, null);
            }
        }

        /// <summary>
        /// callUrl is inserted into the query as given, without escaping.
        /// </summary>
        public Uri getDefaultSite(string callUrl)
        {
            string path = mPathPrefix + "auto/netToolServer";
            string query = string.Format("securityKey={0}&callUrl={1}", mSecureKey, callUrl);
            return httpUri(mServer, path, query, null);
        }

        public Uri getcloudMeetingNum(string meetingNum)
        {
            string path = mPathPrefix + "buffet/room/cloudMeetingNum";
            string query = string.Format("meetingNum={0}&securityKey={1}", meetingNum, mSecureKey);
            return httpUri(mServer, path, query, null);
        }

        /// <summary>
        /// Passing an empty query makes httpUri add no '?', so the URI ends at the path.
        /// </summary>
        public Uri getSoftSignUri()
        {
            string path = mPathPrefixV1 + "vote/sign";
            return httpUri(mServer, path, "", null);
        }

        /// <summary>
        /// The BRUCE path is fixed here, whatever mDeviceType is.
        /// </summary>
        public Uri getBruceTouchLogin()
        {
            return httpUri(mServer, "/api/rest/v3/bruce/soft/login", null, null);
        }

        public Uri getBruceTouchLicenseActive()
        {
            return httpUri(mServer, "/api/rest/v3/bruce/soft/activation", null, null);
        }

        public Uri getLogout()
        {
            // The userid field fills the path, so it must be set before logout is built. The query
            // sends both keys.
            string path = string.Format(mPathPrefix + "{0}/logout", userid);
            string query = string.Format("securityKey={0}&customizedkey={1}", mSecureKey, mCustomerKey);
            return httpUri(mServer, path, query, null);
        }

        //device list
        public Uri getDevicesList()
        {
            string query;
            // userid.ToString() yields the same digits that string.Format would produce from the
            // number itself.
            query = string.Format("securityKey={0}", mSecureKey) + mUrlDeviceType;
            string path = string.Format(mPathPrefix + "user/{0}/nemos", userid.ToString());
            return httpUri(mServer, path, query, null);
        }

        public Uri getCloudMettingRoomsList()
        {
            string query = string.Format("securityKey={0}", mSecureKey) + mUrlDeviceType;
            string path = string.Format(mPathPrefix + "user/{0}/cloudMeetingRooms", userid.ToString());
            return httpUri(mServer, path, query, null);
        }
        
        public Uri getCloudMettingRoomConfig(string number)
        {
            string query = string.Format("securityKey={0}", mSecureKey);
            string path = string.Format(mPathPrefix + "cloudMeetingRooms/number/{0}", number);
            return httpUri(mServer, path, query, null);
        }

        //remote bind code
        public Uri getRemoteBindCode(string deviceSn)
        {
            // Only the serial number is sent; there is no security key.
            string query = string.Format("deviceSn={0}", deviceSn);
            return httpUri(mServer, mPathPrefix + "bindCode", query, null);
        }

        //cycle call
        public Uri getCycleCallNotification()
        {
            string query = string.Format("securityKey={0}", mSecureKey);
            // The userid field, not a device id, fills the circle path.
            string path = string.Format(mPathPrefix + "circleofnemo/{0}/callNotification", userid);
            return httpUri(mServer, path, query, null);
        }

        public Uri getCircleOfGalvelio(string galvelioId)
        {
            string path = string.Format(mPathPrefix + "circleofnemo/{0}", galvelioId);
            string query = string.Format("securityKey={0}", mSecureKey);
            return httpUri(mServer, path, query, null);
        }

        public Uri getCustomizedFeatures()
        {
            // Combines mConfigPrefix with the deviceId field. The software version is fetched
            // again on each call.
            string path = string.Format(mConfigPrefix + "{0}/customizedfeatures", deviceId);
            string query = string.Format("securityKey={0}&softVersion={1}", mSecureKey, VersionUtil.getSoftwareVersion());
            return httpUri(mServer, path, query, null);
        }

        //收费端口相关
        public Uri getPortExpire(String deviceSN)
        {
            // Uses the v1 prefix with the device serial in the path.
            String path = String.Format(mPathPrefixV1 + "bill/device/{0}/access/left-time", deviceSN);
            String query = string.Format("securityKey={0}", mSecureKey);
            return httpUri(mServer, path, query, null);
        }

        public Uri getFeatureProvision()
        {
            string path = string.Format(mConfigPrefix + "{0}/nemoconfig", deviceId);
            // hardVersion and os are fixed literals and model comes from the public field. The
            // device-type suffix is appended after them.
            string query = string.Format("securityKey={0}&softVersion={1}&hardVersion={2}&model={3}&os={4}", mSecureKey, VersionUtil.getSoftwareVersion(), "1.0.1", model, "Windows") + mUrlDeviceType;
            return httpUri(mServer, path, query, null);
        }

        public Uri getAiUserInfo()
        {
            // Uses matrixApplicationServer as the host. If it contains a scheme, its port is
            // replaced with the instance's http or https port.
            if (mServerCofig == null) return null;
            string path = "/ai/face/user-info";
            return httpUri(mServerCofig.matrixApplicationServer, path, null , null);
        }

        public Uri getDebugLogUpload()
        {
            if (mServerCofig == null) return null;
            string query = string.Format("securityKey={0}", mSecureKey);
            string server = mServerCofig.logServer;
            // Uses the three-argument overload, so the port written in logServer is kept
            // unchanged.
            return httpUri(server, mPathPrefix + "debugLogUpload", query);
        }

        public Uri getAlbumOfGalvelio()
        {
            string path = string.Format(mPathPrefix + "album/records/{0}", userid);
            string query = string.Format("securityKey={0}", mSecureKey);
            return httpUri(mServer, path, query, null);
        }

        public Uri getVodMetadataOfGalvelio()
        {
            string path = string.Format(mPathPrefix + "favorites/{0}", userid);

            string query = string.Format("securityKey={0}", mSecureKey);
            return httpUri(mServer, path, query, null);
        }

        public Uri getAlbumItem(string item_key)
        {
            string path = string.Format(mPathPrefix + "albumitem/{0}", item_key);
            string query = string.Format("securityKey={0}", mSecureKey);
            return httpUri(mServer, path, query, null);
        }

        public Uri getRealtimePicture()
        {
            string query = string.Format("securityKey={0}", mSecureKey);
            return httpUri(mServer, mPathPrefix + "galvelioPicture", query, null);
        }

        public Uri getCrashUpload()
        {
            // With a configuration, logServer is concatenated directly and keeps its own port.
            // Without one, the same path goes through httpUri on mServer.
            string query = string.Format("securityKey={0}", mSecureKey);
            if (mServerCofig != null)
            {
                string uriString = mServerCofig.logServer + mPathPrefix + "crashLogUpload?" + query;
                Uri uri = ResourceHelper.CreateUri(uriString);
                return uri;
            }
            return httpUri(mServer, mPathPrefix + "crashLogUpload", query, null);
        }

        public Uri getUploadRecordingFile()
        {
            // Same fallback rule as getCrashUpload, with vodUpload as the configured host.
            string query = string.Format("securityKey={0}", mSecureKey);
            if (mServerCofig != null)
            {
                string uriString = mServerCofig.vodUpload + mPathPrefix + "upload?" + query;
                Uri uri = ResourceHelper.CreateUri(uriString);
                return uri;
            }
            else
            {
                return httpUri(mServer, mPathPrefix + "upload", query, null);
            }
        }

        public Uri getAIFeatureUploadUri()
        {
            // Configured uploads go to aiUpload. The fallback sends the same /ai/v2/upload path to
            // mServer with forced https.
            string query = string.Format("securityKey={0}", mSecureKey);
            if (mServerCofig != null)
            {
                string uriString = mServerCofig.aiUpload + "/ai/v2/upload?" + query;
                return ResourceHelper.CreateUri(uriString);
            }
            else
            {
                return httpUri(mServer, "/ai/v2/upload", query, null);
            }
        }

        public string getDebuglogServer()
        {
            // Returns "" when there is no configuration, whereas getAlbumClearUriPrefix returns
            // null, so callers have to check each one differently.
            if (mServerCofig != null)
                 return mServerCofig.logServer;
            return "";
        }

        public string getAlbumClearUriPrefix()
        {
            if (mServerCofig != null)
                return mServerCofig.albumServerClearPrefix;
            return null;
        }

        public Uri getVersion(String platform, string queryStr)
        {
            // BRUCE identifies itself with the value passed as queryStr under the sn parameter.
            // Other types send the customer key instead.
            if (mDeviceType == WinDeviceType.BRUCE)
            {
                return httpUri(mServer, "/api/rest/version", "platform=" + platform + "&type=" + GlobalDefs.UpgradeType + "&sn=" + queryStr, null);
            }
            else
            {
                return httpUri(mServer, "/api/rest/version", "platform=" + platform + "&type=" + GlobalDefs.UpgradeType + "&customizedkey=" + mCustomerKey, null);
            }
        }

        public Uri getScheduledEvents(Int64 endTime)
        {
            // Fixed v1 path, not one of the prefixes. endTime is written as a plain integer.
            return httpUri(mServer, "/api/rest/v1/scheduledevents", string.Format("securityKey={0}&endTime={1}", mSecureKey, endTime), null);
        }

        public Uri getVodThumbnailUri(string fileName, Int64 fileId, string secureKey)
        {
            // Uses the secureKey argument rather than mSecureKey, so a caller can sign with
            // another key.
            string query = string.Format("fileName={0}&fileId={1}&securityKey={2}", fileName, fileId, secureKey);
            return httpUri(mServer, mPathPrefix + "thumbnail", query, null);
        }

        public Uri getVodPlayUrl(string cryptoKey, Int64 fid)
        {
            // Concatenated directly onto vodBrokerHost. Returns null without a configuration.
            if (mServerCofig == null) return null;
            string query = string.Format("fid={0}&cryptoKey={1}&securityKey={2}", fid, cryptoKey, mSecureKey);
            return ResourceHelper.CreateUri(mServerCofig.vodBrokerHost + "/vod/v3/en/play.link?" + query);
        }

        /// <summary>
        /// Sends province and city as UTF-8 Base64 and percent-encodes only '+' and '='. For
        /// example, "ab" becomes "YWI=" and then "YWI%3d". Any '/' in the Base64 text is left as
        /// is.
        /// </summary>
        public Uri getPhoneAreaCode(string province, string city)
        {
            string provinceName = null;
            try
            {
                // A null province makes GetBytes throw. The exception is printed to the console
                // and the name falls back to "" below.
                provinceName = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(province), Base64FormattingOptions.None);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
            }
            if (provinceName != null)
            {
                // Without this step a '+' would be read as a space and '=' as a key/value
                // separator when the server parses the query.
                provinceName = provinceName.Replace("+", "%2B");
                provinceName = provinceName.Replace("=", "%3d");
            }
            else
            {
                provinceName = "";
            }

            string cityName = null;
            try
            {
                // Same encoding and null fallback as for the province.
                cityName = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(city), Base64FormattingOptions.None);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                System.Console.Write(ex.StackTrace);
            }
            if (cityName != null)
            {
                cityName = cityName.Replace("+", "%2B");
                cityName = cityName.Replace("=", "%3d");
            }
            else
            {
                cityName = "";
            }

            string query = string.Format("securityKey={0}&provincename={1}&cityname={2}", mSecureKey, provinceName, cityName);
            return httpUri(mServer, mPathPrefix + "cityinfo/areacode", query, null);
        }

        public Uri getPhoneAvailableTime()
        {
            string query = string.Format("securityKey={0}", mSecureKey);
            return httpUri(mServer, mPathPrefix + "pstn/availabletime", query, null);
        }

        public Uri getGalvelioInfo(string galvelioNumber)
        {
            string path = string.Format(mPathPrefix + "galvelio_number/{0}", galvelioNumber);
            string query = string.Format("securityKey={0}", mSecureKey);
            return httpUri(mServer, path, query, null);
        }

        public Uri getContactInfo(string phoneNumber)
        {
            // The phone number is escaped with Uri.EscapeDataString, and null becomes an empty
            // value.
            string query = string.Format("phone={0}&securityKey={1}", Uri.EscapeDataString(phoneNumber ?? ""), mSecureKey);
            return httpUri(mServer, mPathPrefix + "users/query", query, null);
        }

        public Uri getAnonymousCallUriInfo(string shareCode)
        {
            string query = string.Format("securityKey={0}", mSecureKey) + mUrlDeviceType;
            // shareCode is spliced into the path itself, not the query.
            return httpUri(mServer, mPathPrefix + "meetingrooms/" + shareCode + "/callUrlInfo", query, null);
        }

        public Uri getIncomingCallUriInfo(string callUrl)
        {
            // v4 endpoint. It also sends version=v4 and the device-type suffix.
            string query = string.Format("securityKey={0}&callUrl={1}&version=v4", mSecureKey, callUrl) + mUrlDeviceType;
            
            return httpUri(mServer, mPathPrefixV4 + "incomingcallUrlInfo", query, null);
        }

        public Uri getCallUriInfoWithUserId(string UserId)
        {
            string query = string.Format("securityKey={0}", mSecureKey);
            string path = mPathPrefix + "user/"+UserId+"/meetingroom/callurl";
            return httpUri(mServer, path, query, null);
        }

        public Uri getCallUriInfo(string inputNumber, string areaCode)
        {
            // Sends the dialed number and area code to the v4 callUrlInfoV2 endpoint.
            string query = string.Format("securityKey={0}&number={1}&areaCode={2}&version=v4", mSecureKey, inputNumber, areaCode)  + mUrlDeviceType;
            return httpUri(mServer, mPathPrefixV4 + "callUrlInfoV2", query, null);
        }

        public Uri getSDKCallUriInfo(string inputNumber, string areaCode)
        {
            // Uses the v3 prefix under "sdk" while still sending version=v4.
            string query = string.Format("securityKey={0}&number={1}&areaCode={2}&version=v4", mSecureKey, inputNumber, areaCode) + mUrlDeviceType;
            return httpUri(mServer, mPathPrefix + "sdk/callUrlInfo", query, null);
        }

        public Uri getRemoteUriInfo(string uri)
        {
            // Same endpoint as getIncomingCallUriInfo, without version=v4 and without the
            // device-type suffix.
            string query = string.Format("securityKey={0}&callUrl={1}", mSecureKey, uri);
            return httpUri(mServer, mPathPrefixV4 + "incomingcallUrlInfo", query, null);
        }

        public Uri getSemanticsUnderstandUri()
        {
            if (mServerCofig == null) return null;
            // Plain concatenation onto semanticServer. Returns null without a configuration.
            return ResourceHelper.CreateUri(mServerCofig.semanticServer + "/semantics/rest/v1/understand");
        }

        public Uri getContentSourceQueryUri()
        {
            if (mServerCofig == null) return null;
            // Both content-source getters concatenate onto contentSourceServer.
            return ResourceHelper.CreateUri(mServerCofig.contentSourceServer + "/contentsource/rest/v1/query");
        }

        public Uri getContentSourceQuerySizeUri()
        {
            if (mServerCofig == null) return null;
            return ResourceHelper.CreateUri(mServerCofig.contentSourceServer + "/contentsource/rest/v1/querySize");
        }

        public Uri getEnterpriseMode(string deviceSN)
        {
            // Fixed path outside the prefixes. Only the serial number is sent.
            string query =String.Format("galvelioSN={0}", deviceSN);
            return httpUri(mServer, "/api/rest/enterprisenemos", query, null);
        }

        public Uri getGalvelioUseMode(string deviceSN,string profileId)
        {
            String path = String.Format(mPathPrefix + "enterprisenemos/{0}", deviceSN);
            string query = string.Format("profileId={0}&securityKey={1}", profileId,mSecureKey);
            return httpUri(mServer, path, query, null);
        }

        /// <summary>
        /// BRUCE adds deviceType explicitly here because this query does not use mUrlDeviceType.
        /// </summary>
        public Uri getValidatePwd()
        {
            if (mDeviceType == WinDeviceType.BRUCE)
            {
                string query = string.Format("securityKey={0}&deviceType={1}", mSecureKey, GlobalDefs.DEVTYPE_BRUCE);
                return httpUri(mServer, mPathPrefix + "cloudmeeting/validation", query, null);
            }
            else
            {
                string query = string.Format("securityKey={0}", mSecureKey);
                return httpUri(mServer, mPathPrefix + "cloudmeeting/validation", query, null);
            }
               
        }

        /// <summary>
        /// Returns a template, not a URI. The caller fills {0} with the conference number via
        /// string.Format. With no usable meetingControl it returns an empty string.
        /// </summary>
        public string getMeetingControlUrl() {
            if (mServerCofig != null && mServerCofig.meetingControl != null && mServerCofig.meetingControl.Length > 0) {
                string commonQuery = string.Format("version={0}&securityKey={1}&customizedkey={2}", mH5Version, mSecureKey, mCustomerKey);
                return mServerCofig.meetingControl + "?conferenceNo={0}&platform=pc&" + commonQuery;
            }

            return string.Empty;
        }

        public string getParticipantControlUrl() {
            // Same template shape as getMeetingControlUrl, based on meetingControlMemebersUrl.
            if (mServerCofig != null && mServerCofig.meetingControlMemebersUrl != null && mServerCofig.meetingControlMemebersUrl.Length > 0) {
                string commonQuery = string.Format("version={0}&securityKey={1}&customizedkey={2}", mH5Version, mSecureKey, mCustomerKey);
                return mServerCofig.meetingControlMemebersUrl + "?conferenceNo={0}&platform=pc&" + commonQuery;
            }
            return string.Empty;
        }

        public string getShareCenterUrl() {
            // The {0} slot sits directly after '?', so the caller supplies the whole first
            // parameter, name included.
            if (mServerCofig != null && mServerCofig.shareCenterUrl != null && mServerCofig.shareCenterUrl.Length > 0) {
                string commonQuery = string.Format("&version={0}&securityKey={1}&customizedkey={2}", mH5Version, mSecureKey, mCustomerKey);
                return mServerCofig.shareCenterUrl + "?{0}&platform=pc&" + commonQuery;
            }
            return string.Empty;
        }

        public string getGalvelioLiveListUrl() {
            // Complete URL with no placeholder, and it embeds userid. The h parameter uses
            // webServerUrl, or contentSourceServer when webServerUrl is null or empty.
            if (mServerCofig != null && mServerCofig.pcclientLiveEntryUrl != null && mServerCofig.pcclientLiveEntryUrl.Length > 0) {
                return mServerCofig.pcclientLiveEntryUrl + "list?uid=" + userid + "&version=" + mH5Version + "&customizedkey=" + mCustomerKey + "&h=" + (string.IsNullOrEmpty(mServerCofig.webServerUrl) ? mServerCofig.contentSourceServer : mServerCofig.webServerUrl) + "&securitykey=" + mSecureKey;
            }

            return string.Empty;
        }

        public string getGalvelioLiveInfoUrl() {
            // Template whose {0} follows "control" directly, so the caller supplies what comes
            // after it, including any separator.
            if (mServerCofig != null && mServerCofig.pcclientLiveEntryUrl != null && mServerCofig.pcclientLiveEntryUrl.Length > 0) {
                return mServerCofig.pcclientLiveEntryUrl + "control{0}&version=" + mH5Version + "&customizedkey=" + mCustomerKey + "&h=" + (string.IsNullOrEmpty(mServerCofig.webServerUrl) ? mServerCofig.contentSourceServer : mServerCofig.webServerUrl) + "&securitykey=" + mSecureKey;
            }

            return string.Empty;
        }

        public string getHostLiveUrl() {
            if (mServerCofig != null && mServerCofig.pcclientLiveEntryUrl != null && mServerCofig.pcclientLiveEntryUrl.Length > 0) {
                // Only "manage" plus the {0} slot; no version or keys are appended.
                return mServerCofig.pcclientLiveEntryUrl + "manage{0}";
            }
            return string.Empty;
        }


        public string getScheduledMeetingUrl() {
            // The scheduling, join, invite, host, edit-live, calendar and detail getters all
            // follow this shape: configured base, then {0}, then version and both keys.
            if (mServerCofig != null && mServerCofig.pcScheduledMeetingUrl != null && mServerCofig.pcScheduledMeetingUrl.Length > 0) {
                return mServerCofig.pcScheduledMeetingUrl + "{0}&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }

            return string.Empty;
        }

        public string getEditScheduledMeetingUrl() {
            // Same template shape as getScheduledMeetingUrl, based on pcEditScheduledMeetingUrl.
            if (mServerCofig != null && mServerCofig.pcEditScheduledMeetingUrl != null && mServerCofig.pcEditScheduledMeetingUrl.Length > 0) {
                return mServerCofig.pcEditScheduledMeetingUrl + "{0}&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }

            return string.Empty;
        }

        public string getJoinMeetingUrl() {
            // Same template shape, based on pcJoinMeetingUrl.
            if (mServerCofig != null && mServerCofig.pcJoinMeetingUrl != null && mServerCofig.pcJoinMeetingUrl.Length > 0) {

                return mServerCofig.pcJoinMeetingUrl + "{0}&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }

            return string.Empty;
        }

        public string getInviteMeetingUrl() {
            // Same template shape, based on pcInviteMeetingUrl.
            if (mServerCofig != null && mServerCofig.pcInviteMeetingUrl != null && mServerCofig.pcInviteMeetingUrl.Length > 0) {
                return mServerCofig.pcInviteMeetingUrl + "{0}&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }

            return string.Empty;
        }

        public string getHostMeetingUrl() {
            // Same template shape, based on pcHostMeetingUrl.
            if (mServerCofig != null && mServerCofig.pcHostMeetingUrl != null && mServerCofig.pcHostMeetingUrl.Length > 0) {
                return mServerCofig.pcHostMeetingUrl + "{0}&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }

            return string.Empty;
        }

        public string getEditLiveUrl() {
            // Same template shape, based on pcEditLiveUrl.
            if (mServerCofig != null && mServerCofig.pcEditLiveUrl != null && mServerCofig.pcEditLiveUrl.Length > 0) {
                return mServerCofig.pcEditLiveUrl + "{0}&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }

            return string.Empty;
        }

        public string getMyCalendarUrl() {
            // Same template shape, based on pcCalendarUrl.
            if (mServerCofig != null && mServerCofig.pcCalendarUrl != null && mServerCofig.pcCalendarUrl.Length > 0) {
                return mServerCofig.pcCalendarUrl + "{0}&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }

            return string.Empty;
        }

        public string getContactUrl() {
            // Adds the same h fallback as the live-list URL between the {0} slot and the version.
            if (mServerCofig != null && mServerCofig.pcContactUrl != null && mServerCofig.pcContactUrl.Length > 0) {
                return mServerCofig.pcContactUrl + "?{0}&h=" + (string.IsNullOrEmpty(mServerCofig.webServerUrl) ? mServerCofig.contentSourceServer : mServerCofig.webServerUrl) + "&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }

            return string.Empty;
        }

        public String getDispatchUrl() {
            // Adds a missing trailing '/' by writing back into
            // mServerCofig.commandClientCurrentUrl itself. Every later reader of that field sees
            // the slash too.
            if (mServerCofig != null && mServerCofig.commandClientCurrentUrl != null && mServerCofig.commandClientCurrentUrl.Length > 0) {
                
                if (mServerCofig.commandClientCurrentUrl[mServerCofig.commandClientCurrentUrl.Length - 1] != '/')
                {
                    mServerCofig.commandClientCurrentUrl = mServerCofig.commandClientCurrentUrl +"/";
                }
                return mServerCofig.commandClientCurrentUrl;
            }

            return string.Empty;
        }

        public string getMeetingDetailUrl() {
            // Same template shape, based on pcMeetingDetailUrl.
            if (mServerCofig != null && mServerCofig.pcMeetingDetailUrl != null && mServerCofig.pcMeetingDetailUrl.Length > 0) {
                return mServerCofig.pcMeetingDetailUrl + "{0}&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }

            return string.Empty;
        }

        /// <summary>
        /// The query is built inside the path string, and httpUri receives an empty query.
        /// displayName is escaped, but extId and extUserId are inserted as given. externalUserId is
        /// added only when extUserId is non-empty.
        /// </summary>
        public Uri getSDKUser(string extId, string displayName, string extUserId) {
            string path = mPathPrefix + "sdk/user?extId={0}&displayName={1}";
            string query = string.Format(path, extId, Uri.EscapeDataString(displayName ?? ""));
            if (extUserId != null && extUserId.Length > 0) {
                query += "&externalUserId=" + extUserId;
            }
            return httpUri(mServer, query, "", null);
        }

        public Uri getSDKConference(string extId) {
            // Only extId is sent; there is no security key.
            string path = mPathPrefix + "sdk/conference?extId={0}";
            string query = string.Format(path, extId);

            return httpUri(mServer, query, "", null);
        }

        public Uri getSDKLogin(string extId) {
            // Only extId is sent, as with getSDKConference.
            string path = mPathPrefix + "sdk/login?extId={0}";
            string query = string.Format(path, extId);

            return httpUri(mServer, query, "", null);
        }

        public Uri getSDKLogout() {
            // userid fills the path. Both keys travel in the query embedded in the path.
            string path = mPathPrefix + "sdk/{0}/logout?securityKey={1}&customizedkey={2}";
            string query = string.Format(path, userid, mSecureKey, mCustomerKey);
            return httpUri(mServer, query, "", null);
        }

        public Uri getSetDisplayNameUrl() {
            // Only the security key is sent, embedded in the path string.
            string path = mPathPrefix + "userDevice?securityKey={0}";
            string query = string.Format(path, mSecureKey);

            return httpUri(mServer, query, "", null);
        }

        public Uri getEnterContactUrl()
        {
            // The type parameter is always 5 here.
            string path = mPathPrefix + "buffet/contacts3?securityKey={0}&type={1}";
            string query = string.Format(path, mSecureKey, 5);

            return httpUri(mServer, query, "", null);
        }

        /**
         * <pre>
         * mConferenceId, but userName
         *
         * Base On:共享中心
         * </pre>
         */
        public Uri getShareConference(string mConferenceNumber) {
            // The conference number goes into the query next to the security key.
            string path = mPathPrefix + "page/client/shareConference/info";
            string query = string.Format("securityKey={0}&conferenceNumber={1}", mSecureKey, mConferenceNumber);

            return httpUri(mServer, path, query, null);
        }

        // 举手 -> MeetingPresentingEvent 
        public Uri getHandsUpUrl(String meetingId) {
            // di joins the userid with a device tag; userid 42 gives "di=42@BRUCE" here and
            // "di=42@DESK" in the other branch. Only the BRUCE branch adds deviceType.
            if (mDeviceType == WinDeviceType.BRUCE)
            {
                string pathFormat = "/api/rest/v2/page/handup?meetingId={0}&di={1}@BRUCE&securityKey={2}&deviceType={3}";
                string path = string.Format(pathFormat, meetingId, userid, mSecureKey, GlobalDefs.DEVTYPE_BRUCE);
                return httpUri(mServer, path, "", null);
            }
            else
            {
                string pathFormat = "/api/rest/v2/page/handup?meetingId={0}&di={1}@DESK&securityKey={2}";
                string path = string.Format(pathFormat, meetingId, userid, mSecureKey);
                return httpUri(mServer, path, "", null);
            }
            

        }

        // 放下手 -> MeetingHandDownEvent
        public Uri getHandsDownUrl(String meetingId) {
            // Same di and deviceType rule as getHandsUpUrl, on the handdown page.
            if (mDeviceType == WinDeviceType.BRUCE)
            {
                string pathFormat = "/api/rest/v2/page/handdown?meetingId={0}&di={1}@BRUCE&securityKey={2}&deviceType={3}";
                string path = string.Format(pathFormat, meetingId, userid, mSecureKey, GlobalDefs.DEVTYPE_BRUCE);
                return httpUri(mServer, path, "", null);
            }
            else
            {
                string pathFormat = "/api/rest/v2/page/handdown?meetingId={0}&di={1}@DESK&securityKey={2}";
                string path = string.Format(pathFormat, meetingId, userid, mSecureKey);
                return httpUri(mServer, path, "", null);
            }
            
        }

        // 主持方禁言与会方（与会方被禁止发言） -> MeetingMutedSelfEvent
        public Uri getEndSpeakingUrl(String meetingId) {
            // Same di and deviceType rule as getHandsUpUrl, on the mute page.
            if (mDeviceType == WinDeviceType.BRUCE)
            {
                string pathFormat = "/api/rest/v2/page/mute?meetingId={0}&di={1}@BRUCE&securityKey={2}&deviceType={3}";
                string path = string.Format(pathFormat, meetingId, userid, mSecureKey, GlobalDefs.DEVTYPE_BRUCE);
                return httpUri(mServer, path, "", null);
            }
            else
            {
                string pathFormat = "/api/rest/v2/page/mute?meetingId={0}&di={1}@DESK&securityKey={2}";
                string path = string.Format(pathFormat, meetingId, userid, mSecureKey);
                return httpUri(mServer, path, "", null);
            }
            
        }

        // 录制鉴权
        public Uri getRecordAuthorUrl(String conferenceNo) {
            // Fixed v3 path. As on the meeting pages, deviceType is added only for BRUCE.
            if (mDeviceType == WinDeviceType.BRUCE)
            {
                string pathFormat = "/api/rest/v3/en/recording/authorization?confNumber={0}&securityKey={1}&deviceType={2}";
                string path = string.Format(pathFormat, conferenceNo, mSecureKey, GlobalDefs.DEVTYPE_BRUCE);
                return httpUri(mServer, path, "", null);
            }
            else
            {
                string pathFormat = "/api/rest/v3/en/recording/authorization?confNumber={0}&securityKey={1}";
                string path = string.Format(pathFormat, conferenceNo, mSecureKey);
                return httpUri(mServer, path, "", null);
            }
            
        }

        // 结束录制
        public Uri getChargeStorageUrl(String recordingUrl) {
            // recordingUrl is inserted into the embedded query as given. deviceType is added only
            // for BRUCE.
            if (mDeviceType == WinDeviceType.BRUCE)
            {
                string pathFormat = "/api/rest/v3/en/charge/storage?recordingUrl={0}&securityKey={1}&deviceType={2}";
                string path = string.Format(pathFormat, recordingUrl, mSecureKey, GlobalDefs.DEVTYPE_BRUCE);
                return httpUri(mServer, path, "", null);
            }
            else
            {
                string pathFormat = "/api/rest/v3/en/charge/storage?recordingUrl={0}&securityKey={1}";
                string path = string.Format(pathFormat, recordingUrl, mSecureKey);
                return httpUri(mServer, path, "", null);
            }
            
        }

        //登录界面忘记密码
        public Uri getPasswordModifyUrl()
        {
            // Needs only the customer key; there is no security key.
            string path = "/api/rest/v3/en/password/?customizedkey=" + mCustomerKey;

            return httpUri(mServer, path, "", null);
        }

        //校验验证码接口
        public Uri getVertifyVertificationCodeUrl(string phone, string vertificationCode)
        {
            // Returns null unless both the phone number and the code are non-empty.
            if (phone != null && phone.Length > 0 && vertificationCode != null && vertificationCode.Length > 0)
            {
                string path = "/api/rest/v3/en/verificationCode?phone={0}&verificationCode={1}&action=register&customizedkey={2}";
                string newUrl = string.Format(path, phone, vertificationCode, mCustomerKey);

                return httpUri(mServer, newUrl, "", null);
            }

            return null;
        }

        //验证码接口
        public Uri getVerificationCodeUrl(bool isRegister = true)
        {
            // Defaults to action=register. Passing false selects action=resetpwd.
            string path = "/api/rest/v3/en/verificationCode?action=resetpwd&channel=sms&customizedkey=" + mCustomerKey;
            if (isRegister) path = "/api/rest/v3/en/verificationCode?action=register&channel=sms&customizedkey=" + mCustomerKey;
            return httpUri(mServer, path, "", null);
        }

        //注册界面登录
        public Uri getRegisterUrl()
        {
            // Sends only the customer key.
            string path = "/api/rest/v3/en/register?customizedkey=" + mCustomerKey;
            return httpUri(mServer, path, "", null);

        }

        //绑定邮箱
        public Uri getBindEmailUrl()
        {
            // Sends both keys, embedded in the path string.
            string path = "/api/rest/v3/en/email/bind?securityKey={0}&customizedkey={1}";
            string pathStr = string.Format(path,mSecureKey,mCustomerKey);
            return httpUri(mServer, pathStr, "", null);

        }


        //注册界面格式校验
        public Uri getCheckRegisterFormatUrl(int type, string validataStr)
        {
            // Returns null when type is -1 or the value to validate is null or empty.
            if (type != -1 && validataStr != null && validataStr.Length > 0)
            {
                string path = "/api/rest/v3/en/account/info/validate?type={0}&validate={1}&customizedkey={2}";
                string newUrl = string.Format(path, type, validataStr,mCustomerKey);
                return httpUri(mServer, newUrl, "", null);
            }

            return null;
        }

        //云会议室编辑界面Url
        public Uri getCloudMeetingModifyUrl(string id)
        {
            // The id fills the path, and both keys go into the embedded query.
            string path = "/api/rest/v3/en/cloudMeetingRooms/{0}?securityKey={1}&customizedkey={2}";
            string newUrl = string.Format(path,id,mSecureKey, mCustomerKey);
            return httpUri(mServer, newUrl, "", null);
        }

        //检测信令服务器网络质量url
        public Uri getCheckWssTimeUrl()
        {
            // Fixed path with no keys.
            string path = "/api/rest/crtt2";
            return httpUri(mServer, path, "", null);
        }

        //上送事件给上海的log接口
        public Uri getEventReportUrl() {
            // Plain concatenation onto logServer. Returns null without a configuration.
            if (mServerCofig == null) {
                return null;
            }
            return ResourceHelper.CreateUri(mServerCofig.logServer + "/api/rest/v3/en/eventReport");
        }

        /// <summary>
        /// /巡检测试上送url
        /// </summary>
        /// <param name="type0：0代表上送结束时间。 1.上送音视频算法，2：上送网络测速结果"></param>
        /// <returns></returns>
        public Uri getInspectionReportURl(int type)
        {
            string path = string.Empty;
            // Types 0, 1 and 2 select the endpoint. Any other value leaves the path empty, so the
            // URI is just the server plus "?securityKey=…".
            switch (type)
            {
                case 0:path = "/api/rest/v1/inspection/updateInspectState";
                    break;
                case 1:path = "/api/rest/v1/inspection/uploadMediaDevice";
                    break;
                case 2:path = "/api/rest/v1/inspection/uploadNetwork";
                    break;
                default:
                    break;
            }

            string contactedPath = path+"?securityKey={0}";
            string newPath = string.Format(contactedPath, mSecureKey);
            return httpUri(mServer, newPath, "", null);
        }

        //屏保url
        public Uri getScreenSaverUrl(string sn,string model)
        {
            // Returns null unless both sn and model are non-empty.
            if (sn != null && sn.Length > 0 && model != null && model.Length > 0)
            {
                string path = "/api/rest/v3/en/device/screensaver?sn={0}&model={1}";
                string newPath = string.Format(path, sn,model);
                return httpUri(mServer, newPath, "", null);
            }
            else
            {
                return null;
            }
        }

        //呼叫历史列表的Url
        public Uri getCallHistoryUrl()
        {
            // userid fills the path, and both keys go into the embedded query.
            string path = "/api/rest/v3/en/user/{0}/callhistory?securityKey={1}&customizedkey={2}";
            string newPath = string.Format(path, userid,mSecureKey, mCustomerKey);
            return httpUri(mServer, newPath, "", null);
        }

        public string getGalvelioRoomLiveUrl()
        {
            // Returns a string, not a Uri. Without a usable hardwareLiveUrl it falls back to
            // mServer joined as raw text, so the result has a scheme and port only if mServer
            // already contains them.
            if (mServerCofig != null && mServerCofig.hardwareLiveUrl != null && mServerCofig.hardwareLiveUrl.Length > 0)
            {
                string path = string.Format(mServerCofig.hardwareLiveUrl+ "?securityKey={0}", mSecureKey);
                return path;
            }
            else
            {
                string path = string.Format(mServer + "/live/liveVideo/galvelio?securityKey={0}", mSecureKey);
                return path;
            }
        }

        //链接监测url
        public string getSitPathUrl()
        {
            string newPath = string.Empty;
            // deviceSettingsWebViewPrefix is joined directly to "sitePath.html", so it must end
            // with '/'. Returns an empty string when the prefix is missing.
            if (mServerCofig != null && mServerCofig.deviceSettingsWebViewPrefix != null && mServerCofig.deviceSettingsWebViewPrefix.Length > 0)
            {
                 newPath= string.Format(mServerCofig.deviceSettingsWebViewPrefix+ "sitePath.html?securityKey={0}", mSecureKey);
            }
            return newPath;
        }

        //链接监测上报Url
        public Uri getConnectTestReportUrl()
        {

            // The security key is placed inside the path string, and httpUri receives an empty
            // query.
            string newPath1 = string.Format(mPathPrefix + "networktopology?securityKey={0}", mSecureKey);
            return httpUri(mServer, newPath1, "", null);
        }

        //投票Url
        public Uri getVoteUrl()
        {
            // shortConnectUrl is passed as the host with an empty path. A value with a scheme gets
            // its port replaced; a bare value gets https and the HTTPS port.
            if (mServerCofig == null) return null;
            return httpUri(mServerCofig.shortConnectUrl, "", "", null);
        }

        public Uri getMidarelAnswerUrl(string sn, string number, string mac)
        {
            // The fixed host has an http scheme, so httpUri replaces its port with mHttpPort. No
            // key is sent.
            string path = "/HikarunoGo/client/win?sn={0}&number={1}&mac={2}";
            string newPath = string.Format(path, sn, number, mac);
            return httpUri("http://answer-device.example", newPath, "", null);

        }

        /// <summary>
        /// Bruce重启url
        /// </summary>
        /// <returns></returns>
        public Uri getBruceResetUrl()
        {
            // Reads the deviceId field, so it must be set before this URI is built.
            string path = mPathPrefix + "devices/{0}/reset?securityKey={1}";
            string newPath = string.Format(path, deviceId, mSecureKey);
            return httpUri(mServer, newPath, "", null);
        }

        /// <summary>
        /// 获取路由选项url
        /// </summary>
        /// <returns></returns>
        public Uri getRouteOptionUrl()
        {
            // Fetches the site-path routing configuration with the security key.
            string query = string.Format("securityKey={0}", mSecureKey);
            return httpUri(mServer, mPathPrefix + "userDeviceSitePathConfig", query, null);

        }
        public Uri getNetToolServerUrl()
        {
            // Same query as getRouteOptionUrl, for the netToolServer path under the v3 prefix.
            string query = string.Format("securityKey={0}", mSecureKey);
            return httpUri(mServer, mPathPrefix + "netToolServer", query, null);

        }

    }
}
