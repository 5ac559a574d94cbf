/*
 * Holds customer display options. By default it allows four layout rows, uses a "4X4" layout count
 * and "Auto" touch codec resolution, and shows the logo.
 */
namespace VellaLix.Service.Types
{
    public class DBCustomerInfo
    {
        public string mCustomerTitle = string.Empty;
        public int mMaxDisplayScreen = 0;
        public int mMaxLayoutRow = 4;
        public string mServerAddress = string.Empty;
        public string mMaxCodecVideoRes4Touch = "Auto";
        public string mLayoutmodeCount = "4X4";
        public bool mHideRunAfterReboot = false;
        public bool mShowLogo = true;
    }
}
