/*
 * Takes notifications pushed by the server and turns each one into a callback on
 * IAccessMgrCallbacks, a RestAPI request, a log upload or a stored timestamp.
 * handleRealNotificaton parses a NotificationList, walks its events in order, tracks the newest
 * event timestamp, and writes that back to IDatabaseMgr as the notification floor. During the
 * loop, device-list and cloud-meeting refreshes are only flagged as bits. Each list is then
 * fetched at most once after the loop. handleBusinessNotification reads a single envelope,
 * dispatches on its integer subType, and usually parses the nested content.requestContent string
 * into a specific payload type. The remaining classes are the JSON shapes these methods parse
 * into, plus the string constants that event types are matched against.
 */
using log4net;
using Newtonsoft.Json;
using VellaLix.Module.Log;
using VellaLix.Module.DataCenter;
using VellaLix.Module.WebSocket;
using VellaLix.Service;
using VellaLix.Utils.Common;
using System;
using System.Collections.Generic;

namespace VellaLix.Module.RestAPI
{
    /// <summary>
    /// Holds only the four collaborators given to the constructor and keeps no state of its own
    /// between calls, so the running notification floor is read from and written to mDbMgr on every
    /// batch.
    /// </summary>
    class NotificationMgr
    {
        /// <summary>
        /// Bit flags ORed into refreshCmd while a batch is processed. They are distinct powers of
        /// two, so both can be set together and tested independently after the loop.
        /// </summary>
        private const UInt32 REFRESH_DEVICE_LIST = 1;
        private const UInt32 REFRESH_CLOUD_MEETING_LIST = 2;

        /// <summary>
        /// Values matched against NonPersistentNotification.subType in handleBusinessNotification's
        /// if/else chain; the first equal value wins, so each must stay unique.
        /// </summary>
        private const int SUB_TYPE_UPLOAD_LOG = 2;
        private const int SUB_TYPE_REBOOT = 4;
        private const int SUB_TYPE_RECOVERY_MODE = 8;
        private const int SUB_TYPE_FEATURE_SYNC = 16;
        private const int SUB_TYPE_UI_UPDATE_STATE = 18;
        private const int SUB_TYPE_UPGRADE = 20;
        private const int SUB_TYPE_CALL_INVITE = 22;
        private const int SUB_TYPE_SCHEDULE_MEETING = 26;
        private const int SUB_TYPE_AUTO_RECORD_START = 28;
        private const int SUB_TYPE_AUTO_RECORD_STOP = 30;
        private const int SUB_TYPE_AUTO_DEVICE_LOCK = 32;
        private const int SUB_TYPE_AUTO_DEVICE_UNLOCK = 34;
        private const int SUB_TYPE_CAPTION = 35;
        private const int SUB_TYPE_HAND_DOWN = 36;
        private const int SUB_TYPE_INDRC = 38;
        private const int SUB_TYPE_HANGUP = 39;
        private const int SUB_TYPE_PASSWORD_EXPIRED = 150;

        /// <summary>
        /// Used both for follow-up server requests (device list, meeting list, server config,
        /// number) and for the logged-in user's profile in handleFriendUpdated.
        /// </summary>
        private RestAPI mRestAPI;
        /// <summary>
        /// Receives almost every dispatched notification; this class only parses and routes, and
        /// the callback side decides what to do with the payload.
        /// </summary>
        private IAccessMgrCallbacks mCallbacks;
        private LogUploader mLogMgr;
        /// <summary>
        /// Source and sink of the notification floor, the largest event timestamp seen so far.
        /// </summary>
        private IDatabaseMgr mDbMgr;
        private static readonly ILog log = LogManager.GetLogger(typeof(NotificationMgr).Name);
        /// <summary>
        /// Stores the references as given; every method later dereferences them without a null
        /// check, so all four must be non-null before any notification arrives.
        /// </summary>
        public NotificationMgr(RestAPI restAPI, IAccessMgrCallbacks callbacks, LogUploader logMgr, IDatabaseMgr dbMgr)
        {
            mRestAPI = restAPI;
            mCallbacks = callbacks;
            mLogMgr = logMgr;
            mDbMgr = dbMgr;
        }

