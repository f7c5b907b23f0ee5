/*
 * Looks up a product's Uninstall entry in the machine-wide registry by its product code and
 * returns its display name and version. It tries the native registry view first and then the
 * 32-bit WOW6432Node view, and returns null when neither has the entry.
 */
using Microsoft.Win32;

namespace InstallWizard.Classes
{
    /// <summary>Finds an installed product by its Windows Installer product code.</summary>
    public class FindInstallApps
    {
        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\"
        };

        public class InstalledAppInfo
        {
            public string Name;
            public string Version;
        }

        public InstalledAppInfo FindApp(string productCode)
        {
            foreach (string uninstallKey in UninstallKeys)
            {
                // The product code becomes the subkey name as given, such as the platform's braced
                // GUID. OpenSubKey returns null when that key is absent, and then the next view is
                // tried.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(uninstallKey + productCode))
                {
                    if (key != null)
                        return new InstalledAppInfo
                        {
                            Name = (string)key.GetValue("DisplayName"),
                            Version = (string)key.GetValue("DisplayVersion")
                        };
                }
            }
            return null;
        }
    }
}
