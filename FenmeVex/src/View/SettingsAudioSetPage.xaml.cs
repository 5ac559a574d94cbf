/*
 * Lets the user pick the microphone and speaker and shows live input and output level meters. Init
 * copies the shared settings and fills both device combo boxes while isInitSelectChanged is true,
 * so the selection handlers ignore those programmatic changes. It then starts a 100 ms timer that
 * pushes peak levels to the progress bars, and UnInit stops that timer. The profile and
 * device-change callbacks re-read the shared settings, make the media service use a device through
 * the Check methods, and rebuild the lists. Every change to the local settings copy is written
 * back through SetAppSettingsInfo.
 */
using log4net;
using FenmeVex.ViewModel;
using VellaLix.Module.RestAPI;
using VellaLix.Service;
using VellaLix.Service.Types;
using System;
using System.Timers;
using WinXYSDK;
using FenmeVex.View.Utils;

namespace FenmeVex.View
{
    /// <summary>
    /// Interaction logic for SettingsAudioSetPage.xaml
    /// </summary>
    public partial class SettingsAudioSetPage : System.Windows.Controls.Page
    {
        private static ILog log = LogManager.GetLogger(typeof(SettingsAudioSetPage).Name);
        /// <summary>
        /// Working copy of the app settings. Each public entry point reloads it from AppUIState
        /// before using it, and changes reach the shared state only through SetAppSettingsInfo.
        /// </summary>
        private DBAppSettingsInfo mAppSettngsInfo = new DBAppSettingsInfo();
        /// <summary>
        /// Arrays backing the combo boxes, where combo index i matches element i. The Check methods
        /// can refetch these arrays without rebuilding the combo boxes, which is why both selection
        /// handlers bound-check the selected index.
        /// </summary>
        private MediaDevInfoManaged[] audioInDeviceList = null;
        private MediaDevInfoManaged[] audioOutDeviceList = null;
        /// <summary>
        /// Starts true, so selection events raised before Init are ignored. It is also true during
        /// each list rebuild, so neither SelectionChanged handler chooses a device or saves
        /// settings for those programmatic changes.
        /// </summary>
        private bool isInitSelectChanged = true;
        /// <summary>
        /// Drives the level meters. It is created in Init and set back to null by UnInit, so later
        /// UnInit calls do nothing.
        /// </summary>
        private Timer mAudioInputTimer = null;

        public SettingsAudioSetPage()
        {
            InitializeComponent();

            // If the page leaves the tree while the speaker test is running, the tone is stopped
            // so it does not keep playing after navigation. A visible stop button marks a running
            // test.
            this.Unloaded += (object sender, System.Windows.RoutedEventArgs e) =>
            {
                if (btn_audioout_test_stop.IsVisible)
                {
                    HandleTestAudioOutStop(null, null);
                }
            };

        }
        public void Init()
        {
            mAppSettngsInfo = AppUIState.getIntance().AppSettingsInfo;

            // The flag brackets both rebuilds, so setting SelectedIndex inside them does not call
            // ChooseMediaDev or overwrite the saved IDs.
            isInitSelectChanged = true;
            InitAudioInDeviceList();
            InitAudioOutDeviceList();
            isInitSelectChanged = false;

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler marshals
            // to the UI dispatcher. Each Init call creates a fresh timer, so Init is meant to be
            // paired with UnInit.
            mAudioInputTimer = new System.Timers.Timer();
            mAudioInputTimer.Elapsed += OnAudioInputTimerEvent;
            mAudioInputTimer.Interval = 100;
            mAudioInputTimer.AutoReset = true;
            mAudioInputTimer.Enabled = true;
            mAudioInputTimer.Start();
        }
        public void UnInit()
        {
            // The null check makes repeated calls do nothing after the first. This includes the
            // call from CheckAudioInDevice when no microphone exists.
            if (mAudioInputTimer != null)
            {
                mAudioInputTimer.Stop();
                mAudioInputTimer.Close();
                mAudioInputTimer = null;
            }
        }

