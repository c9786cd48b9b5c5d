/*
 * Holds the bindable state for the page where a glucose reading and its date and time are entered,
 * with fixed layout, colour and text values read from ConfigConstants. Setting EntryDate or
 * EntryTime revalidates the combined timestamp against the newest stored reading and the current
 * time, while ValidateGlucose parses GlucoseInput by the configured unit into a mg/dL value. Each
 * validity or state flag recomputes IsNextEnabled, which is raised to the view. On failure, if the
 * view has filled the public control fields, the page scrolls to the matching error label.
 */
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dNav.Database;
using dNav.Interfaces;

namespace dNav.Screens.BGReading
{
	/// <summary>
	/// Data for the first screen page - Enter Glucose Date Time Page
	/// </summary>
	public class EnterGlucoseDateTimePageModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:dNav.Screens.BGReading.EnterGlucoseDateTimePageModel"/> class.
		/// </summary>
		public EnterGlucoseDateTimePageModel()
		{
			// Date must be set before time: this setter already runs ValidateDateTime with
			// EntryTime still at zero, and the next line validates again with the real time of
			// day. TellViewToResetE1Timer is still null here, so no timer reset happens during
			// construction.
			EntryDate = DependencyService.Get<IFixDateTime>()?.Now ?? DateTime.Now;
			EntryTime = EntryDate.TimeOfDay;
		}
		
		//  XAML Data Bindings that don't change
		public Color BackgroundColor { get => ConfigConstants.All_BackgroundColor; }
		public Color ButtonBackColor { get => ConfigConstants.All_ButtonBackgroundColor; }
		public Color ButtonTextColor { get => ConfigConstants.All_ButtonTextColor; }
		public Color ButtonBorderColor { get => ConfigConstants.All_ButtonBorderColor; }
		public String HelpIconText { get => ConfigConstants.All_HelpIconText; }
		
		//  Page properties (specific to E1)
		public double ButtonFontSize { get => ConfigConstants.E1to4_BackNextDoneFontSize; }
		public Thickness PagePadding { get => ConfigConstants.E1to4_PagePadding; }
		public int TopGridRowSpacing { get => ConfigConstants.E1_TopGridRowSpacing; }
		public bool ProgressBarIsVisible  { get => ConfigConstants.E1to4_ProgressBarIsVisible; }
		public bool PageTitleIsVisible { get => ConfigConstants.E1to4_PageTitleIsVisible; }
		public double TitleFontSize { get => ConfigConstants.E1to4_TitleFontSize; }
		
		//  XAML Data Bindings for title and button texts
		public string TitleText { get => ConfigConstants.E1_Title; }
		public string BackText { get => ConfigConstants.E1to4_BackText; }
		public string NextText { get => ConfigConstants.E1to4_NextText; }
		
		//  XAML Data Bindings that could benefit from some flexibility
		public GridLength GridCol0Width { get => new GridLength(ConfigConstants.E1_GridCol0Width, GridUnitType.Star); }
		public GridLength GridCol1Width { get => new GridLength(ConfigConstants.E1_GridCol1Width, GridUnitType.Star); }
		public bool Rows0n7IsVisible { get => ConfigConstants.E1_GridRows0n7IsVisible; }
		public double BGEntryFontSize { get => ConfigConstants.E1_BGEntryFontSize; }
		public double BGUnitFontSize { get => ConfigConstants.E1_BGUnitFontSize; }
		public String BGUnitText { get => ConfigConstants.All_BGUnitText; }
		public String DateEntryFormat { get => ConfigConstants.E1_DateEntryFormat; }
		public double DateTimeEntryFontSize { get => ConfigConstants.E1_DateTimeEntryFontSize; }
		public double GlucoseErrorMessageFontSize { get => ConfigConstants.E1_BGErrorFontSize; }
		public double GlucoseErrorSpacingMessageFontSize { get => ConfigConstants.E1_BGErrorMsgSpacingFontSize; }
		public bool SpacingMessageIsVisible { get => ConfigConstants.E1_BGSpacingMsgIsVisible; }
		
		//  Settable variables that MUST NOTIFY ViewController if changed
		private String _progressBar;
		public String ProgressBar {
			// Raises the change for every assignment, even when the value is unchanged.
			set { _progressBar = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressBar")); }
		    get { return _progressBar; }
		}
		
		//  Settable variables that MUST NOTIFY ViewController if changed 
		private string _glucoseInput;
		private DateTime _entryDate;
		private TimeSpan _entryTime;
		
		/// <summary>
		/// Starts true so Next depends on the validity flags until editing is switched off.
		/// </summary>
		private bool _isEditingAllowed = true;

		public bool IsEditingAllowed
		{
			get => _isEditingAllowed; set
			{
				_isEditingAllowed = value; 
				// Recomputed before notifying, because turning editing off forces Next on
				// regardless of validity.
				IsNextEnabled = ShouldNextBeEnabled;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs( nameof(IsEditingAllowed) ) );
			}
		}
		
