/*
 * Sizes the video grid to a target aspect ratio, turns the call state (sending content, receiving
 * content in one of several modes, gallery or speaker view) and a participant count into a list of
 * tile areas, and draws or clears one remote video cell per area. GetLayoutMode builds a string
 * key for that state, and GetLayoutElemsPos rebuilds mlayoutAreaList only when mLayoutMode differs
 * from that key. Remote element i is always drawn into area i+1 and gated by mBUpdateList[i+1], so
 * the remote path never draws area 0. Cells and labels are found by name strings built from the
 * element index, so drawing and clearing must use the same names.
 */
using FenmeVex.View;
using FenmeVex.View.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WinXYSDK;
using System.Text;
using log4net;
using UICommons;

namespace FenmeVex.ViewModel
{
    public partial class CallSessionViewModel : CommonViewModel
    {
        #region private method

        #region 过程中的公共方法
        /// <summary>
        /// 计算布局
        /// 根据布局比例和屏幕实际宽高来计算布局
        /// </summary>
        private void ReCalcVideoGridRatio()
        {
            // Height comes from layoutVideoGrid but width from the whole window srcWin, so the fit
            // uses the window's width and the layout grid's height.
            double videoGridActualHeight = layoutVideoGrid.ActualHeight;
            double videoGridActualWidth = srcWin.ActualWidth;
            // In GalvelioLive mode, while fullScreenBtn is visible, 380 units of window width are
            // taken away from the grid before fitting.
            if(AppUIState.getIntance().CallSessionMode == UICallSessionMode.GalvelioLive
              && fullScreenBtn.IsVisible)
            {
                videoGridActualWidth =  srcWin.ActualWidth - 380;
            }
            // Letterbox fit: the side that is too long for mRatioTemplate is shrunk and the other
            // side is kept. For example, 1280 by 600 with a ratio of 1.7777778 gives 2.133, which
            // is above the ratio, so width becomes 600 × 1.7777778 ≈ 1066.7 and height stays 600.
            // Likewise, 800 by 600 gives 1.333, so height becomes 800 / 1.7777778 = 450.
            float actualRatio = (float)videoGridActualWidth / (float)videoGridActualHeight;
            float newWidth = (float)videoGridActualWidth;
            float newHeight = (float)videoGridActualHeight;

            // With zero height and positive width the float division gives +Infinity, so this
            // branch sets width to 0. With both at zero the ratio is NaN, the comparison is false,
            // and height becomes 0.
            if (actualRatio > mRatioTemplate)
            {
                newWidth = (float)videoGridActualHeight * (float)mRatioTemplate;
            }
            else
            {
                newHeight = (float)videoGridActualWidth / (float)mRatioTemplate;
            }
            // Only videoGrid is resized and nothing here reacts to later size or ratio changes, so
            // the method has to be called again after any of them.
            videoGrid.Width = newWidth;
            videoGrid.Height = newHeight;
        }

