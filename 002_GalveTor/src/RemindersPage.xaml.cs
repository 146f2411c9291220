/*
 * Builds a page of vehicle reminders. GenerateNotifications turns each vehicle's due dates into a
 * list of dated reminder entries, then trims, sorts and de-duplicates that list.
 * InitRemindersDueDisplay then renders the list as coloured cards, split between an upcoming list
 * and a collapsible expired list. The constructor must run these steps after InitializeComponent
 * and in that order, because the renderer reads the Notifications field and adds cards to layouts
 * declared in XAML. The bound caret, margin and frame-visibility properties drive the expired
 * section's header. Tapping that header toggles the section open or closed.
 */
using FFImageLoading.Forms;
using PubSub;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GalveTor.Controls;
using GalveTor.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace GalveTor
{
	public partial class RemindersPage : BaseContentPage
    {
		/// <summary>
		/// Doubles as the expired section's open/closed state: 0 means collapsed and 90 means
		/// expanded, which OnTappedExpiredReminders tests.
		/// </summary>
		private double _ExpiredRemindersCaretRotation = 0;
		public double ExpiredRemindersCaretRotation { get { return _ExpiredRemindersCaretRotation; } set { SetField(ref _ExpiredRemindersCaretRotation, value); } }

		private Thickness _ExpiredRemindersMargin = new Thickness(0, 0, 0, 0);
		public Thickness ExpiredRemindersMargin { get { return _ExpiredRemindersMargin; } set { SetField(ref _ExpiredRemindersMargin, value); } }

		private bool _DisplayExpiredRemindersFrame = false;
		public bool DisplayExpiredRemindersFrame { get { return _DisplayExpiredRemindersFrame; } set { SetField(ref _DisplayExpiredRemindersFrame, value); } }

		/// <summary>
		/// Holds whatever VelmeVikService.Instance.Vehicles returned when the page was built; both
		/// generation and the registration lookup in the renderer read it.
		/// </summary>
		private readonly RangeObservableCollection<VelmeVikModel> Vehicles = VelmeVikService.Instance.Vehicles;

		/// <summary>
		/// Filled by GenerateNotifications, reassigned by it to the filtered list, then read by
		/// InitRemindersDueDisplay.
		/// </summary>
		List<NotificationData> Notifications = new List<NotificationData>();
		public RemindersPage(bool dismissSpinner)
        {           
            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                Title = "My Garage";
            }
			DismissSpinner = dismissSpinner;
			InitializeComponent();
			// Must precede InitRemindersDueDisplay, which only renders what is in Notifications at
			// that point.
			GenerateNotifications();
			InitRemindersDueDisplay();
			// Starts collapsed to agree with the caret rotation's initial 0.
			ExpiredRemindersLayout.IsVisible = false;
			ReminderSeperator.IsVisible = false;
			BindingContext = this;
		}

		#region Events
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Runs on every appearance, not only the first, so the dismiss event is published
			// again each time the page returns to view.
			if (DismissSpinner)
			{
				hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));
			}
		}
		bool DismissSpinner;
		void OnTappedExpiredReminders(object sender, EventArgs e)
		{
			// Exact comparison with 0 is reliable here, since the property is only ever set to 0
			// or 90.
			if (ExpiredRemindersCaretRotation.Equals(0))
			{
				ExpiredRemindersMargin = new Thickness(0, 0, 5, 0);
				ExpiredRemindersCaretRotation = 90;
				ExpiredRemindersLayout.IsVisible = true;
				ReminderSeperator.IsVisible = true;
			}
			else
			{
				ExpiredRemindersMargin = new Thickness(0, 0, 0, 0);
				ExpiredRemindersCaretRotation = 0;
				ExpiredRemindersLayout.IsVisible = false;
				ReminderSeperator.IsVisible = false;
			}
		}
		#endregion
		#region Reminders        
        private void InitRemindersDueDisplay()
		{
			// Renders up to 50 non-expired cards; expired ones are shown in addition. For example,
			// if the first 3 entries are expired, l grows to 53 and indices 0 to 52 are shown.
			if (Notifications.Count > 0)
            {
				for (int i = 0, l = 50; i < l && i < Notifications.Count; i++)		// Show the first 50 of the reminders
				{
					NotificationData item = Notifications[i];
					// Recovers the registration as the text before the first space, relying on
					// GenerateNotifications starting every message with the registration and a
					// space. The vehicle is then found by exact match on Registration.
					string VRM = item.Message.Substring(0, item.Message.IndexOf(" "));
					VelmeVikModel vdm = Vehicles.FirstOrDefault<VelmeVikModel>(_vdm => _vdm.VehicleDetails.Registration.Equals(VRM));
					Color currentItemColour = (Color)Application.Current.Resources["StatusGreen"];
					bool isReminderExpired = false;
					// Colour rule: red and expired if When is before midnight today; amber if it
					// falls from midnight today through now plus 30 days; otherwise green. With
					// today as 10 Jun, 9 Jun 01:00 is red, 10 Jun 01:00 is amber, and 20 Jul is
					// green.
					DateTime dt = DateTime.Now.AddDays(30);
					int expStart = DateTime.Compare(item.When, DateTime.Today);
					int expEnd = DateTime.Compare(item.When, dt);
					if (expStart >= 0 && expEnd <= 0)
					{
						currentItemColour = (Color)Application.Current.Resources["StatusAmber"];
					}
					else if (expStart < 0)
					{
						isReminderExpired = true;
						DisplayExpiredRemindersFrame = true;
						currentItemColour = (Color)Application.Current.Resources["StatusRed"];
						// Widening the bound keeps expired cards from using up the 50-card quota.
						l++;		// Expired reminders don't count towards the limit
					}
					// Each card is an outer frame in the status colour. It holds a due-date
					// heading and a white inner frame with the registration plate, a divider and
					// the rest of the message.
					Frame reminderFrame = new Frame
					{
						Margin = new Thickness(0, 5, 0, 0),
						BackgroundColor = currentItemColour,
						Padding = new Thickness(5, 5, 5, 5),
						HasShadow = false,
						CornerRadius = 10
					};

					StackLayout remindersDueStackLayout = new StackLayout();
					Label reminderLabel = new Label
					{
						HorizontalOptions = LayoutOptions.Start,
						VerticalOptions = LayoutOptions.Center,
						Text = String.Format(" Reminder due on {0:dd MMM yyyy}", item.When),
						TextColor = Color.White,
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
						FontAttributes = FontAttributes.Bold
					};

					remindersDueStackLayout.Children.Add(reminderLabel);

					Frame frame = new Frame
					{
						BackgroundColor = Color.White,
						Padding = new Thickness(5, 10, 5, 5),
						HasShadow = false,
						CornerRadius = 5
					};
					StackLayout stackLayout = new StackLayout
					{
						Orientation = StackOrientation.Vertical,
						Padding = new Thickness(5, 0, 0, 0),
						Spacing = 5
					};

					RegistrationPlate registrationPlate = new RegistrationPlate()
					{
						Registration = VRM,
						Make = vdm.VehicleDetails.Make,
						Model = vdm.VehicleDetails.Model,
						Year = vdm.VehicleDetails.Year
					};
					stackLayout.Children.Add(registrationPlate);
					stackLayout.Children.Add(new BoxView { Color = Color.FromHex("#D8D8D8"), HeightRequest = 1, Margin = new Thickness(10, 5, 10, 0) });
					// Text after the first space: make, optional model and the reason, e.g. "Ford
					// Focus MOT expires today".
					stackLayout.Children.Add(new Label { Text = item.Message.Substring(item.Message.IndexOf(" ") + 1), TextColor = Color.Black, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), FontAttributes = FontAttributes.Bold });

					frame.Content = stackLayout;

					remindersDueStackLayout.Children.Add(frame);

					reminderFrame.Content = remindersDueStackLayout;
					// Expired cards go into the collapsible section; all others go into the
					// upcoming list.
					if (isReminderExpired)
					{
						ExpiredRemindersLayout.Children.Add(reminderFrame);
					}
					else
					{
						RemindersDueLayout.Children.Add(reminderFrame);
					}
				}
			}
		}

		#region GenerateNotifications
		public void GenerateNotifications()
        {
			// VehicleInfo is "Registration Make Model " with a trailing space, or "Registration
			// Make " when the model starts with "-". For example, "AB12CDE Ford Focus " plus "MOT
			// expires" gives "AB12CDE Ford Focus MOT expires".
			foreach (VelmeVikModel vdm in Vehicles)
            {				
				string VehicleInfo = vdm.VehicleDetails.Registration + " " + vdm.VehicleDetails.Make + (vdm.VehicleDetails.Model.StartsWith("-") ? " " : " " + vdm.VehicleDetails.Model + " ");
				PersonalVelmeVikModel pvd = vdm.PVD;

				#region MOT
				// MOT, tax and the first custom reminder are read straight from PVD; insurance,
				// breakdown, service, cambelt and warranty are skipped when their data object is
				// null.
				if (pvd.MotDueDate.HasValue)
				{
					AddStandardNotifications("MOT Due", VehicleInfo, pvd.MotDueDate.Value, "MOT expires", vdm, NotificationTypeEnum.ReminderForMot);
				}
				#endregion

				#region Tax
				if (pvd.TaxDueDate.HasValue)
				{
					AddStandardNotifications("Tax Due", VehicleInfo, pvd.TaxDueDate.Value, "Tax due", vdm, NotificationTypeEnum.ReminderForTax);
				}
				#endregion

				#region Insurance
				if (pvd.InsuranceData != null)
				{
					if (pvd.InsuranceData.RenewalDate.HasValue)
					{
						AddStandardNotifications("Insurance Due", VehicleInfo, pvd.InsuranceData.RenewalDate.Value, "Insurance expires", vdm, NotificationTypeEnum.ReminderForInsurance);
					}
				}
				#endregion

				#region Breakdown
				if (pvd.BreakdownData != null)
				{
					if (pvd.BreakdownData.RenewalDate.HasValue)
					{
						AddStandardNotifications("Breakdown Due", VehicleInfo, pvd.BreakdownData.RenewalDate.Value, "Breakdown expires", vdm, NotificationTypeEnum.ReminderForBreakdown);
					}
				}
				#endregion

				#region Service
				if (pvd.ServiceData != null)
				{
					if (pvd.ServiceData.ServiceDueDate.HasValue)
					{
						AddStandardNotifications("Service Due", VehicleInfo, pvd.ServiceData.ServiceDueDate.Value, "Service due", vdm, NotificationTypeEnum.ReminderForService);
					}
				}
				#endregion

				#region Cambelt
				// Cambelt shares ServiceData with the service reminder but has its own
				// notification type, so the two are de-duplicated separately.
				if (pvd.ServiceData != null)
				{
					if (pvd.ServiceData.CambeltDueDate.HasValue)
					{
						AddStandardNotifications("Cambelt Due", VehicleInfo, pvd.ServiceData.CambeltDueDate.Value, "Cambelt due", vdm, NotificationTypeEnum.ReminderForCambelt);
					}
				}
				#endregion

				#region Warranty
				if (pvd.WarrantyData != null)
				{
					if (pvd.WarrantyData.RenewalDate.HasValue)
					{
						AddStandardNotifications("Warranty Due", VehicleInfo, pvd.WarrantyData.RenewalDate.Value, "Warranty expires", vdm, NotificationTypeEnum.ReminderForWarranty);
					}
				}
				#endregion

				#region CustomReminder
				if (pvd.CustomReminderDueDate.HasValue)
				{
					string reminderMessage = "";
					// An empty custom text falls back to a generic label; the text itself is read
					// without a null check, so it must be non-null whenever the date is set.
					if (pvd.CustomReminderText.Length > 0)
					{
						reminderMessage = pvd.CustomReminderText + " expires";
					}
					else
					{
						reminderMessage = "Custom Reminder expires";
					}
					AddStandardNotifications("Custom Reminder Due", VehicleInfo, pvd.CustomReminderDueDate.Value, reminderMessage, vdm, NotificationTypeEnum.ReminderForCustom);
				}
				#endregion

				#region CustomReminders
				// CustomReminderData is dereferenced without a null check, so it must be present
				// on every vehicle's PVD. Each of the eight slots has its own notification type
				// and is tracked independently.
				if (pvd.CustomReminderData.CustomReminderDueDate1.HasValue)
				{
					string reminderMessage = "";
					if (pvd.CustomReminderData.CustomReminderText1.Length > 0)
					{
						reminderMessage = pvd.CustomReminderData.CustomReminderText1 + " expires";
					}
					else
					{
						reminderMessage = "Custom Reminder 1 expires";
					}
					AddStandardNotifications("Custom Reminder 1 Due", VehicleInfo, pvd.CustomReminderData.CustomReminderDueDate1.Value, reminderMessage, vdm, NotificationTypeEnum.ReminderForCustom1);
				}
				if (pvd.CustomReminderData.CustomReminderDueDate2.HasValue)
				{
					string reminderMessage = "";
					if (pvd.CustomReminderData.CustomReminderText2.Length > 0)
					{
						reminderMessage = pvd.CustomReminderData.CustomReminderText2 + " expires";
					}
					else
					{
						reminderMessage = "Custom Reminder 2 expires";
					}
					AddStandardNotifications("Custom Reminder 2 Due", VehicleInfo, pvd.CustomReminderData.CustomReminderDueDate2.Value, reminderMessage, vdm, NotificationTypeEnum.ReminderForCustom2);
				}
				if (pvd.CustomReminderData.CustomReminderDueDate3.HasValue)
				{
					string reminderMessage = "";
					if (pvd.CustomReminderData.CustomReminderText3.Length > 0)
					{
						reminderMessage = pvd.CustomReminderData.CustomReminderText3 + " expires";
					}
					else
					{
						reminderMessage = "Custom Reminder 3 expires";
					}
					AddStandardNotifications("Custom Reminder 3 Due", VehicleInfo, pvd.CustomReminderData.CustomReminderDueDate3.Value, reminderMessage, vdm, NotificationTypeEnum.ReminderForCustom3);
				}
				if (pvd.CustomReminderData.CustomReminderDueDate4.HasValue)
				{
					string reminderMessage = "";
					if (pvd.CustomReminderData.CustomReminderText4.Length > 0)
					{
						reminderMessage = pvd.CustomReminderData.CustomReminderText4 + " expires";
					}
					else
					{
						reminderMessage = "Custom Reminder 4 expires";
					}
					AddStandardNotifications("Custom Reminder 4 Due", VehicleInfo, pvd.CustomReminderData.CustomReminderDueDate4.Value, reminderMessage, vdm, NotificationTypeEnum.ReminderForCustom4);
				}
				if (pvd.CustomReminderData.CustomReminderDueDate5.HasValue)
				{
					string reminderMessage = "";
					if (pvd.CustomReminderData.CustomReminderText5.Length > 0)
					{
						reminderMessage = pvd.CustomReminderData.CustomReminderText5 + " expires";
					}
					else
					{
						reminderMessage = "Custom Reminder 5 expires";
					}
					AddStandardNotifications("Custom Reminder 5 Due", VehicleInfo, pvd.CustomReminderData.CustomReminderDueDate5.Value, reminderMessage, vdm, NotificationTypeEnum.ReminderForCustom5);
				}
				if (pvd.CustomReminderData.CustomReminderDueDate6.HasValue)
				{
					string reminderMessage = "";
					if (pvd.CustomReminderData.CustomReminderText6.Length > 0)
					{
						reminderMessage = pvd.CustomReminderData.CustomReminderText6 + " expires";
					}
					else
					{
						reminderMessage = "Custom Reminder 6 expires";
					}
					AddStandardNotifications("Custom Reminder 6 Due", VehicleInfo, pvd.CustomReminderData.CustomReminderDueDate6.Value, reminderMessage, vdm, NotificationTypeEnum.ReminderForCustom6);
				}
				if (pvd.CustomReminderData.CustomReminderDueDate7.HasValue)
				{
					string reminderMessage = "";
					if (pvd.CustomReminderData.CustomReminderText7.Length > 0)
					{
						reminderMessage = pvd.CustomReminderData.CustomReminderText7 + " expires";
					}
					else
					{
						reminderMessage = "Custom Reminder 7 expires";
					}
					AddStandardNotifications("Custom Reminder 7 Due", VehicleInfo, pvd.CustomReminderData.CustomReminderDueDate7.Value, reminderMessage, vdm, NotificationTypeEnum.ReminderForCustom7);
				}
				if (pvd.CustomReminderData.CustomReminderDueDate8.HasValue)
				{
					string reminderMessage = "";
					if (pvd.CustomReminderData.CustomReminderText8.Length > 0)
					{
						reminderMessage = pvd.CustomReminderData.CustomReminderText8 + " expires";
					}
					else
					{
						reminderMessage = "Custom Reminder 8 expires";
					}
					AddStandardNotifications("Custom Reminder 8 Due", VehicleInfo, pvd.CustomReminderData.CustomReminderDueDate8.Value, reminderMessage, vdm, NotificationTypeEnum.ReminderForCustom8);
				}
				#endregion
			}
			
			// Keeps entries whose When is later than exactly 30 days before now, time of day
			// included.
			Notifications = Notifications.FindAll(obj => obj.When.Ticks > DateTime.Now.AddDays(-30).Ticks);	// Drop reminders older than 30 days
			// Sorting before de-duplication makes the earliest future entry win each tag below.
			Notifications = Notifications.OrderBy(arg => arg.When).ToList();		// Ascending order
			// A tag is registration plus notification type. Every past entry is kept, but only the
			// first future entry per tag survives. Example: MOT due 20 Jun, now 10 Jun 12:00.
			// Entries fall at 01:00 on 21 May, 6 Jun, 13 Jun, 19 Jun and 20 Jun. The first two are
			// past and kept, 13 Jun is kept, and the last two are dropped.
			HashSet<string> hiddenTagsProcessed = new HashSet<string>();
			List<NotificationData> FilteredNotifications = new List<NotificationData>();
			Notifications.ForEach((NotificationData notificationData) =>
			{
				string tagString = notificationData.Vdm.VehicleDetails.Registration + ":" + notificationData.NotificationType.ToString();
				if (notificationData.When.Ticks <= DateTime.Now.Ticks)
				{
					FilteredNotifications.Add(notificationData);		// Show all past notifications
				}
				else if (!hiddenTagsProcessed.Contains(tagString))
				{
					FilteredNotifications.Add(notificationData);		// Only show the next future notification of each reminder per VRM
					hiddenTagsProcessed.Add(tagString);
				}
			});
			Notifications = FilteredNotifications;
		}

		/// <summary>
		/// Adds five entries per due date, at 30, 14, 7, 1 and 0 days before it. The add order does
		/// not matter because GenerateNotifications sorts afterwards.
		/// </summary>
		private void AddStandardNotifications(string subTitle, string prefix, DateTime originalDateTime, string reason, VelmeVikModel vdm, NotificationTypeEnum notificationTypeEnum)
		{
			// Normalises the time to 01:00 while keeping the original Kind, so every offset entry
			// falls at 01:00. As a result, the "today" entry counts as past once now passes 01:00
			// on the due day.
			DateTime alteredDateTime = new DateTime(originalDateTime.Year, originalDateTime.Month, originalDateTime.Day, 1, 0, 0, 0, originalDateTime.Kind);

			// The 30-, 14- and 7-day messages append the due date itself, e.g. " on 20 Jun 2024";
			// the "today" and "tomorrow" messages do not.
			Notifications.Add(new NotificationData(alteredDateTime.AddDays(-7), Constants.NOTIFICATION_TITLE, subTitle, prefix + reason + " in 7 days" + String.Format(" on {0:dd MMM yyyy}", originalDateTime.Date), vdm, notificationTypeEnum));
			Notifications.Add(new NotificationData(alteredDateTime, Constants.NOTIFICATION_TITLE, subTitle, prefix + reason + " today", vdm, notificationTypeEnum));
			Notifications.Add(new NotificationData(alteredDateTime.AddDays(-1), Constants.NOTIFICATION_TITLE, subTitle, prefix + reason + " tomorrow", vdm, notificationTypeEnum));
			Notifications.Add(new NotificationData(alteredDateTime.AddDays(-14), Constants.NOTIFICATION_TITLE, subTitle, prefix + reason + " in 14 days" + String.Format(" on {0:dd MMM yyyy}", originalDateTime.Date), vdm, notificationTypeEnum));			
			Notifications.Add(new NotificationData(alteredDateTime.AddDays(-30), Constants.NOTIFICATION_TITLE, subTitle, prefix + reason + " in 30 days" + String.Format(" on {0:dd MMM yyyy}", originalDateTime.Date), vdm, notificationTypeEnum));			
		}
		#endregion
		#endregion
	}
}
