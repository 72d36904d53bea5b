/*
 * Checks a JWT against the signing key published for the configured B2C policy. ValidateToken
 * downloads the key set, builds an RSA key from the entry the token names, and has the JWT handler
 * verify signature, audience, issuer and lifetime. A failed check yields false instead of an
 * exception, but errors while fetching or decoding keys happen outside the try block and still
 * propagate to the caller.
 */
using ICON_BIM_Desktop.Model;
using Microsoft.IdentityModel.Tokens;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ICON_BIM_Desktop.Services
{
    public class TokenValidatorService
    {
        private readonly GarbelioIdentityServiceAuthConfiguration config;

        public TokenValidatorService(GarbelioIdentityServiceAuthConfiguration config)
        {
            this.config = config;
        }

        public bool ValidateToken(string tokenStr)
        {
            // The expected issuer is rootUrl/tenant_id/v2.0/ with a trailing slash, and a token
            // whose iss claim differs from this string fails validation.
            string issuer = config.rootUrl + "/" + config.tenant_id + "/v2.0/";
            var modulusExponent = GetTenantPublicKeyParameters(tokenStr);

            // The provider holds only the public modulus and exponent, which is enough to verify a
            // signature.
            var rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(modulusExponent);

            // The audience must equal the client id, an expiry claim must be present and not yet
            // passed, and the signature must verify with the downloaded key.
            var validationParameters = new TokenValidationParameters
            {
                RequireExpirationTime = true,
                RequireSignedTokens = true,
                ValidateAudience = true,
                ValidAudience = config.client_id,
                ValidateIssuer = true,
                ValidIssuer = issuer,
                ValidateLifetime = true,
                IssuerSigningKey = new RsaSecurityKey(rsa),
            };

            var jwtHandler = new JwtSecurityTokenHandler();
            try
            {
                SecurityToken validatedToken;
                // The handler throws on any failed check, and the validated token it returns is
                // not used.
                jwtHandler.ValidateToken(tokenStr, validationParameters, out validatedToken);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private RSAParameters GetTenantPublicKeyParameters(string tokenStr)
        {
            // The key set URL is destinationUrl/policy/discovery/v2.0/keys, built on the same base
            // that EntraAuthService uses as its authority.
            string jsonKeyStorageUrl = config.destinationUrl + "/" + config.policy + "/discovery/v2.0/keys";
            using (var client = new WebClient())
            {
                // The key document is downloaded again on every validation, and network or parse
                // errors are not caught here.
                dynamic jsonData = JObject.Parse(client.DownloadString(jsonKeyStorageUrl));
                // The key the token's header names (kid), as the set holds more than one after a key
                // rotation; the first key when the token names none of them.
                var handler = new JwtSecurityTokenHandler();
                string kid = handler.CanReadToken(tokenStr) ? handler.ReadJwtToken(tokenStr).Header.Kid : null;
                // An empty key set makes the indexer throw. A key without a kid reads as null, so
                // it matches a token whose kid could not be read.
                JToken key = ((JArray)jsonData.keys).FirstOrDefault(k => (string)k["kid"] == kid) ?? jsonData.keys[0];
                string exponent = Convert.ToString(key["e"]);
                string modulus = Convert.ToString(key["n"]);
                RSAParameters keyParameters = new RSAParameters();
                // JWK "n" and "e" are base64url without padding, so they go through FromBase64Url
                // instead of straight to Convert.
                keyParameters.Modulus = FromBase64Url(modulus);
                keyParameters.Exponent = FromBase64Url(exponent);
                return keyParameters;
            }
        }

        private static byte[] FromBase64Url(string base64Url)
        {
            // This restores the padding. A length of 6 gives 6 % 4 = 2, so "====".Substring(2)
            // adds "==" and the length reaches 8. A remainder of 1 adds "===", which is not valid
            // base64, and FromBase64String then throws.
            string padded = base64Url.Length % 4 == 0
                ? base64Url : base64Url + "====".Substring(base64Url.Length % 4);
            // This maps the URL-safe alphabet back to standard base64, '_' to '/' and '-' to '+'.
            string base64 = padded.Replace("_", "/").Replace("-", "+");
            return Convert.FromBase64String(base64);
        }
    }
}
