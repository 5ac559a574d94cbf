/*
 * Declares six upgrade states, from E_INIT at 0 to E_COMPLETED at 5.
 */
namespace FenmeVex.ViewModel
{
    public enum UpgradeState
    {
        E_INIT,
        E_HAS_NEW_VERSOIN,
        E_MANDATORY_UPGRADE,
        E_DOWNLOADING,
        E_FAILURE,
        E_COMPLETED
    }
}
