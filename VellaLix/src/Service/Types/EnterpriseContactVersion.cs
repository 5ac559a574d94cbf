/*
 * Holds the version number vs for one user's enterprise contacts, with empty IDs and zero by
 * default.
 */
namespace VellaLix.Service.Types
{
    public class EnterpriseContactVersion
    {
        public string userID = string.Empty;
        public string enterpriseId = string.Empty;
        public int vs = 0;
    }
}
