/*
 * Shows the user's vehicle search history, held by the shared VelmeVikService instance, and lets
 * the user filter it, open a vehicle's details, delete entries and export the visible entries as a
 * CSV file. The constructor creates the share command, copies the service's history into
 * SearchHistory and ViewableItems, then binds the page to itself. ViewableItems is what the list
 * and the share command work from, and every text change rebuilds it from SearchHistory. Each
 * delete path writes through the service, reloads both lists with InitialiseSearchHistory, then
 * reapplies any search text. Selection state (MultiSelectionMode, open swipe views, each entry's
 * Selected flag) is reset by ClearPreviousSelections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using GalveTor.Controls;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchHistoryPage : BaseContentPage
    {

        #region Declarations
        #region Collections
        /// <summary>
        /// Swipe views currently left open. SwipeStarted closes the one already open before
        /// recording another, so this normally holds at most one entry.
        /// </summary>
        List<SwipeView> SwipeViews = new List<SwipeView>();
        /// <summary>
        /// Replaced with a new list on every change rather than edited in place, so the bound
        /// property receives a new reference each time.
        /// </summary>
        List<SearchHistoryModel> _ViewableItems = new List<SearchHistoryModel>();
        /// <summary>
        /// A list copy of the service's history taken in InitialiseSearchHistory. The entries are
        /// the same objects, so setting Selected here changes the service's entries too.
        /// </summary>
        List<SearchHistoryModel> _SearchHistory = new List<SearchHistoryModel>();
        #endregion
        #region Commands
        /// <summary>
        /// Can run only while ViewableItems has at least one entry. ChangeCanExecute is called
        /// after each rebuild of ViewableItems so the share button follows the filter.
        /// </summary>
        public ICommand ShareHistoryCommand { get; protected set; }
        #endregion
        #region Properties
        //List of viewable/visible content, can be modified in the app for searches etc
        public List<SearchHistoryModel> ViewableItems
        {
            get { return _ViewableItems; }
            set { SetField(ref _ViewableItems, value); }
        }
        //Main History list
        public List<SearchHistoryModel> SearchHistory
        {
            get { return _SearchHistory; }
            set { SetField(ref _SearchHistory, value); }
        }
        public bool MultiSelectionMode
        {
            get { return _MultiSelectionMode; }
            set { SetField(ref _MultiSelectionMode, value); }
        }
        /// <summary>
        /// True only when the unfiltered history has entries, so a search that matches nothing
        /// leaves it true.
        /// </summary>
        public bool DisplayData
        {
            get { return _DisplayData; }
            set { SetField(ref _DisplayData, value); }
        }
        public bool DisplaySearchBar
        {
            get { return _DisplaySearchBar; }
            set { SetField(ref _DisplaySearchBar, value); }
        }
        /// <summary>
        /// FocusFix stops the Android refocus in Handle_Unfocused from repeating. HasFaded makes
        /// the list fade in only once per page instance.
        /// </summary>
        private bool _MultiSelectionMode, _DisplayData, _DisplaySearchBar, FocusFix, HasFaded;
        #endregion
        #endregion
        #region Constructors
        public SearchHistoryPage()
        {
            if (Device.RuntimePlatform.Equals("Android")) Title = "Home";

            //Setup share view command
            ShareHistoryCommand = new Command(
                async () => await ShareHistory(),
                () => ViewableItems != null && ViewableItems.Any());

            // The command must already exist here, because InitialiseSearchHistory casts it to
            // Command and calls ChangeCanExecute on it.
            InitializeComponent();
            InitialiseSearchHistory();
            BindingContext = this;                          //setup binding context
        }
        #endregion
        #region Initialisation
        /// <summary>
        /// Reloads both lists from the service and resets the view to the full, unfiltered history.
        /// Callers that keep search text must reapply the filter afterwards.
        /// </summary>
        void InitialiseSearchHistory()
        {
            SearchHistory = VelmeVikService.Instance.SearchHistory.ToList();
            // Empties the previously bound list before a fresh unfiltered copy replaces it.
            ViewableItems.Clear();
            ViewableItems = SearchHistory.ToList();
            DisplayData = SearchHistory.Count > 0;
            ((Command)ShareHistoryCommand).ChangeCanExecute();
        }
        #endregion   
        #region Overridden Methods
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            try
            {
                //Reset search text and selections
                SearchHistorySearchBar.Text = "";
                ClearPreviousSelections();
            }
            catch (Exception ex)
            {
                // Failures while resetting the page are reported to analytics and do not stop the
                // page from disappearing.
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_PROBLEM_CLEARING_SEARCH_HISTORY_SELECTIONS, this, ex);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Fade in SearchView
            Task.Run(() =>
            {
                // The fade must run on the main thread, so the thread-pool task only queues it
                // there.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The body runs once: HasFaded is set after the first fade completes, so
                    // appearances after that skip the fade.
                    while (!HasFaded)
                    {
                        await SearchHistoryList.FadeTo(1d);
                        HasFaded = true;
                    }
                });
            });            
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// In multiple-selection mode, recomputes every entry's Selected flag from the current
        /// selection and updates the delete button's count. Selecting two rows gives "Delete 2
        /// Selected". In single mode, opens the first selected vehicle.
        /// </summary>
        private void ViewSearchHistoryItem(object sender, SelectionChangedEventArgs e)
        {

            if (SearchHistoryList.SelectionMode.Equals(SelectionMode.Multiple))
            {
                //Loop through all items and update selected property
                for (int i = 0; i < SearchHistory.Count; i++)
                {
                    //Reset to deselect
                    SearchHistory[i].Selected = false;

                    //Set selected for each selection
                    foreach (SearchHistoryModel item in e.CurrentSelection)
                    {
                        //Check if item is selected
                        if (item.VehicleReg.Equals(SearchHistory[i].VehicleReg))
                        {
                            //Item is selected so update property
                            SearchHistory[i].Selected = true;
                        }
                    }
                }
                SearchHistoryDeleteButton.Text = "Delete " + e.CurrentSelection.Count() + " Selected";
            }
            else
            {
                // A selection change with nothing selected, such as after selections are cleared,
                // does nothing here.
                if (e.CurrentSelection.Count > 0)
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_SEARCH_HISTORY, new Dictionary<string, string> {
                        { "What", "Selected Vehicle" }
                    });

                    SearchHistoryModel sh = (SearchHistoryModel)e.CurrentSelection[0];

                    //Display Details
                    ViewVehicleDetails(sh.VehicleReg);
                }
            }

        }
        /// <summary>
        /// Two paths. A vehicle already in the garage is refreshed through the service and shown.
        /// Any other vehicle is searched through SimpleService, and the result is either shown or
        /// turned into a popup chosen by its ServiceMessage.
        /// </summary>
        private async void ViewVehicleDetails(string VehicleReg)
        {
            Task.Run(() =>
            {
                // The spinner event is published from a thread-pool task that is not awaited, so
                // the lookup starts without waiting for it.
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading vehicle details...", -1));
            });

            if (VelmeVikService.Instance.IsInGarage(VehicleReg))
            {
                //Vehicle is already in garage, refresh and view vehicle details
                await VelmeVikService.Instance.UpdateIndividualVehicle(VelmeVikService.Instance.GetVdm(VehicleReg), false, null);

                //Set last vehicle selected
                VelmeVikService.Instance.LastVdm = VelmeVikService.Instance.GetVdm(VehicleReg);

                //Display page
                hub.Publish(new ShowPageEvent(ShowPageEvent.PageTypeEnum.TabbedViewPage, ShowPageEvent.TabbedPageTypeEnum.NoPage));

                // The tabbed page is shown before the details event is published for the garage
                // copy of the vehicle.
                hub.Publish(new ViewVehicleDetailsEvent(VelmeVikService.Instance.GetVdm(VehicleReg), null));
            }
            else
            {
                //Search for vehicle details
                SimpleService svc = new SimpleService();
                // A null ServiceMessage means the search succeeded. Even then, an empty
                // Registration is treated as no vehicle found.
                VelmeVikModel vdm = await svc.Search(VehicleReg, false);

                if (vdm.ServiceMessage == null)
                {
                    if (vdm.VehicleDetails.Registration == "")
                    {
                        //Nothing found
                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));
                        // The spinner is dismissed before the alert, and the method returns
                        // without showing any page.
                        await DisplayAlertPopup(
                            "Vehicle Not Found",
                            "There was an error loading the details for this vehicle.  If you need support please email us",
                            "OK");
                        return;
                    }
                    else
                    {
                        //Set last vehicle selected
                        VelmeVikService.Instance.LastVdm = vdm;

                        //Details found, display page
                        hub.Publish(new ShowPageEvent(ShowPageEvent.PageTypeEnum.TabbedViewPage, ShowPageEvent.TabbedPageTypeEnum.NoPage));
                        hub.Publish(new ViewVehicleDetailsEvent(vdm, null));
                    }
                }
                else
                {
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));

                    // Messages are matched case-insensitively by substring, and the first matching
                    // branch wins. "Vehicle Not Found." takes this branch even if it also contains
                    // other phrases.
                    if (vdm.ServiceMessage.ToLower().Contains("vehicle not found"))
                    {
                        await DisplayAlertPopup("No Vehicle Details", "There are no details returned from DVLA or DVSA for vehicle registration:\n\n" +
                            vdm.VehicleDetails.Registration + "\n\nThe reason for this will be one of the following:\n\n  • vehicle has had a plate change\n  • vehicle is no longer on the road\n  • vehicle is not registered in the UK\n  • vehicle registration is incorrect (typo?)\n  • vehicle has been scrapped / exported\n  • vehicle is recently registered with the DVLA (e.g. new / import)", "OK");
                    }
                    else if (vdm.ServiceMessage.ToLower().Contains("please create"))
                    {
                        // Shows only the confirm button, and returns true when it is chosen.
                        var Answer = await DisplayAlertPopup("GalveTor",
                            "Free search limit reached.\n\nPlease register or log in to continue.",
                            "Register / Log In",
                            null,
                            ((Color)Application.Current.Resources["VSGreen"]).ToHex());
                        //Ask user to login or create account
                        if (Answer)
                        {
                            await Task.Delay(250);
                            // Opens the login and register popup with false as its argument after
                            // the short pause.
                            DisplayLoginAndRegisterPopup(false);
                        }
                    }
                    else if (vdm.ServiceMessage.ToLower().Contains("please upgrade"))
                    {
                        var Answer = await DisplayAlertPopup("GalveTor",
                            "Free search limit reached.\n\nPlease upgrade to continue.",
                            "View Details",
                            null,
                            ((Color)Application.Current.Resources["VSGreen"]).ToHex());
                        //Ask user to upgrade account
                        if (Answer) await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_LIMIT_SEARCH);
                    }
                    else
                        AlertSendEmail("GalveTor", vdm.ServiceMessage,
                            "Vehicle Search Support",
                            "Vehicle Reg: " + VehicleReg + "\n\nServer Message: " + vdm.ServiceMessage, false);
                }
            }
        }
        /// <summary>
        /// The sender is the swipe item, and its CommandParameter is the history entry to delete.
        /// The make and registration in the prompt come from that entry.
        /// </summary>
        public async void OnDelete(object sender, EventArgs e)
        {
            var Answer = await DisplayAlertPopup("GalveTor",
                                 "Are you sure you want to delete " + ((SearchHistoryModel)((SwipeItemView)sender).CommandParameter).VehicleMake + " " + ((SearchHistoryModel)((SwipeItemView)sender).CommandParameter).VehicleReg + " from your search history?",
                                 "Yes",
                                 "No");
            if (Answer)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_SEARCH_HISTORY, new Dictionary<string, string> { { "What", "Deleted Vehicle" } });

                VelmeVikService.Instance.DeleteFromSearchHistory((SearchHistoryModel)((SwipeItemView)sender).CommandParameter);

                // Reloading resets ViewableItems to the full list, so any active search text is
                // reapplied next.
                InitialiseSearchHistory();
                if (SearchHistorySearchBar.Text.Length > 0)
                {
                    // Calls the text handler directly. It only reads NewTextValue, so passing the
                    // same text twice is enough.
                    SearchBar_OnTextChanged(null, new TextChangedEventArgs(SearchHistorySearchBar.Text, SearchHistorySearchBar.Text));
                }
            }
        }
        /// <summary>
        /// In multiple-selection mode, deletes only the selected entries. Otherwise it deletes the
        /// whole history.
        /// </summary>
        public async void DeleteSearchHistory(object sender, EventArgs e)
        {
            //Check if user wants to delete selected or all
            if (MultiSelectionMode)
            {
                if (SearchHistoryList.SelectedItems.Count > 0)
                {
                    //Ask user to confirm delete of selected items
                    var Answer = await DisplayAlertPopup("Delete Selected Items?",
                                     "Are you sure you want to delete the selected items from your search history?",
                                     "OK",
                                     "Cancel");
                    if (Answer)
                    {
                        AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_SEARCH_HISTORY, new Dictionary<string, string> { { "What", "Deleted Selected Vehicles" } });

                        //Get master list as list to modify
                        List<SearchHistoryModel> NewSearchHistoryList = VelmeVikService.Instance.SearchHistory.ToList();

                        //Remove selected items from new list
                        foreach (SearchHistoryModel SelectedItem in SearchHistoryList.SelectedItems.ToList())
                        {
                            // Entries are matched by VehicleReg, so each history entry sharing a
                            // selected registration is removed from the new list.
                            for (int i = 0; i < SearchHistory.Count; i++)
                            {
                                if (SelectedItem.VehicleReg.Equals(SearchHistory[i].VehicleReg))
                                {
                                    //Remove this item from new list
                                    NewSearchHistoryList.Remove(SearchHistory[i]);
                                }
                            }
                        }

                        //Reset search history list
                        VelmeVikService.Instance.SearchHistory.Clear();
                        // Replaces the service's list in place, then saves it.
                        VelmeVikService.Instance.SearchHistory.AddRange(NewSearchHistoryList);
                        VelmeVikService.Instance.SaveSearchHistory();

                        SearchHistoryList.SelectedItems.Clear();
                        // After clearing, the button reads "Delete 0 Selected" and
                        // multiple-selection mode stays on.
                        SearchHistoryDeleteButton.Text = "Delete " + SearchHistoryList.SelectedItems.Count + " Selected";
                    }
                }
                else
                    await DisplayAlertPopup("GalveTor", "Please select items to delete or to cancel multi-item deletion select done top right", "OK");
            }
            else
            {

                //Ask user to confirm delete
                var Answer = await DisplayAlertPopup("Delete All Search History?",
                                 "Are you sure you want to delete all search history?",
                                 "OK",
                                 "Cancel");
                if (Answer)
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_SEARCH_HISTORY, new Dictionary<string, string> { { "What", "Deleted All Vehicles" } });

                    // Clears the whole history through the service.
                    VelmeVikService.Instance.DeleteAllSearchHistory();
                }
            }
            // Reached on every path, including cancel and the "please select" prompt, so the page
            // always re-reads the service's list.
            InitialiseSearchHistory();
            if (SearchHistorySearchBar.Text.Length > 0)
            {
                SearchBar_OnTextChanged(null, new TextChangedEventArgs(SearchHistorySearchBar.Text, SearchHistorySearchBar.Text));
            }
        }
        /// <summary>
        /// Toggles multiple-selection mode. Leaving it goes through ClearPreviousSelections, which
        /// also restores single selection and the "Delete All" button text.
        /// </summary>
        void SelectButton_Clicked(object sender, EventArgs e)
        {
            if (!MultiSelectionMode)
            {
                MultiSelectionMode = true;
                SearchHistoryList.SelectionMode = SelectionMode.Multiple;
                SearchHistoryDeleteButton.Text = "Delete 0 Selected";
                SelectButtonFrame.BackgroundColor = (Color)Application.Current.Resources["StatusRed"];
                SelectButton.TextColor = Color.White;
            }
            else
            {
                //Clear selected items and restore single selection mode
                ClearPreviousSelections();

                SelectButtonFrame.BackgroundColor = Color.WhiteSmoke;
                SelectButton.TextColor = Color.Black;
            }
        }
        void SearchButton_Clicked(object sender, EventArgs e)
        {
            // Hiding the search bar also clears its text.
            DisplaySearchBar = !DisplaySearchBar;
            if (!DisplaySearchBar)
            {
                SearchHistorySearchBar.Text = "";
            }
        }
        /// <summary>
        /// Closes open swipe views, clears the list's selection and every entry's Selected flag,
        /// and returns to single-selection mode with the delete-all button text. Runs when the page
        /// disappears and when multiple-selection mode is turned off.
        /// </summary>
        void ClearPreviousSelections()
        {
            SearchHistoryList.SelectedItems.Clear();
            SearchHistoryList.SelectedItem = null;

            foreach (SwipeView sv in SwipeViews)
            {
                sv.Close();
            }
            SwipeViews.Clear();

            for (int i = 0; i < SearchHistory.Count; i++)
            {
                SearchHistory[i].Selected = false;
            }

            MultiSelectionMode = false;
            SearchHistoryList.SelectionMode = SelectionMode.Single;
            SearchHistoryDeleteButton.Text = "Delete All Search History";
        }
        /// <summary>
        /// If a swipe view is already open, it is closed and forgotten before the new swipe
        /// proceeds.
        /// </summary>
        private void SearchHistorySwipeView_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            //If there is something already open close it
            if (SwipeViews.Count == 1)
            {
                SwipeViews[0].Close();
                SwipeViews.Remove(SwipeViews[0]);
            }
        }
        private void SearchHistorySwipeView_SwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            // Records the swiped row so the next swipe or a selection reset can close it.
            SwipeViews.Add((SwipeView)sender);

            //Clear all vehicle selections
            SearchHistoryList.SelectedItems.Clear();
            // Clears any selection so the swipe does not leave a row selected.
            SearchHistoryList.SelectedItem = null;
        }
        /// <summary>
        /// On Android, refocuses the search bar 250 ms after it loses focus. FocusFix is set once
        /// the refocus has run, so the Unfocused event that follows skips the refocus and clears
        /// the flag again.
        /// </summary>
        async void Handle_Unfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform.Equals("Android") && !FocusFix)
            {
                await Task.Delay(250);
                Device.BeginInvokeOnMainThread(() =>
                {
                    SearchHistorySearchBar.Focus();
                    FocusFix = true;
                }
            );
            }
            FocusFix = false;
        }
        /// <summary>
        /// Empty or whitespace-only text shows the whole history. Otherwise an entry is kept when
        /// its make, model, registration or year contains the text, ignoring case. "ford" keeps
        /// every entry with make "Ford".
        /// </summary>
        void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ViewableItems.Clear();
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                ViewableItems = SearchHistory.ToList();
            }
            else
            {
                ViewableItems = SearchHistory.Where(
                    o => o.VehicleMake.ToUpper().Contains(e.NewTextValue.ToUpper()) ||
                         o.VehicleModel.ToUpper().Contains(e.NewTextValue.ToUpper()) ||
                         o.VehicleReg.ToUpper().Contains(e.NewTextValue.ToUpper()) ||
                         o.VehicleYear.ToUpper().Contains(e.NewTextValue.ToUpper())).ToList();
            }
            ((Command)ShareHistoryCommand).ChangeCanExecute();
        }
        #endregion
        #region File Functionality
        /// <summary>
        /// Exports only the entries currently visible, so an active search limits the file to the
        /// matching entries.
        /// </summary>
        private async Task ShareHistory()
        {
            if (ViewableItems is null || !ViewableItems.Any())
            {
                return;
            }

            try
            {
                Logger.Log(this, "ShareHistory");
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_SEARCH_HISTORY_SHARED);

                Logger.Log(this, "Creating CSV content");
                var builder = new StringBuilder("Registration, Make, Model, Year, Search Date\n");
                foreach (var item in ViewableItems)
                {
                    // Each entry becomes one row in the same column order as the header.
                    string newItem = $"{item.VehicleReg},{item.VehicleMake},{item.VehicleModel},{item.VehicleYear},{item.TimeOfSearch}\n";
                    builder.Append(newItem);
                }

                Logger.Log(this, "Saving CSV");
                // The file name carries only the day, month and two-digit year. WriteAllText
                // overwrites, so exports on the same day reuse one file.
                string shareDate = $"{DateTime.Now:dd-MM-yy}";                  //Format date
                var exportFilePath = Path.Combine(FileSystem.CacheDirectory, "GalveTor-Search-History-" + shareDate + ".csv");
                File.WriteAllText(exportFilePath, builder.ToString());

                Logger.Log(this, "Exporting CSV");
                // Share CSV
                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = "Search History Export",
                    File = new ShareFile(exportFilePath, "text/csv")

                });
            }
            catch (Exception ex)
            {
                // Any failure while building, saving or sharing the file is reported to analytics,
                // and nothing is shared.
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_PROBLEM_EXPORTING_SEARCH_HISTORY, this, ex);
            }
        }

        #endregion

    }
}
