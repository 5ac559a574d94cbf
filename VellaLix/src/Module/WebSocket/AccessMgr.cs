/*
 * Frames text messages for an access-server WebSocket and dispatches incoming frames by component.
 * Every frame carries a two-byte header, a component id and an extension byte, followed by UTF-8
 * text. Signaling and surveillance frames go to the callbacks, and business and real notifications
 * go to a NotificationMgr. Each real notification is answered with an ACK that carries the current
 * notification floor. On each open, PC client and SDK devices post a registration with version,
 * OS, floor, location and the last disconnect reason. Outgoing work is queued on the base class's
 * CurHandler, and only the first connection's URI carries a start flag.
 */
using System;
using System.Device.Location;
using System.Text;

using VellaLix.Module.Log;
using VellaLix.Module.DataCenter;
using VellaLix.Module.RestAPI;


using VellaLix.Service.Types;
using VellaLix.Utils.Common;

namespace VellaLix.Module.WebSocket
{
    class AccessMgr : WebSocketBase
    {
        /// <summary>
        /// Component ids are written into byte 0 of every outgoing frame and read from byte 0 of
        /// incoming ones; incoming ECHO, BIND, DEBUG and AUTOTEST frames are accepted but do
        /// nothing.
        /// </summary>
        public const int WS_MESSAGE_ECHO = 0;
        public const int WS_MESSAGE_SIGNALING = 1;
        public const int WS_MESSAGE_BUSINESS = 2;
        public const int WS_MESSAGE_REAL_NOTIFICATION = 3;
        public const int WS_MESSAGE_SURV = 4;
        public const int WS_MESSAGE_BIND = 20;
        public const int WS_MESSAGE_DEBUG = 200;
        public const int WS_MESSAGE_AUTOTEST = 201;


        /// <summary>
        /// Second header byte; incoming frames are decoded as UTF-8 only when this byte equals it,
        /// and other values are dropped without a log.
        /// </summary>
        private const byte NO_EXT = 0;
        private IAccessMgrCallbacks mCallbacks;
        private NotificationMgr mNotificationMgr;
		private IDatabaseMgr mDbMgr;

        private WinDeviceType mDevType;

        /// <summary>
        /// This class keeps its own copy, filled by onWSDisconnectedHandle, so the next
        /// registration can report why the previous connection ended; it stays E_INIT and empty
        /// until the first disconnect.
        /// </summary>
        private WSError mLastDisconnectCode = WSError.E_INIT;
        private string mLastDisconnectMessage = string.Empty;

        private RestAPI.RestAPI mRestAPI;

        /// <summary>
        /// Cleared at the end of the first successful open, so only the very first connect URI gets
        /// the start flag and later reconnections do not.
        /// </summary>
        private bool mIsFirstConnect = true;

        /// <summary>
        /// The NotificationMgr is built here with the same REST API, callbacks, log uploader and
        /// database, so notification handling shares state with this class.
        /// </summary>
        public AccessMgr(RestAPI.RestAPI restAPI, LogUploader mLogMgr, IDatabaseMgr dbMgr,IAccessMgrCallbacks callbacks, WinDeviceType devType) : base(typeof(AccessMgr).Name)
        {
            this.mCallbacks = callbacks;
            this.mDbMgr = dbMgr;
            this.mDevType = devType;
            this.mRestAPI = restAPI;
            this.mNotificationMgr = new NotificationMgr(restAPI, callbacks, mLogMgr, mDbMgr);
        }

        ~AccessMgr()
        {

        }

