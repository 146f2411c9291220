/*
 * Code-behind for the profile screen. It tracks login and premium state, adds or removes the
 * premium upgrade option, and prompts once for marketing preferences after login. It also handles
 * taps for backup, legal links, privacy settings, account deletion, logout, purchase restore and
 * premium details. The constructor subscribes to hub messages, so auth responses and purchase
 * changes arrive in HandleAuthResponse and IapPremiumPurchaseChangeEvent. OnAppearing and
 * HandleAuthResponse run the same marketing-preferences check. They share the cached
 * MarketingPreferencesResponse and the HasReviewedMarketingPrefs flag, which is kept in local
 * storage.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Input;
using Newtonsoft.Json;
using Ninject;
using PCLStorage;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfChart.XForms;
using GalveTor.Base;
using GalveTor.Models.Entities;
using GalveTor.Popups;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace GalveTor {
    public partial class ProfilePage : BaseContentPage {
		/// <summary>
		/// These labels are the action sheet buttons, and HandleLogoutTapped compares the returned
		/// text against them. Changing a label's text changes both the button and the branch it
		/// selects.
		/// </summary>
		const string THIS_DEVICE = "This device";
		const string ALL_DEVICES = "All other devices";
		
		string _UserLogin;
		bool _NotPremiumUser;
		bool _HasPremiumIap;
		bool _LoggedIn;
		bool _DisplaySignUp;
		/// <summary>
		/// Starts false and is loaded from local storage by LoadMarketingPreferences. It becomes
		/// true once the prompt has been shown or all three preferences are already on. It is reset
		/// to false and stored when a logged-out response arrives while this page is current.
		/// </summary>
		bool HasReviewedMarketingPrefs = false;
		public AuthService AuthService { get; private set; }
		BackupService BackupService { get; set; }
		ILocalStorageService localStorageService { get; set; }
		SimpleService SimpleService;
		/// <summary>
		/// Cache of the server preferences. OnAppearing fetches only when this is null, while
		/// HandleAuthResponse refetches on every login response.
		/// </summary>
		MarketingPreferencesResponse MarketingPreferencesResponse;

		/// <summary>
		/// The getter takes the email from AuthService's last auth response, and returns an empty
		/// string when there is none.
		/// </summary>
		public string UserLogin {
			get {
				string rtn = "";

				if (AuthService.GetLastAuthResponse() != null)
					rtn = AuthService.GetLastAuthResponse().Email;

				return rtn;
			}
			set {
				SetField(ref _UserLogin, value);
			}
		}
		public bool NotPremiumUser { 
			get {
				return _NotPremiumUser;
			}
			set {
				SetField(ref _NotPremiumUser, value);
			}
		}
		/// <summary>
		/// Besides storing the value, the setter sets NotPremiumUser to the opposite value and
		/// passes the new value to AnalyticsManager. It also keeps PremiumUpgrade out of
		/// ProfileOptions.Root for premium users. The Contains checks stop a duplicate insert or a
		/// missing removal. For example, false with the option absent inserts it at index 1, and a
		/// second false does nothing.
		/// </summary>
		public bool HasPremiumIap {
			get {
				return _HasPremiumIap;
			}
			set {
				SetField(ref _HasPremiumIap, value);
				
				NotPremiumUser = !value;

                AnalyticsManager.HasPremium = HasPremiumIap;

                if (value) {
                    if (ProfileOptions.Root.Contains(PremiumUpgrade))
                        ProfileOptions.Root.Remove(PremiumUpgrade);
                }
                else {
					if (!ProfileOptions.Root.Contains(PremiumUpgrade))
						ProfileOptions.Root.Insert(1, PremiumUpgrade);
				}
			}
		}
		public bool LoggedIn { 
			get => _LoggedIn;
			set => SetField(ref _LoggedIn, value);
		}

		public bool DisplaySignUp {
			get => _DisplaySignUp; 
			set {
				SetField(ref _DisplaySignUp, value);
			} 
		}

		public ICommand DisplayLogInAndReigsterPopupCommand { get; protected set; }

        /// <summary>
        /// Services are assigned before InitializeComponent and the hub subscriptions. This way any
        /// handler or binding that fires early already finds them set. BindingContext is set last,
        /// so the page binds to its own properties.
        /// </summary>
        public ProfilePage (AuthService _authService, BackupService _backupService, ILocalStorageService _localStorageService, SimpleService _simpleService) {
            if (Device.RuntimePlatform.Equals(Device.Android))
				Title = "Home";
           
			AuthService = _authService;

			BackupService = _backupService;

			localStorageService = _localStorageService;

			this.SimpleService = _simpleService;

            InitializeComponent ();

			hub.Subscribe<IapPremiumPurchaseChangeEvent>(this, IapPremiumPurchaseChangeEvent);

			hub.Subscribe<AuthResponse>(this, HandleAuthResponse);

			// The bound Boolean parameter is passed straight through to
			// DisplayLoginAndRegisterPopup.
			DisplayLogInAndReigsterPopupCommand = new Command<Boolean>(param => DisplayLoginAndRegisterPopup(param));

			LoadMarketingPreferences();

			BindingContext = this;
		}

		/// <summary>
		/// Removes an outdated key if present, then reads the reviewed flag, which is stored as a
		/// JSON boolean string. A missing key leaves the flag at false. Any exception is reported
		/// to analytics and shown in an alert offering an email, and the flag keeps its previous
		/// value.
		/// </summary>
		private void LoadMarketingPreferences() {
            try {
				// only needed to delete key stored as string as required by old data
                if (localStorageService.getValueAsString(Constants.STORAGE_KEY_FOR_MARKETING_PREFS_SET) != null)
                    localStorageService.deleteKey(Constants.STORAGE_KEY_FOR_MARKETING_PREFS_SET);

				string has_review_marketing_prefs_set = localStorageService.getValueAsString(Constants.STORAGE_KEY_FOR_REVIEW_MARKETING_PREFS_SET);
                if (has_review_marketing_prefs_set != null)
					HasReviewedMarketingPrefs = JsonConvert.DeserializeObject<bool>(has_review_marketing_prefs_set);
            } catch (Exception e) {
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_CANT_LOAD_MARKETING_PREFERENCES, this, e);
                AlertSendEmail("GalveTor", "Sorry, an error occurred.\n\nPlease email us if you need support.", "Caught Exception", "ProfilePage.LoadMarketingPrefsSet()\n\n" + e.Message, true);
            }
        }

		/// <summary>
		/// Only does work while logged in. CheckIapPremiumPurchased is async void and is not
		/// awaited, so the premium state may update after the rest of this method.
		/// </summary>
		protected override async void OnAppearing () {
			base.OnAppearing ();

			if (AuthService.IsLoggedIn()) {
				CheckIapPremiumPurchased();

				if (MarketingPreferencesResponse == null)
                    MarketingPreferencesResponse = await NinjectKernel.Instance.kernel.Get<SimpleService>().GetMarketingPreferences();

                // A user who already has all three preferences (GalveTor marketing, partner
                // marketing, email reminders) switched on counts as reviewed. A null value in any
                // of them counts as not on.
                if (MarketingPreferencesResponse.Success) {
                    if (MarketingPreferencesResponse.MarketingPreferences.GalveTorMarketingPref != null &&
                        (bool)MarketingPreferencesResponse.MarketingPreferences.GalveTorMarketingPref &&
                        MarketingPreferencesResponse.MarketingPreferences.PartnerMarketingPref != null &&
                        (bool)MarketingPreferencesResponse.MarketingPreferences.PartnerMarketingPref &&
                        MarketingPreferencesResponse.MarketingPreferences.EmailReminders != null &&
                        (bool)MarketingPreferencesResponse.MarketingPreferences.EmailReminders) {
                        HasReviewedMarketingPrefs = true;
                    }
                }

				// Force prompt to display for anyone that has not reviewed prefs and is able to make a new selection
                if (!HasReviewedMarketingPrefs && MarketingPreferencesResponse != null && MarketingPreferencesResponse.Success) {
                    HasReviewedMarketingPrefs = true;

                    localStorageService.storeString(Constants.STORAGE_KEY_FOR_REVIEW_MARKETING_PREFS_SET, JsonConvert.SerializeObject(HasReviewedMarketingPrefs));

                    var popup = new MarketingPreferencesPopup(MarketingPreferencesResponse);
                    await Utility.DisplayPopup(popup, typeof(MarketingPreferencesPopup), "MarketingPreferencesPopup", async () => {
						await PopupNavigation.Instance.PushAsync(popup, false);
					});
                }
            }
		}

		protected override void OnDisappearing() {
			base.OnDisappearing ();
		}

		/// <summary>
		/// Backup is open only to premium users. Everyone else gets the premium details, tagged
		/// with the backup source event.
		/// </summary>
		async void HandleBackupRestoreTapped(System.Object sender, System.EventArgs e) {
			if (HasPremiumIap)
				await Utility.DisplayPage(this, typeof(BackupRestorePage), "BackupRestorePage", async () => {
					AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PROFILE_VIEWED_PRIVACY_SETTINGS);

	                await Navigation.PushAsync(new BackupRestorePage(UserLogin, BackupService, localStorageService));  
				});
			else
				await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_PROFILE_BACKUP);
		}

		async void HandleTOSTapped(System.Object sender, System.EventArgs e) {
			AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PROFILE_VIEWED_URL, new Dictionary<string, string> {
				{ "What", "Terms of Service" }
			});

            // The terms URL comes from Constants and is opened through Utility.ViewURL. The event
            // above records which link was viewed.
            await Utility.ViewURL(Constants.VS_TOS, false);
		}

		async void HandlePrivacyTapped(System.Object sender, System.EventArgs e) {
			AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PROFILE_VIEWED_URL, new Dictionary<string, string> {
				{ "What", "Privacy" }
			});

			await Utility.ViewURL(Constants.VS_PRIVACY, false);
		}

		async void HandlePrivacySettingsTapped(System.Object sender, System.EventArgs e) {
			await Utility.DisplayPage(this, typeof(PrivacySettingsPage), "PrivacySettingsPage", async () => {
				AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PROFILE_VIEWED_PRIVACY_SETTINGS);

                await Navigation.PushAsync(new PrivacySettingsPage());
			});
		}

		/// <summary>
		/// Two separate confirmations are required before the server delete is called.
		/// analyticConfirmedSteps records how far the user got: 0 if they cancelled at the first
		/// prompt, 1 at the second, 2 if the delete was attempted.
		/// </summary>
		async void HandleDeleteAccountTapped(System.Object sender, System.EventArgs e) {
			bool deleted = false;
			int analyticConfirmedSteps = 0;

            if (await DisplayAlertPopup("Warning!", "This action will delete your GalveTor account and all of your server stored data (e.g photos and backups).\n\nThere is no way to recover your account or saved data once it has been deleted\n\nAre you sure you want to proceed?", "Yes, proceed", "Cancel")) {
				analyticConfirmedSteps = 1;

				if (await DisplayAlertPopup("Delete Account?", "Tap delete to permanently remove your GalveTor account and all your saved data.\n\nTap cancel to exit", "Delete", "Cancel")) {
                    analyticConfirmedSteps = 2;

					hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Deleting Account...", -1));

                    var response = await SimpleService.GdprDeleteUser();

                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));

					// Counts as deleted only when the call succeeded and the server reports a full
					// deletion. Only then is the user told and logged out.
					deleted = response.Success && response.DeletedUserFully;

					if (deleted) {
			            await DisplayAlertPopup("Account Deleted", "Your account with GalveTor has been deleted.\n\nThe data held on your device(s) is now private only.\n\nUninstall GalveTor to remove all data from your device.", "OK");

			            await AuthService.Logout();
					}
				}
			}

			// The analytics event is sent on every path, including cancellation and failed
			// deletion.
			AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PROFILE_DELETE_ACCOUNT, new Dictionary<string, string> {
				{ "Deleted", "" + deleted },
				{ "Confirm Steps", "" + analyticConfirmedSteps }
			});
		}

		/// <summary>
		/// Resolves the purchase manager from the Ninject kernel and copies its premium state into
		/// HasPremiumIap. Being async void, callers cannot wait for the result.
		/// </summary>
		async void CheckIapPremiumPurchased() {
			var purchaseManager = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();
			HasPremiumIap = purchaseManager.HasAnyPremium();
		}

		/// <summary>
		/// Null responses are ignored. Otherwise login state and email are updated, and a property
		/// change is raised for UserLoginLabel so the label refreshes.
		/// </summary>
		async void HandleAuthResponse(AuthResponse authResponse) {
			if (authResponse != null) {
				LoggedIn = authResponse.IsLoggedIn;

				UserLogin = authResponse.Email;
				OnPropertyChanged(nameof(UserLoginLabel));

				// The marketing check runs only when the current page is this page. Unlike
				// OnAppearing, it always refetches preferences instead of using the cache.
				if (authResponse.IsLoggedIn == true && GalveTorApp.GetCurrentPage().GetType().Equals(typeof(ProfilePage))) {
					MarketingPreferencesResponse = await NinjectKernel.Instance.kernel.Get<SimpleService>().GetMarketingPreferences();

                    if (MarketingPreferencesResponse.Success) {
						if (MarketingPreferencesResponse.MarketingPreferences.GalveTorMarketingPref != null &&
							(bool)MarketingPreferencesResponse.MarketingPreferences.GalveTorMarketingPref &&
						    MarketingPreferencesResponse.MarketingPreferences.PartnerMarketingPref != null &&
						    (bool)MarketingPreferencesResponse.MarketingPreferences.PartnerMarketingPref &&
							MarketingPreferencesResponse.MarketingPreferences.EmailReminders != null &&
							(bool)MarketingPreferencesResponse.MarketingPreferences.EmailReminders) {
                            HasReviewedMarketingPrefs = true;
						}
                    }

					// Force prompt to display for anyone that has not reviewed prefs and is able to make a new selection
                    if (!HasReviewedMarketingPrefs && MarketingPreferencesResponse != null && MarketingPreferencesResponse.Success) {
                        HasReviewedMarketingPrefs = true;

                        localStorageService.storeString(Constants.STORAGE_KEY_FOR_REVIEW_MARKETING_PREFS_SET, JsonConvert.SerializeObject(HasReviewedMarketingPrefs));

                        var popup = new MarketingPreferencesPopup(MarketingPreferencesResponse);
						await Utility.DisplayPopup(popup, typeof(MarketingPreferencesPopup), "MarketingPreferencesPopup", async () => {
			                await PopupNavigation.Instance.PushAsync(popup, false);
						});
                    }
				}

				// On logout the reviewed flag is cleared and stored as false. The next login on
				// this page can then show the prompt again.
				if (!authResponse.IsLoggedIn && GalveTorApp.GetCurrentPage().GetType().Equals(typeof(ProfilePage))) {
					HasReviewedMarketingPrefs = false;

                    NinjectKernel.Instance.kernel.Get<ILocalStorageService>().storeString(Constants.STORAGE_KEY_FOR_REVIEW_MARKETING_PREFS_SET, JsonConvert.SerializeObject(HasReviewedMarketingPrefs));
				}
			}
		}

        /// <summary>
        /// Mirrors purchase change messages into HasPremiumIap, whose setter updates the option
        /// list and analytics.
        /// </summary>
        void IapPremiumPurchaseChangeEvent(IapPremiumPurchaseChangeEvent iapPremiumPurchaseChangeEvent) {
			HasPremiumIap = iapPremiumPurchaseChangeEvent.PremiumIapIsPurchased;
		}

		/// <summary>
		/// Sign up and login open the same popup type. They differ only in the Boolean passed,
		/// false here and true in HandleLoginClicked.
		/// </summary>
		async void HandleSignUpClicked(object sender, System.EventArgs e) {
			var popup = new LoginAndRegisterPopup(this, false);
			await Utility.DisplayPopup(popup, typeof(LoginAndRegisterPopup), "LoginAndRegisterPopup", async () => {
                await PopupNavigation.Instance.PushAsync(popup, false);
			});
		}

		async void HandleLoginClicked(object sender, System.EventArgs e) {
			var popup = new LoginAndRegisterPopup(this, true);
			await Utility.DisplayPopup(popup, typeof(LoginAndRegisterPopup), "LoginAndRegisterPopup", async () => {
				await PopupNavigation.Instance.PushAsync(popup, false);
			});
		}

		/// <summary>
		/// Asks the purchase manager to restore purchases and logs the result for analytics.
		/// Premium state itself is not set here.
		/// </summary>
		public async void RestorePurchase (object sender, EventArgs e)
		{
			var iapPurchaseFactory = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();
			var restorePurchaseResult = await iapPurchaseFactory.Restore();

			AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_RESTORE_PREMIUM_CLICKED, new Dictionary<string, string> {
				{ "Source", "Profile Page" },
				{ "Profile Result", "" + restorePurchaseResult },
				{ "Result", "" + restorePurchaseResult }
			});
		}

		/// <summary>
		/// auditResult stays "Unknown" when there is no network or the sheet is cancelled, because
		/// the cancel text matches neither label.
		/// </summary>
		async void HandleLogoutTapped(System.Object sender, System.EventArgs e) {
			string auditResult = "Unknown";

			if (await HasNetworkConnection()) {
				string action = await DisplayActionSheet("Log out from...", "Cancel", null, THIS_DEVICE, ALL_DEVICES);
				
				if (THIS_DEVICE.Equals(action)) {
		            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Logging out ...", -1));

                    // After logging out, the startup response is requested again with both flags
                    // true, before the spinner is dismissed. LoggedIn is cleared only if the
                    // logout succeeded. On failure the server message is offered in a support
                    // email alert.
                    var logoutResponse = await AuthService.Logout();

					await SimpleService.GetStartupResponse(true, true);

		            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));

                    if (logoutResponse.Success) {
						LoggedIn = false;
        				auditResult = "Success - This Device";                   
                    } else {
                        AlertSendEmail("GalveTor", logoutResponse.ServiceMessage, "User Account Support", "User email: " + UserLogin + "\nServer response: " + logoutResponse.ServiceMessage, false);
        				auditResult = "Error - This Device";
				    }
				}
				
				// Logs out every other device through AuthService. This device stays logged in, so
				// LoggedIn is not changed.
				if (ALL_DEVICES.Equals(action)) {
		            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Logging out all other devices...", -1));
	
					var baseServerResponses = await AuthService.LogoutOtherDevices();

		            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));

	                if (baseServerResponses.Success) {
        				auditResult = "Success - All Devices";
        				await DisplayAlertPopup("GalveTor", "All other devices have been logged out and will be required to log in to access backup and restore features", "OK");
                    } else {
        				auditResult = "Error - All Devices";
						AlertSendEmail("GalveTor", baseServerResponses.ServiceMessage, "User Account Support", "User email: " + UserLogin + "\nServer response: " + baseServerResponses.ServiceMessage, false);
					}
				}
			}
			
			AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PROFILE_USER_LOGOUT, new Dictionary<string, string> {
				{ "Result", auditResult }
			});
		}

		/// <summary>
		/// Shows premium details, tagged with the profile view-premium source event for analytics.
		/// </summary>
		async void ViewPremFeaturesClicked(object sender, EventArgs e) {
			await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_PROFILE_VIEW_PREMIUM);
		}
	}
}
