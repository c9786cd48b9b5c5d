using System;
using dNav.Database;
using dNav.Common.Models;
using dNav.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dNav.TitrationIntegrationHelper;

namespace dNav.Screens.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// Cast from the BindingContext the XAML creates; supplies the titles and font size for the
        /// rows built in code.
        /// </summary>
        private readonly MenuPageModel pageModel;
        private readonly RootPage myRootPage; //can be null, but should be set and should have an open method on it, 
                                                      //and if root page sends null set to null, otherwise someone
                                                      //can sneakily tell the menu to force a page to open in a 
                                                      //way that bypasses entry checking.
        private static int tapCount = 0;
        /// <summary>
        /// Per-instance position in the VersionTapped cycle; it runs from 0 to 3 and is reset at 3.
        /// </summary>
        private int versionLabelState = 0;

        private string GetVersionAndBuildString()
        {
            // Resolved on each call from the platform's registered implementation, which fills in
            // the shared format template.
            IAppVersion appVersion = DependencyService.Get<IAppVersion>();
            return appVersion.GetVersionAndBuildStringUsingFormat(ConfigConstants.All_VersionInfoText);
        }


        public MenuPage(RootPage theRootPageWithOpenXxxPageMethodsOnIt)
        {
            InitializeComponent();
            // Must come after InitializeComponent, because the XAML sets the BindingContext this
            // cast reads.
            pageModel = (MenuPageModel)BindingContext;
            Padding = ConfigConstants.Menu_PagesWith0PagePadding;
            versionLabel.Text = GetVersionAndBuildString();
            var VersionGesture = new TapGestureRecognizer();
            VersionGesture.Tapped += VersionTapped;
            versionLabel.GestureRecognizers.Add(VersionGesture);

            // A nonzero AND means at least one scenario bit is set; the set-time row below uses
            // the same test, so the two rows appear together or not at all.
            if ((App.Database.GetUserDemographic().LicenseLevelForDemoTestFunctionality & UserDTO.SCENARIO_BITS_IN_LICENSE_LEVEL) > 0) //only if supposed to have demo/test functionality
            {
                ViewCell idemo = new ViewCell
                {
                    View =
                        new Label
                        {
                            Text = pageModel.DemoTestTitle, FontSize = pageModel.MenuItemsFontSize,
                            Margin = new Thickness(20, 0), VerticalOptions = LayoutOptions.Center
                        }
                };

                idemo.Tapped += DemoTapped;
                // Rows are appended after whatever Options already holds, so the demo row lands
                // before the set-time row.
                Options.Add(idemo);
            }

           // Check if Set time should be visible under the menu
            if ((App.Database.GetUserDemographic().LicenseLevelForDemoTestFunctionality & UserDTO.SCENARIO_BITS_IN_LICENSE_LEVEL) > 0) //only if supposed to have demo/test functionality
            {

                ViewCell settime = new ViewCell
                {
                    View =
                        new Label
                        {
                            Text = pageModel.SetTimeTitle, FontSize = pageModel.MenuItemsFontSize,
                            Margin = new Thickness(20, 0), VerticalOptions = LayoutOptions.Center
                        }
                };

                settime.Tapped += SetTimeTapped;
                Options.Add(settime);
            }
            
            // Assigned last; every tap handler checks it for null and does nothing when no root
            // page was given.
            myRootPage = theRootPageWithOpenXxxPageMethodsOnIt;
        }

        private void PrescriptionTapped(object sender, EventArgs e)
        {
  
            if (myRootPage != null)
            {
                myRootPage.OpenPrescriptionPage();
            }
        }

        private void LogbookTapped(object sender, EventArgs e)
        {

          
            if (myRootPage != null)
            {
                myRootPage.OpenLogbookPage();
            }
           
        }

        private void UserProfileTapped(object sender, EventArgs e)
        {
   
            if (myRootPage != null)
            {
                myRootPage.OpenUserProfilePage();
            }
        }

        private void SettingsTapped(object sender, EventArgs e)
        {
   
            if (myRootPage != null)
            {
                myRootPage.OpenSettingsPage();
            }
        }

        private void TitrationScheduleTapped(object sender, EventArgs e)
        {
            if (myRootPage != null)
            {
                myRootPage.OpenTitrationSchedulePage();
            }
        }

        private void AboutTapped(object sender, EventArgs e)
        {
            if (myRootPage != null)
            {
                myRootPage.OpenAboutPage();
            }
        }

        private void DemoTapped(object sender, EventArgs e)
        {
            if (myRootPage != null)
            {
                myRootPage.OpenDemoPage();
            }
        }

        private void SetTimeTapped(object sender, EventArgs e)
        {
            if (myRootPage != null)
            {
                // Gated on the root page like the other handlers, but the dialog itself is shown
                // through the platform data service.
                IDataService dataService = DependencyService.Get<IDataService>();
                dataService.OpenSetTimeDialog();
            }
        }

        private void VersionTapped(object obj, EventArgs e)
        {
            // Taps one to nine are only counted; from the tenth tap on, each tap advances the
            // label by one step.
            if (++tapCount<10)
                return;

            while (true)
            {
                // Post-increment: the case matched is the old state, so the next tap shows the
                // following entry.
                switch (versionLabelState++)
                {
                    default:
                        return;
                    case 0:
                        versionLabel.Text = GetVersionAndBuildString();
                        return;
                    case 1:
                        versionLabel.Text = ConfigConstants.About_Copyright;
                        return;
                    case 2:
                        versionLabel.Text = dNavDatabase.GetDatabaseInstance()?.GetWebServiceEndpointsConfig()?.BackendWebServiceAPI ?? "ws endpoint not set";
                        return;
                    case 3:
                        // Example: when TitrationLocation is not InCloud, state 3 resets to 0 and
                        // breaks out of the switch, and the loop then runs case 0 at once, so that
                        // tap shows the version string and the cycle has three entries instead of
                        // four.
                        versionLabelState = 0;
                        if (App.Database.GetUserDemographic().TitrationLocation == TitrationLocation.InCloud)
                        {
                        versionLabel.Text = dNavDatabase.GetDatabaseInstance()?.GetWebServiceEndpointsConfig()?.SaaSWebServiceAPI ?? "saas endpoint not set";
                        return;
                        }
                        break;
                }
            }
        }
    }
}
