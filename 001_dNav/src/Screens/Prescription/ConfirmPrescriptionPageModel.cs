/*
 * Backs a prescription confirmation page through INotifyPropertyChanged, exposing layout values
 * and texts read straight from ConfigConstants alongside a small amount of state that gates what
 * the page shows. Assigning either ConfirmationCode or ValidConfirmationCode runs
 * ValidateConfirmationCode, which compares the two and sets IsConfirmationCodeEntryVisible and
 * IsPrescriptionVisible as opposites. Showing the prescription raises change notices for
 * CurrentPrescription and for the regimen flag matching its Regimen, so bound views re-read that
 * flag. CurrentPrescription has to be assigned before a matching code arrives, because the
 * visibility setter reads its Regimen. The constructor starts with the code entry shown and the
 * prescription hidden.
 */
using System.ComponentModel;
using Lanvilor.dNav.Interfaces.General;
using Xamarin.Forms;

using dNav.Database;

namespace dNav.Screens.Prescription
{
    public class ConfirmPrescriptionPageModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Entry the page may assign so the model can drop its keyboard focus; every use is
        /// null-conditional, so leaving it unset only skips the unfocus.
        /// </summary>
        public Entry ConfirmationCodeEntry;

        /// <summary>
        /// This getter and the other config-backed getters return ConfigConstants values on each
        /// read and raise no change notices, so a bound view keeps whatever it read first.
        /// </summary>
        public Color BackgroundColor
        {
            get { return ConfigConstants.All_BackgroundColor; }
        }

        public string HelpIconText
        {
            get { return ConfigConstants.All_HelpIconText; }
        }

        public string TitleText
        {
            get { return ConfigConstants.NewIDF_TitleText; }
        }

        public double RegNameFontSize
        {
            get { return ConfigConstants.InsInstr_RegNameFontSize; }
        }

        public Thickness RegNamePadding
        {
            get { return ConfigConstants.InsInstr_RegNamePadding; }
        }

        public string TopMessage
        {
            get { return ConfigConstants.NewIDF_TopMessage; }
        }

        public string EnterCodeInstructions
        {
            get { return ConfigConstants.NewIDF_EnterCodeInstructions; }
        }

        public string WarningInstructions
        {
            get { return ConfigConstants.NewIDF_WarningInstructions; }
        }

        public double TopMessageFontSize
        {
            get { return ConfigConstants.NewIDF_TopMessageFontSize; }
        }

        public double EnterCodeInstructionsFontSize
        {
            get { return ConfigConstants.NewIDF_EnterCodeInstructionsFontSize; }
        }

        public double WarningInstructionsFontSize
        {
            get { return ConfigConstants.NewIDF_WarningInstructionsFontSize; }
        }

        public double ConfirmationCodeEntryFontSize
        {
            get { return ConfigConstants.NewIDF_ConfirmationCodeEntryFontSize; }
        }

        public string AcceptText
        {
            get { return ConfigConstants.NewIDF_AcceptText; }
        }

        public string RejectText
        {
            get { return ConfigConstants.NewIDF_RejectText; }
        }

        public string ViewAndActMessage
        {
            get { return ConfigConstants.NewIDF_ViewAndActMessage; }
        }

        public double ViewAndActMessageFontSize
        {
            get { return ConfigConstants.NewIDF_ViewAndActMessageFontSize; }
        }

        public double OutsideSpacing
        {
            get { return ConfigConstants.NewIDF_OutsideSpacing; }
        }

        public Thickness OutsidePadding
        {
            get { return ConfigConstants.NewIDF_OutsidePadding; }
        }

        public double StackLayoutSpacing
        {
            get { return ConfigConstants.InsInstr_StackLayoutSpacing; }
        }

        public Thickness LabelAboveFramePadding
        {
            // Only the top edge carries the configured gap; a new Thickness is built on each read,
            // with left, right and bottom at zero.
            get { return new Thickness(0, ConfigConstants.InsInstr_LabelAboveFramePadding, 0, 0); }
        }

        public Thickness FramePadding
        {
            get { return ConfigConstants.InsInstr_FramePadding; }
        }

        public float FrameCornerRadius
        {
            get { return ConfigConstants.InsInstr_FrameCornerRadius; }
        }

        public Color FrameColor
        {
            get { return ConfigConstants.InsInstr_FrameColor; }
        }

        public double DrugNameFontSize
        {
            get { return ConfigConstants.InsInstr_DrugNameFontSize; }
        }

        public Color DrugNameFontColor
        {
            get { return ConfigConstants.InsInstr_DrugNameFontColor; }
        }

        public double DrugNameSectionLabelsFontSize
        {
            get { return ConfigConstants.InsInstr_DrugNameSectionLabelsFontSize; }
        }

