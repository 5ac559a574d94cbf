/*
 * Declares the call session states, which have no explicit values and so run from eCallInit at 0
 * to eCallInContentRecv at 9.
 */
namespace FenmeVex.ViewModel
{
    public enum CallSessionState
    {
      
        eCallInit,
        eCallRequirePassword,
        eCalling,

        eAudioCalling,
        eIncomingCall,
        eDropping,
        eCallFailure,
        eCallLongInfoFailure,
        eCallConnected,    // 已建立连接
        eCallInContentRecv     // 被叫收到辅流 
    };
}
