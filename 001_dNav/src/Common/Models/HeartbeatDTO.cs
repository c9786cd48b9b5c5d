using Newtonsoft.Json;
using System;
using System.Linq;

namespace dNav.Common.Models
{
    /// <summary>
    /// Bundles the user, scenario, prescription and glucose pushes for one heartbeat, plus the app
    /// version requirements carried as a single pipe-delimited string.
    /// </summary>
    public class HeartbeatDTO
    {
        public UserDTO userDTO { get; set; }
        public RunScenarioDTO runScenarioDTO { get; set; }
        public PushPrescriptionDTO pushPrescriptionDTO { get; set; }
        public PushGlucoseDTO pushGlucoseDTO { get; set; }

        // Defaults keep it simple in case the Reqs field doesn't exist in the Azure Database.
        // This will happen while the service is first implemented.
        [JsonIgnore]
        public string MinSupportedVersionString { get; private set; } = "";
        [JsonIgnore]
        public int MinSupportedBuildNum { get; private set; } = 0;
        [JsonIgnore]
        public string PreferredVersionString { get; private set; } = "";
        [JsonIgnore]
        public int PreferredBuildNum { get; private set; } = 0;

        /// <summary>
        /// Wire form "min|minBuild|preferred|preferredBuild", for example "1.2|34|1.3|40". The
        /// getter always emits all four parts, even when they are the empty defaults.
        /// </summary>
        public string AppVersionReqs
        {
            get
            {
                return MinSupportedVersionString + "|" + MinSupportedBuildNum + "|" + PreferredVersionString + "|" + PreferredBuildNum;
            }
            set
            {
                // A null value is taken as an empty string, which splits into one empty element
                // and only clears MinSupportedVersionString.
                var splitString = (value ?? "").Split('|');

                // If the Reqs string is properly formed, process it
                if (splitString.Count() > 0)
                   this.MinSupportedVersionString = splitString[0];

                if (splitString.Count() > 2)
                    this.PreferredVersionString = splitString[2];

                int num;     // Used as a temp numeric TryParse target

                if (splitString.Count() > 1)
                {
                    // A build part that is present but not numeric, for example "1.2|abc", resets
                    // the build to 0 rather than keeping an older value.
                    if (int.TryParse(splitString[1], out num))
                        this.MinSupportedBuildNum = num;
                    else
                        this.MinSupportedBuildNum = 0;
                }

                if (splitString.Count() > 3)
                {
                    if (int.TryParse(splitString[3], out num))
                        this.PreferredBuildNum = num;
                    else
                        this.PreferredBuildNum = 0;
                }

            }
        }
    }
}
