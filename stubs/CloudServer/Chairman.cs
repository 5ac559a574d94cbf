// Stands in for the product's conferencing cloud: a meeting's chairman mode, in which the members can't unmute
// themselves and speak only when its admin allows them. The mode is the meeting's "chiefModel" (a meeting whose data
// has it true starts in it); its admin turns it on and off on the meeting-control page
// (POST /page/meetingcontrol/chairman/{on|off|allow|mute}, allow and mute with the member's principal as "member"),
// where it sees the raised hands. A member raises and lowers its hand and ends its speaking with
// POST /api/rest/v2/page/{handup|handdown|mute}?meetingId=..&di=.. (RestAPI's hands up, hands down, end speaking).
// Each change, and a member's joining a meeting in that mode, goes to the member's engine (the admin's is not
// muted) as the signalling frame
// {"type":"confMgmt","call":id,"isChairmanMode":..,"muteIsDisabled":..,"operation":"mute"|"unmute"|""}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace CloudServer
{
    public partial class Signalling
    {
        // a client has joined a meeting: the meeting and the client's principal
        public event Action<JsonObject, string> joined;

        // a frame to each of a member's clients in a meeting
        public void sendInMeeting(JsonObject meeting, string principal, string type, JsonObject fields)
        {
            foreach (Leg l in mCalls.Where(c => c.meeting == meeting).SelectMany(c => c.legs).Where(l => l.conn.session.principal == principal))
            {
                send(l, type, (JsonObject)fields.DeepClone());
            }
        }
    }

    public class Chairman
    {
        private readonly Store mStore;
        private readonly Api mApi;
        private readonly Signalling mSignalling;
        // per meeting, its members that raised a hand (false) or are allowed to speak (true)
        private readonly Dictionary<JsonObject, Dictionary<string, bool>> mMembers = new Dictionary<JsonObject, Dictionary<string, bool>>();

        public Chairman(Store store, Api api, Signalling signalling)
        {
            mStore = store;
            mApi = api;
            mSignalling = signalling;
            signalling.joined += (m, principal) =>
            {
                // a hand raised or a permission to speak from an earlier call ends with it
                membersOf(m).Remove(principal);
                if (on(m))
                {
                    tell(m, principal);
                }
            };
        }

        public void map(WebApplication app)
        {
            mApi.route(app, "POST", "/api/rest/v2/page/{action}", true, member);
            mApi.route(app, "POST", "/page/meetingcontrol/chairman/{action}", true, admin);
        }

        private static bool on(JsonObject m)
        {
            return m["chiefModel"] != null && (bool)m["chiefModel"];
        }

        private Dictionary<string, bool> membersOf(JsonObject m)
        {
            Dictionary<string, bool> d;
            if (!mMembers.TryGetValue(m, out d))
            {
                mMembers[m] = d = new Dictionary<string, bool>();
            }
            return d;
        }

        // the member's state to its clients in the meeting
        private void tell(JsonObject m, string principal)
        {
            // the admin, who holds the meeting control, is not muted
            if (principal == "u:" + Store.str(m, "adminUserId"))
            {
                return;
            }
            bool speaking;
            membersOf(m).TryGetValue(principal, out speaking);
            mSignalling.sendInMeeting(m, principal, "confMgmt", new JsonObject
            {
                ["isChairmanMode"] = on(m), ["muteIsDisabled"] = on(m), ["operation"] = !on(m) ? "" : speaking ? "unmute" : "mute"
            });
        }

        private Reply member(Req r)
        {
            string action = r.rv("action");
            if (action != "handup" && action != "handdown" && action != "mute")
            {
                return Api.error(404, 404, "page action not found");
            }
            JsonObject m = mStore.meetingById(r.q("meetingId")) ?? mStore.meetingByNumber(r.q("meetingId"));
            if (m == null)
            {
                return Api.error(404, 404, "meeting not found");
            }
            mStore.log("meeting " + r.q("meetingId") + ": " + action + " by " + r.q("di"));
            Dictionary<string, bool> members = membersOf(m);
            string p = r.session.principal;
            bool speaking;
            if (action == "handup" && !members.ContainsKey(p))
            {
                members[p] = false;
            }
            else if (action == "handdown" && members.TryGetValue(p, out speaking) && !speaking)
            {
                members.Remove(p);
            }
            else if (action == "mute" && members.Remove(p) && on(m))
            {
                tell(m, p);
            }
            return Api.ok(new JsonObject());
        }

        // the meeting-control page's part: the mode and the raised hands, with their forms
        public string controls(JsonObject m, Req r)
        {
            string action = "/page/meetingcontrol/chairman/{0}?conferenceNo=" + Pages.arg(Store.str(m, "meetingNumber")) + "&" + Pages.keyOf(r);
            Func<string, string, string, string> form = (act, member, label) => "<form style=\"display:inline\" method=\"post\" action=\"" + Pages.enc(string.Format(action, act))
                + "\"><input type=\"hidden\" name=\"member\" value=\"" + Pages.enc(member) + "\"><input type=\"submit\" value=\"" + label + "\"></form>";
            StringBuilder b = new StringBuilder("<h4>Chairman mode</h4>\n<p>" + (on(m) ? "On: the members can't unmute themselves " + form("off", "", "Turn off")
                : "Off " + form("on", "", "Turn on")) + "</p>\n<ul>\n");
            foreach (KeyValuePair<string, bool> kv in on(m) ? membersOf(m) : new Dictionary<string, bool>())
            {
                b.Append("<li>" + Pages.enc(mStore.nameOf(kv.Key)) + (kv.Value ? " (speaking) " + form("mute", kv.Key, "Mute") : " (hand raised) " + form("allow", kv.Key, "Allow to speak")) + "</li>\n");
            }
            return b.Append("</ul>\n").ToString();
        }

        private Reply admin(Req r)
        {
            JsonObject m = mStore.meetingByNumber(r.q("conferenceNo"));
            string action = r.rv("action");
            string p = Pages.form(r).GetValueOrDefault("member").ToString();
            if (m == null || r.session.isRoom || Store.str(m, "adminUserId") != r.session.account.id.ToString())
            {
                return Pages.refused(403, "not the admin of meeting " + r.q("conferenceNo"));
            }
            Dictionary<string, bool> members = membersOf(m);
            if (action == "on" || action == "off")
            {
                m["chiefModel"] = action == "on";
                members.Clear();
                foreach (string x in mStore.inMeeting(Store.str(m, "meetingNumber")).Distinct())
                {
                    tell(m, x);
                }
            }
            else if ((action == "allow" || action == "mute") && on(m) && members.ContainsKey(p))
            {
                if (action == "allow")
                {
                    members[p] = true;
                }
                else
                {
                    members.Remove(p);
                }
                tell(m, p);
            }
            else
            {
                return Pages.refused(400, "no such action, or no such member with a raised hand or speaking");
            }
            mStore.log("chairman " + action + " " + p + " meeting=" + Store.str(m, "meetingNumber"));
            return Pages.page("Done", Pages.link("/page/meetingcontrol?conferenceNo=" + Pages.arg(Store.str(m, "meetingNumber")) + "&" + Pages.keyOf(r), "Back to the meeting control"));
        }
    }
}
