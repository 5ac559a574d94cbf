/*
 * Drives the in-call video screen: it turns far-end layout updates into an ordered list of video
 * tiles, keeps the local camera tile in sync with the mute state, and toggles one tile between
 * normal and enlarged on double-click. onVideoLayoutChanged is the main path. It stores the
 * update, decides whether far-end camera control (IsFeccEnable) is on, moves content, forced,
 * speaker or chairman entries to slot 0, and aligns the rest with the previous list through
 * AnalyzeLayoutChangedInfo. It then redraws either the full grid or the enlarged tile. onCalling,
 * onCallConnected and onCallUrlInfo fill titles, meeting-owner state, buttons and timers as the
 * call progresses, and mIsConnected gates all layout handling.
 */
using System;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using FenmeVex.Locator;
using System.Diagnostics;
using VellaLix.Module.RestAPI;
using VellaLix.Service;
using WinXYSDK;
using FenmeVex.View;
using System.Windows.Media;
using FenmeVex.View.Utils;
using System.Windows.Media.Effects;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Shell;
using Newtonsoft.Json;
using GalaSoft.MvvmLight.Command;

namespace FenmeVex.ViewModel
{
    public partial class CallSessionViewModel : CommonViewModel
    {
        /// <summary>
        /// Reorders the new layout list in place so each participant stays in the slot it held in
        /// the previous list (mStreamInfo). For example, with old [A,B,C] and new [A,C,B] in a
        /// non-gallery layout, C is found at old index 2 and swapped there, giving [A,B,C]. A
        /// participant whose old slot is past the new end is moved to the last slot: with old
        /// [A,B,C,D] and new [A,D,B], D goes to index 2, giving [A,B,D].
        /// </summary>
        private void AnalyzeLayoutChangedInfo(LayoutChangedInfoManaged info)
        {
            // Reset before the early return so a rejected update still leaves the refresh marks
            // initialised.
            InitReflashMark();
            if (info == null || info.layoutInfos == null || mStreamInfo == null || mStreamInfo.layoutInfos == null)
            {
                log.Info("AnalyzeLayoutChangedInfo new/old layoutStreamInfo is null ");
                return;
            }
            int oldvideosum = mStreamInfo.layoutInfos.Length;
            int newvideosum = info.layoutInfos.Length;
            // Slot 0 is reserved (content or promoted tile) unless gallery mode is on with no
            // content, so matching starts at 1 in that case; mIsContentRecv still holds the
            // previous update's value here.
            int i = (DataManager.GetInstance().IsLayoutIsGalleryMode && !mIsContentRecv) ? 0 : 1;//0:presentation  1:video
            int x = 0;
            // i is not advanced after a swap, so the entry just swapped into slot i is matched
            // again on the next pass.
            while (i < MAX_ELEM_NUM - 1 && i < newvideosum)
            {
                bool swap = false;
                for (int j = (DataManager.GetInstance().IsLayoutIsGalleryMode && !mIsContentRecv) ? 0 : 1; j < MAX_ELEM_NUM - 1 && j < oldvideosum; ++j)
                {
                    // The same participant counts as a match only if its content flag is the same,
                    // so a participant's video tile and its content tile are placed separately.
                    if (info.layoutInfos[i].participantId == mStreamInfo.layoutInfos[j].participantId &&
                         info.layoutInfos[i].isContent == mStreamInfo.layoutInfos[j].isContent
                       && i != j)
                    {
                        int pos = j;
                        // Clamp to the new list's last index, because the old slot may lie beyond
                        // the shorter new list.
                        if (pos >= newvideosum)
                        {
                            //slip the layout before set.
                            pos = newvideosum - 1;
                        }
                        if (pos != i)
                        {
                            // An entry of type DEV_TYPE_TVBOX_HARDWARE is never pushed toward a
                            // later slot. The break leaves swap false, so i simply advances.
                            if (pos > i)
                            {
                                if (info.layoutInfos[i].remoteType == DevTypeManaged.DEV_TYPE_TVBOX_HARDWARE)
                                    break;
                            }
                            else
                            {
                                if (info.layoutInfos[pos].remoteType == DevTypeManaged.DEV_TYPE_TVBOX_HARDWARE)
                                    break;
                            }
                            var l = info.layoutInfos[i];
                            info.layoutInfos[i] = info.layoutInfos[pos];
                            info.layoutInfos[pos] = l;
                            swap = true;
                            break;
                        }
                    }
                }
                if (!swap)
                {
                    i++;
                    continue;
                }
                // x counts swaps and is capped at the new list length, which ends the loop even if
                // swaps keep displacing each other in a cycle.
                x++;
                if (x >= newvideosum)
                {
                    break;
                }
            }
            // Cleared on every update that passes the null checks; onVideoLayoutChanged reads this
            // flag when the content state flips.
            mBCleanAll = false;
            // When the list shrinks, the cells past the new count are removed, with the new count
            // passed along as the boundary.
            if (newvideosum < oldvideosum)
            {
                for (i = newvideosum; i < oldvideosum; i++)
                {
                    ClearRemoteElem(i, newvideosum);
                }
            }
        }

