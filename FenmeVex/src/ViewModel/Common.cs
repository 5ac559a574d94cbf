/*
 * Keeps shared view-model types and fetches contact portraits in the background. PortraitMgr is
 * one shared instance. getPortait and getPortaitCustomization turn a portrait URL into a file name
 * in the portrait directory. If that file exists and is non-empty, they return it as a
 * BitmapImage; otherwise they return a default resource image and queue the URL. A single
 * background task drains the queue, writes each response to disk and then calls the caller's
 * action with the URL and the path, or with an empty path on failure, so callers must reload the
 * image from that callback. The remaining types are XAML converters and plain data holders for
 * countries, screens, call statistics and network tests.
 */
using GalaSoft.MvvmLight;
using log4net;
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using WinXYSDK;
using System.Windows.Controls;
using Thread = System.Threading.Thread;
using Process = System.Diagnostics.Process;
using VellaLix;
using FenmeVex.View.Utils;
using System.Windows.Data;
using FenmeVex.Common;
using System.Windows;
using System.Windows.Media.Imaging;
using VellaLix.Module.RestAPI;
using System.Threading.Tasks;
using System.Net;
using System.Net.NetworkInformation;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Microsoft.WindowsAPICodePack.Shell;
using System.Windows.Media;

namespace FenmeVex.ViewModel
{
    /// <summary>
    /// A phone country code paired with its name; the stored Code always carries a leading "+".
    /// </summary>
    public class CountryCode
    {
        public string Code { get; set; }
        public string CountryName { get; set; }
        public string defaultCode = "+86";
        /// <summary>
        /// The argument is expected without a plus sign, since one is always prepended: "86" is
        /// stored as "+86".
        /// </summary>
        public CountryCode(string code, string name)
        {

            Code = "+" + code;
            CountryName = name;
        }

        /// <summary>
        /// Falls back to defaultCode and its matching country name.
        /// </summary>
        public CountryCode()
        {
            Code = defaultCode;
            CountryName = "中国";
        }
    };

    /// <summary>
    /// Portrait cache and download queue. The private constructor and the static gInstance mean all
    /// callers share one queue, one worker flag and one counter.
    /// </summary>
    class PortraitMgr
    {
        /// <summary>
        /// Written by downloadPortrait and the worker. It is reset to 0 when a worker starts,
        /// raised by one for each item taken while more remain, and set to -1 when the last queued
        /// item is taken. With three URLs queued before the worker runs, it goes 1, 2, then -1.
        /// </summary>
        public int mDownloadCount { get; set; }
        /// <summary>
        /// One pending download: the source URL, the full destination path and the callback to
        /// notify.
        /// </summary>
        class DownloadQue
        {
            public string url;
            public string filename;
            public Action<string, string> action;

            public DownloadQue(string url, string filename, Action<string, string> action)
            {
                this.url = url;
                this.filename = filename;
                this.action = action;
            }
        }

        /// <summary>
        /// Pending downloads in FIFO order. The list is also the lock that guards mDownloadRun and
        /// mDownloadCount.
        /// </summary>
        List<DownloadQue> mDownloadQue = new List<DownloadQue>();
        /// <summary>
        /// True while a worker task is draining mDownloadQue. It changes only while the queue lock
        /// is held, so at most one worker runs.
        /// </summary>
        bool mDownloadRun = false;

        private static ILog log = LogManager.GetLogger(typeof(PortraitMgr).Name);

        private static PortraitMgr gInstance = new PortraitMgr();

        /// <summary>
        /// Creates the portrait directory up front so download can create files in it. A failure
        /// here is only logged; later writes then fail inside download and are reported with an
        /// empty path.
        /// </summary>
        private PortraitMgr()
        {
            try
            {
                String mPortraitDir = AppPathUtils.GetPortraitDir();
                if (!Directory.Exists(mPortraitDir))
                {
                    Directory.CreateDirectory(mPortraitDir);
                    log.Info("path " + mPortraitDir + " is created");
                }
            }
            catch (Exception e)
            {
                log.Info("fail to init PortraitMgr", e);
            }
        }

        public static PortraitMgr getInstance()
        {
            return gInstance;
        }

