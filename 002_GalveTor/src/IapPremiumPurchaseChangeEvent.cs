namespace GalveTor
{
    /// <summary>
    /// Iap premium purchase change event.
    /// </summary>
    public class IapPremiumPurchaseChangeEvent
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="T:GalveTor.IapPremiumPurchaseChangeEvent"/> premium iap is purchased.
        /// </summary>
        /// <value><c>true</c> if premium iap is purchased; otherwise, <c>false</c>.</value>
        public bool PremiumIapIsPurchased { get; }

        /// <summary>
        /// Gets the type of the product.
        /// </summary>
        /// <value>The type of the product.</value>
        public VehicleCheckTypeEnum ProductType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalveTor.IapPremiumPurchaseChangeEvent"/> class.
        /// </summary>
        /// <param name="premiumIapIsPurchased">If set to <c>true</c> premium iap is purchased.</param>
        /// <param name="productType">Product type.</param>
        public IapPremiumPurchaseChangeEvent(bool premiumIapIsPurchased, VehicleCheckTypeEnum productType)
        {
            PremiumIapIsPurchased = premiumIapIsPurchased;
            ProductType = productType;
        }
    }
}
