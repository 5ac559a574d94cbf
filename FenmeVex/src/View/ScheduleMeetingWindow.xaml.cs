using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using FenmeVex.View.Utils;

namespace FenmeVex.View
{
    /// <summary>
    /// ScheduleMeetingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ScheduleMeetingWindow : Window
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ScheduleMeetingWindow).Name);
        private WebBrowserOverlay mWebBrowserOverlay = null;

        public ScheduleMeetingWindow()
        {
            this.InitializeComponent();
            mWebBrowserOverlay = new WebBrowserOverlay(bdMeetinMgrInRecv);
            mWebBrowserOverlay.DelegateNavigating += WebBrowser_Navigating;
        }

        public void Init()
        {
            OpenEditScheduleMeetingWebBrowser();
        }

        private void OpenEditScheduleMeetingWebBrowser()
        {
            // An empty result leaves the overlay hidden, but the window itself is still shown
            // below.
            string url = GetEditConferenceSchedulerUrl();
            if (url.Length != 0)
            {
                mWebBrowserOverlay.Url = url;
                mWebBrowserOverlay.Show();
            }

            this.WindowState = WindowState.Normal;
            this.Show();
        }

        public void CloseEditScheduleMeettingWeb()
        {
            mWebBrowserOverlay._wb.Dispose();
            mWebBrowserOverlay.Close();
        }

        private string GetEditConferenceSchedulerUrl()
        {
            // A stored edit URL, when set, is used as is and takes priority over the template
            // below.
            if (string.Empty != AppUIState.getIntance().EditScheduledMeeetingUrl)
            {
                return AppUIState.getIntance().EditScheduledMeeetingUrl;
            }

            if (AppUIState.getIntance().Html5Urls.pcEditScheduledMeetingUrl.Length != 0)
            {
                Random r = new Random();
                int random = r.Next(1000, 9999);

                // The string starts with '?' and is substituted into the template's placeholder.
                // For example, random 4821 and an enterprise user give
                // ?random=4821&locale=...&userInEnterprise=true. Next(1000, 9999) yields values
                // from 1000 to 9998.
                string templastUrl = "?random=" + random
                                   + "&locale=" + AppUtils.sH5Locale
                                   + "&userInEnterprise=" + (AppUIState.getIntance().UserInEnterprise ? "true" : "false");

                return string.Format(AppUIState.getIntance().Html5Urls.pcEditScheduledMeetingUrl, templastUrl);
            }
            else
            {
                return string.Empty;
            }
        }

        private void WebBrowser_Navigating(NavigatingCancelEventArgs e)
        {
            if (e.Uri != null && e.Uri.Scheme != null)
            {
                if (e.Uri.Scheme.Equals("torrera"))
                {
                    if (e.Uri.Host.Equals("log"))
                    {
                        e.Cancel = true;

                        if (e.Uri.Query != null)
                        {
                            log.Info(e.Uri.Query);
                        }

                        return;
                    }
                }

                if (e.Uri.Query.IndexOf("closeDialog=true") != -1)
                {
                    Close();
                }
            }
        }

        private void TitleBar_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            CloseEditScheduleMeettingWeb();
            AppUIState.getIntance().CloseScheduleMeetingWindow();
        }
    }
}
