/*
 * Describes a named set of constants with its ID, parent set ID, display details and flags for
 * user choice and active state. Its values are held in four typed lists of name/value pairs.
 */
using System.Collections.Generic;

namespace dNav.Common.Models
{
    public class ConstantSetDTO
    {
        public int ConstantSetID { get; set; }
        public int ParentSetID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string UDISuffix { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsSelectableByUser { get; set; }
        public bool IsCurrentActiveSet { get; set; }
        /// <summary>
        /// These lists keep their order and allow duplicate names, unlike a dictionary. They stay
        /// null until assigned.
        /// </summary>
        public List<KeyValuePair<string, string>> StringVals;
        public List<KeyValuePair<string, int>> IntVals;
        public List<KeyValuePair<string, double>> DoubleVals;
        public List<KeyValuePair<string, bool>> BoolVals;

    } // end of class ConstantSetDTO

} // end of namespace dNav.Common.Models
