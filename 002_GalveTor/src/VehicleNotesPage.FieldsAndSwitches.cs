/*
 * Holds the bindable properties of the vehicle notes page. The page is its own BindingContext, and
 * these properties drive visibility, icons and editing state. The constructor subscribes to hub
 * events for vehicle selection, garage toggling and premium purchase changes. A
 * ViewVehicleDetailsEvent replaces Vdm and calls RefreshPage. RefreshPage clears PvdDetailsLoaded,
 * loads stored dates into switches and date pickers, sets the flag again and raises notifications
 * for the computed properties. The SwitchToggled handlers change Vdm.PVD only while
 * PvdDetailsLoaded is true, so loading controls from storage does not overwrite data. Premium
 * status decides which reminders are loaded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Ninject;
using GalveTor.Services;
using Plugin.DeviceInfo;
using FFImageLoading.Forms;
using GalveTor.CustomRenderers;

namespace GalveTor
{
    public partial class VehicleNotesPage : BaseContentPage
    {
        #region Bindable Fields
        /// <summary>
        /// Set in the constructor. The command ignores taps while an image operation is already
        /// running.
        /// </summary>
        public ICommand TapPhoto { get; protected set; }
        /// <summary>
        /// The getter is computed from garage membership and never reads the backing field, so the
        /// setter only stores a value and raises a notification. RefreshPage raises the change for
        /// this property directly. DisplayServices, DisplayNotes, DisplayNotesPlaceholder,
        /// DisplayPadlock and ImageWidth follow the same pattern.
        /// </summary>
        public bool DisplayWarningMessage
        {
            get { return !VelmeVikService.Instance.IsInGarage(Vdm); }
            set { SetField(ref _DisplayWarningMessage, value); }
        }
        public bool DisplayServices
        {
            get { return VelmeVikService.Instance.IsInGarage(Vdm); }
            set { SetField(ref _DisplayServices, value); }
        }
        /// <summary>
        /// False while SwitchPurchased is on and true while it is off. EditSave and
        /// SwitchToggledPurchased set it, and Handle_Tapped_Finance_Edit reads it.
        /// </summary>
        public bool CanEditPurchaseDetails
        {
            get { return _CanEditPurchaseDetails; }
            set { SetField(ref _CanEditPurchaseDetails, value); }
        }
        public bool CanEditSoldDetails
        {
            get { return _CanEditSoldDetails; }
            set { SetField(ref _CanEditSoldDetails, value); }
        }
        /// <summary>
        /// Has no setter; the HasPremiumIap setter raises its change notification.
        /// </summary>
        public bool DisplayIapUpgradeInfo { get { return !HasPremiumIap; } }

        /// <summary>
        /// Set together with the height of row 8 of ReminderGrid: 40 when a cambelt date exists and
        /// 0 when it does not.
        /// </summary>
        public bool IsCambeltMileageVisible
        {
            get { return _IsCambeltMileageVisible; }
            set { SetField(ref _IsCambeltMileageVisible, value); }
        }

        /// <summary>
        /// Set together with the height of row 5 of ReminderGrid: 40 when a service date exists and
        /// 0 when it does not.
        /// </summary>
        public bool IsServiceMileageVisible
        {
            get { return _IsServiceMileageVisible; }
            set { SetField(ref _IsServiceMileageVisible, value); }
        }
        /// <summary>
        /// EditSave reads this to choose between locking and unlocking, and keeps it opposite to
        /// IsEditingDisabled.
        /// </summary>
        public bool IsEditingEnabled
        {
            get { return _IsEditingEnabled; }
            set { SetField(ref _IsEditingEnabled, value); }
        }
        /// <summary>
        /// Starts true, so the page opens locked.
        /// </summary>
        private bool _IsEditingDisabled = true;
        public bool IsEditingDisabled
        {
            get { return _IsEditingDisabled; }
            set
            {
                SetField(ref _IsEditingDisabled, value);
                // DisplayNotes and DisplayNotesPlaceholder are computed from this flag, so their
                // bindings are refreshed whenever it changes.
                OnPropertyChanged(nameof(DisplayNotes));
                OnPropertyChanged(nameof(DisplayNotesPlaceholder));
            }
        }
        // These bools are used for the Notes since I cannot find a way to trigger the placeholder
        public bool DisplayNotesPlaceholder
        {
            // FreeText must be non-null. The placeholder shows only when locked with empty notes,
            // and the notes text only when locked with notes. While editing, both are false.
            get { return IsEditingDisabled && Vdm.PVD.UsefulInfo.FreeText.Length == 0; }
            set { SetField(ref _DisplayNotesPlaceholder, value); }
        }
        public bool DisplayNotes
        {
            get { return IsEditingDisabled && Vdm.PVD.UsefulInfo.FreeText.Length > 0; }
            set { SetField(ref _DisplayNotes, value); }
        }
        // IAP
        public bool HasPremiumIap
        {
            get { return _HasPremiumIap; }
            set
            {
                // DisplayIapUpgradeInfo and DisplayPadlock are computed from this flag, so their
                // bindings are refreshed with it.
                SetField(ref _HasPremiumIap, value);
                OnPropertyChanged(nameof(DisplayIapUpgradeInfo));
                OnPropertyChanged(nameof(DisplayPadlock));
            }
        }
        public bool DisplayPadlock
        {
            // True only for a premium user viewing a vehicle that is in the garage.
            get { return HasPremiumIap && DisplayServices; }
            set { SetField(ref _DisplayPadlock, value); }
        }
        /// <summary>
        /// Toolbar icon for the locked state; PadlockOpen below marks the unlocked state.
        /// </summary>
        private readonly FontImageSource Padlocked = new FontImageSource { Glyph = "\uF30D", FontFamily = "FontAwesomeProSolid", Size = 25, Color = Color.Black };
        private readonly FontImageSource PadlockOpen = new FontImageSource { Glyph = "\uF3C2", FontFamily = "FontAwesomeProSolid", Size = 25, Color = Color.Black };
        /// <summary>
        /// Has zero size and a transparent colour. It fills the toolbar slot when the vehicle is
        /// not in the garage or premium is absent, so no padlock appears.
        /// </summary>
        private readonly FontImageSource EmptyIcon = new FontImageSource { Size = 0, Color = Color.Transparent };

        // Images
        public double ImageWidth
        {
            // Returns the main page's width once there is a main page, and 300 before then.
            // HandleViewVehicleDetailsEvent raises its change so image bindings pick up the
            // current width.
            get
            {
                if (Application.Current.MainPage != null)
                {
                    return Application.Current.MainPage.Width;
                }
                return 300;
            }
            set { SetField(ref _ImageWidth, value); }
        }


        /// <summary>
        /// Set only by the lock branch of EditSave, as a number formatted with N0.
        /// </summary>
        public string CalculatedInsuranceMileageLimit
        {
            get { return _CalculatedInsuranceMileageLimit; }
            set { SetField(ref _CalculatedInsuranceMileageLimit, value); }
        }

        public bool DisplayCalculatedInsuranceMileageLimit
        {
            get { return _DisplayCalculatedInsuranceMileageLimit; }
            set { SetField(ref _DisplayCalculatedInsuranceMileageLimit, value); }
        }

        // Loaded icon for vehicle type
        private string _VehicleTypeIcon = "\uF1B9";
        /// <summary>
        /// Starts with the default icon. RefreshPage resets it on each refresh and then applies any
        /// override for the vehicle type.
        /// </summary>
        public string VehicleTypeIcon
        {
            get { return _VehicleTypeIcon; }
            set { SetField(ref _VehicleTypeIcon, value); }
        }


        #endregion Bindable Fields

        /// <summary>
        /// The photo command is created before InitializeComponent so the XAML binding can find it.
        /// HasPremiumIap starts false, which keeps premium UI hidden until the async purchase check
        /// finishes, possibly after the constructor returns. BindingContext is set last.
        /// </summary>
        public VehicleNotesPage()
        {
            TapPhoto = new Command(async () =>
            {
                // Re-entry guard: a second tap while ManageVehicleImage is still running returns
                // at once.
                if (ManagingVehicleImage)
                {
                    return;
                }
                ManagingVehicleImage = true;
                await ManageVehicleImage();
                ManagingVehicleImage = false;
            });

            InitializeComponent();
            hub.Subscribe<ViewVehicleDetailsEvent>(this, HandleViewVehicleDetailsEvent);
            hub.Subscribe<ToggleVehicleInGarageEvent>(this, HandleToggleVehicleInGarageEventLocal);
            HasPremiumIap = false;
            hub.Subscribe<IapPremiumPurchaseChangeEvent>(this, IapPremiumPurchaseChangeEvent);
            CheckIapPremiumPurchased();
            BindingContext = this;
        }

        /// <summary>
        /// Async void, so callers do not wait for it. The purchase manager is resolved through the
        /// Ninject kernel, and the flag becomes true if it reports any premium purchase.
        /// </summary>
        private async void CheckIapPremiumPurchased()
        {
            HasPremiumIap = (await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager()).HasAnyPremium();
        }

        private void IapPremiumPurchaseChangeEvent(IapPremiumPurchaseChangeEvent iapPremiumPurchaseChangeEvent)
        {
            // The event's value replaces the flag directly, with no extra lookup.
            HasPremiumIap = iapPremiumPurchaseChangeEvent.PremiumIapIsPurchased;
        }

        private void HandleToggleVehicleInGarageEventLocal(ToggleVehicleInGarageEvent toggleVehicleInGarageEvent)
        {
            HandleToggleVehicleInGarageEvent(toggleVehicleInGarageEvent);
            // RefreshPage is posted to the main thread because it updates controls, so the hub can
            // deliver this event from any thread.
            Device.BeginInvokeOnMainThread(() => RefreshPage());
        }

        /// <summary>
        /// The event's data, when present, must be a string tag. With premium, "Nickname" unlocks
        /// the page and focuses the nickname entry. "Reminders" and "CustomReminders" scroll to
        /// their section for any user. The scroll waits 250 ms off the UI thread and then runs on
        /// the main thread, after RefreshPage has reset the controls.
        /// </summary>
        private async void HandleViewVehicleDetailsEvent(ViewVehicleDetailsEvent viewVehicleDetailsEvent)
        {
            Vdm = viewVehicleDetailsEvent.VelmeVikModel;
            RefreshPage();

            OnPropertyChanged(nameof(ImageWidth));

            if (viewVehicleDetailsEvent.data != null)
            {
                if (((string)viewVehicleDetailsEvent.data).Equals("Nickname") && HasPremiumIap) // Tag Tap
                {
                    // Clearing IsEditingEnabled makes EditSave(null, null) take its unlock branch,
                    // the same step as in DisplayEditingDialogue.
                    IsEditingEnabled = false;
                    EditSave(null, null);
                    Nickname.Focus(); // Set focus on the tagged entry field
                }
                // Separate from the Nickname test, so a Nickname tag is also compared here and
                // simply matches nothing.
                if (((string)viewVehicleDetailsEvent.data).Equals("Reminders")) // Tag Tap
                {
                    await Task.Run(async () =>
                    {
                        await Task.Delay(TimeSpan.FromMilliseconds(250));
                        Device.BeginInvokeOnMainThread(() => ScrollView.ScrollToAsync(RemindersSection, ScrollToPosition.Start, true));
                    });
                }
                else if (((string)viewVehicleDetailsEvent.data).Equals("CustomReminders")) // Tag Tap
                {
                    await Task.Run(async () =>
                    {
                        await Task.Delay(TimeSpan.FromMilliseconds(250));
                        Device.BeginInvokeOnMainThread(() => ScrollView.ScrollToAsync(CustomRemindersSection, ScrollToPosition.Start, true));
                    });
                }
            }
        }

        /// <summary>
        /// Runs with PvdDetailsLoaded false so that setting switches from stored data does not
        /// write back into Vdm.PVD through the toggled handlers. InitEditSave runs only for
        /// vehicles in the garage or archive. The computed properties get explicit notifications
        /// because their getters read Vdm state directly.
        /// </summary>
        private void RefreshPage()
        {
            PvdDetailsLoaded = false;

            EditSaveToolbarButton.IconImageSource = IsInGarage && HasPremiumIap ? Padlocked : EmptyIcon;

            LoadSwitchesAndDatePickers();
            if (IsInGarage || IsInArchive)
            {
                InitEditSave();
            }

            PvdDetailsLoaded = true;

            OnPropertyChanged(nameof(IsInGarage));
            OnPropertyChanged(nameof(IsInArchive));
            OnPropertyChanged(nameof(TapTextIsVisible));
            OnPropertyChanged(nameof(DisplayWarningMessage));
            OnPropertyChanged(nameof(DisplayServices));
            OnPropertyChanged(nameof(DisplayPadlock));

            // Reset to the default before the overrides. The LGV/HGV test runs last, so it wins if
            // a vehicle also matches the motorbike or trike test.
            VehicleTypeIcon = "\uF1B9";
            if (IsMotorbike || IsTrike)
            {
                VehicleTypeIcon = "\uF21C";
            }
            if(IsLGVorHGV)
            {
                VehicleTypeIcon = "\uF0D1"; 
            }
        }

        /// <summary>
        /// MOT and tax reminders load for every user; all others load only with premium. Each
        /// stored date turns its switch on and fills its picker. Most then call the matching
        /// date-selected handler with nulls. The custom slots pass their own picker as sender, so
        /// the shared CustomDateSelected can tell which slot it is handling. A missing date only
        /// turns the switch off.
        /// </summary>
        private void LoadSwitchesAndDatePickers()
        {
            if (Vdm.PVD.MotDueDate != null)
            {
                SwitchMot.IsToggled = true;
                // Casting the nullable date is safe because of the null check just above.
                MotDatePicker.Date = (DateTime)Vdm.PVD.MotDueDate;
                MotDateSelected(null, null);
            }
            else
            {
                SwitchMot.IsToggled = false;
            }

            if (Vdm.PVD.TaxDueDate != null)
            {
                SwitchTax.IsToggled = true;
                TaxDatePicker.Date = (DateTime)Vdm.PVD.TaxDueDate;
                TaxDateSelected(null, null);
            }
            else
            {
                SwitchTax.IsToggled = false;
            }

            if (HasPremiumIap) // IAP
            {

                // Finance Data
                if (Vdm.PVD.FinanceData.PurchaseDate != null)
                {
                    SwitchPurchased.IsToggled = true;
                    PurchaseDatePicker.Date = (DateTime)Vdm.PVD.FinanceData.PurchaseDate;
                }
                else
                {
                    SwitchPurchased.IsToggled = false;
                }

                if (Vdm.PVD.FinanceData.SoldDate != null)
                {
                    SwitchSold.IsToggled = true;
                    SoldDatePicker.Date = (DateTime)Vdm.PVD.FinanceData.SoldDate;
                }
                else
                {
                    SwitchSold.IsToggled = false;
                }

                // Insurance
                if (Vdm.PVD.InsuranceData.RenewalDate != null)
                {
                    SwitchInsurance.IsToggled = true;
                    InsuranceDatePicker.Date = (DateTime)Vdm.PVD.InsuranceData.RenewalDate;
                    InsuranceDateSelected(null, null);
                }
                else
                {
                    SwitchInsurance.IsToggled = false;
                }

                // Breakdown
                if (Vdm.PVD.BreakdownData.RenewalDate != null)
                {
                    SwitchBreakdown.IsToggled = true;
                    BreakdownDatePicker.Date = (DateTime)Vdm.PVD.BreakdownData.RenewalDate;
                    BreakdownDateSelected(null, null);
                }
                else
                {
                    SwitchBreakdown.IsToggled = false;
                }

                // Service
                if (Vdm.PVD.ServiceData.ServiceDueDate != null)
                {
                    IsServiceMileageVisible = true;
                    // Row 5 of ReminderGrid holds the service mileage row. It is 40 high when a
                    // service date exists and collapsed to 0 otherwise; the mileage text is also
                    // cleared when it is collapsed.
                    ReminderGrid.RowDefinitions[5].Height = new GridLength(40);
                    SwitchService.IsToggled = true;
                    ServiceDatePicker.Date = (DateTime)Vdm.PVD.ServiceData.ServiceDueDate;
                    ServiceDateSelected(null, null);
                }
                else
                {
                    IsServiceMileageVisible = false;
                    ReminderGrid.RowDefinitions[5].Height = new GridLength(0);
                    ServiceMileage.Text = "";
                    SwitchService.IsToggled = false;
                }

                // Cambelt
                if (Vdm.PVD.ServiceData.CambeltDueDate != null)
                {
                    IsCambeltMileageVisible = true;
                    // Row 8 of ReminderGrid holds the cambelt mileage row, shown or collapsed the
                    // same way as the service row.
                    ReminderGrid.RowDefinitions[8].Height = new GridLength(40);
                    SwitchCambelt.IsToggled = true;
                    CambeltDatePicker.Date = (DateTime)Vdm.PVD.ServiceData.CambeltDueDate;
                    CambeltDateSelected(null, null);
                }
                else
                {
                    IsCambeltMileageVisible = false;
                    ReminderGrid.RowDefinitions[8].Height = new GridLength(0);
                    CambeltMileage.Text = "";
                    SwitchCambelt.IsToggled = false;
                }

                // Warranty
                if (Vdm.PVD.WarrantyData.RenewalDate != null)
                {
                    SwitchWarranty.IsToggled = true;
                    WarrantyDatePicker.Date = (DateTime)Vdm.PVD.WarrantyData.RenewalDate;
                    WarrantyDateSelected(null, null);
                }
                else
                {
                    SwitchWarranty.IsToggled = false;
                }

                // custom reminders
                if (Vdm.PVD.CustomReminderDueDate != null)
                {
                    SwitchCustom.IsToggled = true;
                    CustomDatePicker.Date = (DateTime)Vdm.PVD.CustomReminderDueDate;
                    CustomDateSelected(CustomDatePicker, null);
                    if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderText))
                    {
                        CustomLabel.Text = "Custom 1";
                    }
                    else
                    {
                        CustomLabel.Text = Vdm.PVD.CustomReminderText;
                    }
                }
                else
                {
                    SwitchCustom.IsToggled = false;
                }

                if (Vdm.PVD.CustomReminderData.CustomReminderDueDate1 != null)
                {
                    SwitchCustom1.IsToggled = true;
                    CustomDatePicker1.Date = (DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate1;
                    CustomDateSelected(CustomDatePicker1, null);
                    if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText1))
                    {
                        CustomLabel1.Text = "Custom 2";
                    }
                    else
                    {
                        CustomLabel1.Text = Vdm.PVD.CustomReminderData.CustomReminderText1;
                    }
                }
                else
                {
                    SwitchCustom1.IsToggled = false;
                }
                if (Vdm.PVD.CustomReminderData.CustomReminderDueDate2 != null)
                {
                    SwitchCustom2.IsToggled = true;
                    CustomDatePicker2.Date = (DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate2;
                    CustomDateSelected(CustomDatePicker2, null);
                    if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText2))
                    {
                        CustomLabel2.Text = "Custom 3";
                    }
                    else
                    {
                        CustomLabel2.Text = Vdm.PVD.CustomReminderData.CustomReminderText2;
                    }
                }
                else
                {
                    SwitchCustom2.IsToggled = false;
                }
                if (Vdm.PVD.CustomReminderData.CustomReminderDueDate3 != null)
                {
                    SwitchCustom3.IsToggled = true;
                    CustomDatePicker3.Date = (DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate3;
                    CustomDateSelected(CustomDatePicker3, null);
                    if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText3))
                    {
                        CustomLabel3.Text = "Custom 4";
                    }
                    else
                    {
                        CustomLabel3.Text = Vdm.PVD.CustomReminderData.CustomReminderText3;
                    }
                }
                else
                {
                    SwitchCustom3.IsToggled = false;
                }
                if (Vdm.PVD.CustomReminderData.CustomReminderDueDate4 != null)
                {
                    SwitchCustom4.IsToggled = true;
                    CustomDatePicker4.Date = (DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate4;
                    CustomDateSelected(CustomDatePicker4, null);
                    if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText4))
                    {
                        CustomLabel4.Text = "Custom 5";
                    }
                    else
                    {
                        CustomLabel4.Text = Vdm.PVD.CustomReminderData.CustomReminderText4;
                    }
                }
                else
                {
                    SwitchCustom4.IsToggled = false;
                }
                if (Vdm.PVD.CustomReminderData.CustomReminderDueDate5 != null)
                {
                    SwitchCustom5.IsToggled = true;
                    CustomDatePicker5.Date = (DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate5;
                    CustomDateSelected(CustomDatePicker5, null);
                    if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText5))
                    {
                        CustomLabel5.Text = "Custom 6";
                    }
                    else
                    {
                        CustomLabel5.Text = Vdm.PVD.CustomReminderData.CustomReminderText5;
                    }
                }
                else
                {
                    SwitchCustom5.IsToggled = false;
                }
                if (Vdm.PVD.CustomReminderData.CustomReminderDueDate6 != null)
                {
                    SwitchCustom6.IsToggled = true;
                    CustomDatePicker6.Date = (DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate6;
                    CustomDateSelected(CustomDatePicker6, null);
                    if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText6))
                    {
                        CustomLabel6.Text = "Custom 7";
                    }
                    else
                    {
                        CustomLabel6.Text = Vdm.PVD.CustomReminderData.CustomReminderText6;
                    }
                }
                else
                {
                    SwitchCustom6.IsToggled = false;
                }
                if (Vdm.PVD.CustomReminderData.CustomReminderDueDate7 != null)
                {
                    SwitchCustom7.IsToggled = true;
                    CustomDatePicker7.Date = (DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate7;
                    CustomDateSelected(CustomDatePicker7, null);
                    if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText7))
                    {
                        CustomLabel7.Text = "Custom 8";
                    }
                    else
                    {
                        CustomLabel7.Text = Vdm.PVD.CustomReminderData.CustomReminderText7;
                    }
                }
                else
                {
                    SwitchCustom7.IsToggled = false;
                }
                if (Vdm.PVD.CustomReminderData.CustomReminderDueDate8 != null)
                {
                    SwitchCustom8.IsToggled = true;
                    CustomDatePicker8.Date = (DateTime)Vdm.PVD.CustomReminderData.CustomReminderDueDate8;
                    CustomDateSelected(CustomDatePicker8, null);
                    if (string.IsNullOrEmpty(Vdm.PVD.CustomReminderData.CustomReminderText8))
                    {
                        CustomLabel8.Text = "Custom 9";
                    }
                    else
                    {
                        CustomLabel8.Text = Vdm.PVD.CustomReminderData.CustomReminderText8;
                    }
                }
                else
                {
                    SwitchCustom8.IsToggled = false;
                }
            }
            else
            {
                // Finance Data
                SwitchPurchased.IsToggled = false;
                // Without premium every premium switch is turned off and both mileage rows are
                // collapsed. Only the controls change here; the stored data in Vdm.PVD is left as
                // it is.
                SwitchSold.IsToggled = false;
                SwitchInsurance.IsToggled = false;
                SwitchBreakdown.IsToggled = false;
                SwitchService.IsToggled = false;
                IsServiceMileageVisible = false;
                SwitchCambelt.IsToggled = false;
                IsCambeltMileageVisible = false;
                SwitchWarranty.IsToggled = false;
                SwitchCustom.IsToggled = false;
                SwitchCustom1.IsToggled = false;
                SwitchCustom2.IsToggled = false;
                SwitchCustom3.IsToggled = false;
                SwitchCustom4.IsToggled = false;
                SwitchCustom5.IsToggled = false;
                SwitchCustom6.IsToggled = false;
                SwitchCustom7.IsToggled = false;
                SwitchCustom8.IsToggled = false;
                ReminderGrid.RowDefinitions[5].Height = new GridLength(0);
                ReminderGrid.RowDefinitions[8].Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Acts only after loading has finished. Analytics is logged only when sender is non-null.
        /// Turning the switch on stamps the current time as the purchase date and locks the
        /// details. Turning it off clears date, price and mileage and makes them editable.
        /// </summary>
        private void SwitchToggledPurchased(object sender, ToggledEventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                if (sender != null) AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Purchased", e.Value.ToString() } });

                if (e.Value)
                {
                    CanEditPurchaseDetails = false;
                    Vdm.PVD.FinanceData.PurchaseDate = DateTime.Now;
                    PurchaseDatePicker.Date = (DateTime)Vdm.PVD.FinanceData.PurchaseDate;
                }
                else
                {
                    CanEditPurchaseDetails = true;
                    Vdm.PVD.FinanceData.PurchaseDate = null;
                    Vdm.PVD.FinanceData.PurchasePrice = null;
                    Vdm.PVD.FinanceData.PurchaseMileage = null;
                }
            }
        }

        /// <summary>
        /// Mirrors SwitchToggledPurchased for the sold date, price and mileage.
        /// </summary>
        private void SwitchToggledSold(object sender, ToggledEventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                if (sender != null) AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Sold", e.Value.ToString() } });
                if (e.Value)
                {
                    CanEditSoldDetails = false;
                    Vdm.PVD.FinanceData.SoldDate = DateTime.Now;
                    SoldDatePicker.Date = (DateTime)Vdm.PVD.FinanceData.SoldDate;
                }
                else
                {
                    CanEditSoldDetails = true;
                    Vdm.PVD.FinanceData.SoldDate = null;
                    Vdm.PVD.FinanceData.SoldPrice = null;
                    Vdm.PVD.FinanceData.SoldMileage = null;
                }
            }
        }

        /// <summary>
        /// A MOT date that already exists is kept. Otherwise Utility.CalcMotDueDate supplies one,
        /// falling back to today at midnight when it returns null. The picker and date display are
        /// then refreshed, and a notification permission check is requested. Turning the switch off
        /// clears the date without that request.
        /// </summary>
        private void SwitchToggledMot(object sender, ToggledEventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                if (sender != null) AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "MOT", e.Value.ToString() } });
                if (e.Value)
                {
                    if (Vdm.PVD.MotDueDate == null)
                    {
                        DateTime? calcDueDate = Utility.CalcMotDueDate(Vdm);
                        if (calcDueDate == null)
                        {
                            Vdm.PVD.MotDueDate = DateTime.Now.Date;
                        }
                        else
                        {
                            Vdm.PVD.MotDueDate = calcDueDate;
                        }
                    }
                    MotDatePicker.Date = (DateTime)Vdm.PVD.MotDueDate;
                    MotDateSelected(null, null);
                    hub.Publish(new NotificationPermissionCheckRequiredEvent());
                }
                else
                {
                    Vdm.PVD.MotDueDate = null;
                }
            }
        }

        /// <summary>
        /// A tax date that already exists is kept. Otherwise the vehicle details' tax date is
        /// copied, or the current time is used, which keeps the time of day unlike the MOT
        /// fallback. A permission check is requested only when the switch is turned on.
        /// </summary>
        private void SwitchToggledTax(object sender, ToggledEventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                if (sender != null) AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Tax", e.Value.ToString() } });
                if (e.Value)
                {
                    if (Vdm.PVD.TaxDueDate == null)
                    {
                        if (Vdm.VehicleDetails.TaxDueDate != null)
                        {
                            Vdm.PVD.TaxDueDate = Vdm.VehicleDetails.TaxDueDate;
                        }
                        else
                        {
                            Vdm.PVD.TaxDueDate = DateTime.Now;
                        }
                    }
                    TaxDatePicker.Date = (DateTime)Vdm.PVD.TaxDueDate;
                    TaxDateSelected(null, null);
                    hub.Publish(new NotificationPermissionCheckRequiredEvent());
                }
                else
                {
                    Vdm.PVD.TaxDueDate = null;
                }
            }
        }

        /// <summary>
        /// Turning the switch on always overwrites the renewal date with the current time, even
        /// when a date was stored. A permission check is requested in both directions.
        /// </summary>
        private void SwitchToggledInsurance(object sender, ToggledEventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                if (sender != null) AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Insurance", e.Value.ToString() } });
                if (e.Value)
                {
                    Vdm.PVD.InsuranceData.RenewalDate = DateTime.Now;
                    InsuranceDatePicker.Date = (DateTime)Vdm.PVD.InsuranceData.RenewalDate;
                }
                else
                {
                    Vdm.PVD.InsuranceData.RenewalDate = null;
                }
                hub.Publish(new NotificationPermissionCheckRequiredEvent());
            }
        }

        /// <summary>
        /// Same as insurance: enabling resets the renewal date to now, and a permission check is
        /// requested either way.
        /// </summary>
        private void SwitchToggledBreakdown(object sender, ToggledEventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                if (sender != null) AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Breakdown", e.Value.ToString() } });
                if (e.Value)
                {
                    Vdm.PVD.BreakdownData.RenewalDate = DateTime.Now;
                    BreakdownDatePicker.Date = (DateTime)Vdm.PVD.BreakdownData.RenewalDate;
                }
                else
                {
                    Vdm.PVD.BreakdownData.RenewalDate = null;
                }
                hub.Publish(new NotificationPermissionCheckRequiredEvent());
            }
        }

        /// <summary>
        /// Same as insurance, and also shows or collapses the service mileage row (row 5, 40 or 0
        /// high). Disabling clears the due date but leaves the mileage text as it is.
        /// </summary>
        private void SwitchToggledService(object sender, ToggledEventArgs e)
        {
            if (PvdDetailsLoaded)
            {
                if (sender != null) AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVEN_NOTES_PAGE_TOGGLE, new Dictionary<string, string> { { "Service", e.Value.ToString() } });
                if (e.Value)
                {
                    IsServiceMileageVisible = true;
                    ReminderGrid.RowDefinitions[5].Height = new GridLength(40);
                    Vdm.PVD.ServiceData.ServiceDueDate = DateTime.Now;
                    ServiceDatePicker.Date = (DateTime)Vdm.PVD.ServiceData.ServiceDueDate;
                }
                else
                {
                    IsServiceMileageVisible = false;
                    ReminderGrid.RowDefinitions[5].Height = new GridLength(0);
                    Vdm.PVD.ServiceData.ServiceDueDate = null;
                }
                hub.Publish(new NotificationPermissionCheckRequiredEvent());
            }
        }
    }
}
