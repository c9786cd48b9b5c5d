using Lanvilor.dNav.Interfaces.General;
using System;
using System.Collections.Generic;

namespace Lanvilor.dNav.Algolib.CalcDose
{
    /// <summary>
    /// The supported drugs and every number that dose calculation and titration use.
    /// </summary>
    public class Qsr0015Constants : IConfigurationConstants
    {
        public Qsr0015Constants(List<int> basalDrug1ups, List<int> bolusDrug1ups, List<int> premixedDrug1ups)
        {
            BasalDrug1ups = basalDrug1ups;
            BolusDrug1ups = bolusDrug1ups;
            PremixedDrug1ups = premixedDrug1ups;
        }

        public List<int> BasalDrug1ups { get; }
        public List<int> BolusDrug1ups { get; }
        public List<int> PremixedDrug1ups { get; }
        /// <summary>A reading below this (mg/dL) is a hypoglycaemic event and doses nothing.</summary>
        public short LowGlucoseThreshold => 60;
        /// <summary>Above this (mg/dL) a correction of (glucose - target) / CF units is added.</summary>
        public short CorrectionTarget => 120;
        /// <summary>The largest dose or dose component; 255 is the error code.</summary>
        public short MaxDose => 254;
        /// <summary>A median of titrating readings above this raises the dose.</summary>
        public short TitrationRaiseAbove => 130;
        /// <summary>A median of titrating readings below this lowers the dose.</summary>
        public short TitrationLowerBelow => 80;
        public int TitrationCycleDays => 3;
        public int TitrationMinReadings => 3;
    }

    /// <summary>
    /// The dose to take now, from the active IDF's fields for its regimen. Returns 0..254 units or
    /// a negative error code.
    /// </summary>
    public class CalculateDose
    {
        public const short GlucoseTooLow = -101;
        public const short CorrectionFactorOutOfRange = -111;
        public const short LongActingDrugNotSupported = -112;
        public const short ShortActingDrugNotSupported = -113;
        public const short PremixedDrugNotSupported = -114;
        public const short DoseComponentOutOfRange = -115;
        public const short NotADosingEvent = -117;

        private readonly IConfigurationConstants constants;

        public CalculateDose(IConfigurationConstants constants)
        {
            this.constants = constants;
        }

        public short CalculateDoseReg1(int laDrugType, short laDose, PatientHistoryEventType ev, short glucose)
        {
            if (!constants.BasalDrug1ups.Contains(laDrugType)) return LongActingDrugNotSupported;
            if (ev != PatientHistoryEventType.Bedtime) return NotADosingEvent;
            return Dose(laDose, glucose, 0m, false, 0);
        }

        public short CalculateDoseReg2(int premixDrugType, short bkDose, short dinDose, PatientHistoryEventType ev, short glucose)
        {
            if (!constants.PremixedDrug1ups.Contains(premixDrugType)) return PremixedDrugNotSupported;
            switch (ev)
            {
                case PatientHistoryEventType.Breakfast: return Dose(bkDose, glucose, 0m, false, 0);
                case PatientHistoryEventType.Dinner: return Dose(dinDose, glucose, 0m, false, 0);
                default: return NotADosingEvent;
            }
        }

        public short CalculateDoseReg3(int laDrugType, short laDose, int saDrugType, short bkDose, short lunDose, short dinDose, short correctionFactor, PatientHistoryEventType ev, short glucose)
        {
            if (!constants.BasalDrug1ups.Contains(laDrugType)) return LongActingDrugNotSupported;
            if (!constants.BolusDrug1ups.Contains(saDrugType)) return ShortActingDrugNotSupported;
            switch (ev)
            {
                case PatientHistoryEventType.Bedtime: return Dose(laDose, glucose, 0m, false, 0);
                case PatientHistoryEventType.Breakfast: return Dose(bkDose, glucose, bkDose, true, correctionFactor);
                case PatientHistoryEventType.Lunch: return Dose(lunDose, glucose, lunDose, true, correctionFactor);
                case PatientHistoryEventType.Dinner: return Dose(dinDose, glucose, dinDose, true, correctionFactor);
                default: return NotADosingEvent;
            }
        }

        public short CalculateDoseReg4(int laDrugType, short laDose, int saDrugType, short bkCarbRatio, short lunCarbRatio, short dinCarbRatio, short correctionFactor, PatientHistoryEventType ev, short glucose, short carbs)
        {
            if (!constants.BasalDrug1ups.Contains(laDrugType)) return LongActingDrugNotSupported;
            if (!constants.BolusDrug1ups.Contains(saDrugType)) return ShortActingDrugNotSupported;
            short ratio;
            switch (ev)
            {
                case PatientHistoryEventType.Bedtime: return Dose(laDose, glucose, 0m, false, 0);
                case PatientHistoryEventType.Breakfast: ratio = bkCarbRatio; break;
                case PatientHistoryEventType.Lunch: ratio = lunCarbRatio; break;
                case PatientHistoryEventType.Dinner: ratio = dinCarbRatio; break;
                default: return NotADosingEvent;
            }
            // A carb ratio is grams per unit, so it must be at least 1.
            if (glucose < constants.LowGlucoseThreshold) return GlucoseTooLow;
            if (ratio < 1 || ratio > constants.MaxDose) return DoseComponentOutOfRange;
            return Dose(ratio, glucose, (decimal)carbs / ratio, true, correctionFactor);
        }

        /// <summary>
        /// Checks the glucose and the IDF component, then rounds the base units plus any correction
        /// half away from zero.
        /// </summary>
        private short Dose(short component, short glucose, decimal units, bool withCorrection, short correctionFactor)
        {
            if (glucose < constants.LowGlucoseThreshold) return GlucoseTooLow;
            if (component < 0 || component > constants.MaxDose) return DoseComponentOutOfRange;
            if (!withCorrection) return component;
            if (glucose > constants.CorrectionTarget)
            {
                if (correctionFactor <= 0) return CorrectionFactorOutOfRange;
                units += (decimal)(glucose - constants.CorrectionTarget) / correctionFactor;
            }
            decimal dose = System.Math.Round(units, MidpointRounding.AwayFromZero);
            return dose > constants.MaxDose ? DoseComponentOutOfRange : (short)dose;
        }
    }
}
