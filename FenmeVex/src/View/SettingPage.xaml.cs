/*
 * Settings screen: a row of tab buttons, each with a normal button and a highlighted "On" twin,
 * plus a frame that shows one of six subpages. The subpages are created once per SettingPage and
 * reused. Each tab handler stores its route in the shared AppUIState, resets every button,
 * highlights its own pair, navigates the frame, and for some tabs then initialises the subpage.
 * Init replays the stored route to reopen a tab. REST results, profile changes and media device
 * changes from outside are forwarded to the subpages that use them. The general page's logout
 * request is raised again as this page's LogoutClicked event.
 */
using System.Windows;
using System.Windows.Controls;
using FenmeVex.ViewModel;
using VellaLix.Module.RestAPI;
using log4net;
using VellaLix.Service;
using WinXYSDK;

namespace FenmeVex.View
{
    /// <summary>
    /// SettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingPage : Page
    {
        private static ILog log = LogManager.GetLogger(typeof(ConferencePage).Name);
        /// <summary>
        /// Field initialisers build each subpage once, so switching tabs navigates back to the same
        /// instance and keeps its state.
        /// </summary>
        private SettingsGeneralPage mSetGeneralPage = new SettingsGeneralPage();
        private SettingsCloudMeetingPage mSetCloudMeetingPage = new SettingsCloudMeetingPage();
        private SettingsVideoSetPage mSetVideoPage = new SettingsVideoSetPage();
        private SettingsAudioSetPage mSetAudioPage = new SettingsAudioSetPage();
        private SettingsFeedbackPage mSetFeedbackPage = new SettingsFeedbackPage();
        private SettingsAboutPage mSetAboutPage = new SettingsAboutPage();
        /// <summary>
        /// Holds the subpage most recently navigated to.
        /// </summary>
        private object pageObj = null;

        //delegate => log out clicked
        public delegate void delLogoutClicked();
        /// <summary>
        /// Raised when the general subpage reports a logout; it is only a relay.
        /// </summary>
        public event delLogoutClicked LogoutClicked;

        public SettingPage()
        {
            InitializeComponent();

            // Only the general subpage's logout event is wired here.
            mSetGeneralPage.LogoutClicked += LogoutDlgYesClicked;
            // Handlers are called directly with null sender and args, which none of them reads.
            // This call also writes SetGereralPage into AppUIState, so right after construction
            // the stored route reads General until other code changes it.
            GeneralSetBtn_Click(null, null);
        }

        public void Init()
        {
            // Any route value not listed falls to the default and shows the General tab.
            switch (AppUIState.getIntance().SetPageLabel)
            {
                case SetPageRoute.SetGereralPage:
                    GeneralSetBtn_Click(null, null);
                    break;
                case SetPageRoute.SetCloudPage:
                    CloudConferenceBtn_Click(null, null);
                    break;
                case SetPageRoute.SetAudioPage:
                    AudioBtn_Click(null, null);
                    break;
                case SetPageRoute.SetVideoPage:
                    VideoBtn_Click(null, null);
                    break;
                case SetPageRoute.SetFeedbackPage:
                    FeedbackBtn_Click(null, null);
                    break;
                case SetPageRoute.SetAboutPage:
                    AboutBtn_Click(null, null);
                    break;
                default:
                    GeneralSetBtn_Click(null, null);
                    break;
            }
        }

        //触发退出登录
        private void LogoutDlgYesClicked()
        {
            // Does nothing when no handler has subscribed.
            if (LogoutClicked != null)
                LogoutClicked();
        }

        public void onRestCheckRegisterFormatResult(VellaLix.Module.RestAPI.RestAPIResults result)
        {
            // REST and mail-validation results belong to the general subpage alone.
            mSetGeneralPage.onRestCheckRegisterFormatResult(result);
        }

        public void onRestBindEmailResult(RestAPIResults result)
        {
            mSetGeneralPage.onRestBindEmailResult(result);
        }

        public void onAccessServerValidateMailSuccessed()
        {
            mSetGeneralPage.onAccessServerValidateMailSuccessed();
        }

        public void ReleaseLocalCamera()
        {
            // Releases the video subpage; a later switch to the video tab calls its Init again.
            mSetVideoPage.Uninit();
        }

        public void onUserProfileChanged(VellaLix.Module.RestAPI.UserProfile profile)
        {
            // Only the general, audio and video subpages receive profile changes; cloud, feedback
            // and about do not.
            mSetGeneralPage.onUserProfileChanged(profile);
            mSetAudioPage.onUserProfileChanged(profile);
            mSetVideoPage.onUserProfileChanged(profile);
        }

        public void onMediaDeviceChanged(MediaDevTypeManaged type, MediaDevEventManaged evt)
        {
            // Device plug and unplug events go only to the audio and video subpages.
            mSetAudioPage.onMediaDeviceChanged(type, evt);
            mSetVideoPage.onMediaDeviceChanged(type, evt);
        }

        /// <summary>
        /// Shows every normal button and hides every highlighted twin. Each tab handler then swaps
        /// its own pair, so exactly one tab appears selected.
        /// </summary>
        private void reset_status()
        {
            GeneralSetBtn.Visibility = Visibility.Visible;
            GeneralSetOnBtn.Visibility = Visibility.Hidden;

            CloudConferenceBtn.Visibility = Visibility.Visible;
            CloudConferenceOnBtn.Visibility = Visibility.Hidden;

            AudioBtn.Visibility = Visibility.Visible;
            AudioOnBtn.Visibility = Visibility.Hidden;

            VideoBtn.Visibility = Visibility.Visible;
            VideoOnBtn.Visibility = Visibility.Hidden;

            FeedbackBtn.Visibility = Visibility.Visible;
            FeedbackOnBtn.Visibility = Visibility.Hidden;

            AboutBtn.Visibility = Visibility.Visible;
            AboutOnBtn.Visibility = Visibility.Hidden;
        }

        private void GeneralSetBtn_Click(object sender, RoutedEventArgs e)
        {
            // The route is stored before navigating, so Init can reopen this tab later. The
            // subpage's own setup runs after the frame has navigated to it.
            AppUIState.getIntance().SetPageLabel = SetPageRoute.SetGereralPage;
            reset_status();
            GeneralSetBtn.Visibility = Visibility.Hidden;
            GeneralSetOnBtn.Visibility = Visibility.Visible;
            pageObj = mSetGeneralPage;
            PageFrame.NavigationService.Navigate(mSetGeneralPage);
            // Settings are reloaded each time the General tab is chosen.
            mSetGeneralPage.InitAppSettingsInfo();
        }

        private void CloudConferenceBtn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().SetPageLabel = SetPageRoute.SetCloudPage;
            reset_status();
            CloudConferenceBtn.Visibility = Visibility.Hidden;
            CloudConferenceOnBtn.Visibility = Visibility.Visible;
            pageObj = mSetCloudMeetingPage;
            // No init call follows, so this subpage shows whatever state it last had.
            PageFrame.NavigationService.Navigate(mSetCloudMeetingPage);
        }

