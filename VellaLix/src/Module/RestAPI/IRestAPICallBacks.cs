/*
 * Declares the listener for REST call outcomes together with the enums those outcomes use. Most
 * callbacks pair a payload with a RestAPIResults value, so the status arrives alongside the data.
 * Some, such as the HTML5 URL, server config, route option and config responses, carry only the
 * payload, and a few carry only the status. All enums are public except PCPerfSpec, which is
 * internal to the assembly.
 */
using System.Collections.Generic;
using VellaLix.Service.Types;
using Newtonsoft.Json.Linq;

namespace VellaLix.Module.RestAPI
{
    public interface IRestAPICallBacks
    {
        /// <summary>
        /// resp here and in the next few callbacks is typed object, so a handler must cast it to a
        /// concrete response type before reading its members.
        /// </summary>
        void onRestGetMeetingNum(object resp, RestAPIResults result);

        //location api
        void onRestGetDefaultSite(object resp, RestAPIResults result);

        void onRestLoginResult(object resp, RestAPIResults result);

        void onRestLogoutResult(RestAPIResults result);

        void onRestLicenseActiveResult(object resp, RestAPIResults result);

        void onRestCallUrlInfo(CallInfoType type, CallUrlInfoResponse urlInfo, RestAPIResults result);

        void onRestGalvelioNumberChanged(string number, RestAPIResults result);

        //device management api
        void onRestUserDeviceListChanged(List<UserDevice> devices, RestAPIResults result);

        void onRestCloudMeetingListChanged(List<CloudMeetingRoom> rooms, RestAPIResults result);

        void onRestCloudMeetingConfigResult(CloudMeetingRoom config, RestAPIResults result);

        void onRestHtml5UrlChanged(Html5Urls h5Urls);

        void onRestServerConfigChanged(ServerConfigResponse serverConfig);

        void onRestGetRouteOptions(RouteOptionsResponse routeOptions);

        void onRestSetRouteSelectedOption(string _sitePathId);

        void onRestGetNetTestServer(NetToolServerResponse netTestServerResp);

        //自动升级
        void onRestUpgradeEvent(VersionResponse version, RestAPIResults result);

        //获取用户详细信息
        void onRestUserProfileChanged(UserProfile userProfile, bool isEnterprise, UserDevice userDevice, string secureKey);

        //edit profile
        void onRestValidatePasswordResult(RestAPIResults result);

        //获取联系人信息
        void onRestEnterpriseContactsResult(EntContResponse enterpriseContacts, RestAPIResults result);

        //record authorization
        void onRestRecordAuthResult(RecordAuthor recordAuthor, RestAPIResults result);

        void onRestChargeStorageResult(ChargeStorage chargeStorage, RestAPIResults result);

        //amount api result
        void onRestCustomizedFeaturesResponse(CustomedFeatures features, RestAPIResults result);
        void onRestFeatureProvisionResponse(FeatureProvision provision, RestAPIResults result);

        void onRestPortExpireResponse(PortExpire expire, RestAPIResults result);

        //本地时间异常
        void onRestLocalTimeError(RestAPIResults result);

        void onRestChangedPasswordResult(string newPass, RestAPIResults result);

        void onRestVerifyVerficationCodeResult(RestAPIResults result);

        void onRestGetVerficationCodeResult(RestAPIResults result);

        void onRestRegisterResult(RestAPIResults result);

        void onRestBindEmailResult(RestAPIResults result);

        void onRestCheckRegisterFormatResult(RestAPIResults result);

        /// <summary>
        /// These two name their status parameter err, but it is the same RestAPIResults type,
        /// NoError included.
        /// </summary>
        void onRestSDKUserResponse(SDKUserResponse resp, RestAPIResults err);
        void onRestSDKConferenceResponse(SDKConferenceResponse resp, RestAPIResults err);

        //Device Config
        void onRestDeviceConfigResponse(DeviceConfigs configs);

        //Custom Config
        void onRestCustomConfigResponse(CustomConfigs customCfg);

        //UI Config
        void onRestUICustomConfigResponsse(UICustomizationConfigs uiCfg);

        // camera app无条件上报用户当前连接是否可以进行音视频会议
        void onRestReportConnectionTestResponse(RestAPIResults result);

        void onRestShareConferenceInfo(ShareConferenceInfoResponse result);

        void onRestAiUserInfo(AiUserInfoResponse aiUserInfo, RestAPIResults result);

        void onRestGetSoftSign(Service.Types.SignResponse rlt, RestAPIResults result);

        void onRestScheduledEventsResponse(ScheduledEvent[] scheduledEvent, RestAPIResults result);

        //当http请求取到的结果401，服务器要求客户通知用户重新登录
        void onRestResponseWith401Error();

        // 创建问卷投票短链
        void onRestVoteShortUrlResponse(VoteShortUrlResponse resp, RestAPIResults result);

