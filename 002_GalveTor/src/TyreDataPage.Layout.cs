/*
 * Builds the tyre data page in code: a status bar, icon title and bound registration plate with
 * tap hint, then a horizontal carousel with one card per tyre option of the vehicle and a dot
 * indicator below it. Converters are registered first because the plate binding reads one back out
 * of Resources. Each card is a white frame of labels, one per front, rear and note field, each
 * showing its path as a caption before the value.
 */
using System;
using GalveTor.Controls;
using GalveTor.Converters;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using iOSPage = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace GalveTor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TyreDataPage : BaseContentPage
	{
		private TyreDataPage TyreDataPageXaml;
		private IndicatorView indicatorView;

		public TyreDataPage ()
		{
			// Builds the whole visual tree, so every element exists once the constructor returns.
			InitializeComponent ();
		}

		private void InitializeComponent ()
		{
			TyreDataPageXaml = this;
			StyleId = "TyreDataPageXaml";

			// Assigning a new dictionary replaces any resources set before; it must precede the
			// plate binding, which casts Resources["NumberPlateColour"] to IValueConverter.
			Resources = new ResourceDictionary
			{
				{ "NumberPlateColour", new NumberPlateColour () },
				{ "StringHasValue", new StringHasValue () },
				{ "DisplayString", new DisplayString () },
				{ "GetOppositeBooleanValue", new GetOppositeBooleanValue () }
			};

			// Keeps content inside the iOS safe area; this is an iOS-specific setting.
			SetValue (iOSPage.UseSafeAreaProperty, true);
			BackgroundColor = Color.FromHex ("#EDEFF0");

			var layout = new StackLayout ();

			layout.Children.Add (new StatusBar ());

			var titleText = new FormattedString ();
			titleText.Spans.Add (new Span
			{
				Text = "\uF631",
				FontFamily = "FontAwesomeProSolid",
				FontSize = Device.GetNamedSize (NamedSize.Large, typeof (Label)),
				TextColor = Color.Black
			});
			titleText.Spans.Add (new Span
			{
				Text = " Tyre Data",
				FontSize = Device.GetNamedSize (NamedSize.Large, typeof (Label)),
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold
			});
			layout.Children.Add (new Label
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Center,
				FormattedText = titleText
			});

			var registrationPlate = new PageRegistrationPlate ();
			registrationPlate.SetBinding (PageRegistrationPlate.RegistrationProperty, "Vdm.VehicleDetails.Registration");
			registrationPlate.SetBinding (PageRegistrationPlate.IsInGarageProperty, "IsInGarage");
			registrationPlate.SetBinding (PageRegistrationPlate.IsInArchiveProperty, "IsInArchive");
			registrationPlate.SetBinding (PageRegistrationPlate.PlateColourProperty,
				new Binding ("Vdm", converter: (IValueConverter)Resources["NumberPlateColour"]));
			var regTap = new TapGestureRecognizer ();
			regTap.Tapped += HandleRegTapped;
			registrationPlate.GestureRecognizers.Add (regTap);
			layout.Children.Add (registrationPlate);

			var tapText = new Label
			{
				Text = "Tap reg to add vehicle to garage!",
				FontAttributes = FontAttributes.Italic,
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
				HorizontalOptions = LayoutOptions.Center,
				TextColor = Color.Black
			};
			tapText.SetBinding (VisualElement.IsVisibleProperty, "TapTextIsVisible");
			layout.Children.Add (tapText);

			// Created before the carousel so the carousel's IndicatorView property can link to it;
			// the same instance is added to the layout after the carousel, placing the dots below
			// the cards.
			indicatorView = new IndicatorView
			{
				Margin = new Thickness (0, 10, 0, 10),
				IndicatorColor = Color.LightGray,
				IndicatorsShape = IndicatorShape.Circle,
				SelectedIndicatorColor = Color.DarkGray,
				HorizontalOptions = LayoutOptions.Center
			};
			indicatorView.StyleId = "indicatorView";

			// EmptyView shows its text when the bound tyre options are empty or null.
			var tyreCarousel = new CarouselView
			{
				Margin = new Thickness (0, 5, 0, 0),
				VerticalScrollBarVisibility = ScrollBarVisibility.Never,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
				PeekAreaInsets = new Thickness (15),
				IndicatorView = indicatorView,
				EmptyView = "No Tyre Data Available",
				VerticalOptions = LayoutOptions.FillAndExpand,
				ItemsLayout = new LinearItemsLayout (ItemsLayoutOrientation.Horizontal) { ItemSpacing = 5 },
				ItemTemplate = new DataTemplate (LoadTyreOptionTemplate)
			};
			// Resolves against the page's BindingContext; if any part of the path is null the
			// carousel shows its empty view.
			tyreCarousel.SetBinding (ItemsView.ItemsSourceProperty, "Vdm.DetailedVehicleSpec.Other.TyreOptions");
			layout.Children.Add (tyreCarousel);

			layout.Children.Add (indicatorView);

			Content = layout;
		}

		/// <summary>
		/// Template factory: called for each carousel item, and the returned frame takes that tyre
		/// option as its binding context.
		/// </summary>
		private object LoadTyreOptionTemplate ()
		{
			var card = new StackLayout { Spacing = 2 };
			foreach (var path in new [] { "Front.Width", "Front.Ratio", "Front.Rim", "Front.LoadIndex", "Front.SpeedRating", "Front.PressureStandard",
				"Rear.Width", "Rear.Ratio", "Rear.Rim", "Rear.LoadIndex", "Rear.SpeedRating", "Rear.PressureStandard", "Note" }) {
				var label = new Label { TextColor = Color.Black, FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)) };
				// The path doubles as the caption, e.g. a Front.Width of 205 shows as
				// "Front.Width: 205".
				label.SetBinding (Label.TextProperty, path, stringFormat: path + ": {0}");
				card.Children.Add (label);
			}
			// VsFrame is read from application resources, so it must be defined there before any
			// card is built.
			return new Frame { Style = (Style)Application.Current.Resources ["VsFrame"], BackgroundColor = Color.White, Content = card };
		}
	}
}
