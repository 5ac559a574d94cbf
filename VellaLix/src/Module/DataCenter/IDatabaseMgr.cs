/*
 * Declares the storage contract for local app data and a separate result interface. The data
 * covers proxy and server addresses, enterprise contacts and groups, camera presets and settings,
 * login users, call records, schedules and assorted config. Most getters return their value
 * directly. getLoginUser, getCallRecordInfoList and getScheduleInfoList return void, as
 * getLoginUserList does, and IDatabaseMgrCallbacks has one result method per record kind, so a
 * caller of those getters gets nothing back from the call itself.
 */
using System.Collections.Generic;
using VellaLix.Service.Types;

namespace VellaLix.Module.DataCenter
{
	public interface IDatabaseMgr
	{	void shutdown();
	
		void RestoreFactory ();
	
		string getProxyInfo();
	
		void updateProxyInfo(string proxyStr, bool isDefault);
	
		/// <summary>
		/// Group contact methods take a groupId plus a list of user IDs, so one call updates or
		/// deletes many members of one group.
		/// </summary>
		List<string> getEntGroupConInfo(string groupId);
	
		void updateEntGroupConInfo(string groupId, List<string> userIds);
		void deleteEntGroupConInfo(string groupId, List<string> userIds);
	
		void clearAllEntGroupConInfo();
	
		/// <summary>
		/// Passing several types yields one dictionary with a list per string key, while the
		/// overload below takes one type and yields a bare list. The update and delete methods
		/// likewise come in list and single-item forms.
		/// </summary>
		Dictionary<string, List<DBEnterpriseContactInfo>> getEntConInfo(string[] types);
	    List<DBEnterpriseContactInfo> getEntConInfo(string type);
		void updateEntConInfo(List<DBEnterpriseContactInfo> contactList);
	
		void updateEntConInfo(DBEnterpriseContactInfo info);
	
		void deleteEntConInfo(List<string> Ids);
	
		void deleteEntConInfo(string Id);
	
		void clearAllEntConInfo();
	
		void clearAllEntConVer();
		
		void updateContactsVersion(EnterpriseContactVersion info);
	
		EnterpriseContactVersion getContactsVersion(string userID);
	
		void updateAppSettingsInfo(DBAppSettingsInfo appSettingInfo);
		
		DBAppSettingsInfo getAppSettingsInfo(string userID);
	
		void updateDBVersion(int ver);
	
		int getDBVersion();
	
		void updateServerAddress(DBAddressInfo info, bool isDefault);
	
		DBAddressInfo getServerAddress();
	
		DBGalvelioRoomConfig getGalvelioRoomConfig();
		/// <summary>
		/// waitDone defaults to false here. C# takes a default argument from the type the call is
		/// made through, so calls through IDatabaseMgr that omit it pass false even if an
		/// implementing class declares another default. The same holds for the other optional flags
		/// below.
		/// </summary>
		void updateGalvelioRoomConfig(DBGalvelioRoomConfig config, bool waitDone = false);
	
		void clearCameraPreset();
		void delCameraPreSet(string location, int index);
		void updateCameraPreset(string location, int index, DBCameraPresetInfo config);
		/// <summary>
		/// The outer string keys and inner int keys have the same types as the location and index
		/// arguments of updateCameraPreset and delCameraPreSet. The auto-switch dictionary pairs
		/// the same way with location and micChannel.
		/// </summary>
		Dictionary<string, Dictionary<int, DBCameraPresetInfo>> getCameraPresetDict();
	
		void clearAllCameraSetting();
		void delCameraSetting(string KeyId);
		void updateCameraSetting(DBCameraParamSettingInfo config);
		List<DBCameraParamSettingInfo> getAllCameraSetting();
	
		void clearCameraAutoSwitchConfig();
		void delCameraAutoSwitch(string location, int micChannel);
		void updateCameraAutoSwitch(string location, int micChannel, DBCameraAutoSwitchInfo info);
		Dictionary<string, Dictionary<int, DBCameraAutoSwitchInfo>> getCameraAutoSwitchDict();
	
		void updateNotificationFloor(long floor);
	
		long getNotificationFloor();

		//get logined user list, information return with event onDBGetLoginUserListResult
		void getLoginUserList();
	
		/// <summary>
		/// Returns the login user list as a value, whereas getLoginUserList returns void.
		/// </summary>
		List<DBLoginUserInfo> getLoginUserListSync();
	
		void updateLoginUser(DBLoginUserInfo userInfo);
	
		void deleteLoginUser(string userID);
	
		void clearAllLoginUser();
	
		void getLoginUser(string userID);
	
		void getCallRecordInfoList(string userID);
	
		void updateCallRecordInfo(DBCallRecordInfo callInfo);
	
		void deleteCallRecordInfo(string recordID);
	
		void clearCallRecordInfoByUser(string userID);
	
		void clearAllCallRecordInfo(bool waitDone = false);

		bool hasScheduleById (string id);

		//argument format yyyy:week e.g. 2016:1
		void getScheduleInfoList(string yearWeek);
	
		void updateScheduleInfo(DBScheduleInfo scheduleInfo);
		
		void deleteScheduleInfo(string id);
	
		void updateCustomerConfig(DBCustomerInfo info);
		
		string getCustomerConfig();

		void updateAutoRecallInfo(DBAutoRecallInfo info, bool isDefault = false);
	
		DBAutoRecallInfo getAutoRecallInfo();
	
		void updateServerRouteInfo(DBServerRouteConfig info, bool isDefault = false);
	
		DBServerRouteConfig getServerRouteInfo();
	
		void deleteServerRouteInfo();
	
		void updateCommonStringInfo(string key, string value, bool isRestoreOp = false);
	
		string getCommonStringInfo(string key, bool isRestoreOp = false);
	}

	/// <summary>
	/// Each method receives a list or a single record of the same type that the matching update
	/// method above takes: DBLoginUserInfo, DBCallRecordInfo or DBScheduleInfo.
	/// </summary>
	public interface IDatabaseMgrCallbacks
	{
		//login user list information callback
		void onDBGetLoginUserListResult(List<DBLoginUserInfo> userList);
	
		//single login user result information callback
		void onDBGetLoginUserResult(DBLoginUserInfo userInfo);
	
		void onDBGetCallRecordInfoListResult(List<DBCallRecordInfo> callRecordList);
	
		void onDBScheduleInfoListResult(List<DBScheduleInfo> scheduleInfoList);
	}
}
