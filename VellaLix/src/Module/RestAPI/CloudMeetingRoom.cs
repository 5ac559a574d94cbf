/*
 * Carries the settings of one cloud meeting room as public get/set properties. Numbers, flags and
 * times are plain values, and configuration is held in two nested objects.
 */
namespace VellaLix.Module.RestAPI
{
    public class CloudMeetingRoom
    {
        public const string FIELD_ID = "id";

        public string id{ get; set; }
        public string meetingNumber { get; set; }

        public string displayName { get; set; }

        public string password { get; set; }

        public string meetingControlPassword { get; set; }

        public string adminDisplayName { get; set; }

        public int autoMute { get; set; }

        public int smartMutePerson { get; set; }

        public double expireTime { get; set; }

        public bool chiefModel { get; set; }

        public int adminUserId { get; set; }

        public bool permanent { get; set; }

        public double startTime { get; set; }

        public int conferenceNumberType { get; set; }

        public Config configs { get; set; }

        public ConfigDisplays configDisplays { get; set; }

        /// <summary>
        /// Starts configs and configDisplays as new instances, so a freshly built room never has
        /// them null. Their setters can still replace them with null later.
        /// </summary>
        public CloudMeetingRoom()
        {
            configs = new Config();
            configDisplays = new ConfigDisplays();
        }
    }
}
