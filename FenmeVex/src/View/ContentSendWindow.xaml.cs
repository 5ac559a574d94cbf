/*
 * Frame and toolbar laid over the region being shared while content is sent. The constructor
 * chooses the content-only or the call-session view model and first covers the whole primary
 * screen. SetLocation then moves the window onto the shared rectangle. Once loaded it asks the SDK
 * to leave this window out of application capture, and closing it ends local sharing.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using FenmeVex.Locator;
using FenmeVex.ViewModel;
using VellaLix.Service;
using WinXYSDK;

namespace FenmeVex.View
{
    /// <summary>
    /// 发送内容时覆盖在共享区域上的边框与工具栏
    /// </summary>
    public partial class ContentSendWindow : Window
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ContentSendWindow).Name);

        public ContentSendWindow(bool isContentOnly)
        {
            InitializeComponent();

            //ToolBarUC: Tag "1" 内容only, 其他为会话窗口
            uc_toolbar.Tag = isContentOnly ? "1" : "0";
            // The view model must match the toolbar's Tag so the toolbar acts on the right
            // session.
            if (isContentOnly)
            {
                DataContext = ViewModelLocator.Instance.ContentRecvVM;
            }
            else
            {
                DataContext = ViewModelLocator.Instance.CallSessionVM;
            }

            // These bounds span the primary screen until SetLocation narrows them.
            this.Left = 0;
            this.Top = 0;
            this.Width = SystemParameters.PrimaryScreenWidth;
            this.Height = SystemParameters.PrimaryScreenHeight;
        }

        public void SetShareCategory(int category)
        {
            // Categories 0 and 4 get a pause button; every other category hides it.
            uc_toolbar.shareCategory = category;
            //屏幕与应用共享才可暂停
            uc_toolbar.NeedPauseButton(category == 0 || category == 4);
        }

        public void SetLocation(System.Drawing.Rectangle rect)
        {
            log.Info(string.Format("SetLocation {0}", rect));
            // The rectangle's coordinates are used as they are, for both position and size.
            this.Left = rect.Left;
            this.Top = rect.Top;
            this.Width = rect.Width;
            this.Height = rect.Height;
        }

        public void ResetToolBar()
        {
            uc_toolbar.Reset();
        }

        public void ShowPauseButton(bool isShow)
        {
            uc_toolbar.NeedPauseButton(isShow);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //共享时不采集本窗口
            WindowInteropHelper interop = new WindowInteropHelper(this);
            // The native handle exists once the window is loaded, which is why this runs here and
            // not in the constructor.
            GalvelioServiceFactory.getGalvelioService().AppSharingIgnoreCoveredWindow(interop.Handle, true);
        }

        /// <summary>
        /// 关闭发送工具栏即结束本地共享：仍在发送的辅流停止，白板关闭
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            AppUIState state = AppUIState.getIntance();
            if (state.mDualStreamState == DualStreamStateManaged.Sending && state.CallIndex != -1)
            {
                // Screen and application shares also have a screen capture running, which is
                // stopped before the stream.
                if (state.UIDualStreamSharingType == UIDualStreamSharingType.Screen || state.UIDualStreamSharingType == UIDualStreamSharingType.App)
                {
                    GalvelioServiceFactory.getGalvelioService().stopScreenCapture();
                }
                GalvelioServiceFactory.getGalvelioService().dualStreamStop(state.CallIndex, state.DualStreamMode, DualStreamTypeManaged.SHARES_CONTENT);
            }
            if (state.mWhiteboardWindow != null)
            {
                // Closing the whiteboard is queued on the dispatcher and not run inside this
                // Closed handler.
                Dispatcher.BeginInvoke(new Action(() => AppUIState.getIntance().CloseWhiteboardWindow()));
            }
        }
    }
}
