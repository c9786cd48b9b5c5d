/*
 * Flat record of one glucose event in the SaaS form. It holds a type string, a reading, optional
 * carbs and doses, three event flags, two timestamps and an ignore flag.
 */
using System;

namespace dNav.Common
{
    public class PheDTOSaaS
    {
        public string Type { get; set; }
        public int Glucose { get; set; }
        public int? Carbs { get; set; }
        public int? Dose { get; set; }
        public int? RecommendedDose { get; set; }
        public bool IsHE { get; set; }
        public bool IsNtHE { get; set; }
        public bool IsShe { get; set; }
        public DateTime Timestamp { get; set; }
        public DateTime TimeOfReading { get; set; }
        public bool IsIgnoreMe { get; set; }
    } // end of class PheDTOSaaS

} // end of namespace dNav.Common
