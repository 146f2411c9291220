/*
 * Handles user edits on the vehicle notes page. Text-change handlers strip non-numeric characters
 * from mileage and money entries, and the money handler writes parsed values straight into
 * Vdm.PVD. Tap handlers put the photo picker and the section clear buttons behind HasPremiumIap.
 * Clearing takes two steps: OnAlertYesNoClicked asks for confirmation, and only then calls
 * ClearText with the same sender to reset the matching group of fields. When the page disappears
 * for a vehicle in the garage or archive, reminders are recalculated, InitEditSave returns the
 * controls to their read-only state, and the garage is saved.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GalveTor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class VehicleNotesPage : BaseContentPage
    {
        /// <summary>
        /// Reformats an entry as a whole number with group separators as the user types. Every
        /// non-digit character is removed, and the rest is parsed and written back with the N0
        /// format. For example, "12,345x" becomes "12345", parses to 12345 and shows as "12,345" in
        /// a culture that groups with commas. Writing Text raises this handler again, but that pass
        /// strips and reformats to the same string. Nothing is stored in the model here; the
        /// entry's text is the only output.
        /// </summary>
        void HandleStringMileageInput(object sender, TextChangedEventArgs e)
        {
            // While editing is disabled, the entry's text is left exactly as it was set, whatever
            // it contains.
            if (!IsEditingDisabled)
            {
                // An empty entry is left alone, so clearing the field does not cause a parse and
                // write-back.
                if (((Entry)sender).Text.Length > 0)
                {
                    var regex = new Regex(@"[^0-9]");
                    var retString = regex.Replace(((Entry)sender).Text, "");
                    // Parsing fails when nothing is left after stripping, as with "abc", and the
                    // entry is then emptied.
                    if (double.TryParse(retString, out double number))
                    {
                        ((Entry)sender).Text = $"{number:N0}";
                    }
                    else
                    {
                        ((Entry)sender).Text = "";
                    }
                }
            }
        }

        /// <summary>
        /// Handles four entries by checking which control raised the event: insurance cost, excess,
        /// no-claims bonus and breakdown cost. Each keeps only digits and dots. Cost, excess and
        /// breakdown cost are cut to eight characters, parsed as double and stored in the matching
        /// nullable field of Vdm.PVD, so the model follows every keystroke. Text that does not
        /// parse, such as "1.2.3" or an empty string, empties the entry and sets the stored value
        /// to null.
        /// </summary>
        void HandleInsuranceAndBreadownNumberInput(object sender, TextChangedEventArgs e)
        {
            // Nothing is written to the model while editing is disabled, so text set on the
            // entries in read-only mode leaves the stored values as they are.
            if (!IsEditingDisabled)
            {
                if (InsuranceCost.Equals(sender))
                {
                    if (InsuranceCost.Text != null)
                    {
                        // Dots are kept so decimal amounts survive, e.g. "£1,250.50" becomes
                        // "1250.50".
                        Regex regex = new Regex(@"[^0-9\.]");
                        var retString = regex.Replace(InsuranceCost.Text, "");

                        // The eight-character cap counts the dot: "123456789" becomes "12345678",
                        // and "12345.678" keeps all eight characters.
                        if (retString.Length > 8)
                        {
                            retString = retString.Substring(0, 8);
                        }

                        if (double.TryParse(retString, out double number))
                        {
                            // The model is updated before the text is written back, so the stored
                            // number matches what the entry will show after the write-back raises
                            // this handler again.
                            Vdm.PVD.InsuranceData.Cost = number;

                            if (retString.Length > 0)
                            {
                                InsuranceCost.Text = retString;
                            }
                            else
                            {
                                InsuranceCost.Text = "";
                            }
                        }
                        else
                        {
                            // The entry and the stored cost are reset together, so an unparsable
                            // entry never leaves an old amount in the model.
                            InsuranceCost.Text = "";
                            Vdm.PVD.InsuranceData.Cost = null;
                        }
                    }
                }

                // Same rules as insurance cost, with the result stored in Excess.
                if (InsuranceExcess.Equals(sender))
                {
                    if (InsuranceExcess.Text != null)
                    {
                        Regex regex = new Regex(@"[^0-9\.]");
                        var retString = regex.Replace(InsuranceExcess.Text, "");

                        if (retString.Length > 8)
                        {
                            retString = retString.Substring(0, 8);
                        }

                        if (double.TryParse(retString, out double number))
                        {
                            Vdm.PVD.InsuranceData.Excess = number;

                            if (retString.Length > 0)
                            {
                                InsuranceExcess.Text = retString;
                            }
                            else
                            {
                                InsuranceExcess.Text = "";
                            }
                        }
                        else
                        {
                            InsuranceExcess.Text = "";
                            Vdm.PVD.InsuranceData.Excess = null;
                        }
                    }
                }

                // Unlike the other three entries, the no-claims bonus is kept as text: the
                // stripped string is stored without parsing or a length limit, even when it is
                // empty.
                if (InsuranceNCB.Equals(sender))
                {
                    if (InsuranceNCB.Text != null)
                    {
                        Regex regex = new Regex(@"[^0-9\.]");
                        var retString = regex.Replace(InsuranceNCB.Text, "");

                        Vdm.PVD.InsuranceData.NoClaimsBonus = retString;

                        if (retString.Length > 0)
                        {
                            InsuranceNCB.Text = retString;
                        }
                        else
                        {
                            InsuranceNCB.Text = "";
                        }
                    }
                }

                // Same rules as insurance cost: digits and dots only, at most eight characters,
                // and null in BreakdownData.Cost when parsing fails.
                if (BreakdownCost.Equals(sender))
                {
                    if (BreakdownCost.Text != null)
                    {
                        Regex regex = new Regex(@"[^0-9\.]");
                        var retString = regex.Replace(BreakdownCost.Text, "");

                        if (retString.Length > 8)
                        {
                            retString = retString.Substring(0, 8);
                        }

                        if (double.TryParse(retString, out double number))
                        {
                            Vdm.PVD.BreakdownData.Cost = number;

                            if (retString.Length > 0)
                            {
                                BreakdownCost.Text = retString;
                            }
                            else
                            {
                                BreakdownCost.Text = "";
                            }
                        }
                        else
                        {
                            BreakdownCost.Text = "";
                            Vdm.PVD.BreakdownData.Cost = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tapping shows the premium offer to users without the in-app purchase; for premium users
        /// this handler does nothing.
        /// </summary>
        async void Handle_Tapped(object sender, EventArgs e)
        {
            if (!HasPremiumIap)
            {
                await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_PAGE);
            }
        }

        /// <summary>
        /// Lets a premium user delete the vehicle photo, pick one, or take one; other users see the
        /// premium offer and the method returns. The chosen sheet text picks the branch. Each
        /// branch goes through PhotoService and records an analytics event. An exception anywhere
        /// in the flow is reported to analytics and shown to the user with an offer to email
        /// support.
        /// </summary>
        async Task ManageVehicleImage()
        {
            try
            {
                if (!HasPremiumIap)
                {
                    await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_IMAGE);
                    return;
                }

                // Prompt user for image source
                string action = "";

                // Delete is passed as the destructive button only when FirstPhoto exists and
                // reports HasPhoto. A null FirstPhoto and one without a photo both get the same
                // sheet without Delete.
                if (Vdm.PVD.FirstPhoto != null)
                {
                    if (Vdm.PVD.FirstPhoto.HasPhoto)
                    {
                        action = await DisplayActionSheet("Make a selection",
                                                                      "Cancel",
                                                                      "Delete",
                                                                      "Select Photo",
                                                                      "Take Photo");
                    }
                    else
                    {
                        action = await DisplayActionSheet("Make a selection",
                                                                      "Cancel",
                                                                      null,
                                                                      "Select Photo",
                                                                      "Take Photo");
                    }
                }
                else
                {
                    action = await DisplayActionSheet("Make a selection",
                                                                      "Cancel",
                                                                      null,
                                                                      "Select Photo",
                                                                      "Take Photo");
                }

                // A null result, from a sheet dismissed without a choice, is logged as cancelled.
                // Choosing the "Cancel" button returns its text instead; that text matches none of
                // the branches below, so the method ends without an event.
                if (action is null)
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PHOTO, new Dictionary<string, string>() { { "What", "Cancelled" } });
                    return;
                }

                if (action.Equals("Delete"))
                {
                    // The photo file is removed only after this second confirmation; answering
                    // Cancel leaves the photo and logs nothing.
                    if (await DisplayAlertPopup("Delete Photo", "Are you sure you want to delete this photo?", "OK", "Cancel"))
                    {
                        AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PHOTO, new Dictionary<string, string>() { { "What", "Deleted" } });
                        await PhotoService.DeletePhotoFile(Vdm);
                    }
                }

                if (action.Equals("Select Photo"))
                {
                    // The first argument is false here and true in the Take Photo branch; apart
                    // from that and the event text, the two branches behave the same.
                    PhotoResult result = await PhotoService.ManageVdmPhoto(false, Vdm);
                    // The Success flag is appended to the event text, e.g. "Select Photo
                    // Success:False", so failures can be counted from analytics.
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PHOTO, new Dictionary<string, string>() { { "What", "Select Photo Success:" + result.Success } });

                    if (!result.Success)
                    {
                        // On failure the user sees the ErrorMessage returned by the photo service.
                        await DisplayAlertPopup("GalveTor", result.ErrorMessage, "OK");
                    }
                }

                if (action.Equals("Take Photo"))
                {
                    PhotoResult result = await PhotoService.ManageVdmPhoto(true, Vdm);
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PHOTO, new Dictionary<string, string>() { { "What", "Take Photo Success:" + result.Success } });

                    if (!result.Success)
                    {
                        await DisplayAlertPopup("GalveTor", result.ErrorMessage, "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the action sheet, the photo service or the popups all end here, and
                // the page stays open.
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_SERVICES_IMAGE_PLACEHOLDER_CLICKED_, this, ex);
                AlertSendEmail("GalveTor", $"Sorry, an error occurred\n\nPlease email us if you need support", "Caught Exception", "ServicesPage.OnTappedImagePlaceholder()\n\n" + ex.Message, true);
            }
        }

        /// <summary>
        /// Resets the group of stored fields that belongs to the clear button passed as sender.
        /// Text fields become empty strings, and the nullable money values become null. It is
        /// called from OnAlertYesNoClicked after the user confirms. A sender that matches none of
        /// the buttons clears nothing.
        /// </summary>
        private void ClearText(object sender, EventArgs e)
        {
            if (ClearInsuranceDetails.Equals(sender))
            {
                Vdm.PVD.InsuranceData.Provider = "";
                Vdm.PVD.InsuranceData.PolicyNo = "";
                Vdm.PVD.InsuranceData.ContactNo = "";
                Vdm.PVD.InsuranceData.Cost = null;
                Vdm.PVD.InsuranceData.Excess = null;
                Vdm.PVD.InsuranceData.NoClaimsBonus = "";
                Vdm.PVD.InsuranceData.InsuranceOdometerAtPolicyStart = "";
                Vdm.PVD.InsuranceData.InsuranceOdometerLimit = "";
                Vdm.PVD.InsuranceData.ProviderUrl = "";

                // The cost and excess entries are emptied alongside the model, so the visible text
                // does not keep the old amounts.
                InsuranceCost.Text = "";
                InsuranceExcess.Text = "";
            }

            if (ClearBreakdownDetails.Equals(sender))
            {
                Vdm.PVD.BreakdownData.Provider = "";
                Vdm.PVD.BreakdownData.PolicyNo = "";
                Vdm.PVD.BreakdownData.ContactNo = "";
                Vdm.PVD.BreakdownData.Cost = null;
                Vdm.PVD.BreakdownData.ProviderUrl = "";

                // The breakdown cost entry is emptied for the same reason as the insurance
                // amounts.
                BreakdownCost.Text = "";
            }

            if (ClearServiceDetails.Equals(sender))
            {
                // All ten service detail lines are cleared together; no single line can be cleared
                // on its own.
                Vdm.PVD.ServiceData.ServiceDetails1 = "";
                Vdm.PVD.ServiceData.ServiceDetails2 = "";
                Vdm.PVD.ServiceData.ServiceDetails3 = "";
                Vdm.PVD.ServiceData.ServiceDetails4 = "";
                Vdm.PVD.ServiceData.ServiceDetails5 = "";
                Vdm.PVD.ServiceData.ServiceDetails6 = "";
                Vdm.PVD.ServiceData.ServiceDetails7 = "";
                Vdm.PVD.ServiceData.ServiceDetails8 = "";
                Vdm.PVD.ServiceData.ServiceDetails9 = "";
                Vdm.PVD.ServiceData.ServiceDetails10 = "";
            }

            if (ClearEngineOilData.Equals(sender))
            {
                Vdm.PVD.UsefulInfo.OilType = "";
                Vdm.PVD.UsefulInfo.OilBrand = "";
                Vdm.PVD.UsefulInfo.OilCapacity = "";
            }

            if (ClearGearboxOilData.Equals(sender))
            {
                Vdm.PVD.UsefulInfo.GearboxOilType = "";
                Vdm.PVD.UsefulInfo.GearboxOilBrand = "";
                Vdm.PVD.UsefulInfo.GearboxOilCapacity = "";
            }

            if (ClearDifferentialOilData.Equals(sender))
            {
                Vdm.PVD.UsefulInfo.DifferentialOilType = "";
                Vdm.PVD.UsefulInfo.DifferentialOilBrand = "";
                Vdm.PVD.UsefulInfo.DifferentialOilCapacity = "";
            }

            if (ClearCoolantData.Equals(sender))
            {
                Vdm.PVD.UsefulInfo.CoolantType = "";
                Vdm.PVD.UsefulInfo.CoolantBrand = "";
                Vdm.PVD.UsefulInfo.CoolantCapacity = "";
            }

            if (ClearBrakeFluidData.Equals(sender))
            {
                Vdm.PVD.UsefulInfo.BrakeFluidType = "";
                Vdm.PVD.UsefulInfo.BrakeFluidBrand = "";
                Vdm.PVD.UsefulInfo.BrakeFluidCapacity = "";
            }

            if (ClearPowerSteeringFluidData.Equals(sender))
            {
                Vdm.PVD.UsefulInfo.PowerSteeringFluidType = "";
                Vdm.PVD.UsefulInfo.PowerSteeringFluidBrand = "";
                Vdm.PVD.UsefulInfo.PowerSteeringFluidCapacity = "";
            }

            if (ClearFrontTyreData.Equals(sender))
            {
                Vdm.PVD.UsefulInfo.TyreSizeFront = "";
                Vdm.PVD.UsefulInfo.TyrePressureFront = "";
                Vdm.PVD.UsefulInfo.TyreMakeFront = "";
                Vdm.PVD.UsefulInfo.TyreModelFront = "";
                Vdm.PVD.UsefulInfo.TyreAgeFront = "";
                Vdm.PVD.UsefulInfo.TyreFittedOdometerFront = "";
            }

            if (ClearRearTyreData.Equals(sender))
            {
                Vdm.PVD.UsefulInfo.TyreSizeRear = "";
                Vdm.PVD.UsefulInfo.TyrePressureRear = "";
                Vdm.PVD.UsefulInfo.TyreMakeRear = "";
                Vdm.PVD.UsefulInfo.TyreModelRear = "";
                Vdm.PVD.UsefulInfo.TyreAgeRear = "";
                Vdm.PVD.UsefulInfo.TyreFittedOdometerRear = "";
            }

            if (ClearFrontBulbData.Equals(sender))
            {
                Vdm.PVD.UsefulInfo.BulbSideLight = "";
                Vdm.PVD.UsefulInfo.BulbLowBeam = "";
                Vdm.PVD.UsefulInfo.BulbHighBeam = "";
                Vdm.PVD.UsefulInfo.BulbFrontFog = "";
                Vdm.PVD.UsefulInfo.BulbFrontIndicator = "";
                Vdm.PVD.UsefulInfo.BulbDRL = "";
            }

            if (ClearRearBulbData.Equals(sender))
            {
                Vdm.PVD.UsefulInfo.BulbRearFog = "";
                Vdm.PVD.UsefulInfo.BulbReverse = "";
                Vdm.PVD.UsefulInfo.BulbRearIndicator = "";
                Vdm.PVD.UsefulInfo.BulbBrakeLight = "";
                Vdm.PVD.UsefulInfo.BulbTailLight = "";
                Vdm.PVD.UsefulInfo.BulbNumberPlate = "";
            }

            if (ClearBatteryData.Equals(sender))
            {
                Vdm.PVD.UsefulInfo.BatteryMake = "";
                Vdm.PVD.UsefulInfo.BatteryModel = "";
                Vdm.PVD.UsefulInfo.BatteryType = "";
                Vdm.PVD.UsefulInfo.BatteryCCA = "";
                Vdm.PVD.UsefulInfo.BatteryPolaritySide = "";
            }

            if (ClearWiperData.Equals(sender))
            {
                Vdm.PVD.UsefulInfo.WiperRear = "";
                Vdm.PVD.UsefulInfo.WiperOS = "";
                Vdm.PVD.UsefulInfo.WiperNS = "";
            }

            if (ClearCodeData.Equals(sender))
            {
                Vdm.PVD.UsefulInfo.TrimCode = "";
                Vdm.PVD.UsefulInfo.PaintCode = "";
                Vdm.PVD.UsefulInfo.RadioCode = "";
                Vdm.PVD.UsefulInfo.ImmobiliserCode = "";
            }

            if (ClearChassisData.Equals(sender))
            {
                Vdm.PVD.UsefulInfo.ChassisVIN = "";
                Vdm.PVD.UsefulInfo.ChassisV5C = "";
                Vdm.PVD.UsefulInfo.EngineNumber = "";
                Vdm.PVD.UsefulInfo.GearboxNumber = "";
            }

            if (ClearFreeText.Equals(sender))
            {
                Vdm.PVD.UsefulInfo.FreeText = "";
            }
        }

        /// <summary>
        /// Confirms a clear request before any data is removed, and only for premium users; other
        /// users get no response. The sender's button picks the phrase shown in the prompt, e.g.
        /// the front tyre button yields "Clear all front tyre data?". The phrase and the answer are
        /// logged either way. Yes passes the same sender to ClearText, so the prompt and the
        /// cleared fields always refer to the same button.
        /// </summary>
        async void OnAlertYesNoClicked(object sender, EventArgs e)
        {
            if (HasPremiumIap)
            {
                // Stays empty if the sender is none of the clear buttons, so the prompt then reads
                // just "Clear all ".
                string DataToClear = "";

                if (ClearInsuranceDetails.Equals(sender))
                {
                    DataToClear = "insurance details?";
                }

                if (ClearBreakdownDetails.Equals(sender))
                {
                    DataToClear = "breakdown cover details?";
                }

                if (ClearServiceDetails.Equals(sender))
                {
                    DataToClear = "service details?";
                }

                if (ClearEngineOilData.Equals(sender))
                {
                    DataToClear = "engine oil data?";
                }

                if (ClearGearboxOilData.Equals(sender))
                {
                    DataToClear = "gearbox oil data?";
                }

                if (ClearDifferentialOilData.Equals(sender))
                {
                    DataToClear = "differential oil data?";
                }

                if (ClearCoolantData.Equals(sender))
                {
                    DataToClear = "coolant data?";
                }

                if (ClearBrakeFluidData.Equals(sender))
                {
                    DataToClear = "brake fluid data?";
                }

                if (ClearPowerSteeringFluidData.Equals(sender))
                {
                    DataToClear = "power steering fluid data?";
                }

                if (ClearFrontTyreData.Equals(sender))
                {
                    DataToClear = "front tyre data?";
                }

                if (ClearRearTyreData.Equals(sender))
                {
                    DataToClear = "rear tyre data?";
                }

                if (ClearFrontBulbData.Equals(sender))
                {
                    DataToClear = "front bulb data?";
                }

                if (ClearRearBulbData.Equals(sender))
                {
                    DataToClear = "rear bulb data?";
                }

                if (ClearBatteryData.Equals(sender))
                {
                    DataToClear = "battery data?";
                }

                if (ClearWiperData.Equals(sender))
                {
                    DataToClear = "wiper data?";
                }

                if (ClearCodeData.Equals(sender))
                {
                    DataToClear = "code data?";
                }

                if (ClearChassisData.Equals(sender))
                {
                    DataToClear = "chassis data?";
                }

                if (ClearFreeText.Equals(sender))
                {
                    DataToClear = "free text?";
                }

                bool answer = await DisplayAlertPopup("Clear Data", "Clear all " + DataToClear, "Yes", "Cancel");

                // The answer is logged as "True" or "False", so cancelled clears are recorded as
                // well.
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_CLEAR, new Dictionary<string, string>() { { "What", DataToClear }, { "User Confirmed", answer.ToString() } });

                if (answer.Equals(true))
                {
                    ClearText(sender, e);
                }
            }
        }

        /// <summary>
        /// The financial strings are reformatted on every appearance, not only the first.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            FormatFinancialStrings(false);
        }

        /// <summary>
        /// Saves only for vehicles in the garage or archive. The next reminder is recalculated
        /// before the save so the saved data includes it. InitEditSave leaves the page with editing
        /// disabled for its next display. Because the base call follows the await, it runs only
        /// after SaveGarage has completed.
        /// </summary>
        protected override async void OnDisappearing()
        {
            if (IsInGarage || IsInArchive)
            {
                Vdm.CalculateNextReminderDue();
                InitEditSave();

                await VelmeVikService.Instance.SaveGarage(true, true, false);
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// Puts the page into its read-only state and refreshes the parts of the display that
        /// depend on the stored data. Both editing flags are set together, and every clear button
        /// is disabled and given its section's colour. Each contact or website button shows its
        /// action form when a value is stored and its Edit form when none is. The method also
        /// recomputes the insurance mileage limit and shows each custom reminder's label instead of
        /// its text entry.
        /// </summary>
        private void InitEditSave()
        {
            IsEditingEnabled = false;
            IsEditingDisabled = true;

            // Edit/Save button
            EditSaveToolbarButton.IconImageSource = IsInGarage && HasPremiumIap ? Padlocked : EmptyIcon;

            // Disabling the clear buttons means data can only be cleared while editing is enabled
            // again elsewhere; each button gets the fixed colour of its section.
            ClearInsuranceDetails.IsEnabled = false;
            ClearInsuranceDetails.TextColor = Color.FromHex("#00314c");

            ClearBreakdownDetails.IsEnabled = false;
            ClearBreakdownDetails.TextColor = Color.FromHex("#00314c");

            ClearServiceDetails.IsEnabled = false;
            ClearServiceDetails.TextColor = Color.FromHex("#00314c");

            ClearEngineOilData.IsEnabled = false;
            ClearEngineOilData.TextColor = Color.FromHex("#6AAC85");
            ClearGearboxOilData.IsEnabled = false;
            ClearGearboxOilData.TextColor = Color.FromHex("#6AAC85");
            ClearDifferentialOilData.IsEnabled = false;
            ClearDifferentialOilData.TextColor = Color.FromHex("#6AAC85");
            ClearCoolantData.IsEnabled = false;
            ClearCoolantData.TextColor = Color.FromHex("#6AAC85");
            ClearBrakeFluidData.IsEnabled = false;
            ClearBrakeFluidData.TextColor = Color.FromHex("#6AAC85");
            ClearPowerSteeringFluidData.IsEnabled = false;
            ClearPowerSteeringFluidData.TextColor = Color.FromHex("#6AAC85");

            ClearFrontTyreData.IsEnabled = false;
            ClearFrontTyreData.TextColor = Color.FromHex("#7795AD");
            ClearRearTyreData.IsEnabled = false;
            ClearRearTyreData.TextColor = Color.FromHex("#7795AD");

            ClearFrontBulbData.IsEnabled = false;
            ClearFrontBulbData.TextColor = Color.FromHex("#78b2de");
            ClearRearBulbData.IsEnabled = false;
            ClearRearBulbData.TextColor = Color.FromHex("#78b2de");

            ClearBatteryData.IsEnabled = false;
            ClearBatteryData.TextColor = Color.Black;

            ClearWiperData.IsEnabled = false;
            ClearWiperData.TextColor = Color.FromHex("#edc34e");

            ClearCodeData.IsEnabled = false;
            ClearCodeData.TextColor = Color.FromHex("#D17C7C");

            ClearChassisData.IsEnabled = false;
            ClearChassisData.TextColor = Color.FromHex("#B1B5B8");

            ClearFreeText.IsEnabled = false;
            ClearFreeText.TextColor = Color.FromHex("#00314c");

            // In this method the plain and Edit buttons are always set opposite to each other, so
            // exactly one of the pair is visible.
            if (Vdm.PVD.InsuranceData.ContactNo.Length > 0)
            {
                InsuranceContactButton.IsVisible = true;
                InsuranceContactButtonEdit.IsVisible = false;
            }
            else
            {
                InsuranceContactButton.IsVisible = false;
                InsuranceContactButtonEdit.IsVisible = true;
            }

            if (Vdm.PVD.InsuranceData.ProviderUrl.Length > 0)
            {
                InsuranceWebsiteButton.IsVisible = true;
                InsuranceWebsiteButtonEdit.IsVisible = false;
            }
            else
            {
                InsuranceWebsiteButton.IsVisible = false;
                InsuranceWebsiteButtonEdit.IsVisible = true;
            }

            // The projected limit is the odometer at policy start plus the annual allowance, shown
            // only when both stored strings are non-empty and parse. By default, double.TryParse
            // accepts group separators. In a comma-grouping culture, a start of "10,000" and a
            // limit of "8,000" give 18000, displayed as "18,000".
            if (Vdm.PVD.InsuranceData.InsuranceOdometerAtPolicyStart.Length > 0 &&
                Vdm.PVD.InsuranceData.InsuranceOdometerLimit.Length > 0)
            {
                bool resultStart = double.TryParse(Vdm.PVD.InsuranceData.InsuranceOdometerAtPolicyStart, out double start);
                bool resultAnnual = double.TryParse(Vdm.PVD.InsuranceData.InsuranceOdometerLimit, out double annual);

                if (resultStart && resultAnnual)
                {
                    // Math.Abs shows the size of a negative sum, e.g. a start of -12000 plus 2000
                    // displays as "10,000".
                    double calculatedMileageLimit = Math.Abs(start + annual);
                    CalculatedInsuranceMileageLimit = $"{calculatedMileageLimit:N0}";
                    DisplayCalculatedInsuranceMileageLimit = true;
                }
                else
                {
                    DisplayCalculatedInsuranceMileageLimit = false;
                }
            }
            else
            {
                DisplayCalculatedInsuranceMileageLimit = false;
            }

            if (Vdm.PVD.BreakdownData.ContactNo.Length > 0)
            {
                BreakdownContactButton.IsVisible = true;
                BreakdownContactButtonEdit.IsVisible = false;
            }
            else
            {
                BreakdownContactButton.IsVisible = false;
                BreakdownContactButtonEdit.IsVisible = true;
            }

            if (Vdm.PVD.BreakdownData.ProviderUrl.Length > 0)
            {
                BreakdownWebsiteButton.IsVisible = true;
                BreakdownWebsiteButtonEdit.IsVisible = false;
            }
            else
            {
                BreakdownWebsiteButton.IsVisible = false;
                BreakdownWebsiteButtonEdit.IsVisible = true;
            }

            // Each custom reminder switches back from its text entry to its label. The first label
            // reads PVD.CustomReminderText, and labels 1 to 8 read
            // CustomReminderData.CustomReminderText1 to 8. As a result, the default names run one
            // ahead of the field numbers: CustomLabel1 falls back to "Custom 2".
            CustomLabel.IsVisible = true;
            CustomTextEntry.IsVisible = false;

            if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderText))
            {
                CustomLabel.Text = "Custom 1";
            }
            else
            {
                CustomLabel.Text = Vdm.PVD.CustomReminderText;
            }

            CustomLabel1.IsVisible = true;
            CustomTextEntry1.IsVisible = false;

            if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText1))
            {
                CustomLabel1.Text = "Custom 2";
            }
            else
            {
                CustomLabel1.Text = Vdm.PVD.CustomReminderData.CustomReminderText1;
            }

            CustomLabel2.IsVisible = true;
            CustomTextEntry2.IsVisible = false;

            if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText2))
            {
                CustomLabel2.Text = "Custom 3";
            }
            else
            {
                CustomLabel2.Text = Vdm.PVD.CustomReminderData.CustomReminderText2;
            }

            CustomLabel3.IsVisible = true;
            CustomTextEntry3.IsVisible = false;

            if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText3))
            {
                CustomLabel3.Text = "Custom 4";
            }
            else
            {
                CustomLabel3.Text = Vdm.PVD.CustomReminderData.CustomReminderText3;
            }

            CustomLabel4.IsVisible = true;
            CustomTextEntry4.IsVisible = false;

            if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText4))
            {
                CustomLabel4.Text = "Custom 5";
            }
            else
            {
                CustomLabel4.Text = Vdm.PVD.CustomReminderData.CustomReminderText4;
            }

            CustomLabel5.IsVisible = true;
            CustomTextEntry5.IsVisible = false;

            if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText5))
            {
                CustomLabel5.Text = "Custom 6";
            }
            else
            {
                CustomLabel5.Text = Vdm.PVD.CustomReminderData.CustomReminderText5;
            }

            CustomLabel6.IsVisible = true;
            CustomTextEntry6.IsVisible = false;

            if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText6))
            {
                CustomLabel6.Text = "Custom 7";
            }
            else
            {
                CustomLabel6.Text = Vdm.PVD.CustomReminderData.CustomReminderText6;
            }

            CustomLabel7.IsVisible = true;
            CustomTextEntry7.IsVisible = false;

            if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText7))
            {
                CustomLabel7.Text = "Custom 8";
            }
            else
            {
                CustomLabel7.Text = Vdm.PVD.CustomReminderData.CustomReminderText7;
            }

            CustomLabel8.IsVisible = true;
            CustomTextEntry8.IsVisible = false;

            if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText8))
            {
                CustomLabel8.Text = "Custom 9";
            }
            else
            {
                CustomLabel8.Text = Vdm.PVD.CustomReminderData.CustomReminderText8;
            }
        }
    }
}
