using ICON_BIM_Desktop.ViewModel;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace ICON_BIM_Desktop.Tests
{
    [Collection("Site")]
    public class SettingsTests
    {
        private readonly SiteStandIn site;

        public SettingsTests(SiteStandIn site)
        {
            this.site = site;
        }

        [Fact]
        public Task SaveCreatesAndStoresBothFolders() => UiThread.Run(() =>
        {
            // A fresh, uniquely named temporary folder means neither subfolder exists beforehand,
            // so the later Directory.Exists checks show that Save created them.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var settings = new SettingsViewModel { SettingsVisibility = true };
            settings.LocalLibraryText = Path.Combine(folder, "Library");
            settings.SearchResultsText = Path.Combine(folder, "Results");

            settings.SaveCommand.Execute(null);

            Assert.True(Directory.Exists(Path.Combine(folder, "Library")));
            Assert.True(Directory.Exists(Path.Combine(folder, "Results")));
            // Reload rereads the persisted values, so the assertions check what Save wrote to
            // storage and not only the in-memory copy.
            Properties.Settings.Default.Reload();
            Assert.Equal(Path.Combine(folder, "Library"), Properties.Settings.Default.LocalLibrary);
            Assert.Equal(Path.Combine(folder, "Results"), Properties.Settings.Default.SearchResults);
            Assert.False(settings.SettingsVisibility);
            return Task.CompletedTask;
        });

        [Fact]
        public Task RememberedDetailsComeBackOnlyWhenRemembered() => UiThread.Run(async () =>
        {
            MainViewModel vm = site.NewViewModel();
            await site.SignIn(vm);
            // The stored password is not the plain one, yet the next view model reads it back as
            // plain text.
            Assert.NotEqual(SiteStandIn.Password, Properties.Settings.Default.UserPassword);

            MainViewModel next = new MainViewModel();
            Assert.Equal(SiteStandIn.Password, next.Password);
            Assert.Equal(SiteStandIn.Email, next.Email);
            Assert.Equal(site.Url, next.Site);

            // With remembering turned off, a new sign-in clears the stored password, so a later
            // view model starts with an empty one.
            next.RememberChecked = false;
            await site.SignIn(next);
            Assert.Equal(string.Empty, new MainViewModel().Password);
        });
    }
}
