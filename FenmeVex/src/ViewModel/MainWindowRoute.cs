/*
 * Declares four main window route values, numbered 0 to 3 in order.
 */
namespace FenmeVex.ViewModel
{
    public enum MainWindowRoute
    {
        ConferencesPage,
        ContactsPage,
        FoldersPage,
        SettingsPage
    }
}
