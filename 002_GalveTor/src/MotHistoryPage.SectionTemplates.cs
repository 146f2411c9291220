/*
 * Builds the data templates for the MOT history page's sections. The advisories template binds to
 * the page's own TotalNumberOfAdvisories and AdvisoryChart properties, not to each item's data.
 * The other four templates return empty StackLayouts. GetStyle looks up a style in the page's
 * resources first, then in the application's.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfChart.XForms;

namespace GalveTor
{
    public partial class MotHistoryPage : BaseContentPage
    {
        private DataTemplate CreateAdvisoriesTemplate()
        {
            // The factory runs each time a view is made, so every section shown gets its own new
            // controls.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { HeightRequest = 340d };

                var advisoriesCount = new Span
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                };
                // With source set to this, the binding reads from the page, so every view from
                // this template shows the same count.
                advisoriesCount.SetBinding(Span.TextProperty, new Binding("TotalNumberOfAdvisories", source: this));

                // The plain prefix comes first and the bold span after it, so only the number is
                // emphasised.
                var formatted = new FormattedString();
                formatted.Spans.Add(new Span { Text = "• No. of advisories: " });
                formatted.Spans.Add(advisoriesCount);

                var label = new Label
                {
                    Margin = new Thickness(5d, 10d, 0d, 10d),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FormattedText = formatted
                };
                layout.Children.Add(label);

                var chartHost = new ContentView();
                // The chart view is taken from the page's AdvisoryChart property, so the template
                // does no chart setup of its own.
                chartHost.SetBinding(ContentView.ContentProperty, new Binding("AdvisoryChart", source: this));

                var frame = new Frame
                {
                    Style = GetStyle("VsFrame"),
                    Margin = new Thickness(2d, 0d, 2d, 0d),
                    Padding = new Thickness(5d),
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Content = chartHost
                };
                layout.Children.Add(frame);

                return layout;
            });
        }

        private DataTemplate CreateSecondTemplate()
        {
            // An empty placeholder with the same 340 height as the advisories section.
            return new DataTemplate(() => new StackLayout { HeightRequest = 340d });
        }

        private DataTemplate CreateThirdTemplate()
        {
            return new DataTemplate(() => new StackLayout { HeightRequest = 340d });
        }

        private DataTemplate CreateFourthTemplate()
        {
            return new DataTemplate(() => new StackLayout { HeightRequest = 340d });
        }

        private DataTemplate CreateFifthTemplate()
        {
            // With no HeightRequest set, this layout takes its size from its content.
            return new DataTemplate(() => new StackLayout());
        }

        private Style GetStyle(string key)
        {
            // Page resources are checked first so that a page-level style overrides an
            // application-wide one with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (Style)value;
            }

            // The cast throws if the stored value is not a Style.
            return (Style)Application.Current.Resources[key];
        }
    }
}
