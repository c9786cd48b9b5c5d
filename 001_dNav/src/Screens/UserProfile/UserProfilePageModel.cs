/*
 * Supplies read-only values for the user profile screen. All properties but LanvilorID return a
 * fixed ConfigConstants entry for colours, titles, row layout, font size and prompt or button
 * text. LanvilorID is read from the stored user demographic record.
 */
using Xamarin.Forms;
namespace dNav.Screens.UserProfile
{
    public class UserProfilePageModel
    {
        public Color BackgroundColor { get { return ConfigConstants.All_BackgroundColor; } }
        public string HelpIconText { get { return ConfigConstants.All_HelpIconText; } }

        public string TitleText { get { return ConfigConstants.Profile_TitleText; } }
        public string RefToMeAsTitleText { get { return ConfigConstants.Profile_RefToMeAsTitleText; } }

        public int RowHeight { get { return ConfigConstants.Profile_RowHeight; } }
        public Thickness PaddingOnRow { get { return ConfigConstants.Profile_PaddingOnRow; } }
        public double RowContentFontSize { get { return ConfigConstants.Profile_RowContentFontSize; } }


        public string ReferToMeAsText { get { return ConfigConstants.Profile_ReferToMeAsText; } }
        public string ChangeReferToMeAsPromptText { get { return ConfigConstants.Profile_ChangeReferToMeAsPromptText; } }
        public string ChangeReferToMeAsSaveText { get { return ConfigConstants.Profile_ChangeReferToMeAsSaveText; } }

        public string IDText { get { return ConfigConstants.Profile_IDText; } }
        /// <summary>
        /// Queried from the database on every get rather than cached, so each read reflects the
        /// currently stored demographic record.
        /// </summary>
        public int LanvilorID { get { return App.Database.GetUserDemographic().LanvilorID; } }

        public string ReleaseLicenseText { get { return ConfigConstants.Profile_ReleaseLicenseKeyText; } }
    }
}
