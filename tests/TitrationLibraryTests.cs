/*
 * Tests the titration library directly and through the app's integration wrapper. The helpers
 * build a prescription with fixed drugs, doses and ratios, and a reading history placed whole days
 * after Day0. Run calls Titrate.UpdateDosage with that one prescription as the current one and
 * collects whatever new prescriptions it appends. The cases pin CalculateDose values and error
 * codes, partial cuts after a low reading, full titration after three days, and error results. The
 * wrapper tests repeat some of these checks against an installed home database.
 */
using System;
using System.Collections.Generic;
using Lanvilor.dNav.Algolib.CalcDose;
using Lanvilor.dNav.Algolib.UpdateDosage;
using Lanvilor.dNav.Interfaces.General;
using Lanvilor.dNav.Interfaces.UpdateDosage;
using Xunit;

namespace dNav.Tests
{
    public class TitrationLibraryTests
    {
        /// <summary>
        /// Drug ids 1, 2 and 3 match the long-acting, short-acting and premixed types that
        /// Prescription sets; ids 9 and 999 in the tests fall outside them.
        /// </summary>
        private static readonly Qsr0015Constants Drugs = new Qsr0015Constants(new List<int> { 1 }, new List<int> { 2 }, new List<int> { 3 });
        private static readonly DateTime Day0 = new DateTime(2026, 3, 1, 8, 0, 0);

        private static Idf Prescription(Regimen regimen, DateTime at)
        {
            return new Idf(new dNav.Database.IDF())
            {
                Regimen = regimen, Timestamp = at, IsFullUpdate = true, LongActingInsulinDrugType = 1, ShortActingInsulinDrugType = 2, PremixedInsulinDrugType = 3,
                LongActingDose = 20, BreakfastDose = 10, LunchDose = 8, DinnerDose = 12, CorrectionFactor = 30, BreakfastCarbRatio = 15, LunchCarbRatio = 12, DinnerCarbRatio = 10
            };
        }

        /// <summary>
        /// Each reading lands at 08:00 on the given day offset. The list is then sorted newest
        /// first, whatever order the tuples came in.
        /// </summary>
        private static PheList Readings(params (int day, PatientHistoryEventType ev, short glucose)[] readings)
        {
            var list = new PheList();
            foreach (var r in readings) list.Add(new Phe(Day0.AddDays(r.day), r.ev, r.glucose, 0, Drugs));
            list.ResortByTimestampDesc();
            return list;
        }

        /// <summary>
        /// The current prescription is the only earlier one passed in. newIdfs starts empty, so
        /// anything in it was added by UpdateDosage.
        /// </summary>
        private static (short result, List<IIdf> newIdfs) Run(Idf current, DateTime at, PheList history)
        {
            var newIdfs = new List<IIdf>();
            short result = new Titrate(Drugs).UpdateDosage(at, newIdfs, new List<IIdf> { current }, history);
            return (result, newIdfs);
        }

        [Fact]
        public void DoseNowPerRegimenWithCorrectionAndCarbRounding()
        {
            var dose = new CalculateDose(Drugs);
            // Regimen 1 at bedtime gives the plain long-acting dose, and regimen 2 at dinner gives
            // the dinner premix; at 250 neither adds a correction.
            Assert.Equal(20, dose.CalculateDoseReg1(1, 20, PatientHistoryEventType.Bedtime, 250));
            Assert.Equal(12, dose.CalculateDoseReg2(3, 10, 12, PatientHistoryEventType.Dinner, 250));
            // 10 + (165 - 120) / 30 = 11.5, rounded away from zero.
            Assert.Equal(12, dose.CalculateDoseReg3(1, 20, 2, 10, 8, 12, 30, PatientHistoryEventType.Breakfast, 165));
            // In regimen 3, a bedtime reading of 300 still returns the long-acting 20, with no
            // correction.
            Assert.Equal(20, dose.CalculateDoseReg3(1, 20, 2, 10, 8, 12, 30, PatientHistoryEventType.Bedtime, 300));
            // 45 g / 10 g per unit = 4.5, and no correction at 120.
            Assert.Equal(5, dose.CalculateDoseReg4(1, 20, 2, 15, 12, 10, 30, PatientHistoryEventType.Dinner, 120, 45));
        }

