using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;
using SQLite;
using System.Linq;
using System.Diagnostics;

using dNav.Interfaces;
using Lanvilor.dNav.Interfaces.General;
using dNav.Common.Models;
using Lanvilor.dNav.Algolib.UpdateDosage;
using Newtonsoft.Json;

namespace dNav.Database
{
    public class dNavDatabase
    {
        private readonly SQLiteConnection database;

        public bool IsSQLiteDatabaseFileHealthy { get { return (database != null); } }

        public const int DB_V1_0_BUILD_53 = 53;
        public const int DB_V1_0_BUILD_65 = 65;
        public const int DB_V1_0_BUILD_70 = 66;
        public const int DB_V1_2_BUILD_90 = 90;
        public const int DB_V1_3_BUILD_92 = 92;
        private static readonly int _CURRENT_DB_VERSION = DB_V1_3_BUILD_92;
        public int DBVersion { get { return GetDBBuildVersion(); } }
        public bool DBVersionIsCorrect { get { return DBVersion==_CURRENT_DB_VERSION; } }
        public string DBVersionErrorString { get { return (DBVersionIsCorrect ? "" : String.Format("Version {0} instead of {1}", DBVersion,_CURRENT_DB_VERSION)); } }

        private readonly string CLASS = "dNavDatabase";

        public string User_LicenseKey { get; private set; } = String.Empty;
        public string User_ConfirmationCode { get; private set; } = String.Empty;
        public string User_SharableUniqueIDForSAASUser { get; private set; } = String.Empty;

        public long AppFingerprint { get; private set; } = -123;
        public DateTime LastSyncWithServerUTC { get; private set; } = DateTime.MinValue;

        public string TellServerAboutUpgrade { get; private set; } = "";

        public long AppFingerprintOfLaterInstalledDevice { get; private set; } = -456;

        private int _currentLicenseLevel = UserDTO.LOGBIT_OnStartOnSleepOnResume | UserDTO.LOGBIT_ProcessPushedBG | UserDTO.LOGBIT_ProcessManualBG | UserDTO.LOGBIT_ProcessPushedIDF | UserDTO.LOGBIT_HB_4xx_but_WS_2xx | UserDTO.LOGBIT_HB_4xx_but_SaaS_2xx;

        private dNavDatabase()
        {
            var dataService = DependencyService.Get<IDataService>();
            database = dataService.GetConnection("<DATABASE_KEY>");
            database.ExecuteScalar<int>($"PRAGMA cipher_license = '{Constants.SQLCipherLicenseKey}';");

            bool isOkay = true;
            try
            {
                // This probe fails when the file cannot be read with the key just given. In that
                // case the connection is reopened and cipher_migrate is tried.
                database.ExecuteScalar<String>("select name From sqlite_master where name='NameIsIrrelevant'");
            }
            catch (Exception )
            {
                // Try both versions to handle 1.2.2 and 1.2.3+ encryption differences/mistakes/whatever
                database.Close();
                database = dataService.GetConnection("<DATABASE_KEY>");
                database.ExecuteScalar<int>($"PRAGMA cipher_license = '{Constants.SQLCipherLicenseKey}';");
                try
                {
                    var ret = database.ExecuteScalar<int>("PRAGMA cipher_migrate;");
                    if (ret != 0)
                        isOkay = false;
                }
                catch (Exception )
                {
                    isOkay = false;
                }
            }

            // A null connection makes IsSQLiteDatabaseFileHealthy false. Callers must check it
            // before using any other member.
            if (!isOkay)
            {
                database = null;
                return;
            }
            // Read before the CreateTable calls below, because those calls add missing tables and
            // columns and would hide the version the file had at startup.
            DBVersionAtAppStartup = GetDBBuildVersion();

            database.CreateTable<UserDemographic>();
            database.CreateTable<IDF>();
            database.CreateTable<PHE>();
            database.CreateTable<Drug>();
            database.CreateTable<BasalDrug>();
            database.CreateTable<BolusDrug>();
            database.CreateTable<PreMixedDrug>();
            database.CreateTable<DemoScenario>();
            database.CreateTable<PushedBGInfo>();
            database.CreateTable<PhoneLogMessage>();
            database.CreateTable<AppUseDetails>();
            database.CreateTable<AppUseDaily>();
            database.CreateTable<WebServiceEndpointsConfig>();
            database.CreateTable<AppPreferences>();
            database.CreateTable<ConstantSet>();
            database.CreateTable<ConstantStringValue>();
            database.CreateTable<ConstantIntValue>();
            database.CreateTable<ConstantDoubleValue>();
            database.CreateTable<ConstantBoolValue>();
        }

        private bool TableExists(string tableName)
        {
            bool exists = false;
            try
            {
                if (database.ExecuteScalar<string>("select name From sqlite_master where name=?", tableName) == tableName)
                    exists = true;
            }
            catch
            {
            }
            return exists;
        }

        private bool ColumnExists(string tableName, string columnName)
        {
            bool exists = false;
            try
            {
                // A column's existence is tested by whether a query that names it throws. Any
                // other failure also reads as "missing".
                database.ExecuteScalar<string>("select count(1) From " + tableName + " where " + columnName + "='0'");
                exists = true;
            }
            catch
            {
            }
            return exists;
        }

        private int GetDBBuildVersion()
        {
            // Stays 0 when the UserDemographic table is missing.
            int version = 0;
            if (TableExists("UserDemographic"))
                version = DB_V1_0_BUILD_53;
            if (TableExists("PushedBGInfo") && TableExists("PhoneLogMessage")
                && ColumnExists("PHE", "RowCreateDtmUTC_Phone") && ColumnExists("IDF", "RowCreateDtmUTC_Phone")
                && ColumnExists("PHE", "RowUpdateDtmUTC_Phone") && ColumnExists("IDF", "RowUpdateDtmUTC_Phone")
                && ColumnExists("PHE", "AppFingrprint") && ColumnExists("IDF", "AppFingrprint")
                && ColumnExists("PHE", "ScreenSequence") && ColumnExists("PHE", "UpdateDosageCalledTimestampUTC")
                && ColumnExists("PHE", "UpdateDosageGeneratedIDFsCount") && ColumnExists("PHE", "MyAIDFjson"))
                version = DB_V1_0_BUILD_65;
            if (TableExists("AppUseDetails") && TableExists("AppUseDaily")
                && ColumnExists("PHE", "IsSentAsDebugDump") && ColumnExists("IDF", "IsSentAsDebugDump") && ColumnExists("PushedBGInfo", "IsSentAsDebugDump"))
                version = DB_V1_0_BUILD_70;
            if (TableExists("WebServiceEndpointsConfig") && TableExists("AppPreferences"))
                version = DB_V1_2_BUILD_90;
            // This is the last check, so the most recent schema detected wins. Each later check
            // overwrites the earlier result.
            if (ColumnExists("PHE", "IsWaitToSendBcNotFinalizedYet "))
                version = DB_V1_3_BUILD_92;
            return version;
        }

        private static string MaskForLog(string secret)
        {
            return String.IsNullOrEmpty(secret) ? "<empty>" : "<set>";
        }

        private bool UpgradePreferencsFromXamarinFormsToSQLite()
        {
            string METHOD = "UpgradePreferencsFromXamarinFormsToSQLite";
            try
            {
                GetUserDemographic();
                // Values equal to their defaults count as absent and are not copied.
                long oldFp = PropertyManager.SimulateOldGet(Constants.FINGERPRINT, -123L);
                int oldSwTitrLoc = PropertyManager.SimulateOldGet(Constants.SWITCH_RESULT, 0);
                DateTime oldSync = PropertyManager.SimulateOldGet(Constants.LAST_SYNC_W_SERVER, DateTime.MinValue);
                int oldHbSinceSync = PropertyManager.SimulateOldGet(Constants.HB_ATTEMPTS_SINCE_SYNC, 0);
                String oldPushTok = PropertyManager.SimulateOldGet(Constants.OldPushTokenPropertyKey, "");
                String currentPushTok = PropertyManager.SimulateOldGet(Constants.PushTokenPropertyKey, "");

                LogMessage(CLASS, METHOD, Severity.Info, "Application.Properties --> SQLite (1st time this +71 app is run overtop 53/54 or 65 version");
                LogMessage(CLASS, METHOD, Severity.Info, "Loading user cache --> LicKey=" + MaskForLog(User_LicenseKey) + ", ConfCode=" + MaskForLog(User_ConfirmationCode) + ", SaaS=" + User_SharableUniqueIDForSAASUser);
                if (oldFp != -123L)
                    LogMessage(CLASS, METHOD, Severity.Info, $"Copying Properties --> Preferences: appFp\t      ={oldFp}");
                if (oldSwTitrLoc != 0)
                    LogMessage(CLASS, METHOD, Severity.Info, $"Copying Properties --> Preferences: titrLoc     ={oldSwTitrLoc}");
                if (oldSync != DateTime.MinValue)
                    LogMessage(CLASS, METHOD, Severity.Info, $"Copying Properties --> Preferences: lastSync    ={oldSync}");
                if (oldHbSinceSync != 0)
                    LogMessage(CLASS, METHOD, Severity.Info, $"Copying Properties --> Preferences: numHB\t      ={oldHbSinceSync}");
                if (oldPushTok != "")
                    LogMessage(CLASS, METHOD, Severity.Info, "Copying Properties --> Preferences: oldPushToken=" + MaskForLog(oldPushTok));
                if (currentPushTok != "")
                    LogMessage(CLASS, METHOD, Severity.Info, "Copying Properties --> Preferences: pushToken   =" + MaskForLog(currentPushTok));

                if (oldFp != -123L) SetAppPreference_AppFingerPrint(oldFp);
                if (oldSwTitrLoc != -123L) SetAppPreference_SwitchTitrateLocationResult(oldSwTitrLoc);
                if (oldSync != DateTime.MinValue) SetAppPreference_LastSyncWithServerUTC(oldSync);
                if (oldHbSinceSync != 0) SetAppPreference_NumHBAttemptsSinceLastSync(oldHbSinceSync);
                if (oldPushTok != "") Preferences.Set(Constants.OldPushTokenPropertyKey, oldPushTok, Constants.PREFERENCES_sharedName);
                if (currentPushTok != "")
                {
                    // A push token already in Preferences wins over the old one.
                    if (Preferences.ContainsKey(Constants.PushTokenPropertyKey, Constants.PREFERENCES_sharedName))
                        LogMessage(CLASS, METHOD, Severity.Info, "Property Constants.PushTokenPropertyKey already set to \"" + MaskForLog(currentPushTok) + "\" when doing Property->Preferences cutover, so not copied over");
                    else
                        Preferences.Set(Constants.PushTokenPropertyKey, currentPushTok, Constants.PREFERENCES_sharedName);
                }


                return true;
            }
            catch (Exception e)
            {
                LogMessage(CLASS, METHOD, Severity.Error, "Exception updating, msg=" + e.Message + ", stack=" + e.StackTrace + ", innerException" + (e.InnerException != null ? e.InnerException.ToString() : "<null>"));
                return false;
            }
        }


