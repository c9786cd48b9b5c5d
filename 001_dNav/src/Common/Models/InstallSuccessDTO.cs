using System.Collections.Generic;
using dNav.Common.Models;

namespace dNav.Common.Models
{
    /// <summary>
    /// Install reply: the authenticated user, constant sets and the drug lookup tables the phone
    /// stores.
    /// </summary>
    public class InstallSuccessDTO
    {

        /// <summary>
        /// The user that we have authenticated.
        /// </summary>
        public UserDTO AuthenticatedUserDTO;

        /// <summary>
        /// A list of constantsets
        /// </summary>
        public List<ConstantSetDTO> ConstantSetDTOs;

        /// <summary>
        /// Drug tables arrive with the install so that drug ids in prescriptions can be resolved
        /// locally.
        /// </summary>
        public List<dNav.Database.Drug> Drugs;
        public List<dNav.Database.BasalDrug> BasalDrugs;
        public List<dNav.Database.BolusDrug> BolusDrugs;
        public List<dNav.Database.PreMixedDrug> PreMixedDrugs;
    }
}
