/*
 * Builds, in code, the cell shown for one finance agreement in a vehicle check result.
 * LoadDataTemplate returns the cell as an object, so it can serve as a DataTemplate factory. It
 * stacks five caption-and-value rows, made by CreateDetailLabel, above a contact block. Every
 * value comes from a binding on the cell's BindingContext, so the cell only shows data once an
 * item with those property names is bound.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GalveTor
{
    /// <summary>
    /// Page to show the result of a vehicle check based on a sample of 10 checks
    /// </summary>
    public partial class ExampleVehicleCheckPage
    {
        /// <summary>
        /// Cell template listing the details of a finance agreement held against the vehicle
        /// </summary>
        private sealed class FinanceAgreementCellTemplate
        {
            internal object LoadDataTemplate()
            {
                // The cell is disabled, so tapping it does not select it.
                var cell = new ViewCell
                {
                    IsEnabled = false
                };

                // White children on a light gray background with a spacing of 1 leave thin gray
                // lines between the rows, which act as dividers.
                var detailsLayout = new StackLayout
                {
                    BackgroundColor = Color.LightGray,
                    Spacing = 1d,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };

                detailsLayout.Children.Add(CreateDetailLabel("Company: ", new Binding("FinanceCompany")));
                detailsLayout.Children.Add(CreateDetailLabel("Vehicle: ", new Binding("VehicleDescription")));
                detailsLayout.Children.Add(CreateDetailLabel("Agreement Type: ", new Binding("AgreementType")));
                // The format string gives a two-digit day, an abbreviated month name and a
                // four-digit year. The month name follows the current culture.
                detailsLayout.Children.Add(CreateDetailLabel("Agreement Date: ", new Binding("AgreementDate", stringFormat: "{0:dd MMM yyyy}")));
                detailsLayout.Children.Add(CreateDetailLabel("Agreement No.: ", new Binding("AgreementNumber")));

                var contactLayout = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(7d)
                };

                var contactCaption = new Label
                {
                    Text = "Finance Company Contact No.:",
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                contactLayout.Children.Add(contactCaption);

                // The cast fails if the application resources have no "VsButton" entry of type
                // Style. The button is disabled, so it only displays the bound contact number and
                // cannot be clicked.
                var contactFinanceButton = new Button
                {
                    Style = (Style)Application.Current.Resources["VsButton"],
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                    Margin = new Thickness(0d),
                    IsEnabled = false
                };
                contactFinanceButton.SetBinding(Button.TextProperty, new Binding("ContactNumber"));
                contactFinanceButton.BackgroundColor = Color.White;
                contactFinanceButton.BorderColor = (Color)Application.Current.Resources["StatusRed"];
                contactFinanceButton.BorderWidth = 1d;
                contactFinanceButton.StyleId = "ContactFinanceButton";
                contactLayout.Children.Add(contactFinanceButton);

                detailsLayout.Children.Add(contactLayout);

                // The button is registered under its name in a scope attached to the cell. This
                // lets code holding the cell find it by that name.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                ((INameScope)nameScope).RegisterName("ContactFinanceButton", contactFinanceButton);

                cell.View = detailsLayout;
                return cell;
            }

            /// <summary>
            /// Creates a white label with a caption followed by the bound value in bold
            /// </summary>
            private static Label CreateDetailLabel(string caption, BindingBase valueBinding)
            {
                // Both spans use the same small label size, so the caption and the value line up
                // as one line of text.
                double smallSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                var captionSpan = new Span
                {
                    Text = caption,
                    FontSize = smallSize
                };

                var valueSpan = new Span
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = smallSize
                };
                // Only the value span is bound, so the caption stays fixed while the bold part
                // follows the bound property.
                valueSpan.SetBinding(Span.TextProperty, valueBinding);

                var formattedText = new FormattedString();
                formattedText.Spans.Add(captionSpan);
                formattedText.Spans.Add(valueSpan);

                return new Label
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(7d),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FormattedText = formattedText
                };
            }
        }
    }
}
