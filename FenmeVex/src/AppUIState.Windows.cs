/*
 * Lazily creates, opens and closes the application's WPF windows, keeping one cached instance per
 * window kind in fields of the partial AppUIState class. Most window properties build their window
 * on first read and return the cached one afterwards. The matching Close method closes the window
 * and clears the field, so the next read builds a fresh one, since WPF cannot show a closed window
 * again. Open methods pick an owner among the login, main, call-session and content-only windows,
 * based on which exist or on ClientWindowStat, and several set that state before showing. The
 * content-send and share-content windows are built in a mode that depends on which parent window
 * exists, so that parent must be created first.
 */
using System;
using System.Diagnostics;
using FenmeVex.Controls;
using FenmeVex.View;
using FenmeVex.View.CallWindows;
using FenmeVex.ViewModel;
using VellaLix.Module.DataCenter;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using VellaLix.Module.WebSocket;
using VellaLix.Service;
using VellaLix.Service.Types;
using WinXYSDK;
using FenmeVex.Locator;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using UICommons;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace FenmeVex
{
    internal partial class AppUIState : IGalvelioServiceObserver,
        INativeMediaCallbacks,
        ILogUploaderCallbacks,
        IRestAPICallBacks,
        IDatabaseMgrCallbacks,
        IAccessMgrCallbacks,
        IWinXYSDKCallbacks,
        IWhiteboardMgrCallbacks,
        IAnnotationMgrCallbacks,
        IWinNetToolCallbacks
    {

        public DBAppSettingsInfo AppSettingsInfo
        {
            get
            {
                return mAppSettngsInfo;
            }
            set
            {
                mAppSettngsInfo = value;
            }
        }

        public CommonDebugConfig CommonDebugConfig
        {
            get
            {
                return mCommonDebugConfig;
            }
            set
            {
                mCommonDebugConfig = value;
            }
        }

        /// <summary>
        /// Read-only here; no setter is exposed, so callers can only observe mandatoryUpgrade.
        /// </summary>
        public bool MandatoryUpgrade
        {
            get
            {
                return mandatoryUpgrade;
            }
        }

        /// <summary>
        /// Built on first read and then kept. Unlike MainControlWindow it is not rebuilt after the
        /// window closes: only a null field triggers creation.
        /// </summary>
        public LoginWindow LoginWindow
        {
            get
            {
                if (mLoginWindow == null)
                {
                    mLoginWindow = new LoginWindow();
                }

                return mLoginWindow;
            }
        }

        public ProxySetWindow ProxySetWindow
        {
            get
            {
                if (mProxySetWindow == null)
                {
                    mProxySetWindow = new ProxySetWindow();
                }

                return mProxySetWindow;
            }
        }

        /// <summary>
        /// Rebuilt when the field is null or the window reports mIsClosed. WPF throws if a closed
        /// window is shown again, so a read after the user closes the main window yields a new
        /// instance instead.
        /// </summary>
        public MainWindow MainControlWindow
        {
            get
            {
                if (mMainCtlWindow == null || mMainCtlWindow.mIsClosed)
                {
                    mMainCtlWindow = new MainWindow();
                }

                return mMainCtlWindow;
            }
        }

        /// <summary>
        /// Same close-aware rule as MainControlWindow, using the control's IsClosed flag, so a
        /// closed upload popup is replaced on the next read.
        /// </summary>
        public PopupUpload PopUploadUC
        {
            get
            {
                if (mPopUpload == null || mPopUpload.IsClosed)
                {
                    mPopUpload = new PopupUpload();
                }

                return mPopUpload;
            }
        }

        /// <summary>
        /// Lazy pattern shared by most properties below: built on first read, reused until the
        /// matching Close method closes it and sets the field back to null.
        /// </summary>
        public MeetingManagerWindow MeetingManagerWindow
        {
            get
            {
                if (mMeetingManagerWindow == null)
                {
                    mMeetingManagerWindow = new MeetingManagerWindow();
                }

                return mMeetingManagerWindow;
            }
        }

        public CallSessionWindow CallSessionWindow
        {
            get
            {
                if (mCallSessionWindow == null)
                {
                    mCallSessionWindow = new CallSessionWindow();
                }

                return mCallSessionWindow;
            }
        }

        public RegistrationWindow RegistrationWindow
        {
            get
            {
                if (mRegistrationWindow == null)
                {
                    mRegistrationWindow = new RegistrationWindow();
                }

                return mRegistrationWindow;
            }
        }

        public QuizTipWindow QuizTipWindow
        {
            get
            {
                if (mQuizTipWindow == null)
                {
                    mQuizTipWindow = new QuizTipWindow();
                }

                return mQuizTipWindow;
            }
        }

        public QuizWindow QuizWindow
        {
            get
            {
                if (mQuizWindow == null)
                {
                    mQuizWindow = new QuizWindow();
                }

                return mQuizWindow;
            }
        }

        /// <summary>
        /// Private; in this file only OpenCallStatisticWindow reads it, and that method attaches a
        /// Closed handler which clears the field when the user closes the window.
        /// </summary>
        private CallStatisticWindow CallStatisticWindow
        {
            get
            {
                if (mCallStatisticWindow == null)
                {
                    mCallStatisticWindow = new CallStatisticWindow();
                }

                return mCallStatisticWindow;
            }
        }

        /// <summary>
        /// Unlike the plain lazy properties, this one may return null: when neither a call-session
        /// nor a content-only window exists, nothing is created.
        /// </summary>
        public ContentSendWindow CaptureContentWindow
        {
            get
            {
                // Uses the same lock as CloseContentSendWindow, so creating the window and closing
                // and clearing it cannot interleave.
                lock(ChildwindowlockObj)
                {
                    if (mContentSendWindow == null)
                    {
                        // The constructor flag records the parent: false when a call-session
                        // window exists, true for content-only. The call session wins if both
                        // exist.
                        if (mCallSessionWindow != null)
                        {
                            mContentSendWindow = new ContentSendWindow(false);
                        }
                        else if (mContentOnlyWindow != null)
                        {
                            mContentSendWindow = new ContentSendWindow(true);
                        }
                    }
                }

                // The field is read after the lock is released, so a concurrent
                // CloseContentSendWindow can make this return null.
                return mContentSendWindow;
            }
        }

        /// <summary>
        /// Reading this creates the content-only window. Once that field is set and no call-session
        /// window exists, CaptureContentWindow and ShareContenWindow build their content-only
        /// variants (constructor argument true).
        /// </summary>
        private ContentOnlyWindow ContentOnlyWindow
        {
            get
            {
                if (mContentOnlyWindow == null)
                {
                    mContentOnlyWindow = new ContentOnlyWindow();
                }

                return mContentOnlyWindow;
            }
        }

        public UpgradeWindow UpgradeWindow
        {
            get
            {
                if (mUpgradeWindow == null)
                {
                    mUpgradeWindow = new UpgradeWindow();
                }

                return mUpgradeWindow;
            }
        }

        public HostLiveWindow HostLiveWindow
        {
            get
            {
                if (mHostLiveWindow == null)
                {
                    mHostLiveWindow = new HostLiveWindow();
                }

                return mHostLiveWindow;
            }
        }

        public ShareCenterPlayWindow ShareCenterPlayWindow
        {
            get
            {
                if (mShareCenterPlayWindow == null)
                {
                    mShareCenterPlayWindow = new ShareCenterPlayWindow();
                }

                return mShareCenterPlayWindow;
            }
        }

        public SettingWindow SettingWindow
        {
            get
            {
                if (mSettingWindow == null)
                {
                    mSettingWindow = new SettingWindow();
                }

                return mSettingWindow;
            }
        }

        public DTMFWindow DTMFWindow
        {
            get
            {
                if (mDTMFWindow == null)
                {
                    mDTMFWindow = new DTMFWindow();
                }

                return mDTMFWindow;
            }
        }

        public InviteCallWindow InviteCallWindow
        {
            get
            {
                if (mInviteCallWindow == null)
                {
                    mInviteCallWindow = new InviteCallWindow();
                }

                return mInviteCallWindow;
            }
        }

        public FeccOpWindow FECCWindow
        {
            get
            {
                if (mFeccWindow == null)
                {
                    mFeccWindow = new FeccOpWindow();
                }

                return mFeccWindow;
            }
        }

        /// <summary>
        /// Same parent-dependent construction as CaptureContentWindow but without the lock. It
        /// returns null when neither parent window exists, and OpenShareContentWindow relies on its
        /// catch block for that case.
        /// </summary>
        public ShareContentWindow ShareContenWindow
        {
            get
            {
                if (mShareContentWindow == null)
                {
                    if (mCallSessionWindow != null)
                    {
                        mShareContentWindow = new ShareContentWindow(false);
                    }
                    else if (mContentOnlyWindow != null)
                    {
                        mShareContentWindow = new ShareContentWindow(true);
                    }
                }
                return mShareContentWindow;
            }
        }

        public double FECC_gobal_Left
        {
            get; set;
        }

        public double FECC_gobal_Top
        {
            get; set;
        }

        /// <summary>
        /// The owner is assigned only when the window is first built, and only if a share-content
        /// window exists then. The _ContentOnly and _CallSession openers below overwrite it on each
        /// call.
        /// </summary>
        public SharingCameraSettingWindow SharingCameraSettingWindow
        {
            get
            {
                if (mSharingCameraSettingWindow == null)
                {
                    mSharingCameraSettingWindow = new SharingCameraSettingWindow();
                    if (mShareContentWindow != null)
                    {
                        mSharingCameraSettingWindow.Owner = mShareContentWindow;
                    }
                }
                return mSharingCameraSettingWindow;
            }
        }

        public MediaFileShareWindow ShareMediaWindow
        {
            get
            {
                if (mShareMediaWindow == null)
                {
                    mShareMediaWindow = new MediaFileShareWindow();
                }

                return mShareMediaWindow;
            }
        }

        public CameraShareWindow ShareCameraWindow
        {
            get
            {
                if (mCameraShareWindow == null)
                {
                    mCameraShareWindow = new CameraShareWindow();
                }

                return mCameraShareWindow;
            }
        }

        public ContentSendFailHintWindow ContentSendFailHintWindow
        {
            get
            {
                if (mContentSendFailHintWindow == null)
                {
                    mContentSendFailHintWindow = new ContentSendFailHintWindow();
                }

                return mContentSendFailHintWindow;
            }
        }

        public ScheduleMeetingWindow ScheduleMeetingWindow
        {
            get
            {
                if (mScheduleMeetingWindow == null)
                {
                    mScheduleMeetingWindow = new ScheduleMeetingWindow();
                }

                return mScheduleMeetingWindow;
            }
        }

        public WhiteboardWindow WhiteboardWindow
        {
            get
            {
                if (mWhiteboardWindow == null)
                {
                    mWhiteboardWindow = new WhiteboardWindow();
                }

                return mWhiteboardWindow;
            }
        }

        public AnnotationWindow AnnotationWindow
        {
            get
            {
                if (mAnnotationWindow == null)
                {
                    mAnnotationWindow = new AnnotationWindow();
                }

                return mAnnotationWindow;
            }
        }

        public ContentRecvAnnotationMenu ContentRecvAnnotationMenu
        {
            get
            {
                if (mAnnotationMenu == null)
                {
                    mAnnotationMenu = new ContentRecvAnnotationMenu();
                }

                return mAnnotationMenu;
            }
        }

        /// <summary>
        /// Always constructed with false; OpenRegisterWindow switches the mode afterwards through
        /// SetForgotStatus.
        /// </summary>
        public RegisterWindow RegisterWindow
        {
            get
            {
                if (mRegisterWindow == null)
                {
                    mRegisterWindow = new RegisterWindow(false);
                }
                return mRegisterWindow;
            }
        }

        /// <summary>
        /// Private; reached only through OpenIncomingCallWindow, which sets its position before
        /// each Show.
        /// </summary>
        private IncomingCallWindow IncomingCallWindow
        {
            get
            {
                if (mIncomingCallWindow == null)
                {
                    mIncomingCallWindow = new IncomingCallWindow();
                }
                return mIncomingCallWindow;
            }
        }

        /// <summary>
        /// ClientWindowStat is set first because OpenProxySetWindow reads it to decide whether the
        /// login window should own the proxy dialog.
        /// </summary>
        public void OpenLoginWindow()
        {
            ClientWindowStat = ClientWindowState.Login;
            ((LoginViewModel)LoginWindow.DataContext).InitLogin(LoginUserInfo);
            
            LoginWindow.Show();
        }

        /// <summary>
        /// The owner follows ClientWindowStat: the login window in the Login state, the main window
        /// in MainwindowShow. In any other state no owner is assigned here.
        /// </summary>
        public void OpenProxySetWindow()
        {
            try
            {
                if (mLoginWindow != null && ClientWindowStat == ClientWindowState.Login)
                {
                    ProxySetWindow.Owner = mLoginWindow;
                }

                if (mMainCtlWindow != null && ClientWindowStat == ClientWindowState.MainwindowShow)
                {
                    ProxySetWindow.Owner = mMainCtlWindow;
                }
                // ShowDialog blocks until the proxy window closes. Any exception, including one
                // from assigning an owner, is logged and not rethrown.
                ProxySetWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ProxySetWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Closing also nulls the field, so the next OpenProxySetWindow builds a new dialog rather
        /// than reusing a closed one.
        /// </summary>
        public void CloseProxySetWindow()
        {
            if (mProxySetWindow != null)
            {
                mProxySetWindow.Close();
                mProxySetWindow = null;
            }
        }

        /// <summary>
        /// For an anonymous login the main window is never shown and ClientWindowStat is left
        /// unchanged; only a log line is written.
        /// </summary>
        public void OpenMainControlWindow()
        {
            if (mAnonymousLogin)
            {
                log.Info("anonymous login can not show main window");
            }
            else
            {
                ClientWindowStat = ClientWindowState.MainwindowShow;

                MainControlWindow.Show();
            }

        }

        public void OpenMeetingManagerWindow()
        {
            MeetingManagerWindow.Show();
        }

        /// <summary>
        /// Marks the client as in a video call before showing. OpenProxySetWindow will then find
        /// neither of its two states and assign no owner.
        /// </summary>
        public void OpenCallSessionWindow()
        {
            ClientWindowStat = ClientWindowState.InVideoCall;
            CallSessionWindow.Show();
        }

        /// <summary>
        /// Ownership goes to whichever parent is currently visible. Because the content-only check
        /// runs second, it wins when both are visible; if neither is, the previous owner, if any,
        /// is kept.
        /// </summary>
        public void OpenRegistrationWindow()
        {
            if (mCallSessionWindow != null
                && mCallSessionWindow.IsVisible)
            {
                RegistrationWindow.Owner = mCallSessionWindow;
            }
            if (mContentOnlyWindow != null && mContentOnlyWindow.IsVisible)
            {
                RegistrationWindow.Owner = mContentOnlyWindow;
            }
           RegistrationWindow.Show();
        }

        /// <summary>
        /// The call session is preferred over the content-only window (else-if), unlike
        /// OpenRegistrationWindow, which checks visibility and lets content-only win.
        /// </summary>
        public void OpenQuizTipWindow()
        {
            if (mCallSessionWindow != null)
            {
                QuizTipWindow.Owner = mCallSessionWindow;
            }
            else if (mContentOnlyWindow != null)
            {
                QuizTipWindow.Owner = mContentOnlyWindow;
            }
            if (QuizTipWindow != null)
            {
                QuizTipWindow.Show();
            }
            
        }

        public void OpenQuizWindow()
        {
            if (mCallSessionWindow != null)
            {
                QuizWindow.Owner = mCallSessionWindow;
            }
            else if (mContentOnlyWindow != null)
            {
                QuizWindow.Owner = mContentOnlyWindow;
            }
            if (QuizWindow != null)
            {
                QuizWindow.Show();
            }
        }

        /// <summary>
        /// A single statistics window per call: if one is already open it is only restored from
        /// Minimized. It is not re-shown or activated.
        /// </summary>
        public void OpenCallStatisticWindow()
        {
            if (mCallStatisticWindow != null)
            {
                if (mCallStatisticWindow.WindowState == WindowState.Minimized)
                {
                    mCallStatisticWindow.WindowState = WindowState.Normal;
                }
            }
            else
            {
                // mCallSessionWindow may be null here, in which case the window opens without an
                // owner.
                CallStatisticWindow.Owner = mCallSessionWindow;
                // The Closed handler clears the field, so a window closed by the user is recreated
                // by the next call instead of being restored.
                CallStatisticWindow.Closed += delegate { mCallStatisticWindow = null; };
                CallStatisticWindow.Show();
            }
        }

        /// <summary>
        /// If CaptureContentWindow returned null because no parent window exists, the resulting
        /// exception is caught here. The log records which of the two parent fields were null, to
        /// tell why creation was skipped.
        /// </summary>
        public void OpenContentSendWindow()
        {
            try
            {
                CaptureContentWindow.Show();
            }
            catch (Exception ex)
            {
                string mCallSessionWindow_Status = mCallSessionWindow == null ? "null" : "not null";
                string mContenRecvWindow_Status = mContentOnlyWindow == null ? " null" : "not null";
                log.Error(string.Format("devuser--> open CaptureContentWindow failed ! mCallSessionWindow : {0}  mContenRecvWindow : {1}", mCallSessionWindow_Status, mContenRecvWindow_Status), ex);
            }
        }

        /// <summary>
        /// Uses the field directly with a null-conditional call, so this never creates the send
        /// window and does nothing when none is open.
        /// </summary>
        public void SetContentWindowsLocation(Rectangle mRect)
        {
            this.mContentSendWindow?.SetLocation(mRect);
        }

        /// <summary>
        /// ClientWindowStat becomes InContentOnly only when the toolbar is hidden; with the default
        /// false the state is left as it was.
        /// </summary>
        public void OpenContentRecvWindow(bool isHideToolBar = false)
        {
            if (isHideToolBar) ClientWindowStat = ClientWindowState.InContentOnly;

            ContentOnlyWindow.Show(isHideToolBar);
        }

        /// <summary>
        /// Init runs on every open, including for a cached window. The owner is the main window
        /// only while its mIsShow flag is set, otherwise the login window if one exists.
        /// </summary>
        public void OpenUpgradeWindow()
        {
            try
            {
                UpgradeWindow.Init();
                if (mMainCtlWindow != null && mMainCtlWindow.mIsShow)
                    UpgradeWindow.Owner = mMainCtlWindow;
                else if (mLoginWindow != null)
                    UpgradeWindow.Owner = mLoginWindow;

                if (UpgradeWindow != null) UpgradeWindow.Show();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("UpgradeWindow Show error,reason: {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Showing the host-live window hides the main window. If the main window was null or
        /// closed, the MainControlWindow getter first builds a new one, which is then hidden.
        /// </summary>
        public void OpenHostLiveWindow()
        {
            HostLiveWindow.Show();
            MainControlWindow.Hide();
        }

        public void OpenShareCenterPlayWindow()
        {
            ShareCenterPlayWindow.Show();
        }

        /// <summary>
        /// A new, uncached guide window is built on each call and shown modally over the main
        /// window. SetMainWindowShadow receives 0.9 before the dialog opens.
        /// </summary>
        public void OpenEnterpriseGuideWindow()
        {
            EnterpriseGuideWindow window = new EnterpriseGuideWindow();
            SetMainWindowShadow(0.9);
            window.Owner = mMainCtlWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }


        /// <summary>
        /// A new window per call, with no owner and no cached field, so this file never closes it.
        /// </summary>
        public void OpenPasswordExpiredCountDownWindow()
        {
            PasswordExpiredCountDownWindow window = new PasswordExpiredCountDownWindow();
            window.Show();
        }

        /// <summary>
        /// mCallSessionWindow may be null, leaving the window unowned.
        /// </summary>
        public void OpenSettingWindow()
        {
            SettingWindow.Owner = mCallSessionWindow;

            // The same mCallLayoutAiOn check decides Topmost for the DTMF, invite, FECC and
            // share-content windows; each reopen reapplies it, so a flag change takes effect on
            // the next open.
            if (ViewModelLocator.Instance.CallSessionVM.mCallLayoutAiOn)
            {
                SettingWindow.Topmost = true;
            }
            else
            {
                SettingWindow.Topmost = false;
            }
            SettingWindow.Show();
        }

        public void OpenDTMFBoardWindow()
        {
            DTMFWindow.Owner = mCallSessionWindow;
            if (ViewModelLocator.Instance.CallSessionVM.mCallLayoutAiOn)
            {
                DTMFWindow.Topmost = true;
            }
            else
            {
                DTMFWindow.Topmost = false;
            }
            DTMFWindow.Show();
        }

        public void OpenInviteCallWindow()
        {
            InviteCallWindow.Owner = mCallSessionWindow;
            if (ViewModelLocator.Instance.CallSessionVM.mCallLayoutAiOn)
            {
                InviteCallWindow.Topmost = true;
            }
            else
            {
                InviteCallWindow.Topmost = false;
            }
            InviteCallWindow.Show();
        }

        /// <summary>
        /// FECCWindow is read first, so mFeccWindow is non-null by the time it is positioned below.
        /// </summary>
        public void OpenFECCWindow()
        {
            FECCWindow.Owner = mCallSessionWindow;
            if (mCallSessionWindow != null)
            {
                CallSessionWindow t = mCallSessionWindow;
                // Right-aligns the FECC window inside the call window, left of the
                // ColumnGalvelioLive column with a 20-unit gap. For example, Left 100, Width 1280,
                // FECC width 200 and column width 300 give 100 + 1280 - 20 - 200 - 300 = 860.
                mFeccWindow.Left = t.Left + t.Width - 20 - getIntance().FECCWindow.Width - t.ColumnGalvelioLive.Width.Value;
                // Centres vertically on the call window: Top 50, Height 720 and FECC height 320
                // give 50 + (720 - 320) / 2 = 250.
                mFeccWindow.Top = t.Top + (t.Height - getIntance().FECCWindow.Height) / 2;
            }
            if (ViewModelLocator.Instance.CallSessionVM.mCallLayoutAiOn)
            {
                FECCWindow.Topmost = true;
            }
            else
            {
                FECCWindow.Topmost = false;
            }
            // Runs on every open, including a reopen of the cached window, before it is shown.
            FECCWindow.updatePidDevCapability();
            FECCWindow.Show();
        }

        /// <summary>
        /// The parent decides owner, data context and the ParentWin tag: the call session uses
        /// CallSessionVM and "call", content-only uses ContentRecvVM and "content". With neither,
        /// the getter returns null and the Topmost assignment throws into the catch.
        /// </summary>
        public void OpenShareContentWindow()
        {
            try
            {
                if (mCallSessionWindow != null)
                {
                    ShareContenWindow.Owner = mCallSessionWindow;
                    ShareContenWindow.DataContext = ViewModelLocator.Instance.CallSessionVM;
                    ShareContenWindow.ParentWin = "call";
                }
                else if (mContentOnlyWindow != null)
                {
                    ShareContenWindow.Owner = mContentOnlyWindow;
                    ShareContenWindow.DataContext = ViewModelLocator.Instance.ContentRecvVM;
                    ShareContenWindow.ParentWin = "content";
                }

                if (ViewModelLocator.Instance.CallSessionVM.mCallLayoutAiOn)
                {
                    ShareContenWindow.Topmost = true;
                }
                else
                {
                    ShareContenWindow.Topmost = false;
                }
                ShareContenWindow.Show();
            }
            catch (Exception ex)
            {
                // Clearing the field makes the next call rebuild the window from whatever parent
                // exists then, instead of reusing a half-set-up one.
                mShareContentWindow = null;
                log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Shows modally with whatever owner the window already has and returns the dialog result.
        /// It is null when the window closes without a DialogResult being set.
        /// </summary>
        public bool? OpenSharingCameraSettingWindow()
        {
            return SharingCameraSettingWindow.ShowDialog();
        }

        /// <summary>
        /// Reassigns the owner on every call, so the dialog centres on the content-only window even
        /// if it was first created under the share-content window.
        /// </summary>
        public bool? OpenSharingCameraSettingWindow_ContentOnly()
        {
            SharingCameraSettingWindow.Owner = mContentOnlyWindow;
            SharingCameraSettingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return SharingCameraSettingWindow.ShowDialog();
        }

        public bool? OpenSharingCameraSettingWindow_CallSession()
        {
            SharingCameraSettingWindow.Owner = mCallSessionWindow;
            SharingCameraSettingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return SharingCameraSettingWindow.ShowDialog();
        }
        public void OpenShareMediaWindow()
        {
            ShareMediaWindow.Show();
        }

        public void OpenShareCameraWindow()
        {
            ShareCameraWindow.Show();
        }

        public void OpenContentSendFailHintWindow()
        {
            ContentSendFailHintWindow.Show();
        }

        /// <summary>
        /// SetMainWindowShadow receives 0.9 while the scheduling window is open, and
        /// CloseScheduleMeetingWindow passes 1D back. Init runs before every Show, including on a
        /// reused instance.
        /// </summary>
        public void OpenScheduleMeetingWindow()
        {
            SetMainWindowShadow(0.9d);
            ScheduleMeetingWindow.Owner = mMainCtlWindow;
            ScheduleMeetingWindow.Init();
            ScheduleMeetingWindow.Show();
        }

        /// <summary>
        /// A new modal window per call, owned by and centred on the main window.
        /// </summary>
        public void OpenTimeErrorWindow()
        {
            LocalTimeErrorWindow window = new LocalTimeErrorWindow();
            window.Owner = mMainCtlWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SetMainWindowShadow(0.9);
            window.ShowDialog();
        }
        /// <summary>
        /// mIsMainwindowOpen records where the request came from. Only the main-window case gets an
        /// owner and a 0.7 shadow value; otherwise the window opens unowned and modeless.
        /// </summary>
        public void OpenPasswordModifyWindow(bool isMainwindow)
        {
            mIsMainwindowOpen = isMainwindow;
            ChangePasswordWindow window = new ChangePasswordWindow();
            if (isMainwindow)
            {
                window.Owner = mMainCtlWindow;
                SetMainWindowShadow(0.7d);
            }
            window.Show();
        }

        /// <summary>
        /// 计划会议提醒
        /// </summary>
        public void OpenScheduledMeetingReminderWindow(bool IsBottomRight = false, bool OpenDetail = false)
        {
            // Only the first call sets owner, startup location and shadow. Later calls just Reset
            // and Show the same instance modelessly, whatever IsBottomRight is.
            if (mScheduledMeetingReminderWindow == null)
            {
                mScheduledMeetingReminderWindow = new ScheduledMeetingReminderWindow();
                //重置窗口信息
                mScheduledMeetingReminderWindow.Reset(IsBottomRight);

                mScheduledMeetingReminderWindow.Owner = mMainCtlWindow;
                mScheduledMeetingReminderWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // In the centred case the window is modal, so the code after ShowDialog runs only
                // once the user has closed it.
                if (!IsBottomRight)
                {
                    SetMainWindowShadow(0.9d);
                    mScheduledMeetingReminderWindow.ShowDialog();
                    // With OpenDetail the detail action is triggered after the modal dialog has
                    // returned, not while it is displayed.
                    if (OpenDetail)
                    {
                        //点击直接进入
                        mScheduledMeetingReminderWindow.NotifyToClickDetailButton();
                    }
                }
                else
                {
                    mScheduledMeetingReminderWindow.Show();
                }
            }
            else
            {
                mScheduledMeetingReminderWindow.Reset(IsBottomRight);
                mScheduledMeetingReminderWindow.Show();
            }
        }

        /// <summary>
        /// A fresh modal window each time, centred on the main window.
        /// </summary>
        public void OpenAecDebugWindow()
        {
            AecDebugWindow window = new AecDebugWindow();
            window.Owner = mMainCtlWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }

        /// <summary>
        /// Reset receives the new size before Show on every open. Only InvalidOperationException is
        /// caught and logged; any other exception reaches the caller.
        /// </summary>
        public void OpenWhiteboardWindow(int width, int height)
        {
            try
            {
                WhiteboardWindow.Reset(width, height);
                WhiteboardWindow.Show();
            }
            catch (InvalidOperationException ex)
            {
                log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// isContentSending is passed through to Reset; OpenAnnotationReceiveWindow passes true.
        /// </summary>
        public void OpenAnnotationWindow(int width, int height, bool isContentSending)
        {
            try
            {
                AnnotationWindow.Reset(width, height, isContentSending);
                AnnotationWindow.Show();
            }
            catch (InvalidOperationException ex)
            {
                log.Error(ex.Message, ex);
            }
        }

        public void OpenAnnotationReceiveWindow()
        {
            // Only the sharer's window is opened here; a receiver's is opened by onAnnotationOpened, over the content tile and in drawing mode.
            if (mContentSendWindow == null) return;
            // Both the window bounds and the Reset size come from the same stored rectangle, so
            // the overlay matches that area exactly.
            Rectangle rect = DataManager.GetInstance().RectAnotation;
            AnnotationWindow.SetWindowSize(new Rect(rect.Left, rect.Top, rect.Width, rect.Height));
            OpenAnnotationWindow(rect.Width, rect.Height, true);
        }

        /// <summary>
        /// Puts the menu at the top edge of the primary screen, horizontally centred, and keeps it
        /// out of the taskbar.
        /// </summary>
        public void OpenContentRecvAnnotationMenu()
        {
            try
            {
                ContentRecvAnnotationMenu.ShowInTaskbar = false;
                ContentRecvAnnotationMenu.WindowStartupLocation = WindowStartupLocation.Manual;
                ContentRecvAnnotationMenu.Top = 0;
                // For a 1920-wide primary screen and a 400-wide menu this gives 1920 / 2 - 400 / 2
                // = 760.
                ContentRecvAnnotationMenu.Left = System.Windows.SystemParameters.PrimaryScreenWidth / 2 - ContentRecvAnnotationMenu.Width / 2;
                ContentRecvAnnotationMenu.Show();
            }
            catch (InvalidOperationException ex)
            {
                log.Error(ex.Message, ex);
            }
        }



        /// <summary>
        /// RegisterWindow, the property, is read first so the field exists before it is used
        /// directly below. The same window serves both registration and the forgot-password flow,
        /// chosen by isForgot.
        /// </summary>
        public void OpenRegisterWindow(bool isForgot)
        {
            RegisterWindow.SetForgotStatus(isForgot);

            mRegisterWindow.Owner = mLoginWindow;
            mRegisterWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            mRegisterWindow.ShowDialog();
        }

        /// <summary>
        /// The centred case uses the system's CenterScreen placement; otherwise the window is
        /// placed near the lower right of the work area.
        /// </summary>
        public void OpenIncomingCallWindow(bool isCenter)
        {
            if (isCenter)
            {
                IncomingCallWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                IncomingCallWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                // With a 1920 x 1040 work area the window goes to Top 840 and Left 1540. Only the
                // work area's size is used, not its origin.
                IncomingCallWindow.Top = SystemParameters.WorkArea.Height - 200;
                IncomingCallWindow.Left = SystemParameters.WorkArea.Size.Width - 380;
            }
            IncomingCallWindow.Show();
        }

        /// <summary>
        /// The getter would also rebuild a window that reports mIsClosed, but nulling here makes
        /// the next read rebuild without relying on that flag.
        /// </summary>
        public void CloseMainControlWindow()
        {
            if (mMainCtlWindow != null)
            {
                mMainCtlWindow.Close();
                mMainCtlWindow = null;
            }
        }

        public void CloseMeetingManagerWindow()
        {
            if (mMeetingManagerWindow != null)
            {
                // The current call stack is logged at Info level so the log shows which path
                // closed the meeting manager. It is not an error.
                StackTrace st = new StackTrace();
                log.Info(String.Format("This is not a crash StackTrace,Just a Call StackTrace: {0}", st.ToString()));
                // The embedded web content is closed before the window itself; the host-live and
                // quiz windows follow the same order.
                mMeetingManagerWindow.CloseMeettingMgrWeb();
                mMeetingManagerWindow.Close();
                mMeetingManagerWindow = null;
            }
        }

        public void CloseShareCenterPlayWindow()
        {
            if (mShareCenterPlayWindow != null)
            {
                mShareCenterPlayWindow.Close();
                mShareCenterPlayWindow = null;
            }
        }

        public void CloseHostLiveWindow()
        {
            if (mHostLiveWindow != null)
            {
                mHostLiveWindow.CloseHostLiveWeb();
                mHostLiveWindow.Close();
                mHostLiveWindow = null;
            }
        }

        /// <summary>
        /// InitClearLayout runs before Close so the layout is cleared while the window still
        /// exists.
        /// </summary>
        public void CloseCallSessionWindow()
        {
            if (mCallSessionWindow != null)
            {
                mCallSessionWindow.InitClearLayout();
                mCallSessionWindow.Close();
                mCallSessionWindow = null;
            }
        }

        public void CloseCallStatisticWindow()
        {
            if (mCallStatisticWindow != null)
            {
                mCallStatisticWindow.Close();
                mCallStatisticWindow = null;
            }
        }

        /// <summary>
        /// Holds the same lock as CaptureContentWindow, so a window being created is not closed
        /// half-way.
        /// </summary>
        public void CloseContentSendWindow()
        {
            lock (ChildwindowlockObj)
            {
                if (mContentSendWindow != null)
                {
                    mContentSendWindow.Close();
                    mContentSendWindow = null;
                    // After the send window closes, the parent windows are activated. If both
                    // exist the content-only window is activated last.
                    if (mCallSessionWindow != null)
                    {
                        mCallSessionWindow.Activate();
                    }
                    if (mContentOnlyWindow != null)
                    {
                        mContentOnlyWindow.Activate();
                    }
                }
            }
        }

        public void CloseContentRecvWindow()
        {
            if (mContentOnlyWindow != null)
            {
                mContentOnlyWindow.Close();
                mContentOnlyWindow = null;
            }
        }

        public void CloseUpgradeWindow()
        {
            if (mUpgradeWindow != null)
            {
                mUpgradeWindow.Close();
                mUpgradeWindow = null;
            }
        }

        public void CloseSettingWindow()
        {
            if (mSettingWindow != null)
            {
                mSettingWindow.Close();
                mSettingWindow = null;
            }
        }

        /// <summary>
        /// Closes only when ShowActivated is true; otherwise the cached DTMF window is left as it
        /// is.
        /// </summary>
        public void CloseDTMFWindow()
        {
            if (mDTMFWindow != null && mDTMFWindow.ShowActivated)
            {
                mDTMFWindow.Close();
                mDTMFWindow = null;
            }
        }

        public void CloseInviteCallWindow()
        {
            if (mInviteCallWindow != null)
            {
                mInviteCallWindow.Close();
                mInviteCallWindow = null;
            }
        }

        public void CloseShareContentWindow()
        {
            if (mShareContentWindow != null)
            {
                // Both view models' AppList collections are cleared, whichever one the window was
                // bound to.
                ViewModelLocator.Instance.CallSessionVM.AppList.Clear();
                ViewModelLocator.Instance.ContentRecvVM.AppList.Clear();
                mShareContentWindow.Close();
                mShareContentWindow = null;
            }
        }

        public void CloseFECCWindow()
        {
            if (mFeccWindow != null)
            {
                mFeccWindow.Close();
                mFeccWindow = null;
            }

        }

        public void CloseSharingCameraSettingWindow()
        {
            if (mSharingCameraSettingWindow != null)
            {
                mSharingCameraSettingWindow.Close();
                mSharingCameraSettingWindow = null;
            }
        }

        public void CloseShareMediaWindow()
        {
            if (mShareMediaWindow != null)
            {
                mShareMediaWindow.Close();
                mShareMediaWindow = null;
            }
        }

        public void CloseShareCameraWindow()
        {
            if (mCameraShareWindow != null)
            {
                mCameraShareWindow.Close();
                mCameraShareWindow = null;
            }
        }

        public void CloseContentSendFailHintWindow()
        {
            if (mContentSendFailHintWindow != null)
            {
                mContentSendFailHintWindow.Close();
                mContentSendFailHintWindow = null;
            }
        }

        /// <summary>
        /// Passes 1D to SetMainWindowShadow, after OpenScheduleMeetingWindow passed 0.9.
        /// </summary>
        public void CloseScheduleMeetingWindow()
        {
            if (mScheduleMeetingWindow != null)
            {
                SetMainWindowShadow(1D);
                mScheduleMeetingWindow.Close();
                mScheduleMeetingWindow = null;
            }
        }

        public void CloseWhiteboardWindow()
        {
            if (mWhiteboardWindow != null)
            {
                mWhiteboardWindow.Close();
                mWhiteboardWindow = null;
            }
        }

        public void CloseAnnotationWindow()
        {
            if (mAnnotationWindow != null)
            {
                mAnnotationWindow.Close();
                mAnnotationWindow = null;
            }
        }

        public void CloseContentRecvAnnotationMenu()
        {
            if (mAnnotationMenu != null)
            {
                mAnnotationMenu.Close();
                mAnnotationMenu = null;
            }
        }

        public void CloseRegisterWindow()
        {
            if (mRegisterWindow != null)
            {
                mRegisterWindow.Close();
                mRegisterWindow = null;
            }
        }

        public void CloseRegistrationWindow()
        {
            if (mRegistrationWindow != null)
            {
                mRegistrationWindow.Close();
                mRegistrationWindow = null;
            }
        }

        public void CloseQuizTipWindow()
        {
            if (mQuizTipWindow != null)
            {
                mQuizTipWindow.Close();
                mQuizTipWindow = null;
            }
        }

        /// <summary>
        /// CleanWebCache runs before Close, while the window still exists.
        /// </summary>
        public void CloseQuizWindow()
        {
            if (mQuizWindow != null)
            {
                mQuizWindow.CleanWebCache();
                mQuizWindow.Close();
                mQuizWindow = null;
            }
        }

        public void CloseIncomingCallWindow()
        {
            if (mIncomingCallWindow != null)
            {
                mIncomingCallWindow.Close();
                mIncomingCallWindow = null;
            }
        }

        /// <summary>
        /// Read-only views of latestVersionUrl and latestVersionName; nothing in this file assigns
        /// them.
        /// </summary>
        public string LatestVersionUrl
        {
            get
            {
                return latestVersionUrl;
            }
        }

        public string LatestVersionName
        {
            get
            {
                return latestVersionName;
            }
        }

        public DBAddressInfo AddressInfo
        {
            get
            {
                return mAddressinfo;
            }
            set
            {
                mAddressinfo = value;
            }
        }

        /// <summary>
        /// CallType chooses the parent: the content-only window for UIDialType.ContentOnly,
        /// otherwise the call-session window. Nothing happens if that window is null.
        /// </summary>
        public void ParentWindowBingaToTop()
        {
            if (CallType == UIDialType.ContentOnly)
            {
                if (mContentOnlyWindow != null)
                {
                    // Setting Topmost to true and straight back to false raises the window above
                    // others without leaving it pinned on top.
                    mContentOnlyWindow.Topmost = true;
                    mContentOnlyWindow.Topmost = false;
                }
            }
            else
            {
                if (mCallSessionWindow != null)
                {
                    mCallSessionWindow.Topmost = true;
                    mCallSessionWindow.Topmost = false;
                }
            }
        }

        /// <summary>
        /// Uses the same CallType choice of parent as ParentWindowBingaToTop; ParentWindowResume
        /// re-enables the sharing status.
        /// </summary>
        public void ParentWindowBtnDisable()
        {
            if (CallType == UIDialType.ContentOnly)
            {
                if (mContentOnlyWindow != null)
                {
                    mContentOnlyWindow.DisableSharingStatus();

                }

            }
            else
            {
                if (mCallSessionWindow != null)
                {
                    mCallSessionWindow.DisableSharingStatus();
                }
            }
        }

        /// <summary>
        /// Returns the parent to its normal state first, then re-enables sharing status, undoing
        /// ParentWindowBtnDisable.
        /// </summary>
        public void ParentWindowResume()
        {
            if (CallType == UIDialType.ContentOnly)
            {
                if (mContentOnlyWindow != null)
                {
                    mContentOnlyWindow.NormalWindow();

                    mContentOnlyWindow.EnableSharingStatus();
                }

            }
            else
            {
                if (mCallSessionWindow != null)
                {
                    mCallSessionWindow.NormalWindow();

                    mCallSessionWindow.EnableSharingStatus();
                }
            }
        }
    }
}
