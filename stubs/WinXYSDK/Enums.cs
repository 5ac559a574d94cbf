// Stands in for the native engine WinXYSDK.dll: the enums of its managed face, with the values its callers use,
// one name per value. Where no value is named for "none", the enums start at 1 so that a default value names none.
namespace WinXYSDK
{
    public enum CallStateManaged
    {
        CALL_STATE_MANAGED_NONE,
        CALL_STATE_DIALED,
        CALL_STATE_CONNECTING,
        CALL_STATE_Outgoing_Ringback_Generated,
        CALL_STATE_Incoming_Received,
        CALL_STATE_CONNECTED,
        CALL_STATE_DISCONNECTING,
        CALL_STATE_DISCONNECTED,
        CALL_STATE_FAILED
    }

    // numbered like the program's UIDialType (ContentOnly, AudioVideo, MeetingMgr, Audio), which CustomLayoutMgr compares with it
    public enum CallModeManaged
    {
        CALLMODE_CHAT = 0,
        CALLMODE_AUDIOVIDEO = 1,
        CALLMODE_AUDIO = 3
    }

    public enum ContentStateManaged
    {
        CONTENT_STATE_SENDING = 1,
        CONTENT_STATE_RECVING
    }

    public enum PeerTypeManaged
    {
    }

    public enum DualStreamModeManaged
    {
        kDualStreamNone,
        DUAL_STREAM_MODE_PICTURE_ONLY,
        DUAL_STREAM_MODE_FRAME_RATE_PRIORITY,
        DUAL_STREAM_MODE_SHARPNESS_FRAME_RATE_PRIORITY,
        DUAL_STREAM_MODE_AUDIO_ONLY,
        DUAL_STREAM_MODE_BOTH,
        kDualStreamMode_BFCP,
        kDualStreamMaxMain,
        kDualStreamMaxDualStream,
        ContentReceive,
        ContentReceiveAndSend,
        DSA_HOST_StManaged
    }

    public enum DualStreamTypeManaged
    {
        MainStream = 1,
        DUAL_STREAM_TYPE_SCREENCAPTURE,
        DUAL_STREAM_TYPE_MEDIA,
        SHARES_CONTENT,
        kMediaUrl,
        kLocalCameraAndLocalRecv
    }

    public enum DualStreamStateManaged
    {
        Idle,
        Negotiate,
        Sending,
        Receiving,
        Concel,
        RefuseConversationWSNotReady
    }

    public enum DualStreamReasonManaged
    {
    }

    public enum MediaDevTypeManaged
    {
        AUDIO_CAPTURE = 1,
        AUDIO_RENDER,
        VIDEO_CAPTURE
    }

    public enum MediaDevEventManaged
    {
        MEDIADEVICE_ADDED = 1,
        REMOVED,
        MEDIADEVICE_DEFAULT_CHANGED,
        MEDIADEVICE_STATE_CHANGED
    }

    public enum VideoCaptureOrdinalManaged
    {
        CAMERA1,
        VIDEOCAPTUREORDINAL_SENDEX
    }

    public enum VideoStreamTypeManaged
    {
        kSPVideoStreamMain
    }

    public enum AudioDeviceTypeManaged
    {
        AUDIO_CAPTURE_DEVICE_MIC = 1,
        AUDIO_PLAYBACK_DEVICE_SPEAKER
    }

    public enum AudioEndpointOrdinalManaged
    {
        eMultimedia,
        COMMUNICATIONS
    }

    public enum AudioInputIndexManaged
    {
    }

    public enum CallEventTypeManaged
    {
        CallEventType_UserSetMuteByAdmin = 1
    }

    public enum RecordingStateManaged
    {
        RecordingState_Started = 1,
        RecordingState_Stopted
    }

    public enum MediaSourceManaged
    {
        VIDEO_SOURCE_CAM = 1,
        VIDEO_SOURCE_CAM_SHARE
    }

    public enum LayoutVideoStateManaged
    {
        LAYOUT_VIDEO_STATE_ACTIVE = 1
    }

    public enum LayoutModeManaged
    {
        kLayoutMode_TraditionalView
    }

    public enum LayoutPriorityManaged
    {
        PRIORITY_HIGHEST_BELOW = 1,
        PRIORITY_HIGH
    }

    public enum VideoQualityManaged
    {
        QUALITY_MEDIUM = 1,
        QUALITY_BELOW_HIGH,
        QUALITY_HIGH
    }

    public enum DevTypeManaged
    {
        DEV_TYPE_TVBOX_HARDWARE = 1,
        CHAIRMANVENUEDEV
    }

    public enum AnnotationStateReasonManaged
    {
        ParticipantStartAnnotation = 1
    }

    public enum FECCCommandMananged
    {
        eFECC_STOP,
        eFECC_LEFT,
        eFECC_RIGHT,
        eFECC_LEFTRIGHT,
        eFECC_RIGHTLEFT,
        eFECC_TOP,
        eFECC_BOTTOM,
        eFECC_TOPBOTTOM,
        eFECC_BOTTOMTOP,
        eFECC_VERTICALSTOP,
        eFECC_ZOOMIN,
        eFECC_ZOOMOUT,
        eFECC_ZOOMINOUT,
        eFECC_ZOOMOUTIN,
        eFECC_ZOOMSTOP
    }

    public enum HWCodecFrameworkManaged
    {
        kMediaSDK = 1
    }

    public enum MediaFileEventTypeMananged
    {
        MF_Prepare_Success = 1,
        MF_Prepare_Error,
        MF_Track_Error
    }

    public enum MediaFileTypeManaged
    {
        MFTM_NONE,
        MEDIAFILE_AUDIO,
        MEDIAFILE_AUDIO_VIDEO,
        MEDIAFILE_PICTURE,
        MEDIAFILE_AUDIO_VIDEO_PICTURE
    }

    public enum MediaMuteTypeManaged
    {
        kMute_AudioStream,
        kMute_VideoStream
    }

    public enum MicArrayProcessManaged
    {
        kMicArrayProcessing_OFF,
        kMicArrayProcessing_FIXED
    }

    public enum NetworkTypeManaged
    {
        NETWORK_TYPE_UNKNOWN,
        NETWORK_TYPE_ETHERNET
    }

    public enum XYLinkVGAFormatManaged
    {
    }

    public enum CameraControlProperty
    {
    }

    public enum VideoProcAmpProperty
    {
    }

    public enum VideoCaptureDevEventManaged
    {
    }
}
