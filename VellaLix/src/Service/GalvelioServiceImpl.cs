/*
 * Acts as one facade that connects a UI layer to the media SDK, the native media engine, the REST
 * client, the local database, the log uploader and the websocket managers. The constructor builds
 * these collaborators in dependency order and configures the SDK from the device type. It
 * registers this object as the callback target of both the SDK and NativeMedia. Most public
 * methods forward to a single collaborator. Methods that change the provision end with
 * updateConfig, which sends the whole provision JSON to the SDK. Callbacks from the SDK and
 * NativeMedia come back here, adjust media routing where needed, and are forwarded to the UI
 * observer by casting it to IWinXYSDKCallbacks or INativeMediaCallbacks.
 */
using log4net;
using VellaLix.Module.DataCenter;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using VellaLix.Module.WebSocket;
using VellaLix.Service.Types;
using VellaLix.Utils.Common;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows;
using WinXYSDK;
using Point = System.Windows.Point;


namespace VellaLix.Service
{
    class GalvelioServiceImpl : IGalvelioService, IWinXYSDKCallbacks, INativeMediaCallbacks
    {
        /// <summary>
        /// Static logger named with the simple class name, so every instance writes to the same
        /// logger.
        /// </summary>
        private static ILog mLogger = LogManager.GetLogger(typeof(GalvelioServiceImpl).Name);

        /// <summary>
        /// REST client that holds the Provision object. updateConfig serializes that object, so
        /// each provision setter used below goes through this field.
        /// </summary>
        RestAPI mRestAPI;
        /// <summary>
        /// Websocket access manager. It carries the SDK's outgoing signal messages and is
        /// reconnected to the push server after a SIGNAL_TIMEOUT disconnect.
        /// </summary>
        AccessMgr mAccessMgr;
        /// <summary>
        /// Media SDK instance. It receives audio settings, call control and the provision JSON, and
        /// reports back through the IWinXYSDKCallbacks methods of this object.
        /// </summary>
        WinXYSDK.WinXYSDK mXYSDK;
        /// <summary>
        /// Log uploader. Both room login methods set its mDeviceType to the model they are given.
        /// </summary>
        LogUploader mLogMgr;
        /// <summary>
        /// Native media engine obtained from NativeMedia.GetInstance. It owns capture, rendering
        /// and audio endpoints and reports device events through the INativeMediaCallbacks methods.
        /// </summary>
        NativeMedia mNativeMedia;
        /// <summary>
        /// A FakeDatabase for APPSDK, otherwise a DatabaseMgr rooted at appDataPath. Every db*
        /// method below forwards to it.
        /// </summary>
        IDatabaseMgr mDbMgr;
        /// <summary>
        /// UI observer. Callback methods cast it to IWinXYSDKCallbacks or INativeMediaCallbacks, so
        /// it must implement both; otherwise the cast throws InvalidCastException.
        /// </summary>
        IGalvelioServiceObserver mUIObserver;
        /// <summary>
        /// Whiteboard manager built on the REST client. stopWhiteboard and restLogout disconnect
        /// it, and setWebProxy reconfigures it.
        /// </summary>
        WhiteboardMgr mWhiteboardMgr;
        /// <summary>
        /// Annotation manager built on the REST client. It is disconnected by stopAnnotation and
        /// restLogout.
        /// </summary>
        AnnotationMgr mAnnotationMgr;


        /// <summary>
        /// When true, setAudioFeatures puts bit 0x8000 into the mask instead of 0x100. Only
        /// enableAEStreamAliNew changes it, and setDeviceConfig calls that.
        /// </summary>
        bool mEnableAEStreamAliNew = false; // default disable
        /// <summary>
        /// Adds bit 2 (AGC) to the audio feature mask when true. enableAGC toggles it and re-sends
        /// the mask.
        /// </summary>
        bool mEnableAGC = true;
        /// <summary>
        /// Device type that chooses the audio mask branch, the dual-stream loopback rule and
        /// whether remote names are decoded in onVideoStreamChanged.
        /// </summary>
        WinDeviceType mWinDeviceType = WinDeviceType.PC_CLIENT;
        /// <summary>
        /// Set to "BRUCE" for BRUCE devices and "DESK" for all others. startCall sends it as
        /// local_type, and GetDisplayDevList and setDeviceConfig compare it with "BRUCE".
        /// </summary>
        String mLocalCallUrlType = "";
        /// <summary>
        /// Stays -1 until startCall stores a newly generated index or onCallStateUpdated stores the
        /// index of a connected call.
        /// </summary>
        Int32 mCallIndex = -1;
        /// <summary>
        /// Set to true by startWhiteboard and reset by stopWhiteboard. Each whiteboard state change
        /// from the SDK passes it to WhiteboardMgr.
        /// </summary>
        private Boolean mWhiteboardOpenBySelf = false;
        //for appsdk
        VideoCaptureOrdinalManaged mPeopleCameraOrdinal = VideoCaptureOrdinalManaged.CAMERA1;


        /// <summary>
        /// The order of steps matters. The database comes before RestAPI, and RestAPI before the
        /// managers that take it. The SDK must exist before setAudioFeatures, which dereferences
        /// mXYSDK. The clamp of maxRecvVideoStreams must run before NativeMedia.Startup reads the
        /// provisioned limit. A value of zero or less keeps the provisioned limit unchanged.
        /// </summary>
        public GalvelioServiceImpl(IGalvelioServiceObserver galvelioObServer, String appDataPath, Boolean bDevEnv, WinDeviceType winClientType, int maxRecvVideoStreams = 0)
        {
            //set api url
            GlobalDefs.IsProductionEnv = !bDevEnv;
            mWinDeviceType = winClientType;
            // Computed once here and reused for every call, so the device type cannot change after
            // construction.
            mLocalCallUrlType = winClientType == WinDeviceType.BRUCE ? "BRUCE" : "DESK";
            //init uiObserver
            mUIObserver = galvelioObServer;
            //init database
            mDbMgr = (WinDeviceType.APPSDK == winClientType) ? (IDatabaseMgr)new FakeDatabase() : (IDatabaseMgr)new DatabaseMgr(mUIObserver, appDataPath);
            // Installs the server authentication callback on the shared HTTP connector before any
            // REST-based object is created.
            HttpConnector.initServerAuthCallback();
            // RestAPI receives the observer and the database chosen above. The log, whiteboard,
            // annotation and access managers are then built on top of it.
            mRestAPI = new RestAPI(mUIObserver, mDbMgr, winClientType);
            mLogMgr = new LogUploader(mRestAPI, mUIObserver, appDataPath, winClientType);
            mWhiteboardMgr = new WhiteboardMgr(mRestAPI, mUIObserver, winClientType, "");
            mAnnotationMgr = new AnnotationMgr(mRestAPI, mUIObserver, winClientType);

            //init webSocket
            mAccessMgr = new AccessMgr(mRestAPI, mLogMgr, mDbMgr, mUIObserver, winClientType);

            //init SDK
            WinXYSDKParamManaged param = new WinXYSDKParamManaged();
            // APPSDK writes SDK logs directly into appDataPath. Other device types use appDataPath
            // followed by \log.
            param.logpath = (winClientType == WinDeviceType.APPSDK) ? appDataPath : (appDataPath + "\\log");
            param.logLevel = 3;
            // sysType is 13 for BRUCE, 10 for APPSDK and 6 for any other device type.
            param.sysType = winClientType == WinDeviceType.BRUCE ? 13 : (winClientType == WinDeviceType.APPSDK ? 10 : 6);
            // Only DISPATCHER_CLIENT reports the machine type "WinDispatcherClient"; every other
            // type reports "PC".
            param.galvelioMachineType = winClientType == WinDeviceType.DISPATCHER_CLIENT ? "WinDispatcherClient" : "PC";
            param.deviceModel = "PC";
            param.osVersion = Environment.OSVersion.VersionString;
            param.swVersion = "1";
            param.hwVersion = "PC";
            param.mpDebugFodler = appDataPath;
            param.mpDebugMask = 0;
            param.recordingStorageFolder = ".";
            param.sdkFolder = ".";
            // Passes this object as the callback target and SdkLog.log as the SDK log sink. From
            // here on, SDK events reach the callback methods at the end of this class.
            mXYSDK = new WinXYSDK.WinXYSDK(param, this, VellaLix.Utils.Common.SdkLog.log);
            //appshare
            mXYSDK.setContentSupport(false); //no need to open this
            mXYSDK.setAudioLpbSupported(true);


            // dual stream support
            mXYSDK.setDualStreamSupport(true);
            if (winClientType == WinDeviceType.APPSDK)
            {
                // to get ASIO peak meter from SDK, so no need to use NativeMedia to get peak meter
                mXYSDK.setAudioPeakMeterEnabled(true);
            }
            // BRUCE devices also get an AE logging folder and read their audio configuration from
            // appDataPath.
            if (winClientType == WinDeviceType.BRUCE)
            {
                mXYSDK.setAELoggingFolder("d:\\");
                mXYSDK.setAudioConfigPath(appDataPath);
            }
            // Sends the first feature mask. With the defaults (AGC on, AEStreamAliNew off) it is
            // 0x74E on BRUCE and 0x3CE on other devices, as setAudioFeatures shows.
            setAudioFeatures();

            //init media
            mNativeMedia = NativeMedia.GetInstance();

            // Clamps a positive request to at most 20 and writes it into the provision. For
            // example, 25 becomes 20 and 8 stays 8, while 0 leaves the provision alone.
            if (maxRecvVideoStreams > 0)
            {
                if (maxRecvVideoStreams > 20) maxRecvVideoStreams = 20;
                mRestAPI.getProvision().maxRecvVideo = maxRecvVideoStreams;
            }
            // The same flag feeds NativeMedia.Startup and decides below whether the SDK uses the
            // hardware codec framework.
            var isIntelAvailable = mNativeMedia.IsIntelMediaSDKAvailable();
            IconDataManaged icon = null;
            // Starts native media with this object as its callback target and the provision's
            // maximum receive count. That is why the clamp above must come first.
            mNativeMedia.Startup(this, true, mRestAPI.getProvision().maxRecvVideo, isIntelAvailable, icon);
            if (icon != null && icon.data != IntPtr.Zero) System.Runtime.InteropServices.Marshal.FreeHGlobal(icon.data);

            //update UIResources
            //pc client
            if (winClientType == WinDeviceType.PC_CLIENT)
            {
                // set the local preview label from the application resources
                try
                {
                    // FindResource throws when the key is missing or when no WPF Application is
                    // running. The catch below logs the stack trace, and construction continues
                    // without a preview label.
                    var localPreviewLabel = System.Windows.Application.Current.FindResource("localPreviewLable") as string;
                    mNativeMedia.SetLocalPreviewLabel(VideoCaptureOrdinalManaged.CAMERA1, localPreviewLabel);
                }
                catch (Exception e)
                {
                    mLogger.Error(e.StackTrace);
                }
            }
            // The SDK gets one layout resource per render view from NativeMedia, each carrying
            // only its viewId, in traditional view mode. An empty render pool produces an empty
            // array.
            LayoutModeManaged mode = LayoutModeManaged.kLayoutMode_TraditionalView;
            var viewIDs = mNativeMedia.GetRenderPool();

            //for pc and appsdk, just update the number of ID
            UILayoutResourceManaged[] resource = new UILayoutResourceManaged[viewIDs.Length];
            for (int i = 0; i < viewIDs.Length; ++i)
            {
                var uiResource = new UILayoutResourceManaged();
                uiResource.viewId = viewIDs[i];
                resource[i] = uiResource;
            }
            mXYSDK.setLayoutConfig(mode, resource);

            // Only BRUCE devices give the SDK a native render target for the external stream.
            if (winClientType == WinDeviceType.BRUCE)
            {
                IntPtr exStreamUIView = mNativeMedia.GetExStreamRender();
                mXYSDK.setExStreamUIResource(exStreamUIView);
            }
            
            //update VA processor
            var vaPool = mNativeMedia.GetVAProcessorPool();
            // The encoder VA processor pool is handed to the SDK only when NativeMedia returns
            // one.
            if (vaPool != null)
            {
                mXYSDK.setVAProcessor4Encoder(vaPool);
            }

            // Switches the SDK to the kMediaSDK hardware codec framework when the Intel media SDK
            // check above succeeded. Otherwise the SDK default is left in place.
            if (isIntelAvailable)
            {
                mXYSDK.setHWCodecFramework(HWCodecFrameworkManaged.kMediaSDK);
            }
        }