        /// <summary>
        /// 处理实时消息回调
        /// </summary>
        public void handleRealNotificaton(string msg)
        {
            // A null message returns before logging or parsing, leaving the stored floor
            // unchanged.
            if (msg == null)
                return ;
            log.Info("handleRealNotificaton::" + msg);
            // The whole batch runs inside this try. An exception that no inner handler catches
            // ends the loop early, so the floor update and the refresh calls below do not run for
            // that batch.
            try
            {
                NotificationList list = (NotificationList)JsonUtil.toObject(msg, typeof(NotificationList));
                if (list == null)
                {
                    return ;
                }
                // Null and empty event lists are treated alike: return with no floor write and no
                // refresh.
                if (list.events == null)
                {
                    return ;
                }
                else if (list.events.Count == 0)
                {
                    return ;
                }


                // Collects REFRESH_* bits across the batch. Example: DEVICE_ADDED then
                // YOU_ENTER_A_CIRCLE leaves 1, giving one getDeviceList call. Adding an
                // UPDATE_CLOUD_CONFERENCE event makes 3, so both lists are fetched once each.
                UInt32 refreshCmd = 0;
                // Starting from the stored floor means the value written back never decreases.
                // With a floor of 1000 and events at 900 and 1200, 1200 is stored. With only a 900
                // event, 1000 is written again.
                long curNotifLatestTimestamp = mDbMgr.getNotificationFloor();
                for (int i = 0; i < list.events.Count; i++)
                {
                    NotificationInfo eventInfo = list.events[i];
                    NotificationContent contentObject = null;
                    // UPDATE_CLOUD_CONFERENCE skips the generic parse because its branch only sets
                    // a flag. For every other type, a parse failure is logged and contentObject
                    // stays null; the branches that read it check for null first.
                    if (!(eventInfo.type == NotificationDefs.Type.UPDATE_CLOUD_CONFERENCE))
                    {
                        try
                        {
                            contentObject = (NotificationContent)JsonUtil.toObject(eventInfo.content, typeof(NotificationContent));
                        }
                        catch (Exception e)
                        {
                            log.Error("handleRealNotificaton error: " + e);
                        }
                    }
                    // The running maximum is updated before dispatch, so an event counts toward
                    // the floor even when its own branch later finds no usable content or
                    // continues to the next event.
                    if (eventInfo.timestamp > curNotifLatestTimestamp)
                    {
                        curNotifLatestTimestamp = eventInfo.timestamp;
                    }
                    // Removal sends only the device id; handleUserDeviceChanged leaves avatar and
                    // name unset for DEVICE_REMOVED.
                    if (eventInfo.type == NotificationDefs.Type.DEVICE_REMOVED)
                    {
                        if (contentObject != null)
                            handleUserDeviceChanged(DeviceUpdateOp.DEVICE_REMOVED, contentObject.galvelioId, "", "");
                    }
                    else if (eventInfo.type == NotificationDefs.Type.DEVICE_ADDED)
                    {
                        // Added devices are not reported one by one; the flag defers to a single
                        // getDeviceList call after the loop.
                        refreshCmd |= REFRESH_DEVICE_LIST;
                    }

                    else if (eventInfo.type == NotificationDefs.Type.DEVICE_UIDISPLAY_CHANGED)
                    {
                        // The raw content string is forwarded unparsed, so the callback receives
                        // the JSON text itself.
                        mCallbacks.onAccessServerUIStateNotify(eventInfo.content);
                    }
                    else if (eventInfo.type == NotificationDefs.Type.GALVELIO_CHANGED)
                    {
                        // Only the display name is carried over; the avatar argument is empty and
                        // is not applied for DEVICE_MODIFY_NAME.
                        if (contentObject != null)
                            handleUserDeviceChanged(DeviceUpdateOp.DEVICE_MODIFY_NAME, contentObject.galvelioId, "", contentObject.galvelioName);
                    }
                    else if (eventInfo.type == NotificationDefs.Type.GALVELIO_AVATAR_CHANGED)
                    {
                        if (contentObject != null)
                            handleUserDeviceChanged(DeviceUpdateOp.DEVICE_MODIFY_AVTAR, contentObject.galvelioId, contentObject.avatar, "");
                    }

                    else if (eventInfo.type == NotificationDefs.Type.FRIEND_UPDATED)
                    {
                        // A parsed content is required; handleFriendUpdated then applies it only
                        // if it concerns the logged-in user.
                        if (contentObject != null)
                            handleFriendUpdated(contentObject);
                    }
                    else if (eventInfo.type == NotificationDefs.Type.UPDATE_CLOUD_CONFERENCE)
                    {
                        refreshCmd |= REFRESH_CLOUD_MEETING_LIST;
                    }
                    else if (eventInfo.type == NotificationDefs.Type.YOU_ENTER_A_CIRCLE)
                    {
                        // Entering a circle, leaving one and a circle change all set the same bit.
                        // Any mix of them in one batch therefore yields one device-list fetch.
                        refreshCmd |= REFRESH_DEVICE_LIST;
                    }
                    else if (eventInfo.type == NotificationDefs.Type.YOU_EXIT_A_CIRCLE)
                    {
                        refreshCmd |= REFRESH_DEVICE_LIST;
                    }
                    else if (eventInfo.type == NotificationDefs.Type.GALVELIO_CIRCLE_CHANGE)
                    {
                        refreshCmd |= REFRESH_DEVICE_LIST;
                    }
                    else if (eventInfo.type == NotificationDefs.Type.SCHEDULED_MEETING_CREATED
                      || eventInfo.type == NotificationDefs.Type.SCHEDULED_MEETING_UPDATED
                      || eventInfo.type == NotificationDefs.Type.SCHEDULED_MEETING_DELETED)
                    {
                        // The pre-built object is replaced by the parse result. If parsing throws,
                        // the empty instance remains and is still delivered. If the parse returns
                        // null, the callback is skipped.
                        ScheduleMeetingContent scheduleMeetingContent = new ScheduleMeetingContent();
                        try
                        {
                            scheduleMeetingContent = (ScheduleMeetingContent)JsonUtil.toObject(eventInfo.content, typeof(ScheduleMeetingContent));
                        }
                        catch (Exception e)
                        {
                            log.Error("handleRealNotificaton ScheduleMeetingContent JsonUtil.toObject error: " + e);
                        }

                        // Maps event type to message type: CREATED stays Create, UPDATED becomes
                        // Update, DELETED becomes Cancel.
                        ScheduledMeetingMsgType scheduledMeetingMsgType = ScheduledMeetingMsgType.Create;
                        if (eventInfo.type == NotificationDefs.Type.SCHEDULED_MEETING_UPDATED)
                            scheduledMeetingMsgType = ScheduledMeetingMsgType.Update;
                        else if (eventInfo.type == NotificationDefs.Type.SCHEDULED_MEETING_DELETED)
                            scheduledMeetingMsgType = ScheduledMeetingMsgType.Cancel;
                        if (scheduleMeetingContent != null)
                        {
                            mCallbacks.onAccessServerScheduleMeetingNotify(scheduleMeetingContent, scheduledMeetingMsgType);
                        }
                    }
                    else if (eventInfo.type == NotificationDefs.Type.SCHEDULED_EVENT_CREATED
                            || eventInfo.type == NotificationDefs.Type.SCHEDULED_EVENT_UPDATED
                            || eventInfo.type == NotificationDefs.Type.SCHEDULED_EVENT_DELETED)
                    {
                        // Same pattern as the meeting branch, using ScheduledEvent and
                        // ScheduledEventType: an empty instance survives a thrown parse, and a
                        // null result suppresses the callback.
                        ScheduledEvent scheduledEvent = new ScheduledEvent();
                        try
                        {
                            scheduledEvent = (ScheduledEvent)JsonUtil.toObject(eventInfo.content, typeof(ScheduledEvent));
                        }
                        catch (Exception e)
                        {
                            log.Error("handleRealNotificaton ScheduleMeetingContent JsonUtil.toObject error: " + e);
                        }
                        ScheduledEventType scheduledMeetingMsgType = ScheduledEventType.Create;
                        if (eventInfo.type == NotificationDefs.Type.SCHEDULED_EVENT_UPDATED)
                            scheduledMeetingMsgType = ScheduledEventType.Update;
                        else if (eventInfo.type == NotificationDefs.Type.SCHEDULED_EVENT_DELETED)
                            scheduledMeetingMsgType = ScheduledEventType.Cancel;
                        if (scheduledEvent != null)
                        {
                            // A missing periodDetail is replaced with an empty string, so the
                            // callback never sees null in that field from this path.
                            if (scheduledEvent.periodDetail == null)
                            {
                                scheduledEvent.periodDetail = string.Empty;
                            }
                            mCallbacks.onAccessServerScheduleEventNotify(scheduledEvent, scheduledMeetingMsgType);
                        }
                    }
                    else if (eventInfo.type == NotificationDefs.Type.LICENSE_EXPDATE_UPDATE)
                    {
                        // Starts as null, unlike the schedule branches, so only a successful
                        // non-null parse reaches the callback with the expiry text and day count.
                        ExpireDateNotify expInfo = null;
                        try
                        {
                            expInfo = (ExpireDateNotify)JsonUtil.toObject(eventInfo.content, typeof(ExpireDateNotify));
                        }
                        catch (Exception e)
                        {
                            log.Error("LICENSE_EXPDATE_UPDATE JsonUtil error: " + e);
                            return;
                        }
                        if (expInfo != null)
                        {
                            mCallbacks.onAccessServerExpDateInfoUpdate(expInfo.expTime, expInfo.effectiveDays);
                        }
                    }
                    else if (eventInfo.type == NotificationDefs.Type.DEVICE_CONFIG_CHANGED)
                    {
                        // Delivered only when both the wrapper and its config member are present.
                        DeviceConfigs deviceConfigs = (DeviceConfigs)JsonUtil.toObject(eventInfo.content, typeof(DeviceConfigs));
                        if (deviceConfigs != null && deviceConfigs.config != null)
                            mCallbacks.onAccessServerDeviceConfigChangedNotify(deviceConfigs);
                    }
                    else if (eventInfo.type == NotificationDefs.Type.GALVELIO_CIRCLE_REFRESH)
                    {
                        // Answered by a RestAPI request rather than a callback.
                        mRestAPI.getGalvelioNumber();
                    }
                    else if (eventInfo.type == NotificationDefs.Type.VALIDATE_ENVNT_MAIL_SUCCESS)
                    {
                        mCallbacks.onAccessServerValidateMailSuccessed();
                    }
                    else if (eventInfo.type == NotificationDefs.Type.VOTE_SIGNATURE_START)
                    {
                        // On a parse failure, continue moves straight to the next event; this
                        // event's timestamp has already been counted.
                        ConfMgmtVoteSignature confMgmtVoteSignature = new ConfMgmtVoteSignature();
                        try
                        {
                            confMgmtVoteSignature = (ConfMgmtVoteSignature)JsonUtil.toObject(eventInfo.content, typeof(ConfMgmtVoteSignature));
                        }
                        catch (Exception e)
                        {
                            log.Error("VOTE_SIGNATURE_START, JsonUtil error: " + e.ToString());
                            continue;
                        }
                        if (confMgmtVoteSignature != null)
                        {
                            mCallbacks.onAccessServerVoteSignature(confMgmtVoteSignature);
                        }
                    }
                    else if (eventInfo.type == NotificationDefs.Type.VOTE_SIGNATURE_STOP)
                    {
                        ConfMgmtVoteSignature confMgmtVoteSignature = new ConfMgmtVoteSignature();
                        try
                        {
                            confMgmtVoteSignature = (ConfMgmtVoteSignature)JsonUtil.toObject(eventInfo.content, typeof(ConfMgmtVoteSignature));
                            // stop is marked JsonIgnore, so the payload can never set it. Setting
                            // it here is what lets the shared onAccessServerVoteSignature callback
                            // tell a stop apart from a start.
                            confMgmtVoteSignature.stop = true;
                        }
                        catch (Exception e)
                        {
                            log.Error("VOTE_SIGNATURE_STOP, JsonUtil error: " + e.ToString());
                            continue;
                        }
                        if (confMgmtVoteSignature != null)
                        {
                            mCallbacks.onAccessServerVoteSignature(confMgmtVoteSignature);
                        }
                    }
                    else if (eventInfo.type == NotificationDefs.Type.VOTE_SIGNATURE_SACN_USER)
                    {
                        // Same parse-then-continue handling as the vote branches, but delivered
                        // through the separate user callback.
                        ConfMgmtVoteSignatureUser confMgmtVoteSignatureUser = new ConfMgmtVoteSignatureUser();
                        try
                        {
                            confMgmtVoteSignatureUser = (ConfMgmtVoteSignatureUser)JsonUtil.toObject(eventInfo.content, typeof(ConfMgmtVoteSignatureUser));
                        }
                        catch (Exception e)
                        {
                            log.Error("VOTE_SIGNATURE_SACN_USER, JsonUtil error: " + e.ToString());
                            continue;
                        }
                        if (confMgmtVoteSignatureUser != null)
                        {
                            mCallbacks.onAccessServerVoteSignatureUser(confMgmtVoteSignatureUser);
                        }
                    }
                    else if (eventInfo.type == NotificationDefs.Type.VOTE_ANSWER_PUBLISH)
                    {
                        // Same parse-then-continue handling, delivered to
                        // onAccessServerAnswerPublish.
                        ConfMgmtAnswerPublish confMgmtAnswerPublish = new ConfMgmtAnswerPublish();
                        try
                        {
                            confMgmtAnswerPublish = (ConfMgmtAnswerPublish)JsonUtil.toObject(eventInfo.content, typeof(ConfMgmtAnswerPublish));
                        }
                        catch (Exception e)
                        {
                            log.Error("VOTE_ANSWER_PUBLISH, JsonUtil error: " + e.ToString());
                            continue;
                        }
                        if (confMgmtAnswerPublish != null)
                        {
                            mCallbacks.onAccessServerAnswerPublish(confMgmtAnswerPublish);
                        }
                    }
                    else if (eventInfo.type == NotificationDefs.Type.INSPECTION_START || eventInfo.type == NotificationDefs.Type.INSPECTION_STOP)
                    {
                        // Start and stop share this branch. The boolean argument is true only for
                        // INSPECTION_START, and a payload without an inspectionId is dropped.
                        try
                        {
                            InspectionId inspectionId = (InspectionId)JsonUtil.toObject(eventInfo.content, typeof(InspectionId));

                            if (inspectionId != null && inspectionId.inspectionId != null)
                            {
                                mCallbacks.onAccessServerInspection(eventInfo.type == NotificationDefs.Type.INSPECTION_START, inspectionId.inspectionId);
                            }
                        }
                        catch (Exception e)
                        {
                            log.Error("InspectionId, e: " + e.ToString());
                        }
                    }
                    else if (eventInfo.type == NotificationDefs.Type.CHANGE_GALVELIO_CONFIG)
                    {
                        try
                        {
                            // Uses the same FeatureProvision callback as the SUB_TYPE_FEATURE_SYNC
                            // business notification; here the payload is the event content.
                            FeatureProvision fp = (FeatureProvision)JsonUtil.toObject(eventInfo.content, typeof(FeatureProvision));
                            if (fp != null)
                                mCallbacks.onAccessServerFeatureProvisionChangedNotify(fp);

                        }
                        catch (Exception e)
                        {
                            log.Error("CHANGE_GALVELIO_CONFIG, e: " + e.ToString());
                        }
                    }
                    else if (eventInfo.type == NotificationDefs.Type.GALVELIO_SERVICE_CHANGE)
                    {
                        try
                        {
                            CustomedFeatures cf = (CustomedFeatures)JsonUtil.toObject(eventInfo.content, typeof(CustomedFeatures));
                            if (cf != null)
                                mCallbacks.onAccessServerCustomedFeaturesChangedNotify(cf);

                        }
                        catch (Exception e)
                        {
                            log.Error("GALVELIO_SERVICE_CHANGE, e: " + e.ToString());
                        }
                    }

                    else if (eventInfo.type == NotificationDefs.Type.LEAVE_ENTERPRISE)
                    {
                        // Leaving the enterprise triggers a fresh server-config request and no
                        // callback.
                        mRestAPI.getServerConfig();
                    }
                    else if (eventInfo.type == NotificationDefs.Type.BILL_DEVICE_ACCESS_CHANGE)
                    {
                        mCallbacks.onAccessServerPortExpireNotify();
                    }
                }
                // Written once per batch, after every event has been seen, even when no event
                // raised the value.
                mDbMgr.updateNotificationFloor(curNotifLatestTimestamp);
                // Refreshes run after the floor is stored. Each bit is tested on its own, so with
                // refreshCmd of 3 both calls are made, device list first.
                if ((refreshCmd & REFRESH_DEVICE_LIST) == REFRESH_DEVICE_LIST)
                {
                    mRestAPI.getDeviceList();
                }
                if ((refreshCmd & REFRESH_CLOUD_MEETING_LIST) == REFRESH_CLOUD_MEETING_LIST)
                {
                    mRestAPI.getCloudMeetingList();
                }
            }
            catch (Exception e)
            {
                log.Error("handleRealNotificaton error: " + e);
            }

        }

