using VellaLix.Module.RestAPI;
/*
 * Holds call-side data: debug proxy settings, camera entries, the peer of a call, per-call session
 * state and applications offered for sharing. A CallSession wraps either an SDK call record with
 * its index or only a CallPeerInfo. Something outside these types calls UnhanleTimeCount
 * periodically; after 60 counted ticks outside the ringing and idle states, it fires the session's
 * one-shot removal callback. CallPeerInfo reads its default portrait from application resources,
 * so it can only be built inside a running WPF Application.
 */
using log4net;
using System;
using WinXYSDK;
using System.Windows.Controls;
using FenmeVex.Common;


namespace FenmeVex.ViewModel
{
    /// <summary>
    /// Debug settings: separate TCP and UDP proxies, both null until assigned, with upgrades
    /// allowed by default.
    /// </summary>
    class CommonDebugConfig
    {
        public ProxyConfig tcpProxyConfig;
        public ProxyConfig udpProxyConfig;
        public bool upgradeEnable = true;
    }

    class ProxyConfig
    {
        public bool enable;
        public string host;
        public int port;
    }

    /// <summary>
    /// Wraps a media device so list controls display its friendly name through ToString.
    /// </summary>
    class CameraListItem
    {
        public MediaDevInfoManaged devinfo;

        public CameraListItem(MediaDevInfoManaged di)
        {
            devinfo = di;
        }

        public override string ToString()
        {
            return devinfo.devFriendlyName;
        }
    }



    public class CallPeerInfo
    {
        //联系人id
        public string Id { get; set; }

        public string DisplayName { get; set; }
        public string Number { get; set; }

        public string PortrailUrl { get; set; }

        public EDeviceType DevType { get; set; }

        public System.Windows.Media.Imaging.BitmapImage Image = null;
        public CallType Calltype { get; set; }

        public bool ContentOnly { get; set; }

        public bool CallFromGalvelio { get; set; }
        public bool ConferenceCall { get; set; }
        public bool GroupCall { get; set; }

        /// <summary>
        /// Image starts as the shared resource imageDefaulContact. FindResource throws if that
        /// resource is missing. GroupCall is left at false.
        /// </summary>
        public CallPeerInfo()
        {
            Id = string.Empty;
            DisplayName = string.Empty;
            Number = string.Empty;
            PortrailUrl = string.Empty;
            DevType = EDeviceType.EDTUnknown;
            Calltype = CallType.CALL_NONE;
            CallFromGalvelio = false;
            ConferenceCall = false;
            ContentOnly = false;
            Image = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource("imageDefaulContact");
        }

        /// <summary>
        /// Strings are stored exactly as given, null included; ToString prints a null one as
        /// "null".
        /// </summary>
        public CallPeerInfo(string Id, String displayName, String number, String url, EDeviceType type, CallType direction, bool isCallFromGalvelio = false)
        {
            this.Id = Id;
            DisplayName = displayName;
            Number = number;
            PortrailUrl = url;
            DevType = type;
            Calltype = direction;
            CallFromGalvelio = isCallFromGalvelio;
            ConferenceCall = false;
            ContentOnly = false;
            Image = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource("imageDefaulContact");
        }

        public override string ToString()
        {
            return "CallPeerInfo: " +
                "Id: " + (Id == null ? "null" : Id) +
                ", DisplayName: " + (DisplayName == null ? "null" : DisplayName) +
                ", Number: " + (Number == null ? "null" : Number) +
                ", PortrailUrl: " + (PortrailUrl == null ? "null" : PortrailUrl) +
                ", DevType: " + DevType +
                ", Calltype: " + Calltype +
                ", CallFromGalvelio: " + CallFromGalvelio +
                ", ConferenceCall: " + ConferenceCall +
                ", ContentOnly: " + ContentOnly;
        }
    }

    public class CallSession
    {
        /// <summary>
        /// Number of counted ticks after which the session is treated as unhandled.
        /// </summary>
        private const int UNHANLE_TIMEOUT = 60;
        /// <summary>
        /// Stays true once reached, since nothing here resets the counter.
        /// </summary>
        public bool IsUnhandleTimeOut
        {
            get
            {
                return mTimeCount >= UNHANLE_TIMEOUT;
            }
        }

        // only using while calling
        public CallInfoManaged mCallInfoManaged = null;

