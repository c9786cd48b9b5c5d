using Xamarin.Forms;

namespace dNav.Controls
{
    /// <summary>
    /// Adds nothing to DatePicker; its own type lets renderers and styles target it.
    /// </summary>
    public class VALNORIODatePicker : DatePicker
    {
        public VALNORIODatePicker()
        {
        }
    } // end of class VALNORIODatePicker   

} // end of namespace dNav.Controls
