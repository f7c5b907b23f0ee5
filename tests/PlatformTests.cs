/*
 * End-to-end tests of what the wizard does with the platform after the install-type page. They
 * cover downloading and installing it, falling back to a local package, skipping or updating an
 * installed platform, and running the chosen template installer on Finish. Each test reads the
 * platform's Uninstall registry entry to see what got installed and with which properties. The
 * download test pauses and resumes the site process named by SITE_PID.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace InstallWizard.Tests
{
    public class PlatformTests : WizardTest
    {
        [Fact]
        public void PlatformIsDownloadedAndInstalledForTheChosenType()
        {
            ToInstallType("radioShopStandard");
            Find<RadioButton>("radioInstallTypeClient").Checked = true;
            Click("Далее >");
            Assert.Equal("pageMobileSmartsOnline", Page);

            WaitFor(() => Page == "pageFinish");
            Assert.Equal("3.2.0.0", InstalledValue("DisplayVersion"));
            // The installer records its NAME=VALUE arguments under the Uninstall key. So these two
            // values prove that the client install type reached the installer.
            Assert.Equal("true", InstalledValue("SKIPINSTALLTYPE"));
            Assert.Equal("InstallTypeClient", InstalledValue("MYINSTALLTYPE"));
        }

        [Fact]
        public void CancelledDownloadInstallsTheLocalPackage()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // This package is written into a fresh folder with its own ProductName, so the
            // assertions can tell a local install apart from a downloaded one.
            File.WriteAllLines(Path.Combine(folder, "MobileSMARTS.msi"), new[]
            {
                "ProductCode=" + Classes.Common.MOBILE_SMARTS_MSI_PRODUCT_ID,
                "ProductName=Mobile SMARTS (local)",
                "ProductVersion=3.2.0.0"
            });
            string workingFolder = Environment.CurrentDirectory;
            // The wizard is expected to find the local package in the current directory. So the
            // directory is switched here and restored in finally.
            Environment.CurrentDirectory = folder;
            Button cancelDownload = Find<Button>("btnResetDownloadMobileSmarts");
            try
            {
                ToInstallType("radioShopMini");
                Signal("STOP"); // the site takes the request and never answers
                Click("Далее >");
                WaitFor(() => cancelDownload.Visible);
                cancelDownload.PerformClick();
                Signal("CONT");
                WaitFor(() => Page == "pageFinish");
            }
            finally
            {
                // This resumes the site even when an assertion failed, so a paused process cannot
                // hang later tests. A second CONT does no harm.
                Signal("CONT");
                Environment.CurrentDirectory = workingFolder;
            }

            Assert.Equal("Mobile SMARTS (local)", InstalledValue("DisplayName"));
            Assert.Equal("InstallTypeClient", InstalledValue("MYINSTALLTYPE"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void CurrentPlatformGoesStraightToFinish()
        {
            InstallPlatform("3.2.0.0");
            ToInstallType("radioButtonProf");
            Find<RadioButton>("radioInstallTypeServer").Checked = true;
            Click("Далее >");
            Assert.Equal("pageFinish", Page);
            Assert.Equal("Загрузка платформы с сайта...\r\n\r\n\r\n", Find<Label>("lblMSSetupOnlineStatus").Text); // the platform page was skipped
            Assert.Equal("Далее будет создана база Wi-Fi драйвер ПРОФ.\r\n\r\nДля продолжения нажмите кнопку ОК.",
                Wizard.SelectedPage.Description);
            Assert.False(Wizard.BackEnabled);
        }

        [Fact]
        public void OlderPlatformIsUpdatedWhenTheUserAgrees()
        {
            InstallPlatform("3.1.0.0");
            ToInstallType("radioShopStandard");
            Find<RadioButton>("radioInstallTypeServer").Checked = true;
            // AnswerDialog is armed before the click because the message box blocks inside Click
            // until it is answered.
            Func<string> caption = AnswerDialog(DialogResult.Yes);
            Click("Далее >");
            Assert.Equal("Обновление Mobile SMARTS", caption());

            WaitFor(() => Page == "pageFinish");
            Assert.Equal("3.2.0.0", InstalledValue("DisplayVersion"));
            Assert.Equal("InstallTypeCustom", InstalledValue("MYINSTALLTYPE"));
        }

        [Fact]
        public void FinishRunsTheChosenTemplateInstaller()
        {
            string log = Path.Combine(Path.GetTempPath(), "templates.log");
            File.Delete(log);
            InstallPlatform("3.2.0.0");
            ToInstallType("radioShopStandard");
            Find<RadioButton>("radioInstallTypeClient").Checked = true;
            Click("Далее >");
            Assert.Equal("Далее будет создано подключение к базе Wi-Fi драйвер.\r\n\r\nДля продолжения нажмите кнопку ОК.",
                Wizard.SelectedPage.Description);

            Click("OK");
            Assert.False(Form.Visible);
            // The template installer runs as its own process, so the test waits until the log
            // holds a complete line.
            WaitFor(() => File.Exists(log) && File.ReadAllText(log).EndsWith(Environment.NewLine));
            Assert.Equal("Driver1CWiFi.exe SilentInstallTemplate newappmode=RemoteServer", File.ReadAllText(log).Trim());
        }

        [Fact]
        public void FinishReportsATemplateInstallerThatCannotBeWritten()
        {
            string installer = Path.Combine(Path.GetTempPath(), "Driver1CWiFi.exe");
            File.Delete(installer);
            // A directory with the installer's name makes writing the extracted file fail. The
            // wizard must report that in an error message box.
            Directory.CreateDirectory(installer); // a folder in the installer's place
            try
            {
                InstallPlatform("3.2.0.0");
                ToInstallType("radioShopStandard");
                Find<RadioButton>("radioInstallTypeClient").Checked = true;
                Click("Далее >");
                Func<string> caption = AnswerDialog(DialogResult.OK);
                Click("OK");
                Assert.Equal("Ошибка", caption());
            }
            finally
            {
                Directory.Delete(installer);
            }
        }

        private static void Signal(string signal)
        {
            // Runs the system kill command against the process id in SITE_PID and waits for it to
            // end. STOP pauses that process and CONT resumes it.
            Process.Start("kill", "-" + signal + " " + Environment.GetEnvironmentVariable("SITE_PID")).WaitForExit();
        }
    }
}
