/*
 * Drives one live call on the desktop client, from entering the call to leaving it, across the
 * rest of the partial class. Ending a call picks between rejecting an incoming session, hanging up
 * the active call index or just resetting a failed dial. It then closes every call window, resets
 * mute and camera state and returns the user to the main window or logs them out. Video tiles are
 * LayoutCell objects kept in mLayoutCellList by key and hosted in videoGrid, while mlayoutAreaList
 * holds their grid areas. The rest handles the screen-sharing list, one-second call and recording
 * timers, hold state with avatar images, disconnect error text, and vote and quiz windows that
 * apply only to the current conference.
 */
using Microsoft.WindowsAPICodePack.Shell;
using FenmeVex.Controls;
using FenmeVex.View;
using FenmeVex.View.Utils;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using VellaLix.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WinXYSDK;
using Rectangle = System.Drawing.Rectangle;

namespace FenmeVex.ViewModel
{
    public partial class CallSessionViewModel : CommonViewModel
    {
        /// <summary>
        /// Ends or abandons the call according to State. A failed dial or a password prompt only
        /// returns to eCallInit and sends no reject. An incoming call being declined is rejected by
        /// its own index and remote URI. Otherwise the active CallIndex is hung up and the state
        /// moves to eDropping. A CallIndex of -1 means there is no call, so the state goes straight
        /// back to eCallInit.
        /// </summary>
        private void endCallExecute()
        {
            log.Info("endCall  State:" + State);
            // The stack trace is only logged, so the log shows which UI path asked for the
            // hang-up.
            StackTrace ss = new StackTrace();
            log.Info(String.Format("This is not a crash StackTrace,Just a Call StackTrace:\r\n {0}", ss.ToString()));
            if (CallSessionState.eCallFailure == State || CallSessionState.eCallRequirePassword == State)
            {
                State = CallSessionState.eCallInit;
            }
            else
            {
                if (isRejectCall)
                {
                    // The incoming session can already be gone by the time the user declines, so
                    // the reject is skipped and only logged.
                    if (DataManager.GetInstance().IncomingCallSession != null)
                    {
                        AppUIState.getIntance().RejectCall(DataManager.GetInstance().IncomingCallSession.mCallIndex, DataManager.GetInstance().IncomingCallSession.mCallInfoManaged.remoteURI);
                    }
                    else
                    {
                        log.Info("endCall IncommingCallsession is null ");
                    }
                }
                else
                {
                    if (-1 != AppUIState.getIntance().CallIndex)
                    {
                        // No remote URI is passed here, unlike the incoming-call reject, so the
                        // call is identified by index alone.
                        AppUIState.getIntance().RejectCall(AppUIState.getIntance().CallIndex, string.Empty);
                        State = CallSessionState.eDropping;
                    }
                    else
                    {
                        log.Warn("endCall invalid callIndex ");
                        State = CallSessionState.eCallInit;
                    }
                }
            }

            // init inCallMute
            DataManager.GetInstance().InCallMicMute = false;
            // Mute flags are reset before the windows close, so the next call does not start with
            // this call's mic or video mute.
            DataManager.GetInstance().InCallVideoMute = false;

            //Close other windows
            AppUIState.getIntance().CloseWhiteboardWindow();
            AppUIState.getIntance().CloseCallStatisticWindow();
            AppUIState.getIntance().CloseSettingWindow();
            AppUIState.getIntance().CloseSharingCameraSettingWindow();
            AppUIState.getIntance().CloseShareMediaWindow();
            AppUIState.getIntance().CloseMeetingManagerWindow();

            AppUIState.getIntance().CloseContentRecvWindow();
            AppUIState.getIntance().CloseContentSendWindow();

            // The call window is closed after its child windows, and only then is the user routed
            // on: anonymous guests are logged out and signed-in users get the main window back.
            AppUIState.getIntance().CloseCallSessionWindow();

            if (AppUIState.getIntance().mAnonymousLogin)
                AppUIState.getIntance().Logout();
            else
                AppUIState.getIntance().OpenMainControlWindow();

            //when call ends,stopcamera ,reset  muteSpeaker and muteMic
            VellaLix.Service.GalvelioServiceFactory.getGalvelioService().StopCamera(VideoCaptureOrdinalManaged.CAMERA1);
            // The speaker is always unmuted, but the mic can only be unmuted when an active
            // session still gives a call index to pass in.
            VellaLix.Service.GalvelioServiceFactory.getGalvelioService().SetSpeakerMute(false);

            if (DataManager.GetInstance().ActiveCallSession != null)
            {
                VellaLix.Service.GalvelioServiceFactory.getGalvelioService().SetMicMute(DataManager.GetInstance().ActiveCallSession.mCallIndex, false);
            }

            //the meeting has ended at this moment.
            AppUIState.getIntance().IsMeeting = false;

            //This is to ensure that the numbers of conference  is "", whatever the former state was.
            DataManager.GetInstance().MeetingPeopleNumber = "";
        }


        /// <summary>
        /// Only logs the event; the rejected call needs no view-model cleanup here.
        /// </summary>
        public void onIncommingCallReject()
        {
            log.Info("callsession incoming reject");
        }

