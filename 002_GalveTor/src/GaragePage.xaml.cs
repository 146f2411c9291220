/*
 * Shows the vehicles held in the shared vehicle service collection as a filtered list that hides
 * archived entries, and turns taps, swipe menu choices and refresh requests into service calls,
 * popups or hub events. The constructor builds the bound commands, loads the controls and only
 * then attaches the collection and filter, because both need the list control that
 * InitializeComponent creates. Most commands look a vehicle up by registration and either publish
 * page-change events or run one branch of the options action sheet. The derived display flags are
 * computed from the collection on each read, and its CollectionChanged handler re-raises them.
 * LoadLastRefreshDateTime compares the stored last-refresh time with the current time to colour
 * the refresh label and may start one automatic refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms.Control.Helpers;
using GalveTor.Controls;
using GalveTor.Models.Entities;
using GalveTor.Popups;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{

    [XamlFilePathAttribute("GaragePage.xaml")]
    public partial class GaragePage : BaseContentPage
    {
        RangeObservableCollection<VelmeVikModel> _Vehicles;
        public ICommand TapPhoto { get; protected set; }
        public ICommand TapListItem { get; protected set; }
        public ICommand TapReminderTabs { get; protected set; }
        public ICommand TapCustomReminderTabs { get; protected set; }
        public ICommand ContextMenuMore { get; protected set; }
        public ICommand ContextMenuDelete { get; protected set; }
        private ILocalStorageService localStorageService;
        public ICommand RefreshGrageCommand { get; protected set; }
        public ICommand SellVehicleCommand { get; protected set; }
        /// <summary>
        /// Setting this property dereferences the value to attach the handler, so it must not be
        /// null; each assignment adds one more handler to the assigned collection.
        /// </summary>
        public RangeObservableCollection<VelmeVikModel> Vehicles
        {
            set
            {
                SetField(ref _Vehicles, value, "Vehicles");
                // Setting a property such as Archived on an item raises none of these names; only
                // adding, removing or moving items does. That is why archiving below also calls
                // Move.
                value.CollectionChanged += (sender, e) =>
                {
                    OnPropertyChanged("Vehicles");
                    OnPropertyChanged("DisplayData");
                    OnPropertyChanged("EnableSortButton");
                    OnPropertyChanged("DisplayWarningMessage");
                    OnPropertyChanged("DisplayArchiveMessage");
                    OnPropertyChanged("DisplayGarageElements");
                    OnPropertyChanged("ArchiveVehicleCount");
                    OnPropertyChanged("SearchBarVisible");
                    OnPropertyChanged("PullToRefresh");
                };
            }
            get { return _Vehicles; }
        }
        double _CustomReminderColumnWidth;
        public double CustomReminderColumnWidth
        {
            set { SetField(ref _CustomReminderColumnWidth, value, "CustomReminderColumnWidth"); }
            get { return _CustomReminderColumnWidth; }
        }
        private double _ListViewCornerRadius = 10;
        public double ListViewCornerRadius
        {
            set { SetField(ref _ListViewCornerRadius, value, "ListViewCornerRadius"); }
            get { return _ListViewCornerRadius; }
        }
        private Color _SwipeBackgroundColour = Color.FromHex("#edeff0");
        public Color SwipeBackgroundColour
        {
            set { SetField(ref _SwipeBackgroundColour, value, "SwipeBackgroundColour"); }
            get { return _SwipeBackgroundColour; }
        }

        /// <summary>
        /// These flags are computed from the current collection on every read and have no backing
        /// field, so they only refresh in bindings when the CollectionChanged handler raises their
        /// names.
        /// </summary>
        public bool DisplayData
        {
            get { return (Vehicles.Count > 0); }
        }
        public bool DisplayGarageElements
        {
            get { return Vehicles.Count > 0 && !DisplayArchiveMessage; }
        }
        public bool DisplayWarningMessage
        {
            get { return (Vehicles.Count == 0); }
        }
        public bool DisplayArchiveMessage
        {
            // True when there are vehicles but none is unarchived. Example: three vehicles, all
            // archived, gives a non-archived count of 0 and DisplayWarningMessage false, so this
            // is true and DisplayGarageElements is false.
            get { return (Vehicles.Where(i => !i.PVD.Archived).ToList().Count == 0 && !this.DisplayWarningMessage); }
        }
        private int _ArchiveVehicleCount;
        public int ArchiveVehicleCount
        {
            // Counts archived vehicles in the collection on each read; the stored field has no
            // effect on what is returned.
            get { return (Vehicles.Where(i => i.PVD.Archived).ToList().Count); }
            set { SetField(ref _ArchiveVehicleCount, value, "ArchiveVehicleCount"); }
        }
        /// <summary>
        /// Field initialisers run before the constructor body, so this reads the saved garage view
        /// setting once, when the page is created.
        /// </summary>
        bool _ExpandedView = (UserSettingsModel.GarageViewEnum.Expanded == UserSettingsService.Instance.UserSettings.GarageView);
        public bool ExpandedView
        {
            set { SetField(ref _ExpandedView, value, "ExpandedView"); }
            get { return _ExpandedView; }
        }

        bool _SearchBarVisible = UserSettingsService.Instance.UserSettings.DisplayGarageSearch;
        public bool SearchBarVisible
        {
            set { SetField(ref _SearchBarVisible, value, "SearchBarVisible"); }
            // Combines the saved setting with DisplayGarageElements, so the search bar stays
            // hidden when the garage is empty or every vehicle is archived, whatever the setting
            // says.
            get { return (_SearchBarVisible && DisplayGarageElements); }
        }
        private bool _PromptRefresh;
        public bool PromptRefresh
        {
            set { SetField(ref _PromptRefresh, value, "PromptRefresh"); }
            get { return _PromptRefresh; }
        }
        private bool _HaveRefreshTime;
        public bool HaveRefreshTime
        {
            set { SetField(ref _HaveRefreshTime, value, "HaveRefreshTime"); }
            get { return _HaveRefreshTime; }
        }
        private string _LastRefreshedString;
        public string LastRefreshedString
        {
            set { SetField(ref _LastRefreshedString, value, "LastRefreshedString"); }
            get { return _LastRefreshedString; }
        }

        /// <summary>
        /// DisplayVehicleActionSheet passes these strings as the sheet buttons and then compares
        /// the returned text with the same constants, so editing one label changes what is shown
        /// and what is matched together.
        /// </summary>
        const string PULL_TO_REFRESH_ALL_VEHICLES = "All Vehicles";
        const string PULL_TO_REFRESH_DUE_MOT_AND_TAX = "Only vehicles due MOT / Tax";
        const string PULL_TO_REFRESH_VEHICLES_NOT_UPDATED_FOR_7_DAYS = "Vehicles Due an Update";
        const string PULL_TO_REFRESH_CANCEL = "Cancel";
        const string DELETE_VEHICLE = "Delete";
        const string ADD_NICKNAME = "Add Nickname";
        const string ARCHIVE_VEHICLE = "Archive Vehicle";
        const string UPDATE_VEHICLE = "Update Tax & MOT";
        const string SHARE_VEHICLE = "Share Vehicle";
        const string PLATE_TRANSFER = "Plate Transfer";
        const string VIEW_VEHICLE_NOTES = "View Free Text Notes";
        const string CONTEXT_ACTIONS_CANCEL = "Cancel";

        const string REMINDERS_DUE = "Reminders Due Date";
        const string MOT_DUE = "MOT Due Date";
        const string MOT_EXPIRED_FIRST = "MOT Expired Date";
        const string YEAR_YOUNGEST_FIRST = "Year (New - Old)";
        const string YEAR_OLDEST_FIRST = "Year (Old - New)";
        const string MAKE = "Make (A - Z)";
        const string NICKNAME = "Nickname (A - Z)";
        const string REGISTRATION = "Registration (A - Z)";
        const string SORN_FIRST = "SORN Vehicles First";
        const string REMOVE_SORT = "Remove Sort";

        const string DELETE_IMAGE = "Delete";
        const string VIEW_IMAGE = "View Image";
        const string SELECT_IMAGE = "Select Image";
        const string TAKE_PHOTO = "Take Photo";

        /// <summary>
        /// Read by ListView_ItemTapped, which ignores taps while this is true.
        /// </summary>
        bool _IsDragAndDropSorting;
        public bool IsDragAndDropSorting
        {
            set { SetField(ref _IsDragAndDropSorting, value, "IsDragAndDropSorting"); }
            get { return _IsDragAndDropSorting; }
        }

        /// <summary>
        /// ManagingVehicleImage blocks repeat photo taps. The two HasPrompted flags allow at most
        /// one automatic refresh of each garage size class for each page instance.
        /// </summary>
        bool IsSwiping = false;
        bool ManagingVehicleImage = false;
        bool HasPromptedLargeGarageRefresh = false;
        bool HasPromptedSmallGarageRefresh = false;
        bool FocusFix = false;

        private bool _EnableSortButton;
        public bool EnableSortButton
        {
            // Sorting is only enabled when at least two unarchived vehicles are listed; archived
            // ones are excluded from the count.
            get { return (Vehicles.Where(i => !i.PVD.Archived).ToList().Count > 1); }
            set { SetField(ref _EnableSortButton, value, "EnableSortButton"); }
        }

        private bool _DisplayPremiumUpgradeButton = false;
        public bool DisplayPremiumUpgradeButton
        {
            get { return _DisplayPremiumUpgradeButton; }
            set { SetField(ref _DisplayPremiumUpgradeButton, value, "DisplayPremiumUpgradeButton"); }
        }

        Color _AutoBackupMessageBackgroundColor = Color.Transparent;
        public Color AutoBackupMessageBackgroundColor
        {
            get { return _AutoBackupMessageBackgroundColor; }
            set { SetField(ref _AutoBackupMessageBackgroundColor, value, "AutoBackupMessageBackgroundColor"); }
        }

        private string _AutoBackupMessageText = string.Empty;
        public string AutoBackupMessageText
        {
            get { return _AutoBackupMessageText; }
            set { SetField(ref _AutoBackupMessageText, value, "AutoBackupMessageText"); }
        }

        private bool _AutoBackupMessageVisible = false;
        public bool AutoBackupMessageVisible
        {
            get { return _AutoBackupMessageVisible; }
            set { SetField(ref _AutoBackupMessageVisible, value, "AutoBackupMessageVisible"); }
        }

        /// <summary>
        /// Readonly, so it is only set in the constructor, after InitializeComponent has created
        /// GarageList.
        /// </summary>
        readonly Syncfusion.ListView.XForms.ExtendedScrollView ScrollView;
        double ScrollYPosition;
        /// <summary>
        /// Replaced by the result of UpdateIndividualVehicle when the options sheet runs a
        /// single-vehicle update.
        /// </summary>
        GalveTor.Models.Entities.GarageUpdateResponse garageUpdateResponse = new Models.Entities.GarageUpdateResponse();

        public SimpleService simpleService = new SimpleService();

        /// <summary>
        /// The hub subscriptions and commands are set up before InitializeComponent. GarageList is
        /// touched only after it, and BindingContext is set last, so the bindings see the finished
        /// commands and the collection.
        /// </summary>
        public GaragePage(ILocalStorageService _localStorageService)
        {
            if (Device.RuntimePlatform.Equals("Android"))
            {
                Title = "Home";
            }

            localStorageService = _localStorageService;

            // *** Service bus events
            hub.Subscribe<ArchiveEvent>(this, HandleArchiveEvent);
            hub.Subscribe<IapPremiumPurchaseChangeEvent>(this, IapPremiumPurchaseChangeEvent);

            // *** Controls
            AndroidReminderSettings = new AndroidReminderSettings();

            // *** Commands
            TapListItem = new Command<String>(reg =>
            {
                // While a swipe is in progress, a tap closes the swipe row instead of opening the
                // vehicle.
                if (!IsSwiping)
                {
                    ViewVehicleDetails(reg, ShowPageEvent.TabbedPageTypeEnum.VehicleDetailsPage);
                }
                else
                {
                    GarageList.ResetSwipe(false);
                }
            });

            // The flag stays set while the image work is awaited, so further taps return at once
            // until that work completes.
            TapPhoto = new Command<String>(async reg =>
            {
                if (ManagingVehicleImage)
                {
                    return;
                }
                ManagingVehicleImage = true;
                await ManageVehicleImage(reg);
                ManagingVehicleImage = false;
            });

            // Both reminder commands open the same services page; only the action string passed on
            // with the vehicle event differs.
            TapReminderTabs = new Command<String>(reg =>
            {
                ViewVehicleDetails(reg, ShowPageEvent.TabbedPageTypeEnum.ServicesPage, "Reminders");
            });

            TapCustomReminderTabs = new Command<String>(reg =>
            {
                ViewVehicleDetails(reg, ShowPageEvent.TabbedPageTypeEnum.ServicesPage, "CustomReminders");
            });

            ContextMenuMore = new Command<String>(reg =>
            {
                DisplayVehicleActionSheet(reg);
            });

            SellVehicleCommand = new Command<String>(async reg =>
            {
                // Copies the registration and shows a toast saying so, then opens the constant URL
                // through Utility.ViewURL.
                Clipboard.SetTextAsync(reg);
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, reg + " copied to clipboard", -1f));
                await Utility.ViewURL(Constants.AF_WBAC_URL, true);
            });

            ContextMenuDelete = new Command<String>(reg =>
            {
                DisplayDeleteVehicleDialogue(reg);
            });

            RefreshGrageCommand = new Command(() =>
            {
                // Runs the same garage refresh as the automatic path for large garages, with no
                // sender or arguments.
                RefreshGarage(null, null);
            });

            HaveRefreshTime = false;
            // Must come before the lines below, which use GarageList and RefreshLabel that this
            // call creates.
            InitializeComponent();

            // *** Initialisation
            Vehicles = VelmeVikService.Instance.Vehicles;
            // Sets the default list filter that hides archived vehicles before the page is bound.
            DisplayNonArchivedVehiclesOnly();

            // *** Garage List behaviour
            GarageList.DragDropController.UpdateSource = true;

            if (Device.RuntimePlatform.Equals("Android"))
            {
                // ItemTapped doesn't work in iOS if the ListView contains buttons ??
                GarageList.ItemTapped += ListView_ItemTapped;
            }

            GarageList.ScrollStateChanged += GarageList_ScrollStateChanged;
            ScrollView = GarageList.GetScrollView();

            BindingContext = this;
        }

        private async void IapPremiumPurchaseChangeEvent(IapPremiumPurchaseChangeEvent iapPremiumPurchaseChangeEvent)
        {
            // Shows the upgrade button only when the user does not hold premium, checked again
            // each time the purchase event arrives.
            var hasPremium = await HasPremium();
            DisplayPremiumUpgradeButton = !hasPremium;
        }

        private void GarageList_ScrollStateChanged(object sender, Syncfusion.ListView.XForms.ScrollStateChangedEventArgs e)
        {
            // The offset is taken only when scrolling becomes idle, so it holds the settled
            // position rather than one captured mid-scroll.
            if (e.ScrollState == Syncfusion.ListView.XForms.ScrollState.Idle)
            {
                // Restore ScrollView position to prevent issue where SfListView tries to scroll to the selected item
                // e.g. on deselect, if user has dragged an item out of view.
                ScrollYPosition = ScrollView.ScrollY;
            }
        }

        /// <summary>
        /// Returns the first vehicle whose registration equals reg exactly, using a case-sensitive
        /// string comparison, and archived vehicles are included. It returns null when none
        /// matches, and every caller here stops early in that case.
        /// </summary>
        private VelmeVikModel GetVdmByReg(string reg)
        {
            // ***  This could be buggy if an AudIt vehicle has the sme plate as a Bookmarked vehhicle ;)
            return Vehicles.FirstOrDefault(vdm => vdm.VehicleDetails.Registration.Equals(reg));
        }

        /*
         * Menu context actions
         */
        private void DisplayDeleteVehicleDialogue(String reg)
        {
            VelmeVikModel _vdm = GetVdmByReg(reg);
            if (_vdm == null)
            {
                return;
            }

            // Closes the open swipe row before the confirmation popup appears.
            GarageList.ResetSwipe(true);

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Only a confirmed choice logs the analytics event and calls
                // ToggleVehicleInGarage; cancelling leaves the garage unchanged. The red resource
                // colour is passed as a hex string for the confirm button.
                if (await DisplayAlertPopup("Delete " + _vdm.VehicleDetails.Registration + "?", "Do you want to delete " + _vdm.VehicleDetails.Registration + " from your garage?\n\nThis action will also delete any purchases, images, notifications and notes associated to this vehicle.", "Delete", "Cancel", ((Color)Xamarin.Forms.Application.Current.Resources["StatusRed"]).ToHex()))
                {
                    GalveTor.Services.AnalyticsManager.RegisterEvent(this, GalveTor.Constants.ANALYTIC_EVENT_GARAGE_ACTION, new Dictionary<String, String> { { "Action", "Delete" } });
                    await VelmeVikService.Instance.ToggleVehicleInGarage(_vdm);
                }
            });
        }

        private void ViewVehicleDetails(String reg, ShowPageEvent.TabbedPageTypeEnum page, String action = null)
        {
            VelmeVikModel _vdm = GetVdmByReg(reg);
            if (_vdm == null)
            {
                return;
            }

            // Stores the chosen vehicle in the service before any events go out.
            VelmeVikService.Instance.LastVdm = _vdm;

            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading...", -1f));
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The await yields once, so the page-change and vehicle events are published in a
                // later continuation than the spinner event. The page is shown first, then the
                // vehicle event carries the optional action.
                await Task.Delay(1);
                hub.Publish(new ShowPageEvent(ShowPageEvent.PageTypeEnum.TabbedViewPage, page));
                hub.Publish(new ViewVehicleDetailsEvent(_vdm, action));
            });
        }

        /***** List View Action *****/
        private void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Android-only tap handler; it ignores taps while the list is being reordered by drag
            // and drop.
            if (!IsDragAndDropSorting)
            {
                ViewVehicleDetails(((VelmeVikModel)e.ItemData).VehicleDetails.Registration, ShowPageEvent.TabbedPageTypeEnum.VehicleDetailsPage);
            }
        }

        /// <summary>
        /// Worked cases: stored 6 hours ago gives green and no refresh; 13 hours gives green but an
        /// automatic refresh; 30 hours gives amber with a prompt; over 720 hours gives red. A
        /// missing or unparsable value clears HaveRefreshTime, prompts and sets the
        /// automatic-refresh flag.
        /// </summary>
        public async Task LoadLastRefreshDateTime()
        {
            bool runAutoUpdate = false;
            // The value was written with DateTime.ToString() and is read back with
            // DateTime.TryParse. Both use the current culture, so the stored text only parses
            // under a compatible culture.
            var lastGarageRefresh = localStorageService.getValueAsString(Constants.LAST_GARAGE_REFRESH);
            if (lastGarageRefresh != null)
            {
                DateTime lastGarageRefreshDT;
                if (DateTime.TryParse(lastGarageRefresh, out lastGarageRefreshDT))
                {
                    HaveRefreshTime = true;
                    // In the format string, a is not a specifier and \t is an escaped literal t,
                    // so the date is followed by the word at and then the 24-hour time.
                    LastRefreshedString = "Garage updated: " + string.Format("{0:dd MMM yyyy a\\t HH:mm}", lastGarageRefreshDT);
                    // The 12-hour automatic-refresh threshold is independent of the 24-hour
                    // boundary used for the label colour below.
                    if ((DateTime.Now - lastGarageRefreshDT).TotalHours >= 12)
                    {
                        runAutoUpdate = true;
                    }

                    double hours = (DateTime.Now - lastGarageRefreshDT).TotalHours;
                    // hours is recomputed from DateTime.Now, so it can differ slightly from the
                    // value tested just above.
                    if (hours <= 24)
                    {
                        RefreshLabel.BackgroundColor = ((Color)Xamarin.Forms.Application.Current.Resources["StatusGreen"]);
                        PromptRefresh = false;
                    }
                    else if (hours <= (24 * 30))
                    {
                        RefreshLabel.BackgroundColor = ((Color)Xamarin.Forms.Application.Current.Resources["StatusAmber"]);
                        PromptRefresh = true;
                    }
                    else
                    {
                        // more than a month
                        RefreshLabel.BackgroundColor = ((Color)Xamarin.Forms.Application.Current.Resources["StatusRed"]);
                        PromptRefresh = true;
                    }
                }
                else
                {
                    HaveRefreshTime = false;
                    PromptRefresh = true;
                    runAutoUpdate = true;
                }
            }
            else
            {
                HaveRefreshTime = false;
                PromptRefresh = true;
                runAutoUpdate = true;
            }
            if (runAutoUpdate)
            {
                // Nothing is refreshed automatically unless the user setting allows it, even when
                // the stored time is stale or missing.
                if (UserSettingsService.Instance.UserSettings.AutoUpdate)
                {

                    // Garages of up to 10 vehicles are refreshed directly with the auto-update
                    // flag, and the page awaits it. Larger ones go through RefreshGarage without
                    // awaiting. With 11 vehicles, for example, the second branch runs.
                    if (this.Vehicles.Count <= 10)
                    {
                        if (!HasPromptedSmallGarageRefresh)
                        {
                  await RefreshGarageInternal(null, null, runAutoUpdate);
                            // Set only after the awaited refresh returns, so later calls on this
                            // page skip the small-garage refresh.
                            HasPromptedSmallGarageRefresh = true;
                        }
                    }
                    else
                    {
                        if (!HasPromptedLargeGarageRefresh)
                        {
                            RefreshGarage(null, null);
                            HasPromptedLargeGarageRefresh = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// async void, so exceptions are not returned to a caller. The sheet result is compared
        /// with each label in turn, and since the text equals at most one label, at most one of the
        /// if blocks below runs.
        /// </summary>
        private async void DisplayVehicleActionSheet(String reg)
        {
            VelmeVikModel _vdm = GetVdmByReg(reg);
            if (_vdm == null)
            {
                return;
            }

            GarageList.ResetSwipe(true);

            String action = await DisplayActionSheet("Vehicle Options", CONTEXT_ACTIONS_CANCEL, null, UPDATE_VEHICLE, ADD_NICKNAME, ARCHIVE_VEHICLE, SHARE_VEHICLE, PLATE_TRANSFER, VIEW_VEHICLE_NOTES);

            // A null result, from dismissing the sheet, is logged as Cancelled just like pressing
            // Cancel.
            if (action == null || CONTEXT_ACTIONS_CANCEL.Equals(action))
            {
                GalveTor.Services.AnalyticsManager.RegisterEvent(this, GalveTor.Constants.ANALYTIC_EVENT_GARAGE_ACTION, new Dictionary<String, String> { { "Action", "Cancelled" } });
                return;
            }

            // Handle the selected action...
            if (ADD_NICKNAME.Equals(action))
            {
                // Check whether the user has premium
                if (await HasPremium())
                {
                    // Premium users are sent to the services page with the Nickname action; others
                    // see the premium details with an analytics constant naming the source.
                    ViewVehicleDetails(_vdm.VehicleDetails.Registration, ShowPageEvent.TabbedPageTypeEnum.ServicesPage, "Nickname");
                }
                else
                {
                    await DisplayPremiumDetails(GalveTor.Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_SWIPE_NICKNAME);
                }
            }
            if (ARCHIVE_VEHICLE.Equals(action))
            {
                // Check whether the user has premium
                if (await HasPremium())
                {
                    if (await DisplayAlertPopup("Archive Vehicle?", "MOT and tax data will not be updated for archived vehicles and any reminders for this vehicle will not be sent once archived", ARCHIVE_VEHICLE, "Cancel", null))
                    {
                        GalveTor.Services.AnalyticsManager.RegisterEvent(this, GalveTor.Constants.ANALYTIC_EVENT_GARAGE_ACTION, new Dictionary<String, String> { { "Action", action } });
                        // Setting Archived alone raises no collection change. The Move raises
                        // CollectionChanged, which refreshes the archive count and other flags and
                        // places the vehicle last. Example: with four vehicles, archiving index 1
                        // runs Move(1, 3).
                        _vdm.PVD.Archived = true;
                        Vehicles.Move(Vehicles.IndexOf(_vdm), Vehicles.Count - 1);
                        hub.Publish(new ArchiveEvent(true));
                    }
                }
                else
                {
                    await DisplayPremiumDetails(GalveTor.Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_SWIPE_ARCHIVE);
                }
            }
            if (UPDATE_VEHICLE.Equals(action))
            {
                // Requires a network connection and garage updates not being disabled; otherwise
                // the choice does nothing further.
                if (await HasNetworkConnection())
                {
                    if (!await IsGarageUpdateDisabled())
                    {

                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Updating MOT & Tax\nfor " + _vdm.VehicleDetails.Registration, -1f));
                        GalveTor.Services.AnalyticsManager.RegisterEvent(this, GalveTor.Constants.ANALYTIC_EVENT_GARAGE_ACTION, new Dictionary<String, String> { { "Action", action } });

                        garageUpdateResponse = await VelmeVikService.Instance.UpdateIndividualVehicle(_vdm, true);
                        if (garageUpdateResponse.UpdateResult)
                        {
                            // When the garage holds only this vehicle, a successful single update
                            // counts as a full garage refresh, so the stored time, label text,
                            // colour and prompt are all updated here.
                            if (Vehicles.Count == 1)
                            {
                                // Written in the culture-dependent ToString() form that
                                // LoadLastRefreshDateTime reads back.
                                localStorageService.storeString(GalveTor.Constants.LAST_GARAGE_REFRESH, DateTime.Now.ToLocalTime().ToString());
                                LastRefreshedString = "Garage updated: " + string.Format("{0:dd MMM yyyy a\\t HH:mm}", DateTime.Now.ToLocalTime());
                                RefreshLabel.BackgroundColor = ((Color)Xamarin.Forms.Application.Current.Resources["StatusGreen"]);
                                PromptRefresh = false;
                                HaveRefreshTime = true;
                            }
                            else
                            {
                                // With more vehicles, only the sort is reapplied, so that the
                                // updated dates can reposition this vehicle; the stored refresh
                                // time is left unchanged.
                                if (UserSettingsModel.GarageSortEnum.NO_SORT != UserSettingsService.Instance.UserSettings.GarageSort)
                                {
                                    ApplySortToVehicles();
                                }
                            }
                        }
                        // Runs whether or not UpdateResult was true, so results are processed on
                        // failure as well.
                        await ProcessGarageUpdateResults(true, garageUpdateResponse);
                    }
                }
            }
            if (SHARE_VEHICLE.Equals(action))
            {
                // The link is built from two constants around the registration, and the text names
                // make, model and registration.
                var shareNotesRequest = new ShareTextRequest
                {
                    Uri = GalveTor.Constants.VS_INITIAL_REPORT_GARAGE + _vdm.VehicleDetails.Registration + GalveTor.Constants.VS_GARAGE_SHARE,
                    Text = "GalveTor Initial Report for " + _vdm.VehicleDetails.Make + " " + _vdm.VehicleDetails.Model + " VRM: " + _vdm.VehicleDetails.Registration + "\n",
                    Subject = null,
                    Title = "GalveTor"
                };
                // The share request is not awaited, so the analytics event below is logged without
                // waiting for the share sheet.
                Share.RequestAsync(shareNotesRequest);

                GalveTor.Services.AnalyticsManager.RegisterEvent(this, GalveTor.Constants.ANALYTIC_EVENT_GARAGE_ACTION, new Dictionary<String, String> { { "Action", action } });
            }
            if (PLATE_TRANSFER.Equals(action))
            {
                // Check whether the user has premium
                if (await HasPremium())
                {
                    String theMakeOfThisVehicle;
                    String theMakeOfOtherVehicle;

                    Int32 numberOfCompatibleVehicles = 0;
                    foreach (VelmeVikModel vdm in Vehicles)
                    {
                        // Check vehicles with the same registration date and the same make
                        theMakeOfThisVehicle = _vdm.VehicleDetails.Make.Split(new char[] { ' ' })[0];
                        theMakeOfThisVehicle = theMakeOfThisVehicle.Split(new char[] { '-' })[0];
                        theMakeOfOtherVehicle = vdm.VehicleDetails.Make.Split(new char[] { ' ' })[0];
                        theMakeOfOtherVehicle = theMakeOfOtherVehicle.Split(new char[] { '-' })[0];
                        // A vehicle counts when its registration differs, the make keys and Year
                        // match, and the registration month and year match. A matching day only
                        // decides which branch adds the one; archived vehicles are included.
                        if (!vdm.VehicleDetails.Registration.Equals(_vdm.VehicleDetails.Registration) && vdm.VehicleDetails.DateOfRegistration.Day.Equals(_vdm.VehicleDetails.DateOfRegistration.Day) && vdm.VehicleDetails.DateOfRegistration.Month.Equals(_vdm.VehicleDetails.DateOfRegistration.Month) && vdm.VehicleDetails.DateOfRegistration.Year.Equals(_vdm.VehicleDetails.DateOfRegistration.Year) && theMakeOfOtherVehicle.Equals(theMakeOfThisVehicle) && vdm.VehicleDetails.Year.Equals(_vdm.VehicleDetails.Year))
                        {
                            numberOfCompatibleVehicles++;
                        }
                        // Also, check if the reg. dates and year do not match. The storing system may have a date in it's reporting as a placeholder which switches over to the real dates after a first MOT test was passed.
                        else if (!vdm.VehicleDetails.Registration.Equals(_vdm.VehicleDetails.Registration) && vdm.VehicleDetails.DateOfRegistration.Month.Equals(_vdm.VehicleDetails.DateOfRegistration.Month) && vdm.VehicleDetails.DateOfRegistration.Year.Equals(_vdm.VehicleDetails.DateOfRegistration.Year) && theMakeOfOtherVehicle.Equals(theMakeOfThisVehicle) && vdm.VehicleDetails.Year.Equals(_vdm.VehicleDetails.Year))
                        {
                            numberOfCompatibleVehicles++;
                        }
                    }
                    if (numberOfCompatibleVehicles > 0)
                    {

                        GalveTor.Services.AnalyticsManager.RegisterEvent(typeof(Utility), GalveTor.Constants.ANALYTIC_EVENT_SHOW_POPUP, new Dictionary<String, String> { { "Popup", "PlateTransferPopup" } });
                        // The popup receives the whole collection so the user can choose the
                        // target vehicle.
                        PlateTransferPopup popup = new PlateTransferPopup(_vdm, Vehicles);
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, false);

                        // The popup's closed task returns a bool; only true triggers a garage
                        // refresh, which runs without the auto-update flag.
                        if (await popup.PopupClosedTask)
                        {
                            await RefreshGarageInternal(null, null, false);
                        }

                    }
                    else
                    {
                        await DisplayAlertPopup("GalveTor", "There are no compatible vehicles to copy data to.\n\nPlease ensure the vehicle that has had a plate change is saved in your garage with the old number plate and new number plate.", "OK", null, null);
                    }
                }
                else
                {
                    await DisplayPremiumDetails(GalveTor.Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_SWIPE_PLATE_XFER);
                }
            }
            if (VIEW_VEHICLE_NOTES.Equals(action))
            {
                // Check whether the user has premium
                if (await HasPremium())
                {
                    // The length is checked directly, so FreeText is expected to be non-null here.
                    if (_vdm.PVD.UsefulInfo.FreeText.Length > 0)
                    {
                        VehicleNotesPopup popup = new VehicleNotesPopup(_vdm);

                        // The push is passed as a callback to Utility.DisplayPopup along with the
                        // popup type and name, rather than being pushed here.
                        await Utility.DisplayPopup(popup, typeof(VehicleNotesPopup), "VehicleNotesPopup",
                            async () =>
                            {
                                await PopupNavigation.Instance.PushAsync(popup, false);
                            }
                        );
                    }
                    else
                    {
                        await DisplayAlertPopup("GalveTor", "This vehicle has no free text notes to view.\n\nAdd free text notes via the My Notes page.", "OK", null, null);
                    }
                }
                else
                {
                    await DisplayPremiumDetails(GalveTor.Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_SWIPE_NOTES);
                }
            }
        }

        /*
         * Filter garage list
         */
        private void SetFilterToDisplayBasedOnSearch(TextChangedEventArgs e)
        {
            // The lambda captures e, so the filter keeps using this search text until another
            // filter replaces it. Registration is compared as stored against the upper-cased text,
            // while nickname, model and make are upper-cased on both sides. Empty text matches
            // every unarchived vehicle, because Contains of an empty string is true.
            GarageList.DataSource.Filter = (o) =>
            {
                VelmeVikModel vdm = (VelmeVikModel)o;
                return (
                    (!vdm.PVD.Archived)
                    &&
                    (
                        vdm.VehicleDetails.Registration.Contains(e.NewTextValue.ToUpper())
                        || vdm.PVD.Nickname.ToUpper().Contains(e.NewTextValue.ToUpper())
                        || vdm.VehicleDetails.Model.ToUpper().Contains(e.NewTextValue.ToUpper())
                        || vdm.VehicleDetails.Make.ToUpper().Contains(e.NewTextValue.ToUpper())
                    )
                );
            };
            // Assigning Filter alone does not re-evaluate the rows; RefreshFilter applies it to
            // the list again.
            GarageList.DataSource.RefreshFilter();
        }

        private void DisplayNonArchivedVehiclesOnly()
        {
            // The default filter shows only unarchived vehicles. It is applied in the constructor
            // and is the one that removes a vehicle from view once it is archived.
            GarageList.DataSource.Filter = (o) =>
            {
                VelmeVikModel vdm = (VelmeVikModel)o;
                return ((!vdm.PVD.Archived));
            };

            GarageList.DataSource.RefreshFilter();
        }

    }
}
