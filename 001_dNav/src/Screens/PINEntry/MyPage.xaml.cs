/*
 * Xamarin.Forms page whose constructor builds the controls declared in its XAML markup.
 */
using Xamarin.Forms;

namespace dNav.Screens.PINEntry
{
    public partial class MyPage : ContentPage
    {
        public MyPage()
        {
            InitializeComponent();
        }
    }
}