        /// <summary>
        /// Builds a UserDevice carrying only the id plus the single field that changed; other
        /// members keep their defaults. An op outside the three handled cases returns without a
        /// callback.
        /// </summary>
        private void handleUserDeviceChanged(DeviceUpdateOp type, long galvelioId, String avatar, String name)
        {
            UserDevice userDevice = new UserDevice();
            userDevice.id = galvelioId;
            switch (type)
            {
                case DeviceUpdateOp.DEVICE_REMOVED:
                    break;
                case DeviceUpdateOp.DEVICE_MODIFY_AVTAR:
                    userDevice.avatar = avatar;
                    break;
                case DeviceUpdateOp.DEVICE_MODIFY_NAME:
                    userDevice.displayName = name;
                    break;
                default:
                    return;
            }
            mCallbacks.onAccessServerUserDeviceChanged(type, userDevice);
        }

        /// <summary>
        /// Applies a friend update only when friendid equals the logged-in user's id, copying
        /// displayName (not the lowercase displayname) and profilepicture into the profile and
        /// writing it back to loginData. Updates about other users are ignored here.
        /// </summary>
        private void handleFriendUpdated(NotificationContent contentObject)
        {
            long id = long.Parse(contentObject.friendid);
            UserProfile userProfile = mRestAPI.loginData.userProfile;
            if (userProfile.id == id)
            {
                userProfile.displayName = contentObject.displayName;
                userProfile.profilePicture = contentObject.profilepicture;
                mRestAPI.loginData.userProfile = userProfile;
            }
        }

