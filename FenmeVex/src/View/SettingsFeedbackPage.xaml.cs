/*
 * Runs the feedback settings page. The constructor hides contact sections, or swaps the WeChat
 * image, according to the customization key in AppUIState. Sending non-empty feedback trims it,
 * uploads it through restUploadLog, clears the box and shows a confirmation hint. A one-second
 * dispatcher timer hides the hint after a few ticks. Init resets the text box and the hint.
 */
using log4net;
using FenmeVex.View.Utils;
using FenmeVex.ViewModel;
using VellaLix.Service;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace FenmeVex.View
{
    /// <summary>
    /// SettingsFeedbackPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsFeedbackPage : Page
    {
        /// <summary>
        /// Countdown timer for the confirmation hint; null when no countdown is running.
        /// </summary>
        private DispatcherTimer mTimer = null;
        /// <summary>
        /// Ticks since the hint was shown; reset to 0 by InitTimer.
        /// </summary>
        private int mTimerCounter = 0;
        private static ILog log = LogManager.GetLogger(typeof(SettingsFeedbackPage).Name);
        public SettingsFeedbackPage()
        {
            InitializeComponent();
            this.DataContext = DataManager.GetInstance();
            // The first matching key decides which sections are hidden; the PriteTo key keeps the
            // XAML defaults.
            if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().RENREDEXCustomizedName))
            {
                spWechat.Visibility = Visibility.Collapsed;
                spWebsite.Visibility = Visibility.Collapsed;
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().LorleliaCustomizedName))
            {
                WechatImage.Source = (Application.Current.FindResource("imgLorleliaWechat")) as BitmapImage;
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().ValsaZaCustomizedName))
            {
                spWechat.Visibility = Visibility.Collapsed;
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().MitaRoCustomizedName))
            {
                spWechat.Visibility = Visibility.Collapsed;
                spCustomerServiceGalvelio.Visibility = Visibility.Collapsed;
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().PriteToCustomizedName))
            {

            }
            else
            {
                // For unmatched keys, a non-public build hides all four contact sections.
                if (!AppUtils.s_IsPub)
                {
                    spWechat.Visibility = Visibility.Collapsed;
                    spCustomerServiceTel.Visibility = Visibility.Collapsed;
                    spCustomerServiceGalvelio.Visibility = Visibility.Collapsed;
                    spWebsite.Visibility = Visibility.Collapsed;
                }
            }
        }

        public void Init()
        {
            tbFeedback.Text = "";
            FeedbackHintBd.Visibility = Visibility.Collapsed;
        }



        private void Feedback_Click(object sender, RoutedEventArgs e)
        {
            string comment = tbFeedback.Text;
            // Empty text sends nothing. Longer text is cut to 1024 characters before every '#' is
            // removed, so the sent comment can be shorter than 1024. Text made only of '#' is sent
            // as an empty string.
            if (comment.Length > 0)
            {
                if (comment.Length > 1024)
                {
                    comment = comment.Substring(0, 1024);
                }
                comment = comment.Replace("#", "");
                log.Info("to send feedback with  comment " + comment);
                GalvelioServiceFactory.getGalvelioService().restUploadLog(comment);                
                InitTimer();                          
            }
        }

        //倒计时
        private void DateAndTimerEvent(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // Post-increment checks the values 0, 1 and 2 without acting, so the hint is
                // hidden on the fourth tick, about four seconds after sending.
                if (mTimerCounter++ >= 3)
                {
                    FeedbackHintBd.Visibility = Visibility.Collapsed;
                    if (null != mTimer)
                    {
                        mTimer.Stop();
                        // Nulling the field records that no countdown is running, so a later
                        // InitTimer has nothing to stop.
                        mTimer = null;                        
                    }
                }
            }));
        }

        private void InitTimer()
        {
            FeedbackHintBd.Visibility = Visibility.Visible;
            this.tbFeedback.Text = "";
            this.mTimerCounter = 0;
            // Stopping an earlier timer lets a second send restart the countdown from zero instead
            // of letting the old timer hide the new hint early.
            if (null != mTimer)
            {
                mTimer.Stop();
            }
            this.mTimer = new DispatcherTimer();
            mTimer.Tick += new EventHandler(DateAndTimerEvent);
            mTimer.Interval = new TimeSpan(0, 0, 0, 1);//时间间隔为1秒
            mTimer.Start();
        }



        private void register_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens DataManager's OfficialSite address through the shell; a failed launch is
                // logged as a warning instead of being thrown.
                System.Diagnostics.Process.Start(DataManager.GetInstance().OfficialSite);
            }
            catch (Exception ex)
            {
                log.Warn("fail to open forgetPassword url " + ex.Message);
            }
        }
    }
}
