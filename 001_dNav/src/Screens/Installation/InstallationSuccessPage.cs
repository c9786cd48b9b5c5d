/*
 * Shows the result screen after an install or upgrade and holds the user on it. The constructor
 * loads the XAML, takes the page model from the binding context, passes in the prior build number
 * and success flag, and logs the bound values. OnAppearing starts a 3-second delay without waiting
 * for it. The hardware back button is swallowed, and the navigation stack is logged each time it
 * is pressed.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dNav.Database;

namespace dNav.Screens.Installation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstallationSuccessPage : ContentPage
    {
		private readonly InstallationPageModel installPageModel;
        private readonly string CLASS = "InstallationSuccessPage";

        public InstallationSuccessPage(int upgradedFromBuild, bool successfulInstall)
        {
            string METHOD = "InstallationSuccessPage";
            dNavDatabase dNavDb = dNavDatabase.GetDatabaseInstance();
            dNavDb.LogDebug(CLASS, METHOD, $"upgradedFromBuild={upgradedFromBuild}, successfulInstall={successfulInstall}");
            InitializeComponent();
            // The binding context comes from the page's XAML, so it can only be read after
            // InitializeComponent; a context of any other type makes this cast throw.
            this.installPageModel = (InstallationPageModel)this.BindingContext;
            this.installPageModel.UpgradedFromThisBuild = upgradedFromBuild;
            this.installPageModel.UpgradeSuccessful = successfulInstall;

            // A uniform 20-unit margin, passed through the safe-area adjustment.
            this.Padding = Constants.AdjustForSafeArea(new Thickness(20));
            dNavDb.LogDebug(CLASS, METHOD, $"Binding on ImageName=" + this.installPageModel.ImageName);
            dNavDb.LogDebug(CLASS, METHOD, $"Binding on LabelsFontSize={this.installPageModel.LabelsFontSize}");
            dNavDb.LogDebug(CLASS, METHOD, $"Binding on InstallOrUpgradeMessageText=" + this.installPageModel.InstallOrUpgradeMessageText);
        }

        protected override void OnAppearing()
        {
            string METHOD = "OnAppearing";
            dNavDatabase dNavDb = dNavDatabase.GetDatabaseInstance();
            dNavDb.LogDebug(CLASS, METHOD, "got to the OnAppearing!");

            base.OnAppearing();

            // Short delay so the user can see the result before proceeding on
            TransitionToHomeAfterDuration(3000);
        }

        /// <summary>
        /// Being async void, this returns to OnAppearing at the first await, so the page appears
        /// without waiting for the 3000 ms delay.
        /// </summary>
        private async void TransitionToHomeAfterDuration(int millis)
        {
            await Task.Delay(millis); // give user time to see the result screen
        }

        protected override bool OnBackButtonPressed()
        {
            string METHOD = "OnBackButtonPressed(device back)";
            // The stack description is built on every press, just for this log line.
            string detail = "BLOCKING hard button, Current stack: " + GetNamesOfCurrentStackOfPages();
            App.DB.LogDebug(CLASS, METHOD, detail);
            // If we want to do the usual back-button behavior, use Navigation method popping off the top: Navigation.PopAsync!

            // This blocks the back button, so we don't get kicked back to the loading screen or somewhere else
            return true;
        }

        /// <summary>
        /// For a NavigationPage with two pages this yields "MainPage type … (RootPage=…) w/2 pages:
        /// 0=… 1=…". The cast throws if the running application is not AppDoInstall.
        /// </summary>
        private string GetNamesOfCurrentStackOfPages()
        {
            Page mainpage = ((AppDoInstall)Xamarin.Forms.Application.Current).MainPage;
            if (mainpage == null)
            {
                return "no pages on Xamarin MainPage";
            }

            string retVal;

            NavigationPage rootPage = mainpage as NavigationPage;
            if (rootPage != null)
            {
                // rootPage and mainpage are the same object, so the count and the loop below read
                // the same stack.
                int numPages = rootPage.Navigation.NavigationStack.Count;
                Page localRootPage = ((NavigationPage)mainpage).RootPage;

                retVal = $"MainPage type {mainpage.GetType().FullName} {(localRootPage == null ? "" : "(RootPage=" + localRootPage.GetType().FullName + ") ")}w/{numPages} pages:";
                for (int i = 0; i < numPages; i++)
                {
                    Page page = mainpage.Navigation.NavigationStack[i];
                    retVal += $" {i}={page.GetType().FullName}";
                }
            }
            else
            {
                // Any other kind of main page is reported by its type name only.
                retVal = "GetNamesOfCurrentStackOfPages() does not recognize MainPage as NavigationPage. Type=" + mainpage.GetType().FullName;
            }
            return retVal;
        }
    }
} // end namespace dNav.Screens.Installation
