/*
 * Declares Windows constants, enums and P/Invoke entry points from user32, kernel32 and wininet.
 * They cover finding, showing and inspecting windows and sending them system commands. They also
 * cover keeping the system and display awake, setting WinINet options, and enumerating or deleting
 * WinINet cache groups and entries.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FenmeVex.View
{
    /// <summary>
    /// Windows API声明：窗口、电源状态、WinINet代理和缓存
    /// </summary>
    public static class Win32
    {
        #region 常量
        public const int WM_GETMINMAXINFO = 0x0024;
        public const int WM_GETICON = 0x007F;
        public const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// WindowResizer adds its direction value, 1 to 8, to this to choose the edge for a
        /// WM_SYSCOMMAND resize; for example, 0xF000 + 8 = 0xF008 for the bottom-right corner.
        /// </summary>
        public const int SC_SIZE = 0xF000;

        public const int ICON_SMALL = 0;
        public const int ICON_BIG = 1;
        public const int ICON_SMALL2 = 2;

        public const int GCL_HICON = -14;
        public const int GCL_HICONSM = -34;
        public const int GWL_STYLE = -16;

        public const int WS_BORDER = 0x00800000;
        public const int WS_VISIBLE = 0x10000000;
        /// <summary>
        /// Both style bits in one mask: 0x00800000 | 0x10000000 = 0x10800000.
        /// </summary>
        public const int TARGETWINDOW = WS_BORDER | WS_VISIBLE;

        public const int SW_RESTORE = 9;
        #endregion

        /// <summary>
        /// Show commands for ShowWindow; cast them to int for its nCmdShow parameter.
        /// </summary>
        public enum TWShowMode
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_RESTORE = 9
        }

        /// <summary>
        /// Flags may be combined; in SetThreadExecutionState the 0x80000000 bit keeps the request
        /// in force until another call changes it.
        /// </summary>
        [Flags]
        public enum ExecutionFlag : uint
        {
            System = 0x00000001,
            Display = 0x00000002,
            Continus = 0x80000000
        }

        /// <summary>
        /// Passed to EnumWindows, which calls it once per top-level window; returning false ends
        /// the enumeration.
        /// </summary>
        public delegate bool EnumWindowsCallback(IntPtr hwnd, int lParam);

        [StructLayout(LayoutKind.Sequential)]
        public struct INTERNET_CACHE_ENTRY_INFOA
        {
            public uint dwStructSize;
            public IntPtr lpszSourceUrlName;
        }

        #region user32
        [DllImport("user32.dll")]
        public static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        [DllImport("user32.dll")]
        public static extern int EnumWindows(EnumWindowsCallback callback, int lParam);

        [DllImport("user32.dll")]
        public static extern int GetWindowLongA(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Two exports for the same lookup: GetClassLong returns a 32-bit value, while
        /// GetClassLongPtr returns a pointer-sized one and is exported only by 64-bit user32.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetClassLong")]
        public static extern uint GetClassLongPtr32(HandleRef hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetClassLongPtr")]
        public static extern IntPtr GetClassLongPtr64(HandleRef hWnd, int nIndex);
        #endregion

        #region kernel32
        [DllImport("kernel32.dll")]
        public static extern uint SetThreadExecutionState(ExecutionFlag flags);
        #endregion

        #region wininet
        /// <summary>
        /// SetLastError lets callers read the Win32 error through Marshal.GetLastWin32Error after a
        /// failed call.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);

        [DllImport("wininet.dll", SetLastError = true)]
        public static extern IntPtr FindFirstUrlCacheGroup(int dwFlags, int dwFilter, IntPtr lpSearchCondition, int dwSearchCondition, ref long lpGroupId, IntPtr lpReserved);

        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool FindNextUrlCacheGroup(IntPtr hFind, ref long lpGroupId, IntPtr lpReserved);

        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool DeleteUrlCacheGroup(long GroupId, int dwFlags, IntPtr lpReserved);

        /// <summary>
        /// The ANSI entry points are bound explicitly, and the buffer size is passed by reference
        /// so that a call with too small a buffer can report the size it needs.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true, EntryPoint = "FindFirstUrlCacheEntryA", CharSet = CharSet.Ansi)]
        public static extern IntPtr FindFirstUrlCacheEntry(string lpszUrlSearchPattern, IntPtr lpFirstCacheEntryInfo, ref int lpdwFirstCacheEntryInfoBufferSize);

        [DllImport("wininet.dll", SetLastError = true, EntryPoint = "FindNextUrlCacheEntryA")]
        public static extern bool FindNextUrlCacheEntry(IntPtr hFind, IntPtr lpNextCacheEntryInfo, ref int lpdwNextCacheEntryInfoBufferSize);

        [DllImport("wininet.dll", SetLastError = true, EntryPoint = "DeleteUrlCacheEntryA")]
        public static extern bool DeleteUrlCacheEntry(IntPtr lpszUrlName);
        #endregion
    }
}
