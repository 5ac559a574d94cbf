/*
 * Zooms each page loaded in a WebBrowser to the screen's DPI scale. After every LoadCompleted it
 * calls the browser's ExecWB optical-zoom command through reflection.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;

namespace FenmeVex.View
{
    /// <summary>
    /// 网页按系统DPI缩放：每次页面加载完成后，用IE的光学缩放把页面放大到DPI比例(如150%)
    /// </summary>
    public static class WebBrowserZoomInvoker
    {
        private const int OLECMDID_OPTICAL_ZOOM = 63;
        private const int OLECMDEXECOPT_DONTPROMPTUSER = 2;

        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(WebBrowserZoomInvoker).Name);

        public static void AddZoomInvoker(WebBrowser webBrowser)
        {
            if (webBrowser == null)
                return;
            // Removing before adding keeps one subscription per browser even if this is called
            // several times.
            webBrowser.LoadCompleted -= WebBrowser_LoadCompleted;
            webBrowser.LoadCompleted += WebBrowser_LoadCompleted;
        }

        private static void WebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            WebBrowser webBrowser = sender as WebBrowser;
            try
            {
                // DpiScaleX 1.5 gives 150 and 1.25 gives 125; at 100 the page is left at its
                // default zoom.
                int zoom = (int)Math.Round(VisualTreeHelper.GetDpi(webBrowser).DpiScaleX * 100);
                if (zoom == 100)
                    return;

                // The ActiveX object is read through a non-public property; if that property or
                // its value is missing, no zoom is applied and nothing is logged.
                PropertyInfo axProperty = typeof(WebBrowser).GetProperty("AxIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
                object axWebBrowser = axProperty != null ? axProperty.GetValue(webBrowser, null) : null;
                if (axWebBrowser != null)
                {
                    axWebBrowser.GetType().InvokeMember("ExecWB", BindingFlags.InvokeMethod, null, axWebBrowser,
                        new object[] { OLECMDID_OPTICAL_ZOOM, OLECMDEXECOPT_DONTPROMPTUSER, zoom, IntPtr.Zero });
                }
            }
            catch (Exception ex)
            {
                // Any failure, from reflection or from the COM call, is logged as a warning and
                // the page keeps its default zoom.
                log.Warn("WebBrowser zoom failed: " + ex.Message);
            }
        }
    }
}
