// Stands in for the native engine WinXYSDK.dll: its media side (devices, cameras, capture, rendering). No native
// code and no media: setters keep their values and getters answer them; the device lists name the stand-in's own
// devices (two cameras, a microphone, a speaker); the monitor list names the machine's screens, without thumbnails.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

namespace WinXYSDK
{
    public class NativeMedia
    {
        private const string CameraName = "WinXYSDK Stand-in Camera";
        private const string MicrophoneName = "WinXYSDK Stand-in Microphone";
        private const string SpeakerName = "WinXYSDK Stand-in Speaker";

        private static readonly object sLock = new object();
        private static NativeMedia sInstance;

        private INativeMediaCallbacks mObserver;
        private readonly object mLock = new object();
        private readonly Dictionary<string, int[]> mCameraValues = new Dictionary<string, int[]>();
        private readonly Dictionary<VideoCaptureOrdinalManaged, bool[]> mFlipping = new Dictionary<VideoCaptureOrdinalManaged, bool[]>();
        private readonly Dictionary<VideoCaptureOrdinalManaged, VideoCaptureCapabilityManaged> mCapLimits = new Dictionary<VideoCaptureOrdinalManaged, VideoCaptureCapabilityManaged>();
        private readonly Dictionary<MediaDevTypeManaged, string> mChosen = new Dictionary<MediaDevTypeManaged, string>();
        private readonly IntPtr[] mRenderPool = new IntPtr[0];
        private int mSpeakerVolume = 100;
        private bool mSpeakerMute = false;
        private float mSpeakerScaler = 1.0f;
        private int mMicVolume = 0;

        public static NativeMedia GetInstance()
        {
            lock (sLock)
            {
                if (sInstance == null)
                    sInstance = new NativeMedia();
                return sInstance;
            }
        }

        public bool Startup(INativeMediaCallbacks observer, bool enable, int maxRecvVideo, bool useIntelMediaSDK, IconDataManaged icon)
        {
            mObserver = observer;
            return true;
        }

        public void Shutdown()
        {
            mObserver = null;
        }

        public bool IsIntelMediaSDKAvailable()
        {
            return false;
        }

        // devices
        public MediaDevInfoManaged[] GetDevList(MediaDevTypeManaged type)
        {
            switch (type)
            {
                case MediaDevTypeManaged.VIDEO_CAPTURE:
                    return new MediaDevInfoManaged[] { device(CameraName + " 1", false), device(CameraName + " 2", false) };
                case MediaDevTypeManaged.AUDIO_CAPTURE:
                    return new MediaDevInfoManaged[] { device(MicrophoneName, true) };
                default:
                    return new MediaDevInfoManaged[] { device(SpeakerName, true) };
            }
        }

        private static MediaDevInfoManaged device(string name, bool audio)
        {
            MediaDevInfoManaged info = new MediaDevInfoManaged();
            info.devFriendlyName = name;
            info.symbolicLink = "stand-in:" + name;
            info.audioDevInfo.bCommunicationsRole = audio;
            return info;
        }

        public DisplayDevInfoManaged[] GetDisplayDevList()
        {
            return new DisplayDevInfoManaged[0];
        }

        public void ChooseDev(ChooseDevParamManaged param)
        {
            lock (mLock)
            {
                mChosen[param.devType] = param.symbolicLink;
            }
        }

        public bool SetDefaultAudioPlaybackDevice(string symbolicLink)
        {
            return true;
        }

        public void EnableMicStatusEstimate(bool enable) { }
        public void EnableListenTest(bool listen) { }

        // speaker and microphone
        public void SetSpeakerVolume(int volume)
        {
            mSpeakerVolume = volume;
        }

        public int GetSpeakerVolume()
        {
            return mSpeakerVolume;
        }

        public void SetSpeakerMute(bool mute)
        {
            mSpeakerMute = mute;
        }

        public float GetSpeakerEndpointVolumeScaler()
        {
            return mSpeakerScaler;
        }

        public void SetSpeakerEndpointVolumeScaler(float level)
        {
            mSpeakerScaler = level;
        }

        public void SetMicEndpointVolume(int volumeDB)
        {
            mMicVolume = volumeDB;
        }

