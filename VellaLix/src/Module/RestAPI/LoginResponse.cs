/*
 * Login result that nests the UserProfile and UserDevice, and adds the session key, server URL and
 * send and receive resolution and frame rate.
 */
namespace VellaLix.Module.RestAPI
{
    public class LoginResponse
    {
        /// <summary>
        /// STATIC_ID is a fixed 1, separate from the per-instance id field.
        /// </summary>
        public const long STATIC_ID = 1;
        public long id;
        public UserProfile userProfile;
        public UserDevice userDevice;
        public string securityKey;
        public string resolution;
        public int frameRate;
        public string rxResolution;
        public int rxFrameRate;
        public string serverUrl;
        public string indentity;
        public string kickedOutPrompt;
        public string galvelioNumber;
        public bool userInEnterprise;
    }
}
