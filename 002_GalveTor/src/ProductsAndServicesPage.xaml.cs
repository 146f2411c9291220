/*
 * Shows a vehicle's products and services page and can scroll straight to one section when it
 * opens. The constructor stores which section to target, and OnAppearing maps those flags to a
 * frame and scrolls to it once per page instance. It listens for ToggleVehicleInGarageEvent on the
 * hub only between appearing and disappearing, and tap handlers record analytics and open links.
 */
using System;
using System.Collections.Generic;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using PubSub;
using Xamarin.Forms;
using Microsoft.Extensions.Logging;
using Version.Plugin;
using Xamarin.Essentials;
using System.Threading.Tasks;
using GalveTor.Services;

namespace GalveTor
{
    public partial class ProductsAndServicesPage : BaseContentPage
    {
		/// <summary>
		/// Backing field for the IsMotorBike setter; the getter does not read it.
		/// </summary>
		bool _IsMotorBike;

		/// <summary>
		/// Set by ScrollToFrame so that later OnAppearing calls on this instance do not scroll
		/// again.
		/// </summary>
		bool HasPerformedScroll = false;

		readonly bool ScrollToBreakdown;
		readonly bool ScrollToCarParts;
		readonly bool ScrollToCarFinance;
		readonly bool ScrollToGovServices;
		readonly bool ScrollToTyres;
		readonly bool ScrollToTempInsurance;

		Frame FrameToScrollTo;
		public bool IsMotorBike
		{
			get
			{
				// Derived from the vehicle's wheelplan text, so it needs Vdm and its
				// VehicleDetails to be set.
				return Vdm.VehicleDetails.Wheelplan.Contains("WHEEL");
			}
			set
			{
				SetField(ref _IsMotorBike, value);
			}
		}

        public ProductsAndServicesPage(VelmeVikModel _Vdm, bool _ScrollToGovServices = false, bool _ScrollToBreakdown = false, bool _ScrollToCarParts = false, bool _ScrollToCarFinance = false, bool _scrollToTyres = false, bool _scrollToTempInsurance = false)
		{

			ScrollToGovServices = _ScrollToGovServices;
			ScrollToCarParts = _ScrollToCarParts;
			ScrollToBreakdown = _ScrollToBreakdown;
			ScrollToCarFinance = _ScrollToCarFinance;
			this.ScrollToTyres = _scrollToTyres;
			this.ScrollToTempInsurance = _scrollToTempInsurance;

			// The Android title is set only for a plain visit; if any scroll flag is set, the
			// title stays unchanged.
			if(Xamarin.Forms.Device.RuntimePlatform.Equals("Android") && (!this.ScrollToGovServices && !this.ScrollToCarParts && !this.ScrollToBreakdown && !this.ScrollToCarFinance && !this.ScrollToTyres && !this.ScrollToTempInsurance))
            {
				Title = "Vehicle Details";
            }
			
            Vdm = _Vdm;

			InitializeComponent();

			// The subscription starts here so events are handled before the first OnAppearing,
			// which renews it.
			hub.Subscribe<ToggleVehicleInGarageEvent>(this, this.HandleToggleVehicleInGarageEvent);


			// The page is its own binding source, so the XAML binds to Vdm and IsMotorBike on this
			// object.
			BindingContext = this;

        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Unsubscribing before subscribing keeps exactly one handler for this page, even
			// though the constructor already subscribed.
			hub.Unsubscribe<ToggleVehicleInGarageEvent>(this);
			hub.Subscribe<ToggleVehicleInGarageEvent>(this, this.HandleToggleVehicleInGarageEvent);
			FrameToScrollTo = null;

			// The flags are checked in a fixed order, so if several are set the last one wins. For
			// example, with Breakdown and Tyres both true, TyresFrame is the target.
			if(ScrollToBreakdown)
            {
				FrameToScrollTo = BreakdownCoverFrame;
            }

			if (ScrollToCarParts)
			{
				FrameToScrollTo = PartsFrame;
			}

			if (ScrollToGovServices)
			{
				FrameToScrollTo = GovFrame;
			}

			if (ScrollToCarFinance)
			{
				FrameToScrollTo = CarFinanceFrame;
			}

			if (ScrollToTyres)
            {
				FrameToScrollTo = TyresFrame;
            }

			if(ScrollToTempInsurance)
            {
				FrameToScrollTo = TempInsuranceFrame;
            }

			if (FrameToScrollTo != null && HasPerformedScroll == false)
			{
				// The spinner is dismissed first, then the scroll starts half a second later on
				// the main thread.
				Device.BeginInvokeOnMainThread(async () =>
	 			{
					hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
	 				await Task.Delay(500);
	 				ScrollToFrame(null, null, FrameToScrollTo);
	 			});
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// After this, the page stops handling garage toggle events until it appears again.
			hub.Unsubscribe<ToggleVehicleInGarageEvent>(this);
		}

		async void OnTappedURL(object sender, EventArgs e)
		{
			string url = (string)((TappedEventArgs)e).Parameter;

			// Only links other than the theory test get the "copied to clipboard" toast.
			if (!((TappedEventArgs)e).Parameter.Equals(Constants.VS_THEORY_TEST))
			{
				hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, Vdm.VehicleDetails.Registration + " copied to clipboard", -1f));
			}

			if (((TappedEventArgs)e).Parameter.Equals(Constants.TEMPCOVER))
			{
				// The TEMPCOVER link gets the vehicle's registration appended to it.
				url += Vdm.VehicleDetails.Registration;
			}

			await Utility.ViewURL(url, true);

		}

		void ScrollToFrame(object sender, EventArgs e, Frame frame)
        {
			// The scroll is started but not awaited, so the flag is set before the animation ends.
			ScrollView.ScrollToAsync(frame, ScrollToPosition.Start, true);
			HasPerformedScroll = true;
		}

		async void ViewGalveTorTheoryTest(object sender, EventArgs e)
		{

			AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PRODUCTS_AND_SERVICES_USEFUL_LINKS, new Dictionary<String, String> { { "What", "View Theory Test" } });

			//if we are on ios - dependent on if they have downloaded vs theory test yt
			if (Xamarin.Forms.Device.RuntimePlatform.Equals("iOS"))
			{
				if (await Launcher.CanOpenAsync(new Uri("itms-apps://itunes.apple.com/app/id0000000000")))
				{
					await Launcher.OpenAsync(new Uri("itms-apps://itunes.apple.com/gb/app/id0000000000"));
				}
				else
				{
					await Utility.ViewURL(Constants.VS_THEORY_TEST, false);
				}
			}
			else
			{
				//lets do android - dependent on if they have downloaded our android app for vs theory test
				if (await Launcher.CanOpenAsync(new Uri("https://play.google.com/store/apps/details?id=com.example.theorytest")))
				{
					await Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=com.example.theorytest"));
				}
				else
				{
					await Utility.ViewURL(Constants.VS_THEORY_TEST, false);
				}
			}

		}
	}
}
