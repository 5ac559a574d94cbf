/*
 * Drives the call window's behaviour from the view model: the view binds window events
 * (activation, move, resize, state change, close) and title-bar and timer-label mouse gestures to
 * the commands here, and those commands reposition companion windows, switch between normal,
 * maximized and full screen, and tear the call down on close. Init methods set up DispatcherTimers
 * for the in-call clock, video labels, blinking record icon and microphone meter, which
 * stopAllTimer later halts. Face-recognition overlays are pooled AiDisplayPopWin windows kept in
 * three collections (shown, hidden, and the previous shown list), which UpdateAiUserInfo and
 * UpdateFacePopWin shuffle between on each AI result. Maximize sizing is decided in the
 * WM_GETMINMAXINFO hook from mFullScreenState, so that flag must be set before the window state
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;
using VellaLix.Service;
using FenmeVex.View;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.IO;
using System.Media;
using FenmeVex.View.Utils;
using FenmeVex.Common;
using UICommons;
using System.Windows.Interop;
using System.Diagnostics;
using WinXYSDK;
using System.Windows.Shell;
using Newtonsoft.Json;
using VellaLix.Module.RestAPI;
using System.Web;

namespace FenmeVex.ViewModel
{
    public partial class CallSessionViewModel : CommonViewModel
    {
        #region Method
        private void ValidateCalleePassword()
        {
            // The error flag is cleared before every attempt; an empty password sends no request,
            // so the flag simply stays false.
            PasswordError = false;
            if (Password.Length > 0)
            {
                string formatedPassword = Password.Replace("\"", "\\\"");

                GalvelioServiceFactory.getGalvelioService().restValidateCalleePassword(UserNumber, Password);
                return;
            }
        }
        #endregion Method

        #region Command

        public ICommand IncallTime_MouseLeftDown
        {
            get { return incallTime_MouseLeftDown ?? (incallTime_MouseLeftDown = new RelayCommand<MouseButtonEventArgs>(e => 
                {
                    // Only a double left-click marks a dump point; single clicks are ignored.
                    if (e.ClickCount == 2)
                    {
                        // IsAEDump records that a mark was made in this call, so Window_Closed
                        // knows to upload the dump data once when the window closes.
                        DataManager.GetInstance().IsAEDump = true;
                        GalvelioServiceFactory.getGalvelioService().markAEDumper();
                        string mesageFormat = (string)System.Windows.Application.Current.FindResource("AEDumperMark");
                        AppUIState.getIntance().popupNotify(mesageFormat, srcWin, 250,
                                6000, null, 14, 0.8, false);
                    }
                })); }
        }

         public ICommand IncallTime_MouseRightDown
        {
            get {
                return incallTime_MouseRightDown ?? (incallTime_MouseRightDown = new RelayCommand<MouseButtonEventArgs>(e =>
                {
                    // A double right-click on the call timer opens the statistics window instead.
                    if (e.ClickCount == 2)
                    {
                        AppUIState.getIntance().ShowStatisticsWindow();
                    }
                }));
            }
        }

        
        public ICommand Window_Deactivated
		{
			get { return window_Deactivated ?? (window_Deactivated = new RelayCommand<System.EventArgs>(
				e => 
				{
				}
				)); }
		}
        
		
		public System.Windows.Input.ICommand Window_Activated
		{
			get { return window_Activated ?? (window_Activated = new RelayCommand<System.EventArgs>(
				e =>
				{
				}
				)); }
		}

		public ICommand Window_LocationChanged
        {
            get { return window_LocationChanged ?? (window_LocationChanged = new RelayCommand<System.EventArgs>(
				e =>
				{
					// WPF popups do not follow their owner window when it moves, so the open
					// "more" popup is repositioned by calling Popup's non-public UpdatePosition
					// through reflection; any failure of that lookup or call is swallowed and the
					// popup just stays where it was.
					if (pop_more.IsOpen)
					{
						try
						{
							System.Reflection.MethodInfo mi =
								typeof(System.Windows.Controls.Primitives.Popup).GetMethod(
									"UpdatePosition",
									System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
							mi.Invoke(pop_more, null);
						}
						catch (Exception)
						{
							
						}
						
					}
							 
					if (CallingPopWin != null && CallingPopWin.IsVisible)
					{
						if(srcWin != null && srcWin.IsVisible == true)
						{
							// Left + Width - popW/2 - Width/2 reduces to Left + Width/2 - popW/2,
							// which centres the calling popup over the window: with the window at
							// 100, 800 wide and the popup 200 wide, Left is 100 + 800 - 100 - 400
							// = 400, so the popup spans 400 to 600 around the window centre at
							// 500.
							CallingPopWin.Left = srcWin.Left + srcWin.ActualWidth - (CallingPopWin.ActualWidth / 2) - (srcWin.ActualWidth / 2);
							CallingPopWin.Top = srcWin.Top + srcWin.ActualHeight - (CallingPopWin.ActualHeight / 2) - (srcWin.ActualHeight / 2);
						}				
					}
				}
				)); }
		}
				
		public ICommand Window_SizeChanged 
		{
			get { return window_SizeChanged ?? (window_SizeChanged = new RelayCommand<SizeChangedEventArgs>(
				e => 
				{
					// The cast assumes the bound window is a CallSessionWindow, because its
					// ColumnGalvelioLive width is needed for the placement below.
					CallSessionWindow csw = srcWin as CallSessionWindow;
					System.Windows.Window window = csw;
					// Keeps the FECC window 20 px inside the right edge and left of the GalvelioLive
					// column: with the window at 0, 1280 wide, FECC 200 wide and the column 380
					// wide, Left is 0 + 1280 - 20 - 200 - 380 = 680.
					AppUIState.getIntance().FECCWindow.Left = (window).Left + (window).Width - 20 - AppUIState.getIntance().FECCWindow.Width - csw.ColumnGalvelioLive.Width.Value;
					// Vertically centres the FECC window: with Top 50, height 720 and FECC height
					// 300, Top becomes 50 + (720 - 300) / 2 = 260.
					AppUIState.getIntance().FECCWindow.Top = (window).Top + ((window).Height - AppUIState.getIntance().FECCWindow.Height) / 2;

					// The same centring as in Window_LocationChanged, repeated because a resize
					// moves the window centre without raising a location change.
					if (CallingPopWin != null && CallingPopWin.IsVisible)
					{
						if (srcWin != null && srcWin.IsVisible == true)
						{
							CallingPopWin.Left = srcWin.Left + srcWin.ActualWidth - (CallingPopWin.ActualWidth / 2) - (srcWin.ActualWidth / 2);
							CallingPopWin.Top = srcWin.Top + srcWin.ActualHeight - (CallingPopWin.ActualHeight / 2) - (srcWin.ActualHeight / 2);
						}
					}
				}
				)); }
		}

		public System.Windows.Input.ICommand Window_Closed
		{
			get { return window_Closed ?? (window_Closed = new RelayCommand<System.EventArgs>(
				e =>
				{ 
					// The call is ended first, before the GalvelioLive browser overlay is disposed and
					// the dump uploaded.
					endCallExecute();
                    if (AppUIState.getIntance().CallSessionMode == UICallSessionMode.GalvelioLive)
                    {
                        // The overlay's browser control is disposed before the overlay window
                        // itself is closed; this only happens in GalvelioLive mode, where the overlay
                        // exists.
                        mWebBrowserOverlay._wb.Dispose();
                        mWebBrowserOverlay.Close();
                    }
                    // Resets the thread execution state using the Continus flag, so the keep-awake
                    // request made for the call ends with the window.
                    FenmeVex.View.Win32.SetThreadExecutionState(FenmeVex.View.Win32.ExecutionFlag.Continus);

                    if (DataManager.GetInstance().IsAEDump)
                    {
                        // The flag is cleared before the upload so the dump is sent only once even
                        // if close handling runs again.
                        DataManager.GetInstance().IsAEDump = false;
                        UploadAEDumperData();
                    }

                    AppUIState.getIntance().CloseContentRecvAnnotationMenu();

				})); }
		}

        
        public ICommand Window_SourceInitialized
        {
            // Runs AddWindowProcHook when the native window source is ready; the WM_GETMINMAXINFO hook in
            // WindowProc depends on that handle existing.
            get { return window_SourceInitialized ?? (window_SourceInitialized = new RelayCommand(AddWindowProcHook)); }
        }
        
        public ICommand OpenMediaFilecmd
        {
            get { return openMediaFileShare ?? (openMediaFileShare = new RelayCommand(Action_OpenMediaFileToShare)); }
        }

        public ICommand window_StateChangeed
        {
            get
            {
                return windowStateChanged ?? (windowStateChanged = new RelayCommand(
                    () =>
                    {
                        // Minimized is deliberately absent from this switch, so minimizing leaves
                        // the column, overlay and full-screen buttons as they were.
                        switch (WindowState)
                        {
                            case WindowState.Normal:
                                if (AppUIState.getIntance().CallSessionMode == UICallSessionMode.GalvelioLive)
                                {
                                    // Restoring to normal gives the GalvelioLive side column its 380
                                    // px back and shows the web overlay above it again.
                                    updateColumnGalvelioLiveWidth(380);
                                    mWebBrowserOverlay.Show();
                                    
                                }
                                quitFullScreenBtn.Visibility = Visibility.Collapsed;
                                fullScreenBtn.Visibility = System.Windows.Visibility.Visible;
                                break;

                            case WindowState.Maximized:
                                if (AppUIState.getIntance().CallSessionMode == UICallSessionMode.GalvelioLive)
                                {
                                    // Maximizing collapses the GalvelioLive column to zero width and
                                    // hides the overlay, so the video uses the whole screen.
                                    updateColumnGalvelioLiveWidth(0);
                                    mWebBrowserOverlay.Hide();
                                }
                                quitFullScreenBtn.Visibility = System.Windows.Visibility.Visible;
                                fullScreenBtn.Visibility = Visibility.Collapsed;
                                
                                break;
                        }
                    }));
            }
        }

        #endregion Command

        #region Normal Method

		private void Action_OpenMediaFileToShare()
		{
			OpenMediaFile();
		}

        public void UpdateAllAiUserInfo(AIParamManaged info)
        {
            UpdateAiUserInfo(info);
        }

        public void UpdateAiUserInfo(AIParamManaged info = null)
        {
            // Gallery layouts with more than three tiles show no face overlays at all, so every
            // overlay window is closed and the pools are emptied.
            if (mCallLayoutAiOn && (mStreamInfo != null && mStreamInfo.layoutInfos.Length > 3) && DataManager.GetInstance().IsLayoutIsGalleryMode)
            {
                ClearAllAiPopWin();
                return;
            }
            // The previously shown windows are set aside and a fresh shown list is started;
            // UpdateFacePopWin then moves each old window back into the shown list, into the
            // hidden pool, or leaves it in this old list.
            List<AiDisplayPopWin> lastShowAiDisplayPopList = mCurShowAiDisplayPopList;
            mCurShowAiDisplayPopList = new List<AiDisplayPopWin>();
            if (mCallLayoutAiOn)
            {
                AIParamManaged fullAiParam = null;
                // No layout information means only the local camera is showing, so the local
                // participant's faces (participant id 0) are used regardless of info.
                if (mStreamInfo == null || mStreamInfo.layoutInfos.Length == 0)
                {
                    mAiMode = "local";
                    fullAiParam = DataManager.GetInstance().FindAiParam(0);
                    UpdateFacePopWin(fullAiParam, ref lastShowAiDisplayPopList);
                }
                else if (DataManager.GetInstance().IsLayoutIsGalleryMode && !(mStreamInfo != null && mStreamInfo.layoutInfos.Length > 3))
                {
                    mAiMode = "gallary";
                    fullAiParam = info;
                    int j;
                    if (mStreamInfo != null && mStreamInfo.layoutInfos.Length > 3)
                        return;
                    // Participant id 0 denotes the local camera; its parameters are looked up
                    // again from DataManager instead of using the passed info.
                    if (fullAiParam.participantId == 0) // local
                    {
                        fullAiParam = DataManager.GetInstance().FindAiParam(0);
                        UpdateFacePopWin(fullAiParam, ref lastShowAiDisplayPopList);
                    }
                    else
                    {
                        if (!(mStreamInfo != null && mStreamInfo.layoutInfos.Length > 3))
                        {
                            // Overlays are only drawn for remote participants that actually have a
                            // tile in the current layout; a result for anyone else is ignored.
                            for (j = 0; j < mStreamInfo.layoutInfos.Length; j++)
                            {
                                if (fullAiParam.participantId == mStreamInfo.layoutInfos[j].participantId)
                                {
                                    UpdateFacePopWin(fullAiParam, ref lastShowAiDisplayPopList);
                                }
                            }
                        }
                    }
                }
                else
                {
                    mAiMode = "lecture";
                    // Lecture mode follows the participant in the first layout slot; when that
                    // participant changes, every overlay belongs to the previous speaker and is
                    // closed.
                    if (mLecturePid != (long)mStreamInfo.layoutInfos.ElementAt(0).participantId)
                    {
                        mLecturePid = (int)mStreamInfo.layoutInfos.ElementAt(0).participantId;
                        ClearAllAiPopWin();
                        lastShowAiDisplayPopList.Clear();
                    }
                    // Local results do not change lecture overlays, so the previous shown list is
                    // restored unchanged and nothing is redrawn.
                    if (info.participantId == 0)
                    {
                        mCurShowAiDisplayPopList = lastShowAiDisplayPopList;
                        return;
                    }
                    // The parameters are looked up for the main-slot participant rather than taken
                    // from info, so overlays always reflect the lecturer.
                    fullAiParam = DataManager.GetInstance().FindAiParam(mStreamInfo.layoutInfos[0].participantId);
                    UpdateFacePopWin(fullAiParam, ref lastShowAiDisplayPopList);
                }
            }
        }

        private void ClearAllAiPopWin()
        {
            // Every AiDisplayPopWin open in the application is closed, not only the ones tracked
            // in the lists, and both tracking lists are then emptied.
            IEnumerable<AiDisplayPopWin> queryList = Application.Current.Windows.OfType<AiDisplayPopWin>();

            foreach (AiDisplayPopWin win in queryList)
            {
                win.Close();
            }

            mCurHideAiDisplayPop.Clear();
            mCurShowAiDisplayPopList.Clear();
        }

        /// <summary>
        /// Matches faces to overlay windows for one participant. Windows in oldList for this
        /// participant are gathered for reuse, others go straight back to the shown list. Surplus
        /// windows are hidden into the pool, and missing ones are taken from the pool or created
        /// new.
        /// </summary>
        private void UpdateFacePopWin(AIParamManaged aiParam, ref List<AiDisplayPopWin> oldList)
        {
            // No parameters or no faces hides this participant's previous windows into the pool
            // and returns the other windows in oldList to the shown list.
            if (aiParam == null || aiParam.positionVec.Length == 0)
            {
                foreach (AiDisplayPopWin old in oldList)
                {
                    if (old == null)
                        continue;
                    if (aiParam != null && old.pid == aiParam.participantId)
                    {
                        old.FaceAreaPostion = null;
                        old.pid = -2;
                        old.Hide();
                        mCurHideAiDisplayPop.Add(old);
                    }
                    else
                    {
                        mCurShowAiDisplayPopList.Add(old);
                    }
                }
                oldList.Clear();
                return;
            }
            List<AiDisplayPopWin> update = new List<AiDisplayPopWin>();

            for (int i = 0; i < oldList.Count; i++)
            {
                // The scan stops at the first null entry, so windows after a null are neither
                // reused nor carried over.
                if (oldList[i] == null)
                    break;
                if (oldList[i].pid == aiParam.participantId)
                {
                    update.Add(oldList[i]);
                }
                else
                {
                    mCurShowAiDisplayPopList.Add(oldList[i]);
                }
            }
            int nPos = aiParam.positionVec.Length;
            // Enough windows already exist for every face; for example three existing windows and
            // two faces reuse two and hide the third.
            if (nPos <= update.Count)
            {
                for (int i = 0; i < nPos; i++)
			    {
                    // Each face takes the first non-null window still left in update, which is
                    // then removed so a window is never given two faces.
                    for (int j = 0; j < update.Count; j++)
                    {
                        AiUserInfoResponse userInfo = null;
                        // A face id of -1 means an unrecognised face; it gets an empty name and
                        // user id -1, as does a recognised id whose user info or name is missing.
                        if (aiParam.positionVec[i].faceId == -1)
                        {
                            userInfo = new AiUserInfoResponse() { userName = string.Empty, userId = -1 };
                        }
                        else
                        {
                            userInfo = DataManager.GetInstance().FindAiUserInfo(aiParam.positionVec[i].faceId);
                            if (userInfo == null || userInfo.userName == null)
                            {
                                userInfo = new AiUserInfoResponse() { userName = string.Empty, userId = -1 };
                            }
                        }
                        if (update[j] != null)
                        {
                            UpdateAiDisplayWinInfo(update[j], aiParam.positionVec[i], userInfo);
                            
                            mCurShowAiDisplayPopList.Add(update[j]);
                            update.RemoveAt(j);
                            break;
                        }
                    }
			    }
                if (update != null && update.Count > 0)
                {
                    foreach (AiDisplayPopWin win in update)
                    {
                        // Leftover windows are detached from any face and participant (pid -2) and
                        // parked in the hidden pool for later reuse.
                        win.FaceAreaPostion = null;
                        win.pid = -2;
                        win.Hide();
                        mCurHideAiDisplayPop.Add(win);
                    }
                    update.Clear();
                }
            }
            else
            {
                // More faces than windows: each face takes a window for this participant first,
                // then one from the hidden pool, and only then creates a new one.
                for (int i = 0; i < aiParam.positionVec.Length; i++)
                {
                    AiDisplayPopWin win = null;
                    if (update != null && update.Count > 0)
                    {
                        win = update.First();
                        if (win != null)
                        {
                            update.RemoveAt(0);
                            // A reused window is re-attached to the tile that currently shows this
                            // participant; if no tile matches, the whole update stops here,
                            // leaving later faces without overlays and oldList uncleared.
                            win.pid = (int)aiParam.participantId;
                            LayoutCell border = FindLayoutCellFromPid(win.pid);
                            if (border == null)
                            {
                                return;
                            }
                            win.ResetParentCellLayout(border);
                        }
                       
                    }
                    if (win == null)
                    {
                        win = FindIdleAiDisplayPopWinF();
                        if (win != null)
                        {
                            win.pid = (int)aiParam.participantId;
                            LayoutCell border = FindLayoutCellFromPid(win.pid);
                            if (border == null)
                            {
                                return;
                            }
                            win.ResetParentCellLayout(border);
                        }
                    }
                    if (win == null)
                    {
                        // New windows are anchored by mode: the local camera cell, the
                        // participant's own gallery tile, or the first video cell in lecture mode.
                        if (mAiMode.Equals("local"))
                        {
                            LayoutCell border = GetBorderFromList("cameraCellName");
                            if (border == null)
                            {
                                return;
                            }
                            // aiWinCnt only increases, giving each new window a unique name such
                            // as AiDisplayPopWin_0, AiDisplayPopWin_1 and so on.
                            win = new AiDisplayPopWin("AiDisplayPopWin_" + aiWinCnt++, border, true);
                            win.pid = 0;
							log.Info("new local win");
                        }
                        else if (mAiMode.Equals("gallary"))
                        {
                            LayoutCell border = FindLayoutCellFromPid((int)aiParam.participantId);
                            if (border == null)
                            {
                                return;
                            }
                            win = new AiDisplayPopWin("AiDisplayPopWin_" + aiWinCnt++, border, true);
                            win.pid = (int)aiParam.participantId;
							log.Info("new gallary win" );
                        }
                        else
                        {
                            LayoutCell border = GetBorderFromList("videoCell0");
                            if (border == null)
                            {
                                return;
                            }
                            win = new AiDisplayPopWin("AiDisplayPopWin_" + aiWinCnt++, border, true);
                            win.pid = (int)mStreamInfo.layoutInfos[0].participantId;
							log.Info("new lecture win");
                        }
                    }
                    AiUserInfoResponse userInfo = null;
                    if (aiParam.positionVec[i].faceId == -1)
                    {
                        userInfo = new AiUserInfoResponse() { userName = string.Empty, userId = -1 };
                    }
                    else
                    {
                        userInfo = DataManager.GetInstance().FindAiUserInfo(aiParam.positionVec[i].faceId);
                        if (userInfo == null || userInfo.userName == null)
                        {
                            userInfo = new AiUserInfoResponse() { userName = string.Empty, userId = -1 };
                        }
                    }
                    mCurShowAiDisplayPopList.Add(win);
                    UpdateAiDisplayWinInfo(win, aiParam.positionVec[i], userInfo);
                }
            }
            // Clears the caller's list, because all of its windows have been moved into the shown
            // list, the hidden pool, or reused above.
            oldList.Clear();
        }

        private AiDisplayPopWin FindIdleAiDisplayPopWinF()
        {
            AiDisplayPopWin win = null;
            // Takes from the front of the hidden pool, so parked windows are reused in the order
            // they were hidden.
            if (mCurHideAiDisplayPop.Count > 0)
            {
                win = mCurHideAiDisplayPop[0];
                mCurHideAiDisplayPop.RemoveAt(0);
            }
            return win;
        }

        private LayoutCell FindLayoutCellFromPid(int pid)
        {
            // Returns the first layout cell whose pid matches, or null when the participant has no
            // tile.
            foreach (KeyValuePair<string, LayoutCell> pair in mLayoutCellList)
            {
                if (pair.Value.pid == pid)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        private AiDisplayPopWin FindIdleAiDisplayPopWin(ref List<AiDisplayPopWin> list)
        {
            AiDisplayPopWin win = null;
            if (list.Count > 0)
            {
                // Scans from the end, dropping closed windows along the way, and takes the last
                // open one out of the list; an all-closed list yields null and ends up empty.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (list[i].IsClosed)
                    {
                        list.RemoveAt(i);
                        continue;
                    }
                    win = list[i];
                    list.RemoveAt(i);
                    break;
                }
            }
            return win;
        }

        private void UpdateAiDisplayWinInfo(AiDisplayPopWin win, FacePositionInfo info, AiUserInfoResponse userInfo)
        {
            // The face rectangle is updated before the text, so the label is placed for the new
            // face position.
            win.UpdateFaceAreaPosition(info);
            // Builds one line per non-empty field, with a CRLF only between lines: nickname "A",
            // no ID card, title "T" and phone "P" give "A\r\nT\r\nP".
            string userString = string.Empty;
            if (!string.IsNullOrEmpty(userInfo.userNickName))
            {
                userString = userInfo.userNickName;
            }
            if (!string.IsNullOrEmpty(userInfo.userIdentifyCard))
            {
                userString += (userString.Length > 0 ? "\r\n" : "") + userInfo.userIdentifyCard;
            }
            if (!string.IsNullOrEmpty(userInfo.userTitle))
            {
                userString += (userString.Length > 0 ? "\r\n" : "") + userInfo.userTitle;
            }
            if (!string.IsNullOrEmpty(userInfo.userPhone))
            {
                userString += (userString.Length > 0 ? "\r\n" : "") + userInfo.userPhone;
            }
            win.UpdateUserInfo(userInfo.userName, userString);
            win.Show();
            // UpdateLayout forces layout right away, so the shown window is measured with its new
            // text and position before the next render.
            win.UpdateLayout();

        }

        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // Only WM_GETMINMAXINFO is intercepted, and handled is never set, so Windows still
                // performs its default processing with the limits set here.
                case Win32.WM_GETMINMAXINFO:
                    WmGetMinMaxInfo(hwnd, lParam);
                    break;
            }
            return IntPtr.Zero;
        }

        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            // Screen.FromHandle picks the monitor the window is on, so limits match that monitor
            // on multi-monitor setups.
            var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(CallWin).Handle);

            var src = PresentationSource.FromVisual(CallWin);
            // Limits are only adjusted while maximizing; normal and minimized windows keep
            // whatever limits they have.
            if (WindowState == WindowState.Normal || WindowState == WindowState.Minimized)
            {
                return;
            }

            // Full screen caps the window at the full monitor bounds, covering the taskbar; plain
            // maximize caps it at the working area, leaving the taskbar visible.
            if (mFullScreenState) // switch to fullscreen
            {
                srcWin.MaxWidth = screen.Bounds.Width * src.CompositionTarget.TransformFromDevice.M11;
                srcWin.MaxHeight = screen.Bounds.Height * src.CompositionTarget.TransformFromDevice.M22;
            }
            else
            {
                srcWin.MaxWidth = screen.WorkingArea.Width * src.CompositionTarget.TransformFromDevice.M11;
                srcWin.MaxHeight = screen.WorkingArea.Height * src.CompositionTarget.TransformFromDevice.M22;
            }
            WindowState = WindowState.Maximized;

            // The maximize button's three state images are switched to the restore images while
            // maximized; switch2NormalState switches them back.
            FenmeVex.View.Utils.AppUtils.changeButtonImageSource(BtnMainMax, "imageMaxNormal", "imgRestoreNormal");
            FenmeVex.View.Utils.AppUtils.changeButtonImageSource(BtnMainMax, "imageMaxOver", "imgRestoreOver");
            FenmeVex.View.Utils.AppUtils.changeButtonImageSource(BtnMainMax, "imageMaxClick", "imgRestoreClick");
 
            return;
        }  

        public RelayCommand<MouseEventArgs> TitleBar_MouseMove
        {
            get
            {
                return titleBar_MouseMove
                    ?? (titleBar_MouseMove = new RelayCommand<MouseEventArgs>(
                    e =>
                    {
                        MouseEventArgs args = e as MouseEventArgs;
                        // DragMove is only valid while the left button is down, so plain mouse
                        // moves over the title bar do nothing.
                        if (args.LeftButton == MouseButtonState.Pressed)
                        {
                            srcWin.DragMove();
                        }
                    }
                    ));
            }
        }

        public ICommand LayoutGrid_SizeChanged
		{
			get
			{
				return layoutGrid_SizeChanged
					?? (layoutGrid_SizeChanged = new RelayCommand(
					() =>
					{
                        // The video grid ratio is recomputed whenever the layout grid is resized.
                        this.ReCalcVideoGridRatio();
					}
					));
			}
		}

        #endregion

        #region Event

		private void stopAllTimer()
		{
			// Each timer is null-checked because the init method that creates it may not have run
			// for this call.
			if (mIncallTimer != null)
			{
				mIncallTimer.Stop();
			}

			if (mRecordTimer != null)
			{
				mRecordTimer.Stop();
			}

			if (mRecordIconTimer != null)
			{
				mRecordIconTimer.Stop();
			}

            if (mAudioInputTimer != null)
            {
                mAudioInputTimer.Stop();
            }
		}

        private string CheckSchemeTopic(string mTargetname)
        {
            // A non-empty conference topic takes precedence over the target name; the chosen text
            // is stored in UserDisplayName and also returned.
            if (!String.IsNullOrEmpty(AppUIState.getIntance().Topic))
            {
                UserDisplayName = AppUIState.getIntance().Topic;
            }
            else
            {

               UserDisplayName = mTargetname;
            }

            return UserDisplayName; 
        }

        private void RedrawVideoLayout()
        {
            // Swapping the first two layout areas and toggling mBCameraMax exchanges which video
            // is large; with fewer than two areas there is nothing to swap.
            if (mlayoutAreaList.Count > 1)
            {
                mBCameraMax = !mBCameraMax;
                LayoutElemArea temp = mlayoutAreaList[0];
				mlayoutAreaList[0] = mlayoutAreaList[1];
				mlayoutAreaList[1] = temp;
                DrawRemoteVideoLayout();
                DrawCameraVideoLayout(false);
            }
        }

        /// <summary>
        /// Init the timer, the interval is 700ms
        /// </summary>
        private void initRecordIconTimer()
        {
            // The timer is only created here; it starts blinking once something calls Start on it.
            mRecordIconTimer = new DispatcherTimer();
			mRecordIconTimer.Tick += new EventHandler(RecordIconTimerEvent);
			mRecordIconTimer.Interval = new TimeSpan(0, 0, 0, 0, 700);
        }

        private void RecordIconTimerEvent(object sender, EventArgs e)
        {
            log.Debug("RecordIconTimerEvent");
            this.srcWin.Dispatcher.Invoke(new Action(
                () =>
                    {
                        log.Debug("RecordIconTimerEvent0");
                        // Each tick flips visibility, so the record icon is visible for 700 ms and
                        // hidden for 700 ms in turn.
                        if (mShowNow)
                            this.RecordIconVisible = Visibility.Visible;
                        else
                            this.RecordIconVisible = Visibility.Hidden;
                        mShowNow = !mShowNow;
                    }));
            
        }

        private void initVideoGrid()
		{
			videoGrid.RowDefinitions.Clear();
			videoGrid.ColumnDefinitions.Clear();
			videoGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
			videoGrid.VerticalAlignment = VerticalAlignment.Stretch;
			// 24 default star-sized columns and 24 rows divide the grid into equal cells, so tiles
			// are sized by span; a tile spanning 12 columns takes half the width.
			for (int i = 0; i < 24; i++)
			{
				ColumnDefinition mGridColDef = new ColumnDefinition();
				videoGrid.ColumnDefinitions.Add(mGridColDef);
			}
			for (int j = 0; j < 24; j++)
			{
				RowDefinition mGridRowDef = new RowDefinition();
				videoGrid.RowDefinitions.Add(mGridRowDef);
			}
		}

        /// <summary>
        /// Init the audio dumper
        /// </summary>
        private void initAEDumper()
        {
            log.Info("InitAEDumper, enter, mEnabledAEDumper: " + DataManager.GetInstance().EnabledAEDumper);
            if (DataManager.GetInstance().EnabledAEDumper)
            {
                try
                {
                    // The dump directory is deleted and recreated so each call starts with an
                    // empty folder; if that fails, the warning is logged and dumping is still
                    // enabled on the path.
                    if (System.IO.Directory.Exists(DataManager.GetInstance().AEDumperPath))
                    {
                        System.IO.Directory.Delete(DataManager.GetInstance().AEDumperPath, true);
                    }

                    System.IO.Directory.CreateDirectory(DataManager.GetInstance().AEDumperPath);
                }
                catch (Exception e)
                {
                    log.Warn("AEDumperPath e: " + e);
                }

                // The path and the value 500 are passed as they stand to the service's
                // enableAEDumper.
                GalvelioServiceFactory.getGalvelioService().enableAEDumper(DataManager.GetInstance().AEDumperPath, 500);
            }
            else
            {
                GalvelioServiceFactory.getGalvelioService().disableAEDumper();
            }

            log.Info("InitAEDumper, exit.");
        }

        /// <summary>
        /// Init the timer, the interval is 1s
        /// </summary>
        private void initTimer()
        {
            /// init the timer counter, tiemr ticks 1 time per second
            mTimerCounter = 0;

            //Now, we update the date and time and timer for recording every seconds
			mIncallTimer = new DispatcherTimer();
			// The in-call clock ticks once a second but is not started here, while the video label
			// timer below runs every 500 ms from the start.
			mIncallTimer.Tick += new EventHandler(DateAndTimerEvent);
			mIncallTimer.Interval = new TimeSpan(0, 0, 0, 1);

            mVideoLableUpdateTimer = new DispatcherTimer();
			mVideoLableUpdateTimer.Tick += new EventHandler(videoLabelUpdateEvent);
			mVideoLableUpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
			mVideoLableUpdateTimer.Start();
        }

        public GridLength SpeakerValue
        {
            get { return mSpeakerValue; }
            set
            {
                // GridLength is used so the microphone meter bar can be bound directly as a column
                // width.
                mSpeakerValue = value;
                RaisePropertyChanged("SpeakerValue");
            }
        }

        private void initAudioInputTimer()
        {
            mAudioInputTimer = new DispatcherTimer();
            mAudioInputTimer.Tick += (s, e) =>
            {
                // The peak reading is scaled by 100 and then by 18/100, so the bar width is the
                // reading times 18 px: a reading of 0.5 gives result 50 and a 9 px bar.
                float result = NativeMedia.GetInstance().GetCapturePeakMeter(AudioEndpointOrdinalManaged.eMultimedia) * 100;
                float witch = result * 18 / 100;
                SpeakerValue = new GridLength(witch);
            };

            //Interval = 100ms
            mAudioInputTimer.Interval = TimeSpan.FromMilliseconds(100);

            //Set the value to enabled to the start
            mAudioInputTimer.IsEnabled = true;

            // The meter is refreshed every 100 ms until stopAllTimer stops it.
            mAudioInputTimer.Start();
        }

        /// <summary>
        /// Init recrod buttons
        /// </summary>
        private void initRecrod()
        {
            // When recording is not offered in calls, all four record buttons are hidden;
            // otherwise their visibility is left to other code.
            if (!DataManager.GetInstance().ShowRecordInCall)
            {
                StartRecordBtnVisible = System.Windows.Visibility.Collapsed;
				StartRecordForbiddenBtn.Visibility = System.Windows.Visibility.Collapsed;
                StopRecordBtnVisible = System.Windows.Visibility.Collapsed;
                StopRecordForbiddenBtnVisible = System.Windows.Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Init speaker Icon and volume
        /// </summary>
        private void initSpeakerVolume()
        {
			log.Info("GetSpeakerVolume value: " + DataManager.GetInstance().VolumeValue);
            if (VolumnValue == 0.0d)
            {
                CloseVolumeBtnVisible = System.Windows.Visibility.Collapsed;
                OpenVolumnBtnVisible = System.Windows.Visibility.Visible;
            }
            // The stored volume is loaded and sent to the service; the int cast drops the
            // fraction, so 57.8 becomes 57.
            VolumnValue = DataManager.GetInstance().VolumeValue;

            GalvelioServiceFactory.getGalvelioService().SetSpeakerVolume((int)VolumnValue);
        }

        private void updateColumnGalvelioLiveWidth(double width)
        {
            ColumnGalvelioLive.Width = new GridLength(width);

        }

        /// <summary>
        /// Update CallSession window if session mode is GalvelioLive
        /// </summary>
        private void initCallSessionInfo()
        {
            // GalvelioLive calls use the wider default window with a 380 px side column and a 90 px
            // toolbar drop column; other calls use the minimum width and remove the side column.
            if (AppUIState.getIntance().CallSessionMode == UICallSessionMode.GalvelioLive)
            {
                srcWin.Width = (double)System.Windows.Application.Current.FindResource("defaultCallSessionWindowWidth");
                srcWin.MinWidth = (double)System.Windows.Application.Current.FindResource("defaultCallSessionWindowWidth");
                toolBarDropCallColumn.Width = new GridLength(90);
                updateColumnGalvelioLiveWidth(380);
                // An action of "start" shows End Live; any other action shows Quit Live instead.
                if (AppUIState.getIntance().LiveAction.Equals("start"))
                {
                    EndLiveBtn.Visibility = System.Windows.Visibility.Visible;
                    QuitLiveBtn.Visibility = System.Windows.Visibility.Collapsed;

                }
                else
                {
                    EndLiveBtn.Visibility = System.Windows.Visibility.Collapsed;
                    QuitLiveBtn.Visibility = System.Windows.Visibility.Visible;
                }
                DropCallBtn.Visibility = System.Windows.Visibility.Collapsed;
                CallOnlyTitle.Visibility = System.Windows.Visibility.Collapsed;
                deviceNo.Visibility = System.Windows.Visibility.Collapsed;
                GalvelioLiveTitle.Visibility = System.Windows.Visibility.Visible;

                StartRecordForbiddenBtn.Visibility = System.Windows.Visibility.Collapsed;
                
            }
            else
            {

                srcWin.Width = (double)System.Windows.Application.Current.FindResource("minCallSessionWindowWidth");
                srcWin.MinWidth = (double)System.Windows.Application.Current.FindResource("minCallSessionWindowWidth");
                // Removing column 1 assumes it is still present, so this must run only once per
                // window; a second call would remove the next column.
                CallSessionContent.ColumnDefinitions.RemoveAt(1);
				HideToolBar();
            }
        }

		private void SwitchWindowState(bool fullScreen)
		{
			switch (WindowState)
            {
                case WindowState.Normal:
					// The flag is set before maximizing because WmGetMinMaxInfo reads it to choose
					// between monitor bounds and working area.
					mFullScreenState = fullScreen;
					if (fullScreen)
					{
						switch2FullScreenState();
					}
					else
					{	
						switch2MaxState();
					}
                    break;

                case WindowState.Maximized:
                    bool wasFullScreen = mFullScreenState;
                    mFullScreenState = fullScreen;
                    if (fullScreen && (wasFullScreen ==false))
					{	
						switch2FullScreenState();
					}
					else
					{
						switch2NormalState();
					}
                    break;
            }
        }

        private void switch2MaxState()
        {
            // Going through Normal first makes the state actually change, so Windows sends
            // WM_GETMINMAXINFO again and the limits for the current mode are applied.
            WindowState = System.Windows.WindowState.Normal;
            WindowState = System.Windows.WindowState.Maximized;
            
            if (CallingPopWin != null)
            {
                // Centres the calling popup on the primary work area: with Right 1920 and a 300 px
                // popup, Left is 960 - 150 = 810.
                CallingPopWin.Left = (SystemParameters.WorkArea.Right / 2) - (CallingPopWin.ActualWidth / 2);
                CallingPopWin.Top = (SystemParameters.WorkArea.Bottom / 2) - (CallingPopWin.ActualHeight / 2);
            }
            

            UpdateLabelPosition(false);
            return;
        }

        private void switch2FullScreenState()
        {
            WindowState = System.Windows.WindowState.Normal;
            WindowState = System.Windows.WindowState.Maximized;
            
            UpdateLabelPosition(true);
            return;
        }

		private void switch2NormalState()
		{
			WindowState = System.Windows.WindowState.Normal;
			// Restores the maximize images on the max button that WmGetMinMaxInfo replaced with
			// restore images.
			FenmeVex.View.Utils.AppUtils.changeButtonImageSource(BtnMainMax, "imageMaxNormal", "imgMaxNormal");
			FenmeVex.View.Utils.AppUtils.changeButtonImageSource(BtnMainMax, "imageMaxOver", "imgMaxOver");
			FenmeVex.View.Utils.AppUtils.changeButtonImageSource(BtnMainMax, "imageMaxClick", "imgMaxClick");
			UpdateLabelPosition(false);
			return;
		}

        public void  HideCallSessionToolbar()
        {
            // A zero-height row hides the bottom toolbar while keeping its content;
            // ShowCallSessionToolbar gives it back its 72 px.
            layoutBootomGrid.Height = new GridLength(0);
        }

        public void ShowCallSessionToolbar()
        {
            layoutBootomGrid.Height = new GridLength(72);
        }

        #endregion Event
    }
}
