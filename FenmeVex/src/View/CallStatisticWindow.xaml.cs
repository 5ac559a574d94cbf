/*
 * Shows call statistics from a new view model, refreshing it once at construction and then every
 * two seconds while the window is open.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using FenmeVex.ViewModel;

namespace FenmeVex.View
{
    /// <summary>
    /// 通话统计窗口：显示CallStatisticViewModel中的网络探测、辅流和参会者统计
    /// </summary>
    public partial class CallStatisticWindow : Window
    {
        // 窗口打开期间定时刷新统计
        private DispatcherTimer mRefreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };

        public CallStatisticWindow()
        {
            InitializeComponent();
            CallStatisticViewModel vm = new CallStatisticViewModel();
            DataContext = vm;
            vm.Refresh();
            mRefreshTimer.Tick += delegate { vm.Refresh(); };
            mRefreshTimer.Start();
            // Stopping the timer on close ends the refreshes of a view model that no window shows
            // anymore.
            Closed += delegate { mRefreshTimer.Stop(); };
        }
    }
}
