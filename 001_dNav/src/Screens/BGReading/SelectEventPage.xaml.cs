/*
 * Lets the user choose which meal or time-of-day event a glucose reading belongs to, as one screen
 * of a multi-screen entry workflow that shares a NavigationPage and a glucose entry model.
 * Construction builds one tappable row per event, lays out the rows the regimen allows, and
 * preselects one from the entry's time of day; each selection writes the event into the shared
 * model and refreshes the progress bar. OnAppearing records the screen and starts, restarts or
 * cancels the form's timeout depending on how the page was last left, which is kept in
 * _transOutReason. Next chooses the following screen from the glucose level, regimen, event and a
 * dose calculation, while Help, Back and the timeout each record their leaving reason first. The
 * isNavigating flag is shared by the handlers and the selection setters so taps are dropped while
 * a navigation is under way.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lanvilor.dNav.Interfaces.General;
using Lanvilor.dNav.Interfaces.UpdateDosage;
using dNav.Common.Enums;
using dNav.Common.Models;

namespace dNav.Screens.BGReading
{
    public partial class SelectEventPage : ContentPage
    {
        /// <summary>
        /// OnAppearing branches on the value held in _transOutReason, so each way of leaving must
        /// set its member before the navigation happens.
        /// </summary>
        private enum LEFT_WHY
        {
            // ============================================================================
            // Indicates whether tapping Next or Back or Help on this form kept the app 
            // on this form, or took it to another form within this workflow (E.g., E2.5), 
            // or somewhere completely different, like home.
            // ============================================================================
            //
            NotShownYet,        // Don't yet know how the form was left.
            /// <summary>
            /// Set in OnNextPressedAsync just before any following screen is pushed; on return
            /// OnAppearing restarts the form timer and rescrolls to the selection.
            /// </summary>
            Next,      
            /// <summary>
            /// Set by HelpPressed; OnAppearing combines it with backWasSimulated to tell a real
            /// Back on the help page from one the help page simulated after its own timeout.
            /// </summary>
            Help,
            /// <summary>
            /// Set by both Back handlers before leaving; if the page appears again with this reason
            /// it falls into OnAppearing's final branch, which only rescrolls.
            /// </summary>
            Back,     
            /// <summary>
            /// Set when the App timer calls back, and by OnAppearing when the help page timed out;
            /// in both cases the app is sent back to its main page.
            /// </summary>
            Timeout,   
            StayingHere          // Appear in stack, PushAsync to Help, Appear, PopAsync back to self
        }

        // =================================================================         
        //  VARIABLES
        // =================================================================

        private static readonly string CLASS = "SelectEventPage";

        /// <summary>
        /// Handed to the help DialogPage as TellCallerThatBackWaSimulated so that page can report
        /// that it simulated Back; HelpPressed resets it to false before each push and OnAppearing
        /// reads it through a cast to bool.
        /// </summary>
        protected readonly ValueWrapper<bool> backWasSimulated = new ValueWrapper<bool>(value: false);

        // Navigation page holding the E1 to E4 screens of this workflow.
        private readonly NavigationPage navPageForE1toE4;

        // An instance of E1's model which contains Entry BG, Carbs, etc. 
        //
        readonly Model.GlucoseEntryModel glucoseEntryModel;

        /// <summary>
        /// Taken from the BindingContext the XAML sets up in InitializeComponent; it must be
        /// assigned before the event rows are built, since their labels read EventFontSize, and
        /// before EventType is set, since that writes the progress bar.
        /// </summary>
        SelectEventPageModel pageModel;

        // Because we tap both to point at the frame and to the
        // constituent labels (until we format the labels to fill the frame)
        // we are going to get multiple taps. Prevent phantom touches by this:
        bool isNavigating;

        // How this form was last left; NotShownYet until it has been shown.
        private SelectEventPage.LEFT_WHY _transOutReason = SelectEventPage.LEFT_WHY.NotShownYet;

        /// <summary>
        /// Saved in Initialize before the default selection runs, because the EventType setter then
        /// overwrites the model's EntryEvent; OnAppearing uses this copy to reselect the demo's own
        /// event.
        /// </summary>
        PatientHistoryEventType demoEvent;

        // =================================================================         

        // Event stack layouts that the user can tap and we highlight.
        StackLayout breakfast, lunch, dinner, bedtime, nighttime, other;

        // =================================================================         

        // Pointer to the event stack layout that the user is currently on.
        private StackLayout _selectedEventStackLayout;
        /// <summary>
        /// Write-only: selecting a row goes through this setter, while reads use the backing field
        /// directly.
        /// </summary>
        private StackLayout SelectedEventStackLayout
        {
            set
            {
                // Ignored while a navigation is in progress, so a stray tap cannot change the
                // event after Next, Back or Help has started.
                if (isNavigating) { return; }

                // The field, event and highlight are updated through the main thread, so calls
                // from gesture or timer callbacks still touch the views on the UI thread.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _selectedEventStackLayout = value; 
                    // Children[2] is the hidden label that StackLayoutForEvent adds third, holding
                    // the enum name; for example, the text "Lunch" parses back to
                    // PatientHistoryEventType.Lunch. Changing the order of a row's children would
                    // break this lookup.
                    EventType = (PatientHistoryEventType)Enum.Parse(typeof(PatientHistoryEventType), ((Label)_selectedEventStackLayout.Children[2]).Text);
                    HighlightSelectedEvent(eventStackLayout: _selectedEventStackLayout);
                });
            }
        }

        // Created to update illustration of decision process on each event selection
        private PatientHistoryEventType _eventType;  // Based on tap position, pos corresponds to an event.
        /// <summary>
        /// Backing value for the selected event; setting it also pushes the event into the shared
        /// model and refreshes the progress bar.
        /// </summary>
        private PatientHistoryEventType EventType
        {
            get { return _eventType; }
            set
            {
                // Same guard as the selection setter, so the model is not changed while the page
                // is leaving.
                if (isNavigating) { return; }

                _eventType = value;

                // Later screens and OnNextPressedAsync read the event from the shared model, not
                // from this page.
                glucoseEntryModel.EntryEvent = EventType;  // update glucoseEntryModel's event

                // The progress bar for step 2 is recomputed on every selection because the
                // remaining steps depend on the regimen, the event and whether glucose is low.
                pageModel.ProgressBar = ProgressBarHelper.GetProgressBarForSteps2Thru5(2, glucoseEntryModel.Regimen, EventType, glucoseEntryModel.IsLowGlucose);
            }
        }
        // =================================================================         
        // CONSTRUCTOR - INITIALIZE VIEW + VIEW MODEL + REST
        // =================================================================
        public SelectEventPage(NavigationPage navigation, Model.GlucoseEntryModel glucoseEntryModel)
        {
            // The NavigationPage is kept so Help, Back and Next push and pop within the same
            // workflow stack.
            navPageForE1toE4 = navigation;
            this.glucoseEntryModel = glucoseEntryModel;

            // Layout is built in Initialize, which needs the model stored on the line above.
            Initialize();
        }
        private void Initialize()
        {
            // Creates the named views and sets the BindingContext that the next lines cast and
            // use.
            InitializeComponent();

            NavigationPage.GetHasBackButton(this);
            // Hides the navigation bar's back arrow so leaving backwards goes through the page's
            // own Back button or the hardware back handler, which both record the reason and
            // cancel the timer.
            NavigationPage.SetHasBackButton(this, false);

            // The cast assumes the XAML sets a SelectEventPageModel as the BindingContext; any
            // other type throws here.
            pageModel = (SelectEventPageModel)this.BindingContext;
            this.Padding = pageModel.PagePadding;

            // When the indicators are off the labels are hidden and OnScrollViewScrolled returns
            // before touching them.
            if (!ConfigConstants.E2_ShowUpAndDownIndicators)
            {
                labelAboveScrollbar.IsVisible = false;
                labelBelowScrollbar.IsVisible = false;
            }
            else
            {
                // Easier to just update the visual elements.
                labelAboveScrollbar.Text = "";
                // When shown, the labels start blank and get their arrows from
                // OnScrollViewScrolled_Helper once the page appears and the scroll view has a
                // size.
                labelBelowScrollbar.Text = "";
            }

            // If this is a demo than select the event type

            if (glucoseEntryModel.IsDemoScenario == true)
            {
                // Only demo entries keep their preset event; normal entries get a default from the
                // time of day below.
                demoEvent = glucoseEntryModel.EntryEvent;
            }

            // Doing this here because it's dependent on BindingContext being set which only occurs 
            // after initialization is complete.
            // Populates the grid with appropriate event types for user to select
            PopulateGridWithEventsForRegimen(grid: eventPickerGrid, regimen: glucoseEntryModel.Regimen);

            // One recognizer is shared by three background areas so any tap that misses a button
            // or event row still counts as activity.
            TapGestureRecognizer tapTimeOutGestures = new TapGestureRecognizer();
            tapTimeOutGestures.Tapped += OnTapGestureRecognizerTapped;

            Grid1.GestureRecognizers.Add(tapTimeOutGestures);
            labelAboveScrollbar.GestureRecognizers.Add(tapTimeOutGestures);
            GridWithBackAndNext.GestureRecognizers.Add(tapTimeOutGestures);
        }
        /// <summary>
        /// Restarts the E2 timeout from zero with the same duration and callback used when the form
        /// first starts it.
        /// </summary>
        private void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            // In here we tapped where there is no button, so reset the timeout
            ((App)Application.Current).FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E2, Constants.E1E2E2_5E5TimeoutInSeconds, 0d,
                new System.Action(AppSaysIHaveTimedOut));
        }
        // =================================================================         
        // Populate the Grid with the appropriate views for this screen
        // =================================================================         
        private void PopulateGridWithEventsForRegimen(Grid grid, Regimen regimen)
        {
            // All six rows are built for every regimen, but the switch below adds only the ones
            // that regimen shows to the grid.
            breakfast    = StackLayoutForEvent(PatientHistoryEventType.Breakfast);
            lunch        = StackLayoutForEvent(PatientHistoryEventType.Lunch);
            dinner       = StackLayoutForEvent(PatientHistoryEventType.Dinner);
            bedtime     = StackLayoutForEvent(PatientHistoryEventType.Bedtime);
            nighttime    = StackLayoutForEvent(PatientHistoryEventType.Night);
            other  = StackLayoutForEvent(PatientHistoryEventType.Other);

            // Regimens 1 and 2 get four rows, Regimens 3 and 4 share the six-row layout; a regimen
            // outside these cases leaves the grid empty and selects no default.
            switch (regimen)
            {
                case Regimen.Regimen1:
                    CreateRowDefinitionsForGrid(grid: grid, howMany: 4);
                    AddViewToGridAtRowAndColumn(view: breakfast, grid: grid, row: 0, column: 1);
                    AddViewToGridAtRowAndColumn(view: bedtime,  grid: grid, row: 1, column: 1);
                    AddViewToGridAtRowAndColumn(view: nighttime, grid: grid, row: 2, column: 1);
                    AddViewToGridAtRowAndColumn(view: other, grid: grid, row: 3, column: 1);

                    // The default choice depends on the time of the entry, using the rows just
                    // added.
                    SelectDefaultEventReg1(breakfast: breakfast, bedtime: bedtime, nighttime: nighttime, other: other);

                    break;
                case Regimen.Regimen2:
                    CreateRowDefinitionsForGrid(grid: grid, howMany: 4);
                    AddViewToGridAtRowAndColumn(view: breakfast, grid: grid, row: 0, column: 1);
                    AddViewToGridAtRowAndColumn(view: dinner, grid: grid, row: 1, column: 1);
                    AddViewToGridAtRowAndColumn(view: nighttime, grid: grid, row: 2, column: 1);
                    AddViewToGridAtRowAndColumn(view: other, grid: grid, row: 3, column: 1);

                    SelectDefaultEventReg2(breakfast: breakfast, dinner: dinner, nighttime: nighttime, other: other);

                    break;
                case Regimen.Regimen4:
                case Regimen.Regimen3:
                    CreateRowDefinitionsForGrid(grid: grid, howMany: 6);
                    AddViewToGridAtRowAndColumn(view: breakfast, grid: grid, row: 0, column: 1);
                    AddViewToGridAtRowAndColumn(view: lunch, grid: grid, row: 1, column: 1);
                    AddViewToGridAtRowAndColumn(view: dinner, grid: grid, row: 2, column: 1);
                    AddViewToGridAtRowAndColumn(view: bedtime, grid: grid, row: 3, column: 1);
                    AddViewToGridAtRowAndColumn(view: nighttime, grid: grid, row: 4, column: 1);
                    AddViewToGridAtRowAndColumn(view: other, grid: grid, row: 5, column: 1);

                    SelectDefaultEventReg34(breakfast: breakfast, lunch: lunch,
                        dinner: dinner, bedtime: bedtime, nighttime: nighttime, other: other);
                    break;
            }
        }
        /// <summary>
        /// Builds one event row as a horizontal stack of a visible title, an image and a hidden
        /// label holding the enum name, with its own tap handler.
        /// </summary>
        private StackLayout StackLayoutForEvent(PatientHistoryEventType eventType)
        {
            // Define the image and the text for this stack layout...

            string eventName = Enum.GetName(typeof(PatientHistoryEventType), eventType);

            // Image name is derived from the enum name; for example, Night gives "event_night".
            string imageResourceName = $"event_{eventName.ToLower()}";
            // The visible title comes from configuration rather than the enum name, so the hidden
            // label is what identifies the event.
            string eventCategoryTitle = ConfigConstants.GetConfigifiedStringNameForEvent(eventType);

            // ... and bundle them into a stack layout

            StackLayout stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            // Fill and expand horizontally so the tappable and highlighted area spans the whole
            // grid column.
            stackLayout.HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true);

            // StartAndExpand on the title takes up the free space and pushes the image to the
            // row's right end.
            stackLayout.Children.Add(
                new Label
                {
                    Text = eventCategoryTitle,
                    FontSize = pageModel.EventFontSize,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                });

            // The image is the second child; the hidden label must stay third because the
            // selection setter reads Children[2].
            stackLayout.Children.Add(
                new Xamarin.Forms.Image 
                { 
                    Source = imageResourceName,
                    HorizontalOptions = LayoutOptions.End
                });

            // Hidden label holding the event's enum name, used to identify the selected event.
            stackLayout.Children.Add(new Label { Text = eventName, IsVisible = false });

            // where is our finger?
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // The sender is the row the recognizer is attached to; the timer is reset even while
            // navigating, though the selection setter then ignores the tap.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // This is a tap on one of our events - update the UI and Highlight it.
                SelectedEventStackLayout = (StackLayout)s;

                // This is another tap, so reset the timer.
                ((App)Application.Current).FormTimeout_ResetTimer(App.FORMS_WITH_TIMEOUT.E2, Constants.E1E2E2_5E5TimeoutInSeconds, 0d,
                    new System.Action(AppSaysIHaveTimedOut));
            };
            // Tapping anywhere on the row, including its title and image, reaches this handler.
            stackLayout.GestureRecognizers.Add(tapGestureRecognizer);

            return stackLayout;
        }

        /// <summary>
        /// Sets the attached row and column before adding, so the view is placed at once.
        /// </summary>
        private void AddViewToGridAtRowAndColumn(View view, Grid grid, int row, int column)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            grid.Children.Add(view);
        }

        /// <summary>
        /// Rows are appended to any existing ones, all sized to their content; the grid is filled
        /// once, from Initialize.
        /// </summary>
        private void CreateRowDefinitionsForGrid(Grid grid, int howMany)
        {
            for (int i = 0; i < howMany; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
        }

        /// <summary>
        /// Picks the Regimen 1 default from the entry's time of day using half-open ranges, so each
        /// time matches exactly one branch.
        /// </summary>
        private void SelectDefaultEventReg1(StackLayout breakfast, StackLayout bedtime,
            StackLayout nighttime, StackLayout other)
        {
            var entryDate = glucoseEntryModel.EntryDateTime;

            // Only the time of day is used; the date is dropped, so 21:30 on any day gives the
            // same default.
            var entryTime = new TimeSpan(entryDate.Hour, entryDate.Minute, entryDate.Second);


            // BF         5:00 - 9:59 AM
            // Other     10:00 - 8:59 PM
            // BT         9:00 PM - 12:59 AM
            // NT         1:00 - 4:59 AM

            if (TimeSpan.Parse("5:00").CompareTo(entryTime) <= 0 &&
                entryTime.CompareTo(TimeSpan.Parse("10:00")) < 0)
            {
                // 05:00 to 09:59:59 selects breakfast; exactly 10:00 falls to the next branch.
                SelectedEventStackLayout = breakfast;
            }
            else if (TimeSpan.Parse("10:00").CompareTo(entryTime) <= 0 &&
                    entryTime.CompareTo(TimeSpan.Parse("21:00")) < 0)
            {
                SelectedEventStackLayout = other;
            }
            else if (TimeSpan.Parse("21:00").CompareTo(entryTime) <= 0 ||
                    (TimeSpan.Parse("00:00").CompareTo(entryTime) <= 0 &&
                     entryTime.CompareTo(TimeSpan.Parse("1:00")) < 0))
            {
                // The 00:00 comparison is always true for a time of day, so this branch is 21:00
                // and later or before 01:00; for example, 00:30 selects bedtime.
                SelectedEventStackLayout = bedtime;
            }
            else if (TimeSpan.Parse("1:00").CompareTo(entryTime) <= 0 &&
                    entryTime.CompareTo(TimeSpan.Parse("5:00")) < 0)
            {
                // 01:00 to 04:59:59 selects night, which closes the gap left by the other
                // branches.
                SelectedEventStackLayout = nighttime;
            }
        }
        /// <summary>
        /// Regimen 2 has no bedtime row, so the late-evening range that Regimens 1, 3 and 4 give to
        /// bedtime selects Other here.
        /// </summary>
        private void SelectDefaultEventReg2(StackLayout breakfast, StackLayout dinner,
            StackLayout nighttime, StackLayout other)
        {
            var entryDate = glucoseEntryModel.EntryDateTime;
            var entryTime = new TimeSpan(entryDate.Hour, entryDate.Minute, entryDate.Second);

            // BF        5:00 - 9:59 AM
            // Other    10:00 - 4:59 pm
            // Dinner   5:00 - 7:59 pm
            // Other    8:00 - 12:59 am
            // NT        1:00 - 4:59 am

            if (TimeSpan.Parse("5:00").CompareTo(entryTime) <= 0 &&
                entryTime.CompareTo(TimeSpan.Parse("10:00")) < 0)
            {
                // Example: an entry at 07:15 falls in [05:00, 10:00) and selects breakfast.
                SelectedEventStackLayout = breakfast;
            }
            else if (TimeSpan.Parse("10:00").CompareTo(entryTime) <= 0 &&
                    entryTime.CompareTo(TimeSpan.Parse("17:00")) < 0)
            {
                SelectedEventStackLayout = other;
            }
            else if (TimeSpan.Parse("17:00").CompareTo(entryTime) <= 0 &&
                     entryTime.CompareTo(TimeSpan.Parse("20:00")) < 0)
            {
                // Example: 18:15 falls in [17:00, 20:00) and selects dinner.
                SelectedEventStackLayout = dinner;
            }
            else if (TimeSpan.Parse("20:00").CompareTo(entryTime) <= 0 ||
                    (TimeSpan.Parse("00:00").CompareTo(entryTime) <= 0 &&
                     entryTime.CompareTo(TimeSpan.Parse("1:00")) < 0))
            {
                // 20:00 through 00:59:59 selects Other, the same as the late morning and afternoon
                // range.
                SelectedEventStackLayout = other;
            }
            else if (TimeSpan.Parse("1:00").CompareTo(entryTime) <= 0 &&
                    entryTime.CompareTo(TimeSpan.Parse("5:00")) < 0)
            {
                // 01:00 to 04:59:59 selects night.
                SelectedEventStackLayout = nighttime;
            }
        }

        /// <summary>
        /// Regimens 3 and 4 show all six rows, so the day is split into eight half-open ranges,
        /// with Other covering the gaps between meals.
        /// </summary>
        private void SelectDefaultEventReg34(StackLayout breakfast, StackLayout lunch,
            StackLayout dinner, StackLayout bedtime, StackLayout nighttime, StackLayout other)
        {
            var entryDate = glucoseEntryModel.EntryDateTime;
            var entryTime = new TimeSpan(entryDate.Hour, entryDate.Minute, entryDate.Second);

            // BF        5:00 -  9:59 am
            // Other    10:00- 10:59 am
            // Lunch    11:00 - 1:59 pm
            // Other    2:00 - 4:59 pm
            // Dinner   5:00 - 7:59 pm
            // Other    8:00 - 8:59 pm
            // BT       9:00 - 12:59 am
            // NT       1:00 - 4:59 am

            if (TimeSpan.Parse("5:00").CompareTo(entryTime) <= 0 &&
                entryTime.CompareTo(TimeSpan.Parse("10:00")) < 0)
            {
                SelectedEventStackLayout = breakfast;
            }
            else if (TimeSpan.Parse("10:00").CompareTo(entryTime) <= 0 &&
                    entryTime.CompareTo(TimeSpan.Parse("11:00")) < 0)
            {
                SelectedEventStackLayout = other;
            }
            else if (TimeSpan.Parse("11:00").CompareTo(entryTime) <= 0 && 
                     entryTime.CompareTo(TimeSpan.Parse("14:00")) < 0)
            {
                // Example: 13:45 falls in [11:00, 14:00) and selects lunch.
                SelectedEventStackLayout = lunch;
            }
            else if (TimeSpan.Parse("14:00").CompareTo(entryTime) <= 0 && 
                    entryTime.CompareTo(TimeSpan.Parse("17:00")) < 0)
            {
                SelectedEventStackLayout = other;
            }
            else if (TimeSpan.Parse("17:00").CompareTo(entryTime) <= 0 && 
                     entryTime.CompareTo(TimeSpan.Parse("20:00")) < 0)
            {
                SelectedEventStackLayout = dinner;
            }
            else if (TimeSpan.Parse("20:00").CompareTo(entryTime) <= 0 && 
                     entryTime.CompareTo(TimeSpan.Parse("21:00")) < 0)
            {
                // Example: 20:30 falls in the one-hour gap before bedtime and selects Other.
                SelectedEventStackLayout = other;
            }
            else if (TimeSpan.Parse("21:00").CompareTo(entryTime) <= 0 || 
                    (TimeSpan.Parse("00:00").CompareTo(entryTime) <= 0 && 
                     entryTime.CompareTo(TimeSpan.Parse("1:00")) < 0))
            {
                // 21:00 and later, or before 01:00, selects bedtime; the 00:00 comparison never
                // fails for a time of day.
                SelectedEventStackLayout = bedtime;
            }
            else if (TimeSpan.Parse("1:00").CompareTo(entryTime) <= 0 && 
                     entryTime.CompareTo(TimeSpan.Parse("5:00")) < 0)
            {
                // 01:00 to 04:59:59 selects night.
                SelectedEventStackLayout = nighttime;
            }
        }
        // =================================================================         
        // Records how the form was left.
        // =================================================================
        private void SetTransOutReason(LEFT_WHY why, string ME, string extraDebug = "")
        {
            // Only the reason is kept; OnAppearing reads it the next time the page is shown.
            _transOutReason = why;
        }
        // =================================================================         
        // OnDisappearing()
        // =================================================================
        protected override void OnDisappearing()
        {
            string METHOD_NAME = "OnDisappearing";
            // The flag selects which debug category must be enabled for the log line below to be
            // written.
            int LOGFLAG = UserDTO.LOGBIT_LorveRexBlackoutResumeSleep;

            base.OnDisappearing();

            // The page only logs here; timers and the leaving reason are handled by the handlers
            // that start the navigation.
            App.DB.LogDebugIf(LOGFLAG, CLASS, METHOD_NAME, $"Logging OnDisappearing to help triage LorveRex OnResume/OnSleep");
        } 
        // =================================================================         
        // OnAppearing()
        //
        // Adjusts the view and the timeout based on how this form was last left.
        // =================================================================
        protected override void OnAppearing()
        {
            string METHOD_NAME = "OnAppearing";
            // Two log categories are combined, so the stack dump below is logged when either one
            // is enabled.
            int LOGFLAG = UserDTO.LOGBIT_ProcessPushedBG| UserDTO.LOGBIT_LorveRexBlackoutResumeSleep;

            base.OnAppearing();

            // Logs the names of the pages currently on the stack, after the base class has run.
            App.DB.LogDebugIf(LOGFLAG, CLASS, METHOD_NAME, $"After base.OnAppearing(), stack=" + ((App)Application.Current).GetNamesOfCurrentStackOfPages());
            // Update the labels that show up above and below the view when you swipe. Do it once here.
            OnScrollViewScrolled_Helper();

            // Runs on every appearance, including returns from Help or later screens, before the
            // screen code '2' is added and the pushed reading's status is set to E2.
            glucoseEntryModel.DeleteFromDatabase();
            glucoseEntryModel.AddScreenToSequence(screenCode:'2');
            glucoseEntryModel.UpdateStatusOfPushedBG(PushToPhoneStatusXTRA.E2);  // Sets the PushedBG.PushedToPhoneStatus

            // -----------------------------------------------------------------------------------------
            // CASE 1:    Nothing is pushed nor popped onto the stack, it's just the first time here.
            // -----------------------------------------------------------------------------------------
            if (_transOutReason == LEFT_WHY.NotShownYet)
            {
                // A demo entry restores its saved event and moves on by itself instead of starting
                // the form timeout.
                if (glucoseEntryModel.IsDemoScenario == true)
                {
                    // For Demo Scenarios, push the correct event so course doesn't break
                    switch (demoEvent)
                    {
                        case PatientHistoryEventType.Breakfast:
                            // Each case maps the saved event to its row; an event with no case
                            // leaves the time-based default in place.
                            SelectedEventStackLayout = breakfast;
                            break;
                        case PatientHistoryEventType.Lunch:
                            SelectedEventStackLayout = lunch;
                            break;
                        case PatientHistoryEventType.Dinner:
                            SelectedEventStackLayout = dinner;
                            break;
                        case PatientHistoryEventType.Bedtime:
                            SelectedEventStackLayout = bedtime;
                            break;
                        case PatientHistoryEventType.Night:
                            SelectedEventStackLayout = nighttime;
                            break;
                        case PatientHistoryEventType.Other:
                            SelectedEventStackLayout = other;
                            break;
                    }
                    // The short TimerManager delay lets the selection posted above be applied
                    // before Next reads the event from the model.
                    TimerManager.Shared.StartTimer(0.015, async () =>
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            // Uses the awaitable Next path, so the demo goes through the same
                            // screen choice as a user tap.
                            await OnNextPressedAsync(this, new EventArgs());
                        });
                    }, false);
                }
                else
                {
                    // Starts the timeout for this form.
                    ((App)Application.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E2, Constants.E1E2E2_5E5TimeoutInSeconds, 0d,
                        new System.Action(AppSaysIHaveTimedOut));
                }
            }

            // -----------------------------------------------------------------------------------------
            // CASE 2.  We are back on this form because E2-Help simulated the Back button after timing out.
            // -----------------------------------------------------------------------------------------
            else if ((_transOutReason == LEFT_WHY.Help) && ((bool)(backWasSimulated) == true))
            {
                ((App)Application.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E2); // Cancel the timer

                // Leaves the reason as Timeout because the return below skips the StayingHere
                // assignment at the end.
                SetTransOutReason(why: LEFT_WHY.Timeout, ME: METHOD_NAME, extraDebug: "To Home Page b/c Help timed out"); // to go to homepage without even reseting the timer

                ((App)Application.Current).RestoreMasterDetailPageToMainPageUsingTimer("E2-Help Timed out");
                // Returning here avoids starting a timer and avoids marking the page as
                // StayingHere while the app goes home.
                return;
            }

            // -----------------------------------------------------------------------------------------
            // CASE 3.  The user tapped Back on E2-Help.
            // -----------------------------------------------------------------------------------------
            else if (_transOutReason == LEFT_WHY.Help)
            {
                // The timer was cancelled when going to E2-Help, so start one now.
                ((App)Application.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E2, Constants.E1E2E2_5E5TimeoutInSeconds, 0d,
                    new System.Action(AppSaysIHaveTimedOut));
            }

            // -----------------------------------------------------------------------------------------
            // CASE 4.  Back on this form from a screen reached with Next.
            // -----------------------------------------------------------------------------------------
            else if (_transOutReason == LEFT_WHY.Next)
            {
                // The timer was cancelled when going forward, so start one now.
                ((App)Application.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E2, Constants.E1E2E2_5E5TimeoutInSeconds, 0d,
                    new System.Action(AppSaysIHaveTimedOut));

                // Scrolls the grid back so the row chosen before leaving is on screen.
                MakeSureSelectedEventIsVisible();
            }

            else
            {
                // Any other reason (Back, Timeout or StayingHere) only rescrolls; no timer is
                // started here.
                MakeSureSelectedEventIsVisible();
            }

            // Every branch that reaches this point ends with StayingHere, so a later appearance
            // with no new leaving reason lands in the final else.
            SetTransOutReason(LEFT_WHY.StayingHere, METHOD_NAME);   // Because we are back here.
        } // OnAppearing()
        /// <summary>
        /// Does nothing if no row has been selected; otherwise scrolls the selected row to the top
        /// of the scroll view without animation.
        /// </summary>
        private void MakeSureSelectedEventIsVisible()
        {
            if (_selectedEventStackLayout != null)
            {
                // If our selection is in the top half, scroll to the the breakfast and then to the selected, 
                // otherwise the grid won't draw what we want on the screen - it will leave blank space above.
                if (_selectedEventStackLayout == breakfast ||
                    _selectedEventStackLayout == lunch ||
                    _selectedEventStackLayout == dinner)
                {
                    // The scrolls are not awaited, so the second request is issued right after the
                    // first.
                    ScrollViewContainingEventGrid.ScrollToAsync(breakfast, ScrollToPosition.Start, false);
                    ScrollViewContainingEventGrid.ScrollToAsync(_selectedEventStackLayout, ScrollToPosition.Start, false);
                }

                // Otherwise scroll to the bottom row.
                if (_selectedEventStackLayout == bedtime ||
                    _selectedEventStackLayout == nighttime ||
                    _selectedEventStackLayout == other)
                {
                    // Bottom-half rows use the same two steps, first the top row and then the
                    // selected row.
                    ScrollViewContainingEventGrid.ScrollToAsync(breakfast, ScrollToPosition.Start, false);
                    ScrollViewContainingEventGrid.ScrollToAsync(_selectedEventStackLayout, ScrollToPosition.Start, false);
                }
            }
        } // MakeSureSelectedOnIsVisible
        // =================================================================         
        // Callback by timer: navigate to the Home / Main Page.
        // Overwrites the reason the form was left with Timeout.
        // =================================================================
        public void AppSaysIHaveTimedOut()
        {
            // Passed as the callback to every FormTimeout start or reset on this page, so it runs
            // when the E2 timeout expires.
            string ME = "AppSaysIHaveTimedOut";

            int LOGFLAG = UserDTO.LOGBIT_OnStartOnSleepOnResume | UserDTO.LOGBIT_LorveRexBlackoutResumeSleep;
            App.DB.LogDebugIf(LOGFLAG, CLASS, ME, $"App clas said I timed out, app is in foreground");

            // The reason is recorded before the main page is restored, so a later OnAppearing does
            // not read an older reason.
            SetTransOutReason(why: LEFT_WHY.Timeout, ME: "AppSaysIHaveTimedOut", extraDebug: "Will set MainPage to home");

            ((App)Application.Current).RestoreMasterDetailPageToMainPage("E2 b/c AppSaysIHaveTimedOut() called");
        }
        // =================================================================         
        // Help Button Pressed
        // =================================================================         
        async void HelpPressed(object sender, EventArgs e)
        {
            // Ignores Help while another navigation is running.
            if (isNavigating == false)
            {
                isNavigating = true;

                ((App)Application.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E2); // Cancel the timer while on the help page.
                // Adds the help screen code 'h' to the entry's sequence and marks the pushed
                // reading as being on E2 help.
                glucoseEntryModel.AddScreenToSequence(screenCode: 'h');
                glucoseEntryModel.UpdateStatusOfPushedBG(PushToPhoneStatusXTRA.E2_Help);  // Sets the PushedBG.PushedToPhoneStatus

                // Cleared before each push so a true value left over from an earlier help visit
                // cannot send the user home.
                backWasSimulated.Value = false;
                SetTransOutReason(why: LEFT_WHY.Help, ME: "HelpPressed");

                // The help page gets the same timeout in seconds; when it expires the page
                // simulates Back and sets backWasSimulated, which OnAppearing then handles by
                // going home.
                await navPageForE1toE4.PushAsync(new DialogPage 
                {
                    Title = ConfigConstants.All_HelpTitle,
                    MessagesDelimByPipe = ConfigConstants.E2_HelpMsg,
                    HasBackButton = true,
                    ContainingNavigation = navPageForE1toE4,

                    E1to7IAm = App.FORMS_WITH_TIMEOUT.E2_HELP,
                    SimulateBackAfterTheseNumSeconds = Constants.E1E2E2_5E5TimeoutInSeconds,
                    TellCallerThatBackWaSimulated = backWasSimulated
                }, Constants.AnimatedTransitionsBetweenScreens); 

                // Cleared once the push has completed, so taps on this page work again when the
                // user returns.
                isNavigating = false;
            }
        }
        // =================================================================         
        // Highlights the selected event and clears the others.
        // =================================================================         
        private void HighlightSelectedEvent(StackLayout eventStackLayout)
        {
            // Clears every grid child before highlighting one; the cast requires each child to be
            // a StackLayout, which holds because only event rows are added.
            foreach (StackLayout child in eventPickerGrid.Children.Cast<StackLayout>())
            {
                child.BackgroundColor = Color.Transparent;
            }
            // Exactly one row carries the selection color after this call.
            eventStackLayout.BackgroundColor = ConfigConstants.E2_SelectedEventColor;
        }
        // =================================================================         
        // Setting Up And Down Labels when you swipe
        // =================================================================         
        private void OnScrollViewScrolled(object sender, Xamarin.Forms.ScrolledEventArgs e)
        {
            // With the indicators off the labels are hidden, so scroll events skip the update.
            if (!ConfigConstants.E2_ShowUpAndDownIndicators)
            {
                return;
            }

            OnScrollViewScrolled_Helper();
        }
        private void OnScrollViewScrolled_Helper()
        {
            // A scroll offset under 2 counts as the top, so only the down arrow shows.
            if (ScrollViewContainingEventGrid.ScrollY < 2)
            {
                labelAboveScrollbar.Text = "";
                labelBelowScrollbar.Text = ConfigConstants.E2_DownIndicator;
                return;
            }

            // At the bottom the visible bottom edge reaches the content height; for example,
            // Height 400 and content 600 at ScrollY 200 gives 600 >= 600, so only the up arrow
            // shows.
            if ((ScrollViewContainingEventGrid.ScrollY + ScrollViewContainingEventGrid.Height) >= ScrollViewContainingEventGrid.ContentSize.Height)
            {
                labelAboveScrollbar.Text = ConfigConstants.E2_UpIndicator;
                labelBelowScrollbar.Text = "";
                return;
            }

            // Anywhere between top and bottom both arrows show.
            labelAboveScrollbar.Text = ConfigConstants.E2_UpIndicator;
            labelBelowScrollbar.Text = ConfigConstants.E2_DownIndicator;
        }
        // =================================================================         
        // Back button pressed
        // =================================================================
        protected override bool OnBackButtonPressed()
        {
            // Hardware back: records the reason and cancels the timer, then leaves the actual
            // navigation to the base class call.
            if (isNavigating == false) 
            {
                isNavigating = true;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    btnBack.IsEnabled = false;
                });

                ((App)Application.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E2);

                SetTransOutReason(why: LEFT_WHY.Back, ME: "OnBackPressed", extraDebug: "PopAsync-ing back to E1");

                // Cleared at once because this handler does not await a navigation itself.
                isNavigating = false;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    btnBack.IsEnabled = true;
                });
            }

            // The base result is returned whether or not the guard ran, so this handler never
            // blocks the system back behaviour on its own.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// On-screen Back button: cancels the E2 timer, records Back and pops to the previous page
        /// of the workflow stack.
        /// </summary>
        protected async void OnBackPressed(object sender, EventArgs e)
        {
            if (isNavigating == false) 
            {
                isNavigating = true;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    btnBack.IsEnabled = false;
                });

                ((App)Application.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E2);

                SetTransOutReason(why: LEFT_WHY.Back, ME:"OnBackPressed", extraDebug: "PopAsync-ing back to E1");

                // The flag stays set until the pop finishes, so repeated taps during the animation
                // are ignored.
                await navPageForE1toE4.PopAsync(true);
                isNavigating = false;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    btnBack.IsEnabled = true;
                });
            }
        }

        /// <summary>
        /// async void wrapper for the XAML event; the Task version below is what the demo timer
        /// awaits.
        /// </summary>
        protected async void OnNextPressed(object sender, EventArgs e)
        {
            await OnNextPressedAsync(sender, e);
        }
        protected async Task OnNextPressedAsync(object sender, EventArgs e)
        {
            // Drops Next while another navigation is running, including a demo auto-Next that is
            // still in progress.
            if (isNavigating == false) 
            {
                isNavigating = true;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    btnNext.IsEnabled = false;
                });

                // A demo entry starts this form's timer too when it comes back from help or a later screen.
                ((App)Application.Current).FormTimeout_CancelTimer(App.FORMS_WITH_TIMEOUT.E2);
                // The finally block clears the guard and re-enables Next on every path, including
                // the early return and any exception.
                try
                {
                    Regimen regimen = glucoseEntryModel.Regimen;
                    PatientHistoryEventType eventType = glucoseEntryModel.EntryEvent;
                    DateTime dateAndTime = glucoseEntryModel.EntryDateTime;

                    // Computed before the branches; it decides whether a dose is calculated or the
                    // flow goes straight to the summary.
                    bool isDosingEventForRegimen = Constants.IsDosingEventForRegimen(eventType, regimen);

                    // Doses are zeroed before choosing a path so a dose from an earlier pass does
                    // not carry into a new one.
                    glucoseEntryModel.RecommendedDose = 0;
                    glucoseEntryModel.DoseTakenByUser = 0;
                    // Demo entries keep their preset carbs; normal entries start at zero.
                    if (glucoseEntryModel.IsDemoScenario == false)
                    { 
                        glucoseEntryModel.Carbs = 0;  // You specify the carbs on a subsequent screen, but default to none here.
                    }

                    // =================================================================         
                    // CASE 0: Low Glucose
                    // =================================================================
                    if (glucoseEntryModel.Glucose < 60)
                    {
                        // Glucose below 60 is checked first, so it overrides the regimen and
                        // event; the screen code 'g' is added before the low-glucose dialog is
                        // pushed.
                        glucoseEntryModel.AddScreenToSequence(screenCode: 'g');
                        SetTransOutReason(why: LEFT_WHY.Next, ME: "OnNextPressedAsync", extraDebug: "PushAsync-ing E5");
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            // The E5 dialog has no Back button and moves to the SummaryPage given
                            // as NextPage, either when Next is tapped or after the timeout when it
                            // simulates Next.
                            await navPageForE1toE4.PushAsync(new DialogPageAsE5
                            {
                                Title = ConfigConstants.E5_LowGlucoseTitle,
                                MessagesDelimByPipe = ConfigConstants.E5_LowGlucoseMessage,
                                MessageFontDelimByPipe = ConfigConstants.E5_LowGlucoseFontSize,
                                MessageSpacing = ConfigConstants.E5_MessageSpacing,
                                HasBackButton = false,
                                HasNextButton = true,
                                ContainingNavigation = navPageForE1toE4,
                                glucoseEntryModelIfE5 = glucoseEntryModel,
                                E1to7IAm = App.FORMS_WITH_TIMEOUT.E5,

                                // This renders immediately when first pushed, then after this number of seconds frm when first became visible on screen, simulate Next() being tapped.
                                SimulateNextAfterTheseNumSeconds = Constants.E1E2E2_5E5TimeoutInSeconds,
                                ShouldRemoveFromStack = true,

                                NextPage = new SummaryPage(navPageForE1toE4, glucoseEntryModel, defaultHourOffset: 0)
                            }, Constants.AnimatedTransitionsBetweenScreens); 
                        });
                    }

                    // =================================================================         
                    // CASE 1: Meal event on a regimen that counts carbs
                    // =================================================================
                    else if (regimen == Regimen.Regimen4 &&
                        (eventType == PatientHistoryEventType.Breakfast ||
                         eventType == PatientHistoryEventType.Lunch ||
                         eventType == PatientHistoryEventType.Dinner))
                    {
                        // On Regimen 4, breakfast, lunch and dinner go to the carbs entry page
                        // before any dose is calculated.
                        SetTransOutReason(why: LEFT_WHY.Next, ME: "OnNextPressedAsync", extraDebug: "PushAsync-ing E2.5");
                        EnterCarbsPage E2_5 = new EnterCarbsPage(navPageForE1toE4, glucoseEntryModel);
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await navPageForE1toE4.PushAsync(E2_5, Constants.AnimatedTransitionsBetweenScreens); 
                        });
                    }
                    
                    else if (isDosingEventForRegimen == true)
                    {
                        // The calculation runs synchronously on the model's AIDF, entry time,
                        // glucose and event; its flags on the shared helper are read after it
                        // returns.
                        var theResult = TitrationIntegrationHelper.CalculateDoseHelper.Shared.CalculateDoseAsyncREALLYSYNC(
                            glucoseEntryModel.MyAIDF, dateAndTime, glucoseEntryModel.Glucose, eventType);

                        // When the calculation fails no screen is pushed; the finally block still
                        // re-enables Next, so the user stays here, and the form's timer starts again.
                        if (theResult.Success == false)
                        {
                            // On failure the page stays put and, for non-demo entries, the form
                            // timeout starts again since it was cancelled above.
                            if (!glucoseEntryModel.IsDemoScenario)
                                ((App)Application.Current).FormTimeout_StartTimer(App.FORMS_WITH_TIMEOUT.E2, Constants.E1E2E2_5E5TimeoutInSeconds, 0d,
                                    new System.Action(AppSaysIHaveTimedOut));
                            return;
                        }

                        // Both the dose taken and the recommended dose start as the calculated
                        // value.
                        glucoseEntryModel.DoseTakenByUser = theResult.Dose;  // initially suggested
                        glucoseEntryModel.RecommendedDose = theResult.Dose;  // initially suggested

                        // Precedence: an already recommended dose goes to that page first, then a
                        // dosage update since the last dose, and otherwise the recommended dose
                        // page.
                        if (TitrationIntegrationHelper.CalculateDoseHelper.Shared.IsDoseAlreadyRecommended == true)
                        {
                            SetTransOutReason(why: LEFT_WHY.Next, ME: "OnNextPressedAsync", extraDebug: "PushAsync-ing DosAlrRec");
                            DoseAlreadyRecommendedPage E6 = new DoseAlreadyRecommendedPage(navPageForE1toE4, glucoseEntryModel);
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await navPageForE1toE4.PushAsync(E6, Constants.AnimatedTransitionsBetweenScreens); 
                            });
                        }
                        else if (TitrationIntegrationHelper.CalculateDoseHelper.Shared.IsDosageUpdateSinceLastDose == true)
                        {
                            SetTransOutReason(why: LEFT_WHY.Next, ME: "OnNextPressedAsync", extraDebug: "PushAsync-ing DosUpdted");
                            // The false argument is passed to the dosage updated page along with
                            // the shared navigation and model.
                            DosageUpdatedPage E7 = new DosageUpdatedPage(navPageForE1toE4, glucoseEntryModel, false);
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await navPageForE1toE4.PushAsync(E7, Constants.AnimatedTransitionsBetweenScreens); 
                            });
                        }
                        else
                        {
                            SetTransOutReason(why: LEFT_WHY.Next, ME: "OnNextPressedAsync", extraDebug: "PushAsync-ing E3");
                            // Starts the recommended dose page with its timer at zero seconds.
                            RecommendedDosePage E3 = new RecommendedDosePage(navPageForE1toE4, glucoseEntryModel, secondsIntoTimer: 0);
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await navPageForE1toE4.PushAsync(E3, Constants.AnimatedTransitionsBetweenScreens); 
                            });
                        }
                    }

                    // =================================================================         
                    // CASE 2: Not a dosing event for this regimen - go straight to the summary (E4).
                    // =================================================================
                    else
                    {
                        // Non-dosing events skip the dose screens and go straight to the summary
                        // with no hour offset.
                        SetTransOutReason(why: LEFT_WHY.Next, ME: "OnNextPressedAsync", extraDebug: "PushAsync-ing E4");
                        SummaryPage E4 = new SummaryPage(navPageForE1toE4, glucoseEntryModel, defaultHourOffset: 0);
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await navPageForE1toE4.PushAsync(E4, Constants.AnimatedTransitionsBetweenScreens); 
                        });
                    }
                }
                finally
                {
                    // Done in finally so the page is usable again when the pushed screen returns
                    // or when no screen was pushed.
                    isNavigating = false;

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        btnNext.IsEnabled = true;
                    });
                }
            }
        }
        protected void OnButtonPressedDown(object sender, EventArgs e)
        {
            // Gives haptic feedback as soon as a button is pressed down, before its click handler
            // runs.
            Vibration.Vibrate(ConfigConstants.All_VibrateLengthMs);
        }
    }
}
