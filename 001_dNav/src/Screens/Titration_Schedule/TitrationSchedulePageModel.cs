/*
 * Exposes fixed ConfigConstants values for the titration schedule screen as read-only properties,
 * so bindings can read the background colour, title, stack spacing, padding, font size and generic
 * text.
 */
using Xamarin.Forms;

namespace dNav.Screens.Titration_Schedule
{
    class TitrationSchedulePageModel
    {
        public Color BackgroundColor { get { return ConfigConstants.All_BackgroundColor; } }
        public string TitleText { get { return ConfigConstants.Treat_TitleText; } }

        public double StackLayoutSpacing { get { return ConfigConstants.Treat_StackLayoutSpacing; } }
        public Thickness StackLayoutPadding { get { return ConfigConstants.Treat_StackLayoutPadding; } }

        public double PlanFontSize { get { return ConfigConstants.Treat_PlanFontSize; } }
        public string GenericText { get { return ConfigConstants.Treat_GenericText; } }
    }
}
