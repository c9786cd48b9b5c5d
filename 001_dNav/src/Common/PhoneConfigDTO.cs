/*
 * Pairs the phone app's OS and build with the SaaS API version, deploy time and results. It also
 * holds scenario run counts and test results as JSON text. The nullable counts and deploy time
 * stay distinct from zero when unset.
 */
using System;

namespace dNav.Common
{
    public class PhoneConfigDTO
    {
        public string PhoneAppOS { get; set; }
        public string PhoneAppBuild { get; set; }
        public string SaaSApiVersion { get; set; }
        public DateTime? SaaSApiDeployed { get; set; }
        public string SaaSApiResults { get; set; }
        public int? NumScenariosDefined { get; set; }
        public int? NumScenariosRun { get; set; }
        public int? NumScenariosSucceeded { get; set; }
        public int? NumScenariosFailed { get; set; }
        public string TestResultsJSON { get; set; }
        public string TestRunDebugInfo { get; set; }

    } // end of class PhoneConfigDTO

} // end of namespace dNav.Common
