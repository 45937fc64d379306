/*
 * Asks a version web service which releases exist for an application and renders them as a small
 * HTML page, while leaving summary results in public fields. CheckForUpdatesAsync clears those
 * fields, fetches and deserialises the JSON reply through GetUpdateVersionAsync, and passes a
 * successful, non-empty reply to BuildUpdateHtml. BuildUpdateHtml keeps either beta or regular
 * releases, fills the table and sets the fields. An error or an empty reply yields a fixed HTML
 * page instead, and the fields keep their reset values.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace CheckForUpgrade.AppCode
{
    class GetServerVersions
    {
        /// <summary>
        /// Last deserialised reply; it persists between calls but is only read inside
        /// CheckForUpdatesAsync.
        /// </summary>
        private UpdateVersionResult _updateResult;
        /// <summary>
        /// Must run before each check: BuildUpdateHtml records the latest release only while
        /// latestVersion is still 0, and it counts upward from countOfVersions.
        /// </summary>
        void Reset()
        {
            canUpgrade = false;
            latestVersion = 0;
            latestVersionFormated = "";
            countOfVersions = 0;
            IsBeta = false;
        }
        public async Task<string> CheckForUpdatesAsync(bool GetBetaVersion, string appId, int versionInt, CancellationToken cancellation = default)
        {
            // The base URL comes from the VersionServiceUrl app setting; the app id and packed
            // integer version are appended as query values, e.g. softV=5002017 for version 5.2.17.
            var url = string.Format(System.Configuration.ConfigurationManager.AppSettings["VersionServiceUrl"] + "?accId={0}&softV={1}", appId, versionInt);
            Reset();
            try
            {
                _updateResult = await GetUpdateVersionAsync(url, cancellation);
                if (_updateResult != null && _updateResult.success && _updateResult.updates?.Any() == true)
                {
                    return BuildUpdateHtml(_updateResult, GetBetaVersion);
                }
                else
                {
                    return "<html><body style='font-family:Segoe UI;font-size:10pt'><h3>No updates found.</h3><p>You can close this window.</p></body></html>";
                }
            }
            catch (Exception ex)
            {
                return "<html><body style='font-family:Segoe UI;font-size:10pt'><h3>Error checking updates</h3><p>" + System.Net.WebUtility.HtmlEncode(ex.Message) + "</p></body></html>";
            }
        }
        private async Task<UpdateVersionResult> GetUpdateVersionAsync(string url, CancellationToken cancellation)
        {
            using (var client = new HttpClient())
            {
                using (var response = await client.GetAsync(url, cancellation))
                {
                    // A non-success status throws HttpRequestException, which the caller turns
                    // into the error page.
                    response.EnsureSuccessStatusCode();
                    string json = await response.Content.ReadAsStringAsync();
                    var serializer = new JavaScriptSerializer();
                    return serializer.Deserialize<UpdateVersionResult>(json);
                }
            }
        }
        private string BuildUpdateHtml(UpdateVersionResult result, bool GetBetaVersion)
        {
            var sb = new StringBuilder();

            sb.AppendLine("<html><body style='font-family:Segoe UI,Arial;font-size:10pt;'>");
            sb.AppendLine("<h2>Updates Available</h2>");

            sb.AppendLine("<table border='1' cellspacing='0' cellpadding='6' style='border-collapse:collapse;width:100%;'>");
            sb.AppendLine("<tr style='background:#eee;'><th>Version</th><th>Date</th><th>Description</th></tr>");

            bool found;
            // Newest first, so the first release that passes the filter is the one recorded as
            // latest.
            foreach (var u in result.updates.OrderByDescending(x => x.version))
            {
                found = false;
                // Beta mode keeps only releases whose revision starts with BETA:; regular mode
                // keeps those with no revision or any other revision text.
                if (GetBetaVersion)
                {
                    if (!string.IsNullOrEmpty(u.revision))
                    {
                        if (u.revision.StartsWith("BETA:")) found = true;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(u.revision)) found = true;
                    else
                    {
                        if (!u.revision.StartsWith("BETA:")) found = true;
                    }
                }
                if (found)
                {
                    // Only the first kept release, the highest, sets latestVersion and its label;
                    // in beta mode the label gets a Beta suffix and IsBeta becomes true.
                    if (latestVersion == 0)
                    {
                        latestVersion = u.version;
                        if (GetBetaVersion)
                        {
                            latestVersionFormated = FormatVersion(u.version) + " Beta";
                            IsBeta = true;
                        }
                        else latestVersionFormated = FormatVersion(u.version);
                    }
                    sb.AppendLine("<tr>");

                    sb.AppendLine("<td>" + FormatVersion(u.version) + "</td>");
                    // Release date shown as day, abbreviated month and year, using the current
                    // culture.
                    sb.AppendLine(string.Format("<td>{0:dd MMM yyyy}</td>", u.PrDate));

                    // The revision is HTML-encoded and shown in bold above the note; the note is
                    // written as received.
                    if (string.IsNullOrEmpty(u.revision))
                        sb.AppendLine("<td>" + u.note + "</td>");
                    else
                    {
                        sb.AppendLine("<td><b>" + Html(u.revision) + "</b><br>" + u.note + "</td>");
                    }

                    sb.AppendLine("</tr>");
                    countOfVersions++;
                    canUpgrade = true;
                }
            }

            sb.AppendLine("</table>");
            sb.AppendLine("</body></html>");

            // When the filter kept nothing, the built table is discarded in favour of the same
            // page used for an empty reply.
            if (!canUpgrade)
                return "<html><body style='font-family:Segoe UI;font-size:10pt'><h3>No updates found.</h3><p>You can close this window.</p></body></html>";
            else
                return sb.ToString();

        }
        private string Html(string value)
        {
            return System.Net.WebUtility.HtmlEncode(value ?? "");
        }
        /// <summary>
        /// Reads the integer part as eight digits: two for major, then three each for minor and
        /// build. For example 1002003 pads to 01002003 and gives 1.2.3; any fraction is dropped by
        /// the int cast.
        /// </summary>
        private string FormatVersion(decimal version)
        {
            var s = ((int)version).ToString("D8");

            int major = int.Parse(s.Substring(0, 2));
            int minor = int.Parse(s.Substring(2, 3));
            int build = int.Parse(s.Substring(5, 3));

            return string.Format("{0}.{1}.{2}", major, minor, build);
        }
        /// <summary>
        /// Public results set by BuildUpdateHtml and cleared by Reset.
        /// </summary>
        public bool canUpgrade = false;
        public bool IsBeta = false;
        public decimal latestVersion = 0;
        public string latestVersionFormated = "";
        public int countOfVersions = 0;
        /// <summary>
        /// Shape of the service's JSON reply; JavaScriptSerializer fills these properties from
        /// matching JSON keys.
        /// </summary>
        public class UpdateVersionResult
        {
            public bool success { get; set; }
            public DateTime serverDate { get; set; }
            public UpdateItem[] updates { get; set; }
        }

        public class UpdateItem
        {
            public string note { get; set; }
            public string revision { get; set; }
            public decimal version { get; set; }
            public DateTime PrDate { get; set; }
        }
    }
}