        ~GalvelioServiceImpl()
        {
        }

        /// <summary>
        /// Sends the audio input configuration to the SDK unchanged; NativeMedia is not involved.
        /// </summary>
        public void setAudioInputConfig(AudioInputIndexManaged index, AudioInputConfigManaged config)
        {
            mXYSDK.setAudioInputConfig(index, config);
        }

        /// <summary>
        /// Stores the flag and rebuilds the whole mask, so the current AGC choice stays in place.
        /// The mask is re-sent even when the value is unchanged.
        /// </summary>
        private void enableAEStreamAliNew(Boolean enable)
        {
            mEnableAEStreamAliNew = enable;
            setAudioFeatures();
        }

        /// <summary>
        /// Stores the flag and re-sends the full mask through setAudioFeatures, so bit 2 follows
        /// the new value while the AEStreamAliNew bit keeps its state.
        /// </summary>
        public void enableAGC(Boolean enable)
        {
            mEnableAGC = enable;
            setAudioFeatures();
        }

        /// <summary>
        /// Builds the mask from the device type and the two flags, then sends it with first
        /// argument 1 and third argument 0. EnabelExternalMediaInput names the first argument
        /// loopback. On a non-BRUCE device with AGC on and AEStreamAliNew off,
        /// 2|4|8|64|128|0x100|0x200 gives 0x3CE; turning AEStreamAliNew on swaps 0x100 for 0x8000,
        /// giving 0x82CE.
        /// </summary>
        private void setAudioFeatures()
        {
            uint featureMask = 0;
            if (mWinDeviceType == WinDeviceType.BRUCE)
            {
                // The BRUCE mask leaves out the RB bit (128) and adds APNL (0x400). Its defaults
                // give 2|4|8|64|0x100|0x200|0x400 = 0x74E, or 0x74C with AGC off.
                featureMask =
                      (uint)(
                          (mEnableAGC ? 2 : 0) // AGC
                        | 4 //AEC1
                        | 8 //NS
                        | 64 //LE
                        | (mEnableAEStreamAliNew ? 0x8000 : 0x100) //AEC2/AS
                        //audio player low delay
                        | 0x200 //APLow
                                //setting aec NLP gain
                        | 0x400 //APNL
                    );
            }
            else
            {
                featureMask =
                      (uint)(
                          (mEnableAGC ? 2 : 0) // AGC
                        | 4 //AEC1
                        | 8 //NS
                        | 64 //LE
                        | 128 //RB
                        | (mEnableAEStreamAliNew ? 0x8000 : 0x100) //AEC2
                        | 0x200 //APLow
                    );
            }
            mXYSDK.setAudioFeatures(1, featureMask, 0);
        }

        /// <summary>
        /// Maps a boolean to the SDK mic-array mode: FIXED when enabled, OFF otherwise, with
        /// parameter -1 in both cases. setDeviceConfig uses it for non-BRUCE devices.
        /// </summary>
        private void enableBestMicSelect(Boolean isEnable)
        {
            mLogger.Info("---UI--- isEnable: " + isEnable);
            MicArrayProcessManaged processingMode = MicArrayProcessManaged.kMicArrayProcessing_OFF;
            Int32 intParam = -1;
            if (isEnable)
            {
                processingMode = MicArrayProcessManaged.kMicArrayProcessing_FIXED;
            }
            mXYSDK.setMicArrayProcess(processingMode, intParam);
        }

        /// <summary>
        /// Lets the caller choose any mic-array mode and parameter, unlike enableBestMicSelect,
        /// which allows only OFF or FIXED with -1.
        /// </summary>
        public void setMicArrayProcess(MicArrayProcessManaged processingMode, int param)
        {
            mXYSDK.setMicArrayProcess(
                    processingMode,
                    param
            );
        }

        /// <summary>
        /// setDeviceConfig calls this with 1 on BRUCE devices in place of best-mic selection.
        /// </summary>
        public void setFilterBankDelayMode(uint mode)
        {
            mXYSDK.setFilterBankDelayMode(mode);
        }

        /// <summary>
        /// Returns NativeMedia's success flag. The range values come straight from NativeMedia
        /// without being checked here.
        /// </summary>
        public bool cameraControl_GetRange(VideoCaptureOrdinalManaged ordinal, CameraControlProperty camCtrlProperty, out int minVal, out int maxVal, out int step, out int defaultVal, out bool supportAuto)
        {
            return mNativeMedia.CameraControl_GetRange(ordinal, camCtrlProperty, out minVal, out maxVal, out step, out defaultVal, out supportAuto);
        }

        public bool cameraControl_GetValue(VideoCaptureOrdinalManaged ordinal, CameraControlProperty camCtrlProperty, out int val, out bool isAuto)
        {
            return mNativeMedia.CameraControl_GetValue(ordinal, camCtrlProperty, out val, out isAuto);
        }

        /// <summary>
        /// Writes a camera control value through NativeMedia and returns its result. The SDK is not
        /// told about the change.
        /// </summary>
        public bool cameraControl_SetValue(VideoCaptureOrdinalManaged ordinal, CameraControlProperty camCtrlProperty, int val, bool isAuto)
        {
            return mNativeMedia.CameraControl_SetValue(ordinal, camCtrlProperty, val, isAuto);
        }

        public void setAudioInDRCParam(int gain)
        {
            mXYSDK.setAudioInDRCParam(gain);
        }

        /// <summary>
        /// Mirroring and flipping go to NativeMedia, and its boolean result is returned as is.
        /// </summary>
        public Boolean CameraControl_SetFlipping(
            VideoCaptureOrdinalManaged ordinal,
            Boolean bMirror,
            Boolean bFlip
        )
        {
            return mNativeMedia.CameraControl_SetFlipping(ordinal, bMirror, bFlip);
        }

        public Boolean CameraControl_GetFlipping(
            VideoCaptureOrdinalManaged ordinal,
            out Boolean bMirror,
            out Boolean bFlip
        )
        {
            return mNativeMedia.CameraControl_GetFlipping(ordinal, out bMirror, out bFlip);
        }

        /// <summary>
        /// Video proc-amp properties use the same range, get and set pattern as the camera control
        /// methods above, and are also handled only by NativeMedia.
        /// </summary>
        public bool cameraVideoProcAmp_GetRange(VideoCaptureOrdinalManaged ordinal, VideoProcAmpProperty procAmpProperty, out int minVal, out int maxVal, out int step, out int defaultVal, out bool supportAuto)
        {
            return mNativeMedia.CameraVideoProcAmp_GetRange(ordinal, procAmpProperty, out minVal, out maxVal, out step, out defaultVal, out supportAuto);
        }

        public bool cameraVideoProcAmp_GetValue(VideoCaptureOrdinalManaged ordinal, VideoProcAmpProperty procAmpProperty, out int val, out bool isAuto)
        {
            return mNativeMedia.CameraVideoProcAmp_GetValue(ordinal, procAmpProperty, out val, out isAuto);
        }

        public bool cameraVideoProcAmp_SetValue(VideoCaptureOrdinalManaged ordinal, VideoProcAmpProperty procAmpProperty, int val, bool isAuto)
        {
            return mNativeMedia.CameraVideoProcAmp_SetValue(ordinal, procAmpProperty, val, isAuto);
        }

        /// <summary>
        /// Starts SDK audio-engine dumping to the given path with a size cap in megabytes.
        /// markAEDumper and disableAEDumper act on the same dumper.
        /// </summary>
        public void enableAEDumper(string path, uint capacityInMB)
        {
            mXYSDK.enableAEDumper(path, capacityInMB);
        }

        public void disableAEDumper()
        {
            mXYSDK.disableAEDumper();
        }

        public void markAEDumper()
        {
            mXYSDK.markAEDumper();
        }

        public void setMediaDumpMask(uint dumpMask)
        {
            mXYSDK.setMediaDumpMask(dumpMask);
        }

        /// <summary>
        /// Mutes only the outgoing video stream of the given call. Unlike SetMicMute, it does not
        /// change the local preview mute icon.
        /// </summary>
        public void SetVideoMute(Int32 callIndex, bool bMute)
        {
            mLogger.Info("---UI--- SetVideoMute bMute is : " + bMute);
            mXYSDK.mute(callIndex, MediaMuteTypeManaged.kMute_VideoStream, bMute);

        }

        //video
        public void StartCamera(VideoCaptureOrdinalManaged ordinal)
        {
            // Camera start and stop act on NativeMedia directly. Whether the capture is sent in a
            // call depends on the SDK's source requests.
            mNativeMedia.StartCamera(ordinal);
        }

        public void StopCamera(VideoCaptureOrdinalManaged ordinal)
        {
            mNativeMedia.StopCamera(ordinal);
        }

        // true: Local Preview is not mirroring
        public void SetLocalPreviewFlipping(VideoCaptureOrdinalManaged ordinal, bool flipping)
        {
            mNativeMedia.SetLocalPreviewFlipping(ordinal, flipping);
        }

        /// <summary>
        /// Only main-stream selections update mPeopleCameraOrdinal. ChooseMediaDev compares against
        /// that value to decide when to refresh the provisioned capture limits, so content-stream
        /// selections leave it as it was.
        /// </summary>
        public void SelectVideoInput(VideoStreamTypeManaged streamType, VideoCaptureOrdinalManaged videoInput)
        {
            mNativeMedia.SelectVideoInput(streamType, videoInput);
            if (streamType == VideoStreamTypeManaged.kSPVideoStreamMain)
            {
                mPeopleCameraOrdinal = videoInput;
            }
        }

        public void SetXYLinkVGA_DVIFormat(VideoCaptureOrdinalManaged videoInput, XYLinkVGAFormatManaged fmt)
        {
            mNativeMedia.SetXYLinkVGA_DVIFormat(videoInput, fmt);
        }

