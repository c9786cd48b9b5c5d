/*
 * Placeholder page with the app background and title; whenever it appears, it calls the App's
 * timer-based restore of the master-detail main page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dNav.Screens._NavStarter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmptyBottomPage : ContentPage
    {
        public EmptyBottomPage (ContentPage actualFirstPage)
		{
			InitializeComponent ();

            BackgroundColor = ConfigConstants.All_BackgroundColor;

            Title = "d-Nav";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ((App)App.Current).RestoreMasterDetailPageToMainPageUsingTimer(nameof(EmptyBottomPage) + "-OnAppearing");
        }
    }
}
