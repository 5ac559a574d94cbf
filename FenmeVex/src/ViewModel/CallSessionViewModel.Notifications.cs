/*
 * Partial view model of the call window that turns SDK and REST callbacks into window state,
 * button visibility and hint messages. Incoming-call and password callbacks fill in the caller
 * fields and move State between incoming, password-required, calling and failure. Meeting-admin
 * changes decide chair mode, parallel session, far-end camera control (FECC) and the mute and
 * hands-up buttons, and they reset layout streams through mCustomLayoutMgr. Recording callbacks
 * share mIsHasPermissionToRecord, mIsOtherUserRecorded, IsRecording and mConfInfo, and
 * AdjustRecordBtnVisibility turns these into the record buttons, so each flag must be set before
 * that method is called. Captions are drawn as an OutlinedText inside a VideoLabel that is reused
 * across pushes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using System.Windows;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Timers;
using FenmeVex.Controls;
using FenmeVex.View;
using WinXYSDK;

using VellaLix.Service;
using VellaLix.Module.RestAPI;
using FenmeVex.View.Utils;
using FenmeVex.Controls.Animation;
using FenmeVex.Common;
using FenmeVex.Locator;
using VellaLix.Utils.Common;
using System.Security.Cryptography;
using UICommons;

namespace FenmeVex.ViewModel
{
    public partial class CallSessionViewModel : CommonViewModel
    {
        #region  APP对应的基本信息
        /// <summary>
        /// Fills in the caller's name, number and avatar for a ringing call, using the REST lookup
        /// if it came back and the SDK call info if it did not.
        /// </summary>
        public void onIncomingCallUrlInfo(CallUrlInfoResponse urlInfo, RestAPIResults result)
        {
            // Turning Topmost on and then off brings the window in front of others without keeping
            // it pinned there.
            Topmost = true;
            Topmost = false;
            if (result != RestAPIResults.NoError)
            {
                log.Info("onIncomingCallUrlInfo info is null ");
                State = CallSessionState.eCallFailure;
                return;
            }
            // State becomes eIncomingCall before the session is checked, so a missing session
            // below overwrites it with eCallFailure.
            State = CallSessionState.eIncomingCall;
            CallSession call = DataManager.GetInstance().IncomingCallSession;
            if (call == null || call.mCallInfoManaged == null)
            {
                log.Info("onIncomingCall info is null ");
                State = CallSessionState.eCallFailure;
                return;
            }
            // A REST result of OK with no payload falls back to the fields carried by the SDK call
            // info.
            if (urlInfo == null)
            {
                AppUIState.getIntance().SetRemoteHeaderImage(call.mCallInfoManaged.remoteURI);

                UserDisplayName = call.mCallInfoManaged.remoteName;
                UserNumber = call.mCallInfoManaged.remoteTel;
                Title = call.mCallInfoManaged.remoteName;
                DeveiceNumber = string.Format("({0})", call.mCallInfoManaged.remoteTel);
            }
            else
            {
                log.Info("onIncomingCallUrlInfo " + urlInfo.avatar + urlInfo.callUrl + urlInfo.dialNumber + urlInfo.displayName + urlInfo.number + urlInfo.numberType);
                 // The default avatar for the number type is set first, and the avatar URL then
                 // replaces it.
                 SetDefaultRemoteHeaderImage(urlInfo.numberType);
                AppUIState.getIntance().SetRemoteHeaderImage(urlInfo.avatar);


                UserDisplayName = urlInfo.displayName;
                UserNumber = urlInfo.number;
                // analysisDeviceType works on copies passed by ref, and only the device type is
                // copied back; the changed number is dropped and UserNumber keeps urlInfo.number.
                EDeviceType dtype = DeviceType;
                string number = UserNumber;
                FenmeVex.View.Utils.AppUtils.analysisDeviceType(urlInfo, ref number, ref dtype);
                DeviceType = dtype;

                Title = urlInfo.displayName;
                DeveiceNumber = string.Format("({0})", urlInfo.number);
            }
        }

        #endregion

        #region IM信令社交相关

        //社交操作
        public void onCallEventReport(CallEventReportInfoManaged info)
        {
            // Events with no content are logged and dropped, because the only handled type shows
            // eventContent as its text.
            if (info == null || info.eventContent == null)
            {
                log.Info("onCallEventReport info or info.eventContent is null");
                return;
            }
            log.Info("onCallEventReport type: " + info.callEventType.ToString() + " eventContent" + info.eventContent);
            // Only the admin-mute event produces a hint, shown in the long form; every other event
            // type is just logged.
            if (info.callEventType == CallEventTypeManaged.CallEventType_UserSetMuteByAdmin)
            {
                HintMessageShow(info.eventContent, MsgIncallShowState.MsgIncallLongInfoShow);
            }
        }
        #endregion

        #region 录制相关
        /// <summary>
        /// 作为听方 接受录制通知
        /// </summary>
        /// <param name="info"></param>
        public void onRecordingStateNotification(RecordStateNotifyManaged info)
        {
            // Reports that another participant started or stopped recording, which is separate
            // from the local recording state in onRecordingStateChanged.
            log.Info("onRecordingStateNotification isStart: " + info.isStart.ToString() + " uri: " + info.uri);
            string recorder = info.uri + " ";

            if (info.isStart)
            {
                // The flag is set before both calls, because AdjustRecordBtnVisibility reads it to
                // show the forbidden button and StartRecordTimer reads it to leave the elapsed
                // time out of the label.
                mIsOtherUserRecorded = true;
                AdjustRecordBtnVisibility();
                StartRecordTimer();
                recorder += (string)Application.Current.FindResource("recordStart");
            }
            else
            {
                // When recording stops, the timer is stopped before the buttons are recomputed,
                // which is the reverse of the start branch.
                mIsOtherUserRecorded = false;
                StopRecordTimer();
                AdjustRecordBtnVisibility();
                recorder += (string)Application.Current.FindResource("recordStop");
            }
            HintResourceStringShow(recorder, MsgIncallShowState.MsgIncallShow);
        }

        /// <summary>
        /// 会议录制状态发送改变回调，用开始，停止，超时，硬盘已满将会有回调
        /// </summary>
        /// <param name="info"></param>
        public void onRecordingStateChanged(RecordStateChangedManaged info)
        {
            // Only Started and Stopted change anything; all other states are logged and ignored.
            log.Info("onRecordingStateChanged isRecorded: " + info.isRecorded.ToString() + " state: " + info.state.ToString() + " reason: " + info.reason);
            switch (info.state)
            {
                case RecordingStateManaged.RecordingState_Started:

                    // The timer is started before IsRecording is set, and
                    // AdjustRecordBtnVisibility runs last so it sees IsRecording true and shows
                    // the stop button.
                    StartRecordTimer();
                    IsRecording = true;
                    AdjustRecordBtnVisibility();
                    break;

                case RecordingStateManaged.RecordingState_Stopted:

                    // The timer label is cleared before the timer reset writes its default text to
                    // the backing field.
                    Tb_RecordTimer_Text = string.Empty;
                    StopRecordTimer();
                    IsRecording = false;
                    AdjustRecordBtnVisibility();
                    // 弹出停止录制理由
                    HintMessageShow(info.reason, MsgIncallShowState.MsgIncallShow);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 获取录制授权状态回调
        /// </summary>
        /// <param name="chargeStorage"></param>
        /// <param name="result"></param>
        public void onRestChargeStorageResult(ChargeStorage chargeStorage, RestAPIResults result)
        {
            // Answers the storage check made before a local recording starts; on success with
            // space available, the start request goes out right away.
            log.Info("onChargeStorageResult result: " + result.ToString() + " available: " + chargeStorage.available.ToString());

            if (result == RestAPIResults.NoError)
            {
                // OK with available false does nothing at all: no hint and no button refresh.
                if (chargeStorage.available)
                {
                    RequestStartRecord();
                }
            }
            else
            {
                // On any error the buttons are recomputed first; only the two recording errors
                // below add a hint, and other error codes show nothing.
                AdjustRecordBtnVisibility();

                if (result == RestAPIResults.E_400_3903_NotEnterpriseMeeting)
                {
                    HintMessageShow("recordNotInEnterprise", MsgIncallShowState.MsgIncallShow);
                }
                else if (result == RestAPIResults.E_400_3904_NoStorageSpace)
                {
                    HintMessageShow("recordNoStorageSpace", MsgIncallShowState.MsgIncallShow);
                }
            }
        }

        /// <summary>
        /// 是否授权进入会议回调
        /// </summary>
        /// <param name="recordAuthor"></param>
        /// <param name="result"></param>
        public void onRestRecordAuthResult(RecordAuthor recordAuthor, RestAPIResults result)
        {
            // The URL and permission are stored only when the server authorizes recording and the
            // client is set to show recording in calls; otherwise the earlier values stay.
            log.Info("onRecordAuthorResult result: " + result.ToString() + " authorize: " + recordAuthor.authorize.ToString());

            if (recordAuthor.authorize && DataManager.GetInstance().ShowRecordInCall)
            {
                // RequestStartRecord later sends this URL, so the authorization must arrive before
                // a storage check can start a recording.
                mRecordingUrl = recordAuthor.recordingUrl;
                mIsHasPermissionToRecord = true;
                // While someone else is recording, the buttons are not recomputed here, and they
                // stay in the forbidden state that onRecordingStateNotification set.
                if (!mIsOtherUserRecorded)
                {
                    AdjustRecordBtnVisibility();
                }

            }
        }

        #endregion
        /// <summary>
        /// 字幕
        /// </summary>
        /// <param name="caption"></param>
        public void OnCaptionNotify(CaptionNotify caption)
        {
            // The source window is taken from the call window the first time it is needed; until a
            // call window exists, captions are ignored.
            if (this.srcWin == null)
            {
                if (AppUIState.getIntance().mCallSessionWindow != null)
                {
                    this.srcWin = AppUIState.getIntance().mCallSessionWindow;
                }
                else
                {
                    return;
                }
            }
            // A missing or empty action or content is treated as a request to remove the caption
            // banner.
            if (caption == null || caption.action == null || caption.action.Length == 0 || caption.content == null || caption.content.Length == 0)
            {
                CloseCaptionNotifyPopWin();
                return;
            }

            log.Info($"---caption---: cation: {caption.action}, content: {caption.content}, location: {caption.location}, scroll: { caption.scroll}");
            // Only the "push" action draws a caption; any other non-empty action closes the
            // banner.
            if (caption.action.Equals("push"))
            {
                OutlinedText captioContent = null;
                if (mCaptionVideoLabel != null)
                {
                    // The label's content is cast to Grid here, and its first child is taken as
                    // the current caption.
                    if ((mCaptionVideoLabel.Content as Grid).Children != null && (mCaptionVideoLabel.Content as Grid).Children.Count > 0)
                    {
                         captioContent = (mCaptionVideoLabel.Content as Grid).Children[0] as OutlinedText;
                        if (captioContent != null)
                        {
                            log.Info("captioContent !=NULL,return");
                            // If action, location and scroll all match the caption on screen, only
                            // the text is replaced and the same element is reshown, so layout and
                            // animation are not rebuilt.
                            if (captioContent.action == caption.action
                                && captioContent.location == caption.location
                                  && captioContent.scroll == caption.scroll
                                )
                            {
                                captioContent.Text = caption.content;
                                captioContent.SetOutlinedText(caption.action, caption.content, caption.location, caption.scroll);
                                mCaptionVideoLabel.Show();
                                return;
                            }

                        }

                    }
                }
                else
                {
                    // With no label yet, a new one is created on srcWin; an existing label whose
                    // caption differs keeps its window and gets a new child below.
                    mCaptionVideoLabel = new VideoLabel(srcWin);
                }
                  captioContent = new OutlinedText();
                captioContent.SetOutlinedText(caption.action, caption.content, caption.location, caption.scroll);
                // The new text is kept hidden until the queued dispatcher action at the end has
                // set up scrolling and position.
                captioContent.Visibility = Visibility.Hidden;

                // lineNum is always one more than the number of lines found. For example, "A"
                // gives one piece and lineNum 2, and "A\r\nB" gives two pieces and lineNum 3.
                string[] lin = caption.content.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                var lineNum = 1 + (lin != null ? lin.Length : 0);
                // lineNum 2 means no CRLF was found, so the text is split again on a bare LF; for
                // example, "A\nB" then gives lineNum 3.
                if (lineNum == 2)
                {
                    if (caption.content.Contains('\n'))
                    {
                        lin = caption.content.Split(new string[] { "\n" }, StringSplitOptions.None);
                        lineNum = 1 + (lin != null ? lin.Length : 0);
                    }
                }

                captioContent.Text = caption.content;
                captioContent.Font = new FontFamily("Microsoft YaHei Bold");
                captioContent.FontSize = 20;
                // The text width is limited to the window width, which is also the width used to
                // place the label below.
                captioContent.MaxTextWidth = this.Width;
                // The height comes from lineNum: a single line gives 30, two lines give 90
                // (lineNum 3) and three lines give 120 (lineNum 4).
                captioContent.MaxTextHeight = (lineNum==2 ? 30 : 30*lineNum);
                log.Info(string.Format("captioContent.MaxTextWidth:{0},And this.Width:{1}", captioContent.MaxTextWidth , this.Width));
                captioContent.Bold = true;
                captioContent.Fill = Brushes.White;
                captioContent.Stroke = (Brush)Application.Current.FindResource("WindowContentFontColor");
                captioContent.StrokeThickness = 1;
                captioContent.VerticalAlignment = VerticalAlignment.Top;
                captioContent.HorizontalAlignment = HorizontalAlignment.Center;
                // Scrolling captions are left-aligned so the margin animation can move them from
                // the right edge; still captions are centered.
                if (caption.scroll > 0)
                    captioContent.HorizontalAlignment = HorizontalAlignment.Left;
                else
                    captioContent.HorizontalAlignment = HorizontalAlignment.Center;

                mCaptionVideoLabel.Background = Brushes.Transparent;
                mCaptionVideoLabel.Opacity = 1;
                mCaptionVideoLabel.SetChild(captioContent);
                // The label is shown only when the text is not empty.
                if (!string.IsNullOrEmpty(captioContent.Text))
                {
                    mCaptionVideoLabel.Show();
                }
                else
                {
                    mCaptionVideoLabel.Hide();
                }
                // Location "top" anchors the label to the top edge and "bottom" to the bottom
                // edge; any other value centers it vertically, each with its own fixed vertical
                // offset.
                if (caption.location == "top")
                    mCaptionVideoLabel.SetPosition(0, 50, (int)this.Width, (int)captioContent.MaxTextHeight, System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Top, (Window)srcWin, false);
                   
                else if(caption.location == "bottom")
                    mCaptionVideoLabel.SetPosition(0, -76 , (int)this.Width, (int)captioContent.MaxTextHeight, System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Bottom, (Window)srcWin, false);
                else
                    mCaptionVideoLabel.SetPosition(0, -56, (int)this.Width, (int)captioContent.MaxTextHeight, System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center, (Window)srcWin, false);

                   log.Info("OnCaptionNotify");
                // The scroll setup runs later on the window's dispatcher and reads ActualWidth,
                // and any exception in it is logged rather than thrown to the caller.
                srcWin.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        log.Info("OnCaptionNotifyBeginInvoke ");
                        if (caption.scroll > 0)
                        {
                            captioContent.HorizontalAlignment = HorizontalAlignment.Left;
                            mCaptionVideoLabel.Left = srcWin.Left;

                            // The left margin runs from the label's width to minus the text's
                            // width over 30 seconds and repeats forever, so the text enters at the
                            // right and leaves fully past the left.
                            ThicknessAnimation animation = new ThicknessAnimation()
                            {
                                From = new Thickness(mCaptionVideoLabel.ActualWidth , 0, 0, 0),
                                To = new Thickness(-captioContent.ActualWidth,  0, 0, 0),

                                Duration = new Duration(TimeSpan.FromSeconds(30)),
                                RepeatBehavior = RepeatBehavior.Forever,
                            };
                            mCaptionVideoLabel?.RunGridThicknessAnimation(animation);
                        }
                        else
                        {
                            // Still captions stop any scroll left over from an earlier scrolling
                            // caption that used the same label.
                            mCaptionVideoLabel?.EndThicknessScroll();
                        }
                        // The text becomes visible only now, after the scroll choice, full-screen
                        // state and position have been applied.
                        captioContent.Visibility = Visibility.Visible;
                        mCaptionVideoLabel?.SetParentFullScreenState(mFullScreenState);
                        mCaptionVideoLabel?.UpdatePosition();
                    }
                    catch (Exception e)
                    {
                        log.Error($"Error in Dispatcher.begininvoke,error is: {e.ToString()}");
                    }

                }));
            }
            else
                CloseCaptionNotifyPopWin();

        }
       /// <summary>
       /// Closes the current caption label and makes a fresh empty one on srcWin; any exception is
       /// only logged with its stack trace.
       /// </summary>
       public void RestCaptionNotifyPopWin()
        {
            try
            {
                if (mCaptionVideoLabel != null)
                {
                    mCaptionVideoLabel.Close();
                }
                if (srcWin != null)
                {
                    mCaptionVideoLabel = new VideoLabel(srcWin);
                }
            }
            catch (Exception e)
            {
                log.Error(e.StackTrace);
            }
        }

        /// <summary>
        /// Closing also sets the field to null, so the next push builds a new label instead of
        /// reusing the closed one.
        /// </summary>
        public void CloseCaptionNotifyPopWin()
        {
            if (mCaptionVideoLabel != null)
            {
                mCaptionVideoLabel.Close();
                mCaptionVideoLabel = null;
            }
        }

        #region 信令相关
        /// <summary>
        /// 信令MCU异常处理回调接口
        /// </summary>
        /// <param name="info"></param>
        public void onIMNotification(IMNotificationManaged info)
        {
            // The default message is used when the payload parses but has no ccs entries.
            string msg = (string)Application.Current.FindResource("ImCssTransfer");

            try
            {
                IMNotifyInfo imInfo = (IMNotifyInfo)JsonUtil.toObject(info.msg, typeof(IMNotifyInfo));
                if (imInfo != null)
                {
                    // When ccs has entries, the message is built from two resource strings around
                    // the first entry, and any further entries are ignored.
                    if (imInfo.ccs != null && imInfo.ccs.Length != 0)
                    {
                        msg = (string)Application.Current.FindResource("ImCssWait1");
                        msg += imInfo.ccs[0].ToString();
                        msg += (string)Application.Current.FindResource("ImCssWait2");
                    }
                }
            }
            catch (Exception e)
            {
                // If the JSON cannot be parsed, the event is logged and no hint is shown.
                log.Warn("onIMNotification, e: " + e);
                return;
            }
            HintResourceStringShow(msg, MsgIncallShowState.MsgIncallShow);
        }
        #endregion

        public void OnRosterChanged(RosterInfoManaged rosterInfo)
        {
            // Roster changes go only to the custom layout manager, which decides which streams to
            // request.
            mCustomLayoutMgr.OnRosterChanged(rosterInfo);
        }

        #region 画面相关
        /// <summary>
        /// 会议管理状态变更回调
        /// 处理UI状态变化
        /// </summary>
        /// <param name="info"></param>
        public void onConfMgmtStateChanged(ConfMgmtInfoManaged info)
        {
            // The info is stored before the null check, so a null update clears mConfInfo, and
            // AdjustRecordBtnVisibility then treats recording as not disabled.
            mConfInfo = info;
            if(info == null)
            {
                log.Error("onConfMgmtStateChanged info is null");
                return;
            }
            mConfMgrLog.Info("onConfMgmtStateChanged isChairmanMode: " + info.isChairmanMode.ToString() + " muteIsDisabled: " + info.muteIsDisabled.ToString() + " chaimanUri :" + info.chairmanUri + " isContenRecv :" + mIsContentRecv.ToString() + " eccIsDisabled :" + info.feccIsDisabled.ToString() + " recordIsDisabled :" + info.recordIsDisabled.ToString() + " whiteboardIsDisabled :" + info.whiteboardIsDisabled.ToString() + " layoutMode :" + info.layoutMode + " operation :" + (info.operation != null ? info.operation : "null") + " contentIsDisabled :" + info.contentIsDisabled.ToString());

            // Chair mode counts only with a non-empty chairman URI and while no content is being
            // received; receiving content takes the else branch, which re-enables the layout
            // switch.
            if (info.isChairmanMode && info.chairmanUri != null && info.chairmanUri.Length > 0 && !mIsContentRecv)
            {
                AppUIState.getIntance().IsChairmanMode = true;
                AppUIState.getIntance().ChairmanPID = info.chairmanUri;
                //fecc status depend on chaimanPid
                //Desk device or softclient can be force to fecc disable
                if ((info.chairmanUri.Contains("DESK") || info.chairmanUri.Contains("APP")) && (!info.chairmanUri.Contains("SOFT")))
                {
                    ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = true;

                    // For a "TVBOX" chairman, FECC is turned off again if its entry in the current
                    // layout has feccOri 0; a missing entry leaves FECC on.
                    if (info.chairmanUri.Contains("TVBOX") && AppUIState.getIntance().LayoutInfo != null)
                    {
                        var lists = AppUIState.getIntance().LayoutInfo.layoutInfos.ToList();
                        SDKLayoutInfoManaged info2 = lists.Find(item => item.remoteID == info.chairmanUri);
                        if (info2 != null && info2.feccOri == 0)
                        {
                            ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = false;
                        }
                    }
                }
                else
                {
                    ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = false;
                }
                mConfMgrLog.Info("is chairman mode , disable switchlayoutmode.");
                // Chair mode forces gallery mode off and rebuilds the layout, which also resets
                // forced streams.
                DataManager.GetInstance().IsLayoutIsGalleryMode = false;
                LayoutModeChanged();

            }
            else
            {
                AppUIState.getIntance().IsChairmanMode = false;
                AppUIState.getIntance().ChairmanPID = string.Empty;
                EnableSwitchLayoutModeBtn();//Restore the Switch layout mode  Enable
            }


            // This block runs after the chairman block and sets IsFeccEnable in both branches, so
            // the meeting's FECC flag decides the final value.
            if (info.feccIsDisabled)
            {
                AppUIState.getIntance().IsConfMgrEnableFecc = false;
                ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = false;
                // The FECC window is closed only if it is currently enabled.
                if (AppUIState.getIntance().FECCWindow.IsEnabled)
                {
                    AppUIState.getIntance().FECCWindow.Close();
                }
            }
            else
            {
                AppUIState.getIntance().IsConfMgrEnableFecc = true;
                ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = true;
            }

            bool isParallelSession = false;
            DataManager.GetInstance().ChairmanUri = string.Empty;
            // It is a parallel session when chair mode is on and the chairman is not this client,
            // judged by comparing with the uri from the local provisioning.
            if (info.isChairmanMode && info.chairmanUri != null && info.chairmanUri.Length > 0 && info.chairmanUri != GalvelioServiceFactory.getGalvelioService().restGetProvision().uri)
            {
                isParallelSession = true;
                DataManager.GetInstance().ChairmanUri = info.chairmanUri;
            }

            // Streams are reset only when the parallel state actually changes, so repeated updates
            // with the same chairman do not rebuild the layout.
            if (DataManager.GetInstance().IsLocalParallelSession != isParallelSession)
            {
                // The chair-mode hint is shown only when entering a parallel session while not
                // receiving or sending content.
                if (isParallelSession && !mIsContentRecv && !mIsContentSendLayout)
                {
                    HintMessageShow("chairmanMode", MsgIncallShowState.MsgIncallShow);
                }
                DataManager.GetInstance().IsLocalParallelSession = isParallelSession;
                mCustomLayoutMgr.mForceId = -1;
                mCustomLayoutMgr.UpdateRequiredStream();
            }

            // Leaving chair mode lifts the sharing limit, and the share button is re-enabled only
            // if nothing is being shared.
            if (info.isChairmanMode)
            {  /*do nothing*/
            }
            else
            {
                mLimitSharing = false;
                if (!mIsSharing)
                    EnableSharingBtn();
            }

            // chairman mode

            bool isMuting = false;
            // "mute" and "forcemute" mean muted, and "unmute" means unmuted; a missing or other
            // operation keeps the current local mute state.
            if (info.operation != null && (info.operation.Equals("mute") || info.operation.Equals("forcemute")))
            {
                isMuting = true;
            }
            else if (info.operation != null && info.operation.Equals("unmute"))
            {
                isMuting = false;
            }
            else
            {
                if (mAudioMuteState)
                    isMuting = true;
                else
                    isMuting = false;
            }

            // In chair mode with self-unmute disabled, the normal mute buttons are hidden and the
            // hands-up controls take over.
            if (info.isChairmanMode && info.muteIsDisabled)
            {
                Mute.Visibility = Visibility.Collapsed;
                UnMute.Visibility = Visibility.Collapsed;
                if (isMuting)
                {
                    // mute
                    EndSpeakerBtn.Visibility = Visibility.Collapsed;
                    HandsDownBtn.Visibility = Visibility.Collapsed;
                    HandsUpBtn.Visibility = Visibility.Visible;
                    // The hint appears only when the mute state really changes, but the mic
                    // command below is sent on every update. For example, operation null with
                    // mAudioMuteState true gives no hint and resends mute.
                    if (mAudioMuteState != isMuting)
                    {
                        mAudioMuteState = true;
                        HintMessageShow("forceMuteByAdmin", MsgIncallShowState.MsgIncallShow);
                    }

                    if (DataManager.GetInstance().ActiveCallSession != null)
                    {
                        VellaLix.Service.GalvelioServiceFactory.getGalvelioService().SetMicMute(DataManager.GetInstance().ActiveCallSession.mCallIndex, true);
                    }
                }
                else
                {
                    // unMute
                    EndSpeakerBtn.Visibility = Visibility.Visible;
                    HandsDownBtn.Visibility = Visibility.Collapsed;
                    HandsUpBtn.Visibility = Visibility.Collapsed;
                    if (mAudioMuteState != isMuting)
                    {
                        mAudioMuteState = false;
                        HintMessageShow("handsUpResponse", MsgIncallShowState.MsgIncallShow);
                    }

                    if (DataManager.GetInstance().ActiveCallSession != null)
                    {
                        VellaLix.Service.GalvelioServiceFactory.getGalvelioService().SetMicMute(DataManager.GetInstance().ActiveCallSession.mCallIndex, false);
                    }
                }
            }
            else
            {
                //  dosen't need handsup taster.
                EndSpeakerBtn.Visibility = Visibility.Collapsed;
                HandsDownBtn.Visibility = Visibility.Collapsed;
                HandsUpBtn.Visibility = Visibility.Collapsed;

                if (isMuting)
                {
                    Mute.Visibility = Visibility.Collapsed;
                    UnMute.Visibility = Visibility.Visible;

                    if (mAudioMuteState != isMuting)
                    {
                        mAudioMuteState = true;
                        HintMessageShow("muteByAdmin", MsgIncallShowState.MsgIncallShow);
                    }

                    if (DataManager.GetInstance().ActiveCallSession != null)
                    {
                        VellaLix.Service.GalvelioServiceFactory.getGalvelioService().SetMicMute(DataManager.GetInstance().ActiveCallSession.mCallIndex, true);
                    }
                }
                else
                {
                    Mute.Visibility = Visibility.Visible;
                    UnMute.Visibility = Visibility.Collapsed;
                    if (mAudioMuteState != isMuting)
                    {
                        mAudioMuteState = false;
                        HintMessageShow("unMuteByAdmin", MsgIncallShowState.MsgIncallShow);
                    }

                    if (DataManager.GetInstance().ActiveCallSession != null)
                    {
                        VellaLix.Service.GalvelioServiceFactory.getGalvelioService().SetMicMute(DataManager.GetInstance().ActiveCallSession.mCallIndex, false);
                    }
                }
            }
            // mMaxELemNum is set to -1 by LayoutModeChanged, so after a layout reset on a
            // connected call the record buttons are recomputed here.
            if (mMaxELemNum < 1 && mIsConnected)
                AdjustRecordBtnVisibility();

            UpdateConfMgrState();

        }

        /// <summary>
        /// 远端密码验证回调
        /// </summary>
        /// <param name="target"></param>
        /// <param name="callUrl"></param>
        public void onValidatPassword(DeviceInfo target, string callUrl)
        {
            // Stores the call URL and shows the password prompt; onPasswordResult later dials
            // mCallUrl with the password that was typed.
            log.Info("onValidatPassword " + target.Number + "callUrl: " + callUrl);
            mCallUrl = callUrl;
            UserNumber = target.Number;
            Title = CheckSchemeTopic(target.DisplayName);
            DeveiceNumber = string.Format("({0})", target.Number);
            DeviceType = target.Type;
            State = CallSessionState.eCallRequirePassword;
            // A scheme call that carries a password fills it in and validates at once, so the
            // prompt is passed without user input.
            if (AppUIState.getIntance().SchemeCallHasPwd)
            {
                Password = AppUIState.getIntance().SchemeCallPwd;
                ValidateCalleePassword();
            }
            else
            {
                Password = string.Empty;
            }
        }
         /// <summary>
        /// 被叫密码验证回调
        /// </summary>
        /// <param name="succeed"></param>
        /// <returns></returns>
        public bool  onPasswordResult(bool succeed)
        {
            log.Info("onPasswordResult " + succeed.ToString());
            // On success the stored URL is dialed with the password, and the GalvelioLive id is added
            // only in GalvelioLive mode.
            if (succeed)
            {
                StringBuilder sb = new StringBuilder(UserNumber);
                string galvelioId = string.Empty;
                if (AppUIState.getIntance().CallSessionMode == UICallSessionMode.GalvelioLive)
                    galvelioId = AppUIState.getIntance().GalvelioLiveId;

                AppUIState.getIntance().MakeCall(mCallUrl, CallModeManaged.CALLMODE_AUDIOVIDEO, "", galvelioId, "", "", Password);
                ShowToolBar();

                // If video is muted for calls, the state becomes audio calling instead of video
                // calling.
                if (DataManager.GetInstance().InCallVideoMute)
                {
                    State = CallSessionState.eAudioCalling;
                }
                else
                {
                    State = CallSessionState.eCalling;
                }
                return true;
            }
            else
            {
                // The password is cleared and the prompt is shown again after every failed
                // attempt.
                Password = string.Empty;
                State = CallSessionState.eCallRequirePassword;
                mPasswordRetryCount++;
                // The third failure in a row resets the counter and returns false. For example,
                // failures one and two return true with PasswordError set, and failure three
                // returns false.
                if (mPasswordRetryCount >= 3)
                {
                    mPasswordRetryCount = 0;
                    return false;
                }
                PasswordError = true;
                return true;
            }
        }
        #endregion

        public void StartTimer()
        {
            mIncallTimer?.Start();
        }

        /// <summary>
        /// Only makes the toolbar visible; the row height is set by the animated variants below.
        /// </summary>
        public void ShowToolBar()
        {
            if (callSessionGToolBar != null)
            {
                callSessionGToolBar.Visibility = Visibility.Visible;

            }
        }

        public void HideToolBar()
        {
            callSessionGToolBar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Animates the bottom grid row from 0 to 56 over DURATION milliseconds;
        /// HideToolBarWithAnimation runs the same change in reverse.
        /// </summary>
        public void ShowToolBarWithAnimation()
        {
            GridLengthAnimation heightAnimation = new GridLengthAnimation()
            {
                Duration = TimeSpan.FromMilliseconds(DURATION),
                From = new GridLength(0),
                To = new GridLength(56)
            };
            layoutBootomGrid?.BeginAnimation(RowDefinition.HeightProperty, heightAnimation);
        }

        public void HideToolBarWithAnimation()
        {
            GridLengthAnimation heightAnimation = new GridLengthAnimation()
            {
                Duration = TimeSpan.FromMilliseconds(DURATION),
                From = new GridLength(56),
                To = new GridLength(0)
            };
            layoutBootomGrid?.BeginAnimation(RowDefinition.HeightProperty, heightAnimation);
        }

        public void DualStreamNobandwidthHint()
        {
            string tip = (string)Application.Current.FindResource("DUAL_STREAM_STATE_NOBANDWIDTH");
            // Shows the no-bandwidth text as a short pop-up over the call window.
            AppUIState.getIntance().popupNotify(tip, srcWin, 224, 3000, null, 14, 0.8);
        }

        public void MinimizeWindow()
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Does nothing unless the window is minimized; it restores the top bar height, returns to
        /// Normal and then to LastWindowState, so a maximized window comes back maximized.
        /// </summary>
        public void NormalWindow()
        {
            if (WindowState == WindowState.Minimized)
            {
                windowTopBar.Height = new GridLength(30);
                WindowState = WindowState.Normal;
                WindowState = LastWindowState;
            }
        }

        #region 录制
        /// <summary>
        /// true runs the same action as the start record button, and false runs the same action as
        /// the stop button.
        /// </summary>
        public void RecordControl(bool isStart)
        {
            log.Info("---layout--- RecordControl isStart: " + isStart.ToString());
            if(isStart)
                Action_StartRecordBtn_Click();
            else
                Action_StopRecordBtn_Click();
        }
        #endregion
        #region 举手发言
        public void HandsDown()
        {
           Action_HandsDownCmd();
        }

        #endregion

        #region 分享内容věctor
        public void SetContentSendLayout(bool isContentSend)
        {
            // After an app re-share, the next call is skipped once and the flag is cleared, so the
            // layout is not rebuilt.
            if (isReShareApp)
            {
                isReShareApp = false;
                return;
            }
            // Calls that repeat the current state return early, so the window is not resized and
            // the layout not rebuilt without need.
            if (mIsContentSendLayout == isContentSend)
                return;
            mIsContentSendLayout = isContentSend;
            NormalWindow();
            // Every real change resets the window to its minimum size from resources, after it has
            // been restored from minimized.
            Width = (double)Application.Current.FindResource("minCallSessionWindowWidth");
            Height = (double)Application.Current.FindResource("minCallSessionWindowHeight");
            
            // The layout-mode switch is disabled while content is being sent and enabled again
            // afterwards.
            if (mIsContentSendLayout)
                DisableSwitchLayoutModeBtn();
            else
                EnableSwitchLayoutModeBtn();

            LayoutModeChanged();
        }
        #endregion

        #region 画面
        public void LayoutModeChanged()
        {
            // Clears every forced-view setting, the AI pop-ups and the layout info, then asks the
            // custom layout manager for streams again with no forced id.
            mMaxELemNum = -1;
            AppUIState.getIntance().ForceID = -1;
            AppUIState.getIntance().ForceOri = 0;
            AppUIState.getIntance().ForceLayoutIsVideoMute = false;
            AppUIState.getIntance().FECCWindow.updatePidDevCapability();
            InitReflashMark();
            ClearAllAiPopWin();
            mBCleanAll = false;
            InitLayoutInfo();
            mCustomLayoutMgr.mForceId = -1;
            mCustomLayoutMgr.UpdateRequiredStream();
        }
        #endregion

        #region 局域网共享事件
        /// <summary>
        /// Marks sharing as ended; the share button comes back only if chair mode has not limited
        /// sharing.
        /// </summary>
        public void EnableSharingStatus()
        {
            IsEnabled = true;
            mIsSharing = false;
            if (!mLimitSharing)
            {
                EnableSharingBtn();
            }
        }
        public void DisableSharingStatus()
        {

            // Marks sharing as in progress, which stops onConfMgmtStateChanged from re-enabling
            // the share button.
            mIsSharing = true;
            DisableSharingBtn();
        }
        #endregion

        #region 关闭摄像头设置
        /// <summary>
        /// Shows the close-camera button and hides the disabled one; DisableCameraBtn does the
        /// reverse.
        /// </summary>
        public void EnableCameraBtn()
        {
            CloseCameraVisible = Visibility.Visible;
            disableCameraVisible = Visibility.Collapsed;
        }

        public void DisableCameraBtn()
        {
            CloseCameraVisible = Visibility.Collapsed;
            disableCameraVisible = Visibility.Visible;
        }
        public bool GetCameraStatus()
        {
            // Returns true only while the close-camera button is visible, meaning the last call
            // was EnableCameraBtn.
            return CloseCameraVisible == Visibility.Visible;
        }
        #endregion

        #region 录制
        /// <summary>
        /// Stops the in-call timer and resets its display to zero.
        /// </summary>
        private void StopTimer()
        {
            mIncallTimer?.Stop();
            tbTimer.Text = "00:00:00";
        }

        /// <summary>
        ///  停止本地会议录制
        /// </summary>
        private void StopRecordTimer()
        {
            // The timers always stop; the record panel is hidden only when the record tip setting
            // is not Collapsed.
            mTb_RecordTimer_Text = $"{recording} 00:00";
            mRecordTimer.Stop();
            mRecordIconTimer.Stop();

            if (DataManager.GetInstance().ShowRecordTip == Visibility.Collapsed)
            {
                return;
            }

            SpRecordTimerVisible = Visibility.Collapsed;
        }

        /// <summary>
        ///  开始会议录制
        /// </summary>
        private void StartRecordTimer()
        {
            // While another user is recording, the label shows only the recording text without
            // elapsed time; the counter restarts from 0 either way.
            mTb_RecordTimer_Text = $"{recording} 00:00";
            if (mIsOtherUserRecorded == true)
            {
                mTb_RecordTimer_Text = $"{recording}";
            }
            mRecordTimerCounter = 0;
            mRecordTimer.Start();
            mRecordIconTimer.Start();

            // With the record tip collapsed, the timers run but the timer panel is never shown.
            if (DataManager.GetInstance().ShowRecordTip == Visibility.Collapsed)
            {
                return;
            }

            SpRecordTimerVisible = Visibility.Visible;
        }

        /// <summary>
        /// 请求开始会议录制
        /// </summary>
        private void RequestStartRecord()
        {
            log.Info("-----------start recording");
            // Uses the URL stored by onRestRecordAuthResult and the current call index from
            // AppUIState.
            GalvelioServiceFactory.getGalvelioService().requestStartRecording(AppUIState.getIntance().CallIndex, mRecordingUrl, false);
        }
        #endregion
        #region setlayout
        public void AdjustRecordBtnVisibility()
        {
            // All four record buttons are hidden first, so exactly one at most becomes visible
            // below.
            StartRecordForbiddenBtnVisible = Visibility.Collapsed;
            StopRecordForbiddenBtnVisible = Visibility.Collapsed;
            StartRecordBtnVisible = Visibility.Collapsed;
            StopRecordBtnVisible = Visibility.Collapsed;
            log.Info($"AdjustRecordBtnVisibility,mConfInfo info: {JsonUtil.toJson(mConfInfo)}");
          

            log.Info($"DeviceType:{DeviceType},IsRecording:{IsRecording}");

            // 仅在私有云会议室有录制权限时，可进入会议录制
            if (DeviceType == EDeviceType.EDTCloudMeetingRoom)
            {
                // Recording is allowed only with permission and a meeting that does not disable
                // recording (null mConfInfo counts as not disabled), and only while no one else
                // records. For example, permission true and recordIsDisabled false with no other
                // recorder gives the start button.
                if (!(mIsHasPermissionToRecord && mConfInfo?.recordIsDisabled != true) || mIsOtherUserRecorded == true)
                {
                    // In the blocked case the forbidden start button is shown when idle, but a
                    // running local recording still gets a working stop button.
                    if (!IsRecording)
                        StartRecordForbiddenBtn.Visibility = Visibility.Visible;
                    else
                        StopRecordBtnVisible = Visibility.Visible;
                }
                else
                {
                    if (!IsRecording)
                    {
                        StartRecordBtnVisible = Visibility.Visible;
                    }
                    else
                    {
                        StopRecordBtnVisible = Visibility.Visible;
                    }
                }
            }
            else
            {
                // Every device type other than a cloud meeting room always gets the forbidden
                // start button, whatever its permission.
                StartRecordForbiddenBtn.Visibility = Visibility.Visible;
            }

            log.Info("AdjustRecordBtnVisibility : " + $"\r\n     mIsHasPermissionToRecord :{mIsHasPermissionToRecord}"
                + $"\r\n     mIsOtherUserRecorded :{mIsOtherUserRecorded}"
                + $"\r\n     conf-recordIsDisabled :{mConfInfo?.recordIsDisabled}"
                + $"\r\n     mRecordTimer is running :{mRecordTimer.IsEnabled.ToString()}"
                + $"\r\n     StartRecordForbiddenBtn :{(StartRecordForbiddenBtn.Visibility==Visibility.Visible? "v":"c")}"
                + $"\r\n     StartRecordBtn :{(StartRecordBtnVisible == Visibility.Visible ? "v" : "c")} "
                + $"\r\n     StopRecordBtn  :{(StopRecordBtnVisible == Visibility.Visible ? "v" : "c")}");
        }
        #endregion
    }
}
