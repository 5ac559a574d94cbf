/*
 * Turns each roster update from the conference into a list of video streams to request. It hands
 * that list to the Galvelio service as a custom layout only when it differs from the last one.
 * OnRosterChanged stores the roster and rebuilds an ordered member list: chairman-venue devices,
 * unmuted, queued, then the rest. It then calls UpdateRequiredStream, which picks pids,
 * resolutions, priorities and qualities from the forced id, parallel session, local sharing,
 * received content mode or gallery mode. Extra streams are filled from the front of the ordered
 * member list, so that ordering decides who gets video, and the last request is kept for
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VellaLix.Service;
using FenmeVex.ViewModel;
using System.Windows.Controls;
using System.Timers;

namespace FenmeVex.View.Utils
{
    /// <summary>
    /// Instances keep the last roster, the ordered member list and the last requested stream list
    /// between calls; each roster update replaces the first two and may replace the third.
    /// </summary>
    public class CustomLayoutMgr
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(CustomLayoutMgr).Name);

        /// <summary>
        /// Size of the leading window of the ordered member list in which an unmuted active speaker
        /// is left in place in gallery mode; outside it the speaker is moved to the front.
        /// </summary>
        private static int MAX_REMOTE_NUMBER = 8;
        /// <summary>
        /// Height used for most full-size video requests; with the default 720,
        /// CreateHighLevelLayoutElement requests 1280x720, while a value outside 180, 360, 720 and
        /// 1080, such as 540, falls back to 1080x720.
        /// </summary>
        public static int maxRecvReslution { get; set; } = 720;

        /// <summary>
        /// Latest roster passed to OnRosterChanged, possibly null. Whenever mRosterElementList is
        /// non-null this is non-null too, because the list is set to null for a null or empty
        /// roster; later methods rely on that instead of checking this field.
        /// </summary>
        WinXYSDK.RosterInfoManaged mRosterInfo = null;
        int mPollingTimeCnt = 0;
        int mPollingCurIndex = 0;
        /// <summary>
        /// Number of streams in the last request passed to CheckIfNeedSendUpdateLayout2Sdk, less
        /// one while video content from a nonzero sender is received; for example 3 requested
        /// streams with such content gives 2.
        /// </summary>
        int mPrevRenderVideoStreamCount = 0;

        /// <summary>
        /// Roster members in request order: chairman-venue devices, then unmuted members, then
        /// muted members flagged isInRequired, then the other muted members; null when there is no
        /// roster or it has no entries.
        /// </summary>
        List<WinXYSDK.RosterElementManaged> mRosterElementList = null;
        /// <summary>
        /// Counts unmuted members appended to the unmuted group during the last rebuild; an active
        /// speaker inserted at the front of that group is not counted.
        /// </summary>
        private int mUnMuteCount = 0;

        /// <summary>
        /// Stream list most recently stored by CheckIfNeedSendUpdateLayout2Sdk and used to detect
        /// whether a new request differs; null until the first non-null request or after a null
        /// one.
        /// </summary>
        List<WinXYSDK.CustomLayoutElementManaged> mCurRequiredStreamList = null;

        public CustomLayoutMgr()
        {
        }

        public void OnRosterChanged(WinXYSDK.RosterInfoManaged rosterInfo)
        {
            // The roster is stored before the rebuild and the stream update because both read
            // mRosterInfo, and UpdateRequiredStream reads the list the rebuild produces, so these
            // three calls must stay in this order.
            mRosterInfo = rosterInfo;
            DumpRosterInfo();
            UpdateRosterElementList();
            UpdateRequiredStream();
        }

        /// <summary>
        /// Rebuilds mRosterElementList from the roster's element map by sorting members into four
        /// groups and concatenating them, then in gallery mode may move the active speaker to the
        /// front.
        /// </summary>
        private void UpdateRosterElementList()
        {
            // Reset on every rebuild so it reflects only the current roster; it also decides
            // whether the active speaker may be placed ahead of earlier unmuted members.
            mUnMuteCount = 0;
            if (mRosterInfo != null && mRosterInfo.elementsMap.Count > 0)
            {
                List<WinXYSDK.RosterElementManaged> unMuteMemberList = new List<WinXYSDK.RosterElementManaged>();
                List<WinXYSDK.RosterElementManaged> inQueueMemberList = new List<WinXYSDK.RosterElementManaged>();
                List<WinXYSDK.RosterElementManaged> mainVenueMemberList = new List<WinXYSDK.RosterElementManaged>();
                List<WinXYSDK.RosterElementManaged> usedMemberList = new List<WinXYSDK.RosterElementManaged>();

                foreach (KeyValuePair<uint, WinXYSDK.RosterElementManaged> pair in mRosterInfo.elementsMap)
                {
                    log.Info($"UpdateRosterElementList deviceId: {pair.Value.deviceId},deviceName: {pair.Value.deviceName},isInRequired: {pair.Value.isInRequired}, deviceType:{pair.Value.deviceType}");
                    // Chairman-venue devices are taken by device type before the mute check, so
                    // they lead the list whether muted or not.
                    if (pair.Value.deviceType == WinXYSDK.DevTypeManaged.CHAIRMANVENUEDEV)
                    {
                        mainVenueMemberList.Add(pair.Value);
                        continue;
                    }
                    if (!pair.Value.isAudioMute)
                    {
                        // An unmuted active speaker jumps to the front of the unmuted group only
                        // if another unmuted member was already seen. Example: map order A
                        // unmuted, B active speaker unmuted, C muted and isInRequired, D muted
                        // gives unmuted [B, A], mUnMuteCount 1 and the final list [B, A, C, D]. If
                        // B came first it would be appended and counted like anyone else.
                        if (pair.Value.pid == mRosterInfo.activeSpeakerPid && mUnMuteCount > 0)
                        {
                            unMuteMemberList.Insert(0, pair.Value);
                        }
                        else
                        {
                            unMuteMemberList.Add(pair.Value);
                            mUnMuteCount++;
                        }
                    }
                    else
                    {
                        // Muted members are split by isInRequired so queued members come before
                        // the remaining muted ones.
                        if (pair.Value.isInRequired)
                        {
                            inQueueMemberList.Add(pair.Value);
                        }
                        else
                        {
                            usedMemberList.Add(pair.Value);
                        }
                    }
                }

                // The existing list object is reused, so any reference to it taken earlier sees
                // the new contents.
                if (mRosterElementList == null)
                {
                    mRosterElementList = new List<WinXYSDK.RosterElementManaged>();
                }
                else
                {
                    mRosterElementList.Clear();
                }

                if (mainVenueMemberList.Count > 0)
                {
                    mRosterElementList.AddRange(mainVenueMemberList);
                }

                if (unMuteMemberList.Count > 0)
                {
                    mRosterElementList.AddRange(unMuteMemberList);
                }

                if (inQueueMemberList.Count > 0)
                {
                    mRosterElementList.AddRange(inQueueMemberList);
                }

                if (usedMemberList.Count > 0)
                {
                    mRosterElementList.AddRange(usedMemberList);
                }

                // The speaker promotion below applies only in gallery mode without received video
                // or picture content, without local sharing, and with a positive active speaker
                // pid.
                if (!mRosterInfo.recvingVideoContent && !mRosterInfo.recvingPictureContent &&
                    mRosterInfo.activeSpeakerPid > 0 &&
                    !DataManager.GetInstance().SharingLocalContent &&
                    DataManager.GetInstance().IsLayoutIsGalleryMode == true)
                {
                    bool bFound = false;
                    // The speaker counts as visible only if it sits among the first
                    // MAX_REMOTE_NUMBER entries and mUnMuteCount is above zero; with mUnMuteCount
                    // 0 the search never succeeds, so a speaker present in the list ends up first.
                    // Example: 10 members with a muted speaker at index 9 puts the speaker at
                    // index 0.
                    for (int i = 0; i < Math.Min(MAX_REMOTE_NUMBER, mRosterElementList.Count); i++)
                    {
                        if (mRosterElementList[i].pid == mRosterInfo.activeSpeakerPid && mUnMuteCount > 0)
                        {
                            bFound = true;
                            break;
                        }
                    }

                    if (!bFound)
                    {
                        foreach (WinXYSDK.RosterElementManaged element in mRosterElementList)
                        {
                            if (element.pid == mRosterInfo.activeSpeakerPid)
                            {
                                if (element != mRosterElementList.First())
                                {
                                    // Removing and inserting changes the collection being
                                    // enumerated, so the break right after is what stops the
                                    // foreach from advancing over a modified list, which would
                                    // throw.
                                    mRosterElementList.Remove(element);
                                    mRosterElementList.Insert(0, element);
                                }

                                break;
                            }
                        }
                    }
                }

            }
            else
            {
                // A null list, not an empty one, is what the stream methods test before building
                // any request.
                mRosterElementList = null;
            }
        }

        /// <summary>
        /// Builds one line per roster element for the debug log; it reads mRosterInfo directly and
        /// is called only after DumpRosterInfo has checked it for null.
        /// </summary>
        string DumpRosterElementInfo()
        {
            string info = string.Empty;
            foreach (KeyValuePair<uint, WinXYSDK.RosterElementManaged> pair in mRosterInfo.elementsMap)
            {
                info += $"\r\n pid: { pair.Value.pid }, deviceName: { pair.Value.deviceName }, deviceId: { pair.Value.deviceId }, isInRequired: { pair.Value.isInRequired.ToString() }";

            }

            return info;
        }
        /// <summary>
        /// Writes the whole roster, including every element, to the debug log on each roster
        /// change.
        /// </summary>
        void DumpRosterInfo()
        {
            string info = string.Empty;
            if (mRosterInfo != null)
            {
                info += $"Roster : activeSpeakerPid: {mRosterInfo.activeSpeakerPid}, callMode: {mRosterInfo.callMode.ToString()}, contentSenderPid: {mRosterInfo.contentSenderPid}, recvingPictureContent: {mRosterInfo.recvingPictureContent.ToString()}, recvingVideoContent: {mRosterInfo.recvingVideoContent.ToString()}, hasOtherParticipants: {mRosterInfo.hasOtherParticipants.ToString()}, elementsMap: {DumpRosterElementInfo()}";
            }
            else
            {
                info = "roster is null.";
            }

            log.Debug(info);
        }

        /// <summary>
        /// True when local content is being shared, or when a roster exists and it receives picture
        /// content, or receives video content from a nonzero sender pid.
        /// </summary>
        bool hasContent
        {
            get
            { return (!(mRosterInfo == null ||
                 (mRosterInfo.recvingPictureContent == false &&
                  (mRosterInfo.recvingVideoContent == false ||
                   mRosterInfo.contentSenderPid == 0)))
                 || DataManager.GetInstance().SharingLocalContent); }
        }

        /// <summary>
        /// Forced stream selection: -1 means none, 0 leaves the request empty, and any other value
        /// is requested alone, at 1080 if it equals the content sender pid and at maxRecvReslution
        /// otherwise.
        /// </summary>
        public int mForceId = -1;

        /// <summary>
        /// Stores newList as the current request and calls customLayout only if it differs from the
        /// previous one, returning whether that call was made. Lists count as equal when they have
        /// the same length and every new element has an old element with the same pid, width,
        /// height, priority and quality, in any order.
        /// </summary>
        bool CheckIfNeedSendUpdateLayout2Sdk(List<WinXYSDK.CustomLayoutElementManaged> newList)
        {
            bool bNeedSend = false;
            if (newList != null)
            {
                mPrevRenderVideoStreamCount = newList.Count;
                if (mRosterInfo != null && mRosterInfo.recvingVideoContent && mRosterInfo.contentSenderPid != 0)
                {
                    //有content时ppt不在stream里,-1表示减掉一个stream给ppt
                    mPrevRenderVideoStreamCount -= 1;
                }

                //main venue 的请求和 recv content 的请求一致的话，就不发请求
                if (mCurRequiredStreamList?.Count == 1 && newList?.Count == 1 &&
                    mCurRequiredStreamList.First().participantId == newList.First().participantId)
                {
                    // When both the previous and the new request hold one stream for the same pid,
                    // only a layout info request is made; returning here skips replacing
                    // mCurRequiredStreamList, so the old list stays the reference for the next
                    // comparison even if its size or priority differ.
                    GalvelioServiceFactory.getGalvelioService().requestLayoutInfo();
                    return false;
                }

                // A first request or a change in length always needs sending; for example going
                // from 3 streams to 2 sends without comparing elements.
                if (mCurRequiredStreamList == null ||
                    newList.Count != mCurRequiredStreamList.Count)
                {
                    bNeedSend = true;
                }
                else
                {
                    foreach (var item in newList)
                    {
                        bool bFound = false;
                        foreach (var item2 in mCurRequiredStreamList)
                        {
                            if (item.participantId == item2.participantId)
                            {
                                if (item.height == item2.height
                                    && item.width == item2.width
                                    && item.priority == item2.priority
                                    && item.quality == item2.quality)
                                {
                                    bFound = true;
                                    break;
                                }
                            }
                        }

                        if (!bFound)
                        {
                            bNeedSend = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                // A null request after a non-null one sends an empty layout below; null after null
                // sends nothing.
                if (mCurRequiredStreamList != null)
                {
                    bNeedSend = true;
                }
            }

            // Replaced before sending, so the stored list is the one the layout is built from,
            // whether or not a call is made.
            mCurRequiredStreamList = newList;

            //发送消息通知sdk更新自定义布局
            if (bNeedSend)
            {
                WinXYSDK.CustomLayoutInfoManaged info = new WinXYSDK.CustomLayoutInfoManaged();
                info.layoutMode = String.Empty;
                if (mCurRequiredStreamList != null && mCurRequiredStreamList.Count > 0)
                {
                    info.layoutElements = mCurRequiredStreamList.ToArray<WinXYSDK.CustomLayoutElementManaged>();
                    string pidListDump = "will Request Pid of streams: ";
                    foreach (var item in info.layoutElements)
                    {
                        pidListDump += $"{item.participantId}, ";
                    }
                    log.Info(pidListDump);
                }
                else
                {
                    // An empty element array is passed rather than leaving layoutElements unset
                    // when the request is null or empty.
                    info.layoutElements = new WinXYSDK.CustomLayoutElementManaged[0];
                    log.Info("mCurRequiredStreamList is null or Count is 0.");
                }

                GalvelioServiceFactory.getGalvelioService().customLayout(info);
            }

            return bNeedSend;
        }

        /// <summary>
        /// Copies the arguments into a layout element, casting width, height and pid to uint; in
        /// C#'s default unchecked context a pid of -1 would wrap to the largest uint, so callers
        /// test for -1 first.
        /// </summary>
        WinXYSDK.CustomLayoutElementManaged CreateCustomLayoutElement(int pid, int w, int h,
                                                                        WinXYSDK.LayoutPriorityManaged pri,
                                                                        WinXYSDK.VideoQualityManaged qua)
        {
            WinXYSDK.CustomLayoutElementManaged element = new WinXYSDK.CustomLayoutElementManaged();
            element.width = (uint)w;
            element.height = (uint)h;
            element.participantId = (uint)pid;
            element.priority = pri;
            element.quality = qua;

            return element;
        }

        /// <summary>
        /// Maps a height to a size: 180 gives 320x180, 360 gives 640x360, 720 gives 1280x720 and
        /// 1080 gives 1920x1080, while any other value keeps the 1080x720 defaults; priority and
        /// quality default to high.
        /// </summary>
        private WinXYSDK.CustomLayoutElementManaged CreateHighLevelLayoutElement(int pid, int resolution = 1080,
                                                                WinXYSDK.LayoutPriorityManaged pri = WinXYSDK.LayoutPriorityManaged.PRIORITY_HIGH,
                                                                WinXYSDK.VideoQualityManaged qua = WinXYSDK.VideoQualityManaged.QUALITY_HIGH)
        {
            int width = 1080;
            int height = 720;

            switch (resolution)
            {
                case 180: width = 320; height = 180; break;
                case 360: width = 640; height = 360; break;
                case 720: width = 1280; height = 720; break;
                case 1080: width = 1920; height = 1080; break;
            }

            return CreateCustomLayoutElement(pid, width, height, pri, qua);
        }

        /// <summary>
        /// Upper bound on requested streams: 4 while sharing local content, otherwise 8 in gallery
        /// mode, otherwise 7; sharing wins even in gallery mode.
        /// </summary>
        int GetLayoutStreamCount()
        {
            if (DataManager.GetInstance().SharingLocalContent)
            { return 4; }
            else if (DataManager.GetInstance().IsLayoutIsGalleryMode)
            {
                return 8;
            }
            return 7;
        }

        /// <summary>
        /// Appends up to cnt elements for members, in mRosterElementList order, whose pid is not
        /// already in newList. Example: newList holds pid 5, cnt 6 and roster [5, 2, 7] adds only 2
        /// and 7, since the roster runs out first. A negative cnt passes the zero check, so one
        /// element is still added before the loop stops.
        /// </summary>
        void AddLayoutElementByCnt(int cnt, ref List<WinXYSDK.CustomLayoutElementManaged> newList, int res = 360,
                                    WinXYSDK.LayoutPriorityManaged prio = WinXYSDK.LayoutPriorityManaged.PRIORITY_HIGHEST_BELOW,
                                    WinXYSDK.VideoQualityManaged qua = WinXYSDK.VideoQualityManaged.QUALITY_BELOW_HIGH)
        {
            if (mRosterElementList == null || mRosterElementList.Count == 0 || cnt == 0)
                return;

            List<WinXYSDK.CustomLayoutElementManaged> storeList = null;

            if (newList == null)
            {
                // Because newList is passed by ref, a list created here replaces the caller's null
                // variable.
                newList = new List<WinXYSDK.CustomLayoutElementManaged>();
            }
            else if (newList.Count > 0)
            {
                // Entries present on entry are copied for the duplicate check; elements added
                // during this call are not part of that check.
                storeList = new List<WinXYSDK.CustomLayoutElementManaged>();
                newList.ForEach(i => storeList.Add(i));
            }

            foreach (var item in mRosterElementList)
            {
                bool bContain = false;
                if (storeList != null && storeList.Count > 0)
                {
                    foreach (var item2 in storeList)
                    {
                        if (item2.participantId == item.pid)
                        {
                            bContain = true;
                            break;
                        }
                    }
                }

                if (!bContain)
                {
                    newList.Add(CreateHighLevelLayoutElement((int)item.pid, res, prio, qua));
                    cnt--;
                    if (cnt <= 0)
                    { break; }
                }
            }
        }

        /// <summary>
        /// Finds the chairman venue by comparing each member's deviceId with DataManager's
        /// ChairmanUri, not by device type; returns the first match or null.
        /// </summary>
        WinXYSDK.RosterElementManaged FindMainVenuesRosterElementManaged()
        {
            if (mRosterElementList != null && mRosterElementList.Count > 0)
            {
                foreach (var item in mRosterElementList)
                {
                    if (item.deviceId == DataManager.GetInstance().ChairmanUri)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the chairman venue's pid, or -1 when none is found; callers test for -1 before
        /// building an element from it.
        /// </summary>
        public int GetMainVenuesRosterElemId()
        {
            int iRet = -1;

            WinXYSDK.RosterElementManaged element = FindMainVenuesRosterElementManaged();
            if (element != null)
            {
                iRet = (int)element.pid;
            }

            return iRet;
        }

        /// <summary>
        /// Returns the first member in list order that is neither the content sender nor the active
        /// speaker, used in place of the speaker when its pid is 0; mRosterInfo is read unchecked
        /// because a non-null member list implies a roster.
        /// </summary>
        WinXYSDK.RosterElementManaged FindRosterFisterNotUsedElementManaged()
        {
            if (mRosterElementList != null && mRosterElementList.Count > 0)
            {
                foreach (var item in mRosterElementList)
                {
                    if (item.pid == mRosterInfo.contentSenderPid || item.pid == mRosterInfo.activeSpeakerPid)
                    { continue; }
                    else
                    { return item; }
                }
            }

            return null;
        }

        int GetRosterFirstNotUsedElemId()
        {
            int iRet = -1;

            WinXYSDK.RosterElementManaged element = FindRosterFisterNotUsedElementManaged();
            if (element != null)
            {
                iRet = (int)element.pid;
            }

            return iRet;
        }

        /// <summary>
        /// Builds the new stream request from the member list and current modes, then returns the
        /// result of CheckIfNeedSendUpdateLayout2Sdk. The first matching case wins: forced id,
        /// parallel session with chairman, local sharing, received content, gallery, then the
        /// speaker layout.
        /// </summary>
        public bool UpdateRequiredStream()
        {
            // In a chat call with no received content nothing is requested, and true is returned
            // without touching the stored request.
            if ((int)AppUIState.getIntance().CallType == (int)WinXYSDK.CallModeManaged.CALLMODE_CHAT
                && (mRosterInfo == null || (!mRosterInfo.recvingVideoContent && !mRosterInfo.recvingPictureContent)))
            { return true; }

            List<WinXYSDK.CustomLayoutElementManaged> newList = null;

            int newItemsCount = GetLayoutStreamCount();
            log.Info($"GetLayoutStreamCount: {newItemsCount}");
            // mRosterInfo is dereferenced inside this block without a check, relying on the member
            // list being null whenever the roster is null; with no members the request stays null.
            if (mRosterElementList != null && mRosterElementList.Count > 0 && newItemsCount > 0)
            {
                newList = new List<WinXYSDK.CustomLayoutElementManaged>();
                if (mForceId != -1)
                {
                    if (mForceId == 0)
                    {
                        newList.Clear();
                    }
                    else if (mForceId == mRosterInfo.contentSenderPid)
                    { newList.Add(CreateHighLevelLayoutElement(mForceId, 1080)); }
                    else
                    { newList.Add(CreateHighLevelLayoutElement(mForceId, maxRecvReslution)); }
                    // Only the forced stream, if any, is requested in this case; nothing is added
                    // after this decrement.
                    newItemsCount -= 1;
                }
                else if (DataManager.GetInstance().IsLocalParallelSession && GetMainVenuesRosterElemId() != -1 && !DataManager.GetInstance().SharingLocalContent)
                {
                    // Parallel session with a chairman and no local sharing: the chairman is
                    // requested in every mode except content-only. Content-high-priority gives
                    // content at 1080 and chairman at 180, while active-high-priority gives
                    // content at 180 and chairman at maxRecvReslution; no other members are added.
                    if (mRosterInfo.recvingVideoContent || mRosterInfo.recvingPictureContent)
                    {
                        if (DataManager.GetInstance().ContentRecvLayoutMode == UILayoutContentRecvMode.MULTI_PIC_CONTENT_HIGH_PRIORITY)
                        {
                            if (mRosterInfo.contentSenderPid != 0)
                            {
                                newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.contentSenderPid, 1080));
                            }
                            newList.Add(CreateHighLevelLayoutElement(GetMainVenuesRosterElemId(), 180));
                        }
                        else if (DataManager.GetInstance().ContentRecvLayoutMode == UILayoutContentRecvMode.MULTI_PIC_ACTIVE_HIGH_PRIORITY)
                        {
                            if (mRosterInfo.contentSenderPid != 0)
                            {
                                newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.contentSenderPid, 180));
                            }
                            newList.Add(CreateHighLevelLayoutElement(GetMainVenuesRosterElemId(), maxRecvReslution));
                        }
                        else if (DataManager.GetInstance().ContentRecvLayoutMode == UILayoutContentRecvMode.CONTENT_ONLY)
                        {
                            if (mRosterInfo.contentSenderPid != 0)
                            {
                                newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.contentSenderPid, 1080));
                            }
                        }
                        else if (DataManager.GetInstance().ContentRecvLayoutMode == UILayoutContentRecvMode.TWO_PIC_PIP)
                        {
                            if (mRosterInfo.contentSenderPid != 0)
                            {
                                newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.contentSenderPid ,1080));
                            }
                            newList.Add(CreateHighLevelLayoutElement(GetMainVenuesRosterElemId(), 180));
                        }
                        else
                        {
                            if (mRosterInfo.contentSenderPid != 0)
                            {
                                newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.contentSenderPid, 1080));
                            }
                            newList.Add(CreateHighLevelLayoutElement(GetMainVenuesRosterElemId(), maxRecvReslution));
                        }
                    }
                    else
                    {
                        newList.Add(CreateHighLevelLayoutElement(GetMainVenuesRosterElemId(), maxRecvReslution));
                    }
                }
                else if (DataManager.GetInstance().SharingLocalContent)
                {
                    // Sharing locally the budget is 4: the active speaker at 360 medium quality,
                    // then up to 3 more. Example: speaker 5 and roster [5, 2, 7, 9, 11] requests
                    // 5, 2, 7 and 9.
                    if (mRosterInfo.activeSpeakerPid != 0)
                    {
                        newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.activeSpeakerPid, 360, WinXYSDK.LayoutPriorityManaged.PRIORITY_HIGHEST_BELOW, WinXYSDK.VideoQualityManaged.QUALITY_MEDIUM));
                        newItemsCount -= 1;
                    }
                    AddLayoutElementByCnt(newItemsCount, ref newList, 360, WinXYSDK.LayoutPriorityManaged.PRIORITY_HIGHEST_BELOW, WinXYSDK.VideoQualityManaged.QUALITY_MEDIUM);
                }
                else if (mRosterInfo.recvingVideoContent || mRosterInfo.recvingPictureContent)
                {
                    // Defaults for small streams while receiving content: 180 lines, just below
                    // highest priority, below-high quality.
                    int res = 180;
                    WinXYSDK.LayoutPriorityManaged priority = WinXYSDK.LayoutPriorityManaged.PRIORITY_HIGHEST_BELOW;
                    WinXYSDK.VideoQualityManaged quality = WinXYSDK.VideoQualityManaged.QUALITY_BELOW_HIGH;

                    // Content goes first at 1080; outside chat calls the speaker and others fill
                    // the rest at 180, so a budget of 7 gives content, speaker and up to 5 others.
                    // In a chat call only content is requested.
                    if (DataManager.GetInstance().ContentRecvLayoutMode == UILayoutContentRecvMode.MULTI_PIC_CONTENT_HIGH_PRIORITY)
                    {
                        if (mRosterInfo.contentSenderPid != 0)
                        {
                            newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.contentSenderPid, 1080));
                            newItemsCount -= 1;
                        }

                        if ((int)AppUIState.getIntance().CallType != (int)WinXYSDK.CallModeManaged.CALLMODE_CHAT)
                        {
                            if (mRosterInfo.activeSpeakerPid != 0)
                            {
                                newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.activeSpeakerPid, res, priority, quality));
                                newItemsCount -= 1;
                            }
                            AddLayoutElementByCnt(newItemsCount, ref newList, res, priority, quality);
                        }
                        else
                        {
                            newItemsCount = 0;
                        }
                    }
                    else if (DataManager.GetInstance().ContentRecvLayoutMode == UILayoutContentRecvMode.MULTI_PIC_ACTIVE_HIGH_PRIORITY)
                    {
                        // The active speaker, or the first other member when the speaker pid is 0,
                        // is requested at maxRecvReslution; content follows at the same size with
                        // high priority and medium quality, then others at 180.
                        if (mRosterInfo.activeSpeakerPid != 0)
                        {
                            newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.activeSpeakerPid, maxRecvReslution));
                            newItemsCount -= 1;
                        }
                        else
                        {
                            if (GetRosterFirstNotUsedElemId() != -1)
                            {
                                newList.Add(CreateHighLevelLayoutElement(GetRosterFirstNotUsedElemId(), maxRecvReslution));
                                newItemsCount -= 1;
                            }
                        }

                        if (mRosterInfo.contentSenderPid != 0)
                        {
                            newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.contentSenderPid, maxRecvReslution, WinXYSDK.LayoutPriorityManaged.PRIORITY_HIGH, WinXYSDK.VideoQualityManaged.QUALITY_MEDIUM));
                            newItemsCount -= 1;
                        }
                        AddLayoutElementByCnt(newItemsCount, ref newList, res, priority, quality);
                    }
                    else if (DataManager.GetInstance().ContentRecvLayoutMode == UILayoutContentRecvMode.TWO_PIC_PIP)
                    {
                        // Picture-in-picture requests content at 1080 and one person at 180; no
                        // other members are added.
                        if (mRosterInfo.contentSenderPid != 0)
                        {
                            newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.contentSenderPid, 1080));
                            newItemsCount -= 1;
                        }
                        if (mRosterInfo.activeSpeakerPid != 0)
                        {
                            newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.activeSpeakerPid, res, priority, quality));
                        }
                        else
                        {
                            if (GetRosterFirstNotUsedElemId() != -1)
                                newList.Add(CreateHighLevelLayoutElement(GetRosterFirstNotUsedElemId(), 180));
                        }
                    }
                    else if (DataManager.GetInstance().ContentRecvLayoutMode == UILayoutContentRecvMode.CONTENT_ONLY)
                    {
                        if (mRosterInfo.contentSenderPid != 0)
                        {
                            newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.contentSenderPid, 1080));
                            newItemsCount -= 1;
                        }
                    }
                    else if (DataManager.GetInstance().ContentRecvLayoutMode == UILayoutContentRecvMode.TWO_PIC_SYMMETRIC)
                    {
                        // Symmetric two-picture mode requests content at 1080 and one person at
                        // maxRecvReslution; a content mode matching none of these branches leaves
                        // the request empty.
                        if (mRosterInfo.contentSenderPid != 0)
                        {
                            newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.contentSenderPid, 1080));
                        }
                        if (mRosterInfo.activeSpeakerPid != 0)
                        {
                            newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.activeSpeakerPid, maxRecvReslution));
                        }
                        else
                        {
                            if (GetRosterFirstNotUsedElemId() != -1)
                                newList.Add(CreateHighLevelLayoutElement(GetRosterFirstNotUsedElemId(), maxRecvReslution));
                        }
                    }
                }
                else if (DataManager.GetInstance().IsLayoutIsGalleryMode && mForceId < 0)
                {
                    // Gallery without received content: a single member is requested at
                    // maxRecvReslution, two or three members get 360 at high quality, and larger
                    // rosters get up to 8 streams at 360 with below-high quality.
                    if (mRosterElementList.Count == 1)
                    {
                        newList.Add(CreateHighLevelLayoutElement((int)mRosterElementList.First().pid, maxRecvReslution));
                    }
                    else if (mRosterElementList.Count <= 3)
                    {
                        AddLayoutElementByCnt(newItemsCount, ref newList, 360, WinXYSDK.LayoutPriorityManaged.PRIORITY_HIGHEST_BELOW, WinXYSDK.VideoQualityManaged.QUALITY_HIGH);
                    }
                    else
                    {
                        AddLayoutElementByCnt(newItemsCount, ref newList, 360, WinXYSDK.LayoutPriorityManaged.PRIORITY_HIGHEST_BELOW, WinXYSDK.VideoQualityManaged.QUALITY_BELOW_HIGH);
                    }
                }
                else
                {
                    // Speaker layout with a budget of 7: the chairman in a parallel session,
                    // otherwise the active speaker or, when its pid is 0, the first member, at
                    // maxRecvReslution; up to 6 more follow at 180. First() is safe because the
                    // list is non-empty here.
                    if (DataManager.GetInstance().IsLocalParallelSession && GetMainVenuesRosterElemId() != -1)
                    {
                        newList.Add(CreateHighLevelLayoutElement(GetMainVenuesRosterElemId(), maxRecvReslution));
                        newItemsCount -= 1;
                    }
                    else
                    {
                        if (mRosterInfo.activeSpeakerPid != 0)
                        {
                            newList.Add(CreateHighLevelLayoutElement((int)mRosterInfo.activeSpeakerPid, maxRecvReslution));
                        }
                        else
                        {
                            newList.Add(CreateHighLevelLayoutElement((int)mRosterElementList.First().pid, maxRecvReslution));
                        }
                        newItemsCount -= 1;
                    }

                    AddLayoutElementByCnt(newItemsCount, ref newList, 180, WinXYSDK.LayoutPriorityManaged.PRIORITY_HIGHEST_BELOW, WinXYSDK.VideoQualityManaged.QUALITY_BELOW_HIGH);
                }
            }

            // A null request reaches here when there are no members; it sends an empty layout only
            // if an earlier request was stored.
            return CheckIfNeedSendUpdateLayout2Sdk(newList);
        }

    }
}
