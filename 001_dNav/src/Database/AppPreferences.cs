/*
 * Describes one SQLite table row of app-wide settings and sync bookkeeping, keyed by an
 * auto-incremented local ID; the shown code only declares its columns and holds no logic.
 */
using SQLite;
using System;

namespace dNav.Database
{
    [Table("AppPreferences")]
    class AppPreferences
    {
        [PrimaryKey, AutoIncrement]
        public Int32 LocalID { get; set; }
        public long AppFingerprint { get; set; }
        public DateTime LastSyncWithServerUTC { get; set; }
        public Int32 NumHBAttemptsSinceLastSync { get; set; }
        public Int32 SwitchTitrateLocationResult { get; set; }
        public string TellServerAboutUpgrade { get; set; }
        public long AppFingerprintOfLaterInstalledDevice { get; set; }
        public int LastLocalIDOfLevel123SendToServer { get; set; } 
    }
}
