using Xamarin.Forms;
using System.ComponentModel;
using Xamarin.Forms.Xaml;

namespace dNav.Screens.BGReading
{
    public class DosageUpdatedPageModel : INotifyPropertyChanged
    {
        private string _message;

        /// <summary>
        /// These values come from ConfigConstants and never raise a change notice, so bindings read
        /// them once.
        /// </summary>
        public Color BackgroundColor
        {
            get { return ConfigConstants.All_BackgroundColor; }
        }

        public double ButtonFontSize
        {
            get { return ConfigConstants.E1to4_BackNextDoneFontSize; }
        }

        public string NextText
        {
            get { return ConfigConstants.E1to4_NextText; }
        }

        public Thickness PagePadding
        {
            get { return ConfigConstants.E1to4_PagePadding; }
        }

        public double MessageFontSize
        {
            get { return ConfigConstants.E7_MessageFontSize; }
        }

        public string Message
        {
            set
            {
                _message = value;
                // Raised on every assignment, even when the text is unchanged, so bound views
                // refresh each time. The null check covers the case where no view has subscribed
                // yet.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Message"));
                }
            }
            get { return _message; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
