/*
 * Dialog page subclass whose only addition is a public GlucoseEntryModel field.
 */
using Xamarin.Forms;

using dNav.Model;

namespace dNav.Screens
{
    public class DialogPageAsE5 : DialogPage
    {
        public GlucoseEntryModel glucoseEntryModelIfE5;

        public DialogPageAsE5() : base()
        {
        }

    }
}
