/*
 * Shows one of four tip panels for a conference quiz: start prompt, answered, results available,
 * or ended without an answer. Each SetVo overload and AnswerPublish collapses all panels, stores
 * its argument and reveals one panel; the button handlers later read the stored argument, so the
 * matching call must come before the click. A one-second DispatcherTimer counts mDuration down,
 * refreshes the deadline text and asks AppUIState to close the window when it reaches zero. The
 * start and check buttons close this tip and hand a URL built by makeUrl to the quiz window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VellaLix.Service;
using System.Windows.Controls;
using log4net;

using VellaLix.Service.Types;
using FenmeVex.ViewModel;




using log4net.Config;
using System.Windows.Threading;
using VellaLix.Module.RestAPI;
using UICommons;
using FenmeVex.View.Utils;

namespace FenmeVex.View.CallWindows
{
    /// <summary>
    /// QuizTipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class QuizTipWindow : Window
    {

        private ConfMgmtVoteSignature mConfMgmtVoteSignature;
        private ConfMgmtVoteSignatureUser mConfMgmtVoteSignatureUser;
        private ConfMgmtAnswerPublish mConfMgmtAnswerPublish;
        /// <summary>
        /// Ticks once per second on the UI thread, so MTimer_Tick can touch controls directly; only
        /// SetVo starts it, for a running quiz with a positive duration.
        /// </summary>
        private DispatcherTimer mTimer = new DispatcherTimer();
        /// <summary>
        /// Remaining seconds of the running quiz, decremented once per tick.
        /// </summary>
        private long mDuration = 0;
        private string mVoteEndTime;

        public QuizTipWindow()
        {
            InitializeComponent();
            mTimer.Interval = TimeSpan.FromSeconds(1);
            mTimer.Tick += MTimer_Tick;
            Closed += (s, e) => mTimer.Stop();
        }

        public void SetVo(ConfMgmtVoteSignature vo)
        {
            mConfMgmtVoteSignature = vo;
            grid_quiz_start_tip.Visibility = Visibility.Collapsed;
            grid_answer_success.Visibility = Visibility.Collapsed;
            grid_quiz_result_available.Visibility = Visibility.Collapsed;
            grid_quiz_end_tip.Visibility = Visibility.Collapsed;

            if(!vo.stop)
            {
                // A non-positive duration means no countdown: the deadline texts are blanked and
                // the timer is not started, so the window stays until a button closes it.
                if (vo.duration <= 0)
                {
                    deadline.Text = "";
                    txt1.Text = "";
                    dh.Text = "";
                    grid_quiz_start_tip.Visibility = Visibility.Visible;
                }
                else
                {
                    mDuration = vo.duration;
                    deadline.Text = UICommons.Utils.FormatPeroid(mDuration);

                    mTimer.Start();

                    grid_quiz_start_tip.Visibility = Visibility.Visible;
                }
            }
            else//question have ended ,but user not to answer
            {
                grid_quiz_end_tip.Visibility = Visibility.Visible;
                // The Unix epoch, created with unspecified kind, is treated as UTC by ToLocalTime,
                // so adding endUtcTime milliseconds gives the end moment in local time; 90000
                // would show the local epoch plus 1 minute 30 seconds.
                DateTime date = new DateTime(1970, 1, 1).ToLocalTime();
                string showTime;
                DateTime liveTime = date.AddMilliseconds(vo.endUtcTime);
                showTime = liveTime.ToString("yyyy/MM/dd HH:mm:ss");
                endtime.Text = showTime;
            }
        }

        public void SetVo(ConfMgmtVoteSignatureUser user)
        {
            mConfMgmtVoteSignatureUser = user;
            grid_quiz_start_tip.Visibility = Visibility.Collapsed;
            grid_answer_success.Visibility = Visibility.Collapsed;
            grid_quiz_result_available.Visibility = Visibility.Collapsed;
            grid_quiz_end_tip.Visibility = Visibility.Collapsed;

            grid_answer_success.Visibility = Visibility.Visible;
        }

        public void AnswerPublish(ConfMgmtAnswerPublish result)
        {
            mConfMgmtAnswerPublish = result;
            grid_quiz_start_tip.Visibility = Visibility.Collapsed;
            grid_answer_success.Visibility = Visibility.Collapsed;
            grid_quiz_result_available.Visibility = Visibility.Collapsed;
            grid_quiz_end_tip.Visibility = Visibility.Collapsed;

            grid_quiz_result_available.Visibility = Visibility.Visible;
        }

        private void MTimer_Tick(object sender, EventArgs e)
        {
            // Example: a duration of 3 shows 2 and then 1 on the first two ticks, and the third
            // tick reaches 0 and requests the close instead of updating the text.
            mDuration -= 1;


            if (mDuration == 0)
            {
                AppUIState.getIntance().CloseQuizTipWindow();
            }
            else
            {
                VoteEndTime = UICommons.Utils.FormatPeroid(mDuration);
                deadline.Text = VoteEndTime;
            }
        }

        public string VoteEndTime
        {
            get
            {
                return mVoteEndTime;
            }
            set
            {
                mVoteEndTime = value;
            }
        }

        private String makeUrl(String webViewUrl, string questionnaireId)
        {
            string deviceType = "5";
            DBAddressInfo info = GalvelioServiceFactory.getGalvelioService().dbGetServerAddress();
            // Produces the base URL followed by questionnaireId, h (server address from the
            // service), uid and deviceId (the user id from the profile and from the login
            // response), sk (AppUIState.SecurityKey), deviceType and locale.
            return string.Format("{0}?questionnaireId={1}&h={2}&uid={3}&sk={4}&deviceId={5}&deviceType={6}&locale={7}",
                webViewUrl,
                questionnaireId,
                info.mServerAddress, 
                AppUIState.getIntance().UserProfile.id.ToString(), 
                AppUIState.getIntance().SecurityKey,
                AppUIState.getIntance().mLoginResponse.userProfile.id,
                deviceType,
                AppUtils.sH5Locale);
        }

        //拖动窗口
        private void TitleBar_MouseMove(object sender, MouseEventArgs args)
        {
            if (args.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        //问卷开始
        private void btn_Start_Click(object sender, RoutedEventArgs e)
        {
            // Requires SetVo(ConfMgmtVoteSignature) to have run, since the URL is built from the
            // stored signature; the URL is set on AppUIState's QuizWindow after OpenQuizWindow.
            AppUIState.getIntance().CloseQuizTipWindow();
            AppUIState.getIntance().OpenQuizWindow();
            AppUIState.getIntance().QuizWindow.SetContentUrl(makeUrl(mConfMgmtVoteSignature.webViewUrl, mConfMgmtVoteSignature.questionnaireId));
        }

        //窗口关闭
        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().CloseQuizTipWindow();
        }

        //查看提交
        private void btn_Check_Click(object sender, RoutedEventArgs e)
        {
            // Reads the stored ConfMgmtAnswerPublish, so AnswerPublish must have run before this
            // handler.
            AppUIState.getIntance().CloseQuizTipWindow();
            AppUIState.getIntance().OpenQuizWindow();
            AppUIState.getIntance().QuizWindow.SetContentUrl(makeUrl(mConfMgmtAnswerPublish.webViewUrl, mConfMgmtAnswerPublish.questionnaireId));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (mConfMgmtVoteSignature != null || mConfMgmtVoteSignatureUser != null || mConfMgmtAnswerPublish != null) return; // SetVo/AnswerPublish already chose the grid
            // Reached only when no setter ran before loading; all four panels are then left
            // hidden.
            grid_quiz_start_tip.Visibility = Visibility.Collapsed;
            grid_answer_success.Visibility = Visibility.Collapsed;
            grid_quiz_result_available.Visibility = Visibility.Collapsed;
            grid_quiz_end_tip.Visibility = Visibility.Collapsed;
        }
    }
}