        /// <summary>
        /// Only stores the ratio. Nothing is resized until ReCalcVideoGridRatio runs and reads
        /// mRatioTemplate.
        /// </summary>
        private void SetLayoutRatio(float ratio)
        {
            mRatioTemplate = ratio;
        }
        /// <summary>
        /// content布局在会中，表示内容的个数与layout个数应该能够区分开来
        /// 修改content布局时候，需要清理掉一些画面
        /// </summary>
        private void ContentLayoutInfoAdjust()
        {
            // With no content in either direction, the receive mode is reset to
            // MULTI_PIC_CONTENT_HIGH_PRIORITY and no cells are cleared.
            if (!mIsContentSendLayout && !mIsContentRecv)
            {
                DataManager.GetInstance().ContentRecvLayoutMode = UILayoutContentRecvMode.MULTI_PIC_CONTENT_HIGH_PRIORITY;
                return;
            }
            // layoutNum is the first element index that gets cleared below: 4 when sending
            // content, otherwise chosen by the receive mode.
            int layoutNum = 0;
            if (mIsContentSendLayout)
            {
                layoutNum = 4;
            }
            else
            {
                UILayoutContentRecvMode contentLayoutMode = DataManager.GetInstance().ContentRecvLayoutMode;
                switch (contentLayoutMode)
                {
                    case UILayoutContentRecvMode.MULTI_PIC_CONTENT_HIGH_PRIORITY:
                    case UILayoutContentRecvMode.MULTI_PIC_ACTIVE_HIGH_PRIORITY:
                        {
                            layoutNum = 7;
                            // Moves the first active speaker found at index 2 or later into index
                            // 1 by swapping. It is then drawn into area 2, which GetLayoutElemsPos
                            // makes the large area under MULTI_PIC_ACTIVE_HIGH_PRIORITY for three
                            // or more participants. For example, [A, B, C*, D] becomes [A, C*, B,
                            // D], while a speaker already at 0 or 1 stays put. layoutInfos is read
                            // without a null check, so mStreamInfo and its layoutInfos must be set
                            // here.
                            for (int i = 0; i < mStreamInfo.layoutInfos.Length; i++)
                            {
                                if (mStreamInfo.layoutInfos[i].isActiveSpeaker
                                    && i > 1)
                                {
                                    SDKLayoutInfoManaged temp = mStreamInfo.layoutInfos[i];
                                    mStreamInfo.layoutInfos[i] = mStreamInfo.layoutInfos[1];
                                    mStreamInfo.layoutInfos[1] = temp;
                                    break;
                                }
                            }
                        }
                        break;
                    case UILayoutContentRecvMode.TWO_PIC_PIP:
                        layoutNum = 2;
                        break;
                    case UILayoutContentRecvMode.CONTENT_ONLY:
                        layoutNum = 1;
                        break;
                    // Any other receive mode keeps two elements, the same as TWO_PIC_PIP.
                    default:
                        layoutNum = 2;
                        break;
                }
            }
            // Clears only when the layout number exceeds layoutNum by at least two, and
            // GetLayoutNumber is evaluated again on every pass. For example, layoutNum 2 with
            // GetLayoutNumber 5 gives 2 < 4, so cells 2, 3 and 4 are deleted and, being at or past
            // 2, their labels are reset too. With GetLayoutNumber 3 the test 2 < 2 fails, and
            // nothing is cleared, not even the camera cell.
            if (layoutNum < (GetLayoutNumber(mStreamInfo) - 1))
            {
                for (int i = layoutNum; i < GetLayoutNumber(mStreamInfo); i++)
                {
                    ClearRemoteElem(i, layoutNum);
                }
                // The local camera cell is removed together with the surplus remote cells.
                string cameraCellName = "cameraCellName";
                DeleteLayoutImageItem(cameraCellName);
            }
        }
        /// <summary>
        /// The cell image "videoCell"+i is always deleted, but its display-name and mute labels are
        /// reset only when i is at or past newVideListLength, so an index that stays in use keeps
        /// its labels. For example, ClearRemoteElem(3, 5) deletes videoCell3 only, while
        /// ClearRemoteElem(5, 5) also resets VideoLabDisplayName5 and VideoLabAudioMute5.
        /// </summary>
        private void ClearRemoteElem(int i, int newVideListLength)
        {
            string cellName = "videoCell" + i;
            DeleteLayoutImageItem(cellName);

            if (!(i < newVideListLength))
            {
                string resetDisplayNameItem = "VideoLabDisplayName" + i;
                ResetVideoLabItem(resetDisplayNameItem);

                string resetDisplayMuteItem = "VideoLabAudioMute" + i;
                ResetVideoLabItem(resetDisplayMuteItem);
            }
        }
        private void ClearLayout()
        {
            // The label cut-off is chosen in steps: first the area count, then layoutInfos length
            // when present, then mMaxELemNum overrides it with 0 when zero and 1 when positive.
            // Only a negative mMaxELemNum keeps the earlier value.
            int layoutNumber = mlayoutAreaList.Count;
            if (mStreamInfo != null && mStreamInfo.layoutInfos != null)
            {
                layoutNumber = mStreamInfo.layoutInfos.Length;
            }
            if (mMaxELemNum == 0)
            {
                layoutNumber = 0;
            }
            else if (mMaxELemNum > 0)
            {
                layoutNumber = 1;
            }
            // clear element border
            for (int i = 0; i < mlayoutAreaList.Count; i++)
            {
                // Every area index is cleared, whatever the stream count. For example, 5 areas and
                // mMaxELemNum 3 give a cut-off of 1, so all five cells are deleted and labels are
                // reset for indices 1 to 4, while index 0 keeps its labels.
                ClearRemoteElem(i, layoutNumber);
            }
            // clear local video layout
            string cameraCellName = "cameraCellName";
            // The local camera cell and its mute label are cleared as well; they use fixed names
            // separate from the indexed remote names.
            DeleteLayoutImageItem(cameraCellName);
            string labLocalAudioMute = "LocalCameraVideoLabAudioMute";
            ResetVideoLabItem(labLocalAudioMute);
        }
        /// <summary>
        /// A label name absent from mVideoLabList is silently ignored. A found label is moved with
        /// all-zero position arguments, centred alignment, null and false rather than removed, so
        /// it stays in the dictionary for reuse.
        /// </summary>
        private void ResetVideoLabItem(string labName)
        {
            VideoLabel displayVideoLab = null;
            mVideoLabList.TryGetValue(labName, out displayVideoLab);
            if (displayVideoLab != null)
            {
                displayVideoLab.SetPosition(0, 0, 0, 0, HorizontalAlignment.Center, VerticalAlignment.Center, null, false);
            }
        }
        #endregion

