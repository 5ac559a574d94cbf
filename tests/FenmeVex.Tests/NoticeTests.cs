/*
 * Checks the notices that the cloud pushes to logged-in clients over the access socket: a meeting
 * reminder, a validated mail, a login from another device, and a registration vote started from
 * meeting control. Each test logs in, opens the socket through connect, sets off the server-side
 * event with send, a plain link fetch or a dial, and waits on the client's Obs for the matching
 * callback. Tests that open a socket shut it down at their end.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using VellaLix.Module.RestAPI;
using VellaLix.Module.WebSocket;
using VellaLix.Service.Types;
using WinXYSDK;
using Xunit;

namespace FenmeVex.Tests
{
    // The cloud's notices that reach the library over its push socket: reminder, validated mail, login elsewhere, a registration in a meeting.
    [Collection("cloud")]
    public class NoticeTests
    {
        private readonly Cloud mCloud;

        public NoticeTests(Cloud cloud)
        {
            mCloud = cloud;
        }

        /// <summary>
        /// Builds AccessMgr by name and asserts that the first connection callback reports
        /// connected; the caller owns the manager and must shut it down.
        /// </summary>
        private WebSocketBase connect(Client c)
        {
            WebSocketBase access = (WebSocketBase)Lib.New("Module.WebSocket.AccessMgr", c.Api, null, c.Db, c.Obs, WinDeviceType.PC_CLIENT);
            access.connect(c.Api.getPushServerUri());
            Assert.True(((WSConnectionStatus)c.Obs.Wait("onAccessServerConnChanged")[0]).IsConnected);
            return access;
        }

        // what the cloud's own web pages do, straight to the stand-in
        private string send(string path, string key, string method, string type, string body)
        {
            using (WebClient web = new WebClient())
            {
                web.Headers.Add("Content-Type", type);
                return web.UploadString("http://127.0.0.1:" + mCloud.Port + path + (path.Contains("?") ? "&" : "?") + "securityKey=" + key, method, body);
            }
        }

        [Fact]
        public void ScheduledMeetingReminder()
        {
            using (Client alice = new Client(mCloud))
            using (Client bob = new Client(mCloud))
            {
                alice.Login("13800000001", "alice-pass-1");
                string bobKey = bob.Login("13800000002", "bob-pass-2").securityKey;
                WebSocketBase access = connect(alice);

                // The start is two minutes ahead and the end thirty minutes after it; the
                // predicate waits only for a Reminder, not the creation notice.
                long start = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 120000;
                send("/api/rest/v1/scheduledevents", bobKey, "POST", "application/json",
                    "{\"title\":\"Soon\",\"conferenceNumber\":\"9100002\",\"startTime\":" + start + ",\"endTime\":" + (start + 1800000) + ",\"participants\":[{\"id\":\"10001\"}]}");
                object[] reminder = alice.Obs.Wait("onAccessServerScheduleEventNotify", r => (ScheduledEventType)r[1] == ScheduledEventType.Reminder);
                Assert.Equal(new object[] { "Soon", "9100002", start }, new object[] { ((ScheduledEvent)reminder[0]).title, ((ScheduledEvent)reminder[0]).conferenceNumber, ((ScheduledEvent)reminder[0]).startTime });
                access.shutdown();
            }
        }

        [Fact]
        public void BoundMailValidatedByItsLink()
        {
            using (Client carol = new Client(mCloud))
            {
                carol.Login("13800000003", "carol-pass-3");
                WebSocketBase access = connect(carol);
                int mark = mCloud.Mark();
                // Eight GUID characters make the address new on each run.
                carol.Api.bindEmail("carol" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com");
                Assert.Equal(RestAPIResults.NoError, carol.Obs.Wait("onRestBindEmailResult")[0]);
                // The verification link is read from the server's log; no validation notice must
                // arrive before it is opened.
                string link = Regex.Match(mCloud.WaitLine("email bound user=10003", mark), @"verification link (\S+)").Groups[1].Value;
                Assert.False(carol.Obs.Called("onAccessServerValidateMailSuccessed"));

                new WebClient().DownloadString(link);
                carol.Obs.Wait("onAccessServerValidateMailSuccessed");
                access.shutdown();
            }
        }

        [Fact]
        public void LoginFromAnotherDeviceClosesThePushSocket()
        {
            using (Client bob = new Client(mCloud))
            {
                bob.Login("13800000002", "bob-pass-2");
                WebSocketBase access = connect(bob);
                // A second login of Bob's account from another deviceSn, sent without a key,
                // closes his socket with E_LOGIN_FROM_OTHER_DEVICE.
                send("/api/rest/v3/en/login", "", "PUT", "application/json", "{\"account\":\"13800000002\",\"password\":\"bob-pass-2\",\"deviceSn\":\"OTHER-PC\"}");
                WSConnectionStatus closed = (WSConnectionStatus)bob.Obs.Wait("onAccessServerConnChanged", s => !((WSConnectionStatus)s[0]).IsConnected)[0];
                Assert.Equal(WSError.E_LOGIN_FROM_OTHER_DEVICE, closed.ErrorCode);
                access.shutdown();
            }
        }

        [Fact]
        public void RegistrationStartedFromMeetingControlAndSigned()
        {
            using (Client alice = new Client(mCloud))
            using (Phone carol = new Phone(mCloud, "13800000003", "carol-pass-3"))
            {
                string aliceKey = alice.Login("13800000001", "alice-pass-1").securityKey;
                // Carol, in no group or schedule of Alice's meeting, is its member by dialling into it
                carol.Dial("9100001@CONFERENCE");
                // Carol has joined once the call reaches CONNECTED; the vote notice is expected
                // only after that.
                carol.Obs.Wait("onCallStateUpdated", s => ((CallStateChangedInfoManaged)s[0]).state == CallStateManaged.CALL_STATE_CONNECTED);

                // Alice's key starts vote type 2 for 5 minutes, which reaches Carol as a signature
                // notice that is not a stop.
                send("/page/meetingcontrol/start?conferenceNo=9100001", aliceKey, "POST", "application/x-www-form-urlencoded", "voteType=2&minutes=5");
                ConfMgmtVoteSignature vote = (ConfMgmtVoteSignature)carol.Obs.Wait("onAccessServerVoteSignature")[0];
                Assert.Equal(new object[] { 2, "9100001@CONFERENCE", false }, new object[] { vote.voteType, vote.conferenceNo, vote.stop });

                SignVo vo = new SignVo();
                vo.questionnaireId = vote.questionnaireId;
                vo.deviceId = "10003";
                vo.deviceType = "5";
                // The same signature sent twice returns SUCCESS and then VOTE_REPEAT.
                carol.Api.GetSoftSign(vo);
                Assert.Equal("SUCCESS", ((SignResponse)carol.Obs.Wait("onRestGetSoftSign")[0]).status);
                carol.Api.GetSoftSign(vo);
                Assert.Equal("VOTE_REPEAT", ((SignResponse)carol.Obs.Wait("onRestGetSoftSign")[0]).status);
            }
        }
    }
}
