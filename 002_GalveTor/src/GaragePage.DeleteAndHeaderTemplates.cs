/*
 * Builds two garage list templates in code: a right-aligned delete button and a group header. The
 * header has a title bound to the group key and a sort button. Resource lookups go through
 * LookupStaticResource, which checks the page's own dictionary before the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
	/// <summary>
	/// Page that gives a list of vehicles in users' garages
	/// </summary>
	public partial class GaragePage : BaseContentPage
	{
		/// <summary>
		/// Template holding a bold delete button
		/// </summary>
		private DataTemplate CreateDeleteButtonTemplate()
		{
			// The factory runs each time the template is used, so every use gets its own button.
			return new DataTemplate(() =>
			{
				var deleteButton = new Button
				{
					Margin = new Thickness(0, 0, 10, 0),
					Text = "Delete",
					FontAttributes = FontAttributes.Bold,
					TextColor = (Color)LookupStaticResource("StatusRed"),
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.End,
					BackgroundColor = Color.Transparent
				};
				return deleteButton;
			});
		}

		/// <summary>
		/// Template for a group header with its title and a sort button
		/// </summary>
		private DataTemplate CreateGroupHeaderTemplate()
		{
			return new DataTemplate(() =>
			{
				var headerLayout = new StackLayout
				{
					BackgroundColor = Color.FromHex("#00314C"),
					Orientation = StackOrientation.Horizontal
				};

				var titleLabel = new Label
				{
					TextColor = Color.White,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					FontAttributes = FontAttributes.Bold,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					Margin = new Thickness(5, 0, 0, 0)
				};
				// "Key" is the group's key, so each header shows the value its items were grouped
				// by.
				titleLabel.SetBinding(Label.TextProperty, "Key");
				headerLayout.Children.Add(titleLabel);

				var sortButton = new Button
				{
					Margin = new Thickness(0, 0, 5, 0),
					Text = "\uF141",
					FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
					FontFamily = "FontAwesomeSolid",
					TextColor = Color.White,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = Color.Transparent
				};
				// Each header created subscribes to the same handler as the page's header sort
				// button, so both start the same sort.
				sortButton.Clicked += HandleDragAndDropSortTapped;
				headerLayout.Children.Add(sortButton);

				return new ViewCell { View = headerLayout };
			});
		}

		/// <summary>
		/// Page resources are checked before application resources, so a page entry overrides an
		/// application entry with the same key. The method returns null when neither dictionary has
		/// the key.
		/// </summary>
		private object LookupStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var pageValue))
				return pageValue;

			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
				return appValue;

			return null;
		}
	}
}
