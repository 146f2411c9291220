/*
 * Switches the vehicle notes page between a locked, read-only mode and an unlocked editing mode,
 * and routes taps on editable items through a premium purchase check. EditSave chooses its branch
 * from IsEditingEnabled. Locking shows stored values through call, website and label controls.
 * Unlocking swaps those for their edit variants and text entries and enables every clear button.
 * Tap handlers show premium details to non-premium users. For premium users they go through
 * DisplayEditingDialogue, which asks for confirmation, forces EditSave into its unlock branch,
 * then switches on or focuses the tapped control. CallProvider and OnTappedURL take a phone number
 * or web address from the button's CommandParameter, record an analytics event and hand the value
 * to the dialer, the clipboard or a URL viewer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using GalveTor.Services;
using Plugin.CrossShovePlugin;
using NodaTime;
using Syncfusion.SfChart.XForms;
using Syncfusion.DataSource.Extensions;
using PCLStorage;

using FFImageLoading.Forms;
using Xamarin.Forms;
using Switch = Xamarin.Forms.Switch;
using Xamarin.Forms.Xaml;
using Version.Plugin;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace GalveTor
{
    public partial class VehicleNotesPage : BaseContentPage
    {
        /// <summary>
        /// Does nothing unless HasPremiumIap is true. Otherwise it flips modes: when
        /// IsEditingEnabled is true it locks the page, and when it is false it unlocks it. A caller
        /// that wants to unlock must therefore set IsEditingEnabled to false first. sender and e
        /// are not read here, so callers such as HandleViewVehicleDetailsEvent pass nulls.
        /// </summary>
        private void EditSave(object sender, EventArgs e)
        {
            if (HasPremiumIap)
            {
                // Lock branch: leave editing mode and show stored data through read-only controls.
                if (IsEditingEnabled)
                {
                    // The two flags are kept as opposites. Setting IsEditingDisabled also raises
                    // change notifications for DisplayNotes and DisplayNotesPlaceholder, so the
                    // notes view updates with the lock.
                    IsEditingEnabled = false;
                    IsEditingDisabled = true;

                    // This code runs only when HasPremiumIap is true, so the choice here rests on
                    // IsInGarage. A garage vehicle gets the closed padlock and any other vehicle
                    // gets the zero-size EmptyIcon.
                    EditSaveToolbarButton.IconImageSource = IsInGarage && HasPremiumIap ? Padlocked : EmptyIcon;
                    // Every clear button is disabled and given a colour for its section group;
                    // buttons in one group share the same hex value. The unlock branch sets them
                    // all back to white, so a new clear button needs a line in both branches.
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

                    // ContactNo is read through Length, so it must be non-null here. A stored
                    // number shows the tappable call button; an empty one shows the edit variant
                    // instead.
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
                    // Same swap as the contact buttons, driven by whether a provider address is
                    // stored.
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
                    // The computed mileage limit is shown only when both the odometer-at-start and
                    // the limit strings are non-empty and both parse as Double. Any other case
                    // hides it.
                    if ((Vdm.PVD.InsuranceData.InsuranceOdometerAtPolicyStart.Length > 0)
                        && (Vdm.PVD.InsuranceData.InsuranceOdometerLimit.Length > 0))
                    {
                        Double googlyFigure;
                        Double googlyLimit;
                        bool googlyFigureResult = Double.TryParse(Vdm.PVD.InsuranceData.InsuranceOdometerAtPolicyStart, out googlyFigure);
                        bool googlyLimitResult = Double.TryParse(Vdm.PVD.InsuranceData.InsuranceOdometerLimit, out googlyLimit);
                        if (googlyFigureResult && googlyLimitResult)
                        {
                            // The limit is the sum of the two figures made non-negative. For
                            // example, "45000" and "10000" give 55000, which shows as "55,000"
                            // where the culture groups with commas. A start of 1000 with a limit
                            // of -3000 gives Math.Abs(-2000) = 2000. N0 drops decimals and groups
                            // digits by the current culture.
                            var limit = Math.Abs(googlyFigure + googlyLimit);
                            CalculatedInsuranceMileageLimit = String.Format("{0:N0}", limit);
                            DisplayCalculatedInsuranceMileageLimit = true;
                        }
                        else
                        {
                            // One of the strings did not parse as a number, so no limit is shown.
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
                    // Locking passes false here; the unlock branch passes true.
                    FormatFinancialStrings(false);
                    // Purchase and sold details stay read-only while locked, whatever the switch
                    // states are.
                    CanEditPurchaseDetails = false;
                    CanEditSoldDetails = false;

                    // Each of the nine custom reminder slots shows its label and hides its entry.
                    // A slot with no stored text falls back to "Custom N", where N is the slot
                    // suffix plus one. For example, an empty CustomReminderText3 shows "Custom 4",
                    // and the unnumbered CustomReminderText shows "Custom 1".
                    CustomLabel.IsVisible = true;
                    CustomTextEntry.IsVisible = false;
                    if(String.IsNullOrEmpty(Vdm.PVD.CustomReminderText))
                        CustomLabel.Text = "Custom 1";
                    else
                        CustomLabel.Text = Vdm.PVD.CustomReminderText;

                    // Slot 1 shows the "Custom 2" fallback.
                    CustomLabel1.IsVisible = true;
                    CustomTextEntry1.IsVisible = false;
                    if(String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText1))
                        CustomLabel1.Text = "Custom 2";
                    else
                        CustomLabel1.Text = Vdm.PVD.CustomReminderData.CustomReminderText1;
           
                    CustomLabel2.IsVisible = true;
                    CustomTextEntry2.IsVisible = false;
                    if(String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText2))
                        CustomLabel2.Text = "Custom 3";
                    else
                        CustomLabel2.Text = Vdm.PVD.CustomReminderData.CustomReminderText2;

                    CustomLabel3.IsVisible = true;
                    CustomTextEntry3.IsVisible = false;
                    if(String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText3))
                        CustomLabel3.Text = "Custom 4";
                    else
                        CustomLabel3.Text = Vdm.PVD.CustomReminderData.CustomReminderText3;

                    CustomLabel4.IsVisible = true;
                    CustomTextEntry4.IsVisible = false;
                    if(String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText4))
                        CustomLabel4.Text = "Custom 5";
                    else
                        CustomLabel4.Text = Vdm.PVD.CustomReminderData.CustomReminderText4;

                    CustomLabel5.IsVisible = true;
                    CustomTextEntry5.IsVisible = false;
                    if(String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText5))
                        CustomLabel5.Text = "Custom 6";
                    else
                        CustomLabel5.Text = Vdm.PVD.CustomReminderData.CustomReminderText5;

                    CustomLabel6.IsVisible = true;
                    CustomTextEntry6.IsVisible = false;
                    if(String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText6))
                        CustomLabel6.Text = "Custom 7";
                    else
                        CustomLabel6.Text = Vdm.PVD.CustomReminderData.CustomReminderText6;

                    CustomLabel7.IsVisible = true;
                    CustomTextEntry7.IsVisible = false;
                    if(String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText7))
                        CustomLabel7.Text = "Custom 8";
                    else
                        CustomLabel7.Text = Vdm.PVD.CustomReminderData.CustomReminderText7;

                    CustomLabel8.IsVisible = true;
                    CustomTextEntry8.IsVisible = false;
                    // Last slot; its fallback is "Custom 9".
                    if(String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText8))
                        CustomLabel8.Text = "Custom 9";
                    else
                        CustomLabel8.Text = Vdm.PVD.CustomReminderData.CustomReminderText8;
                }
                else
                {
                    // Unlock branch: enter editing mode. The read-only swaps from the lock branch
                    // are reversed here.
                    IsEditingEnabled = true;
                    IsEditingDisabled = false;

                    // Open padlock marks the unlocked state. It appears only for garage vehicles,
                    // the same test as on locking.
                    EditSaveToolbarButton.IconImageSource = IsInGarage && HasPremiumIap ? PadlockOpen : EmptyIcon;
                    // All clear buttons become active and white while editing.
                    ClearInsuranceDetails.IsEnabled = true;
                    ClearInsuranceDetails.TextColor = Color.White;
                    ClearBreakdownDetails.IsEnabled = true;
                    ClearBreakdownDetails.TextColor = Color.White;
                    ClearServiceDetails.IsEnabled = true;
                    ClearServiceDetails.TextColor = Color.White;
                    ClearEngineOilData.IsEnabled = true;
                    ClearEngineOilData.TextColor = Color.White;
                    ClearGearboxOilData.IsEnabled = true;
                    ClearGearboxOilData.TextColor = Color.White;
                    ClearDifferentialOilData.IsEnabled = true;
                    ClearDifferentialOilData.TextColor = Color.White;
                    ClearCoolantData.IsEnabled = true;
                    ClearCoolantData.TextColor = Color.White;
                    ClearBrakeFluidData.IsEnabled = true;
                    ClearBrakeFluidData.TextColor = Color.White;
                    ClearPowerSteeringFluidData.IsEnabled = true;
                    ClearPowerSteeringFluidData.TextColor = Color.White;
                    ClearFrontTyreData.IsEnabled = true;
                    ClearFrontTyreData.TextColor = Color.White;
                    ClearRearTyreData.IsEnabled = true;
                    ClearRearTyreData.TextColor = Color.White;
                    ClearFrontBulbData.IsEnabled = true;
                    ClearFrontBulbData.TextColor = Color.White;
                    ClearRearBulbData.IsEnabled = true;
                    ClearRearBulbData.TextColor = Color.White;
                    ClearBatteryData.IsEnabled = true;
                    ClearBatteryData.TextColor = Color.White;
                    ClearWiperData.IsEnabled = true;
                    ClearWiperData.TextColor = Color.White;
                    ClearCodeData.IsEnabled = true;
                    ClearCodeData.TextColor = Color.White;
                    ClearChassisData.IsEnabled = true;
                    ClearChassisData.TextColor = Color.White;
                    ClearFreeText.IsEnabled = true;
                    ClearFreeText.TextColor = Color.White;

                    // In edit mode the edit variants always replace the call and website buttons,
                    // whether or not values are stored. The computed insurance limit is hidden
                    // until the page is locked again.
                    InsuranceContactButton.IsVisible = false;
                    InsuranceContactButtonEdit.IsVisible = true;
                    InsuranceWebsiteButton.IsVisible = false;
                    InsuranceWebsiteButtonEdit.IsVisible = true;
                    DisplayCalculatedInsuranceMileageLimit = false;

                    BreakdownContactButton.IsVisible = false;
                    BreakdownContactButtonEdit.IsVisible = true;
                    BreakdownWebsiteButton.IsVisible = false;
                    BreakdownWebsiteButtonEdit.IsVisible = true;

                    // Passes true while unlocking; the lock branch passes false.
                    FormatFinancialStrings(true);

                    // Purchase or sold details are editable only while the matching switch is off.
                    // Handle_Tapped_Finance_Edit reads these flags to decide whether a tap asks to
                    // clear the details.
                    CanEditPurchaseDetails = !SwitchPurchased.IsToggled;
                    CanEditSoldDetails = !SwitchSold.IsToggled;

                    // A slot whose switch is on shows its text entry, and its label text becomes
                    // the stored text or "" instead of the "Custom N" fallback. A slot whose
                    // switch is off keeps the read-only label with the fallback, as in the lock
                    // branch.
                    if (SwitchCustom.IsToggled)
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderText))
                            CustomLabel.Text = "";
                        else
                            CustomLabel.Text = Vdm.PVD.CustomReminderText;
                        CustomLabel.IsVisible = false;
                        CustomTextEntry.IsVisible = true;
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderText))
                            CustomLabel.Text = "Custom 1";
                        else
                            CustomLabel.Text = Vdm.PVD.CustomReminderText;
                        CustomLabel.IsVisible = true;
                        CustomTextEntry.IsVisible = false;
                    }

                    // Slot 1 follows the same pattern, with "Custom 2" as its off-state fallback.
                    if (SwitchCustom1.IsToggled)
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText1))
                            CustomLabel1.Text = "";
                        else
                            CustomLabel1.Text = Vdm.PVD.CustomReminderData.CustomReminderText1;
                        CustomLabel1.IsVisible = false;
                        CustomTextEntry1.IsVisible = true;
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText1))
                            CustomLabel1.Text = "Custom 2";
                        else
                            CustomLabel1.Text = Vdm.PVD.CustomReminderData.CustomReminderText1;
                        CustomLabel1.IsVisible = true;
                        CustomTextEntry1.IsVisible = false;
                    }

                    if (SwitchCustom2.IsToggled)
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText2))
                            CustomLabel2.Text = "";
                        else
                            CustomLabel2.Text = Vdm.PVD.CustomReminderData.CustomReminderText2;
                        CustomLabel2.IsVisible = false;
                        CustomTextEntry2.IsVisible = true;
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText2))
                            CustomLabel2.Text = "Custom 3";
                        else
                            CustomLabel2.Text = Vdm.PVD.CustomReminderData.CustomReminderText2;
                        CustomLabel2.IsVisible = true;
                        CustomTextEntry2.IsVisible = false;
                    }

                    if (SwitchCustom3.IsToggled)
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText3))
                            CustomLabel3.Text = "";
                        else
                            CustomLabel3.Text = Vdm.PVD.CustomReminderData.CustomReminderText3;
                        CustomLabel3.IsVisible = false;
                        CustomTextEntry3.IsVisible = true;
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText3))
                            CustomLabel3.Text = "Custom 4";
                        else
                            CustomLabel3.Text = Vdm.PVD.CustomReminderData.CustomReminderText3;
                        CustomLabel3.IsVisible = true;
                        CustomTextEntry3.IsVisible = false;
                    }

                    if (SwitchCustom4.IsToggled)
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText4))
                            CustomLabel4.Text = "";
                        else
                            CustomLabel4.Text = Vdm.PVD.CustomReminderData.CustomReminderText4;
                        CustomLabel4.IsVisible = false;
                        CustomTextEntry4.IsVisible = true;
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText4))
                            CustomLabel4.Text = "Custom 5";
                        else
                            CustomLabel4.Text = Vdm.PVD.CustomReminderData.CustomReminderText4;
                        CustomLabel4.IsVisible = true;
                        CustomTextEntry4.IsVisible = false;
                    }

                    if (SwitchCustom5.IsToggled)
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText5))
                            CustomLabel5.Text = "";
                        else
                            CustomLabel5.Text = Vdm.PVD.CustomReminderData.CustomReminderText5;
                        CustomLabel5.IsVisible = false;
                        CustomTextEntry5.IsVisible = true;
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText5))
                            CustomLabel5.Text = "Custom 6";
                        else
                            CustomLabel5.Text = Vdm.PVD.CustomReminderData.CustomReminderText5;
                        CustomLabel5.IsVisible = true;
                        CustomTextEntry5.IsVisible = false;
                    }

                    if (SwitchCustom6.IsToggled)
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText6))
                            CustomLabel6.Text = "";
                        else
                            CustomLabel6.Text = Vdm.PVD.CustomReminderData.CustomReminderText6;
                        CustomLabel6.IsVisible = false;
                        CustomTextEntry6.IsVisible = true;
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText6))
                            CustomLabel6.Text = "Custom 7";
                        else
                            CustomLabel6.Text = Vdm.PVD.CustomReminderData.CustomReminderText6;
                        CustomLabel6.IsVisible = true;
                        CustomTextEntry6.IsVisible = false;
                    }

                    if (SwitchCustom7.IsToggled)
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText7))
                            CustomLabel7.Text = "";
                        else
                            CustomLabel7.Text = Vdm.PVD.CustomReminderData.CustomReminderText7;
                        CustomLabel7.IsVisible = false;
                        CustomTextEntry7.IsVisible = true;
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText7))
                            CustomLabel7.Text = "Custom 8";
                        else
                            CustomLabel7.Text = Vdm.PVD.CustomReminderData.CustomReminderText7;
                        CustomLabel7.IsVisible = true;
                        CustomTextEntry7.IsVisible = false;
                    }

                    // Last of the nine slots, with "Custom 9" as its off-state fallback.
                    if (SwitchCustom8.IsToggled)
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText8))
                            CustomLabel8.Text = "";
                        else
                            CustomLabel8.Text = Vdm.PVD.CustomReminderData.CustomReminderText8;
                        CustomLabel8.IsVisible = false;
                        CustomTextEntry8.IsVisible = true;
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText8))
                            CustomLabel8.Text = "Custom 9";
                        else
                            CustomLabel8.Text = Vdm.PVD.CustomReminderData.CustomReminderText8;
                        CustomLabel8.IsVisible = true;
                        CustomTextEntry8.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// The tap Parameter is read with "as string", so a missing or non-string parameter becomes
        /// null and reaches the final branch. Without premium, only the MOT and tax switches can be
        /// changed. Date pickers and every other item open the premium details with their own
        /// analytics event name. With premium, the tap goes to DisplayEditingDialogue. Matching
        /// uses Contains, so any parameter that includes the key text matches.
        /// </summary>
        private async void Handle_Tapped_Edit(object sender, EventArgs e)
        {
            var param = ((TappedEventArgs)e).Parameter as string;
            if (!HasPremiumIap)
            {
                if (param != null && param.Contains("SwitchMOT"))
                {
                    // The switch is flipped and its toggled handler is then called directly with
                    // the new value, so the stored MOT date is set or cleared.
                    SwitchMot.IsToggled = !SwitchMot.IsToggled;

                    var ev = new ToggledEventArgs(SwitchMot.IsToggled);
                    SwitchToggledMot(sender, ev);
                }
                else if (param != null && param.Contains("DatePickerMOT"))
                {
                    await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_DATE_MOT);
                }
                else if (param != null && param.Contains("SwitchTax"))
                {
                    SwitchTax.IsToggled = !SwitchTax.IsToggled;

                    var ev = new ToggledEventArgs(SwitchTax.IsToggled);
                    SwitchToggledTax(sender, ev);

                }
                else if (param != null && param.Contains("DatePickerTax"))
                {
                    await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_DATE_TAX);
                }
                else
                {
                    // The parameter is appended to the event name. A null parameter adds nothing
                    // after the space, because string concatenation treats null as empty.
                    await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_TAPPED_EDIT + " " + param);
                }
            }
            else
            {
                // Date-picker taps replace the arguments with ones that carry the picker control
                // itself, so DisplayEditingDialogue can focus it after unlocking. Other taps pass
                // their string parameter, which is not a VisualElement, so the page unlocks
                // without focusing anything.
                if (param != null && param.Contains("DatePickerMOT"))
                {
                    e = new TappedEventArgs(MotDatePicker);
                }
                else if (param != null && param.Contains("DatePickerTax"))
                {
                    e = new TappedEventArgs(TaxDatePicker);
                }
                DisplayEditingDialogue(sender, e);
            }

        }

        /// <summary>
        /// Acts only while the page is locked; taps made in edit mode do nothing here. After the
        /// user confirms, the page is unlocked. A visible VisualElement carried in the tap
        /// arguments is then turned on if it is a Switch, or focused otherwise.
        /// </summary>
        private async void DisplayEditingDialogue(object sender, EventArgs e)
        {
            if (IsEditingDisabled)
            {
                var answer = await DisplayAlertPopup("GalveTor", "Would you like to enable editing? 🔒", "Yes", "No, cancel", null);
                if (answer)
                {
                    // Clearing IsEditingEnabled makes EditSave take its unlock branch.
                    IsEditingEnabled = false;
                    EditSave(sender, e);

                    if (e is TappedEventArgs)
                    {
                        object param = ((TappedEventArgs)e).Parameter;
                        if (param is VisualElement)
                        {
                            VisualElement element = ((VisualElement)param);
                            if (element.IsVisible == true)
                            {
                                // The change to the element is queued to the thread pool and then
                                // posted back to the main thread. It therefore runs in a later UI
                                // pass, after the unlock above, and not inside this handler.
                                Task.Run(() =>
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // The type test matches Switch exactly, so a subclass of
                                        // Switch is focused instead of toggled. A switch that is
                                        // already on is left unchanged.
                                        if (element.GetType().Equals(typeof(Switch)))
                                        {
                                            if (!((Switch)element).IsToggled)
                                            {
                                                ((Switch)element).IsToggled = true;
                                            }
                                        }
                                        else
                                        {
                                            element.Focus();
                                        }
                                    });
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Parameter is cast straight to string, so the tap must carry a string or null.
        /// Without premium, the premium details open with the parameter appended to the event name.
        /// With premium and editing on, tapping a purchased or sold item whose switch is on asks
        /// before clearing that data. If the switch is off, the tap does nothing here. With editing
        /// off, the tap goes to the unlock dialogue.
        /// </summary>
        private async void Handle_Tapped_Finance_Edit(object sender, EventArgs e)
        {
            string param = (string)((TappedEventArgs)e).Parameter;

            if (!HasPremiumIap)
            {
                await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NTOES_TAPPED_FINANCE_EDIT + " " + param);
            }
            else
            {
                if (IsEditingEnabled)
                {
                    // CanEditPurchaseDetails is false while SwitchPurchased is on, which is the
                    // only case that offers clearing.
                    if (param != null && param.Contains("SwitchPurchased") && !CanEditPurchaseDetails)
                    {
                        var answer = await DisplayAlertPopup("GalveTor", "This will clear all purchase details for this vehicle, do you want to continue?", "Yes", "No, cancel", null);
                        if (answer)
                        {
                            // Turning the switch off and calling the handler with false clears the
                            // purchase date, price and mileage and makes the details editable
                            // again.
                            SwitchPurchased.IsToggled = !SwitchPurchased.IsToggled;

                            var ev = new ToggledEventArgs(SwitchPurchased.IsToggled);
                            SwitchToggledPurchased(sender, ev);
                        }
                    }
                    // Checked on its own rather than as an else branch of the purchase test above.
                    if (param != null && param.Contains("SwitchSold") && !CanEditSoldDetails)
                    {
                        var answer = await DisplayAlertPopup("GalveTor", "This will clear all sold details for this vehicle, do you want to continue?", "Yes", "No, cancel", null);
                        if (answer)
                        {
                            SwitchSold.IsToggled = !SwitchSold.IsToggled;

                            var ev = new ToggledEventArgs(SwitchSold.IsToggled);
                            SwitchToggledSold(sender, ev);
                        }
                    }
                }
                else
                {
                    DisplayEditingDialogue(sender, e);
                }
            }
        }

        /// <summary>
        /// The button's CommandParameter must be the phone number as a string; it is logged as the
        /// Provider analytics value. When the platform can open a tel: URI the number is dialled.
        /// Otherwise the number is copied to the clipboard and a toast event is published on the
        /// hub to say so.
        /// </summary>
        private async void CallProvider(object sender, EventArgs e)
        {
            if (!HasPremiumIap)
            {
                await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_CALL);
            }
            else
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_CALL_PROVIDER,
                    new Dictionary<string, string> { { "Provider", (string)((Button)sender).CommandParameter } });

                if (await Launcher.CanOpenAsync(new Uri("tel:" + (string)((Button)sender).CommandParameter)))
                {
                    await Launcher.OpenAsync(new Uri("tel:" + (string)((Button)sender).CommandParameter));
                }
                else
                {
                    Clipboard.SetTextAsync((string)((Button)sender).CommandParameter);
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, "telephone number copied to clipboard", -1f));
                }
            }
        }

        private async void OnTappedURL(object sender, EventArgs e)
        {
            string url = (string)((Button)sender).CommandParameter;
            if (!url.ToLower().Contains("www.") && !url.ToLower().Contains("http"))
            {
                url = url.Insert(0, "https://www.");
            }
            if (!url.ToLower().Contains("http"))
            {
                url = url.Insert(0, "https://");
            }

            // The address is logged after normalisation, so analytics records the form that is
            // opened.
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_VISIT_URL,
                new Dictionary<string, string> { { "Url", url } });

            await Utility.ViewURL(url, true);
        }
    }
}
