/*
 * Fills one video layout cell from SDK layout info and refreshes its volume icon from the latest
 * audio meters. UpdateVideoLayoutInfo stores the info, and UpdateAudioVolume needs it later to
 * match meters by data source ID.
 */
using FenmeVex.ViewModel;
using UICommons;
using VellaLix.Service;
using WinXYSDK;

namespace FenmeVex.View.Utils
{
    /// <summary>
    /// 通话窗口视频布局中的一个格子：远端参会者的画面(或无画面时的头像)，或本地预览
    /// </summary>
    public class LayoutCell : OLayoutCell
    {
        /// <summary>
        /// 格子显示的参会者，0为本地
        /// </summary>
        public int pid = -1;

        /// <summary>
        /// Key for the cached head image.
        /// </summary>
        public string remoteID = string.Empty;

        private SDKLayoutInfoManaged mLayoutInfo = null;

        /// <summary>
        /// 按远端布局信息显示画面、名字、静音和发言人边框
        /// </summary>
        public void UpdateVideoLayoutInfo(SDKLayoutInfoManaged info)
        {
            // A null info leaves the cell unchanged.
            if (info == null)
                return;

            mLayoutInfo = info;
            pid = (int)info.participantId;
            remoteID = info.remoteID;
            // A cached head image is used when one exists; otherwise the current image stays.
            if (remoteID != null && CallSessionViewModel.LatoutCellUserImagelist.ContainsKey(remoteID))
            {
                RoundHeadImage = CallSessionViewModel.LatoutCellUserImagelist[remoteID];
            }

            // Remote names arrive Base64-encoded.
            string displayName = UICommons.Utils.DecodeBase64String(info.remoteName);
            // Only an active video state gets a video element; any other state shows the name as a
            // notice instead.
            if (info.layoutVideoState == LayoutVideoStateManaged.LAYOUT_VIDEO_STATE_ACTIVE)
            {
                UpdateVideoElement(GalvelioServiceFactory.getGalvelioService().getVideoElement(info.dataSourceID));
            }
            else
            {
                UpdateNotifyInfo(displayName, string.Empty);
            }
            UpdateDisplayName(displayName);
            UpdateMuteState(info.isAudioMute);
            UpdateActiveSpeaker(info.isActiveSpeaker);
        }

        /// <summary>
        /// 按最近一次取得的远端音量刷新格子上的音量图标
        /// </summary>
        public void UpdateAudioVolume()
        {
            AudioMeterInfoManaged[] meters = AppUIState.getIntance().audioMeterInfos;
            // A muted cell keeps its mute icon, and without stored info or meters nothing changes.
            if (mLayoutInfo == null || mLayoutInfo.isAudioMute || meters == null)
                return;

            foreach (AudioMeterInfoManaged meter in meters)
            {
                // The first meter with the same data source ID sets the volume, and the search
                // stops there.
                if (meter != null && meter.dataSourceID == mLayoutInfo.dataSourceID)
                {
                    UpdateMuteState(false, meter.meter);
                    return;
                }
            }
        }
    }
}
