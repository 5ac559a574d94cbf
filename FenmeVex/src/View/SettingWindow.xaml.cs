/*
 * Runs a dialog for picking the microphone, speaker and camera, and for toggling shared-content
 * audio. On creation it takes the current AppSettingsInfo from AppUIState and fills three combo
 * boxes from the service's device lists, preselecting the stored devices. isInitSelectChanged
 * mutes the selection handlers during each refill, so that programmatic selection does not
 * overwrite the stored IDs. User picks update the IDs. Yes applies the non-empty IDs through
 * ChooseMediaDev and stores the settings back, while Cancel and the close button only close.
 * Window_Closed then tells AppUIState and re-enables the call window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using VellaLix.Service;
using VellaLix.Service.Types;
using WinXYSDK;
using FenmeVex.View.Utils;

namespace FenmeVex.View
{
    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : Window
    {
        private static ILog log = LogManager.GetLogger(typeof(SettingWindow).Name);
        /// <summary>
        /// This starting instance is replaced by AppUIState's settings in InitAppSettingsInfo.
        /// </summary>
        private DBAppSettingsInfo mAppSettngsInfo = new DBAppSettingsInfo();
        /// <summary>
        /// Each array lines up with its combo box items, so item n is device n; the selection
        /// handlers rely on this to map an index to a symbolicLink.
        /// </summary>
        private MediaDevInfoManaged[] audioInDeviceList = null;
        private MediaDevInfoManaged[] audioOutDeviceList = null;
        private MediaDevInfoManaged[] videoInDeviceList = null;
        /// <summary>
        /// True while lists are being refilled, so selection events raised by Items.Clear or
        /// SelectedIndex are ignored.
        /// </summary>
        private bool isInitSelectChanged = true;

        private string mUserId = string.Empty;
        public SettingWindow()
        {
            InitializeComponent();
            InitAppSettingsInfo();
        }

        public void InitAppSettingsInfo()
        {
            cbShareAudio.IsChecked = AppUIState.getIntance().EnableContentAudio;
            mUserId = AppUIState.getIntance().UserProfile.id.ToString();
            mAppSettngsInfo = AppUIState.getIntance().AppSettingsInfo;
            isInitSelectChanged = true;
            InitAudioInDeviceList();
            InitAudioOutDeviceList();
            InitVideoInDeviceList();
            isInitSelectChanged = false;
        }

        public void onMediaDeviceChanged(MediaDevTypeManaged type, MediaDevEventManaged evt)
        {
            log.Info("onMediaDeviceChanged type: " + type.ToString() + ", evt:" + evt.ToString());
            // When a device is removed and the stored ID no longer matches a present device, the
            // ID is cleared. The refill then uses the fallback selection, and SetAppSetting skips
            // that device type.
            if (evt == MediaDevEventManaged.REMOVED)
            {
                switch (type)
                {
                    case MediaDevTypeManaged.AUDIO_CAPTURE:
                        if (!AppUtils.HasMediaDev(MediaDevTypeManaged.AUDIO_CAPTURE, mAppSettngsInfo.audioInID))
                            mAppSettngsInfo.audioInID = string.Empty;
                        break;
                    case MediaDevTypeManaged.AUDIO_RENDER:
                        if (!AppUtils.HasMediaDev(MediaDevTypeManaged.AUDIO_RENDER, mAppSettngsInfo.audioOutID))
                            mAppSettngsInfo.audioOutID = string.Empty;
                        break;
                    case MediaDevTypeManaged.VIDEO_CAPTURE:
                        if (!AppUtils.HasMediaDev(MediaDevTypeManaged.VIDEO_CAPTURE, mAppSettngsInfo.videoInID))
                            mAppSettngsInfo.videoInID = string.Empty;
                        break;
                }
            }

            // Only the list for the changed device type is rebuilt.
            isInitSelectChanged = true;
            switch (type)
            {
                case MediaDevTypeManaged.AUDIO_CAPTURE:
                    InitAudioInDeviceList();
                    break;
                case MediaDevTypeManaged.AUDIO_RENDER:
                    InitAudioOutDeviceList();
                    break;
                case MediaDevTypeManaged.VIDEO_CAPTURE:
                    InitVideoInDeviceList();
                    break;
            }
            isInitSelectChanged = false;
        }

        private void InitAudioInDeviceList()
        {
            audioInDeviceComboBox.Items.Clear();
            audioInDeviceList = GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.AUDIO_CAPTURE);
            // With no devices the combo box stays empty and unselected, and the stored ID is left
            // unchanged.
            if (audioInDeviceList.Length == 0)
            {
                log.Info("InitAudioInDeviceList audioInDeviceList is null");
                return;
            }
            int i = 0;

            for (i = 0; i < audioInDeviceList.Length; i++)
            {
                audioInDeviceComboBox.Items.Add(new ViewModel.CameraListItem(audioInDeviceList[i]));
            }
            bool matched = false;
            // Selection order: first item by default, then an exact symbolicLink match with the
            // stored ID, else the first device flagged for the communications role. Example: [A,
            // B(comm), C] with stored ID of C selects index 2; a missing or empty ID selects index
            // 1; with no flag set, index 0.
            audioInDeviceComboBox.SelectedIndex = 0;
            for (int n = 0; n < audioInDeviceList.Length; n++)
            {
                if (audioInDeviceList[n].symbolicLink.Equals(mAppSettngsInfo.audioInID))
                {
                    matched = true;
                    audioInDeviceComboBox.SelectedIndex = n;
                    break;
                }
            }

            if (!matched)
            {
                for (int n = 0; n < audioInDeviceList.Length; n++)
                {
                    if (audioInDeviceList[n].audioDevInfo.bCommunicationsRole)
                    {
                        audioInDeviceComboBox.SelectedIndex = n;
                        break;
                    }
                }
            }
        }

        private void InitAudioOutDeviceList()
        {
            audioOutDeviceComboBox.Items.Clear();
            // Follows the same selection rules as the audio input list, for render devices.
            audioOutDeviceList = GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.AUDIO_RENDER);
            if (audioOutDeviceList.Length == 0)
            {
                log.Info("InitAudioInDeviceList audioInDeviceList is null");
                return;
            }
            int i = 0;

            for (i = 0; i < audioOutDeviceList.Length; i++)
            {
                audioOutDeviceComboBox.Items.Add(new ViewModel.CameraListItem(audioOutDeviceList[i]));
            }
            bool matched = false;
            audioOutDeviceComboBox.SelectedIndex = 0;
            for (int n = 0; n < audioOutDeviceList.Length; n++)
            {
                if (audioOutDeviceList[n].symbolicLink.Equals(mAppSettngsInfo.audioOutID))
                {
                    matched = true;
                    audioOutDeviceComboBox.SelectedIndex = n;
                    break;
                }
            }

            if (!matched)
            {
                for (int n = 0; n < audioOutDeviceList.Length; n++)
                {
                    if (audioOutDeviceList[n].audioDevInfo.bCommunicationsRole)
                    {
                        audioOutDeviceComboBox.SelectedIndex = n;
                        break;
                    }
                }
            }
        }

        private void InitVideoInDeviceList()
        {
            videoDeviceComboBox.Items.Clear();
            videoInDeviceList = GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.VIDEO_CAPTURE);
            if (videoInDeviceList.Length == 0)
            {
                log.Info("InitAudioInDeviceList audioInDeviceList is null");
                return;
            }
            int i = 0;

            // The camera currently shared as a local camera is dropped before the items are added,
            // so the stored array still lines up with the combo box.
            videoInDeviceList = Array.FindAll(videoInDeviceList, d => !d.symbolicLink.Equals(AppUIState.getIntance().SharingLocalCameraLink));
            for (i = 0; i < videoInDeviceList.Length; i++)
            {
                videoDeviceComboBox.Items.Add(new ViewModel.CameraListItem(videoInDeviceList[i]));
            }
            // Video has no communications-role fallback, so an unmatched ID leaves the first
            // camera selected.
            videoDeviceComboBox.SelectedIndex = 0;
            for (int n = 0; n < videoInDeviceList.Length; n++)
            {
                if (videoInDeviceList[n].symbolicLink.Equals(mAppSettngsInfo.videoInID))
                {
                    videoDeviceComboBox.SelectedIndex = n;
                    break;
                }
            }
        }

        /// <summary>
        /// An index of -1 occurs when the list is cleared; such events and refill events are
        /// ignored.
        /// </summary>
        private void audioInDeviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = audioInDeviceComboBox.SelectedIndex;
            if ((index < 0) || isInitSelectChanged)
            {
                return;
            }
            if (index > audioInDeviceList.Length)
            {
                return;
            }
            mAppSettngsInfo.audioInID = audioInDeviceList[index].symbolicLink;
        }

        private void audioOutDeviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = audioOutDeviceComboBox.SelectedIndex;
            if ((index < 0) || isInitSelectChanged)
            {
                return;
            }
            if (index > audioOutDeviceList.Length)
            {
                return;
            }
            mAppSettngsInfo.audioOutID = audioOutDeviceList[index].symbolicLink;
        }

        private void videoDeviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = videoDeviceComboBox.SelectedIndex;
            if ((index < 0) || isInitSelectChanged)
            {
                return;
            }
            if (index > videoInDeviceList.Length)
            {
                return;
            }
            mAppSettngsInfo.videoInID = videoInDeviceList[index].symbolicLink;
        }

        /// <summary>
        /// One parameter object is reused for all three calls, and vidCapOrdinal is set only for
        /// video but stays set during the audio calls. An empty ID skips that device type, leaving
        /// the service's current choice as it is.
        /// </summary>
        private void SetAppSetting()
        {
            ChooseDevParamManaged chooseDevParam = new ChooseDevParamManaged();
            if (mAppSettngsInfo.videoInID != string.Empty)
            {
                chooseDevParam.devType = MediaDevTypeManaged.VIDEO_CAPTURE;
                chooseDevParam.symbolicLink = mAppSettngsInfo.videoInID;
                chooseDevParam.vidCapOrdinal = VideoCaptureOrdinalManaged.CAMERA1;
                GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(chooseDevParam);
            }

            if (mAppSettngsInfo.audioInID != string.Empty)
            {
                chooseDevParam.devType = MediaDevTypeManaged.AUDIO_CAPTURE;
                chooseDevParam.symbolicLink = mAppSettngsInfo.audioInID;
                GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(chooseDevParam);
            }

            if (mAppSettngsInfo.audioOutID != string.Empty)
            {
                chooseDevParam.devType = MediaDevTypeManaged.AUDIO_RENDER;
                chooseDevParam.symbolicLink = mAppSettngsInfo.audioOutID;
                GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(chooseDevParam);
            }

            // The edited settings are stored back so that MainWindow can save them when it closes.
            AppUIState.getIntance().AppSettingsInfo = mAppSettngsInfo;
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only this button applies the devices; Cancel and the title-bar close button just close.
        /// </summary>
        private void Yes_Button_Click(object sender, RoutedEventArgs e)
        {
            SetAppSetting();
            Close();
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs on every close path, so AppUIState is told the window is gone and the call window
        /// is re-enabled.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            AppUIState.getIntance().CloseSettingWindow();
            AppUIState.getIntance().SetCallWindowEnableStatus(true);
        }

        private void cbShareAudio_Click(object sender, RoutedEventArgs e)
        {
            // Takes effect as soon as the box is clicked, without waiting for Yes.
            AppUIState.getIntance().EnableContentAudio = cbShareAudio.IsChecked.Value;
        }

    }
}
