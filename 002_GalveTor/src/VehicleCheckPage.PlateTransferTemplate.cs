/*
 * Builds the row template for a list of plate transfers: each row shows a registration plate bound
 * to Vrm, above the transfer-on and transfer-off dates bound to DateOfTransferOn and
 * DateOfTransferOff. Xamarin.Forms calls the factory lambda once for each realised row, so every
 * row gets its own controls, and its bindings resolve against that row's item.
 */
using System;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalveTor
{
    public partial class VehicleCheckPage : BaseContentPage
    {
        private DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // With IsEnabled false the cell does not react to taps, so these rows only display
                // data and cannot be selected.
                var viewTable = new ViewCell { IsEnabled = false };
                // The gray background shows through the 1-unit spacing between the white children,
                // drawing thin divider lines between the plate and the two date rows.
                var panel = new StackLayout
                {
                    BackgroundColor = Color.LightGray,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 1
                };


                var registrationPlate = new Controls.RegistrationPlate
                {
                    Padding = new Thickness(5, 5, 0, 5),
                    BackgroundColor = Color.White
                };
                // The plate is bound rather than assigned because one template serves every row;
                // each cell reads Vrm from its own BindingContext.
                registrationPlate.SetBinding(Controls.RegistrationPlate.RegistrationProperty, new Binding("Vrm"));
                panel.Children.Add(registrationPlate);


                var transferOnValue = new Span { FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"), FontSize = Device.GetNamedSize(NamedSize.Small, typeof (Label)) };
                // The date is formatted as a two-digit day, an abbreviated month and a four-digit
                // year. When the bound value is null, the span shows "Not Available" instead of a
                // blank.
                transferOnValue.SetBinding(Span.TextProperty, new Binding("DateOfTransferOn", stringFormat: "{0:dd MMM yyyy}") { TargetNullValue = "Not Available" });

                panel.Children.Add(new Label
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(7),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,

                    FormattedText = new FormattedString
                    {
                        Spans =
                            {
                                new Span { Text = "Date of Transfer On: ", FontSize = Device.GetNamedSize(NamedSize.Small, typeof (Label)) },
                                transferOnValue,
                            }
                    },
                });



                var transferOffValue = new Span { FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"), FontSize = Device.GetNamedSize(NamedSize.Small, typeof (Label)) };
                transferOffValue.SetBinding(Span.TextProperty, new Binding("DateOfTransferOff", stringFormat: "{0:dd MMM yyyy}") { TargetNullValue = "Not Available" });

                // The bottom margin of 1 leaves one more gray line under the last row, closing off
                // the panel below the transfer-off date.
                panel.Children.Add(new Label
                {
                    Margin = new Thickness(0, 0, 0, 1),
                    BackgroundColor = Color.White,
                    Padding = new Thickness(7),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,

                    FormattedText = new FormattedString
                    {
                        Spans =
                            {
                                new Span { Text = "Date of Transfer Off: ", FontSize = Device.GetNamedSize(NamedSize.Small, typeof (Label)) },
                                transferOffValue,
                            }
                    },
                });


                viewTable.View = panel;
                return viewTable;
            });
        }    
    }
}
