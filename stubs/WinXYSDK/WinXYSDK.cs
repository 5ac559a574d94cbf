// Stands in for the native engine WinXYSDK.dll: the call engine of its managed face. No native code: calls succeed,
// keep the state they are given, and a started or accepted call reports its states through IWinXYSDKCallbacks.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;

namespace WinXYSDK
{
    public partial class WinXYSDK
    {
        private readonly WinXYSDKParamManaged mParam;
        private readonly IWinXYSDKCallbacks mObserver;
        private readonly LogCallbackManaged mLog;
        private readonly object mLock = new object();
        private readonly Queue<Action> mPending = new Queue<Action>();
        private bool mDispatching = false;

        private int mLastCallIndex = 0;
        private readonly Dictionary<int, bool> mCalls = new Dictionary<int, bool>();
        private readonly Dictionary<string, bool> mMuteState = new Dictionary<string, bool>();
        private readonly Dictionary<int, DualStreamModeManaged> mDualStreams = new Dictionary<int, DualStreamModeManaged>();
        private LayoutModeManaged mLayoutMode;
        private UILayoutResourceManaged[] mLayoutResources = new UILayoutResourceManaged[0];
        private CustomLayoutInfoManaged mCustomLayout;
        private bool mCustomLayoutEnabled = false;
        private string mConfig = "";
        private MediaFileInfoManaged mMediaFile;
        private string mMediaFileName;
        private float mMediaFileVolume;
        private long mMediaFilePosition;
        private bool mShutdown = false;

        public WinXYSDK(WinXYSDKParamManaged param, IWinXYSDKCallbacks observer, LogCallbackManaged log)
        {
            mParam = param;
            mObserver = observer;
            mLog = log;
            writeLog("WinXYSDK stand-in started");
        }

        private void writeLog(string text)
        {
            if (mLog != null)
                mLog(2, "WinXYSDK", text);
        }

        // callbacks are reported on the thread pool, one after another, in the order they were raised
        private void post(Action action)
        {
            lock (mLock)
            {
                if (mShutdown || mObserver == null)
                    return;
                mPending.Enqueue(action);
                if (mDispatching)
                    return;
                mDispatching = true;
            }
            ThreadPool.QueueUserWorkItem(dispatch);
        }

        private void dispatch(object state)
        {
            while (true)
            {
                Action action;
                lock (mLock)
                {
                    if (mPending.Count == 0)
                    {
                        mDispatching = false;
                        return;
                    }
                    action = mPending.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    writeLog("callback failed: " + e);
                }
            }
        }

        private void reportCallState(int callIndex, CallStateManaged state, string reason)
        {
            CallStateChangedInfoManaged info = new CallStateChangedInfoManaged();
            info.callIndex = callIndex;
            info.state = state;
            info.reason = reason;
            info.meetingId = "";
            info.vcnumber = "";
            post(() => mObserver.onCallStateUpdated(info));
        }

        private static int readCallIndex(string json)
        {
            if (json == null)
                return -1;
            Match m = Regex.Match(json, "\"call_index\"\\s*:\\s*(-?\\d+)");
            return m.Success ? int.Parse(m.Groups[1].Value) : -1;
        }

        private void connectCall(string json)
        {
            int callIndex = readCallIndex(json);
            if (callIndex < 0)
                callIndex = generateCallIndex();
            lock (mLock)
            {
                mCalls[callIndex] = true;
            }
            reportCallState(callIndex, CallStateManaged.CALL_STATE_CONNECTING, "");
            reportCallState(callIndex, CallStateManaged.CALL_STATE_CONNECTED, "");
        }

        // calls
        public int generateCallIndex()
        {
            return Interlocked.Increment(ref mLastCallIndex);
        }

        public void startCall(string json)
        {
            connectCall(json);
        }

        public void acceptCall(string json)
        {
            connectCall(json);
        }

        public void endCall(int callIndex, string reason)
        {
            lock (mLock)
            {
                if (!mCalls.Remove(callIndex))
                    return;
                mDualStreams.Remove(callIndex);
            }
            reportCallState(callIndex, CallStateManaged.CALL_STATE_DISCONNECTED, reason ?? "");
        }

