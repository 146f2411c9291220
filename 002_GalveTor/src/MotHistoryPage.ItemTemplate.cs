/*
 * Builds one MOT history row as a ViewCell: a styled frame around a four-column grid holding an
 * icon, a status label, the test and expiry dates, and a trailing glyph. The frame colour and the
 * status text come from the application's MotColour and MotStatus converters applied to the whole
 * item. The date spans bind to the item's TestDate and ExpiryDate. Each call creates a new view
 * tree, so no two cells share view instances.
 */
using Xamarin.Forms;

namespace GalveTor
{
    public partial class MotHistoryPage : BaseContentPage
    {
        /// <summary>
        /// Holds no state; every view is created inside LoadDataTemplate.
        /// </summary>
        private sealed class MotHistoryItemTemplate
        {
            /// <summary>
            /// Returns the ViewCell typed as object. VsFrame, MotColour and MotStatus must exist in
            /// Application.Current.Resources, because the indexer lookups below have no fallback.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var frame = new Frame
                {
                    Margin = new Thickness(10, 0, 10, 1),
                    Style = (Style)Application.Current.Resources["VsFrame"],
                    Padding = new Thickness(5, 0, 10, 0)
                };
                // The "." path passes the whole item to MotColour, so the converter, not a single
                // property, decides the row colour.
                frame.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding(".", converter: (IValueConverter)Application.Current.Resources["MotColour"]));

                // The grid has one star-height row and columns of 25, 58, star and 25 units. The
                // third column gets whatever the fixed 108 units leave, for example 237 when the
                // grid is 345 wide.
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        //Row 1
                        new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Star),
                        }
                    },
                    ColumnDefinitions =
                    {
                        //Mot Icon Column
                        new ColumnDefinition
                        {
                            Width = new GridLength(25, GridUnitType.Absolute)
                        },

                        //Mot Status Label Column
                        new ColumnDefinition
                        {
                            Width = new GridLength(58, GridUnitType.Absolute)
                        },

                        //Test Dates Column
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        },

                        //Arrow Column
                        new ColumnDefinition
                        {
                            Width = new GridLength(25, GridUnitType.Absolute)
                        }
                    }
                };

                #region Column 1

                // The icon is loaded from an embedded resource through the app's image extension,
                // which is called directly with a null service provider.
                var motImage = new Image()
                {
                    Source = new GalveTor.Converters.ImageResourceExtension
                    {
                        Source = "GalveTor.Resources.Images.General.mot_white.png"
                    }.ProvideValue(null) as ImageSource,
                    IsOpaque = true,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                grid.Children.Add(motImage, 0, 0);

                #endregion

                #region Column 2

                // The named size "Large" is converted to its numeric value; the converter returns
                // object, hence the cast.
                var statusLabel = new Label
                {
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString(
                                    "Large")
                };
                // Like the frame colour, the status text is computed from the whole item, here by
                // MotStatus.
                statusLabel.SetBinding(Label.TextProperty,
                    new Binding(".", converter: (IValueConverter)Application.Current.Resources["MotStatus"]));

                grid.Children.Add(statusLabel, 1, 0);


                #endregion

                #region Column 3

//Label with field name
                var dateLabel = new Label
                {
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.WordWrap
                };


                dateLabel.FormattedText = new FormattedString();

                var testDateLabel = new Span()
                {
                    Text = "Test Date:   ",
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small")
                };
                dateLabel.FormattedText.Spans.Add(testDateLabel);

                var date = new Span()
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small")
                };
                // Dates show as a two-digit day, an abbreviated month and a four-digit year. A
                // null TestDate shows "Not Available" instead.
                date.SetBinding(Span.TextProperty, new Binding()
                {
                    StringFormat = "{0:dd MMM yyyy}",
                    TargetNullValue = "Not Available",
                    Path = $"TestDate"
                });
                dateLabel.FormattedText.Spans.Add(date);


                var expiryTestLabel = new Label
                {
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The expiry line's visibility follows the item's TestResult, so it is hidden when
                // that value is false; the test date line has no such condition.
                expiryTestLabel.SetBinding(IsVisibleProperty, "TestResult");


                expiryTestLabel.FormattedText = new FormattedString();

                var expiryLabel = new Span()
                {
                    Text = "Test Expiry: ",
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small")
                };
                expiryTestLabel.FormattedText.Spans.Add(expiryLabel);

                var expiryDate = new Span()
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small")
                };
                expiryDate.SetBinding(Span.TextProperty, new Binding()
                {
                    StringFormat = "{0:dd MMM yyyy}",
                    TargetNullValue = "Not Available",
                    Path = $"ExpiryDate"
                });
                expiryTestLabel.FormattedText.Spans.Add(expiryDate);

                // Both date lines are stacked in the third column with 1 unit between them and are
                // centred vertically beside the status.
                var labelRightStack = new StackLayout
                {
                    Spacing = 1,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Children =
                    {
                        dateLabel,
                        expiryTestLabel
                    }
                };
                grid.Children.Add(labelRightStack, 2, 0);

                #endregion

                #region Column 4

                // The glyph is drawn from the FontAwesomeProSolid font family and right-aligned in
                // the last 25-unit column.
                var arrow = new Label
                {
                    Text = "\uF330",
                    FontFamily = "FontAwesomeProSolid",
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large"),
                    TextColor = Color.White, HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center
                };
                grid.Children.Add(arrow, 3, 0);

                #endregion

                frame.Content = grid;
                // Wrapping the frame in a ViewCell lets the result serve as a list cell.
                return new ViewCell
                {
                    View = frame
                };
            }
        }
    }
}
