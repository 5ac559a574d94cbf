/*
 * Runs the login window: it holds the typed credentials and the recent-user history, starts a REST
 * login through the service from GalvelioServiceFactory, and turns the returned code into a
 * LoginState plus an error dialog or error text. History arrives from the database through
 * onGetLoginUserListResult, which sorts it newest first, caps it and removes duplicates.
 * CurrentUsersInfo then copies the chosen entry into UserName, Password, StorePassword and
 * AutoLogin. restLogin's outcome is handled only in onLoginResult, which this class never calls
 * itself; success moves the user to the head of the list and writes it back. The same object also
 * drives registration and password reset: country code plus cellphone forms the account, a
 * verification code is requested and checked, and a 60-second countdown gates resending.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using log4net;
using FenmeVex.View;
using FenmeVex.View.Utils;
using VellaLix.Module.RestAPI;
using VellaLix.Service;
using VellaLix.Service.Types;
using VellaLix.Utils.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using UICommons.Model;

namespace FenmeVex.ViewModel
{
    /// <summary>
    /// Extends MVVM Light's ViewModelBase so every setter can raise PropertyChanged by property
    /// name for the XAML bindings.
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        /// <summary>
        /// The logger is named by the class's short type name, not the full namespace-qualified
        /// name.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(LoginViewModel).Name);

        /// <summary>
        /// Static, so it is shared by every instance; it is overwritten on every read of
        /// AnonymousName.
        /// </summary>
        private static string mDisplayName=string.Empty;
        /// <summary>
        /// Milliseconds before an E_LOGIN_FAIL_UNKNOWN state is put back to E_LOGIN_INIT by the
        /// one-shot timer.
        /// </summary>
        private const int FAILURE_CLEAN_INTERVAL = 5000;       
        /// <summary>
        /// History entries beyond this many (newest first) are deleted from the database when the
        /// list is loaded.
        /// </summary>
        private const int MAX_USER_HISTORY_COUNT = 32;
        private RelayCommand<MouseEventArgs> titleBar_MouseMove;
        public RelayCommand<MouseEventArgs> TitleBar_MouseMove
        {
            get
            {
                // The command is built on first access and cached in the field, so bindings get
                // the same instance each time.
                return titleBar_MouseMove
                    ?? (titleBar_MouseMove = new RelayCommand<MouseEventArgs>(
                    e => {
                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                        }
                    }));
            }
        }

        /// <summary>
        /// Matches ids shaped "+digits-digits" with optional outer whitespace; group 2 is the part
        /// after the dash, so " +1-5551234 " yields "5551234". Used to fold such ids into plain
        /// numbers when history is loaded.
        /// </summary>
        private Regex userNameRex = new Regex(@"^\s*(\+\d+)\-(\d+)\s*$");
        private string validCodeText = string.Empty;
        private string userName = string.Empty;
        /// <summary>
        /// Public field, but the AnonymousName getter replaces it on every read, so writing it
        /// directly has no lasting effect.
        /// </summary>
        public string mAnonymousName = string.Empty;

        private string password = string.Empty;
        private bool storePassword = false;
        private bool autoLogin = false;
        /// <summary>
        /// Backs IsAutoLogin, which forwards into AutoLogin; changes made through AutoLogin do not
        /// flow back here.
        /// </summary>
        private bool mIsAutoLogin = false;
        /// <summary>
        /// Starting value only; the constructor replaces it with mPriBtnMargin or mPubBtnMargin.
        /// </summary>
        private Thickness mAnoBtnMargin = new Thickness(0, 42, 0, 0);
        private ObservableCollection<UserLoginInfo> usersInfo = new ObservableCollection<UserLoginInfo>();
        private UserLoginInfo currentUsersInfo = new UserLoginInfo();
        private ELoginState mLoginState = ELoginState.E_LOGIN_INIT;
        private string mLoginErrorText = string.Empty;

        /// <summary>
        /// Created lazily when the state becomes E_LOGIN_FAIL_UNKNOWN and disposed when it becomes
        /// logging or init.
        /// </summary>
        private Timer failureCleanTimer = null;
        /// <summary>
        /// FindResource throws if the key is absent, so these lookups fail construction when the
        /// resource is missing; TryFindResource on the splash logo returns null instead.
        /// </summary>
        private BitmapImage mBusinessLogo = (BitmapImage)App.Current.FindResource("imgLoginLogo");
        private BitmapImage spLogo = (BitmapImage)App.Current.TryFindResource("imgLoginLogoSplash");
        private string mVendorSeiviceAggment = (string)App.Current.FindResource("torreraProtol");

        public string mAnonymousNumber=string.Empty;
        private string mPrivateServerAddress = "";
        private bool mServerAddressDisplay = false;
        /// <summary>
        /// Candidate margins for the anonymous button; the constructor picks one by the version
        /// spec.
        /// </summary>
        private Thickness mPriBtnMargin = new Thickness(0, 42, 0, 0);
        private Thickness mPubBtnMargin = new Thickness(0, 52, 0, 0);

        //---RegisterAccountVC Data---//
        private ObservableCollection<CountryCode> mCountryCodeList = new ObservableCollection<CountryCode>();
        private CountryCode mSelectedCountryCode = new CountryCode();
        /// <summary>
        /// Recreated by each StartResendTimer call and set to null when the countdown ends.
        /// </summary>
        private DispatcherTimer mResendVertifyCodeTimer = null;
        /// <summary>
        /// Seconds left before resending is allowed; reset to 60 and decremented once per tick.
        /// </summary>
        private int mCountdown = 60;
        private string mResendVerificationCodeTime = "(60s)";
        private string mRegisterCellphone = string.Empty;
        private string mForgotPassword = string.Empty;
        private string mRegisterName = string.Empty;
        private string mRegisterPassword = string.Empty;
        private string mRegisterAccount = string.Empty;
        private string mRegisterEmail = string.Empty;
        private string mRegisterVerificationCode = string.Empty;
        private string mRegisterVerificationCodeHint = string.Empty;
        private string mRegisterPasswordHint = (string)App.Current.FindResource("inputPasswordHint");
        /// <summary>
        /// Evaluated once, when the instance is created, from AppUtils.s_IsPub.
        /// </summary>
        public Visibility SignUpVisible { get; set; } = AppUtils.s_IsPub ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// Public flag that switches RegisterExecute and VerityCodeExecute from the sign-up flow to
        /// the forgot-password flow.
        /// </summary>
        public bool IsForgotStat = false;
        private Visibility mRegisterAccountVisible = Visibility.Visible;
        private bool mResendVerificationCodeBtnEnable = true;

        /// <summary>
        /// InitCountryCodeList must run first so SelectedCountryCode is set before any binding
        /// reads it. The customization checks run in order and the first match wins; an unmatched
        /// key keeps the logo and agreement text from the field initializers.
        /// </summary>
        public LoginViewModel()
        {
            InitCountryCodeList();

            // Exactly "private" selects the 42-unit top margin; any other spec gets 52.
            mAnoBtnMargin = AppUtils.getVersionSpec().Equals("private") ? mPriBtnMargin : mPubBtnMargin;
            
            if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().RENREDEXCustomizedName))
            {
                BusinessLogo = (BitmapImage)App.Current.FindResource("imgRENREDEXLogoBig");
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().LorleliaCustomizedName))
            {
                BusinessLogo = (BitmapImage)App.Current.FindResource("imgLorleliaLogoBig");
                VendorSeiviceAggment = (string)App.Current.FindResource("CUSTOM_LORLELIA_PROTOCOL");
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().ValsaZaCustomizedName))
            {
                BusinessLogo = (BitmapImage)App.Current.FindResource("imgValsaZaLogoBig");
                VendorSeiviceAggment = (string)App.Current.FindResource("CUSTOM_VALSAZA_PROTOCOL");
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().MitaRoCustomizedName))
            {
                BusinessLogo = (BitmapImage)App.Current.FindResource("imgMitaRoLogoBig");
                VendorSeiviceAggment = (string)App.Current.FindResource("CUSTOM_MITARO_PROTOCOL");
                SplashLogo = (BitmapImage)App.Current.FindResource("imgMitaRoLogoBigSplash");
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().PriteToCustomizedName))
            {
                BusinessLogo = (BitmapImage)App.Current.FindResource("imgPriteToLogoBig");
                VendorSeiviceAggment = (string)App.Current.FindResource("CUSTOM_FENROBEX_PROTOCOL");
                // This customization also hides the register-account entry point.
                RegisterAccountVisible = Visibility.Collapsed;
            }

            // Enhanced password mode swaps in a different hint for the registration password
            // field.
            if(AppUIState.getIntance().PasswordEnhancementMode)
            {
                mRegisterPasswordHint = (string)App.Current.FindResource("inputPasswordEnhancementHint1");
            }
        }

        public BitmapImage BusinessLogo
        {
            get { return mBusinessLogo; }
            set
            {
                // A null logo is ignored and the previous image stays bound.
                if (value != null)
                {
                    mBusinessLogo = value;
                    RaisePropertyChanged("BusinessLogo");
                }
            }
        }

        public BitmapImage SplashLogo
        {
            get { return spLogo; }
            // Unlike BusinessLogo, a null value is accepted here and clears the splash image.
            set
            {
                spLogo = value;
                RaisePropertyChanged("SplashLogo");
            }
        }

        public string VendorSeiviceAggment
        {
            get { return mVendorSeiviceAggment; }
            set
            {
                if (value != null)
                {
                    mVendorSeiviceAggment = value;
                    RaisePropertyChanged("VendorSeiviceAggment");
                }
            }
        }

        /// <summary>
        /// Reads the flags of the selected history entry, not the AutoLogin/StorePassword
        /// properties. Login starts only if auto login and password storage are both on, a name and
        /// password are present, the session is not anonymous, and LatestVersionUrl is empty.
        /// </summary>
        public void triggerAutoLogin()
        {
            if (CurrentUsersInfo.AutoLogin
            && CurrentUsersInfo.StorePassword
            && CurrentUsersInfo.Password.Length > 0
            && CurrentUsersInfo.Name.Length > 0
            && !AppUIState.getIntance().mAnonymousLogin
            && !(AppUIState.getIntance().LatestVersionUrl.Length > 0))
            {
                log.Info("auto login for user " + CurrentUsersInfo.Name);
                LoginExecute();
            }
        }

        /// <summary>
        /// Falls back to the OS account name when the proxy display name is null or empty, and also
        /// refreshes the static mDisplayName.
        /// </summary>
        private string getDisplayName()
        {
            mDisplayName = AppUIState.getIntance().ProxyInfo.displayName;

            if (string.IsNullOrEmpty(mDisplayName))
            {
                return Environment.UserName;
            }
            else
            {
                return mDisplayName;
            }
        }

        public string AnonymousNumber
        {
            get { return mAnonymousNumber; }
            set
            {
                mAnonymousNumber = value;
                RaisePropertyChanged("AnonymousNumber");
            }
        }

        /// <summary>
        /// The getter always recomputes from ProxyInfo, so a set value is only seen again because
        /// the setter writes it into ProxyInfo.displayName and persists ProxyInfo as JSON.
        /// </summary>
        public string AnonymousName
        {
            get
            {
                mAnonymousName = getDisplayName();
                return mAnonymousName;
            }
            set
            {
                // Null or unchanged names skip both the database write and the notification.
                if (value != null && !value.Equals(mAnonymousName))
                {
                    mAnonymousName = value;
                    AppUIState.getIntance().ProxyInfo.displayName = value;
                    VellaLix.Service.GalvelioServiceFactory.getGalvelioService().dbUpdateProxyInfo(VellaLix.Utils.Common.JsonUtil.toJson(AppUIState.getIntance().ProxyInfo));
                    RaisePropertyChanged("AnonymousName");
                }
            }
        }

        /// <summary>
        /// Like the other string setters here, null and identical values are dropped, so no
        /// PropertyChanged fires for them.
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set
            {
                if (value != null && !value.Equals(userName))
                {
                    userName = value;
                    RaisePropertyChanged("UserName");
                }
            }
        }

        public string ValidCodeText
        {
            get { return validCodeText; }
            set
            {
                if (value != null && !value.Equals(validCodeText))
                {
                    validCodeText = value;
                    RaisePropertyChanged("ValidCodeText");
                }
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                if (value != null && !value.Equals(password))
                {
                    password = value;
                    RaisePropertyChanged("Password");
                }
            }
        }

        public string PrivateServerAddress
        {
            get { return mPrivateServerAddress; }
            set
            {
                mPrivateServerAddress = value;
                RaisePropertyChanged("PrivateServerAddress");
            }
        }

        /// <summary>
        /// Clearing StorePassword also clears AutoLogin, and setting AutoLogin sets StorePassword,
        /// so auto login never stays on without a stored password. The early return on an unchanged
        /// value stops the two setters from calling each other in a loop.
        /// </summary>
        public bool StorePassword
        {
            get { return storePassword; }
            set
            {
                if (value != storePassword)
                {
                    storePassword = value;
                    RaisePropertyChanged("StorePassword");
                    if (!storePassword)
                    {
                        AutoLogin = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Forwards to AutoLogin, which may in turn switch StorePassword on.
        /// </summary>
        public bool IsAutoLogin
        {
            get { return mIsAutoLogin; }
            set
            {
                if (value != mIsAutoLogin)
                {
                    mIsAutoLogin = value;
                    RaisePropertyChanged("IsAutoLogin");

                    AutoLogin = value;
                }
            }
        }

        public Thickness AnoBtnMargin
        {
            get { return mAnoBtnMargin; }
            set
            {
                mAnoBtnMargin = value;
                RaisePropertyChanged("AnoBtnMargin");
            }
        }

        public bool ServerAddressDisplay
        {
            get { return mServerAddressDisplay; }
            set
            {
                mServerAddressDisplay = value;
                RaisePropertyChanged("ServerAddressDisplay");
            }
        }

        /// <summary>
        /// Read straight from DataManager on every access; nothing here raises a change
        /// notification for it.
        /// </summary>
        public string BusinessName
        {
            get { return DataManager.GetInstance().BusinessName; }
        }
        public string LoginErrorText
        {
            get { return mLoginErrorText; }
            set
            {
                if (value != null && !value.Equals(mLoginErrorText))
                {
                    mLoginErrorText = value;
                    RaisePropertyChanged("LoginErrorText");
                }
            }
        }

        public bool AutoLogin
        {
            get { return autoLogin; }
            set
            {
                if (value != autoLogin)
                {
                    autoLogin = value;
                    RaisePropertyChanged("AutoLogin");

                    if (autoLogin)
                    {
                        StorePassword = true;
                    }
                }
            }
        }

        public ObservableCollection<UserLoginInfo> UsersInfo
        {
            get { return usersInfo; }
            set
            {
                usersInfo = value;
                RaisePropertyChanged("UsersInfo");
            }
        }
        /// <summary>
        /// Null is ignored. There is no equality check, so assigning the same entry again re-runs
        /// the copy. The order matters: for an entry with AutoLogin true and StorePassword false,
        /// AutoLogin=true first forces StorePassword on, then StorePassword=false forces AutoLogin
        /// off, leaving both false and Password cleared.
        /// </summary>
        public UserLoginInfo CurrentUsersInfo
        {
            get { return currentUsersInfo; }
            set
            {
                if (value != null)
                {
                    currentUsersInfo = value;
                    AppUIState.getIntance().LoginUserInfo = value;
                    RaisePropertyChanged("CurrentUsersInfo");

                    UserName = currentUsersInfo.Name;
                    AutoLogin = currentUsersInfo.AutoLogin;
                    StorePassword = currentUsersInfo.StorePassword;

                    if (StorePassword)
                    {
                        Password = currentUsersInfo.Password;
                    }
                    else
                    {
                        Password = "";
                    }
                }
            }
        }

        /// <summary>
        /// Selects the first history entry whose name equals the argument exactly; if none matches,
        /// the selection is left unchanged.
        /// </summary>
        public void UpdateCurrentUsersInfo(string username)
        {
            foreach (UserLoginInfo recentUser in UsersInfo)
            {
                if (!string.IsNullOrEmpty(recentUser.Name) && recentUser.Name.Equals(username))
                {
                    CurrentUsersInfo = recentUser;
                    break;
                }
            }
        }

        /// <summary>
        /// If the user typed a name that differs from the selected entry, re-assigning the same
        /// entry makes the setter restore UserName and the password from it.
        /// </summary>
        public void onDropClosed()
        {
            if (!UserName.Equals(CurrentUsersInfo.Name))
            {
                CurrentUsersInfo = CurrentUsersInfo;
            }
        }

        /// <summary>
        /// Only E_LOGIN_FAIL_UNKNOWN arms the auto-reset timer, and only logging or init disarm it.
        /// The other failure states stay until something sets a new state.
        /// </summary>
        public ELoginState LoginState
        {
            get { return mLoginState; }
            set
            {
                if (value != mLoginState)
                {
                    mLoginState = value;
                    RaisePropertyChanged("LoginState");

                    if (mLoginState == ELoginState.E_LOGIN_FAIL_UNKNOWN)
                    {
                        startFailureStartTimer();
                    } 
                    else if (mLoginState == ELoginState.E_LOGIN_LOGING || mLoginState == ELoginState.E_LOGIN_INIT)
                    {
                        stopFailureStartTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Uses mRegisterAccount as RegisterExecute built it, so it must run after the account has
        /// been formed.
        /// </summary>
        public void LoginByRegister(string passwd)
        {
            UserName = mRegisterAccount;
            Password = passwd;
            LoginExecute();
        }

        public void LoginByRegister()
        {
            UserName = mRegisterAccount;
            Password = mRegisterPassword;
            LoginExecute();
        }

        /// <summary>
        /// The server address is reloaded from the database and handed to the service on every
        /// attempt, overwriting whatever PrivateServerAddress held. If it is blank, a popup is
        /// shown and the method returns without touching LoginState.
        /// </summary>
        private void LoginExecute()
        {
                var serverAddress = PrivateServerAddress;

                DBAddressInfo dbinfo = GalvelioServiceFactory.getGalvelioService().dbGetServerAddress();
                PrivateServerAddress = dbinfo.mServerAddress;
                GalvelioServiceFactory.getGalvelioService().setServerAddress(dbinfo);

                if (string.IsNullOrWhiteSpace(PrivateServerAddress))
                {

                    new PopupNotify().SetParameter("服务器地址不能为空！", AppUIState.getIntance().LoginWindow, 250, 6000);

                    return;
                }

            // A local copy that shadows the userName field; it is what gets logged and sent.
            string userName = UserName;

            log.Info("Login with " + userName);

            // More than 16 characters of password, or an empty user name, fails locally with a
            // dialog and sends no request.
            if (Password.Length > 16 || !(UserName.Length > 0))
            {
                log.Warn("password length is error");
                LoginState = ELoginState.E_LOGIN_FAIL_USER_PASSWORD;
                new UserPasswordErrorWindow().ShowDialog();
            }
            else
            {
                log.Warn("---loginExecute normal---");
                LoginState = ELoginState.E_LOGIN_LOGING;
                // Marks this as a named login so later checks, such as the one in
                // triggerAutoLogin, do not treat the session as anonymous.
                AppUIState.getIntance().mAnonymousLogin = false;
                GalvelioServiceFactory.getGalvelioService().restLogin(userName, Password);
            }
            // Runs on both branches, so the password is recorded in AppUIState even when the
            // attempt was rejected locally.
            AppUIState.getIntance().LoginPassword = Password;
        }

        private bool CanLogin()
        {
            return true;
        }
        /// <summary>
        /// A new RelayCommand is built on each get, unlike SaveAddressInfo, which caches its
        /// command.
        /// </summary>
        public ICommand Login
        {
            get
            {
                return new RelayCommand(LoginExecute, CanLogin);
            }
        }

        ICommand saveAddress;
        public ICommand SaveAddressInfo
        {
            get
            {
                return saveAddress ?? (saveAddress = new RelayCommand(SaveServerAddress));
            }
        }

        /// <summary>
        /// Acts only when the edited address differs from AppUIState.AddressInfo; the database is
        /// updated before the service is pointed at the new address.
        /// </summary>
        private void SaveServerAddress()
        {
            if (PrivateServerAddress != AppUIState.getIntance().AddressInfo.mServerAddress)
            {
                AppUIState.getIntance().AddressInfo.mServerAddress = PrivateServerAddress;
                GalvelioServiceFactory.getGalvelioService().dbUpdateServerAddress(AppUIState.getIntance().AddressInfo);
                GalvelioServiceFactory.getGalvelioService().setServerAddress(AppUIState.getIntance().AddressInfo);
            }
        }


        /// <summary>
        /// Repeats the login with whatever UserName, Password and stored server address are
        /// current.
        /// </summary>
        public void reLogin()
        {
            LoginExecute();
        }

        public void GetCallRecordInfoList()
        {
            GalvelioServiceFactory.getGalvelioService().dbGetCallRecordInfoList(UserName);
        }

        /// <summary>
        /// Returns true only for NoError. On success the ticks timestamp becomes the sort key used
        /// by onGetLoginUserListResult. updateUserList moves the user to the head of the list and
        /// persists it, the password is then cleared from the UI if it is not stored, and call
        /// records and the login user are requested from the database.
        /// </summary>
        public bool onLoginResult(RestAPIResults err)
        {
            if (err == RestAPIResults.NoError)
            {
                LoginState = ELoginState.E_LOGIN_SUCCUSS;
                UserLoginInfo currentInfo = new UserLoginInfo();
                currentInfo.Name = UserName;
                currentInfo.StorePassword = StorePassword;
                currentInfo.AutoLogin = AutoLogin;
                currentInfo.Password = Password;
                currentInfo.LoginDate = DateTime.Now.Ticks;

                AppUIState.getIntance().LoginUserInfo = currentInfo;
                updateUserList(currentInfo);
                // This runs after updateUserList has saved the entry, so clearing Password here
                // does not affect what was persisted.
                if (!currentInfo.StorePassword)
                {
                    Password = string.Empty;
                }

                GetCallRecordInfoList();

                GalvelioServiceFactory.getGalvelioService().dbGetLoginUser(currentInfo.Name);
                return true;
            }
            else if (RestAPIResults.E_400_2030_PasswordExpired == err)
            {
                LoginState = ELoginState.E_LOGIN_FAIL_USER_PASSWORD;
                new PasswordExpireWindow().ShowDialog();
            }
            else if (RestAPIResults.E_400_3061_USEER_NOT_EXIST == err)
            {
                LoginState = ELoginState.E_LOGIN_FAIL_USER_PASSWORD;
                new UserPasswordErrorWindow().ShowDialog();
            }
            else if (RestAPIResults.E_403_2001_InvalidAccountPsw == err)
            {
                LoginState = ELoginState.E_LOGIN_FAIL_USER_PASSWORD;
                new UserPasswordErrorWindow().ShowDialog();
            }
            else if (RestAPIResults.E_403_2018_NotEnterpriseUser == err)
            {
                // Codes 2018, 4103, 4104 and 2009 all use the NOT_ENTERPRISE state and differ only
                // in the resource text shown.
                LoginState = ELoginState.E_LOGIN_FAIL_NOT_ENTERPRISE;
                string LoginFailureBy2018 = (string)App.Current.FindResource("loginFailureBy2018");
                new UserLoginErrorHintWindow(LoginFailureBy2018);
            }
            else if (RestAPIResults.E_403_4103_PswErrorOver5Times == err)
            {
                LoginState = ELoginState.E_LOGIN_FAIL_NOT_ENTERPRISE;
                string LoginFailureBy4103 = (string)App.Current.FindResource("loginFailureBy4103");
                new UserLoginErrorHintWindow(LoginFailureBy4103);
            }
            else if (RestAPIResults.E_403_4104_PasswordError == err)
            {
                LoginState = ELoginState.E_LOGIN_FAIL_NOT_ENTERPRISE;
                string LoginFailureBy4104 = (string)App.Current.FindResource("loginFailureBy4104");
                new UserLoginErrorHintWindow(LoginFailureBy4104);
            }
            else if (RestAPIResults.E_403_2009_TooManyCountCode == err)
            {
                LoginState = ELoginState.E_LOGIN_FAIL_NOT_ENTERPRISE;
                string LoginFailureBy2009= (string)App.Current.FindResource("loginFailureBy2009");
                new UserLoginErrorHintWindow(LoginFailureBy2009);
            }
            else if (RestAPIResults.E_410_VersionTooLow == err)
            {
                // The remaining outcomes use E_LOGIN_FAIL_UNKNOWN, so their error text clears
                // after the 5-second timer.
                LoginState = ELoginState.E_LOGIN_FAIL_UNKNOWN;
                LoginErrorText = (string)App.Current.FindResource("versionTooLowTip");
            }
            else
            {
                // Any code not listed above is reported with the timeout message.
                LoginState = ELoginState.E_LOGIN_FAIL_UNKNOWN;
                LoginErrorText = (string)App.Current.FindResource("loginFailureByTimeout");
            }
            return false;
        }
        /// <summary>
        /// Uses the unknown-failure state, so the valid-code error also resets to init after 5
        /// seconds.
        /// </summary>
        public void ValidCodeError()
        {
            LoginState = ELoginState.E_LOGIN_FAIL_UNKNOWN;
            LoginErrorText = (string)App.Current.FindResource("LOGIN_VALID_CODE_ERROR");
        }

        /// <summary>
        /// The flag picks between the login-failure and the call-failure hint; both use the
        /// auto-resetting unknown state.
        /// </summary>
        public void AnonCallFailed(bool isLoginFailed)
        {
            LoginState = ELoginState.E_LOGIN_FAIL_UNKNOWN;

            if (isLoginFailed)
                LoginErrorText = (string)App.Current.FindResource("anonLoginFailHint");
            else
                LoginErrorText = (string)App.Current.FindResource("anonCallFailHint");
        }

        /// <summary>
        /// The state is reset to init before the dialog, which also stops any pending failure
        /// timer. ShowDialog blocks, so Activate runs only after the dialog closes.
        /// </summary>
        public void onTickout()
        {
            LoginState = ELoginState.E_LOGIN_INIT;

            KickoutDialog dialog = new KickoutDialog();
            dialog.ShowDialog();
            dialog.Activate();
        }

        /// <summary>
        /// AutoLogin is copied only when the password is stored; otherwise the StorePassword setter
        /// has already turned it off. A stored password is trimmed before display.
        /// </summary>
        public void InitLogin(UserLoginInfo info)
        {
            ValidCodeText = "";
            LoginState = ELoginState.E_LOGIN_INIT;

            StorePassword = info.StorePassword;
            if (StorePassword)
                AutoLogin = info.AutoLogin;

            if (info.Password.Length > 0 && StorePassword)
            {
                Password = info.Password.Trim();
            }
            else
            {
                Password = "";
            }
        }

        /// <summary>
        /// Walks backward so RemoveAt does not shift entries not yet visited. It drops exact name
        /// matches and "+code-number" entries whose part after the first '-' equals the name, so
        /// logging in as "5551234" removes "+1-5551234". The list is not capped here; the cap is
        /// applied on the next load.
        /// </summary>
        public void updateUserList(UserLoginInfo current)
        {
            // userList is the same collection object as UsersInfo, so the reassignment below only
            // re-raises PropertyChanged on it.
            ObservableCollection<UserLoginInfo> userList = UsersInfo;
            for (int index = UsersInfo.Count - 1; index >= 0; --index)
            {
                if (UsersInfo.ElementAt(index).Name.Equals(current.Name))
                {
                    userList.RemoveAt(index);
                    continue;
                }

                int compatIndex = UsersInfo.ElementAt(index).Name.IndexOf("-");
                if (UsersInfo.ElementAt(index).Name.IndexOf("+") != -1 && compatIndex != -1 && UsersInfo.ElementAt(index).Name.Substring(compatIndex + 1).Equals(current.Name))
                {
                    userList.RemoveAt(index);
                }
            }

            UsersInfo = userList;

            // Index 0 is the newest login, matching the newest-first order of the loaded list.
            UsersInfo.Insert(0, current);
            UserName = current.Name;

            DBLoginUserInfo userInfo = new DBLoginUserInfo();
            userInfo.userID = current.Name;
            userInfo.storePassword = current.StorePassword;
            userInfo.autoLogin = current.AutoLogin;
            userInfo.date = current.LoginDate;
            // The password is protected only when it is stored; otherwise an empty string is
            // written so no secret is saved.
            if (current.StorePassword)
            {
                userInfo.password = VellaLix.Utils.Common.PasswordProtection.protect(current.Password);
            }
            else
            {
                userInfo.password = string.Empty;
            }
            GalvelioServiceFactory.getGalvelioService().dbUpdateLoginUser(userInfo);
        }

        /// <summary>
        /// The database list is copied, then sorted by date descending. Only the first 32 positions
        /// are shown; later ones are deleted from the database. Positions count raw rows, so rows
        /// skipped as duplicates or failing to parse still use up slots, and fewer than 32 may
        /// appear.
        /// </summary>
        public void onGetLoginUserListResult(List<DBLoginUserInfo> userList)
        {
            UsersInfo.Clear();

            List<DBLoginUserInfo> orderedList = new List<DBLoginUserInfo>(userList);
            orderedList.Sort(delegate (DBLoginUserInfo x, DBLoginUserInfo y)
            {
                return y.date.CompareTo(x.date);
            });


            for (int i = 0; i < orderedList.Count; i++)
            {
                DBLoginUserInfo userInfo = orderedList.ElementAt(i);
                if (i < MAX_USER_HISTORY_COUNT)
                {
                    try
					{
                        //兼容sdk
                        string userId = userInfo.userID.Trim();
                        string trimName = string.Empty;
                        // A "+code-number" id becomes just the number; any other id is kept as
                        // trimmed.
                        Match match = userNameRex.Match(userId);
                        if (match.Success)
                            trimName = match.Groups[2].Value;
                        else
                            trimName = userId;

                        bool hasItem = false;
                        // Because rows are visited newest first, a later duplicate of a normalized
                        // name is dropped and the newer entry wins.
                        foreach (UserLoginInfo item in UsersInfo)
                        {
                            if (item.Name.Equals(trimName))
                            {
                                hasItem = true;
                                break;
                            }
                        }

                        if (!hasItem)
                        {
                            string password = string.Empty;
                            // Only stored passwords are unprotected; other entries get an empty
                            // password.
                            if (userInfo.storePassword)
                            {
                                password = VellaLix.Utils.Common.PasswordProtection.unprotect(userInfo.password.Trim());
                            }
                            UserLoginInfo info = new UserLoginInfo(trimName, password, userInfo.storePassword, userInfo.autoLogin, "", userInfo.date);

                            UsersInfo.Add(info);
                        }
                    }
                    catch (Exception e)
					{
                        log.Warn("fail to parser user info " + e.Message);
                    }

                }
                else
                {
                    log.Info("remove user history for " + userInfo.userID);
                    GalvelioServiceFactory.getGalvelioService().dbDeleteLoginUser(userInfo.userID);
                }
            }

            // Selects the newest entry, or a blank entry when the history is empty, which also
            // resets UserName and Password through the setter.
            if(UsersInfo.Count > 0)
            {
                CurrentUsersInfo = usersInfo.ElementAt(0);
            }
            else
            {
                CurrentUsersInfo = new UserLoginInfo();
            }
        }

        /// <summary>
        /// Out-of-range indexes are logged and ignored. Whether the removed row was the selection
        /// is decided before removal. After removal the database is cleared and rewritten from the
        /// remaining list, keeping each row's original date.
        /// </summary>
        public void DeleteHistory(int index)
        {
            log.Warn("DeleteHistory to delete "+index);
            if(index < 0 || index >= usersInfo.Count)
            {            
                log.Warn("DeleteHistory index out of size " + index);
                return;
            }

            bool isCurrentUser = (index == UsersInfo.IndexOf(CurrentUsersInfo));

            string deletedUserName = UsersInfo.ElementAt(index).Name;

            UserLoginInfo deletedInfo = UsersInfo.ElementAt(index);
            UsersInfo.RemoveAt(index);

            // The row after the removed one moves into its index and becomes the selection; if the
            // last row was removed, the one before it is used; an empty list gets a blank entry.
            if (isCurrentUser)
            {
                if (UsersInfo.Count == 0)
                {
                    CurrentUsersInfo = new UserLoginInfo();
                }
                else if (UsersInfo.Count > index)
                {
                    CurrentUsersInfo = UsersInfo.ElementAt(index);
                }
                else if (index > 0)
                {
                    CurrentUsersInfo = UsersInfo.ElementAt(index - 1);
                }
                else
                {
                    CurrentUsersInfo = UsersInfo.ElementAt(0);
                }
            }

            GalvelioServiceFactory.getGalvelioService().dbClearAllLoginUser();
            foreach (UserLoginInfo info in UsersInfo)
            {
                DBLoginUserInfo userInfo = new DBLoginUserInfo();
                userInfo.userID = info.Name;
                userInfo.autoLogin = info.AutoLogin;
                userInfo.storePassword = info.StorePassword;
                userInfo.date = info.LoginDate;
                if (info.StorePassword)
                {
                    userInfo.password = PasswordProtection.protect(info.Password);
                }
                else
                {
                    userInfo.password = string.Empty;
                }
                GalvelioServiceFactory.getGalvelioService().dbUpdateLoginUser(userInfo);
            }
        }

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, and AutoReset false makes
        /// it fire once. If a timer already exists, nothing is restarted.
        /// </summary>
        private void startFailureStartTimer()
        {
            if (failureCleanTimer == null)
            {
                failureCleanTimer = new Timer();
                failureCleanTimer.Elapsed += new ElapsedEventHandler(OnTimedFailureCleanEvent);
                failureCleanTimer.Interval = FAILURE_CLEAN_INTERVAL;
                failureCleanTimer.AutoReset = false;
                failureCleanTimer.Enabled = true;
                //Must start timer here
                failureCleanTimer.Start();
            }
        }
        /// <summary>
        /// Setting init also runs stopFailureStartTimer, which disposes this timer and clears the
        /// field.
        /// </summary>
        private void OnTimedFailureCleanEvent(Object source, ElapsedEventArgs e)
        {
            LoginState = ELoginState.E_LOGIN_INIT;
        }

        /// <summary>
        /// Close releases the timer, and the null lets the next unknown failure create a fresh one.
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

        public Visibility RegisterAccountVisible
        {
            get { return mRegisterAccountVisible; }
            set
            {
                mRegisterAccountVisible = value;
                RaisePropertyChanged("RegisterAccountVisible");
            }
        }


        public string RegisterCellphone
        {
            get { return mRegisterCellphone; }
            set
            {
                if (value != null && !value.Equals(mRegisterCellphone))
                {
                    mRegisterCellphone = value;
                    RaisePropertyChanged("RegisterCellphone");
                }
            }
        }

        public string ForgotPassword
        {
            get { return mForgotPassword; }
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
            get { return mRegisterName; }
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
            get { return mRegisterPassword; }
            set
            {
                if (value != null && !value.Equals(mRegisterPassword))
                {
                    mRegisterPassword = value;
                    RaisePropertyChanged("RegisterPassword");
                }
            }
        }

        public string RegisterPasswordHint
        {
            get { return mRegisterPasswordHint; }
            set
            {
                if (value != null && !value.Equals(mRegisterPasswordHint))
                {
                    mRegisterPasswordHint = value;
                    RaisePropertyChanged("RegisterPasswordHint");
                }
            }
        }

        /// <summary>
        /// Besides storing the account, the setter rebuilds the verification hint by placing the
        /// account between two resource strings.
        /// </summary>
        public string RegisterAccount
        {
            get { return mRegisterAccount; }
            set
            {
                if (value != null && !value.Equals(mRegisterAccount))
                {
                    mRegisterAccount = value;

                    RegisterVerificationCodeHint = (string)App.Current.FindResource("TextVerifyCodeHint1") + value + (string)App.Current.FindResource("TextVerifyCodeHint2");
                    RaisePropertyChanged("RegisterAccount");
                }
            }
        }

        public string RegisterEmailInfo
        {
            get { return mRegisterEmail; }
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
            get { return mRegisterVerificationCode; }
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
            get { return mRegisterVerificationCodeHint; }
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
            get { return mResendVerificationCodeTime; }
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
            get { return mResendVerificationCodeBtnEnable; }
            set
            {
                if(!value.Equals(mResendVerificationCodeBtnEnable))
                {
                    mResendVerificationCodeBtnEnable = value;
                    RaisePropertyChanged("ResendVerificationCodeBtnEnable");
                }
            }
        }

        public ObservableCollection<CountryCode> CountryCodeList
        {
            get { return mCountryCodeList; }
            set
            {
                if(value != null)
                {
                    mCountryCodeList = value;
                    RaisePropertyChanged("CountryCodeList");
                }
            }
        }

        public CountryCode SelectedCountryCode
        {
            get { return mSelectedCountryCode; }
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
        /// Each resource entry is split on commas and its first two parts become the code and the
        /// name. The list must have at least one entry with a comma; the first entry becomes the
        /// default selection.
        /// </summary>
        private void InitCountryCodeList()
        {
            string[] sCountryCodeArray = (string[])App.Current.FindResource("CountryCodes");
            foreach (var item in sCountryCodeArray)
            {
                string[] dic = item.Split(',');
                var key = dic[0];
                var value = dic[1];

                CountryCode cc = new CountryCode(key, value);

                CountryCodeList.Add(cc);
            }
            SelectedCountryCode = CountryCodeList.ElementAt(0);
        }

        /// <summary>
        /// Any running countdown is stopped first, so repeated calls restart from 60 rather than
        /// running two timers. DispatcherTimer ticks on the dispatcher thread that created it.
        /// </summary>
        public void StartResendTimer()
        {
            if (mResendVertifyCodeTimer != null)
            {
                mResendVertifyCodeTimer.Stop();
                mResendVertifyCodeTimer = null;
            }

            ResendVerificationCodeBtnEnable = false;
            mCountdown = 60;
            ResendVerificationCodeTime = "(60s)";
            mResendVertifyCodeTimer = new DispatcherTimer();
            mResendVertifyCodeTimer.Interval = new TimeSpan(0, 0, 0, 1);
            mResendVertifyCodeTimer.Tick += new EventHandler(ReGetVerificationCodeTimerEvent);
            mResendVertifyCodeTimer.Start();
        }

        /// <summary>
        /// The value is shown before it is decremented: the first tick shows "(60s)" and leaves 59,
        /// and the sixtieth shows "(1s)" and reaches 0. The timer then stops, the text clears and
        /// the button is re-enabled, about 60 seconds after the start.
        /// </summary>
        private void ReGetVerificationCodeTimerEvent(object sender, EventArgs e)
        {
            ResendVerificationCodeTime = "(" + mCountdown-- + "s)";
            if (mCountdown <= 0)
            {
                mResendVertifyCodeTimer.Stop();
                mResendVertifyCodeTimer = null;
                ResendVerificationCodeTime = "";
                ResendVerificationCodeBtnEnable = true;
            }
        }

        /// <summary>
        /// The number must be all digits with at least one; otherwise nothing happens. The account
        /// is the selected country's Code, a '-', then the number, and the second argument is true
        /// for sign-up and false for forgot-password.
        /// </summary>
        private void RegisterExecute()
        {
            log.Info("===register===: mRegisterCellphone: " + mRegisterCellphone);
            if (Regex.IsMatch(mRegisterCellphone, @"^[0-9]\d*$"))
            {
                if (mRegisterCellphone.Length > 0)
                {
                    RegisterAccount = mSelectedCountryCode.Code + "-" + mRegisterCellphone;

                    if(IsForgotStat)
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

        public ICommand Register
        {
            get
            {
                return new RelayCommand(RegisterExecute, CanRegister);
            }
        }

        /// <summary>
        /// Forgot-password mode needs a code and a new password of 6 to 16 characters; sign-up
        /// needs only a code. If the check fails, the method returns silently.
        /// </summary>
        private void VerityCodeExecute()
        {
            log.Info("===VerityCodeExecute===: IsForgotStat: " + IsForgotStat);

            if(IsForgotStat)
            {
                if (!(mRegisterVerificationCode.Length > 0 && mForgotPassword.Length >= 6 && mForgotPassword.Length <= 16))
                    return;
            }
            else
            {
                if (!(mRegisterVerificationCode.Length > 0))
                    return;
            }
            if(IsForgotStat)
            {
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
                return new RelayCommand(VerityCodeExecute, CanVerityCode);
            }
        }

        /// <summary>
        /// Sends every collected registration field as it stands, with no validation here;
        /// RegisterUserInfoExecute does the checks before the format request.
        /// </summary>
        public void RegisterAccountFuc()
        {
            GalvelioServiceFactory.getGalvelioService().restRegisterAccountCode(mRegisterAccount, mRegisterName, mRegisterPassword, mRegisterEmail, mRegisterVerificationCode);
        }

        private void RegisterUserInfoExecute()
        {
            log.Info("===RegisterUserInfoExecute===: mRegisterName: " + mRegisterName + ", Email:" + mRegisterEmail);

            // Rejects names containing any of ; : , = - ( ) @ # * \ [ ] { } or CR, LF or tab.
            bool hasIlegalChars = Regex.IsMatch(mRegisterName, @"[\;\:\,\=\-\(\)\@\#*\\\r\n\t\]\[\}\{]+");
            if (mRegisterName.Length <= 0 || mRegisterPassword.Length <= 0 || mRegisterEmail.Length <= 0 || hasIlegalChars)
                return;

            // The e-mail's Encoding.Default bytes are Base64-encoded before being sent for the
            // format check.
            byte[] bytes = Encoding.Default.GetBytes(mRegisterEmail);
            string base64Str = Convert.ToBase64String(bytes);
            GalvelioServiceFactory.getGalvelioService().restCheckRegisterFormat(0, base64Str);
        }

        private bool CanRegisterUserInfo()
        {
            return true;
        }

        public ICommand RegisterUserInfo
        {
            get
            {
                return new RelayCommand(RegisterUserInfoExecute, CanRegisterUserInfo);
            }
        }

        /// <summary>
        /// RegisterAccount is cleared first because its setter rewrites the verification hint from
        /// the account; the hint is cleared afterward so that rewrite does not leave text behind.
        /// </summary>
        public void RegisterInfoClear()
        {
            RegisterAccount = string.Empty;
            RegisterCellphone = string.Empty;
            RegisterName = string.Empty;
            RegisterPassword = string.Empty;
            RegisterEmailInfo = string.Empty;
            RegisterVerificationCode = string.Empty;
            RegisterVerificationCodeHint = string.Empty;

            ForgotPassword = string.Empty;
        }
    }
}
