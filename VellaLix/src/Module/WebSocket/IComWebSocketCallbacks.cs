/*
 * Callbacks for a general WebSocket: status changes, text messages as strings, and binary data as
 * byte arrays.
 */
using VellaLix.Service.Types;

namespace VellaLix.Module.WebSocket
{
    public interface IComWebSocketCallbacks
    {
        void onComWebSocketConnChanged(WSConnectionStatus status);
        void onComWebSocketRecvMsg(string msg);
        void onComWebSocketRecvData(byte[] data);
    }
}