        public double DrugNameSectionValuesFontSize
        {
            get { return ConfigConstants.InsInstr_DrugNameSectionValuesFontSize; }
        }

        public Color DrugNameSectionLabelsFontColor
        {
            get { return ConfigConstants.InsInstr_DrugNameSectionLabelsFontColor; }
        }

        public Color DrugNameSectionValuesFontColor
        {
            get { return ConfigConstants.InsInstr_DrugNameSectionValuesFontColor; }
        }

        public string LastUpdateText
        {
            get { return ConfigConstants.InsInstr_LastUpdateText; }
        }

        public double LastUpdateFontSize
        {
            get { return ConfigConstants.InsInstr_LastUpdateFontSize; }
        }

        public double LastUpdateLabelsFontSize
        {
            get { return ConfigConstants.InsInstr_LastUpdateLabelsFontSize; }
        }

        public string BreakfastText
        {
            get { return ConfigConstants.All_BreakfastText; }
        }

        public string LunchText
        {
            get { return ConfigConstants.All_LunchText; }
        }

        public string DinnerText
        {
            get { return ConfigConstants.All_DinnerText; }
        }

        public string BedtimeText
        {
            get { return ConfigConstants.All_BedtimeText; }
        }

        public string BreakfastCarbRatioText
        {
            get { return ConfigConstants.All_BreakfastCarbRatioText; }
        }

        public string LunchCarbRatioText
        {
            get { return ConfigConstants.All_LunchCarbRatioText; }
        }

        public string DinnerCarbRatioText
        {
            get { return ConfigConstants.All_DinnerCarbRatioText; }
        }

        public string CorrectionFactorText
        {
            get { return ConfigConstants.All_CorrectionFactorText; }
        }

        public string CFPrefix
        {
            get { return ConfigConstants.All_CFPrefixText; }
        }

        /// <summary>
        /// Yields text only for Regimen3 and Regimen4 prescriptions, and an empty string for a null
        /// prescription or for any other regimen.
        /// </summary>
        public string CFToDisplay
        {
            get
            {
                if (CurrentPrescription == null)
                {
                    return "";
                }

                if ((CurrentPrescription.Regimen != Regimen.Regimen3) && (CurrentPrescription.Regimen != Regimen.Regimen4))
                {
                    return "";
                }

                // The stored correction factor is taken as mg/dL; for example 50 shows as "50"
                // under MG_DL and as "(mg/dL=50)" when the unit is UNKNOWN or unlisted, while
                // under MMOL_L it is handed to Constants for conversion.
                short a = CurrentPrescription.CorrectionFactor;

                switch (ConfigConstants.All_BGUnitOfMeasure)
                {
                    case ConfigConstants.BG_CONCENTRATION_UNIT.MG_DL:
                        return string.Format("{0}", a);
                    case ConfigConstants.BG_CONCENTRATION_UNIT.MMOL_L:
                        return Constants.BGinMgPerDLIntoMmolPerLString(a);
                    case ConfigConstants.BG_CONCENTRATION_UNIT.UNKNOWN:
                    default:
                        return string.Format("(mg/dL={0})", a);
                }
            }
        }

        public string CFSuffix
        {
            get { return ConfigConstants.All_CFSuffixText; }
        }

        public string SpaceNunitsText
        {
            get { return ConfigConstants.InsInstr_SpaceNunitsText; }
        }

        public string CarbRatioPrefixText
        {
            get { return ConfigConstants.All_CarbRatioPrefixText; }
        }

        public double ButtonFontSize
        {
            get { return ConfigConstants.All_ButtonsNotInE1to4FontSize; }
        }

        /// <summary>
        /// Fixed row height, not read from ConfigConstants like the other layout values.
        /// </summary>
        public int RowHeight
        {
            get { return 52; }
        }

        public Color ValueColor
        {
            get { return ConfigConstants.All_NavBarBackgroundColor; }
        }

        /// <summary>
        /// Text typed by the user; each assignment, even of the same value, reruns validation and
        /// re-raises the visibility notices.
        /// </summary>
        private string _confirmationCode;

        public string ConfirmationCode
        {
            get { return _confirmationCode; }
            set
            {
                _confirmationCode = value;
                ValidateConfirmationCode();
            }
        }

        /// <summary>
        /// Expected code; setting it also revalidates, so the order in which it and
        /// ConfirmationCode are assigned does not change the outcome.
        /// </summary>
        private string _validConfirmationCode;

        public string ValidConfirmationCode
        {
            get { return _validConfirmationCode; }
            set
            {
                _validConfirmationCode = value;
                ValidateConfirmationCode();
            }
        }

        private bool _isConfirmationCodeEntryVisible;

