/*
 * Shows the user's profile screen. On every appearance it fills the name label from the stored
 * demographic record, and only once it wires a tap on the name area to push the call-me editing
 * page. The help and unregister handlers push DialogPage instances onto the same NavigationPage.
 * That page must be supplied through the one-argument constructor or SetMyNavigationPage before
 * any handler runs. A shared _buttonPressed flag stops repeated taps from pushing duplicate pages
 * while a push is awaited, and unregistering is refused while unsynced records remain.
 */
using dNav.Screens.Installation;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using dNav.Screens._NavStarter;
using dNav.Database;
using dNav.Screens.UserProfile;

namespace dNav.Screens.UserProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfilePage : SitsOnEmptyBottomPageContentPage
    {

        /// <summary>
        /// Set for the duration of a help or unregister push; both handlers check it, so several
        /// quick taps push only one page.
        /// </summary>
        private bool _buttonPressed;
        private NavigationPage navPageStartingWithEmptyBottomPage;

        /// <summary>
        /// Class name passed to LogMessage to identify where a log entry came from.
        /// </summary>
        readonly string CLASS = "UserProfilePage";

        public UserProfilePage(NavigationPage navigation)
        {
            InitializeComponent();
            this.navPageStartingWithEmptyBottomPage = navigation;
        }

        public UserProfilePage()
        {
            InitializeComponent();
            // This constructor applies the menu padding constant but leaves the navigation page
            // unset, so SetMyNavigationPage must be called before the handlers use it.
            Padding = ConfigConstants.Menu_PagesWith0PagePadding;
        }

        public void SetMyNavigationPage(NavigationPage navigation)
        {
            this.navPageStartingWithEmptyBottomPage = navigation;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var demographic = App.Database.GetUserDemographic();
            if (demographic != null)
            {
                // Prefers the CallMeThis value and falls back to FirstName when it is null or
                // empty; with no demographic record the label keeps its previous text.
                this.callMeLabel.Text = (!string.IsNullOrEmpty(demographic.CallMeThis)) ? demographic.CallMeThis : demographic.FirstName;
            }

            // OnAppearing runs on every return to this page, so the recognizer is added only when
            // the collection is empty; otherwise each visit would add another handler and one tap
            // would push several pages.
            if ((null != this.callMeStackLayout.GestureRecognizers) && (0 == this.callMeStackLayout.GestureRecognizers.Count))
            {
                this.callMeStackLayout.GestureRecognizers.Add(
                new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        OnCallMeClicked();
                    })
                });
            }
        }

        async void OnCallMeClicked()
        {
            ((App)App.Current).GetNamesOfCurrentStackOfPagesOnThisNavigation(this.navPageStartingWithEmptyBottomPage);

            UserProfileCallMePage page = new UserProfileCallMePage(navPageStartingWithEmptyBottomPage);

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await this.navPageStartingWithEmptyBottomPage.PushAsync(page, Constants.AnimatedTransitionsBetweenScreens);
            });
        }


        async void HelpPressed(object sender, EventArgs e)
        {
            if (!_buttonPressed)
            {
                _buttonPressed = true;

                // The displayed name from the label is substituted into the help message format.
                string msg = string.Format(ConfigConstants.UserProfile_HelpMsg, this.callMeLabel.Text);

                DialogPage page = new DialogPage()
                {ContainingNavigation = this.navPageStartingWithEmptyBottomPage, Title = ConfigConstants.All_HelpTitle, MessagesDelimByPipe = msg, HasBackButton = true};
                await this.navPageStartingWithEmptyBottomPage.PushAsync(page, Constants.AnimatedTransitionsBetweenScreens);

                _buttonPressed = false;
            }
        }

        private async void OnUnregisterClicked(object sender, EventArgs e)
        {
            string CMRoutine = "OnUnregisterClicked";

            if (!_buttonPressed)
            {
                _buttonPressed = true;
                // Disabling the button gives visible feedback in addition to the flag check.
                this.btnUnregister.IsEnabled = false;

                DialogPage page = null;
                dNavDatabase db = dNavDatabase.GetDatabaseInstance();
                UserDemographic user = db.GetUserDemographic();
                string msg;

                List<IDF> idfs = db.GetUnsyncedIDFs();
                int numIDFs = idfs.Count;
                List<PHE> phes = db.GetUnsyncedPHEs();
                int numPHEs = phes.Count;

                // Any unsynced IDF or PHE blocks unregistering; for example, 2 PHEs and 0 IDFs
                // still logs the warning and shows the cannot-unregister dialog.
                if ((0 < numIDFs) || (0 < numPHEs))
                {
                    msg = string.Format("User wanted to wipe the DB for LanvilorID={0}, but had {1} waiting PHEs and {2} IDFs so blocked them!!!",
                        user.LanvilorID, numPHEs, numIDFs);
                    db.LogMessage(CLASS, CMRoutine, Severity.Warn, msg);
                    msg = ConfigConstants.Profile_CantUnregisterText;
                    page = new DialogPage()
                    {ContainingNavigation = this.navPageStartingWithEmptyBottomPage, Title = ConfigConstants.All_HelpTitle, MessagesDelimByPipe = msg, HasBackButton = true};
                }
                // The page is still null only when nothing was unsynced, so the info dialog is
                // built, with a Next button leading to ReleaseLicensePage.
                if (page == null)
                {
                    msg = ConfigConstants.Profile_UnregisterInfoText;
                    page = new DialogPage()
                    {ContainingNavigation = this.navPageStartingWithEmptyBottomPage, Title = ConfigConstants.All_HelpTitle, MessagesDelimByPipe = msg, HasBackButton = true, HasNextButton = true, NextPage = new ReleaseLicensePage(),
                        ShouldRemoveFromStack = true
                    };
                }

                await this.navPageStartingWithEmptyBottomPage.PushAsync(page, Constants.AnimatedTransitionsBetweenScreens);

                // Reached after either dialog has been pushed, so the button becomes usable again
                // in both cases.
                _buttonPressed = false;
                this.btnUnregister.IsEnabled = true;
            }
        }
    }
}
