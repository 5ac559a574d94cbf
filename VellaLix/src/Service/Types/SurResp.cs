/*
 * Holds a surveillance layout. SurResp carries the object ID survId and a list of SurRespItemModel
 * entries, each naming a participant, device, stream and display status.
 */
using System.Collections.Generic;

namespace VellaLix.Service.Types
{
    public class SurRespItemModel
    {
        public string participantId;// 参会人ID
        public string dataSourceID;//视频源URL
        public string deviceID;// 设备接入ID
        public string displayName;// 显示名称
        public string enterpriseID;// 企业ID
        public string platformID;// 平台号
        public string playbackID;// 流地址
        public string shuttleID;// 摄像追踪ID
        public SurveillanceStatus status;// 会控视频/监控视频展示状态对象
        public long viewHandler;// 会控视频流开始后回调ctrlDev的handle句柄
    }

    public class SurResp
    {
        /// <summary>
        /// layoutList starts as an empty list, while the string fields in each item start null and
        /// viewHandler starts at zero.
        /// </summary>
        public List<SurRespItemModel> layoutList = new List<SurRespItemModel>();
        public int survId;//监控对象Id
    }
}
