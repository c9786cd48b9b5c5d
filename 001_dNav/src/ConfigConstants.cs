/*
 * Holds the app's configurable text, colors, font sizes, paddings, flags and timing values as
 * static properties that pages read directly, with private setters so only the loaders below
 * change them. At registration, LoadConfigConstantSetsIntoDBAtLicenseKeyRegistration wipes the
 * constant-set tables and stores each received set with its string, int, double and bool rows,
 * turning each value's name into its CfgConst integer. At startup LoadConstants walks the stored
 * sets, collects the user-selectable ones for a picker and applies the active one through
 * LoadConstantSet. LoadConstantSet applies a set's parent chain first, so child values override
 * parent values. ChangeUserSelectableConfig repeats that load for another set and records it as
 * current, and UpdateConstantsFromVersion1_2_to_1_3 inserts four timing rows into one set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace dNav
{
    /// <summary>
    /// All members are static, so the values here are shared by the whole process and one load
    /// updates them for every page at once. Properties without an initializer stay null, 0, false
    /// or the default Color until some set in the applied chain supplies them, so anything read
    /// before LoadConstants runs sees those starting values.
    /// </summary>
    class ConfigConstants
    {
        /// <summary>
        /// Class name passed as the source argument to the database log calls and prefixed to the
        /// unsupported-color exception message.
        /// </summary>
        private static readonly string CLASS = "ConfigConstants";

        /// <summary>
        /// Display name of the set last applied. LoadConstants fills it from
        /// ConstantSet.DisplayName; ChangeUserSelectableConfig fills it from ConfigPickerDTO.Name,
        /// which LoadConstants also took from DisplayName, so both paths give the same text for a
        /// given set.
        /// </summary>
        public static string ConfigConstantsName { get; private set; }
        /// <summary>
        /// ID of the set last applied; stays 0 until LoadConstants finds a set flagged as current
        /// or the user picks one.
        /// </summary>
        public static int ConfigConstantsSetID { get; private set; }
        /// <summary>
        /// Suffix copied from the applied set together with its name and ID; the three are assigned
        /// together in both loaders so they describe the same set.
        /// </summary>
        public static string ConfigConstantsUDISuffix { get; private set; }

        #region ALL strings that don't pertain to a certain page
        /// <summary>
        /// Format template with two placeholders, {0} and {1}; the initializer text is used until a
        /// string row of the same name replaces it.
        /// </summary>
        public static string All_VersionInfoText { get; private set; } = "Version: {0}, Build: {1}";
        /// <summary>
        /// Two-line format template split by a newline, with placeholders {0} through {4} appearing
        /// out of numeric order, so callers pass five arguments in index order regardless of where
        /// each lands in the text.
        /// </summary>
        public static string All_UDIText { get; private set; } = "(01)00860001044{4}" + "\n" + "(8012)v1m00b{1}{0}{2}{3}";
        /// <summary>
        /// Title text with no initializer, so it is null until a loaded set supplies a string row
        /// for it.
        /// </summary>
        public static string All_UpdateDNavTitle { get; private set; }
        /// <summary>
        /// Placeholders {0} and {1} take the running version and build; the '|' characters are part
        /// of the stored text and this class keeps them as they are.
        /// </summary>
        public static string All_MustUpdateDNavApp { get; private set; } = "You are running Version {0}, Build {1}." + "You must upgrade to the current version." + "|Contact your HCP for help if needed.";
        /// <summary>
        /// Four placeholders: {0} and {1} for the running version and build, {2} and {3} for the
        /// offered version and build.
        /// </summary>
        public static string All_RecommendUpdatingDNavApp { get; private set; } = "You are running Version {0}, Build {1}." + "You can upgrade to Version {2}, Build {3}." + "|Contact your HCP for help if needed.";
        /// <summary>
        /// Has initializer text so an error title exists even when no constant set could be loaded.
        /// </summary>
        public static string Install_ErrorStarting { get; private set; } = "Error starting d-Nav";
        /// <summary>
        /// The license messages from here down to the WNext variant have no initializer and stay
        /// null until a set defines them.
        /// </summary>
        public static string Install_LicenseIssue { get; private set; }
        public static string Install_LicenseDoesntExist { get; private set; }
        public static string Install_LicenseIsDisabled { get; private set; }
        public static string Install_LicenseOnAnotherDevice { get; private set; }
        public static string Install_LicenseOnAnotherDeviceWNext { get; private set; }
        /// <summary>
        /// Initializer text, like the other Install_ and Startup_ messages with defaults, is
        /// available before the local database holds any sets.
        /// </summary>
        public static string Install_DBNotAvailable { get; private set; } = "The local d-Nav database can not be created/updated." + "|" + "The d-Nav app can not be installed/used." + "|" + "Please contact your HCP.";
        /// <summary>
        /// Built by concatenation at type initialization; a string row of the same name replaces
        /// the whole value, not individual parts.
        /// </summary>
        public static string Install_DBAppearsConfiguredAlready { get; private set; } = "It appears d-Nav has already been installed."
            + "|" + "The d-Nav installation has been aborted to avoid overwriting anything."
            + "|" + "Please contact your HCP.";
        /// <summary>
        /// Same default text as Install_ErrorStarting but a separate property, so a set can word
        /// the two differently.
        /// </summary>
        public static string Startup_ErrorStarting { get; private set; } = "Error starting d-Nav";
        /// <summary>
        /// Default text with '|' separators between its three parts; replaced when a loaded set
        /// defines Startup_DBNotAvailable.
        /// </summary>
        public static string Startup_DBNotAvailable { get; private set; } = "The local d-Nav database is not available."
            + "|" + "Do not use d-Nav app."
            + "|" + "Please contact your HCP.";
        /// <summary>
        /// The trailing "|||({0})" leaves one placeholder, so callers format this with a single
        /// argument.
        /// </summary>
        public static string Startup_DBUpdateFailed { get; private set; } = "The local d-Nav database did not update correctly."
            + "|" + "Do not use d-Nav app."
            + "|" + "Please contact your HCP."
            + "|||({0})";
        /// <summary>
        /// Starts at 200 and keeps that until a double row named All_VibrateLengthMs is loaded.
        /// </summary>
        public static double All_VibrateLengthMs { get; private set; } = 200;
        /// <summary>
        /// Parsed from hex at type initialization; a set may replace it with either a
        /// "Color."-prefixed name or another hex string, as handled in CalcColorFromStringConstant.
        /// </summary>
        public static Color All_BackgroundColor { get; private set; } = (Color.FromHex("ebeef3"));
        /// <summary>
        /// The color properties from here to All_ButtonBorderColor are loaded from string rows
        /// through CalcColorFromStringConstant and have no initializer.
        /// </summary>
        public static Color All_NavBarBackgroundColor { get; private set; }
        public static Color All_NavBarTextColor { get; private set; }
        public static Color All_ButtonBackgroundColor { get; private set; }
        public static Color All_ButtonTextColor { get; private set; }
        public static Color All_ButtonBorderColor { get; private set; }
        public static string All_HelpIconText { get; private set; }
        /// <summary>
        /// Singular and plural unit labels, each loaded from its own string row.
        /// </summary>
        public static string All_1Unit_Label { get; private set; }
        public static string All_XUnits_Label { get; private set; }
        /// <summary>
        /// UNKNOWN is both the starting value and the result when a set's unit text matches none of
        /// the spellings recognized in LoadConstantSet.
        /// </summary>
        public enum BG_CONCENTRATION_UNIT { UNKNOWN, MG_DL, MMOL_L };
        /// <summary>
        /// Assigned from the string row All_BGUnitOfMeasure by the text matching in
        /// LoadConstantSet; every unit-dependent getter in this class switches on it.
        /// </summary>
        public static BG_CONCENTRATION_UNIT All_BGUnitOfMeasure { get; private set; } = ConfigConstants.BG_CONCENTRATION_UNIT.UNKNOWN;
        /// <summary>
        /// Computed on each read, so it follows All_BGUnitOfMeasure right after a set change
        /// without a separate assignment.
        /// </summary>
        public static string All_BGUnitText
        {
            get
            {
                switch (All_BGUnitOfMeasure)
                {
                    case BG_CONCENTRATION_UNIT.MG_DL:
                        return "mg/dL";
                    case BG_CONCENTRATION_UNIT.MMOL_L:
                        return "mmol/L";
                    default:
                        // UNKNOWN yields a visible placeholder instead of a unit, so a missing or
                        // unrecognized unit shows up on screen as "??/??".
                        return "??/??";
                }
            }
        }
        public static string All_HelpTitle { get; private set; }
        /// <summary>
        /// Four name texts, R1 to R4, each loaded from its own string row.
        /// </summary>
        public static string All_R1NameText { get; private set; }
        public static string All_R2NameText { get; private set; }
        public static string All_R3NameText { get; private set; }
        public static string All_R4NameText { get; private set; }
        /// <summary>
        /// Event label texts; GetConfigifiedStringNameForEvent returns these directly, so a null
        /// here passes through as its result.
        /// </summary>
        public static string All_BreakfastText { get; private set; }
        public static string All_LunchText { get; private set; }
        public static string All_DinnerText { get; private set; }
        public static string All_BedtimeText { get; private set; }
        public static string All_NighttimeText { get; private set; }
        public static string All_OtherText { get; private set; }
        /// <summary>
        /// Maps an event type to its configured label. Unlisted
        /// event types return an empty string.
        /// </summary>
        public static string GetConfigifiedStringNameForEvent(Lanvilor.dNav.Interfaces.General.PatientHistoryEventType eventType)
        {
            // Each listed event type maps to one label; the returned value is whatever the applied
            // set loaded, which is null if no set in the chain defined that label.
            switch (eventType)
            {
                case Lanvilor.dNav.Interfaces.General.PatientHistoryEventType.Breakfast:
                    return All_BreakfastText;
                case Lanvilor.dNav.Interfaces.General.PatientHistoryEventType.Lunch:
                    return All_LunchText;
                case Lanvilor.dNav.Interfaces.General.PatientHistoryEventType.Dinner:
                    return All_DinnerText;
                case Lanvilor.dNav.Interfaces.General.PatientHistoryEventType.Night:
                    return All_NighttimeText;
                case Lanvilor.dNav.Interfaces.General.PatientHistoryEventType.Bedtime:
                    return All_BedtimeText;
                case Lanvilor.dNav.Interfaces.General.PatientHistoryEventType.Other:
                    return All_OtherText;
            }

            // Reached for any event type without a case above.
            return "";
        }
        public static string All_BreakfastCarbRatioText { get; private set; }
        public static string All_LunchCarbRatioText { get; private set; }
        public static string All_DinnerCarbRatioText { get; private set; }
        public static string All_CorrectionFactorText { get; private set; }
        public static string All_CFPrefixText { get; private set; }
        /// <summary>
        /// The threshold numbers in this suffix are fixed in code and not loaded from rows; only
        /// the unit choice selects between them. Example: with MMOL_L the getter returns " mmol/L
        /// &gt; 6.7", leading space included.
        /// </summary>
        public static string All_CFSuffixText
        {
            get
            {
                switch (All_BGUnitOfMeasure)
                {
                    case BG_CONCENTRATION_UNIT.MG_DL:
                        return " mg/dL > 120";
                    case BG_CONCENTRATION_UNIT.MMOL_L:
                        return " mmol/L > 6.7";
                    default:
                        // The UNKNOWN result has no leading space, unlike the two unit cases.
                        return "??/??";
                }
            }
        }
        /// <summary>
        /// Plain string rows; the CF prefix is configurable while the CF suffix above is not.
        /// </summary>
        public static string All_CarbRatioPrefixText { get; private set; }
        public static string All_NotificationMessageText { get; private set; }

        #endregion
        #region dPage
        /// <summary>
        /// Starts at 22 and keeps it until the double row DP_DefaultFontSize is loaded.
        /// </summary>
        public static double DP_DefaultFontSize { get; private set; } = 22;
        public static string DP_BackText { get; private set; }
        public static string DP_NextText { get; private set; }
        /// <summary>
        /// Double row; 0 until a set defines it.
        /// </summary>
        public static double DP_DefaultStackLayoutRowSpacing { get; private set; }
        /// <summary>
        /// Parsed by CalcThicknessFromStringConstant from a string row; at registration this
        /// padding was already rewritten to four values and adjusted by
        /// Constants.AdjustForSafeArea.
        /// </summary>
        public static Thickness DP_PagePadding { get; private set; }
        /// <summary>
        /// Sits in this region but is loaded from the double row of the same name like the other
        /// font sizes.
        /// </summary>
        public static double All_ButtonsNotInE1to4FontSize { get; private set; }
        #endregion

        #region HelpPopups
        /// <summary>
        /// The help messages through About_HelpMsg are plain string rows; at registration any
        /// literal backslash-n pair in them was turned into a real newline.
        /// </summary>
        public static string E1_HelpMsg { get; private set; }
        public static string E2_HelpMsg { get; private set; }
        public static string E25_HelpMsg { get; private set; }
        public static string E3_HelpMsg { get; private set; }
        public static string E4_HelpMsg { get; private set; }
        public static string IDF_R1_HelpMsg { get; private set; }
        public static string IDF_R2_HelpMsg { get; private set; }
        public static string IDF_R3n4_HelpMsg { get; private set; }
        public static string ConfirmIDF_HelpMsg { get; private set; }
        /// <summary>
        /// Kept as the raw string from its row; this class does not convert it to an alignment
        /// value.
        /// </summary>
        public static string ConfirmIDF_HelpMsgTextAlign { get; private set; }
        public static string Logbook_HelpMsg { get; private set; }
        public static string UserProfile_HelpMsg { get; private set; }
        public static string Settings_HelpMsg { get; private set; }

        public static string About_HelpMsg { get; private set; }
        #endregion

        #region HomePage
        /// <summary>
        /// Padding adjusted for the safe area at registration, like DP_PagePadding.
        /// </summary>
        public static Thickness Home_PagePadding { get; private set; }
        /// <summary>
        /// Bool row; the grid color and the three ColorChange values below are color strings.
        /// </summary>
        public static bool Home_ChangeColors { get; private set; }
        public static Color Home_GridColor { get; private set; }
        public static Color Home_ColorChange1 { get; private set; }
        public static Color Home_ColorChange2 { get; private set; }
        public static Color Home_ColorChange3 { get; private set; }

        /// <summary>
        /// Bool row; false until a set defines it.
        /// </summary>
        public static bool Home_CombineDayAndEvent { get; private set; }

        public static string Home_WelcomeText { get; private set; }
        /// <summary>
        /// The font sizes in this region are double rows; the texts and the image name are string
        /// rows.
        /// </summary>
        public static double Home_WelcomeFontSize { get; private set; }
        public static double Home_CallMeFontSize { get; private set; }
        public static string Home_EnterGlucoseText { get; private set; }
        public static double Home_BloodButtonFontSize { get; private set; }
        public static Color Home_BloodButtonColor { get; private set; }
        public static string Home_BloodButtonImageName { get; private set; }
        public static string Home_LastTestText { get; private set; }
        /// <summary>
        /// Template text stored as given; this class does not format it.
        /// </summary>
        public static string Home_LastTestTimestampTemplateText { get; private set; }
        public static double Home_LastTestLabelFontSize { get; private set; }
        public static double Home_LastTestEventLabelFontSize { get; private set; }
        public static double Home_LastTestDayLabelFontSize { get; private set; }
        public static double Home_LastTestTimeLabelFontSize { get; private set; }
        /// <summary>
        /// The title and the six push messages below are plain string rows with no formatting here.
        /// </summary>
        public static string Home_196n7MessageTitleText { get; private set; }
        public static string Home_Push197NotLatest_Today { get; private set; }
        public static string Home_Push197NotLatest_Yesterday { get; private set; }
        public static string Home_Push197NotLatest_Earlier { get; private set; }
        public static string Home_Push196Over10Min_Today { get; private set; }
        public static string Home_Push196Over10Min_Yesterday { get; private set; }
        public static string Home_Push196Over10Min_Earlier { get; private set; }
        #endregion

        #region Menu
        /// <summary>
        /// Menu titles are string rows, Menu_FontSize is a double row and Menu_RowHeight is an int
        /// row.
        /// </summary>
        public static string Menu_InsulinInstructionsTitle { get; private set; }
        public static string Menu_GlucoseHistoryTitle { get; private set; }
        public static string Menu_UserProfileTitle { get; private set; }
        public static string Menu_SecuritySettingsTitle { get; private set; }
        public static string Menu_TreatmentPlanTitle { get; private set; }
        public static string Menu_AboutTitle { get; private set; }
        public static string Menu_DemoTestTitle { get; private set; }
        public static string Menu_SetTimeTitle { get; private set; }
        public static double Menu_FontSize { get; private set; }
        public static int Menu_RowHeight { get; private set; }
        /// <summary>
        /// Padding parsed from its string row and, at registration, adjusted for the safe area.
        /// </summary>
        public static Thickness Menu_PagesWith0PagePadding { get; private set; }
        #endregion

        #region E1to4Page
        /// <summary>
        /// Bool row; with no set defining it this stays false.
        /// </summary>
        public static bool E1to4_ProgressBarIsVisible { get; private set; }
        /// <summary>
        /// A single string row; this class does not split it into separate image names.
        /// </summary>
        public static string E1to4_ProgressBarImages { get; private set; }
        public static bool E1to4_PageTitleIsVisible { get; private set; }
        /// <summary>
        /// Padding from a string row, adjusted for the safe area at registration.
        /// </summary>
        public static Thickness E1to4_PagePadding { get; private set; }
        /// <summary>
        /// Title and button font sizes are double rows; the Back, Next and Done texts are string
        /// rows.
        /// </summary>
        public static double E1to4_TitleFontSize { get; private set; }
        public static double E1to4_BackNextDoneFontSize { get; private set; }
        public static string E1to4_BackText { get; private set; }
        public static string E1to4_NextText { get; private set; }
        public static string E1to4_DoneText { get; private set; }
        #endregion

        #region E1Page
        /// <summary>
        /// String row; the row spacing and the two column widths below come from int rows.
        /// </summary>
        public static string E1_Title { get; private set; }
        public static int E1_TopGridRowSpacing { get; private set; }
        public static int E1_GridCol0Width { get; private set; }
        public static int E1_GridCol1Width { get; private set; }
        /// <summary>
        /// Both visibility flags are bool rows and stay false until defined.
        /// </summary>
        public static bool E1_GridRows0n7IsVisible { get; private set; }
        public static bool E1_BGSpacingMsgIsVisible { get; private set; }
        /// <summary>
        /// The four font sizes here and the date-time entry size are double rows.
        /// </summary>
        public static double E1_BGErrorFontSize { get; private set; }
        public static double E1_BGErrorMsgSpacingFontSize { get; private set; }
        public static double E1_BGEntryFontSize { get; private set; }
        public static double E1_BGUnitFontSize { get; private set; }
        public static double E1_DateTimeEntryFontSize { get; private set; }
        /// <summary>
        /// Format string stored as given.
        /// </summary>
        public static string E1_DateEntryFormat { get; private set; }
        public static string E1_ErrMsgDateTimeAheadOfPrevBG { get; private set; }
        public static string E1_ErrMsgDateTimeCantBeInFuture { get; private set; }
        /// <summary>
        /// The at-least and at-most messages are separate string rows; the limits they refer to
        /// come from the getters below, not from rows.
        /// </summary>
        public static string E1_ErrMsgEnterAtLeast { get; private set; }
        public static string E1_ErrMsgEnterAtMost { get; private set; }
        /// <summary>
        /// Returns the lower bound as text chosen by unit: "20" for MG_DL, "1.1" for MMOL_L. The
        /// numbers are fixed in code and cannot be changed through a set.
        /// </summary>
        public static string E1_MinValidGlucoseEntryAsText
        {
            get
            {
                switch (All_BGUnitOfMeasure)
                {
                    case BG_CONCENTRATION_UNIT.MG_DL:
                        // String.Format with a single int argument produces the text "20".
                        return String.Format("{0}", 20);
                    case BG_CONCENTRATION_UNIT.MMOL_L:
                        return "1.1";
                    default:
                        return "??/??";
                }
            }
        }
        /// <summary>
        /// Upper bound as text: "600" for MG_DL, "33.3" for MMOL_L, "??/??" when the unit is
        /// unknown.
        /// </summary>
        public static string E1_MaxValidGlucoseEntryAsText {
            get
            {
                switch (All_BGUnitOfMeasure)
                {
                    case BG_CONCENTRATION_UNIT.MG_DL:
                        return String.Format("{0}", 600);
                    case BG_CONCENTRATION_UNIT.MMOL_L:
                        return "33.3";
                    default:
                        return "??/??";
                }
            }
        }
        #endregion

        #region E2Page
        /// <summary>
        /// Title is a string row and row spacing an int row.
        /// </summary>
        public static string E2_Title { get; private set; }
        public static int E2_TopGridRowSpacing { get; private set; }
        public static double E2_EventFontSize { get; private set; }
        /// <summary>
        /// Color string row read through CalcColorFromStringConstant.
        /// </summary>
        public static Color E2_SelectedEventColor { get; private set; }
        public static double E2_UpNDownLabelFontSize { get; private set; }
        /// <summary>
        /// Bool row; the indicator texts are string rows and the label size is a double row.
        /// </summary>
        public static bool E2_ShowUpAndDownIndicators { get; private set; }
        public static string E2_UpIndicator { get; private set; }
        public static string E2_DownIndicator { get; private set; }
        #endregion

        #region E25Page
        /// <summary>
        /// String row; the entry, unit and error sizes below are double rows.
        /// </summary>
        public static string E25_Title { get; private set; }
        public static int E25_TopGridRowSpacing { get; private set; }
        public static double E25_CarbsEntryFontSize { get; private set; }
        public static string E25_CarbsUnitText { get; private set; }
        public static double E25_CarbsUnitFontSize { get; private set; }
        /// <summary>
        /// Bool row, false until defined.
        /// </summary>
        public static bool E25_CarbsSpacingMsgIsVisible { get; private set; }
        public static double E25_CarbsErrorFontSize { get; private set; }
        public static double E25_CarbsErrorMsgSpacingFontSize { get; private set; }
        /// <summary>
        /// The carb limit messages are string rows; no carb limit values are held in this class.
        /// </summary>
        public static string E25_ErrMsgEnterAtLeast { get; private set; }
        public static string E25_ErrMsgEnterAtMost { get; private set; }
        #endregion

        #region E3Page
        /// <summary>
        /// Title is a string row; top spacing and the two row heights are int rows.
        /// </summary>
        public static string E3_Title { get; private set; }
        public static int E3_TopGridRowSpacing { get; private set; }
        public static int E3_Grid1Row0Height { get; private set; }
        public static int E3_Grid1Row1Height { get; private set; }
        /// <summary>
        /// The font sizes and spacing values through E3_GridTakingUpDownSize are double rows.
        /// </summary>
        public static double E3_RecDoseFontSize { get; private set; }
        public static double E3_RecDoseUnitsFontSize { get; private set; }
        public static double E3_RecDrugNameFontSize { get; private set; }
        public static double E3_SpacingBetweenRecDoseAndDrugName { get; private set; }
        public static double E3_IAmTakingGridRowSpacing { get; private set; }
        public static double E3_GridTakingMiddleSize { get; private set; }
        public static double E3_GridTakingUpDownSize { get; private set; }
        /// <summary>
        /// String row; its font size is a double row.
        /// </summary>
        public static string E3_IAmTaking { get; private set; }
        public static double E3_IAmTakingFontSize { get; private set; }
        /// <summary>
        /// Image names stored as given in string rows.
        /// </summary>
        public static string E3_UpImageName { get; private set; }
        public static string E3_DownImageName { get; private set; }

        #endregion

        #region E4Page
        /// <summary>
        /// Title is a string row and top spacing an int row; the three row sizes below are double
        /// rows.
        /// </summary>
        public static string E4_Title { get; private set; }
        public static int E4_TopGridRowSpacing { get; private set; }
        public static double E4_GridRow0Size { get; private set; }
        public static double E4_GridRow1Size { get; private set; }
        public static double E4_GridRow2Size { get; private set; }
        /// <summary>
        /// Double rows for the spacing and the date and event label sizes.
        /// </summary>
        public static double E4_DateNEventStackLayoutRowSpacing { get; private set; }
        public static double E4_DatePrefixLabelFontSize { get; private set; }
        public static double E4_DateLabelFontSize { get; private set; }
        public static double E4_EventLabelFontSize { get; private set; }
        public static double E4_EventLabelSufixFontSize { get; private set; }
        /// <summary>
        /// Date format string stored as given.
        /// </summary>
        public static string E4_DateStringFormat { get; private set; }
        public static double E4_RecDoseFontSize { get; private set; }
        public static double E4_RecDoseUnitsFontSize { get; private set; }
        public static double E4_RecDrugNameFontSize { get; private set; }
        public static double E4_SpacingBetweenRecDoseAndDrugName { get; private set; }
        /// <summary>
        /// The low glucose text and the glucose label are string rows, their sizes double rows.
        /// </summary>
        public static string E4_LowGlucoseText { get; private set; }
        public static double E4_LowGlucoseFontSize { get; private set; }
        public static string E4_GlucoseLabel { get; private set; }
        public static double E4_GlucoseLabelFontSize { get; private set; }
        public static double E4_GlucoseFontSize { get; private set; }
        public static double E4_GlucoseUnitsFontSize { get; private set; }
        /// <summary>
        /// Double row.
        /// </summary>
        public static double E4_BottomBorderLabelFontSize { get; private set; }
        #endregion

        #region E5Page
        /// <summary>
        /// Title and message are string rows.
        /// </summary>
        public static string E5_LowGlucoseTitle { get; private set; }
        public static string E5_LowGlucoseMessage { get; private set; }
        /// <summary>
        /// Declared as string, so LoadConstantSet reads it from a string row and not from the
        /// double rows used by the other font sizes.
        /// </summary>
        public static string E5_LowGlucoseFontSize { get; private set; }
        /// <summary>
        /// Double row.
        /// </summary>
        public static double E5_MessageSpacing { get; private set; }
        #endregion

        #region E6PG
        /// <summary>
        /// E6 and E7 each have a double-row font size and a string-row message.
        /// </summary>
        public static double E6_MessageFontSize { get; private set; }
        public static string E6_Message { get; private set; }
        #endregion

        #region E7Page
        public static double E7_MessageFontSize { get; private set; }
        public static string E7_Message { get; private set; }
        #endregion

        #region InsInstructionsPage
        /// <summary>
        /// The InsInstr values mix all types: texts and the format are string rows, colors are
        /// color strings, paddings are Thickness strings and sizes are double rows.
        /// </summary>
        public static string InsInstr_TitleText { get; private set; }
        public static Color InsInstr_FrameColor { get; private set; }
        public static float InsInstr_FrameCornerRadius { get; private set; } // not in DB, constant in proc
        /// <summary>
        /// Double row.
        /// </summary>
        public static double InsInstr_OutsideSpacing { get; private set; }
        /// <summary>
        /// Adjusted for the safe area at registration, unlike InsInstr_FramePadding and
        /// InsInstr_RegNamePadding, which are stored as sent.
        /// </summary>
        public static Thickness InsInstr_OutsidePadding { get; private set; }
        public static double InsInstr_StackLayoutSpacing { get; private set; }
        public static Thickness InsInstr_FramePadding { get; private set; }
        /// <summary>
        /// Int row despite the padding name; it is not parsed as a Thickness.
        /// </summary>
        public static int InsInstr_LabelAboveFramePadding { get; private set; }
        public static double InsInstr_RegNameFontSize { get; private set; }
        public static Thickness InsInstr_RegNamePadding { get; private set; }
        public static double InsInstr_DrugNameFontSize { get; private set; }
        /// <summary>
        /// The drug name color and the section label and value colors are color strings.
        /// </summary>
        public static Color InsInstr_DrugNameFontColor { get; private set; }
        public static double InsInstr_DrugNameSectionLabelsFontSize { get; private set; }
        public static double InsInstr_DrugNameSectionValuesFontSize { get; private set; }
        public static Color InsInstr_DrugNameSectionLabelsFontColor { get; private set; }
        public static Color InsInstr_DrugNameSectionValuesFontColor { get; private set; }
        public static string InsInstr_LastUpdateText { get; private set; }
        public static double InsInstr_LastUpdateFontSize { get; private set; }
        public static double InsInstr_LastUpdateLabelsFontSize { get; private set; }
        public static string InsInstr_SpaceNunitsText { get; private set; }
        /// <summary>
        /// Format string stored as given.
        /// </summary>
        public static string InsInstr_LastUpdateStringFormat { get; private set; }
        #endregion

        #region IDF stuff pages E22n23n24
        /// <summary>
        /// Title and message texts are string rows; the font sizes below are double rows.
        /// </summary>
        public static string NewIDF_TitleText { get; private set; }
        public static double NewIDF_OutsideSpacing { get; private set; }
        /// <summary>
        /// Adjusted for the safe area at registration.
        /// </summary>
        public static Thickness NewIDF_OutsidePadding { get; private set; }
        public static string NewIDF_TopMessage { get; private set; }
        public static string NewIDF_EnterCodeInstructions { get; private set; }
        public static string NewIDF_WarningInstructions { get; private set; }
        public static double NewIDF_TopMessageFontSize { get; private set; }
        public static double NewIDF_EnterCodeInstructionsFontSize { get; private set; }
        public static double NewIDF_ConfirmationCodeEntryFontSize { get; private set; }
        public static double NewIDF_WarningInstructionsFontSize { get; private set; }
        /// <summary>
        /// Accept and reject button texts are string rows.
        /// </summary>
        public static string NewIDF_AcceptText { get; private set; }
        public static string NewIDF_RejectText { get; private set; }
        public static string NewIDF_ViewAndActMessage { get; private set; }
        public static double NewIDF_ViewAndActMessageFontSize { get; private set; }

        #endregion

        #region LogbookPage
        /// <summary>
        /// String row; the row padding below is parsed as a Thickness but not adjusted for the safe
        /// area.
        /// </summary>
        public static string Logbook_TitleText { get; private set; }
        public static Thickness Logbook_PaddingOnRow { get; private set; }
        /// <summary>
        /// Int rows for how many rows to start with and how many to add each time; both 0 until a
        /// set defines them.
        /// </summary>
        public static int Logbook_NumToStartWith { get; private set; }
        public static int Logbook_NumToAddEachTime { get; private set; }
        /// <summary>
        /// Format strings stored as given.
        /// </summary>
        public static string Logbook_CarbsFormat { get; private set; }
        public static string Logbook_InsulinFormat { get; private set; }
        /// <summary>
        /// Eight start and end texts for four rows, each a string row with a matching double-row
        /// font size below.
        /// </summary>
        public static string Logbook_Row1Start { get; private set; }
        public static string Logbook_Row1End  { get; private set; }
        public static string Logbook_Row2Start  { get; private set; }
        public static string Logbook_Row2End  { get; private set; }
        public static string Logbook_Row3Start  { get; private set; }
        public static string Logbook_Row3End  { get; private set; }
        public static string Logbook_Row4Start  { get; private set; }
        public static string Logbook_Row4End { get; private set; }
        public static double Logbook_Row1StartFontSize { get; private set; }
        public static double Logbook_Row1EndFontSize { get; private set; }
        public static double Logbook_Row2StartFontSize { get; private set; }
        public static double Logbook_Row2EndFontSize { get; private set; }
        public static double Logbook_Row3StartFontSize { get; private set; }
        public static double Logbook_Row3EndFontSize { get; private set; }
        public static double Logbook_Row4StartFontSize { get; private set; }
        public static double Logbook_Row4EndFontSize { get; private set; }

        /// <summary>
        /// String rows stored as given.
        /// </summary>
        public static string Logbook_NextNOfTotal { get; private set; }
        public static string Logbook_LastN { get; private set; }
        
        #endregion

        #region UserProfilePage
        /// <summary>
        /// Texts are string rows; Profile_RowHeight is an int row and the content font size a
        /// double row.
        /// </summary>
        public static string Profile_TitleText { get; private set; }
        public static string Profile_RefToMeAsTitleText { get; private set; }
        public static int Profile_RowHeight { get; private set; }
        /// <summary>
        /// Parsed as a Thickness without safe-area adjustment.
        /// </summary>
        public static Thickness Profile_PaddingOnRow { get; private set; }
        public static string Profile_ReferToMeAsText { get; private set; }
        public static string Profile_ChangeReferToMeAsPromptText { get; private set; }
        public static string Profile_ChangeReferToMeAsSaveText { get; private set; }
        public static string Profile_IDText { get; private set; }
        public static string Profile_ReleaseLicenseKeyText { get; private set; }
        public static double Profile_RowContentFontSize { get; private set; }
        public static string Profile_UnregisterInfoText { get; private set; }
        public static string Profile_CantUnregisterText { get; private set; }
        /// <summary>
        /// Unregister texts and the image name are string rows.
        /// </summary>
        public static string Unregister_TitleText { get; private set; }
        public static string Unregister_ImageName { get; private set; }
        public static string Unregister_SomethingWentWrongText { get; private set; }
        public static string Unregister_ErrorInvalidEntriesText { get; private set; }
        public static string Unregister_ErrorReleasingLicenseKeyText { get; private set; }
        public static string Unregister_WorkedText { get; private set; }
        #endregion

        #region SecuritySettingsPage
        /// <summary>
        /// SecSet values: texts are string rows, the width and sizes double rows, colors color
        /// strings, and the two paddings Thickness strings.
        /// </summary>
        public static string SecSet_TitleText { get; private set; }
        public static string SecSet_SaveText { get; private set; }
        public static string SecSet_UsePINText { get; private set; }
        public static double SecSet_EntryWidthRequest { get; private set; }
        public static Color SecSet_FrameColor { get; private set; }
        public static float SecSet_FrameCornerRadius { get; private set; }
        public static double SecSet_OutsideSpacing { get; private set; }
        /// <summary>
        /// Adjusted for the safe area at registration; SecSet_FramePadding is not.
        /// </summary>
        public static Thickness SecSet_OutsidePadding { get; private set; }
        public static Thickness SecSet_FramePadding { get; private set; }

        public static string SecSet_Enter4DigPinText { get; private set; }
        public static string SecSet_PINResetText { get; private set; }
        /// <summary>
        /// Three question texts, each its own string row.
        /// </summary>
        public static string SecSet_Question1Text { get; private set; }
        public static string SecSet_Question2Text { get; private set; }
        public static string SecSet_Question3Text { get; private set; }
        public static double SecSet_LabelsFontSize { get; private set; }
        public static double SecSet_ValuesFontSize { get; private set; }
        public static Color SecSet_LabelsFontColor { get; private set; }
        public static Color SecSet_ValuesFontColor { get; private set; }
        /// <summary>
        /// Color string row.
        /// </summary>
        public static Color SecSet_LabelsGreyedOutFontColor { get; private set; }
        #endregion

        #region TreatmentPlanPage
        /// <summary>
        /// Texts are string rows; the spacing and the font size are double rows.
        /// </summary>
        public static string Treat_TitleText { get; private set; }
        public static double Treat_StackLayoutSpacing { get; private set; }
        /// <summary>
        /// Adjusted for the safe area at registration.
        /// </summary>
        public static Thickness Treat_StackLayoutPadding { get; private set; }
        public static double Treat_PlanFontSize { get; private set; }
        /// <summary>
        /// Four texts, Reg1 to Reg4, plus a generic one, each a string row.
        /// </summary>
        public static string Treat_Reg1Text { get; private set; }
        public static string Treat_Reg2Text { get; private set; }
        public static string Treat_Reg3Text { get; private set; }
        public static string Treat_Reg4Text { get; private set; }
        public static string Treat_GenericText { get; private set; }
        #endregion
        #region AboutPage
        /// <summary>
        /// Texts are string rows; the picker click count and time, and the three row heights, are
        /// int rows.
        /// </summary>
        public static string About_TitleText { get; private set; }
        public static string About_AttemptsLabel { get; private set; }
        public static string About_QueuedLabel { get; private set; }
        /// <summary>
        /// Setter stores the incoming text, then rewrites a fixed list of year-range fragments so
        /// the range ends at the current year; the getter returns the rewritten value.
        /// </summary>
        public static string About_Copyright { get => _about_Copyright; private set { _about_Copyright = value;
                // The end year is the current year minus 2000, cast to short and formatted without
                // padding.
                string sReplace = String.Format("2018-{0}", (short)(System.DateTime.Now.Year - 2000));
                // Each Replace handles one hard-coded fragment; a string containing none of them
                // passes through unchanged.
                _about_Copyright = _about_Copyright.Replace("2018-19", sReplace);
                _about_Copyright = _about_Copyright.Replace("2018-20", sReplace);
                _about_Copyright = _about_Copyright.Replace("2018-21", sReplace);
                _about_Copyright = _about_Copyright.Replace("2018-22", sReplace);
                _about_Copyright = _about_Copyright.Replace("2018-23", sReplace);
                _about_Copyright = _about_Copyright.Replace("2018-24", sReplace);
                _about_Copyright = _about_Copyright.Replace("2018-25", sReplace);
                _about_Copyright = _about_Copyright.Replace("2018-26", sReplace);

            } }
        /// <summary>
        /// Backing field for About_Copyright so its setter can post-process the value.
        /// </summary>
        private static string _about_Copyright;
        public static string About_VersionInfoText { get; private set; }
        public static string About_LastSyncLabel { get; private set; }
        public static string About_NeverText { get; private set; }
        public static string About_TodayText { get; private set; }
        public static string About_YesterdayText { get; private set; }
        public static string About_VersionText { get; private set; }
        public static string About_UDIText { get; private set; }
        public static string About_ConfigText { get; private set; }
        public static string About_ConfigPickerInstructionText { get; private set; }
        /// <summary>
        /// Int row holding a click count; About_ConfigPickerClicksTimeMs beside it is an int row in
        /// milliseconds.
        /// </summary>
        public static int About_ConfigPickerClicksToShow { get; private set; }
        public static int About_ConfigPickerClicksTimeMs { get; private set; }
        public static string About_ConfigChangedTitleText { get; private set; }
        public static string About_ConfigChangedMessageText { get; private set; }
        public static string About_CloseMeText { get; private set; }
        public static string About_LastSyncWhenTemplate { get; private set; }
        public static string About_LastSyncTemplate { get; private set; }
        public static string About_LastSyncTimeTemplate { get; private set; }
        /// <summary>
        /// Int rows for the three row heights.
        /// </summary>
        public static int About_RowHeight { get; private set; }
        public static int About_RowHeightOfSL { get; private set; }
        public static int About_RowHeightOfSLWithClosMe { get; private set; }
        /// <summary>
        /// Thickness from a string row without safe-area adjustment.
        /// </summary>
        public static Thickness About_PaddingOnRow { get; private set; }
        public static double About_RowContentFontSize { get; private set; }
        /// <summary>
        /// Rebuilt by each LoadConstants call from the sets flagged IsSelectableByUser, in display
        /// order; ChangeUserSelectableConfig does not change it.
        /// </summary>
        public static System.Collections.Generic.IList<ConfigPickerDTO> About_GetConfigs { get; private set; }
        #endregion

        #region SetupPage ----(IGotIt)----> Install Page
        /// <summary>
        /// Install values start with initializers so the install screen has text before any set
        /// exists; sets that define these names replace them.
        /// </summary>
        public static string Install_TitleText { get; private set; } = "d-Nav";
        public static string Install_ImageName { get; private set; } = "dnav_logo";
        public static string Install_SelectConfigText { get; private set; } = "Select Country";
        public static double Install_LicenseKeyWidthRequest { get; private set; } = 120;
        public static double Install_ConfCodeWidthRequest { get; private set; } = 80;
        /// <summary>
        /// Constants.IsAndroid is read once at type initialization to choose 22 or 20; a double row
        /// of the same name replaces it.
        /// </summary>
        public static double Install_LabelsFontSize { get; private set; } = Constants.IsAndroid ? 22 : 20;
        public static double Install_ErrorFontSize { get; private set; } = Constants.IsAndroid ? 22 : 20;
        public static string Install_RegisterButtonText { get; private set; } = "Register";
        public static string Install_TryAgainButtonText { get; private set; } = "Try again";
        /// <summary>
        /// Both registry error texts have defaults and can also be replaced from string rows.
        /// </summary>
        public static string Install_CantReachGlobalRegistryText { get; private set; } = "Unable to reach Global Registry.";
        public static string Install_GlobalRegistrySaid0Configs { get; private set; } = "Global Registry returned 0 configs.";

        /// <summary>
        /// Public setter, unlike the rest of the class; no CfgConst name exists for it, so no set
        /// assigns it here.
        /// </summary>
        public static string Install_WelcomeText { get; set; }

        /// <summary>
        /// Text from here to the end of the region has no CfgConst name, so it is fixed and never
        /// replaced by a set. {0} and {1} take the two build numbers.
        /// </summary>
        public static string Install_GetListFromGlobalRegistry { get; private set; } = "Communicating with d-Nav server to upgrade " 
            + "from build {0} to {1}." + "\n";
        public static string Install_CantHitGlobalRegistry { get; private set; } = "Error connecting to d-Nav server. " + "\n"
            + "\n" + "Try again at a later point." + "\n";
        /// <summary>
        /// One placeholder, {0}.
        /// </summary>
        public static string Install_CheckingConfigX { get; private set; } = "Checking {0}" + "\n";
        public static string Install_DBUpgradedToV1_2 { get; private set; } = "Local DB upgraded to version 1.2" + "\n";
        public static string Install_HeartbeatHadBogusDTO { get; private set; } = "Server reached, but invalid heartbeat returned." + "\n"
            + "\n" + "Contact the d-Nav Care Center." + "\n";
        public static string Install_DownloadingConfigInfo { get; private set; } = "Downloading configuration information" + "\n";
        public static string Install_DownloadingConfigInfoError { get; private set; } = "Error downloading configuration information. " + "\n"
            + "\n" + "Contact the d-Nav Care Center." + "\n";
        public static string Install_UpdateDrugInfoIfNeeded { get; private set; } = "Updating drug information if needed" + "\n";
        public static string Install_UpdatingStyles { get; private set; } = "Updating styles" + "\n";
        public static string Install_UpdatingStylesError { get; private set; } = "Error updating styles. " + "\n"
            + "\n" + "Contact the d-Nav Care Center" + "\n";
        /// <summary>
        /// Fixed upgrade messages with the newlines already in the text.
        /// </summary>
        public static string Install_WelcomeTextUpgradeFrom53 { get; private set; } = "Congratulations!" + "\n"
            + "\n" + "d-Nav successfully upgraded from Version 1.0 Build 53" + "\n"
            + "\n" + "Restart d-Nav app to begin using Version 1.2";
        public static string Install_WelcomeTextUpgradeFrom54 { get; private set; } = "Congratulations!" + "\n"
            + "\n" + "d-Nav successfully upgraded from Version 1.0 Build 54" + "\n"
            + "\n" + "Restart d-Nav app to begin using Version 1.2";
        public static string Install_WelcomeTextUpgradeFrom65 { get; private set; } = "Almost done!" + "\n"
            + "\n" + "To complete the d-Nav upgrade to v1.2, please restart the LorveRex device." + "\n"
            + "\n" + "Hold the power button 2 seconds and select \"Restart\"." + "\n"
            + "\n" + "After restart, open d-Nav.";
        public static string Install_WelcomeTextUpgradeFrom70 { get; private set; } = "Almost done!" + "\n"
            + "\n" + "To complete the d-Nav upgrade to v1.2, please restart the LorveRex device." + "\n"
            + "\n" + "Hold the power button 2 seconds and select \"Restart\"." + "\n"
            + "\n" + "After restart, open d-Nav.";
        #endregion

        #region PinEntry Page
        /// <summary>
        /// Pin entry texts are string rows, sizes double rows and the invalid-pin color a color
        /// string.
        /// </summary>
        public static string PinEntry_TitleText { get; private set; }
        /// <summary>
        /// Adjusted for the safe area at registration.
        /// </summary>
        public static Thickness PinEntry_PagePadding { get; private set; }
        public static string PinEntry_EnterPinText { get; private set; }
        public static double PinEntry_EnterPinFontSize { get; private set; }
        public static string PinEntry_ForgotPinButtonText { get; private set; }
        public static double PinEntry_ForgotPinFontSize { get; private set; }
        public static string PinEntry_ForgotPinNotAvailableTitleText { get; private set; }
        public static string PinEntry_ForgotPinNotAvailableMessageText { get; private set; }
        public static string PinEntry_InvalidPinText { get; private set; }
        public static Color PinEntry_InvalidPinColor { get; private set; }
        public static double PinEntry_InvalidPinFontSize { get; private set; }
        public static double PinEntry_VersionFontSize { get; private set; }
        #endregion

        #region PinReset Page
        /// <summary>
        /// PinReset texts are string rows; the padding is safe-area adjusted and the answer color
        /// is a color string.
        /// </summary>
        public static string PinReset_TitleText { get; private set; }
        public static double PinReset_QuestionTextFontSize { get; private set; }
        public static Thickness PinReset_PagePadding { get; private set; }
        public static string PinReset_InvalidAnswerText { get; private set; }
        public static double PinReset_InvalidAnswerFontSize { get; private set; }
        public static Color PinReset_InvalidAnswerTextColor { get; private set; }
        public static string PinReset_LoginButtonText { get; private set; }
        #endregion

        #region UpdateDosage constants

        /// <summary>
        /// Double row; UpdateConstantsFromVersion1_2_to_1_3 inserts 2.5 for it into set 699.
        /// </summary>
        public static double SendPHEsIDFsAndDB_AfterXSeconds { get; private set; }
        /// <summary>
        /// Double row, inserted as 5.0 by the upgrade method.
        /// </summary>
        public static double SendPHEsIDFsAndDB_EveryXSeconds { get; private set; }
        /// <summary>
        /// Double row, inserted as 60.0 by the upgrade method.
        /// </summary>
        public static double SendPHEsIDFsAndDB_TryForXSeconds { get; private set; }
        /// <summary>
        /// Int row, inserted as 3 by the upgrade method.
        /// </summary>
        public static int SendPHEsIDFsAndDB_XRedundantTries { get; private set; }

        #endregion
        #region LoadingConfigs

        /// <summary>
        /// Member names are the keys matched against the server's value dictionaries, and their
        /// implicit integer values, counting up from 0 in declaration order, are what the database
        /// stores. Inserting, removing or reordering members shifts every later value and would
        /// make stored rows map to different properties, so new names belong at the end.
        /// </summary>
        private enum CfgConst
        {
            /// <summary>
            /// Takes value 0, so every named constant after it has an ID of at least 1.
            /// </summary>
            ConstsHereConvertStringsFromServerToIntsInSQLite,
            All_VersionInfoText,
            All_UDIText,
            All_UpdateDNavTitle,
            All_MustUpdateDNavApp,
            All_RecommendUpdatingDNavApp,
            Install_ErrorStarting,
            Install_DBNotAvailable,
            Install_DBAppearsConfiguredAlready,
            Install_LicenseIssue,
            Install_LicenseDoesntExist,
            Install_LicenseIsDisabled,
            Install_LicenseOnAnotherDevice,
            Install_LicenseOnAnotherDeviceWNext,
            Startup_ErrorStarting,
            Startup_DBNotAvailable,
            Startup_DBUpdateFailed,
            All_VibrateLengthMs,
            All_BackgroundColor,
            All_NavBarBackgroundColor,
            All_NavBarTextColor,
            All_ButtonBackgroundColor,
            All_ButtonTextColor,
            All_ButtonBorderColor,
            All_HelpIconText,
            All_1Unit_Label,
            All_XUnits_Label,
            /// <summary>
            /// Stored as a string row and turned into the enum by text matching in LoadConstantSet.
            /// </summary>
            All_BGUnitOfMeasure,
            All_HelpTitle,
            All_R1NameText,
            All_R2NameText,
            All_R3NameText,
            All_R4NameText,
            All_BreakfastText,
            All_LunchText,
            All_DinnerText,
            All_BedtimeText,
            All_NighttimeText,
            All_OtherText,
            All_BreakfastCarbRatioText,
            All_LunchCarbRatioText,
            All_DinnerCarbRatioText,
            All_CorrectionFactorText,
            All_CFPrefixText,
            All_CarbRatioPrefixText,
            All_NotificationMessageText,
            DP_DefaultFontSize,
            DP_BackText,
            DP_NextText,
            DP_DefaultStackLayoutRowSpacing,
            DP_PagePadding,
            All_ButtonsNotInE1to4FontSize,
            E1_HelpMsg,
            E2_HelpMsg,
            E25_HelpMsg,
            E3_HelpMsg,
            E4_HelpMsg,
            IDF_R1_HelpMsg,
            IDF_R2_HelpMsg,
            IDF_R3n4_HelpMsg,
            ConfirmIDF_HelpMsg,
            ConfirmIDF_HelpMsgTextAlign,
            Logbook_HelpMsg,
            UserProfile_HelpMsg,
            Settings_HelpMsg,
            About_HelpMsg,
            Home_PagePadding,
            Home_ChangeColors,
            Home_GridColor,
            Home_ColorChange1,
            Home_ColorChange2,
            Home_ColorChange3,
            Home_CombineDayAndEvent,
            Home_WelcomeText,
            Home_WelcomeFontSize,
            Home_CallMeFontSize,
            Home_EnterGlucoseText,
            Home_BloodButtonFontSize,
            Home_BloodButtonColor,
            Home_BloodButtonImageName,
            Home_LastTestText,
            Home_LastTestTimestampTemplateText,
            Home_LastTestLabelFontSize,
            Home_LastTestEventLabelFontSize,
            Home_LastTestDayLabelFontSize,
            Home_LastTestTimeLabelFontSize,
            Home_196n7MessageTitleText,
            Home_Push197NotLatest_Today,
            Home_Push197NotLatest_Yesterday,
            Home_Push197NotLatest_Earlier,
            Home_Push196Over10Min_Today,
            Home_Push196Over10Min_Yesterday,
            Home_Push196Over10Min_Earlier,
            Menu_InsulinInstructionsTitle,
            Menu_GlucoseHistoryTitle,
            Menu_UserProfileTitle,
            Menu_SecuritySettingsTitle,
            Menu_TreatmentPlanTitle,
            Menu_AboutTitle,
            Menu_DemoTestTitle,
            Menu_SetTimeTitle,
            Menu_FontSize,
            Menu_RowHeight,
            Menu_PagesWith0PagePadding,
            E1to4_ProgressBarIsVisible,
            E1to4_ProgressBarImages,
            E1to4_PageTitleIsVisible,
            E1to4_PagePadding,
            E1to4_TitleFontSize,
            E1to4_BackNextDoneFontSize,
            E1to4_BackText,
            E1to4_NextText,
            E1to4_DoneText,
            E1_Title,
            E1_TopGridRowSpacing,
            E1_GridCol0Width,
            E1_GridCol1Width,
            E1_GridRows0n7IsVisible,
            E1_BGSpacingMsgIsVisible,
            E1_BGErrorFontSize,
            E1_BGErrorMsgSpacingFontSize,
            E1_BGEntryFontSize,
            E1_BGUnitFontSize,
            E1_DateTimeEntryFontSize,
            E1_DateEntryFormat,
            E1_ErrMsgDateTimeAheadOfPrevBG,
            E1_ErrMsgDateTimeCantBeInFuture,
            E1_ErrMsgEnterAtLeast,
            E1_ErrMsgEnterAtMost,
            E2_Title,
            E2_TopGridRowSpacing,
            E2_EventFontSize,
            E2_SelectedEventColor,
            E2_UpNDownLabelFontSize,
            E2_ShowUpAndDownIndicators,
            E2_UpIndicator,
            E2_DownIndicator,
            E25_Title,
            E25_TopGridRowSpacing,
            E25_CarbsEntryFontSize,
            E25_CarbsUnitText,
            E25_CarbsUnitFontSize,
            E25_CarbsSpacingMsgIsVisible,
            E25_CarbsErrorFontSize,
            E25_CarbsErrorMsgSpacingFontSize,
            E25_ErrMsgEnterAtLeast,
            E25_ErrMsgEnterAtMost,
            E3_Title,
            E3_TopGridRowSpacing,
            E3_Grid1Row0Height,
            E3_Grid1Row1Height,
            E3_RecDoseFontSize,
            E3_RecDoseUnitsFontSize,
            E3_RecDrugNameFontSize,
            E3_SpacingBetweenRecDoseAndDrugName,
            E3_IAmTakingGridRowSpacing,
            E3_GridTakingMiddleSize,
            E3_GridTakingUpDownSize,
            E3_IAmTaking,
            E3_IAmTakingFontSize,
            E3_UpImageName,
            E3_DownImageName,
            E4_Title,
            E4_TopGridRowSpacing,
            E4_GridRow0Size,
            E4_GridRow1Size,
            E4_GridRow2Size,
            E4_DateNEventStackLayoutRowSpacing,
            E4_DatePrefixLabelFontSize,
            E4_DateLabelFontSize,
            E4_EventLabelFontSize,
            E4_EventLabelSufixFontSize,
            E4_DateStringFormat,
            E4_RecDoseFontSize,
            E4_RecDoseUnitsFontSize,
            E4_RecDrugNameFontSize,
            E4_SpacingBetweenRecDoseAndDrugName,
            E4_LowGlucoseText,
            E4_LowGlucoseFontSize,
            E4_GlucoseLabel,
            E4_GlucoseLabelFontSize,
            E4_GlucoseFontSize,
            E4_GlucoseUnitsFontSize,
            E4_BottomBorderLabelFontSize,
            E5_LowGlucoseTitle,
            E5_LowGlucoseMessage,
            E5_LowGlucoseFontSize,
            E5_MessageSpacing,
            E6_MessageFontSize,
            E6_Message,
            E7_MessageFontSize,
            E7_Message,
            InsInstr_TitleText,
            InsInstr_FrameColor,
            InsInstr_FrameCornerRadius,
            InsInstr_OutsideSpacing,
            InsInstr_OutsidePadding,
            InsInstr_StackLayoutSpacing,
            InsInstr_FramePadding,
            InsInstr_LabelAboveFramePadding,
            InsInstr_RegNameFontSize,
            InsInstr_RegNamePadding,
            InsInstr_DrugNameFontSize,
            InsInstr_DrugNameFontColor,
            InsInstr_DrugNameSectionLabelsFontSize,
            InsInstr_DrugNameSectionValuesFontSize,
            InsInstr_DrugNameSectionLabelsFontColor,
            InsInstr_DrugNameSectionValuesFontColor,
            InsInstr_LastUpdateText,
            InsInstr_LastUpdateFontSize,
            InsInstr_LastUpdateLabelsFontSize,
            InsInstr_SpaceNunitsText,
            InsInstr_LastUpdateStringFormat,
            NewIDF_TitleText,
            NewIDF_OutsideSpacing,
            NewIDF_OutsidePadding,
            NewIDF_TopMessage,
            NewIDF_EnterCodeInstructions,
            NewIDF_WarningInstructions,
            NewIDF_TopMessageFontSize,
            NewIDF_EnterCodeInstructionsFontSize,
            NewIDF_ConfirmationCodeEntryFontSize,
            NewIDF_WarningInstructionsFontSize,
            NewIDF_AcceptText,
            NewIDF_RejectText,
            NewIDF_ViewAndActMessage,
            NewIDF_ViewAndActMessageFontSize,
            Logbook_TitleText,
            Logbook_PaddingOnRow,
            Logbook_NumToStartWith,
            Logbook_NumToAddEachTime,
            Logbook_CarbsFormat,
            Logbook_InsulinFormat,
            Logbook_Row1Start,
            Logbook_Row1End,
            Logbook_Row2Start,
            Logbook_Row2End,
            Logbook_Row3Start,
            Logbook_Row3End,
            Logbook_Row4Start,
            Logbook_Row4End,
            Logbook_Row1StartFontSize,
            Logbook_Row1EndFontSize,
            Logbook_Row2StartFontSize,
            Logbook_Row2EndFontSize,
            Logbook_Row3StartFontSize,
            Logbook_Row3EndFontSize,
            Logbook_Row4StartFontSize,
            Logbook_Row4EndFontSize,
            Logbook_NextNOfTotal,
            Logbook_LastN,
            Profile_TitleText,
            Profile_RefToMeAsTitleText,
            Profile_RowHeight,
            Profile_PaddingOnRow,
            Profile_ReferToMeAsText,
            Profile_ChangeReferToMeAsPromptText,
            Profile_ChangeReferToMeAsSaveText,
            Profile_IDText,
            Profile_ReleaseLicenseKeyText,
            Profile_RowContentFontSize,
            Profile_UnregisterInfoText,
            Profile_CantUnregisterText,
            Unregister_TitleText,
            Unregister_ImageName,
            Unregister_SomethingWentWrongText,
            Unregister_ErrorInvalidEntriesText,
            Unregister_ErrorReleasingLicenseKeyText,
            Unregister_WorkedText,
            SecSet_TitleText,
            SecSet_SaveText,
            SecSet_UsePINText,
            SecSet_EntryWidthRequest,
            SecSet_FrameColor,
            SecSet_FrameCornerRadius,
            SecSet_OutsideSpacing,
            SecSet_OutsidePadding,
            SecSet_FramePadding,
            SecSet_Enter4DigPinText,
            SecSet_PINResetText,
            SecSet_Question1Text,
            SecSet_Question2Text,
            SecSet_Question3Text,
            SecSet_LabelsFontSize,
            SecSet_ValuesFontSize,
            SecSet_LabelsFontColor,
            SecSet_ValuesFontColor,
            SecSet_LabelsGreyedOutFontColor,
            Treat_TitleText,
            Treat_StackLayoutSpacing,
            Treat_StackLayoutPadding,
            Treat_PlanFontSize,
            Treat_Reg1Text,
            Treat_Reg2Text,
            Treat_Reg3Text,
            Treat_Reg4Text,
            Treat_GenericText,
            About_TitleText,
            About_AttemptsLabel,
            About_QueuedLabel,
            /// <summary>
            /// Its value passes through the About_Copyright setter when loaded.
            /// </summary>
            About_Copyright,
            About_VersionInfoText,
            About_LastSyncLabel,
            About_NeverText,
            About_TodayText,
            About_YesterdayText,
            About_VersionText,
            About_UDIText,
            About_ConfigText,
            About_ConfigPickerInstructionText,
            About_ConfigPickerClicksToShow,
            About_ConfigPickerClicksTimeMs,
            About_ConfigChangedTitleText,
            About_ConfigChangedMessageText,
            About_CloseMeText,
            About_LastSyncWhenTemplate,
            About_LastSyncTimeTemplate,
            About_LastSyncTemplate,
            About_RowHeight,
            About_RowHeightOfSL,
            About_RowHeightOfSLWithClosMe,
            About_PaddingOnRow,
            About_RowContentFontSize,
            Install_TitleText,
            Install_ImageName,
            Install_SelectConfigText,
            Install_LicenseKeyWidthRequest,
            Install_ConfCodeWidthRequest,
            Install_LabelsFontSize,
            Install_ErrorFontSize,
            Install_RegisterButtonText,
            Install_TryAgainButtonText,
            Install_CantReachGlobalRegistryText,
            Install_GlobalRegistrySaid0Configs,
            PinEntry_TitleText,
            PinEntry_PagePadding,
            PinEntry_EnterPinText,
            PinEntry_EnterPinFontSize,
            PinEntry_ForgotPinButtonText,
            PinEntry_ForgotPinFontSize,
            PinEntry_ForgotPinNotAvailableTitleText,
            PinEntry_ForgotPinNotAvailableMessageText,
            PinEntry_InvalidPinText,
            PinEntry_InvalidPinColor,
            PinEntry_InvalidPinFontSize,
            PinEntry_VersionFontSize,
            PinReset_TitleText,
            PinReset_QuestionTextFontSize,
            PinReset_PagePadding,
            PinReset_InvalidAnswerText,
            PinReset_InvalidAnswerFontSize,
            PinReset_InvalidAnswerTextColor,
            PinReset_LoginButtonText,
            /// <summary>
            /// The four members written by the upgrade method; as the final members they hold the
            /// highest IDs.
            /// </summary>
            SendPHEsIDFsAndDB_AfterXSeconds,
            SendPHEsIDFsAndDB_EveryXSeconds,
            SendPHEsIDFsAndDB_TryForXSeconds,
            SendPHEsIDFsAndDB_XRedundantTries
        }

        /// <summary>
        /// Inserts one row each for the four SendPHEsIDFsAndDB values into constant set 699: three
        /// double rows and one int row. It writes only to the database; the static properties
        /// change on the next LoadConstantSet that reaches set 699, directly or as a parent. A
        /// failed insert is logged as critical and the remaining inserts still run; nothing is
        /// returned to the caller.
        /// </summary>
        public static void UpdateConstantsFromVersion1_2_to_1_3(dNav.Database.dNavDatabase db)
        {
            // Method name passed to each log call.
            string logthis = "UpdateConstantsFromVersion1_2_to_1_3";
            int num;
            dNav.Database.ConstantDoubleValue dubVal = new dNav.Database.ConstantDoubleValue();
            // Every row written here targets the same set, 699.
            dubVal.ConstantSetID = 699;
            // The enum member's integer is the stored key, the same value LoadConstantSet switches
            // on.
            dubVal.NameCfgConst = (int)CfgConst.SendPHEsIDFsAndDB_AfterXSeconds;
            dubVal.DoubleValue = 2.5;
            // The Add methods return a row count; exactly 1 means the row was written.
            num = db.AddConstantDoubleValue(dubVal);
            // Any other count, including 0, is logged with the count and the intended value, and
            // the method moves on.
            if (1 != num)
            {
                db.LogCritical(CLASS, logthis, String.Format("Error in V1.2->V1.3 update, n={0} when loading SendPHEsIDFsAndDB_AfterXSeconds=2.5", num));
            }
            // A new object for each row so no field carries over from the previous insert.
            dubVal = new dNav.Database.ConstantDoubleValue();
            dubVal.ConstantSetID = 699;
            dubVal.NameCfgConst = (int)CfgConst.SendPHEsIDFsAndDB_EveryXSeconds;
            dubVal.DoubleValue = 5.0;
            num = db.AddConstantDoubleValue(dubVal);
            if (1 != num)
            {
                db.LogCritical(CLASS, logthis, String.Format("Error in V1.2->V1.3 update, n={0} when loading SendPHEsIDFsAndDB_EveryXSeconds=5.0", num));
            }
            dubVal = new dNav.Database.ConstantDoubleValue();
            dubVal.ConstantSetID = 699;
            dubVal.NameCfgConst = (int)CfgConst.SendPHEsIDFsAndDB_TryForXSeconds;
            dubVal.DoubleValue = 60.0;
            num = db.AddConstantDoubleValue(dubVal);
            if (1 != num)
            {
                db.LogCritical(CLASS, logthis, String.Format("Error in V1.2->V1.3 update, n={0} when loading SendPHEsIDFsAndDB_TryForXSeconds=60.0", num));
            }
            // The tries count is an int property, so it goes into the int table and is read back
            // by the int switch.
            dNav.Database.ConstantIntValue intVal = new dNav.Database.ConstantIntValue();
            intVal.ConstantSetID = 699;
            intVal.NameCfgConst = (int)CfgConst.SendPHEsIDFsAndDB_XRedundantTries;
            intVal.IntValue = 3;
            num = db.AddConstantIntValue(intVal);
            if (1 != num)
            {
                db.LogCritical(CLASS, logthis, String.Format("Error in V1.2->V1.3 update, n={0} when loading SendPHEsIDFsAndDB_XRedundantTries=3", num));
            }
        }
        /// <summary>
        /// Reads all stored sets in display order and does two things per set: selectable sets
        /// become picker entries, and a set flagged current is applied. If more than one set is
        /// flagged current, each is applied in turn and the later one's values and identity win; if
        /// none is, properties and identity keep their prior values. Values are layered over what
        /// is already set, not reset first.
        /// </summary>
        public static void LoadConstants()
        {
            // Shared database instance, the same one the other methods here obtain.
            dNav.Database.dNavDatabase db = dNav.Database.dNavDatabase.GetDatabaseInstance();

            // Built locally and published in one assignment at the end of the method.
            IList<ConfigPickerDTO> dtos = new List<ConfigPickerDTO>();

            // Sets come back ordered by display order, which becomes the order of the picker
            // entries.
            System.Collections.Generic.IList<dNav.Database.ConstantSet> allConstantSets = db.GetAllConstantSetsByDisplayOrder();
            // Each set is visited once; the selectable and current checks below are independent,
            // so one set can be both.
            foreach (dNav.Database.ConstantSet cs in allConstantSets)
            {
                // Picker entries copy DisplayName into both Name and DisplayText.
                if (cs.IsSelectableByUser)
                {
                    // DTOs for showing pickers later
                    dtos.Add(new ConfigPickerDTO() { ConstantSetID = cs.ConstantSetID, Name = cs.DisplayName, DisplayText = cs.DisplayName, UDISuffix = cs.UDISuffix });
                }

                // Identity is assigned before loading, so name, ID and suffix already describe
                // this set while its values are applied.
                if (cs.IsCurrentActiveSet)
                {
                    ConfigConstantsName = cs.DisplayName;
                    ConfigConstantsSetID = cs.ConstantSetID;
                    ConfigConstantsUDISuffix = cs.UDISuffix;
                    // Applies the set's parent chain first, then the set itself.
                    LoadConstantSet(db, cs.ConstantSetID);
                }
            }
            // Replaces the previous picker list as a whole.
            About_GetConfigs = dtos;
        }
        /// <summary>
        /// Replaces all stored constant sets with the given list. Returns false at once on null or
        /// empty input, before touching the database. Otherwise it builds a name-to-ID map from
        /// CfgConst, wipes the set tables, and for each set adds the set row followed by its
        /// string, int, double and bool rows. A failed insert or an unexpected exception sets the
        /// result to false, but processing continues with the next value type and the next set;
        /// names not in CfgConst are logged and skipped without affecting the result.
        /// </summary>
        public static bool LoadConfigConstantSetsIntoDBAtLicenseKeyRegistration(List<dNav.Common.Models.ConstantSetDTO> ConstantSetDTOs)
        {
            string logthis = "LoadConfigConstantSetsIntoDBAtLicenseKeyRegistration";

            // Both checks come before WipeConstantSetTables, so null or empty input leaves the
            // existing sets intact.
            if (ConstantSetDTOs == null) { return false; }
            if (ConstantSetDTOs.Count == 0) { return false; }

            bool success = true;
            dNav.Database.dNavDatabase db = dNav.Database.dNavDatabase.GetDatabaseInstance();

            // Enum.GetValues and Enum.GetName give each member's name and integer, so the map
            // translates server keys by exact, case-sensitive name. Example: the key
            // "DP_DefaultFontSize" maps to that member's position in the enum.
            var values = Enum.GetValues(typeof(CfgConst));
            // Capacity set to the member count so the dictionary does not grow while filling.
            Dictionary<string, int> dictStrToInt = new Dictionary<string, int>(values.Length);
            try
            {
                
                foreach (var v in values)
                {
                    dictStrToInt.Add(Enum.GetName(typeof(CfgConst), v), (int)v);
                }
            }
            catch (Exception e)
            {
                // If filling the map fails, the error is logged and loading continues with the
                // entries added so far; keys missing from the map are then handled as unknown
                // names.
                db.LogError(CLASS, logthis, String.Format("Exception creationg dict e={0}", e));
            }

            // From here the previous sets and values are gone; if later inserts fail, the tables
            // hold only what was added before the failure.
            db.WipeConstantSetTables();
            // Sets are added in the order given; nothing here sorts parents before children.
            foreach (var csdto in ConstantSetDTOs)
            {
                // add the set
                dNav.Database.ConstantSet cs = new dNav.Database.ConstantSet();
                // Fields are copied one-to-one, including ParentSetID, which LoadConstantSet
                // follows, and IsCurrentActiveSet, which LoadConstants uses to choose the set to
                // apply.
                cs.ConstantSetID = csdto.ConstantSetID;
                cs.ParentSetID = csdto.ParentSetID;
                cs.Name = csdto.Name;
                cs.DisplayName = csdto.DisplayName;
                cs.UDISuffix = csdto.UDISuffix;
                cs.DisplayOrder = csdto.DisplayOrder;
                cs.IsSelectableByUser = csdto.IsSelectableByUser;
                cs.IsCurrentActiveSet = csdto.IsCurrentActiveSet;
                // The set row goes in before its values; if it fails, none of this set's values
                // are written and the loop moves to the next set.
                int n = db.AddConstantSet(cs);
                if (1 != n)
                {
                    success = false;
                    db.LogError(CLASS, logthis, String.Format("Error doing db.AddConstantSet for set ID/Name={0}/{1}!", csdto.ConstantSetID, csdto.Name));
                }
                else
                {

                    // add the string constant vals
                    string foo = "";
                    // foo holds the key being processed so the outer catch can name it in the log;
                    // it is reused across the four value types.
                    try
                    {
                        // Each item is a name/value pair from the set's string dictionary.
                        foreach (var item in csdto.StringVals)
                        {
                            try
                            {
                                foo = item.Key;
                                // Throws KeyNotFoundException for a name not present in CfgConst,
                                // caught below as a skip.
                                int sName = dictStrToInt[foo];
                                dNav.Database.ConstantStringValue sval = new dNav.Database.ConstantStringValue();
                                sval.ConstantSetID = csdto.ConstantSetID;
                                sval.NameCfgConst = sName;
                                // Turns each two-character backslash-n sequence into a real
                                // newline. Example: text holding "Line A", a backslash, "n", then
                                // "Line B" is stored as two lines. Only string rows get this
                                // conversion.
                                sval.StringValue = item.Value.Replace("\\n", "\n");
                                // Only the listed page and outside paddings are normalized here;
                                // other Thickness values, such as frame and row paddings, are
                                // stored exactly as sent.
                                switch (sName)
                                {
                                    case (int)CfgConst.DP_PagePadding:
                                    case (int)CfgConst.Home_PagePadding:
                                    case (int)CfgConst.Menu_PagesWith0PagePadding:
                                    case (int)CfgConst.E1to4_PagePadding:
                                    case (int)CfgConst.NewIDF_OutsidePadding:
                                    case (int)CfgConst.PinEntry_PagePadding:
                                    case (int)CfgConst.PinReset_PagePadding:
                                    case (int)CfgConst.SecSet_OutsidePadding:
                                    case (int)CfgConst.Treat_StackLayoutPadding:
                                    case (int)CfgConst.InsInstr_OutsidePadding:
                                        // The parse accepts one, two or four numbers. Example:
                                        // "10,20" gives left 10, top 20, right 10, bottom 20.
                                        Thickness thickness = CalcThicknessFromStringConstant(sval);
                                        // Adjusted once here at registration; LoadConstantSet only
                                        // parses these values and does not adjust them again.
                                        thickness = Constants.AdjustForSafeArea(thickness);
                                        // Written back as four comma-separated numbers, so on load
                                        // these names go through the four-value branch of
                                        // CalcThicknessFromStringConstant. Example: an adjusted
                                        // (10,20,10,20) is stored as "10,20,10,20".
                                        sval.StringValue = String.Format("{0},{1},{2},{3}", thickness.Left, thickness.Top, thickness.Right, thickness.Bottom);
                                        break;
                                    default:
                                        break;
                                }

                                // Any count other than 1 marks failure; unlike a failed set
                                // insert, nothing is logged for it.
                                n = db.AddConstantStringValue(sval);
                                if (1 != n)
                                {
                                    success = false;
                                }
                            }
                            catch (KeyNotFoundException e)
                            {
                                // A name missing from CfgConst is logged at info level and
                                // skipped; the result is not changed and the loop goes on to the
                                // next pair.
                                db.LogInfo(CLASS, logthis, String.Format("Error loading *string* CfgConst value named '{0}' b/c it is not a valid name of enum CfgConst as of my version of the app, ex={1}", foo, e));
                            }
                            catch (Exception e)
                            {
                                // Any other exception leaves the inner loop and reaches the outer
                                // catch, which ends processing of this set's remaining string
                                // values.
                                throw e;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Marks failure; the int, double and bool rows of the same set are still
                        // attempted.
                        success = false;
                        db.LogError(CLASS, logthis, String.Format("Exception loading *string* CfgConst value named '{0}' b/c it is not a valid name of enum CfgConst, e={1}!!", foo, e));
                    }

                    // add the int constant vals
                    try
                    {
                        // Int values are stored unchanged, with no newline or padding conversion.
                        foreach (var item in csdto.IntVals)
                        {
                            try
                            {
                                foo = item.Key;
                                int sVal = dictStrToInt[foo];
                                dNav.Database.ConstantIntValue v = new dNav.Database.ConstantIntValue();
                                v.ConstantSetID = csdto.ConstantSetID;
                                v.NameCfgConst = sVal;
                                v.IntValue = item.Value;
                                // A count of 1 means written; anything else marks failure without
                                // a log entry.
                                int ret = db.AddConstantIntValue(v);
                                if (1 != ret)
                                {
                                    success = false;
                                }
                            }
                            catch (KeyNotFoundException e)
                            {
                                // Same skip rule as for string names: logged at info, result
                                // unchanged.
                                db.LogInfo(CLASS, logthis, String.Format("Error loading *int* CfgConst value named '{0}' b/c it is not a valid name of enum CfgConst as of my version of the app, ex={1}", foo, e));
                            }
                            catch (Exception e)
                            {
                                // Reaches the outer catch and stops the remaining int values for
                                // this set.
                                throw e;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Marks failure; the double and bool rows are still attempted.
                        success = false;
                        db.LogError(CLASS, logthis, String.Format("Exception loading *int* CfgConst value named '{0}' b/c it is not a valid name of enum CfgConst, e={1}!!", foo, e));
                    }

                    // add the double/float constant vals
                    try
                    {
                        // Double values are stored unchanged.
                        foreach (var item in csdto.DoubleVals)
                        {
                            try
                            {
                                foo = item.Key;
                                int sName = dictStrToInt[foo];
                                dNav.Database.ConstantDoubleValue v = new dNav.Database.ConstantDoubleValue();
                                v.ConstantSetID = csdto.ConstantSetID;
                                v.NameCfgConst = sName;
                                v.DoubleValue = item.Value;
                                int ret = db.AddConstantDoubleValue(v);
                                if (1 != ret)
                                {
                                    success = false;
                                }
                            }
                            catch (KeyNotFoundException e)
                            {
                                // Same skip rule as for the other value types.
                                db.LogInfo(CLASS, logthis, String.Format("Error loading *double/float* CfgConst value named '{0}' b/c it is not a valid name of enum CfgConst as of my version of the app, ex={1}", foo, e));
                            }
                            catch (Exception e)
                            {
                                // Reaches the outer catch and stops the remaining double values
                                // for this set.
                                throw e;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        success = false;
                        db.LogError(CLASS, logthis, String.Format("Exception loading *double/float* CfgConst value named '{0}' b/c it is not a valid name of enum CfgCons, e={1}!!", foo, e));
                    }

                    // add the bool constant vals
                    try
                    {
                        // Bool values are stored unchanged.
                        foreach (var item in csdto.BoolVals)
                        {
                            try
                            {
                                foo = item.Key;
                                int sVal = dictStrToInt[foo];
                                dNav.Database.ConstantBoolValue v = new dNav.Database.ConstantBoolValue();
                                v.ConstantSetID = csdto.ConstantSetID;
                                v.NameCfgConst = sVal;
                                v.BoolValue = item.Value;
                                int ret = db.AddConstantBoolValue(v);
                                if (1 != ret)
                                {
                                    success = false;
                                }
                            }
                            catch (KeyNotFoundException e)
                            {
                                // Same skip rule as for the other value types.
                                db.LogInfo(CLASS, logthis, String.Format("Error loading *bool* CfgConst value named '{0}' b/c it is not a valid name of enum CfgConst as of my version of the app, ex={1}", foo, e));
                            }
                            catch (Exception e)
                            {
                                // Reaches the outer catch and stops the remaining bool values for
                                // this set.
                                throw e;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        success = false;
                        db.LogError(CLASS, logthis, String.Format("Exception loading *bool* CfgConst value named '{0}' b/c it is not a valid name of enum CfgCons, e={1}!!", foo, e));
                    }
                }

            }
            // True only when every set and value insert returned 1 and no unexpected exception
            // occurred while storing values; skipped unknown names do not count against it.
            return success;
        }
        /// <summary>
        /// Turns a string row into a Color. Text starting with "Color." is matched by exact,
        /// case-sensitive name against a fixed list; anything else goes to Color.FromHex. An
        /// unlisted name throws ArgumentException, and since LoadConstantSet does not catch it, the
        /// exception leaves LoadConstantSet and the remaining rows of that set are not applied.
        /// </summary>
        private static Color CalcColorFromStringConstant(dNav.Database.ConstantStringValue sval)
        {
            string logthis = "CalcColorFromStringConstant";
            // StartsWith with a string argument is case-sensitive, so "color.Black" is not taken
            // as a name and goes to Color.FromHex instead.
            if (sval.StringValue.StartsWith("Color."))
            {
                // "Color." is six characters, so Substring(6) leaves the name. Example:
                // "Color.Wheat" gives "Wheat".
                string s2 = sval.StringValue.Substring(6);
                if (s2.Equals("Default"))
                {
                    // Color.Default is the library's unset color rather than a specific RGB value.
                    return Color.Default;
                }
                if (s2.Equals("Black"))
                {
                    return Color.Black;
                }
                if (s2.Equals("White"))
                {
                    return Color.White;
                }
                if (s2.Equals("DarkGray"))
                {
                    return Color.DarkGray;
                }
                if (s2.Equals("White"))
                {
                    return Color.White;
                }
                if (s2.Equals("AntiqueWhite"))
                {
                    return Color.AntiqueWhite;
                }
                if (s2.Equals("Aqua"))
                {
                    return Color.Aqua;
                }
                if (s2.Equals("Yellow"))
                {
                    return Color.Yellow;
                }
                if (s2.Equals("Wheat"))
                {
                    return Color.Wheat;
                }
                if (s2.Equals("Green"))
                {
                    return Color.Green;
                }
                if (s2.Equals("Purple"))
                {
                    return Color.Purple;
                }

                // The message carries the full stored text and points to a hex value as the
                // supported alternative.
                throw new ArgumentException(CLASS + ":" + logthis + " Named color of '" + sval.StringValue + "' is not supported - use Hex value");

            }
            // Hex text, such as "ebeef3" used by the background initializer, is handed to
            // Color.FromHex.
            return Color.FromHex(sval.StringValue);
        }
        private static Thickness CalcThicknessFromStringConstant(dNav.Database.ConstantStringValue sval)
        {
            // Example: "5,10,5,0" splits into four parts.
            string[] padding = sval.StringValue.Split(',');
            // Count() here is the LINQ extension on the array and equals its length.
            if (4 == padding.Count())
            {
                double left = Convert.ToDouble(padding[0]);
                double top = Convert.ToDouble(padding[1]);
                double right = Convert.ToDouble(padding[2]);
                double bottom = Convert.ToDouble(padding[3]);
                Thickness t = new Thickness(left, top, right, bottom);
                return t;
            }
            else
            if (2 == padding.Count())
            {
                // Example: "12,6" gives Thickness(12,6,12,6).
                double hoz = Convert.ToDouble(padding[0]);
                double vert = Convert.ToDouble(padding[1]);
                Thickness t = new Thickness(hoz, vert, hoz, vert);
                return t;
            }
            else if (1 == padding.Count())
            {
                double all = Convert.ToDouble(padding[0]);
                Thickness t = new Thickness(all, all, all, all);
                return t;
            }
            else
            {
                // Example: "1,2,3" has three parts and lands here, giving zero padding.
                Thickness t = new Thickness(0, 0, 0, 0);
                return t;
            }
        }

        /// <summary>
        /// Applies a set chosen by the user and records it as current. A null argument is ignored.
        /// The new set's chain is layered over the current values without a reset, so any property
        /// the new chain does not define keeps its value from the set applied before.
        /// </summary>
        public static void ChangeUserSelectableConfig(ConfigPickerDTO newConfig)
        {
            if (newConfig == null) { return; }

            // Same shared database instance used by the other methods.
            dNav.Database.dNavDatabase db = dNav.Database.dNavDatabase.GetDatabaseInstance();

            // Identity is updated before loading; if LoadConstantSet throws, these already name
            // the new set while SetCurrentConstantSet is not reached.
            ConfigConstantsName = newConfig.Name;
            ConfigConstantsSetID = newConfig.ConstantSetID;
            ConfigConstantsUDISuffix = newConfig.UDISuffix;
            // Values are applied before the choice is stored.
            LoadConstantSet(db, newConfig.ConstantSetID);
            // Stores the chosen set ID in the database after the values have been applied.
            db.SetCurrentConstantSet(newConfig.ConstantSetID);
        }
        /// <summary>
        /// Applies one stored set and, before it, all of its ancestors. Recursing into the parent
        /// before reading this set's rows means assignments run from the root down, so a value
        /// defined by both a parent and a child ends as the child's. Example: set 5 with parent 2,
        /// and set 2 with ParentSetID 0: set 2's rows are applied, then set 5's, and a
        /// DP_DefaultFontSize of 20 in set 2 and 24 in set 5 leaves 24. indent grows by one per
        /// level.
        /// </summary>
        private static void LoadConstantSet(dNav.Database.dNavDatabase db, int constantSetID, int indent = 0)
        {
            dNav.Database.ConstantSet cs = db.GetConstantSet(constantSetID);
            // A ParentSetID of 0 marks a root set and ends the recursion.
            if (0 != cs.ParentSetID)
            {
                // The parent is fully applied, including its own ancestors, before this set's rows
                // are read.
                LoadConstantSet(db, (int)cs.ParentSetID, indent + 1);
            }

            // String rows cover plain texts plus the colors, paddings and unit that are parsed
            // from text.
            foreach (dNav.Database.ConstantStringValue sval in db.GetConstantStringValueBySetID(cs.ConstantSetID))
            {
                switch (sval.NameCfgConst)
                {
                    case (int)CfgConst.All_VersionInfoText:
                        All_VersionInfoText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_UDIText:
                        All_UDIText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_UpdateDNavTitle:
                        All_UpdateDNavTitle = sval.StringValue;
                        break;
                    case (int)CfgConst.All_MustUpdateDNavApp:
                        All_MustUpdateDNavApp = sval.StringValue;
                        break;
                    case (int)CfgConst.All_RecommendUpdatingDNavApp:
                        All_RecommendUpdatingDNavApp = sval.StringValue;
                        break;
                    case (int)CfgConst.Install_ErrorStarting:
                        Install_ErrorStarting = sval.StringValue;
                        break;
                    case (int)CfgConst.Install_DBNotAvailable:
                        Install_DBNotAvailable = sval.StringValue;
                        break;
                    case (int)CfgConst.Install_DBAppearsConfiguredAlready:
                        Install_DBAppearsConfiguredAlready = sval.StringValue;
                        break;
                    case (int)CfgConst.Install_LicenseIssue:
                        Install_LicenseIssue = sval.StringValue;
                        break;
                    case (int)CfgConst.Install_LicenseDoesntExist:
                        Install_LicenseDoesntExist = sval.StringValue;
                        break;
                    case (int)CfgConst.Install_LicenseIsDisabled:
                        Install_LicenseIsDisabled = sval.StringValue;
                        break;
                    case (int)CfgConst.Install_LicenseOnAnotherDevice:
                        Install_LicenseOnAnotherDevice = sval.StringValue;
                        break;
                    case (int)CfgConst.Install_LicenseOnAnotherDeviceWNext:
                        Install_LicenseOnAnotherDeviceWNext = sval.StringValue;
                        break;
                    case (int)CfgConst.Startup_ErrorStarting:
                        Startup_ErrorStarting = sval.StringValue;
                        break;
                    case (int)CfgConst.Startup_DBNotAvailable:
                        Startup_DBNotAvailable = sval.StringValue;
                        break;
                    case (int)CfgConst.Startup_DBUpdateFailed:
                        Startup_DBUpdateFailed = sval.StringValue;
                        break;
                    // Color values go through CalcColorFromStringConstant, which can throw for an
                    // unsupported name.
                    case (int)CfgConst.All_BackgroundColor:
                        All_BackgroundColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.All_NavBarBackgroundColor:
                        All_NavBarBackgroundColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.All_NavBarTextColor:
                        All_NavBarTextColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.All_ButtonBackgroundColor:
                        All_ButtonBackgroundColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.All_ButtonTextColor:
                        All_ButtonTextColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.All_ButtonBorderColor:
                        All_ButtonBorderColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.All_HelpIconText:
                        All_HelpIconText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_1Unit_Label:
                        All_1Unit_Label = sval.StringValue;
                        break;
                    case (int)CfgConst.All_XUnits_Label:
                        All_XUnits_Label = sval.StringValue;
                        break;
                    // Maps the unit text. Exact matches come first: "mg/dL" or "mass" give MG_DL,
                    // "mmol/L" or "molar" give MMOL_L.
                    case (int)CfgConst.All_BGUnitOfMeasure:
                        switch (sval.StringValue)
                        {
                            case "mg/dL":
                            case "mass":
                                All_BGUnitOfMeasure = BG_CONCENTRATION_UNIT.MG_DL;
                                break;
                            case "mmol/L":
                            case "molar":
                                All_BGUnitOfMeasure = BG_CONCENTRATION_UNIT.MMOL_L;
                                break;
                            default:
                                // Falls back to a case-sensitive prefix test. Example: "mg per dL"
                                // gives MG_DL, "mmol per L" gives MMOL_L, and "MG/DL" matches
                                // neither and gives UNKNOWN.
                                if (sval.StringValue.StartsWith("mg"))
                                {
                                    All_BGUnitOfMeasure = BG_CONCENTRATION_UNIT.MG_DL;
                                    break;
                                }
                                else if (sval.StringValue.StartsWith("mmol"))
                                {
                                    All_BGUnitOfMeasure = BG_CONCENTRATION_UNIT.MMOL_L;
                                }
                                else
                                {
                                    All_BGUnitOfMeasure = BG_CONCENTRATION_UNIT.UNKNOWN;
                                }
                                break;
                        }
                    // Ends the outer All_BGUnitOfMeasure case after the inner switch.
                    break;
                    case (int)CfgConst.All_HelpTitle:
                        All_HelpTitle = sval.StringValue;
                        break;
                    case (int)CfgConst.All_R1NameText:
                        All_R1NameText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_R2NameText:
                        All_R2NameText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_R3NameText:
                        All_R3NameText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_R4NameText:
                        All_R4NameText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_BreakfastText:
                        All_BreakfastText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_LunchText:
                        All_LunchText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_DinnerText:
                        All_DinnerText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_BedtimeText:
                        All_BedtimeText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_NighttimeText:
                        All_NighttimeText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_OtherText:
                        All_OtherText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_BreakfastCarbRatioText:
                        All_BreakfastCarbRatioText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_LunchCarbRatioText:
                        All_LunchCarbRatioText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_DinnerCarbRatioText:
                        All_DinnerCarbRatioText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_CorrectionFactorText:
                        All_CorrectionFactorText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_CFPrefixText:
                        All_CFPrefixText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_CarbRatioPrefixText:
                        All_CarbRatioPrefixText = sval.StringValue;
                        break;
                    case (int)CfgConst.All_NotificationMessageText:
                        All_NotificationMessageText = sval.StringValue;
                        break;
                    case (int)CfgConst.DP_BackText:
                        DP_BackText = sval.StringValue;
                        break;
                    case (int)CfgConst.DP_NextText:
                        DP_NextText = sval.StringValue;
                        break;
                    // Parsed on each load; registration already adjusted this value for the safe
                    // area.
                    case (int)CfgConst.DP_PagePadding:
                        DP_PagePadding = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.E1_HelpMsg:
                        E1_HelpMsg = sval.StringValue;
                        break;
                    case (int)CfgConst.E2_HelpMsg:
                        E2_HelpMsg = sval.StringValue;
                        break;
                    case (int)CfgConst.E25_HelpMsg:
                        E25_HelpMsg = sval.StringValue;
                        break;
                    case (int)CfgConst.E3_HelpMsg:
                        E3_HelpMsg = sval.StringValue;
                        break;
                    case (int)CfgConst.E4_HelpMsg:
                        E4_HelpMsg = sval.StringValue;
                        break;
                    case (int)CfgConst.IDF_R1_HelpMsg:
                        IDF_R1_HelpMsg = sval.StringValue;
                        break;
                    case (int)CfgConst.IDF_R2_HelpMsg:
                        IDF_R2_HelpMsg = sval.StringValue;
                        break;
                    case (int)CfgConst.IDF_R3n4_HelpMsg:
                        IDF_R3n4_HelpMsg = sval.StringValue;
                        break;
                    case (int)CfgConst.ConfirmIDF_HelpMsg:
                        ConfirmIDF_HelpMsg = sval.StringValue;
                        break;
                    case (int)CfgConst.ConfirmIDF_HelpMsgTextAlign:
                        ConfirmIDF_HelpMsgTextAlign = sval.StringValue;
                        break;
                    case (int)CfgConst.Logbook_HelpMsg:
                        Logbook_HelpMsg = sval.StringValue;
                        break;
                    case (int)CfgConst.UserProfile_HelpMsg:
                        UserProfile_HelpMsg = sval.StringValue;
                        break;
                    case (int)CfgConst.Settings_HelpMsg:
                        Settings_HelpMsg = sval.StringValue;
                        break;
                    case (int)CfgConst.About_HelpMsg:
                        About_HelpMsg = sval.StringValue;
                        break;
                    case (int)CfgConst.Home_PagePadding:
                        Home_PagePadding = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.Home_GridColor:
                        Home_GridColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.Home_ColorChange1:
                        Home_ColorChange1 = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.Home_ColorChange2:
                        Home_ColorChange2 = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.Home_ColorChange3:
                        Home_ColorChange3 = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.Home_WelcomeText:
                        Home_WelcomeText = sval.StringValue;
                        break;
                    case (int)CfgConst.Home_EnterGlucoseText:
                        Home_EnterGlucoseText = sval.StringValue;
                        break;
                    case (int)CfgConst.Home_BloodButtonColor:
                        Home_BloodButtonColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.Home_BloodButtonImageName:
                        Home_BloodButtonImageName = sval.StringValue;
                        break;
                    case (int)CfgConst.Home_LastTestText:
                        Home_LastTestText = sval.StringValue;
                        break;
                    case (int)CfgConst.Home_LastTestTimestampTemplateText:
                        Home_LastTestTimestampTemplateText = sval.StringValue;
                        break;
                    case (int)CfgConst.Home_196n7MessageTitleText:
                        Home_196n7MessageTitleText = sval.StringValue;
                        break;
                    case (int)CfgConst.Home_Push197NotLatest_Today:
                        Home_Push197NotLatest_Today = sval.StringValue;
                        break;
                    case (int)CfgConst.Home_Push197NotLatest_Yesterday:
                        Home_Push197NotLatest_Yesterday = sval.StringValue;
                        break;
                    case (int)CfgConst.Home_Push197NotLatest_Earlier:
                        Home_Push197NotLatest_Earlier = sval.StringValue;
                        break;
                    case (int)CfgConst.Home_Push196Over10Min_Today:
                        Home_Push196Over10Min_Today = sval.StringValue;
                        break;
                    case (int)CfgConst.Home_Push196Over10Min_Yesterday:
                        Home_Push196Over10Min_Yesterday = sval.StringValue;
                        break;
                    case (int)CfgConst.Home_Push196Over10Min_Earlier:
                        Home_Push196Over10Min_Earlier = sval.StringValue;
                        break;
                    case (int)CfgConst.Menu_InsulinInstructionsTitle:
                        Menu_InsulinInstructionsTitle = sval.StringValue;
                        break;
                    case (int)CfgConst.Menu_GlucoseHistoryTitle:
                        Menu_GlucoseHistoryTitle = sval.StringValue;
                        break;
                    case (int)CfgConst.Menu_UserProfileTitle:
                        Menu_UserProfileTitle = sval.StringValue;
                        break;
                    case (int)CfgConst.Menu_SecuritySettingsTitle:
                        Menu_SecuritySettingsTitle = sval.StringValue;
                        break;
                    case (int)CfgConst.Menu_TreatmentPlanTitle:
                        Menu_TreatmentPlanTitle = sval.StringValue;
                        break;
                    case (int)CfgConst.Menu_AboutTitle:
                        Menu_AboutTitle = sval.StringValue;
                        break;
                    case (int)CfgConst.Menu_DemoTestTitle:
                        Menu_DemoTestTitle = sval.StringValue;
                        break;
                    case (int)CfgConst.Menu_SetTimeTitle:
                        Menu_SetTimeTitle = sval.StringValue;
                        break;
                    case (int)CfgConst.Menu_PagesWith0PagePadding:
                        Menu_PagesWith0PagePadding = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.E1to4_ProgressBarImages:
                        E1to4_ProgressBarImages = sval.StringValue;
                        break;
                    case (int)CfgConst.E1to4_PagePadding:
                        E1to4_PagePadding = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.E1to4_BackText:
                        E1to4_BackText = sval.StringValue;
                        break;
                    case (int)CfgConst.E1to4_NextText:
                        E1to4_NextText = sval.StringValue;
                        break;
                    case (int)CfgConst.E1to4_DoneText:
                        E1to4_DoneText = sval.StringValue;
                        break;
                    case (int)CfgConst.E1_Title:
                        E1_Title = sval.StringValue;
                        break;
                    case (int)CfgConst.E1_DateEntryFormat:
                        E1_DateEntryFormat = sval.StringValue;
                        break;
                    case (int)CfgConst.E1_ErrMsgDateTimeAheadOfPrevBG:
                        E1_ErrMsgDateTimeAheadOfPrevBG = sval.StringValue;
                        break;
                    case (int)CfgConst.E1_ErrMsgDateTimeCantBeInFuture:
                        E1_ErrMsgDateTimeCantBeInFuture = sval.StringValue;
                        break;
                    case (int)CfgConst.E1_ErrMsgEnterAtLeast:
                        E1_ErrMsgEnterAtLeast = sval.StringValue;
                        break;
                    case (int)CfgConst.E1_ErrMsgEnterAtMost:
                        E1_ErrMsgEnterAtMost = sval.StringValue;
                        break;
                    case (int)CfgConst.E2_Title:
                        E2_Title = sval.StringValue;
                        break;
                    case (int)CfgConst.E2_SelectedEventColor:
                        E2_SelectedEventColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.E2_UpIndicator:
                        E2_UpIndicator = sval.StringValue;
                        break;
                    case (int)CfgConst.E2_DownIndicator:
                        E2_DownIndicator = sval.StringValue;
                        break;
                    case (int)CfgConst.E25_Title:
                        E25_Title = sval.StringValue;
                        break;
                    case (int)CfgConst.E25_CarbsUnitText:
                        E25_CarbsUnitText = sval.StringValue;
                        break;
                    case (int)CfgConst.E25_ErrMsgEnterAtLeast:
                        E25_ErrMsgEnterAtLeast = sval.StringValue;
                        break;
                    case (int)CfgConst.E25_ErrMsgEnterAtMost:
                        E25_ErrMsgEnterAtMost = sval.StringValue;
                        break;
                    case (int)CfgConst.E3_Title:
                        E3_Title = sval.StringValue;
                        break;
                    case (int)CfgConst.E3_IAmTaking:
                        E3_IAmTaking = sval.StringValue;
                        break;
                    case (int)CfgConst.E3_UpImageName:
                        E3_UpImageName = sval.StringValue;
                        break;
                    case (int)CfgConst.E3_DownImageName:
                        E3_DownImageName = sval.StringValue;
                        break;
                    case (int)CfgConst.E4_Title:
                        E4_Title = sval.StringValue;
                        break;
                    case (int)CfgConst.E4_DateStringFormat:
                        E4_DateStringFormat = sval.StringValue;
                        break;
                    case (int)CfgConst.E4_LowGlucoseText:
                        E4_LowGlucoseText = sval.StringValue;
                        break;
                    case (int)CfgConst.E4_GlucoseLabel:
                        E4_GlucoseLabel = sval.StringValue;
                        break;
                    case (int)CfgConst.E5_LowGlucoseTitle:
                        E5_LowGlucoseTitle = sval.StringValue;
                        break;
                    case (int)CfgConst.E5_LowGlucoseMessage:
                        E5_LowGlucoseMessage = sval.StringValue;
                        break;
                    // String row, matching the property's string type.
                    case (int)CfgConst.E5_LowGlucoseFontSize:
                        E5_LowGlucoseFontSize = sval.StringValue;
                        break;
                    case (int)CfgConst.E6_Message:
                        E6_Message = sval.StringValue;
                        break;
                    case (int)CfgConst.E7_Message:
                        E7_Message = sval.StringValue;
                        break;
                    case (int)CfgConst.InsInstr_TitleText:
                        InsInstr_TitleText = sval.StringValue;
                        break;
                    case (int)CfgConst.InsInstr_FrameColor:
                        InsInstr_FrameColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.InsInstr_OutsidePadding:
                        InsInstr_OutsidePadding = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.InsInstr_FramePadding:
                        InsInstr_FramePadding = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.InsInstr_RegNamePadding:
                        InsInstr_RegNamePadding = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.InsInstr_DrugNameFontColor:
                        InsInstr_DrugNameFontColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.InsInstr_DrugNameSectionLabelsFontColor:
                        InsInstr_DrugNameSectionLabelsFontColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.InsInstr_DrugNameSectionValuesFontColor:
                        InsInstr_DrugNameSectionValuesFontColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.InsInstr_LastUpdateText:
                        InsInstr_LastUpdateText = sval.StringValue;
                        break;
                    case (int)CfgConst.InsInstr_SpaceNunitsText:
                        InsInstr_SpaceNunitsText = sval.StringValue;
                        break;
                    case (int)CfgConst.InsInstr_LastUpdateStringFormat:
                        InsInstr_LastUpdateStringFormat = sval.StringValue;
                        break;
                    case (int)CfgConst.NewIDF_TitleText:
                        NewIDF_TitleText = sval.StringValue;
                        break;
                    case (int)CfgConst.NewIDF_OutsidePadding:
                        NewIDF_OutsidePadding = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.NewIDF_TopMessage:
                        NewIDF_TopMessage = sval.StringValue;
                        break;
                    case (int)CfgConst.NewIDF_EnterCodeInstructions:
                        NewIDF_EnterCodeInstructions = sval.StringValue;
                        break;
                    case (int)CfgConst.NewIDF_WarningInstructions:
                        NewIDF_WarningInstructions = sval.StringValue;
                        break;
                    case (int)CfgConst.NewIDF_AcceptText:
                        NewIDF_AcceptText = sval.StringValue;
                        break;
                    case (int)CfgConst.NewIDF_RejectText:
                        NewIDF_RejectText = sval.StringValue;
                        break;
                    case (int)CfgConst.NewIDF_ViewAndActMessage:
                        NewIDF_ViewAndActMessage = sval.StringValue;
                        break;
                    case (int)CfgConst.Logbook_TitleText:
                        Logbook_TitleText = sval.StringValue;
                        break;
                    case (int)CfgConst.Logbook_PaddingOnRow:
                        Logbook_PaddingOnRow = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.Logbook_CarbsFormat:
                        Logbook_CarbsFormat = sval.StringValue;
                        break;
                    case (int)CfgConst.Logbook_InsulinFormat:
                        Logbook_InsulinFormat = sval.StringValue;
                        break;
                    case (int)CfgConst.Logbook_Row1Start:
                        Logbook_Row1Start = sval.StringValue;
                        break;
                    case (int)CfgConst.Logbook_Row1End:
                        Logbook_Row1End = sval.StringValue;
                        break;
                    case (int)CfgConst.Logbook_Row2Start:
                        Logbook_Row2Start = sval.StringValue;
                        break;
                    case (int)CfgConst.Logbook_Row2End:
                        Logbook_Row2End = sval.StringValue;
                        break;
                    case (int)CfgConst.Logbook_Row3Start:
                        Logbook_Row3Start = sval.StringValue;
                        break;
                    case (int)CfgConst.Logbook_Row3End:
                        Logbook_Row3End = sval.StringValue;
                        break;
                    case (int)CfgConst.Logbook_Row4Start:
                        Logbook_Row4Start = sval.StringValue;
                        break;
                    case (int)CfgConst.Logbook_Row4End:
                        Logbook_Row4End = sval.StringValue;
                        break;
                    case (int)CfgConst.Logbook_NextNOfTotal:
                        Logbook_NextNOfTotal = sval.StringValue;
                        break;
                    case (int)CfgConst.Logbook_LastN:
                        Logbook_LastN = sval.StringValue;
                        break;
                    case (int)CfgConst.Profile_TitleText:
                        Profile_TitleText = sval.StringValue;
                        break;
                    case (int)CfgConst.Profile_RefToMeAsTitleText:
                        Profile_RefToMeAsTitleText = sval.StringValue;
                        break;
                    case (int)CfgConst.Profile_PaddingOnRow:
                        Profile_PaddingOnRow = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.Profile_ReferToMeAsText:
                        Profile_ReferToMeAsText = sval.StringValue;
                        break;
                    case (int)CfgConst.Profile_ChangeReferToMeAsPromptText:
                        Profile_ChangeReferToMeAsPromptText = sval.StringValue;
                        break;
                    case (int)CfgConst.Profile_ChangeReferToMeAsSaveText:
                        Profile_ChangeReferToMeAsSaveText = sval.StringValue;
                        break;
                    case (int)CfgConst.Profile_IDText:
                        Profile_IDText = sval.StringValue;
                        break;
                    case (int)CfgConst.Profile_ReleaseLicenseKeyText:
                        Profile_ReleaseLicenseKeyText = sval.StringValue;
                        break;
                    case (int)CfgConst.Profile_UnregisterInfoText:
                        Profile_UnregisterInfoText = sval.StringValue;
                        break;
                    case (int)CfgConst.Profile_CantUnregisterText:
                        Profile_CantUnregisterText = sval.StringValue;
                        break;
                    case (int)CfgConst.Unregister_TitleText:
                        Unregister_TitleText = sval.StringValue;
                        break;
                    case (int)CfgConst.Unregister_ImageName:
                        Unregister_ImageName = sval.StringValue;
                        break;
                    case (int)CfgConst.Unregister_SomethingWentWrongText:
                        Unregister_SomethingWentWrongText = sval.StringValue;
                        break;
                    case (int)CfgConst.Unregister_ErrorInvalidEntriesText:
                        Unregister_ErrorInvalidEntriesText = sval.StringValue;
                        break;
                    case (int)CfgConst.Unregister_ErrorReleasingLicenseKeyText:
                        Unregister_ErrorReleasingLicenseKeyText = sval.StringValue;
                        break;
                    case (int)CfgConst.Unregister_WorkedText:
                        Unregister_WorkedText = sval.StringValue;
                        break;
                    case (int)CfgConst.SecSet_TitleText:
                        SecSet_TitleText = sval.StringValue;
                        break;
                    case (int)CfgConst.SecSet_SaveText:
                        SecSet_SaveText = sval.StringValue;
                        break;
                    case (int)CfgConst.SecSet_UsePINText:
                        SecSet_UsePINText = sval.StringValue;
                        break;
                    case (int)CfgConst.SecSet_FrameColor:
                        SecSet_FrameColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.SecSet_OutsidePadding:
                        SecSet_OutsidePadding = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.SecSet_FramePadding:
                        SecSet_FramePadding = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.SecSet_Enter4DigPinText:
                        SecSet_Enter4DigPinText = sval.StringValue;
                        break;
                    case (int)CfgConst.SecSet_PINResetText:
                        SecSet_PINResetText = sval.StringValue;
                        break;
                    case (int)CfgConst.SecSet_Question1Text:
                        SecSet_Question1Text = sval.StringValue;
                        break;
                    case (int)CfgConst.SecSet_Question2Text:
                        SecSet_Question2Text = sval.StringValue;
                        break;
                    case (int)CfgConst.SecSet_Question3Text:
                        SecSet_Question3Text = sval.StringValue;
                        break;
                    case (int)CfgConst.SecSet_LabelsFontColor:
                        SecSet_LabelsFontColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.SecSet_ValuesFontColor:
                        SecSet_ValuesFontColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.SecSet_LabelsGreyedOutFontColor:
                        SecSet_LabelsGreyedOutFontColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.Treat_TitleText:
                        Treat_TitleText = sval.StringValue;
                        break;
                    case (int)CfgConst.Treat_StackLayoutPadding:
                        Treat_StackLayoutPadding = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.Treat_Reg1Text:
                        Treat_Reg1Text = sval.StringValue;
                        break;
                    case (int)CfgConst.Treat_Reg2Text:
                        Treat_Reg2Text = sval.StringValue;
                        break;
                    case (int)CfgConst.Treat_Reg3Text:
                        Treat_Reg3Text = sval.StringValue;
                        break;
                    case (int)CfgConst.Treat_Reg4Text:
                        Treat_Reg4Text = sval.StringValue;
                        break;
                    case (int)CfgConst.Treat_GenericText:
                        Treat_GenericText = sval.StringValue;
                        break;
                    case (int)CfgConst.About_TitleText:
                        About_TitleText = sval.StringValue;
                        break;
                    case (int)CfgConst.About_AttemptsLabel:
                        About_AttemptsLabel = sval.StringValue;
                        break;
                    case (int)CfgConst.About_QueuedLabel:
                        About_QueuedLabel = sval.StringValue;
                        break;
                    // Goes through the About_Copyright setter, which rewrites the year range.
                    case (int)CfgConst.About_Copyright:
                        About_Copyright = sval.StringValue;
                        break;
                    case (int)CfgConst.About_VersionInfoText:
                        About_VersionInfoText = sval.StringValue;
                        break;
                    case (int)CfgConst.About_LastSyncLabel:
                        About_LastSyncLabel = sval.StringValue;
                        break;
                    case (int)CfgConst.About_NeverText:
                        About_NeverText = sval.StringValue;
                        break;
                    case (int)CfgConst.About_TodayText:
                        About_TodayText = sval.StringValue;
                        break;
                    case (int)CfgConst.About_YesterdayText:
                        About_YesterdayText = sval.StringValue;
                        break;
                    case (int)CfgConst.About_VersionText:
                        About_VersionText = sval.StringValue;
                        break;
                    case (int)CfgConst.About_UDIText:
                        About_UDIText = sval.StringValue;
                        break;
                    case (int)CfgConst.About_ConfigText:
                        About_ConfigText = sval.StringValue;
                        break;
                    case (int)CfgConst.About_ConfigPickerInstructionText:
                        About_ConfigPickerInstructionText = sval.StringValue;
                        break;
                    case (int)CfgConst.About_ConfigChangedTitleText:
                        About_ConfigChangedTitleText = sval.StringValue;
                        break;
                    case (int)CfgConst.About_ConfigChangedMessageText:
                        About_ConfigChangedMessageText = sval.StringValue;
                        break;
                    case (int)CfgConst.About_CloseMeText:
                        About_CloseMeText = sval.StringValue;
                        break;
                    case (int)CfgConst.About_LastSyncWhenTemplate:
                        About_LastSyncWhenTemplate = sval.StringValue;
                        break;
                    case (int)CfgConst.About_LastSyncTimeTemplate:
                        About_LastSyncTimeTemplate = sval.StringValue;
                        break;
                    case (int)CfgConst.About_LastSyncTemplate:
                        About_LastSyncTemplate = sval.StringValue;
                        break;
                    case (int)CfgConst.About_PaddingOnRow:
                        About_PaddingOnRow = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.Install_TitleText:
                        Install_TitleText = sval.StringValue;
                        break;
                    case (int)CfgConst.Install_ImageName:
                        Install_ImageName = sval.StringValue;
                        break;
                    case (int)CfgConst.Install_SelectConfigText:
                        Install_SelectConfigText = sval.StringValue;
                        break;
                    case (int)CfgConst.Install_RegisterButtonText:
                        Install_RegisterButtonText = sval.StringValue;
                        break;
                    case (int)CfgConst.Install_TryAgainButtonText:
                        Install_TryAgainButtonText = sval.StringValue;
                        break;
                    case (int)CfgConst.Install_CantReachGlobalRegistryText:
                        Install_CantReachGlobalRegistryText = sval.StringValue;
                        break;
                    case (int)CfgConst.Install_GlobalRegistrySaid0Configs:
                        Install_GlobalRegistrySaid0Configs = sval.StringValue;
                        break;
                    case (int)CfgConst.PinEntry_TitleText:
                        PinEntry_TitleText = sval.StringValue;
                        break;
                    case (int)CfgConst.PinEntry_PagePadding:
                        PinEntry_PagePadding = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.PinEntry_EnterPinText:
                        PinEntry_EnterPinText = sval.StringValue;
                        break;
                    case (int)CfgConst.PinEntry_ForgotPinButtonText:
                        PinEntry_ForgotPinButtonText = sval.StringValue;
                        break;
                    case (int)CfgConst.PinEntry_ForgotPinNotAvailableTitleText:
                        PinEntry_ForgotPinNotAvailableTitleText = sval.StringValue;
                        break;
                    case (int)CfgConst.PinEntry_ForgotPinNotAvailableMessageText:
                        PinEntry_ForgotPinNotAvailableMessageText = sval.StringValue;
                        break;
                    case (int)CfgConst.PinEntry_InvalidPinText:
                        PinEntry_InvalidPinText = sval.StringValue;
                        break;
                    case (int)CfgConst.PinEntry_InvalidPinColor:
                        PinEntry_InvalidPinColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.PinReset_TitleText:
                        PinReset_TitleText = sval.StringValue;
                        break;
                    case (int)CfgConst.PinReset_PagePadding:
                        PinReset_PagePadding = CalcThicknessFromStringConstant(sval);
                        break;
                    case (int)CfgConst.PinReset_InvalidAnswerText:
                        PinReset_InvalidAnswerText = sval.StringValue;
                        break;
                    case (int)CfgConst.PinReset_InvalidAnswerTextColor:
                        PinReset_InvalidAnswerTextColor = CalcColorFromStringConstant(sval);
                        break;
                    case (int)CfgConst.PinReset_LoginButtonText:
                        PinReset_LoginButtonText = sval.StringValue;
                        break;
                    // Names with no case here, including names whose values arrive in another row
                    // type, are ignored; a name is honored only in the table whose switch lists
                    // it. Example: a DP_DefaultFontSize value sent as a string row is stored but
                    // never applied, because only the double switch handles it.
                    default:
                        break;
                }
            }

            // Int rows: row heights, spacings, widths, counts and the picker click settings.
            foreach (dNav.Database.ConstantIntValue ival in db.GetConstantIntValueBySetID(cs.ConstantSetID))
            {
                switch (ival.NameCfgConst)
                {
                    case (int)CfgConst.Menu_RowHeight:
                        Menu_RowHeight = ival.IntValue;
                        break;
                    case (int)CfgConst.E1_TopGridRowSpacing:
                        E1_TopGridRowSpacing = ival.IntValue;
                        break;
                    case (int)CfgConst.E1_GridCol0Width:
                        E1_GridCol0Width = ival.IntValue;
                        break;
                    case (int)CfgConst.E1_GridCol1Width:
                        E1_GridCol1Width = ival.IntValue;
                        break;
                    case (int)CfgConst.E2_TopGridRowSpacing:
                        E2_TopGridRowSpacing = ival.IntValue;
                        break;
                    case (int)CfgConst.E25_TopGridRowSpacing:
                        E25_TopGridRowSpacing = ival.IntValue;
                        break;
                    case (int)CfgConst.E3_TopGridRowSpacing:
                        E3_TopGridRowSpacing = ival.IntValue;
                        break;
                    case (int)CfgConst.E3_Grid1Row0Height:
                        E3_Grid1Row0Height = ival.IntValue;
                        break;
                    case (int)CfgConst.E3_Grid1Row1Height:
                        E3_Grid1Row1Height = ival.IntValue;
                        break;
                    case (int)CfgConst.E4_TopGridRowSpacing:
                        E4_TopGridRowSpacing = ival.IntValue;
                        break;
                    case (int)CfgConst.InsInstr_LabelAboveFramePadding:
                        InsInstr_LabelAboveFramePadding = ival.IntValue;
                        break;
                    case (int)CfgConst.Logbook_NumToStartWith:
                        Logbook_NumToStartWith = ival.IntValue;
                        break;
                    case (int)CfgConst.Logbook_NumToAddEachTime:
                        Logbook_NumToAddEachTime = ival.IntValue;
                        break;
                    case (int)CfgConst.Profile_RowHeight:
                        Profile_RowHeight = ival.IntValue;
                        break;
                    case (int)CfgConst.About_ConfigPickerClicksToShow:
                        About_ConfigPickerClicksToShow = ival.IntValue;
                        break;
                    case (int)CfgConst.About_ConfigPickerClicksTimeMs:
                        About_ConfigPickerClicksTimeMs = ival.IntValue;
                        break;
                    case (int)CfgConst.About_RowHeight:
                        About_RowHeight = ival.IntValue;
                        break;
                    case (int)CfgConst.About_RowHeightOfSL:
                        About_RowHeightOfSL = ival.IntValue;
                        break;
                    case (int)CfgConst.About_RowHeightOfSLWithClosMe:
                        About_RowHeightOfSLWithClosMe = ival.IntValue;
                        break;

                    // Read from the int table, where the upgrade method writes it.
                    case (int)CfgConst.SendPHEsIDFsAndDB_XRedundantTries:
                        SendPHEsIDFsAndDB_XRedundantTries = ival.IntValue;
                        break;
                    default:
                        break;
                }
            }

            // Double rows: font sizes, spacings, sizes and width requests.
            foreach (dNav.Database.ConstantDoubleValue dval in db.GetConstantDoubleValueBySetID(cs.ConstantSetID))
            {
                switch (dval.NameCfgConst)
                {
                    // Replaces the 200 initializer.
                    case (int)CfgConst.All_VibrateLengthMs:
                        All_VibrateLengthMs = dval.DoubleValue;
                        break;
                    // Replaces the initializer of 22.
                    case (int)CfgConst.DP_DefaultFontSize:
                        DP_DefaultFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.DP_DefaultStackLayoutRowSpacing:
                        DP_DefaultStackLayoutRowSpacing = dval.DoubleValue;
                        break;
                    case (int)CfgConst.All_ButtonsNotInE1to4FontSize:
                        All_ButtonsNotInE1to4FontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Home_WelcomeFontSize:
                        Home_WelcomeFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Home_CallMeFontSize:
                        Home_CallMeFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Home_BloodButtonFontSize:
                        Home_BloodButtonFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Home_LastTestLabelFontSize:
                        Home_LastTestLabelFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Home_LastTestEventLabelFontSize:
                        Home_LastTestEventLabelFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Home_LastTestDayLabelFontSize:
                        Home_LastTestDayLabelFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Home_LastTestTimeLabelFontSize:
                        Home_LastTestTimeLabelFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Menu_FontSize:
                        Menu_FontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E1to4_TitleFontSize:
                        E1to4_TitleFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E1to4_BackNextDoneFontSize:
                        E1to4_BackNextDoneFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E1_BGErrorFontSize:
                        E1_BGErrorFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E1_BGErrorMsgSpacingFontSize:
                        E1_BGErrorMsgSpacingFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E1_BGEntryFontSize:
                        E1_BGEntryFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E1_BGUnitFontSize:
                        E1_BGUnitFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E1_DateTimeEntryFontSize:
                        E1_DateTimeEntryFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E2_EventFontSize:
                        E2_EventFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E2_UpNDownLabelFontSize:
                        E2_UpNDownLabelFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E25_CarbsEntryFontSize:
                        E25_CarbsEntryFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E25_CarbsUnitFontSize:
                        E25_CarbsUnitFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E25_CarbsErrorFontSize:
                        E25_CarbsErrorFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E25_CarbsErrorMsgSpacingFontSize:
                        E25_CarbsErrorMsgSpacingFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E3_RecDoseFontSize:
                        E3_RecDoseFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E3_RecDoseUnitsFontSize:
                        E3_RecDoseUnitsFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E3_RecDrugNameFontSize:
                        E3_RecDrugNameFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E3_SpacingBetweenRecDoseAndDrugName:
                        E3_SpacingBetweenRecDoseAndDrugName = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E3_IAmTakingGridRowSpacing:
                        E3_IAmTakingGridRowSpacing = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E3_GridTakingMiddleSize:
                        E3_GridTakingMiddleSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E3_GridTakingUpDownSize:
                        E3_GridTakingUpDownSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E3_IAmTakingFontSize:
                        E3_IAmTakingFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_GridRow0Size:
                        E4_GridRow0Size = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_GridRow1Size:
                        E4_GridRow1Size = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_GridRow2Size:
                        E4_GridRow2Size = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_DateNEventStackLayoutRowSpacing:
                        E4_DateNEventStackLayoutRowSpacing = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_DatePrefixLabelFontSize:
                        E4_DatePrefixLabelFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_DateLabelFontSize:
                        E4_DateLabelFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_EventLabelFontSize:
                        E4_EventLabelFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_EventLabelSufixFontSize:
                        E4_EventLabelSufixFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_RecDoseFontSize:
                        E4_RecDoseFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_RecDoseUnitsFontSize:
                        E4_RecDoseUnitsFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_RecDrugNameFontSize:
                        E4_RecDrugNameFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_SpacingBetweenRecDoseAndDrugName:
                        E4_SpacingBetweenRecDoseAndDrugName = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_LowGlucoseFontSize:
                        E4_LowGlucoseFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_GlucoseLabelFontSize:
                        E4_GlucoseLabelFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_GlucoseFontSize:
                        E4_GlucoseFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_GlucoseUnitsFontSize:
                        E4_GlucoseUnitsFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E4_BottomBorderLabelFontSize:
                        E4_BottomBorderLabelFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E5_MessageSpacing:
                        E5_MessageSpacing = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E6_MessageFontSize:
                        E6_MessageFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.E7_MessageFontSize:
                        E7_MessageFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.InsInstr_OutsideSpacing:
                        InsInstr_OutsideSpacing = dval.DoubleValue;
                        break;
                    case (int)CfgConst.InsInstr_StackLayoutSpacing:
                        InsInstr_StackLayoutSpacing = dval.DoubleValue;
                        break;
                    case (int)CfgConst.InsInstr_RegNameFontSize:
                        InsInstr_RegNameFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.InsInstr_DrugNameFontSize:
                        InsInstr_DrugNameFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.InsInstr_DrugNameSectionLabelsFontSize:
                        InsInstr_DrugNameSectionLabelsFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.InsInstr_DrugNameSectionValuesFontSize:
                        InsInstr_DrugNameSectionValuesFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.InsInstr_LastUpdateFontSize:
                        InsInstr_LastUpdateFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.InsInstr_LastUpdateLabelsFontSize:
                        InsInstr_LastUpdateLabelsFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.NewIDF_OutsideSpacing:
                        NewIDF_OutsideSpacing = dval.DoubleValue;
                        break;
                    case (int)CfgConst.NewIDF_TopMessageFontSize:
                        NewIDF_TopMessageFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.NewIDF_EnterCodeInstructionsFontSize:
                        NewIDF_EnterCodeInstructionsFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.NewIDF_ConfirmationCodeEntryFontSize:
                        NewIDF_ConfirmationCodeEntryFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.NewIDF_WarningInstructionsFontSize:
                        NewIDF_WarningInstructionsFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.NewIDF_ViewAndActMessageFontSize:
                        NewIDF_ViewAndActMessageFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Logbook_Row1StartFontSize:
                        Logbook_Row1StartFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Logbook_Row1EndFontSize:
                        Logbook_Row1EndFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Logbook_Row2StartFontSize:
                        Logbook_Row2StartFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Logbook_Row2EndFontSize:
                        Logbook_Row2EndFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Logbook_Row3StartFontSize:
                        Logbook_Row3StartFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Logbook_Row3EndFontSize:
                        Logbook_Row3EndFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Logbook_Row4StartFontSize:
                        Logbook_Row4StartFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Logbook_Row4EndFontSize:
                        Logbook_Row4EndFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Profile_RowContentFontSize:
                        Profile_RowContentFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.SecSet_EntryWidthRequest:
                        SecSet_EntryWidthRequest = dval.DoubleValue;
                        break;
                    case (int)CfgConst.SecSet_OutsideSpacing:
                        SecSet_OutsideSpacing = dval.DoubleValue;
                        break;
                    case (int)CfgConst.SecSet_LabelsFontSize:
                        SecSet_LabelsFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.SecSet_ValuesFontSize:
                        SecSet_ValuesFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Treat_StackLayoutSpacing:
                        Treat_StackLayoutSpacing = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Treat_PlanFontSize:
                        Treat_PlanFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.About_RowContentFontSize:
                        About_RowContentFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Install_LicenseKeyWidthRequest:
                        Install_LicenseKeyWidthRequest = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Install_ConfCodeWidthRequest:
                        Install_ConfCodeWidthRequest = dval.DoubleValue;
                        break;
                    // Replaces the platform-chosen 22 or 20 from the initializer.
                    case (int)CfgConst.Install_LabelsFontSize:
                        Install_LabelsFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.Install_ErrorFontSize:
                        Install_ErrorFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.PinEntry_EnterPinFontSize:
                        PinEntry_EnterPinFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.PinEntry_ForgotPinFontSize:
                        PinEntry_ForgotPinFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.PinEntry_InvalidPinFontSize:
                        PinEntry_InvalidPinFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.PinEntry_VersionFontSize:
                        PinEntry_VersionFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.PinReset_QuestionTextFontSize:
                        PinReset_QuestionTextFontSize = dval.DoubleValue;
                        break;
                    case (int)CfgConst.PinReset_InvalidAnswerFontSize:
                        PinReset_InvalidAnswerFontSize = dval.DoubleValue;
                        break;
                    // The three timing doubles, each also inserted by the upgrade method into set
                    // 699.
                    case (int)CfgConst.SendPHEsIDFsAndDB_AfterXSeconds:
                        SendPHEsIDFsAndDB_AfterXSeconds = dval.DoubleValue;
                        break;
                    case (int)CfgConst.SendPHEsIDFsAndDB_EveryXSeconds:
                        SendPHEsIDFsAndDB_EveryXSeconds = dval.DoubleValue;
                        break;
                    case (int)CfgConst.SendPHEsIDFsAndDB_TryForXSeconds:
                        SendPHEsIDFsAndDB_TryForXSeconds = dval.DoubleValue;
                        break;


                    default:
                        break;
                }
            }

            // Bool rows: visibility and behavior flags, all false until a set defines them.
            foreach (dNav.Database.ConstantBoolValue bval in db.GetConstantBoolValueBySetID(cs.ConstantSetID))
            {
                switch (bval.NameCfgConst)
                {
                    case (int)CfgConst.Home_ChangeColors:
                        Home_ChangeColors = bval.BoolValue;
                        break;
                    case (int)CfgConst.Home_CombineDayAndEvent:
                        Home_CombineDayAndEvent = bval.BoolValue;
                        break;
                    case (int)CfgConst.E1to4_ProgressBarIsVisible:
                        E1to4_ProgressBarIsVisible = bval.BoolValue;
                        break;
                    case (int)CfgConst.E1to4_PageTitleIsVisible:
                        E1to4_PageTitleIsVisible = bval.BoolValue;
                        break;
                    case (int)CfgConst.E1_GridRows0n7IsVisible:
                        E1_GridRows0n7IsVisible = bval.BoolValue;
                        break;
                    case (int)CfgConst.E1_BGSpacingMsgIsVisible:
                        E1_BGSpacingMsgIsVisible = bval.BoolValue;
                        break;
                    case (int)CfgConst.E2_ShowUpAndDownIndicators:
                        E2_ShowUpAndDownIndicators = bval.BoolValue;
                        break;
                    case (int)CfgConst.E25_CarbsSpacingMsgIsVisible:
                        E25_CarbsSpacingMsgIsVisible = bval.BoolValue;
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
