/*
 * Handles events from the media SDK, the REST layer and the access server, and routes them into
 * shared state and whichever call window is open. Most handlers log, then hand work to the UI
 * thread through mAppDispatcher, DispatcherHelper or AppUtils.RunOnUIThread. Several of them
 * prefer mCallSessionWindow over mContentOnlyWindow when picking a target. Device configuration
 * from both the REST reply and the access-server push goes through onDeviceConfig_priv, which
 * fills DataManager flags, normalizes the media resolution and passes the result to the service.
 * Vote, answer and caption events store the latest payload and forward it to the view model of
 * each open call window, and many interface callbacks have empty bodies.
 */
using GalaSoft.MvvmLight.Threading;

using log4net;
using Microsoft.Win32;

using FenmeVex.Locator;
using FenmeVex.View;
using FenmeVex.View.CallWindows;
using FenmeVex.View.Utils;
using FenmeVex.ViewModel;

using VellaLix.Module.DataCenter;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using VellaLix.Module.WebSocket;
using VellaLix.Service;
using VellaLix.Service.Types;
using VellaLix.Utils.Common;

using System;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media;

using WinXYSDK;

namespace FenmeVex
{
    internal partial class AppUIState : IGalvelioServiceObserver, INativeMediaCallbacks, ILogUploaderCallbacks, IRestAPICallBacks, IDatabaseMgrCallbacks, IAccessMgrCallbacks, IWinXYSDKCallbacks, IWhiteboardMgrCallbacks, IAnnotationMgrCallbacks, IWinNetToolCallbacks
    {
        //视频不可用回调
        public void onVideoInputAbnormalDetected(bool bFrozen, bool bPureColor)
        {
            log.Info("onVideoInputAbnormalDetected bFrozen=" + bFrozen + " bPureColor=" + bPureColor);
        }

        /// <summary>
        /// Stores the new layout for StreamInfo and notifyShare, then routes it to the open window.
        /// The call-session window gets it directly, or with a content cell prepended when
        /// IsRecvImageContent is set; the content-only window gets only the first content layout.
        /// </summary>
        private void onVideoStreamChanged_priv(LayoutChangedInfoManaged info)
        {
            mStreamInfo = info;
            Window hostWindow = null;
            if (mCallSessionWindow != null)
            {
                hostWindow = mCallSessionWindow;
                if (IsRecvImageContent)
                {
                    InsertContentElemt(info);
                }
                else
                {
                    mCallSessionWindow.onVideoLayoutChanged(info);
                }


            }
            else if (mContentOnlyWindow != null)
            {
                hostWindow = mContentOnlyWindow;
                SDKLayoutInfoManaged getCurrentLayoutInfo = new SDKLayoutInfoManaged();
                // If no layout is marked as content, the default-constructed SDKLayoutInfoManaged
                // is passed on.
                for (int i = 0; i < info.layoutInfos.Length; i++)
                {
                    if (info.layoutInfos[i].isContent)
                    {
                        getCurrentLayoutInfo = info.layoutInfos[i];
                        break;
                    }
                }
                mContentOnlyWindow.SetContentVideoResource(getCurrentLayoutInfo);

            }

            // Runs after the window update, so the share notice reads the layout just stored.
            notifyShare();
        }

        /// <summary>
        /// The last layout stored by onVideoStreamChanged_priv; notifyShare reads it to decide on
        /// the share notice.
        /// </summary>
        public LayoutChangedInfoManaged StreamInfo
        {
            get
            {
                return mStreamInfo;
            }
        }

        /// <summary>
        /// Latest vote payloads, set on the UI thread by the matching access-server handlers.
        /// </summary>
        public ConfMgmtVoteSignature VoteSig { get; private set; }

        public ConfMgmtVoteSignatureUser VoteUser { get; private set; }

        public ConfMgmtAnswerPublish AnswerPublish { get; private set; }