        /// <summary>
        /// Handles a call that has been answered. If the meeting manager window has focus, the
        /// incoming-call prompt is closed there, because this path does not close it. The mic,
        /// camera and volume actions run only once srcWin exists.
        /// </summary>
        public void onIncommingCall()
        {        
            if (AppUIState.getIntance().MeetingManagerWindow.IsActive)
            {
                AppUIState.getIntance().CloseIncomingCallWindow();
            }

            if (null == srcWin)
            {
                return;     // do NOT work any more id srcWin is null, mute causes huge problems
            }

            // The call starts unmuted with the camera on, so any mute or camera-off state from
            // before the answer is cleared.
            Action_UnMuteMic();
            Action_OpenCamera();
            Action_openVolumeBtn_click();

        }

        /// <summary>
        /// Hands off a finished audio-enhancement dump for upload. It does nothing while the upload
        /// popup is already open, which stops two uploads from sharing one directory.
        /// </summary>
        private void UploadAEDumperData()
        {
            try
            {
                if (!AppUIState.getIntance().PopUploadUC.IsOpen)
                {
                    if (Directory.Exists(DataManager.GetInstance().AEDumperUploadPath))
                    {
                        // Directory.Move fails when the target already exists, so an upload folder
                        // left from an earlier run is deleted first.
                        Directory.Delete(DataManager.GetInstance().AEDumperUploadPath, true);
                    }

                    //move ".log.gz" file to upload directory
                    Directory.Move(DataManager.GetInstance().AEDumperSavePath, DataManager.GetInstance().AEDumperUploadPath);
                    // After the move, the parent dump folder is removed recursively, so the next
                    // recording starts from an empty tree.
                    Directory.Delete(DataManager.GetInstance().AEDumperPath, true);

                    //upload ".log.gz"(AEDumper data) to cloud server
                    VellaLix.Service.GalvelioServiceFactory.getGalvelioService().restUploadAudioEnhancement(DataManager.GetInstance().AEDumperUploadPath, LogType.LOG_TYPE_AE_DUMPER.ToString());
                    // The text is set before the popup opens, so the progress binding has a value
                    // to show from the start.
                    DataManager.GetInstance().LogUploadProgress = (string)Application.Current.FindResource("PrepareZipLog");// only to activate progress update.
                    AppUIState.getIntance().PopUploadUC.SetParameter(Application.Current.FindResource("PrepareZipLog").ToString(), AppUIState.getIntance().MainControlWindow, 250, 6000, null, 14, 0.8);
                }
                else
                {
                    log.Warn("UploadAEDumperData, running upload AEdumper.");
                }
            }
            catch (Exception ex)
            {
                // Any file-system or upload error is logged and swallowed, so a failed upload
                // never breaks the call window.
                log.Error("UploadAEDumperData, e: " + ex);
            }
        }

        /// <summary>
        /// SourceInitialized fires once the window handle exists, so this is the earliest point at
        /// which the caption label can attach to srcWin. Its zero size and centred position are
        /// placeholders until UpdateLabelPosition runs.
        /// </summary>
        private void CallSessionWindow_SourceInitialized(object sender, EventArgs e)
        {
            mCaptionVideoLabel = new VideoLabel(srcWin);
            mCaptionVideoLabel.SetPosition(0, 0, 0, 0, HorizontalAlignment.Center, VerticalAlignment.Center);
        }

        /// <summary>
        /// Starts desktop sharing of the screen at index in ScreenList. It needs an active call,
        /// and index must be at least 0 and less than ScreenList.Count - 1. For example, with two
        /// monitors plus the file and video entries (four items), indexes 0 to 2 pass. The chosen
        /// rectangle goes to the service before the stream starts, so the capture area is set
        /// first.
        /// </summary>
        public void shareContentExecute(int index)
        {
            log.Info("shareContentExecute callIndex: " + AppUIState.getIntance().CallIndex + ", screen count: " + ScreenList.Count + ",index: " + index);
            if (-1 != AppUIState.getIntance().CallIndex && index < ScreenList.Count - 1 && index >= 0)
            {
                Rectangle rect = ScreenList.ElementAt(index).rect;
                AppUIState.getIntance().setContentSharingScreen(ScreenList.ElementAt(index).name);
                VellaLix.Service.GalvelioServiceFactory.getGalvelioService().setSeleteScreenRect(rect);

                AppUIState.getIntance().UIDualStreamSharingType = UIDualStreamSharingType.Screen;
                DualStreamModeManaged type = DualStreamModeManaged.DUAL_STREAM_MODE_SHARPNESS_FRAME_RATE_PRIORITY;
                // With content audio enabled, the screen share also carries system audio, using
                // the DESKSHARING_AUDIO mode.
                if (AppUIState.getIntance().EnableContentAudio)
                    type = DualStreamModeManaged.DUAL_STREAM_MODE_FRAME_RATE_PRIORITY;
                VellaLix.Service.GalvelioServiceFactory.getGalvelioService().dualStreamStart(AppUIState.getIntance().CallIndex, type, DualStreamTypeManaged.DUAL_STREAM_TYPE_SCREENCAPTURE);
            }
            else
            {
                log.Warn("endCall invalid AppState.getIntance().CallIndex ");
            }
        }