        /// <summary>
        /// Sets a per-camera capture cap. setAppVideoParam uses the same NativeMedia call for
        /// CAMERA1.
        /// </summary>
        public void SetCameraCapabilityLimit(VideoCaptureOrdinalManaged ordinal, VideoCaptureCapabilityManaged cap)
        {
            mNativeMedia.SetCameraCapabilityLimit(ordinal, cap);
        }

        public void SetVideoCaptureLatency(VideoCaptureOrdinalManaged ordinal, Int32 latency)
        {
            mNativeMedia.SetVideoCaptureLatency(ordinal, latency);
        }

        public void SetSpeakerVolume(int volume)
        {
            mLogger.Debug("---UI--- SetSpeakerVolume value is : " + volume);
            mNativeMedia.SetSpeakerVolume(volume);
        }

        public void SetSpeakerMute(bool bMute)
        {
            mNativeMedia.SetSpeakerMute(bMute);
        }

        /// <summary>
        /// Mutes the call's outgoing audio in the SDK and then shows or hides the mute icon on the
        /// CAMERA1 local preview through ShowLocalPreviewMuteIcon.
        /// </summary>
        public void SetMicMute(Int32 callIndex, bool bMute)
        {
            mLogger.Debug("---UI--- SetMicMute mute is : " + bMute);
            mXYSDK.mute(callIndex, MediaMuteTypeManaged.kMute_AudioStream, bMute);
            ShowLocalPreviewMuteIcon(VideoCaptureOrdinalManaged.CAMERA1, bMute);
        }

        public void ShowLocalPreviewMuteIcon(VideoCaptureOrdinalManaged ordinal, bool bShowMuteIcon)
        {
            mNativeMedia.ShowLocalPreviewMuteIcon(VideoCaptureOrdinalManaged.CAMERA1, bShowMuteIcon);
        }

        /// <summary>
        /// Also called from setDeviceConfig whenever the device config carries a non-empty speaker
        /// position.
        /// </summary>
        public void SetAudioSpeakerPosition(String position)
        {
            mLogger.Debug("---UI--- SetAudioSpeakerPosition position is : " + position);
            mNativeMedia.SetAudioSpeakerPosition(position);
        }

        public float GetSpeakerEndpointVolumeScaler()
        {
            return mNativeMedia.GetSpeakerEndpointVolumeScaler();
        }

        public void SetSpeakerEndpointVolumeScaler(float level)
        {
            mNativeMedia.SetSpeakerEndpointVolumeScaler(level);
        }

        public Int32 GetSpeakerVolume()
        {
            return mNativeMedia.GetSpeakerVolume();
        }

        /// <summary>
        /// Lists devices of the requested type as NativeMedia reports them; no filtering is done
        /// here.
        /// </summary>
        public MediaDevInfoManaged[] GetMediaDevList(MediaDevTypeManaged t)
        {
            return mNativeMedia.GetDevList(t);
        }

        /// <summary>
        /// On BRUCE devices, also tells the SDK how many screens to use, capped at 2. A null list
        /// skips the SDK update and returns null.
        /// </summary>
        public DisplayDevInfoManaged[] GetDisplayDevList()
        {
            DisplayDevInfoManaged[] dispInfos = mNativeMedia.GetDisplayDevList();
            if (mLocalCallUrlType == "BRUCE" && dispInfos != null)
            {
                ScreenCountCofig screenConfig = new ScreenCountCofig();
                // For example, three displays give screenNum 2 and one display gives 1.
                screenConfig.screenNum = dispInfos.Length > 2 ? 2 : dispInfos.Length;
                String screenCountJson = JsonUtil.toJson(screenConfig);
                mLogger.Info("GetDisplayDevList: " + dispInfos.Length + ", screenCountJson: " + screenCountJson);
                // A partial JSON config sent through setConfig, separate from the full provision
                // JSON that updateConfig sends.
                mXYSDK.setConfig(screenCountJson);
            }

            return dispInfos;
        }

        /// <summary>
        /// Builds the JSON object {"deviceParingId":"&lt;uri&gt;"} by string concatenation,
        /// inserting uri verbatim. A null uri sends nothing.
        /// </summary>
        public void SetPairDeviceUri(String uri)
        {
            if (uri != null)
            {
                String pairDeviceJson = "{\"deviceParingId\":\"" + uri + "\"}";
                mXYSDK.setConfig(pairDeviceJson);
            }
        }

        /// <summary>
        /// A null or empty string is ignored. Anything else is logged and passed to the SDK as a
        /// config fragment.
        /// </summary>
        public void SetJsonConfig(String json)
        {
            if ((json != null) && (json.Length > 0))
            {
                mLogger.Info("SetJsonConfig: " + json);
                mXYSDK.setConfig(json);
            }
        }

        /// <summary>
        /// Switches the device in NativeMedia first. Only when a video capture device is chosen for
        /// the ordinal currently feeding the main stream does it refresh the provision's capture
        /// limits and push them with updateConfig.
        /// </summary>
        public void ChooseMediaDev(ChooseDevParamManaged chooseDevParams)
        {
            mLogger.Debug("---UI--- chooseDevParams devType: " + chooseDevParams.devType + ", symbolicLink: " + chooseDevParams.symbolicLink);

            mNativeMedia.ChooseDev(chooseDevParams);
            if (chooseDevParams.devType == MediaDevTypeManaged.VIDEO_CAPTURE
                && chooseDevParams.vidCapOrdinal == mPeopleCameraOrdinal)
            {
                //update max resolution and framerate
                Provision provision = restGetProvision();
                // Example: a camera whose best capability is 1920 by 1080 sets
                // maxResolutionPvtxCapture to "1920_1080" and maxFrameRatePvtxCapture to 60. The
                // frame rate is set to 60 whatever the camera reports.
                VideoCaptureCapabilityManaged maxCapability = mNativeMedia.GetMaxCameraCapability(chooseDevParams.vidCapOrdinal);
                // When NativeMedia reports no capability, the provision is left as it was and no
                // config is pushed.
                if (maxCapability != null)
                {
                    provision.maxFrameRatePvtxCapture = 60;
                    provision.maxResolutionPvtxCapture = maxCapability.width.ToString() + "_" + maxCapability.height.ToString();
                    updateConfig();
                }
            }
        }

        /// <summary>
        /// Returns the WPF element NativeMedia renders the given source into. The camera,
        /// media-file and external-stream variants below do the same for their own render targets.
        /// </summary>
        public FrameworkElement getVideoElement(String videoSourceId)
        {                        
            return mNativeMedia.GetVideoElement(videoSourceId);
        }

        public FrameworkElement getVideoElement4Camera(VideoCaptureOrdinalManaged ordinal)
        {                        
            return mNativeMedia.GetVideoElement4Camera(ordinal);
        }

        public FrameworkElement getVideoElement4MediaFile()
        {
            return mNativeMedia.GetVideoElement4MediaFile();
        }


        public FrameworkElement getVideoElement4ExStream()
        {
            return mNativeMedia.GetVideoElement4ExStream();
        }

        public void EnableMicStatusEstimate(Boolean enable)
        {
            mNativeMedia.EnableMicStatusEstimate(enable);
        }

        public Boolean SetDefaultAudioPlaybackDevice(String symbolicLink)
        {
            return mNativeMedia.SetDefaultAudioPlaybackDevice(symbolicLink);
        }

        /// <summary>
        /// Layout and roster requests go straight to the SDK. Any results come back through
        /// callbacks such as onVideoStreamChanged and onRosterChanged.
        /// </summary>
        public void setLayoutForceTarget(UInt32 partId)
        {
            mXYSDK.setLayoutForceTarget(partId);
        }

        public void requestLayoutInfo()
        {
            mXYSDK.requestLayoutInfo();
        }

        public void toggleCustomLayout(Boolean enabled, Boolean needRoster)
        {
            mXYSDK.toggleCustomLayout(enabled, needRoster);
        }

        public void customLayout(CustomLayoutInfoManaged layoutInfo)
        {
            mXYSDK.customLayout(layoutInfo);
        }

        public void requestRoster(Int32 startIndex, Int32 length)
        {
            mXYSDK.requestRoster(startIndex, length);
        }

        /// <summary>
        /// Converts the list to an array for the SDK, so the list must not be null.
        /// </summary>
        public void subscribeRoster(List<String> devices)
        {
            mXYSDK.subscribeRoster(devices.ToArray());
        }

        /// <summary>
        /// Fills the caller's statistics object in place through the SDK.
        /// </summary>
        public void getStatistics(XYSDKStatisticsManaged sta)
        {
            mXYSDK.getStatistics(sta);
        }

        /// <summary>
        /// Returns null when the SDK gives a null or empty string. Otherwise it deserializes the
        /// JSON into StatisticsInfo and logs the raw text.
        /// </summary>
        public StatisticsInfo getStatisticsInfo()
        {
            StatisticsInfo info = null;
            String jsonStr = mXYSDK.getStatisticsInfo();
            if ((jsonStr != null) && (jsonStr.Length > 0))
            {
                info = (StatisticsInfo)JsonUtil.toObject(jsonStr, typeof(StatisticsInfo));
                mLogger.Info(String.Format("StatisticsInfo:{0}", jsonStr));
            }

            return info;
        }

        public void saveDump()
        {
            this.mXYSDK.saveDump();
        }

        //Rest API
        public void restAnonymousLogin(String displayName)
        {
            // The REST methods from here on start requests on RestAPI and return nothing. Results
            // reach the UI through the observer that RestAPI was given.
            mRestAPI.anonymousLogin(displayName);
        }

        public void restAnonymousCallInfo(String shareCode)
        {
            mRestAPI.anonymousCallInfo(shareCode);
        }

        /// <summary>
        /// Disconnects the websocket before the REST logout, the reverse of the order in
        /// restLogout.
        /// </summary>
        public void restAnonymousLogout()
        {
            // disconnect all websocket to avoid that system is possible offline
            mAccessMgr.disconnect();

            mRestAPI.anonymousLogout();
        }

        public void restLogin(String user, String password)
        {
            mRestAPI.Login(user, password);
        }

        public void restGetDefaultSite(String callUrl)
        {
            mRestAPI.GetDefaultSite(callUrl);
        }

        /// <summary>
        /// Sends the login first and then labels subsequent log uploads with the device model.
        /// </summary>
        public void restGalvelioRoomlogin(String sn, String model, LoginEPResponse lastLoginResp)
        {

            mRestAPI.GalvelioRoomlogin(sn, model, lastLoginResp);
            mLogMgr.mDeviceType = model;
        }

        public void restGetAiUserInfo(Int32 userId)
        {
            mRestAPI.getAiUserInfo(userId);
        }

        /// <summary>
        /// RestAPI receives the machine code and previous login response but not the model. The
        /// model is used only for the log uploader's device type.
        /// </summary>
        public void restGalvelioRoomTouchlogin(String machineCode, String model, LoginEPResponse lastLoginResp)
        {

            mRestAPI.GalvelioRoomTouchlogin(machineCode, lastLoginResp);
            mLogMgr.mDeviceType = model;
        }

        public void restGetVoteShortUrl(String longUrl)
        {
            mRestAPI.getVoteShortUrl(longUrl);
        }

        public void restGalvelioRoomTouchLicenseActive(String machineCode, String activationCode)
        {
            mRestAPI.GalvelioRoomTouchLicenseActive(machineCode, activationCode);
        }


        public void restGalvelioRoomlogout(String sn)
        {
        }

