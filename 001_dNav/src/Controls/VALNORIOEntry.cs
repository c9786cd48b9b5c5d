using Xamarin.Forms;

namespace dNav.Controls
{
    /// <summary>
    /// Adds nothing to Entry; its own type lets renderers and styles target it.
    /// </summary>
    public class VALNORIOEntry : Entry
    {
        public VALNORIOEntry()
        {
        }

    } // end of class VALNORIOEntry

} // end of namespace dNav.Controls
