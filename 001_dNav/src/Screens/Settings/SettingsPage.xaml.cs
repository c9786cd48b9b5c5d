/*
 * Code-behind for the settings screen: it takes its page model from the XAML binding context and
 * initializes it. Help pushes a dialog page and Save pops back, both through the NavigationPage
 * that SetMyNavigationPage must supply before either button is pressed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using dNav.Screens._NavStarter;

namespace dNav.Screens.Settings
{
    public partial class SettingsPage : SitsOnEmptyBottomPageContentPage
    {
        private NavigationPage navPageStartingWithEmptyBottomPage;
        private readonly SettingsPageModel settingsPageModel;
        private bool isNavigating = false;

        public SettingsPage()
        {
            InitializeComponent();
            // The cast relies on the XAML setting BindingContext, so it must come after
            // InitializeComponent.
            settingsPageModel = (SettingsPageModel)BindingContext;
            settingsPageModel.Initialize();
        }

        public void SetMyNavigationPage(NavigationPage navigation)
        {
            navPageStartingWithEmptyBottomPage = navigation;
        }

        private async void HelpPressed(object sender, EventArgs e)
        {
            DialogPage helpPage = new DialogPage()
            {
                ContainingNavigation = navPageStartingWithEmptyBottomPage,
                Title = ConfigConstants.All_HelpTitle,
                MessagesDelimByPipe = ConfigConstants.Settings_HelpMsg,
                HasBackButton = true
            };

            await navPageStartingWithEmptyBottomPage.PushAsync(helpPage, Constants.AnimatedTransitionsBetweenScreens);
        }

        protected async void OnSavePressed(object sender, EventArgs e)
        {
            // The flag and the disabled button stop a repeated tap from saving or popping twice
            // while the pop is awaited.
            if (!isNavigating)
            {
                isNavigating = true;
                btnSave.IsEnabled = false;
                // If the save fails, the page stays open and the button is enabled again.
                if (settingsPageModel.SaveWorked())
                {
                    await navPageStartingWithEmptyBottomPage.PopAsync();
                }

                isNavigating = false;
                btnSave.IsEnabled = true;
            }
        }

        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            // Vibrates on press-down, so feedback comes before the click handler runs.
            Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }
    }
}
