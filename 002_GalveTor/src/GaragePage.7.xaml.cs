/*
 * Backs the garage page. Construction builds the XAML-defined controls, registers pub-sub events
 * and asks GarageListView to refresh, and OnDestroy unregisters those events. Each vehicle card is
 * built in code as a DataTemplate whose factory creates a fresh control tree for every list item.
 * Its plate, photo and nickname bind to that item, while its expanded section follows the page's
 * own ExpandedView property. Converters for those bindings are looked up by key through
 * findConverter, first in the page's resources and then in the application's.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PCLStorage;
using PubSub;
using FFImageLoading.Forms;
using FFImageLoading.Forms.Placeholders;
using Rg.Plugins.Popup.Pages;

using GalveTor.Resources;
using GalveTor.Pages;
using GalveTor.Resources.Constants;
using GalveTor.Resources.Managers;
using GalveTor.Resources.Models;
using GalveTor.Resources.Extensions;
using GalveTor.Controls;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GaragePage : BaseContentPage
    {
        #region --- Construct/Destruct ---

        /// <summary>   Initialises a new instance of the GaragePage XAML Backend class.    </summary>
        public GaragePage()
        {
            // This must run first, because it creates the XAML-named controls; GarageListView is
            // used below and would still be null before this call.
            InitializeComponent();
            
            registerPubSubEvents();

            GarageListView.RefreshContent();
        }

        /// <summary>   Method to execute upon destroy/destruction of the instance. </summary>
        public override void OnDestroy()
        {
            // Mirrors registerPubSubEvents from the constructor, so whatever that method
            // subscribes is released when the page is destroyed.
            destroyPubSubEvents();
        }

        /// <summary>   Method to register the pub-sub events. </summary>
        private void registerPubSubEvents()
        {
        }

        /// <summary>   Method to unregister the pub-sub events. </summary>
        private void destroyPubSubEvents()
        {
        }

        #endregion
        #region --- Overridden Methods ---
        #endregion

        #region --- Control Methods ---

        /// <summary>   Looks up a converter by its resource key on the page, then on the application.  </summary>
        private IValueConverter findConverter(string key)
        {
            // Page resources take precedence. If the key exists here but holds something that is
            // not a converter, the `as` cast yields null and the application resources are never
            // checked.
            if (Resources != null && Resources.TryGetValue(key, out object pageValue))
                return pageValue as IValueConverter;

            object appValue = null;
            // The null-conditionals make the whole expression null when there is no current
            // Application or no resources, and null == true is false. appValue is initialised
            // beforehand because the out assignment may be skipped.
            if (Application.Current?.Resources?.TryGetValue(key, out appValue) == true)
                return appValue as IValueConverter;

            // A null converter given to a Binding means the bound value passes through
            // unconverted.
            return null;
        }

        /// <summary>   Creates the template of a single vehicle card in the garage list.   </summary>
        private DataTemplate createVehicleItemTemplate()
        {
            // The factory runs once for each realised list item, so every card gets its own
            // controls and nothing is shared between rows.
            return new DataTemplate(() =>
            {
                // The 1-unit padding lets the LightGray inner layout nearly fill the frame,
                // leaving a thin rim. Rotation = 2 tilts the whole card by two degrees.
                var cardFrame = new Frame
                {
                    HasShadow = true,
                    Padding = new Thickness(1, 1, 1, 1),
                    Rotation = 2,
                    CornerRadius = 10f,
                    BackgroundColor = Color.Transparent
                };

                var cardLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(4, 4, 2, 2),
                    Spacing = 0,
                    BackgroundColor = Color.LightGray
                };

                var detailsLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 2
                };

                // Number plate with the vehicle details
                var registrationPlate = new RegistrationPlate();
                registrationPlate.SetBinding(RegistrationPlate.RegistrationProperty, new Binding("VehicleDetails.Registration"));
                // The "." path hands the whole item to the converter, so the plate colour can
                // depend on any of the item's properties.
                registrationPlate.SetBinding(RegistrationPlate.PlateColourProperty, new Binding(".", converter: findConverter("NumberPlateColour")));
                registrationPlate.SetBinding(RegistrationPlate.IsCheckedProperty, new Binding("VehicleCheckLegend"));
                registrationPlate.SetBinding(RegistrationPlate.MakeProperty, new Binding("VehicleDetails.Make", converter: findConverter("MakeText")));
                registrationPlate.SetBinding(RegistrationPlate.ModelProperty, new Binding("VehicleDetails.Model", converter: findConverter("ModelText")));
                registrationPlate.SetBinding(RegistrationPlate.YearProperty, new Binding("VehicleDetails.Year"));
                // This is a fixed value rather than a binding, so every card shows its make, model
                // and year on the plate.
                registrationPlate.SetValue(RegistrationPlate.DisplayDetailsProperty, true);
                detailsLayout.Children.Add(registrationPlate);

                // Expanded part with photo and nickname
                var expandedLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                // source: this binds to the page rather than the item, so a change to ExpandedView
                // shows or hides the expanded part of every card at once.
                expandedLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ExpandedView", source: this));

                var photoFrame = new Frame
                {
                    HeightRequest = 85,
                    MinimumWidthRequest = 140,
                    WidthRequest = 140,
                    BackgroundColor = Color.FromHex("#F8F9F9"),
                    HasShadow = false,
                    Padding = new Thickness(0),
                    CornerRadius = 10f
                };

                var photoLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

                var placeholderFrame = new Frame
                {
                    HasShadow = false,
                    Padding = new Thickness(0, 0, 0, 0),
                    CornerRadius = 5f,
                    IsClippedToBounds = true,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The placeholder and the image frame set up below both read PVD.FirstPhoto, each
                // through its own converter. Which of the two is visible is decided entirely by
                // those converters.
                placeholderFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("PVD.FirstPhoto", converter: findConverter("DisplayImagePlaceholder")));

                var addPhotoText = new FormattedString();
                // The first span is an icon glyph from the FontAwesomeSolid font, given by code
                // point. The second span starts with a newline, so its caption sits under the
                // icon.
                addPhotoText.Spans.Add(new Span
                {
                    Text = "\uF030",
                    FontFamily = "FontAwesomeSolid",
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    TextColor = Color.Gray
                });
                addPhotoText.Spans.Add(new Span
                {
                    Text = "\nAdd photo",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.Gray
                });

                placeholderFrame.Content = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FormattedText = addPhotoText
                };
                photoLayout.Children.Add(placeholderFrame);

                var imageFrame = new Frame
                {
                    HasShadow = false,
                    Padding = new Thickness(0, 0, 0, 0),
                    CornerRadius = 5f,
                    IsClippedToBounds = true,
                    BackgroundColor = Color.Transparent
                };
                imageFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("PVD.FirstPhoto", converter: findConverter("DisplayImage")));

                // DownsampleToViewSize decodes the photo at roughly the 140x85 requested size
                // instead of full resolution, and AspectFill crops it to fill that box. The error
                // image is built for each card by calling the markup extension's ProvideValue
                // directly with a null service provider.
                var vehicleImage = new CachedImage
                {
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFill,
                    ErrorPlaceholder = new Converters.ImageResourceExtension { Source = "GalveTor.Resources.Images.General.image_error.png" }.ProvideValue(null) as ImageSource,
                    HeightRequest = 85,
                    WidthRequest = 140,
                    CacheKeyFactory = new CustomFFImageLoadingKeyFactory()
                };
                // The converter maps the item's first photo value to the source that CachedImage
                // loads; the custom key factory decides the cache key it is stored under.
                vehicleImage.SetBinding(CachedImage.SourceProperty, new Binding("PVD.FirstPhoto", converter: findConverter("FirstPhotoConverterPath")));

                imageFrame.Content = vehicleImage;
                photoLayout.Children.Add(imageFrame);
                photoFrame.Content = photoLayout;
                expandedLayout.Children.Add(photoFrame);

                var nicknameLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                nicknameLabel.SetBinding(Label.TextProperty, new Binding("PVD.Nickname"));
                // Visibility comes from the same Nickname value through a converter, so the
                // label's space can be dropped when the converter hides it.
                nicknameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PVD.Nickname", converter: findConverter("DisplayNickname")));
                expandedLayout.Children.Add(nicknameLabel);

                detailsLayout.Children.Add(expandedLayout);
                cardLayout.Children.Add(detailsLayout);

                // Drag grip
                var gripLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 0, 20, 0),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 3
                };

                // The grip is 2 columns of 4 dots, 8 in all. Each column is 4×3 + 3×2 = 18 units
                // high, and the pair is 3 + 3 + 3 = 9 units wide, set 20 units in from the right.
                for (int column = 0; column < 2; column++)
                {
                    var dotColumn = new StackLayout { Spacing = 2 };
                    for (int row = 0; row < 4; row++)
                        dotColumn.Children.Add(new BoxView { HeightRequest = 3, WidthRequest = 3, BackgroundColor = Color.Gray });
                    gripLayout.Children.Add(dotColumn);
                }

                cardLayout.Children.Add(gripLayout);
                cardFrame.Content = cardLayout;

                // The frame is the root view that the list shows for one item.
                return cardFrame;
            });
        }

        #endregion
    }
}
