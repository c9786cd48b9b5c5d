/*
 * Shows the most recent prescription record and offers a help dialog for its regimen.
 * PrescriptionPageModel, expected as the page's binding context, reads the newest IDF record from
 * App.Database in its constructor and sets at most one of four regimen flags from its Regimen. It
 * also exposes ConfigConstants values and texts for binding. PrescriptionPage shows the matching
 * regimen ScrollView once, at construction. SetMyNavigationPage must be called before the help
 * button is used, because the help dialog is pushed onto that NavigationPage.
 */
using System;
using System.Linq;
using Lanvilor.dNav.Interfaces.General;
using dNav.Screens._NavStarter;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dNav.Screens.Prescription
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrescriptionPage : SitsOnEmptyBottomPageContentPage
    {
        /// <summary>
        /// Debounce flag for HelpPressed. It is set while a help dialog push is under way so that
        /// repeated taps push just one dialog, and it is cleared after the awaited push returns.
        /// </summary>
        private bool _buttonPressed = false;

        /// <summary>
        /// Navigation stack that the help DialogPage is pushed onto and handed as its
        /// ContainingNavigation. It stays null until SetMyNavigationPage is called.
        /// </summary>
        private NavigationPage navPageStartingWithEmptyBottomPage;

        public PrescriptionPage()
        {
            InitializeComponent();

            // InitializeComponent must run first so that the binding context and the four regimen
            // views exist, and the cast needs BindingContext to be a PrescriptionPageModel.
            // Visibility is copied once here, so later changes to the model's flags do not reach
            // the views. With no prescription in the database, all four flags are false and no
            // regimen view is shown.
            var viewModel = ((PrescriptionPageModel)BindingContext);
            regimen1.IsVisible = viewModel.IsRegimen1;
            regimen2.IsVisible = viewModel.IsRegimen2;
            regimen3.IsVisible = viewModel.IsRegimen3;
            regimen4.IsVisible = viewModel.IsRegimen4;
        }

        /// <summary>
        /// Must be called before HelpPressed runs, since that handler pushes its dialog onto the
        /// page stored here.
        /// </summary>
        public void SetMyNavigationPage(NavigationPage navigation)
        {
            navPageStartingWithEmptyBottomPage = navigation;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // we do not want root page to accept "left swipe" gesture when this page is displayed
            ((App)Application.Current).rootPage.IsGestureEnabled = false;
        }

        private async void HelpPressed(object sender, EventArgs e)
        {
            if (_buttonPressed)
                return; // buttons are debounced, so we'll ignore this

            // Set before the first await, so a second tap during the push returns early at the
            // check above.
            _buttonPressed = true;
            var message = "";
            // Regimen is read as nullable through ?., so a missing prescription matches no case,
            // as does any regimen not listed. Both leave message as the empty string. Regimen3 and
            // Regimen4 fall through to one shared help text.
            switch (((PrescriptionPageModel)BindingContext).CurrentPrescription?.Regimen)
            {
                case Regimen.Regimen1:
                    message = ConfigConstants.IDF_R1_HelpMsg;
                    break;
                case Regimen.Regimen2:
                    message = ConfigConstants.IDF_R2_HelpMsg;
                    break;
                case Regimen.Regimen3:
                case Regimen.Regimen4:
                    message = ConfigConstants.IDF_R3n4_HelpMsg;
                    break;
            }
            // The dialog gets the same navigation stack it is pushed onto, together with the
            // shared help title and the regimen message chosen above.
            var dialogPage = new DialogPage()
            {
                ContainingNavigation = navPageStartingWithEmptyBottomPage,
                Title = ConfigConstants.All_HelpTitle,
                Message = message,
                HasBackButton = true
            };
            // Awaited so that the debounce flag below is cleared only after the push has
            // completed.
            await navPageStartingWithEmptyBottomPage.PushAsync(dialogPage, Constants.AnimatedTransitionsBetweenScreens);
            // re-enable input after DialogPage is done
            _buttonPressed = false;
        }

        //-----------------------------------------------------

        private void __InitComponentRuntime()
        {
            // Runtime XAML path: it loads the page's markup, then assigns the four ScrollView
            // fields by their names. The constructor's visibility code relies on those fields.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(PrescriptionPage));
            regimen1 = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ScrollView>(this, "regimen1");
            regimen2 = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ScrollView>(this, "regimen2");
            regimen3 = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ScrollView>(this, "regimen3");
            regimen4 = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ScrollView>(this, "regimen4");
        }
    }

    /// <summary>
    /// Binding source for the page. Most properties return ConfigConstants values unchanged, so
    /// layout and wording are adjusted there. LabelAboveFramePadding, CFToDisplay and
    /// PrescriptionDateText are the only ones that compute anything, and the constructor fills
    /// CurrentPrescription and the regimen flags.
    /// </summary>
    public class PrescriptionPageModel
    {
        //--------------------------------------------------------
        //Standard Page Components
        //--------------------------------------------------------
        public Color BackgroundColor
        {
            get
            {
                return ConfigConstants.All_BackgroundColor;
            }
        }


        public string HelpIconText
        {
            get
            {
                return ConfigConstants.All_HelpIconText;
            }
        }

        public string TitleText
        {
            get
            {
                return ConfigConstants.InsInstr_TitleText;
            }
        }
        //--------------------------------------------------------


        //-----------------------Common Settings--------------------------
        public double RegNameFontSize
        {
            get
            {
                return ConfigConstants.InsInstr_RegNameFontSize;
            }
        }

        public Thickness RegNamePadding
        {
            get
            {
                return ConfigConstants.InsInstr_RegNamePadding;
            }
        }

        public double OutsideSpacing
        {
            get
            {
                return ConfigConstants.InsInstr_OutsideSpacing;
            }
        }

        public Thickness OutsidePadding
        {
            get
            {
                return ConfigConstants.InsInstr_OutsidePadding;
            }
        }

        public double StackLayoutSpacing
        {
            get
            {
                return ConfigConstants.InsInstr_StackLayoutSpacing;
            }
        }

        public Thickness LabelAboveFramePadding
        {
            get
            {
                // Builds a Thickness with only the top edge taken from the configured number. For
                // example, a value of 8 gives left 0, top 8, right 0, bottom 0.
                return new Thickness(0, ConfigConstants.InsInstr_LabelAboveFramePadding, 0, 0);
            }
        }

        public Thickness FramePadding
        {
            get
            {
                return ConfigConstants.InsInstr_FramePadding;
            }
        }

        public float FrameCornerRadius
        {
            get
            {
                return ConfigConstants.InsInstr_FrameCornerRadius;
            }
        }

        public Color FrameColor
        {
            get
            {
                return ConfigConstants.InsInstr_FrameColor;
            }
        }


        //------------------------Drug Name Section-----------------------------------------
        public double DrugNameFontSize
        {
            get
            {
                return ConfigConstants.InsInstr_DrugNameFontSize;
            }
        }

        public Color DrugNameFontColor
        {
            get
            {
                return ConfigConstants.InsInstr_DrugNameFontColor;
            }
        }

        public double DrugNameSectionLabelsFontSize
        {
            get
            {
                return ConfigConstants.InsInstr_DrugNameSectionLabelsFontSize;
            }
        }

        public double DrugNameSectionValuesFontSize
        {
            get
            {
                return ConfigConstants.InsInstr_DrugNameSectionValuesFontSize;
            }
        }

        public Color DrugNameSectionLabelsFontColor
        {
            get
            {
                return ConfigConstants.InsInstr_DrugNameSectionLabelsFontColor;
            }
        }

        public Color DrugNameSectionValuesFontColor
        {
            get
            {
                return ConfigConstants.InsInstr_DrugNameSectionValuesFontColor;
            }
        }
        //----------------------------------------------------------------------------------


        //------------------------Last Update Section------------------------------------------
        public string LastUpdateText
        {
            get
            {
                return ConfigConstants.InsInstr_LastUpdateText;
            }
        }

        public double LastUpdateFontSize
        {
            get
            {
                return ConfigConstants.InsInstr_LastUpdateFontSize;
            }
        }
        public double LastUpdateLabelsFontSize
        {
            get
            {
                return ConfigConstants.InsInstr_LastUpdateLabelsFontSize;
            }
        }

        //---------------------------------------------------------

        //------------------------Carb Ratio Section--------------------------------------
        public string BreakfastText {
            get
            {
                return ConfigConstants.All_BreakfastText;
            }
        }

        public string LunchText
        {
            get
            {
                return ConfigConstants.All_LunchText;
            }
        }

        public string DinnerText
        {
            get
            {
                return ConfigConstants.All_DinnerText;
            }
        }

        public string BedtimeText
        {
            get
            {
                return ConfigConstants.All_BedtimeText;
            }
        }

        /// <summary>
        /// These carb ratio captions come from configuration alone and do not change with the
        /// current prescription.
        /// </summary>
        public string BreakfastCarbRatioText
        {
            get
            {
                return ConfigConstants.All_BreakfastCarbRatioText;
            }
        }

        public string LunchCarbRatioText
        {
            get
            {
                return ConfigConstants.All_LunchCarbRatioText;
            }
        }

        public string DinnerCarbRatioText
        {
            get
            {
                return ConfigConstants.All_DinnerCarbRatioText;
            }
        }

        public string CorrectionFactorText
        {
            get
            {
                return ConfigConstants.All_CorrectionFactorText;
            }
        }

        public string CFPrefix
        {
            get
            {
                return ConfigConstants.All_CFPrefixText;
            }
        }

        public string CFToDisplay
        {
            get
            {
                // The correction factor is shown only when the Regimen3 or Regimen4 flag is set.
                // Any other case returns an empty string, as does a missing prescription below.
                if (!IsRegimen3 && !IsRegimen4)
                {
                    return "";
                }

                if (CurrentPrescription == null)
                {
                    return "";
                }

                // The stored short is treated as mg/dL by every branch below, which differ only in
                // the configured display unit.
                short cubMG = CurrentPrescription.CorrectionFactor;

                switch (ConfigConstants.All_BGUnitOfMeasure)
                {
                    case (ConfigConstants.BG_CONCENTRATION_UNIT.MG_DL):
                    {
                        // For example, a correction factor of 50 shows as "50".
                        return (string.Format("{0}", cubMG));
                    }

                    case (ConfigConstants.BG_CONCENTRATION_UNIT.MMOL_L):
                    {
                        // The mmol/L text comes from the shared converter, so its rounding and
                        // format are decided there.
                        return (Constants.BGinMgPerDLIntoMmolPerLString(cubMG));
                    }

                    // An unknown or unlisted unit shows the raw value with its unit spelled out;
                    // for example, 50 gives "(mg/dL=50)".
                    case (ConfigConstants.BG_CONCENTRATION_UNIT.UNKNOWN):
                    default:
                    {
                        return (string.Format("(mg/dL={0})", cubMG));
                    }
                }
            }
        }

        public string CFSuffix
        {
            get
            {
                return ConfigConstants.All_CFSuffixText;
            }
        }

        public string SpaceNunitsText
        {
            get { return ConfigConstants.InsInstr_SpaceNunitsText; }
        }

        public string CarbRatioPrefixText
        {
            get
            {
                return ConfigConstants.All_CarbRatioPrefixText;
            }
        }
        //-----------------------------------------------------------------------------------



        //-----------Regimen Section-------------------
        //This is the current prescription for display.
        public Database.IDF CurrentPrescription { get; set; }

        //These flag which regimen the current prescription uses
        public bool IsRegimen1
        {
            // Set only by the constructor. In the code shown, the page reads these flags once, in
            // its own constructor.
            get;
            set;
        }

        public bool IsRegimen2
        {
            get;
            set;
        }

        public bool IsRegimen3
        {
            get;
            set;
        }

        public bool IsRegimen4
        {
            get;
            set;
        }

        public string PrescriptionDateText
        {
            get
            {
                // Applies the configured format string to the record's Timestamp. Without a
                // prescription the label is empty.
                if (CurrentPrescription != null)
                {
                    return (CurrentPrescription.Timestamp.ToString(ConfigConstants.InsInstr_LastUpdateStringFormat));
                }

                return "";
            }
        }



        //------------------------------------------


        public PrescriptionPageModel()
        {
            //Get the current DB information from the database
            Database.IDF dbiDBInfo = App.Database.GetMostRecentIDF();

            // When the lookup returns null, CurrentPrescription stays null and all four flags stay
            // false. That makes CFToDisplay and PrescriptionDateText empty and hides every regimen
            // view.
            if (dbiDBInfo != null)
            {
                //This is the current prescription for display.
                CurrentPrescription = dbiDBInfo;

                //Which is the current prescription for patient
                switch (this.CurrentPrescription.Regimen)
                {
                    // At most one flag is set. An unlisted Regimen value reaches default and
                    // leaves all four false, while CurrentPrescription is still assigned, so
                    // PrescriptionDateText still shows its timestamp.
                    case (Lanvilor.dNav.Interfaces.General.Regimen.Regimen1):
                    {
                        this.IsRegimen1 = true;
                        break;
                    }

                    case (Lanvilor.dNav.Interfaces.General.Regimen.Regimen2):
                    {
                        this.IsRegimen2 = true;
                        break;
                    }

                    case (Lanvilor.dNav.Interfaces.General.Regimen.Regimen3):
                    {
                        this.IsRegimen3 = true;
                        break;
                    }

                    case (Lanvilor.dNav.Interfaces.General.Regimen.Regimen4):
                    {
                        this.IsRegimen4 = true;
                        break;
                    }

                    default:
                        break;
                }
            }
        }//PrescriptionPageModel
    }//PrescriptionPageModel
}
