/*
 * Read-only view model for the PIN reset screen, where each property returns a fixed
 * ConfigConstants value so the XAML can bind colors, texts, sizes and padding without the model
 * holding any state.
 */
using Xamarin.Forms;

namespace dNav.Screens.PINEntry
{
  class PINResetPageModel
  {
        public Color BackgroundColor
        {
            get
            { return ConfigConstants.All_BackgroundColor; }
        }


        public string TitleText
        {
            // The title reuses the profile screen's title constant instead of one specific to PIN
            // reset.
            get
            { return ConfigConstants.Profile_TitleText; }
        }


        public Thickness PagePadding
        {
            get
            { return ConfigConstants.PinReset_PagePadding; }
        }


        public string Question1Text
        {
            // The three question texts come from the security-setup constants, so both screens
            // show the same wording.
            get
            { return ConfigConstants.SecSet_Question1Text; }
        }

        public string Question2Text
        {
            get
            { return ConfigConstants.SecSet_Question2Text; }
        }

        public string Question3Text
        {
            get
            { return ConfigConstants.SecSet_Question3Text; }
        }


        public double QuestionTextFontSize
        {
            get
            { return ConfigConstants.PinReset_QuestionTextFontSize; }
        }


        public string InvalidAnswerText
        {
            get
            { return ConfigConstants.PinReset_InvalidAnswerText; }
        }
        public double InvalidAnswerFontSize
        {
            get
            { return ConfigConstants.PinReset_InvalidAnswerFontSize; }
        }

        public Color InvalidAnswerTextColor
        {
            get
            { return ConfigConstants.PinReset_InvalidAnswerTextColor;}
        }
       

        public double ButtonFontSize
        {
            // Shares the app-wide font size for buttons not in E1to4.
            get
            { return ConfigConstants.All_ButtonsNotInE1to4FontSize; }
        }


        public string LoginButtonText
        {
            get
            { return ConfigConstants.PinReset_LoginButtonText; }
        }

    }
}
