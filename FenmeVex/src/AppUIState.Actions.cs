/*
 * Coordinates the client's windows, tray icon, startup configuration, URL-launched calls,
 * anonymous-meeting notifications and upgrade checks through the shared service returned by
 * GalvelioServiceFactory. init applies the stored proxy, customer key and server address before it
 * issues the first REST requests, then builds the tray icon whose menu and double-click lead back
 * into NotifyIconShow. Calls begin in SchemeCall, AnonymousCallNotify or onValidatePassword and go
 * through PrepareToMakeCall, which pairs a REST call-URL request with a 30-second "preparing"
 * popup. Work that arrives off the UI thread is marshalled through mAppDispatcher, so
 * InitAppDispather must run before any of those methods.
 */
using System;

using System.Windows;
using System.Windows.Input;

using VellaLix.Service;
using VellaLix.Service.Types;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using VellaLix.Module.DataCenter;
using VellaLix.Module.WebSocket;
using WinXYSDK;

using FenmeVex.Locator;
using FenmeVex.View;
using FenmeVex.View.Common;
using FenmeVex.ViewModel;

using Microsoft.Win32;
using FenmeVex.View.Utils;

using System.Windows.Threading;
using log4net;
using System.Text.RegularExpressions;
using System.Web;
using UICommons;
using System.Text;


