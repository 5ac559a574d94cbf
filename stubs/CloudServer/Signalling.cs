// Stands in for the product's conferencing cloud: the call signalling that the engine's messages take over the push
// websocket (frames of component 1, UTF-8 JSON of the stand-ins' own, each naming its call by "call").
// From a client: {"type":"invite","call":id,"uri":"10002@DESK"} calls a user's clients, a room (800001@BRUCE) or a
// meeting (9100001@CONFERENCE, "**password" before the "@" when it has one); "accept", "end" (reason),
// "whiteboard"/"annotation" and "content" ({"action":"start"|"stop"}).
// To a client: "invite" (uri, name, deviceType of the caller), "connected" (meetingId, vcnumber for a meeting),
// "end" (reason), "whiteboard"/"annotation" (action, and for a start the drawing socket's url, ownerUri, ownerName:
// first to the starter, to the other members once the starter has started the session on it) and "content" (action).
// The cloud keeps who is in each two-party call and each meeting, and one drawing session of each kind per call.
// A meeting's chairman mode goes to its members as "confMgmt" (isChairmanMode, muteIsDisabled, operation): Chairman.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudServer
{
    public partial class Signalling
    {
        // one client in a call, under the call id its engine knows
        private class Leg
        {
            public PushHub.Conn conn;
            public string id;
            public bool joined;
        }

        private class Call
        {
            public JsonObject meeting;    // null for a two-party call
            public bool answered;
            public readonly List<Leg> legs = new List<Leg>();
            public readonly Dictionary<string, string> drawings = new Dictionary<string, string>();   // kind -> session
            public readonly Dictionary<string, Leg> drawingOwners = new Dictionary<string, Leg>();   // until the others are told
        }

        private readonly Store mStore;
        private readonly PushHub mPush;
        private readonly List<Call> mCalls = new List<Call>();   // guarded by mStore.sync

        public Signalling(Store store, PushHub push, DrawingHub whiteboard, DrawingHub annotation)
        {
            mStore = store;
            mPush = push;
            store.inMeeting = number => mCalls.Where(c => c.meeting != null && Store.str(c.meeting, "meetingNumber") == number)
                .SelectMany(c => c.legs).Select(l => l.conn.session.principal).ToList();
            push.signalReceived += onMessage;
            push.closed += conn =>
            {
                lock (mStore.sync)
                {
                    foreach (Leg leg in mCalls.SelectMany(c => c.legs).Where(l => l.conn == conn).ToList())
                    {
                        end(leg, "SIGNAL_TIMEOUT");
                    }
                }
            };
            whiteboard.started += key => onDrawingStarted("whiteboard", key);
            annotation.started += key => onDrawingStarted("annotation", key);
        }

        private static string uriOf(Session s)
        {
            return s.isRoom ? s.device.number + "@BRUCE" : s.account.id + "@DESK";
        }

        private void send(Leg leg, string type, JsonObject fields = null)
        {
            JsonObject msg = fields ?? new JsonObject();
            msg["type"] = type;
            msg["call"] = leg.id;
            _ = mPush.sendSignal(leg.conn, msg.ToJsonString(Store.jsonOptions));
        }

        private void onMessage(PushHub.Conn conn, string text)
        {
            JsonObject msg = Store.parseObject(text);
            string type = Store.str(msg, "type");
            string id = Store.str(msg, "call");
            lock (mStore.sync)
            {
                Call call = mCalls.FirstOrDefault(c => c.legs.Any(l => l.conn == conn && l.id == id));
                Leg leg = call == null ? null : call.legs.First(l => l.conn == conn && l.id == id);
                if (type == "invite" && call == null && id.Length > 0)
                {
                    invite(conn, id, Store.str(msg, "uri"));
                    return;
                }
                if (call == null)
                {
                    mStore.log("signalling: no call " + id + " for " + conn.session.principal);
                    return;
                }
                string action = Store.str(msg, "action");
                switch (type)
                {
                    case "accept":
                        accept(call, leg);
                        break;
                    case "end":
                        end(leg, Store.str(msg, "reason"));
                        break;
                    case "whiteboard":
                    case "annotation":
                        if (leg.joined && action == "start")
                        {
                            startDrawing(call, leg, type);
                        }
                        else if (action == "stop")
                        {
                            stopDrawing(call, leg, type);
                        }
                        break;
                    case "content":
                        foreach (Leg l in call.legs.Where(l => l.joined && l != leg))
                        {
                            send(l, "content", new JsonObject { ["action"] = action });
                        }
                        if (action == "stop")
                        {
                            // the annotation drawn on that content ends with it
                            stopDrawing(call, leg, "annotation");
                        }
                        break;
                }
            }
        }

        // a meeting number joins that meeting; a user's number or a room rings that account's or room's connected clients
        private void invite(PushHub.Conn conn, string id, string uri)
        {
            int at = uri.IndexOf('@');
            string number = at < 0 ? uri : uri.Substring(0, at);
            string kind = at < 0 ? "" : uri.Substring(at + 1).ToUpperInvariant();
            int pwd = number.IndexOf("**", StringComparison.Ordinal);
            string password = pwd < 0 ? "" : number.Substring(pwd + 2);
            number = pwd < 0 ? number : number.Substring(0, pwd);
            Leg caller = new Leg { conn = conn, id = id, joined = true };
            mStore.log("signalling: invite " + uri + " from " + conn.session.principal);

            JsonObject meeting = kind == "CONFERENCE" || kind == "" ? mStore.meetingByNumber(number) : null;
            if (meeting != null)
            {
                // the meeting's owner joins it without its password, as the program calls it (DataManager.onCallUrlInfo)
                bool owner = !conn.session.isRoom && Store.str(meeting, "adminUserId") == conn.session.account.id.ToString();
                // and so do the participants of its schedules, joined from a schedule's link, reminder or details page (IsScheduledMeeetingControl)
                bool scheduled = mStore.schedules.Any(e => Store.str(e, "conferenceNumber") == number && mStore.schedulePrincipals(e).Contains(conn.session.principal));
                if (Store.str(meeting, "password").Length > 0 && Store.str(meeting, "password") != password && !owner && !scheduled)
                {
                    send(caller, "end", new JsonObject { ["reason"] = "INVALID_PASSWORD" });
                    return;
                }
                Call room = mCalls.FirstOrDefault(c => c.meeting == meeting);
                if (room == null)
                {
                    room = new Call { meeting = meeting, answered = true };
                    mCalls.Add(room);
                }
                room.legs.Add(caller);
                mStore.log("signalling: " + conn.session.principal + " joined meeting " + number + ", members=" + room.legs.Count);
                send(caller, "connected", new JsonObject { ["meetingId"] = Store.str(meeting, "id"), ["vcnumber"] = number });
                joined?.Invoke(meeting, conn.session.principal);
                return;
            }

            long n;
            Account a = kind == "DESK" || kind == "APP" || kind == "" ? (long.TryParse(number, out n) ? mStore.findAccount(n) : null) ?? mStore.findAccount(number) : null;
            Device d = a != null || !(kind == "BRUCE" || kind == "GALVELIO" || kind == "") ? null
                : mStore.devices.FirstOrDefault(x => x.type == 2 && (x.number == number || x.id.ToString() == number));
            string principal = a != null ? "u:" + a.id : d != null ? "d:" + d.id : null;
            List<PushHub.Conn> callees = principal == null ? new List<PushHub.Conn>() : mPush.connections(principal).Where(c => c != conn).ToList();
            if (callees.Count == 0)
            {
                send(caller, "end", new JsonObject { ["reason"] = principal == null ? "PEER_NOT_FOUND" : "PEER_OFFLINE" });
                return;
            }
            Call call = new Call();
            call.legs.Add(caller);
            mCalls.Add(call);
            Session s = conn.session;
            foreach (PushHub.Conn c in callees)
            {
                Leg leg = new Leg { conn = c, id = id };
                call.legs.Add(leg);
                send(leg, "invite", new JsonObject
                {
                    ["uri"] = uriOf(s),
                    ["name"] = s.isRoom ? s.device.name : s.account.displayName,
                    ["deviceType"] = s.isRoom ? "BRUCE" : "DESK"
                });
            }
        }

        private void accept(Call call, Leg leg)
        {
            if (call.answered || leg.joined)
            {
                return;
            }
            call.answered = true;
            leg.joined = true;
            mStore.log("signalling: call " + leg.id + " answered by " + leg.conn.session.principal);
            foreach (Leg other in call.legs.Where(l => !l.joined).ToList())
            {
                call.legs.Remove(other);
                send(other, "end", new JsonObject { ["reason"] = "ANSWERED_ELSEWHERE" });
            }
            foreach (Leg l in call.legs)
            {
                send(l, "connected");
            }
        }

        // a member leaving a meeting leaves the others in it; either side ending a two-party call ends it for all
        private void end(Leg leg, string reason)
        {
            Call call = mCalls.FirstOrDefault(c => c.legs.Contains(leg));
            if (call == null)
            {
                return;
            }
            call.legs.Remove(leg);
            mStore.log("signalling: " + leg.conn.session.principal + " left call " + leg.id + " (" + reason + ")");
            if (call.meeting == null)
            {
                foreach (Leg l in call.legs)
                {
                    send(l, "end", new JsonObject { ["reason"] = call.answered ? "STATUS_OK" : l.joined ? "PEER_DECLINED" : "CANCELED" });
                }
                call.legs.Clear();
            }
            if (call.legs.Count == 0)
            {
                mCalls.Remove(call);
            }
        }

        private void startDrawing(Call call, Leg starter, string kind)
        {
            string key = kind + "-" + Guid.NewGuid().ToString("N");
            call.drawings[kind] = key;
            call.drawingOwners[kind] = starter;
            mStore.log("signalling: " + kind + " session=" + key + " opened for call " + starter.id + " by " + starter.conn.session.principal);
            send(starter, kind, drawingStart(kind, key, starter));
        }

        private void stopDrawing(Call call, Leg by, string kind)
        {
            if (call.drawings.Remove(kind))
            {
                mStore.log("signalling: " + kind + " of call " + by.id + " stopped by " + by.conn.session.principal);
                foreach (Leg l in call.legs.Where(l => l.joined))
                {
                    send(l, kind, new JsonObject { ["action"] = "stop" });
                }
            }
        }

        private JsonObject drawingStart(string kind, string key, Leg owner)
        {
            return new JsonObject
            {
                ["action"] = "start",
                ["url"] = mStore.wsBase + "/websocket/" + kind + "?session=" + key,
                ["ownerUri"] = uriOf(owner.conn.session),
                ["ownerName"] = owner.conn.session.isRoom ? owner.conn.session.device.name : owner.conn.session.account.displayName
            };
        }

        // the starter has started the session on the drawing socket: now the other members open it
        private void onDrawingStarted(string kind, string key)
        {
            lock (mStore.sync)
            {
                Call call = mCalls.FirstOrDefault(c => c.drawings.ContainsKey(kind) && c.drawings[kind] == key);
                Leg owner;
                if (call == null || !call.drawingOwners.TryGetValue(kind, out owner))
                {
                    return;
                }
                call.drawingOwners.Remove(kind);
                foreach (Leg l in call.legs.Where(l => l.joined && l != owner))
                {
                    send(l, kind, drawingStart(kind, key, owner));
                }
            }
        }
    }
}
