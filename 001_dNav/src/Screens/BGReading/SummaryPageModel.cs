/*
 * Supplies the bindings for E4. Layout sizes, texts and colours are passed straight through from
 * ConfigConstants. Values about the reading are computed from the GlucoseEntryModel given to the
 * constructor. Every property is get-only and is evaluated each time a binding reads it, so
 * nothing is cached here.
 */
using dNav.Model;
using Xamarin.Forms;

namespace dNav.Screens.BGReading
{
    /// <summary>
    /// E4: the finished reading as the user leaves the entry screens. Its values are read from the
    /// entry once, when the page is built.
    /// </summary>
    public class SummaryPageModel
    {
        /// <summary>
        /// The entry is shared with SummaryPage, which saves it, so these getters read whatever
        /// state it holds at the time.
        /// </summary>
        private readonly GlucoseEntryModel entry;

        public SummaryPageModel(GlucoseEntryModel entry)
        {
            this.entry = entry;
        }

        public Color BackgroundColor => ConfigConstants.All_BackgroundColor;
        public string HelpIconText => ConfigConstants.All_HelpIconText;
        public double ButtonFontSize => ConfigConstants.E1to4_BackNextDoneFontSize;
        public Thickness PagePadding => ConfigConstants.E1to4_PagePadding;
        public int TopGridRowSpacing => ConfigConstants.E4_TopGridRowSpacing;
        public bool ProgressBarIsVisible => ConfigConstants.E1to4_ProgressBarIsVisible;
        public bool PageTitleIsVisible => ConfigConstants.E1to4_PageTitleIsVisible;
        public double TitleFontSize => ConfigConstants.E1to4_TitleFontSize;
        public string DoneText => ConfigConstants.E1to4_DoneText;
        public string IAmTakingText => ConfigConstants.E3_IAmTaking;

        public GridLength GridRow0Height => new GridLength(ConfigConstants.E4_GridRow0Size, GridUnitType.Star);
        public GridLength GridRow1Height => new GridLength(ConfigConstants.E4_GridRow1Size, GridUnitType.Star);
        public GridLength GridRow2Height => new GridLength(ConfigConstants.E4_GridRow2Size, GridUnitType.Star);
        public double DateNEventStackLayoutRowSpacing => ConfigConstants.E4_DateNEventStackLayoutRowSpacing;
        public double DateLabelFontSize => ConfigConstants.E4_DateLabelFontSize;
        public double EventLabelFontSize => ConfigConstants.E4_EventLabelFontSize;
        public double RecDoseFontSize => ConfigConstants.E4_RecDoseFontSize;
        public double RecDoseUnitsFontSize => ConfigConstants.E4_RecDoseUnitsFontSize;
        public double RecDrugNameFontSize => ConfigConstants.E4_RecDrugNameFontSize;
        public double SpacingBetweenRecDoseAndDrugName => ConfigConstants.E4_SpacingBetweenRecDoseAndDrugName;
        public string LowGlucoseText => ConfigConstants.E4_LowGlucoseText;
        public double LowGlucoseFontSize => ConfigConstants.E4_LowGlucoseFontSize;
        public string GlucoseLabel => ConfigConstants.E4_GlucoseLabel;
        public double GlucoseLabelFontSize => ConfigConstants.E4_GlucoseLabelFontSize;
        public double GlucoseFontSize => ConfigConstants.E4_GlucoseFontSize;
        public double GlucoseUnitsFontSize => ConfigConstants.E4_GlucoseUnitsFontSize;
        public string GlucoseUnitText => ConfigConstants.All_BGUnitText;

        /// <summary>
        /// Regimen4 gets a five-step bar and every other regimen a four-step bar. The event and the
        /// low-glucose flag are passed on to choose the steps.
        /// </summary>
        public string ProgressBar => ProgressBarHelper.GetProgressBarForSteps2Thru5(entry.Regimen == Lanvilor.dNav.Interfaces.General.Regimen.Regimen4 ? 5 : 4, entry.Regimen, entry.EntryEvent, entry.IsLowGlucose);
        /// <summary>
        /// E4_Title is a format string whose {0} receives the event name.
        /// </summary>
        public string TitleText => string.Format(ConfigConstants.E4_Title, entry.EventName);
        public string DateText => entry.EntryDateTime.ToString(ConfigConstants.E4_DateStringFormat);
        public string EventName => entry.EventName;
        public bool IsLowGlucose => entry.IsLowGlucose;
        /// <summary>
        /// This is the complement of IsLowGlucose, so exactly one of the low-glucose message and
        /// the glucose value is visible.
        /// </summary>
        public bool IsGlucoseVisible => !entry.IsLowGlucose;
        /// <summary>
        /// The stored value is in mg/dL; in mmol/L it goes through the conversion helper, otherwise
        /// it shows as the plain integer.
        /// </summary>
        public string GlucoseText => ConfigConstants.All_BGUnitOfMeasure == ConfigConstants.BG_CONCENTRATION_UNIT.MMOL_L
            ? Constants.BGinMgPerDLIntoMmolPerLString(entry.Glucose) : entry.Glucose.ToString();

        /// <summary>
        /// A dose shows only for a dosing event, which a low reading never is.
        /// </summary>
        public bool IsDoseVisible => entry.IsDosingEvent;
        public short RecommendedDose => entry.RecommendedDose;
        /// <summary>
        /// Only exactly 1 takes the singular label; 0 and every other value take the plural one.
        /// </summary>
        public string RecDoseUnitsLabelText => entry.RecommendedDose == 1 ? ConfigConstants.All_1Unit_Label : ConfigConstants.All_XUnits_Label;
        public short DoseTakenByUser => entry.DoseTakenByUser;
        /// <summary>
        /// The same singular rule is applied to the dose the user took, separately from the
        /// recommended dose.
        /// </summary>
        public string TakenUnitsLabelText => entry.DoseTakenByUser == 1 ? ConfigConstants.All_1Unit_Label : ConfigConstants.All_XUnits_Label;
        public string Drug => entry.Drug;
    }
}
