using SQLite;
using System;

namespace dNav.Database
{
    [Table("PushedBGInfo")]
    public class PushedBGInfo
    {
        /// <summary>
        /// UserAndPushGlucose1ups casts to long before shifting, so user 2 with push 7 gives
        /// 8589934599.
        /// </summary>
        public int dNavUser1up { get; set; }

        [PrimaryKey]
        public int PushGlucose1up { get; set; }
        public DateTime GlucoseDateUTC { get; set; }
        public DateTime AcceptRejectUTC { get; set; }
        public int GlucoseMgPerDl { get; set; }
        public int PushToPhoneStatus { get; set; }
        public bool IsSentAsDebugDump { get; set; }

        // not stored in the database; user ID in the high 32 bits, push glucose ID in the low 32 bits
        [Ignore]
        public long UserAndPushGlucose1ups => ( (long)dNavUser1up << 32 ) | PushGlucose1up;

        // not stored in the database; BG value in the low 10 bits, push status above it
        [Ignore]
        public int StatusAndBG => ( GlucoseMgPerDl & _BGbits ) | ( PushToPhoneStatus << 10 );

        /// <summary>
        /// BG values above 1023 lose their high bits in StatusAndBG. For example, BG 120 with
        /// status 2 gives 2048 + 120 = 2168.
        /// </summary>
        private static short _BGbits { get => 0x03FF; }

        /// <summary>
        /// Compares every stored field except dNavUser1up. A null otherBG throws
        /// NullReferenceException.
        /// </summary>
        public bool AreAllFieldsEqual( PushedBGInfo otherBG )
        {
            if ( PushGlucose1up != otherBG.PushGlucose1up )
                return false;
            if ( GlucoseDateUTC != otherBG.GlucoseDateUTC )
                return false;
            if ( AcceptRejectUTC != otherBG.AcceptRejectUTC )
                return false;
            if ( GlucoseMgPerDl != otherBG.GlucoseMgPerDl )
                return false;
            if ( PushToPhoneStatus != otherBG.PushToPhoneStatus )
                return false;
            if ( IsSentAsDebugDump != otherBG.IsSentAsDebugDump )
                return false;
            return true;
        }

    } // end of class PushedBGInfo

} // end of namespace dNav.Database
