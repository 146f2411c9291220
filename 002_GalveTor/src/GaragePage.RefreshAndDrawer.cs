/*
 * Keeps the garage page's vehicle list in order and handles the page's refresh, drawer, premium
 * and photo actions. ApplySortToVehicles is the shared ordering step: archive events, page
 * appearance and a successful refresh each call it unless the sort setting is NO_SORT, and it
 * rebuilds Vehicles with unarchived vehicles first and archived ones after them. A manual refresh
 * goes through a network check, a server-side disabled check and a choice of update scope, then
 * calls UpdateGarage and reports failures through ProcessGarageUpdateResults. Drag-and-drop
 * sorting is page state: while it is on, pull-to-refresh does nothing, and leaving the page,
 * toggling the drawer or tapping sort again turns it off. Whether the navigation drawer is open is
 * read from the popup stack rather than from a stored flag.
 */
using NodaTime;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.DataSource.Extensions;
using System.Threading.Tasks;
using GalveTor.Models;
using GalveTor.Models.Entities;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace GalveTor
{
    public partial class GaragePage : BaseContentPage
    {
        /// <summary>
        /// Runs after an archive change: the list filter is reapplied and the garage saved before
        /// Vehicles is rebuilt. The rebuild runs only when the event is not still archiving and
        /// carries a non-empty list; it keeps the unarchived vehicles already in Vehicles and
        /// appends the event's archived vehicles after them.
        /// </summary>
        private async void HandleArchiveEvent(ArchiveEvent archiveEvent)
        {
	        GarageList.DataSource.RefreshFilter();            
            await VelmeVikService.Instance.SaveGarage(true, true, false);
            if (archiveEvent != null && !archiveEvent.archiving)
            {
                if (archiveEvent.archivedVehiclesList != null && archiveEvent.archivedVehiclesList.Count > 0)
                { 
                    List<VelmeVikModel> list = Vehicles.Where(i => i.PVD.Archived != true).ToList();
                    Vehicles.Clear();
                    Vehicles.AddRange(list);
                    Vehicles.AddRange(archiveEvent.archivedVehiclesList);
                }

                // Re-sorts only when the user has picked a sort, so a manual drag-and-drop order
                // (NO_SORT) is left as it is.
                if (UserSettingsService.Instance.UserSettings.GarageSort != UserSettingsModel.GarageSortEnum.NO_SORT)
                    ApplySortToVehicles();
            }
        }

	
		/// <summary>
		/// Leaves the page in its resting state: the drawer is closed, drag-and-drop mode is
		/// switched off and any swiped row is closed, so returning to the page starts clean.
		/// </summary>
		protected override async void OnDisappearing()
        {
            base.OnDisappearing();

			if (IsDisplayingNavigationDrawer())
			    await HideNavigationDrawer();

            FinishedDragAndDropSort();
            GarageList.ResetSwipe();
        }

		/// <summary>
		/// The setup work is deferred by 500 ms on a background task and then marshalled back to
		/// the main thread, because it touches bindable properties, the list view and popups.
		/// OnAppearing itself returns at once.
		/// </summary>
		protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                Task.Run(async () =>
                {
                    await Task.Delay(500);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                      // Errors raised inside the main-thread callback are caught here, because
                      // they happen after OnAppearing has returned and the outer try has finished.
                      try
                      {
                        // When the garage elements are hidden, none of the refresh, sort, scroll
                        // or reminder work runs.
                        if (DisplayGarageElements)
                        {
                            bool IsPremium = await HasPremium();
                            DisplayPremiumUpgradeButton = !IsPremium;

                            await LoadLastRefreshDateTime();
                            await CheckAutoBackupStatus();

                            if (UserSettingsService.Instance.UserSettings.GarageSort != UserSettingsModel.GarageSortEnum.NO_SORT)
                                ApplySortToVehicles();

                            //Scroll the list box to where we were last time
                            GarageList.ScrollTo(ScrollYPosition, true);
            
                            await AndroidReminderSettings.RefreshAndroidReminderProperties();

                            // The Android reminder settings popup opens only when the popup stack
                            // is empty, so it never stacks on top of the navigation drawer or
                            // another popup already showing.
                            if (AndroidReminderSettings.DisplayAndroidReminderSettings && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0)
                            {
                                Popups.AndroidReminderSettingsPopup popup = new Popups.AndroidReminderSettingsPopup();
                                await Utility.DisplayPopup(popup, typeof(Popups.AndroidReminderSettingsPopup), "AndroidReminderSettingsPopup", async () =>
                                {  
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, false);
                                });
                            }
                        }
                      }
                      catch (Exception ex)
                      {
                        AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_GARAGE_ON_APPEARING, this, ex);
                        AlertSendEmail("GalveTor", "Sorry, an error occurred\n\nPlease email us if you need support", "Caught Exception", "GaragePage.OnAppearing()\n\n" + ex.Message);
                      }
                    }); // end of "Begin Invoke"
                });
            }
            catch (Exception e)
            {
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_GARAGE_ON_APPEARING, this, e);
                AlertSendEmail("GalveTor", "Sorry, an error occurred\n\nPlease email us if you need support", "Caught Exception", "GaragePage.OnAppearing()\n\n" + e.Message);
            }
        }

        /// <summary>
        /// Rebuilds Vehicles from the service's vehicle list, not from the page's current Vehicles.
        /// Unarchived vehicles are ordered by the current GarageSort and archived vehicles are then
        /// appended unsorted, so archived ones always come last. Any sort value without a case
        /// (such as NO_SORT) leaves the service order untouched. LINQ OrderBy is stable, so
        /// vehicles with equal keys keep the service's relative order.
        /// </summary>
        private void ApplySortToVehicles()
        {
            List<VelmeVikModel> list = VelmeVikService.Instance.Vehicles.Where(i => i.PVD.Archived != true).ToList();
            
			switch(UserSettingsService.Instance.UserSettings.GarageSort)
	        {
                case UserSettingsModel.GarageSortEnum.REGISTRATION_A_Z:
			
					// Vehicles with null details or registration sort first, because the default
					// string comparer places null before any string.
					list = list.OrderBy(arg =>  arg.VehicleDetails?.Registration).ToList<VelmeVikModel>();
			        break;
				
				case UserSettingsModel.GarageSortEnum.NICKNAME_A_Z:
                    
					// Two-level sort: vehicles with a nickname get key 1 and come first under the
					// descending sort, then they are ordered alphabetically. For example,
					// nicknames "Zed", none and "Alpha" end up as "Alpha", "Zed", then the unnamed
					// vehicle.
					list = list.OrderByDescending(v => !string.IsNullOrEmpty(v.PVD?.Nickname) ? 1 : 0).ThenBy(v => v.PVD?.Nickname).ToList<VelmeVikModel>();
			        break;
				
				case UserSettingsModel.GarageSortEnum.MAKE_A_Z:
					
					list = list.OrderBy(arg =>  arg.VehicleDetails?.Make).ToList<VelmeVikModel>();
			        break;
				
				case UserSettingsModel.GarageSortEnum.YEAR_OLDEST_FIRST:
					
					// The year text goes through Utility.SafeParseYear so that the ordering key is
					// numeric and not a string comparison.
					list = list.OrderBy(arg =>  Utility.SafeParseYear(arg.VehicleDetails?.Year)).ToList<VelmeVikModel>();
			        break;
				
				case UserSettingsModel.GarageSortEnum.YEAR_YOUNGEST_FIRST:
					
					list = list.OrderByDescending(arg =>  Utility.SafeParseYear(arg.VehicleDetails?.Year)).ToList<VelmeVikModel>();
			        break;
				
				case UserSettingsModel.GarageSortEnum.REMINDERS_DUE:
					
					// Each vehicle's key is its earliest reminder date that is still in the
					// future. Every date earlier than the current time in ticks is replaced with
					// long.MaxValue before Min runs. For example, tax overdue since yesterday and
					// MOT due in ten days give the MOT ticks as the key. A vehicle with nothing
					// upcoming gets long.MaxValue and sorts after all vehicles that have a due
					// date.
					list = list.OrderBy(arg => 
					{
							// The current time is read once per vehicle and compared against every
							// stored date, so all of that vehicle's dates are judged against the
							// same instant.
							long ticks = DateTime.Now.Ticks;

							var dates = new List<(string key, long date)> { 
								("CustomReminderDueDate " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.CustomReminderDueDate) >= ticks ? Utility.AsLong(arg.PVD?.CustomReminderDueDate) : long.MaxValue),
								("CustomReminderDueDate1 " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate1) >= ticks ? Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate1) : long.MaxValue),
								("CustomReminderDueDate2 " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate2) >= ticks ? Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate2) : long.MaxValue),
								("CustomReminderDueDate3 " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate3) >= ticks ? Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate3) : long.MaxValue),
								("CustomReminderDueDate4 " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate4) >= ticks ? Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate4) : long.MaxValue),
								("CustomReminderDueDate5 " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate5) >= ticks ? Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate5) : long.MaxValue),
								("CustomReminderDueDate6 " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate6) >= ticks ? Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate6) : long.MaxValue),
								("CustomReminderDueDate7 " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate7) >= ticks ? Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate7) : long.MaxValue),
								("CustomReminderDueDate8 " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate8) >= ticks ? Utility.AsLong(arg.PVD?.CustomReminderData.CustomReminderDueDate8) : long.MaxValue),
								("MotDueDate " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.MotDueDate) >= ticks ? Utility.AsLong(arg.PVD?.MotDueDate) : long.MaxValue),
								("TaxDueDate " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.TaxDueDate) >= ticks ? Utility.AsLong(arg.PVD?.TaxDueDate) : long.MaxValue),
								("InsuranceRenewalDate " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.InsuranceData?.RenewalDate) >= ticks ? Utility.AsLong(arg.PVD?.InsuranceData?.RenewalDate) : long.MaxValue),
								("BreakdownRenewalDate " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.BreakdownData?.RenewalDate) >= ticks ? Utility.AsLong(arg.PVD?.BreakdownData?.RenewalDate) : long.MaxValue),
								("ServiceDueDate " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.ServiceData?.ServiceDueDate) >= ticks ? Utility.AsLong(arg.PVD?.ServiceData?.ServiceDueDate) : long.MaxValue),
								("WarrantyRenewalDate " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.WarrantyData?.RenewalDate) >= ticks ? Utility.AsLong(arg.PVD?.WarrantyData?.RenewalDate) : long.MaxValue),
								("CambeltDueDate " + arg.VehicleDetails.Registration, Utility.AsLong(arg.PVD?.ServiceData?.CambeltDueDate) >= ticks ? Utility.AsLong(arg.PVD?.ServiceData?.CambeltDueDate) : long.MaxValue) };

							// Only the minimum date is used as the sort key; the string labels
							// paired with each date play no part in the ordering.
							var reminderToShow = dates.Min(date => date.date);
							return reminderToShow;

					}).ToList<VelmeVikModel>();
			        break;
				
				case UserSettingsModel.GarageSortEnum.MOT_DUE:
					
					// Same rule as REMINDERS_DUE but using only the MOT date: the soonest future
					// MOT comes first, and expired or missing dates become long.MaxValue and go to
					// the end.
					list = list.OrderBy(arg =>  
					{
						long dueDate = Utility.AsLong(arg.PVD?.MotDueDate);
						long ticksNow = DateTime.Now.Ticks;
						return (dueDate >= ticksNow) ? dueDate : long.MaxValue;
					})
					.ToList<VelmeVikModel>();
			        break;
				
				case UserSettingsModel.GarageSortEnum.MOT_EXPIRED_FIRST:
					
					// Sorts on the raw MOT date with no cut-off at the current time, so dates
					// already in the past, being smaller, come before upcoming ones.
					list = list.OrderBy(arg =>  Utility.AsLong(arg.PVD?.MotDueDate)).ToList<VelmeVikModel>();
			        break;
				
				case UserSettingsModel.GarageSortEnum.SORN_FIRST:
					
					// Descending on a nullable bool puts true first, then false, then vehicles
					// with no details (null), because null compares lowest.
					list = list.OrderByDescending(arg =>  arg.VehicleDetails?.IsSorn).ToList<VelmeVikModel>();
			        break;
	        }

            // Archived vehicles are added after the sorted block whatever the sort, so the list
            // always has its unarchived vehicles first.
            list.AddRange(VelmeVikService.Instance.Vehicles.Where(i => i.PVD.Archived == true).ToList());

            // Vehicles is cleared and refilled rather than replaced, so anything bound to that
            // collection keeps the same instance.
            Vehicles.Clear(); 
            Vehicles.AddRange(list);
        }

        /// <summary>
        /// Pull-to-refresh handler. The analytics event is recorded before the refresh, so it also
        /// counts refreshes that are later cancelled or blocked.
        /// </summary>
        public async void RefreshGarage(object sender, EventArgs e)
        {
	        //If we are dragging the list items in order to manually re-order them do not perform the refresh
	        //as it messes up the manual re-ordered list
	        if (!IsDragAndDropSorting)
	        {
		        AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_ACTION, new Dictionary<string, string>() { { "Action", "Refresh Garage" } });
		        await RefreshGarageInternal(sender, e, false);
	        }
	        else
		        PullToRefresh.IsRefreshing = false;
        }

        /// <summary>
        /// UpdateVehiclesNotUpdatedFor7Days skips the action sheet and goes straight to the
        /// seven-day update. Otherwise the user chooses between all vehicles and those due MOT or
        /// tax. The spinner is stopped on every path, including no network and refresh disabled.
        /// </summary>
        public async Task RefreshGarageInternal(object sender, EventArgs e, bool UpdateVehiclesNotUpdatedFor7Days)
        {
            if (await HasNetworkConnection())
            {
                // IsGarageUpdateDisabled shows its own alert before returning true, so this branch
                // only has to stop the spinner.
                if (!await IsGarageUpdateDisabled())
                {
                    string action = null;
                    
                    if (UpdateVehiclesNotUpdatedFor7Days)
                        action = PULL_TO_REFRESH_VEHICLES_NOT_UPDATED_FOR_7_DAYS;
                    else
                    {
                        string[] options = new string[] { PULL_TO_REFRESH_ALL_VEHICLES, PULL_TO_REFRESH_DUE_MOT_AND_TAX };
                        action = await DisplayActionSheet("Select Update Option...", "Cancel", null, options);
                    }

                    // The pull-to-refresh indicator is stopped once the choice is made;
                    // UpdateGarage and ProcessGarageUpdateResults manage their own progress
                    // spinner from here.
                    PullToRefresh.IsRefreshing = false;
                    // A null result from the action sheet is treated the same as choosing Cancel.
                    if (action == null || ("Cancel").Equals(action))
                    {
                        PullToRefresh.IsRefreshing = false;
                        return;
                    }

                    // The three option strings are compared in turn; a given action matches only
                    // one of them, so at most one UpdateGarage call is made.
                    if (PULL_TO_REFRESH_ALL_VEHICLES.Equals(action))
                        garageUpdateResponse = await VelmeVikService.Instance.UpdateGarage(UpdateVehiclesDueMotOrTax: false, UpdateVehiclesNotUpdatedFor7Days: false);

                    if (PULL_TO_REFRESH_DUE_MOT_AND_TAX.Equals(action))
                        garageUpdateResponse = await VelmeVikService.Instance.UpdateGarage(UpdateVehiclesDueMotOrTax: true, UpdateVehiclesNotUpdatedFor7Days: false);

                    if (PULL_TO_REFRESH_VEHICLES_NOT_UPDATED_FOR_7_DAYS.Equals(action))
                        garageUpdateResponse = await VelmeVikService.Instance.UpdateGarage(UpdateVehiclesDueMotOrTax: false, UpdateVehiclesNotUpdatedFor7Days: true);


                    // The timestamp, label and sort are updated only when at least one vehicle
                    // updated, so a refresh in which every vehicle failed keeps the previous
                    // refresh time.
                    if (garageUpdateResponse.NumberOfSuccessfulVehicleUpdates > 0)
                    {
                        localStorageService.storeString(Constants.LAST_GARAGE_REFRESH, DateTime.Now.ToString());
                        // The custom format escapes the t, so "a\t" prints the literal word "at"
                        // between the date and the 24-hour time (day, short month name, four-digit
                        // year, then HH:mm).
                        LastRefreshedString = "Garage updated: " + string.Format("{0:dd MMM yyyy a\\t HH:mm}", DateTime.Now.ToLocalTime());
                        RefreshLabel.BackgroundColor = (Color)Application.Current.Resources["StatusGreen"];
                        PromptRefresh = false;
                        HaveRefreshTime = true;

                        if (UserSettingsService.Instance.UserSettings.GarageSort != UserSettingsModel.GarageSortEnum.NO_SORT)
                            ApplySortToVehicles();
                    }

                    // Passing -1 for both indexes refreshes every item, so rows show the new data
                    // even when no sort is applied.
                    GarageList.RefreshListViewItem(-1, -1, true);
                    await ProcessGarageUpdateResults(false, garageUpdateResponse);
                    await CheckAutoBackupStatus();
                }
                else
                {
                    PullToRefresh.IsRefreshing = false;
                }
            }
            else
            {
                PullToRefresh.IsRefreshing = false;
            }
        }

        /// <summary>
        /// The progress spinner is dismissed first, whatever the outcome. Alerts appear only when
        /// at least one vehicle failed. A server message containing "please create" (matched after
        /// lowercasing) is taken as the refresh limit and offers login or registration; otherwise
        /// the wording depends on how many vehicles failed and on singleRefresh.
        /// </summary>
        private async Task ProcessGarageUpdateResults(bool singleRefresh, GarageUpdateResponse garageUpdateResponse)
        {
            hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1F));

            if (garageUpdateResponse.NumberofFailedVehicleUpdates > 0)
            {
                if (garageUpdateResponse.ServerMessage.ToLower().Contains("please create"))
                {
                    if (await DisplayAlertPopup("GalveTor", $"Garage refresh limit reached.\n\nPlease register or log in to continue.", "Register / Log In", null, ((Color)Application.Current.Resources["VSGreen"]).ToHex()))
                    {
                        // A short pause between the alert returning and the login popup being
                        // pushed, so the two popups are not shown back to back with no gap.
                        await Task.Delay(250);   
                        DisplayLoginAndRegisterPopup(false);
                    }
                }
                else
                {
                    if (garageUpdateResponse.NumberofFailedVehicleUpdates == 1)
                    {
                        // For a single-vehicle refresh the server message is shown as it stands;
                        // for a whole-garage refresh it is prefixed to say which kind of failure
                        // occurred.
                        if (singleRefresh)
                            await DisplayAlertPopup("GalveTor", garageUpdateResponse.ServerMessage, "OK");
                        else
                            await DisplayAlertPopup("GalveTor", $"1 vehicle failed to update with the following message:\n\n{garageUpdateResponse.ServerMessage}", "OK");
                    }
                    else
                        await DisplayAlertPopup("GalveTor", $"{garageUpdateResponse.NumberofFailedVehicleUpdates} vehicles failed to update.\n\nThis may due to a poor network connection.", "OK");
                }
            }
        }

        /// <summary>
        /// The drawer is closed before the settings popup is pushed, so the settings popup is not
        /// shown on top of the drawer.
        /// </summary>
        public async void ViewGarageSettings(object sender, EventArgs e)
        {
            await HideNavigationDrawer();
            Popups.GarageSettingsPopup popup = new Popups.GarageSettingsPopup(this);
            await Utility.DisplayPopup(popup, typeof(Popups.GarageSettingsPopup), "GarageSettingsPopup", async () =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, false);
            });
        }

        /// <summary>
        /// Any open swipe and drag-and-drop mode are cleared before the drawer toggles, so the list
        /// is back in its normal template behind the drawer.
        /// </summary>
        public async void ToggleGarageNavigationDrawer(object sender, EventArgs e)
        {
            GarageList.ResetSwipe();
			if (IsDragAndDropSorting)
				FinishedDragAndDropSort();
			
			if (IsDisplayingNavigationDrawer())
                await HideNavigationDrawer();
            else
                ShowNavigationDrawer(null, null);

        }

        /// <summary>
        /// Scans the whole popup stack and compares exact types, so only a NavigationDrawerPopup
        /// itself counts and a subclass would not. CloseNavigationDrawer uses an "is" check
        /// instead, which also matches subclasses.
        /// </summary>
        private bool IsDisplayingNavigationDrawer()
        {
            bool displayingNavDrawer = false;
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                foreach (var popupPage in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack)
                {
                    if (popupPage.GetType().Equals(typeof(Popups.NavigationDrawerPopup)))
                    {
                        displayingNavDrawer = true;
                    }
                }
            }
            return displayingNavDrawer;
        }

        /// <summary>
        /// The new item size takes effect only after every row is refreshed; -1 for both indexes
        /// covers all items.
        /// </summary>
        public void SetRowHeight(int _height)
        {
            GarageList.ItemSize = _height;
            GarageList.RefreshListViewItem(-1, -1);
        }

        /// <summary>
        /// All three drawer menu handlers follow one pattern: close the drawer, show the premium
        /// details and stop for non-premium users, otherwise let Utility.DisplayPage push the page,
        /// recording the analytics event inside its callback.
        /// </summary>
        public async void HandleStatsTapped(object sender, EventArgs e)
        {
            await HideNavigationDrawer();
            if (!await HasPremium())
            {
                await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_MENU_STATS);
                return;
            }
            await Utility.DisplayPage(this, typeof(GarageStatsPage), "GarageStatsPage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_STATS_CLICKED);
                await Navigation.PushAsync(new GarageStatsPage(true));
            });
        }

        public async void HandleRemindersTapped(object sender, EventArgs e)
        {
            await HideNavigationDrawer();
            if (!await HasPremium())
            {
                await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_MENU_REMINDERS);
                return;
            }
            await Utility.DisplayPage(this, typeof(RemindersPage), "RemindersPage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_REMINDERS_DUE_CLICKED);
                await Navigation.PushAsync(new RemindersPage(false));
            });
        }

        public async void HandleViewArchivedVehiclesTapped(object sender, EventArgs e)
        {
            await HideNavigationDrawer();
            if (!await HasPremium())
            {
                await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_MENU_ARCHIVE);
                return;
            }
            await Utility.DisplayPage(this, typeof(ArchivePage), "ArchivePage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_VIEW_ARCHIVED_VEHICLES_CLICKED);
                await Navigation.PushAsync(new ArchivePage());
            });
        }
 
        /// <summary>
        /// Premium users toggle drag-and-drop mode. Turning it on swaps to the sort template,
        /// disables swiping and makes items draggable on a long press. Turning it off sets the sort
        /// to NO_SORT before restoring the list.
        /// </summary>
        private async void HandleDragAndDropSortTapped(object sender, EventArgs e)
        {
	        //Only allow this to be operated by premium users
	        if (!await HasPremium())
		        await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_DRAG_DROP);
	        else
	        {
		        IsDragAndDropSorting = !IsDragAndDropSorting;
		        if (IsDragAndDropSorting)
		        {
                    GarageList.ItemTemplate = SortTemplate;
                    GarageList.AllowSwiping = false;
                    GarageList.DragStartMode = DragStartMode.OnHold;
                    SortButton.TextColor = (Color)Application.Current.Resources["StatusRed"];
                }
                else
                {
                    // Storing NO_SORT keeps the manual order: every ApplySortToVehicles call on
                    // this page is guarded by a NO_SORT check, so the dragged order is not
                    // replaced by a later sort.
                    UserSettingsService.Instance.SetGarageSort(UserSettingsModel.GarageSortEnum.NO_SORT);
                    FinishedDragAndDropSort();
		        }
	        }
        }

        /// <summary>
        /// Restores normal list behaviour. It only assigns fixed values, so calling it when
        /// drag-and-drop mode is already off changes nothing, which is why OnDisappearing and the
        /// drawer toggle can call it without checking.
        /// </summary>
        private void FinishedDragAndDropSort()
        {
	        IsDragAndDropSorting = false;
	        GarageList.ItemTemplate = BaseTemplate;
	        GarageList.AllowSwiping = true;
	        GarageList.DragStartMode = DragStartMode.None;
	        SortButton.TextColor = Color.Black;
        }

        /// <summary>
        /// Returns true, after showing an alert, in two cases: the server reports that garage
        /// refresh is disabled, or the startup response is null or unsuccessful. Either way the
        /// refresh is blocked. It returns false only for a successful response that does not
        /// disable refresh.
        /// </summary>
        private async Task<bool> IsGarageUpdateDisabled()
        {
            bool ReturnVal = false;

            StartupResponse response = await simpleService.GetStartupResponse(true, false);
            if (response != null && response.Success)
            {
                if (response.DisabledGarageRefresh)
                {
                    await DisplayAlertPopup("GalveTor", response.DisabledGarageRefreshMessage, "OK");
                    ReturnVal = true;
                }
            }
            else
            {
                await DisplayAlertPopup("GalveTor", Constants.ServerConnectionError, "OK");
                ReturnVal = true;
            }

            return ReturnVal;
        }   

        /// <summary>
        /// Whitespace-only text counts as empty, so clearing the search box goes back to listing
        /// only the unarchived vehicles.
        /// </summary>
        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if(string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                DisplayNonArchivedVehiclesOnly();
            }
            else
            {
                SetFilterToDisplayBasedOnSearch(e);
            }
        }

		/// <summary>
		/// Requests to show or hide the search bar are ignored while the garage elements are
		/// hidden.
		/// </summary>
		public void SetSearchBarVisible(bool _isVisible)
		{
            if(DisplayGarageElements)
			    SearchBarVisible = _isVisible;
		}

        /// <summary>
        /// Offers photo actions for the vehicle with the given registration. Non-premium users get
        /// the premium details; before that, the vehicle, if found, is stored as LastVdm on the
        /// service. If no vehicle matches, nothing else happens. Any exception is logged and the
        /// user is offered the support email alert.
        /// </summary>
        private async Task ManageVehicleImage(string reg)
        {
	        try
	        {
                VelmeVikModel _vdm = GetVdmByReg(reg);
                if (!await HasPremium())
                {
                    if (_vdm != null)
                        VelmeVikService.Instance.LastVdm = _vdm;

                    await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_ADD_IMAGE);
                    return;
                }

                if (_vdm != null)
                {
                    string action = "";
                    // Delete and View are offered only when FirstPhoto exists and HasPhoto is
                    // true; otherwise only selecting or taking a photo is offered.
                    if (_vdm.PVD.FirstPhoto != null)
                    {
                        if (_vdm.PVD.FirstPhoto.HasPhoto == true)
                        {
                            action = await DisplayActionSheet("Make a selection", "Cancel", "Delete", VIEW_IMAGE, SELECT_IMAGE, TAKE_PHOTO);
                        }
                        else
                        {
                            action = await DisplayActionSheet("Make a selection", "Cancel", null, SELECT_IMAGE, TAKE_PHOTO);
                        }
                    }
                    else
                    {
                        action = await DisplayActionSheet("Make a selection", "Cancel", null, SELECT_IMAGE, TAKE_PHOTO);
                    }

                    // This check comes before any action.Equals call, so a null result from the
                    // action sheet never reaches those comparisons.
                    if (action == null || ("Cancel").Equals(action))
                    {
                        AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_PHOTO, new Dictionary<string, string>() { { "What", "Cancelled" } });
                        return;
                    }

                    // Deletion goes ahead only when the user confirms; cancelling the confirmation
                    // does nothing and records no analytics event.
                    if (action.Equals("Delete"))
                    {
                        if (await DisplayAlertPopup("Delete Photo", "Are you sure you want to delete this photo?", "OK", "Cancel", null))
                        {
                            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_PHOTO, new Dictionary<string, string>() { { "What", "Deleted" } });
                            await PhotoService.DeletePhotoFile(_vdm);
                        }
                    }

                    // Each action is compared in turn; the sheet returns one string, so only one
                    // branch runs.
                    if (action.Equals(SELECT_IMAGE))
                    {
                        // A failed gallery selection offers the support email alert with the
                        // service's error message, while a failed camera capture below only shows
                        // the message.
                        PhotoResult result = await PhotoService.ManageVdmPhoto(takePhoto: false, vdm: _vdm);
                        AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_PHOTO, new Dictionary<string, string>() { { "What", "Select Photo Success:" + result.Success.ToString() } });
                        if (!result.Success)
                            AlertSendEmail("GalveTor", "Sorry, an error occurred.\n\nPlease email us if you need support.", "Caught Exception", "GaragePage.SelectImage()\n\n" + result.ErrorMessage);
                    }

                    if (action.Equals(TAKE_PHOTO))
                    {
                        // The camera permission is requested only when it is not already granted,
                        // and the status is then checked again, because the user can refuse the
                        // request.
                        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                        if (!PermissionStatus.Granted.Equals(status))
                        {
                            status = await Permissions.RequestAsync<Permissions.Camera>();
                        }

                        if (PermissionStatus.Granted.Equals(status))
                        {
                            PhotoResult result = await PhotoService.ManageVdmPhoto(takePhoto: true, vdm: _vdm);
                            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_PHOTO, new Dictionary<string, string>() { { "What", "Take Photo Success:" + result.Success.ToString() } });
                            if (!result.Success)
                                await DisplayAlertPopup("GalveTor", result.ErrorMessage, "OK");
                        }
                        else
                            await DisplayAlertPopup("GalveTor", "To add an image please enable camera and photo permissions via your device settings", "OK");
                    }

                    if (action.Equals(VIEW_IMAGE))
                    {
                        Popups.ViewImagePopup popup = new Popups.ViewImagePopup(_vdm);
                        await Utility.DisplayPopup(popup, typeof(Popups.ViewImagePopup), "ViewImagePopup", async () =>
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, false);
                        });
                    }
                }
            }
	        catch (Exception e)
	        {
		        AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_SERVICES_IMAGE_PLACEHOLDER_CLICKED_ ,this, e);
		        AlertSendEmail("GalveTor", "Sorry, an error occurred\n\nPlease email us if you need support", "Caught Exception", "GaragePage.ManageVehicleImage()\n\n" + e.Message);
	        }
        }

        /// <summary>
        /// Closes the drawer on the main thread. When called from another thread the close is only
        /// queued with BeginInvokeOnMainThread, so the returned task completes before the drawer
        /// has actually closed.
        /// </summary>
        public async Task HideNavigationDrawer(object sender = null, EventArgs e = null)
        {
	        if (MainThread.IsMainThread)
	        {
                await CloseNavigationDrawer();
            }
	        else
	        {
		        MainThread.BeginInvokeOnMainThread(async () =>
		        {
                    await CloseNavigationDrawer();
                });
	        }
        }

        private async Task CloseNavigationDrawer()
        {
            // The stack is copied with ToList before the loop because RemovePageAsync changes the
            // live stack, which cannot be changed while it is being enumerated. Every drawer
            // instance found is removed, not just the first.
            foreach (var popupPage in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.ToList())
                if (popupPage is GalveTor.Popups.NavigationDrawerPopup)
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(popupPage);
        }

        /// <summary>
        /// The popup is built on the calling thread, but the push happens inside Task.Run and is
        /// not awaited, so this method returns before the drawer appears.
        /// </summary>
        public void ShowNavigationDrawer(object sender, EventArgs e)
        {
            GalveTor.Popups.NavigationDrawerPopup popup = new GalveTor.Popups.NavigationDrawerPopup(this);
            Task.Run(async () =>
            {
                await Utility.DisplayPopup(popup, typeof(GalveTor.Popups.NavigationDrawerPopup), "NavigationDrawerPopup", async () =>
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                });        
            });
        }

    }
}