        public AudioDeviceEventManaged GetAudioDeviceVolume(AudioDeviceTypeManaged type)
        {
            return new AudioDeviceEventManaged();
        }

        public float GetCapturePeakMeter(AudioEndpointOrdinalManaged ordinal)
        {
            return 0;
        }

        public float GetRenderPeakMeter()
        {
            return 0;
        }

        public AudioMeterInfoManaged[] GetRemoteAudioMeters()
        {
            return new AudioMeterInfoManaged[0];
        }

        public void SetAudioSpeakerPosition(string position) { }
        public void StartPlayRing(string wavfile, int loopTimes) { }
        public void StopPlayRing() { }
        public void AddAudioCaptureStream(string sourceId, bool isContent) { }
        public void RemoveAudioCaptureStream(string sourceId, bool isContent) { }
        public void AddAudioRenderStream(string sourceId, bool isContent) { }
        public void RemoveAduioRenderStream(string sourceId, bool isContent) { }

        // cameras
        public void StartCamera(VideoCaptureOrdinalManaged ordinal) { }
        public void StopCamera(VideoCaptureOrdinalManaged ordinal) { }
        public void SelectVideoInput(VideoStreamTypeManaged streamType, VideoCaptureOrdinalManaged videoInput) { }
        public void SetXYLinkVGA_DVIFormat(VideoCaptureOrdinalManaged videoInput, XYLinkVGAFormatManaged fmt) { }
        public void SetVideoCaptureLatency(VideoCaptureOrdinalManaged ordinal, int latency) { }
        public void SetLocalPreviewFlipping(VideoCaptureOrdinalManaged ordinal, bool flipping) { }
        public void SetLocalPreviewLabel(VideoCaptureOrdinalManaged ordinal, string label) { }
        public void ShowLocalPreviewMuteIcon(VideoCaptureOrdinalManaged ordinal, bool show) { }
        public void AddVideoCapRequest(string sourceId, bool isContent, int width, int height, int frameRate) { }
        public void RemoveVideoCapRequest(string sourceId, bool isContent) { }

        public void SetCameraCapabilityLimit(VideoCaptureOrdinalManaged ordinal, VideoCaptureCapabilityManaged cap)
        {
            lock (mLock)
            {
                mCapLimits[ordinal] = cap;
            }
        }

        public VideoCaptureCapabilityManaged GetMaxCameraCapability(VideoCaptureOrdinalManaged ordinal)
        {
            lock (mLock)
            {
                VideoCaptureCapabilityManaged cap;
                if (mCapLimits.TryGetValue(ordinal, out cap))
                    return cap;
            }
            VideoCaptureCapabilityManaged max = new VideoCaptureCapabilityManaged();
            max.width = 1280;
            max.height = 720;
            max.frameRate = 30;
            return max;
        }

        private bool getRange(out int minVal, out int maxVal, out int step, out int defaultVal, out bool supportAuto)
        {
            minVal = 0;
            maxVal = 100;
            step = 1;
            defaultVal = 50;
            supportAuto = true;
            return true;
        }

        private bool getValue(string key, out int val, out bool isAuto)
        {
            lock (mLock)
            {
                int[] held;
                if (mCameraValues.TryGetValue(key, out held))
                {
                    val = held[0];
                    isAuto = held[1] != 0;
                    return true;
                }
            }
            val = 50;
            isAuto = true;
            return true;
        }

        private bool setValue(string key, int val, bool isAuto)
        {
            lock (mLock)
            {
                mCameraValues[key] = new int[] { val, isAuto ? 1 : 0 };
            }
            return true;
        }

        public bool CameraControl_GetRange(VideoCaptureOrdinalManaged ordinal, CameraControlProperty property, out int minVal, out int maxVal, out int step, out int defaultVal, out bool supportAuto)
        {
            return getRange(out minVal, out maxVal, out step, out defaultVal, out supportAuto);
        }

        public bool CameraControl_GetValue(VideoCaptureOrdinalManaged ordinal, CameraControlProperty property, out int val, out bool isAuto)
        {
            return getValue(ordinal + ":" + property, out val, out isAuto);
        }