        private bool UpgradePreferencsFromXamarinEssentialsToSQLite()
        {
            string METHOD = "UpgradePreferencsFromXamarinEssentialsToSQLite";
            try
            {
                GetUserDemographic();
                long oldFp = Preferences.Get(Constants.FINGERPRINT, -123L, Constants.PREFERENCES_sharedName);
                int oldSwTitrLoc = Preferences.Get(Constants.SWITCH_RESULT, 0, Constants.PREFERENCES_sharedName);
                DateTime oldSync = Preferences.Get(Constants.LAST_SYNC_W_SERVER, DateTime.MinValue, Constants.PREFERENCES_sharedName);
                int oldHbSinceSync = Preferences.Get(Constants.HB_ATTEMPTS_SINCE_SYNC, 0, Constants.PREFERENCES_sharedName);
                String oldPushTok = Preferences.Get(Constants.OldPushTokenPropertyKey, "", Constants.PREFERENCES_sharedName);
                String currentPushTok = Preferences.Get(Constants.PushTokenPropertyKey, "", Constants.PREFERENCES_sharedName);

                LogMessage(CLASS, METHOD, Severity.Info, "Xamarin.Essentials Preferences --> SQLite (1st time this +71 app is run overtop 70 version");
                if (oldFp != -123L)
                    LogMessage(CLASS, METHOD, Severity.Info, $"Copying Properties --> Preferences: appFp\t      ={oldFp}");
                if (oldSwTitrLoc != 0)
                    LogMessage(CLASS, METHOD, Severity.Info, $"Copying Properties --> Preferences: titrLoc     ={oldSwTitrLoc}");
                if (oldSync != DateTime.MinValue)
                    LogMessage(CLASS, METHOD, Severity.Info, $"Copying Properties --> Preferences: lastSync    ={oldSync}");
                if (oldHbSinceSync != 0)
                    LogMessage(CLASS, METHOD, Severity.Info, $"Copying Properties --> Preferences: numHB\t      ={oldHbSinceSync}");
                if (oldPushTok != "")
                    LogMessage(CLASS, METHOD, Severity.Info, "Copying Properties --> Preferences: oldPushToken=" + MaskForLog(oldPushTok));
                if (currentPushTok != "")
                    LogMessage(CLASS, METHOD, Severity.Info, "Copying Properties --> Preferences: pushToken   =" + MaskForLog(currentPushTok));

                if (oldFp != -123L) SetAppPreference_AppFingerPrint(oldFp);
                if (oldSwTitrLoc != 0) SetAppPreference_SwitchTitrateLocationResult(oldSwTitrLoc);
                if (oldSync != DateTime.MinValue) SetAppPreference_LastSyncWithServerUTC(oldSync);
                if (oldHbSinceSync != 0) SetAppPreference_NumHBAttemptsSinceLastSync(oldHbSinceSync);
                if (oldPushTok != "") Preferences.Set(Constants.OldPushTokenPropertyKey, oldPushTok, Constants.PREFERENCES_sharedName);
                if (currentPushTok != "")
                {
                    if (Preferences.ContainsKey(Constants.PushTokenPropertyKey, Constants.PREFERENCES_sharedName))
                        LogMessage(CLASS, METHOD, Severity.Info, "Property Constants.PushTokenPropertyKey already set to \"" + MaskForLog(currentPushTok) + "\" when doing Property->Preferences cutover, so not copied over");
                    else
                        Preferences.Set(Constants.PushTokenPropertyKey, currentPushTok, Constants.PREFERENCES_sharedName);
                }


                return true;
            }
            catch (Exception e)
            {
                LogMessage(CLASS, METHOD, Severity.Error, "Exception updating, msg=" + e.Message + ", stack=" + e.StackTrace + ", innerException" + (e.InnerException != null ? e.InnerException.ToString() : "<null>"));
                return false;
            }
        }

        /// <summary>
        /// Empties every table, including preferences and constants, and logs each count. Each log
        /// call adds a row to PhoneLogMessage, which is not wiped.
        /// </summary>
        public bool WipeUserFromSQLite()
        {
            string METHOD = "WipeUserFromSQLite";
            var num = database.DeleteAll<AppUseDetails>();
            var msg = $"{num} records deleted from AppUseDetails"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<AppUseDaily>();
            msg = $"{num} records deleted from AppUseDaily"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<IDF>();
            msg = $"{num} records deleted from IDF"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<PHE>();
            msg = $"{num} records deleted from PHE"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<PushedBGInfo>();
            msg = $"{num} records deleted from PushedBGInfo"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<BasalDrug>();
            msg = $"{num} records deleted from BasalDrug"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<BolusDrug>();
            msg = $"{num} records deleted from BolusDrug"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<PreMixedDrug>();
            msg = $"{num} records deleted from PreMixedDrug"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<Drug>();
            msg = $"{num} records deleted from Drug"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<WebServiceEndpointsConfig>();
            msg = $"{num} records deleted from WebServiceEndpointsConfig"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<AppPreferences>();
            msg = $"{num} records deleted from AppPreferences"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<DemoScenario>();
            msg = $"{num} records deleted from DemoScenario"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<ConstantSet>();
            msg = $"{num} records deleted from ConstantSet"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<ConstantStringValue>();
            msg = $"{num} records deleted from ConstantStringValue"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<ConstantIntValue>();
            msg = $"{num} records deleted from ConstantIntValue"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<ConstantDoubleValue>();
            msg = $"{num} records deleted from ConstantDoubleValue"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<ConstantBoolValue>();
            msg = $"{num} records deleted from ConstantBoolValue"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<UserDemographic>();
            msg = $"{num} records deleted from UserDemographic"; LogMessage(CLASS, METHOD, Severity.Warn, msg);


            return true;
        }

        public bool WipeConstantSetTables()
        {
            string METHOD = "WipeUserFromSQLite";

            var num = database.DeleteAll<ConstantSet>();
            var msg = $"{num} records deleted from ConstantSet"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<ConstantStringValue>();
            msg = $"{num} records deleted from ConstantStringValue"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<ConstantIntValue>();
            msg = $"{num} records deleted from ConstantIntValue"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<ConstantDoubleValue>();
            msg = $"{num} records deleted from ConstantDoubleValue"; LogMessage(CLASS, METHOD, Severity.Warn, msg);

            num = database.DeleteAll<ConstantBoolValue>();
            msg = $"{num} records deleted from ConstantBoolValue"; LogMessage(CLASS, METHOD, Severity.Warn, msg);


            return true;
        }

        public void ClearIDFAndPHEHistories()
        {
            database.DeleteAll<IDF>();
            database.DeleteAll<PHE>();
        }

        // GetUserDemographic() / AddUserDemographic()
        public UserDemographic GetUserDemographic()
        {
            // Reading the user also refreshes the license level and the cached key fields.
            UserDemographic user = database.Table<UserDemographic>().FirstOrDefault();
            if(user!=null)
            {
                UpdateCurrentLicenseLevel(user.LicenseLevelForDemoTestFunctionality);
                UpdateUserCache(user);
            }
            return user;
        }
        public int AddUserDemographic(UserDemographic user)
        {
            int ret = database.Insert(user);
            if (user!=null)
            {
                UpdateCurrentLicenseLevel(user.LicenseLevelForDemoTestFunctionality);
                UpdateUserCache(user);
            }
            return ret;
        }

        public int UpdateUserDemographic(UserDemographic user)
        {
            int ret = database.Update(user);
            // Caches are refreshed only when a row was actually updated.
            if (user != null && ret!=0)
            {
                UpdateCurrentLicenseLevel(user.LicenseLevelForDemoTestFunctionality);
                UpdateUserCache(user);
            }
            return ret;
        }

        public void DeleteOldUserDemographic()
        {
            database.DeleteAll<UserDemographic>();
            ClearUserCache();
        }

        private void UpdateUserCache(UserDemographic user)
        {
            User_LicenseKey = user.LicenseKey;
            User_ConfirmationCode = user.ConfirmationCode;
            User_SharableUniqueIDForSAASUser = user.SharableUniqueIDForSAASUser;

        }

        private void ClearUserCache()
        {
            User_LicenseKey = String.Empty;
            User_ConfirmationCode = String.Empty;
            User_SharableUniqueIDForSAASUser = String.Empty;
        }


        public int NumHBAttemptsSinceLastSync
        {
            get; private set;
        }
        public int SwitchTitrateLocationResult
        {
            get; private set;
        }



        public int LastLocalIDOfLevel123SentToServer
        {
            get; private set;
        }

        // AppPreferences (AP)
        public int DBVersionAtAppStartup
        {
            get;private set;
        }


        private void UpdateAppPreferencesCache(AppPreferences ap)
        {
            AppFingerprint = ap.AppFingerprint;
            LastSyncWithServerUTC = ap.LastSyncWithServerUTC;
            NumHBAttemptsSinceLastSync = ap.NumHBAttemptsSinceLastSync;
            SwitchTitrateLocationResult = ap.SwitchTitrateLocationResult;
            TellServerAboutUpgrade = ap.TellServerAboutUpgrade;
            AppFingerprintOfLaterInstalledDevice = ap.AppFingerprintOfLaterInstalledDevice;
            LastLocalIDOfLevel123SentToServer = ap.LastLocalIDOfLevel123SendToServer;
        }
        /// <summary>
        /// Ensures exactly one AppPreferences row exists and loads it into the cached properties.
        /// Returns 1 only when a row had to be created.
        /// </summary>
        public int LoadAppPreferencesRecordIntoCache()
        {
            int num = 0;
            if (!TableExists("AppPreferences"))
            {
                database.CreateTable<AppPreferences>();
            }
            if (TableExists("AppPreferences"))
            {
                var count = database.ExecuteScalar<int>("select count(1) From AppPreferences");
                if (count< 1)
                {
                    AppPreferences newAP = new AppPreferences()
                    {
                        AppFingerprint = -123,
                        LastSyncWithServerUTC = DateTime.MinValue,
                        NumHBAttemptsSinceLastSync = 0,
                        SwitchTitrateLocationResult = 0,
                        TellServerAboutUpgrade = "",
                        AppFingerprintOfLaterInstalledDevice = -456,
                        LastLocalIDOfLevel123SendToServer = 0
                    };
                    num = database.Insert(newAP);
                    if(num==1)
                    {
                        UpdateAppPreferencesCache(newAP);
                    }
                }
                else
                {
                    AppPreferences ap = database.Table<AppPreferences>().FirstOrDefault();
                    if(ap!=null)
                    {
                        UpdateAppPreferencesCache(ap);
                    }
                }
            }
            return num;

        }



