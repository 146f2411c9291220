/*
 * Builds the template for the failure summary entry: a stack with a failure-count line above a
 * white framed chart. Both bindings use the page itself as their source, not the item, so every
 * item built from this template shows the same page-level values.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class MotHistoryPage : BaseContentPage
    {
        private DataTemplate CreateFailureSummaryTemplate()
        {
            return new DataTemplate(() =>
            {
                // The stack height is fixed at 340 units, so the label and the chart share that
                // space.
                var layout = new StackLayout
                {
                    HeightRequest = 340d
                };

                var failuresLabel = new Label
                {
                    Margin = new Thickness(5d, 10d, 0d, 10d),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };

                var formattedText = new FormattedString();
                formattedText.Spans.Add(new Span { Text = "• No. of failures: " });

                var failuresSpan = new Span
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                };
                failuresSpan.SetBinding(Span.TextProperty, new Binding("TotalNumberOfFailures", source: this));
                formattedText.Spans.Add(failuresSpan);

                failuresLabel.FormattedText = formattedText;
                layout.Children.Add(failuresLabel);

                object frameStyle;
                // The VsFrame style is looked up in the page's resources first, falling back to
                // the application's dictionary when the page does not have it.
                if (!Resources.TryGetValue("VsFrame", out frameStyle))
                    frameStyle = Application.Current.Resources["VsFrame"];

                var chartFrame = new Frame
                {
                    Style = (Style)frameStyle,
                    Margin = new Thickness(2d, 0d, 2d, 0d),
                    Padding = new Thickness(5d),
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };

                var chartView = new ContentView();
                // The chart view is not created here. Whatever FailChart holds on the page becomes
                // the frame's content, and it is replaced when that property changes.
                chartView.SetBinding(ContentView.ContentProperty, new Binding("FailChart", source: this));
                chartFrame.Content = chartView;

                layout.Children.Add(chartFrame);

                return layout;
            });
        }
    }

}
