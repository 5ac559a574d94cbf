using log4net;
using Microsoft.WindowsAPICodePack.Shell;
using mshtml;
using FenmeVex.View.Common;
using FenmeVex.View.Utils;
using FenmeVex.ViewModel;
using System;
using System.Web.Services;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Timers;
using System.Windows.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Script.Services;

namespace FenmeVex.View
{
    /// <summary>
    /// webborwerlaunchconfpage.xaml 的交互逻辑
    /// </summary>
    public partial class WebBorwerLaunchConfPage : Page
    {
        private static ILog log = LogManager.GetLogger(typeof(WebBorwerLaunchConfPage).Name);

        /// <summary>
        /// Static and stateless, it reads the server address through the service factory on each
        /// call. The ScriptMethod and WebMethod attributes are System.Web metadata, and nothing in
        /// this class reads them.
        /// </summary>
        [ScriptMethod]
        [WebMethodAttribute]
        public static string GetServerHost() {
            return VellaLix.Service.GalvelioServiceFactory.getGalvelioService().dbGetServerAddress().mServerAddress;
        }

        public WebBorwerLaunchConfPage()
        {
            InitializeComponent();
            // Subscribed before any navigation, so every link from the loaded page passes through
            // the handler.
            myWebBrowser.Navigating += new NavigatingCancelEventHandler(WebBrowser_Navigating);
            myWebBrowser.LoadCompleted += delegate
            {
                //清除网页中默认的菜单
                HTMLDocumentEvents_Event iEvent;
                iEvent = (HTMLDocumentEvents_Event)myWebBrowser.Document;//屏蔽右键弹出提示
                // Returning false cancels the right-click menu. The handler is attached again for
                // each new document.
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
            // Disposing releases the underlying browser instance, so the page must not navigate
            // afterwards.
            myWebBrowser.Dispose();
        }

        /// <summary>
        /// 打开web页面
        /// </summary>
        public void OpenWebBrowser()
        {

            string sUrl = GetInviteMeetingUrl();
            if (sUrl == string.Empty)
            {
                log.Error("get share center url error !");
                return;
            }

            log.Info("galvelio share center url: " + sUrl);
            try
            {
                WebBrowserZoomInvoker.AddZoomInvoker(myWebBrowser);
                // Any exception is logged and swallowed, with no signal to the caller.
                myWebBrowser.Navigate(sUrl, "", null, VellaLix.Utils.http.HttpRequest.GetAdditionalHeaders());
            }
            catch (Exception e)
            {
                log.Error("web brower navigate error, url: " + sUrl, e);
            }
        }

        private void WebBrowser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Non-torrera URIs load normally. Torrera hosts other than call and log are not
            // cancelled.
            if (e.Uri != null && e.Uri.Scheme != null && e.Uri.Scheme.Equals("torrera"))
            {
                // call 接口调用
                switch (e.Uri.Host)
                {
                    case "call":
                        {
                            e.Cancel = true;
                            string ip = StringHandle.AnalysisCommon(e.Uri.Query, "number=");
                            // An empty number swallows the click without a call or log entry.
                            if (ip != string.Empty && ip.Length > 0)
                            {
                                // Non-ASCII characters are encoded as GB2312 %XX sequences, and
                                // digits pass through unchanged.
                                string callip = HttpUtility.UrlEncode(ip, Encoding.GetEncoding("GB2312"));//编码
                                //默认为视频通话
                                AppUIState.getIntance().CallType = UIDialType.AudioVideo;
                                // Resets the scheduled-meeting flag, which the appointment page
                                // may have set on the shared AppUIState.
                                AppUIState.getIntance().IsScheduledMeeetingControl = false;
                                AppUIState.getIntance().CallSessionMode = UICallSessionMode.CallOnly;
                                AppUIState.getIntance().mAnonymousCall = false;
                                AppUIState.getIntance().PrepareToMakeCall(callip, false, true);
                            }
                        }
                        break;
                    case "log":
                        {
                            e.Cancel = true;
                            // The query is logged with its leading '?', and the custom URI is
                            // never loaded.
                            if (e.Uri.Query != null)
                                log.Info(e.Uri.Query);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the {0} placeholder with
        /// "?random=N&amp;locale=...&amp;userInEnterprise=true|false", where N ranges from 1000 to
        /// 9998. An unset template returns empty, and OpenWebBrowser logs that as an error.
        /// </summary>
        private string GetInviteMeetingUrl()
        {
            if (AppUIState.getIntance().Html5Urls.pcInviteMeetingUrl.Length != 0)
            {
                Random rd = new Random();
                int num = rd.Next(1000, 9999);
                string param = "?random=" + num + "&locale=" + AppUtils.sH5Locale
                    + "&userInEnterprise="
                    + (AppUIState.getIntance().UserInEnterprise ? "true" : "false");
                return string.Format(AppUIState.getIntance().Html5Urls.pcInviteMeetingUrl, param);
            }
            else
                return string.Empty;
        }
    }
}
