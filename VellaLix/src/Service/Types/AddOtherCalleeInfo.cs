/*
 * Names a call by its index and lists callees to add to it. call_added_uris starts null.
 */
namespace VellaLix.Service.Types
{
    public class AddOtherCalleeInfo
    {
        public int call_index = 0;//会议序号(数据库存储的唯一标识)，0开始计算
        public string append = string.Empty;
        public CalleeInfo[] call_added_uris;
    }
}
