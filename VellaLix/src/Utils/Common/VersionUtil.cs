using System.Reflection;

namespace VellaLix.Utils.Common
{
    public class VersionUtil
    {
        // version of the running program (the library's own when there is no entry assembly)
        public static string getSoftwareVersion()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(VersionUtil).Assembly;
            return assembly.GetName().Version.ToString();
        }
    }
}
