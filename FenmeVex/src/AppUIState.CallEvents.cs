/*
 * Coordinates a video-call client's calls and content sharing on top of a native SDK service.
 * Outgoing calls, answers and rejects go to the service and are each recorded as call history. SDK
 * callbacks can arrive on any thread, so most handlers log first and then hop onto the UI thread
 * through mAppDispatcher.BeginInvoke before touching windows or view models. Incoming calls take
 * the path onCallInvitation or onConfCall, then onCallInvitation_priv, which rejects, answers, or
 * stores DataManager's IncomingCallSession and requests URL info. State shared across handlers
 * includes the getIntance() singleton, DataManager's active and incoming sessions, the window
 * fields and mSoftCallInvitation.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Microsoft.Win32;
using FenmeVex.Locator;
using FenmeVex.View;
using FenmeVex.ViewModel;
using VellaLix.Service;
using VellaLix.Service.Types;
using VellaLix.Module.RestAPI;
using VellaLix.Module.WebSocket;

using VellaLix.Utils.Common;
using WinXYSDK;
using VellaLix.Module.DataCenter;

namespace FenmeVex
{
    internal partial class AppUIState : VellaLix.Service.IGalvelioServiceObserver, WinXYSDK.INativeMediaCallbacks, VellaLix.Module.Log.ILogUploaderCallbacks, VellaLix.Module.RestAPI.IRestAPICallBacks, VellaLix.Module.DataCenter.IDatabaseMgrCallbacks, VellaLix.Module.WebSocket.IAccessMgrCallbacks, WinXYSDK.IWinXYSDKCallbacks, VellaLix.Module.WebSocket.IWhiteboardMgrCallbacks, VellaLix.Module.WebSocket.IAnnotationMgrCallbacks, WinXYSDK.IWinNetToolCallbacks
    {
        /// <summary>
        /// Decides whether a requested share can start now. It returns true when there is no call,
        /// or when nothing conflicting is being shared; for example, requesting Screen while Screen
        /// runs in the same mode falls through to true. Otherwise it stops the current share,
        /// records the pending request in IsNeedRestartTag and returns false, so the caller must
        /// not start playing yet.
        /// </summary>
        public bool PrePlayDualStream(UIDualStreamSharingType type, DualStreamModeManaged mode = DualStreamModeManaged.DUAL_STREAM_MODE_BOTH)
	    {
            //不在会议中直接返回true，开始内容共享
            if (getIntance().CallIndex == -1)
            {
                return true;
            }

            // Screen or app requested. A running screen or app share conflicts only when its
            // DualStreamMode differs from the requested mode; camera and media shares always
            // conflict.
            if (type == UIDualStreamSharingType.App || type == UIDualStreamSharingType.Screen)
            {
                if ((getIntance().UIDualStreamSharingType == UIDualStreamSharingType.Screen
                    || getIntance().UIDualStreamSharingType == UIDualStreamSharingType.App) && getIntance().DualStreamMode != mode)
                {
                    // A value of 1 marks that a screen or app share is waiting for the old stream
                    // to stop.
                    IsNeedRestartTag = 1;
                    VellaLix.Service.GalvelioServiceFactory.getGalvelioService().dualStreamStop(getIntance().CallIndex, getIntance().DualStreamMode, DualStreamTypeManaged.DUAL_STREAM_TYPE_SCREENCAPTURE);
                    return false;
                }
                else if (getIntance().UIDualStreamSharingType == UIDualStreamSharingType.Camera)
                {
                    // Closing the camera share window takes the place of a direct dualStreamStop
                    // call on this path.
                    IsNeedRestartTag = 1;
                    //关闭摄像头共享窗口
                    getIntance().CloseShareCameraWindow();
                    return false;
                }
                else if (getIntance().UIDualStreamSharingType == UIDualStreamSharingType.MediaLocal || getIntance().UIDualStreamSharingType == UIDualStreamSharingType.MediaUrl)
                {
                    IsNeedRestartTag = 1;
                    //关闭共享媒体窗口 
                    getIntance().CloseShareMediaWindow();
                    return false;
                }
            }
            else if (type == UIDualStreamSharingType.Camera)
            {
                // Camera requested. Screen capture is stopped before the screen-capture dual
                // stream, so no frames are produced for a stream that is being torn down.
                if (getIntance().UIDualStreamSharingType == UIDualStreamSharingType.App 
                    || getIntance().UIDualStreamSharingType == UIDualStreamSharingType.Screen)
                {
                    // A value of 2 marks that a camera share is waiting.
                    IsNeedRestartTag = 2;
                    VellaLix.Service.GalvelioServiceFactory.getGalvelioService().stopScreenCapture();
                    VellaLix.Service.GalvelioServiceFactory.getGalvelioService().dualStreamStop(getIntance().CallIndex, getIntance().DualStreamMode, DualStreamTypeManaged.DUAL_STREAM_TYPE_SCREENCAPTURE);
                    return false;
                }
                else if (getIntance().UIDualStreamSharingType == UIDualStreamSharingType.MediaLocal || getIntance().UIDualStreamSharingType == UIDualStreamSharingType.MediaUrl)
                {
                    IsNeedRestartTag = 2;
                    //关闭共享媒体窗口
                    getIntance().CloseShareMediaWindow();
                    // The media share is closed both at window level and as a
                    // DUAL_STREAM_TYPE_MEDIA stream.
                    VellaLix.Service.GalvelioServiceFactory.getGalvelioService().dualStreamStop(getIntance().CallIndex, getIntance().DualStreamMode, DualStreamTypeManaged.DUAL_STREAM_TYPE_MEDIA);

                    return false;
                }               
            }
            else if (type == UIDualStreamSharingType.MediaLocal || type == UIDualStreamSharingType.MediaUrl)
            {
                //关闭内容共享
                if (getIntance().UIDualStreamSharingType == UIDualStreamSharingType.App
                    || getIntance().UIDualStreamSharingType == UIDualStreamSharingType.Screen)
                {
                    //立马播放共享媒体的话，SDK可能还没处理完应用/桌面共享的指令，导致SDK底层状态不对
                    VellaLix.Service.GalvelioServiceFactory.getGalvelioService().stopScreenCapture();
                    // A value of -1 marks that a media share is waiting behind a screen or app
                    // share.
                    IsNeedRestartTag = -1;
                    VellaLix.Service.GalvelioServiceFactory.getGalvelioService().dualStreamStop(getIntance().CallIndex, getIntance().DualStreamMode, DualStreamTypeManaged.DUAL_STREAM_TYPE_SCREENCAPTURE);

                    return false;
                }
                else if (getIntance().UIDualStreamSharingType == UIDualStreamSharingType.Camera)
                {
                    //关闭摄像头共享窗口
                    getIntance().CloseShareCameraWindow();
                    // From camera to media only the stream is stopped; IsNeedRestartTag keeps
                    // whatever value it already had on this path.
                    VellaLix.Service.GalvelioServiceFactory.getGalvelioService().dualStreamStop(getIntance().CallIndex, getIntance().DualStreamMode, DualStreamTypeManaged.kLocalCameraAndLocalRecv);

                    return false;
                }
            }
            // Reached when the current share does not conflict, e.g. Camera requested while Camera
            // is shared, or Media while Media is shared.
            return true;
        }
        /// <summary>
        /// The statistics window is created on first use and the same instance is shown on later
        /// calls.
        /// </summary>
        public void ShowStatisticsWindow()
        {
            if (mStatistics == null)
            {
                mStatistics = new WindowStatistics();
            }
            mStatistics.Show();
        }

        /// <summary>
        /// Places an outgoing call. In GalvelioLive mode with LiveAction "start", an empty liveId
        /// aborts before any call, ring or history entry.
        /// </summary>
        public void MakeCall(string url, CallModeManaged callMode, string append, string liveId, string hideId = "", string associatedEntity = "", string password = "")
        {
            if (CallSessionMode == UICallSessionMode.GalvelioLive && LiveAction.Equals("start") && liveId == string.Empty)
            {
                log.Info("GalvelioLive liveId is null");
                return;
            }

            // Clearing the flag lets later handlers tell this outgoing call apart from the
            // invitations that set it to true.
            IsIncomingCall = false;
            // The append payload is a small JSON object carrying the user's cell phone as
            // caller_number, built by string concatenation.
            string str = "{\"caller_number\":\"" + mUserProfile.cellPhone + "\"}";
            // Aliases of the resolved call URL are joined only for the log line; the array itself
            // goes into callee_uri_alias below.
            string remoteAliasUri = (DataManager.GetInstance().CallUrlInfo == null) ? ""
                : string.Join(",", DataManager.GetInstance().CallUrlInfo.alias);
            log.Info("startCall, url: " + url + ", callMode:" + callMode.ToString() 
                + ", append:" + append + ", liveId:" + liveId + ", remoteAliasUri: " + remoteAliasUri);
            MakeCallInfo m = new MakeCallInfo();
            if (string.IsNullOrEmpty(password))
            {
                m.callee_uri = url;
            }
            else
            {
                // The password is spliced in before the host with "**". For example, "room@host"
                // with password "42" becomes "room**42@host". A URL with no '@', or more than one,
                // has "**42" appended at the end.
                string[] ss = url.Split('@');
                if (ss.Length == 2)
                {
                    m.callee_uri = ss[0] + "**" + password + "@" + ss[1];
                }
                else
                {
                    m.callee_uri = url + "**" + password;
                }
            }
            m.call_mode = (int)callMode;
            m.append = str;
            m.live_id = liveId;
            m.hide_id = hideId;
            m.associated_entity = associatedEntity;
            // An empty array is sent when no call URL info has been resolved, so the field is
            // never null.
            m.callee_uri_alias = (DataManager.GetInstance().CallUrlInfo == null) ? new string[]{}
                : DataManager.GetInstance().CallUrlInfo.alias;
            VellaLix.Service.GalvelioServiceFactory.getGalvelioService().startCall(m);
            // The ring starts right after the call request is issued; onCallReplace is one of the
            // places that stops it.
            StartPlayRing();

            // History type 0 is used for outgoing calls, 1 for answered calls and 2 for rejected
            // ones.
            CallHistory hist = new CallHistory();
            hist.callType = 0;
            hist.callUrl = url;
            VellaLix.Service.GalvelioServiceFactory.getGalvelioService().RestSetCallHistory2Server(hist);
        }
        /// <summary>
        /// Accepts an incoming session. When only the content-only window is open, its call is
        /// ended first so the two calls do not overlap.
        /// </summary>
        public void AnswerCall(CallSession callSession)
        {
            if (mCallSessionWindow == null && mContentOnlyWindow != null)
            {
                ((ContentOnlyViewModel)mContentOnlyWindow.DataContext).endCall();
            }

            // replace is true whenever an active call already exists, so the service is told to
            // swap the new call in for the current one.
            bool replace = false;
            CallSession activeCallSession = DataManager.GetInstance().ActiveCallSession;
            // Any open whiteboard is closed before the call is accepted.
            CloseWhiteboardWindow();

            if (activeCallSession != null)
            {
                replace = true;
            }
            // The call-session view model is notified before the accept request goes out.
            ViewModelLocator.Instance.CallSessionVM.onIncommingCall();
            AcceptCallInfo m = new AcceptCallInfo();
            m.call_index = callSession.mCallIndex;
            // Incoming calls are always accepted with call_mode 0, whatever mode the caller used.
            m.call_mode = 0;
            m.callee_uri = callSession.mCallInfoManaged.remoteURI;
            m.replace = replace;
            VellaLix.Service.GalvelioServiceFactory.getGalvelioService().acceptCall(m);
         
            CallHistory hist = new CallHistory();
            hist.callType = 1;
            hist.callUrl = callSession.mCallInfoManaged.remoteURI;
            VellaLix.Service.GalvelioServiceFactory.getGalvelioService().RestSetCallHistory2Server(hist);

        }
        /// <summary>
        /// Hangs up with the reason "reject call". The call-session view model is told only when
        /// the client is in a video call with its window open.
        /// </summary>
        public void RejectCall(int callIndex, string callUrl)
        {
            VellaLix.Service.GalvelioServiceFactory.getGalvelioService().hangup(callIndex, "reject call");
            if (getIntance().ClientWindowStat == ClientWindowState.InVideoCall && CallSessionWindow != null)
            {
                ViewModelLocator.Instance.CallSessionVM.onIncommingCallReject();
            }

            // A history entry is written only for a non-empty URL.
            if (callUrl != string.Empty && callUrl.Length > 0)
            {
                CallHistory hist = new CallHistory();
                hist.callType = 2;
                hist.callUrl = callUrl;
                VellaLix.Service.GalvelioServiceFactory.getGalvelioService().RestSetCallHistory2Server(hist);
            }
        }
        /// <summary>
        /// Affects only screen and app sharing; camera and media shares keep sending.
        /// </summary>
        public void PauseContentShareSending()
        {
            if (UIDualStreamSharingType == UIDualStreamSharingType.Screen || UIDualStreamSharingType == UIDualStreamSharingType.App)
            {
                VellaLix.Service.GalvelioServiceFactory.getGalvelioService().stopScreenCapture();
            }
        }

        /// <summary>
        /// The counterpart of PauseContentShareSending, restarting screen capture only for screen
        /// or app sharing.
        /// </summary>
        public void StartContentShareSending()
        {
            if (UIDualStreamSharingType == UIDualStreamSharingType.Screen || UIDualStreamSharingType == UIDualStreamSharingType.App)
            {
                VellaLix.Service.GalvelioServiceFactory.getGalvelioService().startScreenCapture();
            }
        }
        /// <summary>
        /// Stopping a share also closes the whiteboard. If the whiteboard was opened by someone
        /// else, the user must confirm with OK; any other answer leaves the share running.
        /// </summary>
        public void StopShare()
        {
            if (getIntance().mWhiteboardWindow != null)
            {
                if (!getIntance().WhiteboardOpenBySelf)
                {
                    string title = getIntance().GetStringFromResource("WHITE_BOARD_CLOSE_TITLE");
                    string text = getIntance().GetStringFromResource("WHITE_BOARD_CLOSE_PROMPT");
                    MessageBoxResult msgbox = CustomMessageBox.Show(title, text, getIntance().mWhiteboardWindow);
                    if (msgbox != MessageBoxResult.OK)
                    {
                        return;
                    }
                }      
            }
            getIntance().CloseContentSendWindow();
        }
        /// <summary>
        /// Turns an SDK call exception into a synthetic CALL_STATE_FAILED state update, so it
        /// follows the normal failure path in onCallStateUpdated.
        /// </summary>
        public void onCallException(WinXYSDK.CallExceptionInfoManaged info)
        {
            log.Info("onCallException, callIndex: " + info.callIndex + ", exception:" + info.exception);

            mAppDispatcher.BeginInvoke(new Action(() =>
           {
               // Without a call window the exception is surfaced only for anonymous logins;
               // otherwise it is only logged.
               if (mCallSessionWindow != null)
               {
                   WinXYSDK.CallStateChangedInfoManaged callState = new CallStateChangedInfoManaged();
                   callState.callIndex = info.callIndex;
                   callState.state = CallStateManaged.CALL_STATE_FAILED;
                   callState.reason = info.exception;
                   this.onCallStateUpdated(callState);
               }
               else if (mAnonymousLogin)
               {
                   SetAnonymousCallErrorHint(false);
               }
           }));
        }
        /// <summary>
        /// Wraps the invitation in a non-conference CallSession on the UI thread before deciding
        /// what to do with it.
        /// </summary>
        public void onCallInvitation(WinXYSDK.IncomingCallInfoManaged info)
        {
            log.Info("onCallInvitation callIndex: " + info.callIndex + ",remote name: " + info.callInfo.remoteName + ",remote url: " + info.callInfo.remoteURI
                + ", peer type: " + info.callInfo.peerType);

            mAppDispatcher.BeginInvoke(new Action(() =>
             {
                 CallSession callSession = new CallSession(info.callInfo, info.callIndex);
                 callSession.mIsConfCall = false;
                 IsIncomingCall = true;
                 // A remote URI containing "SOFT" or "DESK" sets mSoftCallInvitation.
                 // onCallReplace later reads this one-shot flag and clears it, and while doing so
                 // hides the meeting-management button.
                 if (info.callInfo.remoteURI.Contains("SOFT") || info.callInfo.remoteURI.Contains("DESK"))
                 {
                     mSoftCallInvitation = true;
                 }
                 onCallInvitation_priv(callSession);
            }));
        }
        /// <summary>
        /// The same as onCallInvitation, except the session is marked as a conference call and the
        /// SOFT/DESK check is skipped.
        /// </summary>
        public void onConfCall(WinXYSDK.IncomingCallInfoManaged info)
        {
            log.Info("onConfCall callIndex: " + info.callIndex + ",remote name: " + info.callInfo.remoteName + ",remote url: " + info.callInfo.remoteURI
               + ", peer type: " + info.callInfo.peerType);
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                CallSession callSession = new CallSession(info.callInfo, info.callIndex);
                callSession.mIsConfCall = true;
                IsIncomingCall = true;
                onCallInvitation_priv(callSession);
            }));
        }
        /// <summary>
        /// Applies the incoming-call policy in order. While another call is active, do-not-disturb
        /// or content-only mode rejects, and otherwise auto-answer accepts as a replacement.
        /// Without an active call, auto-answer accepts, an already pending invitation window causes
        /// a reject, and otherwise the call is staged for the UI.
        /// </summary>
        private void onCallInvitation_priv(CallSession callSession)
        {
            if (DataManager.GetInstance().ActiveCallSession != null)
            {
                if (DataManager.GetInstance().ClientConfigs.enableNotDisturbIncall || CallType == UIDialType.ContentOnly)
                {
                    log.Warn("onCallInvitation, Do not Disturb Incall, pc client reject call.");
                    RejectCall(callSession.mCallIndex, callSession.mCallInfoManaged.remoteURI);
                    return;
                }
                else if (DataManager.GetInstance().ClientConfigs.enableAutoAnswer)
                {
                    AnswerCall(callSession);
                    return;
                }
            }
            // With an active call this check can only be reached when auto-answer is off, so in
            // practice it applies to the no-active-call case.
            if (DataManager.GetInstance().ClientConfigs.enableAutoAnswer)
            {
                AnswerCall(callSession);
            }
            else if (mIncomingCallWindow != null)
            {
                // Only one unanswered invitation is shown at a time; a second one is rejected and
                // recorded as type 2 history.
                log.Warn("onCallInvitation, have an unhandled call, pc client reject call.");
                RejectCall(callSession.mCallIndex, callSession.mCallInfoManaged.remoteURI);
            }
            else
            {
                CallType = UIDialType.AudioVideo;
                IsScheduledMeeetingControl = false;
                // When an active call exists its session mode is kept; otherwise the incoming call
                // is treated as a plain call.
                CallSessionMode = DataManager.GetInstance().ActiveCallSession == null ? UICallSessionMode.CallOnly : CallSessionMode;
                // The staged session is what the URL-info result handler works with when it
                // continues the invitation flow.
                DataManager.GetInstance().IncomingCallSession = callSession;
                // For H323 peers the REST lookup is skipped: onRestCallUrlInfo is called directly
                // with null info and NoError.
                if(callSession.mCallInfoManaged.remoteDeviceType == "H323")
                {
                    this.onRestCallUrlInfo(CallInfoType.INCOMING, null, RestAPIResults.NoError);
                }
                else
                {
                    string vcNumber = callSession.mCallInfoManaged.remoteURI;
                    // URI parameters are dropped before the lookup, e.g. "1001;transport=tcp"
                    // becomes "1001". A URI without ';' is used as is.
                    if (!(callSession.mCallInfoManaged.remoteURI.IndexOf(";") == -1))
                    {
                        vcNumber = callSession.mCallInfoManaged.remoteURI.Substring(0, callSession.mCallInfoManaged.remoteURI.IndexOf(";"));
                    }
                    // The false argument distinguishes this lookup from the one in onCallReplace,
                    // which passes true.
                    VellaLix.Service.GalvelioServiceFactory.getGalvelioService().restGetIncomingCallUrlInfo(vcNumber, false);
                }
            }
        }
        /// <summary>
        /// Only logged; conferee state has no other effect here.
        /// </summary>
        public void onConfereeStateChanged(WinXYSDK.ConfereeStateInfoManaged info)
        {
            log.Info("onConfereeStateChanged callIndex:" + info.callIndex);
        }
        public void onVideoInputException(WinXYSDK.VideoExceptionInfoManaged info)
        {
            log.Info("onVideoInputException ");
            mAppDispatcher.BeginInvoke(new Action(() =>
              {
                  onVideoInputException_priv(info);
              }));
        }
        /// <summary>
        /// Acts only while the source is in exception; recovery notices with inException false are
        /// ignored.
        /// </summary>
        private void onVideoInputException_priv(WinXYSDK.VideoExceptionInfoManaged info)
        {
            if (info.inException)
            {
                if (info.dataSource == MediaSourceManaged.VIDEO_SOURCE_CAM)
                {
                    // The main camera is restarted, stop then start, only during a video call;
                    // outside a call the exception on CAMERA1 is dropped without a warning.
                    if (ClientWindowStat == ClientWindowState.InVideoCall)
                    {
                        VellaLix.Service.GalvelioServiceFactory.getGalvelioService().StopCamera(VideoCaptureOrdinalManaged.CAMERA1);
                        VellaLix.Service.GalvelioServiceFactory.getGalvelioService().StartCamera(VideoCaptureOrdinalManaged.CAMERA1);
                    }
                }
                else if (info.dataSource == MediaSourceManaged.VIDEO_SOURCE_CAM_SHARE && UIDualStreamSharingType == UIDualStreamSharingType.Camera)
                {
                    // The shared camera uses the SENDEX ordinal and is restarted only while a
                    // camera share is active.
                    VellaLix.Service.GalvelioServiceFactory.getGalvelioService().StopCamera(VideoCaptureOrdinalManaged.VIDEOCAPTUREORDINAL_SENDEX);
                    VellaLix.Service.GalvelioServiceFactory.getGalvelioService().StartCamera(VideoCaptureOrdinalManaged.VIDEOCAPTUREORDINAL_SENDEX);
                }
                else
                {
                    log.Warn("dataSource is invaild, dataSource:" + info.dataSource);
                }
            }
        }
        /// <summary>
        /// Recording, IM, recording-notification and call-event callbacks are forwarded to the call
        /// window only; if it is closed by the time the dispatch runs, the event is dropped.
        /// </summary>
        public void onRecordingStateChanged(WinXYSDK.RecordStateChangedManaged info)
        {
            log.Info("onRecordingStateChanged ");
            mAppDispatcher.BeginInvoke(new Action(() =>
             {
                 if (mCallSessionWindow != null) mCallSessionWindow.onRecordingStateChanged(info);
             }));
        }
        public void onIMNotification(WinXYSDK.IMNotificationManaged info)
        {
            log.Info("onIMNotification ");
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mCallSessionWindow != null) mCallSessionWindow.onIMNotification(info);
            }));
        }
        public void onRecordingStateNotification(WinXYSDK.RecordStateNotifyManaged info)
        {
            log.Info("onRecordingStateNotification ");
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mCallSessionWindow != null) mCallSessionWindow.onRecordingStateNotification(info);
            }));
        }
        public void onCallEventReport(WinXYSDK.CallEventReportInfoManaged info)
        {
            log.Info(string.Format("onCallEventReport callEventType:{0},callIndex: {1} ,eventContent: {2}", info.callEventType, info.callIndex, info.eventContent));
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mCallSessionWindow != null) mCallSessionWindow.onCallEventReport(info);
            }));
        }
        /// <summary>
        /// Applies a call transfer to the existing active session in place rather than creating a
        /// new session.
        /// </summary>
        public void onCallReplace(WinXYSDK.CallReplaceInfoManaged info)
        {
            log.Info(string.Format("onCallReplace newRemoteUri: {0},callIndex: {1}, callMode: {2}", info.newRemoteUri, info.callIndex, info.callMode));
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                // The ring started by MakeCall is stopped because the transferred call is already
                // connected.
                StopPlayRing();
                CallSession activeCallSession = DataManager.GetInstance().ActiveCallSession;
                if (activeCallSession != null)
                {
                    // Both the session's index and CallIndex below take info.oldCallIndex, so the
                    // rest of the client keeps the index it already knows.
                    activeCallSession.mCallIndex = info.oldCallIndex;
                    if (activeCallSession.mCallInfoManaged != null)
                    {
                        activeCallSession.mCallInfoManaged.callMode = info.callMode;
                        activeCallSession.mCallInfoManaged.remoteURI = info.newRemoteUri;
                        activeCallSession.mCallInfoManaged.vcNumber=info.vcNmuber;
                        activeCallSession.mCallInfoManaged.meetingId=info.newMeetingId;

                    }
                    else
                    {
                        log.Error("onCallReplace, mCallInfoManaged of active call is null.");
                    }
                    // The soft/desk flag set by onCallInvitation is consumed once here. The
                    // meeting-management button is swapped for its forbidden variant, the device
                    // type is reset to unknown and the record button's visibility is recomputed.
                    if (mSoftCallInvitation)
                    {
                        mSoftCallInvitation = false;
                        ViewModelLocator.Instance.CallSessionVM.MeetingMgrBtnVisible = System.Windows.Visibility.Collapsed;
                        ViewModelLocator.Instance.CallSessionVM.MeetingMgrForbiddenBtn = System.Windows.Visibility.Visible;
                        ViewModelLocator.Instance.CallSessionVM.DeviceType =  EDeviceType.EDTUnknown;
                        ViewModelLocator.Instance.CallSessionVM.AdjustRecordBtnVisibility();
                    }
                    CallIndex=info.oldCallIndex;
                    DataManager.GetInstance().ActiveCallSession = activeCallSession;
                    // call transfer, reset CallSessionMode
                    getIntance().CallSessionMode = UICallSessionMode.CallOnly;
                    // The URL info is looked up by VC number when one is given, and otherwise by
                    // the new remote URI with the flag set to true.
                    if (info.vcNmuber != null && info.vcNmuber != string.Empty && info.vcNmuber.Length > 0)
                        VellaLix.Service.GalvelioServiceFactory.getGalvelioService().restGetCallUrlInfo(info.vcNmuber);
                    else
                        VellaLix.Service.GalvelioServiceFactory.getGalvelioService().restGetIncomingCallUrlInfo(info.newRemoteUri, true);
                    if (mCallSessionWindow != null)
                    {
                        // A minimized call window is restored so the user sees the transferred
                        // call.
                        if (mCallSessionWindow.WindowState == WindowState.Minimized)
                        {
                            ViewModelLocator.Instance.CallSessionVM.WindowState = WindowState.Normal;
                        }
                    }
                }
                else
                {
                    log.Error("onCallReplace, can not find active call.");
                }           
            }));
        }
        /// <summary>
        /// Conference-management changes go to both the call window and the content-only window
        /// when each is open.
        /// </summary>
        public void onConfMgmtStateChanged(WinXYSDK.ConfMgmtInfoManaged info)
        {
            log.Info("onConfMgmtStateChanged ");
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mCallSessionWindow != null) mCallSessionWindow.onConfMgmtStateChanged(info);
                if (mContentOnlyWindow != null) mContentOnlyWindow.onConfMgmtStateChanged(info);
            }));
        }
        /// <summary>
        /// Handles device hot-plug events. Plain state changes are ignored entirely. A change of
        /// default device is applied first, and the event then goes on to the main and settings
        /// windows.
        /// </summary>
        public void onMediaDeviceChanged(WinXYSDK.MediaDevEventParamManaged evtParam)
        {
            MediaDevTypeManaged type = evtParam.devType;
            MediaDevEventManaged evt = evtParam.devEvent;
            log.Info(string.Format("onMediaDeviceChanged type: {0}, evt: {1}", type.ToString(), evt.ToString()));
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (evtParam.devEvent == MediaDevEventManaged.MEDIADEVICE_STATE_CHANGED)
                        return;
                    if (evtParam.devEvent == MediaDevEventManaged.MEDIADEVICE_DEFAULT_CHANGED)
                    {
                        DefaultDeviceChangedIncall(evtParam);
                    }
                    // When a camera is added during a call, the first listed device whose link
                    // differs from the current videoInID is chosen. With devices [A, B] and
                    // current A, B is picked; with current B, A is picked. If only the current
                    // device is listed, the setting stays the same.
                    if (mCallSessionWindow != null && evtParam.devEvent == MediaDevEventManaged.MEDIADEVICE_ADDED && evtParam.devType == MediaDevTypeManaged.VIDEO_CAPTURE)
                    {
                            MediaDevInfoManaged[] vidCaptrueDeviceList = VellaLix.Service.GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.VIDEO_CAPTURE);
                            ChooseDevParamManaged chooseDev = new ChooseDevParamManaged();
                            if (vidCaptrueDeviceList == null || vidCaptrueDeviceList.Length == 0)
                            {
                                log.Info("DefaultDeviceChangedIncall vidCaptrueDeviceList is null");
                                // Returning here also skips forwarding the event to the main and
                                // settings windows.
                                return;
                            }
                            foreach (MediaDevInfoManaged item in vidCaptrueDeviceList)
                            {
                                if (AppSettingsInfo.videoInID!= item.symbolicLink)
                                {
                                    AppSettingsInfo.videoInID = item.symbolicLink;
                                    break;
                                }
                             }
                            chooseDev.devType = MediaDevTypeManaged.VIDEO_CAPTURE;
                            chooseDev.symbolicLink = AppSettingsInfo.videoInID;
                            chooseDev.vidCapOrdinal = VideoCaptureOrdinalManaged.CAMERA1;
                            VellaLix.Service.GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(chooseDev);

                            // The camera is started only when the user has not muted video, so
                            // switching devices does not unmute video.
                            if (!((CallSessionViewModel)mCallSessionWindow.DataContext).VideoMuteState)
                            {
                                VellaLix.Service.GalvelioServiceFactory.getGalvelioService().StartCamera(chooseDev.vidCapOrdinal);
                            }
                            log.Info(" call ChooseMediaDev when onMediaDeviceChanged");
                    }else if (mCallSessionWindow != null && evtParam.devEvent == MediaDevEventManaged.REMOVED 
                        && evtParam.devType == MediaDevTypeManaged.VIDEO_CAPTURE)
                    {
                        // When a camera is removed during a call, capture falls back to the first
                        // remaining device, whichever it is.
                        MediaDevInfoManaged[] vidCaptrueDeviceList = VellaLix.Service.GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.VIDEO_CAPTURE);
                        ChooseDevParamManaged chooseDev = new ChooseDevParamManaged();
                        if (vidCaptrueDeviceList == null || vidCaptrueDeviceList.Length == 0)
                        {
                            // With no camera left, nothing is chosen and the event is not
                            // forwarded to other windows.
                            return;
                        }
                        AppSettingsInfo.videoInID = vidCaptrueDeviceList.First().symbolicLink;
                        chooseDev.devType = MediaDevTypeManaged.VIDEO_CAPTURE;
                        chooseDev.symbolicLink = AppSettingsInfo.videoInID;
                        chooseDev.vidCapOrdinal = VideoCaptureOrdinalManaged.CAMERA1;
                        VellaLix.Service.GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(chooseDev);

                        if (!((CallSessionViewModel)mCallSessionWindow.DataContext).VideoMuteState)
                        {
                            VellaLix.Service.GalvelioServiceFactory.getGalvelioService().StartCamera(chooseDev.vidCapOrdinal);
                        }
                    }
                    if (mMainCtlWindow != null) mMainCtlWindow.onMediaDeviceChanged(type, evt);
                    if (mSettingWindow != null) mSettingWindow.onMediaDeviceChanged(type, evt);
                }
                catch (Exception)
                {
                    // The caught exception itself is not logged, only the device type and event.
                    log.Error(string.Format("onMediaDeviceChanged type: {0}, evt: {1}", type.ToString(), evt.ToString()));
                }
            }));
        }
        /// <summary>
        /// Only audio capture and render are handled; a default-device change for any other type
        /// does nothing here.
        /// </summary>
        private void DefaultDeviceChangedIncall(WinXYSDK.MediaDevEventParamManaged evtParam)
        {
            log.Info(string.Format("DefaultDeviceChangedIncall evtParam.devEvent:{0}  evtParam.devType:{1}", evtParam.devEvent, evtParam.devType));
            ChooseDevParamManaged chooseDev = new ChooseDevParamManaged();

            if (evtParam.devType == MediaDevTypeManaged.AUDIO_CAPTURE)
            {
                MediaDevInfoManaged[] audioInDeviceList = VellaLix.Service.GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.AUDIO_CAPTURE);
                // The first device with the communications role becomes the new device. If none
                // has that role, nothing is selected and no notice appears.
                if (audioInDeviceList.Length == 0)
                {
                    log.Info("DefaultDeviceChangedIncall audioInDeviceList is null");
               
                }
                else
                {
                    for (int i = 0; i < audioInDeviceList.Length; i++)
                    {
                        if (audioInDeviceList[i].audioDevInfo.bCommunicationsRole)
                        {
                            AppSettingsInfo.audioInID = audioInDeviceList[i].symbolicLink;
                            chooseDev.devType = MediaDevTypeManaged.AUDIO_CAPTURE;
                            chooseDev.symbolicLink = AppSettingsInfo.audioInID;
                            VellaLix.Service.GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(chooseDev);
                            // The window that hosts the notice is chosen by later checks
                            // overriding earlier ones. With a call window open, it is the call
                            // window, or the meeting manager when the call window is not active.
                            // Without a call window, it is the main window, or the meeting manager
                            // when the main window is not active.
                            Window win = null;
                            if (mCallSessionWindow != null)
                            {
                                win = mCallSessionWindow;
                            }
                            if (mCallSessionWindow != null && mMeetingManagerWindow != null&& !mCallSessionWindow.IsActive)
                            {
                                win = mMeetingManagerWindow;
                            }
                            if (mCallSessionWindow == null && mMainCtlWindow != null)
                            {
                                win = mMainCtlWindow;
                            }
                            if (mCallSessionWindow == null && mMainCtlWindow != null && mMeetingManagerWindow != null && !mMainCtlWindow.IsActive)
                            {
                                win = mMeetingManagerWindow;
                            }
                            if (win != null)
                            {
                                // The last argument evaluates to 3 * 1000 * 2 = 6000.
                                popupNotify(string.Format("{0}{1}", (string)System.Windows.Application.Current.FindResource("audioInDefaultDevHasChanged"), audioInDeviceList[i].devFriendlyName),
                                             win, 400, 3 * 1000 * 2);
                            }
                            // Stops after the first communications-role device, so only one device
                            // is selected and one notice shown.
                            break;
                        }
                    }
                }
                        
            }
            else if (evtParam.devType == MediaDevTypeManaged.AUDIO_RENDER)
            {
                // Mirrors the capture branch for output devices, storing the choice in audioOutID.
                MediaDevInfoManaged[] audioOutDeviceList = VellaLix.Service.GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.AUDIO_RENDER);
                if (audioOutDeviceList.Length == 0)
                {
                    log.Info("DefaultDeviceChangedIncall audioOutDeviceList is null");
                }
                else
                {
                    for (int i = 0; i < audioOutDeviceList.Length; i++)
                    {
                        if (audioOutDeviceList[i].audioDevInfo.bCommunicationsRole)
                        {
                            AppSettingsInfo.audioOutID = audioOutDeviceList[i].symbolicLink;
                            chooseDev.devType = MediaDevTypeManaged.AUDIO_RENDER;
                            chooseDev.symbolicLink = AppSettingsInfo.audioOutID;
                            VellaLix.Service.GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(chooseDev);
                            Window win = null;
                            if (mCallSessionWindow != null)
                            {
                                win = mCallSessionWindow;
                            }
                            if (mCallSessionWindow != null && mMeetingManagerWindow != null && !mCallSessionWindow.IsActive)
                            {
                                win = mMeetingManagerWindow;
                            }
                            if (mCallSessionWindow == null && mMainCtlWindow != null)
                            {
                                win = mMainCtlWindow;
                            }
                            if (mCallSessionWindow == null && mMainCtlWindow != null && mMeetingManagerWindow != null && !mMainCtlWindow.IsActive)
                            {
                                win = mMeetingManagerWindow;
                            }
                            if (win != null)
                            {
                                popupNotify(string.Format("{0}{1}", (string)System.Windows.Application.Current.FindResource("audioOutDefaultDevHasChanged"), audioOutDeviceList[i].devFriendlyName),
                                             win, 400, 3 * 1000 * 2);
                            }
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Implemented with an empty body; the notification has no effect here.
        /// </summary>
        public void onCameraCardHasContent(bool hasContent)
        {
        }
        /// <summary>
        /// Implemented with an empty body; SDK user responses are ignored.
        /// </summary>
        public void onRestSDKUserResponse(VellaLix.Module.RestAPI.SDKUserResponse resp, VellaLix.Module.RestAPI.RestAPIResults err)
        {
        }
        /// <summary>
        /// Implemented with an empty body; SDK conference responses are ignored.
        /// </summary>
        public void onRestSDKConferenceResponse(VellaLix.Module.RestAPI.SDKConferenceResponse resp, VellaLix.Module.RestAPI.RestAPIResults err)
        {
        }
        /// <summary>
        /// Hold changes are forwarded only when they concern the active session's call index, so
        /// events for other calls are ignored.
        /// </summary>
        public void onHoldMedia(int callIndex, bool onHold)
        {
            log.Info("onHoldMedia:");
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mCallSessionWindow != null && DataManager.GetInstance().ActiveCallSession != null && DataManager.GetInstance().ActiveCallSession.mCallIndex == callIndex)
                {
                    mCallSessionWindow.onHoldMedia(callIndex, onHold);
                }
            }));
        }
        public void onNetworkIndicatorLevel(int level)
        {
            log.Info("onNetworkIndicatorLevel, level: " + level);
            // Only levels 1 to 4 have matching indicator images; any other level is ignored before
            // the UI thread is involved.
            if (level < 1 || level > 4)
            {
                //APP目前有4种网络强弱图片显示 图片分别为【imageNetworkst01】 【imageNetworkst02】 【imageNetworkst03】 【imageNetworkst04】

                return;
            }
            mAppDispatcher.BeginInvoke(new Action(() =>
           {
               // The level selects a resource key, e.g. level 3 gives "imageNetworkst03".
               String imageConfig = "imageNetworkst0" + level.ToString();
               // FindResource throws when the key is missing, and the cast fails if the resource
               // is not a BitmapImage; both cases are logged as a warning instead of propagating.
               try
               {
                   if (mCallSessionWindow != null)
                       ((CallSessionViewModel)mCallSessionWindow.DataContext).NetworkStImg = (System.Windows.Media.Imaging.BitmapImage)Application.Current.FindResource(imageConfig);
               }
               catch (Exception e)
               {
                   log.Warn("onNetworkIndicatorLevel, e: " + e);
               }
           }));
        }
        /// <summary>
        /// The layout change is logged as JSON and then passed to onVideoStreamChanged_priv on the
        /// UI thread.
        /// </summary>
        public void onVideoStreamChanged(WinXYSDK.LayoutChangedInfoManaged info)
        {
            log.Info("onVideoStreamChanged " + JsonUtil.toJson(info));
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                onVideoStreamChanged_priv(info);
            }));
        }
    }
}
