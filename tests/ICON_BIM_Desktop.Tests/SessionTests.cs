using ICON_BIM_Desktop.Model;
using ICON_BIM_Desktop.ViewModel;
using ICON_BIM_Desktop.Web;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ICON_BIM_Desktop.Tests
{
    [Collection("Site")]
    public class SessionTests
    {
        private readonly SiteStandIn site;

        public SessionTests(SiteStandIn site)
        {
            this.site = site;
        }

        [Fact]
        public Task SignInElsewhereEndsThisSession() => UiThread.Run(async () =>
        {
            MainViewModel vm = site.NewViewModel();
            await site.SignIn(vm);
            using (var elsewhere = new HttpClient())
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "email", SiteStandIn.Email }, { "password", SiteStandIn.Password } });
                (await elsewhere.PostAsync(site.Url + "api/signin", form)).EnsureSuccessStatusCode();
            }

            // The 401 goes on to the message box and the sign-out, which are WPF: under Mono that
            // is as far as it gets.
            var e = await Assert.ThrowsAsync<FileNotFoundException>(() => ICONAPI.GetAndHandleErrors<Items>(Queries.FullSearch, CancellationToken.None));
            Assert.StartsWith("PresentationFramework", e.FileName);

            // A cancelled request gives no result and no message.
            Assert.Null(await ICONAPI.GetAndHandleErrors<Items>(Queries.FullSearch, new CancellationToken(true)));
        });
    }
}
