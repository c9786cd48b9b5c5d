using System;

namespace dNav.Common
{
    public class PheDTO
    {
        public DateTime Timestamp { get; set; }
        public int GlucoseMgPerDl { get; set; }
        public int GlucoseEventType1up { get; set; }
        /// <summary>
        /// Carbs and RecommendedDose may be null, which stays distinct from zero.
        /// </summary>
        public int? Carbs { get; set; }
        public int? RecommendedDose { get; set; }

    } // end of class PheDTO

} // end of namespace dNav.Common
