/*
 * Describes an error from the SaaS API by time, HTTP code, exception text, message, URL and
 * conversation ID. It also lists parameter problems, each with a name, value, integer range and
 * problem text.
 */
using System;
using System.Collections.Generic;

namespace dNav.Common
{
    /// <summary>
    /// This is a plain data class, not derived from Exception, so it cannot be thrown.
    /// </summary>
    public class InvalidParameterValueException
    {
        public string ParamName { get; set; }
        public string ParamValue { get; set; }
        public int ParamRangeLow { get; set; }
        public int ParamRangeHigh { get; set; }
        public string Problem { get; set; }

    } // end of class InvalidParameterValueException

    public class SaaSError
    {
        public SaaSError()
        {
            // The list starts empty so callers can add entries without a null check.
            InvalidParameters = new List<InvalidParameterValueException>();
        }

        public DateTime Timestamp { get; set; }
        public int HttpErrorCode { get; set; }
        public string Exception { get; set; }
        public string Message { get; set; }
        public string URL { get; set; }
        public IList<InvalidParameterValueException> InvalidParameters { get; set; }
        public int Conversation1up { get; set; }

    } // end of class SaaSError

} // end of namespace dNav.Common
