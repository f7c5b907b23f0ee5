using System;

namespace InstallWizard.Classes
{
    public static class Common
    {
        /// <summary>A licensing component file that the installer copies and may register.</summary>
        public class LicenseFile
        {
            public string _name;
            public bool _register;
        }

        /// <summary>The licensing component files that the project ships: none.</summary>
        public static readonly LicenseFile[] commonDll = new LicenseFile[0];

        public const string appMobileSmartsFile = "MobileSMARTS.msi";

        // The embedded database template installers.
        public const string Driver1C = "Driver1C.exe";
        public const string Driver1CWiFi = "Driver1CWiFi.exe";
        public const string Driver1CWiFiProf = "Driver1CWiFiProf.exe";

        /// <summary>The product code of the platform's Windows Installer package.</summary>
        public const string MOBILE_SMARTS_MSI_PRODUCT_ID = "{6BDEE446-5B8D-4977-AA18-496341AB9339}";

        /// <summary>The installed platform's version, or null when it is not installed.</summary>
        public static Version GetMsiPlatformVersion()
        {
            FindInstallApps.InstalledAppInfo app = new FindInstallApps().FindApp(MOBILE_SMARTS_MSI_PRODUCT_ID);
            return app == null ? null : new Version(app.Version);
        }
    }
}
