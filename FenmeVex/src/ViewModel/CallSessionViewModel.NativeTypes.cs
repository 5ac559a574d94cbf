/*
 * View-model logic for a borderless call window: it resizes the window by edge dragging unless
 * maximised, keeps a copy of the application picked for sharing in the shared app state, stops a
 * recording, and swaps paired normal and disabled button visibilities. The resize commands are
 * created once and reused, and all drag and cursor work is handed to mResizer. The Win32
 * structures describe native monitor and size data for the window message hook set up by AddWindowProcHook. A
 * collection extension removes all items matching a condition.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using log4net;
using System.Runtime.InteropServices;
using UICommons;
using FenmeVex.View.Utils;
using VellaLix.Service;
using Screen = System.Windows.Forms.Screen;


namespace FenmeVex.ViewModel
{
    public partial class CallSessionViewModel : CommonViewModel
    {

        /// <summary>
        /// Named from the window type's Name, so these entries are logged under the window class
        /// name rather than the view model's.
        /// </summary>
        private static ILog log = log4net.LogManager.GetLogger(typeof(FenmeVex.View.CallSessionWindow).Name);

        // 会议管理日志
        private static ILog mConfMgrLog = log4net.LogManager.GetLogger("ConfMgrLog");

        // 自适应布局矩形区域列表
        private static Dictionary<string, LayoutCell> mLayoutCellList = new Dictionary<string, LayoutCell>();

        // 自适应布局头像列表
        private static Dictionary<string, BitmapImage> mLatoutCellUserImagelist = new Dictionary<string, BitmapImage>();

        private static readonly int FAILURE_CLEAN_INTERVAL = 5000; //获取共享失败5秒后，重新启动任务

        public class LayoutElemArea
        {
            public int row { get; set; }

            public int column { get; set; }

            public int rSpan { get; set; }

            public int cSpan { get; set; }
            /// <summary>
            /// Arguments are stored in order row, column, row span, column span; for example (0, 1,
            /// 2, 1) stores row 0, column 1, row span 2 and column span 1.
            /// </summary>
            public LayoutElemArea(int r, int c, int rs, int cs)
            {
                row = r;
                column = c;
                rSpan = rs;
                cSpan = cs;
            }
        }

        public struct POINT
        {
            /// <summary>
            /// x coordinate of point.
            /// </summary>
            public int X;
            /// <summary>
            /// y coordinate of point.
            /// </summary>
            public int Y;
            /// <summary>
            /// Construct a point of coordinates (x,y).
            /// </summary>
            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }
        }


        #region 获取最大化窗口时不覆盖任务栏代码


        /// <summary>
        /// Field order must stay as declared, because the sequential layout has to match the native
        /// structure that is filled in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {

            /// <summary>
            /// Native callers check cbSize against the structure they expect, so it is set to the
            /// marshalled size when the object is created.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor = new RECT();
            public RECT rcWork = new RECT();
            public int dwFlags = 0;

        }

        public struct RECT
        {
            public int Left, Top, Right, Bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }
        }

        private enum MonitorOptions : uint
        {
            MONITOR_DEFAULTTONULL = 0x00000000,
            MONITOR_DEFAULTTOPRIMARY = 0x00000001,
            MONITOR_DEFAULTTONEAREST = 0x00000002
        }

        /// <summary>the values of MINMAXINFO structure</summary>
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        };


        #endregion

        public ICommand Resize
        {
            get
            {
                if (resize == null)
                {
                    // Created on first access and then cached, so every binding gets the same
                    // command instance.
                    resize = new RelayCommand<MouseButtonEventArgs>(Action_Resize);
                }
                return resize;
            }
        }
        private void Action_Resize(MouseButtonEventArgs e)
        {
            // A maximised window is never resized by dragging.
            if (this.WindowState != WindowState.Maximized)
                mResizer.resizeWindow(e.Source);
        }

        public ICommand DisplayResizeCursor
        {
            get
            {
                if (displayResizeCursor == null)
                {
                    displayResizeCursor = new RelayCommand<MouseEventArgs>((e) =>
                    {
                        // When maximised, the cursor is reset instead, so no resize cursor appears
                        // at the edges.
                        if (this.WindowState != WindowState.Maximized)
                            mResizer.displayResizeCursor(e.Source);
                        else
                            mResizer.resetCursor();
                    });
                }
                return displayResizeCursor;
            }
        }

        public ICommand ResetCursor
        {
            get
            {
                if (resetCursor == null)
                {
                    resetCursor = new RelayCommand<MouseEventArgs>((e) =>
                    {
                        mResizer.resetCursor();
                    });
                }
                return resetCursor;
            }
        }

        // 点击共享中的应用窗口列表时调用
        public AppInfoManagedWrapped ShareAppSelectedItem
        {
            get { return shareAppSelectedItem; }
            set
            {
                shareAppSelectedItem = value;
                // A null selection updates only the local field, so the app state keeps the last
                // non-null choice.
                if (value == null)
                {
                    return;
                }
                // A new wrapper is built from the selected item's fields, so the app state holds a
                // different object from the list item.
                AppUIState.getIntance().ShareAppSelectedItem = new AppInfoManagedWrapped
                {
                    AppName = shareAppSelectedItem.AppName,
                    category = shareAppSelectedItem.category,
                    categeryDescription = shareAppSelectedItem.categeryDescription,
                    HAppMainWnd = shareAppSelectedItem.HAppMainWnd,
                    monitorRect = shareAppSelectedItem.monitorRect,
                    Thumbnail = shareAppSelectedItem.Thumbnail,
                    ProcessId = shareAppSelectedItem.ProcessId
                };
            }
        }

        // 停止录制
        private void RequestStopRecord()
        {
            log.Info("---------- stop recroding");
            // The record timer is stopped before the stop request is sent to the service for the
            // current call index and recording URL.
            StopRecordTimer();
            GalvelioServiceFactory.getGalvelioService().requestStopRecording(AppUIState.getIntance().CallIndex, mRecordingUrl);
            // The forbidden start button is shown if any one of these holds: there is no
            // permission to record, the conference info disables recording, or another user has
            // recorded. A null mConfInfo counts as not disabled.
            if (!mIsHasPermissionToRecord || ((mConfInfo != null && mConfInfo.recordIsDisabled)) || mIsOtherUserRecorded)
            {
                StartRecordForbiddenBtn.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 禁用切换布局按钮 
        /// </summary>
        private void DisableSwitchLayoutModeBtn()
        {
            // Each enable/disable pair sets one button Visible and its partner Collapsed, so only
            // one of the normal and forbidden buttons shows at a time.
            SwitchLayoutModeBtnVisible = Visibility.Collapsed;
            SwitchLayoutModeForbiddenBtnVisible = Visibility.Visible;
        }

        /// <summary>
        /// 启用切换布局按钮 
        /// </summary>
        private void EnableSwitchLayoutModeBtn()
        {
            SwitchLayoutModeBtnVisible = Visibility.Visible;
            SwitchLayoutModeForbiddenBtnVisible = Visibility.Collapsed;
        }

        private void DisableSharingBtn()
        {
            ContentForbiddenBtnVisible = Visibility.Visible;
            ContentNormalBtnVisible = Visibility.Collapsed;
        }

        private void EnableSharingBtn()
        {
            ContentForbiddenBtnVisible = Visibility.Collapsed;
            ContentNormalBtnVisible = Visibility.Visible;
        }

        private void AddWindowProcHook()
        {
            // The call window must already have a window handle for HwndSource.FromHwnd to find a
            // source to add the hook to.
            IntPtr hwnd = new WindowInteropHelper(this.CallWin).Handle;
            HwndSource.FromHwnd(hwnd).AddHook(new HwndSourceHook(WindowProc));
        }
    }

    /// <summary>
    /// 集合扩展方法
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// 集合移除扩展方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="coll"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static int Remove<T>(this ObservableCollection<T> coll, Func<T, bool> condition)
        {
            // Matches are copied to a list first, because removing items while enumerating the
            // collection would throw. For example, with {1, 2, 3, 4} and an even-number test, 2
            // and 4 are removed and 2 is returned. An empty collection returns 0.
            List<T> itemsToRemove = coll.Where(condition).ToList();

            foreach (T itemToRemove in itemsToRemove)
            {
                // A value that appears twice and matches is listed twice, so each pass removes one
                // occurrence.
                coll.Remove(itemToRemove);
            }

            return itemsToRemove.Count;
        }
    }
}
