/*
 * Shows the user's archived vehicles in a Syncfusion list and lets them open details, manage a
 * vehicle photo, unarchive, refresh Tax and MOT, share, read notes, delete, and reorder by drag.
 * The constructor fills Vehicles once with the archived models from VelmeVikService, and a
 * CollectionChanged handler refreshes the count-based display flags whenever that list changes.
 * Each bound command receives a registration string and resolves it to a model through GetVdmByReg
 * before acting. Navigation, spinners, toasts and archive changes are announced through hub events
 * rather than direct page calls. Sorting swaps item templates, and on finish it publishes the
 * list's on-screen order in an ArchiveEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Windows.Input;
using GalveTor.Models.Entities;
using GalveTor.Popups;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;

namespace GalveTor
{
    public partial class ArchivePage : BaseContentPage
    {
        /// <summary>
        /// These commands are bound from XAML, and each receives the row's registration string as
        /// its parameter; they become reachable once BindingContext is set at the end of the
        /// constructor.
        /// </summary>
        public ICommand TapPhoto { get; protected set; }
        public ICommand TapListItem { get; protected set; }
        public ICommand TapReminderTabs { get; protected set; }
        public ICommand ContextMenuMore { get; protected set; }
        public ICommand ContextMenuDelete { get; protected set; }
        public ICommand SellVehicleCommand { get; protected set; }

        /// <summary>
        /// Holds only the vehicles whose PVD.Archived flag was true at construction, and shrinks on
        /// unarchive, on delete, or when a ToggleVehicleInGarageEvent reports removal. The
        /// CollectionChanged handler is attached to this first instance, so assigning a new
        /// collection through the setter leaves the new one without that handler.
        /// </summary>
        private RangeObservableCollection<VelmeVikModel> _Vehicles = new RangeObservableCollection<VelmeVikModel>();
        public RangeObservableCollection<VelmeVikModel> Vehicles
        {
            get
            {
                return _Vehicles;
            }
            set
            {
                SetField(ref _Vehicles, value);
            }
        }

        /// <summary>
        /// DisplayActionSheet returns the chosen label text, and DisplayVehicleActionSheet compares
        /// it with these constants to pick a branch, so each label serves as both display text and
        /// match key.
        /// </summary>
        private const string DELETE_VEHICLE = "Delete";
        private const string ADD_NICKNAME = "Add Nickname";
        private const string UNARCHIVE_VEHICLE = "Unarchive Vehicle";
        private const string UPDATE_VEHICLE = "Update Tax & MOT";
        private const string SHARE_VEHICLE = "Share Vehicle";
        private const string VIEW_VEHICLE_NOTES = "View Free Text Notes";
        private const string CONTEXT_ACTIONS_CANCEL = "Cancel";

        /// <summary>
        /// Although it has the same text as DELETE_VEHICLE, this label appears only in the photo
        /// sheet, where it is passed as the destructive button.
        /// </summary>
        private const string DELETE_IMAGE = "Delete";
        private const string VIEW_IMAGE = "View Image";
        private const string SELECT_IMAGE = "Select Image";
        private const string TAKE_PHOTO = "Take Photo";

        /// <summary>
        /// Recounted on every read, not cached; the CollectionChanged handler raises its change
        /// notice. For example, two archived vehicles give a count of 2, so this returns true.
        /// </summary>
        public bool DisplayData
        {
            get
            {
                int ArchivedCount = Vehicles.Where(i => i.PVD.Archived == true).ToList().Count;
                return ArchivedCount > 0;
            }
        }

        /// <summary>
        /// The inverse of DisplayData: it is true only when no item has Archived set, for example
        /// after the last archived vehicle is unarchived or deleted.
        /// </summary>
        public bool DisplayWarningMessage
        {
            get
            {
                int ArchivedCount = Vehicles.Where(i => i.PVD.Archived == true).ToList().Count;
                return ArchivedCount == 0;
            }
        }

        /// <summary>
        /// Read from the user settings once, when the page is created; a later change to GarageView
        /// reaches this page only if the setter is called.
        /// </summary>
        private bool _ExpandedView = UserSettingsService.Instance.UserSettings.GarageView == UserSettingsModel.GarageViewEnum.Expanded;
        public bool ExpandedView
        {
            get
            {
                return _ExpandedView;
            }
            set
            {
                SetField(ref _ExpandedView, value);
            }
        }

        /// <summary>
        /// Toggled by HandleSortTapped and cleared by FinishedSorting. While it is true,
        /// ListView_ItemTapped ignores taps.
        /// </summary>
        private bool _IsSorting = false;
        public bool IsSorting
        {
            get
            {
                return _IsSorting;
            }
            set
            {
                SetField(ref _IsSorting, value);
            }
        }

        /// <summary>
        /// The getter ignores the backing field and recounts instead. One archived vehicle gives a
        /// count of 1, so the result is false; two give true. The setter still raises a
        /// notification, but later reads come from the count.
        /// </summary>
        private bool _EnableSortButton = false;
        public bool EnableSortButton
        {
            get
            {
                int ArchivedCount = Vehicles.Where(i => i.PVD.Archived == true).ToList().Count;
                return ArchivedCount > 1;
            } 
            set
            {
                SetField(ref _EnableSortButton, value);
            }
        }

        /// <summary>
        /// Written only by ArchiveList_SwipeStarted: 27 when a vehicle with custom reminders is
        /// swiped on a narrow phone or an idiom other than phone or tablet, and 0 on tablets or
        /// when there are no reminders.
        /// </summary>
        private double _CustomReminderColumnWidth = 0;
        public double CustomReminderColumnWidth
        {
            get
            {
                return _CustomReminderColumnWidth;
            }
            set
            {
                SetField(ref _CustomReminderColumnWidth, value);
            }
        }

        /// <summary>
        /// 10 is the resting radius. Swipe start may set it to 0, and ArchiveList_SwipeReset
        /// restores 10.
        /// </summary>
        private double _ListViewCornerRadius = 10;
        public double ListViewCornerRadius
        {
            get
            {
                return _ListViewCornerRadius;
            }
            set
            {
                SetField(ref _ListViewCornerRadius, value);
            }
        }

        /// <summary>
        /// ArchiveList_SwipeReset restores this same hex colour, so the two values must stay in
        /// step.
        /// </summary>
        private Color _SwipeBackgroundColour = Color.FromHex("#edeff0");
        public Color SwipeBackgroundColour
        {
            get
            {
                return _SwipeBackgroundColour;
            }
            set
            {
                SetField(ref _SwipeBackgroundColour, value);
            }
        }

        /// <summary>
        /// Used by IsGarageUpdateDisabled to fetch the startup response before an individual
        /// update.
        /// </summary>
        public SimpleService simpleService = new SimpleService();
        /// <summary>
        /// Overwritten by each Update Tax &amp; MOT action with the result from
        /// UpdateIndividualVehicle, then passed to ProcessGarageUpdateResults.
        /// </summary>
        private GarageUpdateResponse garageUpdateResponse = new GarageUpdateResponse();

        /// <summary>
        /// Set to true in ListViewSwiping and ArchiveList_SwipeStarted, and to false in
        /// ArchiveList_SwipeReset.
        /// </summary>
        private bool IsSwiping;
        /// <summary>
        /// Guards TapPhoto against re-entry: a second tap while the photo action sheet or photo
        /// flow is still open returns at once.
        /// </summary>
        private bool ManagingVehicleImage;

        /// <summary>
        /// The order matters. Commands are created first, InitializeComponent then builds
        /// ArchiveList, so the list setup and event hooks must come after it, and BindingContext is
        /// assigned last, once the commands and seeded data exist.
        /// </summary>
        public ArchivePage()
        {
            // Only Android gets a title here.
            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                Title = "My Garage";
            }

            TapListItem = new Command<string>(reg =>
            {
                ViewVehicleDetails(reg, ShowPageEvent.TabbedPageTypeEnum.VehicleDetailsPage);
            });

            // The flow is awaited so that ManagingVehicleImage stays true for its whole length.
            // ManageVehicleImage catches its own exceptions, so the flag is also reset after a
            // failure.
            TapPhoto = new Command<string>(async reg =>
            {
                if (ManagingVehicleImage == true)
                {
                    return;
                }

                ManagingVehicleImage = true;

                await ManageVehicleImage(reg); //We use Async/Await here as we want the Primary Photo to be displayed - hence not "Fire and Forget" as per the other Actions.

                ManagingVehicleImage = false;
            });

            TapReminderTabs = new Command<string>(reg =>
            {
                ViewVehicleDetails(reg, ShowPageEvent.TabbedPageTypeEnum.ServicesPage, "Reminders");
            });

            ContextMenuMore = new Command<string>(reg =>
            {
                DisplayVehicleActionSheet(reg);
            });

            // Starts copying the registration to the clipboard without awaiting it, shows a toast
            // naming it, then opens Constants.AF_WBAC_URL through Utility.ViewURL.
            SellVehicleCommand = new Command<string>(async reg =>
            {
                Clipboard.SetTextAsync(reg);
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, reg + " copied to clipboard"));
                await Utility.ViewURL(Constants.AF_WBAC_URL, true);
            });

            ContextMenuDelete = new Command<string>(reg =>
            {
                DisplayDeleteVehicleDialogue(reg);
            });

            InitializeComponent();
            // The DataTemplate wraps LoadDataTemplate, so the right-swipe view is produced by
            // calling that method whenever the list needs one.
            ArchiveList.RightSwipeTemplate = new DataTemplate(LoadDataTemplate);

            // Keeps this list in step when a vehicle is taken out of the garage elsewhere in the
            // app.
            hub.Subscribe<ToggleVehicleInGarageEvent>(this, LocalHandleToggleVehicleInGarageEvent);

             /*
              * Use a Notify Collection here to check if there are any archvied vehicles.
              * Taking this approach helps when the user archives a vehicle on the garage 
              * oage or unarchives a vehicle on the archive page.
            */

            Vehicles.CollectionChanged += ((sender, e) =>
            {
                // Each add, remove, replace or move raises change notices for the three derived
                // properties, so their bindings re-read the archived count.
                OnPropertyChanged("DisplayData");
                OnPropertyChanged("EnableSortButton");
                OnPropertyChanged("DisplayWarningMessage");
            });

            //Populate the Archive List with any Archived Vehicles
            Vehicles.AddRange(VelmeVikService.Instance.Vehicles.Where(i => i.PVD.Archived == true).ToList());

            ArchiveList.DragDropController.UpdateSource = true;  //Work Around for onDrop method not being called

            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                // The handler is attached only on Android, and it skips navigation while sort mode
                // is on.
                this.ArchiveList.ItemTapped += ListView_ItemTapped;  //Syncfusion bug in where list Item Tapped does not work
            }

            this.ArchiveList.Swiping += ListViewSwiping;

            BindingContext = this;
        }

        /// <summary>
        /// Only removals are handled; a vehicle entering the garage is not added here. Removing a
        /// model that is not in the list leaves the collection unchanged.
        /// </summary>
        private void LocalHandleToggleVehicleInGarageEvent(ToggleVehicleInGarageEvent toggleVehicleInGarageEvent)
        {
            if (!toggleVehicleInGarageEvent.IsInGarage)
            {
                Vehicles.Remove(toggleVehicleInGarageEvent.Vdm);
            }
        }

        /// <summary>
        /// Any swipe not to the right sets SwipeOffset to 182, the width revealed for the swipe
        /// template.
        /// </summary>
        private void ListViewSwiping(object sender, Syncfusion.ListView.XForms.SwipingEventArgs e)
        {
            IsSwiping = true;

            if (!e.SwipeDirection.Equals(Syncfusion.ListView.XForms.SwipeDirection.Right))
            {
                ArchiveList.SwipeOffset = 182;
            }
        }

        /// <summary>
        /// Matches on exact, case-sensitive equality of Registration and returns null when nothing
        /// matches; every caller checks for null before acting.
        /// </summary>
        private VelmeVikModel GetVdmByReg(string reg)
        {
            VelmeVikModel _Vdm = Vehicles.FirstOrDefault(vdm => vdm.VehicleDetails.Registration.Equals(reg));
            return _Vdm;
        }

        /// <summary>
        /// Closes any open swipe first, then asks for confirmation on the main thread. On Yes, it
        /// awaits the service removal before removing the model locally, so the local list never
        /// drops a vehicle the service still holds.
        /// </summary>
        private void DisplayDeleteVehicleDialogue(string reg)
        {
            VelmeVikModel _Vdm = GetVdmByReg(reg);

            if (_Vdm != null)
            {
                ArchiveList.ResetSwipe(true);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlertPopup(_Vdm.VehicleDetails.Make + " " + _Vdm.VehicleDetails.Registration,
                    "Delete vehicle from Archive?\n\nThis action will delete any purchases, notifications and notes associated to this vehicle", "Yes", CONTEXT_ACTIONS_CANCEL ))
                    {
                        AnalyticsManager.RegisterEvent(this, 
                            Constants.ANALYTIC_EVENT_ARCHIVE_ACTION, 
                            new Dictionary<string, string> { { "Action", "Delete" } });

                        await VelmeVikService.Instance.ToggleVehicleInGarage(_Vdm); //Remove Archived Vehicle from VDS
                        Vehicles.Remove(_Vdm); //Remove Vehicle of List
                    }
                });
            }
        }

        /// <summary>
        /// Stores the model as VelmeVikService.LastVdm and shows a spinner. It then publishes the
        /// page switch before the details event, which carries the optional action text, for
        /// example "Reminders" or "Nickname". An unknown registration does nothing.
        /// </summary>
        private void ViewVehicleDetails(string reg, ShowPageEvent.TabbedPageTypeEnum page, string action = null)
        {
            VelmeVikModel _Vdm = GetVdmByReg(reg);

            if (_Vdm != null)
            {
                VelmeVikService.Instance.LastVdm = _Vdm;
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading..."));

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(1); //Allows spinner to be shown before ViewVehicleDetailsEvent, which is heavier in CPU
                    hub.Publish(new ShowPageEvent(ShowPageEvent.PageTypeEnum.TabbedViewPage, page));
                    hub.Publish(new ViewVehicleDetailsEvent(_Vdm, action));
                });
            }
        }

        private void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (IsSorting == false)
            {
                // The cast assumes every list item is a VelmeVikModel, as the seeded Vehicles
                // collection holds.
                ViewVehicleDetails(((VelmeVikModel)e.ItemData).VehicleDetails.Registration, ShowPageEvent.TabbedPageTypeEnum.VehicleDetailsPage);
            }
        }

        /// <summary>
        /// Resolves the model, closes the swipe, shows the options sheet, and branches on the
        /// returned label. A null result, as from dismissing the sheet, is handled like Cancel and
        /// only logs analytics.
        /// </summary>
        private async void DisplayVehicleActionSheet(string reg)
        {
            VelmeVikModel _Vdm = GetVdmByReg(reg);

            if (_Vdm != null)
            {
                ArchiveList.ResetSwipe(true);

                string action = await DisplayActionSheet("Vehicle Options", CONTEXT_ACTIONS_CANCEL, null, new string[] { UPDATE_VEHICLE, ADD_NICKNAME, UNARCHIVE_VEHICLE, SHARE_VEHICLE, VIEW_VEHICLE_NOTES });

                if (action == null || CONTEXT_ACTIONS_CANCEL.Equals(action))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_ARCHIVE_ACTION, new Dictionary<string, string> { { "Action", "Cancelled" } });
                    return;
                }
                else if (ADD_NICKNAME.Equals(action))
                {
                    // Adding a nickname reuses the details navigation, opening the services tab
                    // with the action "Nickname".
                    ViewVehicleDetails(_Vdm.VehicleDetails.Registration, ShowPageEvent.TabbedPageTypeEnum.ServicesPage, "Nickname");
                }
                else if (UNARCHIVE_VEHICLE.Equals(action))
                {
                    if (await DisplayAlertPopup("GalveTor", "Do you want to re-add this vehicle to your garage?", "Yes", CONTEXT_ACTIONS_CANCEL))
                    {
                        AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_ARCHIVE_ACTION, new Dictionary<string, string> { { "Action", action } });

                        // Unarchiving runs in this order: clear the flag, move the vehicle to the
                        // end of the service list, remove it locally, then publish ArchiveEvent.
                        // With five service vehicles and this one at index 1, the call is Move(1,
                        // 4).
                        _Vdm.PVD.Archived = false; //Update Archive Flag
                        VelmeVikService.Instance.Vehicles.Move(VelmeVikService.Instance.Vehicles.IndexOf(_Vdm), VelmeVikService.Instance.Vehicles.Count - 1); //Move to end of VDS List
                        Vehicles.Remove(_Vdm); //Remove Vehicle of List
                        hub.Publish(new ArchiveEvent(false, null));
                    }
                }
                else if (UPDATE_VEHICLE.Equals(action))
                {
                    // An update needs both a network connection and a server that has not disabled
                    // garage refresh; each helper shows its own alert when it blocks the update.
                    if (await HasNetworkConnection())
                    {
                        if (!await IsGarageUpdateDisabled())
                        {
                            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Updating MOT & Tax\nfor " + _Vdm.VehicleDetails.Registration));
                            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_ARCHIVE_ACTION, new Dictionary<string, string> { { "Action", action } });

                            garageUpdateResponse = await VelmeVikService.Instance.UpdateIndividualVehicle(_Vdm, true);
                            // Replaces the row with the model the service now holds for this
                            // registration, so the list shows the refreshed data. This relies on
                            // _Vdm still being in Vehicles at that point.
                            Vehicles[Vehicles.IndexOf(_Vdm)] = VelmeVikService.Instance.GetVdm(_Vdm.VehicleDetails.Registration);

                            // Passing true selects the single-vehicle wording in
                            // ProcessGarageUpdateResults.
                            await ProcessGarageUpdateResults(true, garageUpdateResponse);
                        }
                    }
                }
                else if (SHARE_VEHICLE.Equals(action))
                {
                    // The URI is built by concatenating the garage report prefix, the registration
                    // and the archive share suffix.
                    ShareTextRequest shareTextRequest = new ShareTextRequest()
                    {
                        Uri = Constants.VS_INITIAL_REPORT_GARAGE + _Vdm.VehicleDetails.Registration + Constants.VS_ARCHIVE_SHARE,
                        Text = "GalveTor Initial Report for " + _Vdm.VehicleDetails.Make + " " + _Vdm.VehicleDetails.Model + " VRM: " + _Vdm.VehicleDetails.Registration + "\n",
                        Subject = null,
                        Title = "GalveTor"
                    };

                    // Not awaited, so the analytics event below is logged as soon as the share
                    // sheet is requested, whatever the user then does.
                    Share.RequestAsync(shareTextRequest);

                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_ARCHIVE_ACTION, new Dictionary<string, string> { { "Action", action } });
                }
                else if (VIEW_VEHICLE_NOTES.Equals(action))
                {
                    // Only a non-empty FreeText opens the notes popup; empty notes produce an
                    // alert pointing to the My Notes page.
                    if (_Vdm.PVD.UsefulInfo.FreeText.Length > 0)
                    {
                        VehicleNotesPopup popup = new VehicleNotesPopup(_Vdm);

                        await Utility.DisplayPopup(popup, typeof(VehicleNotesPopup), "VehicleNotesPopup", async () => await PopupNavigation.Instance.PushAsync(popup, false));
                    }
                    else
                    { 
                        await DisplayAlertPopup("GalveTor", "This vehicle has no free text notes to view\n\nAdd free text notes via the My Notes page", "OK");
                    }
                }
            }
        }

        /// <summary>
        /// Leaving the page always ends sort mode and closes any open swipe. FinishedSorting
        /// publishes the current order even when sorting was not active.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            FinishedSorting();
            ArchiveList.ResetSwipe(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Display results from the background VDS update process
        /// </summary>
        /// <param name="garageUpdateResponse"></param>
        /// <returns></returns>
        private async Task ProcessGarageUpdateResults(bool singleRefresh, GarageUpdateResponse garageUpdateResponse)
        {
            // Dismisses the spinner shown by the Update action before any alert. Then: a failure
            // count of 3 gives "3 vehicles failed to update"; a count of 1 with singleRefresh
            // shows only the server message; 0 shows the success text.
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));

            if (garageUpdateResponse.NumberofFailedVehicleUpdates > 0)
            {
                if (garageUpdateResponse.NumberofFailedVehicleUpdates == 1)
                {
                    if (singleRefresh)
                    {
                        await DisplayAlertPopup("GalveTor", garageUpdateResponse.ServerMessage, "OK");
                    }
                    else
                    {
                        await DisplayAlertPopup("GalveTor", "1 vehicle failed to update with the following message:\n\n" + garageUpdateResponse.ServerMessage, "OK");
                    }
                }
                else
                {
                    await DisplayAlertPopup("GalveTor", garageUpdateResponse.NumberofFailedVehicleUpdates.ToString() + " vehicles failed to update", "OK");
                }
            }
            else
            {
                if (singleRefresh)
                {
                    await DisplayAlertPopup("GalveTor", "Vehicle Updated", "OK");
                }
                else
                {
                    await DisplayAlertPopup("GalveTor", "Archive Vehicles Updated", "OK");
                }
            }

        }

        public void SetRowHeight(int _height)
        {
            // Sets the new row height, then refreshes the list items so they are laid out at that
            // height.
            ArchiveList.ItemSize = _height;
            ArchiveList.RefreshListViewItem(-1, -1, false);
        }

        private void HandleSortTapped(object sender, EventArgs e)
        {
            // Entering sort mode switches to SortTemplate, turns off swiping, lets a drag start on
            // hold, and colours the button red. Leaving resets the garage sort setting to NO_SORT
            // before FinishedSorting restores normal mode.
            IsSorting = !IsSorting;

            if (IsSorting == true)
            {
                ArchiveList.ItemTemplate =  SortTemplate;
                ArchiveList.AllowSwiping = false;  //Work Around - SfList swiping in this view does not kill drag right
                ArchiveList.DragStartMode = DragStartMode.OnHold;
                SortButton.TextColor = (Color)Application.Current.Resources["StatusRed"];

                return;
            }


            UserSettingsService.Instance.SetGarageSort(UserSettingsModel.GarageSortEnum.NO_SORT);
            FinishedSorting();
        }

        /// <summary>
        /// Restores the normal template, swiping, drag mode and button colour, then publishes an
        /// ArchiveEvent whose archivedVehiclesList is a new collection copied from the list.
        /// </summary>
        private void FinishedSorting()
        {
            IsSorting = false;
            ArchiveList.ItemTemplate = BaseTemplate;
            ArchiveList.AllowSwiping = true;
            ArchiveList.DragStartMode = DragStartMode.None;
            SortButton.TextColor = Color.Black;

            ArchiveEvent archiveEvent = new ArchiveEvent(false, null);

            archiveEvent.archivedVehiclesList = new RangeObservableCollection<VelmeVikModel>();

            // DisplayItems is read rather than Vehicles so that the published list follows the
            // on-screen order after drag reordering.
            foreach (VelmeVikModel vdm in ArchiveList.DataSource.DisplayItems)
            {
                archiveEvent.archivedVehiclesList.Add(vdm);
            }

            hub.Publish(archiveEvent);
        }

        /// <summary>
        /// Display a message to the user if garage updates have been disabled
        /// </summary>
        /// <returns></returns>
        private async Task<bool> IsGarageUpdateDisabled()
        {
            // Returns true, blocking the update, in two cases: the server reports garage refresh
            // disabled, and its message is shown; or the response is null or unsuccessful, and the
            // connection error is shown. Only a successful response without the flag returns
            // false.
            bool ReturnVal = false;

            StartupResponse startupResponse = await simpleService.GetStartupResponse(true, false);

            if (startupResponse != null && startupResponse.Success)
            {
                if (startupResponse.DisabledGarageRefresh)
                {
                    await DisplayAlertPopup("GalveTor", startupResponse.DisabledGarageRefreshMessage, "OK");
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

        #region PhotoManagement

        /// <summary>
        /// Everything runs inside try, so any exception is logged and the user is offered email
        /// support instead of the flow failing silently.
        /// </summary>
        private async Task ManageVehicleImage(string reg)
        {
            try
            {
                VelmeVikModel _Vdm = GetVdmByReg(reg);

                if (_Vdm != null)
                {
                    string action = "";

                    // Delete and View are offered only when FirstPhoto exists and HasPhoto is
                    // true; a null FirstPhoto or one without a photo offers only Select and Take.
                    if (_Vdm.PVD.FirstPhoto != null)
                    {
                        if (_Vdm.PVD.FirstPhoto.HasPhoto)
                        {
                            action = await DisplayActionSheet("Make a selection", CONTEXT_ACTIONS_CANCEL, DELETE_IMAGE, new string[] { VIEW_IMAGE, SELECT_IMAGE, TAKE_PHOTO });
                        }
                        else
                        {
                            action = await DisplayActionSheet("Make a selection", CONTEXT_ACTIONS_CANCEL, null, new string[] { SELECT_IMAGE, TAKE_PHOTO });
                        }
                    }
                    else
                    {
                        action = await DisplayActionSheet("Make a selection", CONTEXT_ACTIONS_CANCEL, null, new string[] { SELECT_IMAGE, TAKE_PHOTO });
                    }

                    // A null action, from dismissing the sheet, is treated the same as Cancel.
                    if (action == null || CONTEXT_ACTIONS_CANCEL.Equals(action))
                    {
                        AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_ARCHIVE_PHOTO, new Dictionary<string, string> { { "What", "Cancelled" } });
                        return;
                    }

                    else if (action.Equals(DELETE_IMAGE))
                    {
                        if (await DisplayAlertPopup("Delete Photo", "Are you sure you want to delete this photo?", "OK", CONTEXT_ACTIONS_CANCEL))
                        {
                            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_ARCHIVE_PHOTO, new Dictionary<string, string> { { "What", "Deleted" } });
                            // The photo file is deleted only after the second confirmation returns
                            // true.
                            await PhotoService.DeletePhotoFile(_Vdm);
                        }
                    }

                    else if (action.Equals(SELECT_IMAGE))
                    {
                        // The first argument is false for picking an existing image and true for
                        // the camera; the success flag is logged and ErrorMessage is shown on
                        // failure.
                        PhotoResult _PhotoResult = await PhotoService.ManageVdmPhoto(false, _Vdm);
                        AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_ARCHIVE_PHOTO, new Dictionary<string, string> { { "What", "Select Photo Success:" + _PhotoResult.Success.ToString() } });
                        if (!_PhotoResult.Success)
                        {
                            await DisplayAlertPopup("GalveTor", _PhotoResult.ErrorMessage, "OK");
                        }
                    }

                    else if (action.Equals(TAKE_PHOTO))
                    {
                        PhotoResult _PhotoResult = await PhotoService.ManageVdmPhoto(true, _Vdm);
                        AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_ARCHIVE_PHOTO, new Dictionary<string, string> { { "What", "Take Photo Success:" + _PhotoResult.Success.ToString() } });
                        if (!_PhotoResult.Success)
                        {
                            await DisplayAlertPopup("GalveTor", _PhotoResult.ErrorMessage, "OK");
                        }
                    }

                    else if (action.Equals(VIEW_IMAGE))
                    {
                        ViewImagePopup popup = new ViewImagePopup(_Vdm);

                        // The view popup is pushed through Utility.DisplayPopup under its type and
                        // name.
                        await Utility.DisplayPopup(popup, typeof(ViewImagePopup), "ViewImagePopup", async () => await PopupNavigation.Instance.PushAsync(popup, false));
                    }
                }
            }
            catch (Exception exception)
            {
                // Logs the exception against the image placeholder summary before showing the
                // support alert, which includes the exception message.
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_SERVICES_IMAGE_PLACEHOLDER_CLICKED_,
                   this, exception);

                AlertSendEmail("GalveTor",
                "Sorry, an error occurred\n\nPlease email us if you need support",
                "Caught Exception",
                "ArchivePage.ManageVehicleImage()\n\n"
                + exception.Message,
                true);
            }
        }

        #endregion

        private void ArchiveList_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            // Custom reminder dates affect the layout here. If any of the eight dates is set, a
            // phone whose MainDisplayInfo.Width is below 750 (720, for example) gets column 27,
            // radius 0 and a white background. A phone at 750 or wider keeps its current values, a
            // tablet gets 0, and any other idiom gets the narrow settings. With no dates set, the
            // column is 0.
            IsSwiping = true;

            if (e != null)
            {
                if (e.ItemData is VelmeVikModel)
                {
                    if (((VelmeVikModel)e.ItemData).PVD.CustomReminderData.CustomReminderDueDate1 != null ||
                          ((VelmeVikModel)e.ItemData).PVD.CustomReminderData.CustomReminderDueDate2 != null ||
                          ((VelmeVikModel)e.ItemData).PVD.CustomReminderData.CustomReminderDueDate3 != null ||
                          ((VelmeVikModel)e.ItemData).PVD.CustomReminderData.CustomReminderDueDate4 != null ||
                          ((VelmeVikModel)e.ItemData).PVD.CustomReminderData.CustomReminderDueDate5 != null ||
                          ((VelmeVikModel)e.ItemData).PVD.CustomReminderData.CustomReminderDueDate6 != null ||
                          ((VelmeVikModel)e.ItemData).PVD.CustomReminderData.CustomReminderDueDate7 != null ||
                          ((VelmeVikModel)e.ItemData).PVD.CustomReminderData.CustomReminderDueDate8 != null)
                    {
                        var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;

                        var width = mainDisplayInfo.Width;

                        //Reduce the width of the column to allow space for the additional reminders.

                        if (Device.Idiom == TargetIdiom.Phone)
                        {
                            if (width < 750)
                            {
                                CustomReminderColumnWidth = 27;
                                ListViewCornerRadius = 0;
                                SwipeBackgroundColour = Color.White;
                            }
                        }
                        else if (Device.Idiom == TargetIdiom.Tablet)
                        {
                            CustomReminderColumnWidth = 0;
                        }
                        else
                        {
                            CustomReminderColumnWidth = 27;
                            ListViewCornerRadius = 0;
                            SwipeBackgroundColour = Color.White;
                        }
                    }
                    else
                    {
                        CustomReminderColumnWidth = 0;
                    }
                }
            }
        }

        private void ArchiveList_SwipeReset(object sender, ResetSwipeEventArgs e)
        {
            // Restores the resting radius and colour but not CustomReminderColumnWidth, which
            // keeps its value until the next swipe starts.
            IsSwiping = false;

            ListViewCornerRadius = 10;
            SwipeBackgroundColour = Color.FromHex("#edeff0");
        }
    }
}
