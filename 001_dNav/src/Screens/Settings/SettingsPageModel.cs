/*
 * Settings screen view model for turning PIN entry on or off and editing the 4-digit PIN and three
 * security answers. It reads the stored user record once, shows its values through "Saved"
 * properties, and lets the view edit a separate set of "Working" properties. Every working setter
 * raises PropertyChanged and recomputes IsSaveButtonEnabled, so Save is enabled only when the
 * working values differ from the saved ones and are complete. Initialize must run before the page
 * is shown; SaveWorked writes the working values back to the record and the database.
 */
using Xamarin.Forms;
using System;
using System.ComponentModel;

namespace dNav.Screens.Settings
{
    public class SettingsPageModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The record is fetched once in the constructor, and SaveWorked edits and writes back this
        /// same instance, so the Saved properties below read whatever it now holds.
        /// </summary>
        private readonly Database.UserDemographic User;

        public Color BackgroundColor => ConfigConstants.All_BackgroundColor;
        public String HelpIconText => ConfigConstants.All_HelpIconText;
        public String TitleText => ConfigConstants.SecSet_TitleText;
        public String SaveText => ConfigConstants.SecSet_SaveText;
        public String UsePINText => ConfigConstants.SecSet_UsePINText;
        public Double EntryWidthRequest => ConfigConstants.SecSet_EntryWidthRequest;
        public Double OutsideSpacing => ConfigConstants.SecSet_OutsideSpacing;
        public Thickness OutsidePadding => ConfigConstants.SecSet_OutsidePadding;
        public Double ButtonFontSize => ConfigConstants.All_ButtonsNotInE1to4FontSize;
        public Double LabelsFontSize => ConfigConstants.SecSet_LabelsFontSize;
        public Double ValuesFontSize => ConfigConstants.SecSet_ValuesFontSize;
        public Color AlwaysEnabledLabelsFontColor => ConfigConstants.SecSet_LabelsFontColor;
        public Color ValuesFontColor => ConfigConstants.SecSet_ValuesFontColor;
        /// <summary>
        /// Depends on the working flag, so the WorkingIsUsingPINEntry setter raises a change for
        /// this name as well as its own.
        /// </summary>
        public Color LabelsFontColor => this._workingIsUsingPINEntry ? ConfigConstants.SecSet_LabelsFontColor : ConfigConstants.SecSet_LabelsGreyedOutFontColor;
        public Thickness FramePadding => ConfigConstants.SecSet_FramePadding;
        public float FrameCornerRadius => ConfigConstants.SecSet_FrameCornerRadius;
        public Color FrameColor => ConfigConstants.SecSet_FrameColor;
        public String Enter4DigPinText => ConfigConstants.SecSet_Enter4DigPinText;
        public String PINResetText => ConfigConstants.SecSet_PINResetText;
        public String Question1Text => ConfigConstants.SecSet_Question1Text;
        public String Question2Text => ConfigConstants.SecSet_Question2Text;
        public String Question3Text => ConfigConstants.SecSet_Question3Text;

        /// <summary>
        /// The Saved values read as empty strings when PIN entry is off, so comparing them with
        /// cleared working fields finds no difference.
        /// </summary>
        private bool SavedIsUsingPINEntry => this.User.IsUsingPINEntry;
        /// <summary>
        /// The stored PIN is an integer, so leading zeros are restored for display and comparison:
        /// a stored 42 becomes "0042", which matches a typed "0042".
        /// </summary>
        private String SavedPIN => SavedIsUsingPINEntry ? this.User.PIN.ToString().PadLeft(4, '0') : "";
        private String SavedSecurityAnswer1 => SavedIsUsingPINEntry ? this.User.SecurityAnswer1 : "";
        private String SavedSecurityAnswer2 => SavedIsUsingPINEntry ? this.User.SecurityAnswer2 : "";
        private String SavedSecurityAnswer3 => SavedIsUsingPINEntry ? this.User.SecurityAnswer3 : "";

        private bool _workingIsUsingPINEntry;
        public bool WorkingIsUsingPINEntry
        {
            get => _workingIsUsingPINEntry;

            set
            {
                _workingIsUsingPINEntry = value;
                // Turning PIN entry off blanks all four fields through their own setters, and each
                // one raises its event. Turning it on keeps whatever was typed.
                this.WorkingPIN                = value ? this.WorkingPIN                : "";
                this.WorkingSecurityAnswer1    = value ? this.WorkingSecurityAnswer1    : "";
                this.WorkingSecurityAnswer2    = value ? this.WorkingSecurityAnswer2    : "";
                this.WorkingSecurityAnswer3    = value ? this.WorkingSecurityAnswer3    : "";
                this.PropertyChanged?.Invoke(this,  new PropertyChangedEventArgs("WorkingIsUsingPINEntry"));
                this.PropertyChanged?.Invoke(this,  new PropertyChangedEventArgs("LabelsFontColor"));
                // Recomputed last, after the fields are updated, so the result reflects the
                // cleared values.
                this.IsSaveButtonEnabled            = this.ShouldSaveButtonBeEnabled;
            }
        }

        private String _workingPIN;
        public String WorkingPIN
        {
            get => _workingPIN;

            set
            {
                _workingPIN = value;
                this.PropertyChanged?.Invoke(this,  new PropertyChangedEventArgs("WorkingPIN"));
                this.IsSaveButtonEnabled = ShouldSaveButtonBeEnabled;
            }
        }

