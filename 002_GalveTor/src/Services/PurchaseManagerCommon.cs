using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PubSub;
using Syncfusion.DataSource.Extensions;
using GalveTor.Base;
using System.Collections.Concurrent;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using GalveTor.Models.Entities;
using GalveTor.CustomRenderers;
using Device = Xamarin.Forms.Device;

namespace GalveTor.Services
{
    public class PurchaseManagerCommon
    {
        private readonly ILocalStorageService storageService;
        private readonly SimpleService simpleService;
        private readonly AuthService authService;

        //service interface is a transient so we need grab the hub instance in the constructor
        private readonly Hub hub = Hub.Default;

        public PurchaseManagerCommon(ILocalStorageService _storageService, SimpleService _simpleService, AuthService _authService)
        {
            this.storageService = _storageService;
            this.simpleService = _simpleService;
            this.authService = _authService;
        }

        /**
         * We assume only premium SKUs are non-consumable
         */
        public bool IsNonConsumablePremiumSku(string sku)
        {
            if (sku == null) { return false; }
            return Constants.GALVETOR_IN_APP_PREMIUM_SKU.Equals(sku);
        }

        /**
         * We assume detailed vehicle specs are ALWAYS consumable (e.g. they can be repeatedly purchased)
         */
        public bool IsDetailedVehicleSpecSku(string sku)
        {
            if (sku == null) { return false; }
            return VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(sku).Equals(VehicleCheckTypeEnum.DETAILED_VEHICLE_SPEC);
        }

        public bool IsConsumableSku(string sku)
        {
            if (sku == null) { return false; }
            return !IsNonConsumablePremiumSku(sku); //We assume only premium SKUs are non-consumable
        }

        public string GetPurchaseTypeString(string sku)
        {
            if (sku == null)
            {
                return "General Support";
            }
            if (IsDetailedVehicleSpecSku(sku))
            {
                return "Detailed Vehicle Spec Support";
            }
            if (IsNonConsumablePremiumSku(sku))
            {
                return "Premium Support";
            }
            return "Vehicle Check Support";
        }

