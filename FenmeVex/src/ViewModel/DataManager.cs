/*
 * Holds the one shared view-model that WPF views bind to for sign-up and password reset, branding,
 * proxy settings, feedback upload, call setup, incoming calls and in-call AI overlays. GetInstance
 * creates it lazily; the constructor loads the country-code list and picks branding from
 * AppUIState's customization key. Most properties store a value and raise PropertyChanged.
 * Commands and some setters pass work to the service from GalvelioServiceFactory, to AppUIState or
 * to the call-session view model. The on... handlers take REST results and turn them into property
 * updates, windows or outgoing calls. Field initializers read application resources, so the first
 * GetInstance call must come after Application.Current has its resources loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WinXYSDK;
using log4net;
using System.Collections.ObjectModel;
using System.Drawing;
using FenmeVex.View.Utils;
using System.Windows.Input;
using FenmeVex.Common;
using VellaLix.Module.RestAPI;
using VellaLix.Service;
using VellaLix.Module.WebSocket;
using VellaLix.Utils.Common;
using System.Web;
using System.Xml.Schema;
using FenmeVex.View;
using System.Threading;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Security.Principal;
using FenmeVex.Locator;
using System.Text.RegularExpressions;
using System.Web.UI;
using Control = System.Windows.Forms.Control;
using UICommons;
using System.Windows.Interop;
using System.Drawing.Imaging;
using System.Linq.Expressions;

namespace FenmeVex.ViewModel
{
    /// <summary>
    /// Inherits ObservableObject from MvvmLight, which supplies RaisePropertyChanged. Both the
    /// string form and the expression form are used below, and both notify bindings under the
    /// property's name.
    /// </summary>
    public class DataManager : ObservableObject
    {
        /// <summary>
        /// The logger is named after the class name alone, not the fully qualified type name.
        /// </summary>
        private static log4net.ILog log = LogManager.GetLogger(typeof(DataManager).Name);
        /// <summary>
        /// Filled once by GetInstance and read from then on; the private constructor keeps other
        /// code from making a second instance.
        /// </summary>
        private static DataManager mInstance = null;
        /// <summary>
        /// The lock object for the double-checked creation in GetInstance; it is never reassigned.
        /// </summary>
        private static volatile object obj = new object();

        private long mPasswordExpiredDays = 0;

        private CountryCode mSelectedCountryCode;

        private ObservableCollection<CountryCode> mCountryCodeList = new ObservableCollection<CountryCode>();
        /// <summary>
        /// Recreated by each StartResendTimer call and set to null when the countdown runs out, so
        /// a non-null value means a countdown is still running.
        /// </summary>
        private DispatcherTimer mResendVertifyCodeTimer = null;
        /// <summary>
        /// Counts down from 60 once per tick. ReGetVerificationCodeTimerEvent shows the value
        /// before decrementing it, so the label reads "(60s)" through "(1s)".
        /// </summary>
        private int mCountdown = 60;
        private bool mResendVerificationCodeBtnEnable;
        /// <summary>
        /// Matches the text StartResendTimer writes, so the label reads the same before and after
        /// the first countdown starts.
        /// </summary>
        private string mResendVerificationCodeTime = "(60s)";
        private string mRegisterCellphone = string.Empty;
        private string mForgotPassword = string.Empty;
        private string mRegisterName = string.Empty;
        private string mRegisterPassword = string.Empty;
        private string mRegisterAccount = string.Empty;
        private string mRegisterEmail = string.Empty;
        private string mRegisterVerificationCode = string.Empty;
        private string mRegisterVerificationCodeHint = string.Empty;

        /// <summary>
        /// Picks the flow shared by RegisterExecute and VerityCodeExecute. When true, the code
        /// request is flagged as not a registration and verification goes on to a password change;
        /// when false, the code is only verified.
        /// </summary>
        public bool IsForgotStat = false;

        private int mCanBeCalledIndex = 0;
        private string mMeetingPeopleNumber = null; 

        /// <summary>
        /// Starts as an empty instance. The CustomConfigs setter copies fields only when it gets a
        /// different reference, so a first assignment always takes effect.
        /// </summary>
        private CustomConfigs mCustomConfigs = new CustomConfigs();
        private string mCustomServiceGalvelio = string.Empty;
        private string mOfficialSite = string.Empty;
        private string mCustomerServicePhone = string.Empty;
        /// <summary>
        /// Starts enabled; the CustomConfigs setter overwrites it with the server's enableLive
        /// value.
        /// </summary>
        private bool mEnableGalvelioLive = true;
        private bool mEnableShareCenter = true;
        /// <summary>
        /// These visibility flags start visible. The constructor collapses some of them for certain
        /// customizations, and the CustomConfigs setter collapses the three contact entries when
        /// their text is empty.
        /// </summary>
        private Visibility mCustomServiceGalvelioSP = Visibility.Visible;
        private Visibility mOfficialSiteSP = Visibility.Visible;
        private Visibility mCustomerServicePhoneSP = Visibility.Visible;
        private Visibility mQRCodeVisible = Visibility.Visible;
        private Visibility mSettingMailVisible = Visibility.Visible;

        private string mUserDisplayName = string.Empty;
        private string mUserNumber = string.Empty; 
        private string customizedEnterpriseLogo4Desktop = string.Empty; 

        /// <summary>
        /// Default title, logo and portrait come from application resources. The constructor,
        /// BusinessName, setLogo and setUserPortrait can replace them later.
        /// </summary>
        private string mBusinessName = (string)Application.Current.FindResource("UserWindowTitle");
        private BitmapImage mRoundImage = (BitmapImage)Application.Current.FindResource("imgDefaultCloudBig");
        private BitmapImage mBusinessLogoSmall = (BitmapImage)Application.Current.FindResource("imgTitleLogo");

        /// <summary>
        /// These public fields are read and written directly by other code and raise no change
        /// notification, so bindings do not see updates to them.
        /// </summary>
        public string callNumber = string.Empty; 
        public bool InCallVideoMute = false;
        public bool InCallMicMute = false;
        public bool NoCameraAvailable = false;
        public double VolumeValue = 100;
        public bool IsLayoutIsGalleryMode = false;
        public bool IsLocalParallelSession = false;
        public string ChairmanUri = string.Empty;

        private bool enabledAEDumper = true;
        /// <summary>
        /// Holds details of the shared conference; its setters decode Base64 password and
        /// display-name values as they arrive.
        /// </summary>
        public ShareConfInfo SharedConfInfo { get; set; } = new ShareConfInfo();
        public UILayoutContentRecvMode ContentRecvLayoutMode = UILayoutContentRecvMode.MULTI_PIC_CONTENT_HIGH_PRIORITY;
        public bool SharingLocalContent = false;

        private bool isAEDump = false;
        private SDKLayoutInfoManaged mActiveLayoutInfo = null;

        /// <summary>
        /// Bindable holder for one conference's share information. The password and display name
        /// accept Base64 text and keep the decoded form; the other fields are stored as given.
        /// </summary>
        public class ShareConfInfo : ObservableObject
        {
            private string _number;
            private string _password;
            private string mHWPassword;
            private string _shareUrl;
            private string _inviteUrl;
            private string _invokSchema;
            private string _displayName;
            private string _linkNumber;
            private string _pstnNumber;
            private string _voiceNumber;

            public string number
            {
                get
                {
                    return _number;
                }
                set
                {
                    _number = value;
                    RaisePropertyChanged("number");
                }
            }

            public string password
            {
                get
                {
                    return _password;
                }
                // Each assignment goes to HWPassword first, which builds the labeled display form.
                // The decoded plain text is stored in _password only when the value is non-empty
                // Base64; otherwise _password keeps its previous value and no password
                // notification is raised.
                set
                {
                    HWPassword = value;
                    if (!string.IsNullOrEmpty(value) && AppUtils.IsBase64Formatted(value))
                    {
                        HWPassword = value;
                        String tempPassword = AppUtils.Base64ToString(value);
                        _password = tempPassword;
                        RaisePropertyChanged("password");
                    }
                }
            }

            /// <summary>
            /// Display form of the conference password. Non-empty Base64 input is decoded and given
            /// a fixed label prefix; any other input, including null, is stored unchanged.
            /// </summary>
            public string HWPassword
            {
                get
                {
                    return mHWPassword;
                }
                set
                {
                    mHWPassword = value;
                    // For example, a Base64 value that decodes to "1234" is stored as the fixed
                    // prefix followed by "1234", while a non-Base64 value such as "1234" is kept
                    // exactly as given.
                    if (!string.IsNullOrEmpty(value) && AppUtils.IsBase64Formatted(value))
                    {
                        String tempPassword = AppUtils.Base64ToString(value);
                        mHWPassword = "入会密码:" + tempPassword;
                    }
                    RaisePropertyChanged("HWPassword");
                }
            }

            public string shareUrl
            {
                get
                {
                    return _shareUrl;
                }
                set
                {
                    _shareUrl = value;
                    RaisePropertyChanged("shareUrl");
                }
            }

            public string inviteUrl
            {
                get
                {
                    return _inviteUrl;
                }
                set
                {
                    _inviteUrl = value;
                    RaisePropertyChanged("inviteUrl");
                }
            }

            public string invokSchema
            {
                get
                {
                    return _invokSchema;
                }
                set
                {
                    _invokSchema = value;
                    RaisePropertyChanged("invokSchema");
                }
            }

            public string displayName
            {
                get
                {
                    return _displayName;
                }
                // Decodes Base64 names and keeps null, empty or non-Base64 names as given. Either
                // way it raises displayName, so the view refreshes on every assignment.
                set
                {
                    if (!string.IsNullOrEmpty(value) && AppUtils.IsBase64Formatted(value))
                    {
                        _displayName = AppUtils.Base64ToString(value);
                    }
                    else
                    {
                        _displayName = value;
                    }
                    RaisePropertyChanged("displayName");
                }
            }

            public string linkNumber
            {
                get
                {
                    return _linkNumber;
                }
                set
                {
                    _linkNumber = value;
                    RaisePropertyChanged("linkNumber");
                }
            }

            public string pstnNumber
            {
                get
                {
                    return _pstnNumber;
                }
                set
                {
                    _pstnNumber = value;
                    RaisePropertyChanged("pstnNumber");
                }
            }

            public string voiceNumber
            {
                get
                {
                    return _voiceNumber;
                }
                set
                {
                    _voiceNumber = value;
                    RaisePropertyChanged("voiceNumber");
                }
            }
        }

        /// <summary>
        /// One entry of the media play list. Only CurPlaying raises change notification; the file
        /// name and path are plain auto-properties.
        /// </summary>
        public class MediaFileInfo : ObservableObject
        {
            private string mCurPlaying;

            public string mSafeFileName { get; set; }

            public string mFilePath { get; set; }

            public string CurPlaying
            {
                get
                {
                    return mCurPlaying;
                }
                set
                {
                    mCurPlaying = value;
                    RaisePropertyChanged("CurPlaying");
                }
            }
        }

        /// <summary>
        /// Starts empty. The MediaFilePlayList setter swaps the whole collection and notifies, so
        /// bindings switch to the new instance.
        /// </summary>
        private ObservableCollection<MediaFileInfo> mMediaFilePlayList = new ObservableCollection<MediaFileInfo>();
        private float mMediaVolumeValue = 50;


        public bool MediaListIsExpand { get; set; } = true;


        private string mCurrentPassword = string.Empty;
        private string mNewPassword = string.Empty;
        private string mNewPasswordEnsure = string.Empty;
        /// <summary>
        /// Public builds (AppUtils.s_IsPub) take the hint from a resource, other builds use a fixed
        /// literal. The constructor replaces it again for one customization.
        /// </summary>
        private string mPasswordInputBoxHint = AppUtils.s_IsPub ? (string)Application.Current.FindResource("newPasswordBitHint") : "请输入当前密码";
        private string mPasswordFormatErrorHint = (string)Application.Current.FindResource("newPasswordHint");
        /// <summary>
        /// The conference and live flags both copy themselves into mHaveNewSchedule through their
        /// setters, so it holds whichever of the two was written last.
        /// </summary>
        private bool mHaveNewConf = false;
        private bool mHaveNewLive = false;
        private bool mHaveNewSchedule = false;
        private string mCloudMeetingNum;
        private string mCloudMeetingCallPassword = string.Empty;
        private string mCloudMeetingHostPassword = string.Empty;

        // Socks修改界面
        private ICommand mProxySocks5TestBtnCmd;
        /// <summary>
        /// Proxy form fields. Host and port are kept as the text typed; the port is converted to an
        /// integer only when the test command runs.
        /// </summary>
        private string mSocks5Host;
        private string mSocks5Port;
        private bool mProxyTestEnabled = false;
        private bool mSocks5AuthConnec = false;
        private string mSocks5Username;
        private string mSocks5Password;
        /// <summary>
        /// The collapsed-form height; Socks5AuthConnec switches between this and 645 when the
        /// credential fields are shown or hidden.
        /// </summary>
        private double mProxySettingWindowHeight = 487;

        // Feedback界面
        private string mFeedback = string.Empty;
        private string mCustomGalvelioNumberHint = (string)Application.Current.FindResource("feedbackGalvelioNumber");
        private string mLogUploadProgress = string.Empty;

        // 处理离开界面回到界面的状态
        private UserCallState mCallState = UserCallState.CallStateInit;
        /// <summary>
        /// Starts true; reset sets it back to true on logout, and the setter logs only real
        /// changes.
        /// </summary>
        private bool mServerConnected = true;
        private string mMyCloudMeetingName = string.Empty;
        private string mMyCloudMeetingNumber = string.Empty;
        private string mMyCloudMeetingPassword = string.Empty;
        /// <summary>
        /// Milliseconds a failed URL lookup stays in CAllStateFailToGetUrl before
        /// OnTimedFailureCleanEvent returns CallState to CallStateInit.
        /// </summary>
        private const int FAILURE_CLEAN_INTERVAL = 5000;
        /// <summary>
        /// Non-null only while that failure reset is pending; startFailureStartTimer creates it and
        /// stopFailureStartTimer disposes it.
        /// </summary>
        private System.Timers.Timer failureCleanTimer = null;

        private BitmapImage mIncomingDeviceImage = (BitmapImage)Application.Current.FindResource("imageDefaulContact");
        private String mIncomingDeviceName = string.Empty;
        private ClientConfigs mClientConfigs = new ClientConfigs();

        private bool mRecordSettingVisible = true;

        private bool mShowLive = false;
        private bool mShowShareCenter = false;
        private bool mShowJoinMeeting = false;
        private bool mShowInviteMeeting = false;
        private bool mShowHostMeeting = false;
        private bool mShowScheduleMeeting = false;
        private bool mShowCalendar = false;
        private bool mShowInviteCall = false;
        private bool mShowImageShare = false;
        private bool mShowUserName = false;
        private bool mShowPassword = false;
        private bool mShowMailbox = false;
        private bool mShowRecordInCall = false;
        private bool mShowWhiteboard = false;
        private Visibility mShowRecordTip = Visibility.Visible;

        private bool mEnableChangeName = true;
        private bool mEnableChangePassword = true;
        private bool mEnableChangeMail = true;
        private bool mEnableCreateLive = false;
        private bool mEnableCreateMeeting = false;
        private bool mEnableHrRecord = false;

        private Visibility mHRECORD_Visible = Visibility.Collapsed;
        private bool mHRECORD_Checked = false;

        /// <summary>
        /// Set through registerCloudMeetingSettingPage and used by the EnableHrRecord setter when
        /// recording is turned off.
        /// </summary>
        private FenmeVex.View.SettingsCloudMeetingPage page;

        private bool showFaceDetect = false;

        public CallSession ActiveCallSession = null;
        public CallSession IncomingCallSession = null;

        private string softwareCloudVersion = string.Empty;

        /// <summary>
        /// Cache of AI user details keyed by user id. UpdateAiUserInfo fills it; UpdateAiParam and
        /// FindAiUserInfo read it.
        /// </summary>
        public Dictionary<int, AiUserInfoResponse> mAiUserInfo = new Dictionary<int, AiUserInfoResponse>();
        /// <summary>
        /// Latest AI parameters per participant id. UpdateAiParam overwrites each entry, so only
        /// the newest info for a participant is kept.
        /// </summary>
        public Dictionary<uint, AIParamManaged> mAiParam = new Dictionary<uint, AIParamManaged>();


        /// <summary>
        /// Scratch list reused by CheckAiParamExpire to collect expired popups, which are removed
        /// from the shown list after its loop ends.
        /// </summary>
        private List<FenmeVex.View.Utils.AiDisplayPopWin> temp = new List<FenmeVex.View.Utils.AiDisplayPopWin>();



        private string wbOweruser = string.Empty;

        /// <summary>
        /// Loads the country codes first, then applies branding. The TorreRa customization and any
        /// key that matches none of the branches keep the resource defaults from the field
        /// initializers.
        /// </summary>
        private DataManager()
        {
            InitCountryCodeList();

            // Every non-TorreRa customization gets the custom feedback-number hint; the branches
            // below then set each brand's title and logo.
            if (!AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().TorreRaCustomizedName))
            {
                CustomGalvelioNumberHint = (string)Application.Current.FindResource("CUSTOM_HINT_FEEDBACK_NUMBER");
                // Only this branch also swaps the password hints for the stricter enhanced-rule
                // texts.
                if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().RENREDEXCustomizedName))
                {
                    BusinessName = (string)Application.Current.FindResource("CUSTOM_RENREDEX_TITLE");
                    ImgBusinessLogoSmall = (BitmapImage)Application.Current.FindResource("imgRENREDEXLogoSmall");
                    PasswordInputBoxHint = (string)Application.Current.FindResource("newPasswordEnhancementBitHint");
                    PasswordFormatErrorHint = (string)Application.Current.FindResource("newPasswordEnhancementHint");
                }
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().LorleliaCustomizedName))
                {
                    BusinessName = (string)Application.Current.FindResource("CUSTOM_LORLELIA_TITLE");
                    ImgBusinessLogoSmall = (BitmapImage)Application.Current.FindResource("imgLorleliaLogoSmall");
                }
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().ValsaZaCustomizedName))
                {
                    BusinessName = (string)Application.Current.FindResource("CUSTOM_VALSAZA_TITLE");
                    ImgBusinessLogoSmall = (BitmapImage)Application.Current.FindResource("imgValsaZaLogoSmall");
                }
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().MitaRoCustomizedName))
                {
                    BusinessName = (string)Application.Current.FindResource("CUSTOM_MITARO_TITLE");
                    ImgBusinessLogoSmall = (BitmapImage)Application.Current.FindResource("imgMitaRoLogoMain");

                    // This brand hides the official site and service phone entries regardless of
                    // what CustomConfigs later supplies.
                    OfficialSiteSP = Visibility.Collapsed;
                    CustomerServicePhoneSP = Visibility.Collapsed;
                }
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().PriteToCustomizedName))
                {
                    BusinessName = (string)Application.Current.FindResource("CUSTOM_FENROBEX_TITILE");
                    ImgBusinessLogoSmall = (BitmapImage)Application.Current.FindResource("imgPriteToLogoSmall");

                    // This brand hides the QR code and mail settings; its missing contact entries
                    // are hidden later by the CustomConfigs setter.
                    QRCodeVisible = Visibility.Collapsed;
                    SettingMailVisible = Visibility.Collapsed;
                }
            }

        }

        /// <summary>
        /// Double-checked creation: the outer null test skips the lock on later calls, and the
        /// inner test stops a second thread that waited on the lock from building another instance.
        /// </summary>
        public static DataManager GetInstance()
        {
            if (mInstance == null)
            {
                lock (obj)
                {
                    if (mInstance == null)
                    {
                        mInstance = new DataManager();
                    }
                }
            }
            return mInstance;
        }



        public long PasswordExpiredDays
        {
            get
            {
                return mPasswordExpiredDays;
            }
            set
            {
                mPasswordExpiredDays = value;
                RaisePropertyChanged("PasswordExpiredDays");
            }
        }

        public string RegisterCellphone
        {
            get
            {
                return mRegisterCellphone;
            }
            set
            {
                // Like the other string setters below, this one ignores null and raises a
                // notification only when the text actually changes.
                if (value != null && !value.Equals(mRegisterCellphone))
                {
                    mRegisterCellphone = value;
                    RaisePropertyChanged("RegisterCellphone");
                }
            }
        }

        public string ForgotPassword
        {
            get
            {
                return mForgotPassword;
            }
            set
            {
                if (value != null && !value.Equals(mForgotPassword))
                {
                    mForgotPassword = value;
                    RaisePropertyChanged("ForgotPassword");
                }
            }
        }

        public string RegisterName
        {
            get
            {
                return mRegisterName;
            }
            set
            {
                if (value != null && !value.Equals(mRegisterName))
                {
                    mRegisterName = value;
                    RaisePropertyChanged("RegisterName");
                }
            }
        }

        public string RegisterPassword
        {
            get
            {
                return mRegisterPassword;
            }
            set
            {
                if (value != null && !value.Equals(mRegisterPassword))
                {
                    mRegisterPassword = value;
                    RaisePropertyChanged("RegisterPassword");
                }
            }
        }

        public string RegisterAccount
        {
            get
            {
                return mRegisterAccount;
            }
            set
            {
                if (value != null && !value.Equals(mRegisterAccount))
                {
                    mRegisterAccount = value;
                    // Each new account also rebuilds the verification hint as two resource texts
                    // around the account. For example, account "86-12345" ends up between the
                    // prefix and suffix texts.
                    RegisterVerificationCodeHint = (string)Application.Current.FindResource("TextVerifyCodeHint1") + value + (string)Application.Current.FindResource("TextVerifyCodeHint2");
                    RaisePropertyChanged("RegisterAccount");
                }
            }
        }

        public string RegisterEmailInfo
        {
            get
            {
                return mRegisterEmail;
            }
            set
            {
                if (value != null && !value.Equals(mRegisterEmail))
                {
                    mRegisterEmail = value;
                    RaisePropertyChanged("RegisterEmailInfo");
                }
            }
        }

        public string RegisterVerificationCode
        {
            get
            {
                return mRegisterVerificationCode;
            }
            set
            {
                if (value != null && !value.Equals(mRegisterVerificationCode))
                {
                    mRegisterVerificationCode = value;
                    RaisePropertyChanged("RegisterVerificationCode");
                }
            }
        }

        public string RegisterVerificationCodeHint
        {
            get
            {
                return mRegisterVerificationCodeHint;
            }
            set
            {
                if (value != null && !value.Equals(mRegisterVerificationCodeHint))
                {
                    mRegisterVerificationCodeHint = value;
                    RaisePropertyChanged("RegisterVerificationCodeHint");
                }
            }
        }

        public string ResendVerificationCodeTime
        {
            get
            {
                return mResendVerificationCodeTime;
            }
            set
            {
                if (value != null && !value.Equals(mResendVerificationCodeTime))
                {
                    mResendVerificationCodeTime = value;
                    RaisePropertyChanged("ResendVerificationCodeTime");
                }
            }
        }


        public bool ResendVerificationCodeBtnEnable
        {
            get
            {
                return mResendVerificationCodeBtnEnable;
            }
            set
            {
                // Raises only on a real change, so assigning the same enable state does not
                // refresh the button.
                if (!value.Equals(mResendVerificationCodeBtnEnable))
                {
                    mResendVerificationCodeBtnEnable = value;
                    RaisePropertyChanged("ResendVerificationCodeBtnEnable");
                }
            }
        }

        public ObservableCollection<CountryCode> CountryCodeList
        {
            get
            {
                return mCountryCodeList;
            }
            // Null is ignored, so the list is never cleared through this setter;
            // InitCountryCodeList adds to the current collection in place.
            set
            {
                if (value != null)
                {
                    mCountryCodeList = value;
                    RaisePropertyChanged("CountryCodeList");
                }
            }
        }

        public CountryCode SelectedCountryCode
        {
            get
            {
                return mSelectedCountryCode;
            }
            // A null selection is ignored, so the selected country code keeps its previous value.
            set
            {
                if (value != null)
                {
                    mSelectedCountryCode = value;
                    RaisePropertyChanged("SelectedCountryCode");
                }
            }
        }

        /// <summary>
        /// Each resource entry is split on commas, and its first two parts become the CountryCode's
        /// two constructor arguments. The first entry of the list becomes the default selection.
        /// </summary>
        private void InitCountryCodeList()
        {
            string[] codeList = (string[])Application.Current.FindResource("CountryCodes");

            foreach (string code in codeList)
            {
                string[] elements = code.Split(',');
                CountryCode tempCode = new CountryCode(elements[0], elements[1]);
                CountryCodeList.Add(tempCode);
            }
            SelectedCountryCode = CountryCodeList.ElementAt(0);
        }

        /// <summary>
        /// Stops any countdown already running before starting a new one, so each request restarts
        /// the 60-second wait from the beginning.
        /// </summary>
        public void StartResendTimer()
        {
            if (null != mResendVertifyCodeTimer)
            {
                mResendVertifyCodeTimer.Stop();
                mResendVertifyCodeTimer = null;
            }
            // The resend button stays disabled until ReGetVerificationCodeTimerEvent reaches zero.
            ResendVerificationCodeBtnEnable = false;
            mCountdown = 60;
            ResendVerificationCodeTime = "(60s)";
            mResendVertifyCodeTimer = new DispatcherTimer();
            mResendVertifyCodeTimer.Interval = TimeSpan.FromSeconds(1);
            // DispatcherTimer ticks on the dispatcher thread, so the tick handler can set bound
            // properties directly.
            mResendVertifyCodeTimer.Tick += ReGetVerificationCodeTimerEvent;
            mResendVertifyCodeTimer.Start();
        }

        private void ReGetVerificationCodeTimerEvent(object sender, EventArgs e)
        {
            // Post-decrement shows the old value. The first tick shows "(60s)" and leaves 59; the
            // tick that shows "(1s)" leaves 0 and ends the countdown, about 60 seconds after
            // start.
            ResendVerificationCodeTime = "(" + mCountdown-- + "s)";

            // At zero the timer is stopped and released, the label is cleared and the resend
            // button is enabled again.
            if (mCountdown <= 0)
            {
                mResendVertifyCodeTimer.Stop();
                mResendVertifyCodeTimer = null;
                ResendVerificationCodeTime = "";
                ResendVerificationCodeBtnEnable = true;
            }
        }

        /// <summary>
        /// Requests a verification code for the entered phone number. The last argument is true for
        /// sign-up and false for the forgot-password flow.
        /// </summary>
        private void RegisterExecute()
        {
            log.Info("===register===: mRegisterCellphone: " + mRegisterCellphone);
            // Nothing is sent unless AppUtils.IsMobNum accepts the number; the length test below
            // also skips empty input.
            if (AppUtils.IsMobNum(mRegisterCellphone))
            {
                if (mRegisterCellphone.Length > 0)
                {
                    // The account is the selected country code, a hyphen and the number. For
                    // example, "86" and "12345" become "86-12345"; onUserProfileChanged strips the
                    // same prefix back off.
                    RegisterAccount = mSelectedCountryCode.Code + "-" + mRegisterCellphone;
                    if (IsForgotStat)
                        GalvelioServiceFactory.getGalvelioService().restVerficationCode(mRegisterAccount, false);
                    else
                        GalvelioServiceFactory.getGalvelioService().restVerficationCode(mRegisterAccount, true);
                }
            }

        }

        private bool CanRegister()
        {
            return true;
        }

        /// <summary>
        /// Each read of the property builds a new RelayCommand; its can-execute always returns
        /// true, so the button is never disabled by the command.
        /// </summary>
        public ICommand Register
        {
            get
            {
                return new RelayCommand(() => RegisterExecute(), () => CanRegister());
            }
        }

        /// <summary>
        /// Checks the input for the current flow before anything is sent. Reset needs a code and a
        /// 6 to 16 character new password; sign-up needs only a code.
        /// </summary>
        private void VerityCodeExecute()
        {
            log.Info("===VerityCodeExecute===");
            if (IsForgotStat)
            {
                // For example, a 5-character or 17-character new password returns here without a
                // request, as does an empty code.
                if (mRegisterVerificationCode.Length <= 0 || mForgotPassword.Length < 6 || mForgotPassword.Length > 16)
                    return;
            }
            else if (mRegisterVerificationCode.Length <= 0)
            {
                return;
            }


            if (IsForgotStat)
            {
                // In the forgot flow the verification code goes with the password change itself
                // and the current-password argument is empty; sign-up only verifies the code.
                GalvelioServiceFactory.getGalvelioService().restModifyPassword("", mForgotPassword, mRegisterAccount, mRegisterVerificationCode);
            }
            else
            {
                GalvelioServiceFactory.getGalvelioService().restVerifyVerficationCode(mRegisterAccount, mRegisterVerificationCode);
            }
        }

        private bool CanVerityCode()
        {
            return true;
        }
        public ICommand VerityCode
        {
            get
            {
                return new RelayCommand(() => VerityCodeExecute(), () => CanVerityCode());
            }
        }

        /// <summary>
        /// Sends the final sign-up request with the account built by RegisterExecute, the entered
        /// name, password, email and code.
        /// </summary>
        private void RegisterUserInfoExecute()
        {
            log.Info("===RegisterUserInfoExecute===: mRegisterName: " + mRegisterName);
            // Flags any name that contains one of ; : , = - ( ) @ # * backslash, a carriage
            // return, line feed or tab, or a square or curly bracket.
            bool containsSpecialChar = Regex.IsMatch(mRegisterName, @"[\;\:\,\=\-\(\)\@\#*\\\r\n\t\]\[\}\{]+");
            // Sends only when the name and password are both non-empty and the name has none of
            // those characters; otherwise the command does nothing.
            if (mRegisterName.Length > 0 && mRegisterPassword.Length > 0 && !containsSpecialChar)
            {
                GalvelioServiceFactory.getGalvelioService().restRegisterAccountCode(mRegisterAccount, mRegisterName, mRegisterPassword, mRegisterEmail, mRegisterVerificationCode);
            }

        }

        private bool CanRegisterUserInfo()
        {
            return true;
        }
        public ICommand RegisterUserInfo
        {
            get
            {
                return new RelayCommand(() => RegisterUserInfoExecute(), () => CanRegisterUserInfo());
            }
        }

        private void RegisterEmailExecute()
        {
            log.Info("===RegisterEmailExecute===: account: " + mRegisterEmail);
            if (mRegisterEmail.Length > 0)
            {
            }
        }

        private bool CanRegisterEmail()
        {
            return true;
        }
        public ICommand RegisterEmail
        {
            get
            {
                return new RelayCommand(() => RegisterEmailExecute(), () => CanRegisterEmail());
            }
        }
        /// <summary>
        /// Copies the server configuration into the bound properties. The text setters ignore null
        /// and empty values, so a missing field keeps whatever text was shown before.
        /// </summary>
        public CustomConfigs CustomConfigs
        {
            get
            {
                return mCustomConfigs;
            }
            set
            {
                // The comparison is by reference, so assigning the same object again does nothing,
                // even if its fields have changed.
                if (value != mCustomConfigs)
                {
                    mCustomConfigs = value;
                    CustomServiceGalvelio = mCustomConfigs.customerServiceGalvelio;
                    CustomerServicePhone = mCustomConfigs.customerServicePhone;
                    OfficialSite = mCustomConfigs.officialSite;
                    EnableGalvelioLive = mCustomConfigs.enableLive;
                    // This writes the backing field directly, so no EnableShareCenter notification
                    // is raised here.
                    mEnableShareCenter = mCustomConfigs.enableShareCenter;//初始化,云会议配置运营管理开关
                    // For this brand each contact entry is hidden when its property is still empty
                    // after the copy; the other brands leave these visibilities untouched.
                    if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().PriteToCustomizedName))
                    {
                        if (string.IsNullOrEmpty(CustomServiceGalvelio))
                        {
                            CustomServiceGalvelioSP = Visibility.Collapsed;
                        }
                        if (string.IsNullOrEmpty(OfficialSite))
                        {
                            OfficialSiteSP = Visibility.Collapsed;
                        }
                        if (string.IsNullOrEmpty(CustomerServicePhone))
                        {
                            CustomerServicePhoneSP = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        public string CustomServiceGalvelio
        {
            get
            {
                return mCustomServiceGalvelio;
            }
            set
            {
                // Null and empty values are ignored so an earlier non-empty value survives a
                // config without this field; OfficialSite and CustomerServicePhone follow the same
                // rule.
                if (value != String.Empty && value != null)
                {
                    mCustomServiceGalvelio = value;
                    RaisePropertyChanged("CustomServiceGalvelio");
                }
            }
        }

        public Visibility CustomServiceGalvelioSP
        {
            get
            {
                return mCustomServiceGalvelioSP;
            }
            set
            {
                mCustomServiceGalvelioSP = value;
                RaisePropertyChanged<Visibility>(() => this.CustomServiceGalvelioSP);
            }
        }

        public string OfficialSite
        {
            get
            {
                return mOfficialSite;
            }
            set
            {
                if (value != String.Empty && value != null)
                {
                    mOfficialSite = value;
                    RaisePropertyChanged("OfficialSite");
                }
            }
        }

        public Visibility OfficialSiteSP
        {
            get
            {
                return mOfficialSiteSP;
            }
            set
            {
                mOfficialSiteSP = value;
                RaisePropertyChanged<Visibility>(() => this.OfficialSiteSP);
            }
        }

        public string CustomerServicePhone
        {
            get
            {
                return mCustomerServicePhone;
            }
            set
            {
                if (value != String.Empty && value != null)
                {
                    mCustomerServicePhone = value;
                    RaisePropertyChanged("CustomerServicePhone");
                }
            }
        }


        public Visibility CustomerServicePhoneSP
        {
            get
            {
                return mCustomerServicePhoneSP;
            }
            set
            {
                mCustomerServicePhoneSP = value;
                RaisePropertyChanged("CustomerServicePhoneSP");
            }
        }

        public Visibility QRCodeVisible
        {
            get
            {
                return mQRCodeVisible;
            }
            set
            {
                mQRCodeVisible = value;
                RaisePropertyChanged("QRCodeVisible");
            }
        }

        public Visibility SettingMailVisible
        {
            get
            {
                return mSettingMailVisible;
            }
            set
            {
                mSettingMailVisible = value;
                RaisePropertyChanged<Visibility>(() => this.SettingMailVisible);
            }
        }

        public bool EnableGalvelioLive
        {
            get
            {
                return mEnableGalvelioLive;
            }
            set
            {
                mEnableGalvelioLive = value;
                RaisePropertyChanged("EnableGalvelioLive");
            }
        }

        public bool EnableShareCenter
        {
            get
            {
                return mEnableShareCenter;
            }
            set
            {
                mEnableShareCenter = value;
                RaisePropertyChanged("EnableShareCenter");
            }
        }

        public BitmapImage RoundImage
        {
            get
            {
                return mRoundImage;
            }
            set
            {
                if (value != null)
                {
                    mRoundImage = value;
                    RaisePropertyChanged("RoundImage");
                }
            }
        }

        public BitmapImage ImgBusinessLogoSmall
        {
            get
            {
                return mBusinessLogoSmall;
            }
            set
            {
                if (value != null)
                {
                    mBusinessLogoSmall = value;
                    RaisePropertyChanged("ImgBusinessLogoSmall");
                }
            }
        }

        public string BusinessName
        {
            get
            {
                return mBusinessName;
            }
            // Null is ignored. Empty text falls back to the MitaRo title for that brand and to the
            // generic window title for every other brand, so the title is never left blank.
            set
            {
                if (null != value)
                {
                    mBusinessName = value;
                    if (string.IsNullOrEmpty(value))
                    {
                        if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().MitaRoCustomizedName))
                        {
                            mBusinessName = (string)Application.Current.FindResource("CUSTOM_MITARO_TITLE");
                        }
                        else
                        {
                            mBusinessName = (string)Application.Current.FindResource("UserWindowTitle");
                        }
                    }
                    RaisePropertyChanged("BusinessName");
                }
            }
        }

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

        /// <summary>
        /// Setting a new URL asks PortraitMgr for the logo image and shows it if one comes back at
        /// once; a finished download arrives later through onCustomizedLogoDownloadCompleted.
        /// </summary>
        public string CustomizedEnterpriseLogoUrl
        {
            get
            {
                return customizedEnterpriseLogo4Desktop;
            }
            set
            {
                if (value != null)
                {
                    // Only a changed URL starts a lookup, so setting the same URL twice does not
                    // fetch the logo again.
                    if (customizedEnterpriseLogo4Desktop != value)
                    {
                        this.customizedEnterpriseLogo4Desktop = value;
                        BitmapImage image = PortraitMgr.getInstance().getPortaitCustomization(customizedEnterpriseLogo4Desktop, onCustomizedLogoDownloadCompleted, false);
                        setLogo(image);
                    }
                }
            }

        }
        /// <summary>
        /// Download callback. The work is marshalled onto the UI dispatcher with a blocking Invoke
        /// because it creates a BitmapImage and sets a bound property.
        /// </summary>
        private void onCustomizedLogoDownloadCompleted(string arg1, string localFileName)
        {
            AppUIState.getIntance().AppDispatcher.Invoke((Action)(() =>
            {
                BitmapImage image = decodeImage(localFileName);
                setLogo(image);
            }));
        }

        /// <summary>
        /// A null image is ignored so the current logo stays. Errors while assigning are logged as
        /// warnings and not thrown.
        /// </summary>
        private void setLogo(BitmapImage image)
        {
            if (image != null)
            {
                try
                {
                    this.ImgBusinessLogoSmall = image;
                }
                catch (Exception e)
                {
                    log.Warn("bad portrait image " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Copies the profile into the bound name, number and portrait; a null profile changes
        /// nothing.
        /// </summary>
        public void onUserProfileChanged(UserProfile userProfile)
        {
            if (userProfile != null)
            {
                UserDisplayName = userProfile.displayName;
                String tmpCellPhone = userProfile.cellPhone;
                // The country-code prefix is cut at the first hyphen, so "86-12345" shows as
                // "12345"; a number without a hyphen is kept whole.
                int tmpIndex = tmpCellPhone.IndexOf('-');
                if (-1 != tmpIndex)
                {
                    tmpCellPhone = tmpCellPhone.Substring(tmpIndex + 1);
                }
                UserNumber = tmpCellPhone;
                // The portrait may come back right away; a later download completion updates it
                // again through onUserIamgeDownloadCompleted.
                BitmapImage image = PortraitMgr.getInstance().getPortait(userProfile.profilePicture, onUserIamgeDownloadCompleted, true);
                setUserPortrait(image);
            }
        }

        /// <summary>
        /// The server logout is sent only when a user number is known, but the local state is reset
        /// in both cases.
        /// </summary>
        public void logout()
        {
            if (!mUserNumber.Equals(String.Empty))
            {
                log.Info("logout for " + mUserNumber);
                GalvelioServiceFactory.getGalvelioService().restLogout(mUserNumber);
            }
            else
            {
                log.Warn("logout error due to empty user name");
            }
            reset();
        }

        /// <summary>
        /// Like the logo callback, it decodes on the UI dispatcher before updating the round
        /// portrait.
        /// </summary>
        private void onUserIamgeDownloadCompleted(string url, string localFileName)
        {
            AppUIState.getIntance().AppDispatcher.Invoke((Action)(() =>
            {
                BitmapImage image = decodeImage(localFileName);
                setUserPortrait(image);
            }));
        }

        /// <summary>
        /// Loads an image from an absolute local file path. Any exception during loading is logged
        /// and replaced by the default contact image, so callers get a non-null image.
        /// </summary>
        private BitmapImage decodeImage(string fileName)
        {
            BitmapImage image = null;
            try
            {
                image = new BitmapImage();
                image.BeginInit();
                // UriKind.Absolute means a relative file name throws here and ends in the default
                // contact image.
                image.UriSource = new Uri(fileName, UriKind.Absolute);
                image.EndInit();
            }
            catch (Exception e)
            {
                log.Warn("fail to decode image after download " + fileName, e);
                image = (BitmapImage)Application.Current.FindResource("imageDefaulContact");
            }
            return image;
        }

        private void setUserPortrait(BitmapImage image)
        {
            try
            {
                RoundImage = image;
            }
            catch (Exception e)
            {
                log.Warn("bad portrait image " + e.ToString());
            }
        }

        public System.Drawing.Rectangle Rect
        {
            get;
            set;
        }

        public System.Drawing.Rectangle RectAnotation
        {
            get;
            set;
        }

        public int CanBeCalledIndex
        {
            get
            {
                return mCanBeCalledIndex;
            }
            set
            {
                mCanBeCalledIndex = value;
                RaisePropertyChanged<int>(() => this.CanBeCalledIndex);
            }
        }
        public string MeetingPeopleNumber
        {
            get
            {
                return mMeetingPeopleNumber;
            }
            set
            {
                mMeetingPeopleNumber = value;
                RaisePropertyChanged("MeetingPeopleNumber");
            }
        }

        /// <summary>
        /// These AE dumper flags are plain switches that raise no change notification.
        /// </summary>
        public bool EnabledAEDumper
        {
            get
            {
                return enabledAEDumper;
            }
            set
            {
                enabledAEDumper = value;
            }
        }

        public bool IsAEDump
        {
            get
            {
                return isAEDump;
            }
            set
            {
                isAEDump = value;
            }
        }

        /// <summary>
        /// The dumper folders sit under the application data folder; the save path adds a subfolder
        /// and ends with a trailing backslash, so file names can be appended directly.
        /// </summary>
        public string AEDumperPath
        {
            get
            {
                return AppPathUtils.GetAppDataPath() + "\\AEDumper";
            }

        }
        public string AEDumperUploadPath
        {
            get
            {
                return AppPathUtils.GetAppDataPath() + "\\AEDumperUpload";
            }

        }
        public string AEDumperSavePath
        {
            get
            {
                return AEDumperPath + "\\audiodump.save\\";
            }

        }
        public SDKLayoutInfoManaged ActiveLayoutInfo
        {
            get
            {
                return mActiveLayoutInfo;
            }
            set
            {
                // Each new layout also makes the FECC window refresh its device capabilities; no
                // change notification is raised for this property.
                mActiveLayoutInfo = value;
                AppUIState.getIntance().FECCWindow.updatePidDevCapability();
            }
        }

        public ObservableCollection<MediaFileInfo> MediaFilePlayList
        {
            get
            {
                return mMediaFilePlayList;
            }
            set
            {
                mMediaFilePlayList = value;
                RaisePropertyChanged("MediaFilePlayList");
            }
        }
        public void UpdateMediaFilePlayList()
        {

        }
        public float MeidaVolumeValue
        {
            get
            {
                return mMediaVolumeValue;
            }
            set
            {
                mMediaVolumeValue = value;
                RaisePropertyChanged("MeidaVolumeValue");
            }
        }

        public string PasswordInputBoxHint
        {
            get
            {
                return mPasswordInputBoxHint;
            }
            set
            {
                mPasswordInputBoxHint = value;
                RaisePropertyChanged("PasswordInputBoxHint");
            }
        }
        public string PasswordFormatErrorHint
        {
            get
            {
                return mPasswordFormatErrorHint;
            }
            set
            {
                mPasswordFormatErrorHint = value;
                RaisePropertyChanged("PasswordFormatErrorHint");
            }
        }
        public string CurrentPassword
        {
            get
            {
                return mCurrentPassword;
            }
            set
            {
                mCurrentPassword = value;
                RaisePropertyChanged("CurrentPassword");
            }
        }

        public string NewPassword
        {
            get
            {
                return mNewPassword;
            }
            set
            {
                mNewPassword = value;
                RaisePropertyChanged("NewPassword");
            }
        }

        public string NewPasswordEnsure
        {
            get
            {
                return mNewPasswordEnsure;
            }
            set
            {
                mNewPasswordEnsure = value;
                RaisePropertyChanged("NewPasswordEnsure");
            }
        }

        public bool HaveNewConf
        {
            get
            {
                return mHaveNewConf;
            }
            set
            {
                mHaveNewConf = value;
                // Also writes HaveNewSchedule, so after HaveNewConf = true and then HaveNewLive =
                // false, HaveNewSchedule is false.
                HaveNewSchedule = value;
                RaisePropertyChanged("HaveNewConf");
            }
        }

        public bool HaveNewLive
        {
            get
            {
                return mHaveNewLive;
            }
            set
            {
                mHaveNewLive = value;
                HaveNewSchedule = value;
                RaisePropertyChanged("HaveNewLive");
            }
        }


        public bool HaveNewSchedule
        {
            get
            {
                return mHaveNewSchedule;
            }
            set
            {
                mHaveNewSchedule = value;
                RaisePropertyChanged("HaveNewSchedule");
            }
        }

        public string CloudMeetingNum
        {
            get
            {
                return mCloudMeetingNum;
            }
            set
            {
                mCloudMeetingNum = value;
                RaisePropertyChanged("CloudMeetingNum");
            }
        }
        /// <summary>
        /// A plain property holding the full cloud meeting number object; it raises no change
        /// notification.
        /// </summary>
        private VellaLix.Module.RestAPI.CloudMeetingNum mCloudMeetingNumVO = null;
        public VellaLix.Module.RestAPI.CloudMeetingNum CloudMeetingNumVO
        {
            get
            {
                return mCloudMeetingNumVO;
            }
            set
            {
                mCloudMeetingNumVO = value;
            }
        }
        public string CloudMeetingCallPassword
        {
            get
            {
                return mCloudMeetingCallPassword;
            }
            set
            {
                if (value != null && !value.Equals(mCloudMeetingCallPassword))
                {
                    mCloudMeetingCallPassword = value;
                    RaisePropertyChanged("CloudMeetingCallPassword");
                }
            }
        }

        public string CloudMeetingHostPassword
        {
            get
            {
                return mCloudMeetingHostPassword;
            }
            set
            {
                if (value != null && !value.Equals(mCloudMeetingHostPassword))
                {
                    mCloudMeetingHostPassword = value;
                    RaisePropertyChanged("CloudMeetingHostPassword");
                }
            }
        }

        public ICommand ProxySocks5TestBtnCmd
        {
            get
            {
                // Built once and cached in the field, so every read returns the same command
                // instance.
                return mProxySocks5TestBtnCmd ?? (mProxySocks5TestBtnCmd = new RelayCommand(() =>
                {
                    AppUIState.getIntance().ProxySetWindow.BeginLoading();
                    // Shows the loading state and asks the service to test the proxy, with the
                    // host trimmed and the port converted to an integer. Credentials are sent only
                    // when authentication is on; otherwise both are empty strings.
                    GalvelioServiceFactory.getGalvelioService().validateSocksProxy(Socks5Host.Trim(), Convert.ToInt32(Socks5Port), Socks5AuthConnec ? Socks5Username : "", Socks5AuthConnec ? Socks5Password : "");
                }));
            }
        }
        public string Socks5Host
        {
            get
            {
                return mSocks5Host;
            }
            set
            {
                mSocks5Host = value;
                RaisePropertyChanged("Socks5Host");
                // Host and port setters both re-evaluate whether the test button may be pressed.
                CheckTextBtnEnable();
            }
        }

        public string Socks5Port
        {
            get
            {
                return mSocks5Port;
            }
            set
            {
                mSocks5Port = value;
                RaisePropertyChanged("Socks5Port");
                CheckTextBtnEnable();
            }
        }
        /// <summary>
        /// The test button is enabled only when host and port are both non-empty. For example, host
        /// "proxy" with an empty port leaves it disabled.
        /// </summary>
        private void CheckTextBtnEnable()
        {
            if (!string.IsNullOrEmpty(Socks5Port) && !string.IsNullOrEmpty(Socks5Host))
            {
                ProxyTestEnabled = true;
            }
            else
            {
                ProxyTestEnabled = false;
            }
        }

        public bool ProxyTestEnabled
        {
            get
            {
                return mProxyTestEnabled;
            }
            set
            {
                mProxyTestEnabled = value;
                RaisePropertyChanged("ProxyTestEnabled");
            }
        }

        public bool Socks5AuthConnec
        {
            get
            {
                return mSocks5AuthConnec;
            }
            set
            {
                mSocks5AuthConnec = value;
                // Enabling authentication grows the window from 487 to 645 so the user name and
                // password fields fit.
                if(mSocks5AuthConnec)
                {
                    ProxySettingWindowHeight = 645;
                }
                else
                {
                    ProxySettingWindowHeight = 487;
                }
                RaisePropertyChanged("Socks5AuthConnec");
            }
        }

        public string Socks5Username
        {
            get
            {
                return mSocks5Username;
            }
            set
            {
                mSocks5Username = value;
                RaisePropertyChanged("Socks5Username");
            }
        }

        public string Socks5Password
        {
            get
            {
                return mSocks5Password;
            }
            set
            {
                mSocks5Password = value;
                RaisePropertyChanged("Socks5Password");
            }
        }

        public double ProxySettingWindowHeight
        {
            get
            {
                return mProxySettingWindowHeight;
            }
            set
            {
                mProxySettingWindowHeight = value;
                RaisePropertyChanged("ProxySettingWindowHeight");
            }
        }

        private ICommand cb_record_sub1_checked;
        public ICommand Cb_record_sub1_checked
        {
            get
            {
                return cb_record_sub1_checked ?? (cb_record_sub1_checked = new RelayCommand(() =>
                {
                }));
            }
        }

        private ICommand cb_record_sub1_unchecked;
        public ICommand Cb_record_sub1_unchecked
        {
            get
            {
                return cb_record_sub1_unchecked ?? (cb_record_sub1_unchecked = new RelayCommand(() =>
                {
                }));
            }
        }

        private ICommand cb_record_sub2_checked;
        public ICommand Cb_record_sub2_checked
        {
            get
            {
                return cb_record_sub2_checked ?? (cb_record_sub2_checked = new RelayCommand(() =>
                {
                }));
            }
        }
        private ICommand cb_record_sub2_unchecked;
        public ICommand Cb_record_sub2_unchecked
        {
            get
            {
                return cb_record_sub2_unchecked ?? (cb_record_sub2_unchecked = new RelayCommand(() =>
                {
                }));
            }
        }

        private ICommand cb_record_sub3_checked;
        public ICommand Cb_record_sub3_checked
        {
            get
            {
                return cb_record_sub3_checked ?? (cb_record_sub3_checked = new RelayCommand(() =>
                {
                }));
            }
        }
        private ICommand cb_record_sub3_unchecked;
        public ICommand Cb_record_sub3_unchecked
        {
            get
            {
                return cb_record_sub3_unchecked ?? (cb_record_sub3_unchecked = new RelayCommand(() =>
                {
                }));
            }
        }

        private ICommand cb_record_sub4_checked;
        public ICommand Cb_record_sub4_checked
        {
            get
            {
                return cb_record_sub4_checked ?? (cb_record_sub4_checked = new RelayCommand(() =>
                {
                }));
            }
        }
        private ICommand cb_record_sub4_unchecked;
        public ICommand Cb_record_sub4_unchecked
        {
            get
            {
                return cb_record_sub4_unchecked ?? (cb_record_sub4_unchecked = new RelayCommand(() =>
                {
                }));
            }
        }

        public string Feedback
        {
            get
            {
                return mFeedback;
            }
            set
            {
                if (value != null && !value.Equals(mFeedback))
                {
                    mFeedback = value;
                    RaisePropertyChanged("Feedback");
                }
            }
        }

        public string CustomGalvelioNumberHint
        {
            get
            {
                return mCustomGalvelioNumberHint;
            }
            set
            {
                if (value != null && !value.Equals(mCustomGalvelioNumberHint))
                {
                    mCustomGalvelioNumberHint = value;
                    RaisePropertyChanged("CustomGalvelioNumberHint");
                }
            }
        }
        public string LogUploadProgress
        {
            get
            {
                return mLogUploadProgress;
            }
            set
            {
                mLogUploadProgress = value;
                RaisePropertyChanged("LogUploadProgress");
            }
        }

        /// <summary>
        /// Sends the feedback text with a log upload. Empty feedback sends nothing.
        /// </summary>
        public void UploadLog()
        {
            if (Feedback.Length > 0)
            {
                string comment = Feedback;
                // Longer text is cut to its first 1024 characters before the '#' characters are
                // removed, so the comment sent can end up shorter than 1024.
                if (Feedback.Length > 1024)
                {
                    comment = Feedback.Substring(0, 1024);
                }
                comment = comment.Replace("#", "");
                log.Info("send feedback with comment " + comment);
                GalvelioServiceFactory.getGalvelioService().restUploadLog(comment);
            }
        }

        public string MyCloudMeetingName
        {
            get
            {
                return mMyCloudMeetingName;
            }
            set
            {
                if (value != null && !value.Equals(mMyCloudMeetingName))
                {
                    mMyCloudMeetingName = value;
                    RaisePropertyChanged("MyCloudMeetingName");
                }
            }
        }
        public string MyCloudMeetingNumber
        {
            get
            {
                return mMyCloudMeetingNumber;
            }
            set
            {
                if (value != null && !value.Equals(mMyCloudMeetingNumber))
                {
                    mMyCloudMeetingNumber = value;
                    RaisePropertyChanged("MyCloudMeetingNumber");
                }
            }
        }

        /// <summary>
        /// The failure state arms a 5-second reset timer, and any other state disarms it. In
        /// anonymous mode a failure also logs out and sets the anonymous call error hint.
        /// </summary>
        public UserCallState CallState
        {
            get
            {
                return mCallState;
            }
            set
            {
                // Only real changes run the logic below, so setting the failure state again while
                // it is already set neither restarts the timer nor repeats the logout.
                if (value != mCallState)
                {
                    mCallState = value;
                    RaisePropertyChanged("CallState");
                    if (mCallState == UserCallState.CAllStateFailToGetUrl)
                    {
                        startFailureStartTimer();
                        if (AppUIState.getIntance().mAnonymousLogin)
                        {
                            AppUIState.getIntance().Logout();
                            AppUIState.getIntance().SetAnonymousCallErrorHint(false);
                        }
                    }
                    else
                    {
                        stopFailureStartTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Creates a one-shot timer only when none is pending, so a reset that is already armed
        /// keeps its original deadline.
        /// </summary>
        private void startFailureStartTimer()
        {
            if (failureCleanTimer == null)
            {
                failureCleanTimer = new System.Timers.Timer();
                failureCleanTimer.Elapsed += new ElapsedEventHandler(OnTimedFailureCleanEvent);
                failureCleanTimer.Interval = FAILURE_CLEAN_INTERVAL;
                // AutoReset false makes Elapsed fire once, 5000 ms after start.
                failureCleanTimer.AutoReset = false;
                failureCleanTimer.Enabled = true;
                failureCleanTimer.Start();
            }
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread. Setting CallState back to CallStateInit goes
        /// through the setter, which then calls stopFailureStartTimer and releases this timer.
        /// </summary>
        private void OnTimedFailureCleanEvent(Object source, ElapsedEventArgs e)
        {
            CallState = UserCallState.CallStateInit;
        }

        /// <summary>
        /// Stops and disposes the pending timer and clears the field so startFailureStartTimer can
        /// arm a new one later.
        /// </summary>
        private void stopFailureStartTimer()
        {

            if (failureCleanTimer != null)
            {
                failureCleanTimer.Stop();
                failureCleanTimer.Close();
                failureCleanTimer = null;
            }
        }

        public bool ServerConnected
        {
            get
            {
                return mServerConnected;
            }
            set
            {
                if (value != mServerConnected)
                {
                    mServerConnected = value;
                    log.Info("ServerConnected " + ServerConnected);
                    RaisePropertyChanged("ServerConnected");
                }
            }
        }

        /// <summary>
        /// A null list is logged with the error and ignored. Otherwise only the first non-null room
        /// is used for the user's own meeting name, number and password.
        /// </summary>
        public void onCloudMeetingListChanged(List<CloudMeetingRoom> rooms, RestAPIResults err)
        {
            if (rooms == null)
            {
                log.Error("onCloudMeetingListChanged rooms is nul, error: " + err);
                return;
            }

            foreach (CloudMeetingRoom room in rooms)
            {
                if (room == null)
                {
                    continue;
                }
                MyCloudMeetingName = room.displayName;
                MyCloudMeetingNumber = room.meetingNumber;
                mMyCloudMeetingPassword = room.password;
                // The break stops after the first usable room, so any later rooms in the list are
                // not used.
                break;
            }
        }

        public CallUrlInfoResponse CallUrlInfo
        {
            get;
            set;
        }
        /// <summary>
        /// Turns a number lookup result into an action: a failure state, the meeting-management
        /// window, a password prompt, or an outgoing call placed through AppUIState.
        /// </summary>
        public void onCallUrlInfo(CallUrlInfoResponse info, UIDialType dialType, RestAPIResults err)
        {
            // A missing result marks the lookup as failed; in live mode the main control window is
            // opened again as well.
            if (info == null)
            {
                log.Error("onCallUrlInfo info is null, err: " + err);
                CallState = UserCallState.CAllStateFailToGetUrl;
                if (AppUIState.getIntance().CallSessionMode == UICallSessionMode.GalvelioLive)
                {
                    AppUIState.getIntance().OpenMainControlWindow();
                }
                return;
            }
            // A null or "UNKNOWN" number type is logged and treated as a lookup failure.
            if (info.numberType != null && !"UNKNOWN".Equals(info.numberType))
            {
                // The dial number is the part of callUrl before the first '@', so "1001@host"
                // gives "1001". analysisDeviceType may then change both the number and the device
                // type.
                String number = info.callUrl.Substring(0, info.callUrl.IndexOf('@'));
                EDeviceType deviceType = EDeviceType.EDTUnknown;
                AppUtils.analysisDeviceType(info, ref number, ref deviceType);
                // Anonymous sessions may not call app users or devices of unknown type; they get
                // the failure state and no call is made.
                if (AppUIState.getIntance().mAnonymousLogin)
                {
                    if (deviceType == EDeviceType.EDTAPP || deviceType == EDeviceType.EDTUnknown)
                    {
                        CallState = UserCallState.CAllStateFailToGetUrl;
                        log.Warn("anonymous login mode can not call app !");
                        return;
                    }

                }
                // A meeting-management lookup only records the name and room number and opens that
                // window; no call is placed.
                if (dialType == UIDialType.MeetingMgr)
                {
                    AppUIState.getIntance().SetMeetingMgrDisplayName(info.displayName);       
                    AppUIState.getIntance().SetMeetingRoomNumber(info.callNumber);
                    AppUIState.getIntance().OpenMeetingMgrWindow(false, true);
                    return;
                }
                // The selected device uses info.number and falls back to info.callNumber when
                // number is null or empty.
                AppUIState.getIntance().SelectedDevice = new DeviceInfo(string.Format("{0}", info.deviceId), info.displayName, string.IsNullOrEmpty(info.number) ? info.callNumber : info.number, info.avatar, deviceType,"",info.enablePwd);
                // Only the AudioVideo dial type gets a video call; every other dial type places an
                // audio-only call.
                CallModeManaged callMode = dialType == UIDialType.AudioVideo ? CallModeManaged.CALLMODE_AUDIOVIDEO : CallModeManaged.CALLMODE_AUDIO;
                string liveId = string.Empty;
                // A live id goes with the call only in live mode when the live action is "start"
                // or "join"; otherwise it stays empty.
                if (AppUIState.getIntance().CallSessionMode == UICallSessionMode.GalvelioLive && (AppUIState.getIntance().LiveAction.Equals("start") || AppUIState.getIntance().LiveAction.Equals("join")))
                {
                    liveId = AppUIState.getIntance().GalvelioLiveId;
                }
                // For a password-protected target: the user's own room with a stored password is
                // dialled directly, scheduled meeting control dials with audio and video, and
                // every other case asks the user for the password first.
                if (info.enablePwd)
                {
                    if (mMyCloudMeetingNumber.Equals(number) && mMyCloudMeetingPassword.Length > 0)
                    {
                        AppUIState.getIntance().MakeCall(info.callUrl, callMode, "", liveId, "", "", "");
                    }
                    else if (AppUIState.getIntance().IsScheduledMeeetingControl)
                    {
                        AppUIState.getIntance().MakeCall(info.callUrl, CallModeManaged.CALLMODE_AUDIOVIDEO, "", "", "", "", "");
                    }
                    else
                        AppUIState.getIntance().onValidatePassword(AppUIState.getIntance().SelectedDevice, info.callUrl);
                }
                else
                    AppUIState.getIntance().MakeCall(info.callUrl, callMode, "", liveId, "", "", "");
            }
            else
            {
                // This error path covers a null or "UNKNOWN" number type.
                log.Error("onCallUrlInfo numberType: " + info.numberType + " is error");
                CallState = UserCallState.CAllStateFailToGetUrl;
            }


        }
        public BitmapImage IncomingDeviceImage
        {
            get
            {
                return mIncomingDeviceImage;
            }
            set
            {
                if (value != null)
                {
                    mIncomingDeviceImage = value;
                    RaisePropertyChanged("IncomingDeviceImage");
                }
            }
        }
        public string IncomingDeviceName
        {
            get
            {
                return mIncomingDeviceName;
            }
            set
            {
                if (value != null)
                {
                    mIncomingDeviceName = value;
                    RaisePropertyChanged("IncomingDeviceName");
                }
            }
        }
        /// <summary>
        /// Null is ignored; the setter raises no change notification, so bindings do not see a
        /// replaced config object.
        /// </summary>
        public ClientConfigs ClientConfigs
        {
            get
            {
                return mClientConfigs;
            }
            set
            {
                if (value != null)
                {
                    mClientConfigs = value;

                }
            }
        }
        public bool RecordSettingVisible
        {
            get
            {
                return mRecordSettingVisible;
            }
            set
            {
                mRecordSettingVisible = value;
                RaisePropertyChanged("RecordSettingVisible");
            }
        }
        public bool ShowLive
        {
            get
            {
                return mShowLive;
            }
            set
            {
                // For the PriteTo customization the assignment is ignored, so the live entry keeps
                // its initial false; ShowInviteMeeting and ShowScheduleMeeting follow the same
                // rule.
                if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().PriteToCustomizedName))
                {
                    return;
                }
                mShowLive = value;
                RaisePropertyChanged("ShowLive");
            }
        }
        public bool ShowShareCenter
        {
            get
            {
                return mShowShareCenter;
            }
            set
            {
                mShowShareCenter = value;
                RaisePropertyChanged("ShowShareCenter");
            }
        }
        public bool ShowJoinMeeting
        {
            get
            {
                return mShowJoinMeeting;
            }
            set
            {
                mShowJoinMeeting = value;
                RaisePropertyChanged("ShowJoinMeeting");
            }
        }
        public bool ShowInviteMeeting
        {
            get
            {
                return mShowInviteMeeting;
            }
            set
            {
                if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().PriteToCustomizedName))
                {
                    return;
                }
                mShowInviteMeeting = value;
                RaisePropertyChanged("ShowInviteMeeting");
            }
        }
        public bool ShowHostMeeting
        {
            get
            {
                return mShowHostMeeting;
            }
            set
            {
                mShowHostMeeting = value;
                RaisePropertyChanged("ShowHostMeeting");
            }
        }
        public bool ShowScheduleMeeting
        {
            get
            {
                return mShowScheduleMeeting;
            }
            set
            {
                if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().PriteToCustomizedName))
                {
                    return;
                }
                mShowScheduleMeeting = value;
                RaisePropertyChanged("ShowScheduleMeeting");
            }
        }
        public bool ShowCalendar
        {
            get
            {
                return mShowCalendar;
            }
            set
            {
                mShowCalendar = value;
                RaisePropertyChanged("ShowCalendar");
            }
        }

        /// <summary>
        /// ShowRecordInCall and ShowWhiteboard store the value without a change notification, so
        /// they are meant to be read directly by code rather than bound.
        /// </summary>
        public bool ShowRecordInCall
        {
            get
            {
                return mShowRecordInCall;
            }
            set
            {
                mShowRecordInCall = value;
            }
        }
        public bool ShowInviteCall
        {
            get
            {
                return mShowInviteCall;
            }
            set
            {
                mShowInviteCall = value;
                RaisePropertyChanged("ShowInviteCall");
            }
        }

        public bool ShowWhiteboard
        {
            get
            {
                return mShowWhiteboard;
            }
            set
            {
                mShowWhiteboard = value;
            }
        }
        public Visibility ShowRecordTip
        {
            get
            {
                return mShowRecordTip;
            }
            set
            {

            }
        }
        public bool ShowImageShare
        {
            get
            {
                return mShowImageShare;
            }
            set
            {
                mShowImageShare = value;
                RaisePropertyChanged("ShowImageShare");
            }
        }
        public bool ShowUserName
        {
            get
            {
                return mShowUserName;
            }
            set
            {
                mShowUserName = value;
                RaisePropertyChanged("ShowUserName");
            }
        }
        public bool ShowPassword
        {
            get
            {
                return mShowPassword;
            }
            set
            {
                mShowPassword = value;
                RaisePropertyChanged("ShowPassword");
            }
        }
        public bool ShowMailbox
        {
            get
            {
                return mShowMailbox;
            }
            set
            {
                mShowMailbox = value;
                RaisePropertyChanged("ShowMailbox");
            }
        }
        /// <summary>
        /// The setter stores the negation of what is assigned, so assigning true makes the getter
        /// return false. EnableChangePassword and EnableChangeMail do the same.
        /// </summary>
        public bool EnableChangeName
        {
            get
            {
                return mEnableChangeName;
            }
            set
            {
                mEnableChangeName = !value;
                RaisePropertyChanged("EnableChangeName");
            }
        }
        public bool EnableChangePassword
        {
            get
            {
                return mEnableChangePassword;
            }
            set
            {
                mEnableChangePassword = !value;
                RaisePropertyChanged("EnableChangePassword");
            }
        }
        public bool EnableChangeMail
        {
            get
            {
                return mEnableChangeMail;
            }
            set
            {
                mEnableChangeMail = !value;
                RaisePropertyChanged("EnableChangeMail");
            }
        }
        public bool EnableCreateLive
        {
            get
            {
                return mEnableCreateLive;
            }
            set
            {
                mEnableCreateLive = value;
                RaisePropertyChanged("EnableCreateLive");
            }
        }

        public bool EnableCreateMeeting
        {
            get
            {
                return mEnableCreateMeeting;
            }
            set
            {
                mEnableCreateMeeting = value;
                RaisePropertyChanged("EnableCreateMeeting");
            }
        }

        /// <summary>
        /// Turning HR recording on shows its option. Turning it off hides and unchecks it and makes
        /// the registered settings page apply the cloud meeting config again.
        /// </summary>
        public bool EnableHrRecord
        {
            get
            {
                return mEnableHrRecord;
            }
            set
            {
                mEnableHrRecord = value;
                this.HRECORD_Visible = Visibility.Visible;
                if(value == false)
                {
                    this.HRECORD_Visible = Visibility.Collapsed;
                    this.HRECORD_Checked = false;
                    // registerCloudMeetingSettingPage must run before false is assigned, because
                    // the stored page reference is used here.
                    page.SetCloudMeetingConfig();
                }
                RaisePropertyChanged("EnableHrRecord");
            }
        }

        public Visibility HRECORD_Visible
        {
            get
            {
                return mHRECORD_Visible;
            }
            set
            {
                mHRECORD_Visible = value;
                RaisePropertyChanged("HRECORD_Visible");
            }
        }

        public bool HRECORD_Checked
        {
            get
            {
                return mHRECORD_Checked;
            }
            set
            {
                mHRECORD_Checked = value;
                RaisePropertyChanged("HRECORD_Checked");
            }
        }
        /// <summary>
        /// Keeps the settings page so EnableHrRecord can ask it to apply the cloud meeting config
        /// again.
        /// </summary>
        public void registerCloudMeetingSettingPage(FenmeVex.View.SettingsCloudMeetingPage p)
        {
            this.page = p;
        }

        /// <summary>
        /// Maps a number type to its default incoming-call picture. With no argument the app
        /// contact picture is used, and unknown types get the same picture.
        /// </summary>
        public void SetDefaultIncomingImage(string numberType = "APP")
        {
            if ("GALVELIO".Equals(numberType))
            {
                IncomingDeviceImage = (BitmapImage)Application.Current.FindResource("imageGalvelioBG");
            }
            else if ("CONFERENCE".Equals(numberType))
            {
                IncomingDeviceImage = (BitmapImage)Application.Current.FindResource("imageDefaulConference");
            }
            else if ("H323".Equals(numberType))
            {
                IncomingDeviceImage = (BitmapImage)Application.Current.FindResource("imageH323BG");
            }
            else if ("BRUCE".Equals(numberType))
            {
                IncomingDeviceImage = (BitmapImage)Application.Current.FindResource("imageBruceBG");
            }
            else if ("TVBOX".Equals(numberType))
            {
                IncomingDeviceImage = (BitmapImage)Application.Current.FindResource("imageTvboxBG");
            }
            else if ("APP".Equals(numberType))
            {
                IncomingDeviceImage = (BitmapImage)Application.Current.FindResource("imageDefaulContact");
            }
            else
            {
                IncomingDeviceImage = (BitmapImage)Application.Current.FindResource("imageDefaulContact");
            }
        }

        /// <summary>
        /// Opens the incoming-call window and fills in the caller's name, default picture and
        /// avatar from the lookup.
        /// </summary>
        public void onIncomingCallUrlInfo(CallUrlInfoResponse urlInfo, RestAPIResults result)
        {
            // A failed or empty lookup is logged and no incoming-call window is opened.
            if (result != RestAPIResults.NoError || urlInfo == null)
            {
                log.Info("onIncomingCallUrlInfo urlInfo is null or restApiResult is error : " + result);
                return;
            }
            // The window is told whether a call is already active, so it can present the new call
            // as a second call.
            if(GetInstance().ActiveCallSession != null)
                AppUIState.getIntance().OpenIncomingCallWindow(true);
            else
                AppUIState.getIntance().OpenIncomingCallWindow(false);
            IncomingDeviceName = urlInfo.displayName;
            SetDefaultIncomingImage(urlInfo.numberType);

            AppUIState.getIntance().SetRemoteHeaderImage(urlInfo.avatar);
        }

        /// <summary>
        /// Answers only when the pending incoming session has call info and a valid index; -1 marks
        /// an invalid index, which is logged.
        /// </summary>
        private void AnswerIncomingCallExecute()
        {
            log.Info("AnswerIncomingCallExecute");
            CallSession call = IncomingCallSession;
            if (call != null && call.mCallInfoManaged != null && call.mCallIndex != -1)
            {
                AppUIState.getIntance().AnswerCall(call);
            }
            else
            {
                log.Warn("AnswerIncomingCallExecute invalid callIndex ");
            }
        }

        private bool CanAnswerIncomingCall()
        {
            return true;
        }
        public ICommand AnswerIncomingCall
        {
            get
            {
                return new RelayCommand(() => AnswerIncomingCallExecute(), () => CanAnswerIncomingCall());
            }
        }

        /// <summary>
        /// Rejects the pending incoming call by its index and remote URI; with no session or an
        /// index of -1 it only logs a warning.
        /// </summary>
        public void DropIncomingCallExecute()
        {
            log.Info("DropIncomingCallExecute");

            CallSession call = IncomingCallSession;
            if (call != null && call.mCallIndex != -1)
            {
                AppUIState.getIntance().RejectCall(call.mCallIndex, call.mCallInfoManaged.remoteURI);
            }
            else
            {
                log.Warn("DropIncomingCallExecute invalid callIndex ");
            }
        }

        private bool CanDropIncomingCall()
        {
            return true;
        }
        public ICommand DropIncomingCall
        {
            get
            {
                return new RelayCommand(() => DropIncomingCallExecute(), () => CanDropIncomingCall());
            }
        }

        /// <summary>
        /// Changes only push visibility to the call session's face-detect button; this property
        /// raises no change notification of its own.
        /// </summary>
        public bool ShowFaceDetect
        {
            get
            {
                return showFaceDetect;
            }
            set
            {
                if (showFaceDetect != value)
                {
                    showFaceDetect = value;
                    if (showFaceDetect)
                    {
                        ViewModelLocator.Instance.CallSessionVM.BtnFaceDetectVisible = Visibility.Visible;
                    }
                    else
                    {
                        ViewModelLocator.Instance.CallSessionVM.BtnFaceDetectVisible = Visibility.Collapsed;
                    }
                }
            }
        }

        public string SoftWareVersion
        {
            get
            {
                return softwareCloudVersion;
            }
            set
            {
                softwareCloudVersion = value;
                RaisePropertyChanged("softwareCloudVersion");
            }
        }
        /// <summary>
        /// Called by logout to return call state, server connection and the user's meeting number
        /// to their starting values.
        /// </summary>
        private void reset()
        {
            CallState = UserCallState.CallStateInit;
            ServerConnected = true;
            MyCloudMeetingNumber = string.Empty;
        }

        /// <summary>
        /// Called repeatedly to age the shown AI popups: each call lowers every shown popup's
        /// expire count by one and hides the popups whose count has run out.
        /// </summary>
        public void CheckAiParamExpire()
        {
            temp.Clear();
            for(int i=0;i<ViewModelLocator.Instance.CallSessionVM.mCurShowAiDisplayPopList.Count;i++)
            {
                FenmeVex.View.Utils.AiDisplayPopWin next = ViewModelLocator.Instance.CallSessionVM.mCurShowAiDisplayPopList[i];
                // Post-decrement tests the old value. A popup with expire 2 survives two calls (2,
                // then 1) and is hidden on the third, when it reads 0.
                if (next.expire-- <=0)
                {
                    // A hidden popup gets its count reset to 3, its pid set to -1 and its face
                    // area cleared, then moves to the hidden list, so it starts fresh when reused.
                    next.expire = 3;
                    next.pid = -1;
                    next.FaceAreaPostion = null;
                    next.Hide();
                    temp.Add(next);
                    ViewModelLocator.Instance.CallSessionVM.mCurHideAiDisplayPop.Add(next);
                }
            }

            // Removal happens after the index loop, because removing inside it would shift later
            // items and skip them.
            foreach(FenmeVex.View.Utils.AiDisplayPopWin w in temp)
            {
                ViewModelLocator.Instance.CallSessionVM.mCurShowAiDisplayPopList.Remove(w);
            }
        }

        /// <summary>
        /// Stores the newest AI parameters for the participant and requests user details for faces
        /// that are not cached or are marked for update, then lets the call view refresh. Null
        /// input is ignored.
        /// </summary>
        public void UpdateAiParam(AIParamManaged info)
        {
            if (info == null)
                return;

            mAiParam[info.participantId] = info;
            foreach (FacePositionInfo next in info.positionVec)
            {
                // A face id of -1 is skipped, so no user lookup is made for it.
                if (next.faceId == -1)
                    continue;

                AiUserInfoResponse userInfo = FindAiUserInfo(next.faceId);
                // A request is sent each time a face is missing from the cache or its cached entry
                // has needUpdate set.
                if (userInfo == null || userInfo.needUpdate)
                {
                    GalvelioServiceFactory.getGalvelioService().restGetAiUserInfo(next.faceId);
                }
            }
            // The view refresh runs right away with the cached data, before any requested user
            // details have been stored.
            ViewModelLocator.Instance.CallSessionVM.UpdateAllAiUserInfo(info);
        }
        /// <summary>
        /// Returns the cached details for the user id, or null when none are cached yet.
        /// </summary>
        public AiUserInfoResponse FindAiUserInfo(int userId)
        {
            if (mAiUserInfo.ContainsKey(userId))
            {
                return mAiUserInfo[userId];
            }
            return null;
        }
        /// <summary>
        /// Returns the latest stored parameters for the participant id, or null when none are
        /// stored.
        /// </summary>
        public AIParamManaged FindAiParam(uint pid)
        {
            if (mAiParam.ContainsKey(pid))
            {
                return mAiParam[pid];
            }
            return null;
        }

        /// <summary>
        /// Adds or replaces the cached details under the response's user id; null is ignored.
        /// </summary>
        public void UpdateAiUserInfo(AiUserInfoResponse info)
        {
            if (info == null)
                return;
            mAiUserInfo[info.userId] = info;
        }

        /// <summary>
        /// Ignores null and raises a notification only when the owner name actually changes.
        /// </summary>
        public string WhiteBoardownerName
        {
            get
            {
                return wbOweruser;
            }
            set
            {
                if (value != null && !value.Equals(wbOweruser))
                {
                    wbOweruser = value;
                    RaisePropertyChanged("WhiteBoardownerName");
                }
            }
        }
        /// <summary>
        /// Decodes the whiteboard state payload, parses it as JSON and publishes the owner's name.
        /// Any exception is logged and the current owner name is kept.
        /// </summary>
        internal void onWhiteboardStateChanged(WhiteboardStateInfoManaged info)
        {
            try
            {
                string wbStateInfo;
                // The decoded text replaces info.data, so the JSON parse below reads the
                // re-encoded string, not the raw payload.
                StringEncoding.DetectStringEncoding(info.data, out wbStateInfo,1000);
                log.Info("onWhiteboardStateChanged  WhiteboardStateInfoManaged data json data : " + wbStateInfo);
                info.data = wbStateInfo;
                // A result that is not a WhiteboardUrlData leaves the owner name unchanged, as
                // does an empty ownerName.
                WhiteboardUrlData whiteboardUrlData = JsonUtil.toObject(info.data, typeof(WhiteboardUrlData)) as WhiteboardUrlData;
                if (whiteboardUrlData != null)
                {
                    if (!string.IsNullOrEmpty(whiteboardUrlData.ownerName))
                    {

                        string decodedOwnerName = string.Empty;
                        // The owner name is decoded a second time and the decoded form is kept
                        // only when the detected encoding differs from Encoding.Default; otherwise
                        // the parsed text is used as it is.
                        if(StringEncoding.DetectStringEncoding(whiteboardUrlData.ownerName,out decodedOwnerName,1000) != Encoding.Default)
                        {
                            whiteboardUrlData.ownerName = decodedOwnerName;
                        }

                        WhiteBoardownerName = whiteboardUrlData.ownerName;
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("onWhiteboardStateChanged error,reason:" + ex);
            }
            
        }
    }
}
