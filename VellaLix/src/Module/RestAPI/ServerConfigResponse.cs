/*
 * Data classes for the server configuration response: service endpoint URLs, a network-test
 * server, site paths and connection-test entries. ServerConfigResponse groups them all, with
 * NetTestServer and a list of SitePath nested directly and connectionTest an array of
 * connectionTestInfo, each wrapping a testRest result.
 */
using System.Collections.Generic;

namespace VellaLix.Module.RestAPI
{
    public class NetTestServer
    {
        public string name = string.Empty;
        public string ip = string.Empty;
        /// <summary>
        /// A ushort holds 0 to 65535; port stays 0 when absent.
        /// </summary>
        public ushort port = 0;
    }
    public class SitePath
    {
        public string id { get; set; }
        /// <summary>
        /// Casing differs from SiteItem's locationOfSiteCode; Newtonsoft.Json matches property
        /// names case-insensitively when deserializing, so either spelling in the JSON fills this
        /// property.
        /// </summary>
        public string locationOfSitecode { get; set; }
        public string enterpriseOfSitecode { get; set; }
        public string nettoolserver { get; set; }
        public string displayName { get; set; }
        public string enterpriseid { get; set; }
        public string detail { get; set; }
        /// <summary>
        /// Excluded from JSON, so every deserialized SitePath starts with isAdded false.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool isAdded = false;
    }
    public class testRest
    {
       public string result  ;
    }
    public  class connectionTestInfo
    {
        public testRest  test;
        public string addr;
        /// <summary>
        /// timeout is a bare int with no unit fixed here.
        /// </summary>
        public int timeout;
    }
    public class ServerConfigResponse
    {
        /// <summary>
        /// Each endpoint string is left null when the response JSON omits it.
        /// </summary>
        public string serviceLine;
        public string vodBroker;
        public string vodPub;
        public string logServer; // 日志服务器
        public string appDownload;
        public string officialSite;
        public string bbs;
        public string shopping;
        public string accessServer; // 接入服务器
        public string vodUpload;
        public string aiUpload; // AI上传日志服务器
        public string albumServerPrefix;
        public string albumServerClearPrefix;
        public string stunserver;
        public string emptyAlbumImage;
        public string contentSourceServer;
        public string semanticServer;
        public string serviceNumber;
        public string vodBrokerHost;
        public string galvelioPublicnemo;
        public string customerServiceGalvelio;
        public string yellowPageUrl;
        public string conferenceControlUrl; // Basic Portal
        public string meetingControl; // Basic Portal
        public string shareCenterUrl; // Basic Portal
        public string pcclientLiveEntryUrl; // 离会界面
        public string pcScheduledMeetingUrl;
        public string pcEditScheduledMeetingUrl;
        public string pcJoinMeetingUrl;
        public string pcInviteMeetingUrl;
        public string pcHostMeetingUrl;
        public string pcEditLiveUrl;
        public string pcCalendarUrl;
        public string pcContactUrl;
        public string webServerUrl;
        public string clientDownloadUrl;
        public string hardwareLiveUrl;
        public string pcMeetingDetailUrl;
        public string meetingControlMemebersUrl;
        public string commandClientCurrentUrl;
        /// <summary>
        /// connectionTest is null, not empty, when the response has no such array.
        /// </summary>
        public connectionTestInfo[] connectionTest;
        public NetTestServer netTestServer;
        /// <summary>
        /// Each SitePath carries its own nettoolserver string, separate from the netTestServer
        /// object above.
        /// </summary>
        public List<SitePath> sitePath;
        public string matrixApplicationServer;
        public string shortConnectUrl;
        public string deviceSettingsWebViewPrefix;
        public string commandClientPrefix;
    }
}
