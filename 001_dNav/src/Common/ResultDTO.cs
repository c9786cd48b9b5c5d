using System.Collections.Generic;

namespace dNav.Common
{
    /// <summary>
    /// IDFs stays null when absent from the JSON.
    /// </summary>
    public class ResultDTO
    {
        public PheDTO PHE { get; set; }
        public List<IdfDTO> IDFs { get; set; }
        public int ReturnValue { get; set; }

    } // end of ResultDTO

} // end of namespace dNav.Common
