namespace Calrira.Droid
{
    // States of a Google Play purchase as the purchase server reports them (CalriraGooglePurchase).
    public enum ConsumptionState
    {
        YetToBeConsumed,
        Consumed
    }

    public enum AcknowledgementState
    {
        YetToBeAcknowledged,
        Acknowledged
    }

    public enum VoidedReason
    {
        Other
    }

    public enum VoidedSource
    {
        User
    }

    public enum PurchaseType
    {
        Test
    }
}
