/*
 * Declares three in-call message display states: hidden, shown, and long-info shown.
 */
namespace FenmeVex.ViewModel
{
    public enum MsgIncallShowState
    {
        MsgIncallHide,
        MsgIncallShow,
        MsgIncallLongInfoShow
    }
}
