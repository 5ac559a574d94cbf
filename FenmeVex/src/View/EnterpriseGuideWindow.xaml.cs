/*
 * Code-behind for a draggable guide window whose bindings read from the DataManager singleton;
 * every close, by its button or otherwise, sets the main window's shadow back to 1.0 through
 * AppUIState.
 */
using FenmeVex.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace FenmeVex.View
{
    /// <summary>
    /// EnterpriseGuideWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EnterpriseGuideWindow : Window
    {
        public EnterpriseGuideWindow()
        {
            InitializeComponent();
            this.DataContext = DataManager.GetInstance();
        }

        /// <summary>
        /// Dragging anywhere on the title bar with the left button held moves the window.
        /// </summary>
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
            Close();
        }
    }
}
