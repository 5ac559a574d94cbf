using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using FenmeVex.View.Utils;
using FenmeVex.View.Common;
using System.Web.Script.Serialization;

namespace FenmeVex.View
{
    /// <summary>
    /// ShareCenterPage.xaml 的交互逻辑
    /// </summary>
    public partial class ShareCenterPage : System.Windows.Controls.Page
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ShareCenterPage).Name);
        private WebBrowser mWebBrower = null;
        
        public ShareCenterPage()
        {
            this.InitializeComponent();
        }

        public void Init()
        {
            mWebBrower = new WebBrowser();
            mWebBrower.LoadCompleted += new LoadCompletedEventHandler(WebBrowser_LoadCompleted);
            mWebBrower.Navigating += new NavigatingCancelEventHandler(WebBrowser_Navigating);

            FolersBD.Child = mWebBrower;

            OpenShareCenterWebBrowser();
        }

        public void CleanWebCache()
        {
            if (mWebBrower != null)
            {
                mWebBrower.Dispose();
                mWebBrower = null;
            }
        }

        public void OpenShareCenterWebBrowser()
        {
            string url = GetShareCenterUrl();
            // An empty URL means no share center template is configured, and the page stays blank.
            if (url == string.Empty)
            {
                log.Error("get share center url error !");
                return;
            }
            
            log.Info("galvelio share center url: " + url);

            try
            {
                WebBrowserZoomInvoker.AddZoomInvoker(mWebBrower);
                // Sends extra headers from the HTTP helper along with the request. Any exception
                // from the zoom setup or the navigation is logged, not rethrown.
                mWebBrower.Navigate(url, "", null, VellaLix.Utils.http.HttpRequest.GetAdditionalHeaders());
                return;
            }
            catch (Exception ex)
            {
                log.Error("web brower navigate error, url: " + url, ex);
                return;
            }
        }

        private void WebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            mshtml.HTMLDocument doc =
                     (mshtml.HTMLDocument)mWebBrower.Document;
            // Hides the scrollbars of the loaded document, both through CSS overflow and through
            // the scroll attribute on the body.
            doc.documentElement.style.overflow = "hidden";
            doc.body.setAttribute("scroll", "no", 1);
        }

        private void WebBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.Uri != null && e.Uri.Scheme != null)
            {
                log.Info("folder operation scheme :" + e.Uri.Scheme);

                if (e.Uri.Scheme.Equals("obnerex-open"))
                {                
                    e.Cancel = true;
                    // Takes the value after url= from the query, which is base64 text decoded as
                    // UTF-8. The navigation is cancelled, so the browser itself never leaves the
                    // page.
                    string encodeBase64 = StringHandle.AnalysisCommon(e.Uri.Query, "url=");
                    AppUIState.getIntance().ShareCenterUrl = StringHandle.DecodeBase64(System.Text.Encoding.UTF8, encodeBase64);

                    AppUIState.getIntance().OpenShareCenterPlayWindow();
                }
            }

            if (e.Uri != null && e.Uri.Scheme != null && e.Uri.Scheme.Equals("torrera"))
            {
                if (e.Uri.Host.Equals("openbrowser"))
                {
                    e.Cancel = true;
                    string encodeBase64 = StringHandle.AnalysisCommon(e.Uri.Query, "url=");
                    string url = StringHandle.DecodeBase64(System.Text.Encoding.UTF8, encodeBase64);

                    Uri target;
                    // Only absolute http or https addresses are passed to Process.Start; anything
                    // else is ignored with no log entry.
                    if (Uri.TryCreate(url, UriKind.Absolute, out target)
                        && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps))
                    {
                        System.Diagnostics.Process.Start(url);
                    }
                }
                else if (e.Uri.Host.Equals("log"))
                {
                    e.Cancel = true;

                    if (e.Uri.Query != null)
                    {
                        log.Info(e.Uri.Query);
                    }
                }
            }
            return;
        }

        private string GetShareCenterUrl()
        {
            if (AppUIState.getIntance().Html5Urls.shareCenterUrl.Length != 0)
            {
                Random r = new Random();
                int random = r.Next(1000, 9999);

                // Unlike the scheduling window, no leading '?' is added here, so any separator
                // must come from the template's text around the placeholder.
                string queryParam = "random=" + random
                                  + "&locale=" + AppUtils.sH5Locale
                                  + "&userInEnterprise=" + (AppUIState.getIntance().UserInEnterprise ? "true" : "false");

                return string.Format(AppUIState.getIntance().Html5Urls.shareCenterUrl, queryParam);
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
