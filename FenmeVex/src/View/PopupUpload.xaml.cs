/*
 * Upload progress popup centered on its parent or on the work area. SetParameter shows it at 0%,
 * setProgress updates the bar and the percentage text, and setFinished shows 100% and starts a
 * timer. When that timer fires, the popup closes after the stored timeout and then calls the
 * callback. IsOpen and IsClosed let callers check where the popup is in that sequence.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace FenmeVex.View
{
    /// <summary>
    /// 上传进度提示：显示在父窗口中间，上传完成后timeout毫秒关闭并调用回调
    /// </summary>
    public partial class PopupUpload : Window
    {
        private Window mParentWin = null;
        private int mTimeout = 6000;
        private PopupNotify.OnTimeOutCallBack mCallBack = null;

        public bool IsOpen { get; private set; }

        public bool IsClosed { get; private set; }

        public PopupUpload()
        {
            InitializeComponent();
            SizeChanged += delegate { UpdatePosition(); };
        }

        public void SetParameter(string content, Window parentWin, int winWidth = 250, int timeout = 6000,
            PopupNotify.OnTimeOutCallBack cb = null, int fontSize = 14, double opacity = 0.8)
        {
            tbContent.Text = content;
            tbContent.FontSize = fontSize;
            bdUpload.Opacity = opacity;
            Width = winWidth;
            mParentWin = parentWin;
            mTimeout = timeout;
            mCallBack = cb;
            pbUpload.Value = 0;

            // The owner is assigned once, and only when the parent already has a window handle.
            if (mParentWin != null && Owner == null && new WindowInteropHelper(mParentWin).Handle != IntPtr.Zero)
            {
                Owner = mParentWin;
            }
            // IsOpen is set before Show and cleared in OnClosed.
            IsOpen = true;
            Show();
            UpdatePosition();
        }

        public void setProgress(int progress)
        {
            pbUpload.Value = progress;
            tbContent.Text = progress + "%";
        }

        public void setFinished()
        {
            pbUpload.Value = 100;
            tbContent.Text = "100%";
            // A new timer is created on each call; its interval is the timeout passed to
            // SetParameter, or 6000 ms if none was given.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(mTimeout);
            timer.Tick += (object sender, EventArgs e) =>
            {
                timer.Stop();
                Close();
                if (mCallBack != null)
                {
                    mCallBack();
                }
            };
            timer.Start();
        }

        private void UpdatePosition()
        {
            // Without a visible parent the popup centers on the work area.
            if (mParentWin == null || !mParentWin.IsVisible)
            {
                Left = (SystemParameters.WorkArea.Width - ActualWidth) / 2;
                Top = (SystemParameters.WorkArea.Height - ActualHeight) / 2;
                return;
            }
            // Centers on the parent's outer bounds: a parent at 0,0 sized 1000x800 with a 250x100
            // popup gives 375,350.
            Left = mParentWin.Left + (mParentWin.ActualWidth - ActualWidth) / 2;
            Top = mParentWin.Top + (mParentWin.ActualHeight - ActualHeight) / 2;
        }

        protected override void OnClosed(EventArgs e)
        {
            // IsClosed stays true afterward, so callers can tell a closed popup from one that was
            // never opened.
            IsOpen = false;
            IsClosed = true;
            base.OnClosed(e);
        }
    }
}
