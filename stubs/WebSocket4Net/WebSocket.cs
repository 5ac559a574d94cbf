// Stands in for WebSocket4Net.WebSocket: the members the library calls, handing the socket work on to
// System.Net.WebSockets.ClientWebSocket; a background thread connects and receives, and raises the events.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using SuperSocket.ClientEngine.Proxy;

namespace WebSocket4Net
{
    public enum WebSocketState
    {
        None = -1,
        Connecting = 0,
        Open = 1,
        Closing = 2,
        Closed = 3
    }

    public class SecurityOption
    {
        /// <summary>
        /// Nothing here reads this flag, so a server certificate whose name does not match the host
        /// still fails ClientWebSocket's default TLS check, unlike WebSocket4Net, which accepts
        /// such a certificate when the flag is set.
        /// </summary>
        public bool AllowNameMismatchCertificate { get; set; }
    }

    public class WebSocket
    {
        private readonly Uri mUri;
        private readonly object mSendLock = new object();
        private ClientWebSocket mSocket;
        private CancellationTokenSource mCancel;
        private volatile WebSocketState mState = WebSocketState.None;
        private int mClosedRaised = 0;

        public event EventHandler Opened;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<DataReceivedEventArgs> DataReceived;
        public event EventHandler<SuperSocket.ClientEngine.ErrorEventArgs> Error;
        public event EventHandler Closed;

        public WebSocket(string uri)
        {
            mUri = new Uri(uri);
            Security = new SecurityOption();
        }

        public bool EnableAutoSendPing { get; set; }

        public int AutoSendPingInterval { get; set; }

        public HttpConnectProxy Proxy { get; set; }

        public SecurityOption Security { get; private set; }

        public WebSocketState State
        {
            get { return mState; }
        }

        public void Open()
        {
            mSocket = new ClientWebSocket();
            mCancel = new CancellationTokenSource();
            if (EnableAutoSendPing && AutoSendPingInterval > 0)
            {
                mSocket.Options.KeepAliveInterval = TimeSpan.FromSeconds(AutoSendPingInterval);
            }
            if (Proxy != null)
            {
                mSocket.Options.Proxy = Proxy.ToWebProxy();
            }
            mState = WebSocketState.Connecting;

            Thread thread = new Thread(run);
            thread.IsBackground = true;
            thread.Name = "WebSocket " + mUri.Host;
            thread.Start();
        }

        public void Close(string reason)
        {
            if (mState != WebSocketState.Open && mState != WebSocketState.Connecting)
            {
                return;
            }

            bool wasOpen = mState == WebSocketState.Open;
            mState = WebSocketState.Closing;
            if (!wasOpen)
            {
                mCancel.Cancel();
                return;
            }

            ClientWebSocket socket = mSocket;
            CancellationTokenSource cancel = mCancel;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    lock (mSendLock)
                    {
                        socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, reason, CancellationToken.None).Wait(5000);
                    }
                }
                catch (Exception)
                {
                }
                // the receive loop ends on the peer's close frame; stop waiting for it after a while
                Thread.Sleep(5000);
                cancel.Cancel();
            });
        }

        public void Send(string message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message);
            send(data, 0, data.Length, WebSocketMessageType.Text);
        }

        public void Send(byte[] data, int offset, int length)
        {
            send(data, offset, length, WebSocketMessageType.Binary);
        }

        private void send(byte[] data, int offset, int length, WebSocketMessageType type)
        {
            if (mState != WebSocketState.Open)
            {
                raiseError(new Exception("The socket is not connected!"));
                return;
            }

            try
            {
                lock (mSendLock)
                {
                    // The caller's thread waits here until ClientWebSocket has sent the whole
                    // frame, unlike WebSocket4Net, whose Send queues the data and returns at once.
                    mSocket.SendAsync(new ArraySegment<byte>(data, offset, length), type, true, mCancel.Token).Wait();
                }
            }
            catch (Exception e)
            {
                raiseError(e);
            }
        }

        private void run()
        {
            try
            {
                mSocket.ConnectAsync(mUri, mCancel.Token).Wait();
            }
            catch (Exception e)
            {
                fail(e);
                return;
            }

            if (mState != WebSocketState.Connecting)
            {
                mSocket.Abort();
                raiseClosed(EventArgs.Empty);
                return;
            }

            mState = WebSocketState.Open;
            EventHandler opened = Opened;
            if (opened != null)
            {
                opened(this, new ConnectedEventArgs(getLocalAddress()));
            }

            try
            {
                receiveLoop();
            }
            catch (Exception e)
            {
                fail(e);
            }
        }

        private void receiveLoop()
        {
            byte[] buffer = new byte[8192];
            MemoryStream message = new MemoryStream();
            while (true)
            {
                WebSocketReceiveResult result = mSocket.ReceiveAsync(new ArraySegment<byte>(buffer), mCancel.Token).Result;
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    if (mState == WebSocketState.Open)
                    {
                        mState = WebSocketState.Closing;
                        lock (mSendLock)
                        {
                            mSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait(5000);
                        }
                    }
                    short code = (short)(result.CloseStatus.HasValue ? (int)result.CloseStatus.Value : 1005);
                    raiseClosed(new ClosedEventArgs(code, result.CloseStatusDescription ?? string.Empty));
                    return;
                }

                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                {
                    continue;
                }

                byte[] data = message.ToArray();
                message.SetLength(0);
                if (result.MessageType == WebSocketMessageType.Text)
                {
                    EventHandler<MessageReceivedEventArgs> handler = MessageReceived;
                    if (handler != null)
                    {
                        handler(this, new MessageReceivedEventArgs(Encoding.UTF8.GetString(data)));
                    }
                }
                else
                {
                    EventHandler<DataReceivedEventArgs> handler = DataReceived;
                    if (handler != null)
                    {
                        handler(this, new DataReceivedEventArgs(data));
                    }
                }
            }
        }

        // an error while connecting or receiving: Error, then Closed, as WebSocket4Net does
        private void fail(Exception e)
        {
            bool closing = mState == WebSocketState.Closing;
            if (!closing)
            {
                raiseError(e is AggregateException && e.InnerException != null ? e.InnerException : e);
            }
            raiseClosed(EventArgs.Empty);
        }

        private void raiseError(Exception e)
        {
            EventHandler<SuperSocket.ClientEngine.ErrorEventArgs> handler = Error;
            if (handler != null)
            {
                handler(this, new SuperSocket.ClientEngine.ErrorEventArgs(e));
            }
        }

        private void raiseClosed(EventArgs args)
        {
            if (Interlocked.Exchange(ref mClosedRaised, 1) != 0)
            {
                return;
            }
            mState = WebSocketState.Closed;
            try
            {
                mSocket.Dispose();
            }
            catch (Exception)
            {
            }
            EventHandler handler = Closed;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        // the local address of the route to the server (ClientWebSocket does not show its socket)
        private string getLocalAddress()
        {
            try
            {
                string host = mUri.DnsSafeHost;
                int port = mUri.Port;
                if (Proxy != null)
                {
                    DnsEndPoint dns = Proxy.ProxyEndPoint as DnsEndPoint;
                    IPEndPoint ip = Proxy.ProxyEndPoint as IPEndPoint;
                    host = dns != null ? dns.Host : ip.Address.ToString();
                    port = dns != null ? dns.Port : ip.Port;
                }
                IPAddress[] addresses = Dns.GetHostAddresses(host);
                IPAddress target = Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
                using (Socket probe = new Socket(target.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                {
                    probe.Connect(target, port);
                    return ((IPEndPoint)probe.LocalEndPoint).Address.ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
