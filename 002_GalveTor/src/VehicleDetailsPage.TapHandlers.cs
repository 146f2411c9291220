/*
 * Drives the vehicle details page: it keeps a stored app-use counter that gates in-app review
 * prompts, rebinds the page when a new vehicle model arrives, and handles the page's taps. Most
 * tap handlers log an analytics event and then push a sub-page through Utility.DisplayPage, or
 * copy the registration to the clipboard before opening an external URL. The detailed-spec
 * purchase flow runs several checks in turn: a start guard, an overwrite confirmation, a terms
 * popup, a remote enabled flag and a server availability check, and only then the purchase. When
 * the purchase completes, an IapConsumableEvent reaches DetailedVehicleSpecReceived, which
 * publishes a ViewVehicleDetailsEvent for the same Vdm. That is the event type
 * HandleViewVehicleDetailsEvent takes. Vdm, ReviewRequestData and the hub are shared by all of
 * these, and RequestReivew reads ReviewRequestData without a null check, so
 * LoadAppReviewRequestData has to run first.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json;
using PCLStorage;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Debug = System.Diagnostics.Debug;
using GalveTor.Services;
using Ninject;

namespace GalveTor
{
    public partial class VehicleDetailsPage : BaseContentPage
    {
        /// <summary>
        /// Reads the stored JSON record, adds one to AppUseTotal and writes it back, so each call
        /// counts one use. For example, a stored total of 4 becomes 5. If nothing is stored, a new
        /// record starting at 1 is created and saved. Any exception, such as malformed JSON, is
        /// reported and shown as an email-support alert. In that case ReviewRequestData keeps
        /// whatever value it had before the call.
        /// </summary>
        private void LoadAppReviewRequestData()
        {
            try
            {
                var _dataModel = StorageService.getValueAsString(Constants.STORAGE_KEY_FOR_APP_REVIEW_REQUEST_DATA);
                // A null value takes the first-use branch below.
                if (_dataModel != null)
                {
                    ReviewRequestData = JsonConvert.DeserializeObject<ReviewRequestData>(_dataModel);
                    // AppUseTotal is nullable, and a stored record whose total is null is neither
                    // incremented nor saved, so it stays null.
                    if (ReviewRequestData.AppUseTotal != null)
                    {
                        ReviewRequestData.AppUseTotal += 1;
                        StorageService.storeString(Constants.STORAGE_KEY_FOR_APP_REVIEW_REQUEST_DATA, JsonConvert.SerializeObject(ReviewRequestData));
                    }
                }
                else
                {
                    ReviewRequestData = new ReviewRequestData();
                    ReviewRequestData.AppUseTotal = 1;
                    StorageService.storeString(Constants.STORAGE_KEY_FOR_APP_REVIEW_REQUEST_DATA, JsonConvert.SerializeObject(ReviewRequestData));
                }
            }
            catch (Exception _ex)
            {
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_PROBLEM_LOADING_APP_REVIEW_REQUEST_DATA, this, _ex);
                AlertSendEmail(Constants.GALVETOR, $"Sorry, an error occurred.\n\nPlease email us if you need support.", "Caught Exception", $"VehicleDetailsPage.LoadAppReviewRequestData()\n\n{_ex.Message}", true);
            }
        }

        /// <summary>
        /// Decides whether to publish a review request, and only ever by date. If no request has
        /// been made yet, it needs more than 9 recorded uses. After that, it needs 84 days (12 × 7)
        /// since the last request. Each time a gate passes, the date is stored, even on platforms
        /// where no event is published. This means every platform is throttled the same way.
        /// </summary>
        private void RequestReivew()
        {
            if (ReviewRequestData.LastReviewRequestDate == null)
            {
                // A total of 10 or more passes this check. A null total fails it, and so does a
                // total of 9.
                if (ReviewRequestData.AppUseTotal != null && ReviewRequestData.AppUseTotal > 9)
                {
                    if (Device.RuntimePlatform.Equals(Constants.OS_IOS) || Device.RuntimePlatform.Equals(Constants.OS_ANDROID))
                    {
                        hub.Publish<RequestReviewEvent>();
                    }

                    // Only the date part is stored, so the later comparison counts whole days and
                    // ignores the time of day.
                    ReviewRequestData.LastReviewRequestDate = DateTime.Now.Date;
                    StorageService.storeString(Constants.STORAGE_KEY_FOR_APP_REVIEW_REQUEST_DATA, JsonConvert.SerializeObject(ReviewRequestData));
                }
            }
            else
            {
                // check 12 weeks since last review request
                var _twelveWeeksLaterDate = ReviewRequestData.LastReviewRequestDate.Value.AddDays(12 * 7);
                // Compare > 0 means today must be strictly after the threshold. With the last
                // request on day 0, the threshold is day 84, so the first new request can come on
                // day 85.
                if (DateTime.Compare(DateTime.Now.Date, _twelveWeeksLaterDate) > 0)
                {
                    if (Device.RuntimePlatform.Equals(Constants.OS_IOS) || Device.RuntimePlatform.Equals(Constants.OS_ANDROID))
                    {
                        hub.Publish<RequestReviewEvent>();
                    }
                    ReviewRequestData.LastReviewRequestDate = DateTime.Now.Date;
                    StorageService.storeString(Constants.STORAGE_KEY_FOR_APP_REVIEW_REQUEST_DATA, JsonConvert.SerializeObject(ReviewRequestData));
                }
            }
        }
        /// <summary>
        /// Replaces Vdm with the incoming model and recomputes the flags that come from it. It then
        /// raises change notifications so the bindings read every dependent getter again, and
        /// finally picks the title icon from the vehicle type.
        /// </summary>
        private void HandleViewVehicleDetailsEvent(ViewVehicleDetailsEvent viewVehicleDetailsEvent)
        {
            AnalyticsManager.LegacySubmitUXAnalytic(Constants.UX_ANALYTIC_CONFUSED_PRESENTED);
            Vdm = viewVehicleDetailsEvent.VelmeVikModel;
            // MotAvailable is true as long as there is at least one MOT record, whatever the
            // results of those tests.
            if (Vdm.VehicleMotData.Count > 0)
            {
                MotAvailable = true;
            }
            else
            {
                MotAvailable = false;
            }

            // Row 0 of the purchase grid is shown at a height of 35 only for electric vehicles.
            // For all other vehicles it collapses to 0.
            if (IsElectric)
            {
                DetailedVehicleSpecPurchaseGrid.RowDefinitions[0].Height = 35;
            }
            else
            {
                DetailedVehicleSpecPurchaseGrid.RowDefinitions[0].Height = 0;
            }

            // LastValidMot is recomputed for the new Vdm here, and OnTappedMot reads it later to
            // choose which MOT record to open.
            CalculateLastValidMot();
            RefreshTaxStatus();
            RefreshMotStatus();       

            // These notifications tell the bindings to read each listed property again for the
            // newly assigned Vdm.
            OnPropertyChanged(nameof(IsInGarage));
            OnPropertyChanged(nameof(IsInArchive));
            OnPropertyChanged(nameof(TapTextIsVisible));
            OnPropertyChanged(nameof(MotStatusIcon));
            OnPropertyChanged(nameof(MotStatusTitle));
            OnPropertyChanged(nameof(MotStatusSubtitle));
            
            OnPropertyChanged(nameof(ValidMot));
            OnPropertyChanged(nameof(NoValidMot));
            OnPropertyChanged(nameof(DateOfReg));
            OnPropertyChanged(nameof(DateOfRegWithDVLA));
            OnPropertyChanged(nameof(DisplayDateOfRegWtihDVLA));
            OnPropertyChanged(nameof(CylinderCapacity));
            OnPropertyChanged(nameof(RevenueWeight));
            OnPropertyChanged(nameof(VehicleAge));
            OnPropertyChanged(nameof(QuotePending));
            OnPropertyChanged(nameof(DisplayEmissionsGraph));
            OnPropertyChanged(nameof(EmissionsGraphMarker));
            OnPropertyChanged(nameof(FinanceBgColour));
            OnPropertyChanged(nameof(FinanceTextColour));
            OnPropertyChanged(nameof(CheckTextColour));
            OnPropertyChanged(nameof(StolenBgColour));
            OnPropertyChanged(nameof(WrittenOffBgColour));
            OnPropertyChanged(nameof(ScrappedBgColour));
            OnPropertyChanged(nameof(ExportedBgColour));
            OnPropertyChanged(nameof(ExportedTextColour));
            OnPropertyChanged(nameof(AdditionalBgColour));
            OnPropertyChanged(nameof(AdditionalTextColour));
            OnPropertyChanged(nameof(DisplayDetailedVehicleSpec));
            OnPropertyChanged(nameof(DisplayDetailedSpecExample));
            OnPropertyChanged(nameof(DisplayLegacyExtendedData));

            // UpdatePremiumAndLoggedIn runs before the stolen-check notifications that follow it.
            UpdatePremiumAndLoggedIn();
            OnPropertyChanged(nameof(HasFreeStolenCheckData));
            OnPropertyChanged(nameof(HasVIN));
            OnPropertyChanged(nameof(StolenStatusColour));
            OnPropertyChanged(nameof(DisplayFreeStolenCheckPanel));
            CheckLatestMotIsFail();

            // HasInsuranceQuote is set only when a guest or member quote flag is present, and it
            // is true only while no quote is pending. If neither flag is set, it keeps its
            // previous value.
            if (Vdm.PVD.InsuranceData.ConfusedIsGuestQuote || Vdm.PVD.InsuranceData.ConfusedIsMemberQuote)
            {
                if (!QuotePending)
                {
                    HasInsuranceQuote = true;
                }
                else
                {
                    HasInsuranceQuote = false;
                }
            }

            // The FontImageSource and the TitleIcon string are kept in step, and both start from
            // the default glyph. Each later matching check overwrites both, so for a vehicle that
            // matches several checks the last one wins: the LGV/HGV check beats motorbike/trike,
            // which beats car.
            var _titleIcon = new FontImageSource()
            {
                FontFamily = "FontAwesomeProSolid",
                Glyph = "\uF1B9",
                Size = 25
            };
            TitleIcon = "\uF1B9";
            if (IsCar)
            {
                // Fuel is upper-cased before the substring tests, so a value such as "hybrid
                // electric" still contains "HYBRID". Because the || short-circuits, Fuel is never
                // read when IsElectric is true.
                if (IsElectric || Vdm.VehicleDetails.Fuel.ToUpper().Contains("HYBRID") || Vdm.VehicleDetails.Fuel.ToUpper().Contains("CELLS"))
                {
                    _titleIcon.Glyph = "\uE342";
                    TitleIcon = "\uE342";
                }
            }
            if (IsMotorbike || IsTrike)
            {
                _titleIcon.Glyph = "\uF21C";
                TitleIcon = "\uF21C";
            }
            if (IsLGVorHGV)
            {
                _titleIcon.Glyph = "\uF0D1";
                TitleIcon = "\uF0D1";
            }
                        
            // The finished icon is assigned only after all the type checks have run.
            IconImageSource = _titleIcon;
        }

        /// <summary>
        /// Looks up a stored push event for this registration. If one exists, it asks the user, and
        /// a "Yes" opens the quote page with dueToPush = true, which records the visit as
        /// push-driven.
        /// </summary>
        private async void CheckForPendingConfusedQuoteResponse()
        {
            if (PushManager.GetConfusedPushEvent(StorageService, Vdm.VehicleDetails.Registration) != null)
            {
                if (await DisplayAlertPopup(Constants.GALVETOR, $"There is Quick Quote available for this vehicle\n\nWould you like to view it?", "Yes", $"No, thanks"))
                {
                    await DisplayInsuranceQuotePage(true);
                }
            }
        }

        /// <summary>
        /// The URL comes from the tap gesture's Parameter and is cast to string, so the gesture has
        /// to supply a string. The registration is copied first so the user can paste it into the
        /// web page that opens.
        /// </summary>
        private async void OnTappedULEZCheck(object sender, EventArgs e)
        {
            string _url = (string)((TappedEventArgs)e).Parameter;
            Clipboard.SetTextAsync(Vdm.VehicleDetails.Registration);
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, $"{Vdm.VehicleDetails.Registration} copied to clipboard", -1));
            await Utility.ViewURL(_url);
        }

        /// <summary>
        /// Sets LastValidMot to the index of the first record whose TestResult is true. For results
        /// [fail, pass, pass] that is 1. If the list is empty or no test passed, it stays 0, which
        /// is also the index of the first record.
        /// </summary>
        private void CalculateLastValidMot()
        {
            LastValidMot = 0;
            if (Vdm.VehicleMotData.Count > 0)
            {
                for (int i = 0; i < Vdm.VehicleMotData.Count; i++)
                {
                    if (Vdm.VehicleMotData[i].TestResult)
                    {
                        LastValidMot = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A transparent caret colour works as the disabled state here: the tap does nothing unless
        /// the caret is visible.
        /// </summary>
        private async void OnTappedTax(object sender, EventArgs e)
        {
            if (!TaxCaretTextColour.Equals(Color.Transparent))
            {
                await Utility.DisplayPage(this, typeof(VehicleTaxPage), "VehicleTaxPage", async () =>
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "Tax Tapped" } });
                    await Navigation.PushAsync(new VehicleTaxPage(Vdm));
                });
            }
        }

        /// <summary>
        /// Chooses the MOT record to open. It opens index 0 when there is no valid MOT or when the
        /// latest test failed, and LastValidMot otherwise. For example, ValidMot true,
        /// LatestMotFail false and LastValidMot 2 opens record 2. With no MOT records, nothing is
        /// opened.
        /// </summary>
        private async void OnTappedMot(object sender, EventArgs e)
        {
            int _mot = 0;
            if (Vdm.VehicleMotData.Count > 0)
            {
                if (ValidMot)
                {
                    if (LatestMotFail)
                    {
                        _mot = 0;
                    }
                    else
                    {
                        _mot = LastValidMot;
                    }
                }
                else
                {
                    _mot = 0;
                }

                await Utility.DisplayPage(this, typeof(MotDetailsPage), "MotDetailsPage", async () =>
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "MOT Tapped" } });
                    await Navigation.PushAsync(new MotDetailsPage(Vdm, _mot, "Vehicle Details"));
                });
            }
        }

        /// <summary>
        /// Returns immediately for users who are not both premium and logged in. Otherwise there
        /// are three outcomes. If Police is null, nothing happens. If the vehicle is marked stolen,
        /// a popup offers to call. If it is not marked stolen, a popup shows the last check time
        /// and can open the vehicle check page.
        /// </summary>
        private async void OnTappedPoliceStolenCheck(object sender, EventArgs e)
        {
            if (!HasPremiumIAPAndLoggedIn)
                return;

            if (Vdm.Police != null && Vdm.Police.IsStolen)
            {
                if (await DisplayAlertPopup(Constants.GALVETOR, $"This registration or VIN has been recorded as stolen on the Police National Computer (PNC).\n\nYou may want to contact police on 101 (non-emergency) to report that you have located a stolen vehicle.\n\nTo check the stolen status for this registration on the insurance database, please purchase a BASIC or ADVANCED vehicle check.", "Call 101", "Done", "#FF2E00"))
                {
                    // CanOpenAsync is false on devices with no tel: handler. In that case the
                    // number is copied to the clipboard instead.
                    if (await Launcher.CanOpenAsync(new Uri("tel:101")))
                    {
                        await Launcher.OpenAsync(new Uri("tel:101"));
                    }
                    else
                    {
                        Clipboard.SetTextAsync("101");
                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, $"telephone number copied to clipboard", -1));
                    }
                }
            }
            else
            {
                if (Vdm.Police != null && !Vdm.Police.IsStolen)
                {
                    // The message mentions the VIN only when one is held. The date prints as "dd
                    // MMM yyyy" and the time in the short "t" pattern.
                    var _vinDescription = HasVIN ? " and VIN" : "";
                    var _message = $"This registration{_vinDescription} has not been recorded as stolen on the Police National Computer (PNC) as of {Vdm.LastStolenCheckDateTime:dd MMM yyyy} at {Vdm.LastStolenCheckDateTime:t}.\n\nAny changes to the stolen status on the PNC can take up to 48hrs to appear.\n\nTo check the stolen status for this registration on the insurance database purchase a BASIC or ADVANCED vehicle check.";
                    if (await DisplayAlertPopup(Constants.GALVETOR, _message, $"Check Now", null, "#FF2E00"))
                    {
                        // Null sender and args are passed because OnTappedVehiceHistoryCheck uses
                        // neither of them.
                        OnTappedVehiceHistoryCheck(null, null);
                    }
                }
            }
        }

        private async void OnTappedPoliceForce(object sender, EventArgs e)
        {
            await Utility.ViewURL(Constants.POLICE_FORCE_PNC_CODES_URL, false);
        }

        /// <summary>
        /// Pushes the existing VehicleCheckPage instance rather than creating a new one, so state
        /// held on that page carries over from one visit to the next.
        /// </summary>
        private async void OnTappedVehiceHistoryCheck(object sender, EventArgs e)
        {
            await Utility.DisplayPage(this, typeof(VehicleCheckPage), "VehicleCheckPage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "Vehicle Check Tapped" } });
                await Navigation.PushAsync(VehicleCheckPage);
            });
        }

        private async void OnTappedInsuranceQuote(object sender, EventArgs e)
        {
            await DisplayInsuranceQuotePage();
        }

        private async void OnTappedTyreData(object sender, EventArgs e)
        {
            await Utility.DisplayPage(this, typeof(TyreDataPage), "TyreDataPage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "Tyre Data Tapped" } });
                await Navigation.PushAsync(new TyreDataPage(Vdm));
            });
        }

        /// <summary>
        /// The analytics entry depends on the caller. Push-triggered opens log a push event; taps
        /// log a tap event plus a legacy UX entry. The page is pushed only when it is not already
        /// on top, so a push arriving while the quote page is showing does not stack a second copy.
        /// </summary>
        private async Task DisplayInsuranceQuotePage(bool dueToPush = false)
        {
            if (dueToPush)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "Confused.com Insurance Quote Push Received" } });
            }
            else
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "Confused.com Insurance Quote Tapped" } });
                AnalyticsManager.LegacySubmitUXAnalytic(Constants.UX_ANALYTIC_CONFUSED_QUICK_QUOTE_CLICKED);
            }

            if (!IsInsuranceQuotePageOnTop())
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_SHOW_PAGE, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_PAGE, "InsuranceQuotePage" } });
                await Navigation.PushAsync(new InsuranceQuotePage(Vdm, StorageService));
            }
        }

        /// <summary>
        /// Returns true only when the app's current page is non-null and equals the
        /// InsuranceQuotePage type.
        /// </summary>
        private bool IsInsuranceQuotePageOnTop()
        {
            if (GalveTorApp.GetCurrentPage() != null && GalveTorApp.GetCurrentPage().Equals(typeof(InsuranceQuotePage)))
                return true;

            return false;
        }

        /// <summary>
        /// Copies the registration and shows a toast before leaving the app, so the user can paste
        /// the registration on the insurance lookup site.
        /// </summary>
        private async void OnTappedInsurance(object sender, EventArgs e)
        {
            AnalyticsManager.LegacySubmitUXAnalytic(Constants.UX_ANALYTIC_MIB_INSURANCE_CLICKED);
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "AskMID Insurance Check Tapped" } });
            Clipboard.SetTextAsync(Vdm.VehicleDetails.Registration);
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, $"{Vdm.VehicleDetails.Registration} copied to clipboard", -1));
            await Utility.ViewURL(Constants.ASK_MID);
        }

        /// <summary>
        /// The registration is copied inside the navigation callback, with no toast, just before
        /// the products page is pushed.
        /// </summary>
        private async void OnTappedProductsAndServices(object sender, EventArgs e)
        {
            await Utility.DisplayPage(this, typeof(ProductsAndServicesPage), "ProductsAndServicesPage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "Products & Services Tapped" } });
                AnalyticsManager.LegacySubmitUXAnalytic(Constants.UX_ANALYTIC_PRODUCTS_AND_SERVICES_CLICKED);
                Clipboard.SetTextAsync(Vdm.VehicleDetails.Registration);
                await Navigation.PushAsync(new ProductsAndServicesPage(Vdm));
            });
        }

        /// <summary>
        /// Copies the registration and shows a toast before opening the report-no-MOT URL, the same
        /// pattern as the other external-site handlers.
        /// </summary>
        private async void OnTappedReportNoMot(object sender, EventArgs e)
        {
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "Report No MOT Tapped" } });
            Clipboard.SetTextAsync(Vdm.VehicleDetails.Registration);
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, $"{Vdm.VehicleDetails.Registration} copied to clipboard", -1));
            await Utility.ViewURL(Constants.DVLA_REPORT_VEHICLE_NO_MOT);
        }

        /// <summary>
        /// Follows the same copy, toast and open-URL pattern, this time with the report-no-tax URL.
        /// </summary>
        private async void OnTappedReportNoTax(object sender, EventArgs e)
        {
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "Report No Tax Tapped" } });
            Clipboard.SetTextAsync(Vdm.VehicleDetails.Registration);
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, $"{Vdm.VehicleDetails.Registration} copied to clipboard", -1));
            await Utility.ViewURL(Constants.DVLA_REPORT_VEHICLE_NO_TAX);
        }

        /// <summary>
        /// The analytics event is logged before the popup, so it is recorded even when the user
        /// cancels. The registration is copied and the URL opened only after the user confirms.
        /// </summary>
        private async void OnTappedIncorrectTaxStatus(object sender, EventArgs e)
        {
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "Incorrect Tax Status Tapped" } });
            if (await DisplayAlertPopup("Incorrect Tax Status?", "If you have just taxed or made a SORN it can take up to 5 working days for the tax status to update.\n\nYou can check with your bank/building society to confirm your payment was successful.\n\nIf the tax status is still incorrect after 5 working days please contact DVLA.", $"Contact DVLA", "Cancel"))
            {
                Clipboard.SetTextAsync(Vdm.VehicleDetails.Registration);
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, $"{Vdm.VehicleDetails.Registration} copied to clipboard", -1));
                await Utility.ViewURL(Constants.DVLA_CONTACT);
            }
        }

        /// <summary>
        /// The scroll is animated and not awaited, so the handler returns before scrolling
        /// finishes.
        /// </summary>
        private void ScrollToPurchase(object sender, EventArgs e)
        {
            ScrollView.ScrollToAsync(PurchaseDetailedSpecFrame, ScrollToPosition.Start, true);
        }

        /// <summary>
        /// The sender must be a Button whose CommandParameter is a VehicleCheckTypeEnum, because
        /// that value sets the purchase level. If PreventStart returns true, only an analytics
        /// event is logged. Each later step can stop the flow: the overwrite confirmation, the
        /// terms popup, the remote enabled check, and the server availability result.
        /// </summary>
        private async void PurchaseDetailedVehicleSpec(object sender, EventArgs e)
        {
            if (!await PreventStart())
            {
                var _detailedSpecLevel = (VehicleCheckTypeEnum)((Button)sender).CommandParameter;
                // The purchase manager is resolved from the Ninject kernel before any prompt
                // appears, so it is ready for both purchase paths below.
                var _purchaseManager = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();

                // A vehicle that is already checked or already has spec data needs explicit
                // consent, because the purchase overwrites the existing spec.
                if (Vdm.IsVehicleChecked || Vdm.IsDetailedVehicleSpecAvailable)
                {
                    if (!await DisplayAlertPopup("Purchase Detailed Spec?", "This vehicle already contains detailed vehicle spec information.\n\nAre you sure you want to purchase again?\n\nAll detailed vehicle spec data be overwritten.", "OK", "Cancel"))
                    {
                        return;
                    }

                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "Purchase - Checking again" } });
                }

                if (await DisplayAlertPopup("Purchase Detailed Spec?", "By purchasing, you agree to the Terms of Service.\n\nThis digital product will be available instantly and non-returnable as per The Consumer Contracts Regulations 2013.\n\nYour refund rights for faulty or misdescribed goods remain unaffected.", "OK"))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "Purchase - Detailed Spec" } });
                    if (await IsDetailedVehicleSpecEnabled())
                    {
                        // The spinner stays up on the fully-available path, where nothing below
                        // dismisses it. DetailedVehicleSpecReceived dismisses it once the purchase
                        // event comes back.
                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Contacting GalveTor..."));
                        var _platform = await _purchaseManager.GetAppStorePlatformAsString(false);
                        var _vehicleCheckAvailabilityResult = await SimpleService.GetAvailabilityCheck(Vdm.VehicleDetails.Registration, _platform, VehicleCheckTypeEnumMethods.ConvertToWebServiceLevelParameter(_detailedSpecLevel));
                        if (_vehicleCheckAvailabilityResult.Success)
                        {
                            if (_vehicleCheckAvailabilityResult.dvsAvailability.IsAvailable)
                            {
                                await _purchaseManager.PurchaseConsumableVehicleCheck(_detailedSpecLevel, Vdm.VehicleDetails.Registration);
                            }
                            else
                            {
                                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
                                // Partial data is still offered. For example, QtyFieldsPresent 0
                                // with NoTyreData false still opens the popup. Only when both are
                                // empty does the user get the "no data" alert.
                                if (_vehicleCheckAvailabilityResult.dvsAvailability.QtyFieldsPresent > 0 || !_vehicleCheckAvailabilityResult.dvsAvailability.NoTyreData)
                                {
                                    if (await DisplayDetailedVehicleSpecPopup(_vehicleCheckAvailabilityResult.dvsAvailability))
                                    {
                                        await _purchaseManager.PurchaseConsumableVehicleCheck(_detailedSpecLevel, Vdm.VehicleDetails.Registration);
                                    }
                                }
                                else
                                {
                                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
                                    await DisplayAlert(Constants.GALVETOR, $"Sorry, there is no Detailed Vehicle Spec data available for this vehicle.\n\nThis may be due to the vehicle age or if it has been imported.\n\nPlease contact us if you require further support.", Constants.BTN_TEXT_OK);
                                }
                            }
                        }
                        else
                        {
                            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
                            // A default message is written back into the result when the server
                            // sends none, so the alert and the email body both carry the same
                            // text.
                            if (_vehicleCheckAvailabilityResult.ServiceMessage == null)
                            {
                                _vehicleCheckAvailabilityResult.ServiceMessage = $"Unable to proceed with purchase due to a network issue (vehicleCheckAvailabilityResult.dvsAvailability)\n\nPlease email us.";
                            }
                            AlertSendEmail(Constants.GALVETOR, _vehicleCheckAvailabilityResult.ServiceMessage, "IAP - Detailed Vehicle Spec Support", $"Vehicle Reg: {Vdm.VehicleDetails.Registration}\n\nServer Message: {_vehicleCheckAvailabilityResult.ServiceMessage}", true);
                        }
                    }
                }
            }
            else
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "Purchase - Prevent Start" } });
            }
        }

        /// <summary>
        /// Pushes the popup without animation and waits on its PopupClosedTask, whose boolean
        /// result is the user's choice. Any exception is reported and returns false, so the caller
        /// skips the purchase.
        /// </summary>
        private async Task<bool> DisplayDetailedVehicleSpecPopup(VehicleCheckDvsAvailability _dvsAvailability)
        {
            try
            {
                var _popup = new Popups.DetailedVehicleSpecPopup(_dvsAvailability);
                await PopupNavigation.Instance.PushAsync(_popup, false);
                return await _popup.PopupClosedTask;
            }
            catch (Exception _ex)
            {
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_PROBLEM_LOADING_CUSTOM_POP_UP, this, _ex);
                AlertSendEmail(Constants.GALVETOR, $"Sorry, an error occurred.  Please contact us.", "IAP - Detailed Vehicle Spec Support", $"Vehicle Reg: {Vdm.VehicleDetails.Registration}\n\nServer Message: {_ex.InnerException}", true);
                return false;
            }
        }

        /// <summary>
        /// Asks for the same overwrite consent as a new purchase, then hands the restore to
        /// RestorePurchaseService without awaiting it.
        /// </summary>
        private async void RestorePurchase(object sender, EventArgs e)
        {
            if (Vdm.IsVehicleChecked || Vdm.IsDetailedVehicleSpecAvailable)
            {
                if (!await DisplayAlertPopup("Restore Purchase?", "This vehicle already contains detailed vehicle spec information.\n\nAre you sure you want to restore a purchase for this vehicle?\n\nAll detailed vehicle spec data be overwritten.", "OK", "Cancel"))
                {
                    return;
                }
            }
            RestorePurchaseService.RestoreConsumablePurchase(Vdm, this);
        }

        /// <summary>
        /// Fetches a fresh startup response on every call. The result is true only when the
        /// response exists, succeeded and does not flag detailed spec as disabled. Otherwise the
        /// user sees either the server's disabled message or a generic connection error, and the
        /// method returns false.
        /// </summary>
        private async Task<bool> IsDetailedVehicleSpecEnabled()
        {
            var _returnVal = false;
            var _tempStartupResponse = await SimpleService.GetStartupResponse(true, false);
            if (_tempStartupResponse != null && _tempStartupResponse.Success)
            {
                if (_tempStartupResponse.DetailedVehicleSpecDisabled)
                {
                    await DisplayAlertPopup(Constants.GALVETOR, _tempStartupResponse.DetailedVehicleSpecDisabledMessage);
                }
                else
                {
                    _returnVal = true;
                }
            }
            else
            {
                await DisplayAlertPopup(Constants.GALVETOR, Constants.ServerConnectionError);
            }
            return _returnVal;
        }     

        /// <summary>
        /// Logs the tap, then opens the terms URL with the second argument set to false.
        /// </summary>
        private async void ViewTermsAndConditions(object sender, EventArgs e)
        {
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "View Terms of Service" } });
            await Utility.ViewURL(Constants.VS_TOS, false);
        }

        /// <summary>
        /// The share link is built from the search prefix, then the registration, then the share
        /// suffix. RequestAsync is not awaited, so the analytics event is logged when the share
        /// sheet is requested, not when sharing completes.
        /// </summary>
        private void ShareVehicle(object sender, EventArgs e)
        {
            Share.RequestAsync(new ShareTextRequest
            {
                Uri = $"{Constants.VS_INITIAL_REPORT_SEARCH}{Vdm.VehicleDetails.Registration}{Constants.VS_VEHICLE_SHARE}",
                Text = $"GalveTor Initial Report for {Vdm.VehicleDetails.Make} {Vdm.VehicleDetails.Model} VRM: {Vdm.VehicleDetails.Registration}\n",
                Subject = null,
                Title = Constants.GALVETOR,
            });
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "Share Vehicle" } });
        }

        private async void ReportVehicle(object sender, EventArgs e)
        {
            await Utility.DisplayPage(this, typeof(ProductsAndServicesPage), "VehicleReportingPage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { Constants.ANALYTIC_EVENT_DATA_KEY_WHAT, "Report Vehicle Tapped" } });
            });
        }

        /// <summary>
        /// Ignores purchases that are not detailed spec, and purchases for any other registration.
        /// string.Equals is ordinal and case-sensitive, so "AB12CDE" and "ab12cde" do not match.
        /// </summary>
        private void HandleIapConsumableEvent(IapConsumableEvent evt)
        {
            if (evt.IsDetailedVehicleSpec && evt.Registration.Equals(Vdm.VehicleDetails.Registration))
            {
                DetailedVehicleSpecReceived();
            }
        }


        /// <summary>
        /// Runs on the main thread because it touches the UI. It clears the spinner left by the
        /// purchase flow and publishes a ViewVehicleDetailsEvent carrying the same Vdm so the page
        /// rebinds. It waits 500 ms so the new layout is in place, then scrolls to the spec frame.
        /// </summary>
        public void DetailedVehicleSpecReceived()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
                hub.Publish(new ViewVehicleDetailsEvent(Vdm, "VehicleChecked"));
                await Task.Delay(500);          //give UI a chance to refresh before scroll
                await ScrollView.ScrollToAsync(DetailedVehicleSpecFrame, ScrollToPosition.Start, true);
                Logger.Log(this, $"inGarage={IsInGarage}");
            });
        }

        /// <summary>
        /// Iterates over a copy of PopupStack, because RemovePageAsync changes the stack and
        /// enumerating a snapshot keeps those removals from disturbing the loop. Only navigation
        /// drawer popups are removed; every other popup stays.
        /// </summary>
        private async Task helper()
        {
            foreach (var popup in new List<PopupPage>(PopupNavigation.Instance.PopupStack))
                if (popup is Popups.VehicleDetailsNavDrawerPopup)
                    await PopupNavigation.Instance.RemovePageAsync(popup);
        }

        /// <summary>
        /// Forwards to ToggleNavigationDrawer, so the promo icon opens and closes the same drawer
        /// as its usual trigger.
        /// </summary>
        private void PromoIcon_Tapped(object sender, EventArgs e) => ToggleNavigationDrawer(sender, e);

        /// <summary>
        /// Forwards to the stolen-check handler, so the premium gate and the popups are the same
        /// from both entry points.
        /// </summary>
        private void OnDisplayStoleCheckInfo(object sender, EventArgs e) => OnTappedPoliceStolenCheck(sender, e);

        /// <summary>
        /// When called off the main thread, the removal is queued on the main thread. The returned
        /// Task then completes without waiting for the drawer to close.
        /// </summary>
        public async Task HideNavigationDrawer(object sender, EventArgs e)
        {
            if (MainThread.IsMainThread)
            {
                await helper();
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(async () => await helper());
            }
        }
    }
}
