// Stands in for the native engine WinXYSDK.dll: the call engine of its managed face. No native code and no media:
// calls keep the state they are given; a started or accepted call reports connecting, then (once the far end has
// answered through the signalling of Signalling.cs and the program has handled connecting) connected, with the called
// number as vcnumber (and the cloud's meetingId for a meeting), and the far end's video as a one-participant layout
// with camera control (and a content tile while the far end sends content), which layout requests are answered from;
// recording requests report started and stopped; a SOCKS5 proxy is really tried (connection, greeting, login);
// statistics name the current call's far end, with zero rates. No conference media is behind it: a call has one far
// end and no roster.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;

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

        private const uint FarEndParticipantId = 1;
        private const uint FarEndFeccOri = 22; // pan, tilt and zoom: what the program sets for its own camera (enableFecc)
        private const int SocksTimeout = 5000;

        private class FarEnd
        {
            public int callIndex;
            public string uri;
            public string name;
        }

        // the dispatcher of the thread that made the engine when that is a window thread (STA, as WPF's are), or null
        private readonly Dispatcher mDispatcher = Thread.CurrentThread.GetApartmentState() == ApartmentState.STA ? Dispatcher.FromThread(Thread.CurrentThread) : null;
        private int mLastCallIndex = 0;
        private readonly Dictionary<int, bool> mCalls = new Dictionary<int, bool>();
        private readonly Dictionary<int, FarEnd> mFarEnds = new Dictionary<int, FarEnd>();
        private readonly HashSet<int> mRecording = new HashSet<int>();
        private readonly Dictionary<string, bool> mMuteState = new Dictionary<string, bool>();
        private readonly Dictionary<int, DualStreamModeManaged> mDualStreams = new Dictionary<int, DualStreamModeManaged>();
        private readonly HashSet<int> mFarEndContent = new HashSet<int>();   // calls whose far end sends content (a dual stream)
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

        // a call that has connected keeps its vcnumber in its later reports (the program records the end of that call by it)
        private void reportCallState(int callIndex, CallStateManaged state, string reason)
        {
            FarEnd farEnd;
            lock (mLock)
            {
                mFarEnds.TryGetValue(callIndex, out farEnd);
            }
            CallStateChangedInfoManaged info = new CallStateChangedInfoManaged();
            info.callIndex = callIndex;
            info.state = state;
            info.reason = reason;
            info.meetingId = "";
            info.vcnumber = farEnd == null ? "" : numberOf(farEnd.uri);
            post(() => mObserver.onCallStateUpdated(info));
        }

        private static int readCallIndex(string json)
        {
            if (json == null)
                return -1;
            Match m = Regex.Match(json, "\"call_index\"\\s*:\\s*(-?\\d+)");
            return m.Success ? int.Parse(m.Groups[1].Value) : -1;
        }

        // "9100001**password@CONFERENCE" -> "9100001"
        private static string numberOf(string uri)
        {
            string number = (uri ?? "").Split('@')[0];
            int password = number.IndexOf("**");
            return password < 0 ? number : number.Substring(0, password);
        }

        // Reports the call connected to the far end remoteUri (display name remoteName), then the far end's video. As a
        // real engine's connected follows the far end's answer, it is raised once the observer has returned from the
        // reports raised before it and, where the engine was made on a window thread, once that thread's dispatcher
        // has done all its work above idle priority: the program's handling of the connecting report and the load of
        // the call window it opens (whose Loaded handler makes the timer that connected starts).
        private void reportConnected(int callIndex, string remoteUri, string remoteName, string meetingId)
        {
            postWhenIdle(() => raiseConnected(callIndex, remoteUri, remoteName, meetingId));
        }

        // a report that follows connected (a meeting's state given on joining it) waits the same way, so it comes after it
        private void postWhenIdle(Action action)
        {
            post(() =>
            {
                if (mDispatcher == null)
                    action();
                else
                    mDispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => post(action)));
            });
        }

        private void raiseConnected(int callIndex, string remoteUri, string remoteName, string meetingId)
        {
            lock (mLock)
            {
                if (!mCalls.ContainsKey(callIndex))
                    return;
                mFarEnds[callIndex] = new FarEnd { callIndex = callIndex, uri = remoteUri ?? "", name = remoteName ?? "" };
            }
            CallStateChangedInfoManaged info = new CallStateChangedInfoManaged();
            info.callIndex = callIndex;
            info.state = CallStateManaged.CALL_STATE_CONNECTED;
            info.reason = "";
            info.vcnumber = numberOf(remoteUri);
            info.meetingId = meetingId ?? "";
            mObserver.onCallStateUpdated(info);
            mObserver.onVideoStreamChanged(currentLayout());
        }

        // the far end of the latest connected call that has not ended, or null
        private FarEnd currentFarEnd()
        {
            FarEnd current = null;
            lock (mLock)
            {
                foreach (FarEnd farEnd in mFarEnds.Values)
                {
                    if (mCalls.ContainsKey(farEnd.callIndex) && (current == null || farEnd.callIndex > current.callIndex))
                        current = farEnd;
                }
            }
            return current;
        }

        // the current call's far end as a one-participant layout (the remote name base64 of UTF-8, as the engine sends it),
        // its content first while it sends one
        private LayoutChangedInfoManaged currentLayout()
        {
            FarEnd farEnd = currentFarEnd();
            if (farEnd == null)
                return null;
            SDKLayoutInfoManaged video = new SDKLayoutInfoManaged();
            video.participantId = FarEndParticipantId;
            video.remoteID = farEnd.uri;
            video.remoteName = Convert.ToBase64String(Encoding.UTF8.GetBytes(farEnd.name));
            video.dataSourceID = "call" + farEnd.callIndex + "-far-end";
            video.isActiveSpeaker = true;
            video.feccOri = FarEndFeccOri;
            video.layoutVideoState = LayoutVideoStateManaged.LAYOUT_VIDEO_STATE_ACTIVE;
            LayoutChangedInfoManaged layout = new LayoutChangedInfoManaged();
            layout.layoutInfos = new SDKLayoutInfoManaged[] { video };
            layout.participantsCount = 1;
            lock (mLock)
            {
                layout.hasContent = layout.showContent = layout.hasVideoContent = mFarEndContent.Contains(farEnd.callIndex);
            }
            if (layout.hasContent)
            {
                SDKLayoutInfoManaged content = new SDKLayoutInfoManaged();
                content.participantId = FarEndParticipantId;
                content.remoteID = farEnd.uri;
                content.remoteName = video.remoteName;
                content.dataSourceID = "call" + farEnd.callIndex + "-far-end-content";
                content.isContent = true;
                content.layoutVideoState = LayoutVideoStateManaged.LAYOUT_VIDEO_STATE_ACTIVE;
                layout.layoutInfos = new SDKLayoutInfoManaged[] { content, video };
            }
            return layout;
        }

        // a layout request is answered with the current call's layout
        private void answerLayout()
        {
            post(() =>
            {
                LayoutChangedInfoManaged layout = currentLayout();
                if (layout != null)
                    mObserver.onVideoStreamChanged(layout);
            });
        }

        // calls
        public int generateCallIndex()
        {
            return Interlocked.Increment(ref mLastCallIndex);
        }

        public void startCall(string json)
        {
            startSignalledCall(json);
        }

        public void acceptCall(string json)
        {
            acceptSignalledCall(json);
        }

        public void endCall(int callIndex, string reason)
        {
            lock (mLock)
            {
                if (!mCalls.Remove(callIndex))
                    return;
                mDualStreams.Remove(callIndex);
            }
            endSignalledCall(callIndex, reason);
            reportCallState(callIndex, CallStateManaged.CALL_STATE_DISCONNECTED, reason ?? "");
        }

        public void addOtherCallee(string json) { }
        public void cancelAddCallee(string json) { }
        public void changeCallMode(int callIndex, int callMode) { }
        public void setForcedFocus(int callIndex, bool isFocus) { }
        public void dialDtmf(int callIndex, string peerUri, string content) { }

        public void notifyCallMsgReceived(string sigMsg, bool isSurv)
        {
            onSignal(sigMsg);
        }

        public void notifyNetworkChanged(string ipAddr, int networkType, string netKey) { }
        public void orientationChanged(int orientation) { }
        public void farEndHardwareControl(int participantId, FECCCommandMananged command, int angle) { }

        public void requestStartRecording(int callIndex, string remoteUri, bool isLocal)
        {
            reportRecording(callIndex, true);
        }

        public void requestStopRecording(int callIndex, string remoteUri)
        {
            reportRecording(callIndex, false);
        }

        private void reportRecording(int callIndex, bool start)
        {
            lock (mLock)
            {
                if (!mCalls.ContainsKey(callIndex) || (start ? !mRecording.Add(callIndex) : !mRecording.Remove(callIndex)))
                    return;
            }
            RecordStateChangedManaged info = new RecordStateChangedManaged();
            info.state = start ? RecordingStateManaged.RecordingState_Started : RecordingStateManaged.RecordingState_Stopted;
            info.reason = start ? "" : "STATUS_OK";
            info.isRecorded = true;
            post(() => mObserver.onRecordingStateChanged(info));
        }

        // tries the proxy: a TCP connection, the SOCKS5 greeting (RFC 1928) and, with a user, its login (RFC 1929)
        public void validateSocksProxy(string ip, int port, string username, string password)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                string code = trySocksProxy(ip, port, username, password);
                post(() => mObserver.onSocksProxyValidateCompleted(code));
            });
        }

        private static string trySocksProxy(string ip, int port, string username, string password)
        {
            bool login = !string.IsNullOrEmpty(username);
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    if (!client.ConnectAsync(ip, port).Wait(SocksTimeout))
                        return "SOCK_ERROR_TIMEOUT";
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = SocksTimeout;
                    stream.WriteTimeout = SocksTimeout;
                    byte[] reply = exchange(stream, login ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
                    if (reply[0] != 5)
                        return "SOCK_ERROR_UNKNOWN";
                    if (reply[1] == 0)
                        return "SOCKS_ERROR_OK";
                    if (reply[1] != 2 || !login)
                        return "SOCK_ERROR_AUTH_METHOD";
                    byte[] user = Encoding.UTF8.GetBytes(username);
                    byte[] pass = Encoding.UTF8.GetBytes(password ?? "");
                    MemoryStream request = new MemoryStream();
                    request.WriteByte(1);
                    request.WriteByte((byte)user.Length);
                    request.Write(user, 0, user.Length);
                    request.WriteByte((byte)pass.Length);
                    request.Write(pass, 0, pass.Length);
                    return exchange(stream, request.ToArray())[1] == 0 ? "SOCKS_ERROR_OK" : "SOCK_ERROR_USER_PASSWORD";
                }
            }
            catch (Exception e)
            {
                SocketException socket = e.GetBaseException() as SocketException;
                if (socket == null)
                    return "SOCK_ERROR_UNKNOWN";
                if (socket.SocketErrorCode == SocketError.ConnectionRefused)
                    return "SOCK_ERROR_SERVER_REFUSED";
                // a read timeout is TimedOut on .NET Framework, WouldBlock under Mono
                bool timeout = socket.SocketErrorCode == SocketError.TimedOut || socket.SocketErrorCode == SocketError.WouldBlock;
                return timeout ? "SOCK_ERROR_TIMEOUT" : "SOCK_ERROR_NETWORK";
            }
        }

        // sends a request and reads the two-byte reply
        private static byte[] exchange(NetworkStream stream, byte[] request)
        {
            stream.Write(request, 0, request.Length);
            byte[] reply = new byte[2];
            for (int read = 0; read < reply.Length; )
            {
                int n = stream.Read(reply, read, reply.Length - read);
                if (n <= 0)
                    throw new IOException("the proxy closed the connection");
                read += n;
            }
            return reply;
        }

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
            signalContent(callIndex, "start");
            post(() => mObserver.onDualStreamStateChanged(callIndex, DualStreamStateManaged.Sending, mode, default(DualStreamReasonManaged)));
        }

        public void dualStreamStop(int callIndex, DualStreamModeManaged mode, DualStreamTypeManaged type)
        {
            lock (mLock)
            {
                if (!mDualStreams.Remove(callIndex))
                    return;
            }
            signalContent(callIndex, "stop");
            post(() => mObserver.onDualStreamStateChanged(callIndex, DualStreamStateManaged.Idle, mode, default(DualStreamReasonManaged)));
        }

        public void setDualStreamSupport(bool support) { }
        public void setContentSupport(bool support) { }

        public void whiteboardStart(int callIndex, string data)
        {
            signalDrawing(callIndex, "whiteboard", "start");
        }

        public void whiteboardStop(int callIndex)
        {
            signalDrawing(callIndex, "whiteboard", "stop");
        }

        public void annotationStart(int callIndex)
        {
            signalDrawing(callIndex, "annotation", "start");
        }

        public void annotationStop(int callIndex)
        {
            signalDrawing(callIndex, "annotation", "stop");
        }

        // layout and roster
        public void setLayoutConfig(LayoutModeManaged mode, UILayoutResourceManaged[] resources)
        {
            mLayoutMode = mode;
            mLayoutResources = resources ?? new UILayoutResourceManaged[0];
            answerLayout();
        }

        public void setLayoutForceTarget(uint participantId)
        {
            answerLayout();
        }

        public void requestLayoutInfo()
        {
            answerLayout();
        }

        public void toggleCustomLayout(bool enabled, bool needRoster)
        {
            mCustomLayoutEnabled = enabled;
            answerLayout();
        }

        public void customLayout(CustomLayoutInfoManaged layoutInfo)
        {
            mCustomLayout = layoutInfo;
            answerLayout();
        }

        public void requestRoster(int startIndex, int length) { }
        public void subscribeRoster(string[] devices) { }
        public void setExStreamUIResource(IntPtr view) { }
        public void setVAProcessor4Encoder(IntPtr[] vaPool) { }
        public void setHWCodecFramework(HWCodecFrameworkManaged framework) { }

        // statistics: the current call's far end; the stand-in has no media, so every rate is zero
        public void getStatistics(XYSDKStatisticsManaged sta)
        {
            if (sta == null)
                return;
            sta.staARX = sta.staATX = sta.staCARX = sta.staCATX = sta.staCVRX = sta.staCVTX = "0";
            sta.staDBA = sta.staETC = sta.staVRX = sta.staVTX = "0";
            FarEnd farEnd = currentFarEnd();
            string roster = farEnd == null ? "" : FarEndParticipantId + " " + farEnd.name + " (" + farEnd.uri + ")";
            sta.staRoster = Convert.ToBase64String(Encoding.UTF8.GetBytes(roster));
        }

        // the JSON of VellaLix's StatisticsInfo, or "" without a call
        public string getStatisticsInfo()
        {
            FarEnd farEnd = currentFarEnd();
            if (farEnd == null)
                return "";
            string name = jsonString(farEnd.name);
            string audioRx = "[{\"codecType\":\"\",\"disName\":" + name + ",\"actBw\":0}]";
            string videoRx = "[{\"codecType\":\"\",\"disName\":" + name + ",\"actBw\":0,\"frameRate\":0,\"resolution\":\"\",\"participantId\":\"" + FarEndParticipantId + "\"}]";
            string people = "{\"audioRxInfo\":" + audioRx + ",\"audioTxInfo\":[],\"videoRxInfo\":" + videoRx + ",\"videoTxInfo\":[]}";
            string content = "{\"audioRxInfo\":[],\"audioTxInfo\":[],\"videoRxInfo\":[],\"videoTxInfo\":[]}";
            string network = "{\"rtt\":0,\"rxDetectBw\":0,\"rxJitter\":0,\"rxLost\":0,\"txDetectBw\":0,\"txJitter\":0,\"txLost\":0}";
            return "{\"people\":" + people + ",\"content\":" + content + ",\"networkInfo\":" + network + "}";
        }

        private static string jsonString(string text)
        {
            return "\"" + (text ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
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
