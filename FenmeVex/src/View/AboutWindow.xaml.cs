/*
 * Code-behind for a small window that the user can drag by its title bar while holding the left
 * button, with two close buttons that only close it. The upgrade button asks the service from the
 * factory for the latest "desktop_pc" version, but only when the shared debug config enables
 * upgrades, and closes the window either way.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FenmeVex.ViewModel;
using VellaLix.Service;
using Newtonsoft.Json;
using System.Windows.Threading;


namespace FenmeVex.View
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();//控件实现窗体移动效果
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

        private void CheckUpgradeBtn_Click(object sender, RoutedEventArgs e)
        {
            if (AppUIState.getIntance()
                .CommonDebugConfig.upgradeEnable)
                GalvelioServiceFactory.getGalvelioService().restGetLatestVersion("desktop_pc");
            this.Close();
        }
  
       
    }
}
