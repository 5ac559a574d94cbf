// Stands in for the native engine WinXYSDK.dll: the data types of its managed face, plain classes with public fields.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace WinXYSDK
{
    public delegate void LogCallbackManaged(int level, string tag, string text);

    public class WinXYSDKParamManaged
    {
        public string logpath;
        public int logLevel;
        public int sysType;
        public string galvelioMachineType;
        public string deviceModel;
        public string osVersion;
        public string swVersion;
        public string hwVersion;
        public string mpDebugFodler;
        public uint mpDebugMask;
        public string recordingStorageFolder;
        public string sdkFolder;
    }

    public class IconDataManaged
    {
        public IntPtr data;
    }

    public class UILayoutResourceManaged
    {
        public IntPtr viewId;
    }

    public class AudioInputConfigManaged
    {
    }

    public class AudioDeviceEventManaged
    {
    }

    public class AudioDeviceParamManaged
    {
    }

    public class AudioMeterInfoManaged
    {
        public string dataSourceID;
        public float meter;
    }

    public class VideoCaptureCapabilityManaged
    {
        public float frameRate;
        public int width;
        public int height;
    }

    public class AudioDevInfoManaged
    {
        public bool bCommunicationsRole;
    }

    public class MediaDevInfoManaged
    {
        public string devFriendlyName;
        public string symbolicLink;
        public AudioDevInfoManaged audioDevInfo = new AudioDevInfoManaged();
    }

    public class DisplayDevInfoManaged
    {
    }

    public class ChooseDevParamManaged
    {
        public MediaDevTypeManaged devType;
        public string symbolicLink;
        public VideoCaptureOrdinalManaged vidCapOrdinal;
    }

    public class CustomLayoutElementManaged
    {
        public uint participantId;
        public uint width;
        public uint height;
        public LayoutPriorityManaged priority;
        public VideoQualityManaged quality;
    }

    public class CustomLayoutInfoManaged
    {
        public string layoutMode;
        public CustomLayoutElementManaged[] layoutElements;
    }

    public class XYSDKStatisticsManaged
    {
        public string staARX = "";
        public string staATX = "";
        public string staCARX = "";
        public string staCATX = "";
        public string staCVRX = "";
        public string staCVTX = "";
        public string staDBA = "";
        public string staETC = "";
        public string staRoster = "";
        public string staVRX = "";
        public string staVTX = "";
    }

    public class MonitorInfoManaged
    {
        public string monitorName;
        public Rectangle monitorRect;
        public BitmapSource thumbnail;
    }

    public class AppInfoManaged
    {
        public string appName;
        public IntPtr hAppMainWnd;
        public uint processId;
        public BitmapSource thumbnail;
    }

    public class MediaFileInfoManaged
    {
        public MediaFileTypeManaged type;
        public int width;
        public int height;
    }

    public class ExternalVideoData
    {
    }

    public class ExternalAudioData
    {
    }

    public class SigMsgInfoManaged
    {
        public string message;
    }

    public class CallInfoManaged
    {
        public string append;
        public bool autoAnswer;
        public string caller;
        public CallModeManaged callMode;
        public int callRate;
        public CallStateManaged callState;
        public string disconnectReason;
        public bool groupvc;
        public string meetingId;
        public string remoteDeviceType;
        public string remoteName;
        public string remoteTel;
        public string remoteURI;
        public string vcNumber;
        public PeerTypeManaged peerType;
    }

    public class CallExceptionInfoManaged
    {
        public int callIndex;
        public string exception;
    }

    public class CallStateChangedInfoManaged
    {
        public int callIndex;
        public CallStateManaged state;
        public string reason;
        public string meetingId;
        public string vcnumber;
    }

    public class RecordStateChangedManaged
    {
        public RecordingStateManaged state;
        public string reason;
        public bool isRecorded;
    }

    public class RecordStateNotifyManaged
    {
        public bool isStart;
        public string uri;
    }

    public class IMNotificationManaged
    {
        public string msg;
    }

    public class IncomingCallInfoManaged
    {
        public int callIndex;
        public CallInfoManaged callInfo;
    }

    public class VideoExceptionInfoManaged
    {
        public MediaSourceManaged dataSource;
        public bool inException;
    }

    public class ConfereeStateInfoManaged
    {
        public int callIndex;
    }

    public class CallEventReportInfoManaged
    {
        public int callIndex;
        public CallEventTypeManaged callEventType;
        public string eventContent;
    }

    public class CallReplaceInfoManaged
    {
        public int callIndex;
        public int oldCallIndex;
        public CallModeManaged callMode;
        public string newMeetingId;
        public string newRemoteUri;
        public string vcNmuber;
    }

    public class ContentStateInfoManaged
    {
        public ContentStateManaged contentState;
    }

    public class WhiteboardStateInfoManaged
    {
        public string data;
        public string reason;
    }

    public class AnnotationStateInfoManaged
    {
        public string data;
        public AnnotationStateReasonManaged reason;
    }

    public class ConfMgmtInfoManaged
    {
        public string operation;
        public string chairmanUri;
        public bool isChairmanMode;
        public string layoutMode;
        public bool muteIsDisabled;
        public bool contentIsDisabled;
        public bool feccIsDisabled;
        public bool recordIsDisabled;
        public bool whiteboardIsDisabled;
    }

    public class VideoStreamRequestInfoManaged
    {
        public string sourceId;
        public bool isContent;
        public int width;
        public int height;
        public float framerate;
    }

    public class SourceIDInfoManaged
    {
        public string sourceId;
        public bool isContent;
    }

    public class CDRContentManaged
    {
        public long timestamp;
        public string device;
    }

    public class CDREventInfoManaged
    {
        public CDRContentManaged content = new CDRContentManaged();
    }

    public class EventReportInfoManaged
    {
        public string reportInfo;
    }

    public class SDKLayoutInfoManaged
    {
        public uint participantId;
        public string remoteID;
        public string remoteName;
        public string dataSourceID;
        public bool isContent;
        public bool isAudioMute;
        public bool isVideoMute;
        public bool isActiveSpeaker;
        public DevTypeManaged remoteType;
        public uint feccOri;
        public LayoutVideoStateManaged layoutVideoState;
        public UILayoutResourceManaged layoutUIResources = new UILayoutResourceManaged();
    }

    public class LayoutChangedInfoManaged
    {
        public SDKLayoutInfoManaged[] layoutInfos = new SDKLayoutInfoManaged[0];
        public int participantsCount;
        public bool hasContent;
        public bool hasVideoContent;
        public bool showContent;
    }

    public class VideoStreamInfoManaged
    {
        public string sourceID;
        public bool bAudioMuted;
        public IntPtr viewHandle;
        public string displayName;
    }

    public class RosterElementManaged
    {
        public int pid;
        public string deviceId;
        public string deviceName;
        public DevTypeManaged deviceType;
        public bool isAudioMute;
        public bool isInRequired;
    }

    public class RosterInfoManaged
    {
        public CallModeManaged callMode;
        public int activeSpeakerPid;
        public int contentSenderPid;
        public int totalParticipants;
        public bool hasOtherParticipants;
        public bool recvingPictureContent;
        public bool recvingVideoContent;
        public Dictionary<uint, RosterElementManaged> elementsMap = new Dictionary<uint, RosterElementManaged>();
    }

    public class FacePositionInfo
    {
        public int faceId;
        public ushort left;
        public ushort top;
        public ushort right;
        public ushort bottom;
    }

    public class AIParamManaged
    {
        public uint participantId;
        public FacePositionInfo[] positionVec = new FacePositionInfo[0];
    }

    public class InspectionInfoManaged
    {
    }

    public class MicVolumeInfoManaged
    {
        public int volumeDB;
    }

    public class MicArrayBestMicInfoManaged
    {
        public int bestMic;
    }

    public class CameraOperateManaged
    {
    }

    public class MediaFileEventArgMananged
    {
        public MediaFileEventTypeMananged eventType;
        public int errorCode;
        public long position;
        public long duration;
        public bool hasAudio;
        public bool hasVideo;
        public int videoWidth;
        public int videoHeight;
        public int aspectRatioW;
        public int aspectRatioH;
    }

    public class ExStreamStateManaged
    {
    }

    public class ExStreamVideoInfoManaged
    {
    }

    public class MediaDevEventParamManaged
    {
        public MediaDevTypeManaged devType;
        public MediaDevEventManaged devEvent;
    }

    public class MediaDevErrorParamManaged
    {
    }

    public class MicConnectionStatusManaged
    {
        public int channel;
        public int status;
    }

    public class VideoCaptureDevEventParamManaged
    {
    }

    // net tool
    public class ClientParamManaged
    {
        public string serverIp;
        public ushort serverPort;
        public string gwIp;
        public ulong userId;
        public uint startBitrate;
        public uint uploadBitrate;
        public uint uploadPkgSize;
        public uint downloadBitrate;
        public uint downloadPkgSize;
        public bool isAutoDetect;
    }

    public class DetectResultDetailManaged
    {
        public int bandwidth;
        public int setBandwidth;
        public int jitter;
        public float lostRate;
        public int missorder;
        public int pktNum;
        public int rtt;
    }

    public class BwTestQualityManaged
    {
        public int recvQualityLevel;
        public int sendQualityLevel;
    }

    public class BwTestResultManaged
    {
        public BwTestQualityManaged result;
        public DetectResultDetailManaged[] sendDetail = new DetectResultDetailManaged[0];
        public DetectResultDetailManaged[] recvDetail = new DetectResultDetailManaged[0];
    }

    public class BwTestExceptionManaged
    {
        public int errorCode;
    }

    public class PingResultManaged
    {
    }

    public class PingExceptionManaged
    {
    }

    public class TracerouteResultManaged
    {
    }

    public class DisplayManaged
    {
    }

    public class StateInfoManaged
    {
        public ulong endpointId;
        public bool isSend;
    }
}
