/*
 * Backs a content-sharing picker for an active call and starts the chosen kind of sharing.
 * prepareContentExecute rebuilds AppList with one entry per monitor, then optional whiteboard,
 * other-video and media-file entries, then one entry per visible top-level window, and opens the
 * picker. Action_SelectAppToShare then branches on the picked entry's numeric category (0 monitor,
 * 1 whiteboard, 2 other video, 3 media file, 4 window) and drives the dual-stream service and the
 * shared AppUIState and DataManager singletons. UpdateConfMgrState runs after each rebuild and
 * hides entries and switches button visibilities from mConfInfo. Hint text must be set through
 * MsgString before MsgIncallState, whose setter shows a timed popup that later hides itself
 * through a callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using Microsoft.Win32;
using WinXYSDK;
using VellaLix.Service;
using VellaLix.Utils.Common;
using MediaFileInfo = FenmeVex.ViewModel.DataManager.MediaFileInfo;
using WinForms = System.Windows.Forms;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Policy;
using System.Text;
using System.Threading;
using System.Linq;
using System.Diagnostics;
using Microsoft.WindowsAPICodePack.Shell;
using FenmeVex.Controls.UserControl;
using FenmeVex.View;

namespace FenmeVex.ViewModel
{
    public class CommonViewModel : ViewModelBase
    {
        /// <summary>
        /// Static logger shared by every instance, named with the class's short name.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(CommonViewModel).Name);

        /// <summary>
        /// Passed to popupNotify as the display interval, together with
        /// OnTimedMsgIncallCleanCallback, which resets the state when it runs.
        /// </summary>
        public static readonly int MSG_INCALL_CLEAN_INTERVAL = 6000;

        /// <summary>
        /// AppList
        /// </summary>
        public ObservableCollection<AppInfoManagedWrapped> appList = new ObservableCollection<AppInfoManagedWrapped>();
        /// <summary>
        /// Assigning a new collection raises the change event, but most code here mutates the
        /// existing collection in place with Clear, Add and Remove. Those changes reach bindings
        /// through ObservableCollection's own notifications.
        /// </summary>
        public ObservableCollection<AppInfoManagedWrapped> AppList
        {
            get { return appList; }
            set
            {
                appList = value;
                RaisePropertyChanged("AppList");
            }
        }
        /// <summary>
        /// MsgIncallState
        /// </summary>
        private MsgIncallShowState mMsgIncallShowState = MsgIncallShowState.MsgIncallHide;
        /// <summary>
        /// The setter always raises the change event, even for an unchanged value. For Show or
        /// LongInfoShow it pops up whatever MsgString holds right now, so the text must be assigned
        /// first. Setting Hide, as the timed callback does, does not start another popup, so the
        /// callback cannot loop.
        /// </summary>
        public MsgIncallShowState MsgIncallState
        {
            get { return mMsgIncallShowState; }
            set
            {
                mMsgIncallShowState = value;
                RaisePropertyChanged("MsgIncallState");

                if (mMsgIncallShowState == MsgIncallShowState.MsgIncallShow ||
                    mMsgIncallShowState == MsgIncallShowState.MsgIncallLongInfoShow)
                {
                    AppUIState.getIntance().popupNotify(MsgString, this.srcWin, 224, MSG_INCALL_CLEAN_INTERVAL, OnTimedMsgIncallCleanCallback, fontSize: 14, opacity: 0.8, disableParentWin: false);
                }
            }
        }
        /// <summary>
        /// ContentSendBorderBrush
        /// </summary>
        private Brush contentSendBorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00ffffff"));
        /// <summary>
        /// Set to Brush_capture when screen capture starts from a monitor entry, and back to
        /// Brush_transparent for the other sharing kinds.
        /// </summary>
        public Brush ContentSendBorderBrush
        {
            get { return contentSendBorderBrush; }
            set
            {
                contentSendBorderBrush = value;
                RaisePropertyChanged("ContentSendBorderBrush");
            }
        }
        /// <summary>
        /// ContentNormalBtnVisible
        /// </summary>
        private Visibility contentNormalBtnVisible = Visibility.Visible;
        public Visibility ContentNormalBtnVisible
        {
            get { return contentNormalBtnVisible; }
            set
            {
                contentNormalBtnVisible = value;
                RaisePropertyChanged("ContentNormalBtnVisible");
            }
        }
        /// <summary>
        /// ContentOnlyShareBtnVisible
        /// </summary>
        private Visibility contentOnlyShareBtnVisible = Visibility.Collapsed;
        /// <summary>
        /// The setter also drives ContentStopShareBtnVisible to the opposite value. Visible
        /// collapses the stop button, and Collapsed or Hidden makes the stop button Visible.
        /// </summary>
        public Visibility ContentOnlyShareBtnVisible
        {
            get { return contentOnlyShareBtnVisible; }
            set
            {
                contentOnlyShareBtnVisible = value;
                RaisePropertyChanged("ContentOnlyShareBtnVisible");

                if (contentOnlyShareBtnVisible == Visibility.Visible)
                {
                    ContentStopShareBtnVisible = Visibility.Collapsed;
                }
                else
                {
                    ContentStopShareBtnVisible = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// ContentStopShareBtnVisible
        /// </summary>
        private Visibility contentStopShareBtnVisible = Visibility.Collapsed;
        public Visibility ContentStopShareBtnVisible
        {
            get { return contentStopShareBtnVisible; }
            set
            {
                contentStopShareBtnVisible = value;
                RaisePropertyChanged("ContentStopShareBtnVisible");
            }
        }
        /// <summary>
        /// ContentForbiddenBtnVisible
        /// </summary>
        private Visibility contentForbiddenBtnVisible = Visibility.Collapsed;
        public Visibility ContentForbiddenBtnVisible
        {
            get { return contentForbiddenBtnVisible; }
            set
            {
                contentForbiddenBtnVisible = value;
                RaisePropertyChanged("ContentForbiddenBtnVisible");
            }
        }

        /// <summary>
        /// Set true when a monitor share or media share starts. Nothing in this class resets it.
        /// </summary>
        public bool mIsSharing = false;
        /// <summary>
        /// Holds the category of the last chosen entry, and -1 until the first choice. Case 4 of
        /// Action_SelectAppToShare reads it before updating it to tell a first window share from a
        /// re-share.
        /// </summary>
        public int currentShareCategory = -1;
        public Brush Brush_transparent = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00ffffff"));
        public Brush Brush_capture = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#53a9df"));
        public Brush Brush_pause = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#eca330"));
        /// <summary>
        /// IsEnabled
        /// </summary>
        private bool isEnabled = true;
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }

        private string mMsgString = string.Empty;

        /// <summary>
        /// Null and unchanged values are ignored, so no change event fires for the same text.
        /// MsgIncallState still pops the text up again on its own.
        /// </summary>
        public string MsgString
        {
            get { return mMsgString; }
            set
            {
                if (value != null && !value.Equals(this.mMsgString))
                {
                    this.mMsgString = value;
                    RaisePropertyChanged("MsgString");
                }
            }
        }

        /// <summary>
        /// While this is null, or not in chairman mode, UpdateConfMgrState returns without touching
        /// entries or buttons.
        /// </summary>
        public ConfMgmtInfoManaged mConfInfo = null;

        /// <summary>
        /// Looked up once at construction. FindResource throws when the key is missing, so
        /// construction needs the application resources loaded.
        /// </summary>
        private string mWorkingScreen = (string)Application.Current.FindResource("workingScreen");
        /// <summary>
        /// Reset to false on every selection. Set true only when a window entry is picked while the
        /// previous share was a monitor or a window.
        /// </summary>
        public bool isReShareApp = false;

        /// <summary>
        /// Runs when the popup interval ends and hides the message state.
        /// </summary>
        private void OnTimedMsgIncallCleanCallback()
        {
            MsgIncallState = MsgIncallShowState.MsgIncallHide;
        }

        /// <summary>
        /// Owner window for popups and the window whose monitor decides the working screen. It must
        /// be set before GetCurWorkScreenSpace or prepareContentExecute runs.
        /// </summary>
        public Window srcWin;

        private WindowState windowState;
        public WindowState WindowState
        {
            get
            {
                return windowState;
            }
            set
            {
                windowState = value;
                RaisePropertyChanged("WindowState");
            }
        }
        public void SetWindowEnableStatus(bool isEnable)
        {
            IsEnabled = isEnable;
        }

        /// <summary>
        /// Returns the full bounds of the monitor that holds srcWin, including any taskbar area,
        /// because it reads Bounds and not WorkingArea. It falls back to the primary monitor's
        /// bounds when no screen is found.
        /// </summary>
        private System.Drawing.Rectangle GetCurWorkScreenSpace()
        {
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(srcWin);

            if (windowInteropHelper != null)
            {
                WinForms.Screen screen = WinForms.Screen.FromHandle(windowInteropHelper.Handle);
                if (screen != null)
                {
                    return screen.Bounds;
                }
            }

            return WinForms.Screen.PrimaryScreen.Bounds;
        }

        /// <summary>
        /// Lets the user pick one or more media files. Cancelling changes nothing. On OK it
        /// publishes a playlist in selection order to DataManager and the first file's name and
        /// path to AppUIState. It then probes mediaFileDialog.FileName, which is the first selected
        /// file, and starts the media dual stream only if that probe accepts it.
        /// </summary>
        public void OpenMediaFile()
        {
            DualStreamModeManaged type = DualStreamModeManaged.DUAL_STREAM_MODE_FRAME_RATE_PRIORITY;

            OpenFileDialog mediaFileDialog = new OpenFileDialog();
            mediaFileDialog.Multiselect = true;
            mediaFileDialog.Filter = "Media Files(*.wmv,*.mp4,*.mpeg,*.avi,*.mov,*.rmvb,*.mkv,*.3gp,*.mp3,*.wav,*.wma)|*.wmv;*.mp4;*.mpeg;*.avi;*.mov;*.rmvb;*.mkv;*.3gp;*.mp3;*.wav;*.wma" +
                "|All Files(*.*)|*.*";
            mediaFileDialog.FilterIndex = 1;

            if (mediaFileDialog.ShowDialog() == true)
            {
                ContentSendBorderBrush = Brush_transparent;

                AppUIState.getIntance().PrePlayDualStream(UIDualStreamSharingType.MediaLocal, DualStreamModeManaged.DUAL_STREAM_MODE_PICTURE_ONLY);

                ObservableCollection<MediaFileInfo> mediaFilePlayList = new ObservableCollection<MediaFileInfo>();
                // SafeFileNames and FileNames are parallel arrays, so index i pairs a display name
                // with its full path. For example, picking a.mp4 and b.mp3 gives two entries, with
                // only a.mp4 marked "playing".
                for (int i = 0; i < mediaFileDialog.SafeFileNames.Length; i++)
                {
                    MediaFileInfo mediaFileInfo = new MediaFileInfo();
                    mediaFileInfo.mSafeFileName = mediaFileDialog.SafeFileNames[i];
                    mediaFileInfo.mFilePath = mediaFileDialog.FileNames[i];
                    mediaFileInfo.CurPlaying = "";
                    if (i == 0)
                    {
                        mediaFileInfo.CurPlaying = "playing";
                    }

                    mediaFilePlayList.Add(mediaFileInfo);
                }

                DataManager.GetInstance().MediaFilePlayList = mediaFilePlayList;

                // Index 0 exists because an OK result from the dialog carries at least one file.
                AppUIState.getIntance().MediaSharingFileName = mediaFilePlayList[0].mSafeFileName;
                AppUIState.getIntance().MediaSharingFilePath = mediaFilePlayList[0].mFilePath;

                AppUIState.getIntance().UIDualStreamSharingType = UIDualStreamSharingType.MediaLocal;
                // dualStreamStart reads AppUIState.DualStreamMode, which SetDualStreamMode has
                // just stored. When the probe rejects the file, only a hint appears, and
                // mIsSharing stays unchanged.
                if (SetDualStreamMode(mediaFileDialog.FileName) == true)
                {
                    GalvelioServiceFactory.getGalvelioService().dualStreamStart(AppUIState.getIntance().CallIndex, AppUIState.getIntance().DualStreamMode, DualStreamTypeManaged.DUAL_STREAM_TYPE_MEDIA);
                    mIsSharing = true;
                }
                else
                {
                    HintMessageShow("MEDIA_SHARING_VIDEO_OUTOFRANGE", MsgIncallShowState.MsgIncallShow);
                }
            }
        }
        /// <summary>
        /// Asks the service for the file's size and type and rejects anything wider than 1920 or
        /// taller than 1080. For example, 2560x1440 is logged and returns false, while 1920x1080
        /// passes. Accepted files map their type to a stream mode, and unlisted types keep
        /// frame-rate priority. The mode is stored in AppUIState.DualStreamMode before the method
        /// returns true.
        /// </summary>
        public bool SetDualStreamMode(string fileName)
        {
            MediaFileInfoManaged mediaFileInfo = GalvelioServiceFactory.getGalvelioService().getMediaFileType(fileName);

            //屏幕共享：不大于1080P
            if (mediaFileInfo.width > 1920 || mediaFileInfo.height > 1080)
            {
                log.Error("sharing media file resulution large than 1080p, height: " + mediaFileInfo.height + " width: " + mediaFileInfo.width);

                return false;
            }

            DualStreamModeManaged type = DualStreamModeManaged.DUAL_STREAM_MODE_FRAME_RATE_PRIORITY;
            switch (mediaFileInfo.type)
            {
                case MediaFileTypeManaged.MEDIAFILE_AUDIO:
                    type = DualStreamModeManaged.DUAL_STREAM_MODE_AUDIO_ONLY;
                    break;
                case MediaFileTypeManaged.MEDIAFILE_AUDIO_VIDEO:
                    type = DualStreamModeManaged.DUAL_STREAM_MODE_FRAME_RATE_PRIORITY;
                    break;
                case MediaFileTypeManaged.MEDIAFILE_AUDIO_VIDEO_PICTURE:
                    type = DualStreamModeManaged.DUAL_STREAM_MODE_SHARPNESS_FRAME_RATE_PRIORITY;
                    break;
                case MediaFileTypeManaged.MEDIAFILE_PICTURE:
                    type = DualStreamModeManaged.DUAL_STREAM_MODE_PICTURE_ONLY;
                    break;
            }

            AppUIState.getIntance().DualStreamMode = type;
            return true;
        }
        /// <summary>
        /// Resolves a string resource key into MsgString and then sets the state that triggers the
        /// popup. A missing key is logged, and both the text and the state stay unchanged, so
        /// nothing pops up.
        /// </summary>
        public void HintMessageShow(string resource, MsgIncallShowState state)
        {
            try
            {
                MsgString = (string)Application.Current.FindResource(resource);
                MsgIncallState = state;
            }
            catch (ResourceReferenceKeyNotFoundException)
            {
                log.Error("HintMessageShow Resource: " + resource + " Not Found");
            }
        }

        /// <summary>
        /// Entry point when the user picks an item in the picker. Without a call (CallIndex -1) or
        /// without a selection it just closes the picker. Otherwise it branches on category. Most
        /// branches finish by placing the content windows at rect and closing the picker, but the
        /// camera-setting failure path and the window re-share path return before those two steps.
        /// </summary>
        public void Action_SelectAppToShare(AppInfoManagedWrapped ShareAppSelectedItem)
        {
            if (-1 == AppUIState.getIntance().CallIndex || null == ShareAppSelectedItem)
            {
                AppUIState.getIntance().CloseShareContentWindow();
                return;
            }
            isReShareApp = false;
            DualStreamModeManaged type = DualStreamModeManaged.DUAL_STREAM_MODE_SHARPNESS_FRAME_RATE_PRIORITY;

            // Stream mode used by the monitor and window branches. It is sharpness plus frame rate
            // by default, and pure frame-rate priority when content audio is enabled.
            if (AppUIState.getIntance().EnableContentAudio) type = DualStreamModeManaged.DUAL_STREAM_MODE_FRAME_RATE_PRIORITY;

            // Starts as the bounds of srcWin's monitor. The monitor branch swaps it for the chosen
            // monitor, and the final SetContentWindowsLocation call uses whichever value it then
            // holds.
            System.Drawing.Rectangle rect = GetCurWorkScreenSpace();

            DataManager.GetInstance().Rect = rect;
            AppUIState.getIntance().CaptureContentWindow.SetShareCategory(ShareAppSelectedItem.category);
            ToolBarUC t = AppUIState.getIntance().CaptureContentWindow.FindName("uc_toolbar") as ToolBarUC;
            if (null != t)
                t.DisplayAnotation(true);

            switch (ShareAppSelectedItem.category)
            {
                case 0:
                    {
                        // dualStreamStart below runs only when this call returns true. The UI
                        // state, rectangles and DualStreamMode are updated either way.
                        bool isPreStop = AppUIState.getIntance().PrePlayDualStream(UIDualStreamSharingType.Screen, type);
                        (AppUIState.getIntance().CaptureContentWindow.FindName("uc_toolbar") as ToolBarUC).DisplayAnotation(true);
                        mIsSharing = true;
                        currentShareCategory = 0;

                        // The chosen monitor's rectangle is written to DataManager.Rect before
                        // setSeleteScreenRect reads it back, so the order of these lines matters.
                        DataManager.GetInstance().Rect = ShareAppSelectedItem.monitorRect; //only for selected screen
                        rect = ShareAppSelectedItem.monitorRect;
                        DataManager.GetInstance().RectAnotation = rect;
                        AppUIState.getIntance().setContentSharingScreen(ShareAppSelectedItem.AppName);
                        GalvelioServiceFactory.getGalvelioService().setSeleteScreenRect(DataManager.GetInstance().Rect);

                        AppUIState.getIntance().UIDualStreamSharingType = UIDualStreamSharingType.Screen;
                        ContentSendBorderBrush = Brush_capture;

                        if (isPreStop)
                        {
                            GalvelioServiceFactory.getGalvelioService().dualStreamStart(AppUIState.getIntance().CallIndex, type, DualStreamTypeManaged.DUAL_STREAM_TYPE_SCREENCAPTURE);
                        }

                        AppUIState.getIntance().DualStreamMode = type;
                    }
                    break;
                case 1:
                    {
                        // Before starting the whiteboard, this stops any running screen or window
                        // capture and closes a media sharing window. It then marks the sharing
                        // type NONE.
                        if (AppUIState.getIntance().UIDualStreamSharingType == UIDualStreamSharingType.Screen ||
                            AppUIState.getIntance().UIDualStreamSharingType == UIDualStreamSharingType.App)
                        {
                            GalvelioServiceFactory.getGalvelioService().stopScreenCapture();
                            GalvelioServiceFactory.getGalvelioService().dualStreamStop(AppUIState.getIntance().CallIndex, AppUIState.getIntance().DualStreamMode, DualStreamTypeManaged.DUAL_STREAM_TYPE_SCREENCAPTURE);
                        }
                        if (AppUIState.getIntance().UIDualStreamSharingType == UIDualStreamSharingType.MediaLocal || AppUIState.getIntance().UIDualStreamSharingType == UIDualStreamSharingType.MediaUrl)
                        {
                            AppUIState.getIntance().CloseShareMediaWindow();
                        }
                        AppUIState.getIntance().UIDualStreamSharingType = UIDualStreamSharingType.NONE;

                        ContentSendBorderBrush = Brush_transparent;

                        currentShareCategory = 1;

                        GalvelioServiceFactory.getGalvelioService().startWhiteboard(AppUIState.getIntance().CallIndex, "whiteboard");
                        AppUIState.getIntance().WhiteboardOpenBySelf = true;
                    }
                    break;
                case 2:
                    // The window is disabled before the camera settings window opens. When that
                    // call returns false, the method returns at once and skips the positioning and
                    // picker-closing steps at the end.
                    SetWindowEnableStatus(false);
                    if (false == AppUIState.getIntance().OpenSharingCameraSettingWindow_CallSession())
                    {
                        return;
                    }
                    ContentSendBorderBrush = Brush_transparent;
                    currentShareCategory = 2;
                    break;
                case 3:
                    {
                        // The stream mode and the start of the media stream are handled entirely
                        // inside OpenMediaFile.
                        currentShareCategory = 3;
                        OpenMediaFile();
                    }
                    break;
                case 4:
                    {
                        log.Info(string.Format("ShareAppSelectedItem: {0}", JsonUtil.toJson(ShareAppSelectedItem)));

                        ContentSendBorderBrush = Brush_transparent;

                        AppUIState.getIntance().PrePlayDualStream(UIDualStreamSharingType.App, DualStreamModeManaged.DUAL_STREAM_MODE_PICTURE_ONLY);
                        AppUIState.getIntance().UIDualStreamSharingType = UIDualStreamSharingType.App;
                        
                        // The annotation rectangle becomes the bounds of whichever monitor holds
                        // the chosen window.
                        WinForms.Screen scr = WinForms.Screen.FromHandle(ShareAppSelectedItem.HAppMainWnd);
                        DataManager.GetInstance().RectAnotation = scr.Bounds;

                        ShowToThisWindow(ShareAppSelectedItem);

                        // currentShareCategory still holds the previous choice here. When the
                        // previous share was a monitor (0) or a window (4), capture is restarted
                        // for the new window. A minimized window is restored and raised, then the
                        // stream is stopped and started with a 3000 ms pause, the handle goes to
                        // SelectAppWindowToShare, and the picker closes. currentShareCategory
                        // keeps its old value on this path.
                        if (currentShareCategory == 4 || currentShareCategory == 0)
                        {
                            isReShareApp = true;
                            if (Win32.IsIconic(ShareAppSelectedItem.HAppMainWnd))
                            {
                                Win32.ShowWindow(ShareAppSelectedItem.HAppMainWnd, (int)Win32.TWShowMode.SW_RESTORE);
                            }

                            Win32.BringWindowToTop(ShareAppSelectedItem.HAppMainWnd);
                            ContentSendBorderBrush = Brush_transparent;
                            GalvelioServiceFactory.getGalvelioService().dualStreamStop(AppUIState.getIntance().CallIndex, type, DualStreamTypeManaged.DUAL_STREAM_TYPE_SCREENCAPTURE);
                            Thread.Sleep(3000);
                            GalvelioServiceFactory.getGalvelioService().dualStreamStart(AppUIState.getIntance().CallIndex, type, DualStreamTypeManaged.DUAL_STREAM_TYPE_SCREENCAPTURE);
                            GalvelioServiceFactory.getGalvelioService().SelectAppWindowToShare(ShareAppSelectedItem.HAppMainWnd);
                            AppUIState.getIntance().CloseShareContentWindow();
                            return;
                        }
                        else
                        {
                            // Reached from any other previous state, such as -1 before any choice
                            // or 1 after a whiteboard share. It records category 4 and starts
                            // screen-capture streaming.
                            currentShareCategory = 4;
                            GalvelioServiceFactory.getGalvelioService().dualStreamStart(AppUIState.getIntance().CallIndex, type, DualStreamTypeManaged.DUAL_STREAM_TYPE_SCREENCAPTURE);
                        }                       
                    }
                    break;
            }
            // Reached by the monitor, whiteboard, media-file, first-time window and successful
            // camera paths.
            AppUIState.getIntance().SetContentWindowsLocation(rect);
            AppUIState.getIntance().CloseShareContentWindow();
        }

        #region ShareContent

        /// <summary>
        /// Window state remembered when the picker is prepared. It is copied from windowState, not
        /// read from srcWin.
        /// </summary>
        public System.Windows.WindowState LastWindowState { get; set; }

        /// <summary>
        /// Rebuilds AppList in a fixed order: monitors, then the whiteboard, then other video and
        /// media file, then windows merged in by DetermineApplistV2. It then applies conference
        /// policy and opens the picker. Any exception is logged, and the picker is then not opened.
        /// </summary>
        public void prepareContentExecute()
        {
            try
            {
                AppList.Clear();
                LastWindowState = windowState;

                int i = 1;
                Dictionary<string, System.Drawing.Rectangle> dicScreen2DisplayRect = new Dictionary<string, System.Drawing.Rectangle>();
                System.Windows.Forms.Screen scr = null;
                IntPtr mainHwnd = IntPtr.Zero;
                // mainHwnd stays IntPtr.Zero when no call session window exists. When it does
                // exist, the handle comes from srcWin, not from mCallSessionWindow.
                if (AppUIState.getIntance().mCallSessionWindow != null)
                {
                    mainHwnd = new WindowInteropHelper(srcWin).Handle;
                }
                scr = System.Windows.Forms.Screen.FromHandle(mainHwnd);

                MonitorInfoManaged[] allMonitorInfo = GalvelioServiceFactory.getGalvelioService().getMonitorList();
                if (allMonitorInfo != null && allMonitorInfo.Length > 0)
                {
                    foreach (var x in allMonitorInfo)
                    {
                        AppInfoManagedWrapped app = new AppInfoManagedWrapped();
                        // The monitor whose device name matches the screen holding the window is
                        // labelled as the working screen, and the others are numbered from 1 in
                        // enumeration order. For example, with three monitors and the middle one
                        // current, the names are shareContent 1, the working screen, and
                        // shareContent 2.
                        if (scr != null && x.monitorName.Equals(scr.DeviceName))
                        {
                            app.category = 0;
                            app.AppName = mWorkingScreen;
                            app.Thumbnail = x.thumbnail;
                            app.monitorRect = x.monitorRect;
                        }
                        else
                        {
                            string tempName = (string)Application.Current.FindResource("shareContent") + " " + i++;//共享桌面
                            app.category = 0;
                            app.AppName = tempName;
                            app.Thumbnail = x.thumbnail;
                            app.monitorRect = x.monitorRect;                            
                        }
                        AppList.Add(app);
                    }
                }

                // Both the client configuration and the DataManager flag must be true for the
                // whiteboard entry to appear.
                if (DataManager.GetInstance().ClientConfigs.enableWhiteboard && DataManager.GetInstance().ShowWhiteboard)
                {
                    AppList.Add(new AppInfoManagedWrapped
                    {
                        category = 1,
                        AppName = (string)Application.Current.FindResource("WHITE_BOARD"),
                        Thumbnail = (BitmapImage)Application.Current.FindResource("imgWhiteIcon")
                    });
                }
                
                AppList.Add(new AppInfoManagedWrapped
                {
                    category = 2,
                    AppName = (string)Application.Current.FindResource("OTHER_SHARING_VIDEO"),
                    Thumbnail = (BitmapImage)Application.Current.FindResource("imgOtherMediaFileIcon")
                });

                AppList.Add(new AppInfoManagedWrapped
                {
                    category = 3,
                    AppName = (string)Application.Current.FindResource("MEDIA_SHARING_FILE"),
                    Thumbnail = (BitmapImage)Application.Current.FindResource("imgMediaFileIcon")
                });

                DetermineApplistV2();
                
                //控制顶会模式下的app列表状态
                UpdateConfMgrState();

                AppUIState.getIntance().OpenShareContentWindow();
            }
            catch (Exception ex)
            {
                log.Error("prepareContentExecute error", ex);
            }          
        }

        /// <summary>
        /// Merges windows reported by the service's GetTopLevelAppList into AppList by window
        /// handle. Unknown handles are added as category 4, and category-4 entries whose handle is
        /// no longer reported are removed. A null result leaves the list untouched, but the
        /// conference policy still runs.
        /// </summary>
        public void DetermineApplist()
        {
            try
            {
                AppInfoManaged[] appInforMangedApp = GalvelioServiceFactory.getGalvelioService().GetTopLevelAppList();

                if (appInforMangedApp != null)
                {
                    List<AppInfoManaged> temp = appInforMangedApp.ToList();
                    IList<AppInfoManaged> FilteredApp = temp.Where(p => !AppList.Any(p2 => p2.HAppMainWnd == p.hAppMainWnd)).ToList();

                    foreach (AppInfoManaged app in FilteredApp)
                    {
                        AppList.Add(new AppInfoManagedWrapped
                        {
                            category = 4,
                            AppName = app.appName,
                            Thumbnail = app.thumbnail,
                            HAppMainWnd = app.hAppMainWnd,
                            ProcessName = "",
                            ProcessId = app.processId
                        });
                        log.Info("app.hwd: " + app.hAppMainWnd.ToString() + "app.name:" + app.appName + "  Processname:" + "");
                    }

                    // Monitor and fixed entries usually carry no handle from the list, so they
                    // land in toDel as well. The category check below keeps them in the list.
                    IList<FenmeVex.ViewModel.AppInfoManagedWrapped> toDel = AppList.Where(p => !temp.Any(p2 => p2.hAppMainWnd == p.HAppMainWnd)).ToList();

                    foreach (var x in toDel)
                    {
                        if (x.category == 4)
                        {
                            AppList.Remove(x);
                        }
                    }
                }

                //控制顶会模式下的app列表状态
                UpdateConfMgrState();
            }
            catch (Exception error)
            {
                log.Error(error);
            }
        }

        /// <summary>
        /// Runs only in chairman mode with conference info present. Content entries (categories 0,
        /// 2, 3, 4) and the whiteboard entry (1) are marked "hide" or "" separately from the two
        /// disable flags. The button visibilities are then derived from whether either kind of
        /// sharing remains allowed.
        /// </summary>
        public void UpdateConfMgrState()
        {
            bool enableShareContent = false;
            bool enableShareWhiteboard = false;

            if (null == mConfInfo || !mConfInfo.isChairmanMode)
            {
                return;
            }

            if (mConfInfo.contentIsDisabled)
            {
                if (AppList?.Count > 0)
                {
                    foreach (var e in AppList)
                    {
                        if (e.category == 0 || e.category == 2 || e.category == 3 || e.category == 4)
                        {
                            e.IsVisible = "hide";
                        }
                    }
                }
            }
            else
            {
                enableShareContent = true;
                if (AppList?.Count > 0)
                {
                    foreach (var e in AppList)
                    {
                        if (e.category == 0 || e.category == 2 || e.category == 3 || e.category == 4)
                        {
                            e.IsVisible = "";
                        }
                    }
                }
            }

            if (mConfInfo.whiteboardIsDisabled)
            {
                if (AppList?.Count > 0)
                {
                    foreach (var e in AppList)
                    {
                        if (e.category == 1)
                        {
                            e.IsVisible = "hide";
                        }
                    }
                }
            }
            else
            {
                enableShareWhiteboard = true;
                if (AppList?.Count > 0)
                {
                    foreach (var e in AppList)
                    {
                        if (e.category == 1)
                        {
                            e.IsVisible = "";
                        }
                    }
                }
            }

            // Resetting OnlyShare to Collapsed makes its setter show the stop button, and the next
            // line collapses it again. The final result depends on the checks below. If sharing is
            // allowed and the stream is idle, OnlyShare shows and Stop hides. While negotiating or
            // sending, Stop shows instead. When both are forbidden, only the forbidden button
            // shows.
            ContentNormalBtnVisible = Visibility.Collapsed;
            ContentForbiddenBtnVisible = Visibility.Collapsed;
            ContentOnlyShareBtnVisible = Visibility.Collapsed;
            ContentStopShareBtnVisible = Visibility.Collapsed;
            if (enableShareContent || enableShareWhiteboard)
            {
                if (AppUIState.getIntance().mDualStreamState != DualStreamStateManaged.Negotiate &&
                            AppUIState.getIntance().mDualStreamState != DualStreamStateManaged.Sending)
                {
                    ContentOnlyShareBtnVisible = Visibility.Visible;
                }
                else
                {
                    ContentOnlyShareBtnVisible = Visibility.Collapsed;
                }

                ContentNormalBtnVisible = Visibility.Visible;
            }
            else
            {
                ContentForbiddenBtnVisible = Visibility.Visible;
                // With content and whiteboard both disabled, the share content window itself is
                // switched to its disabled state.
                AppUIState.getIntance().ShareContenWindow.SwitchEnableState(false);
            }
        }

        #endregion
        
        #region ShareContent
        /// <summary>
        /// Same merge as DetermineApplist, but the window list comes from this class's own
        /// EnumWindows pass, and process names are copied too. Unknown handles are added as
        /// category 4, vanished category-4 entries are removed, and the conference policy runs
        /// afterwards.
        /// </summary>
        public void DetermineApplistV2()
        {
            try
            {
                //枚举获取应用窗口信息列表
                List<AppInfoManagedWrapped> ls = GetTopWindows();

                if (ls != null)
                {
                    List<AppInfoManagedWrapped> temp = ls;
                    IList<AppInfoManagedWrapped> FilteredApp = temp.Where(p => !AppList.Any(p2 => (IntPtr)p2.HAppMainWnd == p.HAppMainWnd)).ToList();

                    foreach (AppInfoManagedWrapped app in FilteredApp)
                    {
                        AppList.Add(new AppInfoManagedWrapped
                        {
                            category = 4,
                            AppName = app.AppName,
                            Thumbnail = app.Thumbnail,
                            HAppMainWnd = app.HAppMainWnd,
                            ProcessName = app.ProcessName,
                            ProcessId = app.ProcessId
                        });
                        log.Info("app.hwd: " + app.HAppMainWnd.ToString() + ",app.name:" + app.AppName + ",Processname:" + "");
                    }

                    IList<FenmeVex.ViewModel.AppInfoManagedWrapped> toDel = AppList.Where(p => !temp.Any(p2 => (IntPtr)p2.HAppMainWnd == p.HAppMainWnd)).ToList();

                    foreach (var x in toDel)
                    {
                        if (x.category == 4)
                        {
                            AppList.Remove(x);
                        }
                    }
                }

                //控制顶会模式下的app列表状态
                UpdateConfMgrState();
            }
            catch (Exception error)
            {
                log.Error(error);
            }
        }

        /// <summary>
        /// Scratch list that GetTopWindows replaces and Callback appends to. Because it is a shared
        /// field, one enumeration must finish before another starts.
        /// </summary>
        private List<AppInfoManagedWrapped> windows;

        /// <summary>
        /// EnumWindows calls Callback synchronously once per top-level window before it returns.
        /// The list is therefore complete when it is returned here.
        /// </summary>
        private List<AppInfoManagedWrapped> GetTopWindows()
        {
            windows = new List<AppInfoManagedWrapped>();
            Win32.EnumWindows(Callback, 0);
            return windows;
        }

        /// <summary>
        /// Filters windows for the picker. It skips this view model's own handle, windows missing
        /// any TARGETWINDOW style bit, windows titled "ShareContentWindow" and windows without an
        /// icon. Among the rest it keeps only visible windows with a non-empty title. It always
        /// returns true so that enumeration continues.
        /// </summary>
        bool Callback(IntPtr hwnd, int lParam)
        {
            if (hwnd == handle)
                return true;

            // The mask comparison requires every bit of TARGETWINDOW to be set, not just one of
            // them.
            if ((Win32.GetWindowLongA(hwnd, Win32.GWL_STYLE) & Win32.TARGETWINDOW) == Win32.TARGETWINDOW)
            {
                // The 256-character buffers cap what the Win32 calls write, so longer titles are
                // cut to fit.
                StringBuilder sb = new StringBuilder(256);
                Win32.GetClassName(hwnd, sb, sb.Capacity);
                StringBuilder sb2 = new StringBuilder(256);
                Win32.GetWindowText(hwnd, sb2, sb2.Capacity);

                AppInfoManagedWrapped window = new AppInfoManagedWrapped();
                window.HAppMainWnd = hwnd;

                window.AppName = sb2.ToString();

                #region 增加过滤条件，过滤掉共享内容窗口
                if (sb2.ToString().Equals("ShareContentWindow"))
                {
                    return true;
                }
                #endregion

                bool isRealWindow = !String.IsNullOrEmpty(window.AppName) && Win32.IsWindowVisible(hwnd);
                // The icon is fetched, and a null result rejects the window, before the visibility
                // test is applied. Hidden windows with an icon still go through the process lookup
                // below.
                window.Thumbnail = GetImageSourceAppIcon(hwnd);
                if (window.Thumbnail == null)
                {
                    return true;
                }

                uint processId;
                Win32.GetWindowThreadProcessId(hwnd, out processId);
                window.ProcessId = processId;
                Process p = Process.GetProcessById((int)processId);
                if (p.ProcessName != null)
                {
                    window.ProcessName = p.ProcessName;
                }              

                if (isRealWindow)
                {
                    windows.Add(window);
                }
            }

            return true;
        }
        /// <summary>
        /// Tries the window's own icons (big, then small, then small2) and then the class icons
        /// (normal, then small), keeping the first non-zero handle. It returns null when all five
        /// are zero, and Callback then drops the window. The icon becomes a BitmapSource at its
        /// full size.
        /// </summary>
        public BitmapSource GetImageSourceAppIcon(IntPtr hwnd)
        {
            var hIcon = Win32.SendMessage(hwnd, Win32.WM_GETICON, Win32.ICON_BIG, 0);

            if (hIcon == IntPtr.Zero)
                hIcon = Win32.SendMessage(hwnd, Win32.WM_GETICON, Win32.ICON_SMALL, 0);
            if (hIcon == IntPtr.Zero)
                hIcon = Win32.SendMessage(hwnd, Win32.WM_GETICON, Win32.ICON_SMALL2, 0);
            if (hIcon == IntPtr.Zero)
                hIcon = GetClassLongPtr(new HandleRef(this, hwnd), Win32.GCL_HICON);
            if (hIcon == IntPtr.Zero)
                hIcon = GetClassLongPtr(new HandleRef(this, hwnd), Win32.GCL_HICONSM);

            if (hIcon == IntPtr.Zero) return null;

            var myIcon = System.Drawing.Icon.FromHandle(hIcon);
            return Imaging.CreateBitmapSourceFromHIcon(myIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// Picks the entry point by pointer size: IntPtr.Size 8 calls the 64-bit function, and 4
        /// widens the 32-bit result. Any exception is logged and returns IntPtr.Zero, so icon
        /// lookup simply moves to its next fallback.
        /// </summary>
        public static IntPtr GetClassLongPtr(HandleRef hWnd, int nIndex)
        {
            try
            {
                if (IntPtr.Size > 4)
                    return Win32.GetClassLongPtr64(hWnd, nIndex);
                else
                    return new IntPtr(Win32.GetClassLongPtr32(hWnd, nIndex));
            }
            catch (Exception error)
            {
                log.Error(error);
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Handle that Callback skips during enumeration. It stays IntPtr.Zero until
        /// OnWindowHandleAvailable supplies one.
        /// </summary>
        IntPtr handle = IntPtr.Zero;
        internal void OnWindowHandleAvailable(IntPtr windowHandle)
        {
            this.handle = windowHandle;
        }

        /// <summary>
        /// Acts only when the chosen window belongs to a process named Taskmgr and is minimized,
        /// and then switches to it. Every other selection passes through unchanged.
        /// </summary>
        private void ShowToThisWindow(AppInfoManagedWrapped shareAppSelectedItem)
        {
            if (shareAppSelectedItem == null)
            {
                return;
            }

            if(string.IsNullOrEmpty(shareAppSelectedItem.ProcessName) == false)
            {
                if (shareAppSelectedItem.ProcessName.Equals("Taskmgr"))
                {
                    log.Info("Share Taskmanager");
                    if (Win32.IsIconic(shareAppSelectedItem.HAppMainWnd))
                    {
                        Win32.SwitchToThisWindow(shareAppSelectedItem.HAppMainWnd, true);
                        return;
                    }
                }
            }
        }

        #endregion
    }
}
