/*
 * Builds in code the templates for a list of defect items. Each item is a rounded frame holding a
 * label bound to the item's Text and a vertical stack of three coloured severity badges. Each
 * badge's visibility is bound to a property of the item. A second template renders each item as an
 * empty layout. The factories are static and share no state, and their relative bindings resolve
 * against each item's BindingContext.
 */
using GalveTor.Controls;
using GalveTor.Models.Api;
using GalveTor.Services.Contracts;
using GalveTor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using static GalveTor.Controls.GraphicsView;

namespace GalveTor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[XamlFilePath("MotDetailsPage.xaml")]
	public partial class MotDetailsPage : BaseContentPage
	{

		public MotDetailsPage ()
		{
			// Loads the page layout declared in the XAML file.
			InitializeComponent ();
		}

		private static DataTemplate CreateDefectItemTemplate ()
		{
			// The factory delegate runs for each item the list renders, so every item gets its own
			// label, badges and frame instead of sharing controls.
			return new DataTemplate (() => {
				var textLabel = new Label {
					Margin = new Thickness (10, 0, 5, 0),
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Start,
					TextColor = Color.Black,
					FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label))
				};
				textLabel.SetBinding (Label.TextProperty, "Text");

				var badges = new StackLayout {
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Start
				};
				// Badges stack in the fixed order Dangerous, Major, Minor, and each shows only
				// while its bound property is true.
				badges.Children.Add (CreateSeverityBadge ("Dangerous", Color.Red, "DisplayDangerous", true));
				badges.Children.Add (CreateSeverityBadge ("Major", Color.Red, "DisplayMajor", false));
				badges.Children.Add (CreateSeverityBadge ("Minor", new Color (1, 0.7647058963775635, 0, 1), "DisplayMinor", false));

				var content = new StackLayout {
					Spacing = 0
				};
				content.Children.Add (textLabel);
				content.Children.Add (badges);

				return new Frame {
					Padding = new Thickness (2, 10, 2, 10),
					BackgroundColor = new Color (1, 0.9411764740943909, 0.9019607901573181, 1),
					Margin = new Thickness (0, 5, 0, 0),
					HasShadow = false,
					CornerRadius = 5,
					Content = content
				};
			});
		}

		private static Frame CreateSeverityBadge (string text, Color color, string visibilityPath, bool alignTextStart)
		{
			var label = new Label {
				Text = text,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
				HorizontalOptions = LayoutOptions.Start
			};
			// Only the Dangerous badge passes true here, so the other labels keep their default
			// text alignment.
			if (alignTextStart)
				label.HorizontalTextAlignment = TextAlignment.Start;

			var badge = new Frame {
				Margin = new Thickness (10, 2, 0, 0),
				BackgroundColor = color,
				Padding = new Thickness (2, 2, 2, 2),
				CornerRadius = 5,
				HasShadow = false,
				Content = label
			};
			// The path resolves against the BindingContext the badge inherits from the template
			// root, which is the list item.
			badge.SetBinding (VisualElement.IsVisibleProperty, visibilityPath);
			return badge;
		}

		private static DataTemplate CreateEmptyItemTemplate ()
		{
			// Items given this template render with no visible content.
			return new DataTemplate (() => new StackLayout ());
		}
	}
}
