/*
 * Window for a content-only meeting. It shows received content, a toolbar, an in-call timer, the
 * people count, a screen picker for sharing and a password box. It binds to the shared
 * ContentRecvVM from the locator and registers itself on it, so the view model and outside callers
 * drive it through its public methods. SetContentVideoResource swaps the content video,
 * dealWithScreenList opens the screen picker, and the sharing methods set view-model flags. The
 * timer runs only after StartTimer is called and is stopped when the window closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using FenmeVex.Locator;
using FenmeVex.ViewModel;
using VellaLix.Service;
using WinXYSDK;

namespace FenmeVex.View
{
    /// <summary>
    /// 纯辅流(内容only)会议窗口：显示收到的内容
    /// </summary>
    public partial class ContentOnlyWindow : Window
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ContentOnlyWindow).Name);

        private ContentOnlyViewModel mViewModel;
        private DispatcherTimer mIncallTimer;
        /// <summary>
        /// Reset on every StartTimer call, so the elapsed time counts from the latest start.
        /// </summary>
        private DateTime mStartTime;

        public ContentOnlyWindow()
        {
            InitializeComponent();
            mViewModel = ViewModelLocator.Instance.ContentRecvVM;
            mViewModel.Window = this;
            DataContext = mViewModel;
            // The window starts in the not-sharing state, so the share button is visible.
            UpdateShareButtonState(false);
        }

        /// <summary>
        /// The toolbar is collapsed only when asked; ShowToolBar makes it visible again later.
        /// </summary>
        public void Show(bool isHideToolBar)
        {
            if (isHideToolBar)
            {
                toolBar.Visibility = Visibility.Collapsed;
            }
            Show();
        }

        public void ShowToolBar()
        {
            toolBar.Visibility = Visibility.Visible;
        }

        public void StartTimer()
        {
            // The timer is created once and reused afterward, so its Tick handler is attached only
            // once.
            if (mIncallTimer == null)
            {
                mIncallTimer = new DispatcherTimer();
                mIncallTimer.Interval = TimeSpan.FromSeconds(1);
                mIncallTimer.Tick += new EventHandler(mIncallTimer_Tick);
            }
            mStartTime = DateTime.Now;
            mIncallTimer.Start();
        }

        private void mIncallTimer_Tick(object sender, EventArgs e)
        {
            // The hh part holds only the hours within a day: 1 h 2 min 3 s shows 01:02:03, and
            // whole days are not shown.
            tbTimer.Text = (DateTime.Now - mStartTime).ToString(@"hh\:mm\:ss");
        }

        public void SetContentVideoResource(SDKLayoutInfoManaged layoutInfo)
        {
            FrameworkElement videoElement = null;
            // An empty source ID leaves videoElement null, which clears the border. The child is
            // reassigned only when it differs.
            if (!string.IsNullOrEmpty(layoutInfo.dataSourceID))
            {
                videoElement = GalvelioServiceFactory.getGalvelioService().getVideoElement(layoutInfo.dataSourceID);
            }
            if (contentVideoBorder.Child != videoElement)
            {
                contentVideoBorder.Child = videoElement;
            }
        }

        public void OnRosterChanged(RosterInfoManaged rosterInfo)
        {
            // The count comes from DataManager; the roster argument is not read.
            tbPeopleNumber.Text = DataManager.GetInstance().MeetingPeopleNumber;
        }

        public void onConfMgmtStateChanged(ConfMgmtInfoManaged info)
        {
            mViewModel.onConfMgmtStateChanged(info);
        }

        public void UpdateShareButtonState(bool isSharing)
        {
            // The button is hidden while sharing and shown otherwise.
            mViewModel.ContentOnlyShareBtnVisible = isSharing ? Visibility.Collapsed : Visibility.Visible;
        }

        public void EnableSharingStatus()
        {
            // Not sharing goes with enabled, and DisableSharingStatus sets the opposite pair.
            mViewModel.mIsSharing = false;
            mViewModel.IsEnabled = true;
        }

        public void DisableSharingStatus()
        {
            mViewModel.mIsSharing = true;
            mViewModel.IsEnabled = false;
        }

        public void MinimizeWindow()
        {
            this.WindowState = WindowState.Minimized;
        }

        public void NormalWindow()
        {
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }
        }

        public void dealWithScreenList(ObservableCollection<ScreenInfo> screenList)
        {
            screenListBox.ItemsSource = screenList;
            // Resetting to -1 before opening lets a later pick of the same screen still raise
            // SelectionChanged.
            screenListBox.SelectedIndex = -1;
            SharingPupup.IsOpen = true;
        }

        private void screenListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A -1 index comes from the reset in dealWithScreenList, not from a user pick, so it
            // is ignored.
            if (screenListBox.SelectedIndex == -1)
            {
                return;
            }
            SharingPupup.IsOpen = false;
            mViewModel.shareContentExecute(screenListBox.SelectedIndex);
        }

        private void BtnPassword_Click(object sender, RoutedEventArgs e)
        {
            // The password is copied to the view model and the box is cleared before validation
            // runs.
            mViewModel.Password = passwordBox.Password;
            passwordBox.Clear();
            mViewModel.ValidatePassword.Execute(null);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window itself is passed as the command parameter.
            mViewModel.LoadedCommand.Execute(this);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            mViewModel.UnLoadedCommand.Execute(null);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The timer exists only if StartTimer was called.
            if (mIncallTimer != null)
            {
                mIncallTimer.Stop();
            }
            contentVideoBorder.Child = null;
        }

        private void BtnMainMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void BtnMainMax_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between maximized and normal.
            this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
