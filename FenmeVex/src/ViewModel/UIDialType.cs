/*
 * Declares four dial type values, from ContentOnly at 0 to Audio at 3.
 */
namespace FenmeVex.ViewModel
{
    public enum UIDialType
    {
        ContentOnly,
        AudioVideo,
        MeetingMgr,
        Audio
    }
}
