// Part of the server stand-in: the SaaS titration, which runs the titration library on the
// user's IDFs and readings as the phone's UpdateDosageWrapper does, so cloud and phone agree.
using System;
using System.Collections.Generic;
using System.Linq;
using dNav.Common;
using Lanvilor.dNav.Algolib.CalcDose;
using Lanvilor.dNav.Algolib.UpdateDosage;
using Lanvilor.dNav.Interfaces.General;
using Lanvilor.dNav.Interfaces.UpdateDosage;

namespace Backend
{
    public static class Saas
    {
        private const double DaysOfReadings = 28;

        public static PheResultDTO Titrate(DrugLists drugs, UserData user, PheDTOSaaS reading)
        {
            var constants = new Qsr0015Constants(drugs.Basal, drugs.Bolus, drugs.Premixed);
            DateTime timeOfUpdate = reading.Timestamp.AddSeconds(1);
            List<IIdf> idfHistory = user.SaasIdfs.OrderByDescending(i => i.Timestamp).Select(ToIdf).ToList();
            var pheHistory = new PheList();
            foreach (PheDTOSaaS phe in user.SaasPhes.Where(p => p.Timestamp <= timeOfUpdate && p.Timestamp >= timeOfUpdate.AddDays(-DaysOfReadings)))
            {
                pheHistory.Add(new Phe(phe.Timestamp, (PatientHistoryEventType)Enum.Parse(typeof(PatientHistoryEventType), phe.Type), (short)phe.Glucose, (short)(phe.Carbs ?? 0), constants));
            }
            pheHistory.ResortByTimestampDesc();

            var newIdfs = new List<IIdf>();
            short result = new Lanvilor.dNav.Algolib.UpdateDosage.Titrate(constants).UpdateDosage(timeOfUpdate, newIdfs, idfHistory, pheHistory);
            List<IdfDTOSaaS> newDtos = newIdfs.Select(ToDto).ToList();
            user.SaasIdfs.AddRange(newDtos);
            return new PheResultDTO
            {
                newPHE = reading,
                getDoseStatus = result == 255 ? (idfHistory.Count == 0 ? "NO_CURRENT_PRESCRIPTION" : "DOSE_ERROR") : "DOSE_OK",
                newAIDFGenerated = result == 1,
                newAIDFs = newDtos
            };
        }

        private static IIdf ToIdf(IdfDTOSaaS dto)
        {
            return new dNav.Database.IDF
            {
                Regimen = (Regimen)dto.Regimen, Timestamp = dto.Timestamp, IsFullUpdate = dto.IsFullUpdate, IsPartialIdf = !dto.IsFullUpdate,
                IsExternalIdf = dto.IsExternalIdf, IsInternalIdf = !dto.IsExternalIdf, IsIgnoreMe = dto.IsIgnoreMe,
                SheImpactedThisDoseComponent = Enum.TryParse(dto.SheImpactedThisDoseComponent, out DosageComponent c) ? c : DosageComponent.noneProposed,
                LongActingInsulinDrugType = dto.LongActingDrugType ?? 0, ShortActingInsulinDrugType = dto.ShortActingInsulinDrugType ?? 0, PremixedInsulinDrugType = dto.PreMixedDrugType ?? 0,
                LongActingDose = (short)(dto.LongActingDose ?? 0), BreakfastDose = (short)(dto.BreakfastDose ?? 0), LunchDose = (short)(dto.LunchDose ?? 0),
                DinnerDose = (short)(dto.DinnerDose ?? 0), CorrectionFactor = (short)(dto.CorrectionFactor ?? 0), BreakfastCarbRatio = (short)(dto.BreakfastCarbRatio ?? 0),
                LunchCarbRatio = (short)(dto.LunchCarbRatio ?? 0), DinnerCarbRatio = (short)(dto.DinnerCarbRatio ?? 0)
            };
        }

        private static IdfDTOSaaS ToDto(IIdf idf)
        {
            return new IdfDTOSaaS
            {
                Regimen = (int)idf.Regimen, Timestamp = idf.Timestamp, IsFullUpdate = idf.IsFullUpdate, IsExternalIdf = idf.IsExternalIdf, IsIgnoreMe = idf.IsIgnoreMe,
                SheImpactedThisDoseComponent = idf.SheImpactedThisDoseComponent.ToString(),
                LongActingDrugType = idf.LongActingInsulinDrugType, ShortActingInsulinDrugType = idf.ShortActingInsulinDrugType, PreMixedDrugType = idf.PremixedInsulinDrugType,
                LongActingDose = idf.LongActingDose, BreakfastDose = idf.BreakfastDose, LunchDose = idf.LunchDose, DinnerDose = idf.DinnerDose,
                CorrectionFactor = idf.CorrectionFactor, BreakfastCarbRatio = idf.BreakfastCarbRatio, LunchCarbRatio = idf.LunchCarbRatio, DinnerCarbRatio = idf.DinnerCarbRatio
            };
        }
    }
}
