/*
 * Extension helpers for CalriraPurchase: one renders it as indented JSON for logs, the other
 * recovers its Google purchase from OriginalPlatformPurchase.
 */
using Newtonsoft.Json;
using System;

namespace Calrira.Droid
{
    internal static class PurchaseExtensions
    {
        public static string ToDebugMessage(this CalriraPurchase purchase)
        {
            var message = JsonConvert.SerializeObject(purchase, Formatting.Indented);
            return message;
        }

        public static CalriraGooglePurchase ToCalriraGooglePurchase(this CalriraPurchase calriraPurchase)
        {
            try
            {
                // The property is read by reflection, so if it is missing, GetValue throws and
                // control goes to the catch.
                var temp = calriraPurchase.GetType().GetProperty("OriginalPlatformPurchase").GetValue(calriraPurchase, null);
                if (temp is CalriraGooglePurchase bgp)
                    return bgp;

                // Other values, such as a JSON string, are parsed from their ToString text; a null
                // value throws here.
                var json = temp.ToString();
                var bgp2 = JsonConvert.DeserializeObject<CalriraGooglePurchase>(json, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                return bgp2;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("ToCalriraGooglePurchase() failed: " + e.Message);
                // Every failure yields null.
                return null;
            }
        }
    }
}
