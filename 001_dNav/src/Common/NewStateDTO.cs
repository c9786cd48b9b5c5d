using System.Collections.Generic;

namespace dNav.Common
{
    public class NewStateDTO
    {
        public int LanvilorID { get; set; }
        public int Scenario1up { get; set; }
        public string ExtraData { get; set; }
        /// <summary>
        /// Either list stays null when absent from the JSON.
        /// </summary>
        public List<IdfDTOSaaS> IDFs { get; set; }
        public List<PheDTOSaaS> PHEs { get; set; }

    } // end of class NewStateDTO

} // end of namespace dNav.Common
