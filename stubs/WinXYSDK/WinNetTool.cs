// Stands in for the native engine WinXYSDK.dll: its network test tool. It sends nothing: a started test reports,
// on the thread pool, the bit rates it was given with no loss, jitter or delay, then completes.
using System.Threading;

namespace WinXYSDK
{
    public class WinNetTool
    {
        private readonly IWinNetToolCallbacks mObserver;
        private volatile bool mRunning = false;

        public WinNetTool(IWinNetToolCallbacks observer)
        {
            mObserver = observer;
        }

        private static DetectResultDetailManaged detail(uint bitrate)
        {
            DetectResultDetailManaged d = new DetectResultDetailManaged();
            d.bandwidth = (int)bitrate;
            d.setBandwidth = (int)bitrate;
            return d;
        }

        public void start(ClientParamManaged param)
        {
            if (param == null || mObserver == null)
                return;
            mRunning = true;
            ThreadPool.QueueUserWorkItem(state =>
            {
                if (!mRunning)
                    return;
                BwTestResultManaged result = new BwTestResultManaged();
                result.sendDetail = new DetectResultDetailManaged[] { detail(param.uploadBitrate) };
                result.recvDetail = new DetectResultDetailManaged[] { detail(param.downloadBitrate) };
                result.result = new BwTestQualityManaged();
                result.result.sendQualityLevel = 1;
                result.result.recvQualityLevel = 1;
                mObserver.oBwTestResult(result);
                mRunning = false;
                mObserver.onComplete();
            });
        }

        public void stop()
        {
            mRunning = false;
        }
    }
}
