/*
 * Configures the main tab container: tabs sit at the bottom on Android, on a white bar, with gray
 * unselected tabs and selected tabs colored from an app resource.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTabbedPage : TabbedPage
    {
        public MainTabbedPage()
        {
            SetToolbarPlacement(this, Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ToolbarPlacement.Bottom);

            this.UnselectedTabColor = Color.FromHex("#7c7c7c");
            // The app-wide "IOSBlue" resource must exist and hold a Color, or this lookup or cast
            // throws while the page is being built.
            this.SelectedTabColor = (Color)Application.Current.Resources["IOSBlue"];
            this.BarBackgroundColor = Color.White;
        }
    }
}
