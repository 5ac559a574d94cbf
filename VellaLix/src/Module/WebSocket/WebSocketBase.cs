/*
 * Maintains one reconnecting WebSocket4Net connection whose control work (connect, disconnect,
 * proxy change and the open, error and close events) is serialized on a Handler. That handler is a
 * per-instance one when set, otherwise a static one shared by all instances. Subclasses get open
 * and disconnect callbacks on that handler and data callbacks on the socket thread. Automatic
 * reconnection depends on mNeedWSRecovery, which connect sets and which disconnect, shutdown and
 * the security-key or other-device close codes clear. Socket errors schedule retries with growing
 * delays. Network address changes use WMI and NetworkInterface to check for a physical IPv4
 * adapter and whether the current local address still exists.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Management;

using WebSocket4Net;
using log4net;

using VellaLix.Utils.Common;
using VellaLix.Service.Types;

namespace VellaLix.Module.WebSocket
{
    public abstract class WebSocketBase
    {
        protected ILog logger = null;

        /// <summary>
        /// Set to WSConnecting after Open succeeds, WSConnected in the open callback, and
        /// WSDisconnected in handleWSDisconnected; handleNetworkAddressChanged reads it to decide
        /// whether to reconnect.
        /// </summary>
        private WSState mState = WSState.WSDisconnected;

        //internal
        static private Handler mStaticHandler = null;
        /// <summary>
        /// Not assigned in this class; while it is null, CurHandler uses the static handler, which
        /// the first constructed instance creates.
        /// </summary>
        protected Handler mDyncHandler = null;
        protected Uri mUri;
        /// <summary>
        /// GUID and Description of the adapters returned by the WMI query; it is rebuilt on every
        /// network check, and isPhysicalAdapter matches against it.
        /// </summary>
        private List<Dictionary<string, string>> mPhysicalAdapters;
        private WSError mLastDisconnectCode = WSError.E_INIT;
        private string mLastDisconnectMessage = string.Empty;
        /// <summary>
        /// Index into the reconnect delay table. It is reset on a successful open, on disconnect
        /// and on an immediate reconnect, and incremented for each error-driven retry.
        /// </summary>
        private int mRetryCount = 0;
        /// <summary>
        /// A single delegate instance is kept, so scheduleReconnection can cancel the pending retry
        /// by passing the same object to removeAction.
        /// </summary>
        private Action mReconnectionAction = null;
        /// <summary>
        /// Local IP reported by the last successful open; a network change does not force a
        /// reconnect while an up interface still has this IPv4 address.
        /// </summary>
        private String mLocalAddress = "";
        private bool mNeedWSRecovery = false;

        //web socket
        private WebSocket4Net.WebSocket mWebSocket = null;
        // For remove later
        private EventHandler mOpenVH = null;
        /// <summary>
        /// Handlers are stored once, so closeWebSocket can detach exactly the delegates that
        /// wsConnect attached.
        /// </summary>
        private EventHandler<WebSocket4Net.MessageReceivedEventArgs> mMessageReceivedVH = null;
        private EventHandler<DataReceivedEventArgs> mDataReceivedVH = null;
        private EventHandler<SuperSocket.ClientEngine.ErrorEventArgs> mErrorVH = null;
        private EventHandler mCloseVH = null;

        // proxy related
        private String mProxyHost;
        /// <summary>
        /// A port of -1, or an empty host, means no proxy; the buffer size is passed to
        /// HttpConnectProxy and defaults to 1024.
        /// </summary>
        private Int32 mProxyPort;
        private Int32 mProxyRecvBufferSize;

        // web socket event callback
        protected abstract void onWebSocketMessageReceived(object sender, WebSocket4Net.MessageReceivedEventArgs args);
        /// <summary>
        /// Data and message callbacks are wired straight to socket events and run on the socket
        /// library's thread; the disconnected and opened hooks are called from the handler.
        /// </summary>
        protected abstract void onWebSocketDataReceived(object sender, WebSocket4Net.DataReceivedEventArgs args);
        protected abstract void onWSDisconnectedHandle(WSError code, string reason);
        protected abstract void onWebSocketOpenedHandle(Object sender, EventArgs args);

        protected enum WSState
        {
            WSDisconnected = 0,
            WSConnected = 1,
            WSConnecting = 2
        }

        /// <summary>
        /// Every instance subscribes to NetworkAddressChanged here, and shutdown removes it. The
        /// static handler is created only when none exists, so instances share it.
        /// </summary>
        public WebSocketBase(String module)
        {
            this.logger = log4net.LogManager.GetLogger("websocket_" + module);
            mProxyHost = string.Empty;
            mProxyPort = -1;
            mProxyRecvBufferSize = 1024;

            if (mStaticHandler == null)
            {
                mStaticHandler = new Handler("WebsocketHandlerThread");
            }

            mReconnectionAction = new Action(wsConnect);
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(onNetworkAddressChanged);

            mOpenVH = new EventHandler(onWebSocketOpened);
            mErrorVH = new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(onWebSocketError);
            mCloseVH = new EventHandler(onWebSocketClosed);
            mDataReceivedVH = new EventHandler<WebSocket4Net.DataReceivedEventArgs>(onWebSocketDataReceived);
            mMessageReceivedVH = new EventHandler<WebSocket4Net.MessageReceivedEventArgs>(onWebSocketMessageReceived);
        }

        /// <summary>
        /// Stops the shared handler and clears the field; the next constructed instance then
        /// creates a new one.
        /// </summary>
        static public void ShutDownStaticHandler()
        {
            if (mStaticHandler != null)
            {
                mStaticHandler.shutdown();
                mStaticHandler = null;
            }
        }

        // 我们一直使用mDyncHandler抛消息，但存在着一个问题，停止SDK后，不会destory mDyncHandler。如果
        // 上层继续抛消息，mDyncHandler还能继续收到然后在mWebSocket为空的情况下调用erroHandle，接下来进行
        // mWebSocket.Opened -= mOpenVH;会抛出异常。故而做此修正。
        protected Handler CurHandler
        {
            get { return mDyncHandler == null ? mStaticHandler : mDyncHandler; }
        }

        /// <summary>
        /// A null URI is ignored. The URI and the recovery flag are set on the handler before the
        /// connection attempt, so a pending reconnect and this connect run in order.
        /// </summary>
        public void connect(Uri uri)
        {
            if (uri == null)return;
            logger.Info("connect to " + uri.ToString());
            CurHandler.postAction(() =>
            {
                mUri = uri;
                mNeedWSRecovery = true;
                wsConnect();
            });
        }

        /// <summary>
        /// Clearing mUri makes getConnectUri return null, so any reconnect still queued after this
        /// point returns from wsConnect without opening a socket.
        /// </summary>
        public void disconnect()
        {
            logger.Info("disconnect to " + mUri?.ToString());
            CurHandler.postAction(() =>
            {
                mUri = null;
                mRetryCount = 0;
                mNeedWSRecovery = false;
                wsDisconnect(WSError.E_INIT, "normal stop websocket.");
            });
        }

        /// <summary>
        /// Event handlers are detached before Close, so closing here raises no Closed or Error
        /// callbacks into this class; wsDisconnect reports the disconnect itself instead.
        /// </summary>
        private void closeWebSocket()
        {
            if (mWebSocket != null)
            {
                mWebSocket.Opened -= mOpenVH;
                mWebSocket.Error -= mErrorVH;
                mWebSocket.Closed -= mCloseVH;
                mWebSocket.MessageReceived -= mMessageReceivedVH;
                mWebSocket.DataReceived -= mDataReceivedVH;
                mWebSocket.Close("EOF");
                mWebSocket = null;
            }
        }

        /// <summary>
        /// The recovery flag is cleared first, so the disconnect below schedules no retry. The
        /// disconnect is sent with sendAction before the per-instance handler is shut down and
        /// nulled, which returns CurHandler to the static handler. The static handler is left
        /// running because other instances share it.
        /// </summary>
        public void shutdown()
        {
            mNeedWSRecovery = false;
            NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(onNetworkAddressChanged);
            CurHandler.sendAction(() => 
            {
                wsDisconnect(WSError.E_INIT, "normal stop websocket.");
            });

            // 将mDyncHandler退化成null是为了让CurHandler使用mStaticHandler
            // mStaticHandler是终止的唯一方式
            if (mDyncHandler != null)
            {
                mDyncHandler.shutdown();
                mDyncHandler = null;
            }
            // do not terminate mStaticHandler
        }

        /// <summary>
        /// Returns null when no URI is set, which is the signal for wsConnect to do nothing;
        /// subclasses can extend the string.
        /// </summary>
        protected virtual String getConnectUri()
        {
            if (mUri == null)
            {
                return null;
            }

            return mUri.ToString();
        }

        /// <summary>
        /// Any existing socket is closed and replaced, so at most one socket is held. Automatic
        /// pings are enabled with an interval of 30. The state becomes WSConnecting only if Open
        /// does not throw; a throw is only logged and schedules no retry here.
        /// </summary>
        private void wsConnect()
        {
            String uriString = getConnectUri();
            if (uriString == null)
            {
                return;
            }

            closeWebSocket();
            logger.Info("websocket connect : " + uriString);
            mWebSocket = new WebSocket4Net.WebSocket(uriString);
            mWebSocket.EnableAutoSendPing = true;
            mWebSocket.AutoSendPingInterval = 30;

            // if has proxy, setup connect proxy, otherwise use empty proxy
            EndPoint proxy = createProxyEndpoint();
            if (proxy != null)
            {
                // The proxy is used only when createProxyEndpoint returns an endpoint; otherwise
                // the socket connects directly.
                var httpConnectProxy = new SuperSocket.ClientEngine.Proxy.HttpConnectProxy(proxy, mProxyRecvBufferSize);
                mWebSocket.Proxy = httpConnectProxy;
                //AllowNameMismatchCertificate = false 语句是让客户端检查服务端证书中的网址是否与实际一致。
                mWebSocket.Security.AllowNameMismatchCertificate = false;
            }

            // handle websocket event
            mWebSocket.Opened += mOpenVH;
            mWebSocket.Error += mErrorVH;
            mWebSocket.Closed += mCloseVH;
            mWebSocket.MessageReceived += mMessageReceivedVH;
            mWebSocket.DataReceived += mDataReceivedVH;

            // open socket
            try
            {
                mWebSocket.Open();
                mState = WSState.WSConnecting;
            }
            catch (Exception e)
            {
                logger.Error("fail to connect " + e.Message, e);
            }
        }

        /// <summary>
        /// A null host becomes empty, which means no proxy. The connection is torn down and rebuilt
        /// only when the host, port or buffer size actually changes. Calling it again with
        /// identical values does nothing. The reconnect attempt returns early when no URI has been
        /// set by connect.
        /// </summary>
        public void setWebProxy(String host, int port, int recvBufferSize)
        {
            CurHandler.postAction(() =>
            {
                if (host == null)
                {
                    host = string.Empty;
                }
                logger.Info("setWebProxy " + host + " " + port + " recv buffer size " + recvBufferSize);
                if (!host.Equals(mProxyHost) || port != mProxyPort || recvBufferSize != mProxyRecvBufferSize)
                {
                    // update and clear
                    logger.Info("web socket proxy changed old " + mProxyHost + " " + mProxyPort + " " + mProxyRecvBufferSize);
                    mProxyHost = host;
                    mProxyPort = port;
                    mProxyRecvBufferSize = recvBufferSize;
                    wsDisconnect(WSError.E_NOERROR, "proxy changed");
                    wsConnect();
                }
            });
        }

        // create epoint according mProxyHosta and mProxyPort
        private EndPoint createProxyEndpoint()
        {
            // Returns null when the port is -1 or the host is empty. An IP literal gives an
            // IPEndPoint; any other host makes IPAddress.Parse throw and falls back to a
            // DnsEndPoint. If that constructor also throws, for example on an out-of-range port,
            // the result is null and no proxy is used.
            EndPoint proxy = null;
            if (-1 == mProxyPort || mProxyHost.Length == 0)
            {
                return proxy;
            }

            try
            {
                proxy = new IPEndPoint(IPAddress.Parse(mProxyHost), mProxyPort);
                logger.Info("create ip ep");
            }
            catch (Exception)
            {
                try
                {
                    proxy = new DnsEndPoint(mProxyHost, mProxyPort);
                    logger.Info("create dns ep");
                }
                catch (Exception)
                {
                    proxy = null;
                }
            }

            return proxy;
        }

        /// <summary>
        /// The query excludes adapters made by Microsoft and those whose PNPDeviceID starts with
        /// ROOT\. On a query failure the list stays empty, so no interface counts as physical and
        /// the network is reported unavailable.
        /// </summary>
        private void updatePhysicalAdapters()
        {
            mPhysicalAdapters = new List<Dictionary<string, string>>();
            SelectQuery selectQuery = 
                new SelectQuery(@"SELECT * 
                                     FROM   Win32_NetworkAdapter 
                                     WHERE  Manufacturer != 'Microsoft' 
                                            AND NOT PNPDeviceID LIKE 'ROOT\\%'");
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(selectQuery))
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (var item in collection)
                    {
                        using (item)
                        {
                            Dictionary<string, string> adapter = new Dictionary<string, string>();
                            adapter["GUID"] = item["GUID"] as string;
                            adapter["Description"] = item["Description"] as string;

                            mPhysicalAdapters.Add(adapter);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.logger.Error("failed to query Win32_NetworkAdapter" + e.StackTrace);
            }
        }

        /// <summary>
        /// NetworkAddressChanged is raised on a system thread; posting the check keeps it
        /// serialized with the other connection work.
        /// </summary>
        private void onNetworkAddressChanged(object sender, EventArgs e)
        {
            CurHandler.postAction(handleNetworkAddressChanged);
        }

        /// <summary>
        /// Compares the interface Id with the WMI GUID by exact string equality; a null list
        /// matches nothing.
        /// </summary>
        private bool isPhysicalAdapter(string id)
        {
            if (mPhysicalAdapters == null)
                return false;
            foreach (var adapter in mPhysicalAdapters)
            {
                if (adapter["GUID"] == id)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Interfaces that are down, loopback or tunnel are skipped. available becomes true only if
        /// a remaining interface is in the physical list and has an IPv4 unicast address.
        /// needReconnect becomes false if any remaining interface, physical or not, still has
        /// mLocalAddress as an IPv4 address. Example: the old address on a non-physical adapter
        /// clears needReconnect without setting available.
        /// </summary>
        private void checkNetworkAvailable(ref Boolean available, ref Boolean needReconnect)
        {
            needReconnect = true;
            available = false;
            updatePhysicalAdapters();
            foreach (var item in NetworkInterface.GetAllNetworkInterfaces())
            {
                NetworkInterface adapter = item as NetworkInterface;
                if (adapter.OperationalStatus != OperationalStatus.Up
                    || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback
                    || adapter.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                {
                    continue;
                }

                Boolean test = isPhysicalAdapter(adapter.Id);

                foreach (var address in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        if (test)
                        {
                            available = true;
                        }
 
                        String value = address.Address.ToString();
                        if (value == mLocalAddress)
                        {
                            needReconnect = false;
                        }

                        logger.Info("NetworkChanged: available address:" + address.Address);
                    }
                }
            }
        }

        /// <summary>
        /// Closes first and then reports through handleWSDisconnected; the handlers are detached,
        /// so this is the only report for this close.
        /// </summary>
        private void wsDisconnect(WSError code, string reason)
        {
            logger.Info("wsDisconnect " + mWebSocket);
            closeWebSocket();
            handleWSDisconnected(code, reason);
        }

        /// <summary>
        /// There are three outcomes. With no physical IPv4 address, it disconnects with
        /// E_NO_NEWTWORK and schedules nothing. With a physical address but mLocalAddress gone, it
        /// disconnects and schedules an immediate retry. With both present, it schedules a retry
        /// only if the state is WSDisconnected. An immediate retry resets the count to 0, so it
        /// still waits 1000 ms.
        /// </summary>
        private void handleNetworkAddressChanged()
        {
            bool needReconnect = true;
            bool available = false;

            checkNetworkAvailable(ref available, ref needReconnect);
            
            if (!available || needReconnect)
            {
                logger.Info("handleNetworkAddressChangedCallback: Network changed, reconnect websocket");
                wsDisconnect(WSError.E_NO_NEWTWORK, "network disconnected.");
                if (available)
                {
                    scheduleReconnection(true);
                }
            }
            else if (available)
            {
                if (mState == WSState.WSDisconnected)
                {
                    scheduleReconnection(true);
                }
            }
        }

        /// <summary>
        /// Only events carrying ConnectedEventArgs are handled. The posted check uses the current
        /// socket field, so an open that arrives after the socket was closed and cleared is
        /// dropped. On success the retry count resets and any queued wsConnect is removed before
        /// the subclass hook runs.
        /// </summary>
        private void onWebSocketOpened(Object sender, EventArgs args)
        {
            if (System.EventArgs.Empty != args && args is WebSocket4Net.ConnectedEventArgs)
            {
                WebSocket4Net.ConnectedEventArgs e = args as WebSocket4Net.ConnectedEventArgs;
                String localIP = e.LocalAddress;
                logger.Info("websocket connected with ip " + localIP);

                CurHandler.postAction(() =>
                {
                    if (mWebSocket == null || (mWebSocket.State != WebSocket4Net.WebSocketState.Open))
                    {
                        logger.Error("web socket is not existed or not opened.");
                        return;
                    }

                    mLocalAddress = localIP;
                    mRetryCount = 0;
                    CurHandler.removeAction(wsConnect);

                    mState = WSState.WSConnected;
                    onWebSocketOpenedHandle(sender, args);
                });
            }
        }
        
        /// <summary>
        /// The socket is not closed here; the fixed code and reason passed on are what
        /// handleWSDisconnected uses to schedule a delayed retry.
        /// </summary>
        private void onWebSocketError(Object sender, SuperSocket.ClientEngine.ErrorEventArgs args)
        {
            Exception exception = args.Exception;
            logger.Error("onWebSocketError with exception ", exception);
            // Websocket will close
            CurHandler.postAction(() =>
            {
                handleWSDisconnected(WSError.E_UNKOWN, "Websocket exception");
            });
        }

        /// <summary>
        /// Records the state, code and reason, then calls the subclass hook last. The security-key
        /// and other-device codes clear mNeedWSRecovery, so scheduleReconnection does nothing until
        /// connect is called again.
        /// </summary>
        private void handleWSDisconnected(WSError code, string reason)
        {
            logger.Info("onDisconnect, code =" + code + "message = " + reason);
            mState = WSState.WSDisconnected;
            mLastDisconnectCode = code;
            mLastDisconnectMessage = reason;

            switch (code)
            {
                case WSError.E_INVALIDATE_SECURITY_KEY:
                case WSError.E_LOGIN_FROM_OTHER_DEVICE:  // IAC website
                    // Can't recovery. stop WS.
                    mNeedWSRecovery = false;
                    break;

                default:
                    // Don't need process other error code;
                    break;
            }

            // Only the exact pair produced by onWebSocketError schedules a retry here, and with
            // connectNow false the retry count grows. Close events with a server reason do not
            // reschedule through this check.
            if (WSError.E_UNKOWN == code && reason.Equals("Websocket exception"))
			      scheduleReconnection(false);

            onWSDisconnectedHandle(code, reason);  // Give sub-class handle
        }

        /// <summary>
        /// Returns milliseconds: count 0 gives 1000, 1 gives 5000, 2 gives 10000, and 3 or more
        /// gives 20000. A negative count is treated as 0.
        /// </summary>
        private long getTimeOfDelay(int retryCount)
        {
            int[] RECONNECT_INTERVALS = { 1, 5, 10, 20, 20 };
            if (retryCount < 0)
                retryCount = 0;

            int MAX_RETRY = 4;
            if (retryCount > MAX_RETRY)
                return 20 * 1000;
            else
                return RECONNECT_INTERVALS[retryCount] * 1000;
        }

        /// <summary>
        /// Any pending retry is cancelled first, so at most one is queued. A new one is posted only
        /// while recovery is wanted and a physical IPv4 adapter exists. Example: repeated socket
        /// errors starting from count 0 wait 5000, 10000, 20000 and then 20000 ms, because the
        /// count is incremented before the lookup.
        /// </summary>
        private void scheduleReconnection(Boolean connectNow)
        {
            CurHandler.removeAction(mReconnectionAction);

            if (mNeedWSRecovery)
            {
                bool needReconnect = true;
                bool available = false;
                checkNetworkAvailable(ref available, ref needReconnect);

                if (available)
                {
                    if (connectNow)
                    {
                        mRetryCount = 0;
                    }
                    else
                    {
                        mRetryCount++;
                    }
                    long delay = getTimeOfDelay(mRetryCount);
                    logger.Info("delay " + delay + "ms to retry connect websocket");
                    CurHandler.postActionDelay(mReconnectionAction, delay);
                }
            }
        }

        /// <summary>
        /// A close with no ClosedEventArgs is reported as E_UNKOWN with reason "unknown". Otherwise
        /// the server's reason is kept, and close codes 4003 and 4001 map to
        /// E_INVALIDATE_SECURITY_KEY and E_LOGIN_FROM_OTHER_DEVICE. Every other code stays
        /// E_UNKOWN.
        /// </summary>
        private void onWebSocketClosed(Object sender, EventArgs args)
        {
            WSError wscode = WSError.E_UNKOWN;
            String reason = "unknown";
            if (System.EventArgs.Empty != args && args is ClosedEventArgs)
            {
                ClosedEventArgs e = args as ClosedEventArgs;
                reason = e.Reason;
                logger.Info("websocket Closed  code " + e.Code + " reason " + reason);

                if (e.Code == 4003)  // 接入侧4003错误码
                {
                    logger.Info("WS INVALID SEC KEY received!");

                    wscode = WSError.E_INVALIDATE_SECURITY_KEY;
                }
                else if (e.Code == 4001) //IAC website
                {
                    logger.Info("LOGIN FROM OTHER DEVICE received!");

                    wscode = WSError.E_LOGIN_FROM_OTHER_DEVICE;
                } 
            }            

            CurHandler.postAction(() =>
            {
                handleWSDisconnected(wscode, reason);
            });
        }


        /// <summary>
        /// The socket field is read once into a local, so the null check and the send use the same
        /// object even if the handler thread clears the field meanwhile; without a socket the
        /// message is silently dropped.
        /// </summary>
        public void Send(String msg)
        {
            logger.Debug("sendMessage: " + msg);
            WebSocket4Net.WebSocket ws = mWebSocket;
            if (ws != null)
            {
                ws.Send(msg);
            }
        }

        /// <summary>
        /// Uses the same single read of the socket field; the length is logged only when a socket
        /// exists.
        /// </summary>
        public void Send(byte[] data, int offset, int length)
        {
            WebSocket4Net.WebSocket ws = mWebSocket;
            if (ws != null)
            {
                ws.Send(data, offset, length);
                logger.Info(String.Format("websocket senddata length {0}", length));
            }
        }
    }
}
