/*
 * Declares three enums of fixed integer codes (surveillance connection status, device type and
 * websocket error), each member given an explicit value so casts to and from int stay stable.
 */
using WinXYSDK;

namespace VellaLix.Service.Types
{
    public enum SurveillanceStatus
    {
        SURVEILLANCE_STATUS_UNKNOWN = 0,
        SURVEILLANCE_STATUS_CONNECTING = 1,
        SURVEILLANCE_STATUS_CONNECT_FAIL = 2,
        SURVEILLANCE_STATUS_CONNECTED = 3,
        SURVEILLANCE_STATUS_STREAM_REQUESTING = 4,
        SURVEILLANCE_STATUS_STREAM_RECEIVED = 5
    }

    public enum WinDeviceType
    {
        BRUCE = 0,
        MATRIX = 1,
        PC_CLIENT = 2,
        DISPATCHER_CLIENT = 3,
        CONF_CONTROL = 4,
        APPSDK = 5,
        UNKNOWN = 6
    }

    /// <summary>
    /// Websocket 错误码
    /// </summary>
    public enum WSError
    {
        E_NOERROR = 0,
        /// <summary>
        /// Negative error codes sit apart from the positive ones below, and zero alone means no
        /// error.
        /// </summary>
        E_INIT = -1,
        E_KEEPALIVE_TIMEOUT = -2,
        E_NO_NEWTWORK = -3,
        /// <summary>
        /// 安全密钥无效
        /// </summary>
        E_INVALIDATE_SECURITY_KEY = 1,
        E_LOGIN_FROM_OTHER_DEVICE = 2,
        E_UNKOWN = 99
    }
}
