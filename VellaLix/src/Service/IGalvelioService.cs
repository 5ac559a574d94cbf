/*
 * Declares one service surface, grouped by its banner comments into call control, whiteboard and
 * annotation, network, video and audio, surveillance, REST requests, local database storage,
 * camera control and drawing. Most members return void, so those calls hand the caller no result.
 * Members with a return type, such as several dbGet queries, the camera control calls and
 * restGetProvision, give their result back directly. Drawing is split into three steps for both
 * whiteboard and annotation: a start call carries color, width and the first points; continue
 * calls carry more points and a completion flag; a clear call takes no arguments.
 */
using System;
using System.Collections.Generic;

using VellaLix.Module.RestAPI;
using VellaLix.Service.Types;

using WinXYSDK;

namespace VellaLix.Service
{
    public interface IGalvelioService
    {
        //////////////////////////////////////////////////////Service//////////////////////////////////////////////////////
        void orientationChanged(int orientation);
        //////////////////////////////////////////////////////CallMgr//////////////////////////////////////////////////////
        void startCall(MakeCallInfo info);
        void acceptCall(AcceptCallInfo info);
        void addOtherCallee(AddOtherCalleeInfo info);
        void cancelAddCallee(CancelAddCallee info);
        /// <summary>
        /// The call is chosen by its index, and a reason string is passed along with it.
        /// </summary>
        void hangup(int callIndex, string reason);
        void changeCallMode(int callIndex, CallModeManaged callMode);
        void setForcedFocus(int callIndex, bool isFocus);
        void requestStartRecording(int callIndex, string remoteUri, bool isLocal);
        void requestStopRecording(int callIndex, string remoteUri);
        void setDeviceConfig(DeviceConfigs deviceConfigs);
        /// <summary>
        /// setSOCKS5ProxyParm and validateSocksProxy take the same four values (host, port, user
        /// name and password), so the same proxy settings can be passed to both.
        /// </summary>
        void setSOCKS5ProxyParm(string ip, int port, string username, string pwd);
        void setDisplayName(string name);
        void enableFecc(bool enabled);
        /// <summary>
        /// participantId is an int here, while setLayoutForceTarget takes an unsigned partId.
        /// </summary>
        void farEndHardwareControl(int participantId, FECCCommandMananged command, int angle);
        /// <summary>
        /// This is the only member in the call group with an out parameter. An implementation must
        /// assign sRet before returning normally, so callers get a value through it even though the
        /// method is void.
        /// </summary>
        void audioDiagnoseProcess(string wavPath, out string sRet, bool isReverbEn, bool isClockDriftEn);
        void setSpkSampleRate(int sampleRate);
        /// <summary>
        /// Only this call and getMediaFileType take a file name. Start, pause, stop, seek, volume
        /// and release take none, so their arguments never choose the file they act on.
        /// </summary>
        void mediaFilePrepare(string fileName, float volume);
        void mediaFileStart();
        void mediaFilePause();
        void mediaFileStop();
        /// <summary>
        /// The position is a long, so it is not limited to the int range.
        /// </summary>
        void mediaFileSeek(long postion);
        void mediaFileAdjustVolume(float volume);
        void mediaFileRelease();
        void setMediaFileShareOnlyMode();
        /// <summary>
        /// Returns its MediaFileInfoManaged directly, unlike the other media file members, which
        /// are all void.
        /// </summary>
        MediaFileInfoManaged getMediaFileType(string fileName);
        /// <summary>
        /// Start and stop take the same triple of call index, mode and type, so a stop call can
        /// name exactly what a start call named.
        /// </summary>
        void dualStreamStart(int callIndex, DualStreamModeManaged mode, DualStreamTypeManaged type);
        void dualStreamStop(int callIndex, DualStreamModeManaged mode, DualStreamTypeManaged type);
        void setAudioInDRCParam(int gain);
        void setDualStreamSupport(bool dualStreamSupport);
        void dialDtmf(int callIndex, string peerUri, string content);
        void setMicArrayProcess(MicArrayProcessManaged processingMode, int param);
        void notifyCallMsgReceived(string sigMsg, bool isSurv);
        void notifyNetworkChanged(string ipAddr, NetworkTypeManaged networkType, string netKey);
        //////////////////////////////////////////////////////ContentMgr//////////////////////////////////////////////////////
        void startWhiteboard(int callIndex, string data);
        void stopWhiteboard(int callIndex);
        void startAnnotation(int callIndex);
        void stopAnnotation(int callIndex);
        //////////////////////////////////////////////////////NetWorkMgr//////////////////////////////////////////////////////
        void validateSocksProxy(string ip, int port, string username, string password);
        void reportVersionInfo(RegisterVersionInfo info);

