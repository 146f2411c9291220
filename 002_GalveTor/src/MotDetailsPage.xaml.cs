/*
 * Shows a vehicle's MOT test records as a swipeable carousel, opening on the record the caller
 * picked, and lets the user copy the registration or share the shown test. The constructor stores
 * the vehicle model, builds one view object per test record with the mileage change against the
 * next record, and only then builds the XAML controls and selects the starting item. While
 * visible, the page listens on the hub for garage toggle events. The two tap handlers read the
 * vehicle details and the carousel's current item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using PubSub;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class MotDetailsPage : BaseContentPage
    {
        /// <summary>
        /// Setting a new collection goes through SetField, so bindings on this page see the
        /// replacement.
        /// </summary>
        public RangeObservableCollection<MotDetailCaroselViewObject> MotDetailCarosel { get => _MotDetailCarosel; set => SetField(ref _MotDetailCarosel, value); }

        RangeObservableCollection<MotDetailCaroselViewObject> _MotDetailCarosel = new RangeObservableCollection<MotDetailCaroselViewObject>();

        public MotDetailsPage(VelmeVikModel _Vdm, int MotIndex, string _PageTitle = "MOT History")
        {
            // Only Android gets the title from the argument; other platforms keep whatever the
            // page already has.
            if (Device.RuntimePlatform.Equals("Android"))
            {
                Title = _PageTitle;
            }
            Vdm = _Vdm;

            // Vdm must be assigned first, because the carousel list is built from it, and the list
            // must be full before CurrentItem is chosen below.
            InitialiseCaroselData();

            InitializeComponent();
            MotDetailsCarouselView.ItemTemplate = new DataTemplate(CreateMotTestView);

            // MotIndex indexes the list built above, so it must lie between zero and the record
            // count minus one, or the indexer throws.
            MotDetailsCarouselView.CurrentItem = MotDetailCarosel[MotIndex];

            // The subscription is made in OnAppearing and removed in OnDisappearing, so this page
            // instance gets garage events whenever it is visible.

            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            hub.Subscribe<ToggleVehicleInGarageEvent>(this, HandleToggleVehicleInGarageEvent);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            hub.Unsubscribe<ToggleVehicleInGarageEvent>(this);
        }

        void InitialiseCaroselData()
        {
            for (int seg = 0; seg < Vdm.VehicleMotData.Count; seg++)
            {
                // The final record has no following record to compare against, so it gets an empty
                // mileage string and is flagged as last.
                if (seg.Equals(Vdm.VehicleMotData.Count - 1))
                {
                    MotDetailCarosel.Add(new MotDetailCaroselViewObject(Vdm.VehicleMotData[seg], "",false,true,Vdm.Sources.Success && Vdm.Sources.Dvsa.ToLower().Equals("m2")));
                }
                else
                {
                    double milesTravelled = 0;

                    // When only one of the pair has OdometerOriginal set, the constant is applied
                    // to one reading before subtracting, and the difference is then scaled back by
                    // the same constant.
                    if (Vdm.VehicleMotData[seg].OdometerOriginal != null && Vdm.VehicleMotData[seg + 1].OdometerOriginal == null)
                    {
                        milesTravelled = Vdm.VehicleMotData[seg].Odometer / Constants.MILES_TO_KMS - Vdm.VehicleMotData[seg + 1].Odometer;

                        milesTravelled *= Constants.MILES_TO_KMS;
                    }
                    else if (Vdm.VehicleMotData[seg].OdometerOriginal == null && Vdm.VehicleMotData[seg + 1].OdometerOriginal != null)
                    {   
                        milesTravelled = Vdm.VehicleMotData[seg].Odometer * Constants.MILES_TO_KMS - Vdm.VehicleMotData[seg + 1].Odometer;
                        milesTravelled /= Constants.MILES_TO_KMS;
                    }
                    else
                    {
                        // For example, readings of 45,000 and 38,500 give 6,500 here.
                        milesTravelled = Vdm.VehicleMotData[seg].Odometer - Vdm.VehicleMotData[seg + 1].Odometer;
                    }

                    string milesC = "";

                    if (milesTravelled != 0)
                    {
                        // The magnitude is formatted with group separators from the current
                        // culture, and the sign is added separately below, so 6,500 becomes
                        // "+6,500" and -200 becomes "-200".
                        milesC = string.Format("{0:N0}", Math.Abs(milesTravelled));

                        if (milesTravelled < 0)
                        {
                            milesC = milesC.Insert(0, "-");
                        }
                        else
                        {
                            milesC = milesC.Insert(0, "+");
                        }
                    }
                    else
                    {
                        // A zero difference shows as "+0" rather than an empty string, which keeps
                        // it apart from the last record's blank.
                        milesC = milesC.Insert(0, "+0");
                    }

                    // The negative flag comes from the formatted text, so it is true only when a
                    // minus sign was inserted above.
                    MotDetailCarosel.Add(new MotDetailCaroselViewObject(Vdm.VehicleMotData[seg], milesC,milesC.Contains("-"),false, Vdm.Sources.Success && Vdm.Sources.Dvsa.ToLower().Equals("m2")));
                }
            }
        }

        async void OnBookMOTServiceTapped(object sender, EventArgs e)
        {
            // Copy Registration to clip board

            Xamarin.Essentials.Clipboard.SetTextAsync(Vdm.VehicleDetails.Registration);

            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, Vdm.VehicleDetails.Registration + " copied to clipboard", -1));

            // The tap is recorded under the book MOT/service event name before the external link
            // is opened.
            GalveTor.Services.AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_BOOK_MOT_SERVICE, new Dictionary<string, string> { { "What", "Book MOT / Service" } });

            await Utility.ViewURL(Constants.AF_WCFMC_URL, true);
        }

        void OnCopyMotDataTapped(object sender, EventArgs e)
        {
            GalveTor.Services.AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_MOT_DETAILS_PAGE_ACTION, new Dictionary<string, string> { { "What", "Share MOT data" } });

            var request = new Xamarin.Essentials.ShareTextRequest();
            request.Uri = Constants.VS_INITIAL_REPORT_SEARCH + Vdm.VehicleDetails.Registration + Constants.VS_MOT_SHARE;
            // Every field in the text comes from the carousel's current item at the time of the
            // tap, so it shares whichever test is on screen, with its failures and advisories
            // appended after the test number.
            request.Text = "GalveTor MOT test data for "
                + Vdm.VehicleDetails.Make + " " + Vdm.VehicleDetails.Model +
                " VRM: " +
                Vdm.VehicleDetails.Registration + "\n\nDate of Test: " + string.Format("{0:dd MMMM yyyy}", ((MotDetailCaroselViewObject)MotDetailsCarouselView.CurrentItem).MotData.TestDate) + "\n\nTime of Test: " + string.Format("{0:t}", ((MotDetailCaroselViewObject)MotDetailsCarouselView.CurrentItem).MotData.TestDate) + "\n\nExpiry Date: " + string.Format("{0:dd MMMM yyyy}", ((MotDetailCaroselViewObject)MotDetailsCarouselView.CurrentItem).MotData.ExpiryDate) + "\n\nOdometer: " + string.Format("{0:N0}", ((MotDetailCaroselViewObject)MotDetailsCarouselView.CurrentItem).MotData.Odometer) + ((MotDetailCaroselViewObject)MotDetailsCarouselView.CurrentItem).OdometerUnits + "\n\nTest Number: " + string.Format("{0:#### #### ####}", ((MotDetailCaroselViewObject)MotDetailsCarouselView.CurrentItem).MotData.MotNumber) + ((MotDetailCaroselViewObject)MotDetailsCarouselView.CurrentItem).AllFailures + ((MotDetailCaroselViewObject)MotDetailsCarouselView.CurrentItem).AllAdvisories + "\n";
            request.Subject = null;
            request.Title = "GalveTor";
            Xamarin.Essentials.Share.RequestAsync(request);
        }
    }
}
