using Xamarin.Forms;

namespace dNav.Controls
{
    /// <summary>
    /// Adds nothing to TimePicker; its own type lets renderers and styles target it.
    /// </summary>
    public class VALNORIOTimePicker : TimePicker
    {
        public VALNORIOTimePicker()
        {
        }
    } // end of class VALNORIOTimePicker   

} // end of namespace dNav.Controls
