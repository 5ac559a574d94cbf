/*
 * Shows a reminder for the meeting held in AppUIState.ScheduledEvent, first as a compact summary
 * and, on request, as an embedded HTML5 detail page. Reset must run first, since it builds the
 * browser overlay that the detail view, the navigation hook and Window_Closed all use. Links from
 * the page with the torrera scheme are intercepted and turned into calls through AppUIState, while
 * the summary's join button calls the event's conference number directly. Closing tears down the
 * overlay and clears the reference AppUIState holds to this window.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using WinXYSDK;
using VellaLix.Module.RestAPI;
using log4net;

using FenmeVex.ViewModel;
using System.Windows.Interop;
using FenmeVex.View.Common;
using FenmeVex.View.Utils;

namespace FenmeVex.View
{
    /// <summary>
    /// ScheduledMeetingReminderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ScheduledMeetingReminderWindow : Window
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(ScheduledMeetingReminderWindow).Name);

        /// <summary>
        /// Created in Reset and disposed in Window_Closed, so it is null until Reset runs.
        /// </summary>
        private WebBrowserOverlay mWebBrowserOverlay = null;
        private bool mIsOnScreenBottomRight = false;
        /// <summary>
        /// Snapshot of the shared event taken in Reset; its id selects the detail page.
        /// </summary>
        private ScheduledEvent mScheduleEvent = new ScheduledEvent();
        
        public ScheduledMeetingReminderWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the summary from the shared event and hooks the overlay's navigation callback; the
        /// overlay starts hidden and the summary grid visible.
        /// </summary>
        public void Reset(bool IsOnScreenBottomRight)
        {
            mIsOnScreenBottomRight = IsOnScreenBottomRight;
            mWebBrowserOverlay = new WebBrowserOverlay(bdWebBrower);
            mWebBrowserOverlay.DelegateNavigating += new WebBrowserOverlay.delegateBtnClicked(this.WebBrowser_Navigating);
            bdWebBrower.Visibility = System.Windows.Visibility.Hidden;
            gridReminder.Visibility = System.Windows.Visibility.Visible;

            mScheduleEvent = AppUIState.getIntance().ScheduledEvent;
            DateTime startTime = ConvertIntDateTime(mScheduleEvent.startTime);
            DateTime endTime = ConvertIntDateTime(mScheduleEvent.endTime);
            // Each time uses the culture's short time pattern 't', giving for example 09:00 -
            // 10:30.
            string strDate = startTime.GetDateTimeFormats('t')[0].ToString() + " - " + endTime.GetDateTimeFormats('t')[0].ToString();
            tbConferenceTime.Text = strDate;
            tbConferenceTitle.Text = mScheduleEvent.title;
            tbConferenceOwner.Text = mScheduleEvent.ownerName;

            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            //Show ScheduleMeetingReminderWindow in right bottom side
            if (IsOnScreenBottomRight)
            {
                // With a 1920 by 1040 work area this puts the window's top-left corner at 1520,
                // 820.
                Double w = System.Windows.SystemParameters.WorkArea.Width;
                Double h = System.Windows.SystemParameters.WorkArea.Height;
                this.Left = w - 400;
                this.Top = h - 220;
            }
        }

        /// <summary>
        /// Opens the detail page as if the button were clicked; the null sender and arguments are
        /// never read.
        /// </summary>
        public void NotifyToClickDetailButton()
        {
            Detail_Button_Click(null, null);
        }

        /// <summary>
        /// Treats the value as milliseconds since the Unix epoch in UTC and converts to local time,
        /// so 3,600,000 is one hour past the epoch shifted by the local offset.
        /// </summary>
        private DateTime ConvertIntDateTime(double d)
        {
            DateTime time = DateTime.MinValue;
            time = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(d).ToLocalTime();
            return time;
        }


        /// <summary>
        /// Acts only on torrera links, and each recognised host cancels the navigation so the
        /// browser never tries to load the custom URL.
        /// </summary>
        void WebBrowser_Navigating(NavigatingCancelEventArgs e)
        {
            if (e.Uri != null && e.Uri.Scheme != null && e.Uri.Scheme.Equals("torrera"))
            {
                if (e.Uri.Host.Equals("hostmeeting"))
                {
                    e.Cancel = true;
                    String strHostCode = StringHandle.AnalysisCommon(e.Uri.Query, "number=");
                    String strMeetingId = StringHandle.AnalysisCommon(e.Uri.Query, "scheduledMeetingId=");
                    String strMeetingTitle = StringHandle.AnalysisCommon(e.Uri.Query, "title=");
                    // A call is placed only when both the number and the meeting id are non-empty;
                    // the title is optional, and unlike the call branch the window stays open
                    // afterwards.
                    if (strHostCode != null && strHostCode != string.Empty && strMeetingId != null && strMeetingId != string.Empty)
                    {
                        AppUIState.getIntance().IsScheduledMeeetingControl = true;
                        AppUIState.getIntance().ScheduledMeeetingId = strMeetingId;
                        AppUIState.getIntance().ScheduledMeeetingTitle = strMeetingTitle;
                        AppUIState.getIntance().CallType = UIDialType.MeetingMgr;
                        AppUIState.getIntance().CallSessionMode = UICallSessionMode.CallOnly;
                        AppUIState.getIntance().mAnonymousCall = false;
                        AppUIState.getIntance().PrepareToMakeCall(strHostCode, false, true);
                    }
                }
                else if (e.Uri.Host.Equals("call"))
                {
                    e.Cancel = true;
                    String strAttendeeCode = StringHandle.AnalysisCommon(e.Uri.Query, "number=");
                    String strMeetingId = StringHandle.AnalysisCommon(e.Uri.Query, "scheduledMeetingId=");
                    // The password is stored on the shared event even when the number or id check
                    // below fails.
                    AppUIState.getIntance().ScheduledEvent.password = StringHandle.AnalysisCommon(e.Uri.Query, "password=");
                    if (strAttendeeCode != null && strAttendeeCode != string.Empty && strMeetingId != null && strMeetingId != string.Empty)
                    {
                        AppUIState.getIntance().IsScheduledMeeetingControl = true;
                        AppUIState.getIntance().ScheduledMeeetingId = strMeetingId;                     
						AppUIState.getIntance().CallType = UIDialType.AudioVideo;
						AppUIState.getIntance().CallSessionMode = UICallSessionMode.CallOnly;
                        AppUIState.getIntance().mAnonymousCall = false;
                                              
                        AppUIState.getIntance().PrepareToMakeCall(strAttendeeCode, false, true);

                        // Only a join request that passed the check closes the reminder.
                        this.Close();
                    }
                }
                else if (e.Uri.Host.Equals("log"))
                {
                    // Log links let the page write its query string into the client log.
                    e.Cancel = true;
                    if (e.Uri.Query != null)
                    {
                        log.Info(e.Uri.Query);
                    }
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

        private void Window_Closed(object sender, EventArgs e)
        {
            // The main window's shadow is reset only when the client is neither in a content-only
            // nor a video-call state.
            if (AppUIState.getIntance().ClientWindowStat != ClientWindowState.InContentOnly &&
                AppUIState.getIntance().ClientWindowStat != ClientWindowState.InVideoCall)
            {
                AppUIState.getIntance().SetMainWindowShadow(1.0);
            }

            CloseWebBrower();
            AppUIState.getIntance().mScheduledMeetingReminderWindow = null;
        }

        /// <summary>
        /// Swaps the summary for the browser, enlarges the window to 480 by 400 and loads the
        /// detail page; at the bottom right the anchor moves to 500 and 420 from the work area
        /// edges so the larger window fits.
        /// </summary>
        private void Detail_Button_Click(object sender, RoutedEventArgs e)
        {
            bdWebBrower.Visibility = System.Windows.Visibility.Visible;
            gridReminder.Visibility = System.Windows.Visibility.Hidden;

            if (mIsOnScreenBottomRight)
            {
                //Show ScheduleMeetingReminderWindow in right bottom side
                Double w = System.Windows.SystemParameters.WorkArea.Width;
                Double h = System.Windows.SystemParameters.WorkArea.Height;
                this.Left = w - 500;
                this.Top = h - 420;
            }
            this.Height = 400;
            this.Width = 480;

            OpenWebBrower();
        }

        /// <summary>
        /// Joins with the shared event's conference number and id rather than the snapshot from
        /// Reset, then closes whether or not a call was requested.
        /// </summary>
        private void Incall_Button_Click(object sender, RoutedEventArgs e)
        {
            string conferenceNumber = AppUIState.getIntance().ScheduledEvent.conferenceNumber;
            string scheduledMeetingId = AppUIState.getIntance().ScheduledEvent.id;
            if (conferenceNumber != null && conferenceNumber != string.Empty && scheduledMeetingId != null && scheduledMeetingId != string.Empty)
            {
                AppUIState.getIntance().IsScheduledMeeetingControl = true;
                AppUIState.getIntance().ScheduledMeeetingId = scheduledMeetingId;
                AppUIState.getIntance().CallType = UIDialType.AudioVideo;
                AppUIState.getIntance().CallSessionMode = UICallSessionMode.CallOnly;
                AppUIState.getIntance().mAnonymousCall = false;
                AppUIState.getIntance().PrepareToMakeCall(conferenceNumber, false, true);
            }
            this.Close();
        }
       
        private void BtnMainClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Shows the overlay only when a detail URL is configured; otherwise the browser area stays
        /// empty.
        /// </summary>
        public void OpenWebBrower()
        {
            string strUrl = GetWebBrowerUrl();
            if (strUrl.Length != 0)
            {
                mWebBrowserOverlay.Url = strUrl;
                mWebBrowserOverlay.Show();
            }
        }

        /// <summary>
        /// Disposes the inner browser before closing the overlay, and depends on Reset having
        /// created the overlay.
        /// </summary>
        public void CloseWebBrower()
        {
            mWebBrowserOverlay._wb.Dispose();
            mWebBrowserOverlay.Close();
        }

        private string GetWebBrowerUrl()
        {
            if (AppUIState.getIntance().Html5Urls.pcMeetingDetailUrl.Length != 0)
            {
                // Random.Next(1000, 9999) yields 1000 to 9998, giving each load a different query
                // string.
                Random rd = new Random();
                int i = rd.Next(1000, 9999);
                // Builds for example ?random=4821&locale=en&id=abc; the configured URL is a format
                // string whose {0} receives this whole query.
                String strParam = "?" + "random=" + i + "&locale=" + AppUtils.sH5Locale +"&id=" + mScheduleEvent.id;

                return string.Format(AppUIState.getIntance().Html5Urls.pcMeetingDetailUrl, strParam);
            }
            else
            {
                return string.Empty;
            }            
        }
    } 
}
