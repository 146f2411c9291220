/*
 * Holds a non-renewing subscription's state: an optional expiry date and an active flag.
 */
using System;

namespace Calrira
{
    public class NonRenewSubscriptionPurchase
    {
        public DateTime? ExpiryDate { get; set; }
        public bool Active { get; set; }
    }
}