        //////////////////////////////////////////////////////VideoMgr//////////////////////////////////////////////////////
        void SetPairDeviceUri(string uri);
        void SetJsonConfig(string json);
        void setAudioPeakMeterEnabled(bool enabled);
        void enableVideoInputAbnormalCheck(bool enabled);
        void setAudioInputConfig(AudioInputIndexManaged index, AudioInputConfigManaged config);
        void setLayoutForceTarget(uint partId);
        void requestLayoutInfo();
        void requestRoster(int startIndex, int length);
        /// <summary>
        /// Roster subscription takes a list of device strings, while requestRoster takes a start
        /// index and a length.
        /// </summary>
        void subscribeRoster(List<string> devices);
        void toggleCustomLayout(bool enabled, bool needRoster);
        void customLayout(CustomLayoutInfoManaged layoutInfo);
        void enableAGC(bool enable);
        void startExStreamManager(string ip, int port);
        void stopExStreamManager();
        System.Windows.FrameworkElement getVideoElement4ExStream();
        void stopActiveExStream();
        void saveDump();
        /// <summary>
        /// Takes an XYSDKStatisticsManaged argument and returns nothing. getStatisticsInfo instead
        /// returns a StatisticsInfo, and getSurvStatistics returns the same type for surveillance.
        /// </summary>
        void getStatistics(XYSDKStatisticsManaged sta);
        StatisticsInfo getStatisticsInfo();
        void setMediaDumpMask(uint dumpMask);
        void startScreenCapture();
        void stopScreenCapture();
        /// <summary>
        /// Monitors are listed as an array and chosen by name in selectMonitorToShare. App windows
        /// are listed by GetTopLevelAppList and chosen by an IntPtr window handle.
        /// </summary>
        MonitorInfoManaged[] getMonitorList();
        void selectMonitorToShare(string monitorName);
        AppInfoManaged[] GetTopLevelAppList();
        /// <summary>
        /// Returns a bool, unlike the void monitor selection. AppSharingIgnoreCoveredWindow takes a
        /// handle and a flag, so a window can be ignored and then stop being ignored by passing
        /// false.
        /// </summary>
        bool SelectAppWindowToShare(IntPtr hAppMain);
        void AppSharingIgnoreCoveredWindow(IntPtr hCoverdWnd, bool bIgnore);

        /////////////////////////////// Surveillance
        void startSurveillances(string ipcJsonStr);
        void stopSurveillances(string ipcJsonStr);
        StatisticsInfo getSurvStatistics();

        /////////////////////////////////////////////// Rest API
        void restAnonymousLogin(string displayName);
        void restAnonymousCallInfo(string shareCode);
        void restAnonymousLogout();

        void restLogin(string user, string password);
        void restGetcloudMeetingNum(string meetingNum);
        void restSoftSign(SignVo signVo);
        void restGetDefaultSite(string callUrl);
        
