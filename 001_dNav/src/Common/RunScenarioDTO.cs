using System.Collections.Generic;

namespace dNav.Common
{
    public class RunScenarioDTO
    {
        public int RunScenario1up { get; set; }
        /// <summary>
        /// A lazy sequence assigned here may rerun its source on each enumeration.
        /// </summary>
        public IEnumerable<ScenarioDTO> Scenarios { get; set; }

    } // end of class RunScenarioDTO

} // end of namespace dNav.Common