        /// <summary>
        /// Draws the local camera tile when no remote layout is in place. An existing
        /// "cameraCellName" cell is reused, or a new "borderIndex0" cell is made with the same
        /// mouse handler as the pooled cells. If no areas have been worked out yet, the grid
        /// switches to 16:9 and gets one area (0, 0, 24, 24), which the camera cell then fills.
        /// </summary>
        private void drawDefaultCameraVideoLayout()
        {
            string elemtName = "cameraCellName";
            log.Info("---video elemt--- DrawDefaultCameraVideoLayout");
            LayoutCell border = null;
            border = GetBorderFromList(elemtName);

            if (null == border)
            {
                border = new LayoutCell();
                border.Name = "borderIndex0";

                // The handler is registered with handledEventsToo set to true, so clicks still
                // reach LayoutBorderMouseUp after child video elements mark the event handled.
                border.AddHandler(Border.MouseDownEvent, new MouseButtonEventHandler(LayoutBorderMouseUp), true);
            }

            if (mlayoutAreaList.Count <= 0)
            {
                UpdateVideoGridLayout(16.0f / 9.0f);
                LayoutElemArea elemArea = new LayoutElemArea(0, 0, 24, 24);
                mlayoutAreaList.Add(elemArea);
            }
            // The camera cell always takes the first area, mlayoutAreaList[0].
            UpdateLayoutImageItem(border, elemtName, mlayoutAreaList[0]);

            //load default image
            FrameworkElement elem = GalvelioServiceFactory.getGalvelioService().getVideoElement4Camera(VideoCaptureOrdinalManaged.CAMERA1);
            // The live camera element replaces whatever the cell was showing, captioned with the
            // user's display name.
            border.UpdateLocalPreview(elem, AppUIState.getIntance().DisplayName, false, false);
        }

        /// <summary>
        /// Moves a cell to a new area and makes sure it is hosted in videoGrid. A WPF element can
        /// have only one parent, so a cell still held by another Grid is removed from it first.
        /// Otherwise AddLayoutCell could not add it to videoGrid.
        /// </summary>
        private void UpdateLayoutImageItem(LayoutCell cell, string imgName, LayoutElemArea elemArea)
        {
            UpdateUIElementArea(cell, elemArea);
            if (null != cell.Parent && cell.Parent != videoGrid)
            {
                (cell.Parent as Grid).Children.Remove(cell);
            }

            //resume camera or content Resource
            if (imgName.Equals("cameraCellName"))
            {
                // The camera cell's pid is reset to 0, so it no longer refers to any remote
                // participant it may have shown before.
                cell.pid = 0;
            }

            AddLayoutCell(imgName, cell);
        }

        /// <summary>
        /// Pre-creates the ten pooled tiles. Index 0 is keyed "cameraCellName" and indexes 1 to 9
        /// become "videoCell0" to "videoCell8", with element names "borderIndex0" to
        /// "borderIndex9".
        /// </summary>
        private void InitMaxLayoutCellResource()
        {
            for (int i = 0; i < 10; i++)
            {
                //init the camera cell
                LayoutCell border = new LayoutCell();
                border.Name = "borderIndex" + i;
                border.AddHandler(Border.MouseDownEvent, new MouseButtonEventHandler(LayoutBorderMouseUp), true);
                string strKey = (i == 0) ? "cameraCellName" : "videoCell" + (i - 1);
                AddLayoutCell(strKey, border);
            }
        }
        /// <summary>
        /// Records cell under key and hosts it in videoGrid when that grid exists. If a different
        /// cell was stored under the key, it is taken out of its Grid and disposed, so each key
        /// owns exactly one live cell. Adding the same cell again returns early, which keeps a cell
        /// from being disposed while it is still stored.
        /// </summary>
        private void AddLayoutCell(string key, LayoutCell cell)
        {
            if(null != videoGrid)
            {
                if (!videoGrid.Children.Contains(cell))
                {
                    videoGrid.Children.Add(cell);
                }
            }

            if (mLayoutCellList.ContainsKey(key))
            {
                if (mLayoutCellList[key] == cell)
                {
                    return;
                }
                if (null != mLayoutCellList[key])
                {
                    if (null != mLayoutCellList[key].Parent)
                    {
                        (mLayoutCellList[key].Parent as Grid).Children.Remove(mLayoutCellList[key]);
                    }
                    mLayoutCellList[key].Dispose();
                }
            }
            // The indexer adds or overwrites the entry, so a new key needs no separate Add call.
            mLayoutCellList[key] = cell;
        }
        
