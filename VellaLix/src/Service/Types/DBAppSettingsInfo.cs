/*
 * Holds a user ID, a display name and the selected audio input, audio output and video input
 * device IDs, each starting empty.
 */
namespace VellaLix.Service.Types
{
    public class DBAppSettingsInfo
    {
        public string userId = string.Empty;
        public string displayName = string.Empty;
        public string audioInID = string.Empty;
        public string audioOutID = string.Empty;
        public string videoInID = string.Empty;
    }
}
