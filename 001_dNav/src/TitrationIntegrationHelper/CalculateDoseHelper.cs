/*
 * Wraps a single dose calculation: it builds a CalculateDoseRequest, passes it to TitrationRelay,
 * and stores the outcome on the shared instance's Dose, IsDoseAlreadyRecommended and
 * IsDosageUpdateSinceLastDose properties. Both flags are derived from patient history events read
 * through App.Database. A failed response keeps its error code in Dose and is logged as critical
 * together with the serialized request.
 */
using Lanvilor.dNav.Algolib.CalcDose;
using Lanvilor.dNav.Interfaces.General;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace dNav.TitrationIntegrationHelper
{
    public class CalculateDoseHelper
    {
        /// <summary>
        /// One shared instance. Each call overwrites the properties, so they describe only the
        /// latest calculation and should be read right after it.
        /// </summary>
        public static CalculateDoseHelper Shared = new CalculateDoseHelper();
        public short Dose { get; set; }
        public bool IsDoseAlreadyRecommended { get; private set; }
        public bool IsDosageUpdateSinceLastDose { get; private set; }

        private CalculateDoseHelper()
        {
        }
        public CalculateDoseResult CalculateDoseAsyncREALLYSYNC(dNav.Database.IDF idf, DateTime timeEntered, short glucose, PatientHistoryEventType eventType, short carbs = 0)
        {
            var calculateDoseRequest = new CalculateDoseRequest
            {
                Glucose = glucose,
                Carbs = carbs,
                EventType = eventType,
                ActiveIDF = idf,
                TimeOfReading = timeEntered,
            };

            // TitrationLocationPreferenceOverride is not set above, so the request carries null
            // there.
            var response = TitrationRelay.CalculateDoseAsyncREALLYSYNC(calculateDoseRequest);
            if (response.Success)
            {
                IsDoseAlreadyRecommended = ShouldAlreadyRecommendedBeSet(eventType, timeEntered);
                IsDosageUpdateSinceLastDose = ShouldDosageUpdatedFlagBeSet(idf, response.Dose, eventType);
                Dose = response.Dose;
            }
            else
            {
                // On failure Dose still takes response.Dose, which is the error code handled by
                // the switch below, so readers must check Success before treating Dose as an
                // amount.
                IsDoseAlreadyRecommended = ShouldAlreadyRecommendedBeSet(eventType, timeEntered);
                IsDosageUpdateSinceLastDose = false; //would have been set in dose determination by the time of the exception;
                Dose = response.Dose;
                
                string exceptionMessage;
                // Known codes map to labeled messages; any other value is logged as unknown
                // together with its number.
                switch (response.Dose)
                {
                    case -101:
                        exceptionMessage = "_rc_glucoseTooLow (-101)";
                        break;
                    case -110:
                        exceptionMessage = " _rc_NoExternalIdfFound (-110)";
                        break;
                    case -111:
                        exceptionMessage = " _rc_BadIdfCorrectionFactorOORange (-111)";
                        break;
                    case -112:
                        exceptionMessage = "_rc_BadIdfInvalidLADrug (-112)";
                        break;
                    case -113:
                        exceptionMessage = "_rc_BadIdfInvalidSADrug (-113)";
                        break;
                    case -114:
                        exceptionMessage = "_rc_BadIdfInvalidPremixDrug (-114)";
                        break;
                    case -115:
                        exceptionMessage = "_rc_BadIdfComponentOORange (-115)";
                        break;
                    case -116:
                        exceptionMessage = "_rc_BadIdfRatioOORange (-116)";
                        break;
                    case -117:
                        exceptionMessage = "_rc_EventDoesNotApplyToRegimen  (-117)";
                        break;
                    case 255:
                        exceptionMessage = "Error (255)";
                        break;
                    default:
                        exceptionMessage = $"Unknown error ({response.Dose})";
                        break;
                }

                // The request is serialized as JSON into the log entry so the failing inputs can
                // be reproduced.
                string msg = "ERROR code returned from CalcCose: " + exceptionMessage + ", doseRequest=" + Newtonsoft.Json.JsonConvert.SerializeObject(calculateDoseRequest);
                App.DB.LogCritical("CalculateDoseHelper", "CalculateDoseAsyncREALLYSYNC", msg);
            }
            return response;
        }

        private bool ShouldAlreadyRecommendedBeSet(PatientHistoryEventType eventType, DateTime timeEntered)
        {
            // Looks back 30 minutes from the reading, e.g. a reading at 08:00 fetches events of
            // the same type from 07:30 on. An empty result gives false, and low-glucose events
            // alone do not count as a prior recommendation.
            List<dNav.Database.PHE> phes = App.Database.GetPHEsOfEventTypeAndOnOrAfterTimestamp(eventType, timeEntered.AddMinutes(-30));
            foreach (var phe in phes)
            {
                if (!phe.IsLowGlucoseEvent)
                {
                    return true; //at least one event of this type in the last 30 minutes is not a low glucose event
                }
            }
            return false; //all are low glucose
        }

        /// <summary>
        /// Any of the three early exits yields false. Otherwise the new dose is compared with the
        /// recommendation stored on the latest event of this type; e.g. a dose of 12 against a
        /// stored 10 gives true, and 10 against 10 gives false.
        /// </summary>
        private bool ShouldDosageUpdatedFlagBeSet(dNav.Database.IDF idf, short dose, PatientHistoryEventType patientHistoryEvent)
        {

            if (!Constants.IsDosingEventForRegimen(patientHistoryEvent, idf.Regimen))
            {
                return false;
            }
            dNav.Database.PHE correspondingPHE = App.Database.GetMostRecentPHEForEvent(patientHistoryEvent, true); //get most recent corresponding event AFTER the event is saved.
            if (correspondingPHE == null)
            {
                return false;
            }
            if (correspondingPHE.Regimen != idf.Regimen) //if regimen has switched during this time, return false
            {
                return false;
            }

            return (dose != correspondingPHE.InsulinDoseRecommended);
        }
    }
}
