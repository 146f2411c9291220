/*
 * Manages in-app purchases on top of an injected Calrira client: it answers premium-entitlement
 * questions by filtering the client's purchase list, starts purchases, and reacts to the client's
 * purchase and revocation callbacks. Consumable vehicle checks pass the vehicle registration
 * through local storage: PurchaseConsumableVehicleCheck stores it, and PurchaseEventHandler later
 * reads it back to deliver the report via ProcessIapConsumableEvent. Premium purchases and
 * restores are confirmed with the server through SimpleService, and a server message turns into a
 * revocation in HandlePremiumRevoke. Progress spinners and premium-change notifications are
 * published on the PubSub hub. SetCalriraClient must be called before any other member, because
 * every query and purchase goes through that client.
 */
using Calrira;
using Newtonsoft.Json;
using Ninject;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalveTor.Base;
using GalveTor.Models.Entities;
using GalveTor.Popups;
using Xamarin.Forms;

namespace GalveTor.Services
{
	/// <summary>
	/// Serves as both the purchase-status handler and the revocation handler. Entitlement is
	/// re-read from the client's purchase list on every call; only the last vehicle registration
	/// and the premium-verified flag are kept in storage.
	/// </summary>
	public class PurchaseManager : IPurchaseHandler, IRevokedHandler
	{
		/// <summary>
		/// The four services below are injected by the constructor. The Calrira client is the one
		/// dependency that is supplied later.
		/// </summary>
		private ILocalStorageService storageService;
		private IFeatureService featureService;
		private readonly SimpleService simpleService;
		private readonly AuthService authService;

		/// <summary>
		/// Null until SetCalriraClient runs. Almost every method dereferences it, so calling them
		/// before that point throws.
		/// </summary>
		private ICalrira calrira;

		bool DevModePremEnabled => false;
		/// <summary>
		/// Passes the optional filter straight through to the client. A null filter is forwarded
		/// unchanged, so what null means is decided by the client.
		/// </summary>
		public async Task<IList<Product>> GetProductInformation(Func<Product, bool> filter = null)
		{

			return await this.calrira.PurchasableProducts(filter);
		}

		public PurchaseManager(ILocalStorageService _storageService, IFeatureService _featureService, SimpleService _simpleService, AuthService _authService)
        {
			this.storageService = _storageService;
			this.featureService = _featureService;
			this.simpleService = _simpleService;
			this.authService = _authService;
        }

		/// <summary>
		/// Kept separate from the constructor so the client can be attached once it exists. Until
		/// then, every purchase query on this class fails.
		/// </summary>
		public void SetCalriraClient(ICalrira calrira)
		{
			this.calrira = calrira;
		}

