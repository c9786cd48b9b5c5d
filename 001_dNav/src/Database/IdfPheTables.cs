using System;
using Newtonsoft.Json;
using SQLite;

namespace dNav.Database
{
    /// <summary>
    /// Its fields mirror the columns of SQLite's sqlite_master table, so rows of that table can be
    /// read into it.
    /// </summary>
    public class SQLiteTableDefn
    {
        public string type = "";
        public string name = "";
        public string tbl_name = "";
        public string rootpage = "";
        public string sql = "";
    }
    /// <summary>
    /// This is the same shape as SQLiteTableDefn without rootpage, and is used for index entries.
    /// </summary>
    public class IndexDefn
    {
        public string type { get; set; } = "";
        public string name { get; set; } = "";
        public string tbl_name { get; set; } = "";
        public string sql { get; set; } = "";
    }
    public class Defn1
    {
        public DateTime RowCreateDtmUTC_Phone { get; set; } = Constants.JAN1_1753_UTC;
        public long AppFingrprint { get; set; } = 0;
        public DateTime SyncedToServerUTC { get; set; } = Constants.JAN1_1753_UTC;
        public string typeofit { get; set; }
    }
    [Table("Drug")]
    public class Drug
    {
        /// <summary>
        /// The key is not auto-incremented, so the caller supplies the drug number.
        /// </summary>
        [PrimaryKey]
        public int Drug1up { get; set; } = 0;
        public string Name { get; set; } = "";
        public string IconName { get; set; } = "";
        public string ImageName { get; set; } = "";
    }
    [Table("GlucoseEventType")]
    public class GlucoseEventType
    {
        [PrimaryKey]
        public int GlucoseEventType1up { get; set; } = 0;
        /// <summary>
        /// SQLite-net applies this length to the column it creates.
        /// </summary>
        [MaxLength(50)]
        public string Name { get; set; } = "";
    }
    [Table("IDF")]
    public class IDF : Lanvilor.dNav.Interfaces.UpdateDosage.IIdf, IComparable<Lanvilor.dNav.Interfaces.UpdateDosage.IIdf>
    {
        /// <summary>
        /// Gets or sets the local identifier.
        /// </summary>
        /// <value>The local identifier.</value>
        [PrimaryKey, AutoIncrement]
        public int LocalID { get; set; } = 0;
        /// <summary>
        /// Gets or sets the utc date created.
        /// </summary>
        /// <value>The utc date created.</value>
        public DateTime RowCreateDtmUTC_Phone { get; set; } = Constants.JAN1_1753_UTC;
        /// <summary>
        /// Gets or sets the utc date modified.
        /// </summary>
        /// <value>The utc date modified.</value>
        public DateTime RowUpdateDtmUTC_Phone { get; set; } = Constants.JAN1_1753_UTC;
        /// <summary>
        /// Gets or sets the application fingrprint.
        /// </summary>
        /// <value>The application fingrprint.</value>
        public long AppFingrprint { get; set; } = 0;
        /// <summary>
        /// Gets or sets the regimen.
        /// </summary>
        /// <value>The regimen.</value>
        public Lanvilor.dNav.Interfaces.General.Regimen Regimen { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is full idf.
        /// </summary>
        /// <value><c>true</c> if this instance is full idf; otherwise, <c>false</c>.</value>
        public bool IsFullUpdate { get; set; } = false;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is partial idf.
        /// </summary>
        /// <value><c>true</c> if this instance is partial idf; otherwise, <c>false</c>.</value>
        public bool IsPartialIdf { get; set; } = false;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is external idf.
        /// </summary>
        /// <value><c>true</c> if this instance is external idf; otherwise, <c>false</c>.</value>
        public bool IsExternalIdf { get; set; } = false;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is internal idf.
        /// </summary>
        /// <value><c>true</c> if this instance is internal idf; otherwise, <c>false</c>.</value>
        public bool IsInternalIdf { get; set; } = false;
        /// <summary>
        /// Gets or sets the she impacted this dose component.
        /// </summary>
        /// <value>The she impacted this dose component.</value>
        public Lanvilor.dNav.Interfaces.General.DosageComponent SheImpactedThisDoseComponent { get; set; }
        /// <summary>
        /// Gets or sets the type of the long acting insulin drug.
        /// </summary>
        /// <value>The type of the long acting insulin drug.</value>
        public int LongActingInsulinDrugType { get; set; } = 0;
        /// <summary>
        /// Gets or sets the type of the short acting insulin drug.
        /// </summary>
        /// <value>The type of the short acting insulin drug.</value>
        public int ShortActingInsulinDrugType { get; set; } = 0;
        /// <summary>
        /// Gets or sets the type of the premixed insulin drug.
        /// </summary>
        /// <value>The type of the premixed insulin drug.</value>
        public int PremixedInsulinDrugType { get; set; } = 0;
        /// <summary>
        /// Gets or sets the timestamp string.
        /// </summary>
        /// <value>The timestamp string.</value>
        [Indexed]
        public string TimestampStr { get; set; } = "2017-01-01 00:00:00";
        /// <summary>
        /// Gets or sets a value indicating whether this instance is ignore me.
        /// </summary>
        /// <value><c>true</c> if this instance is ignore me; otherwise, <c>false</c>.</value>
        public bool IsIgnoreMe { get; set; } = false;
        /// <summary>
        /// Gets or sets the breakfast dose.
        /// </summary>
        /// <value>The breakfast dose.</value>
        public short BreakfastDose { get; set; } = 0;
        /// <summary>
        /// Gets or sets the lunch dose.
        /// </summary>
        /// <value>The lunch dose.</value>
        public short LunchDose { get; set; } = 0;
        /// <summary>
        /// Gets or sets the dinner dose.
        /// </summary>
        /// <value>The dinner dose.</value>
        public short DinnerDose { get; set; } = 0;
        /// <summary>
        /// Gets or sets the correction factor.
        /// </summary>
        /// <value>The correction factor.</value>
        public short CorrectionFactor { get; set; } = 0;
        /// <summary>
        /// Gets or sets the long acting dose.
        /// </summary>
        /// <value>The long acting dose.</value>
        public short LongActingDose { get; set; } = 0;
        /// <summary>
        /// Gets or sets the breakfast carb ratio.
        /// </summary>
        /// <value>The breakfast carb ratio.</value>
        public short BreakfastCarbRatio { get; set; } = 0;
        /// <summary>
        /// Gets or sets the lunch carb ratio.
        /// </summary>
        /// <value>The lunch carb ratio.</value>
        public short LunchCarbRatio { get; set; } = 0;
        /// <summary>
        /// Gets or sets the dinner carb ratio.
        /// </summary>
        /// <value>The dinner carb ratio.</value>
        public short DinnerCarbRatio { get; set; } = 0;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is result of titration.
        /// </summary>
        /// <value><c>true</c> if this instance is result of titration; otherwise, <c>false</c>.</value>
        public bool IsResultOfTitration { get; set; } = false;
        /// <summary>
        /// Gets or sets the push prescription1up.
        /// </summary>
        /// <value>The push prescription1up.</value>
        public int PushPrescription1up { get; set; } = 0;
        /// <summary>
        /// Gets or sets the synced to server utc.
        /// </summary>
        /// <value>The synced to server utc.</value>
        [Indexed]
        public DateTime SyncedToServerUTC { get; set; } = Constants.JAN1_1753_UTC;
        /// <summary>
        /// Gets or sets the synced to server saa s UTC.
        /// </summary>
        /// <value>The synced to server saa s UTC.</value>
        public DateTime SyncedToServerSaaSUTC { get; set; } = Constants.JAN1_1753_UTC;
        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        [Ignore]
        public DateTime Timestamp
        {
            // The string keeps only whole seconds, so a value read back here loses its
            // milliseconds and comes out with Unspecified kind.
            get
            {
                return DateTime.SpecifyKind(Convert.ToDateTime(TimestampStr), DateTimeKind.Unspecified);
            }

            set
            {
                // This fixed-width format sorts chronologically as text, which lets the indexed
                // TimestampStr column order rows by time.
                TimestampStr = value.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
        /// <summary>
        /// Gets or sets the name of the regimen.
        /// </summary>
        /// <value>The name of the regimen.</value>
        [Ignore]
        public string RegimenName
        {
            get
            {
                // Any regimen not listed gives an empty name.
                string name = string.Empty;
                switch (Regimen)
                {
                    case Lanvilor.dNav.Interfaces.General.Regimen.Regimen1:
                        name = ConfigConstants.All_R1NameText;
                        break;
                    case Lanvilor.dNav.Interfaces.General.Regimen.Regimen2:
                        name = ConfigConstants.All_R2NameText;
                        break;
                    case Lanvilor.dNav.Interfaces.General.Regimen.Regimen3:
                        name = ConfigConstants.All_R3NameText;
                        break;
                    case Lanvilor.dNav.Interfaces.General.Regimen.Regimen4:
                        name = ConfigConstants.All_R4NameText;
                        break;
                    default:
                        break;
                }
                return name;
            }
        }

        /// <summary>
        /// Gets the name of the basal drug.
        /// </summary>
        /// <value>The name of the basal drug.</value>
        [Ignore]
        public string BasalDrugName
        {
            get
            {
                // The name is empty when the type number matches no known basal drug, including
                // the default of 0.
                BasalDrug basalDrug = App.GetBasalDrug(LongActingInsulinDrugType);
                if (basalDrug != null)
                {
                    return App.GetDrugName(basalDrug.Drug1up);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the name of the bolus drug.
        /// </summary>
        /// <value>The name of the bolus drug.</value>
        [Ignore]
        public string BolusDrugName
        {
            get
            {
                // The name is empty when the type number matches no known bolus drug.
                BolusDrug bolusDrug = App.GetBolusDrug(ShortActingInsulinDrugType);
                if (bolusDrug != null)
                {
                    return App.GetDrugName(bolusDrug.Drug1up);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the name of the pre mixed drug.
        /// </summary>
        /// <value>The name of the pre mixed drug.</value>
        [Ignore]
        public string PreMixedDrugName
        {
            get
            {
                // The name is empty when the type number matches no known premixed drug.
                PreMixedDrug premixedDrug = App.GetPreMixedDrug(PremixedInsulinDrugType);
                if (premixedDrug != null)
                {
                    return App.GetDrugName(premixedDrug.Drug1up);
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>The key.</value>
        [Ignore]
        public long Key
        {
            get
            {
                // The key is the arithmetic sum of the packed regimen info, the fingerprint and
                // the tick counts of every timestamp. A change to any of these changes the key.
                return RegimenInfoIn64Bits +
                    AppFingrprint +
                    Timestamp.Ticks +
                    RowCreateDtmUTC_Phone.Ticks +
                    RowUpdateDtmUTC_Phone.Ticks +
                    SyncedToServerUTC.Ticks +
                    SyncedToServerSaaSUTC.Ticks;
            }
        }
        /// <summary>
        /// Gets the regimen information in64 bits.
        /// </summary>
        /// <value>The regimen information in64 bits.</value>
        [Ignore]
        public long RegimenInfoIn64Bits
        {
            get
            {
                // Layout of the code: bits 0-7 hold the correction factor, 8-15 the dinner dose or
                // ratio, 16-23 lunch, 24-31 breakfast, 32-36 the bolus drug offset, 37-44 the
                // long-acting dose, 45-49 the basal or premixed drug offset, 50-52 the regimen,
                // 53-55 the SHE component, and 56-61 the flags. A field keeps to its slot only
                // while its value fits that width, so a dose stays within 0-255 and a drug offset
                // within 0-31.
                long rslt;
                switch (Regimen)
                {
                    case Lanvilor.dNav.Interfaces.General.Regimen.Regimen1:
                        // R1 packs the basal drug as an offset from _BASAL_BASE into bits 45-49
                        // and the long-acting dose into bits 37-44. For example, drug type 112
                        // with a dose of 20 gives 0x0004000000000000 | 2<<45 (0x0000400000000000)
                        // | 20<<37 (0x0000028000000000), which is 0x0004428000000000.
                        rslt = _R1 | (LongActingInsulinDrugType - _BASAL_BASE) << 45 | (long)LongActingDose << 37;
                        break;
                    case Lanvilor.dNav.Interfaces.General.Regimen.Regimen2:
                        // R2 has no bolus, lunch or correction fields, so it uses only the
                        // premixed drug offset and the breakfast and dinner doses. The bits of the
                        // fields it leaves out stay zero.
                        rslt = _R2 | (PremixedInsulinDrugType - _PREMIXED_BASE) << 45 | (long)BreakfastDose << 24 | (long)DinnerDose << 8;
                        break;
                    case Lanvilor.dNav.Interfaces.General.Regimen.Regimen3:
                        rslt = _R3 | (LongActingInsulinDrugType - _BASAL_BASE) << 45 | (long)LongActingDose << 37 | (ShortActingInsulinDrugType - _BOLUS_BASE) << 32 | (long)BreakfastDose << 24 | (long)LunchDose << 16 | (long)DinnerDose << 8 | CorrectionFactor;
                        break;
                    case Lanvilor.dNav.Interfaces.General.Regimen.Regimen4:
                        // R4 puts the carb ratios in the same bit slots that R3 uses for the meal
                        // doses, so the regimen bits decide how bits 8-31 are read.
                        rslt = _R4 | (LongActingInsulinDrugType - _BASAL_BASE) << 45 | (long)LongActingDose << 37 | (ShortActingInsulinDrugType - _BOLUS_BASE) << 32 | (long)BreakfastCarbRatio << 24 | (long)LunchCarbRatio << 16 | (long)DinnerCarbRatio << 8 | CorrectionFactor;
                        break;
                    default:
                        // An unrecognised regimen carries only the _Rx marker and no dose fields.
                        rslt = _Rx;
                        break;
                }
                if (IsIgnoreMe)
                {
                    rslt |= _IsIgnoreBit;
                }
                if (IsFullUpdate)
                {
                    rslt |= _IsFullBit;
                }
                if (IsPartialIdf)
                {
                    rslt |= _IsPartialBit;
                }
                if (IsExternalIdf)
                {
                    rslt |= _IsExternalBit;
                }
                if (IsInternalIdf)
                {
                    rslt |= _IsInternalBit;
                }
                if (IsResultOfTitration)
                {
                    rslt |= _IsRsltOfTitrBit;
                }
                // An unrecognised component is encoded the same as noneProposed.
                switch (SheImpactedThisDoseComponent)
                {
                    case Lanvilor.dNav.Interfaces.General.DosageComponent.noneProposed:
                        rslt |= _SHE_None;
                        break;
                    case Lanvilor.dNav.Interfaces.General.DosageComponent.LA:
                        rslt |= _SHE_LA;
                        break;
                    case Lanvilor.dNav.Interfaces.General.DosageComponent.Bk:
                        rslt |= _SHE_Bk;
                        break;
                    case Lanvilor.dNav.Interfaces.General.DosageComponent.Lun:
                        rslt |= _SHE_Lun;
                        break;
                    case Lanvilor.dNav.Interfaces.General.DosageComponent.Din:
                        rslt |= _SHE_Din;
                        break;
                    case Lanvilor.dNav.Interfaces.General.DosageComponent.CF:
                        rslt |= _SHE_CF;
                        break;
                    default:
                        rslt |= _SHE_None;
                        break;
                }
                return rslt;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is sent as debug dump.
        /// </summary>
        /// <value><c>true</c> if this instance is sent as debug dump; otherwise, <c>false</c>.</value>
        public bool IsSentAsDebugDump { get; set; } = false;
        #region _Constants
        /// <summary>
        /// These bases are subtracted from the drug type numbers before packing. Basal types are
        /// expected from 110, bolus from 135 and premixed from 160, with each offset kept below 32.
        /// </summary>
        public static long _BASAL_BASE { get { return 110; } }
        public static long _BOLUS_BASE { get { return 135; } }
        public static long _PREMIXED_BASE { get { return 160; } }
        private static long _R1 { get { return 0x0004000000000000; } }
        private static long _R2 { get { return 0x0008000000000000; } }
        private static long _R3 { get { return 0x000C000000000000; } }
        private static long _R4 { get { return 0x0010000000000000; } }
        private static long _Rx { get { return 0x0014000000000000; } }
        /// <summary>
        /// The SHE values are 1-6 placed at bit 53. Each one is a value in a 3-bit field rather
        /// than a separate flag.
        /// </summary>
        private static long _SHE_None { get { return 0x0020000000000000; } }
        private static long _SHE_LA { get { return 0x0040000000000000; } }
        private static long _SHE_Bk { get { return 0x0060000000000000; } }
        private static long _SHE_Lun { get { return 0x0080000000000000; } }
        private static long _SHE_Din { get { return 0x00A0000000000000; } }
        private static long _SHE_CF { get { return 0x00C0000000000000; } }
        private static long _IsIgnoreBit { get { return 0x2000000000000000; } }
        private static long _IsFullBit { get { return 0x1000000000000000; } }
        private static long _IsPartialBit { get { return 0x0800000000000000; } }
        private static long _IsExternalBit { get { return 0x0400000000000000; } }
        private static long _IsInternalBit { get { return 0x0200000000000000; } }
        private static long _IsRsltOfTitrBit { get { return 0x0100000000000000; } }
        #endregion // _Constants

        /// <summary>
        /// Initializes a new instance of the <see cref="IDF" /> class.
        /// </summary>
        public IDF()
        {
        }

        /// <summary>
        /// Copy Constructor from Interface
        /// </summary>
        /// <param name="iidf">IDF</param>
        public IDF(Lanvilor.dNav.Interfaces.UpdateDosage.IIdf iidf) : this()
        {
            this.Regimen = iidf.Regimen;
            this.IsFullUpdate = iidf.IsFullUpdate;
            this.IsPartialIdf = iidf.IsPartialIdf;
            this.IsExternalIdf = iidf.IsExternalIdf;
            this.IsInternalIdf = iidf.IsInternalIdf;
            this.SheImpactedThisDoseComponent = iidf.SheImpactedThisDoseComponent;
            this.LongActingInsulinDrugType = iidf.LongActingInsulinDrugType;
            this.ShortActingInsulinDrugType = iidf.ShortActingInsulinDrugType;
            this.PremixedInsulinDrugType = iidf.PremixedInsulinDrugType;
            this.Timestamp = iidf.Timestamp;
            this.IsIgnoreMe = iidf.IsIgnoreMe;
            this.BreakfastDose = iidf.BreakfastDose;
            this.LunchDose = iidf.LunchDose;
            this.DinnerDose = iidf.DinnerDose;
            this.CorrectionFactor = iidf.CorrectionFactor;
            this.LongActingDose = iidf.LongActingDose;
            this.BreakfastCarbRatio = iidf.BreakfastCarbRatio;
            this.LunchCarbRatio = iidf.LunchCarbRatio;
            this.DinnerCarbRatio = iidf.DinnerCarbRatio;
        }
        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>System.Int32.</returns>
        public int CompareTo(Lanvilor.dNav.Interfaces.UpdateDosage.IIdf other)
        {
            // Ordering is by Timestamp only, at one-second resolution. Two prescriptions within
            // the same second compare as equal.
            return this.Timestamp.CompareTo(other.Timestamp);
        }
        /// <summary>
        /// Copies the specified make copy of me.
        /// </summary>
        /// <param name="makeCopyOfMe">The make copy of me.</param>
        /// <returns>Lanvilor.dNav.Interfaces.UpdateDosage.IIdf.</returns>
        public Lanvilor.dNav.Interfaces.UpdateDosage.IIdf Copy(Lanvilor.dNav.Interfaces.UpdateDosage.IIdf makeCopyOfMe)
        {
            // The copy is made from this instance and takes the running app's fingerprint rather
            // than this record's. Row create and update times and IsSentAsDebugDump are not
            // carried over and keep their defaults.
            return new IDF
            {
                LocalID = LocalID,
                AppFingrprint = App.AppFingerprint,
                Regimen = Regimen,
                IsFullUpdate = IsFullUpdate,
                IsPartialIdf = IsPartialIdf,
                IsExternalIdf = IsExternalIdf,
                IsInternalIdf = IsInternalIdf,
                SheImpactedThisDoseComponent = SheImpactedThisDoseComponent,
                LongActingInsulinDrugType = LongActingInsulinDrugType,
                ShortActingInsulinDrugType = ShortActingInsulinDrugType,
                PremixedInsulinDrugType = PremixedInsulinDrugType,
                Timestamp = Timestamp,
                IsIgnoreMe = IsIgnoreMe,
                BreakfastDose = BreakfastDose,
                LunchDose = LunchDose,
                DinnerDose = DinnerDose,
                CorrectionFactor = CorrectionFactor,
                LongActingDose = LongActingDose,
                BreakfastCarbRatio = BreakfastCarbRatio,
                LunchCarbRatio = LunchCarbRatio,
                DinnerCarbRatio = DinnerCarbRatio,
                IsResultOfTitration = IsResultOfTitration,
                PushPrescription1up = PushPrescription1up,
                SyncedToServerUTC = SyncedToServerUTC,
                SyncedToServerSaaSUTC = SyncedToServerSaaSUTC
            };

        }
        /// <summary>
        /// Are all fields equal.
        /// </summary>
        /// <param name="otherIDF">The other idf.</param>
        /// <returns><c>true</c> if the property values are equal, otherwise <c>false</c>.</returns>
        public bool AreAllFieldsEqual(dNav.Database.IDF otherIDF)
        {
            if (this.LocalID != otherIDF.LocalID)
            {
                return false;
            }
            if (this.AppFingrprint != otherIDF.AppFingrprint)
            {
                return false;
            }
            if (this.RowCreateDtmUTC_Phone != otherIDF.RowCreateDtmUTC_Phone)
            {
                return false;
            }
            if (this.RowUpdateDtmUTC_Phone != otherIDF.RowUpdateDtmUTC_Phone)
            {
                return false;
            }
            if (this.Regimen != otherIDF.Regimen)
            {
                return false;
            }
            if (this.IsFullUpdate != otherIDF.IsFullUpdate)
            {
                return false;
            }
            if (this.IsPartialIdf != otherIDF.IsPartialIdf)
            {
                return false;
            }
            if (this.IsExternalIdf != otherIDF.IsExternalIdf)
            {
                return false;
            }
            if (this.IsInternalIdf != otherIDF.IsInternalIdf)
            {
                return false;
            }
            if (this.SheImpactedThisDoseComponent != otherIDF.SheImpactedThisDoseComponent)
            {
                return false;
            }
            if (this.LongActingInsulinDrugType != otherIDF.LongActingInsulinDrugType)
            {
                return false;
            }
            if (this.ShortActingInsulinDrugType != otherIDF.ShortActingInsulinDrugType)
            {
                return false;
            }
            if (this.PremixedInsulinDrugType != otherIDF.PremixedInsulinDrugType)
            {
                return false;
            }
            // This comparison runs through the string form, so it matches at one-second
            // resolution.
            if (this.Timestamp != otherIDF.Timestamp)
            {
                return false;
            }
            if (this.IsIgnoreMe != otherIDF.IsIgnoreMe)
            {
                return false;
            }
            if (this.BreakfastDose != otherIDF.BreakfastDose)
            {
                return false;
            }
            if (this.LunchDose != otherIDF.LunchDose)
            {
                return false;
            }
            if (this.DinnerDose != otherIDF.DinnerDose)
            {
                return false;
            }
            if (this.CorrectionFactor != otherIDF.CorrectionFactor)
            {
                return false;
            }
            if (this.LongActingDose != otherIDF.LongActingDose)
            {
                return false;
            }
            if (this.BreakfastCarbRatio != otherIDF.BreakfastCarbRatio)
            {
                return false;
            }
            if (this.LunchCarbRatio != otherIDF.LunchCarbRatio)
            {
                return false;
            }
            if (this.DinnerCarbRatio != otherIDF.DinnerCarbRatio)
            {
                return false;
            }
            if (this.IsResultOfTitration != otherIDF.IsResultOfTitration)
            {
                return false;
            }
            if (this.PushPrescription1up != otherIDF.PushPrescription1up)
            {
                return false;
            }
            if (this.SyncedToServerUTC != otherIDF.SyncedToServerUTC)
            {
                return false;
            }
            if (this.SyncedToServerSaaSUTC != otherIDF.SyncedToServerSaaSUTC)
            {
                return false;
            }
            if (this.IsSentAsDebugDump != otherIDF.IsSentAsDebugDump)
            {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Class IDFdto.
    /// </summary>
    public class IDFdto
    {
        /// <summary>
        /// The t
        /// </summary>
        public long T;

        public static readonly int TYPICAL_BYTES_ON_WIRE = 129;

        /// <summary>
        /// Initializes a new instance of the <see cref="IDFdto" /> class.
        /// </summary>
        public IDFdto()
        {
            // Every field starts at 0, which is also the wire value for a time that is missing or
            // before 2000.
            this.ID = 0;
            this.T = 0;
            this.C = 0;
            this.U = 0;
            this.W = 0;
            this.S = 0;
            this.F = 0;
            this.R = 0;
            this.P = 0;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="IDFdto" /> class.
        /// </summary>
        /// <param name="idf">IDF</param>
        public IDFdto(dNav.Database.IDF idf)
        {
            // The cutoff is midnight on 2000-01-01, counted in milliseconds since year 1. Any time
            // before it, including the 1753 "never" default, is sent as 0.
            var mybase = new DateTime(2000, 1, 1, 00, 00, 00).Ticks / TimeSpan.TicksPerMillisecond;

            this.ID = idf.LocalID;
            // Times go on the wire as whole milliseconds since 0001-01-01. Sub-millisecond ticks
            // are dropped.
            this.T = (idf.Timestamp.Ticks / TimeSpan.TicksPerMillisecond);
            if (this.T < mybase)
            {
                this.T = 0;
            }
            this.C = (idf.RowCreateDtmUTC_Phone.Ticks / TimeSpan.TicksPerMillisecond);
            if (this.C < mybase)
            {
                this.C = 0;
            }
            this.U = (idf.RowUpdateDtmUTC_Phone.Ticks / TimeSpan.TicksPerMillisecond);
            if (this.U < mybase)
            {
                this.U = 0;
            }
            this.W = (idf.SyncedToServerUTC.Ticks / TimeSpan.TicksPerMillisecond);
            if (this.W < mybase)
            {
                this.W = 0;
            }
            this.S = (idf.SyncedToServerSaaSUTC.Ticks / TimeSpan.TicksPerMillisecond);
            if (this.S < mybase)
            {
                this.S = 0;
            }
            this.F = idf.AppFingrprint;
            // The regimen, doses, drug offsets and flags all travel in this one packed value. See
            // RegimenInfoIn64Bits.
            this.R = idf.RegimenInfoIn64Bits;
            this.P = idf.PushPrescription1up;
        }
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int ID { get; set; }
        /// <summary>
        /// Gets or sets the c.
        /// </summary>
        /// <value>The c.</value>
        public long C { get; set; }
        /// <summary>
        /// Gets or sets the u.
        /// </summary>
        /// <value>The u.</value>
        public long U { get; set; }
        /// <summary>
        /// Gets or sets the f.
        /// </summary>
        /// <value>The f.</value>
        public long F { get; set; }
        /// <summary>
        /// Gets or sets the r.
        /// </summary>
        /// <value>The r.</value>
        public long R { get; set; }
        /// <summary>
        /// Gets or sets the p.
        /// </summary>
        /// <value>The p.</value>
        public int P { get; set; }
        /// <summary>
        /// Gets or sets the w.
        /// </summary>
        /// <value>The w.</value>
        public long W { get; set; }
        /// <summary>
        /// Gets or sets the s.
        /// </summary>
        /// <value>The s.</value>
        public long S { get; set; }
    }
    [Table("PHE")]
    public class PHE : Lanvilor.dNav.Interfaces.UpdateDosage.IPhe, IComparable
    {
        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>System.Int32.</returns>
        public int CompareTo(object obj)
        {
            // This throws InvalidCastException for an object that is not a PHE, and
            // NullReferenceException for null.
            return this.Timestamp.CompareTo(((PHE)obj).Timestamp);
        }

        /// <summary>
        /// Equals this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>true if equal, false otherwise.</returns>
        public bool Equals(Lanvilor.dNav.Interfaces.UpdateDosage.IPhe other)
        {
            // Only the timestamp is compared, so two different events in the same second count as
            // equal. AreAllFieldsEqual does the full check.
            return this.Timestamp.Equals(other.Timestamp);
        }

        /// <summary>
        /// Are all fields equal.
        /// </summary>
        /// <param name="otherPHE">The other phe.</param>
        /// <returns><c>true</c> if the property values are equal, otherwise <c>false</c>.</returns>
        public bool AreAllFieldsEqual(dNav.Database.PHE otherPHE)
        {
            if (this.LocalID != otherPHE.LocalID)
            {
                return false;
            }
            if (this.RowCreateDtmUTC_Phone != otherPHE.RowCreateDtmUTC_Phone)
            {
                return false;
            }
            if (this.RowUpdateDtmUTC_Phone != otherPHE.RowUpdateDtmUTC_Phone)
            {
                return false;
            }
            if (this.Timestamp != otherPHE.Timestamp)
            {
                return false;
            }
            if (this.EventType != otherPHE.EventType)
            {
                return false;
            }
            if (this.Glucose != otherPHE.Glucose)
            {
                return false;
            }
            if (this.Carbs != otherPHE.Carbs)
            {
                return false;
            }
            if (this.InsulinDose != otherPHE.InsulinDose)
            {
                return false;
            }
            if (this.IsHe != otherPHE.IsHe)
            {
                return false;
            }
            if (this.IsNtHe != otherPHE.IsNtHe)
            {
                return false;
            }
            if (this.IsShe != otherPHE.IsShe)
            {
                return false;
            }
            if (this.IsMealEvent != otherPHE.IsMealEvent)
            {
                return false;
            }
            if (this.IsIgnoreMe != otherPHE.IsIgnoreMe)
            {
                return false;
            }
            if (this.InsulinDoseRecommended != otherPHE.InsulinDoseRecommended)
            {
                return false;
            }
            if (this.PushGlucose1up != otherPHE.PushGlucose1up)
            {
                return false;
            }
            if (this.SyncedToServerUTC != otherPHE.SyncedToServerUTC)
            {
                return false;
            }
            if (this.Regimen != otherPHE.Regimen)
            {
                return false;
            }
            if (this.HasBeenUsedWithUpdateDosage != otherPHE.HasBeenUsedWithUpdateDosage)
            {
                return false;
            }
            if (this.ScreenSequence != otherPHE.ScreenSequence)
            {
                return false;
            }
            if (this.AppFingrprint != otherPHE.AppFingrprint)
            {
                return false;
            }
            if (this.UpdateDosageCalledTimestampUTC != otherPHE.UpdateDosageCalledTimestampUTC)
            {
                return false;
            }
            if (this.UpdateDosageGeneratedIDFsCount != otherPHE.UpdateDosageGeneratedIDFsCount)
            {
                return false;
            }
            // Two nulls count as equal. Otherwise both must be present and match field for field.
            if (this._myAIDF == null && otherPHE._myAIDF != null)
            {
                return false;
            }
            if (this._myAIDF != null)
            {
                if (otherPHE._myAIDF == null)
                {
                    return false;
                }
                else
                {
                    if (!this._myAIDF.AreAllFieldsEqual(otherPHE._myAIDF))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the phe information in64 bits.
        /// </summary>
        /// <value>The phe information in64 bits.</value>
        [Ignore]
        public long PHEInfoIn64Bits
        {
            get
            {
                // Layout of the code: bits 0-9 hold glucose, 10-19 carbs, 20-22 the event type,
                // 23-30 the recommended dose, 31-38 the dose given, 39-41 the regimen, 42-47 the
                // flags, and 48 and up the generated IDF count. For example, glucose 120 with 45
                // carbs at breakfast gives 0x78 | 0xB400 | 0x100000, which is 0x10B478.
                long rslt;
                switch (Regimen)
                {
                    case Lanvilor.dNav.Interfaces.General.Regimen.Regimen1:
                        rslt = _R1;
                        break;
                    case Lanvilor.dNav.Interfaces.General.Regimen.Regimen2:
                        rslt = _R2;
                        break;
                    case Lanvilor.dNav.Interfaces.General.Regimen.Regimen3:
                        rslt = _R3;
                        break;
                    case Lanvilor.dNav.Interfaces.General.Regimen.Regimen4:
                        rslt = _R4;
                        break;
                    default:
                        rslt = _Rx;
                        break;
                }
                if (this.UpdateDosageGeneratedIDFsCount > 0)
                {
                    // The count starts at bit 48. It stays clear of the _IsLowGlucose bit (50) and
                    // the _IsWaitNotFinal bit (51) only while it is below 4.
                    rslt |= (long)this.UpdateDosageGeneratedIDFsCount << 48;
                }
                if (this.IsWaitToSendBcNotFinalizedYet)
                {
                    rslt |= _IsWaitNotFinal;
                }
                if (this.IsLowGlucoseEvent)
                {
                    rslt |= _IsLowGlucose;
                }
                if (this.HasBeenUsedWithUpdateDosage)
                {
                    rslt |= _HasBeenUsedWithUD;
                }
                if (this.IsIgnoreMe)
                {
                    rslt |= _IsIgnoreBit;
                }
                if (this.IsMealEvent)
                {
                    rslt |= _IsMealEvent;
                }
                if (this.IsShe)
                {
                    rslt |= _IsShe;
                }
                if (this.IsNtHe)
                {
                    rslt |= _IsNtHe;
                }
                if (this.IsHe)
                {
                    rslt |= _IsHe;
                }
                rslt |= (long)this.InsulinDose << 31;
                rslt |= (long)this.InsulinDoseRecommended << 23;
                rslt |= (long)this.Carbs << 10;
                // Glucose is ORed in without a shift, so it reaches into the carbs bits once it is
                // 1024 or more.
                rslt |= this.Glucose;

                // An event type with no case here leaves bits 20-22 at zero.
                switch (EventType)
                {
                    case Lanvilor.dNav.Interfaces.General.PatientHistoryEventType.Breakfast:
                        rslt |= _EventType_Bk;
                        break;
                    case Lanvilor.dNav.Interfaces.General.PatientHistoryEventType.Lunch:
                        rslt |= _EventType_Lun;
                        break;
                    case Lanvilor.dNav.Interfaces.General.PatientHistoryEventType.Dinner:
                        rslt |= _EventType_Din;
                        break;
                    case Lanvilor.dNav.Interfaces.General.PatientHistoryEventType.Bedtime:
                        rslt |= _EventType_Bed;
                        break;
                    case Lanvilor.dNav.Interfaces.General.PatientHistoryEventType.Night:
                        rslt |= _EventType_Nt;
                        break;
                    case Lanvilor.dNav.Interfaces.General.PatientHistoryEventType.Other:
                        rslt |= _EventType_Oth;
                        break;
                }
                return rslt;
            }
        }
        #region _Constants
        /// <summary>
        /// The regimen values are 1-5 placed at bit 39, in a 3-bit field.
        /// </summary>
        private static long _R1 { get { return 0x0000008000000000; } }
        private static long _R2 { get { return 0x0000010000000000; } }
        private static long _R3 { get { return 0x0000018000000000; } }
        private static long _R4 { get { return 0x0000020000000000; } }
        private static long _Rx { get { return 0x0000028000000000; } }
        /// <summary>
        /// The event types are 1-6 placed at bit 20, in a 3-bit field. A value of 0 means the event
        /// type is not one of the listed types.
        /// </summary>
        private static long _EventType_Bk { get { return 0x0000000000100000; } }
        private static long _EventType_Lun { get { return 0x0000000000200000; } }
        private static long _EventType_Din { get { return 0x0000000000300000; } }
        private static long _EventType_Bed { get { return 0x0000000000400000; } }
        private static long _EventType_Nt { get { return 0x0000000000500000; } }
        private static long _EventType_Oth { get { return 0x0000000000600000; } }
        private static long _IsWaitNotFinal { get { return 0x0008000000000000; } }
        private static long _IsLowGlucose { get { return 0x0004000000000000; } }
        private static long _HasBeenUsedWithUD { get { return 0x0000800000000000; } }
        private static long _IsIgnoreBit { get { return 0x0000400000000000; } }
        private static long _IsMealEvent { get { return 0x0000200000000000; } }
        private static long _IsShe { get { return 0x0000100000000000; } }
        private static long _IsNtHe { get { return 0x0000080000000000; } }
        private static long _IsHe { get { return 0x0000040000000000; } }
        #endregion // _Constants
        /// <summary>
        /// Gets or sets the local identifier.
        /// </summary>
        /// <value>The local identifier.</value>
        [PrimaryKey, AutoIncrement]
        public int LocalID { get; set; } = 0;
        /// <summary>
        /// Gets or sets the utc date created.
        /// </summary>
        /// <value>The utc date created.</value>
        public DateTime RowCreateDtmUTC_Phone { get; set; } = Constants.JAN1_1753_UTC;
        /// <summary>
        /// Gets or sets the utc date modified.
        /// </summary>
        /// <value>The utc date modified.</value>
        public DateTime RowUpdateDtmUTC_Phone { get; set; } = Constants.JAN1_1753_UTC;

        /// <summary>
        /// Gets or sets the timestamp string.
        /// </summary>
        /// <value>The timestamp string.</value>
        [Indexed]
        public string TimestampStr { get; set; } = "2017-01-01 00:00:00";
        /// <summary>
        /// Gets or sets the type of the event.
        /// </summary>
        /// <value>The type of the event.</value>
        public Lanvilor.dNav.Interfaces.General.PatientHistoryEventType EventType { get; set; }
        /// <summary>
        /// Gets or sets the glucose.
        /// </summary>
        /// <value>The glucose.</value>
        public short Glucose { get; set; } = 0;
        /// <summary>
        /// Gets or sets the carbs.
        /// </summary>
        /// <value>The carbs.</value>
        public short Carbs { get; set; } = 0;
        /// <summary>
        /// Gets or sets the insulin dose.
        /// </summary>
        /// <value>The insulin dose.</value>
        public short InsulinDose { get; set; } = 0;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is he.
        /// </summary>
        /// <value><c>true</c> if this instance is he; otherwise, <c>false</c>.</value>
        public bool IsHe { get; set; } = false;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is nt he.
        /// </summary>
        /// <value><c>true</c> if this instance is nt he; otherwise, <c>false</c>.</value>
        public bool IsNtHe { get; set; } = false;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is she.
        /// </summary>
        /// <value><c>true</c> if this instance is she; otherwise, <c>false</c>.</value>
        public bool IsShe { get; set; } = false;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is meal event.
        /// </summary>
        /// <value><c>true</c> if this instance is meal event; otherwise, <c>false</c>.</value>
        public bool IsMealEvent { get; set; } = false;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is ignore me.
        /// </summary>
        /// <value><c>true</c> if this instance is ignore me; otherwise, <c>false</c>.</value>
        public bool IsIgnoreMe { get; set; } = false;
        /// <summary>
        /// Gets or sets the insulin dose recommended.
        /// </summary>
        /// <value>The insulin dose recommended.</value>
        public short InsulinDoseRecommended { get; set; } = 0;
        /// <summary>
        /// Gets or sets the push glucose1up.
        /// </summary>
        /// <value>The push glucose1up.</value>
        public int PushGlucose1up { get; set; } = 0;

        /// <summary>
        /// Gets or sets the synced to server utc.
        /// </summary>
        /// <value>The synced to server utc.</value>
        public DateTime SyncedToServerUTC { get; set; } = Constants.JAN1_1753_UTC;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is wait to send bc not finalized yet.
        /// </summary>
        /// <value><c>true</c> if this instance is wait to send bc not finalized yet; otherwise, <c>false</c>.</value>
        public bool IsWaitToSendBcNotFinalizedYet { get; set; } = false;
        /// <summary>
        /// Gets or sets the regimen.
        /// </summary>
        /// <value>The regimen.</value>
        public Lanvilor.dNav.Interfaces.General.Regimen Regimen { get; set; }

        public bool HasBeenUsedWithUpdateDosage { get; set; } = false;

        /// <summary>
        /// Gets or sets the screen sequence.
        /// </summary>
        /// <value>The screen sequence.</value>
        public string ScreenSequence { get; set; } = "[]"; //just set it to an empty JSON array, makes our goofy deserialize easier, coding-wise
        /// <summary>
        /// Gets or sets the application fingrprint.
        /// </summary>
        /// <value>The application fingrprint.</value>
        public long AppFingrprint { get; set; } = 0;

        /// <summary>
        /// Gets or sets the update dosage called timestamp UTC.
        /// </summary>
        /// <value>The update dosage called timestamp UTC.</value>
        public DateTime UpdateDosageCalledTimestampUTC { get; set; } = Constants.JAN1_1753_UTC;
        /// <summary>
        /// Gets or sets the update dosage generated i dfs count.
        /// </summary>
        /// <value>The update dosage generated i dfs count.</value>
        public int UpdateDosageGeneratedIDFsCount { get; set; } = 0;

        /// <summary>
        /// This flag stops each setter below from rebuilding the other representation while a sync
        /// is already under way. MyAIDFjson is the stored column, and MyAIDF is the [Ignore]d
        /// object view of it.
        /// </summary>
        private bool _iAmSerializing = false;

        private string _myAIDFjson = null;
        /// <summary>
        /// Gets or sets my atop insulin decision factors as json.
        /// </summary>
        /// <value>My atop insulin decision factors as json.</value>
        public string MyAIDFjson
        {
            get
            {
                return _myAIDFjson;
            }
            // When SQLite loads the row, setting the JSON rebuilds the object. This path does not
            // touch Regimen, unlike the MyAIDF setter.
            set
            {
                _myAIDFjson = value;
                if (!this._iAmSerializing)
                {
                    this._iAmSerializing = true;
                    if (value == null)
                    {
                        _myAIDF = null;
                    }
                    else
                    {
                        this._myAIDF = JsonConvert.DeserializeObject<IDF>(value);
                    }
                    this._iAmSerializing = false;
                }
            }
        }

		private IDF _myAIDF = null;
        /// <summary>
        /// Gets or sets my AIDF.
        /// </summary>
        /// <value>My AIDF.</value>
        [Ignore]
		public dNav.Database.IDF MyAIDF
        {
            get
            {
                return this._myAIDF;
            }
            // Setting the object re-serialises it into the stored JSON and copies its Regimen onto
            // this event. A null value clears both.
            set
            {
                this._myAIDF = value;
                if (!this._iAmSerializing)
                {
                    this._iAmSerializing = true;
                    if (value != null)
                    {
                        this.Regimen = value.Regimen;
                    }
                    if (value == null)
                    {
                        _myAIDFjson = null;
                    }
                    else
                    {
                        string su = JsonConvert.SerializeObject(value);
                        _myAIDFjson = su;
                    }
                    this._iAmSerializing = false;
                }

            }
        }

        /// <summary>
        /// Sets my AID.
        /// </summary>
        /// <param name="aidf">The aidf.</param>
		public void SetMyAIDF(dNav.Common.Models.PrescriptionDTO aidf)
        {
            // Nothing changes when the DTO has no regimen, and the current MyAIDF is kept.
            dNav.Database.IDF t = new IDF();
            if (aidf.Regimen.HasValue == false)
            {
                return;
            }
            // The DTO's integer regimen is cast straight to the enum, so the two must share
            // numbering.
            t.Regimen = (Lanvilor.dNav.Interfaces.General.Regimen)aidf.Regimen.GetValueOrDefault();
            this.Regimen = t.Regimen;
            t.IsIgnoreMe = aidf.IsIgnoreMe.GetValueOrDefault();
            t.IsExternalIdf = aidf.IsExternal.GetValueOrDefault();
            // Internal and full are always stored as the complements of external and partial, so
            // exactly one flag of each pair is set.
            t.IsInternalIdf = (aidf.IsExternal.GetValueOrDefault() == false);
            t.IsPartialIdf = aidf.IsPartial.GetValueOrDefault();
            t.IsFullUpdate = (aidf.IsPartial.GetValueOrDefault() == false);
            t.Timestamp = aidf.PrescriptionDate.GetValueOrDefault();
            t.PushPrescription1up = aidf.PushPrescription1up.GetValueOrDefault();
            // Only the fields that belong to the regimen are copied, and the rest stay at 0. The
            // (short) casts truncate silently if a value is out of range. Any regimen without a
            // case here copies no dose fields.
            switch (t.Regimen)
            {
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen1:
                    t.LongActingInsulinDrugType = aidf.R1_BasalDrug1up.GetValueOrDefault();
                    t.LongActingDose = (short)aidf.R1_DailyDoseUnits.GetValueOrDefault();
                    break;
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen2:
                    t.PremixedInsulinDrugType = aidf.R2_PreMixedDrug1up.GetValueOrDefault();
                    t.BreakfastDose = (short)aidf.R2_BkDoseUnits.GetValueOrDefault();
                    t.DinnerDose = (short)aidf.R2_DinDoseUnits.GetValueOrDefault();
                    break;
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen3:
                    t.LongActingInsulinDrugType = aidf.R3_BasalDrug1up.GetValueOrDefault();
                    t.LongActingDose = (short)aidf.R3_BasalDoseUnits.GetValueOrDefault();
                    t.ShortActingInsulinDrugType = aidf.R3_BolusDrug1up.GetValueOrDefault();
                    t.BreakfastDose = (short)aidf.R3_BkDoseUnits.GetValueOrDefault();
                    t.LunchDose = (short)aidf.R3_LunDoseUnits.GetValueOrDefault();
                    t.DinnerDose = (short)aidf.R3_DinDoseUnits.GetValueOrDefault();
                    t.CorrectionFactor = (short)aidf.R3_CorrectionFactor.GetValueOrDefault();
                    break;
                case Lanvilor.dNav.Interfaces.General.Regimen.Regimen4:
                    t.LongActingInsulinDrugType = aidf.R4_BasalDrug1up.GetValueOrDefault();
                    t.LongActingDose = (short)aidf.R4_BasalDoseUnits.GetValueOrDefault();
                    t.ShortActingInsulinDrugType = aidf.R4_BolusDrug1up.GetValueOrDefault();
                    t.BreakfastCarbRatio = (short)aidf.R4_BkCarbRatio.GetValueOrDefault();
                    t.LunchCarbRatio = (short)aidf.R4_LunCarbRatio.GetValueOrDefault();
                    t.DinnerCarbRatio = (short)aidf.R4_DinCarbRatio.GetValueOrDefault();
                    t.CorrectionFactor = (short)aidf.R4_CorrectionFactor.GetValueOrDefault();
                    break;
            }
            t.AppFingrprint = aidf.AppFingerprint;
            t.RowCreateDtmUTC_Phone = aidf.RowCreateDtmUTC_Phone.GetValueOrDefault();
            t.RowUpdateDtmUTC_Phone = aidf.RowUpdateDtmUTC_Phone.GetValueOrDefault();
            // This goes through the property setter so that the JSON column and Regimen are
            // updated too.
            this.MyAIDF = t;
        }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        [Ignore]
        public DateTime Timestamp
        {
            // Like IDF.Timestamp, this keeps whole seconds only and reads back with Unspecified
            // kind.
            get
            {
                return DateTime.SpecifyKind(Convert.ToDateTime(TimestampStr), DateTimeKind.Unspecified);
            }
            set
            {
                TimestampStr = value.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        /// <summary>
        /// Gets the name of the event.
        /// </summary>
        /// <value>The name of the event.</value>
        [Ignore]
        public string EventName
        {
            get
            {
                // The display name comes from the configuration for the event type.
                return ConfigConstants.GetConfigifiedStringNameForEvent(EventType);
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is low glucose event.
        /// </summary>
        /// <value><c>true</c> if this instance is low glucose event; otherwise, <c>false</c>.</value>
        [Ignore]
        public bool IsLowGlucoseEvent
        {
            get
            {
                // This is a strict threshold, so a reading of 60 is not low. The default Glucose
                // of 0 does count as low.
                return (this.Glucose < 60);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is sent as debug dump.
        /// </summary>
        /// <value><c>true</c> if this instance is sent as debug dump; otherwise, <c>false</c>.</value>
        public bool IsSentAsDebugDump { get; set; } = false;
    }
}
