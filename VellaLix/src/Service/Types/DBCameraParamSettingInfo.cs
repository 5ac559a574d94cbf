/*
 * Stores the image settings for one camera, keyed by mCameraKeyId. Clone and Equals together let a
 * caller keep a snapshot and later check whether anything changed.
 */
namespace VellaLix.Service.Types
{
    public class DBCameraParamSettingInfo
    {
        public string mCameraKeyId = string.Empty;
        public int mSaturation = 0;
        public int mChroma = 0;
        public int mBrightness = 0;
        public int mContrast = 0;
        public int mAcutance = 0;
        public bool mFlipVertical = false;

        /// <summary>
        /// Copies all seven fields into a new object, so later changes to the copy leave this
        /// instance as it was.
        /// </summary>
        public DBCameraParamSettingInfo Clone()
        {
            DBCameraParamSettingInfo clone = new DBCameraParamSettingInfo();
            clone.mCameraKeyId = mCameraKeyId;
            clone.mSaturation = mSaturation;
            clone.mChroma = mChroma;
            clone.mBrightness = mBrightness;
            clone.mContrast = mContrast;
            clone.mAcutance = mAcutance;
            clone.mFlipVertical = mFlipVertical;
            return clone;
        }

        /// <summary>
        /// Compares all seven fields and needs a non-null config. This is an overload, not an
        /// override of object.Equals, and the class implements no equality interface, so
        /// collections such as List.Contains still compare by reference.
        /// </summary>
        public bool Equals(DBCameraParamSettingInfo config)
        {
            return config.mCameraKeyId == mCameraKeyId
                && config.mSaturation == mSaturation
                && config.mChroma == mChroma
                && config.mBrightness == mBrightness
                && config.mContrast == mContrast
                && config.mAcutance == mAcutance
                && config.mFlipVertical == mFlipVertical;
        }

        /// <summary>
        /// Writes "name: value" pairs separated by commas, starting with mCameraKeyId.
        /// </summary>
        public override string ToString()
        {
            return "mCameraKeyId: " + mCameraKeyId
                + ", mSaturation: " + mSaturation
                + ", mChroma: " + mChroma
                + ", mBrightness: " + mBrightness
                + ", mAcutance: " + mAcutance
                + ", mFlipVertical: " + mFlipVertical;
        }
    }
}