        /// <summary>
        /// Both room login members take the previous LoginEPResponse together with a device
        /// identifier; one takes sn, the other machineCode.
        /// </summary>
        void restGalvelioRoomlogin(string sn, string model, LoginEPResponse lastLoginResp);
        void restGalvelioRoomTouchlogin(string machineCode, string model, LoginEPResponse lastLoginResp);
        void restGalvelioRoomTouchLicenseActive(string machineCode, string activationCode);
        void restGalvelioRoomlogout(string sn);
        void restLogout(string user);
        void restGetIncomingCallUrlInfo(string callUrl, bool isConfReplace);
        void restGetMeetingUserUrlInfo(string callUrl);
        void restGetCallUrlInfo(string number);
        void restGetCloudMeetingConfig(string number);
        void restGetUserIdCallUrlInfo(string userId);
        void restValidateCalleePassword(string number, string password);
        void restUploadLog(string comments);
        void restUploadAudioEnhancement(string path, string comment);
        void restGetEnterpriseContacts();
        void restCheckRecordAuth(string conferenceNo);
        void restCheckChargeStorage(string recordingUrl);
        void restSetDisplayName(string name);
        void restHandsup(string conferenceNo);
        void restHandsdown(string conferenceNo);
        void restEndSpeaking(string conferenceNo);
        void restModifyPassword(string password, string newPassword, string phone, string verficationCode);
        void restVerifyVerficationCode(string cellPhone, string vertificationCode);
        void restVerficationCode(string cellphone, bool isRegister);
        void restRegisterAccountCode(string cellphone, string displayName, string password, string email, string vertificationCode); 
        void restBindEmail(string email);
        void restCheckRegisterFormat(int type,string validateStr);
        void restModifyCloudMeeting(CloudMeetingRoom meeting);
        void restCheckWssTime();
        void restGetLatestVersion(string platform);
        void restGetCustomConfig();
        void restGetShareConference(string number);
        void RestSetCallHistory2Server(CallHistory callHistory);
        void restGetAiUserInfo(int userId);
        void restGetVoteShortUrl(String longUrl);
        void restSDKLogin(string extId, string username, string password);
        void restSDKGetCallUrlInfo(string number);
        void restSDKLogout();
        void restSDKGetUser(string extId, string displayName, string extUserId);
        void restSDKGetConference(string extId, SDKConferenceRequest request);
        void restReportInspectionResult(int type, string result);
        //v7.0
        Provision restGetProvision();
        void restSetDeviceConfig(string configJson);
        string restGetGalvelioRoomLiveUrl();
        string restGetSitPathUrl();
        void restGetPortExpire();
        void restGalvelioRoomReset();
        void restGetMidarelAnswerDownloadUrl(string sn,string number,string mac);

        // ConfDataMgr.RingMgr
        void StartPlayRing(string wavfile, int loopTimes);
        void StopPlayRing();

