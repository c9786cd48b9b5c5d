/*
 * Carries one pushed glucose reading: the user and push IDs, the reading and accept/reject times,
 * and the value in mg/dL.
 */
using System;

namespace dNav.Common
{
    public class PushGlucoseDTO
    {
        public int dNavUser1up { get; set; }
        public int PushGlucose1up { get; set; }
        public DateTime? GlucoseDateUTC { get; set; }
        public DateTime? AcceptRejectUTC { get; set; }
        public int GlucoseMgPerDl { get; set; }

        public override string ToString()
        {
            // A null date formats as empty text, giving "GlucoseDateUTC=,", rather than throwing.
            return string.Format("dNavUser1up={0}, PushGlucose1up={1}, GlucoseDateUTC={2}, AcceptRejectUTC={3}, GlucoseMgPerDl={4}", 
                                                   dNavUser1up, PushGlucose1up, GlucoseDateUTC, AcceptRejectUTC, GlucoseMgPerDl);
        }
    } // end of class PushGlucoseDTO

} // end of namespace dNav.Common
