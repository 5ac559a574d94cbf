/*
 * Lets the user pick a second video source to share during a call as a dual stream: either a local
 * camera other than the configured main camera (outside audio-only calls), or a typed media URL.
 * The camera list comes from the service's video capture devices and is rebuilt on device change
 * events, and mSharingCameraLink follows the combo box selection. Confirming starts the dual
 * stream through the Galvelio service and AppUIState, and every close re-enables the call window.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using VellaLix.Module.RestAPI;
using WinXYSDK;
using FenmeVex.ViewModel;

using VellaLix.Service.Types;
using System.Windows.Media.Effects;

using log4net;
using FenmeVex.View.Common;
using System.Web.Script.Serialization;
using VellaLix.Service;
using Newtonsoft.Json;
using FenmeVex.View.Utils;

namespace FenmeVex.View
{
    /// <summary>
    /// SharingCameraSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SharingCameraSettingWindow : Window
    {
        /// <summary>
        /// Copy of AppUIState's settings; its videoInID names the main camera left out of the list.
        /// </summary>
        private VellaLix.Service.Types.DBAppSettingsInfo mAppSettngsInfo = new VellaLix.Service.Types.DBAppSettingsInfo();
        private WinXYSDK.MediaDevInfoManaged[] videoInDeviceList = null;
        /// <summary>
        /// True while the list is built, so the SelectionChanged raised by setting SelectedIndex is
        /// ignored.
        /// </summary>
        private bool isInitSelectChanged = true;

        private string mUserId = string.Empty;
        /// <summary>
        /// Symbolic link of the camera to share; empty until a list with at least one entry is
        /// built.
        /// </summary>
        private string mSharingCameraLink = string.Empty;

        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(SharingCameraSettingWindow).Name);


        public SharingCameraSettingWindow()
        {
            InitializeComponent();
            InitAppSettingsInfo();
        }


        public void InitAppSettingsInfo()
        {
            mUserId = AppUIState.getIntance().UserProfile.id.ToString();
            mAppSettngsInfo = AppUIState.getIntance().AppSettingsInfo;
            isInitSelectChanged = true;
            InitVideoInDeviceList();  
            isInitSelectChanged = false;
        }

        /// <summary>
        /// Rereads settings so the exclusion test uses the current videoInID, then rebuilds the
        /// list only for video capture events; other device types are just logged.
        /// </summary>
        public void onMediaDeviceChanged(WinXYSDK.MediaDevTypeManaged type, WinXYSDK.MediaDevEventManaged evt)
        {
            mAppSettngsInfo = AppUIState.getIntance().AppSettingsInfo;
            log.Info("onMediaDeviceChanged type: " + type.ToString() + ", evt:" + evt.ToString());
            if (type == MediaDevTypeManaged.VIDEO_CAPTURE)
                InitVideoInDeviceList();
        }

        private void InitVideoInDeviceList()
        {
            VideoInCbox.Items.Clear();

            videoInDeviceList = VellaLix.Service.GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.VIDEO_CAPTURE);

            if (videoInDeviceList == null || videoInDeviceList.Length == 0)
            {
                log.Info("InitAudioInDeviceList audioInDeviceList is null");
                return;
            }

            int i = 0;
            for (i = 0; i < videoInDeviceList.Length; i++)
            {
                // Outside audio-only calls the main camera is skipped, so combo indexes can lag
                // behind device indexes.
                if (AppUIState.getIntance().CallType != UIDialType.Audio && videoInDeviceList[i].symbolicLink.Equals(mAppSettngsInfo.videoInID))
                    continue;
                VideoInCbox.Items.Add(new CameraListItem(videoInDeviceList[i]));
            }

            if (VideoInCbox.Items.Count > 0)
            {
                VideoInCbox.SelectedIndex = 0;
                // The default link is the first device not skipped: with devices [A, B] and A as
                // the main camera, the combo shows only B and B's link is kept.
                if (AppUIState.getIntance().CallType != UIDialType.Audio && videoInDeviceList[0].symbolicLink.Equals(mAppSettngsInfo.videoInID))
                    mSharingCameraLink = videoInDeviceList[1].symbolicLink;
                else
                    mSharingCameraLink = videoInDeviceList[0].symbolicLink;
            }
        }

        /// <summary>
        /// Maps the combo index back to a device index by adding one for each skipped device at or
        /// before it.
        /// </summary>
        private void VideoInCbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectIndex = VideoInCbox.SelectedIndex;
            if (selectIndex < 0 || isInitSelectChanged)
                return;

            if (selectIndex > videoInDeviceList.Length)
                return;

            // Example: devices [A, B, C] with B as the main camera show as [A, C]; choosing index
            // 1 steps past B at j = 1, giving index 2, so C's link is kept.
            for (int j = 0; j <= selectIndex && j < videoInDeviceList.Length; j++)
            {
                if (AppUIState.getIntance().CallType != UIDialType.Audio && videoInDeviceList[j].symbolicLink.Equals(mAppSettngsInfo.videoInID))
                    selectIndex++;
            }

            mSharingCameraLink = videoInDeviceList[selectIndex].symbolicLink;
        }

        /// <summary>
        /// Reports a false dialog result and lets AppUIState resume the parent window before
        /// closing.
        /// </summary>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            AppUIState.getIntance().ParentWindowResume();
            this.Close();
        }

        private void Yes_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // The window closes only when the chosen source has a value; otherwise it stays open.
            if (LocalRBtn.IsChecked == true)
            {              
                if (mSharingCameraLink != String.Empty && mSharingCameraLink.Length > 0)
                {
                    WinXYSDK.ChooseDevParamManaged param = new ChooseDevParamManaged();
                    param.devType = MediaDevTypeManaged.VIDEO_CAPTURE;
                    param.symbolicLink = mSharingCameraLink;
                    param.vidCapOrdinal = VideoCaptureOrdinalManaged.VIDEOCAPTUREORDINAL_SENDEX;
                    GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(param);

                    // In audio-video calls the received content window is closed before sharing
                    // begins.
                    if (AppUIState.getIntance().CallType == UIDialType.AudioVideo)
                        AppUIState.getIntance().CloseContentRecvWindow();

                    // The sharing type and link are stored whether or not PrePlayDualStream
                    // succeeds, but the stream starts only on success.
                    bool result = AppUIState.getIntance().PrePlayDualStream(UIDualStreamSharingType.Camera, DualStreamModeManaged.kDualStreamNone);
                    AppUIState.getIntance().SharingLocalCameraLink = mSharingCameraLink;
                    AppUIState.getIntance().UIDualStreamSharingType = UIDualStreamSharingType.Camera;
                    if (result)
                        GalvelioServiceFactory.getGalvelioService().dualStreamStart(AppUIState.getIntance().CallIndex, DualStreamModeManaged.kDualStreamMaxMain, DualStreamTypeManaged.kLocalCameraAndLocalRecv);
                    this.Close();
                }
            }
            else
            {
                // The trimmed text becomes the media path with an empty file name, and the stream
                // starts in MaxDualStream mode.
                string strUrl = UrlTbox.Text.Trim();
                if (strUrl != String.Empty && strUrl.Length > 0)
                {
                    if (AppUIState.getIntance().CallType == UIDialType.AudioVideo)
                        AppUIState.getIntance().CloseContentRecvWindow();
                    AppUIState.getIntance().MediaSharingFileName = String.Empty;
                    AppUIState.getIntance().MediaSharingFilePath = strUrl;
                    AppUIState.getIntance().UIDualStreamSharingType = UIDualStreamSharingType.MediaUrl;
                    AppUIState.getIntance().DualStreamMode = DualStreamModeManaged.kDualStreamMaxDualStream;
                    GalvelioServiceFactory.getGalvelioService().dualStreamStart(AppUIState.getIntance().CallIndex, DualStreamModeManaged.kDualStreamMaxDualStream, DualStreamTypeManaged.kMediaUrl);
                    this.Close();
                }
            }
        }


        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Tells AppUIState this window is gone and re-enables the call window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            AppUIState.getIntance().CloseSharingCameraSettingWindow();
            AppUIState.getIntance().SetCallWindowEnableStatus(true);
        }

        /// <summary>
        /// The two radio buttons are kept exclusive by hand, and only the input for the checked
        /// source is enabled.
        /// </summary>
        private void LocalRBtn_Click(object sender, RoutedEventArgs e)
        {
            LocalRBtn.IsChecked = true;
            UrlRBtn.IsChecked = false;
            VideoInCbox.IsEnabled = true;
            UrlTbox.IsEnabled = false;
        }

        private void UrlRBtn_Click(object sender, RoutedEventArgs e)
        {
            LocalRBtn.IsChecked = false;
            UrlRBtn.IsChecked = true;
            VideoInCbox.IsEnabled = false;
            UrlTbox.IsEnabled = true;
        } 
    }
}
