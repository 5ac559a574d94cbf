/*
 * Hosts the live-broadcast host page in a web browser overlay and turns the page's navigations to
 * custom URI schemes into application actions. The constructor builds the URL from shared
 * AppUIState values, shows the overlay and asks Windows to keep the system and display awake;
 * Window_Closed resets that request. WebBrowser_Navigating handles three schemes: one opens the
 * meeting control window, one stores live-call settings in AppUIState, starts a call and closes
 * this window, and one writes page messages to the log. mEnterMeeting links the call path to
 * closing and decides whether the main control window is reopened.
 */
using log4net;
using FenmeVex.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using UICommons;
using WinXYSDK;
using System.Windows.Interop;
using FenmeVex.View.Utils;
using FenmeVex.View.Common;

namespace FenmeVex.View
{
    /// <summary>
    /// HostLiveWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HostLiveWindow : Window
    {
        //log
        static ILog log = LogManager.GetLogger(typeof(HostLiveWindow).Name);

        /// <summary>
        /// Handles edge resizing, resize cursors and dragging; the Resize, DisplayResizeCursor,
        /// ResetCursor and Drag handlers only forward to it.
        /// </summary>
        WindowResizer mResizer;
        /// <summary>
        /// Overlay placed over bdMeetinMgrInRecv; its navigations arrive in WebBrowser_Navigating,
        /// and CloseHostLiveWeb disposes its inner browser.
        /// </summary>
        WebBrowserOverlay mWebBrowserOverlay = null;

        string mMeetingRoomNumber = string.Empty;
        bool bFullScreen = false;
        /// <summary>
        /// Set just before the window closes itself after starting a live call, so Window_Closed
        /// skips reopening the main control window.
        /// </summary>
        bool mEnterMeeting = false;
        #region op
        public HostLiveWindow()
        {
            InitializeComponent();
            mResizer = new WindowResizer(this);
            mWebBrowserOverlay = new WebBrowserOverlay(bdMeetinMgrInRecv);
            mWebBrowserOverlay.DelegateNavigating += new WebBrowserOverlay.delegateBtnClicked(WebBrowser_Navigating);
            OpenHostLiveWebBrowser();
            // Asks Windows to keep both the system and the display awake until reset;
            // Window_Closed passes only the continuous flag to clear the request.
            Win32.SetThreadExecutionState(Win32.ExecutionFlag.System | Win32.ExecutionFlag.Display | Win32.ExecutionFlag.Continus);
        }
        #endregion
        #region OperationGalvelioLive
        private void OpenHostLiveWebBrowser()
        {
            // An empty URL means the shared query or URL template is not set; the overlay then
            // stays hidden, but the window is still shown.
            String strUrl = GetHostLiveUrl();
            //检验此参数
            if (strUrl.Length != 0)
            {
                mWebBrowserOverlay.Url = strUrl;
                mWebBrowserOverlay.Show();
            }

            this.WindowState = System.Windows.WindowState.Normal;
            this.Show();
        }

        public void CloseHostLiveWeb() {
            this.mWebBrowserOverlay._wb.Dispose();
            this.mWebBrowserOverlay.Close();
        }

        /// <summary>
        /// Fills the {0} slot of the host URL template with HostLiveQuery and appends random,
        /// locale and enterprise parameters: template T{0}, query q and random 4821 give
        /// Tq&amp;random=4821&amp;locale=…&amp;userInEnterprise=…. Returns empty when either input
        /// is empty.
        /// </summary>
        private String GetHostLiveUrl() {
            if ((AppUIState.getIntance().HostLiveQuery.Length != 0) && (AppUIState.getIntance().Html5Urls.liveHostUrl.Length != 0)) {
                Random ro = new Random();
                // The upper bound is exclusive, so the value is a four-digit number from 1000 to
                // 9998.
                int ri = ro.Next(1000, 9999);
                String locale = string.Format("&random={0}&locale={1}&userInEnterprise={2}", ri, AppUtils.sH5Locale, AppUIState.getIntance().UserInEnterprise);
                return string.Format(AppUIState.getIntance().Html5Urls.liveHostUrl, AppUIState.getIntance().HostLiveQuery) + locale;
            }
            else {
                return string.Empty;
            }
        }

        #endregion
        #region Event
        private void WebBrowser_Navigating(NavigatingCancelEventArgs e)
        {
            if (e.Uri == null || e.Uri.Scheme == null)
                return;

            log.Info(String.Format("WebBrowser_Navigating hostlive Uri:{0}", e.Uri));
            // Control-live links are cancelled so the browser stays on the page; both confNo and
            // liveId must be non-empty, or nothing else happens.
            if (e.Uri.Scheme.Equals("obnerex-controllive"))
            {
                e.Cancel = true;

                //打开会控窗口，使用参数为：?confNo=xxxx&liveId=xxxx
                String confNo = StringHandle.AnalysisCommon(e.Uri.Query, "confNo=");
                String liveId = StringHandle.AnalysisCommon(e.Uri.Query, "liveId=");
                if (confNo != null && confNo != string.Empty && liveId != null && liveId != string.Empty)
                {
                    AppUIState.getIntance().SetMeetingMgrDisplayName(DataManager.GetInstance().MyCloudMeetingName);
                    AppUIState.getIntance().SetMeetingRoomNumber(confNo);
                    AppUIState.getIntance().ScheduledMeeetingId = "";
                    AppUIState.getIntance().GalvelioLiveId = liveId;
                    AppUIState.getIntance().IsMeeting = true;
                    // The user counts as the meeting owner only when the conference number equals
                    // the user's own cloud meeting number.
                    AppUIState.getIntance().IsMeetingOwner = (confNo.Equals(DataManager.GetInstance().MyCloudMeetingNumber)) ? true : false;
                    AppUIState.getIntance().OpenMeetingMgrWindow(true, false);
                }
            }
            else if (e.Uri.Scheme.Equals("obnerex-call"))
            {
                // The overlay is torn down as soon as this scheme is seen, before the query
                // parameters are checked.
                CloseHostLiveWeb();
                e.Cancel = true;
                //进入会议窗口
                String livingNo = StringHandle.AnalysisCommon(e.Uri.Query, "livingNo=");
                String liveId = StringHandle.AnalysisCommon(e.Uri.Query, "liveId=");
                String action = StringHandle.AnalysisCommon(e.Uri.Query, "action=");

                if (livingNo != null && livingNo != string.Empty && liveId != null && liveId != string.Empty && action != null && action != string.Empty)
                {
                    // For a join action the live id is stored empty, although it still had to be
                    // present to pass the check above.
                    if (action.Equals("join")) {
                        liveId = "";
                    }

                    AppUIState.getIntance().LiveInfoQuery = e.Uri.Query;
                    AppUIState.getIntance().LiveNumber = livingNo;
                    AppUIState.getIntance().GalvelioLiveId = liveId;
                    AppUIState.getIntance().LiveAction = action;
                    AppUIState.getIntance().CallType = UIDialType.AudioVideo;
                    AppUIState.getIntance().CallSessionMode = UICallSessionMode.GalvelioLive;
                    AppUIState.getIntance().IsScheduledMeeetingControl = false;
                    AppUIState.getIntance().mAnonymousCall = false;
                    // All the shared call state above is set before PrepareToMakeCall, which is
                    // passed the live number.
                    AppUIState.getIntance().PrepareToMakeCall(livingNo, false, true);
                    mEnterMeeting = true;

                    this.Close();
                }
            }
            else if (e.Uri.Scheme.Equals("torrera"))
            {
                // Page log messages: navigation is cancelled and the query text, if there is any,
                // is written to the log; other hosts under this scheme navigate normally.
                if (e.Uri.Host.Equals("log"))
                {
                    e.Cancel = true;
                    if (e.Uri.Query != null)
                    {
                        log.Info(e.Uri.Query);
                    }
                }

            }
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove throws unless the left button is down, which the check above ensures.
                this.DragMove();
            }
        }
        #region Window_Click
        private void BtnMainMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void BtnMainMaximize_Click(object sender, RoutedEventArgs e)
        {
            SwitchWindowState(false);
        }

        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            this.Window_Closed(sender, e);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The main control window is reopened only when the window was not closed to enter a
            // live call.
            if (!mEnterMeeting) {
                AppUIState.getIntance().OpenMainControlWindow();
            }

