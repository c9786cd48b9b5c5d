/*
 * Drives the app through text scripts and checks the glucose entry pages against the screens they
 * produce. Each test calls JobRun.Start with a regimen and newline-separated commands (type, tap,
 * pick, wait, menu) that always begin with the PIN. The checks read the rendered screen after a
 * command through After, where the count picks which occurrence, and the final screen through
 * Last. They also read the server's request log and the data folder's database.
 * EventsOfferedAndDosedFollowTheRegimen also checks Constants.IsDosingEventForRegimen directly for
 * regimens 1 to 4.
 */
using System;
using System.Linq;
using dNav.Tests.Support;
using Lanvilor.dNav.Interfaces.General;
using Xunit;

namespace dNav.Tests
{
    /// <summary>
    /// The glucose entry E1 -> E2 -> (E2.5) -> E3 -> E4, with E5, E6 and E7, from the PIN on.
    /// </summary>
    public class GlucoseEntryTests
    {
        /// <summary>
        /// Typed into the view named pinEntry; the trailing newline ends the command so the script
        /// can go straight on.
        /// </summary>
        private const string Pin = "type pinEntry 1234\n";

        /// <summary>
        /// Sets a reading's date and time through the two pickers; HH gives 24-hour time, e.g.
        /// 18:05 rather than 06:05.
        /// </summary>
        private static string At(DateTime when) => $"pick readingDate {when:yyyy-MM-dd}\npick readingTime {when:HH:mm}\n";

        [Fact]
        public void ReadingGoesFromHomeThroughTheDoseToTheSummaryAndIsSent()
        {
            // Trace: 150 mg/dL at Bedtime gives a recommended 20 units, tap up_arrow raises it to
            // the 21 shown on the summary, and Done returns home with Bedtime as the last test.
            // The test then expects the reading posted for user 7 with 150 in the body and nothing
            // left unsynced in the database.
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin + "tap Enter glucose\ntype glucoseEntry 150\ntap Next\ntap Bedtime\ntap Next\ntap up_arrow\ntap Next\ntap Done\nwait 3");
            Assert.Contains("Breakfast\n[image event_breakfast]\nBedtime\n[image event_bedtime]\nNight\n[image event_night]\nOther\n[image event_other]", run.After("tap Next"));
            Assert.Contains("Recommended dose for Bedtime\n20\nunits\nLongacting", run.After("tap Next", 2));
            Assert.Contains("Summary for Bedtime", run.After("tap Next", 3));
            Assert.Contains("I am taking\n21\nunits", run.After("tap Next", 3));
            Assert.Contains("(HomePage)", run.After("tap Done"));
            Assert.Contains("Last test\nBedtime", run.After("tap Done"));
            Assert.Contains("POST /backend/users/7/glucose", run.ServerLog);
            Assert.Contains("\"GlucoseMgPerDl\":150", run.ServerLog);
            Installed.WithDatabase(run.Home, db => Assert.Empty(db.GetUnsyncedPHEs()));
        }