        // The Application.Current call is kept in its own method, so that the business messages that don't touch WPF are handled where it can't be loaded (Mono).
        private static void setInDRC(int gain)
        {
            // BeginInvoke queues the call onto the UI dispatcher and returns without waiting, so
            // the gain is applied asynchronously on that thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => GalvelioServiceFactory.getGalvelioService().setAudioInDRCParam(gain)));
        }

        /// <summary>
        /// Parses the whole message once to read subType, then dispatches. Most branches parse
        /// content.requestContent, a JSON string nested inside the envelope. Parsing outside the
        /// inner try blocks is not caught in this method, so such exceptions reach the caller.
        /// </summary>
        public void handleBusinessNotification(string notif)
        {
            log.Info("NoPersistentNotification::" + notif);
            NonPersistentNotification NoPersistentNotification = (NonPersistentNotification)JsonUtil.toObject(notif, typeof(NonPersistentNotification));
            // Upload requests re-parse the full message as UploadLogNotificationContent to reach
            // content.requestId. The upload itself starts with a fixed message and true.
            if (NoPersistentNotification.subType == SUB_TYPE_UPLOAD_LOG)
            {
                UploadLogNotificationContent uploadLogNotificationContent = (UploadLogNotificationContent)JsonUtil.toObject(notif, typeof(UploadLogNotificationContent));
                string requestId = uploadLogNotificationContent.content.requestId;
                String customerMsg = "Triggered by administrator";
                mLogMgr.uploadLog(customerMsg, true);
            }
            else if (NoPersistentNotification.subType == SUB_TYPE_SCHEDULE_MEETING)
            {
                // A reminder payload is parsed twice from the same requestContent, once as a
                // meeting and once as an event, and both callbacks fire with Reminder. A failure
                // in the first parse returns before the event is attempted.
                ScheduleMeetingContent scheduleMeetingContent = new ScheduleMeetingContent();
                try
                {
                    scheduleMeetingContent = (ScheduleMeetingContent)JsonUtil.toObject(NoPersistentNotification.content.requestContent, typeof(ScheduleMeetingContent));
                }
                catch (Exception e)
                {
                    log.Error("ScheduleMeetingContent JsonUtil error: " + e);
                    return;
                }
                if (scheduleMeetingContent != null)
                {
                    mCallbacks.onAccessServerScheduleMeetingNotify(scheduleMeetingContent, ScheduledMeetingMsgType.Reminder);
                }

                ScheduledEvent scheduledEvent = new ScheduledEvent();
                try
                {
                    scheduledEvent = (ScheduledEvent)JsonUtil.toObject(NoPersistentNotification.content.requestContent, typeof(ScheduledEvent));
                }
                catch (Exception e)
                {
                    log.Error("ScheduledEvent JsonUtil error: " + e);
                    return;
                }
                if (scheduledEvent != null)
                {
                    mCallbacks.onAccessServerScheduleEventNotify(scheduledEvent, ScheduledEventType.Reminder);
                }
            }
            else if (NoPersistentNotification.subType == SUB_TYPE_CALL_INVITE)
            {
                // An invite is delivered only when requestContent parses to a non-null
                // CallUrlInfoResponse; a thrown parse ends the method.
                CallUrlInfoResponse CallUrlInfoResponse = new CallUrlInfoResponse();
                try
                {
                    CallUrlInfoResponse = (CallUrlInfoResponse)JsonUtil.toObject(NoPersistentNotification.content.requestContent, typeof(CallUrlInfoResponse));
                }
                catch (Exception e)
                {
                    log.Error("Invite call JsonUtil error: " + e);
                    return;
                }
                if (CallUrlInfoResponse != null)
                {
                    mCallbacks.onAccessServerInviteCallNotify(CallUrlInfoResponse);
                }
            }
            else if (NoPersistentNotification.subType == SUB_TYPE_REBOOT)
            {
                // Reboot, upgrade, recovery, hand-down and hang-up carry no payload; only the
                // subType matters.
                mCallbacks.onAccessServerRebootNotify();
            }
            else if (NoPersistentNotification.subType == SUB_TYPE_UPGRADE)
            {
                mCallbacks.onAccessServerUpgradeNotify();
            }
            else if (NoPersistentNotification.subType == SUB_TYPE_AUTO_RECORD_START)
            {
                // Start and stop share one callback, told apart by the boolean: true for start,
                // false for stop. Lock and unlock below follow the same scheme.
                mCallbacks.onAccessServerRecordControlNotify(true);
            }
            else if (NoPersistentNotification.subType == SUB_TYPE_AUTO_RECORD_STOP)
            {
                mCallbacks.onAccessServerRecordControlNotify(false);
            }
            else if (NoPersistentNotification.subType == SUB_TYPE_AUTO_DEVICE_LOCK)
            {
                mCallbacks.onAccessServerContentControlNotify(true);
            }
            else if (NoPersistentNotification.subType == SUB_TYPE_AUTO_DEVICE_UNLOCK)
            {
                mCallbacks.onAccessServerContentControlNotify(false);
            }
            else if (NoPersistentNotification.subType == SUB_TYPE_UI_UPDATE_STATE)
            {
                // Passes the entire notification text, whereas the real-notification path passes
                // only an event's content.
                mCallbacks.onAccessServerUIStateNotify(notif);
            }

            else if (NoPersistentNotification.subType == SUB_TYPE_CAPTION)
            {
                // Same parse pattern: a thrown parse returns without a callback, and a null result
                // is skipped.
                CaptionNotify captionNotify = new CaptionNotify();
                try
                {
                    captionNotify = (CaptionNotify)JsonUtil.toObject(NoPersistentNotification.content.requestContent, typeof(CaptionNotify));
                }
                catch (Exception e)
                {
                    log.Error("Caption Notify  JsonUtil error: " + e);
                    return;
                }
                if (captionNotify != null)
                {
                    mCallbacks.onAccessServerCaptionNotify(captionNotify);
                }
            }
            else if (NoPersistentNotification.subType == SUB_TYPE_INDRC)
            {
                // requestContent is parsed as a bare integer. A gain of 0 is never applied, and a
                // failed parse returns, so only a non-zero parsed value such as 6 reaches
                // setInDRC.
                int gain = 0;
                try
                {
                    gain = (int)JsonUtil.toObject(NoPersistentNotification.content.requestContent, typeof(int));
                }
                catch (Exception e)
                {
                    log.Error("InDRC Notify  JsonUtil error: " + e);
                    return;
                }
                if (gain != 0)
                {
                    log.Info("In DRC Notify: gain: " + gain);
                    setInDRC(gain);
                }
            }
            else if (NoPersistentNotification.subType == SUB_TYPE_RECOVERY_MODE)
            {
                mCallbacks.onAccessServerRecoveryNotify();
            }
            else if (NoPersistentNotification.subType == SUB_TYPE_HAND_DOWN)
            {
                mCallbacks.onAccessServerHandDownNotify();
            }
            else if (NoPersistentNotification.subType == SUB_TYPE_PASSWORD_EXPIRED)
            {
                // The expiry delta is forwarded as the raw Int64 from the payload, with no unit
                // conversion here.
                PasswordExpiredDeltaTime delta = new PasswordExpiredDeltaTime();
                try
                {
                    delta = (PasswordExpiredDeltaTime)JsonUtil.toObject(NoPersistentNotification.content.requestContent, typeof(PasswordExpiredDeltaTime));
                }
                catch (Exception e)
                {
                    log.Error("delta time Notify  JsonUtil error: " + e.ToString());
                    return;
                }
                if (delta != null)
                {
                    mCallbacks.onAccessServerDeltaTimeNotify(delta.deltaTime);
                }
            }
            else if (NoPersistentNotification.subType == SUB_TYPE_FEATURE_SYNC)
            {
                // Exceptions are caught and logged inside the branch, so a bad payload only skips
                // the callback.
                try
                {
                    FeatureProvision fp = (FeatureProvision)JsonUtil.toObject(NoPersistentNotification.content.requestContent, typeof(FeatureProvision));
                    if (fp != null)
                        mCallbacks.onAccessServerFeatureProvisionChangedNotify(fp);

                }
                catch (Exception e)
                {
                    log.Error("CHANGE_GALVELIO_CONFIG, e: " + e.ToString());
                }
            }
            else if (NoPersistentNotification.subType == SUB_TYPE_HANGUP)
            {
                mCallbacks.onAccessServerHangUp();
            }
        }
    }


