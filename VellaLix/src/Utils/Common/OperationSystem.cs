using System;

namespace VellaLix.Utils.Common
{
    public class OperationSystem
    {
        // version and build number, e.g. 10.0.19045.0
        public static string getOSVersion()
        {
            return Environment.OSVersion.Version.ToString();
        }
    }
}
