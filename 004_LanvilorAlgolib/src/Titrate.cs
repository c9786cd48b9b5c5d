/*
 * Derives new insulin dosing functions from the IDF history and the glucose readings. UpdateDosage
 * takes the newest IDF and checks its drugs against the configured lists. If the newest reading is
 * hypoglycaemic, it builds a partial IDF that adjusts the component ComponentBefore names.
 * Otherwise, once a cycle has passed since the last full IDF, Step adjusts the doses of a full IDF
 * by the median of the readings since then. New IDFs are appended to newIdfs, and both history
 * lists are only read.
 */
using Lanvilor.Math;
using Lanvilor.dNav.Interfaces.General;
using Lanvilor.dNav.Interfaces.UpdateDosage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanvilor.dNav.Algolib.UpdateDosage
{
    /// <summary>
    /// Titration: after a hypoglycaemic reading, a partial IDF that lowers the component that acted
    /// before it; otherwise, once a cycle has passed, a full IDF stepped by the median of the
    /// titrating readings.
    /// </summary>
    public class Titrate : IUpdateDosage
    {
        public const short NoChange = 0;
        public const short NewIdfs = 1;
        public const short Error = 255;

        private readonly IConfigurationConstants constants;

        public Titrate(IConfigurationConstants constants)
        {
            this.constants = constants;
        }

        /// <summary>
        /// The hypoglycaemia branch returns first, so when the newest reading is hypoglycaemic no
        /// full titration happens, even if a cycle is due. Each call adds at most one IDF.
        /// </summary>
        public short UpdateDosage(DateTime timeOfUpdate, List<IIdf> newIdfs, List<IIdf> idfHistory, PheList pheHistory)
        {
            // An empty history, or drugs that the configuration does not list for the regimen,
            // give Error before any reading is looked at.
            IIdf newest = idfHistory.OrderByDescending(idf => idf.Timestamp).FirstOrDefault();
            if (newest == null || !DrugsSupported(newest)) return Error;

            IPhe lastReading = pheHistory.OrderByDescending(phe => phe.Timestamp).FirstOrDefault();
            if (lastReading != null && lastReading.IsHe)
            {
                DosageComponent component = ComponentBefore(newest.Regimen, lastReading.EventType);
                if (component == DosageComponent.noneProposed) return NoChange;
                // The partial IDF is stamped one second after the newest IDF, so it is the newest
                // one on the next call. IsFullUpdate false keeps it out of the lastFull search, so
                // the cycle still counts from the last full IDF.
                var partial = new Idf(newest) { Timestamp = newest.Timestamp.AddSeconds(1), IsFullUpdate = false, IsPartialIdf = true, IsExternalIdf = false, IsInternalIdf = true, IsIgnoreMe = false, SheImpactedThisDoseComponent = component };
                // For Regimen4, a meal component changes its carb ratio instead of its dose. LA is
                // kept out because GetCarbRatio has no long-acting case and would fall through to
                // the dinner ratio.
                if (newest.Regimen == Regimen.Regimen4 && component != DosageComponent.LA)
                {
                    short ratio = GetCarbRatio(partial, component);
                    SetCarbRatio(partial, component, Clamp(ratio + AlgorithmExtensions.MAX_1_w_INT_MIN_05_to_10pct(ratio)));
                }
                else
                {
                    short dose = GetDose(partial, component);
                    SetDose(partial, component, Clamp(dose + AlgorithmExtensions.MIN_neg1_w_neg10pct(dose)));
                }
                newIdfs.Add(partial);
                return NewIdfs;
            }

            IIdf lastFull = idfHistory.Where(idf => idf.IsFullUpdate).OrderByDescending(idf => idf.Timestamp).FirstOrDefault();
            // The boundary is inclusive. With the last full IDF at 08:00 on day 0 and
            // TitrationCycleDays 7, a call at 08:00 on day 7 titrates and a call one minute
            // earlier gives NoChange. Having no full IDF at all also gives NoChange.
            if (lastFull == null || timeOfUpdate < lastFull.Timestamp.AddDays(constants.TitrationCycleDays)) return NoChange;

            // The full IDF is built from the newest IDF, which may be a later partial one, so a
            // change made after a hypoglycaemic reading carries into it.
            var full = new Idf(newest) { Timestamp = timeOfUpdate, IsFullUpdate = true, IsPartialIdf = false, IsExternalIdf = false, IsInternalIdf = true, IsIgnoreMe = false, SheImpactedThisDoseComponent = DosageComponent.noneProposed };
            bool changed;
            if (newest.Regimen == Regimen.Regimen2)
            {
                changed = Step(full, DosageComponent.Din, PatientHistoryEventType.Breakfast, lastFull.Timestamp, timeOfUpdate, pheHistory);
                // This uses |= rather than ||, so the breakfast dose is still stepped when the
                // dinner dose has already changed.
                changed |= Step(full, DosageComponent.Bk, PatientHistoryEventType.Dinner, lastFull.Timestamp, timeOfUpdate, pheHistory);
            }
            else
            {
                changed = Step(full, DosageComponent.LA, PatientHistoryEventType.Breakfast, lastFull.Timestamp, timeOfUpdate, pheHistory);
            }
            // Without a change no IDF is written, so the last full IDF stays put and the next call
            // looks again at a window that has grown.
            if (!changed) return NoChange;
            newIdfs.Add(full);
            return NewIdfs;
        }

        /// <summary>
        /// Steps one dose by the median of its titrating readings since the last full IDF; false
        /// when there are too few readings or the median is in range.
        /// </summary>
        private bool Step(IIdf idf, DosageComponent component, PatientHistoryEventType titratingEvent, DateTime since, DateTime until, PheList pheHistory)
        {
            // The window is (since, until]: a reading stamped exactly at the last full IDF is left
            // out, and one at timeOfUpdate is counted. The idf passed in is changed in place.
            List<int> readings = pheHistory.Where(phe => phe.EventType == titratingEvent && phe.Timestamp > since && phe.Timestamp <= until).Select(phe => (int)phe.Glucose).ToList();
            if (readings.Count < constants.TitrationMinReadings) return false;
            int median = AlgorithmExtensions.Median(readings);
            short dose = GetDose(idf, component);
            // Both comparisons are strict, so a median equal to either bound counts as in range.
            // For example, with bounds 130 and 80, a median of 140 takes the first branch, 75
            // takes the second, and 130 or 80 return false.
            if (median > constants.TitrationRaiseAbove) SetDose(idf, component, Clamp(dose + AlgorithmExtensions.MAX_1_w_INT_MIN_05_to_10pct(dose)));
            else if (median < constants.TitrationLowerBelow) SetDose(idf, component, Clamp(dose + AlgorithmExtensions.MIN_neg1_w_neg10pct(dose)));
            else return false;
            return true;
        }

        private bool DrugsSupported(IIdf idf)
        {
            switch (idf.Regimen)
            {
                case Regimen.Regimen1: return constants.BasalDrug1ups.Contains(idf.LongActingInsulinDrugType);
                case Regimen.Regimen2: return constants.PremixedDrug1ups.Contains(idf.PremixedInsulinDrugType);
                case Regimen.Regimen3:
                case Regimen.Regimen4: return constants.BasalDrug1ups.Contains(idf.LongActingInsulinDrugType) && constants.BolusDrug1ups.Contains(idf.ShortActingInsulinDrugType);
                default: return false;
            }
        }

        /// <summary>
        /// The dose component that acted before a reading of this event.
        /// </summary>
        private static DosageComponent ComponentBefore(Regimen regimen, PatientHistoryEventType ev)
        {
            // Every event under Regimen1 maps to LA, Other included. For the other regimens, a
            // Dinner reading gives Bk under Regimen2 and Lun under Regimens 3 and 4.
            if (regimen == Regimen.Regimen1) return DosageComponent.LA;
            switch (ev)
            {
                case PatientHistoryEventType.Breakfast:
                case PatientHistoryEventType.Night: return regimen == Regimen.Regimen2 ? DosageComponent.Din : DosageComponent.LA;
                case PatientHistoryEventType.Bedtime: return DosageComponent.Din;
                case PatientHistoryEventType.Lunch: return DosageComponent.Bk;
                case PatientHistoryEventType.Dinner: return regimen == Regimen.Regimen2 ? DosageComponent.Bk : DosageComponent.Lun;
                default: return DosageComponent.noneProposed;
            }
        }

        /// <summary>
        /// Clamp takes an int, so a dose plus its step is summed without short overflow before
        /// bounding. With MaxDose 100, 104 becomes 100 and -3 becomes 0.
        /// </summary>
        private short Clamp(int value)
        {
            return (short)System.Math.Max(0, System.Math.Min(constants.MaxDose, value));
        }

        private static short GetDose(IIdf idf, DosageComponent component)
        {
            switch (component)
            {
                case DosageComponent.LA: return idf.LongActingDose;
                case DosageComponent.Bk: return idf.BreakfastDose;
                case DosageComponent.Lun: return idf.LunchDose;
                // Any component other than the first three, CF included, reads DinnerDose; the
                // callers here pass only LA, Bk, Lun or Din.
                default: return idf.DinnerDose;
            }
        }

        private static void SetDose(IIdf idf, DosageComponent component, short dose)
        {
            switch (component)
            {
                case DosageComponent.LA: idf.LongActingDose = dose; break;
                case DosageComponent.Bk: idf.BreakfastDose = dose; break;
                case DosageComponent.Lun: idf.LunchDose = dose; break;
                default: idf.DinnerDose = dose; break;
            }
        }

        private static short GetCarbRatio(IIdf idf, DosageComponent component)
        {
            switch (component)
            {
                case DosageComponent.Bk: return idf.BreakfastCarbRatio;
                case DosageComponent.Lun: return idf.LunchCarbRatio;
                // LA and CF would fall through to the dinner ratio; UpdateDosage calls this only
                // for Bk, Lun and Din.
                default: return idf.DinnerCarbRatio;
            }
        }

        private static void SetCarbRatio(IIdf idf, DosageComponent component, short ratio)
        {
            switch (component)
            {
                case DosageComponent.Bk: idf.BreakfastCarbRatio = ratio; break;
                case DosageComponent.Lun: idf.LunchCarbRatio = ratio; break;
                default: idf.DinnerCarbRatio = ratio; break;
            }
        }
    }
}