    /// <summary>
    /// String constants shared by the notification code: event type values, request-id prefixes and
    /// JSON field names.
    /// </summary>
    public class NotificationDefs
    {
        /// <summary>
        /// Values compared with == against NotificationInfo.type. A type not listed in
        /// handleRealNotificaton's chain falls through every branch and is ignored apart from its
        /// timestamp.
        /// </summary>
        public sealed class Type
        {
            //type
            public const string FRIEND_REQ = "FRIEND_REQ";
            public const string FRIEND_NEW = "FRIEND_NEW";
            public const string FRIEND_REQ_FINISHED = "FRIEND_REQ_FINISHED";
            public const string MEMBER_REQ_FINISHED = "MEMBER_REQ_FINISHED";
            public const string FRIEND_REMOVED = "FRIEND_REMOVED";
            public const string FRIEND_UPDATED = "FRIEND_UPDATED";
            public const string DEVICE_ADDED = "DEVICE_ADDED";
            public const string DEVICE_REMOVED = "DEVICE_REMOVED";
            public const string DEVICE_PRESENCE = "DEVICE_PRESENCE";
            public const string VOD_NEW = "VOD_NEW";
            public const string VOD_STORAGE_SPACE = "VOD_STORAGE_SPACE";
            public const string METADATA_READY = "METADATA_READY";
            public const string MP4_FILE_READY = "MP4_FILE_READY";
            public const string GALVELIO_CIRCLE_CHANGE = "GALVELIO_CIRCLE_CHANGE";
            public const string YOU_EXIT_A_CIRCLE = "YOU_EXIT_A_CIRCLE";
            public const string YOU_ENTER_A_CIRCLE = "YOU_ENTER_A_CIRCLE";
            public const string GALVELIO_CHANGED = "GALVELIO_CHANGED";
            public const string VOD_METADATA_REMOVED = "VOD_METADATA_REMOVED";
            public const string GALVELIO_REQ = "GALVELIO_REQ";
            public const string AUTHORITY_RULES_CHANGE = "AUTHORITY_RULES_CHANGE";
            public const string GALVELIO_REQ_FINISHED = "GALVELIO_REQ_FINISHED";
            public const string ADD_RECORD_TO_ALBUM = "ADD_RECORD_TO_ALBUM";
            public const string ADD_FAVORITE_VOD = "ADD_FAVORITE_VOD";
            public const string REMOVE_FAVORITE_VOD = "REMOVE_FAVORITE_VOD";
            public const string DELETE_RECORD_FROM_ALBUM = "DELETE_RECORD_FROM_ALBUM";
            public const string CHANGE_GALVELIO_CONFIG = "CHANGE_GALVELIO_CONFIG";
            public const string USER_CONFIG_CHANGE = "USER_CONFIG_CHANGE";
            public const string GALVELIO_NETTOOL_ADVICE = "GALVELIO_NETTOOL_ADVICE";
            public const string GALVELIO_AVATAR_CHANGED = "GALVELIO_AVATAR_CHANGED";
            public const string UPDATE_CLOUD_CONFERENCE = "UPDATE_CLOUD_CONFERENCE";
            public const string SCHEDULED_MEETING_CREATED = "SCHEDULED_MEETING_CREATED";
            public const string SCHEDULED_MEETING_UPDATED = "SCHEDULED_MEETING_UPDATED";
            public const string SCHEDULED_MEETING_DELETED = "SCHEDULED_MEETING_DELETED";
            public const string SCHEDULED_EVENT_CREATED = "SCHEDULED_EVENT_CREATED";
            public const string SCHEDULED_EVENT_UPDATED = "SCHEDULED_EVENT_UPDATED";
            public const string SCHEDULED_EVENT_DELETED = "SCHEDULED_EVENT_DELETED";
            public const string DEVICE_CONFIG_CHANGED = "DEVICE_CONFIG_CHANGED";
            public const string GALVELIO_CIRCLE_REFRESH = "GALVELIO_CIRCLE_REFRESH";
            public const string VALIDATE_ENVNT_MAIL_SUCCESS = "VALIDATE_ENVNT_MAIL_SUCCESS";
            /// <summary>
            /// This constant's value differs from its name, so matching must go through the
            /// constant and never the name text.
            /// </summary>
            public const string LICENSE_EXPDATE_UPDATE = "SOFT_ENDPOINT_TIME";
            public const string DEVICE_UIDISPLAY_CHANGED = "DEVICE_UIDISPLAY_CHANGED";
            public const string GALVELIO_SERVICE_CHANGE = "GALVELIO_SERVICE_CHANGE";
            public const string VOTE_SIGNATURE_STOP = "VOTE_SIGNATURE_STOP";
            public const string VOTE_SIGNATURE_START = "VOTE_SIGNATURE_START";
            public const string VOTE_SIGNATURE_SACN_USER = "VOTE_SIGNATURE_SACN_USER";
            public const string BILL_DEVICE_ACCESS_CHANGE = "BILL_DEVICE_ACCESS_CHANGE";
            public const string VOTE_ANSWER_PUBLISH = "VOTE_ANSWER_PUBLISH";
            public const string LEAVE_ENTERPRISE = "LEAVE_ENTERPRISE";
            public const string INSPECTION_START = "INSPECTION_START";
            public const string INSPECTION_STOP = "INSPECTION_STOP";
        }

