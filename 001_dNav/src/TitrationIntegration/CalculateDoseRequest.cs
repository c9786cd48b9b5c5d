using Lanvilor.dNav.Interfaces.General;
using System;

namespace dNav.TitrationIntegration
{
    /// <summary>
    /// Request is used inside calculate dose helper. 
    /// </summary>
    public class CalculateDoseRequest
    {
        public Int16 Glucose;
        public Int16 Carbs;
        public PatientHistoryEventType EventType;
        public dNav.Database.IDF ActiveIDF;
        public DateTime TimeOfReading;
        /// <summary>
        /// Nullable, so null means no override; the helper never sets it.
        /// </summary>
        public TitrationLocation? TitrationLocationPreferenceOverride;
    }
}