        [Fact]
        public void DoseNowErrorCodes()
        {
            var dose = new CalculateDose(Drugs);
            // Going by the asserts: 9 as the long-acting, short-acting or premix drug gives -112,
            // -113 or -114; an event that the regimen does not dose gives -117; a reading of 59
            // gives -101.
            Assert.Equal(-112, dose.CalculateDoseReg1(9, 20, PatientHistoryEventType.Bedtime, 150));
            Assert.Equal(-113, dose.CalculateDoseReg3(1, 20, 9, 10, 8, 12, 30, PatientHistoryEventType.Lunch, 150));
            Assert.Equal(-114, dose.CalculateDoseReg2(9, 10, 12, PatientHistoryEventType.Breakfast, 150));
            Assert.Equal(-117, dose.CalculateDoseReg1(1, 20, PatientHistoryEventType.Breakfast, 150));
            Assert.Equal(-117, dose.CalculateDoseReg2(3, 10, 12, PatientHistoryEventType.Lunch, 150));
            Assert.Equal(-101, dose.CalculateDoseReg3(1, 20, 2, 10, 8, 12, 30, PatientHistoryEventType.Lunch, 59));
            // A dose of 300 and a carb ratio of 0 both give -115.
            Assert.Equal(-115, dose.CalculateDoseReg1(1, 300, PatientHistoryEventType.Bedtime, 150));
            Assert.Equal(-115, dose.CalculateDoseReg4(1, 20, 2, 0, 12, 10, 30, PatientHistoryEventType.Breakfast, 150, 40));
            // A correction factor of 0 fails with -111 at 121 but not at 120, where the plain
            // lunch dose 8 comes back.
            Assert.Equal(-111, dose.CalculateDoseReg3(1, 20, 2, 10, 8, 12, 0, PatientHistoryEventType.Lunch, 121));
            Assert.Equal(8, dose.CalculateDoseReg3(1, 20, 2, 10, 8, 12, 0, PatientHistoryEventType.Lunch, 120));
        }

        [Fact]
        public void HypoglycaemiaCutsTheComponentThatActedBefore()
        {
            // In regimen 3, a dinner low of 55 yields one partial prescription timed one second
            // after the current one. It marks lunch as the impacted component and cuts lunch from
            // 8 to 7, leaving long-acting at 20.
            var current = Prescription(Regimen.Regimen3, Day0);
            var (result, newIdfs) = Run(current, Day0.AddDays(1), Readings((1, PatientHistoryEventType.Dinner, 55)));
            Assert.Equal(1, result);
            IIdf partial = Assert.Single(newIdfs);
            Assert.Equal(Day0.AddSeconds(1), partial.Timestamp);
            Assert.True(partial.IsPartialIdf);
            Assert.Equal(DosageComponent.Lun, partial.SheImpactedThisDoseComponent);
            Assert.Equal(7, partial.LunchDose);
            Assert.Equal(20, partial.LongActingDose);

            // Regimen 2: a breakfast low cuts the dinner premix; regimen 4: a meal low widens the carb ratio.
            Assert.Equal(10, Run(Prescription(Regimen.Regimen2, Day0), Day0.AddDays(1), Readings((1, PatientHistoryEventType.Breakfast, 50))).newIdfs[0].DinnerDose);
            // Breakfast carb ratio 15 becomes 16, meaning more grams per unit and so less insulin
            // per meal.
            Assert.Equal(16, Run(Prescription(Regimen.Regimen4, Day0), Day0.AddDays(1), Readings((1, PatientHistoryEventType.Lunch, 50))).newIdfs[0].BreakfastCarbRatio);
            // An Other reading cuts nothing; a dose never goes below 0.
            Assert.Equal(0, Run(current, Day0.AddDays(1), Readings((1, PatientHistoryEventType.Other, 40))).result);
            // Long-acting starts at 0 here, and the asserted long-acting dose of the new
            // prescription is still 0.
            var zero = Prescription(Regimen.Regimen1, Day0); zero.LongActingDose = 0;
            Assert.Equal(0, Run(zero, Day0.AddDays(1), Readings((1, PatientHistoryEventType.Other, 40))).newIdfs[0].LongActingDose);
        }

