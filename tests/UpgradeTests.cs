using System;
using System.IO;
using System.Threading.Tasks;
using CheckForUpgrade.AppCode;
using Microsoft.Win32;
using Xunit;

namespace CheckForUpgrade.Tests
{
    public class UpgradeTests : IDisposable
    {
        const string Releases = "[{accId:'PostTran50',version:1001000,note:'Old',PrDate:'2026-01-05'}," +
            "{accId:'PostTran50',version:1003000,note:'Fixes',PrDate:'2026-03-05'}," +
            "{accId:'PostTran50',version:1004000,revision:'BETA: new screens',note:'Try it',PrDate:'2026-04-05'}," +
            "{accId:'PostTran200',version:1009000,note:'Other product',PrDate:'2026-04-05'}]";

        public UpgradeTests() { Site.ClearRegistry(); }
        public void Dispose() { Site.ClearRegistry(); }

        [Fact]
        public void Initialise_FindsTheProductInTheRegistryAndSavesItsVersion()
        {
            var folder = Site.NewFolder();
            Site.Write(folder, "PostTrans.dll", Site.Exe("1.2.3.0"));
            Site.SetProduct("PostTran50", folder);
            var globalVars = new SystemVars();

            Assert.True(globalVars.Initialise());
            Assert.Equal("PostTran50", globalVars.appID);
            Assert.Equal(1002003, globalVars.currentVersion);
            Assert.Equal(Site.Url + "download/A_ZalteNo/BETA_PostTran50/Payload50.zip", globalVars.upgradeFileURL_BETA);
            Assert.True(globalVars.LoadVersion(folder, out var version));
            Assert.Equal("V1.2.3", version);
        }

        [Fact]
        public void Initialise_WithNothingInstalled_ReturnsFalse()
        {
            Assert.False(new SystemVars().Initialise());
        }

        [Fact]
        public async Task CheckForUpdates_ListsTheProductsReleasesAboveItsVersion()
        {
            Site.Serve("Admin/updates.json", Releases);
            var check = new GetServerVersions();

            var html = await check.CheckForUpdatesAsync(false, "PostTran50", 1002003);

            Assert.Contains("<td>1.3.0</td>", html);
            Assert.True(check.canUpgrade);
            Assert.Equal(1003000m, check.latestVersion);
            Assert.Equal(1, check.countOfVersions);
            Assert.False(check.IsBeta);
        }

        [Fact]
        public async Task CheckForUpdates_BetaListsOnlyBetaReleases()
        {
            Site.Serve("Admin/updates.json", Releases);
            var check = new GetServerVersions();

            var html = await check.CheckForUpdatesAsync(true, "PostTran50", 1002003);

            Assert.Contains("BETA: new screens", html);
            Assert.DoesNotContain("<td>1.3.0</td>", html);
            Assert.Equal("1.4.0 Beta", check.latestVersionFormated);
            Assert.True(check.IsBeta);
        }

        [Fact]
        public async Task CheckForUpdates_ShowsNoUpdatesAndErrorPages()
        {
            Site.Serve("Admin/updates.json", Releases);
            var check = new GetServerVersions();
            Assert.Contains("No updates found.", await check.CheckForUpdatesAsync(false, "PostTran50", 1004000));
            Assert.False(check.canUpgrade);

            Site.Serve("Admin/updates.json", "not json");
            Assert.Contains("Error checking updates", await check.CheckForUpdatesAsync(false, "PostTran50", 1002003));
            Assert.False(check.canUpgrade);
        }

        [Fact]
        public async Task DoUpgrade_InstallsThePayloadIntoTheInstallFolder()
        {
            var folder = Site.NewFolder();
            Site.SetProduct("PostTran50", folder);
            Site.Write(Site.Folder, "download/A_ZalteNo/FULL_PostTran50/Payload50.zip", Site.Zip(("PostTrans.dll", Site.Exe("1.3.0.0")), ("Help/Read me.txt", Site.Text("help"))));
            var globalVars = new SystemVars();
            globalVars.Initialise();

            Assert.Equal("Update completed successfully.", await new CodeUpgrader().DoUpgrade(false, globalVars));
            globalVars.Initialise();
            Assert.Equal(1003000, globalVars.currentVersion);
            Assert.True(File.Exists(Path.Combine(folder, "Help", "Read me.txt")));
        }

        [Fact]
        public async Task DoUpgrade_ReportsAnEntryOutsideTheFolderAndAMissingPayload()
        {
            var parent = Site.NewFolder();
            var folder = Path.Combine(parent, "install");
            Site.Write(Site.Folder, "download/A_ZalteNo/BETA_PostTran50/Payload50.zip", Site.Zip(("../escaped.txt", Site.Text("x")), ("ok.txt", Site.Text("ok"))));
            var globalVars = new SystemVars { AppInstallFolder = folder, upgradeFileURL_BETA = Site.Url + "download/A_ZalteNo/BETA_PostTran50/Payload50.zip", upgradeFileURL_FULL = Site.Url + "missing.zip" };

            var result = await new CodeUpgrader().DoUpgrade(true, globalVars);
            Assert.StartsWith("Update completed with errors:<br>../escaped.txt - Invalid zip path", result);
            Assert.False(File.Exists(Path.Combine(parent, "escaped.txt")));
            Assert.True(File.Exists(Path.Combine(folder, "ok.txt")));

            Assert.StartsWith("Update completed with errors:<br>General error:", await new CodeUpgrader().DoUpgrade(false, globalVars));
        }

        [Fact]
        public void UpdateCheckDate_ChecksAgainOnlyAfterThreeDays()
        {
            Assert.True(SinceLastBackup.RegistryHelper.DoWeNeedToCheckForUpdates());
            SinceLastBackup.RegistryHelper.SaveUpdateCheckDate();
            Assert.False(SinceLastBackup.RegistryHelper.DoWeNeedToCheckForUpdates());
        }

        [Fact]
        public void UpdateCheckDate_ChecksAgainAfterThreeDays()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\ZalteNo\Settings"))
                key.SetValue("LastUpdateCheck", DateTime.Now.AddDays(-3).ToString("o"));
            Assert.True(SinceLastBackup.RegistryHelper.DoWeNeedToCheckForUpdates());
        }
    }
}
