/*
 * Lists the demo scenarios the backend returns for the user's demo license level. After the user
 * picks one and confirms, it replaces the local insulin dosing function and patient history event
 * data with that scenario, then pops the navigation page. Each appearance disables the root page's
 * swipe gesture, fetches the list and rebuilds the table. The table then holds either one tappable
 * cell per scenario or a single disabled failure message. The tap handler and the set-up button
 * share one field holding the selected cell. SetMyNavigationPage must have been called before the
 * button is pressed, because the pop goes through that page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dNav.Common;
using dNav.Network;
using System.Threading.Tasks;
using dNav.Screens._NavStarter;

namespace dNav.Screens.Demo
{
    public class VALNORIODemoCell : TextCell
    {
        /// <summary>
        /// Carries the scenario the cell shows, so the set-up button can load its IDF and PHE
        /// lists.
        /// </summary>
        public ScenarioDTO Scenario;
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DemoPage : SitsOnEmptyBottomPageContentPage
    {
        NavigationPage navPageStartingWithEmptyBottomPage;

        VALNORIODemoCell selectedCell;

        public DemoPage()
        {
            InitializeComponent();

            Thickness leftRightPadding = new Thickness(4, 4, 4, 4);
            Padding = Constants.AdjustForSafeArea(leftRightPadding);

            // Placeholder row, shown until the fetch started in OnAppearing replaces the section's
            // contents.
            tableSection.Add(new TextCell { Text = "Getting demo scenarios...", IsEnabled = false });
        }

        public void SetMyNavigationPage(NavigationPage navigation)
        {
            navPageStartingWithEmptyBottomPage = navigation;
        }

        private void Cell_Tapped(object sender, EventArgs e)
        {
            SelectCell(sender as VALNORIODemoCell);
        }

        private void PopulateLocalDatabaseWithDemoData(VALNORIODemoCell fromCell)
        {
            // Clearing first means the tables hold only the scenario's data, not a mix with
            // earlier entries.
            App.Database.ClearIDFAndPHEHistories();
            TestHarness.PopulateUserIDFHistory(fromCell.Scenario.IDFs);
            TestHarness.PopulateUserPHEHistory(fromCell.Scenario.PHEs);
        }

        private void SelectCell(VALNORIODemoCell cell)
        {
            // Tapping the cell that is already selected toggles it off and disables the set-up
            // button; tapping another cell moves the 'selected' marker to that cell.
            if (cell == selectedCell)
            {
                //deselect
                selectedCell.Detail = "";
                selectedCell = null;
                setUpDemoDataButton.IsEnabled = false;
            }
            else
            {
                //get rid of detail from previous
                if (selectedCell != null)
                {
                    selectedCell.Detail = "";
                }

                //apply detail to new
                selectedCell = cell;
                selectedCell.Detail = "selected";
                selectedCell.DetailColor = ConfigConstants.All_NavBarBackgroundColor;


                setUpDemoDataButton.IsEnabled = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Not awaited, so the page appears with the placeholder while the scenario request is
            // still running.
            OnAppearingAsync();
        }

        private async Task OnAppearingAsync()
        {
            //disable swipe to come back
            (Xamarin.Forms.Application.Current as App).rootPage.IsGestureEnabled = false;

            IsBusy = true;
            ApiResponse<List<ScenarioDTO>> response = await BackendHelper.GetDemoScenariosByLevelAsync(App.Database.GetUserDemographic().LicenseLevelForDemoTestFunctionality);

            if (response.Success)
            {
                OnGetDemoScenariosSuccess(response.Result);
            }
            else
            {
                OnGetDemoScenarioFailed();
            }
        }

        private void OnGetDemoScenariosSuccess(List<ScenarioDTO> scenarioDTOs)
        {
            //turn off the "loading demo scenarios" message
            IsBusy = false;

            //build the cells
            tableSection.Clear();
            // Adds one cell per scenario, each with its own tap handler; the section was just
            // cleared, so no placeholder or rows from an earlier appearance remain.
            foreach (ScenarioDTO scenarioDTO in scenarioDTOs)
            {
                VALNORIODemoCell cell = new VALNORIODemoCell
                {
                    Text = scenarioDTO.Name,
                    Scenario = scenarioDTO
                };
                cell.Tapped += Cell_Tapped;
                tableSection.Add(cell);
            }

        }

        private void OnGetDemoScenarioFailed()
        {
            IsBusy = false;

            tableSection.Clear();
            tableSection.Add(new TextCell 
            { 
                Text = "Failed to get demo scenarios", 
                IsEnabled = false 
            });
        }

        async void OnSetUpDemoDataPressed(object sender, EventArgs e)
        {
            bool confirm = await DisplayAlert("Confirm Scenario", "Insulin Dosing Functions and Patient History Events will be reset and reloaded with the selected demo scenario.", "Ok", "Cancel");
            if (confirm)
            {
                if (selectedCell != null)
                {
                    PopulateLocalDatabaseWithDemoData(selectedCell);
                }
                // The pop runs on confirm even when no cell is selected; in that case the local
                // data is left unchanged.
                await navPageStartingWithEmptyBottomPage.PopAsync();
            }
            
        }

        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }
    }

    public class DemoPageModel
    {
         public  ObservableCollection<dNav.Database.DemoScenario> DemoScenarios { get; set; }

        public double ButtonFontSize
        {
            get { return ConfigConstants.All_ButtonsNotInE1to4FontSize; }
        }
    }

}