        [Fact]
        public void FullTitrationStepsUpAndDownAfterThreeDaysAndThreeReadings()
        {
            // Breakfast readings of 150, 160 and 90 on days 1 to 3, run exactly three days after
            // the prescription, raise long-acting from 20 to 21. The result is a full update timed
            // at the run time.
            var current = Prescription(Regimen.Regimen1, Day0);
            var high = Readings((1, PatientHistoryEventType.Breakfast, 150), (2, PatientHistoryEventType.Breakfast, 160), (3, PatientHistoryEventType.Breakfast, 90));
            var (result, newIdfs) = Run(current, Day0.AddDays(3), high);
            Assert.Equal(1, result);
            Assert.Equal(21, newIdfs[0].LongActingDose);
            Assert.True(newIdfs[0].IsFullUpdate);
            Assert.Equal(Day0.AddDays(3), newIdfs[0].Timestamp);

            // Readings of 70, 75 and 100 lower long-acting from 20 to 18.
            var low = Readings((1, PatientHistoryEventType.Breakfast, 70), (2, PatientHistoryEventType.Breakfast, 75), (3, PatientHistoryEventType.Breakfast, 100));
            Assert.Equal(18, Run(current, Day0.AddDays(3), low).newIdfs[0].LongActingDose);
            // Regimen 2: dinner readings titrate the breakfast premix.
            var dinners = Readings((1, PatientHistoryEventType.Dinner, 200), (2, PatientHistoryEventType.Dinner, 200), (3, PatientHistoryEventType.Dinner, 200));
            // Three dinner readings of 200 raise the breakfast premix from 10 to 11.
            Assert.Equal(11, Run(Prescription(Regimen.Regimen2, Day0), Day0.AddDays(3), dinners).newIdfs[0].BreakfastDose);

            // One second short of three days, the same high readings give result 0.
            Assert.Equal(0, Run(current, Day0.AddDays(3).AddSeconds(-1), high).result);
            // With the third reading taken at lunch, only two breakfast readings remain, and the
            // result is 0.
            Assert.Equal(0, Run(current, Day0.AddDays(4), Readings((1, PatientHistoryEventType.Breakfast, 150), (2, PatientHistoryEventType.Breakfast, 160), (3, PatientHistoryEventType.Lunch, 190))).result);
            // Readings of 100, 110 and 120 give result 0.
            Assert.Equal(0, Run(current, Day0.AddDays(4), Readings((1, PatientHistoryEventType.Breakfast, 100), (2, PatientHistoryEventType.Breakfast, 110), (3, PatientHistoryEventType.Breakfast, 120))).result);
        }

        [Fact]
        public void TitrationErrors()
        {
            var newIdfs = new List<IIdf>();
            // With no current prescription, UpdateDosage returns 255.
            Assert.Equal(255, new Titrate(Drugs).UpdateDosage(Day0, newIdfs, new List<IIdf>(), new PheList()));
            // An unknown short-acting drug gives 255 even with an empty history.
            var unknownDrug = Prescription(Regimen.Regimen3, Day0); unknownDrug.ShortActingInsulinDrugType = 9;
            Assert.Equal(255, Run(unknownDrug, Day0.AddDays(4), new PheList()).result);
        }
    }
}

namespace dNav.Tests
{
    using dNav.Tests.Support;
    using dNav.TitrationIntegrationWrapper;

    /// <summary>
    /// Runs the wrapper methods against a home folder and database built by Installed.
    /// </summary>
    public class TitrationWrapperTests
    {
        [Fact]
        public void CalculateDoseWrapperDosesFromTheStoredPrescriptionAndDrugs()
        {
            string home = Installed.Home(Installed.Prescription(Regimen.Regimen3));
            Installed.WithDatabase(home, db =>
            {
                dNav.Database.IDF idf = db.GetMostRecentIDF();
                // The stored regimen 3 prescription at breakfast 165 gives 12, the same result as
                // the direct library test.
                Assert.Equal(12, CalculateDoseWrapper.CalculateDose(idf, DateTime.Now, 165, PatientHistoryEventType.Breakfast));
                // The drug type is changed only on the loaded object, and the wrapper then returns
                // -113, so it doses from the IDF passed in.
                idf.ShortActingInsulinDrugType = 999;
                Assert.Equal(-113, CalculateDoseWrapper.CalculateDose(idf, DateTime.Now, 165, PatientHistoryEventType.Breakfast));
            });
        }

        [Fact]
        public void UpdateDosageWrapperCutsAfterAStoredLowReading()
        {
            dNav.Database.IDF prescription = Installed.Prescription(Regimen.Regimen1);
            string home = Installed.Home(prescription);
            Installed.WithDatabase(home, db =>
            {
                DateTime reading = DateTime.Now.AddHours(-1);
                // The breakfast reading of 50 is stored an hour back, and the update runs one
                // second after it.
                db.AddPHE(new dNav.Database.PHE { Timestamp = reading, EventType = PatientHistoryEventType.Breakfast, Glucose = 50, Regimen = Regimen.Regimen1 });
                var (result, newIdfs) = UpdateDosageWrapper.UpdateDosageInApp(reading.AddSeconds(1));
                Assert.Equal(1, result);
                Assert.Equal(18, newIdfs[0].LongActingDose);
                // The cut is timed one second after the stored prescription, as the partial rule
                // in the library test shows.
                Assert.Equal(prescription.Timestamp.AddSeconds(1), newIdfs[0].Timestamp);
            });
        }
    }
}
