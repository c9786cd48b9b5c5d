// Part of the server stand-in: what the data file handed at start holds, and what the app sent since.
using System.Collections.Generic;
using dNav.Common;
using dNav.Common.Models;

namespace Backend
{
    public class BackendData
    {
        public List<WebServicesConfigurationDTO> Configurations { get; set; } = new List<WebServicesConfigurationDTO>();
        public List<UserData> Users { get; set; } = new List<UserData>();
        /// <summary>Demo scenarios by licence level.</summary>
        public Dictionary<int, List<ScenarioDTO>> ScenariosByLevel { get; set; } = new Dictionary<int, List<ScenarioDTO>>();
        /// <summary>"min|minBuild|preferred|preferredBuild", as the heartbeat carries it.</summary>
        public string AppVersionReqs { get; set; } = "";
        public DrugLists Drugs { get; set; } = new DrugLists();
    }

    public class DrugLists
    {
        public List<int> Basal { get; set; } = new List<int>();
        public List<int> Bolus { get; set; } = new List<int>();
        public List<int> Premixed { get; set; } = new List<int>();
    }

    public class UserData
    {
        public UserDTO User { get; set; }
        public bool PinReset { get; set; }
        public List<PrescriptionDTO> Prescriptions { get; set; } = new List<PrescriptionDTO>();
        public PushPrescriptionDTO NewPrescription { get; set; }
        public List<GlucoseEventDTO> Glucose { get; set; } = new List<GlucoseEventDTO>();
        /// <summary>Handed out one per heartbeat, each once.</summary>
        public List<PushPrescriptionDTO> PushPrescriptions { get; set; } = new List<PushPrescriptionDTO>();
        public List<PushGlucoseDTO> PushGlucose { get; set; } = new List<PushGlucoseDTO>();
        public RunScenarioDTO RunScenario { get; set; }

        // What the app sent.
        public List<PushPrescriptionDTO> AnsweredPrescriptions { get; } = new List<PushPrescriptionDTO>();
        public List<BGwithOptPHEDTO> HandledPushedGlucose { get; } = new List<BGwithOptPHEDTO>();
        public List<DeviceDTO> Devices { get; } = new List<DeviceDTO>();
        public List<string> DatabaseDumps { get; } = new List<string>();

        // The SaaS side's state of this user.
        public List<IdfDTOSaaS> SaasIdfs { get; set; } = new List<IdfDTOSaaS>();
        public List<PheDTOSaaS> SaasPhes { get; set; } = new List<PheDTOSaaS>();
    }
}
