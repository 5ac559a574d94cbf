/*
 * Declares six dual-stream sharing values: NONE at 0, then five source kinds.
 */
namespace FenmeVex.ViewModel
{
    public enum UIDualStreamSharingType
    {
        NONE,
        Screen,
        App,
        Camera,
        MediaLocal,
        MediaUrl
    }
}
