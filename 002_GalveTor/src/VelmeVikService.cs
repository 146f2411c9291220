/*
 * Keeps one shared, in-memory garage of vehicle models and a search-history list, loads both from
 * local storage as JSON and writes them back after changes. Callers reach it through Instance,
 * call Initalise to supply the storage, feature, notification and lookup services, and then call
 * LoadGarage before using anything else. The refresh methods fetch fresh lookup data, copy the
 * user's own fields across from the stored model and replace the entry in Vehicles. Most of them
 * then call SaveGarage, which persists the list, rebuilds every local reminder notification on the
 * main thread, and can upload summary stats or run an auto backup. Spinner progress and garage
 * changes are announced on the default PubSub hub.
 */
namespace GalveTor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Ninject;
    using PCLStorage;
    using GalveTor.Controls;
    using GalveTor.Models.Entities;
    using GalveTor.Popups;
    using GalveTor.Services;
    using Xamarin.Forms;
    using Logger = GalveTor.Services.Logger;

    /// <summary>
    /// Sealed, with only a private constructor, so the lazily built Instance is the single object.
    /// Its fields are shared by every caller, so Initalise must run before any method that touches
    /// storage, notifications or the lookup service.
    /// </summary>
    public sealed class VelmeVikService : BaseBindableObject
    {
        /// <summary>
        /// Lazy&lt;T&gt; built with only a factory delegate uses thread-safe execution and
        /// publication, so exactly one VelmeVikService is created on the first read of Instance,
        /// even when several threads race to read it.
        /// </summary>
        private static readonly Lazy<VelmeVikService> lazy = new Lazy<VelmeVikService>(() => new VelmeVikService());
        public static VelmeVikService Instance => lazy.Value;

        /// <summary>
        /// Hub used to publish spinner ProgressEvents, the ViewVehicleDetailsEvent after a stolen
        /// check, the ToggleVehicleInGarageEvent and the notification-permission request.
        /// </summary>
        private readonly PubSub.Hub hub = PubSub.Hub.Default;

        /// <summary>
        /// One response object is reused by UpdateGarage and UpdateIndividualVehicle and reset at
        /// the start of each. Both return this same reference, so a result a caller keeps is
        /// overwritten by the next update.
        /// </summary>
        private GarageUpdateResponse garageUpdateResponse = new GarageUpdateResponse();

        /// <summary>
        /// One-slot semaphore that lets only one CreateOrReplaceNotifications run at a time.
        /// SaveGarage posts a rebuild on every save, and two overlapping runs could otherwise
        /// interleave their delete and create calls.
        /// </summary>
        private static SemaphoreSlim notificationSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Shared Random that supplies the jitter, of up to five hours, added to snapped
        /// notification times in AddStandardNotifications.
        /// </summary>
        private static readonly Random notificationRandom = new Random();

        /// <summary>
        /// These four services stay null until Initalise stores them. A method that uses one before
        /// then fails with a NullReferenceException.
        /// </summary>
        private IFeatureService featureService;
        private ILocalStorageService localStorageService;
        private ISimpleLocalNotificationService localNotificationService;
        private SimpleService simpleService;

        public VelmeVikModel LastVdm;

        /// <summary>
        /// Cached premium flag, refreshed by CheckForPremium and at the start of
        /// CreateOrReplaceNotifications. AddStandardNotifications and PerformAutoBackup read the
        /// cached value, not the live purchase state.
        /// </summary>
        private bool hasPremiumIap = false;

        /// <summary>
        /// Created the first time ToggleVehicleInGarage needs it, then reused for later adds.
        /// </summary>
        private AndroidReminderSettings androidReminderSettings;

        /// <summary>
        /// Every garage vehicle, archived ones included. Loading, refreshing and the test garage
        /// replace the contents with Clear and AddRange or by index instead of assigning a new
        /// collection, so references held elsewhere stay current.
        /// </summary>
        private RangeObservableCollection<VelmeVikModel> _Vehicles = new RangeObservableCollection<VelmeVikModel>();
        public RangeObservableCollection<VelmeVikModel> Vehicles
        {
            get => _Vehicles;
            set => SetField(ref _Vehicles, value);
        }

        /// <summary>
        /// Newest entry first and capped at 200 by AddToSearchHistory. Its contents are replaced in
        /// place with Clear and AddRange, not by assigning the property.
        /// </summary>
        private List<SearchHistoryModel> _SearchHistory = new List<SearchHistoryModel>();
        public List<SearchHistoryModel> SearchHistory
        {
            get => _SearchHistory;
            set => SetField(ref _SearchHistory, value);
        }

        /// <summary>
        /// Private so that Instance is the only way in. Services arrive later through Initalise.
        /// </summary>
        private VelmeVikService()
        {
        }

        /// <summary>
        /// Only stores the four references and checks none of them. A null service surfaces later,
        /// when a method calls it.
        /// </summary>
        public void Initalise(
            ILocalStorageService _localStorageService, 
            IFeatureService _featureService, 
            ISimpleLocalNotificationService _localNotificationService, 
            SimpleService _simpleService)
        {
            this.featureService = _featureService;
            this.localStorageService = _localStorageService;
            this.localNotificationService = _localNotificationService;
            this.simpleService = _simpleService;
        }

        /// <summary>
        /// Resolves the purchase manager through the Ninject kernel's object factory and caches
        /// HasAnyPremium in hasPremiumIap.
        /// </summary>
        public async Task CheckForPremium()
        {
            var purchaseManager = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();
            hasPremiumIap = purchaseManager.HasAnyPremium();
        }

        /// <summary>
        /// Needed because garageUpdateResponse is shared. Without the reset, counts and the message
        /// from the previous update would add into the next one.
        /// </summary>
        private void ResetGarageUpdateResponse()
        {
            garageUpdateResponse.UpdateResult = false;
            garageUpdateResponse.ServerMessage = "";
            garageUpdateResponse.NumberofFailedVehicleUpdates = 0;
            garageUpdateResponse.NumberOfSuccessfulVehicleUpdates = 0;
        }

        /// <summary>
        /// Counts archived vehicles too. ToggleVehicleInGarage compares this total, not
        /// GarageSizeNoArchive, with the limit, so archived vehicles still take up space.
        /// </summary>
        public int GarageSize
        {
            get => Vehicles.Count;
        }
        public int GarageSizeNoArchive
        {
            // Counts vehicles whose PVD is not marked archived. It reads PVD on every vehicle.
            get => Vehicles.Count(v => !v.PVD.Archived);
        }

        public int ArchivedGarageSize
        {
            // Complement of GarageSizeNoArchive: GarageSizeNoArchive + ArchivedGarageSize equals
            // GarageSize.
            get => Vehicles.Count(v => v.PVD.Archived);
        }

        public int PurchaseCount
        {
            // Extra garage capacity bought through per-vehicle purchases. For example, three
            // vehicles with HasPurchase give three times GARAGE_LIMIT_PURCHASE_MULTIPLIER.
            get => Vehicles.Count(vehicle => vehicle.HasPurchase) * Constants.GARAGE_LIMIT_PURCHASE_MULTIPLIER;
        }
        
        /// <summary>
        /// The checks are ordered, so legacy premium wins: a user holding both legacy premium and a
        /// subscription gets LEGACY_PREMIUM_MAX_GARAGE_SIZE. A user with no premium and two
        /// purchased vehicles gets LEGACY_NON_PREMIUM_MAX_GARAGE_SIZE plus twice the multiplier.
        /// </summary>
        public async Task<int> GarageLimit()
        {
            // RATIONALE - base garage limit is different based on whether non-premium or premium
            int garageLimit;
            // The purchase manager is fetched on each call, so the limit reflects the current
            // purchase state rather than the cached hasPremiumIap.
            var purchaseManager = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();
            if(purchaseManager.HasLegacyPremium())
            {
                garageLimit = Constants.LEGACY_PREMIUM_MAX_GARAGE_SIZE;
            }
            else if (purchaseManager.HasLifetimePremium() || purchaseManager.HasPremiumSubcription())
            {
                garageLimit = Constants.PREMIUM_LIFETIME_AND_SUB_MAX_GARAGE_SIZE;
            }
            else
            {
                garageLimit = Constants.LEGACY_NON_PREMIUM_MAX_GARAGE_SIZE;
            }
            
            // RATIONALE - on top of this, we apply a multiplier for each vehicle whose cost they're already paid for via non-consumable purchases
            return garageLimit + PurchaseCount;
        }

        /// <summary>
        /// Replaces the garage and search history with a fixed demo set. Each sample registration
        /// is looked up, every lookup that succeeds gets fixed personal data, and the result is
        /// written straight to storage. Registrations whose lookup fails are left out of both the
        /// garage and the history.
        /// </summary>
        public async Task<RangeObservableCollection<VelmeVikModel>> RefreshTestGarage()
        {
            VehicleCheck ExampleVehicleCheck = new VehicleCheck();
            // This local instance hides the injected simpleService field, so every lookup in this
            // method goes through a freshly constructed SimpleService.
            SimpleService simpleService = new SimpleService();
            RangeObservableCollection<VelmeVikModel> testVehicles = new RangeObservableCollection<VelmeVikModel>();
            RangeObservableCollection<VelmeVikModel> testVehiclesFull = new RangeObservableCollection<VelmeVikModel>();
            // The history is emptied first and then rebuilt with one entry for each successful
            // lookup below.
            SearchHistory.Clear();
            testVehicles.Add(new VelmeVikModel { VehicleDetails = new VehicleDetails { Make = "AUDI", Registration = "S3TCC" } });
            testVehicles.Add(new VelmeVikModel { VehicleDetails = new VehicleDetails { Make = "MERCEDES", Registration = "AF57RWE" } });
            testVehicles.Add(new VelmeVikModel { VehicleDetails = new VehicleDetails { Make = "FORD", Registration = "EX02ADU" } });
            testVehicles.Add(new VelmeVikModel { VehicleDetails = new VehicleDetails { Make = "VAUXHALL", Registration = "GX05OVE" } });
            testVehicles.Add(new VelmeVikModel { VehicleDetails = new VehicleDetails { Make = "CYCLEMASTER", Registration = "468XUE" } });
            testVehicles.Add(new VelmeVikModel { VehicleDetails = new VehicleDetails { Make = "TRIUMPH", Registration = "PAD910R" } });
            testVehicles.Add(new VelmeVikModel { VehicleDetails = new VehicleDetails { Make = "PORSCHE", Registration = "A13FTH" } });
            testVehicles.Add(new VelmeVikModel { VehicleDetails = new VehicleDetails { Make = "BMW", Registration = "M3XYX" } });
            testVehicles.Add(new VelmeVikModel { VehicleDetails = new VehicleDetails { Make = "BMW", Registration = "LN52KTK" } });
            testVehicles.Add(new VelmeVikModel { VehicleDetails = new VehicleDetails { Make = "MITSUBISHI", Registration = "P205PRJ" } });
            testVehicles.Add(new VelmeVikModel { VehicleDetails = new VehicleDetails { Make = "TOYOTA", Registration = "P821APC" } });
            testVehicles.Add(new VelmeVikModel { VehicleDetails = new VehicleDetails { Make = "MERCEDES", Registration = "S555DME" } });
            testVehicles.Add(new VelmeVikModel { VehicleDetails = new VehicleDetails { Make = "", Registration = "BJ55FWR" } });
            testVehicles.Add(new VelmeVikModel { VehicleDetails = new VehicleDetails { Make = "", Registration = "WN55GRF" } });
            testVehicles.Add(new VelmeVikModel { VehicleDetails = new VehicleDetails { Make = "", Registration = "KD55MOD" } });
            // One sample check result. Only the vehicle whose registration comes back as M3XYX
            // receives it, as its LatestCheck.
            ExampleVehicleCheck.DetailedInfo.BasicInformation.Vrm = "M3 XYX";
            ExampleVehicleCheck.DetailedInfo.BasicInformation.Make = "BMW";
            ExampleVehicleCheck.DetailedInfo.BasicInformation.Model = "E36 M3 GT";
            ExampleVehicleCheck.DetailedInfo.BasicInformation.MileageIssueIdentified = true;
            ExampleVehicleCheck.IsFail = true;
            ExampleVehicleCheck.IsPass = false;
            ExampleVehicleCheck.IsWarn = false;
            ExampleVehicleCheck.VendorDateOfCheck = DateTime.Now;
            ExampleVehicleCheck.IsAdvancedCheck = true;
            ExampleVehicleCheck.Stolen.IsStolen = true;
            ExampleVehicleCheck.Stolen.Police.IsStolen = true;
            ExampleVehicleCheck.Stolen.Police.CreationDate = DateTime.Now;
            ExampleVehicleCheck.Stolen.Miaftr.IsStolen = true;
            ExampleVehicleCheck.Stolen.Miaftr.TheftDate = DateTime.Now;
            ExampleVehicleCheck.WrittenOff.IsWrittenOff = true;
            ExampleVehicleCheck.WrittenOff.Details.Add(new VehicleCheckWrittenOffDetail { 
                LossDate = DateTime.Now,
                Vrm = "ss",
                WrittenOffCategory = "D"
            });
            ExampleVehicleCheck.Scrapped.IsScrapped = true;
            ExampleVehicleCheck.Scrapped.ScrappedDate = DateTime.Now;
            ExampleVehicleCheck.Unscrapped.IsUnscrapped = true;
            ExampleVehicleCheck.Imported.IsImported = false;
            ExampleVehicleCheck.Imported.ImportedDate = DateTime.Now;
            ExampleVehicleCheck.Exported.IsExported = true;
            ExampleVehicleCheck.Exported.ExportedDate = DateTime.Now;
            ExampleVehicleCheck.VicInspected.HasVicTestResult = true;
            ExampleVehicleCheck.VicInspected.TestDate = DateTime.Now;
            ExampleVehicleCheck.VicInspected.VicTestResult = false;
            ExampleVehicleCheck.ColourChange.IsChanged = true;
            ExampleVehicleCheck.ColourChange.OriginalColourCode = "Green";
            ExampleVehicleCheck.ColourChange.LastColourCode = "Silver";
            ExampleVehicleCheck.ColourChange.DateLastChanged = DateTime.Now;
            ExampleVehicleCheck.ColourChange.QtyChanges = 1;
            ExampleVehicleCheck.PlateChange.IsChanged = true;
            ExampleVehicleCheck.PlateChange.QtyChanges = 5;
            ExampleVehicleCheck.PlateChange.Details.Add(new VehicleCheckPlateDetail
            {
                DateOfTransfer = DateTime.Now.AddYears(-2),
                DateOfTransferOffForDisplay = DateTime.Now,
                DateOfTransferOff = DateTime.Now,
                DateOfTransferOn = DateTime.Now,
                DateOfTransferOnForDisplay = DateTime.Now,
                Vrm = "FAKE2"
            });
            ExampleVehicleCheck.PlateChange.Details.Add(new VehicleCheckPlateDetail
            {
                DateOfTransfer = DateTime.Now.AddYears(-4),
                DateOfTransferOffForDisplay = DateTime.Now,
                DateOfTransferOff = DateTime.Now,
                DateOfTransferOn = DateTime.Now,
                DateOfTransferOnForDisplay = DateTime.Now,
                Vrm = "FAKE3"
            });
            ExampleVehicleCheck.DetailedInfo.PreviousKeepersInformation.HasPreviousKeepers = true;
            ExampleVehicleCheck.DetailedInfo.PreviousKeepersInformation.CurrentOwnerAquireDate = DateTime.Now;
            ExampleVehicleCheck.DetailedInfo.PreviousKeepersInformation.V5cLogBookDate = DateTime.Now;
            ExampleVehicleCheck.DetailedInfo.PreviousKeepersInformation.QtyPreviousKeepers = 3;
            ExampleVehicleCheck.DetailedInfo.BasicInformation.EngineNumber = "123456";
            ExampleVehicleCheck.DetailedInfo.BasicInformation.VinEndsWith = "X1";
            ExampleVehicleCheck.Finance.IsIncluded = true;
            ExampleVehicleCheck.Finance.IsOutstanding = true;
            ExampleVehicleCheck.Finance.Details.Add(new VehicleCheckFinanceDetail {
                AgreementDate = DateTime.Now,
                AgreementNumber = "ABC123",
                AgreementTerm = 5,
                AgreementType = "Hire Purchase",
                ContactNumber = "01234 567890",
                DateOfTransaction = DateTime.Now,
                FinanceCompany = "Example Finance",
                VehicleDescription = "Example Vehicle"
            });
            ExampleVehicleCheck.Finance.IsWarningMessages = true;
            ExampleVehicleCheck.DetailedInfo.DetailedInformation.VehicleImageUrl = "http://images.vdslookup.co.uk/BMW.M3.2A.Coupe-600x800.png";
            // Alternates the history marker: the first successful vehicle (count 0) gets an empty
            // string, the second (count 1) gets the marker, the third gets an empty string again,
            // and so on.
            int isANPRSearchCount = 0;
            // Lookups run one after another, because each await completes before the next
            // registration starts. The ToList copy is what the loop walks.
            foreach (VelmeVikModel vdm in testVehicles.ToList())
            {
                // Updates the shared spinner text with the registration being loaded.
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading " + vdm.VehicleDetails.Registration));
                VelmeVikModel populatedVdm = await simpleService.Search(vdm.VehicleDetails.Registration, false);
                // A failed lookup is skipped entirely: no personal data, no garage entry and no
                // history entry.
                if (populatedVdm.Success)
                {
                    populatedVdm.PVD.FinanceData.PurchasePrice = 6995;
                    populatedVdm.PVD.FinanceData.PurchaseMileage = 12345;
                    populatedVdm.PVD.FinanceData.PurchaseDate = DateTime.Now.AddYears(-2);
                    populatedVdm.PVD.FinanceData.SoldPrice = 5125;
                    populatedVdm.PVD.FinanceData.SoldMileage = 54321;
                    populatedVdm.PVD.FinanceData.SoldDate = DateTime.Now.AddYears(-1);
                    // Puts the MOT and tax reminder dates a thousand years in the past, so
                    // CreateOrReplaceNotifications filters out every notification built from them.
                    populatedVdm.PVD.MotDueDate = DateTime.Now.AddYears(-1000);
                    populatedVdm.PVD.TaxDueDate = DateTime.Now.AddYears(-1000);
                    populatedVdm.PVD.BreakdownData.RenewalDate = DateTime.Now.AddYears(1);
                    populatedVdm.PVD.InsuranceData.RenewalDate = DateTime.Now.AddYears(1);
                    populatedVdm.PVD.ServiceData.CambeltDueDate = DateTime.Now.AddYears(1);
                    populatedVdm.PVD.ServiceData.ServiceDueDate = DateTime.Now.AddYears(1);
                    populatedVdm.PVD.WarrantyData.RenewalDate = DateTime.Now.AddYears(1);
                    populatedVdm.PVD.CustomReminderDueDate = DateTime.Now.AddYears(1);
                    // The slots mix past and future years. Slot 5 is null, so
                    // CreateOrReplaceNotifications makes no notifications for it, and the past
                    // slots end up with no scheduled notifications after filtering.
                    populatedVdm.PVD.CustomReminderData.CustomReminderDueDate1 = DateTime.Now.AddYears(-2);
                    populatedVdm.PVD.CustomReminderData.CustomReminderDueDate2 = DateTime.Now.AddYears(3);
                    populatedVdm.PVD.CustomReminderData.CustomReminderDueDate3 = DateTime.Now.AddYears(-4);
                    populatedVdm.PVD.CustomReminderData.CustomReminderDueDate4 = DateTime.Now.AddYears(5);
                    populatedVdm.PVD.CustomReminderData.CustomReminderDueDate5 = null;
                    populatedVdm.PVD.CustomReminderData.CustomReminderDueDate6 = DateTime.Now.AddYears(-7);
                    populatedVdm.PVD.CustomReminderData.CustomReminderDueDate7 = DateTime.Now.AddYears(8);
                    populatedVdm.PVD.CustomReminderData.CustomReminderDueDate8 = DateTime.Now.AddYears(9);
                    populatedVdm.PVD.CustomReminderText = "bulbs";
                    populatedVdm.PVD.CustomReminderData.CustomReminderText1 = "parking";
                    populatedVdm.PVD.CustomReminderData.CustomReminderText2 = "cambelt";
                    populatedVdm.PVD.CustomReminderData.CustomReminderText3 = "water pump";
                    populatedVdm.PVD.CustomReminderData.CustomReminderText4 = "6 month MOT";
                    populatedVdm.PVD.CustomReminderData.CustomReminderText5 = "meter";
                    populatedVdm.PVD.CustomReminderData.CustomReminderText6 = "licence";
                    populatedVdm.PVD.CustomReminderData.CustomReminderText7 = "wipers";
                    populatedVdm.PVD.CustomReminderData.CustomReminderText8 = "house insurance";
                    populatedVdm.PVD.InsuranceData.Provider = "Test Provider";
                    populatedVdm.PVD.InsuranceData.PolicyNo = "TESTNUMBER123456";
                    populatedVdm.PVD.InsuranceData.ContactNo = "01234567890";
                    populatedVdm.PVD.BreakdownData.Provider = "Test Provider";
                    populatedVdm.PVD.BreakdownData.PolicyNo = "TESTNUMBER123456";
                    populatedVdm.PVD.BreakdownData.ContactNo = "01234567890";
                    populatedVdm.PVD.ServiceData.ServiceDetails1 = "AAAAAAAAAA";
                    populatedVdm.PVD.ServiceData.ServiceDetails2 = "BBBBBBBBBB";
                    populatedVdm.PVD.ServiceData.ServiceDetails3 = "CCCCCCCCCC";
                    populatedVdm.PVD.ServiceData.ServiceDetails4 = "DDDDDDDDDD";
                    populatedVdm.PVD.ServiceData.ServiceDetails5 = "EEEEEEEEEE";
                    populatedVdm.PVD.ServiceData.CambeltMileage = 50000;
                    populatedVdm.PVD.UsefulInfo.BulbHighBeam = "H1";
                    populatedVdm.PVD.UsefulInfo.BulbLowBeam = "H2";
                    populatedVdm.PVD.UsefulInfo.BulbSideLight = "H3";
                    populatedVdm.PVD.UsefulInfo.ChassisV5C = "AAAAAAAAAA";
                    populatedVdm.PVD.UsefulInfo.ChassisVIN = "BBBBBBBBBB";
                    populatedVdm.PVD.UsefulInfo.OilBrand = "SHELL";
                    populatedVdm.PVD.UsefulInfo.OilType = "10W/40";
                    populatedVdm.PVD.UsefulInfo.PaintCode = "UX1";
                    populatedVdm.PVD.UsefulInfo.RadioCode = "12345";
                    populatedVdm.PVD.UsefulInfo.TyrePressureFront = "99";
                    populatedVdm.PVD.UsefulInfo.TyrePressureRear = "99";
                    populatedVdm.PVD.UsefulInfo.TyreSizeFront = "105/45/17";
                    populatedVdm.PVD.UsefulInfo.TyreSizeRear = "105/45/17";
                    // Only this registration gets the sample check and MOT dates moved five years
                    // back. MotExpiryDate.Value and MotExpiryDateDvsa.Value below need both dates
                    // present and at least one MOT record.
                    if (populatedVdm.VehicleDetails.Registration.Equals("M3XYX"))
                    {
                        populatedVdm.IsVehicleChecked = true;
                        populatedVdm.LatestCheck = ExampleVehicleCheck;
                        // The first MOT record and both expiry dates move back five years
                        // together, so IsMOTDue and CheckForUpdatedMOTDate see consistent expired
                        // data.
                        populatedVdm.VehicleMotData[0].ExpiryDate = populatedVdm.VehicleMotData[0].ExpiryDate.AddYears(-5);
                        populatedVdm.VehicleDetails.MotExpiryDate = populatedVdm.VehicleDetails.MotExpiryDate.Value.Date.AddYears(-5);
                        populatedVdm.VehicleDetails.MotExpiryDateDvsa = populatedVdm.VehicleDetails.MotExpiryDateDvsa.Value.Date.AddYears(-5);
                        populatedVdm.PVD.Nickname = "Silver BMW";
                    }
                    // Changes the two vehicles added just before this one. The last is given this
                    // vehicle's registration date minus 10 days and the one before it gets the
                    // same date, so at least two earlier lookups must have succeeded.
                    if (populatedVdm.VehicleDetails.Registration.Equals("KD55MOD"))
                    {
                        // Their history entries were already created, and DateTime is a value
                        // type, so those entries keep their earlier TimeOfSearch.
                        testVehiclesFull[testVehiclesFull.Count - 1].VehicleDetails.DateOfRegistration = populatedVdm.VehicleDetails.DateOfRegistration.AddDays(-10);
                        testVehiclesFull[testVehiclesFull.Count - 2].VehicleDetails.DateOfRegistration = populatedVdm.VehicleDetails.DateOfRegistration;
                    }
                    if (populatedVdm.VehicleDetails.Registration.Equals("LN52KTK"))
                    {
                        populatedVdm.PVD.Nickname = "Red BMW";
                    }
                    // The registration is rewritten before the model is stored, so both the garage
                    // and the history entry carry the new registration and nickname.
                    if (populatedVdm.VehicleDetails.Registration.Equals("EX02ADU"))
                    {
                        populatedVdm.VehicleDetails.Registration = "T882GKN";
                        populatedVdm.PVD.Nickname = "Not Found";
                    }
                    testVehiclesFull.Add(populatedVdm);
                    // TimeOfSearch takes the vehicle's registration date rather than the current
                    // time, so the demo history orders and shows by that date.
                    SearchHistory.Add(new SearchHistoryModel
                    {
                        IsANPRSearch = isANPRSearchCount++ % 2 != 0 ? "\uF030" : "",
                        Selected = false,
                        TimeOfSearch = populatedVdm.VehicleDetails.DateOfRegistration,
                        VehicleMake = populatedVdm.VehicleDetails.Make,
                        VehicleModel = populatedVdm.VehicleDetails.Model,
                        VehicleReg = populatedVdm.VehicleDetails.Registration,
                        VehicleYear = populatedVdm.VehicleDetails.Year,
                        VehicleFuelType = populatedVdm.VehicleDetails.Fuel
                    });
                }
            }
            // Persists the rebuilt history before the garage is swapped in.
            SaveSearchHistory();
            // Vehicles now holds the same model objects, so clearing the temporary collection
            // afterwards does not remove them from the garage.
            Vehicles.Clear();
            Vehicles.AddRange(testVehiclesFull);
            testVehiclesFull.Clear();
            // Writes storage directly instead of calling SaveGarage, so this path skips the
            // notification rebuild, the summary upload, the backup and the test-format date
            // overrides.
            localStorageService.storeString(Constants.STORAGE_KEY_FOR_GARAGE, JsonConvert.SerializeObject(Vehicles));
            localStorageService.storeString(Constants.STORAGE_KEY_FOR_LAST_GARAGE_SAVE_TIME, DateTime.UtcNow.ToString());
            // Deleting this key clears the stored last-refresh time after the garage is replaced.
            localStorageService.deleteKey(Constants.LAST_GARAGE_REFRESH);
            return Vehicles;
        }

        /// <summary>
        /// Restores Vehicles from stored JSON, recomputes per-vehicle derived data, applies the
        /// legacy merge and photo fixes, and then loads the search history. If no garage is stored,
        /// Vehicles keeps its current contents.
        /// </summary>
        public async Task<RangeObservableCollection<VelmeVikModel>> LoadGarage()
        {
            try 
            {
                // A null value means no garage has been saved yet. The code then skips straight to
                // PatchGarageData.
                string savedXgarage = localStorageService.getValueAsString(Constants.STORAGE_KEY_FOR_GARAGE);
                if (savedXgarage != null)
                {
                    RangeObservableCollection<VelmeVikModel> loadedXgarage = JsonConvert.DeserializeObject<RangeObservableCollection<VelmeVikModel>>(savedXgarage);

                    // Process to check for vehciles that do not have a cached reminder, and set one
                    foreach (VelmeVikModel vdm in loadedXgarage)
                    {
                        // Each vehicle has its own try, so one bad vehicle is reported and the
                        // loop continues. That vehicle is still added to the garage, with whatever
                        // state it reached.
                        try
                        {
                            // Check properties are refreshed before the reminder is computed. An
                            // exception in the first call skips the second for that vehicle only.
                            vdm.RefreshVehicleCheckProps();
                            vdm.CalculateNextReminderDue();
                        }
                        catch (Exception ex)
                        {
                            AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_ISSUE_LOADING_GARAGE, this, ex);
                        }
                    }
                    // Replaces the contents in place rather than assigning a new collection, so
                    // bindings and references to Vehicles stay valid.
                    Vehicles.Clear();
                    Vehicles.AddRange(loadedXgarage);
                }
                // Runs even when no garage was stored. The legacy merge then finds no vehicles to
                // match, but photo paths are still processed.
                await PatchGarageData();
                // Set only when the load and patch finish without an exception. A JSON failure
                // leaves the flag untouched and Vehicles as it was.
                GalveTorApp.IsGarageLoaded = true;
            }
            catch (Exception ex)
            {
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_ISSUE_LOADING_GARAGE, this, ex);
            }
            // Runs after both the success and the failure path, so the search history is loaded
            // even when the garage is not.
            LoadSearchHistory();
            return Vehicles;
        }

        /// <summary>
        /// Moves personal data from the separate legacy storage key onto matching garage vehicles,
        /// deletes that key once any entry has merged, and then fixes photo paths for the whole
        /// garage.
        /// </summary>
        public async Task PatchGarageData()
        {
            // LEGACY UPDATE - MERGE OLD PVD DATA INTO VDM
            string pvdStorageKey = "PERSONAL_VEHICLE_DATA";
            // The legacy data is found under this fixed key. Once the key has been deleted, later
            // calls skip the merge.
            string savedPvd = localStorageService.getValueAsString(pvdStorageKey);
            if (savedPvd != null)
            {
                Logger.Log(this, $"PatchGarageData - merging old PVD into VDM");

                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PATCH_GARAGE_DATA);
                // A deserialisation failure here is not caught in this method, so it reaches
                // LoadGarage's outer catch.
                RangeObservableCollection<PersonalVelmeVikModel> loadedPvd = JsonConvert.DeserializeObject<RangeObservableCollection<PersonalVelmeVikModel>>(savedPvd);

                // Becomes true for any entry processed without an exception, even one that matched
                // no vehicle.
                bool atLeastOneSuccess = false;

                foreach (PersonalVelmeVikModel pvd in loadedPvd)
                {
                    try
                    {
                        // Removes all whitespace before comparing. For example, " AB12 CDE "
                        // becomes "AB12CDE" and then matches a garage registration stored as
                        // "AB12CDE".
                        pvd.VehicleReg = Regex.Replace(pvd.VehicleReg, @"\s+", "");
                        foreach (VelmeVikModel vdm in Vehicles)
                        {
                            // The comparison is an exact, case-sensitive string match. Every
                            // matching vehicle gets the same PVD object.
                            if (vdm.VehicleDetails.Registration.Equals(pvd.VehicleReg))
                            {
                                vdm.PVD = pvd;
                            }
                        }
                        // The registration is cleared on the object that now sits on the vehicle,
                        // so the merged PVD keeps no registration of its own.
                        pvd.VehicleReg = null;
                        atLeastOneSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_PROBLEM_MERGING_PVD, this, ex);
                    }
                }

                // A single success is enough to delete the key, so an entry that threw is not
                // retried once another entry has merged.
                if (atLeastOneSuccess)
                {
                    Logger.Log(this, "*************************************");
                    Logger.Log(this, "PatchGarageData - Deleted legacy PVD");
                    Logger.Log(this, "*************************************");
                    localStorageService.deleteKey(pvdStorageKey);
                }
            }

            // Runs on every load, whether or not legacy data existed.
            await PhotoService.FixPhotoPathsAndFirstPhoto(Vehicles, featureService);
        }

        /// <summary>
        /// Returns the model that should replace existingVehicle, without touching Vehicles itself.
        /// On success this is a fresh lookup result with the user's PVD and earlier check, spec,
        /// salvage and stolen data carried over. On failure it is existingVehicle, marked failed.
        /// </summary>
        public async Task<VelmeVikModel> UpdateVehicle(VelmeVikModel existingVehicle, bool isGarageUpdate, VelmeVikModel newVelmeVikModel = null)
        {
            VelmeVikModel updatedVehicle;
            // A fresh SimpleService is created for each call instead of using the injected field.
            SimpleService simpleSvc = new SimpleService();

            // DISABLE UPDATING OF TEST VEHICLE
            if (SimpleService.IsRegistrationInTestFormat(existingVehicle.VehicleDetails.Registration))
            {
                // Test-format registrations come back as the same object with no lookup, so their
                // data never changes on refresh.
                return existingVehicle;
            }

            // TEMPORARY WORKAROUND TO PREVENT REFRESHING OF EVERY SINGLE GARAGE CAR in one go after a restart
            if (isGarageUpdate)
            {
                // A vehicle that has never been updated (LastUpdated null) is always looked up.
                if (existingVehicle.LastUpdated != null)
                {
                    // Elapsed time since the last update, in UTC. If the vehicle was updated 120
                    // seconds ago and the threshold is larger than 120, the stored model comes
                    // back unchanged.
                    var difference = DateTime.UtcNow - existingVehicle.LastUpdated;
                    if (difference.Value.TotalSeconds < Constants.VEHICLE_UPDATE_THRESHOLD_IN_SECONDS)
                    {
                        return existingVehicle;
                    }
                }
            }

            // A caller-supplied model skips the lookup. isGarageUpdate is passed through to
            // Search.
            updatedVehicle = newVelmeVikModel ?? await simpleSvc.Search(existingVehicle.VehicleDetails.Registration, isGarageUpdate);
            if (updatedVehicle.Success)
            {
                // Stamped only on success, in UTC, and read by the throttle above and by the
                // seven-day skip in UpdateGarage.
                updatedVehicle.LastUpdated = DateTime.UtcNow;
                // Stored model and MOT history are kept when the new result has no DVSA results
                // (null or false) and DvsaUnavailable is true or null. For example, DvsaResults
                // false with DvsaUnavailable null keeps the old data, while DvsaUnavailable false
                // accepts the new data.
                if (((updatedVehicle.VehicleDetails.DvsaResults == null) || (updatedVehicle.VehicleDetails.DvsaResults == false)) && (updatedVehicle.VehicleDetails.DvsaUnavailable != false))
                {
                    // Keep model details from already searched vehicle if new search throws up nothing
                    updatedVehicle.VehicleDetails.Model = existingVehicle.VehicleDetails.Model;
                    updatedVehicle.VehicleMotData = existingVehicle.VehicleMotData;
                }
                // A previous paid check is carried over by reference, and its detailed info
                // becomes the extended information of the new model.
                if (existingVehicle.IsVehicleChecked)
                {
                    updatedVehicle.LatestCheck = existingVehicle.LatestCheck;
                    if (existingVehicle.LatestCheck.DetailedInfo != null)
                    {
                        updatedVehicle.ExtendedVehicleInformation = existingVehicle.LatestCheck.DetailedInfo;
                    }
                }
                // A spec that came from the internal source is kept, and extended lookup is marked
                // unavailable on the new model.
                if (existingVehicle?.DetailedVehicleSpec?.Other?.GalveTorInternalSource != null)
                {
                    updatedVehicle.IsExtendedAvailable = false;
                    updatedVehicle.DetailedVehicleSpec = existingVehicle.DetailedVehicleSpec;
                }
                if (existingVehicle.IsVehicleSalvageChecked)
                {
                    updatedVehicle.VdmSalvageResults = existingVehicle.VdmSalvageResults;
                }

                // PVD is copied across on every successful update, so reminders, photos, the
                // nickname and the archive flag survive a refresh.
                updatedVehicle.PVD = existingVehicle.PVD;

                // Earlier stolen-status data and its timestamp carry over only when the new result
                // has none.
                if (updatedVehicle.Police == null && existingVehicle?.Police != null)
                {
                    updatedVehicle.Police = existingVehicle.Police;
                    updatedVehicle.LastStolenCheckDateTime = existingVehicle.LastStolenCheckDateTime;
                }
                return updatedVehicle;
            }
            // On failure the existing object itself is changed and returned. Because it is the
            // same reference held in Vehicles, the garage entry shows the failure at once.
            existingVehicle.Success = false;
            existingVehicle.ServiceMessage = updatedVehicle.ServiceMessage;

            // ServiceMessage must be non-null here. A "not found" reply also stamps LastUpdated,
            // so the garage throttle then applies to that vehicle as well.
            if (updatedVehicle.ServiceMessage.ToLower().Contains("not found"))
            {
                existingVehicle.LastUpdated = DateTime.UtcNow;
            }
            return existingVehicle;
        }

        /// <summary>
        /// Refreshes non-archived vehicles, filtered by the two flags. Each result replaces its
        /// garage entry, reminder dates are moved forward after any success, and the garage is
        /// saved with auto backup. UpdateResult stays false after the reset: only the counts and
        /// the message change.
        /// </summary>
        public async Task<GarageUpdateResponse> UpdateGarage(bool UpdateVehiclesDueMotOrTax, bool UpdateVehiclesNotUpdatedFor7Days)
        {
            ResetGarageUpdateResponse();
            // Sorted by LastUpdated ticks ascending, and a null key sorts first, so never-updated
            // vehicles go first, then the oldest. The Where runs lazily over a list copy, so
            // replacing entries in Vehicles during the loop does not disturb it.
            var x = Vehicles.ToList().OrderBy(arg => arg.LastUpdated?.Ticks).ToList().Where(i => !i.PVD.Archived);
           
            foreach (var loopVdm in x)
            {
                VelmeVikModel updatedVehicle;
                // With the first flag true, only vehicles whose MOT or tax is due within 30 days
                // or overdue are refreshed. With it false, every non-archived vehicle is
                // refreshed.
                if (((UpdateVehiclesDueMotOrTax == true) && (IsMOTDue(loopVdm) || IsTaxDue(loopVdm))) || (UpdateVehiclesDueMotOrTax == false))
                {
                    // if last updated is less than 7 days ago, MOT / Tax has not changed and in tax, do nothing
                    if (UpdateVehiclesNotUpdatedFor7Days == true)
                    {
                        // A vehicle never updated cannot be skipped by the seven-day rule.
                        if (loopVdm.LastUpdated != null)
                        {
                            var lastUpdated = DateTime.UtcNow - (DateTime)loopVdm.LastUpdated;
                            // A skip is allowed only when nothing is due, the vehicle is taxed,
                            // not SORN, and neither MOT expiry date is in the past. One expired
                            // expiry date is enough to force a refresh.
                            if ((IsMOTDue(loopVdm) == false) && (IsTaxDue(loopVdm) == false) && (loopVdm.VehicleDetails.Taxed) && (loopVdm.VehicleDetails.IsSorn != true) && (!(((loopVdm.VehicleDetails.MotExpiryDate != null) && (loopVdm.VehicleDetails.MotExpiryDate < DateTime.Now)) || ((loopVdm.VehicleDetails.MotExpiryDateDvsa != null) && (loopVdm.VehicleDetails.MotExpiryDateDvsa < DateTime.Now)))))
                            {
                                // TotalDays is fractional. A vehicle updated 6.0 days ago is
                                // skipped, while one updated 6.5 days ago is refreshed.
                                if (lastUpdated.TotalDays <= 6)
                                {
                                    continue;
                                }
                            }
                        }
                    }
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Updating MOT & Tax\nfor " + loopVdm.VehicleDetails.Registration));
                    // Passing true applies UpdateVehicle's recent-update throttle as well, so a
                    // vehicle refreshed moments ago comes back unchanged and still counts as a
                    // success.
                    updatedVehicle = await UpdateVehicle(loopVdm, true);
                    // Finds the slot by registration, because the update may return a new object.
                    // First throws if no garage vehicle has that registration.
                    VelmeVikModel vdmInGarage = Vehicles.ToList().First(vdm => vdm.VehicleDetails.Registration.Equals(updatedVehicle.VehicleDetails.Registration));
                    int IndexInGarage = Vehicles.IndexOf(vdmInGarage);
                    // Replacing by index keeps the vehicle's position in the garage.
                    Vehicles[IndexInGarage] = updatedVehicle;
                    if (updatedVehicle.Success)
                    {
                        garageUpdateResponse.NumberOfSuccessfulVehicleUpdates += 1;
                    }
                    else
                    {
                        garageUpdateResponse.NumberofFailedVehicleUpdates += 1;
                        // Holds only the message from the most recent failure. Earlier messages
                        // are overwritten.
                        garageUpdateResponse.ServerMessage = updatedVehicle.ServiceMessage;
                    }
                }
            }

            // update any ongoing reminders
            if (garageUpdateResponse.NumberOfSuccessfulVehicleUpdates > 0)
            {
                // Runs over every vehicle, archived ones included, but only when at least one
                // update succeeded.
                foreach (var loopVdm in Vehicles.ToList())
                {
                    this.UpdateMotAndTaxReminderDates(loopVdm);
                }
            }
            // The only call in this file that asks SaveGarage for an auto backup.
            await SaveGarage(true, true, true);
            return garageUpdateResponse;
        }

        /// <summary>
        /// Refreshes one vehicle, or applies a supplied model, and replaces it in the garage by
        /// reference. The vehicle must be in Vehicles: IndexOf returns -1 otherwise, and the
        /// indexer then throws.
        /// </summary>
        public async Task<GarageUpdateResponse> UpdateIndividualVehicle(VelmeVikModel vehicleToRefresh, bool isRefreshing, VelmeVikModel newVelmeVikModel = null)
        {
            ResetGarageUpdateResponse();
            // isRefreshing goes in as isGarageUpdate, so true turns on the recent-update throttle
            // and false forces a lookup.
            var updatedVehicle = await UpdateVehicle(vehicleToRefresh, isRefreshing, newVelmeVikModel);
            int IndexInGarage = Vehicles.IndexOf(vehicleToRefresh);
            Vehicles[IndexInGarage] = updatedVehicle;
            if (updatedVehicle.Success)
            {
                garageUpdateResponse.UpdateResult = true;
                garageUpdateResponse.NumberOfSuccessfulVehicleUpdates = 1;
                // Reminder dates are moved forward only after a successful update.
                this.UpdateMotAndTaxReminderDates(updatedVehicle);
            }
            else
            {
                garageUpdateResponse.UpdateResult = false;
                garageUpdateResponse.NumberofFailedVehicleUpdates = 1;
                garageUpdateResponse.ServerMessage = updatedVehicle.ServiceMessage;
            }
            await SaveGarage(true, true, false);
            return garageUpdateResponse;
        }

        /// <summary>
        /// Looks up police stolen status for a garage vehicle, optionally with a VIN, stores the
        /// result and saves. On failure it shows a plain popup or an email-support alert. Repeat
        /// refreshes are throttled with local time, matching the local timestamp written on
        /// success.
        /// </summary>
        public async Task UpdateTccPoliceStolen(VelmeVikModel vehicleToUpdate, string optionalVin, bool isStolenRefresh)
        {
            // check when previously refreshed and, if so, enforce delay between allowable refreshes
            if (vehicleToUpdate.LastStolenCheckDateTime != null && isStolenRefresh)
            {
                // Local time is used on both sides, matching the DateTime.Now stamp written below.
                var difference = DateTime.Now - vehicleToUpdate.LastStolenCheckDateTime;
                if (difference.Value.TotalSeconds < Constants.VEHICLE_UPDATE_THRESHOLD_IN_SECONDS)
                {
                    // The wait is rounded to whole seconds. If 40.4 seconds have passed and the
                    // threshold were 60, the popup would say "20 seconds." This early return
                    // publishes no spinner events.
                    await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", "The stolen status can be checked again in " + string.Format("{0:F0} seconds.", Constants.VEHICLE_UPDATE_THRESHOLD_IN_SECONDS - difference.Value.TotalSeconds), "OK");
                    return;
                }
            }

            // refresh
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Checking stolen status..."));
            string vrm = vehicleToUpdate.VehicleDetails.Registration;
            // Uses the injected simpleService, unlike UpdateVehicle.
            TccPoliceResponse pvr = await simpleService.GetPoliceResponseWithOptionalVin(vrm, optionalVin);
            if (pvr.Success)
            {
                // optionalVin must be non-null here. A non-empty VIN is remembered both as the
                // submitted VIN and as the chassis VIN in the user's data.
                if (optionalVin.Length > 0)
                {
                    vehicleToUpdate.SubmittedStolenVIN = optionalVin;
                    vehicleToUpdate.PVD.UsefulInfo.ChassisVIN = optionalVin;
                }
                // Stamped in local time, only on success, so a failed check does not start the
                // throttle.
                vehicleToUpdate.LastStolenCheckDateTime = DateTime.Now;
                vehicleToUpdate.Police = pvr.Police;
                await SaveGarage(true, true, false);
                hub.Publish(new ViewVehicleDetailsEvent(vehicleToUpdate));
            }
            else
            {
                // A message containing "disabled", in any case, is shown as is. Any other failure
                // offers an email that includes the registration, the VIN and the service's
                // reason.
                if (pvr.ServiceMessage.ToLower().Contains("disabled"))
                {
                    await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", pvr.ServiceMessage, "OK");
                }
                else
                {
                    GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "Sorry, there was an error obtaining the stolen status for this vehicle.\n\nPlease contact us if you need support", "PNC Stolen Status", "Unable to retrieve stolen status\n\nVRM:" + vrm + "\nVIN:" + optionalVin + "\n\nReason:" + pvr.ServiceMessage + "\n\n", true);
                }
            }
            // Both the success and the failure path record the analytics event and dismiss the
            // spinner.
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string> { { "Action", "Refresh Stolen" } });
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
        }

        /// <summary>
        /// Merges a plate-camera search result with the stored garage model of the same
        /// registration, handles the captured image, replaces the garage entry and saves. A vehicle
        /// with that registration must already be in the garage, since the lookup result is
        /// dereferenced without a null check.
        /// </summary>
        public async Task UpdateVehicleFromANPR(VelmeVikModel UpdateVehicle, string ANPRImagePath)
        {
            // first retrive existing details from garage
            VelmeVikModel vdmExisting = GetVdm(UpdateVehicle.VehicleDetails.Registration);

            // A missing model is filled from the stored one. A stored model starting with "-" is
            // not copied; "-" is written instead, the same marker CreateOrReplaceNotifications
            // leaves out of subtitles.
            if (UpdateVehicle.VehicleDetails.Model == null)
            {
                if (!vdmExisting.VehicleDetails.Model.StartsWith("-"))
                {
                    UpdateVehicle.VehicleDetails.Model = vdmExisting.VehicleDetails.Model;
                }
                else
                {
                    UpdateVehicle.VehicleDetails.Model = "-";
                }
            }
            // Unlike UpdateVehicle, this ignores DvsaUnavailable: any result without DVSA results
            // takes the stored MOT history.
            if ((UpdateVehicle.VehicleDetails.DvsaResults == null) || (UpdateVehicle.VehicleDetails.DvsaResults == false))
            {
                UpdateVehicle.VehicleMotData = vdmExisting.VehicleMotData;
            }
            
            // merge old stuff back in
            if (vdmExisting.IsVehicleChecked)
            {
                UpdateVehicle.LatestCheck = vdmExisting.LatestCheck;
                if (vdmExisting.LatestCheck.DetailedInfo != null)
                {
                    UpdateVehicle.ExtendedVehicleInformation = vdmExisting.LatestCheck.DetailedInfo;
                }
            }
            // Same carry-over rule as UpdateVehicle: an internally sourced spec is kept and
            // extended lookup is marked unavailable.
            if (vdmExisting?.DetailedVehicleSpec?.Other?.GalveTorInternalSource != null)
            {
                UpdateVehicle.IsExtendedAvailable = false;
                UpdateVehicle.DetailedVehicleSpec = vdmExisting.DetailedVehicleSpec;
            }
            if (vdmExisting.IsVehicleSalvageChecked)
            {
                UpdateVehicle.VdmSalvageResults = vdmExisting.VdmSalvageResults;
            }
            // The stored PVD object is reused, so the photo changes below apply to the garage's
            // personal data.
            UpdateVehicle.PVD = vdmExisting.PVD;

            // now write new photo if one present
            if (UpdateVehicle.PVD.FirstPhoto != null)
            {
                // FirstPhoto is present but holds no photo, so the captured image becomes the
                // first photo, for premium users only.
                if (UpdateVehicle.PVD.FirstPhoto.HasPhoto == false)
                {
                    // Premium is checked live here rather than read from hasPremiumIap.
                    var purchaseManager = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();
                    if (purchaseManager.HasAnyPremium())
                    {
                        if (ANPRImagePath != null)
                        {
                            Photo ANPRPhoto = new Photo(ANPRImagePath);
                            UpdateVehicle.PVD.Photos.Add(ANPRPhoto);
                            UpdateVehicle.PVD.FirstPhoto = ANPRPhoto;
                        }
                    }
                }
                else
                {
                    if (ANPRImagePath != null)
                    {
                        // The vehicle already has a first photo, so the captured image is not kept
                        // and its file is deleted. A null result is treated as a missing file.
                        IFile file = await FileSystem.Current.GetFileFromPathAsync(ANPRImagePath);

                        if (file != null)
                        {
                            Logger.Log(this, $"UpdateVehicleFromANPR - deleting {ANPRImagePath}");
                            await file.DeleteAsync();

                            Logger.Log(this, $"UpdateVehicleFromANPR - double checking deleted...");
                            // Fetching the file again checks whether the delete took effect. The
                            // result is only logged.
                            IFile deletedFile = await FileSystem.Current.GetFileFromPathAsync(ANPRImagePath);

                            if (deletedFile == null)
                            {
                                Logger.Log(this, $"UpdateVehicleFromANPR - confirmed deleted");
                            }
                            else
                            {
                                Logger.Log(this, $"UpdateVehicleFromANPR - *WARN* seems to still exist!");
                            }
                        }
                        else
                        {
                            Logger.Log(this, $"UpdateVehicleFromANPR - couldn't find photo to delete {ANPRImagePath}");
                        }
                    }
                }
            }
            else
            {
                // VDM has no photo saved, add one
                var purchaseManager = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();
                // For a non-premium user with no photo, the image is neither attached nor deleted
                // here.
                if (purchaseManager.HasAnyPremium())
                {
                    if (ANPRImagePath != null)
                    {
                        Photo ANPRPhoto = new Photo(ANPRImagePath);
                        UpdateVehicle.PVD.Photos.Add(ANPRPhoto);
                        UpdateVehicle.PVD.FirstPhoto = ANPRPhoto;
                    }
                }
            }

            // The slot is found by registration, and the merged model has the same registration as
            // the stored one, so it lands in the stored model's position.
            Vehicles[Vehicles.IndexOf(GetVdm(UpdateVehicle.VehicleDetails.Registration))] = UpdateVehicle;
            UpdateMotAndTaxReminderDates(UpdateVehicle);
            await SaveGarage(true, true, false);
        }

        /// <summary>
        /// Moves the user's MOT and tax reminder dates forward to later official dates, then
        /// recomputes the next reminder. A reminder the user never set is not created.
        /// </summary>
        private void UpdateMotAndTaxReminderDates(VelmeVikModel Vdm)
        {
            // MotDueDate must have a value, because CheckForUpdatedMOTDate casts it without
            // checking.
            if (Vdm.PVD.MotDueDate.HasValue)
            {
                CheckForUpdatedMOTDate(Vdm);
            }
            if (Vdm.PVD.TaxDueDate.HasValue)
            {
                if (Vdm.VehicleDetails.TaxDueDate.HasValue)
                {
                    // The tax reminder only moves later. If the reminder is 1 March and the lookup
                    // says 1 April, it becomes 1 April; if the lookup says 1 February, it stays 1
                    // March.
                    if (DateTime.Compare((DateTime)Vdm.VehicleDetails.TaxDueDate, (DateTime)Vdm.PVD.TaxDueDate) > 0)
                    {
                        Vdm.PVD.TaxDueDate = Vdm.VehicleDetails.TaxDueDate;
                    }
                }
            }
            // Runs whether or not either date changed.
            Vdm.CalculateNextReminderDue();
        }

        /// <summary>
        /// Returns true when the MOT expires within 30 days, or when no valid expiry date is found
        /// from the records. It also returns true in the expired or earlier-expiry cases traced
        /// below. It returns false when expiry is more than 30 days away, when a vehicle under
        /// three years old has no records and its first MOT is not yet near, or when the year
        /// cannot be read.
        /// </summary>
        public bool IsMOTDue(VelmeVikModel Vdm)
        {
            // Starts as due, so every path that breaks out without setting it reports the MOT as
            // due.
            bool IsReminderDue = true;

            if (Vdm.VehicleMotData.Count > 0)
            {
                bool IsPassedVehicle = false;
                // The window is 30 days from now, including the time of day, while expiry dates
                // are compared with today's date at midnight.
                DateTime OneMonthHence = DateTime.Now.AddDays(30);
                // Only the first passed test in list order decides. Failed tests are skipped, and
                // the loop always breaks at the first pass.
                for (int i = 0; i < Vdm.VehicleMotData.Count; i++)
                {
                    if (Vdm.VehicleMotData[i].TestResult)
                    {
                        IsPassedVehicle = true;
                        // Check in this order due to likely case that most recent test might just have an expiry date prior to todays date
                        if (DateTime.Compare(Vdm.VehicleMotData[i].ExpiryDate, DateTime.Today) >= 0)
                        {
                            // Not expired. For example, a pass expiring in 20 days gives true and
                            // one expiring in 45 days gives false.
                            IsReminderDue = DateTime.Compare(Vdm.VehicleMotData[i].ExpiryDate, OneMonthHence) <= 0;
                            break;
                        }
                        else if (Vdm.VehicleDetails.MotExpiryDate.HasValue)
                        {
                            // The record has expired. If the vehicle's MotExpiryDate is earlier
                            // than that record's expiry, the result stays due.
                            if (DateTime.Compare((DateTime)Vdm.VehicleDetails.MotExpiryDate, (DateTime)Vdm.VehicleMotData[i].ExpiryDate) < 0)
                            {
                                break;
                            }
                            else if (DateTime.Compare((DateTime)Vdm.VehicleDetails.MotExpiryDate, DateTime.Today) < 0)
                            {
                                break;
                            }

                            // Reached when MotExpiryDate is today or later and no earlier than the
                            // record's expiry. It is then judged by the same 30-day window.
                            IsReminderDue = DateTime.Compare((DateTime)Vdm.VehicleDetails.MotExpiryDate, OneMonthHence) <= 0;
                        }
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }

                // No passed test at all. A MotExpiryDate today or later uses the 30-day window;
                // otherwise the result stays due.
                if (!IsPassedVehicle)
                {
                    if (Vdm.VehicleDetails.MotExpiryDate.HasValue)
                    {
                        if (DateTime.Compare((DateTime)Vdm.VehicleDetails.MotExpiryDate, DateTime.Today) >= 0)
                        {
                            IsReminderDue = DateTime.Compare((DateTime)Vdm.VehicleDetails.MotExpiryDate, OneMonthHence) <= 0;
                        }
                    }
                }
            }
            else
            {
                // Register for new MOT if vehicle is less than 3 years old
                DateTime OneMonthHence = DateTime.Now.AddDays(30);
                // With no MOT history, the result depends on a year the code can read. Without
                // one, the vehicle is reported not due.
                if (int.TryParse(Vdm.VehicleDetails.Year, out int vehicleYear))
                {
                    // Age is the difference between calendar years, so a vehicle from any day of
                    // the year three years ago counts as 3.
                    int carAge = DateTime.Now.Year - vehicleYear;
                    // The first MOT is taken as three years after the registration date.
                    // Registered 2 years ago, it is a year away, so the result is false.
                    DateTime firstMotDue = Vdm.VehicleDetails.DateOfRegistration.AddYears(3);
                    // Both conditions must hold. A vehicle past its first MOT date, or older than
                    // three calendar years, falls back to the MotExpiryDate checks.
                    if ((DateTime.Compare(DateTime.Today, firstMotDue) < 0) && (carAge <= 3))
                    {
                        IsReminderDue = DateTime.Compare(firstMotDue, OneMonthHence) <= 0;
                    }
                    else if (Vdm.VehicleDetails.MotExpiryDate.HasValue)
                    {
                        if (DateTime.Compare((DateTime)Vdm.VehicleDetails.MotExpiryDate, DateTime.Today) >= 0)
                        {
                            IsReminderDue = DateTime.Compare((DateTime)Vdm.VehicleDetails.MotExpiryDate, OneMonthHence) <= 0;
                        }
                    }
                    else
                    {
                        // No records, not a new vehicle and no expiry date means not due, which
                        // differs from the tested-vehicle branch.
                        IsReminderDue = false;
                    }
                }
                else
                {
                    IsReminderDue = false;
                }
            }
            return IsReminderDue;
        }

        /// <summary>
        /// Returns false when no tax date exists or the date is more than 30 days away. It returns
        /// true when the date falls from today up to 30 days ahead, or when it is before today.
        /// </summary>
        public bool IsTaxDue(VelmeVikModel Vdm)
        {
            // Include taxDue Overdue 
            bool deemedDue = true;
            // A missing tax date is never due.
            if (Vdm.VehicleDetails.TaxDueDate.HasValue)
            {
                DateTime OneMonthHence = DateTime.Now.AddDays(30);
                // The start of the window is compared with today at midnight and the end with now
                // plus 30 days, time included.
                int compareToDateNow = DateTime.Compare((DateTime)Vdm.VehicleDetails.TaxDueDate, DateTime.Today);
                int compareToDateNowPlus30 = DateTime.Compare((DateTime)Vdm.VehicleDetails.TaxDueDate, OneMonthHence);
                // A date before today skips this block and keeps the initial true, so overdue tax
                // counts as due.
                if (compareToDateNow >= 0)
                {
                    if (compareToDateNowPlus30 <= 0)
                    {
                        deemedDue = true;
                    }
                    else
                    {
                        deemedDue = false;
                    }
                }
            }
            else
            {
                deemedDue = false;
            }
            return deemedDue;
        }

        /// <summary>
        /// Adds one vehicle's notifications for a single dated item to the list. Premium users get
        /// reminders on the day, 1, 7, 14 and 30 days before; others get one reminder 5 days
        /// before. Callers pass the section title as subTitle and the vehicle description as
        /// prefix.
        /// </summary>
        private void AddStandardNotifications(List<NotificationData> notifications, string subTitle, string prefix, DateTime originalDateTime, string reason, bool snap, bool test, VelmeVikModel vdm, NotificationTypeEnum notificationType)
        {
            DateTime when;
            // snap is false only for test-format registrations, whose exact test times must be
            // kept.
            if (snap)
            {
                // Moves the time to 07:00 on the same day. The jitter below adds up to 300
                // minutes: a draw of 0.5 adds 150 minutes, giving 09:30, so snapped notifications
                // fall between 07:00 and 12:00.
                when = SnapToHour(originalDateTime, 7);
                // add a random delay to notifications so if many set up at same time, user will (normally) get notifications spaced out over this timespan
                double rando = notificationRandom.NextDouble();
                when = when.AddMinutes(rando * 60 * 5);
            }
            else
            {
                when = originalDateTime;
            }

            // Test registrations get an extra notification at the unsnapped due time, worded as if
            // it were seven days ahead, so the text can be checked at once.
            if (test)
            {
                notifications.Add(new NotificationData(when, Constants.NOTIFICATION_TITLE, subTitle, prefix + reason + " in 7 days" + string.Format(" on {0:dd MMM yyyy}", originalDateTime.Date), vdm, notificationType));
            }
            // Every offset is taken from the snapped, jittered time, while the date shown in the
            // text is the original due date.
            if (hasPremiumIap)
            {
                notifications.Add(new NotificationData(when, Constants.NOTIFICATION_TITLE, subTitle, prefix + reason + " today", vdm, notificationType));
                notifications.Add(new NotificationData(when.AddDays(-1), Constants.NOTIFICATION_TITLE, subTitle, prefix + reason + " tomorrow", vdm, notificationType));
                notifications.Add(new NotificationData(when.AddDays(-7), Constants.NOTIFICATION_TITLE, subTitle, prefix + reason + " in 7 days" + string.Format(" on {0:dd MMM yyyy}", originalDateTime.Date), vdm, notificationType));
                notifications.Add(new NotificationData(when.AddDays(-14), Constants.NOTIFICATION_TITLE, subTitle, prefix + reason + " in 14 days" + string.Format(" on {0:dd MMM yyyy}", originalDateTime.Date), vdm, notificationType));
                notifications.Add(new NotificationData(when.AddDays(-30), Constants.NOTIFICATION_TITLE, subTitle, prefix + reason + " in 30 days" + string.Format(" on {0:dd MMM yyyy}", originalDateTime.Date), vdm, notificationType));
            }
            else
            {
                // Non-premium users get a single reminder, five days before.
                notifications.Add(new NotificationData(when.AddDays(-5), Constants.NOTIFICATION_TITLE, subTitle, prefix + reason + " in 5 days" + string.Format(" on {0:dd MMM yyyy}", originalDateTime.Date), vdm, notificationType));
            }
        }

        /// <summary>
        /// Deletes every scheduled local notification and rebuilds them from all non-archived
        /// vehicles. Only notifications in the future are kept, ordered by time, and at most 50 are
        /// scheduled. Declared async void, so callers cannot await it or catch its exceptions.
        /// </summary>
        public async void CreateOrReplaceNotifications()
        {
            // first check premium status
            var purchaseManager = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();
            // The premium flag is refreshed before the semaphore is taken, so it is shared state
            // written outside the lock.
            hasPremiumIap = purchaseManager.HasAnyPremium();

            // A second run waits here until the first has finished creating its notifications.
            await notificationSemaphore.WaitAsync();
            try
            {
            // Every existing notification is removed first, so each run fully replaces the
            // schedule.
            localNotificationService.DeleteNotifications();

            List<NotificationData> notifications = new List<NotificationData>();

            // Counts every element the filter sees, nulls included, so the log gives each null's
            // position in Vehicles.
            int index = 0;

            // Null and archived vehicles are skipped.
            foreach (VelmeVikModel vdm in Vehicles.Where(i =>
            {
                if (i == null)
                {
                    Logger.Log(this, $"Warning - detected null VDM in garage at index:{index}");
                }
                ++index;
                return (i != null) && !i.PVD.Archived;
            }))
            {
                // Builds the message prefix, e.g. "AB12CDE FORD FOCUS " or "AB12CDE FORD " when
                // the model starts with "-". Model must be non-null.
                string subTitle = vdm.VehicleDetails.Registration + " " + vdm.VehicleDetails.Make + (vdm.VehicleDetails.Model.StartsWith("-") ? " " : " " + vdm.VehicleDetails.Model + " ");
                // The two flags are always opposites, so test registrations keep exact times and
                // get the extra immediate notification.
                bool snap = !SimpleService.IsRegistrationInTestFormat(vdm.VehicleDetails.Registration);
                bool test = SimpleService.IsRegistrationInTestFormat(vdm.VehicleDetails.Registration);
                PersonalVelmeVikModel pvd = vdm.PVD;
                // Each dated item with a value gets its own set of notifications. One vehicle with
                // every date set can therefore give up to 16 sets.
                if (pvd.MotDueDate != null)
                {
                    AddStandardNotifications(notifications, "MOT Due", subTitle, (DateTime)pvd.MotDueDate, "MOT expires", snap, test, vdm, NotificationTypeEnum.ReminderForMot);
                }
                if (pvd.TaxDueDate != null)
                {
                    AddStandardNotifications(notifications, "Tax Due", subTitle, (DateTime)pvd.TaxDueDate, "tax due", snap, test, vdm, NotificationTypeEnum.ReminderForTax);
                }
                if (pvd.InsuranceData != null)
                {
                    if (pvd.InsuranceData.RenewalDate != null)
                    {
                        AddStandardNotifications(notifications, "Insurance Due", subTitle, (DateTime)pvd.InsuranceData.RenewalDate, "insurance expires", snap, test, vdm, NotificationTypeEnum.ReminderForInsurance);
                    }
                }
                if(pvd.BreakdownData != null)
                {
                    if (pvd.BreakdownData.RenewalDate != null)
                    {
                        AddStandardNotifications(notifications, "Breakdown Due", subTitle, (DateTime)pvd.BreakdownData.RenewalDate, "breakdown expires", snap, test, vdm, NotificationTypeEnum.ReminderForBreakdown);
                    }
                }
                if (pvd.ServiceData != null)
                {
                    if (pvd.ServiceData.ServiceDueDate != null)
                    {
                        AddStandardNotifications(notifications, "Service Due", subTitle, (DateTime)pvd.ServiceData.ServiceDueDate, "service due", snap, test, vdm, NotificationTypeEnum.ReminderForService);
                    }
                }
                if (pvd.ServiceData != null)
                {
                    if (pvd.ServiceData.CambeltDueDate != null)
                    {
                        AddStandardNotifications(notifications, "Cambelt Due", subTitle, (DateTime)pvd.ServiceData.CambeltDueDate, "cambelt due", snap, test, vdm, NotificationTypeEnum.ReminderForCambelt);
                    }
                }
                if (pvd.WarrantyData != null)
                {
                    if (pvd.WarrantyData.RenewalDate != null)
                    {
                        AddStandardNotifications(notifications, "Warranty Due", subTitle, (DateTime)pvd.WarrantyData.RenewalDate, "warranty expires", snap, test, vdm, NotificationTypeEnum.ReminderForWarranty);
                    }
                }
                if (pvd.CustomReminderDueDate != null)
                {
                    // Default labels number the first custom slot 1 and the eight
                    // CustomReminderData slots 2 to 9. The texts must be non-null, since Length is
                    // read.
                    string customReminderText = "custom 1 reminder expires";
                    if (pvd.CustomReminderText.Length > 0)
                    {
                        customReminderText = pvd.CustomReminderText + " expires";
                    }
                    AddStandardNotifications(notifications, "Custom Reminder Due", subTitle, (DateTime)pvd.CustomReminderDueDate, customReminderText, snap, test, vdm, NotificationTypeEnum.ReminderForCustom);
                }
                if (pvd.CustomReminderData.CustomReminderDueDate1 != null)
                {
                    string customReminderText1 = "custom 2 reminder expires";
                    if (pvd.CustomReminderData.CustomReminderText1.Length > 0)
                    {
                        customReminderText1 = pvd.CustomReminderData.CustomReminderText1 + " expires";
                    }
                    AddStandardNotifications(notifications, "Custom Reminder Due", subTitle, (DateTime)pvd.CustomReminderData.CustomReminderDueDate1, customReminderText1, snap, test, vdm, NotificationTypeEnum.ReminderForCustom1);
                }
                if (pvd.CustomReminderData.CustomReminderDueDate2 != null)
                {
                    string customReminderText2 = "custom 3 reminder expires";
                    if (pvd.CustomReminderData.CustomReminderText2.Length > 0)
                    {
                        customReminderText2 = pvd.CustomReminderData.CustomReminderText2 + " expires";
                    }
                    AddStandardNotifications(notifications, "Custom Reminder Due", subTitle, (DateTime)pvd.CustomReminderData.CustomReminderDueDate2, customReminderText2, snap, test, vdm, NotificationTypeEnum.ReminderForCustom2);
                }
                if (pvd.CustomReminderData.CustomReminderDueDate3 != null)
                {
                    string customReminderText3 = "custom 4 reminder expires";
                    if (pvd.CustomReminderData.CustomReminderText3.Length > 0)
                    {
                        customReminderText3 = pvd.CustomReminderData.CustomReminderText3 + " expires";
                    }
                    AddStandardNotifications(notifications, "Custom Reminder Due", subTitle, (DateTime)pvd.CustomReminderData.CustomReminderDueDate3, customReminderText3, snap, test, vdm, NotificationTypeEnum.ReminderForCustom3);
                }
                if (pvd.CustomReminderData.CustomReminderDueDate4 != null)
                {
                    string customReminderText4 = "custom 5 reminder expires";
                    if (pvd.CustomReminderData.CustomReminderText4.Length > 0)
                    {
                        customReminderText4 = pvd.CustomReminderData.CustomReminderText4 + " expires";
                    }
                    AddStandardNotifications(notifications, "Custom Reminder Due", subTitle, (DateTime)pvd.CustomReminderData.CustomReminderDueDate4, customReminderText4, snap, test, vdm, NotificationTypeEnum.ReminderForCustom4);
                }
                if (pvd.CustomReminderData.CustomReminderDueDate5 != null)
                {
                    string customReminderText5 = "custom 6 reminder expires";
                    if (pvd.CustomReminderData.CustomReminderText5.Length > 0)
                    {
                        customReminderText5 = pvd.CustomReminderData.CustomReminderText5 + " expires";
                    }
                    AddStandardNotifications(notifications, "Custom Reminder Due", subTitle, (DateTime)pvd.CustomReminderData.CustomReminderDueDate5, customReminderText5, snap, test, vdm, NotificationTypeEnum.ReminderForCustom5);
                }
                if (pvd.CustomReminderData.CustomReminderDueDate6 != null)
                {
                    string customReminderText6 = "custom 7 reminder expires";
                    if (pvd.CustomReminderData.CustomReminderText6.Length > 0)
                    {
                        customReminderText6 = pvd.CustomReminderData.CustomReminderText6 + " expires";
                    }
                    AddStandardNotifications(notifications, "Custom Reminder Due", subTitle, (DateTime)pvd.CustomReminderData.CustomReminderDueDate6, customReminderText6, snap, test, vdm, NotificationTypeEnum.ReminderForCustom6);
                }
                if (pvd.CustomReminderData.CustomReminderDueDate7 != null)
                {
                    string customReminderText7 = "custom 8 reminder expires";
                    if (pvd.CustomReminderData.CustomReminderText7.Length > 0)
                    {
                        customReminderText7 = pvd.CustomReminderData.CustomReminderText7 + " expires";
                    }
                    AddStandardNotifications(notifications, "Custom Reminder Due", subTitle, (DateTime)pvd.CustomReminderData.CustomReminderDueDate7, customReminderText7, snap, test, vdm, NotificationTypeEnum.ReminderForCustom7);
                }
                if (pvd.CustomReminderData.CustomReminderDueDate8 != null)
                {
                    string customReminderText8 = "custom 9 reminder expires";
                    if (pvd.CustomReminderData.CustomReminderText8.Length > 0)
                    {
                        customReminderText8 = pvd.CustomReminderData.CustomReminderText8 + " expires";
                    }
                    AddStandardNotifications(notifications, "Custom Reminder Due", subTitle, (DateTime)pvd.CustomReminderData.CustomReminderDueDate8, customReminderText8, snap, test, vdm, NotificationTypeEnum.ReminderForCustom8);
                }
            }


            // The count before filtering is kept only for the log line below.
            int num = notifications.Count;
            // put in order and then filter out any in the past
            notifications = notifications.OrderBy(arg => arg.When).ToList();
            // Only strictly future times survive, compared as UTC ticks. Items dated today, before
            // 07:00 plus jitter, may still survive.
            notifications = notifications.FindAll(obj => obj.When.ToUniversalTime().Ticks > DateTime.Now.ToUniversalTime().Ticks);
            Logger.Log(this, "Notifications before:" + num.ToString() + " after:" + notifications.Count.ToString());

            // Badges number the surviving notifications 1, 2, 3… in time order.
            int badge = 0;
            List<NotificationData> notificationBatch = new List<NotificationData>();
            foreach (NotificationData notification in notifications)
            {
                // If 120 notifications are in the future, only the earliest 50 are scheduled, and
                // the 50th carries the launch-the-app message instead of its own text.
                notification.Badge = ++badge;

                // As android limits number of notifications, we need to inform the user. Its a cut down version, tell them to launch the app to get all notifications set up
                if (badge >= 50)
                {
                    notification.Message = "Please launch GalveTor to continue receiving notifications for MOT, tax and insurance";
                }

                // Platforms without batch support get one create call per notification, awaited in
                // turn. The others are collected for a single batch call.
                if (!localNotificationService.IsArrayOfNotificationsSupported())
                {
                    await localNotificationService.CreateNotification(notification);
                }
                else
                {
                    notificationBatch.Add(notification);
                }

                if (badge >= 50)
                {
                    break;
                }
            }
            // The batch call happens after the loop, so it also runs with an empty list when no
            // notification was in the future.
            if (localNotificationService.IsArrayOfNotificationsSupported())
            {
                await localNotificationService.CreateNotifications(notificationBatch);
            }
            }
            finally
            {
                notificationSemaphore.Release();
            }
        }

        /// <summary>
        /// Keeps the date and Kind, and sets the given hour with zero minutes, seconds and
        /// milliseconds. For example, 14 March 16:42 with hour 7 gives 14 March 07:00:00.
        /// </summary>
        private DateTime SnapToHour(DateTime when, int hour)
        {
            return new DateTime(when.Year, when.Month, when.Day, hour, 0, 0, 0, when.Kind);
        }

        /// <summary>
        /// Removes a vehicle that is in the garage, or adds one that is not if the limits allow. On
        /// an add it can set automatic reminders and show the reminder-settings popup. After any
        /// add or remove it saves and publishes the new membership. It returns true when the garage
        /// changed; a refused add returns false without saving.
        /// </summary>
        public async Task<bool> ToggleVehicleInGarage(VelmeVikModel vdm)
        {
            bool ReturnVal = false;
            try
            {
                // A null model does nothing and returns false.
                if (vdm != null)
                {
                    // Contains uses the model's equality, not a registration match.
                    if (Vehicles.Contains(vdm))
                    {
                        // The photo file is deleted after the vehicle leaves the list.
                        Vehicles.Remove(vdm);
                        await PhotoService.DeletePhotoFile(vdm);
                        ReturnVal = true;
                    }
                    else
                    {
                        // Below the free limit the vehicle is added without asking the purchase
                        // manager.
                        if (Vehicles.Count < Constants.LEGACY_NON_PREMIUM_MAX_GARAGE_SIZE)
                        {
                            Logger.LogInfo("Adding vehicle as garage is inside freemium limit");
                            vdm.PVD.Archived = false;
                            vdm.PVD.DateAddedToGarage = DateTime.Now.ToLocalTime();
                            Vehicles.Add(vdm);
                            ReturnVal = true;
                        }
                        else
                        {
                            Logger.LogInfo(
                                "Garage size is bigger than freemium limit");
                            // The full limit is looked up only once the garage has reached the
                            // free size.
                            int garageLimit = await GarageLimit();
                            // GarageSize counts archived vehicles too. A vehicle with its own
                            // purchase is added even when the garage is full.
                            bool spaceInGarage = GarageSize < garageLimit;
                            Logger.LogInfo($"spaceInGarage={spaceInGarage}, garageLimit={garageLimit} garageSize={GarageSize}, archivedGarageSize={ArchivedGarageSize}, purchaseCount={PurchaseCount}, VDM HasPurchase: {vdm.HasPurchase}");
                            if (spaceInGarage || vdm.HasPurchase)
                            {
                                Logger.LogInfo("Adding vehicle");
                                vdm.PVD.Archived = false;
                                vdm.PVD.DateAddedToGarage = DateTime.Now.ToLocalTime();
                                Vehicles.Add(vdm);
                                ReturnVal = true;
                            }
                            else
                            {
                                Logger.LogInfo("not adding to garage as exceeded limit");
                                // Returns before saving or publishing, so listeners hear nothing
                                // about a refused add.
                                return false;
                            }
                        }
                        // Automatic reminders apply only to vehicles just added, and only when the
                        // user setting is on.
                        if (ReturnVal && UserSettingsService.Instance.UserSettings.AutoSetReminders)
                        {
                            // An existing MOT reminder is kept. Otherwise the calculated date is
                            // used, or today's date at midnight when nothing can be calculated.
                            if (vdm.PVD.MotDueDate == null)
                            {
                                var motDueDate = Utility.CalcMotDueDate(vdm);
                                if (motDueDate == null)
                                {
                                    vdm.PVD.MotDueDate = DateTime.Now.Date;
                                }
                                else
                                {
                                    vdm.PVD.MotDueDate = motDueDate;
                                }
                            }
                            // The tax reminder is always overwritten: the lookup's tax date, or
                            // yesterday when there is none. Yesterday is past, so every
                            // notification for it is filtered out.
                            if (vdm.VehicleDetails.TaxDueDate != null)
                            {
                                vdm.PVD.TaxDueDate = vdm.VehicleDetails.TaxDueDate;
                            }
                            else
                            {
                                vdm.PVD.TaxDueDate = DateTime.Now.AddDays(-1);
                            }
                            // Permission is requested after the reminder dates are set.
                            hub.Publish(new NotificationPermissionCheckRequiredEvent());

                            if (androidReminderSettings == null)
                            {
                                androidReminderSettings = new AndroidReminderSettings();
                            }
                            
                            // The popup is shown only when the refreshed settings ask for it.
                            // Utility.DisplayPopup receives the push as a callback.
                            await androidReminderSettings.RefreshAndroidReminderProperties();
                            if (androidReminderSettings.DisplayAndroidReminderSettings)
                            {
                                AndroidReminderSettingsPopup popup = new AndroidReminderSettingsPopup();
                                await Utility.DisplayPopup(popup, typeof(AndroidReminderSettingsPopup), "AndroidReminderSettingsPopup", async () =>
                                {
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, false);
                                });
                            }
                        }
                        // Recomputed for every add, with or without automatic reminders.
                        vdm.CalculateNextReminderDue();
                    }
                    // No auto backup is requested, and the notification rebuild is posted by
                    // SaveGarage.
                    await SaveGarage(true, true, false);
                    bool isInGarage = IsInGarage(vdm);
                    Logger.Log(this, $"ToggleVehicleInGarageEvent reg:{vdm.VehicleDetails.Registration} in:{isInGarage}");
                    // Membership is checked again after saving, so the event reports whether the
                    // vehicle is now in the garage.
                    hub.Publish(new ToggleVehicleInGarageEvent(vdm, isInGarage));
                }
            }
            catch (Exception ex)
            {
                // Whatever ReturnVal held when the exception was thrown is returned, so the garage
                // may already have changed.
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_TOGGLE_IN_GARAGE_ERROR, this, ex);
                GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "Sorry, there was an error adding / removing a vehicle from the garage.  Please contact us if you need support.", "Caught Exception", "VelmeVikService.ToggleVehicleInGarage()\n\n" + ex.Message, true);
            }
            return ReturnVal;
        }

        /// <summary>
        /// Checks by model equality, while the string overload checks by registration.
        /// </summary>
        public bool IsInGarage(VelmeVikModel Vdm)
        {
            return Vehicles.Contains(Vdm);
        }

        /// <summary>
        /// Exact, case-sensitive registration match. Every garage vehicle must have a registration.
        /// </summary>
        public bool IsInGarage(string vehicleReg)
        {
            return Vehicles.FirstOrDefault(vdm => vdm.VehicleDetails.Registration.Equals(vehicleReg)) != null;
        }

        /// <summary>
        /// Returns the first vehicle with exactly this registration, or null when none matches.
        /// </summary>
        public VelmeVikModel GetVdm(string vehicleReg)
        {
            return Vehicles.FirstOrDefault(vdm => vdm.VehicleDetails.Registration.Equals(vehicleReg));
        }

        /// <summary>
        /// Persists the garage, with test dates applied first, and posts a notification rebuild. It
        /// can also upload summary stats and run the gated auto backup. Every caller in this file
        /// passes true for ignoreVehicleCheckCount, so an empty garage is also written.
        /// </summary>
        public async Task SaveGarage(bool ignoreVehicleCheckCount, bool shouldAttemptSendingSummaryStats, bool shouldAutoBackup = false)
        {
            // The write and the notification rebuild are skipped only for an empty garage when the
            // caller does not force them.
            if ((Vehicles.Count > 0) || (ignoreVehicleCheckCount))
            {
                // override real MOT dates (and consequently TAX dates etc) with our test date format
                foreach (var loopVdm in Vehicles)
                {
                    string reg = loopVdm.VehicleDetails.Registration;
                    // Test registrations get dates derived from the registration text, so their
                    // notifications fire within minutes of each other today.
                    if (SimpleService.IsRegistrationInTestFormat(reg))
                    {
                        // these are used to play with notificationDates
                        DateTime now = DateTime.Now;
                        // Characters 4–5 give the hour and 6–7 the minute, so the registration
                        // needs at least eight characters. Text that is not a number leaves 0.
                        int.TryParse(reg.Substring(4, 2), out int hour);
                        int.TryParse(reg.Substring(6, 2), out int minute);
                        try
                        {
                            // Clamped so that, for example, "99" and "75" become 23:59 instead of
                            // an invalid time.
                            hour = Math.Min(hour, 23);
                            minute = Math.Min(minute, 59);

                            // With hour 09 and minute 30, the dates are: MOT 09:30:00, tax
                            // 09:30:30, insurance 09:31:00, breakdown 09:31:30, service 09:32:00,
                            // cambelt 09:32:30, warranty 09:33:00 and custom 09:33:30.
                            loopVdm.PVD.MotDueDate = new DateTime(now.Year, now.Month, now.Day, hour, minute, 0);
                            loopVdm.PVD.TaxDueDate = loopVdm.PVD.MotDueDate.Value.AddSeconds(30);
                            // Insurance and breakdown data are replaced by new objects, while
                            // service and warranty data are edited in place.
                            loopVdm.PVD.InsuranceData = new InsuranceData();
                            loopVdm.PVD.InsuranceData.RenewalDate = loopVdm.PVD.TaxDueDate.Value.AddSeconds(30);
                            loopVdm.PVD.BreakdownData = new BreakdownData();
                            loopVdm.PVD.BreakdownData.RenewalDate = loopVdm.PVD.InsuranceData.RenewalDate.Value.AddSeconds(30);
                            loopVdm.PVD.ServiceData.ServiceDueDate = loopVdm.PVD.BreakdownData.RenewalDate.Value.AddSeconds(30);
                            loopVdm.PVD.ServiceData.CambeltDueDate = loopVdm.PVD.ServiceData.ServiceDueDate.Value.AddSeconds(30);
                            loopVdm.PVD.WarrantyData.RenewalDate = loopVdm.PVD.ServiceData.CambeltDueDate.Value.AddSeconds(30);
                            loopVdm.PVD.CustomReminderDueDate = loopVdm.PVD.WarrantyData.RenewalDate.Value.AddSeconds(30);
                            loopVdm.PVD.CustomReminderText = "TESTING CUSTOM";
                        }
                        catch (Exception ex)
                        {
                            AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_PROBLEM_SETTING_TEST_NOTIFICATION, this, ex);
                        }
                    }
                }
                // The save time is written in UTC.
                localStorageService.storeString(Constants.STORAGE_KEY_FOR_GARAGE, JsonConvert.SerializeObject(Vehicles));
                localStorageService.storeString(Constants.STORAGE_KEY_FOR_LAST_GARAGE_SAVE_TIME, DateTime.UtcNow.ToString());

                // Posted to the main thread and not awaited, so SaveGarage returns before the
                // notifications are rebuilt.
                Device.BeginInvokeOnMainThread(() =>
                {
                    CreateOrReplaceNotifications();
                    Logger.Log(this, " SaveGarage EDT completed");
                });
            }

            // Runs even when nothing was written, and its exceptions are only logged.
            if (shouldAttemptSendingSummaryStats)
            {
                // Upload vehicle data as a summary, asynchronously
                try
                {
                    // Uses the injected service.
                    await simpleService.BackupGarageToServer(Vehicles, true, localStorageService);
                }
                catch (Exception ex)
                {
                    Logger.Log(this, "SaveGarage summary stats completed with exception:'" + ex?.Message + "'");
                }
            }

            // Only UpdateGarage asks for this.
            if (shouldAutoBackup)
            {
                await PerformAutoBackup();
            }
        }

        /// <summary>
        /// Backs up the garage only when every check passes, in this order: user setting, server
        /// flag, changed hash, no backup yet today, cached premium flag, logged in. On success it
        /// records the time and the hash taken before the backup.
        /// </summary>
        private async Task PerformAutoBackup()
        {
            String notRunMsg = "Auto Backup Not Run -";
            if (UserSettingsService.Instance.UserSettings.GarageAutoBackup == false)
            {
                Logger.LogDebug($"{notRunMsg} User Disabled");
                return;
            }


            // The server response is fetched before the cheaper local checks. A null or failed
            // response also stops the backup.
            StartupResponse startup = await simpleService.GetStartupResponse(false, false);
            if ((startup == null || startup.Success == false || startup.GarageAutoBackupEnabled == false))
            {
                Logger.LogDebug($"{notRunMsg} Admin Disabled");
                return;
            }

            // The hash is of the stored garage JSON with LastUpdated cleared. It is computed now
            // and stored only after the backup succeeds.
            var (backupRequired, newHash) = BackupRequired();
            if (backupRequired == false)
            {
                Logger.LogDebug($"{notRunMsg} No Change");
                return;
            }

            // Compared by UTC date, so one automatic backup runs at most once per UTC day.
            if (HasBackedUpToday())
            {
                Logger.LogDebug($"{notRunMsg} Already backed up today");
                return;
            }

            // Reads the cached flag from the last notification rebuild or CheckForPremium.
            if (hasPremiumIap == false)
            {
                Logger.LogDebug($"{notRunMsg} Non-Premium User");
                return;
            }

            var authService = NinjectKernel.Instance.kernel.Get<AuthService>();
            if (authService.IsLoggedIn() == false)
            {
                Logger.LogDebug($"{notRunMsg} User Not Logged In");
                return;
            }            

            // A null result is treated as success. Any other value is logged as the failure text.
            var backupFile = await NinjectKernel.Instance.kernel.Get<BackupService>().BackupGarage(GalveTorApp.GetCurrentPage(), true);
            if (backupFile == null)
            {
                Logger.LogDebug($"Auto Backup Complete");
                StoreBackupMetadata(DateTime.UtcNow, newHash);
            }
            else
            {
                Logger.LogError($"{notRunMsg}{backupFile}");
            }
        }

        /// <summary>
        /// True when the stored backup time falls on today's UTC date. A missing or unreadable
        /// value gives false. A backup at 23:30 UTC yesterday gives false after midnight UTC.
        /// </summary>
        public bool HasBackedUpToday()
        {
            var lastBackup = localStorageService.getValueAsString(Constants.STORAGE_KEY_FOR_LAST_BACKUP_TIME, "");

            if (lastBackup == "")
            {
                return false;
            }

            // The stored text is parsed with the current culture and compared by date only.
            if (!DateTime.TryParse(lastBackup, out var lastBackupTimestamp))
            {
                return false;
            }

            return DateTime.UtcNow.Date == lastBackupTimestamp.Date;
        }

        /// <summary>
        /// Round-trips the garage JSON with every LastUpdated cleared, so refresh timestamps alone
        /// do not change the backup hash. Null input gives null.
        /// </summary>
        private string CleanVehiclesForDiff(string jsonIn)
        {
            if (jsonIn == null)
            {
                return null;
            }

            // The copy is a fresh deserialisation, so clearing LastUpdated does not touch
            // Vehicles.
            RangeObservableCollection<VelmeVikModel> vehicleCollection = JsonConvert.DeserializeObject<RangeObservableCollection<VelmeVikModel>>(jsonIn);

            foreach (var vehicle in vehicleCollection)
            {
                vehicle.LastUpdated = null;
            }

            return JsonConvert.SerializeObject(vehicleCollection);
        }

        /// <summary>
        /// Records the backup time and garage hash for HasBackedUpToday and BackupRequired. It can
        /// be called with no arguments, in which case it uses now in UTC and the hash of the garage
        /// saved at that moment.
        /// </summary>
        public void StoreBackupMetadata(DateTime dateTime = default(DateTime), string hash = null)
        {
            var timestamp = DateTime.UtcNow;
            // default(DateTime) is treated as "not given".
            if (dateTime != default(DateTime))
            {
                timestamp = dateTime;
            }

            localStorageService.storeString(Constants.STORAGE_KEY_FOR_LAST_BACKUP_TIME, timestamp.ToString());

            // A supplied hash is stored as given. Otherwise it is recomputed from storage.
            var vehicleHash = hash ?? GetSavedVehiclesHash();
            localStorageService.storeString(Constants.STORAGE_KEY_FOR_LAST_BACKUP_HASH, vehicleHash);

            Logger.LogDebug($"Backup Completed. timestamp={timestamp.ToString("U")} with hash={vehicleHash}");
        }

        /// <summary>
        /// MD5 of the UTF-8 bytes of the cleaned saved garage, as 32 lowercase hex characters. A
        /// garage must already be saved.
        /// </summary>
        private string GetSavedVehiclesHash()
        {
            var garage = localStorageService.getValueAsString(Constants.STORAGE_KEY_FOR_GARAGE);
            var vehicleString = CleanVehiclesForDiff(garage);

            var md5 = MD5.Create();
            var inputBytes = Encoding.UTF8.GetBytes(vehicleString);
            var hash = md5.ComputeHash(inputBytes);
            // BitConverter writes bytes as "0A-FF"; removing the dashes and lowercasing gives
            // "0aff".
            var sb = BitConverter.ToString(hash).Replace("-", "").ToLower();

            return sb;
        }

        /// <summary>
        /// The first item is true when no hash was stored or the stored hash differs from the
        /// current one. The current hash is returned as well, so the caller can store it after a
        /// successful backup.
        /// </summary>
        public (bool, string) BackupRequired()
        {
            var lastBackupHash = localStorageService.getValueAsString(Constants.STORAGE_KEY_FOR_LAST_BACKUP_HASH);

            var currentHash = GetSavedVehiclesHash();
            // Despite its name, this variable holds "backup needed", not equality.
            var equal = lastBackupHash == null || lastBackupHash != currentHash;

            return (equal, currentHash);
        }

        /// <summary>
        /// A vehicle not yet in the garage goes through the normal toggle, so the limits can still
        /// refuse it. A vehicle already there is simply saved.
        /// </summary>
        public async Task EnsureVdmInGarage(VelmeVikModel vdm, string source)
        {
            // Instance is the same object as this, since the constructor is private.
            if (!Instance.IsInGarage(vdm))
            {
                Logger.Log(this, source + " VDM isn't in garage, toggling in.");
                await Instance.ToggleVehicleInGarage(vdm);
            }
            else
            {
                Logger.Log(this, $"{source} VDM is in garage, saving.");
                await Instance.SaveGarage(true, true, false);
            }
        }

        /// <summary>
        /// Replaces the history with the stored list when one exists. Errors are reported and leave
        /// the current list unchanged. Returns the live list.
        /// </summary>
        public List<SearchHistoryModel> LoadSearchHistory()
        {
            try
            {
                string savedFavourites = localStorageService.getValueAsString(Constants.STORAGE_KEY_FOR_SEARCH_HISTORY);
                // A null value means no history has been saved, so the current list is kept.
                if (savedFavourites != null)
                {
                    List<SearchHistoryModel> deserializedSearchHistory = JsonConvert.DeserializeObject<List<SearchHistoryModel>>(savedFavourites);
                    SearchHistory.Clear();
                    SearchHistory.AddRange(deserializedSearchHistory);
                }
            }
            catch (Exception ex)
            {
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_PROBLEM_LOADING_SEARCH_HISTORY, this, ex);
            }
            return SearchHistory;
        }

        /// <summary>
        /// Writes the whole list. A failure is reported and the user is offered an email.
        /// </summary>
        public void SaveSearchHistory()
        {
            try
            {
                localStorageService.storeString(Constants.STORAGE_KEY_FOR_SEARCH_HISTORY, JsonConvert.SerializeObject(SearchHistory));
            }
            catch (Exception ex)
            {
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_PROBLEM_SAVING_SEARCH_HISTORY, this, ex);
                GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "Sorry, there was an error saving search history.  Please contact us if you need support", "Caught Exception", "VelmeVikService.SaveSearchHistory()\n\n" + ex.Message, true);
            }
        }

        /// <summary>
        /// Adds the vehicle as the newest history entry and removes an older entry for the same
        /// vehicle. History is capped at 200 entries and saved. ERROR_STATE records how far the
        /// steps got, for the exception report.
        /// </summary>
        public void AddToSearchHistory(VelmeVikModel _vdm, bool _IsANPRSearch = false)
        {
            string ERROR_STATE = "0";
            try
            {
                if (_vdm != null)
                {
                    ERROR_STATE = "1";
                    // Works on a copy, then swaps it into SearchHistory at the end.
                    List<SearchHistoryModel> shm = SearchHistory.ToList();
                    ERROR_STATE = "2";
                    if (shm.Count > 0)
                    {
                        ERROR_STATE = "3";
                        // Walks a second copy, so entries can be removed from shm during the loop.
                        foreach (SearchHistoryModel loopSHM in shm.ToList())
                        {
                            if (loopSHM != null)
                            {
                                // Fills nulls on the stored entries themselves, which are the same
                                // objects held in SearchHistory.
                                loopSHM.VehicleReg = loopSHM.VehicleReg ?? "ERROR";
                                loopSHM.VehicleMake = loopSHM.VehicleMake ?? "NOT AVAILABLE";
                                loopSHM.VehicleModel = loopSHM.VehicleModel ?? "NOT AVAILABLE";
                                loopSHM.VehicleYear = loopSHM.VehicleYear ?? "NOT AVAILABLE";

                                // An old entry is dropped when its registration matches and, for
                                // each of make, model and year, the values are equal or the entry
                                // says "NOT AVAILABLE" while the new value is null.
                                if (loopSHM.VehicleReg.Equals(_vdm?.VehicleDetails?.Registration))
                                {
                                    // For example, an entry for FORD with the same registration is
                                    // removed when FORD is searched again, but kept when the new
                                    // search returns VAUXHALL.
                                    if (loopSHM.VehicleMake.Equals(_vdm?.VehicleDetails?.Make))
                                    {
                                    }
                                    else if (loopSHM.VehicleMake.Equals("NOT AVAILABLE"))
                                    {
                                        if ((_vdm) == null)
                                        {
                                            continue;
                                        }
                                        else if (_vdm.VehicleDetails?.Make == null)
                                        {

                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }

                                    if (loopSHM.VehicleModel.Equals(_vdm?.VehicleDetails?.Model))
                                    {
                                    }
                                    else if (loopSHM.VehicleModel.Equals("NOT AVAILABLE"))
                                    {
                                        if ((_vdm) == null)
                                        {
                                            continue;
                                        }
                                        else if (_vdm.VehicleDetails?.Model == null)
                                        {

                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }

                                    if (loopSHM.VehicleYear.Equals(_vdm?.VehicleDetails?.Year))
                                    {
                                    }
                                    else if (loopSHM.VehicleYear.Equals("NOT AVAILABLE"))
                                    {
                                        if ((_vdm) == null)
                                        {
                                            continue;
                                        }
                                        else if (_vdm.VehicleDetails?.Year == null)
                                        {

                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    // Only entries that pass all three field checks reach this
                                    // removal.
                                    shm.Remove(loopSHM);
                                    ERROR_STATE = "4";
                                }
                            }
                            else
                            {
                                // Null entries are removed as well.
                                shm.Remove(loopSHM);
                            }
                        }
                        ERROR_STATE = "5";
                    }

                    // Missing values get the same placeholders used in the comparison, so a repeat
                    // of the same search matches later.
                    SearchHistoryModel newItem = new SearchHistoryModel
                    {
                        VehicleReg = _vdm?.VehicleDetails?.Registration ?? "ERROR",
                        VehicleMake = _vdm?.VehicleDetails?.Make ?? "NOT AVAILABLE",
                        VehicleYear = _vdm?.VehicleDetails?.Year ?? "NOT AVAILABLE",
                        VehicleModel = _vdm?.VehicleDetails?.Model ?? "NOT AVAILABLE",
                        VehicleFuelType = _vdm.VehicleDetails.Fuel ?? "NOT AVAILABLE",
                        TimeOfSearch = DateTime.Now,
                        IsANPRSearch = _IsANPRSearch ? "\uF030" : ""
                    };
                    ERROR_STATE = "6";
                    // Newest first.
                    shm.Insert(0, newItem);
                    ERROR_STATE = "7";
                    // One removal is enough because exactly one item was added.
                    if (shm.Count > 200)
                    {
                        ERROR_STATE = "8";
                        // limit size
                        shm.Remove(shm.Last());
                    }
                    ERROR_STATE = "9";
                    SearchHistory.Clear();
                    ERROR_STATE = "10";
                    SearchHistory.AddRange(shm);
                    ERROR_STATE = "11";
                    SaveSearchHistory();
                    ERROR_STATE = "12";
                }
                else
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_ADD_TO_SEARCH_HISTORY_PROBLEM_VDM_NULL, new Dictionary<string, string> { { "What", "VDM null" } });
                }
            }
            catch (Exception ex)
            {
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_PROBLEM_ADDING_TO_SEARCH_HISTORY, this, ex, new Dictionary<string, string> { { "What", ERROR_STATE } });
                GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "Sorry, there was an error saving search history.  Please contact us if you need support", "Caught Exception", "VelmeVikService.AddToSearchHistory()\n\n" + ex.Message, true);
            }
        }

        /// <summary>
        /// Removal uses the item's equality, and the list is then saved.
        /// </summary>
        public void DeleteFromSearchHistory(SearchHistoryModel _item)
        {
            SearchHistory.Remove(_item);
            SaveSearchHistory();
        }

        public void DeleteAllSearchHistory()
        {
            SearchHistory.Clear();
            SaveSearchHistory();
        }

        /// <summary>
        /// Moves the PVD MOT reminder forward to the later of the two expiry dates, at midnight,
        /// when that date is later than the current reminder. PVD.MotDueDate must have a value,
        /// since it is cast without checking.
        /// </summary>
        public void CheckForUpdatedMOTDate(VelmeVikModel Vdm)
        {
            DateTime? latestDate = null;
            DateTime? motExpiryDate = null;
            DateTime? motExpiryDateDvsa = null;
            // Copies through ticks, so the result's Kind is Unspecified.
            if (Vdm.VehicleDetails.MotExpiryDate.HasValue)
            {
                motExpiryDate = new DateTime(Vdm.VehicleDetails.MotExpiryDate.Value.Ticks);
            }
            if (Vdm.VehicleDetails.MotExpiryDateDvsa.HasValue)
            {
                motExpiryDateDvsa = new DateTime(Vdm.VehicleDetails.MotExpiryDateDvsa.Value.Ticks);
            }

            // Both present: the later one is used. With 10 May and 12 May, the reminder can move
            // to 12 May.
            if (motExpiryDate.HasValue && motExpiryDateDvsa.HasValue)
            {
                latestDate = new DateTime(Math.Max(motExpiryDate.Value.Ticks, motExpiryDateDvsa.Value.Ticks));
            }
            else
            {
                // Only one of the two dates can be present here, so at most one of these
                // assignments takes effect.
                if (motExpiryDateDvsa.HasValue)
                {
                    latestDate = new DateTime(motExpiryDateDvsa.Value.Ticks);
                }
                if (motExpiryDate.HasValue)
                {
                    latestDate = new DateTime(motExpiryDate.Value.Ticks);
                }
            }

            if (latestDate.HasValue)
            {
                // The check uses the full time, but the stored value is the date alone. For
                // example, 12 May 15:00 against a reminder of 12 May 00:00 stores 12 May 00:00
                // again.
                if (DateTime.Compare((DateTime)latestDate, (DateTime)Vdm.PVD.MotDueDate) > 0)
                {
                    Vdm.PVD.MotDueDate = latestDate.Value.Date;
                }
            }
        }
    }
}
