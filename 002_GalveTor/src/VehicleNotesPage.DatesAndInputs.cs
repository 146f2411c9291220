/*
 * Handles the notes page's reminder switches, date pickers and numeric entries, writing each
 * change into Vdm.PVD only while PvdDetailsLoaded is true. Each switch handler logs an analytics
 * event, sets or clears its due date, adjusts related controls, and publishes
 * NotificationPermissionCheckRequiredEvent on the hub. Each date handler that has a picker colour
 * merges the picked day with the stored time of day through UseDatePickerDateButPreserveTime, then
 * recolours the picker with DateColour. HandleNumberInput rolls an entry back to its previous text
 * when the last typed character is not allowed.
 */
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class VehicleNotesPage : BaseContentPage
    {
        #region Switch toggles and reminders

        /// <summary>
        /// Turning the cambelt reminder on shows its mileage row and seeds the due date with the
        /// current moment. Turning it off collapses that row and clears the due date.
        /// </summary>
        private void SwitchToggledCambelt(object sender, ToggledEventArgs e)
        {
            // While PvdDetailsLoaded is false, toggles are ignored. Setting switch states before
            // the flag is raised therefore writes nothing into Vdm.PVD and logs nothing.
            if (PvdDetailsLoaded)
            {
                // Analytics is skipped when sender is null, so a direct call with a null sender
                // still updates the data without logging an event.
                if (sender != null)
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Cambelt", e.Value.ToString() ?? "" } });
                }
                if (e.Value)
                {
                    IsCambeltMileageVisible = true;
                    // Row 8 of ReminderGrid is the row shown or hidden here: height 40 shows it
                    // and 0 collapses it. The grid must have at least nine row definitions or this
                    // index throws.
                    ReminderGrid.RowDefinitions[8].Height = 40;

                    // The data is written before the picker. If setting the picker raises
                    // DateSelected, CambeltDateSelected then finds the value just stored and keeps
                    // its time of day.
                    Vdm.PVD.ServiceData.CambeltDueDate = DateTime.Now;
                    CambeltDatePicker.Date = Vdm.PVD.ServiceData.CambeltDueDate.Value;
                }
                else
                {
                    IsCambeltMileageVisible = false;
                    ReminderGrid.RowDefinitions[8].Height = 0;

                    Vdm.PVD.ServiceData.CambeltDueDate = null;
                }
                // Published on every handled toggle, both on and off, so any listener rechecks
                // notification permission whenever a reminder appears or disappears.
                hub.Publish<NotificationPermissionCheckRequiredEvent>(new NotificationPermissionCheckRequiredEvent());
            }
        }

        /// <summary>
        /// Follows the same pattern as the cambelt switch, but changes no layout: on seeds the
        /// warranty renewal date with now, and off clears it.
        /// </summary>
        private void SwitchToggledWarranty(object sender, ToggledEventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                if (sender != null)
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Warranty", e.Value.ToString() ?? "" } });
                }
                if (e.Value)
                {
                    // Setting the picker after the data means a resulting WarrantyDateSelected
                    // merges the picked day with the time of day just stored.
                    Vdm.PVD.WarrantyData.RenewalDate = DateTime.Now;
                    WarrantyDatePicker.Date = Vdm.PVD.WarrantyData.RenewalDate.Value;
                }
                else
                {
                    Vdm.PVD.WarrantyData.RenewalDate = null;
                }
                hub.Publish<NotificationPermissionCheckRequiredEvent>(new NotificationPermissionCheckRequiredEvent());
            }
        }

        /// <summary>
        /// One handler serves nine switches. Each if compares the sender with one switch, so
        /// exactly one block runs for a known switch, and none runs for a null or unknown sender.
        /// SwitchCustom uses the top-level CustomReminderDueDate and CustomReminderText, while
        /// SwitchCustom1 to SwitchCustom8 use the numbered fields of CustomReminderData.
        /// </summary>
        private void SwitchToggledCustom(object sender, ToggledEventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                if (SwitchCustom.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Custom", e.Value.ToString() ?? "" } });
                    // On: the date is seeded with now, the label is swapped for the text entry,
                    // and the entry takes focus so a name can be typed at once. Off: the date is
                    // cleared and the label returns.
                    if (e.Value)
                    {
                        Vdm.PVD.CustomReminderDueDate = DateTime.Now;
                        CustomDatePicker.Date = Vdm.PVD.CustomReminderDueDate.Value;

                        CustomLabel.IsVisible = false;
                        CustomTextEntry.IsVisible = true;
                        CustomTextEntry.Focus();
                    }
                    else
                    {
                        Vdm.PVD.CustomReminderDueDate = null;
                        CustomLabel.IsVisible = true;
                        CustomTextEntry.IsVisible = false;

                        // The label shows the saved reminder text, or a default when that text is
                        // null or empty. Each default is one above its control's number, so
                        // SwitchCustom shows "Custom 1" and SwitchCustom3 shows "Custom 4".
                        if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderText))
                        {
                            CustomLabel.Text = "Custom 1";
                        }
                        else
                        {
                            CustomLabel.Text = Vdm.PVD.CustomReminderText;
                        }
                    }
                }
                // Same steps as above, against DueDate1, CustomDatePicker1, CustomLabel1 and
                // CustomTextEntry1, with default label "Custom 2".
                if (SwitchCustom1.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Custom1", e.Value.ToString() ?? "" } });
                    if(e.Value)
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate1 = DateTime.Now;
                        CustomDatePicker1.Date = Vdm.PVD.CustomReminderData.CustomReminderDueDate1.Value;

                        CustomLabel1.IsVisible = false;
                        CustomTextEntry1.IsVisible = true;
                        CustomTextEntry1.Focus();
                    }
                    else
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate1 = null;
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
                    }
                }
                // Every later block repeats this pattern with its own numbered field, picker,
                // label and entry. Changing one block does not change the others, so edits must be
                // repeated in each.
                if (SwitchCustom2.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Custom2", e.Value.ToString() ?? "" } });
                    if(e.Value)
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate2 = DateTime.Now;
                        CustomDatePicker2.Date = Vdm.PVD.CustomReminderData.CustomReminderDueDate2.Value;

                        CustomLabel2.IsVisible = false;
                        CustomTextEntry2.IsVisible = true;
                        CustomTextEntry2.Focus();
                    }
                    else
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate2 = null;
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
                    }
                }
                if (SwitchCustom3.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Custom3", e.Value.ToString() ?? "" } });
                    if(e.Value)
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate3 = DateTime.Now;
                        CustomDatePicker3.Date = Vdm.PVD.CustomReminderData.CustomReminderDueDate3.Value;

                        CustomLabel3.IsVisible = false;
                        CustomTextEntry3.IsVisible = true;
                        CustomTextEntry3.Focus();
                    }
                    else
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate3 = null;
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
                    }
                }
                // Block 4: an empty CustomReminderText4 leaves the label reading "Custom 5".
                if (SwitchCustom4.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Custom4", e.Value.ToString() ?? "" } });
                    if (e.Value)
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate4 = DateTime.Now;
                        CustomDatePicker4.Date = Vdm.PVD.CustomReminderData.CustomReminderDueDate4.Value;

                        CustomLabel4.IsVisible = false;
                        CustomTextEntry4.IsVisible = true;
                        CustomTextEntry4.Focus();
                    }
                    else
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate4 = null;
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
                    }
                }
                if (SwitchCustom5.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Custom5", e.Value.ToString() ?? "" } });
                    if (e.Value)
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate5 = DateTime.Now;
                        CustomDatePicker5.Date = Vdm.PVD.CustomReminderData.CustomReminderDueDate5.Value;

                        CustomLabel5.IsVisible = false;
                        CustomTextEntry5.IsVisible = true;
                        CustomTextEntry5.Focus();
                    }
                    else
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate5 = null;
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
                    }
                }
                // Block 6: when switched on, it seeds CustomReminderDueDate6 and focuses
                // CustomTextEntry6.
                if (SwitchCustom6.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Custom6", e.Value.ToString() ?? "" } });
                    if(e.Value)
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate6 = DateTime.Now;
                        CustomDatePicker6.Date = Vdm.PVD.CustomReminderData.CustomReminderDueDate6.Value;

                        CustomLabel6.IsVisible = false;
                        CustomTextEntry6.IsVisible = true;
                        CustomTextEntry6.Focus();
                    }
                    else
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate6 = null;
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
                    }
                }
                if (SwitchCustom7.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Custom7", e.Value.ToString() ?? "" } });
                    if (e.Value)
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate7 = DateTime.Now;
                        CustomDatePicker7.Date = Vdm.PVD.CustomReminderData.CustomReminderDueDate7.Value;

                        CustomLabel7.IsVisible = false;
                        CustomTextEntry7.IsVisible = true;
                        CustomTextEntry7.Focus();
                    }
                    else
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate7 = null;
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
                    }
                }
                // Block 8 is the last control in the group, and its default label is "Custom 9".
                if (SwitchCustom8.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Custom8", e.Value.ToString() ?? "" } });
                    if (e.Value)
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate8 = DateTime.Now;
                        CustomDatePicker8.Date = Vdm.PVD.CustomReminderData.CustomReminderDueDate8.Value;

                        CustomLabel8.IsVisible = false;
                        CustomTextEntry8.IsVisible = true;
                        CustomTextEntry8.Focus();
                    }
                    else
                    {
                        Vdm.PVD.CustomReminderData.CustomReminderDueDate8 = null;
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

                // Published once per call after the checks, even when no switch matched the
                // sender, as long as PvdDetailsLoaded is true.
                hub.Publish<NotificationPermissionCheckRequiredEvent>(new NotificationPermissionCheckRequiredEvent());
            }
        }

        #endregion

        /// <summary>
        /// Takes the year, month and day from the picker and the hour, minute and second from the
        /// stored value. When the stored value is null, the picker's own time is used instead. For
        /// example, picker day D with stored time 09:30:15 gives day D at 09:30:15. Milliseconds
        /// are dropped, the Kind is Unspecified, and the result is never null despite the nullable
        /// return type.
        /// </summary>
        DateTime? UseDatePickerDateButPreserveTime(DateTime DatePickerDateTime, DateTime? TimeToPreserveIfNotNull)
        {
            DateTime timeToPreserve = TimeToPreserveIfNotNull != null ? TimeToPreserveIfNotNull.Value : DatePickerDateTime;
            return (new DateTime(DatePickerDateTime.Year, DatePickerDateTime.Month, DatePickerDateTime.Day, timeToPreserve.Hour, timeToPreserve.Minute, timeToPreserve.Second));
        }

        #region Date selectors

        /// <summary>
        /// Recolouring sits outside the guard, so the picker gets its status colour even when
        /// PvdDetailsLoaded is false and nothing is stored.
        /// </summary>
        private void MotDateSelected(object sender, EventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "MOT" } });
                // Passing the current MotDueDate keeps whatever time of day it already holds, so
                // only the day changes when a new date is picked.
                Vdm.PVD.MotDueDate = UseDatePickerDateButPreserveTime(MotDatePicker.Date, Vdm.PVD.MotDueDate);
            }
            MotDatePicker.TextColor = DateColour(MotDatePicker.Date);
        }

        private void TaxDateSelected(object sender, EventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "TAX" } });
                // As with MOT, only the day of TaxDueDate is replaced; a null TaxDueDate takes the
                // picker's own time.
                Vdm.PVD.TaxDueDate = UseDatePickerDateButPreserveTime(TaxDatePicker.Date, Vdm.PVD.TaxDueDate);
            }
            TaxDatePicker.TextColor = DateColour(TaxDatePicker.Date);
        }

        private void InsuranceDateSelected(object sender, EventArgs e)
        {

            if (PvdDetailsLoaded)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Insurance" } });
                // The renewal date lives under InsuranceData rather than directly on PVD; the
                // time-preserving merge is the same.
                Vdm.PVD.InsuranceData.RenewalDate = UseDatePickerDateButPreserveTime(InsuranceDatePicker.Date, Vdm.PVD.InsuranceData.RenewalDate);
            }
            InsuranceDatePicker.TextColor = DateColour(InsuranceDatePicker.Date);
        }

        private void BreakdownDateSelected(object sender, EventArgs e)
        {

            if (PvdDetailsLoaded)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Breakdown" } });
                // Merges the picked day into BreakdownData.RenewalDate, keeping its stored time
                // when one exists.
                Vdm.PVD.BreakdownData.RenewalDate = UseDatePickerDateButPreserveTime(BreakdownDatePicker.Date, Vdm.PVD.BreakdownData.RenewalDate);
            }
            BreakdownDatePicker.TextColor = DateColour(BreakdownDatePicker.Date);
        }

        private void ServiceDateSelected(object sender, EventArgs e)
        {

            if (PvdDetailsLoaded)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Service" } });
                // Merges the picked day into ServiceData.ServiceDueDate, the same object that
                // holds CambeltDueDate.
                Vdm.PVD.ServiceData.ServiceDueDate = UseDatePickerDateButPreserveTime(ServiceDatePicker.Date, Vdm.PVD.ServiceData.ServiceDueDate);
            }
            ServiceDatePicker.TextColor = DateColour(ServiceDatePicker.Date);
        }

        private void CambeltDateSelected(object sender, EventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Cambelt" } });
                // Also reached when SwitchToggledCambelt sets the picker, if that raises
                // DateSelected. In that case the time just stored from DateTime.Now is kept.
                Vdm.PVD.ServiceData.CambeltDueDate = UseDatePickerDateButPreserveTime(CambeltDatePicker.Date, Vdm.PVD.ServiceData.CambeltDueDate);
            }
            CambeltDatePicker.TextColor = DateColour(CambeltDatePicker.Date);
        }

        private void WarrantyDateSelected(object sender, EventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Warranty" } });
                // Also reached through SwitchToggledWarranty setting WarrantyDatePicker.Date, if
                // that raises DateSelected.
                Vdm.PVD.WarrantyData.RenewalDate = UseDatePickerDateButPreserveTime(WarrantyDatePicker.Date, Vdm.PVD.WarrantyData.RenewalDate);
            }
            WarrantyDatePicker.TextColor = DateColour(WarrantyDatePicker.Date);
        }

        /// <summary>
        /// Shared by all nine custom pickers. The sender decides which field is written, mirroring
        /// the field mapping in SwitchToggledCustom.
        /// </summary>
        private void CustomDateSelected(object sender, EventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                if (CustomDatePicker.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Custom" } });
                    Vdm.PVD.CustomReminderDueDate = UseDatePickerDateButPreserveTime(CustomDatePicker.Date, Vdm.PVD.CustomReminderDueDate);
                }
                if (CustomDatePicker1.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Custom1" } });
                    Vdm.PVD.CustomReminderData.CustomReminderDueDate1 = UseDatePickerDateButPreserveTime(CustomDatePicker1.Date, Vdm.PVD.CustomReminderData.CustomReminderDueDate1);
                }
                if (CustomDatePicker2.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Custom2" } });
                    Vdm.PVD.CustomReminderData.CustomReminderDueDate2 = UseDatePickerDateButPreserveTime(CustomDatePicker2.Date, Vdm.PVD.CustomReminderData.CustomReminderDueDate2);
                }
                if (CustomDatePicker3.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Custom3" } });
                    Vdm.PVD.CustomReminderData.CustomReminderDueDate3 = UseDatePickerDateButPreserveTime(CustomDatePicker3.Date, Vdm.PVD.CustomReminderData.CustomReminderDueDate3);
                }
                if (CustomDatePicker4.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Custom4" } });
                    Vdm.PVD.CustomReminderData.CustomReminderDueDate4 = UseDatePickerDateButPreserveTime(CustomDatePicker4.Date, Vdm.PVD.CustomReminderData.CustomReminderDueDate4);
                }
                if (CustomDatePicker5.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Custom5" } });
                    Vdm.PVD.CustomReminderData.CustomReminderDueDate5 = UseDatePickerDateButPreserveTime(CustomDatePicker5.Date, Vdm.PVD.CustomReminderData.CustomReminderDueDate5);
                }
                if (CustomDatePicker6.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Custom6" } });
                    Vdm.PVD.CustomReminderData.CustomReminderDueDate6 = UseDatePickerDateButPreserveTime(CustomDatePicker6.Date, Vdm.PVD.CustomReminderData.CustomReminderDueDate6);
                }
                if (CustomDatePicker7.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Custom7" } });
                    Vdm.PVD.CustomReminderData.CustomReminderDueDate7 = UseDatePickerDateButPreserveTime(CustomDatePicker7.Date, Vdm.PVD.CustomReminderData.CustomReminderDueDate7);
                }
                if (CustomDatePicker8.Equals(sender))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Custom8" } });
                    Vdm.PVD.CustomReminderData.CustomReminderDueDate8 = UseDatePickerDateButPreserveTime(CustomDatePicker8.Date, Vdm.PVD.CustomReminderData.CustomReminderDueDate8);
                }
            }
            // All nine custom pickers are recoloured on every call, whichever one raised the
            // event, so each picker's colour is refreshed even when only one changed.
            CustomDatePicker.TextColor = DateColour(CustomDatePicker.Date);

            CustomDatePicker1.TextColor = DateColour(CustomDatePicker1.Date);
            CustomDatePicker2.TextColor = DateColour(CustomDatePicker2.Date);
            CustomDatePicker3.TextColor = DateColour(CustomDatePicker3.Date);
            CustomDatePicker4.TextColor = DateColour(CustomDatePicker4.Date);
            CustomDatePicker5.TextColor = DateColour(CustomDatePicker5.Date);
            CustomDatePicker6.TextColor = DateColour(CustomDatePicker6.Date);
            CustomDatePicker7.TextColor = DateColour(CustomDatePicker7.Date);
            CustomDatePicker8.TextColor = DateColour(CustomDatePicker8.Date);
        }

        /// <summary>
        /// Chooses a status colour from the application resources. A date before today's midnight
        /// is red. A date from today up to 30 days from now is amber. Anything later is green. For
        /// example, a picker date of today at 00:00 compares equal to Today, so it is amber; a date
        /// 31 days ahead is green. The resource keys must exist and hold Color values, or the
        /// lookup or the cast throws.
        /// </summary>
        private Color DateColour(DateTime dateTime)
        {
            // This limit includes the current time of day, so a midnight date exactly 30 days
            // ahead is still no later than it and shows amber.
            DateTime dtOneMonthTime = DateTime.Now.AddDays(30);
            int dtCompareTodayResult = DateTime.Compare(dateTime, System.DateTime.Today);
            int dtCompareOneMonthResult = DateTime.Compare(dateTime, dtOneMonthTime);

            if (dtCompareTodayResult >= 0)
            {
                if (dtCompareOneMonthResult <= 0)
                {
                    return (Color)Xamarin.Forms.Application.Current.Resources["StatusAmber"];
                }
                else
                {
                    return (Color)Xamarin.Forms.Application.Current.Resources["StatusGreen"];
                }
            }
            else
            {
                return (Color)Xamarin.Forms.Application.Current.Resources["StatusRed"];
            }
        }

        /// <summary>
        /// Unlike the reminder dates, the picker value is stored as it is, with no time merge, and
        /// no recolouring is done.
        /// </summary>
        private void PurchaseDateSelected(object sender, EventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Purchase Date" } });
                Vdm.PVD.FinanceData.PurchaseDate = PurchaseDatePicker.Date;
            }
        }

        private void SoldDateSelected(object sender, EventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_PAGE_DATE_SET, new Dictionary<string, string> { { "What", "Sold Date" } });
                // Same as the purchase date: SoldDate takes the picker value directly and only
                // while PvdDetailsLoaded is true.
                Vdm.PVD.FinanceData.SoldDate = SoldDatePicker.Date;
            }
        }

        #endregion

        #region Handle Inputs

        /// <summary>
        /// Filtering is skipped when editing is disabled or the entry is empty. Only the last
        /// character of the new text is checked, and when it is not allowed the entry reverts to
        /// OldTextValue. Setting Text raises TextChanged again, and that second pass ends because
        /// the restored text either ends in an allowed character or is empty.
        /// </summary>
        private void HandleNumberInput(object sender, TextChangedEventArgs e)
        {
            if (!IsEditingDisabled && !string.IsNullOrEmpty(((Entry)sender).Text))
            {
                Regex regex;
                // The insurance and breakdown contact number entries also accept '+'. Every other
                // entry accepts only the digits 0 to 9.
                if (sender.Equals(InsuranceContactNoEntry) || sender.Equals(BreakdownContactNoEntry))
                {
                    regex = new Regex(@"[^0-9+]");
                }
                else
                {
                    regex = new Regex(@"[^0-9]");
                }
                // When the whole new text is exactly "£", the entry is emptied. The re-entrant
                // TextChanged then finds the text empty and stops at the guard.
                if ("£".Equals(e.NewTextValue))
                {
                    ((Entry)sender).Text = string.Empty;
                    return;
                }
                // The regex matches a disallowed character. For example, typing "07a" tests "a",
                // which matches, so the text goes back to "07".
                if (regex.IsMatch(e.NewTextValue.Substring(e.NewTextValue.Length - 1)))
                {
                    ((Entry)sender).Text = e.OldTextValue;
                }
            }
        }

        #endregion

    }
}
