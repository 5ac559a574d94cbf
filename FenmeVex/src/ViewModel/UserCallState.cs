/*
 * Declares five user call states, from CallStateInit at 0 to CallStatrFailure at 4.
 */
namespace FenmeVex.ViewModel
{
    public enum UserCallState
    {
        CallStateInit,
        CallStateOutCalling,
        CallStateSucceed,
        CAllStateFailToGetUrl,
        CallStatrFailure
    }
}
