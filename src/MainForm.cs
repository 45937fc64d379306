using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CheckForUpgrade.AppCode
{
    public partial class MainForm : Form
    {
        private readonly SystemVars globalVars = new SystemVars();
        private readonly GetServerVersions serverVersions = new GetServerVersions();
        private Uri catalogUri;
        private XmlApiCatalog catalog;
        private XmlApiBuild[] builds;

        public MainForm()
        {
            InitializeComponent();
        }
        private async void MainForm_Load(object sender, EventArgs e)
        {
            if (!globalVars.Initialise())
            {
                MessageBox.Show("No installed PostTrans product was found.", Text);
                Close();
                return;
            }
            Text = globalVars.title + globalVars.versiontitle;
            await CheckForUpdates();
        }
        private async void checkBoxBeta_CheckedChanged(object sender, EventArgs e)
        {
            await CheckForUpdates();
        }
        private async Task CheckForUpdates()
        {
            buttonUpgrade.Enabled = false;
            comboBoxBuilds.Items.Clear();
            comboBoxBuilds.Visible = globalVars.IsXmlApi;
            webBrowserReport.DocumentText = await serverVersions.CheckForUpdatesAsync(checkBoxBeta.Checked, globalVars.appID, globalVars.currentVersion);
            if (serverVersions.canUpgrade)
                labelStatus.Text = "Latest version: " + serverVersions.latestVersionFormated + " (" + serverVersions.countOfVersions + " update(s) available)";
            else
                labelStatus.Text = "No update was found.";
            buttonUpgrade.Enabled = serverVersions.canUpgrade;
            if (serverVersions.canUpgrade && globalVars.IsXmlApi)
                await LoadXmlApiBuilds();
            SinceLastBackup.RegistryHelper.SaveUpdateCheckDate();
        }
        private async Task LoadXmlApiBuilds()
        {
            try
            {
                catalogUri = new Uri(serverVersions.IsBeta ? globalVars.upgradeFileURL_BETA : globalVars.upgradeFileURL_FULL);
                catalog = await XmlApiCatalog.LoadAsync(catalogUri);
                var folder = globalVars.AppInstallFolder;
                builds = XmlApiUpdate.AvailableBuilds(catalog, XmlApiUpdate.InstalledVersion(folder), XmlApiUpdate.InstalledYear(folder), serverVersions.latestVersion);
                comboBoxBuilds.Items.AddRange(builds.Select(build => (build.Year + " " + build.DisplayVersion).Trim()).ToArray());
            }
            catch (Exception ex)
            {
                labelStatus.Text = "Error:" + ex.Message;
            }
            if (comboBoxBuilds.Items.Count > 0)
                comboBoxBuilds.SelectedIndex = 0;
            else
            {
                labelStatus.Text += " No build fits this install.";
                buttonUpgrade.Enabled = false;
            }
        }
        private async void buttonUpgrade_Click(object sender, EventArgs e)
        {
            buttonUpgrade.Enabled = false;
            string result;
            if (globalVars.IsXmlApi)
            {
                try
                {
                    await XmlApiUpdate.DownloadAndInstallAsync(catalogUri, catalog, builds[comboBoxBuilds.SelectedIndex], globalVars.AppInstallFolder);
                    result = "Update completed successfully.";
                }
                catch (Exception ex)
                {
                    result = "Error:" + WebUtility.HtmlEncode(ex.Message);
                }
            }
            else
                result = await new CodeUpgrader().DoUpgrade(serverVersions.IsBeta, globalVars);
            if (result == "Update completed successfully.")
            {
                globalVars.Initialise();
                Text = globalVars.title + globalVars.versiontitle;
                if (globalVars.IsXmlApi)
                    await CheckForUpdates();
                result += "<br>" + globalVars.finishTxt;
            }
            webBrowserReport.DocumentText = "<html><body style='font-family:Segoe UI;font-size:10pt'><p>" + result + "</p></body></html>";
            labelStatus.Text = WebUtility.HtmlDecode(result.Replace("<br>", " "));
        }
    }
}
