/*
 * Builds two item templates for the archive page's list. The first is a transparent Delete button
 * whose text uses the StatusRed resource colour. The second is a group header row that shows the
 * group key beside a sort button wired to HandleSortTapped. Colours come through LookupResource,
 * which searches the page's own resources before the application's.
 */
using FFImageLoading.Forms;
using Plugin.CrossShovePlugin;
using Plugin.DeviceInfo;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Version.Plugin;
using GalveTor.Models;
using GalveTor.Popups;
using GalveTor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArchivePage : BaseContentPage
    {

        private DataTemplate CreateDeleteButtonTemplate()
        {
            // Each call of the factory lambda creates a new Button, so every row that shows the
            // template gets its own control.
            return new DataTemplate(() => new Button
            {
                Margin = new Thickness(0, 0, 10, 0),
                Text = "Delete",
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)LookupResource("StatusRed"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent
            });
        }

        private DataTemplate CreateGroupHeaderTemplate()
        {
            // The lambda runs once for each header the list creates, so each header gets its own
            // label, its own button and its own handler subscription.
            return new DataTemplate(() =>
            {
                var keyLabel = new Label
                {
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                // The path has no source, so it resolves against the header's binding context, the
                // group that the header shows.
                keyLabel.SetBinding(Label.TextProperty, "Key");

                var sortButton = new Button
                {
                    Margin = new Thickness(0, 0, 5, 0),
                    Text = "\uF141",
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                    FontFamily = "FontAwesomeSolid",
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent
                };
                // HandleSortTapped is attached to the button of each header instance, so any group
                // header can start it.
                sortButton.Clicked += HandleSortTapped;

                var headerLayout = new StackLayout
                {
                    BackgroundColor = Color.FromRgb(0, 49, 76),
                    Orientation = StackOrientation.Horizontal
                };
                headerLayout.Children.Add(keyLabel);
                headerLayout.Children.Add(sortButton);

                return new ViewCell { View = headerLayout };
            });
        }

        private object LookupResource(string key)
        {
            // Resources can be null on a page that has none, hence the null check before the
            // lookup.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // The indexer of a resource dictionary throws when the key is missing, and the
            // caller's (Color) cast throws when the value is not a Color. Any key passed in must
            // therefore exist in the application resources. FindTemplateResource instead returns
            // null on a miss.
            return Application.Current.Resources[key];
        }
    }
}
