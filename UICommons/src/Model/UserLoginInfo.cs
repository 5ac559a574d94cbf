/*
 * Plain data record for one entry in the login history list, holding the account name, country
 * code, password and login preference flags.
 */
using System;

namespace UICommons.Model
{
    /// <summary>
    /// 登录用户信息（登录历史列表中的一项）
    /// </summary>
    public class UserLoginInfo
    {
        public string Name { get; set; }

        public string Password { get; set; }

        public string CountryCode { get; set; }

        public bool StorePassword { get; set; }

        public bool AutoLogin { get; set; }

        public long LoginDate { get; set; }

        /// <summary>
        /// Default entry: empty strings, both flags false and `LoginDate` 0.
        /// </summary>
        public UserLoginInfo()
            : this(string.Empty, string.Empty, false, false, string.Empty, 0)
        {
        }

        /// <summary>
        /// `countryCode` comes fifth, after the two flags, not in property order; positional
        /// callers must follow this order.
        /// </summary>
        public UserLoginInfo(string name, string password, bool storePassword, bool autoLogin, string countryCode, long loginDate)
        {
            Name = name;
            Password = password;
            StorePassword = storePassword;
            AutoLogin = autoLogin;
            CountryCode = countryCode;
            LoginDate = loginDate;
        }
    }
}
