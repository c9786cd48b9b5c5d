using SQLite;

namespace dNav.Database
{
    [Table("PreMixedDrug")]
    public class PreMixedDrug
    {
        /// <summary>
        /// Not AutoIncrement, so the caller supplies the key, and inserting a duplicate fails.
        /// </summary>
        [PrimaryKey]
        public int PreMixedDrug1up { get; set; }
        public int Drug1up { get; set; }

    } // end of class PreMixedDrug

} // end of namespace dNav.Database
