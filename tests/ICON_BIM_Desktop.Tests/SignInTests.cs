using ICON_BIM_Desktop.Web;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Xunit;

namespace ICON_BIM_Desktop.Tests
{
    [Collection("Site")]
    public class SignInTests
    {
        private readonly SiteStandIn site;

        public SignInTests(SiteStandIn site)
        {
            this.site = site;
        }

        [Fact]
        public Task SignInAnswers() => UiThread.Run(async () =>
        {
            new WebServices();
            Queries.SetUris(site.Url);
            Assert.False(await ICONAPI.UserHasSSO(SiteStandIn.Email));
            Assert.True(await ICONAPI.SignIn(SiteStandIn.Email, SiteStandIn.Password));
            Assert.False(await ICONAPI.SignIn(SiteStandIn.Email, "wrong"));
            Assert.True(await ICONAPI.UserHasSSO("company@example.com"));
            var refused = await Assert.ThrowsAsync<HttpException>(() => ICONAPI.SignIn("refused@example.com", "refused-pass"));
            Assert.Equal("403", refused.Message);
        });

        /// <summary>
        /// DoSignIn moves on to the next spelling of the site on these two.
        /// </summary>
        [Fact]
        public Task UnusableSiteSpellingsFail() => UiThread.Run(async () =>
        {
            new WebServices();
            Assert.ThrowsAny<FormatException>(() => Queries.SetUris("www.localhost/"));
            Queries.SetUris("http://localhost:1/");
            await Assert.ThrowsAsync<HttpRequestException>(() => ICONAPI.SiteUsesSSO());
        });
    }
}
