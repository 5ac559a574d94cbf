/*
 * Shows a sign-in vote prompt whose panels follow the vote state: normal with an optional
 * countdown, ended, success or repeat. SetVo stores the signature and picks the panel.
 * Button_Click submits a sign request through the service using the stored questionnaire id, and
 * CallBackForVoteSuccess switches panels according to the returned status. A one-second
 * DispatcherTimer counts mDuration down and asks AppUIState to close the window once it reaches
 * zero or below; closing the window stops the timer.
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
using System.ComponentModel;
using VellaLix.Module.RestAPI;
using UICommons;

namespace FenmeVex.View.CallWindows
{
    /// <summary>
    /// RegistrationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RegistrationWindow : Window,INotifyPropertyChanged
    {
        private ConfMgmtVoteSignature mConfMgmtVoteSignature;
        private DispatcherTimer mTimer = new DispatcherTimer();
        private long mDuration = 0;
        private string mVoteEndTime;
        /// <summary>
        /// Set true on a SUCCESS response and false on VOTE_REPEAT; other responses leave it
        /// unchanged.
        /// </summary>
        private bool mVoteSuccess = false;//在线输入点击后，投票是否成功

        public RegistrationWindow()
        {
            InitializeComponent();
            mTimer.Interval = TimeSpan.FromSeconds(1);
            mTimer.Tick += MTimer_Tick;
            Closed += (s, e) => mTimer.Stop();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void SetVo(ConfMgmtVoteSignature vo)
        {
            mConfMgmtVoteSignature = vo;
            grid_vote_normal.Visibility = Visibility.Collapsed;
            grid_vote_success.Visibility = Visibility.Collapsed;
            grid_vote_end.Visibility = Visibility.Collapsed;
            if(!vo.stop)
            {
                grid_vote_normal.Visibility = Visibility.Visible;
                if (vo.duration <= 0)
                {
                    txt1.Text = "";
                    txt2.Text = "";
                    deadline.Text = "";
                }
                else
                {
                    // The deadline text is not written here, so it first appears on the first tick
                    // one second later; a duration of 1 closes the window on that first tick
                    // without ever showing it.
                    mDuration = vo.duration;

                    mTimer.Start();
                }
            }
            else//投票已经结束，但投票人还没投票
            {
                grid_vote_normal.Visibility = Visibility.Collapsed;
                //抬头
                grid_vote_end.Visibility = Visibility.Visible;
                // Shows the current local time at the moment SetVo runs, not a time taken from the
                // signature.
                DateTime now = new DateTime();
                now = DateTime.Now;
                string  time = now.ToString("HH:mm:ss");
                endtime.Text = time;
            }
        }

        public void CallBackForVoteSuccess(SignResponse rlt)
        {
            // A null response, or any status other than SUCCESS or VOTE_REPEAT, leaves every panel
            // as it was.
            if (rlt != null && rlt.status.Equals("SUCCESS"))
            {
                grid_vote_repeat.Visibility = Visibility.Collapsed;
                grid_vote_normal.Visibility = Visibility.Collapsed;
                grid_vote_end.Visibility = Visibility.Collapsed;
                grid_vote_success.Visibility = Visibility.Visible;
                mVoteSuccess = true;
            }
            else if(rlt != null && rlt.status.Equals("VOTE_REPEAT"))
            {
                grid_vote_repeat.Visibility = Visibility.Visible;
                grid_vote_normal.Visibility = Visibility.Collapsed;
                grid_vote_end.Visibility = Visibility.Collapsed;
                grid_vote_success.Visibility = Visibility.Collapsed;
                mVoteSuccess = false;
            }
        }

        private void MTimer_Tick(object sender, EventArgs e)
        {
            mDuration -= 1;


            // Example: a duration of 2 shows the formatted 1 on the first tick and closes the
            // window on the second.
            if (mDuration <= 0)
            {
                AppUIState.getIntance().CloseRegistrationWindow();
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

        //拖动窗口
        private void TitleBar_MouseMove(object sender, MouseEventArgs args)
        {
            if (args.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SignVo vo = new SignVo();
            // Requires SetVo to have run first; the request carries the stored questionnaire id,
            // the logged-in user's id as deviceId and a fixed deviceType.
            vo.questionnaireId = mConfMgmtVoteSignature.questionnaireId;
            vo.deviceId = AppUIState.getIntance().mLoginResponse.userProfile.id + "";
            vo.deviceType = "5";
            GalvelioServiceFactory.getGalvelioService().restSoftSign(vo);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().CloseRegistrationWindow();
        }
    }
}
