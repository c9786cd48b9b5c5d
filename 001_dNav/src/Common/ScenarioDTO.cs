using System;
using System.Collections.Generic;

namespace dNav.Common
{
    /// <summary>
    /// The level numbering below differs from UserDemographic.LicenseLevelForDemoTestFunctionality,
    /// where 0 means demo mode rather than all scenarios.
    /// </summary>
    public class ScenarioDTO
    {
        public int Scenario1up { get; set; }
        public string CDorUD { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string TestNumber { get; set; }
        public DateTime NowDtm { get; set; }
        public int? ReturnValue { get; set; }
        /// <summary>
        /// This determines the 'level' of demo scenarios that can be run.  This value will be:
        /// 0 = run all/run any scenario
        /// 1 = only scenarios with 'N' in the name are available to run
        /// 2 = only scenarios with 'T1', 'T2', or 'T3' in the name are available to run
        /// 3 = only scenarios with word 'Demo' in the title are available to run
        /// </summary>
        public int? LicenseLevelNeededToSeeInDemoMenu { get; set; }
        /// <summary>
        /// IDFs and PHEs stay null when absent from the JSON.
        /// </summary>
        public IEnumerable<IdfDTO> IDFs { get; set; }
        public IEnumerable<PheDTO> PHEs { get; set; }
    } // end of class ScenarioDTO

} // end of namespace dNav.Common
