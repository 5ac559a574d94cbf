/*
 * Hosts a single EnterpriseContacts page and passes events from the service layer to its
 * ContactPageViewModel, which every method gets by casting that page's DataContext. When the page
 * is shown, it fills the list from devices already in memory or from the database, then asks the
 * service for a fresh enterprise contact list. Contact responses are handled on AppDispatcher and
 * decide whether to reload from the database or redraw from memory.
 */
using FenmeVex.ViewModel;
using VellaLix.Module.RestAPI;
using VellaLix.Service;
using System;
using System.Windows;
using System.Windows.Controls;
using log4net;
using System.Windows.Threading;

namespace FenmeVex.View
{
    /// <summary>
    /// Interaction logic for contactsPage.xaml
    /// </summary>
    public partial class ContactsPage : Page
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ContactsPage).Name);

        object pageObj = null;

        /// <summary>
        /// The casts below need this page's DataContext to be a ContactPageViewModel; any other
        /// type would throw InvalidCastException.
        /// </summary>
        EnterpriseContacts mEnterpriseContacts = new EnterpriseContacts();

        public ContactsPage()
        {
            InitializeComponent();
            DataContext = DataManager.GetInstance();
            this.JoinConferenceBtn_Click(null, null);
        }

        public void Init()
        {
            JoinConferenceBtn_Click(null, null);
        }

        /// <summary>
        /// NoCallFunction is copied first, so the view model already has the current flag when it
        /// handles the profile.
        /// </summary>
        public void onUserProfileChanged(UserProfile userProfile)
        {
            ((ContactPageViewModel)(mEnterpriseContacts.DataContext)).NoCallFunction = AppUIState.getIntance().mNoCallFunction;
            ((ContactPageViewModel)(mEnterpriseContacts.DataContext)).onUserProfileChanged(userProfile);
        }

        public void onCallUrlInfo(CallUrlInfoResponse urlInfo, RestAPIResults err)
        {
            ((ContactPageViewModel)(mEnterpriseContacts.DataContext)).onCallUrlInfo(urlInfo, AppUIState.getIntance().CallType, err);
        }

        public void onEnterContactsEvent(EntContResponse enterpriseContacts, RestAPIResults err)
        {
            // BeginInvoke queues the work on the app dispatcher and returns at once, so the caller
            // does not wait for the list to update.
            AppUIState.getIntance().AppDispatcher.BeginInvoke(new Action(() =>
            {
                // The database is reloaded when updateContactInfo returns true or when there are
                // no devices; for example, false with 5 devices only redraws from Devices.
                if (((ContactPageViewModel)(mEnterpriseContacts.DataContext)).updateContactInfo(enterpriseContacts, err) ||
                    ((ContactPageViewModel)(mEnterpriseContacts.DataContext)).Devices.Count == 0)
                {
                    ((ContactPageViewModel)(mEnterpriseContacts.DataContext)).getContactFromDatabase();
                }
                else
                {
                    ((ContactPageViewModel)(mEnterpriseContacts.DataContext)).updateDisplayFromDevices();
                }

                // If the list is still empty after that, the stored version is reset to zero,
                // which the log line says forces a full update of the list.
                if (((ContactPageViewModel)(mEnterpriseContacts.DataContext)).Devices.Count == 0)
                {
                    log.Warn("reset dbconnact version to 0, then force update contact list.");
                    ((ContactPageViewModel)(mEnterpriseContacts.DataContext)).updataDBContactVersion2Zero();
                }
            }));
        }

        public void setServerConnected(bool bConnected)
        {
            ((ContactPageViewModel)(mEnterpriseContacts.DataContext)).ServerConnected = bConnected;
        }

        private void reset_status()
        {
            JoinConferenceBtn.Visibility = Visibility.Visible;
            JoinConferenceOnBtn.Visibility = Visibility.Hidden;
        }

        private void JoinConferenceBtn_Click(object sender, RoutedEventArgs e)
        {
            reset_status();
            JoinConferenceBtn.Visibility = Visibility.Collapsed;
            JoinConferenceOnBtn.Visibility = Visibility.Visible;
            pageObj = mEnterpriseContacts;
            PageFrame.NavigationService.Navigate(mEnterpriseContacts);
            // The list refresh is queued on the dispatcher, so it runs after the navigation call
            // has returned.
            AppUIState.getIntance().AppDispatcher.BeginInvoke(new Action(() =>
            {
                ((ContactPageViewModel)(mEnterpriseContacts.DataContext)).GetContactListSta = 0;
                if (((ContactPageViewModel)(mEnterpriseContacts.DataContext)).Devices.Count > 0)
                {
                    ((ContactPageViewModel)(mEnterpriseContacts.DataContext)).updateDisplayFromDevices();
                }
                else
                {
                    ((ContactPageViewModel)(mEnterpriseContacts.DataContext)).getContactFromDatabase();
                }
                // The local list is shown first, and only then is a fresh enterprise contact list
                // requested from the service.
                GalvelioServiceFactory.getGalvelioService().restGetEnterpriseContacts();

            }));
        }
    }
}
