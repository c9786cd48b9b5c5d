/*
 * Exposes layout, text and visibility values for data binding, plus one settable progress string.
 * Every getter except ProgressBar returns a ConfigConstants value read fresh on each call and
 * raises no change notification, so bound views pick up only the value current when they read it.
 * ProgressBar is the only property with a setter and the only one that raises PropertyChanged.
 */
using Xamarin.Forms;

namespace dNav.Screens.BGReading
{
    public class SelectEventPageModel : System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// Backing store for ProgressBar. It is null until the setter first runs.
        /// </summary>
        private string _progressBar;

        /// <summary>
        /// Like the other configuration getters, this has no setter and no notification, so nothing
        /// here tells bindings to refresh it.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                return ConfigConstants.All_BackgroundColor;
            }
        }

        public string HelpIconText
        {
            get
            {
                return ConfigConstants.All_HelpIconText;
            }
        }


        // Outlet - UpAndDown arrow:
        public double UpNDownLabelFontSize
        {
            get
            {
                return ConfigConstants.E2_UpNDownLabelFontSize;
            }
        }

        /// <summary>
        /// The arrow label's visibility comes straight from the E2_ShowUpAndDownIndicators flag,
        /// not from any state held by this model.
        /// </summary>
        public bool UpNDownLabelIsVisible
        {
            get
            {
                return ConfigConstants.E2_ShowUpAndDownIndicators;
            }
        }

        public double ButtonFontSize
        {
            get
            {
                return ConfigConstants.E1to4_BackNextDoneFontSize;
            }
        }

        public Thickness PagePadding
        {
            get
            {
                return ConfigConstants.E1to4_PagePadding;
            }
        }

        /// <summary>
        /// This returns an int, unlike the double font sizes nearby.
        /// </summary>
        public int TopGridRowSpacing
        {
            get
            {
                return ConfigConstants.E2_TopGridRowSpacing;
            }
        }


        public bool ProgressBarIsVisible
        {
            get
            {
                return ConfigConstants.E1to4_ProgressBarIsVisible;
            }
        }

        public bool PageTitleIsVisible
        {
            get
            {
                return ConfigConstants.E1to4_PageTitleIsVisible;
            }
        }

        public double TitleFontSize
        {
            get
            {
                return ConfigConstants.E1to4_TitleFontSize;
            }
        }

        public string TitleText
        {
            get
            {
                return ConfigConstants.E2_Title;
            }
        }

        public string BackText
        {
            get
            {
                return ConfigConstants.E1to4_BackText;
            }
        }

        public string NextText
        {
            get
            {
                return ConfigConstants.E1to4_NextText;
            }
        }

        // +++++++++++++++++++++ Outlets +++++++++++++++++
        // Outlet
        public double EventFontSize
        {
            get { return ConfigConstants.E2_EventFontSize; }
        }

        // Outlet - Progress:
        public string ProgressBar
        {
            get
            {
                return _progressBar;
            }

            set
            {
                // The value is stored before the event fires, so handlers that read ProgressBar
                // see the new value.
                _progressBar = value;
                // This fires on every set, even when the value is unchanged. The null-conditional
                // call skips the raise when nothing has subscribed.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ProgressBar)));
            }
        }

        /// <summary>
        /// Only ProgressBar's setter raises this event.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