        /// <summary>
        /// Reference comparison: true only when img is the very instance held in the resource
        /// "imageDefaulContact", which is what getPortait returns when headImge is true and no
        /// cached file is usable.
        /// </summary>
        public bool isDefaultUserImage(System.Windows.Media.Imaging.BitmapImage img)
        {
            return (img == (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource("imageDefaulContact"));
        }

        /// <summary>
        /// Never waits on the network. It returns the decoded cached file when getPortraitName
        /// finds a non-empty one, or else the fallback. headImge picks the fallback:
        /// imageDefaulContact when true, imgTitleLogo when false. When no cached file exists, the
        /// URL is queued, and action later receives (url, path) or (url, "") on the worker task.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage getPortait(string url, Action<string, string> action, bool headImge = true)
        {
            // This new instance is replaced in both branches; only a resource image is ever
            // returned as the fallback.
            System.Windows.Media.Imaging.BitmapImage img = new System.Windows.Media.Imaging.BitmapImage();

            if (headImge)
            {
                img = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource("imageDefaulContact");
            }
            else
            {
                img = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource("imgTitleLogo");
            }

            System.Windows.Media.Imaging.BitmapImage defaultImage = img;
            string filename = retrivePortraitFileName(url);
            // A name that is empty, holds characters not allowed in file names, or consists only
            // of dots is never used as a path. The fallback is returned and nothing is downloaded.
            if (filename.Length == 0 || !isPortraitFileName(filename))
            {
                return defaultImage;
            }

            string fullname = string.Empty;
            // fullname is filled even when this returns false, and it then becomes the download
            // destination.
            if (!getPortraitName(filename, out fullname))
            {
                try
                {
                    downloadPortrait(url, fullname, action);
                }
                catch (Exception e)
                {
                    log.Warn("fail to download image " + e);
                }
            }
            else
            {
                try
                {
                    // A fresh BitmapImage is built rather than touching img, because img is the
                    // shared resource instance.
                    defaultImage = new System.Windows.Media.Imaging.BitmapImage();
                    defaultImage.BeginInit();
                    defaultImage.UriSource = new System.Uri(fullname, System.UriKind.Absolute);
                    defaultImage.EndInit();
                }
                catch (Exception e)
                {
                    log.Warn("fail to decode image " + fullname, e);

                    // Restores the resource fallback so the caller always receives an image.
                    defaultImage = img;
                }
            }

            return defaultImage;
        }

        /// <summary>
        /// Same flow as getPortait, but the name comes from retrivePortraitFileNameCustomization.
        /// That name holds only letters, digits and underscores, so no isPortraitFileName check is
        /// made; only an empty name returns the fallback at once.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage getPortaitCustomization(string url, Action<string, string> action, bool headImge = true)
        {
            System.Windows.Media.Imaging.BitmapImage img = new System.Windows.Media.Imaging.BitmapImage();

            if (headImge)
            {
                img = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource("imageDefaulContact");
            }
            else
            {
                img = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource("imgTitleLogo");
            }

            System.Windows.Media.Imaging.BitmapImage defaultImage = img;
            string filename = retrivePortraitFileNameCustomization(url);
            if (filename.Length == 0)
            {
                return defaultImage;
            }

            string fullname = string.Empty;
            if (!getPortraitName(filename, out fullname))
            {
                try
                {
                    downloadPortrait(url, fullname, action);
                }
                catch (Exception e)
                {
                    log.Warn("fail to download image " + e);
                }
            }
            else
            {
                try
                {
                    defaultImage = new System.Windows.Media.Imaging.BitmapImage();
                    defaultImage.BeginInit();
                    defaultImage.UriSource = new System.Uri(fullname, System.UriKind.Absolute);
                    defaultImage.EndInit();
                }
                catch (Exception e)
                {
                    log.Warn("fail to decode image " + fullname, e);

                    defaultImage = img;
                }
            }

            return defaultImage;
        }

        /// <summary>
        /// Queues one download and starts a worker only if none is running. The check and the flag
        /// update share the lock with the worker's decision to exit, so an item added as the worker
        /// finds the queue empty is either taken by that worker or gets a new one.
        /// </summary>
        public void downloadPortrait(string url, string fileName, Action<string, string> action)
        {
            lock (mDownloadQue)
            {
                mDownloadQue.Add(new DownloadQue(url, fileName, action));

                if (!mDownloadRun)
                {
                    mDownloadCount = 0;
                    // The flag is set after Task.Run but still inside the lock, so the new worker
                    // blocks at its own lock until the flag is true.
                    Task.Run(() => { runDownloadTask(); });
                    mDownloadRun = true;
                }
            }
        }

        /// <summary>
        /// Takes items one at a time under the lock and downloads outside it, so callers can keep
        /// queuing during a slow request. It clears mDownloadRun and ends only after finding the
        /// queue empty while holding the lock.
        /// </summary>
        void runDownloadTask()
        {
            while (true)
            {
                DownloadQue que = null;
                lock (mDownloadQue)
                {
                    if (mDownloadQue.Count > 0)
                    {
                        if (mDownloadQue.Count == 1)
                        {
                            mDownloadCount = -1;
                        }
                        else
                        {
                            mDownloadCount++;
                        }
                        que = mDownloadQue[0];
                        mDownloadQue.RemoveAt(0);
                    }
                    else
                    {
                        mDownloadRun = false;
                        break;
                    }
                }

                if (que != null)
                {
                    // Downloads run one after another on this single task, so a long response
                    // delays every portrait queued behind it.
                    download(que.url, que.filename, que.action);
                }
            }
        }

        /// <summary>
        /// Streams the response body into fileName, replacing any existing file, then reports (url,
        /// fileName). Any exception, such as a malformed URL, a failed request or a failed write,
        /// is logged and reported as (url, "").
        /// </summary>
        void download(string url, string fileName, Action<string, string> action)
        {
            WebRequest webRequest = null;
            bool partial = false;
            try
            {
                System.Uri uri = new System.Uri(url);
                webRequest = WebRequest.Create(uri);
                // 100000 ms is the platform's default request timeout, so GetResponse cannot wait forever.
                webRequest.Timeout = 100000;
                WebResponse response = webRequest.GetResponse();
                using (Stream stream = response.GetResponseStream())
                {
                    using (FileStream fs = new FileStream(fileName, FileMode.Create))
                    {
                        partial = true;
                        stream.CopyTo(fs);
                        fs.Flush();
                    }
                    partial = false;

                    // Runs after the file stream has been flushed and closed, so the callback can
                    // open the file.
                    action(url, fileName);
                }
            }
            catch (Exception e)
            {
                log.Info("downloadPortrait fail with ", e);
                // This catch also covers the success callback: if action throws after a good
                // write, it is called again here with an empty path.
                if (partial)
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (Exception)
                    {
                    }
                }
                action(url, "");
            }
            finally
            {
                if (webRequest != null)
                {
                    // Runs on success as well, releasing the request once the body has been copied
                    // or the attempt has failed.
                    webRequest.Abort();
                }
            }
        }