        /// <summary>
        /// Repositions the caption label and every per-stream label for the given full-screen
        /// state.
        /// </summary>
        private void UpdateLabelPosition(bool parentIsInFullScreen)
        {
            log.Debug("UpdateLabelPosition");

            //wait rendering  show video element,
            srcWin.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                // The work is queued at Render priority, so it runs after layout has placed the
                // video elements and the labels read final positions.
                log.Debug("UpdateLabelPosition0");
                if (null != mCaptionVideoLabel)
                {
                    mCaptionVideoLabel.SetParentFullScreenState(parentIsInFullScreen);
                    mCaptionVideoLabel.UpdatePosition();
                }

                // Null label entries are allowed in mVideoLabList and are skipped.
                foreach (KeyValuePair<string, VideoLabel> kvp in mVideoLabList)
                {
                    // update label position
                    if (null != kvp.Value)
                    {
                        kvp.Value.SetParentFullScreenState(parentIsInFullScreen);
                        kvp.Value.UpdatePosition();
                    }
                }
            }));
        }

        /// <summary>
        /// Takes the named cell off videoGrid but leaves it in mLayoutCellList undisposed, so
        /// AddLayoutCell can show it again later. An unknown name does nothing.
        /// </summary>
        private void DeleteLayoutImageItem(string elemName)
        {
            LayoutCell cell = null;
            mLayoutCellList.TryGetValue(elemName, out cell);
            LayoutCell border = cell;
            if (null != border)
            {
                log.Info("---video elemt--- DeleteLayoutImageItem elemtNam: " + elemName);
                if (null != videoGrid)
                {
                    if (videoGrid.Children.Contains(border))
                    {
                        videoGrid.Children.Remove(border);
                    }
                }
            }
        }

        /// <summary>
        /// Applies row, column and their spans to the cell. Failures are only logged, so one bad
        /// area does not stop the rest of the layout from drawing.
        /// </summary>
        private void UpdateUIElementArea(LayoutCell cell, LayoutElemArea elemArea)
        {
            try
            {
                cell.UpdateCellPosition(elemArea.row, elemArea.column, elemArea.rSpan, elemArea.cSpan);
            }
            catch (Exception ex)
            {
                log.Error("UpdateUIElementArea, e: " + ex);
            }
        }

        /// <summary>
        /// Runs every second and shows the call length. The counter is split into hours and "mm:ss"
        /// taken from a DateTime built from that many seconds. For example, 3725 gives "1:" plus
        /// "02:05", which is "1:02:05", while 59 gives "00:59". The value is shown before the
        /// counter goes up, so the first tick shows the starting count.
        /// </summary>
        private void DateAndTimerEvent(object sender, EventArgs e)
        {
            AppUtils.RunOnUIThread(() =>
            {
                string strTimer = string.Empty;
                DateTime dt = new DateTime(mTimerCounter * TimeSpan.TicksPerSecond);
                if (mTimerCounter >= 3600)
                {
                    strTimer = (mTimerCounter / 3600).ToString() + ":";
                }
                strTimer = strTimer + dt.ToString("mm:ss");
                Tb_Timer_Text = strTimer;
                mTimerCounter++;
                // The per-second tick is also where expired AI parameters are checked.
                DataManager.GetInstance().CheckAiParamExpire();
            });
        }

        private void videoLabelUpdateEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Same time format as the call timer, but for recording. When another participant is the
        /// one recording, only the label is shown, because this client's counter does not reflect
        /// their recording length.
        /// </summary>
        private void RecordTimerEvent(object sender, EventArgs e)
        {
            AppUtils.RunOnUIThread(() =>
            {
                string strTimer = string.Empty;
                DateTime dt = new DateTime(mRecordTimerCounter * TimeSpan.TicksPerSecond);
                if (mRecordTimerCounter >= 3600)
                {
                    strTimer = (mRecordTimerCounter / 3600).ToString() + ":";
                }
                strTimer = strTimer + dt.ToString("mm:ss");
                if (mIsOtherUserRecorded)
                {
                    Tb_RecordTimer_Text = string.Format("{0} ", recording);
                }
                else
                {
                    Tb_RecordTimer_Text = string.Format("{0} ", recording) + strTimer;
                }
                mRecordTimerCounter++;
            });
        }

        /// <summary>
        /// Creates the recording timer with a one-second tick; the timer is not started here.
        /// Because it is a DispatcherTimer, ticks arrive on the UI thread.
        /// </summary>
        private void initRecordTimer()
        {
            mRecordTimer = new DispatcherTimer();
            mRecordTimer.Tick += RecordTimerEvent;
            mRecordTimer.Interval = new TimeSpan(0, 0, 0, 1);
        }

        /// <summary>
        /// The overlay is always created on bdGalvelioLive, but it is given a page and shown only when
        /// a live-info URL can be built.
        /// </summary>
        private void InitGalvelioLiveWeb()
        {
            mWebBrowserOverlay = new WebBrowserOverlay(bdGalvelioLive);

            string galvelioLiveUrl= GetGalvelioLiveUrl();
            if (galvelioLiveUrl.Length == 0)
            {
                return;
            }

            mWebBrowserOverlay.Url = galvelioLiveUrl;
            mWebBrowserOverlay.Show();
        }

        /// <summary>
        /// Builds the live-info page address, or an empty string when either the query or the URL
        /// template is empty. The template's {0} receives LiveInfoQuery. Then a random value, the
        /// H5 locale and the enterprise flag are appended. Random.Next(1000, 9999) returns values
        /// from 1000 to 9998, since the upper bound is exclusive.
        /// </summary>
        private string GetGalvelioLiveUrl()
        {
            if (AppUIState.getIntance().LiveInfoQuery.Length == 0 ||
                AppUIState.getIntance().Html5Urls.liveInfoUrl.Length == 0)
            {
                return string.Empty;
            }

            // generate random number to disable web cache
            Random rd = new Random();
            int randomValue = rd.Next(1000, 9999);
            string urlExtension = string.Format("&random={0}&locale={1}&userInEnterprise={2}", randomValue,
                AppUtils.sH5Locale, AppUIState.getIntance().UserInEnterprise);

            return string.Format(AppUIState.getIntance().Html5Urls.liveInfoUrl,
                AppUIState.getIntance().LiveInfoQuery)
              + urlExtension;
        }

        /// <summary>
        /// The "more" popup is closed first, so it does not stay open over the DTMF keypad window.
        /// </summary>
        private void openBoard(object sender, RoutedEventArgs e)
        {
            this.pop_more.IsOpen = false;
            AppUIState.getIntance().OpenDTMFBoardWindow();
        }

        /// <summary>
        /// Applies the chairman's content and whiteboard permissions to the share menu. This only
        /// runs when conference info exists and chairman mode is on. App categories 0, 2, 3 and 4
        /// follow the content switch and category 1 follows the whiteboard switch, using "hide" to
        /// hide an entry and an empty string to show it.
        /// </summary>
        public void dealWithScreenList(ObservableCollection<ScreenInfo> mScreenList)
        {
            if (mConfInfo == null || !mConfInfo.isChairmanMode) return;
            bool contentIsVisible = false;
            bool whiteboardIsVisible = false;
            if (mConfInfo.contentIsDisabled)
            {
                // The null-conditional check means a null AppList skips the loop but still goes on
                // to the button choice below.
                if (AppList?.Count > 0)
                {
                    foreach (AppInfoManagedWrapped app in AppList)
                    {
                        if (0 == app.category ||
                            2 == app.category ||
                            3 == app.category ||
                            4 == app.category)
                        {
                            app.IsVisible = "hide";
                        }
                    }
                }
            }
            else
            {
                contentIsVisible = true;

                if (AppList?.Count > 0)
                {
                    foreach (AppInfoManagedWrapped app in AppList)
                    {
                        if (0 == app.category ||
                            2 == app.category ||
                            3 == app.category ||
                            4 == app.category)
                        {
                            app.IsVisible = "";
                        }
                    }
                }
            }
            if (mConfInfo.whiteboardIsDisabled)
            {
                if (AppList?.Count > 0)
                {
                    foreach (AppInfoManagedWrapped app in AppList)
                    {
                        if(1 == app.category)
                        {
                            app.IsVisible = "hide";
                        }
                    }
                }
            }
            else
            {
                whiteboardIsVisible = true;

                if (AppList?.Count > 0)
                {
                    foreach (AppInfoManagedWrapped app in AppList)
                    {
                        if (1 == app.category)
                        {
                            app.IsVisible = "";
                        }
                    }
                }
            }

            // Both buttons are collapsed first so exactly one ends up visible. The normal share
            // button shows if either content or whiteboard is allowed, and the forbidden button
            // shows only when both are disabled.
            ContentNormalBtnVisible = Visibility.Collapsed;
            ContentForbiddenBtnVisible = Visibility.Collapsed;
            if (contentIsVisible || whiteboardIsVisible)
            {
                ContentNormalBtnVisible = Visibility.Visible;
            }
            else
            {
                ContentForbiddenBtnVisible = Visibility.Visible;
            }
        }

        /// <summary>
        /// Rebuilds ScreenList from the detected monitors, in the dictionary's order. The file and
        /// video entries always come after the monitors. A whiteboard entry is added last, only
        /// when the client config allows it and ShowWhiteboard is true. Positions matter, because
        /// shareContentExecute picks screens by index.
        /// </summary>
        public void onUpdateScreenList(Dictionary<string, Rectangle> scs)
        {
            ScreenList.Clear();
            foreach (KeyValuePair<string, Rectangle> pair in scs)
            {
                ScreenInfo tempSi = new ScreenInfo();
                tempSi.Tag = (uint)ScreenInfo.SharingType.Desktop;
                tempSi.name = pair.Key;
                tempSi.rect = pair.Value;
                tempSi.IsOriginal = "1";
                ScreenList.Add(tempSi);
            }

            // The fixed file and video entries are marked IsOriginal "1" like the monitors, while
            // the whiteboard entry keeps the default value.
            ScreenInfo si = new ScreenInfo { IsOriginal = "1" };
            si.name = (string)App.Current.FindResource("MEDIA_SHARING_FILE");
            si.Tag = (uint)ScreenInfo.SharingType.File;
            ScreenList.Add(si);

            ScreenInfo siVideo = new ScreenInfo { IsOriginal = "1" };
            siVideo.name = (string)App.Current.FindResource("OTHER_SHARING_VIDEO");
            siVideo.Tag = (uint)ScreenInfo.SharingType.Video;
            ScreenList.Add(siVideo);

            if (DataManager.GetInstance().ClientConfigs.enableWhiteboard && DataManager.GetInstance().ShowWhiteboard)
            {
                ScreenInfo siWhiteBoard = new ScreenInfo();
                siWhiteBoard.Tag = (uint)ScreenInfo.SharingType.Whiteboard;
                siWhiteBoard.name = (string)App.Current.FindResource("WHITE_BOARD");
                ScreenList.Add(siWhiteBoard);
            }
        }

        /// <summary>
        /// Clears the call index and decides whether the disconnect counts as an error. In eCalling
        /// or eCallConnected, the reason is used as a resource key for ErrorString, the state
        /// becomes a failure, and false is returned. In any other state nothing is shown and true
        /// is returned.
        /// </summary>
        public bool reset(String disconnectReason)
        {
            AppUIState.getIntance().CallIndex = -1;
            log.Info("reset disconnect reason: " + disconnectReason + " State: " + State);

            CloseCallingPopWin();
            if (CallSessionState.eCalling == State || CallSessionState.eCallConnected == State)
            {
                String key = String.Empty;
                try
                {
                    // FindResource throws ResourceReferenceKeyNotFoundException for an unknown
                    // key, so an unmapped reason falls back to the generic "DefaultErrorTip" text.
                    key = (String)App.Current.FindResource(disconnectReason);
                }
                catch (ResourceReferenceKeyNotFoundException ex)
                {
                    log.Error("reset Resource: " + disconnectReason + " Not Found, Use Default" + ex);
                    key = (String)App.Current.FindResource("DefaultErrorTip");
                }

                ErrorString = key;

                // These quota, balance and permission reasons use eCallLongInfoFailure, which is a
                // separate failure state from the ordinary eCallFailure. Any other reason,
                // including null, gives eCallFailure.
                if (disconnectReason != null && (disconnectReason.Equals("PSTN_CONF_CALL") ||
                    disconnectReason.Equals("PSTN_EN_CONF_LOW_BALANCE") ||
                    disconnectReason.Equals("PSTN_OFFICE_GALVELIO_LOW_BALANCE") ||
                    disconnectReason.Equals("PSTN_OFFICE_GALVELIO_UNSUPPORT_DISTRICT") ||
                    disconnectReason.Equals("PSTN_EN_GALVELIO_LOW_BALANCE") ||
                    disconnectReason.Equals("OFFICE_GALVELIO_SESSION_EXCEED") ||
                    disconnectReason.Equals("CONF_SESSION_EXCEED") ||
                    disconnectReason.Equals("NORMAL_CONF_SESSION_EXCEED") ||
                    disconnectReason.Equals("LARGE_CONF_SESSION_EXCEED") ||
                    disconnectReason.Equals("EN_GALVELIO_SESSION_EXCEED_LOW_BALANCE") ||
                    disconnectReason.Equals("EN_CONF_SESSION_EXCEED_LOW_BALANCE") ||
                    disconnectReason.Equals("NORMAL_OFFICE_GALVELIO_SESSION_EXCEED") ||
                    disconnectReason.Equals("CONF_SESSION_EXCEED_LIMIT_TIME") ||
                    disconnectReason.Equals("NORMAL_EN_GALVELIO_SESSION_EXCEED") ||
                    disconnectReason.Equals("NEN_NORMAL_CONF_SESSION_EXCEED") ||
                    disconnectReason.Equals("NOT_ALLOW_CONFERENCE_ANONYMOUS_CALL") ||
                    disconnectReason.Equals("NOT_ALLOW_CONFERENCE_CALL") ||
                    disconnectReason.Equals("NOT_ALLOW_INVITE_EXTERNAL_CALL") ||
                    disconnectReason.Equals("NOT_ALLOW_CONFERENCE_EXTERNAL_CALL") ||
                    disconnectReason.Equals("EN_CONFERENCE_NO_BALANCE")))
                    State = CallSessionState.eCallLongInfoFailure;
                else
                    State = CallSessionState.eCallFailure;

                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Closes the outgoing-call popup only while it is visible. OutgoingCallBd's child is
        /// cleared first, so that content is detached from the border before the window goes. The
        /// reference is then dropped, so a later call builds a new popup.
        /// </summary>
        private void CloseCallingPopWin()
        {
            if (null != CallingPopWin && CallingPopWin.IsVisible)
            {
                OutgoingCallBd.Child = null;
                CallingPopWin.Close();
                CallingPopWin = null;
            }
        }

        /// <summary>
        /// A one-shot flag: when a sharing restart is pending, the flag is cleared, sending
        /// restarts in the stored DualStreamMode, and the method returns true. Otherwise it returns
        /// false and does nothing.
        /// </summary>
        public bool CheckRestartDualStream()
        {
            if (mWaitRestartDualStream)
            {
                mWaitRestartDualStream = false;
                VellaLix.Service.GalvelioServiceFactory.getGalvelioService().dualStreamStart(AppUIState.getIntance().CallIndex, AppUIState.getIntance().DualStreamMode, DualStreamTypeManaged.DUAL_STREAM_TYPE_SCREENCAPTURE);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Switches the view between hold and active call. The whiteboard window closes in both
        /// directions.
        /// </summary>
        public void onHoldMedia(int callIndex, bool onHold)
        {
            mIsOnholdState = onHold;
            if (AppUIState.getIntance().mWhiteboardWindow != null)
            {
                AppUIState.getIntance().CloseWhiteboardWindow();
            }

            if (onHold)
            {

                // On hold, the video area is swapped for the hold panel, the FECC window is closed
                // if enabled, the tiles are cleared, and the user's avatar is loaded when a
                // profile exists.
                CallSessionContent.Visibility = System.Windows.Visibility.Collapsed;
                OnholdGrid.Visibility = System.Windows.Visibility.Visible;
                if (AppUIState.getIntance().FECCWindow.IsEnabled)
                {
                    AppUIState.getIntance().FECCWindow.Close();
                }
                ClearLayout();
                VellaLix.Module.RestAPI.UserProfile userProfile = AppUIState.getIntance().UserProfile;
                if (userProfile != null)
                {
                    SetHoldHeaderImage(userProfile.profilePicture);
                }
            }
            else
            {
                CallSessionContent.Visibility = System.Windows.Visibility.Visible;
                OnholdGrid.Visibility = System.Windows.Visibility.Collapsed;

                //re-draw call session video window
                mCustomLayoutMgr.UpdateRequiredStream();
                onVideoLayoutChanged(AppUIState.getIntance().LayoutInfo); 
            }

        }

        /// <summary>
        /// Sets the hold-screen avatar from a non-empty URL. If the portrait manager returns its
        /// default picture, holdStateIconImg is left unchanged. The download callback passed here
        /// is the other path that sets it.
        /// </summary>
        public void SetHoldHeaderImage(String avtUrl)
        {
            if (null != avtUrl && avtUrl.Length > 0)
            {
                BitmapImage userImage = PortraitMgr.getInstance().getPortait(avtUrl, onUserIamgeDownloadCompleted, true);
                if (!PortraitMgr.getInstance().isDefaultUserImage(userImage))
                {
                    holdStateIconImg = userImage;
                }
            }
        }

        //user avatar is synchronized and the default Background show on UI
        private void onUserIamgeDownloadCompleted(String url, String localFileName)
        {
            // Download callbacks may come from any thread, so decoding and the property update are
            // marshalled to the UI dispatcher.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                BitmapImage userImage = decodeImage(localFileName);
                holdStateIconImg = userImage;
            }));
        }

        /// <summary>
        /// Loads an image from an absolute file path. If loading fails, the warning is logged and
        /// the "imageDefaulContact" resource is returned, so the result is never null after a
        /// handled error.
        /// </summary>
        private BitmapImage decodeImage(string fileName)
        {
            BitmapImage userImage = null;
            try
            {
                userImage = new BitmapImage();
                userImage.BeginInit();
                userImage.UriSource = new Uri(fileName, UriKind.Absolute);
                userImage.EndInit();
            }
            catch (Exception e)
            {
                log.Warn("fail to decode image after download " + fileName, e);
                userImage = (BitmapImage)Application.Current.FindResource("imageDefaulContact");
            }

            return userImage;
        }

        /// <summary>
        /// Chooses the large default remote avatar by device type. EDTAPP and any unlisted type
        /// both get the contact image.
        /// </summary>
        public void SetDefaultRemoteHeaderImage(EDeviceType type = EDeviceType.EDTAPP)
        {
            switch (type)
            {
                case EDeviceType.EDTGalvelio:
                    RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultNEBig");
                    break;
                case EDeviceType.EDTCloudMeetingRoom:
                    RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultCloudBig");
                    break;
                case EDeviceType.EDTGroup:
                    RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultGroupBig");
                    break;
                case EDeviceType.EDTH323:
                    RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultH323Big");
                    break;
                case EDeviceType.EDTBRUCE:
                    RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultMEBig");
                    break;
                case EDeviceType.EDTTVBOX:
                    RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultCEBig");
                    break;
                case EDeviceType.EDTAPP:
                    RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultContactBig");
                    break;
                default:
                    RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultContactBig");
                    break;
            }
        }

        /// <summary>
        /// Does the same by number-type string, matched exactly and case-sensitively. "APP" and any
        /// unknown string, null included, get the contact image.
        /// </summary>
        public void SetDefaultRemoteHeaderImage(string numberType = "APP")
        {
            if ("GALVELIO".Equals(numberType))
            {
                RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultNEBig");
            }
            else if ("CONFERENCE".Equals(numberType))
            {
                RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultCloudBig");
            }
            else if ("H323".Equals(numberType))
            {
                RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultH323Big");
            }
            else if ("BRUCE".Equals(numberType))
            {
                RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultMEBig");
            }
            else if ("TVBOX".Equals(numberType))
            {
                RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultCEBig");
            }
            else if ("APP".Equals(numberType))
            {
                RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultContactBig");
            }
            else
            {
                RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultContactBig");
            }
        }

        public void ClearContentFrame()
        {
            ContentImage = null;
        }

        /// <summary>
        /// Decides whether a conference event belongs to this call. With no current call info every
        /// conference number is accepted. Otherwise callUrl must equal conferenceNo exactly, by
        /// case-sensitive ordinal comparison.
        /// </summary>
        public bool IsCurrentConference(string conferenceNo)
        {
            log.Info("get in IsCurrentConference, conferenceNo=" + conferenceNo);
            
            if(null == mCurrentCallInfo)
            {
                return true;
            }

            if (!mCurrentCallInfo.callUrl.Equals(conferenceNo))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the window for the started vote type. Types 0 and 1 do nothing. Type 2 reopens the
        /// registration window, and type 3 closes both quiz windows and reopens the tip. Closing
        /// before opening means each vote gets a new window carrying the new data.
        /// </summary>
        public void StartVote(ConfMgmtVoteSignature vo)
        {
            if (!IsCurrentConference(vo.conferenceNo)) return;
            switch (vo.voteType)
            {
                case 0:
                    break;
                case 1:
                    break;
                case 2:
                    AppUIState.getIntance().CloseRegistrationWindow();
                    AppUIState.getIntance().OpenRegistrationWindow();
                    AppUIState.getIntance().RegistrationWindow.SetVo(vo);
                    break;
                case 3:
                    AppUIState.getIntance().CloseQuizTipWindow();
                    AppUIState.getIntance().CloseQuizWindow();
                    AppUIState.getIntance().OpenQuizTipWindow();
                    AppUIState.getIntance().QuizTipWindow.SetVo(vo);
                    break;
            }
        }

        /// <summary>
        /// Handles a stopped vote the same way as StartVote, sending the stop signature to the same
        /// windows. Any exception from the window calls is logged rather than thrown.
        /// </summary>
        public void StopVote(ConfMgmtVoteSignature vo)
        {
            try
            {
                if (!IsCurrentConference(vo.conferenceNo)) return;
                switch (vo.voteType)
                {
                    case 0:
                        break;
                    case 1:
                        break;
                    case 2:
                        AppUIState.getIntance().CloseRegistrationWindow();
                        AppUIState.getIntance().OpenRegistrationWindow();
                        AppUIState.getIntance().RegistrationWindow.SetVo(vo);
                        break;
                    case 3:
                        AppUIState.getIntance().CloseQuizTipWindow();
                        AppUIState.getIntance().CloseQuizWindow();
                        AppUIState.getIntance().OpenQuizTipWindow();
                        AppUIState.getIntance().QuizTipWindow.SetVo(vo);
                        break;
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        /// <summary>
        /// Each signed-in user update rebuilds the quiz tip window, closing the quiz window too,
        /// and hands it the user record.
        /// </summary>
        public void VoteSignatureUser(ConfMgmtVoteSignatureUser user)
        {
            if (!IsCurrentConference(user.conferenceNo)) return;
            AppUIState.getIntance().CloseQuizTipWindow();
            AppUIState.getIntance().CloseQuizWindow();
            AppUIState.getIntance().OpenQuizTipWindow();
            AppUIState.getIntance().QuizTipWindow.SetVo(user);
        }


        /// <summary>
        /// Published answers also replace both quiz windows with a new tip window that shows the
        /// result.
        /// </summary>
        public void AnswerPublish(ConfMgmtAnswerPublish result)
        {
            if (!IsCurrentConference(result.conferenceNo)) return;
            AppUIState.getIntance().CloseQuizTipWindow();
            AppUIState.getIntance().CloseQuizWindow();
            AppUIState.getIntance().OpenQuizTipWindow();
            AppUIState.getIntance().QuizTipWindow.AnswerPublish(result);
        }

        /// <summary>
        /// Marks a full rebuild: mBCleanAll makes the next InitLayoutInfo clear everything, and
        /// each of the MAX_ELEM_NUM update flags is set so every tile is redrawn.
        /// </summary>
        private void InitReflashMark()
        {
            mBCleanAll = true;
            for (int i = 0; i < MAX_ELEM_NUM; i++)
            {
                mBUpdateList[i] = true;
            }
        }

        /// <summary>
        /// Rebuilds the tile layout from mStreamInfo, in order: optional full clear, tile count,
        /// content adjustment, positions, remote tiles, then the camera tile.
        /// </summary>
        private void InitLayoutInfo()
        {
            if (mBCleanAll)
            {
                InitClearLayout();
            }
            mLayoutNumber = GetLayoutNumber(mStreamInfo);

            bool layoutCountCut = false;
            // In a local parallel session with more than two tiles, when no content is being sent
            // and the roster returns a main-venue element, the count is cut to 2, or to 3 if
            // content is being received. For example, four remote streams give 5 tiles, which
            // drops to 2.
            if(DataManager.GetInstance().IsLocalParallelSession && mLayoutNumber > 2 && !mIsContentSendLayout)
            {
                if(mCustomLayoutMgr.GetMainVenuesRosterElemId() != -1)
                {
                    layoutCountCut = true;
                    mLayoutNumber = mIsContentRecv == true? 3 : 2;
                    
                }
            }
           
            ContentLayoutInfoAdjust();
            GetLayoutElemsPos();
            DrawRemoteVideoLayout();

            // The camera tile is redrawn when slot 0 is flagged. It is also redrawn when received
            // content uses the two-picture PiP mode, or when, without content and outside gallery
            // mode, exactly two tiles are shown.
            bool isNeedDrawCameraVideoLayout = mBUpdateList[0] ||
                (mIsContentRecv && DataManager.GetInstance().ContentRecvLayoutMode == UILayoutContentRecvMode.TWO_PIC_PIP) ||
                (!mIsContentRecv && !DataManager.GetInstance().IsLayoutIsGalleryMode && mLayoutNumber == 2);
            if (isNeedDrawCameraVideoLayout)
            {
                DrawCameraVideoLayout(false);
            }
            //clean local elem
            if (layoutCountCut == true)
            {
                // The streams left out by the cut are cleared afterwards. With the full count 5
                // and mLayoutNumber 2, ClearRemoteElem runs for 2, 3 and 4, each time with 5.
                int tempNumber = GetLayoutNumber(mStreamInfo);
                for (int i = mLayoutNumber; i < tempNumber; i++)
                {
                    ClearRemoteElem(i,tempNumber);
                }
            }
        }

        /// <summary>
        /// The area list is cleared along with the tiles, so the next draw recalculates the areas
        /// rather than reusing the old ones.
        /// </summary>
        public void InitClearLayout()
        {
            ClearLayout();
            mlayoutAreaList.Clear();
        }

        /// <summary>
        /// Counts tiles as one per remote layout entry plus one for the local camera. For example,
        /// three entries give 4. Missing info or a missing layoutInfos array gives 1, which is the
        /// camera alone.
        /// </summary>
        private int GetLayoutNumber(LayoutChangedInfoManaged info)
        {
            if (null == info || info.layoutInfos == null)
            {
                log.Info("GetMultPicMode info is null or info.layoutInfos is null");
                return 1;
            }

            return info.layoutInfos.Length + 1;
        }

        /// <summary>
        /// The grid is recomputed only when the ratio differs exactly from mRatioTemplate, so
        /// repeating the same ratio leaves the grid untouched.
        /// </summary>
        private void UpdateVideoGridLayout(float ratio)
        {
            if (mRatioTemplate != ratio)
            {
                SetLayoutRatio(ratio);
                ReCalcVideoGridRatio();
            }
        }

        /// <summary>
        /// Refreshes the volume indicator on every stored tile, including tiles that
        /// DeleteLayoutImageItem took off the grid, and skips null entries.
        /// </summary>
        public void UpdateLayoutAudioVolume()
        {
            foreach (KeyValuePair<string, LayoutCell> kvp in mLayoutCellList)
            {
                if (null != kvp.Value)
                {
                    LayoutCell border = kvp.Value;
                    border.UpdateAudioVolume();
                }
            }
        }
    }
}
