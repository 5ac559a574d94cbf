/*
 * Hosts the main shell window, where a frame switches among four page instances (conference,
 * contacts, share center, settings) as tab buttons swap between their normal and "On" versions. A
 * set of public callbacks forwards service results to the DataManager singleton or to those page
 * instances. The window's DataContext is that singleton, and AppUIState's customization key picks
 * the title. The title-bar close button only hides the window. The real close path runs through
 * Window_Closed, which saves settings and then either shuts down the application or logs out,
 * depending on exitAppOnClosed and the kickout flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using FenmeVex.ViewModel;
using VellaLix.Module.RestAPI;
using VellaLix.Service;
using VellaLix.Service.Types;
using log4net;
using System.ComponentModel;
using WinXYSDK;
using FenmeVex.View.Utils;
using System.Web;

namespace FenmeVex.View
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private static ILog log = LogManager.GetLogger(typeof(MainWindow).Name);
        private System.Windows.Forms.NotifyIcon notifyIcon;

        /// <summary>
        /// The four pages are created once with the window and reused on every tab switch, so each
        /// keeps its state between navigations; the tab handlers prepare them with Init or an open
        /// call around each navigation.
        /// </summary>
        private ConferencePage conferencePage = new ConferencePage();
        private ContactsH5Page contactsH5Page = new ContactsH5Page();
        private ShareCenterPage shareCenterPage = new ShareCenterPage();
        private SettingPage settingPage = new SettingPage();
        /// <summary>
        /// Records the page last chosen through a tab handler; it stays null until the first tab
        /// click, even though the conference page is shown at startup.
        /// </summary>
        private object pageObj = null;
        /// <summary>
        /// While true, Window_Closed shuts down the whole application; LogoutDlgYesClicked clears
        /// it so that closing leads to a logout instead.
        /// </summary>
        private bool exitAppOnClosed = true;
        /// <summary>
        /// Set through SetKitoutFlag; when true, Window_Closed takes the logout branch even if
        /// exitAppOnClosed is still true.
        /// </summary>
        private bool mBKickout = false;
        /// <summary>
        /// Guards Window_Closed against running twice: when LogoutDlgYesClicked calls it directly,
        /// its own Close call raises the Closed event, which re-enters the handler and must return
        /// at once.
        /// </summary>
        private bool mClosedHandled = false;

        /// <summary>
        /// Set by Show and cleared in Window_Closed.
        /// </summary>
        public bool mIsShow = false;
        /// <summary>
        /// Set as early as Window_Closing, before the window is actually closed.
        /// </summary>
        public bool mIsClosed = false;

        public MainWindow()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against the shared DataManager singleton, the same
            // object the callbacks below update.
            this.DataContext = DataManager.GetInstance();
            // The conference page is the frame's first content, but no tab button visibility is
            // changed here.
            PageFrame.NavigationService.Navigate(conferencePage);
            // A logout from the settings page goes to LogoutDlgYesClicked, which ends in a logout
            // rather than an application exit.
            settingPage.LogoutClicked += new SettingPage.delLogoutClicked(LogoutDlgYesClicked);
            // The title is replaced only when the key differs from the TorreRa name and matches
            // one of the four other names; in every other case Title keeps the value it already
            // had.
            if (!AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().TorreRaCustomizedName))
            {
                if(AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().RENREDEXCustomizedName))
                  this.Title = (string)Application.Current.FindResource("CUSTOM_RENREDEX_TITLE");
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().LorleliaCustomizedName))
                    this.Title = (string)Application.Current.FindResource("CUSTOM_LORLELIA_TITLE");
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().ValsaZaCustomizedName))
                    this.Title = (string)Application.Current.FindResource("CUSTOM_VALSAZA_TITLE");
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().MitaRoCustomizedName))
                    this.Title = (string)Application.Current.FindResource("CUSTOM_MITARO_TITLE");
            }

            // Once the window has loaded, a pending scheme-URL auto-login is carried out with the
            // URL string stored in AppUIState.
            this.Loaded += (s, e) =>
            {
                if (AppUIState.getIntance().IsSchemeCallAutoLogin)
                    AppUIState.getIntance().SchemeCall(AppUIState.getIntance().mSchemeCallURLStr, AppUtils.s_IsPub, false);
            };
        }
        /// <summary>
        /// 三个界面的回调函数
        /// </summary>
        /// <param name="result"></param>

        //设置界面
        public void onRestCheckRegisterFormatResult(RestAPIResults result)
        {
            // The settings callbacks here only forward to the single settingPage instance, so they
            // reach it even while another tab is shown.
            settingPage.onRestCheckRegisterFormatResult(result);
        }

        //设置界面
        public void onRestBindEmailResult(RestAPIResults result)
        {
            settingPage.onRestBindEmailResult(result);
        }

        /**
         * 验证邮箱成功
         */
        public void onAccessServerValidateMailSuccessed()
        {
            settingPage.onAccessServerValidateMailSuccessed();
        }

        public void ReleaseLocalCamera()
        {
            settingPage.ReleaseLocalCamera();
        }

        public void CleanFolersWeb()
        {
            shareCenterPage.CleanWebCache();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //检查是否有企业用户账户
            if (!AppUIState.getIntance().UserInEnterprise)
                AppUIState.getIntance().OpenEnterpriseGuideWindow();
        }
        /// <summary>
        /// Hides the base Show with new, so it runs only through a MainWindow-typed reference.
        /// Setting Topmost to true and then back to false around base.Show brings the window to the
        /// front without leaving it pinned above other windows.
        /// </summary>
        public new void Show()
        {
            mIsShow = true;
            Topmost = true;
            Focus();
            base.Show();
            Topmost = false;
        }

        /// <summary>
        /// Closes every owned child window before hiding. When at least one child was closed,
        /// Opacity is reset to 1 and IsEnabled to true, so the window is visible and usable when it
        /// is shown again.
        /// </summary>
        public new void Hide()
        {
            //关闭主界面后所有的子界面关闭
            foreach (Window child in this.OwnedWindows)
            {
                if (child != null)
                {
                    child.Close();
                    this.Opacity = 1;
                    this.IsEnabled = true;
                }
            }
            base.Hide();
        }

        /// <summary>
        /// The HWND only exists from SourceInitialized on, so WindowProc is hooked into the native
        /// message loop here.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WindowProc));
        }

        private IntPtr WindowProc(
                  IntPtr hwnd,
                  int msg,
                  IntPtr wParam,
                  IntPtr lParam,
                  ref bool handled)
        {
            // Only WM_GETMINMAXINFO is intercepted. handled stays false and zero is returned, so
            // default processing continues for every message.
            switch (msg)
            {
                // 0x0024 WM_GETMINMAXINFO
                case 0x0024:
                    WmGetMinMaxInfo(hwnd, lParam);
                    break;

            }
            return (IntPtr)0;
        }

        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
        }


        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Only hides the window and removes it from the taskbar. The window is not closed, so
        /// Window_Closed does not run and settings are not saved here.
        /// </summary>
        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            //只隐藏，不关闭
            AppUIState.getIntance().ClientWindowStat = ClientWindowState.MainwindowHide;
            ShowInTaskbar = false;
            Visibility = Visibility.Hidden;
        }


        private void BtnMainMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Looks up the named Image inside the button's template and replaces its source with a
        /// BitmapImage resource; nothing happens when the template has no element of that name.
        /// </summary>
        private void changeButtonImageSource(Button button, String imageName, String sourceName)
        {
            Image image = button.Template.FindName(imageName, button) as Image;
            if (image != null)
            {
                image.Source = (BitmapImage)Application.Current.FindResource(sourceName);
            }
        }

        /// <summary>
        /// Each tab handler keeps the same order: record the route in AppUIState, reset all tab
        /// buttons, swap this tab to its "On" button, remember the page, then prepare and navigate.
        /// Conference runs Init after navigating, whereas share center and settings run it before.
        /// </summary>
        private void Conference_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().MainWindowLabel = MainWindowRoute.ConferencesPage;
            reset_status();
            Conference.Visibility = Visibility.Collapsed;
            ConferenceOn.Visibility = Visibility.Visible;
            pageObj = conferencePage;
            PageFrame.NavigationService.Navigate(conferencePage);
            conferencePage.Init();
        }

        private void Contact_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().MainWindowLabel = MainWindowRoute.ContactsPage;
            reset_status();
            Contact.Visibility = Visibility.Collapsed;
            ContactOn.Visibility = Visibility.Visible;
            pageObj = contactsH5Page;
            contactsH5Page.OpenContactsH5WebBrowser();                        
            PageFrame.NavigationService.Navigate(contactsH5Page);            
        }

        private void ShareCenter_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().MainWindowLabel = MainWindowRoute.FoldersPage;
            reset_status();
            ShareCenter.Visibility = Visibility.Collapsed;
            ShareCenterOn.Visibility = Visibility.Visible;
            pageObj = shareCenterPage;
            shareCenterPage.Init();
            PageFrame.NavigationService.Navigate(shareCenterPage);           
        }

        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().MainWindowLabel = MainWindowRoute.SettingsPage;
            reset_status();
            Setting.Visibility = Visibility.Collapsed;
            SettingOn.Visibility = Visibility.Visible;
            pageObj = settingPage;
            settingPage.Init();
            PageFrame.NavigationService.Navigate(settingPage);
        }

        /// <summary>
        /// Shows every normal button and collapses every "On" button, so that after the caller
        /// swaps its own pair exactly one "On" button is visible.
        /// </summary>
        private void reset_status()
        {
            Conference.Visibility = Visibility.Visible;
            ConferenceOn.Visibility = Visibility.Collapsed;
            Contact.Visibility = Visibility.Visible;
            ContactOn.Visibility = Visibility.Collapsed;
            ShareCenter.Visibility = Visibility.Visible;
            ShareCenterOn.Visibility = Visibility.Collapsed;
            Setting.Visibility = Visibility.Visible;
            SettingOn.Visibility = Visibility.Collapsed;
        }

        public void OpenConferenceJoinWebBrowser()
        {
            conferencePage.OpenConferenceJoinWebBrowser();
        }

        /**
         * 获取到通讯录后回调
         */
        public void onEnterContactsEvent(EntContResponse enterpriseContacts, RestAPIResults err)
        {
            
        }

        public void onCloudMeetingListChanged(List<CloudMeetingRoom> rooms, RestAPIResults err)
        {
            DataManager.GetInstance().onCloudMeetingListChanged(rooms, err);
        }

        //callback
        public void setServerConnected(bool bConnected)
        {
            DataManager.GetInstance().ServerConnected = bConnected;
            if (bConnected)
            {
                WebSocketStatusHeight.Height = new GridLength(0);
            }
            else
            {
                WebSocketStatusHeight.Height = new GridLength(30);
            }
        }

        public void onCallUrlInfo(CallUrlInfoResponse urlInfo, RestAPIResults err)
        {
            // The current call type from AppUIState is passed along with the URL info.
            DataManager.GetInstance().onCallUrlInfo(urlInfo, AppUIState.getIntance().CallType, err);
        }

        /**
         * 用户信息更新           
         */
        public void onUserProfileChanged(UserProfile userProfile)
        {
            // A profile change updates both the shared data and the settings page.
            DataManager.GetInstance().onUserProfileChanged(userProfile);
            settingPage.onUserProfileChanged(userProfile);
        }

        public void onMediaDeviceChanged(MediaDevTypeManaged type, MediaDevEventManaged evt)
        {
            settingPage.onMediaDeviceChanged(type, evt);
        }

        public void SetKitoutFlag(bool isKickout)
        {
            mBKickout = isKickout;
        }

        /// <summary>
        /// Example: a logout from settings clears exitAppOnClosed and calls this method directly.
        /// mClosedHandled becomes true, the settings are saved, the upgrade window closes, and
        /// Close raises Closed, which returns at the guard. Logout then follows. A normal close
        /// with no kickout shuts the application down instead.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (mClosedHandled)
                return;
            mClosedHandled = true;
            mIsShow = false;
            mIsClosed = true;
            // Settings are saved before either branch, so they persist on both exit and logout.
            GalvelioServiceFactory.getGalvelioService().dbUpdateAppSettings(AppUIState.getIntance().AppSettingsInfo);
            AppUIState.getIntance().CloseUpgradeWindow();

            if (exitAppOnClosed && !mBKickout)
            {
                App.Current.Shutdown();
            }
            else
            {
                Close();
                AppUIState.getIntance().Logout();
            }
        }

        private void LogoutDlgYesClicked()
        {
            // Clearing exitAppOnClosed first makes Window_Closed take the logout branch.
            exitAppOnClosed = false;
            Window_Closed(null, null);
        }

        private void TitleBar_MouseRightBtnDown(object sender, MouseButtonEventArgs e)
        {
            // A double right-click on the title bar opens the statistics window.
            if (e.ClickCount == 2)
            {
                AppUIState.getIntance().ShowStatisticsWindow();
            }
        }

        //设置界面
        //修改密码
        public void onRestChangedPasswordResult(RestAPIResults result)
        {
            log.Info("onRestChangedPasswordResult RestAPIResults: " + result);
            // Creates the popup on the window's dispatcher thread, since WPF elements must be
            // created and used there.
            this.Dispatcher.BeginInvoke((System.Action)(() =>
            {
                PopupNotify notify = new PopupNotify();
                if (result == RestAPIResults.NoError)
                {
                    notify.SetParameter("修改密码成功!",this,120,3000,null,14,0.8,false);
                }
                else
                {
                    notify.SetParameter("修改密码失败!", this, 120, 3000, null, 14, 0.8, false);
                }
            }));
        }

        //aec烧录小界面
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A triple left-click on the title bar opens the AEC debug window.
            if (e.ClickCount == 3)
            {
                AppUIState.getIntance().OpenAecDebugWindow();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            mIsClosed = true;
        }

        public void UpdateServerRouteSelected()
        {
            settingPage.UpdateServerRouteSelected();
        }

        /// <summary>
        /// Repeats Contact_Click, so clicking the already selected contacts tab reopens the
        /// contacts browser and navigates to it again.
        /// </summary>
        private void ContactOn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().MainWindowLabel = MainWindowRoute.ContactsPage;
            reset_status();
            Contact.Visibility = Visibility.Collapsed;
            ContactOn.Visibility = Visibility.Visible;
            pageObj = contactsH5Page;
            contactsH5Page.OpenContactsH5WebBrowser();            
            PageFrame.NavigationService.Navigate(contactsH5Page);
        }
    }
}
