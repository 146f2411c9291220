/*
 * Reads and writes the purchase tokens that the service exchanges with the client. Signed tokens
 * are checked with an RS256 decoder built from a PEM public key, while unsigned ones are decoded
 * or generated with the none algorithm. In both decode paths the raw token string is copied back
 * onto the decoded purchase, so the caller keeps the exact string it decoded. The Try methods wrap
 * Decode and DecodeWithoutSignature and turn any exception into a false result with a null output.
 */
using System;
using JWT;
using JWT.Algorithms;
using JWT.Builder;
using JWT.Serializers;
using System.Security.Cryptography;
using System.IO;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using System.Text;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Calrira.Common
{
    /// <summary>
    /// Payload shape of a purchase token: the JSON claims app-id, purchase and exp map onto these
    /// properties.
    /// </summary>
    public class CalriraDecodedPurchaseToken
    {
        [JsonProperty("app-id")]
        public string AppId { get; set; }
        [JsonProperty("purchase")]
        public CalriraPurchase Purchase { get; set; }
        [JsonProperty("exp")]
        public string Exp { get; set; }

    }

    public class CalriraJwtHelper
    {
        private readonly ILogger logger;

        public CalriraJwtHelper(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Returns false rather than throwing when the key, the token or its signature cannot be
        /// processed; on failure the output stays null.
        /// </summary>
        public bool TryDecode(string key, string jwt, out CalriraDecodedPurchaseToken decodedPurchaseJwt)
        {
            decodedPurchaseJwt = null;
            try
            {
                decodedPurchaseJwt = this.Decode(key, jwt);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same pattern for unsigned tokens; a signed token also ends up as false here, because
        /// DecodeWithoutSignature throws for it.
        /// </summary>
        public bool TryDecodeWithoutSignature(string jwt, out CalriraDecodedPurchaseToken decodedPurchaseJwt)
        {
            decodedPurchaseJwt = null;
            try
            {
                var dpj = DecodeWithoutSignature(jwt);
                decodedPurchaseJwt = dpj;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Decode a JWT without checking the signature of the token
        /// "jwt" is expected to be a valid and legitimate Calrira token, throw otherwise
        /// </summary>
        /// <param name="jwt"></param>
        /// <returns></returns>
        public CalriraDecodedPurchaseToken DecodeWithoutSignature(string jwt)
        {
            // Only unsigned tokens pass; a token that HasSignature reports as signed throws
            // instead of being decoded without its check.
            if (!this.HasSignature(jwt))
            {
                var token = JwtBuilder.Create()
                    .WithAlgorithm(new JWT.Algorithms.NoneAlgorithm())
                    .WithJsonSerializer(new JWT.Serializers.JsonNetSerializer())
                    .DoNotVerifySignature()
                    .Decode<CalriraDecodedPurchaseToken>(jwt);

                // The token needs a purchase claim, since the raw token string is stored on the
                // decoded purchase.
                token.Purchase.PurchaseToken = jwt;

                return token;
            }
            else
            {
                throw new Exception("jwt has signature");
            }

        }

        /// <summary>
        /// Builds an unsigned token whose claims are iat in Unix seconds, a fixed aud, the app id
        /// and the purchase object.
        /// </summary>
        public string GenerateWithoutSignature<T>(string appId, T purchase)
        {          
            var now = DateTime.UtcNow;
            try
            {
                var builder = JWT.Builder.JwtBuilder.Create()
                    .WithAlgorithm(new JWT.Algorithms.NoneAlgorithm())
                    .AddClaim("iat", new DateTimeOffset(now).ToUnixTimeSeconds())
                    .AddClaim("aud", "calrira-client-v1.0.0")
                    .AddClaim("app-id", appId)
                    .AddClaim("purchase", purchase)
                    .WithJsonSerializer(new JWT.Serializers.JsonNetSerializer())
                    .WithUrlEncoder(new JwtBase64UrlEncoder());

                var token = builder.Encode();
                return token;
            }
            catch (Exception e)
            {
                // Any failure is only written to the console and the method returns null, so
                // callers must check for null.
                Console.WriteLine(e.Message);
            }

            return null;
        }

        /// <summary>
        /// Decodes with the expiry check turned off; if the library still raises
        /// TokenExpiredException, it decodes once more with the flag set to true and lets any
        /// exception from that call propagate.
        /// </summary>
        public CalriraDecodedPurchaseToken Decode(string key, string jwt)
        {
            try
            {
                var decodedPurchaseJwt = Decode(key, jwt, false);
                return decodedPurchaseJwt;
            }
            catch (JWT.Exceptions.TokenExpiredException)
            {
                var decodedPurchaseJwt = Decode(key, jwt, true);
                return decodedPurchaseJwt;
            }
        }

        /// <summary>
        /// A signed token has three dot-separated segments with a non-empty last one: 'a.b.c'
        /// counts as signed, while 'a.b.' and null do not.
        /// </summary>
        public bool HasSignature(string jwt)
        {
            var segments = jwt?.Split('.');
            var result = segments != null && segments.Count() == 3 && segments.Last().Length > 0;

            return result;
        }

        internal static CalriraDecodedPurchaseToken Decode(string key, string jwt, bool expirationCheck)
        {
            var rsaParams = GetRSAParametersFromPem(key);
            var decoder = GetRSAValidatedJsonWebTokenDecoder(rsaParams, expirationCheck);

            var p = new JwtParts(jwt);
            // Passing true makes the decoder verify the RS256 signature against the public key, so
            // a token with a bad signature throws here.
            var decoded = decoder.Decode(p, Encoding.UTF8.GetBytes(key), true);

            // The payload JSON returned by the decoder is mapped onto CalriraDecodedPurchaseToken
            // through its JsonProperty names.
            var token = JsonConvert.DeserializeObject<CalriraDecodedPurchaseToken>(decoded);

            token.Purchase.PurchaseToken = jwt;

            // Expiry Date is different to parental JWT expiry, need the application determine validity period from purchase token expiry
            if ((token.Exp != null) && long.TryParse(token.Exp, out var expValue))
            {
                // exp is read as Unix seconds; a missing or non-numeric exp leaves the purchase's
                // expiry as it came from the payload.
                token.Purchase.PurchaseTokenExpireDateUtc = DateTimeOffset.FromUnixTimeSeconds(expValue).UtcDateTime;
            }

            return token;
        }

        /// <summary>
        /// withExpirationCheck only toggles ValidateExpirationTime; the same provider, holding the
        /// imported public parameters, is passed as both RS256 keys.
        /// </summary>
        internal static IJwtDecoder GetRSAValidatedJsonWebTokenDecoder(RSAParameters rsaParams, bool withExpirationCheck)
        {
            var provider = new RSACryptoServiceProvider();
            provider.ImportParameters(rsaParams);
            IJwtAlgorithm rsa = new JWT.Algorithms.RS256Algorithm(provider, provider);
            var jsonSerializer = new JsonNetSerializer();
            var urlEncoder = new JwtBase64UrlEncoder();
            var utcDateTime = new UtcDateTimeProvider();
            var valParams = ValidationParameters.Default;
            valParams.ValidateExpirationTime = withExpirationCheck;
            var validator = new JwtValidator(jsonSerializer, utcDateTime, valParams);

            return new JwtDecoder(jsonSerializer, validator, urlEncoder, rsa);
        }

        /// <summary>
        /// Expects PEM text whose first object is an RSA public key; BouncyCastle's PemReader
        /// parses the ASCII bytes, and the key is converted to .NET RSAParameters.
        /// </summary>
        internal static RSAParameters GetRSAParametersFromPem(string rsaPublicKey)
        {
            var encoding = new ASCIIEncoding();
            byte[] data = encoding.GetBytes(rsaPublicKey);
            using (var ms = new MemoryStream(data))
            using (var sr = new StreamReader(ms))
            {
                var pr = new PemReader(sr);
                var key = pr.ReadObject() as AsymmetricKeyParameter;
                return DotNetUtilities.ToRSAParameters(key as RsaKeyParameters);
            }
        }
    }

    /// <summary>
    /// Treats two purchases as the same when their CalriraId values are equal, so sets or Distinct
    /// calls built with it keep one purchase per id; two nulls are equal, while a single null is
    /// not.
    /// </summary>
    internal class CalriraPurchaseIdComparer : IEqualityComparer<CalriraPurchase>
    {
        public bool Equals(CalriraPurchase p1, CalriraPurchase p2)
        {
            if (p2 == null && p1 == null)
                return true;
            else if (p1 == null || p2 == null)
                return false;
            else if (p1.CalriraId == p2.CalriraId)
                return true;
            else
                return false;
        }
        /// <summary>
        /// The hash comes from CalriraId alone, matching Equals, so purchases that compare equal
        /// also hash alike.
        /// </summary>
        public int GetHashCode(CalriraPurchase p)
        {
            var hCode = p.CalriraId;
            return hCode.GetHashCode();
        }
    }
}
