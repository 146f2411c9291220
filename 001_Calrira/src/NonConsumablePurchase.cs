/*
 * Records the UTC time at which a non-consumable purchase was made.
 */
using System;

namespace Calrira
{
    public class NonConsumablePurchase
    {
        public DateTime PurchaseDateUtc { get; set; }
    }
}
