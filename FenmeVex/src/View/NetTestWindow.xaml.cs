/*
 * Code-behind for a window that runs a network bandwidth test and shows its progress and results,
 * all kept in the shared NetTestData singleton that also serves as the DataContext. On
 * construction it spins an image and starts the test through AppUIState, unless no test server is
 * configured, in which case it goes straight to the failure view. A one-second DispatcherTimer
 * turns elapsed seconds into a progress percentage until NetTestData reports the test as
 * completed. InitResult then fills the receive and send lists and the quality icons, or shows an
 * error message. Three grids (testing, failed, result) are switched so that one of them is visible
 * at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FenmeVex.ViewModel;
using WinXYSDK;
using System.Windows.Media.Animation;

namespace FenmeVex.View
{
    /// <summary>
    /// NetTestWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NetTestWindow : Window
    {
        /// <summary>
        /// Logger named after the class, used to trace result rows, quality levels and exceptions.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(NetTestWindow).Name);

        /// <summary>
        /// Created anew by each TimerInit call; it stays null if no test has started yet, which
        /// Window_Closed checks before stopping it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mTimer = null;
        /// <summary>
        /// Seconds since the current test started, fed to UpdatePercentage; reset to 0 when a test
        /// completes so that a retest counts from 0 again.
        /// </summary>
        private int mTimerCounter = 0;
        /// <summary>
        /// The DataContext is set before the test starts, so bindings already point at the shared
        /// data that the test fills.
        /// </summary>
        public NetTestWindow()
        {
            InitializeComponent();
            this.DataContext = NetTestData.GetInstance();
            TestingImageRotate();
            TestStart();
        }

        private void TestingImageRotate()
        {
            
            // (80, 80) is the pivot of the spin; the initial angle of 30 is replaced at once by
            // the animation, which turns 0 to 360 every two seconds and repeats forever.
            RotateTransform rotateTransform2 = new RotateTransform(30, 80, 80);
            TestingImg.RenderTransform = rotateTransform2;
            DoubleAnimation doubleAnimation2 = new DoubleAnimation(0, 360,
                                                    new Duration(TimeSpan.FromSeconds(2)));
            doubleAnimation2.RepeatBehavior = RepeatBehavior.Forever;
            rotateTransform2.BeginAnimation(RotateTransform.AngleProperty, doubleAnimation2);
        }
        private void TestStart()
        {

            // The server counts as unset only when the ip is empty and the port is 0 together; an
            // ip with port 0, or a port with an empty ip, still goes on to run the test.
            if (string.IsNullOrEmpty(AppUIState.getIntance().mNetTestServer.ip) && AppUIState.getIntance().mNetTestServer.port == 0)
            {
                TestingGrid.Visibility = System.Windows.Visibility.Collapsed;
                TestFailedGrid.Visibility = System.Windows.Visibility.Visible;
                TestResultGrid.Visibility = System.Windows.Visibility.Collapsed;
                netTestErrotTB.Text = (string)Application.Current.FindResource("UnSetNettoolServer");
                return;
            }
            // The first tick fires one second later and passes 0 to UpdatePercentage, so progress
            // starts at 0%.
            TimerInit();
            TestingGrid.Visibility = System.Windows.Visibility.Visible;
            TestFailedGrid.Visibility = System.Windows.Visibility.Collapsed;
            TestResultGrid.Visibility = System.Windows.Visibility.Collapsed;
            AppUIState.getIntance().NetTestStart();
        }
        /// <summary>
        /// Shows the result grid; InitResult may switch back to the failed grid when no result
        /// arrived.
        /// </summary>
        private void TestCompleted()
        {
            TestFailedGrid.Visibility = System.Windows.Visibility.Collapsed;
            TestingGrid.Visibility = System.Windows.Visibility.Collapsed;
            TestResultGrid.Visibility = System.Windows.Visibility.Visible;
        }


        private void TimerInit()
        {
            mTimer = new System.Windows.Threading.DispatcherTimer();
            mTimer.Tick += new EventHandler(DateAndTimerEvent);
            mTimer.Interval = new TimeSpan(0, 0, 0, 1);
            mTimer.Start();
        }
        /// <summary>
        /// DispatcherTimer already ticks on the window's dispatcher thread, so Invoke runs the body
        /// synchronously on that thread.
        /// </summary>
        private void DateAndTimerEvent(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Post-increment passes 0 on the first tick. UpdatePercentage can itself set
                // NetTestCompleted once it reaches 99%, so the check below can fire on that same
                // tick.
                UpdatePercentage(mTimerCounter++);
                if (NetTestData.GetInstance().NetTestCompleted)
                {
                    mTimer.Stop();
                    this.TestCompleted();
                    this.InitResult();
                    mTimerCounter = 0;
                    TestProgressTB.Text = "";
                }
            }
            ));

        }
        /// <summary>
        /// Maps elapsed seconds onto a piecewise curve: 3.5% per second up to 70% at 20 s, 1% per
        /// second up to 80% at 30 s, 0.5% per second up to 90% at 50 s, then 0.225% per second up
        /// to about 99% at 90 s. For example, 40 s gives 80 + 10 * 0.5 = 85%. A negative input
        /// leaves 0.
        /// </summary>
        private void UpdatePercentage(int seconds)
        {
            double percentage = 0;

            if ((seconds >= 0) && (seconds <= 20))
            {
                percentage = seconds * 3.5;
            }
            else if ((seconds > 20) && (seconds <= 30))
            {
                percentage = 70 + (seconds - 20);
            }
            else if ((seconds > 30) && (seconds <= 50))
            {
                percentage = 80 + (seconds - 30) * 0.5;
            }
            else if ((seconds > 50) && (seconds <= 90))
            {
                percentage = 90 + (seconds - 50) * 0.225;
            }
            else if (seconds > 90)
            {
                percentage = 99;
            }
            // Once the test is done, the bar jumps to 99% no matter how many seconds have passed.
            if (NetTestData.GetInstance().NetTestCompleted)
            {
                percentage = 99;
            }
            // This marks the test as completed in the shared data, so the curve also works as a
            // timeout: at the latest by 91 s, where the value is fixed at 99, the next tick check
            // ends the test.
            if (percentage >= 99)
            {
                NetTestData.GetInstance().NetTestCompleted = true;
            }
            // The cast truncates, so 33 s, which gives 81.5, shows "81%".
            string text = ((uint)percentage).ToString() + "%";
            TestProgressTB.Text = text;
        }
        /// <summary>
        /// Resets the count and both lists before looking at the result, so a retest never shows
        /// rows left over from an earlier run.
        /// </summary>
        private void InitResult()
        {
            BwTestResultManaged result = NetTestData.GetInstance().NetTestResult;
            NetTestData.GetInstance().NetTestResultCount = 0;

            NetTestData.GetInstance().NetTestRecvList.Clear();
            NetTestData.GetInstance().NetTestSendList.Clear();
            // A missing result means the test failed. The exception's error code picks the
            // message, and a null exception leaves the error text as it was.
            if (result == null)
            {
                BwTestExceptionManaged exception = NetTestData.GetInstance().NetTestException;
                if (exception != null)
                {
                    switch (exception.errorCode)
                    {
                        case 1:
                            netTestErrotTB.Text = (string)Application.Current.FindResource("NetworkTestError1");
                            break;
                        case 5:
                            netTestErrotTB.Text = (string)Application.Current.FindResource("NetworkTestError5");
                            break;
                        default:
                            netTestErrotTB.Text = (string)Application.Current.FindResource("NetworkTestErrorDefault");
                            break;
                    }
                }
                log.Info("---NET TEST---: Failed");
                TestFailedGrid.Visibility = System.Windows.Visibility.Visible;
                TestingGrid.Visibility = System.Windows.Visibility.Collapsed;
                TestResultGrid.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            try {
                    int detailCount = 0;

                    // Only the first three entries of each direction are listed, so
                    // NetTestResultCount totals at most six rows across both lists.
                    if ((result.recvDetail != null) && (result.recvDetail.Length != 0))
                    {
                        detailCount = result.recvDetail.Length;
                        for (int i = 0; (i < detailCount )&&( i < 3); i++)
                        {
                            NetTestResult netTestResult = new NetTestResult(result.recvDetail[i]);
                            log.Info("---NET TEST---: InitResult recvDetail["+ i+ "] : " +netTestResult.ToString());
                            NetTestData.GetInstance().NetTestRecvList.Add(netTestResult);
                            NetTestData.GetInstance().NetTestResultCount += 1;
                        }
                    }


                    if ((result.sendDetail != null) && (result.sendDetail.Length != 0))
                    {
                        detailCount = result.sendDetail.Length;
                        for (int i = 0; (i < detailCount) && (i < 3); i++)
                        {
                            NetTestResult netTestResult = new NetTestResult(result.sendDetail[i]);
                            log.Info("---NET TEST---: InitResult sendDetail[" + i + "] : " + netTestResult.ToString());
                            NetTestData.GetInstance().NetTestSendList.Add(netTestResult);
                            NetTestData.GetInstance().NetTestResultCount += 1;
                        }
                    }


                }
                catch (Exception exception)
                {
                    log.Debug("---NET TEST---: InitResult exception: " + exception.ToString());
                    return;
                }

                // With no summary, the quality icons are left untouched.
                if (result.result != null)
                {
                    log.Info("band width test quality level recv: " + result.result.recvQualityLevel +
                        " send :" + result.result.sendQualityLevel);

                    // All five receive icons are collapsed first so that exactly one is visible
                    // after the branch below.
                    ImageRecvQualityVeakST.Visibility = System.Windows.Visibility.Collapsed;
                    ImageRecvQualityPoorST.Visibility = System.Windows.Visibility.Collapsed;
                    ImageRecvQualityCommonST.Visibility = System.Windows.Visibility.Collapsed;
                    ImageRecvQualityGoodST.Visibility = System.Windows.Visibility.Collapsed;
                    ImageRecvQualityNiceST.Visibility = System.Windows.Visibility.Collapsed;


                    // Level 1 is the best and 4 the second worst; any other value, including 0 or
                    // anything above 4, shows the worst icon.
                    if (result.result.recvQualityLevel == 1)
                    {
                        ImageRecvQualityNiceST.Visibility = System.Windows.Visibility.Visible;//非常好
                    }
                    else if (result.result.recvQualityLevel == 2)
                    {
                        ImageRecvQualityGoodST.Visibility = System.Windows.Visibility.Visible;//好
                    }
                    else if (result.result.recvQualityLevel == 3)
                    {
                        ImageRecvQualityCommonST.Visibility = System.Windows.Visibility.Visible;//一般
                    }
                    else if (result.result.recvQualityLevel == 4)
                    {
                        ImageRecvQualityPoorST.Visibility = System.Windows.Visibility.Visible;//差
                    }
                    else
                    {
                        //极差
                        ImageRecvQualityVeakST.Visibility = System.Windows.Visibility.Visible;
                    }

                    // The send icons follow the same collapse-then-pick-one rule and the same
                    // level mapping as the receive icons.
                    ImageSendQualityVeakST.Visibility = System.Windows.Visibility.Collapsed;
                    ImageSendQualityPoorST.Visibility = System.Windows.Visibility.Collapsed;
                    ImageSendQualityCommonST.Visibility = System.Windows.Visibility.Collapsed;
                    ImageSendQualityGoodST.Visibility = System.Windows.Visibility.Collapsed;
                    ImageSendQualityNiceST.Visibility = System.Windows.Visibility.Collapsed;
                    if (result.result.sendQualityLevel == 1)
                    {
                        ImageSendQualityNiceST.Visibility = System.Windows.Visibility.Visible;//非常好
                    }
                    else if (result.result.sendQualityLevel == 2)
                    {
                        ImageSendQualityGoodST.Visibility = System.Windows.Visibility.Visible;//好
                    }
                    else if (result.result.sendQualityLevel == 3)
                    {
                        ImageSendQualityCommonST.Visibility = System.Windows.Visibility.Visible;//一般
                    }
                    else if (result.result.sendQualityLevel == 4)
                    {
                        ImageSendQualityPoorST.Visibility = System.Windows.Visibility.Visible;//差
                    }
                    else
                    {
                        //极差
                        ImageSendQualityVeakST.Visibility = System.Windows.Visibility.Visible;
                    }
                }
        }
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();//控件实现窗体移动效果
            }
        }
        /// <summary>
        /// Restores the main window's shadow to 1.0 and stops the test in AppUIState; mTimer is
        /// null when the window closed without the test ever starting because no server was
        /// configured.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            AppUIState.getIntance().SetMainWindowShadow(1.0);
            AppUIState.getIntance().NetTestStop();
            if (mTimer != null)
            {
                mTimer.Stop();
            }
            this.Close();
        }
        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        
        /// <summary>
        /// Opens the detail window as a modal dialog owned by and centred on this window, so this
        /// window stays blocked until it closes.
        /// </summary>
        private void DetailResultBtn_Click(object sender, RoutedEventArgs e)
        {
            NetTestDetailWindow netTestDetailWindow = new NetTestDetailWindow();
            netTestDetailWindow.Owner = this;
            netTestDetailWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            netTestDetailWindow.ShowDialog();
        }

        /// <summary>
        /// Runs the same start path as the constructor, which creates a fresh timer; the counter
        /// was already reset to 0 when the previous test completed.
        /// </summary>
        private void Retest_Button_Click(object sender, RoutedEventArgs e)
        {
            TestStart();
        }
    }
}
