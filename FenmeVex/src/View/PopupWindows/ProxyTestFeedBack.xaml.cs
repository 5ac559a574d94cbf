/*
 * Small dialog that shows the message passed to its constructor in tbErrorInfo; both buttons close
 * it and its title bar drags it.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using log4net;
using WinXYSDK;
using FenmeVex.View.CallWindows;
using FenmeVex.ViewModel;
using VellaLix.Service;
using VellaLix.Utils.Common;
using Newtonsoft.Json;
using FenmeVex.View.Utils;

namespace FenmeVex.View.PopupWindows
{
    /// <summary>
    /// ProxyTestFeedBack.xaml 的交互逻辑
    /// </summary>
    public partial class ProxyTestFeedBack : Window
    {
        public ProxyTestFeedBack(string msg)
        {
            InitializeComponent();
            this.tbErrorInfo.Text = msg;
        }

        private void Break_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Drags only while the left button is pressed, as DragMove requires.
        /// </summary>
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
