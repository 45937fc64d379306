/*
 * Works out which product variant this program is updating and fills shared fields with its title,
 * install folder, packed current version and full and beta download URLs. Initialise first takes a
 * code from the executable's name and lets two exact executable names override it. Only when no
 * code was found does it look up per-user registry keys, which also set the install folder. The
 * chosen case then reads the installed version from a file and, for the non-XML variants, writes
 * the display version to Version.txt in the install folder.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace CheckForUpgrade.AppCode
{
    class SystemVars
    {
        /// <summary>
        /// Both properties compare against appID, so they only answer correctly once Initialise has
        /// set it.
        /// </summary>
        public bool IsXmlApi { get { return appID == "PT50XML" || IsXmlApi200; } }
        public bool IsXmlApi200 { get { return appID == "PT200XML"; } }
        public bool Initialise()
        {
            var URL = System.Configuration.ConfigurationManager.AppSettings["DownloadUrl"];
            var app = GetApplicationCode();
            var pathOverride = "";
            bool TESTING = false;
            // On one named development machine the variant and the folders are forced to test
            // values; TESTING also replaces the install folder in the non-XML cases.
            if (System.Environment.MachineName == "DEV16")
            {
                TESTING = true;
                app = "PT200XML";
                pathOverride = @"D:\A_Dump\a\Test installs\PT200XML";
            }

            // Exact executable file names override the code derived by GetApplicationCode.
            if (IsPt50XmlExecutable()) app = "PT50XML";
            if (IsPt200XmlExecutable()) app = "PT200XML";
            // Registry keys are tried only when no code came from the executable. Each hit sets
            // app and also overwrites AppInstallFolder, so when several keys exist the last one
            // checked decides both.
            if (app == "")
            {
                if (GetFromRegistry("POSTTRANONLINE")) app = "POSTTRANONLINE";
                if (GetFromRegistry("PostTran50")) app = "POSTTRAN50";
                if (GetFromRegistry("PostTran200")) app = "POSTTRAN200";
            }
            // Any code not listed here, such as an unrecognised executable suffix, falls through
            // to return false.
            switch (app)
            {
                case "PT50XML":
                case "PT200XML":
                    // appID must be set before IsXmlApi200 is read on the next line.
                    appID = app;
                    var version = IsXmlApi200 ? "200" : "50";
                    title = "PostTrans XML for Sage " + version;
                    AppInstallFolder = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                    if (pathOverride != "")
                        AppInstallFolder = pathOverride;
                    // The installed XMLapi.exe version is packed as Major*1000000 + Minor*1000 +
                    // Build, or 0 when the executable is absent.
                    currentVersion = XmlApiUpdate.WebVersionNumber(XmlApiUpdate.InstalledVersion(AppInstallFolder));
                    // The XML variants point at a JSON version catalog rather than a zip payload.
                    upgradeFileURL_FULL = URL + "FULL_POSTTRANXMLAPI" + version + "/XmlApiVersions.json";
                    upgradeFileURL_BETA = URL + "BETA_POSTTRANXMLAPI" + version + "/XmlApiVersions.json";
                    return true;
                case "POSTTRANONLINE":
                    title = "PostTrans for Xero";
                    appID = "PostTranOnline";
                    if (TESTING)
                        AppInstallFolder = @"C:\Users\devuser\AppData\Local\PostTransOnline";
                    currentVersion = GetFileVersion(AppInstallFolder, "PostTransOnline.dll");
                    // versiontitle is " V" plus the dotted file version, or " VNot found" when the
                    // file can't be read.
                    versiontitle = " V" + GetFileVersionV(AppInstallFolder, "PostTransOnline.dll");
                    upgradeFileURL_FULL = URL + "FULL_ONLINE/PayloadONLINE.zip";
                    upgradeFileURL_BETA = URL + "BETA_ONLINE/PayloadONLINE.zip";
                    SaveVersion(AppInstallFolder, versiontitle);
                    return true;
                case "POSTTRAN50":
                    title = "PostTrans for Sage 50";
                    appID = "PostTran50";
                    if (TESTING)
                        AppInstallFolder = @"C:\Users\devuser\AppData\Local\PostTrans for Sage Line 50";
                    currentVersion = GetFileVersion(AppInstallFolder, "PostTrans.dll");
                    versiontitle = " V" + GetFileVersionV(AppInstallFolder, "PostTrans.dll");
                    upgradeFileURL_FULL = URL + "FULL_PostTran50/Payload50.zip";
                    upgradeFileURL_BETA = URL + "BETA_PostTran50/Payload50.zip";
                    SaveVersion(AppInstallFolder, versiontitle);
                    return true;
                case "POSTTRAN200":
                    title = "PostTrans for Sage 200";
                    appID = "PostTran200";
                    if (TESTING)
                        AppInstallFolder = @"C:\Users\devuser\AppData\Local\PostTrans for Sage Line 200";
                    // Outside testing the registry key is read again here, which also refreshes
                    // AppInstallFolder; a missing key makes Initialise return false.
                    if (!TESTING)
                    {
                        if (GetFromRegistry("PostTran200") == false) return false;
                    }
                    RefreshSage200Version();
                    upgradeFileURL_FULL = URL + "FULL_PostTran200/Payload200.zip";
                    upgradeFileURL_BETA = URL + "BETA_PostTran200/Payload200.zip";
                    SaveVersion(AppInstallFolder, versiontitle);
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Both executable checks compare only the file name of the running process's main module,
        /// ignoring case.
        /// </summary>
        static bool IsPt200XmlExecutable()
        {
            using (var process = Process.GetCurrentProcess())
            {
                var fileName = Path.GetFileName(process.MainModule.FileName);
                return string.Equals(fileName, "ZalteNo_PT200XML.exe", StringComparison.OrdinalIgnoreCase);
            }
        }
        static bool IsPt50XmlExecutable()
        {
            using (var process = Process.GetCurrentProcess())
            {
                var fileName = Path.GetFileName(process.MainModule.FileName);
                return string.Equals(fileName, "ZalteNo_PT50XML.exe", StringComparison.OrdinalIgnoreCase);
            }
        }
        /// <summary>
        /// Returns the part of the executable name after the fixed prefix and an underscore, or an
        /// empty string when the prefix, the underscore or the suffix is missing; the prefix test
        /// ignores case. A name of the form prefix_PT50XML gives PT50XML.
        /// </summary>
        public static string GetApplicationCode()
        {
            string exeName = Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath);

            if (!exeName.StartsWith("ZalteNo", StringComparison.OrdinalIgnoreCase))
                return "";

            if (exeName.Length == "ZalteNo".Length)
                return "";

            // expect underscore separator
            if (exeName["ZalteNo".Length] != '_')
                return "";

            return exeName.Substring("ZalteNo".Length + 1);
        }
        /// <summary>
        /// A key under Software\&lt;code&gt;\Settings counts as found even without a
        /// WorkingDirectory value, in which case AppInstallFolder becomes an empty string.
        /// </summary>
        private bool GetFromRegistry(string regCode)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\" + regCode + "\\Settings"))
            {
                if (key != null)
                {
                    AppInstallFolder = key.GetValue("WorkingDirectory", "").ToString();
                    return true;
                }
            }
            return false;
        }
        public void RefreshSage200Version()
        {
            currentVersion = GetFileVersion(AppInstallFolder, "PostTrans200.dll");
            versiontitle = " V" + GetFileVersionV(AppInstallFolder, "PostTrans200.dll");
        }
        /// <summary>
        /// Builds the same packed number the version website uses: version 5.2.17 formats as 5, 002
        /// and 017, which parses to 5002017. Any failure, including a missing file, yields 1000000.
        /// </summary>
        private int GetFileVersion(string folder, string filename)
        {
            FileVersionInfo verInfo;
            string verString;
            int version;
            try
            {
                verInfo = FileVersionInfo.GetVersionInfo(folder + "\\" + filename);
                verString = string.Format("{0}{1:000}{2:000}", verInfo.FileMajorPart, verInfo.FileMinorPart, verInfo.FileBuildPart);
                version = int.Parse(verString);
            }
            catch { version = 1000000; }
            return version;
        }
        private string GetFileVersionV(string folder, string filename)
        {
            FileVersionInfo verInfo;
            string version;
            try
            {
                verInfo = FileVersionInfo.GetVersionInfo(folder + "\\" + filename);
                version = string.Format("{0}.{1}.{2}", verInfo.FileMajorPart, verInfo.FileMinorPart, verInfo.FileBuildPart);
            }
            catch { version = "Not found"; }
            return version;
        }
        /// <summary>
        /// Overwrites Version.txt with the given text, creating the folder first; failures only
        /// return false.
        /// </summary>
        public bool SaveVersion(string folder, string version)
        {
            string message = "";
            try
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(
                    Path.Combine(folder, "Version.txt"),
                    version
                );
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Counterpart of SaveVersion: returns the trimmed file text, or returns false with an
        /// empty version when the file is missing or unreadable.
        /// </summary>
        public bool LoadVersion(string folder, out string version)
        {
            string message = "";
            version = "";
            try
            {
                var file = Path.Combine(folder, "Version.txt");
                if (!File.Exists(file))
                {
                    message = "Version file not found.";
                    return false;
                }
                version = File.ReadAllText(file).Trim();
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }



        public string title = "";
        public string versiontitle = "";
        public string appID = "";
        public int currentVersion = 0;
        public string AppInstallFolder = "";
        public string upgradeFileURL_FULL = "";
        public string upgradeFileURL_BETA = "";
        public string finishTxt = "Please close this window and start using in Excel... Thanks";
    }
}
