using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static dNav.Common.Models.PushPrescriptionDTO;
using dNav.Common.Models;
using dNav.Database;
using dNav.Network;
using dNav.TitrationIntegrationHelper;
using dNav.Interfaces;

namespace dNav.Screens.Prescription
{
    public partial class ConfirmPrescriptionPage : ContentPage
    {
        private const int BIT = UserDTO.LOGBIT_ProcessPushedIDF;
        private readonly string CLASS = "ConfirmPrescriptionPage";
        NavigationPage navPageForPushedIDF;
        ConfirmPrescriptionPageModel pageModel;
        readonly string confirmationCode;
        readonly IDF idf;

        //prevents multiple clicks while a button handler is still running
        private bool _ButtonPressed;


        public ConfirmPrescriptionPage(IDF idf, string confirmationCode)
        {
            this.idf = idf;
            this.confirmationCode = confirmationCode;
            Initialize();
        }


        /// <summary>
        /// This constructor leaves idf null, so OnAppearing and both button handlers would
        /// dereference null.
        /// </summary>
        public ConfirmPrescriptionPage()
        {
            Initialize();
        }


        private void Initialize()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false); //Since this page is "interruptive", there is no back-nav possible. (Granted, it's technically "interrupting mid-flow" if user later lands on this page from a push notif - but we'll still go with our native UX rule here.)
            // The BindingContext is expected to be declared in XAML as a
            // ConfirmPrescriptionPageModel; if it is anything else, this cast throws.
            pageModel = ((ConfirmPrescriptionPageModel)BindingContext);
            pageModel.ConfirmationCodeEntry = confirmationCodeEntry;
            // The page model compares the typed entry against this code; it decides
            // IsPrescriptionVisible.
            pageModel.ValidConfirmationCode = this.confirmationCode;
            pageModel.CurrentPrescription = this.idf;
        }

        public void SetMyNavigationPage(NavigationPage navigation)
        {
            // Must be called before Help is pressed; HelpPressed pushes onto this navigation page
            // without a null check.
            navPageForPushedIDF = navigation;
        }

        /// <summary>
        /// This block prevents the user from manually going back with the option on 
        /// the phone when dNav has suspended/blocked the app back-directions by
        /// design. 
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            string msg = "BLOCKING hard back button";
            DBG_HEARTBEAT(msg);
            App.DB.LogInfoIf(BIT, CLASS, "OnBackButtonPressed(device back)", msg);
            // Returning true consumes the hardware back press, so the page can only be left
            // through Accept or Reject success.
            return true;
        }


        protected override void OnAppearing()
        {
            string methodName = "OnAppearing";
            base.OnAppearing();
            App.DB.LogDebugIf(BIT, CLASS, methodName, $"PushPrescription1up={idf.PushPrescription1up}");
        }


        //Prevents rapid-fire activations that would spawn multiple new dialog screens
        private async void HelpPressed(object sender, EventArgs e)
        {
            // This flag is shared with Accept and Reject, so Help is ignored while a post is in
            // flight, and the reverse.
            if (!_ButtonPressed)
            {
                _ButtonPressed = true;
                await navPageForPushedIDF.PushAsync(new DialogPage
                {
                    ContainingNavigation = navPageForPushedIDF,
                    Title = ConfigConstants.All_HelpTitle,
                    MessagesDelimByPipe = ConfigConstants.ConfirmIDF_HelpMsg,
                    MessageSpacingDelimByPipe = ConfigConstants.ConfirmIDF_HelpMsgTextAlign,
                    HasBackButton = true
                }, Constants.AnimatedTransitionsBetweenScreens);
                // Cleared once the push animation finishes, which allows Help to be opened again
                // after returning from the dialog.
                _ButtonPressed = false;
            }
        }


        private void ConfirmationCodeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Hides the keyboard when the confirmation code has been entered
            if (pageModel.IsPrescriptionVisible)
            {
                confirmationCodeEntry.Unfocus();
                DependencyService.Get<IKeyboardHelper>()?.HideKeyboard();
            }
        }


        //Prevents rapid-fire activations that would spawn multiple new dialog screens
        private async void OnAcceptPressed(object sender, EventArgs e)
        {
            //Prevent multiclick
            if (!_ButtonPressed)
            {
                // Set before the first await, so the button stays blocked during the database
                // write and the network post; taps arriving meanwhile fall through the check
                // above.
                _ButtonPressed = true;
                IsBusy = true;

                //register the phone the IDF was confirmed on, record the time locally, and add to db
                idf.AppFingrprint = App.AppFingerprint;
                idf.RowCreateDtmUTC_Phone = DateTime.UtcNow;
                // A year-1 DateTime here is DateTime.MinValue, the same value the success path
                // stores in SyncedToServerSaaSUTC.
                idf.RowUpdateDtmUTC_Phone = new DateTime(1, 1, 1);
                // The prescription is saved locally before the server post. On failure the page
                // stays open, and pressing Accept again keeps the row already stored.
                if (idf.LocalID == 0)
                    App.Database.AddIDF(idf);

                PushPrescriptionDTO dto = new PushPrescriptionDTO(idf)
                {
                    AcceptRejectUTC = DateTime.UtcNow,
                    ConfirmationCode = this.pageModel.ConfirmationCode,
                    Accept = true
                };
                ApiResponse resp = await BackendHelper.AttemptPostPrescriptionAsync(App.Database.GetUserDemographic().LanvilorID,
                                                                                                 idf.PushPrescription1up,
                                                                                                 dto);
                if (resp.Success)
                    OnPostPrescriptionSuccess(dto, idf);
                else
                    OnPostPrescriptionFailure(idf);

                // Only reached after the post returns. If the post or the demographic lookup
                // throws, this flag is never cleared and both Accept and Reject stay blocked on
                // this page.
                _ButtonPressed = false;
            }
        }


        //Prevents rapid-fire activations that would spawn multiple new dialog screens
        private async void OnRejectPressed(object sender, EventArgs e)
        {
            //Prevent multiclick
            if (!_ButtonPressed)
            {
                _ButtonPressed = true;
                IsBusy = true;

                // Reject sends the code passed into the constructor, while Accept sends the code
                // held by the page model.
                PushPrescriptionDTO dto = new PushPrescriptionDTO(idf)
                {
                    AcceptRejectUTC = DateTime.UtcNow,
                    ConfirmationCode = confirmationCode,
                    Accept = false
                };
                ApiResponse resp = await BackendHelper.AttemptPostPrescriptionAsync(App.Database.GetUserDemographic().LanvilorID,
                                                                                                 idf.PushPrescription1up,
                                                                                                 dto);
                if (resp.Success)
                    OnPostPrescriptionSuccess(dto, idf);
                else
                    OnPostPrescriptionFailure(idf);

                _ButtonPressed = false;
            }
        }


        private void OnPostPrescriptionSuccess(PushPrescriptionDTO pushedPrescription, IDF idf)
        {
            string methodName = "OnPostPrescriptionSuccess";
            IsBusy = false;

            //Update the local DB with the confirmed prescription values. 
            //There may be some confirmations that are rejected and should be left
            //alone rather than updated.
            if (pushedPrescription.Accept)
            {
                idf.SyncedToServerUTC = DateTime.UtcNow;
                // For cloud titration, the MinValue timestamp marks the prescription as not yet
                // sent to the SaaS side.
                if (App.Database.GetUserDemographic().TitrationLocation == TitrationLocation.InCloud)
                    idf.SyncedToServerSaaSUTC = DateTime.MinValue;

                App.Database.UpdateIDF(idf);
                App.DB.LogDebugIf(BIT, CLASS, methodName, $"Success sending PushPrescreption1up={idf.PushPrescription1up}");
            }

            ((App)Application.Current).RestoreMasterDetailPageToMainPage("ConfirmPrescription," + (pushedPrescription.Accept ? "Accepted" : "Rejected"));
            DBG_HEARTBEAT("Exiting heartbeat - as confirmed prescription is being left");
            App.DB.LogDebugIf(UserDTO.LOGBIT_TrackIsHeartbeatRunning, CLASS, methodName, $"Set App.IsHeartbeatRunning=false");

            // Cleared only after navigating back to the main page; failure keeps the heartbeat
            // state unchanged.
            App.IsHeartbeatRunning = false;
        }


        private void OnPostPrescriptionFailure(IDF idf)
        {
            // The page stays on screen with the code still entered, so the user can retry.
            IsBusy = false;
            App.DB.LogWarnIf(BIT, CLASS, "OnPostPrescriptionFailure", $"Staying here b/c error sending PushPrescreption1up={idf.PushPrescription1up}");
        }


        /// <summary>
        /// Empty hook; calls to it have no effect.
        /// </summary>
        private void DBG_HEARTBEAT(string stepName) { }


        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            Xamarin.Essentials.Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }
    }
}