        /// <summary>
        /// Every AppPreference setter does nothing if the row is missing, so
        /// LoadAppPreferencesRecordIntoCache must run first.
        /// </summary>
        public void SetAppPreference_AppFingerPrint(Int64 fp)
        {
            AppPreferences ap = database.Table<AppPreferences>().FirstOrDefault();
            if (ap != null)
            {
                ap.AppFingerprint= fp;
                database.Update(ap);
                UpdateAppPreferencesCache(ap);
            }
        }
        public void SetAppPreference_LastSyncWithServerUTC(DateTime dtm)
        {
            AppPreferences ap = database.Table<AppPreferences>().FirstOrDefault();
            if (ap != null)
            {
                ap.LastSyncWithServerUTC = dtm;
                database.Update(ap);
                UpdateAppPreferencesCache(ap);
            }
        }
        public void SetAppPreference_NumHBAttemptsSinceLastSync(int num)
        {
            AppPreferences ap = database.Table<AppPreferences>().FirstOrDefault();
            if (ap != null)
            {
                ap.NumHBAttemptsSinceLastSync = num;
                database.Update(ap);
                UpdateAppPreferencesCache(ap);
            }
        }
        public void SetAppPreference_SwitchTitrateLocationResult(int val)
        {
            AppPreferences ap = database.Table<AppPreferences>().FirstOrDefault();
            if (ap != null)
            {
                ap.SwitchTitrateLocationResult = val;
                database.Update(ap);
                UpdateAppPreferencesCache(ap);
            }
        }

        public void SetAppPreference_TellServerAboutUpgrade(String val)
        {
            AppPreferences ap = database.Table<AppPreferences>().FirstOrDefault();
            if (ap != null)
            {
                ap.TellServerAboutUpgrade = val;
                database.Update(ap);
                UpdateAppPreferencesCache(ap);
            }
        }
        public void SetAppPreference_AppFingerprintOfLaterInstalledDevice(Int64 fp)
        {
            AppPreferences ap = database.Table<AppPreferences>().FirstOrDefault();
            if (ap != null)
            {
                ap.AppFingerprintOfLaterInstalledDevice = fp;
                database.Update(ap);
                UpdateAppPreferencesCache(ap);
            }
        }
        public void SetAppPreference_LastLocalIDOfLevel123SendToServer(int id)
        {
            AppPreferences ap = database.Table<AppPreferences>().FirstOrDefault();
            if (ap != null)
            {
                ap.LastLocalIDOfLevel123SendToServer = id;
                database.Update(ap);
                UpdateAppPreferencesCache(ap);
            }
        }

        public IDF GetMostRecentIDF()
        {
            return database.Query<IDF>("select * from IDF where IsIgnoreMe = false order by TimestampStr desc limit 1").FirstOrDefault();
        }

        public List<IDF> GetAllIDFsDesc()
        {
            return database.Query<IDF>("select * from IDF order by TimestampStr desc");
        }

        public List<IDF> GetUnsyncedIDFs()
        {
            long SYNC_TIME_UNSYNCED_TICKS;
            // DateTime.MinValue plus one year is 315360000000000000 ticks. Any sync time before
            // the start of year 2 counts as never synced.
            var v = DateTime.MinValue; v = v.AddYears(1); SYNC_TIME_UNSYNCED_TICKS = v.Ticks;
            var ret= database.Query<IDF>($"select * from IDF where SyncedToServerUTC < {SYNC_TIME_UNSYNCED_TICKS} order by TimestampStr");
            return ret;
        }

        public List<IDF> GetUnsyncedSaaSIDFs()
        {
            long SYNC_TIME_UNSYNCED_TICKS;
            var v = DateTime.MinValue; v = v.AddYears(1); SYNC_TIME_UNSYNCED_TICKS = v.Ticks;
            var ret = database.Query<IDF>($"select * from IDF where SyncedToServerSaaSUTC < {SYNC_TIME_UNSYNCED_TICKS} order by TimestampStr");
            return ret;
        }

        public List<IDF> GetIDFsNotDebugDumped() { return database.Query<IDF>($"select * from IDF where IsSentAsDebugDump = false order by TimestampStr"); }

        public void UpdateIDF(IDF idf)
        {
            idf.RowUpdateDtmUTC_Phone = DateTime.UtcNow;
            database.Update(idf);
        }

        /// <summary>
        /// Keeps only parts that parse as long integers, so only numbers reach the IN list. Other
        /// parts are dropped without notice.
        /// </summary>
        private static string ToSafeIdList(string commaSeparatedIDs)
        {
            if (String.IsNullOrEmpty(commaSeparatedIDs))
                return "";
            var ids = new List<string>();
            foreach (var part in commaSeparatedIDs.Split(','))
            {
                if (long.TryParse(part.Trim(), out long id))
                    ids.Add(id.ToString());
            }
            return String.Join(",", ids);
        }

        /// <summary>
        /// Any SQL error is swallowed and reported as 0 rows.
        /// </summary>
        public int SetIsSendAsDebugDumpFlagOnIDFs(string commaSeparatedIDs)
        {
            int num = 0;
            try
            {
                num = database.Execute("update IDF set IsSentAsDebugDump = 1 where LocalID in (" + ToSafeIdList(commaSeparatedIDs) + ")");
            }
            catch (Exception )
            {
            }
            return num;
        }


        public int AddIDF(IDF idf)
        {
            return database.Insert(idf);
        }

        public List<PHE> GetAllPHEs(bool  includePHEsNotYetFinalized = false)
        {
            var isWaitStr = includePHEsNotYetFinalized ? "" : "where IsWaitToSendBcNotFinalizedYet = false ";
            return database.Query<PHE>($"select * from PHE {isWaitStr}order by TimestampStr desc");
        }
        private List<PHE> GetPHEsNotDebugDumped() { return database.Query<PHE>($"select * from PHE where IsSentAsDebugDump = false order by LocalID"); }
        public List<PHE> GetMostRecentPHEs(double howManyDaysWorth, DateTime fromThisDay)
        {
            // The timestamps are compared as text. This works because the fixed yyyy-MM-dd
            // HH:mm:ss format sorts in time order.
            var fromstr = fromThisDay.AddDays(-howManyDaysWorth).ToString("yyyy-MM-dd HH:mm:ss");
            var tostr = fromThisDay.ToString("yyyy-MM-dd HH:mm:ss");
            var isWaitStr = " and IsWaitToSendBcNotFinalizedYet == false";
            var qstr = "select * from PHE where TimestampStr >= '" + fromstr + "' and TimestampStr <= '" + tostr + "'" + isWaitStr + " order by TimestampStr desc";
            return database.Query<PHE>(qstr).ToList();
        }

        public PHE GetMostRecentPHE()
        {
            return database.Query<PHE>("select * from PHE where IsWaitToSendBcNotFinalizedYet = 0 order by TimestampStr desc limit 1").FirstOrDefault();
        }

        public PHE GetMostRecentPHEForEvent(PatientHistoryEventType patientHistoryEvent, bool ignoreLowGlucose)
        {
            string qstr = "";
            // Glucose below 60 is left out when ignoreLowGlucose is true.
            if (ignoreLowGlucose)
                qstr= $"Select * from PHE where EventType = {(int)patientHistoryEvent} and Glucose >= {Constants.LowGlucoseThreshold_InMgDL} and IsWaitToSendBcNotFinalizedYet = false order by TimestampStr desc limit 1";
            else
                qstr = $"Select * from PHE where EventType = {(int)patientHistoryEvent} and IsWaitToSendBcNotFinalizedYet = false order by TimestampStr desc limit 1";

            return database.Query<PHE>(qstr).FirstOrDefault();
        }

        public List<PHE> GetPHEsOfEventTypeAndOnOrAfterTimestamp(PatientHistoryEventType eventType, DateTime timestamp)
        {
            string IGNORE_WORKING_PHE_STATE = "and IsWaitToSendBcNotFinalizedYet = false ";

            var tstr = timestamp.ToString("yyyy-MM-dd HH:mm:ss");
            var qstr = $"select * from PHE where EventType = {(int)eventType} and TimestampStr >= '{tstr}'{IGNORE_WORKING_PHE_STATE}order by TimestampStr";
            var query = database.Query<PHE>(qstr);
            return query;
        }

        public PHE GetPHEThatCameFromPushGlucose1up(int PushGlucose1up)
        {
            string IGNORE_WORKING_PHE_STATE = "and IsWaitToSendBcNotFinalizedYet = false ";
            var qstr = $"select * from PHE where PushGlucose1up = {PushGlucose1up} {IGNORE_WORKING_PHE_STATE}";
            return database.Query<PHE>(qstr).FirstOrDefault();
        }


        public int AddPHE(PHE phe)
        {
            return database.Insert(phe);
        }

        public void UpdatePHE(PHE phe)
        {
            phe.RowUpdateDtmUTC_Phone = DateTime.UtcNow;
            database.Update(phe);
        }

        public int SetIsSendAsDebugDumpFlagOnPHEs(string commaSeparatedIDs)
        {
            int num = 0;
            try
            {
                num = database.Execute("update PHE set IsSentAsDebugDump = 1 where LocalID in (" + ToSafeIdList(commaSeparatedIDs) + ")");
            }
            catch (Exception )
            {
            }
            return num;
        }

        public void DeletePHE(PHE phe)
        {
            database.Delete(phe);
        }