        // 当 custom manager profile 发生变化
        public void onUserProfileChanged(UserProfile profile)
        {
            // The settings are reloaded before checking, so both Check methods compare devices
            // against the current profile's saved IDs rather than the old copy.
            mAppSettngsInfo = AppUIState.getIntance().AppSettingsInfo;
            CheckAudioInDevice();
            CheckAudioOutDevice();
        }
        // 媒体设备发生变化
        public void onMediaDeviceChanged(MediaDevTypeManaged type, MediaDevEventManaged evt)
        {
            log.Info("onMediaDeviceChanged type: " + type.ToString() + ", evt:" + evt.ToString());
            mAppSettngsInfo = AppUIState.getIntance().AppSettingsInfo;
            // Only audio capture and render events concern this page; any other type returns here
            // after logging.
            if (type != MediaDevTypeManaged.AUDIO_CAPTURE && type != MediaDevTypeManaged.AUDIO_RENDER)
                return;

            // On removal, a saved ID that no longer matches any device is cleared.
            // CheckAudioInDevice or CheckAudioOutDevice then falls back to a communications-role
            // device and records it.
            if (evt == MediaDevEventManaged.REMOVED)
            {
                switch (type)
                {
                    case MediaDevTypeManaged.AUDIO_CAPTURE:
                        if (!AppUtils.HasMediaDev(MediaDevTypeManaged.AUDIO_CAPTURE, mAppSettngsInfo.audioInID))
                            mAppSettngsInfo.audioInID = string.Empty;
                        CheckAudioInDevice();
                        break;
                    case MediaDevTypeManaged.AUDIO_RENDER:
                        if (!AppUtils.HasMediaDev(MediaDevTypeManaged.AUDIO_RENDER, mAppSettngsInfo.audioOutID))
                            mAppSettngsInfo.audioOutID = string.Empty;
                        CheckAudioOutDevice();
                        break;
                }
                // Writes the possibly cleared ID back, even when the Check method found no
                // fallback and so did not save anything itself.
                SetAppSettingsInfo();
            }

            // Every event for an audio type, additions included, rebuilds the matching list. The
            // flag keeps the rebuild's SelectedIndex changes from choosing the device again.
            isInitSelectChanged = true;

            switch (type)
            {
                case MediaDevTypeManaged.AUDIO_CAPTURE:
                    InitAudioInDeviceList();
                    break;
                case MediaDevTypeManaged.AUDIO_RENDER:
                    InitAudioOutDeviceList();
                    break;
            }

            isInitSelectChanged = false;
        }

        /// <summary>
        /// Makes the media service use the saved microphone. The device whose symbolicLink equals
        /// audioInID is chosen; if none matches, the first device with the communications role is
        /// chosen and its link saved as audioInID. If neither exists, nothing is chosen and the ID
        /// is left as it was. Example: devices [A, B(comm)] with audioInID "X" chooses B and saves
        /// B's link.
        /// </summary>
        private void CheckAudioInDevice()
        {
            audioInDeviceList = GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.AUDIO_CAPTURE);
            int i;
            bool isContainID = false;
            ChooseDevParamManaged choosedevParam = new ChooseDevParamManaged();

            if (audioInDeviceList.Length != 0) //查询到设备
            {
                for (i = 0; i < audioInDeviceList.Length; i++)
                {
                    if (audioInDeviceList[i].symbolicLink.Equals(mAppSettngsInfo.audioInID))
                    {
                        isContainID = true;

                        choosedevParam.devType = MediaDevTypeManaged.AUDIO_CAPTURE;
                        choosedevParam.symbolicLink = audioInDeviceList[i].symbolicLink;
                        GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(choosedevParam);

                        break;
                    }
                }
                if (!isContainID)
                {
                    for (i = 0; i < audioInDeviceList.Length; i++)
                    {
                        if (audioInDeviceList[i].audioDevInfo.bCommunicationsRole)
                        {
                            mAppSettngsInfo.audioInID = audioInDeviceList[i].symbolicLink;

                            choosedevParam.devType = MediaDevTypeManaged.AUDIO_CAPTURE;
                            choosedevParam.symbolicLink = audioInDeviceList[i].symbolicLink;
                            GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(choosedevParam);

                            SetAppSettingsInfo();
                            break;
                        }
                    }
                }
            }
            else //没有查询到设备
            {
                // With no capture device, the input meter is hidden and the meter timer is
                // stopped. The speaker bar stays visible but stops updating, because the same
                // timer fed both bars.
                AudioInputPB.Visibility = System.Windows.Visibility.Collapsed;
                UnInit();
            }
        }
        /// <summary>
        /// Applies the same selection rule as CheckAudioInDevice to speakers, keyed on audioOutID.
        /// An empty speaker list leaves the page untouched.
        /// </summary>
        private void CheckAudioOutDevice()
        {
            audioOutDeviceList = GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.AUDIO_RENDER);
            int i;
            bool isContainID = false;
            ChooseDevParamManaged choosedevParam = new ChooseDevParamManaged();

