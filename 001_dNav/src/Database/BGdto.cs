using System;

namespace dNav.Database
{
    public class BGdto
    {
        public static readonly int TYPICAL_BYTES_ON_WIRE = 68;
        /// <summary>
        /// Everything starts at zero, the same value the other constructor uses for out-of-range
        /// timestamps.
        /// </summary>
        public BGdto()
        {
            T = 0L;
            P = 0L;
            D = 0L;
            G = 0;
        }

        /// <summary>
        /// Constructor for a BGdto given a PushedBGInfo object.
        /// </summary>
        public BGdto(PushedBGInfo bg)
        {
            long MIN_GOOD_TIMESTAMP_MILLISECONDS = 63082281600000L;   // timestamps before this are clearly bogus
            // Same millisecond conversion and floor as PhLogDTO.
            this.T = bg.GlucoseDateUTC.Ticks / TimeSpan.TicksPerMillisecond;
            if ( T < MIN_GOOD_TIMESTAMP_MILLISECONDS )
                T = 0L;
            // AcceptRejectUTC gets the same conversion; below the floor it is sent as 0.
            this.P = bg.AcceptRejectUTC.Ticks / TimeSpan.TicksPerMillisecond;
            if ( P < MIN_GOOD_TIMESTAMP_MILLISECONDS )
                P = 0L;
            // High 32 bits user ID, low 32 bits push glucose ID, as built by PushedBGInfo.
            this.D = bg.UserAndPushGlucose1ups;
            this.G = bg.StatusAndBG;
        }

        /// <summary>
        /// D is a combination of the DB IDs for the user (high 32 bits) and the push glucose ID (low 32 bits)
        /// </summary>
        public long D { get; set; }

        /// <summary>
        /// T is timestamp of the bg, in milliseconds since 1 Jan 0001
        /// </summary>
        public long T { get; set; }

        /// <summary>
        /// P is timestamp of when the BG was sent from cloud back to phone holding db, in milliseconds since 1 Jan 0001
        /// </summary>
        public long P { get; set; }

        /// <summary>
        /// G is the bitmap holding status in the bits above the low 10 bits, and the BG value in low 10 bits.  BG can range from 40 to 501.
        /// </summary>
        public int G { get; set; }
    } // end of class BGdto

} // end of namespace dNav.Database
