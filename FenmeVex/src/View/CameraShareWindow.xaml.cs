/*
 * Shows a local preview of the camera being shared as content. On load it hosts the SDK's video
 * element for the extra send capture. On close it detaches that element and stops the camera
 * content stream if one is still being sent in a call.
 */
using System.Windows;
using System.Windows.Input;
using VellaLix.Service;
using WinXYSDK;

namespace FenmeVex.View
{
    /// <summary>
    /// 共享摄像头时的本地预览
    /// </summary>
    public partial class CameraShareWindow : Window
    {
        public CameraShareWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cameraVideoBorder.Child = GalvelioServiceFactory.getGalvelioService().getVideoElement4Camera(VideoCaptureOrdinalManaged.VIDEOCAPTUREORDINAL_SENDEX);
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Detaching the element first leaves the border empty before the stream is stopped.
            cameraVideoBorder.Child = null;
            // The stream is stopped only while its state is Sending and the call index is not -1;
            // otherwise there is nothing to stop.
            if (AppUIState.getIntance().mDualStreamState == DualStreamStateManaged.Sending && AppUIState.getIntance().CallIndex != -1)
            {
                GalvelioServiceFactory.getGalvelioService().dualStreamStop(AppUIState.getIntance().CallIndex, AppUIState.getIntance().DualStreamMode, DualStreamTypeManaged.kLocalCameraAndLocalRecv);
            }
        }

        private void BtnStopShare_Click(object sender, RoutedEventArgs e)
        {
            // Stopping goes through the shared UI state rather than through this window directly.
            AppUIState.getIntance().StopShare();
        }

        private void BtnMainMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging moves the window only while the left button is held.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
