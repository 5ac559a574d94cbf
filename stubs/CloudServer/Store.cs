// Stands in for the product's conferencing cloud: the in-memory store of the stand-in server (accounts, devices,
// security keys, contacts, meetings, schedules, configs, uploads, mail links, votes and the notifications that changes
// produce), loaded at start from the data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace CloudServer
{
    public class Account
    {
        public long id;
        public string cellPhone = "";
        public string email = "";
        public string password = "";
        public string displayName = "";
        public string enterpriseId = "";
        public string extUserId = "";
        public bool guest;
        public bool emailValidated;
    }

    // a hardware endpoint (a room) or a client device a user logged in from
    public class Device
    {
        public long id;
        public int type;            // 1 app, 2 hardware
        public string sn = "";
        public string number = "";
        public string name = "";
        public long userProfileID;
        public List<long> owners = new List<long>();
        public JsonObject extra = new JsonObject();   // expTime, effectiveDays, portExpire, featureProvision...
    }

    public class Session
    {
        public string key;
        public Account account;     // set for a user login
        public Device device;       // the device the key belongs to (the user's client device or the room)
        public DateTime expires;

        public bool isRoom { get { return account == null; } }

        // the id that notifications and schedules address
        public string principal { get { return isRoom ? "d:" + device.id : "u:" + account.id; } }
    }

    public class Notice
    {
        public long timestamp;
        public string type;
        public string content;
    }

    public class Store
    {
        // keeps quotes and non-ASCII names readable in answers and logs
        public static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public readonly object sync = new object();
        public readonly string httpBase;
        public readonly string wsBase;

        public int keyLifetimeSeconds = 86400;
        public List<Account> accounts = new List<Account>();
        public List<Device> devices = new List<Device>();
        public Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        public List<JsonObject> enterprises = new List<JsonObject>();
        public List<JsonObject> meetings = new List<JsonObject>();
        public List<JsonObject> schedules = new List<JsonObject>();
        public Dictionary<long, JsonObject> deviceConfigs = new Dictionary<long, JsonObject>();
        public Dictionary<string, string> codes = new Dictionary<string, string>();   // "action|phone" -> code
        public Dictionary<string, List<Notice>> notices = new Dictionary<string, List<Notice>>();
        public Dictionary<string, string> sitePaths = new Dictionary<string, string>();   // principal -> chosen site path
        public Dictionary<string, List<byte[]>> uploads = new Dictionary<string, List<byte[]>>();
        public Dictionary<string, Account> mailTokens = new Dictionary<string, Account>();   // verification link token -> account
        public List<JsonObject> questionnaires = new List<JsonObject>();   // votes and registrations started in meetings
        public JsonObject data;

        public event Action<string, Notice> noticeAdded;
        public event Action<string> sessionEnded;
        public event Action<string> sessionReplaced;   // a key ended by a login of its account from another device
        public event Action<string, string> businessSent;   // principal, business message (not kept)

        private long mNextUserId = 10001;
        private long mNextDeviceId = 20001;
        private int mNextMeeting = 1;
        private int mNextSchedule = 1;
        private long mLastTimestamp;
        private readonly Random mRandom = new Random();
        private readonly TextWriter mLogFile;

        public Store(string dataPath, int port, string logPath)
        {
            httpBase = "http://127.0.0.1:" + port;
            wsBase = "ws://127.0.0.1:" + port;
            if (!string.IsNullOrEmpty(logPath))
            {
                mLogFile = TextWriter.Synchronized(new StreamWriter(logPath, true) { AutoFlush = true });
            }

            string text = File.ReadAllText(dataPath).Replace("${http}", httpBase).Replace("${ws}", wsBase).Replace("${port}", port.ToString());
            data = JsonNode.Parse(text, null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }).AsObject();

            if (data["keyLifetimeSeconds"] != null)
            {
                keyLifetimeSeconds = (int)data["keyLifetimeSeconds"];
            }
            foreach (JsonNode a in arr("accounts"))
            {
                Account acc = new Account();
                acc.id = (long)a["id"];
                acc.cellPhone = str(a, "cellPhone");
                acc.email = str(a, "email");
                acc.password = str(a, "password");
                acc.displayName = str(a, "displayName");
                acc.enterpriseId = str(a, "enterpriseId");
                acc.emailValidated = acc.email.Length > 0;
                accounts.Add(acc);
                mNextUserId = Math.Max(mNextUserId, acc.id + 1);
            }
            foreach (JsonNode d in arr("devices"))
            {
                Device dev = new Device();
                dev.id = (long)d["id"];
                dev.type = 2;
                dev.sn = str(d, "sn");
                dev.number = str(d, "number");
                dev.name = str(d, "name");
                if (d["owners"] != null)
                {
                    dev.owners = d["owners"].AsArray().Select(o => (long)o).ToList();
                }
                dev.extra = d.DeepClone().AsObject();
                devices.Add(dev);
                mNextDeviceId = Math.Max(mNextDeviceId, dev.id + 1);
            }
            enterprises = arr("enterprises").Select(e => e.DeepClone().AsObject()).ToList();
            meetings = arr("meetings").Select(e => e.DeepClone().AsObject()).ToList();
            schedules = arr("schedules").Select(e => e.DeepClone().AsObject()).ToList();
            mNextMeeting = meetings.Count + 1;
            mNextSchedule = schedules.Count + 1;
            log("loaded " + dataPath + ": " + accounts.Count + " accounts, " + devices.Count + " devices, "
                + meetings.Count + " meetings, " + schedules.Count + " schedules");
        }

        public JsonArray arr(string name)
        {
            JsonNode n = data[name];
            return n == null ? new JsonArray() : n.AsArray();
        }

        public JsonNode copy(string name)
        {
            JsonNode n = data[name];
            return n == null ? new JsonObject() : n.DeepClone();
        }

        // a message's JSON object, or null where it is none
        public static JsonObject parseObject(string text)
        {
            try
            {
                return JsonNode.Parse(text) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string str(JsonNode n, string name)
        {
            JsonNode v = n == null ? null : n[name];
            if (v == null)
            {
                return "";
            }
            return v.GetValueKind() == JsonValueKind.String ? (string)v : v.ToJsonString(Store.jsonOptions);
        }

        public void log(string line)
        {
            string s = DateTime.Now.ToString("HH:mm:ss.fff") + " [cloud] " + line;
            Console.WriteLine(s);
            if (mLogFile != null)
            {
                mLogFile.WriteLine(s);
            }
        }

        public static long nowMs()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        // ---- accounts and keys ----

        public Account findAccount(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }
            return accounts.FirstOrDefault(a => !a.guest && (phoneKey(a.cellPhone) == phoneKey(identifier)
                || (a.email.Length > 0 && string.Equals(a.email, identifier, StringComparison.OrdinalIgnoreCase))));
        }

        // a phone account is one account with or without its country code: the program sends "+<code>-<number>"
        // (LoginViewModel RegisterExecute) and its user history keeps the bare number
        private static string phoneKey(string account)
        {
            Match m = Regex.Match(account, @"^\+\d+-(\d+)$");
            return m.Success ? m.Groups[1].Value : account;
        }

        public Account findAccount(long id)
        {
            return accounts.FirstOrDefault(a => a.id == id);
        }

        public Account addAccount(string cellPhone, string displayName, string password, string email, bool guest)
        {
            Account acc = new Account();
            acc.id = mNextUserId++;
            acc.cellPhone = cellPhone ?? "";
            acc.displayName = displayName ?? "";
            acc.password = password ?? "";
            acc.email = email ?? "";
            acc.guest = guest;
            accounts.Add(acc);
            return acc;
        }

        // the client device a user logs in from, one per account and serial number
        public Device clientDevice(Account acc, string deviceSn)
        {
            Device dev = devices.FirstOrDefault(d => d.type == 1 && d.userProfileID == acc.id && d.sn == (deviceSn ?? ""));
            if (dev == null)
            {
                dev = new Device();
                dev.id = mNextDeviceId++;
                dev.type = 1;
                dev.sn = deviceSn ?? "";
                dev.name = acc.displayName;
                dev.userProfileID = acc.id;
                devices.Add(dev);
            }
            return dev;
        }

        public Session openSession(Account acc, Device dev)
        {
            Session s = new Session();
            s.key = Guid.NewGuid().ToString("N");
            s.account = acc;
            s.device = dev;
            s.expires = DateTime.UtcNow.AddSeconds(keyLifetimeSeconds);
            sessions[s.key] = s;
            return s;
        }

        // null for a missing, ended or expired key
        public Session session(string key)
        {
            Session s;
            if (string.IsNullOrEmpty(key) || !sessions.TryGetValue(key, out s))
            {
                return null;
            }
            if (s.expires < DateTime.UtcNow)
            {
                sessions.Remove(key);
                log("security key expired for " + s.principal);
                return null;
            }
            return s;
        }

        public void endSession(Session s)
        {
            sessions.Remove(s.key);
            log("security key ended for " + s.principal);
            Action<string> handler = sessionEnded;
            if (handler != null)
            {
                handler(s.key);
            }
        }

        // a login from another device ends the account's keys on its other devices
        public void replaceSessions(Session newer)
        {
            foreach (Session s in sessions.Values.Where(x => x.account == newer.account && x.device != newer.device).ToList())
            {
                sessions.Remove(s.key);
                log("security key ended for " + s.principal + ": logged in from device " + newer.device.id);
                Action<string> handler = sessionReplaced;
                if (handler != null)
                {
                    handler(s.key);
                }
            }
        }

        // the verification link of the account's e-mail, logged as the mail the cloud would send
        public string mailLink(Account acc)
        {
            string token = Guid.NewGuid().ToString("N");
            acc.emailValidated = false;
            mailTokens[token] = acc;
            return "verification link " + httpBase + "/page/mail/validate?token=" + token;
        }

        public string newCode(string action, string phone)
        {
            string code = mRandom.Next(100000, 1000000).ToString();
            codes[action + "|" + phone] = code;
            return code;
        }

        public bool checkCode(string action, string phone, string code)
        {
            string c;
            return !string.IsNullOrEmpty(code) && codes.TryGetValue(action + "|" + phone, out c) && c == code;
        }

        // ---- meetings and schedules ----

        public JsonObject meetingByNumber(string number)
        {
            return meetings.FirstOrDefault(m => str(m, "meetingNumber") == number);
        }

        public JsonObject meetingById(string id)
        {
            return meetings.FirstOrDefault(m => str(m, "id") == id);
        }

        public JsonObject addMeeting(string displayName, long adminUserId, string adminName, string password)
        {
            JsonObject m = new JsonObject();
            string number;
            do
            {
                number = "91" + mRandom.Next(10000, 100000);
            } while (meetingByNumber(number) != null);
            m["id"] = "cm-" + (mNextMeeting++) + "-" + number;
            m["meetingNumber"] = number;
            m["displayName"] = displayName ?? "";
            m["password"] = password ?? "";
            m["adminUserId"] = adminUserId;
            m["adminDisplayName"] = adminName ?? "";
            m["permanent"] = true;
            m["chiefModel"] = false;
            m["shareUrl"] = httpBase + "/share/" + number;
            meetings.Add(m);
            return m;
        }

        public string newScheduleId()
        {
            // a number: the notification's content is read both as a schedule (string id) and as a NotificationContent (numeric id)
            string id;
            do
            {
                id = (5000 + mNextSchedule++).ToString();
            } while (schedules.Any(e => str(e, "id") == id));
            return id;
        }

        // the principals ("u:<userId>" or "d:<deviceId>") a schedule concerns: its owner and participants
        public List<string> schedulePrincipals(JsonObject ev)
        {
            List<string> result = new List<string>();
            if (ev["owner"] != null)
            {
                result.Add("u:" + str(ev, "owner"));
            }
            if (ev["participants"] is JsonArray parts)
            {
                foreach (JsonNode p in parts)
                {
                    string id = str(p, "id");
                    Device room = devices.FirstOrDefault(d => d.type == 2 && (d.id.ToString() == id || d.number == id));
                    string principal = room != null ? "d:" + room.id : "u:" + id;
                    if (!result.Contains(principal))
                    {
                        result.Add(principal);
                    }
                }
            }
            return result;
        }

        // who the meeting concerns, as principals: its admin, the members of the enterprise groups that use it as their
        // conference, the participants of the schedules held in it, and who is in it now (inMeeting, from Signalling)
        public Func<string, IEnumerable<string>> inMeeting = number => new string[0];

        public List<string> meetingMembers(string number)
        {
            List<string> result = new List<string>(inMeeting(number));
            JsonObject m = meetingByNumber(number);
            if (m != null && m["adminUserId"] != null)
            {
                result.Add("u:" + str(m, "adminUserId"));
            }
            foreach (JsonNode g in enterprises.SelectMany(e => e["add"]?["groups"]?.AsArray() ?? new JsonArray()).Where(g => str(g, "conferenceNumber") == number))
            {
                result.AddRange((g["users"]?.AsArray() ?? new JsonArray()).Select(u => "u:" + (string)u));
                result.AddRange((g["nemos"]?.AsArray() ?? new JsonArray()).Select(d => "d:" + (string)d));
            }
            foreach (JsonObject ev in schedules.Where(e => str(e, "conferenceNumber") == number))
            {
                result.AddRange(schedulePrincipals(ev));
            }
            return result.Distinct().ToList();
        }

        public string nameOf(string principal)
        {
            long id;
            long.TryParse(principal.Substring(2), out id);
            if (principal.StartsWith("d:"))
            {
                Device d = devices.FirstOrDefault(x => x.id == id);
                return d == null ? principal : d.name;
            }
            Account a = findAccount(id);
            return a == null ? principal : a.displayName;
        }

        // ---- notifications and uploads ----

        // a business message (NonPersistentNotification) to the principal's open push sockets; it is not kept
        public void business(string principal, int subType, string requestContent)
        {
            string json = new JsonObject
            {
                ["subType"] = subType,
                ["content"] = new JsonObject { ["requestId"] = Guid.NewGuid().ToString("N"), ["requestContent"] = requestContent }
            }.ToJsonString(jsonOptions);
            log("business message subType=" + subType + " for " + principal);
            Action<string, string> handler = businessSent;
            if (handler != null)
            {
                handler(principal, json);
            }
        }

        public void notify(string principal, string type, string content)
        {
            Notice n = new Notice();
            n.timestamp = Math.Max(nowMs(), mLastTimestamp + 1);
            mLastTimestamp = n.timestamp;
            n.type = type;
            n.content = content;
            List<Notice> list;
            if (!notices.TryGetValue(principal, out list))
            {
                list = new List<Notice>();
                notices[principal] = list;
            }
            list.Add(n);
            log("notification " + type + " for " + principal + " timestamp=" + n.timestamp);
            Action<string, Notice> handler = noticeAdded;
            if (handler != null)
            {
                handler(principal, n);
            }
        }

        public List<Notice> noticesAfter(string principal, long floor)
        {
            List<Notice> list;
            if (!notices.TryGetValue(principal, out list))
            {
                return new List<Notice>();
            }
            return list.Where(n => n.timestamp > floor).ToList();
        }

        public int upload(string kind, byte[] body, string detail)
        {
            List<byte[]> list;
            if (!uploads.TryGetValue(kind, out list))
            {
                list = new List<byte[]>();
                uploads[kind] = list;
            }
            list.Add(body);
            int count = list.Count;
            log("upload kind=" + kind + " count=" + count + " bytes=" + body.Length + (string.IsNullOrEmpty(detail) ? "" : " " + detail));
            return count;
        }
    }
}
