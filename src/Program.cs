using System;
using System.Windows.Forms;

namespace CheckForUpgrade.AppCode
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            if (!SinceLastBackup.RegistryHelper.DoWeNeedToCheckForUpdates()) return;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
