/*
 * Restores previously bought vehicle checks or detailed specs for the current vehicle.
 * RestoreConsumablePurchase runs on the main thread: a logged-in user first gets a lookup by
 * registration, and a single match is restored at once; otherwise an action sheet lists any
 * matches plus other ways in (restore code popup, store order id, email). Each way calls the
 * server and then restores one chosen match through PerformRestore, or offers a support email on
 * failure. PerformRestore adds the check to the vehicle model, keeps the vehicle in the garage,
 * tells the restoring page and records the outcome in analytics. SubmitRestoreCode serves the
 * restore code path and runs PerformRestore in popup mode.
 */
using System;
using System.Threading.Tasks;
using Ninject;
using PubSub;
using GalveTor.Models.VDM.VehicleChecks;
using Xamarin.Forms;

namespace GalveTor.Services
{
  public static class RestorePurchaseService
  {
    /// <summary>
    /// Resolved once when the class is first used and shared by every call; the services come from
    /// the app's Ninject kernel.
    /// </summary>
    private static Hub hub = Hub.Default;
    private static readonly Ninject.StandardKernel standardKernel = NinjectKernel.Instance.kernel;
    private static readonly SimpleService simpleService = standardKernel.Get<SimpleService>();
    private static readonly AuthService authService = standardKernel.Get<AuthService>();

    /// <summary>
    /// These texts are both shown in the action sheet and compared against the returned selection,
    /// so each branch below is keyed by the same constant it displayed.
    /// </summary>
    const string OPTION_TEXT_FOR_TRYING_RESTORE_CODE_POPUP = "Use Restore Code";
    const string OPTION_TEXT_FOR_GPA_CODE = "Google Play Order ID (prefixed 'GPA')";
    const string OPTION_TEXT_FOR_APPLE_ORDER_ID_CODE = "Apple Order ID";
    const string OPTION_TEXT_FOR_EMAIL = "Your email address";
    const string OPTION_TEXT_FOR_RESTORE = "Restore Purchase Options";

