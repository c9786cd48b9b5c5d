/*
 * Flat dose record in the SaaS form, gathered in lists in NewStateDTO and PheResultDTO. Instead of
 * the drug keys in IdfDTO, it names each drug by a type number and a name. It adds update and
 * ignore flags.
 */
using System;

namespace dNav.Common
{
    public class IdfDTOSaaS
    {
        public int Regimen { get; set; }
        public bool IsFullUpdate { get; set; }
        public bool IsExternalIdf { get; set; }
        public string SheImpactedThisDoseComponent { get; set; }
        public int? LongActingDrugType { get; set; }
        public string LongActingDrugName { get; set; }
        public int? ShortActingInsulinDrugType { get; set; }
        public string ShortActingInsulinDrugName { get; set; }
        public int? PreMixedDrugType { get; set; }
        public string PreMixedDrugName { get; set; }
        public int? LongActingDose { get; set; }
        public int? BreakfastDose { get; set; }
        public int? LunchDose { get; set; }
        public int? DinnerDose { get; set; }
        /// <summary>
        /// This is a whole number here, unlike the decimal CorrectionFactor in IdfDTO.
        /// </summary>
        public int? CorrectionFactor { get; set; }
        public int? BreakfastCarbRatio { get; set; }
        public int? LunchCarbRatio { get; set; }
        public int? DinnerCarbRatio { get; set; }
        public DateTime Timestamp { get; set; }
        public bool IsIgnoreMe { get; set; }
    } // end of class IdfDTOSaaS

} // end of namespace dNav.Common
