/*
 * Identifies a questionnaire, a device and a source by ID, type and name; every field starts null.
 */
namespace VellaLix.Service.Types
{
    public class SignVo
    {
        public string questionnaireId;
        public string deviceId;
        public string deviceType;
        public string sourceId;	//userID
        public string sourceType;
        public string sourceName;
    }
}
