/*
 * Builds in code the list cell that shows one mileage record: a one-row grid of three equal-width
 * columns holding date, odometer and difference labels. The grid background and each label's text
 * colour and font weight are bound to the whole record through converters looked up by key. A
 * lookup checks the page's resources first, then the application's, and throws if neither holds
 * the key, so these converters must be registered before the template is built.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace GalveTor
{
    public partial class MileageDataPage : BaseContentPage
    {
        internal object LoadDataTemplate()
        {
            var grid = new Grid
            {
                Padding = new Thickness(5, 0, 5, 0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // The "." path hands the entire bound record to the converter rather than one
            // property.
            grid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding(".", converter: FindConverter("MileageBackgroundDifference")));

            // Fixed 45-unit height, so every cell has the same height.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            grid.Children.Add(CreateMileageLabel("TestDate", 0));
            grid.Children.Add(CreateMileageLabel("Odometer", 1));
            grid.Children.Add(CreateMileageLabel("Difference", 2));

            return new ViewCell { View = grid };
        }

        private Label CreateMileageLabel(string textPath, int column)
        {
            var label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, new Binding(textPath));
            label.SetBinding(Label.TextColorProperty,
                new Binding(".", converter: FindConverter("MileageColourDifference")));
            label.SetBinding(Label.FontAttributesProperty,
                new Binding(".", converter: FindConverter("MileageFontDifference")));
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, column);
            return label;
        }

        private IValueConverter FindConverter(string key)
        {
            // A key on the page takes precedence over the same key at application level.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (IValueConverter)value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return (IValueConverter)value;
            throw new KeyNotFoundException(key);
        }
    }
}