        //friend request prefix
        public const string PREFIX_FRIEND_REQ = "f_";
        /// <summary>
        /// Short prefixes kept alongside the friend-request prefix above.
        /// </summary>
        public const string PREFIX_GALVELIO_REQ = "n_";
        public const string PREFIX_FRIEND_INVITE = "i_";
        public const string PREFIX_MEMBER_REQ = "m_";

        //field
        public const string ID_FIELD = "id";
        /// <summary>
        /// JSON key names as plain strings, for code that addresses notification fields by name.
        /// </summary>
        public const string READ_STATUS_FIELD = "readStatus";
        public const string TYPE_FIELD = "type";
        public const string TIMESTAMP_FIELD = "timestamp";
        public const string ACTION_TEXT_FIELD = "actionText";
        public const string DISPLAY_ACTION_BUTTON_FIELD = "displayActionButton";
        public const string NEED_SYS_NOTIFY_FIELD = "needSysNotify";
        public const string CONTENT_FIELD = "content";
        public const string PICTURE_FIELD = "picture";
        public const string REQUESTERUSERID_FIELD = "requesterUserId";
        public const string REQUESTEE_GALVELIO_DEVICE_ID_FIELD = "requesteeGalvelioDeviceId";
    }
    /// <summary>
    /// Element type of NotificationContent.addedNemos and removedNemos, and the device form paired
    /// with authority rules.
    /// </summary>
    public class GalvelioCircleAuthDevice
    {
        public Int64 id;
        public String displayName;
        public IList<CommunityRules> authorityRules;
        public String adminDisplayName;
        public String galvelioNumber;
        public String avatar;
    }
    /// <summary>
    /// One flat shape covering fields from many event types; any given event fills only some of
    /// them. displayname and displayName are separate members that differ only in case.
    /// </summary>
    public class NotificationContent
    {
        public string msgId;
        public string type;
        public Int64 id;
        public string friend;
        public string friendname;
        public string friendphone;
        public string friendpicture;
        public string requester;
        public string requestername;
        public string requesterpicture;
        public string requesterphone;
        public string message;
        public string owner;
        public string friendid;
        public string displayname;
        public string profilepicture;
        public long deviceId;
        public string presence;
        public Int64 time;
        public string galvelioName;
        public Int64 galvelioId;
        public Int64 circleid;
        public Int64 fileId;
        public List<GalvelioCircleAuthDevice> addedNemos;
        public List<GalvelioCircleAuthDevice> removedNemos;
        public string requesttype;
        public Int64 requesterid;
        public Int64 targetnemo;
        public string sourceCircleName;
        public string sourceGalvelioNumber;
        public string targetCircleName;
        public Int64 circleofnemo;
        public string memberType;
        public Int64 memberId;
        public List<CommunityRules> authorityRules;
        public Int64 timestamp;
        public string channel;
        /// <summary>
        /// The @ only escapes the C# keyword; the member's name, and so its JSON key, is operator.
        /// </summary>
        public Int64 @operator;
        public string recordid;
        public long count;
        public string url;
        public string thumbnail;
        public string displayName;
        public string decryptAlgorithm;
        public string decryptKey;
        public Int64 requestTimestamp;
        public string flowControl;
        public int adviceType;
        public string adviceId;
        public Int64 createTime;
        public string avatar;
    }