        /// <summary>
        /// Reports whether a cell is registered under elemName; any lookup exception is logged and
        /// treated as not found.
        /// </summary>
        private bool FindLayoutImageItem(string elemName)
        {
            LayoutCell border = null;
            try
            {
                mLayoutCellList.TryGetValue(elemName, out border);
                if (border != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                log.Debug("---layout---: FindLayoutImageItem elemName: " + elemName + "exception: " + e.ToString());
                return false;
            }

        }

        /// <summary>
        /// Gives the cell showing remoteID the avatar cached for that ID, if one is cached. Any
        /// exception is logged and the cell is left unchanged.
        /// </summary>
        public void UpdateLayoutCellHeaderImage(string remoteID)
        {
            try
            {
                var cell = mLayoutCellList.Values.Where(r => r.remoteID == remoteID).FirstOrDefault();

                if (mLatoutCellUserImagelist.ContainsKey(remoteID))
                {
                    cell.RoundHeadImage = mLatoutCellUserImagelist[remoteID];
                }
            }
            catch (Exception e)
            {
                log.Debug("---CallSessionViewModel---: UpdateLayoutCellHeaderImage " + remoteID + "exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Returns the cell registered under borderName, or null when it is absent or the lookup
        /// throws.
        /// </summary>
        private LayoutCell GetBorderFromList(String borderName)
        {
            LayoutCell border = null;
            try
            {
                mLayoutCellList.TryGetValue(borderName, out border);
                if (border != null)
                    return border;
                else
                    return null;
            }
            catch (Exception e)
            {
                log.Debug("---layout---: GetBorderFromList borderName: " + borderName + "exception: " + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Places the local camera tile in layout area 0, showing either the live camera or, when
        /// video is muted, the display name without video.
        /// </summary>
        private void DrawCameraVideoLayout(bool UpdateVideoIconNow = false)
        {
            var cameraCellName = "cameraCellName";
            // The camera tile is removed while content is received in content-only mode, or in a
            // two-picture mode when the layout does not hold exactly two pictures.
            if (mIsContentRecv&& (DataManager.GetInstance().ContentRecvLayoutMode == UILayoutContentRecvMode.CONTENT_ONLY 
                ||((DataManager.GetInstance().ContentRecvLayoutMode == UILayoutContentRecvMode.TWO_PIC_PIP ||
                DataManager.GetInstance().ContentRecvLayoutMode == UILayoutContentRecvMode.TWO_PIC_SYMMETRIC) && mLayoutNumber != 2)))
            {
                DeleteLayoutImageItem(cameraCellName);
                log.Info("===Content recv=== mode: " + DataManager.GetInstance().ContentRecvLayoutMode.ToString());
                return;
            }
            // With no areas computed yet, the grid uses a 16:9 ratio and a single area covering
            // the whole canvas, the same area DrawMaxLayoutElem gives an enlarged tile.
            if (mlayoutAreaList.Count <= 0)
            {
                UpdateVideoGridLayout(1.7777778f);
                LayoutElemArea elemArea = new LayoutElemArea(0, 0, 24, 24); 
                mlayoutAreaList.Add(elemArea);
            }
            log.Info("---video elemt--- DrawCameraVideoLayout");
            LayoutCell border = GetBorderFromList(cameraCellName);
            // The block runs only for a missing cell or a changed mute state; mVideoMuteStateBak
            // records the last state handled here.
            if (border == null || mVideoMuteStateBak != mVideoMuteState)
            {
                mVideoMuteStateBak = mVideoMuteState;
                var isElemNeedCreate = false;
                if (border == null)
                {
                    isElemNeedCreate = true;
                    border = new LayoutCell();
                }
                if (isElemNeedCreate == true)
                {
                    // The name must be "borderIndex" followed by the tile index, because
                    // LayoutBorderMouseUp parses the index from it; the camera is always index 0.
                    border.Name = "borderIndex" + 0;
                    // Passing true for handledEventsToo makes the handler run even if a child
                    // element has already marked the mouse event handled.
                    border.AddHandler(Border.MouseDownEvent, new MouseButtonEventHandler(LayoutBorderMouseUp), true);
                }
            }

            // Runs on every call, so the cell is repositioned to area 0 even when it was not
            // recreated.
            UpdateLayoutImageItem(border, cameraCellName, mlayoutAreaList[0]);
            if (mVideoMuteState)
            {
                border.UpdateLocalPreview(null, AppUIState.getIntance().DisplayName, mAudioMuteState, true);
            }
            else
            {
                var wpfElement = GalvelioServiceFactory.getGalvelioService().getVideoElement4Camera(VideoCaptureOrdinalManaged.CAMERA1);
                border.UpdateLocalPreview(wpfElement, AppUIState.getIntance().DisplayName, mAudioMuteState, false);
            }
        }

        /// <summary>
        /// Handles the mouse-down events registered above, acting only on the second click of a
        /// double-click.
        /// </summary>
        private void LayoutBorderMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                Border border = sender as Border;
                // "borderIndex" is 11 characters long, so Substring(11) leaves only the numeric
                // index; "borderIndex3" yields 3.
                int index = System.Int32.Parse(border.Name.Substring(11));
                handleDoubleClickLayoutElem(index);
            }
        }

        /// <summary>
        /// Toggles the enlarged view. If a tile is already enlarged (mMaxELemNum &gt;= 0), any
        /// double-click restores the grid. Otherwise index 0 enlarges the local camera and index N
        /// enlarges remote entry N-1 of mStreamInfo.
        /// </summary>
        private void handleDoubleClickLayoutElem(int index)
        {
            //doubleclick to restore
            ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = false;
            AppUIState.getIntance().ForceID = -1;
            AppUIState.getIntance().ForceOri = 0;
            AppUIState.getIntance().ForceLayoutIsVideoMute = false;
            // clear the ai list pop
            ClearAllAiPopWin();
            // On restore, far-end camera control is recomputed from scratch: in chairman mode from
            // the chairman's entry, with a single participant from that entry, otherwise from the
            // active speaker saved by onVideoLayoutChanged.
            if (mMaxELemNum >= 0)
            {
                GalvelioServiceFactory.getGalvelioService().setLayoutForceTarget(0);
                if (AppUIState.getIntance().FECCWindow != null)
                {
                    AppUIState.getIntance().FECCWindow.updatePidDevCapability();
                }
                mMaxELemNum = -1;
                if (AppUIState.getIntance().IsChairmanMode && AppUIState.getIntance().LayoutInfo?.layoutInfos.Length > 0)
                {
                    var chairPid = AppUIState.getIntance().ChairmanPID;
                    var chairmanInfo = AppUIState.getIntance().LayoutInfo.layoutInfos.ToList().Find(item => item.remoteID == chairPid);
                    if (chairmanInfo != null && chairmanInfo.feccOri != 0)
                    {
                        ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = true;
                    }
                }
                else if (AppUIState.getIntance().LayoutInfo?.layoutInfos.Length == 1)
                {
                    foreach (var item in AppUIState.getIntance().LayoutInfo.layoutInfos)
                    {
                        if (item.feccOri != 0)
                            ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = true;
                    }
                }
                else if (DataManager.GetInstance().ActiveLayoutInfo != null)
                {
                    if (DataManager.GetInstance().ActiveLayoutInfo.feccOri != 0)
                    {
                        ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = true;
                    }
                }
                // Setting mForceId to -1 also makes the next layout update redraw the full grid
                // through InitLayoutInfo instead of DrawMaxLayoutElem.
                mCustomLayoutMgr.mForceId = -1;
                UpdateLabelPosition(mFullScreenState);//恢复默认模式
                mCustomLayoutMgr.UpdateRequiredStream();
            }
            else
            {
                // Index 0 is the local camera, so the force id is 0 and no remote stream is
                // forced.
                if (index == 0)
                {
                    mMaxELemNum = 0;
                    mCustomLayoutMgr.mForceId = 0;
                    AppUIState.getIntance().ForceID = 0;
                    AppUIState.getIntance().ForceOri = 0;
                    mCustomLayoutMgr.UpdateRequiredStream();
                }
                if (index > 0)
                {
                    mMaxELemNum = index;
                    // Tile indices are one ahead of the remote list because tile 0 is the local
                    // camera; tile 2 maps to layoutInfos[1].
                    mCustomLayoutMgr.mForceId = (int)mStreamInfo.layoutInfos[index - 1].participantId;
                    mCustomLayoutMgr.UpdateRequiredStream();
                    AppUIState.getIntance().ForceID = mCustomLayoutMgr.mForceId;
                    AppUIState.getIntance().ForceOri = mStreamInfo.layoutInfos[index - 1].feccOri;
                    AppUIState.getIntance().ForceLayoutIsVideoMute = mStreamInfo.layoutInfos[index - 1].isVideoMute;
                    // if the force person is a meeting room (vrs , swing or others), then should disable the fecc function.
                    if (mStreamInfo.layoutInfos[index - 1].remoteID.Contains("DESK") || mStreamInfo.layoutInfos[index - 1].remoteID.Contains("APP") || mStreamInfo.layoutInfos[index - 1].remoteID.Contains("SOFT"))
                    {
                        ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = false;
                    }
                    else
                    {
                        ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = true;
                        if (mStreamInfo.layoutInfos[index - 1].remoteID.Contains("TVBOX"))
                        {
                            var layoutIfo = AppUIState.getIntance().LayoutInfo;
                            if (layoutIfo != null)
                            {
                                var remoteItem = layoutIfo.layoutInfos.ToList().Find(item => item.remoteID == mStreamInfo.layoutInfos[index - 1].remoteID);
                                if (remoteItem != null && remoteItem.feccOri == 0)
                                {
                                    ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = false;
                                }
                            }
                        }
                    }
                    // The chosen entry is swapped into slot 0 because DrawMaxLayoutElem always
                    // draws remote element 0. For example, tile 3 swaps layoutInfos[2] with
                    // layoutInfos[0]; tile 1 is already in slot 0.
                    if (index > 1)
                    {
                        var temp = mStreamInfo.layoutInfos[index - 1];
                        mStreamInfo.layoutInfos[index - 1] = mStreamInfo.layoutInfos[0];
                        mStreamInfo.layoutInfos[0] = temp;
                    }
                }
                AppUIState.getIntance().FECCWindow.updatePidDevCapability();
                DrawMaxLayoutElem();//绘制最大画面
                UpdateLabelPosition(mFullScreenState);
            }
        }

        /// <summary>
        /// Draws the single enlarged tile over the full canvas. mMaxELemNum 0 shows the local
        /// camera in area 0; any other value removes the camera cell and shows remote element 0 in
        /// area 1. mlayoutAreaList must already hold at least two areas for the remote case.
        /// </summary>
        private void DrawMaxLayoutElem()
        {
            // draw the layoutcanvas background.
            UpdateVideoGridLayout(16.0f / 9.0f);
            int offset = 0;
            if (mMaxELemNum == 0)
            {
                mlayoutAreaList[0] = new LayoutElemArea(0, 0, 24, 24);
                DrawCameraVideoLayout(false);
            }
            else
            {
                var cameraCellName = "cameraCellName";
                DeleteLayoutImageItem(cameraCellName);
                offset = 1;
                mlayoutAreaList[1] = new LayoutElemArea(0, 0, 24, 24); ;
                DrawRemoteVideoLayoutElem(0);
            }
            // Every other cell from offset up to mLayoutNumber is cleared, so only the enlarged
            // tile stays visible.
            for (int i = offset; i < mLayoutNumber; i++)
            {
                ClearRemoteElem(i, offset);
            }
        }

        /// <summary>
        /// Window moves and content-area resizes both re-fit the annotation window over the
        /// received content.
        /// </summary>
        private void CallSessionWindow_LocationChanged(object sender, EventArgs e)
        {
            OnContentRecvViewChanged();
        }

        private void ContentBdVideoCell_SizeChanged(object sender, SizeChangedEventArgs e)
        {
           OnContentRecvViewChanged();
        }

        /// <summary>
        /// The annotation window is re-fitted only while it is visible.
        /// </summary>
        private void OnContentRecvViewChanged()
        {
            if (AppUIState.getIntance().AnnotationWindow.Visibility == System.Windows.Visibility.Visible)
            {
                var rect = GetContentWindowRect();
                AppUIState.getIntance().AnnotationWindow.SetWindowSize(rect);
            }
        }

        /// <summary>
        /// Returns the content area's top-left corner in device-independent screen units, with its
        /// size. The result is a zero rect when the content border is null or the conversion
        /// throws.
        /// </summary>
        public Rect GetContentWindowRect()
        {
            Rect rect = new System.Windows.Rect(0, 0, 0, 0);
            try
            {
                if (mContentRecvViewBorder != null)
                {
                    var convertedPoint = mContentRecvViewBorder.PointToScreen(new System.Windows.Point(0, 0));
                    //在win8.1下面，如果支持HiDPI，size_changed方法会检测到缩放比例，然后回复到96DPI，这是windows内部的hiDPI机制
                    //如果是App自己缩放的过程，那么size_changed方法里面的width / height是不生效的。
                    //在这种情况下，如果想得到App的真实窗口大小，必须用PointFromScreen((0,0)) width / height。
                    //为了支持HiDPI，只能安装绝对方式来得到窗体的位置和大小
                    PresentationSource source = PresentationSource.FromVisual(srcWin);
                    // PointToScreen returns device pixels; TransformFromDevice converts them to
                    // device-independent units, so at 150% scaling a device point (300,150)
                    // becomes (200,100). ActualWidth and ActualHeight are already in those units.
                    var screenPoint = source.CompositionTarget.TransformFromDevice.Transform(convertedPoint);
                    rect.X = screenPoint.X;
                    rect.Y = screenPoint.Y;
                    rect.Width = mContentRecvViewBorder.ActualWidth;
                    rect.Height = mContentRecvViewBorder.ActualHeight;
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                log.Error(e.StackTrace);
            }
            return rect;
        }


        /// <summary>
        /// Applies a far-end layout update. Nothing happens before onCallConnected sets
        /// mIsConnected.
        /// </summary>
        public void onVideoLayoutChanged(LayoutChangedInfoManaged info)
        {
            if (!mIsConnected)
                return;
            // A non-zero participant count stops notifyTimer.
            if (info.participantsCount != 0)
            {
                notifyTimer.Stop();
            }

            //if chairman and fecc is forced, directly set it to default
            if (mCustomLayoutMgr.mForceId > 0 && info.layoutInfos.Length == 0)
            {
                mCustomLayoutMgr.mForceId = -1;
                mMaxELemNum = -1;
                AppUIState.getIntance().ForceID = -1;
                AppUIState.getIntance().ForceOri = 0;
                mCustomLayoutMgr.UpdateRequiredStream();
            }

            // MaxCell is taken from the list as delivered, before the reordering below.
            AppUIState.getIntance().LayoutInfo = info;
            if (info.layoutInfos.Length > 0)
            {
                AppUIState.getIntance().MaxCell = (int)info.layoutInfos[0].participantId;
                AppUIState.getIntance().MaxCellOri = info.layoutInfos[0].feccOri;
                AppUIState.getIntance().MaxCellIsVideoMute = info.layoutInfos[0].isVideoMute;
                // ForceLayoutIsVideoMute follows the forced participant's current video-mute flag,
                // if that participant is still listed.
                if (AppUIState.getIntance().ForceID != 0)
                {
                    var item = info.layoutInfos.ToList().Find(i => (int)i.participantId == AppUIState.getIntance().ForceID);
                    if (item != null)
                    {
                        AppUIState.getIntance().ForceLayoutIsVideoMute = item.isVideoMute;
                    }
                }
             }
            else
            {
                AppUIState.getIntance().MaxCell = -1;
                AppUIState.getIntance().MaxCellOri = 0;
            }
            AppUIState.getIntance().FECCWindow.updatePidDevCapability();
            //when content recv, disable the fecc control.
            if (mIsContentRecv && info.hasContent && info.showContent && info.hasVideoContent)
            {
                ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = false;
            }
            else
            {
                //fecc check
                //if there has only one person in the layout, or content.
                if (!AppUIState.getIntance().IsChairmanMode && !info.hasContent && AppUIState.getIntance().ForceID <= 0)
                {
                    if (info.participantsCount > 1)
                    {
                        ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = false;
                        foreach (var item in info.layoutInfos)
                        {
                            if(item.feccOri != 0)
                                ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = true;
                        }
                    }
                    if (info.participantsCount == 1)
                    {
                        ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = false;
                        foreach (var item in info.layoutInfos)
                        {
                            if (item.feccOri != 0)
                                ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = true;
                        }
                    }
                }
            }

            // While on hold, the layout and control state above are recorded but nothing is
            // redrawn.
            if (mIsOnholdState)
            {
                log.Info("---layout--- is onhold state ");
                return;
            }

            // An enlarged remote tile is dropped when the layout becomes empty, because there is
            // no entry left to show.
            if (mMaxELemNum > 0)
            {
                var newLayoutCount = info.layoutInfos.Length;
                if(newLayoutCount == 0)
                {
                    mMaxELemNum = -1;
                }

            }

            //add check and reflash the layout
            bool haveContent = false;

            // Cleared first so that only a speaker found in this update is remembered for
            // handleDoubleClickLayoutElem.
            DataManager.GetInstance().ActiveLayoutInfo = null;

            // Promotes one entry to slot 0. Each entry takes only the first matching branch:
            // content first, then the forced participant. While a participant is forced, speaker
            // and chairman promotion are skipped for every non-content entry.
            for (int i = 0; i < info.layoutInfos.Length; ++i)
            {
                if (info.layoutInfos[i].isContent)
                {
                    if (i > 0)
                    {
                        var r = info.layoutInfos[i];
                        info.layoutInfos[i] = info.layoutInfos[0];
                        info.layoutInfos[0] = r;
                    }
                    haveContent = true;
                }
                else if (AppUIState.getIntance().ForceID > 0)
                {
                    if ((long)info.layoutInfos[i].participantId == AppUIState.getIntance().ForceID)
                    {
                        //set the force cell to the first while current.
                        var r = info.layoutInfos[i];
                        info.layoutInfos[i] = info.layoutInfos[0];
                        info.layoutInfos[0] = r;
                    }
                }
                //给定4路画面，初始化仅显示前3路画面，当后台检测到状态为讲话者的画面时，将讲话者画面置于第一路画面显示
                else if (info.layoutInfos[i].isActiveSpeaker && i >= 0)
                {
                    DataManager.GetInstance().ActiveLayoutInfo = info.layoutInfos[i];
                    // The speaker is not promoted over content in slot 0, in gallery mode, or over
                    // the chairman already in slot 0 in chairman mode.
                    if (!info.layoutInfos[0].isContent && !DataManager.GetInstance().IsLayoutIsGalleryMode && (!AppUIState.getIntance().IsChairmanMode || info.layoutInfos[0].remoteID != AppUIState.getIntance().ChairmanPID))
                    {
                        var r = info.layoutInfos[i];
                        info.layoutInfos[i] = info.layoutInfos[0];
                        info.layoutInfos[0] = r;
                    }
                }
                else if (AppUIState.getIntance().IsChairmanMode && i > 0)
                {
                    if (info.layoutInfos[i].remoteID == AppUIState.getIntance().ChairmanPID)
                    {
                        // The chairman is promoted unless content holds slot 0 or gallery mode is
                        // on.
                        if (!info.layoutInfos[0].isContent && !DataManager.GetInstance().IsLayoutIsGalleryMode)
                        {
                            var r = info.layoutInfos[i];
                            info.layoutInfos[i] = info.layoutInfos[0];
                            info.layoutInfos[0] = r;
                        }
                    }
                }
            }


            // This must run before mStreamInfo is replaced, because it compares the new list with
            // the previous one.
            AnalyzeLayoutChangedInfo(info);

            mPrevLayoutInfo = mStreamInfo;
            mStreamInfo = info;

            // mBCleanAll was set false by AnalyzeLayoutChangedInfo unless that method returned
            // early, so the marks are re-initialised only in that case.
            if (haveContent != mIsContentRecv)
            {
                mIsContentRecv = haveContent;
                if (mBCleanAll)
                {
                    InitReflashMark();
                }
            }
            if (mIsContentRecv)
                this.EnableSwitchLayoutModeBtn();

            // mForceId -1 means nothing is enlarged, so the full grid is rebuilt; otherwise only
            // the enlarged tile is redrawn.
            if (mCustomLayoutMgr.mForceId == -1)
            {
                InitLayoutInfo();
            }
            else
            {
                DrawMaxLayoutElem();
            }

            // Assigned again after drawing, so mPrevLayoutInfo and mStreamInfo refer to the same
            // list once the redraw is done.
            mPrevLayoutInfo = mStreamInfo;

            //Show or hide the annotation menu while hasContent
            //actually we should listener the current showing type
            if (info.hasContent && mIsContentRecv)
            {
                AppUIState.getIntance().OpenContentRecvAnnotationMenu();
            }
            else
            {
                AppUIState.getIntance().CloseContentRecvAnnotationMenu();
            }

            //获取画面的avatar头像，名字
            if (info.layoutInfos.Length != 0)
            {
                foreach (var item in info.layoutInfos)
                {
                    string remoteid = item.remoteID;
                    GalvelioServiceFactory.getGalvelioService().restGetMeetingUserUrlInfo(remoteid);
                }
            }
        }

        /// <summary>
        /// Switches the screen to the connected state. It must run before layout updates are
        /// processed, since it sets mIsConnected.
        /// </summary>
        public void onCallConnected(int callIndex, string vcNumber, DeviceInfo target)
        {
            log.Info("-: " + callIndex +" vcNumber: " + vcNumber + " target.type:"+ (target != null ? target.Type.ToString():"null")
                + " InCallVideoMute:"+ DataManager.GetInstance().InCallVideoMute + " InCallMicMute:" + DataManager.GetInstance().InCallMicMute);
            mIsConnected = true;

            CloseCallingPopWin();
            // Layout init.
            drawDefaultCameraVideoLayout();

            if (target != null)
            {
                UserNumber = target.Number;
                Title = CheckSchemeTopic(target.DisplayName);
                DeveiceNumber = string.Format("({0})", target.Number);
                ToolBarTitle = target.Number;
                // Recording buttons are adjusted for every target type except cloud meeting rooms.
                if (target.Type != EDeviceType.EDTCloudMeetingRoom)
                {
                    AdjustRecordBtnVisibility();
                }

                if (target.Type == EDeviceType.EDTCloudMeetingRoom)
                {
                    InviteCallUrlVisible = System.Windows.Visibility.Visible;
                    AppUIState.getIntance().IsMeeting = true;
                    object onconf = System.Windows.Application.Current.FindResource("CtlParticipatefBtnTxt");
                    object inconf = System.Windows.Application.Current.FindResource("CtlConfBtnTxt");
                    object onlive = System.Windows.Application.Current.FindResource("CtlLiveBtnTxt");
                    // The local user owns the meeting only when the target number equals their own
                    // cloud meeting number. In GalvelioLive mode the live caption replaces the host
                    // button text in both cases.
                    if (target.Number.Equals(DataManager.GetInstance().MyCloudMeetingNumber))
                    {
                        HostBtnTxt = inconf.ToString();
                        AppUIState.getIntance().IsMeetingOwner = true;
                    }
                    else
                    {
                        HostBtnTxt = onconf.ToString();
                        AppUIState.getIntance().IsMeetingOwner = false;
                    }
                    if (AppUIState.getIntance().CallSessionMode == UICallSessionMode.GalvelioLive)
                    {
                        HostBtnTxt = onlive.ToString();
                    }
                }
                else
                {
                    AppUIState.getIntance().IsMeeting = false;
                }

                // App, unknown and group targets get the disabled meeting-management button
                // instead of the working one.
                if (target.Type == EDeviceType.EDTAPP || target.Type == EDeviceType.EDTUnknown || target.Type == EDeviceType.EDTGroup)
                {
                    MeetingMgrBtnVisible = System.Windows.Visibility.Collapsed;
                    MeetingMgrForbiddenBtn = System.Windows.Visibility.Visible;
                }
                else
                {
                    MeetingMgrBtnVisible = System.Windows.Visibility.Visible;
                    MeetingMgrForbiddenBtn = System.Windows.Visibility.Collapsed;
                }
                //Soft客户端，Swing客户端，TvBox需要禁用FECC功能
                if (target.Type == EDeviceType.EDTAPP)
                {
                    ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = false;
                }
                else
                {
                    ViewModelLocator.Instance.CallSessionVM.IsFeccEnable = true;
                }
            }

            // When the call's own number differs from the dialled one, it becomes UserNumber and
            // its details are requested; the answer arrives in onCallUrlInfo.
            if (vcNumber != null && vcNumber != string.Empty)
            {
                GalvelioServiceFactory.getGalvelioService().restCheckRecordAuth(vcNumber);
                if (UserNumber != vcNumber)
                {
                    UserNumber = vcNumber;
                    GalvelioServiceFactory.getGalvelioService().restGetCallUrlInfo(vcNumber);
                }
            }
            AppUIState.getIntance().CallIndex = callIndex;
            State = CallSessionState.eCallConnected;
            // Content layout mode and gallery mode are reset on every connection, so earlier
            // calls' choices do not carry over.
            DataManager.GetInstance().ContentRecvLayoutMode = UILayoutContentRecvMode.MULTI_PIC_CONTENT_HIGH_PRIORITY;
            DataManager.GetInstance().IsLayoutIsGalleryMode = false;
            // Setting mVideoMuteState differs from the stored backup, so DrawCameraVideoLayout
            // enters its refresh path and shows the display name instead of video.
            if (DataManager.GetInstance().InCallVideoMute || DataManager.GetInstance().NoCameraAvailable)
            {
                CloseCameraVisible = System.Windows.Visibility.Hidden;
                OpenCameraVisible = System.Windows.Visibility.Visible;
                mVideoMuteState = true;
                DrawCameraVideoLayout();
            }

            if (DataManager.GetInstance().InCallMicMute)
            {
                this.Action_MuteMic();
            }


            // For anonymous logins the recording columns are collapsed to zero width.
            if (AppUIState.getIntance().mAnonymousLogin)
            {
                GridRecordBtn.Width = new GridLength(0);
                GridRecordTxt.Width = new GridLength(0);
            }
            initAEDumper();
        }

        /// <summary>
        /// Applies the call details returned for the dialled number: titles, device type,
        /// meeting-owner state, and the reset call and record timers. Responses without info or a
        /// display name are logged and ignored.
        /// </summary>
        public void onCallUrlInfo(CallUrlInfoResponse info, RestAPIResults err)
        {
            if (info == null || info.displayName == null)
            {
                log.Error("onCallUrlInfo info is null, err: " + err);
                return;
            }
            mCurrentCallInfo = info;
            string number = info.number;
            // An empty number falls back to callNumber, so UserNumber and the device label are
            // taken from whichever field is set.
            if (number == null || number == string.Empty || number.Length <= 0)
                number = info.callNumber;
            string vcNumber = string.Empty;
            if (DataManager.GetInstance().ActiveCallSession != null)
            {
                if (DataManager.GetInstance().ActiveCallSession.mCallInfoManaged != null)
                {
                    if (DataManager.GetInstance().ActiveCallSession.mCallInfoManaged.vcNumber != null)
                    {
                        if (DataManager.GetInstance().ActiveCallSession.mCallInfoManaged.vcNumber.Length > 0)
                        {
                            vcNumber = DataManager.GetInstance().ActiveCallSession.mCallInfoManaged.vcNumber;
                            GalvelioServiceFactory.getGalvelioService().restCheckRecordAuth(vcNumber);
                        }
                    }
                }
            }
            // The call timer is stopped, rebuilt and started, so repeated details restart it
            // instead of adding a second timer.
            StopTimer();
            initTimer();
            StartTimer();

            StopRecordTimer();
            initRecordTimer();
            initRecordIconTimer();

            UserNumber = number;
            Title = CheckSchemeTopic(info.displayName);
            DeveiceNumber = string.Format("({0})", number);
            ToolBarTitle = info.callNumber;

            EDeviceType deviceType = EDeviceType.EDTUnknown;
            // The device type is derived from the response through a ref parameter, and the
            // branches below depend on it.
            AppUtils.analysisDeviceType(info, ref number, ref deviceType);
            DeviceType = deviceType;
            if (DeviceType == EDeviceType.EDTCloudMeetingRoom)
            {
                AppUIState.getIntance().IsMeeting = true;
                object onconf = System.Windows.Application.Current.FindResource("CtlParticipatefBtnTxt");
                object inconf = System.Windows.Application.Current.FindResource("CtlConfBtnTxt");
                // Ownership here compares callNumber, not the number chosen above, with the user's
                // cloud meeting number.
                if (info.callNumber.Equals(DataManager.GetInstance().MyCloudMeetingNumber))
                {
                    HostBtnTxt = inconf.ToString();
                    AppUIState.getIntance().IsMeetingOwner = true;
                }
                else
                {
                    HostBtnTxt = onconf.ToString();
                    AppUIState.getIntance().IsMeetingOwner = false;
                }
            }
            else
            {
                AppUIState.getIntance().IsMeeting = false;
            }
            if (DeviceType != EDeviceType.EDTCloudMeetingRoom)
            {
                AdjustRecordBtnVisibility();
            }

            if (DeviceType == EDeviceType.EDTAPP || DeviceType == EDeviceType.EDTUnknown || DeviceType == EDeviceType.EDTGroup)
            {
                MeetingMgrBtnVisible = System.Windows.Visibility.Collapsed;
                MeetingMgrForbiddenBtn = System.Windows.Visibility.Visible;
            }
            else
            {
                MeetingMgrBtnVisible = System.Windows.Visibility.Visible;
                MeetingMgrForbiddenBtn = System.Windows.Visibility.Collapsed;
            }
            // When a GalvelioLive web overlay is open, it is disposed and closed, the normal call
            // controls are shown again and the live controls and column are collapsed.
            if (AppUIState.getIntance().CallSessionMode == UICallSessionMode.GalvelioLive && mWebBrowserOverlay != null)
            {
                HostBtnTxt = System.Windows.Application.Current.FindResource("CtlConfBtnTxt").ToString();
                mWebBrowserOverlay._wb.Dispose();
                mWebBrowserOverlay.Close();
                mWebBrowserOverlay = null;
                DropCallBtn.Visibility = Visibility.Visible;
                CallOnlyTitle.Visibility = Visibility.Visible;
                deviceNo.Visibility = Visibility.Visible;
                StartRecordForbiddenBtn.Visibility = Visibility.Visible;
                GalvelioLiveTitle.Visibility = Visibility.Collapsed;
                EndLiveBtn.Visibility = Visibility.Collapsed;
                QuitLiveBtn.Visibility = Visibility.Collapsed;
                updateColumnGalvelioLiveWidth(0);
            }
        }

        /// <summary>
        /// Prepares the outgoing-call screen; incoming calls are left unchanged and a null target
        /// marks the call failed.
        /// </summary>
        public void onCalling(int callIndex, DeviceInfo target)
        {
            try
            {
                if (State == CallSessionState.eIncomingCall)
                {
                    // Incoming Call
                    log.Info("onCalling is incoming calling ");
                    return;
                }
                if (target == null)
                {
                    log.Info("onCalling target is null ");
                    State = CallSessionState.eCallFailure;
                    return;
                }

                if (target.Type == EDeviceType.EDTAPP || target.Type == EDeviceType.EDTUnknown || target.Type == EDeviceType.EDTGroup)
                {
                    MeetingMgrBtnVisible = System.Windows.Visibility.Collapsed;
                    MeetingMgrForbiddenBtn = System.Windows.Visibility.Visible;
                }
                else
                {
                    MeetingMgrBtnVisible = System.Windows.Visibility.Visible;
                    MeetingMgrForbiddenBtn = System.Windows.Visibility.Collapsed;
                }

                // In GalvelioLive mode the web page is initialised and the window is centred
                // horizontally in the work area. For example, a 1920-wide work area and a
                // 1280-wide window give Left = 320.
                if (AppUIState.getIntance().CallSessionMode == UICallSessionMode.GalvelioLive)
                {
                    InitGalvelioLiveWeb();
                    AppUIState.getIntance().mCallSessionWindow.Left = (System.Windows.SystemParameters.WorkArea.Width - AppUIState.getIntance().mCallSessionWindow.ActualWidth) / 2;
                }

                log.Info("onCalling " + callIndex + target.Number);
                SetDefaultRemoteHeaderImage(target.Type);
                AppUIState.getIntance().SetRemoteHeaderImage(target.PortrailUrl);
                UserNumber = target.Number;
                Title = CheckSchemeTopic(target.DisplayName);
                DeveiceNumber = string.Format("({0})", target.Number);
                DeviceType = target.Type;
                // A call placed with video muted is shown as an audio call.
                if (DataManager.GetInstance().InCallVideoMute)
                {
                    State = CallSessionState.eAudioCalling;
                }
                else
                {
                    State = CallSessionState.eCalling;
                }
            }
            catch (System.Exception e)
            {
                log.Error("CallSessionViewModel - onCalling - " + e.Message);
                log.Error("CallSessionViewModel - onCalling - " + e.StackTrace);
            }
        }
    }
}
