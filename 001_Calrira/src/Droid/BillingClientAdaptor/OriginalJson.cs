/*
 * Holds the JSON that a Play purchase reports, read by property name; CreateFromJson returns null
 * instead of throwing when the text does not parse.
 */
using Android.BillingClient.Api;
using System;
using Newtonsoft.Json;

namespace Calrira.Droid.BillingClientAdaptor
{
    public class OriginalJson
    {
        /*
          { 
            "orderId": "...", 
            "packageName": "...", 
            "productId":"...", 
            "purchaseTime": xxx, 
            "purchaseState": 0, 
            "purchaseToken": "...", 
            "quantity": 1, 
            "acknowledged": true
          }
        */
        public string orderId { get; set; }
        public string packageName { get; set; }
        public string productId { get; set; }
        public long purchaseTime { get; set; }
        /// <summary>
        /// purchaseTime is in milliseconds since the Unix epoch, so a value of 1500 maps to 1.5
        /// seconds after it, in UTC.
        /// </summary>
        public DateTime purchaseTimeUtc => DateTimeOffset.FromUnixTimeMilliseconds(purchaseTime).UtcDateTime;
        public int purchaseState { get; set; }
        public string purchaseToken { get; set; }
        public int quantity { get; set; }
        public bool acknowledged { get; set; }

        public static OriginalJson CreateFromJson(string json)
        {
            try
            {
                var oj = JsonConvert.DeserializeObject<OriginalJson>(json);
                return oj;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