    /// <summary>
    /// Attendee entry inside ScheduleMeetingContent.participants.
    /// </summary>
    public class Participant
    {
        public string id;
        public string name;
        public string email;
        public int type;
    }
    /// <summary>
    /// Parsed both from real-notification event content (create, update, delete) and from business
    /// reminders, then passed to the same meeting callback.
    /// </summary>
    public class ScheduleMeetingContent
    {
        public string id;
        public Int64 startTime;
        public Int64 endTime;
        public string title;
        public string address;
        public string details;
        public Int64 owner;
        public string ownerName;
        public string ownerAvatar;
        public int autoInvite;
        public String conferenceNumber;
        public Int64 createTime;
        public int week;
        public String password;
        public List<Participant> participants;
    }

    /// <summary>
    /// Attendee entry for ScheduledEvent, which adds deviceType to the meeting participant shape.
    /// </summary>
    public class EventParticipant
    {
        public string id;
        public string name;
        public string email;
        public int type;
        public int deviceType;
    }

    /// <summary>
    /// Optional extra data on a ScheduledEvent; it may be null when the payload omits extras.
    /// </summary>
    public class ScheduledEventExtra
    {
        public string viewUrl;
        public string liveId;
        public string logoUrl;
    }

    /// <summary>
    /// Parsed from the same kinds of payload as ScheduleMeetingContent. On the real-notification
    /// path, periodDetail is normalized to an empty string before delivery.
    /// </summary>
    public class ScheduledEvent
    {
        public string id;
        public Int64 startTime;
        public Int64 endTime;
        public string title;
        public string address;
        public string details;
        public Int64 owner;
        public string ownerName;
        public string ownerAvatar;
        public String conferenceNumber;
        public int week;
        public String password;
        public int type;
        public ScheduledEventExtra extras;
        public int meetingType;
        public string periodDetail;
        public int periodIndex;
        public List<EventParticipant> participants;
    }

