using System;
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
        private const string Pin = "type pinEntry 1234\n";

        private static string At(DateTime when) => $"pick readingDate {when:yyyy-MM-dd}\npick readingTime {when:HH:mm}\n";

        [Fact]
        public void ReadingGoesFromHomeThroughTheDoseToTheSummaryAndIsSent()
        {
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin + "tap Enter glucose\ntype glucoseEntry 150\ntap Next\ntap Bedtime\ntap Next\ntap up_arrow\ntap Next\ntap Done\nwait 3");
            Assert.Contains("Breakfast\n[image event_breakfast]\nBedtime\n[image event_bedtime]\nNight\n[image event_night]\nOther\n[image event_other]", run.After("tap Next"));
            Assert.Contains("Recommended dose for Bedtime\n20\nunits\nLongacting", run.After("tap Next", 2));
            Assert.Contains("Summary for Bedtime", run.After("tap Next", 3));
            Assert.Contains("I am taking\n21\nunits", run.After("tap Next", 3));
            Assert.Contains("(HomePage)", run.After("tap Done"));
            Assert.Contains("Last test\nBedtime", run.After("tap Done"));
            Assert.Contains("POST /backend/users/7/glucose", run.ServerLog);
            Assert.Contains("\"GlucoseMgPerDl\":150", run.ServerLog);
        }

        [Fact]
        public void CarbRegimenAsksForCarbsAtMeals()
        {
            JobRun run = JobRun.Start(Regimen.Regimen4, Pin + "tap Enter glucose\ntype glucoseEntry 180\ntap Next\ntap Lunch\ntap Next\ntype carbsEntry 45\ntap Next");
            Assert.Contains("(EnterCarbsPage)", run.After("tap Next", 2));
            // 45 g / 12 g per unit + (180 - 120) / 30 = 5.75 units.
            Assert.Contains("Recommended dose for Lunch\n6\nunits\nMealtime", run.Last);
        }

        [Fact]
        public void LowGlucoseWarnsSummarisesAndCutsTheDose()
        {
            JobRun run = JobRun.Start(Regimen.Regimen3, Pin + "tap Enter glucose\ntype glucoseEntry 50\ntap Next\ntap Breakfast\ntap Next\ntap Next\ntap Done\nmenu\ntap Insulin instructions");
            Assert.Contains("(DialogPageAsE5)", run.After("tap Next", 2));
            Assert.Contains("Low glucose: treat it now.\n[button Done]", run.After("tap Next", 3));
            Assert.Contains("Longacting\nBedtime\n18\nMealtime", run.Last);
        }

        [Fact]
        public void SameEventWithinHalfAnHourSaysAlreadyRecommendedThenTimesOutToTheSummary()
        {
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin + "tap Enter glucose\ntype glucoseEntry 150\ntap Next\ntap Bedtime\ntap Next\ntap Next\ntap Done\ntap Enter glucose\ntype glucoseEntry 160\ntap Next\ntap Bedtime\ntap Next\nwait 16");
            Assert.Contains("A dose was already recommended for Bedtime.", run.After("tap Next", 5));
            Assert.Contains("(SummaryPage)", run.Last);
        }

        [Fact]
        public void DoseChangedByTitrationSaysDosageUpdated()
        {
            DateTime now = DateTime.Now;
            JobRun run = JobRun.Start(Regimen.Regimen1, Pin
                + "tap Enter glucose\ntype glucoseEntry 150\n" + At(now.AddHours(-2)) + "tap Next\ntap Bedtime\ntap Next\ntap Next\ntap Done\n"
                + "tap Enter glucose\ntype glucoseEntry 50\n" + At(now.AddHours(-1)) + "tap Next\ntap Breakfast\ntap Next\ntap Next\ntap Done\n"
                + "tap Enter glucose\ntype glucoseEntry 150\ntap Next\ntap Bedtime\ntap Next\ntap Next");
            Assert.Contains("Your dosage for Bedtime was updated.", run.After("tap Next", 8));
            Assert.Contains("Recommended dose for Bedtime\n18", run.Last);
        }
    }
}
