// Stands in for the product's conferencing cloud: the whiteboard and annotation sockets
// (/websocket/whiteboard and /websocket/annotation, ?session=<id>&uid=<member>). Text frames carry JSON with a
// "type" as WhiteboardCommandType numbers it: 0 start/stop (a start is kept as the session's page and sent to all),
// 6 get pages (answered with 7, the page list), 3 get existing lines (the stored lines are sent back), 1 a piece of a
// drawn line (stored and relayed to the other members), 2 clear all lines (relayed to the other members).
// A drawn piece is given "id" (the sender's uid) and "seq" (the sender's line number) unless it carries them:
// a piece starts a new line when it is the sender's first, follows a piece marked complete (a property set to true),
// or names a colour (a non-empty string property).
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
    public class DrawingHub
    {
        private const int START_STOP = 0;
        private const int DRAW_LINE = 1;
        private const int CLEAR_ALL_LINES = 2;
        private const int GET_EXISTING_LINES = 3;
        private const int GET_PAGES = 6;
        private const int PAGE_LIST = 7;

        private class Member
        {
            public WebSocket ws;
            public string uid;
            public int seq;
            public bool lineOpen;
            public readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        }

        private class Board
        {
            public string key;
            public JsonObject page;
            public readonly List<string> lines = new List<string>();
            public readonly List<Member> members = new List<Member>();
        }

        private readonly Store mStore;
        private readonly string mKind;
        private readonly object mSync = new object();
        private readonly Dictionary<string, Board> mBoards = new Dictionary<string, Board>();

        // a session was started on its socket (its key), for Signalling
        public event Action<string> started;

        public DrawingHub(Store store, string kind)
        {
            mStore = store;
            mKind = kind;
        }

        public async Task handle(HttpContext ctx)
        {
            if (!ctx.WebSockets.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = 400;
                return;
            }
            string uid = ctx.Request.Query["uid"].ToString();
            string key = ctx.Request.Query["session"].ToString();
            if (key.Length == 0)
            {
                key = string.Join("&", ctx.Request.Query.Where(p => p.Key != "uid" && p.Key != "sign").OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
            }
            WebSocket ws = await ctx.WebSockets.AcceptWebSocketAsync();
            Member me = new Member();
            me.ws = ws;
            me.uid = uid;
            Board board;
            lock (mSync)
            {
                if (!mBoards.TryGetValue(key, out board))
                {
                    board = new Board();
                    board.key = key;
                    mBoards[key] = board;
                }
                board.members.Add(me);
                mStore.log(mKind + " session=" + key + " joined by " + uid + ", members=" + board.members.Count);
            }
            try
            {
                byte[] buffer = new byte[8192];
                MemoryStream message = new MemoryStream();
                while (ws.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        onMessage(board, me, Encoding.UTF8.GetString(message.ToArray()));
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
            {
            }
            finally
            {
                lock (mSync)
                {
                    board.members.Remove(me);
                    if (board.members.Count == 0)
                    {
                        mBoards.Remove(key);
                    }
                    mStore.log(mKind + " session=" + key + " left by " + uid + ", members=" + board.members.Count);
                }
            }
        }

        private void onMessage(Board board, Member me, string text)
        {
            JsonObject msg = Store.parseObject(text);
            int type = -1;
            if (msg != null && msg["type"] != null && msg["type"].GetValueKind() == JsonValueKind.Number)
            {
                type = (int)msg["type"];
            }
            List<KeyValuePair<Member, string>> outgoing = new List<KeyValuePair<Member, string>>();
            bool start = false;
            lock (mSync)
            {
                switch (type)
                {
                    case START_STOP:
                        start = msg["url"] != null && msg["url"].GetValueKind() != JsonValueKind.Null;
                        board.page = start ? (JsonObject)msg.DeepClone() : null;
                        if (!start)
                        {
                            board.lines.Clear();
                        }
                        mStore.log(mKind + " session=" + board.key + " " + (start ? "started" : "stopped") + " by " + me.uid);
                        outgoing.AddRange(board.members.Select(m => new KeyValuePair<Member, string>(m, text)));
                        break;
                    case GET_PAGES:
                        JsonArray pages = new JsonArray();
                        if (board.page != null)
                        {
                            pages.Add(new JsonObject
                            {
                                ["url"] = board.page["url"] == null ? null : board.page["url"].DeepClone(),
                                ["media"] = board.page["media"] == null ? 0 : board.page["media"].DeepClone(),
                                ["prop"] = Store.str(board.page, "prop")
                            });
                        }
                        outgoing.Add(new KeyValuePair<Member, string>(me, new JsonObject { ["type"] = PAGE_LIST, ["p"] = pages, ["c"] = 0 }.ToJsonString(Store.jsonOptions)));
                        break;
                    case GET_EXISTING_LINES:
                        outgoing.AddRange(board.lines.Select(l => new KeyValuePair<Member, string>(me, l)));
                        break;
                    case DRAW_LINE:
                        bool startsLine = !me.lineOpen || msg.Any(p => p.Key != "id" && p.Value != null
                            && p.Value.GetValueKind() == JsonValueKind.String && ((string)p.Value).Length > 0);
                        if (msg["seq"] == null)
                        {
                            if (startsLine)
                            {
                                me.seq++;
                            }
                            msg["seq"] = me.seq;
                        }
                        if (msg["id"] == null)
                        {
                            msg["id"] = me.uid;
                        }
                        me.lineOpen = !msg.Any(p => p.Value != null && p.Value.GetValueKind() == JsonValueKind.True);
                        string line = msg.ToJsonString(Store.jsonOptions);
                        board.lines.Add(line);
                        outgoing.AddRange(board.members.Where(m => m != me).Select(m => new KeyValuePair<Member, string>(m, line)));
                        break;
                    case CLEAR_ALL_LINES:
                        board.lines.Clear();
                        mStore.log(mKind + " session=" + board.key + " cleared by " + me.uid);
                        outgoing.AddRange(board.members.Where(m => m != me).Select(m => new KeyValuePair<Member, string>(m, text)));
                        break;
                    default:
                        mStore.log(mKind + " session=" + board.key + " ignored from " + me.uid + ": " + text);
                        break;
                }
            }
            foreach (KeyValuePair<Member, string> o in outgoing)
            {
                _ = send(o.Key, o.Value);
            }
            if (start)
            {
                started?.Invoke(board.key);
            }
        }

        private async Task send(Member m, string text)
        {
            await m.sendLock.WaitAsync();
            try
            {
                await m.ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
            finally
            {
                m.sendLock.Release();
            }
        }
    }
}
