using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace CheckForUpgrade.AppCode
{
    internal static class Sage200Update
    {
        public static string InstalledYear(string folder, string marker)
        {
            var file = Path.Combine(folder, marker);
            if (!File.Exists(file)) return null;
            var year = File.ReadAllText(file).Trim();
            return year == "" ? null : year;
        }

        public static async Task DownloadVerifiedZipAsync(Uri package, string sha256, Action<string> install)
        {
            var tempZip = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".zip");
            try
            {
                using (var client = new HttpClient())
                {
                    File.WriteAllBytes(tempZip, await client.GetByteArrayAsync(package));
                }
                using (var hasher = SHA256.Create())
                using (var stream = File.OpenRead(tempZip))
                {
                    var hash = BitConverter.ToString(hasher.ComputeHash(stream)).Replace("-", "");
                    if (!hash.Equals(sha256, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("The downloaded package does not match the SHA-256 of the version catalog.");
                }
                install(tempZip);
            }
            finally
            {
                File.Delete(tempZip);
            }
        }

        public static void InstallArchive(string zip, string year, string folder, string[] requiredFiles, string yearMarker, Func<string, bool> preserveExisting, Action<string> checkStage)
        {
            var stage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var basePath = Path.GetFullPath(stage) + Path.DirectorySeparatorChar;
            var root = year == null ? "" : year + "/";
            try
            {
                Directory.CreateDirectory(stage);
                using (var archive = ZipFile.OpenRead(zip))
                {
                    foreach (var entry in archive.Entries)
                    {
                        var name = entry.FullName.Replace('\\', '/');
                        if (string.IsNullOrEmpty(entry.Name) || !name.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                            continue;
                        var fullPath = Path.GetFullPath(Path.Combine(stage, name.Substring(root.Length)));
                        if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                            throw new InvalidDataException("Invalid zip path: " + entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                        entry.ExtractToFile(fullPath, true);
                    }
                }
                foreach (var required in requiredFiles)
                {
                    if (!File.Exists(Path.Combine(stage, required)))
                        throw new InvalidDataException("The package holds no " + required + (year == null ? "" : " for " + year) + ".");
                }
                checkStage(stage);
                foreach (var file in Directory.GetFiles(stage, "*", SearchOption.AllDirectories))
                {
                    var relative = file.Substring(basePath.Length);
                    var target = Path.Combine(folder, relative);
                    if (preserveExisting(relative) && File.Exists(target))
                        continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
                if (yearMarker != null)
                    File.WriteAllText(Path.Combine(folder, yearMarker), year);
            }
            finally
            {
                Directory.Delete(stage, true);
            }
        }
    }
}