        public void restGalvelioRoomReset()
        {
            mRestAPI.GalvelioRoomReset();
        }

        public void restGetPortExpire()
        {
            mRestAPI.getPortExpire();
        }

        /// <summary>
        /// Logs out through REST first, then disconnects the access, whiteboard and annotation
        /// websockets, so none of them stays connected for the logged-out user.
        /// </summary>
        public void restLogout(String user)
        {
            mRestAPI.Logout(user);

            // disconnect all websocket to avoid that system is online erroneously
            mAccessMgr.disconnect();
            mWhiteboardMgr.disconnect();
            mAnnotationMgr.disconnect();
        }


        public void restGetMidarelAnswerDownloadUrl(String sn, String number, String mac)
        {
            mRestAPI.GetMidarelAnswerDownloadUrl(sn, number, mac);
        }

        /// <summary>
        /// Applies the server device config in four stages: provision changes, one updateConfig if
        /// any of them changed, speaker position, and then the audio processing choices. The final
        /// step re-sends the audio feature mask in all cases.
        /// </summary>
        public void setDeviceConfig(DeviceConfigs deviceConfigs)
        {
            bool mediaConfigChange = false;
            // An empty mediaConfig is skipped. A string that deserializes to null leaves the
            // change flag false.
            if (deviceConfigs.config.mediaConfig != String.Empty)
            {
                MediaConfigs mediaconfigs = new MediaConfigs();
                mediaconfigs = (MediaConfigs)JsonUtil.toObject(deviceConfigs.config.mediaConfig, typeof(MediaConfigs));
                if (mediaconfigs != null)
                {
                    mediaConfigChange = true;
                    mRestAPI.setProvisionMediaConfig(mediaconfigs);
                }
            }
            // A non-empty remote SDK config is stored as is and counts as a change without being
            // parsed here.
            if (deviceConfigs.config.RemoteSDKConfig != String.Empty)
            {
                mediaConfigChange = true;
                mRestAPI.setProvisionRemoteSDKConfig(deviceConfigs.config.RemoteSDKConfig);
            }

            // The single | evaluates both setters, so face detection and ICE are always applied. A
            // true result from either one marks the provision as changed.
            if (mRestAPI.setFaceDetectEnable(deviceConfigs.config.enableFaceDetect) |
                mRestAPI.setEnableIce(deviceConfigs.config.enableIce))
            {
                mediaConfigChange = true;
            }

            // Sends the provision once, however many of the stages above changed it.
            if (mediaConfigChange)
            {
                updateConfig();
            }

            if (deviceConfigs.config.audio_spkpos != String.Empty)
                SetAudioSpeakerPosition(deviceConfigs.config.audio_spkpos);

            // Non-BRUCE devices get best-mic selection from the config. BRUCE devices ignore that
            // flag and get filter bank delay mode 1 instead.
            if (mLocalCallUrlType != "BRUCE")
            {
                enableBestMicSelect(deviceConfigs.config.audio_bestmicselect);
            }
            else
            {
                setFilterBankDelayMode(1); //auto mode
            }

            // Calls setAudioFeatures through enableAEStreamAliNew, so the mask is rebuilt with the
            // current AGC flag as well.
            enableAEStreamAliNew(deviceConfigs.config.enableAEStreamAliNew);
        }

        /// <summary>
        /// Changes the display name in the provision and re-sends it to the SDK. restSetDisplayName
        /// is a separate REST call and does not call updateConfig.
        /// </summary>
        public void setDisplayName(String name)
        {
            mRestAPI.setDisplayName(name);
            updateConfig();
        }

        /// <summary>
        /// Stores the SOCKS proxy in the provision and sends it to the SDK. validateSocksProxy
        /// checks a proxy without storing it.
        /// </summary>
        public void setSOCKS5ProxyParm(string ip, int port, string username, string pwd)
        {
            mRestAPI.setSOCKSProxyParam(ip, port, username, pwd);
            updateConfig();
        }

        /// <summary>
        /// Writes 22 into the provision when enabled and 0 when disabled, then sends the provision.
        /// </summary>
        public void enableFecc(Boolean enabled)
        {
            if (enabled)
            {
                mRestAPI.setFeccOri(22);
            }
            else
            {
                mRestAPI.setFeccOri(0);
            }
            updateConfig();
        }

        /// <summary>
        /// Sends the entire provision as JSON each time, so the SDK sees every earlier provision
        /// change, not just the latest one.
        /// </summary>
        public void updateConfig()
        {
            String provisionJsonStr = mRestAPI.getProvisionConfigJson();
            mXYSDK.setConfig(provisionJsonStr);
        }

        /// <summary>
        /// Forwards the orientation value unchanged to the SDK.
        /// </summary>
        public void orientationChanged(Int32 orientation)
        {
            mXYSDK.orientationChanged(orientation);
        }

        /// <summary>
        /// Generates a new call index, records it in mCallIndex and in the request, and tags the
        /// request with "BRUCE" or "DESK" before serializing it.
        /// </summary>
        public void startCall(MakeCallInfo info)
        {
            mCallIndex = mXYSDK.generateCallIndex();
            info.call_index = mCallIndex;

            info.local_type = mLocalCallUrlType;
            
            String jsonStr = JsonUtil.toJson(info);
            mXYSDK.startCall(jsonStr);
        }

        /// <summary>
        /// Accept, add-callee and cancel requests are serialized to JSON as given, without a call
        /// index or local type being added.
        /// </summary>
        public void acceptCall(AcceptCallInfo info)
        {
            mXYSDK.acceptCall(JsonUtil.toJson(info)); 
        }

        public void addOtherCallee(AddOtherCalleeInfo info)
        {
            mXYSDK.addOtherCallee(JsonUtil.toJson(info));
        }

        public void cancelAddCallee(CancelAddCallee info)
        {
            mXYSDK.cancelAddCallee(JsonUtil.toJson(info));
        }

        /// <summary>
        /// Ends the call with the given index through the SDK's endCall, passing the reason text.
        /// </summary>
        public void hangup( int callIndex, string reason)
        {
            mXYSDK.endCall(callIndex, reason);
        }

        /// <summary>
        /// The managed call mode enum is passed to the SDK as its integer value.
        /// </summary>
        public void changeCallMode(Int32 callIndex, CallModeManaged callMode)
        {
            mXYSDK.changeCallMode(callIndex, (int)callMode);
        }

        public void setForcedFocus(Int32 callIndex, bool isFocus)
        {
            mXYSDK.setForcedFocus(callIndex, isFocus);
        }

        /// <summary>
        /// isLocal is passed to the SDK, which starts local or remote recording for the given URI.
        /// </summary>
        public void requestStartRecording(int callIndex, String remoteUri, Boolean isLocal)
        {
            mXYSDK.requestStartRecording(callIndex, remoteUri, isLocal);            
        }
        public void requestStopRecording(int callIndex, String remoteUri)
        {
            mXYSDK.requestStopRecording(callIndex, remoteUri);
        }

        /// <summary>
        /// Before starting, routes loopback capture into content only for BFCP media dual streams
        /// on non-BRUCE devices. Other modes and types start the SDK stream without this step.
        /// </summary>
        public void dualStreamStart(Int32 callIndex, DualStreamModeManaged mode, DualStreamTypeManaged type)
        {
            if (mode == DualStreamModeManaged.kDualStreamMode_BFCP && type == DualStreamTypeManaged.DUAL_STREAM_TYPE_MEDIA
                && mWinDeviceType != WinDeviceType.BRUCE)
            {
                mNativeMedia.SetLoopbackCaptureAsContent(true);
            }
            mXYSDK.dualStreamStart(callIndex, mode, type);
        }

        /// <summary>
        /// Stops the SDK stream first and then clears loopback-as-content whatever the mode or
        /// type.
        /// </summary>
        public void dualStreamStop(Int32 callIndex, DualStreamModeManaged mode, DualStreamTypeManaged type)
        {
            mXYSDK.dualStreamStop(callIndex, mode, type);
            mNativeMedia.SetLoopbackCaptureAsContent(false);
        }

        /// <summary>
        /// Overrides the support flag turned on in the constructor.
        /// </summary>
        public void setDualStreamSupport(Boolean dualStreamSupport)
        {
            mXYSDK.setDualStreamSupport(dualStreamSupport);
        }

        public void dialDtmf(Int32 callIndex, string peerUri, string content)
        {
            mXYSDK.dialDtmf(callIndex, peerUri, content);
        }

        /// <summary>
        /// Screen capture is started in NativeMedia. What is captured depends on the monitor,
        /// rectangle or window selected through the selection methods.
        /// </summary>
        public void startScreenCapture()
        {
            mNativeMedia.StartScreenCapture();
        }

        public void stopScreenCapture()
        {
            mNativeMedia.StopScreenCapture();
        }

        public void setAudioPeakMeterEnabled(Boolean enabled)
        {
            mXYSDK.setAudioPeakMeterEnabled(enabled);
        }

        public void enableVideoInputAbnormalCheck(Boolean enabled)
        {
            mXYSDK.enableVideoInputAbnormalCheck(enabled);
        }

        public MonitorInfoManaged[] getMonitorList()
        {
            return mNativeMedia.GetMonitorList();
        }

        //NOTE: only required for PC client
        public void selectMonitorToShare(String monitorName)
        {
            mNativeMedia.SelectMonitorToShare(monitorName);
        }

        //for application sharing
        public AppInfoManaged[] GetTopLevelAppList()
        {
            return mNativeMedia.GetTopLevelAppList();
        }

        /// <summary>
        /// Returns NativeMedia's result for choosing the application window with the given handle.
        /// </summary>
        public Boolean SelectAppWindowToShare(IntPtr hAppMain)
        {
            return mNativeMedia.SelectAppWindowToShare(hAppMain);
        }

        public void AppSharingIgnoreCoveredWindow(System.IntPtr hCoverdWnd, bool bIgnore)
        {
            mNativeMedia.AppSharingIgnoreCoveredWindow(hCoverdWnd, bIgnore);
        }

        /// <summary>
        /// Sets the flag before asking the SDK to start, so state callbacks from this start see it
        /// as true.
        /// </summary>
        public void startWhiteboard(Int32 callIndex, String data)
        {
            mWhiteboardOpenBySelf = true;
            mXYSDK.whiteboardStart(callIndex, data);
        }

        /// <summary>
        /// Stops the SDK whiteboard, closes the whiteboard websocket and then clears the local-open
        /// flag.
        /// </summary>
        public void stopWhiteboard(Int32 callIndex)
        {
            mXYSDK.whiteboardStop(callIndex);
            mWhiteboardMgr.disconnect();
            mWhiteboardOpenBySelf = false;
        }

        /// <summary>
        /// Annotation keeps no local-open flag here. updateAnnotation gets that flag from its
        /// caller.
        /// </summary>
        public void startAnnotation(Int32 callIndex)
        {
            mXYSDK.annotationStart(callIndex);
        }

        /// <summary>
        /// Stops the SDK annotation and then closes the annotation websocket.
        /// </summary>
        public void stopAnnotation(Int32 callIndex)
        {
            mXYSDK.annotationStop(callIndex);
            mAnnotationMgr.disconnect();
        }


