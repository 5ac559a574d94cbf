/*
 * Implements a topmost window holding a manager bar that slides down into view while the pointer
 * is over it and slides back up about ten seconds after it was last hovered. A 100 ms
 * System.Timers.Timer drives this, running each tick on the UI thread through Dispatcher.Invoke.
 * The annotation button either calls SwithToolbar on a visible annotation window or starts
 * annotation. Closing the window stops the timer and asks AppUIState to resume, close the
 * annotation window and stop annotation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Timers;

namespace FenmeVex.View
{
    /// <summary>
    /// 모바일 주석기능 구현
    /// </summary>
    public partial class ContentRecvAnnotationMenu : Window
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ContentRecvAnnotationMenu).Name);

        /// <summary>
        /// Elapsed fires on a worker thread, which is why the handler goes through
        /// Dispatcher.Invoke to touch ManagerBar.
        /// </summary>
        private System.Timers.Timer managerBarTimer;
        /// <summary>
        /// Counts ticks since the bar was last hovered while fully shown; 100 ticks is about 10
        /// seconds at the 100 ms interval.
        /// </summary>
        private uint managerBarTimerCnt = 0;
        private bool managerBarMouseIn = false;

        public ContentRecvAnnotationMenu()
        {
            InitializeComponent();
            this.Topmost = true;
            this.managerBarTimer = new System.Timers.Timer();
            this.startManagerBarTimer();
        }

        /// <summary>
        /// 화면 타이머 시작
        /// </summary>
        private void startManagerBarTimer()
        {
            managerBarTimer.Elapsed += new ElapsedEventHandler(OnManagerBarEvent);
            managerBarTimer.Interval = 100;
            managerBarTimer.AutoReset = true;
            managerBarTimer.Enabled = true;
            managerBarTimer.Start();
        }

        /// <summary>
        /// 관리바 타이머 이벤트 처리
        /// </summary>
        /// <param name="source">타이머</param>
        /// <param name="e">타이머 이벤트 파라메터</param>
        private void OnManagerBarEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke((Action)(() =>
                    {
                        if (this.managerBarMouseIn)
                        {
                            Thickness topMargin = this.ManagerBar.Margin;
                            // Slides in by 28 per tick while the top margin is negative, then
                            // snaps to 10 and resets the counter. For example, from -56 the margin
                            // goes to -28, then to 0, which snaps to 10, taking two ticks.
                            if (topMargin.Top < 0)
                            {
                                topMargin.Top += 28;
                                if (topMargin.Top >= 0)
                                {
                                    topMargin.Top = 10;
                                    this.managerBarTimerCnt = 0;
                                }
                                this.ManagerBar.Margin = topMargin;
                            }
                            else
                            {
                                // While the pointer stays over a fully shown bar the counter is
                                // reset every tick, so the hide step never starts.
                                this.managerBarTimerCnt = 0;
                            }
                        }

                        // Slides out by 14 per tick, clamped at -56. From 10 it goes -4, -18, -32,
                        // -46, -60→-56, taking five ticks.
                        if(this.managerBarTimerCnt >= 100)
                        {
                            Thickness topMargin = this.ManagerBar.Margin;
                            if (topMargin.Top > -56)
                            {
                                topMargin.Top -= 14;
                                if (topMargin.Top < -56)
                                {
                                    topMargin.Top = -56;
                                }
                                this.ManagerBar.Margin = topMargin;
                            }
                            else
                            {
                                // Once fully hidden, it returns before the increment, so the
                                // counter stops growing until the next hover.
                                return;
                            }
                        }
                        
                        this.managerBarTimerCnt++;
                    }//Dispatcher.Invoke()
                ));
            }
            catch (Exception ex)
            {
                // Exceptions from the tick are logged with their message and stack trace and not
                // rethrown.
                ContentRecvAnnotationMenu.log.Error(ex.Message);
                ContentRecvAnnotationMenu.log.Error(ex.StackTrace);
            }
        }
        private void ManagerBar_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.managerBarMouseIn = true;
        }

        private void ManagerBar_MouseLeave(object sender, RoutedEventArgs e)
        {
            this.managerBarMouseIn = false;
        }

        /// <summary>
        /// 주석기능 버튼 클릭 처리
        /// </summary>
        /// <param name="sender">전송자</param>
        /// <param name="e">routed events 파라메터</param>
        private void BtnAnnotationBoard_Click(object sender, RoutedEventArgs e)
        {
            log.Info("BtnAnnotationBoard_Click");
            if (AppUIState.getIntance().AnnotationWindow.Visibility == Visibility.Visible)
            {
                AppUIState.getIntance().AnnotationWindow.SwithToolbar();
            }
            else
            {
                AppUIState.getIntance().StartAnnotation();
            }
        }

        /// <summary>
        /// 주석기능 창 닫기 처리
        /// </summary>
        /// <param name="sender">전송자</param>
        /// <param name="e">파라메터</param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // The timer is stopped first so no further tick invokes on the closed window.
            managerBarTimer.Stop();
            AppUIState.getIntance().ParentWindowResume();
            AppUIState.getIntance().CloseAnnotationWindow();
            AppUIState.getIntance().StopAnnotation();
        }
    }
}
