/*
 * Holds a saved login: the user ID, a password with its store flag, an auto-login flag, a date,
 * and the user's display name and number.
 */
namespace VellaLix.Service.Types
{
    public class DBLoginUserInfo
    {
        public string userID
        {
            get;
            set;
        }

        public bool storePassword
        {
            get;
            set;
        }

        public string password
        {
            get;
            set;
        }

        public bool autoLogin
        {
            get;
            set;
        }

        public long date
        {
            get;
            set;
        }

        public string userDisplayName
        {
            get;
            set;
        }

        public string userNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Sets every string to empty and the flags and date to false and zero, so no property
        /// reads null unless a caller later assigns null.
        /// </summary>
        public DBLoginUserInfo()
        {
            userID = string.Empty;
            storePassword = false;
            password = string.Empty;
            autoLogin = false;
            date = 0;
            userDisplayName = string.Empty;
            userNumber = string.Empty;
        }
    }
}
