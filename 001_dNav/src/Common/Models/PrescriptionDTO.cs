/*
 * Holds a prescription in the flat, nullable shape used inside GlucoseEventDTO: common fields plus
 * one group of R1 to R4 columns per regimen. GlucoseEventDTO.SetMyAIDF fills it and nulls every
 * regimen group except the one matching Regimen, so after that call at most one group carries
 * values.
 */
using System;
using Xamarin.Forms;
using Lanvilor.dNav.Interfaces.General;
using dNav.Interfaces;

namespace dNav.Common.Models
{
    public class PrescriptionDTO
    {
        public DateTime? RowCreateDtmUTC_Phone { get; set; }
        public DateTime? RowUpdateDtmUTC_Phone { get; set; }
        public int dNavUser1up { get; set; }
        public DateTime? PrescriptionDate { get; set; }
        public int? PushPrescription1up { get; set; }

        public bool? IsIgnoreMe { get; set; }
        /// <summary>
        /// Stored as the int value of the Regimen enum; it stays null until SetMyAIDF has been
        /// given a record.
        /// </summary>
        public int? Regimen { get; set; }
        public bool? IsExternal { get; set; }
        public bool? IsPartial { get; set; }
        public int? R1_BasalDrug1up { get; set; }
        public int? R1_DailyDoseUnits { get; set; }
        public int? R2_PreMixedDrug1up { get; set; }
        public int? R2_BkDoseUnits { get; set; }
        public int? R2_DinDoseUnits { get; set; }
        public int? R3_BasalDrug1up { get; set; }
        public int? R3_BolusDrug1up { get; set; }
        public int? R3_BasalDoseUnits { get; set; }
        public int? R3_BkDoseUnits { get; set; }
        public int? R3_LunDoseUnits { get; set; }
        public int? R3_DinDoseUnits { get; set; }
        /// <summary>
        /// Decimal here, filled by SetMyAIDF through a decimal cast of the IDF correction factor.
        /// </summary>
        public decimal? R3_CorrectionFactor { get; set; }

        public int? R4_BasalDrug1up { get; set; }
        public int? R4_BolusDrug1up { get; set; }
        public int? R4_BasalDoseUnits { get; set; }
        public int? R4_BkCarbRatio { get; set; }
        public int? R4_LunCarbRatio { get; set; }
        public int? R4_DinCarbRatio { get; set; }
        public decimal? R4_CorrectionFactor { get; set; }

        public Int64 AppFingerprint { get; set; }

    }
}
