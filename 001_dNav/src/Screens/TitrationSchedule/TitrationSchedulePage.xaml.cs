/*
 * Builds the personalised plan text for the titration schedule screen. The constructor reads the
 * stored user demographic and the most recent IDF record, and only proceeds if both exist. It then
 * loads all drugs and uses the IDF's regimen to pick the basal, bolus or premixed table entries.
 * Each entry is resolved to a Drug through GetDrug, and the drug names and the user's name fill a
 * regimen-specific template. GetDrug depends on the drugs field being loaded first.
 */
using dNav.Database;
using dNav.Screens._NavStarter;
using Lanvilor.dNav.Interfaces.General;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dNav.Screens.TitrationSchedule
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitrationSchedulePage : SitsOnEmptyBottomPageContentPage
    {
        /// <summary>
        /// Filled only when both records exist; until then GetDrug returns null through the
        /// null-conditional call.
        /// </summary>
        List<Drug> drugs;
        public TitrationSchedulePage()
        {
            // Must run before the assignment to regimenSpecificText, because that element is
            // created from the XAML.
            InitializeComponent();
            var demo = App.Database.GetUserDemographic();
            var currentIDF = App.Database.GetMostRecentIDF();

            // If either record is missing, the label keeps whatever the XAML gave it.
            if(demo != null && currentIDF != null)
            {

                drugs = App.Database.GetAllDrugs();

                Drug longDrug = null;
                Drug shortDrug = null;
                Drug premixedDrug = null;


                BasalDrug longDB = null;
                BolusDrug shortDB = null;
                PreMixedDrug premixedDB = null;

                var regimentSpecificText = string.Empty;

                // A non-empty preferred name wins; for example, an empty CallMeThis falls back to
                // FirstName.
                var name = !string.IsNullOrEmpty(demo.CallMeThis) ? demo.CallMeThis : demo.FirstName;
                
                // Regimen1 uses basal only and Regimen2 uses premixed only, while Regimen3 and
                // Regimen4 use basal plus bolus. Any other value leaves the text empty.
                switch (currentIDF.Regimen)
                {
                    case Regimen.Regimen1:

                        // Two-step lookup: the IDF holds the basal table's ID, and that row's
                        // Drug1up selects the Drug.
                        longDB = App.Database.GetAllBasalDrugs().Find(d => d.BasalDrug1up == currentIDF.LongActingInsulinDrugType);
                        longDrug = GetDrug(longDB.Drug1up);

                        regimentSpecificText = string.Format(ConfigConstants.Treat_Reg1Text, name, longDrug.Name);
                        break;

                    case Regimen.Regimen2:

                        premixedDB = App.Database.GetAllPreMixedDrugs().Find(d => d.PreMixedDrug1up == currentIDF.PremixedInsulinDrugType);
                        premixedDrug = GetDrug(premixedDB.Drug1up);

                        regimentSpecificText = string.Format(ConfigConstants.Treat_Reg2Text, name, premixedDrug.Name);

                        break;

                    case Regimen.Regimen3:

                        longDB = App.Database.GetAllBasalDrugs().Find(d => d.BasalDrug1up == currentIDF.LongActingInsulinDrugType);
                        shortDB = App.Database.GetAllBolusDrugs().Find(d => d.BolusDrug1up == currentIDF.ShortActingInsulinDrugType);
                        longDrug = GetDrug(longDB.Drug1up);
                        shortDrug = GetDrug(shortDB.Drug1up);

                        regimentSpecificText = string.Format(ConfigConstants.Treat_Reg3Text, name, longDrug.Name, shortDrug.Name);

                        break;

                    case Regimen.Regimen4:

                        longDB = App.Database.GetAllBasalDrugs().Find(d => d.BasalDrug1up == currentIDF.LongActingInsulinDrugType);
                        shortDB = App.Database.GetAllBolusDrugs().Find(d => d.BolusDrug1up == currentIDF.ShortActingInsulinDrugType);
                        longDrug = GetDrug(longDB.Drug1up);
                        shortDrug = GetDrug(shortDB.Drug1up);

                        regimentSpecificText = string.Format(ConfigConstants.Treat_Reg4Text, name, longDrug.Name, shortDrug.Name);

                        break;
                }

                regimenSpecificText.Text = regimentSpecificText;
            }
   
        }


        /// <summary>
        /// Linear search over the cached list, returning the first match or null.
        /// </summary>
        Drug GetDrug(int drug1up)
        {
            return drugs?.Find(d => d.Drug1up == drug1up);
        }
	}
}
