/*
 * Runs the app in install mode: on start it checks the database and shows either an error dialog
 * or the installation page as the whole app. Each screen is wrapped in a navigation page with
 * shared colors and set as MainPage on the main thread. Every page appearing or disappearing is
 * written to the database debug log, but only while the database is healthy.
 */
using Xamarin.Forms;
using dNav.Database;
using Xamarin.Essentials;
using dNav.Screens.Installation;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using dNav.Screens;

namespace dNav;

public partial class AppDoInstall : Xamarin.Forms.Application
{
    // -------------------------------------------------------------------
    public NavigationPage CreateNavPageForNavigationWithNoBackButton(ContentPage realPage)
    // -------------------------------------------------------------------
    {
        // The given page becomes the root of a new navigation stack, so there is no earlier page
        // to go back to; the background and bar colors come from ConfigConstants so every screen
        // in this app looks the same.
        NavigationPage navPage = new NavigationPage(realPage);
        navPage.BackgroundColor = ConfigConstants.All_BackgroundColor;
        navPage.BarTextColor = ConfigConstants.All_NavBarTextColor;
        navPage.BarBackgroundColor = ConfigConstants.All_NavBarBackgroundColor;
        return navPage;
    }

    /// <summary>
    /// Class-name tag passed to LogDebug so log entries can be traced to this class.
    /// </summary>
    static readonly string CLASS = "AppDoInstall";
    readonly string APPEAR = "APPEAR";
    readonly string DISAPPEAR = "DISAPPEAR";
    readonly string SHOWME = "**************************** PAGE FLOW ******************";

    public AppDoInstall()
    {
        InitializeComponent();
        // Subscribing in the constructor sends every page shown or hidden during the app's
        // lifetime through the two handlers below.
        PageAppearing += OnPageAppearing;
        PageDisappearing += OnPageDisappearing;
    }

    // -------------------------------------------------------------------
    protected override void OnStart()
    // -------------------------------------------------------------------
    {
        string methodName = "OnStart";

        // Order matters: the short-circuit test means IsSQLiteDatabaseFileHealthy is never read on
        // a null App.DB, and the endpoint is only checked once the database is known to be usable.
        if (App.DB == null || !App.DB.IsSQLiteDatabaseFileHealthy)
        {
            // ------------------------------------
            // DB is not available
            // Bring up our own diaglog to show
            // The Diaglog will be our entire app 
            // ------------------------------------
            DialogPage dialogPage = new DialogPage()
            {
                Title = ConfigConstants.Install_ErrorStarting,
                MessagesDelimByPipe = ConfigConstants.Install_DBNotAvailable,
            };
            NavigationPage navPage = CreateNavPageForNavigationWithNoBackButton(dialogPage);
            // Posting the MainPage assignment to the main thread keeps the UI change on the UI
            // thread, whichever thread OnStart runs on.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                 MainPage = navPage;
            });
        }
        else if (dNavDatabase.BackendWebServiceEndpoint.Length > 0)
        {
            // --------------------------------------------------
            // It appears that the database is already configured
            // This should never happen
            // Stop the user in their tracks!
            // Bring up our own diaglog to show
            // The Diaglog will be our entire app 
            // --------------------------------------------------
            DialogPage dialogPage = new DialogPage()
            {
                Title = ConfigConstants.Install_ErrorStarting,
                MessagesDelimByPipe = ConfigConstants.Install_DBAppearsConfiguredAlready,
            };
            NavigationPage navPage = CreateNavPageForNavigationWithNoBackButton(dialogPage);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                MainPage = navPage;
            });
        }
        else
        {
            Stopwatch perfWatch = new Stopwatch();
            perfWatch.Start();
            // The base OnStart is only called on this path; the two error paths skip it.
            base.OnStart();

            // -------------------------------------
            // Bring up the Install page regardless
            // -------------------------------------
            InstallationPage installationPage = new InstallationPage();
            NavigationPage navPage = CreateNavPageForNavigationWithNoBackButton( installationPage );
            // Hands the installation page the navigation page that wraps it, so it works with the
            // same navigation stack that becomes MainPage.
            installationPage.SetMyNavigationPage(navPage);
            dNavDatabase.GetDatabaseInstance().LogDebug(CLASS, methodName, "Set MainPage=InstallationPage");
            MainThread.BeginInvokeOnMainThread(() =>
            {
                MainPage = navPage;
            });
            perfWatch.Stop();
        }
    }

    // -------------------------------------------------------------------
    protected override void OnSleep()
    // -------------------------------------------------------------------
    {
    }

    // -------------------------------------------------------------------
    protected override void OnResume()
    // -------------------------------------------------------------------
    {
    }

    // -------------------------------------------------------------------
    public void OnPageAppearing(object sender, Xamarin.Forms.Page page)
    // -------------------------------------------------------------------
    {
        // Logs the runtime type name of the page, for example "InstallationPage" when the install
        // screen is shown.
        DBG_PAGEFLOW("OnPageAppearing", APPEAR, page.GetType().Name);
    }

    // -------------------------------------------------------------------
    public void OnPageDisappearing(object sender, Xamarin.Forms.Page page)
    // -------------------------------------------------------------------
    {
        DBG_PAGEFLOW("OnPageDisappearing", DISAPPEAR, page.GetType().Name);
    }

    // -------------------------------------------------------------------
    private void DBG_PAGEFLOW(string method,
                                string doWhat,
                                string msg)
    // -------------------------------------------------------------------
    {
        // Page events also fire when the error dialog is shown, so the database is checked each
        // time and events are silently dropped when it is missing or unhealthy, rather than
        // failing.
        dNavDatabase db = dNavDatabase.GetDatabaseInstance();
        if (db != null && db.IsSQLiteDatabaseFileHealthy)
        {
            // The entry is tagged with CLASS and the handler name, and its text is the page type
            // name.
            db.LogDebug(CLASS, method, $"{msg}");
        }
    }
}
