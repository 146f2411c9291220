/*
 * Builds a Xamarin.Forms list-cell template that shows a vehicle's registration plate above its
 * transfer-on and transfer-off dates. The template's factory builds a fresh plate and layout for
 * each cell and calls CreateTransferDateLabel twice, once per date. Each label joins a plain
 * caption with a bold, formatted date bound to the list item.
 */
using System;
using GalveTor.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExampleVehicleCheckPage : BaseContentPage {

        private DataTemplate CreateTransferDatesTemplate() {
            // The lambda runs once per cell, so each row gets its own controls, and bindings
            // resolve against that row's item.
            return new DataTemplate(() => {
                var plate = new RegistrationPlate {
                    Padding = new Thickness(5, 5, 0, 5),
                    BackgroundColor = Color.White
                };
                plate.SetBinding(RegistrationPlate.RegistrationProperty, "Vrm");

                // The gray background shows through the 1-unit spacing as thin lines between the
                // white children.
                var layout = new StackLayout {
                    BackgroundColor = Color.LightGray,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 1
                };
                layout.Children.Add(plate);
                layout.Children.Add(CreateTransferDateLabel("Date of Transfer On: ", "DateOfTransferOn"));
                layout.Children.Add(CreateTransferDateLabel("Date of Transfer Off: ", "DateOfTransferOff"));

                // Disabled so the row only displays data.
                return new ViewCell {
                    IsEnabled = false,
                    View = layout
                };
            });
        }

        private static Label CreateTransferDateLabel(string caption, string datePath) {
            // Both spans use one size so caption and date match.
            var fontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            var captionSpan = new Span {
                Text = caption,
                FontSize = fontSize
            };

            var dateSpan = new Span {
                FontAttributes = FontAttributes.Bold,
                FontSize = fontSize
            };
            // Formats a date as a two-digit day, abbreviated month name and four-digit year.
            dateSpan.SetBinding(Span.TextProperty, datePath, stringFormat: "{0:dd MMM yyyy}");

            var formatted = new FormattedString();
            formatted.Spans.Add(captionSpan);
            formatted.Spans.Add(dateSpan);

            // FillAndExpand stretches the white background across the row's full width.
            return new Label {
                BackgroundColor = Color.White,
                Padding = new Thickness(7),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FormattedText = formatted
            };
        }
    }

}
