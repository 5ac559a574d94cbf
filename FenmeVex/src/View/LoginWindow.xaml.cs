/*
 * Runs the login window: the constructor reads AppUIState's customization key to pick a resource
 * title and to show either the splash grid or the main grid first. Visibility toggles then switch
 * among normal login, anonymous join, and a shared register or forgot-password panel with three
 * steps. LoginViewModel, read from DataContext, holds credentials and login state. The window
 * copies the password box into it and handles the onRest...Result callbacks by moving between
 * steps or showing error hints. A scheme URL can start an anonymous call through
 * unLoginAnonymousCall, which writes the server address, mute flags and call number into
 * AppUIState, DataManager and the service before reusing AnonymousCallNotify and
 * AnonymousCall_Click. A four-letter image code is generated locally and refreshed after each
 * mismatch and each login result.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using FenmeVex.View.Utils;
using UICommons;
using VellaLix.Service;
using System.Windows.Input.StylusPlugIns;
using FenmeVex.Common;
using FenmeVex.Locator;
using VellaLix.Module.RestAPI;
using System.Text.RegularExpressions;
using FenmeVex.ViewModel;
using System.Collections.Specialized;
using System.Web;
using System.Diagnostics;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using FenmeVex.View.Common;
using VellaLix.Service.Types;
using MS.WindowsAPICodePack.Internal;

namespace FenmeVex.View
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// The logger is keyed by the class's simple name, not its full namespace.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(LoginWindow).Name);

        /// <summary>
        /// Holds the current image verification code. The constructor and
        /// ValidCodeImage_MouseLeftButtonUp always replace it together with ValidCodeImage.Source,
        /// so the code checked in NormalLogin_Click matches the picture on screen.
        /// </summary>
        private ValidCode mValidCode;            //验证码实体类
        private string RegisterWebsiteLorlelia = "http://www.portal.example/home/register.html";
        private string FindpswWebsiteLorlelia = "http://c.portal.example/findpwd.html";
        /// <summary>
        /// TorreraProtocol_MouseLeftButtonUp opens this address only when the customization key is
        /// the Lorlelia one.
        /// </summary>
        private string ServiceAgreementLorlelia = "http://www.portal.example/videoagreement.html";

        /// <summary>
        /// InstallShortcut writes this string as the AppUserModel ID property of the Start Menu
        /// shortcut it creates.
        /// </summary>
        private string APP_ID = "www.vendor.example"; //快捷方式ID，用于升级之前有快捷方式的设备把快捷方式ID更新
        /// <summary>
        /// Holds the query parameters of the last URL given to unLoginAnonymousCall; each call
        /// replaces them.
        /// </summary>
        private NameValueCollection nvc;
        /// <summary>
        /// AnonymousCallNotify sets this to true only after it has started the call itself from a
        /// displayName in the stored URL. OnLoaded and unLoginAnonymousCall check it so that
        /// AnonymousCall_Click does not run a second time.
        /// </summary>
        private bool mNotifyCallIssued;

        public LoginWindow()
        {
            // The next line reads DataContext without setting it, so the markup must already
            // attach a LoginViewModel; any other type makes the cast throw.
            InitializeComponent();
            LoginViewModel loginVM = (LoginViewModel)this.DataContext;
            // PasswordBox.Password cannot be data-bound, so the view model's value is copied in by
            // hand here. Later changes arrive through PropertyChanged. The inequality test stops
            // an endless echo with passwordBox_PasswordChanged, which writes the box back into the
            // view model.
            passwordBox.Password = loginVM.Password;
            loginVM.PropertyChanged += (s, e) => { if (e.PropertyName == "Password" && passwordBox.Password != loginVM.Password) passwordBox.Password = loginVM.Password; };
            AppUIState.getIntance().CheckServerAddress();
            // OnLoaded is deferred to Loaded because it looks up a part of the combo box template,
            // and that part only exists once the template has been applied.
            this.Loaded += OnLoaded;
            //Title
            tbTitle.Text = "";
            // The TorreRa key keeps the markup defaults. Each other known key sets its own title
            // and picks the first screen: RENREDEX, Lorlelia and MitaRo open on the main grid,
            // while ValsaZa and PriteTo open on the splash. A key that matches none of them
            // changes nothing.
            if (!AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().TorreRaCustomizedName))
            {
                if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().RENREDEXCustomizedName))
                {
                    Title = (string)Application.Current.FindResource("CUSTOM_RENREDEX_TITLE");

                    //Splash页
                    grid_splash.Visibility = Visibility.Collapsed;
                    gridMain.Visibility = Visibility.Visible;

                }
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().LorleliaCustomizedName))
                {
                    Title = (string)Application.Current.FindResource("CUSTOM_LORLELIA_TITLE");

                    //Splash页
                    grid_splash.Visibility = Visibility.Collapsed;
                    gridMain.Visibility = Visibility.Visible;
                }
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().ValsaZaCustomizedName))
                {
                    Title = (string)Application.Current.FindResource("CUSTOM_VALSAZA_TITLE");
                    // ValsaZa also hides the service agreement panel and the register link, and
                    // its splash logo comes from the view model's BusinessLogo, which must hold an
                    // ImageSource.
                    ServiceAgreementSP.Visibility = Visibility.Hidden;

                    //Splash页
                    grid_splash.Visibility = Visibility.Visible;
                    gridMain.Visibility = Visibility.Collapsed;
                    RegisterTextBlock.Visibility = Visibility.Collapsed;
                    Img_splash_logo.Source = (ImageSource)((LoginViewModel)this.DataContext).BusinessLogo;

                }
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().MitaRoCustomizedName))
                {
                    Title = (string)Application.Current.FindResource("CUSTOM_MITARO_TITLE");

                    //Splash页
                    grid_splash.Visibility = Visibility.Collapsed;
                    gridMain.Visibility = Visibility.Visible;
                }
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().PriteToCustomizedName))
                {
                    Title = (string)Application.Current.FindResource("CUSTOM_FENROBEX_TITILE");

                    //Splash页
                    grid_splash.Visibility = Visibility.Visible;
                    gridMain.Visibility = Visibility.Collapsed;
                    // PriteTo's splash logo is a BitmapImage taken from application resources
                    // rather than from the view model.
                    Img_splash_logo.Source = (BitmapImage)Application.Current.FindResource("imgPriteToLogoBig");
                }
            }

            //需要验证码时的界面处理
            if (AppUIState.getIntance().PasswordEnhancementMode)
            {
                // Password enhancement mode shows the image-code row, moves the login button down
                // 10 px, and shows both password-strength hints. NormalLogin_Click compares the
                // code only under the RENREDEX key.
                ValidCodeGrid.Visibility = Visibility.Visible;
                NormalLoginButton.Margin = new Thickness(0, 10, 0, 0);
                //密码增强提示语设置为可见
                tbRegisterPasswordEnhansmentHint.Visibility = Visibility.Visible;
                tbResetPasswordEnhansmentHint.Visibility = Visibility.Visible;
            }

            //初始化验证码		
            mValidCode = new ValidCode(4, ValidCode.CodeType.Alphas);
            ValidCodeImage.Source = System.Windows.Media.Imaging.BitmapFrame.Create(mValidCode.CreateCheckCodeImage());
        }

        protected void OnLoaded(object sender, RoutedEventArgs e)
        {

            ControlTemplate template = comboUserHistory.Template;
            // FindName returns null when the template has no PART_EditableTextBox, hence the
            // guard. Turning off the input method keeps IME composition out of account-name entry.
            TextBox tb_ComboBox = (TextBox)template.FindName("PART_EditableTextBox", comboUserHistory);
            if (tb_ComboBox != null)
            {
                tb_ComboBox.SetValue(InputMethod.IsInputMethodEnabledProperty, false);
            }

            //AnonymousJoinInMeeting AnonymousCalll
            if (AppUIState.getIntance().mAnonymousLogin)
            {

                //Splash页
                grid_splash.Visibility = Visibility.Collapsed;
                gridMain.Visibility = Visibility.Visible;

                cbMicControl.IsChecked = DataManager.GetInstance().InCallMicMute;
                cbCameraControl.IsChecked = DataManager.GetInstance().InCallVideoMute;
                AnonymousCallNotify();
                if (AppUIState.getIntance().StraightJoinAnonMeeting && !mNotifyCallIssued)
                {
                    AnonymousCall_Click(null, null);
                }
            }
            //Scheme呼叫之后直接登录
            if (AppUIState.getIntance().IsSchemeCallAutoLogin)
            {
                // Runs the login button's handler with null arguments, so its RENREDEX image-code
                // comparison applies here as well.
                NormalLogin_Click(null, null);
            }

            // The "private" version spec hides the register link whatever the customization chose
            // earlier.
            if (AppUtils.getVersionSpec().Equals("private"))
            {
                RegisterTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        /**
           * 创建快捷方式到开始菜单
           * return 如果之前已安装则return false,如果是首次安装则return true
           **/
        private bool TryCreateShortcut()
        {
            // Returns true only when no shortcut file exists at this path under the user's roaming
            // Start Menu Programs folder and InstallShortcut has run. An existing file returns
            // false and is left untouched, whatever it points to. Exceptions from InstallShortcut
            // are not caught here.
            string startMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Windows\\Start Menu\\Programs\\TORRERA.lnk";
            if (!File.Exists(startMenuPath))
            {

                //不存在，表示是首次安装
                InstallShortcut(startMenuPath);
                return true;
            }
            return false;
        }

        private void InstallShortcut(string shortcutPath)
        {
            //获取路径
            String exePath = Process.GetCurrentProcess().MainModule.FileName;
            // Builds a COM shell link with no arguments and passes every HRESULT through
            // VerifySucceeded. The property store is committed before IPersistFile.Save so that
            // the AppUserModel ID is part of what is written to disk.
            ShellHelpers.IShellLinkW newShortcut = (ShellHelpers.IShellLinkW)new ShellHelpers.CShellLink();

            // Create a shell link
            ShellHelpers.ErrorHelper.VerifySucceeded(newShortcut.SetPath(exePath));
            ShellHelpers.ErrorHelper.VerifySucceeded(newShortcut.SetArguments(""));

            // Create a Shell property store
            ShellHelpers.IPropertyStore newShortcutProperties = (ShellHelpers.IPropertyStore)newShortcut;

            // The PropVariant is disposed by the using block once the ID has been committed.
            using (PropVariant pv = new PropVariant(APP_ID))
            {
                PropertyKey appIdKey = SystemProperties.System.AppUserModel.ID;
                ShellHelpers.ErrorHelper.VerifySucceeded(newShortcutProperties.SetValue(ref appIdKey, pv));
                ShellHelpers.ErrorHelper.VerifySucceeded(newShortcutProperties.Commit());
            }

            // Commit the shortcut to disk
            ShellHelpers.IPersistFile newShortcutSave = (ShellHelpers.IPersistFile)newShortcut;
            // The second argument of Save marks the saved file as the link's current file.
            ShellHelpers.ErrorHelper.VerifySucceeded(newShortcutSave.Save(shortcutPath, true));
        }


        /*
                * 用于Scheme呼叫,在不登录状态下匿名呼叫
            　　* 处理逻辑：设置服务器地址，匿名名称为"跳帮中"，调用匿名呼叫
            　　* url格式: torrera:call?number=119100&pwd=Base64(111))&displayName=Base64(aa)&accessServer=<server>&oaServer=<oaUrl>&httpPort=80&httpsPort=443
            　　* 参数说明：
            　　*       number:必须，要呼叫的号码
            　　*       pwd:可选，会议密码	PWDBASE64密码采用BASE64编码方式
            　　*       displayName:Base64编码，此处传入的参数是BASE64码
            　　*       accessServer:必须，要登录的服务器
            　　*       httpPort:可选，服务器的http端口
            　　*       httpsPort:可选，服务器的https端口
            　　*       oaServer:可选，服务器oa地址
            */
        public void unLoginAnonymousCall(string url)
        {
            // The URL is parsed into nvc; a parse failure is logged and the method returns before
            // any state changes. The steps then run in order: read the optional fields, stop if
            // number is missing, update and push the server address, store the encoded number and
            // mute flags, decode an optional Base64 password (returning if it is malformed), and
            // finally set anonymous mode and run the same UI sequence as OnLoaded.
            string protocol;
            try { nvc = AppUtils.ParseUrl(url, out protocol); }
            catch (Exception) { log.Error(string.Format("Scheme---------- parseUrl error - url : {0}", url)); return; }
            // uri is used only for its Query string, which feeds the autoMute and closeCamera
            // lookups below.
            Uri uri = new Uri(url);
            string callNumber = "";
            string callPwd = "";
            string displayName = "";
            string accessServer = "";
            bool autoAudioMute = false;     //2017-9-26新增 自动静音
            bool autoVideoMute = false;     //2017-9-26新增 自动关闭摄像头

            //number
            if (!string.IsNullOrEmpty(nvc.Get("number")))
            {
                callNumber = nvc.Get("number");
            }
            // topic
            string topic = nvc.Get("topic");
            if (!string.IsNullOrEmpty(topic))
            {
                // Topic is converted with AppUtils.ConvertString and set only when the parameter
                // is present; otherwise the previous Topic stays.
                AppUIState.getIntance().Topic = AppUtils.ConvertString(nvc.Get("topic"));
            }
            //pwd
            if (!string.IsNullOrEmpty(nvc.Get("pwd")))
            {
                callPwd = nvc.Get("pwd");
            }
            // displayName
            if (!string.IsNullOrEmpty(nvc.Get("displayName")))
            {
                displayName = nvc.Get("displayName");
            }

            if (!string.IsNullOrEmpty("autoAudioMute"))
            {
                // Convert.ToBoolean returns false for a null string, so a missing parameter gives
                // false. Text other than true or false (case-insensitive) throws FormatException,
                // which is logged, and the flag falls back to false; for example autoAudioMute=1
                // ends as false.
                try { autoAudioMute = Convert.ToBoolean(nvc.Get("autoAudioMute")); }
                catch (Exception e)
                {
                    log.Error("EXCEPTION schemeCall ---> autoAudioMute " + e.Message);
                    autoAudioMute = false;
                }
            }

            if (!string.IsNullOrEmpty("auoVideoMute"))
            {
                // Same handling as autoAudioMute: a missing value gives false, and unparseable
                // text is logged and gives false.
                try { autoVideoMute = Convert.ToBoolean(nvc.Get("autoVideoMute")); }
                catch (Exception e)
                {
                    log.Error("EXCEPTION schemeCall ---> autoVideoMute " + e.Message);
                    autoVideoMute = false;
                }
            }

            if (!string.IsNullOrEmpty(nvc.Get("quitWhenCallFinish")))
            {
                // A present value turns quitWhenCallFinish on only for a case-insensitive "true";
                // any other present value turns it off, and an absent one keeps the previous
                // setting.
                AppUIState.getIntance().mQuitWhenCallFinish = (nvc.Get("quitWhenCallFinish").Equals("true", StringComparison.OrdinalIgnoreCase)) ? true : false;
            }

            //autoMute
            string autoMute2 = Common.StringHandle.AnalysisCommon(uri.Query, "autoMute=");
            //closeCamera
            string closeCamera = Common.StringHandle.AnalysisCommon(uri.Query, "closeCamera=");

            /************** 两个参数 距客户端尝试保存至数据库（退出后不保存）********************/
            if (string.IsNullOrEmpty(callNumber))      // 入会号 不能为空
            {
                return;
            }
            //accessServer  
            DBAddressInfo addressInfo = GalvelioServiceFactory.getGalvelioService().dbGetServerAddress();
            if (!string.IsNullOrEmpty(nvc.Get("accessServer")))
            {
                accessServer = nvc.Get("accessServer");
                addressInfo.mServerAddress = accessServer;
            }
            //httpPort
            int tempPort;
            string httpPort = nvc.Get("httpPort");
            addressInfo.mHttpPort = (!string.IsNullOrEmpty(httpPort)
                    && Int32.TryParse(httpPort, out tempPort) == true) ? tempPort : addressInfo.mHttpPort;
            //httpsPort
            int tempPort2;
            string httpsPort = nvc.Get("httpsPort");
            addressInfo.mHttpsPort = (!string.IsNullOrEmpty(httpsPort)
                    && Int32.TryParse(httpsPort, out tempPort2) == true) ? tempPort2 : addressInfo.mHttpsPort;

            log.Info(addressInfo.ToString());
            GalvelioServiceFactory.getGalvelioService().setServerAddress(addressInfo);


            // The call number is URL-encoded using the GB2312 code page. ASCII digits such as
            // 119100 stay as they are, and characters outside ASCII become %XX sequences of that
            // encoding's bytes.
            string code = HttpUtility.UrlEncode(callNumber, Encoding.GetEncoding("GB2312"));
            //ok
            DataManager.GetInstance().callNumber = code;
            // Both flags take the raw-query values first and are OR-ed with autoAudioMute and
            // autoVideoMute further down, so either parameter can mute. For example,
            // autoMute=false with autoAudioMute=true leaves the mic muted.
            DataManager.GetInstance().InCallVideoMute = (closeCamera.Equals("true")) ? true : false;
            DataManager.GetInstance().InCallMicMute = (autoMute2.Equals("true")) ? true : false;

            //callPwd
            if (!string.IsNullOrEmpty(callPwd))
            {
                // A password that fails the Base64 check makes the method return, after the server
                // address, call number and mute flags are already stored but before anonymous mode
                // is set. A valid one sets SchemeCallHasPwd and stores the UTF-8 decoded text.
                if (!AppUtils.IsBase64Formatted(callPwd))
                {
                    log.Error("Scheme call------------ password is not Base64 format");
                    return;
                }
                AppUIState.getIntance().SchemeCallHasPwd = true;
                UTF8Encoding encoder = new UTF8Encoding(false);
                Byte[] asciiBytes = Convert.FromBase64String(callPwd);      // 解码
                AppUIState.getIntance().SchemeCallPwd = encoder.GetString(asciiBytes);
            }

            AppUIState.getIntance().mQuitWhenCallFinish = AppUIState.getIntance().mQuitWhenCallFinish;

            DataManager.GetInstance().InCallMicMute |= autoAudioMute;
            DataManager.GetInstance().InCallVideoMute |= autoVideoMute;

            /************** 下面为 本次会话临时保存 ********************/
            //url格式修改, 直接使用url字符串相关信息拼凑
            AppUIState.getIntance().mAnonFulllStr = url;

            // The URL-encoded number goes to both mAnonCodeStr and the view model's
            // AnonymousNumber.
            AppUIState.getIntance().mAnonCodeStr = code;

            //授权设置会议室会议号、会议号不为空，匿名呼叫
            AppUIState.getIntance().mAnonymousLogin = true;
            AppUIState.getIntance().mAnonymousCall = true;

            ViewModelLocator.Instance.LoginVM.AnonymousNumber = code;
            // Both branches set StraightJoinAnonMeeting; they differ only in the name, which is
            // either the URL's displayName (not decoded here) or the Windows user name.
            // AnonymousCallNotify, called below, sets AnonymousName again from DisplayNameTB and
            // may replace it with the Base64-decoded displayName.
            if (!string.IsNullOrEmpty(displayName))
            {
                AppUIState.getIntance().StraightJoinAnonMeeting = true;
                ViewModelLocator.Instance.LoginVM.AnonymousName = displayName;
                log.Info("Scheme call------------ anonymous ---have displayname");
            }
            else
            {
                AppUIState.getIntance().StraightJoinAnonMeeting = true;
                ViewModelLocator.Instance.LoginVM.AnonymousName = Environment.UserName;
                log.Info("Scheme call------------ anonymous ---have no displayname");
            }
            // Repeats OnLoaded's IME setup and anonymous-start sequence directly. mAnonymousLogin
            // was set true a few lines up, so the block below always runs.
            ControlTemplate template = comboUserHistory.Template;
            TextBox tb_ComboBox = (TextBox)template.FindName("PART_EditableTextBox", comboUserHistory);
            if (tb_ComboBox != null)
            {
                tb_ComboBox.SetValue(InputMethod.IsInputMethodEnabledProperty, false);
            }
            if (AppUIState.getIntance().mAnonymousLogin)
            {
                //Splash页
                grid_splash.Visibility = Visibility.Collapsed;
                gridMain.Visibility = Visibility.Visible;

                cbMicControl.IsChecked = DataManager.GetInstance().InCallMicMute;
                cbCameraControl.IsChecked = DataManager.GetInstance().InCallVideoMute;
                AnonymousCallNotify();
                if (AppUIState.getIntance().StraightJoinAnonMeeting && !mNotifyCallIssued)
                {
                    AnonymousCall_Click(null, null);
                }
            }
        }

        public void Show()
        {
            // The close handlers set Visibility to Hidden, so it is reset before base.Show.
            // Because this method hides Window.Show instead of overriding it, only calls made
            // through a LoginWindow reference reach it.
            this.Visibility = Visibility.Visible;
            base.Show();
        }

        public void onLoginResult()
        {
            //刷新验证码
            this.ValidCodeImage_MouseLeftButtonUp(null, null);
        }

        /// <summary>
        /// Also called directly with null arguments, which it ignores; each call creates a new code
        /// object and a new picture.
        /// </summary>
        private void ValidCodeImage_MouseLeftButtonUp(object sender, System.EventArgs e)
        {
            //刷新验证码
            mValidCode = new ValidCode(4, ValidCode.CodeType.Alphas);
            ValidCodeImage.Source = System.Windows.Media.Imaging.BitmapFrame.Create(mValidCode.CreateCheckCodeImage());
        }

        public void AnonymousCallNotify()
        {
            // Fills the anonymous form from mAnonFulllStr and switches to the anonymous panel.
            // mNotifyCallIssued is reset to false first and becomes true only when a displayName
            // value decodes from Base64 and AnonymousCall_Click has run.
            log.Info("---jdoe---: AnonymousCallNotify");
            mNotifyCallIssued = false;

            // An addr value is used only when it is non-empty and passes the Base64 check. It is
            // decoded as UTF-8 into AppUIState.AddressInfo and pushed to the service; any other
            // value is ignored.
            string addrStr = Common.StringHandle.AnalysisCommon(AppUIState.getIntance().mAnonFulllStr, "addr=");
            string displayName;

            //匿名呼叫 服务器地址处理
            if (addrStr != null && addrStr.Length > 0 && AppUtils.IsBase64Formatted(addrStr))
            {
                Byte[] outputb = Convert.FromBase64String(addrStr);
                UTF8Encoding encoder = new UTF8Encoding(false);
                string serverAddr = encoder.GetString(outputb);
                AppUIState.getIntance().AddressInfo.mServerAddress = serverAddr;

                GalvelioServiceFactory.getGalvelioService().setServerAddress(AppUIState.getIntance().AddressInfo);
            }
            //匿名会议号
            if (AppUIState.getIntance().mAnonFulllStr.IndexOf("code=") > -1)
            {
                string conferenceNumberStr = Common.StringHandle.AnalysisCommon(AppUIState.getIntance().mAnonFulllStr, "code=");
                CallNumberTB.Text = conferenceNumberStr;
            }
            //匿名呼叫、匿名名称设置
            ((LoginViewModel)this.DataContext).AnonymousNumber = CallNumberTB.Text;

            ((LoginViewModel)this.DataContext).AnonymousName = DisplayNameTB.Text;
            //切换面板
            gridAnonymousLogin.Visibility = Visibility.Visible;
            // Shows the anonymous panel without changing the splash or main grid visibility;
            // OnLoaded and unLoginAnonymousCall switch those before calling.
            gridNormalLogin.Visibility = Visibility.Collapsed;
            //获取昵称
            displayName = Common.StringHandle.AnalysisCommon(AppUIState.getIntance().mAnonFulllStr, "displayName=");
            // FromBase64String throws FormatException on invalid input. That exception is caught
            // and logged, which leaves the name box unchanged and starts no call.
            if (displayName != null && displayName.Length > 0)
            {
                try
                {
                    Byte[] outputb = Convert.FromBase64String(displayName);
                    UTF8Encoding encoder = new UTF8Encoding(false);
                    DisplayNameTB.Text = encoder.GetString(outputb);
                    ((LoginViewModel)this.DataContext).AnonymousName = DisplayNameTB.Text;
                    log.Info("AnonymousCallNotify name: " + displayName + ", base64:" + DisplayNameTB.Text + "===");
                    AnonymousCall_Click(null, null);
                    // Set only after AnonymousCall_Click returns normally; callers read it to
                    // avoid starting a second call.
                    mNotifyCallIssued = true;
                }
                catch (Exception e)
                {
                    log.Info("AnonymousCallNotify exception: " + e.ToString());
                }
            }
        }

        public void InitLoginWindow()
        {
            // Copies the stored server address into the view model, then sets the visibility of
            // the two links and the login button margin.
            LoginViewModel loginVM = this.DataContext as LoginViewModel;
            loginVM.PrivateServerAddress = GalvelioServiceFactory.getGalvelioService().dbGetServerAddress().mServerAddress;

            // The second block below sets both links again in every branch, so it decides their
            // final visibility.
            if (GlobalDefs.ServerHost.Equals(GalvelioServiceFactory.getGalvelioService().dbGetServerAddress()))
            {
                if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().MitaRoCustomizedName))
                {
                    tbForgetPassword.Visibility = Visibility.Collapsed;
                    tbRegisterAccount.Visibility = Visibility.Collapsed;
                }
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().ValsaZaCustomizedName))
                {
                    tbForgetPassword.Visibility = Visibility.Collapsed;
                    tbRegisterAccount.Visibility = Visibility.Collapsed;
                }
                else
                {
                    tbForgetPassword.Visibility = Visibility.Visible;
                    tbRegisterAccount.Visibility = Visibility.Visible;
                }
            }
            else
            {
                tbForgetPassword.Visibility = Visibility.Collapsed;
                tbRegisterAccount.Visibility = Visibility.Collapsed;
            }

            // Builds where s_IsPub is false show the server field, use a 20 px margin and hide
            // both links. ValsaZa hides the field and links with a 20 px margin. Every other case
            // shows both links with a 52 px margin.
            if (!AppUtils.s_IsPub)
            {
                loginVM.ServerAddressDisplay = true;
                NormalLoginButton.Margin = new Thickness(0, 20, 0, 0);
                tbForgetPassword.Visibility = Visibility.Collapsed;
                tbRegisterAccount.Visibility = Visibility.Collapsed;
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().ValsaZaCustomizedName))
            {
                loginVM.ServerAddressDisplay = false;
                NormalLoginButton.Margin = new Thickness(0, 20, 0, 0);
                tbForgetPassword.Visibility = Visibility.Collapsed;
                tbRegisterAccount.Visibility = Visibility.Collapsed;
            }
            else
            {
                loginVM.ServerAddressDisplay = false;
                NormalLoginButton.Margin = new Thickness(0, 52, 0, 0);
                tbForgetPassword.Visibility = Visibility.Visible;
                tbRegisterAccount.Visibility = Visibility.Visible;
            }
        }

        #region Event Handlers 事件处理
        private void Window_Closed(object sender, EventArgs e)
        {
            // Matches BtnMainClose_Click: the window is hidden and taken out of the taskbar.
            this.ShowInTaskbar = false;
            this.Visibility = Visibility.Hidden;
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check. Dragging is limited
            // to the top 80 px of the window.
            if ((e.LeftButton == MouseButtonState.Pressed) && (e.GetPosition(this).Y < 80))
                this.DragMove();
        }
        #endregion

        //default section
        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing only hides the window and removes it from the taskbar, so the same instance
            // can be shown again through Show.
            this.ShowInTaskbar = false;
            this.Visibility = Visibility.Hidden;
        }

        private void BtnMainMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void listItem_Click(object sender, RoutedEventArgs e)
        {
            // Each history entry's delete button carries that entry as its DataContext, and the
            // entry's position in comboUserHistory.Items is the index given to DeleteHistory.
            // IndexOf returns -1 when the entry is not found.
            Button btn = sender as Button;
            int index = comboUserHistory.Items.IndexOf(btn.DataContext);
            ((LoginViewModel)this.DataContext).DeleteHistory(index);
        }

        private void comboUserHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cbCountryCode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void tbAbout_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The About window is owned by this one, so it stays above it and minimizes with it;
            // it opens modeless.
            tbMenu.IsChecked = false;
            AboutWindow about = new AboutWindow();
            about.Owner = this;
            about.Show();
        }

        private void tbServer_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The server settings window opens modally and centred on this window.
            tbMenu.IsChecked = false;
            ServerSetWindow serverSet = new ServerSetWindow();
            serverSet.Owner = this;
            serverSet.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            serverSet.ShowDialog();
        }
        private void tbProxy_MouseUp(object sender, MouseButtonEventArgs e)
        {
            AppUIState.getIntance().OpenProxySetWindow();
        }

        //激活注册界面
        private void register_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ignored while a login is in progress. Otherwise the menu closes, the main grid
            // replaces the splash, and the register variant of the shared panel opens.
            if(((LoginViewModel)this.DataContext).LoginState == ELoginState.E_LOGIN_LOGING) return;
            tbMenu.IsChecked = false;
            grid_splash.Visibility = Visibility.Collapsed;
            gridMain.Visibility = Visibility.Visible;
            SetRegisterStatus(false);
        }

        //激活忘记密码界面
        private void forgetPassword_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same guard and screen switch as register, but opens the forgot-password variant.
            if (((LoginViewModel)this.DataContext).LoginState == ELoginState.E_LOGIN_LOGING) return;
            tbMenu.IsChecked = false;
            grid_splash.Visibility = Visibility.Collapsed;
            gridMain.Visibility = Visibility.Visible;
            SetRegisterStatus(true);
        }

        private void comboUserHistory_DropDownClosed(object sender, EventArgs e)
        {
            ((LoginViewModel)this.DataContext).onDropClosed();
        }

        public void NormalLogin_Click(object sender, RoutedEventArgs e)
        {
            // Only the RENREDEX key compares the typed image code, and it ignores case: typing
            // abcd matches ABCD. A mismatch regenerates the picture and reports through
            // ValidCodeError without logging in.
            log.Info("---jdoe---:　NormalLogin_Click ValidCodeTB: " + ValidCodeTB.Text + ", mValidCode:" + mValidCode.CheckCode);
            if(AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().RENREDEXCustomizedName) &&
                !ValidCodeTB.Text.ToUpper().Equals(mValidCode.CheckCode.ToUpper()))
            {        //验证码错误
                this.ValidCodeImage_MouseLeftButtonUp(null, null);
                ((LoginViewModel)this.DataContext).ValidCodeError();
            }
            else
            {
                //必须代码，否则会出现之前匿名登录留下的相关数据影响，无法正常登录。
                AppUIState.getIntance().mAnonFulllStr = string.Empty;
                AppUIState.getIntance().mAnonCodeStr = string.Empty;
                ((LoginViewModel)this.DataContext).AnonymousNumber = string.Empty;
                ((LoginViewModel)this.DataContext).AnonymousName = string.Empty;
                // The address is saved only when the server field is visible, which
                // InitLoginWindow enables for builds where s_IsPub is false.
                if (((LoginViewModel)this.DataContext).ServerAddressDisplay)
                    ((LoginViewModel)this.DataContext).SaveAddressInfo.Execute(null);
                ((LoginViewModel)this.DataContext).reLogin();//登录验证
            }
        }

        //激活匿名呼叫界面
        private void AnonymousLogin_MouseLeftButtonUp(object sender, EventArgs e)
        {            
            // Ignored while a login is in progress; otherwise it focuses the number box, sets the
            // anonymous title, and swaps the panels.
            if (((LoginViewModel)this.DataContext).LoginState == ELoginState.E_LOGIN_LOGING) return;            
            CallNumberTB.Focus();
            //Title
            tbTitle.Text = (string)Application.Current.FindResource("anonymousCall");
            //切换面板
            gridAnonymousLogin.Visibility = Visibility.Visible;
            gridNormalLogin.Visibility = Visibility.Collapsed;
        }
        private void AnonymousCall_Click(object sender, EventArgs e)
        {
            log.Info("AnonymousCall_Click begin ");
            // Reads the text boxes, not the view model. When both are empty, the error text
            // reports the empty number, because that check comes first.
            string callNumberStr = CallNumberTB.Text;
            string displayName = DisplayNameTB.Text;
            if (displayName.Length <= 0 || callNumberStr.Length <= 0)
            {
                log.Info("AnonymousCall_Click, displayname or callNumber is null ");
                ((LoginViewModel)this.DataContext).LoginState = FenmeVex.ViewModel.ELoginState.E_LOGIN_FAIL_UNKNOWN;
                if (callNumberStr.Length <= 0)
                    ((LoginViewModel)this.DataContext).LoginErrorText = (string)Application.Current.FindResource("anonCallNumberIsNull");
                else
                    ((LoginViewModel)this.DataContext).LoginErrorText = (string)Application.Current.FindResource("anonCallNameIsNull");
                return;
            }
            //非法字符校验
            bool illegalChar = Regex.IsMatch(displayName, @"[\;\:\,\=\-\(\)\@\#*\\\r\n\t\]\[\}\{]+");
            illegalChar = illegalChar || Regex.IsMatch(callNumberStr, @"[\;\:\,\=\-\(\)\@\#*\\\r\n\t\]\[\}\{]+");
            if (illegalChar)
            {
                log.Info("AnonymousCall_Click, displayname or callNumber is not valid ");
                ((LoginViewModel)this.DataContext).LoginState = FenmeVex.ViewModel.ELoginState.E_LOGIN_FAIL_UNKNOWN;
                ((LoginViewModel)this.DataContext).LoginErrorText = (string)Application.Current.FindResource("displayIllegalCharHint");
                return;
            }

            
            // IsChecked.Value requires both checkboxes to hold true or false rather than null.
            DataManager.GetInstance().InCallVideoMute = cbCameraControl.IsChecked.Value;
            DataManager.GetInstance().InCallMicMute = cbMicControl.IsChecked.Value;

            AppUIState.getIntance().mAnonymousLogin = true;
            AppUIState.getIntance().mAnonymousCall = true;

            // Replaces mAnonCodeStr with the text as typed, overwriting the URL-encoded value that
            // unLoginAnonymousCall may have stored.
            AppUIState.getIntance().mAnonCodeStr = callNumberStr;

            // Starts the anonymous login through the service with the validated name, then hides
            // this window.
            GalvelioServiceFactory.getGalvelioService().restAnonymousLogin(displayName);
            this.Hide();
        }

        /// <summary>
        /// Two handlers share this name and differ in their second parameter type. This one returns
        /// to the normal login panel inside the main grid; the RoutedEventArgs one below goes back
        /// to the splash.
        /// </summary>
        private void AnonymousCancel_CLick(object sender, EventArgs e)
        {
            //Title
            tbTitle.Text = "";
            comboUserHistory.Focus();
            //切换面板
            gridAnonymousLogin.Visibility = Visibility.Collapsed;
            gridNormalLogin.Visibility = Visibility.Visible;
        }

        //isForgot true:忘记密码，false:注册
        public void SetRegisterStatus(bool isForgot = false)
        {
            ((LoginViewModel)this.DataContext).IsForgotStat = isForgot;
            // Setting the error-hint row's height to zero hides login errors while the register
            // view is shown; Step1PrevBtn_Click restores it to 35. Both modes share gridRegister
            // and its steps, and isForgot swaps the title, agreement panel, password input and
            // visible verify button.
            rowLoginErrorHintGrid.Height = new GridLength(0);
            gridNormalLogin.Visibility = Visibility.Collapsed;
            gridRegister.Visibility = Visibility.Visible;
            if (isForgot)
            {
                tbTitle.Text = (string)Application.Current.FindResource("forgotPasswdTitle");
                ServiceAgreementSP.Visibility = Visibility.Collapsed;
                ForgotPasswordVerifyBtn.Visibility = Visibility.Visible;
                ForgotPasswordInput.Visibility = Visibility.Visible;
                RegisterVerifyBtn.Visibility = Visibility.Collapsed;
            }
            else
            {
                tbTitle.Text = (string)Application.Current.FindResource("registerTitle");
                ServiceAgreementSP.Visibility = Visibility.Visible;
                ForgotPasswordVerifyBtn.Visibility = Visibility.Collapsed;
                ForgotPasswordInput.Visibility = Visibility.Collapsed;
                RegisterVerifyBtn.Visibility = Visibility.Visible;
            }
        }

        public void onRestChangedPasswordResult(RestAPIResults result)
        {
            // On success it logs in with AppUIState.LoginPassword and resets the register UI
            // through Step1PrevBtn_Click. On failure, error 2034 shows only the verification-code
            // hint; any other error hides that hint and shows the reset-password hint.
            if (result == RestAPIResults.NoError)
            {
                ((LoginViewModel)this.DataContext).LoginByRegister(AppUIState.getIntance().LoginPassword);
                Step1PrevBtn_Click(null, null);
            }
            else
            {
                if(result == RestAPIResults.E_403_2034_VertifyCodeError){ //密码重置验证码错误
                    tbVerificationCodeInputErrorHint.Visibility = Visibility.Visible;
                }
                else{
                    tbVerificationCodeInputErrorHint.Visibility = Visibility.Collapsed;
                    tbResetPasswdInputErrorHint.Visibility = Visibility.Visible;
                }
                
            }
        }

        public void onRestGetVerificationCodeResult(RestAPIResults result)
        {
            // Success moves from step 1 to step 2 and starts the resend timer. Each failure code
            // chooses its own hint text, and both MaxRequestTimes codes share one. A code not
            // listed keeps the hint's previous text but still shows it.
            if (result == RestAPIResults.NoError)
            {
                RegisterStep1.Visibility = Visibility.Collapsed;
                RegisterStep2.Visibility = Visibility.Visible;
                ((LoginViewModel)this.DataContext).StartResendTimer();
            }
            else
            {
                if (result == RestAPIResults.E_403_2030_PhoneNumberError)            //手机号输入有误重新输入
                    tbCellphoneInputErrorHint.Text = (string)Application.Current.FindResource("TBCellphoneInputErrorHint");
                else if (result == RestAPIResults.E_403_2032_AlreadyRegistered) //手机号已存才，直接登录
                    tbCellphoneInputErrorHint.Text = (string)Application.Current.FindResource("TBVerificationCodeErrorAlreadyExistedHint");
                else if (result == RestAPIResults.E_403_2033_PhoneNumberNull)          //手机号为空
                    tbCellphoneInputErrorHint.Text = (string)Application.Current.FindResource("TBVerificationCodeErrorNumberNullHint");
                else if (result == RestAPIResults.E_403_2036_NotRegistered)       //手机号未注册
                    tbCellphoneInputErrorHint.Text = (string)Application.Current.FindResource("TBVerificationCodeErrorNotRegisteredHint");
                else if (result == RestAPIResults.E_403_2035_MaxRequestTimes      //发送验证码超过最大发送次数
                    || result == RestAPIResults.E_403_4101_MaxRequestTimes)
                    tbCellphoneInputErrorHint.Text = (string)Application.Current.FindResource("TBVerificationCodeErrorMaxTimesHint");
                tbCellphoneInputErrorHint.Visibility = Visibility.Visible;
            }
        }

        public void onRestVerifyVerificationCodeResult(RestAPIResults result)
        {
            // Success moves from step 2 to step 3; any failure shows the verification-code hint.
            if (result == RestAPIResults.NoError)
            {
                RegisterStep2.Visibility = Visibility.Collapsed;
                RegisterStep3.Visibility = Visibility.Visible;
            }
            else
            {
                tbVerificationCodeInputErrorHint.Visibility = Visibility.Visible;
            }
        }

        public void onRestRegisterResult(RestAPIResults result)
        {
            // Success logs in with the newly registered account and resets the register UI. Error
            // 3080 shows the password hint, 600001 shows the email-exists text, and any other
            // error shows the general email hint.
            if (result == RestAPIResults.NoError)
            {
                ((LoginViewModel)this.DataContext).LoginByRegister();
                Step1PrevBtn_Click(null, null);
            }
            else
            {
                if (result == RestAPIResults.E_400_3080_InvalidPassword)
                {
                    tbRegisterPasswordErrorHint.Visibility = Visibility.Visible;
                }
                else if (result == RestAPIResults.E_40X_600001_EmailExist)
                {
                    tbEmailInputErrorHint.Text = (string)Application.Current.FindResource("TBEmailExistErrorHint");
                    tbEmailInputErrorHint.Visibility = Visibility.Visible;

                }
                else
                {
                    tbEmailInputErrorHint.Text = (string)Application.Current.FindResource("TBEmailInputErrorHint");
                    tbEmailInputErrorHint.Visibility = Visibility.Visible;
                }
            }
        }

        public void onRestCheckRegisterFormatResult(RestAPIResults result)
        {
            // A passed format check goes on to RegisterAccountFuc; any failure shows the general
            // email hint.
            if (result == RestAPIResults.NoError)
            {
                ((LoginViewModel)this.DataContext).RegisterAccountFuc();
            }
            else
            {
                tbEmailInputErrorHint.Text = (string)Application.Current.FindResource("TBEmailInputErrorHint");
                tbEmailInputErrorHint.Visibility = Visibility.Visible;
            }
        }

        private void Step1NextBtn_Click(object sender, RoutedEventArgs e)
        {
            //手机号检查并获取验证码在LoginViewModel中执行
            bool match = Regex.IsMatch(tbRegisterCellphone.Text, @"^[0-9]\d*$");
            if (!match)
            {
                tbCellphoneInputErrorHint.Visibility = Visibility.Visible;
            }
            else
            {
                tbCellphoneInputErrorHint.Visibility = Visibility.Collapsed;
                ((LoginViewModel)this.DataContext).Register.Execute(null);
            }
        }

        /// <summary>
        /// Puts the whole register flow back to its start: step 1, error row restored to 35 px,
        /// normal login panel shown, all six hints hidden, and the view model's register data
        /// cleared. The success callbacks also call it.
        /// </summary>
        private void Step1PrevBtn_Click(object sender, RoutedEventArgs e)
        {
            tbTitle.Text = string.Empty;
            RegisterStep1.Visibility = Visibility.Visible;
            RegisterStep2.Visibility = Visibility.Collapsed;
            RegisterStep3.Visibility = Visibility.Collapsed;
            //切换面板
            rowLoginErrorHintGrid.Height = new GridLength(35);
            gridNormalLogin.Visibility = Visibility.Visible;
            gridRegister.Visibility = Visibility.Collapsed;
            //隐藏提示语
            tbCellphoneInputErrorHint.Visibility = Visibility.Collapsed;
            tbVerificationCodeInputErrorHint.Visibility = Visibility.Collapsed;
            tbResetPasswdInputErrorHint.Visibility = Visibility.Collapsed;
            tbRegisterNameErrorHint.Visibility = Visibility.Collapsed;
            tbRegisterPasswordErrorHint.Visibility = Visibility.Collapsed;
            tbEmailInputErrorHint.Visibility = Visibility.Collapsed;
            //repository data
            ((LoginViewModel)this.DataContext).RegisterInfoClear();
        }

        private void Step2NextBtn_Click(object sender, RoutedEventArgs e)
        {
            //验证码检查并检查结果在LoginViewModel中执行
            bool match = Regex.IsMatch(tbRegisterVerificationCode.Text, @"^[0-9]\d*$");
            if (tbRegisterVerificationCode.Text.Length <= 0 || !match)
            {
                tbVerificationCodeInputErrorHint.Visibility = Visibility.Visible;
            }
            else
            {
                tbVerificationCodeInputErrorHint.Visibility = Visibility.Collapsed;
                ((LoginViewModel)this.DataContext).VerityCode.Execute(null);
            }
        }

        private void Step2PrevBtn_Click(object sender, RoutedEventArgs e)
        {
            // Goes back one step and leaves any hints as they were.
            RegisterStep1.Visibility = Visibility.Visible;
            RegisterStep2.Visibility = Visibility.Collapsed; ;
        }

        private void Step3CompleteBtn_Click(object sender, RoutedEventArgs e)
        {
            //昵称必填，非法字符检查
            bool illegalChar = Regex.IsMatch(tbRegisterName.Text, @"[\;\:\,\=\-\(\)\@\#*\\\r\n\t\]\[\}\{]+");
            if (illegalChar || tbRegisterName.Text.Length <= 0)
            {
                tbRegisterNameErrorHint.Visibility = Visibility.Visible;
            }
            else
            {
                tbRegisterNameErrorHint.Visibility = Visibility.Collapsed;
                //密码校验，6-16个英文字符或者半角数字
                if (tbRegisterPassword.Text.Length < 6 || tbRegisterPassword.Text.Length > 16)
                {
                    tbRegisterPasswordErrorHint.Visibility = Visibility.Visible;
                }
                else
                {
                    tbRegisterPasswordErrorHint.Visibility = Visibility.Collapsed;
                    //邮箱校验
                    if (tbRegisterEmail.Text.Length <= 0)
                    {
                        tbEmailInputErrorHint.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        tbEmailInputErrorHint.Visibility = Visibility.Collapsed;
                        ((LoginViewModel)this.DataContext).RegisterUserInfo.Execute(null);
                    }
                }
            }
        }

        private void Step3PrevBtn_Click(object sender, RoutedEventArgs e)
        {
            // Goes back from step 3 to step 2 without clearing entered data.
            RegisterStep2.Visibility = Visibility.Visible;
            RegisterStep3.Visibility = Visibility.Collapsed;
        }

        private void ResetPasswordBtn_Click(object sender, RoutedEventArgs e)
        {
            // Forgot-password path: the code must be digits only and the new password 6 to 16
            // characters. Only then are both hints hidden and VerityCode run.
            bool match = Regex.IsMatch(tbRegisterVerificationCode.Text, @"^[0-9]\d*$");
            if (tbRegisterVerificationCode.Text.Length <= 0 || !match)
            {
                tbVerificationCodeInputErrorHint.Visibility = Visibility.Visible;
            }
            else if (tbForgotPassword.Text.Length < 6 || tbForgotPassword.Text.Length > 16)
            {
                tbResetPasswdInputErrorHint.Visibility = Visibility.Visible;
            }
            else
            {
                tbResetPasswdInputErrorHint.Visibility = Visibility.Collapsed;
                tbVerificationCodeInputErrorHint.Visibility = Visibility.Collapsed;
                ((LoginViewModel)this.DataContext).VerityCode.Execute(null);
            }
        }

        private void TorreraProtocol_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The agreement page is opened through Process.Start. Any failure is logged as a
            // warning and swallowed, so the window keeps working.
            try
            {
                if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().LorleliaCustomizedName))
                    Process.Start(ServiceAgreementLorlelia);
                else
                    Process.Start("http://www.vendor.example/forum/tos");
            }
            catch (Exception ex)
            {
                log.Warn("fail to open forgetPassword url " + ex.Message);
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Leaves the splash for the main grid with the anonymous panel showing; HandleLoginView
        /// does the same but shows the normal panel.
        /// </summary>
        private void HandleJoinInMeeting(object sender, RoutedEventArgs e) {
            grid_splash.Visibility = Visibility.Collapsed;
            gridMain.Visibility = Visibility.Visible;
            gridNormalLogin.Visibility = Visibility.Collapsed;
            gridAnonymousLogin.Visibility = Visibility.Visible;

        }
        private void HandleLoginView(object sender, RoutedEventArgs e) {
            grid_splash.Visibility = Visibility.Collapsed;
            gridMain.Visibility = Visibility.Visible;
            gridNormalLogin.Visibility = Visibility.Visible;
            gridAnonymousLogin.Visibility = Visibility.Collapsed;
        }
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs on left-button down, which DragMove requires.
            this.DragMove();
        }
        /// <summary>
        /// Returns to the splash and hides both panels; NormalLoginButtonCancel does the same.
        /// </summary>
        private void AnonymousCancel_CLick(object sender, RoutedEventArgs e) {
            grid_splash.Visibility = Visibility.Visible;
            gridMain.Visibility = Visibility.Collapsed;
            gridAnonymousLogin.Visibility = Visibility.Collapsed;
            gridNormalLogin.Visibility = Visibility.Collapsed;
        }
        private void NormalLoginButtonCancel(object sender, RoutedEventArgs e)
        {
            grid_splash.Visibility = Visibility.Visible;
            gridMain.Visibility = Visibility.Collapsed;
            gridAnonymousLogin.Visibility = Visibility.Collapsed;
            gridNormalLogin.Visibility = Visibility.Collapsed;
        }

        private void tbRegisterCellphone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any typed text containing a non-digit is marked handled and dropped whole, so a
            // composition such as 12a is rejected as a unit.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }

        private void comboUserHistory_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Editing the account name drops a remembered password: StorePassword is turned off
            // and the box emptied, which also empties the view model's Password through
            // passwordBox_PasswordChanged. The view model then looks up the new name.
            if (((LoginViewModel)this.DataContext).StorePassword)
            {
                ((LoginViewModel)this.DataContext).StorePassword = false;
                passwordBox.Password = "";
            }
            ((LoginViewModel)this.DataContext).UpdateCurrentUsersInfo(comboUserHistory.Text);
        }

        /// <summary>
        /// Keeps the view model's Password in step with the box, working with the PropertyChanged
        /// handler set up in the constructor.
        /// </summary>
        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((LoginViewModel)this.DataContext).Password = passwordBox.Password;
        }

        private void passwordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the password box acts like the login button: focus moves to NormalLoginBtn,
            // then NormalLogin_Click runs with the key event as its argument.
            if (e.Key == Key.Return)
            {
                NormalLoginBtn.Focus();
                NormalLogin_Click(sender, e);
            }
        }
    }
}
