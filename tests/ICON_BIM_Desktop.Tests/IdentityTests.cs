using ICON_BIM_Desktop.Common;
using ICON_BIM_Desktop.Model;
using ICON_BIM_Desktop.Services;
using ICON_BIM_Desktop.Web;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace ICON_BIM_Desktop.Tests
{
    [Collection("Site")]
    public class IdentityTests
    {
        private readonly SiteStandIn site;
        private readonly GarbelioIdentityServiceAuthConfiguration config;

        public IdentityTests(SiteStandIn site)
        {
            this.site = site;
            // The program's own settings, pointed at the stand-in's plain http address.
            config = GarbelioIdentityConfigFactory.Get(site.Url);
            config.rootUrl = site.Url.TrimEnd('/');
            config.destinationUrl = site.Url + "tfp/" + config.tenant_id;
        }

        [Fact]
        public void SettingsFollowTheSite()
        {
            GarbelioIdentityServiceAuthConfiguration demo = GarbelioIdentityConfigFactory.Get("https://library.example.CLOUD/");
            GarbelioIdentityServiceAuthConfiguration prod = GarbelioIdentityConfigFactory.Get("https://library.example.com/");

            Assert.Equal("8e4d2b7a-3c6f-4d18-b5a9-0e1f7c2d6a84", demo.client_id);
            Assert.Equal("https://localhost:5081/tfp/f1a7c3e9-5d2b-4b86-a0c4-7e3f9b5d1a62", demo.destinationUrl);
            Assert.Equal("5b0f3c1e-9a2d-4e67-8c14-2f7a6d9e0b31", prod.client_id);
            Assert.Equal("B2C_1_signin", prod.policy);
            Assert.Equal("https://localhost:5081", prod.rootUrl);
        }

        /// <summary>
        /// The id_token the stand-in issues for its company-account user: a code from authorize,
        /// then the token for it.
        /// </summary>
        private async Task<string> IdToken(string clientId)
        {
            string endpoint = config.destinationUrl + "/" + config.policy + "/oauth2/v2.0/";
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                HttpResponseMessage authorize = await client.GetAsync(endpoint + "authorize?response_type=code&state=s&client_id=" + clientId + "&redirect_uri=http%3A%2F%2Flocalhost");
                string code = authorize.Headers.Location.Query.TrimStart('?').Split('&').First(p => p.StartsWith("code=")).Substring(5);
                HttpResponseMessage token = await client.PostAsync(endpoint + "token", new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "grant_type", "authorization_code" }, { "code", code }, { "client_id", clientId }, { "redirect_uri", "http://localhost" },
                }));
                return (string)JObject.Parse(await token.Content.ReadAsStringAsync())["id_token"];
            }
        }

        [Fact]
        public async Task OnlyTheStandInsTokenForThisClientIsValid()
        {
            var validator = new TokenValidatorService(config);
            string idToken = await IdToken(config.client_id);

            Assert.True(validator.ValidateToken(idToken));
            Assert.False(validator.ValidateToken(await IdToken("another-client")));

            string signed = idToken.Substring(0, idToken.LastIndexOf('.'));
            byte[] otherSignature = RSA.Create().SignData(Encoding.ASCII.GetBytes(signed), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            Assert.False(validator.ValidateToken(signed + "." + Base64UrlEncoder.Encode(otherSignature)));

            // After a key rotation the tenant publishes a new key before the one that signed the token;
            // the validator reads this set from a file.
            JObject published = JObject.Parse(await new HttpClient().GetStringAsync(config.destinationUrl + "/" + config.policy + "/discovery/v2.0/keys"));
            RSAParameters next = RSA.Create().ExportParameters(false);
            ((JArray)published["keys"]).Insert(0, new JObject { ["kty"] = "RSA", ["kid"] = "next", ["n"] = Base64UrlEncoder.Encode(next.Modulus), ["e"] = Base64UrlEncoder.Encode(next.Exponent) });
            string tenant = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(tenant, config.policy, "discovery", "v2.0"));
            File.WriteAllText(Path.Combine(tenant, config.policy, "discovery", "v2.0", "keys"), published.ToString());
            config.destinationUrl = new Uri(tenant).AbsoluteUri;
            Assert.True(validator.ValidateToken(idToken));
        }

        [Fact]
        public Task CompanyAccountStartsASession() => UiThread.Run(async () =>
        {
            var claims = new JwtSecurityTokenHandler().ReadJwtToken(await IdToken(config.client_id)).Claims.ToList();
            new WebServices();
            Queries.SetUris(site.Url);

            Assert.True(await ICONAPI.SiteUsesSSO());
            Assert.False(await ICONAPI.SignInOid("company@example.com", "unknown-oid", claims.First(c => c.Type == "extension_IconCustomerID").Value));
            Assert.True(await ICONAPI.SignInOid(claims.First(c => c.Type == "preferred_username").Value,
                claims.First(c => c.Type == "oid").Value, claims.First(c => c.Type == "extension_IconCustomerID").Value));
            Assert.NotNull((await ICONAPI.GetFullSearch()).FileTypeSection);
        });
    }
}
