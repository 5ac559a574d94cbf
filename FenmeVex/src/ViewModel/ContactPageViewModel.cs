/*
 * Keeps the contact page's state: the enterprise contact list, the rows shown for it, the search
 * filter, the signed-in user's profile and the outgoing call state. Contacts reach the view model
 * through updateContactInfo, which writes server data into the local database;
 * getContactFromDatabase then rebuilds the Devices and Devices4Display collections from that
 * database. Devices holds every contact once, while Devices4Display is the list the view binds to,
 * with title rows added and ordered as groups, then devices, then users by initial letter, with
 * "#" last. Portrait downloads, search text, group selection and device list changes all rebuild
 * Devices4Display. Callbacks from other threads are marshalled onto the application dispatcher
 * before they touch bound state.
 */
using System;
using GalaSoft.MvvmLight;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using VellaLix.Service;
using VellaLix.Service.Types;
using System.Text.RegularExpressions;
using System.Linq;
using System.Windows;
using System.Timers;

namespace FenmeVex.ViewModel
{
    class ContactPageViewModel : ObservableObject
    {
        /// <summary>
        /// One static logger for every instance, named with the class's short name rather than its
        /// full name.
        /// </summary>
        static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ContactPageViewModel).Name);

        /// <summary>
        /// Full contact set with one entry per contact and no title rows; it is the source that
        /// searches and group views read from.
        /// </summary>
        private ObservableCollection<DeviceDetail> devices;
        /// <summary>
        /// Rows bound to the view: title rows (ListTitle true, type EDTUnknown, empty id) mixed
        /// with contact rows, in display order.
        /// </summary>
        private ObservableCollection<DeviceDetail> devices4Display;
        /// <summary>
        /// Not read or written by any member shown here.
        /// </summary>
        private ObservableCollection<CallRecord> matchRecord = new ObservableCollection<CallRecord>();
        private ObservableCollection<CallRecord> callRecord;
        private string searchNumber = String.Empty;
        /// <summary>
        /// Set only through CurrentRecord, which ignores null, or cleared directly in reset.
        /// </summary>
        private CallRecord currentRecord;
        private UserCallState mCallState = UserCallState.CallStateInit;
        private Regex nonNumberRegex = new Regex("[^0-9]+");
        /// <summary>
        /// Maps a group id to the ids of its members; getContactFromDatabase fills it,
        /// updateContactInfo compares against it and updateGroupShowList reads it.
        /// </summary>
        private Dictionary<string, List<string>> mGroupUserIds = new Dictionary<string, List<string>>();
        private bool mServerConnected = true;
        /// <summary>
        /// Set from Devices.Count and mFirstDownLoadContact after each rebuild, so 2 is reported
        /// only once a download attempt has finished and still nothing is stored.
        /// </summary>
        private int mGetContactListSta = 0; // 0:no contacter, 1:contacter exist, 2:get contacter fail
        /// <summary>
        /// Stays true until the first updateContactInfo call, so an empty list before then shows as
        /// "no contact" (0) rather than a failure (2).
        /// </summary>
        private bool mFirstDownLoadContact = true;
        /// <summary>
        /// Milliseconds a failed-to-get-URL call state is shown before the timer puts it back to
        /// CallStateInit.
        /// </summary>
        private const int FAILURE_CLEAN_INTERVAL = 5000;

        // user profile
        private string mUserID = String.Empty;
        private string mUserDisplayName = string.Empty;
        private string mUserNumber = String.Empty;
        private string mRoundPicture = String.Empty;
        /// <summary>
        /// Starts as the shared default contact image resource; reset puts the same resource back.
        /// </summary>
        private BitmapImage mRoundImage = (BitmapImage)(System.Windows.Application.Current.FindResource("imageDefaulContact"));
        private bool mNumberValidate = true;

        /// <summary>
        /// Localised title text for the group section; also used as the dictionary key for that
        /// section in updateDisplayFromDevices.
        /// </summary>
        private string mGroup = (string)(System.Windows.Application.Current.FindResource("entGroup"));
        /// <summary>
        /// Localised title text for the section that holds galvelio, h323, bruce and tvbox devices.
        /// </summary>
        private string mGalvelio = (string)(System.Windows.Application.Current.FindResource("entGalvelio"));
        /// <summary>
        /// Copied into each DeviceDetail when it is created, so a later change does not reach
        /// details that already exist until the lists are rebuilt.
        /// </summary>
        private bool mNoCallFunction = false;
        const int MAX_CALL_RECORD_COUNT = 128;

        private string mSeletedGroupName = String.Empty;
        private bool mSeletedGroup = false;

        /// <summary>
        /// Only one failure timer exists at a time; null means none is pending.
        /// </summary>
        private Timer failureCleanTimer = null;

        /// <summary>
        /// Only the three collections are created here; user data and contacts arrive later through
        /// onUserProfileChanged, updateContactInfo and getContactFromDatabase.
        /// </summary>
        public ContactPageViewModel()
        {
            devices = new ObservableCollection<DeviceDetail>();
            devices4Display = new ObservableCollection<DeviceDetail>();
            callRecord = new ObservableCollection<CallRecord>();
        }
        
        #region bitmap decode

        /// <summary>
        /// Download callback for call-record portraits: only the first record whose peer portrait
        /// URL matches is updated, then the loop stops.
        /// </summary>
        private void onCallRecordBitmapDownloadCompleted(String url, String localFileName)
        {
            foreach (CallRecord record in callRecord)
            {
                if (url != null && record.Peer.PortrailUrl.Equals(url))
                {
                    log.Info("update portrait in call record " + url);
                    // Invoke waits until the dispatcher has set the image, because BitmapImage and
                    // bound properties belong to the UI thread.
                    AppUIState.getIntance().AppDispatcher.Invoke(new Action(() =>
                    {
                        record.Image = decodeImage(localFileName);
                    }));
                    break;
                }
            }
        }


        /// <summary>
        /// Loads a local file as a BitmapImage from an absolute URI; if building or loading it
        /// throws, for example on a relative path, the default contact image resource is returned
        /// instead.
        /// </summary>
        private BitmapImage decodeImage(string fileName)
        {
            BitmapImage bitmap = (BitmapImage)(System.Windows.Application.Current.FindResource("imageDefaulContact"));
            try
            {
                // The default loaded above is replaced at once, so it only matters if the first
                // line in the try block throws.
                bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(fileName, UriKind.Absolute);
                bitmap.EndInit();
            }
            catch (Exception ex)
            {
                log.Warn("fail to decode image after download " + fileName, ex);
                bitmap = (BitmapImage)(System.Windows.Application.Current.FindResource("imageDefaulContact"));
            }

            return bitmap;
        }
        #endregion
        
        #region properties
        /// <summary>
        /// Sets and gets the Devices property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<DeviceDetail> Devices
        {
            get
            {
                return devices;
            }

            set
            {
                // Replaces the collection reference and notifies; bindings to the old collection
                // move to the new one.
                devices = value;
                RaisePropertyChanged("Devices");
            }
        }

        public bool NoCallFunction
        {
            get
            {
                return mNoCallFunction;
            }

            set
            {
                // Equal values return early so no change event is raised.
                if (value == mNoCallFunction)
                    return;
                mNoCallFunction = value;
                RaisePropertyChanged("NoCallFunction");
            }
        }

        /// <summary>
        /// Sets and gets the SeletedGroupName property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string SeletedGroupName
        {
            get
            {
                return mSeletedGroupName;
            }

            // Setting a non-empty group name also turns SeletedGroup on; setting String.Empty
            // turns it off, which clearAllContactData and getContactFromDatabase use to leave
            // group view.
            set
            {
                mSeletedGroupName = value;
                SeletedGroup = mSeletedGroupName != String.Empty;
                RaisePropertyChanged("SeletedGroupName");
            }
        }
        /// <summary>
        /// Sets and gets the SeletedGroup property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool SeletedGroup
        {
            get
            {
                return mSeletedGroup;
            }

            set
            {
                // Raises the change event on every set, even when the value is unchanged.
                mSeletedGroup = value;
                RaisePropertyChanged("SeletedGroup");
            }
        }
        /// <summary>
        /// Sets and gets the Devices4Display property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<DeviceDetail> Devices4Display
        {
            get
            {
                return devices4Display;
            }

            set
            {
                devices4Display = value;
                RaisePropertyChanged("Devices4Display");
            }
        }

        /// <summary>
        /// Sets and gets the CallState property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public UserCallState CallState
        {
            get
            {
                return mCallState;
            }

            // Entering CAllStateFailToGetUrl starts the one-shot failure timer; any other state
            // stops and discards it, so a pending reset never fires after the call state has moved
            // on.
            set
            {
                // Because equal values return here, a second failure while already failed neither
                // restarts nor extends the timer.
                if (value == mCallState)
                {
                    return;
                }
                
                mCallState = value;
                RaisePropertyChanged("CallState");

                if (mCallState == UserCallState.CAllStateFailToGetUrl)
                {
                    startFailureStartTimer();
                }
                else
                {
                    stopFailureStartTimer();
                }
            }
        }

        /// <summary>
        /// Sets and gets the CurrentRecord property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public CallRecord CurrentRecord
        {
            get
            {
                return currentRecord;
            }

            set
            {
                // Null is ignored, so reset clears currentRecord through the field instead of this
                // setter.
                if (null != value)
                {
                    currentRecord = value;
                    RaisePropertyChanged("CurrentRecord");
                    // Selecting a record copies its peer number into the search box, which filters
                    // Devices4Display to matching contacts.
                    SearchString = CurrentRecord.Peer.Number;
                }
            }
        }

        /// <summary>
        /// Sets and gets the RoundImage property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public BitmapImage RoundImage
        {
            get
            {
                return mRoundImage;
            }

            set
            {
                // Null is ignored so the bound image is never cleared to nothing.
                if (value != null)
                {
                    mRoundImage = value;
                    RaisePropertyChanged("RoundImage");
                }
            }
        }
        #endregion

        /// <summary>
        /// Empties both in-memory lists, leaves group view and clears the enterprise contact and
        /// group-membership tables in the database.
        /// </summary>
        private void clearAllContactData()
        {
            Devices.Clear();
            devices4Display.Clear();
            SeletedGroupName = String.Empty;
            GalvelioServiceFactory.getGalvelioService().dbClearEntContactInfo();
            GalvelioServiceFactory.getGalvelioService().dbClearAllEntGroupConInfo();
        }
        /// <summary>
        /// Writes a version row of 0 with an empty enterprise id for the current user; mUserID
        /// comes from onUserProfileChanged, so that must have run first.
        /// </summary>
        public void updataDBContactVersion2Zero()
        {
            EnterpriseContactVersion ecData = new EnterpriseContactVersion();
            ecData.userID = mUserID;
            ecData.enterpriseId = String.Empty;
            ecData.vs = 0;
            GalvelioServiceFactory.getGalvelioService().dbUpdateContactsVersion(ecData);
        }

        /// <summary>
        /// Applies a server contact response to the local database and reports whether it changed
        /// anything. A null response counts as success and clears local data. Each enterprise entry
        /// with syncType 0 or 2 clears all local contacts first; the first entry with a non-empty
        /// id, an add block and syncType 0 is then written out. Groups, devices of types 7, 2, 6
        /// and 8, and users are turned into rows, and ids that are in Devices but not in the new
        /// rows are deleted. The caller must run getContactFromDatabase afterwards to see the
        /// result.
        /// </summary>
        public bool updateContactInfo(VellaLix.Module.RestAPI.EntContResponse enterpriseContacts,VellaLix.Module.RestAPI.RestAPIResults err)
        {
            if (null == enterpriseContacts)
            {
                log.Error($"onEnterContactsEvent enterpriseContacts date is null, error: {err}");
                // Any response, even a failed one, ends the first-download phase so an empty list
                // is then reported as status 2.
                mFirstDownLoadContact = false;
                // If enterpriseContacts == null,delete local contact
                clearAllContactData();
                return true;
            }

            bool updated = false;
            VellaLix.Module.RestAPI.contactProfile entAllProfile = null;
            foreach (VellaLix.Module.RestAPI.contactProfile value in enterpriseContacts.enterprises)
            {
                log.Info("onEnterContactsEvent, syncType : " + value.syncType);
                // Cases 1 and 3 and unknown values change nothing here; only 0 and 2 wipe local
                // data.
                switch (value.syncType)
                {
                    case 0:
                        clearAllContactData();
                        updated = true;
                        break;
                    case 1:
                        break;
                    case 2:
                        clearAllContactData();
                        updated = true;
                        break;
                    case 3:
                        break;
                    default:
                        break;
                }

                // Stops at the first full-sync entry; later enterprises in the same response are
                // not read, not even for their syncType.
                if (value.id.Length > 0 && null != value.add && value.syncType == 0)
                {
                    entAllProfile = value;
                    break;
                }
            }

            // No full-sync entry found: the result is true only if some entry cleared local data.
            if (null == entAllProfile)
            {
                mFirstDownLoadContact = false;
                return updated;
            }

            List<DBEnterpriseContactInfo> dbEntContact = new List<DBEnterpriseContactInfo>();
            if (null != entAllProfile.add)
            {
                // The server version is stored before any contact rows, under the current user and
                // this enterprise id.
                EnterpriseContactVersion ecData = new EnterpriseContactVersion();
                ecData.userID = mUserID;
                ecData.enterpriseId = entAllProfile.id;
                ecData.vs = entAllProfile.vs;
                GalvelioServiceFactory.getGalvelioService().dbUpdateContactsVersion(ecData);

                VellaLix.Module.RestAPI.AddProfile add = entAllProfile.add;

                // A null groups array counts as zero groups, so the loop is skipped.
                int grouplen = (null == add.groups) ? 0 : add.groups.Length;
                
                for (int i = 0; i < grouplen; ++i)
                {
                    // Member ids list device ids first, then user ids, in server order.
                    List<string> userIDs = new List<string>();
                    foreach (var value in add.groups[i].nemos)
                    {
                        userIDs.Add(value);
                    }

                    foreach (var value in add.groups[i].users)
                    {
                        userIDs.Add(value);
                    }

                    if (userIDs.Count > 0)
                    {
                        // For a group already known in memory, ids that were members before but
                        // are missing now are deleted from the membership table; a group that is
                        // new in memory has nothing to delete.
                        if (mGroupUserIds.ContainsKey(add.groups[i].id))
                        {
                            List<string> needDeleteUserIds = new List<string>();
                            foreach (var value in mGroupUserIds[add.groups[i].id])
                            {
                                bool isExitNow = false;
                                foreach (var value2 in userIDs)
                                {
                                    if (value == value2)
                                    {
                                        isExitNow = true;
                                        break;
                                    }
                                }
                                if (!isExitNow)
                                {
                                    needDeleteUserIds.Add(value);
                                }
                            }

                            if (needDeleteUserIds.Count > 0)
                            {
                                GalvelioServiceFactory.getGalvelioService().dbDeleteEntGroupConInfo(add.groups[i].id, needDeleteUserIds);
                            }
                        }
                    }
                    // Membership is written even when userIDs is empty.
                    GalvelioServiceFactory.getGalvelioService().dbUpdateEntGroupConInfo(add.groups[i].id, userIDs);
                    
                    if (null == add.groups[i].conferenceNumber)
                    {
                        add.groups[i].conferenceNumber = String.Empty;
                    }
                    if (null == add.groups[i].name)
                    {
                        // A missing name is replaced with a position-based name, for example the
                        // third group becomes "Group 2".
                        add.groups[i].name = "Group " + i;
                    }

                    // Groups are stored with no system id and no avatar, under the device type
                    // "group".
                    DBEnterpriseContactInfo ecInfo = new DBEnterpriseContactInfo(add.groups[i].id, "", add.groups[i].conferenceNumber, add.groups[i].name, "", "group");
                    dbEntContact.Add(ecInfo);
                }


                // The device array is scanned once per type so rows are added grouped in the order
                // bruce, galvelio, h323, tvbox; devices of other type codes are not stored.
                int nemoslen = (null == add.nemos) ? 0 : add.nemos.Length;
                //bruce
                for (int i = 0; i < nemoslen; ++i)
                {
                    if (add.nemos[i].type == 7)
                    {
                        DBEnterpriseContactInfo ecInfo = new DBEnterpriseContactInfo(add.nemos[i].id, add.nemos[i].systemId, add.nemos[i].number, add.nemos[i].name, add.nemos[i].avatar, "bruce");
                        dbEntContact.Add(ecInfo);
                    }
                }
                //galvelio
                for (int i = 0; i < nemoslen; ++i)
                {
                    if (add.nemos[i].type == 2)
                    {
                        DBEnterpriseContactInfo ecInfo = new DBEnterpriseContactInfo(add.nemos[i].id, add.nemos[i].systemId, add.nemos[i].number, add.nemos[i].name, add.nemos[i].avatar, "galvelio");
                        dbEntContact.Add(ecInfo);
                    }
                }

                //h.323
                for (int i = 0; i < nemoslen; ++i)
                {
                    if (add.nemos[i].type == 6)
                    {
                        DBEnterpriseContactInfo ecInfo = new DBEnterpriseContactInfo(add.nemos[i].id, add.nemos[i].systemId, add.nemos[i].number, add.nemos[i].name, add.nemos[i].avatar, "h323");
                        dbEntContact.Add(ecInfo);
                    }
                }
                
                //tvbox
                for (int i = 0; i < nemoslen; ++i)
                {
                    if (add.nemos[i].type == 8)
                    {
                        DBEnterpriseContactInfo ecInfo = new DBEnterpriseContactInfo(add.nemos[i].id, add.nemos[i].systemId, add.nemos[i].number, add.nemos[i].name, add.nemos[i].avatar, "tvbox");
                        dbEntContact.Add(ecInfo);
                    }
                }

                // Users are stored with their phone as the number and the device type "user".
                int userlen = (null == add.users) ? 0 : add.users.Length;
                for (int i = 0; i < userlen; ++i)
                {
                    DBEnterpriseContactInfo ecInfo = new DBEnterpriseContactInfo(add.users[i].id, add.users[i].systemId, add.users[i].phone, add.users[i].name, add.users[i].avatar, "user");
                    dbEntContact.Add(ecInfo);
                }
            }

            // Deletion looks only at ids in Devices, so when clearAllContactData has already run,
            // Devices is empty and nothing extra is deleted.
            if (dbEntContact.Count > 0)
            {
                List<string> needDeleteId = new List<string>();
                // Quadratic match of every in-memory id against every new row; ids found in
                // neither are left alone.
                for (int i = 0; i < Devices.Count; ++i)
                {
                    bool exit = false;
                    foreach (var value in dbEntContact)
                    {
                        if (value.id == Devices[i].Info.Id)
                        {
                            exit = true;
                            break;
                        }
                    }

                    if (!exit)
                    {
                        needDeleteId.Add(Devices[i].Info.Id);
                    }
                }

                if (needDeleteId.Count > 0)
                {
                    GalvelioServiceFactory.getGalvelioService().dbDeleteEntContactInfoWithIds(needDeleteId);
                }

                GalvelioServiceFactory.getGalvelioService().dbUpdateEntContactInfoWitchList(dbEntContact);
            }
            // Reaching here means a full-sync entry was applied, so the result is true even if it
            // produced no rows.
            mFirstDownLoadContact = false;
            return true;
        }


        /// <summary>
        /// Returns the index letter for a display name: "#" for null or empty input. Strings that
        /// sort before the first boundary character return their own upper-cased first character,
        /// or "#" if it is a digit, for example "alice" gives "A" and "7up" gives "#". Other
        /// strings are compared with the culture-sensitive String.CompareTo against a rising chain
        /// of boundary characters, and the letter tied to the first boundary that the name sorts
        /// before is returned. Strings past the last boundary return "#".
        /// </summary>
        private string getFirstC(string str)
        {
            if (null == str || str == String.Empty || str.Length <= 0)
            {
                log.Info("getFirstC in param string is null");
                return "#";
            }

            if (str.CompareTo("啊") < 0)
            {
                String result = String.Empty;
                String firstChar = str.Substring(0, 1).ToUpper();
                if (Char.IsNumber(firstChar, 0))
                {
                    result = "#";
                }
                else
                {
                    result = firstChar;
                }
                return result;
            }
            if (str.CompareTo("芭") < 0) return "A";
            if (str.CompareTo("擦") < 0) return "B";
            if (str.CompareTo("搭") < 0) return "C";
            if (str.CompareTo("蛾") < 0) return "D";
            if (str.CompareTo("发") < 0) return "E";
            if (str.CompareTo("噶") < 0) return "F";
            if (str.CompareTo("哈") < 0) return "G";
            if (str.CompareTo("击") < 0) return "H";
            if (str.CompareTo("喀") < 0) return "J";
            if (str.CompareTo("垃") < 0) return "K";
            if (str.CompareTo("妈") < 0) return "L";
            if (str.CompareTo("拿") < 0) return "M";
            if (str.CompareTo("哦") < 0) return "N";
            if (str.CompareTo("啪") < 0) return "O";
            if (str.CompareTo("期") < 0) return "P";
            if (str.CompareTo("然") < 0) return "Q";
            if (str.CompareTo("撒") < 0) return "R";
            if (str.CompareTo("塌") < 0) return "S";
            if (str.CompareTo("挖") < 0) return "T";
            if (str.CompareTo("昔") < 0) return "W";
            if (str.CompareTo("压") < 0) return "X";
            if (str.CompareTo("匝") < 0) return "Y";
            // The last boundary uses <= so a string equal to it still returns "Z".
            if (str.CompareTo("座") <= 0) return "Z";

            return "#";
        }

        public int getDevices4DisplayLen()
        {
            return Devices4Display.Count;
        }

        /// <summary>
        /// Switches the display to one group's members: the index must point at a group row whose
        /// member list is loaded, otherwise nothing changes. Members are looked up in Devices by id
        /// in stored order, ids not found are skipped, and the result is grouped by getFirstC under
        /// letter title rows with the "#" block placed last.
        /// </summary>
        public void updateGroupShowList(int index)
        {
            if (index < 0 || !(index < Devices4Display.Count))
            {
                return;
            }
            DeviceDetail val = Devices4Display.ElementAt(index);

            if (val.Info.Type != EDeviceType.EDTGroup)
            {
                return;
            }

            if (!mGroupUserIds.ContainsKey(val.Info.Id))
            {
                return;
            }
            // Setting the name before rebuilding also turns SeletedGroup on for the view.
            SeletedGroupName = val.Info.DisplayName;

            List<DeviceDetail> itemsInGroup = new List<DeviceDetail>();
            foreach (var value1 in mGroupUserIds[val.Info.Id])
            {
                foreach (var value2 in Devices)
                {
                    if (value2.Info.Id == value1)
                    {
                        itemsInGroup.Add(value2);
                        break;
                    }
                }
            }
            
            // SortedDictionary keeps letter sections in key order, so the display goes A, B, C ...
            // without a separate sort.
            SortedDictionary<string, List<DeviceDetail>> tempContact = new SortedDictionary<string, List<DeviceDetail>>();
            foreach (var value in itemsInGroup)
            {
                String firstC = getFirstC(value.Info.DisplayName);
                if (tempContact.ContainsKey(firstC) && tempContact[firstC] != null)
                {
                    List<DeviceDetail> devices = tempContact[firstC];
                    devices.Add(value);
                }
                else
                {
                    List<DeviceDetail> devices = new List<DeviceDetail>();
                    devices.Add(value);
                    tempContact.Add(firstC, devices);

                }
            }
            // Cleared only after the members have been collected, because val and the group row
            // come from this collection.
            Devices4Display.Clear();

            foreach (var value in tempContact)
            {
                // "#" is skipped here and added after the loop so it always comes last, whatever
                // its sort position.
                if ("#" != value.Key)
                {
                    DeviceInfo di2 = new DeviceInfo("", value.Key, "", "", EDeviceType.EDTUnknown, String.Empty);
                    DeviceDetail dd2 = new DeviceDetail(di2);
                    dd2.ListTitle = true;
                    Devices4Display.Add(dd2);

                    foreach (var dd in value.Value)
                    {
                        Devices4Display.Add(dd);
                    }
                }

            }

            // The "#" block gets its own title row and follows all letter sections.
            if (tempContact.ContainsKey("#"))
            {
                List<DeviceDetail> devices = tempContact["#"];
                
                DeviceInfo di = new DeviceInfo("", "#", "", "", EDeviceType.EDTUnknown, String.Empty);
                DeviceDetail dd = new DeviceDetail(di);
                dd.ListTitle = true;
                Devices4Display.Add(dd);

                foreach (var value in devices)
                {
                    Devices4Display.Add(value);
                }
            }
        }

        /// <summary>
        /// Rebuilds Devices, Devices4Display and mGroupUserIds from the database, dropping any
        /// group selection. The display order is: group title and groups, then one device title
        /// with galvelio plus h323, bruce and tvbox devices, then users in letter sections with "#"
        /// last. If a search is active the display is then replaced by the matches.
        /// </summary>
        public void getContactFromDatabase()
        {
            Devices.Clear();
            Devices4Display.Clear();
            mGroupUserIds.Clear();
            SeletedGroupName = String.Empty;
            GetContactListSta = 0;
            // The positions in this array are used below as fixed keys: 0 group, 1 galvelio, 2
            // user, 3 h323, 4 bruce, 5 tvbox.
            string[] types = { "group", "galvelio", "user", "h323", "bruce", "tvbox" };
            Dictionary<string, List<DBEnterpriseContactInfo>> Info = VellaLix.Service.GalvelioServiceFactory.getGalvelioService().dbGetEntContactInfoWithTypes(types);
            // Devices was just cleared, so this always gives 0 before the first download and 2
            // after it.
            if (null == Info || Info.Count == 0)
            {
                GetContactListSta = (Devices.Count > 0) ? 1 : (mFirstDownLoadContact ? 0 : 2);
                return;
            }

            List<DBEnterpriseContactInfo> dbEnterpriseContactInfos = null;
            if (Info.ContainsKey(types[0]) && Info[types[0]] != null)
            {
                dbEnterpriseContactInfos = Info[types[0]];
                if (dbEnterpriseContactInfos.Count > 0)
                {
                    DeviceInfo di = new DeviceInfo("", mGroup, "", "", EDeviceType.EDTUnknown, String.Empty);
                    DeviceDetail dd = new DeviceDetail(di);
                    dd.ListTitle = true;
                    // The group title row goes only into the display list, never into Devices.
                    Devices4Display.Add(dd);
                }

                foreach (DBEnterpriseContactInfo value in dbEnterpriseContactInfos)
                {
                    DeviceInfo di = new DeviceInfo(string.Format("{0}", value.id), value.name, value.number, "", EDeviceType.EDTGroup, String.Empty);
                    DeviceDetail dd = new DeviceDetail(di);
                    Devices.Add(dd);
                    Devices4Display.Add(dd);

                    // Member ids for each group are read now so updateGroupShowList and the next
                    // updateContactInfo can use them.
                    List<string> userIDs = VellaLix.Service.GalvelioServiceFactory.getGalvelioService().dbGetEntGroupConInfo(value.id);

                    // Dictionary.Add throws if the database returns the same group id twice.
                    mGroupUserIds.Add(value.id, userIDs);
            
                }
            }

            // The h323, bruce and tvbox lists are appended only inside this block, so they are
            // shown only when a galvelio list is present.
            if (Info.ContainsKey(types[1]) && Info[types[1]] != null)
            {
                dbEnterpriseContactInfos = Info[types[1]];
                if (Info.ContainsKey(types[3]) && Info[types[3]] != null)
                {
                    dbEnterpriseContactInfos = dbEnterpriseContactInfos.Concat(Info[types[3]]).ToList();
                }
                if (Info.ContainsKey(types[4]) && Info[types[4]] != null)
                {
                    dbEnterpriseContactInfos = dbEnterpriseContactInfos.Concat(Info[types[4]]).ToList();
                }
                if (Info.ContainsKey(types[5]) && Info[types[5]] != null)
                {
                    dbEnterpriseContactInfos = dbEnterpriseContactInfos.Concat(Info[types[5]]).ToList();
                }

                if (dbEnterpriseContactInfos.Count > 0)
                {
                    DeviceInfo di = new DeviceInfo("", mGalvelio, "", "", EDeviceType.EDTUnknown, String.Empty);
                    DeviceDetail dd = new DeviceDetail(di);
                    dd.ListTitle = true;
                    Devices4Display.Add(dd);
                }
                foreach (DBEnterpriseContactInfo value in dbEnterpriseContactInfos)
                {
                    DeviceInfo di=null;
                    // The stored device-type string decides the EDeviceType; anything other than
                    // h323, bruce or tvbox becomes EDTGalvelio.
                    if (value.deviceType=="h323")
                        di = new DeviceInfo(string.Format("{0}", value.id), value.name, value.number, value.url, EDeviceType.EDTH323, String.Empty);
                    else if (value.deviceType == "bruce")
                        di = new DeviceInfo(string.Format("{0}", value.id), value.name, value.number, value.url, EDeviceType.EDTBRUCE, String.Empty);
                    else if (value.deviceType == "tvbox")
                        di = new DeviceInfo(string.Format("{0}", value.id), value.name, value.number, value.url, EDeviceType.EDTTVBOX, String.Empty);
                    else
                        di = new DeviceInfo(string.Format("{0}", value.id), value.name, value.number, value.url, EDeviceType.EDTGalvelio, String.Empty);

                    DeviceDetail dd = new DeviceDetail(di);
                    if (di.PortrailUrl.Length > 0)
                    {
                        // getPortait returns an image at once and calls
                        // onDeviceBitmapDownloadCompleted later when a download finishes.
                        dd.Image = PortraitMgr.getInstance().getPortait(di.PortrailUrl,
                            new Action<string, string>(onDeviceBitmapDownloadCompleted), true);
                        // For these devices the default user image is replaced with null, so the
                        // view can show its own placeholder.
                        if (PortraitMgr.getInstance().isDefaultUserImage(dd.Image))
                        {
                            dd.Image = null;
                        }
                    }
                    else
                    {
                        dd.Image = null;
                    }
                    dd.NoCallFunction = mNoCallFunction;
                    Devices.Add(dd);
                    Devices4Display.Add(dd);
                }
            }
           
            if (Info.ContainsKey(types[2]) && Info[types[2]] != null)
            {
                dbEnterpriseContactInfos = Info[types[2]];
                // Users are bucketed by getFirstC so each letter gets one title row followed by
                // its users.
                SortedDictionary<string, List<DBEnterpriseContactInfo>> tempContact = new SortedDictionary<string, List<DBEnterpriseContactInfo>>();
                foreach (DBEnterpriseContactInfo contactInfo in dbEnterpriseContactInfos)
                {
                    String firstC = getFirstC(contactInfo.name);
                    if (tempContact.ContainsKey(firstC) && tempContact[firstC] != null)
                    {
                        List<DBEnterpriseContactInfo> contactList = tempContact[firstC];
                        contactList.Add(contactInfo);
                    }
                    else
                    {
                        List<DBEnterpriseContactInfo> contactList = new List<DBEnterpriseContactInfo>();
                        contactList.Add(contactInfo);
                        tempContact.Add(firstC, contactList);

                    }
                }

                foreach (var value in tempContact)
                {
                    if ("#" != value.Key)
                    {
                        DeviceInfo di2 = new DeviceInfo("", value.Key, "", "", EDeviceType.EDTUnknown, String.Empty);
                        DeviceDetail dd2 = new DeviceDetail(di2);
                        dd2.ListTitle = true;
                        Devices4Display.Add(dd2);

                        foreach (var dd in value.Value)
                        {
                            // Users become EDTUnknown, the type startCall turns into a cloud
                            // meeting room call.
                            var di = new DeviceInfo(string.Format("{0}", dd.id), dd.name, dd.number, dd.url, EDeviceType.EDTUnknown, String.Empty);
                            var dd3 = new DeviceDetail(di);
                            if (di.PortrailUrl.Length > 0)
                            {
                                dd3.Image = PortraitMgr.getInstance().getPortait(di.PortrailUrl,
                                    new Action<string, string>(onDeviceBitmapDownloadCompleted), true);
                            }
                            dd3.NoCallFunction = mNoCallFunction;
                            Devices.Add(dd3);
                            Devices4Display.Add(dd3);
                        }
                    }

                }

                if (tempContact.ContainsKey("#"))
                {
                    List<DBEnterpriseContactInfo> contactList = tempContact["#"];
                   
                    var di = new DeviceInfo("", "#", "", "", EDeviceType.EDTUnknown, String.Empty);
                    var dd = new DeviceDetail(di);
                    dd.ListTitle = true;
                    Devices4Display.Add(dd);
                    
                    foreach (var value in contactList)
                    {
                        di = new DeviceInfo(string.Format("{0}", value.id), value.name, value.number, value.url, EDeviceType.EDTUnknown, String.Empty);
                        dd = new DeviceDetail(di);
                        dd.NoCallFunction = mNoCallFunction;
                        Devices.Add(dd);
                        Devices4Display.Add(dd);
                    }
                }
            }

            // The search filter is applied again so a reload does not undo what the user is
            // searching for.
            if ((null != SearchString) && (SearchString.Length > 0))
            {
                generateMatchList();
            }

            GetContactListSta = (Devices.Count > 0) ? 1 : (mFirstDownLoadContact ? 0 : 2);
        }

        /// <summary>
        /// Replaces every in-memory device of one type with a new list. The type is taken from the
        /// first element, so the list must hold one type only. Ids of that type that are missing
        /// from the list are deleted from the database, all devices of that type are removed from
        /// Devices, the list is added and the display is rebuilt. An empty list changes nothing.
        /// </summary>
        private void onDeviceListChanged(List<DeviceInfo> list)
        {
            if (list.Count > 0)
            {
                EDeviceType type = list.ElementAt(0).Type;

                // delect the deleted device in local info
                List<string> needDeleteId = new List<string>();
                for (int i = 0; i < Devices.Count; ++i)
                {
                    bool exit = false;
                    if (type == Devices[i].Info.Type)
                    {
                        foreach (var value in list)
                        {
                            if (value.Id == Devices[i].Info.Id)
                            {
                                exit = true;
                                break;
                            }
                        }

                        if (!exit)
                        {
                            needDeleteId.Add(Devices[i].Info.Id);
                        }
                    }
                }

                if (needDeleteId.Count > 0)
                {
                    VellaLix.Service.GalvelioServiceFactory.getGalvelioService().dbDeleteEntContactInfoWithIds(needDeleteId);
                }

                // Removal runs from the end so RemoveAt does not shift the items still to be
                // checked.
                for (int i = Devices.Count - 1; i >= 0; i--)
                {
                    if (Devices.ElementAt(i).Info.Type == type)
                    {
                        Devices.RemoveAt(i);
                    }
                }
                foreach (var value in list)
                {
                    DeviceDetail dd = new DeviceDetail(value);
                    if (dd.Info.PortrailUrl.Length > 0)
                        dd.Image = PortraitMgr.getInstance().getPortait(dd.Info.PortrailUrl,
                        new Action<string, string>(onDeviceBitmapDownloadCompleted), true);
                    dd.NoCallFunction = mNoCallFunction;
                    Devices.Add(dd);
                }

                updateDisplayFromDevices();
            }

        }
        /// <summary>
        /// Rebuilds Devices4Display from Devices, or from the search matches when search text is
        /// present. Each contact gets a fresh DeviceDetail sharing its Info and current Image, so
        /// later image changes on Devices show only after the next rebuild. Sections come out as
        /// groups, devices, letter sections in key order, then "#"; types other than those checked
        /// here are left out.
        /// </summary>
        public void updateDisplayFromDevices()
        {
            // Reset to 0 first so the final assignment raises a change event when the status goes
            // from 1 back to 1 through 0.
            GetContactListSta = 0;
            if ((null != SearchString) && (SearchString.Length > 0))
            {
                generateMatchList();
                GetContactListSta = (Devices.Count > 0) ? 1 : (mFirstDownLoadContact ? 0 : 2);
                return;
            }

            Dictionary<string, List<DeviceDetail>> temp = new Dictionary<string, List<DeviceDetail>>();
            SortedDictionary<string, List<DeviceDetail>> tempContact = new SortedDictionary<string, List<DeviceDetail>>();
            List<DeviceDetail> mContactSharpList = new List<DeviceDetail>();
            Devices4Display.Clear();

            // Title rows for groups and devices are created on first use, so empty sections get no
            // title.
            for (int i = 0; i < Devices.Count; ++i)
            {
                DeviceDetail dd = new DeviceDetail(Devices.ElementAt(i).Info);
                dd.Image = Devices.ElementAt(i).Image;
                dd.NoCallFunction = mNoCallFunction;
                if (dd.Info.Type == EDeviceType.EDTGroup)
                {
                    if (!temp.ContainsKey(mGroup))
                    {
                        temp[mGroup] = new List<DeviceDetail>();
                        DeviceInfo di = new DeviceInfo("", mGroup, "", "", EDeviceType.EDTUnknown, String.Empty);
                        DeviceDetail d = new DeviceDetail(di);
                        d.ListTitle = true;
                        temp[mGroup].Add(d);
                    }
                    temp[mGroup].Add(dd);
                }
                else if (dd.Info.Type == EDeviceType.EDTH323 || dd.Info.Type == EDeviceType.EDTBRUCE || dd.Info.Type == EDeviceType.EDTTVBOX || dd.Info.Type == EDeviceType.EDTGalvelio)
                {
                    if (!temp.ContainsKey(mGalvelio))
                    {
                        temp[mGalvelio] = new List<DeviceDetail>();
                        DeviceInfo di = new DeviceInfo("", mGalvelio, "", "", EDeviceType.EDTUnknown, String.Empty);
                        DeviceDetail d = new DeviceDetail(di);
                        d.ListTitle = true;
                        temp[mGalvelio].Add(d);
                    }
                    temp[mGalvelio].Add(dd);
                }
                else if(dd.Info.Type == EDeviceType.EDTUnknown)
                {
                    String firstC = getFirstC(dd.Info.DisplayName);
                    if (firstC == "#")
                    {
                        // The "#" title row is created with the first "#" contact and the block is
                        // appended after all letter sections.
                        if (mContactSharpList.Count == 0)
                        {
                            DeviceInfo di = new DeviceInfo("", firstC, "", "", EDeviceType.EDTUnknown, String.Empty);
                            DeviceDetail d = new DeviceDetail(di);
                            d.ListTitle = true;
                            mContactSharpList.Add(d);
                        }
                        mContactSharpList.Add(dd);
                    }
                    else
                    {
                        if (tempContact.ContainsKey(firstC) && tempContact[firstC] != null)
                        {
                            List<DeviceDetail> devices = tempContact[firstC];
                            devices.Add(dd);
                        }
                        else
                        {
                            List<DeviceDetail> devices = new List<DeviceDetail>();
                            DeviceInfo di = new DeviceInfo("", firstC, "", "", EDeviceType.EDTUnknown, String.Empty);
                            DeviceDetail d = new DeviceDetail(di);
                            d.ListTitle = true;
                            devices.Add(d);
                            devices.Add(dd);
                            tempContact.Add(firstC, devices);

                        }
                    }
                    
                }
            }

            if (temp.ContainsKey(mGroup))
            {
                foreach (var value in temp[mGroup])
                {
                    Devices4Display.Add(value);
                }
            }
            if (temp.ContainsKey(mGalvelio))
            {
                foreach (var value in temp[mGalvelio])
                {
                    Devices4Display.Add(value);
                }
            }

            foreach (var value in tempContact)
            {
                foreach (var dd in value.Value)
                {
                    Devices4Display.Add(dd);
                }
            }

            if (mContactSharpList.Count > 0)
            {
                foreach (var value in mContactSharpList)
                {
                    Devices4Display.Add(value);
                }
            }
            // Raised even though the collection reference is the same, so bindings read it again.
            RaisePropertyChanged("Devices4Display");
            GetContactListSta = (Devices.Count > 0) ? 1 : (mFirstDownLoadContact ? 0 : 2);
        }

        /// <summary>
        /// Runs on the dispatcher: sets the decoded image on the last device in Devices whose
        /// portrait URL matches. Because the display holds copies, it then rebuilds the display
        /// only when PortraitMgr's download count is negative or a multiple of 20, for example at
        /// 40 but not at 41, to batch rebuilds during many downloads.
        /// </summary>
        private void deviceBitmapDownloadCompleted(String url, String localFileName)
        {
            if (url != null)
            {
                for (int i = Devices.Count - 1; i >= 0; i--)
                {
                    DeviceDetail dd = Devices.ElementAt(i);
                    if (dd.Info.PortrailUrl.Equals(url))
                    {
                        log.Info("update device portrait " + url);
                        dd.Image = decodeImage(localFileName);
                        break;
                    }
                }
                if (PortraitMgr.getInstance().mDownloadCount < 0 ||
                    (PortraitMgr.getInstance().mDownloadCount % 20 == 0))
                {
                    updateDisplayFromDevices();
                }
            }
        }

        private void onDeviceBitmapDownloadCompleted(String url, String localFileName)
        {
            // BeginInvoke queues the work and returns, so the downloader thread does not wait for
            // the UI.
            AppUIState.getIntance().AppDispatcher.BeginInvoke(new Action(() =>
            {
                deviceBitmapDownloadCompleted(url, localFileName);
            }));
        }
        /// <summary>
        /// Takes the name, id, number and picture URL from a profile; null profiles are ignored.
        /// The number is the part of cellPhone after the first '-', for example "cc-12345" becomes
        /// "12345" and "a-b-c" becomes "b-c"; a phone with no '-' is kept whole.
        /// </summary>
        public void onUserProfileChanged(VellaLix.Module.RestAPI.UserProfile userProfile)
        {
            if (null != userProfile)
            {
                UserDisplayName = userProfile.displayName;

                string roleInternalMobile = userProfile.cellPhone;
                mUserID = userProfile.id.ToString();
                int wellIndex = roleInternalMobile.IndexOf('-');
                if (-1 != wellIndex)
                {
                    roleInternalMobile = roleInternalMobile.Substring(wellIndex + 1);
                }

                UserNumber = roleInternalMobile;
                // Only the URL is stored here; RoundImage is not changed by this method.
                mRoundPicture = userProfile.profilePicture;
            }
        }

        /// <summary>
        /// Portrait callback for the user's own image; the decoded bitmap is set on the dispatcher
        /// and the caller waits for it.
        /// </summary>
        private void onUserIamgeDownloadCompleted(String url, String localFileName)
        {
            AppUIState.getIntance().AppDispatcher.Invoke(new Action(() =>
            {
                RoundImage = decodeImage(localFileName);
            }));
        }
        /// <summary>
        /// "SearchString" test box
        /// </summary>
        public string SearchString
        {
            get
            {
                return searchNumber;
            }

            set
            {
                // Null and strings longer than 20 characters are ignored without notice, so the
                // box keeps its previous value.
                if (null == value)
                {
                    return;
                }

                if (value.Length > 20)
                {
                    return;
                }

                if (!searchNumber.Equals(value))
                {
                    searchNumber = value;
                    RaisePropertyChanged("SearchString");
                    
                    // Non-empty text filters the display; clearing it rebuilds the full sectioned
                    // list.
                    if ((null != SearchString) && (SearchString.Length > 0))
                    {
                        generateMatchList();
                    }
                    else
                    {
                        updateDisplayFromDevices();
                    }
                }
            }
        }
        public string UserDisplayName
        {
            get
            {
                return mUserDisplayName;
            }

            set
            {
                // Null or an unchanged value is ignored, so no extra change event is raised.
                if (null != value && !value.Equals(mUserDisplayName))
                {
                    mUserDisplayName = value;
                    RaisePropertyChanged("UserDisplayName");
                }
            }
        }

        public string UserNumber
        {
            get
            {
                return mUserNumber;
            }

            set
            {
                if (null != value && !value.Equals(mUserNumber))
                {
                    mUserNumber = value;
                    RaisePropertyChanged("UserNumber");
                }
            }
        }

        public bool NumberValidate
        {
            get
            {
                return mNumberValidate;
            }

            set
            {
                if (value == mNumberValidate)
                    return;
                mNumberValidate = value;
                RaisePropertyChanged("NumberValidate");
            }
        }

        public bool ServerConnected
        {
            get
            {
                return mServerConnected;
            }

            // Equal values return early, so only real changes are logged and notified.
            set
            {
                if (value == mServerConnected)
                    return;

                mServerConnected = value;
                log.Info("ServerConnected " + ServerConnected);
                RaisePropertyChanged("ServerConnected");
            }
        }

        /// <summary>
        /// Status for the empty-list view: 0 no contacts yet, 1 contacts present, 2 fetching
        /// finished with nothing.
        /// </summary>
        public int GetContactListSta
        {
            get
            {
                return mGetContactListSta;
            }

            set
            {
                if (value == mGetContactListSta)
                    return;

                mGetContactListSta = value;
                RaisePropertyChanged("GetContactListSta");
            }
        }
        

        /// <summary>
        /// Replaces the display with every contact in Devices whose number or display name contains
        /// the search text; title rows are not added. The name check ignores case by lowering both
        /// sides, for example "ann" matches "Anna". Group rows can match as well, and the same
        /// objects are added rather than copies.
        /// </summary>
        private void generateMatchList()
        {
            Devices4Display.Clear();
            string search = SearchString.ToLower();
            foreach(DeviceDetail value in devices)
            {
                string displayname = value.Info.DisplayName.ToLower();
                if (value.Info.Number.Contains(search) || displayname.Contains(search))
                {
                    Devices4Display.Add(value);
                    continue;
                }
            }
        }
        
        /// <summary>
        /// Handles the server's answer to a call URL lookup. A null answer, a null or "UNKNOWN"
        /// number type, or a GALVELIO answer with no number sets CAllStateFailToGetUrl, which
        /// starts the timer that clears the state after FAILURE_CLEAN_INTERVAL. Meeting-manager
        /// lookups with a valid type leave the state unchanged; any other valid answer sets
        /// CallStateOutCalling.
        /// </summary>
        public void onCallUrlInfo(VellaLix.Module.RestAPI.CallUrlInfoResponse info, UIDialType dialType, VellaLix.Module.RestAPI.RestAPIResults err)
        {
            if (null == info)
            {
                log.Error("onCallUrlInfo info is null, err: " + err);

                CallState = UserCallState.CAllStateFailToGetUrl;
                return;
            }

            if (null == info.numberType || "UNKNOWN".Equals(info.numberType))
            {
                log.Error("onCallUrlInfo numberType: " + info.numberType + " is error");
                CallState = UserCallState.CAllStateFailToGetUrl;
            }
            else
            {
                if (dialType == UIDialType.MeetingMgr)
                    return;
                // The number is the part of callUrl before the first '@'; for GALVELIO answers it
                // is then replaced by info.number.
                string number = info.callUrl.Substring(0, info.callUrl.IndexOf('@'));
                EDeviceType type = EDeviceType.EDTGalvelio;
                
                if ("GALVELIO".Equals(info.numberType))
                {
                    number = info.number;
                    if (null == number)
                    {
                        CallState = UserCallState.CAllStateFailToGetUrl;
                        log.Warn("onCallUrlInfo no number found with galvelio");
                        return;
                    }
                }
                CallState = UserCallState.CallStateOutCalling;

            }
        }

        /// <summary>
        /// Starts an audio-video call to the row at index in Devices4Display; an index outside the
        /// list makes ElementAt throw. The device info is cloned so the edits below do not change
        /// the shown row.
        /// </summary>
        public void startCall(int index)
        {
            DeviceInfo deviceData = Devices4Display.ElementAt(index).Info.Clone();
            if (EDeviceType.EDTUnknown == deviceData.Type)
            {
                // Enterprise users (EDTUnknown) are dialled as cloud meeting rooms with a "9"
                // prefix, for example "1234" becomes "91234".
                deviceData.Number = "9" + deviceData.Number;
                deviceData.Type = EDeviceType.EDTCloudMeetingRoom;
            }

            AppUIState.getIntance().SelectedDevice = deviceData;
            // The number is URL-encoded as GB2312 bytes before being handed to PrepareToMakeCall.
            string sipUrl = System.Web.HttpUtility.UrlEncode(deviceData.Number, System.Text.Encoding.GetEncoding("GB2312"));
            // The selected device and call flags are set on the shared AppUIState before
            // PrepareToMakeCall, which runs last.
            AppUIState.getIntance().IsScheduledMeeetingControl = false;
            AppUIState.getIntance().CallType = UIDialType.AudioVideo;
            AppUIState.getIntance().mAnonymousCall = false;
            AppUIState.getIntance().PrepareToMakeCall(sipUrl, false, true);
        }

        /// <summary>
        /// Calls the server logout only when a user number is known; local state is reset in both
        /// cases.
        /// </summary>
        public void logout()
        {
            if (!mUserNumber.Equals(String.Empty))
            {
                log.Info("logout for " + mUserNumber);
                GalvelioServiceFactory.getGalvelioService().restLogout(mUserNumber);
            }
            else
            {
                log.Warn("logout error due to empty user name");
            }
            reset();
        }

        /// <summary>
        /// Creates a one-shot timer (AutoReset false) only when none exists, so repeated calls do
        /// not stack timers.
        /// </summary>
        private void startFailureStartTimer()
        {
            if (failureCleanTimer == null)
            {
                failureCleanTimer = new Timer();
                failureCleanTimer.Elapsed += new ElapsedEventHandler(OnTimedFailureCleanEvent);
                failureCleanTimer.Interval = FAILURE_CLEAN_INTERVAL;
                failureCleanTimer.AutoReset = false;
                failureCleanTimer.Enabled = true;
                failureCleanTimer.Start();
            }
        }

        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, so the state change is queued to
        /// the dispatcher. The source check drops a late event from a timer that was stopped or
        /// replaced in the meantime.
        /// </summary>
        private void OnTimedFailureCleanEvent(object source, ElapsedEventArgs e)
        {
            AppUIState.getIntance().AppDispatcher.BeginInvoke(new Action(() =>
            {
                if (source == failureCleanTimer)
                {
                    // Setting CallStateInit goes through the setter, which stops and discards this
                    // timer.
                    CallState = UserCallState.CallStateInit;
                }
            }));
        }

        /// <summary>
        /// Close releases the timer and null lets startFailureStartTimer create a new one next
        /// time.
        /// </summary>
        private void stopFailureStartTimer()
        {
            if (failureCleanTimer != null)
            {
                failureCleanTimer.Stop();
                failureCleanTimer.Close();
                failureCleanTimer = null;
            }
        }

        /// <summary>
        /// Returns the page to its logged-out state: contacts and call records cleared, search
        /// emptied, call state back to init, which stops any failure timer, server marked connected
        /// and the user number and picture reset.
        /// </summary>
        private void reset()
        {

            GetContactListSta = 0;
            
            Devices.Clear();
            callRecord.Clear();
            // Cleared through the field because the CurrentRecord setter ignores null; the event
            // is raised by hand.
            currentRecord = null;
            RaisePropertyChanged("CurrentRecord");
            // Emptying a non-empty search also rebuilds Devices4Display from the now empty
            // Devices.
            SearchString = String.Empty;
            CallState = UserCallState.CallStateInit;
            ServerConnected = true;

            UserNumber = String.Empty;

            mRoundPicture = String.Empty;
            // The default image resource is set again, since RoundImage ignores null.
            RoundImage = (BitmapImage)(System.Windows.Application.Current.FindResource("imageDefaulContact"));
        }
    }
}
