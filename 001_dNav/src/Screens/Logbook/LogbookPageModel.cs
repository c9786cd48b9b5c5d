/*
 * Fills an observable list of logbook entries from the database's PHE records, one batch at a
 * time. The constructor loads the first batch. Each later AddRows call removes the trailing
 * more-button entry, skips the readings already shown, and appends up to the requested number of
 * new ones. If records remain after that, it appends a new more-button entry. The shared numRows
 * field ties the calls together, and records flagged IsIgnoreMe are left out of both the skipping
 * and the counting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using dNav.Database;
using Lanvilor.dNav.Interfaces.General;

namespace dNav.Screens.Logbook
{

    public class LogbookPageModel
    {
        /// <summary>
        /// Counts only the reading entries added so far, not the more-button entry. The next
        /// AddRows call uses it as its skip count.
        /// </summary>
        int numRows;

        public Color BackgroundColor { get{ return ConfigConstants.All_BackgroundColor; } }
        public string HelpIconText  { get{ return ConfigConstants.All_HelpIconText; } }
        public string TitleText     { get{ return ConfigConstants.Logbook_TitleText; } }
        public Thickness PaddingOnRow  { get{ return ConfigConstants.Logbook_PaddingOnRow; } }

        public ObservableCollection<Entry> Entries { get; set; }
        public LogbookPageModel()
        {
            Entries = new ObservableCollection<Entry>();
            numRows = 0;
            AddRows(ConfigConstants.Logbook_NumToStartWith);
        }

        public void AddRows(int numToAdd) {
            // Only the first more-button entry is removed. The break is required because changing
            // the collection inside foreach makes the enumerator throw on its next step.
            foreach (Entry e in Entries) {
                if (e.IsMoreButton) {
                    Entries.Remove(e);
                    break;
                }
            }
            List<PHE> list = App.Database.GetAllPHEs(false);
            // With no records, the method returns without adding a more-button entry.
            if (list == null || list.Count == 0) {
                return;
            }

            int numberToSkip = numRows;
            foreach (PHE phe in list) {
                if (phe.IsIgnoreMe) {
                    continue;
                }
                // Pre-decrement: with numRows 3, the first three non-ignored records yield 2, 1
                // and 0 and are skipped. The fourth yields -1 and is shown.
                if (--numberToSkip >= 0) {
                    continue;
                }
                // Post-decrement: with numToAdd 10, ten records are added and the eleventh turns
                // into the more-button entry, which proves one more exists. If the list ends
                // first, no button is added. A negative value never reaches 0, so all remaining
                // records are added.
                if (numToAdd-- == 0) {
                    string moreText;
                    // Example: with 25 non-ignored records and numRows 20, numberLeft is 5. A step
                    // of 5 or more picks the LastN label; a smaller step picks NextNOfTotal with
                    // the step and 5.
                    int numberLeft = list.FindAll(p => !p.IsIgnoreMe).Count - numRows;
                    if (ConfigConstants.Logbook_NumToAddEachTime >= numberLeft)  {
                        moreText = string.Format(ConfigConstants.Logbook_LastN, numberLeft);
                    }
                    else {
                        moreText = string.Format(ConfigConstants.Logbook_NextNOfTotal, 
                            ConfigConstants.Logbook_NumToAddEachTime, numberLeft);
                    }
                    Entry moreEntry = new Entry { 
                        IsReadingEntry = false, IsMoreButton = true, ShowMoreLabel = moreText, 
                        Row1StartText = "", Row1EndText  = "", Row2StartText = "", Row2EndText = "",
                        Row3StartText = "", Row3EndText = "", Row4StartText = "", Row4EndText = ""
                    };
                    Entries.Add(moreEntry);
                    // The return stops the loop, so the record that triggered the button is left
                    // for the next call.
                    return;
                }

                DateTime date  = phe.Timestamp;
                string bgText;
                // MG_DL shows Glucose as stored, MMOL_L converts it, and any other unit shows
                // "unit?".
                switch (ConfigConstants.All_BGUnitOfMeasure) {
                    case ConfigConstants.BG_CONCENTRATION_UNIT.MG_DL:
                        bgText = string.Format("{0}", phe.Glucose);
                        break;
                    case ConfigConstants.BG_CONCENTRATION_UNIT.MMOL_L:
                        bgText = Constants.BGinMgPerDLIntoMmolPerLString(phe.Glucose);
                        break;
                    default:
                        bgText = "unit?";
                        break;
                }
                string eventText = phe.EventName;
                // Carbs of zero or less give an empty text.
                string carbText = (phe.Carbs > 0) ? string.Format(ConfigConstants.Logbook_CarbsFormat, phe.Carbs) : "";
                string insulinText = string.Format(ConfigConstants.Logbook_InsulinFormat, phe.InsulinDose);
                string bgUnitText = ConfigConstants.All_BGUnitText;

                // Carbs show only for regimen 4 meal events; any other regimen or event blanks
                // them even when Carbs is above zero.
                if (phe.Regimen != Regimen.Regimen4 ||
                    (phe.EventType != PatientHistoryEventType.Breakfast &&
                        phe.EventType != PatientHistoryEventType.Lunch &&
                        phe.EventType != PatientHistoryEventType.Dinner)) {
                    carbText = "";
                }

                // Only the regimen's dosing events show a dose.
                if (!Constants.IsDosingEventForRegimen(phe.EventType, phe.Regimen)) {
                    insulinText = "";
                }

                // Every row template receives the same six arguments in the same order: date, BG,
                // event, carbs, insulin and unit (indexes 0 to 5). The template alone decides what
                // a row shows, and a row whose start and end both come out empty is hidden.
                string row1StartText = string.Format(ConfigConstants.Logbook_Row1Start,
                    date, bgText, eventText, carbText, insulinText, bgUnitText);
                string row1EndText = string.Format(ConfigConstants.Logbook_Row1End,
                    date, bgText, eventText, carbText, insulinText, bgUnitText);
                string row2StartText = string.Format(ConfigConstants.Logbook_Row2Start,
                    date, bgText, eventText, carbText, insulinText, bgUnitText);
                string row2EndText = string.Format(ConfigConstants.Logbook_Row2End,
                    date, bgText, eventText, carbText, insulinText, bgUnitText);
                string row3StartText = string.Format(ConfigConstants.Logbook_Row3Start,
                    date, bgText, eventText, carbText, insulinText, bgUnitText);
                string row3EndText = string.Format(ConfigConstants.Logbook_Row3End,
                    date, bgText, eventText, carbText, insulinText, bgUnitText);
                string row4StartText = string.Format(ConfigConstants.Logbook_Row4Start,
                    date, bgText, eventText, carbText, insulinText, bgUnitText);
                string row4EndText = string.Format(ConfigConstants.Logbook_Row4End,
                    date, bgText, eventText, carbText, insulinText, bgUnitText);
                Entry anEnt = new Entry {
                    IsReadingEntry = true, IsMoreButton = false, ShowMoreLabel = "",
                    Row1StartText = row1StartText, Row1EndText = row1EndText, 
                    Row2StartText = row2StartText, Row2EndText = row2EndText,
                    Row3StartText = row3StartText, Row3EndText = row3EndText, 
                    Row4StartText = row4StartText, Row4EndText = row4EndText
                };
                Entries.Add(anEnt);
                // Incremented only for reading entries, so the skip count on the next call matches
                // what is already in Entries.
                numRows++;
            }
        }
    }
}