        /// <summary>
        /// Checks a SOCKS proxy through the SDK without writing it into the provision.
        /// </summary>
        public void validateSocksProxy(String ip, int port, String username, String password)
        {
            mXYSDK.validateSocksProxy(ip, port, username, password);
        }

        /// <summary>
        /// The external stream manager is started with an address and port, and stopped or cleared
        /// through the two methods below.
        /// </summary>
        public void startExStreamManager(String ip, Int32 port)
        {
            mXYSDK.startExStreamManager(ip, port);
        }

        public void stopExStreamManager()
        {
            mXYSDK.stopExStreamManager();
        }

        public void stopActiveExStream()
        {
            mXYSDK.stopActiveExStream();
        }

        /// <summary>
        /// Passes the sign-in data to RestAPI.GetSoftSign.
        /// </summary>
        public void restSoftSign(SignVo vo)
        {
            mRestAPI.GetSoftSign(vo);
        }

        public void restGetcloudMeetingNum(String meetingNum)
        {
            mRestAPI.GetcloudMeetingNum(meetingNum);
        }

        /// <summary>
        /// isConfReplace is passed to RestAPI unchanged.
        /// </summary>
        public void restGetIncomingCallUrlInfo(String callUrl, Boolean isConfReplace)
        {
            mRestAPI.getIncomingCallUrlInfo(callUrl, isConfReplace);
        }

        public void restGetMeetingUserUrlInfo(String callUrl)
        {
            mRestAPI.getMeetingUserUrlInfo(callUrl);
        }

        public void restGetCallUrlInfo(String number)
        {
            mRestAPI.getCallUrlInfo(number);
        }

        public void restGetCloudMeetingConfig(String number)
        {
            mRestAPI.getCloudMeetingConfig(number);
        }

        public void restGetUserIdCallUrlInfo(String userId)
        {
            mRestAPI.getUserIdCallUrlInfo(userId);
        }

        public void restSDKGetCallUrlInfo(String number)
        {
            mRestAPI.sdkGetCallUrlInfo(number);
        }

        public void restValidateCalleePassword(String number, String password)
        {
            mRestAPI.validateCalleePassword(number, password);
        }

        public void restGetEnterpriseContacts()
        {
            mRestAPI.getEnterpriseContacts();
        }
        
        /// <summary>
        /// Sends the JSON string to the server through RestAPI. It does not touch the local
        /// provision or the SDK.
        /// </summary>
        public void restSetDeviceConfig(String configJson)
        {
            mRestAPI.updateDeviceConfigToServer(configJson);
        }
       
        public void restSetRouteSelectedOption(String sitePathId)
        {
            mRestAPI.SetRouteSelectedOption(sitePathId);
        }

        public void restSetDefaultRouteOption()
        {
            mRestAPI.SetDefaultRouteOption();
        }

        public void restGetRouteOptions()
        {
            mRestAPI.GetRouteOptions();
        }

        public void restGetNetToolServer()
        {
            mRestAPI.GetNetToolServer();
        }

        public void restCheckRecordAuth(String conferenceNo)
        {
            mRestAPI.checkRecordAuth(conferenceNo);
        }

        public void restCheckChargeStorage(String recordingUrl)
        {
            mRestAPI.checkChargeStorage(recordingUrl);
        }

        public void restSetDisplayName(string name)
        {
            mRestAPI.SetDisplayName(name);
        }
        
        public void restHandsup(string conferenceNo)
        {
            mRestAPI.handsUp(conferenceNo);
        }

        public void restHandsdown(string conferenceNo)
        {
            mRestAPI.handsDown(conferenceNo);
        }

        public void restEndSpeaking(string conferenceNo)
        {
            mRestAPI.endSpeaking(conferenceNo);
        }

        /// <summary>
        /// Passes the old and new passwords, the phone number and the verification code to RestAPI
        /// in that order.
        /// </summary>
        public void restModifyPassword(string password, string newPassword, string phone, string verficationCode)
        {
            mRestAPI.changePassword(
                 password,
                 newPassword,
                 phone,
                 verficationCode);
        }

        public void restVerficationCode(string cellphone, bool isRegister)
        {
            mRestAPI.getVerficationCode(cellphone, isRegister);
        }

        public void restVerifyVerficationCode(string cellphone, string vertificationCode)
        {
            mRestAPI.vertifyVerficationCode(cellphone, vertificationCode);
        }

        public void restRegisterAccountCode(string cellphone, string displayName, string password, string email,
                string vertificationCode)
        {
            mRestAPI.registerAccount(cellphone, displayName, password, email, vertificationCode);
        }
        
        public void restBindEmail(string email)
        {
            mRestAPI.bindEmail(email);
        }

        public void restCheckRegisterFormat(int type, string validateStr)
        {
            mRestAPI.checkRegisterFormat(type, validateStr);
        }
        public void restModifyCloudMeeting(CloudMeetingRoom meeting)
        {
            mRestAPI.modifyCloudMeeting(meeting);
        }

        public void restCheckWssTime()
        {
            mRestAPI.checkWssTime();
        }
        /// <summary>
        /// Starts a log upload with the user's comments and false as the second argument.
        /// </summary>
        public void restUploadLog(String comments)
        {
            mLogMgr.uploadLog(comments, false);
        }

        public void restUploadAudioEnhancement(String path, String comment)
        {
           mLogMgr.uploadAudioEnhancement(path, comment);
        }

        /// <summary>
        /// Changes the server address in RestAPI only. dbUpdateServerAddress stores it in the
        /// database separately.
        /// </summary>
        public void setServerAddress(DBAddressInfo info)
        {
            mRestAPI.setServerAddress(info);
        }

        /// <summary>
        /// Stores the customer key in RestAPI and in the GlobalDefs static, which other code can
        /// read.
        /// </summary>
        public void setCustomerKey(String customerKey)
        {
            mRestAPI.setCustomerKey(customerKey);
            GlobalDefs.mCustomerKey = customerKey;
        }
        
        public void restGetLatestVersion(String platform)
        {
            mRestAPI.getLatestVersion(platform);
        }

        public void restGetCustomConfig()
        {
            mRestAPI.getCustomConfig();
        }

        public void RestSetCallHistory2Server(CallHistory callHistory)
        {
            mRestAPI.SetCallHistory2Server(callHistory);
        }

        /// <summary>
        /// Unlike most rest* methods, this one and restGetSitPathUrl return a value synchronously
        /// from RestAPI.
        /// </summary>
        public String restGetGalvelioRoomLiveUrl()
        {
            return mRestAPI.getGalvelioRoomLiveUrl();
        }

        public String restGetSitPathUrl()
        {
            return mRestAPI.getSitPathUrl();
        }

        public void restGetShareConference(string number)
        {
            mRestAPI.getShareConferenceInfo(number);
        }

        public void restReportInspectionResult(int type, string result)
        {
            mRestAPI.reportInspectionResult(type, result);
        }

        //DB API
        public DBAddressInfo dbGetServerAddress()
        {
            // The db* methods below forward to mDbMgr. On APPSDK they reach the FakeDatabase
            // created in the constructor.
            return mDbMgr.getServerAddress();
        }

        public void dbRestoreFactory()
        {
            mDbMgr.RestoreFactory();
        }

        public void dbUpdateServerAddress(DBAddressInfo address)
        {
            // Updates the stored address with false as the second argument.
            // dbUpdateGalvelioRoomConfig lets its caller choose that flag instead.
            mDbMgr.updateServerAddress(address, false);
        }

        public DBGalvelioRoomConfig dbGetGalvelioRoomConfig()
        {
            return mDbMgr.getGalvelioRoomConfig();
        }

        public void dbUpdateGalvelioRoomConfig(DBGalvelioRoomConfig config, Boolean waitDone = false)
        {
            mDbMgr.updateGalvelioRoomConfig(config, waitDone);
        }

        public String dbGetCustomerConfig()
        {
            return mDbMgr.getCustomerConfig();
        }

        public void dbUpdateCustomerConfig(DBCustomerInfo info)
        {
            mDbMgr.updateCustomerConfig(info);
        }

        // for set camera preset
        public void dbClearCameraPreset()
        {
            mDbMgr.clearCameraPreset();
        }

        /// <summary>
        /// An index of -1 is the default passed when the caller gives no index.
        /// </summary>
        public void dbDelCameraPreSet(string location, Int32 index = -1)
        {
            mDbMgr.delCameraPreSet(location, index);
        }

        public void dbUpdateCameraPreset(string location, Int32 index, DBCameraPresetInfo config)
        {
            mDbMgr.updateCameraPreset(location, index, config);
        }

        public Dictionary<string, Dictionary<Int32, DBCameraPresetInfo>> dbGetCameraPresetDict()
        {
            return mDbMgr.getCameraPresetDict();
        }

        public void dbClearAllCameraSetting()
        {
            mDbMgr.clearAllCameraSetting();
        }
        public void dbDelCameraSetting(string KeyId)
        {
            mDbMgr.delCameraSetting(KeyId);
        }
        public void dbUpdateCameraSetting(DBCameraParamSettingInfo config)
        {
            mDbMgr.updateCameraSetting(config);
        }
        public List<DBCameraParamSettingInfo> dbGetAllCameraSetting()
        {
            return mDbMgr.getAllCameraSetting();
        }

        // for auto switch camera
        public void dbClearCameraAutoSwitchConfig()
        {
            mDbMgr.clearCameraAutoSwitchConfig();
        }
        public void dbDelCameraAutoSwitch(string location, int micChannel)
        {
            mDbMgr.delCameraAutoSwitch(location, micChannel);
        }
        public void dbUpdateCameraAutoSwitch(string location, Int32 micChannel, DBCameraAutoSwitchInfo info)
        {
            mDbMgr.updateCameraAutoSwitch(location, micChannel, info);
        }
        public Dictionary<string, Dictionary<Int32, DBCameraAutoSwitchInfo>> dbGetCameraAutoSwitchDict()
        {
            return mDbMgr.getCameraAutoSwitchDict();
        }

        //relative to login user list
        public void dbGetLoginUserList()
        {
            // Returns nothing. The result reaches the observer given to DatabaseMgr, while
            // dbSyncGetLoginUserList returns the list directly.
            mDbMgr.getLoginUserList();
        }

        public List<DBLoginUserInfo> dbSyncGetLoginUserList()
        {
            return mDbMgr.getLoginUserListSync();
        }

        public void dbUpdateLoginUser(DBLoginUserInfo userInfo)
        {
            mDbMgr.updateLoginUser(userInfo);
        }

        public void dbDeleteLoginUser(string userID)
        {
            mDbMgr.deleteLoginUser(userID);
        }

        public void dbClearAllLoginUser()
        {
            mDbMgr.clearAllLoginUser();
        }

        public void dbGetLoginUser(String userID)
        {
            mDbMgr.getLoginUser(userID);
        }

        //for schedule info list
        public void dbGetScheduleInfoList(string yearWeek)
        {
            mDbMgr.getScheduleInfoList(yearWeek);
        }

        public Boolean dbHasScheduleById(String id)
        {
            return mDbMgr.hasScheduleById(id);
        }

        public void dbUpdateScheduleInfo(DBScheduleInfo info)
        {
            mDbMgr.updateScheduleInfo(info);
        }

