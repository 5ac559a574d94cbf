/*
 * Hosts the web contacts directory in a WebBrowser and turns the page's own link navigations into
 * client actions. OpenContactsH5WebBrowser builds the directory URL, stores it in urlInContact and
 * navigates with the HTTP helper's extra headers; F5 reloads that stored URL. Every navigation
 * passes through WebBrowser_Navigating, which cancels links using the "torrera" scheme. It maps
 * their host to a video call, a room call, an audio-only call or a log line, writing the shared
 * AppUIState and DataManager singletons before PrepareToMakeCall. WebBrowserHelper.ClearCache
 * empties the WinINet cache groups and entries before each open and each refresh.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using FenmeVex.ViewModel;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using log4net;
using VellaLix.Utils.http;
using Microsoft.Win32;

namespace FenmeVex.View
{
    /// <summary>
    /// ContactsH5Page.xaml 的交互逻辑
    /// </summary>
    public partial class ContactsH5Page : Page
    {
        static ILog log = LogManager.GetLogger(typeof(ContactsH5Page).Name);
        /// <summary>
        /// Set by a Backspace press and consumed by the next Navigating event, which it cancels;
        /// any other key clears it.
        /// </summary>
        bool backCalled = false;
        /// <summary>
        /// Last URL OpenContactsH5WebBrowser built, reused verbatim by F5, so a refresh keeps the
        /// same random query value; empty when no URL could be built, which makes F5 do nothing.
        /// </summary>
        string urlInContact = string.Empty;

        public ContactsH5Page()
        {
            InitializeComponent();

            myWebBrowser.LoadCompleted += new LoadCompletedEventHandler(WebBrowser_LoadCompleted);
            myWebBrowser.Navigating += new NavigatingCancelEventHandler(WebBrowser_Navigating);
            // Registered with handledEventsToo set to true so F5 still reaches WebBrowser_KeyDown
            // when the browser has already marked the key as handled.
            myWebBrowser.AddHandler(UIElement.KeyDownEvent, new RoutedEventHandler(WebBrowser_KeyDown), true);

            // The first navigation after a Backspace press is cancelled whatever triggered it,
            // which keeps Backspace from moving the page away.
            myWebBrowser.PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Back)
                {
                    backCalled = true;
                }
                else
                {
                    backCalled = false;
                }
            };
        }

        void WebBrowser_KeyDown(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cast holds because this handler is only registered for KeyDownEvent; the
                // catch below logs any failure instead of letting it escape the key handler.
                KeyEventArgs keyEventArgs = (KeyEventArgs)e;
                if (keyEventArgs.Key == Key.F5)
                {
                    WebBrowserHelper.ClearCache();

                    if (!urlInContact.Equals(string.Empty))
                    {
                        string url = urlInContact;

                        WebBrowserZoomInvoker.AddZoomInvoker(myWebBrowser);

                        myWebBrowser.Navigate(url, string.Empty, null, HttpRequest.GetAdditionalHeaders());
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("web brower navigate error in refreash, url: " + urlInContact, ex);
            }

        }

        public void OpenContactsH5WebBrowser()
        {
            // Cleared before the URL is built, so even a failed open leaves the cache empty.
            WebBrowserHelper.ClearCache();

            string contactsCenterUrl = GetContactsCenterUrl();

            // Stored before the empty check, so a failed build also turns F5 into a no-op.
            urlInContact = contactsCenterUrl;

            if (contactsCenterUrl.Equals(string.Empty))
            {
                log.Error("get contacts  url error !");
                return;
            }

            log.Info("galvelio contacts url: " + contactsCenterUrl);

            try
            {
                WebBrowserZoomInvoker.AddZoomInvoker(myWebBrowser);

                myWebBrowser.Navigate(contactsCenterUrl, string.Empty, null, HttpRequest.GetAdditionalHeaders());
            }
            catch (Exception ex)
            {
                log.Error("web brower navigate error, url: " + contactsCenterUrl, ex);
            }
        }

        private void WebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            //清除网页中默认的菜单
            mshtml.HTMLDocumentEvents_Event iEvent = (mshtml.HTMLDocumentEvents_Event)myWebBrowser.Document;
            iEvent.oncontextmenu += delegate ()
            {
                return false;
            };
        }

        private void WebBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Cancels exactly one navigation after Backspace, then resets so later links work.
            if (backCalled)
            {
                e.Cancel = true;
                backCalled = false;
            }

            // Only "torrera" links are intercepted; any other scheme, and any "torrera" host not
            // matched below, navigates normally.
            if (e.Uri != null && e.Uri.Scheme != null && e.Uri.Scheme.Equals("torrera"))
            {
                log.Info("contacts operation scheme :" + e.Uri.Scheme);
                if (e.Uri.Host.Equals("call"))//普通
                {
                    // Cancelled before parsing, so even a link without a number never leaves the
                    // page.
                    e.Cancel = true;
                    // Value of the number key as AnalysisCommon extracts it from the query; null
                    // or empty skips the call.
                    string phoneNumber = FenmeVex.View.Common.StringHandle.AnalysisCommon(e.Uri.Query, "number=");
                    if (!string.IsNullOrEmpty(phoneNumber))
                    {
                        // PrepareToMakeCall receives the number URL-encoded with GB2312 while
                        // DataManager keeps the raw text; for example "12 34" is passed as
                        // "12+34".
                        string phoneNomberEncode = System.Web.HttpUtility.UrlEncode(phoneNumber, System.Text.Encoding.GetEncoding("GB2312"));
                        DataManager.GetInstance().callNumber = phoneNumber;
                        // These four settings are written to the shared AppUIState before
                        // PrepareToMakeCall is invoked.
                        AppUIState.getIntance().CallType = UIDialType.AudioVideo;
                        AppUIState.getIntance().IsScheduledMeeetingControl = false;
                        AppUIState.getIntance().CallSessionMode = UICallSessionMode.CallOnly;
                        AppUIState.getIntance().mAnonymousCall = false;
                        AppUIState.getIntance().PrepareToMakeCall(phoneNomberEncode, false, true);
                    }
                }
                else if (e.Uri.Host.Equals("calluserroom"))//聊友
                {
                    e.Cancel = true;
                    // Room links carry the target in the uid key instead of number; the value goes
                    // through the same encoding and shared-state setup.
                    string phoneNumber = FenmeVex.View.Common.StringHandle.AnalysisCommon(e.Uri.Query, "uid=");
                    if (!string.IsNullOrEmpty(phoneNumber))
                    {
                        string phoneNomberEncode = System.Web.HttpUtility.UrlEncode(phoneNumber, System.Text.Encoding.GetEncoding("GB2312"));
                        DataManager.GetInstance().callNumber = phoneNumber;
                        AppUIState.getIntance().CallType = UIDialType.AudioVideo;
                        AppUIState.getIntance().IsScheduledMeeetingControl = false;
                        AppUIState.getIntance().CallSessionMode = UICallSessionMode.CallOnly;
                        AppUIState.getIntance().mAnonymousCall = false;
                        // Differs from the plain call only in the second argument, true here.
                        AppUIState.getIntance().PrepareToMakeCall(phoneNomberEncode, true, true);
                    }
                }
                else if (e.Uri.Host.Equals("audiocall"))//音频
                {
                    e.Cancel = true;
                    string phoneNumber = FenmeVex.View.Common.StringHandle.AnalysisCommon(e.Uri.Query, "number=");
                    if (!string.IsNullOrEmpty(phoneNumber))
                    {
                        string phoneNomberEncode = System.Web.HttpUtility.UrlEncode(phoneNumber, System.Text.Encoding.GetEncoding("GB2312"));
                        DataManager.GetInstance().callNumber = phoneNumber;
                        AppUIState.getIntance().CallType = UIDialType.AudioVideo;
                        AppUIState.getIntance().IsScheduledMeeetingControl = false;
                        AppUIState.getIntance().CallSessionMode = UICallSessionMode.CallOnly;
                        AppUIState.getIntance().mAnonymousCall = false;
                        // Same as the plain call except that DataManager is set to mute outgoing
                        // video and keep the microphone on before the call is prepared.
                        DataManager.GetInstance().InCallVideoMute = true;
                        DataManager.GetInstance().InCallMicMute = false;
                        AppUIState.getIntance().PrepareToMakeCall(phoneNomberEncode, false, true);
                    }
                }
                else if (e.Uri.Host.Equals("log"))//H5Log
                {
                    // Log links never navigate; their query string, with its leading "?", goes
                    // into this client's log.
                    e.Cancel = true;
                    if (e.Uri.Query != null)
                    {
                        log.Info(e.Uri.Query);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the placeholder of the pcContactUrl template; returns empty when no template is
        /// configured, which OpenContactsH5WebBrowser treats as failure.
        /// </summary>
        private String GetContactsCenterUrl()
        {
            if (AppUIState.getIntance().Html5Urls.pcContactUrl.Length <= 0)
                return String.Empty;
            Random ran = new Random();
            // Next(1000, 9999) yields 1000 to 9998, a query value that usually differs between
            // opens.
            int RandKey = ran.Next(1000, 9999);
            // Example: key 4821 for an enterprise user gives "random=4821&locale=" + sH5Locale +
            // "&userInEnterprise=true"; the locale is inserted without URL encoding.
            string param = "random=" + RandKey + "&locale=" + Utils.AppUtils.sH5Locale + "&userInEnterprise=" + (AppUIState.getIntance().UserInEnterprise ? "true" : "false");
            return string.Format(AppUIState.getIntance().Html5Urls.pcContactUrl, param);
        }
    }

    public class WebBrowserHelper
    {
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool FindCloseUrlCache(IntPtr hEnumHandle);

        /// <summary>
        /// Deletes every WinINet cache group first, then every cache entry; it keeps no state
        /// between calls.
        /// </summary>
        public static void ClearCache()
        {
            long groupId = 0;
            // A zero handle means there are no groups; otherwise each found group is deleted
            // before moving to the next, until FindNextUrlCacheGroup fails.
            IntPtr entriesHandle = Win32.FindFirstUrlCacheGroup(0, 0, IntPtr.Zero, 0, ref groupId, IntPtr.Zero);
            if (entriesHandle != IntPtr.Zero)
                while (true)
                {
                    Win32.DeleteUrlCacheGroup(groupId, 2, IntPtr.Zero);
                    var result = Win32.FindNextUrlCacheGroup(entriesHandle, ref groupId, IntPtr.Zero);
                    if (!result) break;
                }
            if (entriesHandle != IntPtr.Zero)
                FindCloseUrlCache(entriesHandle);

            var cacheEntryInfoBufferSizeInitial = 0;
            // Sizing call: with no buffer and size 0 it fails and writes the needed byte count
            // into cacheEntryInfoBufferSizeInitial; any other error, such as an empty cache, skips
            // entry deletion.
            Win32.FindFirstUrlCacheEntry(null, IntPtr.Zero, ref cacheEntryInfoBufferSizeInitial);
            if (Marshal.GetLastWin32Error() == 122)//ERROR_INSUFFICIENT_BUFFER
            {
                // cacheEntryInfoBufferSize tracks the real allocation, while
                // cacheEntryInfoBufferSizeInitial is the in/out size the API overwrites on every
                // call.
                var cacheEntryInfoBufferSize = cacheEntryInfoBufferSizeInitial;
                var cacheEntryInfoBuffer = Marshal.AllocHGlobal(cacheEntryInfoBufferSize);
                entriesHandle = Win32.FindFirstUrlCacheEntry(null, cacheEntryInfoBuffer, ref cacheEntryInfoBufferSizeInitial);
                if (entriesHandle != IntPtr.Zero)
                {
                    while (true)
                    {
                        var internetCacheEntry = (Win32.INTERNET_CACHE_ENTRY_INFOA)Marshal.PtrToStructure(cacheEntryInfoBuffer, typeof(Win32.INTERNET_CACHE_ENTRY_INFOA));
                        // Reset before each call because the previous call overwrote it; a stale
                        // smaller size would make the API report the buffer as too small.
                        cacheEntryInfoBufferSizeInitial = cacheEntryInfoBufferSize;
                        Win32.DeleteUrlCacheEntry(internetCacheEntry.lpszSourceUrlName);
                        var result = Win32.FindNextUrlCacheEntry(entriesHandle, cacheEntryInfoBuffer, ref cacheEntryInfoBufferSizeInitial);
                        // An entry larger than the buffer, say 900 bytes against 600, grows the
                        // buffer to the reported 900 and retries that entry once.
                        if (!result && Marshal.GetLastWin32Error() == 122)
                        {
                            cacheEntryInfoBufferSize = cacheEntryInfoBufferSizeInitial;
                            cacheEntryInfoBuffer = Marshal.ReAllocHGlobal(cacheEntryInfoBuffer, (IntPtr)cacheEntryInfoBufferSize);
                            result = Win32.FindNextUrlCacheEntry(entriesHandle, cacheEntryInfoBuffer, ref cacheEntryInfoBufferSizeInitial);
                        }
                        // Any remaining failure, including the normal end of the enumeration, ends
                        // the loop.
                        if (!result) break;
                    }
                    FindCloseUrlCache(entriesHandle);
                }
                // cacheEntryInfoBuffer always holds the current pointer, so this also frees a
                // buffer moved by ReAllocHGlobal.
                Marshal.FreeHGlobal(cacheEntryInfoBuffer);
            }
        }
    }
}
