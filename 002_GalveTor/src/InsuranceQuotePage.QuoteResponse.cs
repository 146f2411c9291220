/*
 * Turns a quick-quote result into page state and user feedback, and decides whether the current
 * vehicle counts as a car. HandleConfusedResponse branches on Success. A fresh success copies the
 * quote figures into the shared Vdm.PVD.InsuranceData, raises change notifications for the cover
 * and monthly properties, saves the garage and scrolls. A cached success only tells the user when
 * a new search opens, and a failure picks a referral prompt or an email alert from the service
 * message text. Whatever the outcome, the finally block calls enableQuoteButtons(true), while
 * IsConfusedCar only reads Vdm.VehicleDetails and logs analytics for non-car vehicles.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalveTor.Services;
using GalveTor.Models.Entities;
using System.Threading.Tasks;
using System.ComponentModel;

namespace GalveTor
{
    public partial class InsuranceQuotePage : BaseContentPage
    {
        /// <summary>
        /// The finally block turns the member quote button back on for every path, including the
        /// cached early return and any caught exception, so a response cannot leave it disabled.
        /// </summary>
        public async Task HandleConfusedResponse(ConfusedResponse response)
        {
            try
            {
                if (response.Success)
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_CONFUSED_MEMBER_QUICK_QUOTE, new Dictionary<string, string>() { { "Success", true.ToString() } });

                    if (response.Cached)
                    {
                        // A cached quote stays valid for 10 days from Received, and the remainder
                        // is rounded up to whole days. For example, a quote received 3.25 days ago
                        // gives 10 − 3.25 = 6.75, shown as 7 days.
                        int daysRemaining = (int)Math.Ceiling((response.Received.AddDays(10) - DateTime.Now).TotalDays);
                        await DisplayAlertPopup("GalveTor", "This quote is still valid.\n\nYou can search for a new quote for this car in " + daysRemaining + " days.", "OK");
                        // Returning here leaves InsuranceData unchanged and skips the garage save;
                        // the finally block still runs.
                        return;
                    }

                    // Marks the stored quote as a member quote and clears the guest flag, so the
                    // two flags agree for this quote.
                    Vdm.PVD.InsuranceData.ConfusedIsGuestQuote = false;
                    Vdm.PVD.InsuranceData.ConfusedIsMemberQuote = true;
                    Vdm.PVD.InsuranceData.ConfusedQuoteLow = response.QuoteLow;
                    Vdm.PVD.InsuranceData.ConfusedQuoteHigh = response.QuoteHigh;
                    Vdm.PVD.InsuranceData.VendorName = response.VendorName;
                    Vdm.PVD.InsuranceData.VendorVersion = response.VendorVersion;
                    Vdm.PVD.InsuranceData.TotalExcess = response.TotalExcess;
                    Vdm.PVD.InsuranceData.Deposit = response.Deposit;
                    Vdm.PVD.InsuranceData.MonthlyPremium = response.MonthlyPremium;
                    Vdm.PVD.InsuranceData.TotalRepayable = response.TotalRepayable;
                    Vdm.PVD.InsuranceData.LegalCover = response.LegalCover;
                    Vdm.PVD.InsuranceData.CourtesyCover = response.CourtesyCover;
                    Vdm.PVD.InsuranceData.BreakdownCover = response.BreakdownCover;
                    Vdm.PVD.InsuranceData.WindscreenCover = response.WindscreenCover;
                    Vdm.PVD.InsuranceData.DefactoRating = response.DefactoRating;
                    Vdm.PVD.InsuranceData.BrandName = response.BrandName;
                    // The image name embeds the raw rating, so rating 4 gives "defaqto4.png". The
                    // name is built even for rating 0, but the flag below only turns display on
                    // for ratings above zero.
                    DefaqtoImage = "defaqto" + response.DefactoRating + ".png";
                    if (response.DefactoRating > 0)
                    {
                        // Display Defaqto Image
                        DisplayDefaqtoImage = true;
                    }
                    // Get Version Of API
                    if (response.VendorVersion.Equals(2))
                    {
                        // Check For Special Offers Version 2 and Changes In Page
                        IsConfusedApiV2 = true;
                    }
                    // Special Offers Features
                    OnPropertyChanged(nameof(DisplayLegalCoverPrice));
                    // These notifications make bindings re-read the cover price and included
                    // properties now that the InsuranceData fields above have changed; without
                    // them the views would keep their earlier values.
                    OnPropertyChanged(nameof(LegalCoverIncluded));
                    OnPropertyChanged(nameof(DisplayWindscreenCoverPrice));
                    OnPropertyChanged(nameof(WindscreenCoverIncluded));
                    OnPropertyChanged(nameof(DisplayBreakdownCoverPrice));
                    OnPropertyChanged(nameof(BreakdownCoverIncluded));
                    OnPropertyChanged(nameof(DisplayCourtesyCarPrice));
                    OnPropertyChanged(nameof(CourtesyCarIncluded));

                    // To Display Monthly
                    OnPropertyChanged(nameof(DisplayMonthly));

                    // The garage is persisted before scrolling. If this throws, the catch below
                    // reports it, and the quote data already copied into InsuranceData stays in
                    // memory.
                    await VelmeVikService.Instance.SaveGarage(true, false, false);

                    // Awaiting the scroll means the button is only re-enabled in finally after it
                    // completes.
                    await ScrollHack(ScrollView, true);
                }
                else
                {
                    // The raw ServiceMessage is logged here, so the analytics entry can carry null
                    // even though the message shown to the user falls back to a default text.
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_CONFUSED_MEMBER_QUICK_QUOTE, new Dictionary<string, string>() { { "Success", false.ToString() }, { "Error", response.ServiceMessage } });

                    string errorMessage = response.ServiceMessage ?? "Unexpected issue - no further error details provided.";

                    // Matching uses the lower-cased text, so any capitalisation of the phrase
                    // reaches this prompt. The phrases are tested in order, and the first one that
                    // matches wins.
                    if (errorMessage.ToLower().Contains("you need to register"))
                    {
                        if (await DisplayAlertPopup("GalveTor", "To use the Quick Quote service you need to register with Confused.com and add your car insurance details.\n\nDo you want to visit Confused.com to register and add your car insurance details?", "Yes", "No, thanks"))
                        {
                            // Unregistered users are sent with the guest referral, while the
                            // vehicle-lookup case below uses the user referral.
                            await GoToConfused(Constants.CONFUSED_GUEST_REFERRAL, false);
                        }
                    }
                    else if (errorMessage.ToLower().Contains("vehicle lookup error"))
                    {
                        if (await DisplayAlertPopup("GalveTor", "Sorry, Confused.com require a few more details for this vehicle.\n\nWould you like to visit Confused.com to complete your quote?", "Yes", "No, thanks"))
                        {
                            await GoToConfused(Constants.CONFUSED_USER_REFERRAL, false);
                        }
                    }
                    else
                    {
                        // Any other message, including the default, becomes an email alert whose
                        // body holds the registration, Email and the message on separate lines.
                        AlertSendEmail("GalveTor", errorMessage, "Quick Quote Service", Vdm.VehicleDetails.Registration + "\n" + Email + "\n" + errorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any step, including SaveGarage and the popups, are logged and
                // reported here rather than propagated to the caller.
                AnalyticsManager.HandleException("HandleConfusedResponse", this, ex);
                AlertSendEmail("GalveTor", "Sorry, an error occurred.\n\nPlease email us if you need support.", "Caught Exception", "InsuranceQuotePage.HandleConfusedResponse()\n\n" + ex.Message, true);
            }
            finally
            {
                enableQuoteButtons(true);
            }
        }

        /// <summary>
        /// Returns false only when a non-car marker is found. A vehicle whose approval text
        /// contains "not available" and whose wheelplan lacks WHEEL skips every check and counts as
        /// a car. _isMember only selects which pair of analytics events is sent.
        /// </summary>
        private bool IsConfusedCar(bool _isMember)
        {
            bool carCategory = true;

            // Vehicles pass the outer test when the approval text is present, or when the
            // wheelplan alone marks them as wheeled.
            if (Vdm.VehicleDetails.VehicleTypeApproval.ToLower().Contains("not available") == false || Vdm.VehicleDetails.Wheelplan.Contains("WHEEL"))
            {
                // The letter tests look for capital letters anywhere in the approval string. For
                // example, "N1" matches "N", while "M1" matches none and stays a car.
                if (Vdm.VehicleDetails.Wheelplan.Contains("WHEEL") || Vdm.VehicleDetails.VehicleTypeApproval.Contains("L") || Vdm.VehicleDetails.VehicleTypeApproval.Contains("N") || Vdm.VehicleDetails.VehicleTypeApproval.Contains("O") || Vdm.VehicleDetails.VehicleTypeApproval.Contains("T") || Vdm.VehicleDetails.VehicleTypeApproval.Contains("G") || Vdm.VehicleDetails.VehicleTypeApproval.Contains("S"))
                {
                    string nonCarCategory = "Unknown";

                    // The branches repeat the outer tests in the same order, so the first match
                    // names the category: WHEEL wins over any letter, then L, N, O, T, G and S.
                    // For example, approval "L3e" with no WHEEL in the wheelplan gives "L".
                    if (Vdm.VehicleDetails.Wheelplan.Contains("WHEEL"))
                    {
                        nonCarCategory = "Bike/Trike/Quad";
                        carCategory = false;
                    }
                    else if (Vdm.VehicleDetails.VehicleTypeApproval.Contains("L"))
                    {
                        nonCarCategory = "L";
                        carCategory = false;
                    }
                    else if (Vdm.VehicleDetails.VehicleTypeApproval.Contains("N"))
                    {
                        nonCarCategory = "N";
                        carCategory = false;
                    }
                    else if (Vdm.VehicleDetails.VehicleTypeApproval.Contains("O"))
                    {
                        nonCarCategory = "O";
                        carCategory = false;
                    }
                    else if (Vdm.VehicleDetails.VehicleTypeApproval.Contains("T"))
                    {
                        nonCarCategory = "T";
                        carCategory = false;
                    }
                    else if (Vdm.VehicleDetails.VehicleTypeApproval.Contains("G"))
                    {
                        nonCarCategory = "G";
                        carCategory = false;
                    }
                    else if (Vdm.VehicleDetails.VehicleTypeApproval.Contains("S"))
                    {
                        nonCarCategory = "S";
                        carCategory = false;
                    }

                    if (_isMember)
                    {
                        AnalyticsManager.LegacySubmitUXAnalytic(Constants.UX_ANALYTIC_CONFUSED_QUICK_QUOTE_NON_CAR_CATEGORY_DETECTED);
                        AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_CONFUSED_MEMBER_QUICK_QUOTE, new Dictionary<string, string>() { { "Success", false.ToString() }, { "Non Car Category", nonCarCategory } });
                    }
                    else
                    {
                        AnalyticsManager.LegacySubmitUXAnalytic(Constants.UX_ANALYTIC_CONFUSED_GUIDE_PRICE_NON_CAR_CATEGORY_DETECTED);
                        AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_CONFUSED_GUEST_GUIDE_PRICE, new Dictionary<string, string>() { { "Success", false.ToString() }, { "Non Car Category", nonCarCategory } });
                    }
                }
            }

            return carCategory;
        }

        private void enableQuoteButtons(bool enabled)
        {
            // Only the member quote button is toggled by the enabled flag.
            ConfusedMemberGetQuoteButton.IsEnabled = enabled;
        }
    }
}