        public List<PHE> GetUnsyncedPHEs()
        {
            long SYNC_TIME_UNSYNCED_TICKS;
            var v = DateTime.MinValue; v = v.AddYears(1); SYNC_TIME_UNSYNCED_TICKS = v.Ticks;
            string IGNORE_WORKING_PHE_STATE = "and IsWaitToSendBcNotFinalizedYet = false ";
            return database.Query<PHE>($"select * from PHE where HasBeenUsedWithUpdateDosage = true and SyncedToServerUTC < {SYNC_TIME_UNSYNCED_TICKS} {IGNORE_WORKING_PHE_STATE}order by TimestampStr");
        }

        public List<PHE> GetUnTitratedPHEs()
        {
            string IGNORE_WORKING_PHE_STATE = "and IsWaitToSendBcNotFinalizedYet = false ";
            return database.Query<PHE>("select * from PHE where HasBeenUsedWithUpdateDosage = false " + IGNORE_WORKING_PHE_STATE + "order by TimestampStr");
        }

        public int MarkAllWaitForFinalizationPHEsAsNowFinal()
        {
            int num = 0;
            try
            {
                num = database.Execute("update PHE set IsWaitToSendBcNotFinalizedYet = 0 where IsWaitToSendBcNotFinalizedYet = 1");
            }
            catch (Exception )
            {
            }
            return num;
        }

        public List<Drug> GetAllDrugs()
        {
            return database.Table<Drug>().ToList();
        }

        public List<BasalDrug> GetAllBasalDrugs()
        {
            return database.Table<BasalDrug>().ToList();
        }
        public List<BolusDrug> GetAllBolusDrugs()
        {
            return database.Table<BolusDrug>().ToList();
        }
        public List<PreMixedDrug> GetAllPreMixedDrugs()
        {
            return database.Table<PreMixedDrug>().ToList();
        }

        public Drug GetDrug(string DrugName)
        {
            return database.Query<Drug>("select * from Drug where Name = ?", DrugName).FirstOrDefault();
        }

        /// <summary>
        /// Looks up by Drug1up, inserting or renaming as needed. Any exception leaves drug as it
        /// was, possibly null.
        /// </summary>
        public Drug EnsureDrugInDB(int drug1up, string drugName)
        {
            Drug drug = null;
            try
            {
                drug = database.Query<Drug>($"select * from Drug where Drug1up = {drug1up}").FirstOrDefault();
                if (drug == null)
                {
                    Drug newDrug = new Drug() { Drug1up = drug1up, Name = drugName };
                    var num = database.Insert(newDrug);
                    if (num == 1)
                    {
                        LogMessage(CLASS, "EnsureDrugInDB", Severity.Info, $"Loaded Drug1up={drug1up}, Name={drugName} into SQLite");
                        drug = database.Query<Drug>($"select * from Drug where Drug1up = {drug1up}").FirstOrDefault();
                    }
                }
                else
                {
                    if (!drug.Name.Equals(drugName))
                    {
                        var num = database.Execute("update Drug set Name = ? where Drug1up = ?", drugName, drug1up);
                    }
                }
            }
            catch
            {
            }
            return drug;
        }

        public BasalDrug EnsureBasalDrugInDB(int basalDrug1up, int drug1up)
        {
            BasalDrug drug = null;
            try
            {
                drug = database.Query<BasalDrug>($"select * from BasalDrug where BasalDrug1up = {basalDrug1up}").FirstOrDefault();
                if (drug == null)
                {
                    BasalDrug newDrug = new BasalDrug() { BasalDrug1up = basalDrug1up, Drug1up = drug1up };
                    var num = database.Insert(newDrug);
                    if (num == 1)
                    {
                        LogMessage(CLASS, "EnsureBasalDrugInDB", Severity.Info, $"Loaded BasalDrug1up={basalDrug1up}, Drug1up={drug1up} into SQLite");
                        drug = database.Query<BasalDrug>($"select * from BasalDrug where BasalDrug1up = {basalDrug1up}").FirstOrDefault();
                    }
                }
                else
                {
                    if (drug.Drug1up != drug1up)
                    {
                        var num = database.Execute($"update BasalDrug set Drug1up = '{drug1up}' where BasalDrug1up = {basalDrug1up}");
                    }
                }
            }
            catch
            {
            }
            return drug;
        }
        public BolusDrug EnsureBolusDrugInDB(int bolusDrug1up, int drug1up)
        {
            BolusDrug drug = null;
            try
            {
                drug = database.Query<BolusDrug>($"select * from BolusDrug where BolusDrug1up = {bolusDrug1up}").FirstOrDefault();
                if (drug == null)
                {
                    BolusDrug newDrug = new BolusDrug() { BolusDrug1up = bolusDrug1up, Drug1up = drug1up };
                    var num = database.Insert(newDrug);
                    if (num == 1)
                    {
                        LogMessage(CLASS, "EnsureBolusDrugInDB", Severity.Info, $"Loaded BolusDrug1up={bolusDrug1up}, Drug1up={drug1up} into SQLite");
                        drug = database.Query<BolusDrug>($"select * from BolusDrug where BolusDrug1up = {bolusDrug1up}").FirstOrDefault();
                    }
                }
                else
                {
                    if (drug.Drug1up != drug1up)
                    {
                        var num = database.Execute($"update BolusDrug set Drug1up = '{drug1up}' where BolusDrug1up = {bolusDrug1up}");
                    }
                }
            }
            catch
            {
            }
            return drug;
        }
        public PreMixedDrug EnsurePreMixedDrugInDB(int preMixedDrug1up, int drug1up)
        {
            PreMixedDrug drug = null;
            try
            {
                drug = database.Query<PreMixedDrug>($"select * from PreMixedDrug where PreMixedDrug1up = {preMixedDrug1up}").FirstOrDefault();
                if (drug == null)
                {
                    PreMixedDrug newDrug = new PreMixedDrug() { PreMixedDrug1up = preMixedDrug1up, Drug1up = drug1up };
                    var num = database.Insert(newDrug);
                    if (num == 1)
                    {
                        LogMessage(CLASS, "EnsurePreMixedDrugInDB", Severity.Info, $"Loaded PreMixedDrug1up={preMixedDrug1up}, Drug1up={drug1up} into SQLite");
                        drug = database.Query<PreMixedDrug>($"select * from PreMixedDrug where PreMixedDrug1up = {preMixedDrug1up}").FirstOrDefault();
                    }
                }
                else
                {
                    if (drug.Drug1up != drug1up)
                    {
                        var num = database.Execute($"update PreMixedDrug set Drug1up = '{drug1up}' where PreMixedDrug1up = {preMixedDrug1up}");
                    }
                }
            }
            catch
            {
            }
            return drug;
        }

        /// <summary>
        /// The parent Drug row is ensured before the typed drug that refers to it.
        /// </summary>
        public BasalDrug EnsureBasalDrugInDB(int basalDrug1up, int drug1up, string drugName)
        {
            EnsureDrugInDB(drug1up, drugName);
            return EnsureBasalDrugInDB(basalDrug1up, drug1up);
        }
        public BolusDrug EnsureBolusDrugInDB(int bolusDrug1up, int drug1up, string drugName)
        {
            EnsureDrugInDB(drug1up, drugName);
            return EnsureBolusDrugInDB(bolusDrug1up, drug1up);
        }
        public PreMixedDrug EnsurePreMixedDrugInDB(int preMixedDrug1up, int drug1up, string drugName)
        {
            EnsureDrugInDB(drug1up, drugName);
            return EnsurePreMixedDrugInDB(preMixedDrug1up, drug1up);
        }

        public List<DemoScenario> GetAllDemoScenario()
        {
            return database.Table<DemoScenario>().ToList();
        }


        public int AddDemoScenario(DemoScenario demoScenario)
        {
            return database.Insert(demoScenario);
        }

        public PushedBGInfo GetPushedBGInfo(int PushGlucose1up)
        {
            PushedBGInfo bginfo = database.Query<PushedBGInfo>($"select * from PushedBGInfo where PushGlucose1up = {PushGlucose1up}").FirstOrDefault();
            return bginfo;
        }

        public int AddPushedBGInfo(PushedBGInfo bginfo)
        {
            return database.Insert(bginfo);
        }

        public int UpdatePushedBGInfo(PushedBGInfo bginfo)
        {
            return database.Update(bginfo);
        }

        public List<PushedBGInfo> GetAllPushedBGInfo()
        {
            return database.Table<PushedBGInfo>().ToList();
        }

        public int SetIsSendAsDebugDumpFlagOnPushedBGInfos(string commaSeparatedIDs)
        {
            int num = 0;
            try
            {
                num = database.Execute("update PushedBGInfo set IsSentAsDebugDump = 1 where PushGlucose1up in (" + ToSafeIdList(commaSeparatedIDs) + ")");
            }
            catch (Exception )
            {
            }
            return num;
        }


        public List<PushedBGInfo> GetPushedBGInfosNotDumped()
        {
            return database.Query<PushedBGInfo>($"select * from PushedBGInfo where IsSentAsDebugDump = false order by PushGlucose1up");
        }

        public void DeleteOldPushedBGInfo()
        {
            database.DeleteAll<PushedBGInfo>();
        }


        /// <summary>
        /// Applies a new level. Bit LOGBIT_TruncateLog empties the log and is then cleared, so it
        /// is never kept.
        /// </summary>
        private void UpdateCurrentLicenseLevel(int newLevel)
        {
            const string METHOD = "UpdateCurrentLicenseLevel";
            if((newLevel & UserDTO.LOGBIT_TruncateLog)>0)
            {
                PruneLogMessagesTable(0);
                Log(CLASS, METHOD, Severity.Warn, "Truncated the log b/c received trucate bit (#31)");
                newLevel ^= UserDTO.LOGBIT_TruncateLog;
            }
            string autobumpStr = "";
            // If no log bits are set, the current log bits are carried over, so a level without
            // log bits never turns logging off.
            if ((newLevel & UserDTO.LOGBIT_AllBits) == 0)
            {
                autobumpStr = $", auto-bumped from {newLevel}";
                newLevel |= (_currentLicenseLevel & UserDTO.LOGBIT_AllBits);
            }
            if(_currentLicenseLevel==newLevel)
            {
                return; // no change
            }
            string newStr = $"License level {_currentLicenseLevel}-->{newLevel} {autobumpStr}";
            int mask = UserDTO.LOGBIT_AllBits;
            int current = _currentLicenseLevel & mask;
            int newBits = newLevel & mask;
            // Within the mask, turnOff is the bits that were set and are now clear, and turnOn is
            // the reverse. For example, current 0b0110 and new 0b0011 give off 0b0100 and on
            // 0b0001.
            int turnOff = current & (newBits ^ mask);
            int turnOn = newBits & (current ^ mask);
            newStr += $"Turn OFF {turnOff:X}, Turn ON {turnOn:X} (Off={UserDTO.FormatLogBits(turnOff)}, On={UserDTO.FormatLogBits(turnOn)}))";
            Log(CLASS, METHOD, Severity.Info, newStr);

            _currentLicenseLevel = newLevel;
        }


