/*
 * Hides the soft keyboard for whichever activity is current, using the input method service and
 * the window token of that activity's root view.
 */
using Android.Content;
using Android.Views.InputMethods;
using dNav.Interfaces;
using Plugin.CurrentActivity;

namespace dNav.Droid
{
	class KeyboardHelper : IKeyboardHelper
	{
		public void HideKeyboard()
		{
			Context context = CrossCurrentActivity.Current.Activity.ApplicationContext; 
			var inputMethodManager = context.GetSystemService(Context.InputMethodService) as InputMethodManager;
			// NotAlways leaves a keyboard open if the user opened it explicitly.
			inputMethodManager.HideSoftInputFromWindow(CrossCurrentActivity.Current.Activity.Window.DecorView.WindowToken, HideSoftInputFlags.NotAlways);
		}
	}
}
