/*
 * Downloads an update archive and unpacks it over the install folder, reporting the result as a
 * short message meant for HTML display. DoUpgrade picks the full or beta URL from the shared
 * settings object and hands it, with the install folder, to DownloadAndExtractZip. That method
 * does all the work synchronously and returns an error text that is empty when every entry went
 * through.
 */
using System;
using System.Net;
using System.Net.Http;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.IO.Compression;

namespace CheckForUpgrade.AppCode
{
    class CodeUpgrader
    {
        void Reset()
        {
        }
        public async Task<string> DoUpgrade(bool GetBetaVersion, SystemVars globalVars)
        {
            Reset();
            try
            {
                var downloadFile = globalVars.upgradeFileURL_FULL;
                if(GetBetaVersion) downloadFile = globalVars.upgradeFileURL_BETA;
                var errors = DownloadAndExtractZip(downloadFile, globalVars.AppInstallFolder);
                // An empty or whitespace error text means every entry was extracted; anything else
                // is a list of per-entry lines already ending in <br>, so the message is meant for
                // HTML display.
                if (string.IsNullOrWhiteSpace(errors))
                {
                    return "Update completed successfully.";
                }
                else
                {
                    return "Update completed with errors:<br>" + errors;
                }
            }
            catch (Exception ex)
            {
                // Only exceptions that escape DownloadAndExtractZip land here; the message is
                // HTML-encoded, unlike the error text returned above.
                return "Error:" + WebUtility.HtmlEncode(ex.Message);
            }
        }
        public static string DownloadAndExtractZip(string zipUrl, string targetDirectory)
        {
            var errors = new StringBuilder();
            // A GUID name keeps separate runs from sharing one temporary file; the finally block
            // removes it whether or not extraction succeeded.
            var tempZip = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".zip");

            try
            {
                Directory.CreateDirectory(targetDirectory);
                using (var client = new WebClient())
                {
                    client.DownloadFile(zipUrl, tempZip);
                }
                using (var archive = ZipFile.OpenRead(tempZip))
                {
                    // Each entry has its own try, so a failing entry is recorded and the loop
                    // moves on to the next one.
                    foreach (var entry in archive.Entries)
                    {
                        try
                        {
                            var destinationPath = Path.Combine(targetDirectory, entry.FullName);
                            var fullPath = Path.GetFullPath(destinationPath);
                            // The base path gets exactly one trailing separator so that a sibling
                            // folder such as C:\App2 does not pass the prefix test for C:\App; an
                            // entry like ../x.dll resolves outside the target and is recorded as
                            // an error instead of written.
                            var basePath = Path.GetFullPath(targetDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                                throw new Exception("Invalid zip path: " + entry.FullName);

                            // Directory entries have an empty Name because their FullName ends
                            // with a slash; they only create the folder.
                            if (string.IsNullOrEmpty(entry.Name))
                            {
                                Directory.CreateDirectory(fullPath);
                                continue;
                            }
                            // Parent folders are created first because ExtractToFile does not
                            // create them.
                            Directory.CreateDirectory(
                                Path.GetDirectoryName(fullPath)
                            );
                            try
                            {
                                entry.ExtractToFile(fullPath, true);
                            }
                            catch (IOException)
                            {
                                // When overwriting an .exe raises IOException, its content is
                                // written to the same path plus .lck instead; any other file type
                                // rethrows to the per-entry handler.
                                if (Path.GetExtension(fullPath).Equals(".exe", StringComparison.OrdinalIgnoreCase))
                                {
                                    var dest = fullPath + ".lck";
                                    entry.ExtractToFile(dest, true);
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errors.AppendLine(entry.FullName + " - " + ex.Message + "<br>");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure to create the folder, download or open the archive stops all
                // extraction and yields one general error line.
                errors.AppendLine("General error: " + ex.Message + "<br>");
            }
            finally
            {
                try
                {
                    if (File.Exists(tempZip))
                        File.Delete(tempZip);
                }
                catch
                {
                    // ignore cleanup errors
                }
            }
            return errors.ToString();
        }
    }
}
