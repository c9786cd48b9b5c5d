using System;
using dNav.Screens._NavStarter;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dNav.Screens.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : SitsOnEmptyBottomPageContentPage
	{
        private readonly AboutPageModel aboutPageModel;
        private bool _buttonPressed; //NOTE this is so the button push event cannot be triggered multiple times
        private NavigationPage navPageStartingWithEmptyBottomPage;

        // TapGestureRecognizer variable declarations
        DateTime? lastTap = null;
        int tapCount = 0;
        readonly int numTapsRequired = ConfigConstants.About_ConfigPickerClicksToShow; //# taps needed to open config picker
        readonly int tapsWithinXms = ConfigConstants.About_ConfigPickerClicksTimeMs; //# of ms to differentiate between a new set of taps (if tap occurs after this time period ends, begin counting again)

        public AboutPage ()
		{
			InitializeComponent();
            // The BindingContext is created by the XAML, so it only exists after
            // InitializeComponent; reading it earlier would give null.
            aboutPageModel = (AboutPageModel)BindingContext; 
            Padding = ConfigConstants.Menu_PagesWith0PagePadding;
        }

        public void SetMyNavigationPage(NavigationPage navigation)
        {
            navPageStartingWithEmptyBottomPage = navigation;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Disable swipe
            ((App)Xamarin.Forms.Application.Current).rootPage.IsGestureEnabled = false;
        }

        // TapGestureRecognizer event handler for repeated taps that will show picker with CONFIG options
        void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            // With N required taps, the first N-1 taps within the window only count; the Nth
            // reaches the check below. For example, with N = 5, taps 1 to 4 give tapCount = 4 and
            // tap 5 shows the picker.
            if (!this.lastTap.HasValue ||
            (DateTime.UtcNow - this.lastTap.Value).TotalMilliseconds < this.tapsWithinXms)
            {
                // tap within the current set, count it unless this is the final tap
                if (this.tapCount < this.numTapsRequired - 1)
                {
                    tapCount++;
                    this.lastTap = DateTime.UtcNow;
                    return;
                }
            }
            else
            {
                // it's late, restart countdown of N
                tapCount = 1;
                this.lastTap = DateTime.UtcNow;
            }

            // This is reached either on the final in-window tap or on a restarting tap when N is 2
            // or less.
            if (this.tapCount >= this.numTapsRequired - 1) // -1 because we are before the final tap, but this is reached before firing
            {
                if (aboutPageModel != null)
                {
                    aboutPageModel.SetCurrentValue();
                    aboutPageModel.IsConfigPickerShowing = true;
                }
                // The count is cleared after showing, so revealing the picker again needs a full
                // set of N taps.
                this.tapCount = 0; //restart countdown of N
                this.lastTap = null; //restart countdown of N
            }
        }
        #region CLOSE_ME_BUTTON
        protected void OnCloseMeClicked(object sender, EventArgs e)
        {
            ((App)Application.Current).TryToForceAppToClose();
        }
        #endregion
        
        //NOTE navigate to the help page for this screen
        async void HelpPressed(object sender, EventArgs e)
        {
            if (!_buttonPressed) // Makes sure that the button can only be pressed once
            {
                // The flag is cleared only after PushAsync finishes, so repeated help taps during
                // the transition push nothing.
                _buttonPressed = true;
                // 'DialogPage' used here since it has text and back button already set up...'ContainingNavigation' needs to be defined for back button to work correctly
                var dialogPage = new DialogPage
                {
                    ContainingNavigation = navPageStartingWithEmptyBottomPage, //NOTE Containing Navigation is normally used to determine the StackLayout at the bottom of the screen
                    Title = ConfigConstants.All_HelpTitle,
                    MessagesDelimByPipe = ConfigConstants.About_HelpMsg,
                    HasBackButton = true
                };
                // SetMyNavigationPage must have been called before help is pressed, because this
                // page is pushed onto that navigation.
                await navPageStartingWithEmptyBottomPage.PushAsync(dialogPage, Constants.AnimatedTransitionsBetweenScreens);
                _buttonPressed = false;
            }
        }
    }
}
