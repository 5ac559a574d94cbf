// Stands in for the native engine WinXYSDK.dll: the callback interfaces its managed face reports through.
using System;

namespace WinXYSDK
{
    public interface IWinXYSDKCallbacks
    {
        void onCallMsgSendRequest(SigMsgInfoManaged info, bool isSurv);
        void onCallException(CallExceptionInfoManaged info);
        void onCallStateUpdated(CallStateChangedInfoManaged info);
        void onRecordingStateChanged(RecordStateChangedManaged info);
        void onRecordingStateNotification(RecordStateNotifyManaged info);
        void onIMNotification(IMNotificationManaged info);
        void onCallInvitation(IncomingCallInfoManaged info);
        void onVideoInputException(VideoExceptionInfoManaged info);
        void onConfCall(IncomingCallInfoManaged info);
        void onLiveStatusNotification(int callIndex, bool isStart, string uri);
        void onConfereeStateChanged(ConfereeStateInfoManaged info);
        void onCallEventReport(CallEventReportInfoManaged info);
        void onCallReplace(CallReplaceInfoManaged info);
        void onPictureSharingStateChanged(ContentStateInfoManaged info);
        void onWhiteboardStateChanged(WhiteboardStateInfoManaged info);
        void onAnnotationStateChanged(AnnotationStateInfoManaged info);
        void onSocksProxyValidateCompleted(string errorCode);
        void onConfMgmtStateChanged(ConfMgmtInfoManaged info);
        void onVideoSourceRequested(VideoStreamRequestInfoManaged info);
        void onVideoSourceReleased(SourceIDInfoManaged info);
        void onAudioSourceRequested(SourceIDInfoManaged info);
        void onAudioSourceReleased(SourceIDInfoManaged info);
        void onAudioSinkRequested(SourceIDInfoManaged info);
        void onAudioSinkReleased(SourceIDInfoManaged info);
        void onCDRReport(CDREventInfoManaged info);
        void onEventReport(EventReportInfoManaged info);
        void onVideoStreamChanged(LayoutChangedInfoManaged info);
        void onHoldMedia(int callIndex, bool onHold);
        void onNetworkIndicatorLevel(int level);
        void onRosterChanged(RosterInfoManaged rosterInfo);
        void onFileReady();
        void onRecordExpired();
        void onFaceDetected();
        void onMotionDetected();
        void onHowlingDetected();
        void onAiFaceRecv(AIParamManaged info);
        void onBroadcastRecv(string info);
        void onInspectionInfoChange(InspectionInfoManaged info);
        void onMicClippingDetected();
        void onSetMicVolumeRequest(MicVolumeInfoManaged info);
        void onMicArrayBestMicChanged(MicArrayBestMicInfoManaged info);
        void onUdpBlockReport();
        void onStartMotor(CameraOperateManaged info);
        void onStopMotor();
        void onStopTiltCamera();
        void onStopZoom();
        void onUploadFile();
        void onEVBiasChange();
        void onEVBiasReset();
        void onVideoStatusChange();
        void onRelayInfoChanged();
        void onMediaException();
        void onDummyKeyFrameRequest();
        void onMediaFileEvent(MediaFileEventArgMananged arg);
        void onDualStreamStateChanged(int callIndex, DualStreamStateManaged state, DualStreamModeManaged mode, DualStreamReasonManaged reason);
        void onExStreamStateChanged(ExStreamStateManaged info);
        void onExStreamVideoReceived(ExStreamVideoInfoManaged info);
        void onExStreamVideoRemoved(ExStreamVideoInfoManaged info);
        void onSurveillanceLayoutInfoChanged(string layoutStr);
        void onVideoInputAbnormalDetected(bool bFrozen, bool bPureColor);
    }

    public interface INativeMediaCallbacks
    {
        void onAudioVolumeChanged(AudioDeviceTypeManaged type, bool changedBySelf);
        void onMediaDeviceChanged(MediaDevEventParamManaged evtParam);
        void onCameraCardHasContent(bool hasContent);
        void onMediaDeviceError(MediaDevErrorParamManaged errParam);
        void onAudioDeviceReset(AudioDeviceTypeManaged type, AudioDeviceParamManaged param);
        void onMicConnectionStatusChanged(MicConnectionStatusManaged statusParam);
        void onVideoCaptureEvent(VideoCaptureDevEventManaged evt, VideoCaptureDevEventParamManaged param);
        void OnAppWindowCaptureState(bool isClosed, bool isOccluded);
    }

    public interface IWinNetToolCallbacks
    {
        void oBwTestResult(BwTestResultManaged result);
        void onPingResult(PingResultManaged result);
        void onDisplay(DisplayManaged display);
        void onTracerouteResult(TracerouteResultManaged result);
        void onPingException(PingExceptionManaged exception);
        void onBwTestException(BwTestExceptionManaged exception);
        void onStatInfo(StateInfoManaged stateInfo);
        void onComplete();
    }
}
