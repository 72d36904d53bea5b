using ICON_BIM_Desktop.ViewModel;
using ICON_BIM_Desktop.Web;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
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
            // Unlike the wrong password, which gives false, a refused account throws an
            // HttpException whose message is the status code as text.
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
            // Without a scheme this is not an absolute address, so SetUris fails with a
            // FormatException or a subclass such as UriFormatException.
            Assert.ThrowsAny<FormatException>(() => Queries.SetUris("www.localhost/"));
            Queries.SetUris("http://localhost:1/");
            // Nothing listens on port 1 of localhost, so the request fails to connect and does not
            // return an answer.
            await Assert.ThrowsAsync<HttpRequestException>(() => ICONAPI.SiteUsesSSO());

            // Plain http is among the spellings only for a site given as http://.
            MethodInfo spellings = typeof(MainViewModel).GetMethod("GetDomainsList", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.DoesNotContain((List<string>)spellings.Invoke(null, new object[] { "https://library.example.com" }), d => d.StartsWith("http://"));
            // For an http site the list includes the www form with a trailing slash.
            Assert.Contains("http://www.library.example.com/", (List<string>)spellings.Invoke(null, new object[] { "http://library.example.com" }));
        });
    }
}
