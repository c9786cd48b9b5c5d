/*
 * Supplies the current time for the shared interface from the Google Play services default clock,
 * formatted in the device's default time zone and parsed back into a DateTime. Each call also
 * reads DateTime.Now, DateTime.UtcNow and Java's system millis. The first time these readings
 * differ, all of them are logged at error level.
 */
using System;
using Java.Lang;
using Java.Text;
using Java.Util;
using Android.Gms.Common.Util;
using dNav.Interfaces;

namespace dNav.Droid
{
    public class FixDateTime : IFixDateTime
    {
        private static readonly string CLASS = "FixDateTime";
        /// <summary>
        /// Set only once a mismatch has been logged, so the comparison log is written at most once
        /// per process.
        /// </summary>
        private static bool _didLogInterestingInfo = false;

        public DateTime Now
        {
            get
            {
                string FUNC = "Now";
                string msg;
                DateTime dt1 = DateTime.Now;
                DateTime dtm1 = DateTime.UtcNow;
                var df = new SimpleDateFormat("yyyy,MM,dd,HH,mm,ss", Locale.Us);
                Date d2 = new Date(JavaSystem.CurrentTimeMillis());
                string s2 = df.Format(d2);
                string[] parts = s2.Split(',');
                // The fields follow the pattern's year, month, day, hour, minute, second order.
                // Milliseconds are dropped, so these values compare at whole-second precision.
                DateTime dtm2 = new DateTime(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]), int.Parse(parts[4]), int.Parse(parts[5]));
                IClock iClock = DefaultClock.Instance;
                Date d3 = new Date(iClock.CurrentTimeMillis());
                string s3 = df.Format(d3);
                string[] parts2 = s3.Split(',');
                DateTime dtm3 = new DateTime(int.Parse(parts2[0]), int.Parse(parts2[1]), int.Parse(parts2[2]), int.Parse(parts2[3]), int.Parse(parts2[4]), int.Parse(parts2[5]));
                string info = "";
                if (!_didLogInterestingInfo)
                {
                    if (dtm2 != dtm3) info = "dtm1 != dtm3";
                    // dt1 still carries milliseconds while dtm3 has whole seconds, so they are
                    // equal only when DateTime.Now has no sub-second part. A later mismatch
                    // overwrites the earlier text.
                    if (dtm3 != dt1) info = "DateTime.Now != dtm3";
                    if (info.Length > 0)
                    {
                        msg = "Logging DateTime.Now INFO fixes at ERROR level to get automatically b/c: " + info; App.DB.LogError(CLASS, FUNC, msg);
                        msg = string.Format("{0} - DateTime.Now", dt1); App.DB.LogError(CLASS, FUNC, msg);
                        msg = string.Format("{0} - DateTime.UtcNow", dtm1); App.DB.LogError(CLASS, FUNC, msg);
                        msg = string.Format("{0} - from (supposedly UTC) Date(JavaSystem.CurrentTimeMillis())", dtm2); App.DB.LogError(CLASS, FUNC, msg);
                        msg = string.Format("{0} - from Android.Gms.Common.Util.IClock impl (used currently)", dtm3); App.DB.LogError(CLASS, FUNC, msg);
                        _didLogInterestingInfo = true;
                    }
                }
                return dtm3;
            }
        }
    }
}
