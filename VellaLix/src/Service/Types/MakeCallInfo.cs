/*
 * Describes an outgoing call. CalleeInfo names one target with optional aliases, and MakeCallInfo
 * carries the call index, mode, target, caller details and an optional group list.
 */
namespace VellaLix.Service.Types
{
    public class CalleeInfo
    {
        public string uri = string.Empty;//可以是: nemo号码/IP地址/主叫ID/场所ID
        /// <summary>
        /// No initializer, so a target without aliases has null here, not an empty array.
        /// </summary>
        public string[] uri_alias;
    }

    public class MakeCallInfo
    {
        public int call_index = 0;//呼叫管理的会议序号(数据库存储的唯一标识)，0开始计算
        public string call_id = string.Empty;
        public int call_mode = 0;//结果：0：空闲 1：进行中 2：呼叫等待中
        public string callee_uri = string.Empty;//会议呼叫uri,可以是: nemo号码/IP地址/主叫ID/场所ID
        public string append = string.Empty;
        public string[] callee_uri_alias;
        public string associated_entity = string.Empty;
        public string local_type = string.Empty;//呼叫人使用的uri类型。
        public string live_id = string.Empty;//活动id
        public string hide_id = string.Empty;//隐藏会议参会人员Id
        public string local_display_name = string.Empty;//本地视频名字（分享本地名字）
        /// <summary>
        /// Starts null like callee_uri_alias, so readers must handle a missing array before
        /// iterating.
        /// </summary>
        public CalleeInfo[] group_call;//组会议
    }
}
