/*
 * Holds a server address with HTTP and HTTPS ports that default to 80 and 443.
 */
namespace VellaLix.Service.Types
{
    public class DBAddressInfo
    {
        public string mServerAddress = string.Empty;
        public int mHttpPort = 80;
        public int mHttpsPort = 443;

        /// <summary>
        /// Renders all three fields as name:value pairs, for example
        /// "mServerAddress:,mHttpPort:80,mHttpsPort:443" for a new instance.
        /// </summary>
        public override string ToString()
        {
            return $"mServerAddress:{mServerAddress},mHttpPort:{mHttpPort},mHttpsPort:{mHttpsPort}";
        }
    }
}
