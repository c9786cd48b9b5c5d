using System.Collections.Generic;

namespace Lanvilor.dNav.Interfaces.General
{
    /// <summary>
    /// The four regimens; the numbers are the server's and the IDF packing's.
    /// </summary>
    public enum Regimen
    {
        Regimen1 = 1,
        Regimen2 = 2,
        Regimen3 = 3,
        Regimen4 = 4
    }

    /// <summary>
    /// Numbered as the server's GlucoseEventType1up; the names go on the wire and into image names.
    /// </summary>
    public enum PatientHistoryEventType
    {
        Breakfast = 1,
        Lunch = 2,
        Dinner = 3,
        Bedtime = 4,
        Night = 5,
        Other = 6
    }

    /// <summary>
    /// The IDF component that a severe hypoglycaemic event lowered (SHE values 1-5, 0 for none).
    /// </summary>
    public enum DosageComponent
    {
        noneProposed = 0,
        LA = 1,
        Bk = 2,
        Lun = 3,
        Din = 4,
        CF = 5
    }

    /// <summary>
    /// The drug lists and the numbers that dose calculation and titration work with.
    /// </summary>
    public interface IConfigurationConstants
    {
        List<int> BasalDrug1ups { get; }
        List<int> BolusDrug1ups { get; }
        List<int> PremixedDrug1ups { get; }
        short LowGlucoseThreshold { get; }
        short CorrectionTarget { get; }
        short MaxDose { get; }
        short TitrationRaiseAbove { get; }
        short TitrationLowerBelow { get; }
        int TitrationCycleDays { get; }
        int TitrationMinReadings { get; }
    }
}
