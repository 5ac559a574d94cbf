/*
 * Wraps the server's REST endpoints for a Windows conferencing client. Each public request method
 * gets a URI from RestUris, optionally serializes a JSON body, and passes the request to
 * HttpConnector with a private handler. Each handler first turns the HTTP outcome into a
 * RestAPIResults value through GetRestResponseStatusCode, then deserializes the body and reports
 * through IRestAPICallBacks. Two objects carry shared state between calls. mUris receives the
 * security key, user id, enterprise id and server config from the login and server-config
 * handlers, and the logout handlers clear the key and id again. mProvision accumulates identity
 * and media settings, which getProvisionConfigJson serializes. The login handlers fill both
 * objects before starting their follow-up requests, and the server-config handler in turn starts
 * the route-option and net-tool requests.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Management;
using System.Device.Location;
using log4net;
using VellaLix.Service.Types;
using VellaLix.Utils;
using VellaLix.Utils.Common;
using VellaLix.Utils.http;
using VellaLix.Module.DataCenter;
using WinXYSDK;

namespace VellaLix.Module.RestAPI
{
    /// <summary>
    /// Keeps one client session's REST state: the last login request, the parsed login data, the
    /// URI builder and the provisioning object. Responses are reported only through the callback
    /// interface given to the constructor.
    /// </summary>
    public class RestAPI
    {
        /// <summary>
        /// Logger named by the class's short type name, so log lines read "RestAPI" rather than the
        /// namespace-qualified name.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(RestAPI).Name);
        /// <summary>
        /// URI builder that also stores session values written here: mSecureKey, userid,
        /// enterpriseId, model, deviceId and mServerCofig. The login, server-config and logout
        /// handlers update these fields, and the URL getters called later read from the same
        /// instance.
        /// </summary>
        private RestUris mUris;

        /// <summary>
        /// Reused by anonymousLogin, sdkLogin and Login, which overwrite its fields in place. The
        /// account from the latest login therefore persists, and Logout compares its argument
        /// against it.
        /// </summary>
        public LoginRequest loginRequest;
        /// <summary>
        /// Collects identity, network and media settings from many setters and from the login
        /// handlers. getProvision returns this same instance, so callers holding it see later
        /// changes, and getProvisionConfigJson serializes its current state.
        /// </summary>
        private Provision mProvision;

        /// <summary>
        /// Holds the LoginResponse parsed by the account or anonymous login handler. It is set
        /// before the follow-up requests start, so it can hold a response even when a later step in
        /// that handler throws.
        /// </summary>
        public LoginResponse loginData;

        /// <summary>
        /// Receives every result; handlers call it from the HTTP response path, not from the public
        /// method that started the request.
        /// </summary>
        private IRestAPICallBacks mCallbacks;

        /// <summary>
        /// Storage for enterprise-contact versions and data, read by getEnterpriseContacts and
        /// cleared by checkContactVersion.
        /// </summary>
        private IDatabaseMgr mDbMgr;
        /// <summary>
        /// Remembers the newPassword of the most recent changePassword call so the response handler
        /// can report it back; if two changes overlap, both responses report the later value.
        /// </summary>
        private string mChangedPassword = string.Empty;

        /// <summary>
        /// Starts as an empty profile so changePassword can read cellPhone before any login;
        /// handleLoginResponse replaces it with the profile from the server, which may be null if
        /// the response has none.
        /// </summary>
        private UserProfile mUserProfile = new UserProfile();

        /// <summary>
        /// Read by GetGeoCoordinate and sendDeviceEventReport; while it is null, both skip the
        /// location lookup entirely.
        /// </summary>
        private GeoCoordinateWatcher mGeoCoordinateWatcher = null;

        /// <summary>
        /// Serial of the room device for the room login flow. It is set by GalvelioRoomlogin, may
        /// be replaced by the serial the server returns, and is sent by getPortExpire,
        /// getLatestVersion and the BRUCE branch of sendDeviceEventReport. It stays empty outside
        /// that flow.
        /// </summary>
        private string mGalvelioRoomSn = "";

        /// <summary>
        /// Sequence number stamped into every report of one connectTestRun; it goes up by one per
        /// run and drops to 0 when the report endpoint answers 409.
        /// </summary>
        private int mConnectTestSeq = 0;

        /// <summary>
        /// Prepares a login request with empty account, password and model, plus this machine's
        /// serial, then builds the URI builder and provisioning object for the given device type.
        /// The rest only logs system details.
        /// </summary>
        public RestAPI(IRestAPICallBacks callbacks, IDatabaseMgr dbMgr, WinDeviceType deviceType) 
        {
            mCallbacks = callbacks;
            mDbMgr = dbMgr;
            mUris = new RestUris(deviceType);

            loginRequest = new LoginRequest();
            loginRequest.account = "";
            // Serial read once here; sdkLogin, Login and anonymousLogin reuse it unchanged for
            // every later login request.
            loginRequest.deviceSn = SysInfoUtil.getSystemSerial();
            loginRequest.deviceType = 5;
            loginRequest.model = "";
            loginRequest.password = "";

            // One CPUSpec instance is shared by the Provision and the diagnostic log lines below,
            // so both report the same values.
            CPUSpec cpuSpec = new CPUSpec();
            mProvision = new Provision(deviceType, cpuSpec);

            // for debug
            try
            {
                // The diagnostic block sits in a try so that a failing system query only logs a
                // stack trace; construction still completes with the fields set above.
                log.Info("SysInfo: Manufactuer = " + SysInfoUtil.getManufacturer());
                log.Info("SysInfo: Model       = " + SysInfoUtil.getModel());
                // Queries the WMI Win32_OperatingSystem class and logs Caption and Version for
                // every instance returned.
                ManagementClass osClass = new ManagementClass("Win32_OperatingSystem");
                ManagementObjectCollection moc = osClass.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    log.Info("SysInfo: OS Caption  = " + mo.Properties["Caption"].Value);
                    log.Info("SysInfo: OS Version  = " + mo.Properties["Version"].Value);
                }
                log.Info("SysInfo: CPU Name                      = " + cpuSpec.CPU_Name);
                log.Info("SysInfo: CPU MaxClockSpeed             = " + cpuSpec.CPU_MaxClockSpeed);
                log.Info("SysInfo: CPU NumberOfCores             = " + cpuSpec.CPU_NumberOfCores);
                log.Info("SysInfo: CPU NumberOfLogicalProcessors = " + cpuSpec.CPU_NumberOfLogicalProcessors);
            }
            catch (Exception e)
            {
                log.Error(e.StackTrace);
            }
        }
        
        /// <summary>
        /// Reduces an HTTP response to one RestAPIResults value. A null response gives NoResponse,
        /// and any 2xx gives NoError without reading the body. For other codes, a body is parsed as
        /// RestAPIExecptionResponse to read errorCode, then the status and that code select the
        /// enum member. Example: 403 with body {"errorCode":2001} gives
        /// E_403_2001_InvalidAccountPsw; 403 with no body keeps the specific code at -1 and falls
        /// to E_403_UserPasswordError. Every handler in this class calls this first.
        /// </summary>
        private RestAPIResults GetRestResponseStatusCode(HttpResponse httpResponse)
        {
            if (httpResponse == null)
            {
                log.Info("GetRestResponseStatusCode httpResponse is null");
                return RestAPIResults.NoResponse;
            }
            int HTTPResultCode = httpResponse.Code;

            if (HTTPResultCode >= 200 && HTTPResultCode < 300)
            {
                return RestAPIResults.NoError;
            }

            // -1 marks "no specific code", and every inner switch sends it to its default member.
            int HTTPResultSpecificCode = -1;
            if (httpResponse.hasData())
            {
                try 
                {
                    // try to Find a Specific Error Code
                    string buf = Encoding.UTF8.GetString(httpResponse.Data);
                    log.Info("GetRestResponseStatusCode exception data is: " + buf);
                    // If the body deserializes to null, the specific code stays -1 and only the
                    // HTTP status decides the result.
                    RestAPIExecptionResponse restAPIException = (RestAPIExecptionResponse)JsonUtil.toObject(buf, typeof(RestAPIExecptionResponse));
                    if (restAPIException != null)
                    {
                        HTTPResultSpecificCode = restAPIException.errorCode;
                    }
                }
                catch (Exception e)
                {
                    log.Info("GetRestResponseStatusCode exception : "+ e.ToString());
                    // A body that fails to parse returns ServerError at once, before the status
                    // switch. This applies even to a 401, so onRestResponseWith401Error is not
                    // raised in that case.
                    return RestAPIResults.ServerError;
                }
            }


            // Uh-Oh... it's an error
            switch (HTTPResultCode)
            {
                // For 400, the server's errorCode picks the member. 700001 and 700002 share one
                // result, and 600001 maps to the same E_40X member that 403 uses.
                case 400:
                    switch (HTTPResultSpecificCode)
                    {
                        case 2030:
                            // 2030 and 2034 also occur under 403 with different meanings, so the
                            // HTTP status must be checked before the specific code.
                            return RestAPIResults.E_400_2030_PasswordExpired;
                        case 2034:
                            return RestAPIResults.E_400_2034_ActivationCodeError;
                        case 2037:
                            return RestAPIResults.E_400_2037_BindCodeError;
                        case 3080:
                            return RestAPIResults.E_400_3080_InvalidPassword;
                        case 3903:
                            return RestAPIResults.E_400_3903_NotEnterpriseMeeting;
                        case 3904:
                            return RestAPIResults.E_400_3904_NoStorageSpace;
                        case 700001:
                        case 700002:
                            return RestAPIResults.E_400_700001_TouchLicenseInvalid;
                        case 700003:
                            return RestAPIResults.E_400_700003_TouchLicenseUsed;
                        case 600001:
                            return RestAPIResults.E_40X_600001_EmailExist;
                        default:
                            return RestAPIResults.E_400_Error;
                    }

                case 401:
                    // Every 401 fires the callback as a side effect before returning, whichever
                    // request produced it and whatever errorCode the body holds.
                    mCallbacks.onRestResponseWith401Error();
                    return RestAPIResults.E_401_InvalidConfPassword;


                // A 402 is reported as a plain ServerError; its body's errorCode is ignored.
                case 402:
                    // mandatory to update
                    return RestAPIResults.ServerError;

                case 403:
                    switch (HTTPResultSpecificCode)
                    {
                        case 2008:
                            return RestAPIResults.E_403_2008_InvalidDeviceSn;
                        case 2009:
                            return RestAPIResults.E_403_2009_TooManyCountCode;
                        case 2018:
                            return RestAPIResults.E_403_2018_NotEnterpriseUser;
                        case 2001: // "Invalid account or password" | "帐号或密码错误"
                            return RestAPIResults.E_403_2001_InvalidAccountPsw;
                        case 2030:
                            return RestAPIResults.E_403_2030_PhoneNumberError;
                        case 2032:
                            return RestAPIResults.E_403_2032_AlreadyRegistered;
                        case 2033:
                            return RestAPIResults.E_403_2033_PhoneNumberNull;
                        case 2034:
                            return RestAPIResults.E_403_2034_VertifyCodeError;
                        case 2035:
                            return RestAPIResults.E_403_2035_MaxRequestTimes;
                        case 2036:
                            return RestAPIResults.E_403_2036_NotRegistered;
                        case 2024:
                            return RestAPIResults.E_403_2024_LOGIN_LICENSE_MAX_COUNT_EXCEED;
                        case 4101:
                            return RestAPIResults.E_403_4101_MaxRequestTimes;
                        case 4103:
                            return RestAPIResults.E_403_4103_PswErrorOver5Times;
                        case 4104:
                            return RestAPIResults.E_403_4104_PasswordError;
                        case 600001:
                            return RestAPIResults.E_40X_600001_EmailExist;
                        default:
                            return RestAPIResults.E_403_UserPasswordError;
                    }

                // A 410 is mapped by status alone.
                case 410:
                    return RestAPIResults.E_410_VersionTooLow;
            }

            // Every other non-2xx status, such as 404, 500 or a 3xx, ends here as ServerError.
            return RestAPIResults.ServerError;
        }

        /// <summary>
        /// Forwards to mUris; call it before any request so that URLs are built against the chosen
        /// server.
        /// </summary>
        public void setServerAddress(string address)
        {
            mUris.SetServerAddress(address);
        }

        /// <summary>
        /// Same as the string overload, taking the address from a stored database record.
        /// </summary>
        public void setServerAddress(DBAddressInfo info)
        {
            mUris.SetServerAddress(info);
        }

        /// <summary>
        /// Forwards the customer key to the URI builder.
        /// </summary>
        public void setCustomerKey(string customerKey)
        {
            mUris.SetCustomerKey(customerKey);
        }

        /// <summary>
        /// Copies three groups of media limits into the provisioning object: the base
        /// receive/transmit values, the 265 values from the V2 fields, and the CV values.
        /// setAppVideoParam writes the same base fields, so whichever of the two runs last decides
        /// them.
        /// </summary>
        public void setProvisionMediaConfig(MediaConfigs mediaConfig)
        {
            mProvision.maxFrameRateRx = mediaConfig.pvrxFrameRate;
            mProvision.maxFrameRateTx = mediaConfig.pvtxFrameRate;
            mProvision.maxResolutionRx = mediaConfig.pvrxResolution;
            mProvision.maxResolutionTx = mediaConfig.pvtxResolution;
            mProvision.encoderGroups = mediaConfig.pvtxEncoderGroups;

            //Add 265 Setting
            mProvision.maxFrameRateRx265 = mediaConfig.pvrxFrameRate265V2;
            mProvision.maxFrameRateTx265 = mediaConfig.pvtxFrameRate265V2;
            mProvision.maxResolutionRx265 = mediaConfig.pvrxResolution265V2;
            mProvision.maxResolutionTx265 = mediaConfig.pvtxResolution265V2;
            mProvision.encoderGroups265 = mediaConfig.pvtxEncoderGroups265V2;

            mProvision.maxFrameRateCVRx = mediaConfig.cvrxFrameRate;
            mProvision.maxFrameRateCVTx = mediaConfig.cvtxFrameRate;
            mProvision.maxResolutionCVRx = mediaConfig.cvrxResolution;
            mProvision.maxResolutionCVTx = mediaConfig.cvtxResolution;
        }

        public void setProvisionRemoteSDKConfig(string config)
        {
            // Stored as given; it is emitted with the rest of mProvision by
            // getProvisionConfigJson.
            mProvision.RemoteSDKConfig = config;
        }

        public void setDisplayName(string displayName)
        {
            // Changes only the local provisioning value; SetDisplayName is the method that sends a
            // name to the server.
            mProvision.displayName = displayName;
        }

        /// <summary>
        /// Returns true only when the value actually changes, so callers can skip re-pushing
        /// provisioning when nothing differs.
        /// </summary>
        public bool setEnableIce(bool enable)
        {
            if (enable != mProvision.enableIce)
            {
                mProvision.enableIce = enable;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Same change-detection contract as setEnableIce: true only when the stored flag flips.
        /// </summary>
        public bool setFaceDetectEnable(bool enable)
        {
            if (mProvision.enableFaceDetect != enable)
            {
                mProvision.enableFaceDetect = enable;
                return true;
            }
            else
                return false;
        }

        public void setFeccOri(int ori = 22)
        {
            // The argument is stored without any range check.
            mProvision.feccOri = ori;
        }

        public void setMediaProxy(string hostAddr, int port)
        {
            mProvision.KEY_FORCE_MEDIA_REMOTE_ADDR = hostAddr == System.String.Empty || port == -1 ? System.String.Empty : hostAddr + ":" + port;
        }

        /// <summary>
        /// Overwrites the base frame-rate, resolution and encoder fields also set by
        /// setProvisionMediaConfig. It applies the single MaxBandwidth value to both the up-link
        /// and down-link limits.
        /// </summary>
        public void setAppVideoParam(AppVideoParam param)
        {
            mProvision.maxFrameRateRx = param.MaxRxFrameRate;
            mProvision.maxFrameRateTx = param.MaxTxFrameRate;
            mProvision.maxResolutionRx = param.MaxRxResolution;
            mProvision.maxResolutionTx = param.MaxTxResolution;
            mProvision.enableThumb360p = param.EnableThumb360p;
            mProvision.layoutMode = param.layoutMode;
            mProvision.encoderGroups = param.EncoderGroupsPVTX;
            mProvision.KEY_DBA_DOWN_LINK_LIMIT = param.MaxBandwidth;
            mProvision.KEY_DBA_UP_LINK_LIMIT = param.MaxBandwidth;
        }

        public void setSOCKSProxyParam(string ip, int port, string username, string pwd)
        {
            // Stored for provisioning only; no request is made here, and the password is kept as
            // given.
            mProvision.SocksProxyIp = ip;
            mProvision.SocksProxyPort = port;
            mProvision.SocksProxyUserName = username;
            mProvision.SocksProxyPassword = pwd;
        }

        /// <summary>
        /// Sends the shared loginRequest with only deviceDisplayName changed. Account and password
        /// keep whatever an earlier login left, and they are empty strings if none ran. The reply
        /// goes to handlAnonymouseLoginResponse with a timeout argument of 30.
        /// </summary>
        public void anonymousLogin(string displayName)
        {
            log.Info("<--anonymousLogin--> displayName :" + displayName);

            loginRequest.deviceDisplayName = displayName;
            string request = JsonUtil.toJson(loginRequest);

            Uri url = mUris.getAnonymousLoginUrl();
            HttpRequest req = new HttpPut(url);
            req.setData(request);
            HttpConnector.postExecute(req, handlAnonymouseLoginResponse, 30);
        }

        /// <summary>
        /// On NoError, parses the login, stores key, user id and device id, derives the
        /// provisioning uri, then starts the follow-up requests and reports the profile. Any
        /// exception inside, including a missing userProfile or userDevice, turns the result into
        /// ServerError. onRestLoginResult is called exactly once at the end, and loginResp may
        /// already be non-null when the result is ServerError.
        /// </summary>
        private void handlAnonymouseLoginResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            LoginResponse loginResp = null;

            if (res == RestAPIResults.NoError)
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                try
                {
                    loginResp = (LoginResponse)JsonUtil.toObject(buf, typeof(LoginResponse));
                    // Stamps the account sent in this request onto the parsed response.
                    loginResp.indentity = loginRequest.account;
                    loginData = loginResp;
                    // From here on, URLs built by mUris can use this session key and user id until
                    // a logout handler resets them.
                    mUris.mSecureKey = loginResp.securityKey;
                    mUris.userid = loginResp.userProfile.id;              

                    mProvision.deviceId = loginResp.userDevice.id;
                    UserProfile info = loginResp.userProfile;
                    if (info != null)
                    {
                        mProvision.id = info.id.ToString();

                        // The call uri is "id@deviceType". For example, id 12345 with device type
                        // "DESK" gives "12345@DESK"; the logout handlers set "@DESK", which is the
                        // same shape with no id.
                        mProvision.uri = startCallUri(info.id.ToString(), mProvision.deviceType);
                        mProvision.displayName = info.displayName;                        
                    }
                    // Recorded so the serialized provisioning carries this build's version.
                    mProvision.softwareVersion = VersionUtil.getSoftwareVersion();

                    // Runs before the requests below so the contact cache is checked against the
                    // id just stored in mProvision.id. The calls after it each start a separate
                    // request with its own handler; nothing here waits for their results.
                    checkContactVersion();
                    getServerConfig();
                    getUICustomization();
                    getDeviceConfig();
                    getDeviceList();
                    getCloudMeetingList();

                    // Hack due to Guest login displayName is null
                    SetDisplayName(info.displayName);

                    // Reports the new profile, enterprise flag, device and key; this runs in the
                    // same handler that started the follow-up requests.
                    mCallbacks.onRestUserProfileChanged(loginResp.userProfile, loginResp.userInEnterprise, loginResp.userDevice, loginResp.securityKey);

                }
                catch (Exception e)
                {
                    log.Info("handlAnonymouseLoginResponse, JsonUtil.toObject exception:" + e.StackTrace);
                    res = RestAPIResults.ServerError;
                }

            }
            // Reached on every path, so the caller always gets one login result even for no
            // response or a parse failure.
            mCallbacks.onRestLoginResult(loginResp, res);
        }

        /// <summary>
        /// Resolves a share code without an account session. The result is tagged ANONYMOUS so the
        /// caller can tell it apart from the other call-info lookups.
        /// </summary>
        public void anonymousCallInfo(string shareCode)
        {
            log.Info("<--getSDKCallUriInfo--> shareCode :" + shareCode);

            Uri url = mUris.getAnonymousCallUriInfo(shareCode);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleAnonymousCallInfo);
        }

        /// <summary>
        /// Deserializes only on NoError with a body; otherwise the callback gets a null response
        /// with the mapped result.
        /// </summary>
        private void handleAnonymousCallInfo(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            CallUrlInfoResponse resp = null;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("<--get call url info --> buf :" + buf);
                resp = (CallUrlInfoResponse)JsonUtil.toObject(buf, typeof(CallUrlInfoResponse));
            }

            mCallbacks.onRestCallUrlInfo(CallInfoType.ANONYMOUS, resp, res);
        }

        /// <summary>
        /// Logs out the anonymous session. Its handler resets local state but does not notify the
        /// callbacks.
        /// </summary>
        public void anonymousLogout()
        {
            Uri url = mUris.getLogout();
            HttpRequest req = new HttpPut(url);
            HttpConnector.postExecute(req, handleAnonLogoutResponse);
        }

        /// <summary>
        /// Clears the provisioning uri and display name and the session key and user id whatever
        /// the server answered. The outcome is only logged.
        /// </summary>
        private void handleAnonLogoutResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);

            mProvision.uri = "@DESK";
            mProvision.displayName = "";
            mUris.mSecureKey = "";
            mUris.userid = -1;
            log.Info("handleAnonLogoutResponse res: " + res.ToString());
        }

        /// <summary>
        /// Uses the shared login handler, so a success triggers the same follow-up requests as
        /// Login. The model is the username plus "Win", so "alice" gives "aliceWin". Unlike Login,
        /// it does not copy the model to mUris.
        /// </summary>
        public void sdkLogin(string extId, string username, string password)       
        {
            loginRequest.deviceDisplayName = string.Empty;
            loginRequest.account = username;
            loginRequest.password = password;
            loginRequest.model = username + "Win";

            string request = JsonUtil.toJson(loginRequest);
            Uri url = mUris.getLogin();
            HttpRequest req = new HttpPut(url);
            req.setData(request);
            HttpConnector.postExecute(req, handleLoginResponse, 30);
        }

        /// <summary>
        /// Shares handleLogoutResponse with Logout, so the session is cleared locally and
        /// onRestLogoutResult fires whatever the status.
        /// </summary>
        public void sdkLogout()
        {
            Uri url = mUris.getSDKLogout();
            HttpRequest req = new HttpPut(url);
            HttpConnector.postExecute(req, handleLogoutResponse, 30);
        }

        /// <summary>
        /// Looks up a user by the three identifiers through a GET; the outcome goes to
        /// onRestSDKUserResponse.
        /// </summary>
        public void sdkGetUser(string extId, string displayName, string extUserId)       
        {
            Uri url = mUris.getSDKUser(extId, displayName, extUserId);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleSDKUserResponse, 30);
        }

        /// <summary>
        /// Passes the parsed user with NoError only on success with a body; every other case passes
        /// null with the mapped result.
        /// </summary>
        private void handleSDKUserResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                SDKUserResponse endpInfo = (SDKUserResponse)JsonUtil.toObject(buf, typeof(SDKUserResponse));

                mCallbacks.onRestSDKUserResponse(endpInfo, RestAPIResults.NoError);
            }
            else
            {
                mCallbacks.onRestSDKUserResponse(null, res);
            }
        }

        /// <summary>
        /// POSTs the serialized request object; the parsed conference or null goes to
        /// onRestSDKConferenceResponse.
        /// </summary>
        public void sdkGetConference(string extId, SDKConferenceRequest request)
        {
            Uri url = mUris.getSDKConference(extId);
            string req = JsonUtil.toJson(request);
            HttpRequest httpReq = new HttpPost(url);
            httpReq.setData(req);
            HttpConnector.postExecute(httpReq, handleSDKConferenceResponse, 30);
        }

        private void handleSDKConferenceResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                SDKConferenceResponse response = (SDKConferenceResponse)JsonUtil.toObject(buf, typeof(SDKConferenceResponse));

                mCallbacks.onRestSDKConferenceResponse(response, RestAPIResults.NoError);
            }
            else
            {
                mCallbacks.onRestSDKConferenceResponse(null, res);
            }
        }

        /// <summary>
        /// Sets account, password and derived model on the shared request, also storing the model
        /// in mUris. The PUT goes to handleLoginResponse.
        /// </summary>
        public void Login(string username, string password)
        {
            loginRequest.deviceDisplayName = string.Empty;
            loginRequest.account = username;
            loginRequest.password = password;
            loginRequest.model = username + "Win";
            mUris.model = loginRequest.model;

            string request = JsonUtil.toJson(loginRequest);
            Uri url = mUris.getLogin();
            HttpRequest req = new HttpPut(url);
            req.setData(request);
            HttpConnector.postExecute(req, handleLoginResponse, 30);
        }

        /// <summary>
        /// Joins an id and a device type with "@"; both login flows and the room login use it to
        /// build the provisioning uri.
        /// </summary>
        private string startCallUri(string value, string type)
        {
            return value + "@" + type;
        }

        /// <summary>
        /// Account-login variant of the anonymous handler. It also stores enterpriseId and
        /// mUserProfile and takes the display name from userDevice. Any exception, such as a null
        /// userProfile or userDevice, becomes ServerError, and onRestLoginResult is called once at
        /// the end in every case.
        /// </summary>
        private void handleLoginResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            LoginResponse loginResp = null;

            if (res == RestAPIResults.NoError)
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                try
                {
                    log.Info("---login--- response:" + buf);
                    loginResp = (LoginResponse)JsonUtil.toObject(buf, typeof(LoginResponse));
                    loginResp.indentity = loginRequest.account;
                    loginData = loginResp;
                    mUris.mSecureKey = loginResp.securityKey;
                    mUris.userid = loginResp.userProfile.id;
                    mProvision.deviceId = loginResp.userDevice.id;
                    // An empty enterprise id leaves the previously stored mUris.enterpriseId
                    // untouched rather than clearing it.
                    if (!string.IsNullOrEmpty(loginResp.userDevice.enterpriseId))
                    {
                        mUris.enterpriseId = loginResp.userDevice.enterpriseId;
                    }

                    // Kept for changePassword, which falls back to this profile's cellPhone when
                    // no phone is given.
                    mUserProfile = loginResp.userProfile;
                    if (mUserProfile != null)
                    {
                        mProvision.id = mUserProfile.id.ToString();
                        mProvision.uri = startCallUri(mUserProfile.id.ToString(), mProvision.deviceType);
                    }

                    mProvision.softwareVersion = VersionUtil.getSoftwareVersion();

                    checkContactVersion();
                    getServerConfig();
                    getUICustomization();
                    getDeviceConfig();
                    getDeviceList();
                    getCloudMeetingList();
                    // Pushes the device's display name to the server through a separate request.
                    SetDisplayName(loginResp.userDevice.displayName);
                    mCallbacks.onRestUserProfileChanged(loginResp.userProfile, loginResp.userInEnterprise, loginResp.userDevice, loginResp.securityKey);
                }
                catch (Exception e)
                {
                    log.Info("handleLoginResponse, JsonUtil.toObject exception:" + e.StackTrace);
                    res = RestAPIResults.ServerError;
                }
            }
            mCallbacks.onRestLoginResult(loginResp, res);
        }

        /// <summary>
        /// Fetches the default site for a call URL. The callback fires only on NoError with a body
        /// that parses; failures and parse exceptions produce no callback.
        /// </summary>
        public void GetDefaultSite(string callUrl)
        {
            Uri url = mUris.getDefaultSite(callUrl);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, (HttpResponse httpResponse) => {
                RestAPIResults res = GetRestResponseStatusCode(httpResponse);
                log.Info("handleGetDefaultSite res: " + res);

                if (res == RestAPIResults.NoError && httpResponse.hasData())
                {
                    try
                    {
                        string buf = Encoding.UTF8.GetString(httpResponse.Data);
                        log.Info("<--handleGetDefaultSite resp info --> buf :" + buf);
                        AutonetTestServer site = (AutonetTestServer)JsonUtil.toObject(buf, typeof(AutonetTestServer));
                        mCallbacks.onRestGetDefaultSite(site, res);
                    }
                    catch (Exception)
                    {
                    }
                }
            }, 30);
        }

        /// <summary>
        /// Looks up a cloud meeting number. As in GetDefaultSite, the callback fires only when the
        /// request succeeds and the body parses; exceptions are logged.
        /// </summary>
        public void GetcloudMeetingNum(string meetingNum)
        {
            Uri url = mUris.getcloudMeetingNum(meetingNum);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, (HttpResponse httpResponse) => 
                {
                    RestAPIResults res = GetRestResponseStatusCode(httpResponse);
                    log.Info("handleGetcloudMeetingNum res: " + res);

                    if (res == RestAPIResults.NoError && httpResponse.hasData())
                    {
                        try
                        {
                                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                                log.Info("<--handleGetcloudMeetingNum resp info --> buf :" + buf);
                                CloudMeetingNum meeting = (CloudMeetingNum)JsonUtil.toObject(buf, typeof(CloudMeetingNum));
                                mCallbacks.onRestGetMeetingNum(meeting, res);
                        }
                        catch (Exception e)
                        {
                            log.Error(e.ToString());
                        }
                    }
                }, 30);
        }

        /// <summary>
        /// POSTs the serialized SignVo. The callback fires only on NoError with a body, and no
        /// other outcome is reported.
        /// </summary>
        public void GetSoftSign(SignVo vo)
        {
            Uri url = mUris.getSoftSignUri();
            HttpPost req = new HttpPost(url);
            req.setData(JsonUtil.toJson(vo));
            HttpConnector.postExecute(req, (HttpResponse resp) =>
            {
                RestAPIResults res = GetRestResponseStatusCode(resp);

                log.Info("handleGetSoftSignResponse res: " + res);
                if (res == RestAPIResults.NoError && resp.hasData())
                {
                    string buf = Encoding.UTF8.GetString(resp.Data);
                    log.Info("<-handleGetSoftSignResponse --> buf :" + buf);
                    SignResponse response = (SignResponse)JsonUtil.toObject(buf, typeof(SignResponse));
                    mCallbacks.onRestGetSoftSign(response, res);
                }
            }, 30);
        }

        /// <summary>
        /// Records the room serial and model, then logs in. When a previous response is given, the
        /// request is skipped and the success path is replayed through HttpConnector.postRunAction
        /// rather than called directly. Otherwise the body is built by concatenation; sn "A1" and
        /// model "M" give {"sn":"A1", "model":"M"}.
        /// </summary>
        public void GalvelioRoomlogin(string sn, string model, LoginEPResponse lastLoginResp)
        {
            mGalvelioRoomSn = sn;
            mUris.model = model;

            // optmization for logout->login, same room reduce time 
            if (lastLoginResp != null)
            {
                HttpConnector.postRunAction(() =>
                {
                    GalvelioRoomLoginSuccessHandle(lastLoginResp, RestAPIResults.NoError);
                });
                return;
            }

            string request = "{\"sn\":\""+ sn + "\", \"model\":\""+ model + "\"}";
            Uri url = mUris.getLogin();
            HttpRequest req = new HttpPut(url);
            req.setData(request);
            HttpConnector.postExecute(req, handleGalvelioRoomLoginResponse, 30);
        }

        /// <summary>
        /// Shared by the room and touch logins. Success with a body goes to
        /// GalvelioRoomLoginSuccessHandle, a parse failure reports ServerError, and any other
        /// result reports it with a null response.
        /// </summary>
        private void handleGalvelioRoomLoginResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            log.Info("handleGalvelioRoomLoginResponse res: " + res);

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                try 
                {
                    string buf = Encoding.UTF8.GetString(httpResponse.Data);
                    log.Info("<--ep login resp info --> buf :" + buf);
                    LoginEPResponse loginResp = (LoginEPResponse)JsonUtil.toObject(buf, typeof(LoginEPResponse));
                    GalvelioRoomLoginSuccessHandle(loginResp, res);
                }
                catch (Exception e)
                {
                    log.Info("handleGalvelioRoomLoginResponse, JsonUtil.toObject exception:" + e.StackTrace);
                    mCallbacks.onRestLoginResult(null, RestAPIResults.ServerError);
                }
            }
            else {
                mCallbacks.onRestLoginResult(null, res);
            }
        }

        /// <summary>
        /// Stores the key, number and id in mUris and mProvision and derives the call uri. It
        /// reports the login, then starts the room follow-ups. The number must parse as Int64, or
        /// the catch reports ServerError. The result is reported before the follow-ups start, so a
        /// throw after that point produces a second, ServerError report.
        /// </summary>
        private void GalvelioRoomLoginSuccessHandle(LoginEPResponse loginResp, RestAPIResults result)
        {
            try
            {
                mUris.mSecureKey = loginResp.securityKey;
                mUris.userid = Int64.Parse(loginResp.number);
                mUris.deviceId = loginResp.id;

                mProvision.deviceId = loginResp.id;
                mProvision.id = loginResp.number;
                mProvision.uri = startCallUri(mProvision.id, mProvision.deviceType);
                mProvision.displayName = loginResp.name;             

                // maybe update
                if (loginResp.sn != null && loginResp.sn.Length > 0 && mGalvelioRoomSn != loginResp.sn)
                {
                    mGalvelioRoomSn = loginResp.sn;
                }

                mProvision.softwareVersion = VersionUtil.getSoftwareVersion();

                
                mCallbacks.onRestLoginResult(loginResp, result);

                // The follow-ups differ from the account login. Customized features, feature
                // provision, port expiry and scheduled events replace UI customization, device
                // config and the device list.
                checkContactVersion();
                getServerConfig();
                getCustomizedFeatures();
                getFeatureProvision();

                getCloudMeetingList();
                getPortExpire();
                getScheduledEvents();
            }
            catch (Exception e)
            {
                log.Info("GalvelioRoomLoginSuccessHandle, exception:" + e.StackTrace);
                mCallbacks.onRestLoginResult(null, RestAPIResults.ServerError);
            }
        }

        public string GetGalvelioRoomSN()
        {
            // Returns the stored room serial; it is empty until GalvelioRoomlogin runs.
            return mGalvelioRoomSn;
        }

        /// <summary>
        /// Posts the machine code as {"machineCode":"..."} and shares
        /// handleGalvelioRoomLoginResponse, so success runs the full room login handling.
        /// </summary>
        public void GalvelioRoomTouchlogin(string machineCode, LoginEPResponse lastLoginResp)
        {
            string request = "{\"machineCode\":\"" + machineCode + "\"}";
            Uri url = mUris.getBruceTouchLogin();
            HttpRequest req = new HttpPut(url);
            req.setData(request);
            HttpConnector.postExecute(req, handleGalvelioRoomLoginResponse, 30);
        }

        /// <summary>
        /// Sends machine and activation codes in a JSON body built by concatenation. The reply is
        /// parsed by handleGalvelioRoomTouchLicenseActiveResponse.
        /// </summary>
        public void GalvelioRoomTouchLicenseActive(string machineCode, string activationCode)
        {
            string request = "{\"machineCode\":\"" + machineCode + "\", \"activationCode\":\"" + activationCode +"\"}";
            Uri url = mUris.getBruceTouchLicenseActive();
            HttpRequest req = new HttpPost(url);
            req.setData(request);
            HttpConnector.postExecute(req, handleGalvelioRoomTouchLicenseActiveResponse, 30);
        }

        /// <summary>
        /// Always reports once: the parsed license response on success with a body, otherwise null
        /// with the mapped result.
        /// </summary>
        private void handleGalvelioRoomTouchLicenseActiveResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            log.Info("handleGalvelioRoomTouchLicenseActiveResponse res: " + res);

            TouchLicenseActiveResp licenseResp = null;
            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("<--ep license active resp info --> buf :" + buf);
                licenseResp = (TouchLicenseActiveResp)JsonUtil.toObject(buf, typeof(TouchLicenseActiveResp));
            }

            mCallbacks.onRestLicenseActiveResult(licenseResp, res);
        }

        /// <summary>
        /// Passes the current time as whole milliseconds since 1970-01-01, computed from
        /// DateTime.Now, to the scheduled-events URI.
        /// </summary>
        private void getScheduledEvents()
        {
            TimeSpan timestampPara = DateTime.Now - DateTime.Parse("1970-1-1");
            Uri url = mUris.getScheduledEvents((long)timestampPara.TotalMilliseconds);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleScheduledEventsResponse);
        }

        /// <summary>
        /// Parses the body as an array only when it is non-empty. The callback always fires, with
        /// null events on any failure.
        /// </summary>
        private void handleScheduledEventsResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            ScheduledEvent[] events = null;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleScheduledEventsResponse: " + buf);

                if (buf.Length > 0)
                {
                    events = (ScheduledEvent[])JsonUtil.toObject(buf, typeof(ScheduledEvent[]));
                }
            }
            log.Info("handleScheduledEventsResponse res: " + res);
            mCallbacks.onRestScheduledEventsResponse(events, res);
        }

        /// <summary>
        /// Asks the server to reset the room device. onRestGalvelioRoomResetResponse receives only
        /// the mapped result.
        /// </summary>
        public void GalvelioRoomReset()
        {
            Uri url = mUris.getBruceResetUrl();
            HttpRequest req = new HttpPut(url);
            HttpConnector.postExecute(req, handleGalvelioRoomRestResponse, 30);
        }

        private void handleGalvelioRoomRestResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);

            mCallbacks.onRestGalvelioRoomResetResponse(res);
        }

        /// <summary>
        /// Part of the room follow-up chain; the result goes to onRestCustomizedFeaturesResponse.
        /// </summary>
        private void getCustomizedFeatures()
        {
            Uri url = mUris.getCustomizedFeatures();
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleCustomizedFeaturesResponse);
        }

        private void handleCustomizedFeaturesResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            CustomedFeatures customedFeatures = null;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleCustomizedFeaturesResponse: " + buf);

                if (buf.Length > 0)
                {
                    // Wraps the body so it fits the CustomedFeatures wrapper type; a body of
                    // "[{...}]" becomes {"CustomedFeaturesArray":[{...}]}. The callback always
                    // fires, with null on failure or an empty body.
                    buf = "{\"CustomedFeaturesArray\":" + buf + "}";

                    customedFeatures = (CustomedFeatures)JsonUtil.toObject(buf, typeof(CustomedFeatures));
                }
            }
            log.Info("handleCustomizedFeaturesResponse res: " + res);
            mCallbacks.onRestCustomizedFeaturesResponse(customedFeatures, res);
        }

        /// <summary>
        /// Uses the stored room serial, which is empty unless a room login ran.
        /// </summary>
        public void getPortExpire()
        {
            Uri url = mUris.getPortExpire(mGalvelioRoomSn);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handlePortExpireResponse);
        }

        /// <summary>
        /// Parses a non-empty body into PortExpire; the callback always fires, with null when
        /// nothing was parsed.
        /// </summary>
        private void handlePortExpireResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            PortExpire portExpire = null;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handlePortExpireResponse: " + buf);
                if (buf.Length > 0)
                {
                    portExpire = (PortExpire)JsonUtil.toObject(buf, typeof(PortExpire));
                }
            }
			log.Info("handlePortExpireResponse res: " + res);
            mCallbacks.onRestPortExpireResponse(portExpire, res);
        }

        private void getFeatureProvision()
        {
            Uri url = mUris.getFeatureProvision();
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleFeatureProvisionResponse);
        }

        private void handleFeatureProvisionResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            FeatureProvision featureProvision = null;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleFeatureProvisionResponse: " + buf);

                if (buf.Length > 0)
                {
                    // Wraps the body under a "config" key to match the FeatureProvision shape;
                    // "{...}" becomes {"config":{...}}.
                    buf = "{\"config\":" + buf + "}";

                    featureProvision = (FeatureProvision)JsonUtil.toObject(buf, typeof(FeatureProvision));
                }
            }
            log.Info("handleFeatureProvisionResponse res: " + res);
            mCallbacks.onRestFeatureProvisionResponse(featureProvision, res);
        }

        /// <summary>
        /// Posts the id as a small JSON object; 42 gives {"id":42}.
        /// </summary>
        public void getAiUserInfo(int userId)
        {
            log.Info("<--get ai user info: " + String.Format("{0}", userId) +"-->");

            Uri url = mUris.getAiUserInfo();
            HttpPost req = new HttpPost(url);
            req.setData("{\"id\":" + userId.ToString() + "}");
            HttpConnector.postExecute(req, handleAiUserInfoResponse);
        }

        /// <summary>
        /// Always reports once: the parsed info on success with a body, otherwise null.
        /// </summary>
        private void handleAiUserInfoResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            AiUserInfoResponse userInfo = null;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("<--handleAiUserInfoResponse--> buf: " + buf);

                userInfo = (AiUserInfoResponse)JsonUtil.toObject(buf, typeof(AiUserInfoResponse));
            }

            mCallbacks.onRestAiUserInfo(userInfo, res);
        }

        public string getGalvelioRoomLiveUrl()
        {
            // Returns what the URI builder produces; no request is made.
            return mUris.getGalvelioRoomLiveUrl();
        }

        public string getSitPathUrl()
        {
            return mUris.getSitPathUrl();
        }

        public Provision getProvision()
        {
            // Returns the live instance, not a copy, so later setters and handlers change what the
            // caller holds.
            return mProvision;
        }

        /// <summary>
        /// Only logs out the account of the last login request; any other name just logs an error,
        /// with no request and no callback.
        /// </summary>
        public void Logout(string user)
        {
            if (user != loginRequest.account)
            {
                log.Error("<--logout-->this user " + user + " isn't valid user");
                return;
            }

            Uri url = mUris.getLogout();
            HttpRequest req = new HttpPut(url);
            HttpConnector.postExecute(req, handleLogoutResponse, 30);
        }

        /// <summary>
        /// Resets the provisioning uri, display name, session key and user id on every outcome,
        /// then reports the mapped result.
        /// </summary>
        private void handleLogoutResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);

            mProvision.uri = "@DESK";
            mProvision.displayName = "";
            mUris.mSecureKey = "";
            mUris.userid = -1;
            log.Info("handleLogoutResponse res: " + res);
            mCallbacks.onRestLogoutResult(res);
        }

        /// <summary>
        /// Reads the custom config for the device id stored by a login handler. It uses a shorter
        /// timeout argument of 6.
        /// </summary>
        public void getCustomConfig()
        {
            log.Info("<--get custom config -->");

            Uri url = mUris.getCustomConfigUri(mProvision.deviceId);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleCustomConfigResponse, 6);
        }

        /// <summary>
        /// Starts with an empty CustomConfigs, so the callback gets that default object when the
        /// request fails or the body is empty.
        /// </summary>
        private void handleCustomConfigResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            CustomConfigs configInfo = new CustomConfigs();

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleCustomConfigResponse: " + buf);

                if (buf.Length > 0)
                {
                    configInfo = (CustomConfigs)JsonUtil.toObject(buf, typeof(CustomConfigs));
                }
            }
            log.Info("handleDeviceConfigResponse res: " + res);
            mCallbacks.onRestCustomConfigResponse(configInfo);
        }

        // 获取设备策略
        public void getDeviceConfig()
        {
            // Needs mProvision.deviceId from a login handler. The handler calls back only with a
            // parsed config.
            log.Info("<--get device config -->");

            Uri url = mUris.getDeviceConfigUri(mProvision.deviceId);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleDeviceConfigResponse, 30);
        }

        /// <summary>
        /// The parsed body is the inner ConfigInfo, so it is wrapped in a new DeviceConfigs. The
        /// callback fires only on success with a non-null config, and other outcomes are logged.
        /// </summary>
        private void handleDeviceConfigResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleDeviceConfigResponse: " + buf);
                if (buf.Length > 0)
                {
                    DeviceConfigs configInfo = new DeviceConfigs();
                    configInfo.config = (DeviceConfigs.ConfigInfo)JsonUtil.toObject(buf, typeof(DeviceConfigs.ConfigInfo));
                    if (configInfo != null && configInfo.config != null)
                        mCallbacks.onRestDeviceConfigResponse(configInfo);
                }
            }
            log.Info("handleDeviceConfigResponse res: " + res);
        }

        /// <summary>
        /// Also keyed by mProvision.deviceId; called from both account and anonymous login.
        /// </summary>
        public void getUICustomization()
        {
            log.Info("<--getUICustomization-->");

            Uri url = mUris.getUICustomization(mProvision.deviceId);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleUICustomizationResponse, 30);
        }

        /// <summary>
        /// Calls back only when the body parses to a non-null object; failures are silent apart
        /// from the earlier logging.
        /// </summary>
        private void handleUICustomizationResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleUICustomizationResponse: " + buf);

                if (buf.Length > 0)
                {
                    UICustomizationConfigs uIConfigInfo = new UICustomizationConfigs();
                    uIConfigInfo = (UICustomizationConfigs)JsonUtil.toObject(buf, typeof(UICustomizationConfigs));
                    if (uIConfigInfo != null)
                        mCallbacks.onRestUICustomConfigResponsse(uIConfigInfo);
                }
            }

        }
        /// <summary>
        /// PUTs the caller's JSON unchanged to the same URI that getDeviceConfig reads; the outcome
        /// is only logged.
        /// </summary>
        public void updateDeviceConfigToServer(string configJson)
        {
            log.Info("<--SetDeviceConfig--> : " + configJson);

            Uri url = mUris.getDeviceConfigUri(mProvision.deviceId);
            HttpRequest req = new HttpPut(url);
            req.setData(configJson);
            HttpConnector.postExecute(req, handlSetDeviceConfigResponse, 30);
        }

        private void handlSetDeviceConfigResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);

            log.Info("handlSetDeviceConfigResponse res: " + res);
        }

        /// <summary>
        /// Started by the login handlers; its handler chains further requests.
        /// </summary>
        public void getServerConfig()
        {
            log.Info("<--get server config-->");

            Uri url = mUris.getConfig();
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleServerConfigResponse, 30);
        }

        /// <summary>
        /// On success, stores the config in mUris, where connectTestRun and getLogServer read it.
        /// It copies the application server, current session key and STUN server into mProvision,
        /// then builds the HTML5 URL set. The key copied is whatever the login handler stored. Only
        /// after both callbacks does it start the route-option and net-tool requests.
        /// </summary>
        private void handleServerConfigResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleServerConfigResponse: " + buf);
                ServerConfigResponse configInfo = (ServerConfigResponse)JsonUtil.toObject(buf, typeof(ServerConfigResponse));
                if (configInfo != null)
                {
                    // Assigned before the URL getters below are called, so they are built from the
                    // config in this response.
                    mUris.mServerCofig = configInfo;
                    mProvision.matrixApplicationServer = configInfo.matrixApplicationServer;
                    mProvision.securityKey = mUris.mSecureKey;
                    mProvision.stunServer = mUris.mServerCofig.stunserver;
                    
                    Html5Urls urls = new Html5Urls();
                    urls.securityKey = mUris.mSecureKey;
                    urls.meetingControlUrl = mUris.getMeetingControlUrl();
                    urls.participantControlUrl = mUris.getParticipantControlUrl();
                    urls.shareCenterUrl = mUris.getShareCenterUrl();
                    urls.liveListUrl = mUris.getGalvelioLiveListUrl();
                    urls.liveInfoUrl = mUris.getGalvelioLiveInfoUrl();
                    urls.liveHostUrl = mUris.getHostLiveUrl();
                    urls.pcScheduledMeetingUrl = mUris.getScheduledMeetingUrl();
                    urls.pcEditScheduledMeetingUrl = mUris.getEditScheduledMeetingUrl();
                    urls.pcJoinMeetingUrl = mUris.getJoinMeetingUrl();
                    urls.pcInviteMeetingUrl = mUris.getInviteMeetingUrl();
                    urls.pcHostMeetingUrl = mUris.getHostMeetingUrl();
                    urls.pcEditLiveUrl = mUris.getEditLiveUrl();
                    urls.pcCalendarUrl = mUris.getMyCalendarUrl();
                    urls.pcContactUrl = mUris.getContactUrl();
                    urls.dispatchUrl = mUris.getDispatchUrl();
                    urls.pcMeetingDetailUrl = mUris.getMeetingDetailUrl();
                    mCallbacks.onRestHtml5UrlChanged(urls);
                    mCallbacks.onRestServerConfigChanged(configInfo);

                    // Chained here, so route options and the net-tool server are refreshed every
                    // time the server config loads.
                    GetRouteOptions();

                    GetNetToolServer();
                }
            }
            log.Info("handleServerConfigResponse res: " + res);
        }

        /// <summary>
        /// Requests a short URL for a long one with a timeout argument of 5. The long URL is placed
        /// in the JSON body without escaping.
        /// </summary>
        public void getVoteShortUrl(string longUrl)
        {
            Uri url = mUris.getVoteUrl();
            HttpPost req = new HttpPost(url);
            string request = "{\"longUrl\":\"" + longUrl + "\"}";
            req.setData(request);
            HttpConnector.postExecute(req, handleVoteUrlResponse, 5);
        }

        /// <summary>
        /// Always reports once, with null when the request fails or has no body.
        /// </summary>
        private void handleVoteUrlResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            VoteShortUrlResponse voteRes = null;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleVoteUrlResponse: " + buf);
                voteRes = (VoteShortUrlResponse)JsonUtil.toObject(buf, typeof(VoteShortUrlResponse));
            }

            mCallbacks.onRestVoteShortUrlResponse(voteRes, res);
        }

        /// <summary>
        /// Probes every target in the stored server config that has a non-empty address, each with
        /// its own timeout. All probes in one run carry the same sequence, which goes up once
        /// afterwards. Example: sequence 0 with three targets sends three probes tagged 0, and the
        /// next run uses 1. Without a config or targets it returns before incrementing.
        /// </summary>
        public void connectTestRun()
        {
            log.Info("<--connectTestRun-->");
            if (mUris.mServerCofig == null
                || mUris.mServerCofig.connectionTest == null
                || mUris.mServerCofig.connectionTest.Length == 0
                )
            { 
                return; 
            }

            foreach (connectionTestInfo testTarget in mUris.mServerCofig.connectionTest)
            {
                if (testTarget.addr.Length > 0)
                {
                    Uri url = ResourceHelper.CreateUri(testTarget.addr);
                    HttpRequest req = new HttpGet(url);
                    // The target and sequence ride on the request so the response handler knows
                    // which probe answered.
                    ConnectTestCallBackData cbData = new ConnectTestCallBackData();
                    cbData.testTarget = testTarget;
                    cbData.sequence = mConnectTestSeq;
                    req.RespCallbackData = cbData;
                    HttpConnector.postExecuteConnectTest(req, handleConnectTestResponse, testTarget.timeout);
                }
            }

            mConnectTestSeq++;
        }

        /// <summary>
        /// Builds a one-entry report for the answering probe. It starts as FAILURE with an empty
        /// reason and upgrades to OK only when the body matches. A response without callback data
        /// is dropped with a warning.
        /// </summary>
        private void handleConnectTestResponse(HttpResponse httpResponse)
        {
            log.Info("<--connectTestResponse-->");
            if (httpResponse == null || httpResponse.RespCallbackData as ConnectTestCallBackData == null)
            {
                log.Warn("connectTestResponse : httpResponse or RespCallbackData is null.");
                return;
            }

            ConnectTestCallBackData cbData = httpResponse.RespCallbackData as ConnectTestCallBackData;
            ConnectTestResultReport reportResult = new ConnectTestResultReport();
            reportResult.sequence = cbData.sequence;
            reportResult.type = mUris.deviceType();
            reportResult.test = new ConnectTestResultReport.testResult[1];
            reportResult.test[0] = new ConnectTestResultReport.testResult();
            reportResult.test[0].addr = cbData.testTarget.addr;
            reportResult.test[0].result = "FAILURE";
            reportResult.test[0].reason = "";

            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            connectionTestInfo testTarget = null;
            // Looks the target up again by address in the current server config. If the config
            // changed and the address is gone, the result is dropped without a report.
            foreach (connectionTestInfo ct in mUris.mServerCofig.connectionTest)
            {
                if (ct.addr == reportResult.test[0].addr)
                {
                    testTarget = ct;
                    break;
                }
            }

            if (testTarget == null)
            {
                log.Info("connectTestResponse, can't find test url: " + reportResult.test[0].addr);
                return;
            }

            // NoError with the expected body gives OK. NoError with another body or none gives
            // UNPARSABLE_RESPONSE, NoResponse gives TIMEOUT, and any other mapped result gives
            // UNREACHABLE.
            if (res == RestAPIResults.NoError)
            {
                if (httpResponse.hasData())
                {
                    string buf = Encoding.UTF8.GetString(httpResponse.Data);
                    log.Info("connectTestResponse, responsestr: " + buf + ", test.result: " + testTarget.test.result);
                    // An exact string comparison, so any difference in case or whitespace from the
                    // expected result counts as unparsable.
                    if (buf == testTarget.test.result)
                    {
                        reportResult.test[0].result = "OK";
                    }
                    else
                    {
                        reportResult.test[0].reason = "UNPARSABLE_RESPONSE";
                    }
                }
                else
                {
                    reportResult.test[0].reason = "UNPARSABLE_RESPONSE";
                }
            }
            else if (res == RestAPIResults.NoResponse)
            {
                reportResult.test[0].reason = "TIMEOUT";
            }
            else
            {
                reportResult.test[0].reason = "UNREACHABLE";
            }

            ConnectTestReportCallBackData reportCbData = new ConnectTestReportCallBackData();
            reportCbData.reportResult = reportResult;
            // Each report starts its own retry count at zero.
            reportCbData.retry = 0;
            sendConnectTestReport(reportCbData);
        }

        /// <summary>
        /// Attaches the report data to the request so the response handler can resend the same
        /// object unchanged, apart from the counters it adjusts.
        /// </summary>
        private void sendConnectTestReport(ConnectTestReportCallBackData reportResultData)
        {
            log.Info("reportResult, test url: " + reportResultData.reportResult.test[0].addr + ", result: " + reportResultData.reportResult.test[0].result);

            Uri url = mUris.getConnectTestReportUrl();
            HttpPut req = new HttpPut(url);
            req.RespCallbackData = reportResultData;
            req.setData(JsonUtil.toJson(reportResultData.reportResult));
            HttpConnector.postExecute(req, handleConnectTestReportResponse);
        }

        /// <summary>
        /// Retries failed reports while the count is at most 3, so retries 0 through 3 allow four
        /// resends and five attempts in total. A 409 resets both the shared sequence and this
        /// report's sequence to 0 before resending. The callback fires once, on success or after
        /// retries run out.
        /// </summary>
        private void handleConnectTestReportResponse(HttpResponse httpResponse)
        {
            if (httpResponse == null || httpResponse.RespCallbackData as ConnectTestReportCallBackData == null)
            {
                log.Warn("handleConnectTestReportResponse : httpResponse or RespCallbackData is null.");
                return;
            }

            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            log.Info("<--handleConnectTestReportResponse, result: " + res.ToString() + " -->");

            switch (res)
            { 
                case RestAPIResults.NoError:
                    break;
                default:
                    ConnectTestReportCallBackData cbCData = httpResponse.RespCallbackData as ConnectTestReportCallBackData;
                    log.Info("<--handleConnectTestReportResponse, Code : " + httpResponse.Code + ", retry: "+ cbCData.retry + " -->");
                    if (cbCData.retry > 3)
                    {
                        break;
                    }
                    else
                    {
                        if (httpResponse.Code == 409)
                        {
                            // Resetting here means the next connectTestRun also starts again from
                            // sequence 0.
                            mConnectTestSeq = 0;
                            cbCData.reportResult.sequence = 0;
                        }

                        cbCData.retry++;
                        sendConnectTestReport(cbCData);
                        return;
                    }
            }

            mCallbacks.onRestReportConnectionTestResponse(res);
        }

        /// <summary>
        /// Fetches the account's number; the handler stores it as both the URI user id and the
        /// provisioning id.
        /// </summary>
        public void getGalvelioNumber()
        {
            log.Info("<--get galvelio number-->");

            Uri url = mUris.getGalvelioNumber();
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleGalvelioNumberResponse, 30);
        }

        /// <summary>
        /// Treats the whole body as the number and parses it with int.Parse before storing it. The
        /// callback gets an empty string when the request fails.
        /// </summary>
        private void handleGalvelioNumberResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            string num = string.Empty;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                num = Encoding.UTF8.GetString(httpResponse.Data);
                mUris.userid = int.Parse(num);
                mProvision.id = num;
            }
            mCallbacks.onRestGalvelioNumberChanged(num, res);
        }

        /// <summary>
        /// Started by the account and anonymous logins; the list or null goes to
        /// onRestUserDeviceListChanged.
        /// </summary>
        public void getDeviceList()
        {
            log.Info("<--get device list-->");

            Uri url = mUris.getDevicesList();
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleDeviceListResponse, 30);
        }

        private void handleDeviceListResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            List<UserDevice> deviceList = null;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                deviceList = (List<UserDevice>)JsonUtil.toObject(buf, typeof(List<UserDevice>));
            }

            mCallbacks.onRestUserDeviceListChanged(deviceList, res);
        }

        /// <summary>
        /// Shares handleCallUrlInfo, so results are reported as NORMAL call info.
        /// </summary>
        public void getUserIdCallUrlInfo(string userId)
        {
            log.Info("<--getUserIdCallUriInfo--> userId :" + userId);

            Uri url = mUris.getCallUriInfoWithUserId(userId);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleCallUrlInfo);
        }

        /// <summary>
        /// The handler reports only the parsed info, not the result code, so a failure arrives as
        /// null.
        /// </summary>
        public void getShareConferenceInfo(string mConferenceNumber)
        {
            log.Info("<--getUserIdCallUriInfo--> ConferenceNumber :" + mConferenceNumber);

            Uri url = mUris.getShareConference(mConferenceNumber);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleShareConferenceInfo);
        }

        /// <summary>
        /// Both branches request the same URL; the flag only selects the handler, which reports
        /// NORMAL for a conference replace and INCOMING otherwise.
        /// </summary>
        public void getIncomingCallUrlInfo(string callUrl, bool isConfReplace)
        {
            log.Info("<--getIncomingCallUrlInfo--> callUrl :" + callUrl);

            Uri url = mUris.getIncomingCallUriInfo(callUrl);
            HttpRequest req = new HttpGet(url);

            if (isConfReplace)
                HttpConnector.postExecute(req, handleReplaceIncomingCallUrlInfo);
            else
                HttpConnector.postExecute(req, handleIncomingCallUrlInfo);
        }

        /// <summary>
        /// Uses the incoming-call URL but its own handler, so the result goes to
        /// onRestMeetingUserUrlInfo instead of onRestCallUrlInfo.
        /// </summary>
        public void getMeetingUserUrlInfo(string callUrl)
        {
            log.Info("<--getMeetingUserUrlInfo--> callUrl :" + callUrl);

            Uri url = mUris.getIncomingCallUriInfo(callUrl);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleMeetingUserUrlInfo);
        }

        private void handleMeetingUserUrlInfo(HttpResponse httpResponse) 
        {
            // Always reports once, with null unless the request succeeded with a body.
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            CallUrlInfoResponse resp = null;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("<--get call url info --> buf :" + buf);
                resp = (CallUrlInfoResponse)JsonUtil.toObject(buf, typeof(CallUrlInfoResponse));
            }

            mCallbacks.onRestMeetingUserUrlInfo(resp, res);
        }

        #region handle call url info response
        /// <summary>
        /// Selected by getIncomingCallUrlInfo when a conference is being replaced; it reports
        /// NORMAL, not INCOMING.
        /// </summary>
        private void handleReplaceIncomingCallUrlInfo(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            CallUrlInfoResponse resp = null;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("<--get call url info --> buf :" + buf);
                resp = (CallUrlInfoResponse)JsonUtil.toObject(buf, typeof(CallUrlInfoResponse));
            }

            mCallbacks.onRestCallUrlInfo(CallInfoType.NORMAL, resp, res);
        }

        private void handleIncomingCallUrlInfo(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            CallUrlInfoResponse resp = null;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("<--get call url info --> buf :" + buf);
                resp = (CallUrlInfoResponse)JsonUtil.toObject(buf, typeof(CallUrlInfoResponse));
            }

            mCallbacks.onRestCallUrlInfo(CallInfoType.INCOMING, resp, res);
        }
        #endregion

        /// <summary>
        /// Passes an empty second argument to the URI builder.
        /// </summary>
        public void getCallUrlInfo(string number)
        {
            log.Info("<--get call url info --> number :" + number);

            Uri url = mUris.getCallUriInfo(number, "");
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleCallUrlInfo);
        }

        /// <summary>
        /// Same lookup through the SDK URI, sharing the NORMAL handler.
        /// </summary>
        public void sdkGetCallUrlInfo(string number)
        {
            log.Info("<--getSDKCallUriInfo--> number :" + number);

            Uri url = mUris.getSDKCallUriInfo(number, "");
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleCallUrlInfo);
        }

        #region handle call url info response
        private void handleCallUrlInfo(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            CallUrlInfoResponse resp = null;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("<--get call url info --> buf :" + buf);
                resp = (CallUrlInfoResponse)JsonUtil.toObject(buf, typeof(CallUrlInfoResponse));
            }

            mCallbacks.onRestCallUrlInfo(CallInfoType.NORMAL, resp, res);
        }

        /// <summary>
        /// The callback takes no result code, so callers see only a response or null.
        /// </summary>
        private void handleShareConferenceInfo(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            ShareConferenceInfoResponse resp = null;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info(string.Format("<--get shareConference info --> buf :{0}", buf));
                resp = (ShareConferenceInfoResponse)JsonUtil.toObject(buf, typeof(ShareConferenceInfoResponse));
            }

            mCallbacks.onRestShareConferenceInfo(resp);
        }
        #endregion

        /// <summary>
        /// Sends the number and password in a concatenated JSON body, for example {"number":"800",
        /// "passwd":"x"}. Only the number is logged.
        /// </summary>
        public void validateCalleePassword(string number, string password)
        {
            log.Info("<--validate callee password-->" + ", number=" + number);

            Uri url = mUris.getValidatePwd();
            string request = "{\"number\":\"" + number + "\", \"passwd\":\"" + password + "\"}";

            HttpRequest req = new HttpPut(url);
            req.setData(request);
            HttpConnector.postExecute(req, handleValidatePWResponse);
        }

        /// <summary>
        /// Reports only the mapped status; no body is read.
        /// </summary>
        private void handleValidatePWResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            mCallbacks.onRestValidatePasswordResult(res);
        }

        public void getCloudMeetingShareCnt()
        {

        }

        /// <summary>
        /// Started by every login flow; the list or null goes to onRestCloudMeetingListChanged.
        /// </summary>
        public void getCloudMeetingList()
        {
            log.Info("<--get cloud meeting list-->");

            Uri url = mUris.getCloudMettingRoomsList();
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleCloudMeetingList);
        }

        private void handleCloudMeetingList(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            List<CloudMeetingRoom> meetingList = null;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                meetingList = (List<CloudMeetingRoom>)JsonUtil.toObject(buf, typeof(List<CloudMeetingRoom>));
            }

            mCallbacks.onRestCloudMeetingListChanged(meetingList, res);
        }

        public void getCloudMeetingConfig(string cloudMeetingNumber)
        {
            log.Info("<--get cloud meeting config--> cloudMeetingNumber: " + cloudMeetingNumber);

            Uri url = mUris.getCloudMettingRoomConfig(cloudMeetingNumber);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleCloudMeetingConfigResponse);
        }

        /// <summary>
        /// Parses one CloudMeetingRoom on success; the callback always fires, with null otherwise.
        /// </summary>
        private void handleCloudMeetingConfigResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            CloudMeetingRoom cloudMeetingConfigInfo = null;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("<--get cloud meeting config --> buf :" + buf);

                cloudMeetingConfigInfo = (CloudMeetingRoom)JsonUtil.toObject(buf, typeof(CloudMeetingRoom));
            }

            mCallbacks.onRestCloudMeetingConfigResult(cloudMeetingConfigInfo, res);
        }

        public void getCircleOfGalvelio(string galvelioId)
        {
            log.Info("<--get circle--> galvelio id: " + galvelioId);

            Uri url = mUris.getCircleOfGalvelio(galvelioId);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleCirCleGalvelioResponse);
        }

        private void handleCirCleGalvelioResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                ServerConfigResponse configInfo = (ServerConfigResponse)JsonUtil.toObject(buf, typeof(ServerConfigResponse));
            }
            log.Info("handleCirCleGalvelioResponse res: " + res);
        }

        /// <summary>
        /// Includes the stored room serial, which is empty outside the room login flow.
        /// </summary>
        public void getLatestVersion(string platform)
        {
            log.Info("<--get lastest version-->");

            Uri url = mUris.getVersion(platform, mGalvelioRoomSn);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleSWVersionResponse, 30);
        }

        private void handleSWVersionResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            VersionResponse softwareVersion = null;
            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                softwareVersion = (VersionResponse)JsonUtil.toObject(buf, typeof(VersionResponse));
            }
            mCallbacks.onRestUpgradeEvent(softwareVersion, res);
        }

        /// <summary>
        /// Sends the locally stored contact version for the current provisioning id as a
        /// one-element JSON array, "[{...}]".
        /// </summary>
        public void getEnterpriseContacts()
        {
            Uri url = mUris.getEnterContactUrl();
            HttpRequest req = new HttpPost(url);

            EnterpriseContactVersion version = mDbMgr.getContactsVersion(mProvision.id);
            string request = "[" + JsonUtil.toJson(version) + "]";
            req.setData(request);
            log.Info("<--get enterprise contacts--> msgBody: " + request);
            HttpConnector.postExecute(req, handleEntContResponse, 30);
        }


        /// <summary>
        /// Always reports once, with null contact data when the request fails or has no body.
        /// </summary>
        private void handleEntContResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            EntContResponse contactInfo = null;
            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                contactInfo = (EntContResponse)JsonUtil.toObject(buf, typeof(EntContResponse));
            }

            mCallbacks.onRestEnterpriseContactsResult(contactInfo, res);
        }

        /// <summary>
        /// Clears both enterprise-contact tables unless a stored version exists with a non-empty
        /// user id, a non-null enterprise id and a non-zero vs. With a stored vs of 0, for example,
        /// both tables are cleared even when the ids are present.
        /// </summary>
        private void checkContactVersion()
        {
            EnterpriseContactVersion info = mDbMgr.getContactsVersion(mProvision.id);
            if (info != null && info.userID != null && info.enterpriseId != null
                && info.userID != string.Empty)
            {
                if (info.vs == 0)
                {
                    mDbMgr.clearAllEntConVer();
                    mDbMgr.clearAllEntConInfo();
                }
            }
            else
            {
                mDbMgr.clearAllEntConVer();
                mDbMgr.clearAllEntConInfo();
            }
        }

        /// <summary>
        /// GET for record permission on a conference; the handler reports a RecordAuthor.
        /// </summary>
        public void checkRecordAuth(string conferenceNo)
        {
            log.Info("<--checkRecordAuth--> conferenceNo: " + conferenceNo);

            Uri url = mUris.getRecordAuthorUrl(conferenceNo);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleRecordAuthResponse);
        }

        private void handleRecordAuthResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            log.Info("handleRecordAuthResponse res: " + res);

            // Starts from a new RecordAuthor, so the callback gets that default object on failure
            // instead of null.
            RecordAuthor recordAuthorInfo = new RecordAuthor();
            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                recordAuthorInfo = (RecordAuthor)JsonUtil.toObject(buf, typeof(RecordAuthor));
            }

            mCallbacks.onRestRecordAuthResult(recordAuthorInfo, res);
        }

        public void checkChargeStorage(string recordingUrl)
        {
            log.Info("<--checkChargeStorage--> recordingUrl: " + recordingUrl);

            // Uses a timeout argument of 10; the handler reports a default ChargeStorage on
            // failure.
            Uri url = mUris.getChargeStorageUrl(recordingUrl);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleChargeStorageResponse, 10);
        }

        private void handleChargeStorageResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            log.Info("handleChargeStorageResponse res: " + res);
            ChargeStorage chargeStorageInfo = new ChargeStorage();

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                chargeStorageInfo = (ChargeStorage)JsonUtil.toObject(buf, typeof(ChargeStorage));
            }

            mCallbacks.onRestChargeStorageResult(chargeStorageInfo, res);
        }

        /// <summary>
        /// Serializes the name inside a DisplayName object, {"displayName":"..."}, and PUTs it. The
        /// outcome is only logged, and mProvision.displayName is not changed here.
        /// </summary>
        public void SetDisplayName(string name)
        {
            log.Info("<--SetDisplayName--> name: " + name);

            Uri url = mUris.getSetDisplayNameUrl();
            HttpRequest req = new HttpPut(url);

            DisplayName dn = new DisplayName();
            dn.displayName = name;
            string para = JsonUtil.toJson(dn);

            req.setData(para);
            HttpConnector.postExecute(req, handlSetDisplayNameResponse);
        }

        private void handlSetDisplayNameResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);

            log.Info("handlSetDisplayNameResponse res: " + res);
        }

        /// <summary>
        /// POST without a body; handsUp, handsDown and endSpeaking only log their results.
        /// </summary>
        public void handsUp(string conferenceNo)
        {
            log.Info("<--handsUp--> conferenceNo: " + conferenceNo);

            Uri url = mUris.getHandsUpUrl(conferenceNo);
            HttpRequest req = new HttpPost(url);
            HttpConnector.postExecute(req, handleHandsUpResponse);
        }

        private void handleHandsUpResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            log.Info("handleHandsUpResponse res: " + res);
        }

        public void handsDown(string conferenceNo)
        {
            log.Info("<--handsDown--> conferenceNo: " + conferenceNo);

            Uri url = mUris.getHandsDownUrl(conferenceNo);
            HttpRequest req = new HttpPost(url);
            HttpConnector.postExecute(req, handleHandsDownResponse);
        }

        private void handleHandsDownResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            log.Info("handleHandsDownResponse res: " + res);
        }

        public void endSpeaking(string conferenceNo)
        {
            log.Info("<--endSpeaking--> conferenceNo: " + conferenceNo);

            Uri url = mUris.getEndSpeakingUrl(conferenceNo);
            HttpRequest req = new HttpPost(url);
            HttpConnector.postExecute(req, handleEndSpeakingResponse);
        }

        private void handleEndSpeakingResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            log.Info("handleEndSpeakingResponse res: " + res);
        }

        /// <summary>
        /// Uses the given phone as the account, or the cellPhone of the stored login profile when
        /// the phone is an empty string. The new password is remembered before sending so the
        /// handler can report which password was set.
        /// </summary>
        public void changePassword(string password, string newPassword, string phone, string verficationCode)
        {
            log.Info("<--changePassword--> ");

            Uri url = mUris.getPasswordModifyUrl();
            HttpRequest req = new HttpPut(url);

            PasswordProfile passwordProfile = new PasswordProfile();

            if (phone.Length > 0)
                passwordProfile.account = phone;
            else
                passwordProfile.account = mUserProfile.cellPhone;

            passwordProfile.deviceSn = SysInfoUtil.getSystemSerial();
            passwordProfile.verificationCode = verficationCode;
            passwordProfile.password = password;
            passwordProfile.newPassword = newPassword;
            mChangedPassword = newPassword;

            string para = JsonUtil.toJson(passwordProfile);
            req.setData(para);

            HttpConnector.postExecute(req, handleChangePasswordResponse);
        }

        /// <summary>
        /// Reports the remembered new password with the mapped result, whatever the outcome.
        /// </summary>
        private void handleChangePasswordResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);

            log.Info("handleChangePasswordResponse res: " + res);

            mCallbacks.onRestChangedPasswordResult(mChangedPassword, res);
        }

        /// <summary>
        /// Sends the phone and code in the URL of a GET; only the mapped result is reported.
        /// </summary>
        public void vertifyVerficationCode(string cellPhone, string vertificationCode)
        {
            log.Info("<--getVerficationCode--> ");

            Uri url = mUris.getVertifyVertificationCodeUrl(cellPhone, vertificationCode);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleVerifyVerificationCodeResponse);
        }

        private void handleVerifyVerificationCodeResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);

            log.Info("handleVertifyVerificationCodeResponse res: " + res);

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string body = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleVertifyVerificationCodeResponse: buf: " + body);
            }
            mCallbacks.onRestVerifyVerficationCodeResult(res);
        }

        /// <summary>
        /// The flag selects the URI builder's registration or non-registration endpoint. The body
        /// carries the phone and this machine's serial.
        /// </summary>
        public void getVerficationCode(string cellPhone, bool isRegister)
        {
            log.Info("<--getVerficationCode--> ");

            Uri url = mUris.getVerificationCodeUrl(isRegister);
            HttpRequest req = new HttpPost(url);

            VerificationCodeProfile vertificationProfile = new VerificationCodeProfile();

            vertificationProfile.phone = cellPhone;
            vertificationProfile.deviceSn = SysInfoUtil.getSystemSerial();

            string para = JsonUtil.toJson(vertificationProfile);
            req.setData(para);
            HttpConnector.postExecute(req, handleVerificationCodeResponse);
        }

        private void handleVerificationCodeResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);

            log.Info("handleVerifyCodeResponse res: " + res);
            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string body = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleVerificationCodeResponse: buf: " + body);
            }

            mCallbacks.onRestGetVerficationCodeResult(res);
        }

        /// <summary>
        /// The phone number serves both as the profile's cellPhone and as the loginIdentifier of
        /// the registration.
        /// </summary>
        public void registerAccount(string cellPhone, string displayName, string password, string email, string verificationCode)
        {
            log.Info("<--registerAccount--> ");

            Uri url = mUris.getRegisterUrl();
            HttpRequest req = new HttpPost(url);

            RegisterProfile regidterProfile = new RegisterProfile();
            RegisterUserProfile userProfile = new RegisterUserProfile();

            userProfile.cellPhone = cellPhone;
            userProfile.displayName = displayName;                        
            regidterProfile.password = password;
            regidterProfile.loginIdentifier = cellPhone;  
            regidterProfile.verificationCode = verificationCode;
            regidterProfile.email = email;
            regidterProfile.user = userProfile;
            string para = JsonUtil.toJson(regidterProfile);
            req.setData(para);
            HttpConnector.postExecute(req, handleRegisterResponse);
        }

        /// <summary>
        /// Logs any body but reports only the mapped status.
        /// </summary>
        private void handleRegisterResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);

            log.Info("handleRegisterResponse res: " + res);
            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string body = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleRegisterResponse: buf: " + body);
            }
            mCallbacks.onRestRegisterResult(res);
        }

        /// <summary>
        /// PUTs {"mail":...}; only the mapped status is reported.
        /// </summary>
        public void bindEmail(string email)
        {
            log.Info("<--registerAccount--> ");

            Uri url = mUris.getBindEmailUrl();            
            HttpRequest req = new HttpPut(url);

            BindEmailProfile bindEmailProfile = new BindEmailProfile();
            bindEmailProfile.mail = email;

            string para = JsonUtil.toJson(bindEmailProfile);
            req.setData(para);
            HttpConnector.postExecute(req, handleBindEmailResponse);
        }

        private void handleBindEmailResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);

            log.Info("handleBindEmailResponse res: " + res);
            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string body = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleBindEmailResponse: buf: " + body);
            }
            mCallbacks.onRestBindEmailResult(res);
        }

        public void checkRegisterFormat(int type, string validateStr)
        {
            log.Info("<--checkRegisterInfoFormat--> ");

            Uri url = mUris.getCheckRegisterFormatUrl(type, validateStr);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleCheckRegisterFormatResponse);
        }

        /// <summary>
        /// A 2xx is treated as success only when the body is exactly "true"; "false", "True" or
        /// "true\n" become ServerError. A 2xx with no body stays NoError.
        /// </summary>
        private void handleCheckRegisterFormatResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);

            log.Info("handleCheckRegisterFormatResponse res: " + res);
            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string body = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleCheckRegisterFormatResponse: buf: " + body);

                if(!body.Equals("true"))
                    res = RestAPIResults.ServerError;
            }
            mCallbacks.onRestCheckRegisterFormatResult(res);
        }

        /// <summary>
        /// PUTs the whole serialized meeting to the URI built from its id; the result is only
        /// logged.
        /// </summary>
        public void modifyCloudMeeting(CloudMeetingRoom meeting)
        {
            log.Info("<--modifyCloudMeeting--> ");

            Uri url = mUris.getCloudMeetingModifyUrl(meeting.id);
            HttpRequest req = new HttpPut(url);

            string para = JsonUtil.toJson(meeting);
            req.setData(para);
            HttpConnector.postExecute(req, handleModifyCloudMeetingResponse);
        }

        private void handleModifyCloudMeetingResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);

            log.Info("handleModifyCloudMeetingResponse res: " + res);
        }

        /// <summary>
        /// Fetches the server time so the handler can compare it with the local clock.
        /// </summary>
        public void checkWssTime()
        {
            log.Info("<--endSpeaking--> conferenceNo: ");

            Uri url = mUris.getCheckWssTimeUrl();
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleCheckWssTimeResponse);
        }

        /// <summary>
        /// Compares the server time with local UTC milliseconds since 1970. A difference of at
        /// least 3 days, 259,200,000 ms, raises onRestLocalTimeError. Example: server
        /// 1,000,000,000,000 and local 1,000,300,000,000 differ by 300,000,000, which triggers it.
        /// On failure the local value stays 0, so the outcome depends on the default time of a new
        /// WssTimeResponse.
        /// </summary>
        private void handleCheckWssTimeResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            log.Info("handleCheckWssTimeResponse res: " + res);
            WssTimeResponse timeResp = new WssTimeResponse();
            long curTime = 0;

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                timeResp = (WssTimeResponse)JsonUtil.toObject(buf, typeof(WssTimeResponse));

                DateTime st = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                curTime = (long)(DateTime.UtcNow - st).TotalMilliseconds;
            }

            long timeOffSet = Math.Abs(curTime - timeResp.time);
            log.Debug("handleCheckWssTimeResponse time : " + timeOffSet);

            if (timeOffSet >= 3 * 24 * 60 * 60 * 1000) // 3 days
            {
                mCallbacks.onRestLocalTimeError(res);
            }
        }

        /// <summary>
        /// Refreshes the screen count before serializing, so each call reflects the current
        /// displays as well as all stored settings.
        /// </summary>
        public string getProvisionConfigJson()
        {
            mProvision.updateScreenCount();
            return JsonUtil.toJson(mProvision);
        }

        public Uri getLogUploadServerUri()
        {
            // Returns what the URI builder gives; no request is made.
            return mUris.getDebugLogUpload();
        }

        public Uri getPushServerUri()
        {
            return mUris.getPushServerUri();
        }

        /// <summary>
        /// Returns null when no watcher is set or reading the position throws, which is logged. It
        /// can also return a location whose IsUnknown is true.
        /// </summary>
        public GeoCoordinate GetGeoCoordinate()
        {
            GeoCoordinate geoCoordinate = null;
            if (mGeoCoordinateWatcher != null)
            {
                try
                {
                    geoCoordinate = mGeoCoordinateWatcher.Position.Location;
                }
                catch (Exception e)
                {
                    log.Error(e.StackTrace);
                }
            }
            return geoCoordinate;
        }

        public string getLogServer()
        {
            // Reads the stored server config directly, so it needs handleServerConfigResponse to
            // have stored one first.
            return mUris.mServerCofig.logServer;
        }

        /// <summary>
        /// Builds and posts one "deviceinfo" report. The time is UTC milliseconds since 1970. A
        /// BRUCE device reports type 7 with the room serial; any other reports type 5 with the
        /// system serial. Latitude and longitude are set only when a location is known.
        /// </summary>
        public void sendDeviceEventReport()
        {
            Uri url = mUris.getEventReportUrl();
            HttpRequest req = new HttpPost(url);
            DeviceReport report = new DeviceReport();

            DateTime st = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            TimeSpan span = DateTime.UtcNow - st;

            GeoCoordinate geoCoordinate = null;
            if (mGeoCoordinateWatcher != null)
            {
                try
                {
                    geoCoordinate = mGeoCoordinateWatcher.Position.Location;
                }
                catch (Exception e)
                {
                    log.Error(e.StackTrace);
                }
            }

            report.collection = "deviceinfo";
            report.content.createTime = (long)span.TotalMilliseconds;
            report.content.deviceId = mProvision.deviceId.ToString();
            if (mUris.mDeviceType == WinDeviceType.BRUCE)
            {
                report.content.deviceType = 7;
                report.content.sn = mGalvelioRoomSn;
            }
            else
            {
                report.content.deviceType = 5;
                report.content.sn = SysInfoUtil.getSystemSerial();
            }
            report.content.userId = mUris.userid;
            report.content.msg.hwVersion = SysInfoUtil.getModelName();
            if (geoCoordinate != null && !geoCoordinate.IsUnknown)
            {
                report.content.msg.latitude = geoCoordinate.Latitude;
                report.content.msg.longitude = geoCoordinate.Longitude;
            }
            report.content.msg.osVersion = Environment.OSVersion.ToString();
            report.content.msg.sysType = "windows-app";
            report.content.msg.version = 1;

            string request = JsonUtil.toJson(report);
            req.setData(request);

            log.Info("<-- post device event report --> msgBody: " + request);
            HttpConnector.postExecute(req, handleDeviceEventReportResponse);
        }

        private void handleDeviceEventReportResponse(HttpResponse httpResponse)
        {
            // Only logs the mapped result.
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            log.Info("handleEventReportResponse res: " + res);
        }

        /// <summary>
        /// Posts the caller's prepared report string as-is; a null event-report URI skips the send.
        /// </summary>
        public void sendEventReport(EventReportInfoManaged info)
        {
            Uri url = mUris.getEventReportUrl();
            if (url == null)
                return;

            HttpRequest req = new HttpPost(url);
            string request = info.reportInfo;
            req.setData(request);

            log.Info("<-- post event report --> msgBody: " + request);
            HttpConnector.postExecute(req, handleEventReportResponse);
        }

        private void handleEventReportResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            log.Info("handleEventReportResponse res: " + res);
        }

        /// <summary>
        /// Changes the caller's object before sending, setting its timestamp to UTC milliseconds
        /// and its device to the device id plus a fixed suffix. For example, id 42 gives
        /// "42:DESKTOP:Windows:0.0.0". A null URI skips everything, including these changes.
        /// </summary>
        public void sendCDRReport(CDREventInfoManaged info)
        {
            Uri url = mUris.getEventReportUrl();
            if (url == null)
                return;

            HttpRequest req = new HttpPost(url);

            DateTime st = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            TimeSpan span = DateTime.UtcNow - st;
            info.content.timestamp = (long)(span.TotalMilliseconds);

            info.content.device = mProvision.deviceId.ToString();
            info.content.device += ":DESKTOP:Windows:0.0.0";

            string request = JsonUtil.toJson(info);
            req.setData(request);

            log.Info("<-- post CDR report --> msgBody: " + request);
            HttpConnector.postExecute(req, handleCDRReportResponse);
        }

        private void handleCDRReportResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            log.Info("handleCDRReportResponse res: " + res);
        }

        /// <summary>
        /// Requests the screen-saver URI with two fixed arguments; the reply is only logged.
        /// </summary>
        public void getScreenSaver()
        {
            Uri url = mUris.getScreenSaverUrl("0010030000009000111238FACADFF4F3", "ME-80");
            if (url == null)
                return;

            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleSCreenSaverResponse);
        }

        private void handleSCreenSaverResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            log.Info("handleCDRReportResponse res: " + res);
            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("buf: " + buf);
                ScreenSaverResponse response = new ScreenSaverResponse();
                response = (ScreenSaverResponse)JsonUtil.toObject(buf, typeof(ScreenSaverResponse));
                log.Info("screenSaver response: " + response.ToString());
            }
        }

        /// <summary>
        /// PUTs the serialized call history; the outcome is only logged.
        /// </summary>
        public void SetCallHistory2Server(CallHistory callHistory)
        {
            Uri url = mUris.getCallHistoryUrl();
            HttpRequest req = new HttpPut(url);

            string request = JsonUtil.toJson(callHistory);
            req.setData(request);

            HttpConnector.postExecute(req, handleSetCallHistoryResponse);
        }

        private void handleSetCallHistoryResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);

            log.Info("handleSetCallHistoryResponse res: " + res);
        }

        public void GetMidarelAnswerDownloadUrl(string sn, string number, string mac) 
        {
            Uri url = mUris.getMidarelAnswerUrl(sn, number, mac);
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleMidarelAnswerUrlResponse);
        }

        /// <summary>
        /// Calls back only on success with a body. If parsing throws, the callback still fires with
        /// a null response and NoError.
        /// </summary>
        private void handleMidarelAnswerUrlResponse(HttpResponse httpResponse) 
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            log.Info("handleMidarelAnswerUrlResponse res: " + res);

            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                MidarelAnswerUrlResponse midarelAnswerUrlResponse = null;
                try
                {
                    string buf = Encoding.UTF8.GetString(httpResponse.Data);
                    log.Info("buf: " + buf);
                    midarelAnswerUrlResponse = (MidarelAnswerUrlResponse)JsonUtil.toObject(buf, typeof(MidarelAnswerUrlResponse));
                }
                catch (Exception e)
                {
                    log.Error("ex: ", e);
                }

                mCallbacks.onRestMidarelAnswerUrlResponse(midarelAnswerUrlResponse, res);
            }
        }

        /// <summary>
        /// Started after each server config load; the handler calls back only when the body parses
        /// to a non-null object.
        /// </summary>
        public void GetRouteOptions()
        {
            Uri url = mUris.getRouteOptionUrl();
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleGetRouteOptionsResponse);
        }

        private void handleGetRouteOptionsResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleGetRouteOptionsResponse: " + buf);

                RouteOptionsResponse routeOptionsResponse = (RouteOptionsResponse)JsonUtil.toObject(buf, typeof(RouteOptionsResponse));
                if (routeOptionsResponse != null)
                {
                    mCallbacks.onRestGetRouteOptions(routeOptionsResponse);
                }
            }
        }

        /// <summary>
        /// Holds the id from the latest SetRouteSelectedOption so the success handler can report
        /// it; overlapping calls report the most recent id.
        /// </summary>
        private string sitePathId = null;
        /// <summary>
        /// Posts the session key and chosen path id as a two-entry JSON object, {"securityKey":...,
        /// "sitePathId":...}.
        /// </summary>
        public void SetRouteSelectedOption(string _sitePathId)    
        {
            sitePathId = _sitePathId;
            Uri url = mUris.getRouteOptionUrl();
            HttpRequest req = new HttpPost(url);
            Dictionary<string,string> dic = new Dictionary<string, string>();
            dic.Add("securityKey", mUris.mSecureKey);
            dic.Add("sitePathId", _sitePathId);
            
            string request = JsonUtil.toJson(dic);
            req.setData(request);
            HttpConnector.postExecute(req, handleSetRouteSelectedOptionResponse);
        }

        /// <summary>
        /// On success, refreshes the net-tool server and reports the remembered path id; failures
        /// are not reported.
        /// </summary>
        private void handleSetRouteSelectedOptionResponse(HttpResponse httpResponse)    
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            if (res == RestAPIResults.NoError)
            {
                GetNetToolServer();
                mCallbacks.onRestSetRouteSelectedOption(sitePathId);
            }
        }

        /// <summary>
        /// DELETE on the route-option URI; on success the handler refreshes the net-tool server and
        /// reports an empty path id as the selection.
        /// </summary>
        public void SetDefaultRouteOption()    
        {
            Uri url = mUris.getRouteOptionUrl();
            HttpRequest req = new HttpDelete(url);
            HttpConnector.postExecute(req, handleSetDefaultRouteOptionResponse);
        }

        private void handleSetDefaultRouteOptionResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            if (res == RestAPIResults.NoError)
            {
                GetNetToolServer();
                mCallbacks.onRestSetRouteSelectedOption("");
            }
        }

        public void GetNetToolServer()
        {
            Uri url = mUris.getNetToolServerUrl();
            HttpRequest req = new HttpGet(url);
            HttpConnector.postExecute(req, handleGetNetToolServerResponse);
        }

        /// <summary>
        /// Calls back only on success with a body; the parsed object is passed on without a null
        /// check.
        /// </summary>
        private void handleGetNetToolServerResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            if (res == RestAPIResults.NoError && httpResponse.hasData())
            {
                string buf = Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleGetNetToolServerResponse: " + buf);
                NetToolServerResponse NetToolServerRes = (NetToolServerResponse)JsonUtil.toObject(buf, typeof(NetToolServerResponse));
                mCallbacks.onRestGetNetTestServer(NetToolServerRes);                 
            }
        }

        /// <summary>
        /// Posts the caller's result string unchanged to a URI chosen by type; the outcome is only
        /// logged.
        /// </summary>
        public void reportInspectionResult(int type, string result)
        {
            Uri url = mUris.getInspectionReportURl(type);
            HttpRequest req = new HttpPost(url);
            req.setData(result);

            log.Info("<-- reportInspectionResult --> type: "+ type + ",msgBody: " + result);
            HttpConnector.postExecute(req, handleInspectionReportResponse);
        }

        private void handleInspectionReportResponse(HttpResponse httpResponse)
        {
            RestAPIResults res = GetRestResponseStatusCode(httpResponse);
            log.Info("handleInspectionReportResponse res: " + res);
        }
    }
}
