/*
 * Shows one reminder about one vehicle in a popup and offers actions that fit it. The constructor
 * stores the reminder kind and vehicle data, then builds the view and binds the popup to itself.
 * The ReminderMessage getter picks the due date matching that kind, counts calendar days to it and
 * builds the sentence; while doing so it also sets ReminderTitle and switches on one action flag.
 * Each action handler publishes spinner or toast events on the PubSub hub, records an analytics
 * event, and navigates or opens a link. Most handlers then close the popup.
 */
using System;
using Version = Plugin.Version;
using GalveTor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Ninject;
using System.Threading.Tasks;
using PCLStorage;
using Newtonsoft.Json;
using Syncfusion.ListView.XForms;
using Particle.Forms;
using Syncfusion.DataSource.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using GalveTor.CustomRenderers;
using GalveTor.Popups;
using Xamarin.Essentials;
using PubSub;

namespace GalveTor.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReminderPopup : BasePopup
    {
        String Vrm = "";
        String PopupTitle = "";
        string Message = "";

        /// <summary>
        /// The Display flags start false. Within this class only the ReminderMessage getter sets
        /// them, and nothing here sets one back to false, so once a read turns a flag on it stays
        /// on for the popup's life. Each set goes through SetField, like every bindable property in
        /// this class.
        /// </summary>
        private bool _DisplayBookMOTButton = false;
        public bool DisplayBookMOTButton {
            get => _DisplayBookMOTButton;
            set => SetField(ref _DisplayBookMOTButton, value);
        }

        private bool _DisplayBookServiceButton = false;
        public bool DisplayBookServiceButton
        {
            get => _DisplayBookServiceButton;
            set => SetField(ref _DisplayBookServiceButton, value);
        }

        private bool _DisplayInsuranceQuoteButton = false;
        public bool DisplayInsuranceQuoteButton
        {
            get => _DisplayInsuranceQuoteButton;
            set => SetField(ref _DisplayInsuranceQuoteButton, value);
        }

        private bool _DisplayBreakdownQuoteButton = false;
        public bool DisplayBreakdownQuoteButton
        {
            get => _DisplayBreakdownQuoteButton;
            set => SetField(ref _DisplayBreakdownQuoteButton, value);
        }

        private bool _DisplayVehicleDetailsButton = false;
        public bool DisplayVehicleDetailsButton
        {
            get => _DisplayVehicleDetailsButton;
            set => SetField(ref _DisplayVehicleDetailsButton, value);
        }

        private bool _DisplayTaxVehicleButton = false;
        public bool DisplayTaxVehicleButton
        {
            get => _DisplayTaxVehicleButton;
            set => SetField(ref _DisplayTaxVehicleButton, value);
        }

        /// <summary>
        /// Fixed by the constructor. It selects which case of the ReminderMessage switch runs. A
        /// value with no case there yields an empty message and leaves the title and flags
        /// untouched.
        /// </summary>
        private NotificationTypeEnum Type;

        /// <summary>
        /// The process-wide default PubSub hub, used for the spinner, toast and dismiss events the
        /// handlers publish. OnAppearing publishes through the current page's hub instead.
        /// </summary>
        private readonly Hub hub = Hub.Default;

        /// <summary>
        /// Vdm is the source of every date and text the message uses, through Vdm.PVD. It also
        /// supplies the registration the handlers copy and search for, through Vdm.VehicleDetails.
        /// It must therefore be non-null before ReminderMessage is read or a button is tapped.
        /// </summary>
        private VelmeVikModel _Vdm;
        public VelmeVikModel Vdm
        {
            get => _Vdm;
            set => SetField(ref _Vdm, value);
        }

        /// <summary>
        /// This default survives only while no case replaces it. The custom cases leave the title
        /// unchanged when their reminder text is empty or their date is null.
        /// </summary>
        private string _ReminderTitle = "GalveTor Reminder";
        public string ReminderTitle
        {
            get => _ReminderTitle;
            set => SetField(ref _ReminderTitle, value);
        }

        private string _ReminderMessage = "";
        public string ReminderMessage
        {
            // Every read rebuilds the text from Type, Vdm and today's date rather than returning
            // the stored field, so the result can change across midnight. Each read also writes
            // ReminderTitle and may switch on a Display flag.
            get
            {
                int days;
                // Returned still empty when the selected due date is null or Type matches no case.
                string msg = "";
                switch (Type)
                {
                    // Every case follows one shape: set the title, and only if the date is
                    // present, turn on an action flag, count days, choose a phrase by that count,
                    // then append the formatted date and a full stop.
                    case NotificationTypeEnum.ReminderForTax:
                        ReminderTitle = "Tax Reminder";
                        // With no tax due date the title still changes to Tax Reminder, but no
                        // flag is set and the message stays empty.
                        if (Vdm.PVD.TaxDueDate != null)
                        {
                            DisplayTaxVehicleButton = true;
                            // Both dates are reduced to calendar days before subtracting, so days
                            // counts calendar days. Example: due at midnight tomorrow, now 15:00
                            // today, gives 1 and the text says "tomorrow". A due date before today
                            // gives a negative value.
                            days = (((DateTime)Vdm.PVD.TaxDueDate).Date - DateTime.Today).Days;
                            // A count of zero means the due date falls on today's calendar date,
                            // whatever the time of day.
                            if (0.Equals(days))
                            {
                                msg = "Tax due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = "Tax due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                // Example: a due date ten calendar days ahead gives "Tax due in 10
                                // days on " before the date is appended.
                                msg = "Tax due in " + days + " days on ";
                            }
                            else
                            {
                                // Reached only when days is -1 or less, that is, when the due
                                // date is before today.
                                msg = "Tax expired on ";
                            }
                            // The format gives a two-digit day, the abbreviated month name from
                            // the current culture and a four-digit year, separated by spaces. The
                            // nullable value is known to be non-null here, so its date prints.
                            // Example: day 5 of March in an English culture prints as "05 Mar"
                            // followed by the year, so the whole text reads "Tax due in 10 days on
                            // 05 Mar", the year and a full stop.
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.TaxDueDate) + ".";
                        }
                        break;
                    // Same counting as the tax case, reading MotDueDate and enabling the MOT
                    // booking button.
                    case NotificationTypeEnum.ReminderForMot:
                        ReminderTitle = "MOT Reminder";
                        if (Vdm.PVD.MotDueDate != null)
                        {
                            DisplayBookMOTButton = true;
                            days = (((DateTime)Vdm.PVD.MotDueDate).Date - DateTime.Today).Days;
                            if (0.Equals(days))
                            {
                                msg = "MOT due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = "MOT due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                msg = "MOT due in " + days + " days on ";
                            }
                            else
                            {
                                // Reached when the MOT date is before today, for instance a count
                                // of -3.
                                msg = "MOT expired on ";
                            }
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.MotDueDate) + ".";
                        }
                        break;
                    // The renewal date is read through InsuranceData, so InsuranceData itself must
                    // be non-null even when no renewal date exists. A present date enables the
                    // insurance quote button.
                    case NotificationTypeEnum.ReminderForInsurance:
                        ReminderTitle = "Insurance Reminder";
                        if (Vdm.PVD.InsuranceData.RenewalDate != null)
                        {
                            DisplayInsuranceQuoteButton = true;
                            days = (((DateTime)Vdm.PVD.InsuranceData.RenewalDate).Date - DateTime.Today).Days;
                            if (0.Equals(days))
                            {
                                msg = "Insurance due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = "Insurance due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                msg = "Insurance due in " + days + " days on ";
                            }
                            else
                            {
                                msg = "Insurance expired on ";
                            }
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.InsuranceData.RenewalDate) + ".";
                        }
                        break;
                    // Same pattern over BreakdownData.RenewalDate, which likewise needs
                    // BreakdownData to be non-null. A present date enables the breakdown quote
                    // button.
                    case NotificationTypeEnum.ReminderForBreakdown:
                        ReminderTitle = "Breakdown Reminder";
                        if (Vdm.PVD.BreakdownData.RenewalDate != null)
                        {
                            DisplayBreakdownQuoteButton = true;
                            days = (((DateTime)Vdm.PVD.BreakdownData.RenewalDate).Date - DateTime.Today).Days;
                            if (0.Equals(days))
                            {
                                msg = "Breakdown due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = "Breakdown due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                msg = "Breakdown due in " + days + " days on ";
                            }
                            else
                            {
                                msg = "Breakdown expired on ";
                            }
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.BreakdownData.RenewalDate) + ".";
                        }
                        break;
                    // Reads ServiceData.ServiceDueDate. Unlike the tax, MOT and insurance cases, a
                    // past date is worded as "overdue since" rather than "expired on".
                    case NotificationTypeEnum.ReminderForService:
                        ReminderTitle = "Service Reminder";
                        if (Vdm.PVD.ServiceData.ServiceDueDate != null)
                        {
                            DisplayBookServiceButton = true;
                            days = (((DateTime)Vdm.PVD.ServiceData.ServiceDueDate).Date - DateTime.Today).Days;
                            if (0.Equals(days))
                            {
                                msg = "Service due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = "Service due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                msg = "Service due in " + days + " days on ";
                            }
                            else
                            {
                                msg = "Service overdue since ";
                            }
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.ServiceData.ServiceDueDate) + ".";
                        }
                        break;
                    // Shares ServiceData with the service case and also enables
                    // DisplayBookServiceButton, so a cambelt reminder offers the same booking
                    // button as a service reminder.
                    case NotificationTypeEnum.ReminderForCambelt:
                        ReminderTitle = "Cambelt Reminder";
                        if (Vdm.PVD.ServiceData.CambeltDueDate != null)
                        {
                            DisplayBookServiceButton = true;
                            days = (((DateTime)Vdm.PVD.ServiceData.CambeltDueDate).Date - DateTime.Today).Days;
                            if (0.Equals(days))
                            {
                                msg = "Cambelt due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = "Cambelt due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                msg = "Cambelt due in " + days + " days on ";
                            }
                            else
                            {
                                msg = "Cambelt overdue since ";
                            }
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.ServiceData.CambeltDueDate) + ".";
                        }
                        break;
                    // Warranty has no action of its own; a present renewal date enables the
                    // view-vehicle-details button.
                    case NotificationTypeEnum.ReminderForWarranty:
                        ReminderTitle = "Warranty Reminder";
                        if (Vdm.PVD.WarrantyData.RenewalDate != null)
                        {
                            DisplayVehicleDetailsButton = true;
                            days = (((DateTime)Vdm.PVD.WarrantyData.RenewalDate).Date - DateTime.Today).Days;
                            if (0.Equals(days))
                            {
                                msg = "Warranty due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = "Warranty due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                msg = "Warranty due in " + days + " days on ";
                            }
                            else
                            {
                                msg = "Warranty expired on ";
                            }
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.WarrantyData.RenewalDate) + ".";
                        }
                        break;
                    // The custom reminder takes its title and message from the user's own text.
                    // This case sets no title at all when the date is null, so the title keeps its
                    // previous value.
                    case NotificationTypeEnum.ReminderForCustom:
                        if (Vdm.PVD.CustomReminderDueDate != null)
                        {
                            // Length is read directly, so the text must be non-null whenever a due
                            // date is set. Empty text keeps the existing title; text "Tyres" gives
                            // the title "Tyres Reminder".
                            if (Vdm.PVD.CustomReminderText.Length > 0)
                            {
                                ReminderTitle = Vdm.PVD.CustomReminderText + " Reminder";
                            }
                            DisplayVehicleDetailsButton = true;
                            // The user's text starts each phrase. With text "Tyres" and a date two
                            // days ahead the count is 2 and the message begins "Tyres due in 2
                            // days on ". With empty text the message begins with a space.
                            days = (((DateTime)Vdm.PVD.CustomReminderDueDate).Date - DateTime.Today).Days;
                            if (0.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderText + " due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderText + " due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                msg = Vdm.PVD.CustomReminderText + " due in " + days + " days on ";
                            }
                            else
                            {
                                msg = Vdm.PVD.CustomReminderText + " overude since ";
                            }
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.CustomReminderDueDate) + ".";
                        }
                        break;
                    // Custom1 to Custom8 repeat the custom case against the numbered slots of
                    // CustomReminderData. The enum's digit matches the suffix of the due-date and
                    // text properties read, and the rule that text must be non-null when a date is
                    // set applies to each slot.
                    case NotificationTypeEnum.ReminderForCustom1:
                        if (Vdm.PVD.CustomReminderData.CustomReminderDueDate1 != null)
                        {
                            if (Vdm.PVD.CustomReminderData.CustomReminderText1.Length > 0)
                            {
                                ReminderTitle = Vdm.PVD.CustomReminderData.CustomReminderText1 + " Reminder";
                            }
                            DisplayVehicleDetailsButton = true;
                            days = (((DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate1).Date - DateTime.Today).Days;
                            if (0.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText1 + " due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText1 + " due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText1 + " due in " + days + " days on ";
                            }
                            else
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText1 + " overude since ";
                            }
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.CustomReminderData.CustomReminderDueDate1) + ".";
                        }
                        break;
                    // Slot 2 of CustomReminderData. Copying a case to add a slot means changing
                    // every suffix in it together: the date, the text and the title.
                    case NotificationTypeEnum.ReminderForCustom2:
                        if (Vdm.PVD.CustomReminderData.CustomReminderDueDate2 != null)
                        {
                            if (Vdm.PVD.CustomReminderData.CustomReminderText2.Length > 0)
                            {
                                ReminderTitle = Vdm.PVD.CustomReminderData.CustomReminderText2 + " Reminder";
                            }
                            DisplayVehicleDetailsButton = true;
                            days = (((DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate2).Date - DateTime.Today).Days;
                            if (0.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText2 + " due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText2 + " due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText2 + " due in " + days + " days on ";
                            }
                            else
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText2 + " overude since ";
                            }
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.CustomReminderData.CustomReminderDueDate2) + ".";
                        }
                        break;
                    case NotificationTypeEnum.ReminderForCustom3:
                        if (Vdm.PVD.CustomReminderData.CustomReminderDueDate3 != null)
                        {
                            if (Vdm.PVD.CustomReminderData.CustomReminderText3.Length > 0)
                            {
                                ReminderTitle = Vdm.PVD.CustomReminderData.CustomReminderText3 + " Reminder";
                            }
                            DisplayVehicleDetailsButton = true;
                            days = (((DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate3).Date - DateTime.Today).Days;
                            if (0.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText3 + " due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText3 + " due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText3 + " due in " + days + " days on ";
                            }
                            else
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText3 + " overude since ";
                            }
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.CustomReminderData.CustomReminderDueDate3) + ".";
                        }
                        break;
                    // Slot 4, read exactly as slot 1 with the suffix 4 throughout.
                    case NotificationTypeEnum.ReminderForCustom4:
                        if (Vdm.PVD.CustomReminderData.CustomReminderDueDate4 != null)
                        {
                            if (Vdm.PVD.CustomReminderData.CustomReminderText4.Length > 0)
                            {
                                ReminderTitle = Vdm.PVD.CustomReminderData.CustomReminderText4 + " Reminder";
                            }
                            DisplayVehicleDetailsButton = true;
                            days = (((DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate4).Date - DateTime.Today).Days;
                            if (0.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText4 + " due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText4 + " due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText4 + " due in " + days + " days on ";
                            }
                            else
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText4 + " overude since ";
                            }
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.CustomReminderData.CustomReminderDueDate4) + ".";
                        }
                        break;
                    case NotificationTypeEnum.ReminderForCustom5:
                        if (Vdm.PVD.CustomReminderData.CustomReminderDueDate5 != null)
                        {
                            if (Vdm.PVD.CustomReminderData.CustomReminderText5.Length > 0)
                            {
                                ReminderTitle = Vdm.PVD.CustomReminderData.CustomReminderText5 + " Reminder";
                            }
                            DisplayVehicleDetailsButton = true;
                            days = (((DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate5).Date - DateTime.Today).Days;
                            if (0.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText5 + " due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText5 + " due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText5 + " due in " + days + " days on ";
                            }
                            else
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText5 + " overude since ";
                            }
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.CustomReminderData.CustomReminderDueDate5) + ".";
                        }
                        break;
                    // Slot 6, read exactly as slot 1 with the suffix 6 throughout.
                    case NotificationTypeEnum.ReminderForCustom6:
                        if (Vdm.PVD.CustomReminderData.CustomReminderDueDate6 != null)
                        {
                            if (Vdm.PVD.CustomReminderData.CustomReminderText6.Length > 0)
                            {
                                ReminderTitle = Vdm.PVD.CustomReminderData.CustomReminderText6 + " Reminder";
                            }
                            DisplayVehicleDetailsButton = true;
                            days = (((DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate6).Date - DateTime.Today).Days;
                            if (0.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText6 + " due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText6 + " due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText6 + " due in " + days + " days on ";
                            }
                            else
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText6 + " overude since ";
                            }
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.CustomReminderData.CustomReminderDueDate6) + ".";
                        }
                        break;
                    case NotificationTypeEnum.ReminderForCustom7:
                        if (Vdm.PVD.CustomReminderData.CustomReminderDueDate7 != null)
                        {
                            if (Vdm.PVD.CustomReminderData.CustomReminderText7.Length > 0)
                            {
                                ReminderTitle = Vdm.PVD.CustomReminderData.CustomReminderText7 + " Reminder";
                            }
                            DisplayVehicleDetailsButton = true;
                            days = (((DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate7).Date - DateTime.Today).Days;
                            if (0.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText7 + " due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText7 + " due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText7 + " due in " + days + " days on ";
                            }
                            else
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText7 + " overude since ";
                            }
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.CustomReminderData.CustomReminderDueDate7) + ".";
                        }
                        break;
                    // Slot 8 is the last case; any other enum value falls through the switch with
                    // msg still empty.
                    case NotificationTypeEnum.ReminderForCustom8:
                        if (Vdm.PVD.CustomReminderData.CustomReminderDueDate8 != null)
                        {
                            if (Vdm.PVD.CustomReminderData.CustomReminderText8.Length > 0)
                            {
                                ReminderTitle = Vdm.PVD.CustomReminderData.CustomReminderText8 + " Reminder";
                            }
                            DisplayVehicleDetailsButton = true;
                            days = (((DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate8).Date - DateTime.Today).Days;
                            if (0.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText8 + " due today on ";
                            }
                            else if (1.Equals(days))
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText8 + " due tomorrow on ";
                            }
                            else if (days > 1)
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText8 + " due in " + days + " days on ";
                            }
                            else
                            {
                                msg = Vdm.PVD.CustomReminderData.CustomReminderText8 + " overude since ";
                            }
                            msg = msg + String.Format("{0:dd MMM yyyy}", Vdm.PVD.CustomReminderData.CustomReminderDueDate8) + ".";
                        }
                        break;
                }
                // Nothing caches this result; the next read computes it again.
                return msg;
            }
            set => SetField(ref _ReminderMessage, value);
        }

        /// <summary>
        /// Type and Vdm are assigned before InitializeComponent and BindingContext because
        /// ReminderMessage dereferences Vdm. A binding that read it before Vdm was set would
        /// dereference null.
        /// </summary>
        public ReminderPopup(String _title, string _message, string _vrm, NotificationTypeEnum _type, string _dateIsoStr, VelmeVikModel _vdm)
        {
            PopupTitle = _title;
            Message = _message;
            Vrm = _vrm;
            Type = _type;
            Vdm = _vdm;

            InitializeComponent();

            // Makes the popup its own binding source, so bindings resolve against the properties
            // of this class.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Publishes dismissSpinner on the current page's hub as the popup appears, so a
            // loading spinner still showing from before the popup opened is taken down.
            GalveTorApp.GetCurrentPage().hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
        }

        protected override bool OnBackgroundClicked()
        {
            //return b/c we want to keep the modal up until the user
            //clicks "Ok" button
            return false;
        }

        /// <summary>
        /// Passes straight to the base close. The handlers call this with a null sender and null
        /// args, so the base close has to accept nulls.
        /// </summary>
        public override void OnClose(object sender, EventArgs e)
        {
            base.OnClose(sender, e);
        }

        /// <summary>
        /// Runs when the view-details button is tapped. It disables that button first, so repeat
        /// taps during the awaits are ignored, then shows a spinner and records the event. After
        /// that it returns to the home page and starts a search there for this vehicle's
        /// registration.
        /// </summary>
        private async void HandleViewDetailsClicked(object sender, EventArgs e)
        {
            ViewVehicleDetailsButton.IsEnabled = false;
            Device.BeginInvokeOnMainThread(() => {
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading vehicle..."));
            });

            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_DVSA_VEHICLE_UPDATED_NOTIFICATION, new Dictionary<string, string>() { { "Action", "View Vehicle Details" } });

            // Pauses 250 ms before navigating, which gives the spinner publish queued on the main
            // thread a chance to run first.
            await System.Threading.Tasks.Task.Delay(250);
            // Awaited so the home page is on top before its registration field is set and its
            // search is started.
            await GalveTorApp.PopToHomePage();
            GalveTorApp.homePage.UnformattedVehicleReg = this.Vdm.VehicleDetails.Registration;
            GalveTorApp.homePage.SearchButtonClicked(null, null, true);
            // The popup closes last, after the search has been started.
            this.OnClose(null, null);
        }

        /// <summary>
        /// This handler does not close the popup. It records the tap, copies the registration to
        /// the clipboard and shows a toast naming it, so registration "AB12CDE" gives "AB12CDE
        /// copied to clipboard". It then opens the booking link with true as the second argument.
        /// </summary>
        private async void OnBookMOTServiceTapped(object sender, System.EventArgs e)
        {
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_POPUP_ACTION, new Dictionary<string, string>() { { "What", "Book MOT / Service" } });
            Clipboard.SetTextAsync(this.Vdm.VehicleDetails.Registration);
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, this.Vdm.VehicleDetails.Registration + " copied to clipboard"));
            await Utility.ViewURL(Constants.AF_WCFMC_URL, true);
        }

        /// <summary>
        /// Shows a spinner, pauses 250 ms, then passes Utility.DisplayPage a callback that records
        /// the action, copies the registration and pushes ProductsAndServicesPage. The spinner is
        /// dismissed and the popup closed only after DisplayPage returns.
        /// </summary>
        private async void OnGetBreakdownQuoteTapped(object sender, System.EventArgs e)
        {
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading..."));
            await System.Threading.Tasks.Task.Delay(250);
            await Utility.DisplayPage(this, typeof(ProductsAndServicesPage), "ProductsAndServicesPage", async() => {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_POPUP_ACTION, new Dictionary<string, string>() { { "What", "Get breakdown quote" } });
                Clipboard.SetTextAsync(this.Vdm.VehicleDetails.Registration);
                // The two handlers that open this page differ only in which of the six flags is
                // true: the second here, the first in the tax handler.
                await Navigation.PushAsync(new ProductsAndServicesPage(this.Vdm, false, true, false, false, false, false));
            });
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
            this.OnClose(null, null);
        }

        /// <summary>
        /// Same sequence as the breakdown handler, except that the callback resolves
        /// ILocalStorageService from the Ninject kernel and passes it with Vdm to
        /// InsuranceQuotePage.
        /// </summary>
        private async void OnGetInsuranceQuoteTapped(object sender, System.EventArgs e)
        {
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading..."));
            await System.Threading.Tasks.Task.Delay(250);
            await Utility.DisplayPage(this, typeof(InsuranceQuotePage), "InsuranceQuotePage", async() => {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_POPUP_ACTION, new Dictionary<string, string>() { { "What", "Get insurance quote" } });
                Clipboard.SetTextAsync(this.Vdm.VehicleDetails.Registration);
                var localStorageService = NinjectKernel.Instance.kernel.Get<ILocalStorageService>();
                await Navigation.PushAsync(new InsuranceQuotePage(this.Vdm, localStorageService));
            });
            // Recorded after DisplayPage returns, separately from the action event recorded inside
            // the callback.
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_SHOW_PAGE, new Dictionary<string, string>() { { "Page", "InsuranceQuotePage" } });
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
            this.OnClose(null, null);
        }

        /// <summary>
        /// Same sequence again, opening ProductsAndServicesPage with the first flag true. Unlike
        /// the breakdown and insurance callbacks, this one copies nothing to the clipboard.
        /// </summary>
        private async void OnTaxVehicleTapped(object sender, System.EventArgs e)
        {
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading..."));
            await System.Threading.Tasks.Task.Delay(250);
            await Utility.DisplayPage(this, typeof(ProductsAndServicesPage), "ProductsAndServicesPage", async() => {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string>() { { "What", "Menu - Tax Car" } });
                await Navigation.PushAsync(new ProductsAndServicesPage(this.Vdm, true, false, false, false, false, false));
            });
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
            this.OnClose(null, null);
        }

        private double _PopupWidthCustom;
        public double PopupWidthCustom
        {
            // Every read computes 85 percent of the main page's current width, without using the
            // stored field. A width of 400 gives 400 / 100 * 85 = 340. Before the main page is
            // laid out its Width is -1, which gives -0.85.
            get => ((Page)Xamarin.Forms.Application.Current.MainPage).Width / 100 * 85;
            set => SetField(ref _PopupWidthCustom, value);
        }
    }
}
