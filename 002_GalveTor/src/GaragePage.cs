/*
 * Builds a right-swipe template in code. The template is a four-column grid: a stack of eight
 * reminder tabs sits in the first column, followed by three tappable action labels. Nothing uses
 * event handlers; all behaviour is set through bindings. The grid's background colour, the first
 * column's width and the tap commands bind to properties on the page itself. Reminder text,
 * reminder colours and the command parameter bind to the row's binding context. Colours and
 * converters come from FindResource, so every key it is given must exist before the template is
 * built.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GalveTor
{
    public partial class GaragePage : BaseContentPage
    {
            private const string PageName = "GaragePageXaml";
            /// <summary>
            /// Number of stacked reminder tabs. Each index from 1 to this value is appended to the
            /// reminder binding paths, so raising it needs matching CustomReminderText and
            /// CustomReminderDueDate properties.
            /// </summary>
            private const int ReminderTabCount = 8;
            /// <summary>
            /// Read from the row's binding context and passed as the parameter of every tap
            /// command, so each action receives that row's registration.
            /// </summary>
            private const string RegistrationPath = "VehicleDetails.Registration";

            /// <summary>
            /// Returns the grid as object, with the reminder stack in column 0 and the three action
            /// labels in columns 1 to 3.
            /// </summary>
            private object CreateRightSwipeTemplate()
            {
                // Used as the explicit binding source so page-level properties and commands
                // resolve against the page rather than the row item.
                var page = this;

                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill
                };
                grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SwipeBackgroundColour", source: page));

                var reminderColumn = new ColumnDefinition();
                // Only this column's width is bindable. The other three are fixed at 60 each, so
                // the grid is CustomReminderColumnWidth plus 180 wide.
                reminderColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("CustomReminderColumnWidth", source: page));
                grid.ColumnDefinitions.Add(reminderColumn);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var reminderTabs = new StackLayout { Spacing = 2 };
                // A margin is set only on iOS and Android; any other platform keeps the default
                // zero margin.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        reminderTabs.Margin = new Thickness(-10, 5, 0, 0);
                        break;
                    case Device.Android:
                        reminderTabs.Margin = new Thickness(-15, 5, 0, 0);
                        break;
                }
                // A single tap recognizer on the whole stack means a tap on any tab runs the same
                // command with the row's registration.
                AddTapCommand(reminderTabs, page, "TapCustomReminderTabs");
                // Runs from 1 through ReminderTabCount inclusive, adding tabs 1 to 8 top to
                // bottom.
                for (var number = 1; number <= ReminderTabCount; number++)
                {
                    reminderTabs.Children.Add(CreateReminderTab(number));
                }
                // No column is set, so the stack lands in column 0, the bindable-width column.
                grid.Children.Add(reminderTabs);

                // FindResource throws if "VSBlue" is in neither resource dictionary, which aborts
                // building the whole template.
                var moreLabel = new Label
                {
                    BackgroundColor = (Color)FindResource("VSBlue"),
                    Text = "\uF141",
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    FontFamily = "FontAwesomeProRegular",
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(moreLabel, 1);
                AddTapCommand(moreLabel, page, "ContextMenuMore");
                grid.Children.Add(moreLabel);

                var sellLabel = new Label
                {
                    BackgroundColor = (Color)FindResource("VSGreen"),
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
                AddTapCommand(sellLabel, page, "SellVehicleCommand");
                grid.Children.Add(sellLabel);

                var deleteLabel = new Label
                {
                    BackgroundColor = (Color)FindResource("StatusRed"),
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
                AddTapCommand(deleteLabel, page, "ContextMenuDelete");
                grid.Children.Add(deleteLabel);

                return grid;
            }

            private Frame CreateReminderTab(int number)
            {
                // Shared by the background and text colour bindings so both converters read the
                // same due date; for example, number 3 yields
                // PVD.CustomReminderData.CustomReminderDueDate3.
                var dueDatePath = "PVD.CustomReminderData.CustomReminderDueDate" + number;

                var frame = new Frame
                {
                    CornerRadius = 3f,
                    Padding = new Thickness(0),
                    HasShadow = false
                };
                // No source is given, so this resolves against the tab's inherited binding
                // context, the row item.
                frame.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding(dueDatePath, converter: (IValueConverter)FindResource("GarageTabBackgroundColour")));

                var label = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold
                };
                label.SetBinding(Label.TextProperty,
                    new Binding("PVD.CustomReminderData.CustomReminderText" + number, converter: (IValueConverter)FindResource("GarageCustomReminderText")));
                label.SetBinding(Label.TextColorProperty,
                    new Binding(dueDatePath, converter: (IValueConverter)FindResource("GarageTabTextColour")));

                frame.Content = label;
                return frame;
            }

            /// <summary>
            /// The command comes from commandPath on the page, while the parameter comes from
            /// RegistrationPath on the view's own binding context.
            /// </summary>
            private static void AddTapCommand(View view, object page, string commandPath)
            {
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: page));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(RegistrationPath));
                view.GestureRecognizers.Add(tap);
            }

            private object FindResource(string key)
            {
                // Page resources take precedence over application resources with the same key; a
                // null page dictionary goes straight to the application lookup.
                if (Resources != null && Resources.TryGetValue(key, out var resource))
                    return resource;
                if (Application.Current.Resources.TryGetValue(key, out var applicationResource))
                    return applicationResource;
                // There is no fallback value; a key missing from both dictionaries ends
                // construction with this exception.
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
    }
}
