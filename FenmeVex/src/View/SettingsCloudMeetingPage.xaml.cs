/*
 * Edits the settings of the user's cloud meeting room. The constructor registers the page with
 * DataManager, uses DataManager as the binding context, and fills the mute-mode choices. OnLoaded
 * copies the room from AppUIState into the controls, asks the service for the meeting count, and
 * builds the allow-call-in choices, whose number depends on enterprise membership. It also clears
 * the password error state. Every edit handler ends in SetCloudMeetingConfig, which writes the
 * controls back into the room, stores it in AppUIState and sends it with restModifyCloudMeeting.
 * It does this only when the page is loaded and both passwords are valid.
 */
using log4net;
using FenmeVex.View.Utils;
using FenmeVex.ViewModel;
using VellaLix.Module.RestAPI;
using VellaLix.Service;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace FenmeVex.View
{
    /// <summary>
    /// SettingsCloudMeetingPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsCloudMeetingPage : Page
    {
        /// <summary>
        /// Replaced in OnLoaded by the room from AppUIState; SetCloudMeetingConfig fills it from
        /// the controls and stores it back there.
        /// </summary>
        private CloudMeetingRoom mCloudMeetingRoom = new CloudMeetingRoom();

        /// <summary>
        /// Set by the password LostFocus handlers; while either flag is true, SetCloudMeetingConfig
        /// saves nothing.
        /// </summary>
        private bool mCallMeetingPasswordInvaild = false;
        private bool mHostMeetingPasswordInvaild = false;
        /// <summary>
        /// Allow-call-in choices rebuilt on each load: three entries for enterprise users, two
        /// otherwise; its Count drives the scope-to-index mapping in OnLoaded.
        /// </summary>
        private List<string> list = null;

        public SettingsCloudMeetingPage()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
            DataManager.GetInstance().registerCloudMeetingSettingPage(this);
            this.DataContext = DataManager.GetInstance();

            // The item order is the mapping to autoMute, which is read and written as the plain
            // SelectedIndex: 0 intelligent mute, 1 mute all, 2 unmute.
            this.MuteModeCB.Items.Clear();
            this.MuteModeCB.Items.Add((string)Application.Current.FindResource("cloudMeetingSetIntelligentMute"));
            this.MuteModeCB.Items.Add((string)Application.Current.FindResource("cloudMeetingSetAllMute"));
            this.MuteModeCB.Items.Add((string)Application.Current.FindResource("cloudMeetingSetUnMute"));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Enterprise users see the combined-count label and no buy button; other users see the
            // in-enterprise count and the buy button.
            if (AppUIState.getIntance().UserInEnterprise)
            {
                inenterprise_num.Visibility = Visibility.Collapsed;//企业内可用会议个数
                notinenterprice_num.Visibility = Visibility.Visible;//企业内+企业外可用会议个数

                buy.Visibility = Visibility.Collapsed;
            }
            else
            {
                inenterprise_num.Visibility = Visibility.Visible;
                notinenterprice_num.Visibility = Visibility.Collapsed;

                buy.Visibility = Visibility.Visible;
            }
            mCloudMeetingRoom = AppUIState.getIntance().CloudMeetingRoom;
            GalvelioServiceFactory.getGalvelioService().restGetcloudMeetingNum(mCloudMeetingRoom.meetingNumber);

            list = new List<string>();
            // The all-contacts entry is inserted in the middle only for enterprise users, so the
            // non-anonymous entry is at index 2 inside an enterprise and at index 1 outside.
            list.Add((string)Application.Current.FindResource("cloudMeetingSetAllowCallInAll"));
            if (AppUIState.getIntance().UserInEnterprise)
            {
                list.Add((string)Application.Current.FindResource("cloudMeetingSetAllowCallInAllContacts"));
            }
            list.Add((string)Application.Current.FindResource("cloudMeetingSetAllowCallInNonAnonymous"));
            AllowCallInCB.ItemsSource = list;

            tbCloudMeetingName.Text = mCloudMeetingRoom.displayName;
            tbCloudMeetingCallPassword.Text = mCloudMeetingRoom.password;
            tbCloudMeetingHostPassword.Text = mCloudMeetingRoom.meetingControlPassword;
            // supportHold is an integer where 1 means checked; the other flags are strings
            // compared with "true", except onlyMainImage, which uses "1".
            cbOnhold.IsChecked = (mCloudMeetingRoom.configs.supportHold == 1);

            cb_SHOW_RECORD_TIP.IsChecked = (mCloudMeetingRoom.configs.showRecordTip == "true");
            cb_HIGH_RESOLUTION_RECORD.IsChecked = (mCloudMeetingRoom.configs.hrRecord == "true");
            cb_ONLY_MAIN_IMAGE.IsChecked = (mCloudMeetingRoom.configs.onlyMainImage == "1");
            cb_ADD_DEVICE_NAME.IsChecked = (mCloudMeetingRoom.configs.addDeviceName == "true");
            cb_transcription.IsChecked = (mCloudMeetingRoom.configs.transcription == "true");
            cb_subtitle.IsChecked = (mCloudMeetingRoom.configs.subtitle == "true");
            // A section is hidden only when defaultDisplay is true and its own flag is false; when
            // configDisplays is null, both sections keep their XAML visibility.
            if(null != mCloudMeetingRoom.configDisplays)
            {
                if(mCloudMeetingRoom.configDisplays.defaultDisplay
                    && !mCloudMeetingRoom.configDisplays.transcription)
                {
                    sp_transcription.Visibility = Visibility.Collapsed;
                }
                else
                {
                    sp_transcription.Visibility = Visibility.Visible;
                }
                if (mCloudMeetingRoom.configDisplays.defaultDisplay
                    && !mCloudMeetingRoom.configDisplays.subtitle)
                {
                    sp_subtitle.Visibility = Visibility.Collapsed;
                }
                else
                {
                    sp_subtitle.Visibility = Visibility.Visible;
                }
            }
            // The loaded passwords are copied into DataManager so anything bound to it shows the
            // stored values before any edit.
            DataManager.GetInstance().CloudMeetingCallPassword = this.tbCloudMeetingCallPassword.Text;
            DataManager.GetInstance().CloudMeetingHostPassword = this.tbCloudMeetingHostPassword.Text;
            this.MuteModeCB.SelectedIndex = mCloudMeetingRoom.autoMute;

            // Maps allowCallScope to a list index: "1" gives 0, and "2" gives 1 with three entries
            // or 0 with two. Any other number gives the last entry. For example, a non-enterprise
            // user with scope "3" gets index 1, which is non-anonymous.
            if (!string.IsNullOrEmpty(mCloudMeetingRoom.configs.allowCallScope))
            {
                if (int.Parse(mCloudMeetingRoom.configs.allowCallScope) == 1)
                {
                    AllowCallInCB.SelectedIndex = 0;
                }
                else if (int.Parse(mCloudMeetingRoom.configs.allowCallScope) == 2)
                {
                    if (list.Count == 2)
                    {
                        AllowCallInCB.SelectedIndex = 0;
                    }
                    else
                    {
                        AllowCallInCB.SelectedIndex = 1;
                    }
                }
                else
                {
                    AllowCallInCB.SelectedIndex = list.Count - 1;
                }
            }
            else
            {
                // A missing or empty scope selects the first entry, allow everyone.
                AllowCallInCB.SelectedIndex = 0;
            }

            // Clears error state left from an earlier visit so a stale invalid flag does not block
            // saving the reloaded values.
            mCallMeetingPasswordInvaild = false;
            mHostMeetingPasswordInvaild = false;

            CallMeetingPasswdHint.Visibility = Visibility.Collapsed;
            HostMeetingPasswordHint.Visibility = Visibility.Collapsed;

            // The "private" version spec hides the meeting capacity section.
            if (AppUtils.getVersionSpec().Equals("private"))
            {
                SpMeetingCapacity.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns without sending anything before the page is loaded or while either password is
        /// flagged invalid, so the room keeps its previous values in those cases.
        /// </summary>
        public void SetCloudMeetingConfig()
        {
            if (!this.IsLoaded) return;
            if (!mCallMeetingPasswordInvaild && !mHostMeetingPasswordInvaild)
            {
                mCloudMeetingRoom.displayName = tbCloudMeetingName.Text;
                mCloudMeetingRoom.password = tbCloudMeetingCallPassword.Text;
                mCloudMeetingRoom.meetingControlPassword = tbCloudMeetingHostPassword.Text;
                mCloudMeetingRoom.autoMute = this.MuteModeCB.SelectedIndex;
                mCloudMeetingRoom.configs.supportHold = (cbOnhold.IsChecked == true) ? 1 : 0;
                mCloudMeetingRoom.configs.addDeviceName = (cb_ADD_DEVICE_NAME.IsChecked == true) ? "true" : "false";
                mCloudMeetingRoom.configs.hrRecord = (cb_HIGH_RESOLUTION_RECORD.IsChecked == true) ? "true" : "false";
                mCloudMeetingRoom.configs.onlyMainImage = (cb_ONLY_MAIN_IMAGE.IsChecked == true) ? "1":"0";
                // Transcription and subtitle are written back only when configDisplays exists and
                // defaultDisplay is true; otherwise the loaded strings are kept.
                if (null != mCloudMeetingRoom.configDisplays && mCloudMeetingRoom.configDisplays.defaultDisplay )
                {
                    mCloudMeetingRoom.configs.transcription = (cb_transcription.IsChecked == true) ? "true":"false";
                    mCloudMeetingRoom.configs.subtitle = (cb_subtitle.IsChecked == true) ? "true" : "false";
                }
                // The record-tip checkbox also sets DataManager.ShowRecordTip, so bound elements
                // show or hide the tip at once.
                if (cb_SHOW_RECORD_TIP.IsChecked == true)
                {
                    mCloudMeetingRoom.configs.showRecordTip = "true";
                    DataManager.GetInstance().ShowRecordTip = Visibility.Visible;
                }
                else
                {
                    mCloudMeetingRoom.configs.showRecordTip = "false";
                    DataManager.GetInstance().ShowRecordTip = Visibility.Collapsed;
                }

                // Inverse of the load mapping. Index 0 gives "1". Index 1 gives "2" inside an
                // enterprise and "3" outside, because there it is the non-anonymous entry. Index 2
                // gives "3". No selection (-1) leaves the scope unchanged.
                switch (AllowCallInCB.SelectedIndex)
                {
                    case 0:     //所有人（Allow to call in All People）
                        mCloudMeetingRoom.configs.allowCallScope = "" + 1;
                        break;
                    case 1:
                        if (AppUIState.getIntance().UserInEnterprise)
                        {
                            mCloudMeetingRoom.configs.allowCallScope = "" + 2;
                        }
                        else
                        {
                            mCloudMeetingRoom.configs.allowCallScope = "" + 3;
                        }
                        break;
                    case 2:
                        mCloudMeetingRoom.configs.allowCallScope = "" + 3;
                        break;
                    default:
                        break;
                }
                DataManager.GetInstance().CloudMeetingCallPassword = this.tbCloudMeetingCallPassword.Text;
                DataManager.GetInstance().CloudMeetingHostPassword = this.tbCloudMeetingHostPassword.Text;
                // Stored back into AppUIState before the request so the next OnLoaded shows the
                // edited values.
                AppUIState.getIntance().CloudMeetingRoom = mCloudMeetingRoom;
                GalvelioServiceFactory.getGalvelioService().restModifyCloudMeeting(mCloudMeetingRoom);
            }
        }

        private void tbCloudMeetingName_LostFocus(object sender, RoutedEventArgs e)
        {
            SetCloudMeetingConfig();
        }

        private void tbCloudMeetingCallPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            string password = this.tbCloudMeetingCallPassword.Text;
            // A password is accepted when it is empty or exactly six characters matching the
            // all-digits pattern; for example "012345" passes, while "12345" and "12a456" show the
            // hint and block saving.
            bool isNum = System.Text.RegularExpressions.Regex.IsMatch(password, @"^[0-9]\d*$");
            int length = password.Length;
            if (length == 0 || (length == 6 && isNum))
            {
                mCallMeetingPasswordInvaild = false;
                CallMeetingPasswdHint.Visibility = Visibility.Collapsed;
            }
            else
            {
                mCallMeetingPasswordInvaild = true;
                CallMeetingPasswdHint.Visibility = Visibility.Visible;
            }
            // Validation runs first so the flag reflects the current text when
            // SetCloudMeetingConfig checks it.
            SetCloudMeetingConfig();
        }

        private void tbCloudMeetingHostPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            string password = this.tbCloudMeetingHostPassword.Text;
            // Same empty-or-six-digits rule as the call password, kept in its own flag and hint.
            bool isNum = System.Text.RegularExpressions.Regex.IsMatch(password, @"^[0-9]\d*$");
            int length = password.Length;
            if (length == 0 || (length == 6 && isNum))
            {
                mHostMeetingPasswordInvaild = false;
                HostMeetingPasswordHint.Visibility = Visibility.Collapsed;
            }
            else
            {
                mHostMeetingPasswordInvaild = true;
                HostMeetingPasswordHint.Visibility = Visibility.Visible;
            }
            SetCloudMeetingConfig();
        }

        private void MuteModeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetCloudMeetingConfig();
        }

        private void cbOnhold_Click(object sender, RoutedEventArgs e)
        {
            SetCloudMeetingConfig();
        }

        private void cb_HIGH_RESOLUTION_RECORD_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void AllowCallInCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetCloudMeetingConfig();
        }

        private void HandlePurchaseUpgrateClick(object sender, RoutedEventArgs e)
        {
            // Opens the purchase address from DataManager's meeting-count data through the shell.
            System.Diagnostics.Process.Start(DataManager.GetInstance().CloudMeetingNumVO.jdUrl);
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