namespace FenmeVex
{
    partial class AppUIState : IGalvelioServiceObserver,
        INativeMediaCallbacks, ILogUploaderCallbacks, IRestAPICallBacks, IDatabaseMgrCallbacks, IAccessMgrCallbacks, IWinXYSDKCallbacks, IWhiteboardMgrCallbacks, IAnnotationMgrCallbacks, IWinNetToolCallbacks
    {
        #region 登录栏窗口

        /// <summary>
        /// Queued asynchronously on the UI dispatcher, so the null check on mMainCtlWindow runs
        /// when the work item executes, not when this method is called; if the window has been
        /// closed and cleared by then, nothing happens.
        /// </summary>
        public void ReleaseLocalCamera()
        {
            // mAppDispatcher is only assigned by InitAppDispather; BeginInvoke returns at once
            // without waiting for the camera to be released.
            mAppDispatcher.BeginInvoke((Action)(() =>
            {
                if (null != mMainCtlWindow)
                    mMainCtlWindow.ReleaseLocalCamera();
            }));
        }

        /// <summary>
        /// Same deferred pattern as ReleaseLocalCamera: the main window's web folders are cleaned
        /// on the UI thread, and only if the window still exists at that moment.
        /// </summary>
        public void CleanFolersWeb()
        {
            mAppDispatcher.BeginInvoke((Action)(() =>
            {
                if (null != mMainCtlWindow)
                    mMainCtlWindow.CleanFolersWeb();
            }));
        }

        // 设置控制窗口变灰
        public void SetMainWindowShadow(double value)
        {
            // While the login window is the active window, the main window is left exactly as it
            // is. This covers anonymous login and anonymous calls, which bring the login window
            // forward.
            if (null != mLoginWindow && mLoginWindow.IsActive == true)
            {
                // 如果是匿名登录成功和匿名呼会跳登录窗口，如果当前窗口是login的话，就直接return
                return;
            }
            else if (null != mMainCtlWindow && mMainCtlWindow.mIsClosed == false)
            {
                // Any value other than exactly 1 both dims and disables the window; for example,
                // 0.5 gives a half-transparent window that takes no input. Passing 1 re-enables
                // it, restores it from minimized and shows it.
                mMainCtlWindow.Opacity = value;
                // The comparison is exact, so a value such as 0.999 still counts as "shadowed" and
                // keeps the window disabled.
                if (value != 1)
                {
                    mMainCtlWindow.IsEnabled = false;
                }
                else
                {
                    mMainCtlWindow.IsEnabled = true;
                    mMainCtlWindow.WindowState = WindowState.Normal;
                    mMainCtlWindow.Show();
                }
               
            }
        }

        /// <summary>
        /// Returns false when no call session window is open, so callers cannot tell "no call"
        /// apart from the state the window reports as false.
        /// </summary>
        public bool CameraMuteStatus()
        {
            if (mCallSessionWindow != null)
            {
                return mCallSessionWindow.GetCameraStatus();
            }
            return false;
        }

        /// <summary>
        /// 设置呼叫会话窗口状态
        /// </summary>
        public void SetCallWindowEnableStatus(bool isEnable)
        {
            // Does nothing when no call is in progress; the window itself decides what enabling or
            // disabling means.
            if (null != mCallSessionWindow)
            {
                mCallSessionWindow.SetWindowEnableStatus(isEnable);
            }
        }

        /// <summary>
        /// 设置呼叫会话窗口布局模式
        /// </summary>
        public void SetCallWindowLayoutMode()
        {
            if (null != mCallSessionWindow)
            {
                mCallSessionWindow.LayoutModeChanged();
            }
        }
        // 设置登录窗口变灰
        public void SetLoginWindowShadow(double value)
        {
            // Unlike SetMainWindowShadow, this applies even when the login window is not active,
            // and it never shows or restores the window.
            if (null != mLoginWindow)
            {
                 mLoginWindow.Opacity = value;
                // 设备界面不可操作
                if (value != 1)
                    mLoginWindow.IsEnabled = false;
                else
                    mLoginWindow.IsEnabled = true;
            }
        }

        // 匿名登录定制开始，别人打过来匿名会议，如果是登录状态下，直接弹出登陆窗口，如果是未登录状态，弹出等待界面。
        public void SetAnonymousCallErrorHint(bool isLoginFailed)
        {
            ((LoginViewModel)mLoginWindow.DataContext).AnonCallFailed(isLoginFailed);
            // Casts the login window's DataContext to LoginViewModel and needs mLoginWindow to
            // exist; the failure hint is set before the window is shown, so it is already in place
            // when the window appears.
            mLoginWindow.Show();
        }

        #endregion

#region 升级检查

        /// <summary>
        /// 检查代理配置
        /// </summary>
        private void CheckProxyConfig()
        {
            // The service returns the stored proxy settings as a JSON string; when that string is
            // null or empty, ProxyInfo keeps whatever value it already had.
            string proxyStr = GalvelioServiceFactory.getGalvelioService().dbGetProxyInfo();
            if (!string.IsNullOrEmpty(proxyStr))
            {
                // Three independent proxy kinds are read from the same record: web
                // (type/host/port), media (udpType/udpHost/udpPort) and SOCKS5. Each is applied
                // only when its own type flag equals 1 and its host is set.
                ProxyInfo = (DBProxyInfo)VellaLix.Utils.Common.JsonUtil.toObject(proxyStr, typeof(DBProxyInfo));
                if (ProxyInfo != null)
                {
                    if (ProxyInfo.type == 1 && ProxyInfo.host != null && ProxyInfo.host.Length > 0 && ProxyInfo.port > 0)
                    {
                        GalvelioServiceFactory.getGalvelioService().setWebProxy(ProxyInfo.host, ProxyInfo.port, 1024);
                        // The embedded browser receives the same web proxy as "host:port", so host
                        // h with port 8080 becomes "h:8080".
                        AppUtils.SetWebbrowserProxy(ProxyInfo.host + ":" + ProxyInfo.port);
                    }
                    // The media proxy is handed only to the service; the browser proxy is not
                    // changed here.
                    if (ProxyInfo.udpType == 1 && ProxyInfo.udpHost != null && ProxyInfo.udpHost.Length > 0 &&
                        ProxyInfo.udpPort > 0)
                        GalvelioServiceFactory.getGalvelioService().setMediaProxy(ProxyInfo.udpHost, ProxyInfo.udpPort);

                    if (ProxyInfo.socks5Type == 1 && !string.IsNullOrEmpty(ProxyInfo.socks5Host) &&
                        !string.IsNullOrEmpty(ProxyInfo.socks5Port + ""))
                    {
                        GalvelioServiceFactory.getGalvelioService().setSOCKS5ProxyParm(ProxyInfo.socks5Host, ProxyInfo.socks5Port,
                            ProxyInfo.username, ProxyInfo.password);
                    }
                }
                else
                {
                    // Deserialization produced null, so the raw string is logged and ProxyInfo is
                    // reset to an empty DBProxyInfo, which gives later readers a non-null object.
                    log.Error($"The proxyStr from dbGetProxyInfo is{proxyStr}");
                    ProxyInfo = new DBProxyInfo();
                }
            }

        }
        /// <summary>
        /// 检查服务器地址配置
        /// </summary>
        public void CheckServerAddress()
        {

            // mAddressinfo holds the stored server address and ports; it stays in this object
            // after the call and is what gets pushed to the service at the end.
            mAddressinfo = GalvelioServiceFactory.getGalvelioService().dbGetServerAddress();
            string getedserverAddress = mAddressinfo.mServerAddress;
            string _hostString = GlobalDefs.ServerHost;
           
            // Only in the public build is the stored address replaced by GlobalDefs.ServerHost,
            // and only when it is null, empty or already equal to that host. In that case the
            // database is rewritten with the default host; a custom address is left untouched.
            if (AppUtils.s_IsPub)
            {
                if (_hostString.Equals(getedserverAddress) || getedserverAddress == null || getedserverAddress == string.Empty)
                {
                    getedserverAddress = _hostString;
                    mAddressinfo.mServerAddress = _hostString;
                    GalvelioServiceFactory.getGalvelioService().dbUpdateServerAddress(mAddressinfo);
                    mAddressinfo.mServerAddress = getedserverAddress;
                }
            }

            log.Info("The server port is http port: " + mAddressinfo.mHttpPort + ",https port: " + mAddressinfo.mHttpsPort);
            // The service is given the address on every call, whether or not it was rewritten
            // above, together with the stored HTTP and HTTPS ports that were just logged.
            GalvelioServiceFactory.getGalvelioService().setServerAddress(mAddressinfo);

        }

        /// <summary>
        /// Application.FindResource throws when the key is not found, so callers must pass a key
        /// that exists in the application resources.
        /// </summary>
        public string GetStringFromResource(string stringId)
        {
            return Application.Current.FindResource(stringId).ToString();
        }
        /// <summary>
        /// 工具标志
        /// </summary>
        private string CheckCustomerKey()
        {
            // Reading CustomerizedKey can also switch on PasswordEnhancementMode; the key is sent
            // to the service before the title is chosen.
            string customerKey = CustomerizedKey;
            GalvelioServiceFactory.getGalvelioService().setCustomerKey(customerKey);

            string winTitle = (string)Application.Current.FindResource("UserWindowTitle");
            // The customized names are compared in order, and the first match picks its title
            // resource. An empty key or an unmatched key keeps the default "UserWindowTitle".
            if (RENREDEXCustomizedName.Equals(customerKey))
            {
                winTitle = (string)Application.Current.FindResource("CUSTOM_RENREDEX_TITLE");
            }
            else if (LorleliaCustomizedName.Equals(customerKey))
            {
                winTitle = (string)Application.Current.FindResource("CUSTOM_LORLELIA_TITLE");
            }
            else if (ValsaZaCustomizedName.Equals(customerKey))
            {
                winTitle = (string)Application.Current.FindResource("CUSTOM_VALSAZA_TITLE");
            }
            else if (MitaRoCustomizedName.Equals(customerKey))
            {
                winTitle = (string)Application.Current.FindResource("CUSTOM_MITARO_TITLE");
            }
            else if (PriteToCustomizedName.Equals(customerKey))
            {
                winTitle = (string)Application.Current.FindResource("CUSTOM_FENROBEX_TITILE");
            }
            // This title is what init uses for the tray tooltip and balloon text.
            return winTitle;
        }

        /// <summary>
        /// Worked out from the file name of the executing assembly's manifest module, so renaming
        /// the executable changes which customization is used. An unrecognized name, or the
        /// PelsaTra name, yields an empty key.
        /// </summary>
        public string CustomerizedKey
        {
            get
            {
                System.Reflection.Assembly executingAssembly =
                    System.Reflection.Assembly.GetExecutingAssembly();
                string processName = executingAssembly.ManifestModule.Name;
                if (RENREDEX.Equals(processName))
                {
                    // A side effect of the getter: every read made while running as RENREDEX sets
                    // PasswordEnhancementMode to true.
                    PasswordEnhancementMode = true;
                    return RENREDEXCustomizedName;
                }

                if (LORLELIA.Equals(processName))
                {
                    return LorleliaCustomizedName;
                }

                if (ValsaZa.Equals(processName))
                {
                    return ValsaZaCustomizedName;
                }

                if (MitaRo.Equals(processName))
                {
                    return MitaRoCustomizedName;
                }
                if (PelsaTra.Equals(processName))
                {
                    return "";
                }
                else if (PriteTo.Equals(processName))
                { 
                    return PriteToCustomizedName;
                }
              
                return "";
            }
        }

        /// <summary>
        /// Must be called before any method that uses mAppDispatcher (the BeginInvoke wrappers,
        /// RunOnUIThread, SchemeCall and AnonymousCallNotify).
        /// </summary>
        public void InitAppDispather()
        {
            mAppDispatcher = Application.Current.Dispatcher;
        }

        /// <summary>
        /// Order matters: proxy settings go to the service first, then the customer key and server
        /// address, and only then are the custom-config, WSS-time and login-user-list requests
        /// issued.
        /// </summary>
        public void init()
        {
          
           
            // Runs before any REST request in this method, so those requests are made after the
            // proxy has been configured.
            CheckProxyConfig();

            LoginWindow.InitLoginWindow();
            // 创建一个网络探测对象
            mNNT = new WinXYSDK.WinNetTool(this);

            ConfigHandle.DeleteAecDebugConfigFile();
            ConfigHandle.CheckCommonDebugConfigFile();
            // Gives both the title used for the tray icon and, as a side effect, the customer key
            // registered with the service.
            string curCustomerKey = CheckCustomerKey();
            CheckServerAddress();
            GalvelioServiceFactory.getGalvelioService().setAudioPeakMeterEnabled(true); //开启麦克风peakmeter
            GalvelioServiceFactory.getGalvelioService().restGetCustomConfig();
            GalvelioServiceFactory.getGalvelioService().restCheckWssTime();

            GalvelioServiceFactory.getGalvelioService().dbGetLoginUserList();

            //托盘图标
            mNotifyIcon = new System.Windows.Forms.NotifyIcon();
            // The balloon and tooltip show the title from CheckCustomerKey, and the icon is the
            // one associated with the running executable.
            mNotifyIcon.BalloonTipText = curCustomerKey;
            mNotifyIcon.ShowBalloonTip(2000);
            mNotifyIcon.Text = curCustomerKey;
            mNotifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            //托盘图标可视
            mNotifyIcon.Visible = true;

            System.Windows.Forms.MenuItem itemShow = new System.Windows.Forms.MenuItem((string)Application.Current.FindResource("NotifyIconOpenTxt"));
            itemShow.Click += NotifyIconShow;
            System.Windows.Forms.MenuItem itemExit = new System.Windows.Forms.MenuItem((string)Application.Current.FindResource("NotifyIconExitTxt"));
            itemExit.Click += NotifyIconClose;
            System.Windows.Forms.MenuItem[] menus = { itemShow, itemExit };
            mNotifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(menus);
            // Only a left-button double-click opens a window; other buttons are ignored, so a
            // right click can still bring up the context menu built above.
            mNotifyIcon.MouseDoubleClick += (object o, System.Windows.Forms.MouseEventArgs e)=> 
                                            {
                                                 if (e.Button == System.Windows.Forms.MouseButtons.Left)
                                                       NotifyIconShow(o, e);
                                            };
        }

        /// <summary>
        /// Chooses which window to bring forward: none while a call or content-only session window
        /// exists, the main window when it exists and the login is not anonymous, and the login
        /// window in every other case.
        /// </summary>
        private void NotifyIconShow(object sender, EventArgs e)
        {
            Window window = null;
            if (mCallSessionWindow != null || mContentOnlyWindow != null)
            {
                //通话和只内容输入会话窗口处理
            }
            else
            {
                // Anonymous logins never get the main window back from the tray, even when it
                // exists.
                if ((null != mMainCtlWindow) && (!mAnonymousLogin))
                {
                    ClientWindowStat = ClientWindowState.MainwindowShow;
                    window = mMainCtlWindow;
                }
                else
                {
                    window = mLoginWindow;
                }
            }


            if (null != window)
            {
                // Showing or activating a window in an invalid state can throw; the error is
                // logged and the tray action simply has no effect.
                try
                {
                    window.Visibility = Visibility.Visible;
                    window.ShowInTaskbar = true;
                    window.Activate();
                }
                catch (Exception ee)
                {
                    log.Error($"NotifyIconShow, window state is error!     {ee.Message}");
                }
            }
        }
        /// <summary>
        /// Hides the icon before disposing it so it leaves the notification area, then nulls the
        /// field so later calls do nothing.
        /// </summary>
        public void NotifyIconDelete()
        {
            if (mNotifyIcon != null)
            {
                mNotifyIcon.Visible = false;
                mNotifyIcon.Dispose();
                mNotifyIcon = null;
            }
        }
        /// <summary>
        /// Both the tray "exit" item and this handler shut down the whole WPF application, not just
        /// one window.
        /// </summary>
        private void NotifyIconClose(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }
        /// <summary>
        /// Needs mMainCtlWindow to be non-null. The password prompt opens in the call session
        /// window or the content-receive window, depending on CallType.
        /// </summary>
        public void onValidatePassword(DeviceInfo target, string callUrl)
        {
            //如果会议管理窗口处用户选择呼入会议室，会议管理窗口是隐藏状态，需要关闭
            CloseMeetingManagerWindow();

            mMainCtlWindow.Hide();
            // Any other CallType value just hides the main window and closes the meeting manager,
            // without opening a session window.
            if (CallType == UIDialType.AudioVideo)
            {
                OpenCallSessionWindow();
                ViewModelLocator.Instance.CallSessionVM.onValidatPassword(target, callUrl);
            }
            else if (CallType == UIDialType.ContentOnly)
            {
                OpenContentRecvWindow(false);
                ((ContentOnlyViewModel)mContentOnlyWindow.DataContext).onValidatPassword(target, callUrl);
            }
        }

        /// <summary>
        /// Same effect as the tray "open" item, posted to the UI thread so it can be called from
        /// any thread.
        /// </summary>
        public void ResponseDoubleClickIcon()
        {
            log.Info("ResponseDoubleClickIcon ");
            mAppDispatcher.BeginInvoke((Action)(() =>
            {
                NotifyIconShow(null, null);
            }));
        }

        /// <summary>
        /// Asynchronous at Render priority; the caller does not wait for the action to run.
        /// </summary>
        void RunOnUIThread(Action action)
        {
            mAppDispatcher.BeginInvoke(DispatcherPriority.Render, (Delegate)action);
        }

        #endregion

        /// <summary>
        /// The whole URL handling runs later on the UI thread. The parsed query ends up in the nvc
        /// field, server and port parameters reach the service, and a call is then started either
        /// as an anonymous join (isAnono) or as a normal audio/video call.
        /// </summary>
        public void SchemeCall(string url, bool isPub = true, bool isAnono = false)
        {
            string baseUrl = String.Empty;
            RunOnUIThread(new Action(() =>
            {
                // When a meeting is running and the user is logged in, the user must confirm
                // leaving it. Cancelling drops the URL entirely; OK tears down the current call
                // first.
                if (getIntance().IsMeeting && getIntance().mIsLoginSuccessed)
                {
                    String title = GetStringFromResource("JoinMeeting");
                    String content = GetStringFromResource("confirmJoinMeetingHint");
                    if (MessageBoxResult.OK == CustomMessageBox.Show(title, content))
                    {
                        endCallExecute();
                    }
                    else
                    {
                        return;
                    }
                }
                //获取对应参数值
                try
                {
                    // On a parse failure, nothing from the URL is applied.
                    nvc = AppUtils.ParseUrl(url, out baseUrl);
                }
                catch (Exception)
                {
                    log.Error(String.Format("Scheme---------- parseUrl error - url : {0}", url));
                    return;
                }
                Uri uri = new Uri(url);
                string callNumber = "";
                string callPwd = "";
                string displayName = "";
                string accessServer = "";
                bool autoAudioMute = false;
                bool autoVideoMute = false;
                //输入框号码
                if (!String.IsNullOrEmpty(nvc.Get("number")))
                {
                    callNumber = nvc.Get("number");
                }
                //会议主题 topic
                Topic = nvc.Get("topic");
                if (!String.IsNullOrEmpty(Topic))
                {
                    Topic = AppUtils.ConvertString(Topic);
                }
                //密码
                if (!String.IsNullOrEmpty(nvc.Get("pwd")))
                {
                    callPwd = nvc.Get("pwd");
                }
                //匿名会议   显示名称
                if (!String.IsNullOrEmpty(nvc.Get("displayName")))
                {
                    displayName = nvc.Get("displayName");
                }
                //获取服务器地址
                if (!String.IsNullOrEmpty(nvc.Get("accessServer")))
                {
                    accessServer = nvc.Get("accessServer");
                }
                // The stored address record is loaded first, so any parameter missing from the URL
                // keeps its stored value.
                DBAddressInfo info = GalvelioServiceFactory.getGalvelioService().dbGetServerAddress();
                if (!String.IsNullOrEmpty(accessServer) && !accessServer.Equals(info.mServerAddress))
                {
                    // A different accessServer is applied only while not logged in; a logged-in
                    // user keeps the current server.
                    if (!mIsLoginSuccessed)
                    {
                        info.mServerAddress = accessServer;
                    }
                }
                //获取http和https端口号
                string http = nvc.Get("httpPort");
                int httpPort;
                // A missing or non-numeric port keeps the stored value; for example, httpPort=8443
                // replaces it, while httpPort=abc leaves it unchanged.
                info.mHttpPort = (String.IsNullOrEmpty(http) || !int.TryParse(http, out httpPort)) ? info.mHttpPort : httpPort;

                string https = nvc.Get("httpsPort");
                int httpsPort;
                info.mHttpsPort = (String.IsNullOrEmpty(https) || !int.TryParse(https, out httpsPort)) ? info.mHttpsPort : httpsPort;

                log.Info(info.ToString());
                //未登录时链接中的服务器只用于本次会话，不保存
                if (mIsLoginSuccessed)
                {
                    // Only a logged-in session persists the URL's server settings; otherwise they
                    // are applied to the service for this session alone.
                    GalvelioServiceFactory.getGalvelioService().dbUpdateServerAddress(info);
                }
                GalvelioServiceFactory.getGalvelioService().setServerAddress(info);

                //自动音频开启静音
                if (!String.IsNullOrEmpty("autoAudioMute"))
                {
                    try
                    {
                        // Convert.ToBoolean accepts only "true" or "false", ignoring case; any
                        // other text throws, and the flag falls back to false.
                        autoAudioMute = System.Convert.ToBoolean(nvc.Get("autoAudioMute"));
                    }
                    catch (Exception ee)
                    {
                        log.Error("EXCEPTION schemeCall ---> autoAudioMute " + ee.Message);
                        autoAudioMute = false;
                    }
                }
                //自动视频开启静音
                if (!String.IsNullOrEmpty("auoVideoMute"))
                {
                    try
                    {
                        autoVideoMute = System.Convert.ToBoolean(nvc.Get("autoVideoMute"));
                    }
                    catch (Exception ee)
                    {
                        log.Error("EXCEPTION schemeCall ---> autoVideoMute " + ee.Message);
                        autoVideoMute = false;
                    }
                }
                //通话完毕退出程序
                if (!String.IsNullOrEmpty(nvc.Get("quitWhenCallFinish")))
                {
                    // Case-insensitive here, so "TRUE" also turns on quitting after the call.
                    mQuitWhenCallFinish = nvc.Get("quitWhenCallFinish").Equals("true", StringComparison.OrdinalIgnoreCase);
                }

                //开启音频视频静音
                string autoMute = StringHandle.AnalysisCommon(uri.Query, "autoMute=");
                string closeCamera = StringHandle.AnalysisCommon(uri.Query, "closeCamera=");

                if (!String.IsNullOrEmpty(callNumber))
                {
                    // 获取号码串
                    string SchemeCallNumber = System.Web.HttpUtility.UrlEncode(callNumber, Encoding.GetEncoding("GB2312"));
                    DataManager.GetInstance().callNumber = SchemeCallNumber;
                    // Set before the password check below, so these values stay in DataManager
                    // even if a bad password then stops the call.
                    DataManager.GetInstance().InCallVideoMute = closeCamera.Equals("true");
                    DataManager.GetInstance().InCallMicMute = autoMute.Equals("true");

                    if (!String.IsNullOrEmpty(callPwd))
                    {
                        // base64解码生成完整的pwd
                        if (!AppUtils.IsBase64Formatted(callPwd))
                        {
                            // The pwd parameter must be Base64. If it is not, the call is
                            // abandoned here with no message to the user.
                            log.Error("Scheme call------------ password is not Base64 format");
                            return;
                        }
                        getIntance().SchemeCallHasPwd = true;
                        UTF8Encoding encoding = new UTF8Encoding(false);
                        // The Base64 bytes are decoded as UTF-8 without a byte-order mark to
                        // obtain the plain meeting password.
                        byte[] bytePassword = Convert.FromBase64String(callPwd);
                        getIntance().SchemeCallPwd = encoding.GetString(bytePassword);
                    }
                    // Both mute sources are ORed together: autoMute=false with autoAudioMute=true
                    // still starts the call with the microphone muted.
                    if (isAnono)
                    {
                        getIntance().mQuitWhenCallFinish = mQuitWhenCallFinish;
                        DataManager.GetInstance().InCallMicMute |= autoAudioMute;
                        DataManager.GetInstance().InCallVideoMute |= autoVideoMute;
                        getIntance().mAnonFulllStr = url;
                        getIntance().mAnonCodeStr = SchemeCallNumber;
                        getIntance().mAnonymousLogin = true;
                        getIntance().mAnonymousCall = true;
                        ViewModelLocator.Instance.LoginVM.AnonymousNumber = SchemeCallNumber;
                        if (!String.IsNullOrEmpty(displayName))
                        {
                            getIntance().StraightJoinAnonMeeting = true;
                            ViewModelLocator.Instance.LoginVM.AnonymousName = displayName;
                            log.Info("Scheme call------------ anonymous ---have displayname");
                        }
                        else
                        {
                            // Both branches set StraightJoinAnonMeeting; without a displayName,
                            // the Windows user name becomes the anonymous participant name.
                            getIntance().StraightJoinAnonMeeting = true;
                            //采用系统用户名
                            ViewModelLocator.Instance.LoginVM.AnonymousName = System.Environment.UserName;
                            log.Info("Scheme call------------ anonymous ---have no displayname");
                        }
                    }
                    else
                    {
                        // A normal call is always an audio/video, call-only session with no
                        // scheduled-meeting control, dialled through PrepareToMakeCall with the
                        // loading popup shown.
                        CallType = UIDialType.AudioVideo;
                        IsScheduledMeeetingControl = false;
                        CallSessionMode = UICallSessionMode.CallOnly;
                        mAnonymousCall = false;
                        DataManager.GetInstance().InCallMicMute |= autoAudioMute;
                        DataManager.GetInstance().InCallVideoMute |= autoVideoMute;
                        PrepareToMakeCall(SchemeCallNumber, false, true);
                        log.Info("Scheme call----------- normal");
                    }
                    log.Info("Schemecall-------------callNumber: " + SchemeCallNumber + "  micMute: " + autoMute + "  videoMute: " + closeCamera);
                }
                else
                {
                    log.Warn("Schemecall------------- number is null or empty");
                }
            }));
        }
        /// <summary>
        /// Resets the in-call mute flags so the next call does not inherit them, closes every
        /// call-related window, and then returns to either the login flow (anonymous) or the main
        /// window.
        /// </summary>
        private void endCallExecute()
        {
            // 重新呼叫成功则清除上一次状态
            DataManager.GetInstance().InCallMicMute = false;
            DataManager.GetInstance().InCallVideoMute = false;
            getIntance().CloseWhiteboardWindow();
            getIntance().CloseCallStatisticWindow();
            getIntance().CloseSettingWindow();
            getIntance().CloseSharingCameraSettingWindow();
            getIntance().CloseShareMediaWindow();
            getIntance().CloseMeetingManagerWindow();
            getIntance().CloseContentRecvWindow();
            getIntance().CloseContentSendWindow();
            getIntance().CloseCallSessionWindow();
            getIntance().CloseQuizTipWindow();
            getIntance().CloseQuizWindow();

            // For an anonymous login, Logout performs the anonymous REST logout and reopens the
            // login window instead of the main window.
            if (getIntance().mAnonymousLogin)
            {
                getIntance().Logout();
            }
            else
                getIntance().OpenMainControlWindow();
            // Camera 1 is stopped, the speaker is unmuted and, when a session is still active, its
            // microphone is unmuted, so the devices are not left muted after leaving.
            GalvelioServiceFactory.getGalvelioService().StopCamera(VideoCaptureOrdinalManaged.CAMERA1);
            GalvelioServiceFactory.getGalvelioService().SetSpeakerMute(false);

            if (DataManager.GetInstance().ActiveCallSession != null)
            {
                GalvelioServiceFactory.getGalvelioService().SetMicMute(DataManager.GetInstance().ActiveCallSession.mCallIndex, false);
            }
            getIntance().IsMeeting = false;
        }

        /// <summary>
        /// 收到服务器匿名会议呼叫通知函数
        /// </summary>
        /// <param name="anonStr">匿名会议号及密码等</param>
        public void AnonymousCallNotify(string anonStr)
        {
            log.Info("AnonymousCallNotify anonStr: " + anonStr);
            // Always stored in mAnonFulllStr; whether a call follows depends on login state,
            // checked on the UI thread.
            mAppDispatcher.BeginInvoke((Action)(() =>
            {
                mAnonFulllStr = anonStr;
                if (!mIsLoginSuccessed)
                {
                    mLoginWindow.AnonymousCallNotify();
                }
                else
                {
                    // While logged in, the notification is acted on only when no call or content
                    // session is open; otherwise only the stored string changes.
                    if (null == mCallSessionWindow && null == mContentOnlyWindow)
                    {
                        // Takes the value after "code=" in the notification; an empty result means
                        // no call is placed.
                        string anonCode = StringHandle.AnalysisCommon(anonStr, "code=");
                        if (anonCode != string.Empty)
                        {
                            mAnonCodeStr = anonCode;
                            mAnonymousCall = true;
                            CallType = UIDialType.AudioVideo;
                            IsScheduledMeeetingControl = false;
                            CallSessionMode = UICallSessionMode.CallOnly;
                            getIntance().PrepareToMakeCall(anonCode);
                        }
                    }
                }
            }));
        }

        public void SetMeetingMgrDisplayName(string displayName)
        {
            MeetingRoomDisplayName = displayName;
        }

        public void SetMeetingRoomNumber(string vcNumber)
        {
            MeetingRoomNumber = vcNumber;
        }

        public void OpenMeetingMgrWindow(bool isLiveControl, bool isHostMyMeeting = false)
        {
            OpenMeetingManagerWindow();
            MeetingManagerWindow.OpenMeetingMgrWebBrowser(isLiveControl, isHostMyMeeting);
        }

        //通话错误清除相关会话并弹回登录界面
        public void onCallErrorClean()
        {
            // The cleanup runs on the UI thread. Anonymous sessions are logged out on the server
            // and sent back to the login window; named users return to the main window.
            log.Info("---===---: call error clean, mAnonymousLogin: " + mAnonymousLogin);
            mAppDispatcher.BeginInvoke((Action)(() =>
            {
                CloseCallSessionWindow();
                CloseMeetingManagerWindow();
                CloseContentRecvWindow();
                CloseContentSendWindow();
                // 匿名会议登录状态下，直接退出登录
                if (mAnonymousLogin)
                {
                    GalvelioServiceFactory.getGalvelioService().restAnonymousLogout();
                    OpenLoginWindow();
                }
                else
                    OpenMainControlWindow();
            }));
        }

        public void Logout()
        {
            log.Info("---===---: logout, mAnonymousLogin: " + mAnonymousLogin);
            // Cleared before anything else, so code that checks mIsLoginSuccessed during the steps
            // below already sees the user as logged out.
            mIsLoginSuccessed = false; // 退出登录后，闹钟提示变成匿名不显示
            // 匿名会议登录状态下，直接退出登录
            if (mAnonymousLogin) GalvelioServiceFactory.getGalvelioService().restAnonymousLogout(); 
            else
            {
                IsSchemeCallAutoLogin = false;
                CloseMainControlWindow();
                CloseMeetingManagerWindow();
                DataManager.GetInstance().logout();
            }
            OpenLoginWindow();
        }

        /// <summary>
        /// Compares the local version and the offered version group by group, using the capture
        /// groups of verionReg as numbers, and returns true only if the offered version is strictly
        /// newer.
        /// </summary>
        bool checkNewVersionExists(string newVersionName)
        {
            string localSwVersion = VellaLix.Utils.Common.VersionUtil.getSoftwareVersion();

            log.Info("checkNewVersionExists local version:" + localSwVersion + ",new version: " + newVersionName);
            Match localV = verionReg.Match(localSwVersion);
            if (!localV.Success)
            {
                log.Warn("can not determine local version with " + localSwVersion);
                return false;
            }
            Match newV = verionReg.Match(newVersionName);
            if (!newV.Success)
            {
                log.Warn("can not determine latest version with " + newVersionName);
                return false;
            }
            try
            {
                // The first group that differs decides the result: local 2.5.10 against offered
                // 2.6.1 is equal in the first group and 5 < 6 in the second, so the result is
                // true. Equal versions run through the loop and return false.
                for (int idx = 1; idx < localV.Groups.Count; ++idx)
                {
                    long localPart = long.Parse(localV.Groups[idx].Value);
                    long latestPart = long.Parse(newV.Groups[idx].Value);
                    if (localPart < latestPart)
                    {
                        return true;
                    }
                    else if (localPart > latestPart)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ee)
            {
                log.Warn("fail to parse version " + ee.Message);
            }
            // Also reached when a group fails to parse, for example when the offered version has
            // fewer groups than the local one, so unparseable versions are never treated as newer.
            return false;
        }

        /// <summary>
        /// 模拟通话过程，主要是为了获得callSessionId
        /// </summary>
        public void prepareMeetingMgrCall(string number)
        {
            GalvelioServiceFactory.getGalvelioService().restGetCallUrlInfo(number);
        }

        /// <summary>
        /// 开始使用Native UI拨打电话
        /// </summary>
        public void PrepareToMakeCall(string numberEncode, bool isUserIdCall = false , bool isAppearNotify = true)
        {
            // 准备拨号显示加载中提示
            string prepareCallHint = (string)Application.Current.FindResource("PrepareMakecall");
            // The popup lasts 30000 ms, disables its parent while shown, and calls
            // OnPrepareMakeCallTimeOut if it times out before being replaced or closed.
            if (isAppearNotify)
            {
                popupNotify(prepareCallHint, MainControlWindow, 250, 30000, OnPrepareMakeCallTimeOut, 14, 0.8, true);
            }
            // 拨打
            if (isUserIdCall)
            {
                // The number goes to either the user-ID lookup or the call-number lookup; either
                // request is answered through the service callbacks, not through a return value.
                GalvelioServiceFactory.getGalvelioService().restGetUserIdCallUrlInfo(numberEncode);
            }
            else
            {
                GalvelioServiceFactory.getGalvelioService().restGetCallUrlInfo(numberEncode);
            }
        }

        /// <summary>
        /// 发起拨打30秒后超时提示
        /// </summary>
        private void OnPrepareMakeCallTimeOut()
        {
            // Replaces the 30-second loading popup with a 3-second timeout message, because
            // popupNotify closes any popup that is already open.
            string message = (string)Application.Current.FindResource("PrepareMakecallTimeOut");
            popupNotify(message, MainControlWindow, 250, 3000);
        }
        /// <summary>
        /// 消息提示
        /// </summary>
        /// <param name="timeout">显示多长时间后隐藏 数值需要转换毫秒</param>
        public void popupNotify(string content, Window parentWin, int winWidth = 250, int timeout = 6000,
            PopupNotify.OnTimeOutCallBack cb = null, int fontSize = 14,
            double opacity = 0.8, bool disableParentWin = false)
        {
            // Only one popup exists at a time: the previous one is closed before a new one is
            // created.
            if (mNotify != null)
            {
                mNotify.Close();
            }
            mNotify = new PopupNotify();
            // SetParameter, which carries the content and timeout, is called only when a parent
            // window is given.
            if (parentWin != null)
            {
                mNotify.SetParameter(content, parentWin, winWidth, timeout, cb, fontSize, opacity, disableParentWin);
            }
        }

        public void setContentSharingScreen(string sc)
        {
            mSharingScreen = sc;
        }

        public void updateVersionInfo(VellaLix.Module.RestAPI.VersionResponse version, VellaLix.Module.RestAPI.RestAPIResults err)
        {
            // When upgrades are disabled, only the auto-login step at the end runs.
            if (CommonDebugConfig.upgradeEnable)
            {
                latestVersionUrl = string.Empty;
                // No usable version: the upgrade window opens only for a manual check
                // (mUpgradeCkeckAuto false), so automatic checks stay silent.
                if (null == version || null == version.versionName)
                {
                    log.Error($"updateVersionInfo version is null, error: {err}");
                    if (!mUpgradeCkeckAuto)
                        OpenUpgradeWindow();
                }
                else
                {
                    if (checkNewVersionExists(version.versionName))
                    {
                        latestVersionUrl = version.appUrl;
                        latestVersionName = version.versionName;
                        log.Info("updateVersionInfo latest version url is " + latestVersionUrl + " version name is " + latestVersionName);
                        // A newer version always opens the upgrade window. It is marked mandatory
                        // only when the local version falls below minSupportVersion.
                        if (checkMiniSupportVersion(version.minSupportVersion))
                        {
                            mandatoryUpgrade = true;
                            log.Info("mandatory upgrade found. logout");
                            ((UpgradeViewModel)(UpgradeWindow.DataContext)).State = UpgradeState.E_MANDATORY_UPGRADE;
                        }
                        OpenUpgradeWindow();
                    }
                    else
                    {
                        log.Error($"updateVersionInfo checkNewVersionExists failure, Rest result: {err}");
                        if (!mUpgradeCkeckAuto)
                            OpenUpgradeWindow();
                    }
                }
            }
            // An automatic check always continues to auto-login afterwards, even if an upgrade
            // window was opened, and the flag is reset so later checks count as manual.
            if (mUpgradeCkeckAuto)
                ((LoginViewModel)(LoginWindow.DataContext)).triggerAutoLogin();
            mUpgradeCkeckAuto = false;
        }

        /// <summary>
        /// Packs the first three version groups into one number using base 100, then checks whether
        /// it is below the server's minimum. For example, 3.2.15 gives 3, then 302, then 30215, and
        /// a minimum of 30300 makes this return true.
        /// </summary>
        private bool checkMiniSupportVersion(int minSupportVersion)
        {
            string localSwVersion = VellaLix.Utils.Common.VersionUtil.getSoftwareVersion();

            log.Info($"checkNewVersionExists local {localSwVersion} minSupportVersion {minSupportVersion}");
            Match localV = verionReg.Match(localSwVersion);
            if (!localV.Success)
            {
                log.Warn("can not determine local version with " + localSwVersion);
                return false;
            }

            int localMinSupportVer = 0;
            try
            {
                // Each group is assumed to be below 100; a larger group would spill into the next
                // position. If parsing fails, the partly built value is kept and compared.
                for (int idx = 1; idx < 4; ++idx)
                {
                    int localPart = int.Parse(localV.Groups[idx].Value);
                    localMinSupportVer = localMinSupportVer * 100 + localPart;
                }
            }
            catch (Exception ee)
            {
                log.Warn("fail to parse version " + ee.Message);
            }
            // A strictly lower value means the installed version is no longer supported; equal to
            // the minimum counts as supported.
            if (localMinSupportVer < minSupportVersion)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Playback of ring.wav is started and stopped entirely by the service; StopPlayRing is the
        /// counterpart that ends it.
        /// </summary>
        public void StartPlayRing()
        {
            GalvelioServiceFactory.getGalvelioService().StartPlayRing("ring.wav", 0);
        }

        public void StopPlayRing()
        {
            GalvelioServiceFactory.getGalvelioService().StopPlayRing();
        }
    }
}
