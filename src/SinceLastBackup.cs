/*
 * Decides whether an update check is due by keeping the time of the last check as text under a
 * per-user registry key. DoWeNeedToCheckForUpdates treats a check as due once three days have
 * passed since the stored time. SaveUpdateCheckDate stores the current time, which restarts that
 * three-day window.
 */
using System;
using Microsoft.Win32;

namespace CheckForUpgrade.AppCode
{
    class SinceLastBackup
    {
        public static class RegistryHelper
        {
            public static bool DoWeNeedToCheckForUpdates()
            {
                if (IsRegistryDateOlderThan(@"Software\ZalteNo\Settings", "LastUpdateCheck", 3)) return true;
                else return false;
            }
            public static void SaveUpdateCheckDate()
            {
                SaveRegistryDate(@"Software\ZalteNo\Settings", "LastUpdateCheck");
            }

            /// <summary>
            /// Every failure path answers true: a missing key, a missing value, unparseable text or
            /// any exception. Example: a value stored four days ago gives 4 &gt;= 3, so true; one
            /// stored two days ago gives false.
            /// </summary>
            public static bool IsRegistryDateOlderThan(string subKey, string valueName, int days)
            {
                try
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(subKey))
                    {
                        if (key == null)
                            return true; // treat missing as older

                        var value = key.GetValue(valueName);
                        if (value == null)
                            return true;

                        if (!DateTime.TryParse(value.ToString(), out DateTime stored))
                            return true;

                        return (DateTime.Now - stored).TotalDays >= days;
                    }
                }
                catch
                {
                    return true; // fail safe
                }
            }

            public static bool SaveRegistryDate(string subKey, string valueName)
            {
                try
                {
                    // CreateSubKey opens the key or creates it when missing; the time is written
                    // in the round-trip o format, which DateTime.TryParse above reads back.
                    using (var key = Registry.CurrentUser.CreateSubKey(subKey))
                    {
                        key.SetValue(
                            valueName,
                            DateTime.Now.ToString("o"),
                            RegistryValueKind.String
                        );
                        return true;
                    }
                }
                catch
                {
                    // Failure is reported only through the false return.
                    return false;
                }
            }

        }
    }
}
