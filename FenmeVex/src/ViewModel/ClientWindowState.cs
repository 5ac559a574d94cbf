/*
 * Declares five client window states, from Login at 0 to InContentOnly at 4.
 */
namespace FenmeVex.ViewModel
{
    public enum ClientWindowState
    {
        Login,
        MainwindowShow,
        MainwindowHide,
        InVideoCall,
        InContentOnly
    }
}
