namespace dNav.Common.Models
{
    public class DeviceDTO
    {
        public string Token { get; set; }
        /// <summary>
        /// False for every platform that is not Android.
        /// </summary>
        public bool IsAndroid { get; set; }

    } // end of class dNav.Common.Models.DeviceDTO

} // end of namespace dNav.Common.Models
