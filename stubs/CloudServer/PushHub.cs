// Stands in for the product's conferencing cloud: the access server's push websocket (/websocket/message?securityKey=...).
// Frames are binary: byte 0 the component (3 = real notification), byte 1 = 0, then UTF-8 JSON, as AccessMgr reads
// and writes them (2 = business message, a NonPersistentNotification such as the schedule reminder). A wrong or ended
// key is closed with code 4003, a key ended by its account's login from another device with 4001. Notifications go out as
// {"count":n,"events":[{"type":..,"timestamp":..,"content":"<json>","additional":""}]}, the NotificationList that
// NotificationMgr parses; the client's register message (with its "floor") gets the ones it has not seen yet.
// Frames of component 1 (the engine's call signalling) go to Signalling, which answers with frames of component 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace CloudServer
{
    public class PushHub
    {
        private const int WS_MESSAGE_SIGNALING = 1;
        private const int WS_MESSAGE_BUSINESS = 2;
        private const int WS_MESSAGE_REAL_NOTIFICATION = 3;
        private const WebSocketCloseStatus INVALID_SECURITY_KEY = (WebSocketCloseStatus)4003;
        private const WebSocketCloseStatus LOGIN_FROM_OTHER_DEVICE = (WebSocketCloseStatus)4001;

        public class Conn
        {
            public WebSocket ws;
            public Session session;
            public readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        }

        private readonly Store mStore;
        private readonly List<Conn> mConns = new List<Conn>();   // guarded by mStore.sync

        // the engine's call signalling (component 1), for Signalling
        public event Action<Conn, string> signalReceived;
        public event Action<Conn> closed;

        public PushHub(Store store)
        {
            mStore = store;
            mStore.noticeAdded += onNotice;
            mStore.sessionEnded += onSessionEnded;
            mStore.sessionReplaced += key => closeAll(key, LOGIN_FROM_OTHER_DEVICE, "logged in from another device");
            mStore.businessSent += (principal, json) =>
            {
                foreach (Conn conn in mConns.Where(c => c.session.principal == principal))
                {
                    _ = sendFrame(conn, WS_MESSAGE_BUSINESS, json);
                }
            };
        }

        public async Task handle(HttpContext ctx)
        {
            if (!ctx.WebSockets.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = 400;
                return;
            }
            Session s;
            lock (mStore.sync)
            {
                s = mStore.session(ctx.Request.Query["securityKey"].ToString());
            }
            WebSocket ws = await ctx.WebSockets.AcceptWebSocketAsync();
            if (s == null)
            {
                mStore.log("push socket refused: invalid security key");
                await close(ws, INVALID_SECURITY_KEY, "invalid security key");
                await drain(ws);
                return;
            }
            Conn conn = new Conn();
            conn.ws = ws;
            conn.session = s;
            lock (mStore.sync)
            {
                mConns.Add(conn);
            }
            mStore.log("push socket connected for " + s.principal);
            try
            {
                byte[] buffer = new byte[8192];
                MemoryStream message = new MemoryStream();
                while (ws.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await close(ws, WebSocketCloseStatus.NormalClosure, "");
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        onFrame(conn, message.ToArray());
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
            {
            }
            finally
            {
                lock (mStore.sync)
                {
                    mConns.Remove(conn);
                }
                closed?.Invoke(conn);
                mStore.log("push socket closed for " + s.principal);
            }
        }

        private void onFrame(Conn conn, byte[] data)
        {
            if (data.Length < 2)
            {
                return;
            }
            int component = data[0];
            string text = Encoding.UTF8.GetString(data, 2, data.Length - 2);
            mStore.log("push socket message component=" + component + " from " + conn.session.principal + ": " + text);
            if (component == WS_MESSAGE_SIGNALING)
            {
                signalReceived?.Invoke(conn, text);
            }
            if (component != WS_MESSAGE_REAL_NOTIFICATION)
            {
                return;
            }
            JsonNode msg;
            try
            {
                msg = JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                return;
            }
            if (msg is JsonObject && Store.str(msg, "subtype") != "ACK" && msg["floor"] != null && msg["floor"].GetValueKind() == JsonValueKind.Number)
            {
                // the client's register message: send what it has not seen
                List<Notice> pending;
                lock (mStore.sync)
                {
                    pending = mStore.noticesAfter(conn.session.principal, (long)msg["floor"]);
                }
                if (pending.Count > 0)
                {
                    _ = send(conn, pending);
                }
            }
        }

        private void onNotice(string principal, Notice n)
        {
            // called with mStore.sync held
            foreach (Conn conn in mConns.Where(c => c.session.principal == principal))
            {
                _ = send(conn, new List<Notice> { n });
            }
        }

        private void onSessionEnded(string key)
        {
            closeAll(key, INVALID_SECURITY_KEY, "security key ended");
        }

        private void closeAll(string key, WebSocketCloseStatus status, string reason)
        {
            // called with mStore.sync held
            foreach (Conn conn in mConns.Where(c => c.session.key == key).ToList())
            {
                _ = close(conn.ws, status, reason);
            }
        }

        public List<Conn> connections(string principal)
        {
            lock (mStore.sync)
            {
                return mConns.Where(c => c.session.principal == principal).ToList();
            }
        }

        public Task sendSignal(Conn conn, string json)
        {
            mStore.log("push socket signalling to " + conn.session.principal + ": " + json);
            return sendFrame(conn, WS_MESSAGE_SIGNALING, json);
        }

        private async Task send(Conn conn, List<Notice> notices)
        {
            JsonArray events = new JsonArray();
            foreach (Notice n in notices)
            {
                events.Add(new JsonObject
                {
                    ["type"] = n.type,
                    ["timestamp"] = n.timestamp,
                    ["content"] = n.content,
                    ["additional"] = ""
                });
            }
            string json = new JsonObject { ["count"] = notices.Count, ["events"] = events }.ToJsonString(Store.jsonOptions);
            if (await sendFrame(conn, WS_MESSAGE_REAL_NOTIFICATION, json))
            {
                mStore.log("push socket sent to " + conn.session.principal + ": " + json);
            }
        }

        private static async Task<bool> sendFrame(Conn conn, int component, string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            byte[] frame = new byte[body.Length + 2];
            frame[0] = (byte)component;
            frame[1] = 0;
            Array.Copy(body, 0, frame, 2, body.Length);
            await conn.sendLock.WaitAsync();
            try
            {
                await conn.ws.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, CancellationToken.None);
                return true;
            }
            catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                return false;
            }
            finally
            {
                conn.sendLock.Release();
            }
        }

        // wait for the client's answer to our close frame, so that it reads the close code before the connection ends
        private static async Task drain(WebSocket ws)
        {
            byte[] buffer = new byte[1024];
            try
            {
                using (CancellationTokenSource cts = new CancellationTokenSource(5000))
                {
                    while (ws.State == WebSocketState.CloseSent)
                    {
                        await ws.ReceiveAsync(new ArraySegment<byte>(buffer), cts.Token);
                    }
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
            {
            }
        }

        private static async Task close(WebSocket ws, WebSocketCloseStatus status, string reason)
        {
            try
            {
                using (CancellationTokenSource cts = new CancellationTokenSource(5000))
                {
                    if (ws.State == WebSocketState.Open || ws.State == WebSocketState.CloseReceived)
                    {
                        await ws.CloseOutputAsync(status, reason, cts.Token);
                    }
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is ObjectDisposedException)
            {
            }
        }
    }
}
