namespace GalveTor.Popups
{
    /// <summary>
    /// Which store page PurchaseHistoryPopup opens.
    /// </summary>
    public enum OptionsType
    {
        Purchases,
        Subscriptions
    }
}
