/*
 * Returns the Google Play purchase token of a Calrira purchase as its platform purchase ID.
 */
using Calrira;
using Calrira.Common;

namespace Calrira.Droid
{
    public class PlatformPurchaseConverter : IPlatformPurchaseConverter
    {
        public PlatformPurchaseConverter() { }

        public string GetPlatformPurchaseId(CalriraPurchase calriraPurchase)
        {
            return calriraPurchase.ToCalriraGooglePurchase().PurchaseToken;
        }
    }
}
