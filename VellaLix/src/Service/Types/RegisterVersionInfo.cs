/*
 * Carries device registration details: app, OS and hardware versions, location, language, last
 * disconnect and shutdown information, network state, MAC address and several feature flags. All
 * members are auto-properties with public setters, and only version gets a starting value. Every
 * other string property begins null, and every numeric or bool property begins at zero or false. A
 * caller must therefore set each field it wants to carry a real value.
 */
namespace VellaLix.Service.Types
{
    public class RegisterVersionInfo
    {
        public string version
        {
            get;
            set;
        }

        public long floor
        {
            get;
            set;
        }

        public string osVersion
        {
            get;
            set;
        }

        public string sysType
        {
            get;
            set;
        }

        public string hwVersion
        {
            get;
            set;
        }

        /// <summary>
        /// longitude and latitude both start at 0.0, and that cannot be told apart from a real
        /// position at zero.
        /// </summary>
        public double longitude
        {
            get;
            set;
        }

        public double latitude
        {
            get;
            set;
        }

        public string location
        {
            get;
            set;
        }

        public string address
        {
            get;
            set;
        }

        public string language
        {
            get;
            set;
        }

        public int lastDisconnectCode
        {
            get;
            set;
        }

        public string lastDisconnectMessage
        {
            get;
            set;
        }

        public string lastShutDownReason
        {
            get;
            set;
        }

        public string networkType
        {
            get;
            set;
        }

        public string networkName
        {
            get;
            set;
        }

        public int networkLevel
        {
            get;
            set;
        }

        public string macAddress
        {
            get;
            set;
        }

        public bool hiddenAP
        {
            get;
            set;
        }

        public bool isprivacy
        {
            get;
            set;
        }

        public bool hasBattery
        {
            get;
            set;
        }

        public string locale
        {
            get;
            set;
        }

        public string appType
        {
            get;
            set;
        }

        /// <summary>
        /// A new instance reports "1.2" until a caller overwrites it, so changing this literal
        /// changes what every instance reports by default.
        /// </summary>
        public RegisterVersionInfo()
        {
            version = "1.2";
        }
    }
}
