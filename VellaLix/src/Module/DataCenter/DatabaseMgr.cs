/*
 * Keeps every table in one Tables object, loaded at construction and guarded by mLock. Each read
 * runs a selector under the lock and returns a JSON round-trip copy. Each write runs a change
 * under the lock and then saves the whole object through a temporary file. Getters that return
 * nothing post their work to mHandler and answer through mCallbacks. Sync getters return their
 * result directly. Records keyed by an id are upserted by removing the old entry and adding a
 * copy, so an updated record moves to the end of its list. mHandler is null after shutdown, so
 * posting getters need the handler to be running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using log4net;
using VellaLix.Service.Types;
using VellaLix.Utils.Common;

namespace VellaLix.Module.DataCenter
{
    // The local store: all tables in one JSON file in the app-data folder, written again after every change.
    // Getters that answer through IDatabaseMgrCallbacks run on the store's own thread.
    // isDefault / isRestoreOp: every caller passes false; such values are stored like the others.
    class DatabaseMgr : IDatabaseMgr
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DatabaseMgr).Name);
        private const string DB_FILE_NAME = "database.json";

        /// <summary>
        /// With Replace, Json.NET assigns newly built collections instead of adding into those made
        /// by the field initializers. A loaded or copied object therefore never mixes default
        /// entries with stored ones.
        /// </summary>
        private static readonly JsonSerializerSettings JSON_SETTINGS = new JsonSerializerSettings()
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        /// <summary>
        /// The whole store is serialized as one JSON object. Fields missing from an older file keep
        /// their initializer values after load.
        /// </summary>
        private class Tables
        {
            public int dbVersion = 0;
            public long notificationFloor = 0;
            public string proxyInfo = null;
            public string customerConfig = null;
            public DBAddressInfo serverAddress = null;
            public DBGalvelioRoomConfig roomConfig = null;
            public DBAutoRecallInfo autoRecall = null;
            public DBServerRouteConfig serverRoute = null;
            public List<DBLoginUserInfo> loginUsers = new List<DBLoginUserInfo>();
            public List<DBCallRecordInfo> callRecords = new List<DBCallRecordInfo>();
            public List<DBScheduleInfo> schedules = new List<DBScheduleInfo>();
            public List<DBEnterpriseContactInfo> entContacts = new List<DBEnterpriseContactInfo>();
            public Dictionary<string, List<string>> entGroups = new Dictionary<string, List<string>>();
            public Dictionary<string, EnterpriseContactVersion> contactVersions = new Dictionary<string, EnterpriseContactVersion>();
            public Dictionary<string, DBAppSettingsInfo> appSettings = new Dictionary<string, DBAppSettingsInfo>();
            public Dictionary<string, Dictionary<int, DBCameraPresetInfo>> cameraPresets = new Dictionary<string, Dictionary<int, DBCameraPresetInfo>>();
            public List<DBCameraParamSettingInfo> cameraSettings = new List<DBCameraParamSettingInfo>();
            public Dictionary<string, Dictionary<int, DBCameraAutoSwitchInfo>> cameraAutoSwitch = new Dictionary<string, Dictionary<int, DBCameraAutoSwitchInfo>>();
            public Dictionary<string, string> commonStrings = new Dictionary<string, string>();
        }

        private IDatabaseMgrCallbacks mCallbacks;
        private string mDbFile;
        private Handler mHandler;
        /// <summary>
        /// Guards mTables and the file. Every read, write and save happens inside it.
        /// </summary>
        private readonly object mLock = new object();
        private Tables mTables;

        public DatabaseMgr(IDatabaseMgrCallbacks callbacks, string appDataPath)
        {
            mCallbacks = callbacks;
            mDbFile = Path.Combine(appDataPath, DB_FILE_NAME);
            // The file is loaded before the handler thread exists, so no queued work can see a
            // half-loaded store.
            mTables = load();
            mHandler = new Handler("DatabaseMgrThread");
        }

        private Tables load()
        {
            try
            {
                // A missing file, unreadable JSON or a file holding "null" all give an empty
                // Tables. Load errors are logged and not thrown.
                if (File.Exists(mDbFile))
                {
                    Tables tables = JsonConvert.DeserializeObject<Tables>(File.ReadAllText(mDbFile), JSON_SETTINGS);
                    if (tables != null)
                    {
                        return tables;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("failed to load " + mDbFile + ", start with an empty store", e);
            }
            return new Tables();
        }

        // called under mLock after each change
        private void save()
        {
            try
            {
                // The folder is created on the first save if it does not exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(mDbFile));
                string tmpFile = mDbFile + ".tmp";
                // The whole store is written to the side file first. The main file is replaced
                // only after that write succeeded, so an exception during serialization or writing
                // leaves the previous file in place.
                File.WriteAllText(tmpFile, JsonConvert.SerializeObject(mTables, Formatting.Indented, JSON_SETTINGS));
                if (File.Exists(mDbFile))
                {
                    File.Delete(mDbFile);
                }
                File.Move(tmpFile, mDbFile);
            }
            catch (Exception e)
            {
                // Save failures are only logged. The in-memory change is kept and is written out
                // by the next successful save.
                log.Error("failed to save " + mDbFile, e);
            }
        }

        // the store hands out and keeps copies, so that callers never share its objects
        private static T copy<T>(T obj)
        {
            // A null input gives default(T).
            if (obj == null)
            {
                return default(T);
            }
            // Deep copy by serializing and deserializing. Only members that Json.NET serializes
            // survive the copy.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj, JSON_SETTINGS), JSON_SETTINGS);
        }

        private T read<T>(Func<Tables, T> reader)
        {
            lock (mLock)
            {
                // The selector runs and its result is copied before the lock is released. The
                // caller's object is therefore unaffected by later writes, and changing it does
                // not touch the store.
                return copy(reader(mTables));
            }
        }

        private void write(Action<Tables> writer)
        {
            lock (mLock)
            {
                writer(mTables);
                // The file is saved after every write call, even one that changed nothing, such as
                // removing an id that is not present.
                save();
            }
        }

        public void shutdown()
        {
            // Calling shutdown again is harmless, because the handler is nulled after its first
            // shutdown.
            if (mHandler != null)
            {
                mHandler.shutdown();
                mHandler = null;
            }
        }

        public void RestoreFactory()
        {
            // The lambda ignores its argument and replaces mTables itself, still under the lock.
            // The new empty store is then saved over the file.
            write(t => mTables = new Tables());
        }

        #region proxy
        public string getProxyInfo()
        {
            return read(t => t.proxyInfo);
        }

        public void updateProxyInfo(string proxyStr, bool isDefault)
        {
            write(t => t.proxyInfo = proxyStr);
        }
        #endregion

        #region enterprise contacts
        public List<string> getEntGroupConInfo(string groupId)
        {
            // An unknown group gives an empty list. The list is not added to the store.
            return read(t => t.entGroups.ContainsKey(groupId) ? t.entGroups[groupId] : new List<string>());
        }

        public void updateEntGroupConInfo(string groupId, List<string> userIds)
        {
            write(t =>
            {
                if (!t.entGroups.ContainsKey(groupId))
                {
                    t.entGroups[groupId] = new List<string>();
                }
                // Only ids not already in the group are appended. Where is evaluated lazily during
                // AddRange, so duplicates within the input collapse too. For example, [a,b] plus
                // [b,c,c] gives [a,b,c].
                t.entGroups[groupId].AddRange(userIds.Where(id => !t.entGroups[groupId].Contains(id)));
            });
        }

        public void deleteEntGroupConInfo(string groupId, List<string> userIds)
        {
            write(t =>
            {
                if (t.entGroups.ContainsKey(groupId))
                {
                    // The group key stays in place even when all of its ids have been removed.
                    t.entGroups[groupId].RemoveAll(id => userIds.Contains(id));
                }
            });
        }

        public void clearAllEntGroupConInfo()
        {
            write(t => t.entGroups.Clear());
        }

        public Dictionary<string, List<DBEnterpriseContactInfo>> getEntConInfo(string[] types)
        {
            return read(t =>
            {
                Dictionary<string, List<DBEnterpriseContactInfo>> result = new Dictionary<string, List<DBEnterpriseContactInfo>>();
                // Each requested type is looked up with a linear scan. Types that have no contacts
                // are left out of the result instead of mapping to an empty list.
                foreach (string type in types)
                {
                    List<DBEnterpriseContactInfo> contacts = t.entContacts.FindAll(c => c.deviceType == type);
                    if (contacts.Count > 0)
                    {
                        result[type] = contacts;
                    }
                }
                return result;
            });
        }

        public List<DBEnterpriseContactInfo> getEntConInfo(string type)
        {
            return read(t => t.entContacts.FindAll(c => c.deviceType == type));
        }

        public void updateEntConInfo(List<DBEnterpriseContactInfo> contactList)
        {
            write(t =>
            {
                foreach (DBEnterpriseContactInfo info in contactList)
                {
                    putEntCon(t, info);
                }
            });
        }

        public void updateEntConInfo(DBEnterpriseContactInfo info)
        {
            write(t => putEntCon(t, info));
        }

        private static void putEntCon(Tables t, DBEnterpriseContactInfo info)
        {
            // Upsert by id: the old entry is removed and a copy is appended, so the list holds at
            // most one entry per id.
            t.entContacts.RemoveAll(c => c.id == info.id);
            t.entContacts.Add(copy(info));
        }

        public void deleteEntConInfo(List<string> Ids)
        {
            write(t => t.entContacts.RemoveAll(c => Ids.Contains(c.id)));
        }

        public void deleteEntConInfo(string Id)
        {
            write(t => t.entContacts.RemoveAll(c => c.id == Id));
        }

        public void clearAllEntConInfo()
        {
            write(t => t.entContacts.Clear());
        }

        public void clearAllEntConVer()
        {
            write(t => t.contactVersions.Clear());
        }

        public void updateContactsVersion(EnterpriseContactVersion info)
        {
            // Versions are keyed by the userID inside the object. A second update for the same
            // user replaces the first.
            write(t => t.contactVersions[info.userID] = copy(info));
        }

        public EnterpriseContactVersion getContactsVersion(string userID)
        {
            // A missing user gives a new version object carrying only the userID. It is not saved.
            EnterpriseContactVersion version = read(t => t.contactVersions.ContainsKey(userID) ? t.contactVersions[userID] : null);
            if (version == null)
            {
                version = new EnterpriseContactVersion();
                version.userID = userID;
            }
            return version;
        }
        #endregion

        #region app settings, db version, server address, room config
        public void updateAppSettingsInfo(DBAppSettingsInfo appSettingInfo)
        {
            write(t => t.appSettings[appSettingInfo.userId] = copy(appSettingInfo));
        }

        public DBAppSettingsInfo getAppSettingsInfo(string userID)
        {
            // Missing settings give a default object with userId set. It is not saved.
            DBAppSettingsInfo info = read(t => t.appSettings.ContainsKey(userID) ? t.appSettings[userID] : null);
            if (info == null)
            {
                info = new DBAppSettingsInfo();
                info.userId = userID;
            }
            return info;
        }

        public void updateDBVersion(int ver)
        {
            write(t => t.dbVersion = ver);
        }

        public int getDBVersion()
        {
            return read(t => t.dbVersion);
        }

        public void updateServerAddress(DBAddressInfo info, bool isDefault)
        {
            write(t => t.serverAddress = copy(info));
        }

        public DBAddressInfo getServerAddress()
        {
            // The `??` applies after the copy, so a missing address gives a fresh default object
            // that is not stored.
            return read(t => t.serverAddress) ?? new DBAddressInfo();
        }

        public DBGalvelioRoomConfig getGalvelioRoomConfig()
        {
            return read(t => t.roomConfig) ?? new DBGalvelioRoomConfig();
        }

        public void updateGalvelioRoomConfig(DBGalvelioRoomConfig config, bool waitDone = false)
        {
            write(t => t.roomConfig = copy(config));
        }
        #endregion

        #region camera preset, settings and auto switch
        public void clearCameraPreset()
        {
            write(t => t.cameraPresets.Clear());
        }

        public void delCameraPreSet(string location, int index)
        {
            write(t =>
            {
                if (t.cameraPresets.ContainsKey(location))
                {
                    // Removing an index that is not present does nothing. The location key stays
                    // even when its dictionary becomes empty.
                    t.cameraPresets[location].Remove(index);
                }
            });
        }

        public void updateCameraPreset(string location, int index, DBCameraPresetInfo config)
        {
            write(t =>
            {
                if (!t.cameraPresets.ContainsKey(location))
                {
                    // The inner dictionary is created on the first preset for a location.
                    t.cameraPresets[location] = new Dictionary<int, DBCameraPresetInfo>();
                }
                t.cameraPresets[location][index] = copy(config);
            });
        }

        public Dictionary<string, Dictionary<int, DBCameraPresetInfo>> getCameraPresetDict()
        {
            // The whole nested dictionary is deep-copied, so callers can change the result freely.
            return read(t => t.cameraPresets);
        }

        public void clearAllCameraSetting()
        {
            write(t => t.cameraSettings.Clear());
        }

        public void delCameraSetting(string KeyId)
        {
            write(t => t.cameraSettings.RemoveAll(c => c.mCameraKeyId == KeyId));
        }

        public void updateCameraSetting(DBCameraParamSettingInfo config)
        {
            write(t =>
            {
                // Upsert keyed by mCameraKeyId, keeping at most one setting per camera key.
                t.cameraSettings.RemoveAll(c => c.mCameraKeyId == config.mCameraKeyId);
                t.cameraSettings.Add(copy(config));
            });
        }

        public List<DBCameraParamSettingInfo> getAllCameraSetting()
        {
            return read(t => t.cameraSettings);
        }

        public void clearCameraAutoSwitchConfig()
        {
            write(t => t.cameraAutoSwitch.Clear());
        }

        public void delCameraAutoSwitch(string location, int micChannel)
        {
            write(t =>
            {
                if (t.cameraAutoSwitch.ContainsKey(location))
                {
                    t.cameraAutoSwitch[location].Remove(micChannel);
                }
            });
        }

        public void updateCameraAutoSwitch(string location, int micChannel, DBCameraAutoSwitchInfo info)
        {
            write(t =>
            {
                if (!t.cameraAutoSwitch.ContainsKey(location))
                {
                    // The inner dictionary is created on the first switch entry for a location.
                    // After that, a mic channel maps to one entry.
                    t.cameraAutoSwitch[location] = new Dictionary<int, DBCameraAutoSwitchInfo>();
                }
                t.cameraAutoSwitch[location][micChannel] = copy(info);
            });
        }

        public Dictionary<string, Dictionary<int, DBCameraAutoSwitchInfo>> getCameraAutoSwitchDict()
        {
            return read(t => t.cameraAutoSwitch);
        }
        #endregion

        #region notification floor
        public void updateNotificationFloor(long floor)
        {
            write(t => t.notificationFloor = floor);
        }

        public long getNotificationFloor()
        {
            return read(t => t.notificationFloor);
        }
        #endregion

        #region login users
        public void getLoginUserList()
        {
            mHandler.postAction(() =>
            {
                // The same data as getLoginUserListSync, delivered through the callback once the
                // handler runs the posted action.
                mCallbacks.onDBGetLoginUserListResult(getLoginUserListSync());
            });
        }

        // latest login first
        public List<DBLoginUserInfo> getLoginUserListSync()
        {
            // Ordered by date, newest first. OrderByDescending is stable, so users with equal
            // dates keep their stored order.
            return read(t => t.loginUsers.OrderByDescending(u => u.date).ToList());
        }

        public void updateLoginUser(DBLoginUserInfo userInfo)
        {
            write(t =>
            {
                // Keeps one entry per userID. Re-adding a user appends a fresh copy at the end.
                t.loginUsers.RemoveAll(u => u.userID == userInfo.userID);
                t.loginUsers.Add(copy(userInfo));
            });
        }

        public void deleteLoginUser(string userID)
        {
            write(t => t.loginUsers.RemoveAll(u => u.userID == userID));
        }

        public void clearAllLoginUser()
        {
            write(t => t.loginUsers.Clear());
        }

        public void getLoginUser(string userID)
        {
            mHandler.postAction(() =>
            {
                // The first user with a matching userID is returned. If there is none, a
                // placeholder holding only the userID is sent, so the callback always gets a
                // non-null object.
                DBLoginUserInfo userInfo = read(t => t.loginUsers.Find(u => u.userID == userID));
                if (userInfo == null)
                {
                    userInfo = new DBLoginUserInfo();
                    userInfo.userID = userID;
                }
                mCallbacks.onDBGetLoginUserResult(userInfo);
            });
        }
        #endregion

        #region call records
        // latest call first
        public void getCallRecordInfoList(string userID)
        {
            mHandler.postAction(() =>
            {
                // Records are filtered to the given user first, then ordered newest first by date.
                List<DBCallRecordInfo> records = read(t => t.callRecords.Where(r => r.userID == userID).OrderByDescending(r => r.date).ToList());
                mCallbacks.onDBGetCallRecordInfoListResult(records);
            });
        }

        public void updateCallRecordInfo(DBCallRecordInfo callInfo)
        {
            write(t =>
            {
                // Upsert by record id. Records of different users share one list.
                t.callRecords.RemoveAll(r => r.id == callInfo.id);
                t.callRecords.Add(copy(callInfo));
            });
        }

        public void deleteCallRecordInfo(string recordID)
        {
            write(t => t.callRecords.RemoveAll(r => r.id == recordID));
        }

        public void clearCallRecordInfoByUser(string userID)
        {
            // Removes every record of that user and leaves the records of other users.
            write(t => t.callRecords.RemoveAll(r => r.userID == userID));
        }

        public void clearAllCallRecordInfo(bool waitDone = false)
        {
            write(t => t.callRecords.Clear());
        }
        #endregion

        #region schedules
        public bool hasScheduleById(string id)
        {
            lock (mLock)
            {
                // Reads the live list under the lock without copying, because only a bool leaves
                // the method.
                return mTables.schedules.Exists(s => s.id == id);
            }
        }

        public void getScheduleInfoList(string yearWeek)
        {
            mHandler.postAction(() =>
            {
                // Only schedules whose yearWeek matches are returned, in ascending startTime.
                List<DBScheduleInfo> schedules = read(t => t.schedules.Where(s => s.yearWeek == yearWeek).OrderBy(s => s.startTime).ToList());
                mCallbacks.onDBScheduleInfoListResult(schedules);
            });
        }

        public void updateScheduleInfo(DBScheduleInfo scheduleInfo)
        {
            write(t =>
            {
                t.schedules.RemoveAll(s => s.id == scheduleInfo.id);
                t.schedules.Add(copy(scheduleInfo));
            });
        }

        public void deleteScheduleInfo(string id)
        {
            write(t => t.schedules.RemoveAll(s => s.id == id));
        }
        #endregion

        #region customer config, auto recall, server route, common strings
        public void updateCustomerConfig(DBCustomerInfo info)
        {
            // Stored as the JSON text that JsonUtil produces. getCustomerConfig returns that text
            // without parsing it.
            write(t => t.customerConfig = JsonUtil.toJson(info));
        }

        public string getCustomerConfig()
        {
            return read(t => t.customerConfig);
        }

        public void updateAutoRecallInfo(DBAutoRecallInfo info, bool isDefault = false)
        {
            write(t => t.autoRecall = copy(info));
        }

        public DBAutoRecallInfo getAutoRecallInfo()
        {
            return read(t => t.autoRecall) ?? new DBAutoRecallInfo();
        }

        public void updateServerRouteInfo(DBServerRouteConfig info, bool isDefault = false)
        {
            write(t => t.serverRoute = copy(info));
        }

        public DBServerRouteConfig getServerRouteInfo()
        {
            return read(t => t.serverRoute) ?? new DBServerRouteConfig();
        }

        public void deleteServerRouteInfo()
        {
            // After the route is deleted, getServerRouteInfo returns a new default object.
            write(t => t.serverRoute = null);
        }

        public void updateCommonStringInfo(string key, string value, bool isRestoreOp = false)
        {
            // A null value is stored as it is. getCommonStringInfo returns null both for a missing
            // key and for a stored null.
            write(t => t.commonStrings[key] = value);
        }

        public string getCommonStringInfo(string key, bool isRestoreOp = false)
        {
            return read(t => t.commonStrings.ContainsKey(key) ? t.commonStrings[key] : null);
        }
        #endregion
    }
}
