/*
 * Builds the row template for the vehicle check results list: each row is a fixed-height stack of
 * four read-only labels separated by thin grey lines. Each label holds a plain caption span
 * followed by a bold value span, and only the value span is bound to the list item. The list sets
 * each item as the cell's binding context, and that context flows down to the spans. Most values
 * are read as named properties; cause of damage is produced by passing the whole item through an
 * application-level converter.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleCheckPage : BaseContentPage
    {
        /// <summary>
        /// Sets up the page and assigns the list's item template; nothing else is done here.
        /// </summary>
        public VehicleCheckPage()
        {
            // Must run before the template is assigned, because listVehiclesCheck is created by
            // the XAML loader and is null until then.
            InitializeComponent();

            // The factory runs once per cell the list creates, so every row gets its own grid,
            // labels and spans rather than sharing instances.
            listVehiclesCheck.ItemTemplate = new DataTemplate(() =>
            {
                // A disabled cell cannot be tapped or selected, so the rows act as a display only.
                var viewCell = new ViewCell { IsEnabled = false };

                #region cell
                // Seven fixed rows give 4 x 30 + 3 x 1 = 123 units per cell: label rows sit at
                // indices 0, 2, 4 and 6, and divider rows at 1, 3 and 5.
                Grid cell = new Grid
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Start,
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        //0
                        new RowDefinition {Height=new GridLength(30, GridUnitType.Absolute) },
                        //divider
                        new RowDefinition {Height=new GridLength(1, GridUnitType.Absolute) },
                        //1
                        new RowDefinition {Height=new GridLength(30, GridUnitType.Absolute) },
                        //divider
                        new RowDefinition {Height=new GridLength(1, GridUnitType.Absolute) },
                        //2
                        new RowDefinition {Height=new GridLength(30, GridUnitType.Absolute) },
                        //divider
                        new RowDefinition {Height=new GridLength(1, GridUnitType.Absolute) },
                        //3
                        new RowDefinition {Height=new GridLength(30, GridUnitType.Absolute) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
                    }
                };


                //catagory
                var labelCat = new Label
                {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };

                // Row 0 is the first of the 30-unit label rows.
                Grid.SetRow(labelCat, 0);
                Grid.SetColumn(labelCat, 0);
                // Span 0 is a fixed caption and span 1 starts with no text; the bold value is
                // bound into span 1 further down, so the span order must not change.
                FormattedString categoryFormattedString = new FormattedString();

                categoryFormattedString.Spans.Add(new Span { Text = "Category: ", FontSize = Device.GetNamedSize(NamedSize.Small, labelCat) });
                categoryFormattedString.Spans.Add(new Span { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Small, labelCat) });

                labelCat.FormattedText = categoryFormattedString;
                // The -5 left margin cancels the grid's 5-unit left margin, so the divider runs to
                // the cell's left edge while the text stays indented. Its row is only 1 unit tall,
                // so that height decides the line's thickness.
                BoxView quote9Interval = new BoxView
                {
                    Margin = new Thickness(-5, 0, 0, 0),
                    HeightRequest = 2,
                    BackgroundColor = Color.LightGray,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                };
                // Row 1 is the divider between category and date recorded.
                Grid.SetRow(quote9Interval, 1);
                Grid.SetColumn(quote9Interval, 0);

                //Date Recorded
                var labelDateRecorded = new Label
                {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };

                // Row 2 holds the date recorded label.
                Grid.SetRow(labelDateRecorded, 2);
                Grid.SetColumn(labelDateRecorded, 0);
                FormattedString dateRecordedFormattedString = new FormattedString();
                dateRecordedFormattedString.Spans.Add(new Span { Text = "Date Recorded: ", FontSize = Device.GetNamedSize(NamedSize.Small, labelDateRecorded) });
                dateRecordedFormattedString.Spans.Add(new Span { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Small, labelDateRecorded) });

                labelDateRecorded.FormattedText = dateRecordedFormattedString;

                // Placed in row 3, between the date recorded and registration labels.
                BoxView quote13Interval = new BoxView
                {
                    Margin = new Thickness(-5, 0, 0, 0),
                    HeightRequest = 2,
                    BackgroundColor = Color.LightGray,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                };
                Grid.SetRow(quote13Interval, 3);
                Grid.SetColumn(quote13Interval, 0);

                //VRM
                var vrm = new Label
                {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };

                // Row 4 holds the registration label.
                Grid.SetRow(vrm, 4);
                Grid.SetColumn(vrm, 0);
                FormattedString vrmFormattedString = new FormattedString();
                vrmFormattedString.Spans.Add(new Span { Text = "Registration: ", FontSize = Device.GetNamedSize(NamedSize.Small, vrm) });
                vrmFormattedString.Spans.Add(new Span { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Small, vrm) });

                vrm.FormattedText = vrmFormattedString;
                BoxView quote28Interval = new BoxView
                {
                    Margin = new Thickness(-5, 0, 0, 0),
                    HeightRequest = 2,
                    BackgroundColor = Color.LightGray,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                };
                // Row 5 separates registration from cause of damage.
                Grid.SetRow(quote28Interval, 5);
                Grid.SetColumn(quote28Interval, 0);

                //Cause Of Damage
                var CausOfDamageLabel = new Label
                {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };

                // Row 6 is the last label row, so no divider follows it.
                Grid.SetRow(CausOfDamageLabel, 6);
                Grid.SetColumn(CausOfDamageLabel, 0);
                FormattedString causeOfDamageFormattedString = new FormattedString();
                causeOfDamageFormattedString.Spans.Add(new Span { Text = "Cause of damage: ", FontSize = Device.GetNamedSize(NamedSize.Small, CausOfDamageLabel) });
                causeOfDamageFormattedString.Spans.Add(new Span { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Small, CausOfDamageLabel) });

                CausOfDamageLabel.FormattedText = causeOfDamageFormattedString;
                #endregion
                //bind results
                categoryFormattedString.Spans[1].SetBinding(Span.TextProperty, new Binding("WrittenOffCategory"));
                // The format shows a two-digit day, the abbreviated month name and a four-digit
                // year. The month name depends on the current culture.
                dateRecordedFormattedString.Spans[1].SetBinding(Span.TextProperty, new Binding("LossDate", stringFormat: "{0:dd MMM yyyy}"));
                vrmFormattedString.Spans[1].SetBinding(Span.TextProperty, new Binding("Vrm"));
                // The path "." passes the whole list item to the converter rather than one
                // property. If the resource is not an IValueConverter, the as cast yields null and
                // the binding has no converter.
                causeOfDamageFormattedString.Spans[1].SetBinding(Span.TextProperty, new Binding(".", converter: Application.Current.Resources["CauseOfDamage"] as IValueConverter));


                // Children are added in row order, but the row each child appears in comes from
                // the Grid.SetRow calls above, not from this order.
                cell.Children.Add(labelCat);
                cell.Children.Add(quote9Interval);
                cell.Children.Add(labelDateRecorded);
                cell.Children.Add(quote13Interval);
                cell.Children.Add(vrm);
                cell.Children.Add(quote28Interval);
                cell.Children.Add(CausOfDamageLabel);


                // The grid becomes the cell's content; the returned cell is what the list shows
                // for one item.
                viewCell.View = cell;
                return viewCell;
            });
        }
    }
}
