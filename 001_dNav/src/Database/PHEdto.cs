using System;

using SQLite;

//
// PHEdto
//
// Dates are sent as milliseconds since DateTime.MinValue; dates before the
// cutoff (1/1/2000 UTC) are sent as 0.

namespace dNav.Database
{
    public class PHEdto
    {
        // A value of 0 stands for an unset date ("DateTime.MinValue"), which
        // cannot be serialized via the usual business logic.
        public long T;                     // PHE.Timestamp;
        public long C { get; set; }        // PHE.RowCreateDtmUTC
        public long U { get; set; }        // PHE.RowUpdateDtmUTC
        public long W { get; set; }        // PHE.SyncedToServerUTC
        public long D { get; set; }        // PHE.UpdateDosageCalledTimestampUTC


        //
        // Serialized values
        public long F { get; set; }
        public string Q { get; set; }
        public int ID { get; set; }

        public int I { get; set; }
        public int P { get; set; }

        public long G { get; set; } // PHE.PHEInfoIn64Bits;

        public static readonly int TYPICAL_BYTES_ON_WIRE = 163;

        public PHEdto()
        {
            ID = 0;
            T = 0;
            C = 0;
            U = 0;
            W = 0;
            D = 0;


            //
            // Serialized values
            F = 0;
            // Q starts as an empty string rather than null.
            Q = "";
            I = -123;

            P = 0; // PHE.PushGlucose1up;

            G = 0; // PHE.PHEInfoIn64Bits;
        }

        public PHEdto(PHE phe)
        {
            ID = phe.LocalID;


            //Timestamp
            // ms relative to DateTime.MinValue; anything before 1/1/2000 UTC is sent as 0.
            const long UNIX_EPOCH_JUNE6_2019_UTC_MS =                                  63082281600000;
            // Ticks / 10000 gives whole milliseconds since DateTime.MinValue, dropping any
            // sub-millisecond part. The cutoff constant equals 1/1/2000: 630822816000000000 ticks
            // / 10000 = 63082281600000 ms.
            T = phe.Timestamp.Ticks / 10000;
            // Any earlier date, including an unset DateTime.MinValue, is sent as 0, so the
            // receiver must treat 0 as "no date" rather than a real moment.
            if (T < UNIX_EPOCH_JUNE6_2019_UTC_MS)
            {
                T = 0;
            }


            //C
            C = phe.RowCreateDtmUTC_Phone.Ticks / 10000;
            // The same cutoff applies to every timestamp, so all five fields share the rule that 0
            // means unset.
            if (C < UNIX_EPOCH_JUNE6_2019_UTC_MS)
            {
                C = 0;
            }


            //U
            U = phe.RowUpdateDtmUTC_Phone.Ticks / 10000;
            if (U < UNIX_EPOCH_JUNE6_2019_UTC_MS)
            {
                U = 0;
            }


            //W
            W = phe.SyncedToServerUTC.Ticks / 10000;
            if (W < UNIX_EPOCH_JUNE6_2019_UTC_MS)
            {
                W = 0;
            }

            //D
            D = phe.UpdateDosageCalledTimestampUTC.Ticks / 10000;
            if (D < UNIX_EPOCH_JUNE6_2019_UTC_MS)
            {
                D = 0;
            }


            //
            // Serialized values
            F = phe.AppFingrprint;
            Q = phe.ScreenSequence;
            I = -123;

            P = phe.PushGlucose1up;
            G = phe.PHEInfoIn64Bits;

        }

    }
}