        // get mtgnum and getMeetingUserUrl
        void onRestMeetingUserUrlInfo(CallUrlInfoResponse callUrlData, RestAPIResults result);

        //获取答题的回调
        void onRestMidarelAnswerUrlResponse(MidarelAnswerUrlResponse resp, RestAPIResults result);

        // galvelio room reset.
        void onRestGalvelioRoomResetResponse(RestAPIResults result);
    }

    /// <summary>
    /// Values start at 1, so default(PCPerfSpec), which is 0, matches no named member, and an unset
    /// field of this type does not equal VeryLowSpec.
    /// </summary>
    internal enum PCPerfSpec
    {
        VeryLowSpec = 1,
        LowSpec = 2,
        NormalSpec = 3
    }


    /// <summary>
    /// Values are fixed explicitly, so reordering the members keeps their numbers.
    /// </summary>
    public enum DeviceUpdateOp {
        DEVICE_REMOVED = 0,
        DEVICE_MODIFY_AVTAR = 1,
        DEVICE_MODIFY_NAME = 2,
        DEVICE_MODIFY_MAX = 3
    }

    /// <summary>
    /// This enum also starts at 1, so a zero value such as an uninitialised field is not a named
    /// device type. Casting an integer to this enum does not check that it lies between 1 and 5.
    /// </summary>
    public enum RestAPIDeviceType {
        SOFT = 1,
        HARD = 2,
        BROWSER = 3,
		NEMONO = 4, // galvelio number
		DESKTOP = 5
    }

    /// <summary>
    /// No member has an explicit value, so each takes its position: NoError is 0, NoResponse is 1,
    /// E_400_Error is 2, and ServerError is 31. Inserting or reordering members renumbers every
    /// member after that point, which changes any value stored or compared as an integer. The
    /// numbers inside the names, such as 400 or 2034, are not the enum values.
    /// </summary>
    public enum RestAPIResults {
        NoError,            //无错
        NoResponse,         //无错误，且响应体无结果集

        E_400_Error,    //400
        E_400_2030_PasswordExpired,
        E_400_2034_ActivationCodeError, //激活码错误
        E_400_2037_BindCodeError, //绑定码错误
        E_400_3061_USEER_NOT_EXIST, //用户不存在
        E_400_3080_InvalidPassword, //无效的密码
        E_400_3903_NotEnterpriseMeeting,    //非企业视频会议号
		E_400_3904_NoStorageSpace, // 无存储空间
		E_400_700001_TouchLicenseInvalid, // Touch license Invalid
		E_400_700003_TouchLicenseUsed, // Touch license Used

        E_410_VersionTooLow, //客户端升级失败，low speed version 

        E_401_InvalidConfPassword,  //参会密码无效

        E_403_UserPasswordError,    //403      用户名密码错误
        E_403_2001_InvalidAccountPsw, //无效的账户名密码
        E_403_2008_InvalidDeviceSn, //无效的设备编号
        E_403_2012_InvalidAccountT, //无效的账户类型
        E_403_2018_NotEnterpriseUser, //非企业用户（只有企业用户可以登录）
        E_403_2024_LOGIN_LICENSE_MAX_COUNT_EXCEED, //导致登录失败的最大账户数已到（post禁止共享账户数已到）
        E_403_2030_PhoneNumberError,//手机号验证码验证失败
        E_403_2032_AlreadyRegistered,//已经注册不能修改手机号
        E_403_2033_PhoneNumberNull,//手机号不存在
        E_403_2034_VertifyCodeError,//验证码不匹配
        E_403_2035_MaxRequestTimes,//验证码获取次数超过5次
        E_403_2036_NotRegistered,     //用户未注册无法修改密码

        E_403_4101_MaxRequestTimes,//注册获取验证码次数已达上限
        E_403_4103_PswErrorOver5Times,//密码错误次数超过5次   stringParam2 led.remainTime
        E_403_4104_PasswordError,//密码错误 password check fail,  stringParam2 led.remainTimstringParam1 led.retryRemainTimes

        E_403_2009_TooManyCountCode,//The number of verification codes exceeds the upper limit, 验证码次数超限（失败的有效请求达到上限）

        E_40X_600001_EmailExist, // Email 已存在

        //--------------------
        ServerError,        //服务器错误
    }

	/// <summary>
	/// ScheduledMeetingMsgType and ScheduledEventType share names and the values 0 to 3, but they
	/// are distinct types, so converting one to the other needs an explicit cast through the
	/// numbers.
	/// </summary>
	public enum ScheduledMeetingMsgType {
		Create = 0,
		Update = 1,
		Cancel = 2,
		Reminder = 3,

	}

	public enum ScheduledEventType {
		Create = 0,
		Update = 1,
		Cancel = 2,
		Reminder = 3,
	}

    public enum CallInfoType {
        NORMAL = 0,
        ANONYMOUS = 1,
        INCOMING = 2
    }
}
