using dNav.Database;

namespace dNav.Common.Models
{
    public class BGwithOptPHEDTO
    {
        /// <summary>
        /// Public fields, which Newtonsoft.Json serializes like properties.
        /// </summary>
        public BGdto bgDto;
        /// <summary>
        /// A null pheDto prints as empty text in ToString.
        /// </summary>
        public PHEdto pheDto;   

        public override string ToString()
        {
            return base.ToString() + string.Format( " bgDtp={0}, pheDto={1}", bgDto, pheDto );
        }
    } // end of class BGwithOptPHEDTO

} // end of namespace dNav.Common.Models
