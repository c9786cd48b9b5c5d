using System;

namespace dNav.Database
{
    /// <summary>
    /// Compact upload form of a PhoneLogMessage. M stays 0 until SetClassMethodStringSeverity is
    /// called.
    /// </summary>
    public class PhLogDTO
    {
        public static readonly int TYPICAL_BYTES_ON_WIRE = 51;

        public static int MAX_MESSAGE_STRINGS { get => 0x0FFF; }    // 2^12 - 1
        public static int MAX_CLASS_STRINGS { get => 0x001F; }     // 2^5-1 = 31
        public static int MAX_METHOD_STRINGS { get => 0x0FFF; }    // 2^12 - 1
        public int ID { get; set; } 
        public long F { get; set; }   // fingerprint
        public long T { get; set; }   // timestamp
        public long M { get; private set; }   // compound field holding positions of class name, method name, and message strings in array of strings and severity level

        /// <summary>
        /// Builds the DTO from a log message stored in our local DB
        /// </summary>
        /// <param name="msg"></param>
        public PhLogDTO(   PhoneLogMessage msg )
        {
            long MIN_GOOD_TIMESTAMP_MILLISECONDS = 63082281600000L;   // timestamps before this are clearly bogus
            ID = msg.LocalID;
            F = msg.AppFingerprint;
            // Ticks are 100 ns units from 1 Jan 0001. Dividing by TicksPerMillisecond (10,000)
            // gives milliseconds, so one second past that origin is 1000.
            T = msg.TimestampUTC.Ticks / TimeSpan.TicksPerMillisecond;
            // Timestamps under the floor are sent as 0.
            if ( T < MIN_GOOD_TIMESTAMP_MILLISECONDS )
                T = 0L;
        }

        /// <summary>
        /// Take the array indices for class name, method name, message, and severity level and create a compact encoding of those for this DTO.  Can invert/retrieve these fields by
        /// running this information field M backwards:
        ///           int class_idx = (int) ( (M >> 3) & 0x1F )
        ///           int method_idx = (int) ( (M >> 8) & 0xFFF )
        ///           int string_idx = (int) ( M >> 20 )
        ///           int severity = (int) ( M & 7 )
        /// </summary>
        public void SetClassMethodStringSeverity( long classIdx, long methodIdx, long stringIdx, long severity )
        {
            // Method and class indices above MAX_METHOD_STRINGS and MAX_CLASS_STRINGS keep only
            // their low bits. Severity keeps 0-7, and stringIdx is not masked. Example: class 3,
            // method 5, string 2, severity 4 gives 2097152 + 1280 + 24 + 4 = 2098460.
            long M = ( stringIdx << 20 ) | 
                     ( ( methodIdx & 0x0FFF ) << 8 ) | 
                     ( ( classIdx & 0x001F ) << 3 ) | 
                     ( severity & 7 );
            // this. is required because the local M hides the property.
            this.M = M;
        }
    }
}
