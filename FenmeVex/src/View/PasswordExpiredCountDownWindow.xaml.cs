/*
 * Password-expiry reminder pop-up bound to the DataManager singleton; Yes opens the
 * password-change window, then closes this one.
 */
using System.Windows;
using System.Windows.Input;

namespace FenmeVex.View
{
    public partial class PasswordExpiredCountDownWindow : Window
    {
        public PasswordExpiredCountDownWindow()
        {
            InitializeComponent();
            this.DataContext = ViewModel.DataManager.GetInstance();
            WindowStartupLocation = WindowStartupLocation.Manual;
            // Placed from the work area size: with a 1920 by 1040 work area the window's top-left
            // sits at (1540, 840).
            Top = SystemParameters.WorkArea.Height - 200;
            Left = SystemParameters.WorkArea.Width - 380;
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is only called while the left button is down, since it throws otherwise.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            Close();
        }

        private void Yes_Button_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().OpenPasswordModifyWindow(false);
            Close();
        }

    }
}
