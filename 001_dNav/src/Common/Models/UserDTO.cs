/*
 * Carries the user record as the backend sends it, with several flag sets packed into ints.
 * FormatBits and FormatLogBits both go through NamesOfBits, which uses reflection to find the
 * class's own constants with a given prefix. It turns the bits set in a value back into their
 * names for logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace dNav.Common.Models
{
    /// <summary>
    /// The user as the backend sends it. LicenseLevelForDemoTestFunctionality packs the scenario
    /// bits (0-3), the logging bits (4-29) and the truncate-log bit (30); RequestDebugDumpSubsetOnly
    /// holds SUBSET_* bits, 0 meaning all.
    /// </summary>
    public class UserDTO
    {
        public int LanvilorID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public DateTime DOB { get; set; }
        public bool IsLicenseActive { get; set; }
        public string LicenseKey { get; set; }
        public string ConfirmationCode { get; set; }
        public int LicenseLevelForDemoTestFunctionality { get; set; }
        public int? AlgorithmRunLocation { get; set; }
        public string SharableUniqueIDForSAASUser { get; set; }
        public long? AppFingerprint { get; set; }
        public bool SendRequestDebugDumpOfDB { get; set; }
        public int RequestDebugDumpSubsetOnly { get; set; }

        /// <summary>
        /// Mask for the low four bits; for example 0x25 &amp; 0xF gives 5.
        /// </summary>
        public const int SCENARIO_BITS_IN_LICENSE_LEVEL = 0xF;

        public const int LOGBIT_BioTelBlackoutResumeSleep   = 1 << 4;
        public const int LOGBIT_E1to4TimerActions           = 1 << 5;
        public const int LOGBIT_HB_4xx_but_SaaS_2xx         = 1 << 6;
        public const int LOGBIT_HB_4xx_but_WS_2xx           = 1 << 7;
        public const int LOGBIT_HB_DumpDB                   = 1 << 8;
        public const int LOGBIT_HB_PrePing_n_Wrapup         = 1 << 9;
        public const int LOGBIT_HB_Start_n_Result           = 1 << 10;
        public const int LOGBIT_HB_Steps12                  = 1 << 11;
        public const int LOGBIT_HomePageEvents              = 1 << 12;
        public const int LOGBIT_LorveRexBlackoutResumeSleep = 1 << 13;
        public const int LOGBIT_OnStartOnSleepOnResume      = 1 << 14;
        public const int LOGBIT_PageFlow                    = 1 << 15;
        public const int LOGBIT_PopBackToHomePageAsync      = 1 << 16;
        public const int LOGBIT_ProcessManualBG             = 1 << 17;
        public const int LOGBIT_ProcessPushedBG             = 1 << 18;
        public const int LOGBIT_ProcessPushedIDF            = 1 << 19;
        public const int LOGBIT_TestDemoUse                 = 1 << 20;
        public const int LOGBIT_TrackHomePgSinceOnSleep     = 1 << 21;
        public const int LOGBIT_TrackInHamburgerScreen      = 1 << 22;
        public const int LOGBIT_TrackIsHeartbeatRunning     = 1 << 23;
        public const int LOGBIT_TrackIsInDialogBox          = 1 << 24;
        public const int LOGBIT_TrackMainPage               = 1 << 25;
        public const int LOGBIT_TrackRootNavigation         = 1 << 26;
        public const int LOGBIT_TrackingIsIn1234            = 1 << 27;
        public const int LOGBIT_TransitionToHome            = 1 << 28;
        public const int LOGBIT_WhereToResumeLogic          = 1 << 29;
        /// <summary>
        /// Bit 30 lies outside LOGBIT_AllBits, so turning on all logging bits never also truncates
        /// the log.
        /// </summary>
        public const int LOGBIT_TruncateLog                 = 1 << 30;
        /// <summary>
        /// (1 &lt;&lt; 26) - 1 is 26 one-bits, and shifting them left by 4 covers bits 4 through
        /// 29. That is every LOGBIT_ flag from BioTelBlackoutResumeSleep to WhereToResumeLogic, but
        /// not TruncateLog.
        /// </summary>
        public const int LOGBIT_AllBits                     = ((1 << 26) - 1) << 4;

        /// <summary>
        /// These positions reuse bits 0 to 12, which is safe only because SUBSET_ values are kept
        /// in their own int, apart from the LOGBIT_ values.
        /// </summary>
        public const int SUBSET_DEMOGRAPHIC           = 1 << 0;
        public const int SUBSET_DRUG                  = 1 << 1;
        public const int SUBSET_IDF                   = 1 << 2;
        public const int SUBSET_IDF_ALL               = 1 << 3;
        public const int SUBSET_PHE                   = 1 << 4;
        public const int SUBSET_PHE_ALL               = 1 << 5;
        public const int SUBSET_PUSHED_BG             = 1 << 6;
        public const int SUBSET_PUSHED_BG_ALL         = 1 << 7;
        public const int SUBSET_MSG_LOG               = 1 << 8;
        public const int SUBSET_MSG_LOG_1Fat2Crit3Err = 1 << 9;
        public const int SUBSET_APP_USE_DAILY         = 1 << 10;
        public const int SUBSET_APP_USE_DAILY_ALL     = 1 << 11;
        public const int SUBSET_APP_USE_DETAIL        = 1 << 12;

        /// <summary>
        /// The SUBSET_* names of the bits set in subset.
        /// </summary>
        public static string FormatBits(int subset) { return NamesOfBits("SUBSET_", subset); }

        /// <summary>
        /// The LOGBIT_* names of the bits set in bits.
        /// </summary>
        public static string FormatLogBits(int bits) { return NamesOfBits("LOGBIT_", bits); }

        /// <summary>
        /// A bit with no matching constant, such as bit 13 in a subset value, is dropped silently.
        /// A value with no matching bits gives an empty string.
        /// </summary>
        private static string NamesOfBits(string prefix, int bits)
        {
            // IsLiteral keeps only const fields. LOGBIT_AllBits is excluded by name because it
            // matches the prefix and overlaps every log bit, so any set bit would otherwise also
            // add 'AllBits'.
            IEnumerable<string> names = typeof(UserDTO).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.IsLiteral && f.Name.StartsWith(prefix) && f.Name != "LOGBIT_AllBits" && (bits & (int)f.GetValue(null)) != 0)
                .Select(f => f.Name.Substring(prefix.Length));
            // The names come in the order reflection returns the fields, and .NET does not promise
            // that this is declaration order.
            return string.Join(",", names);
        }
    }
}
