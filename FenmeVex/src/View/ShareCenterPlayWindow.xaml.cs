/*
 * Shows the share-center page in a web browser overlay inside a window with its own title bar
 * buttons. The constructor loads the URL stored in AppUIState, shows the overlay and the window,
 * then sets the speaker volume to 100; a failure while opening is logged and the window closes.
 * Window_Closed disposes the inner browser, closes the overlay and tells AppUIState that the
 * window is gone. The static Utilss helper walks up the visual tree to find an element of a given
 * type.
 */
using log4net;
using FenmeVex.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;
using UICommons;
using WinXYSDK;
using System.Windows.Interop;
using FenmeVex.View.Utils;
using FenmeVex.View.Common;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VellaLix.Service;
using System.Windows.Media;
using System.Web.Script.Serialization;
using System.Windows.Media.Imaging;

namespace FenmeVex.View
{
    static class Utilss {
        /// <summary>
        /// Returns the element itself if it already is a T, otherwise the nearest ancestor of type
        /// T, or null when the root is reached without a match. For a TextBlock inside a Button,
        /// asking for Button returns that Button.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject obj) where T : class {
            while (obj != null) {
                if (obj is T)
                    return obj as T;
                obj = VisualTreeHelper.GetParent(obj);
            }
            return null;
        }
    }
    /// <summary>
    /// ShareCenterPlayWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ShareCenterPlayWindow : Window
    {
        //log
        static ILog log = LogManager.GetLogger(typeof(ShareCenterPlayWindow).Name);

        /// <summary>
        /// Performs edge resizing, resize cursors and dragging; the four mouse handlers at the end
        /// only forward to it.
        /// </summary>
        WindowResizer mResizer;
        /// <summary>
        /// Overlay placed over bdMeetinMgrInRecv; no navigation handler is attached to it here.
        /// </summary>
        WebBrowserOverlay mWebBrowserOverlay = null;

        string mMeetingRoomNumber = string.Empty;

        bool bFullScreen = false;
        #region op
        public ShareCenterPlayWindow()
        {
            InitializeComponent();
            mResizer = new WindowResizer(this);
            mWebBrowserOverlay = new WebBrowserOverlay(bdMeetinMgrInRecv);
            OpenShareCenterPlayWebBrowser();
            // Runs after the open attempt, including when that attempt failed and closed the
            // window.
            GalvelioServiceFactory.getGalvelioService().SetSpeakerVolume(100);
        }
        #endregion
        #region OperationGalvelioLive
        private void OpenShareCenterPlayWebBrowser()
        {
            try
            {
                // A null URL makes Length throw, which the catch below turns into a log entry and
                // a closed window; an empty URL leaves the overlay hidden while the window still
                // shows.
                String strUrl = AppUIState.getIntance().ShareCenterUrl;
                //检验此参数
                if (strUrl.Length != 0)
                {
                    mWebBrowserOverlay.Url = strUrl;
                    mWebBrowserOverlay.Show();
                }

                this.WindowState = System.Windows.WindowState.Normal;
                this.Show();
            }
            catch (Exception er)
            {
                log.Info("OpenShareCenterPlayWebBrowser exception: "+er.ToString());
                this.Close();
            }
        }

        #endregion
        #region Event
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        #region Window_Click
        private void BtnMainMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void BtnMainMaximize_Click(object sender, RoutedEventArgs e)
        {
            SwitchWindowState(false);
        }

        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The inner browser is disposed before its overlay is closed, and AppUIState is told
            // about the closed window afterwards.
            this.mWebBrowserOverlay._wb.Dispose();
            this.mWebBrowserOverlay.Close();
            AppUIState.getIntance().CloseShareCenterPlayWindow();
        }
        #endregion Window_Click

        #region WindowStateSwitch
        /// <summary>
        /// Normal goes to Maximized with restore artwork, Maximized returns to Normal with maximize
        /// artwork, and Minimized is ignored; bFullScreen changes only to the value passed in.
        /// </summary>
        private void SwitchWindowState(bool fullScreen)
        {
            switch (this.WindowState)
            {
                case System.Windows.WindowState.Normal:
                    bFullScreen = fullScreen;
                    if (fullScreen)
                    {
                        switch2FullScreenState();
                    }
                    else
                    {
                        switch2MaxState();
                    }
                    break;
                case System.Windows.WindowState.Maximized:
                    if (fullScreen && (bFullScreen == false))
                    {
                        bFullScreen = fullScreen;
                        switch2FullScreenState();
                    }
                    else
                    {
                        switch2NormalState();
                    }
                    break;
            }
        }
        private void switch2MaxState()
        {
            this.WindowState = System.Windows.WindowState.Normal;
            this.WindowState = System.Windows.WindowState.Maximized;
            changeButtonImageSource(BtnMainMax, "imageMaxNormal", "imgRestoreNormal");
            changeButtonImageSource(BtnMainMax, "imageMaxOver", "imgRestoreOver");
            changeButtonImageSource(BtnMainMax, "imageMaxClick", "imgRestoreClick");
        }

        private void switch2FullScreenState()
        {
            this.WindowState = System.Windows.WindowState.Normal;
            this.WindowState = System.Windows.WindowState.Maximized;
        }

        private void switch2NormalState()
        {
            this.WindowState = System.Windows.WindowState.Normal;
            changeButtonImageSource(BtnMainMax, "imageMaxNormal", "imgMaxNormal");
            changeButtonImageSource(BtnMainMax, "imageMaxOver", "imgMaxOver");
            changeButtonImageSource(BtnMainMax, "imageMaxClick", "imgMaxClick");
        }

        private void changeButtonImageSource(Button button, string imageName, string sourceName)
        {
            // Missing template parts are skipped silently, but a missing or non-bitmap resource
            // throws.
            Image image = button.Template.FindName(imageName, button) as Image;
            if (image != null)
            {
                image.Source = (BitmapImage)System.Windows.Application.Current.FindResource(sourceName);
            }
        }
        private void Resize(object sender, MouseButtonEventArgs e)
        {
            mResizer.resizeWindow(sender);
        }

        private void DisplayResizeCursor(object sender, MouseEventArgs e)
        {
            mResizer.displayResizeCursor(sender);
        }

        private void ResetCursor(object sender, MouseEventArgs e)
        {
            mResizer.resetCursor();
        }

        private void Drag(object sender, MouseButtonEventArgs e)
        {
            mResizer.dragWindow();
        }

        #endregion

        #endregion
    }
}