		/// <summary>
		/// Logins that have no user id or are pseudo accounts are ignored. The first Login call
		/// passes false. Only when that call returns true is the user asked, and only on
		/// confirmation is Login repeated with true.
		/// </summary>
		private async Task AuthEventHandler(AuthResponse authEvent)
		{
			if (authEvent.UserId == null || authEvent.IsPseudo)
			{
				return;
			}

			if (await this.calrira.Login(authEvent.UserId, false))
			{
				if (await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", "You have purchases that are not associated with your login. Would you like to reassociate the purchases with your account?", "Reassociate", "Cancel"))
				{
					await this.calrira.Login(authEvent.UserId, true);
				}
			}
		}

        /// <summary>
        /// Shared default hub. Most methods publish spinner and purchase-change events on it, while
        /// the purchase flows publish spinner events on the current page's hub instead.
        /// </summary>
        private readonly PubSub.Hub hub = PubSub.Hub.Default;

        /// <summary>
        /// The three premium product ids. GetVehicleCheckSku uses them to refresh only premium
        /// purchases before it checks discount eligibility.
        /// </summary>
        private List<string> premiumProductIds = new List<string>() { "premium.yearly", "premium.lifetime", $"com.getgalvetor.galvetor.premium" };

		/// <summary>
		/// Maps the runtime platform to the server's platform string: iOS gives "apple", Android
		/// gives "google", and anything else gives "unspecified-platform". The task is already
		/// completed when it is returned.
		/// </summary>
		public async Task<string> GetAppStorePlatformAsString(bool isForInAppPurchaseTokenVerifyOrPushRelated)
		{
			var result = "unspecified-platform";
			if (Device.RuntimePlatform == Device.iOS)
			{
				result = "apple";
			}
			else if (Device.RuntimePlatform == Device.Android)
			{
				result = "google";
			}
			return await Task.FromResult(result);
		}

		/// <summary>
		/// Matches on product id alone, with no type or state filter. It can therefore return an id
		/// for a purchase that HasLegacyPremium would not count.
		/// </summary>
		public string? LegacyPremiumPurchaseId() {
			var purchase = this.calrira.Purchases(p => p.ProductId.Equals("com.getgalvetor.galvetor.premium")).FirstOrDefault();
			if (purchase != null) {
				return purchase.CalriraId;
			}

			if (this.DevModePremEnabled)
			{
				return "LegacyPrem-DevMode-1";
			}

			return null;
        }

		/// <summary>
		/// Like the legacy lookup, this takes the first lifetime purchase in any state.
		/// </summary>
		public string? LifetimePremiumPurchaseId() {
			var purchase = this.calrira.Purchases(p => p.ProductId.Equals("premium.lifetime")).FirstOrDefault();
			if (purchase != null) {
				return purchase.CalriraId;
			}

			if (this.DevModePremEnabled)
			{
				return "LifetimePrem-DevMode-1";
			}

			return null;
        }

		/// <summary>
		/// Uses the same filter as HasPremiumSubcription, so an auto-renew purchase in the
		/// Cancelled state still yields an id.
		/// </summary>
		public string? SubPremiumPurchaseId() {
			var purchase = this.calrira.Purchases(p => p.ProductId.Equals("premium.yearly")).Where(sub => sub.Type == ProductType.Auto && (sub.State == PurchaseState.Purchased || sub.State == PurchaseState.Cancelled)).FirstOrDefault();
			if (purchase != null) {
				return purchase.CalriraId;
			}

			if (this.DevModePremEnabled)
			{
				return "SubPrem-DevMode-1";
			}

			return null;
        }

        /// <summary>
        /// Counts only non-consumable legacy purchases that are in the Purchased state.
        /// </summary>
        public bool HasLegacyPremium()
        {
            return this.calrira.Purchases(p => p.ProductId.Equals("com.getgalvetor.galvetor.premium")).Where(nc => nc.Type == ProductType.NonConsumable && nc.State == PurchaseState.Purchased).Any() || this.DevModePremEnabled;
		}

		/// <summary>
		/// True only for an auto-renew yearly purchase in the Cancelled state.
		/// HasPremiumSubcription also returns true in that case.
		/// </summary>
		public bool HasPremiumSubBeenCancelled()
		{
			return this.calrira.Purchases(p => p.ProductId.Equals("premium.yearly")).Where(sub => sub.Type == ProductType.Auto && sub.State == PurchaseState.Cancelled).Any();
		}

		/// <summary>
		/// Lifetime premium counts only when the purchase is non-consumable and in the Purchased
		/// state.
		/// </summary>
		public bool HasLifetimePremium()
		{
            return this.calrira.Purchases(p => p.ProductId.Equals("premium.lifetime")).Where(nc => nc.Type == ProductType.NonConsumable && nc.State == PurchaseState.Purchased).Any();
        }

        /// <summary>
        /// An auto-renew yearly purchase counts in both the Purchased and the Cancelled state.
        /// </summary>
        public bool HasPremiumSubcription()
        {
            return this.calrira.Purchases(p => p.ProductId.Equals("premium.yearly")).Where(sub => sub.Type == ProductType.Auto && (sub.State == PurchaseState.Purchased || sub.State == PurchaseState.Cancelled)).Any() || this.DevModePremEnabled;
        }

        /// <summary>
        /// Short-circuits in the order legacy, subscription, lifetime. Each check re-queries the
        /// client's purchase list.
        /// </summary>
        public bool HasAnyPremium()
        {
			return this.HasLegacyPremium() || this.HasPremiumSubcription() || this.HasLifetimePremium();
        }

		/// <summary>
		/// Each purchase wrapper only logs and delegates to PurchaseInAppProduct. The result
		/// arrives later through PurchaseEventHandler.
		/// </summary>
		public async Task PurchaseLegacyPremium()
        {
			Logger.Log(this, "Purchasing Legacy Premium");
			await this.PurchaseInAppProduct("com.getgalvetor.galvetor.premium");
		}

		public async Task PurchasePremiumYearlySubscription()
		{
			Logger.Log(this, "Purchasing Premium Subscription (Yearly)");
			await this.PurchaseInAppProduct("premium.yearly");
		}

		public async Task PurchaseLifetimePremium()
        {
			Logger.Log(this, "Purchasing Lifetime Premium");
			await this.PurchaseInAppProduct("premium.lifetime");
		}

		/// <summary>
		/// Asks the client to refresh every purchase. GetVehicleCheckSku refreshes only the premium
		/// subset.
		/// </summary>
		public async Task Refresh()
		{
			await this.calrira.RefreshPurchases();
		}

		/// <summary>
		/// Restores any premium purchase a user may have.
		/// </summary>
		/// <returns>True if premium was restored, otherwise false.</returns>
		public async Task<bool> Restore()
        {
			// Takes a snapshot of the three entitlements, restores, and takes a second snapshot.
			// Only entitlements that went from false to true are verified with the server. At most
			// one change event is published, with priority subscription, then lifetime, then
			// legacy. Example: a restore that newly reveals both a subscription and a lifetime
			// purchase verifies both tokens, but publishes only the PREMIUM_SUB event, because the
			// flag is already set when the lifetime block runs.
			hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Restoring premium...", -1f));
			try
			{
				bool hasLegacyPremium = this.HasLegacyPremium();
				bool hasPremSub = this.HasPremiumSubcription();
				bool hasLifetime = this.HasLifetimePremium();

				await this.calrira.RestorePurchases();

				bool newHasLegacyPremium = this.HasLegacyPremium();
				bool newHasPremSub = this.HasPremiumSubcription();
				bool newHasLifetime = this.HasLifetimePremium();

				bool triggeredProcessingOfRestoredPaid = false;

				// The subscription is verified with the server before its change event goes out. A
				// failed verification publishes nothing and leaves the flag false.
				if (!hasPremSub && newHasPremSub)
                {
					// Restore processing needs fired
					var subVerify = await this.VerifyPremiumRestore(this.GetPremiumSubPurchaseToken());
					if (subVerify)
					{
						hub.Publish(new IapPremiumPurchaseChangeEvent(newHasPremSub, VehicleCheckTypeEnum.PREMIUM_SUB));
						triggeredProcessingOfRestoredPaid = true;
					}
				}

				if (!hasLifetime && newHasLifetime)
                {
					// Restore processing needs fired
					var lifetimeVerify = await this.VerifyPremiumRestore(this.GetPremiumLifetimePurchaseToken());
					// Overwritten with the verification result so the event below fires only for a
					// lifetime purchase the server accepted.
					hasLifetime = lifetimeVerify;

					if (hasLifetime && (!triggeredProcessingOfRestoredPaid))
                    {
						hub.Publish(new IapPremiumPurchaseChangeEvent(hasLifetime, VehicleCheckTypeEnum.LIFETIME_PREMIUM));
						triggeredProcessingOfRestoredPaid = true;
					}
				}

				if (!hasLegacyPremium && newHasLegacyPremium)
				{
					// Restore processing needs fired
					var legacyVerify = await this.VerifyPremiumRestore(this.GetPremiumLegacyPurchaseToken());
					// The same pattern as the lifetime block, for the legacy product.
					hasLegacyPremium = legacyVerify;

					if (hasLegacyPremium && (!triggeredProcessingOfRestoredPaid))
					{
						hub.Publish(new IapPremiumPurchaseChangeEvent(hasLegacyPremium, VehicleCheckTypeEnum.LEGACY_PREMIUM));
						triggeredProcessingOfRestoredPaid = true;
					}
				}

				// The spinner is dismissed before the popup so the two do not overlap.
				hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
				// Returns false only when the store shows no premium at all and nothing was
				// processed. If the store still reports premium, the result is true even when a
				// verification above returned false.
				if (!this.HasAnyPremium() && !triggeredProcessingOfRestoredPaid)
				{
					await DisplayErrorWithOptionToViewPurchaseHistory("Premium not found in purchase history.\n\nPlease ensure you are logged in to the app store with the account which made the original purchase.");
					return false;
				}

				return true;
			}
			catch (ICalriraException ex) when (ex.Error == ICalriraError.UserCancelled)
            {
				hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
				return false;
			}
			catch (Exception ex) 
			{
				// Any other failure is reported to analytics and offered to the user as a support
				// email, and the method returns false.
				AnalyticsManager.HandleException($"{Constants.EXCEPTION_SUMMARY_CANT_RESTORE_SKU} Premium", this, ex, new Dictionary<string,string> { { "Sku", "Premium" } });
				GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor",
					"Restore failed with the following error:\n\n" + ex.Message + "\n\nPlease email us if you need support.",
					"Premium - Restore Error",
					"",
					true);
				return false;
			}
			finally
			{
				// Runs on every path, so on the normal and cancel paths the dismiss event is
				// published a second time.
				hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
			}
        }

