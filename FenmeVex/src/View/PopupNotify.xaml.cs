/*
 * Transient notice that centers itself on a parent window, or on the work area when there is no
 * usable parent, and closes itself after a timeout. SetParameter does all the setup, shows the
 * window and starts the timer, so it is called once for each instance. The parent can optionally
 * be disabled until the notice closes, and OnClosed enables it again.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace FenmeVex.View
{
    /// <summary>
    /// 消息提示：显示在父窗口中间，timeout毫秒后关闭并调用回调
    /// </summary>
    public partial class PopupNotify : Window
    {
        public delegate void OnTimeOutCallBack();

        private DispatcherTimer mTimer = null;
        private OnTimeOutCallBack mCallBack = null;
        private Window mParentWin = null;
        private bool mDisableParentWin = false;

        public PopupNotify()
        {
            InitializeComponent();
            // Recentering on every size change uses the real ActualWidth and ActualHeight, which
            // are known only after layout.
            SizeChanged += delegate { UpdatePosition(); };
        }

        public void SetParameter(string content, Window parentWin, int winWidth = 250, int timeout = 6000,
            OnTimeOutCallBack cb = null, int fontSize = 14, double opacity = 0.8, bool disableParentWin = false)
        {
            tbContent.Text = content;
            tbContent.FontSize = fontSize;
            bdNotify.Opacity = opacity;
            Width = winWidth;
            mParentWin = parentWin;
            mCallBack = cb;
            mDisableParentWin = disableParentWin;

            // WPF refuses an Owner that has not been shown yet, so the owner is set only when the
            // parent already has a handle.
            if (mParentWin != null && new WindowInteropHelper(mParentWin).Handle != IntPtr.Zero)
            {
                Owner = mParentWin;
            }
            // The parent is disabled only when asked, and OnClosed undoes it under the same
            // condition.
            if (mParentWin != null && mDisableParentWin)
            {
                mParentWin.IsEnabled = false;
            }

            mTimer = new DispatcherTimer();
            mTimer.Interval = TimeSpan.FromMilliseconds(timeout);
            // On timeout the timer stops so it fires once, the window closes, and then the
            // callback runs.
            mTimer.Tick += (object sender, EventArgs e) =>
            {
                mTimer.Stop();
                Close();
                if (mCallBack != null)
                {
                    mCallBack();
                }
            };

            Show();
            UpdatePosition();
            mTimer.Start();
        }

        private void UpdatePosition()
        {
            // With no parent, a hidden parent or a minimized parent, the notice is centered on the
            // work area.
            if (mParentWin == null || !mParentWin.IsVisible || mParentWin.WindowState == WindowState.Minimized)
            {
                Left = (SystemParameters.WorkArea.Width - ActualWidth) / 2;
                Top = (SystemParameters.WorkArea.Height - ActualHeight) / 2;
                return;
            }
            FrameworkElement content = mParentWin.Content as FrameworkElement;
            PresentationSource source = content != null ? PresentationSource.FromVisual(content) : null;
            // If the parent's content has no presentation source yet, the position is left as it
            // is.
            if (source != null && source.CompositionTarget != null)
            {
                // The screen point is converted from device pixels to WPF units. Content at
                // 100,100 sized 800x600 with a 250x50 notice gives Left 375 and Top 375.
                Point pos = source.CompositionTarget.TransformFromDevice.Transform(content.PointToScreen(new Point(0, 0)));
                Left = pos.X + (content.ActualWidth - ActualWidth) / 2;
                Top = pos.Y + (content.ActualHeight - ActualHeight) / 2;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            if (mTimer != null)
            {
                mTimer.Stop();
            }
            // Re-enables the parent only if SetParameter disabled it.
            if (mParentWin != null && mDisableParentWin)
            {
                mParentWin.IsEnabled = true;
            }
            base.OnClosed(e);
        }
    }
}
