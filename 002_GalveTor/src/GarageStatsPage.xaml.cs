/*
 * Builds the garage statistics page, which binds to itself and shows totals, profit or loss, the
 * oldest and newest vehicles, and the dearest and cheapest purchases. Every getter recomputes its
 * value on each read from the shared Vehicles collection held by VelmeVikService.Instance. Setters
 * store into backing fields through SetField, but the getters never read those fields. So the
 * setters only act as a change hook, and the displayed values always come from the live
 * collection. GarageProfitLoss also recolours the ProfitLossString element as a side effect, so it
 * depends on InitializeComponent having run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GarageStatsPage : BaseContentPage
    {
        private string _TotalVehicles;
        private List<VelmeVikModel> _VehiclesWithFinanceData;
        private string _TotalSornVehicles;
        private string _TotalGarageValue;
        private string _GarageProfitLoss;
        private VelmeVikModel _OldestVehicle;
        private string _OldestVehicleAge;
        private VelmeVikModel _NewestVehicle;
        private string _NewestVehicleAge;
        private VelmeVikModel _MostExpensiveVehicle;
        private string _MostExpensiveVehicleCost;
        private VelmeVikModel _LeastExpensiveVehicle;
        private string _LeastExpensiveVehicleCost;
        /// <summary>
        /// The same collection instance that the service holds, so every statistic reflects
        /// vehicles added or removed elsewhere without copying them.
        /// </summary>
        RangeObservableCollection<VelmeVikModel> Vehicles = VelmeVikService.Instance.Vehicles;

        public string TotalVehicles
        {
            get => Vehicles.Count.ToString();
            set => SetField(ref _TotalVehicles, value);
        }

        public List<VelmeVikModel>VehiclesWithFinanceData
        {
            // Builds a new list on each read, so the price-based properties below filter the
            // collection again every time they touch this property.
            get => Vehicles.Where(arg => (arg.PVD.FinanceData.PurchasePrice != null)).ToList();
            set => SetField(ref _VehiclesWithFinanceData, value);
        }

        public string TotalSornVehicles
        {
            get {

                int SornVehiclesCount = 0;

                // count vehicles off the road
                foreach (var item in Vehicles)
                {

                    // A vehicle with no DVLA result and no tax due date is counted. One with a
                    // true DVLA result is counted only if it has no tax date and IsSorn is true. A
                    // false DVLA result is never counted.
                    if (!item.VehicleDetails.DvlaResults.HasValue )
                    {
                        if (!item.VehicleDetails.TaxDueDate.HasValue)
                        {
                            SornVehiclesCount++;
                        }
                    }
                    else if (item.VehicleDetails.DvlaResults.Value)
                    {
                        if (!item.VehicleDetails.TaxDueDate.HasValue)
                        {
                            if (item.VehicleDetails.IsSorn.HasValue)
                            {
                                if (item.VehicleDetails.IsSorn.Value)
                                {
                                    SornVehiclesCount++;
                                }
                            }
                        }

                    }
                }

                return SornVehiclesCount.ToString();

            }
            set => SetField(ref _TotalSornVehicles, value);
        }

        public string TotalGarageValue
        {
            get
            {
                var total = 0;

                // loop through all the vehicles and add them to the garage value
                foreach (var item in Vehicles)
                {
                    if (item.PVD.FinanceData.PurchasePrice != null)
                    {
                        total += item.PVD.FinanceData.PurchasePrice.Value;
                    }
                }             
                // Formats with no decimals using the en-GB culture, so a total of 12500 becomes
                // "£12,500". Vehicles without a purchase price add nothing, and an empty garage
                // gives "£0".
                return String.Format(new CultureInfo("en-GB"), "{0:C0}", total);
            }
            set => SetField(ref _TotalGarageValue, value);
        }

        public string GarageProfitLoss
        {
            get
            {
                var totalPurchasePrice = 0;
                var totalSoldPrice = 0;
                // Purchase prices are summed even for vehicles not yet sold. For example, one
                // bought for 5000 and sold for 6000 plus one bought for 3000 and unsold gives 6000
                // - 8000 = -2000, which is shown in red.
                foreach (var item in Vehicles)
                {
                    if (item.PVD.FinanceData.PurchasePrice != null)
                    {                      
                        totalPurchasePrice += item.PVD.FinanceData.PurchasePrice.Value;                        
                    }

                    if (item.PVD.FinanceData.SoldPrice != null)
                    {
                        totalSoldPrice += item.PVD.FinanceData.SoldPrice.Value;
                    }
                }

                var result = String.Format(new CultureInfo("en-GB"), "{0:C0}", (totalSoldPrice - totalPurchasePrice));

                // The text colour is chosen here, inside the getter, so it is refreshed each time
                // the binding reads the value. The resource keys must exist in the application
                // resources.
                if((totalSoldPrice - totalPurchasePrice) < 0)
                {
                    //loss
                    ProfitLossString.TextColor = (Color)Application.Current.Resources["StatusRed"];

                    return result;
                }
                else if ((totalSoldPrice - totalPurchasePrice) == 0)
                {

                    ProfitLossString.TextColor = Color.Black;

                    return result;

                }
                else
                {
                    //profit
                    ProfitLossString.TextColor = (Color)Application.Current.Resources["VSGreen"];

                    return result;

                }
            }
            set => SetField(ref _GarageProfitLoss, value);
        }

        public GarageStatsPage(bool _hasPremium = true)
        {
            // The title is only set on Android; other platforms keep whatever the XAML or the
            // navigation sets.
            if (Device.RuntimePlatform.Equals("Android"))
            {
                Title = "My Garage";
            }

            InitializeComponent();

            // Binding to itself happens after InitializeComponent, so the first binding pass reads
            // the getters once the named XAML elements exist.
            this.BindingContext = this;
        }

        public VelmeVikModel OldestVehicle
        {
            // Sorts ascending by SafeParseYear and takes the first item, or null when the garage
            // is empty. OrderBy is stable, so among equal years the earliest in collection order
            // wins.
            get => Vehicles.OrderBy(arg => Utility.SafeParseYear(arg.VehicleDetails?.Year)).ToList().ElementAtOrDefault(0);
            set => SetField(ref _OldestVehicle, value);
        }

        public string OldestVehicleAge
        {
            get
            {
                // Returned when the garage is empty, and also when the first vehicle's Year is not
                // a plain integer.
                var result = "Not Available";

                // orders the collection ascending by year
                var orderedList = Vehicles.OrderBy(arg => Utility.SafeParseYear(arg.VehicleDetails?.Year)).ToList();

                if (orderedList.Count == 0)
                {
                    return result;
                }

                // takes the first item in the collection (the earliest date)
                var oldestVehicle = orderedList[0];

                // if we can parse the vehicle year we can set the age with confidence
                if (int.TryParse(oldestVehicle.VehicleDetails.Year, out int dt))
                {
                    // take the current year away from the int of the year.
                    var calcYears = DateTime.Now.Year - dt;

                    // if the age is greater than 0 then we are able to caclulate the age in years                    
                    if (calcYears > 0)
                    {
                        result = calcYears.ToString();
                        // Inserting at the end appends the suffix. For a Year 14 below the current
                        // year, the result is "14 YRS".
                        result = result.Insert(result.Length, " YRS");
                    }
                    else
                    {
                        // Covers the current year and any later year, where the difference is zero
                        // or negative.
                        result = "UNDER 1 YR";
                    }
                }


                return result;
            }
            set => SetField(ref _OldestVehicleAge, value);
        }

        public VelmeVikModel NewestVehicle
        {
            // Same ordering as OldestVehicle but descending, so the highest parsed year comes
            // first. An empty garage gives null.
            get => Vehicles.OrderByDescending(arg => Utility.SafeParseYear(arg.VehicleDetails?.Year)).ToList().ElementAtOrDefault(0);
            set => SetField(ref _NewestVehicle, value);
        }

        public string NewestVehicleAge
        {
            get
            {
                // Same age rules as OldestVehicleAge, applied to the vehicle with the highest
                // parsed year.
                var result = "Not Available";

                // orders the collection descending by year
                var orderedList = Vehicles.OrderByDescending(arg => Utility.SafeParseYear(arg.VehicleDetails?.Year)).ToList();

                if (orderedList.Count == 0)
                {
                    return result;
                }

                // takes the first item in the collection (the latest date)
                var newestVehicle = orderedList[0];

                // if we can parse the vehicle year we can set the age with confidence
                if (int.TryParse(newestVehicle.VehicleDetails.Year, out int dt))
                {
                    // take the current year away from the int of the year.
                    var calcYears = DateTime.Now.Year - dt;

                    // if the age is greater than 0 then we are able to caclulate the age in years                    
                    if (calcYears > 0)
                    {
                        result = calcYears.ToString();
                        result = result.Insert(result.Length, " YRS");
                    }
                    else
                    {
                        result = "UNDER 1 YR";
                    }
                }


                return result;


            }
            set => SetField(ref _NewestVehicleAge, value);
        }

        public VelmeVikModel MostExpensiveVehicle
        {
            get
            {
                if(VehiclesWithFinanceData.Count > 0)
                {
                    // Only vehicles with a purchase price reach here, so the descending sort
                    // compares real values. Ties keep collection order.
                    return VehiclesWithFinanceData.OrderByDescending(arg => arg.PVD.FinanceData.PurchasePrice).ToList().ElementAt(0);
                }

                // With no priced vehicles, this returns a placeholder model whose Registration,
                // Make, Model and Year fields spell out a hint for the page to show in place of a
                // real vehicle.
                VelmeVikModel vm = new VelmeVikModel();
                VehicleDetails vd = new VehicleDetails();

                vd.Registration = "N/A";
                vd.Make = "Add a purchase price";
                vd.Model = "to your vehicles on";
                vd.Year = "the My Notes page";

                vm.VehicleDetails = vd;

                return vm;
            }
            set => SetField(ref _MostExpensiveVehicle, value);
        }

        public string MostExpensiveVehicleCost
        {
            get
            {
                if (VehiclesWithFinanceData.Count > 0)
                {
                    // Repeats the selection made in MostExpensiveVehicle so the displayed price
                    // belongs to the same vehicle.
                    var vehicle = VehiclesWithFinanceData.OrderByDescending(arg => arg.PVD.FinanceData.PurchasePrice).ToList().ElementAt(0);

                    return String.Format(new CultureInfo("en-GB"), "{0:C0}", vehicle.PVD.FinanceData.PurchasePrice);
                }

                // Shown when no vehicle has a purchase price, matching the placeholder returned by
                // MostExpensiveVehicle.
                return "£ -";
            }
            set => SetField(ref _MostExpensiveVehicleCost, value);
        }

        public VelmeVikModel LeastExpensiveVehicle
        {
            get
            {
                if (VehiclesWithFinanceData.Count > 0)
                {
                    // Ascending by purchase price, so the lowest price comes first. Ties keep
                    // collection order.
                    return VehiclesWithFinanceData.OrderBy(arg => arg.PVD.FinanceData.PurchasePrice).ToList().ElementAt(0);
                }

                // Placeholder model built the same way as in MostExpensiveVehicle, with its hint
                // text spread across four detail fields.
                VelmeVikModel vm = new VelmeVikModel();
                VehicleDetails vd = new VehicleDetails();

                vd.Registration = "N/A";
                vd.Make = "Add a sold price";
                vd.Model = "to your vehicles on";
                vd.Year = "the My Notes page";

                vm.VehicleDetails = vd;

                return vm;
            }
            set => SetField(ref _LeastExpensiveVehicle, value);
        }

        public string LeastExpensiveVehicleCost
        {
            get
            {
                if (VehiclesWithFinanceData.Count > 0)
                {
                    // Uses the same ordering as LeastExpensiveVehicle, so the price shown matches
                    // the vehicle shown beside it.
                    var vehicle = VehiclesWithFinanceData.OrderBy(arg => arg.PVD.FinanceData.PurchasePrice).ToList().ElementAt(0);

                    return String.Format(new CultureInfo("en-GB"), "{0:C0}", vehicle.PVD.FinanceData.PurchasePrice);
                }

                // Fallback shown when no vehicle has a purchase price.
                return "£ -";
            }
            set => SetField(ref _LeastExpensiveVehicleCost, value);
        }
    }
}
