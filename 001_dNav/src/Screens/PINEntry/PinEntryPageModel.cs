/*
 * Supplies the PIN entry screen's colours, texts, padding and font sizes as read-only properties,
 * each getter reading the matching ConfigConstants value on every access, so a view can bind to
 * them.
 */
using Xamarin.Forms;

namespace dNav.Screens.PINEntry
{
    class PinEntryPageModel
    {
        /// <summary>
        /// The class holds no state and raises no change notifications, so bound views pick up a
        /// changed constant only when they read it again.
        /// </summary>
        public Color BackgroundColor => ConfigConstants.All_BackgroundColor;
        public string TitleText => ConfigConstants.PinEntry_TitleText;
        public Thickness PagePadding => ConfigConstants.PinEntry_PagePadding;
        public string EnterPinText => ConfigConstants.PinEntry_EnterPinText;
        public double EnterPinFontSize => ConfigConstants.PinEntry_EnterPinFontSize;
        public string ForgotPinButtonText => ConfigConstants.PinEntry_ForgotPinButtonText;
        public double ForgotPinFontSize => ConfigConstants.PinEntry_ForgotPinFontSize;
        public double VersionFontSize => ConfigConstants.PinEntry_VersionFontSize;
        public string InvalidPinText => ConfigConstants.PinEntry_InvalidPinText;
        public Color InvalidPinColor => ConfigConstants.PinEntry_InvalidPinColor;
        public double InvalidPinFontSize => ConfigConstants.PinEntry_InvalidPinFontSize;
    }
}
