/*
 * View model for a license-release screen that fills its labels from the web service endpoint
 * config in the database and the other display values from fixed constants. Typing into LicenseKey
 * or ConfirmationCode recomputes IsReleaseLicenseEnabled, and each change is announced through
 * PropertyChanged so bound controls refresh.
 */
using dNav.Database;
using Xamarin.Forms;

namespace dNav.Screens.Installation
{
    public class ReleaseLicensePageModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Both inputs start as null, so the release button stays disabled until each is set to a
        /// value of the right length.
        /// </summary>
        string _licenseKey = null;
        string _confirmationCode = null;

        bool _isReleaseLicenseEnabled = false;
        public ReleaseLicensePageModel()
        {
            // The database instance is queried once per construction, so label texts changed later
            // in the config appear only on a new model.
            WebServiceEndpointsConfig webServiceEndpoints = dNavDatabase.GetDatabaseInstance().GetWebServiceEndpointsConfig();
            LicenseKeyText = webServiceEndpoints.LicCodeLabelText;
            ConfCodeText = webServiceEndpoints.ConfKeyLabelText;

            ReleaseLicenseButtonText = ConfigConstants.Profile_ReleaseLicenseKeyText;
        }

        public Color BackgroundColor { get { return ConfigConstants.All_BackgroundColor; } }
        public string TitleText { get { return ConfigConstants.Unregister_TitleText; } }
        public string ImageName { get { return ConfigConstants.Unregister_ImageName; } }
        public string LicenseKeyText { get; private set; }
        public string ConfCodeText { get; private set; }

        public double LicenseKeyWidthRequest { get { return ConfigConstants.Install_LicenseKeyWidthRequest; } }
        public double ConfCodeWidthRequest { get { return ConfigConstants.Install_ConfCodeWidthRequest; } }
        public double LabelsFontSize { get { return ConfigConstants.Install_LabelsFontSize; } }
        public double ErrorFontSize { get { return ConfigConstants.Install_ErrorFontSize; } }

        public string ReleaseLicenseButtonText { get; private set; }

        /// <summary>
        /// The installed configuration is the selected one here, so its entries are always on.
        /// </summary>
        public bool IsAConfigSelected => true;

        public string LicenseKey
        {
            get
            {
                return _licenseKey;
            }
            set
            {
                _licenseKey = value;
                // The enabled state is recomputed before this property's own change is raised, so
                // listeners get the IsReleaseLicenseEnabled event first.
                IsReleaseLicenseEnabled = ShouldReleaseLicenseBeEnabled();
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(LicenseKey)));
            }
        }

        public string ConfirmationCode
        {
            get
            {
                return _confirmationCode;
            }
            set
            {
                _confirmationCode = value;
                IsReleaseLicenseEnabled = ShouldReleaseLicenseBeEnabled();
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ConfirmationCode)));
            }
        }

        public bool IsReleaseLicenseEnabled
        {
            get
            {
                return _isReleaseLicenseEnabled;
            }
            set
            {
                // The event is raised on every set, even when the value has not changed.
                _isReleaseLicenseEnabled = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsReleaseLicenseEnabled)));
            }
        }

        bool ShouldReleaseLicenseBeEnabled()
        {
            // The empty check also guards against null, so the Length reads below cannot fail on a
            // cleared field.
            if (string.IsNullOrEmpty(LicenseKey) || string.IsNullOrEmpty(ConfirmationCode))
            {
                return false;
            }

            // Only exact lengths pass: a 6-character key with a 4-character code enables the
            // button, while a 7-character key or a 3-character code disables it. The characters
            // themselves are not checked.
            return LicenseKey.Length == 6 && ConfirmationCode.Length == 4;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
