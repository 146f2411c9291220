/*
 * Converts Play Billing product data into debug text and into the generic Product type.
 * ToGenericProduct picks the price source by product type: the one-time offer details for
 * consumables and non-consumables, and for subscriptions the single pricing phase of the first
 * offer. That phase's ISO 8601 billing period is split into a count and a unit through UnitLookup.
 * The summary methods read properties by reflection and format each one as a name:value line.
 */
using Android.BillingClient.Api;
using Calrira.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Calrira.Droid.BillingClientAdaptor
{
    internal static class SkuDetailsExtensions
    {
        /// <summary>
        /// Maps the unit letter that ends a billing period string to SubscriptionPeriodUnit; a
        /// letter other than D, W, M or Y makes the lookup throw KeyNotFoundException.
        /// </summary>
        static readonly IDictionary<char, SubscriptionPeriodUnit> UnitLookup = new Dictionary<char, SubscriptionPeriodUnit>
        {
            { 'D', SubscriptionPeriodUnit.Day },
            { 'W', SubscriptionPeriodUnit.Week },
            { 'M', SubscriptionPeriodUnit.Month },
            { 'Y', SubscriptionPeriodUnit.Year },
        };

        public static string ToSummary(this SkuDetails skuDetails)
        {
            var propNames = new List<string> {
                "Sku",
                "OriginalJson",
                "Title",
                "IntroductoryPrice",
                "Price"
            };

            var summary = string.Empty;

            foreach (var p in propNames)
            {
                // Every listed property must exist on SkuDetails, because GetProperty returning
                // null would make GetValue throw.
                summary += string.Format("{0}:{1}\n", p, skuDetails.GetType().GetProperty(p).GetValue(skuDetails));
            }

            return summary;
        }

        public static string ToSummary(this ProductDetails productDetails)
        {
            var propNames = new List<string> {
                nameof(ProductDetails.ProductId),
                nameof(ProductDetails.Title),
                nameof(ProductDetails.ProductType)
            };

            StringBuilder summary = new StringBuilder();

            foreach (var p in propNames)
            {
                summary.Append(string.Format("{0}:{1}\n", p, productDetails.GetType().GetProperty(p).GetValue(productDetails)));
            }

            // Only the type string inapp reads the one-time offer details; any other type is
            // treated as a subscription and lists every offer.
            if (productDetails.ProductType == "inapp")
            {
                ProductDetails.OneTimePurchaseOfferDetails oneTimePurchaseOfferDetails = productDetails.GetOneTimePurchaseOfferDetails();
                summary.Append(nameof(oneTimePurchaseOfferDetails.FormattedPrice) + ":" + oneTimePurchaseOfferDetails.FormattedPrice + "\n");
            }
            else
            {
                var sodList = productDetails.GetSubscriptionOfferDetails();
                foreach (var sod in sodList)
                {
                    summary.Append(sod.ToDebugString() + "\n");
                }
            }

            return summary.ToString();
        }

        public static Product ToGenericProduct(this ProductDetails productDetails, ProductType productType)
        {
            var genericProduct = new Product
            {
                Name = productDetails.Title,
                Description = productDetails.Description,
                ProductId = productDetails.ProductId,
                Type = productType
            };

            // Product types outside these two branches get no price, so LocalisedPrice and the
            // subscription fields keep their defaults.
            if (genericProduct.Type == ProductType.Consumable || genericProduct.Type == ProductType.NonConsumable)
            {
                ProductDetails.OneTimePurchaseOfferDetails oneTimePurchaseOfferDetails = productDetails.GetOneTimePurchaseOfferDetails();
                genericProduct.LocalisedPrice = oneTimePurchaseOfferDetails.FormattedPrice;
            }
            else if (genericProduct.Type == ProductType.AutoRenewSubscription || genericProduct.Type == ProductType.NonRenewSubscription)
            {
                var sod = productDetails.GetSubscriptionOfferDetails();
                foreach (var offer in sod)
                {
                    Console.WriteLine(offer.ToDebugString());
                }

                // Only the first offer is converted; First throws if the product has no
                // subscription offers.
                var firstOffer = sod.First();
                try
                {
                    // Exactly one pricing phase is accepted: more than one, or none, throws, and
                    // the catch below logs the exception and rethrows it.
                    if (firstOffer.PricingPhases.PricingPhaseList.Count > 1)
                    {
                        throw new Exception("More than one pricing phase");
                    }
                     
                    var pricingPhase = firstOffer.PricingPhases.PricingPhaseList.FirstOrDefault();

                    if (pricingPhase == null)
                    {
                        throw new Exception("No pricing phase");
                    }

                    // BillingPeriod is read by fixed position: for P1M, index 0 is P, index 1
                    // gives a period of 1 and index 2 gives Month, so only a one-digit count
                    // followed by its unit letter converts this way.
                    var p = pricingPhase.BillingPeriod[0];
                    var l = pricingPhase.BillingPeriod[1];
                    var u = pricingPhase.BillingPeriod[2];

                    genericProduct.SubscriptionPeriod = int.Parse(l.ToString());
                    genericProduct.SubscriptionPeriodUnit = UnitLookup[u];
                    genericProduct.LocalisedPrice = pricingPhase.FormattedPrice;
                }
                catch (Exception e)
                {
                    // Conversion errors are written to the console and rethrown, so the caller
                    // still sees the failure.
                    Console.WriteLine("Failed converting subscription units " + e.Message);
                    throw e;
                }

            }

            return genericProduct;
        }

        /// <summary>
        /// Lists an offer's ids, tags and token, then each pricing phase with its cycle count,
        /// period, prices and recurrence mode.
        /// </summary>
        public static string ToDebugString(this ProductDetails.SubscriptionOfferDetails sod)
        {
            var summary = new StringBuilder();
            summary.Append("BasePlanId: " + sod.BasePlanId + "\n");
            summary.Append("OfferId: " + sod.OfferId + "\n");
            foreach (var tag in sod.OfferTags)
                summary.Append("OfferTag: " + tag + "\n");
            summary.Append("OfferToken: " + sod.OfferToken + "\n");

            foreach (var pp in sod.PricingPhases.PricingPhaseList)
            {
                summary.Append("PricingPhase:\n");
                summary.Append($"  BillingCycleCount: {pp.BillingCycleCount}\n");
                summary.Append("  BillingPeriod: " + pp.BillingPeriod + "\n");
                summary.Append("  FormattedPrice: " + pp.FormattedPrice + "\n");
                summary.Append($"  PriceAmountMicros: {pp.PriceAmountMicros}\n");
                summary.Append("  PriceCurrencyCode: " + pp.PriceCurrencyCode + "\n");
                summary.Append($"  RecurrenceMode: {pp.RecurrenceMode}\n");
            }

            return summary.ToString();
        }
    }
}
