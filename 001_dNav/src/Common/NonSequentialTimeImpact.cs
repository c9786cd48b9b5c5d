using System;
using System.Collections.Generic;

namespace dNav.Common
{
    public class NonSequentialTimeImpact
    {
        /// <summary>
        /// The counts are set independently; nothing keeps them equal to the sequence lengths.
        /// </summary>
        public int NumIDFs { get; set; }
        public int NumPHEs { get; set; }
        public IEnumerable<DateTime> IDFTimestamps { get; set; }
        public IEnumerable<DateTime> PHETimestamps { get; set; }

    } // end of class NonSequentialTimeImpact

} // end of namespace dNav.Common
