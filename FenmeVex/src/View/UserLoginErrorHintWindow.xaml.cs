/*
 * Modal hint that shows the given error text. The constructor calls SetHintInfo, which ends in
 * ShowDialog, so constructing the window also displays it and blocks.
 */
using FenmeVex.ViewModel;
using VellaLix.Module.RestAPI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenmeVex.View
{
    /// <summary>
    /// UserLoginErrorHintWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserLoginErrorHintWindow : Window
    {
        public UserLoginErrorHintWindow(string errorInfo)
        {
            InitializeComponent();
            SetHintInfo(errorInfo);
        }

        private void SetHintInfo(string errorInfo)
        {
            tbErrorInfo.Text = errorInfo;

            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // ShowDialog blocks until the user closes the window. The constructor therefore
            // returns only afterwards, and the caller gets an instance that is already closed.
            ShowDialog();
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Yes_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
