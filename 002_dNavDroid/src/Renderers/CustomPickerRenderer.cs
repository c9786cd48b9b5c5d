/*
 * Two Xamarin.Forms renderers align the text of native date and time pickers to the view's end
 * edge. They apply the alignment after the base renderer has set up the control.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace dNav.Droid.Renderers
{
    public class VALNORIODatePickerRenderer : DatePickerRenderer
    {
        public VALNORIODatePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);

            // Control can be null when the base renderer has not created a native view, so
            // alignment is set only when one exists.
            if (Control != null)
            {
                Control.TextAlignment = Android.Views.TextAlignment.ViewEnd;
            }
        }
    }

    public class VALNORIOTimePickerRenderer : TimePickerRenderer
    {
        public VALNORIOTimePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);

            // As with the date picker, the alignment is applied only when a native control is
            // present.
            if (Control != null)
            {
                Control.TextAlignment = Android.Views.TextAlignment.ViewEnd;
            }
        }
    }

}
