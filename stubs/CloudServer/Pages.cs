// Stands in for the product's conferencing cloud: the web pages that the program shows in its browser controls (the
// addresses in the server config that RestUris turns into Html5Urls), each a plain HTML page built from the store and
// the request. Their links are the ones the program's Navigating handlers catch: torrera://call?number=..,
// torrera://hostmeeting?number=..&scheduledMeetingId=..&title=.., torrera://audiocall, obnerex-open?url=<base64>,
// obnerex-call / obnerex-controllive (live), and a page address with closeDialog=true that closes the schedule window.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace CloudServer
{
    public class Pages
    {
        private const string LIVE = "/live/liveVideo/pcclient/";
        private readonly Store mStore;
        private readonly Api mApi;

        public Pages(Store store, Api api)
        {
            mStore = store;
            mApi = api;
        }

        public void map(WebApplication app)
        {
            mApi.route(app, "GET", "/page/join", true, join);
            mApi.route(app, "GET", "/page/invite", true, r => page("Invite", rooms(r, n => "torrera://call?number=" + n, "Join")));
            mApi.route(app, "GET", "/page/host", true, r => page("Host a meeting", rooms(r, n => "torrera://hostmeeting?number=" + n, "Host")));
            mApi.route(app, "GET", "/page/contacts", true, contacts);
            mApi.route(app, "GET", "/page/schedules", true, r => page("Scheduled meetings", scheduleList(r, true) + link("/page/schedule/edit?" + keyOf(r), "Schedule a meeting")));
            mApi.route(app, "GET", "/page/calendar", true, r => page("My schedule", scheduleList(r, false)));
            mApi.route(app, "GET", "/page/schedule/detail", true, detail);
            mApi.route(app, "GET", "/page/schedule/edit", true, editForm);
            mApi.route(app, "POST", "/page/schedule/edit", true, editSave);
            mApi.route(app, "GET", "/page/members", true, r => page("Members of " + r.q("conferenceNo"), members(r.q("conferenceNo"))));
            mApi.route(app, "GET", "/page/sharecenter", true, shareCenter);
            mApi.route(app, "GET", "/share/{number}", false, shared);
            mApi.route(app, "GET", LIVE + "list", true, r => page("Live", rooms(r, n => LIVE + "manage?confNo=" + n + "&liveId=live-" + n, "Start a live")));
            mApi.route(app, "GET", LIVE + "manage", false, liveManage);
            mApi.route(app, "GET", LIVE + "control", true, r => page("Live " + r.q("liveId"), meetingLine(mStore.meetingByNumber(r.q("livingNo")))));
            mApi.route(app, "GET", "/page/mail/validate", false, validateMail);
        }

        // ---- helpers ----

        public static string enc(string s)
        {
            return WebUtility.HtmlEncode(s ?? "");
        }

        public static string arg(string s)
        {
            return Uri.EscapeDataString(s ?? "");
        }

        public static Reply page(string title, string body)
        {
            Reply r = new Reply();
            r.contentType = "text/html;charset=UTF-8";
            r.body = "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + enc(title) + "</title></head><body>\n<h3>" + enc(title) + "</h3>\n" + body + "</body></html>\n";
            return r;
        }

        public static Reply refused(int status, string why)
        {
            Reply r = page("Refused", "<p>" + enc(why) + "</p>\n");
            r.status = status;
            return r;
        }

        public static string link(string href, string text)
        {
            return "<a href=\"" + enc(href) + "\">" + enc(text) + "</a>\n";
        }

        public static string keyOf(Req r)
        {
            return "securityKey=" + arg(r.session.key);
        }

        public static Dictionary<string, StringValues> form(Req r)
        {
            return QueryHelpers.ParseQuery(r.text());
        }

        private static string time(JsonNode ev, string name)
        {
            long ms = ev[name] == null ? 0 : (long)ev[name];
            return DateTimeOffset.FromUnixTimeMilliseconds(ms).ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        private List<JsonObject> ownMeetings(Req r)
        {
            string uid = r.session.isRoom ? "" : r.session.account.id.ToString();
            return mStore.meetings.Where(m => Store.str(m, "adminUserId") == uid).ToList();
        }

        private static string meetingLine(JsonObject m)
        {
            return m == null ? "<p>no such meeting</p>\n" : "<p>" + enc(Store.str(m, "displayName")) + " (" + enc(Store.str(m, "meetingNumber")) + ")</p>\n";
        }

        // the user's meeting rooms, each with a link made from its number
        private string rooms(Req r, Func<string, string> href, string text)
        {
            StringBuilder b = new StringBuilder("<ul>\n");
            foreach (JsonObject m in ownMeetings(r))
            {
                string number = Store.str(m, "meetingNumber");
                string password = Store.str(m, "password");
                b.Append("<li>" + enc(Store.str(m, "displayName")) + " " + enc(number) + (password.Length > 0 ? " password " + enc(password) : "")
                    + " " + link(href(number), text) + "</li>\n");
            }
            return b.Append("</ul>\n").ToString();
        }

        // ---- pages ----

        private Reply join(Req r)
        {
            string options = "<select name=\"autoMute\"><option>false</option><option>true</option></select> mute microphone\n"
                + "<select name=\"closeCamera\"><option>false</option><option>true</option></select> camera off\n";
            return page("Join a meeting",
                "<form action=\"torrera://call\" method=\"get\">Number <input name=\"number\">\n" + options + "<input type=\"submit\" value=\"Join\"></form>\n"
                + "<form action=\"torrera://sharecontent\" method=\"get\">Share content to <input name=\"number\"> <input type=\"submit\" value=\"Share\"></form>\n");
        }

        private Reply contacts(Req r)
        {
            string entId = r.session.isRoom ? Store.str(r.session.device.extra, "enterpriseId") : r.session.account.enterpriseId;
            JsonNode add = mStore.enterprises.FirstOrDefault(e => Store.str(e, "id") == entId)?["add"];
            StringBuilder b = new StringBuilder("<ul>\n");
            foreach (JsonNode u in (add?["users"]?.AsArray() ?? new JsonArray()).Where(u => r.session.isRoom || Store.str(u, "id") != r.session.account.id.ToString()))
            {
                string phone = Store.str(u, "phone");
                b.Append("<li>" + enc(Store.str(u, "name")) + " " + link("torrera://call?number=" + arg(phone), "Call") + link("torrera://audiocall?number=" + arg(phone), "Audio call") + "</li>\n");
            }
            foreach (JsonNode d in add?["nemos"]?.AsArray() ?? new JsonArray())
            {
                b.Append("<li>" + enc(Store.str(d, "name")) + " " + link("torrera://call?number=" + arg(Store.str(d, "number")), "Call") + "</li>\n");
            }
            foreach (JsonNode g in add?["groups"]?.AsArray() ?? new JsonArray())
            {
                string number = Store.str(g, "conferenceNumber");
                b.Append("<li>" + enc(Store.str(g, "name")) + (number.Length > 0 ? " " + link("torrera://call?number=" + arg(number), "Meet") : "") + "</li>\n");
            }
            return page("Contacts", b.Append("</ul>\n").ToString());
        }

        private string scheduleLinks(Req r, JsonObject ev)
        {
            string number = arg(Store.str(ev, "conferenceNumber"));
            string common = "number=" + number + "&scheduledMeetingId=" + arg(Store.str(ev, "id")) + "&title=" + arg(Store.str(ev, "title"));
            bool owner = !r.session.isRoom && Store.str(ev, "owner") == r.session.account.id.ToString();
            return (owner ? link("torrera://hostmeeting?" + common, "Host") : "")
                + link("torrera://call?" + common + "&password=" + arg(Store.str(ev, "password")), "Join");
        }

        private string scheduleList(Req r, bool withCalls)
        {
            StringBuilder b = new StringBuilder("<ul>\n");
            foreach (JsonObject ev in mStore.schedules.Where(e => mStore.schedulePrincipals(e).Contains(r.session.principal)).OrderBy(e => (long?)e["startTime"]))
            {
                b.Append("<li>" + enc(time(ev, "startTime") + " " + Store.str(ev, "title")) + " "
                    + link("/page/schedule/detail?id=" + arg(Store.str(ev, "id")) + "&" + keyOf(r), "Details") + (withCalls ? scheduleLinks(r, ev) : "") + "</li>\n");
            }
            return b.Append("</ul>\n").ToString();
        }

        private Reply detail(Req r)
        {
            JsonObject ev = mStore.schedules.FirstOrDefault(e => Store.str(e, "id") == r.q("id"));
            if (ev == null || !mStore.schedulePrincipals(ev).Contains(r.session.principal))
            {
                return refused(404, "no such scheduled meeting");
            }
            string who = string.Join(", ", (ev["participants"]?.AsArray() ?? new JsonArray()).Select(p => Store.str(p, "name")));
            return page(Store.str(ev, "title"), "<p>" + enc(time(ev, "startTime") + " - " + time(ev, "endTime")) + "</p>\n<p>Host " + enc(Store.str(ev, "ownerName"))
                + ", meeting " + enc(Store.str(ev, "conferenceNumber")) + "</p>\n<p>Participants: " + enc(who) + "</p>\n<p>" + enc(Store.str(ev, "details")) + "</p>\n" + scheduleLinks(r, ev));
        }

        private JsonObject ownSchedule(Req r, string id)
        {
            return r.session.isRoom ? null : mStore.schedules.FirstOrDefault(e => Store.str(e, "id") == id && Store.str(e, "owner") == r.session.account.id.ToString());
        }

        private Reply editForm(Req r)
        {
            if (r.session.isRoom)
            {
                return refused(403, "rooms do not schedule meetings");
            }
            if (r.q("closeDialog") == "true")
            {
                // the schedule window closes on this address; a page that shows the form in place lists the schedules
                return page("Scheduled meetings", scheduleList(r, true));
            }
            JsonObject ev = ownSchedule(r, r.q("id"));
            StringBuilder b = new StringBuilder();
            if (ev == null)
            {
                foreach (JsonObject own in mStore.schedules.Where(e => Store.str(e, "owner") == r.session.account.id.ToString()))
                {
                    b.Append(link("/page/schedule/edit?id=" + arg(Store.str(own, "id")) + "&" + keyOf(r), "Edit " + time(own, "startTime") + " " + Store.str(own, "title")) + "<br>\n");
                }
                b.Append("<h4>New meeting</h4>\n");
            }
            long minutes = ev == null ? 60 : ((long)ev["endTime"] - (long)ev["startTime"]) / 60000;
            b.Append("<form action=\"/page/schedule/edit?" + enc(keyOf(r)) + "\" method=\"post\"><input type=\"hidden\" name=\"id\" value=\"" + enc(Store.str(ev, "id")) + "\">\n"
                + "Title <input name=\"title\" value=\"" + enc(Store.str(ev, "title")) + "\"><br>\n"
                + "Start <input name=\"start\" value=\"" + enc(ev == null ? DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:00", CultureInfo.InvariantCulture) : time(ev, "startTime")) + "\"> minutes <input name=\"minutes\" value=\"" + minutes + "\"><br>\n"
                + "Meeting <select name=\"conferenceNumber\">");
            foreach (JsonObject m in ownMeetings(r))
            {
                string n = Store.str(m, "meetingNumber");
                b.Append("<option value=\"" + enc(n) + "\"" + (n == Store.str(ev, "conferenceNumber") ? " selected" : "") + ">" + enc(Store.str(m, "displayName") + " " + n) + "</option>");
            }
            b.Append("</select><br>\nParticipants:<br>\n");
            HashSet<string> chosen = new HashSet<string>((ev?["participants"]?.AsArray() ?? new JsonArray()).Select(p => Store.str(p, "id")));
            foreach (Account a in mStore.accounts.Where(a => !a.guest && a.enterpriseId.Length > 0 && a.enterpriseId == r.session.account.enterpriseId && a != r.session.account))
            {
                b.Append("<input type=\"checkbox\" name=\"user\" value=\"" + a.id + "\"" + (chosen.Contains(a.id.ToString()) ? " checked" : "") + ">" + enc(a.displayName) + "<br>\n");
            }
            foreach (Device d in mStore.devices.Where(d => d.type == 2 && Store.str(d.extra, "enterpriseId") == r.session.account.enterpriseId))
            {
                b.Append("<input type=\"checkbox\" name=\"room\" value=\"" + d.id + "\"" + (chosen.Contains(d.id.ToString()) ? " checked" : "") + ">" + enc(d.name) + "<br>\n");
            }
            return page(ev == null ? "Schedule a meeting" : "Edit " + Store.str(ev, "title"), b.Append("<input type=\"submit\" value=\"Save\"></form>\n").ToString());
        }

        private Reply editSave(Req r)
        {
            Dictionary<string, StringValues> f = form(r);
            JsonObject ev = ownSchedule(r, f.GetValueOrDefault("id").ToString());
            DateTime start;
            int minutes;
            if (r.session.isRoom || (ev == null && f.GetValueOrDefault("id").ToString().Length > 0)
                || !DateTime.TryParseExact(f.GetValueOrDefault("start").ToString(), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out start)
                || !int.TryParse(f.GetValueOrDefault("minutes").ToString(), out minutes) || minutes <= 0)
            {
                return refused(400, "a start (yyyy-MM-dd HH:mm) and a number of minutes are needed, on a meeting of your own");
            }
            JsonObject meeting = ownMeetings(r).FirstOrDefault(m => Store.str(m, "meetingNumber") == f.GetValueOrDefault("conferenceNumber").ToString());
            JsonArray parts = new JsonArray();
            foreach (string id in f.GetValueOrDefault("user"))
            {
                Account a = mStore.findAccount(long.Parse(id));
                parts.Add(new JsonObject { ["id"] = id, ["name"] = a?.displayName ?? "", ["email"] = a?.email ?? "", ["type"] = 0, ["deviceType"] = 5 });
            }
            foreach (string id in f.GetValueOrDefault("room"))
            {
                parts.Add(new JsonObject { ["id"] = id, ["name"] = mStore.nameOf("d:" + id), ["email"] = "", ["type"] = 1, ["deviceType"] = 7 });
            }
            List<string> before = ev == null ? new List<string>() : mStore.schedulePrincipals(ev);
            string type = ev == null ? "SCHEDULED_EVENT_CREATED" : "SCHEDULED_EVENT_UPDATED";
            if (ev == null)
            {
                ev = new JsonObject { ["id"] = mStore.newScheduleId(), ["type"] = 1, ["owner"] = r.session.account.id, ["ownerName"] = r.session.account.displayName, ["ownerAvatar"] = "", ["address"] = "", ["details"] = "" };
                mStore.schedules.Add(ev);
            }
            long startMs = new DateTimeOffset(start).ToUnixTimeMilliseconds();
            ev["title"] = f.GetValueOrDefault("title").ToString();
            ev["startTime"] = startMs;
            ev["endTime"] = startMs + minutes * 60000L;
            ev["conferenceNumber"] = meeting == null ? "" : Store.str(meeting, "meetingNumber");
            ev["password"] = meeting == null ? "" : Store.str(meeting, "password");
            ev["participants"] = parts;
            mStore.log("schedule saved from the page id=" + ev["id"] + " title=" + Store.str(ev, "title"));
            foreach (string p in before.Concat(mStore.schedulePrincipals(ev)).Distinct())
            {
                mStore.notify(p, type, ev.ToJsonString(Store.jsonOptions));
            }
            return page("Saved", "<p>" + enc(time(ev, "startTime") + " " + Store.str(ev, "title")) + "</p>\n" + link("/page/schedule/edit?closeDialog=true&" + keyOf(r), "Close"));
        }

        // the people and rooms of a meeting; the one lookup that the meeting-control side uses
        public string members(string number)
        {
            return "<ul>\n" + string.Concat(mStore.meetingMembers(number).Select(p => "<li>" + enc(mStore.nameOf(p)) + "</li>\n")) + "</ul>\n";
        }

        private Reply shareCenter(Req r)
        {
            StringBuilder b = new StringBuilder("<ul>\n");
            foreach (JsonObject m in ownMeetings(r))
            {
                string url = Convert.ToBase64String(Encoding.UTF8.GetBytes(Store.str(m, "shareUrl")));
                b.Append("<li>" + enc(Store.str(m, "displayName")) + " " + link("obnerex-open://play?url=" + url, "Open") + "</li>\n");
            }
            return page("Share center", b.Append("</ul>\n").ToString());
        }

        private Reply shared(Req r)
        {
            JsonObject m = mStore.meetingByNumber(r.rv("number"));
            return m == null ? refused(404, "no such meeting") : page(Store.str(m, "displayName"), meetingLine(m) + "<p>Host " + enc(Store.str(m, "adminDisplayName")) + "</p>\n");
        }

        private Reply liveManage(Req r)
        {
            JsonObject m = mStore.meetingByNumber(r.q("confNo"));
            if (m == null)
            {
                return refused(404, "no such meeting");
            }
            string q = "livingNo=" + arg(r.q("confNo")) + "&liveId=" + arg(r.q("liveId"));
            return page("Live of " + Store.str(m, "displayName"), meetingLine(m)
                + link("obnerex-call://live?" + q + "&action=start", "Start") + link("obnerex-call://live?" + q + "&action=join", "Join")
                + link("obnerex-controllive://live?confNo=" + arg(r.q("confNo")) + "&liveId=" + arg(r.q("liveId")), "Meeting control"));
        }

        private Reply validateMail(Req r)
        {
            Account a;
            if (!mStore.mailTokens.TryGetValue(r.q("token"), out a))
            {
                return refused(404, "unknown or used verification link");
            }
            mStore.mailTokens.Remove(r.q("token"));
            a.emailValidated = true;
            mStore.log("email validated user=" + a.id + " mail=" + a.email);
            mStore.notify("u:" + a.id, "VALIDATE_ENVNT_MAIL_SUCCESS", new JsonObject { ["email"] = a.email }.ToJsonString(Store.jsonOptions));
            return page("E-mail validated", "<p>" + enc(a.email) + "</p>\n");
        }
    }
}