    /// <summary>
    /// Caption payload parsed from requestContent and forwarded whole to
    /// onAccessServerCaptionNotify.
    /// </summary>
    public class CaptionNotify
    {
        public string action;
        public string content;
        public string location;
        public int scroll;
    }

    public class InDRCNotify
    {
        public int gain;
    }

    /// <summary>
    /// expTime stays text and is handed to the callback together with effectiveDays, without any
    /// date parsing.
    /// </summary>
    public class ExpireDateNotify
    {
        public string expTime;
        public int effectiveDays;
    }

    /// <summary>
    /// Delta carried by the password-expiry business notification.
    /// </summary>
    public class PasswordExpiredDeltaTime
    {
        public Int64 deltaTime;
    }

    /// <summary>
    /// Shared payload for vote start and stop. Fields marked JsonIgnore are never read from or
    /// written to JSON and are for local use only.
    /// </summary>
    public class ConfMgmtVoteSignature
    {
        public string questionnaireId;
        public string conferenceNo;
        public string conferenceName;
        public String meetingId;
        public Int64 duration;
        public bool endAuto;
        public bool supportFace;
        public int voteType;
        public string url;
        public string webViewUrl;
        [JsonIgnore]
        public DateTime storeTime; //本地元数据构造时间,非云端
        /// <summary>
        /// Like storeTime, this is not filled by deserialization and keeps its default until local
        /// code sets it.
        /// </summary>
        [JsonIgnore]
        public Int64 storeDuration;  //本地元数据构造时长,非云端
        public string sourceId;
        public int sourceType;
        public string sourceName;
        public string shortUrl;
        public Int64 endUtcTime;
        /// <summary>
        /// Defaults to false, so a start event delivers false and only the stop branch sets true.
        /// </summary>
        [JsonIgnore]
        public bool stop = false;
    };

    /// <summary>
    /// Mixes an auto-property with public fields; Newtonsoft binds both kinds by name.
    /// </summary>
    public class ConfMgmtVoteSignatureUser
    {
        public string deviceName { get; set; }
        public string questionnaireId;
        public string conferenceNo;
        public string meetingId;
        public String deviceId;
        public string deviceLogo;
        public string deviceNumber;
    };

    /// <summary>
    /// Payload of VOTE_ANSWER_PUBLISH events.
    /// </summary>
    public class ConfMgmtAnswerPublish
    {
        public string questionnaireId;
        public string conferenceNo;
        public string conferenceName;
        public String meetingId;
        public int voteType;
        public string webViewUrl;
    };

    /// <summary>
    /// Wrapper whose single string must be non-null for an inspection callback to fire.
    /// </summary>
    public class InspectionId
    {
        public string inspectionId;
    }

    /// <summary>
    /// Invite payload parsed from requestContent. The NUMBER_TYPE_* constants are the values that
    /// numberType is expected to hold.
    /// </summary>
    public class CallUrlInfoResponse
    {
        public const String NUMBER_TYPE_CONFERENCE = "CONFERENCE";
        public const String NUMBER_TYPE_VIRTUALNEMO = "VIRTUALNEMO";
        public const String NUMBER_TYPE_GALVELIO = "GALVELIO";
        public const String NUMBER_TYPE_APP = "APP";
        public const String NUMBER_TYPE_BRUCE = "BRUCE";
        public const String NUMBER_TYPE_PSTN = "PSTN";
        public const String NUMBER_TYPE_TVBOX = "TVBOX";
        public const String NUMBER_TYPE_H323 = "H323";
        public const String NUMBER_TYPE_UNKNOWN = "UNKNOWN";

        /**
         * 设备类型
         */
        public String deviceType { get; set; }

        /**
         * 呼叫URL
         */
        public String callUrl { get; set; }

        /**
         * 呼叫ID
         */
        public String callId { get; set; }

        /**
         * 显示名称
         */
        public String displayName { get; set; }

        /**
         * 号码类型
         */
        public String numberType { get; set; }

        /**
         * 是否会议在带密码
         */
        public Boolean enablePwd { get; set; }

        /**
         * 失败原因
         */
        public int pwdResult { get; set; }

        /// <summary>
        /// Numeric device id, printed unquoted by ToString, unlike the string members.
        /// </summary>
        public Int64 deviceId { get; set; }

        public String dialNumber { get; set; }

        public String callNumber { get; set; }

        //设备显示号码
        public String number { get; set; }

        //终端别名列表
        public String[] alias { get; set; }

        //头像id
        public String avatar { get; set; }

        /// <summary>
        /// Builds a one-line log summary. alias is joined with commas, and a null alias prints as
        /// empty. callId, deviceType, pwdResult and number are not included.
        /// </summary>
        public override String ToString()
        {
            return ("CallUrlInfo{"
                + "avatar='" + avatar + '\''
                + ", callUrl='" + callUrl + '\''
                + ", displayName='" + displayName + '\''
                + ", numberType='" + numberType + '\''
                + ", enablePwd='" + enablePwd.ToString() + '\''
                + ", deviceId=" + deviceId
                + ", dialNumber='" + dialNumber + '\''
                + ", callNumber='" + callNumber + '\''
                + ", alias='" + (alias == null ? "" : String.Join(",", alias))
                + '}');
        }

    }

    /// <summary>
    /// Mixes a public field with auto-properties, all of which Newtonsoft binds by name.
    /// supportHold is an int while the other flags are strings.
    /// </summary>
    public class Config
    {
        public string smartMutePerson;
        public string transcription { get; set; }
        public int supportHold { get; set; }
        public string showRecordTip { get; set; }
        public string hrRecord { get; set; }
        public string onlyMainImage { get; set; }
        public string addDeviceName { get; set; }
        public string allowCallScope { get; set; }
        public string subtitle { get; set; }

    }

    /// <summary>
    /// Boolean display switches, each bound by property name.
    /// </summary>
    public class ConfigDisplays
    {
        public bool defaultDisplay { get; set; }
        public bool transcription { get; set; }
        public bool subtitle { get; set; }
    }
}
