/*
 * Upgrade window backed by an UpgradeViewModel, which must be the DataContext before Init or any
 * button runs, or the casts throw. Closing never destroys the window: OnClosing cancels and hides
 * it, so the same instance can be shown again. When AppUIState marks the upgrade mandatory, the
 * close and yes buttons shut down the whole application. Otherwise they stop the view model and
 * hide. The upgrade button starts a download into the user's temp folder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using FenmeVex.ViewModel;
using VellaLix.Module.RestAPI;
using System.ComponentModel;
using System.IO;

namespace FenmeVex.View
{
    /// <summary>
    /// UpgradeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpgradeWindow : Window
    {
        public UpgradeWindow()
        {
            InitializeComponent();
        }

        public void Init()
        {
            ((UpgradeViewModel)this.DataContext).init();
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
            if (AppUIState.getIntance().MandatoryUpgrade)
                System.Windows.Application.Current.Shutdown();
            else
                hideWindow();
        }

        private void Yes_Button_Click(object sender, RoutedEventArgs e)
        {
            if (AppUIState.getIntance().MandatoryUpgrade)
                System.Windows.Application.Current.Shutdown();
            else
                hideWindow();
        }

        private void upgrade_Click(object sender, RoutedEventArgs e)
        {
            string exeDir = System.IO.Path.GetTempPath();
            ((UpgradeViewModel)this.DataContext).startDownload(exeDir);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            this.Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling keeps the window object reusable; unlike hideWindow, this path does not
            // call stop on the view model.
            e.Cancel = true;
            this.Hide();
        }

        private void hideWindow()
        {
            ((UpgradeViewModel)this.DataContext).stop();
            this.Hide();
        }
    }
}
