/*
 * Each test drives one Calrira building block directly: the JWT helper, the purchase converter,
 * the key-value and purchases stores, and the purchase cache. Sign plays the purchase server by
 * issuing an RS256 token with app-id, exp and purchase claims, while the helper's and converter's
 * own generate methods make unsigned tokens. Every call of NewKeyValStore uses a fresh temp
 * folder, so the tests share no saved state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Calrira;
using Calrira.Common;
using Calrira.Droid;
using JWT.Algorithms;
using JWT.Builder;
using JWT.Serializers;
using Xunit;

namespace GalveTor.Tests.CalriraTests
{
    // The rules Calrira's jobs rest on: purchase tokens, the stores, the cache and the converters.
    public class CalriraRuleTests
    {
        private readonly CalriraJwtHelper jwt = new CalriraJwtHelper(null);

        /// <summary>
        /// A purchased non-consumable from Google Play. The random CalriraId keeps two purchases
        /// with the same Google token distinct, which the cache test relies on.
        /// </summary>
        private static CalriraPurchase NewPurchase(string productId, string googleToken) => new CalriraPurchase
        {
            CalriraId = Guid.NewGuid().ToString(),
            ProductId = productId,
            Type = ProductType.NonConsumable,
            State = PurchaseState.Purchased,
            Store = Store.GooglePlayStore,
            OriginalPlatformPurchase = new CalriraGooglePurchase { PurchaseToken = googleToken }
        };

        /// <summary>
        /// The same key signs and verifies. Because exp is in Unix seconds, decoded expiry dates
        /// match only to the second.
        /// </summary>
        private static string Sign(RSA key, CalriraPurchase purchase, DateTimeOffset exp) => JwtBuilder.Create()
            .WithAlgorithm(new RS256Algorithm(key, key))
            .WithJsonSerializer(new JsonNetSerializer())
            .AddClaim("app-id", "com.example.calrira.tests")
            .AddClaim("exp", exp.ToUnixTimeSeconds())
            .AddClaim("purchase", purchase)
            .Encode();

        private PurchaseConverter Converter(string publicKeyPem = "") =>
            new PurchaseConverter(null, jwt, publicKeyPem, new PlatformPurchaseConverter());

        /// <summary>
        /// The folder is handed back so that a second KeyValStore can reopen or corrupt the same
        /// files.
        /// </summary>
        private static KeyValStore NewKeyValStore(out string dir)
        {
            dir = Path.Combine(Path.GetTempPath(), "calrira-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return new KeyValStore(dir, "com.example.calrira.tests", null);
        }

        [Fact]
        public void SignedToken_DecodesWithServerKey_AndNotWithAnother()
        {
            using var serverKey = RSA.Create(2048);
            using var otherKey = RSA.Create(2048);
            var exp = DateTimeOffset.UtcNow.AddHours(1);
            var token = Sign(serverKey, NewPurchase("premium.lifetime", "g-1"), exp);

            Assert.True(jwt.TryDecode(serverKey.ExportSubjectPublicKeyInfoPem(), token, out var decoded));
            Assert.Equal("premium.lifetime", decoded.Purchase.ProductId);
            // The decoded purchase keeps the whole JWT as its PurchaseToken and takes its expiry
            // from the exp claim.
            Assert.Equal(token, decoded.Purchase.PurchaseToken);
            Assert.Equal(exp.ToUnixTimeSeconds(), new DateTimeOffset(decoded.Purchase.PurchaseTokenExpireDateUtc.Value).ToUnixTimeSeconds());
            Assert.True(decoded.Purchase.Verified);

            // A token signed by the server key fails against any other public key.
            Assert.False(jwt.TryDecode(otherKey.ExportSubjectPublicKeyInfoPem(), token, out _));
        }

        [Fact]
        public void UnsignedFallbackToken_DecodesWithoutKey_ButASignedOneDoesNot()
        {
            var token = jwt.GenerateWithoutSignature("com.example.calrira.tests", NewPurchase("basic.check", "g-2"));

            Assert.False(jwt.HasSignature(token));
            var decoded = jwt.DecodeWithoutSignature(token);
            Assert.Equal("basic.check", decoded.Purchase.ProductId);
            Assert.False(decoded.Purchase.Verified);

            using var key = RSA.Create(2048);
            var signed = Sign(key, NewPurchase("basic.check", "g-3"), DateTimeOffset.UtcNow.AddHours(1));
            // The unsigned path refuses any token that carries a signature.
            Assert.False(jwt.TryDecodeWithoutSignature(signed, out _));
        }

        [Fact]
        public void PurchaseConverter_TakesGoogleTokenAsPlatformId_AndGivesNullForGarbage()
        {
            using var key = RSA.Create(2048);
            var converter = Converter(key.ExportSubjectPublicKeyInfoPem());
            var signed = Sign(key, NewPurchase("premium.yearly", "g-signed"), DateTimeOffset.UtcNow.AddHours(1));
            var unsigned = converter.GenerateUnsignedPurchaseToken("com.example.calrira.tests", NewPurchase("basic.check", "g-unsigned"));

            var decoded = converter.DecodeCalriraPurchases(new List<string> { signed, "not-a-token", unsigned });

            // The garbage entry is skipped rather than returned as null. The two others keep input
            // order, and each takes its Google purchase token as PlatformPurchaseId.
            Assert.Equal(new[] { "g-signed", "g-unsigned" }, decoded.ConvertAll(p => p.PlatformPurchaseId));
            Assert.Null(converter.DecodeCalriraPurchase("not.a.token"));
        }

        [Fact]
        public void PurchasesStore_KeepsWhatItSaved_AcrossNewInstance()
        {
            var store = new PurchasesStore(NewKeyValStore(out var dir), null);
            store.AddPurchase("t1");
            store.AddPurchase("t2");
            // Trace: t1 and t2 are saved, t1 is replaced by t3 and t2 is dropped, leaving only t3,
            // which a fresh store over the same folder must read back.
            store.ReplacePurchase("t1", "t3");
            store.RemovePurchase("t2");

            var reopened = new PurchasesStore(new KeyValStore(dir, "com.example.calrira.tests", null), null);
            Assert.Equal(new[] { "t3" }, reopened.GetAllPurchases());
        }

        [Fact]
        public void KeyValStore_UnreadableFile_ReadsAsEmpty()
        {
            var store = NewKeyValStore(out var dir);
            store.Set("x-user-id", "u1");
            // key_val_store.json is the store's file. Overwriting it with broken JSON makes
            // earlier values unreadable, yet the store must still accept and return new ones.
            File.WriteAllText(Path.Combine(dir, "key_val_store.json"), "{not json");

            Assert.False(store.TryGetValue<string>("x-user-id", out _));
            store.Set("x-install-id", "i1");
            Assert.Equal("i1", store.Get<string>("x-install-id"));
        }

        [Fact]
        public void PurchaseCache_KeepsOnePurchasePerGooglePurchase_AndDropsDuplicates()
        {
            var converter = Converter();
            var purchasesStore = new PurchasesStore(NewKeyValStore(out _), null);
            var first = NewPurchase("premium.lifetime", "g-same");
            var firstToken = converter.GenerateUnsignedPurchaseToken("app", first);
            var cache = new PurchaseCacheManager(purchasesStore, converter, null);

            cache.AddOrReplace(firstToken);
            // A second purchase with its own CalriraId but the same Google token replaces the
            // first, in memory and in the purchases store alike.
            cache.AddOrReplace(converter.GenerateUnsignedPurchaseToken("app", NewPurchase("premium.lifetime", "g-same")));
            Assert.Single(cache.Purchases());
            Assert.Single(purchasesStore.GetAllPurchases());

            // the same purchase stored twice (an old bug) is cleaned up
            purchasesStore.SetAllPurchases(new List<string> { firstToken, firstToken });
            var reloaded = new PurchaseCacheManager(purchasesStore, converter, null);
            // A new cache manager loads the doubled list; the clean-up call must leave a single
            // entry in both the cache and the store.
            reloaded.CheckAndRemoveDuplicates_BugFix();
            Assert.Single(reloaded.Purchases());
            Assert.Single(purchasesStore.GetAllPurchases());
        }
    }
}
