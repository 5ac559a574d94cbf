/*
 * A test double for the service observer interface that records every callback as its member name
 * plus up to four arguments, so tests can block until the library reports something. Each
 * interface method goes through Hit to Record, which appends under a lock on the shared list and
 * wakes all waiters. Wait sleeps on that same monitor until a matching entry appears, then removes
 * and returns it, or throws once its deadline passes. Called checks the record without removing
 * anything. The access server's signalling callback is also forwarded to the CallMsgReceived
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using VellaLix.Module.DataCenter;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using VellaLix.Module.WebSocket;
using VellaLix.Service;
using VellaLix.Service.Types;

namespace FenmeVex.Tests
{
    // The UI side as the library sees it: records every callback (name and arguments) so a test can wait for one.
    public class Obs : IGalvelioServiceObserver
    {
        /// <summary>
        /// Calls in arrival order; the list is also the lock and monitor object. An entry stays
        /// until a Wait takes it, so three calls of one name satisfy three successive Waits, oldest
        /// first.
        /// </summary>
        private readonly List<KeyValuePair<string, object[]>> mHits = new List<KeyValuePair<string, object[]>>();

        // where AppUIState hands the access server's signalling messages on (the engine's notifyCallMsgReceived)
        public Action<string, bool> CallMsgReceived;

        /// <summary>
        /// The compiler fills name with the calling member's name, so every callback records under
        /// its own method name. The stored array always has four slots, with unused ones null:
        /// onRestLogoutResult(r) records [r, null, null, null]. This is why tests index [0] or [1]
        /// and can use Take(3). Callers must not pass name themselves.
        /// </summary>
        private void Hit(object a = null, object b = null, object c = null, object d = null, [CallerMemberName] string name = null)
        {
            Record(name, new[] { a, b, c, d });
        }

        /// <summary>
        /// Public so code outside the interface can add entries under any name. The args array is
        /// stored as given.
        /// </summary>
        public void Record(string name, object[] args)
        {
            lock (mHits)
            {
                mHits.Add(new KeyValuePair<string, object[]>(name, args));
                // PulseAll rather than Pulse, because several threads may be waiting for different
                // names and each must recheck; a single Pulse could wake one waiting for another
                // name and leave the right one asleep.
                Monitor.PulseAll(mHits);
            }
        }

        // takes the first recorded call of that name (and matching the test) out of the record; fails after the timeout
        public object[] Wait(string name, Func<object[], bool> test = null, int seconds = 10)
        {
            // The deadline is fixed once, so wakeups for unrelated names do not extend the
            // timeout. For example, seconds = 10 means ten seconds from this call, however many
            // pulses arrive.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            lock (mHits)
            {
                while (true)
                {
                    // Takes the earliest entry with this name whose arguments pass test. The test
                    // runs while the lock is held, so it must not block or call back into this
                    // object.
                    int i = mHits.FindIndex(h => h.Key == name && (test == null || test(h.Value)));
                    if (i >= 0)
                    {
                        object[] args = mHits[i].Value;
                        // Removing the entry means a repeated Wait for the same name needs a new
                        // call, and Called afterwards sees only what is left.
                        mHits.RemoveAt(i);
                        return args;
                    }
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                    {
                        // The message lists only names still in the record; entries already taken
                        // by earlier Waits do not appear.
                        throw new TimeoutException(name + " not called; called: " + string.Join(",", mHits.Select(h => h.Key)));
                    }
                    // Monitor.Wait releases the lock so Record can add entries, and takes it back
                    // before the loop searches again. It returns on a pulse or when the remaining
                    // time runs out, and the loop then decides between match and timeout.
                    Monitor.Wait(mHits, left);
                }
            }
        }

        /// <summary>
        /// A snapshot at the moment of the call: it neither waits nor removes, so it is false for a
        /// callback that has not arrived yet.
        /// </summary>
        public bool Called(string name)
        {
            lock (mHits)
            {
                return mHits.Any(h => h.Key == name);
            }
        }

        /// <summary>
        /// Each callback records its arguments in declared order; value types such as
        /// RestAPIResults are boxed into the object slots.
        /// </summary>
        public void onRestGetMeetingNum(object resp, RestAPIResults result) { Hit(resp, result); }
        public void onRestGetDefaultSite(object resp, RestAPIResults result) { Hit(resp, result); }
        public void onRestLoginResult(object resp, RestAPIResults result) { Hit(resp, result); }
        public void onRestLogoutResult(RestAPIResults result) { Hit(result); }
        public void onRestLicenseActiveResult(object resp, RestAPIResults result) { Hit(resp, result); }
        public void onRestCallUrlInfo(CallInfoType type, CallUrlInfoResponse urlInfo, RestAPIResults result) { Hit(type, urlInfo, result); }
        public void onRestGalvelioNumberChanged(string number, RestAPIResults result) { Hit(number, result); }
        public void onRestUserDeviceListChanged(List<UserDevice> devices, RestAPIResults result) { Hit(devices, result); }
        public void onRestCloudMeetingListChanged(List<CloudMeetingRoom> rooms, RestAPIResults result) { Hit(rooms, result); }
        public void onRestCloudMeetingConfigResult(CloudMeetingRoom config, RestAPIResults result) { Hit(config, result); }
        public void onRestHtml5UrlChanged(Html5Urls h5Urls) { Hit(h5Urls); }
        public void onRestServerConfigChanged(ServerConfigResponse serverConfig) { Hit(serverConfig); }
        public void onRestGetRouteOptions(RouteOptionsResponse routeOptions) { Hit(routeOptions); }
        public void onRestSetRouteSelectedOption(string _sitePathId) { Hit(_sitePathId); }
        public void onRestGetNetTestServer(NetToolServerResponse netTestServerResp) { Hit(netTestServerResp); }
        public void onRestUpgradeEvent(VersionResponse version, RestAPIResults result) { Hit(version, result); }
        /// <summary>
        /// Uses all four slots, the most any callback here has.
        /// </summary>
        public void onRestUserProfileChanged(UserProfile userProfile, bool isEnterprise, UserDevice userDevice, string secureKey) { Hit(userProfile, isEnterprise, userDevice, secureKey); }
        public void onRestValidatePasswordResult(RestAPIResults result) { Hit(result); }
        public void onRestEnterpriseContactsResult(EntContResponse enterpriseContacts, RestAPIResults result) { Hit(enterpriseContacts, result); }
        public void onRestRecordAuthResult(RecordAuthor recordAuthor, RestAPIResults result) { Hit(recordAuthor, result); }
        public void onRestChargeStorageResult(ChargeStorage chargeStorage, RestAPIResults result) { Hit(chargeStorage, result); }
        public void onRestCustomizedFeaturesResponse(CustomedFeatures features, RestAPIResults result) { Hit(features, result); }
        public void onRestFeatureProvisionResponse(FeatureProvision provision, RestAPIResults result) { Hit(provision, result); }
        public void onRestPortExpireResponse(PortExpire expire, RestAPIResults result) { Hit(expire, result); }
        public void onRestLocalTimeError(RestAPIResults result) { Hit(result); }
        public void onRestChangedPasswordResult(string newPass, RestAPIResults result) { Hit(newPass, result); }
        public void onRestVerifyVerficationCodeResult(RestAPIResults result) { Hit(result); }
        public void onRestGetVerficationCodeResult(RestAPIResults result) { Hit(result); }
        public void onRestRegisterResult(RestAPIResults result) { Hit(result); }
        public void onRestBindEmailResult(RestAPIResults result) { Hit(result); }
        public void onRestCheckRegisterFormatResult(RestAPIResults result) { Hit(result); }
        public void onRestSDKUserResponse(SDKUserResponse resp, RestAPIResults err) { Hit(resp, err); }
        public void onRestSDKConferenceResponse(SDKConferenceResponse resp, RestAPIResults err) { Hit(resp, err); }
        public void onRestDeviceConfigResponse(DeviceConfigs configs) { Hit(configs); }
        public void onRestCustomConfigResponse(CustomConfigs customCfg) { Hit(customCfg); }
        public void onRestUICustomConfigResponsse(UICustomizationConfigs uiCfg) { Hit(uiCfg); }
        public void onRestReportConnectionTestResponse(RestAPIResults result) { Hit(result); }
        public void onRestShareConferenceInfo(ShareConferenceInfoResponse result) { Hit(result); }
        public void onRestAiUserInfo(AiUserInfoResponse aiUserInfo, RestAPIResults result) { Hit(aiUserInfo, result); }
        public void onRestGetSoftSign(SignResponse rlt, RestAPIResults result) { Hit(rlt, result); }
        public void onRestScheduledEventsResponse(ScheduledEvent[] scheduledEvent, RestAPIResults result) { Hit(scheduledEvent, result); }
        /// <summary>
        /// Records four nulls; only the name matters to a waiter.
        /// </summary>
        public void onRestResponseWith401Error() { Hit(); }
        public void onRestVoteShortUrlResponse(VoteShortUrlResponse resp, RestAPIResults result) { Hit(resp, result); }
        public void onRestMeetingUserUrlInfo(CallUrlInfoResponse callUrlData, RestAPIResults result) { Hit(callUrlData, result); }
        public void onRestMidarelAnswerUrlResponse(MidarelAnswerUrlResponse resp, RestAPIResults result) { Hit(resp, result); }
        public void onRestGalvelioRoomResetResponse(RestAPIResults result) { Hit(result); }
        public void onDBGetLoginUserListResult(List<DBLoginUserInfo> userList) { Hit(userList); }
        public void onDBGetLoginUserResult(DBLoginUserInfo userInfo) { Hit(userInfo); }
        public void onDBGetCallRecordInfoListResult(List<DBCallRecordInfo> callRecordList) { Hit(callRecordList); }
        public void onDBScheduleInfoListResult(List<DBScheduleInfo> scheduleInfoList) { Hit(scheduleInfoList); }
        public void onLogUploadResult(LogType type, bool result, int errorCode) { Hit(type, result, errorCode); }
        public void onLogUploadProgress(LogType type, int progress) { Hit(type, progress); }
        /// <summary>
        /// Records first, then invokes the delegate on the thread that delivered the callback. A
        /// waiter may therefore return before the delegate has run. When no delegate is set, only
        /// the record is made.
        /// </summary>
        public void onAccessServerCallMsgReceived(string signalingMsg, bool isSurv) { Hit(signalingMsg, isSurv); CallMsgReceived?.Invoke(signalingMsg, isSurv); }
        public void onAccessServerUserDeviceChanged(DeviceUpdateOp type, UserDevice device) { Hit(type, device); }
        public void onAccessServerConnChanged(WSConnectionStatus status) { Hit(status); }
        public void onAccessServerScheduleMeetingNotify(ScheduleMeetingContent smContent, ScheduledMeetingMsgType type) { Hit(smContent, type); }
        public void onAccessServerScheduleEventNotify(ScheduledEvent smContent, ScheduledEventType type) { Hit(smContent, type); }
        public void onAccessServerDeviceConfigChangedNotify(DeviceConfigs configs) { Hit(configs); }
        public void onAccessServerFeatureProvisionChangedNotify(FeatureProvision provision) { Hit(provision); }
        public void onAccessServerCustomedFeaturesChangedNotify(CustomedFeatures features) { Hit(features); }
        public void onAccessServerInviteCallNotify(CallUrlInfoResponse callInfo) { Hit(callInfo); }
        public void onAccessServerRebootNotify() { Hit(); }
        public void onAccessServerRecoveryNotify() { Hit(); }
        public void onAccessServerUpgradeNotify() { Hit(); }
        public void onAccessServerRecordControlNotify(bool isStart) { Hit(isStart); }
        public void onAccessServerContentControlNotify(bool isStart) { Hit(isStart); }
        public void onAccessServerCaptionNotify(CaptionNotify caption) { Hit(caption); }
        public void onAccessServerInDRCNotify(InDRCNotify inDRC) { Hit(inDRC); }
        public void onAccessServerDeltaTimeNotify(long deltaTime) { Hit(deltaTime); }
        public void onAccessServerVoteSignature(ConfMgmtVoteSignature votesig) { Hit(votesig); }
        public void onAccessServerVoteSignatureUser(ConfMgmtVoteSignatureUser user) { Hit(user); }
        public void onAccessServerAnswerPublish(ConfMgmtAnswerPublish result) { Hit(result); }
        public void onAccessServerHandDownNotify() { Hit(); }
        public void onAccessServerValidateMailSuccessed() { Hit(); }
        public void onAccessServerExpDateInfoUpdate(string expDate, int effectiveDays) { Hit(expDate, effectiveDays); }
        public void onAccessServerUIStateNotify(string uiStateInfo) { Hit(uiStateInfo); }
        public void onAccessServerPortExpireNotify() { Hit(); }
        public void onAccessServerInspection(bool start, string inspectionid) { Hit(start, inspectionid); }
        public void onAccessServerHangUp() { Hit(); }
        public void onWhiteboardServerConnChanged(WSConnectionStatus status) { Hit(status); }
        public void onWhiteboardOpened(int width, int height) { Hit(width, height); }
        public void onWhiteboardClosed() { Hit(); }
        public void onWhiteboardLineDrawed(DrawLineResponseData data) { Hit(data); }
        public void onWhiteboardAllLinesCleared() { Hit(); }
        public void onAnnotationServerConnChanged(WSConnectionStatus status) { Hit(status); }
        public void onAnnotationOpened(int width, int height) { Hit(width, height); }
        public void onAnnotationClosed() { Hit(); }
        public void onAnnotationLineDrawed(DrawLineResponseData data) { Hit(data); }
        /// <summary>
        /// Annotation callbacks record the same argument shapes as the whiteboard ones above, under
        /// their own names.
        /// </summary>
        public void onAnnotationAllLinesCleared() { Hit(); }
    }
}
