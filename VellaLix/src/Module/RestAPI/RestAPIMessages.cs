/*
 * Defines the message bodies that the REST module sends and receives, mostly plain bags of public
 * fields and properties shaped for JSON through Newtonsoft.Json, which the JsonIgnore attribute on
 * CustomedFeatureItem shows. Some types set defaults in constructors or field initializers, so a
 * key missing from incoming JSON keeps that default instead of the language default.
 * FeatureProvision is the one type with real logic: it keeps named string values in an array and
 * offers lookup, insert-or-update and typed parsing over that array. Nested types such as
 * ConfigInfo, testResult and the inner Content are reached only through their outer class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VellaLix.Utils.Common;
using VellaLix.Service.Types;
using VellaLix.Utils;
using log4net;
using System.Windows.Media.Imaging;
using System.Windows;
using WinXYSDK;

namespace VellaLix.Module.RestAPI
{
    /// <summary>
    /// Pairs a call URL with an integer call type; no values for callType are defined here.
    /// </summary>
    public class CallHistory
    {
        public String callUrl { set; get; }

        public int callType { set; get; }
    }

    /// <summary>
    /// Bundles one connection-test target with an integer sequence, the same field name that
    /// ConnectTestResultReport uses.
    /// </summary>
    public class ConnectTestCallBackData
    {
        public connectionTestInfo testTarget;
        public int sequence;
    }

    /// <summary>
    /// Report for one test run, identified by sequence, with one testResult per tested address.
    /// </summary>
    public class ConnectTestResultReport
    {
        public int sequence;
        //only 1 for now
        public int type;
        /// <summary>
        /// Nothing here checks this array, so it may be null or empty.
        /// </summary>
        public testResult[] test;

        public class testResult
        {
            public string addr;    // test target
            public string result;   // "OK" or "NG"
            public string reason;  // failed reason
        }
    }

    /// <summary>
    /// Wraps a finished report with a retry count; no code here changes the count.
    /// </summary>
    public class ConnectTestReportCallBackData
    {
        public ConnectTestResultReport reportResult;
        public int retry;
    }

    public class AutonetTestServer
    {
        public string netTestServer;
    }

    /// <summary>
    /// Holds a meeting number together with two strings; nothing here checks or parses them.
    /// </summary>
    public class CloudMeetingNum
    {
        public string number;

        public string jdUrl;

        //版本
        public string attribute;
    }

    //-------------------------------------- 消息实体类定义 : start --------------------------------------
    public class DeviceConfigs
    {
        /// <summary>
        /// config starts null, so callers must check it before reading any ConfigInfo member.
        /// </summary>
        public DeviceConfigs() {
            deviceId = string.Empty;
            config = null;
        }

        public string deviceId { get; set; }
        public ConfigInfo config { get; set; }

        /// <summary>
        /// Device settings. mediaConfig, RemoteSDKConfig and autoAnswer are strings, so any
        /// structured content or number inside them, such as an int autoAnswer, has to be parsed by
        /// the caller.
        /// </summary>
        public class ConfigInfo
        {
            /// <summary>
            /// The explicit defaults mean a key missing from the input keeps the value set here.
            /// Strings start empty, enableFecc, enableWhiteboard, enableAEDumper, both
            /// call-recovery flags and showRecordingIndicator start true, the other flags start
            /// false, and the two ints start at 0.
            /// </summary>
            public ConfigInfo() {
                customerServiceGalvelio = string.Empty;
                customerServicePhone = string.Empty;
                mediaConfig = string.Empty;
                RemoteSDKConfig = string.Empty;
                audio_spkpos = string.Empty;
                audio_bestmicselect = false;
                autoAnswer = string.Empty;
                allowGalvelioNumberCall = string.Empty;
                enableFecc = true;
                noDisturbIncall = false;
                enableWhiteboard = true;
                enableAEStreamAliNew = false;
                enableAEDumper = true;
                showCallRecovery = true;
                enableCallRecovery = true;
                enableIce = false;
                startSleepAfter = 0;
                touchScreen = false;
                showMainSceneOnly = false;
                showRecordingIndicator = true;
                enableFaceDetect = false;
                videoCompensateTime = 0;
            }

            public string customerServiceGalvelio { get; set; }
            public string customerServicePhone { get; set; }
            //for webapp and pc 
            public string mediaConfig { get; set; }
            //for pc and web app
            public string RemoteSDKConfig { get; set; }
            public string audio_spkpos { get; set; }
            public bool audio_bestmicselect { get; set; }
            //type int
            public string autoAnswer { get; set; }
            public string allowGalvelioNumberCall { get; set; }
            public bool enableFecc { get; set; }
            public bool noDisturbIncall { get; set; }
            public bool enableWhiteboard { get; set; }
            public bool enableAEStreamAliNew { get; set; }
            public bool enableAEDumper { get; set; }
            public bool showCallRecovery { get; set; }
            public bool enableCallRecovery { get; set; }
            public bool enableIce { get; set; }
            /// <summary>
            /// Defaults to 0; the unit is not stated here.
            /// </summary>
            public int startSleepAfter { get; set; }
            public bool touchScreen { get; set; }
            public bool showMainSceneOnly { get; set; }
            public bool showRecordingIndicator { get; set; }
            public bool enableFaceDetect { get; set; }
            /// <summary>
            /// Defaults to 0; the unit is not stated here.
            /// </summary>
            public int videoCompensateTime { get; set; }
        }
    }

    /// <summary>
    /// Resolutions are strings in width_height form with an underscore, as in "1920_1080", not
    /// numbers. Each 265V2 field mirrors the field of the same name without the suffix.
    /// </summary>
    public class MediaConfigs
    {
        //for MediaConfigs
        //1280_720/
        public int pvtxFrameRate;
        /// <summary>
        /// The pv frame rates and resolutions have no initializer, so they stay 0 and null unless
        /// set.
        /// </summary>
        public int pvrxFrameRate;
        public string pvtxResolution;
        public string pvrxResolution;
        public int pvtxFrameRate265V2;
        public int pvrxFrameRate265V2;
        public string pvtxResolution265V2;
        public string pvrxResolution265V2;
        /// <summary>
        /// Both encoder group lists start empty, so a new instance can be iterated without a null
        /// check.
        /// </summary>
        public List<string> pvtxEncoderGroups = new List<string>();
        public List<string> pvtxEncoderGroups265V2 = new List<string>();
        //for windows native upgrade
        public int cvtxFrameRate = 30;
        /// <summary>
        /// The cv fields default to 30 fps and "1920_1080" in both directions.
        /// </summary>
        public int cvrxFrameRate = 30;
        public string cvrxResolution = "1920_1080";
        public string cvtxResolution = "1920_1080";
    }

    //for RemoteSDKConfig
    public class CustomConfigs
    {
        //for CustomConfigs
        public string customerServiceGalvelio = "100100";
        /// <summary>
        /// Like every field in this class, this default holds for any instance whose value is not
        /// overwritten.
        /// </summary>
        public string officialSite = "http://www.vendor.example";
        public string customerServicePhone = "400-1234567";
        /// <summary>
        /// Both feature switches default to true.
        /// </summary>
        public bool enableShareCenter = true;
        public bool enableLive = true;
    }

    /// <summary>
    /// Unlike ConfigInfo, this class sets no defaults: every bool starts false and every string
    /// null, so a key missing from the input turns that flag off.
    /// </summary>
    public class UICustomizationConfigs
    {
        //for webapp and pc
        /// <summary>
        /// 直播
        /// </summary>
        public bool showLive;

        /// <summary>
        /// 分享中心
        /// </summary>
        public bool showShareCenter;

        /// <summary>
        /// 加入会议
        /// </summary>
        public bool showJoinMeeting;
        /// <summary>
        /// 邀请入会
        /// </summary>
        public bool showInviteMeeting;
        /// <summary>
        /// 发起会议
        /// </summary>
        public bool showHostMeeting;
        /// <summary>
        /// 预定会议
        /// </summary>
        public bool showScheduleMeeting;
        /// <summary>
        /// 日程
        /// </summary>
        public bool showCalendar;
        /// <summary>
        /// 录制
        /// </summary>
        public bool showRecordInCall;
        /// <summary>
        /// 呼叫
        /// </summary>
        public bool showInviteCall;
        /// <summary>
        /// 标注
        /// </summary>
        public bool showWhiteboard;
        /// <summary>
        /// 图片分享
        /// </summary>
        public bool showImageShare;


        /// <summary>
        /// The flags from here on have no summary; each behaves as a plain bool that is false when
        /// absent.
        /// </summary>
        public bool showUserName;
        public bool showPassword;
        public bool showMailbox;
        public bool enableChangeName;
        public bool enableChangePassword;
        public bool enableChangeMail;
        public bool enableCreateLive;
        public bool enableCreateMeeting;
        public bool enableHrRecord;
        public bool showFaceDetect;
        public bool showSelfTest;
        /// <summary>
        /// splashPicture, customizedEnterpriseName and customizedEnterpriseLogo4Desktop stay null
        /// when absent, so check for null before use.
        /// </summary>
        public string splashPicture;
        public bool showEnableSitePath;
        public bool showVideoCompensate;
        public string customizedEnterpriseName;
        public string customizedEnterpriseLogo4Desktop;
        public bool showMarkTool;
        public bool showSubtitle;
    }

    /// <summary>
    /// One display string per locale; the field names act as the JSON keys, so renaming a field
    /// changes the format.
    /// </summary>
    public class FeatureItemDisplayName
    {
        public string en_US;
        public string zh_TW;
        public string zh_CN;
    }

    /// <summary>
    /// Describes one configurable entry. The int constants list the allowed values of sourceType
    /// and status. The string constants are identifiers that this class does not assign to any
    /// field itself.
    /// </summary>
    public class CustomedFeatureItem
    {
        /// <summary>
        /// sourceType values run 0 to 6 and then 8 to 11; 7 is not defined.
        /// </summary>
        public const int SOURCE_TYPE_H5_HALF = 0;  // h5 half screen
        public const int SOURCE_TYPE_H5_FULL = 1;  // h5 full screen
        public const int SOURCE_TYPE_THIRD_PARTY = 2; // third party app / half screen only
        public const int SOURCE_TYPE_THIRD_PARTY_MAIN = 3; // third party app / full screen
        public const int SOURCE_TYPE_INTERNAL_MAIN = 4;    // internal app in DR9xx half/full screen
        public const int SOURCE_TYPE_SMART_HOME_APPS = 5; // third party app / dual screen / 魔盒
        public const int SOURCE_TYPE_INTERNAL_HOME = 6; // internal app in home launcher
        /// <summary>
        /// The four placeholder values 8 to 11 carry no meaning of their own in this class.
        /// </summary>
        public const int SOURCE_TYPE_PLACEHOLDER_1 = 8; // applicable to any app below
        public const int SOURCE_TYPE_PLACEHOLDER_2 = 9;
        public const int SOURCE_TYPE_PLACEHOLDER_3 = 10;
        public const int SOURCE_TYPE_PLACEHOLDER_4 = 11;

        /// <summary>
        /// These names share the prefixes EXTRA_, GALVELIO_HOME_ and APPWIDGET_, so code that
        /// groups them by prefix would split them along those lines.
        /// </summary>
        public const string SOURCE_APP_CENTER = "EXTRA_APP_CENTER";
        public const string SOURCE_HOME_APP_CENTER = "GALVELIO_HOME_APP_CENTER";
        public const string SOURCE_INTERNAL_RADIO = "EXTRA_APP_RADIO";
        public const string SOURCE_INTERNAL_PHOTO = "EXTRA_APP_PHOTOALBUM";
        public const string SOURCE_INTERNAL_SPEECH_DEBUG = "EXTRA_APP_SPEECHDEBUG";
        public const string SOURCE_INTERNAL_SETTINGS = "EXTRA_APP_SETTINGS";
        public const string SOURCE_INTERNAL_DORY_CONNECTION = "EXTRA_DORY_CONNECTION";
        public const string SOURCE_CONTACT_LIST = "EXTRA_CONTACT_LIST";
        public const string SOURCE_NOTIFICATION_CENTER = "EXTRA_NOTIFICATION_CENTER";
        public const string SOURCE_LOCAL_RECORD = "EXTRA_APP_LOCALRECORD";
        public const string SOURCE_HOME_TELPHONE = "GALVELIO_HOME_TELPHONE";
        public const string SOURCE_EXTRA_GALVELIO_CALENDAR = "EXTRA_GALVELIO_CALENDAR";

        // for external widgets
        public const string SOURCE_CLOCK = "APPWIDGET_CLOCK";
        public const string SOURCE_WEATHER = "APPWIDGET_WEATHER";
        public const string SOURCE_LARGESCREEN = "APPWIDGET_LARGESCREEN";
        public const string SOURCE_MESSAGE_CENTER = "APPWIDGET_MESSAGE_CENTER";
        public const string SOURCE_SCHEDULE = "APPWIDGET_SCHEDULE";
        public const string SOURCE_QRCODE = "APPWIDGET_QRCODE";

        // the system setting application
        public const string SOURCE_SETTINGS = "galvelio.itent.action.activity.systemsettings";

        /// <summary>
        /// A new item has status 0, which equals STATUS_ENABLE, so an item read without a status
        /// key counts as enabled.
        /// </summary>
        public const int STATUS_ENABLE = 0;
        public const int STATUS_HIDDEN = 1;
        public const int STATUS_DISABLE = 2;
        public const int STATUS_BACKGROUND = 3;

        public String id;

        public int type;

        /// <summary>
        /// Defaults to 0, which equals SOURCE_TYPE_H5_HALF.
        /// </summary>
        public int sourceType;

        public int status;

        public String displayName;

        public String icon;

        public String url;

        public int priority;

        /// <summary>
        /// Localized names are kept as raw text here, not as a FeatureItemDisplayName, so they must
        /// be parsed separately.
        /// </summary>
        public String i18nNames;
        public bool hasMainShortcut;

        /// <summary>
        /// Not serialized, so it is null after deserialization and must be loaded and assigned at
        /// runtime.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public BitmapImage iconImage = null;
    }

    public class CustomedFeatures
    {
        /// <summary>
        /// The wrapping array may be null if the input lacks it.
        /// </summary>
        public CustomedFeatureItem[] CustomedFeaturesArray;
    }

    //-----------------------API2.0---------------------
    public class FeatureProvisionItem
    {
        /// <summary>
        /// The value is always stored as text; typed reads go through
        /// FeatureProvision.GetValueByName(name, type).
        /// </summary>
        public string name;
        public string value;
        public bool reboot;
    }

    /// <summary>
    /// Named values kept in a plain array, looked up by exact, case-sensitive name through the
    /// methods below.
    /// </summary>
    public class FeatureProvision
    {
        public long galvelioId;

        public FeatureProvisionItem[] config;

        /// <summary>
        /// Scans the array in order and returns the first item whose name matches; a null config or
        /// no match returns null. With duplicate names, later items are never returned.
        /// </summary>
        public FeatureProvisionItem GetConfigByName(string name)
        {
            if (config != null)
            {
                foreach (FeatureProvisionItem item in config)
                {
                    if (item.name == name)
                    {
                        return item;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the raw string of the first match, or null when the name is absent or config is
        /// null.
        /// </summary>
        private string GetValueByName(string name)
        {
            FeatureProvisionItem item = GetConfigByName(name);
            if (item != null)
            {
                return item.value;
            }

            return null;
        }

        /// <summary>
        /// item must be non-null; its name, value and reboot flag go to the overload below
        /// unchanged.
        /// </summary>
        public bool SetValueByName(FeatureProvisionItem item)
        {
            return SetValueByName(item.name, item.value, item.reboot);
        }

        /// <summary>
        /// val must be non-null because its ToString() result is stored: true becomes "True" and 5
        /// becomes "5". If config is null, nothing is stored and false is returned, so a new
        /// FeatureProvision must receive an array before this method can add to it.
        /// </summary>
        public bool SetValueByName(string name, Object val, bool reboot = false)
        {
            if (config != null)
            {
                bool bFind = false;
                // The loop does not stop at the first match, so every item with this name gets the
                // same value and reboot flag.
                foreach (FeatureProvisionItem item in config)
                {
                    if (item.name == name)
                    {
                        item.value = val.ToString();
                        item.reboot = reboot;
                        bFind = true;
                    }
                }

                // No match appends a new item, so a name that is set twice is added only once.
                if (!bFind)
                {
                    FeatureProvisionItem item = new FeatureProvisionItem();
                    item.name = name;
                    item.value = val.ToString();
                    item.reboot = reboot;
                    // Arrays cannot grow, so the array is copied to a list and back; config then
                    // points to a new array, and any reference to the old one no longer sees
                    // changes.
                    List<FeatureProvisionItem> list = config.ToList();
                    list.Add(item);
                    config = list.ToArray();
                }
                // true means the value was stored, whether it updated an item or added one.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses the stored text into bool or int, or returns it as a string; any other type gives
        /// null. Example: a value "True", written by SetValueByName(name, true), gives a boxed
        /// true, and "42" with typeof(int) gives 42. A missing name, text such as "yes", or
        /// "99999999999" for int all throw inside Parse and end as null.
        /// </summary>
        public Object GetValueByName(string name, Type type)
        {
            try
            {
                if (type == typeof(bool))
                {
                    return bool.Parse(GetValueByName(name));
                }
                else if (type == typeof(int))
                {
                    return int.Parse(GetValueByName(name));
                }
                else if (type == typeof(string))
                {
                    // For string the result is the raw value, which may itself be null when the
                    // name is absent.
                    return GetValueByName(name);
                }
            }
            catch (Exception)
            {
            }
            // null covers every failure, so callers cannot tell a missing name from bad text or an
            // unsupported type.
            return null;
        }
    }

    /// <summary>
    /// Expiry data for one device serial number; the unit of expire is not stated here.
    /// </summary>
    public class PortExpire
    {
        public string deviceSN;
        public long expire;
        public bool showTip;
    }

    // 设置 displayname
    public class DisplayName
    {
        /// <summary>
        /// Request body holding only the new display name.
        /// </summary>
        public string displayName;
    }

    // 服务器返回的 h5 信息
    public class Html5Urls
    {
        /// <summary>
        /// Every URL defaults to "", so a key missing from the response yields an empty string
        /// rather than null.
        /// </summary>
        public string securityKey = string.Empty;
        public string participantControlUrl = string.Empty;
        public string meetingControlUrl = string.Empty;

        public string shareCenterUrl = string.Empty;
        public string liveListUrl = string.Empty;
        public string liveInfoUrl = string.Empty;
        public string liveHostUrl = string.Empty;

        public string pcScheduledMeetingUrl = string.Empty;
        public string pcEditScheduledMeetingUrl = string.Empty;
        public string pcJoinMeetingUrl = string.Empty;
        public string pcInviteMeetingUrl = string.Empty;
        public string pcHostMeetingUrl = string.Empty;
        public string pcEditLiveUrl = string.Empty;

        public string pcCalendarUrl = string.Empty;
        public string pcContactUrl = string.Empty;

        public string webServerUrl = string.Empty;

        public string dispatchUrl = string.Empty;
        public string pcMeetingDetailUrl = string.Empty;
    }

    // 修改密码用
    public class PasswordProfile
    {
        /// <summary>
        /// Bundles the account, device serial, verification code and both passwords for a password
        /// change.
        /// </summary>
        public string account;
        public string deviceSn;
        public string verificationCode;
        public string password;
        public string newPassword;
    }

    /// <summary>
    /// 获取手机验证码
    /// </summary>
    public class VerificationCodeProfile
    {
        /// <summary>
        /// Request body asking for a verification code for this phone number.
        /// </summary>
        public string phone;
        public string deviceSn;
    }

    //注册参数
    public class RegisterUserProfile
    {
        /// <summary>
        /// debug defaults to false, id to 0 and the strings to "".
        /// </summary>
        public bool debug = false;
        public string cellPhone = string.Empty;
        public string displayName = string.Empty;
        public int id = 0;
    }

    public class RegisterProfile
    {
        /// <summary>
        /// user starts null, unlike the string fields, so with default Newtonsoft settings a new
        /// RegisterProfile serializes user as null unless it is assigned.
        /// </summary>
        public RegisterUserProfile user;
        public string password = string.Empty;
        public string loginIdentifier = string.Empty;
        public string verificationCode = string.Empty;
        public string email = string.Empty;
    }

    public class BindEmailProfile
    {
        public string mail;
    }


    /// <summary>
    /// sysType defaults to "windows-app"; version is an int that starts at 0.
    /// </summary>
    public class DeviceReportDetail
    {
        public string hwVersion = "";
        public double longitude = 0;
        public double latitude = 0;
        public string location = "";
        public int version;
        public string osVersion = "";
        public string sysType = "windows-app";
    }

    /// <summary>
    /// msg is created here, so its fields can be set right away without a null check; createTime
    /// starts at 0 and its unit is not stated here.
    /// </summary>
    public class DeviceReportContent
    {
        public String deviceId = "";
        public DeviceReportDetail msg = new DeviceReportDetail();
        public String sn = "";
        public long userId;
        public long deviceType;
        public long createTime;
    }

    /// <summary>
    /// collection defaults to "deviceinfo" and content is created here, so new
    /// DeviceReport().content.msg.osVersion can be set with no further allocation.
    /// </summary>
    public class DeviceReport
    {
        public String collection = "deviceinfo";
        public DeviceReportContent content = new DeviceReportContent();
    }

    /// <summary>
    /// 获取通信录
    /// </summary>
    public class EntContRequest
    {
        /// <summary>
        /// enterpriseId starts null and vs starts at 0.
        /// </summary>
        public String enterpriseId = null;
        public int vs = 0;
    }

    public class EntContResponse
    {
        public contactProfile[] enterprises;
    }

    /// <summary>
    /// syncType selects full (0) or incremental (1). add carries full items while remove carries
    /// only id strings.
    /// </summary>
    public class contactProfile
    {
        public String id;
        public int vs;
        public int syncType; // 0-全量，1-增量
        public AdminProfile admin;
        public AddProfile add;
        public RemoveProfile remove;
    }
    //Admin
    public class AdminProfile
    {
        /// <summary>
        /// Name and phone of the admin entry.
        /// </summary>
        public String phone;
        public String name;
    }
    //add
    public class AddProfile
    {
        /// <summary>
        /// Four typed lists of added entries; any of them may be null.
        /// </summary>
        public UserItem[] users;
        public GalvelioItem[] nemos;
        public GroupItem[] groups;
        public H323Item[] h323s;
    }
    //remove
    public class RemoveProfile
    {
        /// <summary>
        /// Removed entries are id strings only, and there is no h323s list here although AddProfile
        /// has one.
        /// </summary>
        public string[] nemos;
        public string[] users;
        public string[] groups;
    }
    //user
    public class UserItem
    {
        /// <summary>
        /// All fields are strings; no validation happens here.
        /// </summary>
        public String id;
        public String systemId;
        public String avatar;
        public String cCode;
        public String phone;
        public String name;
        public String nameCode;
    }
    //H323
    public class H323Item
    {
        /// <summary>
        /// H.323 entry with its identifier and display name.
        /// </summary>
        public String id;
        public String identifier;
        public String displayName;
        public String nameCode;
        public String avatar;
    }
    //Galvelio
    public class GalvelioItem
    {
        /// <summary>
        /// type distinguishes hardware (0) from customized (1) entries.
        /// </summary>
        public String id;
        public String systemId;
        public String number;
        public String adminName;
        public String avatar;
        public String name;
        public String nameCode;
        public int type;//0-hardware,1-customize
        public String callUri;
    }
    //group
    public class GroupItem
    {
        /// <summary>
        /// Group members are referenced as id strings in three separate arrays, one per member
        /// kind.
        /// </summary>
        public String id;
        public String name;
        public String conferenceNumber;
        public String[] nemos;
        public String[] users;
        public String[] h323s;
    }

    public class RecordAuthor
    {
        /// <summary>
        /// The two fields together tell a recording role from a viewer, as the comments below
        /// state.
        /// </summary>
        public bool authorize;              // true is record role, or the viewer role
        public string recordingUrl;        // if audience, this url is not null. if Recording, this is null
    }

    public class ChargeStorage
    {
        /// <summary>
        /// total and used are longs; their unit is not stated here.
        /// </summary>
        public bool available;
        public long total;
        public long used;
    }

    public class SDKUserResponse
    {
        /// <summary>
        /// Two numeric ids plus a user name and password.
        /// </summary>
        public long userIdentifierId;
        public long userProfileId;
        public string userName;
        public string password;
    }

    public class SDKConferenceRequest
    {
        public long startTime;      //start time of conference
        public long duration;       //period of the conference
        public string meetingName;  //name of conference
        public long maxParticipantCount; //max number of participant could connecting this conference
        public bool requirePassword;     //create conf
    }

    public class SDKConferenceResponse
    {
        public string meetingNumber;    //meeting number / site path of the meeting which API created.
        public string password;         //password
        public string shareUrl;         //share url of the invitation letter
    }

    public class WssTimeResponse
    {
        /// <summary>
        /// Server time as a long; the unit is not stated here.
        /// </summary>
        public long time;
    }

    public class ScreenSaverResponse
    {
        /// <summary>
        /// The array of image strings may be null or empty.
        /// </summary>
        public string[] images;
    }

    public class AiUserInfoResponse
    {
        /// <summary>
        /// needUpdate defaults to false; the other fields take their language defaults.
        /// </summary>
        public Int32 userId;
        public String userName;
        public String userNickName;
        public Int32 userAge;
        public String userIdentifyCard;
        public String userTitle;
        public String userPhone;
        public Int32 userStatus;
        public bool needUpdate = false;
    }

    public class votesShortUrl
    {
        /// <summary>
        /// The short URL nested under VoteShortUrlResponse.data.
        /// </summary>
        public string shorturl;
    }

    public class VoteShortUrlResponse
    {
        /// <summary>
        /// status is a string compared against "ok" or "error", not a bool.
        /// </summary>
        public string status;     // ok/error
        public votesShortUrl data;
    }
    public class MidarelAnswerRespBody
    {
        /// <summary>
        /// Field names act as JSON keys, so messgae must keep this spelling to keep matching its
        /// key.
        /// </summary>
        public string messgae;
        public string version;
        public string url;
    }
    public class MidarelAnswerUrlResponse
    {
        /// <summary>
        /// status is 0 or 1, and errorCode and errorMessage sit beside it.
        /// </summary>
        public int status;    // 0/1
        public int errorCode;
        public string errorMessage;
        public MidarelAnswerRespBody body;
    }

    public class ShareConferenceInfoResponse
    {
        /// <summary>
        /// Properties rather than fields; all are strings, including the numbers.
        /// </summary>
        public string number { get; set; }
        public string password { get; set; }
        public string shareUrl { get; set; }
        public string inviteUrl { get; set; }
        public string invokSchema { get; set; }
        public string displayName { get; set; }
        public string linkNumber { get; set; }
        public string pstnNumber { get; set; }
        public string voiceNumber { get; set; }
    }
    // 消息列表
    public class NotificationInfo
    {
        /// <summary>
        /// type is a string and timestamp a long; content and additional are raw strings.
        /// </summary>
        public string type;
        public long timestamp;
        public string content;
        public string additional;
    }

    public class NotificationList
    {
        /// <summary>
        /// count is a separate field and is not derived from events.Count, so the two can differ.
        /// </summary>
        public Int32 count;
        public List<NotificationInfo> events;
    }

    // 上报消息
    public class Content
    {
        /// <summary>
        /// Request id with its content as text; UploadLogNotificationContent has its own nested
        /// Content type.
        /// </summary>
        public string requestId;
        public string requestContent;
    }

    public class NonPersistentNotification
    {
        /// <summary>
        /// subType values. Some are powers of two (1, 2, 4, 8, 16), but others are not, so they
        /// cannot be combined as bit flags: 10 equals 8 | 2, which would mix up PEIBAN_NOTIFICATION
        /// and RECOVERY_FACTORY | LOG_UPLOAD.
        /// </summary>
        public const int CALL_NOTIFICATION = 1;
        public const int LOG_UPLOAD = 2;
        public const int SYSTEM_REBOOT = 4;
        public const int RECOVERY_FACTORY = 8;
        public const int PEIBAN_NOTIFICATION = 10;
        public const int NET_TEST = 12;
        public const int SYSTEMTOUSER_NOTIFICATION = 15;
        public const int CHANGE_GALVELIO_CONFIG = 16;
        public const int DEVICE_UIDISPLAY_CHANGED = 18;
        public const int OPERATION_ACTIVITY = 19;
        public const int BRUCE_UPGRADE = 20;
        public const int INVITE_CALL = 22;
        public const int SCHEDULE_MEETING = 26;
        public const int START_RECORD = 28;
        public const int STOP_RECORD = 30;
        public const int START_CONTENT = 32;
        public const int STOP_CONTENT = 34;

        public const int CAPTION_NOTIFICATION = 35;
        public const int HAND_DOWN = 36;
        public const int INDRC_NOTIFICATION = 38;
        public const int HANG_UP = 39;
        public const int DELTA_TIME = 150;

        /// <summary>
        /// Compared by plain equality against the constants above.
        /// </summary>
        public int subType;
        public Content content;
    }

    /// <summary>
    /// The nested Content hides the namespace-level Content, so inside this class Content means the
    /// inner type, which has only requestId.
    /// </summary>
    public class UploadLogNotificationContent
    {
        public Int32 subType;
        public Content content;
        public class Content
        {
            /// <summary>
            /// requestId is the only field, unlike the outer Content, which also has
            /// requestContent.
            /// </summary>
            public string requestId;
        }
    }
}
