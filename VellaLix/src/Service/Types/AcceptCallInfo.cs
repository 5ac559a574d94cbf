/*
 * Holds the parameters for accepting an incoming call. Every field starts as zero, an empty string
 * or false, so an unset field carries those values.
 */
namespace VellaLix.Service.Types
{
    public class AcceptCallInfo
    {
        public int call_index = 0;//会议序号(数据库存储的唯一标识)，0开始计算
        public int call_mode = 0;//结果：0：空闲 1：进行中 2：呼叫等待中
        public string callee_uri = string.Empty;//会议呼叫uri,可以是: nemo号码/IP地址/主叫ID/场所ID
        public string associated_entity = string.Empty;//关联会议序号的list
        public string hide_id = string.Empty;
        public bool replace = false;
    }
}
