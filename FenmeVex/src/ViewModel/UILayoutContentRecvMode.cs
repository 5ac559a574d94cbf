/*
 * Declares five layout modes for receiving content, numbered 0 to 4 in order.
 */
namespace FenmeVex.ViewModel
{
    public enum UILayoutContentRecvMode
    {
        MULTI_PIC_CONTENT_HIGH_PRIORITY,
        MULTI_PIC_ACTIVE_HIGH_PRIORITY,
        TWO_PIC_PIP,
        CONTENT_ONLY,
        TWO_PIC_SYMMETRIC
    }
}
