/*
 * Edits the server host and the HTTP and HTTPS ports the client connects to. The constructor loads
 * the stored address from the Galvelio service into the text boxes. For the "private" version spec
 * it also blanks the default-host hint and hides the reset button. Confirming writes a changed
 * address to storage, applies it to the service and to AppUIState, then reinitialises the login
 * window. Restoring the default host takes effect at once, without waiting for confirmation.
 */
using FenmeVex.View.Utils;
using FenmeVex.ViewModel;
using VellaLix.Module.RestAPI;
using VellaLix.Service;
using VellaLix.Service.Types;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace FenmeVex.View
{
    /// <summary>
    /// ServerSetWindow.xaml 的交互逻辑
    /// </summary>

    public partial class ServerSetWindow : Window
    {
        private string mServerAddress;
        private static String softwareCloudVersion;

        public ServerSetWindow()
        {
            InitializeComponent();
            // The window is its own DataContext so its XAML can bind to ServerAddress and
            // SoftWareVersion.
            this.DataContext = this;

            DBAddressInfo serverAddess = GalvelioServiceFactory.getGalvelioService().dbGetServerAddress();
            this.tbServerAddress.Text = serverAddess.mServerAddress;
            this.tbHTTPport.Text = serverAddess.mHttpPort.ToString();
            this.tbHTTPsport.Text = serverAddess.mHttpsPort.ToString();

            // 10 固定测试/开发配置赋值及控制
            #region
            DataManager.GetInstance().SoftWareVersion = AppUtils.getVersionSpec();
          
            // 固定配置版本和 默认版本 提供不同app访问域名
            if (AppUtils.getVersionSpec().Equals("private"))
            {
                // The "private" spec has no default host to offer, so the hint is blank and the
                // restore button is hidden.
                this.tbServerHint.Text = "";
                this.btn_reset_default.Visibility = Visibility.Hidden;
            }
            else
            {
                this.tbServerHint.Text = GlobalDefs.ServerHost;
            }
            #endregion
        }

        /// 10 使用固定域名
        public string ServerAddress
        {
            get
            {
                if (AppUtils.getVersionSpec().Equals("private"))
                {
                    // Recomputed on every get from the version spec, so the backing field only
                    // ever holds the last value returned here.
                    mServerAddress = string.Empty;
                }
                else
                {
                    mServerAddress = "www.meetingcloud.example";
                }

                return mServerAddress;
            }
        }
        public static string SoftWareVersion
        {
            get
            {
                // Static but backed by the DataManager singleton, so every window reads and writes
                // one shared value.
                return DataManager.GetInstance().SoftWareVersion;
            }
            set
            {
                DataManager.GetInstance().SoftWareVersion = value;
            }
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void EnsureBtn_click(object sender, RoutedEventArgs e)
        {
            String newAddress = this.tbServerAddress.Text.Trim();
            // Fetched again so the comparison is against what storage holds now, not against the
            // values shown when the window opened.
            DBAddressInfo toSave = GalvelioServiceFactory.getGalvelioService().dbGetServerAddress();
            // Ports are compared as text, so "080" against a stored 80 counts as a change and is
            // saved; it parses back to 80.
            if (toSave.mServerAddress != newAddress ||
                toSave.mHttpPort.ToString() != this.tbHTTPport.Text ||
                toSave.mHttpsPort.ToString() != this.tbHTTPsport.Text)
            {
                int portHttp;
                // Text that is not an integer falls back to the standard port: "abc" saves 80 here
                // and 443 for HTTPS below.
                if (!int.TryParse(this.tbHTTPport.Text, out portHttp))
                {
                    portHttp = 80;
                }

                int portHttps;
                if (!int.TryParse(this.tbHTTPsport.Text, out portHttps))
                {
                    portHttps = 443;
                }
                toSave.mServerAddress = newAddress;
                toSave.mHttpPort = portHttp;
                toSave.mHttpsPort = portHttps;

                // The address is persisted first, then applied to the running service, then copied
                // into AppUIState.
                GalvelioServiceFactory.getGalvelioService().dbUpdateServerAddress(toSave);
                GalvelioServiceFactory.getGalvelioService().setServerAddress(toSave);

                AppUIState.getIntance().AddressInfo = toSave;
            } 
            // Runs whether or not anything changed, so the login window is refreshed every time
            // before this one closes.
            AppUIState.getIntance().LoginWindow.InitLoginWindow();
            Close();
        }

        private void RestoreBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the host is reset; the ports are kept and shown again below. The change is
            // saved and applied here, so pressing Cancel afterwards does not undo it.
            AppUIState.getIntance().AddressInfo.mServerAddress = GlobalDefs.ServerHost;
            GalvelioServiceFactory.getGalvelioService().dbUpdateServerAddress(AppUIState.getIntance().AddressInfo);
            GalvelioServiceFactory.getGalvelioService().setServerAddress(AppUIState.getIntance().AddressInfo);
            this.tbServerAddress.Text = GlobalDefs.ServerHost;
            this.tbHTTPport.Text = AppUIState.getIntance().AddressInfo.mHttpPort.ToString();
            this.tbHTTPsport.Text = AppUIState.getIntance().AddressInfo.mHttpsPort.ToString();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ServerTextBlockMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void bg_MouseEnter(object sender, MouseEventArgs e)
        {
            Border bd = sender as Border;
            // Swaps the border brush on hover; bd_server_MouseLeave puts the default brush back.
            bd.BorderBrush = (Brush)FindResource("DefaultBorderOverColor");
        }

        private void bd_server_MouseLeave(object sender, MouseEventArgs e)
        {
            Border bd = sender as Border;
            bd.BorderBrush = (Brush)FindResource("defaultBorderBrush");
        }
    }
}
