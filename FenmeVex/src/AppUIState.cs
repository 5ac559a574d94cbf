/*
 * Holds application-wide UI state in a lazily created singleton: open window references,
 * navigation routes, call, sharing, live and meeting fields, and login details. It also turns
 * server site data into localized display lists. Callers reach the state through getIntance. The
 * route setters release the local camera or clean up the folders page when navigation leaves those
 * pages. The NetTestList and SiteItemList setters rename and reorder incoming items, putting
 * enterprise-specific entries ahead of shared ones and a default entry first, and NetTestList also
 * picks the test server from the user's stored site selection. Most string properties turn null
 * into an empty string, so their getters never return null.
 */
using log4net;
using FenmeVex.Controls;
using FenmeVex.View;
using FenmeVex.View.CallWindows;
using FenmeVex.ViewModel;
using VellaLix.Module.DataCenter;
using VellaLix.Module.WebSocket;
using VellaLix.Service;
using VellaLix.Service.Types;
using WinXYSDK;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using UICommons.Model;
using VellaLix.Module.RestAPI;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using Application = System.Windows.Application;

namespace FenmeVex
{
    /// <summary>
    /// AppUIState ,maintain the app ui component state
    /// </summary>
    partial class AppUIState : VellaLix.Service.IGalvelioServiceObserver, INativeMediaCallbacks, VellaLix.Module.Log.ILogUploaderCallbacks
            , VellaLix.Module.RestAPI.IRestAPICallBacks, VellaLix.Module.DataCenter.IDatabaseMgrCallbacks
            , IAccessMgrCallbacks, IWinXYSDKCallbacks, IWhiteboardMgrCallbacks, IAnnotationMgrCallbacks, IWinNetToolCallbacks
    {
        /// <summary>
        /// The shared instance: null until getIntance first runs, then reused for the life of the
        /// process.
        /// </summary>
        static AppUIState gInstance = null;
        WinNetTool mNNT;
        NotifyIcon mNotifyIcon;
        
        Dispatcher mAppDispatcher;
        private DBAddressInfo mAddressinfo;

        public LoginResponse mLoginResponse;
        private bool mIsChairmanMode;
        private string mChairmanPID;

        const string RENREDEX = "RENREDEXClient.exe";
        const string LORLELIA = "lorlelia.exe";
        const string ValsaZa = "ValsaZaClient.exe";
        const string MitaRo = "CymeNex.exe";
        const string PelsaTra = "PelsaTraClient.exe";
        const string PriteTo = "PriteToClient.exe";

        private NameValueCollection nvc;

        internal void popupNotify(object msgString, MediaFileShareViewModel mediaFileShareViewModel, int v1, int v2, object p)
        {
        }

        /// <summary>
        /// Backing list for the network test picker. The getter hands out this same object, and the
        /// setter adds to it rather than replacing it, so bindings to the list see each change.
        /// </summary>
        private ObservableCollection<SitePath> mNetTestList = new ObservableCollection<SitePath>();
        public ObservableCollection<SitePath> NetTestList
        {
            get { return mNetTestList; }
            // Builds the display list in three passes: items whose enterpriseid is "default" are
            // appended with public numbering, the other items are put in front of them, and a
            // default entry goes in front of everything. It then picks mNetTestServer from the
            // site code saved for the logged-in user.
            set
            {
                // With null or empty input, neither the list nor mNetTestServer changes, and no
                // route configuration is read.
                if (value == null || value.Count <= 0)
                {
                    return;
                }
                // i counts only the "default" items, so public numbering runs 1, 2, 3… with no
                // gaps even when enterprise items sit in between.
                int i = 1;
                foreach (SitePath item in value)
                {
                    if(!item.enterpriseid.Equals("default"))
                    {
                        continue;
                    }
                    // Known site codes are replaced by a localized region name looked up by
                    // resource key, and any other name is kept after the numbered prefix. For
                    // example, the second default item named "SGP" becomes the prefix resource +
                    // "2:" + the localized region name. displayName is overwritten on the caller's
                    // object.
                    if (item.displayName.Equals("CHN"))
                    {
                        item.displayName = (string)Application.Current.FindResource("公共线路") + i + ":" + (string)Application.Current.FindResource("中国");
                    }
                    else if (item.displayName.Equals("DEU"))
                    {
                        item.displayName = (string)Application.Current.FindResource("公共线路") + i + ":" + (string)Application.Current.FindResource("欧洲");
                    }
                    else if (item.displayName.Equals("ARE"))
                    {
                        item.displayName = (string)Application.Current.FindResource("公共线路") + i + ":" + (string)Application.Current.FindResource("中东");
                    }
                    else if (item.displayName.Equals("SGP"))
                    {
                        item.displayName = (string)Application.Current.FindResource("公共线路") + i + ":" + (string)Application.Current.FindResource("新加坡");
                    }
                    else if (item.displayName.Equals("北美"))
                    {
                        item.displayName = (string)Application.Current.FindResource("公共线路") + i + ":" + (string)Application.Current.FindResource("北美");
                    }
                    else if (item.displayName.Equals("USA"))
                    {
                        item.displayName = (string)Application.Current.FindResource("公共线路") + i + ":" + (string)Application.Current.FindResource("美国");
                    }
                    else
                    {
                        item.displayName = (string)Application.Current.FindResource("公共线路") + i + ":" + item.displayName;
                    }
                    // Matching items are marked as added and appended after anything already in
                    // mNetTestList.
                    item.isAdded = true;
                    mNetTestList.Add(item);
                    i++;
                }

                // Second pass over the non-default items, numbered by their position in that
                // filtered list.
                List<SitePath> mList = new List<SitePath>(value).FindAll(v => !v.enterpriseid.Equals("default"));
                if(mList != null && mList.Count > 0)
                {
                    // Walking from last to first and inserting each item at index 0 leaves the
                    // enterprise items in their original order in front of the public ones. For
                    // example, enterprise items [A, B] give B prefixed "2:" inserted first, then A
                    // prefixed "1:" in front of it, so the list reads A, B, then the public items.
                    i = mList.Count - 1;
                    for (; i >= 0; i--)
                    {
                        SitePath item = mList.ElementAt(i);
                        if (!item.enterpriseid.Equals("default"))
                        {
                            item.displayName = Application.Current.FindResource("自有线路") + String.Format("{0}:", i + 1) + item.displayName;
                            mNetTestList.Insert(0, item);
                        }                       
                    }
                }

                // Inserted last so it ends up first. It has an empty site code, and its
                // nettoolserver is whatever mTempServerip holds at this moment.
                mNetTestList.Insert(0, new SitePath() { displayName = (string)Application.Current.FindResource("default"), locationOfSitecode = "", nettoolserver = mTempServerip });

                // The stored route configuration is re-read every time the setter runs and
                // replaces the shared mNetTestDBConfig.
                mNetTestDBConfig = GalvelioServiceFactory.getGalvelioService().dbGetServerRouteInfo();
                try
                {
                    foreach (var item in value)
                    {
                        // Looks up the user's saved site code by login name. If no entry exists,
                        // the lookup throws, and the catch below logs it and leaves mNetTestServer
                        // unchanged.
                        if (item.locationOfSitecode == mNetTestDBConfig.mUserSelectedSiteCode[getIntance().LoginUserInfo.Name])
                        {
                            String serverName = item.nettoolserver;
                            string tempServer_ip = serverName.Substring(0, serverName.IndexOf(":"));
                            string tempServer_port = serverName.Substring(serverName.IndexOf(":") + 1);

                            mNetTestServer.ip = tempServer_ip;
                            // int.Parse throws on non-numeric text. In that case ip has already
                            // been updated on the line above while port keeps its earlier value.
                            mNetTestServer.port = (ushort)int.Parse(tempServer_port);
                            // Only the first item whose site code matches is used.
                            break;
                        }
                    }
                }
                catch (System.Exception e1)
                {
                    // The exception is only logged. The lists built above stay in place.
                    log.Error("cant find key  mNetTestServer" + e1);
                }
            }
        }
        /// <summary>
        /// Route list shown for route selection. The SiteItemList setter clears and refills it in
        /// place, while this property's own setter swaps in a different collection object.
        /// </summary>
        private ObservableCollection<RouteItem> mRouteItemList = new ObservableCollection<RouteItem>();
        public ObservableCollection<RouteItem> RouteItemList
        {
            get { return mRouteItemList; }
            set
            {                
                mRouteItemList = value;
            }
        }
        private ObservableCollection<SiteItem> mSiteItemList = new ObservableCollection<SiteItem>();
        public ObservableCollection<SiteItem> SiteItemList
        {
            get { return mSiteItemList; }
            set
            {
                // With null or empty input, mSiteItemList and mRouteItemList both stay as they
                // were.
                if (value == null || value.Count <= 0)
                {
                    return;
                }

                int i = 1;
                string mTitle = String.Empty;
                mSiteItemList = value;
                // The route list is cleared before rebuilding, so unlike NetTestList, repeated
                // sets do not pile up entries.
                mRouteItemList.Clear();
                foreach (SiteItem item in value)
                {
                    if (!item.enterpriseId.Equals("default"))
                    {
                        continue;
                    }
                    // Uses the same renaming as the NetTestList setter. displayName is rewritten
                    // on the incoming SiteItem objects, so passing the same objects again puts a
                    // second prefix on names that are already prefixed.
                    if (item.displayName.Equals("CHN"))
                    {
                        item.displayName = (string)Application.Current.FindResource("公共线路") + i + ":" + (string)Application.Current.FindResource("中国");
                    }
                    else if (item.displayName.Equals("DEU"))
                    {
                        item.displayName = (string)Application.Current.FindResource("公共线路") + i + ":" + (string)Application.Current.FindResource("欧洲");
                    }
                    else if (item.displayName.Equals("ARE"))
                    {
                        item.displayName = (string)Application.Current.FindResource("公共线路") + i + ":" + (string)Application.Current.FindResource("中东");
                    }
                    else if (item.displayName.Equals("SGP"))
                    {
                        item.displayName = (string)Application.Current.FindResource("公共线路") + i + ":" + (string)Application.Current.FindResource("新加坡");
                    }
                    else if (item.displayName.Equals("北美"))
                    {
                        item.displayName = (string)Application.Current.FindResource("公共线路") + i + ":" + (string)Application.Current.FindResource("北美");
                    }
                    else if (item.displayName.Equals("USA"))
                    {
                        item.displayName = (string)Application.Current.FindResource("公共线路") + i + ":" + (string)Application.Current.FindResource("美国");
                    }
                    else
                    {
                        item.displayName = (string)Application.Current.FindResource("公共线路") + i + ":" + item.displayName;
                    }

                    // Each path becomes a route. networkType "0" gets one suffix resource and any
                    // other value gets the other. For example, a site with paths of type "0" and
                    // "1" yields two routes that share locationOfSiteCode but differ in suffix and
                    // currentSitePathId.
                    if (item.pathList.Count > 0)
                    {
                        mTitle = item.displayName;
                        foreach (PathItem d in item.pathList)
                        {
                            RouteItem mRoute = new RouteItem();
                            if (d.networkType.Equals("0"))
                            {
                                mRoute.displayName = mTitle + (string)Application.Current.FindResource("内网");
                            }
                            else
                            {
                                mRoute.displayName = mTitle + (string)Application.Current.FindResource("外网");
                            }
                            mRoute.currentSitePathId = d.sitePathId;
                            mRoute.locationOfSiteCode = item.locationOfSiteCode;

                            mRouteItemList.Add(mRoute);
                        }
                    }
                    else
                    {
                        // A site with no paths still gets one route under its own name, with
                        // currentSitePathId left unset.
                        RouteItem mRoute = new RouteItem();
                        mRoute.displayName = item.displayName;
                        mRoute.locationOfSiteCode = item.locationOfSiteCode;

                        mRouteItemList.Add(mRoute);
                    }

                    // The counter advances once per default site, not once per route, so numbering
                    // follows sites.
                    i++;
                }

                List<SiteItem> mList = new List<SiteItem>(value).FindAll(v => !v.enterpriseId.Equals("default"));
                if (mList != null && mList.Count > 0)
                {
                    // Sites are visited from last to first and each route is inserted at index 0.
                    // This keeps sites in their original order, but it reverses the path order
                    // within a site. For example, with site A (paths p1, p2) and site B (no
                    // paths), B goes in first, then p1 and p2 of A, which gives A-p2, A-p1, B.
                    i = mList.Count - 1;
                    for (; i >= 0; i--)
                    {
                        SiteItem item = mList.ElementAt(i);
                        if (!item.enterpriseId.Equals("default"))
                        {
                            // The title is built into mTitle, and the enterprise site's own
                            // displayName is left unchanged here, unlike in the first pass.
                            mTitle = Application.Current.FindResource("自有线路") + String.Format("{0}:", i + 1) + item.displayName;
                            if (item.pathList.Count > 0)
                            {
                                foreach (PathItem d in item.pathList)
                                {
                                    RouteItem mRoute = new RouteItem();
                                    if (d.networkType.Equals("0"))
                                    {
                                        mRoute.displayName = mTitle + (string)Application.Current.FindResource("内网");
                                    }
                                    else
                                    {
                                        mRoute.displayName = mTitle + (string)Application.Current.FindResource("外网");
                                    }
                                    mRoute.currentSitePathId = d.sitePathId;
                                    mRoute.locationOfSiteCode = item.locationOfSiteCode;

                                    mRouteItemList.Insert(0, mRoute);
                                }
                            }
                            else
                            {
                                RouteItem mRoute = new RouteItem();
                                mRoute.displayName = mTitle;
                                mRoute.locationOfSiteCode = item.locationOfSiteCode;

                                mRouteItemList.Insert(0, mRoute);
                            }
                        }
                    }
                }

                // The default route goes in last so it sits at index 0, with empty path id and
                // site code.
                mRouteItemList.Insert(0, new RouteItem() { displayName = (string)Application.Current.FindResource("default"), currentSitePathId = "", locationOfSiteCode = "" });
            }
        }

        #region window instances
        /// <summary>
        /// Window references, each null until that window is created.
        /// </summary>
        WindowStatistics mStatistics = null;
        LoginWindow mLoginWindow = null;
        ProxySetWindow mProxySetWindow = null;
        MainWindow mMainCtlWindow = null;
        MeetingManagerWindow mMeetingManagerWindow = null;
        public CallSessionWindow mCallSessionWindow = null;
        CallStatisticWindow mCallStatisticWindow = null;
        ContentSendWindow mContentSendWindow = null;
        public ContentOnlyWindow mContentOnlyWindow = null;
        UpgradeWindow mUpgradeWindow = null;
        HostLiveWindow mHostLiveWindow = null;
        ShareCenterPlayWindow mShareCenterPlayWindow = null;
        SettingWindow mSettingWindow = null;
        DTMFWindow mDTMFWindow = null;
        InviteCallWindow mInviteCallWindow = null;
        FeccOpWindow mFeccWindow = null;
        ShareContentWindow mShareContentWindow = null;
        SharingCameraSettingWindow mSharingCameraSettingWindow = null;
        MediaFileShareWindow mShareMediaWindow = null;
        CameraShareWindow mCameraShareWindow = null;
        ContentSendFailHintWindow mContentSendFailHintWindow = null;
        ScheduleMeetingWindow mScheduleMeetingWindow = null;
        public WhiteboardWindow mWhiteboardWindow = null;
        AnnotationWindow mAnnotationWindow = null;
        ContentRecvAnnotationMenu mAnnotationMenu = null;
        RegisterWindow mRegisterWindow = null;
        IncomingCallWindow mIncomingCallWindow = null;
        public ScheduledMeetingReminderWindow mScheduledMeetingReminderWindow = null;
        PopupUpload mPopUpload;
        RegistrationWindow mRegistrationWindow;
        QuizTipWindow mQuizTipWindow;
        QuizWindow mQuizWindow;
        #endregion

        #region Call View
        /// <summary>
        /// Starting navigation state. Changes should go through MainWindowLabel, ConfPageLabel and
        /// SetPageLabel so the page-leaving cleanup runs.
        /// </summary>
        MainWindowRoute mMainWindowRoute = MainWindowRoute.ConferencesPage;
        ConfPageRoute mConfPageRoute = ConfPageRoute.ConfAddPage;
        SetPageRoute mSetPageRoute = SetPageRoute.SetGereralPage;

        System.Timers.Timer updateScreenTimer = null;
        Dictionary<string, Rectangle> mAllScreenRect = new Dictionary<string, Rectangle>();
        string mSharingScreen = string.Empty;        

        #region upgrade
        string latestVersionUrl = string.Empty;
        string latestVersionName = string.Empty;
        bool mandatoryUpgrade = false;
        Regex verionReg = new Regex(@"^(\d+)\.(\d+)\.(\d+)\.(\d+)$");
        bool mUpgradeCkeckAuto = true;
        #endregion upgrade

        #region game_control
        DeviceInfo mSelectDevice = null; 
        #endregion

        #region call
        /// <summary>
        /// Stays -1 until a call index is assigned through CallIndex.
        /// </summary>
        int mCallIndex = -1;
        UIDialType mCallType = UIDialType.AudioVideo;
        public CallStateManaged mCallState = CallStateManaged.CALL_STATE_MANAGED_NONE;
        bool mIsScheduledMeeetingControl = false;        
        #endregion

        #region dual_stream        
        UIDualStreamSharingType mUIDualStreamSharingType = UIDualStreamSharingType.NONE;
        public DualStreamStateManaged mDualStreamState = DualStreamStateManaged.Idle;
        string mSharingLocalCameraLink = string.Empty;
        #endregion

        #region content_only
        string mContentOnlyConnectNum = string.Empty;        
        #endregion

        #region media_file_center
        string mMediaSharingFile = string.Empty;
        string mMediaSharingPath = string.Empty;
        #endregion

        #region multi_live
        string mLiveConfNo = string.Empty;
        string mHostLiveQuery = string.Empty;
        string mLiveId = string.Empty;
        string mLiveNumber = string.Empty;
        #endregion

        #region share_center
        string mShareCenterUrl = string.Empty;
        #endregion

        #region meeting manager
        string mMeetingRoomDisplayName = string.Empty;
        string mMeetingRoomNumber = string.Empty;
        string mScheduledMeeetingId = string.Empty;
        string mScheduledMeeetingTitle = string.Empty;
        string mEditScheduledMeeetingUrl = string.Empty;
        #endregion

        #region login
        string mLiveAction = string.Empty;
        string mLoginPassword = string.Empty;
        string mSecurityKey = string.Empty;
        string mDisplayName = string.Empty;
        #endregion        

        DualStreamModeManaged mDualStreamMode = DualStreamModeManaged.DUAL_STREAM_MODE_BOTH;

        Html5Urls mHtml5Urls = new Html5Urls();

        UserProfile mUserProfile = new UserProfile();
        UserDevice mUserDevice = new UserDevice();
        bool mUserInEnterprise = true;
        List<UserDevice> mUserDeviceList = new List<UserDevice>();
        UICallSessionMode mCallSessionMode = UICallSessionMode.CallOnly;
        UserLoginInfo mLoginUserInfo = new UserLoginInfo();
        ScheduledEvent mScheduledEvent = new ScheduledEvent();
        CloudMeetingRoom mCloudMeetingRoom = new CloudMeetingRoom();

        public DBProxyInfo ProxyInfo { get; set; } = new DBProxyInfo();

        public bool mNoCallFunction = false;
        public bool EnableContentAudio = false;
        public string CallMeetingId = string.Empty;

        //是否需要匿名入会
        bool mAnonNeedCall = false;
        public bool mAnonymousLogin = false;
        public bool mAnonymousCall = false;
        public string mAnonFulllStr = string.Empty;
        public string mAnonCodeStr = string.Empty;
        public string mAnonAddrStr = string.Empty;

        public bool StraightJoinAnonMeeting = false;

        public bool SchemeCallHasPwd = false;
        public string SchemeCallPwd = string.Empty;

        public string mSchemeCallURLStr { get; set; } = string.Empty;

        public bool IsSchemeCallAutoLogin { get; set; } = false;

        public bool mIsLoginSuccessed = false;

        public bool mQuitWhenCallFinish = false;

        public bool IsOnlineStartup { get; set; } = false;
        public bool IsMeetingOwner { get; set; } = false;
        public bool IsMeeting { get; set; } = false;

        #endregion

        /// <summary>
        /// Test server endpoint, updated by the NetTestList setter from the user's stored site
        /// selection.
        /// </summary>
        public NetTestServer mNetTestServer = new NetTestServer();
        public NetTestServer mNetTestServer_auto = new NetTestServer();
        /// <summary>
        /// Replaced with a freshly read configuration every time NetTestList is set with a
        /// non-empty list.
        /// </summary>
        public DBServerRouteConfig mNetTestDBConfig = new DBServerRouteConfig();

        public int ForceID { get; set; } = -1;
        public uint ForceOri { get; set; } = 0;
        public bool ForceLayoutIsVideoMute { get; set; } = false;

        public int MaxCell { get; set; } = -1;
        public uint MaxCellOri { get; set; } = 0;
        public bool MaxCellIsVideoMute { get; set; } = false;

        private Window mHideWindow = null;

        public ClientWindowState ClientWindowStat = ClientWindowState.Login;
        public bool IsIncomingCall = false;

        public bool IsLocalPreviewFlip { get; set; } = false;

        PopupNotify mNotify = null;

        bool mIsAnnotationOpenBySelf = false;

        public bool IsConfMgrEnableFecc { get; set; } = true;

        /// <summary>
        /// Becomes the nettoolserver of the default entry that the NetTestList setter puts at the
        /// front.
        /// </summary>
        string mTempServerip = string.Empty;

        /// <summary>
        /// Field initializers run during construction, so the first getIntance call needs
        /// Application.Current to exist and to hold this resource key. WPF's FindResource throws
        /// when the key is missing.
        /// </summary>
        private string mWorkingScreen = (string)Application.Current.FindResource("workingScreen");

        AppInfoManagedWrapped shareAppSelectedItem = null;
        #region api

        public VellaLix.Module.RestAPI.RouteOptionsResponse routeOptions = null;

        #endregion
        DBAutoRecallInfo mAutoRecallInfo = new DBAutoRecallInfo();

        System.Timers.Timer mRecallRecordTimer = null;

        System.Timers.Timer callingTipTimer = null;

        bool isIncommingCall = false;

        public bool bActiveUCToolBar = false;

        public bool mIsMainwindowOpen = true;

        // for custormized URI Scheme
        public string TorreRaCustomizedName = "torrera";
        public string RENREDEXCustomizedName = "lanvonor";
        public string LorleliaCustomizedName = "lorlelia";
        public string ValsaZaCustomizedName = "valsaza";

        public string MitaRoCustomizedName = "mitaro";
        public string PriteToCustomizedName = "synoto";

        public bool PasswordEnhancementMode = false;

        public string Topic { get; set; } = string.Empty;

        public int IsNeedRestartTag { get; set; } = -1;

        bool mSoftCallInvitation = false;

        bool IsRecvImageContent = false;

        public AudioMeterInfoManaged[] audioMeterInfos = null;

        private System.Timers.Timer mSyncRemoteVolumeTimer = null;
        private bool alreadyShow = false;

        private LayoutChangedInfoManaged mStreamInfo = null;

        LayoutChangedInfoManaged mLayoutInfo = null;

        /// <summary>
        /// The constructor is private, so code outside the class gets the instance through
        /// getIntance.
        /// </summary>
        AppUIState()
        {

        }

        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the instance exists, and the
        /// inner check stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static AppUIState getIntance()
        {
            if (gInstance == null)
            {
                lock(lockObj)
                {
                    if (gInstance == null)
                    {
                        gInstance = new AppUIState();
                    }
                }
            }

            return gInstance;
        }

        public Dispatcher AppDispatcher { get { return mAppDispatcher; } }
        public MainWindowRoute MainWindowLabel
        {
            get
            {
                return mMainWindowRoute;
            }
            set
            {
                // Cleanup runs only on a real change and is based on the route being left. Leaving
                // Settings while its video sub-page is active calls ReleaseLocalCamera, and
                // leaving Folders calls CleanFolersWeb. Both happen before the new route is
                // stored.
                if (value != mMainWindowRoute)
                {
                    if (mMainWindowRoute == MainWindowRoute.SettingsPage && mSetPageRoute == SetPageRoute.SetVideoPage)
                        ReleaseLocalCamera();
                    if (mMainWindowRoute == MainWindowRoute.FoldersPage)
                        CleanFolersWeb();
                    mMainWindowRoute = value;
                }
            }
        }
        public ConfPageRoute ConfPageLabel
        {
            get
            {
                return mConfPageRoute;
            }
            set
            {
                if (value != mConfPageRoute)
                {
                    mConfPageRoute = value;
                }
            }
        }
        public SetPageRoute SetPageLabel
        {
            get
            {
                return mSetPageRoute;
            }
            set
            {
                if (value != mSetPageRoute)
                {
                    // Leaving the video sub-page calls ReleaseLocalCamera. MainWindowLabel covers
                    // the other case, where the main page changes while this sub-route stays on
                    // video.
                    if (mSetPageRoute == SetPageRoute.SetVideoPage)
                        ReleaseLocalCamera();
                    mSetPageRoute = value;
                }
            }
        }
        public DeviceInfo SelectedDevice
        {
            get
            {
                return mSelectDevice;
            }
            set
            {
                // Null is ignored, so once a device is chosen this property cannot clear it.
                if (value != null)
                {
                    mSelectDevice = value;
                }
            }
        }
        public bool IsChairmanMode
        {
            get { return mIsChairmanMode; }
            set
            {
                mIsChairmanMode = value;
            }
        }
        public string ChairmanPID
        {
            get { return mChairmanPID; }
            set
            {
                mChairmanPID = value;
            }
        }

        public AppInfoManagedWrapped ShareAppSelectedItem 
        { 
            get { return shareAppSelectedItem; } 
            set { shareAppSelectedItem = value; }
        }
        
        
        public LayoutChangedInfoManaged LayoutInfo
        {
            get { return mLayoutInfo; }
            set { mLayoutInfo = value; }
        }

        public int CallIndex
        {
            get
            {
                return mCallIndex;
            }
            set
            {
                mCallIndex = value;
            }
        }

        public UIDialType CallType
        {
            get
            {
                return mCallType;
            }
            set
            {
                mCallType = value;
            }
        }

        public Html5Urls Html5Urls { get { return mHtml5Urls; } }

        public UIDualStreamSharingType UIDualStreamSharingType
        {
            get
            {
                return mUIDualStreamSharingType;
            }

            set
            {
                mUIDualStreamSharingType = value;
            }
        }
        public string SharingLocalCameraLink
        {
            get
            {
                return mSharingLocalCameraLink;
            }
            set
            {
                // Null becomes string.Empty. The string properties below follow the same rule,
                // except LiveAction, LoginPassword and DisplayName.
                if (value == null)
                {
                    value = string.Empty;
                }
                mSharingLocalCameraLink = value;
            }
        }

        public string ContentOnlyConnectNum
        {
            get
            {
                return mContentOnlyConnectNum;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                mContentOnlyConnectNum = value;
            }
        }
        public string MediaSharingFileName
        {
            get
            {
                return mMediaSharingFile;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                mMediaSharingFile = value;
            }
        }
        public string MediaSharingFilePath
        {
            get
            {
                return mMediaSharingPath;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                mMediaSharingPath = value;
            }
        }

        public DualStreamModeManaged DualStreamMode
        {
            get
            {
                return mDualStreamMode;
            }
            set
            {
                mDualStreamMode = value;
            }
        }

        /// <summary>
        /// The getter and setter use mLiveConfNo.
        /// </summary>
        public string LiveInfoQuery

        {
            get
            {
                return mLiveConfNo;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                mLiveConfNo = value;
            }
        }

        public string HostLiveQuery
        {
            get
            {
                return mHostLiveQuery;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                mHostLiveQuery = value;
            }
        }

        /// <summary>
        /// GalvelioLiveId reads and writes mLiveNumber, while LiveNumber below uses mLiveId. Go by
        /// the backing field when tracing either value.
        /// </summary>
        public string GalvelioLiveId
        {
            get
            {
                return mLiveNumber;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                mLiveNumber = value;
            }
        }

        public string LiveNumber
        {
            get
            {
                return mLiveId;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                mLiveId = value;
            }
        }

        public string ShareCenterUrl
        {
            get
            {
                return mShareCenterUrl;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                mShareCenterUrl = value;
            }
        }

        public string MeetingRoomDisplayName
        {
            get
            {
                return mMeetingRoomDisplayName;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                mMeetingRoomDisplayName = value;
            }
        }

        public string MeetingRoomNumber
        {
            get
            {
                return mMeetingRoomNumber;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                mMeetingRoomNumber = value;
            }
        }

        public string ScheduledMeeetingId
        {
            get
            {
                return mScheduledMeeetingId;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                mScheduledMeeetingId = value;
            }
        }
        public string ScheduledMeeetingTitle
        {
            get
            {
                return mScheduledMeeetingTitle;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                mScheduledMeeetingTitle = value;
            }
        }
        public string EditScheduledMeeetingUrl
        {
            get
            {
                return mEditScheduledMeeetingUrl;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                mEditScheduledMeeetingUrl = value;
            }
        }
        public bool IsScheduledMeeetingControl
        {
            get
            {
                return mIsScheduledMeeetingControl;
            }
            set
            {
                mIsScheduledMeeetingControl = value;
            }
        }
        public string SecurityKey
        {
            get
            {
                return mSecurityKey;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                mSecurityKey = value;
            }
        }

        public UserProfile UserProfile
        {
            get
            {
                return mUserProfile;
            }
            set
            {
                // Turns passwordExpireTime (milliseconds) into days left. It subtracts the
                // milliseconds from the epoch parsed in the code to DateTime.Now, both taken in
                // local time, then divides by 86,400,000 with long integer division and adds 1.
                // For example, 2.5 days ahead gives 2 + 1 = 3, and half a day past expiry gives 0
                // + 1 = 1, because the division truncates toward zero.
                mUserProfile = value;
                FenmeVex.ViewModel.DataManager.GetInstance().PasswordExpiredDays = (mUserProfile.passwordExpireTime - (long)(DateTime.Now.Subtract(DateTime.Parse("1970-1-1"))).TotalMilliseconds) / (1000 * 86400) + 1;
            }
        }

        /// <summary>
        /// Read-only here. The value starts as true.
        /// </summary>
        public bool UserInEnterprise
        {
            get
            {
                return mUserInEnterprise;
            }
        }

        public List<UserDevice> UserDeviceList
        {
            get
            {
                return mUserDeviceList;
            }
        }

        public UICallSessionMode CallSessionMode
        {
            get
            {
                return mCallSessionMode;
            }
            set
            {
                mCallSessionMode = value;
            }
        }

        /// <summary>
        /// LiveAction, LoginPassword and DisplayName store what they are given, null included,
        /// unlike the null-coercing string properties above.
        /// </summary>
        public string LiveAction
        {
            get
            {
                return mLiveAction;
            }
            set
            {
                mLiveAction = value;
            }
        }

        public string LoginPassword
        {
            get
            {
                return mLoginPassword;
            }
            set
            {
                mLoginPassword = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return mDisplayName;
            }
            set
            {
                mDisplayName = value;
            }
        }

        /// <summary>
        /// Auto-property, false until set.
        /// </summary>
        public bool WhiteboardOpenBySelf
        {
            get;
            set;
        }

        public UserLoginInfo LoginUserInfo
        {
            get
            {
                return mLoginUserInfo;
            }
            set
            {
                mLoginUserInfo = value;
            }
        }

        public ScheduledEvent ScheduledEvent
        {
            get
            {
                return mScheduledEvent;
            }
            set
            {
                mScheduledEvent = value;
            }
        }

        public CloudMeetingRoom CloudMeetingRoom
        {
            get
            {
                return mCloudMeetingRoom;
            }
            set
            {
                // Every assignment, including one with the same room, calls restGetcloudMeetingNum
                // with the new room's meetingNumber.
                mCloudMeetingRoom = value;
                GalvelioServiceFactory.getGalvelioService().restGetcloudMeetingNum(mCloudMeetingRoom.meetingNumber);
            }
        }

        CommonDebugConfig mCommonDebugConfig = new CommonDebugConfig();

        DBAppSettingsInfo mAppSettngsInfo = new DBAppSettingsInfo();
    }
}
