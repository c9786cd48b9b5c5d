/*
 * ContentPage base that, on first appearance, inserts an EmptyBottomPage beneath itself in the
 * navigation stack and routes the device back button to the App's restore of the main page.
 */
using Xamarin.Forms;

namespace dNav.Screens._NavStarter
{
    public class SitsOnEmptyBottomPageContentPage : ContentPage
    {
        /// <summary>
        /// Limits the insertion to once per instance, since OnAppearing runs again each time the
        /// page reappears.
        /// </summary>
        bool _didInsertEmptyBottomPage;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!_didInsertEmptyBottomPage)
            {
                var emptyBottomPage = new EmptyBottomPage(this);
                this.Navigation.InsertPageBefore(emptyBottomPage, this);
                _didInsertEmptyBottomPage = true;
            }
        }


        #region DeviceBackButton/OnBackButtonPressed
        protected override bool OnBackButtonPressed()
        {
            ((App)App.Current).RestoreMasterDetailPageToMainPage(nameof(SitsOnEmptyBottomPageContentPage) + "-subclassed DeviceBackButton");
            // Always return true cuz we handle everything ourselves!
            return true;
        }
        #endregion /DeviceBackButton/OnBackButtonPressed
    }
}
