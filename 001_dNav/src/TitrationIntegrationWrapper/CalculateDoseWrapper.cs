/*
 * Computes a dose locally by handing the fields of one IDF record to the dosing library's
 * CalculateDose. It first collects the ids of every basal, bolus and premixed drug in the database
 * into the constants object that library needs. It then picks the calculation by the record's
 * regimen.
 */
using dNav.Database;
using Lanvilor.dNav.Algolib.CalcDose;
using Lanvilor.dNav.Interfaces.General;
using System;
using System.Collections.Generic;

namespace dNav.TitrationIntegrationWrapper
{
    public static class CalculateDoseWrapper
    {
        public static short CalculateDose(dNav.Database.IDF fromIDF, DateTime atTimestampInLocalTime, short withGlucose, PatientHistoryEventType withEvent, short withCarbs=0)
        {
            // The drug lists are re-read from the database on every call, so a drug added later is
            // seen by the next calculation.
            List<dNav.Database.BasalDrug> basalDrugs = App.Database.GetAllBasalDrugs();
            var basaldrugList = new List<int>();
            foreach (dNav.Database.BasalDrug drugAny in basalDrugs)
            {
                basaldrugList.Add(drugAny.BasalDrug1up);
            }

            List<dNav.Database.BolusDrug> bolusDrugs = App.Database.GetAllBolusDrugs();
            var bolusdrugList = new List<int>();
            foreach (dNav.Database.BolusDrug drugAny in bolusDrugs)
            {
                bolusdrugList.Add(drugAny.BolusDrug1up);
            }

            List<dNav.Database.PreMixedDrug> premixedDrugs = App.Database.GetAllPreMixedDrugs();
            var premixeddrugList = new List<int>();
            foreach (dNav.Database.PreMixedDrug drugAny in premixedDrugs)
            {
                premixeddrugList.Add(drugAny.PreMixedDrug1up);
            }

            var clientConstants = new Qsr0015Constants(basaldrugList, bolusdrugList,premixeddrugList);

            var calculateDose = new CalculateDose(clientConstants);
            // Each regimen takes different IDF fields. Regimen 1 takes only the long-acting drug
            // and dose, and regimen 2 the premixed drug with breakfast and dinner doses. Regimen 3
            // takes long- and short-acting drugs with three meal doses and the correction factor.
            // Regimen 4 takes meal carb ratios instead of meal doses, plus withCarbs, which no
            // other regimen uses.
            switch (fromIDF.Regimen)
            {
                case Regimen.Regimen1:
                    return calculateDose.CalculateDoseReg1(fromIDF.LongActingInsulinDrugType, fromIDF.LongActingDose, withEvent, withGlucose);
                case Regimen.Regimen2:
                    return calculateDose.CalculateDoseReg2(fromIDF.PremixedInsulinDrugType, fromIDF.BreakfastDose, fromIDF.DinnerDose, withEvent, withGlucose);
                case Regimen.Regimen3:
                    return calculateDose.CalculateDoseReg3(fromIDF.LongActingInsulinDrugType, fromIDF.LongActingDose, fromIDF.ShortActingInsulinDrugType, fromIDF.BreakfastDose, fromIDF.LunchDose, fromIDF.DinnerDose, fromIDF.CorrectionFactor, withEvent, withGlucose);
                case Regimen.Regimen4:
                    return calculateDose.CalculateDoseReg4(fromIDF.LongActingInsulinDrugType, fromIDF.LongActingDose, fromIDF.ShortActingInsulinDrugType, fromIDF.BreakfastCarbRatio, fromIDF.LunchCarbRatio, fromIDF.DinnerCarbRatio, fromIDF.CorrectionFactor, withEvent, withGlucose, withCarbs);
                // Any other regimen returns -1 without calling the library.
                default:
                    return -1;
            }
        }
    }
}
