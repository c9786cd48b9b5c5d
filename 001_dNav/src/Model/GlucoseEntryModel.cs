/*
 * Holds one glucose entry while the user moves through the entry screens, and writes it to the
 * local database as a PHE row. The constructor loads the most recent IDF, which fixes Regimen;
 * setting EntryEvent then picks the drug name from that IDF and regimen, so an IDF must be loaded
 * before the event is set. SaveToDatabase inserts a PHE on its first call and updates that same
 * cached row afterwards, until DeleteFromDatabase drops both the row and the cache. For pushed
 * readings, UpdateStatusOfPushedBG records a new push status on the matching stored record.
 */
using System;
using Lanvilor.dNav.Interfaces.General;
using Xamarin.Forms;
using dNav.Common;
using dNav.Common.Models;
using dNav.Database;

namespace dNav.Model
{
    public class GlucoseEntryModel
    {
        public string ScreenSequence { get; set; }

        /// <summary>
        /// Appends one character per screen visited; when ScreenSequence is still null, the first
        /// call leaves it holding just that one character.
        /// </summary>
        public void AddScreenToSequence(char screenCode)
        {
            ScreenSequence += screenCode;
        }
        public bool IsFromCloud { get; set; }

        public Regimen Regimen { get; private set; }

        public short Glucose { get; set; }
        public DateTime EntryDateTime { get; set; }


        PatientHistoryEventType _event;
        public PatientHistoryEventType EntryEvent
        {
            get
            {
                return _event;
            }
            // Drug is recomputed only here, so a later regimen change from
            // GetLatestAIDFInCaseItChanged leaves Drug as it was until EntryEvent is set again.
            // Regimen1 takes the basal drug, Regimen2 the premixed drug, and Regimens 3 and 4 take
            // basal at bedtime and bolus for every other event; any other regimen leaves Drug
            // unchanged.
            set
            {
                _event = value;
                switch (Regimen)
                {
                    case Regimen.Regimen1:
                        Drug = MyAIDF.BasalDrugName;
                        break;
                    case Regimen.Regimen2:
                        Drug = MyAIDF.PreMixedDrugName;
                        break;
                    case Regimen.Regimen3:
                    case Regimen.Regimen4:
                        if (EntryEvent == PatientHistoryEventType.Bedtime)
                        {
                            Drug = MyAIDF.BasalDrugName;
                        }
                        else
                        {
                            Drug = MyAIDF.BolusDrugName;
                        }
                        break;
                }
            }
        }

        public string Drug { get; set; }
        public string EventName => ConfigConstants.GetConfigifiedStringNameForEvent(EntryEvent);

        public string CarbsInput { get; set; }
        public short Carbs { get; set; }
        /// <summary>
        /// A low reading never counts as a dosing event, even when the regimen doses on this event.
        /// </summary>
        public bool IsDosingEvent => Constants.IsDosingEventForRegimen(EntryEvent, Regimen) && !IsLowGlucose;

        /// <summary>
        /// Example: a glucose of 59 is low, 60 is not.
        /// </summary>
        public bool IsLowGlucose { get { return Glucose < 60; } }

        public short RecommendedDose { get; set; }
        public short DoseTakenByUser { get; set; }

        public bool IsNextEnabled => Glucose > 0;

        public int PushGlucose1Up { get; set; }
        public bool IsDemoScenario { get; set; }
        public int Scenario1up { get; set; }
        public IDF MyAIDF { get; private set; }

        public GlucoseEntryModel()
        {
          GetLatestAIDFInCaseItChanged();
        }

        /// <summary>
        /// Reloads the newest IDF and takes its Regimen. On the first call, from the constructor,
        /// there is nothing to compare against; on later calls a newer timestamp is logged as a
        /// warning and a changed regimen as critical, but the new IDF and regimen are kept either
        /// way.
        /// </summary>
        public void GetLatestAIDFInCaseItChanged()
        {
          var origIDF = MyAIDF;
          MyAIDF = App.Database.GetMostRecentIDF();

          Regimen = MyAIDF.Regimen;

          if (origIDF == null)
          {
            return;
          }

          if (origIDF.Timestamp < MyAIDF.Timestamp)
          { //something terrible has happened
            string msg = "(INFO=4 not ERROR=3, but want it sent w/1/2/3level) While on E1 a previous PHE DID titrate, changing AIDF timestamp from " + origIDF.TimestampStr + " to " + MyAIDF.TimestampStr;
            App.DB.LogWarn("GlucoseEntryModel", "GetLatestAIDFInCaseItChanged", msg);
          }

          if (origIDF.Regimen != MyAIDF.Regimen)
          { //something terrible has happened
            string msg = string.Format("While on E1 a previous PHE DID titrate, but changed the **Regimen** from {0} to {1}", 
              origIDF.Regimen, MyAIDF.Regimen);
            App.DB.LogCritical("GlucoseEntryModel", "GetLatestAIDFInCaseItChanged", msg);
          }
        } 
  
