/*
 * Runs the lock and unlock editing cycle of the lease tracker and the inputs edited during it.
 * IsEditingEnabled and IsEditingDisabled are kept as opposites; they decide which branch EditSave
 * takes and whether the excess-charge handler reacts at all. InitEditSave sets the locked starting
 * state from Vdm.PVD.LeaseMileageData. DisplayEditingDialogue asks for confirmation and then calls
 * EditSave to unlock, and EditSave toggles the charge text between a plain editable number and a
 * currency string. Saves and mileage updates end in UpdateLeaseData, so the derived figures
 * refresh.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using Xamarin.Forms;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using System.Threading.Tasks;

namespace GalveTor {
    public partial class LeaseMileageTrackerPage : BaseContentPage {

        /// <summary>
        /// Edits are ignored while locked. EditSave sets IsEditingDisabled before
        /// FormatFinancialStrings(false) writes currency text, so this handler never strips that
        /// text back to digits.
        /// </summary>
        private void HandleLeaseExcessChargeInput(object sender, TextChangedEventArgs e) {
            if (!IsEditingDisabled) {
                if (LeaseMileageExcessCharge.Text != null) {
                    // Keeps only digits and dots, then caps the result at 8 characters. For
                    // example, "£1.50p" becomes "1.50" and "1234567890" becomes "12345678".
                    var reg = new Regex(@"[^0-9\.]");
                    string numbers = reg.Replace(LeaseMileageExcessCharge.Text, "");
                    if (numbers.Length > 8)
                        numbers = numbers.Substring(0, 8);
                    // Parsing is culture-invariant, so "1.50" reads as 1.5 whatever the device
                    // culture. The cleaned text is written back, and a re-entry of this handler
                    // sees text it leaves as it is.
                    if (double.TryParse(numbers, NumberStyles.Float, CultureInfo.InvariantCulture, out double tempDbl)) {
						Vdm.PVD.LeaseMileageData.ExcessOdometerCharge = tempDbl;
						if (numbers.Length > 0) {
                            LeaseMileageExcessCharge.Text = numbers;
                        } else {
                            LeaseMileageExcessCharge.Text = "";
                        }
                    } else if (numbers.Length > 0 && e.OldTextValue != null) {
                        LeaseMileageExcessCharge.Text = e.OldTextValue;
                    } else {
                        // The stored charge is cleared to null only when nothing numeric remains.
                        LeaseMileageExcessCharge.Text = "";
						Vdm.PVD.LeaseMileageData.ExcessOdometerCharge = null;
					}
				}
            }
        }

        /// <summary>
        /// Raises notifications for the derived lease figures so bindings recompute them; this is
        /// called after a save and after a mileage update.
        /// </summary>
        private void UpdateLeaseData() {
            OnPropertyChanged(nameof(LeaseRemainingTermYears));
            OnPropertyChanged(nameof(LeaseRemainingTermMonths));
            OnPropertyChanged(nameof(LeaseRemainingTermDays));
            OnPropertyChanged(nameof(RemainingMileage));
            OnPropertyChanged(nameof(RemainingMileagePCM));
            OnPropertyChanged(nameof(PredictedMileage));
            OnPropertyChanged(nameof(PredictedExcessMileage));
            OnPropertyChanged(nameof(CurrentExcessMileage));
            OnPropertyChanged(nameof(PredictedCost));
            OnPropertyChanged(nameof(CurrentCost));
            OnPropertyChanged(nameof(CurrentMileage));
            OnPropertyChanged(nameof(VehicleMileage));
            OnPropertyChanged(nameof(TotalMileageAllowance));
        }

        private void InitEditSave() {
            IsEditingEnabled = false;
            IsEditingDisabled = true;
            DisplayUpdateMileageButton = true;
            EditSaveToolbarButton.IconImageSource = Padlocked;
			// The date picker is shown only when a start date is stored; when there is none, its
			// text colour is set to white.
			if (Vdm.PVD.LeaseMileageData.LeaseStartDate != null) {
                DisplayDatePicker = true;
                LeaseMileageStartDatePicker.Date = Vdm.PVD.LeaseMileageData.LeaseStartDate.Value;
                LeaseMileageStartDatePicker.TextColor = Color.Black;
            } else {
                DisplayDatePicker = false;
                LeaseMileageStartDatePicker.TextColor = Color.White;
            }
			if (Vdm.PVD.LeaseMileageData.LengthOfLeaseMonths > 0) {
                // The selection matches by text, so 36 months selects the entry "36". A value
                // missing from LeaseTermList gives IndexOf −1, which leaves the picker with no
                // selection.
                LeaseMileageTerm.SelectedIndex = LeaseTermList.IndexOf(Vdm.PVD.LeaseMileageData.LengthOfLeaseMonths.ToString());
            }
			if (Vdm.PVD.LeaseMileageData.AnnualOdometerLimit > 0) {
                // The allowance is matched in N0 form using the current culture's group separator,
                // for example 10000 as "10,000" where commas separate groups. The list entries
                // must use the same format to be found.
                LeaseMileageAllowance.SelectedIndex = LeaseMileageList.IndexOf(string.Format("{0:N0}", Vdm.PVD.LeaseMileageData.AnnualOdometerLimit));
            }
        }

        private void EditSave(object sender, EventArgs e) {
            // The locked state set here mirrors InitEditSave, and the disabled flag is set before
            // formatting so the text handler ignores the currency string.
            if (IsEditingEnabled) {
                //It's time to save
                IsEditingEnabled = false;
                IsEditingDisabled = true;
                DisplayUpdateMileageButton = true;
                EditSaveToolbarButton.IconImageSource = Padlocked;
                if (Vdm.PVD.LeaseMileageData.LeaseStartDate != null) {
                    DisplayDatePicker = true;
                } else {
                    DisplayDatePicker = false;
                }
                FormatFinancialStrings(false); //Formats the strings to currency
                UpdateLeaseData();
            } else {
                IsEditingEnabled = true;
                IsEditingDisabled = false;
                DisplayUpdateMileageButton = false;
                EditSaveToolbarButton.IconImageSource = PadlockOpen;
                DisplayDatePicker = true;
                FormatFinancialStrings(true); //Unformats the string to editing values           
            }
        }

        private async void DisplayEditingDialogue(object sender, EventArgs e) {
            if (IsEditingDisabled) {
                bool confirm = await DisplayAlertPopup("GalveTor", "Would you like to enable editing? 🔒", "Yes", "No, cancel");
                if (confirm) {
                    // Forcing the flag to false makes EditSave take its unlock branch.
                    IsEditingEnabled = false;
                    EditSave(sender, e);
                    // When the dialog is opened by a tap, the gesture's parameter names the view
                    // to focus, provided that view is visible.
                    if (e is TappedEventArgs) {
                        TappedEventArgs tapEventArgs = (TappedEventArgs)e;
                        if (tapEventArgs.Parameter is VisualElement) {
                            VisualElement param = (VisualElement)tapEventArgs.Parameter;
                            if (param.IsVisible) {
                                // The focus call is queued onto the main thread from a background
                                // task, so it runs after this handler rather than inside it.
                                Task.Run(() => {
                                    Device.BeginInvokeOnMainThread(() => {
                                        param.Focus();
                                    });
                                });
                            }
                        }
                    }
                }
            }
        }

        private void FormatFinancialStrings(bool editing) {
            if (editing) {
                if (Vdm.PVD.LeaseMileageData.ExcessOdometerCharge != null) {
                    // Editing text uses an invariant two-decimal form, so 0.1 shows as "0.10",
                    // which the input handler parses back unchanged.
                    LeaseMileageExcessCharge.Text = string.Format(CultureInfo.InvariantCulture, "{0:0.00}", Vdm.PVD.LeaseMileageData.ExcessOdometerCharge.Value);
                } else {
                    LeaseMileageExcessCharge.Text = "";
                }
            } else {
                if (Vdm.PVD.LeaseMileageData.ExcessOdometerCharge != null) {
                    // Locked text uses the current culture's two-decimal currency format.
                    LeaseMileageExcessCharge.Text = string.Format("{0:C2}", Vdm.PVD.LeaseMileageData.ExcessOdometerCharge.Value);
                } else {
                    LeaseMileageExcessCharge.Text = "";
                }
            }
        }

        private async void UpdateCurrentMileageClicked(object sender, EventArgs e) {
            var EnteredOdometer = await DisplayUserEntryPopup(
                "Update Mileage",
                "Enter the current mileage for this vehicle :",
                Vdm.PVD.LeaseMileageData.CurrentOdometer == null ? "enter mileage" : string.Format("{0:N0}", Vdm.PVD.LeaseMileageData.CurrentOdometer),
                string.Empty,
                9,
                Keyboard.Numeric,
                "Submit");
            // A null or empty entry, as when the popup is dismissed, leaves the odometer
            // unchanged.
            if (EnteredOdometer != null && !string.Empty.Equals(EnteredOdometer)) {
                // int.TryParse with its default styles rejects group separators, so an entry like
                // "12,345" shows the error instead of updating the odometer.
                if (int.TryParse(EnteredOdometer, out int updatedMileage)) {
                    Vdm.PVD.LeaseMileageData.CurrentOdometer = updatedMileage;
                    UpdateLeaseData();
                } else {
                    await DisplayAlertPopup("Update Mileage Error", "There was an error updating the mileage data for this vehicle.\n\nPlease ensure only a numeric value is entered without spaces, letters or special characters", "OK");
                }
            }
        }
    }
}
