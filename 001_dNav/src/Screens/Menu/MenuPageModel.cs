/*
 * Exposes the hamburger menu's item titles, font size and row height as read-only properties, each
 * returning a value from ConfigConstants, so the menu view can bind to them without this model
 * holding any state of its own.
 */
namespace dNav.Screens.Menu
{
	internal class MenuPageModel
	{
		public string InsulinInstructionsTitle
		{
			get { return ConfigConstants.Menu_InsulinInstructionsTitle; }
		}

		public string GlucoseHistoryTitle
		{
			get { return ConfigConstants.Menu_GlucoseHistoryTitle; }
		}

		public string UserProfileTitle
		{
			get { return ConfigConstants.Menu_UserProfileTitle; }
		}

		public string SecuritySettingsTitle
		{
			get { return ConfigConstants.Menu_SecuritySettingsTitle; }
		}

		public string TreatmentPlanTitle
		{
			get { return ConfigConstants.Menu_TreatmentPlanTitle; }
		}

		public string AboutTitle
		{
			get { return ConfigConstants.Menu_AboutTitle; }
		}

		/// <summary>
		/// Returned as double, the type Xamarin.Forms uses for font sizes.
		/// </summary>
		public double MenuItemsFontSize
		{
			get { return ConfigConstants.Menu_FontSize; }
		}

		public int MenuRowHeight
		{
			get { return ConfigConstants.Menu_RowHeight; }
		}

		public string DemoTestTitle
		{
			get { return ConfigConstants.Menu_DemoTestTitle; }
		}

		public string SetTimeTitle
		{
			get { return ConfigConstants.Menu_SetTimeTitle; }
		}
	}
}
