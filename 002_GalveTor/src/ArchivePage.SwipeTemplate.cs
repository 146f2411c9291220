/*
 * Builds, in code, the swipe view behind an archived vehicle row. It is a grid with one column of
 * eight custom-reminder tabs, then More, Sell and Delete cells. Bindings that name archivePage as
 * their source read page properties and commands. Bindings with no source resolve against the
 * row's vehicle, so each tap sends the page a command together with that row's registration.
 * Resources come from FindTemplateResource, which tries the page and then the application.
 */
using Xamarin.Forms;

namespace GalveTor
{
    public partial class ArchivePage
    {
        // Swipe view shown behind an archived vehicle row: custom reminder tabs, more, sell and delete
        internal object LoadDataTemplate()
        {
            // The page, found by its XAML name, is the source for every page-level binding below.
            // The template's own binding context is the row item, so it cannot reach these page
            // properties.
            var archivePage = FindByName("ArchivePageXaml");

            var grid = new Grid
            {
                ColumnSpacing = 1,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };
            // The background colour comes from the page rather than the row, so all rows share the
            // colour that SwipeBackgroundColour gives.
            grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SwipeBackgroundColour", source: archivePage));

            var reminderColumn = new ColumnDefinition();
            // Only the first column's width is bound, so the page can widen or collapse the
            // reminder tabs. The three action columns are fixed at 60 units each, 180 in all.
            reminderColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("CustomReminderColumnWidth", source: archivePage));
            grid.ColumnDefinitions.Add(reminderColumn);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            // A single star row makes every cell fill the full height of the swipe view.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Custom reminder tabs
            var reminderTabs = new StackLayout
            {
                Spacing = 2,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(-10, 5, 0, 0)
                    : Device.RuntimePlatform == Device.Android ? new Thickness(-15, 5, 0, 0)
                    : default(Thickness)
            };
            // The tap sits on the whole stack rather than on each tab, so a tap on any of the
            // eight tabs sends TapReminderTabs with the same registration.
            reminderTabs.GestureRecognizers.Add(CreateTemplateTap("TapReminderTabs", archivePage));

            // FindTemplateResource returns null for a missing key. A binding with a null converter
            // passes the bound value through unchanged, so a missing converter changes what is
            // shown without throwing.
            var tabBackgroundConverter = (IValueConverter)FindTemplateResource("GarageTabBackgroundColour");
            var tabTextConverter = (IValueConverter)FindTemplateResource("GarageCustomReminderText");
            var tabTextColourConverter = (IValueConverter)FindTemplateResource("GarageTabTextColour");

            // Builds tabs 1 through 8 from numbered properties. For example, reminder 3 binds to
            // CustomReminderText3 and CustomReminderDueDate3 under PVD.CustomReminderData.
            for (int reminder = 1; reminder <= 8; reminder++)
            {
                string dueDatePath = "PVD.CustomReminderData.CustomReminderDueDate" + reminder;

                var tabText = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold
                };
                // These bindings have no source, so they read the row's own data.
                tabText.SetBinding(Label.TextProperty, new Binding("PVD.CustomReminderData.CustomReminderText" + reminder, converter: tabTextConverter));
                // The text colour and the tab background both come from the same due-date path
                // through different converters. A change to that date therefore updates both
                // together.
                tabText.SetBinding(Label.TextColorProperty, new Binding(dueDatePath, converter: tabTextColourConverter));

                var tab = new Frame
                {
                    CornerRadius = 3,
                    Padding = 0,
                    HasShadow = false,
                    Content = tabText
                };
                tab.SetBinding(VisualElement.BackgroundColorProperty, new Binding(dueDatePath, converter: tabBackgroundConverter));

                reminderTabs.Children.Add(tab);
            }

            // No column is set, so the tabs sit in column 0, the column whose width is bound.
            grid.Children.Add(reminderTabs);

            // More
            var moreLabel = new Label
            {
                BackgroundColor = (Color)FindTemplateResource("VSBlue"),
                Text = "\uF105",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontFamily = "FontAwesomeProRegular",
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Columns 1, 2 and 3 hold More, Sell and Delete in that order. Each of them matches
            // one fixed 60-unit column.
            Grid.SetColumn(moreLabel, 1);
            moreLabel.GestureRecognizers.Add(CreateTemplateTap("ContextMenuMore", archivePage));
            grid.Children.Add(moreLabel);

            // Sell
            var sellLabel = new Label
            {
                BackgroundColor = (Color)FindTemplateResource("VSGreen"),
                Text = "Sell",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(sellLabel, 2);
            sellLabel.GestureRecognizers.Add(CreateTemplateTap("SellVehicleCommand", archivePage));
            grid.Children.Add(sellLabel);

            // Delete
            var deleteLabel = new Label
            {
                BackgroundColor = (Color)FindTemplateResource("StatusRed"),
                Text = "\uF2ED",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontFamily = "FontAwesomeSolid",
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(deleteLabel, 3);
            deleteLabel.GestureRecognizers.Add(CreateTemplateTap("ContextMenuDelete", archivePage));
            grid.Children.Add(deleteLabel);

            return grid;
        }

        // Tap bound to a command on the page, passing the vehicle registration
        private static TapGestureRecognizer CreateTemplateTap(string commandPath, object commandSource)
        {
            var tap = new TapGestureRecognizer();
            // The command is read from the page, because the row item does not carry these
            // commands.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: commandSource));
            // The parameter binding has no source, so it resolves against the tapped row and hands
            // the command that row's registration.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("VehicleDetails.Registration"));
            return tap;
        }

        /// <summary>
        /// The page's dictionary is searched first, so a page resource overrides an application
        /// resource with the same key.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;

            // Both Application.Current and its dictionary are checked here, and a miss returns
            // null rather than throwing.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }
    }
}
