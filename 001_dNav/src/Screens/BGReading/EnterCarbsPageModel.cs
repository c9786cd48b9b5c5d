/*
 * Backs a carbs-entry screen by exposing layout and text values from ConfigConstants, holding the
 * typed carbs text and deciding whether Next is enabled. Setting Carbs resets the view's timer and
 * runs ValidateCarbs, which sets the error message and IsCarbsValid from the CarbsInput text.
 * IsNextEnabled is recomputed whenever CarbsInput, IsCarbsValid or IsDoingNextButtonClick changes.
 * The view must assign TellViewToResetE2_5Timer before Carbs is first set. It may also assign
 * scrollView1, carbsEntry and errMsgLabel, which lets an error scroll into view and refocus the
 * entry.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace dNav.Screens.BGReading
{
    public class EnterCarbsPageModel : INotifyPropertyChanged
    {
        public Color BackgroundColor => ConfigConstants.All_BackgroundColor;
        public string HelpIconText => ConfigConstants.All_HelpIconText;
        public double ButtonFontSize => ConfigConstants.E1to4_BackNextDoneFontSize;
        public Thickness PagePadding => ConfigConstants.E1to4_PagePadding;
        public int TopGridRowSpacing => ConfigConstants.E25_TopGridRowSpacing;
        public bool ProgressBarIsVisible => ConfigConstants.E1to4_ProgressBarIsVisible;
        public bool PageTitleIsVisible => ConfigConstants.E1to4_PageTitleIsVisible;
        public double TitleFontSize => ConfigConstants.E1to4_TitleFontSize;
        public string TitleText => ConfigConstants.E25_Title;
        public string BackText => ConfigConstants.E1to4_BackText;
        public string NextText => ConfigConstants.E1to4_NextText;
        public double CarbsEntryFontSize => ConfigConstants.E25_CarbsEntryFontSize;
        public double CarbsUnitFontSize => ConfigConstants.E25_CarbsUnitFontSize;
        public string CarbsUnitText => ConfigConstants.E25_CarbsUnitText;
        public double CarbsErrorMessageFontSize => ConfigConstants.E25_CarbsErrorFontSize;
        public double CarbsErrorSpacingMessageFontSize => ConfigConstants.E25_CarbsErrorMsgSpacingFontSize;
        public bool SpacingMessageIsVisible => ConfigConstants.E25_CarbsSpacingMsgIsVisible;

        /// <summary>
        /// Carbs are always typed here, even for a reading pushed from the cloud, which sends no
        /// carbs to this screen.
        /// </summary>
        public bool IsEditingEnabled => true;

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        private string _progressBar;
        public string ProgressBar
        {
            get => _progressBar;
            set
            {
                _progressBar = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressBar)));
            }
        }

        /// <summary>
        /// Raw text from the entry; ValidateCarbs parses this text, not the Carbs value.
        /// </summary>
        private string _carbsInput;
        public string CarbsInput
        {
            get => _carbsInput;
            set
            {
                _carbsInput = value;
                // Here Next requires non-empty text, a valid carbs value and no click in progress.
                IsNextEnabled = !String.IsNullOrEmpty(CarbsInput) && ShouldNextBeEnabled;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CarbsInput)));
            }
        }

        /// <summary>
        /// Optional view references; ValidateCarbs skips scrolling or focusing when they are null.
        /// </summary>
        public ScrollView scrollView1;
        public Entry carbsEntry;
        public Label errMsgLabel;
        public Action TellViewToResetE2_5Timer { get; set; }//tell E2_5 when user actually does something

        int lastCarbsInput = -1; //to keep track of repeated same input having different errors.

        private short _carbs;
        public short Carbs
        {
            get => _carbs;
            set
            {
                _carbs = value;
                // Invoked without a null check, so the view must assign this action before Carbs
                // is first set. Validation then runs against the current CarbsInput text.
                TellViewToResetE2_5Timer();
                ValidateCarbs();
            }
        }

        /// <summary>
        /// Accepts 0 to 700 inclusive. For example, "800" sets the at-most-700 message, scrolls to
        /// the error label and focuses the entry. Validating "800" again keeps the message but
        /// skips the scroll and focus, since lastCarbsInput already holds 800.
        /// </summary>
        private void ValidateCarbs()
        {
            if (string.IsNullOrEmpty(CarbsInput))
            {
                // Resetting to -1 lets the next out-of-range value count as new, so it scrolls and
                // focuses again.
                lastCarbsInput = -1;
                IsCarbsValid = false;
                return;
            }
            int.TryParse(CarbsInput, out int carbsInputValue);
            if ((carbsInputValue < 0 && !string.IsNullOrEmpty(CarbsInput)))
            {
                CarbsErrorMessage = string.Format(ConfigConstants.E25_ErrMsgEnterAtLeast, (short) 0);
                IsCarbsValid = false;
                // Only a changed value scrolls and refocuses, so revalidating the same text does
                // not keep moving the view.
                if (carbsInputValue != lastCarbsInput)
                {
                    if (scrollView1 != null && errMsgLabel != null)
                        scrollView1.ScrollToAsync(errMsgLabel, ScrollToPosition.Start, false);
                    carbsEntry?.Focus();
                }
            }
            else if (carbsInputValue > 700 && !string.IsNullOrEmpty(CarbsInput))
            {
                CarbsErrorMessage = string.Format(ConfigConstants.E25_ErrMsgEnterAtMost, (short) 700);
                IsCarbsValid = false;
                if (carbsInputValue != lastCarbsInput)
                {
                    if (scrollView1 != null && errMsgLabel != null)
                        scrollView1.ScrollToAsync(errMsgLabel, ScrollToPosition.Start, false);
                    carbsEntry?.Focus();
                }
            }
            else
            {
                // Values 0 through 700 clear any earlier message.
                CarbsErrorMessage = "";
                IsCarbsValid = true;
            }
            lastCarbsInput = carbsInputValue; //used to keep track of repeated same input having different errors.
        }


        private bool _isCarbsValid;
        /// <summary>
        /// Raises no notification of its own; its effect reaches the view through IsNextEnabled.
        /// </summary>
        public bool IsCarbsValid
        {
            get => _isCarbsValid;
            set
            {
                _isCarbsValid = value;
                // Unlike the CarbsInput setter, this does not check for empty text, but
                // ValidateCarbs already sets false for empty text.
                IsNextEnabled = ShouldNextBeEnabled;
            }
        }

        /// <summary>
        /// Keeps Next disabled while a Next click is being handled, until IsDoingNextButtonClick is
        /// cleared.
        /// </summary>
        private bool ShouldNextBeEnabled => IsCarbsValid && !IsDoingNextButtonClick;

        private bool _isDoingNextButtonClick;
        public bool IsDoingNextButtonClick
        {
            get => _isDoingNextButtonClick;
            set
            {
                _isDoingNextButtonClick = value;
                IsNextEnabled = ShouldNextBeEnabled;
            }
        }

        private bool _isNextEnabled;
        public bool IsNextEnabled
        {
            get => _isNextEnabled;
            set
            {
                _isNextEnabled = value;
                // Raised on every set, including each recomputation from the three setters above.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsNextEnabled"));
            }
        }

        private string _carbsErrorMessage;
        public string CarbsErrorMessage
        {
            get => _carbsErrorMessage;
            set
            {
                _carbsErrorMessage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CarbsErrorMessage"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
