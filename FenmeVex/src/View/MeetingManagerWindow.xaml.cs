/*
 * Shows a resizable window that hosts a WebBrowserOverlay for a meeting-control web page.
 * OpenMeetingMgrWebBrowser records whether the user hosts the meeting. It then has
 * GetMeetingMgrUrl build the page address and the window title from AppUIState, loads the address
 * into the overlay when it is not empty, and shows the window. Key presses and navigations in the
 * overlay share the backCalled flag, so a Backspace press cancels the next navigation. The
 * title-bar buttons switch between normal and maximized states and swap the maximize button's
 * images to match, while closing is handed to AppUIState.CloseMeetingManagerWindow.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using FenmeVex.View.Utils;
using log4net;
using UICommons;
using System.Windows.Media.Imaging;
using System.Web;

namespace FenmeVex.View
{
    /// <summary>
    /// MeetingManagerWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MeetingManagerWindow : Window
    {
        ILog log = log4net.LogManager.GetLogger("MeetingManagerWindow");
        private WebBrowserOverlay mWebBrowserOverlay = null;

        private WindowResizer mResizer;

        private string mMeetingRoomNumber = string.Empty;
        /// <summary>
        /// Stored by OpenMeetingMgrWebBrowser before GetMeetingMgrUrl runs; when true, the host
        /// branch is taken whatever IsMeeting says.
        /// </summary>
        private bool mIsHostMyMeeting;

        /// <summary>
        /// Set true only when SwitchWindowState is asked for full screen; the Maximized case reads
        /// it to avoid entering full screen twice.
        /// </summary>
        private bool bFullScreen = false;
        /// <summary>
        /// Set by a Backspace press in the overlay and cleared by any other key or by the
        /// navigation it cancels.
        /// </summary>
        private bool backCalled = false;

        public MeetingManagerWindow()
        {
            InitializeComponent();

            //DEV or PRD
            string env = "prd";
            // env is fixed to prd here, so the developer address box and its button are always
            // collapsed.
            if (env.Equals("prd"))
            {
                dev_tb.Visibility = Visibility.Collapsed;
                dev_btn.Visibility = Visibility.Collapsed;
            }

            mResizer = new WindowResizer(this);
            // The overlay is attached to the bdMeetinMgrInRecv border; the two handlers below work
            // as a pair to block Backspace navigation.
            mWebBrowserOverlay = new WebBrowserOverlay(bdMeetinMgrInRecv);
            mWebBrowserOverlay.DelegateNavigating +=
                (NavigatingCancelEventArgs e) => { 
                    // A navigation that follows a Backspace press is cancelled and the flag is
                    // reset, so only that one navigation is blocked.
                    if (backCalled)
                    {
                        e.Cancel = true;
                        backCalled = false;
                    }
                };

            mWebBrowserOverlay.PreviewKeyDown +=
                (object sender, KeyEventArgs e) =>
                {
                    if (e.Key == Key.Back)
                    {
                        backCalled = true;
                    }
                    else
                    {
                        backCalled = false;
                    }
                };
        }


        /// <summary>
        /// Hides Window.Show with new, so only calls made through a MeetingManagerWindow reference
        /// run it. Turning Topmost on and then off raises the window above others without keeping
        /// it pinned there.
        /// </summary>
        public new void Show()
        {

            Topmost = true;
            this.Focus();
            base.Show();
            Topmost = false;
        }

        public void OpenMeetingMgrWebBrowser(bool isLiveControl, bool isHostMyMeeting)
        {
            mIsHostMyMeeting = isHostMyMeeting;
            // Must come after mIsHostMyMeeting is stored, since GetMeetingMgrUrl reads it; the
            // call also sets MeetingTitle as a side effect.
            string url = GetMeetingMgrUrl(isLiveControl);
            log.Info(string.Format("MeetingMGR URL:\r\n {0}", url));
            // An empty URL leaves the overlay hidden, yet the window is still restored to Normal
            // and shown.
            if(url.Length != 0)
            {
                mWebBrowserOverlay.Url = url;
                mWebBrowserOverlay.Show();
            }

            this.WindowState = System.Windows.WindowState.Normal;
            this.Show();
        }

        public void CloseMeettingMgrWeb()
        {
            // Disposes the overlay's browser control before the overlay itself is closed.
            mWebBrowserOverlay._wb.Dispose();
            mWebBrowserOverlay.Close();
        }

        /// <summary>
        /// Returns a control-page template from AppUIState.Html5Urls with {0} replaced by a query
        /// fragment, or an empty string when the room number or the checked template is empty.
        /// Hosting my meeting, or owning a running meeting, uses meetingControlUrl; the other
        /// branches format participantControlUrl.
        /// </summary>
        private string GetMeetingMgrUrl(bool isLiveControl)
        {
            if (mIsHostMyMeeting)
            {
                if (AppUIState.getIntance().MeetingRoomNumber.Length != 0 && AppUIState.getIntance().Html5Urls.meetingControlUrl.Length != 0)
                {
                    Random random = new Random();
                    // Random.Next excludes its upper bound, so the number lies between 1000 and
                    // 9998.
                    int randomNumber = random.Next(1000, 9999);
                    string encodedRoomNumber = System.Web.HttpUtility.UrlEncode(AppUIState.getIntance().MeetingRoomNumber, System.Text.Encoding.GetEncoding("GB2312"));
                    // The room number is URL-encoded as GB2312, then the random number and the
                    // locale follow. Example: room 123, random 4821 and locale en give
                    // 123&4821&locale=en.
                    string optionMeetingID = encodedRoomNumber + "&" + randomNumber + "&locale=" + AppUtils.sH5Locale;

                    // A scheduled meeting appends its id and takes its URL-decoded title;
                    // otherwise the title is the display name with the number in brackets, for
                    // example Sales(123).
                    if( (AppUIState.getIntance().ScheduledMeeetingId != String.Empty)
                        && (AppUIState.getIntance().IsScheduledMeeetingControl == true))
                    {
                        optionMeetingID += "&scheduledMeetingId=";
                        optionMeetingID += AppUIState.getIntance().ScheduledMeeetingId;
                        MeetingTitle.Text = HttpUtility.UrlDecode(AppUIState.getIntance().ScheduledMeeetingTitle);
                    }
                    else
                    {
                        MeetingTitle.Text = AppUIState.getIntance().MeetingRoomDisplayName + "(" + AppUIState.getIntance().MeetingRoomNumber + ")";
                    }

                    // The live id is appended only for live control when one is set, giving for
                    // example 123&4821&locale=en&liveId=77.
                    if (isLiveControl && AppUIState.getIntance().GalvelioLiveId != String.Empty)
                        optionMeetingID = optionMeetingID + "&liveId=" + AppUIState.getIntance().GalvelioLiveId;

                    // The template must contain {0}, which receives the fragment built above.
                    return string.Format(AppUIState.getIntance().Html5Urls.meetingControlUrl, optionMeetingID);
                }
                else
                {
                    return String.Empty;
                }
            }
            else
            {
                log.Info("MeettingMGR isMeeting :" + AppUIState.getIntance().IsMeeting.ToString());
                // Not hosting my meeting: the page depends on whether a meeting is running and
                // whether this user owns it.
                if (AppUIState.getIntance().IsMeeting)
                {
                    log.Info("MeetingMGR isOwner :" + AppUIState.getIntance().IsMeetingOwner.ToString());
                    if (AppUIState.getIntance().IsMeetingOwner) // Host
                    {
                        // Owner of a running meeting: the fragment is built as in the host branch
                        // and formatted into meetingControlUrl.
                        if (AppUIState.getIntance().MeetingRoomNumber.Length != 0 && AppUIState.getIntance().Html5Urls.meetingControlUrl.Length != 0)
                        {
                            //login user is host. 
                            Random random = new Random();
                            int randomNumber = random.Next(1000, 9999);
                            string encodedRoomNumber = System.Web.HttpUtility.UrlEncode(AppUIState.getIntance().MeetingRoomNumber, System.Text.Encoding.GetEncoding("GB2312"));
                            string optionMeetingID = encodedRoomNumber + "&" + randomNumber + "&locale=" + AppUtils.sH5Locale;

                            if ((AppUIState.getIntance().ScheduledMeeetingId != String.Empty)
                                && (AppUIState.getIntance().IsScheduledMeeetingControl == true))
                            {
                                optionMeetingID += "&scheduledMeetingId=";
                                optionMeetingID += AppUIState.getIntance().ScheduledMeeetingId;
                                MeetingTitle.Text = HttpUtility.UrlDecode(AppUIState.getIntance().ScheduledMeeetingTitle);
                            }
                            else
                            {
                                MeetingTitle.Text = AppUIState.getIntance().MeetingRoomDisplayName + "(" + AppUIState.getIntance().MeetingRoomNumber + ")";
                            }

                            if (isLiveControl && AppUIState.getIntance().GalvelioLiveId != String.Empty)
                                optionMeetingID = optionMeetingID + "&liveId=" + AppUIState.getIntance().GalvelioLiveId;

                            return string.Format(AppUIState.getIntance().Html5Urls.meetingControlUrl, optionMeetingID);
                        }
                        else
                        {
                            return String.Empty;
                        }
                    }
                    else // Participant
                    {
                        // Participant: the fragment is the same, but both the emptiness check and
                        // the template use participantControlUrl.
                        if (AppUIState.getIntance().MeetingRoomNumber.Length != 0 && AppUIState.getIntance().Html5Urls.participantControlUrl.Length != 0)
                        {
                            // login user is participant
                            Random random = new Random();
                            int randomNumber = random.Next(1000, 9999);
                            string encodedRoomNumber = System.Web.HttpUtility.UrlEncode(AppUIState.getIntance().MeetingRoomNumber, System.Text.Encoding.GetEncoding("GB2312"));
                            string optionMeetingID = encodedRoomNumber + "&" + randomNumber + "&locale=" + AppUtils.sH5Locale;

                            if ((AppUIState.getIntance().ScheduledMeeetingId != String.Empty)
                                && (AppUIState.getIntance().IsScheduledMeeetingControl == true))
                            {
                                optionMeetingID += "&scheduledMeetingId=";
                                optionMeetingID += AppUIState.getIntance().ScheduledMeeetingId;
                                MeetingTitle.Text = HttpUtility.UrlDecode(AppUIState.getIntance().ScheduledMeeetingTitle);
                            }
                            else
                            {
                                MeetingTitle.Text = AppUIState.getIntance().MeetingRoomDisplayName + "(" + AppUIState.getIntance().MeetingRoomNumber + ")";
                            }

                            if (isLiveControl && AppUIState.getIntance().GalvelioLiveId != String.Empty)
                                optionMeetingID = optionMeetingID + "&liveId=" + AppUIState.getIntance().GalvelioLiveId;

                            return string.Format(AppUIState.getIntance().Html5Urls.participantControlUrl, optionMeetingID);
                        }
                        else
                        {
                            return String.Empty;
                        }
                    }
                }
                else
                {
                    // No running meeting: the fragment is built the same way and formatted into
                    // participantControlUrl.
                    if (AppUIState.getIntance().MeetingRoomNumber.Length != 0 && AppUIState.getIntance().Html5Urls.meetingControlUrl.Length != 0)
                    {
                        Random random = new Random();
                        int randomNumber = random.Next(1000, 9999);
                        string encodedRoomNumber = System.Web.HttpUtility.UrlEncode(AppUIState.getIntance().MeetingRoomNumber, System.Text.Encoding.GetEncoding("GB2312"));
                        string optionMeetingID = encodedRoomNumber + "&" + randomNumber + "&locale=" + AppUtils.sH5Locale;


                        if ((AppUIState.getIntance().ScheduledMeeetingId != String.Empty)
                            && (AppUIState.getIntance().IsScheduledMeeetingControl == true))
                        {
                            optionMeetingID += "&scheduledMeetingId=";
                            optionMeetingID += AppUIState.getIntance().ScheduledMeeetingId;
                            MeetingTitle.Text = HttpUtility.UrlDecode(AppUIState.getIntance().ScheduledMeeetingTitle);
                        }
                        else
                        {
                            MeetingTitle.Text = AppUIState.getIntance().MeetingRoomDisplayName + "(" + AppUIState.getIntance().MeetingRoomNumber + ")";
                        }

                        if (isLiveControl && AppUIState.getIntance().GalvelioLiveId != String.Empty)
                            optionMeetingID = optionMeetingID + "&liveId=" + AppUIState.getIntance().GalvelioLiveId;

                        return string.Format(AppUIState.getIntance().Html5Urls.participantControlUrl, optionMeetingID);
                    }
                    else
                    {
                        return String.Empty;
                    }
                }
            }
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnMainMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void BtnMainMaximize_Click(object sender, RoutedEventArgs e)
        {
            SwitchWindowState(false);

        }
        /// <summary>
        /// Calls Window_Closed directly rather than Close, so closing is left to
        /// AppUIState.CloseMeetingManagerWindow, the same call made when the Closed event fires.
        /// </summary>
        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            Window_Closed(sender, e);
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            AppUIState.getIntance().CloseMeetingManagerWindow();
        }

        /// <summary>
        /// Normal goes to maximized, or to full screen when asked. Maximized goes to full screen
        /// only if that is asked for and not already on; otherwise it returns to Normal. Minimized
        /// matches no case, so nothing changes. The maximize button passes false, so it toggles
        /// between Normal and Maximized.
        /// </summary>
        private void SwitchWindowState(bool fullScreen)
        {
            switch (WindowState)
            {
                case WindowState.Normal:
                    // Recorded before switching so that a later call in the Maximized state knows
                    // whether full screen is already on.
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

                case WindowState.Maximized:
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

        // when popup window is maximize, button style change. this method handle that.
        private void switch2MaxState()
        {
            WindowState = WindowState.Normal;
            WindowState = WindowState.Maximized; // when popup window is maximize, this leave WindowState is full screen.
            // The normal, hover and pressed images of the maximize button switch to the restore
            // artwork.
            changeButtonImageSource(BtnMainMax, "imageMaxNormal", "imgRestoreNormal");
            changeButtonImageSource(BtnMainMax, "imageMaxOver", "imgRestoreOver");
            changeButtonImageSource(BtnMainMax, "imageMaxClick", "imgRestoreClick");
        }

        /// <summary>
        /// Takes the same state steps as switch2MaxState but leaves the button images unchanged.
        /// </summary>
        private void switch2FullScreenState()
        {
            WindowState = WindowState.Normal;
            WindowState = WindowState.Maximized; // when change maximized to normalizes, this code is needed.
        }

        // when restore, button style change. this method handle that.
        private void switch2NormalState()
        {
            WindowState = WindowState.Normal;
            // The three button images switch back to the maximize artwork.
            changeButtonImageSource(BtnMainMax, "imageMaxNormal", "imgMaxNormal");
            changeButtonImageSource(BtnMainMax, "imageMaxOver", "imgMaxOver");
            changeButtonImageSource(BtnMainMax, "imageMaxClick", "imgMaxClick");
        }

        /// <summary>
        /// Looks up the named Image inside the button's control template and, when found, replaces
        /// its Source with the application resource sourceName. A missing Image is ignored.
        /// FindResource throws when the key is absent, and the cast fails if the resource is not a
        /// BitmapImage.
        /// </summary>
        private void changeButtonImageSource(System.Windows.Controls.Button button, string imageName, string sourceName)
        {
            System.Windows.Controls.Image image = button.Template.FindName(imageName, button) as System.Windows.Controls.Image;
            if (image != null)
            {
                image.Source = (BitmapImage)System.Windows.Application.Current.FindResource(sourceName);
            }
        }

        /// <summary>
        /// Resizing, cursor changes and dragging are passed to the WindowResizer created in the
        /// constructor.
        /// </summary>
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

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // On a work area less than 750 units high, the window is moved to the top edge so that
            // more of it fits.
            if (System.Windows.SystemParameters.WorkArea.Height < 750)
            {
                this.Top = 0;
            }
        }

        private void dev_btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loads the address typed into dev_tb, sending the additional headers from
                // HttpRequest; any failure is logged rather than thrown.
                mWebBrowserOverlay._wb.Navigate(dev_tb.Text.Trim(), "", null, VellaLix.Utils.http.HttpRequest.GetAdditionalHeaders());
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
    }
}
