/*
 * Password-error notice with no input: the title bar drags the window while the left button is
 * pressed, and both the close and yes buttons simply close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FenmeVex.ViewModel;
using VellaLix.Module.RestAPI;

namespace FenmeVex.View
{
    /// <summary>
    /// UserPasswordErrorWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserPasswordErrorWindow : Window
    {
        public UserPasswordErrorWindow()
        {
            InitializeComponent();
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws when the left mouse button is not down, which is why it is guarded.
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