            AppUIState.getIntance().CloseHostLiveWindow();
            Win32.SetThreadExecutionState(Win32.ExecutionFlag.Continus);
        }
        #endregion Window_Click

        #region WindowStateSwitch
        /// <summary>
        /// Toggles on the current state. From Normal with fullScreen false, it maximizes and swaps
        /// the button images to restore. From Maximized with fullScreen false, it restores. A
        /// Minimized window is left as is.
        /// </summary>
        private void SwitchWindowState(bool fullScreen)
        {
            switch (this.WindowState)
            {
                case System.Windows.WindowState.Normal:
                    bFullScreen = fullScreen;
                    if (fullScreen)
                    {
                        switch2FullScreenState();
                    }
                    else
                    {
                        switch2MaxState();
                    }
                    break;
                case System.Windows.WindowState.Maximized:
                    if (fullScreen && (bFullScreen == false))
                    {
                        bFullScreen = fullScreen;
                        switch2FullScreenState();
                    }
                    else
                    {
                        switch2NormalState();
                    }
                    break;
            }
        }

        private void switch2MaxState()
        {
            this.WindowState = System.Windows.WindowState.Normal;
            this.WindowState = System.Windows.WindowState.Maximized;
            // Each call swaps one visual state of the maximize button (normal, hover, pressed) to
            // the restore artwork.
            changeButtonImageSource(BtnMainMax, "imageMaxNormal", "imgRestoreNormal");
            changeButtonImageSource(BtnMainMax, "imageMaxOver", "imgRestoreOver");
            changeButtonImageSource(BtnMainMax, "imageMaxClick", "imgRestoreClick");
        }

        private void switch2FullScreenState()
        {
            this.WindowState = System.Windows.WindowState.Normal;
            this.WindowState = System.Windows.WindowState.Maximized;
        }

        private void switch2NormalState()
        {
            this.WindowState = System.Windows.WindowState.Normal;
            changeButtonImageSource(BtnMainMax, "imageMaxNormal", "imgMaxNormal");
            changeButtonImageSource(BtnMainMax, "imageMaxOver", "imgMaxOver");
            changeButtonImageSource(BtnMainMax, "imageMaxClick", "imgMaxClick");
        }

        private void changeButtonImageSource(System.Windows.Controls.Button button, string imageName, string sourceName)
        {
            // Looks the named image up inside the button's control template. If the template has
            // no such Image, the button is left unchanged, while a missing resource key makes
            // FindResource throw.
            System.Windows.Controls.Image image = button.Template.FindName(imageName, button) as System.Windows.Controls.Image;
            if (image != null)
            {
                image.Source = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource(sourceName);
            }
        }
        private void Resize(object sender, MouseButtonEventArgs e)
        {
            mResizer.resizeWindow(sender);
        }

        private void DisplayResizeCursor(object sender, MouseEventArgs e)
        {
            mResizer.displayResizeCursor(sender);
        }

        private void ResetCursor(object sender, MouseEventArgs e)
        {
            mResizer.resetCursor();
        }

        private void Drag(object sender, MouseButtonEventArgs e)
        {
            mResizer.dragWindow();
        }
        #endregion

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}
