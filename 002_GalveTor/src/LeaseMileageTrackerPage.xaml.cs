/*
 * Backs a lease-mileage screen that works out the mileage allowance, remaining and predicted
 * mileage, excess mileage and excess cost from the lease data in Vdm.PVD.LeaseMileageData, and
 * colours the matching labels as it goes. Each computed property does its work in its getter on
 * every read, so the shown values follow whatever is stored at that moment. Several getters build
 * on each other: TotalMileageAllowance feeds most of them, PredictedExcessMileage parses the text
 * of PredictedMileage, and the two cost properties parse the excess mileage text. The picker, date
 * and entry handlers write the user's choices back to the lease data and then call
 * UpdateLeaseData. Leaving the page saves the garage and drops the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using NodaTime;

using Xamarin.Essentials;
using Xamarin.Forms;

using GalveTor.Services;
using GalveTor.CustomRenderers;
using GalveTor.ViewModels;

namespace GalveTor
{
    public partial class LeaseMileageTrackerPage : BaseContentPage
    {
        readonly FontImageSource Padlocked = new FontImageSource
        {
            Glyph = "\uF30D",
            FontFamily = "FontAwesomeProSolid",
            Size = 25,
            Color = Color.Black
        };

        readonly FontImageSource PadlockOpen = new FontImageSource
        {
            Glyph = "\uF3C2",
            FontFamily = "FontAwesomeProSolid",
            Size = 25,
            Color = Color.Black
        };

        /// <summary>
        /// Items for the lease length picker. Entry 0 is "-", which Handle_LeaseTermListChanged
        /// maps to a length of 0 months.
        /// </summary>
        public List<string> LeaseTermList { get => _LeaseTermList; set => SetField(ref _LeaseTermList, value); }
        List<string> _LeaseTermList = new List<string>();

        public int LeaseTermSelectedIndex { get => _LeaseTermSelectedIndex; set => SetField(ref _LeaseTermSelectedIndex, value); }
        int _LeaseTermSelectedIndex = -1;

        /// <summary>
        /// Items for the annual mileage picker, filled in the constructor. Entry 0 is "-" and the
        /// rest are comma-grouped thousands, which is why the handler parses them with
        /// ReturnNumbersFromString.
        /// </summary>
        public List<string> LeaseMileageList { get => _LeaseMileageList; set => SetField(ref _LeaseMileageList, value); }
        List<string> _LeaseMileageList = new List<string>();

        public int LeaseMileageSelectedIndex { get => _LeaseMileageSelectedIndex; set => SetField(ref _LeaseMileageSelectedIndex, value); }
        int _LeaseMileageSelectedIndex = -1;

        public bool IsEditingEnabled { get => _IsEditingEnabled; set => SetField(ref _IsEditingEnabled, value); }
        bool _IsEditingEnabled = false;

        /// <summary>
        /// Starts as true, and HandleMileageInput ignores all text changes while it stays true.
        /// </summary>
        public bool IsEditingDisabled { get => _IsEditingDisabled; set => SetField(ref _IsEditingDisabled, value); }
        bool _IsEditingDisabled = true;

        public bool DisplayUpdateMileageButton { get => _DisplayUpdateMileageButton; set => SetField(ref _DisplayUpdateMileageButton, value); }
        bool _DisplayUpdateMileageButton = true;

        public bool DisplayDatePicker { get => _DisplayDatePicker; set => SetField(ref _DisplayDatePicker, value); }
        bool _DisplayDatePicker = false;

        /// <summary>
        /// Time left until the lease ends, or null when there is no start date or no lease length.
        /// Callers treat null as "no lease set up". TotalMileageAllowance also returns 0 in that
        /// case.
        /// </summary>
        public Period LeasePeriod
        {
            get
            {
                Period period = null;
                if (Vdm.PVD.LeaseMileageData.LeaseStartDate != null &&
                    Vdm.PVD.LeaseMileageData.LengthOfLeaseMonths > 0)
                {
                    var EndOfLease = ((DateTime)Vdm.PVD.LeaseMileageData.LeaseStartDate).AddMonths(Vdm.PVD.LeaseMileageData.LengthOfLeaseMonths);
                    // Only the year, month and day are used, so the time of day plays no part in
                    // the result.
                    var StartTime = new LocalDate(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                    var EndTime = new LocalDate(EndOfLease.Year, EndOfLease.Month, EndOfLease.Day);
                    // If the lease has already ended, this gives Period.Zero, so the
                    // remaining-term fields show 0 and never a negative value. For example, an end
                    // date 14 months and 3 days from today gives Years 1, Months 2, Days 3.
                    period = EndTime >= StartTime ? Period.Between(StartTime, EndTime, PeriodUnits.YearMonthDay) : Period.Zero;
                }
                return period;
            }
            set => SetField(ref _LeasePeriod, value);
        }
        Period _LeasePeriod = null;

        public string LeaseRemainingTermYears
        {
            get
            {
                // Shows only the year part of LeasePeriod. The month and day parts come from the
                // next two properties, so together they read as one remaining term.
                return (LeasePeriod == null) ? "0" : LeasePeriod.Years.ToString();
            }
            set => SetField(ref _LeaseRemainingTermYears, value);
        }
        string _LeaseRemainingTermYears = null;

        public string LeaseRemainingTermMonths
        {
            get
            {
                return (LeasePeriod == null) ? "0" : LeasePeriod.Months.ToString();
            }
            set => SetField(ref _LeaseRemainingTermMonths, value);
        }
        string _LeaseRemainingTermMonths = null;

        public string LeaseRemainingTermDays
        {
            get
            {
                return (LeasePeriod == null) ? "0" : LeasePeriod.Days.ToString();
            }
            set => SetField(ref _LeaseRemainingTermDays, value);
        }
        string _LeaseRemainingTermDays = null;

        /// <summary>
        /// Allowance minus miles driven since the lease started. Green means miles are left; red
        /// means none are left or the allowance has been overrun.
        /// </summary>
        public string RemainingMileage
        {
            get
            {
                int remainingMiles = 0;

                // The colour is reset first, so a label does not keep a stale green or red when
                // the data needed for the sum is missing.
                RemainingMileageLabel.TextColor = Color.Black;

                // If we have an annual odometer limit and current odometer recorded...
                if (Vdm.PVD.LeaseMileageData.AnnualOdometerLimit >= 0 &&
                    Vdm.PVD.LeaseMileageData.CurrentOdometer != null &&
                    Vdm.PVD.LeaseMileageData.CurrentOdometer >= 0)
                {
                    // Calculate miles driven since the lease started
                    int TotalMilesAllowed = (int)Vdm.PVD.LeaseMileageData.CurrentOdometer - (Vdm.PVD.LeaseMileageData.InitialOdometer ?? 0);
                    // For example, with an allowance of 30,000, a current odometer of 25,000 and
                    // an initial odometer of 5,000, 20,000 miles have been driven and 10,000
                    // remain. A missing initial odometer counts as 0.
                    remainingMiles = TotalMileageAllowance - TotalMilesAllowed;

                    if (remainingMiles > 0)
                    {
                        RemainingMileageLabel.TextColor = Color.Green;
                    }
                    else
                    {
                        RemainingMileageLabel.TextColor = Color.Red;
                    }
                }
                // Negative results show as "0 miles". The red colour set above still marks the
                // overrun.
                return (remainingMiles < 0) ? "0 miles" : string.Format("{0:N0} miles", remainingMiles);
            }
            set => SetField(ref _RemainingMileage, value);
        }
        string _RemainingMileage = null;

        /// <summary>
        /// Spreads the remaining miles evenly over the whole months left on the lease. It uses the
        /// same driven-miles sum as RemainingMileage.
        /// </summary>
        public string RemainingMileagePCM
        {
            get
            {
                int remainingMilesPCM = 0;

                ReaminingMileagePCMLabel.TextColor = Color.Black;

                // If we have an annual odometer limit and current odometer recorded...
                if (Vdm.PVD.LeaseMileageData.AnnualOdometerLimit >= 0 &&
                    Vdm.PVD.LeaseMileageData.CurrentOdometer != null &&
                    Vdm.PVD.LeaseMileageData.CurrentOdometer >= 0)
                {
                    // Calculate miles driven since the lease started
                    int TotalMilesAllowed = (int)Vdm.PVD.LeaseMileageData.CurrentOdometer - (Vdm.PVD.LeaseMileageData.InitialOdometer ?? 0);
                    int remainingMiles = TotalMileageAllowance - TotalMilesAllowed;

                    if (Vdm.PVD.LeaseMileageData.LeaseStartDate != null &&
                        Vdm.PVD.LeaseMileageData.LengthOfLeaseMonths > 0)
                    {
                        var EndOfLease = ((DateTime)Vdm.PVD.LeaseMileageData.LeaseStartDate).AddMonths(Vdm.PVD.LeaseMileageData.LengthOfLeaseMonths);
                        var now = new LocalDate(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                        var expiry = new LocalDate(EndOfLease.Year, EndOfLease.Month, EndOfLease.Day);
                        // Whole months only, so a lease ending in less than a month gives 0 here.
                        var monthsLeft = Period.Between(now, expiry, PeriodUnits.Months);
                        if (monthsLeft.Months > 0)
                        {
                            // This is integer division. For example, 10,000 remaining miles over 7
                            // months gives 1,428 per month.
                            remainingMilesPCM = (int)(remainingMiles / monthsLeft.Months);
                        }
                        else
                        {
                            // With no whole month left, or with the end date already past, the
                            // whole remainder is shown and no division by zero happens.
                            remainingMilesPCM = remainingMiles;
                        }
                        if (remainingMilesPCM > 0)
                        {
                            ReaminingMileagePCMLabel.TextColor = Color.Green;
                        }
                        else
                        {
                            ReaminingMileagePCMLabel.TextColor = Color.Red;
                        }
                    }
                }
                return (remainingMilesPCM < 0) ? "0 miles" : string.Format("{0:N0} miles", remainingMilesPCM);
            }
            set => SetField(ref _RemainingMileagePCM, value);
        }
        string _RemainingMileagePCM = null;

        /// <summary>
        /// Projects the mileage at the end of the lease. It takes the average daily rate since the
        /// start date and multiplies it by the full length of the lease in days.
        /// </summary>
        public string PredictedMileage
        {
            get
            {
                int PredictedMileageCalculation = 0;
                double dailyRate = 0;

                PredictedMileageLabel.TextColor = Color.Black;

                if (Vdm.PVD.LeaseMileageData.CurrentOdometer != null &&
                    Vdm.PVD.LeaseMileageData.CurrentOdometer >= 0)
                {
                    if (Vdm.PVD.LeaseMileageData.LeaseStartDate != null &&
                        Vdm.PVD.LeaseMileageData.LengthOfLeaseMonths > 0)
                    {
                        var startDate = ((DateTime)Vdm.PVD.LeaseMileageData.LeaseStartDate).Date;
                        DateTime today = DateTime.Now;
                        // The rate is only worked out once the start date has been reached. A
                        // future start date leaves the rate at 0, and the result then shows as "0
                        // miles".
                        if (DateTime.Compare(today, startDate) >= 0)
                        {
                            // Check that at least 1 day has passed
                            var Start = new LocalDate(startDate.Year, startDate.Month, startDate.Day);
                            var Now = new LocalDate(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                            // On the start day itself, 0 days have passed. This check keeps that
                            // day out of the division.
                            if (Period.Between(Start, Now, PeriodUnits.Days).Days > 0)
                            {
                                // Predicted mileage per day
                                var dailyAverage = Vdm.PVD.LeaseMileageData.OdometerDifference ?? Vdm.PVD.LeaseMileageData.CurrentOdometer ?? 0;
                                // For example, 3,000 miles over 100 days gives 30 miles a day.
                                dailyRate = (double)dailyAverage / (Period.Between(Start, Now, PeriodUnits.Days).Days);
                            }
                        }
                        if (dailyRate > 0)
                        {
                            // Predicted Mileage to end date
                            var EndOfLease = ((DateTime)Vdm.PVD.LeaseMileageData.LeaseStartDate).AddMonths(Vdm.PVD.LeaseMileageData.LengthOfLeaseMonths);
                            var startOfLease = new LocalDate(((DateTime)Vdm.PVD.LeaseMileageData.LeaseStartDate).Year, ((DateTime)Vdm.PVD.LeaseMileageData.LeaseStartDate).Month, ((DateTime)Vdm.PVD.LeaseMileageData.LeaseStartDate).Day);
                            var endOfLease = new LocalDate(EndOfLease.Year, EndOfLease.Month, EndOfLease.Day);
                            var daysOfLease = Period.Between(startOfLease, endOfLease, PeriodUnits.Days);

                            if (daysOfLease.Days > 0)
                            {
                                // Continuing the example, 30 miles a day over a 1,095-day lease
                                // predicts 32,850 miles. That is red against a 30,000 allowance
                                // and green at or below it.
                                PredictedMileageCalculation = (int)(dailyRate * daysOfLease.Days);
                                if (PredictedMileageCalculation <= TotalMileageAllowance)
                                {
                                    PredictedMileageLabel.TextColor = Color.Green;
                                }
                                else
                                {
                                    PredictedMileageLabel.TextColor = Color.Red;
                                }
                            }
                        }
                    }
                }

                return (PredictedMileageCalculation < 0) ? "N/A" : string.Format("{0:N0} miles", PredictedMileageCalculation);
            }
            set => SetField(ref _PredictedMileage, value);
        }
        string _PredictedMileage = null;

        /// <summary>
        /// How far the predicted mileage goes over the allowance. It is "0 miles" whenever there is
        /// no prediction, no allowance, or no overrun.
        /// </summary>
        public string PredictedExcessMileage
        {
            get
            {
                string predictedMilesText = "0 miles";
                int predictedMiles = 0;

                PredictedExcessMileageLabel.TextColor = Color.Black;

                // This reads the formatted text of PredictedMileage, so that getter also runs here
                // and recolours its own label. For example, "32,850 miles" parses to 32850.
                if (ReturnNumbersFromString(PredictedMileage.ToString(), out predictedMiles) && predictedMiles > 0)
                {
                    if (TotalMileageAllowance > 0)
                    {
                        // For example, 32,850 - 30,000 = 2,850, which shows as "2,850 miles" in
                        // red. A result of zero or less stays green with "0 miles".
                        predictedMiles = predictedMiles - TotalMileageAllowance;
                        PredictedExcessMileageLabel.TextColor = Color.Green;
                        if (predictedMiles > 0)
                        {
                            PredictedExcessMileageLabel.TextColor = Color.Red;
                            predictedMilesText = string.Format("{0:N0} miles", predictedMiles);
                        }
                    }
                }
                return predictedMilesText;
            }
            set => SetField(ref _PredictedExcessMileage, value);
        }
        string _PredictedExcessMileage = null;

        /// <summary>
        /// The allowance for the whole lease, in miles. It is 0 unless there is an annual limit, a
        /// lease length, and a start date that makes LeasePeriod non-null.
        /// </summary>
        public int TotalMileageAllowance
        {
            get
            {
                int TotalMiles = 0;
                if (Vdm.PVD.LeaseMileageData.AnnualOdometerLimit > 0 &&
                    Vdm.PVD.LeaseMileageData.LengthOfLeaseMonths > 0 &&
                    LeasePeriod != null)
                {
                    // The division is done in double, so terms that are not whole years are still
                    // counted. For example, 36/12*10,000 = 30,000, and 18/12*8,000 = 12,000.
                    TotalMiles = (int)((double)Vdm.PVD.LeaseMileageData.LengthOfLeaseMonths / 12 * Vdm.PVD.LeaseMileageData.AnnualOdometerLimit);
                }
                return TotalMiles;
            }
            set => SetField(ref _TotalMileageAllowance, value);
        }
        int _TotalMileageAllowance = 0;

        /// <summary>
        /// Miles driven beyond the allowance so far. It is green when within the allowance and red
        /// with the overrun shown when beyond it.
        /// </summary>
        public string CurrentExcessMileage
        {
            get
            {
                string excessMilesText = "0 miles";

                CurrentExcessMileageLabel.TextColor = Color.Black;

                if (Vdm.PVD.LeaseMileageData.CurrentOdometer != null &&
                    Vdm.PVD.LeaseMileageData.CurrentOdometer >= 0 &&
                    TotalMileageAllowance > 0)
                {
                    CurrentExcessMileageLabel.TextColor = Color.Green;

                    // The same OdometerDifference-first choice as PredictedMileage and
                    // CurrentMileage, so these figures match each other.
                    int currentMiles = Vdm.PVD.LeaseMileageData.OdometerDifference ?? Vdm.PVD.LeaseMileageData.CurrentOdometer ?? 0;
                    if (currentMiles > TotalMileageAllowance)
                    {
                        CurrentExcessMileageLabel.TextColor = Color.Red;
                        excessMilesText = string.Format("{0:N0} miles", currentMiles - TotalMileageAllowance);
                    }
                }
                return excessMilesText;
            }
            set => SetField(ref _CurrentExcessMileage, value);
        }
        string _CurrentExcessMileage = null;

        /// <summary>
        /// The cost of the predicted excess. It multiplies the miles parsed from
        /// PredictedExcessMileage by the excess charge per mile.
        /// </summary>
        public string PredictedCost
        {
            get
            {
                string predictedCost = "£0.00";
                double cost = 0;
                int excessMiles = 0;

                PredictedExcessCostLabel.TextColor = Color.Black;

                // A greater-than-zero test is used here, unlike the >= 0 tests in the other
                // getters, so an odometer of exactly 0 leaves the default "£0.00".
                if (Vdm.PVD.LeaseMileageData.CurrentOdometer != null &&
                    Vdm.PVD.LeaseMileageData.CurrentOdometer > 0)
                {
                    if (Vdm.PVD.LeaseMileageData.ExcessOdometerCharge != null &&
                        Vdm.PVD.LeaseMileageData.ExcessOdometerCharge >= 0 &&
                        ReturnNumbersFromString(PredictedExcessMileage, out excessMiles))
                    {
                        PredictedExcessCostLabel.TextColor = Color.Green;
                        if (excessMiles > 0)
                        {
                            PredictedExcessCostLabel.TextColor = Color.Red;
                            // For example, 2,850 excess miles at a charge of 0.10 per mile gives
                            // 285.
                            cost = excessMiles * (double)Vdm.PVD.LeaseMileageData.ExcessOdometerCharge;
                            // The {0:C} format uses the current culture's currency symbol and
                            // layout. The default text above is fixed.
                            predictedCost = string.Format("{0:C}", cost);
                        }
                    }   
                }
                return predictedCost;
            }
            set => SetField(ref _PredictedCost, value);
        }
        string _PredictedCost = null;

        /// <summary>
        /// The cost of the excess mileage so far, charged at the same per-mile rate as
        /// PredictedCost.
        /// </summary>
        public string CurrentCost
        {
            get
            {
                string currentCost = "£0.00";
                CurrentExcessCostLabel.TextColor = Color.Black;

                if (Vdm.PVD.LeaseMileageData.CurrentOdometer != null &&
                    Vdm.PVD.LeaseMileageData.CurrentOdometer >= 0 &&
                    Vdm.PVD.LeaseMileageData.ExcessOdometerCharge != null &&
                    Vdm.PVD.LeaseMileageData.ExcessOdometerCharge >= 0)
                {
                    double cost = 0;
                    int excessMiles = 0;
                    // This compares the raw CurrentOdometer, while CurrentExcessMileage uses
                    // OdometerDifference when it is set. The two can disagree, and if the parsed
                    // excess is 0 the label turns green with "£0.00".
                    if (Vdm.PVD.LeaseMileageData.CurrentOdometer > TotalMileageAllowance)
                    {
                        // A "0 miles" result still parses to 0, which takes the green branch
                        // below.
                        if (ReturnNumbersFromString(CurrentExcessMileage, out excessMiles))
                        {
                            CurrentExcessCostLabel.TextColor = Color.Green;
                            if (excessMiles > 0)
                            {
                                CurrentExcessCostLabel.TextColor = Color.Red;
                                cost = excessMiles * (double)Vdm.PVD.LeaseMileageData.ExcessOdometerCharge;
                                currentCost = string.Format("{0:C}", cost);
                            }
                        }
                    }
                    else
                    {
                        // At or under the allowance there is no charge, so the label turns green
                        // with the default text.
                        CurrentExcessCostLabel.TextColor = Color.Green;
                    }
                }
                    return currentCost;
            }
            set => SetField(ref _CurrentCost, value);
        }
        string _CurrentCost = null;

        /// <summary>
        /// The mileage counted against the lease, coloured on two labels at once. A value equal to
        /// the allowance already counts as red.
        /// </summary>
        public string CurrentMileage
        {
            get
            {
                string totalMiles = "0 miles";

                MileageLabel.TextColor = Color.Black;
                LeaseMileageLabel.TextColor = Color.Black;

                if (Vdm.PVD.LeaseMileageData.CurrentOdometer != null &&
                    Vdm.PVD.LeaseMileageData.CurrentOdometer >= 0)
                {
                    int currentMiles = Vdm.PVD.LeaseMileageData.OdometerDifference ?? Vdm.PVD.LeaseMileageData.CurrentOdometer ?? 0;

                    if (currentMiles < TotalMileageAllowance)
                    {
                        MileageLabel.TextColor = Color.Green;
                        LeaseMileageLabel.TextColor = Color.Green;
                    }
                    else
                    {
                        MileageLabel.TextColor = Color.Red;
                        LeaseMileageLabel.TextColor = Color.Red;
                    }

                    totalMiles = string.Format("{0:N0} miles", currentMiles);
                }
                return totalMiles;
            }
            set => SetField(ref _CurrentMileage, value);
        }
        string _CurrentMileage = null;

        /// <summary>
        /// The raw odometer reading. It is never replaced by OdometerDifference and never coloured.
        /// </summary>
        public string VehicleMileage
        {
            get
            {
                string vehicleMiles = "0 miles";
                if (Vdm.PVD.LeaseMileageData.CurrentOdometer != null &&
                    Vdm.PVD.LeaseMileageData.CurrentOdometer >= 0)
                {
                    vehicleMiles = string.Format("{0:N0} miles", Vdm.PVD.LeaseMileageData.CurrentOdometer);
                }
                return vehicleMiles;
            }
            set => SetField(ref _VehicleMileage, value);
        }
        string _VehicleMileage = null;

        /// <summary>
        /// Builds the picker lists, loads the XAML, subscribes to garage toggle events, and then
        /// binds the page to itself.
        /// </summary>
        public LeaseMileageTrackerPage(VelmeVikModel _Vdm)
        {
            Vdm = _Vdm;

            // The terms run from 12 to 60 months in steps of 6, after the "-" placeholder at index
            // 0.
            LeaseTermList.Add("-");
            LeaseTermList.Add("12");
            LeaseTermList.Add("18");
            LeaseTermList.Add("24");
            LeaseTermList.Add("30");
            LeaseTermList.Add("36");
            LeaseTermList.Add("42");
            LeaseTermList.Add("48");
            LeaseTermList.Add("54");
            LeaseTermList.Add("60");

            // This loop gives 51 entries: "-" for 0, then "1,000" up to "50,000".
            for (int i = 0; i < 51000; i += 1000)
            {
                if (i != 0)
                    LeaseMileageList.Add(string.Format("{0:N0}", i));
                else
                    LeaseMileageList.Add("-");
            }
            
            // This must run before any computed getter is read, because those getters set the
            // TextColor of labels that InitializeComponent creates.
            InitializeComponent();

            hub.Subscribe<ToggleVehicleInGarageEvent>(this, HandleToggleVehicleInGarageEvent);

            // The lists are plain List<string> and do not announce changes. They are filled before
            // this line so the pickers see their full contents when binding starts.
            BindingContext = this;

            InitEditSave();
            FormatFinancialStrings(false);
        }

        protected async override void OnDisappearing()
        {
            // The save is awaited before the subscription is removed and the base handler runs.
            await VelmeVikService.Instance.SaveGarage(true, true, false);
            hub.Unsubscribe<ToggleVehicleInGarageEvent>(this, null);

            base.OnDisappearing();
        }

        /// <summary>
        /// Stores the picked start date while keeping the time of day from any earlier stored
        /// value, then recalculates.
        /// </summary>
        void LeaseMileageDateSelected(object sender, EventArgs e)
        {
            // Resets the picker's text colour to black once a date has been chosen.
            LeaseMileageStartDatePicker.TextColor = Color.Black;

            // Logs the date change for analytics, tagged with the field that changed.
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET,
                new Dictionary<string, string>
                {
                    { "What", "LeaseStartDate" }
                });

            Vdm.PVD.LeaseMileageData.LeaseStartDate = UseDatePickerDateButPreserveTime(
                                                            LeaseMileageStartDatePicker.Date,
                                                            Vdm.PVD.LeaseMileageData.LeaseStartDate);

            UpdateLeaseData();
        }

        /// <summary>
        /// Index 0 ("-") clears the lease length to 0. That makes LeasePeriod null and
        /// TotalMileageAllowance 0.
        /// </summary>
        void Handle_LeaseTermListChanged(object sender, EventArgs e)
        {
            if (LeaseMileageTerm.SelectedIndex != 0)
            {
                // Term items are plain digits, so int.TryParse is enough here. If parsing fails,
                // the stored length stays as it was.
                if (int.TryParse(LeaseMileageTerm.SelectedItem.ToString(), out int term))
                    Vdm.PVD.LeaseMileageData.LengthOfLeaseMonths = term;
            }
            else
            {
                Vdm.PVD.LeaseMileageData.LengthOfLeaseMonths = 0;
            }

            UpdateLeaseData();
        }

        /// <summary>
        /// Index 0 ("-") sets the annual limit to 0. Other items have a thousands separator, which
        /// is removed before parsing.
        /// </summary>
        void Handle_LeaseMileageListChanged(object sender, EventArgs e)
        {
            if (LeaseMileageAllowance.SelectedIndex != 0)
            {
                if (ReturnNumbersFromString(LeaseMileageAllowance.SelectedItem.ToString(), out int term))
                    Vdm.PVD.LeaseMileageData.AnnualOdometerLimit = term;
            }
            else
            {
                Vdm.PVD.LeaseMileageData.AnnualOdometerLimit = 0;
            }

            UpdateLeaseData();
        }

        /// <summary>
        /// Deletes every non-digit and parses what is left. For example, "12,000 miles" gives
        /// 12000. A minus sign or decimal point is dropped too, so "-5" gives 5 and "1.5" gives 15.
        /// Text with no digits, or more digits than an int can hold, returns false and sets the
        /// output to -1.
        /// </summary>
        private bool ReturnNumbersFromString(string _inputString, out int _numbers)
        {
            bool numberParsed = false;
            _numbers = -1;
            int outNumbers;
            Regex rxNumbers = new Regex(@"[^0-9]");
            string numbers = rxNumbers.Replace(_inputString, "");
            var isNumber = int.TryParse(numbers, out outNumbers);
            if(isNumber)
            {
                _numbers = outNumbers;
                numberParsed = true;
            }
            return numberParsed;
        }
        
        /// <summary>
        /// Tests the last character of each edit to either mileage entry. If it is not a digit, the
        /// entry goes back to its old text, which raises this event again with the old value.
        /// </summary>
        void HandleMileageInput(object sender, TextChangedEventArgs e)
        {

            if(!IsEditingDisabled)
            {
                if (sender.Equals(CurrentLeaseMileage))
                {
                    if(((Entry)sender).Text.Length > 0)
                    {
                        Regex rxNumbers = new Regex(@"[^0-9]");
                        // Only the final character of the new text is checked, and the check runs
                        // only while the entry is not empty.
                        if (rxNumbers.IsMatch(e.NewTextValue.Substring(e.NewTextValue.Length - 1)))
                            ((Entry)sender).Text = e.OldTextValue;
                    }
                    else
                    {
                        // Clearing the entry clears the stored reading, so the getters that need a
                        // current odometer fall back to their defaults.
                        Vdm.PVD.LeaseMileageData.CurrentOdometer = null;
                    }
                }

                if (sender.Equals(InitialLeaseMileage))
                {
                    if(((Entry)sender).Text.Length > 0)
                    {
                        Regex rxNumbers = new Regex(@"[^0-9]");
                        if (rxNumbers.IsMatch(e.NewTextValue.Substring(e.NewTextValue.Length - 1)))
                            ((Entry)sender).Text = e.OldTextValue;
                    }
                    else
                    {
                        Vdm.PVD.LeaseMileageData.InitialOdometer = null;
                    }
                }
            
                // Runs after any change to either entry, including the revert above.
                UpdateLeaseData();
            }
        }

        /// <summary>
        /// Combines the picker's date with the time taken from the existing value, or from the
        /// picker's own value when there is none.
        /// </summary>
        DateTime? UseDatePickerDateButPreserveTime(DateTime DatePickerDateTime, DateTime? TimeToPreserveIfNotNull)
        {
            DateTime time = TimeToPreserveIfNotNull != null ? (DateTime)TimeToPreserveIfNotNull : DatePickerDateTime;
            // Seconds are the finest unit kept. For example, a stored time of 14:30:15.500 with a
            // picked date gives that date at 14:30:15.
            return new DateTime(DatePickerDateTime.Year, DatePickerDateTime.Month, DatePickerDateTime.Day,
                                time.Hour, time.Minute, time.Second);
        }

    }
}
