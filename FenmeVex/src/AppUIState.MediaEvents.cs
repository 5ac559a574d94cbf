/*
 * Receives callbacks from the media service, the REST client, the local database, the log
 * uploader, the whiteboard, annotation and network-tool layers, and turns them into changes in the
 * application's windows. Handlers that act usually log on the calling thread, then queue the real
 * work with BeginInvoke on mAppDispatcher, where they check which windows (login, main, call
 * session, content-only, content-send, share-media and others) are open before passing the result
 * on. The largest handler, onDualStreamStateChanged_priv, drives content sharing: it opens screen,
 * media or camera sharing when sending starts, and on other states tears that down or restarts
 * sharing according to IsNeedRestartTag. StartAnnotation and StopAnnotation set
 * mIsAnnotationOpenBySelf, which later annotation state callbacks read. Two helpers at the end
 * find the first default gateway that answers a ping.
 */
using System;
using System.Threading;
using System.IO;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using VellaLix.Module.DataCenter;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using VellaLix.Module.WebSocket;
using VellaLix.Service;
using VellaLix.Service.Types;
using FenmeVex.View;
using FenmeVex.Common;
using FenmeVex.ViewModel;
using WinXYSDK;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Net.NetworkInformation;
using WinForms = System.Windows.Forms;
using FenmeVex.Locator;
using FenmeVex.Controls;

