/*
 * Lets the user edit three proxy settings: web (TCP), media (UDP) and SOCKS5. Each has a combo box
 * where index 0 means none and index 1 means manual. Init loads the stored DBProxyInfo from
 * AppUIState into the controls, and copies the SOCKS5 values into the DataManager singleton that
 * serves as DataContext. On Yes, the controls are compared with the stored values, each changed
 * section is pushed to the Galvelio service, and the result is saved through dbUpdateProxyInfo
 * before YesClicked is raised. The public loading and feedback methods drive the uc_loading
 * overlay during a proxy test.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using FenmeVex.View.PopupWindows;
using FenmeVex.View.Utils;
using FenmeVex.ViewModel;
using VellaLix.Service;
using VellaLix.Service.Types;

namespace FenmeVex.View
{
    /// <summary>
    /// ProxySetWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProxySetWindow : Window
    {
        
        //配置是否有改动
        bool mIsCfgChanged = false;

        bool mTcpTabEnable = true;

        /// <summary>
        /// Parameterless callback type used by YesClicked.
        /// </summary>
        public delegate void delYesClicked();

        /// <summary>
        /// Replaced in Init by the info held by AppUIState; Yes updates it field by field and then
        /// hands it back to AppUIState.
        /// </summary>
        DBProxyInfo mProxyInfo = new DBProxyInfo();

        /// <summary>
        /// Raised only after a changed configuration has been saved and stored in AppUIState.
        /// </summary>
        public event delYesClicked YesClicked;

        /// <summary>
        /// Stored SOCKS5 auth flag captured in Init. It restores DataManager.Socks5AuthConnec when
        /// the SOCKS5 tab opens, and Yes compares against it.
        /// </summary>
        private bool tempSOCKS5AuthConnec;
        public ProxySetWindow()
        {
            InitializeComponent();
            // XAML bindings on this window resolve against the DataManager singleton, so the
            // SOCKS5 fields share its state.
            DataContext = DataManager.GetInstance();

            Init();
        }

        void Init()
        {
            TCP_proxy_Click(null,null);
            mProxyInfo = AppUIState.getIntance().ProxyInfo;

            ProxySetCB.Items.Add(Application.Current.FindResource("proxySettingNull"));
            ProxySetCB.Items.Add(Application.Current.FindResource("proxySettingManual"));
            // Items must be added before this, so a stored type of 0 or 1 selects an existing
            // entry.
            ProxySetCB.SelectedIndex = mProxyInfo.type;
            // The handler is called directly so panel visibility matches the stored type; it
            // ignores sender and args, so nulls are acceptable.
            ProxySetCB_SelectionChanged(null,null);

            UDPProxySetCB.Items.Add(Application.Current.FindResource("proxySettingNull"));
            UDPProxySetCB.Items.Add(Application.Current.FindResource("proxySettingManual"));
            UDPProxySetCB.SelectedIndex = mProxyInfo.udpType;
            UDPProxySetCB_SelectionChanged(null, null);

            Socks5ProxySetCb.Items.Add(Application.Current.FindResource("proxySettingNull"));
            Socks5ProxySetCb.Items.Add(Application.Current.FindResource("proxySettingManual"));
            Socks5ProxySetCb.SelectedIndex = mProxyInfo.socks5Type;
            Socks5ProxySetCb_OnSelectionChanged(null,null);

            ProxyHostTB.Text = mProxyInfo.host;
            ProxyPortTB.Text = mProxyInfo.port.ToString();

            UDPProxyHostTB.Text = mProxyInfo.udpHost;
            UDPProxyPortTB.Text = mProxyInfo.udpPort.ToString();

            tempSOCKS5AuthConnec = mProxyInfo.authChecked!=0;
            DataManager.GetInstance().Socks5AuthConnec = tempSOCKS5AuthConnec;
            DataManager.GetInstance().Socks5Host = mProxyInfo.socks5Host;
            // The int port becomes a string by concatenation, for example 1080 becomes "1080".
            DataManager.GetInstance().Socks5Port = mProxyInfo.socks5Port + "";
            DataManager.GetInstance().Socks5Username = mProxyInfo.username;
            DataManager.GetInstance().Socks5Password = mProxyInfo.password;
            // A WPF PasswordBox's Password is not a dependency property, so it is set directly
            // here and copied back in socks5pwd_PasswordChanged.
            socks5pwd.Password = mProxyInfo.password;

        }

        private void TitleBar_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // DragMove needs the left button held down, which is why this check comes first.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Main window shadow level 1 is restored only when nothing was saved.
            if (!mIsCfgChanged)
                AppUIState.getIntance().SetMainWindowShadow(1);
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().CloseProxySetWindow();
        }

        private void Yes_Button_Click(object sender, RoutedEventArgs e)
        {
            int tempProxyType = ProxySetCB.SelectedIndex;
            int tempUDPProxyType = UDPProxySetCB.SelectedIndex;
            int tempSOCKS5ProxyType = Socks5ProxySetCb.SelectedIndex;
            // If any section set to manual has an empty host or port, nothing happens and the
            // window stays open. Otherwise the next test treats two cases as unchanged and just
            // closes: every field equals the stored value, or all three types are 0 both before
            // and after. For example, switching from none to none with edited host text still
            // saves nothing.
            if ((tempProxyType == 1 && (ProxyHostTB.Text == string.Empty || ProxyPortTB.Text == string.Empty))
                || (tempUDPProxyType == 1 && (UDPProxyHostTB.Text == string.Empty || UDPProxyPortTB.Text == string.Empty))
                || (tempSOCKS5ProxyType == 1 && (string.IsNullOrEmpty(SOCKS5ProxyHostTB.Text) || string.IsNullOrEmpty(SOCKS5ProxyPortTB.Text))))
            {

            }
            else
            {
                //与之前的数据一样
                if (tempProxyType == mProxyInfo.type
                    && ProxyHostTB.Text == mProxyInfo.host
                    && ProxyPortTB.Text == mProxyInfo.port.ToString()
                    && tempUDPProxyType == mProxyInfo.udpType
                    && UDPProxyHostTB.Text == mProxyInfo.udpHost
                    && UDPProxyPortTB.Text == mProxyInfo.udpPort.ToString()
                    && tempSOCKS5ProxyType == mProxyInfo.socks5Type
                    && SOCKS5ProxyHostTB.Text == mProxyInfo.socks5Host
                    && SOCKS5ProxyPortTB.Text == mProxyInfo.socks5Port.ToString()
                    && socks5username.Text == mProxyInfo.username
                    && socks5pwd.Password == mProxyInfo.password
                    && tempSOCKS5AuthConnec == DataManager.GetInstance().Socks5AuthConnec
                    || tempProxyType == mProxyInfo.type
                    && tempProxyType == 0
                    && tempUDPProxyType == mProxyInfo.udpType
                    && tempUDPProxyType == 0
                    && tempSOCKS5ProxyType == mProxyInfo.socks5Type
                    && tempSOCKS5ProxyType == 0
                    )
                {


                    //直接关闭，没有新设置，点击取消
                }
                else
                {
                    //选择不使用代理
                    if (tempProxyType != mProxyInfo.type && tempProxyType == 0)
                    {
                        // Web proxy switched to none: the service gets an empty host and port -1.
                        mIsCfgChanged = true;
                        mProxyInfo.type = tempProxyType;
                        GalvelioServiceFactory.getGalvelioService().setWebProxy(string.Empty, -1, 1024);


                        //windows浏览器库也清除代理
                        AppUtils.ClearWebbrowserProxy();
                    }
                    //手动设置代理IP
                    else if (tempProxyType != mProxyInfo.type && tempProxyType == 1 || tempProxyType == mProxyInfo.type && tempProxyType == 1 && (ProxyHostTB.Text != mProxyInfo.host || ProxyPortTB.Text != mProxyInfo.port.ToString()))
                    {
                        // Applied when the web proxy type changes to manual, or stays manual while
                        // the host or port text differs. Convert.ToInt32 throws on non-numeric or
                        // out-of-range port text.
                        mIsCfgChanged = true;
                        mProxyInfo.type = tempProxyType;
                        mProxyInfo.host = ProxyHostTB.Text;
                        mProxyInfo.port = Convert.ToInt32(ProxyPortTB.Text);
                        GalvelioServiceFactory.getGalvelioService().setWebProxy(mProxyInfo.host, mProxyInfo.port, 1024);


                        //windows浏览器库也设置代理
                        AppUtils.SetWebbrowserProxy(mProxyInfo.host + ":" + mProxyInfo.port);
                    }

                    //选择不使用代理
                    if (tempUDPProxyType != mProxyInfo.udpType && tempUDPProxyType == 0)
                    {
                        // Media proxy switched to none: the service gets an empty host and port
                        // -1.
                        mIsCfgChanged = true;
                        mProxyInfo.udpType = tempUDPProxyType;
                        GalvelioServiceFactory.getGalvelioService().setMediaProxy(string.Empty, -1);
                    }
                    //手动设置代理IP
                    else if (tempUDPProxyType != mProxyInfo.udpType && tempUDPProxyType == 1 || tempUDPProxyType == mProxyInfo.udpType && (UDPProxyHostTB.Text != mProxyInfo.udpHost || UDPProxyPortTB.Text != mProxyInfo.udpPort.ToString()))
                    {
                        // Runs when the UDP type changes to manual, or the type is unchanged and
                        // the host or port text differs from the stored values.
                        mIsCfgChanged = true;
                        mProxyInfo.udpType = tempUDPProxyType;
                        mProxyInfo.udpHost = UDPProxyHostTB.Text;
                        mProxyInfo.udpPort = Convert.ToInt32(UDPProxyPortTB.Text);
                        GalvelioServiceFactory.getGalvelioService().setMediaProxy(mProxyInfo.udpHost, mProxyInfo.udpPort);
                    }

                    if (tempSOCKS5ProxyType != mProxyInfo.socks5Type && tempSOCKS5ProxyType == 0)
                    {
                        mIsCfgChanged = true;
                        mProxyInfo.socks5Type = tempSOCKS5ProxyType;
                        // SOCKS5 switched to none: empty host, port 0 and empty credentials.
                        GalvelioServiceFactory.getGalvelioService().setSOCKS5ProxyParm("", 0, "", "");
                    }
                    //手动设置代理IP
                    else
                    {
                        // AuthCK.IsChecked is a bool?, so a null state also counts as a change in
                        // auth compared with the stored flag.
                        if ((tempSOCKS5ProxyType != mProxyInfo.socks5Type && tempSOCKS5ProxyType == 1) || (tempSOCKS5ProxyType == mProxyInfo.socks5Type && (
                        (this.SOCKS5ProxyHostTB.Text != mProxyInfo.socks5Host) || (this.SOCKS5ProxyPortTB.Text != mProxyInfo.socks5Port.ToString()) || this.socks5username.Text != mProxyInfo.username.ToString()
                        || this.socks5pwd.Password != mProxyInfo.password.ToString() || tempSOCKS5AuthConnec != this.AuthCK.IsChecked)))
                        {
                            mIsCfgChanged = true;
                            mProxyInfo.socks5Type = tempSOCKS5ProxyType;
                            mProxyInfo.socks5Host = SOCKS5ProxyHostTB.Text;
                            mProxyInfo.socks5Port = Convert.ToInt32(SOCKS5ProxyPortTB.Text);
                            mProxyInfo.authChecked = DataManager.GetInstance().Socks5AuthConnec ? 1 : 0;
                            // Username and password are trimmed before storing, so surrounding
                            // spaces are not saved.
                            mProxyInfo.username = socks5username.Text.Trim();
                            mProxyInfo.password = socks5pwd.Password.Trim();


                            // The service receives host, port and credentials from DataManager
                            // rather than from the controls; credentials are passed only when auth
                            // is on, otherwise empty strings.
                            GalvelioServiceFactory.getGalvelioService().setSOCKS5ProxyParm(DataManager.GetInstance().Socks5Host, Convert.ToInt32(DataManager.GetInstance().Socks5Port), DataManager.GetInstance().Socks5AuthConnec ? DataManager.GetInstance().Socks5Username : "", DataManager.GetInstance().Socks5AuthConnec ? DataManager.GetInstance().Socks5Password : "");
                        }
                    }



                    // Saving and notifying happen only if at least one section was applied above;
                    // the info is serialized with ToString.
                    if (mIsCfgChanged)
                    {
                        GalvelioServiceFactory.getGalvelioService().dbUpdateProxyInfo(mProxyInfo.ToString());
                        AppUIState.getIntance().ProxyInfo = mProxyInfo;

                        if (YesClicked != null)
                            YesClicked();
                    }
                }
                // Reached whenever validation passes, whether or not anything changed.
                AppUIState.getIntance().CloseProxySetWindow();
            }
        }

        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes without reading the controls, so edits are discarded just as with Cancel.
            AppUIState.getIntance().CloseProxySetWindow();
        }

        private void ProxySetCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 (none) hides the host and port inputs.
            if (ProxySetCB.SelectedIndex == 0)
            {
                ProxyContentSP.Visibility = Visibility.Collapsed;
            }
            else
            {
                ProxyContentSP.Visibility = Visibility.Visible;
            }
        }

        private void UDPProxySetCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UDPProxySetCB.SelectedIndex == 0)
            {
                UDPProxyContentSP.Visibility = Visibility.Collapsed;
            }
            else
            {
                UDPProxyContentSP.Visibility = Visibility.Visible;
            }
        }

        private void Socks5ProxySetCb_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Socks5ProxySetCb.SelectedIndex == 0)
            {
                // With no SOCKS5 proxy, the element named test is hidden too.
                SOCKS5ProxyContent.Visibility = Visibility.Collapsed;
                test.Visibility = Visibility.Collapsed;
              
            }
            else
            {
                SOCKS5ProxyContent.Visibility = Visibility.Visible;
                test.Visibility = Visibility.Visible;
            }
        }

        private void TCP_proxy_Click(object sender, RoutedEventArgs e)
        {
            // Exactly one of the three tab panels is visible at a time. The auth flag is cleared
            // on the TCP and UDP tabs and restored on the SOCKS5 tab.
            TCPProxySP.Visibility = Visibility.Visible;
            UDPProxySP.Visibility = Visibility.Collapsed;
            Socks5ProxySp.Visibility = Visibility.Collapsed;
            DataManager.GetInstance().Socks5AuthConnec = false;
        }

        private void UDP_proxy_Click(object sender, RoutedEventArgs e)
        {
            TCPProxySP.Visibility = Visibility.Collapsed;
            UDPProxySP.Visibility = Visibility.Visible;
            Socks5ProxySp.Visibility = Visibility.Collapsed;
            DataManager.GetInstance().Socks5AuthConnec = false;
        }

        private void SOCKS5_proxy_Click(object sender, RoutedEventArgs e)
        {
            TCPProxySP.Visibility = Visibility.Collapsed;
            UDPProxySP.Visibility = Visibility.Collapsed;
            Socks5ProxySp.Visibility = Visibility.Visible;
            DataManager.GetInstance().Socks5AuthConnec = tempSOCKS5AuthConnec;
        }

        private void socks5pwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Keeps DataManager's password in step, since the PasswordBox cannot be bound.
            DataManager.GetInstance().Socks5Password = socks5pwd.Password;
        }

        private void SOCKS5ProxyPortTB_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The regex is unanchored, so it accepts any text that contains a digit. With single
            // keystrokes this rejects each non-digit.
            e.Handled = !new Regex("[0-9]+").IsMatch(e.Text);
            base.OnPreviewTextInput(e);
        }

        public void BeginLoading()
        {
            uc_loading.Visibility = Visibility.Visible;
            // Disabling the whole window blocks input while a test runs; EndLoading re-enables it.
            IsEnabled = false;
        }

        public void TestSuccess()
        {
            // The images and text are looked up by name inside the uc_loading user control. image
            // is swapped for image1 and the success text is shown.
            var image = (FindName("uc_loading")as UserControl).FindName("image") as Image;
            image.Visibility = Visibility.Collapsed;
            var image1 = (FindName("uc_loading") as UserControl).FindName("image1") as Image;
            image1.Visibility = Visibility.Visible;
            var tv = (FindName("uc_loading") as UserControl).FindName("test_desc") as TextBlock;
            tv.Text = Application.Current.FindResource("proxySettingSuccces") as string;
        }

        public void EndLoading()
        {
            var tv = (FindName("uc_loading") as UserControl).FindName("test_desc") as TextBlock;
            // The overlay is reset to the testing text and first image, so the next BeginLoading
            // starts from the loading state.
            tv.Text = Application.Current.FindResource("LOGIN_LODING_TEST") as string;
            var image = (FindName("uc_loading") as UserControl).FindName("image") as Image;
            image.Visibility = Visibility.Visible;
            var image1 = (FindName("uc_loading") as UserControl).FindName("image1") as Image;
            image1.Visibility = Visibility.Collapsed;
            uc_loading.Visibility = Visibility.Collapsed;
            IsEnabled = true;
        }

        public void OpenTestFeedbackWindow(string msg)
        {
            // Loading ends first so this window is enabled again; ShowDialog then blocks until the
            // feedback window, centered over this one, is closed.
            EndLoading();
            var ptfb = new ProxyTestFeedBack(msg);
            ptfb.Owner = this;
            ptfb.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ptfb.ShowDialog();
        }

    }
}
