/*
 * Keeps the state used to decide whether a dropped or ongoing call may be re-run automatically,
 * and writes that state back through the shared service. Reset clears the retry state but leaves
 * mIsOpened and mIsShowUI untouched. CanRunReCall combines the enable flag, the recovery flag, the
 * retry count, the stored number and the last call state into one yes or no.
 */
using WinXYSDK;

namespace VellaLix.Service.Types
{
    public class DBAutoRecallInfo
    {
        public bool mIsOpened = false;
        public bool mIsShowUI = false;
        public int mRetryCount = 0;
        public string mVcNumber = string.Empty;
        public long mLastIncallTime = 0;
        public CallStateManaged mCallState = CallStateManaged.CALL_STATE_MANAGED_NONE;
        public string mDisconnectReason = string.Empty;
        public bool mRecoveryingCall = false;

        public void Reset()
        {
            mRetryCount = 0;
            mVcNumber = string.Empty;
            mLastIncallTime = 0;
            mCallState = CallStateManaged.CALL_STATE_MANAGED_NONE;
            mDisconnectReason = string.Empty;
            mRecoveryingCall = false;

            // getGalvelioService returns null until the service is created, so Reset may only run
            // after createGalvelioService.
            var Service = GalvelioServiceFactory.getGalvelioService();
            Service.dbUpdateAutoRecallInfo(this);
        }

        /// <summary>
        /// Matches exactly, with case, the two reason strings shown; any other text, including
        /// null, gives false.
        /// </summary>
        public static bool IsReCallReason(string reason)
        {
            return reason == "LOCAL_NET_DISCONNECT" || reason == "MEDIA_TIMEOUT";
        }

        /// <summary>
        /// Example: a record with mIsOpened true, 4 retries, a number, state DISCONNECTED and
        /// reason "MEDIA_TIMEOUT" gives true. The same record with 5 retries, or with another
        /// reason, gives false.
        /// </summary>
        public bool CanRunReCall()
        {
            return (!mRecoveryingCall) && mIsOpened && mRetryCount < 5 && !string.IsNullOrEmpty(mVcNumber)
                && ((mCallState == CallStateManaged.CALL_STATE_CONNECTED) || (mCallState == CallStateManaged.CALL_STATE_DISCONNECTED && IsReCallReason(mDisconnectReason)));
        }
    }
}