        // Log
        public int Log(string className, string methodName, Severity severity, String message) { return LogMessage(className, methodName, severity, message); }

        /// <summary>
        /// Writes only when the bit is enabled in the current level, and returns 0 rows otherwise.
        /// </summary>
        public int LogIf(int aBit, string className, string methodName, Severity severity, String message) { return ((aBit & _currentLicenseLevel) == 0) ? 0 : LogMessage(className, methodName, severity, message); }


        public int LogDebugIf(int aBit, string className, string methodName, String message) { return ((aBit & _currentLicenseLevel) == 0) ? 0 : LogMessage(className, methodName, Severity.Debug, message); }

        public int LogInfoIf(int aBit, string className, string methodName, String message) { return ((aBit & _currentLicenseLevel) == 0) ? 0 : LogMessage(className, methodName, Severity.Info, message); }

        public int LogWarnIf(int aBit, string className, string methodName, String message) { return ((aBit & _currentLicenseLevel) == 0) ? 0 : LogMessage(className, methodName, Severity.Warn, message); }

        public int LogDebug(string className, string methodName, String message) { return LogMessage(className, methodName, Severity.Debug, message); }
        
        public int LogInfo(string className, string methodName, String message) { return LogMessage(className, methodName, Severity.Info, message); }

        public int LogWarn(string className, string methodName, String message) { return LogMessage(className, methodName, Severity.Warn, message); }

        public int LogError(string className, string methodName, String message) { return LogMessage(className, methodName, Severity.Error, message); }

        public int LogCritical(string className, string methodName, String message) { return LogMessage(className, methodName, Severity.Critical, message); }

        public int LogFatal(string className, string methodName, String message) { return LogMessage(className, methodName, Severity.Fatal, message); }

        public int LogMessage(string className, string methodName, Severity severity, String message)
        {
            PhoneLogMessage logMessage = new PhoneLogMessage()
            {
                SentToServer = false,
                AppFingerprint = AppFingerprint,
                TimestampUTC = DateTime.UtcNow,
                ClassName = className, MethodName = methodName, Severity = (int)severity, Message = message,
            };

            int ret = database.Insert(logMessage);
            DBG_HEARTBEAT($"LogMessage {ret} saved: {logMessage}");
            return ret;
        }

        private void DBG_HEARTBEAT(string msg)
        {
        }

        public List<PhoneLogMessage> GetAllLogMessages()
        {
            return database.Query<PhoneLogMessage>("select * from PhoneLogMessage order by TimestampUtcStr").ToList();
        }

        public List<PhoneLogMessage> GetAllLogMessagesOfLevel123NotYetSent()
        {
            // Continues after the last ID already sent. Severity 3 and below means levels 1, 2 and
            // 3.
            int startingID = LastLocalIDOfLevel123SentToServer;
            return database.Query<PhoneLogMessage>($"select * from PhoneLogMessage where LocalID > {startingID} and Severity <= 3 order by TimestampUtcStr").ToList();
        }


        public int DeleteLogMessagesAtOrBelowThisID(int maxIDtoDelete)
        {
            return database.Execute($"delete from PhoneLogMessage where LocalID <= {maxIDtoDelete}");
        }

        /// <summary>
        /// Keeps roughly the newest maxRowsToKeep rows, counted by LocalID rather than by row
        /// count. For example, with max ID 1000 and keep 200, rows with ID 800 and below go. With
        /// keep 0, every row goes.
        /// </summary>
        public int PruneLogMessagesTable(int maxRowsToKeep)
        {
            int numDeleted = 0;
            int lastLocalID = database.ExecuteScalar<int>($"select coalesce(max(LocalID),0) from PhoneLogMessage");
            if (lastLocalID < maxRowsToKeep)
                return numDeleted;

            int maxIDtoDelete = lastLocalID - maxRowsToKeep;
            int firstLocalID = database.ExecuteScalar<int>($"select coalesce(min(LocalID),0) from PhoneLogMessage");
            // Skips the delete when nothing lies at or below the cutoff.
            if (firstLocalID <= maxIDtoDelete)
            {
                numDeleted = DeleteLogMessagesAtOrBelowThisID(maxIDtoDelete);
            }
            return numDeleted;
        }



