/*
 * Asks the user to confirm logging out and reports a Yes click through the YesClicked event.
 * Closing without a confirmed logout restores the main window's shadow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenmeVex.View
{
    /// <summary>
    /// LogoutWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LogoutWindow : Window
    {
        private bool mIsLogout = false;

        public LogoutWindow()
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
            Close();
        }

        public delegate void delYesClicked();

        public event delYesClicked YesClicked;

        /// <summary>
        /// mIsLogout is set only when a handler is subscribed; with none, Yes acts like Cancel and
        /// the shadow is restored on close.
        /// </summary>
        private void Yes_Button_Click(object sender, RoutedEventArgs e)
        {
            if (YesClicked != null)
            {
                mIsLogout = true;
                YesClicked();
            }

            Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            if (!mIsLogout)
                AppUIState.getIntance().SetMainWindowShadow(1.0);
        }
    }
}