        /// <summary>
        /// Reports whether fileName is cached. A zero-length file counts as missing, so it is
        /// downloaded again.
        /// </summary>
        public bool getPortraitName(string fileName, out string fullName)
        {
            string filePath = getLocalFileName(fileName);
            fullName = filePath;
            if (File.Exists(filePath))
            {
                FileInfo fileInfo = new FileInfo(filePath);
                return fileInfo.Length > 0;
            }

            return false;
        }

        string getLocalFileName(string fileName)
        {
            String portraitDir = AppPathUtils.GetPortraitDir();
            // Joins with a backslash, so fileName must be a bare name and not a relative path.
            return portraitDir + @"\" + fileName;
        }

        /// <summary>
        /// Rejects characters Windows forbids in file names, and names such as "." or "..", which
        /// would point at a directory rather than a file.
        /// </summary>
        private static bool isPortraitFileName(string fileName)
        {
            return fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && fileName.Trim('.').Length > 0;
        }

        //A/B/C/xxxxxxxxxxxxxxxx.jpg
        //获取头像名称
        //公有云如果是自己头像，Url上有头像Id
        //私有云直接取头像名称
        string retrivePortraitFileName(string url)
        {
            // Any exception, including a null or relative URL, gives an empty string, which
            // callers treat as "use the fallback image".
            try
            {
                Uri theUri = new Uri(url);

                if (!AppUtils.s_IsPub)
                {
                    int findstart = theUri.ToString().LastIndexOf("/");
                    if (findstart == -1)
                    {
                        return string.Empty;
                    }

                    String filename = theUri.ToString().Substring(findstart + 1);
                    if (String.IsNullOrEmpty(filename))
                    {
                        return string.Empty;
                    }

                    return filename;
                }
                else
                {
                    string query = theUri.Query;
                    if (query == null || query.Length == 0)
                    {
                        return string.Empty;
                    }

                    // Public deployment takes the value after the first "k=" in the query, up to
                    // the next "&" or the end: "?id=7&k=ab12&s=1" gives "ab12".
                    int findstart = query.IndexOf("k=", 0);
                    if (findstart == -1)
                    {
                        return string.Empty;
                    }

                    string rear = query.Substring(findstart + 2);
                    if (rear.Length == 0)
                    {
                        return string.Empty;
                    }

                    int topos = rear.IndexOf('&');
                    if (topos == -1)
                    {
                        topos = rear.Length;
                    }

                    return rear.Substring(0, topos);
                }
            }
            catch (UriFormatException e)
            {
                log.Info("downloadPortrait fail with UriFormatException ", e);
                return string.Empty;
            }
            catch (Exception e)
            {
                return string.Empty;
            }
        }

