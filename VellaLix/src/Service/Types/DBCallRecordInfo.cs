/*
 * Holds one call record: the dialled identity, display data, a password flag, and numeric type,
 * date and category codes, all starting empty, false or zero.
 */
namespace VellaLix.Service.Types
{
    public class DBCallRecordInfo
    {
        public string id = "";
        public string userID = ""; //目前只是简单的作为目的uri进行存储，不代表用户名，用户显示名
        public string displayName = "";
        public string dialNumber = "";
        public string portrailUrl = "";
        public bool needPassword = false;
        public int type = 0;
        public long date = 0;
        public int category = 0;
    }
}
