/*
 * Turns typed registration text into a search. The search is served from the garage or from the
 * search service, and the outcome goes out as pub/sub hub events (spinner, page switches, vehicle
 * details) or as alert popups. A scan (ANPR) search takes a separate route: its result, found or
 * not, is kept in Vdm and shown through DisplayANPRPopup, and LoadANPRVehicleDetails later files
 * it and keeps or deletes the captured image. Special codes typed into the registration entry and
 * confirmed by tapping the image drive a developer mode. That mode can switch the service base
 * URL, load or delete test garages, complete purchases and run push diagnostics. The methods share
 * page state (UnformattedVehicleReg, Vdm, ANPRImagePath, devMode) and static values in Constants,
 * such as MAXIMUM_REG_CHARS and BASE_SERVICE_URL, that other code also reads.
 */
using Ninject;
using Plugin.CrossShovePlugin;
using Plugin.CrossShovePlugin.Models;
using Plugin.Media;
using PubSub;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using GalveTor.CustomRenderers;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalveTor
{
    public partial class HomePage : CustomKeyboardPage
    {
        /// <summary>
        /// Searches for UnformattedVehicleReg and does nothing at all when HasNetworkConnection
        /// returns false. With isANPRSearch set, no spinner events are published and both outcomes
        /// end in DisplayANPRPopup through Vdm instead of publishing page events.
        /// addToSearchHistory only matters for a normal search that the service answers; garage
        /// hits are always added by LoadFromGarage.
        /// </summary>
        public async Task PerformVehicleSearch(bool addToSearchHistory, bool isANPRSearch = false)
        {
            if (await HasNetworkConnection())
            {
                //this is the main function of this page, search the vehicle, whether autocompleted or manual entry
                if(!isANPRSearch)
                {
                    // The publish is started on a thread-pool task and not awaited, so the garage
                    // check and service call below go ahead without waiting for spinner
                    // subscribers.
                    Task.Run(() => hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading vehicle details...", -1)));
                }

                // A normal search for a vehicle already in the garage refreshes the stored copy
                // instead of calling the search service. Scan searches skip this branch so their
                // result always reaches the scan popup.
                if (VelmeVikService.Instance.IsInGarage(UnformattedVehicleReg) && !isANPRSearch)
                {
                    //if it's in the garage, refresh it and stop
                    await LoadFromGarage(UnformattedVehicleReg);
                    // The tabbed page is requested first and is then handed the model that
                    // LoadFromGarage just refreshed and stored in the service.
                    hub.Publish(new ShowPageEvent(ShowPageEvent.PageTypeEnum.TabbedViewPage));
                    hub.Publish(new ViewVehicleDetailsEvent(VelmeVikService.Instance.GetVdm(UnformattedVehicleReg)));
                    // Clears the entry so the page is empty when the user comes back to it.
                    ClearVehicleReg();
                    return;
                }

                // The result signals success with a null ServiceMessage; on failure ServiceMessage
                // holds server text that the branches below match by substring.
                VelmeVikModel vdm = await simpleService.Search(UnformattedVehicleReg, false);
                // A null message is not enough on its own: a success whose Registration is an
                // empty string is still treated as no details found.
                if (vdm.ServiceMessage == null)
                {
                    //if successful found the vehicle
                    if ("".Equals(vdm.VehicleDetails.Registration))
                    {
                        // The spinner is only dismissed when this method displayed it, which is
                        // never for a scan search.
                        if (!isANPRSearch)
                        {
                            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));
                        }
                        // This alert is awaited for scan searches too, so a scan with an empty
                        // registration gets this popup instead of the scan popup.
                        await DisplayAlertPopup("No Vehicle Details", COMMON_FORMATTING_MESSAGE);
                    }
                    else
                    {
                        //if its the scan button, pop up an alert first
                        if (isANPRSearch)
                        {
                            // Stored on the page so that DisplayANPRPopup and the later
                            // LoadANPRVehicleDetails both work on this same result.
                            Vdm = vdm;
                            await DisplayANPRPopup();
                        }
                        else
                        {
                            //if its a normal search, load the vd view
                            VelmeVikService.Instance.LastVdm = vdm;
                            // Garage hits are added to history unconditionally in LoadFromGarage;
                            // here it depends on the caller's flag.
                            if (addToSearchHistory)
                            {
                                VelmeVikService.Instance.AddToSearchHistory(vdm, false);
                            }
                            hub.Publish(new ShowPageEvent(ShowPageEvent.PageTypeEnum.TabbedViewPage));
                            hub.Publish(new ViewVehicleDetailsEvent(vdm));
                            ClearVehicleReg();
                        }
                    }
                }
                else if (!isANPRSearch)
                {
                    // The spinner is dismissed before any alert, because each alert below waits
                    // for the user. The message is lowercased and tested in order, and the first
                    // match wins. A message containing both "vehicle not found" and "please
                    // create" shows only the not-found alert.
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));

                    //if failed search the vehicle
                    if (vdm.ServiceMessage.ToLower().Contains("vehicle not found"))
                    {
                        //if the service says its not found, display not found message
                        await DisplayAlertPopup("No Vehicle Details", "There are no details returned from DVLA or DVSA for vehicle registration:\n\n" + vdm.VehicleDetails.Registration +
                            "\n\nThe reason for this will be one of the following:" +
                            "\n\n  • vehicle has had a plate change" +
                            "\n  • vehicle is no longer on the road" +
                            "\n  • vehicle is not registered in the UK" +
                            "\n  • vehicle registration is incorrect (typo?)" +
                            "\n  • vehicle has been scrapped / exported" +
                            "\n  • vehicle is recently registered with the DVLA (e.g. new / import)");
                    }
                    else if (vdm.ServiceMessage.ToLower().Contains("please create"))
                    {
                        //if the service says need a user account, prompt registration
                        if (await DisplayAlertPopup("GalveTor", "Free search limit reached.\n\nPlease register or log in to continue."
                            , "Register / Log In", null, ((Color)Application.Current.Resources["VSGreen"]).ToHex()))
                        {
                            //the promo ribbon now has a toggle button to MyDetails, hence this
                            ProfileButtonClicked(null, null);
                        }
                    }
                    else if (vdm.ServiceMessage.ToLower().Contains("please upgrade"))
                    {
                        //if the service says need a premium account, prompt premium signup
                        if (await DisplayAlertPopup("GalveTor", "Free search limit reached.\n\nPlease upgrade to continue.",
                            "View Details", null, ((Color)Application.Current.Resources["VSGreen"]).ToHex()))
                        {
                            // The analytics constant tells DisplayPremiumDetails that the premium
                            // screen was reached from the search-limit prompt.
                            await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_LIMIT_SEARCH);
                        }
                    }
                    else
                    {
                        // Any other server message is shown as it is, with the registration and
                        // the raw message passed as the support text. For reg AB12CDE that text is
                        // "Vehicle Reg: AB12CDE\n\nServer Message: " followed by the message.
                        AlertSendEmail("GalveTor", vdm.ServiceMessage, "Vehicle Search Support", "Vehicle Reg: " + UnformattedVehicleReg + "\n\nServer Message: " + vdm.ServiceMessage, false);
                    }
                }
                else
                {
                    //if the scan search failed, show the scan popup with a not found vehicle
                    Vdm = vdm;
                    // The failed result is reused but its VehicleDetails is replaced with a fresh
                    // object. Its make is the not-found constant, its model is "-", and its
                    // registration is the typed text, so the scan popup can show a placeholder
                    // vehicle.
                    Vdm.Success = false;
                    Vdm.VehicleDetails = new VehicleDetails();
                    Vdm.VehicleDetails.Make = Constants.VEHICLE_NOT_FOUND;
                    Vdm.VehicleDetails.Model = "-";
                    Vdm.VehicleDetails.Registration = UnformattedVehicleReg;
                    await DisplayANPRPopup();
                }
            }
        }

        /// <summary>
        /// Refreshes the garage copy of vehicleReg, passing any supplied model through to
        /// UpdateIndividualVehicle. After the await it looks the vehicle up again by registration,
        /// makes that result LastVdm and adds it to search history. Callers must have checked
        /// IsInGarage first, since GetVdm is used without a null check.
        /// </summary>
        private async Task LoadFromGarage(string vehicleReg, VelmeVikModel velmeVikModel = null)
        {
            // refresh it and reload the model
            await VelmeVikService.Instance.UpdateIndividualVehicle(VelmeVikService.Instance.GetVdm(vehicleReg), false, velmeVikModel);
            VelmeVikService.Instance.LastVdm = VelmeVikService.Instance.GetVdm(vehicleReg);
            VelmeVikService.Instance.AddToSearchHistory(VelmeVikService.Instance.LastVdm, false);
        }

        /// <summary>
        /// PreventStart returning true blocks the navigation; otherwise the entry is cleared and
        /// the garage tab is requested through the hub.
        /// </summary>
        async void GarageButtonClicked(System.Object sender, System.EventArgs e)
        {
            if(!await PreventStart())
            {
                VehicleRegText.Text = "";
                hub.Publish(new ShowPageEvent(ShowPageEvent.PageTypeEnum.GaragePage, ShowPageEvent.TabbedPageTypeEnum.GaragePage));
            }
        }

        // ANPR START

        private void EnableDevMode()
        {
            // Does nothing when dev mode is already on, so this can only switch it on. Writing the
            // magic code into UnformattedVehicleReg and calling ImageTapped sends the toggle
            // through the same path as a typed code.
            if (!devMode)
            {
                UnformattedVehicleReg = ENABLE_DEV_MODE;
                ImageTapped(null, null);
            }
        }

        /// <summary>
        /// Goes through ImageTapped like a typed code, so it only takes effect when devMode is
        /// already true, because the environment handling sits inside the devMode branch.
        /// </summary>
        private void SetDevEnvironment()
        {
            UnformattedVehicleReg = DEV_ENVIRONMENT_DEFAULT_IP;
            ImageTapped(null, null);
        }

        /// <summary>
        /// Same route as SetDevEnvironment: without dev mode, ImageTapped ignores the UAT code.
        /// </summary>
        private void SetUatEnvironment()
        {
            UnformattedVehicleReg = UAT_ENVIRONMENT;
            ImageTapped(null, null);
        }

        /// <summary>
        /// Acts on whatever UnformattedVehicleReg currently holds. The dev-mode code toggles
        /// devMode first, so that code never reaches the sections below. When devMode is true, the
        /// test commands and environment switches are checked. The last group (reg limit, push
        /// diagnostics, image fix) is checked whether or not dev mode is on. Text that matches no
        /// code changes nothing.
        /// </summary>
        private async void ImageTapped(object sender, EventArgs e)
        {
            if (ENABLE_DEV_MODE.Equals(UnformattedVehicleReg) && !devMode)
            {
                // enable dev mode
                devMode = true;
                // Dev mode turns off the format check and raises the static MAXIMUM_REG_CHARS,
                // which FormatVehicelReg uses to truncate input, so longer codes can be typed.
                StatusBar.DisplayDevMode = true;
                regFormatCheckEnabled = false;
                Constants.MAXIMUM_REG_CHARS = MAXIMUM_REGISTRATION_AUTO_FIX_SEARCHES;
                ClearVehicleReg();
                VehicleRegText.Focus();
            }
            else if (ENABLE_DEV_MODE.Equals(UnformattedVehicleReg) && devMode)
            {
                // disable dev mode
                devMode = false;
                StatusBar.DisplayDevMode = false;
                regFormatCheckEnabled = true;
                // The limit is reset to the literal 7, not to a saved earlier value, so a limit
                // raised by DISABLE_REG_LIMIT is also lost here.
                Constants.MAXIMUM_REG_CHARS = 7;
                ClearVehicleReg();
                VehicleRegText.Focus();
            }
            // developer / ANPR test section
            else if (devMode)
            {
                // Returns at once, skipping every check below, including the ones that work
                // outside dev mode.
                if (CRASH.Equals(UnformattedVehicleReg))
                {
                    return;
                }
                else if(QUOTE1.Equals(UnformattedVehicleReg) && VelmeVikService.Instance.Vehicles.Count > 0)
                {
                    // add a quick insurance qoute
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.ConfusedIsGuestQuote = false;
                    // The quote codes need at least one garage vehicle. With an empty garage they
                    // fall through, match no later code, and leave the entry as it is. Each code
                    // writes fixed sample insurance values onto the first vehicle. QUOTE2 differs
                    // from QUOTE1 only in VendorVersion, 2 instead of 1.
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.ConfusedIsMemberQuote = true;
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.ConfusedQuoteLow = "£100";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.ConfusedQuoteHigh = "£200";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.VendorName = "Test Vendor";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.VendorVersion = 1;
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.TotalExcess = "£100";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.Deposit = "£50";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.MonthlyPremium= "£60";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.TotalRepayable = "£300";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.LegalCover = "included";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.CourtesyCover = "included";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.BreakdownCover = "+£40";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.WindscreenCover = "included";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.DefactoRating = 2;
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.BrandName = "Test Brand";

                    // The sample quote is saved with the garage before the confirmation popup.
                    await VelmeVikService.Instance.SaveGarage(true, true);
                    await DisplayAlertPopup("GalveTor", "Quick Quote V1 added to first vehicle in garage", "OK");
                    ClearVehicleReg();
                }
                else if (QUOTE2.Equals(UnformattedVehicleReg) && VelmeVikService.Instance.Vehicles.Count > 0)
                {
                    // add a quick insurance qoute
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.ConfusedIsGuestQuote = false;
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.ConfusedIsMemberQuote = true;
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.ConfusedQuoteLow = "£100";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.ConfusedQuoteHigh = "£200";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.VendorName = "Test Vendor";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.VendorVersion = 2;
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.TotalExcess = "£100";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.Deposit = "£50";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.MonthlyPremium= "£60";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.TotalRepayable = "£300";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.LegalCover = "included";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.CourtesyCover = "included";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.BreakdownCover = "+£40";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.WindscreenCover = "included";
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.DefactoRating = 2;
                    VelmeVikService.Instance.Vehicles[0].PVD.InsuranceData.BrandName = "Test Brand";

                    await VelmeVikService.Instance.SaveGarage(true, true);
                    await DisplayAlertPopup("GalveTor", "Quick Quote V2 added to first vehicle in garage", "OK");
                    ClearVehicleReg();
                }
                else if (CONSUME_ALL_PURCHASES.Equals(UnformattedVehicleReg))
                {
                    // consume all purchases
                    await DisplayAlert("GalveTor", "Consume all purchases", "Ok");
                    // The spinner wraps the purchase-manager call, which is fetched from the
                    // Ninject kernel's object factory and awaited twice: once for the manager and
                    // once for the completion.
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Consuming all purchases...", -1));
                    await (await NinjectKernel.Instance.kernel.Get<Services.IObjectFactory>().GetPurchaseManager()).CompleteAllPurchases();
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));
                    // The registration is overwritten with NO_PREMIUM rather than cleared, and
                    // every check below then compares against that value.
                    UnformattedVehicleReg = NO_PREMIUM;
                }
                else if (CONPREM.Equals(UnformattedVehicleReg))
                {
                    // consume premium purchase
                    await DisplayAlert("GalveTor", "Consume Premium", "Ok");
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Consuming Premium Purchase...", -1));
                    await (await NinjectKernel.Instance.kernel.Get<Services.IObjectFactory>().GetPurchaseManager()).CompletePremium();
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));
                    UnformattedVehicleReg = NO_PREMIUM;
                }

                // switch to live environment
                if (LIVE_ENVIRONMENT.Equals(UnformattedVehicleReg))
                {
                    // Only the static URL changes here; saving it and reloading happen in the
                    // shared block further down.
                    Constants.BASE_SERVICE_URL = Constants.DEFAULT_LIVE_URL;
                }
                // switch to UAT environment
                else if (UAT_ENVIRONMENT.Equals(UnformattedVehicleReg))
                {
                    Constants.BASE_SERVICE_URL = Constants.UAT_BASE_URL;
                }
                // switch to dev environment, requires IP address input
                else if (DEV_ENVIRONMENT.Equals(UnformattedVehicleReg))
                {
                    string result = await DisplayPromptAsync("What's the local IP?", "Dev Mode", "Ok", "Cancel", "IP Address", 15, default(Keyboard), Constants.DEFAULT_DEV_IP);
                    if (result != null && !"Cancel".Equals(result))
                    {
                        Constants.BASE_SERVICE_URL = "http://" + result + ":8084/GalveTor";
                    }
                }
                else if (DEV_ENVIRONMENT_DEFAULT_IP.Equals(UnformattedVehicleReg))
                {
                    Constants.BASE_SERVICE_URL = "http://" + Constants.DEFAULT_DEV_IP + ":8084/GalveTor";
                }


                // apply base url change
                if (LIVE_ENVIRONMENT.Equals(UnformattedVehicleReg) ||
                    UAT_ENVIRONMENT.Equals(UnformattedVehicleReg) ||
                    DEV_ENVIRONMENT.Equals(UnformattedVehicleReg) ||
                    DEV_ENVIRONMENT_DEFAULT_IP.Equals(UnformattedVehicleReg))
                {
                    // Applies an environment change. It clears the cached startup response, saves
                    // the new URL, removes the stored first-launch and first-boot keys, and
                    // refreshes the display. It then fetches a new startup response under a
                    // spinner, and only then points the push plugin at a URL derived from the new
                    // server base URL.
                    simpleService.ClearStartupResponseCache();
                    storageService.storeString(Constants.STORAGE_KEY_FOR_BASE_URL, Constants.BASE_SERVICE_URL);
                    storageService.deleteKey(Constants.STORAGE_KEY_FIRST_LAUNCHED_TIME_IN_DOTNET_TICKS_EPOCH_MS_STORED_AS_STRING);
                    storageService.deleteKey(Constants.STORAGE_KEY_FIRST_BOOT_COMPLETED_TIME_IN_MS_STORED_AS_STRING);
                    storageService.deleteKey(Constants.STORAGE_KEY_HANDLED_FIRST_BOOT_COMPLETED);
                    ClearVehicleReg();
                    RefreshDisplayForBaseUrlChange();

                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Getting Startup Response...", -1));
                    await simpleService.GetStartupResponse(true, false);
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));
                    await CrossShovePlugin.OverrideShoveBaseUrl(Services.PushManager.GetShoveUrlCompatibleWithGalveTorServerBaseUrl());
                // stress test the garage (all phones/ all platforms)
                } else if (LOAD_TEST_GARAGE.Equals(UnformattedVehicleReg))
                {
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading test vehicles...", -1));

                    // The spinner is published before the test garage loads and dismissed only
                    // after it finishes, and then the garage page is shown.
                    await VelmeVikService.Instance.RefreshTestGarage();

                    ClearVehicleReg();
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));
                    hub.Publish(new ShowPageEvent(ShowPageEvent.PageTypeEnum.GaragePage, ShowPageEvent.TabbedPageTypeEnum.GaragePage));

                } else if (DELETE_GARAGE.Equals(UnformattedVehicleReg))
                {
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Deleting all vehicles...", -1));

                    // The collection-changed notification is raised by hand after Clear, before
                    // the emptied garage is saved.
                    VelmeVikService.Instance.Vehicles.Clear();
                    VelmeVikService.Instance.Vehicles.FireCollectionChanged();
                    await VelmeVikService.Instance.SaveGarage(true, true);
                    ClearVehicleReg();
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));
                    await DisplayAlertPopup("GalveTor", "Garage Deleted", "OK");
                }
                // this can be to check the new rating pop up, or just to turn off new reg setting
                else if (NEW_VERSION.Equals(UnformattedVehicleReg))
                {
                    // Marks the app as a new version and confirms with a popup.
                    GalveTorApp.SetIsNewVersion();
                    await DisplayAlertPopup("GalveTor", "New Version Set", "OK");
                    ClearVehicleReg();
                }
                // this requires entering a new reg the whole purpose is to get a reg and have it added to the garage. Autofix should prompt printscan notification.
                else if (NOTIFY.Equals(UnformattedVehicleReg))
                {
                    // Builds a throwaway registration from the time two minutes ahead, so a tap at
                    // 14:58 searches "TEST1500". It is written straight into UnformattedVehicleReg
                    // and searched without touching the entry text.
                    string fname = "TEST" + DateTime.Now.AddMinutes(2).ToString("HHmm");
                    UnformattedVehicleReg = fname;

                    SearchButtonClicked(null, null, false);
                }
            }



            // remove registration limit - handy to see what vehicles might look like
            if (DISABLE_REG_LIMIT.Equals(UnformattedVehicleReg))
            {
                // Available without dev mode. It raises the character limit the same way enabling
                // dev mode does, but leaves the format check alone.
                await DisplayAlertPopup("GalveTor", "Registration reg limit disabled", "OK");
                Constants.MAXIMUM_REG_CHARS = MAXIMUM_REGISTRATION_AUTO_FIX_SEARCHES; // on the basis the limit has been disabled they want to run multiple autofix per set of launches
                ClearVehicleReg();
                VehicleRegText.Focus();
            }
            else if (SHOVE_DIAGNOSTICS.Equals(UnformattedVehicleReg))
            {
                // display list of diagnostics
                string action = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Shove Diagnostics",
                    "Cancel", null, "Test Push", "View Diagnostics", "Re-register");

                // DisplayActionSheet returns the text of the chosen button. Cancel or dismissing
                // matches none of the options, so only the refocus below runs.
                if ("Test Push".Equals(action))
                {
                    PushNotificationResponse push = await CrossShovePlugin.SendTestPushMessage();
                    // A null response and a response expecting zero devices get separate messages.
                    // Any other response shows nothing.
                    if (push == null)
                    {
                        await DisplayAlert("GalveTor", "Shove status unclear - null response from server." +
                            "\n\nThis can happen if you close or minimise the app whilst waiting for the test to complete, you can verify by checking for a push notification."
                            , "OK");
                    }
                    else if (push.ExpectedNumberOfDevices == 0)
                    {
                        await DisplayAlert("GalveTor", "Shove failed, the error returned from server (if any) is.." +
                            "\n\n'" + push.ErrorMessage + "'"
                        , "OK");
                    }
                } else if ("View Diagnostics".Equals(action))
                {
                    // Gathers protocol, support flag, permission state, device id and native token
                    // into one alert.
                    string protocol = CrossShovePlugin.Current.GetPlatformPushProtocol();
                    string support = string.Format("Is Supported:{0}\n", CrossShovePlugin.IsSupported);
                    NotificationPermissionEnum hasPerm = await CrossShovePlugin.Current.HasPushPermission();
                    await DisplayAlert("GalveTor", "Protocol: " + protocol + "\n" + support + string.Format("Has Push Perm: {0}\n\n", hasPerm) +  "Device Id: " + CrossShovePlugin.GetDeviceId() +
                        "\n\nNative token: " + CrossShovePlugin.GetPlatformPushToken(), "OK");
                }
                else if ("Re-register".Equals(action))
                {
                    // The permission result of re-registering is shown as its enum text inside
                    // quotes.
                    NotificationPermissionEnum result = await CrossShovePlugin.Current.RegisterDevice();
                    await DisplayAlert("GalveTor",string.Format("Registration result:'{0}'", result), "OK");
                }

                VehicleRegText.Focus();
            }
            // image fix - this is for switching the 'correct' image of a vehicle
            else if (IMAGE_FIX.Equals(UnformattedVehicleReg))
            {
                ClearVehicleReg();
                await DisplayAlertPopup("GalveTor", "Are you sure you want to perform an image fix?\n\nThis action cannot be undone.", "OK", "Cancel");
            }
        }

        /// <summary>
        /// The page is built before Utility.DisplayPage is called, and DisplayPage receives a
        /// callback that pushes it onto the navigation stack.
        /// </summary>
        async void HistoryButtonClicked(object sender, EventArgs e)
        {
            if (!await PreventStart())
            {
                SearchHistoryPage shp = new SearchHistoryPage();
                await Utility.DisplayPage(this, typeof(SearchHistoryPage), "SearchHistoryPage", async () =>
                {
                    await Navigation.PushAsync(shp);
                });
            }
        }

        /// <summary>
        /// Builds a new InfoPage on each tap, passing a label made from the app version and build
        /// constants.
        /// </summary>
        async void InfoButtonClicked(object sender, EventArgs e)
        {
            if (!await PreventStart())
            {
                await Utility.DisplayPage(this, typeof(InfoPage), "InfoPage", async () =>
                {
                    await Navigation.PushAsync(new InfoPage("Version " + Constants.APP_VERSION + " Build " + Constants.APP_BUILD));
                });
            }
        }
  
        /// <summary>
        /// Unlike the history and info buttons, this pushes the existing profilePage field, so
        /// every push reuses the same instance. PerformVehicleSearch also calls it with null
        /// arguments to open registration.
        /// </summary>
        async void ProfileButtonClicked(object sender, EventArgs e)
        {
            if (!await PreventStart())
            {
                await Utility.DisplayPage(this, typeof(ProfilePage), "ProfilePage", async () =>
                {
                    await Navigation.PushAsync(profilePage);
                });
            }
        }

        /// <summary>
        /// Does nothing when no image path is set. If the file lookup returns null, the path is
        /// logged and kept. After a delete it looks the file up again, logs whether the file still
        /// exists, and clears the path either way.
        /// </summary>
        public async Task DeleteANPRImage()
        {
            if (ANPRImagePath != null)
            {
                PCLStorage.IFile anprFile = await PCLStorage.FileSystem.Current.GetFileFromPathAsync(ANPRImagePath);
                if (anprFile != null)
                {
                    Services.Logger.Log(this, $"DeleteANPRImage - deleting {ANPRImagePath}");
                    await anprFile.DeleteAsync();

                    Services.Logger.Log(this, "DeleteANPRImage - double checking deleted...");
                    if (await PCLStorage.FileSystem.Current.GetFileFromPathAsync(ANPRImagePath) == null)
                    {
                        Services.Logger.Log(this, "DeleteANPRImage - confirmed deleted");
                    }
                    else
                    {
                        Services.Logger.Log(this, "DeleteANPRImage - *WARN* seems to still exist!");
                    }
                    ANPRImagePath = null;
                }
                else
                {
                    Services.Logger.Log(this, "DeleteANPRImage - couldn't find photo to delete " + ANPRImagePath);
                }
            }
        }

        /// <summary>
        /// The scan image is removed before the not-found alert is shown, so a failed scan leaves
        /// no file behind.
        /// </summary>
        public async void ViewVehicleNotFoundPopup(string _reg)
        {
            await DeleteANPRImage();
            await DisplayAlertPopup("No Vehicle Details", "There are no details returned from DVLA or DVSA for vehicle registration:\n\n" + _reg +
                            "\n\nThe reason for this will be one of the following:" +
                            "\n\n  • vehicle has had a plate change" +
                            "\n  • vehicle is no longer on the road" +
                            "\n  • vehicle is not registered in the UK" +
                            "\n  • vehicle registration is incorrect (typo?)" +
                            "\n  • vehicle has been scrapped / exported" +
                            "\n  • vehicle is recently registered with the DVLA (e.g. new / import)");
        }

        /// <summary>
        /// Expects Vdm to hold the scan result stored by PerformVehicleSearch. A garage vehicle is
        /// updated with the image path. A new vehicle keeps the image as a photo only when the user
        /// has any premium purchase and a path exists. Otherwise the image is deleted. In every
        /// case the vehicle then goes into history with the flag set to true, becomes LastVdm and
        /// is shown.
        /// </summary>
        public async Task LoadANPRVehicleDetails()
        {
            if (VelmeVikService.Instance.IsInGarage(Vdm.VehicleDetails.Registration))
            {
                await VelmeVikService.Instance.UpdateVehicleFromANPR(Vdm, ANPRImagePath);
            }
            else if ((await NinjectKernel.Instance.kernel.Get<Services.IObjectFactory>().GetPurchaseManager()).HasAnyPremium() && ANPRImagePath != null)
            {
                // if this is not in the garage, add the scan to the vdm
                Photo jpgPhoto = new Photo(ANPRImagePath);
                // The same photo object is both added to the list and set as FirstPhoto.
                Vdm.PVD.Photos.Add(jpgPhoto);
                Vdm.PVD.FirstPhoto = jpgPhoto;
            }
            else
            {
                // delete this to stop filling up the drive indefinitely!
                await DeleteANPRImage();
            }


            VelmeVikService.Instance.AddToSearchHistory(Vdm, true);
            VelmeVikService.Instance.LastVdm = Vdm;
            hub.Publish(new ShowPageEvent(ShowPageEvent.PageTypeEnum.TabbedViewPage));
            hub.Publish(new ViewVehicleDetailsEvent(Vdm));
        }

        // ANPR END

        async void VehicleRegEntryComplete(object sender, EventArgs e)
        {
            // The analytics event is logged before the length check, so registrations that are too
            // short are counted too.
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_SEARCH, new Dictionary<string, string>() { { "Technique", "Enter Key" } });
            // The two-character minimum matches the rule FormatVehicelReg uses to enable the
            // search button.
            if (UnformattedVehicleReg.Length > 1)
            {
                SearchButtonClicked(sender, e, true);
            }
            else
            {
                await DisplayAlertPopup("GalveTor", "Vehicle registration is too short");
            }
        }

        /// <summary>
        /// Keeps UnformattedVehicleReg and the search button state in step with the entry text, and
        /// writes a display form back to FormattedVehicleReg. Empty or whitespace text clears the
        /// registration and disables search.
        /// </summary>
        void FormatVehicelReg(object sender, TextChangedEventArgs e)
        {
            if (!String.IsNullOrWhiteSpace(FormattedVehicleReg))
            {
                // Input is uppercased first, so lowercase letters survive the filter: "ab12 cde"
                // becomes "AB12CDE", and spaces and punctuation are removed.
                Regex r = new Regex("[^A-Z0-9]");
                string unformattedReg = r.Replace(FormattedVehicleReg.ToUpper(), "");

                // if the client keyboard does't enforce max chars, we have to do it
                if (unformattedReg.Length > Constants.MAXIMUM_REG_CHARS)
                {
                    // Extra characters are cut from the end: with the default limit of 7,
                    // "AB12CDEF" becomes "AB12CDE".
                    unformattedReg = unformattedReg.Substring(0, Constants.MAXIMUM_REG_CHARS);
                }


                // enable search button if reg exists
                if (unformattedReg.Length > 1)
                {
                    SearchBtnIsValid = true;
                }
                else
                {
                    SearchBtnIsValid = false;
                }

                UnformattedVehicleReg = unformattedReg;

                // On Android the stripped text is written back as it is and the method returns, so
                // no plate formatting is applied on that platform.
                if (Device.RuntimePlatform.Equals(Device.Android)) // Don't format on Android so we can have tap spacing on registration plate. 08/01/20
                {
                    
                    FormattedVehicleReg = unformattedReg;
                    return;
                }

                // The registration is already stored stripped above; only the displayed text gets
                // plate formatting.
                FormattedVehicleReg = Utility.FormatUKNumberPlate(unformattedReg);
            }
            else
            {
                UnformattedVehicleReg = string.Empty;
                SearchBtnIsValid = false;
            }
        }

        internal void ClearVehicleReg()
        {
            VehicleRegText.Text = string.Empty;
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the back press has been handled, so no default back
        /// navigation happens. The async save is started but not awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            OnBackButtonPressedAsync();
            return true;
        }

        /// <summary>
        /// On Android the garage is saved before AppCloseEvent is published, so the save finishes
        /// before closing is requested. On other platforms this does nothing.
        /// </summary>
        protected async Task OnBackButtonPressedAsync()
        {
            // Android: save garage before terminating - UWP if terminated it would kill the process so not updating the garage is fairer on the customer
            if (Device.RuntimePlatform == Device.Android)
            {
                Services.Logger.Log(this, "Android: save garage before terminating");
                await VelmeVikService.Instance.SaveGarage(false, true);
                Services.Logger.Log(this, "Android: garage saved, terminating process.....");
                hub.Publish(new AppCloseEvent());
            }
        }

        /// <summary>
        /// Any exception from opening the URL is caught and reported to analytics with the URL
        /// attached, so a bad promo link does not reach the caller.
        /// </summary>
        public async Task ViewPromoURL(string _promoURL)
        {
            try
            {
                await Utility.ViewURL(_promoURL);
            }
            catch (Exception e)
            {
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_VIEW_URL, this, e, new Dictionary<string, string>(){
                            {"url",_promoURL }
                        });
            }
        }

        /// <summary>
        /// Android only: the garage button is hidden while the entry has focus and shown again when
        /// focus is lost. Other platforms leave it unchanged.
        /// </summary>
        private void VehicleRegText_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // do not display my garage button is keyboard is up, it causes confusion over the main purpose of this page!
            // note:hiding the garage button also shifts the main panels up to compensate, resulting is a nicely adjusted ui
            // so best left as is
            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                if (e.IsFocused)
                {
                    MyGarageButton.IsVisible = false;
                }
                else
                {
                    MyGarageButton.IsVisible = true;
                }
            }
        }
    }
}
