/*
 * Carries one glucose reading event with its dose and meal flags, and keeps a copy of the
 * prescription in force in MyAIDF as a PrescriptionDTO. SetMyAIDF fills that copy from a database
 * IDF record. It maps the record's generic dose and drug columns into the regimen-specific R1 to
 * R4 fields. ToString writes a one-line diagnostic summary. MyAIDF is created on the first
 * SetMyAIDF call and reused on later calls, and it takes dNavUser1up from this event, so that
 * property should be set before the call.
 */
using System;
using dNav.Database;

namespace dNav.Common.Models
{
    public class GlucoseEventDTO
    {
        /// <summary>
        /// Null until SetMyAIDF runs; ToString reads it with a null-conditional, so an event
        /// without a prescription can still be printed.
        /// </summary>
        public PrescriptionDTO MyAIDF;

        public DateTime? RowCreateDtmUTC_Phone { get; set; }
        public DateTime? RowUpdateDtmUTC_Phone { get; set; }
        public int dNavUser1up { get; set; }
        public int? PushGlucose1up { get; set; }
        public DateTime GlucoseEventDtm { get; set; }
        public bool IsIgnoreMe { get; set; }
        public int PushToPhoneStatus { get; set; }
        public int GlucoseMgPerDl { get; set; }
        public int GlucoseEventType1up { get; set; }
        public int? R4_CarbsToBeEaten { get; set; }
        public bool IsHE { get; set; }
        public bool IsNtHE { get; set; }
        public bool IsSHE { get; set; }
        public bool IsMealEvent { get; set; }
        public int? DoseUnitsRecommended { get; set; }
        public int? DoseUnitsTaken { get; set; }
        public string ScreenSequence { get; set; }
        public Int64 AppFingerprint { get; set; }

        public DateTime? UpdateDosageCalledTimestampUTC { get; set; }
        public int? UpdateDosageGeneratedIDFsCount { get; set; }

