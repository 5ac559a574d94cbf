/*
 * Drives the in-call window: it holds the call's display strings and button visibilities for data
 * binding, and turns button presses into calls on the media service and the shared AppUIState and
 * DataManager singletons. Every property setter raises a change notification, and every command is
 * a RelayCommand built the first time it is read, which then forwards to an Action_ method. The
 * State setter does the most: entering eCalling starts the local camera preview and the calling
 * popup, entering eCallConnected schedules a join notice, and failure states show a popup whose
 * callback resets the call. LoadedCommand must run before the other commands, because it sets
 * srcWin and starts the timers they use, and UnLoadedCommand stops the timers and releases the
 * video elements.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using FenmeVex.View;
using FenmeVex.View.CallWindows;
using FenmeVex.View.Utils;
using UICommons;
using log4net;
using VellaLix.Service;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Windows.Threading;
using WinXYSDK;
using FenmeVex.Locator;

namespace FenmeVex.ViewModel
{
    public partial class CallSessionViewModel : CommonViewModel
    {
        /// <summary>
        /// The setter ignores null and values equal to the current one, so a null can never clear
        /// the name and repeated assignments raise no notification.
        /// </summary>
        public string UserDisplayName
        {
            get
            {
                return mUserDisplayName;
            }
            set
            {
                if (value != null && !value.Equals(mUserDisplayName))
                {
                    mUserDisplayName = value;
                    RaisePropertyChanged("UserDisplayName");
                }
            }
        }

        /// <summary>
        /// Same guard as UserDisplayName; OpenMeetingMgr and Action_StopRecordBtn_Click both read
        /// this number.
        /// </summary>
        public string UserNumber
        {
            get
            {
                return mUserNumber;
            }
            set
            {
                if (value != null && !value.Equals(mUserNumber))
                {
                    mUserNumber = value;
                    RaisePropertyChanged("UserNumber");
                }
            }
        }

        public string Title
        {
            get
            {
                return mTitle;
            }
            set
            {
                if (value != null && !value.Equals(mTitle))
                {
                    mTitle = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// The string passed to RaisePropertyChanged must match the property name DeveiceNumber
        /// exactly as spelled, or bindings to it will not refresh.
        /// </summary>
        public string DeveiceNumber
        {
            get
            {
                return mDeviceNumber;
            }
            set
            {
                if (value != null && !value.Equals(mDeviceNumber))
                {
                    mDeviceNumber = value;
                    RaisePropertyChanged("DeveiceNumber");
                }
            }
        }
        /// <summary>
        /// Unlike the string properties, this setter raises a notification even when the value is
        /// unchanged.
        /// </summary>
        public UICallSessionMode CallSessionMode
        {
            get
            {
                return mCallSessionMode;
            }
            set
            {
                mCallSessionMode = value;
                RaisePropertyChanged("CallSessionMode");
            }
        }

        /// <summary>
        /// Side effects run only on a real change, so setting the same state twice does not reopen
        /// the camera or show a second popup. After the notification, CallSessionMode is refreshed
        /// from AppUIState before the per-state branches run.
        /// </summary>
        public CallSessionState State
        {
            get
            {
                return mState;
            }
            set
            {
                if (mState != value)
                {
                    mState = value;
                    RaisePropertyChanged("State");
                    CallSessionMode = AppUIState.getIntance().CallSessionMode;
                    // Reaching eCallConnected schedules the join notice, which appears three
                    // seconds later.
                    if (State == CallSessionState.eCallConnected)
                    {
                        startNotifyTimer();
                    }
                    // Both failure states show ErrorString, so a caller must set ErrorString
                    // before State, because the text is read at the moment of the transition. When
                    // the popup closes after FAILURE_CLEAN_INTERVAL, OnTimedFailureCleanCallBack
                    // is called.
                    if (mState == CallSessionState.eCallFailure
                        || mState == CallSessionState.eCallLongInfoFailure)                        
                    {
                        AppUIState.getIntance().popupNotify(ErrorString, srcWin, 250, FAILURE_CLEAN_INTERVAL, OnTimedFailureCleanCallBack, 14, 0.8, false);
                    }

                    // While dialling, the video-in device saved in the settings is bound to
                    // capture ordinal vidCap_2 and started, and its element becomes the local
                    // preview. UnLoadedCommand and Action_CloseCamera stop that same ordinal.
                    if (mState == CallSessionState.eCalling)
                    {
                        ChooseDevParamManaged chooseDevView = new ChooseDevParamManaged();
                        chooseDevView.devType = MediaDevTypeManaged.VIDEO_CAPTURE;
                        chooseDevView.symbolicLink = AppUIState.getIntance().AppSettingsInfo.videoInID;
                        chooseDevView.vidCapOrdinal = VideoCaptureOrdinalManaged.CAMERA1;
                        GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(chooseDevView);
                        GalvelioServiceFactory.getGalvelioService().StartCamera(VideoCaptureOrdinalManaged.CAMERA1);
                        FrameworkElement localView = GalvelioServiceFactory.getGalvelioService().getVideoElement4Camera(VideoCaptureOrdinalManaged.CAMERA1);
                        // A WPF element can have only one logical parent. Detaching the preview
                        // from its previous Border first keeps the assignment to
                        // OutgoingCallBd.Child from throwing when the element is reused across
                        // calls.
                        if (localView.Parent != null && localView.Parent is Border)
                        {
                            ((Border)localView.Parent).Child = null;
                        }
                        this.OutgoingCallBd.Child = localView;

                        // The calling popup is shown only outside GalvelioLive mode. Its owner is
                        // srcWin (given by setSrcWin when this runs before the window has loaded),
                        // so it stays above the call window, and UnLoadedCommand closes it and sets
                        // the reference to null.
                        if (AppUIState.getIntance().CallSessionMode != UICallSessionMode.GalvelioLive)
                        {
                            CallingPopWin = new CallingWindow();
                            CallingPopWin.Owner = srcWin;
                            CallingPopWin.ShowInTaskbar = false;
                            CallingPopWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            CallingPopWin.Show();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows a one-time notice three seconds after the call connects. The text is the
        /// firstJoinMeeting1 resource followed by UserDisplayName.
        /// </summary>
        public void startNotifyTimer()
        {
            notifyTimer.Interval = TimeSpan.FromSeconds(3);
            notifyTimer.Tick += new EventHandler((object s, EventArgs e) =>
            {
                // The timer is stopped as soon as it ticks, so the notice is shown once per start.
                notifyTimer.Stop();
                // 入会成功提醒
                PopupNotify popupNotify = new PopupNotify();
                // FindResource returns an object, and joining it to UserDisplayName with + uses
                // that object's string form.
                var firstJoinMeetingText1 = Application.Current.FindResource("firstJoinMeeting1");
                var firstJoinMeetingText2 = Application.Current.FindResource("firstJoinMeeting2");
                popupNotify.SetParameter(firstJoinMeetingText1 + UserDisplayName, srcWin, 300, 3000, null, 14, 0.8, false);
            });
            notifyTimer.Start();
        }


        /// <summary>
        /// Runs when the failure popup expires. It returns the view model to eCallInit, which the
        /// State setter has no branch for, so no camera or popup side effects follow. It then lets
        /// AppUIState clean up the failed call.
        /// </summary>
        private void OnTimedFailureCleanCallBack()
        {
            State = CallSessionState.eCallInit;
            AppUIState.getIntance().onCallErrorClean();
            // The application quits only when all three conditions hold: it was not started
            // online, it is set to quit when the call finishes, and the call did not come from a
            // scheme auto-login.
            if (!AppUIState.getIntance().IsOnlineStartup && AppUIState.getIntance().mQuitWhenCallFinish
               && !AppUIState.getIntance().IsSchemeCallAutoLogin)
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Resetting to false means the next password error is again a change, so the setter shows
        /// its popup again.
        /// </summary>
        private void OnPasswordFailureCleanCallback()
        {
            PasswordError = false;
        }

        /// <summary>
        /// Stores the message text and its display state for the bound hint area. The argument is
        /// assigned to MsgString unchanged.
        /// </summary>
        public void HintResourceStringShow(string resourceStr, MsgIncallShowState state)
        {
            try
            {
                MsgString = resourceStr;
                MsgIncallState = state;

            }
            catch(ResourceReferenceKeyNotFoundException)
            {
                log.Error("HintMessageShow Resource: " + resourceStr + " Not Found");
            } 
            
        }


        /// <summary>
        /// The State setter reads this value when it enters a failure state, so it has to hold the
        /// current error text before that transition.
        /// </summary>
        public string ErrorString
        {
            get
            {
                return mErrorString;
            }
            set
            {
                if (value != null && !value.Equals(mErrorString))
                {
                    mErrorString = value;
                    RaisePropertyChanged("ErrorString");
                }
            }
        }

        /// <summary>
        /// Setting this to true shows the MeetingPasswordError text. The popup callback then sets
        /// it back to false, so the flag works as a pulse and does not stay on.
        /// </summary>
        public bool PasswordError
        {
            get
            {
                return mPasswordError;
            }
            set
            {
                if (value != mPasswordError)
                {
                    mPasswordError = value;
                    RaisePropertyChanged("PasswordError");

                    if (mPasswordError == true)
                    {
                        string content = (string)Application.Current.FindResource("MeetingPasswordError");
                        AppUIState.getIntance().popupNotify(content, srcWin, 224, FAILURE_CLEAN_INTERVAL, OnPasswordFailureCleanCallback, 14, 0.8, false);
                    }
                }

            }
        }

        /// <summary>
        /// These visibility setters raise a notification on every assignment. The volume pair is
        /// swapped by Action_openVolumeBtn_click and Action_CloseVolumeBtn_Click.
        /// </summary>
        public Visibility OpenVolumnBtnVisible
        {
            get { return mOpenVolumnBtnVisible; }
            set
            {
                mOpenVolumnBtnVisible = value;
                RaisePropertyChanged("OpenVolumnBtnVisible");
            }
        }

        public Visibility CloseVolumeBtnVisible
        {
            get { return mCloseVolumeBtnVisible; }
            set
            {
                mCloseVolumeBtnVisible = value;
                RaisePropertyChanged("CloseVolumeBtnVisible");
            }
        }

        /// <summary>
        /// The camera pair is swapped by Action_OpenCamera and Action_CloseCamera. One of the two
        /// is visible at a time.
        /// </summary>
        public Visibility CloseCameraVisible
        {
            get { return closeCameraVisible; }
            set
            {
                closeCameraVisible = value;
                RaisePropertyChanged("CloseCameraVisible");
            }
        }

        public Visibility OpenCameraVisible
        {
            get { return openCameraVisible; }
            set
            {
                openCameraVisible = value;
                RaisePropertyChanged("OpenCameraVisible");
            }
        }

        /// <summary>
        /// Turning face detection off clears mCallLayoutAiOn and the AI parameters and user info
        /// held in DataManager. It then closes every AI popup in both the shown and hidden lists.
        /// The lists are cleared only after both loops finish, so no closed window stays in them to
        /// be reused.
        /// </summary>
        public ICommand HandleCloseFaceDetect
        {
            get
            {
                return mHandleCloseFaceDetect ?? (mHandleCloseFaceDetect = new RelayCommand(
                    () =>
                    {
                        pop_more.IsOpen = false;
                        btn_close_facedetect.Visibility = Visibility.Hidden;
                        btn_open_facedetect.Visibility = Visibility.Visible;
                        mCallLayoutAiOn = false;
                        DataManager.GetInstance().mAiParam.Clear();
                        DataManager.GetInstance().mAiUserInfo.Clear();
                        foreach (AiDisplayPopWin pop in mCurHideAiDisplayPop)
                        {
                            pop.Close();
                        }
                        foreach (AiDisplayPopWin pop in mCurShowAiDisplayPopList)
                        {
                            pop.Close();
                        }
                        mCurShowAiDisplayPopList.Clear();
                        mCurHideAiDisplayPop.Clear();

                    }));
            }
        }
        /// <summary>
        /// Turning face detection on only sets the flag and swaps the buttons. It creates no popups
        /// and no data.
        /// </summary>
        public ICommand HandleOpenFaceDetect
        {
            get
            {
                return mHandleOpenFaceDetect ?? (mHandleOpenFaceDetect = new RelayCommand(
                    () =>
                    {
                        pop_more.IsOpen = false;
                        btn_open_facedetect.Visibility = Visibility.Hidden;
                        btn_close_facedetect.Visibility = Visibility.Visible;
                        mCallLayoutAiOn = true;
                        
                    }));
            }
        }
        /// <summary>
        /// Closes the more-menu and asks the service, over REST, for the share details of the
        /// current meeting number. The reply is not handled in this method.
        /// </summary>
        public ICommand HandleInviteCall
        {
            get
            {
                return mHandleInviteCall ?? (mHandleInviteCall = new RelayCommand(
                    () =>
                    {
                        pop_more.IsOpen = false;
                        GalvelioServiceFactory.getGalvelioService().restGetShareConference(UserNumber);
                    }));
            }
        }

        /// <summary>
        /// In GalvelioLive mode the side column is narrowed to 0 and the web overlay is hidden before
        /// going full screen. Setting IsCancel makes the Esc key activate the quit-full-screen
        /// button.
        /// </summary>
        public ICommand BtnFullScreen_Click
        {
            get
            {
                return btnFullScreen_Click ?? (btnFullScreen_Click = new RelayCommand(
                    () =>
                    {
                        if (AppUIState.getIntance().CallSessionMode == UICallSessionMode.GalvelioLive)
                        {
                            updateColumnGalvelioLiveWidth(0);
                            mWebBrowserOverlay.Hide();
                        }

                        quitFullScreenBtn.IsCancel = true;
                        quitFullScreenBtn.Visibility = Visibility.Visible;
                        fullScreenBtn.Visibility = Visibility.Hidden;

                        SwitchWindowState(true);
                    }));
            }
        }

        /// <summary>
        /// Reverses the full-screen command: in GalvelioLive mode the side column goes back to 380 and
        /// the overlay is shown again. The top bar is set back to 30, and Esc is no longer mapped
        /// to the quit button.
        /// </summary>
        public ICommand BtnQuitFullScreen_Click
        {
            get
            {
                return btnQuitFullScreen_Click ?? (btnQuitFullScreen_Click = new RelayCommand(
                    () =>
                    {
                        if (AppUIState.getIntance().CallSessionMode == UICallSessionMode.GalvelioLive)
                        {
                            updateColumnGalvelioLiveWidth(380);
                            mWebBrowserOverlay.Show();
                        }

                        windowTopBar.Height = new GridLength(30);
                        quitFullScreenBtn.IsCancel = false;
                        quitFullScreenBtn.Visibility = Visibility.Hidden;
                        fullScreenBtn.Visibility = Visibility.Visible;
                        SwitchWindowState(true);
                    }));
            }
        }

        /// <summary>
        /// EndMeeting and DropCall run the same Action_DropCall, but each keeps its own cached
        /// command instance.
        /// </summary>
        public ICommand EndMeeting
        {
            get
            {
                return endMeeting ?? (endMeeting = new RelayCommand(
                    Action_DropCall));
            }
        }

        public ICommand SelectAppToShare
        {
            get
            {
                return selectAppToShare ?? (selectAppToShare = new RelayCommand(
                    Action_SelectAppToShare));
            }
        }

        /// <summary>
        /// Shares the application currently selected in ShareAppSelectedItem by calling the
        /// overload that takes the item.
        /// </summary>
        public void Action_SelectAppToShare()
        {
            Action_SelectAppToShare(ShareAppSelectedItem);
        }

        public ICommand ScreenListBox_selete
        {
            get
            {
                return screenListBox_selete ?? (screenListBox_selete = new RelayCommand<RoutedEventArgs>(
                    e =>
        {
            Action_ScreenListBox_selete(e);
        }));
            }
        }

        /// <summary>
        /// The list's SelectedIndex is -1 when nothing is selected; in that case the sharing popup
        /// stays open and nothing is done.
        /// </summary>
        public void Action_ScreenListBox_selete(RoutedEventArgs e)
        {
            int index = this.screenListBox.SelectedIndex;
            if (index == -1)
                return;
            SharingPupup.IsOpen = false;
            // The action is chosen by the Tag of the selected item on the locator's view model
            // instance. The integer cases match only when Tag holds a boxed int with that value.
            // Any other Tag closes the popup and does nothing else.
            switch (ViewModelLocator.Instance.CallSessionVM.ScreenListSelectedItem.Tag)
            {
                // Tag 0 shares screen content: the list position is passed as the content index,
                // so the item at index 2 shares content 2.
                case 0:
                    mIsSharing = true;
                    DisableSharingBtn();
                    shareContentExecute(index);
                    break;
                case 1:
                    OpenMediaFile();
                    break;
                // Tag 2 starts a whiteboard on the current call index and records that this user
                // opened it.
                case 2:
                    DisableSharingBtn();
                    GalvelioServiceFactory.getGalvelioService().startWhiteboard(AppUIState.getIntance().CallIndex, "whiteboard");
                    AppUIState.getIntance().WhiteboardOpenBySelf = true;
                    break;
                // Tag 3 disables this window before opening the camera-sharing settings. Nothing
                // in this method enables it again.
                case 3:
                    SetWindowEnableStatus(false);
                    AppUIState.getIntance().OpenSharingCameraSettingWindow_CallSession();
                    break;
            }
        }

        public ICommand SettingBtn_Click
        {
            get
            {
                return settingBtn_Click ?? (settingBtn_Click = new RelayCommand(
                     Action_SettingBtn_Click));
            }
        }
        /// <summary>
        /// The call window is disabled while the settings window is open. This method does not
        /// enable it again.
        /// </summary>
        public void Action_SettingBtn_Click()
        {
            pop_more.IsOpen = false;
            SetWindowEnableStatus(false);
            AppUIState.getIntance().OpenSettingWindow();
        }

        public ICommand StartRecordBtn_Click
        {
            get
            {
                return startRecordBtn_Click ?? new RelayCommand(
                    Action_StartRecordBtn_Click);
            }
        }

        /// <summary>
        /// Recording is refused when the user lacks permission, when the conference disables
        /// recording, or when another user is already recording. A null mConfInfo counts as not
        /// disabled. If none of these applies, only a storage charge check for mRecordingUrl is
        /// sent from here.
        /// </summary>
        public void Action_StartRecordBtn_Click()
        {
            if ((!mIsHasPermissionToRecord || ( mConfInfo != null && mConfInfo.recordIsDisabled)) || mIsOtherUserRecorded)
            {
                return;
            }

            GalvelioServiceFactory.getGalvelioService().restCheckChargeStorage(mRecordingUrl);
        }
        public ICommand StopRecordBtn_Click
        {
            get
            {
                return stopRecordBtn_Click ?? (stopRecordBtn_Click = new RelayCommand(
                    Action_StopRecordBtn_Click));
            }
        }

        /// <summary>
        /// After the stop request, the hint tells the user where the file goes. It is the user's
        /// own folder when the cloud meeting room number equals UserNumber, and the admin folder
        /// otherwise.
        /// </summary>
        public void Action_StopRecordBtn_Click()
        {
            RequestStopRecord();

            if (AppUIState.getIntance().CloudMeetingRoom.meetingNumber.Equals(UserNumber))
                HintMessageShow("recordSaveInMyFolder", MsgIncallShowState.MsgIncallShow);
            else
                HintMessageShow("recordSaveInAdminFolder", MsgIncallShowState.MsgIncallShow);
        }

        public ICommand SwitchLayoutModeBtn_Click
        {
            get
            {
                return switchLayoutModeBtn_Click ?? (switchLayoutModeBtn_Click = new RelayCommand(
                    Action_SwitchLayoutModeBtn_click));
            }
            set
            {
                switchLayoutModeBtn_Click = value;
            }
        }

        /// <summary>
        /// When content is being received, the layout moves to the next enum value and wraps from
        /// TWO_PIC_SYMMETRIC back to MULTI_PIC_CONTENT_HIGH_PRIORITY. This cycle only works if the
        /// enum values are contiguous from the first to the last. Without content, the method just
        /// switches gallery mode on or off.
        /// </summary>
        public void Action_SwitchLayoutModeBtn_click()
        {
            UILayoutContentRecvMode mode = DataManager.GetInstance().ContentRecvLayoutMode;

            if (mIsContentRecv)
            {
                if (mode == UILayoutContentRecvMode.TWO_PIC_SYMMETRIC)
                    mode = UILayoutContentRecvMode.MULTI_PIC_CONTENT_HIGH_PRIORITY;
                else
                    mode = mode + 1;

                DataManager.GetInstance().ContentRecvLayoutMode = mode;
                LayoutModeChanged();
            }
            else
            {
                DataManager.GetInstance().IsLayoutIsGalleryMode = !DataManager.GetInstance().IsLayoutIsGalleryMode;
                LayoutModeChanged();
            }

            // Labels are moved for the current full-screen state after either kind of layout
            // change.
            UpdateLabelPosition(mFullScreenState);
        }

        public ICommand DropCall
        {
            get
            {
                return dropCall ?? (dropCall = new RelayCommand(
                    Action_DropCall));
            }
        }

        /// <summary>
        /// isRejectCall has to be set before endCallExecute runs, because it is the only thing that
        /// tells a dropped call from a rejected one.
        /// </summary>
        public void Action_DropCall()
        {
            isRejectCall = false;
            endCallExecute();
        }

        public ICommand RejectCall
        {
            get
            {
                return rejectCall ?? (rejectCall = new RelayCommand(
                    Action_RejectCall));
            }
        }

        public void Action_RejectCall()
        {
            isRejectCall = true;
            endCallExecute();
        }

        public ICommand AnswerCall
        {
            get
            {
                return answerCall ?? (answerCall = new RelayCommand(
                    Action_AnswerCall));
            }
        }

        /// <summary>
        /// In the failure and password-required states the answer button works as a dismiss and
        /// only returns to eCallInit. In any other state it answers the incoming session held by
        /// DataManager.
        /// </summary>
        public void Action_AnswerCall()
        {
            log.Info("AnswerCallExecute  State:" + State);
            if (mState == CallSessionState.eCallFailure || mState == CallSessionState.eCallRequirePassword)
            {
                State = CallSessionState.eCallInit;
            }
            else
            {
                AppUIState.getIntance().AnswerCall(DataManager.GetInstance().IncomingCallSession);
            }
        }


        public ICommand BtnMainMinimize_Click
        {
            get
            {
                return btnMainMinimize_Click ?? (btnMainMinimize_Click = new RelayCommand(
                     Action_BtnMainMinimize_Click));
            }
        }
        /// <summary>
        /// The label position is updated with false because a minimized window is never in full
        /// screen.
        /// </summary>
        public void Action_BtnMainMinimize_Click()
        {
            WindowState = WindowState.Minimized;
            UpdateLabelPosition(false);
        }
        /// <summary>
        /// Leaving full screen through the maximize button puts back the three maximize images
        /// (normal, hover, pressed) and the full-screen button before the window state is switched
        /// with false.
        /// </summary>
        public ICommand BtnMainMaximize_Click
        {
            get
            {
                return btnMainMaximize_Click ?? (btnMainMaximize_Click = new RelayCommand(
                    () =>
                    {
                        if (WindowState != WindowState.Normal && mFullScreenState)
                        {
                            AppUtils.changeButtonImageSource(BtnMainMax, "imageMaxNormal", "imgMaxNormal");
                            AppUtils.changeButtonImageSource(BtnMainMax, "imageMaxOver", "imgMaxOver");
                            AppUtils.changeButtonImageSource(BtnMainMax, "imageMaxClick", "imgMaxClick");

                            quitFullScreenBtn.IsCancel = false;
                            quitFullScreenBtn.Visibility = Visibility.Hidden;
                            fullScreenBtn.Visibility = Visibility.Visible;
                        }
                        SwitchWindowState(false);
                    }));
            }
        }

        public ICommand BtnMainClose_Click
        {
            get
            {
                return btnMainClose_Click ?? (btnMainClose_Click = new RelayCommand(
                    () =>
                    {
                        srcWin.Close();
                    }));
            }
        }

        /// <summary>
        /// The Loaded handler receives the window itself. setSrcWin must come before everything
        /// below that uses srcWin. The window is centred as an 854 by 566 box in the work area: a
        /// 1920 by 1040 work area gives Left 533 and Top 237.
        /// </summary>
        public ICommand LoadedCommand
        {
            get
            {
                return mLoadedCommand ?? (mLoadedCommand = new RelayCommand<Window>(
                    e =>
                    {
                        setSrcWin(e);

                        Win32.BringWindowToTop(new WindowInteropHelper(e).Handle);

                        e.Left = (SystemParameters.WorkArea.Width - 854) / 2;
                        e.Top = (SystemParameters.WorkArea.Height - 566) / 2;

                        // The resizer is created once and kept across later loads of the window.
                        if (mResizer == null)
                        {
                            mResizer = new WindowResizer(srcWin);
                        }

                        // Later activations of this window will not take focus from other windows.
                        srcWin.ShowActivated = false;

                        initTimer();
                        initRecordTimer();
                        initRecordIconTimer();
                        initSpeakerVolume();
                        initCallSessionInfo();
                        initRecrod();
                        initAudioInputTimer();
                        OnholdStateMsgTB.Text = DataManager.GetInstance().UserDisplayName;
                        CallSessionContent.Visibility = Visibility.Visible;
                        OnholdGrid.Visibility = Visibility.Collapsed;
                        
                        // Resets the parallel-session flag and the active layout so a new call
                        // starts without the previous call's layout.
                        DataManager.GetInstance().IsLocalParallelSession = false;
                        DataManager.GetInstance().ActiveLayoutInfo = null;

                        // 自定义开关
                        if (!AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().TorreRaCustomizedName))
                        {
                            GalvelioLiveTitle.Text = (string)Application.Current.FindResource("CUSTOM_HINT_GALVELIO_LIVE");
                            if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().RENREDEXCustomizedName))
                            {
                                srcWin.Title = (string)Application.Current.FindResource("CUSTOM_RENREDEX_TITLE");
                            }
                            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().LorleliaCustomizedName))
                            {
                                srcWin.Title = (string)Application.Current.FindResource("CUSTOM_LORLELIA_TITLE");
                            }
                            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().ValsaZaCustomizedName))
                            {
                                srcWin.Title= (string)Application.Current.FindResource("CUSTOM_VALSAZA_TITLE");
                            }
                            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().MitaRoCustomizedName))
                            {
                                srcWin.Title = (string)Application.Current.FindResource("CUSTOM_MITARO_TITLE");
                            }
                            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().PriteToCustomizedName))
                            {
                                srcWin.Title = (string)Application.Current.FindResource("CUSTOM_FENROBEX_TITILE");
                            }
                        }
                        
                        log.Debug("LoadedCommand");
                        // Focus is queued at Render priority so that it runs after this handler
                        // has finished and the password box has been laid out.
                        srcWin.Dispatcher.BeginInvoke(DispatcherPriority.Render, new System.Action(() =>
                        {
                            log.Debug("LoadedCommand0");

                            passwordBox.Focus();
                        }));

                        // With the Continus flag the request lasts until it is changed, keeping
                        // the system and the display awake during the call.
                        Win32.SetThreadExecutionState(Win32.ExecutionFlag.System
                                | Win32.ExecutionFlag.Display
                                | Win32.ExecutionFlag.Continus);

                        srcWin.SourceInitialized += CallSessionWindow_SourceInitialized;
                        initVideoGrid();
                    }));
            }
        }

        /// <summary>
        /// Teardown stops all timers and the vidCap_2 preview, then clears the connected, AI and
        /// dual-stream sharing flags. It empties every layout cell so the video elements can be put
        /// into other parents later. The calling popup is closed and its reference set to null so a
        /// later call creates a new one.
        /// </summary>
        public ICommand UnLoadedCommand
        {
            get
            {
                return mUnLoadedCommand ?? (mUnLoadedCommand = new RelayCommand(
                    () =>
                    {
                        stopAllTimer();

                        GalvelioServiceFactory.getGalvelioService().StopCamera(VideoCaptureOrdinalManaged.CAMERA1);

                        mCallLayoutAiOn = false;

                        mIsConnected = false;
                        AppUIState.getIntance().UIDualStreamSharingType = UIDualStreamSharingType.NONE;
                        AppUIState.getIntance().CloseRegistrationWindow();

                        foreach (KeyValuePair<String, LayoutCell> kv in mLayoutCellList)
                        {
                            kv.Value.Child = null;
                        }
                        if( CallingPopWin != null)
                        {
                            CallingPopWin.Close();
                            CallingPopWin = null;
                        }
                    }));
            }
        }

        public ICommand PrepareContent
        {
            get
            {
                return prepareContent ?? (prepareContent = new RelayCommand(
                     prepareContentExecute));
            }
        }

        /// <summary>
        /// The meeting manager opens only when a meeting number is present. The display name and
        /// number are stored in AppUIState first, so the manager window knows which meeting it
        /// serves when windows are switched.
        /// </summary>
        public ICommand OpenMeetingMgr
        {
            get
            {
                return openMeetingMgr ?? (openMeetingMgr = new RelayCommand(
                    () =>
                    {
                        log.Info("openMeetingMgrExecute  ");
                        if (mUserNumber.Length > 0)
                        {
                            // 设置会控窗口当前会议（用于切换窗口时使用）
                            AppUIState.getIntance().SetMeetingMgrDisplayName(mUserDisplayName);
                            AppUIState.getIntance().SetMeetingRoomNumber(mUserNumber);
                            bool isGalvelioLive = false;
                            if (AppUIState.getIntance().CallSessionMode == UICallSessionMode.GalvelioLive)
                                isGalvelioLive = true;
                            AppUIState.getIntance().OpenMeetingMgrWindow(isGalvelioLive, false);
                        }
                    }));
            }
        }

        public ICommand OpenCamera
        {
            get
            {
                return openCamera ?? (openCamera = new RelayCommand(
                    Action_OpenCamera));
            }
        }

        /// <summary>
        /// The camera button visibilities and mVideoMuteState are updated before the service is
        /// called. The local layout is redrawn only when connected and mMaxELemNum is below 1. The
        /// active session's video is unmuted if a session exists, and the capture device is started
        /// in either case.
        /// </summary>
        private void Action_OpenCamera()
        {
            CloseCameraVisible = Visibility.Visible;
            OpenCameraVisible = Visibility.Hidden;
            mVideoMuteState = false;
            if (mMaxELemNum < 1 && mIsConnected)
                DrawCameraVideoLayout(false);
            log.Info("openCameraExecute  ");
            if (DataManager.GetInstance().ActiveCallSession != null)
            {
                GalvelioServiceFactory.getGalvelioService().SetVideoMute(DataManager.GetInstance().ActiveCallSession.mCallIndex, false);
            }
            GalvelioServiceFactory.getGalvelioService().StartCamera(VideoCaptureOrdinalManaged.CAMERA1);
        }

        public ICommand CloseCamera
        {
            get
            {
                return closeCamera ?? (closeCamera = new RelayCommand(
                    Action_CloseCamera));
            }
        }

        /// <summary>
        /// Mirror of Action_OpenCamera: the layout redraw uses the same condition, the active
        /// session's video is muted, and the vidCap_2 capture device is stopped.
        /// </summary>
        private void Action_CloseCamera()
        {
            CloseCameraVisible = Visibility.Hidden;
            OpenCameraVisible = Visibility.Visible;
            mVideoMuteState = true;
            if (mMaxELemNum < 1 && mIsConnected)
                DrawCameraVideoLayout(false);
            log.Info("closeCameraExecute  ");
            if (DataManager.GetInstance().ActiveCallSession != null)
            {
                GalvelioServiceFactory.getGalvelioService().SetVideoMute(DataManager.GetInstance().ActiveCallSession.mCallIndex, true);
            }
            GalvelioServiceFactory.getGalvelioService().StopCamera(VideoCaptureOrdinalManaged.CAMERA1);
        }

        public ICommand OpenVolumeBtn_Click
        {
            get
            {
                return openVolumeBtn_Click ?? (openVolumeBtn_Click = new RelayCommand(
                    Action_openVolumeBtn_click));
            }
        }

        /// <summary>
        /// Restores the volume saved by Action_CloseVolumeBtn_Click. The speaker is unmuted only
        /// when that saved value is nonzero. A saved value of 0 sets the volume to 0 and leaves the
        /// mute in place, while 60 unmutes and sets 60.
        /// </summary>
        public void Action_openVolumeBtn_click()
        {
            VolumnValue = DataManager.GetInstance().VolumeValue;
            CloseVolumeBtnVisible = Visibility.Visible;
            OpenVolumnBtnVisible = Visibility.Collapsed;
            if(VolumnValue != 0)
                GalvelioServiceFactory.getGalvelioService().SetSpeakerMute(false);
            GalvelioServiceFactory.getGalvelioService().SetSpeakerVolume((int)VolumnValue);
        }
        public ICommand CloseVolumeBtn_Click
        {
            get
            {
                return closeVolumeBtn_Click ?? (closeVolumeBtn_Click = new RelayCommand(
                   Action_CloseVolumeBtn_Click));
            }
        }
        /// <summary>
        /// The current volume is saved into DataManager before VolumnValue is set to 0. Doing these
        /// in the other order would save 0, and reopening would then leave the speaker silent.
        /// </summary>
        public void Action_CloseVolumeBtn_Click()
        {
            CloseVolumeBtnVisible = Visibility.Collapsed;
            OpenVolumnBtnVisible = Visibility.Visible;
            GalvelioServiceFactory.getGalvelioService().SetSpeakerMute(true);
            DataManager.GetInstance().VolumeValue = VolumnValue;
            VolumnValue = 0;
        }

        public ICommand UnMuteMic
        {
            get
            {
                return unMuteMic ?? (unMuteMic = new RelayCommand(
                    Action_UnMuteMic));
            }
        }

        /// <summary>
        /// Unmuting hides the hand-raise and end-speaking buttons through their bound visibility
        /// properties and swaps the mic buttons. It then unmutes the mic on the active session if
        /// one exists. The layout redraw passes true, where the camera actions pass false.
        /// </summary>
        private void Action_UnMuteMic()
        {
            EndSpeakerBtnVisible = Visibility.Collapsed;
            HandsDownBtnVisible = Visibility.Collapsed;
            HandsUpBtnVisible = Visibility.Collapsed;

            UnMuteVisible = Visibility.Collapsed;
            MuteMicVisible = Visibility.Visible;
            mAudioMuteState = false;
            if (mMaxELemNum < 1 && mIsConnected)
                DrawCameraVideoLayout(true);
            log.Info("unMuteMicExecute  ");
            if (DataManager.GetInstance().ActiveCallSession != null)
            {
                GalvelioServiceFactory.getGalvelioService().SetMicMute(DataManager.GetInstance().ActiveCallSession.mCallIndex, false);
            }
        }

        public ICommand MuteMic
        {
            get
            {
                return muteMic ?? (muteMic = new RelayCommand(
                   Action_MuteMic));
            }
        }

        /// <summary>
        /// Muting sends the mute to the active session, then hides the end-speaking and hand
        /// buttons by setting the controls directly, swaps the mic buttons, and redraws the layout
        /// under the same condition as unmuting.
        /// </summary>
        public void Action_MuteMic()
        {
            if (DataManager.GetInstance().ActiveCallSession != null)
            {
                GalvelioServiceFactory.getGalvelioService().SetMicMute(DataManager.GetInstance().ActiveCallSession.mCallIndex, true);
            }

            EndSpeakerBtn.Visibility = Visibility.Hidden;
            HandsDownBtn.Visibility = Visibility.Hidden;
            HandsUpBtn.Visibility = Visibility.Hidden;

            MuteMicVisible = Visibility.Collapsed;
            UnMuteVisible = Visibility.Visible;
            mAudioMuteState = true;
            if (mMaxELemNum < 1 && mIsConnected)
            {
                DrawCameraVideoLayout(true);
            }
            log.Info("muteMicExecute  ");
            if (DataManager.GetInstance().ActiveCallSession != null)
            {
                GalvelioServiceFactory.getGalvelioService().SetMicMute(DataManager.GetInstance().ActiveCallSession.mCallIndex, true);
            }
        }
        
        public ICommand HandsUpCmd
        {
            get
            {
                return handsUpCmd ?? (handsUpCmd = new RelayCommand(
                    Action_HandsUpCmd));
            }
        }
        /// <summary>
        /// Raising a hand swaps in the hands-down button, shows a request hint, and sends the
        /// hands-up request over REST for the current meeting id.
        /// </summary>
        private void Action_HandsUpCmd()
        {

            EndSpeakerBtn.Visibility = Visibility.Hidden;
            HandsDownBtn.Visibility = Visibility.Visible;
            HandsUpBtn.Visibility = Visibility.Hidden;
            // hand requests
            HintMessageShow("handsUpRequest", MsgIncallShowState.MsgIncallShow);
            GalvelioServiceFactory.getGalvelioService().restHandsup(AppUIState.getIntance().CallMeetingId);
        }

        public ICommand HandsDownCmd
        {
            get
            {
                return handsDownCmd ?? (handsDownCmd = new RelayCommand(
                    Action_HandsDownCmd));
            }
        }

        /// <summary>
        /// Lowers the hand: only the hands-up button stays visible, and the withdrawal is sent for
        /// the current meeting id.
        /// </summary>
        public void Action_HandsDownCmd()
        {
            EndSpeakerBtn.Visibility = Visibility.Hidden;
            HandsDownBtn.Visibility = Visibility.Hidden;
            HandsUpBtn.Visibility = Visibility.Visible;
            GalvelioServiceFactory.getGalvelioService().restHandsdown(AppUIState.getIntance().CallMeetingId);
        }

        public ICommand EndSpeakerBtn_Click
        {
            get
            {
                return endSpeakerBtn_Click ?? (endSpeakerBtn_Click = new RelayCommand(
                   Action_EndSpeakerBtn_Click));
            }
        }

        /// <summary>
        /// Ending speaking mutes the local mic on the active session before telling the server, and
        /// the hands-up button is shown again so the user can ask to speak again.
        /// </summary>
        private void Action_EndSpeakerBtn_Click()
        {
            EndSpeakerBtn.Visibility = Visibility.Hidden;
            HandsDownBtn.Visibility = Visibility.Hidden;
            HandsUpBtn.Visibility = Visibility.Visible;
            if (DataManager.GetInstance().ActiveCallSession != null)
            {
                GalvelioServiceFactory.getGalvelioService().SetMicMute(DataManager.GetInstance().ActiveCallSession.mCallIndex, true);
            }
            GalvelioServiceFactory.getGalvelioService().restEndSpeaking(AppUIState.getIntance().CallMeetingId);
        }

        /// <summary>
        /// Runs ValidateCalleePassword, which checks the meeting password the callee typed.
        /// </summary>
        public ICommand ValidatePassword
        {
            get
            {
                return validatePassword ?? (validatePassword = new RelayCommand(
                    ValidateCalleePassword));
            }
        }
    }
}
