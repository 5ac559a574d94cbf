/*
 * Static helpers for the views. They map a call lookup's number type to a device type, test and
 * decode URL-encoded and Base64 text, split a URL into a base and query pairs, and set or clear
 * the process-wide proxy for embedded browsers through InternetSetOption. Others keep a dragged
 * child window inside its owner, swap template images, and post work to the UI dispatcher. Most
 * helpers stand alone; ConvertString chains the encoding checks and decoders, and the version flag
 * is computed when the class is first used. Two value converters at the end turn button states
 * into text visibility.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using FenmeVex.ViewModel;
using System.Windows.Controls;
using System.Windows.Data;
using VellaLix.Module.RestAPI;
using System.Web;
using System.Windows.Media.Imaging;
using VellaLix.Utils.Common;

namespace FenmeVex.View.Utils
{
    public class AppUtils
    {
        static double downX;
        static double downY;
        static double disX;
        static double disY;

        #region 静态变量

        public static string slanguage = "";    // 当前的语言lanuage
        public static string sH5Locale = "";    // H5的Locale

        /// <summary>
        /// Evaluated once at type initialization: a version beginning with "10" yields "private",
        /// so s_IsPub is false; any other version gives true.
        /// </summary>
        public static bool s_IsPub = getVersionSpec().Equals("public") ? true : false;//产品版本

        private static bool isCanMove = false;
        private static POINT pos = new POINT();
        #endregion

        #region 声明 Win32 API 函数
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetCursorPos(out POINT pt);
        [DllImport("user32.dll")]
        static extern bool SetCursorPos(int X, int Y);

        /// <summary>
        /// Matches the Win32 POINT layout of two ints, X then Y, as GetCursorPos fills it.
        /// </summary>
        public struct POINT
        {
            public POINT(int x, int y) { X = x; Y = y; }
            public int X;
            public int Y;
        }

        #endregion
        //解析设备类型
        public static void analysisDeviceType(CallUrlInfoResponse info, ref string number,ref EDeviceType type)
        {
            // Compares case-sensitively with the literal first, so a null numberType matches
            // nothing; an unknown or null type leaves both type and number as the caller passed
            // them.
            if ("CONFERENCE".Equals(info.numberType))
            {
                type = EDeviceType.EDTCloudMeetingRoom;
            }
            else if ("H323".Equals(info.numberType))
            {
                type = EDeviceType.EDTH323;
            }
            else if("APP".Equals(info.numberType))
            {
                type = EDeviceType.EDTAPP;
                // Only APP entries replace the number, using the call number held by DataManager.
                number = DataManager.GetInstance().callNumber;
            }
            else if ("TVBOX".Equals(info.numberType))
            {
                type = EDeviceType.EDTTVBOX;
            }
            else if ("GALVELIO".Equals(info.numberType))
            {
                type = EDeviceType.EDTGalvelio;
            }
            else if ("BRUCE".Equals(info.numberType))
            {
                type = EDeviceType.EDTBRUCE;
            }
        }
        //判断是否是手机号码格式
        public static bool IsMobNum(string inputString)
        {
            bool isNumber = false;
            // Requires exactly 11 digits, with 1 first and 3 to 8 second: 13812345678 matches,
            // while 12812345678 and 1381234567 don't. Null input makes Regex.IsMatch throw.
            isNumber = Regex.IsMatch(inputString, @"^[1][3-8]\d{9}$");
            return isNumber;
        }

        #region hook注销远端代理

        /// <summary>
        /// Sequential layout, so the marshalled block is an int access type followed by two
        /// pointers in that order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Struct_INTERNET_PROXY_INFO
        {
            public int dwAccessType;
            public IntPtr proxy;
            public IntPtr proxyBypass;
        }

        //取消WebBrowser控件代理，使用桌面系统网络代理的设置
        public static void ClearWebbrowserProxy()
        {
            // Sends a struct with access type 1 and no proxy strings for the whole process, then
            // two further option calls with no data. The struct block is freed right after the
            // first call, the only one that reads it.
            Struct_INTERNET_PROXY_INFO struct_IPI;
            // Filling in structure
            struct_IPI.dwAccessType = 1;
            struct_IPI.proxy = System.IntPtr.Zero;
            struct_IPI.proxyBypass = System.IntPtr.Zero;
            IntPtr intptrStruct = Marshal.AllocCoTaskMem(Marshal.SizeOf(struct_IPI));
            Marshal.StructureToPtr(struct_IPI, intptrStruct, false);
            Win32.InternetSetOption(IntPtr.Zero, 38, intptrStruct, Marshal.SizeOf(struct_IPI));
            Marshal.FreeCoTaskMem(intptrStruct);
            Win32.InternetSetOption(IntPtr.Zero, 37, IntPtr.Zero, 0);
            Win32.InternetSetOption(IntPtr.Zero, 39, IntPtr.Zero, 0);
        }



        // Initializes the WebbrowserProxy
        public static bool SetWebbrowserProxy(string proxy)
        {
            // Both strings are copied into unmanaged ANSI memory, and the bypass list holds the
            // single entry "local". The struct and both strings are freed after the call, and the
            // call's result is returned.
            Struct_INTERNET_PROXY_INFO struct_IPI;
            // Filling in structure
            struct_IPI.dwAccessType = 3;
            // 代理服务器
            struct_IPI.proxy = Marshal.StringToHGlobalAnsi(proxy);
            // 绕开本地
            struct_IPI.proxyBypass = Marshal.StringToHGlobalAnsi("local");


            // Allocating memory
            IntPtr intptrStruct = Marshal.AllocCoTaskMem(Marshal.SizeOf(struct_IPI));
            // Converting structure to IntPtr
            Marshal.StructureToPtr(struct_IPI, intptrStruct, true);

            bool result = Win32.InternetSetOption(IntPtr.Zero, 38, intptrStruct, Marshal.SizeOf(struct_IPI));
            Marshal.FreeCoTaskMem(intptrStruct);
            Marshal.FreeHGlobal(struct_IPI.proxy);
            Marshal.FreeHGlobal(struct_IPI.proxyBypass);
            return result;

        }
        #endregion


        // 获取客户端的版本规格
        public static string getVersionSpec()
        {

            // Only the "10" prefix is tested; s_IsPub depends on the exact strings returned here.
            return VersionUtil.getSoftwareVersion().StartsWith("10") ? "private" : "public";
        }
        #region 判断子窗体是否打开
        /// <summary> 
        /// 判断窗体是否打开，可根据窗体的名称来判定
        /// </summary> 
        /// <typeparam name="T">窗体的类型</typeparam> 
        /// <param name="name">窗体的Name,若不指定Name,则可以实现非唯一窗体的匹配</param> 
        /// <returns>返回是否已打开</returns> 
        public static bool IsWindowOpened<T>(string name = "") where T : Window
        {
            // Without a name, any open window of type T counts; with one, only a window of type T
            // whose Name equals it exactly.
            return string.IsNullOrEmpty(name) ? Application.Current.Windows.OfType<T>().Any() : Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
        }
        #endregion


        /// <summary>
        /// 不让窗口拖出父级窗口
        /// </summary>
        /// <param name="subscriber"></param>
        public static void registerCantMoveOutParentWindow(Window subscriber)
        {
            // Left-button down starts a native drag; each resulting move raises LocationChanged,
            // where the window is pulled back inside its owner.
            subscriber.MouseLeftButtonDown += (s, e) => { subscriber.DragMove(); };
            subscriber.MouseMove += (s, e) => { };
            subscriber.LocationChanged += (s, e) =>
            {
                Window subject = s as Window;
                Window parentWindow = subscriber.Owner;
                //修改bug18位置不对的问题
                double tmpLeft = 0;
                double tmpTop = 0;
                // A maximized owner is treated as starting at 0,0 rather than at its Left and Top.
                if (parentWindow.WindowState == WindowState.Maximized)
                {
                    tmpLeft = 0;
                    tmpTop = 0;
                }
                else
                {
                    tmpLeft = parentWindow.Left;
                    tmpTop = parentWindow.Top;
                }

                //窗口越界
                if (subscriber.Left < tmpLeft)
                {
                    subscriber.Left = tmpLeft;
                }
                // The left edge is clamped first, then the right, so a child wider than its owner
                // ends at the right-hand limit. Example: owner Left 100 and Width 800 with a child
                // Width of 200 allows Left from 100 to 700. Setting Left raises LocationChanged
                // again, but that pass finds the window within bounds.
                if (subscriber.Left > tmpLeft + parentWindow.Width - subscriber.Width)
                {
                    subscriber.Left = tmpLeft + parentWindow.Width - subscriber.Width;
                }

                if (subscriber.Top < tmpTop)
                {
                    subscriber.Top = tmpTop;
                }
                if (subscriber.Top > tmpTop + parentWindow.Height - subscriber.Height)
                {
                    subscriber.Top = tmpTop + parentWindow.Height - subscriber.Height;
                }
            };
        }
        /// <summary>
        /// 解析URL为参数
        /// </summary>
        /// <param name="url"></param>
        /// <param name="baseUrl"></param>
        /// <returns></returns>
        public static NameValueCollection ParseUrl(string url, out string baseUrl)
        {
            // baseUrl is set before any return; empty input gives null and an empty base.
            baseUrl = "";
            if (string.IsNullOrEmpty(url)) return null;
            NameValueCollection paramsCol = new NameValueCollection();
            int iIndexOfSearch = url.IndexOf('?');
            // With no '?' the index is -1, so the base is the whole URL and the whole URL is also
            // scanned for pairs below.
            if (iIndexOfSearch == -1) baseUrl = url;
            else baseUrl = url.Substring(0, iIndexOfSearch);
            // A URL ending in '?' returns null, not an empty collection.
            if (iIndexOfSearch == url.Length - 1) return null;
            string querystring = url.Substring(iIndexOfSearch + 1);
            // Each match yields a name of word characters and a value up to the next '&'. Names
            // are lower-cased and values kept raw, without decoding. For "a.cgi?Id=5&x=ab" the
            // result holds id=5 and x=ab. A repeated name is added twice, and NameValueCollection
            // then joins its values with a comma.
            Regex re = new Regex(@"(^|&)?(\w+)=([^&]+)(&|$)?", RegexOptions.Compiled);
            MatchCollection mc = re.Matches(querystring);
            foreach (Match m in mc)
            {
                paramsCol.Add(m.Result("$2").ToLower(), m.Result("$3"));
            }
            return paramsCol;
        }


        public static void changeButtonImageSource(Button button, string imageName, string sourceName)
        {
            // FindName finds only parts of an applied template; otherwise it returns null and the
            // image is left as is. FindResource throws if the key is missing.
            Image imgBlock= button.Template.FindName(imageName, button) as Image;
            if (imgBlock != null)
            {
                imgBlock.Source = Application.Current.FindResource(sourceName) as BitmapImage;
            }
        }

        public static  void changeControlImageSource(Control element, string imgName, string sourceName)
        {
            // Same lookup as changeButtonImageSource, for any templated control.
            Image imgBlock = element.Template.FindName(imgName, element) as Image;
            if (imgBlock != null)
            {
                imgBlock.Source = Application.Current.FindResource(sourceName) as BitmapImage;
            }
        }


        /// <summary>
        /// Whether a media device of this type with this link is still present
        /// </summary>
        public static bool HasMediaDev(WinXYSDK.MediaDevTypeManaged type, string symbolicLink)
        {
            // Fetches the current device list of that type from the service on each call and
            // compares symbolic links with exact, case-sensitive equality.
            return Array.Exists(VellaLix.Service.GalvelioServiceFactory.getGalvelioService().GetMediaDevList(type), d => d.symbolicLink.Equals(symbolicLink));
        }

        //Base64 格式判断
        public static bool IsBase64Formatted(string input)
        {
            // Any exception, including the one for null input, gives false; the decoded bytes are
            // discarded.
            try
            {
                Convert.FromBase64String(input);
                return true;
            }
            catch
            {
                return false;
            }
        }
        //Base64 解码
        public static string Base64ToString(string base64)
        {
            // Reads the bytes as UTF-8; invalid Base64 throws here, which is why ConvertString
            // checks IsBase64Formatted first.
            UTF8Encoding encode = new UTF8Encoding(false);
            byte[] bytedBase64 = Convert.FromBase64String(base64);
            return encode.GetString(bytedBase64);
        }

        //Url 解码判断
        public static bool IsUrlEncode(string url)
        {
            // The decoded text is discarded; only an exception gives false.
            try
            {
                HttpUtility.UrlDecode(url);
                return true;
            }
            catch
            {
                return false;
            }
        }

        //Url 解码
        public static string UrlDecode2String(string url)
        {
            UTF8Encoding encode = new UTF8Encoding(false);
            // UrlDecodeToBytes turns %xx escapes and '+' into bytes before the UTF-8 step, so a
            // multi-byte escape run such as %E4%BD%A0 becomes one character.
            byte[] byteBase64 = HttpUtility.UrlDecodeToBytes(url);
            return encode.GetString(byteBase64);
        }

        /// <summary>
        /// 执行UI线程任务
        /// </summary>
        /// <param name="action"></param>
        public static void RunOnUIThread(Action action)
        {
            // Queues the action on the application dispatcher and returns without waiting, so it
            // can be called from any thread.
            Application.Current.Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// 在UI线程执行一个带传入参数的无返回值委托
        /// </summary>
        /// <param name="action"></param>
        /// <param name="url"></param>
        public static void RunOnUIThread<T>(Action<T> action, string url)
        {
            // The url string is passed as the action's single argument when the dispatcher runs
            // it.
            Application.Current.Dispatcher.BeginInvoke(action, url);
        }

        //检测窗口是否打开
        public static bool IsWindowOpen<T>(string name = "") where T : Window
        {
            // Same test as IsWindowOpened.
            return string.IsNullOrEmpty(name) ? Application.Current.Windows.OfType<T>().Any() : Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
        }

        //检测是否含有URL编码
        public static bool IsHadUrlEncoded(string encode)
        {
            //进行判断urlencode
            //匹配所有大小写英文字母与阿拉伯数字
            Regex objRegex = new Regex("^[a-zA-Z0-9.%]*$");
            // Null or empty counts as not encoded. Otherwise only ASCII letters, digits, '.' and
            // '%' may appear, so "a%20b" passes but "a b" and "a+b" don't.
            if (string.IsNullOrEmpty(encode))
            {
                //为空
                return false;
            }
            else if (objRegex.IsMatch(encode))
            {
                //匹配
                return true;
            }
            else
                //不匹配
                return false;
        }

        public static string ConvertString(string inputString)
        {
            string str = string.Empty;
            // Order matters. The URL check runs first, so text of only letters and digits is
            // URL-decoded and comes back unchanged even if it is valid Base64. Base64 containing
            // '+', '/' or '=' fails that check and is decoded as Base64. Anything else is returned
            // as given.
            if (IsHadUrlEncoded(inputString))
            {
                str = UrlDecode2String(inputString);

            }
            else if (IsBase64Formatted(inputString))
            {
                str = Base64ToString(inputString);
            }
            else
            {
                str = inputString;
            }
            return str;
        }
    }

    public class ButtonState2WhiteTXTVisibleConverter : IMultiValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects two Visibility values and shows the white text only when neither is Visible;
            // any other number of values gives Collapsed.
            if (values != null&&values.Length==2)
            {
                if ((Visibility)values[0] == Visibility.Visible || (Visibility)values[1] == Visibility.Visible)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            else
                return Visibility.Collapsed;
        }


        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public class ButtonState2BlueTXTVisibleConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a bool: true shows the text, false collapses it.
            bool isChecked = (bool)value;
            if (isChecked)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