		/// <summary>
		/// The Reset Timer is passed in when constructed. Used to restart after more data input.
		/// </summary>
		public Action TellViewToResetE1Timer { get; set; }

		public String GlucoseInput {
			get => _glucoseInput;
			set { 
					_glucoseInput = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GlucoseInput")); 
			}
		}
		
		public DateTime EntryDate {
			get => _entryDate;
			set { 
					_entryDate = value;
					ValidateDateTime();
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EntryDate))); 
					// The view's timer is restarted after every date change, including ones that
					// fail validation.
					TellViewToResetE1Timer?.Invoke();
			}
		}

		public TimeSpan EntryTime {
			get => _entryTime;
			set
			{
				_entryTime = value;
				ValidateDateTime();
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EntryTime)));
				TellViewToResetE1Timer?.Invoke();
			}
		}
		
		public DateTime EntryDateTime
		{
			get
			{
				// Keeps only the calendar date of EntryDate and the hours, minutes and seconds of
				// EntryTime, so milliseconds are dropped; for example 2:30 PM on a given day
				// becomes that day at 14:30:00 local time.
				return new DateTime(EntryDate.Year, EntryDate.Month, EntryDate.Day, EntryTime.Hours, EntryTime.Minutes, EntryTime.Seconds, DateTimeKind.Local );
			}
		}

		private short _BGEntryInMgPerDL = -1;
		public short BGEntryInMgPerDL
		{
			get => _BGEntryInMgPerDL;
			// Private so only ValidateGlucose sets it; -1 marks no usable reading.
			private set
			{
				// Notifies only on a real change, but the timer reset below runs on every
				// assignment.
				if (value != _BGEntryInMgPerDL)
				{
					_BGEntryInMgPerDL = value; 
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BGEntryInMgPerDL)));
				}
				TellViewToResetE1Timer?.Invoke();
			}
		}
		
		private void ValidateDateTime()
		{
            PHE mostRecentBg = App.Database.GetMostRecentPHE();
            // With no stored reading this stays at DateTime.MinValue, so the first check below
            // passes for any realistic entry.
            DateTime prevBGTimestamp = new DateTime();
            if (mostRecentBg != null)
            {
                prevBGTimestamp = mostRecentBg.Timestamp;
            }

            IFixDateTime dateTimeProvider = DependencyService.Get<IFixDateTime>();
            DateTime now = dateTimeProvider != null ? dateTimeProvider.Now : DateTime.Now;
			// The entry must be at least one second after the previous reading: if that reading is
			// at 10:00:00, an entry of 10:00:00 fails and 10:00:01 passes.
			if (DateTime.Compare(EntryDateTime, prevBGTimestamp.AddSeconds(1.0)) < 0)
            {
                DateTimeErrorMessage = string.Format(ConfigConstants.E1_ErrMsgDateTimeAheadOfPrevBG, prevBGTimestamp);
                IsDateTimeValid = false;
                if ((scrollView1 != null) && (dateTimeError != null))
                {
                    // Not awaited, so validation returns before the scroll finishes.
                    scrollView1.ScrollToAsync(dateTimeError, ScrollToPosition.Start, false);
                }
            }
            else if (DateTime.Compare(EntryDateTime, now) > 0)
            {
                DateTimeErrorMessage = string.Format(ConfigConstants.E1_ErrMsgDateTimeCantBeInFuture);
                IsDateTimeValid = false;
                if ((scrollView1 != null) && (dateTimeError != null))
                {
                    scrollView1.ScrollToAsync(dateTimeError, ScrollToPosition.Start, false);
                }
            }
            else
            {
                DateTimeErrorMessage = "";
                IsDateTimeValid = true;
            }
		}

		public void ValidateGlucose()
		{
			// An empty input also falls through the code below: parsing fails, both range checks
			// are skipped, and the else branch clears the message and leaves IsGlucoseValid false.
			if (String.IsNullOrEmpty(GlucoseInput))
			{
				_BGEntryInMgPerDL = -1;
				IsGlucoseValid = false;
			}

			short BGInMgPerDLfromInputBG=-1;
			// Any unit other than the two handled leaves the value at -1.
			switch(ConfigConstants.All_BGUnitOfMeasure)
			{
				case ConfigConstants.BG_CONCENTRATION_UNIT.MG_DL: 
					short shorterTemp;
					// Input that is not a whole number in short range gives -1, which the next
					// check reports as below the minimum.
					if (Int16.TryParse(GlucoseInput, out shorterTemp))
						BGInMgPerDLfromInputBG = shorterTemp;
					else BGInMgPerDLfromInputBG = -1;
					break;
				case ConfigConstants.BG_CONCENTRATION_UNIT.MMOL_L:
					double doubleTemp;
					if (Double.TryParse(GlucoseInput, out doubleTemp))
						BGInMgPerDLfromInputBG = (short)Constants.SaveMgPerDlForEnteredMmolPerLTIMES10((int)(doubleTemp * (double)10.0));
					else BGInMgPerDLfromInputBG = -1;
					break;
			}
			
			// Valid range is 20 to 600 mg/dL inclusive; for example "15" in mg/dL lands here,
			// while "20" passes.
			if (BGInMgPerDLfromInputBG < 20  &&  !String.IsNullOrEmpty(GlucoseInput))
			{
                GlucoseErrorMessage = string.Format(ConfigConstants.E1_ErrMsgEnterAtLeast, ConfigConstants.E1_MinValidGlucoseEntryAsText);
				IsGlucoseValid = false;
				
				// Compares against the value stored by the previous call, so revalidating the same
				// bad value does not scroll or refocus again.
				if (BGInMgPerDLfromInputBG != _BGEntryInMgPerDL)
				{
					if ((scrollView1 != null)  &&  (errMsgLabel != null))
					{
						scrollView1.ScrollToAsync(errMsgLabel, ScrollToPosition.Start, false);
					}
					glucoseEntry?.Focus();
				}
			}
			else if (BGInMgPerDLfromInputBG > 600  &&  !String.IsNullOrEmpty(GlucoseInput))
			{
                GlucoseErrorMessage = string.Format(ConfigConstants.E1_ErrMsgEnterAtMost, ConfigConstants.E1_MaxValidGlucoseEntryAsText);
                IsGlucoseValid = false;
				
				if (BGInMgPerDLfromInputBG != _BGEntryInMgPerDL)
				{
					if ((scrollView1 != null)  &&  (errMsgLabel != null))
					{
						scrollView1.ScrollToAsync(errMsgLabel, ScrollToPosition.Start, false);
					}
					glucoseEntry?.Focus();
				}
			}
			else
			{
                GlucoseErrorMessage = "";
				IsGlucoseValid = !String.IsNullOrEmpty(GlucoseInput);
			}
			
			// Stored last so the comparisons above still see the previous value.
			BGEntryInMgPerDL = BGInMgPerDLfromInputBG;
		}

		private bool _isGlucoseValid;
		/// <summary>
		/// Raises no change event of its own; only IsNextEnabled is notified.
		/// </summary>
		public bool IsGlucoseValid 
		{ 
			get => _isGlucoseValid; 
			set 
			{ 
				_isGlucoseValid = value; 
				IsNextEnabled = ShouldNextBeEnabled;
			} 
		}
		
		private bool _isDateTimeValid;
		private bool IsDateTimeValid 
		{ 
			get => _isDateTimeValid; 
			set 
            { 
				_isDateTimeValid = value; 
				IsNextEnabled = ShouldNextBeEnabled;
			} 
		}

		private bool ShouldNextBeEnabled 
		{ 
			// Next is on when both the glucose and the date and time are valid and no Next click
			// is in progress, or whenever editing is not allowed.
			get => (IsGlucoseValid && IsDateTimeValid && !IsDoingNextButtonClick) || !IsEditingAllowed;
		}
		
		private bool _isDoingNextButtonClick = false;
		/// <summary>
		/// Set around the Next handling so the button is disabled while a click is being processed.
		/// </summary>
		public bool IsDoingNextButtonClick 
		{ 
			get => _isDoingNextButtonClick; 
			set 
			{ 
				_isDoingNextButtonClick = value; 
				IsNextEnabled = ShouldNextBeEnabled;
			} 
		}
		
		private bool _isNextEnabled;
		public bool IsNextEnabled {
			get => _isNextEnabled;
			set { 
					_isNextEnabled = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsNextEnabled))); 
			}
		}
		
		private String _glucoseErrorMessage;
		public String GlucoseErrorMessage {
			get => _glucoseErrorMessage;
			set { 
					_glucoseErrorMessage = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GlucoseErrorMessage))); 
			}
		}
		
		private String _dateTimeErrorMessage;
		public String DateTimeErrorMessage {
			get => _dateTimeErrorMessage;
			set { 
					_dateTimeErrorMessage = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DateTimeErrorMessage))); 
			}
		}
		
		//  Control variables (not connected to interface)
		public ScrollView scrollView1;
		public Entry glucoseEntry;
		public Label errMsgLabel;
		public Label dateTimeError;
		
		//  PropertyChange event for Xaml interface notification
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
