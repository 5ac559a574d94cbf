/*
 * Hosts a questionnaire web page in a WebBrowserOverlay placed over bdQuizH5. SetContentUrl stores
 * the URL, navigates with the app's extra HTTP headers and shows the window. The overlay's
 * navigation and load events let the page close the window through a custom URI scheme and hide
 * its scrollbars once loaded.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VellaLix.Service;
using System.Windows.Controls;
using log4net;

using VellaLix.Service.Types;
using FenmeVex.ViewModel;
using VellaLix.Utils.http;




using log4net.Config;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace FenmeVex.View.CallWindows
{
    /// <summary>
    /// QuizWindow.xaml 的交互逻辑
    /// </summary>
    public partial class QuizWindow : Window
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(QuizWindow).Name);
        private String url = null;
        private WebBrowserOverlay mWebBrowserOverlay = null;
        public QuizWindow()
        {
            InitializeComponent();
            mWebBrowserOverlay = new WebBrowserOverlay(bdQuizH5);

            mWebBrowserOverlay.DelegateNavigating += WebBrowser_Navigating;
            mWebBrowserOverlay.DelegateWbLoadCompleted += WebBrower_LoadCompleted;
        }

        public void SetContentUrl(String url)
        {
            this.url = url;
            OpenWebBrowser(url);
        }

        public void CleanWebCache()
        {            
            // Disposes the embedded browser before closing its overlay; that browser cannot be
            // navigated again afterwards, so this belongs to final teardown.
            this.mWebBrowserOverlay._wb.Dispose();
            mWebBrowserOverlay.Close();
        }

        public void OpenWebBrowser(string url)
        {
            // An empty URL skips navigation, but the window is still restored and shown; a null
            // URL throws here.
            if (url.Length != 0) {
                WebBrowserZoomInvoker.AddZoomInvoker(mWebBrowserOverlay._wb);
                mWebBrowserOverlay.Url = url;
                // An empty target frame and null post data make this a plain GET in the same
                // frame, carrying the headers from HttpRequest.GetAdditionalHeaders.
                mWebBrowserOverlay._wb.Navigate(url, "", null, HttpRequest.GetAdditionalHeaders());
                mWebBrowserOverlay.Show();
            }

            this.WindowState = WindowState.Normal;
            this.Show();
        }
        private void WebBrowser_Navigating(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if (e.Uri != null && e.Uri.Scheme != null)
            {
                // The page signals completion by navigating to this scheme; the window is closed
                // and the navigation cancelled, so the browser never tries to load it.
                if (e.Uri.Scheme.Equals("ainemo-close"))
                {
                    AppUIState.getIntance().CloseQuizWindow();
                    e.Cancel = true;
                }
            }
        }

        private void WebBrower_LoadCompleted(NavigationEventArgs e)
        {
            // Reaches the loaded page through the MSHTML document interface and hides body
            // overflow, so the page shows no scrollbars inside the fixed window.
            mshtml.IHTMLDocument2 doc = (mshtml.IHTMLDocument2)this.mWebBrowserOverlay._wb.Document;
            doc.body.style.overflow = "hidden";
        }

        // 移动窗口位置
        private void TitleBar_MouseMove(object sender, MouseEventArgs args)
        {
            if (args.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().CloseQuizWindow();
        }
    }
}
