/*
 * Builds the mileage chart data for the MileageData page and handles its taps.
 * InitAverageMileageGraph plots an expected average-mileage line against the recorded odometer
 * readings for each year of MOT history. FilterMotData prepares GraphAndTableMotData: it merges
 * MOT and salvage readings into one date-ordered list, after dropping a failed test that a pass at
 * the same odometer reading follows. GetColorValues picks a point colour from parity and flags.
 * The event handlers open MOT details for a tapped row, or copy the registration and open the MOT
 * history website.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System;
using Syncfusion.SfChart.XForms;
using FFImageLoading.Forms;
using Xamarin.Forms;
using PCLStorage;
using GalveTor.Services;

namespace GalveTor
{
    /// <summary>
    /// Landing page for MileageData which contains a chart and table with filter tab and toolbar
    /// </summary>
    public partial class MileageDataPage : BaseContentPage
    {
        /// <summary>
        /// Graph Constructor.
        /// </summary>
        private void InitAverageMileageGraph()
        {
            try
            {
                // All three collections are cleared first so that calling this again rebuilds the
                // chart instead of appending a second pair of series.
                AverageMileageChartEntry.Clear();
                AverageMileageChart.Series.Clear();
                AverageMileageGraphColors.Clear();
                AverageMileageChart.PrimaryAxis = new CategoryAxis
                {
                    LabelRotationAngle = -45,
                    LabelStyle =
                    {
                        TextColor = Color.FromHex("#616161"),
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 9
                    },
                    LabelsIntersectAction = AxisLabelsIntersectAction.None
                };

                AverageMileageChart.SecondaryAxis = new NumericalAxis
                {
                    RangePadding = NumericalPadding.Round,
                    LabelRotationAngle = -45,
                    LabelStyle =
                    {
                        TextColor = Color.FromHex("#616161"),
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 9
                    }
                };

                var LocalMileageTable = new RangeObservableCollection<SfGraphEntry>();

                int VehicleYear = 0;
                // The build year is the baseline for the expected mileage. If it does not parse,
                // or there is no MOT history, the chart is left empty after the clear.
                bool IsTrySuccessFul = int.TryParse(Vdm.VehicleDetails.Year, out VehicleYear);
                if (IsTrySuccessFul && (Vdm.VehicleMotData.Count > 0))
                {
                    // VehicleMotData is read newest first, so the loop runs from the oldest test
                    // year up to the newest, one point per calendar year, including years with no
                    // test.
                    for (int year_counter = Vdm.VehicleMotData[Vdm.VehicleMotData.Count - 1].TestDate.Year; year_counter <= Vdm.VehicleMotData[0].TestDate.Year; year_counter++)
                    {

                        if (IsMotorbike || IsTrike)
                        {

                            // A non-null OdometerOriginal switches the expected line to
                            // kilometres. Example: build year 2015 and year_counter 2018 give 3 ×
                            // UK_AVERAGE_MILEAGE_CAR, further multiplied by MILES_TO_KMS in that
                            // case. N0 formatting adds group separators and no decimals.
                            if (Vdm.VehicleMotData[0].OdometerOriginal != null)
                                AverageMileageChartEntry.Add(new SfGraphEntry(year_counter.ToString(), String.Format("{0:N0}", UK_AVERAGE_MILEAGE_MOTORCYCLE * MILES_TO_KMS * (year_counter - VehicleYear))));
                            else
                                AverageMileageChartEntry.Add(new SfGraphEntry(year_counter.ToString(), String.Format("{0:N0}", UK_AVERAGE_MILEAGE_MOTORCYCLE * (year_counter - VehicleYear))));
                        }
                        else
                        {

                            if (Vdm.VehicleMotData[0].OdometerOriginal != null)
                                AverageMileageChartEntry.Add(new SfGraphEntry(year_counter.ToString(), String.Format("{0:N0}", UK_AVERAGE_MILEAGE_CAR * MILES_TO_KMS * (year_counter - VehicleYear))));
                            else
                                AverageMileageChartEntry.Add(new SfGraphEntry(year_counter.ToString(), String.Format("{0:N0}", UK_AVERAGE_MILEAGE_CAR * (year_counter - VehicleYear))));
                        }

                        // The first MileageChartEntry with a matching year is used, and the search
                        // stops there.
                        var IsValueFound = false;
                        for (int chart_counter = 0; chart_counter < MileageChartEntry.Count; chart_counter++)
                        {
                            if (MileageChartEntry[chart_counter].Year.Equals(year_counter.ToString()))
                            {
                                AverageMileageGraphColors.Add(Color.DarkCyan);
                                LocalMileageTable.Add(MileageChartEntry[chart_counter]);
                                IsValueFound = true;
                                break;
                            }
                        }

                        if (!IsValueFound)
                        {
                            // A year with no reading repeats the previous plotted odometer, so the
                            // line stays flat instead of dropping to zero.
                            if (LocalMileageTable.Count >= 1)
                            {
                                AverageMileageGraphColors.Add(Color.DarkCyan);
                                LocalMileageTable.Add(new SfGraphEntry(year_counter.ToString(), LocalMileageTable[LocalMileageTable.Count - 1].Odometer));
                            }
                            else
                            {
                                // Years before the first real reading get a "0" placeholder drawn
                                // in a transparent colour, which hides that part of the line.
                                AverageMileageGraphColors.Add(Color.Transparent);
                                LocalMileageTable.Add(new SfGraphEntry(year_counter.ToString(), "0"));
                            }
                        }
                    }

                    // The orange line is the expected average. It shares the Year and Odometer
                    // binding paths with the recorded line, so both plot on the same axes.
                    LineSeries avgLine = new LineSeries()
                    {
                        ItemsSource = AverageMileageChartEntry,
                        XBindingPath = "Year",
                        YBindingPath = "Odometer",
                        StrokeWidth = 3,
                        Color = Color.DarkOrange
                    };

                    LineSeries mileageLine = new LineSeries()
                    {
                        ItemsSource = LocalMileageTable,
                        XBindingPath = "Year",
                        YBindingPath = "Odometer",
                        StrokeWidth = 3,
                    };
                    mileageLine.ColorModel.Palette = ChartColorPalette.Natural;
                    // Each loop year adds exactly one colour and one table entry, so the brush at
                    // position n matches the point at position n.
                    mileageLine.ColorModel.CustomBrushes = AverageMileageGraphColors;

                    AverageMileageChart.Series.Add(avgLine);
                    AverageMileageChart.Series.Add(mileageLine);
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported to analytics and shown to the user in an alert whose
                // details include the registration and the exception message.
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_AVG_MILEAGE_CHART_ERROR, this, ex);
                AlertSendEmail("GalveTor", "Sorry, an error occurred\n\nPlease email us if you need support", "Caught Exception", "MileageDataPage.InitAverageMileageGraph()"
                    + "\n\n" + Vdm.VehicleDetails.Registration + "\n\n" + ex.Message, true);
            }
        }

        /// <summary>
        /// Per-point colours for the mileage chart; the setter goes through SetField.
        /// </summary>
        public List<Color> MileageGraphColors
        {
            get
            {
                return _MileageGraphColors;
            }

            set
            {
                SetField(ref _MileageGraphColors, value);
            }
        }

        /// <summary>
        /// Per-point colours for the recorded line in the average-mileage chart, rebuilt on every
        /// InitAverageMileageGraph call.
        /// </summary>
        public List<Color> AverageMileageGraphColors
        {
            get
            {
                return _AverageMileageGraphColors;
            }

            set
            {
                SetField(ref _AverageMileageGraphColors, value);
            }
        }

        /// <summary>
        /// Get Color Based on mileage pattern, discrepancy, mix or salvage
        /// </summary>
        /// <param name="value">Value will be either of zero or Odometer value</param>
        /// <param name="isDiscrepancy">If discrepancy will be used, uses custom Red color</param>
        /// <param name="isMilesKmsMix">It's miles - kms mix bool</param>
        /// <param name="isSalvage">Is for salvage</param>
        /// <returns>Returns a Color</returns>
        public Color GetColorValues(int value, bool isDiscrepancy = false, bool isMilesKmsMix = false, bool isSalvage = false)
        {
            // Without any flag the colour alternates by parity: 4 gives LightSeaGreen and 5 gives
            // DarkCyan, so neighbouring points can be told apart.
            if (!(isDiscrepancy || isMilesKmsMix || isSalvage))
            {
                if (value % 2 == 0)
                    return Color.LightSeaGreen;
                else
                    return Color.DarkCyan;
            }
            else
            {
                // The flags are checked in priority order: discrepancy, then the miles/kms mix
                // (orange shades by parity), then salvage.
                if (isDiscrepancy)
                    return Color.Red;
                else if (isMilesKmsMix)
                    if (value % 2 == 0)
                        return Color.DarkOrange;
                    else
                        return Color.Orange;
                return Color.FromHex("#660000"); //salvage
            }
        }


        /// <summary>
        /// Filter all the MOT and salvage data, filter duplicate mot entries and add it to graph and table collection
        /// </summary>
        public void FilterMotData()
        {
            // Difference in odometer between the current entry and the one before it in the
            // oldest-first list.
            long ODIDifference;
            var taskMOTCollection = new RangeObservableCollection<GraphData>();
            GraphAndTableMotData.Clear();

            // The MOT list is walked backwards so that taskMOTCollection runs oldest first.
            for (int i = Vdm.VehicleMotData.Count - 1; i >= 0; i--)
                taskMOTCollection.Add(new GraphData { GraphMotData = Vdm.VehicleMotData[i] });

            for (int j = 0; j < taskMOTCollection.Count; j++)
            {
                if (j > 0)
                    ODIDifference = taskMOTCollection[j].GraphMotData.Odometer - taskMOTCollection[j - 1].GraphMotData.Odometer;
                else
                    ODIDifference = 0;


                // A failed test followed by a pass at the same odometer reading is treated as a
                // retest, and the failed entry is dropped. Example: fail at 52,000, then pass at
                // 52,000, leaves only the pass.
                if (j > 0 && ODIDifference == 0 && taskMOTCollection[j].GraphMotData.TestResult && !taskMOTCollection[j - 1].GraphMotData.TestResult)
                    taskMOTCollection.RemoveAt(j - 1);
            }

            if (Vdm.IsVehicleSalvageChecked && Vdm.VdmSalvageResults != null && Vdm.VdmSalvageResults.SalvageResult.Count > 0)
            {
                foreach (SalvageResult salvage in Vdm.VdmSalvageResults.SalvageResult)
                {
                    if (salvage.Mileage!=null)
                    {
                        // The TryParse result is ignored, so a mileage string that does not parse
                        // is added as 0.
                        long.TryParse(salvage.Mileage, out long salv_mileage);
                        // Salvage sales are added as synthetic MOT entries, with the sale date
                        // used as the test date, and flagged IsSalvage so they get their own
                        // colour and cannot be opened.
                        taskMOTCollection.Add(new GraphData { IsSalvage = true, GraphMotData = new MotData { Odometer = salv_mileage, TestDate = salvage.SaleDate } });
                    }
                }
            }

            // Sorting by the date key mixes the salvage entries in among the MOT tests. OrderBy is
            // stable, so entries with the same key keep their order.
            var orderedCollection = taskMOTCollection.OrderBy(arg => Utility.AsLong(arg.GraphMotData.TestDate)).ToList();

            GraphAndTableMotData.AddRange(orderedCollection);

        }

        /// <summary>
        /// Displays MOT Details on tap of an item
        /// </summary>
        /// <param name="sender">The list view that raised the selection.</param>
        /// <param name="e">Event Arguments that detail that item that was tapped. Needed to access the MotData entry.</param>
        private async void ViewMotDetails(object sender, EventArgs e)
        {
            // The handler runs again when the selection is reset below. Returning on a null
            // selection stops that second call from doing anything.
            if (((SelectedItemChangedEventArgs)e).SelectedItem == null)
                return;

            int MotNumber = 0;
            // The position of the tapped test in VehicleMotData is found by matching MotNumber to
            // the row's TestNumber. MotDetailsPage is given this index, not the number.
            foreach (MotData Mot in Vdm.VehicleMotData)
            {
                if (Mot.MotNumber.Equals(((MileageTableData)((SelectedItemChangedEventArgs)e).SelectedItem).TestNumber))
                    break;

                MotNumber++;
            }

            // Salvage rows have no MOT details, so only the selection reset runs for them.
            if (!((MileageTableData)((SelectedItemChangedEventArgs)e).SelectedItem).IsSalvage)
                await Utility.DisplayPage(this,typeof(MotDetailsPage), "MotDetailsPage", async () =>
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VIEW_MOT_DETAILS);
                    await Navigation.PushAsync(new MotDetailsPage(Vdm, MotNumber, "Mileage Data"));
                });

            ((ListView)sender).SelectedItem = null;


        }

        /// <summary>
        /// Copies the registration to the clipboard and opens the MOT history website
        /// </summary>
        /// <param name="sender">The view that raised the event.</param>
        /// <param name="e">Event arguments.</param>
        private async void CheckOnline(object sender, EventArgs e)
        {
            AnalyticsManager.RegisterEvent(this,Constants.ANALYTIC_EVENT_VIEW_MOT_ON_DVSA_WEBSITE);

            // The registration is put on the clipboard so it can be pasted into the website's
            // search, and a toast confirms the copy.
            Clipboard.SetTextAsync(Vdm.VehicleDetails.Registration);
            hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, Vdm.VehicleDetails.Registration + " copied to clipboard"));

            // Opens the MOT history web page held in Constants.DVSA_MOT_HISTORY.
            await Utility.ViewURL(Constants.DVSA_MOT_HISTORY);

        }
    }
}