        /// <summary>
        /// Builds a bundle of the requested subsets under a rough byte budget, and records in
        /// itemsNotSentBits every subset that was cut short or skipped.
        /// </summary>
        public PhoneAppDatabaseDTO GetEntireDBDTO(int subset)
        {
            var appVersion = DependencyService.Get<IAppVersion>();
            String platform = Device.RuntimePlatform.ToLower() + ", " + (appVersion?.HostPhoneEnvironment.ToLower() ?? "kitkat 4.4");
            // The budget is checked before each item is added, never after, so the last item taken
            // can push it below zero; every later subset then sees a negative budget and is
            // skipped.
            var toDumpSize = 187500;
            // Some platform strings get a smaller budget of 56000 instead of 187500.
            if (platform.Contains("kitkat") || (platform.Contains("android")&&platform.Contains("4.4.") || platform.Contains("android, manufacturer=unknown, model=android sdk built for x86_64, version=lollipop, versionrelease=5.0.2")))
            {
                toDumpSize = 56000;
            }
            int itemsNotSentBits = 0;

            List<long> appFingerprints = null;
            // Maps each distinct app fingerprint to a small index shared by IDFs, PHEs and log
            // rows. For fingerprints A, B, A the DTOs carry 0, 1, 0, and appFingerprints ends as
            // [A, B].
            Dictionary<long, int> appFingerprintDictToNormalize = new Dictionary<long, int>();
            int nextNormalized = 0;
            int nextNormalizedFromIdfToPhe = 0;
            List<IDFdto> normalizedIdfs = null;
            // Maps an IDF key to its position in normalizedIdfs, so a PHE can point at an IDF by
            // index instead of embedding it.
            Dictionary<long, int> idfKeyDict = new Dictionary<long, int>();

            // do IDF's first, then PHE's and have them match when they can.
            if ((subset & UserDTO.SUBSET_IDF) > 0 || (subset & UserDTO.SUBSET_IDF_ALL) > 0)
            {
                normalizedIdfs = new List<IDFdto>();
                var q = (subset & UserDTO.SUBSET_IDF_ALL) > 0 ? GetAllIDFsDesc() : GetIDFsNotDebugDumped();
                foreach (var idf in q)
                {
                    if (toDumpSize < 0)
                    {
                        itemsNotSentBits |= UserDTO.SUBSET_IDF;
                        break;
                    }
                    IDFdto aDto = new IDFdto(idf);
                    int n = -123;
                    if (appFingerprintDictToNormalize.TryGetValue(aDto.F, out int v))
                    {
                        n = v;
                    }
                    else
                    {
                        appFingerprintDictToNormalize.Add(aDto.F, nextNormalized);
                        n = nextNormalized++;
                    }
                    aDto.F = n;
                    normalizedIdfs.Add(aDto);

                    toDumpSize -= IDFdto.TYPICAL_BYTES_ON_WIRE;

                    // The dictionary Add throws if two rows share a Key, since every IDF is added
                    // without checking first.
                    long key = idf.Key;
                    idfKeyDict.Add(key, nextNormalizedFromIdfToPhe);
                    nextNormalizedFromIdfToPhe++;
                }
            }

            List<PHEdto> phes = new List<PHEdto>();
            // IDFs reached only through a PHE are added after the first pass.
            // numIDFsInNormalizedIdfs still counts only the first pass, so entries at that index
            // and above came from PHEs.
            int howManyIdfsInNormalizedIdfs = nextNormalizedFromIdfToPhe;
            if ((subset & UserDTO.SUBSET_PHE) > 0 || (subset & UserDTO.SUBSET_PHE_ALL) > 0)
            {
                if (toDumpSize < 0)
                {
                    itemsNotSentBits |= UserDTO.SUBSET_PHE;
                }
                else
                {
                    List<PHE> q = (subset & UserDTO.SUBSET_PHE_ALL) > 0 ? GetAllPHEs(true) : GetPHEsNotDebugDumped();
                    if (normalizedIdfs == null)
                    {
                        normalizedIdfs = new List<IDFdto>();
                    }
                    foreach (PHE phe in q)
                    {
                        if (toDumpSize < 0)
                        {
                            itemsNotSentBits |= UserDTO.SUBSET_PHE;
                            break;
                        }
                        PHEdto aDto = new PHEdto(phe);
                        if (phe.MyAIDF == null)
                        {
                            // -1 means the PHE has no linked IDF.
                            aDto.I = -1;
                        }
                        else
                        {
                            long key = phe.MyAIDF.Key;
                            if (idfKeyDict.TryGetValue(key, out int v))
                            {
                                aDto.I = v;
                            }
                            else
                            {
                                IDFdto ddto = new IDFdto(phe.MyAIDF);
                                int n = -123;
                                if (appFingerprintDictToNormalize.TryGetValue(ddto.F, out int v1))
                                {
                                    n = v1;
                                }
                                else
                                {
                                    appFingerprintDictToNormalize.Add(ddto.F, nextNormalized);
                                    n = nextNormalized++;
                                }
                                ddto.F = n;
                                normalizedIdfs.Add(ddto);
                                idfKeyDict.Add(key, howManyIdfsInNormalizedIdfs);
                                aDto.I = howManyIdfsInNormalizedIdfs;
                                howManyIdfsInNormalizedIdfs++;
                            }
                        }

                        int m = -123;
                        if (appFingerprintDictToNormalize.TryGetValue(aDto.F, out int v2))
                        {
                            m = v2;
                        }
                        else
                        {
                            appFingerprintDictToNormalize.Add(aDto.F, nextNormalized);
                            m = nextNormalized++;
                        }
                        aDto.F = m;
                        phes.Add(aDto);
                        toDumpSize -= PHEdto.TYPICAL_BYTES_ON_WIRE;
                    }
                }
            }
            List<BGdto> pushedBGinfos = null;
            if ((subset & UserDTO.SUBSET_PUSHED_BG) > 0 || (subset & UserDTO.SUBSET_PUSHED_BG_ALL) > 0)
            {
                if (toDumpSize < 0)
                {
                    itemsNotSentBits |= UserDTO.SUBSET_PUSHED_BG;
                }
                else
                {
                    pushedBGinfos = new List<BGdto>();
                    var q = (subset & UserDTO.SUBSET_PUSHED_BG_ALL) > 0 ? GetAllPushedBGInfo() : GetPushedBGInfosNotDumped();
                    foreach (PushedBGInfo bg in q)
                    {
                        if (toDumpSize < 0)
                        {
                            itemsNotSentBits |= UserDTO.SUBSET_PUSHED_BG;
                            break;
                        }
                        BGdto bgDto = new BGdto(bg);
                        pushedBGinfos.Add(bgDto);
                        toDumpSize -= BGdto.TYPICAL_BYTES_ON_WIRE;
                    }
                }
            }

            List<String> classListNew = null;
            List<String> methodListNew = null;
            List<String> messageListNew = null;
            List<PhLogDTO> loggedMessagesNew = null;
            if ((subset & UserDTO.SUBSET_MSG_LOG) > 0 || (subset & UserDTO.SUBSET_MSG_LOG_1Fat2Crit3Err) > 0)
            {
                if (toDumpSize < 0)
                {
                    // The SUBSET_MSG_LOG_1Fat2Crit3Err bit is left out here on purpose, as the
                    // comment says.
                    itemsNotSentBits |= subset & UserDTO.SUBSET_MSG_LOG; // don't include MsgLog1F2C3E, as value will always be dumped (the truncated size of Errs=3)
                }
                else
                {
                    List<PhoneLogMessage> loggedMsgs;
                    if ((subset & UserDTO.SUBSET_MSG_LOG) > 0)
                        loggedMsgs = GetAllLogMessages();
                    else
                        loggedMsgs = GetAllLogMessagesOfLevel123NotYetSent();
                    // Lookups ignore case, so strings that differ only in case share one index and
                    // the first spelling seen is the one sent.
                    var classDict = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    var methodDict = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    var messageDict = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    int nextClassVal = 0;
                    int nextMethodVal = 0;
                    int nextMessageVal = 0;

                    loggedMessagesNew = new List<PhLogDTO>();
                    foreach (var msg in loggedMsgs)
                    {
                        if (toDumpSize < 0)
                        {
                            itemsNotSentBits |= UserDTO.SUBSET_MSG_LOG;
                            break;
                        }
                        int curNormalized = -123;
                        if (classDict.TryGetValue(msg.ClassName, out int v))
                        {
                            curNormalized = v;
                        }
                        else
                        {
                            // Each new string is charged 3 bytes plus its length, once. Later rows
                            // that repeat it cost only their index.
                            toDumpSize -= 3 + msg.ClassName.Length;
                            classDict.Add(msg.ClassName, nextClassVal);
                            curNormalized = nextClassVal++;
                        }
                        int curNormalizedMethod = -123;
                        if (methodDict.TryGetValue(msg.MethodName, out int v1))
                        {
                            curNormalizedMethod = v1;
                        }
                        else
                        {
                            toDumpSize -= 3 + msg.MethodName.Length;
                            methodDict.Add(msg.MethodName, nextMethodVal);
                            curNormalizedMethod = nextMethodVal++;
                        }
                        int curNormalizedMessage = -123;
                        if (messageDict.TryGetValue(msg.Message, out int v2))
                        {
                            curNormalizedMessage = v2;
                        }
                        else
                        {
                            toDumpSize -= 3 + msg.Message.Length;
                            messageDict.Add(msg.Message, nextMessageVal);
                            curNormalizedMessage = nextMessageVal++;
                        }
                        PhLogDTO logDto = new PhLogDTO(msg);

                        int normalizedAppFP = -123;
                        if (appFingerprintDictToNormalize.TryGetValue(logDto.F, out int v3))
                        {
                            normalizedAppFP = v3;
                        }
                        else
                        {
                            // A new fingerprint is charged 8+4+1+4+2 = 19 bytes.
                            toDumpSize -= 8 + 4 + 1 + 4 + 2;
                            appFingerprintDictToNormalize.Add(msg.AppFingerprint, nextNormalized);
                            normalizedAppFP = nextNormalized++;
                        }

                        logDto.F = normalizedAppFP;
                        logDto.SetClassMethodStringSeverity(curNormalized, curNormalizedMethod, curNormalizedMessage, msg.Severity);

                        loggedMessagesNew.Add(logDto);
                        toDumpSize -= PhLogDTO.TYPICAL_BYTES_ON_WIRE;
                        // Stops as soon as any string table reaches its PhLogDTO maximum, so no
                        // index can go past what the DTO allows.
                        if (nextClassVal == PhLogDTO.MAX_CLASS_STRINGS || nextMethodVal == PhLogDTO.MAX_METHOD_STRINGS || nextMessageVal == PhLogDTO.MAX_MESSAGE_STRINGS)
                        {
                            break;
                        }
                    }

                    // Turns each dictionary back into a list where position equals the assigned
                    // index. Filling with "" first lets the entries be set by index in any order.
                    classListNew = new List<string>(classDict.Count);
                    for (int n = 0; n < classDict.Count; n++)
                    {
                        classListNew.Add("");
                    }
                    foreach (KeyValuePair<string, int> keypairs in classDict)
                    {
                        classListNew[keypairs.Value] = keypairs.Key;
                    }

                    methodListNew = new List<string>(methodDict.Count);
                    for (int n = 0; n < methodDict.Count; n++)
                    {
                        methodListNew.Add("");
                    }
                    foreach (KeyValuePair<string, int> keypairs in methodDict)
                    {
                        methodListNew[keypairs.Value] = keypairs.Key;
                    }

                    messageListNew = new List<string>(messageDict.Count);
                    for (int n = 0; n < messageDict.Count; n++)
                    {
                        messageListNew.Add("");
                    }
                    foreach (KeyValuePair<string, int> keypairs in messageDict)
                    {
                        messageListNew[keypairs.Value] = keypairs.Key;
                    }
                }
            }

            List<UserDemographic> userDemographics = null;
            if ((subset & UserDTO.SUBSET_DEMOGRAPHIC) > 0)
            {
                userDemographics = database.Table<UserDemographic>().ToList();
                // Demographics are always included when asked for, even with no budget left, and
                // are charged a flat 600 bytes.
                toDumpSize -= 600;
            }

            List<Drug> drugs = null;
            List<BasalDrug> basalDrugs = null;
            List<BolusDrug> bolusDrugs = null;
            List<PreMixedDrug> preMixedDrugs = null;
            if ((subset & UserDTO.SUBSET_DRUG) > 0)
            {
                if (toDumpSize < 0)
                {
                    itemsNotSentBits |= UserDTO.SUBSET_DRUG;
                }
                else
                {
                    drugs = GetAllDrugs();
                    basalDrugs = GetAllBasalDrugs();
                    bolusDrugs = GetAllBolusDrugs();
                    preMixedDrugs = GetAllPreMixedDrugs();
                    toDumpSize -= 1200;
                }
            }

            List<ADdto> appUseDaily = null;
            if ((subset & UserDTO.SUBSET_APP_USE_DAILY) > 0 || (subset & UserDTO.SUBSET_APP_USE_DAILY_ALL) > 0)
            {
                if (toDumpSize < 0)
                {
                    itemsNotSentBits |= UserDTO.SUBSET_APP_USE_DAILY;
                }
                else
                {
                    bool all = ((subset & UserDTO.SUBSET_APP_USE_DAILY_ALL) > 0);
                    var aus = all ? GetAllAppUseDaily() : GetAppUseDailyNotSentToServer();
                    appUseDaily = new List<ADdto>(aus.Count);
                    foreach (var au in aus)
                    {
                        if (toDumpSize < 0)
                        {
                            itemsNotSentBits |= UserDTO.SUBSET_APP_USE_DAILY;
                            break;
                        }
                        if (!all)
                        {
                            // Only a sent time before the year 2000 counts as unsent.
                            if (au.SentToServerUTC.Year >= 2000)
                            {
                                continue;
                            }
                        }
                        appUseDaily.Add(new ADdto(au));
                        toDumpSize -= ADdto.TYPICAL_BYTES_ON_WIRE;
                    }
                }
            }

            List<AUdto> appUseDetails = null;
            if ((subset & UserDTO.SUBSET_APP_USE_DETAIL) > 0)
            {
                var aus = GetAllAppUseDetailsThatAreAggregated();
                if (toDumpSize < 0)
                {
                    itemsNotSentBits |= UserDTO.SUBSET_APP_USE_DETAIL;
                }
                else
                {
                    appUseDetails = new List<AUdto>(aus.Count);
                    foreach (var au in aus)
                    {
                        var dto = new AUdto(au);
                        // Only detail records whose B and E are both above 60000000000000 are
                        // sent. The others are skipped without using any budget.
                        if (60000000000000L < dto.B && 60000000000000L < dto.E)
                        {
                            if (toDumpSize < 0)
                            {
                                itemsNotSentBits |= UserDTO.SUBSET_APP_USE_DETAIL;
                                break;
                            }
                            appUseDetails.Add(dto);
                            toDumpSize -= AUdto.TYPICAL_BYTES_ON_WIRE;
                        }
                    }
                    aus = null;
                }
            }

            // appFingerprints[i] holds the real fingerprint for normalized index i, filled in the
            // same way as the string tables.
            appFingerprints = new List<long>(appFingerprintDictToNormalize.Count);
            for (int n = 0; n < appFingerprintDictToNormalize.Count; n++)
            {
                appFingerprints.Add(0L);
            }
            foreach (KeyValuePair<long, int> keypairs in appFingerprintDictToNormalize)
            {
                appFingerprints[keypairs.Value] = keypairs.Key;
            }

            PhoneAppDatabaseDTO ret = new PhoneAppDatabaseDTO()
            { appFingerprints=appFingerprints,
              userDemographics = userDemographics, drugs = drugs, basalDrugs = basalDrugs, bolusDrugs = bolusDrugs, preMixedDrugs = preMixedDrugs,
              phes = phes, normalizedIdfs = normalizedIdfs, numIDFsInNormalizedIdfs = nextNormalizedFromIdfToPhe, pushedBGinfos = pushedBGinfos,
              classList = classListNew, methodList = methodListNew, messageList = messageListNew, loggedMessages = loggedMessagesNew,
              appUseDetails = appUseDetails, appUseDaily = appUseDaily,
              };
            ret.itemsNotSentBits = itemsNotSentBits;
            return ret;
        }


