/*
 * Builds the home page view tree in code: an account header, stacked logo images, a hidden premium
 * label, a number-plate registration entry between ANPR and history buttons, then Search and My
 * Garage buttons, all inside a scroll view.
 */
using GalveTor.Behaviours;
using GalveTor.Controls;
using GalveTor.Converters;
using GalveTor.CustomRenderers;
using GalveTor.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class HomePage : CustomKeyboardPage
    {
        private HomePage HomePageXaml;
        private StackLayout MainView;
        private Controls.StatusBar StatusBar;
        private Label ProfileImage;
        private Image ImageLogo;
        private Image ImageLogoLights;
        private Label PremiumTopText;
        private CustomEntry VehicleRegText;
        private Button SearchButton;
        private Button MyGarageButton;

        private void InitializeComponent()
        {
            var greyBackground = new Color(0.9607843160629272d, 0.9607843160629272d, 0.9607843160629272d, 1d);
            var faintBorder = new Color(0d, 0d, 0d, 0.05098039284348488d);
            var plateBlue = new Color(0.06666667014360428d, 0.25882354378700256d, 0.5607843399047852d, 1d);
            var plateYellow = new Color(0.9882352948188782d, 0.8509804010391235d, 0.0117647061124444d, 1d);
            var isAndroid = Device.RuntimePlatform == Device.Android;
            var isIOS = Device.RuntimePlatform == Device.iOS;

            HomePageXaml = this;
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = Color.White;

            MainView = new StackLayout
            {
                Padding = new Thickness(0d, 0d, 0d, 20d)
            };

            StatusBar = new Controls.StatusBar();
            MainView.Children.Add(StatusBar);

            // Header with the account shortcuts and the info button
            var headerLayout = new StackLayout
            {
                Spacing = 0d,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical
            };

            var accountLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Spacing = 2d,
                Margin = isAndroid ? new Thickness(10d, 5d, 0d, 0d) : isIOS ? new Thickness(5d, 5d, 0d, 0d) : new Thickness()
            };
            var profileTap = new TapGestureRecognizer();
            profileTap.Tapped += ProfileButtonClicked;
            accountLayout.GestureRecognizers.Add(profileTap);

            ProfileImage = new Label
            {
                FontSize = 30d,
                Text = "\uF007",
                FontFamily = "FontAwesomeSolid",
                TextColor = (Color)Application.Current.Resources["VSGreen"],
                HorizontalOptions = LayoutOptions.Center
            };
            accountLayout.Children.Add(ProfileImage);

            var logInFrame = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["VSGreen"],
                Padding = new Thickness(2d, 1d, 2d, 1d),
                CornerRadius = 5f,
                HasShadow = false
            };
            logInFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("LogInPromptVisible"));
            logInFrame.Content = new Label
            {
                Text = "Log in",
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            accountLayout.Children.Add(logInFrame);

            var myAccountFrame = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["VSBlue"],
                Padding = new Thickness(2d, 1d, 2d, 1d),
                CornerRadius = 5f,
                HasShadow = false
            };
            myAccountFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("MyProfileVisible"));
            myAccountFrame.Content = new Label
            {
                Text = "My Account",
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            accountLayout.Children.Add(myAccountFrame);
            headerLayout.Children.Add(accountLayout);

            var infoButton = new Button
            {
                Text = "\uF05A",
                FontSize = 34d,
                FontFamily = "FontAwesomeSolid",
                TextColor = (Color)Application.Current.Resources["VSBlue"],
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Margin = isAndroid ? new Thickness(0d, 5d, 0d, 0d) : isIOS ? new Thickness(0d, 0d, 10d, 0d) : new Thickness(),
                Padding = isAndroid ? new Thickness(35d, 0d, 0d, 0d) : new Thickness()
            };
            infoButton.Clicked += InfoButtonClicked;
            headerLayout.Children.Add(infoButton);
            MainView.Children.Add(headerLayout);

            // Logo
            var logoGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };
            var logoTap = new TapGestureRecognizer();
            logoTap.Tapped += ImageTapped;
            logoGrid.GestureRecognizers.Add(logoTap);
            logoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d, GridUnitType.Star) });
            logoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200d) });

            ImageLogo = new Image
            {
                Source = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = "GalveTor.Resources.Images.Branding.vs_logo.png" }).ProvideValue(null),
                IsOpaque = true,
                Opacity = 0d
            };
            Grid.SetColumn(ImageLogo, 0);
            Grid.SetRow(ImageLogo, 0);
            logoGrid.Children.Add(ImageLogo);

            ImageLogoLights = new Image
            {
                Source = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = "GalveTor.Resources.Images.Branding.vs_logo_lights.png" }).ProvideValue(null),
                IsOpaque = true,
                Opacity = 0d
            };
            Grid.SetColumn(ImageLogoLights, 0);
            Grid.SetRow(ImageLogoLights, 0);
            logoGrid.Children.Add(ImageLogoLights);
            MainView.Children.Add(logoGrid);

            PremiumTopText = new Label
            {
                Text = "- P R E M I U M -",
                TextColor = (Color)Application.Current.Resources["StatusGreen"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                IsVisible = false
            };
            MainView.Children.Add(PremiumTopText);

            // Registration search area
            var searchGrid = new Grid
            {
                RowSpacing = 15d,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d, GridUnitType.Star) });
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d, GridUnitType.Star) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200d) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });

            var anprButton = new Button
            {
                CornerRadius = 25,
                HeightRequest = 50d,
                BorderWidth = 1d,
                BorderColor = faintBorder,
                WidthRequest = 50d,
                Text = "ANPR",
                FontSize = 8d,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, -1d),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = greyBackground,
                ImageSource = new FontImageSource
                {
                    FontFamily = "FontAwesomeProRegular",
                    Glyph = "\uF030",
                    Size = 25d,
                    Color = Color.Black
                },
                Padding = isAndroid ? new Thickness(0d, 12d, 0d, 0d) : new Thickness()
            };
            Grid.SetRow(anprButton, 0);
            Grid.SetColumn(anprButton, 0);
            var longPressBehaviour = new LongPressBehaviour();
            longPressBehaviour.SetBinding(LongPressBehaviour.LongPressCommandProperty, new Binding("ANPRLongPressCommand"));
            longPressBehaviour.SetBinding(LongPressBehaviour.ShortPressCommandProperty, new Binding("ANPRShortPressCommand"));
            anprButton.Behaviors.Add(longPressBehaviour);
            searchGrid.Children.Add(anprButton);

            var plateGrid = new Grid
            {
                ColumnSpacing = 0d,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(plateGrid, 0);
            Grid.SetColumn(plateGrid, 1);
            plateGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50d) });
            plateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20d) });
            plateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2d) });
            plateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(180d) });

            var plateBackground = new Frame
            {
                BackgroundColor = plateYellow,
                CornerRadius = 5f,
                HasShadow = true
            };
            Grid.SetRow(plateBackground, 0);
            Grid.SetColumn(plateBackground, 0);
            Grid.SetColumnSpan(plateBackground, 3);
            plateGrid.Children.Add(plateBackground);

            var plateBand = new Frame
            {
                BackgroundColor = plateBlue,
                Margin = new Thickness(0d),
                CornerRadius = 4f,
                HasShadow = false
            };
            Grid.SetRow(plateBand, 0);
            Grid.SetColumn(plateBand, 0);
            Grid.SetColumnSpan(plateBand, 2);
            plateGrid.Children.Add(plateBand);

            var plateBandEdge = new BoxView
            {
                BackgroundColor = plateBlue,
                Margin = new Thickness(-1d, 0d, 0d, 0d),
                CornerRadius = new CornerRadius(0d),
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(plateBandEdge, 0);
            Grid.SetColumn(plateBandEdge, 1);
            plateGrid.Children.Add(plateBandEdge);

            VehicleRegText = new CustomEntry
            {
                ReturnType = ReturnType.Search,
                FontFamily = "UKNumberPlate",
                Margin = new Thickness(2d, 2d, 2d, 2d),
                FontSize = 28d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Placeholder = "ENTER REG",
                WidthRequest = 180d,
                Keyboard = Keyboard.Text,
                TextColor = Color.Black
            };
            Grid.SetRow(VehicleRegText, 0);
            Grid.SetColumn(VehicleRegText, 2);
            VehicleRegText.SetValue(CustomEntry.HasBorderProperty, false);
            VehicleRegText.SetValue(CustomEntry.BackgroundColourProperty, Color.Transparent);
            VehicleRegText.SetBinding(Entry.TextProperty, new Binding("FormattedVehicleReg"));
            VehicleRegText.Completed += VehicleRegEntryComplete;
            VehicleRegText.TextChanged += FormatVehicelReg;
            VehicleRegText.Focused += VehicleRegText_Focused;
            VehicleRegText.Unfocused += VehicleRegText_Focused;
            VehicleRegText.Effects.Add(new BorderlessEntryEffect());
            plateGrid.Children.Add(VehicleRegText);

            var countryLabel = new Label
            {
                Margin = new Thickness(1d, 10d, 0d, 4d),
                Text = "UK",
                FontSize = 10d,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(countryLabel, 0);
            Grid.SetColumn(countryLabel, 0);
            plateGrid.Children.Add(countryLabel);
            searchGrid.Children.Add(plateGrid);

            var historyButton = new Button
            {
                BorderWidth = 1d,
                BorderColor = faintBorder,
                CornerRadius = 25,
                HeightRequest = 50d,
                WidthRequest = 50d,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = greyBackground,
                ImageSource = new FontImageSource
                {
                    FontFamily = "FontAwesomeProRegular",
                    Glyph = "\uF1DA",
                    Size = 25d,
                    Color = Color.Black
                }
            };
            historyButton.Clicked += HistoryButtonClicked;
            Grid.SetRow(historyButton, 0);
            Grid.SetColumn(historyButton, 2);
            searchGrid.Children.Add(historyButton);

            SearchButton = new Button
            {
                CornerRadius = 20,
                TextTransform = TextTransform.None,
                Text = "Search",
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                BorderColor = faintBorder,
                BorderWidth = 1d,
                WidthRequest = 200d,
                BackgroundColor = greyBackground,
                TextColor = (Color)Application.Current.Resources["RoyalBlue"]
            };
            Grid.SetRow(SearchButton, 1);
            Grid.SetColumn(SearchButton, 1);
            SearchButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("SearchBtnIsValid"));
            SearchButton.Clicked += SearchButtonClickedWrapper;
            searchGrid.Children.Add(SearchButton);
            MainView.Children.Add(searchGrid);

            MyGarageButton = new Button
            {
                Style = (Style)Application.Current.Resources["VsButton"],
                WidthRequest = 200d,
                Margin = new Thickness(0d),
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 0d),
                Padding = new Thickness(20d, 5d, 20d, 5d),
                BorderWidth = 1d,
                BorderColor = faintBorder,
                FontAttributes = FontAttributes.None,
                BackgroundColor = greyBackground,
                Text = " My Garage",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                TextColor = Color.Black,
                ImageSource = new FontImageSource
                {
                    FontFamily = "FontAwesomeSolid",
                    Glyph = "\uF494",
                    Size = Device.GetNamedSize(NamedSize.Large, typeof(FontImageSource)),
                    Color = Color.Black
                }
            };
            MyGarageButton.Clicked += GarageButtonClicked;
            MyGarageButton.Focused += VehicleRegText_Focused;
            MyGarageButton.Unfocused += VehicleRegText_Focused;
            MainView.Children.Add(MyGarageButton);

            var scrollView = new ScrollView
            {
                Content = MainView
            };
            Content = scrollView;
        }
    }
}
