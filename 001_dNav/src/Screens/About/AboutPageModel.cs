/*
 * Serves as the binding model for the About screen. Most properties pass through text, colours and
 * sizes from ConfigConstants, while others query App.Database for queued counts, heartbeat
 * failures and user details, and format the last sync time. SetCurrentValue seeds the config
 * picker silently from the active constant set ID. Choosing a different set through SelectedConfig
 * switches the constants, raises change notifications, hides the picker and then replaces the main
 * page with a dialog that stays until restart. Change events are raised only for the
 * picker-related properties; everything else is recomputed on each read.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dNav.Interfaces;
using dNav.TitrationIntegrationHelper;

namespace dNav.Screens.About
{
    public class AboutPageModel : INotifyPropertyChanged
    {
        private bool _IsConfigPickerShowing;

        private ConfigPickerDTO _selectedConfig;

      
        public Color BackgroundColor => ConfigConstants.All_BackgroundColor;
        public string HelpIconText => ConfigConstants.All_HelpIconText;
        public string TitleText => ConfigConstants.About_TitleText;
        public AboutPageModel()
        {
        }

        public string MyVersionInfo => DependencyService.Get<IAppVersion>()
           .GetVersionAndBuildStringUsingFormat(ConfigConstants.About_VersionInfoText);

        public string QueuedLabel => ConfigConstants.About_QueuedLabel;

        /// <summary>
        /// Lists unsynced PHEs then unsynced IDFs, for example "3, 5". When titration runs in the
        /// cloud, a second line adds untitrated PHEs and unsynced SaaS IDFs, giving "3, 5\n2, 1".
        /// </summary>
        public string QueuedInfo
        {
            get
            {
                var unsyncedIDFs = App.Database.GetUnsyncedIDFs().Count;
                var unsyncedPHEs = App.Database.GetUnsyncedPHEs().Count;
                string ans;
                ans = $"{unsyncedPHEs}, {unsyncedIDFs}";

                if (App.Database.GetUserDemographic().TitrationLocation == TitrationLocation.InCloud)
                {
                    var unsyncedSaaSIDFs = App.Database.GetUnsyncedSaaSIDFs().Count;
                    var unTitratedPHEs = App.Database.GetUnTitratedPHEs().Count;
                    ans = $"{ans}\n{unTitratedPHEs}, {unsyncedSaaSIDFs}";
                }

                return ans;
            }
        }

        public string AttemptsLabel => ConfigConstants.About_AttemptsLabel;

        public string AttemptsInfo => $"{App.Database.HeartbeatFailuresSinceASuccessCount}";

        public string CopyrightInfo =>  ConfigConstants.About_Copyright;

        public int LanvilorID => App.Database.GetUserDemographic().LanvilorID;

        public double RowHeight => ConfigConstants.About_RowHeight;

        /// <summary>
        /// Adds one extra row height only on Android, where the close button is shown, so a row
        /// height of 40 becomes 80 there and stays 40 elsewhere.
        /// </summary>
        public double RowHeightWithCloseMe => ConfigConstants.About_RowHeight + (IsCloseMeVisible ? RowHeight : 0);

        public double SLRowHeight => ConfigConstants.About_RowHeightOfSL;

        /// <summary>
        /// Grows the row by 46 while the picker is open; the IsConfigPickerShowing setter raises a
        /// change for this property so the layout resizes.
        /// </summary>
        public double SLRowHeightWithConfig => ConfigConstants.About_RowHeightOfSL + (_IsConfigPickerShowing ? 46 : 0);
        public double SLRowHeightWithCloseMe => ConfigConstants.About_RowHeightOfSLWithClosMe;

        public Thickness PaddingOnRow => ConfigConstants.About_PaddingOnRow;

        
        public string VersionText => ConfigConstants.About_VersionText;

        public string UDIText => ConfigConstants.About_UDIText;

        public string UDI
        {
            get 
            { 
                // Returns a placeholder when no IAppVersion service is registered. Otherwise it
                // combines the base UDI text, the stored endpoint suffix (empty when there is no
                // config or suffix) and the active constant set's suffix.
                var service = DependencyService.Get<IAppVersion>();
                if(service == null)
                {
                    return "???";
                }

                var udiSuffix = App.Database.GetWebServiceEndpointsConfig()?.UDISuffix ?? "";
                var configUDISuffix = ConfigConstants.ConfigConstantsUDISuffix;
                var toReturn = service.GetUDI(ConfigConstants.All_UDIText, udiSuffix, configUDISuffix);
                return toReturn;
            }
        }

        public bool IsCloseMeVisible => (DeviceInfo.Platform == DevicePlatform.Android);
        public string CloseMeText => ConfigConstants.About_CloseMeText;
        public double CloseMeTextFontSize => ConfigConstants.All_ButtonsNotInE1to4FontSize;

        public string ConfigText => ConfigConstants.About_ConfigText;
        public string ConfigInfo => ConfigConstants.ConfigConstantsName??"";
        public bool IsConfigPickerShowing
        {
            get => _IsConfigPickerShowing;
            // Raises both events on every set, even when the value is unchanged, because
            // SLRowHeightWithConfig depends on this flag.
            set
            { 
                _IsConfigPickerShowing = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConfigPickerShowing)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SLRowHeightWithConfig)));
            }
        }
        public string ConfigPickerInstructionText => ConfigConstants.About_ConfigPickerInstructionText;

        public IList<ConfigPickerDTO> ConfigList => ConfigConstants.About_GetConfigs;

        public ConfigPickerDTO SelectedConfig
        {
            get => _selectedConfig;
            set
            {
                int myID = ConfigConstants.ConfigConstantsSetID;
                _selectedConfig = value;
                // A null selection is given -456 so it can be compared with the active set ID; it
                // still falls through to simply hiding the picker below.
                int selectedID = _selectedConfig == null? -456: _selectedConfig.ConstantSetID;
                if(myID != selectedID)
                {
                    
                    // Only a non-null selection of a different set switches the constants;
                    // ConfigInfo is re-announced because it reflects the new set's name.
                    if (_selectedConfig != null)
                    {
                        ConfigConstants.ChangeUserSelectableConfig(_selectedConfig);
                        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedConfig)));
                        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConfigInfo)));
                        this.IsConfigPickerShowing = false;

                        var dPg = new DialogPage()
                        {
                            Title = ConfigConstants.About_ConfigChangedTitleText,
                            MessagesDelimByPipe = ConfigConstants.About_ConfigChangedMessageText,
                            StayOnThisDialogPageTillRestart = true,
                        };

                        // The dialog is wrapped in a navigation page without a back button. The
                        // page swap is deferred through the timer and marshalled onto the main
                        // thread, so it happens after this setter returns rather than during the
                        // binding update.
                        var page = ((App)Application.Current).CreateNavPageForNavigationWithNoBackButton(dPg);
                        TimerManager.Shared.StartTimer(0.015, () =>
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                ((App)Application.Current).MainPage = page;
                            });
                        }, false);
                        // Returns early because the picker was already hidden above.
                        return;
                    }
                }

                // Reached when the current set is reselected or the selection is null; the picker
                // closes and no switch happens.
                this.IsConfigPickerShowing = false;
                
            }
        }

        /// <summary>
        /// Assigns the backing field directly, bypassing the SelectedConfig setter, so no constant
        /// switch or restart dialog is triggered. The first entry matching the active ID wins; if
        /// none matches, the selection and events are left untouched.
        /// </summary>
        public void SetCurrentValue()
        {
            var myID = ConfigConstants.ConfigConstantsSetID;
            foreach(var config in this.ConfigList)
            {
                if (myID == config.ConstantSetID)
                {
                    _selectedConfig = config;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedConfig)));
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConfigInfo)));
                    break;
                }
            }
        }

        public double RowContentFontSize => ConfigConstants.About_RowContentFontSize;

        public string LastSyncLabel => ConfigConstants.About_LastSyncLabel;

        public string LastSync
        {
            get
            {
                var lastSync = App.LastSyncWithServerUTC;
                var lastSyncLocal = lastSync.ToLocalTime();
                string ans;
                // DateTime.MinValue on the UTC value means no sync has happened yet. The check
                // uses the unconverted value, since local conversion could shift it.
                if (lastSync == DateTime.MinValue)
                {
                    ans = ConfigConstants.About_NeverText;
                }
                else
                {
                    string when;
                    var fixDateTime = DependencyService.Get<IFixDateTime>();
                    // A registered IFixDateTime service supplies "now" in place of the system
                    // clock.
                    DateTime now = (fixDateTime==null ? DateTime.Now : fixDateTime.Now);
                    if (lastSyncLocal.Date.Equals(now.Date))
                    {
                        when = ConfigConstants.About_TodayText;
                    }
                    else
                    {
                        // Counts calendar days, not elapsed hours, so a sync at 23:59 two dates
                        // ago counts as 2. That value fills the template along with the formatted
                        // date.
                        var days = (now.Date - lastSyncLocal.Date).Days;
                        if (days == 1)
                        {
                            when = ConfigConstants.About_YesterdayText;
                        }
                        else
                        {
                            var fullDay = lastSyncLocal.ToString(string.Format(ConfigConstants.About_LastSyncWhenTemplate));
                            when = string.Format(ConfigConstants.About_LastSyncTemplate, fullDay, days);
                        }

                    }
                    
                    // The time text is appended directly after the day text with no separator
                    // here, so any spacing must come from the templates.
                    when = when + (lastSyncLocal.ToString(string.Format(ConfigConstants.About_LastSyncTimeTemplate)));
                    ans = when;
                }
                return ans;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

    }
} 
