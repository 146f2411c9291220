using FFImageLoading.Forms;
using GalveTor.Controls;
using GalveTor.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

#pragma warning disable 1591

namespace GalveTor {
	public partial class ArchivePage : BaseContentPage {
		private sealed partial class ad {

			internal object LoadDataTemplate() {
				var plate = new RegistrationPlate();
				plate.SetBinding(RegistrationPlate.RegistrationProperty, new Binding("VehicleDetails.Registration"));
				plate.SetBinding(RegistrationPlate.PlateColourProperty, new Binding(".", converter: (IValueConverter)FindResource("NumberPlateColour")));
				plate.SetBinding(RegistrationPlate.IsCheckedProperty, new Binding("VehicleCheckLegend"));
				plate.SetBinding(RegistrationPlate.MakeProperty, new Binding("VehicleDetails.Make", converter: (IValueConverter)FindResource("MakeText")));
				plate.SetBinding(RegistrationPlate.ModelProperty, new Binding("VehicleDetails.Model", converter: (IValueConverter)FindResource("ModelText")));
				plate.SetBinding(RegistrationPlate.YearProperty, new Binding("VehicleDetails.Year"));
				plate.SetValue(RegistrationPlate.DisplayDetailsProperty, true);

				var placeholderLabel = new Label {
					HorizontalOptions = LayoutOptions.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					FormattedText = new FormattedString {
						Spans = {
							new Span {
								Text = "\uf030",
								FontFamily = "FontAwesomeSolid",
								FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Span)),
								TextColor = Color.Gray
							},
							new Span {
								Text = "\nAdd photo",
								FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Span)),
								TextColor = Color.Gray
							}
						}
					}
				};

				var placeholderFrame = new Frame {
					HasShadow = false,
					Padding = new Thickness(0d, 0d, 0d, 0d),
					CornerRadius = 5f,
					IsClippedToBounds = true,
					BackgroundColor = Color.Transparent,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					Content = placeholderLabel
				};
				placeholderFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("PVD.FirstPhoto", converter: (IValueConverter)FindResource("DisplayImagePlaceholder")));

				var image = new CachedImage {
					DownsampleToViewSize = true,
					Aspect = Aspect.AspectFill,
					HeightRequest = 85d,
					WidthRequest = 140d,
					CacheKeyFactory = new CustomFFImageLoadingKeyFactory()
				};
				image.SetBinding(CachedImage.SourceProperty, new Binding("PVD.FirstPhoto", converter: (IValueConverter)FindResource("FirstPhotoConverterPath")));
				image.ErrorPlaceholder = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = "GalveTor.Resources.Images.General.image_error.png" }).ProvideValue(null);

				var imageFrame = new Frame {
					HasShadow = false,
					Padding = new Thickness(0d, 0d, 0d, 0d),
					CornerRadius = 5f,
					IsClippedToBounds = true,
					BackgroundColor = Color.Transparent,
					Content = image
				};
				imageFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("PVD.FirstPhoto", converter: (IValueConverter)FindResource("DisplayImage")));

				var photoRow = new StackLayout {
					Orientation = StackOrientation.Horizontal
				};
				photoRow.Children.Add(placeholderFrame);
				photoRow.Children.Add(imageFrame);

				var photoFrame = new Frame {
					HeightRequest = 85d,
					MinimumWidthRequest = 140d,
					WidthRequest = 140d,
					BackgroundColor = new Color(0.9725490212440491, 0.9764705896377563, 0.9764705896377563, 1d),
					HasShadow = false,
					Padding = new Thickness(0d),
					CornerRadius = 10f,
					Content = photoRow
				};

				var nicknameLabel = new Label {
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
				nicknameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PVD.Nickname", converter: (IValueConverter)FindResource("DisplayNickname")));

				var expandedRow = new StackLayout {
					Orientation = StackOrientation.Horizontal
				};
				expandedRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("ExpandedView", source: FindReference("ArchivePageXaml")));
				expandedRow.Children.Add(photoFrame);
				expandedRow.Children.Add(nicknameLabel);

				var details = new StackLayout {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Spacing = 2d
				};
				details.Children.Add(plate);
				details.Children.Add(expandedRow);

				var leftDots = new StackLayout {
					Spacing = 2d
				};
				for (int i = 0; i < 4; i++)
					leftDots.Children.Add(CreateDot());

				var rightDots = new StackLayout {
					Spacing = 2d
				};
				for (int i = 0; i < 4; i++)
					rightDots.Children.Add(CreateDot());

				var handle = new StackLayout {
					Orientation = StackOrientation.Horizontal,
					Margin = new Thickness(0d, 0d, 20d, 0d),
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					Spacing = 3d
				};
				handle.Children.Add(leftDots);
				handle.Children.Add(rightDots);

				var content = new StackLayout {
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(4d, 4d, 2d, 2d),
					Spacing = 0d,
					BackgroundColor = Color.LightGray
				};
				content.Children.Add(details);
				content.Children.Add(handle);

				return new Frame {
					HasShadow = true,
					Padding = new Thickness(1d, 1d, 1d, 1d),
					Rotation = 2d,
					CornerRadius = 10f,
					BackgroundColor = Color.Transparent,
					Content = content
				};
			}

			private static BoxView CreateDot() {
				return new BoxView {
					HeightRequest = 3d,
					WidthRequest = 3d,
					BackgroundColor = Color.Gray
				};
			}

			private object FindResource(string key) {
				foreach (var parent in parentValues) {
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						return value;
				}
				var application = Application.Current;
				if (application != null && application.Resources != null && application.Resources.TryGetValue(key, out var applicationValue))
					return applicationValue;
				throw new XamlParseException($"StaticResource not found for key {key}", new XmlLineInfo());
			}

			private object FindReference(string name) {
				foreach (var parent in parentValues) {
					if (parent is BindableObject bindable) {
						var value = NameScope.GetNameScope(bindable)?.FindByName(name);
						if (value != null)
							return value;
					}
				}
				throw new XamlParseException($"Can not find the object referenced by `{name}`", new XmlLineInfo());
			}
		}
	}
}
#pragma warning restore 1591
