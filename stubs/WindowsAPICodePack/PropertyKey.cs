// Stands in for the Windows API Code Pack's Microsoft.WindowsAPICodePack.Shell.PropertySystem: the shell
// property key and the one system property LoginWindow names (System.AppUserModel.ID).
using System;

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public struct PropertyKey
    {
        public PropertyKey(Guid formatId, int propertyId)
        {
            FormatId = formatId;
            PropertyId = propertyId;
        }

        public Guid FormatId { get; private set; }

        public int PropertyId { get; private set; }
    }

    public static class SystemProperties
    {
        public static class System
        {
            public static class AppUserModel
            {
                /// <summary>
                /// The application user model id of a shortcut (PKEY_AppUserModel_ID).
                /// </summary>
                public static PropertyKey ID
                {
                    get { return new PropertyKey(new global::System.Guid("9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3"), 5); }
                }
            }
        }
    }
}
