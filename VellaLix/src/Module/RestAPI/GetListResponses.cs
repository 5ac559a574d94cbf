/*
 * Plain data classes that carry REST responses: site and route choices, the network-test server,
 * the signed-in user's device and profile, version details and error bodies. A
 * RouteOptionsResponse holds a list of SiteItem, and each SiteItem holds its own list of PathItem,
 * so a chosen path is found by matching currentSitePathId against PathItem.sitePathId. UserDevice
 * and UserProfile also declare string constants whose values equal the names of their public
 * fields, plus integer codes for the device type field.
 */
using System.Collections.Generic;

namespace VellaLix.Module.RestAPI
{
    public class PathItem
    {
        public string sitePathId; // 线路Id， 为NetConnection.utils里
        public string provider; // ISP类型 tx, ct, cl, cnc, edu
        public string networkType; // 线路类型 MANA, EDU, PUBLIC16, PUBLIC15, CE8, VPN, 空字符串
    }

    public class SiteItem {
        public string displayName {get; set; }
        public string enterpriseId {get; set; }
        public string enterpriseOfSiteCode {get; set; }
        public string locationOfSiteCode {get; set; }
        public string sublocationOfSiteCode {get; set; }
        public List<PathItem> pathList;
        /// <summary>
        /// JsonIgnore keeps Newtonsoft.Json from reading or writing the next field, so it is null
        /// after deserialization until local code sets it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string currentSitePathId;
    }

    /// <summary>
    /// RouteItem repeats SiteItem's displayName, locationOfSiteCode and currentSitePathId but
    /// carries no path list.
    /// </summary>
    public class RouteItem {
        //        currentSitePathId: 当前选择的路由
        //        locationOfSiteCode: 省Code
        //        displayName : 省名称
        public string displayName {get; set; }
        public string currentSitePathId { get; set; }
        public string locationOfSiteCode { get; set; }
    }

    public class RouteOptionsResponse
    {
        public string currentSitePathId; // 当前选择的路由
        /// <summary>
        /// siteList is null, not empty, when the JSON omits it, so callers must check before
        /// iterating.
        /// </summary>
        public List<SiteItem> siteList;
    }

    public class NetToolServerResponse
    {
        public string netTestServer;
    }

    public class UserDevice
    {
        // esl成员变量 数据库列名常数
        public const string PRIVILEGE_FIELD = "privilege";
        public const string USERPROFILEID_FIELD = "userProfileID";
        public const string TYPE_FIELD = "type";
        public const string AVATAR_FIELD = "avatar";
        public const string GALVELIO_NUMBER_FIELD = "galvelioNumber";

        // esl常变量 设备类型变量
        public const int TYPE_APP = 1;
        /// <summary>
        /// type is expected to hold TYPE_APP or TYPE_GALVELIO; any other value has no named
        /// constant here.
        /// </summary>
        public const int TYPE_GALVELIO = 2;

        public long id;
        public int type;
        public string galvelioNumber; // CTSGD11235 完全等同于wn_device_profile:number(9位，数字和字母混合)， 会控View绑定和DAO,最多8+1位
        public long userProfileID;
        public string displayName;
        
        // esl
        public string avatar;
        public string deviceSN;
        public string securityKey;
        /// <summary>
        /// expirationTime is a bare long with no unit fixed by this code.
        /// </summary>
        public long expirationTime;
        public int privilege;
        public bool privacy;
        public string presence;
        public bool seenDevice;
        public bool isPublicGalvelio;
        public string enterpriseId;
    }

    public class UserProfile
    {
        public const string PROFILE_PICTURE_FIELD = "profilePicture";
        public long id;
        public string displayName;
        public string cellPhone;
        public string profilePicture;
        public string roundPicture;
        public bool debug;
        // esl
        public bool privacy; // 是否对陌生人隐藏本设备
        public bool hasObserverPermission;
        public string email;
        public bool validate;
        // only dps
        public long passwordExpireTime;
    }

    public class VersionResponse {
        public string appUrl;
        public string platform;

        public int latestVersion; // should compare with current version

        public string releaseNote;
        public long releaseTime;

        public int minSupportVersion;

        // esl versionMessage js 变量
        public string versionName;
        public int versionCode;
        public int devRevision;
    }


    /**
	 * {"errorCode":601,"userMessage":"Invalid input parameters for account","developerMessage":"uri format error","moreInfo":""}
	 */
    public class RestAPIExecptionResponse {
        /// <summary>
        /// Fields mirror the JSON sample above; an omitted errorCode deserializes to 0 and omitted
        /// strings stay null.
        /// </summary>
        public string moreInfo;
        public string userMessage; // esl会有用到
        public string developerMessage;
        public int errorCode;
    }
}
