/*
 * Login request body with account, password and device identity; ToString dumps every field on one
 * bracketed line.
 */
using System;

namespace VellaLix.Module.RestAPI
{
    public class LoginRequest
    {
        public String account;
        public String password;
        public String deviceSn;
        public String deviceDisplayName;
        public int deviceType;
        public String model;
        /// <summary>
        /// Null fields print as empty text, because string concatenation treats null as empty.
        /// </summary>
        public override String ToString()
        {
            return "LoginRequest [account=" + account + ", password=" + password + ", deviceSn="
                    + deviceSn + ", deviceDisplayName=" + deviceDisplayName + ", type=" + deviceType + ", model=" + model + "]";
        }
    }
}
