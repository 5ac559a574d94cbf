/*
 * Lets the user pick the camera and shows its live preview. The constructor and CheckVideoInDevice
 * set DataManager's NoCameraAvailable flag from the current device count. Init reloads the shared
 * settings and rebuilds the combo box while isInitSelectChanged suppresses the selection handler.
 * It then either shows a background image or chooses the saved camera as CAMERA1, starts it and
 * moves its video element into LocalCameraBd, and Uninit stops the camera and empties that border.
 * When the saved camera is missing, the fallback here is the first device in the list.
 */
using log4net;
using FenmeVex.ViewModel;
using VellaLix.Module.RestAPI;
using VellaLix.Service;
using VellaLix.Service.Types;
using System.Windows;
using System.Windows.Media.Imaging;
using WinXYSDK;
using FenmeVex.View.Utils;

namespace FenmeVex.View
{
    /// <summary>
    /// SettingsVideoSetPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsVideoSetPage : System.Windows.Controls.Page
    {
        private static ILog log = LogManager.GetLogger(typeof(SettingsVideoSetPage).Name);
        /// <summary>
        /// Working copy of the app settings, reloaded from AppUIState at each public entry point
        /// and written back through SetAppSettingsInfo.
        /// </summary>
        private DBAppSettingsInfo mAppSettngsInfo = new DBAppSettingsInfo();
        private MediaDevInfoManaged[] videoInDeviceList = null;
        /// <summary>
        /// True before Init and during programmatic list rebuilds, so
        /// videoDeviceComboBox_SelectionChanged does not choose or save a device then.
        /// </summary>
        private bool isInitSelectChanged = true;
        public SettingsVideoSetPage()
        {
            InitializeComponent();
            // The no-camera flag is set at construction, before Init runs, from the device count
            // at that moment.
            videoInDeviceList = GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.VIDEO_CAPTURE);
            if (videoInDeviceList.Length == 0)
                DataManager.GetInstance().NoCameraAvailable = true;
            else
                DataManager.GetInstance().NoCameraAvailable = false;
        }
        public void Init()
        {
            mAppSettngsInfo = AppUIState.getIntance().AppSettingsInfo;
            isInitSelectChanged = true;
            InitVideoInDeviceList();
            isInitSelectChanged = false;

            // The border is emptied first, so the previous preview or background image is removed
            // before the new child is chosen.
            this.LocalCameraBd.Child = null;

            videoInDeviceList = GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.VIDEO_CAPTURE);
            if (videoInDeviceList.Length == 0)
            {
                System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                img.Source = (BitmapImage)Application.Current.FindResource("imgLayoutItemBG");
                LocalCameraBd.Child = img;
            }
            else
            {
                log.Info("---video elemt--- DrawCameraVideoLayout");
                ChooseDevParamManaged choosedevParam = new ChooseDevParamManaged();
                choosedevParam.devType = MediaDevTypeManaged.VIDEO_CAPTURE;
                // The saved videoInID is passed as it is, without first matching it against the
                // device list.
                choosedevParam.symbolicLink = mAppSettngsInfo.videoInID;
                choosedevParam.vidCapOrdinal = VideoCaptureOrdinalManaged.CAMERA1;
                GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(choosedevParam);
                GalvelioServiceFactory.getGalvelioService().StartCamera(VideoCaptureOrdinalManaged.CAMERA1);

                FrameworkElement videoElement = GalvelioServiceFactory.getGalvelioService().getVideoElement4Camera(VideoCaptureOrdinalManaged.CAMERA1);
                // A WPF element can have only one parent, so the shared camera element is detached
                // from the Border holding it before it is placed here. The cast presumes that
                // parent is a Border.
                if (videoElement.Parent != null)
                {
                    System.Windows.Controls.Border parent = (System.Windows.Controls.Border)(videoElement.Parent);
                    parent.Child = null;
                }
                LocalCameraBd.Child = videoElement;
            }

        }

        /// <summary>
        /// Stops CAMERA1 and removes its element from the border, leaving the element free to be
        /// attached to another parent.
        /// </summary>
        public void Uninit()
        {
            GalvelioServiceFactory.getGalvelioService().StopCamera(VideoCaptureOrdinalManaged.CAMERA1);
            LocalCameraBd.Child = null;
        }
        // 当 custom manager profile 发生变化
        public void onUserProfileChanged(UserProfile profile)
        {
            // Reloads the settings so the check uses the new profile's videoInID.
            mAppSettngsInfo = AppUIState.getIntance().AppSettingsInfo;
            CheckVideoInDevice();
        }
        // 媒体设备发生变化
        public void onMediaDeviceChanged(MediaDevTypeManaged type, MediaDevEventManaged evt)
        {
            mAppSettngsInfo = AppUIState.getIntance().AppSettingsInfo;
            log.Info("onMediaDeviceChanged type: " + type.ToString() + ", evt:" + evt.ToString());
            // Only video capture events matter to this page.
            if (type != MediaDevTypeManaged.VIDEO_CAPTURE)
                return;

            // On removal, the ID of a saved camera that is gone is cleared, so CheckVideoInDevice
            // falls back to the first remaining camera. The result is then written back.
            if (evt == MediaDevEventManaged.REMOVED)
            {
                if (!AppUtils.HasMediaDev(MediaDevTypeManaged.VIDEO_CAPTURE, mAppSettngsInfo.videoInID))
                    mAppSettngsInfo.videoInID = string.Empty;
                CheckVideoInDevice();
                SetAppSettingsInfo();
            }

            // Every video capture event, additions included, rebuilds the list with selection
            // events suppressed.
            isInitSelectChanged = true;
            InitVideoInDeviceList();
            isInitSelectChanged = false;
        }

        /// <summary>
        /// Refreshes the no-camera flag and makes the media service use a camera as CAMERA1: the
        /// one matching videoInID, otherwise index 0, whose link is then saved. The camera is
        /// started only while the main window shows the settings page on its video tab, so a change
        /// made elsewhere does not switch it on. Example: devices [A, B] with an unknown videoInID
        /// choose and save A.
        /// </summary>
        private void CheckVideoInDevice()
        {
            videoInDeviceList = GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.VIDEO_CAPTURE);
            if (videoInDeviceList.Length == 0)
                DataManager.GetInstance().NoCameraAvailable = true;
            else
                DataManager.GetInstance().NoCameraAvailable = false;

            int i;
            bool isContainID = false;
            ChooseDevParamManaged choosedevParam = new ChooseDevParamManaged();
            
            isContainID = false;
            if (videoInDeviceList.Length != 0) //查询到设备
            {
                for (i = 0; i < videoInDeviceList.Length; i++)
                {
                    if (videoInDeviceList[i].symbolicLink.Equals(mAppSettngsInfo.videoInID))
                    {
                        isContainID = true;

                        choosedevParam.devType = MediaDevTypeManaged.VIDEO_CAPTURE;
                        choosedevParam.symbolicLink = videoInDeviceList[i].symbolicLink;
                        choosedevParam.vidCapOrdinal = VideoCaptureOrdinalManaged.CAMERA1;
                        GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(choosedevParam);
                        if (AppUIState.getIntance().MainWindowLabel == MainWindowRoute.SettingsPage
                            && AppUIState.getIntance().SetPageLabel == SetPageRoute.SetVideoPage)
                            GalvelioServiceFactory.getGalvelioService().StartCamera(VideoCaptureOrdinalManaged.CAMERA1);
                        break;
                    }
                }
                if (!isContainID)
                {
                    mAppSettngsInfo.videoInID = videoInDeviceList[0].symbolicLink;

                    choosedevParam.devType = MediaDevTypeManaged.VIDEO_CAPTURE;
                    choosedevParam.symbolicLink = videoInDeviceList[0].symbolicLink;
                    choosedevParam.vidCapOrdinal = VideoCaptureOrdinalManaged.CAMERA1;
                    GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(choosedevParam);
                    if (AppUIState.getIntance().MainWindowLabel == MainWindowRoute.SettingsPage
                            && AppUIState.getIntance().SetPageLabel == SetPageRoute.SetVideoPage)
                        GalvelioServiceFactory.getGalvelioService().StartCamera(VideoCaptureOrdinalManaged.CAMERA1);

                    SetAppSettingsInfo();
                }
            }
        }

        /// <summary>
        /// Rebuilds the camera combo box and selects index 0, or the device matching videoInID if
        /// there is one. Call it with isInitSelectChanged set, so these assignments are ignored by
        /// the selection handler.
        /// </summary>
        private void InitVideoInDeviceList()
        {
            videoDeviceComboBox.Items.Clear();
            videoInDeviceList = GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.VIDEO_CAPTURE);
            if (videoInDeviceList.Length == 0)
            {
                log.Info("InitAudioInDeviceList videoInDeviceList is null");
            }
            else
            {
                int i = 0;

                for (i = 0; i < videoInDeviceList.Length; i++)
                {
                    videoDeviceComboBox.Items.Add(new CameraListItem(videoInDeviceList[i]));
                }

                if (i >= 0)
                {
                    videoDeviceComboBox.SelectedIndex = 0;
                    for (i = 0; i < videoInDeviceList.Length; i++)
                    {
                        if (videoInDeviceList[i].symbolicLink.Equals(mAppSettngsInfo.videoInID))
                        {
                            videoDeviceComboBox.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the user choosing a camera. It returns on no selection, during rebuilds, or when
        /// the index is past a refetched array. Otherwise it chooses the camera as CAMERA1, starts
        /// it and saves its link as videoInID.
        /// </summary>
        private void videoDeviceComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ChooseDevParamManaged choosedevParam = new ChooseDevParamManaged();

            int selectIndex = this.videoDeviceComboBox.SelectedIndex;
            if (selectIndex < 0)
            {
                return;
            }
            if (isInitSelectChanged)
            {
                return;
            }
            if (selectIndex >= videoInDeviceList.Length)
            {
                return;
            }

            choosedevParam.devType = MediaDevTypeManaged.VIDEO_CAPTURE;
            choosedevParam.symbolicLink = videoInDeviceList[selectIndex].symbolicLink;
            choosedevParam.vidCapOrdinal = VideoCaptureOrdinalManaged.CAMERA1;
            GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(choosedevParam);
            GalvelioServiceFactory.getGalvelioService().StartCamera(VideoCaptureOrdinalManaged.CAMERA1);

            mAppSettngsInfo.videoInID = videoInDeviceList[selectIndex].symbolicLink;
            SetAppSettingsInfo();
        }

        /// <summary>
        /// Writes the working copy to AppUIState's AppSettingsInfo.
        /// </summary>
        private void SetAppSettingsInfo()
        {
            AppUIState.getIntance().AppSettingsInfo = mAppSettngsInfo;
        }
        /// <summary>
        /// Records the mirror checkbox state in AppUIState and applies it to CAMERA1's local
        /// preview at once.
        /// </summary>
        private void VideoImageCB_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AppUIState.getIntance().IsLocalPreviewFlip = (bool)this.VideoImageCB.IsChecked;
            GalvelioServiceFactory.getGalvelioService().
                SetLocalPreviewFlipping(VideoCaptureOrdinalManaged.CAMERA1, (bool)this.VideoImageCB.IsChecked);
        }
    }
}