        public void dbDeleteScheduleInfo(string id)
        {
            mDbMgr.deleteScheduleInfo(id);
        }

        //for call record
        public void dbGetCallRecordInfoList(string userID)
        {
            mDbMgr.getCallRecordInfoList(userID);
        }

        public void dbUpdateCallRecordInfo(DBCallRecordInfo callInfo)
        {
            mDbMgr.updateCallRecordInfo(callInfo);
        }

        public void dbDeleteCallRecordInfo(string recordID)
        {
            mDbMgr.deleteCallRecordInfo(recordID);
        }

        public void dbClearCallRecordInfoByUser(String userID)
        {
            mDbMgr.clearCallRecordInfoByUser(userID);
        }

        /// <summary>
        /// waitDone defaults to false and is passed through as given.
        /// </summary>
        public void dbClearAllCallRecordInfo(bool waitDone = false)
        {
            mDbMgr.clearAllCallRecordInfo(waitDone);
        }
        public void dbUpdateAppSettings(DBAppSettingsInfo appSettingsInfo)
        {
            mDbMgr.updateAppSettingsInfo(appSettingsInfo);
        }

        public DBAppSettingsInfo dbGetAppSettings(String userID)
        {
            return mDbMgr.getAppSettingsInfo(userID);
        }

        //for enterprise contacts
        public void dbUpdateContactsVersion(EnterpriseContactVersion info)
        {
            mDbMgr.updateContactsVersion(info);
        }
        public void dbUpdateEntContactInfo(DBEnterpriseContactInfo info)
        {
            mDbMgr.updateEntConInfo(info);
        }
        /// <summary>
        /// Uses the list overload of updateEntConInfo, in contrast to the single-contact overload
        /// above.
        /// </summary>
        public void dbUpdateEntContactInfoWitchList(List<DBEnterpriseContactInfo> contactList)
        {
            mDbMgr.updateEntConInfo(contactList);
        }
        public List<DBEnterpriseContactInfo> dbGetEntContactInfo(string deviceType)
        {
            return mDbMgr.getEntConInfo(deviceType);
        }
        public Dictionary<string, List<DBEnterpriseContactInfo>> dbGetEntContactInfoWithTypes(string[] deviceTypes)
        {
            return mDbMgr.getEntConInfo(deviceTypes);
        }
        public void dbClearEntContactInfo()
        {
            mDbMgr.clearAllEntConInfo();
        }
        public void dbDeleteEntContactInfo(string Id)
        {
            mDbMgr.deleteEntConInfo(Id);
        }
        public void dbDeleteEntContactInfoWithIds(List<string> Ids)
        {
            mDbMgr.deleteEntConInfo(Ids);
        }

        //for proxy info and enterprise contacts groups
        public String dbGetProxyInfo()
        {
            return mDbMgr.getProxyInfo();
        }
        public void dbUpdateProxyInfo(String proxyInfo)
        {
            mDbMgr.updateProxyInfo(proxyInfo, false);
        }
        public List<string> dbGetEntGroupConInfo(string groupId)
        {
            return mDbMgr.getEntGroupConInfo(groupId);
        }
        public void dbUpdateEntGroupConInfo(string groupId, List<string> userIds)
        {
            mDbMgr.updateEntGroupConInfo(groupId, userIds);
        }
        public void dbDeleteEntGroupConInfo(string groupId, List<string> userIds)
        {
            mDbMgr.deleteEntGroupConInfo(groupId, userIds);
        }
        public void dbClearAllEntGroupConInfo()
        {
            mDbMgr.clearAllEntGroupConInfo();
        }

        public void dbUpdateAutoRecallInfo(DBAutoRecallInfo info)
        {
            mDbMgr.updateAutoRecallInfo(info, false);
        }

        public DBAutoRecallInfo dbGetAutoRecallInfo()
        {
            return mDbMgr.getAutoRecallInfo();
        }

        //for server routeInfo
        public void dbUpdateServerRouteInfo(DBServerRouteConfig info)
        {
            mDbMgr.updateServerRouteInfo(info, false);
        }
        public void dbDeleteServerRouteInfo()
        {
            mDbMgr.deleteServerRouteInfo();
        }
        public DBServerRouteConfig dbGetServerRouteInfo()
        {
            return mDbMgr.getServerRouteInfo();
        }

        public void dbUpdateCommonStringInfo(string key, string value)
        {
            mDbMgr.updateCommonStringInfo(key, value, false);
        }
        public string dbGetCommonStringInfo(string key)
        {
            // Reads a string value by key, passing false to the database.
            return mDbMgr.getCommonStringInfo(key, false);
        }

        /// <summary>
        /// Tears down in this order: access websocket, log uploader, database, HTTP connector,
        /// native media, SDK, whiteboard, annotation, and finally the shared static websocket
        /// handler. The object is not reusable afterwards, because none of these collaborators is
        /// recreated.
        /// </summary>
        public void shutdown()
        {
            mAccessMgr.shutdown();
            mLogMgr.shutdown();
            mDbMgr.shutdown();
            HttpConnector.shutdown();
            mNativeMedia.Shutdown();
            mXYSDK.shutdown();
            mWhiteboardMgr.shutdown();
            mAnnotationMgr.shutdown();
            WebSocketBase.ShutDownStaticHandler();
        }

        /// <summary>
        /// SDK login and logout act only on RestAPI. Unlike restLogout, they leave the websockets
        /// connected.
        /// </summary>
        public void restSDKLogin(string extId, string username, string password)
        {
            mRestAPI.sdkLogin(extId, username, password);
        }

        public void restSDKLogout()
        {
            mRestAPI.sdkLogout();
        }

        public void restSDKGetUser(string extId, string displayName, string extUserId)
        {
            mRestAPI.sdkGetUser(extId, displayName, extUserId);
        }

        public void restSDKGetConference(string extId, SDKConferenceRequest request)
        {
            mRestAPI.sdkGetConference(extId, request);
        }

        //For PCClient only
        public void setSeleteScreenRect(Rectangle rect)
        {            
            // Selects the screen region to capture by rectangle in NativeMedia.
            mNativeMedia.SelectMonitorByRect(rect);
        }

        /// <summary>
        /// Returns the provision object held by RestAPI. ChooseMediaDev changes it through this
        /// reference and then calls updateConfig.
        /// </summary>
        public Provision restGetProvision()
        {
            return mRestAPI.getProvision();
        }

        /// <summary>
        /// Sends a far-end camera command with an angle to the participant with the given id.
        /// </summary>
        public void farEndHardwareControl(Int32 participantId, FECCCommandMananged command, Int32 angle)
        {
            mXYSDK.farEndHardwareControl(participantId, command, angle);
        }

        public void audioDiagnoseProcess(string wavPath, out string sRet, bool isReverbEn, bool isClockDriftEn)
        {
           // The SDK's result string is returned through the out parameter.
           sRet = mXYSDK.audioDiagnoseProcess(wavPath,isReverbEn, isClockDriftEn);
        }

        public void setSpkSampleRate(int sampleRate)
        {
           mXYSDK.setSpkSampleRate(sampleRate);
        }

        /// <summary>
        /// Prepares a media file in the SDK. onMediaFileEvent then starts native rendering on
        /// prepare success and stops it on prepare or track errors.
        /// </summary>
        public void mediaFilePrepare(String fileName, float volume)
        {
            mXYSDK.mediaFilePrepare(fileName, volume);
        }

        public void mediaFileStart()
        {
            mXYSDK.mediaFileStart();
        }

        public void mediaFilePause()
        {
            mXYSDK.mediaFilePause();
        }

        public void mediaFileStop()
        {
            mXYSDK.mediaFileStop();
        }

        public void mediaFileSeek(long postion)
        {
            mXYSDK.mediaFileSeek(postion);
        }

        public void mediaFileAdjustVolume(float volume)
        {
            mXYSDK.mediaFileAdjustVolume(volume);
        }

        public void mediaFileRelease()
        {
            mXYSDK.mediaFileRelease();
        }

        public void setMediaFileShareOnlyMode()
        {
            mXYSDK.setMediaFileShareOnlyMode();
        }

        /// <summary>
        /// Creates an empty info object and lets the SDK fill it, so a failed lookup returns the
        /// object with its default field values.
        /// </summary>
        public MediaFileInfoManaged getMediaFileType(string fileName)
        {
            MediaFileInfoManaged fileInfo = new MediaFileInfoManaged();
            mXYSDK.getMediaFileType(fileName, fileInfo);
            return fileInfo;
        }

        /// <summary>
        /// Applies one proxy to the access, whiteboard and annotation websockets and to the HTTP
        /// connector. The HTTP connector does not receive the receive-buffer size.
        /// </summary>
        public void setWebProxy(string host, int port, int recvBufferSize = 1024)
        {
            mLogger.Info("setWebProxy host " + host + " port " + port + " recvBuffSize " + recvBufferSize);
            mAccessMgr.setWebProxy(host, port, recvBufferSize);
            HttpConnector.SetProxy(host, port);
            mWhiteboardMgr.setWebProxy(host, port, recvBufferSize);
            mAnnotationMgr.setWebProxy(host, port, recvBufferSize);
        }

        /// <summary>
        /// Stores the media proxy in the provision and re-sends it to the SDK.
        /// </summary>
        public void setMediaProxy(string host, int port)
        {
            mRestAPI.setMediaProxy(host, port);
            updateConfig();
        }

        /// <summary>
        /// Only "1280_720" and "640_360" set a CAMERA1 capture cap; for example, "1280_720" caps it
        /// at 1280 by 720 at 60 fps. Any other string leaves the camera cap alone. RestAPI stores
        /// the parameter in every case.
        /// </summary>
        public void setAppVideoParam(AppVideoParam param)
        {
            VideoCaptureCapabilityManaged capLimit = new VideoCaptureCapabilityManaged();
            //Max Tx resolution
            if (param.MaxTxResolution == "640_360")
            {
                capLimit.frameRate = 60.0f;
                capLimit.width = 640;
                capLimit.height = 480;
                mNativeMedia.SetCameraCapabilityLimit(VideoCaptureOrdinalManaged.CAMERA1, capLimit);
            }
            else if (param.MaxTxResolution == "1280_720")
            {
                capLimit.frameRate = 60.0f;
                capLimit.width = 1280;
                capLimit.height = 720;
                mNativeMedia.SetCameraCapabilityLimit(VideoCaptureOrdinalManaged.CAMERA1, capLimit);
            }

            mRestAPI.setAppVideoParam(param);
        }

        public void EnabelExternalMediaInput(
                Boolean externalPeopleVideo,
                Boolean externalPeopleAudio,
                Boolean externalContentVideo,
                Boolean externalContentAudio)
        {
            // Starts from a fixed mask, not from mEnableAGC or mEnableAEStreamAliNew:
            // 2|4|8|64|128|0x100|0x200 = 0x3CE, equal to the non-BRUCE default.
            UInt32 featureMask = 0x3CE; //AGC | AEC1 | NS | LE | RB | AEC2 | APLow
            UInt32 loopback = 1;

            // Any external audio turns loopback off and clears bit 0x80 (RB), so the mask sent
            // becomes 0x34E. Video-only external input keeps 0x3CE with loopback 1.
            if ((externalContentAudio || externalPeopleAudio))
            { //external audio
                loopback = 0;
                featureMask &= 0xFFFFFF7F;
            }

            // This mask replaces the one from setAudioFeatures. A later setAudioFeatures call, for
            // example from enableAGC, overwrites it again.
            mXYSDK.setAudioFeatures(loopback, featureMask, 0);
            mNativeMedia.EnabelExternalMediaInput(
                    externalPeopleVideo,
                    externalPeopleAudio,
                    externalContentVideo,
                    externalContentAudio
            );
        }

