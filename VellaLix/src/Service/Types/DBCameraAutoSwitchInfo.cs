/*
 * Describes one camera by location, name and primary flag. Its strings start null.
 */
namespace VellaLix.Service.Types
{
    public class DBCameraAutoSwitchInfo
    {
        public string mCameraLocation;
        public bool mIsPrimaryCamera;
        public string mCameraName;
    }
}
