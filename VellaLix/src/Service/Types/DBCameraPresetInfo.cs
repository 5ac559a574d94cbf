/*
 * Stores a camera pan, tilt and zoom position along with the path of a captured image.
 */
namespace VellaLix.Service.Types
{
    public class DBCameraPresetInfo
    {
        public int mCameraPanPos = 0;
        public int mCameraTiltPos = 0;
        public int mCameraZoomPos = 0;
        public string mCurPosImageCapturePath = string.Empty;

        /// <summary>
        /// Shows only the three positions; the image path is not included in the text.
        /// </summary>
        public override string ToString()
        {
            return "DBCameraPresetInfo, Pan:" + mCameraPanPos + ", Tilt: " + mCameraTiltPos + ", zoom: " + mCameraZoomPos;
        }
    }
}