        string retrivePortraitFileNameCustomization(string url)
        {
            // Yields names that contain only letters, digits and underscores; failures give an
            // empty string, as in retrivePortraitFileName.
            try
            {
                Uri theUri = new Uri(url);

                if (!AppUtils.s_IsPub)
                {
                    int findstart = theUri.ToString().LastIndexOf("/");
                    if (findstart == -1)
                    {
                        return string.Empty;
                    }

                    String filename = theUri.ToString().Substring(findstart + 1);

                    if (String.IsNullOrEmpty(filename))
                    {
                        return string.Empty;
                    }
                    // The dot is stripped too: "p1.jpg" becomes "p1jpg".
                    filename = RemoveSpecialCharacters(filename);
                    return filename;
                }
                else
                {
                    int findstart = theUri.ToString().LastIndexOf("/");
                    if (findstart == -1)
                    {
                        return string.Empty;
                    }

                    String filename = theUri.ToString().Substring(findstart + 1);

                    if (String.IsNullOrEmpty(filename))
                    {
                        return string.Empty;
                    }
                    int findstar = filename.IndexOf("?time=");

                    string query = theUri.Query;
                    // A URL without any query returns empty here, even when a segment name was
                    // found.
                    if (query == null || query.Length == 0)
                    {
                        return string.Empty;
                    }
                    if (findstar == -1)
                    {
                        findstar = filename.Length;
                    }


                    return RemoveSpecialCharacters(filename.Substring(0, findstar));
                }
            }
            catch (UriFormatException e)
            {
                log.Info("downloadPortrait fail with UriFormatException ", e);
                return string.Empty;
            }
            catch (Exception e)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Keeps only ASCII letters, digits and underscores: "a-b.c" becomes "abc", and input made
        /// only of other characters becomes empty.
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            return System.Text.RegularExpressions.Regex.Replace(str, "[^a-zA-Z0-9_]+", "", System.Text.RegularExpressions.RegexOptions.Compiled);
        }
    }


