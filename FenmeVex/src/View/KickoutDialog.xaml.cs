/*
 * Dialog whose title bar drags the window while the left button is held; the close and yes buttons
 * just close it, and the relogin button first calls reLogin on the login window's view model, then
 * closes.
 */
using FenmeVex.ViewModel;
using VellaLix.Module.RestAPI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenmeVex.View
{
    /// <summary>
    /// KickoutDialog.xaml 的交互逻辑
    /// </summary>
    public partial class KickoutDialog : Window
    {
        public KickoutDialog()
        {
            InitializeComponent();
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
        
        /// <summary>
        /// Closing follows reLogin, so the dialog stays open while that call runs; a login window
        /// whose data context is not a LoginViewModel makes the cast throw, and the dialog does not
        /// close.
        /// </summary>
        private void Relogin_Button_Click(object sender, RoutedEventArgs e)
        {
            ((LoginViewModel)AppUIState.getIntance().LoginWindow.DataContext).reLogin();
            this.Close();
        }
    }
}