        private void AudioBtn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().SetPageLabel = SetPageRoute.SetAudioPage;
            reset_status();
            AudioBtn.Visibility = Visibility.Hidden;
            AudioOnBtn.Visibility = Visibility.Visible;
            pageObj = mSetAudioPage;
            PageFrame.NavigationService.Navigate(mSetAudioPage);
            mSetAudioPage.Init();
        }

        private void VideoBtn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().SetPageLabel = SetPageRoute.SetVideoPage;
            reset_status();
            VideoBtn.Visibility = Visibility.Hidden;
            VideoOnBtn.Visibility = Visibility.Visible;
            pageObj = mSetVideoPage;
            PageFrame.NavigationService.Navigate(mSetVideoPage);
            mSetVideoPage.Init();
        }

        private void FeedbackBtn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().SetPageLabel = SetPageRoute.SetFeedbackPage;
            reset_status();
            FeedbackBtn.Visibility = Visibility.Hidden;
            FeedbackOnBtn.Visibility = Visibility.Visible;
            pageObj = mSetFeedbackPage;
            PageFrame.NavigationService.Navigate(mSetFeedbackPage);
            mSetFeedbackPage.Init();
        }

        private void AboutBtn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().SetPageLabel = SetPageRoute.SetAboutPage;
            reset_status();
            AboutBtn.Visibility = Visibility.Hidden;
            AboutOnBtn.Visibility = Visibility.Visible;
            pageObj = mSetAboutPage;
            // Like the cloud tab, the about subpage gets no init call.
            PageFrame.NavigationService.Navigate(mSetAboutPage);
        }

        public void UpdateServerRouteSelected()
        {
            // Server route selection is only shown on the general subpage.
            mSetGeneralPage.UpdateServerRouteSelected();
        }
    }
}
