// Stands in for the product's conferencing cloud: votes and registrations in a meeting. The meeting-control page
// (the server config's meetingControl) shows the meeting's members and starts, stops and publishes a questionnaire,
// which goes to the members as the notifications NotificationMgr reads (VOTE_SIGNATURE_START / _STOP with a
// ConfMgmtVoteSignature, VOTE_ANSWER_PUBLISH). A registration (voteType 2) is signed through RestAPI's
// POST /api/rest/v1/en/vote/sign; a vote (voteType 3) is answered on its page (webViewUrl), and the answer is
// acknowledged with VOTE_SIGNATURE_SACN_USER. The page also shows the chairman mode and the raised hands (Chairman.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace CloudServer
{
    public class Votes
    {
        private readonly Store mStore;
        private readonly Api mApi;
        private readonly Pages mPages;
        private readonly Chairman mChairman;
        private int mNext = 1;

        public Votes(Store store, Api api, Pages pages, Chairman chairman)
        {
            mStore = store;
            mApi = api;
            mPages = pages;
            mChairman = chairman;
        }

        public void map(WebApplication app)
        {
            mApi.route(app, "GET", "/page/meetingcontrol", true, control);
            mApi.route(app, "POST", "/page/meetingcontrol/{action}", true, act);
            mApi.route(app, "POST", "/api/rest/v1/en/vote/sign", false, sign);
            mApi.route(app, "GET", "/page/questionnaire", false, questionnaire);
            mApi.route(app, "POST", "/page/questionnaire", false, answer);
        }

        private JsonObject find(string id)
        {
            return mStore.questionnaires.FirstOrDefault(q => Store.str(q, "questionnaireId") == id);
        }

        private static bool open(JsonObject q)
        {
            return (bool)q["open"] && (long)q["endUtcTime"] > Store.nowMs();
        }

        // the meeting, when the key's user is its admin
        private JsonObject adminsMeeting(Req r)
        {
            JsonObject m = mStore.meetingByNumber(r.q("conferenceNo"));
            return m != null && !r.session.isRoom && Store.str(m, "adminUserId") == r.session.account.id.ToString() ? m : null;
        }

        private void notifyMembers(JsonObject q, string type, JsonObject content)
        {
            foreach (string p in mStore.meetingMembers(Store.str(q, "number")))
            {
                mStore.notify(p, type, content.ToJsonString(Store.jsonOptions));
            }
        }

        private Reply control(Req r)
        {
            JsonObject m = adminsMeeting(r);
            if (m == null)
            {
                return Pages.refused(403, "not the admin of meeting " + r.q("conferenceNo"));
            }
            string number = Store.str(m, "meetingNumber");
            string action = "/page/meetingcontrol/{0}?conferenceNo=" + Pages.arg(number) + "&" + Pages.keyOf(r);
            StringBuilder b = new StringBuilder("<h4>Members</h4>\n" + mPages.members(number) + mChairman.controls(m, r) + "<h4>Votes and registrations</h4>\n<ul>\n");
            foreach (JsonObject q in mStore.questionnaires.Where(x => Store.str(x, "number") == number))
            {
                string id = Store.str(q, "questionnaireId");
                string counts = (int)q["voteType"] == 2 ? ((JsonArray)q["signed"]).Count + " signed"
                    : string.Join(", ", ((JsonArray)q["options"]).Select((o, i) => (string)o + ": " + ((JsonObject)q["answers"]).Count(a => (int)a.Value == i)));
                b.Append("<li>" + Pages.enc(Store.str(q, "title") + " (" + (open(q) ? "open" : "ended") + ") " + counts));
                foreach (string act in (open(q) ? new[] { "stop" } : new string[0]).Concat((int)q["voteType"] == 3 ? new[] { "publish" } : new string[0]))
                {
                    b.Append(" <form style=\"display:inline\" method=\"post\" action=\"" + Pages.enc(string.Format(action, act)) + "\"><input type=\"hidden\" name=\"id\" value=\"" + Pages.enc(id) + "\"><input type=\"submit\" value=\"" + act + "\"></form>");
                }
                b.Append("</li>\n");
            }
            b.Append("</ul>\n<form method=\"post\" action=\"" + Pages.enc(string.Format(action, "start")) + "\"><input type=\"hidden\" name=\"voteType\" value=\"2\">"
                + "Registration, minutes <input name=\"minutes\" value=\"5\"> <input type=\"submit\" value=\"Start\"></form>\n"
                + "<form method=\"post\" action=\"" + Pages.enc(string.Format(action, "start")) + "\"><input type=\"hidden\" name=\"voteType\" value=\"3\">"
                + "Vote: question <input name=\"title\"><br>\noptions, one a line<br>\n<textarea name=\"options\" rows=\"4\"></textarea><br>\nminutes <input name=\"minutes\" value=\"5\"> <input type=\"submit\" value=\"Start\"></form>\n");
            return Pages.page("Meeting control: " + Store.str(m, "displayName") + " (" + number + ")", b.ToString());
        }

        private Reply act(Req r)
        {
            JsonObject m = adminsMeeting(r);
            var f = Pages.form(r);
            if (m == null)
            {
                return Pages.refused(403, "not the admin of meeting " + r.q("conferenceNo"));
            }
            string number = Store.str(m, "meetingNumber");
            JsonObject q = r.rv("action") == "start" ? start(m, f) : find(f.GetValueOrDefault("id").ToString());
            if (q == null || Store.str(q, "number") != number)
            {
                return Pages.refused(400, "no such questionnaire in this meeting, or nothing to start");
            }
            if (r.rv("action") == "stop")
            {
                q["open"] = false;
                q["endUtcTime"] = Store.nowMs();
                notifyMembers(q, "VOTE_SIGNATURE_STOP", signature(q));
            }
            else if (r.rv("action") == "publish")
            {
                q["published"] = true;
                notifyMembers(q, "VOTE_ANSWER_PUBLISH", new JsonObject
                {
                    ["questionnaireId"] = q["questionnaireId"].DeepClone(), ["conferenceNo"] = q["conferenceNo"].DeepClone(), ["conferenceName"] = Store.str(m, "displayName"),
                    ["meetingId"] = Store.str(m, "id"), ["voteType"] = q["voteType"].DeepClone(), ["webViewUrl"] = mStore.httpBase + "/page/questionnaire"
                });
            }
            mStore.log("questionnaire " + r.rv("action") + " id=" + Store.str(q, "questionnaireId") + " meeting=" + number);
            return Pages.page("Done", Pages.link("/page/meetingcontrol?conferenceNo=" + Pages.arg(number) + "&" + Pages.keyOf(r), "Back to the meeting control"));
        }

        private JsonObject start(JsonObject m, Dictionary<string, Microsoft.Extensions.Primitives.StringValues> f)
        {
            int voteType, minutes;
            string[] options = f.GetValueOrDefault("options").ToString().Split('\n').Select(o => o.Trim()).Where(o => o.Length > 0).ToArray();
            if (!int.TryParse(f.GetValueOrDefault("voteType").ToString(), out voteType) || (voteType != 2 && voteType != 3)
                || !int.TryParse(f.GetValueOrDefault("minutes").ToString(), out minutes) || minutes <= 0 || (voteType == 3 && options.Length < 2))
            {
                return null;
            }
            string number = Store.str(m, "meetingNumber");
            JsonObject q = new JsonObject
            {
                ["questionnaireId"] = "q-" + (mNext++) + "-" + number, ["number"] = number, ["conferenceNo"] = number + "@CONFERENCE",
                ["conferenceName"] = Store.str(m, "displayName"), ["meetingId"] = Store.str(m, "id"), ["voteType"] = voteType,
                ["title"] = voteType == 2 ? "Registration" : f.GetValueOrDefault("title").ToString(), ["duration"] = minutes * 60,
                ["endUtcTime"] = Store.nowMs() + minutes * 60000L, ["open"] = true, ["published"] = false,
                ["options"] = new JsonArray(options.Select(o => (JsonNode)o).ToArray()), ["signed"] = new JsonArray(), ["answers"] = new JsonObject(),
                ["sourceId"] = Store.str(m, "adminUserId"), ["sourceName"] = Store.str(m, "adminDisplayName")
            };
            mStore.questionnaires.Add(q);
            notifyMembers(q, "VOTE_SIGNATURE_START", signature(q));
            return q;
        }

        // the ConfMgmtVoteSignature that the program reads
        private JsonObject signature(JsonObject q)
        {
            string page = mStore.httpBase + "/page/questionnaire";
            return new JsonObject
            {
                ["questionnaireId"] = q["questionnaireId"].DeepClone(), ["conferenceNo"] = q["conferenceNo"].DeepClone(), ["conferenceName"] = q["conferenceName"].DeepClone(),
                ["meetingId"] = q["meetingId"].DeepClone(), ["duration"] = Math.Max(0, ((long)q["endUtcTime"] - Store.nowMs()) / 1000), ["endAuto"] = true,
                ["supportFace"] = false, ["voteType"] = q["voteType"].DeepClone(), ["url"] = page, ["webViewUrl"] = page, ["sourceId"] = q["sourceId"].DeepClone(),
                ["sourceType"] = 0, ["sourceName"] = q["sourceName"].DeepClone(), ["shortUrl"] = page, ["endUtcTime"] = q["endUtcTime"].DeepClone()
            };
        }

        // RestAPI.GetSoftSign: a member signs a registration in (SignVo), answered with a SignResponse
        private Reply sign(Req r)
        {
            JsonNode vo = r.json();
            JsonObject q = find(Store.str(vo, "questionnaireId"));
            long uid;
            Account a = long.TryParse(Store.str(vo, "deviceId"), out uid) ? mStore.findAccount(uid) : null;
            if (q == null || a == null || (int)q["voteType"] != 2 || !mStore.meetingMembers(Store.str(q, "number")).Contains("u:" + a.id))
            {
                return Api.error(404, 404, "no such registration for this member");
            }
            JsonArray signed = (JsonArray)q["signed"];
            string status = !open(q) ? "VOTE_END" : signed.Any(s => (long)s == a.id) ? "VOTE_REPEAT" : "SUCCESS";
            if (status == "SUCCESS")
            {
                signed.Add(a.id);
            }
            mStore.log("registration " + Store.str(q, "questionnaireId") + " user=" + a.id + " " + status);
            int members = mStore.meetingMembers(Store.str(q, "number")).Count;
            JsonObject data = new JsonObject
            {
                ["questionnaireId"] = q["questionnaireId"].DeepClone(), ["conferenceNo"] = q["conferenceNo"].DeepClone(), ["meetingId"] = q["meetingId"].DeepClone(),
                ["status"] = open(q) ? "UNRESOLVED" : "RESOLVED", ["open"] = open(q).ToString().ToLowerInvariant(), ["invitedTotal"] = members,
                ["signedTotal"] = signed.Count, ["absentedTotal"] = members - signed.Count, ["timeStart"] = (long)q["endUtcTime"] - (int)q["duration"] * 1000L, ["timeEnd"] = q["endUtcTime"].DeepClone()
            };
            return Api.ok(new JsonObject { ["status"] = status, ["data"] = data.ToJsonString(Store.jsonOptions) });
        }

        // the vote's page (QuizTipWindow's webViewUrl with questionnaireId, uid and sk = the security key)
        private Reply questionnaire(Req r)
        {
            Session s = mStore.session(r.q("sk"));
            JsonObject q = find(r.q("questionnaireId"));
            if (s == null || s.isRoom || q == null || (int)q["voteType"] != 3)
            {
                return Pages.refused(404, "no such vote for this key");
            }
            JsonObject answers = (JsonObject)q["answers"];
            StringBuilder b = new StringBuilder();
            if ((bool)q["published"] || answers[s.principal] != null || !open(q))
            {
                b.Append("<ul>\n" + string.Concat(((JsonArray)q["options"]).Select((o, i) => "<li>" + Pages.enc((string)o) + ": " + answers.Count(a => (int)a.Value == i) + "</li>\n")) + "</ul>\n");
            }
            else
            {
                b.Append("<form method=\"post\" action=\"/page/questionnaire?questionnaireId=" + Pages.enc(Pages.arg(Store.str(q, "questionnaireId"))) + "&amp;sk=" + Pages.enc(Pages.arg(s.key)) + "\">\n");
                b.Append(string.Concat(((JsonArray)q["options"]).Select((o, i) => "<input type=\"radio\" name=\"answer\" value=\"" + i + "\">" + Pages.enc((string)o) + "<br>\n")));
                b.Append("<input type=\"submit\" value=\"Answer\"></form>\n");
            }
            return Pages.page(Store.str(q, "title"), b.Append(Pages.link("ainemo-close://close", "Close")).ToString());
        }

        private Reply answer(Req r)
        {
            Session s = mStore.session(r.q("sk"));
            JsonObject q = find(r.q("questionnaireId"));
            int i;
            if (s == null || s.isRoom || q == null || (int)q["voteType"] != 3 || !open(q) || ((JsonObject)q["answers"])[s.principal] != null
                || !int.TryParse(Pages.form(r).GetValueOrDefault("answer").ToString(), out i) || i < 0 || i >= ((JsonArray)q["options"]).Count)
            {
                return Pages.refused(400, "the vote is over, already answered, or no answer was chosen");
            }
            ((JsonObject)q["answers"])[s.principal] = i;
            mStore.log("vote " + Store.str(q, "questionnaireId") + " answered by " + s.principal);
            mStore.notify(s.principal, "VOTE_SIGNATURE_SACN_USER", new JsonObject
            {
                ["deviceName"] = s.account.displayName, ["questionnaireId"] = q["questionnaireId"].DeepClone(), ["conferenceNo"] = q["conferenceNo"].DeepClone(),
                ["meetingId"] = q["meetingId"].DeepClone(), ["deviceId"] = s.device.id.ToString(), ["deviceLogo"] = "", ["deviceNumber"] = s.device.number
            }.ToJsonString(Store.jsonOptions));
            return Pages.page("Answered", Pages.link("ainemo-close://close", "Close"));
        }
    }
}