    /// <summary>
    /// Vdm supplies the registration and receives the restored data; RestoringPage is inspected by
    /// type in PerformRestore and handed to the restore popup.
    /// </summary>
    public static void RestoreConsumablePurchase(VelmeVikModel Vdm, object RestoringPage)
    {
      // Everything runs inside a main-thread callback because it shows sheets and popups; the
      // method itself returns before any of it completes.
      Device.BeginInvokeOnMainThread(async () =>
      {
        VehicleCheckAutoRestoreResponse autoRestoreResponse = null;
        // Without login no automatic lookup is made, so the response stays null and only the
        // alternative options are offered.
        if (authService.IsLoggedIn())
        {
          // See if auto restore works..
          GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Checking purchase history...", -1f));
          // The spinner is shown and dismissed around each server call through the current page's
          // hub.
          autoRestoreResponse = await simpleService.AutoRestoreVehicleCheckByVrm(Vdm.VehicleDetails.Registration);
          GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
        }

        // Work out which options are available...
        if (autoRestoreResponse != null && autoRestoreResponse.Success && autoRestoreResponse.Data != null && autoRestoreResponse.Data.Count == 1)
        {
          GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Restoring...", -1f));
          VehicleCheckResponse vehicleRestoreResponse = autoRestoreResponse.Data[0].VehicleCheckResponse;
          await PerformRestore("Auto VRM: " + Vdm.VehicleDetails.Registration, isPopupMode:false, vehicleRestoreResponse, Vdm, RestoringPage);
          GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
        }
        else
        {
          // Auto restore failed so show more options...
          var optionsAsArray = GenerateOptions(autoRestoreResponse, true);

          // A dismissed sheet returns null, which is handled the same as Cancel.
          string action = await GalveTorApp.GetCurrentPage().DisplayActionSheet(OPTION_TEXT_FOR_RESTORE, "Cancel", null, optionsAsArray);

          // Process the selection...
          if (action == null || "Cancel".Equals(action))
          {
            // nothing...
          }
          else if (OPTION_TEXT_FOR_TRYING_RESTORE_CODE_POPUP.Equals(action))
          {
            // Code entry is left to the popup, created for RestoringPage and pushed without
            // animation.
            GalveTor.Popups.RestorePopup popup = new GalveTor.Popups.RestorePopup(RestoringPage);
            await Utility.DisplayPopup(popup, typeof(GalveTor.Popups.RestorePopup), "RestorePopup", async () =>
            {
              await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, false);
            });
          }
          else if (OPTION_TEXT_FOR_GPA_CODE.Equals(action))
          {
            // Entry is capped at 25 characters; a null or empty reply does nothing.
            string gpaCode = await GalveTorApp.GetCurrentPage().DisplayUserEntryPopup("Restore Purchase", "Enter the Google Play order code (prefixed GPA) from your Google Play receipt:", "GPA.XXXX-XXXX-XXXX-XXXXX", string.Empty, 25, Keyboard.Default, "Submit");
            if (gpaCode != null && !string.Empty.Equals(gpaCode))
            {
              GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Checking purchase history...", -1f));
              autoRestoreResponse = await simpleService.AutoRestoreVehicleCheckByGpaCode(Vdm.VehicleDetails.Registration, gpaCode);
              GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
              // Unlike the first lookup, Success isn't checked here; a null response or data, or a
              // match count other than one, all end in the support email alert carrying the
              // entered code.
              if (autoRestoreResponse != null && autoRestoreResponse.Data != null)
              {
                if (autoRestoreResponse.Data.Count == 1)
                {
                  GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Restoring...", -1f));
                  VehicleCheckResponse vehicleRestoreResponse = autoRestoreResponse.Data[0].VehicleCheckResponse;
                  await PerformRestore("Auto GPA: " + Vdm.VehicleDetails.Registration, isPopupMode: false, vehicleRestoreResponse, Vdm, RestoringPage);
                  GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
                }
                else
                {
                  GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "Restore Failed.\n\nPlease contact us if you need support.", "Restore IAP Support - GPA Restore Failed", "Vehicle Reg: " + Vdm.VehicleDetails.Registration + "\n\nGPA Order Id:" + gpaCode, true);
                }
              }
              else
              {
                GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "Restore Failed.\n\nPlease contact us if you need support.", "Restore IAP Support - GPA Restore Failed", "Vehicle Reg: " + Vdm.VehicleDetails.Registration + "\n\nGPA Order Id:" + gpaCode, true);
              }
            }
          }
          else if (OPTION_TEXT_FOR_APPLE_ORDER_ID_CODE.Equals(action))
          {
            // Length is capped at that of the sample id, ten characters.
            string orderId = await GalveTorApp.GetCurrentPage().DisplayUserEntryPopup("Restore Purchase", "Enter the Apple Order Id from your App Store purchase history", "", string.Empty, "MNHXGDFQX3".Length, Keyboard.Text, "Submit");
            if (orderId != null && !string.Empty.Equals(orderId))
            {
              // APPLE order number is alphanum so make it upper case 
              orderId = orderId.ToUpper();
              GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Checking purchase history...", -1f));
              autoRestoreResponse = await simpleService.AutoRestoreVehicleCheckByAppleOrderId(Vdm.VehicleDetails.Registration, orderId);
              GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));

              // Same outcome rules as the Google Play path: exactly one match restores, anything
              // else offers the support email with the order id.
              if (autoRestoreResponse != null && autoRestoreResponse.Data != null)
              {
                if (autoRestoreResponse.Data.Count == 1)
                {
                  GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Restoring...", -1f));
                  VehicleCheckResponse vehicleRestoreResponse = autoRestoreResponse.Data[0].VehicleCheckResponse;
                  await PerformRestore("Auto Apple Order Id: " + Vdm.VehicleDetails.Registration, isPopupMode: false, vehicleRestoreResponse, Vdm, RestoringPage);
                  GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
                }
                else
                {
                  GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "Restore Failed.\n\nPlease contact us if you need support.", "Restore IAP Support - Apple Order Id Restore Failed", "Vehicle Reg: " + Vdm.VehicleDetails.Registration + "\n\nApple Order Id:" + orderId, true);
                }
              }
              else
              {
                GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "Restore Failed.\n\nPlease contact us if you need support.", "Restore IAP Support - Apple Order Id Restore Failed", "Vehicle Reg: " + Vdm.VehicleDetails.Registration + "\n\nApple Order Id:" + orderId, true);
              }
            }
          }
          else if (OPTION_TEXT_FOR_EMAIL.Equals(action))
          {
            // The value entered here, kept in gpaCode, is an email address, capped at 80
            // characters.
            string gpaCode = await GalveTorApp.GetCurrentPage().DisplayUserEntryPopup("Restore Purchase", "Enter the email address used for the original purchase:", "email address", string.Empty, 80, Keyboard.Email, "Submit");

            if (gpaCode != null && !string.Empty.Equals(gpaCode))
            {
              // Checked locally first; an invalid address gets an alert and no server call.
              if (Utility.IsValidEmail(gpaCode))
              {
                GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Checking purchase history...", -1f));
                autoRestoreResponse = await simpleService.AutoRestoreVehicleCheckByEmail(Vdm.VehicleDetails.Registration, gpaCode);
                GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
                if (autoRestoreResponse != null && autoRestoreResponse.Data != null)
                {
                  // An email can match several purchases: one restores directly, several are
                  // offered in a second sheet, none offers the restore popup instead.
                  if (autoRestoreResponse.Data.Count > 0)
                  {
                    if (autoRestoreResponse.Data.Count == 1)
                    {
                      // Ok to auto use the restore code
                      GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Restoring...", -1f));
                      VehicleCheckResponse vehicleRestoreResponse = autoRestoreResponse.Data[0].VehicleCheckResponse;
                      await PerformRestore("Auto Email: " + Vdm.VehicleDetails.Registration, isPopupMode: false, vehicleRestoreResponse, Vdm, RestoringPage);
                      GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
                    }
                    else
                    {
                      // Alternatives are left out, so this sheet holds only match labels in the
                      // same order as Data, which RestoreFirstMatchingSelection relies on.
                      var emailOptionsAsArray = GenerateOptions(autoRestoreResponse, false);
                      string action2 = await GalveTorApp.GetCurrentPage().DisplayActionSheet("Select purchase to restore...", "Cancel", null, emailOptionsAsArray);
                      // Process the selection...
                      if (action2 == null || "Cancel".Equals(action2))
                      {
                        // nothing...
                      }
                      else
                      {
                        await RestoreFirstMatchingSelection(autoRestoreResponse, emailOptionsAsArray, action2, Vdm, RestoringPage);
                      }
                    }
                  }
                  else
                  {
                    // With no purchases on record for the email, the user can still go to the
                    // restore popup.
                    var clickedYes = await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", "No previous purchases found for this email address.\n\nWould you like to view your purchase history and send a copy of your reciept?", "OK", "Cancel");
                    if (clickedYes)
                    {
                      GalveTor.Popups.RestorePopup popup = new GalveTor.Popups.RestorePopup(RestoringPage);
                      await Utility.DisplayPopup(popup, typeof(GalveTor.Popups.RestorePopup), "RestorePopup", async () =>
                      {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, false);
                      });
                    }
                  }
                }
                else
                {
                  // A null response or data ends in the support alert carrying the entered email.
                  GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "Restore failed.\n\nPlease contact us if you need support.", "Restore IAP Support - Email Address Restore Failed", "Vehicle Reg: " + Vdm.VehicleDetails.Registration + "\n\nEmail Address:" + gpaCode, true);
                }
              }
              else
              {
                await GalveTorApp.GetCurrentPage().DisplayAlertPopup("Invalid Email Address", "Please enter a valid email address.", "OK");
              }
            }
          }
          else
          {
            // Remaining choices are match labels from the first sheet; they were added before the
            // alternatives, so a label's position equals its index in Data.
            await RestoreFirstMatchingSelection(autoRestoreResponse, optionsAsArray, action, Vdm, RestoringPage);
          }
        }
      });
    }

    /// <summary>
    /// Will restore first value that starts with 'selection'
    /// </summary>
    /// <param name="autoRestoreResponse"></param>
    /// <param name="optionsAsArray"></param>
    /// <param name="selection"></param>
    /// <param name="Vdm"></param>
    /// <param name="page"></param>
    /// <returns></returns>
    private static async Task RestoreFirstMatchingSelection(VehicleCheckAutoRestoreResponse autoRestoreResponse, string[] optionsAsArray, string selection, VelmeVikModel Vdm, object page)
    {
      // Finds the selection by exact equality and uses its position to index Data; this works
      // because GenerateOptions makes adjacent duplicate labels distinct and lists matches first,
      // in Data order.
      GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Restoring...", -1f));
      int lp = 0;
      int foundIndex = -1;
      foreach (string option in optionsAsArray)
      {
        if (option.Equals(selection))
        {
          foundIndex = lp;
          break;
        }
        lp++;
      }

      // E.g. options ["Basic - X", "Basic - X (2)"] with selection "Basic - X (2)" give index 1,
      // the second match in Data.
      VehicleCheckResponse vehicleRestoreResponse = autoRestoreResponse.Data[foundIndex].VehicleCheckResponse;
      // The debug text reads "Auto VRM" whichever sheet the choice came from.
      await PerformRestore("Auto VRM: " + Vdm.VehicleDetails.Registration, isPopupMode: false, vehicleRestoreResponse, Vdm, page);
      GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
    }

    /// <summary>
    /// Returns "Success" when the response holds a vehicle check and "Error" otherwise; the debug
    /// text only goes into the failure support email.
    /// </summary>
    private static async Task<String> PerformRestore(string debug, bool isPopupMode, VehicleCheckResponse vehicleRestoreResponse, VelmeVikModel Vdm, object RestoringPage)
    {
      string analyticResult = "Unknown";

      if (vehicleRestoreResponse != null && vehicleRestoreResponse.VehicleCheck != null)
      {
        analyticResult = "Success";
        if (isPopupMode)
        {
          // In popup mode the restore code popup is still on screen, so it is closed before the
          // page is updated.
          await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        Logger.Log(GalveTorApp.GetCurrentPage(), "VehicleCheckPage SubmitRestoreCode extracted vehicle check");

        // Data is attached to the model before the garage update and page callback, so both see
        // the restored check.
        Vdm.AddVehicleIAPData(vehicleRestoreResponse.VehicleCheck);

        // Make sure the vehicle is held in the garage...
        await VelmeVikService.Instance.EnsureVdmInGarage(Vdm, "RestorePurchaseService");

        // VehicleCheckPage is told whether salvage results came back, VehicleDetailsPage only that
        // the spec arrived; other page types get no callback.
        if (RestoringPage is VehicleCheckPage)
        {
          ((VehicleCheckPage)RestoringPage).VehicleCheckReceived(vehicleRestoreResponse.VehicleCheck.SalvageResults != null);
        }
        if (RestoringPage is VehicleDetailsPage)
        {
          ((VehicleDetailsPage)RestoringPage).DetailedVehicleSpecReceived();
        }
      }
      else
      {
        // Dismissed before the alert is shown; the callers publish another dismiss after this
        // returns.
        GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));

        string serviceMessage = "Vehicle Check restore failed";
        if (vehicleRestoreResponse != null)
        {
          // The server's own message replaces the default text when a response came back.
          serviceMessage = vehicleRestoreResponse.ServiceMessage;
        }

        analyticResult = "Error";

        // All popups are closed whatever the mode, so the alert appears over the page.
        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
        GalveTorApp.GetCurrentPage().AlertSendEmail("Invalid Restore Code", "The restore code submitted is not valid.\n\nPlease contact us if you need support.", "Restore IAP Support - Restore Failed", "Vehicle Reg: " + Vdm.VehicleDetails.Registration + "\n"+debug+"\n\nServer Message: " + serviceMessage, true);
      }

      // Any page other than VehicleCheckPage, null included, is recorded as a detailed spec
      // restore.
      string eventCategory = RestoringPage is GalveTor.VehicleCheckPage ? Constants.ANALYTIC_EVENT_VEHICLE_CHECK_RESTORE : Constants.ANALYTIC_EVENT_DETAILED_SPEC_RESTORE;
      AnalyticsManager.RegisterEvent(GalveTorApp.GetCurrentPage(), eventCategory, new System.Collections.Generic.Dictionary<string, string>() { { "Result", analyticResult }, { "PopupMode", isPopupMode.ToString() } }); // Record outcome failure

      return analyticResult;
    }


    /// <summary>
    /// First try to restore by input restore code (ie from notification). Next see if this email address has previous purchases for reg,
    /// Given a restore code, perform the vehicle check or detailed spec restore..
    /// </summary>
    /// <param name="restoreCode"></param>
    public static async void SubmitRestoreCode(string restoreCode, object RestoringPage)
    {
        // The registration and model both come from the current page at call time, not from
        // RestoringPage.
        GalveTorApp.GetCurrentPage().hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Restoring Purchase...", -1f));

        // When no email specified
        VehicleCheckResponse vehicleRestoreResponse = await simpleService.RestoreVehicleCheck(GalveTorApp.GetCurrentPage().Vdm.VehicleDetails.Registration, restoreCode);

        Logger.Log(GalveTorApp.GetCurrentPage(), "VehicleCheckPage SubmitRestoreCode received response:" + vehicleRestoreResponse);

        // Popup mode makes PerformRestore close the restore code popup on success.
        await PerformRestore("Restore Code: " + restoreCode, true, vehicleRestoreResponse, GalveTorApp.GetCurrentPage().Vdm, RestoringPage); // Popup for restore code is shown in PopupMode
    }

    private static string[] GenerateOptions(VehicleCheckAutoRestoreResponse autoRestoreResponse, bool includeAlternatives)
    {
      // Builds sheet labels: one per match, but only when the lookup succeeded with data, then, if
      // includeAlternatives, the restore code option, a store order option, and email last.
      System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();
      if (autoRestoreResponse != null && autoRestoreResponse.Success && autoRestoreResponse.Data != null && autoRestoreResponse.Data.Count > 0)
      {
        string dateFormatted = "";
        int count = 0;
        foreach (VehicleCheckAutoRestoreMatch restoreMatch in autoRestoreResponse.Data)
        {
          System.Text.StringBuilder sb = new System.Text.StringBuilder();
          // Flags are appended with no separator, so a match that is both basic and salvage reads
          // "BasicSalvage - " followed by its date.
          if (restoreMatch.IsBasic)
          {
            sb.Append("Basic");
          }
          if (restoreMatch.IsAdvanced)
          {
            sb.Append("Advanced");
          }
          if (restoreMatch.IsDetailedVehicleSpec)
          {
            sb.Append("Detailed Vehicle Spec");
          }
          if (restoreMatch.IsSalvage)
          {
            sb.Append("Salvage");
          }
          sb.Append(" - ");
          sb.Append(restoreMatch.ServerDateFormatted);
          string label = sb.ToString();
          // May not have a unique date/time so label the dups to make them unique...
          if (label.Equals(dateFormatted))
          {
            // Only a label equal to the last unsuffixed one gets a number: three "Basic - X"
            // labels in a row become "Basic - X", "Basic - X (2)" and "Basic - X (3)"; count
            // restarts at 2 on each new label.
            label += string.Format(" ({0})", count++);
          }
          else
          {
            dateFormatted = label;
            count = 2;
          }
          items.Add(label);
        }
      }
      if (includeAlternatives)
      {
        items.Add(OPTION_TEXT_FOR_TRYING_RESTORE_CODE_POPUP);
        //
        // Show a relevant option for the platform, eg, GPA or Order ID...
        //
        // Platform	    Device.RuntimePlatform
        // --------     ----------------------
        // iOS	              Device.iOS
        // Android	        Device.Android
        // UWP	Device.UWP
        // GTK+	Device.GTK
        // Tizen	Device.Tizen
        // macOS	Device.macOS
        //
        if (Device.RuntimePlatform == Device.Android)
        {
          // Google Play order ids are offered only on Android and Apple order ids only on iOS;
          // other platforms get neither.
          items.Add(OPTION_TEXT_FOR_GPA_CODE);
        } 
        else if (Device.RuntimePlatform == Device.iOS)
        {
          items.Add(OPTION_TEXT_FOR_APPLE_ORDER_ID_CODE);
        }
        // Email is always the last alternative, and the only store-independent one besides the
        // restore code.
        items.Add(OPTION_TEXT_FOR_EMAIL);
      }

      var optionsAsArray = items.ToArray();
      return optionsAsArray;
    }
  }
}
