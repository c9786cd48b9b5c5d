using System.Collections.Generic;

namespace dNav.Common
{
    /// <summary>
    /// No list is created here, so any list missing from the JSON stays null.
    /// </summary>
    public class APIInfoDTO
    {
        public APIInfo APIInfo { get; set; }
        public List<BasalDrugInfo> LongActingDrugs { get; set; }
        public List<BolusDrugInfo> ShortActingDrugs { get; set; }
        public List<PremixedDrugInfo> PremixedDrugs { get; set; }

    } // end of class APIInfoDTO

    public class APIInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Version and Deployed stay raw strings; nothing here parses them.
        /// </summary>
        public string Deployed { get; set; }

    } // end of class APIInfo

    /// <summary>
    /// Each subclass carries its own type code next to the shared Type.
    /// </summary>
    public class DrugInfo
    {
        public int Type { get; set; }
        public string Name { get; set; }
    } // end of class DrugInfo

    public class BasalDrugInfo : DrugInfo
    {
        public int BasalType { get; set; }
    } // end of class BasalDrugInfo

    public class BolusDrugInfo : DrugInfo
    {
        public int BolusType { get; set; }
    } // end of class BolusDrugInfo

    public class PremixedDrugInfo : DrugInfo
    {
        public int PremixedType { get; set; }
    } // end of class PremixedDrugInfo

} // end of namespace dNav.Common
