/*
 * Xamarin.Forms page whose constructor only builds its markup-declared layout.
 */
using Xamarin.Forms;

namespace dNav.Screens.Logbook
{
    public partial class Logbook : ContentPage
    {
        public Logbook()
        {
            // Named controls from the markup stay null until this runs.
            InitializeComponent();
        }
    }
}
