/*
 * Shows the conference-scheduling web page in a WPF WebBrowser and turns links clicked in it into
 * calls in the desktop client. OpenWebBrowser builds the start URL in GetConferenceSchedulerUrl
 * and navigates with extra HTTP headers. The page talks back by navigating to "torrera" URIs,
 * which WebBrowser_Navigating cancels and parses. Call requests write meeting details into the
 * shared AppUIState singleton before calling PrepareToMakeCall, so that order must be kept.
 * CleanWebCache disposes the browser, so it belongs after the last use of this page.
 */
using log4net;
using mshtml;
using FenmeVex.View.Common;
using FenmeVex.View.Utils;
using FenmeVex.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.WindowsAPICodePack.Shell;
using System.Timers;
using System.Windows.Threading;
using System.Web;

namespace FenmeVex.View
{
    /// <summary>
    /// webborwerappointmentpage.xaml 的交互逻辑
    /// </summary>
    public partial class WebBorwerAppointmentPage : Page
    {
        private static ILog log = LogManager.GetLogger(typeof(WebBorwerAppointmentPage).Name);
		
        public WebBorwerAppointmentPage()
        {
            InitializeComponent();

            // Subscribed in the constructor, before OpenWebBrowser runs, so the first navigation
            // passes through WebBrowser_Navigating as well.
            myWebBrowser.Navigating += new NavigatingCancelEventHandler(WebBrowser_Navigating);
            // Runs after every load, because each loaded document is a new mshtml object that
            // needs its own handler.
            myWebBrowser.LoadCompleted += delegate
            {
                //清除网页中默认的菜单
                HTMLDocumentEvents_Event iEvent;
                iEvent = (HTMLDocumentEvents_Event)myWebBrowser.Document;//屏蔽右键弹出提示
                // Returning false from oncontextmenu cancels the browser's own right-click menu
                // for this document.
                iEvent.oncontextmenu += delegate ()
                {
                    return false;
                };
            };
        }

        /// <summary>
        /// 清理webbrowsercontrol缓存
        /// </summary>
        public void CleanWebCache()
        {
            // Disposing releases the underlying browser instance, so OpenWebBrowser must not be
            // called on this page afterwards.
            myWebBrowser.Dispose();
        }
        /// <summary>
        /// 打开web页面
        /// </summary>
        public void OpenWebBrowser()
        {

            string sUrl = GetConferenceSchedulerUrl();
            // An empty result means no template is configured, so nothing is loaded and the
            // browser keeps whatever it showed before.
            if (sUrl == string.Empty)
            {
                log.Error("get share center url error !");
                return;
            }

            log.Info("galvelio share center url: " + sUrl);
            try
            {
                WebBrowserZoomInvoker.AddZoomInvoker(myWebBrowser);
                // Empty target frame and null post data give a plain GET that carries the
                // HttpRequest headers. Any exception is logged and swallowed, so callers get no
                // sign that the page failed to open.
                myWebBrowser.Navigate(sUrl, "", null, VellaLix.Utils.http.HttpRequest.GetAdditionalHeaders());
            }
            catch (Exception e)
            {
                log.Error("web brower navigate error, url: " + sUrl, e);
            }
        }

        private void WebBrowser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if (e.Uri != null && e.Uri.Scheme != null && e.Uri.Scheme.Equals("torrera"))
            {
                // call 接口调用
                switch (e.Uri.Host)
                {
                    case "hostmeeting":
                        {
                            // Cancel comes first, so the browser never tries to load the custom
                            // URI, even when the parameters turn out to be missing.
                            e.Cancel = true;
                            string callnumber = StringHandle.AnalysisCommon(e.Uri.Query, "number=");
                            string meetingId = StringHandle.AnalysisCommon(e.Uri.Query, "scheduledMeetingId=");
                            string cnfName = StringHandle.AnalysisCommon(e.Uri.Query, "title=");
                            // Both the number and the meeting id are required. If either is null
                            // or empty, the click is swallowed with no call and no log entry.
                            if (callnumber != null && callnumber != string.Empty && meetingId != null && meetingId != string.Empty)
                            {
                                // These fields mark the call as a scheduled meeting of type
                                // MeetingMgr, not anonymous. PrepareToMakeCall runs only after all
                                // of them are set.
                                AppUIState.getIntance().IsScheduledMeeetingControl = true;
                                AppUIState.getIntance().ScheduledMeeetingId = meetingId;
                                AppUIState.getIntance().ScheduledMeeetingTitle = cnfName;
                                AppUIState.getIntance().CallType = UIDialType.MeetingMgr;
                                AppUIState.getIntance().CallSessionMode = UICallSessionMode.CallOnly;
                                AppUIState.getIntance().mAnonymousCall = false;
                                AppUIState.getIntance().PrepareToMakeCall(callnumber, false, true);
                            }
                            break;
                        }
                    case "call":
                        {
                            e.Cancel = true;
                            string callnumber = StringHandle.AnalysisCommon(e.Uri.Query, "number=");
                            string meetingId = StringHandle.AnalysisCommon(e.Uri.Query, "scheduledMeetingId=");
                            string cnfpassword = StringHandle.AnalysisCommon(e.Uri.Query, "password=");
                            string cnfName = StringHandle.AnalysisCommon(e.Uri.Query, "title=");
                            // The password is stored before the check below, so it is overwritten
                            // even when no call follows.
                            AppUIState.getIntance().ScheduledEvent.password = cnfpassword;
                            if (callnumber != null && callnumber != string.Empty && meetingId != null && meetingId != string.Empty)
                            {
                                AppUIState.getIntance().IsScheduledMeeetingControl = true;
                                AppUIState.getIntance().ScheduledMeeetingId = meetingId;
                                AppUIState.getIntance().ScheduledMeeetingTitle = cnfName;
                                // This block matches the hostmeeting branch except that the call
                                // type is AudioVideo instead of MeetingMgr.
                                AppUIState.getIntance().CallType = UIDialType.AudioVideo;
                                AppUIState.getIntance().CallSessionMode = UICallSessionMode.CallOnly;
                                AppUIState.getIntance().mAnonymousCall = false;
                                AppUIState.getIntance().PrepareToMakeCall(callnumber, false, true);
                            }
                            break;
                        }
                    case "log":
                        {
                            e.Cancel = true;
                            if (e.Uri.Query != null)
                                log.Info(e.Uri.Query);
                            break;
                        }

                }
            }
        }

        /// <summary>
        /// Fills the {0} placeholder of the pcScheduledMeetingUrl template with a query string, or
        /// returns empty when no template is set. Random.Next(1000, 9999) yields 1000 to 9998,
        /// because the upper bound is exclusive, so the URL differs between calls. Example: num
        /// 4821 with UserInEnterprise true puts
        /// "?random=4821&amp;locale=&lt;sH5Locale&gt;&amp;userInEnterprise=true" in place of {0}. A
        /// template without {0} silently drops the parameters.
        /// </summary>
        private string GetConferenceSchedulerUrl()
        {
            if (AppUIState.getIntance().Html5Urls.pcScheduledMeetingUrl.Length != 0)
            {
                Random rd = new Random();
                int num = rd.Next(1000, 9999);
                string param = "?random=" + num + "&locale=" + AppUtils.sH5Locale
                    + "&userInEnterprise="
                    + (AppUIState.getIntance().UserInEnterprise ? "true" : "false");
                return string.Format(AppUIState.getIntance().Html5Urls.pcScheduledMeetingUrl,param);
            }
            else
                return string.Empty;
        }
    }
}
