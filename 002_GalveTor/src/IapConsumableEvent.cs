using System;
using Newtonsoft.Json;

namespace GalveTor
{
    /// <summary>
    /// Iap consumable event.
    /// </summary>
    public class IapConsumableEvent
    {
        /// <summary>
        /// Gets or sets the registration.
        /// </summary>
        /// <value>The registration.</value>
        public string Registration { get; set; }

        /// <summary>
        /// Gets or sets the sku.
        /// </summary>
        /// <value>The sku.</value>
        public string Sku { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:GalveTor.IapConsumableEvent"/> is basic vehicle check.
        /// </summary>
        /// <value><c>true</c> if is basic vehicle check; otherwise, <c>false</c>.</value>
        public bool IsBasicVehicleCheck => VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(Sku).Equals(VehicleCheckTypeEnum.BASIC)
                                           || VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(Sku).Equals(VehicleCheckTypeEnum.BASIC_DISCOUNTED);

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:GalveTor.IapConsumableEvent"/> is advanced vehicle check.
        /// </summary>
        /// <value><c>true</c> if is advanced vehicle check; otherwise, <c>false</c>.</value>
        public bool IsAdvancedVehicleCheck => VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(Sku).Equals(VehicleCheckTypeEnum.ADVANCED)
                                              || VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(Sku).Equals(VehicleCheckTypeEnum.ADVANCED_DISCOUNTED);

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:GalveTor.IapConsumableEvent"/> is salvage vehicle check.
        /// </summary>
        /// <value><c>true</c> if is salvage vehicle check; otherwise, <c>false</c>.</value>
        public bool IsSalvageVehicleCheck => VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(Sku).Equals(VehicleCheckTypeEnum.SALVAGE)
                                             || VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(Sku).Equals(VehicleCheckTypeEnum.SALVAGE_DISCOUNTED);

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:GalveTor.IapConsumableEvent"/> is detailed vehicle spec.
        /// </summary>
        /// <value><c>true</c> if is detailed vehicle spec; otherwise, <c>false</c>.</value>
        public bool IsDetailedVehicleSpec
        {
            get
            {
                return VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(Sku).Equals(VehicleCheckTypeEnum.DETAILED_VEHICLE_SPEC)
                       || VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(Sku).Equals(VehicleCheckTypeEnum.DETAILED_VEHICLE_SPEC_DISCOUNTED);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:GalveTor.IapConsumableEvent"/> is purchase.
        /// </summary>
        /// <value><c>true</c> if is purchase; otherwise, <c>false</c>.</value>
        public bool IsPurchase { get; set; }

        /// <summary>
        /// Gets or sets the purchase token.
        /// </summary>
        /// <value>The purchase token.</value>
        public string PurchaseToken { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalveTor.IapConsumableEvent"/> class.
        /// </summary>
        /// <param name="registration">Registration.</param>
        /// <param name="sku">Sku.</param>
        /// <param name="purchaseToken">Purchase token.</param>
        /// <param name="isPurchase">If set to <c>true</c> is purchase.</param>
        public IapConsumableEvent(string registration, string sku, string purchaseToken, bool isPurchase)
        {
            Registration = registration;
            Sku = sku;
            PurchaseToken = purchaseToken;
            IsPurchase = isPurchase;
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:GalveTor.IapConsumableEvent"/>.
        /// </summary>
        /// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:GalveTor.IapConsumableEvent"/>.</returns>
        public override string ToString()
        {
            return "Registration=" + Registration + " Sku=" + Sku + ", " + $"IsBasicVehicleCheck={IsBasicVehicleCheck}, " +
                   $"IsAdvancedVehicleCheck={IsAdvancedVehicleCheck}, " +
                   $"IsSalvageVehicleCheck={IsSalvageVehicleCheck}, " +
                   $"IsDetailedVehicleCheck={IsDetailedVehicleSpec}, " +
                   "PurchaseToken=" + (PurchaseToken.EndsWith("=", StringComparison.CurrentCulture) ? "(Encrypted signature)" : PurchaseToken);
        }
    }
}