        public bool CameraControl_SetValue(VideoCaptureOrdinalManaged ordinal, CameraControlProperty property, int val, bool isAuto)
        {
            return setValue(ordinal + ":" + property, val, isAuto);
        }

        public bool CameraVideoProcAmp_GetRange(VideoCaptureOrdinalManaged ordinal, VideoProcAmpProperty property, out int minVal, out int maxVal, out int step, out int defaultVal, out bool supportAuto)
        {
            return getRange(out minVal, out maxVal, out step, out defaultVal, out supportAuto);
        }

        public bool CameraVideoProcAmp_GetValue(VideoCaptureOrdinalManaged ordinal, VideoProcAmpProperty property, out int val, out bool isAuto)
        {
            return getValue(ordinal + ":" + property, out val, out isAuto);
        }

        public bool CameraVideoProcAmp_SetValue(VideoCaptureOrdinalManaged ordinal, VideoProcAmpProperty property, int val, bool isAuto)
        {
            return setValue(ordinal + ":" + property, val, isAuto);
        }

        public bool CameraControl_SetFlipping(VideoCaptureOrdinalManaged ordinal, bool bMirror, bool bFlip)
        {
            lock (mLock)
            {
                mFlipping[ordinal] = new bool[] { bMirror, bFlip };
            }
            return true;
        }

        public bool CameraControl_GetFlipping(VideoCaptureOrdinalManaged ordinal, out bool bMirror, out bool bFlip)
        {
            lock (mLock)
            {
                bool[] held;
                if (mFlipping.TryGetValue(ordinal, out held))
                {
                    bMirror = held[0];
                    bFlip = held[1];
                    return true;
                }
            }
            bMirror = false;
            bFlip = false;
            return true;
        }

        // video rendering
        public IntPtr[] GetRenderPool()
        {
            return mRenderPool;
        }

        public IntPtr GetExStreamRender()
        {
            return IntPtr.Zero;
        }

        public IntPtr[] GetVAProcessorPool()
        {
            return null;
        }

        public void UpdateVideoStreams(VideoStreamInfoManaged[] streams) { }
        public void SetVideoBkColor(byte r, byte g, byte b) { }

        public FrameworkElement GetVideoElement(string videoSourceId)
        {
            return new Grid();
        }

        public FrameworkElement GetVideoElement4Camera(VideoCaptureOrdinalManaged ordinal)
        {
            return new Grid();
        }

        public FrameworkElement GetVideoElement4MediaFile()
        {
            return new Grid();
        }

        public FrameworkElement GetVideoElement4ExStream()
        {
            return new Grid();
        }

        public void StartMediafileRendering() { }
        public void StopMediafileRendering() { }

        // screen and application capture
        public void StartScreenCapture() { }
        public void StopScreenCapture() { }
        public void SetLoopbackCaptureAsContent(bool enable) { }

        // one entry for each of the machine's screens, named and placed as Windows Forms sees them
        public MonitorInfoManaged[] GetMonitorList()
        {
            System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
            MonitorInfoManaged[] monitors = new MonitorInfoManaged[screens.Length];
            for (int i = 0; i < screens.Length; i++)
            {
                monitors[i] = new MonitorInfoManaged();
                monitors[i].monitorName = screens[i].DeviceName;
                monitors[i].monitorRect = screens[i].Bounds;
            }
            return monitors;
        }

        public void SelectMonitorToShare(string monitorName) { }
        public void SelectMonitorByRect(Rectangle rect) { }

        public AppInfoManaged[] GetTopLevelAppList()
        {
            return new AppInfoManaged[0];
        }

        public bool SelectAppWindowToShare(IntPtr hAppMain)
        {
            return true;
        }

        public void AppSharingIgnoreCoveredWindow(IntPtr hCoveredWnd, bool ignore) { }

        // external media input
        public void EnabelExternalMediaInput(bool externalPeopleVideo, bool externalPeopleAudio, bool externalContentVideo, bool externalContentAudio) { }

        public bool InputExternalVideoData(ExternalVideoData videoData)
        {
            return true;
        }

        public bool InputExternalAudioData(ExternalAudioData audioData)
        {
            return true;
        }
    }
}
