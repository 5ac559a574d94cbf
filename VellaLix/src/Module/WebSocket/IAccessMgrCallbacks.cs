/*
 * Declares what the access server connection pushes to the client. This covers call signaling as
 * raw strings, connection status, schedule and event notifications, config and feature updates,
 * and remote commands such as reboot, recovery, upgrade, recording and content control. Each
 * notification has its own method, so an implementer must provide all of them, even as empty
 * bodies.
 */
using VellaLix.Module.RestAPI;
using VellaLix.Service.Types;


namespace VellaLix.Module.WebSocket
{
	public interface IAccessMgrCallbacks
	{
		/// <summary>
		/// isSurv defaults to false in the interface, so callers through IAccessMgrCallbacks that
		/// omit it pass false, whatever default an implementation declares.
		/// </summary>
		void onAccessServerCallMsgReceived(string signalingMsg, bool isSurv = false);
		void onAccessServerUserDeviceChanged(DeviceUpdateOp type, UserDevice device);
		void onAccessServerConnChanged(WSConnectionStatus status);

		/// <summary>
		/// Meeting and event notifications use separate enums with the same 0 to 3 values, so each
		/// handler switches on its own type.
		/// </summary>
		void onAccessServerScheduleMeetingNotify(ScheduleMeetingContent smContent, ScheduledMeetingMsgType type);
		void onAccessServerScheduleEventNotify(ScheduledEvent smContent, ScheduledEventType type);

        // device config changed, need update the setting and Login Info
        void onAccessServerDeviceConfigChangedNotify(DeviceConfigs configs);
        // feature provision info changed, status info need refresh
        void onAccessServerFeatureProvisionChangedNotify(FeatureProvision provision);
        // customed features changed, customed feature info need refresh
        void onAccessServerCustomedFeaturesChangedNotify(CustomedFeatures features);

        // 服务器主动呼叫的超时时间和买时间
        void onAccessServerInviteCallNotify(CallUrlInfoResponse callInfo);

        // 启动重启流程
        void onAccessServerRebootNotify();
        // local 系统恢复出厂 （重置为初始状态）
        void onAccessServerRecoveryNotify();
        // 升级
        void onAccessServerUpgradeNotify();
        // 录制操作
        void onAccessServerRecordControlNotify(bool isStart);
        // 内容分享控制
        void onAccessServerContentControlNotify(bool isStart);
        // 同声传译提示信息
        void onAccessServerCaptionNotify(CaptionNotify caption);

        //专家模式设置通知
        void onAccessServerInDRCNotify(InDRCNotify inDRC);
        //时间差通知
        void onAccessServerDeltaTimeNotify(long deltaTime);

        //投票功能的用户
        void onAccessServerVoteSignature(ConfMgmtVoteSignature votesig);
        void onAccessServerVoteSignatureUser(ConfMgmtVoteSignatureUser user);

        //会议问卷调查考试的结果
        void onAccessServerAnswerPublish(ConfMgmtAnswerPublish result);

        // 放下手
        void onAccessServerHandDownNotify();

        // 邮箱验证成功，网页重定向到工作空间
        void onAccessServerValidateMailSuccessed();

        // 服务器通知有效期更新
        void onAccessServerExpDateInfoUpdate(string expDate, int effectiveDays);

        // 服务器通知会控页面显示状态(StringParam 中复用)
        void onAccessServerUIStateNotify(string uiStateInfo);

        // port过期
        void onAccessServerPortExpireNotify();
        void onAccessServerInspection(bool start, string inspectionid);
        void onAccessServerHangUp();
	}
}