        public bool IsConfirmationCodeEntryVisible
        {
            get { return _isConfirmationCodeEntryVisible; }
            set
            {
                _isConfirmationCodeEntryVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConfirmationCodeEntryVisible"));

                // The check reads the value just stored, so only a false assignment unfocuses the
                // entry; showing the entry leaves focus as it is.
                if (!IsConfirmationCodeEntryVisible)
                {
                    ConfirmationCodeEntry?.Unfocus();
                }
            }
        }

        /// <summary>
        /// Regimen flags 1 to 4 map to Regimen1 to Regimen4.
        /// At most one of them is true. All of them are false while the prescription is hidden or
        /// null.
        /// </summary>
        public bool IsRegimen1Visible
        {
            get { return _isPrescriptionVisible && CurrentPrescription != null && CurrentPrescription.Regimen == Regimen.Regimen1; }
        }

        public bool IsRegimen2Visible
        {
            get { return _isPrescriptionVisible && CurrentPrescription != null && CurrentPrescription.Regimen == Regimen.Regimen2; }
        }

        public bool IsRegimen3Visible
        {
            get { return _isPrescriptionVisible && CurrentPrescription != null && CurrentPrescription.Regimen == Regimen.Regimen3; }
        }

        public bool IsRegimen4Visible
        {
            get { return _isPrescriptionVisible && CurrentPrescription != null && CurrentPrescription.Regimen == Regimen.Regimen4; }
        }

        /// <summary>
        /// Backing field read directly by the four regimen flags; it changes only through
        /// IsPrescriptionVisible.
        /// </summary>
        private bool _isPrescriptionVisible;

        public bool IsPrescriptionVisible
        {
            get { return _isPrescriptionVisible; }
            set
            {
                _isPrescriptionVisible = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPrescriptionVisible"));

                // Notices beyond IsPrescriptionVisible go out only when the prescription becomes
                // visible; the CurrentPrescription notice makes bound fields re-read the
                // prescription.
                if (value == true)
                {
                    ConfirmationCodeEntry?.Unfocus();
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentPrescription"));

                    // Only the flag for the current Regimen is announced, because the other three
                    // stay false; this reads CurrentPrescription.Regimen, so a prescription has to
                    // be assigned before this point.
                    switch (CurrentPrescription.Regimen)
                    {
                        case Regimen.Regimen1:
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsRegimen1Visible"));
                            break;
                        case Regimen.Regimen2:
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsRegimen2Visible"));
                            break;
                        case Regimen.Regimen3:
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsRegimen3Visible"));
                            break;
                        case Regimen.Regimen4:
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsRegimen4Visible"));
                            break;
                        // Any regimen outside the four listed raises no flag notice, and all four
                        // flags evaluate to false for it.
                        default:
                            break;
                    }
                }
            }
        }

        private string _regimenLabelText;

        /// <summary>
        /// Settable label text that, unlike the config-backed texts, raises a change notice so
        /// bound labels update when it is assigned.
        /// </summary>
        public string RegimenLabelText
        {
            get { return _regimenLabelText; }
            set
            {
                _regimenLabelText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RegimenLabelText"));
            }
        }

        /// <summary>
        /// A code counts as valid only when ValidConfirmationCode is non-null and equals
        /// ConfirmationCode by ordinal, case-sensitive string comparison; with an expected "1234",
        /// typing "123" keeps the entry shown and the prescription hidden, and "1234" flips both. A
        /// null expected code never matches, even against a null typed code.
        /// </summary>
        private void ValidateConfirmationCode()
        {
            bool confCodeIsValid = (ValidConfirmationCode != null) && (ValidConfirmationCode == ConfirmationCode);

            // The entry is hidden before the prescription is shown, so the entry's notice fires
            // first and both setters get the chance to unfocus the entry.
            IsConfirmationCodeEntryVisible = !confCodeIsValid;
            IsPrescriptionVisible = confCodeIsValid;
            var prescVisible = IsPrescriptionVisible;
        }

        private IDF _currentPrescription;

        /// <summary>
        /// Assigning a prescription also announces CFToDisplay, because that text is computed from
        /// the prescription's Regimen and CorrectionFactor; the regimen flags are announced only
        /// from IsPrescriptionVisible.
        /// </summary>
        public IDF CurrentPrescription
        {
            get => _currentPrescription;
            set
            {
                _currentPrescription = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentPrescription"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CFToDisplay"));
            }
        }

        /// <summary>
        /// Starts with the code entry shown and the prescription hidden, since
        /// _isPrescriptionVisible defaults to false; no handler can be attached yet, so the notice
        /// raised here reaches no one.
        /// </summary>
        public ConfirmPrescriptionPageModel()
        {
            IsConfirmationCodeEntryVisible = true;
        }

        /// <summary>
        /// Raised with literal property names, so renaming a property requires changing the
        /// matching string or bindings to it stop updating.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
