/*
 * A page where the user releases their license by re-entering their license key and confirmation
 * code. On submit, the inputs are disabled while the two values from the page model are compared
 * with those stored in the database. A mismatch re-enables the inputs and shows an error. A match
 * wipes the user from the local database and replaces the app's main page with a dialog.
 */
using System;
using dNav.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dNav.Screens.Installation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReleaseLicensePage : ContentPage
    {
        private readonly ReleaseLicensePageModel pageModel;
        /// <summary>
        /// Static, so the count carries over between instances of this page for the life of the
        /// process rather than resetting each time the page is created.
        /// </summary>
        private static int tapCount = 0;

        public ReleaseLicensePage()
        {
            InitializeComponent();
            // Read after InitializeComponent, so this is the page model the XAML assigned as
            // BindingContext.
            pageModel = (ReleaseLicensePageModel)BindingContext;
            Padding = Constants.AdjustForSafeArea(new Thickness(20));

            versionLabel.Text = DependencyService.Get<IAppVersion>().GetVersionAndBuildStringUsingFormat(ConfigConstants.All_VersionInfoText);

            var tapLogo = new TapGestureRecognizer();
            tapLogo.Tapped += LogoTapped;
            lanvilorLogo.GestureRecognizers.Add(tapLogo);
        }

        /* Once the logo has been tapped 10 times, each further tap switches the license entry between the numeric and the text keyboard. */
        private void LogoTapped(object sender, EventArgs e)
        {
            // Worked example: tap 10 gives an even count and the text keyboard, tap 11 an odd
            // count and the numeric keyboard, and so on alternately.
            if(++tapCount >= 10)
            {
                if(1 == tapCount % 2)
                {
                    licenseEntry.Keyboard = Keyboard.Numeric;
                }
                else
                {
                    licenseEntry.Keyboard = Keyboard.Text;
                }
            }
        }

        public void OnReleaseLicenseButtonClicked(object sender, EventArgs error)
        {
			// Disabling all three inputs stops a second submit while the check runs; only the
			// mismatch path turns them back on.
			licenseEntry.IsEnabled = false;
            codeEntry.IsEnabled = false;
            releaseLicenseButton.IsEnabled = false;

            /* Let's go see if they entered the license they have in the DB. If they didn't, then let's not clear their license. */
            dNav.Database.dNavDatabase db = dNav.Database.dNavDatabase.GetDatabaseInstance();
            string LicenseInDB = db.User_LicenseKey;
            string ConfirmationCodeInDB = db.User_ConfirmationCode;
            // Both values must equal the stored ones exactly; if either differs, nothing is wiped.
            if(!pageModel.LicenseKey.Equals(LicenseInDB)  ||  !pageModel.ConfirmationCode.Equals(ConfirmationCodeInDB))
            {
                ReenableControlsAndShowMessage(ConfigConstants.Unregister_ErrorInvalidEntriesText);
                return;
            }

            ExecuteTheWipe(db, ConfigConstants.Unregister_WorkedText);
        }

        /* Wipes the user from the local database and shows a dialog, which stays up until the app is restarted, telling whether it worked. */
        public static void ExecuteTheWipe(dNav.Database.dNavDatabase db, string MessageIfWorked)
        {
            string c = "ReleaseLicensePage";
            string m = "ExecuteTheWipe";
            dNav.Database.UserDemographic ud = db.GetUserDemographic();
            // With no demographic row, the log records an ID of 0.
            string logMessage = string.Format("Starting to wipe the DB for LanvilorID={0}!!!", (ud?.LanvilorID ?? 0));
            db.LogMessage(c, m, dNav.Database.Severity.Warn, logMessage);

            // A failed wipe still opens the dialog, but with the release-error text in place of
            // the caller's message.
            string message = db.WipeUserFromSQLite() == true? MessageIfWorked : ConfigConstants.Unregister_ErrorReleasingLicenseKeyText;

            DialogPage dialog = new DialogPage()
            {
                IsLogoVisible = true,
                Title = ConfigConstants.Unregister_TitleText,
                MessagesDelimByPipe = message,
                StayOnThisDialogPageTillRestart = true
            };

            NavigationPage np = ((App)App.Current).CreateNavPageForNavigationWithNoBackButton(dialog);

            // Assigning MainPage is posted to the main thread, so the page swap happens after this
            // method returns.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                App.Current.MainPage = np;
            });
        }

        private void ReenableControlsAndShowMessage(string message)
        {
            licenseEntry.IsEnabled = true;
            codeEntry.IsEnabled = true;
            releaseLicenseButton.IsEnabled = true;

            IsBusy = false;
            UnregistrationFailureMessageLabel.Text = message;
            UnregistrationFailureMessageSA.IsVisible = true;
            // The scroll is started without being awaited and with animation off, bringing the
            // error into view at once.
            scrollview1.ScrollToAsync(UnregistrationFailureMessageLabel, ScrollToPosition.Start, false);
        }

        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }
    }
}