        public void addOtherCallee(string json) { }
        public void cancelAddCallee(string json) { }
        public void changeCallMode(int callIndex, int callMode) { }
        public void setForcedFocus(int callIndex, bool isFocus) { }
        public void dialDtmf(int callIndex, string peerUri, string content) { }
        public void notifyCallMsgReceived(string sigMsg, bool isSurv) { }
        public void notifyNetworkChanged(string ipAddr, int networkType, string netKey) { }
        public void orientationChanged(int orientation) { }
        public void farEndHardwareControl(int participantId, FECCCommandMananged command, int angle) { }
        public void requestStartRecording(int callIndex, string remoteUri, bool isLocal) { }
        public void requestStopRecording(int callIndex, string remoteUri) { }
        public void validateSocksProxy(string ip, int port, string username, string password) { }

        public void mute(int callIndex, MediaMuteTypeManaged type, bool mute)
        {
            lock (mLock)
            {
                mMuteState[callIndex + ":" + type] = mute;
            }
        }

        // dual stream, whiteboard, annotation
        public void dualStreamStart(int callIndex, DualStreamModeManaged mode, DualStreamTypeManaged type)
        {
            lock (mLock)
            {
                if (!mCalls.ContainsKey(callIndex))
                    return;
                mDualStreams[callIndex] = mode;
            }
            post(() => mObserver.onDualStreamStateChanged(callIndex, DualStreamStateManaged.Sending, mode, default(DualStreamReasonManaged)));
        }

        public void dualStreamStop(int callIndex, DualStreamModeManaged mode, DualStreamTypeManaged type)
        {
            lock (mLock)
            {
                if (!mDualStreams.Remove(callIndex))
                    return;
            }
            post(() => mObserver.onDualStreamStateChanged(callIndex, DualStreamStateManaged.Idle, mode, default(DualStreamReasonManaged)));
        }

        public void setDualStreamSupport(bool support) { }
        public void setContentSupport(bool support) { }
        public void whiteboardStart(int callIndex, string data) { }
        public void whiteboardStop(int callIndex) { }
        public void annotationStart(int callIndex) { }
        public void annotationStop(int callIndex) { }

        // layout and roster
        public void setLayoutConfig(LayoutModeManaged mode, UILayoutResourceManaged[] resources)
        {
            mLayoutMode = mode;
            mLayoutResources = resources ?? new UILayoutResourceManaged[0];
        }

        public void setLayoutForceTarget(uint participantId) { }
        public void requestLayoutInfo() { }

        public void toggleCustomLayout(bool enabled, bool needRoster)
        {
            mCustomLayoutEnabled = enabled;
        }

        public void customLayout(CustomLayoutInfoManaged layoutInfo)
        {
            mCustomLayout = layoutInfo;
        }

        public void requestRoster(int startIndex, int length) { }
        public void subscribeRoster(string[] devices) { }
        public void setExStreamUIResource(IntPtr view) { }
        public void setVAProcessor4Encoder(IntPtr[] vaPool) { }
        public void setHWCodecFramework(HWCodecFrameworkManaged framework) { }

        // statistics: the stand-in has no media, so all zeros
        public void getStatistics(XYSDKStatisticsManaged sta)
        {
            if (sta == null)
                return;
            sta.staARX = sta.staATX = sta.staCARX = sta.staCATX = sta.staCVRX = sta.staCVTX = "0";
            sta.staDBA = sta.staETC = sta.staVRX = sta.staVTX = "0";
            sta.staRoster = "";
        }

        public string getStatisticsInfo()
        {
            return "";
        }

        public string getSurvStatistics()
        {
            return "";
        }

        // config and audio
        public void setConfig(string json)
        {
            mConfig = json;
        }