        /// <summary>
        /// A transport failure shows a retry popup and returns false. A successful response that
        /// carries a service message is treated as a revocation reason. With an empty product id,
        /// HandlePremiumRevoke finds no remaining premium, clears the verified flag and publishes a
        /// false change event.
        /// </summary>
        private async Task<bool> VerifyPremiumRestore(string token)
        {
            Logger.Log(this, "VerifyPremiumRestore invoked");

            BaseServerResponse verifyResponse = await this.simpleService.SendPremiumInfoAsync(token);

            if (!verifyResponse.Success)
            {
                await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor",
                    "Cannot communicate with server to verify purchase.  Please try to restore later.\n\nIf you require support, open the app and tap info (top right) to contact us.",
                    "OK");
                return false;
            }

            if (verifyResponse.Success && verifyResponse?.ServiceMessage != null)
            {
                this.HandlePremiumRevoke(verifyResponse?.ServiceMessage, true, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The registration is stored before the purchase starts because PurchaseEventHandler
        /// receives only the sku and reads the vehicle back from storage. A null registration is
        /// stored as an empty string, and the key is deleted first so no earlier value survives.
        /// </summary>
        public async Task PurchaseConsumableVehicleCheck(VehicleCheckTypeEnum vehicleCheckTypeEnum, string registration)
		{
            String purchaseSku = await this.GetVehicleCheckSku(vehicleCheckTypeEnum);

			storageService.deleteKey(Constants.STORAGE_KEY_FOR_LAST_IAP_VRM);
			storageService.storeString(Constants.STORAGE_KEY_FOR_LAST_IAP_VRM, registration == null ? "" : registration);

			Logger.Log(this, $"PurchaseConsumableVehicleCheck sku:{purchaseSku} registration:{registration} vehicleCheck:{vehicleCheckTypeEnum}");
			await PurchaseInAppProduct(purchaseSku, registration);
        }

        /// <summary>
        /// A discounted check needs premium. Only the premium purchases are refreshed first, so
        /// HasAnyPremium reads their current state. Example: a discounted type with no premium
        /// found refreshes the startup response and falls back to the sku of the type with its
        /// discount removed. Non-discounted types map straight to their sku.
        /// </summary>
        private async Task<string> GetVehicleCheckSku(VehicleCheckTypeEnum vehicleCheckTypeEnum)
        {
			if (vehicleCheckTypeEnum.IsDiscounted())
			{
                Logger.LogInfo("User Expecting a Discount", nameof(PurchaseConsumableVehicleCheck));

                var premProducts = this.calrira.Purchases(p => premiumProductIds.Contains(p.ProductId));
                await this.calrira.RefreshPurchases(premProducts);

                if (!this.HasAnyPremium())
				{
					Logger.LogInfo("User Ineligible for Discount", nameof(PurchaseConsumableVehicleCheck));
					await this.simpleService.GetStartupResponse(true, false);
					return vehicleCheckTypeEnum.RemoveDiscount().ConvertToAppStoreSku();
				}
				else
				{
					Logger.LogInfo("User Eligible for Discount", nameof(PurchaseConsumableVehicleCheck));
                }
			}
			return vehicleCheckTypeEnum.ConvertToAppStoreSku();
        }

        /// <summary>
        /// The spinner is shown with the current store's type name converted from UpperCamelCase to
        /// title case. On success the spinner is left showing, and PurchaseEventHandler dismisses
        /// it when a non-progress status arrives. Here the purchaseInitiated flag is only logged.
        /// </summary>
        private async Task PurchaseInAppProduct(string sku, string? vrm = null)
        {
			bool purchaseInitiated = false;
			try
			{
                // Set before the purchase so that flag is already stored while the purchase flow
                // runs.
                storageService.storeBoolean(Constants.STORAGE_KEY_PREVENT_CLEAR_LOGS, true);
				var store = this.calrira.CurrentStore.ToString().UpperCamelCaseToTitleCase();
				GalveTorApp.GetCurrentPage().hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, $"Purchasing with {store}...", -1f));
				Logger.Log(this, "Invoking PurchaseAsync - sku:" + sku + ", vrm=" + vrm);
				purchaseInitiated = await this.calrira.PurchaseProduct(sku);
			}
			catch (Exception exc)
			{
				AnalyticsManager.HandleException(($"{Constants.EXCEPTION_SUMMARY_CANT_PURCHASE_SKU} {sku}"), this, exc, new Dictionary<string, string> { { "Sku", sku }, { "Vrm" , vrm } } );
				GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor",
					"Purchase failed. Please retry the purchase and ensure there's a good network connection.\n\nPlease email us if you need support.",
					$"Premium - Purchase Error",
					"",
					true);
				GalveTorApp.GetCurrentPage().hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
			}
			finally
			{
			    Logger.Log(this, $"PurchaseInAppProduct sku:{sku} vrm:{vrm} purchaseInitiated:{purchaseInitiated}");
			}
	    	Logger.Log(this, "PurchaseInAppProduct complete - sku:" + sku + ", vrm=" + vrm);
		}

