using System.Collections.Generic;

namespace dNav.Common
{
    public class PheResultDTO
    {
        /// <summary>
        /// Newtonsoft.Json keeps these lower-case names as JSON keys, so renaming one changes the
        /// wire format.
        /// </summary>
        public PheDTOSaaS newPHE { get; set; }
        public string getDoseStatus { get; set; }
        public NonSequentialTimeImpact impact { get; set; }
        public bool? newAIDFGenerated { get; set; }
        public List<IdfDTOSaaS> newAIDFs { get; set; }

    } // end of class PheResultDTO

} // end of namespace dNav.Common