        /// <summary>
        /// External frames go to NativeMedia, which returns whether it took them.
        /// EnabelExternalMediaInput sets which external inputs are enabled.
        /// </summary>
        public Boolean InputExternalVideoData(ExternalVideoData videoData)
        {
            return mNativeMedia.InputExternalVideoData(videoData);
        }

        public Boolean InputExternalAudioData(ExternalAudioData audioData)
        {
            return mNativeMedia.InputExternalAudioData(audioData);
        }

        public void SetVideoBkColor(byte r, byte g, byte b)
        {
            mNativeMedia.SetVideoBkColor(r, g, b);
        }

        public AudioMeterInfoManaged[] GetRemoteAudioMeters()
        {
            return mNativeMedia.GetRemoteAudioMeters();
        }

        /// <summary>
        /// Connects the access websocket to the push server URI currently held by RestAPI.
        /// onCallStateUpdated uses the same call after a SIGNAL_TIMEOUT.
        /// </summary>
        public void accessServerConnect()
        {
            //workaround for after restart network, access server will able to connect first and then get invalid server.
            mAccessMgr.connect(mRestAPI.getPushServerUri());
        }

        public void accessServerDisconnect()
        {
            //for ut
            mAccessMgr.disconnect();
        }

        /// <summary>
        /// Points the log uploader at the log server currently reported by RestAPI.
        /// </summary>
        public void logMgrUpdateLogServer()
        {
            //for ut
            mLogMgr.updateLogServer(mRestAPI.getLogServer());
        }


        /// <summary>
        /// Incoming signaling goes into the SDK here. Outgoing signaling leaves through
        /// onCallMsgSendRequest and the access websocket.
        /// </summary>
        public void notifyCallMsgReceived(String sigMsg, Boolean isSurv)
        {
            mXYSDK.notifyCallMsgReceived(sigMsg, isSurv);
        }

        /// <summary>
        /// A null or empty address sends an empty address, type 0 and an empty key without touching
        /// the config. Any other address first sends the provision again and then notifies the SDK
        /// with the network type as an integer.
        /// </summary>
        public void notifyNetworkChanged(String ipAddr, NetworkTypeManaged networkType, String netKey)
        {
            if (ipAddr == null || ipAddr.Length == 0)
            {
                mXYSDK.notifyNetworkChanged("", 0, "");
            }
            else
            {
                updateConfig();
                mXYSDK.notifyNetworkChanged(ipAddr, (int)networkType, netKey);
            }
        }

        public void StartPlayRing(String wavfile, int loopTimes)
        {
            mNativeMedia.StartPlayRing(wavfile, loopTimes);
        }
        public void StopPlayRing()
        {
            mNativeMedia.StopPlayRing();
        }
        /// <summary>
        /// Forwards the listen flag to NativeMedia.EnableListenTest.
        /// </summary>
        public void ListenToSecondAudioInput(Boolean bListen)
        {
            mNativeMedia.EnableListenTest(bListen);
        }
        /// <summary>
        /// Sends version information over the access websocket through its register call.
        /// </summary>
        public void reportVersionInfo(RegisterVersionInfo info)
        {
            mAccessMgr.register(info);
        }

        /// <summary>
        /// Drawing on a whiteboard starts a stroke with a color, width and points. continueDrawing
        /// appends points and marks the stroke complete when isComplete is true.
        /// </summary>
        public void startDrawing(String color, Int32 width, List<Point> pointList)
        {
            mWhiteboardMgr.startDrawing(color, width, pointList);
        }

        public void continueDrawing(List<Point> pointList, Boolean isComplete)
        {
            mWhiteboardMgr.continueDrawing(pointList, isComplete);
        }
         
        public void clearWhiteboard()
        {
            mWhiteboardMgr.clearAllLines();
        }

        /// <summary>
        /// The caller supplies the local-open flag for annotations, unlike the whiteboard, whose
        /// flag this class tracks.
        /// </summary>
        public void updateAnnotation(AnnotationStateInfoManaged info, Boolean mIsOpenBySelf)
        {
            mAnnotationMgr.onAnnotationStateChanged(info, mIsOpenBySelf);
        }

        public void startAnnotationDrawing(String color, int width, List<Point> pointList)
        {
            mAnnotationMgr.startDrawing(color, width, pointList);
        }

        public void continueAnnotationDrawing(List<Point> pointList, bool isComplete)
        {
            mAnnotationMgr.continueDrawing(pointList, isComplete);
        }

        public void clearAnnotation()
        {
            mAnnotationMgr.clearAllLines();
        }


        /// <summary>
        /// Surveillance streams are started and stopped with JSON passed to the SDK unchanged.
        /// onSurveillanceLayoutInfoChanged then maps their layout to render views.
        /// </summary>
        public void startSurveillances(String ipcJsonStr)
        {
            mXYSDK.startSurveillances(ipcJsonStr);
        }

        public void stopSurveillances(String ipcJsonStr)
        {
            mXYSDK.stopSurveillances(ipcJsonStr);
        }

        /// <summary>
        /// Same parsing as getStatisticsInfo but without logging. Returns null for a null or empty
        /// SDK string.
        /// </summary>
        public StatisticsInfo getSurvStatistics()
        {
            StatisticsInfo info = null;
            String jsonStr = mXYSDK.getSurvStatistics();
            if ((jsonStr != null) && (jsonStr.Length > 0))
            {
                info = (StatisticsInfo)JsonUtil.toObject(jsonStr, typeof(StatisticsInfo));
            }

            return info;
        }

        //IWinXYSDKCallbacks
        public void onCallMsgSendRequest(SigMsgInfoManaged info, Boolean isSurv)
        {
            // The SDK asks to send signaling; the message text and the surveillance flag go out
            // over the access websocket.
            mAccessMgr.sendSignalMessage(info.message, isSurv);
        }

        /// <summary>
        /// Forwards the call exception to the UI observer.
        /// </summary>
        public void onCallException(CallExceptionInfoManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onCallException(info);
        }    
    
        /// <summary>
        /// Records the call index when a call connects. When a call drops with reason
        /// "SIGNAL_TIMEOUT", reconnects the access websocket to the push server. Every state is
        /// then forwarded to the UI.
        /// </summary>
        public void onCallStateUpdated(CallStateChangedInfoManaged info)
        {
            if (info.state == CallStateManaged.CALL_STATE_CONNECTED)
            {
                mCallIndex = info.callIndex;
            }
            else if (info.state == CallStateManaged.CALL_STATE_DISCONNECTED)
            {
                if (info.reason == "SIGNAL_TIMEOUT") {
                    mAccessMgr.connect(mRestAPI.getPushServerUri());
                }
            }
            ((IWinXYSDKCallbacks)mUIObserver).onCallStateUpdated(info);
        }

        public void onRecordingStateChanged(RecordStateChangedManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onRecordingStateChanged(info);
        }

        public void onRecordingStateNotification(RecordStateNotifyManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onRecordingStateNotification(info);
        }

        public void onIMNotification(IMNotificationManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onIMNotification(info);
        }

        public void onCallInvitation(IncomingCallInfoManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onCallInvitation(info);
        }

        public void onVideoInputException(VideoExceptionInfoManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onVideoInputException(info);
        }

        public void onConfCall(IncomingCallInfoManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onConfCall(info);
        }

        public void onLiveStatusNotification(int callIndex, Boolean isStart, string uri)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onLiveStatusNotification(callIndex, isStart, uri);
        }
       
        //IWinXYSDKCallbacks
        public void onConfereeStateChanged(ConfereeStateInfoManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onConfereeStateChanged(info);
        }

        public void onCallEventReport(CallEventReportInfoManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onCallEventReport(info);
        }

        public void onCallReplace(CallReplaceInfoManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onCallReplace(info);
        }

        public void onPictureSharingStateChanged(ContentStateInfoManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onPictureSharingStateChanged(info);
        }

        /// <summary>
        /// The UI is notified first, then WhiteboardMgr receives the same state together with the
        /// current local-open flag.
        /// </summary>
        public void onWhiteboardStateChanged(WhiteboardStateInfoManaged info)
        {            
            ((IWinXYSDKCallbacks) mUIObserver).onWhiteboardStateChanged(info);
            mWhiteboardMgr.onWhiteboardStateChanged(info, mWhiteboardOpenBySelf);
        }

        public void onAnnotationStateChanged(AnnotationStateInfoManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onAnnotationStateChanged(info);
        }

