/*
 * Endpoint login result: credentials, device identity and licence validity, with expTime kept as
 * an unparsed string.
 */
namespace VellaLix.Module.RestAPI
{
    public class LoginEPResponse
    {
        public string securityKey;
        public string sn;
        public string number;
        public long id;
        public string name;
        public string expTime;
        public int effectiveDays;
        public bool probation; // 是否为试用授权
    }
}
