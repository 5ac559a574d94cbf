/*
 * Runs end-to-end xUnit checks of the library's login, local store, contact sync, meeting lookup,
 * registration, push socket, drawing, call, log upload and report paths against the Cloud fixture
 * of the "cloud" collection. Each test builds a Client or Phone, starts an action through its API
 * or engine, and reads the outcome by waiting on its Obs recorder for a named callback, then
 * indexing that callback's argument array. Server-side effects are checked by taking mCloud.Mark()
 * before an action and then calling WaitLine for a log line, so only lines written after that mark
 * can match. Internal managers are created and driven by type name through Lib.New and Lib.Call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using VellaLix.Module.DataCenter;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using VellaLix.Module.WebSocket;
using VellaLix.Service.Types;
using WinXYSDK;
using Xunit;

namespace FenmeVex.Tests
{
    // One test per job of the library, against the cloud stand-in and the engine stand-ins.
    [Collection("cloud")]
    public class JobTests
    {
        /// <summary>
        /// Accounts the test cloud accepts; the assertions expect ALICE to come back as user 10001
        /// ("10001@DESK") and BOB as 10002.
        /// </summary>
        private const string ALICE = "13800000001", ALICE_PWD = "alice-pass-1", BOB = "13800000002", BOB_PWD = "bob-pass-2";
        private readonly Cloud mCloud;

        /// <summary>
        /// xUnit passes in the collection's shared Cloud, so every test here talks to the same
        /// server and port.
        /// </summary>
        public JobTests(Cloud cloud)
        {
            mCloud = cloud;
        }

        [Fact]
        public void LoginAndLogoutWithServerConfigAndProvision()
        {
            using (Client c = new Client(mCloud))
            {
                // A wrong password comes first: the error code is the second argument of
                // onRestLoginResult, and the first argument is the response.
                c.Api.Login(ALICE, "wrong");
                Assert.Equal(RestAPIResults.E_403_2001_InvalidAccountPsw, c.Obs.Wait("onRestLoginResult")[1]);

                c.Api.Login(ALICE, ALICE_PWD);
                // The predicate skips over the failed result from the wrong-password attempt and
                // takes the first callback whose code is NoError.
                LoginResponse login = (LoginResponse)c.Obs.Wait("onRestLoginResult", r => (RestAPIResults)r[1] == RestAPIResults.NoError)[0];
                // The server config arrives after login and points the access server at the
                // fixture's own port.
                ServerConfigResponse config = (ServerConfigResponse)c.Obs.Wait("onRestServerConfigChanged")[0];
                Assert.Equal("ws://127.0.0.1:" + mCloud.Port, config.accessServer);
                Provision provision = c.Api.getProvision();
                Assert.Equal("10001", provision.id);
                Assert.Equal("10001@DESK", provision.uri);
                Assert.Equal(login.userDevice.id, provision.deviceId);
                Assert.Equal(login.securityKey, provision.securityKey);
                // The push URI is the access server plus the websocket path, the session's
                // securityKey and the device-type constant.
                Assert.Equal("ws://127.0.0.1:" + mCloud.Port + "/websocket/message?securityKey=" + login.securityKey + "&deviceType=" + GlobalDefs.DEVTYPE_TEXAS, c.Api.getPushServerUri().ToString());

                c.Api.Logout(ALICE);
                Assert.Equal(RestAPIResults.NoError, c.Obs.Wait("onRestLogoutResult")[0]);
                // The provision fetched before logout is now reset to "@DESK", so getProvision
                // hands out an object that logout changes.
                Assert.Equal("@DESK", provision.uri);
                Assert.DoesNotContain(login.securityKey, c.Api.getPushServerUri().ToString());
                // Once the key is cleared, a call that needs it fails with
                // E_401_InvalidConfPassword and also raises onRestResponseWith401Error; the
                // predicate skips any earlier successful list result.
                c.Api.getCloudMeetingList();
                Assert.Equal(RestAPIResults.E_401_InvalidConfPassword, c.Obs.Wait("onRestCloudMeetingListChanged", r => (RestAPIResults)r[1] != RestAPIResults.NoError)[1]);
                Assert.True(c.Obs.Called("onRestResponseWith401Error"));
            }
        }

        [Fact]
        public void AnonymousLogin()
        {
            using (Client c = new Client(mCloud))
            {
                c.Api.anonymousLogin("Guest");
                Assert.Equal(RestAPIResults.NoError, c.Obs.Wait("onRestLoginResult")[1]);
                // The name given to anonymousLogin becomes the provision's display name.
                Assert.Equal("Guest", c.Api.getProvision().displayName);

                // A share code resolves to a conference call URL, and the first argument marks the
                // lookup as ANONYMOUS.
                c.Api.anonymousCallInfo("share9100001");
                object[] info = c.Obs.Wait("onRestCallUrlInfo");
                Assert.Equal(CallInfoType.ANONYMOUS, info[0]);
                Assert.Equal("9100001@CONFERENCE", ((CallUrlInfoResponse)info[1]).callUrl);

                int mark = mCloud.Mark();
                c.Api.anonymousLogout();
                // The server logs the logout request with its status, which the assertion expects
                // to be 200.
                Assert.EndsWith("-> 200", mCloud.WaitLine("/logout", mark));
                // The provision reset lands after the request, so it is polled until the URI
                // returns to "@DESK".
                Lib.WaitUntil(() => c.Api.getProvision().uri == "@DESK", "anonymous logout");
            }
        }

        [Fact]
        public void LocalStoreKeepsUsersCallsContactsSettingsAddressAndProxy()
        {
            // Each table is written through one database instance, which is then shut down; a
            // fresh instance on the same directory must read everything back, which shows the data
            // persists on disk.
            string dir = Lib.TempDir();
            IDatabaseMgr db = Lib.NewDatabase(new Obs(), dir);
            DBLoginUserInfo user = new DBLoginUserInfo();
            user.userID = ALICE;
            user.date = 2;
            db.updateLoginUser(user);
            DBCallRecordInfo call = new DBCallRecordInfo();
            call.id = "r1";
            call.userID = ALICE;
            call.dialNumber = "9100001";
            db.updateCallRecordInfo(call);
            db.updateEntConInfo(new List<DBEnterpriseContactInfo> { new DBEnterpriseContactInfo("10002", "10002", "10002", "Bob", "10002@DESK", "user") });
            DBAppSettingsInfo settings = new DBAppSettingsInfo();
            settings.userId = ALICE;
            settings.audioInID = "mic-1";
            db.updateAppSettingsInfo(settings);
            db.updateServerAddress(mCloud.Address, false);
            db.updateProxyInfo("127.0.0.1:3128", false);
            // The first instance must shut down before the same directory is reopened.
            db.shutdown();

            Obs obs = new Obs();
            IDatabaseMgr again = Lib.NewDatabase(obs, dir);
            // List getters answer through Obs callbacks. Contacts, settings, address and proxy are
            // returned directly.
            again.getLoginUserList();
            Assert.Equal(ALICE, ((List<DBLoginUserInfo>)obs.Wait("onDBGetLoginUserListResult")[0]).Single().userID);
            again.getCallRecordInfoList(ALICE);
            Assert.Equal("9100001", ((List<DBCallRecordInfo>)obs.Wait("onDBGetCallRecordInfoListResult")[0]).Single().dialNumber);
            Assert.Equal("Bob", again.getEntConInfo("user").Single().name);
            Assert.Equal("mic-1", again.getAppSettingsInfo(ALICE).audioInID);
            Assert.Equal(mCloud.Port, again.getServerAddress().mHttpPort);
            Assert.Equal("127.0.0.1:3128", again.getProxyInfo());
            again.shutdown();
            // The directory is removed only after both instances have shut down.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void EnterpriseContactsSync()
        {
            using (Client c = new Client(mCloud))
            {
                c.Login(ALICE, ALICE_PWD);
                c.Api.getEnterpriseContacts();
                contactProfile full = ((EntContResponse)c.Obs.Wait("onRestEnterpriseContactsResult")[0]).enterprises.Single();
                // With no stored contact version the sync is full (syncType 0) and adds both
                // users.
                Assert.Equal(0, full.syncType);
                Assert.Equal(new[] { "Alice", "Bob" }, full.add.users.Select(u => u.name));

                // the program keeps the version it got (ContactPageViewModel), the next sync sends it
                EnterpriseContactVersion version = new EnterpriseContactVersion();
                version.userID = "10001";
                version.enterpriseId = full.id;
                version.vs = full.vs;
                // Storing the received vs makes the next request a delta: syncType 1 with no added
                // users, since nothing changed in between.
                c.Db.updateContactsVersion(version);
                c.Api.getEnterpriseContacts();
                contactProfile delta = ((EntContResponse)c.Obs.Wait("onRestEnterpriseContactsResult")[0]).enterprises.Single();
                Assert.Equal(1, delta.syncType);
                Assert.Empty(delta.add.users);
            }
        }

        [Fact]
        public void CallUrlLookupAndCloudMeetings()
        {
            using (Client c = new Client(mCloud))
            {
                c.Login(ALICE, ALICE_PWD);
                // Login alone triggers the cloud meeting list, where Alice owns the single room
                // 9100001.
                CloudMeetingRoom room = ((List<CloudMeetingRoom>)c.Obs.Wait("onRestCloudMeetingListChanged")[0]).Single();
                Assert.Equal("9100001", room.meetingNumber);

                c.Api.getCallUrlInfo("9100002");
                CallUrlInfoResponse info = (CallUrlInfoResponse)c.Obs.Wait("onRestCallUrlInfo")[1];
                Assert.Equal("9100002@CONFERENCE", info.callUrl);
                // Room 9100002 needs a password: 1234 is rejected with E_401_InvalidConfPassword
                // and 8888 is accepted.
                Assert.True(info.enablePwd);
                c.Api.validateCalleePassword("9100002", "1234");
                Assert.Equal(RestAPIResults.E_401_InvalidConfPassword, c.Obs.Wait("onRestValidatePasswordResult")[0]);
                c.Api.validateCalleePassword("9100002", "8888");
                Assert.Equal(RestAPIResults.NoError, c.Obs.Wait("onRestValidatePasswordResult")[0]);

                room.displayName = "Alice's renamed room";
                // The rename is checked by fetching the room config again, not by reading the
                // local object.
                c.Api.modifyCloudMeeting(room);
                c.Api.getCloudMeetingConfig("9100001");
                Assert.Equal("Alice's renamed room", ((CloudMeetingRoom)c.Obs.Wait("onRestCloudMeetingConfigResult")[0]).displayName);
            }
        }

        [Fact]
        public void RegisterVerificationCodeAndChangePassword()
        {
            using (Client c = new Client(mCloud))
            {
                // Random.Next excludes its upper bound, so this is always "139" plus eight digits,
                // eleven characters in all, and a new account on most runs.
                string phone = "139" + new Random().Next(10000000, 99999999);
                int mark = mCloud.Mark();
                c.Api.getVerficationCode(phone, true);
                Assert.Equal(RestAPIResults.NoError, c.Obs.Wait("onRestGetVerficationCodeResult")[0]);
                // The sent code is read from the server's log line written after the mark.
                string code = Regex.Match(mCloud.WaitLine("verification code action=register phone=" + phone, mark), @"code=(\d+)").Groups[1].Value;
                // The wrong code is chosen to differ from the real one: if the real code is
                // 000000, 111111 is sent instead.
                c.Api.vertifyVerficationCode(phone, code == "000000" ? "111111" : "000000");
                Assert.Equal(RestAPIResults.E_403_2034_VertifyCodeError, c.Obs.Wait("onRestVerifyVerficationCodeResult")[0]);
                c.Api.vertifyVerficationCode(phone, code);
                Assert.Equal(RestAPIResults.NoError, c.Obs.Wait("onRestVerifyVerficationCodeResult")[0]);

                // Registration reuses the code that was just verified.
                c.Api.registerAccount(phone, "Dave", "dave-pass-4", "", code);
                Assert.Equal(RestAPIResults.NoError, c.Obs.Wait("onRestRegisterResult")[0]);
                c.Login(phone, "dave-pass-4");
                c.Api.changePassword("dave-pass-4", "dave-pass-5", phone, "");
                // The first two arguments of the result are the new password and the result code.
                Assert.Equal(new object[] { "dave-pass-5", RestAPIResults.NoError }, c.Obs.Wait("onRestChangedPasswordResult").Take(2));
                // Logging in with the new password shows that the change took effect on the
                // server.
                c.Login(phone, "dave-pass-5");
            }
        }

        [Fact]
        public void PushNotificationsOverTheWebsocket()
        {
            using (Client alice = new Client(mCloud))
            using (Client bob = new Client(mCloud))
            {
                alice.Login(ALICE, ALICE_PWD);
                // Bob's securityKey is kept for the direct HTTP call that schedules the event.
                string bobKey = bob.Login(BOB, BOB_PWD).securityKey;
                // AccessMgr is built by name with null as its second argument.
                WebSocketBase access = (WebSocketBase)Lib.New("Module.WebSocket.AccessMgr", alice.Api, null, alice.Db, alice.Obs, WinDeviceType.PC_CLIENT);
                int mark = mCloud.Mark();
                access.connect(alice.Api.getPushServerUri());
                Assert.True(((WSConnectionStatus)alice.Obs.Wait("onAccessServerConnChanged")[0]).IsConnected);
                // The first register message that the server logs carries floor 0, the starting
                // value for a store with no notifications yet.
                mCloud.WaitLine("\"floor\":0", mark);

                // the program reconnects the push socket when the server config comes: the new register tells why the last one closed
                int again = mCloud.Mark();
                access.disconnect();
                access.connect(alice.Api.getPushServerUri());
                // The reconnect reports a disconnected status first and then a connected one, in
                // that order.
                Assert.False(((WSConnectionStatus)alice.Obs.Wait("onAccessServerConnChanged")[0]).IsConnected);
                Assert.True(((WSConnectionStatus)alice.Obs.Wait("onAccessServerConnChanged")[0]).IsConnected);
                Assert.Contains("\"lastDisconnectMessage\":\"normal stop websocket.\"", mCloud.WaitLine("lastDisconnectMessage", again));

                // Bob schedules a meeting with Alice (the cloud's web page does that, so straight to the stand-in)
                using (WebClient web = new WebClient())
                {
                    web.Headers.Add("Content-Type", "application/json");
                    // The event lists user 10001 as participant and is created with Bob's key.
                    web.UploadString("http://127.0.0.1:" + mCloud.Port + "/api/rest/v1/scheduledevents?securityKey=" + bobKey, "POST",
                        "{\"title\":\"Review\",\"startTime\":4102444800000,\"endTime\":4102448400000,\"participants\":[{\"id\":\"10001\"}]}");
                }
                // The predicate takes only the notice for this event, so other schedule notices
                // cannot be matched.
                object[] notify = alice.Obs.Wait("onAccessServerScheduleEventNotify", r => ((ScheduledEvent)r[0]).title == "Review");
                Assert.Equal("Review", ((ScheduledEvent)notify[0]).title);
                Assert.Equal(ScheduledEventType.Create, notify[1]);
                // The timestamp the server logs for this notification is later echoed by the
                // client as its new floor and stored in the database.
                string stamp = Regex.Match(mCloud.WaitLine("notification SCHEDULED_EVENT_CREATED for u:10001", mark), @"timestamp=(\d+)").Groups[1].Value;
                mCloud.WaitLine("\"floor\": " + stamp, mark);
                Assert.Equal(long.Parse(stamp), alice.Db.getNotificationFloor());

                // a key that has ended closes the socket for good
                alice.Api.Logout(ALICE);
                WSConnectionStatus closed = (WSConnectionStatus)alice.Obs.Wait("onAccessServerConnChanged")[0];
                // Logout ends the key on the server, which closes the socket with
                // E_INVALIDATE_SECURITY_KEY.
                Assert.Equal(WSError.E_INVALIDATE_SECURITY_KEY, closed.ErrorCode);
                access.shutdown();
            }
        }

        /// <summary>
        /// The kind string also sets the manager type, callback names and websocket path: for
        /// "Annotation" these are AnnotationMgr, onAnnotationOpened and /websocket/annotation.
        /// </summary>
        [Theory]
        [InlineData("Whiteboard")]
        [InlineData("Annotation")]
        public void DrawingSync(string kind)
        {
            using (Client alice = new Client(mCloud))
            using (Client bob = new Client(mCloud))
            {
                alice.Login(ALICE, ALICE_PWD);
                bob.Login(BOB, BOB_PWD);
                // A new session GUID gives each run its own drawing session on the server; both
                // clients join the same URL.
                string data = "{\"action\":\"start\",\"url\":\"ws://127.0.0.1:" + mCloud.Port + "/websocket/" + kind.ToLower() + "?session=" + Guid.NewGuid().ToString("N") + "\"}";
                // Alice opens her side as the starter (bySelf true), Bob as a joiner; each waits
                // for its own open callback before drawing.
                object mine = open(kind, alice, data, true);
                alice.Obs.Wait("on" + kind + "Opened");
                object theirs = open(kind, bob, data, false);
                bob.Obs.Wait("on" + kind + "Opened");

                Lib.Call(mine, "startDrawing", "#FF0000", 3, new List<Point> { new Point(0.1, 0.2), new Point(0.3, 0.4) });
                Lib.Call(mine, "continueDrawing", new List<Point> { new Point(0.5, 0.6) }, true);
                // Bob gets Alice's stroke as one line event; the first point checked is the first
                // point passed to startDrawing.
                DrawLineResponseData line = (DrawLineResponseData)bob.Obs.Wait("on" + kind + "LineDrawed")[0];
                string color;
                int width;
                Assert.True(line.IsColorAndWidthDefined(out color, out width));
                // The line is tagged with Alice's URI, and the colour and width come back as sent.
                Assert.Equal(new object[] { "10001@DESK", "#FF0000", 3, 0.1, 0.2 }, new object[] { line.id, color, width, line.p[0].x, line.p[0].y });

                // Bob's clear reaches Alice, so the check covers both directions of the session.
                Lib.Call(theirs, "clearAllLines");
                alice.Obs.Wait("on" + kind + "AllLinesCleared");
                ((WebSocketBase)mine).shutdown();
                ((WebSocketBase)theirs).shutdown();
            }
        }

        /// <summary>
        /// Creates the named drawing manager and feeds it a state change whose data holds the start
        /// action and URL; bySelf tells the manager which side started it. WhiteboardMgr takes one
        /// more constructor argument than AnnotationMgr.
        /// </summary>
        private static object open(string kind, Client c, string data, bool bySelf)
        {
            if (kind == "Whiteboard")
            {
                object board = Lib.New("Module.WebSocket.WhiteboardMgr", c.Api, c.Obs, WinDeviceType.PC_CLIENT, "");
                WhiteboardStateInfoManaged state = new WhiteboardStateInfoManaged();
                state.data = data;
                Lib.Call(board, "onWhiteboardStateChanged", state, bySelf);
                return board;
            }
            object annotation = Lib.New("Module.WebSocket.AnnotationMgr", c.Api, c.Obs, WinDeviceType.PC_CLIENT);
            AnnotationStateInfoManaged info = new AnnotationStateInfoManaged();
            info.data = data;
            Lib.Call(annotation, "onAnnotationStateChanged", info, bySelf);
            return annotation;
        }

        [Fact]
        public void CallBetweenClientsWithWhiteboard()
        {
            using (Phone alice = new Phone(mCloud, ALICE, ALICE_PWD))
            using (Phone bob = new Phone(mCloud, BOB, BOB_PWD))
            {
                // Alice dials Bob's number: the program looks it up and starts the call as GalvelioServiceImpl does
                alice.Api.getCallUrlInfo(BOB);
                // Dial takes the call URL from the lookup of Bob's number and returns Alice's call
                // index.
                int callIndex = alice.Dial(((CallUrlInfoResponse)alice.Obs.Wait("onRestCallUrlInfo")[1]).callUrl);

                IncomingCallInfoManaged invitation = bob.Answer();
                // Bob's invitation shows Alice's URI and name.
                Assert.Equal(new[] { "10001@DESK", "Alice" }, new[] { invitation.callInfo.remoteURI, invitation.callInfo.remoteName });
                // Each side reaches CONNECTED under its own call index.
                Assert.Equal(callIndex, callState(alice, CallStateManaged.CALL_STATE_CONNECTED).callIndex);
                Assert.Equal(invitation.callIndex, callState(bob, CallStateManaged.CALL_STATE_CONNECTED).callIndex);

                // a whiteboard that Alice starts opens on both, and her line reaches Bob
                alice.WhiteboardBySelf = true;
                alice.Engine.whiteboardStart(callIndex, "whiteboard");
                alice.Obs.Wait("onWhiteboardOpened");
                // The first two arguments of Bob's open callback are expected to be 1280 and 720.
                Assert.Equal(new object[] { 1280, 720 }, bob.Obs.Wait("onWhiteboardOpened").Take(2));
                Lib.Call(alice.Whiteboard, "startDrawing", "#0000FF", 2, new List<Point> { new Point(0.1, 0.2), new Point(0.3, 0.4) });
                Lib.Call(alice.Whiteboard, "continueDrawing", new List<Point> { new Point(0.5, 0.6) }, true);
                Assert.Equal("10001@DESK", ((DrawLineResponseData)bob.Obs.Wait("onWhiteboardLineDrawed")[0]).id);

                bob.Engine.endCall(invitation.callIndex, "reject call");
                // When Bob ends the call, Alice sees DISCONNECTED with reason STATUS_OK and Bob's
                // number as vcnumber.
                CallStateChangedInfoManaged ended = callState(alice, CallStateManaged.CALL_STATE_DISCONNECTED);
                Assert.Equal(new[] { "STATUS_OK", "10002" }, new[] { ended.reason, ended.vcnumber });
            }
        }

        [Fact]
        public void HandsUpInChairmanMode()
        {
            using (Client bob = new Client(mCloud))
            using (Phone alice = new Phone(mCloud, ALICE, ALICE_PWD))
            {
                // Alice joins Bob's meeting, which its data puts in chairman mode: she is muted and can't unmute herself
                string bobKey = bob.Login(BOB, BOB_PWD).securityKey;
                // The dial string carries meeting 9100002 and, after "**", its password 8888.
                alice.Dial("9100002**8888@CONFERENCE");
                string meetingId = callState(alice, CallStateManaged.CALL_STATE_CONNECTED).meetingId;
                ConfMgmtInfoManaged muted = (ConfMgmtInfoManaged)alice.Obs.Wait("onConfMgmtStateChanged")[0];
                // The first conference state shows chairman mode, self-unmute disabled and a mute
                // operation.
                Assert.Equal(new object[] { true, true, "mute" }, new object[] { muted.isChairmanMode, muted.muteIsDisabled, muted.operation });

                // she raises her hand, and Bob allows her to speak on the meeting-control page
                int mark = mCloud.Mark();
                // The hand raise is confirmed through the server log before Bob allows her, so the
                // allow cannot come first.
                alice.Api.handsUp(meetingId);
                mCloud.WaitLine("handup by 10001@DESK", mark);
                using (WebClient web = new WebClient())
                {
                    web.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                    // Bob's allow names Alice as member u:10001 and is sent with his key.
                    web.UploadString("http://127.0.0.1:" + mCloud.Port + "/page/meetingcontrol/chairman/allow?conferenceNo=9100002&securityKey=" + bobKey, "POST", "member=u:10001");
                }
                Assert.Equal("unmute", ((ConfMgmtInfoManaged)alice.Obs.Wait("onConfMgmtStateChanged")[0]).operation);
            }
        }

        private static CallStateChangedInfoManaged callState(Phone p, CallStateManaged state)
        {
            // Waits for the first state callback whose state matches the one asked for; other
            // state updates are passed over.
            return (CallStateChangedInfoManaged)p.Obs.Wait("onCallStateUpdated", s => ((CallStateChangedInfoManaged)s[0]).state == state)[0];
        }

        [Fact]
        public void LogUpload()
        {
            using (Client c = new Client(mCloud))
            {
                c.Login(ALICE, ALICE_PWD);
                // A log file is written first so the upload has something to send.
                Directory.CreateDirectory(c.Dir + "\\log\\");
                File.WriteAllText(Path.Combine(c.Dir + "\\log\\", "app.log"), "a log line");
                LogUploader logs = new LogUploader(c.Api, c.Obs, c.Dir, WinDeviceType.PC_CLIENT);
                logs.updateLogServer(c.Api.getLogServer());
                int mark = mCloud.Mark();
                logs.uploadLog("slow video");
                // The result arguments are log type, success flag and HTTP status.
                Assert.Equal(new object[] { LogType.LOG_TYPE_APP, true, 200 }, c.Obs.Wait("onLogUploadResult").Take(3));
                Assert.Contains("user=10001 dataType=log comments=WinPC_feedback_", mCloud.WaitLine("upload kind=log", mark));
                mark = mCloud.Mark();
                logs.uploadLog("audio & video");
                Assert.Equal(true, c.Obs.Wait("onLogUploadResult")[1]);
                Assert.EndsWith("_audio & video", mCloud.WaitLine("upload kind=log", mark));

                c.Api.Logout(ALICE);
                c.Obs.Wait("onRestLogoutResult");
                logs.uploadLog("after logout");
                // After logout the same uploader fails with 401.
                Assert.Equal(new object[] { LogType.LOG_TYPE_APP, false, 401 }, c.Obs.Wait("onLogUploadResult").Take(3));
                logs.shutdown();
            }
        }

        [Fact]
        public void VersionCheckConnectTestEventAndCdrReports()
        {
            using (Client c = new Client(mCloud))
            {
                c.Login(ALICE, ALICE_PWD);
                c.Api.getLatestVersion("desktop_pc");
                object[] version = c.Obs.Wait("onRestUpgradeEvent");
                Assert.Equal(RestAPIResults.NoError, version[1]);
                // The version check returns the fixture's latest version, 30200, with NoError.
                Assert.Equal(30200, ((VersionResponse)version[0]).latestVersion);

                int mark = mCloud.Mark();
                c.Api.connectTestRun();
                Assert.Equal(RestAPIResults.NoError, c.Obs.Wait("onRestReportConnectionTestResponse")[0]);
                // The connect test's upload to the server carries "result":"OK".
                Assert.Contains("\"result\":\"OK\"", mCloud.WaitLine("upload kind=connecttest", mark));

                EventReportInfoManaged report = new EventReportInfoManaged();
                report.reportInfo = "{\"collection\":\"callstats\"}";
                c.Api.sendEventReport(report);
                Assert.Contains("collection=callstats", mCloud.WaitLine("upload kind=eventReport", mark));
                mark = mCloud.Mark();
                // An empty CDR report also shows up on the server as an eventReport upload; the
                // new mark keeps the earlier event report from matching.
                c.Api.sendCDRReport(new CDREventInfoManaged());
                mCloud.WaitLine("upload kind=eventReport", mark);
            }
        }

        [Fact]
        public void ContentStoppedBySharerClosesAnnotationOnBothSides()
        {
            using (Phone alice = new Phone(mCloud, ALICE, ALICE_PWD))
            using (Phone bob = new Phone(mCloud, BOB, BOB_PWD))
            {
                alice.Api.getCallUrlInfo(BOB);
                int callIndex = alice.Dial(((CallUrlInfoResponse)alice.Obs.Wait("onRestCallUrlInfo")[1]).callUrl);
                bob.Answer();
                callState(alice, CallStateManaged.CALL_STATE_CONNECTED);
                bob.Obs.Wait("onVideoStreamChanged");   // Alice's video, once connected

                // Alice shares her screen and annotates it: her content joins Bob's layout, the annotation opens on both
                alice.Engine.dualStreamStart(callIndex, DualStreamModeManaged.DUAL_STREAM_MODE_BOTH, DualStreamTypeManaged.DUAL_STREAM_TYPE_SCREENCAPTURE);
                LayoutChangedInfoManaged shared = (LayoutChangedInfoManaged)bob.Obs.Wait("onVideoStreamChanged")[0];
                Assert.True(shared.hasContent && shared.showContent && shared.hasVideoContent);
                Assert.Equal("10001@DESK", shared.layoutInfos.Single(t => t.isContent).remoteID);
                // The flag is set before annotationStart so that Alice's side opens as the
                // starter.
                alice.AnnotationBySelf = true;
                alice.Engine.annotationStart(callIndex);
                alice.Obs.Wait("onAnnotationOpened");
                bob.Obs.Wait("onAnnotationOpened");

                // her stop ends the content and the annotation on it for both
                alice.Engine.dualStreamStop(callIndex, DualStreamModeManaged.DUAL_STREAM_MODE_BOTH, DualStreamTypeManaged.DUAL_STREAM_TYPE_SCREENCAPTURE);
                // Stopping the content closes the annotation on both sides and removes content
                // from Bob's layout.
                alice.Obs.Wait("onAnnotationClosed");
                bob.Obs.Wait("onAnnotationClosed");
                LayoutChangedInfoManaged stopped = (LayoutChangedInfoManaged)bob.Obs.Wait("onVideoStreamChanged")[0];
                Assert.False(stopped.hasContent || stopped.layoutInfos.Any(t => t.isContent));
            }
        }
    }
}
