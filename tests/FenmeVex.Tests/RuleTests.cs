/*
 * Unit tests of the library's rules and error paths. These cover mapping HTTP answers from a local
 * HttpListener to result codes, password protection round trips, which parts of a request URI
 * signing covers, tolerant JSON reading, the login user store, and the notification floor in the
 * access manager. The two collection classes at the end run against the shared Cloud fixture:
 * crash dump upload, account registration with country codes, and admission to a locked meeting.
 * Most tests wait on callbacks through Obs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using VellaLix.Module.DataCenter;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using VellaLix.Service.Types;
using VellaLix.Utils.Common;
using WinXYSDK;
using Xunit;

namespace FenmeVex.Tests
{
    // The rules and error paths the jobs rest on.
    public class RuleTests
    {
        /// <summary>
        /// Each row gives the status the local server answers with, its body, and the expected
        /// result. Status 0 starts no listener, so nothing answers and NoResponse is expected. An
        /// unknown errorCode (9) or a non-JSON body falls back to the generic result for that
        /// status.
        /// </summary>
        [Theory]
        [InlineData(200, "{}", RestAPIResults.NoError)]
        [InlineData(403, "{\"errorCode\":2001}", RestAPIResults.E_403_2001_InvalidAccountPsw)]
        [InlineData(403, "{\"errorCode\":4104}", RestAPIResults.E_403_4104_PasswordError)]
        [InlineData(403, "{\"errorCode\":9}", RestAPIResults.E_403_UserPasswordError)]
        [InlineData(403, "<html>busy</html>", RestAPIResults.E_403_UserPasswordError)]
        [InlineData(400, "{\"errorCode\":600001}", RestAPIResults.E_40X_600001_EmailExist)]
        [InlineData(400, "{\"errorCode\":9}", RestAPIResults.E_400_Error)]
        [InlineData(401, "", RestAPIResults.E_401_InvalidConfPassword)]
        [InlineData(410, "", RestAPIResults.E_410_VersionTooLow)]
        [InlineData(502, "", RestAPIResults.ServerError)]
        [InlineData(0, "", RestAPIResults.NoResponse)]
        public void RestAnswersMapToResults(int status, string body, RestAPIResults expected)
        {
            int port = Lib.FreePort();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            // With status 0 the listener is built but never started, so the port has nothing
            // listening.
            if (status > 0)
            {
                server.Start();
                // Only one context is accepted, so the server answers exactly one request.
                server.BeginGetContext(ar =>
                {
                    HttpListenerContext ctx = server.EndGetContext(ar);
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.StatusCode = status;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }, null);
            }
            Obs obs = new Obs();
            RestAPI api = new RestAPI(obs, null, WinDeviceType.PC_CLIENT);
            DBAddressInfo address = new DBAddressInfo();
            address.mServerAddress = "http://127.0.0.1";
            address.mHttpPort = port;
            api.setServerAddress(address);

            // A call whose result callback carries just RestAPIResults in slot 0, so the mapping
            // can be read directly.
            api.validateCalleePassword("9100001", "");
            Assert.Equal(expected, obs.Wait("onRestValidatePasswordResult")[0]);
            // The 401 callback is expected exactly on the 401 row and on no other row.
            Assert.Equal(status == 401, obs.Called("onRestResponseWith401Error"));
            server.Close();
        }

        [Theory]
        [InlineData("alice-pass-1")]
        [InlineData("pässwört-密码")]
        [InlineData("")]
        public void ProtectedPasswordsComeBack(string password)
        {
            // Rows include non-ASCII text and the empty string, which must both survive the round
            // trip unchanged.
            Assert.Equal(password, PasswordProtection.unprotect(PasswordProtection.protect(password)));
        }

        [Theory]
        [InlineData("")]      // signed by the engine (RestStringSign over WinXYSDK's getSHA256Signature)
        [InlineData("key-1")] // signed with a key (content uploads)
        public void SignatureCoversPathQueryAndFirst100Bytes(string key)
        {
            // 150 bytes valued 0 to 149, so flips both inside and past the first 100 bytes can be
            // tried.
            byte[] data = Enumerable.Range(0, 150).Select(i => (byte)i).ToArray();
            // Signs a copy of the data with the low bit of one byte flipped. It returns the text
            // from the character before "sign=", so the separator (& or ?) is part of what is
            // compared.
            Func<string, int, string> signature = (uri, flip) =>
            {
                byte[] d = (byte[])data.Clone();
                d[flip] ^= 1;
                string signed = HttpConnector.signUri(new Uri(uri), d, key).ToString();
                return signed.Substring(signed.IndexOf("sign=", StringComparison.Ordinal) - 1);
            };
            string sign = signature("http://h/api?phone=+86", 120);
            Assert.StartsWith("&sign=", sign);
            // Same signature with "%2B86" instead of "+86" and with byte 149 flipped instead of
            // 120. This shows the two query spellings sign alike and that bytes past index 99 are
            // not covered.
            Assert.Equal(sign, signature("http://h/api?phone=%2B86", 149));
            // Byte 50 lies within the first 100, so flipping it must change the signature.
            Assert.NotEqual(sign, signature("http://h/api?phone=%2B86", 50));
            Assert.NotEqual(sign, signature("http://h/apx?phone=%2B86", 120));
            // With no query, the signature starts the query with "?".
            Assert.StartsWith("?sign=", signature("http://h/api", 120));
        }

        /// <summary>
        /// Expected is "userID/vs", or null when parsing must yield no object.
        /// </summary>
        [Theory]
        [InlineData("{\"userID\":\"10001\",\"enterpriseId\":\"e\",\"vs\":3}", "10001/3")]
        [InlineData("{\"userID\":null,\"vs\":3}", "/3")]  // a null keeps the field's default
        [InlineData("{\"vs\":\"three\"}", null)]        // what can't be read gives null, not an exception
        public void JsonTextBecomesObjectOrNull(string json, string expected)
        {
            EnterpriseContactVersion v = (EnterpriseContactVersion)JsonUtil.toObject(json, typeof(EnterpriseContactVersion));
            Assert.Equal(expected, v == null ? null : v.userID + "/" + v.vs);
        }

        [Fact]
        public void StoreKeepsOneCopyPerIdLatestFirstAcrossInstances()
        {
            string dir = Lib.TempDir();
            IDatabaseMgr db = Lib.NewDatabase(new Obs(), dir);
            // Dates 1, 3, 2, 4. Date 4 reuses id u1, so it replaces u1's date-1 entry, giving one
            // copy per id ordered latest first: u1 (4), u3 (3), u2 (2).
            foreach (long date in new long[] { 1, 3, 2, 4 })
            {
                DBLoginUserInfo user = new DBLoginUserInfo();
                user.userID = "u" + (date == 4 ? 1 : date);
                user.date = date;
                db.updateLoginUser(user);
                // Changing the object after saving must not change what the store returns.
                user.userID = "changed after saving";
            }
            // Changing a read result must not affect the next read either.
            db.getLoginUserListSync()[0].userID = "changed after reading";
            Assert.Equal(new[] { "u1", "u3", "u2" }, db.getLoginUserListSync().Select(u => u.userID));
            db.deleteLoginUser("u3");
            db.shutdown();

            // A fresh instance over the same directory must see the deletion of u3.
            IDatabaseMgr reopened = Lib.NewDatabase(new Obs(), dir);
            Assert.Equal(new[] { "u1", "u2" }, reopened.getLoginUserListSync().Select(u => u.userID));
            // After RestoreFactory, a reopened store has no login users.
            reopened.RestoreFactory();
            reopened.shutdown();
            IDatabaseMgr restored = Lib.NewDatabase(new Obs(), dir);
            Assert.Empty(restored.getLoginUserListSync());
            restored.shutdown();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Rows are starting floor, event timestamps, expected floor, and an optional leading
        /// event. Row 1: floor 0 with 5 and 3 gives 5. Row 2: floor 10 with 5 stays 10, yet event 5
        /// is still delivered. Row 3: a DEVICE_REMOVED event at 9 raises the floor to 9, and event
        /// 7 below it is still delivered.
        /// </summary>
        [Theory]
        [InlineData(0, new long[] { 5, 3 }, 5)]
        [InlineData(10, new long[] { 5 }, 10)]
        [InlineData(0, new long[] { 7 }, 9, "{\"type\":\"DEVICE_REMOVED\",\"timestamp\":9},")]
        public void EveryNotificationIsDeliveredAndTheFloorOnlyRises(long floor, long[] stamps, long expected, string first = "")
        {
            string dir = Lib.TempDir();
            Obs obs = new Obs();
            IDatabaseMgr db = Lib.NewDatabase(obs, dir);
            db.updateNotificationFloor(floor);
            // The access manager is built through Lib.New from its type name with the REST API,
            // database and observer.
            object access = Lib.New("Module.WebSocket.AccessMgr", new RestAPI(obs, db, WinDeviceType.PC_CLIENT), null, db, obs, WinDeviceType.PC_CLIENT);
            // Each content field is JSON nested as an escaped string; its title "t" plus the
            // timestamp identifies the event.
            string events = string.Join(",", stamps.Select(t => "{\"type\":\"SCHEDULED_EVENT_CREATED\",\"timestamp\":" + t + ",\"content\":\"{\\\"title\\\":\\\"t" + t + "\\\"}\"}"));

            Lib.Call(access, "onMessage", 3, "{\"events\":[" + first + events + "]}");
            foreach (long t in stamps)
            {
                // Matching by title with a one-second wait each, so delivery order does not
                // matter.
                obs.Wait("onAccessServerScheduleEventNotify", r => ((ScheduledEvent)r[0]).title == "t" + t, 1);
            }
            Assert.Equal(expected, db.getNotificationFloor());
            db.shutdown();
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// Tests in one xUnit collection share the Cloud fixture and do not run in parallel with each
    /// other.
    /// </summary>
    [Collection("cloud")]
    public class LogArchiveTests
    {
        private readonly Cloud mCloud;

        public LogArchiveTests(Cloud cloud)
        {
            mCloud = cloud;
        }

        [Fact]
        public void CrashDumpGoesUpAsCrashReportAndIsMarkedUploaded()
        {
            using (Client c = new Client(mCloud))
            {
                c.Login("13800000001", "alice-pass-1");
                string logDir = c.Dir + "\\log\\";
                Directory.CreateDirectory(logDir);
                File.WriteAllText(Path.Combine(logDir, "crash.dmp"), "dump");
                LogUploader logs = new LogUploader(c.Api, c.Obs, c.Dir, WinDeviceType.PC_CLIENT);
                int mark = mCloud.Mark();

                // Handing over the log server triggers the upload; the first three callback
                // arguments must be crash type, success and 200.
                logs.updateLogServer(c.Api.getLogServer());
                Assert.Equal(new object[] { LogType.LOG_TYPE_APP_CRASH, true, 200 }, c.Obs.Wait("onLogUploadResult").Take(3));
                Assert.Contains("comments=WinPC_crash_", mCloud.WaitLine("upload kind=log", mark));
                // After upload, the dump is the only file and it is named crash_upload.dmp.
                Assert.Equal(new[] { "crash_upload.dmp" }, Directory.GetFiles(logDir).Select(Path.GetFileName));
                logs.shutdown();
            }
        }
    }

    [Collection("cloud")]
    public class AccountAndAdmissionRuleTests
    {
        private readonly Cloud mCloud;

        public AccountAndAdmissionRuleTests(Cloud cloud)
        {
            mCloud = cloud;
        }

        /// <summary>
        /// Returns the first state update at or past CONNECTED; the refusal check below relies on
        /// DISCONNECTED passing this test too.
        /// </summary>
        private static CallStateChangedInfoManaged dial(Phone p, string uri)
        {
            p.Dial(uri);
            return (CallStateChangedInfoManaged)p.Obs.Wait("onCallStateUpdated", s => ((CallStateChangedInfoManaged)s[0]).state >= CallStateManaged.CALL_STATE_CONNECTED)[0];
        }

        // a phone account is one with or without its country code; a locked meeting admits its schedule's participants without the password
        [Fact]
        public void CountryCodeAccountsAndScheduleParticipantsOfLockedMeeting()
        {
            using (Client c = new Client(mCloud))
            {
                // Requesting a code for an existing number with its country code must succeed.
                c.Api.getVerficationCode("+86-13800000001", false);
                Assert.Equal(RestAPIResults.NoError, c.Obs.Wait("onRestGetVerficationCodeResult")[0]);
                // A random 137 number, so each run registers a new account.
                string phone = "137" + new Random().Next(10000000, 99999999);
                int mark = mCloud.Mark();
                c.Api.getVerficationCode("+86-" + phone, true);
                Assert.Equal(RestAPIResults.NoError, c.Obs.Wait("onRestGetVerficationCodeResult")[0]);
                // The verification code is read from the cloud's output line for this
                // registration, taken after the mark.
                string code = Regex.Match(mCloud.WaitLine("verification code action=register phone=+86-" + phone, mark), @"code=(\d+)").Groups[1].Value;
                c.Api.vertifyVerficationCode("+86-" + phone, code);
                Assert.Equal(RestAPIResults.NoError, c.Obs.Wait("onRestVerifyVerficationCodeResult")[0]);
                c.Api.registerAccount("+86-" + phone, "Erin", "erin-pass-5", "", code);
                Assert.Equal(RestAPIResults.NoError, c.Obs.Wait("onRestRegisterResult")[0]);
                // An account registered with "+86-" logs in with the bare number.
                c.Login(phone, "erin-pass-5");
            }
            using (Phone alice = new Phone(mCloud, "13800000001", "alice-pass-1"))
            using (Phone carol = new Phone(mCloud, "13800000003", "carol-pass-3"))
            {
                // schedule 5000 in Bob's meeting 9100002 (password 8888) has Alice, not Carol
                alice.Api.getCallUrlInfo("9100002");
                // Slot 1 holds the URL info; slot 0 is the call info type.
                CallUrlInfoResponse info = (CallUrlInfoResponse)alice.Obs.Wait("onRestCallUrlInfo")[1];
                Assert.True(info.enablePwd);
                Assert.Equal(CallStateManaged.CALL_STATE_CONNECTED, dial(alice, info.callUrl).state);
                CallStateChangedInfoManaged refused = dial(carol, info.callUrl);
                // Carol is not in the schedule and dials without the password, so she is
                // disconnected with INVALID_PASSWORD.
                Assert.Equal(new object[] { CallStateManaged.CALL_STATE_DISCONNECTED, "INVALID_PASSWORD" }, new object[] { refused.state, refused.reason });
            }
        }
    }
}
