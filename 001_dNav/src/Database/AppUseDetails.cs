using SQLite;
using System;
using Xamarin.Forms;

using static dNav.Database.AppUseDetails;

namespace dNav.Database {
	[Table( "AppUseDetails" )]
	public class AppUseDetails {
		[PrimaryKey,AutoIncrement]
		public int           LocalID { get; set; }                   // local ID that only exists in dNav's database, not on server; other tables use this to reference foreign keys

		public DateTime OnStartOrResumeTimeUTC { get; set; }	// when in UTC or GMT time this device started dNav or awokeUTC, formerly known as Tqtc
		public DateTime OnSleepTimeUTC { get; set; }			// when in UTC or GMT time this device shut down dNav or went to sleep, formerly known as Is_Sun
		[Ignore]
		public DateTime DayToReportTime {					// what calendar day does this session count against in the customer's local time, formerly known as SafeDtm
			// Reading maps any stored value below 20200101, including a never-set 0, to
			// DateTime.MinValue marked Local instead of throwing.
			get { return DateHelper.LocalDateFromYYYYMMDD( DayToReportTime_AsIntYYYYDDMM ); }
			// Only the date part is kept; the time of day and the DateTimeKind of the value are
			// dropped.
			set { DayToReportTime_AsIntYYYYDDMM = DateHelper.DateAsYYYYMMDD( value ); }
		}
		/// <summary>
		/// Despite the name, the digits are year, month, day, as DateHelper builds them, so 15
		/// March 2024 is 20240315.
		/// </summary>
		public int DayToReportTime_AsIntYYYYDDMM { get; set; }	// underlying data store for DayToSum in format YYYYMMDD
		/// <summary>
		/// Bits from BGEntryStyle can be OR'd together; ALL_BITS_ON is the four flags combined,
		/// 1+2+4+8 = 15.
		/// </summary>
		public int BGEntrySeen { get; set; }                    // bitfield of BGEntryStyle.MANUAL_E1 etc

		public int NumHeartbeatSuccess { get; set; }			// count of heartbeat ticks to report, formerly known as NumHeartConsec_1
		public int NumHeartbeatFail { get; set; }				// count of heartbeat ticks to report, formerly known as NumHeartMissed_1
		public int NumSaaSSuccess { get; set; }					// count of gateway result so far to report, formerly known as NumSaaSConsec
		public int NumSaaSFail { get; set; }					// count of gateway result so far to report, formerly known as NumSaaSMissed
		public bool WasAggregatedInDayRollup { get; set; }

		public enum BGEntryStyle : int {
			MANUAL_E1 = 1,
			MANUAL_SAVE = 2,
			AUTO_E1 = 4,
			AUTO_SAVE = 8,
			ALL_BITS_ON = 15,
		}
	}

	public class AUdto {						// Payload for sending to server. Set your property names to the data you want to send. Will be serialized to JSON set in the body with small names to save bytes, no overhead.
		public AUdto() {
			ID = 0;
			B = 0;
			E = 0;
			D = 0;
			N = "0,0,0,0";  //these were former NumHeartConsec_1,NumHeartMissed_1,NumSaaSConsec,NumSaaSMissed
			A = 0;
		}

		public AUdto( AppUseDetails aud ) {
			// AudID is managed by the sevrer, so we don't send it in the request, just the LocalID
			ID = aud.LocalID;
			// Ticks count from year 1, not from the Unix epoch, so these milliseconds are not Unix
			// time; a DateTime left at its default sends 0.
			B = aud.OnStartOrResumeTimeUTC.Ticks / TimeSpan.TicksPerMillisecond;
			E = aud.OnSleepTimeUTC.Ticks / TimeSpan.TicksPerMillisecond;
			D = aud.DayToReportTime_AsIntYYYYDDMM;
			G = aud.BGEntrySeen;
			// Order inside N is heartbeat success, heartbeat fail, gateway success, gateway fail;
			// the reader must split on commas in this order.
			N = $"{aud.NumHeartbeatSuccess},{aud.NumHeartbeatFail},{aud.NumSaaSSuccess},{aud.NumSaaSFail}";
			// Sent as 0 or 1 rather than a bool to keep the JSON short.
			A = aud.WasAggregatedInDayRollup ? 1 : 0;
		}

		public int ID { get; set; }
		public long B { get; set; }
		public long E { get; set; }
		public int D { get; set; }
		public int G { get; set; }
		public string N { get; set; }
		public int A { get; set; }		// was day roll-up for sender already done
		public static readonly int TYPICAL_BYTES_ON_WIRE = 93;
	}
}