        public class PhoneAppDatabaseDTO
        {
            public List<string> classList; // subset phonelog
            public List<string> methodList; // subset phonelog
            public List<string> messageList; // subset phonelog
            public List<PhLogDTO> loggedMessages; // subset phonelog

            public List<long> appFingerprints;
            public List<AUdto> appUseDetails;
            public List<ADdto> appUseDaily;
            public List<UserDemographic> userDemographics;
            public List<Drug> drugs;
            public List<BasalDrug> basalDrugs;
            public List<BolusDrug> bolusDrugs;
            public List<PreMixedDrug> preMixedDrugs;
            public List<PHEdto> phes;
            public List<IDFdto> normalizedIdfs;
            public int numIDFsInNormalizedIdfs;
            public List<BGdto> pushedBGinfos;

            public int itemsNotSentBits;
            public int bitsServerRequested;
        }

        /// <summary>
        /// With the default of Int32.MaxValue every subset bit is set, so everything is bundled
        /// within the budget.
        /// </summary>
        public string SerializeEntireDB(int subset = Int32.MaxValue) { return JsonConvert.SerializeObject(GetEntireDBDTO(subset)); }




        // Common
        public int AddConstantSet(ConstantSet cs)
        {
            return database.Insert(cs);
        }

        public int AddConstantStringValue(ConstantStringValue stringVal)
        {
            return database.Insert(stringVal);
        }

