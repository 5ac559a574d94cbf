/*
 * Holds the device's room configuration, from identity and network settings to display, proxy,
 * audio and camera options, each with its default value. Equal compares two configurations by
 * their JSON text from JsonUtil, and Clone makes a deep copy by sending the object through JSON
 * and back. PrintLog writes the whole object as indented JSON in pieces of at most 1024
 * characters, and ResetScreenOffset zeroes the four screen offsets. The file also defines
 * AppVideoParam, a holder for video limits, and CallUrlType, a set of string constants for URI
 * kinds.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using VellaLix.Utils.Common;

namespace VellaLix.Service.Types
{
    public class DBGalvelioRoomConfig
    {
        public const string DefaultSerialNumber = "";
        public const string DefaultDevName = "";
        /// <summary>
        /// The logger is static, and JsonConvert serializes only instance members, so this field
        /// and the constants above never appear in PrintLog output.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(DBGalvelioRoomConfig).Name);

        /// <summary>
        /// These two fields start from the constants above, so a freshly created config matches
        /// DefaultSerialNumber and DefaultDevName.
        /// </summary>
        public string mSerialNumber = DefaultSerialNumber;
        public string mDeviceName = DefaultDevName;
        public string mDeviceNumber = string.Empty;
        public string mSwVersion = "1.0";
        public string mHwVersion = "1.0";
        public string mServerAddress = string.Empty;
        public string mVideoInputDev = string.Empty;
        public string mAudioInputDev = string.Empty;
        public string mAudioOutputDev = string.Empty;
        public string mLanguage = string.Empty;

        //传统会议
        public int mAutoAnswer = 0;

        //网络相关
        public bool mIsDhcp = true;
        public string mIpAddress = string.Empty;
        public string mGateway = string.Empty;
        public int mSubMask = 32;
        public string mDns1 = string.Empty;
        public string mDns2 = string.Empty;
        public int mVolmueValue = 50;

        //OOB status information kept in DB, IMCU side will need more info
        public bool mOOBFlag = true;
        public string mHwModel = "ME80";
        public string mVendorNo = "0000";
        public int mCameraAutoSwitchFlag = 0;
        public bool mDotDisturbIncall = false;
        public bool mFeccControlOpened = true;

        //问题单UI平面的偏移量,offset_left,offset_top控制UI平面向右下角的偏移量,offset_width,offset_height控制宽高的缩放
        //正右斜向右下角的缩放，必须保证 offset_width和 offset_height的值一样，否则拉升屏幕可能会超出太多下方显示不全
        public int mScreenoffset_left = 0;

        public int mScreenoffset_top = 0;
        public int mScreenoffset_width = 0;
        public int mScreenoffset_height = 0;

        public string mLayoutmodeCount = "4X4";//MaxDisplayScreens
        public int mLayoutBaseMode = 1;//多画面布局方式
        public bool mIsProxySet = false;//代理是否连接
        public string mProxyDomain = string.Empty;
        public int mProxyPort = 3128;
        public string mProxyAuthMode = string.Empty;

        //以下三项为udp 设置数据
        public bool mIsUdpForwardSet = false;//代理是否连接
        public string mForwardDomain = string.Empty;
        public int mForwarPort = 5000;

        //以下为OBtest中提到的要记录的参数
        public string mDVIorVGA = "DVI_AUTO"; //屏端两个视频流设置
        public int mMainWindowScreenIndex = 0; //录制视频主画面显示在第几个屏幕上
        public bool mMEHardSupportTouch = false;
        public bool mSoftKeyboradOpen = false;
        public bool mStartupOnReboot = false;

        // 发版前都打开，避免发版后还是无法看到问题
        public bool mEnabledAEDumper = true;

        public bool mLocalViewMirror = false;
        public int mSysSleepTime = 15;
        public int mScreenSaversTime = 5;
        public bool mOpen4KTest = false;

        //Self define Audio for IE
        public bool mInput1ECEnable = true;
        public bool mInput1MusicEnable = false;

        public bool mInput2Open = false;
        public bool mInput2MusicEnable = true;
        public bool mInput2MixOutput = false;

        //Customer service Galvelio No.
        public string mCustomerServiceGalvelio = string.Empty;

        public string mCustomerServicePhone = string.Empty;
        public bool mRecordingNotify = true;

        // AP
        public string mAPPassword = string.Empty;

        public bool mAPIsOpened = true;

        // Sock5 proxy
        public bool mIsSocks5ProxySet = false;//代理是否连接
        public string mSock5ProxyDomain = string.Empty;
        public int mSock5ProxyPort = 5000;
        public string mSock5Username = string.Empty;
        public string mSock5Password = string.Empty;
        public bool mOnlyShowChairman = false;
        public int mDisplayNameSizeIndex = 0;   // 0 small
        public int mHttpPort = 80;
        public int mHttpsPort = 443;
        public int mCanBeCalledIndex = 1;//1立即 2不会议 3自定义（由后端生成html链接）
        public bool mHdmiContentWithAudio = false;//投屏是否带音频
        public int mSpkSampleRate = 0;  // 0: 48000, 1:44100
        public string mMaxCodecVideoRes4Touch = string.Empty;

        public string mAiSILanguageType = "Chinese";
        public int mAiSIShowConfig = 0;
        public string mVideoInputDevId = string.Empty;

        //for windows
        public string mAudioInputDevId = string.Empty;

        public string mAudioOutputDevId = string.Empty;

        //Audio swtich tuning
        public int mCameraInputCompensation = 0;//丢弃输入帧数

        public bool mHideLocalPreviewIncall = false;
        public bool mAgcEnable = true;

        /// <summary>
        /// Two configs are equal only if JsonUtil writes identical text for both. A field the
        /// serializer skips is therefore never compared, and a difference in member order would
        /// count as a difference. The method is named Equal, not Equals, so collections do not use
        /// it.
        /// </summary>
        public bool Equal(DBGalvelioRoomConfig config)
        {
            return JsonUtil.toJson(this) == JsonUtil.toJson(config);
        }

        /// <summary>
        /// The copy holds exactly what survives a JsonUtil round trip, with no shared references.
        /// The as cast yields null if toObject returns anything other than a DBGalvelioRoomConfig.
        /// </summary>
        public DBGalvelioRoomConfig Clone()
        {
            return JsonUtil.toObject(JsonUtil.toJson(this), typeof(DBGalvelioRoomConfig)) as DBGalvelioRoomConfig;
        }

        public void PrintLog()
        {
            string json = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
            // Example with 2500 characters: i=0 logs characters 0 to 1023 and i=1024 logs 1024 to
            // 2047. At i=2048, 2048+1024 is past the end, so the rest (452 characters) is logged
            // and the loop stops. For exactly 2048 characters, two full pieces are logged and the
            // loop ends on its own condition.
            for (int i = 0; i < json.Length; i += 1024)
            {
                // This check stops Substring(i, 1024) from reading past the end of the string,
                // which would throw ArgumentOutOfRangeException.
                if (i + 1024 > json.Length)
                {
                    log.Info(json.Substring(i));
                    break;
                }
                else
                {
                    log.Info(json.Substring(i, 1024));
                }
            }
        }

        /// <summary>
        /// Changes only this object; the zeros take effect elsewhere only once the config is saved
        /// or applied by the code that owns it.
        /// </summary>
        public void ResetScreenOffset()
        {
            mScreenoffset_left = 0;
            mScreenoffset_top = 0;
            mScreenoffset_width = 0;
            mScreenoffset_height = 0;
        }
    }

    /// <summary>
    /// Holds video limits and the encoder group list. The string fields start null and the numbers
    /// start at zero, while EncoderGroupsPVTX starts as an empty list rather than null and
    /// layoutMode as "1+N".
    /// </summary>
    public class AppVideoParam
    {
        public string MaxTxResolution;
        public int MaxTxFrameRate;
        public string MaxRxResolution;
        public int MaxRxFrameRate;
        public int MaxBandwidth;
        public bool EnableThumb360p;
        public List<string> EncoderGroupsPVTX = new List<string>();
        public string layoutMode = "1+N";
    }

    /// <summary>
    /// URI kinds are plain string constants rather than an enum, so any string field such as
    /// local_type can hold them, and a comparison must match these exact uppercase texts.
    /// </summary>
    public class CallUrlType
    {
        public const string SOFT_TYPE = "SOFT";
        public const string HARD_TYPE = "HARD";
        public const string TEL_TYPE = "TEL";
        public const string NEMONO_TYPE = "NEMONO";
        public const string CONF_TYPE = "CONFNO";
        public const string H323_TYPE = "H323";
    }
}
