/*
 * Declares two call session mode values: CallOnly at 0 and GalvelioLive at 1.
 */
namespace FenmeVex.ViewModel
{
    public enum UICallSessionMode
    {
        CallOnly,
        GalvelioLive
    }
}