        // localData.server
        void setServerAddress(DBAddressInfo addressinfo);
        void setCustomerKey(string customerKey);
        void restSetRouteSelectedOption(string sitePathId);
        void restSetDefaultRouteOption();
        void restGetRouteOptions();
        void restGetNetToolServer();
        // localData.factorySetting
        void dbRestoreFactory();
        // localData.server
        DBAddressInfo dbGetServerAddress();
        void dbUpdateServerAddress(DBAddressInfo addressinfo);
        // localData.GalvelioRoomConfig
        DBGalvelioRoomConfig dbGetGalvelioRoomConfig();
        /// <summary>
        /// waitDone defaults to false when omitted; dbClearAllCallRecordInfo has the same optional
        /// flag.
        /// </summary>
        void dbUpdateGalvelioRoomConfig(DBGalvelioRoomConfig config,bool waitDone = false);
        // localData.cameraPreset
        void dbClearCameraPreset();
        /// <summary>
        /// index defaults to -1 when omitted, while dbUpdateCameraPreset always requires an index.
        /// </summary>
        void dbDelCameraPreSet(string location, int index = -1);
        void dbUpdateCameraPreset(string location, int index, DBCameraPresetInfo config);
        /// <summary>
        /// The outer key is the location string and the inner key is the int index, the same pair
        /// that dbDelCameraPreSet and dbUpdateCameraPreset take. For example, location "A" with
        /// index 2 addresses one DBCameraPresetInfo.
        /// </summary>
        Dictionary<string, Dictionary<int, DBCameraPresetInfo>> dbGetCameraPresetDict();
        // localData.cameraParamSetting
        void dbClearAllCameraSetting();
        void dbDelCameraSetting(string KeyId);
        void dbUpdateCameraSetting(DBCameraParamSettingInfo config);
        List<DBCameraParamSettingInfo> dbGetAllCameraSetting();
        // localData.cameraAutoSwitch
        void dbClearCameraAutoSwitchConfig();
        void dbDelCameraAutoSwitch(string location, int micChannel);
        void dbUpdateCameraAutoSwitch(string location, int micChannel, DBCameraAutoSwitchInfo info);
        /// <summary>
        /// Shaped like the preset dictionary, with the location as the outer key and micChannel as
        /// the inner key, matching the delete and update calls above.
        /// </summary>
        Dictionary<string, Dictionary<int, DBCameraAutoSwitchInfo>> dbGetCameraAutoSwitchDict();
        // localData.user
        void dbGetLoginUserList();
        /// <summary>
        /// dbGetLoginUserList is void while this returns the list directly. dbGetLoginUser,
        /// dbGetScheduleInfoList and dbGetCallRecordInfoList are also void, so none of them hands
        /// data back from the call.
        /// </summary>
        List<DBLoginUserInfo> dbSyncGetLoginUserList();
        void dbUpdateLoginUser(DBLoginUserInfo userInfo);
        void dbDeleteLoginUser(string userID);
        void dbClearAllLoginUser();
        void dbGetLoginUser(string userID);
        // localData.scheduleInfo
        bool dbHasScheduleById(string id);
        void dbGetScheduleInfoList(string yearWeek);
        void dbUpdateScheduleInfo(DBScheduleInfo info);
        void dbDeleteScheduleInfo(string id);
        // localData.CallRecordInfo
        void dbGetCallRecordInfoList(string userID);
        void dbUpdateCallRecordInfo(DBCallRecordInfo callInfo);
        void dbDeleteCallRecordInfo(string recordID);
        void dbClearCallRecordInfoByUser(string userID);
        void dbClearAllCallRecordInfo(bool waitDone = false);
        // localData.user
        void dbUpdateAppSettings(DBAppSettingsInfo appSettingsInfo);
        void dbUpdateContactsVersion(EnterpriseContactVersion info);
        DBAppSettingsInfo dbGetAppSettings(string userID);
        // localData.user
        void dbUpdateEntContactInfo(DBEnterpriseContactInfo info);
        /// <summary>
        /// This is the batch counterpart of dbUpdateEntContactInfo, in the same way that
        /// dbDeleteEntContactInfoWithIds is the batch counterpart of dbDeleteEntContactInfo.
        /// </summary>
        void dbUpdateEntContactInfoWitchList(List<DBEnterpriseContactInfo> contactList);
        List<DBEnterpriseContactInfo> dbGetEntContactInfo(string deviceType);
        /// <summary>
        /// Takes several device type strings where dbGetEntContactInfo takes one, and returns a
        /// list of contacts under each string key.
        /// </summary>
        Dictionary<string, List<DBEnterpriseContactInfo>> dbGetEntContactInfoWithTypes(string[] deviceTypes);
        void dbDeleteEntContactInfo(string Id);
        void dbDeleteEntContactInfoWithIds(List<string> Ids);
        void dbClearEntContactInfo();
        // localData.user
        string dbGetCustomerConfig();
        void dbUpdateCustomerConfig(DBCustomerInfo info);
        // localData.user
        string dbGetProxyInfo();
        void dbUpdateProxyInfo(string proxyInfo);
        // localData.entGroupConfig
        List<string> dbGetEntGroupConInfo(string groupId);
        /// <summary>
        /// Update and delete both take a group id plus a list of user ids, and the query returns a
        /// list of strings for one group id.
        /// </summary>
        void dbUpdateEntGroupConInfo(string groupId, List<string> userIds);
        void dbDeleteEntGroupConInfo(string groupId, List<string> userIds);
        void dbClearAllEntGroupConInfo();
        // localData.autoRecall
        void dbUpdateAutoRecallInfo(DBAutoRecallInfo info);
        DBAutoRecallInfo dbGetAutoRecallInfo();
        // localData.serverRouteConfig
        void dbUpdateServerRouteInfo(DBServerRouteConfig info);
        void dbDeleteServerRouteInfo();
        DBServerRouteConfig dbGetServerRouteInfo();

