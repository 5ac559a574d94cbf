/*
 * Declares three layout modes: NORMAL at 0, CONTENT at 1 and GALLERY at 2.
 */
namespace FenmeVex.ViewModel
{
    public enum UILayoutMode
    {
        NORMAL,
        CONTENT,
        GALLERY
    }
}