            isContainID = false;
            if (audioOutDeviceList.Length != 0) //查询到设备
            {
                for (i = 0; i < audioOutDeviceList.Length; i++)
                {
                    if (audioOutDeviceList[i].symbolicLink.Equals(mAppSettngsInfo.audioOutID))
                    {
                        isContainID = true;

                        choosedevParam.devType = MediaDevTypeManaged.AUDIO_RENDER;
                        choosedevParam.symbolicLink = audioOutDeviceList[i].symbolicLink;
                        GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(choosedevParam);

                        break;
                    }
                }
                if (!isContainID)
                {
                    for (i = 0; i < audioOutDeviceList.Length; i++)
                    {
                        if (audioOutDeviceList[i].audioDevInfo.bCommunicationsRole)
                        {
                            mAppSettngsInfo.audioOutID = audioOutDeviceList[i].symbolicLink;

                            choosedevParam.devType = MediaDevTypeManaged.AUDIO_RENDER;
                            choosedevParam.symbolicLink = audioOutDeviceList[i].symbolicLink;
                            GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(choosedevParam);

                            SetAppSettingsInfo();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the microphone combo box from a fresh device list and picks the index to show.
        /// That is index 0 by default, the device matching audioInID if any, otherwise the first
        /// communications-role device. Example: devices [A, B(comm), C] with audioInID equal to C's
        /// link selects 2; an unknown ID selects 1. Call it with isInitSelectChanged set, or each
        /// SelectedIndex assignment runs the selection handler.
        /// </summary>
        private void InitAudioInDeviceList()
        {
            audioInDeviceComboBox.Items.Clear();
            audioInDeviceList = GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.AUDIO_CAPTURE);
            // An empty list leaves the combo box empty, so SelectedIndex stays -1 and the
            // handler's negative-index check returns early.
            if (audioInDeviceList.Length == 0)
            {
                log.Info("InitAudioInDeviceList audioInDeviceList is null");
            }
            else
            {
                int i = 0;

                for (i = 0; i < audioInDeviceList.Length; i++)
                {
                    audioInDeviceComboBox.Items.Add(new CameraListItem(audioInDeviceList[i]));
                }

                if (i >= 0)
                {
                    bool isContainAudioInID = false;

                    audioInDeviceComboBox.SelectedIndex = 0;
                    for (i = 0; i < audioInDeviceList.Length; i++)
                    {
                        if (audioInDeviceList[i].symbolicLink.Equals(mAppSettngsInfo.audioInID))
                        {
                            isContainAudioInID = true;
                            audioInDeviceComboBox.SelectedIndex = i;
                            break;
                        }
                    }
                    if (isContainAudioInID == false)
                    {
                        for (i = 0; i < audioInDeviceList.Length; i++)
                        {
                            if (audioInDeviceList[i].audioDevInfo.bCommunicationsRole)
                            {
                                audioInDeviceComboBox.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Speaker counterpart of InitAudioInDeviceList, with the same index choice keyed on
        /// audioOutID.
        /// </summary>
        private void InitAudioOutDeviceList()
        {
            audioOutDeviceComboBox.Items.Clear();
            audioOutDeviceList = GalvelioServiceFactory.getGalvelioService().GetMediaDevList(MediaDevTypeManaged.AUDIO_RENDER);
            if (audioOutDeviceList.Length == 0)
            {
                log.Info("InitAudioInDeviceList audioOutDeviceList is null");
            }
            else
            {
                int i = 0;

                for (i = 0; i < audioOutDeviceList.Length; i++)
                {
                    audioOutDeviceComboBox.Items.Add(new CameraListItem(audioOutDeviceList[i]));
                }
                if (i >= 0)
                {
                    bool isContainAudioOutID = false;
                    audioOutDeviceComboBox.SelectedIndex = 0;
                    for (i = 0; i < audioOutDeviceList.Length; i++)
                    {
                        if (audioOutDeviceList[i].symbolicLink.Equals(mAppSettngsInfo.audioOutID))
                        {
                            isContainAudioOutID = true;
                            audioOutDeviceComboBox.SelectedIndex = i;
                            break;
                        }
                    }
                    if (isContainAudioOutID == false)
                    {
                        for (i = 0; i < audioOutDeviceList.Length; i++)
                        {
                            if (audioOutDeviceList[i].audioDevInfo.bCommunicationsRole)
                            {
                                audioOutDeviceComboBox.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the user choosing a microphone. After the guards, the device is applied to the
        /// media service and its link saved as audioInID.
        /// </summary>
        private void audioInDeviceComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ChooseDevParamManaged choosedevParam = new ChooseDevParamManaged();

            int selectIndex = audioInDeviceComboBox.SelectedIndex;
            if (selectIndex < 0)
            {
                return;
            }

            if (isInitSelectChanged)
            {
                return;
            }

            // Stops an out-of-range read when a Check method has refetched a shorter array than
            // the combo box still shows.
            if (selectIndex >= audioInDeviceList.Length)
            {
                return;
            }

            choosedevParam.devType = MediaDevTypeManaged.AUDIO_CAPTURE;
            choosedevParam.symbolicLink = audioInDeviceList[selectIndex].symbolicLink;
            GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(choosedevParam);

            mAppSettngsInfo.audioInID = audioInDeviceList[selectIndex].symbolicLink;
            SetAppSettingsInfo();
        }
        /// <summary>
        /// Handles the user choosing a speaker. Besides choosing and saving the device, it plays a
        /// system sound file right after ChooseMediaDev as audible feedback.
        /// </summary>
        private void audioOutDeviceComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ChooseDevParamManaged choosedevParam = new ChooseDevParamManaged();

            int selectIndex = audioOutDeviceComboBox.SelectedIndex;
            if (selectIndex < 0)
            {
                return;
            }
            if (isInitSelectChanged)
            {
                return;
            }

            if (selectIndex >= audioOutDeviceList.Length)
            {
                return;
            }

            choosedevParam.devType = MediaDevTypeManaged.AUDIO_RENDER;
            choosedevParam.symbolicLink = audioOutDeviceList[selectIndex].symbolicLink;
            GalvelioServiceFactory.getGalvelioService().ChooseMediaDev(choosedevParam);

            mAppSettngsInfo.audioOutID = audioOutDeviceList[selectIndex].symbolicLink;
            GalvelioServiceFactory.getGalvelioService().StartPlayRing("C:\\Windows\\Media\\Speech Sleep.wav", 1);
            SetAppSettingsInfo();
        }

        /// <summary>
        /// Runs every 100 ms on a timer thread. The bar updates are queued on the UI dispatcher
        /// because WPF controls may only be touched from their owning thread. Peaks are scaled by
        /// 100, so a capture peak of 0.25 shows as 25.
        /// </summary>
        private void OnAudioInputTimerEvent(Object source, ElapsedEventArgs e)
        {
            AppUIState.getIntance().AppDispatcher.BeginInvoke(new System.Action(() =>
            {
                AudioInputPB.Value = NativeMedia.GetInstance().GetCapturePeakMeter(AudioEndpointOrdinalManaged.COMMUNICATIONS) * 100;
                AudioOutputPB.Value = NativeMedia.GetInstance().GetRenderPeakMeter() * 100;
            }));
        }
        /// <summary>
        /// Assigns the working copy to AppUIState's AppSettingsInfo. Every change to audioInID or
        /// audioOutID in this page is followed by a call here.
        /// </summary>
        private void SetAppSettingsInfo()
        {
            AppUIState.getIntance().AppSettingsInfo = mAppSettngsInfo;
        }

        /// <summary>
        /// Starts the speaker test by swapping the start button for the stop button and playing
        /// ring.wav. The Unloaded handler relies on the stop button's visibility to tell that a
        /// test is running.
        /// </summary>
        private void HandleTestAudioOutStart(object sender, System.Windows.RoutedEventArgs e)
        {
            btn_audioout_test_start.Visibility = System.Windows.Visibility.Collapsed;
            btn_audioout_test_stop.Visibility = System.Windows.Visibility.Visible;
            GalvelioServiceFactory.getGalvelioService().StartPlayRing("ring.wav",0);
        }

        /// <summary>
        /// Restores the start button and stops the ring. Sender and event args are not used, which
        /// is why the unload paths pass null.
        /// </summary>
        private void HandleTestAudioOutStop(object sender, System.Windows.RoutedEventArgs e)
        {
            btn_audioout_test_start.Visibility = System.Windows.Visibility.Visible;
            btn_audioout_test_stop.Visibility = System.Windows.Visibility.Collapsed;
            GalvelioServiceFactory.getGalvelioService().StopPlayRing();
        }

        /// <summary>
        /// Stops any test ring on unload; StopPlayRing is called even if no test was started.
        /// </summary>
        private void Page_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            HandleTestAudioOutStop(null, null);
        }

    }
}
