/*
 * Builds the whole garage page in code. InitializeComponent registers converters and row templates
 * in a new page resource dictionary, because the row templates look those converters up by key. It
 * then builds a header, status labels, empty and archive messages, a search bar, a grouped and
 * swipeable list inside a pull-to-refresh view, and a premium button. Visibility and content come
 * from bindings to the page's BindingContext. The page's own ExpandedView flag drives the row
 * height.
 */
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using System;
using GalveTor.Controls;
using GalveTor.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    /// <summary>
    /// View for the user's garage SummaryDetails, which displays all the vehicles in the user's garage, in table format.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GaragePage : BaseContentPage
    {
        /// <summary>
        /// These fields keep references to the controls and templates built in InitializeComponent,
        /// so the page's other code can reach them.
        /// </summary>
        private GaragePage GaragePageXaml;
        private DataTemplate BaseTemplate;
        private DataTemplate SortTemplate;
        private DataTemplate DragTemplate;
        private DataTemplate SelectItemTemplate;
        private DataTemplate FooterTemplate;
        private Button SortButton;
        private Label AutoBackupMessage;
        private Label RefreshLabel;
        private Label RefreshText;
        private SearchBar GarageSearchBar;
        private RefreshView PullToRefresh;
        private SfListView GarageList;
        /// <summary>
        /// The list reads this header template, which CreateGroupHeaderTemplate builds.
        /// </summary>
        private DataTemplate GroupHeaderTemplate;

        /// <summary>
        /// The assignment replaces any existing Resources with a fresh dictionary. Everything that
        /// the page-level converter and template lookups need must be added here.
        /// </summary>
        private void InitializeComponent()
        {
            GaragePageXaml = this;

            // Page resources
            var resources = new ResourceDictionary();
            Resources = resources;
            var rowHeight = new RowHeight();
            resources.Add("IsNotSORN", new IsNotSORN());
            resources.Add("IsSORN", new IsSORN());
            resources.Add("GarageTabBackgroundColour", new GarageTabBackgroundColour());
            resources.Add("GarageTabTextColour", new GarageTabTextColour());
            resources.Add("GarageMotBackgroundColour", new GarageMotBackgroundColour());
            resources.Add("GarageTaxBackgroundColour", new GarageTaxBackgroundColour());
            resources.Add("GarageCustomReminderText", new GarageCustomReminderText());
            resources.Add("MakeText", new MakeText());
            resources.Add("ModelText", new ModelText());
            resources.Add("NumberPlateColour", new NumberPlateColour());
            resources.Add("FirstPhotoConverterPath", new FirstPhotoConverterPath());
            resources.Add("DisplayImage", new DisplayImageConverter());
            resources.Add("DisplayImagePlaceholder", new DisplayImagePlaceholderConverter());
            resources.Add("DisplayNickname", new DisplayNicknameConverter());
            resources.Add("CustomPadding", new CustomPadding());
            resources.Add("DisplayCustomRemindersFull", new DisplayCustomRemindersFull());
            resources.Add("DisplayCustomRemindersPartial", new DisplayCustomRemindersPartial());
            resources.Add("RowHeight", rowHeight);
            resources.Add("GetOppositeBooleanValue", new GetOppositeBooleanValue());
            resources.Add("CustomFFImageLoadingKeyFactory", new CustomFFImageLoadingKeyFactory());

            BaseTemplate = new DataTemplate(CreateBaseTemplate);
            resources.Add("BaseTemplate", BaseTemplate);
            SortTemplate = new DataTemplate(CreateSortTemplate);
            resources.Add("SortTemplate", SortTemplate);
            DragTemplate = new DataTemplate(CreateDragTemplate);
            resources.Add("DragTemplate", DragTemplate);
            SelectItemTemplate = new DataTemplate(CreateSelectItemTemplate);
            resources.Add("SelectItemTemplate", SelectItemTemplate);
            FooterTemplate = new DataTemplate(CreateFooterTemplate);
            resources.Add("FooterTemplate", FooterTemplate);

            // Page settings
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = Color.FromRgb(237, 239, 240);
            IconImageSource = new FontImageSource
            {
                FontFamily = "FontAwesomeProSolid",
                Glyph = "\uF494",
                Size = 20
            };

            double smallLabelFont = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            double mediumLabelFont = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            double largeLabelFont = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            double mediumButtonFont = Device.GetNamedSize(NamedSize.Medium, typeof(Button));

            var mainLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            mainLayout.Children.Add(new StatusBar());

            // Header: menu button, title and sort button
            var headerGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions = { new RowDefinition { Height = 50 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 50 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 50 }
                }
            };

            var menuButton = new Button
            {
                Text = "\uF0C9",
                Padding = 0,
                TextColor = Color.Black,
                FontSize = mediumButtonFont,
                FontFamily = "FontAwesomeSolid",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            menuButton.Clicked += ToggleGarageNavigationDrawer;
            var menuFrame = CreateHeaderButtonFrame(menuButton);
            Grid.SetColumn(menuFrame, 0);
            Grid.SetRow(menuFrame, 0);
            headerGrid.Children.Add(menuFrame);

            var titleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span
                        {
                            Text = "\uF494",
                            FontFamily = "FontAwesomeSolid",
                            FontSize = largeLabelFont,
                            TextColor = Color.Black
                        },
                        new Span
                        {
                            Text = " My Garage",
                            FontSize = largeLabelFont,
                            TextColor = Color.Black,
                            FontAttributes = FontAttributes.Bold
                        }
                    }
                }
            };
            Grid.SetColumn(titleLabel, 1);
            Grid.SetRow(titleLabel, 0);
            headerGrid.Children.Add(titleLabel);

            SortButton = new Button
            {
                Padding = 0,
                Text = "\uF074",
                FontSize = mediumButtonFont,
                FontFamily = "FontAwesomeSolid",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            SortButton.SetBinding(VisualElement.IsEnabledProperty, "EnableSortButton");
            SortButton.Clicked += HandleDragAndDropSortTapped;
            var sortFrame = CreateHeaderButtonFrame(SortButton);
            Grid.SetColumn(sortFrame, 2);
            Grid.SetRow(sortFrame, 0);
            headerGrid.Children.Add(sortFrame);

            mainLayout.Children.Add(headerGrid);

            // Status messages
            var statusLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0
            };
            statusLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplayGarageElements");

            AutoBackupMessage = new Label
            {
                Padding = new Thickness(0, 2, 0, 2),
                FontAttributes = FontAttributes.Bold,
                FontSize = smallLabelFont,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            AutoBackupMessage.SetBinding(Label.TextProperty, "AutoBackupMessageText");
            AutoBackupMessage.SetBinding(VisualElement.BackgroundColorProperty, "AutoBackupMessageBackgroundColor");
            AutoBackupMessage.SetBinding(VisualElement.IsVisibleProperty, "AutoBackupMessageVisible");
            statusLayout.Children.Add(AutoBackupMessage);

            RefreshLabel = new Label
            {
                Padding = new Thickness(0, 2, 0, 2),
                BackgroundColor = GetApplicationResource<Color>("StatusGreen"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = smallLabelFont,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            RefreshLabel.SetBinding(Label.TextProperty, "LastRefreshedString");
            RefreshLabel.SetBinding(VisualElement.IsVisibleProperty, "HaveRefreshTime");
            statusLayout.Children.Add(RefreshLabel);

            RefreshText = new Label
            {
                Padding = new Thickness(0, 4, 0, 4),
                Text = "Pull list down to update all vehicles or\nswipe left on vehicle for more options!",
                FontAttributes = FontAttributes.Italic,
                FontSize = smallLabelFont,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Red
            };
            RefreshText.SetBinding(VisualElement.IsVisibleProperty, "PromptRefresh");
            statusLayout.Children.Add(RefreshText);

            mainLayout.Children.Add(statusLayout);

            // Empty garage message
            var warningLayout = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
            warningLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplayWarningMessage");
            warningLayout.Children.Add(CreateWarningImage());
            warningLayout.Children.Add(CreateGarageEmptyLabel(largeLabelFont));
            warningLayout.Children.Add(new Label
            {
                Text = "Add vehicles after a search\nby tapping the vehicle reg",
                TextColor = Color.Black,
                FontSize = mediumLabelFont,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            });
            mainLayout.Children.Add(warningLayout);

            // Archived vehicles message
            var archiveLayout = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
            archiveLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplayArchiveMessage");
            archiveLayout.Children.Add(CreateWarningImage());
            archiveLayout.Children.Add(CreateGarageEmptyLabel(largeLabelFont));
            var archiveCountSpan = new Span { FontAttributes = FontAttributes.Bold };
            archiveCountSpan.SetBinding(Span.TextProperty, "ArchiveVehicleCount");
            archiveLayout.Children.Add(new Label
            {
                TextColor = Color.Black,
                FontSize = mediumLabelFont,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "You have " },
                        archiveCountSpan,
                        new Span { Text = " vehicles\nin your archive" }
                    }
                }
            });
            mainLayout.Children.Add(archiveLayout);

            mainLayout.Children.Add(new StackLayout { Margin = new Thickness(0, 0, 0, 0) });

            // Search
            GarageSearchBar = new SearchBar
            {
                Text = "",
                Placeholder = "Search...",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(SearchBar))
            };
            GarageSearchBar.Unfocused += Handle_Unfocused;
            GarageSearchBar.TextChanged += SearchBar_OnTextChanged;
            GarageSearchBar.SetBinding(VisualElement.IsVisibleProperty, "SearchBarVisible");
            mainLayout.Children.Add(GarageSearchBar);

            // Vehicle list
            PullToRefresh = new RefreshView
            {
                IsRefreshing = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            PullToRefresh.SetBinding(RefreshView.CommandProperty, "RefreshGrageCommand");
            PullToRefresh.SetBinding(VisualElement.IsVisibleProperty, "DisplayGarageElements");

            GarageList = new SfListView
            {
                GroupHeaderSize = 35,
                IsStickyGroupHeader = true,
                AllowSwiping = true,
                ItemSpacing = new Thickness(0, 1, 0, 0),
                ItemTemplate = BaseTemplate,
                DragItemTemplate = DragTemplate,
                DragStartMode = DragStartMode.None,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            GarageList.SetBinding(SfListView.ItemSizeProperty, new Binding("ExpandedView", converter: rowHeight));
            GarageList.SetBinding(SfListView.ItemsSourceProperty, "Vehicles");
            GarageList.SwipeStarted += ListViewSwipeStarted;
            GarageList.Swiping += ListViewSwiping;
            GarageList.SwipeReset += ListViewSwipeReset;
            GroupHeaderTemplate = CreateGroupHeaderTemplate();
            GarageList.GroupHeaderTemplate = GroupHeaderTemplate;
            GarageList.RightSwipeTemplate = new DataTemplate(CreateRightSwipeTemplate);
            PullToRefresh.Content = GarageList;
            mainLayout.Children.Add(PullToRefresh);

            // Premium upgrade
            var premiumLayout = new StackLayout();
            premiumLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplayData");
            var premiumButton = new Button
            {
                Margin = new Thickness(0, 10, 0, 10),
                Style = GetApplicationResource<Style>("VsButton"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = mediumButtonFont,
                BackgroundColor = GetApplicationResource<Color>("VSGreen"),
                Text = "View Premium Features",
                TextColor = Color.White
            };
            premiumButton.Clicked += ViewPremFeaturesClicked;
            premiumButton.SetBinding(VisualElement.IsVisibleProperty, "DisplayPremiumUpgradeButton");
            premiumLayout.Children.Add(premiumButton);
            mainLayout.Children.Add(premiumLayout);

            Content = mainLayout;
        }

        /// <summary>
        /// The frame is a 36-unit circle, since its corner radius is half its size, and it holds
        /// one header button.
        /// </summary>
        private static Frame CreateHeaderButtonFrame(View content)
        {
            var frame = new Frame
            {
                Padding = 0,
                BackgroundColor = Color.WhiteSmoke,
                BorderColor = Color.LightGray,
                HeightRequest = 36,
                WidthRequest = 36,
                CornerRadius = 18,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = content
            };
            // Both header buttons use this frame, so the DisplayData binding hides or shows them
            // together.
            frame.SetBinding(VisualElement.IsVisibleProperty, "DisplayData");
            return frame;
        }

        private static Image CreateWarningImage()
        {
            // The image is read from an embedded resource by its manifest name.
            var imageResource = new ImageResourceExtension { Source = "GalveTor.Resources.Images.General.warning.png" };
            return new Image
            {
                Source = (ImageSource)imageResource.ProvideValue(null),
                IsOpaque = true
            };
        }

        /// <summary>
        /// The empty-garage and archive messages share this heading.
        /// </summary>
        private static Label CreateGarageEmptyLabel(double fontSize)
        {
            return new Label
            {
                Text = "Garage Empty",
                TextColor = Color.Black,
                FontSize = fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
        }

        /// <summary>
        /// The indexer throws if the key is missing, and the cast throws if the value is not a T.
        /// </summary>
        private static T GetApplicationResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }
    }
}