        /// <summary>
        /// Snapshot of the SDK call state taken when the session is built.
        /// </summary>
        public CallStateManaged mPreCallState = CallStateManaged.CALL_STATE_MANAGED_NONE;

        /// <summary>
        /// Stays -1 for sessions built from a CallPeerInfo.
        /// </summary>
        public int mCallIndex = -1;

        public bool mIsActiveCall = false;

        public bool mIsPopedWindow = false;

        public OnCallInfoRmvCallBack mRmvCallBack = null;
        public delegate void OnCallInfoRmvCallBack();

        /// <summary>
        /// Static flags shared by every session, not kept per call.
        /// </summary>
        public static bool mIsPairGalvelioConfActiveCall = false;
        public static bool mIsCallerFromBruce = false;
        public static bool mIsRunningCallReplace = false;
        public bool mIsGalvelioAddBruce = false;

        public bool mIsAutoAnswer = false;
        public bool mIsConfCall = false;

        public CallUrlInfoResponse mCallUrlInfoBySchedule = null;

        private int mTimeCount = 0;
        /// <summary>
        /// One tick. No counting happens while the SDK call is incoming, generating ringback or
        /// idle; sessions without an SDK record always count. The 60th counted tick runs the
        /// removal callback; later ticks keep counting but no longer match the equality test.
        /// </summary>
        public void UnhanleTimeCount()
        {
            if (null != mCallInfoManaged
                && ((mCallInfoManaged.callState == CallStateManaged.CALL_STATE_Incoming_Received
                   || mCallInfoManaged.callState == CallStateManaged.CALL_STATE_Outgoing_Ringback_Generated)
                       || mCallInfoManaged.callState == CallStateManaged.CALL_STATE_MANAGED_NONE))
            {
                return;
            }

            mTimeCount++;
            if (mTimeCount == UNHANLE_TIMEOUT)
            {
                RunRmvCallBack();
            }
        }

        /// <summary>
        /// The field is cleared before the call, so the callback runs at most once per assignment,
        /// even if it calls this method again.
        /// </summary>
        public void RunRmvCallBack()
        {
            if (mRmvCallBack != null)
            {
                var cb = mRmvCallBack;
                mRmvCallBack = null;
                cb();
            }
        }

        /// <summary>
        /// mPreCallState starts from the call's state at this moment.
        /// </summary>
        public CallSession(CallInfoManaged callInfoManaged, int callIndex)
        {
            log.Info(String.Format("new CallSession info:callIndex:{0},mPreCallState:{1}", callIndex, mPreCallState));

            mCallInfoManaged = callInfoManaged;
            mCallIndex = callIndex;
            mPreCallState = callInfoManaged.callState;
        }

        public CallPeerInfo mPeerCallInfo = null;
        /// <summary>
        /// Session known only by its peer, without an SDK call record; the name then comes from the
        /// peer.
        /// </summary>
        public CallSession(CallPeerInfo peerCallInfo)
        {
            mPeerCallInfo = peerCallInfo;
        }

        /// <summary>
        /// The SDK remote name wins whenever a call record exists, even if that name is empty; with
        /// neither source the result is an empty string.
        /// </summary>
        public string CallDisplayName
        {
            get
            {
                if (null != mCallInfoManaged)
                {
                    return mCallInfoManaged.remoteName;
                }
                else if (null != mPeerCallInfo)
                {
                    return mPeerCallInfo.DisplayName;
                }

                return string.Empty;
            }
        }
        private static ILog log = LogManager.GetLogger(typeof(CallSession).Name);

    }

    /// <summary>
    /// An application window offered for sharing. Only IsVisible raises PropertyChanged; the other
    /// properties are not pushed to bound views.
    /// </summary>
    public class AppInfoManagedWrapped : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public string AppName { get; set; }
        public int category { get; set; }
        public string categeryDescription { get; set; }
        public IntPtr HAppMainWnd { get; set; }
        public System.Drawing.Rectangle monitorRect { get; set; }
        public System.Windows.Media.Imaging.BitmapSource Thumbnail { get; set; }
        public string ProcessName { get; set; }
        public UInt32 ProcessId { get; set; }
        private string isVisible="";

        public string IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                isVisible = value;
                if (null != PropertyChanged)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsVisible"));
            }
        }


    }
}
