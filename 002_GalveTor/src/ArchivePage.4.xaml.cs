/*
 * Builds the row template for the archive list. Each row is a ViewCell whose horizontal layout
 * puts the vehicle's plate, photo and nickname on the left and a small block of gray squares on
 * the right. Most bindings resolve against the row's item through paths such as VehicleDetails,
 * PVD and VehicleCheckLegend, with converters taken from the page's Resources by key. The one
 * exception is the photo-and-nickname strip, whose visibility follows the ExpandedView property of
 * the element named ArchivePageXaml. Resources and that element are read while each cell is built,
 * so they must exist before the list creates its first row.
 */
using System;
using System.IO;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class ArchivePage : BaseContentPage
    {
        /// <summary>
        /// Returns the DataTemplate typed as object. The lambda inside runs for each cell the
        /// template creates, so every view, binding and converter lookup below is new for each row.
        /// </summary>
        private object LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                ViewCell cell = new ViewCell();

                // Root of the row. The white background and 5-unit padding on all sides frame both
                // the vehicle column and the status column added at the end.
                StackLayout outerLayout = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(5, 5, 5, 5),
                    Spacing = 0,
                    BackgroundColor = Color.White
                };

                // FillAndExpand lets this column take whatever width the right-hand status block,
                // with its 20-unit right margin, leaves over.
                StackLayout vehicleLayout = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 2
                };

                Controls.RegistrationPlate regPlate = new Controls.RegistrationPlate
                {
                    DisplayDetails = true
                };
                regPlate.SetBinding(Controls.RegistrationPlate.RegistrationProperty, new Binding("VehicleDetails.Registration"));
                // Path "." hands the whole row item to the NumberPlateColour converter, so the
                // plate colour can depend on more than one property of the item.
                regPlate.SetBinding(Controls.RegistrationPlate.PlateColourProperty, new Binding(converter: (IValueConverter)Resources["NumberPlateColour"], path: "."));
                regPlate.SetBinding(Controls.RegistrationPlate.IsCheckedProperty, new Binding("VehicleCheckLegend"));
                // Make and Model go through text converters before display, while Year and
                // Registration bind straight through.
                regPlate.SetBinding(Controls.RegistrationPlate.MakeProperty, new Binding(converter: (IValueConverter)Resources["MakeText"], path: "VehicleDetails.Make"));
                regPlate.SetBinding(Controls.RegistrationPlate.ModelProperty, new Binding(converter: (IValueConverter)Resources["ModelText"], path: "VehicleDetails.Model"));
                regPlate.SetBinding(Controls.RegistrationPlate.YearProperty, new Binding("VehicleDetails.Year"));
                vehicleLayout.Children.Add(regPlate);

                StackLayout horizontalLayout = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal
                };
                // An explicit Source makes this binding ignore the row's BindingContext. Setting
                // ExpandedView on the page element therefore shows or hides the photo-and-nickname
                // strip in every row at once.
                horizontalLayout.SetBinding(StackLayout.IsVisibleProperty, new Binding { Source = FindByName("ArchivePageXaml"), Path = "ExpandedView" });

                // The fixed 140 by 85 size matches the CachedImage below, so the loaded photo
                // fills the rounded frame exactly.
                Frame imageFrame = new Frame
                {
                    HeightRequest = 85,
                    MinimumWidthRequest = 140,
                    WidthRequest = 140,
                    BackgroundColor = Color.FromRgb(248, 249, 249),
                    HasShadow = false,
                    Padding = new Thickness(0, 0, 0, 0),
                    CornerRadius = 10
                };

                StackLayout imageLayout = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal
                };

                Frame imagePlaceholder = new Frame
                {
                    HasShadow = false,
                    Padding = new Thickness(0, 0, 0, 0),
                    CornerRadius = 5,
                    IsClippedToBounds = true,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The placeholder and the real image frame at 96 both bind to PVD.FirstPhoto
                // through different converters. Which of the two is shown is decided entirely by
                // DisplayImagePlaceholder and DisplayImage.
                imagePlaceholder.SetBinding(Frame.IsVisibleProperty, new Binding(converter: (IValueConverter)Resources["DisplayImagePlaceholder"], path: "PVD.FirstPhoto"));

                // The first span draws a glyph from the FontAwesomeSolid font. The second span
                // begins with a newline, so the gray "Add photo" caption sits centred under the
                // icon.
                Label addPhotoText = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FormattedText = new FormattedString() { Spans = { new Span { Text = "\uf030", FontFamily = "FontAwesomeSolid", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Span)), TextColor = Color.Gray }, new Span { Text = "\nAdd photo", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Span)), TextColor = Color.Gray } } }
                };

                imagePlaceholder.Content = addPhotoText;
                imageLayout.Children.Add(imagePlaceholder);

                Frame vehicleImageFrame = new Frame
                {
                    HasShadow = false,
                    Padding = new Thickness(0, 0, 0, 0),
                    CornerRadius = 5,
                    IsClippedToBounds = true,
                    BackgroundColor = Color.Transparent
                };
                vehicleImageFrame.SetBinding(Frame.IsVisibleProperty, new Binding(converter: (IValueConverter)Resources["DisplayImage"], path: "PVD.FirstPhoto"));
                // DownsampleToViewSize with the 140 by 85 request decodes the photo at view size
                // rather than at full resolution. AspectFill crops the photo to cover the whole
                // frame.
                CachedImage vehicleImage = new CachedImage {
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFill,
                    ErrorPlaceholder = (ImageSource)((IMarkupExtension)new Converters.ImageResourceExtension { Source = $"GalveTor.Resources.Images.General.image_error.png" }).ProvideValue(null),
                    HeightRequest = 85,
                    WidthRequest = 140
                    };
                // FirstPhotoConverterPath turns the stored first-photo value into the image source
                // that FFImageLoading loads.
                vehicleImage.SetBinding(CachedImage.SourceProperty, new Binding(converter: (IValueConverter)Resources["FirstPhotoConverterPath"], path: "PVD.FirstPhoto"));

                // Cache keys for this image come from the custom factory instead of
                // FFImageLoading's default key.
                vehicleImage.CacheKeyFactory = new CustomFFImageLoadingKeyFactory();

                vehicleImageFrame.Content = vehicleImage;
                imageLayout.Children.Add(vehicleImageFrame);

                imageFrame.Content = imageLayout;
                horizontalLayout.Children.Add(imageFrame);

                Label nicknameLabel = new Label()
                {
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Text and visibility both come from PVD.Nickname. The DisplayNickname converter
                // decides whether the label takes up space in the strip.
                nicknameLabel.SetBinding(Label.TextProperty, new Binding { Path = "PVD.Nickname" });
                nicknameLabel.SetBinding(Label.IsVisibleProperty, new Binding(converter: (IValueConverter)Resources["DisplayNickname"], path: "PVD.Nickname"));

                horizontalLayout.Children.Add(nicknameLabel);

                vehicleLayout.Children.Add(horizontalLayout);

                outerLayout.Children.Add(vehicleLayout);

                // Right-hand status block: two columns of four squares side by side, 3 units
                // apart. Each square is 3 by 3 with 2 units of spacing, so a column is 4×3 + 3×2 =
                // 18 units tall. The whole block is 3 + 3 + 3 = 9 units wide, vertically centred
                // and pushed to the end of the row.
                StackLayout statusLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 3,
                    Margin = new Thickness{ Right = 20 }
                };

                // Left column of squares. Its four BoxViews get a fixed gray colour here, and no
                // binding in this template changes it.
                StackLayout squareLayoutTop = new StackLayout
                {
                    Spacing = 2
                };

                BoxView resultIndicator1 = new BoxView
                {
                    HeightRequest = 3,
                    WidthRequest = 3,
                    BackgroundColor = Color.Gray
                };

                squareLayoutTop.Children.Add(resultIndicator1);

                BoxView resultIndicator2 = new BoxView
                {
                    HeightRequest = 3,
                    WidthRequest = 3,
                    BackgroundColor = Color.Gray
                };

                squareLayoutTop.Children.Add(resultIndicator2);

                BoxView resultIndicator3 = new BoxView
                {
                    HeightRequest = 3,
                    WidthRequest = 3,
                    BackgroundColor = Color.Gray
                };

                squareLayoutTop.Children.Add(resultIndicator3);

                BoxView resultIndicator4 = new BoxView
                {
                    HeightRequest = 3,
                    WidthRequest = 3,
                    BackgroundColor = Color.Gray
                };

                squareLayoutTop.Children.Add(resultIndicator4);

                statusLayout.Children.Add(squareLayoutTop);

                // Right column of squares, built the same way as the left column with four fixed
                // gray 3 by 3 BoxViews.
                StackLayout squareLayoutBottom = new StackLayout
                {
                    Spacing = 2
                };

                BoxView notCheckedIndicator1 = new BoxView
                {
                    HeightRequest = 3,
                    WidthRequest = 3,
                    BackgroundColor = Color.Gray
                };

                squareLayoutBottom.Children.Add(notCheckedIndicator1);

                BoxView notCheckedIndicator2 = new BoxView
                {
                    HeightRequest = 3,
                    WidthRequest = 3,
                    BackgroundColor = Color.Gray
                };

                squareLayoutBottom.Children.Add(notCheckedIndicator2);

                BoxView notCheckedIndicator3 = new BoxView
                {
                    HeightRequest = 3,
                    WidthRequest = 3,
                    BackgroundColor = Color.Gray
                };

                squareLayoutBottom.Children.Add(notCheckedIndicator3);

                BoxView notCheckedIndicator4 = new BoxView
                {
                    HeightRequest = 3,
                    WidthRequest = 3,
                    BackgroundColor = Color.Gray
                };

                squareLayoutBottom.Children.Add(notCheckedIndicator4);

                statusLayout.Children.Add(squareLayoutBottom);

                // Added after vehicleLayout, so the status block is laid out to the right of the
                // expanding vehicle column.
                outerLayout.Children.Add(statusLayout);

                // The cell's View is assigned only after the whole tree is assembled. The returned
                // cell is what the list shows for one item.
                cell.View = outerLayout;

                return cell;
            });
        }
    }
}
