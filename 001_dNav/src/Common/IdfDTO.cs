/*
 * Carries one dose record for a scenario: when it was set, the regimen, optional drug keys, a
 * long-acting dose, three meal doses, a correction factor and three meal carb ratios. Every field
 * after IsExternal is nullable, so an unset value stays distinct from zero.
 */
using System;

namespace dNav.Common
{
    public class IdfDTO
    {
        public int Scenario1up { get; set; }
        public DateTime Timestamp { get; set; }
        public bool IsResultOfTitration { get; set; }
        public int Regimen { get; set; }
        public bool IsExternal { get; set; }
        public bool? IsPartial { get; set; }   // Partial IDFs (Change in Anchors Only)
        /// <summary>
        /// The 1up keys are nullable, so a record can leave any of the three drug kinds unset.
        /// </summary>
        public int? BasalDrug1up { get; set; }
        public int? BolusDrug1up { get; set; }
        public int? PreMixedDrug1up { get; set; }
        public int? LongActingDose { get; set; }
        public int? BreakfastDose { get; set; }
        public int? LunchDose { get; set; }
        public int? DinnerDose { get; set; }
        /// <summary>
        /// This is decimal here but int in IdfDTOSaaS, so moving between the two forms needs
        /// rounding.
        /// </summary>
        public decimal? CorrectionFactor { get; set; }
        public int? BreakfastCarbRatio { get; set;}
        public int? LunchCarbRatio { get; set; }
        public int? DinnerCarbRatio { get; set; }

    } // end of class IdfDTO

} // end of namespace dNav.Common