        //把imageContent插入到layoutmanage的list第一位
        private void InsertContentElemt(LayoutChangedInfoManaged info)
        {
            // Builds a new LayoutChangedInfoManaged whose only populated field is layoutInfos,
            // with an active content cell placed first; for example, layouts [A, B] become
            // [content, A, B]. The incoming info's array is not modified, and a null info sends
            // nothing.
            if (info == null)
            {
                return;
            }
            LayoutChangedInfoManaged string_info = new LayoutChangedInfoManaged();
            var temp_info = info.layoutInfos.ToList();
            SDKLayoutInfoManaged content_define = new SDKLayoutInfoManaged();

            content_define.isContent = true;

            content_define.dataSourceID = string.Empty;
            content_define.layoutVideoState = LayoutVideoStateManaged.LAYOUT_VIDEO_STATE_ACTIVE;

            temp_info.Insert(0, content_define);
            string_info.layoutInfos = temp_info.ToArray();
            mCallSessionWindow.onVideoLayoutChanged(string_info);
        }

        public void onRosterChanged(RosterInfoManaged rosterInfo)
        {
            log.Info("onRosterChanged ");
            log.Info(string.Format("MeetingNum->{0}", rosterInfo.totalParticipants));
            // The count plus one is stored as text; for example, totalParticipants 2 gives "3".
            DataManager.GetInstance().MeetingPeopleNumber = (rosterInfo.totalParticipants + 1) + string.Empty;

            // With two or more participants, the management button is shown and its disabled
            // variant hidden; smaller counts leave both as they are.
            if (rosterInfo.totalParticipants >= 2)
            {
                ViewModelLocator.Instance.CallSessionVM.MeetingMgrBtnVisible = Visibility.Visible;
                ViewModelLocator.Instance.CallSessionVM.MeetingMgrForbiddenBtn = Visibility.Collapsed;
            }

            // The roster goes to the call-session window if one is open, otherwise to the
            // content-only window.
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mCallSessionWindow != null)
                {
                    mCallSessionWindow.OnRosterChanged(rosterInfo);
                }
                else if (mContentOnlyWindow != null)
                {
                    mContentOnlyWindow.OnRosterChanged(rosterInfo);
                }

            }));
        }

        public void onAccessServerValidateMailSuccessed()
        {
            log.Info("onAccessServerValidateMailSuccessed ");
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mMainCtlWindow != null)
                    mMainCtlWindow.onAccessServerValidateMailSuccessed();
            }));
        }

        //主线程
        public void onAccessServerDeviceConfigChangedNotify(DeviceConfigs devConfig)
        {
            // Both this push and onRestDeviceConfigResponse go into onDeviceConfig_priv on the UI
            // thread, so either source updates the same settings.
            log.Info("onAccessServerDeviceConfigChangedNotify ");
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                onDeviceConfig_priv(devConfig);
            }));
        }

        public void onRestDeviceConfigResponse(DeviceConfigs devConfig)
        {
            log.Info("onRestDeviceConfigResponse ");
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                onDeviceConfig_priv(devConfig);
            }));
        }

        /// <summary>
        /// CheckBeginInvokeOnUI runs the copy inline when already on the UI thread and queues it
        /// otherwise; a null configuration leaves every DataManager flag as it was.
        /// </summary>
        public void onRestUICustomConfigResponsse(VellaLix.Module.RestAPI.UICustomizationConfigs uiCfg)
        {
            if (uiCfg != null)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    DataManager.GetInstance().ShowLive = uiCfg.showLive;
                    DataManager.GetInstance().ShowShareCenter = uiCfg.showShareCenter;
                    DataManager.GetInstance().ShowJoinMeeting = uiCfg.showJoinMeeting;
                    DataManager.GetInstance().ShowInviteMeeting = uiCfg.showInviteMeeting;
                    DataManager.GetInstance().ShowHostMeeting = uiCfg.showHostMeeting;
                    DataManager.GetInstance().ShowScheduleMeeting = uiCfg.showScheduleMeeting;
                    DataManager.GetInstance().ShowCalendar = uiCfg.showCalendar;
                    DataManager.GetInstance().ShowRecordInCall = uiCfg.showRecordInCall;
                    DataManager.GetInstance().ShowInviteCall = uiCfg.showInviteCall;
                    DataManager.GetInstance().ShowWhiteboard = uiCfg.showWhiteboard;
                    DataManager.GetInstance().ShowImageShare = uiCfg.showImageShare;

                    DataManager.GetInstance().ShowUserName = uiCfg.showUserName;
                    DataManager.GetInstance().ShowPassword = uiCfg.showPassword;
                    DataManager.GetInstance().ShowMailbox = uiCfg.showMailbox;

                    DataManager.GetInstance().EnableChangeName = uiCfg.enableChangeName;
                    DataManager.GetInstance().EnableChangePassword = uiCfg.enableChangePassword;
                    DataManager.GetInstance().EnableChangeMail = uiCfg.enableChangeMail;
                    DataManager.GetInstance().EnableCreateLive = uiCfg.enableCreateLive;
                    DataManager.GetInstance().EnableCreateMeeting = uiCfg.enableCreateMeeting;
                    DataManager.GetInstance().EnableHrRecord = uiCfg.enableHrRecord;
                    DataManager.GetInstance().ShowFaceDetect = uiCfg.showFaceDetect;

                    DataManager.GetInstance().CustomizedEnterpriseLogoUrl = uiCfg.customizedEnterpriseLogo4Desktop;
                    DataManager.GetInstance().BusinessName = uiCfg.customizedEnterpriseName;
                });
            }
        }


        /// <summary>
        /// Copies the recovery, do-not-disturb, auto-answer, callable-number and whiteboard
        /// settings into DataManager and normalizes the media resolution, then forwards any
        /// non-null devConfig to the service; a null config block skips the copying but is still
        /// forwarded.
        /// </summary>
        private void onDeviceConfig_priv(DeviceConfigs devConfig)
        {
            if (devConfig != null)
            {
                if (devConfig.config != null)
                {
                    DataManager.GetInstance().ClientConfigs.enableNotDisturbIncall = devConfig.config.noDisturbIncall;
                    DataManager.GetInstance().ClientConfigs.enableCallRecovery = devConfig.config.enableCallRecovery;
                    DataManager.GetInstance().ClientConfigs.showCallRecovery = devConfig.config.showCallRecovery;

                    // "0" disables and "1" enables auto-answer; "2" and any other value keep the
                    // current setting.
                    if (devConfig.config.autoAnswer != null)
                    {
                        if (devConfig.config.autoAnswer == "0")
                        {
                            DataManager.GetInstance().ClientConfigs.enableAutoAnswer = false;
                        }
                        else if (devConfig.config.autoAnswer == "1")
                        {
                            DataManager.GetInstance().ClientConfigs.enableAutoAnswer = true;
                        }
                        else if (devConfig.config.autoAnswer == "2")
                        { //应用内，不处理，保证默认视频会议
                        }
                    }

                    if (devConfig.config.allowGalvelioNumberCall != null)
                    {
                        // Spaces are stripped before parsing, so " 3 " becomes 3; negative numbers
                        // are ignored and unparsable text is logged, and both leave
                        // CanBeCalledIndex unchanged.
                        var allowGalvelioNumberCall = devConfig.config.allowGalvelioNumberCall.Replace(" ", "");
                        if (!string.IsNullOrEmpty(allowGalvelioNumberCall))
                        {
                            try
                            {
                                int index = int.Parse(allowGalvelioNumberCall);
                                if (index >= 0)
                                {
                                    DataManager.GetInstance().CanBeCalledIndex = index;
                                }
                            }
                            catch
                            {
                                log.Error("allowGalvelioNumberCall: " + devConfig.config.allowGalvelioNumberCall + " is invalid.");
                            }
                        }
                    }

                    DataManager.GetInstance().ClientConfigs.enableWhiteboard = devConfig.config.enableWhiteboard;

                    // 优化 视频分辨率设置
                    var o = JsonUtil.toObject(devConfig.config.mediaConfig, typeof(MediaConfigs)) as MediaConfigs;
                    // mediaConfig is JSON text; when it deserializes to MediaConfigs, blank
                    // receive and send resolutions default to "1280_720".
                    if (o != null)
                    {
                        if (string.IsNullOrEmpty(o.pvrxResolution?.Trim()))
                        {
                            o.pvrxResolution = "1280_720";
                        }
                        if (string.IsNullOrEmpty(o.pvtxResolution?.Trim()))
                        {
                            o.pvtxResolution = "1280_720";
                        }
                        // The receive resolution sets the layout manager's height cap: "1920_1080"
                        // gives 1080 and "640_360" gives 360, while an unknown value such as
                        // "800_600" falls back to 720 but stays as it is in the config.
                        if (o.pvrxResolution == "1920_1080")
                        {
                            CustomLayoutMgr.maxRecvReslution = 1080;
                        }
                        else if (o.pvrxResolution == "1280_720")
                        {
                            CustomLayoutMgr.maxRecvReslution = 720;
                        }
                        else if (o.pvrxResolution == "640_360")
                        {
                            CustomLayoutMgr.maxRecvReslution = 360;
                        }
                        else if (o.pvrxResolution == "320_180")
                        {
                            CustomLayoutMgr.maxRecvReslution = 180;
                        }
                        else
                        {
                            CustomLayoutMgr.maxRecvReslution = 720;
                        }
                        //因为winsdk的mediaconfig 字段的格式为json string,这里需要通过JsonUtil 转换
                        devConfig.config.mediaConfig = VellaLix.Utils.Common.JsonUtil.toJson(o);

                    }
                    else
                    {
                        // When mediaConfig yields no MediaConfigs, the cap is 720 and the config
                        // text is forwarded unchanged.
                        CustomLayoutMgr.maxRecvReslution = 720;
                    }
                }
                // The service receives the config with any defaulted resolutions already written
                // back into mediaConfig.
                GalvelioServiceFactory.getGalvelioService().setDeviceConfig(devConfig);
            }
        }

        /// <summary>
        /// Stores the custom configuration before opening the login window and starting the version
        /// check, so the configuration is in place when the window opens.
        /// </summary>
        public void onRestCustomConfigResponse(CustomConfigs customCfg)
        {
            log.Info("onRestCustomConfigResponse ");
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                DataManager.GetInstance().CustomConfigs = customCfg;

                OpenLoginWindow();
                //检查新软件的更新情况
                GalvelioServiceFactory.getGalvelioService().restGetLatestVersion("desktop_pc");
            }));
        }

        /// <summary>
        /// Copies the sharing details into DataManager.SharedConfInfo on the UI thread, then opens
        /// the invite window, so the details are in place when it appears.
        /// </summary>
        public void onRestShareConferenceInfo(ShareConferenceInfoResponse result)
        {
            log.Info("onRestShareConferenceInfo ");
            AppUtils.RunOnUIThread(delegate ()
            {
                DataManager.GetInstance().SharedConfInfo.displayName = result.displayName;
                DataManager.GetInstance().SharedConfInfo.inviteUrl = result.inviteUrl;
                DataManager.GetInstance().SharedConfInfo.password = result.password;
                DataManager.GetInstance().SharedConfInfo.invokSchema = result.invokSchema;
                DataManager.GetInstance().SharedConfInfo.linkNumber = result.linkNumber;
                DataManager.GetInstance().SharedConfInfo.number = result.number;
                DataManager.GetInstance().SharedConfInfo.shareUrl = result.shareUrl;
                DataManager.GetInstance().SharedConfInfo.pstnNumber = result.pstnNumber;
                DataManager.GetInstance().SharedConfInfo.voiceNumber = result.voiceNumber;
                AppUIState.getIntance().OpenInviteCallWindow();
            });
        }

        /// <summary>
        /// Only an AutonetTestServer response is used; its server goes into the first net-test list
        /// entry, with the site code cleared, and into mTempServerip even when the list is empty.
        /// The result code is not checked.
        /// </summary>
        public void onRestGetDefaultSite(object resp, RestAPIResults result)
        {
            AutonetTestServer autotest_server = resp as AutonetTestServer;
            if (autotest_server == null)
            {
                return;
            }

            if (NetTestList != null && NetTestList.Count > 0)
            {
                NetTestList[0].locationOfSitecode = "";
                NetTestList[0].nettoolserver = autotest_server.netTestServer;
            }
            mTempServerip = autotest_server.netTestServer;
        }

        /// <summary>
        /// A response that is not a CloudMeetingNum is ignored; otherwise both the object and its
        /// number are stored on the calling thread.
        /// </summary>
        public void onRestGetMeetingNum(object resp, RestAPIResults result)
        {
            var meetingObj = resp as CloudMeetingNum;
            if (meetingObj == null)
            {
                return;
            }
            DataManager.GetInstance().CloudMeetingNumVO = meetingObj;
            DataManager.GetInstance().CloudMeetingNum = meetingObj.number;
        }

        /// <summary>
        /// A non-null signature response goes to the registration window on the UI thread.
        /// </summary>
        public void onRestGetSoftSign(SignResponse rlt, RestAPIResults result)
        {
            log.Info("onRestGetSoftSign");

            if (rlt == null)
            {
                return;
            }
            else
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    getIntance().RegistrationWindow.CallBackForVoteSuccess(rlt);
                });
            }
        }

        /// <summary>
        /// These interface callbacks have empty bodies, so their events are dropped.
        /// </summary>
        public void onRestGalvelioRoomResetResponse(RestAPIResults result)
        {
        }
        public void onRestMidarelAnswerUrlResponse(MidarelAnswerUrlResponse resp, RestAPIResults result)
        {
        }

        public void onRestVoteShortUrlResponse(VoteShortUrlResponse resp, RestAPIResults result)
        {
        }
        #region IFenmeVexCallBack Members

        public void onRestResponseWith401Error()
        {
        }

        public void onRestScheduledEventsResponse(ScheduledEvent[] scheduledEvent, RestAPIResults result)
        {
        }

        #endregion

        #region CFenmeVexEvent Members
        //解析登录用户信息靓号头像
        public void onRestAiUserInfo(AiUserInfoResponse aiUserInfo, RestAPIResults result)
        {
            // Logs the user id, or null; a null payload stops here, and otherwise DataManager is
            // updated through the application's dispatcher.
            log.Info($"onRestAiUserInfo: result={result}, aiUserInfo: {(aiUserInfo == null ? "null" : aiUserInfo.userId.ToString())}");
            if (aiUserInfo == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                DataManager.GetInstance().UpdateAiUserInfo(aiUserInfo);
            }));
        }

        public void onAccessServerFeatureProvisionChangedNotify(FeatureProvision provision)
        {
        }

        public void onAccessServerCustomedFeaturesChangedNotify(CustomedFeatures features)
        {
        }

        public void onRestPortExpireResponse(PortExpire expire, RestAPIResults result)
        {
        }

        public void onRestCustomizedFeaturesResponse(CustomedFeatures features, RestAPIResults result)
        {
        }

        public void onRestFeatureProvisionResponse(FeatureProvision provision, RestAPIResults result)
        {
        }

        public void onAccessServerExpDateInfoUpdate(string expDate, int effectiveDays)
        {
        }
        public void onAudioDeviceReset(AudioDeviceTypeManaged devType, AudioDeviceParamManaged devParam)
        {
        }

        public void onAudioVolumeChanged(AudioDeviceTypeManaged devType, bool bySelf)
        {
        }

        public void onLiveStatusNotification(int callIndex, bool isStart, string uri)
        {
        }

        #endregion

        /// <summary>
        /// Forwarded to the service at once on the calling thread, with no dispatcher hop.
        /// </summary>
        public void onAccessServerCallMsgReceived(string callMsg, bool isSurv)
        {
            GalvelioServiceFactory.getGalvelioService().notifyCallMsgReceived(callMsg, isSurv);
        }

        public void onMicConnectionStatusChanged(MicConnectionStatusManaged statusParam)
        {
            log.Info(string.Format("onMicConnectionStatusChanged channel: {0}, status: {1}", statusParam.channel, statusParam.status));
        }

        #region INative9Callback Members
        public void onVideoCaptureEvent(VideoCaptureDevEventManaged evt, VideoCaptureDevEventParamManaged param)
        {
        }

        /// <summary>
        /// Occlusion switches the toolbar title and background of the open call window's view
        /// model: a fixed warning text with one fixed color, or back to the user number with
        /// another. A closed capture window stops screen capture and the content stream, whichever
        /// occlusion branch ran.
        /// </summary>
        public void OnAppWindowCaptureState(bool isClosed, bool isOccluded)
        {
            log.Warn("OnAppWindowCaptureState: isClosed=" + isClosed + "isOccluded=" + isOccluded);

            if (isOccluded)
            {
                AppUtils.RunOnUIThread(() =>
                {
                    if (mCallSessionWindow != null)
                    {
                        ViewModelLocator.Instance.CallSessionVM.ToolBarTitle = "共享窗口已被遮挡";
                        ViewModelLocator.Instance.CallSessionVM.ShareWindowTipBg =
                            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e6a845"));
                    }
                    else if (mContentOnlyWindow != null)
                    {
                        ViewModelLocator.Instance.ContentRecvVM.ToolBarTitle = "共享窗口已被遮挡";
                        ViewModelLocator.Instance.ContentRecvVM.ShareWindowTipBg =
                            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e6a845"));
                    }
                });
            }
            else
            {
                AppUtils.RunOnUIThread(() =>
                {
                    if (mCallSessionWindow != null)
                    {
                        ViewModelLocator.Instance.CallSessionVM.ToolBarTitle = ViewModelLocator.Instance.CallSessionVM.UserNumber;
                        ViewModelLocator.Instance.CallSessionVM.ShareWindowTipBg =
                           new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2394dc"));
                    }
                    else if (mContentOnlyWindow != null)
                    {
                        ViewModelLocator.Instance.ContentRecvVM.ToolBarTitle = ViewModelLocator.Instance.ContentRecvVM.UserNumber;
                        ViewModelLocator.Instance.ContentRecvVM.ShareWindowTipBg =
                            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2394dc"));
                    }
                });
            }

            if (isClosed)
            {
                GalvelioServiceFactory.getGalvelioService().stopScreenCapture();
                // Uses the current CallIndex and DualStreamMode; both stop calls run on the
                // calling thread.
                GalvelioServiceFactory.getGalvelioService().dualStreamStop(getIntance().CallIndex, getIntance().DualStreamMode, DualStreamTypeManaged.SHARES_CONTENT);
            }
        }
        #endregion


        /// <summary>
        /// Create, update and cancel events set new-item markers; reminders open the reminder
        /// window only when no call window is open.
        /// </summary>
        public void onAccessServerScheduleEventNotify(ScheduledEvent scheduleEvent, ScheduledEventType type)
        {
            log.Info("onAccessServerScheduleMeetingNotify type: " + type);
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (type == ScheduledEventType.Create || type == ScheduledEventType.Update || type == ScheduledEventType.Cancel)
                {
                    // Type 2 marks a new live item; type 1 marks a new conference unless the user
                    // is already on the conference meeting page; other types set nothing.
                    if (scheduleEvent.type == 2)
                    {//收到会议提醒，计入红点
                        DataManager.GetInstance().HaveNewLive = true;
                    }
                    else if (scheduleEvent.type == 1)
                    {//预约会议
                        //只有当前未处于预约会议界面时，注册红点。
                        if (MainWindowLabel != MainWindowRoute.ConferencesPage
                            || ConfPageLabel != ConfPageRoute.ConfMeetingPage)
                        {
                            DataManager.GetInstance().HaveNewConf = true;
                        }
                    }
                }
                else if (type == ScheduledEventType.Reminder)
                {//会议到点或者会议提醒
                    if (mCallSessionWindow == null && mContentOnlyWindow == null)
                    {
                        // ScheduledEvent is set before the reminder window opens.
                        ScheduledEvent = scheduleEvent;
                        // A visible main window is activated and the reminder opened with false as
                        // the first argument; otherwise true is passed.
                        if (MainControlWindow.IsVisible)
                        {
                            MainControlWindow.Activate();
                            OpenScheduledMeetingReminderWindow(false, false);
                        }
                        else
                        {
                            getIntance().OpenScheduledMeetingReminderWindow(true, false);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Treats d as milliseconds after the 1970-01-01 epoch shifted to local time; for example,
        /// 86,400,000 gives the local time of the following midnight UTC.
        /// </summary>
        private DateTime ConvertIntDateTime(double d)
        {
            DateTime time = DateTime.MinValue;
            time = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)).AddMilliseconds(d);
            return time;
        }

        public void onAccessServerScheduleMeetingNotify(ScheduleMeetingContent smContent, ScheduledMeetingMsgType type)
        {
        }

        /// <summary>
        /// Prepares an audio-video call flagged as scheduled-meeting control with an empty meeting
        /// ID, then takes the same path as a successful call-URL reply.
        /// </summary>
        public void onAccessServerInviteCallNotify(CallUrlInfoResponse callInfo)
        {
            log.Info("onAccessServerInviteCallNotify ");
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                //目前只有第三方邀请入会的操作使用
                getIntance().CallType = UIDialType.AudioVideo;
                getIntance().CallSessionMode = UICallSessionMode.CallOnly;
                getIntance().IsScheduledMeeetingControl = true;
                getIntance().ScheduledMeeetingId = string.Empty;
                onCallUrlInfo_priv(callInfo, RestAPIResults.NoError);
            }));
        }

        public void onAccessServerRebootNotify()
        {
        }

        public void onAccessServerRecoveryNotify()
        {
        }



        public void onAccessServerHangUp()
        {
        }



        /// <summary>
        /// Checks for a newer version only when no call window is open.
        /// </summary>
        public void onAccessServerUpgradeNotify()
        {
            log.Info("onAccessServerUpgradeNotify ");
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                //我的桌面
                if (mCallSessionWindow == null && mContentOnlyWindow == null)
                    GalvelioServiceFactory.getGalvelioService().restGetLatestVersion("desktop_pc");
            }));
        }



        /// <summary>
        /// Recording commands reach only the call-session window; with no such window the command
        /// is dropped.
        /// </summary>
        public void onAccessServerRecordControlNotify(bool isStart)
        {
            log.Info(string.Format("onAccessServerRecordControlNotify start:{0}", isStart));
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                //Note: mCallSessionWindow as Content.OnlyState 的宿主窗口, SO SIMPLE用这个当条件
                if (mCallSessionWindow != null)
                    mCallSessionWindow.RecordControl(isStart);
            }));
        }

        /// <summary>
        /// On start, unless content is already being sent, it preselects the category-0 app and
        /// triggers the share action in the open call window. On stop, it ends the content stream
        /// in host mode.
        /// </summary>
        public void onAccessServerContentControlNotify(bool isStart)
        {
            log.Info("onAccessServerContentControlNotify ");
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (isStart)
                {
                    //没有共享，则共享默认应用, 如果是正在共享，不做任何处理,避免再次触发prepare，导致无辜的重启
                    if (mDualStreamState != DualStreamStateManaged.Sending)
                    {
                        if (mCallSessionWindow != null)
                        {
                            //先预制成指定，然后通过分发
                            ((CallSessionViewModel)mCallSessionWindow.DataContext).ShareAppSelectedItem = new AppInfoManagedWrapped() { category = 0 };
                            ((CallSessionViewModel)mCallSessionWindow.DataContext).Action_SelectAppToShare();
                        }
                        else if (mContentOnlyWindow != null)
                        {
                            ((ContentOnlyViewModel)mContentOnlyWindow.DataContext).ShareAppSelectedItem = new AppInfoManagedWrapped() { category = 0 };
                            ((ContentOnlyViewModel)mContentOnlyWindow.DataContext).Action_SelectAppToShare();
                        }
                    }
                }
                else
                {
                    GalvelioServiceFactory.getGalvelioService().dualStreamStop(CallIndex, DualStreamModeManaged.DSA_HOST_StManaged, DualStreamTypeManaged.SHARES_CONTENT);
                }
            }));
        }

        /// <summary>
        /// Window presence is checked on the calling thread, and the call-session update uses ?.
        /// because the window may close before the queued action runs; both windows can receive the
        /// same caption.
        /// </summary>
        public void onAccessServerCaptionNotify(CaptionNotify caption)
        {
            log.Info(string.Format("onAccessServerCaptionNotify  content:{0}", caption.content));
            if (mCallSessionWindow != null)
            {
                AppUtils.RunOnUIThread(() =>
                {
                    mCallSessionWindow?.OnCaptionNotify(caption);
                });
            }

            if (mContentOnlyWindow != null)
            {
                AppUtils.RunOnUIThread(() =>
                {
                    ViewModelLocator.Instance.ContentRecvVM.OnCaptionNotify(caption);
                });
            }
        }

        public void onAccessServerInDRCNotify(InDRCNotify inDRC)
        {
            log.Info("onAccessServerInDRCNotify ");

            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                // The gain is applied on the UI thread.
                GalvelioServiceFactory.getGalvelioService().setAudioInDRCParam(inDRC.gain);
            }));
        }

        /// <summary>
        /// Stores the payload, then stops or starts the vote in the view model of each open call
        /// window, depending on votesig.stop.
        /// </summary>
        public void onAccessServerVoteSignature(ConfMgmtVoteSignature votesig)
        {
            log.Info("onAccessServerVoteSignature : " + JsonUtil.toJson(votesig));
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                VoteSig = votesig;
                if (votesig.stop)
                {
                    if (mCallSessionWindow != null)
                    {
                        ViewModelLocator.Instance.CallSessionVM.StopVote(VoteSig);
                    }
                    if (mContentOnlyWindow != null)
                    {
                        ViewModelLocator.Instance.ContentRecvVM.StopVote(VoteSig);
                    }
                }
                else
                {
                    if (mCallSessionWindow != null)
                    {
                        ViewModelLocator.Instance.CallSessionVM.StartVote(votesig);
                    }
                    if (mContentOnlyWindow != null)
                    {
                        ViewModelLocator.Instance.ContentRecvVM.StartVote(VoteSig);
                    }
                }
            });
        }

        /// <summary>
        /// Stores the user, then forwards it to the view model of each open call window.
        /// </summary>
        public void onAccessServerVoteSignatureUser(ConfMgmtVoteSignatureUser user)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                VoteUser = user;
                if (mCallSessionWindow != null)
                {
                    ViewModelLocator.Instance.CallSessionVM.VoteSignatureUser(user);
                }
                if (mContentOnlyWindow != null)
                {
                    ViewModelLocator.Instance.ContentRecvVM.VoteSignatureUser(user);
                }
            });
        }

        /// <summary>
        /// Stores the published answer, then forwards it to the view model of each open call
        /// window.
        /// </summary>
        public void onAccessServerAnswerPublish(ConfMgmtAnswerPublish result)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                AnswerPublish = result;
                if (mCallSessionWindow != null)
                {
                    ViewModelLocator.Instance.CallSessionVM.AnswerPublish(result);
                }
                if (mContentOnlyWindow != null)
                {
                    ViewModelLocator.Instance.ContentRecvVM.AnswerPublish(result);
                }
            });
        }

        public void onAccessServerPortExpireNotify()
        {
        }

        public void onAccessServerDeltaTimeNotify(long deltaTime)
        {
            log.Info("onAccessServerDeltaTimeNotify deltaTime:" + deltaTime);
            // Shifts the stored password expiry by the server's time delta; for example, expiry
            // 1,000,000 and delta 5,000 give 1,005,000. The profile is assigned back through
            // UserProfile rather than through the field.
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                //毫秒数
                //每次同步时差，用原来的到期时间+时差。（服务器增减服务器时间导致）
                UserProfile tempUserProfile = new UserProfile();
                tempUserProfile = mUserProfile;
                tempUserProfile.passwordExpireTime += deltaTime;
                UserProfile = tempUserProfile;

                log.Info(string.Format("onAccessServerDeltaTimeNotify PasswordEnhancementMode:{0}, PasswordExpiredDays: {1}",
                    PasswordEnhancementMode, DataManager.GetInstance().PasswordExpiredDays));
                // The countdown window opens only in password-enhancement mode with 1 to 15 days
                // left; 0 or 16 days opens nothing.
                if (PasswordEnhancementMode
                    && DataManager.GetInstance().PasswordExpiredDays <= 15
                    && DataManager.GetInstance().PasswordExpiredDays > 0)
                {
                    OpenPasswordExpiredCountDownWindow();
                }
            }));
        }

        //处理话权释放的通知
        public void onAccessServerHandDownNotify()
        {
            log.Info("onAccessServerHandDownNotify ");
            // Only an open call-session window lowers the hand; otherwise the notice is dropped.
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                //不属于全局范围的命令处理
                if (mCallSessionWindow != null)
                    //放弃发言
                    ViewModelLocator.Instance.CallSessionVM.Action_HandsDownCmd();
            }));
        }
    }
}
