/*
 * Email-verification notice; isModify true swaps the text for the generalEmailVerifyHint resource,
 * and every close path runs Window_Closed, which calls SetMainWindowShadow(1).
 */
using System.Windows;
using System.Windows.Input;

namespace FenmeVex.View
{
    public partial class EmailVerifyWindow : Window
    {
        public EmailVerifyWindow(bool isModify)
        {
            InitializeComponent();

            // FindResource throws if the key is missing from the application resources; when
            // isModify is false the text set in XAML stays.
            if(isModify)
                tbEmailVerifyContext.Text = (string)Application.Current.FindResource("generalEmailVerifyHint");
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
        private void Window_Closed(object sender, System.EventArgs e)
        {
            AppUIState.getIntance().SetMainWindowShadow(1);

            Close();
        }
    }
}
