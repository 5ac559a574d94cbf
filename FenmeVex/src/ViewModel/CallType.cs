/*
 * Declares five call type values, with CALL_NONE last at value 4.
 */
namespace FenmeVex.ViewModel
{
    public enum CallType
    {
        CALL_INCOMING,
        CALL_OUTGOING,
        CALL_ADD_IN,
        CALL_ADD_OUT,
        CALL_NONE
    }
}
