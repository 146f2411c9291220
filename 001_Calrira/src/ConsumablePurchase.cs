/*
 * Records the UTC time at which a consumable purchase was made.
 */
using System;

namespace Calrira
{
    public class ConsumablePurchase
    {
        public DateTime PurchaseDateUtc { get; set; }
    }
}
