/*
 * Defines a SQLite row that totals one day of app use (time, the range of detail rows, heartbeat
 * and SaaS call counts) and a compact transfer object built from it. The day is stored only as an
 * int, and DayToReportTime converts to and from it through DateHelper. ADdto flattens the row into
 * short fields, packing the detail range and the four call counters into comma-separated strings.
 */
using SQLite;
using System;
using Lanvilor.dNav.Interfaces.General;
using dNav.TitrationIntegrationHelper;

namespace dNav.Database
{

  [Table("AppUseDaily")]
  public class AppUseDaily
  {
    [PrimaryKey, AutoIncrement]

    public Int32 LocalID { get; set; }

    /// <summary>
    /// Marked Ignore so SQLite stores no column for it; every read and write goes through
    /// DayToReportTime_AsIntYYYYDDMM instead.
    /// </summary>
    [Ignore]
    public DateTime DayToReportTime {
      get {  return DateHelper.LocalDateFromYYYYMMDD(DayToReportTime_AsIntYYYYDDMM) ; }//should have time info = all zeros here
      set
      { 
        int yyyymmdd = DateHelper.DateAsYYYYMMDD(value); //converts into an int
        DayToReportTime_AsIntYYYYDDMM = yyyymmdd;
      } //input should have time info = all zeros here
    }

    //int cannot be nullable for Android SQLite
    public int DayToReportTime_AsIntYYYYDDMM { get; set; }


    public int NumAppUseDetails { get; set; }

    public int FirstLocalIDForDetails { get; set; }

    public int LastLocalIDForDetails { get; set; }

    public TimeSpan TotalTime { get; set; }

    public int BGEntrySeen { get; set; }

    public Int32 NumHeartbeatSuccess { get; set; }

    public Int32 NumHeartbeatFail { get; set; }

    public Int32 NumSaaSSuccess { get; set; }

    public Int32 NumSaaSFail { get; set; }


    public DateTime SentToServerUTC { get; set; }

  }


  public class ADdto
  {
    public ADdto() 
    { 
      ID = 0;
      D = 0;
      T = 0;
      R = "";
      G = 0;
      N = "0,0,0,0";
    }

    /// <summary>
    /// Example: 3 details with IDs 10 to 12 give R = "3,10,12"; a TotalTime of 90.9 seconds gives T
    /// = 90 because the int cast drops the fraction; N lists heartbeat success, heartbeat fail,
    /// SaaS success and SaaS fail in that order.
    /// </summary>
    public ADdto(AppUseDaily day)
    {
      ID = day.LocalID;
      D = day.DayToReportTime_AsIntYYYYDDMM;
      T = (int)day.TotalTime.TotalSeconds;
      R = string.Format("{0},{1},{2}", day.NumAppUseDetails, day.FirstLocalIDForDetails, day.LastLocalIDForDetails);
      G = day.BGEntrySeen;
      N = string.Format("{0},{1},{2},{3}", day.NumHeartbeatSuccess, day.NumHeartbeatFail, day.NumSaaSSuccess, day.NumSaaSFail);
    }

    public static readonly int TYPICAL_BYTES_ON_WIRE = 80;

    public int ID { get; set; }
    public int D;
    public string R { get; set; }
    public int T { get; set; }
    public int G { get; set; }
    public string N { get; set; }
  }



}
