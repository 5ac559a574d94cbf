/*
 * Holds HTTP, UDP and SOCKS5 proxy types, hosts and ports, together with one shared username,
 * password, auth flag and display name.
 */
namespace VellaLix.Service.Types
{
    public class DBProxyInfo
    {
        public int type = 0;
        public string host = "";
        public int port = 3128;
        public int udpType = 0;
        public string udpHost = "";
        public int udpPort = 5000;
        public int socks5Type = 0;
        public string socks5Host = "";
        public int socks5Port = 5000;
        public string username = "";
        public string password = "";
        public int authChecked = 0;
        public string displayName = "";

        /// <summary>
        /// Builds JSON text by string concatenation. For a new instance it starts {"type":0,
        /// "host":"", "port":3128, and continues with udpPort 5000 and socks5Port 5000. authChecked
        /// is written as a quoted string while the other numeric fields are bare numbers, so a
        /// reader must accept a string for that key.
        /// </summary>
        public override string ToString()
        {
            return "{\"type\":"+ type +", \"host\":\"" + host + "\", \"port\":" + port + ", \"udpType\":" + udpType + ", \"udpHost\":" + 
                    "\"" + udpHost + "\", \"udpPort\":" + udpPort + ",\"socks5Type\":" + socks5Type +
                    ",\"socks5Host\":\"" + socks5Host + "\",\"socks5Port\":" + socks5Port +
                    ",\"username\":\"" + username + "\",\"password\":\"" + password + "\",\"authChecked\":\"" + authChecked + "\",\"displayName\":\"" + displayName + "\"}";
        }
    }
}
