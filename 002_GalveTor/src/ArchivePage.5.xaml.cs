/*
 * Builds the archive page's per-row view entirely in code. Each row has a registration plate, an
 * expandable photo-and-nickname section and a fixed grid of grey dots on the right. Contents and
 * visibility come from bindings on the row's binding context (paths under VehicleDetails and PVD).
 * Converters are looked up by resource key while the view is built, so every key must already
 * exist in the page or application resources when this runs. Only the expanded section binds to
 * something outside the row: the ExpandedView property of the element named ArchivePageXaml.
 */
namespace GalveTor {

    using System.Collections.Generic;
    using Controls;
    using Converters;
    using FFImageLoading.Forms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class ArchivePage : BaseContentPage {
        /// <summary>
        /// Each call creates a new, independent view tree and keeps no state on the page, so the
        /// same method can produce any number of rows.
        /// </summary>
        private object LoadDataTemplate() {
            // Looks in the page's own resources first and then the application's, so a page-level
            // key hides an application-level one with the same name. A key missing from both
            // throws KeyNotFoundException, which stops the whole row from being built.
            object StaticResource(string key) {
                if (Resources != null && Resources.TryGetValue(key, out var value))
                    return value;
                // The null-conditional guards the case where no Application instance exists yet.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            // The plate is set to show its detail text; the make, model and year bindings below
            // supply that text.
            var registrationPlate = new RegistrationPlate {
                DisplayDetails = true
            };
            registrationPlate.SetBinding(RegistrationPlate.RegistrationProperty, new Binding { Path = "VehicleDetails.Registration" });
            // Path "." passes the whole row item to the NumberPlateColour converter rather than
            // one property, so the colour can depend on any of the item's fields. It is
            // re-evaluated when the binding context changes, not when a nested property changes.
            registrationPlate.SetBinding(RegistrationPlate.PlateColourProperty, new Binding { Path = ".", Converter = (IValueConverter)StaticResource("NumberPlateColour") });
            registrationPlate.SetBinding(RegistrationPlate.IsCheckedProperty, new Binding { Path = "VehicleCheckLegend" });
            // Make and model each go through their own text converter before reaching the plate,
            // while registration and year are bound unchanged.
            registrationPlate.SetBinding(RegistrationPlate.MakeProperty, new Binding { Path = "VehicleDetails.Make", Converter = (IValueConverter)StaticResource("MakeText") });
            registrationPlate.SetBinding(RegistrationPlate.ModelProperty, new Binding { Path = "VehicleDetails.Model", Converter = (IValueConverter)StaticResource("ModelText") });
            registrationPlate.SetBinding(RegistrationPlate.YearProperty, new Binding { Path = "VehicleDetails.Year" });

            var photoPlaceholder = new Frame {
                HasShadow = false,
                Padding = new Thickness(0d, 0d, 0d, 0d),
                CornerRadius = 5,
                IsClippedToBounds = true,
                BackgroundColor = Color.Transparent,
                Content = new Label {
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FormattedText = new FormattedString {
                        Spans = {
                            new Span {Text = "\uF030", FontFamily= "FontAwesomeSolid", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Span)), TextColor= Color.Gray},
                            new Span {Text= "\nAdd photo",FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Span)), TextColor= Color.Gray}
                        }
                    }
                },
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // The placeholder and the photo frame below both read PVD.FirstPhoto but use separate
            // visibility converters. Any change to when a photo counts as present must be made in
            // both converters to keep them consistent.
            photoPlaceholder.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "PVD.FirstPhoto", Converter = (IValueConverter)StaticResource("DisplayImagePlaceholder") });

            // With DownsampleToViewSize, the image is decoded near the 140x85 requested size
            // rather than at full resolution, and AspectFill crops it to fill that box. The error
            // image is an embedded resource, so its name must match the resource's full manifest
            // path.
            var photo = new CachedImage {
                DownsampleToViewSize = true,
                Aspect = Aspect.AspectFill,
                ErrorPlaceholder = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = "GalveTor.Resources.Images.General.image_error.png" }).ProvideValue(null),
                HeightRequest = 85,
                WidthRequest = 140,
                CacheKeyFactory = new CustomFFImageLoadingKeyFactory()
            };
            // FirstPhotoConverterPath turns the stored photo value into the image source that
            // CachedImage loads.
            photo.SetBinding(CachedImage.SourceProperty, new Binding { Path = "PVD.FirstPhoto", Converter = (IValueConverter)StaticResource("FirstPhotoConverterPath") });

            var photoFrame = new Frame {
                HasShadow = false,
                Padding = new Thickness(0d, 0d, 0d, 0d),
                CornerRadius = 5,
                IsClippedToBounds = true,
                BackgroundColor = Color.Transparent,
                Content = photo
            };
            photoFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "PVD.FirstPhoto", Converter = (IValueConverter)StaticResource("DisplayImage") });

            // CharacterWrap lets a long nickname with no spaces break mid-word instead of
            // overflowing the row.
            var nickname = new Label {
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.CharacterWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            nickname.SetBinding(Label.TextProperty, new Binding { Path = "PVD.Nickname" });
            // The same nickname value drives both the text and, through DisplayNickname, whether
            // the label is shown at all.
            nickname.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "PVD.Nickname", Converter = (IValueConverter)StaticResource("DisplayNickname") });

            var expandedView = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new StackLayout {
                        // The fixed 140x85 slot with a light background holds whichever of
                        // placeholder or photo is visible. MinimumWidthRequest stops the nickname
                        // from squeezing the slot narrower.
                        Orientation = StackOrientation.Horizontal,
                        HeightRequest = 85,
                        MinimumWidthRequest = 140,
                        WidthRequest = 140,
                        BackgroundColor = Color.FromHex("f8f9f9"),
                        Children = {
                            photoPlaceholder,
                            photoFrame
                        }
                    },
                    nickname
                }
            };
            // The source is a named page element rather than the row item, so one page-level
            // ExpandedView value shows or hides this section on every row at once.
            expandedView.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "ExpandedView", Source = FindByName("ArchivePageXaml") });

            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(4, 4, 2, 2),
                Spacing = 0,
                BackgroundColor = Color.White,
                Children = {
                    new StackLayout {
                        // FillAndExpand gives this column all spare width, which pushes the dot
                        // grid to the row's right edge.
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 2,
                        Children = {
                            registrationPlate,
                            expandedView
                        }
                    },
                    new StackLayout {
                        Orientation = StackOrientation.Horizontal,
                        Margin = new Thickness(0, 0, 20, 0),
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        Spacing = 3,
                        Children = {
                            new StackLayout {
                                // Two of these columns side by side, each holding four 3x3 grey
                                // boxes spaced 2 apart, draw a two-by-four grid of dots.
                                Spacing = 2,
                                Children = {
                                    new BoxView { HeightRequest = (double)3, WidthRequest = (double)3, BackgroundColor = Color.Gray },
                                    new BoxView { HeightRequest = (double)3, WidthRequest = (double)3, BackgroundColor = Color.Gray },
                                    new BoxView { HeightRequest = (double)3, WidthRequest = (double)3, BackgroundColor = Color.Gray },
                                    new BoxView { HeightRequest = (double)3, WidthRequest = (double)3, BackgroundColor = Color.Gray }
                                }
                            },
                            new StackLayout {
                                Spacing = 2,
                                Children = {
                                    new BoxView { HeightRequest = (double)3, WidthRequest = (double)3, BackgroundColor = Color.Gray },
                                    new BoxView { HeightRequest = (double)3, WidthRequest = (double)3, BackgroundColor = Color.Gray },
                                    new BoxView { HeightRequest = (double)3, WidthRequest = (double)3, BackgroundColor = Color.Gray },
                                    new BoxView { HeightRequest = (double)3, WidthRequest = (double)3, BackgroundColor = Color.Gray }
                                }
                            }
                        }
                    }
                }
            };
        }
    }
}
