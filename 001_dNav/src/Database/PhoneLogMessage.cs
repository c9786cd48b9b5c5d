/*
 * SQLite row for one locally stored log message. The row is keyed by an auto-incremented ID and
 * holds a sent flag, fingerprint, time, class, method, severity and text.
 */
using SQLite;
using System;

namespace dNav.Database
{
    [Table("PhoneLogMessage")]
    public class PhoneLogMessage
    {

        [PrimaryKey, AutoIncrement]
        public int LocalID { get; set; }
        public bool SentToServer { get; set; }
        public long AppFingerprint { get; set; }
        public string TimestampUTCStr { get; set; }
        /// <summary>
        /// The time is kept only as text to the second, and the getter parses it back as UTC. For
        /// example, 12:00:00.750 reads back as 12:00:00. A null string reads back as
        /// DateTime.MinValue.
        /// </summary>
        [Ignore]
        public DateTime TimestampUTC { get => DateTime.SpecifyKind( Convert.ToDateTime(TimestampUTCStr) , DateTimeKind.Utc); set => TimestampUTCStr = value.ToString("yyyy-MM-dd HH:mm:ss"); }
        public string ClassName { get; set; }
        public string MethodName { get; set; }
        public int Severity { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            // Y means the row has already been sent to the server.
            string sentBit = ( SentToServer ) ? "Y" : "N";
            return $"ID={LocalID} {sentBit}, Ts={TimestampUTCStr}, Sev={Severity}, [{ClassName}::{MethodName}] {Message}";
        }

    } // end of class PhoneLogMessage

} // end of namespace dNav.Database
