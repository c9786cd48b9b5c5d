using System;
using Lanvilor.dNav.Interfaces.General;
using dNav.Screens._NavStarter;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dNav.Screens.Prescription
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Screens\\Prescription\\PrescriptionPage.xaml")]
    public partial class PrescriptionPage : SitsOnEmptyBottomPageContentPage
    {
        private bool _buttonPressed = false;

        private NavigationPage navPageStartingWithEmptyBottomPage;

        public PrescriptionPage()
        {
            InitializeComponent();

            // BindingContext is created by the XAML, so this cast only works after
            // InitializeComponent; visibility is read once here and is not updated if the model's
            // regimen flags change later.
            var viewModel = ((PrescriptionPageModel)BindingContext);
            regimen1.IsVisible = viewModel.IsRegimen1;
            regimen2.IsVisible = viewModel.IsRegimen2;
            regimen3.IsVisible = viewModel.IsRegimen3;
            regimen4.IsVisible = viewModel.IsRegimen4;
        }

        /// <summary>
        /// Must be called before the help button is pressed, or the push in HelpPressed has no
        /// navigation page to use.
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
            // The flag is set before the first await, so a second tap arriving during the push is
            // dropped.
            if (_buttonPressed)
                return; // buttons are debounced, so we'll ignore this

            _buttonPressed = true;
            // A regimen not listed in the switch leaves the dialog with an empty message.
            var message = "";
            switch (((PrescriptionPageModel)BindingContext).CurrentPrescription.Regimen)
            {
                case Regimen.IDF_R1:
                    message = ConfigConstants.IDF_R1_HelpMsg;
                    break;
                case Regimen.IDF_R2:
                    message = ConfigConstants.IDF_R2_HelpMsg;
                    break;
                // Regimens 3 and 4 share one help text.
                case Regimen.IDF_R3:
                case Regimen.IDF_R4:
                    message = ConfigConstants.IDF_R3n4_HelpMsg;
                    break;
            }
            var dialogPage = new DialogPage()
            {
                ContainingNavigation = navPageStartingWithEmptyBottomPage,
                Title = ConfigConstants.All_HelpTitle,
                Message = message,
                HasBackButton = true
            };
            await navPageStartingWithEmptyBottomPage.PushAsync(dialogPage, Constants.AnimatedTransitionsBetweenScreens);
            // re-enable input after DialogPage is done
            _buttonPressed = false;
        }
    }
}