        public void setAudioLpbSupported(bool supported) { }
        public void setAudioPeakMeterEnabled(bool enabled) { }
        public void setAELoggingFolder(string folder) { }
        public void setAudioConfigPath(string path) { }
        public void setAudioFeatures(uint loopback, uint featureMask, uint reserved) { }
        public void setAudioInputConfig(AudioInputIndexManaged index, AudioInputConfigManaged config) { }
        public void setAudioInDRCParam(int gain) { }
        public void setAudioDeviceParam(AudioDeviceTypeManaged type, AudioDeviceParamManaged param) { }
        public void notifyAudioDeviceEvent(AudioDeviceTypeManaged type, AudioDeviceEventManaged evt) { }
        public void setMicArrayProcess(MicArrayProcessManaged processingMode, int param) { }
        public void setFilterBankDelayMode(uint mode) { }
        public void setSpkSampleRate(int sampleRate) { }
        public void enableAEDumper(string path, uint capacityInMB) { }
        public void disableAEDumper() { }
        public void markAEDumper() { }
        public void setMediaDumpMask(uint dumpMask) { }
        public void saveDump() { }
        public void enableVideoInputAbnormalCheck(bool enabled) { }

        public string audioDiagnoseProcess(string wavPath, bool isReverbEn, bool isClockDriftEn)
        {
            return "";
        }

        // media file sharing
        public void mediaFilePrepare(string fileName, float volume)
        {
            mMediaFileName = fileName;
            mMediaFileVolume = volume;
            mMediaFilePosition = 0;
            MediaFileInfoManaged fileInfo = new MediaFileInfoManaged();
            getMediaFileType(fileName, fileInfo);
            MediaFileEventArgMananged arg = new MediaFileEventArgMananged();
            arg.eventType = fileInfo.type == MediaFileTypeManaged.MFTM_NONE ? MediaFileEventTypeMananged.MF_Prepare_Error : MediaFileEventTypeMananged.MF_Prepare_Success;
            arg.hasAudio = fileInfo.type == MediaFileTypeManaged.MEDIAFILE_AUDIO || fileInfo.type == MediaFileTypeManaged.MEDIAFILE_AUDIO_VIDEO;
            arg.hasVideo = fileInfo.type == MediaFileTypeManaged.MEDIAFILE_AUDIO_VIDEO || fileInfo.type == MediaFileTypeManaged.MEDIAFILE_PICTURE;
            post(() => mObserver.onMediaFileEvent(arg));
        }

        public void mediaFileStart() { }
        public void mediaFilePause() { }
        public void mediaFileStop() { }

        public void mediaFileSeek(long position)
        {
            mMediaFilePosition = position;
        }

        public void mediaFileAdjustVolume(float volume)
        {
            mMediaFileVolume = volume;
        }

        public void mediaFileRelease()
        {
            mMediaFileName = null;
        }

        public void setMediaFileShareOnlyMode() { }

        // the stand-in decodes nothing: the type follows the file name's extension, the size stays unknown (0)
        public void getMediaFileType(string fileName, MediaFileInfoManaged fileInfo)
        {
            string ext = string.IsNullOrEmpty(fileName) ? "" : System.IO.Path.GetExtension(fileName).ToLowerInvariant();
            switch (ext)
            {
                case "":
                    fileInfo.type = MediaFileTypeManaged.MFTM_NONE;
                    break;
                case ".mp3":
                case ".wav":
                case ".wma":
                    fileInfo.type = MediaFileTypeManaged.MEDIAFILE_AUDIO;
                    break;
                case ".jpg":
                case ".jpeg":
                case ".png":
                case ".bmp":
                    fileInfo.type = MediaFileTypeManaged.MEDIAFILE_PICTURE;
                    break;
                default:
                    fileInfo.type = MediaFileTypeManaged.MEDIAFILE_AUDIO_VIDEO;
                    break;
            }
        }

        // external streams and surveillance
        public void startExStreamManager(string ip, int port) { }
        public void stopExStreamManager() { }
        public void stopActiveExStream() { }
        public void startSurveillances(string ipcJson) { }
        public void stopSurveillances(string ipcJson) { }

        public void shutdown()
        {
            lock (mLock)
            {
                mShutdown = true;
                mPending.Clear();
                mCalls.Clear();
            }
        }
    }
}