        /**
         * Returns true if premium is revoked.
         * This can be called from a purchase manager (consume, acknowledge, restore...) or from a search event (when we receive server info)
         * isRestoring means the user is not trying to purchase premium right now, in other words they're restoring premium 
         * UPDATED Logic Mar 2019: Server support already has the premium purchase receipt. If they suspect fraud they revoke the receipt and then indicate that receipt is revoked (via the serverMessage)
         * so if the app thought it HAD premium from a prior purchase but User Data indicates revoked we show a revoke message
         * SO: if premium IAP purchase bool indicates false and we get a serviceMessage premium is revoked...delete everything and show a revoked message 
         **/
        public bool HandlePremiumRevoke (string revokePremiumIapReason, bool isRestoring)
        {
            if (revokePremiumIapReason == null) { return false; }

            //We only show revoke message if user thought they had premium previously, OR they are trying to buy (restore) premium at this moment
            // Thing is, for some reason Apple may not return the subscription unless the user looks for their IAPs, or uses the credit card entered when buying the premium (Apple wires into credit card...)
            if (storageService.getValueAsBoolean(Constants.STORAGE_KEY_FOR_PREMIUM_IAP_OWNED_BOOL, false).Value || isRestoring)
            {
                BaseContentPage page = GalveTorApp.GetCurrentPage();
                if (page != null)
                {
                    //Remove premium data from this client
                    storageService.storeBoolean(Constants.STORAGE_KEY_FOR_PREMIUM_IAP_OWNED_BOOL, false);
                    storageService.deleteKey(Constants.STORAGE_KEY_FOR_PREMIUM_RECEIPT_OR_TOKEN);
                    //If a User is looking at My Garage...remove proactively premium data 
                    Hub.Default.Publish(new IapPremiumPurchaseChangeEvent(false, VehicleCheckTypeEnum.LEGACY_PREMIUM));

                    //Feedback to user
                    Logger.Log(this, "Server indicates premium revoked.");
                    Task.Run(() => {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            page.AlertSendEmail("GalveTor", "Premium revoked\n\n" + revokePremiumIapReason, "Premium revoked", "Reason '" + revokePremiumIapReason + "'");
                        });
                    });

                    return true; //We DO use this! (after refresh vehicle search)
                } else
                {
                    //we got notified of a premium revoke, apparently user troying to add vehicle userdata etc but no page available at this moment so....ignore for now?
                    Logger.Log(this, "Server indicates premium revoked. App thinks premium granted, NO page available to feedback to user so ignoring for now");
                }
            }
            return false;
        }

        /// <summary>
        /// Function to persist/save and send to server incoming IAP JSON purchase/restore as it was extra messy
        /// Returns TRUE if premium verified ok
        /// </summary>
        /// <returns>True if premium verified ok.</returns>
        /// <param name="tokenOrJson">Receipt or token.</param>
        public async Task<bool> VerifyPremium(bool isUserPurchasing, string tokenOrJson)
        {
            if (!GalveTorApp.SuppressRestoreMessages)
            {
                GalveTorApp.GetCurrentPage().hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Verifying premium...", -1f));
            }
            storageService.storeString(Constants.STORAGE_KEY_FOR_PREMIUM_RECEIPT_OR_TOKEN, tokenOrJson);

            Logger.Log(this, "PersistAndSendToServerReceiptOrTokenForPremiumPurchase invoked");
            BaseServerResponse response = await simpleService.SendPremiumInfoAsync(storageService.getValueAsString(Constants.STORAGE_KEY_FOR_PREMIUM_RECEIPT_OR_TOKEN, ""));

            GalveTorApp.GetCurrentPage().hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));

            // Check our response for errors
            if (!response.Success)
            {
                await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", "Can't communicate to the GalveTor server to verify premium, please try to restore premium later.\n\nPlease go to the home page of the app and tap info (top right) to contact us if you require support", "OK");
                return false;
            }
            if (response.Success && response?.ServiceMessage != null)
            {
                HandlePremiumRevoke(response?.ServiceMessage, !isUserPurchasing);
                return false;
            }

            //Premium no revoke - Flag premium as OWNED for re-verify on each cold boot in future, leave receipt data as well
            storageService.storeBoolean(Constants.STORAGE_KEY_FOR_PREMIUM_IAP_OWNED_BOOL, true);

            //If a User is looking at My Garage...remove proactively premium data 
            hub.Publish(new IapPremiumPurchaseChangeEvent(true, VehicleCheckTypeEnum.LEGACY_PREMIUM));

            if (isUserPurchasing)
            {
                if (!authService.IsLoggedIn())
                {
                    await GalveTorApp.GetCurrentPage().DisplayAlertPopup(
                        "GalveTor",
                        "Thank you for upgrading to premium.\n\n" +
                        "If you want to use backup & restore and receive MOT result notifications " +
                        "you will need to register an account.\n\nTap 'Log in' on the home page and then 'Register'",
                        "OK");
                }
                else
                {
                    await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", "Thank you for upgrading to premium.", "OK");
                }
            }
            else if (!GalveTorApp.SuppressRestoreMessages)
            {
                if (!authService.IsLoggedIn())
                {
                    await GalveTorApp.GetCurrentPage().DisplayAlertPopup(
                        "Premium Restored", 
                        "If you want to use backup & restore and receive MOT result notifications " +
                        "you will need to register an account.\n\nTap 'Log in' on the home page and then " +
                        "'Register'.", "OK"
                    );
                }
                else
                {
                    await GalveTorApp.GetCurrentPage().DisplayAlertPopup("Premium Restored", "You're good to go!", "OK");
                }
            }
            GalveTorApp.SuppressRestoreMessages = false;
            return true;
        }

        /// <summary>
        /// Fetches the purchased vehicle data for a consumable IAP and adds it to the vehicle in the garage
        /// </summary>
        /// <param name="vrm">Vrm.</param>
        /// <param name="consumed">If set to <c>true</c> consumed.</param>
        public async Task ProcessIapConsumableEvent(string vrm, string sku, bool purchased, bool consumed, string verificationTokenToSendtoServer, string platform)
        {

            VehicleCheckTypeEnum vehicleCheckTypeEnum = VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(sku);
            string friendlyName = VehicleCheckTypeEnumMethods.GetFriendlyDisplayName(vehicleCheckTypeEnum);
            bool isVehicleCheck = vehicleCheckTypeEnum.Equals(VehicleCheckTypeEnum.BASIC) || vehicleCheckTypeEnum.Equals(VehicleCheckTypeEnum.ADVANCED) || vehicleCheckTypeEnum.Equals(VehicleCheckTypeEnum.SALVAGE);
            if (isVehicleCheck)
            {
                friendlyName += " Check";
            }

            Logger.Log(this, "ProcessIapConsumableEvent Search the VDM from Vehicle Data Service vrm=" + vrm);
            VelmeVikModel Vdm = VelmeVikService.Instance.GetVdm(vrm);
            if (Vdm == null)
            {
                if (vrm.Equals(VelmeVikService.Instance.LastVdm?.VehicleDetails?.Registration))
                {
                    Logger.Log(this, "ProcessIapConsumableEvent VDM found in Page - vrm=" + vrm);
                    Vdm = VelmeVikService.Instance.LastVdm;
                } else
                {
                    Logger.Log(this, "ProcessIapConsumableEvent VDM not found (out of band). Searching VSM API...");
                    //Because this could be out of band (e.g. due to restore or purchase mismatch, search he VSM server for a version of this vrm
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Searching for " + vrm, -1f));
                    Vdm = await simpleService.Search(vrm, false);
                    if (!Vdm.Success)
                    {
                        Logger.Log(this, "ProcessIapConsumableEvent VDM not found via VSM API, aborting.");
                        //Total failure - shwo feedback to user with vrm etc
                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
                        GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "The vehicle " + vrm + " is not in your garage and cannot be added automatically at this time.\n\nPlease email us.", friendlyName + " Support - Not in garage", "Reg:" + vrm + " Sku:" + sku + " \n\nPurchase Token: " + verificationTokenToSendtoServer);
                        return;
                    }
                    Logger.Log(this, "ProcessIapConsumableEvent VDM found via VSM API");
                }
            } else
            {
                Logger.Log(this, "ProcessIapConsumableEvent VDM found in Vehicle Data Service");
            }

            // Log an analytic event for 'VC'
            if (isVehicleCheck)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_REGISTRATION_PLATE_TOGGLED, new Dictionary<string, string>
                {
                   { "Why", "Vehicle Check Received" }
                });
            }
            else
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_REGISTRATION_PLATE_TOGGLED, new Dictionary<string, string>
                {
                   { "Why", "Vehicle Detailed Spec Received" }
                });
            }

            //First check if we really did fail purchase
            if (!purchased && !consumed)
            {
                Logger.Log(this, "ProcessIapConsumableEvent purchased and consumed is false (user cancelled)");
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
                await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", "Purchase Cancelled.", "OK");
                return;
            }

            if (!purchased)
            {
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
                GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "Unable to purchase at this time, please try again later or email us.", "Detailed Vehicle Spec Support - Purchase Error", "Vehicle Reg: " + Vdm.VehicleDetails.Registration + "\n\nPurchase Token: " + verificationTokenToSendtoServer);
            }
            //Now check for consume error
            else if (!consumed)
            {
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
                GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "It looks like you purchased a detailed vehicle spec but it was not processed correctly\n\nPlease email us.", "Detailed Vehicle Spec Support - Consume Error", "Vehicle Reg: " + Vdm.VehicleDetails.Registration + "\n\nPurchase Token: " + verificationTokenToSendtoServer);
            }
            else
            {
                //==================================================

                VehicleCheckResponse VehicleCheckResponse = null;
                string searchRef = "";
                string typeOfSearch = "";
                string vin = "";

                string skuOrScheme = verificationTokenToSendtoServer;

                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Getting " + friendlyName + "...", -1f));
                Logger.Log(this, "ProcessIapConsumableEvent getting IAP vehicle data");

                VehicleCheckResponse = await simpleService.GetVehicleCheck(Vdm.VehicleDetails.Registration, searchRef, vehicleCheckTypeEnum, typeOfSearch, vin, platform, skuOrScheme);

                Logger.Log(this, "ProcessIapConsumableEvent received response:" + VehicleCheckResponse);

                if (VehicleCheckResponse != null && VehicleCheckResponse.VehicleCheck != null)
                {
                    //SUCCESS
                    Logger.Log(this, "ProcessIapConsumableEvent extracted " + friendlyName + " ok");
                    Logger.Log(this, "ProcessIapConsumableEvent adding vehicle IAP data to VDM.");
                    Vdm.AddVehicleIAPData(VehicleCheckResponse.VehicleCheck);
                    await VelmeVikService.Instance.EnsureVdmInGarage(Vdm, "PurchaseManagerCommon");
                    hub.Publish(new IapConsumableEvent(vrm, sku, verificationTokenToSendtoServer, purchased));

                    string extraText = purchased ? "Purchase successful for vehicle:\n\n" : "Restore successful for vehicle:\n\n";
                    if (authService.IsLoggedIn())
                    {
                        Logger.Log(this, "ProcessIapConsumableEvent showing logged in pop up for successful purchase");
                        GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", extraText + Vdm.VehicleDetails.Registration + "\n" + Vdm.VehicleDetails.Make + "\n\nThank you for using GalveTor", "OK");
                    }
                    else
                    {
                        Logger.Log(this, "ProcessIapConsumableEvent showing NOT logged in pop up for successful purchase");
                        GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", extraText + Vdm.VehicleDetails.Registration + "\n" + Vdm.VehicleDetails.Make + "\n\nTo be able to auto restore your purchases in future please create an account via the 'log in' button on the home page.\n\nThank you for using GalveTor.", "OK");
                    }

                }
                else
                {
                    Logger.Log(this, "ProcessIapConsumableEvent failed to extract " + friendlyName);
                    // Wasn't sent by the server due to fraud or whatever
                    string serverMessage = friendlyName + " response is not valid";
                    if (VehicleCheckResponse != null)
                    {
                        serverMessage = VehicleCheckResponse.ServiceMessage;
                    }

                    GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "Unexpected server response detected\n\nPlease email us.", friendlyName + " Support - Unexpected Response", "Vehicle Reg: " + Vdm.VehicleDetails.Registration + "\nDetailed Vehicle Spec: " + friendlyName + "\n\nServer Message: " + serverMessage);
                }
            }

            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
            //An unknown sku is worth noting
            if (VehicleCheckTypeEnum.UNKNOWN.Equals(VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(sku)))
            {
                GalveTorApp.GetCurrentPage().AlertSendEmail(
                    "GalveTor",
                    "Unexpected IAP combination detected\n\nPlease email us.", 
                    friendlyName + " Support- Unexpected Combination",
                    "Vehicle Reg: " + Vdm.VehicleDetails.Registration
                );
            }
        }
    }
}
