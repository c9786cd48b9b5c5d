/*
 * Exposes home-page display settings, each read afresh from ConfigConstants on every access, plus
 * the name to greet the user by. The constructor reads the user demographic record once; CallMe
 * takes CallMeThis when it is set and FirstName otherwise, and stays null when no record exists.
 */
using Xamarin.Forms;
using dNav.Database;

namespace dNav.Model
{
    public class User
    {
        public Color BackgroundColor => ConfigConstants.All_BackgroundColor;

        public Thickness PagePadding => ConfigConstants.Home_PagePadding;

        public string WelcomeText => ConfigConstants.Home_WelcomeText;

        public double WelcomeFontSize => ConfigConstants.Home_WelcomeFontSize;

        public double CallMeFontSize => ConfigConstants.Home_CallMeFontSize;


        public string EnterGlucoseText => ConfigConstants.Home_EnterGlucoseText;

        public double BloodButtonFontSize => ConfigConstants.Home_BloodButtonFontSize;

        public Color BloodButtonColor => ConfigConstants.Home_BloodButtonColor;
        public string BloodButtonImageName => ConfigConstants.Home_BloodButtonImageName;

        public string LastTestText => ConfigConstants.Home_LastTestText;

        public double LastTestLabelFontSize => ConfigConstants.Home_LastTestLabelFontSize;

        public double LastTestEventLabelFontSize => ConfigConstants.Home_LastTestEventLabelFontSize;

        public double LastTestDayLabelFontSize => ConfigConstants.Home_LastTestDayLabelFontSize;

        public double LastTestTimeLabelFontSize => ConfigConstants.Home_LastTestTimeLabelFontSize;

        public string CallMe { get; set; }
        public User()
        {
            UserDemographic userDemog = App.Database.GetUserDemographic();
            if (userDemog != null)
            {
              // Example: a null or empty CallMeThis with FirstName set gives the first name; any
              // non-empty CallMeThis wins over FirstName.
              CallMe = (string.IsNullOrEmpty(userDemog.CallMeThis) ? userDemog.FirstName : userDemog.CallMeThis);
            }
        }


    }
}
