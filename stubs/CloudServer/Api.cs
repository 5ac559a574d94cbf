// Stands in for the product's conferencing cloud: the REST paths under /api/rest/... that the library's RestAPI
// and LogUploader call, answered from the store. Errors come as {"errorCode":..,"userMessage":..} with the HTTP
// status that RestAPI maps to its RestAPIResults (403/2001 wrong account or password, 401 wrong or ended key...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudServer
{
    public class Req
    {
        public HttpContext ctx;
        public byte[] body;
        public Session session;

        public string q(string name)
        {
            return ctx.Request.Query[name].ToString();
        }

        public string rv(string name)
        {
            object v = ctx.Request.RouteValues[name];
            return v == null ? "" : v.ToString();
        }

        public string text()
        {
            return Encoding.UTF8.GetString(body);
        }

        public JsonNode json()
        {
            try
            {
                string t = text();
                return string.IsNullOrWhiteSpace(t) ? null : JsonNode.Parse(t);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    public class Reply
    {
        public int status = 200;
        public string body = "";
        public string contentType = "application/json;charset=UTF-8";
    }

    public class Api
    {
        private const string P = "/api/rest/v3/en/";
        private readonly Store mStore;

        public Api(Store store)
        {
            mStore = store;
        }

        public void map(WebApplication app)
        {
            // accounts and keys
            route(app, "PUT", P + "login", false, login);
            route(app, "PUT", P + "loginwithauth", false, login);
            route(app, "PUT", P + "anonymous/login", false, anonymousLogin);
            route(app, "PUT", "/api/rest/v3/bruce/loginv2", false, roomLogin);
            route(app, "PUT", P + "{uid}/logout", true, logout);
            route(app, "PUT", P + "sdk/{uid}/logout", true, logout);
            route(app, "GET", P + "sdk/user", false, sdkUser);
            route(app, "POST", P + "sdk/conference", false, sdkConference);
            route(app, "POST", P + "verificationCode", false, issueCode);
            route(app, "GET", P + "verificationCode", false, checkCode);
            route(app, "POST", P + "register", false, register);
            route(app, "PUT", P + "password", false, changePassword);
            route(app, "PUT", P + "email/bind", true, bindEmail);
            route(app, "GET", P + "account/info/validate", false, validateAccountInfo);
            route(app, "PUT", P + "userDevice", true, setDisplayName);

            // configs
            route(app, "GET", P + "getServerConfig", true, r => ok(mStore.copy("serverConfig")));
            route(app, "GET", P + "devices/{id}/uicustomization", true, r => ok(mStore.copy("uiCustomization")));
            route(app, "GET", P + "device/{id}/configs", true, getDeviceConfig);
            route(app, "PUT", P + "device/{id}/configs", true, putDeviceConfig);
            route(app, "GET", P + "clientcustomization", false, r => ok(mStore.copy("customConfig")));
            route(app, "GET", "/api/rest/v3/galvelio/{id}/customizedfeatures", true, r => ok(mStore.copy("customizedFeatures")));
            route(app, "GET", "/api/rest/v3/galvelio/{id}/nemoconfig", true, featureProvision);
            route(app, "GET", "/api/rest/v1/en/bill/device/{sn}/access/left-time", true, portExpire);
            route(app, "PUT", P + "devices/{id}/reset", true, roomReset);
            route(app, "GET", "/api/rest/version", false, version);
            route(app, "GET", "/download/{file}", false, download);
            route(app, "GET", P + "userDeviceSitePathConfig", true, getRouteOptions);
            route(app, "POST", P + "userDeviceSitePathConfig", true, setRouteOption);
            route(app, "DELETE", P + "userDeviceSitePathConfig", true, resetRouteOption);
            route(app, "GET", P + "netToolServer", true, netToolServer);
            route(app, "GET", P + "auto/netToolServer", true, r => ok(new JsonObject { ["netTestServer"] = netToolServerOf("") }));
            route(app, "GET", P + "device/screensaver", false, r => ok(mStore.copy("screenSaver")));
            route(app, "GET", P + "charge/storage", true, r => ok(mStore.copy("chargeStorage")));
            route(app, "GET", "/api/rest/crtt2", false, r => ok(new JsonObject { ["time"] = Store.nowMs() }));
            route(app, "GET", "/api/rest/connectiontest", false, r => okText(Store.str(mStore.data, "connectionTestAnswer")));

            // devices, contacts, meetings, schedules
            route(app, "GET", P + "user/{uid}/nemos", true, deviceList);
            route(app, "POST", P + "buffet/contacts3", true, contacts);
            route(app, "GET", P + "user/{uid}/cloudMeetingRooms", true, meetingList);
            route(app, "GET", P + "cloudMeetingRooms/number/{number}", true, meetingByNumber);
            route(app, "PUT", P + "cloudMeetingRooms/{id}", true, modifyMeeting);
            route(app, "PUT", P + "cloudmeeting/validation", true, validateMeetingPassword);
            route(app, "GET", "/api/rest/v4/en/callUrlInfoV2", true, r => callInfoReply(callInfoOfNumber(r.q("number"))));
            route(app, "GET", P + "sdk/callUrlInfo", true, r => callInfoReply(callInfoOfNumber(r.q("number"))));
            route(app, "GET", "/api/rest/v4/en/incomingcallUrlInfo", true, r => callInfoReply(callInfoOfUrl(r.q("callUrl"))));
            route(app, "GET", P + "user/{uid}/meetingroom/callurl", true, userMeetingCallInfo);
            route(app, "GET", P + "meetingrooms/{shareCode}/callUrlInfo", true, shareCodeCallInfo);
            route(app, "GET", P + "page/client/shareConference/info", true, shareConference);
            route(app, "GET", P + "buffet/room/cloudMeetingNum", true, cloudMeetingNum);
            route(app, "GET", P + "recording/authorization", true, recordAuthorization);
            route(app, "GET", "/api/rest/v1/scheduledevents", true, scheduleList);
            route(app, "POST", "/api/rest/v1/scheduledevents", true, scheduleCreate);
            route(app, "PUT", "/api/rest/v1/scheduledevents/{id}", true, scheduleUpdate);
            route(app, "DELETE", "/api/rest/v1/scheduledevents/{id}", true, scheduleDelete);

            // uploads
            route(app, "POST", P + "debugLogUpload", true, r => stored("log", r, "user=" + r.q("userId") + " dataType=" + r.q("dataType") + " comments=" + r.q("comments")));
            route(app, "POST", P + "eventReport", false, r => stored("eventReport", r, "collection=" + Store.str(r.json(), "collection")));
            route(app, "PUT", P + "user/{uid}/callhistory", true, r => stored("callhistory", r, "user=" + r.rv("uid") + " " + r.text()));
            route(app, "PUT", P + "networktopology", true, r => stored("connecttest", r, r.text()));
            route(app, "POST", "/api/rest/v1/inspection/{kind}", true, r => stored("inspection-" + r.rv("kind"), r, ""));
        }

        public void route(WebApplication app, string method, string pattern, bool needKey, Func<Req, Reply> handler)
        {
            app.MapMethods(pattern, new[] { method }, new RequestDelegate(async ctx =>
            {
                Req r = new Req();
                r.ctx = ctx;
                using (MemoryStream ms = new MemoryStream())
                {
                    await ctx.Request.Body.CopyToAsync(ms);
                    r.body = ms.ToArray();
                }
                Reply reply;
                lock (mStore.sync)
                {
                    if (needKey)
                    {
                        r.session = mStore.session(r.q("securityKey"));
                    }
                    reply = (needKey && r.session == null) ? error(401, 401, "invalid or expired security key") : handler(r);
                }
                ctx.Response.StatusCode = reply.status;
                ctx.Response.ContentType = reply.contentType;
                await ctx.Response.WriteAsync(reply.body);
            }));
        }

        public static Reply ok(JsonNode node)
        {
            Reply r = new Reply();
            r.body = node == null ? "" : node.ToJsonString(Store.jsonOptions);
            return r;
        }

        public static Reply okText(string text)
        {
            Reply r = new Reply();
            r.body = text;
            r.contentType = "text/plain;charset=UTF-8";
            return r;
        }

        public static Reply error(int status, int errorCode, string message)
        {
            Reply r = ok(new JsonObject
            {
                ["errorCode"] = errorCode,
                ["userMessage"] = message,
                ["developerMessage"] = message,
                ["moreInfo"] = ""
            });
            r.status = status;
            return r;
        }

        private static Reply notFound(string what)
        {
            return error(404, 404, what + " not found");
        }

        // ---- accounts and keys ----

        private JsonObject userProfile(Account a)
        {
            return new JsonObject
            {
                ["id"] = a.id,
                ["displayName"] = a.displayName,
                ["cellPhone"] = a.cellPhone,
                ["email"] = a.email,
                ["profilePicture"] = "",
                ["validate"] = a.emailValidated,
                ["debug"] = false,
                ["privacy"] = false,
                ["hasObserverPermission"] = false,
                ["passwordExpireTime"] = 0
            };
        }

        private JsonObject userDevice(Device d, string key)
        {
            JsonObject o = new JsonObject
            {
                ["id"] = d.id,
                ["type"] = d.type,
                ["galvelioNumber"] = d.number,
                ["userProfileID"] = d.type == 1 ? d.userProfileID : d.owners.FirstOrDefault(),
                ["displayName"] = d.name,
                ["avatar"] = "",
                ["deviceSN"] = d.sn,
                ["privilege"] = 0,
                ["privacy"] = false,
                ["presence"] = "online",
                ["isPublicGalvelio"] = false,
                ["enterpriseId"] = d.type == 1 ? mStore.findAccount(d.userProfileID).enterpriseId : Store.str(d.extra, "enterpriseId")
            };
            if (key != null)
            {
                o["securityKey"] = key;
            }
            return o;
        }

        private JsonObject loginResponse(Session s)
        {
            return new JsonObject
            {
                ["id"] = s.account.id,
                ["userProfile"] = userProfile(s.account),
                ["userDevice"] = userDevice(s.device, s.key),
                ["securityKey"] = s.key,
                ["userInEnterprise"] = s.account.enterpriseId.Length > 0
            };
        }

        private Reply login(Req r)
        {
            JsonNode b = r.json();
            string account = Store.str(b, "account");
            Account acc = mStore.findAccount(account);
            if (acc == null || acc.password != Store.str(b, "password"))
            {
                mStore.log("login refused for account " + account);
                return error(403, 2001, "Invalid account or password");
            }
            Session s = mStore.openSession(acc, mStore.clientDevice(acc, Store.str(b, "deviceSn")));
            mStore.replaceSessions(s);
            mStore.log("login account=" + account + " user=" + acc.id + " device=" + s.device.id + " key=" + s.key);
            return ok(loginResponse(s));
        }

        private Reply anonymousLogin(Req r)
        {
            JsonNode b = r.json();
            string name = Store.str(b, "deviceDisplayName");
            Account acc = mStore.addAccount("", name, "", "", true);
            Session s = mStore.openSession(acc, mStore.clientDevice(acc, Store.str(b, "deviceSn")));
            mStore.log("anonymous login name=" + name + " user=" + acc.id + " key=" + s.key);
            return ok(loginResponse(s));
        }

        private Reply roomLogin(Req r)
        {
            string sn = Store.str(r.json(), "sn");
            Device room = mStore.devices.FirstOrDefault(d => d.type == 2 && d.sn == sn);
            if (room == null)
            {
                mStore.log("room login refused for sn " + sn);
                return error(403, 2008, "Invalid device sn");
            }
            Session s = mStore.openSession(null, room);
            mStore.log("room login sn=" + sn + " device=" + room.id + " key=" + s.key);
            return ok(new JsonObject
            {
                ["securityKey"] = s.key,
                ["sn"] = room.sn,
                ["number"] = room.number,
                ["id"] = room.id,
                ["name"] = room.name,
                ["expTime"] = Store.str(room.extra, "expTime"),
                ["effectiveDays"] = room.extra["effectiveDays"] == null ? 0 : (int)room.extra["effectiveDays"],
                ["probation"] = false
            });
        }

        private Reply logout(Req r)
        {
            mStore.endSession(r.session);
            return ok(new JsonObject());
        }

        private Reply sdkUser(Req r)
        {
            string extUserId = r.q("externalUserId");
            Account acc = extUserId.Length > 0 ? mStore.accounts.FirstOrDefault(a => a.extUserId == extUserId) : null;
            if (acc == null)
            {
                acc = mStore.addAccount("", r.q("displayName"), Guid.NewGuid().ToString("N").Substring(0, 12), "", false);
                acc.cellPhone = "sdk" + acc.id;
                acc.extUserId = extUserId;
                mStore.log("sdk user created extId=" + r.q("extId") + " user=" + acc.id + " account=" + acc.cellPhone);
            }
            return ok(new JsonObject
            {
                ["userIdentifierId"] = acc.id,
                ["userProfileId"] = acc.id,
                ["userName"] = acc.cellPhone,
                ["password"] = acc.password
            });
        }

        private Reply sdkConference(Req r)
        {
            JsonNode b = r.json();
            bool withPassword = b != null && b["requirePassword"] != null && (bool)b["requirePassword"];
            string password = withPassword ? new Random().Next(100000, 1000000).ToString() : "";
            JsonObject m = mStore.addMeeting(Store.str(b, "meetingName"), 0, "", password);
            mStore.log("sdk conference created extId=" + r.q("extId") + " number=" + m["meetingNumber"]);
            return ok(new JsonObject
            {
                ["meetingNumber"] = Store.str(m, "meetingNumber"),
                ["password"] = password,
                ["shareUrl"] = Store.str(m, "shareUrl")
            });
        }

        private Reply issueCode(Req r)
        {
            string action = r.q("action");
            string phone = Store.str(r.json(), "phone");
            if (phone.Length == 0)
            {
                return error(403, 2033, "phone number is empty");
            }
            bool registered = mStore.findAccount(phone) != null;
            if (action == "register" && registered)
            {
                return error(403, 2032, "already registered");
            }
            if (action != "register" && !registered)
            {
                return error(403, 2036, "not registered");
            }
            string code = mStore.newCode(action, phone);
            // The code is only written to the store's log, where a tester reads it. Nothing here
            // delivers it to the phone, unlike a real verification service, which sends it there.
            mStore.log("verification code action=" + action + " phone=" + phone + " code=" + code);
            return ok(new JsonObject());
        }

        private Reply checkCode(Req r)
        {
            if (!mStore.checkCode(r.q("action"), r.q("phone"), r.q("verificationCode")))
            {
                return error(403, 2034, "wrong verification code");
            }
            return ok(new JsonObject());
        }

        private Reply register(Req r)
        {
            JsonNode b = r.json();
            JsonNode user = b == null ? null : b["user"];
            string phone = Store.str(user, "cellPhone");
            if (phone.Length == 0)
            {
                phone = Store.str(b, "loginIdentifier");
            }
            string email = Store.str(b, "email");
            if (mStore.findAccount(phone) != null)
            {
                return error(403, 2032, "already registered");
            }
            if (!mStore.checkCode("register", phone, Store.str(b, "verificationCode")))
            {
                return error(403, 2034, "wrong verification code");
            }
            if (email.Length > 0 && mStore.findAccount(email) != null)
            {
                return error(403, 600001, "email exists");
            }
            mStore.codes.Remove("register|" + phone);
            Account acc = mStore.addAccount(phone, Store.str(user, "displayName"), Store.str(b, "password"), email, false);
            // The email validation link only goes to the log. Nothing here mails it to the
            // address, as a real registration service would.
            mStore.log("registered account=" + phone + " user=" + acc.id + (email.Length > 0 ? " mail=" + email + " " + mStore.mailLink(acc) : ""));
            return ok(userProfile(acc));
        }

        private Reply changePassword(Req r)
        {
            JsonNode b = r.json();
            string account = Store.str(b, "account");
            string code = Store.str(b, "verificationCode");
            Account acc = mStore.findAccount(account);
            if (acc == null)
            {
                return error(403, 2036, "not registered");
            }
            if (code.Length > 0)
            {
                if (!mStore.checkCode("resetpwd", account, code))
                {
                    return error(403, 2034, "wrong verification code");
                }
                mStore.codes.Remove("resetpwd|" + account);
            }
            else if (acc.password != Store.str(b, "password"))
            {
                return error(403, 4104, "password error");
            }
            acc.password = Store.str(b, "newPassword");
            mStore.log("password changed for account=" + account);
            return ok(new JsonObject());
        }

        private Reply bindEmail(Req r)
        {
            string mail = Store.str(r.json(), "mail");
            if (r.session.isRoom)
            {
                return error(403, 0, "not a user");
            }
            Account other = mStore.findAccount(mail);
            if (other != null && other != r.session.account)
            {
                return error(403, 600001, "email exists");
            }
            r.session.account.email = mail;
            mStore.log("email bound user=" + r.session.account.id + " mail=" + mail + " " + mStore.mailLink(r.session.account));
            return ok(new JsonObject());
        }

        private Reply validateAccountInfo(Req r)
        {
            string value = r.q("validate");
            if (r.q("type") == "0")
            {
                try
                {
                    value = Encoding.UTF8.GetString(Convert.FromBase64String(value));
                }
                catch (FormatException)
                {
                    return okText("false");
                }
                if (value.IndexOf('@') <= 0)
                {
                    return okText("false");
                }
            }
            return okText(mStore.findAccount(value) == null ? "true" : "false");
        }

        private Reply setDisplayName(Req r)
        {
            r.session.device.name = Store.str(r.json(), "displayName");
            return ok(new JsonObject());
        }

        // ---- configs ----

        private Device deviceOf(string id)
        {
            long n;
            return long.TryParse(id, out n) ? mStore.devices.FirstOrDefault(d => d.id == n) : null;
        }

        private Reply getDeviceConfig(Req r)
        {
            Device d = deviceOf(r.rv("id"));
            if (d == null)
            {
                return notFound("device");
            }
            JsonObject config;
            return ok(mStore.deviceConfigs.TryGetValue(d.id, out config) ? config.DeepClone() : mStore.copy("deviceConfig"));
        }

        private Reply putDeviceConfig(Req r)
        {
            Device d = deviceOf(r.rv("id"));
            JsonObject change = r.json() as JsonObject;
            if (d == null || change == null)
            {
                return d == null ? notFound("device") : error(400, 0, "config expected");
            }
            JsonObject config;
            if (!mStore.deviceConfigs.TryGetValue(d.id, out config))
            {
                config = mStore.copy("deviceConfig").AsObject();
                mStore.deviceConfigs[d.id] = config;
            }
            foreach (KeyValuePair<string, JsonNode> kv in change.ToList())
            {
                config[kv.Key] = sameKind(config[kv.Key], kv.Value);
            }
            mStore.log("device config changed device=" + d.id + " " + change.ToJsonString(Store.jsonOptions));
            string owner = d.type == 1 ? "u:" + d.userProfileID : "d:" + d.id;
            mStore.notify(owner, "DEVICE_CONFIG_CHANGED", new JsonObject { ["deviceId"] = d.id.ToString(), ["config"] = config.DeepClone() }.ToJsonString(Store.jsonOptions));
            return ok(config.DeepClone());
        }

        // the client sends booleans and numbers as strings ("true", "1"): keep the stored value's kind
        private static JsonNode sameKind(JsonNode old, JsonNode value)
        {
            JsonNode v = value == null ? null : value.DeepClone();
            if (old == null || v == null || v.GetValueKind() != JsonValueKind.String)
            {
                return v;
            }
            string s = (string)v;
            bool b;
            int i;
            JsonValueKind kind = old.GetValueKind();
            if ((kind == JsonValueKind.True || kind == JsonValueKind.False) && bool.TryParse(s, out b))
            {
                return JsonValue.Create(b);
            }
            if (kind == JsonValueKind.Number && int.TryParse(s, out i))
            {
                return JsonValue.Create(i);
            }
            return v;
        }

        private Reply featureProvision(Req r)
        {
            Device d = deviceOf(r.rv("id"));
            if (d != null && d.extra["featureProvision"] != null)
            {
                return ok(d.extra["featureProvision"].DeepClone());
            }
            return ok(mStore.copy("featureProvision"));
        }

        private Reply portExpire(Req r)
        {
            Device d = mStore.devices.FirstOrDefault(x => x.type == 2 && x.sn == r.rv("sn"));
            if (d == null)
            {
                return notFound("device");
            }
            long expire = d.extra["portExpire"] == null ? 0 : (long)d.extra["portExpire"];
            return ok(new JsonObject
            {
                ["deviceSN"] = d.sn,
                ["expire"] = expire,
                ["showTip"] = expire - Store.nowMs() < 7L * 24 * 3600 * 1000
            });
        }

        private Reply roomReset(Req r)
        {
            // Only logs the request and returns an empty object. Nothing in the store is reset or
            // changed.
            mStore.log("device reset requested device=" + r.rv("id"));
            return ok(new JsonObject());
        }

        private Reply version(Req r)
        {
            string platform = r.q("platform");
            JsonNode v = mStore.arr("versions").FirstOrDefault(x => Store.str(x, "platform") == platform);
            return v == null ? notFound("version of platform " + platform) : ok(v.DeepClone());
        }

        // the installer that an offered version's appUrl names: a command script that says which version it stands in for
        // and installs nothing (UpgradeViewModel saves it under the url's file name and starts it)
        private Reply download(Req r)
        {
            JsonNode v = mStore.arr("versions").FirstOrDefault(x => Uri.TryCreate(Store.str(x, "appUrl"), UriKind.Absolute, out Uri u) && u.AbsolutePath == r.ctx.Request.Path.Value);
            if (v == null)
            {
                return notFound("download " + r.ctx.Request.Path);
            }
            Reply reply = okText("@echo off\r\nrem stand-in installer from the cloud stand-in: it installs nothing\r\necho Stand-in for version "
                + Store.str(v, "versionName") + " (" + Store.str(v, "platform") + ", versionCode " + Store.str(v, "versionCode") + "): nothing is installed.\r\n");
            reply.contentType = "application/octet-stream";
            return reply;
        }

        private string sitePathOf(Session s)
        {
            string id;
            return mStore.sitePaths.TryGetValue(s.principal, out id) ? id : "";
        }

        private Reply getRouteOptions(Req r)
        {
            JsonObject o = mStore.copy("routeOptions").AsObject();
            o["currentSitePathId"] = sitePathOf(r.session);
            return ok(o);
        }

        private Reply setRouteOption(Req r)
        {
            string id = Store.str(r.json(), "sitePathId");
            bool known = mStore.copy("routeOptions")["siteList"]?.AsArray()
                .Any(site => site["pathList"] != null && site["pathList"].AsArray().Any(p => Store.str(p, "sitePathId") == id)) == true;
            if (!known)
            {
                return error(400, 0, "unknown site path " + id);
            }
            mStore.sitePaths[r.session.principal] = id;
            return ok(new JsonObject());
        }

        private Reply resetRouteOption(Req r)
        {
            mStore.sitePaths.Remove(r.session.principal);
            return ok(new JsonObject());
        }

        private string netToolServerOf(string sitePathId)
        {
            JsonNode servers = mStore.data["netToolServers"];
            string s = Store.str(servers, sitePathId);
            return s.Length > 0 ? s : Store.str(servers, "default");
        }

        private Reply netToolServer(Req r)
        {
            return ok(new JsonObject { ["netTestServer"] = netToolServerOf(sitePathOf(r.session)) });
        }

        // ---- devices, contacts, meetings, schedules ----

        private Reply deviceList(Req r)
        {
            long uid;
            long.TryParse(r.rv("uid"), out uid);
            JsonArray list = new JsonArray();
            foreach (Device d in mStore.devices.Where(x => x.type == 2 && x.owners.Contains(uid)))
            {
                list.Add(userDevice(d, null));
            }
            return ok(list);
        }

        private Reply contacts(Req r)
        {
            JsonArray wanted = r.json() as JsonArray;
            string entId = r.session.isRoom ? Store.str(r.session.device.extra, "enterpriseId") : r.session.account.enterpriseId;
            JsonArray result = new JsonArray();
            JsonObject ent = mStore.enterprises.FirstOrDefault(e => Store.str(e, "id") == entId);
            if (ent != null)
            {
                int vs = ent["vs"] == null ? 0 : (int)ent["vs"];
                JsonNode asked = wanted == null ? null : wanted.FirstOrDefault();
                int knownVs = asked != null && asked["vs"] != null && Store.str(asked, "enterpriseId") == entId ? (int)asked["vs"] : -1;
                JsonObject profile = new JsonObject
                {
                    ["id"] = entId,
                    ["vs"] = vs,
                    ["admin"] = ent["admin"] == null ? new JsonObject() : ent["admin"].DeepClone()
                };
                if (knownVs == vs)
                {
                    profile["syncType"] = 1;
                    profile["add"] = new JsonObject { ["users"] = new JsonArray(), ["nemos"] = new JsonArray(), ["groups"] = new JsonArray(), ["h323s"] = new JsonArray() };
                }
                else
                {
                    profile["syncType"] = 0;
                    profile["add"] = ent["add"] == null ? new JsonObject() : ent["add"].DeepClone();
                }
                profile["remove"] = new JsonObject { ["nemos"] = new JsonArray(), ["users"] = new JsonArray(), ["groups"] = new JsonArray() };
                result.Add(profile);
            }
            return ok(new JsonObject { ["enterprises"] = result });
        }

        private Reply meetingList(Req r)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject m in mStore.meetings.Where(x => Store.str(x, "adminUserId") == r.rv("uid")))
            {
                list.Add(m.DeepClone());
            }
            return ok(list);
        }

        private Reply meetingByNumber(Req r)
        {
            JsonObject m = mStore.meetingByNumber(r.rv("number"));
            return m == null ? notFound("meeting") : ok(m.DeepClone());
        }

        private Reply modifyMeeting(Req r)
        {
            JsonObject m = mStore.meetingById(r.rv("id"));
            JsonObject change = r.json() as JsonObject;
            if (m == null)
            {
                return notFound("meeting");
            }
            if (r.session.isRoom || Store.str(m, "adminUserId") != r.session.account.id.ToString())
            {
                return error(403, 0, "not the meeting's admin");
            }
            if (change != null)
            {
                foreach (KeyValuePair<string, JsonNode> kv in change.ToList())
                {
                    if (kv.Key != "id" && kv.Key != "adminUserId" && kv.Key != "meetingNumber")
                    {
                        m[kv.Key] = kv.Value == null ? null : kv.Value.DeepClone();
                    }
                }
            }
            mStore.log("meeting changed id=" + r.rv("id"));
            mStore.notify("u:" + Store.str(m, "adminUserId"), "UPDATE_CLOUD_CONFERENCE", m.ToJsonString(Store.jsonOptions));
            return ok(m.DeepClone());
        }

        private Reply validateMeetingPassword(Req r)
        {
            JsonNode b = r.json();
            JsonObject m = mStore.meetingByNumber(Store.str(b, "number"));
            if (m == null)
            {
                return notFound("meeting");
            }
            string password = Store.str(m, "password");
            if (password.Length > 0 && password != Store.str(b, "passwd"))
            {
                return error(401, 401, "wrong meeting password");
            }
            return ok(new JsonObject());
        }

        private static Reply callInfoReply(JsonObject info)
        {
            return info == null ? notFound("number") : ok(info);
        }

        private JsonObject callInfo(string type, string callUrl, string id, string name, string number, long deviceId, bool enablePwd)
        {
            return new JsonObject
            {
                ["deviceType"] = type,
                ["callUrl"] = callUrl,
                ["callId"] = id,
                ["displayName"] = name,
                ["numberType"] = type == "DESK" ? "APP" : type,
                ["enablePwd"] = enablePwd,
                ["pwdResult"] = 0,
                ["deviceId"] = deviceId,
                ["dialNumber"] = number,
                ["callNumber"] = number,
                ["number"] = number,
                ["alias"] = new JsonArray(),
                ["avatar"] = ""
            };
        }

        private JsonObject meetingCallInfo(JsonObject m)
        {
            string number = Store.str(m, "meetingNumber");
            return callInfo("CONFERENCE", number + "@CONFERENCE", number, Store.str(m, "displayName"), number, 0, Store.str(m, "password").Length > 0);
        }

        private JsonObject roomCallInfo(Device d)
        {
            return callInfo("BRUCE", d.number + "@BRUCE", d.number, d.name, d.number, d.id, false);
        }

        private JsonObject userCallInfo(Account a)
        {
            string id = a.id.ToString();
            return callInfo("DESK", id + "@DESK", id, a.displayName, id, 0, false);
        }

        // a number typed by the user: a meeting number, a room's number, or a user's id or phone
        private JsonObject callInfoOfNumber(string number)
        {
            JsonObject m = mStore.meetingByNumber(number);
            if (m != null)
            {
                return meetingCallInfo(m);
            }
            Device d = mStore.devices.FirstOrDefault(x => x.type == 2 && x.number == number);
            if (d != null)
            {
                return roomCallInfo(d);
            }
            long id;
            Account a = long.TryParse(number, out id) ? mStore.findAccount(id) : null;
            a = a ?? mStore.findAccount(number);
            return a == null || a.guest ? null : userCallInfo(a);
        }

        // a call url such as "10001@DESK", "9100001@CONFERENCE" or "800001@BRUCE"
        private JsonObject callInfoOfUrl(string callUrl)
        {
            int at = callUrl.IndexOf('@');
            string id = at < 0 ? callUrl : callUrl.Substring(0, at);
            string type = at < 0 ? "" : callUrl.Substring(at + 1).ToUpperInvariant();
            long n;
            if (type == "DESK" || type == "APP")
            {
                Account a = long.TryParse(id, out n) ? mStore.findAccount(n) : null;
                return a == null ? null : userCallInfo(a);
            }
            if (type == "BRUCE" || type == "GALVELIO")
            {
                Device d = mStore.devices.FirstOrDefault(x => x.type == 2 && (x.number == id || x.id.ToString() == id));
                return d == null ? null : roomCallInfo(d);
            }
            return callInfoOfNumber(id);
        }

        private Reply userMeetingCallInfo(Req r)
        {
            JsonObject m = mStore.meetings.FirstOrDefault(x => Store.str(x, "adminUserId") == r.rv("uid"));
            return m == null ? notFound("meeting room of user") : ok(meetingCallInfo(m));
        }

        private Reply shareCodeCallInfo(Req r)
        {
            string code = r.rv("shareCode");
            JsonObject m = mStore.meetings.FirstOrDefault(x => Store.str(x, "shareCode") == code) ?? mStore.meetingByNumber(code);
            return m == null ? notFound("share code") : ok(meetingCallInfo(m));
        }

        private Reply shareConference(Req r)
        {
            JsonObject m = mStore.meetingByNumber(r.q("conferenceNumber"));
            if (m == null)
            {
                return notFound("meeting");
            }
            string number = Store.str(m, "meetingNumber");
            return ok(new JsonObject
            {
                ["number"] = number,
                ["password"] = Store.str(m, "password"),
                ["shareUrl"] = Store.str(m, "shareUrl"),
                ["inviteUrl"] = Store.str(m, "shareUrl"),
                ["invokSchema"] = "",
                ["displayName"] = Store.str(m, "displayName"),
                ["linkNumber"] = number,
                ["pstnNumber"] = "",
                ["voiceNumber"] = ""
            });
        }

        private Reply cloudMeetingNum(Req r)
        {
            JsonObject m = mStore.meetingByNumber(r.q("meetingNum"));
            if (m == null)
            {
                return notFound("meeting");
            }
            return ok(new JsonObject
            {
                ["number"] = Store.str(m, "meetingNumber"),
                ["jdUrl"] = Store.str(m, "shareUrl"),
                ["attribute"] = Store.str(m, "attribute")
            });
        }

        private Reply recordAuthorization(Req r)
        {
            string number = r.q("confNumber");
            JsonObject m = mStore.meetingByNumber(number);
            bool admin = m != null && !r.session.isRoom && Store.str(m, "adminUserId") == r.session.account.id.ToString();
            JsonObject o = new JsonObject { ["authorize"] = admin };
            if (!admin)
            {
                o["recordingUrl"] = mStore.httpBase + "/recordings/" + number;
            }
            return ok(o);
        }

        private bool concerns(JsonObject ev, Session s)
        {
            return mStore.schedulePrincipals(ev).Contains(s.principal);
        }

        private Reply scheduleList(Req r)
        {
            long endTime;
            long.TryParse(r.q("endTime"), out endTime);
            JsonArray list = new JsonArray();
            foreach (JsonObject ev in mStore.schedules.Where(e => concerns(e, r.session)))
            {
                if (ev["endTime"] == null || (long)ev["endTime"] >= endTime)
                {
                    list.Add(ev.DeepClone());
                }
            }
            return ok(list);
        }

        private void notifySchedule(JsonObject ev, IEnumerable<string> principals, string type)
        {
            foreach (string p in principals.Distinct())
            {
                mStore.notify(p, type, ev.ToJsonString(Store.jsonOptions));
            }
        }

        // creating, changing and cancelling a schedule is the cloud's web page's job; these paths stand in for it
        private Reply scheduleCreate(Req r)
        {
            JsonObject ev = r.json() as JsonObject;
            if (ev == null || r.session.isRoom)
            {
                return error(400, 0, "schedule expected");
            }
            ev["id"] = mStore.newScheduleId();
            ev["owner"] = r.session.account.id;
            ev["ownerName"] = r.session.account.displayName;
            if (ev["type"] == null)
            {
                ev["type"] = 1;
            }
            if (ev["participants"] == null)
            {
                ev["participants"] = new JsonArray();
            }
            mStore.schedules.Add(ev);
            mStore.log("schedule created id=" + ev["id"] + " title=" + Store.str(ev, "title"));
            notifySchedule(ev, mStore.schedulePrincipals(ev), "SCHEDULED_EVENT_CREATED");
            return ok(ev.DeepClone());
        }

        private JsonObject ownSchedule(Req r, out Reply refusal)
        {
            JsonObject ev = mStore.schedules.FirstOrDefault(e => Store.str(e, "id") == r.rv("id"));
            refusal = null;
            if (ev == null)
            {
                refusal = notFound("schedule");
            }
            else if (r.session.isRoom || Store.str(ev, "owner") != r.session.account.id.ToString())
            {
                refusal = error(403, 0, "not the schedule's owner");
            }
            return refusal == null ? ev : null;
        }

        private Reply scheduleUpdate(Req r)
        {
            Reply refusal;
            JsonObject ev = ownSchedule(r, out refusal);
            if (ev == null)
            {
                return refusal;
            }
            List<string> before = mStore.schedulePrincipals(ev);
            if (r.json() is JsonObject change)
            {
                foreach (KeyValuePair<string, JsonNode> kv in change.ToList())
                {
                    if (kv.Key != "id" && kv.Key != "owner")
                    {
                        ev[kv.Key] = kv.Value == null ? null : kv.Value.DeepClone();
                    }
                }
            }
            mStore.log("schedule changed id=" + ev["id"]);
            notifySchedule(ev, before.Concat(mStore.schedulePrincipals(ev)), "SCHEDULED_EVENT_UPDATED");
            return ok(ev.DeepClone());
        }

        private Reply scheduleDelete(Req r)
        {
            Reply refusal;
            JsonObject ev = ownSchedule(r, out refusal);
            if (ev == null)
            {
                return refusal;
            }
            mStore.schedules.Remove(ev);
            mStore.log("schedule cancelled id=" + ev["id"]);
            notifySchedule(ev, mStore.schedulePrincipals(ev), "SCHEDULED_EVENT_DELETED");
            return ok(new JsonObject());
        }

        // ---- uploads ----

        private Reply stored(string kind, Req r, string detail)
        {
            int count = mStore.upload(kind, r.body, detail);
            return ok(new JsonObject { ["count"] = count });
        }
    }
}
