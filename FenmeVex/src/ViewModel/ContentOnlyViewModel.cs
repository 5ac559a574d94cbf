/*
 * WPF view model for a content-only call window. Call-service callbacks (onCalling,
 * onCallConnected, onCallUrlInfo, reset, onContentRecving) move a single CallSessionState, and
 * failure states raise a timed popup whose callback returns the state to eCallInit. The password
 * flow runs from onValidatPassword to the ValidatePassword command and then onPasswordResult,
 * which places the call or counts failed attempts. Commands and the screen list drive ending the
 * call and screen or application sharing through the shared AppUIState singleton and the service
 * factory. The view model also draws scrolling captions over the window and routes vote,
 * registration and quiz pushes for the current conference.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using WinXYSDK;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FenmeVex.ViewModel;
using VellaLix.Service;
using FenmeVex.View;
using FenmeVex.Properties;
using VellaLix.Module.RestAPI;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Shell;
using FenmeVex.View.Utils;
using UICommons;
using FenmeVex.Locator;
using Microsoft.Win32;
using System.Windows.Media.Animation;

namespace FenmeVex.ViewModel
{
    public class ContentOnlyViewModel : CommonViewModel
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ContentOnlyViewModel).Name);

        /// <summary>
        /// Caption overlay attached to the window. RestCaptionNotifyPopWin replaces it on each
        /// notification, and CloseCaptionNotifyPopWin sets it back to null.
        /// </summary>
        private VideoLabel mCaptionVideoLabel;
        private String toolBarTitleVar;

        /// <summary>
        /// Passed to popupNotify as the display interval for both the call-failure popup and the
        /// password-error popup.
        /// </summary>
        private int FAILURE_CLEAN_INTERVAL = 5000;
        /// <summary>
        /// Counts consecutive failed password checks. onPasswordResult resets it to 0 after the
        /// third failure.
        /// </summary>
        private int mPasswordRetryCount = 0;

        private ICommand mLoadedCommand;
        private ICommand mUnLoadedCommand;

        private String mUserDisplayName = String.Empty;
        private String mUserNumber = String.Empty;
        private String mTitle = String.Empty;
        private String password = String.Empty;
        /// <summary>
        /// Default text shown by the failure popup until reset stores the text for a specific
        /// disconnect reason.
        /// </summary>
        private String mErrorString = (String)Application.Current.FindResource("DefaultErrorTip");

        private bool mPasswordError = false;

        private String mMsgString = String.Empty;
        private String mCallUrl = String.Empty;
        private Window mWindow = null;
        private Grid layoutGrid = null;

        /// <summary>
        /// Last call URL info accepted by onCallUrlInfo. IsCurrentConference compares incoming
        /// conference numbers against its callUrl.
        /// </summary>
        private CallUrlInfoResponse mCurrentCallInfo = null;

        private EDeviceType mDeviceType = EDeviceType.EDTGalvelio;

        private CallSessionState mState = CallSessionState.eCallInit;

        private BitmapSource mContentImage = null;

        private BitmapImage mDeviceIcon = (BitmapImage)Application.Current.FindResource("meetingRoomIcon");
        private BitmapImage mRemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultContactBig");
        private BitmapImage mNetworkStImg = (BitmapImage)Application.Current.FindResource("imageNetworkst04");

        private ObservableCollection<ScreenInfo> mScreenList = new ObservableCollection<ScreenInfo>();

        /// <summary>
        /// Starts as the participant button text. onCallConnected switches it to the owner text
        /// when the call is to the user's own cloud meeting number.
        /// </summary>
        private string mHostMeetingText = (String)Application.Current.FindResource("CtlParticipatefBtnTxt");

        private Brush shareWindowTipBg = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2394dc"));

        private Visibility startRecordBtnVisible = Visibility.Collapsed;
        private Visibility meetingMgrForbiddenBtn = Visibility.Collapsed;

        private Visibility handsUpBtnVisible = Visibility.Collapsed;
        private Visibility handsDownBtnVisible = Visibility.Collapsed;
        private Visibility endSpeakerBtnVisible = Visibility.Collapsed;
        private Visibility handsUpDisableBtnVisible = Visibility.Collapsed;

        public int curCategory = -1;

        /// <summary>
        /// Picks a default remote avatar resource for the device type. Any type without its own
        /// case falls back to the same contact image as EDTAPP.
        /// </summary>
        public void SetDefaultRemoteHeaderImage(EDeviceType type = EDeviceType.EDTAPP)
        {
            switch (type)
            {
                case EDeviceType.EDTGalvelio:
                    this.RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultNEBig");
                    break;
                case EDeviceType.EDTCloudMeetingRoom:
                    this.RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultCloudBig");
                    break;
                case EDeviceType.EDTGroup:
                    this.RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultGroupBig");
                    break;
                case EDeviceType.EDTH323:
                    this.RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultH323Big");
                    break;
                case EDeviceType.EDTBRUCE:
                    this.RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultMEBig");
                    break;
                case EDeviceType.EDTTVBOX:
                    this.RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultCEBig");
                    break;
                case EDeviceType.EDTAPP:
                    this.RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultContactBig");
                    break;
                default:
                    this.RemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultContactBig");
                    break;
            }
        }

        public ContentOnlyViewModel()
        {
        }
        #region Public Property
        public BitmapImage NetworkStImg
        {
            get { return mNetworkStImg; }
            set
            {
                mNetworkStImg = value;
                this.RaisePropertyChanged("NetworkStImg");
            }
        }
        /// <summary>
        /// A null value is ignored, so the previous image and binding stay in place.
        /// </summary>
        public BitmapImage RemoteHeaderImage
        {
            get { return mRemoteHeaderImage; }
            set
            {
                if (value != null)
                {
                    mRemoteHeaderImage = value;
                    this.RaisePropertyChanged("RemoteHeaderImage");
                }
            }
        }

        public EDeviceType DeviceType
        {
            get { return mDeviceType; }
            set
            {
                if (value != mDeviceType)
                {
                    mDeviceType = value;
                    this.RaisePropertyChanged("DeviceType");
                }
            }
        }

        public Window Window
        {
            get { return mWindow; }
            set { mWindow = value; }
        }

        /// <summary>
        /// The field is assigned before the null check, so a null info clears the stored state but
        /// does not refresh the conference management UI.
        /// </summary>
        public void onConfMgmtStateChanged(ConfMgmtInfoManaged info)
        {
            mConfInfo = info;
            if (info == null)
            {
                log.Error("onConfMgmtStateChanged info is null");
                return;
            }
            UpdateConfMgrState();
        }

        public ObservableCollection<ScreenInfo> ScreenList
        {
            get
            {
                return mScreenList;
            }
            set
            {
                mScreenList = value;
                this.RaisePropertyChanged("ScreenList");
            }
        }


        public String Password
        {
            get { return password; }
            set
            {
                if ((value != null) && !value.Equals(password))
                {
                    password = value;
                    this.RaisePropertyChanged("Password");
                }
            }
        }


        public String UserDisplayName
        {
            get { return mUserDisplayName; }
            set
            {

                if ((value != null) && !value.Equals(mUserDisplayName))
                {
                    mUserDisplayName = value;   
                    this.RaisePropertyChanged("UserDisplayName");
                }
            }
        }

        /// <summary>
        /// Setting a new number also overwrites ToolBarTitle, so the toolbar follows the remote
        /// number.
        /// </summary>
        public String UserNumber
        {
            get { return mUserNumber; }
            set
            {
                if ((value != null) && !value.Equals(mUserNumber))
                {
                    mUserNumber = value;
                    ToolBarTitle = value;
                    this.RaisePropertyChanged("UserNumber");
                }
            }
        }

        public String Title
        {
            get { return mTitle; }
            set
            {
                if ((value != null) && !value.Equals(mTitle))
                {
                    mTitle = value;
                    this.RaisePropertyChanged("Title");
                }
            }
        }


        /// <summary>
        /// Notifies only on a real change. Entering eCallFailure or eCallLongInfoFailure shows
        /// ErrorString in a popup, so ErrorString must be set before the state. When the popup's
        /// interval ends, OnTimedFailureCleanCallBack returns the state to eCallInit.
        /// </summary>
        public CallSessionState State
        {
            get { return mState; }
            set
            {
                if (mState != value)
                {
                    mState = value;
                    this.RaisePropertyChanged("State");
                    if ((CallSessionState.eCallFailure == mState) || (CallSessionState.eCallLongInfoFailure == mState))
                    {
                        AppUIState.getIntance().popupNotify(ErrorString, mWindow, 250, FAILURE_CLEAN_INTERVAL, OnTimedFailureCleanCallBack, 14, 0.8);
                    }
                }
            }
        }

        public String ErrorString
        {
            get { return mErrorString; }
            set
            {
                if ((value != null) && !value.Equals(mErrorString))
                {
                    mErrorString = value;
                    this.RaisePropertyChanged("ErrorString");
                }
            }
        }

        /// <summary>
        /// Only a change to true opens the popup. Its callback sets the flag back to false, and
        /// validatePasswordExecute also clears it, so each new failure can flip it to true again
        /// and show a fresh popup.
        /// </summary>
        public bool PasswordError
        {
            get { return mPasswordError; }
            set
            {
                if (value != mPasswordError)
                {
                    mPasswordError = value;
                    this.RaisePropertyChanged("PasswordError");
                    if (mPasswordError)
                    {
                        String errString = (String)Application.Current.FindResource("MeetingPasswordError");
                        AppUIState.getIntance().popupNotify(errString, mWindow, 224, FAILURE_CLEAN_INTERVAL, OnPasswordFailureCleanCallback, 14, 0.8);
                    }
                }
            }
        }

        public String HostBtnTxt
        {
            get { return mHostMeetingText; }
            set
            {
                mHostMeetingText = value;
                this.RaisePropertyChanged("HostBtnTxt");
            }
        }

        public string ToolBarTitle
        {
            get
            {
                return toolBarTitleVar;
            }
            set
            {
                toolBarTitleVar = value;
                this.RaisePropertyChanged("ToolBarTitle");
            }
        }

        /// <summary>
        /// Created once on first access. When the window loads, it stores the window as srcWin,
        /// which the caption code uses, and looks up its layoutGrid.
        /// </summary>
        public ICommand LoadedCommand
        {
            get
            {
                return mLoadedCommand ?? (mLoadedCommand = new RelayCommand<Window>((e) =>
                {
                    srcWin = e;
                    layoutGrid = srcWin.FindName("layoutGrid") as Grid;
                }));
            }
        }

        /// <summary>
        /// When the window unloads, the shared sharing type goes back to NONE.
        /// </summary>
        public ICommand UnLoadedCommand
        {
            get
            {
                return mUnLoadedCommand ?? (mUnLoadedCommand = new RelayCommand(() =>
                {
                    AppUIState.getIntance().UIDualStreamSharingType = UIDualStreamSharingType.NONE;
                }));
            }
        }

        public Brush ShareWindowTipBg
        {
            get { return shareWindowTipBg; }
            set
            {
                shareWindowTipBg = value;
                this.RaisePropertyChanged("ShareWindowTipBg");
            }
        }

        public String BusinessName
        {
            get
            {
                // Read from DataManager on each get and never raised as changed, so bindings see
                // only the value present when they first read it.
                return DataManager.GetInstance().BusinessName;
            }
        }
        public Visibility StartRecordBtnVisible
        {
            get { return startRecordBtnVisible; }
            set
            {
                startRecordBtnVisible = value;
                this.RaisePropertyChanged("StartRecordBtnVisible");
            }
        }
        public Visibility MeetingMgrForbiddenBtn
        {
            get { return meetingMgrForbiddenBtn; }
            set
            {
                meetingMgrForbiddenBtn = value;
                this.RaisePropertyChanged("MeetingMgrForbiddenBtn");
            }
        }
        public Visibility HandsUpBtnVisible
        {
            get { return handsUpBtnVisible; }
            set
            {
                handsUpBtnVisible = value;
                this.RaisePropertyChanged("HandsUpBtnVisible");
            }
        }
        public Visibility HandsDownBtnVisible
        {
            get { return handsDownBtnVisible; }
            set
            {
                handsDownBtnVisible = value;
                this.RaisePropertyChanged("HandsDownBtnVisible");
            }
        }
        public Visibility EndSpeakerBtnVisible
        {
            get { return endSpeakerBtnVisible; }
            set
            {
                endSpeakerBtnVisible = value;
                this.RaisePropertyChanged("EndSpeakerBtnVisible");
            }
        }
        public Visibility HandsUpDisableBtnVisible
        {
            get { return handsUpDisableBtnVisible; }
            set
            {
                handsUpDisableBtnVisible = value;
                this.RaisePropertyChanged("HandsUpDisableBtnVisible");
            }
        }
        public BitmapSource ContentImage
        {
            get
            {
                return mContentImage;
            }
            set
            {
                mContentImage = value;
                this.RaisePropertyChanged("ContentImage");
            }
        }
        #endregion

        #region Public Function
        /// <summary>
        /// Keeps the call URL so onPasswordResult can dial it after validation. It fills the caller
        /// identity and a title such as "Room(1001)", clears any earlier password, and switches the
        /// view to the password prompt.
        /// </summary>
        public void onValidatPassword(DeviceInfo target, String callUrl)
        {
            log.Info("onValidatPassword " + target.Number + "callurl: " + callUrl);
            mCallUrl = callUrl;
            UserDisplayName = target.DisplayName;
            UserNumber = target.Number;
            Title = string.Format("{0}({1})", target.DisplayName, target.Number);
            DeviceType = target.Type;
            Password = string.Empty;
            State = CallSessionState.eCallRequirePassword;
        }

        /// <summary>
        /// On success, dials the stored call URL with the entered password. The state becomes
        /// eAudioCalling when in-call video mute is configured, otherwise eCalling. On failure it
        /// clears the password, stays in the prompt and counts the attempt. The first and second
        /// failures show the password error and return true; the third resets the count to 0 and
        /// returns false.
        /// </summary>
        public bool onPasswordResult(bool succeed)
        {
            log.Info("onPasswordResult " + succeed);
            if (succeed)
            {
                AppUIState.getIntance().MakeCall(mCallUrl, CallModeManaged.CALLMODE_AUDIOVIDEO, string.Empty, string.Empty, string.Empty, string.Empty, Password);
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
                Password = string.Empty;
                State = CallSessionState.eCallRequirePassword;
                mPasswordRetryCount++;
                // Trace: the count goes 1 and 2 on the first two failures, so 3 > count holds. On
                // the third failure the count is 3, so this branch is skipped.
                if ((3 > mPasswordRetryCount))
                {
                    PasswordError = true;
                    return true;
                }
                else
                {
                    mPasswordRetryCount = 0;
                    return false;
                }
            }
        }
        #endregion

        #region Private Function
        /// <summary>
        /// Called when the failure popup's interval ends. Besides clearing the call error, the
        /// whole application exits when it was not started online, the app is set to quit after a
        /// call, and the call was not an auto-login scheme call.
        /// </summary>
        private void OnTimedFailureCleanCallBack()
        {
            State = CallSessionState.eCallInit;
            AppUIState.getIntance().onCallErrorClean();

            if (!AppUIState.getIntance().IsOnlineStartup && AppUIState.getIntance().mQuitWhenCallFinish && !AppUIState.getIntance().IsSchemeCallAutoLogin)
            {
                App.Current.Shutdown();
            }
        }

        private void OnPasswordFailureCleanCallback()
        {
            PasswordError = false;
        }

        /// <summary>
        /// Called when a call ends. The shared call index is cleared first. Only a call that was
        /// dialing or connected becomes a failure with a popup, and false is returned. Any other
        /// state goes quietly back to eCallInit, and true is returned.
        /// </summary>
        public bool reset(String disconnectReason)
        {
            AppUIState.getIntance().CallIndex = -1;
            log.Info("reset disconnect reason: " + disconnectReason + " State: " + State);
            if ((CallSessionState.eCalling == State) || (CallSessionState.eCallConnected == State))
            {
                String errorReason = string.Empty;
                try
                {
                    // The disconnect reason is used directly as a resource key. FindResource
                    // throws ResourceReferenceKeyNotFoundException for unknown keys, and that case
                    // falls back to the default error text.
                    errorReason = (String)Application.Current.FindResource(disconnectReason);
                }
                catch (ResourceReferenceKeyNotFoundException e)
                {
                    log.Error("reset Resource: " + disconnectReason + " Not Found, Use Default" + e);
                    errorReason = (String)Application.Current.FindResource("DefaultErrorTip");
                }

                // Set before State, because the State setter reads ErrorString for the popup.
                ErrorString = errorReason;
                // These reason codes select eCallLongInfoFailure instead of eCallFailure. Both
                // states raise the same popup from the State setter, so the difference only
                // matters to bindings that observe State.
                if (disconnectReason != null &&
                (disconnectReason.Equals("PSTN_CONF_CALL") || disconnectReason.Equals("PSTN_EN_CONF_LOW_BALANCE") ||
                disconnectReason.Equals("PSTN_OFFICE_GALVELIO_LOW_BALANCE") || disconnectReason.Equals("PSTN_OFFICE_GALVELIO_UNSUPPORT_DISTRICT") ||
                disconnectReason.Equals("PSTN_EN_GALVELIO_LOW_BALANCE") || disconnectReason.Equals("OFFICE_GALVELIO_SESSION_EXCEED") ||
                disconnectReason.Equals("CONF_SESSION_EXCEED") || disconnectReason.Equals("EN_CONF_SESSION_EXCEED_LOW_BALANCE") ||
                disconnectReason.Equals("NORMAL_CONF_SESSION_EXCEED") || disconnectReason.Equals("LARGE_CONF_SESSION_EXCEED") ||
                disconnectReason.Equals("EN_GALVELIO_SESSION_EXCEED_LOW_BALANCE") || disconnectReason.Equals("CONF_SESSION_EXCEED_LIMIT_TIME")))
                    State = CallSessionState.eCallLongInfoFailure;
                else
                    State = CallSessionState.eCallFailure;
                return false;
            }
            else
            {
                State = CallSessionState.eCallInit;
                return true;
            }
        }
        #endregion

        #region Caption

        /// <summary>
        /// Closes any current caption overlay and creates a new one for srcWin. Errors are logged
        /// and swallowed, and if srcWin is null the old reference is kept after being closed.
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
                    mCaptionVideoLabel = new VideoLabel(srcWin);
            }
            catch (Exception e)
            {
                log.Error(e.StackTrace);
            }
        }

        /// <summary>
        /// Handles a caption push. Any earlier overlay is replaced before the payload is validated,
        /// so an empty or invalid caption removes the previous one. The "push" action builds
        /// outlined text and places it at the top, bottom or middle of the window, with optional
        /// scrolling. Any other action closes the overlay. All exceptions are logged and swallowed.
        /// </summary>
        public void OnCaptionNotify(CaptionNotify caption)
        {
            try
            {
                // When the window has not reported Loaded yet, the caption uses the content-only
                // window known to AppUIState. Without either window there is nowhere to draw, so
                // it returns.
                if (srcWin == null)
                {
                    if (AppUIState.getIntance().mContentOnlyWindow != null)
                        srcWin = AppUIState.getIntance().mContentOnlyWindow;
                    else
                        return;
                }

                RestCaptionNotifyPopWin();

                if (caption == null || caption.action == null || caption.action.Length <= 0 || 
                    caption.content == null || caption.content.Length <= 0)
                    return;

                log.Info("---caption---: cation: " + caption.action + ", content: " + caption.content + ", location: " + caption.location + ", scroll: " + caption.scroll);

                if (caption.action.Equals("push"))
                {
                    OutlinedText captioContent = new OutlinedText();
                    // Kept collapsed until the deferred dispatcher work below has positioned the
                    // label and, if needed, started the scroll.
                    captioContent.Visibility = Visibility.Collapsed;

                    String[] separatingStrings = { "\r\n" };
                    var lineStrings = caption.content.Split(separatingStrings, StringSplitOptions.None);
                    // The height allows one extra line beyond the split parts. For "a\r\nb" the
                    // split gives 2 parts, so lines is 3 and MaxTextHeight below is 90.
                    int lines = 1 + (lineStrings == null ? 0 : lineStrings.Length);

                    captioContent.Text = caption.content;
                    captioContent.Font = new FontFamily("Microsoft YaHei Bold");
                    captioContent.FontSize = 20;
                    captioContent.MaxTextWidth = srcWin.Width;
                    captioContent.MaxTextHeight = 30 * lines;
                    captioContent.Bold = true;
                    captioContent.Fill = Brushes.White;
                    captioContent.Stroke = (Brush)Application.Current.FindResource("WindowContentFontColor");
                    captioContent.StrokeThickness = 1;
                    captioContent.VerticalAlignment = VerticalAlignment.Center;
                    captioContent.HorizontalAlignment = HorizontalAlignment.Center;
                    // A scrolling caption is left-aligned so its margin animation can move it from
                    // the right edge past the left edge.
                    if (caption.scroll > 0)
                        captioContent.HorizontalAlignment = HorizontalAlignment.Left;
                    else
                        captioContent.HorizontalAlignment = HorizontalAlignment.Center;

                    mCaptionVideoLabel.Background = Brushes.Transparent;
                    mCaptionVideoLabel.Opacity = 1;
                    mCaptionVideoLabel.SetChild(captioContent);
                    if (!string.IsNullOrEmpty(captioContent.Text))
                    {
                        mCaptionVideoLabel.Show();
                    }
                    else
                    {
                        mCaptionVideoLabel.Hide();
                    }
                    // top, bottom, otherwise middle
                    if (caption.location == "top")
                        mCaptionVideoLabel.SetPosition(0, 20, (int)(srcWin.Width), (int)captioContent.MaxTextHeight,
                            HorizontalAlignment.Center, VerticalAlignment.Top, srcWin, false);
                    else if (caption.location == "bottom")
                        mCaptionVideoLabel.SetPosition(0, -76, (int)(srcWin.Width), (int)captioContent.MaxTextHeight,
                            HorizontalAlignment.Center, VerticalAlignment.Bottom, srcWin, false);
                    else
                        mCaptionVideoLabel.SetPosition(0, -56, (int)(srcWin.Width), (int)captioContent.MaxTextHeight,
                            HorizontalAlignment.Center, VerticalAlignment.Center, srcWin, false);

                    log.Debug("OnCaptionNotify0");
                    // Queued on the window's dispatcher instead of run inline. This lets the
                    // current work and layout finish before the ActualWidth values are read for
                    // the animation.
                    srcWin.Dispatcher.BeginInvoke(new System.Action(delegate()
                    {
                        log.Debug("OnCaptionNotify");
                        if (caption.scroll > 0)
                        {
                            captioContent.HorizontalAlignment = HorizontalAlignment.Left;
                            mCaptionVideoLabel.Left = srcWin.Left;

                            ThicknessAnimation animation = new ThicknessAnimation();
                            // The left margin starts at the overlay's width, which places the text
                            // just off the right edge. It ends at minus the text width, fully past
                            // the left edge. One pass takes 30 seconds and repeats until the
                            // overlay is closed.
                            animation.From = new Thickness(mCaptionVideoLabel.ActualWidth, 0, 0, 0);
                            animation.To = new Thickness(-captioContent.ActualWidth, 0, 0, 0);
                            animation.Duration = new Duration(TimeSpan.FromSeconds(30));
                            animation.RepeatBehavior = RepeatBehavior.Forever;
                            mCaptionVideoLabel.RunGridThicknessAnimation(animation);
                        }
                        captioContent.Visibility = Visibility.Visible;
                        mCaptionVideoLabel.UpdatePosition();
                    }));
                }
                else
                {
                    CloseCaptionNotifyPopWin();
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        /// <summary>
        /// Setting the field to null lets the next RestCaptionNotifyPopWin create a fresh overlay
        /// instead of closing a closed one.
        /// </summary>
        public void CloseCaptionNotifyPopWin()
        {
            if (mCaptionVideoLabel != null)
            {
                mCaptionVideoLabel.Close();
                mCaptionVideoLabel = null;
            }
        }
        #endregion

        #region GalvelioSchedulerCallbackBridge Delegate Func
        /// <summary>
        /// Called when dialing starts. A null target becomes eCallFailure, which triggers the
        /// failure popup. Otherwise it records the call index and remote identity, then enters
        /// eCalling. Exceptions are logged and not rethrown.
        /// </summary>
        public void onCalling(Int32 callIndex, DeviceInfo target)
        {
            try
            {
                if (target == null)
                {
                    log.Info("callSessionVM target is null ");
                    State = CallSessionState.eCallFailure;
                    return;
                }
                log.Info("onCalling " + callIndex + target.Number);
                SetDefaultRemoteHeaderImage(target.Type);
                AppUIState.getIntance().SetRemoteHeaderImage(target.PortrailUrl);
                AppUIState.getIntance().CallIndex = callIndex;
                UserDisplayName = target.DisplayName;
                UserNumber = target.Number;
                Title = string.Format("{0}({1})", UserDisplayName, UserNumber);
                DeviceType = target.Type;
                State = CallSessionState.eCalling;
            }
            catch (Exception e)
            {
                log.Error("ContentOnlyViewModel - onCalling - " + e.Message);
                log.Error("ContentOnlyViewModel - onCalling - " + e.StackTrace);
            }
        }

        public void onCallConnected(Int32 callIndex, String vcNumber)
        {
            log.Info("onCallConnected: " + callIndex + " vcNumber: " + vcNumber);
            // Only a non-empty number that differs from the current one updates the identity. A
            // new number also triggers a REST request for its call URL info.
            if ((vcNumber != null) && (vcNumber != String.Empty) && (UserNumber != vcNumber))
            {
                UserNumber = vcNumber;
                ToolBarTitle = UserNumber;
                GalvelioServiceFactory.getGalvelioService().restGetCallUrlInfo(vcNumber);
            }
            ViewModelLocator.Instance.CallSessionVM.ToolBarTitle = vcNumber;
            // Only cloud meeting rooms count as meetings. Ownership is decided by comparing the
            // connected number with the user's own cloud meeting number, and it chooses the host
            // button text.
            if (DeviceType == EDeviceType.EDTCloudMeetingRoom)
            {
                AppUIState.getIntance().IsMeeting = true;
                Object value = Application.Current.FindResource("CtlParticipatefBtnTxt");
                Object valueOwner = Application.Current.FindResource("CtlConfBtnTxt");

                if ((vcNumber != null) && vcNumber.Equals(DataManager.GetInstance().MyCloudMeetingNumber))
                {
                    HostBtnTxt = (String)valueOwner;
                    AppUIState.getIntance().IsMeetingOwner = true;
                }
                else
                {
                    HostBtnTxt = (String)value;
                    AppUIState.getIntance().IsMeetingOwner = false;
                }
            }
            else
            {
                AppUIState.getIntance().IsMeeting = false;
            }
            AppUIState.getIntance().CallIndex = callIndex;
            State = CallSessionState.eCallConnected;
            // The state is set to connected before the content receiver prepares, so bindings
            // already show the connected call.
            ViewModelLocator.Instance.ContentRecvVM.prepareContentExecute();
        }

        /// <summary>
        /// Ignores a response with no info or no display name, keeping the earlier identity and
        /// call info. An accepted response becomes the reference for IsCurrentConference.
        /// </summary>
        public void onCallUrlInfo(CallUrlInfoResponse info, RestAPIResults err)
        {
            if ((info == null) || (info.displayName == null))
            {
                log.Error("onCallUrlInfo info is null, err: " + err);
                return;
            }
            mCurrentCallInfo = info;
            UserDisplayName = info.displayName;
            Title = string.Format("{0}({1})", UserDisplayName, UserNumber);
        }
        #endregion

        public void clearContentImage()
        {
            ContentImage = null;
        }

        /// <summary>
        /// Starting to receive content clears the old image. Stopping returns to eCallConnected
        /// only if the state is still eCallInContentRecv, so a failure or end state set in between
        /// is not overwritten.
        /// </summary>
        public void onContentRecving(bool inRecving)
        {
            if (inRecving)
            {
                State = CallSessionState.eCallInContentRecv;
                ContentImage = null;
            }
            else
            {
                if (State == CallSessionState.eCallInContentRecv)
                {
                    State = CallSessionState.eCallConnected;
                }
            }
        }

        #region EndCall

        /// <summary>
        /// A failed call or one waiting for a password has nothing to hang up, so it goes straight
        /// to eCallInit. Otherwise a valid call index is rejected and the state becomes eDropping,
        /// while an index of -1 falls back to eCallInit. eCallLongInfoFailure takes the index path,
        /// and since reset already set the index to -1, it ends in eCallInit. All secondary windows
        /// then close, and a content-only call reopens the main control window.
        /// </summary>
        private void endCallExecute()
        {
            log.Info("endCall  State:" + State);
            if ((CallSessionState.eCallFailure == State) ||
            (CallSessionState.eCallRequirePassword == State))
            {
                State = CallSessionState.eCallInit;
            }
            else
            {
                if (-1 != AppUIState.getIntance().CallIndex)
                {
                    AppUIState.getIntance().RejectCall(AppUIState.getIntance().CallIndex, string.Empty);
                    State = CallSessionState.eDropping;
                }
                else
                {
                    log.Warn("endCall invalid AppState.getIntance().CallIndex ");
                    State = CallSessionState.eCallInit;
                }
            }
            AppUIState.getIntance().CloseWhiteboardWindow();
            AppUIState.getIntance().CloseSettingWindow();
            AppUIState.getIntance().CloseSharingCameraSettingWindow();
            AppUIState.getIntance().CloseShareMediaWindow();
            AppUIState.getIntance().CloseMeetingManagerWindow();
            AppUIState.getIntance().CloseContentRecvWindow();
            AppUIState.getIntance().CloseContentSendWindow();
            if (AppUIState.getIntance().CallType == UIDialType.ContentOnly)
                AppUIState.getIntance().OpenMainControlWindow();
			DataManager.GetInstance().MeetingPeopleNumber = string.Empty;
        }

        private Boolean CanDropCall()
        {
            return true;
        }

        /// <summary>
        /// A new command is created on each read. It runs the same end-call logic as DropCall and
        /// endCall.
        /// </summary>
        public ICommand EndMeeting
        {
            get { return new RelayCommand(endCallExecute, CanDropCall); }
        }

        public void endCall()
        {
            endCallExecute();
        }
        #endregion

        private ICommand dropCall;

        public ICommand DropCall
        {
            get { return dropCall ?? (dropCall = new RelayCommand(Action_DropCall)); }
        }

        public void Action_DropCall()
        {
            endCallExecute();
        }
        /// <summary>
        /// Rebuilds the list in a fixed order: each screen with its name and rectangle, then the
        /// file-sharing and video-sharing entries, then the whiteboard if the client config enables
        /// it. The whiteboard entry is the only one without IsOriginal "1". The Window property
        /// must hold a ContentOnlyWindow, otherwise the cast throws.
        /// </summary>
        public void onUpdateScreenList(Dictionary<string, System.Drawing.Rectangle> scs)
        {
            ScreenList.Clear();
            foreach (var sc in scs)
            {
                ScreenInfo si = new ScreenInfo();
                si.name = sc.Key; si.rect = sc.Value; si.IsOriginal = "1";

                ScreenList.Add(si);
            }

            ScreenInfo siShareFile = new ScreenInfo() { IsOriginal = "1" };
            siShareFile.name = (String)Application.Current.FindResource("MEDIA_SHARING_FILE");
            ScreenList.Add(siShareFile);
            ScreenInfo siShareVideo = new ScreenInfo() { IsOriginal = "1" };
            siShareVideo.name = (String)Application.Current.FindResource("OTHER_SHARING_VIDEO");
            ScreenList.Add(siShareVideo);

            if (DataManager.GetInstance().ClientConfigs.enableWhiteboard)
            {
                ScreenInfo whiteBoard = new ScreenInfo();
                whiteBoard.name = (String)Application.Current.FindResource("WHITE_BOARD");
                ScreenList.Add(whiteBoard);
            }

            ((ContentOnlyWindow)Window).dealWithScreenList(ScreenList);
        }

        /// <summary>
        /// Needs a live call index and an index with 0 &lt;= index &lt; Count - 1. For example,
        /// with two screens, the file and video entries and no whiteboard, Count is 4, so indices 0
        /// to 2 pass. The screen name and rectangle are given to AppUIState and the service before
        /// the dual stream starts.
        /// </summary>
        public void shareContentExecute(int index)
        {
            log.Info("shareContentExecute callIndex: " + AppUIState.getIntance().CallIndex + ", screen count: " + ScreenList.Count + ",index: " + index);
            if ((-1 != AppUIState.getIntance().CallIndex) && (index < (ScreenList.Count - 1)) && index >= 0)
            {
                System.Drawing.Rectangle drawRect = ScreenList.ElementAt(index).rect;
                AppUIState.getIntance().setContentSharingScreen(ScreenList.ElementAt(index).name);
                GalvelioServiceFactory.getGalvelioService().setSeleteScreenRect(drawRect);
                AppUIState.getIntance().UIDualStreamSharingType = UIDualStreamSharingType.Screen;
                DualStreamModeManaged mode = DualStreamModeManaged.DUAL_STREAM_MODE_SHARPNESS_FRAME_RATE_PRIORITY;
                // When content audio is on, frame rate alone gets priority instead of sharpness
                // plus frame rate.
                if (AppUIState.getIntance().EnableContentAudio)
                    mode = DualStreamModeManaged.DUAL_STREAM_MODE_FRAME_RATE_PRIORITY;
                GalvelioServiceFactory.getGalvelioService().dualStreamStart(AppUIState.getIntance().CallIndex, mode, DualStreamTypeManaged.DUAL_STREAM_TYPE_SCREENCAPTURE);
            }
            else
            {
                log.Warn("endCall invalid AppState.getIntance().CallIndex ");
            }
        }

        private bool CanPrepareContent()
        {
            return true;
        }

        public ICommand PrepareContent
        {
            get { return new RelayCommand(prepareContentExecute, CanPrepareContent); }
        }
        public ICommand StopShare
        {
            // A new command is created on each read, delegating directly to AppUIState.StopShare.
            get { return new RelayCommand(AppUIState.getIntance().StopShare); }
        }
        /// <summary>
        /// Opens meeting management only when a remote number is known, passing the current display
        /// name and number to AppUIState first.
        /// </summary>
        private void openMeetingMgrExecute()
        {
            log.Info("openMeetingMgrExecute number: " + mUserNumber);
            if (mUserNumber.Length > 0)
            {
                AppUIState.getIntance().SetMeetingMgrDisplayName(mUserDisplayName);
                AppUIState.getIntance().SetMeetingRoomNumber(mUserNumber);
                AppUIState.getIntance().OpenMeetingMgrWindow(false);
            }
        }

        private Boolean CanOpenMeetingMgr()
        {
            return true;
        }

        public ICommand OpenMeetingMgr
        {
            get { return new RelayCommand(openMeetingMgrExecute, CanOpenMeetingMgr); }
        }

        /// <summary>
        /// The error flag is cleared first, so a failed result can set it to true again and show
        /// the popup. An empty password is never sent. The result arrives later through
        /// onPasswordResult.
        /// </summary>
        private void validatePasswordExecute()
        {
            PasswordError = false;
            if (Password.Length > 0)
            {
                string passwd = Password.Replace("\"", "\\\"");
                GalvelioServiceFactory.getGalvelioService().restValidateCalleePassword(UserNumber, Password);
            }
        }
        private Boolean CanValidatePassword()
        {
            return true;
        }
        public ICommand ValidatePassword
        {
            get { return new RelayCommand(validatePasswordExecute, CanValidatePassword); }
        }

        #region Application Share

        private AppInfoManagedWrapped shareAppSelectedItem;
        /// <summary>
        /// A non-null selection is copied field by field into a new object held by AppUIState, so
        /// later changes to this property do not alter the shared copy. A null selection is stored
        /// here but leaves AppUIState unchanged.
        /// </summary>
        public AppInfoManagedWrapped ShareAppSelectedItem
        {
            get
            {
                return shareAppSelectedItem;
            }

            set
            {
                shareAppSelectedItem = value;
                if (value == null)
                {
                    return;
                }
                AppUIState.getIntance().ShareAppSelectedItem = new AppInfoManagedWrapped() {
                     AppName = shareAppSelectedItem.AppName
                    , category = shareAppSelectedItem.category
                    , categeryDescription = shareAppSelectedItem.categeryDescription
                    , HAppMainWnd = shareAppSelectedItem.HAppMainWnd
                    , monitorRect = shareAppSelectedItem.monitorRect
                    , Thumbnail = shareAppSelectedItem.Thumbnail
                    , ProcessId = shareAppSelectedItem.ProcessId
                };
            }
        }

        private ICommand selectAppToShare;
        public ICommand SelectAppToShare
        {
            get
            {
                return selectAppToShare ?? (selectAppToShare = new RelayCommand(Action_SelectAppToShare));
            }
        }

        /// <summary>
        /// Passes the current selection to the overload that takes an item.
        /// </summary>
        public void Action_SelectAppToShare()
        {
            Action_SelectAppToShare(ShareAppSelectedItem);
        }
        #endregion 

        #region ShowToolBarWithAnimation && private function
        public void ShowToolBarWithAnimation()
        {
        }

        public void HideToolBarWithAnimation()
        {
        }
        #endregion

        #region VoteAndRegstrationPush
        /// <summary>
        /// With no call URL info yet, every conference number counts as current. Once info exists,
        /// only an exact match with its callUrl does, and each push handler below drops pushes that
        /// fail this check.
        /// </summary>
        public bool IsCurrentConference(string conferenceNo)
        {
            log.Info("get in IsCurrentConference, mCurrentCallInfo.callUrl=" + mCurrentCallInfo?.callUrl + ", conferenceNo=" + conferenceNo);
            if (mCurrentCallInfo == null)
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
        /// Vote types 0 and 1 do nothing here. Registration reopens its window so it starts fresh
        /// with the new data. A quiz closes both quiz windows and opens only the tip window with
        /// the data.
        /// </summary>
        public void StartVote(ConfMgmtVoteSignature voteVo)
        {
            if(!IsCurrentConference(voteVo.conferenceNo))
                return;
            switch (voteVo.voteType)
            {
                case 0:
                            break;
                case 1:
                            break;
                case 2: // Registration
                	        AppUIState.getIntance().CloseRegistrationWindow();
					        AppUIState.getIntance().OpenRegistrationWindow();
                            AppUIState.getIntance().RegistrationWindow.SetVo(voteVo);
                            break;
                case 3: // Quiz
                            AppUIState.getIntance().CloseQuizTipWindow();
                            AppUIState.getIntance().CloseQuizWindow();
                            AppUIState.getIntance().OpenQuizTipWindow();
                            AppUIState.getIntance().QuizTipWindow.SetVo(voteVo);
                            break;
            }
        }

        /// <summary>
        /// Stopping a registration updates the existing registration window without reopening it.
        /// Stopping a quiz rebuilds the tip window the same way as starting one.
        /// </summary>
        public void StopVote(ConfMgmtVoteSignature voteVo)
        {
            if(!IsCurrentConference(voteVo.conferenceNo))
                return;
            switch (voteVo.voteType)
            {
                case 0:
                            break;
                case 1:
                            break;
                case 2: // Registration
                            AppUIState.getIntance().RegistrationWindow.SetVo(voteVo);
                            break;
                case 3: // Quiz
                            AppUIState.getIntance().CloseQuizTipWindow();
                            AppUIState.getIntance().CloseQuizWindow();
                            AppUIState.getIntance().OpenQuizTipWindow();
                            AppUIState.getIntance().QuizTipWindow.SetVo(voteVo);
                            break;
            }
        }

        /// <summary>
        /// Each signature update closes both quiz windows and reopens the tip window with the
        /// user's data.
        /// </summary>
        public void VoteSignatureUser(ConfMgmtVoteSignatureUser user)
        {
            if (!IsCurrentConference(user.conferenceNo))
                return;
            AppUIState.getIntance().CloseQuizTipWindow();
            AppUIState.getIntance().CloseQuizWindow();
            AppUIState.getIntance().OpenQuizTipWindow();
            AppUIState.getIntance().QuizTipWindow.SetVo(user);
        }

        /// <summary>
        /// Publishing answers resets the quiz windows the same way, then hands the result to the
        /// new tip window.
        /// </summary>
        public void AnswerPublish(ConfMgmtAnswerPublish result)
        {
            if (!IsCurrentConference(result.conferenceNo))
                return;
            AppUIState.getIntance().CloseQuizTipWindow();
            AppUIState.getIntance().CloseQuizWindow();
            AppUIState.getIntance().OpenQuizTipWindow();
            AppUIState.getIntance().QuizTipWindow.AnswerPublish(result);
        }
        #endregion VoteAndRegstrationPush
    }
}