        /// <summary>
        /// Repeated calls overwrite the same PrescriptionDTO instance rather than creating a new
        /// one, so anyone holding a reference to MyAIDF sees the change.
        /// </summary>
        public void SetMyAIDF(dNav.Database.IDF AIDF)
        {
            if (this.MyAIDF == null)
                this.MyAIDF = new PrescriptionDTO();
            // The user id is copied on every call, even when AIDF is null; in that case an
            // existing MyAIDF keeps all its earlier prescription values and only this field
            // changes.
            this.MyAIDF.dNavUser1up = this.dNavUser1up;
            if (AIDF == null) return;

            // The enum is stored as its int value because PrescriptionDTO keeps Regimen as a
            // nullable int.
            this.MyAIDF.Regimen = (int)AIDF.Regimen;
            this.MyAIDF.IsIgnoreMe = AIDF.IsIgnoreMe;
            this.MyAIDF.IsExternal = AIDF.IsExternalIdf;
            this.MyAIDF.IsPartial = AIDF.IsPartialIdf;
            this.MyAIDF.PrescriptionDate = AIDF.Timestamp;
            this.MyAIDF.PushPrescription1up = AIDF.PushPrescription1up;


            // Clear out any non null variables
            this.MyAIDF.R1_BasalDrug1up = null;
            // Without this reset, a reused MyAIDF that last held, say, a Regimen 3 prescription
            // would keep its R3 doses after being loaded with a Regimen 1 record.
            this.MyAIDF.R1_DailyDoseUnits = null;
            this.MyAIDF.R2_PreMixedDrug1up = null;
            this.MyAIDF.R2_BkDoseUnits = null;
            this.MyAIDF.R2_DinDoseUnits = null;
            this.MyAIDF.R3_BasalDrug1up = null;
            this.MyAIDF.R3_BasalDoseUnits = null;
            this.MyAIDF.R3_BolusDrug1up = null;
            this.MyAIDF.R3_BkDoseUnits = null;
            this.MyAIDF.R3_LunDoseUnits = null;
            this.MyAIDF.R3_DinDoseUnits = null;
            this.MyAIDF.R3_CorrectionFactor = null;
            this.MyAIDF.R4_BasalDrug1up = null;
            this.MyAIDF.R4_BasalDoseUnits = null;
            this.MyAIDF.R4_BolusDrug1up = null;
            this.MyAIDF.R4_BkCarbRatio = null;
            this.MyAIDF.R4_LunCarbRatio = null;
            this.MyAIDF.R4_DinCarbRatio = null;
            this.MyAIDF.R4_CorrectionFactor = null;

            // Only the fields of the matching regimen are filled; a regimen outside the four cases
            // leaves every R field null, while the common fields above are still set.
            switch(AIDF.Regimen)
            {
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen1:
                    this.MyAIDF.R1_BasalDrug1up = AIDF.LongActingInsulinDrugType;
                    this.MyAIDF.R1_DailyDoseUnits = AIDF.LongActingDose;
                    break;
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen2:
                    this.MyAIDF.R2_BkDoseUnits = AIDF.BreakfastDose;
                    this.MyAIDF.R2_DinDoseUnits = AIDF.DinnerDose;
                    this.MyAIDF.R2_PreMixedDrug1up = AIDF.PremixedInsulinDrugType;
                    break;
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen3:
                    this.MyAIDF.R3_BasalDrug1up = AIDF.LongActingInsulinDrugType;
                    this.MyAIDF.R3_BolusDrug1up = AIDF.ShortActingInsulinDrugType;
                    this.MyAIDF.R3_BasalDoseUnits = AIDF.LongActingDose;
                    this.MyAIDF.R3_BkDoseUnits = AIDF.BreakfastDose;
                    this.MyAIDF.R3_LunDoseUnits = AIDF.LunchDose;
                    this.MyAIDF.R3_DinDoseUnits = AIDF.DinnerDose;
                    // The IDF correction factor is widened to decimal here;
                    // PushPrescriptionDTO.ToIDF goes the other way with a short cast.
                    this.MyAIDF.R3_CorrectionFactor = (decimal)AIDF.CorrectionFactor;
                    break;
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen4:
                    this.MyAIDF.R4_BasalDrug1up = AIDF.LongActingInsulinDrugType;
                    this.MyAIDF.R4_BolusDrug1up = AIDF.ShortActingInsulinDrugType;
                    this.MyAIDF.R4_BasalDoseUnits = AIDF.LongActingDose;
                    this.MyAIDF.R4_BkCarbRatio = AIDF.BreakfastCarbRatio;
                    this.MyAIDF.R4_LunCarbRatio = AIDF.LunchCarbRatio;
                    this.MyAIDF.R4_DinCarbRatio = AIDF.DinnerCarbRatio;
                    this.MyAIDF.R4_CorrectionFactor = (decimal)AIDF.CorrectionFactor;
                    break;
            }

            // These copies run after the switch and regardless of regimen, so they are set even
            // for an unmatched regimen.
            this.MyAIDF.AppFingerprint = AIDF.AppFingrprint;
            this.MyAIDF.RowCreateDtmUTC_Phone = AIDF.RowCreateDtmUTC_Phone;
            this.MyAIDF.RowUpdateDtmUTC_Phone = AIDF.RowUpdateDtmUTC_Phone;

            return;
        }

        /// <summary>
        /// Used for logging; MyAIDF contributes only its prescription date, and an absent MyAIDF
        /// prints as an empty value.
        /// </summary>
        public override string ToString()
        {
            return
                $"dNavUser1up={dNavUser1up}, PushGlucose1up={PushGlucose1up}, GlucoseEventDtm={GlucoseEventDtm}, IsIgnoreMe={IsIgnoreMe}, " +
                $"PushToPhoneStatue={PushToPhoneStatus}, Type1up={GlucoseEventType1up}, BG={GlucoseMgPerDl}, R4_Carbs={R4_CarbsToBeEaten}, " +
                $"HE={IsHE}, NtHE={IsNtHE}, SHE={IsSHE}, Meal={IsMealEvent}, DoseRecommended={DoseUnitsRecommended}, DoseTaken={DoseUnitsTaken}" +
                $" ScreenSeq={ScreenSequence}, AppFP={AppFingerprint}, MyAIDF RxDtm={MyAIDF?.PrescriptionDate}, " +
                $"UDcalledUTC={UpdateDosageCalledTimestampUTC}, #newIDFs={UpdateDosageGeneratedIDFsCount}";
        }
    }
}
