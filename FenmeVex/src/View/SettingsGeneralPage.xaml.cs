/*
 * Code-behind for a WPF settings page. It loads client options, login, server-address and email
 * state from the shared AppUIState and DataManager singletons into its controls, and writes each
 * user change back to the Galvelio service. Changes go to both local storage (db* calls) and the
 * server (rest* calls). Email binding runs as a chain: a click sends restCheckRegisterFormat,
 * onRestCheckRegisterFormatResult then calls restBindEmail, and onRestBindEmailResult opens the
 * verify window; onAccessServerValidateMailSuccessed finally marks the address verified. Server
 * and route changes, and logout, reach the hosting code through the LogoutClicked event.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using VellaLix.Service;
using VellaLix.Module.RestAPI;
using VellaLix.Service.Types;
using FenmeVex.ViewModel;
using FenmeVex.View.Utils;
using FenmeVex.Locator;
using UICommons.Model;
using log4net;

namespace FenmeVex.View
{
    /// <summary>
    /// SettingsGeneralPage.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class SettingsGeneralPage : Page
    {

        private static ILog log = LogManager.GetLogger(typeof(SettingsGeneralPage).Name);
        public delegate void delLogoutClicked();
        public SettingsGeneralPage()
        {
            InitializeComponent();
            // The page binds to the DataManager singleton, so it shows the same data other views
            // change.
            DataContext = DataManager.GetInstance();
            DataManager.GetInstance().SoftWareVersion = AppUtils.getVersionSpec();

            // The password-modify button is hidden only for the two customized builds whose names
            // AppUIState supplies.
            if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().MitaRoCustomizedName) 
                || AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().ValsaZaCustomizedName))
            {
                ModifyPasswdBtn.Visibility = Visibility.Collapsed;
            }

            // On "private" builds the reset button and route panel start hidden;
            // ServerTextBlockMouseUp can still reveal the route panel.
            if (AppUtils.getVersionSpec().Equals("private"))
            {
                btn_reset_default.Visibility = Visibility.Collapsed;
                RouteStack.Visibility = Visibility.Collapsed;
            }
            Loaded += OnLoaded;
        }

        public event delLogoutClicked LogoutClicked;
        /// <summary>
        /// Holds the profile passed to onUserProfileChanged and is used only to build a default
        /// display name; mUserProfile holds the email state.
        /// </summary>
        private UserProfile userProfile = new UserProfile();
        private UserLoginInfo mLoginUserInfo = new UserLoginInfo();
        private UserProfile mUserProfile = new UserProfile();
        /// <summary>
        /// Set by the modify and verify email clicks and read later, in onRestBindEmailResult, when
        /// the verify window is created.
        /// </summary>
        private bool mIsModifyEmail = false;
        /// <summary>
        /// Counts mouse-ups on the server text; every fifth one reveals the hidden route panel.
        /// OnLoaded resets it to zero.
        /// </summary>
        private int mServerTextBlockMouseUpCount = 0;
        private DBServerRouteConfig dbConfig;

        /// <summary>
        /// Copies stored settings into the controls. It must run before the auto-login and email
        /// handlers, since they act on the mLoginUserInfo and mUserProfile it takes from
        /// AppUIState.
        /// </summary>
        public void InitAppSettingsInfo()
        {
            cbAutoAnswer.IsChecked = DataManager.GetInstance().ClientConfigs.enableAutoAnswer;
            cbCallNoDisturbance.IsChecked = DataManager.GetInstance().ClientConfigs.enableNotDisturbIncall;
            cbCallRecovery.IsChecked = DataManager.GetInstance().ClientConfigs.enableCallRecovery;
            mLoginUserInfo = AppUIState.getIntance().LoginUserInfo;
            cbShareAudio.IsChecked = AppUIState.getIntance().EnableContentAudio;
            cbAutoLogin.IsChecked = mLoginUserInfo.AutoLogin;
            DBAddressInfo addressInfo = GalvelioServiceFactory.getGalvelioService().dbGetServerAddress();
            tbServerAddress.Text = addressInfo.mServerAddress;
            tbHTTPport.Text = addressInfo.mHttpPort.ToString();
            tbHTTPsport.Text = addressInfo.mHttpsPort.ToString();
            DisplayNameTB.Text = AppUIState.getIntance().DisplayName;
            DisplayNameInputErrorHint.Visibility = Visibility.Collapsed;
            mUserProfile = AppUIState.getIntance().UserProfile;
            tbEmail.Text = mUserProfile.email;
            // Five email layouts: no email and not pub means a disabled box showing "not set" with
            // no buttons; no email and pub shows "not set" with the set button; an email and not
            // pub means a disabled box with nothing else; pub and unverified shows the verify
            // button; pub and verified shows the modify button.
            if (mUserProfile.email == null || mUserProfile.email.Length <= 0)
            {
                if (!AppUtils.s_IsPub)
                {
                    tbEmail.Width = DisplayNameTB.Width;
                    tbEmail.IsEnabled = false;

                    verifiedStatusTB.Visibility = Visibility.Visible;
                    verifiedStatusTB.Text = (string)Application.Current.FindResource("generalNotSet");
                    emailSetBtn.Visibility = Visibility.Collapsed;
                    emailVerifyBtn.Visibility = Visibility.Collapsed;
                    emailModifyBtn.Visibility = Visibility.Collapsed;
                }
                else
                {
                    verifiedStatusTB.Visibility = Visibility.Visible;
                    verifiedStatusTB.Text = (string)Application.Current.FindResource("generalNotSet");
                    emailSetBtn.Visibility = Visibility.Visible;
                    emailVerifyBtn.Visibility = Visibility.Collapsed;
                    emailModifyBtn.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (!AppUtils.s_IsPub)
                {
                    tbEmail.Width = DisplayNameTB.Width;
                    tbEmail.IsEnabled = false;
                    verifiedStatusTB.Visibility = Visibility.Collapsed;
                    emailModifyBtn.Visibility = Visibility.Collapsed;
                    emailSetBtn.Visibility = Visibility.Collapsed;
                    emailVerifyBtn.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (!mUserProfile.validate)
                    {
                        verifiedStatusTB.Text = (string)Application.Current.FindResource("generalNotVerified");
                        emailModifyBtn.Visibility = Visibility.Collapsed;
                        emailSetBtn.Visibility = Visibility.Collapsed;
                        emailVerifyBtn.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        verifiedStatusTB.Text = (string)Application.Current.FindResource("generalVerified");
                        emailModifyBtn.Visibility = Visibility.Visible;
                        emailSetBtn.Visibility = Visibility.Collapsed;
                        emailVerifyBtn.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Callback for the format check started by the email clicks. Only after it passes is the
        /// address bound. The raw text box text is sent here, not the Base64 form used for the
        /// check.
        /// </summary>
        public void onRestCheckRegisterFormatResult(RestAPIResults result)
        {
            if (result == RestAPIResults.NoError)
            {
                GalvelioServiceFactory.getGalvelioService().restBindEmail(tbEmail.Text);
                
                
                // After a bind request the address is new, so the UI moves to the unverified state
                // with the verify button until the server confirms.
                verifiedStatusTB.Text = (string)Application.Current.FindResource("generalNotVerified");
                emailModifyBtn.Visibility = Visibility.Collapsed;
                emailSetBtn.Visibility = Visibility.Collapsed;
                emailVerifyBtn.Visibility = Visibility.Visible;
            }
            else
            {
                emailInputErrorHint.Text = (string)Application.Current.FindResource("TBEmailInputErrorHint");
            }
        }
        /// <summary>
        /// On success it stores the address as unverified and dims the main window to 0.7. It then
        /// opens the verify window, passing whether this was a change of address. An existing email
        /// gets its own hint; any other error leaves the hint text as it was.
        /// </summary>
        public void onRestBindEmailResult(RestAPIResults result)
        {
            if (result == RestAPIResults.NoError)
            {
                mUserProfile.email = tbEmail.Text;
                mUserProfile.validate = false;
                AppUIState.getIntance().UserProfile = mUserProfile;

                AppUIState.getIntance().SetMainWindowShadow(0.7);
                EmailVerifyWindow emailVerifyWND = new EmailVerifyWindow(mIsModifyEmail);
                emailVerifyWND.Owner = AppUIState.getIntance().MainControlWindow;
                emailVerifyWND.Show();
            }
            else 
            {
                if (result == RestAPIResults.E_40X_600001_EmailExist)
                    emailInputErrorHint.Text = (string)Application.Current.FindResource("TBEmailExistErrorHint");
            }
        }

        /// <summary>
        /// Final step of the email chain: it records the address as verified and shows the modify
        /// button instead of set and verify.
        /// </summary>
        public void onAccessServerValidateMailSuccessed()
        {
            mUserProfile.validate = true;
            AppUIState.getIntance().UserProfile = mUserProfile;
            verifiedStatusTB.Text = (string)Application.Current.FindResource("generalVerified");
            emailModifyBtn.Visibility = Visibility.Visible;
            emailVerifyBtn.Visibility = Visibility.Collapsed;
            emailSetBtn.Visibility = Visibility.Collapsed;
        }

		/// <summary>
		/// Anonymous logins keep their display name; only signed-in users get it set and pushed to
		/// the server.
		/// </summary>
		public void onUserProfileChanged(UserProfile profile)
        {
			userProfile = profile;
            if (!AppUIState.getIntance().mAnonymousLogin) 
			    setDeskDisplayName();
        }

        /// <summary>
        /// Only an exactly empty DisplayName is replaced with the profile name plus the localized
        /// suffix; null is not. The name is then shown and sent both through REST and to the local
        /// service.
        /// </summary>
        private void setDeskDisplayName()
        {
            if (AppUIState.getIntance().DisplayName == String.Empty)
               AppUIState.getIntance().DisplayName = userProfile.displayName + (string)Application.Current.FindResource("defaultDisplayName");
            DisplayNameTB.Text = AppUIState.getIntance().DisplayName;
            GalvelioServiceFactory.getGalvelioService().restSetDisplayName(AppUIState.getIntance().DisplayName);
            GalvelioServiceFactory.getGalvelioService().setDisplayName(AppUIState.getIntance().DisplayName);
        }

        /// <summary>
        /// Runs only when the text differs from the stored name, so leaving the box unchanged sends
        /// nothing.
        /// </summary>
        private void DisplayNameTB_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!DisplayNameTB.Text.Equals(AppUIState.getIntance().DisplayName))
            {
                string destname = DisplayNameTB.Text;

                // Rejects any name containing one of ; : , = - ( ) @ # * \ [ ] { } or a CR, LF or
                // tab. For example "Room-1" fails on the hyphen.
                bool ret = Regex.IsMatch(destname, @"[\;\:\,\=\-\(\)\@\#*\\\r\n\t\]\[\}\{]+");
                string j = "[^ ]{1,}";
                // The second pattern needs at least one non-space character, so an empty or
                // all-space name also fails. On failure the hint is shown and the stored name is
                // left unchanged.
                ret = ret || !Regex.IsMatch(destname, j);
                if (ret)
                {
                    DisplayNameInputErrorHint.Visibility = Visibility.Visible;
                    return;
                }
                DisplayNameInputErrorHint.Visibility = Visibility.Collapsed;
                AppUIState.getIntance().DisplayName = destname;
                setDeskDisplayName();
            }
        }

        /// <summary>
        /// Applies the typed server address and ports. Because the new address means a new login,
        /// it then raises LogoutClicked and resets the login window.
        /// </summary>
        private void cloudServer_Click(object sender, RoutedEventArgs e)
        {
            DBAddressInfo oldAddressInfo = GalvelioServiceFactory.getGalvelioService().dbGetServerAddress();
            string serverAddress = tbServerAddress.Text;
            string httpPort = oldAddressInfo.mHttpPort.ToString();
            string httpsPort = oldAddressInfo.mHttpsPort.ToString();
            // The stored ports are compared as strings with the text boxes. If nothing changed it
            // returns early, so no logout happens.
            if (oldAddressInfo.mServerAddress == serverAddress && httpPort == tbHTTPport.Text && httpsPort == tbHTTPsport.Text)
                return;

            // An empty address falls back to GlobalDefs.ServerHost. A port that does not parse as
            // an int falls back to 80 or 443, so "abc" in the HTTP box gives 80.
            if (serverAddress == null || serverAddress == String.Empty)
                serverAddress = GlobalDefs.ServerHost;
            int i;
            if (!int.TryParse(tbHTTPport.Text, out i))
            {
                i = 80;
            }
            int j;
            if (!int.TryParse(tbHTTPsport.Text, out j))
            {
                j = 443;
            }
            // Starts from the stored info, so fields other than address and ports keep their
            // stored values.
            DBAddressInfo addressInfo = oldAddressInfo;
            addressInfo.mServerAddress = serverAddress;
            addressInfo.mHttpPort = i;
            addressInfo.mHttpsPort = j;
            AppUIState.getIntance().AddressInfo = addressInfo;
            // Storage, the service and AppUIState are all updated before the logout handlers run,
            // so the next login uses the new address.
            GalvelioServiceFactory.getGalvelioService().dbUpdateServerAddress(addressInfo);

            GalvelioServiceFactory.getGalvelioService().setServerAddress(addressInfo);

            if (LogoutClicked != null)
                LogoutClicked();

            AppUIState.getIntance().LoginWindow.InitLoginWindow();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }


        /// <summary>
        /// The mouse-up counter is reset on every load, so revealing the route panel needs five
        /// fresh clicks. The list is bound to the shared RouteItemList before the route options are
        /// requested.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            mServerTextBlockMouseUpCount = 0;
            ServerRouteList.ItemsSource = AppUIState.getIntance().RouteItemList;
            GalvelioServiceFactory.getGalvelioService().restGetRouteOptions();
        }
        /// <summary>
        /// Picks the route to select. A route stored in the local database under the user's Name
        /// wins, and that stored entry is then deleted so it applies once. Otherwise the server's
        /// current site path id is used if it is in the list.
        /// </summary>
        public void UpdateServerRouteSelected()
        {
            dbConfig = GalvelioServiceFactory.getGalvelioService().dbGetServerRouteInfo();
            string selectPathid = null;
            try
            {
                if (dbConfig != null && dbConfig.mUserSelectedSiteCode.Count > 0 
                    && AppUIState.getIntance().LoginUserInfo != null)
                {
                    // If this lookup throws, the delete below is skipped and the catch clears the
                    // choice, so the first entry is selected.
                    selectPathid = dbConfig.mUserSelectedSiteCode[AppUIState.getIntance().LoginUserInfo.Name];
                    GalvelioServiceFactory.getGalvelioService().dbDeleteServerRouteInfo();
                }
                else
                {
                    if (!string.IsNullOrEmpty(AppUIState.getIntance().routeOptions.currentSitePathId))
                    {
                        foreach (RouteItem item in AppUIState.getIntance().RouteItemList)
                        {
                            if (item.currentSitePathId.Equals(AppUIState.getIntance().routeOptions.currentSitePathId))
                            {
                                selectPathid = item.currentSitePathId;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                selectPathid = "";
            }

            // Index 0 is the default route. It is chosen when there is no id or when the id is not
            // found in RouteItemList.
            if (string.IsNullOrEmpty(selectPathid))
            {
                ServerRouteList.SelectedIndex = 0;
            }
            else
            {
                bool IsFinded = false;
                int count = 0;
                // Finds the position of the matching path id; for example a match on the third
                // item selects index 2.
                foreach (RouteItem item in AppUIState.getIntance().RouteItemList)
                {
                    if (selectPathid.Equals(item.currentSitePathId))
                    {
                        ServerRouteList.SelectedIndex = count;
                        IsFinded = true;
                        break;
                    }
                    count++;
                }
                if (!IsFinded)
                {
                    ServerRouteList.SelectedIndex = 0;
                }
            }
        }
        private void ServerTextBlockMouseUp(object sender, MouseButtonEventArgs e)
        {
            mServerTextBlockMouseUpCount++;
            // Only every fifth click reveals the panel (counts 5, 10, ...), and only while it is
            // hidden.
            if (mServerTextBlockMouseUpCount % 5 == 0 && RouteStack.Visibility != Visibility.Visible)
            {
                DBServerRouteConfig dbconfig = GalvelioServiceFactory.getGalvelioService().dbGetServerRouteInfo();
                RouteStack.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Applies the newly selected route. Any stored per-user choice is consumed first, then
        /// forceSite is cleared, and then the default or the chosen path is sent to the server.
        /// </summary>
        private void RouteChangedEventHandle(Object sender, SelectionChangedEventArgs e)
        {
            DBServerRouteConfig oldDbConfig = GalvelioServiceFactory.getGalvelioService().dbGetServerRouteInfo();

            // Skips -1 or out-of-range indexes, which occur when the selection is cleared.
            if (ServerRouteList.SelectedIndex >= 0 && ServerRouteList.SelectedIndex < ServerRouteList.Items.Count)
            {
                string countryCodeWithAccountID = "";
                if (oldDbConfig != null && oldDbConfig.mUserSelectedSiteCode.Count > 0)
                {
                    try
                    {
                        if (oldDbConfig.mUserSelectedSiteCode != null && AppUIState.getIntance().LoginUserInfo != null)
                        {
                            // This lookup uses CountryCode + "-" + Name as the key, for example
                            // "86-u1", unlike the Name-only key in UpdateServerRouteSelected. A
                            // missing key or other failure is logged and the stored entry is not
                            // deleted.
                            countryCodeWithAccountID = oldDbConfig.mUserSelectedSiteCode[AppUIState.getIntance().LoginUserInfo.CountryCode + "-" + AppUIState.getIntance().LoginUserInfo.Name];

                            foreach (RouteItem item in AppUIState.getIntance().RouteItemList)
                            {
                                // Moves the selection to the first item with the same
                                // locationOfSiteCode as the selected item.
                                if (item.locationOfSiteCode.Equals(AppUIState.getIntance().RouteItemList[ServerRouteList.SelectedIndex].locationOfSiteCode))
                                {
                                    ServerRouteList.SelectedItem = item;
                                    break;
                                }
                            }
                            GalvelioServiceFactory.getGalvelioService().dbDeleteServerRouteInfo();
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                    }
                    finally
                    {

                    }
                }
                // Clears any forced site before setting a route, so the route option below
                // applies.
                GalvelioServiceFactory.getGalvelioService().SetJsonConfig("{\"forceSite\":\"\"}");

                // Index 0 is the default entry and maps to the default route option; any other
                // index sends that item's currentSitePathId.
                if (ServerRouteList.SelectedIndex == 0)
                {
                    GalvelioServiceFactory.getGalvelioService().restSetDefaultRouteOption();
                }
                else
                {
                    string params1 = AppUIState.getIntance().RouteItemList[ServerRouteList.SelectedIndex].currentSitePathId;
                    GalvelioServiceFactory.getGalvelioService().restSetRouteSelectedOption(AppUIState.getIntance().RouteItemList[ServerRouteList.SelectedIndex].currentSitePathId);
                }
                // Records the route's display name so the network test shows the route now in use.
                NetTestData.GetInstance().CurrentServerRoute =
                    AppUIState.getIntance().RouteItemList[ServerRouteList.SelectedIndex].displayName;

            }
        }
        /// <summary>
        /// Resets only the address to GlobalDefs.ServerHost. The ports shown come from a new
        /// DBAddressInfo, and, unlike cloudServer_Click, no logout is raised.
        /// </summary>
        private void RestoreBtn_Click(object sender, RoutedEventArgs e)
        {
            DBAddressInfo addressInfo = new DBAddressInfo();
            addressInfo.mServerAddress = GlobalDefs.ServerHost;
            GalvelioServiceFactory.getGalvelioService().dbUpdateServerAddress(addressInfo);

            GalvelioServiceFactory.getGalvelioService().setServerAddress(addressInfo);
            AppUIState.getIntance().AddressInfo = addressInfo;

            tbServerAddress.Text = addressInfo.mServerAddress;
            tbHTTPport.Text = addressInfo.mHttpPort.ToString();
            tbHTTPsport.Text = addressInfo.mHttpsPort.ToString();
        }

        private void cbShareAudio_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().EnableContentAudio = (bool)cbShareAudio.IsChecked;
        }

        /// <summary>
        /// Turning auto-login on also turns on password storing, because auto-login needs the saved
        /// password. Turning it off leaves StorePassword as it was.
        /// </summary>
        private void cbAutoLogin_Click(object sender, RoutedEventArgs e)
        {
            mLoginUserInfo.AutoLogin = (bool)cbAutoLogin.IsChecked;
            if (mLoginUserInfo.AutoLogin)
            {
                mLoginUserInfo.StorePassword = true;
                ViewModelLocator.Instance.LoginVM.IsAutoLogin = true;
            }
            else
            {
                ViewModelLocator.Instance.LoginVM.IsAutoLogin = false;
            }
            AppUIState.getIntance().LoginUserInfo = mLoginUserInfo;
            DBLoginUserInfo dbloginUserInfo = new DBLoginUserInfo();
            dbloginUserInfo.userID = mLoginUserInfo.Name;
            dbloginUserInfo.storePassword = mLoginUserInfo.StorePassword;
            dbloginUserInfo.autoLogin = mLoginUserInfo.AutoLogin;
            dbloginUserInfo.date = mLoginUserInfo.LoginDate;
            // The login password is saved in protected form only while storing is on; otherwise an
            // empty string is written, clearing any stored password.
            if (mLoginUserInfo.StorePassword)
            {
                dbloginUserInfo.password = VellaLix.Utils.Common.PasswordProtection.protect(AppUIState.getIntance().LoginPassword);
            }
            else
            {
                dbloginUserInfo.password = String.Empty;
            }
            GalvelioServiceFactory.getGalvelioService().dbUpdateLoginUser(dbloginUserInfo);
        }
        private void PasswordModifyBtn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().OpenPasswordModifyWindow(true);
        }

        private void SwitchAccountBtn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().SetMainWindowShadow(0.7);
            LogoutWindow logoutWND = new LogoutWindow();
            logoutWND.YesClicked += new LogoutWindow.delYesClicked(LogoutDlgYesClicked);
            logoutWND.Owner = AppUIState.getIntance().MainControlWindow;
            logoutWND.Show();
        }
        /// <summary>
        /// Shared by the logout dialog and the proxy window: confirming either one raises
        /// LogoutClicked.
        /// </summary>
        private void LogoutDlgYesClicked()
        {
            if (LogoutClicked != null)
                LogoutClicked();
        }

        private void ProxyBtn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().SetMainWindowShadow(0.7);
            ProxySetWindow proxyWindow = AppUIState.getIntance().ProxySetWindow;
            proxyWindow.Owner = AppUIState.getIntance().MainControlWindow;
            proxyWindow.YesClicked += new ProxySetWindow.delYesClicked(LogoutDlgYesClicked);
            AppUIState.getIntance().OpenProxySetWindow();
        }

        private void NetTestBtn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().SetMainWindowShadow(0.7);
            NetTestWindow netTestWND = new NetTestWindow();
            netTestWND.Owner = AppUIState.getIntance().MainControlWindow;
            netTestWND.Show();
        }

        /// <summary>
        /// Needs a non-empty address containing "@", so "ab" shows the hint. The check is sent only
        /// when the address differs from the profile email, and it is Base64 of the bytes in the
        /// platform default encoding.
        /// </summary>
        private void modifyEmail_Click(object sender, RoutedEventArgs e)
        {
            string mailaddr = tbEmail.Text;
            if (mailaddr.Length <= 0 || mailaddr.IndexOf("@") == -1)
            {
                emailInputErrorHint.Text = (string)Application.Current.FindResource("TBEmailInputErrorHint");
            }
            else
            {
                emailInputErrorHint.Text = "";
                if (mUserProfile.email == null || !mUserProfile.email.Equals(mailaddr))
                {
                    byte[] b = Encoding.Default.GetBytes(mailaddr);
                    string bindemail = Convert.ToBase64String(b);
                    mIsModifyEmail = true;
                    GalvelioServiceFactory.getGalvelioService().restCheckRegisterFormat(0, bindemail);
                }
            }
        }

        /// <summary>
        /// Same check as modifyEmail_Click, but it is sent even when the address is unchanged, and
        /// it marks the flow as a verification rather than a change of address.
        /// </summary>
        private void verifyEmail_Click(object sender, RoutedEventArgs e)
        {
            string mailaddr = tbEmail.Text;
            if (mailaddr.Length <= 0 || mailaddr.IndexOf("@") == -1)
            {
                emailInputErrorHint.Text = (string)Application.Current.FindResource("TBEmailInputErrorHint");
            }
            else
            {
                emailInputErrorHint.Text = "";
                byte[] b = Encoding.Default.GetBytes(mailaddr);
                string bindemail = Convert.ToBase64String(b);
                mIsModifyEmail = false;
                GalvelioServiceFactory.getGalvelioService().restCheckRegisterFormat(0, bindemail);
            }
        }

        /// <summary>
        /// The local option is updated before the request and whatever the result. Auto-answer is
        /// sent as "1" or "0", so checking it sends {"autoAnswer":"1"}.
        /// </summary>
        private void cbAutoAnswer_Click(object sender, RoutedEventArgs e)
        {
            bool enableAutoAnswer = (bool)cbAutoAnswer.IsChecked;
            //update setting stuff
            string autoAnswerStr = "{\"autoAnswer\":\"" + (enableAutoAnswer ? "1" : "0") + "\"}";
            DataManager.GetInstance().ClientConfigs.enableAutoAnswer = enableAutoAnswer;
            GalvelioServiceFactory.getGalvelioService().restSetDeviceConfig(autoAnswerStr);
        }

        private void cbCallNoDisturbance_Click(object sender, RoutedEventArgs e)
        {
            bool enableNotDisturbIncall = (bool)cbCallNoDisturbance.IsChecked;

            // Unlike auto-answer, this value is sent as the string "true" or "false", for example
            // {"noDisturbIncall":"true"}.
            string notDisturbIncallStr = "{\"noDisturbIncall\":\"" + (enableNotDisturbIncall ? "true" : "false") + "\"}";
            DataManager.GetInstance().ClientConfigs.enableNotDisturbIncall = enableNotDisturbIncall;
            GalvelioServiceFactory.getGalvelioService().restSetDeviceConfig(notDisturbIncallStr);
        }

        private void cbCallRecovery_Click(object sender, RoutedEventArgs e)
        {
            bool enableCallRecovery = (bool)cbCallRecovery.IsChecked;

            // As with do-not-disturb, the string "true" or "false" is sent and the local option is
            // set without waiting for the server.
            string callRecoveryStr = "{\"enableCallRecovery\":\"" + (enableCallRecovery ? "true" : "false") + "\"}";
            DataManager.GetInstance().ClientConfigs.enableCallRecovery = enableCallRecovery;
            GalvelioServiceFactory.getGalvelioService().restSetDeviceConfig(callRecoveryStr);
        }

        /// <summary>
        /// Hover highlight: it swaps the border brush to the "over" resource, and MouseLeave puts
        /// back the default brush.
        /// </summary>
        private void border_MouseEnter(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            border.BorderBrush = (Brush)(FindResource("DefaultBorderOverColor"));
        }

        private void border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            border.BorderBrush = (Brush)(FindResource("defaultBorderBrush"));
        }

    }
}
