using SQLite;
using System;

namespace dNav.Database {
	[Table( "BasalDrug" )]
	public class BasalDrug {					// A drug can be+of+use+for+being+a+basal
		[PrimaryKey]
		public int BasalDrug1up { get; set; }   // Book field number for HBG register 942
		public int Drug1up { get; set; }		// sequence number into the Drug table, maybe.
		}

	[Table( "BolusDrug" )]
	public class BolusDrug {					// A drug can be useable+of+for+being+a+bolus
		[PrimaryKey]
		public int BolusDrug1up { get; set; }   // Book field number for HBG register 943, sequence id into the Dose Type (Meal, Cor) table, maybe
		public int Drug1up { get; set; }		// sequence number into the Drug table, maybe.
	}

	[Table( "ConstantSet" )]
	public class ConstantSet {                 // There are various sets of constants, one is used when the pump runs.  We also keep a scratch one to use for the user to view/change, and we raise a flag when there are unsaved changes in the scratch one.
		[PrimaryKey]
		public int ConstantSetID { get; set; }     //auto-generated
		public int ParentSetID { get; set; }       //1 == pump running set (pull from), 2== user edit set (push to).  We go.  It stays.  We push, then
		public string Name { get; set; }           //"Running", "Editing", "Orlando_NIAUSA2019"
		public string DisplayName { get; set; }    //"Running", "Editing", "Orlando"
		public string UDISuffix { get; set; }	   // added to each UDI payload, good for over-riding alerts that weren't working
		public int DisplayOrder { get; set; }      //which to offer first to user
		public bool IsSelectableByUser { get; set; }//"Running", "Editing" no, everything else ==  yes
		public bool IsCurrentActiveSet { get; set; }
	}

	[Table( "ConstantStringValue" )]
	public class ConstantStringValue {            //1:1 set with ConstantEnum, except for each resides in its own table, for typed queries 
		/// <summary>
		/// Rows are found by set ID plus NameCfgConst; the table has no primary key, so nothing
		/// here stops two rows for the same pair.
		/// </summary>
		[Indexed]
		public int ConstantSetID { get; set; }  //set to ConstantSet.ConstantSetID
		public int NameCfgConst { get; set; }      //set to ConstantEnum.ConstantEnum.CS_ConstStr_Foo.Value
		public string StringValue { get; set; }
	}

	[Table( "ConstantIntValue" )]
	public class ConstantIntValue {            //1:1 set with ConstantEnum, except for each resides in its own table, for typed queries 
		/// <summary>
		/// Same keying as the string table: set ID plus NameCfgConst, one value column for each
		/// type.
		/// </summary>
		[Indexed]
		public int ConstantSetID { get; set; }  //set to ConstantSet.ConstantSetID
		public int NameCfgConst { get; set; }      //set to ConstantEnum.ConstantEnum.CS_ConstInt_Foo.Value
		public int IntValue { get; set; }
	}

	[Table( "ConstantDoubleValue" )]
	public class ConstantDoubleValue {            //1:1 set with ConstantEnum, except for each resides in its own table, for typed queries 
		[Indexed]
		public int ConstantSetID { get; set; }  //set to ConstantSet.ConstantSetID
		public int NameCfgConst { get; set; }      //set to ConstantEnum.ConstantEnum.CS_ConstStr_Foo.Value
		public double DoubleValue { get; set; }
	}

	[Table( "ConstantBoolValue" )]
	public class ConstantBoolValue {            //1:1 set with ConstantEnum, except for each resides in its own table, for typed queries 
		[Indexed]
		public int ConstantSetID { get; set; }  //set to ConstantSet.ConstantSetID
		public int NameCfgConst { get; set; }      //set to ConstantEnum.ConstantEnum.CS_ConstStr_Foo.Value
		public bool BoolValue { get; set; }
	}

	internal class DateHelper {
		#region Data Support
		public static int DateAsYYYYMMDD( DateTime d ) // for JSON transport and for sql searching, no negative numbers in this scheme, will have to re-do things before the year 10000000 which is revised when 10000 days from now
		{
			// Month and day each get two decimal digits, so the int sorts and compares in calendar
			// order, for example 2024-03-15 gives 2024*10000 + 3*100 + 15 = 20240315.
			return d.Year * 10000 + d.Month * 100 + d.Day; // this is a key to use for 'where' searches in the db
		}

		public static DateTime LocalDateFromYYYYMMDD( int YYYYMMDD ) { // SQLite's search works using this YYYYMMDD because it can compare its min and max against other similar records, but we need DateTime to append to our lists once we find the right range thru SQLite
			// Values before 2020-01-01, including 0 from an unset column, return DateTime.MinValue
			// as Local rather than being parsed.
			if ( YYYYMMDD < 20200101 ) {
				return DateTime.SpecifyKind( DateTime.MinValue, DateTimeKind.Local );
			}
			// Unpacks 20240315 as year 2024, then 0315, then month 3, day 15.
			int year = YYYYMMDD / 10000;
			int yearless = YYYYMMDD - year * 10000;
			int month = yearless / 100;
			int day = yearless - month * 100;
			// A value that passes the floor but holds a month or day out of range makes this
			// constructor throw ArgumentOutOfRangeException.
			return new DateTime( year, month, day, 0, 0, 0, DateTimeKind.Local );
		}
		#endregion Data Support
	}
	[Table( "DemoPHE" )]
	public class DemoPHE {

	}

	[Table( "Scenario" )]
	public class DemoScenario {
		/// <summary>
		/// AutoIncrement assigns this on insert, so a value set before insert is replaced.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Scenario1up { get; set; }   // this is id number 1,2,3... we don't use the db's rowid, what's to know when the db gets rebuilt?
		public string CDorUD { get; set; }      // Correct dosage or Update dosage
		public string Name { get; set; }		// "Real and/or anticipated dosing history", "*Toy Example"
		public string Description { get; set; }	// "what was the 209, 15:10 sensor BG entered but not since"
		public string TestNumber { get; set; } // available to the physician    "MC-10567a-DN-02"
		/// <summary>
		/// Declared as a 32-bit int, so it holds Unix seconds only up to the year 2038.
		/// </summary>
		public int NowDtmUnixTime { get; set; }
	}
}
