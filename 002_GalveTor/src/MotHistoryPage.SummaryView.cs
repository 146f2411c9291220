/*
 * Builds the first insights card: two summary lines for MOT count and pass rate, then a gradient
 * frame listing pass, pass-and-advise and fail counts behind coloured square icons, with the pie
 * chart beneath. Each value binds with the page itself as source, not the BindingContext, so the
 * numbers and chart come from page properties. LoadViewOneTemplate calls this each time the
 * template creates content, and every call builds fresh views.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using GalveTor;

namespace GalveTor
{
    public partial class MotHistoryPage : BaseContentPage
    {
        /// <summary>
        /// Glyph drawn in IconFontFamily as the coloured marker before each status count.
        /// </summary>
        private const string StatusIcon = "\uF0C8";
        private const string IconFontFamily = "FontAwesomeProSolid";

        private View LoadMotSummaryView()
        {
            var summary = new StackLayout();
            summary.Children.Add(CreateSummaryLabel("• No. of MOTs: ", "TotalNumberOfMOTs"));
            summary.Children.Add(CreateSummaryLabel("• MOT pass rate: ", "MOTPassRate"));

            var cardContent = new StackLayout();
            // Pass and fail colours come through FindResource, page first, while the advise colour
            // is fixed to DarkOrange.
            cardContent.Children.Add(CreateStatusLabel(new Thickness(20, 10, 0, 0), (Color)FindResource("StatusGreen"), "  Pass: ", "TotalNumberOfPassedMOTs"));
            cardContent.Children.Add(CreateStatusLabel(new Thickness(20, 5, 0, 0), Color.DarkOrange, "  Pass & Advise: ", "TotalNumberOfAdvisedMOTs"));
            cardContent.Children.Add(CreateStatusLabel(new Thickness(20, 5, 0, 0), (Color)FindResource("StatusRed"), "  Fail: ", "TotalNumberOfFailedMOTs"));

            // A negative top margin pulls the chart up into the space above it: 20 units on iOS,
            // 35 on Android, none elsewhere.
            var chartView = new ContentView
            {
                HeightRequest = 200,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                Margin = Device.RuntimePlatform == Device.iOS
                    ? new Thickness(0, -20, 0, 0)
                    : Device.RuntimePlatform == Device.Android
                        ? new Thickness(0, -35, 0, 0)
                        : new Thickness(0)
            };
            // The page's MotPieChart value becomes this view's Content, so it must be a View; a
            // new chart reaches the card only if the page raises a property change for it.
            chartView.SetBinding(ContentView.ContentProperty, new Binding("MotPieChart", source: this));
            cardContent.Children.Add(chartView);

            var card = new Frame
            {
                Style = (Style)FindResource("VsFrame"),
                BorderColor = Color.White,
                Margin = new Thickness(2, 5, 2, 0),
                Padding = new Thickness(0),
                BackgroundColor = Color.FromRgb(40, 101, 119),
                VerticalOptions = LayoutOptions.Start,
                Background = new LinearGradientBrush
                {
                    EndPoint = new Point(1, 0),
                    GradientStops =
                    {
                        new GradientStop(Color.FromRgb(10, 54, 68), 0f),
                        new GradientStop(Color.FromRgb(40, 101, 119), 1f)
                    }
                },
                Content = cardContent
            };
            summary.Children.Add(card);

            return summary;
        }

        /// <summary>
        /// Builds one line from a plain caption followed by a bold bound value, e.g. "• MOT pass
        /// rate: " then the page's MOTPassRate.
        /// </summary>
        private Label CreateSummaryLabel(string caption, string path)
        {
            double mediumSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            var text = new FormattedString();
            text.Spans.Add(new Span { Text = caption });
            var valueSpan = new Span { FontSize = mediumSize, FontAttributes = FontAttributes.Bold };
            valueSpan.SetBinding(Span.TextProperty, new Binding(path, source: this));
            text.Spans.Add(valueSpan);

            return new Label
            {
                Margin = new Thickness(0, 10, 0, 0),
                FontSize = mediumSize,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                FormattedText = text
            };
        }

        /// <summary>
        /// Same pattern as CreateSummaryLabel but with a leading icon span coloured per status and
        /// a caller-chosen margin; only the value span is bound.
        /// </summary>
        private Label CreateStatusLabel(Thickness margin, Color iconColor, string caption, string path)
        {
            double mediumSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            var text = new FormattedString();
            text.Spans.Add(new Span { Text = StatusIcon, FontFamily = IconFontFamily, FontSize = mediumSize, TextColor = iconColor });
            text.Spans.Add(new Span { Text = caption, FontSize = mediumSize });
            var valueSpan = new Span { FontSize = mediumSize, FontAttributes = FontAttributes.Bold };
            // The "{0}" format turns a non-string value such as a count into text for Span.Text.
            valueSpan.SetBinding(Span.TextProperty, new Binding(path, stringFormat: "{0}", source: this));
            text.Spans.Add(valueSpan);

            return new Label
            {
                Margin = margin,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = text
            };
        }

        /// <summary>
        /// Checks the page's own resources first and otherwise reads the application's; there is no
        /// null fallback, so a key absent from both ends at the application dictionary's indexer.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