        /// <summary>
        /// The fields are filled inside the posted action, so the floor and the last disconnect
        /// code and message are read when the message is built, not when register is called.
        /// Latitude and longitude are set only for a known location. hwVersion is replaced by the
        /// model name only when the caller passes an empty string, as onWebSocketOpenedHandle does.
        /// </summary>
        public void register(RegisterVersionInfo registerVerionInfo)
        {
            CurHandler.postAction(() => 
            {
                //补全部分信息
                registerVerionInfo.version = VersionUtil.getSoftwareVersion();
                registerVerionInfo.floor = mDbMgr.getNotificationFloor();  // 读取数据中心
                registerVerionInfo.osVersion = OperationSystem.getOSVersion();//版本号+编译号
                registerVerionInfo.appType = "office";
                registerVerionInfo.lastDisconnectCode = (int)mLastDisconnectCode;
                registerVerionInfo.lastDisconnectMessage = mLastDisconnectMessage;

                GeoCoordinate location = mRestAPI.GetGeoCoordinate();
                if (location != null && !location.IsUnknown)
                {
                    registerVerionInfo.latitude = location.Latitude;
                    registerVerionInfo.longitude = location.Longitude;
                }

                if (registerVerionInfo.hwVersion.Length <= 0)
                {
                    registerVerionInfo.hwVersion = SysInfoUtil.getModelName();
                }
                this.logger.Info("handle BS_WS_REGISTER, versionInfos = " + registerVerionInfo);
                wsSendMessage(WS_MESSAGE_REAL_NOTIFICATION, JsonUtil.toJson(registerVerionInfo));
            });
        }

        /// <summary>
        /// isSurv selects the component id: true sends on WS_MESSAGE_SURV (4), false on
        /// WS_MESSAGE_SIGNALING (1); the text is sent unchanged.
        /// </summary>
        public void sendSignalMessage(string message,bool isSurv)
        {
            CurHandler.postAction(() =>
            {
                if (isSurv)
                {
                    wsSendMessage(WS_MESSAGE_SURV, message);
                }else
                {
                    wsSendMessage(WS_MESSAGE_SIGNALING, message);
                }
                
            });
        }

        public void sendNotificationAck(string ack)
        {
            CurHandler.postAction(() =>
            {
                wsSendMessage(WS_MESSAGE_REAL_NOTIFICATION, ack);
            });
        }

        /// <summary>
        /// The flag is appended with "&amp;" and no "?" is added, so it extends a query string the
        /// base URI already has. Example: a URI ending in "?id=1" becomes "...?id=1&amp;start=true"
        /// on the first connect only.
        /// </summary>
        protected override String getConnectUri()
        {
            String uri = base.getConnectUri();
            if (uri != null && mIsFirstConnect)
            {
                uri += "&start=true";
            }
            return uri;
        }

        /// <summary>
        /// Runs on the socket library's receive thread, because the base class wires
        /// onWebSocketDataReceived to the socket event directly; only the ACK send is moved onto
        /// the handler.
        /// </summary>
        public void onMessage(int component, string message)
        {
            logger.Info("onWSMessage, category(" + component + "), msg:" + message);

            int key = component;
            switch (key)
            {
                case WS_MESSAGE_ECHO:
                    break;
                case WS_MESSAGE_SIGNALING:
                    mCallbacks.onAccessServerCallMsgReceived(message, false);
                    break;
                case WS_MESSAGE_BUSINESS:
                    mNotificationMgr.handleBusinessNotification(message);
                    break;
                case WS_MESSAGE_REAL_NOTIFICATION:
                    mNotificationMgr.handleRealNotificaton(message);
                    // The floor is read after handleRealNotificaton returns, so the ACK reports
                    // whatever floor value is stored once the notification has been handled.
                    string ack = "{\"subtype\":\"ACK\", \"floor\": " + mDbMgr.getNotificationFloor().ToString() + " }";
                    sendNotificationAck(ack);
                    break;
                case WS_MESSAGE_SURV:
                    mCallbacks.onAccessServerCallMsgReceived(message, true);
                    break;
                case WS_MESSAGE_BIND:
                case WS_MESSAGE_DEBUG:
                case WS_MESSAGE_AUTOTEST:
                    break;
                default:
                    logger.Info("ignore message because no message to support code=" + component);
                    break;
            }
        }


