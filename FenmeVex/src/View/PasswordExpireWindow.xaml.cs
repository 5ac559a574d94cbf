/*
 * Password-expired notice whose close and Yes buttons both just close it; holding the left button
 * on the border or title bar drags it.
 */
using System.Windows;
using System.Windows.Input;

namespace FenmeVex.View
{
    public partial class PasswordExpireWindow : Window
    {
        public PasswordExpireWindow()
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

        private void Yes_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
