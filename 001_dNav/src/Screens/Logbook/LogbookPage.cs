using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dNav.Screens._NavStarter;

namespace dNav.Screens.Logbook
{
    public partial class LogbookPage : SitsOnEmptyBottomPageContentPage

    {
        // Some pages have a parent (like nav,fixes) and some do not (help). We need to know
        // the parent page or we won't push the help from the correct page (that triggered it)
        private NavigationPage navPageStartingWithEmptyBottomPage;  
        private readonly LogbookPageModel _pageModel;

        private bool _buttonPressed;  // Prevents us doing more button push code when busy

        public LogbookPage()
        {
            InitializeComponent();
            Padding = ConfigConstants.Menu_PagesWith0PagePadding;
            // The model is created by the XAML BindingContext, so this cast only works after
            // InitializeComponent has run.
            _pageModel = (LogbookPageModel)this.BindingContext;
        }

        /// <summary>
        /// Must be called before help is pressed, or HelpPressed pushes onto a null navigation
        /// page.
        /// </summary>
        public void SetMyNavigationPage(NavigationPage navigation)
        {
            navPageStartingWithEmptyBottomPage = navigation;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Disable the swipe back to the root page
            //  If we don't do this then there is a bug that when you switch to another page from the menu and 
            //  go back to root by swiping, the next time you go back to the root page from elsewhere by pressing back
            //  button that the root page is blank and doesn't load. Presumably something is getting out-of-whack!
            ((App)App.Current).rootPage.IsGestureEnabled = false;

        }

        private async void HelpPressed(object sender, EventArgs e)
        {
            // Guards against a double tap pushing the help page twice while the first push is
            // still animating; the flag is cleared only after PushAsync completes.
            if (!_buttonPressed)
            {
                _buttonPressed = true;
                var dialogPage = new DialogPage
                {
                    ContainingNavigation = navPageStartingWithEmptyBottomPage,
                    Title = ConfigConstants.All_HelpTitle,
                    MessagesDelimByPipe = ConfigConstants.Logbook_HelpMsg,
                    HasBackButton = true
                };
                await navPageStartingWithEmptyBottomPage.PushAsync(dialogPage, Constants.AnimatedTransitionsBetweenScreens);
                _buttonPressed = false;
            }

        }

        private void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Runs for every selection, including the programmatic reset to null at the end, so
            // the null check keeps that second call from casting nothing. Only the row flagged
            // IsMoreButton loads more entries.
            if (((ListView)sender).SelectedItem != null && 
                ((Entry)((ListView)sender).SelectedItem).IsMoreButton == true)
            {
                _pageModel.AddRows(ConfigConstants.Logbook_NumToAddEachTime);
            }
            ((ListView)sender).SelectedItem = null;
        }
    }

}