    /// <summary>
    /// One-way converter that can be written inline in XAML, because ProvideValue hands back the
    /// instance itself. Only the exact text "Collapsed" hides the element; "Hidden" and any other
    /// value show it. value must be non-null, since ToString is called on it.
    /// </summary>
    public class StringToVisibilityConverter : System.Windows.Markup.MarkupExtension, System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value.ToString() == "Collapsed")
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Binding back to the source is not supported; null is returned.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    /// <summary>
    /// A bound value whose text is exactly "4" keeps its natural size (Stretch.None); every other
    /// value fills. value must be non-null.
    /// </summary>
    public class StringToStretchConverter : System.Windows.Markup.MarkupExtension, System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.ToString() == "4" ? Stretch.None : Stretch.Fill;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    /// <summary>
    /// The six display columns of one call statistics row. All of them start as empty strings, so a
    /// partly filled row shows blanks rather than null.
    /// </summary>
    public class CallStatictisLineItems
    {

        public string mItem1 { get; set; }

        public string mItem2 { get; set; }

        public string mItem3 { get; set; }

        public string mItem4 { get; set; }

        public string mItem5 { get; set; }

        public string mItem6 { get; set; }

        public CallStatictisLineItems()
        {
            mItem1 = string.Empty;
            mItem2 = string.Empty;
            mItem3 = string.Empty;
            mItem4 = string.Empty;
            mItem5 = string.Empty;
            mItem6 = string.Empty;
        }
    }
    /// <summary>
    /// Client feature switches and their defaults: auto answer, do-not-disturb in calls and call
    /// recovery are off; the whiteboard is on and the call-recovery option is shown.
    /// </summary>
    public class ClientConfigs
    {
        public bool enableAutoAnswer = false;
        public bool enableNotDisturbIncall = false;
        public bool enableWhiteboard = true;
        public bool enableCallRecovery = false;
        public bool showCallRecovery = true;
    }

    /// <summary>
    /// Screen entry for selection lists. Only IsCanUse raises PropertyChanged, so changes to name,
    /// Tag, IsOriginal or rect do not reach bound controls.
    /// </summary>
    public class ScreenInfo : ObservableObject
    {
        public enum SharingType : uint { Desktop = 0, File = 1, Whiteboard = 2, Video = 3 }
        public string name { get; set; }
        public uint Tag {get; set;}
        private string isOriginal = "0";
        public string IsOriginal
        {
            get
            {
                return this.isOriginal;
            }
            set
            {
                this.isOriginal = value;
            }
        }
        
        private bool isCanUse = true;
        public bool IsCanUse
        {
            get
            {
                return isCanUse;
            }
            set
            {
                isCanUse = value; 
                RaisePropertyChanged("IsCanUse");
            }
        }
        public Rectangle rect { get; set; }
    }

    /// <summary>
    /// Network test figures kept as display strings with their units attached.
    /// </summary>
    public class NetTestResult
    {
        /// <summary>
        /// A parameterless instance keeps these initial strings unchanged.
        /// </summary>
        public string setBandwidth { get; set; } = "1500";
        public string lostRate { get; set; } = "22";
        public string jitter { get; set; } = "33";
        public string rtt { get; set; } = "44";
        public string missorder { get; set; } = "55";

        public NetTestResult()
        {
        }

        /// <summary>
        /// Bandwidth is divided by 1000 and given a "K" suffix, so 1500000 becomes "1500K". Loss
        /// gets "%", and jitter and rtt get "ms".
        /// </summary>
        public NetTestResult(DetectResultDetailManaged detectResult)
        {
            setBandwidth = (detectResult.setBandwidth / 1000).ToString() + "K";
            lostRate = detectResult.lostRate.ToString() + "%";
            jitter = detectResult.jitter.ToString() + "ms";
            rtt = detectResult.rtt.ToString() + "ms";
            // Out-of-order count in per mille of pktNum: 3 of 1500 gives 3*1000/1500 = "2‰". A
            // zero pktNum skips the division and reads "0‰".
            if(detectResult.pktNum != 0)
                missorder = (detectResult.missorder*1000 / detectResult.pktNum).ToString() + "‰";
            else
                missorder = "0‰";
        }
        /// <summary>
        /// Declared without override, so this text appears only through a NetTestResult reference,
        /// not through object.ToString or string formatting.
        /// </summary>
        public string ToString()
        {
            return "NetTestResult: , setBandwidth: " + setBandwidth + ", lostRate: " + lostRate + ", jitter: " + jitter + ", rtt: " + rtt + ", missorder: " + missorder;
        }
    }

    public class IMNotifyInfo
    {
       public int[] ccs;
    }
}
