/*
 * Holds one enterprise contact. The parameterless constructor leaves every field empty.
 */
namespace VellaLix.Service.Types
{
    public class DBEnterpriseContactInfo
    {
        public string id = string.Empty;
        public string uId = string.Empty;
        public string number = string.Empty;
        public string name = string.Empty;
        public string url = string.Empty;
        public string deviceType = string.Empty;

        public DBEnterpriseContactInfo() { }
        /// <summary>
        /// uId, number, name and url map null to an empty string. Id and DeviceType are stored as
        /// given, so a null argument leaves those two fields null.
        /// </summary>
        public DBEnterpriseContactInfo(string Id, string UId, string Number, string Name, string Url, string DeviceType)
        {
            id = Id;
            uId = UId == null ? string.Empty : UId;
            number = Number == null ? string.Empty : Number;
            name = Name == null ? string.Empty : Name;
            url = Url == null ? string.Empty : Url;
            deviceType = DeviceType;
        }
    }
}
