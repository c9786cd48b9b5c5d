/*
 * Lets the user edit the name the app addresses them by, kept in the CallMeThis field of the user
 * demographic record. Each time the page appears, the entry is filled from the database; saving
 * writes the entry back and pops the page from the navigation page passed to the constructor.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dNav.Screens.UserProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfileCallMePage : ContentPage
    {
        /// <summary>
        /// Navigation stack the save handler pops this page from.
        /// </summary>
        readonly NavigationPage navPageWithHomePageAsRootPage;

        public UserProfileCallMePage(NavigationPage navigation)
        {
            InitializeComponent();
            navPageWithHomePageAsRootPage = navigation;
            this.BackgroundColor = ConfigConstants.All_BackgroundColor;
        }

        public UserProfileCallMePage()
        {
            InitializeComponent();
            this.BackgroundColor = ConfigConstants.All_BackgroundColor;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Stays empty when no demographic record exists; with CallMeThis empty and FirstName
            // "Ana", the entry shows "Ana".
            string callMeText = "";
            dNav.Database.UserDemographic userDemographic = App.Database.GetUserDemographic();
            if (userDemographic != null)
            {
                // Setup callMeEntry with callMeThis or firstName
                callMeText = !String.IsNullOrEmpty(userDemographic.CallMeThis) ? userDemographic.CallMeThis : userDemographic.FirstName;
            }
            callMeEntry.Text = callMeText;
        }
        async void SaveButton_Clicked(object sender, EventArgs e)
        {
            // update CallMeThis field if not empty
            if (!string.IsNullOrWhiteSpace(callMeEntry.Text))
            {
                dNav.Database.UserDemographic userDemographic = App.Database.GetUserDemographic();
                if (userDemographic != null)
                {
                    userDemographic.CallMeThis = callMeEntry.Text;
                    App.Database.UpdateUserDemographic(userDemographic);
                }
            }
                    
            // Pops even when nothing was saved, so blank or whitespace input leaves the stored
            // name unchanged.
            await navPageWithHomePageAsRootPage.PopAsync();
        }

        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            Xamarin.Essentials.Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }
    }
}
