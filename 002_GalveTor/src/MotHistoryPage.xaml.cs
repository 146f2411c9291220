/*
 * Shows one vehicle's MOT test history as statistics, a pass/advise/fail pie chart and two bar
 * charts. A ViewVehicleDetailsEvent arriving through the hub sets Vdm. The handler then rebuilds
 * the chart data and series from Vdm.VehicleMotData, rebinds the carousel and announces every
 * computed property so bindings re-read it. The statistic getters are worked out afresh from
 * Vdm.VehicleMotData on each read, so they rely on Vdm having been set first. Tap handlers expand
 * the insights section, open a single test's details, or copy the registration and open a web
 * page.
 */
using PubSub;
using Syncfusion.SfChart.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MotHistoryPage : BaseContentPage
    {

        /// <summary>
        /// The carousel always holds the three fixed items 1, 2 and 3; InitialiseCaroselData
        /// rebinds MotStatsCarouselView to this collection each time a vehicle is loaded.
        /// </summary>
        private RangeObservableCollection<int> _MotStatsCarousel = new RangeObservableCollection<int> { 1, 2, 3 };
        public RangeObservableCollection<int> MotStatsCarousel
        {
            get
            {
                return _MotStatsCarousel;
            }
            set
            {
                SetField(ref _MotStatsCarousel, value);
            }
        }

        /// <summary>
        /// True only when a vehicle model is loaded and it has at least one MOT record; false while
        /// Vdm is still null.
        /// </summary>
        public bool DisplayData
        {
            get
            {
                if (Vdm != null)
                {
                    return Vdm.VehicleMotData.Count > 0;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The opposite of DisplayData once a vehicle is loaded, but also false while Vdm is null,
        /// so neither the data nor the warning is flagged before the first event.
        /// </summary>
        public bool DisplayWarningMessage
        {
            get
            {
                if (Vdm != null)
                {
                    return Vdm.VehicleMotData.Count == 0;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Expanded state of the insights section; OnTappedMotInsights toggles it and each newly
        /// loaded vehicle resets it to false.
        /// </summary>
        private bool _MOTDataInsights = false;
        public bool MOTDataInsights
        {
            get
            {
                return _MOTDataInsights;
            }
            set
            {
                SetField(ref _MOTDataInsights, value);
            }
        }

        /// <summary>
        /// 0 while the insights section is collapsed and 90 while it is expanded;
        /// OnTappedMotInsights reads this value to decide which way to toggle.
        /// </summary>
        private double _MotInsightsCaretRotation = 0;
        public double MotInsightsCaretRotation
        {
            get
            {
                return _MotInsightsCaretRotation;
            }
            set
            {
                SetField(ref _MotInsightsCaretRotation, value);
            }
        }

        private Thickness _MotInsightsMargin = new Thickness(0, 0, 0, 0);
        public Thickness MotInsightsMargin
        {
            get
            {
                return _MotInsightsMargin;
            }
            set
            {
                SetField(ref _MotInsightsMargin, value);
            }
        }

        int _TotalNumberOfMOTs = 0;
        /// <summary>
        /// The getter counts the records on each read, so it needs no notification of its own
        /// beyond the one raised after Vdm changes.
        /// </summary>
        public int TotalNumberOfMOTs
        {
            get
            {
                return Vdm.VehicleMotData.Count;
            }
            set
            {
                SetField(ref _TotalNumberOfMOTs, value);
            }
        }

        int _TotalNumberOfPassedMOTs = 0;
        public int TotalNumberOfPassedMOTs
        {
            // Counts passes with no advisories. Together with the advised and failed counts this
            // sorts each record into exactly one bucket: records (pass, 0 advisories), (pass, 2
            // advisories) and (fail) give 1, 1 and 1.
            get
            {
                int T = 0;

                foreach (MotData D in Vdm.VehicleMotData)
                {
                    if (D.TestResult && D.AdvisoryNoticeItems.Count == 0)
                    {
                        T++;
                    }
                }

                return T;
            }
            set
            {
                SetField(ref _TotalNumberOfPassedMOTs, value);
            }
        }

        int _TotalNumberOfAdvisedMOTs = 0;
        public int TotalNumberOfAdvisedMOTs
        {
            // Counts passes that carry at least one advisory item; failed tests with advisories
            // are not counted here.
            get
            {
                int T = 0;

                foreach (MotData D in Vdm.VehicleMotData)
                {
                    if (D.TestResult && D.AdvisoryNoticeItems.Count > 0)
                    {
                        T++;
                    }
                }

                return T;
            }
            set
            {
                SetField(ref _TotalNumberOfAdvisedMOTs, value);
            }
        }

        int _TotalNumberOfFailedMOTs = 0;
        public int TotalNumberOfFailedMOTs
        {
            // Counts every record whose TestResult is false, whatever advisories or failure
            // reasons it has.
            get
            {
                int T = 0;

                foreach (MotData D in Vdm.VehicleMotData)
                {
                    if (D.TestResult == false)
                    {
                        T++;
                    }
                }

                return T;
            }
            set
            {
                SetField(ref _TotalNumberOfFailedMOTs, value);
            }
        }

        int _TotalNumberOfAdvisories = 0;
        public int TotalNumberOfAdvisories
        {
            // Sums advisory items over all records, failed tests included, so it can exceed what
            // the advised-MOT count suggests. The inner loop adds one per item, matching the item
            // count.
            get
            {
                int T = 0;

                foreach (MotData D in Vdm.VehicleMotData)
                {
                    if (D.AdvisoryNoticeItems.Count > 0)
                    {
                        foreach (string Item in D.AdvisoryNoticeItems)
                        {
                            T++;
                        }
                    }
                }

                return T;
            }
            set
            {
                SetField(ref _TotalNumberOfAdvisories, value);
            }
        }

        string _MOTPassRate = "";
        public string MOTPassRate
        {
            // Passes with or without advisories as a percentage of all records. For example, 4
            // records with 3 passes gives 100 / 4 = 25 per record and 25 × 3 = 75, formatted as
            // "75.00 %" using the current culture's decimal separator. With no records the result
            // is an empty string, which avoids dividing by zero.
            get
            {
                string PassRate = "";

                if (Vdm.VehicleMotData.Count > 0)
                {
                    double OnePercent = 0;
                    double X = 0;
                    OnePercent = 100.0 / Vdm.VehicleMotData.Count;
                    X = TotalNumberOfPassedMOTs + TotalNumberOfAdvisedMOTs;
                    PassRate = string.Format("{0:F2} %", OnePercent * X);
                }

                return PassRate; 
            }
            set
            {
                SetField(ref _MOTPassRate, value);
            }
        }

        int _TotalNumberOfFailures = 0;
        public int TotalNumberOfFailures
        {
            // Sums failure reasons over failed tests only; any reasons recorded on passed tests
            // are ignored.
            get
            {
                int T = 0;

                foreach (MotData D in Vdm.VehicleMotData)
                {
                    if (D.TestResult == false)
                    {
                        foreach (string Item in D.ReasonsForFailure)
                        {
                            T++;
                        }
                    }
                }                

                return T;
            }
            set
            {
                SetField(ref _TotalNumberOfFailures, value);
            }
        }

        /// <summary>
        /// Pie slice entries, cleared and refilled by InitialiseMotPieChartData; the pie series
        /// binds to this same collection instance.
        /// </summary>
        private ObservableCollection<SfPieChartEntry> _MotPieChartData = new ObservableCollection<SfPieChartEntry>();
        public ObservableCollection<SfPieChartEntry> MotPieChartData
        {
            get
            {
                return _MotPieChartData;
            }
            set
            {
                SetField(ref _MotPieChartData, value);
            }
        }

        /// <summary>
        /// One entry per MOT record for the fail bar chart, rebuilt by
        /// InitialiseFailAdvisoryChartData.
        /// </summary>
        private ObservableCollection<SfFailAdvisoryChartEntry> _FailChartData = new ObservableCollection<SfFailAdvisoryChartEntry>();
        public ObservableCollection<SfFailAdvisoryChartEntry> FailChartData
        {
            get
            {
                return _FailChartData;
            }
            set
            {
                SetField(ref _FailChartData, value);
            }
        }

        /// <summary>
        /// One entry per MOT record for the advisory bar chart, filled in the same loop as
        /// FailChartData so both have the same length and order.
        /// </summary>
        private ObservableCollection<SfFailAdvisoryChartEntry> _AdvisoryChartData = new ObservableCollection<SfFailAdvisoryChartEntry>();
        public ObservableCollection<SfFailAdvisoryChartEntry> AdvisoryChartData
        {
            get
            {
                return _AdvisoryChartData;
            }
            set
            {
                SetField(ref _AdvisoryChartData, value);
            }
        }

        /// <summary>
        /// The chart objects are created once here; the setup methods change their series, axes and
        /// behaviours in place instead of replacing them.
        /// </summary>
        private SfChart _MotPieChart = new SfChart();
        public SfChart MotPieChart
        {
            get
            {
                return _MotPieChart;
            }
            set
            {
                SetField(ref _MotPieChart, value);
            }
        }

        private PieSeries _MotPieSeries = new PieSeries();
        public PieSeries MotPieSeries
        {
            get
            {
                return _MotPieSeries;
            }
            set
            {
                SetField(ref _MotPieSeries, value);
            }
        }

        private SfChart _FailChart = new SfChart();
        public SfChart FailChart
        {
            get
            {
                return _FailChart;
            }
            set
            {
                SetField(ref _FailChart, value);
            }
        }

        private SfChart _AdvisoryChart = new SfChart();
        public SfChart AdvisoryChart
        {
            get
            {
                return _AdvisoryChart;
            }
            set
            {
                SetField(ref _AdvisoryChart, value);
            }
        }

        /// <summary>
        /// Setting ItemsSource to null first makes the next assignment a real change of value, so
        /// the view binds again to a collection it already held.
        /// </summary>
        private void InitialiseCaroselData()
        {
            MotStatsCarouselView.ItemsSource = null;
            MotStatsCarouselView.ItemsSource = MotStatsCarousel;
        }

        /// <summary>
        /// The page subscribes to hub events and then becomes its own binding context, so XAML
        /// bindings resolve to the properties declared here.
        /// </summary>
        public MotHistoryPage()
        {
            InitializeComponent();

            hub.Subscribe<ViewVehicleDetailsEvent>(this, HandleViewVehicleDetailsEvent);
            hub.Subscribe<ToggleVehicleInGarageEvent>(this, HandleToggleVehicleInGarageEvent);

            BindingContext = this;
        }

        /// <summary>
        /// A rotation of 0 means collapsed. The tap then expands the section, turning the caret to
        /// 90, adding a right margin of 5 and showing the insights. Any other rotation collapses it
        /// back to 0 with no margin.
        /// </summary>
        private void OnTappedMotInsights(object sender, EventArgs e)
        {
            if (MotInsightsCaretRotation.Equals(0))
            {
                MotInsightsMargin = new Thickness(0, 0, 5, 0);
                MotInsightsCaretRotation = 90;
                MOTDataInsights = true;
            }
            else
            {
                MotInsightsMargin = new Thickness(0, 0, 0, 0);
                MotInsightsCaretRotation = 0;
                MOTDataInsights = false;

            }
        }

        /// <summary>
        /// Handles list selection and casts the event args to SelectedItemChangedEventArgs. A null
        /// selection returns at once; this includes the event raised when this handler clears the
        /// selection at the end, which also lets the same row be tapped again.
        /// </summary>
        private async void ViewMotDetails(object sender, EventArgs e)
        {
            if (((SelectedItemChangedEventArgs)e).SelectedItem == null)
            {
                return;
            }

            // The push runs inside a callback handed to Utility.DisplayPage with the page type and
            // name. The selected index is passed on, so MotDetailsPage must read
            // Vdm.VehicleMotData in the same order as the list.
            await Utility.DisplayPage(this, typeof(MotDetailsPage), "MotDetailsPage", async () => {
                // New page to display
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VIEW_MOT_DETAILS);
                await Navigation.PushAsync(new MotDetailsPage(Vdm, ((SelectedItemChangedEventArgs)e).SelectedItemIndex, "MOT History"));
            });

            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Vdm must be set before the chart setup runs, because the pie chart reads the statistic
        /// getters, which read Vdm. When the new vehicle has no MOT records, the charts and
        /// carousel are not rebuilt and keep their previous contents.
        /// </summary>
        private void HandleViewVehicleDetailsEvent(ViewVehicleDetailsEvent viewVehicleDetailsEvent)
        {
            Vdm = viewVehicleDetailsEvent.VelmeVikModel;

            if (Vdm.VehicleMotData != null && Vdm.VehicleMotData.Count > 0)
            {
                InitialiseMotPieChartData();
                InitialiseFailAdvisoryChartData();
                InitialiseCaroselData();
            }

            // The computed getters raise no notification when Vdm changes, so each dependent
            // property is announced here after the new model is in place.
            OnPropertyChanged(nameof(DisplayData));
            OnPropertyChanged(nameof(DisplayWarningMessage));
            OnPropertyChanged(nameof(IsInGarage));
            OnPropertyChanged(nameof(IsInArchive));
            OnPropertyChanged(nameof(TapTextIsVisible));
            OnPropertyChanged(nameof(DisplayData));
            OnPropertyChanged(nameof(DisplayWarningMessage));
            OnPropertyChanged(nameof(MotListView));

            OnPropertyChanged(nameof(TotalNumberOfMOTs));
            OnPropertyChanged(nameof(TotalNumberOfPassedMOTs));
            OnPropertyChanged(nameof(TotalNumberOfAdvisedMOTs));
            OnPropertyChanged(nameof(TotalNumberOfFailedMOTs));
            OnPropertyChanged(nameof(TotalNumberOfAdvisories));
            OnPropertyChanged(nameof(MOTPassRate));
            OnPropertyChanged(nameof(TotalNumberOfFailures));
            OnPropertyChanged(nameof(MotStatsCarousel));
            OnPropertyChanged(nameof(MotStatsCarouselView));

            // Each newly shown vehicle starts with the insights collapsed; these setters go
            // through SetField and notify the bindings.
            MOTDataInsights = false;
            MotInsightsCaretRotation = 0;
            MotInsightsMargin = new Thickness(0, 0, 0, 0);
        }

        /// <summary>
        /// Publishes a toast naming the registration, logs an analytics event with a "What" detail,
        /// then opens the booking URL from Constants.
        /// </summary>
        async void OnBookMOTServiceTapped(object sender, EventArgs e)
        {
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, Vdm.VehicleDetails.Registration + " copied to clipboard"));

            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_BOOK_MOT_SERVICE, new Dictionary<string, string>()
            {
                    { "What", "Book MOT / Service" }
            });

            await Utility.ViewURL(Constants.AF_WCFMC_URL);
        }

        /// <summary>
        /// Rebuilds both bar charts. Series, behaviours and data are cleared first so repeated
        /// vehicle events do not stack extra series or zoom behaviours on the same chart objects.
        /// </summary>
        private void InitialiseFailAdvisoryChartData()
        {
            FailChart.Series.Clear();
            FailChart.ChartBehaviors.Clear();
            FailChartData.Clear();

            AdvisoryChart.Series.Clear();
            AdvisoryChart.ChartBehaviors.Clear();
            AdvisoryChartData.Clear();

            // Walks the records from last to first, so the bars appear in the reverse of the
            // stored order. A record with no items gets a total of -1 rather than being skipped,
            // which keeps one entry per record in both series. The label is the test year, so two
            // tests in the same year share a label.
            for (int i = Vdm.VehicleMotData.Count - 1; i >= 0; i--)
            {
                if (Vdm.VehicleMotData[i].AdvisoryNoticeItems.Count > 0)
                {
                    AdvisoryChartData.Add(new SfFailAdvisoryChartEntry(Vdm.VehicleMotData[i].TestDate.Date.Date.Year.ToString(), Vdm.VehicleMotData[i].AdvisoryNoticeItems.Count));

                }
                else
                {
                    AdvisoryChartData.Add(new SfFailAdvisoryChartEntry(Vdm.VehicleMotData[i].TestDate.Date.Date.Year.ToString(), -1));
                }

                if (Vdm.VehicleMotData[i].ReasonsForFailure.Count > 0)
                {
                    FailChartData.Add(new SfFailAdvisoryChartEntry(Vdm.VehicleMotData[i].TestDate.Date.Date.Year.ToString(), Vdm.VehicleMotData[i].ReasonsForFailure.Count));
                }
                else
                {
                    FailChartData.Add(new SfFailAdvisoryChartEntry(Vdm.VehicleMotData[i].TestDate.Date.Date.Year.ToString(), -1));
                }
            }

            // Category axes with an interval of 1 label every entry;
            // AxisLabelsIntersectAction.None leaves overlapping year labels as they are.
            CategoryAxis FailHorizontalAxes = new CategoryAxis();
            CategoryAxis AdvisoryHorizontalAxes = new CategoryAxis();

            FailHorizontalAxes.Interval = 1;
            FailHorizontalAxes.LabelStyle.TextColor = Color.FromHex("#616161");
            FailHorizontalAxes.LabelStyle.FontAttributes = FontAttributes.Bold;
            FailHorizontalAxes.LabelStyle.FontSize = 9;
            FailHorizontalAxes.LabelStyle.LabelFormat = "yyyy";
            FailHorizontalAxes.LabelsIntersectAction = AxisLabelsIntersectAction.None;
            FailChart.PrimaryAxis = FailHorizontalAxes;

            AdvisoryHorizontalAxes.Interval = 1;
            AdvisoryHorizontalAxes.LabelStyle.TextColor = Color.FromHex("#616161");
            AdvisoryHorizontalAxes.LabelStyle.FontAttributes = FontAttributes.Bold;
            AdvisoryHorizontalAxes.LabelStyle.FontSize = 9;
            AdvisoryHorizontalAxes.LabelStyle.LabelFormat = "yyyy";
            AdvisoryHorizontalAxes.LabelsIntersectAction = AxisLabelsIntersectAction.None;
            AdvisoryChart.PrimaryAxis = AdvisoryHorizontalAxes;

            // Vertical axes start at 0 with no minor ticks, and the additional range padding
            // leaves headroom above the tallest bar.
            NumericalAxis FailVerticalAxes = new NumericalAxis();
            NumericalAxis AdvisoryVerticalAxes = new NumericalAxis();

            FailVerticalAxes.Minimum = 0;
            FailVerticalAxes.MinorTicksPerInterval = 0;
            FailVerticalAxes.RangePadding = NumericalPadding.Additional;
            FailVerticalAxes.LabelStyle.TextColor = Color.FromHex("#616161");
            FailVerticalAxes.LabelStyle.FontAttributes = FontAttributes.Bold;
            FailVerticalAxes.LabelStyle.FontSize = 9;

            FailChart.SecondaryAxis = FailVerticalAxes;

            AdvisoryVerticalAxes.Minimum = 0;
            AdvisoryVerticalAxes.MinorTicksPerInterval = 0;
            AdvisoryVerticalAxes.RangePadding = NumericalPadding.Additional;
            AdvisoryVerticalAxes.LabelStyle.TextColor = Color.FromHex("#616161");
            AdvisoryVerticalAxes.LabelStyle.FontAttributes = FontAttributes.Bold;
            AdvisoryVerticalAxes.LabelStyle.FontSize = 9;
            AdvisoryChart.SecondaryAxis = AdvisoryVerticalAxes;

            // XBindingPath and YBindingPath are property names that the chart reads from each
            // SfFailAdvisoryChartEntry, so they must match that type's Year and Total properties.
            var advisoryBarSeries = new BarSeries()
            {
                ItemsSource = AdvisoryChartData,
                XBindingPath = "Year",
                YBindingPath = "Total",
                StrokeWidth = 2,
                Color = Color.DarkOrange,
                DataMarker = new ChartDataMarker(),
                Width = 0.5,
                DataMarkerPosition = DataMarkerPosition.Outer
            };

            // The fail colour comes from the application resource "StatusRed"; the indexer throws
            // if that key is missing from the resources.
            var failBarSeries = new BarSeries()
            {
                ItemsSource = FailChartData,
                XBindingPath = "Year",
                YBindingPath = "Total",
                StrokeWidth = 2,
                Color = (Color)Xamarin.Forms.Application.Current.Resources["StatusRed"],
                DataMarker = new ChartDataMarker(),
                Width = 0.5,
                DataMarkerPosition = DataMarkerPosition.Outer
            };

            // Each chart gets a single zoom and pan behaviour per rebuild, which allows panning,
            // pinch, double-tap, selection and directional zoom on both axes.
            FailChart.Series.Add(failBarSeries);
            FailChart.ChartBehaviors.Add(new ChartZoomPanBehavior
            {
                EnablePanning = true,
                EnableZooming = true,
                EnableDoubleTap = true,
                EnableSelectionZooming = true,
                EnableDirectionalZooming = true,
                ZoomMode = ZoomMode.Xy
            });

            AdvisoryChart.Series.Add(advisoryBarSeries);
            AdvisoryChart.ChartBehaviors.Add(new ChartZoomPanBehavior
            {
                EnablePanning = true,
                EnableZooming = true,
                EnableDoubleTap = true,
                EnableSelectionZooming = true,
                EnableDirectionalZooming = true,
                ZoomMode = ZoomMode.Xy
            });


            FailChart.HeightRequest = 300;
            AdvisoryChart.HeightRequest = 300;
        }

        /// <summary>
        /// Builds three slices in the fixed order pass, pass-with-advisories and fail.
        /// PieChartColors is filled in the same order because the custom palette applies brushes by
        /// index. For example, counts of 2, 1 and 1 show as 50%, 25% and 25% through the percentage
        /// labels.
        /// </summary>
        private void InitialiseMotPieChartData()
        {
            MotPieChartData.Clear();

            PieChartColors.Clear();

            // Removes the existing series one at a time from the front until none remain, so
            // MotPieSeries is never added twice.
            while (MotPieChart.Series.Count > 0)
            {
                MotPieChart.Series.RemoveAt(0);
            }

            PieChartColors.Add((Color)Xamarin.Forms.Application.Current.Resources["StatusGreen"]);
            MotPieChartData.Add(new SfPieChartEntry("Pass", TotalNumberOfPassedMOTs));

            PieChartColors.Add(Color.DarkOrange);
            MotPieChartData.Add(new SfPieChartEntry("Pass And Advise", TotalNumberOfAdvisedMOTs));

            PieChartColors.Add((Color)Xamarin.Forms.Application.Current.Resources["StatusRed"]);
            MotPieChartData.Add(new SfPieChartEntry("Fail", TotalNumberOfFailedMOTs));

            MotPieSeries.ItemsSource = MotPieChartData;
            MotPieSeries.XBindingPath = "MotResult";
            MotPieSeries.YBindingPath = "Total";
            MotPieSeries.CircularCoefficient = 0.5;
            MotPieSeries.ExplodeOnTouch = true;
            MotPieSeries.ShowMarkerAtLineEnd = true;
            MotPieSeries.IsVisibleOnLegend = true;
            MotPieSeries.EnableTooltip = false;
            MotPieSeries.ExplodeAll = true;
            MotPieSeries.ExplodeRadius = 2;
            MotPieSeries.EnableSmartLabels = true;
            MotPieSeries.DataMarker = new ChartDataMarker()
            {
                ShowLabel = true,
                MarkerType = DataMarkerType.Text
            };
            MotPieSeries.ConnectorLineType = ConnectorLineType.Bezier;
            MotPieSeries.DataMarkerPosition = CircularSeriesDataMarkerPosition.Outside;
            MotPieSeries.TooltipTemplate = new DataTemplate();
            MotPieSeries.DataMarker.LabelContent = LabelContent.Percentage;
            MotPieSeries.DataMarker.LabelStyle = new DataMarkerLabelStyle
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            // The colour model is created only on first use and reused afterwards; CustomBrushes
            // points at the same PieChartColors list that was cleared and refilled above.
            if (MotPieSeries.ColorModel == null)
            {
                MotPieSeries.ColorModel = new ChartColorModel();
            }
            MotPieSeries.ColorModel.Palette = ChartColorPalette.Custom;
            MotPieSeries.ColorModel.CustomBrushes = PieChartColors;

            MotPieChart.Series.Add(MotPieSeries);
            MotPieChart.Margin = new Thickness(0);
            MotPieChart.BackgroundColor = Color.Transparent;
            MotPieChart.ChartPadding = new Thickness(10);
        }

        /// <summary>
        /// Colour list shared with the pie series' custom palette; entry n colours slice n of
        /// MotPieChartData.
        /// </summary>
        private List<Color> _PieChartColors = new List<Color>();
        public List<Color> PieChartColors
        {
            get
            {
                return _PieChartColors;
            }
            set
            {
                SetField(ref _PieChartColors, value);
            }
        }

        private List<Color> _FailAdvisoryChartColors = new List<Color>();
        public List<Color> FailAdvisoryChartColors
        {
            get
            {
                return _FailAdvisoryChartColors;
            }
            set
            {
                SetField(ref _FailAdvisoryChartColors, value);
            }
        }

        /// <summary>
        /// Logs the event, starts copying the registration to the clipboard, shows a toast naming
        /// it, then opens the DVSA MOT history page from Constants.
        /// </summary>
        public async void CheckOnline(object sender, EventArgs e)
        {
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VIEW_MOT_ON_DVSA_WEBSITE);

            Clipboard.SetTextAsync(Vdm.VehicleDetails.Registration);
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, Vdm.VehicleDetails.Registration + " copied to clipboard"));

            await Utility.ViewURL(Constants.DVSA_MOT_HISTORY);
        }
    }
}
