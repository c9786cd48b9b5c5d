/*
 * Holds the library's own history records. Idf is a mutable copy of any IIdf, so titration can
 * change its doses and flags while the caller's history entries stay as they were. Phe fixes, once
 * and when it is built, whether a reading is hypoglycaemic, judged against the configured low
 * threshold. PheList is a list of readings that can reorder itself newest first.
 */
using Lanvilor.dNav.Interfaces.General;
using Lanvilor.dNav.Interfaces.UpdateDosage;
using System;
using System.Collections.Generic;

namespace Lanvilor.dNav.Algolib.UpdateDosage
{
    /// <summary>
    /// The library's own IDF, copied field by field from any IIdf.
    /// </summary>
    public class Idf : IIdf
    {
        /// <summary>
        /// Each of the nineteen IIdf properties is copied, and all of them are value types, so
        /// later changes to the copy leave copyOf untouched. A property added to IIdf has to be
        /// added here as well, or copies keep its default. A null copyOf throws on the first read.
        /// </summary>
        public Idf(IIdf copyOf)
        {
            Regimen = copyOf.Regimen;
            Timestamp = copyOf.Timestamp;
            IsFullUpdate = copyOf.IsFullUpdate;
            IsPartialIdf = copyOf.IsPartialIdf;
            IsExternalIdf = copyOf.IsExternalIdf;
            IsInternalIdf = copyOf.IsInternalIdf;
            IsIgnoreMe = copyOf.IsIgnoreMe;
            SheImpactedThisDoseComponent = copyOf.SheImpactedThisDoseComponent;
            LongActingInsulinDrugType = copyOf.LongActingInsulinDrugType;
            ShortActingInsulinDrugType = copyOf.ShortActingInsulinDrugType;
            PremixedInsulinDrugType = copyOf.PremixedInsulinDrugType;
            LongActingDose = copyOf.LongActingDose;
            BreakfastDose = copyOf.BreakfastDose;
            LunchDose = copyOf.LunchDose;
            DinnerDose = copyOf.DinnerDose;
            CorrectionFactor = copyOf.CorrectionFactor;
            BreakfastCarbRatio = copyOf.BreakfastCarbRatio;
            LunchCarbRatio = copyOf.LunchCarbRatio;
            DinnerCarbRatio = copyOf.DinnerCarbRatio;
        }

        public Regimen Regimen { get; set; }
        public DateTime Timestamp { get; set; }
        public bool IsFullUpdate { get; set; }
        public bool IsPartialIdf { get; set; }
        public bool IsExternalIdf { get; set; }
        public bool IsInternalIdf { get; set; }
        public bool IsIgnoreMe { get; set; }
        public DosageComponent SheImpactedThisDoseComponent { get; set; }
        public int LongActingInsulinDrugType { get; set; }
        public int ShortActingInsulinDrugType { get; set; }
        public int PremixedInsulinDrugType { get; set; }
        public short LongActingDose { get; set; }
        public short BreakfastDose { get; set; }
        public short LunchDose { get; set; }
        public short DinnerDose { get; set; }
        public short CorrectionFactor { get; set; }
        public short BreakfastCarbRatio { get; set; }
        public short LunchCarbRatio { get; set; }
        public short DinnerCarbRatio { get; set; }
    }

    /// <summary>
    /// A reading as titration sees it; the constants classify it as hypoglycaemic or not.
    /// </summary>
    public class Phe : IPhe
    {
        public Phe(DateTime timestamp, PatientHistoryEventType eventType, short glucose, short carbs, IConfigurationConstants constants)
        {
            Timestamp = timestamp;
            EventType = eventType;
            Glucose = glucose;
            Carbs = carbs;
            // The comparison is strict: with a LowGlucoseThreshold of 70, a glucose of 69 is
            // hypoglycaemic and 70 is not. The threshold is read only here, so changing the
            // constants later does not reclassify readings already built.
            IsHe = glucose < constants.LowGlucoseThreshold;
        }

        public DateTime Timestamp { get; }
        public PatientHistoryEventType EventType { get; }
        public short Glucose { get; }
        public short Carbs { get; }
        public bool IsHe { get; }
    }

    public class PheList : List<IPhe>
    {
        public void ResortByTimestampDesc()
        {
            // Comparing b to a gives descending order, with the newest reading at index 0.
            // List.Sort is not stable, so readings with equal timestamps may change places.
            Sort((a, b) => b.Timestamp.CompareTo(a.Timestamp));
        }
    }
}
