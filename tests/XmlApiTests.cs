using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using CheckForUpgrade.AppCode;
using Xunit;

namespace CheckForUpgrade.Tests
{
    public class XmlApiTests
    {
        static readonly Uri CatalogUri = new Uri(Site.Url + "download/A_ZalteNo/FULL_POSTTRANXMLAPI200/XmlApiVersions.json");

        static string InstallFolder()
        {
            var folder = Site.NewFolder();
            Site.Write(folder, "XMLapi.exe", Site.Exe("1.2.3.0"));
            foreach (var kept in new[] { "Definitions.mdb", "XMLapi.exe.config", "Settings/User.xml", "PostTransXmlYear.txt" })
                Site.Write(folder, kept, Site.Text(kept == "PostTransXmlYear.txt" ? "2024\n" : "mine"));
            return folder;
        }

        static async Task<XmlApiCatalog> ServePackage(string sha256 = null, string exeVersion = "1.3.0.0")
        {
            var entries = new[] { "2024", "2025" }.SelectMany(year => new[] {
                (year + "/XMLapi.exe", Site.Exe(exeVersion)), (year + "/Readme.txt", Site.Text(year)),
                (year + "/Definitions.mdb", Site.Text("new")), (year + "/XMLapi.exe.config", Site.Text("new")), (year + "/Settings/User.xml", Site.Text("new")) });
            var package = Site.Zip(entries.ToArray());
            Site.Write(Site.Folder, "download/A_ZalteNo/FULL_POSTTRANXMLAPI200/package.zip", package);
            sha256 = sha256 ?? BitConverter.ToString(SHA256.Create().ComputeHash(package)).Replace("-", "").ToLowerInvariant();
            Site.Serve("download/A_ZalteNo/FULL_POSTTRANXMLAPI200/XmlApiVersions.json",
                "{\"Package\":\"package.zip\",\"Sha256\":\"" + sha256 + "\",\"Builds\":[{\"Year\":\"2024\",\"Version\":\"1.3.0\"},{\"Year\":\"2025\",\"Version\":\"1.3.0\"}]}");
            return await XmlApiCatalog.LoadAsync(CatalogUri);
        }

        [Fact]
        public async Task InstallsTheInstalledYearsBuildAndKeepsSettings()
        {
            var folder = InstallFolder();
            var catalog = await ServePackage();
            var build = XmlApiUpdate.AvailableBuilds(catalog, XmlApiUpdate.InstalledVersion(folder), XmlApiUpdate.InstalledYear(folder), 1003000).Single();

            await XmlApiUpdate.DownloadAndInstallAsync(CatalogUri, catalog, build, folder);

            Assert.Equal(new Version(1, 3, 0, 0), XmlApiUpdate.InstalledVersion(folder));
            Assert.Equal("2024", File.ReadAllText(Path.Combine(folder, "Readme.txt")));
            Assert.Equal("2024", File.ReadAllText(Path.Combine(folder, "PostTransXmlYear.txt")));
            foreach (var kept in new[] { "Definitions.mdb", "XMLapi.exe.config", "Settings/User.xml" })
                Assert.Equal("mine", File.ReadAllText(Path.Combine(folder, kept)));
        }

        [Theory]
        [InlineData("0000000000000000000000000000000000000000000000000000000000000000", "1.3.0.0", "SHA-256")]
        [InlineData(null, "1.3.1.0", "does not match the version advertised")]
        public async Task RefusesAPackageThatDoesNotMatchTheCatalog(string sha256, string exeVersion, string message)
        {
            var folder = InstallFolder();
            var before = Site.Snapshot(folder);
            var catalog = await ServePackage(sha256, exeVersion);

            var error = await Assert.ThrowsAsync<InvalidDataException>(() => XmlApiUpdate.DownloadAndInstallAsync(CatalogUri, catalog, catalog.Builds[0], folder));
            Assert.Contains(message, error.Message);
            Assert.Equal(before, Site.Snapshot(folder));
        }

        [Fact]
        public void AvailableBuilds_PickByOfferedVersionYearAndInstalledVersion()
        {
            var catalog = new XmlApiCatalog { Builds = new[] {
                new XmlApiBuild { Year = "2024", Version = "1.3.0" }, new XmlApiBuild { Year = "2025", Version = "1.3.0" },
                new XmlApiBuild { Year = "2024", Version = "1.4.0" } } };

            Assert.Equal(new[] { catalog.Builds[0] }, XmlApiUpdate.AvailableBuilds(catalog, new Version(1, 2, 0, 0), "2024", 1003000));
            Assert.Equal(2, XmlApiUpdate.AvailableBuilds(catalog, null, null, 1003000).Length);
            Assert.Empty(XmlApiUpdate.AvailableBuilds(catalog, new Version(1, 3, 0, 0), "2024", 1003000));
        }
    }
}
