using Lanvilor.dNav.Algolib.UpdateDosage;
using Lanvilor.dNav.Interfaces.General;
using System;
using System.Collections.Generic;

namespace Lanvilor.dNav.Interfaces.UpdateDosage
{
    /// <summary>
    /// An insulin dosing function: a prescription.
    /// </summary>
    public interface IIdf
    {
        Regimen Regimen { get; set; }
        DateTime Timestamp { get; set; }
        bool IsFullUpdate { get; set; }
        bool IsPartialIdf { get; set; }
        bool IsExternalIdf { get; set; }
        bool IsInternalIdf { get; set; }
        bool IsIgnoreMe { get; set; }
        DosageComponent SheImpactedThisDoseComponent { get; set; }
        int LongActingInsulinDrugType { get; set; }
        int ShortActingInsulinDrugType { get; set; }
        int PremixedInsulinDrugType { get; set; }
        short LongActingDose { get; set; }
        short BreakfastDose { get; set; }
        short LunchDose { get; set; }
        short DinnerDose { get; set; }
        short CorrectionFactor { get; set; }
        short BreakfastCarbRatio { get; set; }
        short LunchCarbRatio { get; set; }
        short DinnerCarbRatio { get; set; }
    }

    /// <summary>
    /// A patient history event: one glucose reading.
    /// </summary>
    public interface IPhe
    {
        DateTime Timestamp { get; }
        PatientHistoryEventType EventType { get; }
        short Glucose { get; }
        short Carbs { get; }
        bool IsHe { get; }
    }

    public interface IUpdateDosage
    {
        /// <summary>
        /// Appends the new IDFs to newIdfs. Returns 0 (no change), 1 (new IDFs) or 255 (error).
        /// </summary>
        short UpdateDosage(DateTime timeOfUpdate, List<IIdf> newIdfs, List<IIdf> idfHistory, PheList pheHistory);
    }
}