        [Fact]
        public void GlucoseAndTimeLimitsOnE1()
        {
            DateTime later = DateTime.Now.AddMinutes(30);
            // 19 and 601 are both refused and 20 is accepted, so the limits sit just inside those
            // values; the time is set 30 minutes ahead to reach the future-time check.
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin + "tap Enter glucose\ntype glucoseEntry 19\ntype glucoseEntry 601\ntype glucoseEntry 20\n" + At(later) + "tap Next");
            // A pick command's line followed straight by the ==== header shows that a screen was
            // printed right after that command.
            Assert.Contains($"> pick readingDate {later:yyyy-MM-dd}\n====", run.Screens);
            Assert.Contains("Enter at least", run.After("type glucoseEntry 19"));
            Assert.Contains("[button Next] (disabled)", run.After("type glucoseEntry 19"));
            Assert.Contains("Enter at most", run.After("type glucoseEntry 601"));
            // The appended newline lets the match also hold when the enabled Next button is the
            // last line of that screen.
            Assert.Contains("[button Next]\n", run.After("type glucoseEntry 20") + "\n");
            // If the half hour crosses midnight the date is tomorrow and the same-day future check
            // is skipped, so the test passes at any hour.
            if (later.Date == DateTime.Today)
            {
                Assert.Contains("The time cannot be in the future.", run.Last);
                Assert.Contains("(EnterGlucoseDateTimePage)", run.Last);
            }
        }

        [Fact]
        public void EventsOfferedAndDosedFollowTheRegimen()
        {
            // Indexed by regimen number, with 0 unused; e.g. regimen 2 doses only Breakfast and
            // Dinner, so the Night reading further down goes straight to the summary with no units
            // on it.
            var dosing = new[] { "", "Bedtime", "Breakfast Dinner", "Breakfast Lunch Dinner Bedtime", "Breakfast Lunch Dinner Bedtime" };
            for (int regimen = 1; regimen <= 4; regimen++)
            {
                foreach (PatientHistoryEventType ev in Enum.GetValues(typeof(PatientHistoryEventType)))
                {
                    Assert.Equal(dosing[regimen].Split(' ').Contains(ev.ToString()), Constants.IsDosingEventForRegimen(ev, (Regimen)regimen));
                }
            }
            JobRun run = JobRun.Start(Regimen.Regimen2, Pin + "tap Enter glucose\ntype glucoseEntry 150\ntap Next\ntap Night\ntap Next");
            Assert.Contains("Breakfast\n[image event_breakfast]\nDinner\n[image event_dinner]\nNight\n[image event_night]\nOther\n[image event_other]", run.After("tap Next"));
            Assert.Contains("(SummaryPage)", run.Last);
            Assert.DoesNotContain("units", run.Last);
        }

        [Fact]
        public void CarbRegimenAsksForCarbsAtMeals()
        {
            JobRun run = JobRun.Start(Regimen.Regimen4, Pin + "tap Enter glucose\ntype glucoseEntry 180\ntap Next\ntap Lunch\ntap Next\ntype carbsEntry 45\ntap Next");
            // The second Next follows the Lunch tap, and Lunch is a meal in regimen 4, so the
            // carbs page comes before any dose.
            Assert.Contains("(EnterCarbsPage)", run.After("tap Next", 2));
            // 45 g / 12 g per unit + (180 - 120) / 30 = 5.75 units.
            Assert.Contains("Recommended dose for Lunch\n6\nunits\nMealtime", run.Last);
        }

        [Fact]
        public void LowGlucoseWarnsSummarisesAndCutsTheDose()
        {
            // Regimen 3 with a reading of 50: the second Next shows the E5 dialog and the third
            // the low-glucose warning. After Done the menu's insulin instructions show the bedtime
            // long-acting dose cut to 18 units.
            JobRun run = JobRun.Start(Regimen.Regimen3, Pin + "tap Enter glucose\ntype glucoseEntry 50\ntap Next\ntap Breakfast\ntap Next\ntap Next\ntap Done\nmenu\ntap Insulin instructions");
            Assert.Contains("(DialogPageAsE5)", run.After("tap Next", 2));
            Assert.Contains("Low glucose: treat it now.\n[button Done]", run.After("tap Next", 3));
            Assert.Contains("Longacting\nBedtime\n18 units\nMealtime", run.Last);
            Assert.Contains("Correction factor\n1 unit per 30 mg/dL > 120", run.Last);
        }

        [Fact]
        public void SameEventWithinHalfAnHourSaysAlreadyRecommendedThenTimesOutToTheSummary()
        {
            // Counting Next taps, the first reading uses the 1st to 3rd; in the second, the 5th
            // comes right after Bedtime is tapped again within half an hour. That is where the
            // already-recommended message must show; after wait 16 the summary has replaced it.
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin + "tap Enter glucose\ntype glucoseEntry 150\ntap Next\ntap Bedtime\ntap Next\ntap Next\ntap Done\ntap Enter glucose\ntype glucoseEntry 160\ntap Next\ntap Bedtime\ntap Next\nwait 16");
            Assert.Contains("A dose was already recommended for Bedtime.", run.After("tap Next", 5));
            Assert.Contains("(SummaryPage)", run.Last);
        }

        [Fact]
        public void DoseChangedByTitrationSaysDosageUpdated()
        {
            // A reading of 60 is not low: the next one compares its dose with that reading's.
            DateTime now = DateTime.Now;
            // Each reading is placed an hour apart, so no two Bedtime readings fall within half an
            // hour and the repeat message never shows. The third entry (60 at Bedtime) has one
            // extra Next: its 8th tap shows the dosage-updated message and its 9th the new 18-unit
            // dose. The last reading keeps the page's own time and stops on the recommended dose,
            // again 18.
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin
                + "tap Enter glucose\ntype glucoseEntry 150\n" + At(now.AddHours(-3)) + "tap Next\ntap Bedtime\ntap Next\ntap Next\ntap Done\n"
                + "tap Enter glucose\ntype glucoseEntry 50\n" + At(now.AddHours(-2)) + "tap Next\ntap Breakfast\ntap Next\ntap Next\ntap Done\n"
                + "tap Enter glucose\ntype glucoseEntry 60\n" + At(now.AddHours(-1)) + "tap Next\ntap Bedtime\ntap Next\ntap Next\ntap Next\ntap Done\n"
                + "tap Enter glucose\ntype glucoseEntry 150\ntap Next\ntap Bedtime\ntap Next");
            Assert.Contains("Your dosage for Bedtime was updated.", run.After("tap Next", 8));
            Assert.Contains("Recommended dose for Bedtime\n18", run.After("tap Next", 9));
            Assert.Contains("(RecommendedDosePage)", run.Last);
            Assert.Contains("Recommended dose for Bedtime\n18", run.Last);
        }
    }
}
