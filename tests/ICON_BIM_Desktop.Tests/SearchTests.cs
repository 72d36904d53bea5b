using ICON_BIM_Desktop.Model;
using ICON_BIM_Desktop.ViewModel;
using ICON_BIM_Desktop.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace ICON_BIM_Desktop.Tests
{
    [Collection("Site")]
    public class SearchTests
    {
        private readonly SiteStandIn site;

        public SearchTests(SiteStandIn site)
        {
            this.site = site;
        }

        [Fact]
        public Task OptionsLoadAndDropdownsCascade() => UiThread.Run(async () =>
        {
            MainViewModel vm = site.NewViewModel();
            await site.SignIn(vm);

            Assert.False(vm.LoginVisibility);
            Assert.Equal(new[] { "Please select", "Armitage", "Franke" }, vm.FullSearch.SupplierSection.suppliers.Select(s => s.name));
            Assert.Same(vm.FullSearch.Classifications.primary[0], vm.SelectedPrimaryClass);

            vm.SelectedPrimaryClass = vm.FullSearch.Classifications.primary[1];
            Assert.Equal(new[] { "Please select", "Fixtures", "Openings" }, vm.SecondaryClasses.Select(c => c.name));
            vm.SelectedSecondaryClass = vm.SecondaryClasses[1];
            Assert.Equal(new[] { "Please select", "Sanitary fittings", "Kitchen fittings" }, vm.TertiaryClasses.Select(c => c.name));

            vm.SelectedDepartmentCode = vm.FullSearch.DepartmentSection.departmentcode[1];
            Assert.Equal(new[] { "Please select", "Theatres", "Wards" }, vm.Departments.Select(d => d.name));
            vm.SelectedDepartment = vm.Departments[1];
            Assert.Equal(new[] { "Please select", "Operating theatre", "Scrub room" }, vm.RoomDatasheets.Select(r => r.name));

            vm.SelectedDisciplineType = vm.FullSearch.DisciplineSection.disciplinetypes[2];
            Assert.Equal(new[] { "Please select", "Ventilation" }, vm.Disciplines.Select(d => d.name));
            vm.SelectedPackage = vm.FullSearch.PackageSection.packages[1];
            Assert.Equal(new[] { "Please select", "HTM 64", "HBN 26" }, vm.Series.Select(s => s.name));

            // Going back to "Please select" empties the lists below it.
            vm.SelectedPrimaryClass = vm.FullSearch.Classifications.primary[0];
            Assert.Equal(new[] { "Please select" }, vm.SecondaryClasses.Select(c => c.name));
            Assert.Equal(new[] { "Please select" }, vm.TertiaryClasses.Select(c => c.name));

            // The "Please select" file type checks and unchecks them all.
            FileType all = vm.FullSearch.FileTypeSection[0];
            all.ischecked = false;
            vm.SelectAllCommand.Execute(all);
            Assert.DoesNotContain(vm.FullSearch.FileTypeSection, f => f.ischecked);
            all.ischecked = true;
            vm.SelectAllCommand.Execute(all);
            Assert.All(vm.FullSearch.FileTypeSection, f => Assert.True(f.ischecked));
        });

        /// <summary>
        /// Theatres, without drawings: the basin is in the library, an older hermetic door is, and
        /// the pendant is not.
        /// </summary>
        private async Task<MainViewModel> SearchTheatres()
        {
            MainViewModel vm = site.NewViewModel();
            string library = Properties.Settings.Default.LocalLibrary;
            Directory.CreateDirectory(Path.Combine(library, "Sanitary fittings"));
            File.WriteAllText(Path.Combine(library, "Sanitary fittings", "Basin_Wall_Hung-2025-03-14--09-30-00.rfa"), "basin");
            Directory.CreateDirectory(Path.Combine(library, "Doors"));
            File.WriteAllText(Path.Combine(library, "Doors", "Door_Theatre_Hermetic-2024-01-01--00-00-00.rfa"), "old door");
            await site.SignIn(vm);

            vm.SelectedDepartmentCode = vm.FullSearch.DepartmentSection.departmentcode[1];
            vm.SelectedDepartment = vm.Departments[1];
            FileType drawings = vm.FullSearch.FileTypeSection[2];
            drawings.ischecked = false;
            vm.SelectAllCommand.Execute(drawings);
            vm.SearchCommand.Execute(null);
            await UiThread.Until(() => !vm.ProgressVisibility);
            return vm;
        }

        [Fact]
        public Task SearchFindsMatchesWithTheirStatus() => UiThread.Run(async () =>
        {
            MainViewModel vm = await SearchTheatres();

            Assert.Equal(new[] { "Basin_Wall_Hung", "Door_Theatre_Hermetic", "Pendant_Theatre" }, vm.Results.ItemsList.Select(i => i.filename));
            Assert.Equal(new List<FileStatus> { FileStatus.Current, FileStatus.NeedsUpdate, FileStatus.NewFile }, vm.Results.ItemsList.Select(i => i.status).ToList());
            Assert.Equal(site.Url + "../Assets/Placeholder.png", vm.Results.ItemsList[0].itemThumbnail);
            Assert.Equal("Results: ", vm.ResultsHeader);
            Assert.Equal(string.Empty, vm.ResultsDefaultText);

            // The date keeps items dated on or before it.
            vm.SelectedDate = new DateTime(2025, 6, 1);
            vm.SearchCommand.Execute(null);
            await UiThread.Until(() => !vm.ProgressVisibility);
            Assert.Equal(new[] { "Basin_Wall_Hung", "Pendant_Theatre" }, vm.Results.ItemsList.Select(i => i.filename));

            vm.ResetCriteriaCommand.Execute(null);
            vm.Keyword = "no such thing";
            vm.SearchCommand.Execute(null);
            await UiThread.Until(() => !vm.ProgressVisibility);
            Assert.Empty(vm.Results.ItemsList);
            Assert.Equal("No results found", vm.ResultsDefaultText);
        });

        [Fact]
        public Task ShortlistIsBuiltFromResults() => UiThread.Run(async () =>
        {
            MainViewModel vm = await SearchTheatres();
            Item basin = vm.Results.ItemsList[0];

            vm.SelectedResult = basin;
            Assert.Equal(new[] { basin }, vm.Shortlist.ItemsList);
            Assert.True(basin.isinshortlist);
            Assert.Null(vm.SelectedResult);
            Assert.Equal(string.Empty, vm.ShortlistDefaultText);

            vm.SelectAllResultsCommand.Execute(null);
            Assert.Equal(vm.Results.ItemsList, vm.Shortlist.ItemsList);

            vm.RemoveItem.Execute(basin);
            Assert.Equal(2, vm.Shortlist.ItemsList.Count);
            Assert.False(vm.Results.ItemsList[0].isinshortlist);

            vm.ClearShortlistCommand.Execute(null);
            Assert.Empty(vm.Shortlist.ItemsList);
            Assert.DoesNotContain(vm.Results.ItemsList, i => i.isinshortlist);

            // A search cancelled before the site answers leaves no results: Remove and Copy still
            // work on the shortlist. This search goes to a port that takes it and never answers.
            vm.SelectAllResultsCommand.Execute(null);
            Item pendant = vm.Shortlist.ItemsList[2];
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            Queries.SetUris("http://localhost:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/");
            vm.SearchCommand.Execute(null);
            vm.CancelSearchCommand.Execute(null);
            await UiThread.Until(() => vm.Results == null);
            silent.Stop();
            Queries.SetUris(site.Url);

            vm.RemoveItem.Execute(pendant);
            Assert.Equal(2, vm.Shortlist.ItemsList.Count);
            // The search-results folder, removed since the start, is made again.
            Directory.Delete(Properties.Settings.Default.SearchResults, true);
            vm.CopyCommand.Execute(null);
            await UiThread.Until(() => vm.CancelCloseButtonText == "Close");
            Assert.Equal("Successfully copied 2 files" + Environment.NewLine, vm.ProgressText);
            Assert.Equal(new[] { "Basin_Wall_Hung.rfa", "Door_Theatre_Hermetic.rfa" },
                Directory.GetFiles(Properties.Settings.Default.SearchResults).Select(Path.GetFileName).OrderBy(n => n));
        });

        [Fact]
        public Task CopyDownloadsWhatIsMissingAndCopiesTheShortlist() => UiThread.Run(async () =>
        {
            MainViewModel vm = await SearchTheatres();
            string library = Properties.Settings.Default.LocalLibrary;
            string results = Properties.Settings.Default.SearchResults;
            File.WriteAllText(Path.Combine(results, "Earlier.dwg"), "from an earlier copy");
            vm.SelectAllResultsCommand.Execute(null);

            vm.CopyCommand.Execute(null);
            await UiThread.Until(() => vm.CancelCloseButtonText == "Close");

            Assert.Equal("Stand-in rfa file: Hermetic theatre door\n",
                File.ReadAllText(Path.Combine(library, "Doors", "Door_Theatre_Hermetic-2025-08-18--16-45-00.rfa")));
            Assert.Equal(new[] { "Basin_Wall_Hung.rfa", "Door_Theatre_Hermetic.rfa" },
                Directory.GetFiles(results).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("basin", File.ReadAllText(Path.Combine(results, "Basin_Wall_Hung.rfa")));
            Assert.Empty(Directory.GetFiles(Path.Combine(library, "Theatre equipment")));
            Assert.Equal(new[] { "Theatre pendant" }, vm.ErrorList);
            Assert.Equal("Successfully copied 2 files" + Environment.NewLine + "Failed to download 1 file:", vm.ProgressText);
            Assert.Equal(FileStatus.Current, vm.Results.ItemsList[1].status);

            // "Close" closes the panel.
            vm.CancelCopyCommand.Execute(null);
            Assert.False(vm.ProgressVisibility);
        });
    }
}
