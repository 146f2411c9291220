/*
 * Builds the MOT history page in code. Converters and chart card templates go into the page
 * resources. Below them it stacks a status bar, a title, a bound registration plate, a tap hint, a
 * "No MOT Data" warning and the MOT list. The list's header holds the insights carousel and its
 * footer holds the booking button. Static fields hold the list, carousel and indicator of the most
 * recently built page.
 */
using System;
using GalveTor.Controls;
using GalveTor.Converters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class MotHistoryPage : BaseContentPage
    {
        #region fields

        public static ListView MotListView;

        public static Xamarin.Forms.CarouselView MotStatsCarouselView;
        public static IndicatorView indicatorView;
        public static MotHistoryPage MotHistoryPageXaml;

        #endregion

        #region methods

        private void InitializeComponent()
        {
            MotHistoryPageXaml = this;

            Title = "MOT History";
            IconImageSource = "mot.png";

            var numberPlateColour = new NumberPlateColour();
            var converters = new ResourceDictionary
            {
                { "NumberPlateColour", numberPlateColour },
                { "MotColour", new MotDataColourConverter() },
                { "MotGradientColour", new MotDataGradientColourConverter() },
                { "MotStatus", new MotDataStatusConverter() }
            };
            Resources.Add(converters);

            var viewOneTemplate = new DataTemplate(LoadViewOneTemplate);
            Resources.Add("ViewOneTemplate", viewOneTemplate);
            var viewTwoTemplate = new DataTemplate(LoadViewTwoTemplate);
            Resources.Add("ViewTwoTemplate", viewTwoTemplate);
            var viewThreeTemplate = new DataTemplate(LoadViewThreeTemplate);
            Resources.Add("ViewThreeTemplate", viewThreeTemplate);
            var viewFourTemplate = new DataTemplate(LoadViewFourTemplate);
            Resources.Add("ViewFourTemplate", viewFourTemplate);
            var viewFiveTemplate = new DataTemplate(LoadViewFiveTemplate);
            Resources.Add("ViewFiveTemplate", viewFiveTemplate);
            var viewSixTemplate = new DataTemplate(LoadViewSixTemplate);
            Resources.Add("ViewSixTemplate", viewSixTemplate);
            var viewEmptyTemplate = new DataTemplate(LoadViewEmptyTemplate);
            Resources.Add("ViewEmptyTemplate", viewEmptyTemplate);

            var chartDataTemplateSelector = new ChartDataTemplateSelector
            {
                ViewOneTemplate = viewOneTemplate,
                ViewTwoTemplate = viewTwoTemplate,
                ViewThreeTemplate = viewThreeTemplate,
                ViewEmptyTemplate = viewEmptyTemplate,
                ViewFourTemplate = viewFourTemplate
            };
            Resources.Add("chartDataTemplateSelector", chartDataTemplateSelector);

            var pageLayout = new StackLayout
            {
                BackgroundColor = Color.FromHex("#EDEFF0")
            };

            pageLayout.Children.Add(new StatusBar());

            var titleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center
            };
            titleLayout.Children.Add(new Image
            {
                Source = GetResourceImage("GalveTor.Resources.Images.General.mot.png"),
                IsOpaque = true,
                Aspect = Aspect.AspectFit,
                HeightRequest = 25
            });
            titleLayout.Children.Add(new Label
            {
                Text = "MOT History",
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            });
            pageLayout.Children.Add(titleLayout);

            var registrationPlate = new PageRegistrationPlate();
            registrationPlate.SetBinding(PageRegistrationPlate.RegistrationProperty, "Vdm.VehicleDetails.Registration");
            registrationPlate.SetBinding(PageRegistrationPlate.IsInGarageProperty, "IsInGarage");
            registrationPlate.SetBinding(PageRegistrationPlate.IsInArchiveProperty, "IsInArchive");
            registrationPlate.SetBinding(PageRegistrationPlate.PlateColourProperty, new Binding("Vdm", converter: numberPlateColour));
            var registrationTap = new TapGestureRecognizer();
            registrationTap.Tapped += HandleRegTapped;
            registrationPlate.GestureRecognizers.Add(registrationTap);
            pageLayout.Children.Add(registrationPlate);

            var tapTextLabel = new Label
            {
                Text = "Tap reg to add vehicle to garage!",
                FontAttributes = FontAttributes.Italic,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            };
            tapTextLabel.SetBinding(VisualElement.IsVisibleProperty, "TapTextIsVisible");
            pageLayout.Children.Add(tapTextLabel);

            var warningLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            warningLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplayWarningMessage");
            warningLayout.Children.Add(new Image
            {
                Source = GetResourceImage("GalveTor.Resources.Images.General.warning.png"),
                IsOpaque = true
            });
            warningLayout.Children.Add(new Label
            {
                Text = "No MOT Data",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            });
            warningLayout.Children.Add(new Label
            {
                Text = "No data received from\nDVSA for this registration\n",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            });
            var checkOnlineButton = new Button
            {
                Style = (Style)Application.Current.Resources["VsButton"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                BackgroundColor = Color.White,
                Text = "Check Online",
                TextColor = Color.FromHex("#0076FF")
            };
            checkOnlineButton.Clicked += CheckOnline;
            warningLayout.Children.Add(checkOnlineButton);
            pageLayout.Children.Add(warningLayout);

            MotListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 55,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent
            };
            MotListView.SetBinding(VisualElement.IsVisibleProperty, "DisplayData");
            MotListView.SetBinding(ListView.ItemsSourceProperty, "Vdm.VehicleMotData");
            MotListView.ItemSelected += ViewMotDetails;

            var headerLayout = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Spacing = 0,
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, 0, 0, 5) : new Thickness(0)
            };

            var insightsFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["VsFrame"],
                Margin = new Thickness(0, 0, 0, 1),
                BackgroundColor = Color.FromHex("#286577"),
                Padding = new Thickness(5, 12, 10, 12),
                Background = new LinearGradientBrush
                {
                    EndPoint = new Point(1, 0),
                    GradientStops =
                    {
                        new GradientStop(Color.FromHex("#0A3644"), 0f),
                        new GradientStop(Color.FromHex("#286577"), 1f)
                    }
                }
            };

            var insightsLayout = new StackLayout();

            var insightsGrid = new Grid
            {
                Margin = new Thickness(5, 0, 0, 0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(25) }
                }
            };
            var insightsTap = new TapGestureRecognizer();
            insightsTap.Tapped += OnTappedMotInsights;
            insightsGrid.GestureRecognizers.Add(insightsTap);

            var insightsTitleLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span
                        {
                            Text = "\uF200",
                            FontFamily = "FontAwesomeProSolid",
                            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                            TextColor = Color.White
                        },
                        new Span
                        {
                            Text = " MOT Data Insights",
                            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Color.White
                        }
                    }
                }
            };
            insightsGrid.Children.Add(insightsTitleLabel, 0, 0);

            var insightsCaretLabel = new Label
            {
                Text = "\uF330",
                FontFamily = "FontAwesomeProSolid",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End
            };
            insightsCaretLabel.SetBinding(VisualElement.RotationProperty, "MotInsightsCaretRotation");
            insightsGrid.Children.Add(insightsCaretLabel, 1, 0);

            insightsLayout.Children.Add(insightsGrid);

            var insightsContentLayout = new StackLayout();
            insightsContentLayout.SetBinding(VisualElement.IsVisibleProperty, "MOTDataInsights");

            indicatorView = new IndicatorView
            {
                IndicatorColor = Color.White,
                IndicatorsShape = IndicatorShape.Circle,
                SelectedIndicatorColor = Color.DarkOrange,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IndicatorSize = 8
            };

            MotStatsCarouselView = new Xamarin.Forms.CarouselView
            {
                ItemTemplate = chartDataTemplateSelector,
                IsScrollAnimated = false,
                HeightRequest = 380,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                PeekAreaInsets = new Thickness(15),
                IndicatorView = indicatorView,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
                {
                    ItemSpacing = 5,
                    SnapPointsType = SnapPointsType.None,
                    SnapPointsAlignment = SnapPointsAlignment.Center
                }
            };
            insightsContentLayout.Children.Add(MotStatsCarouselView);

            var indicatorLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 5)
            };
            indicatorLayout.Children.Add(indicatorView);
            insightsContentLayout.Children.Add(indicatorLayout);

            insightsLayout.Children.Add(insightsContentLayout);
            insightsFrame.Content = insightsLayout;
            headerLayout.Children.Add(insightsFrame);
            MotListView.Header = headerLayout;

            MotListView.ItemTemplate = new DataTemplate(LoadMotItemTemplate);

            var footerLayout = new StackLayout();
            var bookButton = new Button
            {
                Style = (Style)Application.Current.Resources["VsButton"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                Margin = new Thickness(0, 10, 0, 10),
                Padding = new Thickness(15, 5, 15, 5),
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.FromHex("#0B6FC7"),
                Text = "Book MOT / Service",
                TextColor = Color.White,
                ImageSource = new FontImageSource
                {
                    FontFamily = "FontAwesomeSolid",
                    Glyph = "\uF0AD",
                    Size = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    Color = Color.White
                }
            };
            bookButton.Clicked += OnBookMOTServiceTapped;
            footerLayout.Children.Add(bookButton);
            MotListView.Footer = footerLayout;

            pageLayout.Children.Add(MotListView);

            Content = pageLayout;
        }

        private object LoadViewOneTemplate() => LoadMotSummaryView();
        private object LoadViewTwoTemplate() => CreateFailureSummaryTemplate().CreateContent();
        private object LoadViewThreeTemplate() => CreateAdvisoriesTemplate().CreateContent();
        private object LoadViewFourTemplate() => CreateSecondTemplate().CreateContent();
        private object LoadViewFiveTemplate() => CreateThirdTemplate().CreateContent();
        private object LoadViewSixTemplate() => CreateFourthTemplate().CreateContent();
        private object LoadViewEmptyTemplate() => CreateFifthTemplate().CreateContent();
        private object LoadMotItemTemplate() => new MotHistoryItemTemplate().LoadDataTemplate();

        /// <summary>
        /// Resolves an embedded resource ID through ImageResourceExtension, passing no service
        /// provider.
        /// </summary>
        private static ImageSource GetResourceImage(string resourceId)
        {
            return (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = resourceId }).ProvideValue(null);
        }

        #endregion
    }
}
