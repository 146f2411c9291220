/*
 * Builds in code the tappable insurance-quote card for the vehicle details page and returns it as
 * a single Frame. A gradient frame wraps a vertical stack of four rows: a header with icon, title
 * and chevron; a grid with "Provided by" text and an affiliate logo; a white box with the quote
 * figures; and a white "Tap to View Quote" box. Every binding uses as its source the element that
 * root finds under the name "VehicleDetailsPageXaml", reading HasInsuranceQuote, QuotePending and
 * values under Vdm.PVD.InsuranceData. A tap anywhere on the card goes to
 * root.OnTappedInsuranceQuote.
 */
using System.Net.Http.Headers;
using System.Runtime.InteropServices.ComTypes;
using PluginPermissionsTest.Resources.Local;
using GalveTor.Listings;
using GalveTor.Logbook;
using GalveTor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class VehicleDetailsPage : BaseContentPage
    {
        private sealed partial class pi
        {
            /// <summary>
            /// Each call creates a new control tree and wires its bindings and tap handler, so
            /// every result is a separate card.
            /// </summary>
            internal object LoadDataTemplate()
            {
                #region XAML

                #region insurance

                // BackgroundColor matches the gradient's end stop. With the default StartPoint of
                // (0,0) and EndPoint set to (1,0), the gradient runs left to right, from the
                // darker blue to the lighter one.
                var quote = new Frame()
                {
                    Style = (Style)Application.Current.Resources["VsFrame"],
                    BackgroundColor = Color.FromRgb(43, 120, 228),
                    Background = new LinearGradientBrush
                    {
                        GradientStops = {
                            new GradientStop { Color = Color.FromRgb(32, 90, 171), Offset = 0.0f },
                            new GradientStop { Color = Color.FromRgb(43, 120, 228), Offset = 1.0f }
                        },
                        EndPoint = new Point(1, 0)
                    }
                };

                // The recognizer sits on the outermost frame, so taps on the header, logo or
                // either white box all reach the same handler.
                var quoteTap = new TapGestureRecognizer();
                quoteTap.Tapped += root.OnTappedInsuranceQuote;
                quote.GestureRecognizers.Add(quoteTap);

                // This name lookup runs once, and its result is the Source of every binding below.
                // Those bindings therefore resolve against that named element rather than against
                // each control's BindingContext.
                var pageReference = root.FindByName("VehicleDetailsPageXaml");

                // Zero spacing stacks the header, logo row and quote boxes without gaps, and the
                // padding insets them 5 units from each side of the frame.
                var quoteStack = new StackLayout
                {
                    Padding = new Thickness(5, 0, 5, 0),
                    Spacing = 0d
                };

                var hLayout2 = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                };
                // The icon-font glyph is pushed down 8 units so it lines up with the title text. A
                // size of "27" converts to a literal 27, while "Medium", "Large" and "Small"
                // elsewhere are resolved by the converter as named sizes.
                var shield = new Label
                {
                    Margin = new Thickness(0, 8, 0, 0),
                    Text = "\uF1EC",
                    FontFamily = "FontAwesomeProRegular",
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("27"),
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                };
                hLayout2.Children.Add(shield);

                // The leading space in the text keeps the title from touching the icon. NoWrap
                // keeps it on one line.
                var insLabel = new Label
                {
                    Text = " Car Insurance Quick Quote",
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium"),
                    VerticalTextAlignment = TextAlignment.Center,
                };
                hLayout2.Children.Add(insLabel);

                // EndAndExpand gives the chevron the leftover width of the horizontal row, which
                // pins it to the right edge.
                var rightChevron = new Label
                {
                    Text = "\uF330",
                    FontFamily = "FontAwesomeProSolid",
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large"),
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                hLayout2.Children.Add(rightChevron);
                quoteStack.Children.Add(hLayout2);

                // The 35-unit left margin indents this row under the title and lines it up with
                // both quote boxes, which use the same margin.
                var grid = new Grid
                {
                    ColumnSpacing = 0d,
                    Margin = new Thickness(35, 0, 0, 0)
                };
                // The single row is 20 units tall. Column 0 sizes to the "Provided by" text,
                // column 1 is a fixed 90 units for the logo, and column 2 takes any remaining
                // width.
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("20") });
                grid.ColumnDefinitions.Add(
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                grid.ColumnDefinitions.Add(
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("90") });
                grid.ColumnDefinitions.Add(
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });

                var label21 = new Label
                {
                    Text = "Provided by ",
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Italic,
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                };
                // The cell is assigned before Add, which puts the label at row 0, column 0.
                Grid.SetRow(label21, 0);
                Grid.SetColumn(label21, 0);
                grid.Children.Add(label21);

                var imageStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                Grid.SetRow(imageStack, 0);
                Grid.SetColumn(imageStack, 1);

                // The embedded-resource path is turned into an ImageSource by calling the
                // project's markup extension directly, with no service provider. A height of 15
                // fits inside the 20-unit row, and the -1 top margin raises the logo by one unit
                // to line it up with the text.
                var image = new Image
                {
                    Margin = new Thickness(0, -1, 0, 0),
                    Source = (ImageSource)((IMarkupExtension)new Converters.ImageResourceExtension { Source = "GalveTor.Resources.Images.Affiliates.confused_white.png" }).ProvideValue(null),
                    IsOpaque = true,
                    HeightRequest = 15d,
                };

                imageStack.Children.Add(image);
                grid.Children.Add(imageStack);

                quoteStack.Children.Add(grid);

                var quoteResults = new Frame
                {
                    Margin = new Thickness(35, 2, 0, 2),
                    BackgroundColor = Color.White,
                    Padding = new Thickness(5, 5, 5, 5),
                    CornerRadius = 5f,
                    HasShadow = false
                };
                // This box appears only while HasInsuranceQuote is true.
                quoteResults.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty,
                    new Binding { Source = pageReference, Path = "HasInsuranceQuote" });
                quoteResults.HorizontalOptions = LayoutOptions.Start;

                var quoteStackInner = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                };

                // The low figure shows whenever its box is visible. The "to" label and the high
                // figure show only when ConfusedIsGuestQuote is true, so a low of 300 and a high
                // of 450 read "300 to 450" in that case, and "300" otherwise.
                var confusedQuoteLow = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = Color.FromRgb(20, 54, 70),
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large"),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                confusedQuoteLow.SetBinding(Label.TextProperty, new Binding { Source = pageReference, Path = "Vdm.PVD.InsuranceData.ConfusedQuoteLow" });

                quoteStackInner.Children.Add(confusedQuoteLow);

                var resultsTo = new Label
                {
                    Text = "to",
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = Color.FromRgb(20, 54, 70),
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                // The "to" label and the high figure bind to the same flag, so they appear and
                // disappear together.
                resultsTo.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Binding { Source = pageReference, Path = "Vdm.PVD.InsuranceData.ConfusedIsGuestQuote" });

                quoteStackInner.Children.Add(resultsTo);

                var confusedQuoteHigh = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = Color.FromRgb(20, 54, 70),
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large"),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                confusedQuoteHigh.SetBinding(Label.TextProperty, new Binding { Source = pageReference, Path = "Vdm.PVD.InsuranceData.ConfusedQuoteHigh" });

                confusedQuoteHigh.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Binding { Source = pageReference, Path = "Vdm.PVD.InsuranceData.ConfusedIsGuestQuote" });
                quoteStackInner.Children.Add(confusedQuoteHigh);

                quoteResults.Content = quoteStackInner;
                quoteStack.Children.Add(quoteResults);

                var quoteHttp = new Frame
                {
                    Margin = new Thickness(35, 2, 0, 2),
                    BackgroundColor = Color.White,
                    Padding = new Thickness(5, 5, 5, 5),
                    CornerRadius = 5f,
                    HasShadow = false
                };
                // This box's visibility comes from QuotePending. It has its own binding, separate
                // from the results box above.
                quoteHttp.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Binding { Source = pageReference, Path = "QuotePending" });
                quoteHttp.HorizontalOptions = LayoutOptions.Start;

                var quoteHttpLabel = new Label
                {
                    Text = "Tap to View Quote",
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = Color.FromRgb(20, 54, 70),
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large"),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                // The label's text is fixed and has no binding.
                quoteHttp.Content = quoteHttpLabel;
                quoteStack.Children.Add(quoteHttp);

                // The stack becomes the card's only content. Rows keep the order in which they
                // were added: header, logo grid, results box, then pending box.
                quote.Content = quoteStack;

                #endregion
                // The gradient frame is the root of the tree. Its children and bindings are built,
                // but nothing here places it on the page.
                return quote;

                #endregion
            }
        }
    }
}