        private String _workingSecurityAnswer1;
        public String WorkingSecurityAnswer1
        {
            get => _workingSecurityAnswer1;

            set
            {
                _workingSecurityAnswer1 = value;
                this.PropertyChanged?.Invoke(this,  new PropertyChangedEventArgs("WorkingSecurityAnswer1"));
                this.IsSaveButtonEnabled = ShouldSaveButtonBeEnabled;
            }
        }

        private String _workingSecurityAnswer2;
        public String WorkingSecurityAnswer2
        {
            get => _workingSecurityAnswer2;

            set
            {
                _workingSecurityAnswer2 = value;
                this.PropertyChanged?.Invoke(this,  new PropertyChangedEventArgs("WorkingSecurityAnswer2"));
                this.IsSaveButtonEnabled = ShouldSaveButtonBeEnabled;
            }
        }

        private String _workingSecurityAnswer3;
        public String WorkingSecurityAnswer3
        {
            get => _workingSecurityAnswer3;

            set
            {
                _workingSecurityAnswer3 = value;
                this.PropertyChanged?.Invoke(this,  new PropertyChangedEventArgs("WorkingSecurityAnswer3"));
                this.IsSaveButtonEnabled = ShouldSaveButtonBeEnabled;
            }
        }

        /// <summary>
        /// String inequality here compares contents. Before Initialize the working fields are null,
        /// so they count as different from the "" Saved values.
        /// </summary>
        private bool IsWorkingInfoUnsaved => SavedIsUsingPINEntry != WorkingIsUsingPINEntry
                                          || SavedPIN != WorkingPIN
                                          || SavedSecurityAnswer1 != WorkingSecurityAnswer1
                                          || SavedSecurityAnswer2 != WorkingSecurityAnswer2
                                          || SavedSecurityAnswer3 != WorkingSecurityAnswer3;

        /// <summary>
        /// Checks only length: the PIN must be exactly 4 characters, and each answer must be
        /// non-empty.
        /// </summary>
        private bool AreAllFieldsValid => !string.IsNullOrEmpty(WorkingPIN)                    && this.WorkingPIN.Length == 4
                                       && !string.IsNullOrEmpty(WorkingSecurityAnswer1)        && this.WorkingSecurityAnswer1.Length > 0
                                       && !string.IsNullOrEmpty(WorkingSecurityAnswer2)        && this.WorkingSecurityAnswer2.Length > 0
                                       && !string.IsNullOrEmpty(WorkingSecurityAnswer3)        && this.WorkingSecurityAnswer3.Length > 0;

        /// <summary>
        /// Save requires a change. If PIN entry is off, that change alone is enough; if it is on,
        /// all four fields must also pass AreAllFieldsValid.
        /// </summary>
        private bool ShouldSaveButtonBeEnabled => IsWorkingInfoUnsaved && ((this.WorkingIsUsingPINEntry && this.AreAllFieldsValid) || !this.WorkingIsUsingPINEntry);
        
        private bool _isSaveButtonEnabled;
        public bool IsSaveButtonEnabled
        {
            get => _isSaveButtonEnabled;

            set
            {
                _isSaveButtonEnabled = value;
                this.PropertyChanged?.Invoke(this,  new PropertyChangedEventArgs("IsSaveButtonEnabled"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SettingsPageModel()
        {
            // Requires App.Database to be ready when the page model is created.
            this.User = App.Database.GetUserDemographic();
        }

        public void Initialize()
        {
            // The flag is set first because its setter blanks the fields when false. The field
            // assignments after it then put the saved values in place.
            this.WorkingIsUsingPINEntry     = SavedIsUsingPINEntry;
            this.WorkingPIN                 = SavedIsUsingPINEntry ? SavedPIN                      : "";
            this.WorkingSecurityAnswer1     = SavedIsUsingPINEntry ? SavedSecurityAnswer1          : "";
            this.WorkingSecurityAnswer2     = SavedIsUsingPINEntry ? SavedSecurityAnswer2          : "";
            this.WorkingSecurityAnswer3     = SavedIsUsingPINEntry ? SavedSecurityAnswer3          : "";
            // Straight after loading, working equals saved, so this comes out false until the user
            // edits something.
            this.IsSaveButtonEnabled        = this.ShouldSaveButtonBeEnabled;
        }

        public bool SaveWorked()
        {
            // Disabled before writing so a second tap cannot start another save while this one
            // runs.
            this.IsSaveButtonEnabled    = false;

            try
            {
                this.User.SecurityPreference    = WorkingIsUsingPINEntry ? Constants.PreferPINEntry : "";
                // Int32.Parse throws on text that is not a number, such as "12a4", and that
                // exception is handled by the catch below like a database failure.
                this.User.PIN                   = WorkingIsUsingPINEntry ? Int32.Parse(WorkingPIN)  : 0;
                this.User.SecurityAnswer1       = WorkingIsUsingPINEntry ? WorkingSecurityAnswer1   : null;
                this.User.SecurityAnswer2       = WorkingIsUsingPINEntry ? WorkingSecurityAnswer2   : null;
                this.User.SecurityAnswer3       = WorkingIsUsingPINEntry ? WorkingSecurityAnswer3   : null;
                
                App.Database.UpdateUserDemographic(this.User);
            }
            catch 
            {
                // On failure the button is re-evaluated from the unchanged working values, so the
                // user can try again.
                this.IsSaveButtonEnabled = this.ShouldSaveButtonBeEnabled;
                return false;
            }

            // On success the button stays disabled, since the working values now match what was
            // just written.
            return true;
        }
    }
}
