/*
 * Builds the app's root flyout page. The detail side is a styled NavigationPage rooted at
 * HomePage, also published through the static RootNavigation; the master side is a MenuPage given
 * this RootPage. Each Open method closes the flyout, sets App.IsInHamburgerMenuScreen and logs
 * under a tracking bit. It then wraps a new screen in a navigation page built by App and replaces
 * the application's MainPage with it on the main thread.
 */
using dNav.Common.Models;
using dNav.Screens.About;
using dNav.Screens.Demo;
using dNav.Screens.Home;
using dNav.Screens.Logbook;
using dNav.Screens.Prescription;
using dNav.Screens.Settings;
using dNav.Screens.TitrationSchedule;
using dNav.Screens.UserProfile;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace dNav.Screens.Menu
{
	/// <summary>
	/// This app uses a MasterDetailPage to display either 'MenuPage' (left side, the hamburger
	/// menu) or the 'Detail' (the right side, here it's a NavigationPage containing HomePage,
	/// to support navigation to other pages).
	/// 
	/// This is the root navigation for this app.
	/// </summary>
	public class RootPage : MasterDetailPage
	{
		private readonly MenuPage menuPage;
		/// <summary>
		/// Detail-side navigation stack; the same instance is stored in RootNavigation.
		/// </summary>
		public readonly NavigationPage _navigation;
		/// <summary>
		/// Re-entry guard for the Open methods; it is raised and cleared within one call, once the
		/// MainPage swap has been handed to MainThread.
		/// </summary>
		private bool isNavigating;

		/// <summary>
		/// Static so other code can reach the current root stack; each RootPage construction
		/// overwrites it, so only the latest instance is kept.
		/// </summary>
		public static NavigationPage RootNavigation { get; private set; }

		private static readonly string CLASS = "RootPage";
		/// <summary>
		/// Gates the debug entries of every Open method except OpenDemoPage, which logs under
		/// DEMO_BIT.
		/// </summary>
		private static readonly int BIT = UserDTO.LOGBIT_TrackInHamburgerScreen;
		private static readonly int DEMO_BIT = UserDTO.LOGBIT_TestDemoUse;
		private static readonly string INTO_HAMBURGER_SCREEN = "Hamburger screen used";

		public RootPage()
		{
			var method = "RootPage ctor";
			var bit = UserDTO.LOGBIT_TrackRootNavigation;

			var homePage = new HomePage();
			_navigation = new NavigationPage(homePage)
			{
				BackgroundColor = ConfigConstants.All_BackgroundColor,
				BarBackgroundColor = ConfigConstants.All_NavBarBackgroundColor,
				BarTextColor = ConfigConstants.All_NavBarTextColor
			};

			// A non-null value means an earlier RootPage already ran this constructor; the page
			// names on the old stack are logged as a warning before it is replaced.
			if (RootNavigation != null)
			{
				var prevNav = RootNavigation;
				var logMsg = "Changing RootNavigation (usually b/c license disabled and then reenabled), was " +
				             ((App)Xamarin.Forms.Application.Current).GetNamesOfCurrentStackOfPagesOnThisNavigation(prevNav);
				App.DB.LogWarnIf(bit, CLASS, method, logMsg);
			}

			RootNavigation = _navigation;

			// Detail is assigned before the MenuPage is built and set as Master; the MenuPage is
			// handed this instance.
			Detail = _navigation;

			menuPage = new MenuPage(this);
			Master = menuPage;
		}

		public void OpenPrescriptionPage()
		{
			// The flyout is closed first, so it hides even when isNavigating skips the navigation
			// below.
			IsPresented = false;

			if (!isNavigating)
			{
				isNavigating = true;
				// Set to true here; nothing in this class sets it back to false.
				App.IsInHamburgerMenuScreen = true;
				App.DB.LogDebugIf(BIT, CLASS, "OpenPrescriptionPage, App.IsInHamburgerMenuScreen=true", INTO_HAMBURGER_SCREEN);
				var navPage = new PrescriptionPage();
				// App builds the navigation page around the new screen, and the screen is then
				// given that page as its own.
				var navigation = ((App)Xamarin.Forms.Application.Current).CreateNavPageForEmptyBottomPageNavigation(navPage);
				navPage.SetMyNavigationPage(navigation);
				// MainThread runs the swap at once when already on the main thread and otherwise
				// queues it there; either way the whole MainPage is replaced, so this RootPage and
				// its HomePage stack stop being shown.
				MainThread.BeginInvokeOnMainThread(() => { ((App)Xamarin.Forms.Application.Current).MainPage = navigation; });
				isNavigating = false;
			}
		}

		public void OpenLogbookPage()
		{
			IsPresented = false;

			if (!isNavigating)
			{
				isNavigating = true;
				// Same sequence as OpenPrescriptionPage, with LogbookPage as the new screen.
				App.IsInHamburgerMenuScreen = true;
				App.DB.LogDebugIf(BIT, CLASS, "OpenLogbookPage, App.IsInHamburgerMenuScreen=true", INTO_HAMBURGER_SCREEN);
				var navPage = new LogbookPage();
				var navigation = ((App)Xamarin.Forms.Application.Current).CreateNavPageForEmptyBottomPageNavigation(navPage);
				navPage.SetMyNavigationPage(navigation);
				MainThread.BeginInvokeOnMainThread(() => { ((App)Xamarin.Forms.Application.Current).MainPage = navigation; });
				isNavigating = false;
			}
		}

		public void OpenUserProfilePage()
		{
			IsPresented = false;

			if (!isNavigating)
			{
				isNavigating = true;
				App.IsInHamburgerMenuScreen = true;
				App.DB.LogDebugIf(BIT, CLASS, "OpenUserProfilePage, App.IsInHamburgerMenuScreen=true", INTO_HAMBURGER_SCREEN);
				var navPage = new UserProfilePage();
				var navigation = ((App)Xamarin.Forms.Application.Current).CreateNavPageForEmptyBottomPageNavigation(navPage);
				navPage.SetMyNavigationPage(navigation);
				MainThread.BeginInvokeOnMainThread(() => { ((App)Xamarin.Forms.Application.Current).MainPage = navigation; });
				isNavigating = false;
			}
		}

		public void OpenSettingsPage()
		{
			IsPresented = false;

			if (!isNavigating)
			{
				isNavigating = true;
				App.IsInHamburgerMenuScreen = true;
				App.DB.LogDebugIf(BIT, CLASS, "OpenSettingsPage, App.IsInHamburgerMenuScreen=true", INTO_HAMBURGER_SCREEN);
				var navPage = new SettingsPage();
				var navigation = ((App)Xamarin.Forms.Application.Current).CreateNavPageForEmptyBottomPageNavigation(navPage);
				navPage.SetMyNavigationPage(navigation);
				MainThread.BeginInvokeOnMainThread(() => { ((App)Xamarin.Forms.Application.Current).MainPage = navigation; });
				isNavigating = false;
			}
		}

		public void OpenTitrationSchedulePage()
		{
			IsPresented = false;

			if (!isNavigating)
			{
				isNavigating = true;
				App.IsInHamburgerMenuScreen = true;
				App.DB.LogDebugIf(BIT, CLASS, "OpenTitrationSchedulePage, App.IsInHamburgerMenuScreen=true", INTO_HAMBURGER_SCREEN);
				var navPage = new TitrationSchedulePage();
				var navigation = ((App)Xamarin.Forms.Application.Current).CreateNavPageForEmptyBottomPageNavigation(navPage);
				// Unlike the other Open methods, SetMyNavigationPage is not called on this screen
				// before the swap.
				MainThread.BeginInvokeOnMainThread(() => { ((App)Xamarin.Forms.Application.Current).MainPage = navigation; });
				isNavigating = false;
			}
		}

		public void OpenAboutPage()
		{
			IsPresented = false;

			if (!isNavigating)
			{
				isNavigating = true;
				App.IsInHamburgerMenuScreen = true;
				App.DB.LogDebugIf(BIT, CLASS, "OpenAboutPage, App.IsInHamburgerMenuScreen=true", INTO_HAMBURGER_SCREEN);
				var navPage = new AboutPage();
				var navigation = ((App)Xamarin.Forms.Application.Current).CreateNavPageForEmptyBottomPageNavigation(navPage);
				navPage.SetMyNavigationPage(navigation);
				MainThread.BeginInvokeOnMainThread(() => { ((App)Xamarin.Forms.Application.Current).MainPage = navigation; });
				isNavigating = false;
			}
		}

		public void OpenDemoPage()
		{
			IsPresented = false;

			if (!isNavigating)
			{
				isNavigating = true;
				App.IsInHamburgerMenuScreen = true;
				// Demo use is logged under DEMO_BIT with its own message instead of BIT and
				// INTO_HAMBURGER_SCREEN.
				App.DB.LogDebugIf(DEMO_BIT, CLASS, "OpenDemoPage, App.IsInHamburgerMenuScreen=true", "Using the demo/test function");
				var navPage = new DemoPage();
				var navigation = ((App)Xamarin.Forms.Application.Current).CreateNavPageForEmptyBottomPageNavigation(navPage);
				navPage.SetMyNavigationPage(navigation);
				MainThread.BeginInvokeOnMainThread(() => { ((App)Xamarin.Forms.Application.Current).MainPage = navigation; });
				isNavigating = false;
			}
		}
	}
}
