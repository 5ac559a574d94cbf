/*
 * Shows one of six embedded pages in a frame, picked with pairs of buttons where a plain button
 * swaps with its highlighted "On" twin. Each click handler does the same steps in order. It
 * records the route in the shared AppUIState label, resets every button pair, highlights its own
 * pair, remembers the page in pageObj, navigates the frame and calls the page's OpenWebBrowser.
 * Init reads that label back to reselect the recorded tab. Three of the handlers also clear a "new
 * item" flag on the DataManager singleton.
 */
using FenmeVex.ViewModel;
using VellaLix;
using VellaLix.Module.RestAPI;
using VellaLix.Service;
using System.Windows;
using System.Windows.Controls;
using log4net;
using System.Windows.Threading;

namespace FenmeVex.View
{
    /// <summary>
    /// Interaction logic for conferencePage.xaml
    /// </summary>
    public partial class ConferencePage : Page
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ConferencePage).Name);


        /// <summary>
        /// The six pages are built once with this page and reused on every switch, so whatever
        /// state each keeps survives moving between tabs.
        /// </summary>
        WebBorwerJoinConfPage mJoinConfPage = new WebBorwerJoinConfPage();
        WebBorwerLaunchConfPage mLaunchConfPage = new WebBorwerLaunchConfPage();
        WebBorwerHostConfPage mHostConfPage = new WebBorwerHostConfPage();
        WebBorwerAppointmentPage mAppointmentPage = new WebBorwerAppointmentPage();
        WebBorwerCreateLivePage mCreateLivePage = new WebBorwerCreateLivePage();
        WebBorwerMySchedulePage mMySchedulePage = new WebBorwerMySchedulePage();

        /// <summary>
        /// Holds the page most recently navigated to; OpenConferenceJoinWebBrowser compares it by
        /// reference with mJoinConfPage.
        /// </summary>
        object pageObj = null;

        public ConferencePage()
        {
            InitializeComponent();
            // Binds to the DataManager singleton, the same object whose HaveNewConf, HaveNewLive
            // and HaveNewSchedule flags the handlers below reset.
            DataContext = DataManager.GetInstance();
            // The handlers never read sender or e, so calling them with nulls is enough; this also
            // sets ConfPageLabel to ConfAddPage.
            this.JoinConferenceBtn_Click(null, null);
        }

        public void Init()
        {
            // Any label not listed, for example a value this switch has no case for, falls back to
            // the join page, just as ConfAddPage does.
            switch (AppUIState.getIntance().ConfPageLabel)
            {
                case ConfPageRoute.ConfAddPage:
                    JoinConferenceBtn_Click(null, null);
                    break;
                case ConfPageRoute.ConfLaunchPage:
                    LaunchConferenceBtn_Click(null, null);
                    break;
                case ConfPageRoute.ConfHostPage:
                    HostConferenceBtn_Click(null, null);
                    break;
                case ConfPageRoute.ConfMeetingPage:
                    AppointmentBtn_Click(null, null);
                    break;
                case ConfPageRoute.ConfLivePage:
                    GalvelioLiveBtn_Click(null, null);
                    break;
                case ConfPageRoute.ConfMySchedulePage:
                    MyScheduleBtn_Click(null, null);
                    break;
                default:
                    JoinConferenceBtn_Click(null, null);
                    break;
            }
        }

        /// <summary>
        /// Does nothing unless the join page is the one currently shown, so it cannot reopen the
        /// browser of a page that is not on screen.
        /// </summary>
        public void OpenConferenceJoinWebBrowser()
        {
            if (pageObj == mJoinConfPage)
                mJoinConfPage.OpenWebBrowser();
        }

        /// <summary>
        /// Hidden keeps a button's layout space while Collapsed gives it up; the handlers collapse
        /// only the selected plain button after this reset.
        /// </summary>
        private void reset_status()
        {
            JoinConferenceBtn.Visibility = Visibility.Visible;
            JoinConferenceOnBtn.Visibility = Visibility.Hidden;

            LaunchConferenceBtn.Visibility = Visibility.Visible;
            LaunchConferenceOnBtn.Visibility = Visibility.Hidden;

            HostConferenceBtn.Visibility = Visibility.Visible;
            HostConferenceOnBtn.Visibility = Visibility.Hidden;

            AppointmentBtn.Visibility = Visibility.Visible;
            AppointmentOnBtn.Visibility = Visibility.Hidden;

            GalvelioLiveBtn.Visibility = Visibility.Visible;
            GalvelioLiveOnBtn.Visibility = Visibility.Hidden;

            MyScheduleBtn.Visibility = Visibility.Visible;
            MyScheduleOnBtn.Visibility = Visibility.Hidden;
        }

        private void JoinConferenceBtn_Click(object sender, RoutedEventArgs e)
        {
            // The label is written before anything else, so Init restores this tab even if
            // navigation later fails.
            AppUIState.getIntance().ConfPageLabel = ConfPageRoute.ConfAddPage;
            reset_status();
            JoinConferenceBtn.Visibility = Visibility.Collapsed;
            JoinConferenceOnBtn.Visibility = Visibility.Visible;
            // pageObj is set before Navigate, so OpenConferenceJoinWebBrowser sees the new page as
            // soon as the switch starts.
            pageObj = mJoinConfPage;
            PageFrame.NavigationService.Navigate(mJoinConfPage);
            mJoinConfPage.OpenWebBrowser();
        }

        private void LaunchConferenceBtn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().ConfPageLabel = ConfPageRoute.ConfLaunchPage;
            reset_status();
            LaunchConferenceBtn.Visibility = Visibility.Collapsed;
            LaunchConferenceOnBtn.Visibility = Visibility.Visible;
            pageObj = mLaunchConfPage;
            PageFrame.NavigationService.Navigate(mLaunchConfPage);
            mLaunchConfPage.OpenWebBrowser();
        }

        private void HostConferenceBtn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().ConfPageLabel = ConfPageRoute.ConfHostPage;
            reset_status();
            HostConferenceBtn.Visibility = Visibility.Collapsed;
            HostConferenceOnBtn.Visibility = Visibility.Visible;
            pageObj = mHostConfPage;
            PageFrame.NavigationService.Navigate(mHostConfPage);
            mHostConfPage.OpenWebBrowser();
        }

        private void AppointmentBtn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().ConfPageLabel = ConfPageRoute.ConfMeetingPage;
            reset_status();
            AppointmentBtn.Visibility = Visibility.Collapsed;
            AppointmentOnBtn.Visibility = Visibility.Visible;
            pageObj = mAppointmentPage;
            PageFrame.NavigationService.Navigate(mAppointmentPage);
            mAppointmentPage.OpenWebBrowser();
            // The flag is cleared only after the page is shown, which marks the new appointments
            // as seen.
            DataManager.GetInstance().HaveNewConf = false;
        }

        private void GalvelioLiveBtn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().ConfPageLabel = ConfPageRoute.ConfLivePage;
            reset_status();
            GalvelioLiveBtn.Visibility = Visibility.Collapsed;
            GalvelioLiveOnBtn.Visibility = Visibility.Visible;
            pageObj = mCreateLivePage;
            PageFrame.NavigationService.Navigate(mCreateLivePage);
            mCreateLivePage.OpenWebBrowser();
            // Clears the live flag the same way, after navigation and opening the browser.
            DataManager.GetInstance().HaveNewLive = false;
        }

        private void MyScheduleBtn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().ConfPageLabel = ConfPageRoute.ConfMySchedulePage;
            reset_status();
            MyScheduleBtn.Visibility = Visibility.Collapsed;
            MyScheduleOnBtn.Visibility = Visibility.Visible;
            pageObj = mMySchedulePage;
            PageFrame.NavigationService.Navigate(mMySchedulePage);
            mMySchedulePage.OpenWebBrowser();
            // Clears the schedule flag the same way, after navigation and opening the browser.
            DataManager.GetInstance().HaveNewSchedule = false;
        }
    }
}
