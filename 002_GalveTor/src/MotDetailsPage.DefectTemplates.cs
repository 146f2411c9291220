/*
 * Builds the Xamarin.Forms templates for a defect list. Each defect renders as a tinted rounded
 * frame holding its text above a stack of three coloured severity badges, each shown or hidden by
 * a binding to the item's DisplayDangerous, DisplayMajor or DisplayMinor property.
 * CreateSeverityBadge builds all three badges, and a second template renders an empty StackLayout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalveTor.Models;

namespace GalveTor
{
    public partial class MotDetailsPage : BaseContentPage
    {
        private DataTemplate CreateDefectItemTemplate()
        {
            // The factory lambda runs for each rendered item, so every item gets its own label and
            // badge views instead of sharing one set.
            return new DataTemplate(() =>
            {
                var textLabel = new Label
                {
                    Margin = new Thickness(10, 0, 5, 0),
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                // The binding resolves against the item's BindingContext, so the item needs a Text
                // property for the label to show anything.
                textLabel.SetBinding(Label.TextProperty, "Text");

                var badges = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                };
                // Adding order sets the vertical order Dangerous, Major, Minor; Dangerous and
                // Major are both red, so only their text tells them apart.
                badges.Children.Add(CreateSeverityBadge("Dangerous", "DisplayDangerous", Color.Red));
                badges.Children.Add(CreateSeverityBadge("Major", "DisplayMajor", Color.Red));
                badges.Children.Add(CreateSeverityBadge("Minor", "DisplayMinor", Color.FromHex("#FFC300")));

                var content = new StackLayout
                {
                    Spacing = 0
                };
                content.Children.Add(textLabel);
                content.Children.Add(badges);

                return new Frame
                {
                    Padding = new Thickness(2, 10, 2, 10),
                    BackgroundColor = Color.FromHex("#F5E4E5"),
                    Margin = new Thickness(0, 5, 0, 0),
                    HasShadow = false,
                    CornerRadius = 5f,
                    Content = content
                };
            });
        }

        private static Frame CreateSeverityBadge(string text, string visibilityPath, Color color)
        {
            var label = new Label
            {
                Text = text,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start
            };

            var badge = new Frame
            {
                Margin = new Thickness(10, 2, 0, 0),
                BackgroundColor = color,
                Padding = new Thickness(2, 2, 2, 2),
                CornerRadius = 5f,
                HasShadow = false,
                Content = label
            };
            // The path is resolved on the item, so when the named property is false that badge is
            // hidden and takes no space in the stack.
            badge.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);

            return badge;
        }

        private DataTemplate CreateEmptyItemTemplate()
        {
            // Items given this template render as a layout with no children, so nothing is drawn
            // for them.
            return new DataTemplate(() => new StackLayout());
        }
    }
}
