/*
 * Holds the state of an auto-renewing subscription: an optional expiry, the billing period in
 * days, the cancellation date, the subscription state and the renewal and resubscription counters.
 */
using System;

namespace Calrira
{
    public class AutoRenewSubscriptionPurchase
    {
        public DateTime? ExpiryDate { get; set; }
        public int BillingPeriodInDays { get; set; }
        public DateTime CancellationDate { get; set; }
        public int ResubCount { get; set; }
        public SubState SubState { get; set; }
        public int RenewCount { get; set; }
    }
}
