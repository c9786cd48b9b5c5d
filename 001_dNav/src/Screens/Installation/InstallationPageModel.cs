/*
 * Backs an installation and registration screen by exposing display text, sizes and input state
 * for data binding, and raises PropertyChanged when a bound value changes. Replacing ConfigList
 * clears the selection. Choosing a SelectedConfig copies that configuration's label and message
 * texts into the text properties and writes its welcome text into shared ConfigConstants state.
 * The LicenseKey and ConfirmationCode setters recompute IsRegisterEnabled through
 * ShouldRegisterBeEnabled. The install or upgrade message is derived from UpgradeSuccessful,
 * UpgradedFromThisBuild and the current selection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using dNav.Common.Models;
using dNav.Screens;

namespace dNav.Screens.Installation
{
    public class InstallationPageModel : INotifyPropertyChanged
    {
        #region Variables, Constructors

        /// <summary>
        /// Source list for the configuration picker; its setter resets the selection so an item
        /// from an earlier list does not stay selected.
        /// </summary>
        private List<WebServicesConfigurationDTO> _configList;
        private WebServicesConfigurationDTO _selectedConfig;

        private int _upgradedFromThisBuild;
        private string _licenseKey;
        private string _confirmationCode;
        private bool _isRegisterEnabled;
        /// <summary>
        /// Starts true, so InstallOrUpgradeMessageText shows a welcome text rather than the error
        /// text until false is assigned through UpgradeSuccessful.
        /// </summary>
        public bool _upgradeSuccessful = true;


        /// <summary>
        /// Texts start from ConfigConstants defaults or empty strings; the license,
        /// confirmation-code and error texts stay empty until a configuration is selected.
        /// </summary>
        public InstallationPageModel()
        {
            SelectConfigText = ConfigConstants.Install_SelectConfigText;
            LicenseKeyText = "";
            ConfCodeText = "";
            RegisterButtonText = ConfigConstants.Install_RegisterButtonText;
            RetryButtonText = ConfigConstants.Install_TryAgainButtonText;
            
            CouldNotReachEndpointText = "";
            ErrorTryingToRegisterText = "";
        }
        #endregion

        #region Getters/Setters
        public Color BackgroundColor
        {
            get { return ConfigConstants.All_BackgroundColor; }
        }
        public string TitleText
        {
            get { return ConfigConstants.Install_TitleText; }
        }
        public string ImageName
        {
            get { return ConfigConstants.Install_ImageName; }
        }
        /// <summary>
        /// Private setters: after construction, only the SelectedConfig setter replaces these
        /// values.
        /// </summary>
        public string SelectConfigText { get; private set; }
        public string LicenseKeyText { get; private set; }
        public string ConfCodeText { get; private set; }

        public double LicenseKeyWidthRequest { 
            get { return ConfigConstants.Install_LicenseKeyWidthRequest; }
        }
        public double ConfCodeWidthRequest
        {
            get { return ConfigConstants.Install_ConfCodeWidthRequest; }
        }
        public double LabelsFontSize
        {
            get { return ConfigConstants.Install_LabelsFontSize; }
        }
        public double ErrorFontSize
        {
            get { return ConfigConstants.Install_ErrorFontSize; }
        }


        public string CouldNotReachEndpointText { get; set; }
        public string ErrorTryingToRegisterText { get; set; }
        public string RegisterButtonText { get; private set; }
        public string RetryButtonText { get; set; }

        public List<WebServicesConfigurationDTO> ConfigList
        {
            get { return _configList; }
            set
            {
                _configList = value;
                // Clearing the selection here, then raising IsAConfigSelected and SelectedConfig,
                // keeps the picker and the controls that depend on a selection in step with the
                // new list.
                _selectedConfig = null;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConfigList)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAConfigSelected)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedConfig)));
            }
        }

        public WebServicesConfigurationDTO SelectedConfig
        {
            get { return _selectedConfig; }
            set
            {
                // Different sentinel ids stand in for null on each side. A null new value is still
                // filtered out by the null check below, so assigning null clears the selection but
                // leaves the earlier texts in place. Re-selecting an item with the same
                // WebServicesConfiguration1up as the current one also skips the refresh.
                int oldId = _selectedConfig == null ? -123 : _selectedConfig.WebServicesConfiguration1up;
                _selectedConfig = value;
                int newId = _selectedConfig == null ? -456 : _selectedConfig.WebServicesConfiguration1up;
                if (oldId != newId && _selectedConfig != null)
                {
                    SelectConfigText = _selectedConfig.SelectConfigLabelText;
                    LicenseKeyText = _selectedConfig.LicCodeLabelText;
                    ConfCodeText = _selectedConfig.ConfKeyLabelText;
                    RegisterButtonText = _selectedConfig.RegisterButtonText;
                    // The endpoint text is a format string whose {0} placeholder receives the
                    // display name; string.Format throws if the format text is null or malformed.
                    CouldNotReachEndpointText = string.Format(_selectedConfig.CouldNotReachEndpointText, _selectedConfig.DisplayName);
                    ErrorTryingToRegisterText = _selectedConfig.ErrorTryingToRegisterText;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectConfigText)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LicenseKeyText)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConfCodeText)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RegisterButtonText)));

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAConfigSelected)));
                    // Writes into shared static state, so the default branch of
                    // InstallOrUpgradeMessageText, and any other reader of Install_WelcomeText,
                    // sees the selected configuration's welcome text.
                    ConfigConstants.Install_WelcomeText = _selectedConfig.SuccessAndWelcomeText;
                }
            }
        }
        public bool IsAConfigSelected
        {
            get { return _selectedConfig != null; }
        }

        public int UpgradedFromThisBuild
        {
            get { return _upgradedFromThisBuild; }
            set
            {
                _upgradedFromThisBuild = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpgradedFromThisBuild)));
                // InstallOrUpgradeMessageText is computed from this value, so its change is raised
                // as well.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InstallOrUpgradeMessageText)));
            }
        }
        public bool UpgradeSuccessful
        {
            get { return _upgradeSuccessful; }
            set
            {
                _upgradeSuccessful = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpgradeSuccessful)));
                // Raised for the same reason as in UpgradedFromThisBuild: the message text reads
                // this flag first.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InstallOrUpgradeMessageText)));
            }
        }
        public string InstallOrUpgradeMessageText
        {
            get
            {
                // A failed upgrade overrides the build number. The selected configuration's retry
                // text is shown, or the ConfigConstants fallback when nothing is selected or that
                // text is null.
                if (!this.UpgradeSuccessful)
                {
                    return _selectedConfig?.ErrorRegisteringTryAgainText ?? ConfigConstants.Install_CantHitGlobalRegistry;
                }

                // Only builds 53, 65 and 66 map to special texts, and for 53 the text also depends
                // on Constants.IsAndroid. For example, 65 returns
                // Install_WelcomeTextUpgradeFrom65, while 0 (the field's default) or any other
                // value falls to Install_WelcomeText.
                switch (this.UpgradedFromThisBuild)
                {
                    case 53:
                        if (!Constants.IsAndroid)
                        {
                            return ConfigConstants.Install_WelcomeTextUpgradeFrom54;
                        }
                        return ConfigConstants.Install_WelcomeTextUpgradeFrom53;
                    case 65:
                        return ConfigConstants.Install_WelcomeTextUpgradeFrom65;
                    case 66:
                        return ConfigConstants.Install_WelcomeTextUpgradeFrom70;
                    default:
                        return ConfigConstants.Install_WelcomeText;
                }
            }
        }
        public string LicenseIsNotActiveText
        {
            get
            {
                // Returns an empty string, not null, when no configuration is selected or its text
                // is null.
                return _selectedConfig?.LicenseIsNotActiveText ?? "";
            }
        }


        public string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                _licenseKey = value;
                // Recomputed on every assignment, before LicenseKey is raised, so the register
                // button tracks both input fields.
                IsRegisterEnabled = ShouldRegisterBeEnabled();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LicenseKey)));
            }
        }
        public string ConfirmationCode
        {
            get { return _confirmationCode; }
            set
            {
                _confirmationCode = value;
                IsRegisterEnabled = ShouldRegisterBeEnabled();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConfirmationCode)));
            }
        }
        public bool IsRegisterEnabled
        {
            get { return _isRegisterEnabled; }
            set
            {
                _isRegisterEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRegisterEnabled)));
            }
        }
        #endregion

        #region Methods
        private bool ShouldRegisterBeEnabled()
        {
            // Guards the Length reads below against a null key or code.
            if (string.IsNullOrEmpty(LicenseKey) || string.IsNullOrEmpty(ConfirmationCode))
            {
                return false;
            }
            // Exact lengths are required. Key "ABC123" (6 characters) with code "12345" (5
            // characters) gives false, while "ABC123" with "1234" gives true.
            return LicenseKey.Length == 6 && ConfirmationCode.Length == 4;
        }
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
