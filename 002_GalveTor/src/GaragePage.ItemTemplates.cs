/*
 * Builds in code the cell used for every vehicle row in the garage list. The cell has a
 * registration plate, an optional photo or placeholder, an optional nickname and a drag grip. Each
 * converter is looked up by key through FindTemplateConverter, so InitializeComponent must
 * register those keys before the list renders. The base, sort, drag and select templates all call
 * the same builder, so their rows look the same. Small helpers build the grip columns and chain
 * StackLayout children.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalveTor.Services;
using GalveTor.Models;
using PubSub;
using FFImageLoading.Forms;
using GalveTor.Controls;
using GalveTor.Converters;

namespace GalveTor
{
    public partial class GaragePage : BaseContentPage
	{
		private ViewCell LoadDataTemplate()
		{
			var numberPlate = new RegistrationPlate();

			numberPlate.SetBinding(
				RegistrationPlate.RegistrationProperty,
				new Binding(path: "VehicleDetails.Registration"));

			// The path "." passes the whole bound item to the converter, not a single property, so
			// the plate colour can depend on several fields.
			numberPlate.SetBinding(
				RegistrationPlate.PlateColourProperty,
				new Binding(path: ".", converter: FindTemplateConverter("NumberPlateColour")));

			numberPlate.SetBinding(
				RegistrationPlate.IsCheckedProperty,
				new Binding(path: "VehicleCheckLegend"));

			numberPlate.SetBinding(
				RegistrationPlate.MakeProperty,
				new Binding(path: "VehicleDetails.Make", converter: FindTemplateConverter("MakeText")));

			numberPlate.SetBinding(
				RegistrationPlate.ModelProperty,
				new Binding(path: "VehicleDetails.Model", converter: FindTemplateConverter("ModelText")));

			numberPlate.SetBinding(
				RegistrationPlate.YearProperty,
				new Binding(path: "VehicleDetails.Year"));

			// This value is fixed, not bound, so every row shows the plate's details.
			numberPlate.SetValue(RegistrationPlate.DisplayDetailsProperty, true);

			var placeholderText = new FormattedString();
			placeholderText.Spans.Add(
				new Span
				{
					Text = "\uF030",
					FontFamily = "FontAwesomeSolid",
					FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
					TextColor = Color.Gray
				});
			placeholderText.Spans.Add(
				new Span
				{
					Text = "\nAdd photo",
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					TextColor = Color.Gray
				});

			var placeholderFrame = new Frame
			{
				HasShadow = false,
				Padding = new Thickness(0, 0, 0, 0),
				CornerRadius = 5,
				IsClippedToBounds = true,
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Content = new Label
				{
					HorizontalOptions = LayoutOptions.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					FormattedText = placeholderText
				}
			};

			// The placeholder and the photo frame both read PVD.FirstPhoto through two different
			// converters, which together decide which one is visible.
			placeholderFrame.SetBinding(
				VisualElement.IsVisibleProperty,
				new Binding(path: "PVD.FirstPhoto", converter: FindTemplateConverter("DisplayImagePlaceholder")));

			// The image is downsampled to its 140 by 85 size. If loading fails, it falls back to
			// the embedded error image. Its cache keys come from the custom key factory.
			var photo = new CachedImage
			{
				DownsampleToViewSize = true,
				Aspect = Aspect.AspectFill,
				ErrorPlaceholder = (ImageSource)new ImageResourceExtension { Source = "GalveTor.Resources.Images.General.image_error.png" }.ProvideValue(null),
				HeightRequest = 85,
				WidthRequest = 140,
				CacheKeyFactory = new CustomFFImageLoadingKeyFactory()
			};

			photo.SetBinding(
				CachedImage.SourceProperty,
				new Binding(path: "PVD.FirstPhoto", converter: FindTemplateConverter("FirstPhotoConverterPath")));

			var photoFrame = new Frame
			{
				HasShadow = false,
				Padding = new Thickness(0, 0, 0, 0),
				CornerRadius = 5,
				IsClippedToBounds = true,
				BackgroundColor = Color.Transparent,
				Content = photo
			};

			photoFrame.SetBinding(
				VisualElement.IsVisibleProperty,
				new Binding(path: "PVD.FirstPhoto", converter: FindTemplateConverter("DisplayImage")));

			var photoContainer = new Frame
			{
				HeightRequest = 85,
				MinimumWidthRequest = 140,
				WidthRequest = 140,
				BackgroundColor = Color.FromHex("#F8F9F9"),
				HasShadow = false,
				Padding = new Thickness(0),
				CornerRadius = 10,
				Content = new StackLayout { Orientation = StackOrientation.Horizontal }
					.Add(placeholderFrame)
					.Add(photoFrame)
			};
			// The tap goes to the page ("this"), not to the row's item.
			AddTapCommand(photoContainer, this, "TapPhoto");

			var nickname = new Label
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

			nickname.SetBinding(Label.TextProperty, new Binding(path: "PVD.Nickname"));
			nickname.SetBinding(
				VisualElement.IsVisibleProperty,
				new Binding(path: "PVD.Nickname", converter: FindTemplateConverter("DisplayNickname")));

			var expandedView = new StackLayout { Orientation = StackOrientation.Horizontal }
				.Add(photoContainer)
				.Add(nickname);

			// The source is the page, not the row item, so one page flag shows or hides the photo
			// and nickname on every row at once. The list's row size is bound to the same flag.
			expandedView.SetBinding(
				VisualElement.IsVisibleProperty,
				new Binding(path: "ExpandedView", source: this));

			var gripLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(0, 0, 30, 0),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 3
			}
				.Add(CreateGripColumn())
				.Add(CreateGripColumn());

			// The outer horizontal stack puts the plate and expanded view on the left, filling the
			// width, and the grip on the right.
			var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 5, Spacing = 0, BackgroundColor = Color.White }
				.Add(
					new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 2 }
					.Add(numberPlate)
					.Add(expandedView)
				)
				.Add(gripLayout);

			var cell = new ViewCell { View = stackLayout };

			return cell;
		}

		/// <summary>
		/// Each template factory returns a fresh cell from LoadDataTemplate, so cells are never
		/// shared between rows.
		/// </summary>
		private object CreateBaseTemplate() => LoadDataTemplate();

		private object CreateSortTemplate() => LoadDataTemplate();

		private object CreateDragTemplate() => LoadDataTemplate();

		private object CreateSelectItemTemplate() => LoadDataTemplate();

		/// <summary>
		/// The footer is an empty layout.
		/// </summary>
		private object CreateFooterTemplate() => new StackLayout();

		/// <summary>
		/// Each column holds four 3×3 gray squares spaced 2 apart, making it 4×3 + 3×2 = 18 units
		/// tall. Two columns side by side form the grip.
		/// </summary>
		private static StackLayout CreateGripColumn()
		{
			var column = new StackLayout { Spacing = 2 };

			for (var i = 0; i < 4; i++)
			{
				column.Children.Add(new BoxView { HeightRequest = 3, WidthRequest = 3, BackgroundColor = Color.Gray });
			}

			return column;
		}

		/// <summary>
		/// Returns null if the key is missing or the value is not an IValueConverter. A Binding
		/// with a null converter passes the value through unchanged.
		/// </summary>
		private IValueConverter FindTemplateConverter(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value as IValueConverter;

			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value as IValueConverter;

			return null;
		}
	}

	/// <summary>
	/// Add returns the same layout it was given, so children can be chained inside an expression.
	/// </summary>
	internal static class TemplateLayoutExtensions
	{
		public static StackLayout Add(this StackLayout layout, View child)
		{
			layout.Children.Add(child);
			return layout;
		}
	}
}