        /// <summary>
        /// Null strings, and strings that encode to zero bytes, are dropped. Example: "hi" on
        /// component 3 becomes the four bytes [3, 0, 'h', 'i'].
        /// </summary>
        private void wsSendMessage(int component, String s)
        {
            if (s == null)
            {
                return;
            }

            int indext = -1;
            // Messages containing the substring "crypto" are still sent, but their content is not
            // written to the log.
            indext = s.IndexOf("crypto");
            if (indext < 0)
            {
                logger.Info(String.Format("send message component={0}, content={1}", component, s));
            }
            
            byte[] buf = Encoding.UTF8.GetBytes(s);
            if (buf == null || buf.Length == 0)
            {
                return;
            }

            byte[] result = new byte[buf.Length + 2];
            result[0] = (byte)component;
            result[1] = NO_EXT;
            Array.Copy(buf, 0, result, 2, buf.Length);

            // Send does nothing when no socket exists, so a message queued while disconnected is
            // lost and not buffered.
            this.Send(result, 0, result.Length);
        }

        /// <summary>
        /// Runs on the handler after the base class has checked that the socket is open. Only
        /// PC_CLIENT and APPSDK register, with sysType "Windows-APP" or "Windows-SDK". The UI is
        /// then notified with the local IP and connectTestRun is started.
        /// </summary>
        protected override void onWebSocketOpenedHandle(Object sender, EventArgs args)
        {
            WebSocket4Net.ConnectedEventArgs e = (WebSocket4Net.ConnectedEventArgs)args;
            String localIP = e.LocalAddress;

            // register first.
            if (mDevType == WinDeviceType.PC_CLIENT || mDevType == WinDeviceType.APPSDK)
            {
                RegisterVersionInfo info = new RegisterVersionInfo();
                info.hwVersion = "";
                info.sysType = (mDevType == WinDeviceType.PC_CLIENT) ? "Windows-APP" : "Windows-SDK";
                register(info);
            }

            // Notify UI.
            WSConnectionStatus wsStatus = new WSConnectionStatus(true, WSError.E_NOERROR, localIP);
            mCallbacks.onAccessServerConnChanged(wsStatus);

            mRestAPI.connectTestRun();

            // Cleared last, so the registration queued above and any reconnection afterwards use
            // the URI without the start flag.
            mIsFirstConnect = false;
        }

        /// <summary>
        /// The code and reason are stored before the UI is notified, so a registration on the next
        /// open reports this disconnect.
        /// </summary>
        protected override void onWSDisconnectedHandle(WSError code, string reason)
        {
            mLastDisconnectCode = code;
            mLastDisconnectMessage = reason;
            WSConnectionStatus wsStatus = new WSConnectionStatus(false, code, String.Empty);
            mCallbacks.onAccessServerConnChanged(wsStatus);
        }

        /// <summary>
        /// Byte 0 is the component and byte 1 the extension byte; the text starts at offset 2.
        /// Frames whose byte 1 is not NO_EXT are ignored, and invalid UTF-8 is logged and dropped.
        /// </summary>
        protected override void onWebSocketDataReceived(object sender, WebSocket4Net.DataReceivedEventArgs args)
        {
            var e = args as WebSocket4Net.DataReceivedEventArgs;
            byte[] data = e.Data;
            int component = data[0] & 0xFF;
            int messageType = data[1] & 0xFF;

            if (messageType == NO_EXT)
            {
                //utf-8 message
                try
                {
                    var message = System.Text.Encoding.UTF8.GetString(data, 2, data.Length - 2);
                    this.onMessage(component, message);
                }
                catch (DecoderFallbackException ex)
                {
                    logger.Error("ignore message because unsupported UTF8:", ex);
                }

            }
        }

        /// <summary>
        /// Text frames are ignored; this protocol is handled only through the binary DataReceived
        /// path.
        /// </summary>
        protected override void onWebSocketMessageReceived(object sender, WebSocket4Net.MessageReceivedEventArgs args)
        {
            // Do nothing.
        }
    }
}
