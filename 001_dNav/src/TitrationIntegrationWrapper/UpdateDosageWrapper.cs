/*
 * Runs the dosing library's titration over the stored history. It rebuilds the drug constants and
 * the Titrate engine from the database, then converts stored patient history events and IDF
 * records into the library's types. It returns the library's result code together with the list of
 * new IDFs. The static Constants field is shared state: it is set at the top of UpdateDosageInApp
 * and read by GetPHEHistory, so it must be assigned before the history is built.
 */
using Lanvilor.dNav.Algolib.CalcDose;
using Lanvilor.dNav.Algolib.UpdateDosage;
using Lanvilor.dNav.Interfaces.General;
using Lanvilor.dNav.Interfaces.UpdateDosage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace dNav.TitrationIntegrationWrapper
{
    public static class UpdateDosageWrapper
    {
        private static IConfigurationConstants Constants;
        private static IUpdateDosage Titrate;

        public static Tuple<short, List<IIdf>> UpdateDosageInApp(DateTime timeOfUpdate)
        {
            List<int> basaldrugList = App.Database.GetAllBasalDrugs().Select(drugAny => drugAny.BasalDrug1up).ToList();
            List<int> bolusdrugList = App.Database.GetAllBolusDrugs().Select(drugAny => drugAny.BolusDrug1up).ToList();
            List<int> premixeddrugList = App.Database.GetAllPreMixedDrugs().Select(drugAny => drugAny.PreMixedDrug1up).ToList();

            Constants = new Qsr0015Constants(basaldrugList, bolusdrugList, premixeddrugList);
            Titrate = new Lanvilor.dNav.Algolib.UpdateDosage.Titrate(Constants);

            PheList pheHistory = GetPHEHistory(timeOfUpdate);
            List<IIdf> idfHistory = GetIDFHistory();
            var newIdfs = new List<IIdf>();
            // newIdfs starts empty and is returned alongside the result, holding whatever
            // UpdateDosage adds to it.
            short result = Titrate.UpdateDosage(timeOfUpdate, newIdfs, idfHistory, pheHistory);
            return new Tuple<short, List<IIdf>>(result, newIdfs);
        }

        private static List<IIdf> GetIDFHistory()
        {
            var idfs = new List<IIdf>();
            foreach (IIdf idfAny in App.Database.GetAllIDFsDesc())
            {
                idfs.Add(new Idf(idfAny));
            }

            // The list is newest first, so idfs[i + 1] is the record just before idfs[i]. A record
            // stamped exactly one second after its predecessor counts as a partial update; any
            // other gap, and the oldest record, counts as a full update.
            for (int i = 0; i < idfs.Count; i++)
            {
                IIdf current = idfs[i];
                if (i + 1 < idfs.Count && current.Timestamp == idfs[i + 1].Timestamp.AddSeconds(1))
                {
                    IIdf previous = idfs[i + 1];
                    current.IsPartialIdf = true;
                    // The checks run in order LA, Bk, Lun, Din, and each match overwrites the
                    // last. Only the latest differing component is kept; e.g. if both the
                    // long-acting and dinner values changed, Din is recorded.
                    if (current.LongActingDose != previous.LongActingDose)
                    {
                        current.SheImpactedThisDoseComponent = DosageComponent.LA;
                    }
                    if (current.BreakfastDose != previous.BreakfastDose || current.BreakfastCarbRatio != previous.BreakfastCarbRatio)
                    {
                        current.SheImpactedThisDoseComponent = DosageComponent.Bk;
                    }
                    if (current.LunchDose != previous.LunchDose || current.LunchCarbRatio != previous.LunchCarbRatio)
                    {
                        current.SheImpactedThisDoseComponent = DosageComponent.Lun;
                    }
                    if (current.DinnerDose != previous.DinnerDose || current.DinnerCarbRatio != previous.DinnerCarbRatio)
                    {
                        current.SheImpactedThisDoseComponent = DosageComponent.Din;
                    }
                }
                else
                {
                    current.IsFullUpdate = true;
                }
            }
            return idfs;
        }

        private static PheList GetPHEHistory(DateTime fromThisDate)
        {
            var pheList = new PheList();
            // Fetches the PHEs of the 28 days up to the given date; re-sorted newest first, which
            // the titration library receives.
            foreach (IPhe pheAny in App.Database.GetMostRecentPHEs(28, fromThisDate))
            {
                // Each event is copied into the library's Phe type with the current Constants.
                IPhe phe = new Phe(pheAny.Timestamp, pheAny.EventType, pheAny.Glucose, pheAny.Carbs, Constants);
                pheList.Add(phe);
            }
            pheList.ResortByTimestampDesc();
            return pheList;
        }
    }
}