		/// <summary>
		/// Declared async void, so the caller cannot await it or observe its exceptions. Progress
		/// statuses only show a spinner. Every other status dismisses the spinner first and then
		/// branches. Only the Purchased, Completed, Consumed and Failed paths call TryComplete, and
		/// Purchased or Completed do so only when delivery or verification succeeded.
		/// </summary>
		public async void PurchaseEventHandler(string sku, CalriraPurchase? purchase, PurchaseStatus status, string? message = null)
		{
		    Logger.Log(this, $"PurchaseEventHandler sku:{sku} calriraJwtToken:{purchase?.PurchaseToken} status:{status} message:{message}");
			var premTracker = NinjectKernel.Instance.kernel.Get<FirstTimeToXTracker>();

			if (status == PurchaseStatus.Deferred || status == PurchaseStatus.Purchasing)
			{
				// No spinner is shown for an auto-renew subscription that has no purchase object
				// yet.
				if (!this.calrira.IsAutoRenewSubscription(sku) || purchase != null)
				{
			        GalveTorApp.GetCurrentPage().hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Verifying Purchase...", -1f));
				}
				// Here we don't know if this is premium or a consumable...
				return;
			}

			GalveTorApp.GetCurrentPage().hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));

			if (status == PurchaseStatus.Purchased || status == PurchaseStatus.Completed)
			{
			    // A Live auto-renew subscription skips the conversion analytics and the change
			    // event further down, although the purchase can still be completed.
			    var isSubSub = this.calrira.IsAutoRenewSubscription(sku) && purchase?.AutoRenewSubscriptionPurchase.SubState == SubState.Live;
			    var completeWasSuccess = false;
			    if (this.calrira.IsConsumable(sku))
			    {
					// This registration was stored by PurchaseConsumableVehicleCheck. It is an
					// empty string if nothing was stored.
					var vrmIapWasPerformedFor = this.storageService.getValueAsString(Constants.STORAGE_KEY_FOR_LAST_IAP_VRM, "");

					var platform = await this.GetAppStorePlatformAsString(isForInAppPurchaseTokenVerifyOrPushRelated: true);
                    var procEventResp = await this.ProcessIapConsumableEvent(vrmIapWasPerformedFor, sku, true, purchase.PurchaseToken, platform);
					// The consumable is completed only if delivering the report succeeded, as
					// signalled by ProcessIapConsumableEvent.
					completeWasSuccess = procEventResp.CompletePurchase;

					premTracker.RegisterEvent(Constants.ANALYTIC_EVENT_CONVERSION_TIME, sku.ConvertAppStoreSkuToVehicleCheckTypeEnum().GetFriendlyDisplayName(), $"{nameof(PurchaseEventHandler)}");

					hub.Publish(new IapPremiumPurchaseChangeEvent(true, sku.ConvertAppStoreSkuToVehicleCheckTypeEnum()));
				}
			    else if (calrira.IsAutoRenewSubscription(sku) || calrira.IsNonConsumable(sku))
			    {
				    // The default result accepts the purchase. Only the Completed status is
				    // checked with the server, so a Purchased status is completed without a server
				    // call.
				    PurchaseManager.VerifyPremiumResult verifyPremiumResult = new PurchaseManager.VerifyPremiumResult { Verified = true, CompletePurchase = true };

				    if (status == PurchaseStatus.Completed)
				    {
					    var verifyPremiumPurchase = await this.VerifyPremiumPurchase(purchase.PurchaseToken);
					    verifyPremiumResult = verifyPremiumPurchase;
				    }

					// If verification fails, completeWasSuccess stays false and the store
					// transaction is left uncompleted. This includes the revocation case, where
					// the result's CompletePurchase is true.
					if (verifyPremiumResult.Verified)
					{
						completeWasSuccess = verifyPremiumResult.CompletePurchase;
						if (!isSubSub)
						{
							if (sku.Equals("premium.yearly"))
							{
                                AnalyticsManager.LegacySubmitUXAnalytic(Constants.UX_ANALYTIC_PREMIUM_SUB_YEARLY_PURCHASED);
                            }
							else if (sku.Equals("premium.lifetime"))
							{
                                AnalyticsManager.LegacySubmitUXAnalytic(Constants.UX_ANALYTIC_PREMIUM_PURCHASED);
                            }
							else
							{
								Logger.Log(this, $"Unhandled premium sku:{sku}");
							}
							
							premTracker.RegisterEvent(Constants.ANALYTIC_EVENT_CONVERSION_TIME, sku.ConvertAppStoreSkuToVehicleCheckTypeEnum().GetFriendlyDisplayName(), $"{nameof(PurchaseEventHandler)}");

							hub.Publish(new IapPremiumPurchaseChangeEvent(true, sku.ConvertAppStoreSkuToVehicleCheckTypeEnum()));
						}
					}
				}
				else
				{
					Logger.Log(this, $"Unhandled purchase type for sku:{sku}");
					// Purchases of an unrecognised type are completed anyway so they are not
					// reported again.
					completeWasSuccess = true;
				}

				if (completeWasSuccess)
				{
					await this.TryComplete(purchase);
				}
			}
			else if (status == PurchaseStatus.Pending)
			{
				// A pending payment is recorded in analytics and the user is asked to return
				// later. The purchase is not completed.
				AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PAYMENT_PENDING);
				await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor",
												$"Purchase of '{this.GetPurchaseTypeString(sku)}' is pending payment, please resume the app when the payment has completed.",
												"OK");
			}
			else if (status == PurchaseStatus.Consumed)
			{
				// An already consumed purchase only needs completing.
				await TryComplete(purchase);
			}
			else if (status == PurchaseStatus.Cancelled)
			{
				await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor",
												$"Purchase of '{this.GetPurchaseTypeString(sku)}' has been cancelled",
												"OK");
			}
			else if (status == PurchaseStatus.Failed)
			{
				// The support text is built before the purchase is completed, so it still holds
				// the stored registration and the purchase token.
				var purchaseTypeSupportEmailDialogMessage = this.GetSupportEmailDialogMessage(sku, purchase);
				await TryComplete(purchase);
				GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", 
					"Purchase failed with the following error:\n\nPurchase failed verification.\n\nPlease email us if you need support.", 
					$"{this.GetPurchaseTypeString(sku)} - Purchase Failed Verification", 
					purchaseTypeSupportEmailDialogMessage,
					true);
			}
			else if (status == PurchaseStatus.Error)
			{
				await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor",
												$"Purchase of '{this.GetPurchaseTypeString(sku)}' failed with the following error:\n\n" +
												message + "\n\nPlease email us if you need support.",
												"OK");
			}
			else if (status == PurchaseStatus.NetworkError)
			{
				await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor",
												$"Verification of '{this.GetPurchaseTypeString(sku)}' purchase interrupted.\n\nNetwork Error - Please restart the app to continue your purchase.\n\nPlease email us if you need support.",
												"OK");
			}
			else
			{
				// Any status not handled above falls through to here and becomes a support email
				// that includes the raw status and message.
				var purchaseTypeSupportEmailDialogMessage = this.GetSupportEmailDialogMessage(sku, purchase);
				Logger.Log(this, String.Format("VehicleCheckPage PurchaseEventHandler unexpected status code detected:'{0}'", status));
				GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", 
					String.Format("Purchase of '{0}' failed with the following error:\n\nPurchase '{1}' due to '{2}'.\n\nPlease email us if you need support.", 
						GetPurchaseTypeString(sku), status, message),
					$"{this.GetPurchaseTypeString(sku)} - Purchase Error", 
					purchaseTypeSupportEmailDialogMessage,
					true);
			}
		}

		/// <summary>
		/// Consumables add the last stored vehicle registration to the purchase token. The token
		/// prints as empty when there is no purchase.
		/// </summary>
		private string GetSupportEmailDialogMessage(string sku, CalriraPurchase? purchase)
		{
			if (this.calrira.IsConsumable(sku))
			{
				var vrm = this.storageService.getValueAsString(Constants.STORAGE_KEY_FOR_LAST_IAP_VRM, "");
				return $"Product:'{this.GetPurchaseTypeString(sku)}'\nVehicle Reg:'{vrm}'\n\nPurchase Token:'{purchase?.PurchaseToken}'";
			}
			return $"Product:'{this.GetPurchaseTypeString(sku)}'\n\nPurchase Token:'{purchase?.PurchaseToken}'";
		}

		/// <summary>
		/// Pushes the popup on the main thread without waiting for it. The returned task therefore
		/// finishes before the popup is shown or answered.
		/// </summary>
		private static async Task DisplayErrorWithOptionToViewPurchaseHistory(string errorMessage)
		{
			Logger.Log(typeof(PurchaseManager), errorMessage);
			var popup = new PurchaseHistoryPopup("GalveTor", $"{errorMessage}\n\nPlease go to the home page of the app and tap info (top right) to contact us if you require support.\n\nWould you like to view your purchase history?");
            Device.BeginInvokeOnMainThread(async () => {
				await PopupNavigation.Instance.PushAsync(popup);
			});
		}

		/// <summary>
		/// Null-safe: a null sku returns false instead of going through enum conversion.
		/// </summary>
		public bool IsDetailedVehicleSpecSku(string sku)
		{
			if (sku == null)
			{
				return false;
			}
			return sku.ConvertAppStoreSkuToVehicleCheckTypeEnum().Equals(VehicleCheckTypeEnum.DETAILED_VEHICLE_SPEC);
		}

		/// <summary>
		/// Null-safe wrapper around the client's consumable check.
		/// </summary>
		public bool IsConsumableSku(string sku)
		{
			if (sku == null)
			{
				return false;
			}
			return this.calrira.IsConsumable(sku);
		}

        /// <summary>
        /// A null sku is labelled "General Support", so support messages still have a product name.
        /// </summary>
        public string GetPurchaseTypeString(string sku)
        {
			if (sku == null)
			{
				return "General Support";
			}
			return sku.GetFriendlyDisplayName();
		}

        /// <summary>
        /// A null reason does nothing and returns false. Otherwise a product-specific message is
        /// chosen, and other premium still held keeps access. Example: revoking "premium.lifetime"
        /// while a subscription is active produces the "Subscription Premium remains accessible"
        /// message and leaves the verified flag alone. Any product id not listed leaves the prefix
        /// empty and is treated as the loss of all premium.
        /// </summary>
        public bool HandlePremiumRevoke(string revokePremiumIapReason, bool isRestoring, string productId)
        {
			if (revokePremiumIapReason == null)
			{
				return false;
			}

			string msgPrefix = "";
			bool hasMorePremiumAfterRevoke = false;
			if (productId == "premium.yearly")
			{
				msgPrefix = $"Premium Subscription revoked";
				// The subscription case checks only legacy premium. The legacy and lifetime cases
				// check only the subscription.
				if (this.HasLegacyPremium()) {
					msgPrefix = $"Premium Subscription revoked. (Legacy Premium remains accessible)";
					hasMorePremiumAfterRevoke = true;
				} else {
					msgPrefix = $"Premium Subscription revoked";
				}
			} 
			else if (productId == "com.getgalvetor.galvetor.premium")
			{
				if (this.HasPremiumSubcription()) {
					msgPrefix = $"Premium revoked. (Subscription Premium remains accessible)";
					hasMorePremiumAfterRevoke = true;
				} else {
					msgPrefix = $"Legacy Premium revoked";
				}
			}
			else if (productId == "premium.lifetime")
			{
				if (this.HasPremiumSubcription()) {
					msgPrefix = $"Lifetime Premium revoked. (Subscription Premium remains accessible)";
					hasMorePremiumAfterRevoke = true;
				}
				else
				{
					msgPrefix = $"Lifetime Premium revoked";
				}
			}

			Logger.LogInfo(msgPrefix, nameof(HandlePremiumRevoke));

			// Only when nothing remains is the stored verified flag cleared and a false change
			// event published.
			if (!hasMorePremiumAfterRevoke)
			{
				this.storageService.storeBoolean(Constants.STORAGE_KEY_FOR_PREMIUM_VERIFIED_WITH_CALRIRA, false);
				PubSub.Hub.Default.Publish(new IapPremiumPurchaseChangeEvent(false, productId.ConvertAppStoreSkuToVehicleCheckTypeEnum()));
			}

			var page = GalveTorApp.GetCurrentPage();
			if (page is not null)
			{
				// The alert is queued onto the main thread. The method returns true as soon as a
				// page exists, before the alert is shown.
				Task.Run(() =>
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						await page.DisplayAlert("GalveTor", msgPrefix + "\n\n" + revokePremiumIapReason + "\n\nPlease email us if you need support.",
										"OK");
					});
				});

				return true;
			}
			Logger.Log(this, $"Premium revoked - No page available to feedback to user so ignoring for now");
			return false;
		}

        /// <summary>
        /// The result starts as not verified but with completion allowed. The signature-failure
        /// message is checked before Success, so it is caught whatever the Success flag says. Both
        /// it and a transport failure set CompletePurchase to false, which leaves the store
        /// transaction open. A successful response with any other message counts as a revocation,
        /// and that purchase is still completed.
        /// </summary>
        public async Task<VerifyPremiumResult> VerifyPremiumPurchase(string premiumToken)
		{
			VerifyPremiumResult result = new VerifyPremiumResult { Verified = false, CompletePurchase = true };
			Logger.Log(this, "VerifyPremiumPurchase invoked");

			BaseServerResponse verifyResponse = await this.simpleService.SendPremiumInfoAsync(premiumToken);

			if (verifyResponse?.ServiceMessage != null && Constants.SERVER_RESPONSE_MSG_PURCHASE_SIGNATURE_FAILED.Equals(verifyResponse?.ServiceMessage))
			{
				Logger.Log(this, $"VS Server failed purchase verification on signature");
				await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor",
													"Delivery of Premium purchase interrupted.\n\n" +
													"Network Error - Please restart the app to continue purchase.\n\n" +
													"Please email us if you need support.",
													"OK");
				result.CompletePurchase = false;
				return result;
			}

			if (!verifyResponse.Success)
			{
				await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor",
													"Cannot communicate with server to verify purchase.  Please try to restore later.\n\n" +
													"If you require support, open the app and tap info (top right) to contact us.",
													"OK");
				result.CompletePurchase = false;
				return result;
			}

			if (verifyResponse.Success && verifyResponse?.ServiceMessage != null)
			{
				this.HandlePremiumRevoke(verifyResponse?.ServiceMessage, false, "");
				result.Verified = false;
				return result;
			}

			// Successfully restored premium
			GalveTorApp.SuppressRestoreMessages = false;
			result.Verified = true;
			return result;

		}

		/// <summary>
		/// Each token getter returns the first matching purchase token, or null if none matches.
		/// Restore passes that value straight to server verification.
		/// </summary>
		public string? GetPremiumLegacyPurchaseToken()
		{
			return this.calrira.Purchases(p => p.ProductId.Equals("com.getgalvetor.galvetor.premium") && p.Type == ProductType.NonConsumable && p.State == PurchaseState.Purchased).Select(p => p.PurchaseToken).ToList().FirstOrDefault();
		}

        public string? GetPremiumLifetimePurchaseToken()
        {
            return this.calrira.Purchases(p => p.ProductId.Equals("premium.lifetime") && p.Type == ProductType.NonConsumable && p.State == PurchaseState.Purchased).Select(p => p.PurchaseToken).ToList().FirstOrDefault();
		}

		public string? GetPremiumSubPurchaseToken()
        {
            return this.calrira.Purchases(p => p.ProductId.Equals("premium.yearly") && (p.Type == ProductType.Auto && p.State == PurchaseState.Purchased || p.State == PurchaseState.Cancelled)).Select(p => p.PurchaseToken).ToList().FirstOrDefault();
		}

		/// <summary>
		/// Invoked any time a premium purchase is revoked.
		/// This handler is run on background thread.
		/// </summary>
		/// <param name="purchase">The purchase that was revoked.</param>
		/// <param name="message">A message about the revoked purchase.</param>
		public void RevokedEventHandler(CalriraPurchase purchase, string? message = null)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
	            Logger.Log(this, "RevokedEventHandler " + $"CalriraId:{purchase.CalriraId} productId:{purchase.ProductId} message:{message}");
				this.HandlePremiumRevoke(message, false, purchase.ProductId);
			});
		}

		/// <summary>
		/// Verified means the server accepted the purchase. CompletePurchase tells
		/// PurchaseEventHandler whether to complete the store transaction.
		/// </summary>
		public class VerifyPremiumResult
		{
			public bool Verified { get; set; }
			public bool CompletePurchase { get; set; }
		}

		public class ConsumablePurchaseEventResult
		{
			public bool CompletePurchase { get; set; }
		}
		
		/// <summary>
		/// Processes a iap consumable event by constructing a vehicle with the vrm that was supplied when the iap consumable sku was purchased then adding all data to the vehicle data model (vdm) and saves it.
		/// <br/>
		/// The returned result's CompletePurchase, if true, will complete the purchase.
		///</summary>
		///<param name="vrm">The vehicle registration that initiated the purchase otherwise null.</param>
		///<param name="sku">The in app product id of the purchase in app.</param>
		///<param name="isPurchase">True if the iap was purchased otherwise false.</param>
		///<param name="purchaseToken">The unique token identifying the purchase.</param>
		///<param name="platform">The platform (google or apple) to determine the token verification.</param>
		public async Task<ConsumablePurchaseEventResult> ProcessIapConsumableEvent(string vrm, string sku, bool isPurchase, string purchaseToken, string platform)
		{
			var result = new ConsumablePurchaseEventResult { CompletePurchase = true };

			VehicleCheckTypeEnum vehicleCheckTypeEnum = sku.ConvertAppStoreSkuToVehicleCheckTypeEnum();
			String friendlyName = vehicleCheckTypeEnum.GetFriendlyDisplayName();
			// Exactly six check types, discounted or not, count as vehicle checks and get the "
			// Check" suffix. Every other type is logged as a detailed spec.
			bool isVehicleCheck = vehicleCheckTypeEnum.Equals(VehicleCheckTypeEnum.BASIC) ||
					   vehicleCheckTypeEnum.Equals(VehicleCheckTypeEnum.BASIC_DISCOUNTED) ||
					   vehicleCheckTypeEnum.Equals(VehicleCheckTypeEnum.ADVANCED) ||
					   vehicleCheckTypeEnum.Equals(VehicleCheckTypeEnum.ADVANCED_DISCOUNTED) ||
							   vehicleCheckTypeEnum.Equals(VehicleCheckTypeEnum.SALVAGE) ||
							   vehicleCheckTypeEnum.Equals(VehicleCheckTypeEnum.SALVAGE_DISCOUNTED);

			if (isVehicleCheck)
			{
				friendlyName = friendlyName + " Check";
			}

			Logger.Log(this, "ProcessIapConsumableEvent Search the VDM from Vehicle Data Service vrm=" + vrm);
			// IAP Reports getting VDM from Vehicle Data Service
			VelmeVikModel? Vdm = VelmeVikService.Instance.GetVdm(vrm);
			if (Vdm == null)
			{
				if (vrm.Equals(VelmeVikService.Instance.LastVdm?.VehicleDetails?.Registration))
				{
					Logger.Log(this, "ProcessIapConsumableEvent VDM found in Page - vrm=" + vrm);
					Vdm = VelmeVikService.Instance.LastVdm;
				}
				else
				{
					Logger.Log(this, "ProcessIapConsumableEvent VDM not found (out of band). Searching VSM API...");

					hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Searching for " + vrm, -1f));

					Vdm = await simpleService.Search(vrm, false);
					if (!Vdm.Success)
					{
						Logger.Log(this, "ProcessIapConsumableEvent VDM not found via VSM API, aborting.");
						hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
						GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "The vehicle " + vrm + " is not in your garage and cannot be added automatically at this time.\n\nPlease contact us.",
							friendlyName + " Support - Not in garage",
							$"Reg:{vrm} Sku:{sku} \n\nPurchase Token: {purchaseToken}",
							true);
						return result;
					}

					Logger.Log(this, "ProcessIapConsumableEvent VDM found via VSM API");
				}
			}
			else
			{
				Logger.Log(this, "ProcessIapConsumableEvent VDM found in Vehicle Data Service");
			}

			if (isVehicleCheck)
			{
				AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_REGISTRATION_PLATE_TOGGLED, new Dictionary<string, string> { { "Why", "Vehicle Check Received" } } );
			}
			else
			{
				AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_REGISTRATION_PLATE_TOGGLED, new Dictionary<string, string> { { "Why", "Vehicle Detailed Spec Received" } } );
			}

			// These three empty values are passed unchanged to GetVehicleCheck.
			string? bhpmileposting = "";
			string? vdmodcopyuk = "";
			string? vdmodcopyus = "";
			// IAP Reports getting servers vehicle check data
			hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Getting " + friendlyName + "...", -1f));
			Logger.Log(this, "ProcessIapConsumableEvent getting IAP vehicle data");
			// The request uses the found model's registration, not the stored vrm. The purchase
			// token and platform go with it.
			var vehicleCheckResponse = await simpleService.GetVehicleCheck(Vdm.VehicleDetails.Registration, bhpmileposting, vehicleCheckTypeEnum, vdmodcopyuk, vdmodcopyus, platform, purchaseToken);
			Logger.Log(this, "ProcessIapConsumableEvent received response:" + vehicleCheckResponse);

			// On success the report data is merged into the model. The vehicle is then added to
			// the garage, or the garage is saved if it is already there, and the consumable event
			// is published. The thank-you popups are not awaited.
			if (vehicleCheckResponse != null && vehicleCheckResponse.VehicleCheck != null)
			{
				Logger.Log(this, "ProcessIapConsumableEvent extracted " + friendlyName + " ok");
				Logger.Log(this, "ProcessIapConsumableEvent adding vehicle IAP data to VDM.");
				Vdm.AddVehicleIAPData(vehicleCheckResponse.VehicleCheck);
				// IAP Reports data added to vdm
				if (!VelmeVikService.Instance.IsInGarage(Vdm))
				{
					Logger.Log(this, "ProcessIapConsumableEvent VDM isn't in garage, toggling in.");
					await VelmeVikService.Instance.ToggleVehicleInGarage(Vdm);
				}
				else
				{
					Logger.Log(this, "ProcessIapConsumableEvent VDM is in garage, saving.");
					await VelmeVikService.Instance.SaveGarage(true, true, false);
				}
				// IAP Reports data saved to vdm
				hub.Publish(new IapConsumableEvent(vrm, sku, purchaseToken, isPurchase));
				String purchaseRestoreString = isPurchase ? "Purchase successful for vehicle:\n\n" : "Restore successful for vehicle:\n\n";
				if (authService.IsLoggedIn())
				{
					Logger.Log(this, "ProcessIapConsumableEvent showing logged in pop up for successful purchase");
					GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor",
													purchaseRestoreString + Vdm.VehicleDetails.Registration + "\n" + Vdm.VehicleDetails.Make + "\n\n" +
													"Thank you for using GalveTor",
													"OK");
				}
				else
				{
					Logger.Log(this, "ProcessIapConsumableEvent showing NOT logged in pop up for successful purchase");
					GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor",
													purchaseRestoreString + Vdm.VehicleDetails.Registration + "\n" + Vdm.VehicleDetails.Make + "\n\n" +
													"To be able to auto restore your purchases in future please create an account via the 'log in' button on the home page.\n\nThank you for using GalveTor.",
													"OK");
				}
			}
			else
			{
				// On failure CompletePurchase is false, so PurchaseEventHandler leaves the
				// consumable uncompleted. A pending or signature-failed message gets the restart
				// popup, and anything else becomes a support email that quotes the server message.
				result.CompletePurchase = false;
				// IAP Reports failed to extract response / is null
				Logger.Log(this, "ProcessIapConsumableEvent failed to extract " + friendlyName);
				String vehicleCheckResponseMessage = friendlyName + " response is not valid";
				if (vehicleCheckResponse?.ServiceMessage != null)
				{
					vehicleCheckResponseMessage = vehicleCheckResponse.ServiceMessage;
				}
				Logger.Log(this, "ProcessIapConsumableEvent vehicleCheckResponse: " + vehicleCheckResponseMessage);
				hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
				if (Constants.SERVER_RESPONSE_MSG_PURCHASE_PENDING.Equals(vehicleCheckResponseMessage) ||
						  Constants.SERVER_RESPONSE_MSG_PURCHASE_SIGNATURE_FAILED.Equals(vehicleCheckResponseMessage))
				{
					await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor",
										"Delivery of '" + this.GetPurchaseTypeString(sku) + "' purchase interrupted.\n\n" +
											"Network Error - Please restart the app to continue purchase.\n\n" +
											"Please email us if you need support.",
										"OK");
				}
				else
				{
					GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor",
						"Unexpected server response detected\n\n" +
						"Please email us.",
						friendlyName + " Support - Unexpected Response",
						"Vehicle Reg: " + Vdm.VehicleDetails.Registration + "\n" +
						"Detailed Vehicle Spec: " + friendlyName + "\n\n" +
						"Server Message: " + vehicleCheckResponseMessage,
						true);
				}
			}
			// Runs after both outcomes. A sku that maps to UNKNOWN also triggers a separate
			// support email.
			hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
			if (VehicleCheckTypeEnum.UNKNOWN.Equals(sku.ConvertAppStoreSkuToVehicleCheckTypeEnum()))
			{
				GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor",
					"Unexpected IAP combination detected\n\n" +
						"Please email us.",
					friendlyName + " Support- Unexpected Combination",
					"Vehicle Reg: " + Vdm.VehicleDetails.Registration,
					true);
			}

			return result;
		}

		/// <summary>
		/// Complete all unfinished transactions.
		/// Sometimes consumable purchases fail to consume. It is the duty of the
		/// app dev to keep track of purchases and resolve/complete them.
		/// This method can be called in such cases to resolve transactions.
		/// </summary>
		/// <returns></returns>
		public async Task CompleteAllPurchases()
		{
			// Every purchase returned is completed one by one. A failure is logged and the loop
			// moves on to the next purchase.
			var result = await this.calrira.RestorePurchases(false);

			foreach (var p in result.Purchases)
			{
				try
				{
					Logger.Log($"Completing productId={p.ProductId} (bid={p.CalriraId})");
                    await this.TryComplete(p);
					Logger.Log("Completed");
				}
				catch (Exception ex)
				{
					Logger.Log("Failed completing purchase: bid=" + p?.CalriraId + ". (Exception: " + ex.Message + ")");
				}
			}
		}
		
		/// <summary>
		/// Not supported; always fails with a NotSupportedException.
		/// </summary>
		public async Task CompletePremium()
		{
			throw new NotSupportedException("We don't have any consumable products");
		}

		/// <summary>
		/// Only the first purchase with the legacy premium id, in any state, is retried for
		/// completion at startup.
		/// </summary>
		public async Task InitialiseAsync()
		{
			var purchases = this.calrira.Purchases(p => p.ProductId.Equals("com.getgalvetor.galvetor.premium"));
			var premiumPurchase = purchases.FirstOrDefault();
			if (premiumPurchase != null)
			{
                try
				{
					// This should try to finish purchases that were not finished
					await this.TryComplete(premiumPurchase);
				}
				catch (Exception ex)
				{
					Logger.Log("Failed completing premium purchase: bid=" + premiumPurchase?.CalriraId + ". (Exception: " + ex.Message + ")");
				}
			}
		}

		/// <summary>
		/// Exceptions are logged and swallowed, so callers continue whether or not completion
		/// worked.
		/// </summary>
		private async Task TryComplete(CalriraPurchase? purchase)
		{
			try
			{
    			Logger.Log("Completing purchase: bid=" + purchase?.CalriraId);
				await this.calrira.PurchaseComplete(purchase);
			}
			catch (Exception ex) 
			{
    			Logger.Log("Failed completing purchase: bid=" + purchase?.CalriraId + ". (Exception: " + ex.Message + ")");
			}
		}

		/// <summary>
		/// Forwards the app-resume notification to the client.
		/// </summary>
		public async Task AppResumed()
		{
			await this.calrira.Resumed();
		}
	}
}
