using SQLite;
using System;

namespace dNav.Database
{
    /// <summary>
    /// Local profile and licence row, kept in step with a UserDTO by UpdateIfNeeded.
    /// </summary>
    [Table("UserDemographic")]
    public class UserDemographic
    {

        /// <summary>
        /// Assigned by SQLite on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int LocalID { get; set; }

        /// <summary>
        /// SQLite-net puts MaxLength into the column declaration. SQLite itself neither truncates
        /// nor rejects longer strings.
        /// </summary>
        [MaxLength(50)]
        public string FirstName { get; set; }

        [MaxLength(50)]
        public string LastName { get; set; }

        [MaxLength(50)]
        public string CallMeThis { get; set; }

        public int LanvilorID { get; set; }

        [MaxLength(10)]
        public string PhoneNumber { get; set; }

        public DateTime DOB { get; set; }

        /// <summary>
        /// Is the license active on this device/phone installation?  If not, the app must configure itself for a 'demo mode', where only pre-determined tests can be run,
        /// or for a 'training mode', where only anchor scenarios/algorithm results can be run.
        /// </summary>
        public bool IsLicenseActive { get; set; }

        [MaxLength(6)]
        public string LicenseKey { get; set; }

        [MaxLength(4)]
        public string ConfirmationCode { get; set; }

        /// <summary>
        /// This determines the 'level' of demo scenarios or algorithm tests that can be run.  This number is either:
        /// 0 = demo mode, scenarios with 'DEMO' in the title and drug list of 'NA-1, BR-1, PR-1' are available to run
        /// 1 = training mode, scenarios with 'T1', 'T2', or 'T3' in the title are available; drug list fixed to '5-6 Novolog, 60 Tresiba, 50-50 Novolin, Novolog FlexPen, 100 Tresiba'
        /// &gt; 1 = full operations for a Titration License, Drug list can vary, all test scenarios available
        /// </summary>
        public int LicenseLevelForDemoTestFunctionality { get; set; }

        /// <summary>
        /// This determines where we run the actual titration algorithm.  Two choices, either SaaS or on the device
        /// </summary>
        public int? AlgorithmRunLocation { get; set; }

        /// <summary>
        /// What is our human-shareable unique ID for this user/patient?  This is initially obtained as the Lanvilor 'confirmation code' during the 'first time configuration' phase
        /// of the initial app startup, where the patient/patient demographics is configured.
        /// This can eventually be used to add a new patient for a doctor.
        /// </summary>
        public string SharableUniqueIDForSAASUser { get; set; }

        /// <summary>
        /// Simple PIN or Obfuscated Key used to make APP more secure
        /// </summary>
        [MaxLength(1)]
        public string SecurityPreference { get; set; }

        // Simple PIN or Obfuscated Key answers
        public int PIN { get; set; }

        [MaxLength(100)]
        public string SecurityQuestion1 { get; set; }

        [MaxLength(100)]
        public string SecurityQuestion2 { get; set; }

        [MaxLength(100)]
        public string SecurityQuestion3 { get; set; }

        [MaxLength(100)]
        public string SecurityAnswer1 { get; set; }

        [MaxLength(100)]
        public string SecurityAnswer2 { get; set; }

        [MaxLength(100)]
        public string SecurityAnswer3 { get; set; }

        public DateTime LastSync { get; set; }

        // not stored in the database; these are computed properties that read the DB property above
        [Ignore]
        public dNav.TitrationIntegrationHelper.TitrationLocation TitrationLocation => (dNav.TitrationIntegrationHelper.TitrationLocation)Enum.Parse(typeof(dNav.TitrationIntegrationHelper.TitrationLocation), (AlgorithmRunLocation.HasValue) ? AlgorithmRunLocation.ToString() : "1");
        /// <summary>
        /// A null or empty SecurityPreference reads as not using PIN entry.
        /// </summary>
        [Ignore]
        public bool IsUsingPINEntry => ( !string.IsNullOrEmpty( SecurityPreference ) && SecurityPreference == Constants.PreferPINEntry );

        // Compare withDTO with 'this' and if different, update the database
        public void UpdateIfNeeded( dNav.Common.Models.UserDTO withDTO )
        {
            // Only these fields are compared and copied. CallMeThis, SecurityPreference, PIN, the
            // security questions and answers, and LastSync are never touched here. String and int?
            // comparisons are by value, so null equals null. A null withDTO throws
            // NullReferenceException.
            bool needsDbUpdate =   withDTO.IsLicenseActive != this.IsLicenseActive || 
                                   withDTO.DOB != this.DOB ||
                                   withDTO.FirstName != this.FirstName || 
                                   withDTO.LanvilorID != this.LanvilorID || 
                                   withDTO.LastName != this.LastName || 
                                   withDTO.LicenseLevelForDemoTestFunctionality != this.LicenseLevelForDemoTestFunctionality || 
                                   withDTO.PhoneNumber != this.PhoneNumber || 
                                   withDTO.LicenseKey != this.LicenseKey || 
                                   withDTO.ConfirmationCode != this.ConfirmationCode || 
                                   withDTO.AlgorithmRunLocation != this.AlgorithmRunLocation || 
                                   withDTO.SharableUniqueIDForSAASUser != this.SharableUniqueIDForSAASUser;
            if ( needsDbUpdate )
            {
                // Fields are copied before the write so the saved row carries the new values.
                // Nothing is written when every compared field already matches.
                this.IsLicenseActive = withDTO.IsLicenseActive;
                this.DOB = withDTO.DOB;
                this.FirstName = withDTO.FirstName;
                this.LanvilorID = withDTO.LanvilorID;
                this.LastName = withDTO.LastName;
                this.LicenseLevelForDemoTestFunctionality = withDTO.LicenseLevelForDemoTestFunctionality;
                this.PhoneNumber = withDTO.PhoneNumber;
                this.LicenseKey = withDTO.LicenseKey;
                this.ConfirmationCode = withDTO.ConfirmationCode;
                this.AlgorithmRunLocation = withDTO.AlgorithmRunLocation;
                this.SharableUniqueIDForSAASUser = withDTO.SharableUniqueIDForSAASUser;

                App.Database.UpdateUserDemographic( this );
            }
        } // end of UpdateIfNeeded (UserDTO)

    } // end of class UserDemographic

} // end of namespace dNav.Database