        public int AddConstantIntValue(ConstantIntValue intVal)
        {
            return database.Insert(intVal);
        }
        public int AddConstantDoubleValue(ConstantDoubleValue doubleVal)
        {
            return database.Insert(doubleVal);
        }
        public int AddConstantBoolValue(ConstantBoolValue boolVal)
        {
            return database.Insert(boolVal);
        }
        public List<ConstantSet> GetAllConstantSetsByDisplayOrder()
        {
            return database.Table<ConstantSet>().OrderBy(cs => cs.DisplayOrder).ToList();
        }
        public ConstantSet GetConstantSet(int constantSetID)
        {
            return database.Query<ConstantSet>($"select * from ConstantSet where ConstantSetID = '{constantSetID}'").FirstOrDefault();
        }
        public List<ConstantStringValue> GetConstantStringValueBySetID(int constantSetID)
        {
            return database.Table<ConstantStringValue>().Where(w => w.ConstantSetID == constantSetID).ToList();
        }
        public List<ConstantIntValue> GetConstantIntValueBySetID(int constantSetID)
        {
            return database.Table<ConstantIntValue>().Where(w => w.ConstantSetID == constantSetID).ToList();
        }
        public List<ConstantDoubleValue> GetConstantDoubleValueBySetID(int constantSetID)
        {
            return database.Table<ConstantDoubleValue>().Where(w => w.ConstantSetID == constantSetID).ToList();
        }
        public List<ConstantBoolValue> GetConstantBoolValueBySetID(int constantSetID)
        {
            return database.Table<ConstantBoolValue>().Where(w => w.ConstantSetID == constantSetID).ToList();
        }
        public bool SetCurrentConstantSet(int constantSetID)
        {
            try
            {
                // Clears every active flag first, so that afterwards at most the given set is
                // active. If the ID matches no set, none is active.
                database.Execute($"update ConstantSet set IsCurrentActiveSet = 0");
                database.Execute($"update ConstantSet set IsCurrentActiveSet = 1 where ConstantSetID = {constantSetID}");
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public void DeleteOldWebServiceEndpointsConfig()
        {
            if (TableExists("WebServiceEndpointsConfig"))
            {
                database.DeleteAll<WebServiceEndpointsConfig>();
            }
        }
        public int InsertWebServiceEndpointsConfig(WebServiceEndpointsConfig cfg)
        {
            if (!TableExists("WebServiceEndpointsConfig"))
            {
                database.CreateTable<WebServiceEndpointsConfig>();
            }
            return database.Insert(cfg);
        }
        public int UpdateInsertWebServiceEndpointsConfig(WebServiceEndpointsConfig cfg)
        {
            return database.Update(cfg);
        }

        public WebServiceEndpointsConfig GetWebServiceEndpointsConfig()
        {
            if (TableExists("WebServiceEndpointsConfig"))
            {
                return database.Table<WebServiceEndpointsConfig>().FirstOrDefault();
            }
            return null;
        }


        private static dNavDatabase _dNavDatabaseSingleton = null;
        private AppUseDetails _currentAppUseMetricRecord = null;
        private bool _currentAppUseMetricRecordIsModified = false;

        // AppUse
        private void CreateAppUseDetails()
        {
            try
            {
                AppUseDetails aud = new AppUseDetails() { OnStartOrResumeTimeUTC = DateTime.UtcNow, DayToReportTime = DateTime.Today };
                database.Insert(aud);
                _currentAppUseMetricRecord = aud;
                _currentAppUseMetricRecordIsModified = false;
                CheckForDailyRollups();
            }
            catch (Exception e)
            {
                var msg = $"Caught error, e={e}, msg={e.Message}, stack={e.StackTrace}";
                LogMessage(CLASS, "CreateAppUseDetails", Severity.Error, msg);
            }
        }

        private int UpdateAppUseDetails(AppUseDetails appUseDetails)
        {
            return database.Update(appUseDetails);
        }

        private int PersistCurrentAppUseRecord()
        {
            int num = UpdateAppUseDetails(_currentAppUseMetricRecord);
            _currentAppUseMetricRecordIsModified = false;
            return num;
        }

        public void StartUsageCounter()
        {
            // Saves pending counts of the previous session before a new session record replaces
            // it.
            if (_currentAppUseMetricRecord != null && _currentAppUseMetricRecordIsModified)
            {
                PersistCurrentAppUseRecord();
            }
            CreateAppUseDetails();
        }

        public void StopUsageCounter()
        {
            if (_currentAppUseMetricRecord == null)
                return;
            _currentAppUseMetricRecord.OnSleepTimeUTC = DateTime.UtcNow;
            PersistCurrentAppUseRecord();
        }

        /// <summary>
        /// Returns 0 when no session exists, or when the elapsed time is negative or over 1e6
        /// seconds (about 11.6 days).
        /// </summary>
        public double SecondsIntoCurrentUsageCounter()
        {
            try
            {
                if (_currentAppUseMetricRecord != null)
                {
                    double secs = (DateTime.UtcNow - _currentAppUseMetricRecord.OnStartOrResumeTimeUTC).TotalSeconds;
                    if (secs < 0d)
                        secs = 0d;
                    else if (secs > 1e+06)
                        secs = 0d;
                    return secs;
                }
            }
            catch
            {
            }
            return 0d;
        }

        public void IncrementFailedHeartbeat(int IntervalIndexCurrentlyIn)
        {
            // Throws if called before StartUsageCounter has created a record.
            _currentAppUseMetricRecord.NumHeartbeatFail += 1;
            _currentAppUseMetricRecordIsModified = true;
            HeartbeatFailuresSinceASuccessCount++;
            // Counters are written to disk right away only from interval index 2 on. Before that
            // they stay in memory until the next persist.
            if (IntervalIndexCurrentlyIn >= 2)
            {
                PersistCurrentAppUseRecord();
            }
        }

        public void IncrementSuccessfulHeartbeat(int IntervalIndexCurrentlyIn)
        {
            _currentAppUseMetricRecord.NumHeartbeatSuccess += 1;
            _currentAppUseMetricRecordIsModified = true;
            HeartbeatFailuresSinceASuccessCount = 0;
            if (IntervalIndexCurrentlyIn >= 2)
            {
                PersistCurrentAppUseRecord();
            }
        }

        public void IncrementFailedSaaSCall()
        {
            _currentAppUseMetricRecord.NumSaaSFail += 1;
            _currentAppUseMetricRecordIsModified = true;
        }

        public void IncrementSuccessfulSaaSCall()
        {
            _currentAppUseMetricRecord.NumSaaSSuccess += 1;
            _currentAppUseMetricRecordIsModified = true;
        }

        public int HeartbeatSuccessCount { get { return _currentAppUseMetricRecord.NumHeartbeatSuccess; } }

        public int HeartbeatFailureCount { get { return _currentAppUseMetricRecord.NumHeartbeatFail; } }

        public int HeartbeatFailuresSinceASuccessCount { get; set; }

        public void AddBGEntryStyle(AppUseDetails.BGEntryStyle bgEntry)
        {
            if (bgEntry == AppUseDetails.BGEntryStyle.MANUAL_E1 || bgEntry == AppUseDetails.BGEntryStyle.MANUAL_SAVE
                || bgEntry == AppUseDetails.BGEntryStyle.AUTO_E1 || bgEntry == AppUseDetails.BGEntryStyle.AUTO_SAVE)
            {
                // Each style flag is added only once. Because of the bit check, += here works the
                // same as a bitwise OR.
                if ((_currentAppUseMetricRecord.BGEntrySeen & (int)bgEntry) == 0)
                {
                    _currentAppUseMetricRecord.BGEntrySeen += (int)bgEntry;
                    _currentAppUseMetricRecordIsModified = true;
                    PersistCurrentAppUseRecord();
                }
            }
        }

        public List<AppUseDetails> GetAllAppUseDetailsThatAreAggregated()
        {
            return database.Table<AppUseDetails>().Where(d => d.WasAggregatedInDayRollup == true).ToList();
        }

        public List<AppUseDaily> GetAllAppUseDaily()
        {
            return database.Table<AppUseDaily>().ToList();
        }

        public List<AppUseDaily> GetAppUseDailyNotSentToServer()
        {
            return database.Table<AppUseDaily>().ToList().Where(w => w.SentToServerUTC.Year < 2000).ToList();
        }

        public int AddAppUseDaily(AppUseDaily appUseDaily)
        {
            return database.Insert(appUseDaily);
        }

        /// <summary>
        /// Deletes only rows already rolled up, within the inclusive LocalID range.
        /// </summary>
        public void DeleteAggregatedAppUseDetailsRecords(int from, int to)
        {
            var qstr = $"delete from AppUseDetails where WasAggregatedInDayRollup = 1 and {from} <= LocalID and LocalID <= {to}";
            database.Query<AppUseDetails>(qstr).FirstOrDefault();
        }

        public void MarkAppUseDailyRecordsAsSentToServer(List<ADdto> dailys)
        {
            DateTime now = DateTime.UtcNow;
            foreach (ADdto daily in dailys)
            {
                // One update per DTO, all stamped with the same time.
                database.Query<AppUseDaily>($"update AppUseDaily set SentToServerUTC = ? where LocalID={daily.ID}", now).FirstOrDefault();
            }
        }

        /// <summary>
        /// Rolls up at most one day per call: the oldest unaggregated day before today, by LocalID
        /// order. Older days left over are picked up on later calls.
        /// </summary>
        private void CheckForDailyRollups()
        {
            string METHOD = "CheckForDailyRollups";
            var fixDateTime = DependencyService.Get<IFixDateTime>();
            // Uses IFixDateTime when it is registered, so "today" can be overridden.
            int today = DateHelper.DateAsYYYYMMDD(fixDateTime == null ? DateTime.Now.Date : fixDateTime.Now.Date);
            var details = database.Query<AppUseDetails>("select * From AppUseDetails where WasAggregatedInDayRollup = 0 and DayToReportTime_AsIntYYYYDDMM < ? order by LocalID", today).ToList();

            AppUseDaily daily = null;
            foreach (var detail in details)
            {
                if (daily == null)
                {
                    daily = new AppUseDaily()
                    {
                        DayToReportTime = detail.DayToReportTime,
                        FirstLocalIDForDetails = detail.LocalID,
                        LastLocalIDForDetails = detail.LocalID,
                        TotalTime = new TimeSpan(0L)
                    };
                }
                // Rows of a later day stop the loop and are left for the next call.
                if (daily.DayToReportTime != detail.DayToReportTime)
                    break;

                daily.LastLocalIDForDetails = detail.LocalID;
                // A session adds time only when its sleep time is after its start time. Sessions
                // still open, or with a clock going backwards, add nothing.
                if (detail.OnStartOrResumeTimeUTC < detail.OnSleepTimeUTC)
                {
                    daily.TotalTime = daily.TotalTime.Add(detail.OnSleepTimeUTC - detail.OnStartOrResumeTimeUTC);
                }
                daily.NumAppUseDetails++;
                daily.BGEntrySeen |= detail.BGEntrySeen;
                daily.NumHeartbeatSuccess += detail.NumHeartbeatSuccess;
                daily.NumHeartbeatFail += detail.NumHeartbeatFail;
                daily.NumSaaSSuccess += detail.NumSaaSSuccess;
                daily.NumSaaSFail += detail.NumSaaSFail;
            }

            if (daily != null)
            {
                try
                {
                    if (AddAppUseDaily(daily) == 1)
                    {
                        // Marks the whole LocalID range as aggregated, so it is not counted again
                        // in a later rollup.
                        var num = database.Execute($"update AppUseDetails set WasAggregatedInDayRollup = 1 where {daily.FirstLocalIDForDetails} <= LocalID and LocalID <= {daily.LastLocalIDForDetails}");
                        if (num == 0)
                        {
                            var msg = $"Problem updating AppUseDetails.WasAggregatedInDayRollup = 1 from LocalID={daily.FirstLocalIDForDetails}...{daily.LastLocalIDForDetails}";
                            LogMessage(CLASS, METHOD, Severity.Error, msg);
                        }
                    }
                    else
                    {
                        var msg = $"Problem creating AppUseDaily record aggregating AppUseDetails from LocalID={daily.FirstLocalIDForDetails}...{daily.LastLocalIDForDetails}";
                        LogMessage(CLASS, METHOD, Severity.Error, msg);
                    }
                }
                catch (Exception e)
                {
                    var msg = $"Error aggregating AppUseDetails to AppUseDaily, e={e}, msg={e.Message}, stack={e.StackTrace}";
                    LogMessage(CLASS, METHOD, Severity.Error, msg);
                }
            }
        }

        public static string BackendWebServiceEndpoint { get { return GetDatabaseInstance()?.GetWebServiceEndpointsConfig()?.BackendWebServiceAPI ?? ""; } }
        public static dNavDatabase GetDatabaseInstance()
        {
            string CLASS = "dNavDatabase";
            string METHOD = "GetDatabaseInstance";
            if (_dNavDatabaseSingleton == null)
            {
                // Built on first use only, and loaded with the AppPreferences cache before it is
                // returned.
                _dNavDatabaseSingleton = new dNavDatabase();
                if (_dNavDatabaseSingleton != null && _dNavDatabaseSingleton.IsSQLiteDatabaseFileHealthy)
                {
                    int nap = _dNavDatabaseSingleton.LoadAppPreferencesRecordIntoCache(); 
                    if(nap>0)
                    {
                        _dNavDatabaseSingleton.LogMessage(CLASS, METHOD, Severity.Info, $"Created {nap} AppPreferences records");
                    }
                    // Version 90 at startup and 92 now means the CreateTable calls in the
                    // constructor have just added the 1.3 columns, so the 1.3 data step runs once,
                    // here.
                    if (_dNavDatabaseSingleton.DBVersionAtAppStartup == DB_V1_2_BUILD_90 && _dNavDatabaseSingleton.DBVersion == DB_V1_3_BUILD_92)
                    {
                        _dNavDatabaseSingleton.UpgradeDBfromVersion1_2_to_1_3();
                    }
                }
            }
            return _dNavDatabaseSingleton;
        }

        public void UpgradeDB()
        {
            var METHOD = "UpgradeDB";
            var db = this;
            if (db.DBVersionAtAppStartup == DB_V1_0_BUILD_53)
            {
                var aFP = DateTime.UtcNow.Ticks;
                db.SetAppPreference_AppFingerPrint(aFP);
                var msg = $"Upgrading from 53, so created appFingerprint={aFP}";
                db.LogMessage(CLASS, METHOD, Severity.Info, msg);
            }

            // Preferences are moved into SQLite only for startup versions from 53 up to, but not
            // including, 90.
            if (DB_V1_0_BUILD_53 <= db.DBVersionAtAppStartup && db.DBVersionAtAppStartup < DB_V1_2_BUILD_90)
            {
                var hadXamarinEssentialsPreferenceWasSetBefore = Preferences.Get(Constants.PREFERENCES_WERE_MOVED, false, Constants.PREFERENCES_sharedName);
                if (db.DBVersionAtAppStartup == DB_V1_0_BUILD_70 && hadXamarinEssentialsPreferenceWasSetBefore)
                {
                    var retTF = db.UpgradePreferencsFromXamarinEssentialsToSQLite();
                    var msg = $"Ret code of moving Xamarin.Essentials preferences to SQLite={retTF}";
                    db.LogMessage(CLASS, METHOD, Severity.Info, msg);
                }
                else
                {
                    var retTF = db.UpgradePreferencsFromXamarinFormsToSQLite();
                    var msg = $"Ret code of moving XamarinForms props to SQLite={retTF}";
                    db.LogMessage(CLASS, METHOD, Severity.Info, msg);
                }
            }

            // A fingerprint below 1000000, including the -123 default, counts as invalid and is
            // replaced with the current UTC tick count.
            if (db.AppFingerprint < 1000000L)
            {
                var oldFP = db.AppFingerprint;
                var newFP = DateTime.UtcNow.Ticks;
                db.SetAppPreference_AppFingerPrint(newFP);
                var msg = $"Though it seems we already upgraded from from 53, still FP={oldFP}=invalid, so created appFingerprint={newFP}";
                db.LogMessage(CLASS, METHOD, Severity.Info, msg);
            }

            if (db.DBVersion != db.DBVersionAtAppStartup)
            {
                var msg = $"SQLite DB updated from {db.DBVersionAtAppStartup} to {db.DBVersion}";
                db.LogMessage(CLASS, METHOD, Severity.Info, msg);

                msg = $"(Build {db.DBVersionAtAppStartup} to {db.DBVersion}) ";
                // Saved text tells the server on a later sync that the schema changed.
                db.SetAppPreference_TellServerAboutUpgrade(msg);
            }

            if (db.DBVersion != _CURRENT_DB_VERSION)
            {
                db.LogMessage(CLASS, METHOD, Severity.Fatal, $"SQLite DB still at {db.DBVersion} instead of {_CURRENT_DB_VERSION}");
            }
        }

        public void UpgradeDBfromVersion1_2_to_1_3()
        {
            string METHOD = "UpgradeDBfromVersion1_2_to_1_3";
            WebServiceEndpointsConfig wsCfg = GetWebServiceEndpointsConfig();
            if(wsCfg!=null)
            {
               var newBackEndURL = "";
                if(wsCfg.BackendWebServiceAPI.Equals("https://prod.example/api91/api/"))
                    newBackEndURL = "https://prod.example/api92/api/";
                else if (wsCfg.BackendWebServiceAPI.Equals("https://regional.example/api91/api/"))
                    newBackEndURL = "https://regional.example/api91/api/";
                else if (wsCfg.BackendWebServiceAPI.Equals("https://evaluation.example/api91/api/"))
                    newBackEndURL = "https://evaluation.example/api91/api/";
                else if (wsCfg.BackendWebServiceAPI.Equals("https://integration.example/PhoneAppWebservicesV1_2/api/"))
                    newBackEndURL = "https://integration.example/PhoneAppWebservicesV1_3/api/";
                else if (wsCfg.BackendWebServiceAPI.Equals("https://staging.example/api92/api/"))
                    newBackEndURL = "https://staging.example/api92/api/";
                // The stored endpoint is rewritten only when it matches one of the known values
                // exactly.
                if(newBackEndURL.Length>0)
                {
                    wsCfg.BackendWebServiceAPI = newBackEndURL;
                    UpdateInsertWebServiceEndpointsConfig(wsCfg);
                }
            }

            // clear all IsWaitToSendBcNotFinalizedYet flags to false
            try
            {
                // Clears the flag on every PHE, so all history counts as final after the upgrade.
                var num = database.Execute("update PHE set IsWaitToSendBcNotFinalizedYet = 0");
                // Logged at Error level so it goes out with the level-1-to-3 log subset, as the
                // message says.
                LogError(CLASS, METHOD, $"Version 1.2 to 1.3 upgrade: set IsWaitToSendBcNotFinalizedYet = 0 on num={num} records (5=Info *not* 3=ERROR but want to get it debug sent always)");
            }
            catch (Exception e)
            {
                LogCritical(CLASS, METHOD, $"Exception setting PHE.IsWaitToSendBcNotFinalizedYet = 0, ex={e}");
            }

            // ConstantSets
            var db = this;
            ConfigConstants.UpdateConstantsFromVersion1_2_to_1_3(db);
        }


    }
}