        #region 获取布局方式
        private List<LayoutElemArea> GetLayoutElemsPos()
        {
            // Returns the existing list unchanged when the stored mLayoutMode equals the key for
            // the current state. GetLayoutMode also clears and resets mAiMode, so that side effect
            // happens even when nothing is rebuilt.
            if (mLayoutMode == GetLayoutMode(mLayoutNumber))
            {
                return mlayoutAreaList;
            }

            // The list is rebuilt in place, so any holder of the returned reference sees the new
            // areas. Every area built here fits within 24 units on both axes, with (0, 0, 24, 24)
            // covering the whole grid.
            mlayoutAreaList.Clear();
            // Every rebuild first passes this default ratio, and cases that need another aspect
            // then call UpdateVideoGridLayout with their own value.
            UpdateVideoGridLayout(1.7777778f);
            // Content sending is checked before content receiving, and both before gallery or
            // speaker view. GetLayoutMode uses the same order, so the key and the list describe
            // the same state.
            if (mIsContentSendLayout)
            {
                // Two participants stack two 12-unit areas in the middle of the grid; three put
                // area 0 on one side and areas 1 and 2 stacked on the other.
                // DrawRemoteVideoLayoutElem caps sending at index 2, so the four areas of the
                // default case serve at most three remote cells. No mBCameraMax swap is applied
                // while sending.
                switch (mLayoutNumber)
                {
                    case 1:
                        {
                            LayoutElemArea item1 = new LayoutElemArea(0, 0, 24, 24);
                            mlayoutAreaList.Add(item1);
                            break;
                        }
                    case 2:
                        {
                            LayoutElemArea item1 = new LayoutElemArea(6, 0, 12, 12);
                            mlayoutAreaList.Add(item1);
                            LayoutElemArea item2 = new LayoutElemArea(6, 12, 12, 12);
                            mlayoutAreaList.Add(item2);
                        }
                        break;
                    case 3:
                        {
                            LayoutElemArea item1 = new LayoutElemArea(0, 6, 12, 12);
                            mlayoutAreaList.Add(item1);
                            LayoutElemArea item2 = new LayoutElemArea(12, 0, 12, 12);
                            mlayoutAreaList.Add(item2);
                            LayoutElemArea item3 = new LayoutElemArea(12, 12, 12, 12);
                            mlayoutAreaList.Add(item3);
                        }
                        break;
                    default:
                        // Any other count, including zero or negative, is logged and gets the
                        // four-quadrant arrangement.
                        log.Info("layout element number is " + mLayoutNumber);
                        {
                            LayoutElemArea item1 = new LayoutElemArea(0, 0, 12, 12);
                            mlayoutAreaList.Add(item1);
                            LayoutElemArea item2 = new LayoutElemArea(0, 12, 12, 12);
                            mlayoutAreaList.Add(item2);
                            LayoutElemArea item3 = new LayoutElemArea(12, 0, 12, 12);
                            mlayoutAreaList.Add(item3);
                            LayoutElemArea item4 = new LayoutElemArea(12, 12, 12, 12);
                            mlayoutAreaList.Add(item4);
                        }
                        break;
                }
            }
            else if (mIsContentRecv)
            {
                UILayoutContentRecvMode contentLayoutMode = DataManager.GetInstance().ContentRecvLayoutMode;
                switch (contentLayoutMode)
                {
                    case UILayoutContentRecvMode.MULTI_PIC_CONTENT_HIGH_PRIORITY:
                    case UILayoutContentRecvMode.MULTI_PIC_ACTIVE_HIGH_PRIORITY:
                        // Both multi-picture modes use the same positions and differ only in which
                        // index holds the large area. CONTENT_HIGH_PRIORITY puts it at index 1,
                        // which element 0 uses. ACTIVE_HIGH_PRIORITY puts it at index 2, which
                        // element 1 uses and where ContentLayoutInfoAdjust moved the active
                        // speaker, except with two participants.
                        switch (mLayoutNumber)
                        {
                            case 1:
                                {
                                    LayoutElemArea item0 = new LayoutElemArea(0, 0, 24, 24);
                                    mlayoutAreaList.Add(item0);
                                }
                                break;
                            case 2:
                                // With two participants only two areas exist, so
                                // DrawRemoteVideoLayout draws element 0 alone.
                                UpdateVideoGridLayout(2.3703704f);
                                if (contentLayoutMode == UILayoutContentRecvMode.MULTI_PIC_CONTENT_HIGH_PRIORITY)
                                {
                                    LayoutElemArea item0 = new LayoutElemArea(0, 18, 8, 6);
                                    mlayoutAreaList.Add(item0);
                                    LayoutElemArea item1 = new LayoutElemArea(0, 0, 24, 18);
                                    mlayoutAreaList.Add(item1);
                                }
                                else
                                {
                                    // Here the large area goes to index 0, which the remote path
                                    // never draws, so element 0 gets the small area (0, 18, 8, 6).
                                    LayoutElemArea item1 = new LayoutElemArea(0, 0, 24, 18);
                                    mlayoutAreaList.Add(item1);
                                    LayoutElemArea item0 = new LayoutElemArea(0, 18, 8, 6);
                                    mlayoutAreaList.Add(item0);
                                }
                                break;
                            case 3:
                            case 4:
                                UpdateVideoGridLayout(2.3703704f);
                                {
                                    LayoutElemArea item0 = new LayoutElemArea(0, 18, 8, 6);
                                    mlayoutAreaList.Add(item0);
                                }
                                if (contentLayoutMode == UILayoutContentRecvMode.MULTI_PIC_CONTENT_HIGH_PRIORITY)
                                {
                                    LayoutElemArea item1 = new LayoutElemArea(0, 0, 24, 18);
                                    mlayoutAreaList.Add(item1);
                                    LayoutElemArea item2 = new LayoutElemArea(8, 18, 8, 6);
                                    mlayoutAreaList.Add(item2);
                                }
                                else
                                {
                                    LayoutElemArea item2 = new LayoutElemArea(8, 18, 8, 6);
                                    mlayoutAreaList.Add(item2);
                                    LayoutElemArea item1 = new LayoutElemArea(0, 0, 24, 18);
                                    mlayoutAreaList.Add(item1);
                                }
                                {
                                    LayoutElemArea item3 = new LayoutElemArea(16, 18, 8, 6);
                                    mlayoutAreaList.Add(item3);
                                }
                                // mBCameraMax swaps areas 0 and 1 after the list is built. For
                                // example, CONTENT_HIGH_PRIORITY with three participants goes from
                                // [small, large, small, small] to [large, small, small, small],
                                // leaving element 0 in the small area (0, 18, 8, 6).
                                if (mBCameraMax)
                                {
                                    LayoutElemArea tempItem = mlayoutAreaList[0];
                                    mlayoutAreaList[0] = mlayoutAreaList[1];
                                    mlayoutAreaList[1] = tempItem;
                                }
                                break;
                            // Case 5 starts its large area at 3 rather than 0 on the second
                            // coordinate. The default case instead fills the 18 to 24 range of
                            // that coordinate with three extra small areas.
                            case 5:
                                {
                                    LayoutElemArea item5 = new LayoutElemArea(18, 0, 6, 6);
                                    mlayoutAreaList.Add(item5);
                                }
                                if (contentLayoutMode == UILayoutContentRecvMode.MULTI_PIC_CONTENT_HIGH_PRIORITY)
                                {
                                    LayoutElemArea item0 = new LayoutElemArea(0, 3, 18, 18);
                                    mlayoutAreaList.Add(item0);
                                    LayoutElemArea item1 = new LayoutElemArea(18, 6, 6, 6);
                                    mlayoutAreaList.Add(item1);
                                }
                                else
                                {
                                    LayoutElemArea item1 = new LayoutElemArea(18, 6, 6, 6);
                                    mlayoutAreaList.Add(item1);
                                    LayoutElemArea item0 = new LayoutElemArea(0, 3, 18, 18);
                                    mlayoutAreaList.Add(item0);
                                }
                                {
                                    LayoutElemArea item2 = new LayoutElemArea(18, 12, 6, 6);
                                    mlayoutAreaList.Add(item2);
                                    LayoutElemArea item3 = new LayoutElemArea(18, 18, 6, 6);
                                    mlayoutAreaList.Add(item3);
                                }
                                if (mBCameraMax)
                                {
                                    LayoutElemArea tempItem = mlayoutAreaList[0];
                                    mlayoutAreaList[0] = mlayoutAreaList[1];
                                    mlayoutAreaList[1] = tempItem;
                                }
                                break;
                            default:
                                {
                                    // The eight areas of this case allow up to seven remote
                                    // elements. That matches the cut-off at index 7 for content
                                    // receiving in DrawRemoteVideoLayoutElem and the layoutNum of
                                    // 7 in ContentLayoutInfoAdjust.
                                    LayoutElemArea item5 = new LayoutElemArea(18, 0, 6, 6);
                                    mlayoutAreaList.Add(item5);
                                }
                                if (contentLayoutMode == UILayoutContentRecvMode.MULTI_PIC_CONTENT_HIGH_PRIORITY)
                                {
                                    LayoutElemArea item0 = new LayoutElemArea(0, 0, 18, 18);
                                    mlayoutAreaList.Add(item0);
                                    LayoutElemArea item1 = new LayoutElemArea(18, 6, 6, 6);
                                    mlayoutAreaList.Add(item1);
                                }
                                else
                                {
                                    LayoutElemArea item1 = new LayoutElemArea(18, 6, 6, 6);
                                    mlayoutAreaList.Add(item1);
                                    LayoutElemArea item0 = new LayoutElemArea(0, 0, 18, 18);
                                    mlayoutAreaList.Add(item0);
                                }
                                {
                                    LayoutElemArea item2 = new LayoutElemArea(18, 12, 6, 6);
                                    mlayoutAreaList.Add(item2);
                                    LayoutElemArea item3 = new LayoutElemArea(18, 18, 6, 6);
                                    mlayoutAreaList.Add(item3);
                                    LayoutElemArea item4 = new LayoutElemArea(12, 18, 6, 6);
                                    mlayoutAreaList.Add(item4);
                                    LayoutElemArea item6 = new LayoutElemArea(6, 18, 6, 6);
                                    mlayoutAreaList.Add(item6);
                                    LayoutElemArea item7 = new LayoutElemArea(0, 18, 6, 6);
                                    mlayoutAreaList.Add(item7);
                                }
                                if (mBCameraMax)
                                {
                                    LayoutElemArea tempItem = mlayoutAreaList[0];
                                    mlayoutAreaList[0] = mlayoutAreaList[1];
                                    mlayoutAreaList[1] = tempItem;
                                }
                                break;
                        }
                        break;
                    case UILayoutContentRecvMode.TWO_PIC_PIP:
                        // Area 0 is a 3-unit area for any count but 2. For exactly 2 it is (18, 0,
                        // 6, 6), the same area the default case below gives to element 1.
                        if (mLayoutNumber != 2)
                        {
                            LayoutElemArea cameraPosItem1 = new LayoutElemArea(0, 0, 3, 3);
                            mlayoutAreaList.Add(cameraPosItem1);
                        }
                        else
                        {
                            LayoutElemArea pipItem = new LayoutElemArea(18, 0, 6, 6);
                            mlayoutAreaList.Add(pipItem);
                        }
                        // Element 0 always gets the whole grid. From two participants on, element
                        // 1 also gets (18, 0, 6, 6), so the list has three areas and at most two
                        // remote elements are drawn.
                        switch (mLayoutNumber)
                        {
                            case 1:
                                {
                                    LayoutElemArea item0 = new LayoutElemArea(0, 0, 24, 24);
                                    mlayoutAreaList.Add(item0);
                                }
                                break;
                            default:
                                {
                                    LayoutElemArea item0 = new LayoutElemArea(0, 0, 24, 24);
                                    mlayoutAreaList.Add(item0);
                                    LayoutElemArea item1 = new LayoutElemArea(18, 0, 6, 6);
                                    mlayoutAreaList.Add(item1);
                                }
                                break;
                        }
                        break;
                    case UILayoutContentRecvMode.CONTENT_ONLY:
                        {
                            // Content only always yields two areas, so at most element 0 is drawn,
                            // the same limit DrawRemoteVideoLayoutElem enforces for CONTENT_ONLY.
                            LayoutElemArea cameraPosItem1 = new LayoutElemArea(0, 0, 3, 3);
                            mlayoutAreaList.Add(cameraPosItem1);
                            LayoutElemArea item0 = new LayoutElemArea(0, 0, 24, 24);
                            mlayoutAreaList.Add(item0);
                        }
                        break;
                    default:
                        // With exactly two participants no small area is added, so the two half
                        // areas take indices 0 and 1 and element 0 alone gets (0, 0, 24, 12). With
                        // three or more the small area comes first, and elements 0 and 1 get (0,
                        // 0, 24, 12) and (0, 12, 24, 12).
                        if (mLayoutNumber != 2)
                        {
                            LayoutElemArea cameraPosItem1 = new LayoutElemArea(0, 0, 3, 3);
                            mlayoutAreaList.Add(cameraPosItem1);
                        }
                        switch (mLayoutNumber)
                        {
                            case 1:
                                {
                                    LayoutElemArea item0 = new LayoutElemArea(0, 0, 24, 24);
                                    mlayoutAreaList.Add(item0);
                                }
                                break;
                            default:
                                UpdateVideoGridLayout(3.5555556f);
                                if (mLayoutNumber == 2)
                                {
                                    LayoutElemArea item0 = new LayoutElemArea(0, 12, 24, 12);
                                    mlayoutAreaList.Add(item0);
                                    LayoutElemArea item1 = new LayoutElemArea(0, 0, 24, 12);
                                    mlayoutAreaList.Add(item1);
                                }
                                else
                                {
                                    LayoutElemArea item1 = new LayoutElemArea(0, 0, 24, 12);
                                    mlayoutAreaList.Add(item1);
                                    LayoutElemArea item0 = new LayoutElemArea(0, 12, 24, 12);
                                    mlayoutAreaList.Add(item0);
                                }
                                break;
                        }
                        break;
                }
            }
            else
            {
                // Gallery view never applies the mBCameraMax swap, unlike speaker view.
                if (DataManager.GetInstance().IsLayoutIsGalleryMode)
                {
                    switch (mLayoutNumber)
                    {
                        case 1:
                            {
                                LayoutElemArea item0 = new LayoutElemArea(0, 0, 24, 24);
                                mlayoutAreaList.Add(item0);
                            }
                            break;
                        case 2:
                            // Two participants give two areas, so only element 0 is drawn, into
                            // (0, 12, 24, 12).
                            UpdateVideoGridLayout(3.5555556f);
                            {
                                LayoutElemArea item0 = new LayoutElemArea(0, 0, 24, 12);
                                mlayoutAreaList.Add(item0);
                                LayoutElemArea item1 = new LayoutElemArea(0, 12, 24, 12);
                                mlayoutAreaList.Add(item1);
                            }
                            break;
                        case 3:
                            {
                                // Three participants: element 0 is drawn into (0, 6, 12, 12) and
                                // element 1 into (12, 12, 12, 12), while area 0 is left to the
                                // non-remote path.
                                LayoutElemArea item0 = new LayoutElemArea(12, 0, 12, 12);
                                mlayoutAreaList.Add(item0);
                                LayoutElemArea item1 = new LayoutElemArea(0, 6, 12, 12);
                                mlayoutAreaList.Add(item1);
                                LayoutElemArea item2 = new LayoutElemArea(12, 12, 12, 12);
                                mlayoutAreaList.Add(item2);
                            }
                            break;
                        case 4:
                            {
                                LayoutElemArea item0 = new LayoutElemArea(12, 0, 12, 12);
                                mlayoutAreaList.Add(item0);
                                LayoutElemArea item1 = new LayoutElemArea(0, 0, 12, 12);
                                mlayoutAreaList.Add(item1);
                                LayoutElemArea item2 = new LayoutElemArea(0, 12, 12, 12);
                                mlayoutAreaList.Add(item2);
                                LayoutElemArea item3 = new LayoutElemArea(12, 12, 12, 12);
                                mlayoutAreaList.Add(item3);
                            }
                            break;
                        case 5:
                        case 6:
                            // Five and six share six 12-by-8 areas, which allows up to five remote
                            // elements, together with the ratio passed here.
                            UpdateVideoGridLayout(2.6666667f);
                            {
                                LayoutElemArea item0 = new LayoutElemArea(12, 0, 12, 8);
                                mlayoutAreaList.Add(item0);
                                LayoutElemArea item1 = new LayoutElemArea(0, 0, 12, 8);
                                mlayoutAreaList.Add(item1);
                                LayoutElemArea item2 = new LayoutElemArea(0, 8, 12, 8);
                                mlayoutAreaList.Add(item2);
                                LayoutElemArea item3 = new LayoutElemArea(0, 16, 12, 8);
                                mlayoutAreaList.Add(item3);
                                LayoutElemArea item4 = new LayoutElemArea(12, 8, 12, 8);
                                mlayoutAreaList.Add(item4);
                                LayoutElemArea item5 = new LayoutElemArea(12, 16, 12, 8);
                                mlayoutAreaList.Add(item5);
                            }
                            break;
                        case 7:
                        case 8:
                        default:
                            {
                                // Seven and above share nine 8-unit areas, leaving room for eight
                                // remote elements, which matches the cut-off below index 8 in
                                // DrawRemoteVideoLayoutElem.
                                LayoutElemArea item0 = new LayoutElemArea(16, 0, 8, 8);
                                mlayoutAreaList.Add(item0);
                                LayoutElemArea item1 = new LayoutElemArea(0, 0, 8, 8);
                                mlayoutAreaList.Add(item1);
                                LayoutElemArea item2 = new LayoutElemArea(0, 8, 8, 8);
                                mlayoutAreaList.Add(item2);
                                LayoutElemArea item3 = new LayoutElemArea(0, 16, 8, 8);
                                mlayoutAreaList.Add(item3);
                                LayoutElemArea item4 = new LayoutElemArea(8, 0, 8, 8);
                                mlayoutAreaList.Add(item4);
                                LayoutElemArea item5 = new LayoutElemArea(8, 8, 8, 8);
                                mlayoutAreaList.Add(item5);
                                LayoutElemArea item6 = new LayoutElemArea(8, 16, 8, 8);
                                mlayoutAreaList.Add(item6);
                                LayoutElemArea item7 = new LayoutElemArea(16, 8, 8, 8);
                                mlayoutAreaList.Add(item7);
                                LayoutElemArea item8 = new LayoutElemArea(16, 16, 8, 8);
                                mlayoutAreaList.Add(item8);
                            }
                            break;
                    }
                }
                else
                {
                    // Speaker view: every case except the largest lists a small area first and the
                    // large area second, so element 0 gets the large area unless mBCameraMax swaps
                    // them.
                    switch (mLayoutNumber)
                    {
                        case 1:
                            {
                                LayoutElemArea item0 = new LayoutElemArea(0, 0, 24, 24);
                                mlayoutAreaList.Add(item0);
                            }
                            break;
                        case 2:
                        case 3:
                        case 4:
                            UpdateVideoGridLayout(2.3703704f);
                            {
                                LayoutElemArea item0 = new LayoutElemArea(0, 18, 8, 6);
                                mlayoutAreaList.Add(item0);
                                LayoutElemArea item1 = new LayoutElemArea(0, 0, 24, 18);
                                mlayoutAreaList.Add(item1);
                                LayoutElemArea item2 = new LayoutElemArea(8, 18, 8, 6);
                                mlayoutAreaList.Add(item2);
                                LayoutElemArea item3 = new LayoutElemArea(16, 18, 8, 6);
                                mlayoutAreaList.Add(item3);
                                if (mBCameraMax)
                                {
                                    LayoutElemArea tempItem = mlayoutAreaList[0];
                                    mlayoutAreaList[0] = mlayoutAreaList[1];
                                    mlayoutAreaList[1] = tempItem;
                                }
                            }
                            break;
                        case 5:
                            {
                                LayoutElemArea item0 = new LayoutElemArea(18, 0, 6, 6);
                                mlayoutAreaList.Add(item0);
                                LayoutElemArea item1 = new LayoutElemArea(0, 3, 18, 18);
                                mlayoutAreaList.Add(item1);
                                LayoutElemArea item2 = new LayoutElemArea(18, 6, 6, 6);
                                mlayoutAreaList.Add(item2);
                                LayoutElemArea item3 = new LayoutElemArea(18, 12, 6, 6);
                                mlayoutAreaList.Add(item3);
                                LayoutElemArea item4 = new LayoutElemArea(18, 18, 6, 6);
                                mlayoutAreaList.Add(item4);
                                if (mBCameraMax)
                                {
                                    LayoutElemArea tempItem = mlayoutAreaList[0];
                                    mlayoutAreaList[0] = mlayoutAreaList[1];
                                    mlayoutAreaList[1] = tempItem;
                                }
                            }
                            break;
                        case 6:
                        case 7:
                        case 8:
                            {
                                LayoutElemArea item0 = new LayoutElemArea(18, 0, 6, 6);
                                mlayoutAreaList.Add(item0);
                                LayoutElemArea item1 = new LayoutElemArea(0, 0, 18, 18);
                                mlayoutAreaList.Add(item1);
                                LayoutElemArea item2 = new LayoutElemArea(18, 6, 6, 6);
                                mlayoutAreaList.Add(item2);
                                LayoutElemArea item3 = new LayoutElemArea(18, 12, 6, 6);
                                mlayoutAreaList.Add(item3);
                                LayoutElemArea item4 = new LayoutElemArea(18, 18, 6, 6);
                                mlayoutAreaList.Add(item4);
                                LayoutElemArea item5 = new LayoutElemArea(12, 18, 6, 6);
                                mlayoutAreaList.Add(item5);
                                LayoutElemArea item6 = new LayoutElemArea(6, 18, 6, 6);
                                mlayoutAreaList.Add(item6);
                                LayoutElemArea item7 = new LayoutElemArea(0, 18, 6, 6);
                                mlayoutAreaList.Add(item7);
                                if (mBCameraMax)
                                {
                                    LayoutElemArea tempItem = mlayoutAreaList[0];
                                    mlayoutAreaList[0] = mlayoutAreaList[1];
                                    mlayoutAreaList[1] = tempItem;
                                }
                            }
                            break;
                        default:
                            {
                                // Nine or more participants fall back to the nine-area grid, with
                                // the same positions as gallery view and no swap.
                                LayoutElemArea item1 = new LayoutElemArea(16, 0, 8, 8);
                                mlayoutAreaList.Add(item1);
                                LayoutElemArea item2 = new LayoutElemArea(0, 0, 8, 8);
                                mlayoutAreaList.Add(item2);
                                LayoutElemArea item3 = new LayoutElemArea(0, 8, 8, 8);
                                mlayoutAreaList.Add(item3);
                                LayoutElemArea item4 = new LayoutElemArea(0, 16, 8, 8);
                                mlayoutAreaList.Add(item4);
                                LayoutElemArea item5 = new LayoutElemArea(8, 0, 8, 8);
                                mlayoutAreaList.Add(item5);
                                LayoutElemArea item6 = new LayoutElemArea(8, 8, 8, 8);
                                mlayoutAreaList.Add(item6);
                                LayoutElemArea item7 = new LayoutElemArea(8, 16, 8, 8);
                                mlayoutAreaList.Add(item7);
                                LayoutElemArea item8 = new LayoutElemArea(16, 8, 8, 8);
                                mlayoutAreaList.Add(item8);
                                LayoutElemArea item9 = new LayoutElemArea(16, 16, 8, 8);
                                mlayoutAreaList.Add(item9);
                            }
                            break;
                    }
                }
            }
            // Returns the shared field itself, so later rebuilds change what callers already hold.
            return mlayoutAreaList;
        }
        /// <summary>
        /// 创建标志位，表述布局类型
        /// </summary>
        /// <param name="layoutNumber"></param>
        /// <returns></returns>
        private string GetLayoutMode(int layoutNumber)
        {
            // Builds the cache key for GetLayoutElemsPos from the same checks in the same order.
            // Counts that share an area arrangement share a key, so any new arrangement needs a
            // distinct key here, or the earlier list is returned unchanged.
            string mode = string.Empty;
            // mAiMode is cleared on every call and set again only for gallery counts 1 to 4 and
            // for speaker view; every other state leaves it empty.
            mAiMode = "";
            if (mIsContentSendLayout)
            {
                mode = "ContentSend_";
                switch (layoutNumber)
                {
                    case 1:
                    case 2:
                    case 3:
                        mode += layoutNumber;
                        break;
                    default:
                        mode += "default";
                        break;
                }
            }
            else if (mIsContentRecv)
            {
                mode = "ContentRecv_";
                UILayoutContentRecvMode contentLayoutMode = DataManager.GetInstance().ContentRecvLayoutMode;
                switch (contentLayoutMode)
                {
                    case UILayoutContentRecvMode.MULTI_PIC_CONTENT_HIGH_PRIORITY:
                    case UILayoutContentRecvMode.MULTI_PIC_ACTIVE_HIGH_PRIORITY:
                        {
                            // With this prefix, the keys for multi-picture content receiving share
                            // the speaker-view prefix, and the receive mode is appended so each
                            // priority gets its own key.
                            mode = "LecturerMode_"; // 必须是LecturerMode_,“videoCell”这个强绑定的公共函数了
                            switch (layoutNumber)
                            {
                                case 1:
                                    mode += layoutNumber;
                                    break;
                                case 2:
                                    mode += layoutNumber;
                                    break;
                                case 3:
                                case 4:
                                    mode += "2_3_4";
                                    break;
                                case 5:
                                    mode += layoutNumber;
                                    break;
                                case 6:
                                case 7:
                                case 8:
                                    mode += "6_7_8";
                                    break;
                                default:
                                    mode += "default";
                                    break;
                            }
                            mode += "_" + contentLayoutMode;
                        }
                        break;
                    case UILayoutContentRecvMode.TWO_PIC_PIP:
                        // Count 1 keeps its own key, and every larger count maps to the default
                        // suffix.
                        mode += "TWO_PIC_PIP_";
                        switch (layoutNumber)
                        {
                            case 1:
                                mode += layoutNumber;
                                break;
                            default:
                                mode += "default";
                                break;
                        }
                        break;
                    case UILayoutContentRecvMode.CONTENT_ONLY:
                        // Content only ignores the count entirely, in line with the single
                        // arrangement built for it.
                        mode += "CONTENT_ONLY";
                        break;
                    default:
                        switch (layoutNumber)
                        {
                            case 1:
                                mode += layoutNumber;
                                break;
                            default:
                                mode += "default";
                                break;
                        }
                        break;
                }
            }
            else
            {
                // Gallery counts 1 to 4 each get their own key, 5 and 6 share one, and the rest
                // share the default; these groups mirror the cases in GetLayoutElemsPos.
                if (DataManager.GetInstance().IsLayoutIsGalleryMode)
                {
                    mode = "GalleryMode_";
                    switch (layoutNumber)
                    {
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                            {
                                mode += layoutNumber;
                                mAiMode = "gallary";
                                break;
                            }
                        case 5:
                        case 6:
                            {
                                mode += "5_6";
                                break;
                            }
                        case 7:
                        case 8:
                        default:
                            {
                                mode += "default";
                            }
                            break;
                    }
                }
                else
                {
                    mode = "LecturerMode_";
                    mAiMode = "lecture";
                    switch (layoutNumber)
                    {
                        case 1:
                            mode += layoutNumber;
                            break;
                        case 2:
                        case 3:
                        case 4:
                            mode += "2_3_4";
                            break;
                        case 5:
                            mode += "5";
                            break;
                        case 6:
                        case 7:
                        case 8:
                            mode += "6_7_8";
                            break;
                        default:
                            mode += "default";
                            break;

                    }
                }
            }

            return mode;
        }
        #endregion
        #region 获取布局画面
        /// <summary>
        /// 创建布局中的video
        /// </summary>
        private void DrawRemoteVideoLayout()
        {
            // Nothing is drawn or cleared unless both the area list and the stream's layoutInfos
            // are non-empty. The early return leaves existing cells as they were.
            if (!(mlayoutAreaList.Count > 0 && mStreamInfo != null && mStreamInfo.layoutInfos != null
                  && mStreamInfo.layoutInfos.Length > 0))
            {
                log.Info("---layout---: DrawRemoteVideoLayout layoutAreaList or layoutStreamInfo.layoutInfos not allow ");
                return;
            }
            int i = 0;
            // Since element i uses area i+1, the loop stops at the second-to-last area and at
            // mLayoutNumber minus one elements, and draws only elements whose mBUpdateList[i + 1]
            // flag is set. For example, 4 areas and mLayoutNumber 3 draw elements 0 and 1 and
            // leave i at 2. The loop does not check layoutInfos.Length, so the stream must hold at
            // least as many entries as elements drawn.
            for (; i <= mlayoutAreaList.Count - 2 && i <= mLayoutNumber - 2; i++)
            {
                if (mBUpdateList[i + 1])
                    DrawRemoteVideoLayoutElem(i);
            }
            // Stream entries past the drawn range have their cells deleted. Each such index is
            // below layoutInfos.Length, so ClearRemoteElem keeps their name and mute labels.
            // Continuing the example with 5 entries, cells 2 to 4 are deleted.
            if (i < mStreamInfo.layoutInfos.Length)
            {
                for (; i < mStreamInfo.layoutInfos.Length; i++)
                {
                    ClearRemoteElem(i, mStreamInfo.layoutInfos.Length);
                }
            }
        }
        private void DrawRemoteVideoLayoutElem(int i)
        {
            // Index limits are below 3 while sending content, below 7 while receiving, below 1 for
            // CONTENT_ONLY, and below 8 otherwise. Each equals the largest area list
            // GetLayoutElemsPos builds for that state, minus area 0.
            if ((mIsContentSendLayout && i >= 3) || i >= 8)
            {
                log.Info("---layout---: DrawRemoteVideoLayoutElem out of range i: " + i);
                return;
            }
            log.Info("-------layout------: drawremotelayout[" + i + "]");
            if (mIsContentRecv)
            {
                if (i >= 7)
                {
                    log.Info("---layout---: content recv DrawRemoteVideoLayoutElem out of range i: " + i);
                    return;
                }

                if (DataManager.GetInstance().ContentRecvLayoutMode == UILayoutContentRecvMode.CONTENT_ONLY
                    && i >= 1)
                {
                    log.Info("---layout---: content recv DrawRemoteVideoLayoutElem out of range i: " + i);
                    return;
                }
            }

            string base64RemoteName = string.Empty;
            // remoteName is Base64 text decoded as UTF-8. Text that is not valid Base64 makes
            // Convert.FromBase64String throw a FormatException, which is outside the try block
            // below and reaches the caller.
            if (mStreamInfo.layoutInfos != null && mStreamInfo.layoutInfos.Length != 0 && mStreamInfo.layoutInfos[i].remoteName != null && mStreamInfo.layoutInfos[i].remoteName.Length > 0)
            {
                byte[] name = Convert.FromBase64String(mStreamInfo.layoutInfos[i].remoteName);
                UTF8Encoding utf8 = new UTF8Encoding(false);
                base64RemoteName = utf8.GetString(name);
            }

            string cellname = "videoCell" + i;
            // An existing cell with this name is reused and a new one is created only when none is
            // found. bAddHandle records this, so the name and mouse handler are set once per cell.
            LayoutCell RemoteBdVideoCell = GetBorderFromList(cellname);
            bool bAddHandle = false;
            if (RemoteBdVideoCell == null)
            {
                bAddHandle = true;

                RemoteBdVideoCell = new LayoutCell();
            }
            // The flag is assigned on the OLayoutCell type rather than on this cell, and is
            // reassigned for every element drawn. It reduces to false only in speaker view with no
            // content, and true otherwise.
            UICommons.OLayoutCell.DrawActiveSpeakerBorder = mIsContentRecv || mIsContentSendLayout || !mIsContentRecv && !mIsContentSendLayout && DataManager.GetInstance().IsLayoutIsGalleryMode;
            if(mStreamInfo.layoutInfos == null || mStreamInfo.layoutInfos.Length == 0)
                      {
                          return;
                      }
            // Every draw, for a new or reused cell, hands the cell this element's current layout
            // info before the content check reads the same entry.
            RemoteBdVideoCell.UpdateVideoLayoutInfo(mStreamInfo.layoutInfos[i]);
            if (mStreamInfo.layoutInfos[i].layoutVideoState == LayoutVideoStateManaged.LAYOUT_VIDEO_STATE_ACTIVE)   //显示内容
            {
                // For an active content stream the cell becomes mContentRecvViewBorder. Each
                // handler is removed before it is added, so repeated draws leave one subscription
                // on the cell and one on the window, and OnContentRecvViewChanged then runs with
                // the new border.
                if (mStreamInfo.layoutInfos[i].isContent)
                {
                    mContentRecvViewBorder = RemoteBdVideoCell;
                    RemoteBdVideoCell.SizeChanged -= new SizeChangedEventHandler(ContentBdVideoCell_SizeChanged);
                    RemoteBdVideoCell.SizeChanged += new SizeChangedEventHandler(ContentBdVideoCell_SizeChanged);
                    srcWin.LocationChanged -= new EventHandler(CallSessionWindow_LocationChanged);
                    srcWin.LocationChanged += new EventHandler(CallSessionWindow_LocationChanged);
                    OnContentRecvViewChanged();
                }
            }
            try
            {
                if (bAddHandle)
                {
                    RemoteBdVideoCell.Name = "borderIndex" + (i + 1);
                    // handledEventsToo is true, so LayoutBorderMouseUp is called on MouseDown even
                    // after a child element has marked the event handled.
                    RemoteBdVideoCell.AddHandler(Border.MouseDownEvent, new MouseButtonEventHandler(LayoutBorderMouseUp), true);
                }

                // The cell is placed into area i+1. An index past the end of mlayoutAreaList, or
                // any other exception from the update, is logged and swallowed, so one failing
                // element does not stop the drawing loop.
                this.UpdateLayoutImageItem(RemoteBdVideoCell, cellname, mlayoutAreaList[i + 1]);
            }
            catch (Exception e)
            {
                log.Info("---layout---: i: " + i + ", e: " + e);
            }
        }

        #endregion
        #endregion
    }
}