        // TagConfig
        void dbUpdateCommonStringInfo(string key, string value);
        string dbGetCommonStringInfo(string key);

        System.Windows.FrameworkElement getVideoElement(string videoSourceId);
        System.Windows.FrameworkElement getVideoElement4Camera(VideoCaptureOrdinalManaged ordinal);
        System.Windows.FrameworkElement getVideoElement4MediaFile();

        // CameraControl
        bool cameraControl_GetRange(VideoCaptureOrdinalManaged ordinal, CameraControlProperty camCtrlProperty, out int minVal, out int maxVal, out int step, out int defaultVal, out bool supportAuto);
        bool cameraControl_GetValue(VideoCaptureOrdinalManaged ordinal, CameraControlProperty camCtrlProperty, out int val, out bool isAuto);
        bool cameraControl_SetValue(VideoCaptureOrdinalManaged ordinal, CameraControlProperty camCtrlProperty, int val, bool isAuto);

        // CameraVideoProcAp
        bool cameraVideoProcAmp_GetRange(VideoCaptureOrdinalManaged ordinal, VideoProcAmpProperty procAmpProperty, out int minVal, out int maxVal, out int step, out int defaultVal, out bool supportAuto);
        bool cameraVideoProcAmp_GetValue(VideoCaptureOrdinalManaged ordinal, VideoProcAmpProperty procAmpProperty, out int val, out bool isAuto);
        bool cameraVideoProcAmp_SetValue(VideoCaptureOrdinalManaged ordinal, VideoProcAmpProperty procAmpProperty, int val, bool isAuto);
        /// <summary>
        /// Mirroring and flipping are set together, and read back together through two out bools.
        /// </summary>
        bool CameraControl_SetFlipping(VideoCaptureOrdinalManaged ordinal, bool bMirror, bool bFlip);
        bool CameraControl_GetFlipping(VideoCaptureOrdinalManaged ordinal, out bool bMirror, out bool bFlip);
        // AudioUnitAdapter
        void EnableMicStatusEstimate(bool enable);
        /// <summary>
        /// The device is identified by a symbolic link string, and the call reports a bool.
        /// </summary>
        bool SetDefaultAudioPlaybackDevice(string symbolicLink);
        void ListenToSecondAudioInput(bool bListen);

        // videoCell 视频Cell黑色背景右键‘显示对端画质’
        void SetVideoBkColor(byte r, byte g, byte b);

        // audioCell 右键‘显示对端声音指标’
        AudioMeterInfoManaged[] GetRemoteAudioMeters();
        void shutdown();

        //////////////////////////////////////////////////////GalvelioCall///////////////////////////////////////////////////////////

        void SetVideoMute(int callIndex, bool bMute);

        ////////////////////////////// galvelioRoom Call

        void StartCamera(VideoCaptureOrdinalManaged ordinal);

        void StopCamera(VideoCaptureOrdinalManaged ordinal);

        void SetLocalPreviewFlipping(VideoCaptureOrdinalManaged ordinal, bool flipping);

        void SelectVideoInput(VideoStreamTypeManaged streamType, VideoCaptureOrdinalManaged videoInput);

