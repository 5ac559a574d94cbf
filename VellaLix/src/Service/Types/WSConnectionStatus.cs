/*
 * Reports a connection result as a connected flag, a WSError code and the local IP. The only
 * constructor sets all three, but the setters are public, so later code can change them.
 */
namespace VellaLix.Service.Types
{
    public class WSConnectionStatus
    {
        public bool IsConnected
        {
            get;
            set;
        }

        public WSError ErrorCode
        {
            get;
            set;
        }

        public string LocalIP
        {
            get;
            set;
        }

        public WSConnectionStatus(bool isConnected, WSError errorCode, string localIP)
        {
            IsConnected = isConnected;
            ErrorCode = errorCode;
            LocalIP = localIP;
        }
    }
}
