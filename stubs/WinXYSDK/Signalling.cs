// Stands in for the native engine WinXYSDK.dll: its call signalling. The engine asks for its messages to be sent with
// onCallMsgSendRequest (the program sends them on the push websocket) and is handed the cloud's through
// notifyCallMsgReceived. The messages are plain JSON of the stand-ins' own, each naming its call by "call" (an id the
// caller's engine gives it): "invite" (uri), "accept", "end" (reason), "whiteboard"/"annotation"/"content" (action
// start or stop) go out; "invite" (uri, name, deviceType), "connected" (meetingId, vcnumber), "end" (reason),
// "whiteboard"/"annotation" (action, url, ownerUri, ownerName) and "content" (action) come in, and "confMgmt"
// (isChairmanMode, muteIsDisabled, operation: a meeting's chairman mode, raised as onConfMgmtStateChanged).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace WinXYSDK
{
    public partial class WinXYSDK
    {
        private readonly Dictionary<int, string> mCallIds = new Dictionary<int, string>();
        private readonly Dictionary<int, FarEnd> mInvited = new Dictionary<int, FarEnd>();   // the far end until connected
        private readonly HashSet<string> mDrawingsBySelf = new HashSet<string>();   // "<kind>:<call index>" started here

        private static Dictionary<string, object> readJson(string json)
        {
            try
            {
                return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json ?? "") ?? new Dictionary<string, object>();
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
            {
                return new Dictionary<string, object>();
            }
        }

        private static string text(Dictionary<string, object> msg, string name)
        {
            object value;
            return msg.TryGetValue(name, out value) && value != null ? value.ToString() : "";
        }

        private void sendSignal(string type, int callIndex, params string[] fields)
        {
            string id;
            lock (mLock)
            {
                if (!mCallIds.TryGetValue(callIndex, out id))
                    return;
            }
            Dictionary<string, object> msg = new Dictionary<string, object> { { "type", type }, { "call", id } };
            for (int i = 0; i + 1 < fields.Length; i += 2)
                msg[fields[i]] = fields[i + 1];
            SigMsgInfoManaged info = new SigMsgInfoManaged();
            info.message = new JavaScriptSerializer().Serialize(msg);
            post(() => mObserver.onCallMsgSendRequest(info, false));
        }

        // the call index that this engine gave the call the message names, or -1
        private int callIndexOf(string id)
        {
            lock (mLock)
            {
                return mCallIds.Where(c => c.Value == id).Select(c => c.Key).DefaultIfEmpty(-1).First();
            }
        }

        private void startSignalledCall(string json)
        {
            string uri = text(readJson(json), "callee_uri");
            int callIndex = readCallIndex(json);
            if (callIndex < 0)
                callIndex = generateCallIndex();
            lock (mLock)
            {
                mCalls[callIndex] = true;
                mCallIds[callIndex] = Guid.NewGuid().ToString("N");
                mInvited[callIndex] = new FarEnd { callIndex = callIndex, uri = uri, name = numberOf(uri) };
            }
            reportCallState(callIndex, CallStateManaged.CALL_STATE_CONNECTING, "");
            sendSignal("invite", callIndex, "uri", uri);
        }

        private void acceptSignalledCall(string json)
        {
            int callIndex = readCallIndex(json);
            List<int> replaced;
            lock (mLock)
            {
                if (!mCallIds.ContainsKey(callIndex))
                    return;
                // accepted with "replace" (answered in a call), it takes the place of the connected calls, which end for their far ends
                replaced = text(readJson(json), "replace") == true.ToString() ? mCalls.Keys.Where(mFarEnds.ContainsKey).ToList() : new List<int>();
            }
            foreach (int other in replaced)
                endSignalledCall(other, "replaced");
            reportCallState(callIndex, CallStateManaged.CALL_STATE_CONNECTING, "");
            sendSignal("accept", callIndex);
        }

        private void endSignalledCall(int callIndex, string reason)
        {
            sendSignal("end", callIndex, "reason", reason ?? "");
            forgetCall(callIndex);
        }

        private void forgetCall(int callIndex)
        {
            lock (mLock)
            {
                mCalls.Remove(callIndex);
                mDualStreams.Remove(callIndex);
                mFarEndContent.Remove(callIndex);
                mCallIds.Remove(callIndex);
                mInvited.Remove(callIndex);
                mDrawingsBySelf.RemoveWhere(d => d.EndsWith(":" + callIndex));
            }
        }

        private void signalDrawing(int callIndex, string kind, string action)
        {
            lock (mLock)
            {
                if (action == "start" && mCallIds.ContainsKey(callIndex))
                    mDrawingsBySelf.Add(kind + ":" + callIndex);
            }
            sendSignal(kind, callIndex, "action", action);
        }

        private void signalContent(int callIndex, string action)
        {
            sendSignal("content", callIndex, "action", action);
        }

        private void onSignal(string sigMsg)
        {
            Dictionary<string, object> msg = readJson(sigMsg);
            string type = text(msg, "type");
            string id = text(msg, "call");
            int callIndex = callIndexOf(id);
            if (type == "invite" && callIndex < 0 && id.Length > 0)
            {
                onInvited(id, msg);
                return;
            }
            if (callIndex < 0)
            {
                writeLog("signalling message for no call: " + sigMsg);
                return;
            }
            switch (type)
            {
                case "connected":
                    FarEnd farEnd;
                    lock (mLock)
                    {
                        if (!mInvited.TryGetValue(callIndex, out farEnd))
                            break;
                        mInvited.Remove(callIndex);
                    }
                    reportConnected(callIndex, farEnd.uri, farEnd.name, text(msg, "meetingId"));
                    break;
                case "end":
                    forgetCall(callIndex);
                    reportCallState(callIndex, CallStateManaged.CALL_STATE_DISCONNECTED, text(msg, "reason"));
                    break;
                case "whiteboard":
                case "annotation":
                    onDrawingState(callIndex, type, msg);
                    break;
                case "content":
                    // the far end's dual stream: its content tile joins the far end's layout, and leaves it on stop
                    lock (mLock)
                    {
                        if (text(msg, "action") == "start")
                            mFarEndContent.Add(callIndex);
                        else
                            mFarEndContent.Remove(callIndex);
                    }
                    answerLayout();
                    break;
                case "confMgmt":
                    onConfMgmt(msg);
                    break;
            }
        }

        private void onInvited(string id, Dictionary<string, object> msg)
        {
            int callIndex = generateCallIndex();
            lock (mLock)
            {
                mCalls[callIndex] = true;
                mCallIds[callIndex] = id;
                mInvited[callIndex] = new FarEnd { callIndex = callIndex, uri = text(msg, "uri"), name = text(msg, "name") };
            }
            IncomingCallInfoManaged info = new IncomingCallInfoManaged();
            info.callIndex = callIndex;
            info.callInfo = new CallInfoManaged();
            info.callInfo.remoteURI = text(msg, "uri");
            info.callInfo.caller = info.callInfo.remoteURI;
            info.callInfo.remoteName = text(msg, "name");
            info.callInfo.remoteDeviceType = text(msg, "deviceType");
            info.callInfo.callMode = CallModeManaged.CALLMODE_AUDIOVIDEO;
            info.callInfo.callState = CallStateManaged.CALL_STATE_Incoming_Received;
            info.callInfo.meetingId = "";
            info.callInfo.vcNumber = "";
            post(() => mObserver.onCallInvitation(info));
        }

        // the state change as the program reads it: {"action":"start","url":...,"ownerUri":...,"ownerName":...} or {"action":"stop"}
        private void onDrawingState(int callIndex, string kind, Dictionary<string, object> msg)
        {
            bool bySelf;
            lock (mLock)
            {
                bySelf = mDrawingsBySelf.Contains(kind + ":" + callIndex);
                if (text(msg, "action") != "start")
                    mDrawingsBySelf.Remove(kind + ":" + callIndex);
            }
            msg.Remove("type");
            msg.Remove("call");
            string data = new JavaScriptSerializer().Serialize(msg);
            if (kind == "whiteboard")
            {
                WhiteboardStateInfoManaged info = new WhiteboardStateInfoManaged();
                info.data = data;
                info.reason = "";
                post(() => mObserver.onWhiteboardStateChanged(info));
                return;
            }
            AnnotationStateInfoManaged annotation = new AnnotationStateInfoManaged();
            annotation.data = data;
            annotation.reason = bySelf || text(msg, "action") != "start" ? default(AnnotationStateReasonManaged) : AnnotationStateReasonManaged.ParticipantStartAnnotation;
            post(() => mObserver.onAnnotationStateChanged(annotation));
        }

        // the meeting's chairman mode as the call window reads it: self-unmute disabled, and "mute" or "unmute"
        private void onConfMgmt(Dictionary<string, object> msg)
        {
            ConfMgmtInfoManaged info = new ConfMgmtInfoManaged();
            info.operation = text(msg, "operation");
            info.chairmanUri = "";
            info.layoutMode = "";
            info.isChairmanMode = text(msg, "isChairmanMode") == true.ToString();
            info.muteIsDisabled = text(msg, "muteIsDisabled") == true.ToString();
            postWhenIdle(() => mObserver.onConfMgmtStateChanged(info));
        }
    }
}
