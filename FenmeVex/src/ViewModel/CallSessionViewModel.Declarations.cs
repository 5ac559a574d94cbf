/*
 * Declarations of the call window's view model that the other pieces use: the state fields, the
 * bound properties (each setter raises its change notification; VolumnValue also sets the speaker
 * volume), the cached command fields that the command properties fill on first read, and the
 * named elements of CallSessionWindow, which are read from srcWin each time (from AppUIState's
 * call window while srcWin is not yet set).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using FenmeVex.View;
using FenmeVex.View.CallWindows;
using FenmeVex.View.Utils;
using VellaLix.Module.RestAPI;
using UICommons;
using WinXYSDK;

namespace FenmeVex.ViewModel
{
    public partial class CallSessionViewModel : CommonViewModel
    {
        #region 常量
        // 布局格子的最大个数（本地摄像头加远端画面）
        private const int MAX_ELEM_NUM = 10;

        // 工具栏动画时长（毫秒）
        private const int DURATION = 300;
        #endregion

        #region 状态
        /// <summary>
        /// The call state starts at eCallInit, and the mode starts as CallOnly.
        /// </summary>
        private CallSessionState mState = CallSessionState.eCallInit;
        private UICallSessionMode mCallSessionMode = UICallSessionMode.CallOnly;
        private string mUserDisplayName = string.Empty;
        private string mUserNumber = string.Empty;
        private string mTitle = string.Empty;
        private string mDeviceNumber = string.Empty;
        /// <summary>
        /// Read from application resources when the view model is created; FindResource throws if
        /// the key is missing, so construction then fails.
        /// </summary>
        private string mErrorString = (string)Application.Current.FindResource("DefaultErrorTip");
        private bool mPasswordError = false;
        /// <summary>
        /// The Password setter never stores null, so this keeps its empty start value until a real
        /// string arrives.
        /// </summary>
        private string mPassword = string.Empty;
        private int mPasswordRetryCount = 0;
        private string mCallUrl = string.Empty;
        private bool isRejectCall = false;

        private bool mIsConnected = false;
        private bool mIsOnholdState = false;
        private bool mAudioMuteState = false;
        private bool mVideoMuteState = false;
        private bool mVideoMuteStateBak = false;
        private bool mFullScreenState = false;
        private bool mLimitSharing = false;
        private bool mWaitRestartDualStream = false;

        // 录制
        private bool mIsHasPermissionToRecord = false;
        private bool mIsOtherUserRecorded = false;
        private bool mIsRecording = false;
        private string mRecordingUrl = string.Empty;
        /// <summary>
        /// Resource string looked up once per view model, like mErrorString above.
        /// </summary>
        private string recording = (string)Application.Current.FindResource("recording");

        // 计时器
        private DispatcherTimer mIncallTimer = null;
        /// <summary>
        /// These timers start as null and are not created by the declarations.
        /// </summary>
        private DispatcherTimer mRecordTimer = null;
        private DispatcherTimer mRecordIconTimer = null;
        private DispatcherTimer mAudioInputTimer = null;
        private DispatcherTimer mVideoLableUpdateTimer = null;
        /// <summary>
        /// Created together with the view model, but not configured or started here.
        /// </summary>
        private DispatcherTimer notifyTimer = new DispatcherTimer();
        private int mTimerCounter = 0;
        private int mRecordTimerCounter = 0;
        private bool mShowNow = true;
        /// <summary>
        /// GridLength with a single number uses pixel units, so this is a zero-size row or column.
        /// </summary>
        private GridLength mSpeakerValue = new GridLength(0);

        // 布局
        private LayoutChangedInfoManaged mStreamInfo = null;
        private LayoutChangedInfoManaged mPrevLayoutInfo = null;
        private List<LayoutElemArea> mlayoutAreaList = new List<LayoutElemArea>();
        /// <summary>
        /// One flag per layout cell, indices 0 to MAX_ELEM_NUM - 1; the array length is fixed at 10
        /// and all flags start false.
        /// </summary>
        private bool[] mBUpdateList = new bool[MAX_ELEM_NUM];
        private bool mBCleanAll = false;
        private bool mBCameraMax = false;
        private bool mIsContentRecv = false;
        private bool mIsContentSendLayout = false;
        private int mLayoutNumber = 0;
        private string mLayoutMode = string.Empty;
        private float mRatioTemplate = 1.7777778f;
        private int mMaxELemNum = -1;
        private Border mContentRecvViewBorder = null;
        private CustomLayoutMgr mCustomLayoutMgr = new CustomLayoutMgr();
        private CallUrlInfoResponse mCurrentCallInfo = null;

        // 字幕和画面标签
        private VideoLabel mCaptionVideoLabel = null;
        /// <summary>
        /// Labels keyed by string; Dictionary.Add throws on a key already present, while the
        /// indexer replaces the old label.
        /// </summary>
        private Dictionary<string, VideoLabel> mVideoLabList = new Dictionary<string, VideoLabel>();

        // 人脸识别浮窗
        public bool mCallLayoutAiOn = false;
        /// <summary>
        /// Separate lists for the shown and hidden face-recognition pop-ups; both are public and
        /// can be changed from outside the view model.
        /// </summary>
        public List<AiDisplayPopWin> mCurShowAiDisplayPopList = new List<AiDisplayPopWin>();
        public List<AiDisplayPopWin> mCurHideAiDisplayPop = new List<AiDisplayPopWin>();
        private string mAiMode = string.Empty;
        private int mLecturePid = -1;
        private int aiWinCnt = 0;

        // 窗口
        public WindowResizer mResizer = null;
        private WebBrowserOverlay mWebBrowserOverlay = null;
        private CallingWindow CallingPopWin = null;
        private AppInfoManagedWrapped shareAppSelectedItem = null;
        #endregion

        #region 绑定属性的字段
        /// <summary>
        /// Paired visibilities start as opposites: the close-volume, close-camera and mute buttons
        /// show, and their counterparts are collapsed.
        /// </summary>
        private Visibility mOpenVolumnBtnVisible = Visibility.Collapsed;
        private Visibility mCloseVolumeBtnVisible = Visibility.Visible;
        private Visibility closeCameraVisible = Visibility.Visible;
        private Visibility openCameraVisible = Visibility.Collapsed;
        private Visibility disableCameraVisible = Visibility.Collapsed;
        private Visibility mMuteMicVisible = Visibility.Visible;
        private Visibility mUnMuteVisible = Visibility.Collapsed;
        /// <summary>
        /// The hands-up, hands-down and end-speaker buttons start collapsed, as do the invite and
        /// face-detect buttons further down.
        /// </summary>
        private Visibility mHandsUpBtnVisible = Visibility.Collapsed;
        private Visibility mHandsDownBtnVisible = Visibility.Collapsed;
        private Visibility mEndSpeakerBtnVisible = Visibility.Collapsed;
        private Visibility mStartRecordBtnVisible = Visibility.Collapsed;
        private Visibility mStartRecordForbiddenBtnVisible = Visibility.Collapsed;
        private Visibility mStopRecordBtnVisible = Visibility.Collapsed;
        private Visibility mStopRecordForbiddenBtnVisible = Visibility.Collapsed;
        private Visibility mSwitchLayoutModeBtnVisible = Visibility.Visible;
        private Visibility mSwitchLayoutModeForbiddenBtnVisible = Visibility.Collapsed;
        private Visibility mSpRecordTimerVisible = Visibility.Collapsed;
        private Visibility mRecordIconVisible = Visibility.Visible;
        private Visibility mMeetingMgrBtnVisible = Visibility.Visible;
        private Visibility mMeetingMgrForbiddenBtn = Visibility.Collapsed;
        private Visibility mInviteCallUrlVisible = Visibility.Collapsed;
        private Visibility mBtnFaceDetectVisible = Visibility.Collapsed;
        /// <summary>
        /// Taken from the DataManager singleton by the field initializer, so the VolumnValue setter
        /// does not run and SetSpeakerVolume is not called at construction.
        /// </summary>
        private double mVolumnValue = DataManager.GetInstance().VolumeValue;
        /// <summary>
        /// The call timer text starts at 00:00, and the record timer text starts empty.
        /// </summary>
        private string mTb_Timer_Text = "00:00";
        private string mTb_RecordTimer_Text = string.Empty;
        private string mHostBtnTxt = (string)Application.Current.FindResource("CtlParticipatefBtnTxt");
        private string mToolBarTitle = string.Empty;
        private Brush mShareWindowTipBg = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2394dc"));
        /// <summary>
        /// Starts as EDTUnknown; because the DeviceType setter ignores equal values, assigning
        /// EDTUnknown first raises nothing.
        /// </summary>
        private EDeviceType mDeviceType = EDeviceType.EDTUnknown;
        private bool mIsFeccEnable = false;
        /// <summary>
        /// Both default images are looked up as resources and cast to BitmapImage; a resource of
        /// another type with the same key makes the cast throw at construction.
        /// </summary>
        private BitmapImage mRemoteHeaderImage = (BitmapImage)Application.Current.FindResource("imgDefaultContactBig");
        private BitmapImage mNetworkStImg = (BitmapImage)Application.Current.FindResource("imageNetworkst04");
        /// <summary>
        /// No hold-state avatar until one is assigned through holdStateIconImg.
        /// </summary>
        private BitmapImage mHoldStateIconImg = null;
        private BitmapSource mContentImage = null;
        /// <summary>
        /// The collection object exists from construction, so a binding sees an empty list rather
        /// than null.
        /// </summary>
        private ObservableCollection<ScreenInfo> mScreenList = new ObservableCollection<ScreenInfo>();
        private ScreenInfo mScreenListSelectedItem = null;
        /// <summary>
        /// Starting values of the Width and Height properties.
        /// </summary>
        private double mWidth = 854;
        private double mHeight = 566;
        private bool mTopmost = false;
        #endregion

        #region 命令的字段
        private ICommand mHandleCloseFaceDetect;
        private ICommand mHandleOpenFaceDetect;
        private ICommand mHandleInviteCall;
        private ICommand btnFullScreen_Click;
        private ICommand btnQuitFullScreen_Click;
        private ICommand endMeeting;
        private ICommand selectAppToShare;
        private ICommand screenListBox_selete;
        private ICommand settingBtn_Click;
        private ICommand startRecordBtn_Click;
        private ICommand stopRecordBtn_Click;
        private ICommand switchLayoutModeBtn_Click;
        private ICommand dropCall;
        private ICommand rejectCall;
        private ICommand answerCall;
        private ICommand btnMainMinimize_Click;
        private ICommand btnMainMaximize_Click;
        private ICommand btnMainClose_Click;
        private ICommand mLoadedCommand;
        private ICommand mUnLoadedCommand;
        private ICommand prepareContent;
        private ICommand openMeetingMgr;
        private ICommand openCamera;
        private ICommand closeCamera;
        private ICommand openVolumeBtn_Click;
        private ICommand closeVolumeBtn_Click;
        private ICommand unMuteMic;
        private ICommand muteMic;
        private ICommand handsUpCmd;
        private ICommand handsDownCmd;
        private ICommand endSpeakerBtn_Click;
        private ICommand validatePassword;
        private ICommand incallTime_MouseLeftDown;
        private ICommand incallTime_MouseRightDown;
        private ICommand window_Deactivated;
        private ICommand window_Activated;
        private ICommand window_LocationChanged;
        private ICommand window_SizeChanged;
        private ICommand window_Closed;
        private ICommand window_SourceInitialized;
        private ICommand openMediaFileShare;
        private ICommand windowStateChanged;
        private ICommand layoutGrid_SizeChanged;
        private ICommand resize;
        private ICommand displayResizeCursor;
        private ICommand resetCursor;
        /// <summary>
        /// Typed as RelayCommand&lt;MouseEventArgs&gt;, unlike the ICommand fields above, so its
        /// handler receives the mouse event arguments.
        /// </summary>
        private RelayCommand<MouseEventArgs> titleBar_MouseMove;
        #endregion

        #region 绑定属性
        /// <summary>
        /// 自适应布局头像列表，AppUIState下载头像后存入
        /// </summary>
        public static Dictionary<string, BitmapImage> LatoutCellUserImagelist
        {
            // The property is static, so it can only read a static field, and every view model
            // instance sees the same dictionary; the getter returns that live object itself.
            get { return mLatoutCellUserImagelist; }
        }

        public string Password
        {
            get { return mPassword; }
            set
            {
                // Null is ignored and an equal value raises no notification; string.Equals is
                // ordinal, so a change in letter case counts as a change.
                if (value != null && !value.Equals(mPassword))
                {
                    mPassword = value;
                    RaisePropertyChanged("Password");
                }
            }
        }

        public double VolumnValue
        {
            get { return mVolumnValue; }
            set
            {
                // Every assignment, even of the current value, calls SetSpeakerVolume; the cast
                // truncates the double, so 37.8 becomes 37.
                mVolumnValue = value;
                VellaLix.Service.GalvelioServiceFactory.getGalvelioService().SetSpeakerVolume((int)mVolumnValue);
                RaisePropertyChanged("VolumnValue");
            }
        }

        /// <summary>
        /// Like the other Visibility properties, the setter raises PropertyChanged even when the
        /// value does not change.
        /// </summary>
        public Visibility MuteMicVisible
        {
            get { return mMuteMicVisible; }
            set
            {
                mMuteMicVisible = value;
                RaisePropertyChanged("MuteMicVisible");
            }
        }

        public Visibility UnMuteVisible
        {
            get { return mUnMuteVisible; }
            set
            {
                mUnMuteVisible = value;
                RaisePropertyChanged("UnMuteVisible");
            }
        }

        public Visibility HandsUpBtnVisible
        {
            get { return mHandsUpBtnVisible; }
            set
            {
                mHandsUpBtnVisible = value;
                RaisePropertyChanged("HandsUpBtnVisible");
            }
        }

        public Visibility HandsDownBtnVisible
        {
            get { return mHandsDownBtnVisible; }
            set
            {
                mHandsDownBtnVisible = value;
                RaisePropertyChanged("HandsDownBtnVisible");
            }
        }

        public Visibility EndSpeakerBtnVisible
        {
            get { return mEndSpeakerBtnVisible; }
            set
            {
                mEndSpeakerBtnVisible = value;
                RaisePropertyChanged("EndSpeakerBtnVisible");
            }
        }

        /// <summary>
        /// The start and stop record buttons each have a normal and a forbidden variant, four flags
        /// in all, and all four start collapsed.
        /// </summary>
        public Visibility StartRecordBtnVisible
        {
            get { return mStartRecordBtnVisible; }
            set
            {
                mStartRecordBtnVisible = value;
                RaisePropertyChanged("StartRecordBtnVisible");
            }
        }

        public Visibility StartRecordForbiddenBtnVisible
        {
            get { return mStartRecordForbiddenBtnVisible; }
            set
            {
                mStartRecordForbiddenBtnVisible = value;
                RaisePropertyChanged("StartRecordForbiddenBtnVisible");
            }
        }

        public Visibility StopRecordBtnVisible
        {
            get { return mStopRecordBtnVisible; }
            set
            {
                mStopRecordBtnVisible = value;
                RaisePropertyChanged("StopRecordBtnVisible");
            }
        }

        public Visibility StopRecordForbiddenBtnVisible
        {
            get { return mStopRecordForbiddenBtnVisible; }
            set
            {
                mStopRecordForbiddenBtnVisible = value;
                RaisePropertyChanged("StopRecordForbiddenBtnVisible");
            }
        }

        /// <summary>
        /// The layout switch starts with its normal button shown and its forbidden variant
        /// collapsed.
        /// </summary>
        public Visibility SwitchLayoutModeBtnVisible
        {
            get { return mSwitchLayoutModeBtnVisible; }
            set
            {
                mSwitchLayoutModeBtnVisible = value;
                RaisePropertyChanged("SwitchLayoutModeBtnVisible");
            }
        }

        public Visibility SwitchLayoutModeForbiddenBtnVisible
        {
            get { return mSwitchLayoutModeForbiddenBtnVisible; }
            set
            {
                mSwitchLayoutModeForbiddenBtnVisible = value;
                RaisePropertyChanged("SwitchLayoutModeForbiddenBtnVisible");
            }
        }

        public Visibility SpRecordTimerVisible
        {
            get { return mSpRecordTimerVisible; }
            set
            {
                mSpRecordTimerVisible = value;
                RaisePropertyChanged("SpRecordTimerVisible");
            }
        }

        /// <summary>
        /// Starts Visible, unlike SpRecordTimerVisible, which starts Collapsed.
        /// </summary>
        public Visibility RecordIconVisible
        {
            get { return mRecordIconVisible; }
            set
            {
                mRecordIconVisible = value;
                RaisePropertyChanged("RecordIconVisible");
            }
        }

        public Visibility MeetingMgrBtnVisible
        {
            get { return mMeetingMgrBtnVisible; }
            set
            {
                mMeetingMgrBtnVisible = value;
                RaisePropertyChanged("MeetingMgrBtnVisible");
            }
        }

        /// <summary>
        /// The property name lacks the Visible suffix the others have, and the notification uses
        /// that same name, so bindings must match it.
        /// </summary>
        public Visibility MeetingMgrForbiddenBtn
        {
            get { return mMeetingMgrForbiddenBtn; }
            set
            {
                mMeetingMgrForbiddenBtn = value;
                RaisePropertyChanged("MeetingMgrForbiddenBtn");
            }
        }

        public Visibility InviteCallUrlVisible
        {
            get { return mInviteCallUrlVisible; }
            set
            {
                mInviteCallUrlVisible = value;
                RaisePropertyChanged("InviteCallUrlVisible");
            }
        }

        public Visibility BtnFaceDetectVisible
        {
            get { return mBtnFaceDetectVisible; }
            set
            {
                mBtnFaceDetectVisible = value;
                RaisePropertyChanged("BtnFaceDetectVisible");
            }
        }

        public string Tb_Timer_Text
        {
            get { return mTb_Timer_Text; }
            set
            {
                mTb_Timer_Text = value;
                RaisePropertyChanged("Tb_Timer_Text");
            }
        }

        public string Tb_RecordTimer_Text
        {
            get { return mTb_RecordTimer_Text; }
            set
            {
                mTb_RecordTimer_Text = value;
                RaisePropertyChanged("Tb_RecordTimer_Text");
            }
        }

        /// <summary>
        /// Starts as the CtlParticipatefBtnTxt resource string and can be replaced by any text.
        /// </summary>
        public string HostBtnTxt
        {
            get { return mHostBtnTxt; }
            set
            {
                mHostBtnTxt = value;
                RaisePropertyChanged("HostBtnTxt");
            }
        }

        public string ToolBarTitle
        {
            get { return mToolBarTitle; }
            set
            {
                mToolBarTitle = value;
                RaisePropertyChanged("ToolBarTitle");
            }
        }

        public Brush ShareWindowTipBg
        {
            get { return mShareWindowTipBg; }
            // Starts as a solid brush built when the view model is created; the setter accepts any
            // brush, including null.
            set
            {
                mShareWindowTipBg = value;
                RaisePropertyChanged("ShareWindowTipBg");
            }
        }

        public EDeviceType DeviceType
        {
            get { return mDeviceType; }
            set
            {
                // Only an actual change raises DeviceType; setting the current value does nothing.
                if (value != mDeviceType)
                {
                    mDeviceType = value;
                    RaisePropertyChanged("DeviceType");
                }
            }
        }

        /// <summary>
        /// 远端摄像头控制(FECC)是否可用
        /// </summary>
        public bool IsFeccEnable
        {
            get { return mIsFeccEnable; }
            set
            {
                mIsFeccEnable = value;
                RaisePropertyChanged("IsFeccEnable");
            }
        }

        public bool IsRecording
        {
            get { return mIsRecording; }
            set
            {
                mIsRecording = value;
                RaisePropertyChanged("IsRecording");
            }
        }

        /// <summary>
        /// Read-only, so outside code can observe the video mute state but not set it.
        /// </summary>
        public bool VideoMuteState
        {
            get { return mVideoMuteState; }
        }

        public BitmapImage RemoteHeaderImage
        {
            get { return mRemoteHeaderImage; }
            set
            {
                // A null image is ignored and the previous image stays.
                if (value != null)
                {
                    mRemoteHeaderImage = value;
                    RaisePropertyChanged("RemoteHeaderImage");
                }
            }
        }

        public BitmapImage NetworkStImg
        {
            get { return mNetworkStImg; }
            // Unlike RemoteHeaderImage, this setter accepts null, stores it and raises the
            // notification.
            set
            {
                mNetworkStImg = value;
                RaisePropertyChanged("NetworkStImg");
            }
        }

        /// <summary>
        /// 会议保持(onhold)界面上的头像
        /// </summary>
        public BitmapImage holdStateIconImg
        {
            // The notification name matches the lower-case property name, so bindings must use
            // holdStateIconImg as written.
            get { return mHoldStateIconImg; }
            set
            {
                mHoldStateIconImg = value;
                RaisePropertyChanged("holdStateIconImg");
            }
        }

        public BitmapSource ContentImage
        {
            get { return mContentImage; }
            set
            {
                mContentImage = value;
                RaisePropertyChanged("ContentImage");
            }
        }

        public ObservableCollection<ScreenInfo> ScreenList
        {
            get { return mScreenList; }
            // Assigning a new collection raises ScreenList, while adding or removing items is
            // reported by the ObservableCollection itself; ScreenListSelectedItem is not reset by
            // a replacement.
            set
            {
                mScreenList = value;
                RaisePropertyChanged("ScreenList");
            }
        }

        public ScreenInfo ScreenListSelectedItem
        {
            get { return mScreenListSelectedItem; }
            set
            {
                mScreenListSelectedItem = value;
                RaisePropertyChanged("ScreenListSelectedItem");
            }
        }

        public double Width
        {
            get { return mWidth; }
            // There is no range check: any width, including zero or a negative value, is stored
            // and raised.
            set
            {
                mWidth = value;
                RaisePropertyChanged("Width");
            }
        }

        public double Height
        {
            get { return mHeight; }
            set
            {
                mHeight = value;
                RaisePropertyChanged("Height");
            }
        }

        public bool Topmost
        {
            get { return mTopmost; }
            set
            {
                mTopmost = value;
                RaisePropertyChanged("Topmost");
            }
        }
        #endregion

        #region 窗口元素(CallSessionWindow.xaml)
        // LoadedCommand设置srcWin之前(窗口刚Show时)用AppUIState中的通话窗口
        private CallSessionWindow CallWin
        {
            // When srcWin is null or is a Window of another type, the call window kept in
            // AppUIState is used instead; the result can still be null.
            get { return (srcWin as CallSessionWindow) ?? AppUIState.getIntance().mCallSessionWindow; }
        }

        /// <summary>
        /// Stores the window the view model works on; from then on every element accessor below
        /// reads through it.
        /// </summary>
        private void setSrcWin(Window win)
        {
            srcWin = win;
            // A calling popup made before the window loaded has no owner yet.
            if (CallingPopWin != null && CallingPopWin.Owner == null) CallingPopWin.Owner = win;
        }

        /// <summary>
        /// Each accessor resolves CallWin on every read; when neither srcWin nor AppUIState holds a
        /// call window, the ?. operator makes it return null without throwing, so callers must
        /// check before use.
        /// </summary>
        private RowDefinition windowTopBar { get { return CallWin?.windowTopBar; } }
        private TextBlock tbTimer { get { return CallWin?.tbTimer; } }
        private TextBlock CallOnlyTitle { get { return CallWin?.CallOnlyTitle; } }
        private TextBlock deviceNo { get { return CallWin?.deviceNo; } }
        private TextBlock GalvelioLiveTitle { get { return CallWin?.GalvelioLiveTitle; } }
        private Button BtnMainMax { get { return CallWin?.BtnMainMax; } }
        private Grid CallSessionContent { get { return CallWin?.CallSessionContent; } }
        private ColumnDefinition ColumnGalvelioLive { get { return CallWin?.ColumnGalvelioLive; } }
        private PasswordBox passwordBox { get { return CallWin?.passwordBox; } }
        private Border OutgoingCallBd { get { return CallWin?.OutgoingCallBd; } }
        private RowDefinition layoutVideoGrid { get { return CallWin?.layoutVideoGrid; } }
        private RowDefinition layoutBootomGrid { get { return CallWin?.layoutBootomGrid; } }
        private Grid videoGrid { get { return CallWin?.videoGrid; } }
        private Border callSessionGToolBar { get { return CallWin?.callSessionGToolBar; } }
        private ColumnDefinition GridRecordBtn { get { return CallWin?.GridRecordBtn; } }
        private ColumnDefinition GridRecordTxt { get { return CallWin?.GridRecordTxt; } }
        private ColumnDefinition toolBarDropCallColumn { get { return CallWin?.toolBarDropCallColumn; } }
        private CommonButton DropCallBtn { get { return CallWin?.DropCallBtn; } }
        private CommonButton EndLiveBtn { get { return CallWin?.EndLiveBtn; } }
        private CommonButton QuitLiveBtn { get { return CallWin?.QuitLiveBtn; } }
        private CommonButton Mute { get { return CallWin?.Mute; } }
        private CommonButton UnMute { get { return CallWin?.UnMute; } }
        private CommonButton HandsUpBtn { get { return CallWin?.HandsUpBtn; } }
        private CommonButton HandsDownBtn { get { return CallWin?.HandsDownBtn; } }
        private CommonButton EndSpeakerBtn { get { return CallWin?.EndSpeakerBtn; } }
        private CommonButton StartRecordForbiddenBtn { get { return CallWin?.StartRecordForbiddenBtn; } }
        private CommonButton fullScreenBtn { get { return CallWin?.fullScreenBtn; } }
        private CommonButton quitFullScreenBtn { get { return CallWin?.quitFullScreenBtn; } }
        private Popup pop_more { get { return CallWin?.pop_more; } }
        private Button btn_open_facedetect { get { return CallWin?.btn_open_facedetect; } }
        private Button btn_close_facedetect { get { return CallWin?.btn_close_facedetect; } }
        private Popup SharingPupup { get { return CallWin?.SharingPupup; } }
        private ListBox screenListBox { get { return CallWin?.screenListBox; } }
        private Border bdGalvelioLive { get { return CallWin?.bdGalvelioLive; } }
        private Border OnholdGrid { get { return CallWin?.OnholdGrid; } }
        private TextBlock OnholdStateMsgTB { get { return CallWin?.OnholdStateMsgTB; } }
        #endregion
    }
}
