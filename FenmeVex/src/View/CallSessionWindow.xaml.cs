/*
 * Code-behind for a call window that hands nearly every public call and most UI events to the
 * shared view model at ViewModelLocator.Instance.CallSessionVM, so the window keeps almost no
 * state of its own. Call, roster, message, caption, recording, layout and REST results come in
 * through the public methods and go straight on to that view model. The window's own logic covers
 * double-click shortcuts, a content-area rectangle in device-independent units that keeps the
 * annotation window aligned, and a guard against re-entrant closing. Unloading clears the view
 * model reference, and every forwarder here needs it to be set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using FenmeVex.Locator;
using log4net;
using FenmeVex.ViewModel;
using VellaLix.Service;
using WinXYSDK;
using TimersTimer = System.Timers.Timer;
using VellaLix.Module.RestAPI;
using UICommons;
using System.Diagnostics;

namespace FenmeVex.View
{
    /// <summary>
    /// Interaction logic for CallSessionWindow.xaml
    /// </summary>
    public partial class CallSessionWindow : OWindow
    {
        /// <summary>
        /// Logger named by the class's short name. Only GetContentWindowRect writes to it.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(CallSessionWindow).Name);

        /// <summary>
        /// Border whose on-screen position and size define the content rectangle. While it is null,
        /// GetContentWindowRect returns the all-zero rectangle.
        /// </summary>
        private Border mContentRecvViewBorder = null;

        public CallSessionWindow()
        {
            InitializeComponent();
        }

        public void InitClearLayout()
        {
            ViewModelLocator.Instance.CallSessionVM.InitClearLayout();
        }
        public void ShowToolBar()
        {
            ViewModelLocator.Instance.CallSessionVM.ShowToolBar();
        }

        public void StartTimer()
        {
            ViewModelLocator.Instance.CallSessionVM.StartTimer();
        }
        /**
         * normal CallSessionWindow
         * */
        public void NormalWindow()
        {
            // Only a minimized window is touched: the top bar is given its 30-unit height again
            // before the state returns to Normal. A Normal or Maximized window is left as it is.
            if (this.WindowState == WindowState.Minimized)
            {
                windowTopBar.Height = new GridLength(30);
                this.WindowState = WindowState.Normal;
            }
        }

        public void EnableSharingStatus()
        {
            ViewModelLocator.Instance.CallSessionVM.EnableSharingStatus();
        }

        public void SetWindowEnableStatus(bool isEnable)
        {
            ViewModelLocator.Instance.CallSessionVM.SetWindowEnableStatus(isEnable);
        }

        public void LayoutModeChanged()
        {
            ViewModelLocator.Instance.CallSessionVM.LayoutModeChanged();
        }

        public bool GetCameraStatus()
        {
            // True only when CloseCameraVisible is Visible; Hidden or Collapsed both give false.
            return ViewModelLocator.Instance.CallSessionVM.CloseCameraVisible == Visibility.Visible;
        }

        public void RecordControl(bool isStart)
        {
            ViewModelLocator.Instance.CallSessionVM.RecordControl(isStart);
        }

        public void SetContentSendLayout(bool isContentSend)
        {
            ViewModelLocator.Instance.CallSessionVM.SetContentSendLayout(isContentSend);
        }

        public void MinimizeWindow()
        {
            ViewModelLocator.Instance.CallSessionVM.MinimizeWindow();
        }

        public void DisableSharingStatus()
        {
            ViewModelLocator.Instance.CallSessionVM.DisableSharingStatus();
        }

        public void onHoldMedia(int callIndex, bool onHold)
        {
            ViewModelLocator.Instance.CallSessionVM.onHoldMedia(callIndex, onHold);
        }

        public void OnRosterChanged(RosterInfoManaged rosterInfo)
        {
            ViewModelLocator.Instance.CallSessionVM.OnRosterChanged(rosterInfo);
        }

        public void onIMNotification(IMNotificationManaged info)
        {
            ViewModelLocator.Instance.CallSessionVM.onIMNotification(info);
        }

        public void OnCaptionNotify(CaptionNotify caption)
        {
            ViewModelLocator.Instance.CallSessionVM.OnCaptionNotify(caption);
        }

        public void onRestRecordAuthResult(RecordAuthor recordAuthor, RestAPIResults result)
        {
            ViewModelLocator.Instance.CallSessionVM.onRestRecordAuthResult(recordAuthor, result);
        }

        public void onRestChargeStorageResult(ChargeStorage chargeStorage, RestAPIResults result)
        {
            ViewModelLocator.Instance.CallSessionVM.onRestChargeStorageResult(chargeStorage, result);
        }

        // 本地录制的回调
        public void onRecordingStateChanged(RecordStateChangedManaged info)
        {
            ViewModelLocator.Instance.CallSessionVM.onRecordingStateChanged(info);
        }

        // 开启录制请求的通知
        public void onRecordingStateNotification(RecordStateNotifyManaged info)
        {
            ViewModelLocator.Instance.CallSessionVM.onRecordingStateNotification(info);
        }

        public void onIncomingCallUrlInfo(CallUrlInfoResponse urlInfo, RestAPIResults result)
        {
            ViewModelLocator.Instance.CallSessionVM.onIncomingCallUrlInfo(urlInfo, result);
        }

        public void onCalling(int callIndex, DeviceInfo target)
        {
            ViewModelLocator.Instance.CallSessionVM.onCalling(callIndex, target);
        }

        public void onCallConnected(int callIndex, string vcNumber, DeviceInfo target)
        {
            ViewModelLocator.Instance.CallSessionVM.onCallConnected(callIndex, vcNumber, target);
        }

        public void onCallUrlInfo(CallUrlInfoResponse info, RestAPIResults err)
        {
            ViewModelLocator.Instance.CallSessionVM.onCallUrlInfo(info, err);
        }

        public void onCallEventReport(CallEventReportInfoManaged info)
        {
            ViewModelLocator.Instance.CallSessionVM.onCallEventReport(info);
        }

        public void onConfMgmtStateChanged(ConfMgmtInfoManaged info)
        {
            ViewModelLocator.Instance.CallSessionVM.onConfMgmtStateChanged(info);
        }

        public void onVideoLayoutChanged(LayoutChangedInfoManaged info)
        {
            ViewModelLocator.Instance.CallSessionVM.onVideoLayoutChanged(info);
        }

        public void UpdateLayoutAudioValume()
        {
            ViewModelLocator.Instance.CallSessionVM.UpdateLayoutAudioVolume();
        }

        private void IncallTime_MouseRightDown(object sender, MouseButtonEventArgs e)
        {
            // The handler fires on the second press of a double click (ClickCount 2), not on
            // single clicks or on the third press of a triple click.
            if (e.ClickCount == 2)
            {
                AppUIState.getIntance().ShowStatisticsWindow();
            }
        }

        private void IncallTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                AppUIState.getIntance().OpenCallStatisticWindow();
            }
        }

        private void openBoard(object sender, RoutedEventArgs e)
        {
            // The "more" popup is closed first so it does not stay open over the window that opens
            // next.
            pop_more.IsOpen = false;
            AppUIState.getIntance().OpenDTMFBoardWindow();
        }

        private void IncallTime_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                // The dump flag is set in DataManager before the service is asked to mark the
                // dump. The notice text is then loaded from the AEDumperMark resource, and
                // FindResource throws if that key is absent.
                DataManager.GetInstance().IsAEDump = true;
                GalvelioServiceFactory.getGalvelioService().markAEDumper();
                string content = (string)Application.Current.FindResource("AEDumperMark");
                AppUIState.getIntance().popupNotify(content, this, 250, 6000, null, 14, 0.8, false);
            }
        }
        private void openFeccOp(object sender, RoutedEventArgs e)
        {
            pop_more.IsOpen = false;
            AppUIState.getIntance().OpenFECCWindow();

        }

        private void OnContentRecvViewChanged()
        {
            // The annotation window is resized only while it is visible. A hidden one keeps its
            // old size until the next move or content resize after it is shown.
            if (AppUIState.getIntance().AnnotationWindow.Visibility == Visibility.Visible)
            {
                Rect rect = GetContentWindowRect();
                AppUIState.getIntance().AnnotationWindow.SetWindowSize(rect);
            }
        }

        /// <summary>
        /// Returns the content border's bounds in device-independent units relative to the screen.
        /// Any failure is logged and an empty or partly filled rectangle is returned rather than an
        /// exception being thrown.
        /// </summary>
        public Rect GetContentWindowRect()
        {
            Rect rect = new Rect(0, 0, 0, 0);
            try
            {
                if (mContentRecvViewBorder != null)
                {
                    // PointToScreen gives physical pixels and throws if the border is not
                    // connected to a presentation source; the catch below handles that.
                    Point pt = mContentRecvViewBorder.PointToScreen(new Point(0, 0));
                    System.Windows.PresentationSource src = System.Windows.PresentationSource.FromVisual(this);
                    // Converts pixels to device-independent units. At 150% scaling, a screen point
                    // of (300,150) becomes (200,100). If src is null, the NullReferenceException
                    // is caught below.
                    Point topLeftInDips = src.CompositionTarget.TransformFromDevice.Transform(pt);
                    rect.X = topLeftInDips.X;
                    rect.Y = topLeftInDips.Y;
                    // ActualWidth and ActualHeight are already in device-independent units, so
                    // they need no transform.
                    rect.Width = mContentRecvViewBorder.ActualWidth;
                    rect.Height = mContentRecvViewBorder.ActualHeight;
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                log.Error(e.StackTrace);
            }

            return rect;
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // After this, any forwarder or event handler that runs on this window dereferences a
            // null view model.
            ViewModelLocator.Instance.CallSessionVM = null;
        }


        private void CallSessionWindow_LocationChanged(object sender, EventArgs e)
        {
            OnContentRecvViewChanged();
        }

        private void ContentBdVideoCell_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnContentRecvViewChanged();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The resizer is created only when the view model has none. An existing resizer is
            // kept, even if it was built for another window.
            if (ViewModelLocator.Instance.CallSessionVM.mResizer == null)
            {
                ViewModelLocator.Instance.CallSessionVM.mResizer = new WindowResizer(this);
            }
            // The base call runs first so the window's native source exists before the view
            // model's SourceInitialized command runs with a null parameter.
            base.OnSourceInitialized(e);
            ViewModelLocator.Instance.CallSessionVM.Window_SourceInitialized.Execute(null);
        }

        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }

        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property and cannot be data-bound, so each
            // change is copied to the view model by hand.
            ViewModelLocator.Instance.CallSessionVM.Password = passwordBox.Password;
        }

        private void Resize(object sender, MouseButtonEventArgs e)
        {
            // The mouse event args are passed as the command parameter so the view model can read
            // the button and position.
            ViewModelLocator.Instance.CallSessionVM.Resize.Execute(e);
        }

        private void DisplayResizeCursor(object sender, MouseEventArgs e)
        {
            ViewModelLocator.Instance.CallSessionVM.DisplayResizeCursor.Execute(e);
        }

        private void ResetCursor(object sender, MouseEventArgs e)
        {
            ViewModelLocator.Instance.CallSessionVM.ResetCursor.Execute(e);
        }

        // 挂断时AppUIState关闭窗口，窗口Closed又会挂断并再次关闭窗口：正在关闭时不再关闭
        private bool mIsClosing = false;

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The base call raises Closing first, so any handler can cancel. The flag is set only
            // when the close goes ahead, which means a cancelled close still lets a later Close
            // run.
            base.OnClosing(e);
            mIsClosing = !e.Cancel;
        }

        /// <summary>
        /// Declared with new rather than override, so the guard applies only to calls made through
        /// a CallSessionWindow reference. A call through a plain Window reference goes straight to
        /// Window.Close.
        /// </summary>
        public new void Close()
        {
            // Once a close is under way, this call does nothing, which stops the repeated close
            // described above.
            if (!mIsClosing)
            {
                base.Close();
            }
        }

        private void root_Closed(object sender, EventArgs e)
        {
            
        }
        
    }
}