        /// <summary>
        /// Row cached by the first save; while it is null, the next save inserts a new PHE.
        /// </summary>
        Database.PHE _phe;
        /// <summary>
        /// Passing pheIsFinalized as false marks the row as waiting to send. On an update,
        /// SetRowUpdated chooses whether the update or the create timestamp is refreshed. Every
        /// call, insert or update, also records a BG entry style: manual when PushGlucose1up is 0,
        /// auto otherwise.
        /// </summary>
        public Database.PHE SaveToDatabase(bool pheIsFinalized, bool SetRowUpdated = false)
        {
          if (_phe == null)
          {
            _phe = new Database.PHE()
            {
              //add newly created phe to database
              Timestamp = EntryDateTime,
              EventType = EntryEvent,
              Glucose = Glucose,
              Carbs = Carbs,
              InsulinDose = DoseTakenByUser,
              InsulinDoseRecommended = RecommendedDose,
              PushGlucose1up = PushGlucose1Up,
              Regimen = Regimen,
              ScreenSequence = ScreenSequence,
              AppFingrprint = App.AppFingerprint,
              MyAIDF = MyAIDF,
              RowCreateDtmUTC_Phone = DateTime.UtcNow,
              SyncedToServerUTC = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc),
              IsWaitToSendBcNotFinalizedYet = !pheIsFinalized,
              IsSentAsDebugDump = false
            };
            App.Database.AddPHE(_phe);
          } 
          else
          { //upsert into database
            _phe.Timestamp = EntryDateTime;
            _phe.EventType = EntryEvent;
            _phe.Glucose = Glucose;
            _phe.Carbs = Carbs;
            _phe.InsulinDose = DoseTakenByUser;
            _phe.InsulinDoseRecommended = RecommendedDose;
            _phe.PushGlucose1up = PushGlucose1Up;
            _phe.Regimen = Regimen;
            _phe.ScreenSequence = ScreenSequence;
            _phe.AppFingrprint = App.AppFingerprint;
            _phe.MyAIDF = MyAIDF;
            if (SetRowUpdated)
              _phe.RowUpdateDtmUTC_Phone = DateTime.UtcNow;
            else
              _phe.RowCreateDtmUTC_Phone = DateTime.UtcNow;

            _phe.IsWaitToSendBcNotFinalizedYet = !pheIsFinalized;
            // Once the entry is finalized, a row that was earlier sent as a debug dump has that
            // flag reset.
            if ((_phe.IsSentAsDebugDump) && (pheIsFinalized))
            { //this can happen eg whenever we get enter a BG-PHE then user navigates away to eg home and then back to e1, then out, then back, etc
              _phe.IsSentAsDebugDump = false;
            }

            App.Database.UpdatePHE(_phe);
          }

          if (_phe.PushGlucose1up == 0)
          {
            App.Database.AddBGEntryStyle(Database.AppUseDetails.BGEntryStyle.MANUAL_SAVE);
          }
          else
          {
            App.Database.AddBGEntryStyle(Database.AppUseDetails.BGEntryStyle.AUTO_SAVE);
          }


          return _phe;
        }

        /// <summary>
        /// Clearing the cache makes the next SaveToDatabase insert a fresh PHE rather than update
        /// the deleted one.
        /// </summary>
        public void DeleteFromDatabase()
        {
          if (_phe != null)
          {
            App.Database.DeletePHE(_phe);
            _phe = null;
          }
        }

        /// <summary>
        /// Returns early for a manual entry (PushGlucose1Up of 0), when no pushed record is found,
        /// or when the stored status already matches; only a real change is written, and then it is
        /// logged under the pushed-BG logging bit.
        /// </summary>
        public void UpdateStatusOfPushedBG(Common.Enums.PushToPhoneStatusXTRA newPushToPhoneStatus)
        {
          if (PushGlucose1Up == 0)
          { //this glucose wasn't pushed, it was entered manually
            return;
          }

          var pushedBG = App.Database.GetPushedBGInfo(PushGlucose1Up);

          if (pushedBG == null)
          { //glucose not yet found in database
            return;
          }

          if (pushedBG.PushToPhoneStatus == (int)newPushToPhoneStatus)
          { //same as current - no change
            return;
          }


          pushedBG.PushToPhoneStatus = (int)newPushToPhoneStatus;
          App.Database.UpdatePushedBGInfo(pushedBG);

          string cName = "GlucoseEntryModel";
          string mName = "UpdateStatusOfPushedBG";
          int LOGGING_TO_FILE_ENABLED = UserDTO.LOGBIT_ProcessPushedBG;
          App.DB.LogDebugIf(LOGGING_TO_FILE_ENABLED, cName, mName, string.Format("AppStat={0} BG={1}", (int)newPushToPhoneStatus, pushedBG.PushGlucose1up));

        }



    }
}