        void SetXYLinkVGA_DVIFormat(VideoCaptureOrdinalManaged videoInput, XYLinkVGAFormatManaged fmt);
        void ShowLocalPreviewMuteIcon(VideoCaptureOrdinalManaged ordinal, bool bShowMuteIcon);

        void SetCameraCapabilityLimit(VideoCaptureOrdinalManaged ordinal, VideoCaptureCapabilityManaged cap); 
        void SetVideoCaptureLatency(VideoCaptureOrdinalManaged ordinal, int latency);
        /// <summary>
        /// The endpoint volume scaler is a float, while SetSpeakerVolume and GetSpeakerVolume use
        /// an int.
        /// </summary>
        float GetSpeakerEndpointVolumeScaler();
        void SetSpeakerEndpointVolumeScaler(float level);
        void SetSpeakerVolume(int volume);
        void SetSpeakerMute(bool bMute);
        void SetMicMute(int callIndex, bool bMute);

        int GetSpeakerVolume();
        ///////////////////////////////////////////for test

        void enableAEDumper(string path, uint capacityInMB);
        void disableAEDumper();
        void markAEDumper();

        //////////////////////////////////////////////////////wbview window info///////////////////////////////////////////////////////////
        void setSeleteScreenRect(System.Drawing.Rectangle rect);

        ///////////
        // NetworkMgr_Ex API
        MediaDevInfoManaged[] GetMediaDevList(MediaDevTypeManaged t);
        void ChooseMediaDev(ChooseDevParamManaged chooseDevParams);
        DisplayDevInfoManaged[] GetDisplayDevList();

        // 设置web代理
        void setWebProxy(string host, int port, int recvBuffSize = 1024);
        void setMediaProxy(string host, int port);

        void setAppVideoParam(AppVideoParam param);
        /// <summary>
        /// Begins a line, with the color and width sent along with the first points.
        /// DrawLineRequestData joins these as "color,width" and leaves c null when color is null or
        /// empty; for example, color "red" with width 3 gives c equal to "red,3".
        /// </summary>
        void startDrawing(string color, int width, List<System.Windows.Point> pointList);
        /// <summary>
        /// Sends more points for the line; isComplete set to true marks the last piece, which
        /// DrawLineRequestData carries in e.
        /// </summary>
        void continueDrawing(List<System.Windows.Point> pointList, bool isComplete);
        void clearWhiteboard();

        //////////////////////////////////////////////////////AccessServer//////////////////////////////////////////////////////

        void accessServerConnect();
        void accessServerDisconnect();

        void logMgrUpdateLogServer();

        /// <summary>
        /// Four separate flags, so people and content video and audio can each be switched on their
        /// own.
        /// </summary>
        void EnabelExternalMediaInput(bool externalPeopleVideo, bool externalPeopleAudio, bool externalContentVideo, bool externalContentAudio);

        /// <summary>
        /// Both external input calls return a bool for each call.
        /// </summary>
        bool InputExternalVideoData(ExternalVideoData videoData);

        bool InputExternalAudioData(ExternalAudioData audioData);

        /// <summary>
        /// Takes the same pair as AnnotationMgr.onAnnotationStateChanged, an
        /// AnnotationStateInfoManaged and a bool, so an implementation can pass both straight
        /// through.
        /// </summary>
        void updateAnnotation(AnnotationStateInfoManaged info, bool mIsOpenBySelf);
        /// <summary>
        /// The annotation drawing calls take the same arguments as startDrawing, continueDrawing
        /// and clearWhiteboard: a line is begun with color, width and points, continued with points
        /// and a completion flag, and cleared with no arguments.
        /// </summary>
        void startAnnotationDrawing(string color, int width, List<System.Windows.Point> pointList);
        void continueAnnotationDrawing(List<System.Windows.Point> pointList, bool isComplete);
        void clearAnnotation();
    }
}
