using System.Windows;
using FenmeVex.ViewModel;

namespace FenmeVex.View
{
    /// <summary>
    /// 通话统计窗口：显示CallStatisticViewModel中的网络探测、辅流和参会者统计
    /// </summary>
    public partial class CallStatisticWindow : Window
    {
        public CallStatisticWindow()
        {
            InitializeComponent();
            DataContext = new CallStatisticViewModel();
        }
    }
}
