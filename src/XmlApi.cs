/*
 * Models a JSON catalog of downloadable builds and installs a chosen build into a folder.
 * XmlApiCatalog.LoadAsync fetches the catalog, and AvailableBuilds keeps the builds that match an
 * offered packed version and the installed year and are newer than the installed version.
 * DownloadAndInstallAsync validates the catalog and downloads the package, resolved against the
 * catalog address, together with its SHA-256. It hands the zip to InstallArchive, which installs
 * it through a shared helper. That helper gets a callback comparing the staged executable with the
 * advertised version and with the installed one.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace CheckForUpgrade.AppCode
{
    internal sealed class XmlApiBuild
    {
        public string Year { get; set; }
        public string Version { get; set; }
        internal Version ParsedVersion { get { var version = System.Version.Parse(Version); return new Version(version.Major, version.Minor, Math.Max(0, version.Build), Math.Max(0, version.Revision)); } }
        internal string DisplayVersion { get { return ParsedVersion.ToString(ParsedVersion.Revision == 0 ? 3 : 4); } }
    }

    internal sealed class XmlApiCatalog
    {
        public string Package { get; set; }
        public string Sha256 { get; set; }
        public XmlApiBuild[] Builds { get; set; }

        /// <summary>
        /// Throws InvalidDataException at the first problem found; a year is demanded of every
        /// build only when yearRequired is true.
        /// </summary>
        public void Validate(bool yearRequired)
        {
            if (string.IsNullOrWhiteSpace(Package)) throw new InvalidDataException("The version catalog names no package.");
            if (Sha256 == null || !System.Text.RegularExpressions.Regex.IsMatch(Sha256, "^[0-9a-fA-F]{64}$")) throw new InvalidDataException("The version catalog's SHA-256 is not 64 hex digits.");
            if (Builds == null || Builds.Length == 0) throw new InvalidDataException("The version catalog lists no builds.");
            foreach (var build in Builds)
            {
                if (!System.Version.TryParse(build.Version, out _)) throw new InvalidDataException("The version catalog's version '" + build.Version + "' is not a version.");
                if (yearRequired && string.IsNullOrWhiteSpace(build.Year)) throw new InvalidDataException("A build in the version catalog has no year.");
            }
        }

        public static async Task<XmlApiCatalog> LoadAsync(Uri catalogUri)
        {
            using (var client = new HttpClient())
            {
                using (var response = await client.GetAsync(catalogUri))
                {
                    response.EnsureSuccessStatusCode();
                    string json = await response.Content.ReadAsStringAsync();
                    return new JavaScriptSerializer().Deserialize<XmlApiCatalog>(json);
                }
            }
        }
    }

    internal static class XmlApiUpdate
    {
        private const string Executable = "XMLapi.exe";
        private const string YearMarker = "PostTransXmlYear.txt";

        /// <summary>
        /// Returns null when the executable is absent, keeping "not installed" apart from an
        /// unreadable version, which throws.
        /// </summary>
        public static Version InstalledVersion(string folder)
        {
            var executable = Path.Combine(folder, Executable);
            if (!File.Exists(executable)) return null;
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(executable);
            if (string.IsNullOrWhiteSpace(info.FileVersion)) throw new InvalidDataException("Could not read the installed version of " + executable);
            return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
        }
        /// <summary>
        /// Packs a version into the integer form the website uses, e.g. 5.2.17 gives 5002017; the
        /// revision is ignored and null gives 0. A minor or build part above 999 is rejected
        /// because it would spill into the next field, and checked makes a very large major throw
        /// OverflowException instead of wrapping.
        /// </summary>
        internal static int WebVersionNumber(Version version)
        {
            if (version == null) return 0;
            if (version.Minor > 999 || version.Build > 999) throw new InvalidDataException("The version website supports up to three digits for the minor and revision numbers.");
            return checked((version.Major * 1000000) + (version.Minor * 1000) + Math.Max(0, version.Build));
        }
        public static string InstalledYear(string folder) { return Sage200Update.InstalledYear(folder, YearMarker); }
        public static XmlApiBuild[] AvailableBuilds(XmlApiCatalog catalog, Version installed, string installedYear, decimal offeredVersion)
        {
            // Keeps builds whose packed version equals offeredVersion, whose year matches when an
            // installed year is known, and which are newer than the installed version when one
            // exists; a null argument turns its filter off.
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(catalog.Builds, build => WebVersionNumber(build.ParsedVersion) == offeredVersion && (installedYear == null || build.Year == installedYear) && (installed == null || build.ParsedVersion > installed)));
        }

        public static Task DownloadAndInstallAsync(Uri catalogUri, XmlApiCatalog catalog, XmlApiBuild build, string folder)
        {
            catalog.Validate(build.Year != null);
            // Contains uses reference equality here because XmlApiBuild does not override Equals,
            // so build must be an object from this catalog's Builds, such as one returned by
            // AvailableBuilds.
            if (!System.Linq.Enumerable.Contains(catalog.Builds, build)) throw new InvalidDataException("The selected PostTrans XML build is unavailable.");
            // The package name is resolved relative to the catalog URI, so a relative name points
            // beside the catalog file.
            return Sage200Update.DownloadVerifiedZipAsync(new Uri(catalogUri, catalog.Package), catalog.Sha256, zip => InstallArchive(zip, build, folder));
        }

        internal static void InstallArchive(string zip, XmlApiBuild build, string folder)
        {
            // A year marker file name is passed only when the build carries a year.
            Sage200Update.InstallArchive(zip, build.Year, folder, new[] { Executable }, build.Year == null ? null : YearMarker, PreserveExisting, stage =>
            {
                // The staged XMLapi.exe must equal the advertised version; Version compares by
                // value, and a missing file gives null, which also fails. The install is then
                // refused if the current version is the same or newer, or if the installed year
                // differs from the build's year.
                if (InstalledVersion(stage) != build.ParsedVersion) throw new InvalidDataException("XMLapi.exe does not match the version advertised on the website.");
                var current = InstalledVersion(folder);
                if (current != null && current >= build.ParsedVersion) throw new InvalidOperationException("The installed PostTrans XML API is already at this version or newer.");
                var currentYear = InstalledYear(folder);
                if (current != null && build.Year != null && currentYear != null && currentYear != build.Year) throw new InvalidOperationException("The installed Sage 200 year has changed. Check for updates again.");
            });
        }

        /// <summary>
        /// Matches the definitions database, the executable's config file and anything under
        /// Settings, ignoring case; the helper receives this test as its preserve-existing rule for
        /// relative paths.
        /// </summary>
        private static bool PreserveExisting(string relative) { return relative.Equals("Definitions.mdb", StringComparison.OrdinalIgnoreCase) || relative.Equals("XMLapi.exe.config", StringComparison.OrdinalIgnoreCase) || relative.StartsWith("Settings" + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase); }
    }
}
