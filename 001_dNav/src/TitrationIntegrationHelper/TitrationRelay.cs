/*
 * Relays dose calculations and dosage updates either to local wrappers or to a cloud service, and
 * converts the answers into plain result objects. Dose calculation always goes through
 * CalculateDoseWrapper. Dosage updates branch on the request's titration location. On the phone,
 * the wrapper's tuple is copied straight into the result. In the cloud, the request is mapped to a
 * PheDTOSaaS and sent synchronously through SAASHelper, and the returned status string and new IDF
 * records are converted back into a short code and an IDF list.
 */
using dNav.Common;
using dNav.Database;
using dNav.Network;
using dNav.TitrationIntegrationWrapper;
using Lanvilor.dNav.Interfaces.General;
using Lanvilor.dNav.Interfaces.UpdateDosage;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace dNav.TitrationIntegrationHelper
{
    public static class TitrationRelay
    {
        /// <summary>
        /// Runs the calculation synchronously. Success starts false and is set true only for a dose
        /// from 0 through 254. A returned 255 keeps Dose at 255 but leaves Success false.
        /// </summary>
        public static CalculateDoseResult CalculateDoseAsyncREALLYSYNC(CalculateDoseRequest request)
        {
            var ret = new CalculateDoseResult
            {
                Success = false,
            };

            ret.Dose = CalculateDoseWrapper.CalculateDose(request.ActiveIDF, request.TimeOfReading, request.Glucose, request.EventType, request.Carbs);
            // byte.MaxValue is 255, so negative doses and doses of 255 or more are treated as
            // failures.
            if (ret.Dose >= 0 && ret.Dose < byte.MaxValue)
            {
                ret.Success = true;
            }

            return ret;
        }

        /// <summary>
        /// Returns null when the location matches neither case or when the cloud call returns null,
        /// so callers must check for null.
        /// </summary>
        public static UpdateDosageResult UpdateDosageAsyncREALLYSYNC(UpdateDosageRequest request)
        {
            UpdateDosageResult? ret = null;
            switch (request.TitrationLocation)
            {
                case TitrationLocation.OnPhone:
                    var (Result, AIDFs) = UpdateDosageWrapper.UpdateDosageInApp(request.TimeOfReading);
                    ret = new UpdateDosageResult
                    {
                        Result = Result,
                        AIDFs = AIDFs,
                    };
                    break;
                case TitrationLocation.InCloud:
                    // Null carbs, dose and recommended dose stay null instead of being defaulted.
                    // The event type is sent as its enum name, which is null for an undefined
                    // value.
                    var request2 = new PheDTOSaaS
                    {
                        Carbs = request.Carbs is not null ? (short)request.Carbs : null,
                        Dose = request.Dose is not null ? (short)request.Dose : null,
                        Type = Enum.GetName(typeof(PatientHistoryEventType), request.EventType),
                        Glucose = request.Glucose,
                        Timestamp = request.PHETimestamp,
                        TimeOfReading = request.TimeOfReading,
                        RecommendedDose = request.RecommendedDose is not null ? (short)request.RecommendedDose : null
                    };
                    // Blocks the calling thread on the async call. GetAwaiter().GetResult()
                    // rethrows the task's exception directly rather than wrapped in an
                    // AggregateException.
                    var r = SAASHelper.GetUpdateDosage(request2).GetAwaiter().GetResult();
                    if(r is not null)
                    {
                        var s = r.getDoseStatus;
                        // DOSE_OK gives 1 when new IDFs were generated and 0 otherwise.
                        // NOT_DOSING_EVENT gives 0. Any other status, including an unknown or null
                        // string, gives 255.
                        short res =
                            s == "DOSE_OK" ? (r.newAIDFGenerated.GetValueOrDefault() ? (short)1 : (short)0) :
                            s == "NOT_DOSING_EVENT" ? (short)0 :
                            s == "DOSE_ERROR" || s == "NO_CURRENT_PRESCRIPTION" ? byte.MaxValue :
                            byte.MaxValue;
                        var aidfRes = new List<IIdf>();
                        // A missing flag counts as false, so no records are read and the result
                        // carries an empty list rather than null.
                        if (r.newAIDFGenerated.GetValueOrDefault())
                        {
                            foreach (var a in r.newAIDFs)
                            {
                                // Each cloud record becomes an IDF marked as a titration result.
                                // The partial and internal flags are the negations of the
                                // full-update and external flags. Missing drug types and doses
                                // default to zero.
                                aidfRes.Add(new IDF
                                {
                                    IsResultOfTitration = true,
                                    Regimen = (Regimen)a.Regimen,
                                    Timestamp = a.Timestamp,
                                    IsFullUpdate = a.IsFullUpdate,
                                    IsPartialIdf = !a.IsFullUpdate,
                                    IsInternalIdf = !a.IsExternalIdf,
                                    IsExternalIdf = a.IsExternalIdf,
                                    IsIgnoreMe = a.IsIgnoreMe,
                                    LongActingInsulinDrugType = a.LongActingDrugType ?? 0,
                                    ShortActingInsulinDrugType = a.ShortActingInsulinDrugType ?? 0,
                                    PremixedInsulinDrugType = a.PreMixedDrugType ?? 0,
                                    LongActingDose = (short)(a.LongActingDose ?? 0),
                                    BreakfastDose = (short)(a.BreakfastDose ?? 0),
                                    LunchDose = (short)(a.LunchDose ?? 0),
                                    DinnerDose = (short)(a.DinnerDose ?? 0),
                                    CorrectionFactor = (short)(a.CorrectionFactor ?? 0),
                                    BreakfastCarbRatio = (short)(a.BreakfastCarbRatio ?? 0),
                                    DinnerCarbRatio = (short)(a.DinnerCarbRatio ?? 0),
                                    LunchCarbRatio = (short)(a.LunchCarbRatio ?? 0),
                                });
                            }
                        }
                        ret = new UpdateDosageResult
                        {
                            Result = res,
                            AIDFs = aidfRes
                        };
                    }
                    break;

            }

            return ret;

        }
    }

    /// <summary>
    /// ActiveIDF may be null and is handed to the wrapper as it is.
    /// </summary>
    public class CalculateDoseRequest
    {
        public short Glucose;
        public short Carbs;
        public PatientHistoryEventType EventType;
        public IDF? ActiveIDF;
        public DateTime TimeOfReading;
    }

    public class CalculateDoseResult
    {
        public short Dose;
        public bool Success;
    }

    public class UpdateDosageRequest
    {
        /// <summary>
        /// These nullable values pass unchanged into the cloud request; the phone path uses only
        /// TimeOfReading.
        /// </summary>
        public short? Carbs;
        public short? Dose;
        public short? RecommendedDose;
        public PatientHistoryEventType EventType;
        public short Glucose;
        public DateTime TimeOfReading;
        public DateTime PHETimestamp;
        public TitrationLocation TitrationLocation;
    }

    public class UpdateDosageResult
    {
        /// <summary>
        /// On the cloud path this is 0, 1 or 255, as mapped from the status string. On the phone it
        /// is whatever the wrapper returns.
        /// </summary>
        public short Result;

        public List<IIdf> AIDFs;
    }
}
