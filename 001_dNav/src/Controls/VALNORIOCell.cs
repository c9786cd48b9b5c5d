using Xamarin.Forms;

namespace dNav.Controls
{
    /// <summary>
    /// Adds nothing to ViewCell; its own type lets renderers and styles target it.
    /// </summary>
    public class VALNORIOCell : ViewCell
    {
        public VALNORIOCell()
        {
        }
    } // end of class VALNORIOCell

} // end of namespace dNav.Controls
