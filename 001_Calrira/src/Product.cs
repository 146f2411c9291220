/*
 * Describes a store product for display: its name, description, id, localised price text, type,
 * and an optional subscription period length with its unit.
 */
using System;

namespace Calrira
{
    public class Product
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProductId { get; set; }
        public string LocalisedPrice { get; set; }
        public int? SubscriptionPeriod { get; set; }
        public SubscriptionPeriodUnit? SubscriptionPeriodUnit { get; set; }
        public ProductType Type { get; set; }
    }
}
