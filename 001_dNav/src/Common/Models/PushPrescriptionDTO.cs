/*
 * Transfers a prescription between the phone's IDF database record and the server, together with
 * drug lists and an accept or reject answer. The IDF constructor flattens a record into the
 * regimen-specific R1 to R4 properties, and ToIDF builds a new record back from them. In either
 * direction only the group matching Regimen is read or written, and the other groups stay null.
 * ToString gives a one-line log summary that also includes just the active regimen's fields.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Lanvilor.dNav.Interfaces.General;
using Lanvilor.dNav.Interfaces.UpdateDosage;
using dNav.Interfaces;

namespace dNav.Common.Models
{
    public class PushPrescriptionDTO
    {
        /// <summary>
        /// Drug lookup lists travel alongside the prescription; neither constructor nor ToIDF
        /// touches them.
        /// </summary>
        public List<dNav.Database.Drug> drugs;
        public List<dNav.Database.BasalDrug> basalDrugs;
        public List<dNav.Database.BolusDrug> bolusDrugs;
        public List<dNav.Database.PreMixedDrug> preMixedDrugs;

        public int? PushPrescription1up { get; set; }
        public DateTime PrescriptionDate { get; set; }
        public string ConfirmationCode { get; set; }
        public DateTime? AcceptRejectUTC { get; set; }
        public bool Accept { get; set; }
        /// <summary>
        /// Kept as an int; ToIDF casts it back to the enum and returns null when it matches none of
        /// the four cases.
        /// </summary>
        public int Regimen { get; set; }
        public bool IsExternal { get; set; }
        public bool IsPartial { get; set; }
        public bool IsIgnoreMe { get; set; }

        // These variables are Regimen dependent...
        public int? R1_BasalDrug1up { get; set; }
        public int? R1_DailyDoseUnits { get; set; }
        public int? R2_PreMixedDrug1up { get; set; }
        public int? R2_BkDoseUnits { get; set; }
        public int? R2_DinDoseUnits { get; set; }
        public int? R3_BasalDrug1up { get; set; }
        public int? R3_BolusDrug1up { get; set; }
        public int? R3_BasalDoseUnits { get; set; }     // R3 bedtime
        public int? R3_BkDoseUnits { get; set; }
        public int? R3_LunDoseUnits { get; set; }
        public int? R3_DinDoseUnits { get; set; }
        public decimal? R3_CorrectionFactor { get; set; }

        public int? R4_BasalDrug1up { get; set; }
        public int? R4_BolusDrug1up { get; set; }
        public int? R4_BasalDoseUnits { get; set; }     // R4 bedtime basal dose
        public int? R4_BkCarbRatio { get; set; }
        public int? R4_LunCarbRatio { get; set; }
        public int? R4_DinCarbRatio { get; set; }
        public decimal? R4_CorrectionFactor { get; set; }
        public Int64 AppFingerprint { get; set; }

        // Added these fields at the last minute when we noticed that these were not
        // being transferred down from the Azure DB. Were always null here even though all
        // other fields were set.
        public DateTime? RowCreateDtmUTC_Phone { get; set; }
        public DateTime? RowUpdateDtmUTC_Phone { get; set; }

        /// <summary>
        /// Only the active regimen's fields are appended; for any other Regimen value the summary
        /// ends after the common flags.
        /// </summary>
        public override string ToString()
        {

            string returnString = $"PushRx1up={PushPrescription1up}, RxDate={PrescriptionDate}, ConfCd={ConfirmationCode}, AcptRejUTC={AcceptRejectUTC}" +
                $"Accept={Accept}, Reg={Regimen}, IsExt={IsExternal}, IsPartial={IsPartial}, IsIgnoreMe={IsIgnoreMe}";

            switch (Regimen)
            {
                case (int)Lanvilor.dNav.Interfaces.General.Regimen.Regimen1:
                    returnString += $"BasDrug1up={R1_BasalDrug1up}, DailyDose={R1_DailyDoseUnits}";
                    break;
                case (int)Lanvilor.dNav.Interfaces.General.Regimen.Regimen2:
                    returnString += $"PreMixDrug1up={R2_PreMixedDrug1up}, Bk={R2_BkDoseUnits}, Din={R2_DinDoseUnits}";
                    break;
                case (int)Lanvilor.dNav.Interfaces.General.Regimen.Regimen3:
                    returnString += $"BasDrug1up={R3_BasalDrug1up}, BedDose={R3_BasalDoseUnits}, BolDrug1up={R3_BolusDrug1up}, " +
                    $"Bk={R3_BkDoseUnits}, Lun={R3_LunDoseUnits}, Din={R3_DinDoseUnits}, CF={R3_CorrectionFactor}";
                    break;
                case (int)Lanvilor.dNav.Interfaces.General.Regimen.Regimen4:
                    returnString += $"BasDrug1up={R4_BasalDrug1up}, BedDose={R4_BasalDoseUnits}, BolDrug1up={R4_BolusDrug1up}, " +
                    $"Bk={R4_BkCarbRatio}, Lun={R4_LunCarbRatio}, Din={R4_DinCarbRatio}, CF={R4_CorrectionFactor}";
                    break;
            }

            return returnString;
        }

        /// <summary>
        /// Declaring the IDF constructor removes the implicit parameterless one, so this keeps new
        /// PushPrescriptionDTO() and property-by-property construction available.
        /// </summary>
        public PushPrescriptionDTO()
        {
        }

        /// <summary>
        /// idf must not be null: its members are read straight away with no check.
        /// </summary>
        public PushPrescriptionDTO(dNav.Database.IDF idf)
        {
            this.Regimen = (int)idf.Regimen;
            this.IsExternal = idf.IsExternalIdf;
            this.IsPartial = idf.IsPartialIdf;
            this.IsIgnoreMe = idf.IsIgnoreMe;
            this.PushPrescription1up = idf.PushPrescription1up;
            this.PrescriptionDate = idf.Timestamp;
            this.AppFingerprint = idf.AppFingrprint;
            // Both phone timestamps start null and are copied only when they hold a real value.
            this.RowCreateDtmUTC_Phone = null;
            this.RowUpdateDtmUTC_Phone = null;

            // The default for an unassigned DateTime is DateTime.MinValue, so any timestamp
            // falling on that same calendar day is treated as unset and sent as null.
            if (idf.RowCreateDtmUTC_Phone.Date != DateTime.MinValue.Date)
                this.RowCreateDtmUTC_Phone = idf.RowCreateDtmUTC_Phone;

            if (idf.RowUpdateDtmUTC_Phone.Date != DateTime.MinValue.Date)
                this.RowUpdateDtmUTC_Phone = idf.RowUpdateDtmUTC_Phone;


            // Only the matching regimen's group is filled; a regimen outside the four cases leaves
            // all R properties null.
            switch (idf.Regimen)
            {
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen1:
                    this.R1_BasalDrug1up = idf.LongActingInsulinDrugType;
                    this.R1_DailyDoseUnits = idf.LongActingDose;
                    break;
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen2:
                    this.R2_PreMixedDrug1up = idf.PremixedInsulinDrugType;
                    this.R2_BkDoseUnits = idf.BreakfastDose;
                    this.R2_DinDoseUnits = idf.DinnerDose;
                    break;
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen3:
                    this.R3_BasalDrug1up = idf.LongActingInsulinDrugType;
                    this.R3_BolusDrug1up = idf.ShortActingInsulinDrugType;
                    this.R3_BasalDoseUnits = idf.LongActingDose;
                    this.R3_BkDoseUnits = idf.BreakfastDose;
                    this.R3_LunDoseUnits = idf.LunchDose;
                    this.R3_DinDoseUnits = idf.DinnerDose;
                    // CorrectionFactor is widened to decimal here, while ToIDF narrows it back
                    // with a short cast.
                    this.R3_CorrectionFactor = (decimal)idf.CorrectionFactor;
                    break;
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen4:
                    this.R4_BasalDrug1up = idf.LongActingInsulinDrugType;
                    this.R4_BolusDrug1up = idf.ShortActingInsulinDrugType;
                    this.R4_BasalDoseUnits = idf.LongActingDose;
                    this.R4_BkCarbRatio = idf.BreakfastCarbRatio;
                    this.R4_LunCarbRatio = idf.LunchCarbRatio;
                    this.R4_DinCarbRatio = idf.DinnerCarbRatio;
                    this.R4_CorrectionFactor = (decimal)idf.CorrectionFactor;
                    break;
            }
        }

        /// <summary>
        /// Builds a fresh IDF and returns null for an unrecognised regimen, so callers must check
        /// the result before saving it.
        /// </summary>
        public dNav.Database.IDF ToIDF()
        {
            // The IFixDateTime service is optional: when none is resolved, the system clock's
            // DateTime.Now is used instead.
            var ifixdateTime = Xamarin.Forms.DependencyService.Get<IFixDateTime>();
            // The DTO carries only IsExternal and IsPartial, so the four complementary IDF flags
            // are derived from them: an external prescription is marked not internal and not a
            // titration result, and a partial one is marked not a full update. The timestamp is
            // the moment this record is built on the phone, not PrescriptionDate, and its Kind is
            // set to Unspecified.
            dNav.Database.IDF idf = new dNav.Database.IDF()
            {
                Regimen = (Lanvilor.dNav.Interfaces.General.Regimen)this.Regimen,

                // Equivalent to status of AIDF record in the Server Azure infrastructure.
                IsExternalIdf = this.IsExternal,
                IsInternalIdf = !this.IsExternal,
                IsResultOfTitration = !this.IsExternal,
                IsPartialIdf = this.IsPartial,
                IsFullUpdate = !this.IsPartial,

                IsIgnoreMe = this.IsIgnoreMe,

                // The timestamp should be in the clock/offset scheme of the phone.
                Timestamp = DateTime.SpecifyKind(
                    ifixdateTime == null ? DateTime.Now : ifixdateTime.Now,
                    DateTimeKind.Unspecified),
            };

            // The following are operating with columns that are NOT NULL in the database
            // that are in the AIDF entirety entries sent from Azure.
            if (PushPrescription1up.HasValue)
                idf.PushPrescription1up = PushPrescription1up.Value;

            // The fingerprint is always copied, while PushPrescription1up and the two phone
            // timestamps are copied only when present, so a null leaves the new IDF's default for
            // that column.
            idf.AppFingrprint = this.AppFingerprint;
            if (RowCreateDtmUTC_Phone.HasValue)
                idf.RowCreateDtmUTC_Phone = RowCreateDtmUTC_Phone.Value;
            if (RowUpdateDtmUTC_Phone.HasValue)
                idf.RowUpdateDtmUTC_Phone = RowUpdateDtmUTC_Phone.Value;

            // GetValueOrDefault turns a missing value into 0, so a null dose or drug id becomes 0
            // rather than failing.
            switch (idf.Regimen)
            {
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen1:
                    idf.LongActingInsulinDrugType = R1_BasalDrug1up.GetValueOrDefault();
                    idf.LongActingDose = (short)R1_DailyDoseUnits.GetValueOrDefault();
                    break;
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen2:
                    idf.PremixedInsulinDrugType = R2_PreMixedDrug1up.GetValueOrDefault();
                    idf.BreakfastDose = (short)R2_BkDoseUnits.GetValueOrDefault();
                    idf.DinnerDose = (short)R2_DinDoseUnits.GetValueOrDefault();
                    break;
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen3:
                    idf.LongActingInsulinDrugType = R3_BasalDrug1up.GetValueOrDefault();
                    idf.ShortActingInsulinDrugType = R3_BolusDrug1up.GetValueOrDefault();
                    idf.BreakfastDose = (short)R3_BkDoseUnits.GetValueOrDefault();
                    idf.LunchDose = (short)R3_LunDoseUnits.GetValueOrDefault();
                    idf.DinnerDose = (short)R3_DinDoseUnits.GetValueOrDefault();
                    idf.LongActingDose = (short)R3_BasalDoseUnits.GetValueOrDefault();
                    // The decimal correction factor is cast to short, which drops any fraction:
                    // 12.5 becomes 12.
                    idf.CorrectionFactor = (short)R3_CorrectionFactor.GetValueOrDefault();
                    break;
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen4:
                    // Regimen 4 fills carb ratios instead of meal doses; the IDF meal dose columns
                    // keep their defaults.
                    idf.BreakfastCarbRatio = (short)R4_BkCarbRatio.GetValueOrDefault();
                    idf.LongActingInsulinDrugType = R4_BasalDrug1up.GetValueOrDefault();
                    idf.ShortActingInsulinDrugType = R4_BolusDrug1up.GetValueOrDefault();
                    idf.DinnerCarbRatio = (short)R4_DinCarbRatio.GetValueOrDefault();
                    idf.LunchCarbRatio = (short)R4_LunCarbRatio.GetValueOrDefault();
                    idf.LongActingDose = (short)R4_BasalDoseUnits.GetValueOrDefault();
                    idf.CorrectionFactor = (short)R4_CorrectionFactor.GetValueOrDefault();
                    break;
                default:
                    return null;    // Error condition. A weird regimen number.
            }

            return idf;
        }
    }
}
