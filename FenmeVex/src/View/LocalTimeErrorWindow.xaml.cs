/*
 * Code-behind for a draggable notice window with no data of its own: the close, Cancel and Yes
 * buttons all just close it, and every close sets the main window's shadow back to 1.0 through
 * AppUIState.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace FenmeVex.View
{
    /// <summary>
    /// LocalTimeErrorWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LocalTimeErrorWindow : Window
    {
        public LocalTimeErrorWindow()
        {
            InitializeComponent();
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BtnMainClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            AppUIState.getIntance().SetMainWindowShadow(1.0);
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Yes does the same as Cancel here, and neither button records a result for the caller.
        /// </summary>
        private void Yes_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }  
    }
}
