using log4net;
using mshtml;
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
using VellaLix.Service;
using FenmeVex.View.Common;

namespace FenmeVex.View
{
    /// <summary>
    /// webborwercreatelivepage.xaml 的交互逻辑
    /// </summary>
    public partial class WebBorwerCreateLivePage : Page
    {
        private static ILog log = LogManager.GetLogger(typeof(WebBorwerCreateLivePage).Name);
		
        public WebBorwerCreateLivePage()
        {
            InitializeComponent();
            // Subscribed in the constructor, so the first navigation started by OpenWebBrowser is
            // seen too.
            myWebBrowser.Navigating += new NavigatingCancelEventHandler(WebBrowser_Navigating);
            myWebBrowser.LoadCompleted += delegate
            {
                //清除网页中默认的菜单
                HTMLDocumentEvents_Event iEvent;
                iEvent = (HTMLDocumentEvents_Event)myWebBrowser.Document;//屏蔽右键弹出提示
                // Returning false suppresses the context menu. The handler is attached again on
                // every load, because each load brings a new document.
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

            string sUrl = GetGalvelioLiveUrl();
            if (sUrl == string.Empty)
            {
                log.Error("get share center url error !");
                return;
            }

            log.Info("galvelio share center url: " + sUrl);
            try
            {
                WebBrowserZoomInvoker.AddZoomInvoker(myWebBrowser);
                // Any exception from Navigate is logged and swallowed, so callers get no sign of
                // failure.
                myWebBrowser.Navigate(sUrl, "", null, VellaLix.Utils.http.HttpRequest.GetAdditionalHeaders());
            }
            catch (Exception e)
            {
                log.Error("web brower navigate error, url: " + sUrl, e);
            }
        }

        private void WebBrowser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Every navigation, ordinary http links included, is logged before any check, and
            // e.Uri may still be null at this point.
            log.Info(e.Uri);
            if (e.Uri != null && e.Uri.Scheme != null)
            {
                if (e.Uri.Scheme.Equals("torrera"))
                {
                    switch (e.Uri.Host)
                    {
                        case "log":
                            {
                                e.Cancel = true;
                                if (e.Uri.Query != null)
                                    log.Info(e.Uri.Query);
                            }
                            // Only the log host returns here. Any other torrera host falls through
                            // to the path and scheme checks below.
                            return;
                        default:
                            break;
                    }
                }
                // Matched on the path alone, whatever the scheme or host. The query, with its
                // leading '?', reaches the host-live window through HostLiveQuery. With an empty
                // query the navigation is still cancelled but nothing opens.
                if (e.Uri.LocalPath.Equals("/live/liveVideo/pcclient/manage"))
                {
                    e.Cancel = true;
                    string Query = e.Uri.Query;
                    if (Query != null && Query != string.Empty)
                    {
                        AppUIState.getIntance().HostLiveQuery = Query;
                        AppUIState.getIntance().OpenHostLiveWindow();
                    }
                }
                if (e.Uri.Scheme.Equals("obnerex-playback"))
                {
                    e.Cancel = true;
                    string Query = e.Uri.Query;
                    string httpServerAddr = VellaLix.Service.GalvelioServiceFactory.getGalvelioService().dbGetServerAddress().mServerAddress;
                    string httpServerPort = AppUIState.getIntance().AddressInfo.mHttpPort.ToString();
                    AppUIState.getIntance().ShareCenterUrl = "http://" + httpServerAddr + ":" + httpServerPort + "/live/liveVideo/pcclient/playback" + Query;
                    AppUIState.getIntance().OpenShareCenterPlayWindow();
                }
            }
        }

        /// <summary>
        /// Unlike the other pages, param starts with "&amp;" and is appended rather than formatted
        /// in, so liveListUrl must already contain a '?'. string.Format renders the bool as "True"
        /// or "False". The random value ranges from 1000 to 9998.
        /// </summary>
        private string GetGalvelioLiveUrl()
        {
            if (AppUIState.getIntance().Html5Urls.liveListUrl.Length != 0)
            {
                Random rd = new Random();
                int num = rd.Next(1000, 9999);
                string param = string.Format("&random={0}&locale={1}&userInEnterprise={2}",
                    num, AppUtils.sH5Locale, AppUIState.getIntance().UserInEnterprise);

                return AppUIState.getIntance().Html5Urls.liveListUrl + param;
            }
            else
                return string.Empty;
        }
    }
}
