/*
 * Declares callbacks for short and long presses of the Home button.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.OS;

using Plugin.CurrentActivity;

using dNav;
using dNav.Droid;

namespace dNav.Droid
{
    /// <summary>
    /// Implementers receive the context and intent for each event.
    /// </summary>
    public interface IOnHomePressedListener
    {
        void OnHomePressed(Context context, Intent intent);
        void OnHomeLongPressed(Context context, Intent intent);
    }
}
