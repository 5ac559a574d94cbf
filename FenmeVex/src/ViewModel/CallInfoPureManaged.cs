/*
 * Extends CallInfoManaged with the call mode, call state, content state and peer type.
 * Newtonsoft.Json writes these four enums as their names rather than numbers. ToString joins these
 * and the inherited call fields into one labelled line.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using WinXYSDK;

namespace FenmeVex.ViewModel
{
    /// <summary>
    /// 纯C#层使用的呼叫信息封装
    /// </summary>
    public class CallInfoPureManaged:CallInfoManaged
    {
        /// <summary>
        /// 呼叫模式
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public CallModeManaged callMode { get; set; }
        /// <summary>
        /// Although a doc comment follows, this attribute applies to the next declaration, the
        /// callState field, so it is written as its enum name.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]

        /// <summary>
        /// 呼叫状态
        /// </summary>
        public CallStateManaged callState;

        /// <summary>
        /// As above, this attribute applies to the contentState field declared below the doc
        /// comment.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        /// <summary>
        /// 辅流状态
        /// </summary>
        public ContentStateManaged contentState;

        /// <summary>
        /// 呼叫端类型
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public PeerTypeManaged peerType;


        public override string ToString()
        {
            // The four enums are passed through ToString, so they appear by name. The other values
            // are members inherited from CallInfoManaged, printed in their default string form.
            return string.Format("CallInfoPureManaged items:append:{0},autoAnswer:{1},"
                    + "caller:{2},callMode:{3},callRate:{4},callState:{5},contentState:{6},disconnectReason:{7},groupvc:{8},meetingId:{9},"
                    + "PeerTypeManaged:{10},remoteDeviceType:{11},remoteName:{12},remoteTel:{13},remoteURI:{14},vcNumber:{15}",
                append, autoAnswer, caller, callMode.ToString(), callRate, callState.ToString(), contentState.ToString(), disconnectReason, groupvc, meetingId,
                peerType.ToString(), remoteDeviceType, remoteName, remoteTel, remoteURI, vcNumber);
        }
    }
}
