/*
 * Implements IDatabaseMgr with methods that store nothing and only hand back fixed defaults, so
 * code written against the interface can run without a real store behind it. Every update, delete
 * and clear method has an empty body, and every query returns a constant (null, 0, false, a new
 * DBAddressInfo or one fixed number), so nothing written is ever read back and callers must cope
 * with null results.
 */
using VellaLix.Service.Types;
using System.Collections.Generic;

namespace VellaLix.Module.DataCenter
{
    /// <summary>
    /// Holds no fields, so instances share no state and no call affects a later one; for example,
    /// updateDBVersion(5) followed by getDBVersion() still yields 0.
    /// </summary>
    class FakeDatabase : IDatabaseMgr
    {
        public void shutdown()
        {
        }

        /// <summary>
        /// There is no stored data, so a factory reset has nothing to clear.
        /// </summary>
        public void RestoreFactory()
        {
        }

        public string getProxyInfo()
        {
            // Returns null rather than an empty string, so a caller that parses the proxy string
            // must check for null first.
            return null;
        }

        public void updateProxyInfo(string proxyStr, bool isDefault)
        {
        }

        public List<string> getEntGroupConInfo(string groupId)
        {
            // Null rather than an empty list; a caller that iterates the result without a null
            // check throws NullReferenceException.
            return null;
        }

        public void updateEntGroupConInfo(string groupId, List<string> userIds)
        {

        }

        public void deleteEntGroupConInfo(string groupId, List<string> userIds)
        {
        }

        public void clearAllEntGroupConInfo()
        {
        }

        /// <summary>
        /// Both overloads of getEntConInfo return null whatever types are asked for, even after
        /// updateEntConInfo.
        /// </summary>
        public Dictionary<string, List<DBEnterpriseContactInfo>> getEntConInfo(string[] types)
        {
            return null;
        }

        public List<DBEnterpriseContactInfo> getEntConInfo(string type)
        {
            return null;
        }

        public void updateEntConInfo(List<DBEnterpriseContactInfo> contactList)
        {
        }

        public void updateEntConInfo(DBEnterpriseContactInfo info)
        {
        }

        public void deleteEntConInfo(List<string> Ids)
        {
        }

        public void deleteEntConInfo(string Id)
        {
        }

        public void clearAllEntConInfo()
        {
        }

        public void clearAllEntConVer()
        {
        }

        public void updateContactsVersion(EnterpriseContactVersion info)
        {
        }

        /// <summary>
        /// Null for any userID, so callers see no stored contact version.
        /// </summary>
        public EnterpriseContactVersion getContactsVersion(string userID)
        {
            return null;
        }

        public void updateAppSettingsInfo(DBAppSettingsInfo appSettingInfo)
        {
        }

        public DBAppSettingsInfo getAppSettingsInfo(string userID)
        {
            return null;
        }

        public void updateDBVersion(int ver)
        {
        }

        public int getDBVersion()
        {
            // Always 0, regardless of any value passed to updateDBVersion.
            return 0;
        }

        public void updateServerAddress(DBAddressInfo address, bool isDefault)
        {
        }

        public DBAddressInfo getServerAddress()
        {
            // The only object query that returns an instance instead of null, so callers can read
            // its members directly; each call builds a new object, and changes made to it are not
            // kept.
            return new DBAddressInfo();
        }

        public DBGalvelioRoomConfig getGalvelioRoomConfig()
        {
            return null;
        }

        /// <summary>
        /// waitDone is ignored; the call returns at once either way.
        /// </summary>
        public void updateGalvelioRoomConfig(DBGalvelioRoomConfig config, bool waitDone = false)
        {
        }

        public void clearCameraPreset()
        {
        }

        public void delCameraPreSet(string location, int index)
        {
        }

        public void updateCameraPreset(string location, int index, DBCameraPresetInfo config)
        {
        }

        /// <summary>
        /// Null rather than an empty nested dictionary; the same holds for getCameraAutoSwitchDict.
        /// </summary>
        public Dictionary<string, Dictionary<int, DBCameraPresetInfo>> getCameraPresetDict()
        {
            return null;
        }

        public void clearAllCameraSetting()
        {
        }

        public void delCameraSetting(string KeyId)
        {
        }

        public void updateCameraSetting(DBCameraParamSettingInfo config)
        {
        }

        public List<DBCameraParamSettingInfo> getAllCameraSetting()
        {
            return null;
        }

        public void clearCameraAutoSwitchConfig()
        {
        }

        public void delCameraAutoSwitch(string location, int micChannel)
        {
        }

        public void updateCameraAutoSwitch(string location, int micChannel, DBCameraAutoSwitchInfo info)
        {
        }

        public Dictionary<string, Dictionary<int, DBCameraAutoSwitchInfo>> getCameraAutoSwitchDict()
        {
            return null;
        }

        public void updateNotificationFloor(long floor)
        {
        }

        public long getNotificationFloor()
        {
            // Returns this fixed constant rather than 0, and updateNotificationFloor never changes
            // it.
            return 0x6fffffff;
        }
        /// <summary>
        /// Produces and delivers nothing; the same is true of getLoginUser, getCallRecordInfoList
        /// and getScheduleInfoList.
        /// </summary>
        public void getLoginUserList()
        {
        }

        public List<DBLoginUserInfo> getLoginUserListSync()
        {
            // Null, so the synchronous login-user list is reported as absent rather than empty.
            return null;
        }

        public void updateLoginUser(DBLoginUserInfo userInfo)
        {
        }

        public void deleteLoginUser(string userID)
        {
        }

        public void clearAllLoginUser()
        {
        }

        public void getLoginUser(string userID)
        {
        }

        public void getCallRecordInfoList(string userID)
        {
        }

        public void updateCallRecordInfo(DBCallRecordInfo callInfo)
        {
        }

        public void deleteCallRecordInfo(string recordID)
        {
        }

        public void clearCallRecordInfoByUser(string userID)
        {
        }

        public void clearAllCallRecordInfo(bool waitDone = false)
        {
        }

        public bool hasScheduleById(string id)
        {
            // False for every id, so no schedule is found even right after updateScheduleInfo.
            return false;
        }

        public void getScheduleInfoList(string yearWeek)
        {

        }
        public void updateScheduleInfo(DBScheduleInfo scheduleInfo)
        {
        }

        public void deleteScheduleInfo(string id)
        {
        }

        public void updateCustomerConfig(DBCustomerInfo info)
        {
        }

        /// <summary>
        /// Null, since updateCustomerConfig keeps nothing.
        /// </summary>
        public string getCustomerConfig()
        {
            return null;
        }

        public void updateAutoRecallInfo(DBAutoRecallInfo info, bool isDefault = false)
        {
        }

        public DBAutoRecallInfo getAutoRecallInfo()
        {
            return null;
        }


        public void updateServerRouteInfo(DBServerRouteConfig info, bool isDefault = false)
        {
        }
        public void deleteServerRouteInfo()
        {
        }
        public DBServerRouteConfig getServerRouteInfo()
        {
            return null;
        }

        /// <summary>
        /// The value and isRestoreOp are both discarded.
        /// </summary>
        public void updateCommonStringInfo(string key, string value, bool isRestoreOp = false)
        {
        }

        public string getCommonStringInfo(string key, bool isRestoreOp = false)
        {
            // Null for every key, with isRestoreOp ignored.
            return null;
        }
    }
}
