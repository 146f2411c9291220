/*
 * Turns purchase token strings into CalriraPurchase objects. It tries signature checking with the
 * configured public key first and falls back to unsigned decoding. A successful decode is then
 * given its PlatformPurchaseId by the platform-specific converter; that id is what the cache
 * manager matches on. A failed decode is logged and yields null, and batch decoding drops such
 * entries.
 */
using Calrira.Common;
using System.Collections.Generic;
using System.Linq;

namespace Calrira
{
    public class PurchaseConverter : IPurchaseConverter
    {
        private readonly ILogger logger;
        private readonly CalriraJwtHelper jwtHelper;
        private readonly string calriraPurchasesPublicKey;
        private readonly IPlatformPurchaseConverter platformPurchaseConverter;

        public PurchaseConverter(ILogger logger, CalriraJwtHelper jwtHelper, string calriraPurchasesPublicKey, IPlatformPurchaseConverter platformPurchaseConverter)
        {
            this.logger = logger;
            this.jwtHelper = jwtHelper;
            this.calriraPurchasesPublicKey = calriraPurchasesPublicKey;
            this.platformPurchaseConverter = platformPurchaseConverter;
        }

        /// <summary>
        /// Tokens that fail to decode are omitted, so the result can be shorter than the input and
        /// no longer lines up with it by index.
        /// </summary>
        public List<CalriraPurchase> DecodeCalriraPurchases(IList<string> purchaseTokens)
        {
            return purchaseTokens.Select(DecodeCalriraPurchase)
                .Where(decodedPurchaseToken => decodedPurchaseToken != null)
                .ToList();
        }

        public string GenerateUnsignedPurchaseToken(string packageName, CalriraPurchase purchase)
        {
            return jwtHelper.GenerateWithoutSignature(packageName, purchase);
        }

        public bool IsUnsignedPurchaseToken(string purchaseToken)
        {
            return this.jwtHelper.HasSignature(purchaseToken);
        }

        /// <summary>
        /// The signed attempt runs first, so a token that passes verification is never handled as
        /// unsigned. Only when both attempts return null is the token logged and null returned.
        /// </summary>
        public CalriraPurchase DecodeCalriraPurchase(string jwt)
        {
            var decodedToken = TryDecodeWithSignature(jwt); // Will be null for unsigned tokens

            decodedToken = decodedToken ?? TryDecodeWithoutSignature(jwt); // Will be null for signed tokens

           if (decodedToken != null)
           {
               // PlatformPurchaseId is computed from the decoded purchase, not read from the
               // token; cache matching depends on it being set here.
               decodedToken.PlatformPurchaseId = this.platformPurchaseConverter.GetPlatformPurchaseId(decodedToken);
           }
           else
           {
               this.logger?.LogInformation($"Failed to decode token: JWT={jwt}");
           }

           return decodedToken;
        }

        private CalriraPurchase TryDecodeWithSignature(string jwt)
        {
            if (this.jwtHelper.TryDecode(this.calriraPurchasesPublicKey, jwt, out CalriraDecodedPurchaseToken decodedPurchaseToken))
            {
                return decodedPurchaseToken.Purchase;
            }

            return null;
        }

        /// <summary>
        /// Succeeds for tokens readable without a signature, and logs each one so that use of an
        /// unsigned token shows up in the logs.
        /// </summary>
        private CalriraPurchase TryDecodeWithoutSignature(string jwt)
        {
            if (this.jwtHelper.TryDecodeWithoutSignature(jwt, out CalriraDecodedPurchaseToken decodedPurchaseToken))
            {
                this.logger?.LogInformation($"Using an unsigned JWT={jwt}");
                return decodedPurchaseToken.Purchase
;            }

            return null;
        }
    }
}