        public void onSocksProxyValidateCompleted(String errorCode)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onSocksProxyValidateCompleted(errorCode);
        }

        public void onConfMgmtStateChanged(ConfMgmtInfoManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onConfMgmtStateChanged(info);
        }

        /// <summary>
        /// Registers the requested capture size and frame rate with NativeMedia before telling the
        /// UI. The frame rate is truncated to an integer.
        /// </summary>
        public void onVideoSourceRequested(VideoStreamRequestInfoManaged info)
        {
            mNativeMedia.AddVideoCapRequest(info.sourceId, info.isContent, info.width, info.height, (int)info.framerate);
            ((IWinXYSDKCallbacks)mUIObserver).onVideoSourceRequested(info);
        }

        /// <summary>
        /// Removes the capture request from NativeMedia using the same source id and content flag
        /// that onVideoSourceRequested registered.
        /// </summary>
        public void onVideoSourceReleased(SourceIDInfoManaged info)
        {
            mNativeMedia.RemoveVideoCapRequest(info.sourceId, info.isContent);
            ((IWinXYSDKCallbacks)mUIObserver).onVideoSourceReleased(info);
        }

        /// <summary>
        /// Audio capture streams follow the same pattern as video: NativeMedia first, then the UI.
        /// </summary>
        public void onAudioSourceRequested(SourceIDInfoManaged info)
        {
            mNativeMedia.AddAudioCaptureStream(info.sourceId, info.isContent);
            ((IWinXYSDKCallbacks)mUIObserver).onAudioSourceRequested(info);
        }

        public void onAudioSourceReleased(SourceIDInfoManaged info)
        {
            mNativeMedia.RemoveAudioCaptureStream(info.sourceId, info.isContent);
            ((IWinXYSDKCallbacks)mUIObserver).onAudioSourceReleased(info);
        }

        /// <summary>
        /// Audio sink changes are handled by NativeMedia alone and are not forwarded to the UI.
        /// </summary>
        public void onAudioSinkRequested(SourceIDInfoManaged info)
        {
            mNativeMedia.AddAudioRenderStream(info.sourceId, info.isContent);
        }

        public void onAudioSinkReleased(SourceIDInfoManaged info)
        {
            mNativeMedia.RemoveAduioRenderStream(info.sourceId, info.isContent);
        }

        /// <summary>
        /// Call detail and event reports from the SDK are sent to the server through RestAPI and
        /// not passed to the UI.
        /// </summary>
        public void onCDRReport(CDREventInfoManaged info)
        {
            mRestAPI.sendCDRReport(info);
        }

        public void onEventReport(EventReportInfoManaged info)
        {
            mRestAPI.sendEventReport(info);
        }

        /// <summary>
        /// Builds the render list from the SDK layout and gives it to NativeMedia before forwarding
        /// the layout to the UI. A null layout returns early, so the UI gets no notification.
        /// </summary>
        public void onVideoStreamChanged(LayoutChangedInfoManaged info)
        {
            if (info == null)
                return;

            List<VideoStreamInfoManaged> vidStats = new List<VideoStreamInfoManaged>();
            
            for (int i = 0; i < info.layoutInfos.Length; ++i)
            {
                // Only active layout entries become render streams. Inactive entries are dropped,
                // so NativeMedia's list replaces the previous one with the active set.
                if (info.layoutInfos[i].layoutVideoState == LayoutVideoStateManaged.LAYOUT_VIDEO_STATE_ACTIVE)
                {
                    VideoStreamInfoManaged vidStat = new VideoStreamInfoManaged();
                    vidStat.sourceID = info.layoutInfos[i].dataSourceID;
                    vidStat.bAudioMuted = info.layoutInfos[i].isAudioMute;
                    vidStat.viewHandle = info.layoutInfos[i].layoutUIResources.viewId;
                    if (mWinDeviceType == WinDeviceType.PC_CLIENT)
                    {
                        // Convert.FromBase64String throws on a remote name that is not valid
                        // Base64, and that exception escapes this callback.
                        byte[] decbuff = Convert.FromBase64String(info.layoutInfos[i].remoteName);
                        UTF8Encoding encode = new UTF8Encoding(false);
                        //only updated for PC Client because remote name is encoded by SDK for local play
                        vidStat.displayName = encode.GetString(decbuff);
                    }
                    else
                    {
                        // Non-PC devices get an empty display name for each stream.
                        vidStat.displayName = "";
                    }

                    vidStats.Add(vidStat);
                }
            }
            
            mNativeMedia.UpdateVideoStreams(vidStats.ToArray());

            ((IWinXYSDKCallbacks)mUIObserver).onVideoStreamChanged(info);
        }

        public void onHoldMedia(int callIndex, Boolean onHold)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onHoldMedia(callIndex, onHold);
        }

        public void onNetworkIndicatorLevel(int level)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onNetworkIndicatorLevel(level);
        }

        public void onRosterChanged(RosterInfoManaged rosterInfo)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onRosterChanged(rosterInfo);
        }

        public void onFileReady()
        {
        }

        public void onRecordExpired()
        {
        }

        public void onFaceDetected()
        {
        }

        public void onMotionDetected()
        {
        }

        public void onHowlingDetected()
        {
        }

        public void onAiFaceRecv(AIParamManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onAiFaceRecv(info);
        }

        public void onBroadcastRecv(string info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onBroadcastRecv(info);
        }

        public void onInspectionInfoChange(InspectionInfoManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onInspectionInfoChange(info);
        }

        public void onMicClippingDetected()
        {
            ((IWinXYSDKCallbacks)mUIObserver).onMicClippingDetected();
        }

        public void onSetMicVolumeRequest(MicVolumeInfoManaged info)
        {
            // The SDK's microphone volume request is applied to the endpoint volume in decibels
            // through NativeMedia and is not forwarded to the UI.
            mNativeMedia.SetMicEndpointVolume(info.volumeDB);
        }

        public void onMicArrayBestMicChanged(MicArrayBestMicInfoManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onMicArrayBestMicChanged(info);
        }

        public void onUdpBlockReport()
        {
            ((IWinXYSDKCallbacks)mUIObserver).onUdpBlockReport();
        }

        public void onStartMotor(CameraOperateManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onStartMotor(info);
        }
        //IWinXYSDKCallbacks
        public void onStopMotor()
        {
            ((IWinXYSDKCallbacks)mUIObserver).onStopMotor();
        }

        public void onStopTiltCamera()
        {
            ((IWinXYSDKCallbacks)mUIObserver).onStopTiltCamera();
        }

        public void onStopZoom()
        {
            ((IWinXYSDKCallbacks)mUIObserver).onStopZoom();
        }

        public void onUploadFile()
        {
        }

        public void onEVBiasChange()
        {
        }

        public void onEVBiasReset()
        {

        }

        public void onVideoStatusChange()
        {

        }

        public void onRelayInfoChanged()
        {

        }

        public void onMediaException()
        {
        }

        public void onDummyKeyFrameRequest()
        {
        }

        public void onMediaFileEvent(MediaFileEventArgMananged arg)
        {
            mLogger.Info("onMediaFileEvent: event type " + arg.eventType
                + " error code " + arg.errorCode
                + " progress " + arg.position
                + " hasAudio " + arg.hasAudio
                + " hasVideo " + arg.hasVideo
                + " width " + arg.videoWidth
                + " height " + arg.videoHeight
                + " aw " + arg.aspectRatioW
                + " ah " + arg.aspectRatioH
                + " duration " + arg.duration);

            // Prepare success starts native rendering. Prepare and track errors stop it. Other
            // event types change nothing here.
            switch (arg.eventType)
            {
                case MediaFileEventTypeMananged.MF_Prepare_Success:
                    mNativeMedia.StartMediafileRendering();
                    break;
                case MediaFileEventTypeMananged.MF_Prepare_Error:
                case MediaFileEventTypeMananged.MF_Track_Error:
                    mNativeMedia.StopMediafileRendering();
                    break;
            }

            //forward to UI Layer
            ((IWinXYSDKCallbacks)mUIObserver).onMediaFileEvent(arg);
        }

        public void onDualStreamStateChanged(Int32 callIndex, DualStreamStateManaged state, DualStreamModeManaged mode, DualStreamReasonManaged reason)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onDualStreamStateChanged(callIndex, state, mode, reason);
        }

        public void onExStreamStateChanged(ExStreamStateManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onExStreamStateChanged(info);
        }

        public void onExStreamVideoReceived(ExStreamVideoInfoManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onExStreamVideoReceived(info);
        }

        public void onExStreamVideoRemoved(ExStreamVideoInfoManaged info)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onExStreamVideoRemoved(info);
        }

        /// <summary>
        /// Volume changes not made by this program go to the UI. Then, for a speaker or microphone
        /// event, the current device volume is read from NativeMedia and reported to the SDK when
        /// it is not null. Other device types send nothing to the SDK.
        /// </summary>
        public void onAudioVolumeChanged(AudioDeviceTypeManaged type, Boolean changedBySelf)
        {
            //NOTED: SDK CHECK IF SYSTEM SOUND DEVICE CHANGED BETWEEN CALL
            // for onAudioVolumeChanged, listenning in native media,
            // people change the speaker or mic volume , when sdk is not active
            if (!changedBySelf)
            {
                // forward to layer because ExternalSoftwareVolume is changed by external software
                ((INativeMediaCallbacks)mUIObserver).onAudioVolumeChanged(type, changedBySelf);
            }

            AudioDeviceTypeManaged devType;
            AudioDeviceEventManaged eventParam = null;
            if (type == AudioDeviceTypeManaged.AUDIO_PLAYBACK_DEVICE_SPEAKER)
            {
                devType = AudioDeviceTypeManaged.AUDIO_PLAYBACK_DEVICE_SPEAKER;
                eventParam = mNativeMedia.GetAudioDeviceVolume(devType);
                if (eventParam != null)
                    mXYSDK.notifyAudioDeviceEvent(devType, eventParam);
            }
            if (type == AudioDeviceTypeManaged.AUDIO_CAPTURE_DEVICE_MIC)
            {
                devType = AudioDeviceTypeManaged.AUDIO_CAPTURE_DEVICE_MIC;
                eventParam = mNativeMedia.GetAudioDeviceVolume(devType);
                if (null != eventParam)
                    mXYSDK.notifyAudioDeviceEvent(devType, eventParam);
            }

        }

        public void onMediaDeviceChanged(MediaDevEventParamManaged evtParam)
        {
            ((INativeMediaCallbacks)mUIObserver).onMediaDeviceChanged(evtParam);
        }

        public void onCameraCardHasContent(bool hasContent)
        {
            ((INativeMediaCallbacks)mUIObserver).onCameraCardHasContent(hasContent);
        }

        //INativeMediaCallbacks
        public void onMediaDeviceError(MediaDevErrorParamManaged errParam)
        {
        }

        /// <summary>
        /// When NativeMedia resets an audio device, the new device parameters are sent to the SDK.
        /// </summary>
        public void onAudioDeviceReset(AudioDeviceTypeManaged type, AudioDeviceParamManaged param)
        {
            mXYSDK.setAudioDeviceParam(type, param);
        }

        public void onMicConnectionStatusChanged(MicConnectionStatusManaged statusParam)
        {
            ((INativeMediaCallbacks)mUIObserver).onMicConnectionStatusChanged(statusParam);
        }

        public void onVideoCaptureEvent(VideoCaptureDevEventManaged evt, VideoCaptureDevEventParamManaged param)
        {
            ((INativeMediaCallbacks)mUIObserver).onVideoCaptureEvent(evt, param);
        }

        public void OnAppWindowCaptureState(Boolean isClosed, Boolean isOccluded)
        {
            ((INativeMediaCallbacks)mUIObserver).OnAppWindowCaptureState(isClosed, isOccluded);
        }

        /// <summary>
        /// Parses the surveillance layout JSON and returns early without notifying the UI when
        /// parsing yields null. Only entries whose stream has been received become render streams,
        /// with audio unmuted and no display name.
        /// </summary>
        public void onSurveillanceLayoutInfoChanged(String layoutStr)
        {
            var respInfo = (SurResp)JsonUtil.toObject(layoutStr, typeof(SurResp));
            if (respInfo == null)
                return;

            List<VideoStreamInfoManaged> vidStats = new List<VideoStreamInfoManaged>();

            for (int i = 0; i < respInfo.layoutList.Count; ++i)
            {
                var item = respInfo.layoutList[i];
                if (item.status == SurveillanceStatus.SURVEILLANCE_STATUS_STREAM_RECEIVED)
                {
                    VideoStreamInfoManaged vidStat = new VideoStreamInfoManaged();
                    vidStat.sourceID = item.dataSourceID;
                    vidStat.bAudioMuted = false;
                    // The layout's view handler value is cast to IntPtr and used directly as the
                    // native render handle.
                    vidStat.viewHandle = (IntPtr)(item.viewHandler);
                    vidStat.displayName = "";
                    vidStats.Add(vidStat);
                }
            }

            // Replaces NativeMedia's stream list the same way onVideoStreamChanged does, so the
            // two paths share one render list.
            mNativeMedia.UpdateVideoStreams(vidStats.ToArray());

            ((IWinXYSDKCallbacks)mUIObserver).onSurveillanceLayoutInfoChanged(layoutStr);
        }

        public void onVideoInputAbnormalDetected(Boolean bFrozen, Boolean bPureColor)
        {
            ((IWinXYSDKCallbacks)mUIObserver).onVideoInputAbnormalDetected(bFrozen, bPureColor);
        }
    }
}