namespace FenmeVex
{
    partial class AppUIState : IGalvelioServiceObserver, INativeMediaCallbacks,
        ILogUploaderCallbacks, IRestAPICallBacks, IDatabaseMgrCallbacks,
        IAccessMgrCallbacks, IWinXYSDKCallbacks, IWhiteboardMgrCallbacks,
        IAnnotationMgrCallbacks, IWinNetToolCallbacks
    {
        /// <summary>
        /// These handlers have empty bodies, so the source, sink, report, detection and stream
        /// events they receive are dropped without even being logged.
        /// </summary>
        public void onVideoSourceReleased(SourceIDInfoManaged info) { }
        public void onAudioSourceRequested(SourceIDInfoManaged info) { }
        public void onAudioSourceReleased(SourceIDInfoManaged info) { }
        public void onAudioSinkRequested(SourceIDInfoManaged info) { }
        public void onAudioSinkReleased(SourceIDInfoManaged info) { }

        public void onCDRReport(CDREventInfoManaged info) { }
        public void onEventReport(EventReportInfoManaged info) { }
        public void onFileReady() { }
        public void onRecordExpired() { }
        public void onFaceDetected() { }
        public void onMotionDetected() { }
        public void onHowlingDetected() { }
        public void onMicClippingDetected() { }
        public void onSetMicVolumeRequest(MicVolumeInfoManaged info) { }
        public void onUploadFile() { }
        public void onEVBiasChange() { }
        public void onEVBiasReset() { }
        public void onVideoStatusChange() { }

        public void onRelayInfoChanged() { }
        public void onMediaException() { }
        public void onDummyKeyFrameRequest() { }
        public void onRestCloudMeetingConfigResult(CloudMeetingRoom config, RestAPIResults result) { }

        public void onExStreamStateChanged(ExStreamStateManaged info) { }
        public void onExStreamVideoReceived(ExStreamVideoInfoManaged info) { }
        public void onExStreamVideoRemoved(ExStreamVideoInfoManaged info) { }
        public void onBroadcastRecv(string info) { }

        public void onInspectionInfoChange(InspectionInfoManaged info)
        {
        }

        /// <summary>
        /// Logs every face box, mirrors the boxes for the flipped local preview, then hands the
        /// parameters to DataManager on the application dispatcher.
        /// </summary>
        public void onAiFaceRecv(AIParamManaged info)
        {
            // The log line is built before mirroring, so it always shows the coordinates as
            // received.
            string info_str = "onAiFaceRecv: " + info.participantId + ", ";
            foreach (WinXYSDK.FacePositionInfo f in info.positionVec)
            {
                info_str += string.Format("{0}, {1}, {2}, {3}, {4}\t",f.faceId,f.left,f.top,f.right,f.bottom);
            }
            log.Info(info_str);

            //mirror screen
            if (AppUIState.getIntance().IsLocalPreviewFlip && (info.participantId==0))
            {
                // The fields are assigned through the loop variable, which compiles only for a
                // reference type, so the objects inside info.positionVec themselves change and
                // UpdateAiParam later sees the mirrored values.
                foreach (FacePositionInfo f in info.positionVec)
                {
                    // Coordinates are on a 0..10000 scale. Example: left 1000, right 3000 gives w
                    // 2000, new right 10000-1000 = 9000, new left 10000-(2000+1000) = 7000, so the
                    // box keeps its width and becomes 7000..9000.
                    int w = f.right - f.left;

                    // right is computed from the old left before left is overwritten; swapping
                    // these two lines would use the new left and give a wrong right edge.
                    f.right = (ushort)(10000 - f.left);
                    f.left = (ushort)(10000 - (w + f.left));
                }
            }
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                DataManager.GetInstance().UpdateAiParam(info);
            }));
        }
       
        /// <summary>
        /// Passes the enterprise contacts result to the main window; if no main window exists when
        /// the queued action runs, the result is discarded.
        /// </summary>
        public void onRestEnterpriseContactsResult(EntContResponse enterpriseContacts, RestAPIResults result)
        {
            log.Info("onEnterpriseContactsResult RestAPIResults: " + result);

            mAppDispatcher.BeginInvoke(new Action(() =>
            {                
                if(mMainCtlWindow!=null)
                    mMainCtlWindow.onEnterContactsEvent(enterpriseContacts, result);
            }));
        }

        /// <summary>
        /// Recording-permission results only reach the call session window; with no session window
        /// open they are dropped.
        /// </summary>
        public void onRestRecordAuthResult(RecordAuthor recordAuthor, RestAPIResults result)
        {
            log.Info("onRecordAuthorResult RestAPIResults: " + result);

            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if(mCallSessionWindow!=null)
                    mCallSessionWindow.onRestRecordAuthResult(recordAuthor, result);
            }));
        }

        public void onRestChargeStorageResult(ChargeStorage chargeStorage, RestAPIResults result)
        {
            log.Info("onChargeStorageResult RestAPIResults: " + result);

            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mCallSessionWindow != null)
                    mCallSessionWindow.onRestChargeStorageResult(chargeStorage, result);
            }));
        }

        /// <summary>
        /// Opens the time error window whatever result is passed in; the result is only logged.
        /// </summary>
        public void onRestLocalTimeError(RestAPIResults result)
        {
            log.Info("onRestLocaeTimeResult RestAPIResults: " + result);

            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                OpenTimeErrorWindow();
            }));
        }

        /// <summary>
        /// Stores the new password only when result is NoError, then notifies whichever of the
        /// login or main window is active, checking the login window first; if neither is active,
        /// no window is told.
        /// </summary>
        public void onRestChangedPasswordResult(String newPass, RestAPIResults result)
        {
            log.Info("onRestChangedPasswordResult RestAPIResults: " + result);
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (result == RestAPIResults.NoError)
                    LoginPassword = newPass;
                
                if (mLoginWindow != null && mLoginWindow.IsActive){
                    mLoginWindow.onRestChangedPasswordResult(result);
                }
                else if (mMainCtlWindow != null && mMainCtlWindow.IsActive)
                {
                    mMainCtlWindow.onRestChangedPasswordResult(result);
                }
            }));
        }

        public void onRestVerifyVerficationCodeResult(RestAPIResults result)
        {
            log.Info("onRestVerifyVerficationCodeResult RestAPIResults: " + result);

            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mLoginWindow != null)
                    mLoginWindow.onRestVerifyVerificationCodeResult(result);
            }));
        }


        /// <summary>
        /// Passes the verification-code request outcome to the login window only.
        /// </summary>
        public void onRestGetVerficationCodeResult(RestAPIResults result)
        {
            log.Info("onVerificationCodeResponse RestAPIResults: " + result);

            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mLoginWindow != null)
                    mLoginWindow.onRestGetVerificationCodeResult(result);
            }));
        }

        public void onRestRegisterResult(RestAPIResults result)
        {
            log.Info("onRestRegisterResult RestAPIResults: " + result);

            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mLoginWindow != null)
                    mLoginWindow.onRestRegisterResult(result);
            }));
        }

        public void onRestBindEmailResult(RestAPIResults result)
        {
            log.Info("onRestBindEmailResult RestAPIResults: " + result);

            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mMainCtlWindow != null)
                    mMainCtlWindow.onRestBindEmailResult(result);
            }));
        }

        /// <summary>
        /// Unlike the other registration callbacks, this one prefers the main window and falls back
        /// to the login window only when no main window exists.
        /// </summary>
        public void onRestCheckRegisterFormatResult(RestAPIResults result)
        {
            log.Info("onRestCheckRegisterFormatResult RestAPIResults: " + result);
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mMainCtlWindow != null)
                    mMainCtlWindow.onRestCheckRegisterFormatResult(result);
                else if (mLoginWindow != null)
                    mLoginWindow.onRestCheckRegisterFormatResult(result);
            }));
        }

        /// <summary>
        /// Only logged; no window is notified of connection-test responses.
        /// </summary>
        public void onRestReportConnectionTestResponse(RestAPIResults result)
        {
            log.Info("onRestReportConnectionTestResponse RestAPIResults: " + result);
        }

        /// <summary>
        /// Handles the end of a log upload. A failed audio-enhancement dump upload is queued to be
        /// sent again while its upload folder exists, and a successful one marks the upload popup
        /// finished.
        /// </summary>
        public void onLogUploadResult(LogType type, bool result, int errorCode)
        {
            try
            {
                log.Info("onLogUploadResult RestAPIResults: " + result.ToString() + ", errorCode: " + errorCode);
                // The retry runs only for LOG_TYPE_AE_DUMPER failures and only while the
                // AEDumperUpload folder exists under the app data path; other log types are just
                // logged.
                if (!result && type == LogType.LOG_TYPE_AE_DUMPER && Directory.Exists(AppPathUtils.GetAppDataPath() + "//AEDumperUpload"))
                {
                    // ApplicationIdle priority delays the re-upload until the dispatcher has no
                    // more urgent work, and the upload path is read from DataManager at that
                    // moment rather than now.
                    mAppDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                    {
                        GalvelioServiceFactory.getGalvelioService()
                            .restUploadAudioEnhancement(
                                DataManager.GetInstance().AEDumperUploadPath,
                                LogType.LOG_TYPE_AE_DUMPER.ToString());
                    }));
                }
                if (result && type == LogType.LOG_TYPE_AE_DUMPER)
                {
                    mAppDispatcher.BeginInvoke(new Action(() =>
                    {
                        if (LogType.LOG_TYPE_AE_DUMPER == type)
                        {
                            PopupUpload p = getIntance().PopUploadUC;
                            p.setFinished();
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions from building the log line or queuing work; exceptions thrown
                // later inside the queued actions happen on the dispatcher and are not caught
                // here.
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Progress is logged for every log type, but only LOG_TYPE_AE_DUMPER progress reaches
        /// PopUploadUC.
        /// </summary>
        public void onLogUploadProgress(LogType type, int progress)
        {
            log.Info("onLogUploadProgress: type: " + type.ToString() + ", progress: " + progress);
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (LogType.LOG_TYPE_AE_DUMPER == type)
                {
                    PopupUpload p = getIntance().PopUploadUC;
                    p.setProgress(progress);
                }
            }));
        }

        /// <summary>
        /// A null version is logged as an error but is still passed to updateVersionInfo, so that
        /// method receives null together with the result.
        /// </summary>
        public void onRestUpgradeEvent(VersionResponse version, RestAPIResults result)
        {
            if (version == null)
            {
                log.Error("onRestUpgradeEvent version is null, RestAPIResults: " + result);
            }
            else
            {
                log.Info("onRestUpgradeEvent version " + version.versionName + ".appUrl: " + version.appUrl + ",RestAPIResults: " + result);
            }

            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                updateVersionInfo(version, result);
            }));
        }

        /// <summary>
        /// A null or empty user list returns early, so the login view model never receives an empty
        /// list.
        /// </summary>
        public void onDBGetLoginUserListResult(List<DBLoginUserInfo> userList)
        {
            log.Info("onGetLoginUserListResult size: " + userList?.Count);

            if (userList == null || userList.Count == 0)
                return;

            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                // The login window's DataContext is cast directly to LoginViewModel; any other
                // DataContext type would throw inside the queued action.
                if (mLoginWindow != null)
                    ((LoginViewModel)mLoginWindow.DataContext).onGetLoginUserListResult(userList);
            }));
        }

        /// <summary>
        /// Only logged; the user record is not passed to any window.
        /// </summary>
        public void onDBGetLoginUserResult(DBLoginUserInfo userInfo)
        {
            log.Info("onGetLoginUserResult userID: " + userInfo.userID + ",date: " + userInfo.date);
        }

        public void onDBGetCallRecordInfoListResult(List<DBCallRecordInfo> callRecordList)
        {
            log.Info("onGetCallRecordInfoListResult size: " + callRecordList.Count);
        }

        public void onDBScheduleInfoListResult(List<DBScheduleInfo> scheduleInfoList)
        {
        }

        /// <summary>
        /// The best-mic index is passed by value into the queued action, so the microphone switch
        /// happens later on the dispatcher.
        /// </summary>
        public void onMicArrayBestMicChanged(MicArrayBestMicInfoManaged info)
        {
            log.Info("onMicArrayBestMicChanged index:" + info.bestMic);
            mAppDispatcher.BeginInvoke(new Action(() => {
                onMicArrayBestMicChanged_priv(info.bestMic);
            }));
        }

        /// <summary>
        /// Selects the capture device at the given index as the active microphone, then restarts
        /// the camera if CameraMuteStatus() returns true.
        /// </summary>
        private void onMicArrayBestMicChanged_priv(int index)
        {
            MediaDevInfoManaged[] micList = GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.AUDIO_CAPTURE);
            // Only indices 0 and 1 are accepted, and only if the device list has that many
            // entries. Example: index 1 with three capture devices selects micList[1]; index 2 is
            // ignored even if a third device exists.
            if ((index >=0 && index<2) &&  micList.Length > index)
            {
                ChooseDevParamManaged pram = new ChooseDevParamManaged();
                pram.devType = MediaDevTypeManaged.AUDIO_CAPTURE;
                pram.symbolicLink = micList[index].symbolicLink;
                // vidCapOrdinal is set to CAMERA1 even though the device type is audio capture.
                pram.vidCapOrdinal = VideoCaptureOrdinalManaged.CAMERA1;               
                GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(pram);

                //restart camera
                if (AppUIState.getIntance().CameraMuteStatus())
                {
                    if (DataManager.GetInstance().ActiveCallSession != null)
                    {
                        // Video is unmuted only when there is an active call session; StartCamera
                        // runs either way once CameraMuteStatus() is true.
                        GalvelioServiceFactory.getGalvelioService().SetVideoMute(DataManager.GetInstance().ActiveCallSession.mCallIndex, false);
                    }                
                    GalvelioServiceFactory.getGalvelioService().StartCamera(VideoCaptureOrdinalManaged.CAMERA1);
                }
            }
        }

        /// <summary>
        /// Resets the open sharing view with reason "MediaUdpBlock"; the call session takes
        /// precedence, and the content-only window is reset only when no call session window
        /// exists.
        /// </summary>
        public void onUdpBlockReport()
        {
            log.Info("onUdpBlockReport ");
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mCallSessionWindow != null)
                    ViewModelLocator.Instance.CallSessionVM.reset("MediaUdpBlock");
                else if (mContentOnlyWindow != null)
                    ((ContentOnlyViewModel)mContentOnlyWindow.DataContext).reset("MediaUdpBlock");
            }));
            }

        public void onStartMotor(CameraOperateManaged info)
        {
            // just ignore.
        }

        public void onStopMotor()
        {
            // just ignore.
        }

        public void onStopTiltCamera()
        {
            // just ignore.
        }

        public void onStopZoom()
        {
            // just ignore.
        }

        /// <summary>
        /// Applies new server configuration on the dispatcher and then reconnects to the access
        /// server and refreshes the log server.
        /// </summary>
        public void onRestServerConfigChanged(ServerConfigResponse serverConfig)
        {
            log.Info("onRestServerConfigChanged ");
             mAppDispatcher.BeginInvoke(new Action(() =>
            {
                // A null netTestServer keeps the previous value, whereas clientDownloadUrl is
                // always overwritten, even with null.
                if(serverConfig.netTestServer!=null)
                    mNetTestServer = serverConfig.netTestServer;
                ViewModelLocator.Instance.AboutVM.ClientDownloadUrl = serverConfig.clientDownloadUrl;
                // Disconnect runs before connect so the access server link is rebuilt rather than
                // left as it was.
                GalvelioServiceFactory.getGalvelioService().accessServerDisconnect();
                GalvelioServiceFactory.getGalvelioService().accessServerConnect();
                GalvelioServiceFactory.getGalvelioService().logMgrUpdateLogServer();
            }));
        }

        public void onRestHtml5UrlChanged(Html5Urls h5Urls)
        {
            log.Info("onRestHtml5UrlChanged");
            // Uses the BeginInvoke(Delegate, DispatcherPriority, args) overload at Render priority
            // with no arguments.
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                // mHtml5Urls is set before the main window is asked to open the conference-join
                // browser, so that call runs after the new URLs are stored.
                mHtml5Urls = h5Urls;
                if ( mMainCtlWindow != null)
                    mMainCtlWindow.OpenConferenceJoinWebBrowser();
            }), DispatcherPriority.Render, null);
        }

        /// <summary>
        /// Only logged; the reported delay is not shown or acted on.
        /// </summary>
        public void onContentSendLargeDelayDetected(Int64 sendDelay)
        {
            log.Info("onContentSendLargeDelayDetected " + sendDelay);
        }

        public void onMediaDeviceError(MediaDevErrorParamManaged errParam)
        {
        }

        /// <summary>
        /// Media file events go only to the share media window, at Render priority; with no such
        /// window open they are dropped.
        /// </summary>
        public void onMediaFileEvent(MediaFileEventArgMananged arg)
        {
            log.Info("onMediaFileEvent");
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mShareMediaWindow != null)
                    mShareMediaWindow.onMediaFileEvent(arg);
            }), DispatcherPriority.Render, null);
        }

        /// <summary>
        /// Logs the state change, then on the dispatcher records mDualStreamState before running
        /// the state handler, so the handler and anything it calls see the new state.
        /// </summary>
        public void onDualStreamStateChanged(int callIndex, DualStreamStateManaged state, DualStreamModeManaged mode, DualStreamReasonManaged reason)
        {
            log.Info(string.Format("onDualStreamStateChanged callIndex：{0}, state: {1}, mode: {2}, reason: {3}",
                callIndex, state.ToString(), mode.ToString(), reason.ToString()));

            // The try only covers queuing the action; exceptions thrown inside
            // onDualStreamStateChanged_priv happen later on the dispatcher and are not caught
            // here.
            try
            {
                mAppDispatcher.BeginInvoke(new Action(() =>
                {
                    mDualStreamState = state;
                    onDualStreamStateChanged_priv(callIndex, state, mode, reason);
                }), DispatcherPriority.Render, null);
            }
            catch (System.Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Drives the local content-sharing UI from a dual-stream state. Sending opens the sharing
        /// source and send window, RefuseConversationWSNotReady shows a failure hint, and every
        /// other state tears sharing down, possibly restarting it, before the Negotiate and Idle
        /// follow-ups.
        /// </summary>
        private void onDualStreamStateChanged_priv(int callIndex, DualStreamStateManaged state, DualStreamModeManaged mode, DualStreamReasonManaged reason)
        {
            // Receiving and Concel leave the UI unchanged.
            if (DualStreamStateManaged.Receiving == state || DualStreamStateManaged.Concel == state)
            {
                return;
            }
            else if (DualStreamStateManaged.Sending == state)
            {
                // Local sharing is flagged and the send layout applied only when a call session
                // window exists; a content-only call skips this.
                if (mCallSessionWindow != null)
                {
                    DataManager.GetInstance().SharingLocalContent = true;

                    mCallSessionWindow.SetContentSendLayout(true);
                }

                log.Info(string.Format("onDualStreamStateChanged, UIDualStreamSharingType:{0}",
                                       UIDualStreamSharingType.ToString()));
                if (UIDualStreamSharingType == UIDualStreamSharingType.Screen
                    || UIDualStreamSharingType == UIDualStreamSharingType.App)
                {
                    GalvelioServiceFactory.getGalvelioService().startScreenCapture();

                    //BringWindowToTop
                    if (ShareAppSelectedItem?.category == 4)
                    {
                        if (FenmeVex.View.Win32.IsIconic(ShareAppSelectedItem.HAppMainWnd))
                        {
                            FenmeVex.View.Win32.ShowWindow(ShareAppSelectedItem.HAppMainWnd, FenmeVex.View.Win32.SW_RESTORE);
                        }
                        FenmeVex.View.Win32.BringWindowToTop(ShareAppSelectedItem.HAppMainWnd);
                        GalvelioServiceFactory.getGalvelioService().SelectAppWindowToShare(ShareAppSelectedItem.HAppMainWnd);
                    }

                    // In a normal call the content-only window is hidden and the call session
                    // window minimized, so neither covers the content being shared; in a
                    // content-only call that window is minimized instead.
                    if (CallType != UIDialType.ContentOnly)
                    {
                        mContentOnlyWindow?.Hide();
                        mCallSessionWindow?.MinimizeWindow();
                    }
                    else
                        mContentOnlyWindow?.MinimizeWindow();
                }
                else if (UIDualStreamSharingType == UIDualStreamSharingType.MediaLocal
                    || UIDualStreamSharingType == UIDualStreamSharingType.MediaUrl)
                {
                    log.Info(string.Format("onDualStreamStateChanged, MediaSharingFilePath:{0}", MediaSharingFilePath));
                    // The media file is prepared with 0.5f before the share media window opens,
                    // using the path saved in MediaSharingFilePath.
                    GalvelioServiceFactory.getGalvelioService().mediaFilePrepare(MediaSharingFilePath, 0.5f);

                    OpenShareMediaWindow();
                }
                else
                {
                    // Any sharing type other than screen, app or media is treated as camera
                    // sharing.
                    OpenShareCameraWindow();
                }

                // Every Sending state ends with the content-send window open and the share button
                // shown as active.
                OpenContentSendWindow();
                mContentOnlyWindow?.UpdateShareButtonState(true);
            }
            else if (DualStreamStateManaged.RefuseConversationWSNotReady == state)
            {
                OpenContentSendFailHintWindow();
            }
            else
            {
                // All remaining states, such as Idle and Negotiate, first reset the send toolbar
                // and clear the share-button and layout state.
                if (mContentSendWindow != null)
                {
                    mContentSendWindow.ResetToolBar();
                }

                mContentOnlyWindow?.UpdateShareButtonState(false);

                if (mCallSessionWindow != null)
                {
                    DataManager.GetInstance().SharingLocalContent = false;

                    mCallSessionWindow.SetContentSendLayout(false);
                }

                if (UIDualStreamSharingType == UIDualStreamSharingType.Screen
                        || UIDualStreamSharingType == UIDualStreamSharingType.App)
                {
                    // IsNeedRestartTag 1 asks for sharing to start again once this stream stops;
                    // it is set to -1 before dualStreamStart so a later state change does not
                    // restart a second time.
                    if ( IsNeedRestartTag == 1)
                    {
                        IsNeedRestartTag = -1;
                        if (UIDualStreamSharingType == UIDualStreamSharingType.App)
                        {
                            // App sharing restarts in ContentReceive mode, while screen sharing
                            // restarts with the stored DualStreamMode.
                            GalvelioServiceFactory.getGalvelioService().dualStreamStart(getIntance().CallIndex, DualStreamModeManaged.ContentReceive, DualStreamTypeManaged.MainStream);
                        }
                        else
                        {
                            GalvelioServiceFactory.getGalvelioService().dualStreamStart(getIntance().CallIndex, getIntance().DualStreamMode, DualStreamTypeManaged.MainStream);
                        }
                            
                    }
                    else
                    {
                        // Without a pending restart, capture stops, the send window closes and
                        // mStreamInfo is cleared; with a restart, the send window stays open for
                        // the new stream.
                        GalvelioServiceFactory.getGalvelioService().stopScreenCapture();

                        CloseContentSendWindow();

                        mStreamInfo = null;
                    }
                }
                else if (UIDualStreamSharingType == UIDualStreamSharingType.MediaLocal
                    || UIDualStreamSharingType == UIDualStreamSharingType.MediaUrl)
                {
                    // If the stream went Idle and the share media window asks to restart, the
                    // method returns here, skipping the window close and the Negotiate and Idle
                    // handling below.
                    if (   state == DualStreamStateManaged.Idle
                        && mShareMediaWindow != null
                        && mShareMediaWindow.CheckRestartDualStream())
                    {
                        return;
                    }
                    
                    // Media sharing restarts only for tag 1, but the share media window is closed
                    // either way.
                    if (IsNeedRestartTag == 1)
                    {
                        IsNeedRestartTag = -1;
                        GalvelioServiceFactory.getGalvelioService().dualStreamStart(getIntance().CallIndex, getIntance().DualStreamMode, DualStreamTypeManaged.MainStream);
                    }

                    CloseShareMediaWindow();
                }
                else if (UIDualStreamSharingType == UIDualStreamSharingType.Camera)
                {
                    // Camera sharing uses tag 2; without it the extra send camera,
                    // VIDEOCAPTUREORDINAL_SENDEX, is stopped, and the share camera window closes
                    // in both cases.
                    if (IsNeedRestartTag == 2)
                    {
                        IsNeedRestartTag = -1;
                        GalvelioServiceFactory.getGalvelioService().dualStreamStart(getIntance().CallIndex, getIntance().DualStreamMode, DualStreamTypeManaged.MainStream);
                    } else
                        GalvelioServiceFactory.getGalvelioService().StopCamera(VideoCaptureOrdinalManaged.VIDEOCAPTUREORDINAL_SENDEX);

                    CloseShareCameraWindow();
                }
                else
                {
                    CloseShareCameraWindow();
                }

                // After teardown, Negotiate closes the send window and, in a content-only call
                // with a receive mode, opens the receive window; mContentOnlyWindow is assumed to
                // exist here because its DataContext is used directly.
                if (state == DualStreamStateManaged.Negotiate)
                {
                    CloseContentSendWindow();

                    if (mode == DualStreamModeManaged.ContentReceiveAndSend
                        || mode == DualStreamModeManaged.ContentReceive)
                    {
                        if (CallType == UIDialType.ContentOnly)
                        {
                            OpenContentRecvWindow(false);
                            ((ContentOnlyViewModel)mContentOnlyWindow.DataContext).onContentRecving(true);
                        }
                    }
                    // alreadyShow is cleared before notifyShare so the share notice can be shown
                    // again.
                    alreadyShow = false;
                    notifyShare();
                }
                else if(state == DualStreamStateManaged.Idle)
                {
                    // On Idle the content-only window is hidden in normal calls, but in a
                    // content-only call it stays open and only its content image is cleared.
                    if (CallType != UIDialType.ContentOnly)
                    {
                        if (this.mContentOnlyWindow != null)
                            this.mContentOnlyWindow.Hide();
                    }
                    else if (this.mContentOnlyWindow != null)
                    {
                        (mContentOnlyWindow.DataContext as ContentOnlyViewModel).clearContentImage();            
                    }
                }
            }
        }

        /* IWinNetToolCallbacks*/
        public void onSocksProxyValidateCompleted(string errorCode)
        {
            // Turns a proxy validation code into UI feedback. Success marks the test passed and
            // ends loading three seconds later; any other code opens a feedback window with a
            // localized message.
            string msg = "";
            //is success
            if (errorCode.Equals("Ok", StringComparison.OrdinalIgnoreCase) || errorCode.Equals("SOCKS_ERROR_OK"))
            {
                View.Utils.AppUtils.RunOnUIThread(() =>
                {
                    msg = (string)Application.Current.FindResource("proxySettingSuccces");
                    AppUIState.getIntance().ProxySetWindow.TestSuccess();

                    // A one-shot timer (AutoReset false, 3000 ms) ends the loading state three
                    // seconds after success; Elapsed runs off the UI thread, so the call is sent
                    // back through RunOnUIThread.
                    System.Timers.Timer t = new System.Timers.Timer();
                    t.Elapsed += new System.Timers.ElapsedEventHandler((s, e) =>
                    {
                        View.Utils.AppUtils.RunOnUIThread(() =>
                        {
                            AppUIState.getIntance().ProxySetWindow.EndLoading();
                        });
                    });
                    t.AutoReset = false;
                    t.Interval = 3000;
                    t.Enabled = true;
                    t.Start();
                });
            }
            else
            {
                //is not success
                if (errorCode.Equals("SOCK_ERROR_NETWORK"))
                {
                    msg = (string)Application.Current.FindResource("proxySetting_ERROR_NETWORK");
                }
                else if (errorCode.Equals("SOCK_ERROR_AUTH_METHOD"))
                {
                    msg = (string)Application.Current.FindResource("proxySetting_ERROR_AUTH_METHOD");
                }
                else if (errorCode.Equals("SOCK_ERROR_USER_PASSWORD"))
                {
                    msg = (string)Application.Current.FindResource("proxySetting_ERROR_USER_PASSWORD");
                }
                else if (errorCode.Equals("SOCK_ERROR_SERVER_REFUSED"))
                {
                    msg = (string)Application.Current.FindResource("proxySetting_ERROR_SERVER_REFUSED");
                }
                else if (errorCode.Equals("SOCK_ERROR_TIMEOUT"))
                {
                    msg = (string)Application.Current.FindResource("proxySetting_ERROR_TIMEOUT");
                }
                else
                {
                    msg = (string)Application.Current.FindResource("proxySetting_ERROR_UNKNOWN");
                }


                View.Utils.AppUtils.RunOnUIThread(() =>
                {
                    AppUIState.getIntance().ProxySetWindow.OpenTestFeedbackWindow(msg);                    
                });
            }
        }

        /* IWhiteboardMgrCallbacks */
        public void onWhiteboardStateChanged(WhiteboardStateInfoManaged info)
        {
            if (info == null)
            {
                log.Warn("onWhiteboardStateChanged: info is null.");
                return;
            }

            log.Info(string.Format("onWhiteboardStateChanged info: reason: {0}; data :{1}", info.reason, info.data));

            DataManager.GetInstance().onWhiteboardStateChanged(info);

            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                onWhiteboardStateChanged_priv(info);
            }));
        }

        /// <summary>
        /// Queued on the dispatcher, but its body is empty, so the UI does nothing further for
        /// whiteboard state changes.
        /// </summary>
        private void onWhiteboardStateChanged_priv(WhiteboardStateInfoManaged info)
        {
        }

        public void onWhiteboardServerConnChanged(WSConnectionStatus status)
        {
        }

        /// <summary>
        /// The content-send window is opened before the whiteboard window, and the content-only
        /// share button is set to active.
        /// </summary>
        public void onWhiteboardOpened(int width, int height)
        {
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                getIntance().OpenContentSendWindow();
                OpenWhiteboardWindow(width, height);
                mContentOnlyWindow?.UpdateShareButtonState(true);
            }));
        }

        /// <summary>
        /// After the whiteboard closes, the content-send window stays open if screen, app, media or
        /// camera sharing is still active, and is closed only otherwise.
        /// </summary>
        public void onWhiteboardClosed()
        {
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                mContentOnlyWindow?.UpdateShareButtonState(false);
                CloseWhiteboardWindow();
                if (UIDualStreamSharingType == UIDualStreamSharingType.App
                    || UIDualStreamSharingType == UIDualStreamSharingType.Screen
                    || UIDualStreamSharingType == UIDualStreamSharingType.MediaUrl
                    || UIDualStreamSharingType == UIDualStreamSharingType.MediaLocal
                    || UIDualStreamSharingType == UIDualStreamSharingType.Camera)
                    return;

                CloseContentSendWindow();
            }));
        }

        /// <summary>
        /// Drawn lines and clears go to the whiteboard window on the dispatcher in the order they
        /// arrive.
        /// </summary>
        public void onWhiteboardLineDrawed(DrawLineResponseData data)
        {
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                WhiteboardWindow.onWhiteboardLineDrawed(data);
            }));
        }

        public void onWhiteboardAllLinesCleared()
        {
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                WhiteboardWindow.onWhiteboardAllLinesCleared();
            }));
        }

        /* IAnnotationMgrCallbacks */
        public void StartAnnotation()
        {
            if (mContentSendWindow != null)
                mContentSendWindow.ShowPauseButton(false);

            GalvelioServiceFactory.getGalvelioService().startAnnotation(AppUIState.getIntance().CallIndex);
            mIsAnnotationOpenBySelf = true;
        }

        /// <summary>
        /// Brings the pause button back, stops annotation on the current call and clears the
        /// self-started flag.
        /// </summary>
        public void StopAnnotation()
        {
            if (mContentSendWindow != null)
                mContentSendWindow.ShowPauseButton(true);

            GalvelioServiceFactory.getGalvelioService().stopAnnotation(AppUIState.getIntance().CallIndex);
            mIsAnnotationOpenBySelf = false;
        }

        /// <summary>
        /// updateAnnotation runs on the calling thread with the flag's current value, while the
        /// queued check reads mIsAnnotationOpenBySelf again when it runs on the dispatcher.
        /// </summary>
        public void onAnnotationStateChanged(AnnotationStateInfoManaged info)
        {
            GalvelioServiceFactory.getGalvelioService().updateAnnotation(info, mIsAnnotationOpenBySelf);
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                // The receive window opens only when another participant started annotating; an
                // annotation started here never opens it through this path.
                if (!mIsAnnotationOpenBySelf)
                {
                    if (info.reason == AnnotationStateReasonManaged.ParticipantStartAnnotation)
                        OpenAnnotationReceiveWindow();
                }
            }));
                
        }

        public void onAnnotationServerConnChanged(WSConnectionStatus status)
        {
        }

        /// <summary>
        /// When this client is sending content, the annotation receive window is opened; otherwise
        /// the annotation window is sized to the call session's content area, if there is a session
        /// window, and opened with the given width and height.
        /// </summary>
        public void onAnnotationOpened(int width, int height)
        {
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (mContentSendWindow != null)
                {
                    OpenAnnotationReceiveWindow();
                }
                else
                {
                    if (mCallSessionWindow != null)
                        AnnotationWindow.SetWindowSize(ViewModelLocator.Instance.CallSessionVM.GetContentWindowRect());
                    OpenAnnotationWindow(width, height, false);
                }
            }));
        }

        public void onAnnotationClosed()
        {
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                CloseAnnotationWindow();
            }));
        }

        /// <summary>
        /// Lines and clears are forwarded only if an annotation window exists when the queued
        /// action runs.
        /// </summary>
        public void onAnnotationLineDrawed(DrawLineResponseData data)
        {
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                mAnnotationWindow?.onWhiteboardLineDrawed(data);
            }));
        }

        public void onAnnotationAllLinesCleared()
        {
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                mAnnotationWindow?.onWhiteboardAllLinesCleared();
            }));
        }

        /// <summary>
        /// Returns true only when a single ping with a 1000 ms timeout succeeds; any exception,
        /// such as a bad address, gives false.
        /// </summary>
        public static bool IsPingIP(string strIP)
        {
            try
            {
                using (Ping autoPing = new Ping())
                {
                    PingReply pingReply = autoPing.Send(strIP, 1000);
                    return pingReply.Status == IPStatus.Success;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first gateway address, in interface enumeration order, that answers a ping,
        /// or an empty string if none does. Example: the first interface's gateway times out, the
        /// second's replies, so the second is returned after about one extra second of waiting.
        /// </summary>
        private string GetGateway()
        {
            string gateway = "";

            NetworkInterface[] nets = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface net in nets)
            {
                IPInterfaceProperties ipp = net.GetIPProperties();
                GatewayIPAddressInformationCollection ipCollection = ipp.GatewayAddresses;
                // Each unreachable gateway can block for up to the one-second ping timeout, so
                // this method should not run on the UI thread when many gateways exist.
                foreach (GatewayIPAddressInformation ipadd in ipCollection)
                {
                    if (IsPingIP(ipadd.Address.ToString()))
                    {
                        gateway = ipadd.Address.ToString();
                        break;
                    }
                }
                // The inner break only leaves the gateway loop; this check stops the outer
                // interface loop once a gateway is found.
                if (gateway.Length > 0)
                {
                    break;
                }
            }
            return gateway;
        }
    }
}
